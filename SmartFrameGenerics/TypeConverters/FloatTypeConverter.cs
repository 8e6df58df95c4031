/*
 * Formats numbers as text and parses text back into numbers, both as a TypeConverter and as a WPF
 * binding converter. Whole-number types are written with no decimals, while float and double go
 * through the Format string. The numbered subclasses fix the decimal places of that string in
 * their constructors. Parsing trims the text, hands it to HMIConverter according to the target
 * type and turns any failure into null. Binding calls enter through Convert and ConvertBack and
 * reuse the same ConvertTo, ConvertFrom and ParseString paths.
 */
using System;
using System.ComponentModel;
using SmartFrame.Util;
using System.Windows.Data;
using System.Windows;

namespace SmartFrame.Generic.TypeConverters
{
    public class FloatTypeConverter : TypeConverter, IValueConverter
    {

        /// <summary>
        /// A shared instance: changing its Format or DecimalPlaces affects every user of it.
        /// </summary>
        public static FloatTypeConverter Instance = new FloatTypeConverter();
        private const string DefFormat = "{0:F2}";
        public string Format { get; set; } = DefFormat;
        /// <summary>
        /// Write-only shortcut that rebuilds Format; DecimalPlaces = 3 gives "{0:F3}", so 1.23456
        /// shows as "1.235".
        /// </summary>
        public uint DecimalPlaces { set { Format = "{0:F" + value + "}"; } }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if ((typeof(string)).Equals(sourceType) || IsConvertable(sourceType)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if ((typeof(string)).Equals(destinationType) || IsConvertable(destinationType) || (typeof(object)).Equals(destinationType)) return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value == null) return value;
            if ((typeof(string)).Equals(value.GetType()))
            {
                // A string aimed at any non-string type is parsed, even a type IsConvertable
                // rejects; the result is null if ParseString fails.
                if (!(typeof(string)).Equals(destinationType)) return ParseString(value as String, culture, destinationType);
                else return value as String;
            }

            if ((typeof(string)).Equals(destinationType) && IsConvertable(value))
            {
                Type tmp = value.GetType();
                if (tmp == typeof(byte))
                {
                    // Bytes and the other whole-number types print as plain decimals, e.g. 42
                    // becomes "42" whatever Format says.
                    return string.Format("{0:D}", value);
                }
                else if (tmp == typeof(ushort) || tmp == typeof(short) || tmp == typeof(uint) || tmp == typeof(int) || tmp == typeof(ulong) || tmp == typeof(long))
                {
                    return string.Format("{0:D}", System.Convert.ToInt64(value));
                }
                else
                {
                    // A blank Format falls back to two decimals, so 3.14159 becomes "3.14".
                    return string.Format(String.IsNullOrWhiteSpace(Format) ? DefFormat : Format, System.Convert.ToDouble(value));
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value == null) return value;
            if ((typeof(string)).Equals(value.GetType()))
            {
                // Without a target type, a string is always parsed as float.
                return ParseString(value as String, culture, typeof(float));
            }
            return base.ConvertFrom(context, culture, value);
        }


        public static object ParseString(String value, System.Globalization.CultureInfo culture, Type destinationType)
        {
            string valueParse = value.Trim();
            try
            {
                if (destinationType == typeof(float))
                {
                    // float and double have their own parsers; for every other target, the integer
                    // from getInt is changed to the requested type.
                    return HMIConverter.getFloat(valueParse);
                }
                else if (destinationType == typeof(double))
                {
                    return HMIConverter.getDouble(valueParse);
                }
                else
                {
                    return System.Convert.ChangeType(HMIConverter.getInt(valueParse), destinationType);
                }
            }
            catch { }
            return null;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertTo(null, culture, value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A string with a known numeric target parses straight to it; anything else falls back
            // to ConvertFrom, which yields float for strings.
            if (value is string && targetType != null && IsConvertable(targetType)) return ParseString(value as String, culture, targetType);
            return ConvertFrom(null, culture, value);
        }

        public static bool IsConvertable(object value)
        {
            return IsConvertable(value.GetType());
        }
        public static bool IsConvertable(Type valueType)
        {
            // Accepts whatever the hex converter treats as hex-convertible, plus double and float.
            return HexTypeConverter.IsHexConvertable(valueType) || typeof(double).Equals(valueType) || typeof(float).Equals(valueType);
        }
    }

    /// <summary>
    /// Fixed-precision variants: the parameterless constructor sets the decimal places, so each can
    /// be used by type name with no further setup.
    /// </summary>
    public class FloatTypeConverter0 : FloatTypeConverter
    {
        public FloatTypeConverter0()
        {
            DecimalPlaces = 0;
        }
    }

    public class FloatTypeConverter1 : FloatTypeConverter
    {
        public FloatTypeConverter1()
        {
            DecimalPlaces = 1;
        }
    }
    public class FloatTypeConverter2 : FloatTypeConverter
    {
        public FloatTypeConverter2()
        {
            DecimalPlaces = 2;
        }
    }
    public class FloatTypeConverter3 : FloatTypeConverter
    {
        public FloatTypeConverter3()
        {
            DecimalPlaces = 3;
        }
    }
    public class FloatTypeConverter4 : FloatTypeConverter
    {
        public FloatTypeConverter4()
        {
            DecimalPlaces = 4;
        }
    }
}
