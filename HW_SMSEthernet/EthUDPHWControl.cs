/*
 * A Windows Forms user control that hosts the WPF EthUDPWPFControl in an ElementHost docked to
 * fill it, so Forms screens can show the same status view. StatusData passes straight through to
 * the hosted WPF control. Disposal unhooks the hosted child from the host before the host is
 * disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.HW.SMSEthernet
{
    public class EthUDPHWControl : System.Windows.Forms.UserControl
    {
        public EthUDPHWStatus.Data StatusData
        {
            get { return this.ethernetWPFControl.StatusData; }
            set { this.ethernetWPFControl.StatusData = value; }
        }


        internal EthUDPWPFControl WPFControl
        {
            get
            {
                return this.ethernetWPFControl;
            }
        }

        public EthUDPHWControl()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early on repeated calls, because elementHost1 is set to null further down.
            if (this.IsDisposed)
                return;

            System.Windows.FrameworkElement feChild = elementHost1.Child as System.Windows.FrameworkElement;
            if (feChild != null)
            {
                // Builds a delegate bound to the host's handler named
                // childFrameworkElement_SizeChanged; delegates with the same target and method are
                // equal, so -= removes the existing subscription.
                System.Windows.SizeChangedEventHandler e = (System.Windows.SizeChangedEventHandler)Delegate.CreateDelegate(typeof(System.Windows.SizeChangedEventHandler), elementHost1, "childFrameworkElement_SizeChanged");
                feChild.SizeChanged -= e;
            }

            try
            {
                if (disposing && (this.components != null))
                {
                    this.components.Dispose();
                }

                // Child and Parent are cleared before Dispose so the host drops both its WPF child
                // and its Forms parent.
                if (!this.elementHost1.IsDisposed)
                {
                    this.elementHost1.Child = null;
                    this.elementHost1.Parent = null;
                    this.elementHost1.Dispose(); 
                    elementHost1 = null;
                }
                base.Dispose(disposing);
            }
            catch
            { }
        }

        private void InitializeComponent()
        {
            this.elementHost1 = new SmartFrame.WPF.Controls.CustomElementHost();
            this.ethernetWPFControl = new SmartFrame.Modules.HW.SMSEthernet.EthUDPWPFControl();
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
            // 
            // ethernetWPFControl
            // 
            this.elementHost1.Child = this.ethernetWPFControl;
            // 
            // MoxaHWControl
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



        #region Components
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private EthUDPWPFControl ethernetWPFControl;

        #endregion
    }
}
