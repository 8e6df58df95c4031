using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace SmartFrame.Generic.TypeConverters
{
    /// <summary>
    /// Shows a list as one text with its items joined by ", ", e.g. "COM1, COM3".
    /// </summary>
    public class ConcatValueConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String) && value is IEnumerable && !(value is String))
            {
                return String.Join(", ", ((IEnumerable)value).Cast<object>());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
