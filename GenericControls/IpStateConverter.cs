/*
 * Converts values for WPF bindings in one direction only: an IPAddressState becomes a background
 * brush, and a bool becomes NORMAL for true or ERROR for false. Any other value or target type
 * yields null, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls;

public class IPStateConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is IPAddressState && targetType == typeof(Brush))
        {
            return StateToBrush((IPAddressState)value);
        }
        if (value is bool && targetType == typeof(IPAddressState))
        {
            return (bool)value?IPAddressState.NORMAL:IPAddressState.ERROR;
        }        
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static Brush StateToBrush(IPAddressState state)
    {
        switch (state)
        {
            case IPAddressState.NORMAL: return Brushes.White;
            case IPAddressState.OK: return Brushes.LawnGreen;
            case IPAddressState.ERROR: return Brushes.LightPink;
            // Unlisted states fall back to the same white as NORMAL.
            default: return Brushes.White;
        }
    }
}
