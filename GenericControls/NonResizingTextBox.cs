using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// TextBox whose width does not grow with its text: it asks for no more than its minimum width
    /// and takes the width its container gives it.
    /// </summary>
    public class NonResizingTextBox : TextBox
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            size.Width = MinWidth;
            return size;
        }
    }
}
