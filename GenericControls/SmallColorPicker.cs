/*
 * Colour drop-down whose DrawingColor converts to and from System.Drawing.Color channel by
 * channel, alpha included. Each selection change, after the base handling, raises the bubbling
 * ColorChanged with the old and the new colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Colour drop-down that reports each change of the chosen colour through ColorChanged and
    /// also gives the colour as a System.Drawing.Color.
    /// </summary>
    public class SmallColorPicker : ComboColorPicker
    {
        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(SmallColorPicker));

        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        public System.Drawing.Color DrawingColor
        {
            get
            {
                Color c = SelectedColor;
                return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            }
            set { SelectedColor = Color.FromArgb(value.A, value.R, value.G, value.B); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // The removed item must be a Rectangle with a SolidColorBrush fill, or the casts
            // throw; with nothing removed, as on the first selection, the old colour is
            // Transparent.
            Color oldColor = e.RemovedItems.Count > 0 ? ((SolidColorBrush)((System.Windows.Shapes.Rectangle)e.RemovedItems[0]).Fill).Color : Colors.Transparent;
            RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldColor, SelectedColor, ColorChangedEvent));
        }
    }
}
