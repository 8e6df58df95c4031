/*
 * Wraps the WPF status view in a Windows Forms user control by placing it inside an element host,
 * and exposes that view's status data and the view itself to the owning code.
 */
using SmartFrame.App.Module.HW;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    public class MoxaHWControl : System.Windows.Forms.UserControl
    {
        public MoxaHWStatusData StatusData { get => moxaHWWPFControl1.StatusData; set => moxaHWWPFControl1.StatusData = value; }
        internal MoxaHWWPFControl WPFControl => moxaHWWPFControl1;

        public MoxaHWControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns here, so the host is never torn down twice.
            if (IsDisposed) return;
            if (elementHost1.Child is FrameworkElement f)
            {
                // Binds a delegate to the host's own method by name and removes it from the
                // child's SizeChanged; removal matches the same target and method, so the child
                // drops that handler.
                f.SizeChanged -= (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), elementHost1, "childFrameworkElement_SizeChanged");
            }
            // Any exception thrown while disposing is swallowed, so Dispose returns quietly.
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                if (!elementHost1.IsDisposed)
                {
                    elementHost1.Child = null;
                    elementHost1.Parent = null;
                    elementHost1.Dispose();
                    elementHost1 = null;
                }
                base.Dispose(disposing);
            }
            catch { }
        }

        private void InitializeComponent()
        {
            elementHost1 = new SmartFrame.WPF.Controls.CustomElementHost();
            moxaHWWPFControl1 = new MoxaHWWPFControl();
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
            this.elementHost1.Child = this.moxaHWWPFControl1;
            // 
            // MoxaHWControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.elementHost1);
            this.Name = "MoxaHWControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private MoxaHWWPFControl moxaHWWPFControl1;
    }
}
