/*
 * Converts between numbers and text for WPF bindings and TypeConverter callers. A number of any of
 * ten numeric types becomes one of two resource labels, chosen by UnitItem.IsHighPower. Text
 * becomes a number of the requested type, and text that contains the low or high resource word
 * becomes 13 or 20 before parsing. Convert and ConvertBack route into ConvertTo, ConvertFrom and
 * ParseDBMString, and all of them share IsDBMConvertable to decide which types count as numeric.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using System.Windows.Data;

using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.App.Properties;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public class DBMConverter : TypeConverter, IValueConverter
    {
        /// <summary>
        /// Shared instance; the class keeps no per-instance state.
        /// </summary>
        static public DBMConverter Instance = new DBMConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string) || IsDBMConvertable(sourceType))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if ((destinationType == typeof(string)) || IsDBMConvertable(destinationType))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Null returns here, before IsDBMConvertable is reached, because that overload calls
            // GetType on the value.
            if (value == null)
            {
                return value;
            }
            if (destinationType == typeof(string) || destinationType == typeof(object))
            {
                if (IsDBMConvertable(value))
                {
                    // The value passes through double and then Int32, and Convert.ToInt32 rounds
                    // to the nearest even number, so 12.5 becomes 12 and 13.5 becomes 14 before
                    // IsHighPower sees it.
                    return UnitItem.IsHighPower(System.Convert.ToInt32(System.Convert.ToDouble(value))) ? Resources.str_Sensor_HighPower : Resources.str_Sensor_LowPower;
                }
            }
            // This is the reverse direction, text to one of the numeric types; any other pairing
            // goes to the base TypeConverter.
            if ((value.GetType() == typeof(string)) && IsDBMConvertable(destinationType))
            {
                return ParseDBMString((string)value, culture, destinationType);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                return value;
            }
            if (value.GetType() == typeof(string))
            {
                // This API gives no target type, so text is parsed as int.
                return ParseDBMString((string)value, culture, typeof(int));
            }
            if (value.GetType() == typeof(byte) || IsDBMConvertable(value))
            {
                // Unlike ConvertTo, a number given here yields a label string, not a number.
                return UnitItem.IsHighPower(System.Convert.ToInt32(System.Convert.ToDouble(value))) ? Resources.str_Sensor_HighPower : Resources.str_Sensor_LowPower;
            }
            return base.ConvertFrom(context, culture, value);
        }

        static public object ParseDBMString(string value, CultureInfo culture, Type destinationType)
        {
            // value must not be null, because Trim runs before the try block.
            string str = value.Trim();

            try
            {
                // Low is tested before High, so text that contains both words becomes 13.
                if (str.IndexOf(Properties.Resources.str_Low, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    str = "13";
                }
                else if (str.IndexOf(Properties.Resources.str_High, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    str = "20";
                }

                if (destinationType == typeof(byte))
                {
                    // These five types use Parse and fall back to 13 of the same type on any
                    // failure; for example "300" overflows byte and yields (byte)13. The culture
                    // argument is not passed to these calls.
                    try { return byte.Parse(str); } catch { return (byte)13; }
                }
                if (destinationType == typeof(ushort))
                {
                    try { return ushort.Parse(str); } catch { return (ushort)13; }
                }
                if (destinationType == typeof(short))
                {
                    try { return short.Parse(str); } catch { return (short)13; }
                }

                if (destinationType == typeof(ulong))
                {
                    try { return ulong.Parse(str); } catch { return (ulong)13; }
                }
                if (destinationType == typeof(long))
                {
                    try { return long.Parse(str); } catch { return (long)13; }
                }

                if (destinationType == typeof(uint))
                {
                    // uint, int and the floating types go through HMIConverter helpers that each
                    // receive 13 as their second argument; uint comes from the int result via
                    // Int2Uint.
                    return HMIConverter.Int2Uint(HMIConverter.getInt(str, 13), 0);
                }
                if (destinationType == typeof(int))
                {
                    return HMIConverter.getInt(str, 13);
                }

                if (destinationType == typeof(float))
                {
                    return HMIConverter.getFloat(str, 13f);
                }
                if (destinationType == typeof(double))
                {
                    return HMIConverter.getDouble(str, 13d);
                }
                if (destinationType == typeof(decimal))
                {
                    return HMIConverter.getDecimal(str, 13);
                }
            }
            catch
            {
            }
            // Reached when the destination is outside the ten numeric types, or when a helper
            // throws and the empty catch swallows the exception.
            return null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding entry point: the context is null and parameter is ignored.
            return ConvertTo(null, culture, value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string bound for a numeric target is parsed to exactly that type. Everything else
            // takes ConvertFrom, which ignores targetType, so strings become int and numbers
            // become labels.
            if (value is string && IsDBMConvertable(targetType))
            {
                return ParseDBMString((string)value, culture, targetType);
            }
            return ConvertFrom(null, culture, value);
        }

        static public bool IsDBMConvertable(object value)
        {
            // Calls GetType, so value must not be null; the callers above check for null first.
            return IsDBMConvertable(value.GetType());
        }

        static public bool IsDBMConvertable(Type valueType)
        {
            // Exactly these ten types are accepted; sbyte, char and bool are not, so for them the
            // public methods defer to the base class.
            return (valueType == typeof(byte))
                   || (valueType == typeof(ushort))
                   || (valueType == typeof(float))
                   || (valueType == typeof(double))
                   || (valueType == typeof(decimal))
                   || (valueType == typeof(short))
                   || (valueType == typeof(uint))
                   || (valueType == typeof(int))
                   || (valueType == typeof(ulong))
                   || (valueType == typeof(long));
        }
    }
}
