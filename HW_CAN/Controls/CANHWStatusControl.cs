/*
 * Windows Forms user control that hosts a CANHWStatusWPF view inside a CustomElementHost docked to
 * fill it, so the WPF status display can sit in a Forms layout; StatusWPF returns that hosted
 * view.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.HW.CAN.Controls
{
    public class CANHWStatusControl : UserControl
    {
        private IContainer components;
        private CustomElementHost customElementHost1;
        private CANHWStatusWPF canhwStatusWPF1;

        public CANHWStatusWPF StatusWPF => canhwStatusWPF1;

        public CANHWStatusControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.customElementHost1 = new CustomElementHost();
            this.canhwStatusWPF1 = new CANHWStatusWPF();
            this.SuspendLayout();
            // 
            // customElementHost1
            // 
            this.customElementHost1.AutoSize = true;
            this.customElementHost1.Dock = DockStyle.Fill;
            this.customElementHost1.Location = new Point(0, 0);
            this.customElementHost1.Name = "customElementHost1";
            this.customElementHost1.Size = new Size(245, 150);
            this.customElementHost1.TabIndex = 0;
            this.customElementHost1.Text = "customElementHost1";
            this.customElementHost1.Child = this.canhwStatusWPF1;
            // 
            // CANHWStatusControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.customElementHost1);
            this.Name = "CANHWStatus";
            this.Size = new Size(245, 150);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
