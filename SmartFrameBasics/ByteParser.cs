/*
 * Gives the byte width of value types as CAN data holds them, and converts loosely typed values to
 * a target type. Enums accept names or numbers, and nullable targets convert to their underlying
 * type.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SmartFrame.Basic
{
    public static class ByteParser
    {
        /// <summary>
        /// Size in bytes of a value of the given type as it stands in CAN data.
        /// </summary>
        public static int GetSize(Type type)
        {
            if (type == typeof(SP_FLOAT)) return sizeof(int);
            if (type == typeof(SP_STRING) || type == typeof(bool) || type == typeof(char)) return 1;
            return Marshal.SizeOf(type);
        }

        public static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            // A string is parsed by name, ignoring case. Anything else is first converted to the
            // enum's underlying type, so 2L becomes the member with value 2.
            if (type.IsEnum)
                return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
