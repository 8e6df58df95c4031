/*
 * Lets a property grid edit NetworkAddress values as text. A string is trimmed, checked with
 * NetworkAddress.IsValid and then parsed, and an address is shown through its ToString. Every
 * other pair of types goes to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using SmartFrame.Basic;

namespace SmartFrame.Generic.TypeConverters
{
    /// <summary>
    /// Shows a NetworkAddress as its address text and reads a typed address back; text that is
    /// not a valid address is refused.
    /// </summary>
    public class NetworkAddressConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // IsValid and Parse both get the trimmed text, so surrounding spaces do not fail
                // the check.
                text = text.Trim();
                if (!NetworkAddress.IsValid(text))
                {
                    // Text that is not valid throws FormatException with the trimmed text, so the
                    // edit produces no value.
                    throw new FormatException(text);
                }
                return NetworkAddress.Parse(text);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a non-null NetworkAddress going to string is handled here; a null value goes to
            // the base converter.
            if (destinationType == typeof(string) && value is NetworkAddress address)
            {
                return address.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
