using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;

namespace SmartFrame.Generic.TypeConverters
{
  /// <summary>
  /// Edits an IP address kept as a string: text that is no IP address is refused.
  /// </summary>
  public class IPAddressConverter : StringConverter
  {
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value is string text)
      {
        return IPAddress.Parse(text.Trim()).ToString();
      }
      return base.ConvertFrom(context, culture, value);
    }
  }
}
