/*
 * Base for one-way WPF converters: a derived class decides whether a Tvalue is supported, and
 * Convert returns Visible or Collapsed for a Visibility target, otherwise the bool. Any value that
 * is not a Tvalue, null included, counts as unsupported, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SmartFrame.App.Settings.TypeConverters
{
    public abstract class SupportsConverter<Tvalue> : IValueConverter
    {
        protected abstract bool IsSupported(Tvalue value, object parameter);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool supported = false;
            if (value is Tvalue)
            {
                supported = IsSupported((Tvalue)value, parameter);
            }

            if (targetType == typeof(Visibility))
            {
                // Collapsed rather than Hidden, so an unsupported element takes up no layout
                // space.
                return supported ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                return supported;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
