/*
 * Converts numeric values to text and back. On output, values below 65535 are written in decimal
 * and larger ones as 0x-prefixed hex. Text is read as a decimal first, and only falls back to the
 * inherited hex parsing when that fails or gives 65535 or more. ConvertFrom only picks a direction
 * and hands off to ConvertTo.
 */
using System;
using System.Globalization;


namespace SmartFrame.Generic.TypeConverters
{
   public class BusTypeConverter : HexTypeConverter
    {
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // With hex conversion switched off, the value passes through untouched.
            if (IsHexConversionEnabled == false || value == null) return value;
            if (destinationType == typeof(String) || destinationType == typeof(object))
            {
                if (IsHexConvertable(value))
                {
                    try {
                        ulong tmp = System.Convert.ToUInt64(value);
                        if (tmp < 65535)
                        {
                            return tmp.ToString();
                        }
                    } catch {};
                    
                    // Reached for 65535 and above, or when ToUInt64 throws, as for a negative
                    // value: 70000 becomes "0x11170".
                    return string.Format("0x{0:X}", value);
                }
            }

            if (value.GetType() == typeof(string) && IsHexConvertable(destinationType))
            {
                try {
                    // Plain digits are read as decimal, so "10" gives 10, not 16; text such as
                    // "0x1F" throws here and ends up in ParseHexString.
                    ulong tmp = ulong.Parse(value as String, culture);
                    if (tmp < 65535)
                    {
                        // Decimals out of range for byte or short give null, e.g. "300" aimed at
                        // byte.
                        if(tmp > 255 && Object.Equals(destinationType, typeof(byte)))
                        {
                            return null;
                        }
                        else if(tmp > 32767 && Object.Equals(destinationType, typeof(short)))
                        {
                            return null;
                        }
                        return System.Convert.ChangeType(tmp, destinationType);
                    }
                } catch {};
                return ParseHexString(value as String, culture, destinationType);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext ctx, System.Globalization.CultureInfo c, object value)
        {
            // Strings are converted to UInt32, anything else to String.
            return ConvertTo(ctx, c, value, value.GetType() == typeof(String) ? typeof(UInt32) : typeof(String));
        }
    }
}
