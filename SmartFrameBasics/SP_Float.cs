/*
 * A fixed-point number with six decimal places that keeps a float and an int scaled by one million
 * side by side. It can be built from either form or from four bytes of a buffer, and converts
 * implicitly to and from float and int. Every IConvertible member works on the float form.
 */
using System;
using System.Diagnostics;

namespace SmartFrame.Basic
{
    [DebuggerDisplay("{FloatValue}")]
    public struct SP_FLOAT : IConvertible
    {
        /// <summary>
        /// Scale between the two forms: the int 1500000 matches the float 1.5.
        /// </summary>
        static readonly float Factor = 1000000;
        public float FloatValue { get; private set; }
        public int IntValue { get; private set; }
        public SP_FLOAT(int value)
        {
            // The int is divided by a float, so the result is a float; a float holds only about
            // seven significant digits, so large ints are not kept exactly.
            FloatValue = value / Factor;
            IntValue = value;
        }
        public SP_FLOAT(float value)
        {
            FloatValue = value;
            // The cast truncates toward zero; for example, 1.5f gives 1500000.
            IntValue = (int)(value * Factor);
        }
        /// <summary>
        /// Reads four bytes at startIndex as an Int32 in the machine's byte order and treats it as
        /// the scaled int.
        /// </summary>
        public SP_FLOAT(byte[] value, int startIndex)
            : this(BitConverter.ToInt32(value, startIndex))
        {

        }
        public static implicit operator SP_FLOAT(float value)
        {
            return new SP_FLOAT(value);
        }
        /// <summary>
        /// A uint converts implicitly to float but not to int, so this calls the float constructor:
        /// 5u gives FloatValue 5 and IntValue 5000000.
        /// </summary>
        public static implicit operator SP_FLOAT(uint value)
        {
            return new SP_FLOAT(value);
        }
        public static implicit operator float(SP_FLOAT value)
        {
            return value.FloatValue;
        }
        public static implicit operator int(SP_FLOAT value)
        {
            return value.IntValue;
        }
        /// <summary>
        /// Reports TypeCode.Single, because it is taken from the float.
        /// </summary>
        public TypeCode GetTypeCode()
        {
            return Convert.GetTypeCode(FloatValue);
        }
        /// <summary>
        /// These conversions ignore provider. Integer targets round the float to the nearest value,
        /// with ties to even, and throw OverflowException when it is out of range.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            return Convert.ToBoolean(FloatValue);
        }
        public char ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(FloatValue);
        }
        public sbyte ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(FloatValue);
        }
        public byte ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(FloatValue);
        }
        public short ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(FloatValue);
        }
        public ushort ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(FloatValue);
        }
        public int ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(FloatValue);
        }
        public uint ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(FloatValue);
        }
        public long ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(FloatValue);
        }
        public ulong ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(FloatValue);
        }
        public float ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(FloatValue);
        }
        public double ToDouble(IFormatProvider provider)
        {
            return Convert.ToDouble(FloatValue);
        }
        public decimal ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(FloatValue);
        }
        public DateTime ToDateTime(IFormatProvider provider)
        {
            // Convert.ToDateTime on a float always throws InvalidCastException.
            return Convert.ToDateTime(FloatValue);
        }
        public String ToString(IFormatProvider provider)
        {
            // Formats the float with the current culture, not provider.
            return Convert.ToString(FloatValue);
        }
        public Object ToType(Type conversionType, IFormatProvider provider)
        {
            // ToType is the only member that passes provider on.
            return Convert.ChangeType(FloatValue, conversionType, provider);
        }
    }
}
