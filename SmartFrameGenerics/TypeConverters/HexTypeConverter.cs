/*
 * Converts integer values to hex text and parses hex text back, both as a component-model
 * TypeConverter and as a WPF binding converter. Binding Convert goes through ConvertTo with a null
 * context, and ConvertBack goes through the protected ConvertFrom overload with the binding's
 * target type, so both paths share the enable flag and ParseHexString. Formatting goes through the
 * virtual hexFormat, which HexFullTypeConverter overrides to pad to the width of each type.
 * IsHexConvertable decides which types take part: byte and the six wider signed and unsigned
 * integer types, but not sbyte, float or double.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;

namespace SmartFrame.Generic.TypeConverters
{
    /// <summary>
    /// Formats integer types as 0x-prefixed hex and parses hex text with or without that prefix.
    /// When IsHexConversionEnabled is false, values pass through unchanged.
    /// </summary>
    public class HexTypeConverter : TypeConverter, IValueConverter
    {
        /// <summary>
        /// Shared static instance, so setting IsHexConversionEnabled on it changes the behaviour
        /// for every user of Instance.
        /// </summary>
        public static HexTypeConverter Instance = new HexTypeConverter();
        /// <summary>
        /// When false, ConvertTo and the protected ConvertFrom hand back the value untouched, so
        /// text stays text even for a numeric target.
        /// </summary>
        public bool IsHexConversionEnabled { get; set; } = true;

        /// <summary>
        /// Minimal-width hex, e.g. int 255 gives "0xFF". Negative signed values format as two's
        /// complement, so short -1 gives "0xFFFF".
        /// </summary>
        protected virtual string hexFormat(Type t) { return "0x{0:X}"; }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if ((typeof(string)).Equals(sourceType) || IsHexConvertable(sourceType)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if ((typeof(string)).Equals(destinationType) || IsHexConvertable(destinationType)) return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (IsHexConversionEnabled == false || value == null) return value;
            if ((typeof(string)).Equals(destinationType) || destinationType == typeof(object))
            {
                if (IsHexConvertable(value))
                {
                    // With a destination of object, numbers also become hex text.
                    return string.Format(hexFormat(value.GetType()), value);
                }
            }

            // Text bound for a listed integer type is parsed, and a failed parse returns null
            // instead of throwing. Text bound for string matches neither branch and goes to the
            // base converter.
            if ((typeof(string)).Equals(value.GetType()) && IsHexConvertable(destinationType))
            {
                return ParseHexString(value as String, culture, destinationType);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Needs a context with a PropertyDescriptor, otherwise it throws. Any result different
            // from the input, including a parsed number, is returned as the result.
            var result = ConvertFrom(context.PropertyDescriptor.PropertyType, culture, value);
            // This is a reference comparison, so a failed parse returns null here rather than
            // falling through to the base converter.
            if (result != value)
            {
                return result;
            }
            return base.ConvertFrom(context, culture, value);
        }
        /// <summary>
        /// targetType is read only for text input. A number already of a listed type becomes hex
        /// text whatever the target, e.g. int 16 gives "0x10".
        /// </summary>
        protected virtual object ConvertFrom(Type targetType, System.Globalization.CultureInfo culture, object value)
        {
            if (IsHexConversionEnabled == false || value == null) return value;
            if ((typeof(string)).Equals(value.GetType()))
            {
                return ParseHexString((String)value, culture, targetType);
            }
            // The byte check is already covered by IsHexConvertable.
            if (typeof(Byte).Equals(value.GetType()) || IsHexConvertable(value))
            {
                return string.Format(hexFormat(value.GetType()), value);
            }
            return value;
        }

        /// <summary>
        /// Digits are always read as hex, so "10" gives 16. Overflow, bad digits and unlisted types
        /// all give null. Signed types accept two's complement, so "FFFF" as a short gives -1.
        /// </summary>
        public static object ParseHexString(String value, System.Globalization.CultureInfo culture, Type destinationType)
        {
            // A null value throws here, before the try block.
            var valueTrimed = value.Trim();
            try
            {
                // AllowHexSpecifier rejects a "0x" prefix, so it has to be stripped first. The
                // check ignores case, so "0X1F" also parses, and only one prefix is removed.
                if (valueTrimed.StartsWith("0x",StringComparison.OrdinalIgnoreCase)) valueTrimed = valueTrimed.Substring(2);
                // Some branches start with a plain if rather than else if, but each branch
                // returns, so at most one parse runs.
                if (destinationType == typeof(byte))
                {
                    return byte.Parse(valueTrimed, System.Globalization.NumberStyles.AllowHexSpecifier, culture);
                }
                if (destinationType == typeof(ushort))
                {
                    return ushort.Parse(valueTrimed, System.Globalization.NumberStyles.AllowHexSpecifier, culture);
                }
                else if (destinationType == typeof(short))
                {
                    return short.Parse(valueTrimed, System.Globalization.NumberStyles.AllowHexSpecifier, culture);
                }
                if (destinationType == typeof(uint))
                {
                    return uint.Parse(valueTrimed, System.Globalization.NumberStyles.AllowHexSpecifier, culture);
                }
                else if (destinationType == typeof(int))
                {
                    return int.Parse(valueTrimed, System.Globalization.NumberStyles.AllowHexSpecifier, culture);
                }
                else if (destinationType == typeof(ulong))
                {
                    return ulong.Parse(valueTrimed, System.Globalization.NumberStyles.AllowHexSpecifier, culture);
                }
                else if (destinationType == typeof(long))
                {
                    return long.Parse(valueTrimed, System.Globalization.NumberStyles.AllowHexSpecifier, culture);
                }
            }
            catch { }
            return null;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The null context is never read by ConvertTo itself; it only reaches the base
            // converter.
            return ConvertTo(null, culture, value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Calls the protected overload directly, so no PropertyDescriptor is needed, unlike
            // the public ConvertFrom.
            return ConvertFrom(targetType, culture, value);
        }

        public static bool IsHexConvertable(object value)
        {
            // GetType throws on a null value; ConvertTo checks for null before calling this.
            return IsHexConvertable(value.GetType());
        }
        public static bool IsHexConvertable(Type valueType)
        {
            return valueType == typeof(byte)
                || valueType == typeof(ushort) || valueType == typeof(short)
                || valueType == typeof(uint) || valueType == typeof(int)
                || valueType == typeof(ulong) || valueType == typeof(long);
        }

    }


    /// <summary>
    /// Pads hex to the full width of the type, e.g. byte 5 gives "0x05" and int 5 gives
    /// "0x00000005".
    /// </summary>
    public class HexFullTypeConverter : HexTypeConverter
    {
        /// <summary>
        /// A separate object from HexTypeConverter.Instance, so the enable flag on one does not
        /// affect the other.
        /// </summary>
        public static HexFullTypeConverter Instance = new HexFullTypeConverter();
        protected override string hexFormat(Type t)
        {
            if (t == typeof(byte))
                return "0x{0:X02}";
            if (t == typeof(ushort) || t == typeof(short))
                return "0x{0:X04}";
            if (t == typeof(uint) || t == typeof(int))
                return "0x{0:X08}";
            // X016 pads to sixteen digits, so long 1 gives "0x0000000000000001", and long -1 gives
            // sixteen F digits.
            if (t == typeof(ulong) || t == typeof(long))
                return "0x{0:X016}";

            return base.hexFormat(t);
        }
    }

}
