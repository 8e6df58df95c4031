using System;
using System.Globalization;
using System.Windows.Data;

namespace SmartFrame.Modules.View.DebugRecorder
{
    /// <summary>
    /// Joins the values into one text, the parameter between them (e.g. "\r\n" gives one value a
    /// line).
    /// </summary>
    public class ConcatValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Join(parameter as string ?? string.Empty, values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
