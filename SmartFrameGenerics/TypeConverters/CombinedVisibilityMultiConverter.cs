/*
 * Merges bound values into one Visibility for a multi-binding. Any false bool collapses the
 * result; otherwise the most hidden Visibility among the values wins.
 */
using System.Windows.Data;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SmartFrame.Generic.TypeConverters
{
    public class CombinedVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 0) return Visibility.Collapsed;

            bool isVisible = values.OfType<bool>().All(a => a);
            IEnumerable<Visibility> visibilities = values.OfType<Visibility>();
            // The enum order Visible, Hidden, Collapsed makes Max the most hidden: {true, Visible,
            // Hidden} gives Hidden, and with no Visibility values the result is Visible.
            Visibility visibilityOfGrid = visibilities.Any() ? visibilities.Max() : Visibility.Visible;
            return isVisible ? visibilityOfGrid : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
