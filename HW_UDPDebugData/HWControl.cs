/*
 * Hosts the WPF HWWPFControl inside a Windows Forms user control through an element host and
 * passes StatusData straight through to it, so WinForms code can set the data the WPF view binds
 * to. Dispose detaches the WPF child and the host before the base class releases the control.
 */
using SmartFrame.Basic;
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace SmartFrame.Modules.HW.UDPDebugData
{
    public partial class HWControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public HWControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Free any ressource created.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here once the control is already disposed.
            if (IsDisposed)
                return;
            if (elementHost1?.Child is System.Windows.FrameworkElement childFrameworkElement)
            {
                // The delegate is bound to the host instance and the host's method of that name;
                // equal target and method let -= remove the handler the host attached to the
                // child's SizeChanged.
                childFrameworkElement.SizeChanged -= (System.Windows.SizeChangedEventHandler)Delegate.CreateDelegate(typeof(System.Windows.SizeChangedEventHandler), elementHost1, "childFrameworkElement_SizeChanged");
            }
            try
            {
                if (disposing)
                {
                    components?.Dispose();
                    if (!elementHost1.IsDisposed)
                    {
                        // Child is cleared before the host is disposed, so the WPF control is
                        // detached from it first.
                        elementHost1.Child = null;
                        elementHost1.Parent = null;
                        elementHost1.Dispose();
                    }
                    elementHost1 = null;
                }

                base.Dispose(disposing);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Holds the status data displayed in the control
        /// </summary>
        public UDPDebugDataHWStatusData StatusData
        {
            get => HWWPFControl.StatusData;
            set => HWWPFControl.StatusData = value;
        }
        internal HWWPFControl WPFControl => HWWPFControl;
    }
}
