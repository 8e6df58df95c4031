using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.App.UserInterface
{
    /// <summary>
    /// Shared look of the wizard pages: the background of the progress line and the styles of the
    /// remove ("-") and add ("+") buttons.
    /// </summary>
    public static class ApplicationProperties
    {
        public static readonly Brush styleGroupHeaderMain = SystemColors.ControlBrush;

        public static readonly Style styleButtonRemove = ButtonStyle("-");

        public static readonly Style styleButtonIncrement = ButtonStyle("+");

        private static Style ButtonStyle(string text)
        {
            Style style = new Style(typeof(Button));
            style.Setters.Add(new Setter(ContentControl.ContentProperty, text));
            style.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 24.0));
            return style;
        }
    }
}
