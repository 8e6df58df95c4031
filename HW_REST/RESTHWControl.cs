/*
 * A Windows Forms user control that shows WPFControl through an element host that fills its area,
 * so a Forms window can display it. StatusData and WPFControl pass straight through to the hosted
 * WPF control. Dispose takes the host apart before the base class cleans up.
 */
using System;
using SmartFrame.App.Forms;
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.HW;
using System.ComponentModel;
using System.Media;

namespace SmartFrame.Modules.HW.REST
{
    public class RESTHWControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private WPFControl ethernetWPFControl;

        /// <summary>
        /// No copy is kept here; the value lives in the hosted control's StatusData dependency
        /// property.
        /// </summary>
        public RESTHWStatus.Data StatusData
        {
            get
            {
                return ethernetWPFControl.StatusData;
            }
            set
            {
                ethernetWPFControl.StatusData = value;

            }
        }


 

        internal WPFControl WPFControl
        {
            get
            {
                return ethernetWPFControl;
            }
        }

 

        public RESTHWControl()
        {

            InitializeComponent();


         }

        protected override void Dispose(bool disposing)
        {
            // A second call returns here, so the host, which is set to null below, is not touched
            // again.
            if (IsDisposed)
                return;

            var fe = elementHost1.Child as System.Windows.FrameworkElement;
            if (fe != null)
            {
                // The handler is rebuilt by reflection from the host's method named
                // childFrameworkElement_SizeChanged. Delegates with the same target and method
                // compare equal, so the -= removes a matching subscription on the child if there
                // is one and does nothing otherwise.
                var handler = (System.Windows.SizeChangedEventHandler)System.Delegate.CreateDelegate(typeof(System.Windows.SizeChangedEventHandler), elementHost1, "childFrameworkElement_SizeChanged"); fe.SizeChanged -= handler;
            }

            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                // Child and Parent are cleared first, so the WPF control is detached and the host
                // leaves this control's Controls collection before it is disposed.
                if (!elementHost1.IsDisposed)
                {
                    elementHost1.Child = null;
                    elementHost1.Parent = null;
                    elementHost1.Dispose();
                    elementHost1 = null;
                }

                base.Dispose(disposing);
            }
            catch
            { }

        }


        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new SmartFrame.WPF.Controls.CustomElementHost();
            this.ethernetWPFControl = new SmartFrame.Modules.HW.REST.WPFControl();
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
        #endregion

 
 
    }
}
