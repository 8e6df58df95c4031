using SmartFrame.App.Properties;
using SmartFrame.Modules.View.RALBETODownload;

namespace SmartFrame.Modules.View.SMSDownload
{
    partial class WPFDownloadForm
    {

        private System.ComponentModel.IContainer components = null;


        private void InitializeComponent()
        {
            this.elementHost = new WPF.Controls.CustomElementHost();
            this.wpfControl = new SmartFrame.Modules.View.RALBETODownload.DownloadWPF();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(292, 266);
            this.elementHost.TabIndex = 9;
            this.elementHost.TabStop = false;
            this.elementHost.Text = "elementHost";
            this.elementHost.Child = this.wpfControl;
            // 
            // SMSDownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.elementHost);
            this.Name = "SMSDownloadForm";
            this.Text = Brand.Translate((this.settings != null) ? settings.Name : Properties.Resources.ModuleName);
            this.ResumeLayout(false);

        }

        internal WPF.Controls.CustomElementHost elementHost;
        internal DownloadWPF wpfControl;
    }
}
