/*
 * Converts a WPF Color into a new SolidColorBrush for bindings; conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;


namespace SmartFrame.WPF.Controls
{
    [ValueConversion(typeof(Color), typeof(Brush))]
    public class ColorToBrushConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The check compares types exactly, so a target typed as SolidColorBrush or object
            // gets null rather than a brush.
            if (targetType != (typeof(Brush)))
                return null;

            if (!(value is Color))
                return null;

            return new SolidColorBrush((Color)value);            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
