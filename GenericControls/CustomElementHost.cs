using System.Windows;
using System.Windows.Forms.Integration;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Hosts a WPF element in a Windows Forms control.
    /// </summary>
    public class CustomElementHost : ElementHost
    {
        /// <summary>
        /// The hosted element; its size changes are followed by childFrameworkElement_SizeChanged,
        /// which the forms detach before they dispose the host.
        /// </summary>
        public new UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (base.Child is FrameworkElement old)
                    old.SizeChanged -= childFrameworkElement_SizeChanged;
                base.Child = value;
                if (value is FrameworkElement element)
                    element.SizeChanged += childFrameworkElement_SizeChanged;
            }
        }

        public void childFrameworkElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (AutoSize)
                PerformLayout();
        }
    }
}
