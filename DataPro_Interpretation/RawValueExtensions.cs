/*
 * Reinterprets the bits of an unsigned raw value as the signed or floating-point type a response
 * declares, without any numeric conversion. Any other target type returns the value unchanged.
 */
using System;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Reads the raw bits of a received parameter value as the type the response declares.
    /// </summary>
    internal static class RawValueExtensions
    {
        public static object ChangeType(this ushort value, Type type)
        {
            // Unchecked keeps the bits, so 0xFFFF becomes -1.
            return type == typeof(short) ? (object)unchecked((short)value) : value;
        }

        public static object ChangeType(this uint value, Type type)
        {
            if (type == typeof(float))
                return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
            if (type == typeof(int))
                return unchecked((int)value);
            return value;
        }

        public static object ChangeType(this ulong value, Type type)
        {
            // The 64 bits are read as a double; for example, 0x3FF0000000000000 becomes 1.0.
            if (type == typeof(double))
                return BitConverter.Int64BitsToDouble(unchecked((long)value));
            if (type == typeof(long))
                return unchecked((long)value);
            return value;
        }
    }
}
