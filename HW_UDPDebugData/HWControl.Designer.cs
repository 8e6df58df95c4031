namespace SmartFrame.Modules.HW.UDPDebugData
{
    partial class HWControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private HWWPFControl HWWPFControl;

        private void InitializeComponent()
        {
            this.elementHost1 = new SmartFrame.WPF.Controls.CustomElementHost();
            this.HWWPFControl = new HWWPFControl();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.AutoSize = true;
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(150, 150);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.HWWPFControl;
            // 
            // HWControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.elementHost1);
            this.Name = "MoxaHWControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
