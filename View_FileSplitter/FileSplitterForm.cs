/*
 * A WinForms window that embeds the SplitFile WPF user control through a HostControl that fills
 * its whole client area.
 */
using SmartFrame.App.View;
using SmartFrame.Modules.View.FileSplitter.Properties;
using SmartFrame.WPF.Controls;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.FileSplitter
{
    public class FileSplitterForm : SmartFrameForm
    {
        private HostControl hostControl;
        private SplitFile HMIControl = new SplitFile(); 
        public FileSplitterForm()
        {
            this.InitializeComponent();
           
            this.hostControl = new HostControl((Form)this, (System.Windows.Controls.UserControl)this.HMIControl);
            this.hostControl.Visible = true;
            this.AutoSize = true;
            this.Controls.Add((Control)this.hostControl);
            // Z-order index 0 makes the host dock last, so Fill takes whatever space other docked
            // controls leave.
            this.Controls.SetChildIndex((Control)this.hostControl, 0);
            this.hostControl.Dock = DockStyle.Fill;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Starts at a 540x130 client size; GrowAndShrink lets the form resize to fit its content.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(540, 130);
            this.Name = "FileSpliterForm";
            this.Text = Resources.FileSplitter;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
