using System;
using System.ComponentModel;

namespace SmartFrame.Generic.TypeConverters
{
    /// <summary>
    /// Shows UInt32 values as eight-digit hex such as "0x0000ABCD" and reads hex text, with or
    /// without the 0x prefix, back as a UInt32. Text that does not parse gives null.
    /// </summary>
    public class UInt32HexTypeConverter : HexFullTypeConverter
    {
        public static UInt32HexTypeConverter Instance = new UInt32HexTypeConverter();

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is String)
            {
                return ParseHexString((String)value, culture, typeof(UInt32));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
