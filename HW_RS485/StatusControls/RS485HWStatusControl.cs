/*
 * Windows Forms user control that hosts the WPF status view RS485HWStatusWPF inside a
 * CustomElementHost docked to fill it, so Forms screens can show the WPF display.
 * InitializeComponent builds both parts in the constructor, and StatusWPF hands out the hosted WPF
 * instance so callers can set its data.
 */
using System.ComponentModel;
using System.Drawing;

namespace SmartFrame.Modules.HW.RS485.StatusControls
{
    public class RS485HWStatusControl : System.Windows.Forms.UserControl
    {
        private IContainer components;
        private WPF.Controls.CustomElementHost customElementHost1;
        private RS485HWStatusWPF rS485HWStatusWPF1;

        /// <summary>
        /// Returns the instance created in InitializeComponent.
        /// </summary>
        public RS485HWStatusWPF StatusWPF
        {
            get
            {
                return rS485HWStatusWPF1;
            }
        }

        public RS485HWStatusControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.customElementHost1 = new WPF.Controls.CustomElementHost();
            this.rS485HWStatusWPF1 = new RS485HWStatusWPF();
            this.SuspendLayout();
            //
            // customElementHost1
            //
            this.customElementHost1.AutoSize = true;
            this.customElementHost1.BackColor = System.Drawing.Color.White;
            this.customElementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.customElementHost1.Location = new System.Drawing.Point(0, 0);
            this.customElementHost1.Name = "customElementHost1";
            this.customElementHost1.Size = new System.Drawing.Size(284, 261);
            this.customElementHost1.TabIndex = 0;
            this.customElementHost1.TabStop = false;
            this.customElementHost1.Text = "customElementHost1";
            this.customElementHost1.Child = this.rS485HWStatusWPF1;
            //
            // RS485HWStatusControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.customElementHost1);
            this.Name = "RS485HWStatusControl";
            this.Size = new System.Drawing.Size(284, 261);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
