/*
 * Holds one character as a byte, a char and a one-character string at the same time. It can be
 * built from any of these or from one byte of a buffer, and converts implicitly each way. Every
 * IConvertible member works on the byte form.
 */
using System;
using System.Diagnostics;

namespace SmartFrame.Basic
{
    [DebuggerDisplay("{CharValue}")]
    public struct SP_STRING : IConvertible
    {
        public byte ByteValue { get; private set; }
        public char CharValue { get; private set; }
        public string StringValue { get; private set; }
        public SP_STRING(byte value)
        {
            ByteValue = value;
            // Each byte from 0 to 255 maps to the character with the same code, U+0000 to U+00FF.
            CharValue = (char)ByteValue;
            StringValue = CharValue.ToString();
        }
        public SP_STRING(char value)
        {
            CharValue = value;
            // In an unchecked context the cast keeps only the low 8 bits, so U+0141 gives
            // ByteValue 65 while CharValue stays U+0141.
            ByteValue = (byte)CharValue;
            StringValue = CharValue.ToString();
        }
        public SP_STRING(string value)
        {
            // A null string throws at Length, and any length other than one throws
            // ArgumentOutOfRangeException.
            if (value.Length != 1)
                throw new ArgumentOutOfRangeException("string must be one character long.");
            StringValue = value;
            CharValue = value.ToCharArray()[0];
            ByteValue = (byte)CharValue;
        }

        /// <summary>
        /// Only the single byte at startIndex is used; an index outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public SP_STRING(byte[] data, int startIndex)
            : this(data[startIndex])
        {

        }
        public static implicit operator SP_STRING(byte value)
        {
            return new SP_STRING(value);
        }
        public static implicit operator SP_STRING(char value)
        {
            return new SP_STRING(value);
        }
        /// <summary>
        /// Unlike the byte and char conversions, this one can throw, for input that is not exactly
        /// one character long.
        /// </summary>
        public static implicit operator SP_STRING(string value)
        {
            return new SP_STRING(value);
        }
        public static implicit operator byte(SP_STRING value)
        {
            return value.ByteValue;
        }
        public static implicit operator char(SP_STRING value)
        {
            return value.CharValue;
        }
        public static implicit operator string(SP_STRING value)
        {
            return value.StringValue;
        }
        /// <summary>
        /// Reports TypeCode.Byte. Every member below converts ByteValue, not CharValue, and only
        /// ToType passes provider on.
        /// </summary>
        public TypeCode GetTypeCode()
        {
            return ByteValue.GetTypeCode();
        }
        public bool ToBoolean(IFormatProvider provider)
        {
            // True for any non-zero byte.
            return Convert.ToBoolean(ByteValue);
        }
        public char ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(ByteValue);
        }
        public sbyte ToSByte(IFormatProvider provider)
        {
            // Throws OverflowException for bytes above 127.
            return Convert.ToSByte(ByteValue);
        }
        public byte ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(ByteValue);
        }
        public short ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(ByteValue);
        }
        public ushort ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(ByteValue);
        }
        public int ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(ByteValue);
        }
        public uint ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(ByteValue);
        }
        public long ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(ByteValue);
        }
        public ulong ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(ByteValue);
        }
        public float ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(ByteValue);
        }
        public double ToDouble(IFormatProvider provider)
        {
            return Convert.ToDouble(ByteValue);
        }
        public decimal ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(ByteValue);
        }
        public DateTime ToDateTime(IFormatProvider provider)
        {
            // Convert.ToDateTime on a byte always throws InvalidCastException.
            return Convert.ToDateTime(ByteValue);
        }
        public String ToString(IFormatProvider provider)
        {
            // Gives the number, for example "65" for A, while the implicit string conversion gives
            // "A".
            return Convert.ToString(ByteValue);
        }
        public Object ToType(Type conversionType, IFormatProvider provider)
        {
            return Convert.ChangeType(ByteValue, conversionType, provider);
        }
    }
}
