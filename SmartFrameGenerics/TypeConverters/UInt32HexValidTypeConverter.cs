/*
 * Shows UInt32 values as eight-digit 0x hex, or "NC" for anything up to 0x1000000. Parses hex
 * text, with or without a 0x prefix, back into a UInt32. Other types and directions are left to
 * the hex base converter.
 */
using System;
using System.ComponentModel;

namespace SmartFrame.Generic.TypeConverters
{
    public class UInt32HexValidTypeConverter : HexTypeConverter
    {
        public static UInt32HexValidTypeConverter Instance = new UInt32HexValidTypeConverter();
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String) && value.GetType() == typeof(UInt32))
            {
                // The boundary is inclusive: 0x1000000 shows "NC", while 0x1000001 shows
                // "0x01000001".
                if (System.Convert.ToUInt32(value) <= 0x1000000)
                    return "NC";
                else
                {
                    var tmp = string.Format("0x{0:X08}", value);
                    return tmp;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        protected override object ConvertFrom(Type targetType, System.Globalization.CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(String) && targetType == typeof(UInt32))
            {
                string hexValue = ((String)value).Trim();
                if (hexValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) hexValue = hexValue.Substring(2);
                uint output = 0;
                // The success flag is ignored: unparseable text such as "NC" leaves 0, which
                // formats back as "NC".
                uint.TryParse(hexValue, System.Globalization.NumberStyles.AllowHexSpecifier, culture, out output);
                return output;
            }

            return base.ConvertFrom(targetType, culture, value);
        }
    }
}
