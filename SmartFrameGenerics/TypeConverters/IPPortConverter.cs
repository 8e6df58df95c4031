/*
 * Converts port numbers between ushort or int values and display text, for both property grids
 * through TypeConverter and WPF bindings through IValueConverter. Every path runs through the
 * private convert method. A zero or negative port shows as the InvalidPort marker, and text is
 * parsed back to a clamped number.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
namespace SmartFrame.Generic.TypeConverters
{
  public class IPPortConverter : TypeConverter, IValueConverter
  {
    public const string InvalidPort = "????";

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || sourceType == typeof(int) || sourceType == typeof(ushort) || base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(object) || destinationType == typeof(string) || destinationType == typeof(int) || destinationType == typeof(ushort) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      // Strings are parsed to ushort and anything else is rendered as a string; when convert
      // returns null, the base implementation throws for the unsupported conversion.
      return convert(value, (value is string) ? typeof(ushort) : typeof(string)) ?? base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      return convert(value, destinationType) ?? base.ConvertTo(context, culture, value, destinationType);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return convert(value, targetType);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return convert(value, targetType);
    }

    private object convert(object value, Type targetType)
    {
      if (value is ushort)
      {
        if (typeof(string).Equals(targetType) || typeof(object).Equals(targetType))
        {
          // Port 0 counts as unset, so a ushort 0 shows "????" rather than "0".
          if (((ushort)value) == default(ushort))
            return InvalidPort;
          return value.ToString();
        }
      }

      if (value is int)
      {
        if (typeof(string).Equals(targetType) || typeof(object).Equals(targetType))
        {
          // Ints below 1 also show the marker, so -5 gives "????".
          if (0 >= (int)value)
            return InvalidPort;
          return value.ToString();
        }
      }

      if (value is string strVal)
      {
        // Negatives are clamped to 0 next, so "-3" becomes 0.
        int intVal = SmartFrame.Util.HMIConverter.getInt(strVal as string, 0);
        if (0 > intVal)
          intVal = 0;

        if (typeof(int).Equals(targetType))
          return intVal;
        if (typeof(ushort).Equals(targetType))
        {
          // Values above 65535 become 0 instead of wrapping, so "70000" yields 0, which then
          // displays as "????".
          if (intVal <= ushort.MaxValue)
            return (ushort)intVal;
          return default(ushort);
        }
      }

      // Null marks an unhandled value and target pairing.
      return null;
    }

    public static IPPortConverter Instance = new IPPortConverter();

  }
}
