/*
 * A draggable, half-transparent popup whose header and content go into the gbContent group box. It
 * follows the WinForms main form: minimizing the form closes an open popup, and restoring the form
 * reopens it. Pressing the left button records where the cursor sits relative to the popup
 * offsets, and later mouse moves shift the offsets by the same amount. Releasing the button,
 * leaving the popup or losing mouse capture ends the drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Windows.Threading;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for ObjectContextBase.xaml
    /// </summary>
    public partial class ObjectContextBase : Popup
    {
        private bool _isDragging;
        /// <summary>
        /// The distance from the cursor's screen position to the popup offsets at mouse down, kept
        /// fixed so the popup does not jump under the cursor. Example: cursor (500,300) and offsets
        /// (420,260) give (80,40); when the cursor moves to (520,310), the offsets become
        /// (440,270).
        /// </summary>
        private Vector _DraggingOffset;

        /// <summary>
        /// Set only when minimizing closed a popup that was open, so restoring reopens that popup
        /// but not one the user closed.
        /// </summary>
        private bool _isMinimized;

        public ObjectContextBase()
        {
            InitializeComponent();
            Opacity = 0.5;
            AllowsTransparency = true;
            // WinForms raises Resize on minimize and restore too, and MainForm_Resize depends on
            // this to hide and reopen the popup.
            App.Forms.MainForm.Instance.Resize += MainForm_Resize;
        }

        public Object Content
        {
            get { return gbContent; }
            set { gbContent.Content = value; }
        }

        public object Header
        {
            set { gbContent.Header = value; }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (App.Forms.MainForm.Instance.WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                if (IsOpen == true)
                {
                    _isMinimized = true;
                    IsOpen = false;
                }
            }
            else if (IsOpen == false && _isMinimized == true)
            {
                _isMinimized = false;
                IsOpen = true;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Control.MousePosition is in screen coordinates, the same space OnMouseMove
                // reads, so the offset stays consistent.
                var pos = System.Windows.Forms.Control.MousePosition;
                _DraggingOffset = new Vector(pos.X - HorizontalOffset, pos.Y - VerticalOffset);
                _isDragging = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // The mouse is not captured during a drag, so a quick move that leaves the popup stops
            // the drag.
            _isDragging = false;
            base.OnMouseLeave(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            _isDragging = false;
            base.OnLostMouseCapture(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            _isDragging = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_isDragging)
            {
                var pos = System.Windows.Forms.Control.MousePosition;
                HorizontalOffset = pos.X - _DraggingOffset.X;
                VerticalOffset = pos.Y - _DraggingOffset.Y;
            }
            base.OnMouseMove(e);
        }
    }
}
