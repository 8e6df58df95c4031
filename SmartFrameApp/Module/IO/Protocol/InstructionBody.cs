/*
 * Holds one 24-byte protocol instruction and converts it between typed fields and bytes. Create
 * parses a byte array or list, optionally with a start offset, through Init. Init decodes the
 * header fields in the chosen byte order, keeps the 8 value bytes exactly as received and records
 * that order in usesBigEndian. SetValue range-checks a new value, sets Type and encodes the value
 * into the same 8-byte buffer; the private typed getters decode it back, reversing the buffer when
 * it is big-endian. AddPayload, SetPayload and Payload write the body out again, re-encoding the
 * value only when the requested byte order differs from the stored one. SetDim and SetSignature
 * patch a single field of an already serialized body.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.Protocol;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// A new instance, which is what Create returns when data is null or of an unrecognized type,
    /// has zero header fields, Type INSTR_I32 and eight zero value bytes, so Value reads as Int32
    /// 0.
    /// </summary>
    public class InstructionBody
    {
        /// <summary>
        /// Equals OFFSET_VALUE plus the 8 value bytes: 16 + 8 = 24.
        /// </summary>
        public const int EXPECTED_SIZE_V2 = 24; // this includes sending extra 8 bytes for the large Values

        /// <summary>
        /// Byte positions of each field from the start of the body, to which callers add their own
        /// offset. Init, SetPayload, SetDim and SetSignature repeat these numbers as literals, so a
        /// layout change must be made there as well. The fields at 2, 4, 8, 10 and 12 are
        /// multi-byte and follow the requested byte order.
        /// </summary>
        public const int OFFSET_REQUEST = 0;
        public const int OFFSET_RESPONSE = 1;
        public const int OFFSET_SECTION = 2;
        public const int OFFSET_ID = 4;
        public const int OFFSET_TYPE = 6;
        public const int OFFSET_DIMCOUNT = 7;
        public const int OFFSET_IDX0 = 8;
        public const int OFFSET_IDX1 = 10;
        public const int OFFSET_SIGNATURE = 12;
        public const int OFFSET_VALUE = 16;

        /// <summary>
        /// V2 = 24 bytes
        /// </summary>
        /// <param name="MajorVersion"></param>
        /// <returns></returns>
        public static int ExpectedSize(short MajorVersion)
        {
            // Only major version 2 has a known size. Any other version yields 0, which Create
            // treats as unsupported and answers with null.
            switch (MajorVersion)
            {
                case 2: return EXPECTED_SIZE_V2;
            }
            return 0;
        }

        #region helpers

        /// <summary>
        /// Byte order that the current contents of valueBytes were written in. Init and SetValue
        /// set it, the typed getters decode with it, and getValueBytes compares against it to
        /// decide whether re-encoding is needed.
        /// </summary>
        private bool usesBigEndian { get; set; }
        /// <summary>
        /// Eight-byte value buffer. On a little-endian host, little-endian data sits at the front,
        /// and big-endian data is that layout reversed as a whole, so it sits at the back. Example:
        /// UInt32 0x01020304 is 04 03 02 01 00 00 00 00 in little-endian and 00 00 00 00 01 02 03
        /// 04 in big-endian.
        /// </summary>
        byte[] valueBytes = new byte[8];

        #region Request

        /// <summary>
        /// offset 0 - 1 byte
        /// </summary>
        public SMSInterfaceUtils.RequestTypes Request { get; set; }
        /// <summary>
        /// 1 byte, 
        /// </summary>
        public SMSInterfaceUtils.Responses Response { get; set; }  // used only for response
        /// <summary>
        /// offset 2..3 2 bytes
        /// </summary>
        public UInt16 Section { get; set; }
        /// <summary>
        /// offset 4..5 - 2 bytes
        /// </summary>
        public UInt16 ID { get; set; }
        /// <summary>
        /// Init overwrites this default with the raw byte at offset 6, and every successful
        /// SetValue sets it to the target type.
        /// </summary>
        public SMSInterfaceUtils.DataTypes Type { get; set; } = SMSInterfaceUtils.DataTypes.INSTR_I32;


        /// <summary>
        /// Stored as one byte at offset 7. Init casts the received byte without checking that it is
        /// one of these three values.
        /// </summary>
        public enum Dimension : byte
        {
            Value = 0,
            Dim1 = 1,
            Dim2 = 2
        }

        /// <summary>
        /// offset 7 1 byte
        /// </summary>
        public Dimension Dim { get; set; }

        /// <summary>
        /// offset 8..9  - 2 bytes - table index
        /// </summary>
        public UInt16 idx0 { get; set; }

        /// <summary>
        /// offset 10..11  - 2 bytes (word) - table index
        /// </summary>
        public UInt16 idx1 { get; set; }

        /// <summary>
        /// offset 12..15   4 bytes DWORD
        /// </summary>
        public UInt32 Signature { get; set; }

        /// <summary>
        /// offset 16..23    8 bytes
        /// </summary>
        /// <returns></returns>
        public object Value
        {
            // Decodes valueBytes as the type named by Type and returns it boxed. INSTR_U64 and any
            // Type not listed fall to the default and read all 8 bytes as UInt64.
            get
            {
                switch (Type)
                {
                    case SMSInterfaceUtils.DataTypes.INSTR_F32: return f32Value;

                    case SMSInterfaceUtils.DataTypes.INSTR_I8: return i8Value;
                    case SMSInterfaceUtils.DataTypes.INSTR_U8: return u8Value;
                    case SMSInterfaceUtils.DataTypes.INSTR_I16: return i16Value;
                    case SMSInterfaceUtils.DataTypes.INSTR_U16: return u16Value;
                    case SMSInterfaceUtils.DataTypes.INSTR_U32: return u32Value;
                    case SMSInterfaceUtils.DataTypes.INSTR_I32: return i32Value;

                    case SMSInterfaceUtils.DataTypes.INSTR_F64: return f64Value;
                    case SMSInterfaceUtils.DataTypes.INSTR_I64: return i64Value;
                    default: return u64Value;
                }
            }
        }

        /// <summary>
        /// Null or blank text is treated as "0". The text first goes through
        /// HMIConverter.ParseValue for dt. Only when that returns null is a second attempt made for
        /// 32-bit types, and whatever results is passed to the object overload, which returns Err
        /// for null.
        /// </summary>
        public SMSInterfaceUtils.Responses SetValue(string sValue, SMSInterfaceUtils.DataTypes dt, bool useBigEndian = false)
        {
            if (string.IsNullOrWhiteSpace(sValue))
                sValue = "0";

            var value = HMIConverter.ParseValue(sValue, dt);

            if (value == null)
            {
                // possible reinterpret between signed and unsigned 32 bit
                try
                {
                    // Parses with the opposite signedness and keeps the same four bytes. For
                    // example, if getValidUInt32 yields 4294967295, its bytes FF FF FF FF read
                    // back as Int32 -1; for INSTR_U32, an int -1 from getValidInt becomes
                    // 4294967295. Other types skip this step, and any exception leaves value null.
                    switch (dt)
                    {
                        case SMSInterfaceUtils.DataTypes.INSTR_I32:
                            {
                                value = BitConverter.ToInt32(BitConverter.GetBytes(HMIConverter.getValidUInt32(sValue)), 0);
                            }
                            break;
                        case SMSInterfaceUtils.DataTypes.INSTR_U32:
                            {
                                value = BitConverter.ToUInt32(BitConverter.GetBytes(HMIConverter.getValidInt(sValue)), 0);
                            }
                            break;
                    }
                }
                catch
                {

                }
            }
            // A null value here makes the overload return Err without touching the stored value.
            return SetValue(value, dt, useBigEndian);
        }

        /// <summary>
        /// Lets DataTypesOfObject choose the target type from the runtime value, then takes the
        /// same range-checked path.
        /// </summary>
        internal SMSInterfaceUtils.Responses SetValue(object value, bool useBigEndian = false)
        {
            return SetValue(value, SMSInterfaceUtils.DataTypesOfObject(value), useBigEndian);
        }

        /// <summary>
        /// Range-checks the value against dt, then stores it and sets Type to dt; returns
        /// Err_Min or Err_Max when out of range, Err on null, an unknown dt
        /// or a conversion exception.
        /// </summary>
        public SMSInterfaceUtils.Responses SetValue(object value, SMSInterfaceUtils.DataTypes dt, bool useBigEndian = false)
        {
            // Null is rejected before usesBigEndian is assigned, so both the stored bytes and
            // their order stay as they were.
            if (value == null)
                return SMSInterfaceUtils.Responses.Err;

            // d, t and u hold the input widened to double, Int64 or UInt64, so a single comparison
            // can test the range of any narrower target.
            double d;
            long t;
            ulong u;

            // The order is recorded before the switch because the instance setValue overloads
            // encode into valueBytes using usesBigEndian.
            usesBigEndian = useBigEndian;
            try
            {
                // Each case first checks whether the box already holds exactly the target type and
                // unboxes it directly; otherwise it converts through Convert, which also accepts
                // strings and other numeric types. Example: int 300 with INSTR_I8 widens to t =
                // 300, exceeds SByte.MaxValue 127 and returns Err_Max without storing anything.
                switch (dt)
                {
                    case SMSInterfaceUtils.DataTypes.INSTR_F64:
                        if (Convert.GetTypeCode(value) == TypeCode.Double)
                        {
                            setValue((double)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        setValue(Convert.ToDouble(value));
                        return SMSInterfaceUtils.Responses.Succes;
                    case SMSInterfaceUtils.DataTypes.INSTR_F32:

                        if (Convert.GetTypeCode(value) == TypeCode.Single)
                        {
                            setValue((float)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // The bounds are float.MinValue and float.MaxValue, the largest finite
                        // negative and positive floats, not the smallest magnitudes. A double such
                        // as 1e-50 therefore passes, and Convert.ToSingle rounds it to 0.
                        d = Convert.ToDouble(value);
                        if (d < float.MinValue)
                            return SMSInterfaceUtils.Responses.Err_Min;
                        else if (d > float.MaxValue)
                            return SMSInterfaceUtils.Responses.Err_Max;
                        setValue(Convert.ToSingle(value));
                        return SMSInterfaceUtils.Responses.Succes;

                    case SMSInterfaceUtils.DataTypes.INSTR_I8:

                        if (Convert.GetTypeCode(value) == TypeCode.SByte)
                        {
                            setValue((sbyte)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // Convert.ToInt64 rounds fractional input to the nearest integer, with
                        // halves going to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4
                        // before the range test.
                        t = Convert.ToInt64(value);
                        if (t < SByte.MinValue)
                            return SMSInterfaceUtils.Responses.Err_Min;
                        else if (t > SByte.MaxValue)
                            return SMSInterfaceUtils.Responses.Err_Max;
                        setValue(Convert.ToSByte(t));
                        return SMSInterfaceUtils.Responses.Succes;

                    case SMSInterfaceUtils.DataTypes.INSTR_I16:

                        if (Convert.GetTypeCode(value) == TypeCode.Int16)
                        {
                            setValue((Int16)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // Example: 40000 gives t = 40000, which is above Int16.MaxValue 32767, so
                        // Err_Max; -40000 gives Err_Min.
                        t = Convert.ToInt64(value);
                        if (t < Int16.MinValue)
                            return SMSInterfaceUtils.Responses.Err_Min;
                        else if (t > Int16.MaxValue)
                            return SMSInterfaceUtils.Responses.Err_Max;
                        setValue(Convert.ToInt16(t));
                        return SMSInterfaceUtils.Responses.Succes;

                    case SMSInterfaceUtils.DataTypes.INSTR_I32:

                        if (Convert.GetTypeCode(value) == TypeCode.Int32)
                        {
                            setValue((Int32)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // Inputs outside Int64 range, such as a UInt64 above Int64.MaxValue, make
                        // Convert.ToInt64 throw and end in Err rather than Err_Max.
                        t = Convert.ToInt64(value);
                        if (t < Int32.MinValue)
                            return SMSInterfaceUtils.Responses.Err_Min;
                        else if (t > Int32.MaxValue)
                            return SMSInterfaceUtils.Responses.Err_Max;
                        setValue(Convert.ToInt32(t));
                        return SMSInterfaceUtils.Responses.Succes;

                    /* unsigned */

                    case SMSInterfaceUtils.DataTypes.INSTR_U8:

                        if (Convert.GetTypeCode(value) == TypeCode.Byte)
                        {
                            setValue((byte)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // No underflow branch for unsigned types: Convert.ToUInt64 throws on a
                        // negative input, which the catch turns into Err.
                        u = Convert.ToUInt64(value);
                        // Example: 256 gives u = 256, which is above 255, so the result is
                        // Err_Max.
                        if (u > byte.MaxValue)
                            return SMSInterfaceUtils.Responses.Err_Max;
                        setValue(Convert.ToByte(u));
                        return SMSInterfaceUtils.Responses.Succes;


                    case SMSInterfaceUtils.DataTypes.INSTR_U16:

                        if (Convert.GetTypeCode(value) == TypeCode.UInt16)
                        {
                            setValue((UInt16)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // Same pattern as INSTR_U8, with the bound 65535.
                        u = Convert.ToUInt64(value);
                        if (u > UInt16.MaxValue)
                            return SMSInterfaceUtils.Responses.Err_Max;
                        setValue(Convert.ToUInt16(u));
                        return SMSInterfaceUtils.Responses.Succes;

                    case SMSInterfaceUtils.DataTypes.INSTR_U32:


                        if (Convert.GetTypeCode(value) == TypeCode.UInt32)
                        {
                            setValue((UInt32)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        u = Convert.ToUInt64(value);
                        if (u > UInt32.MaxValue)
                            return SMSInterfaceUtils.Responses.Err_Max;
                        setValue(Convert.ToUInt32(u));
                        return SMSInterfaceUtils.Responses.Succes;

                    case SMSInterfaceUtils.DataTypes.INSTR_U64:

                        if (Convert.GetTypeCode(value) == TypeCode.UInt64)
                        {
                            setValue((UInt64)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // No range check needed since the target is the widest unsigned type;
                        // out-of-range input throws and ends in Err.
                        setValue(Convert.ToUInt64(value));
                        return SMSInterfaceUtils.Responses.Succes;

                    case SMSInterfaceUtils.DataTypes.INSTR_I64:

                        if (Convert.GetTypeCode(value) == TypeCode.Int64)
                        {
                            setValue((Int64)value);
                            return SMSInterfaceUtils.Responses.Succes;
                        }
                        // Convert.ToInt64 throws on input outside Int64 range, which ends in Err.
                        setValue(Convert.ToInt64(value));
                        return SMSInterfaceUtils.Responses.Succes;

                }
            }
            catch
            { // overflow / underflows
            }

            // Reached on a conversion exception or when dt matches no case. In both situations
            // valueBytes and Type are left unchanged, because every conversion happens before any
            // setValue call.
            return SMSInterfaceUtils.Responses.Err;
        }

        private UInt32 u32Value
        {
            // Reversing the whole buffer undoes the big-endian layout and brings the value's bytes
            // back to index 0. Reverse().ToArray() builds a copy, so valueBytes itself keeps its
            // stored order.
            get => BitConverter.ToUInt32((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);
        }

        private Int32 i32Value
        {
            get => BitConverter.ToInt32((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);
        }

        private UInt16 u16Value
        {
            get => BitConverter.ToUInt16((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);
        }

        private Int16 i16Value
        {
            get => BitConverter.ToInt16((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);            
        }

        private byte u8Value
        {
            get
            {
                // A single byte needs no reversal: big-endian storage moved it from index 0 to
                // index 7.
                if (usesBigEndian)
                    return valueBytes[7];
                return valueBytes[0];

            }
        }

        private sbyte i8Value
        {
            get
            {
                // The raw byte is reinterpreted as signed, so 0xFF reads as -1.
                return (usesBigEndian ? (sbyte) valueBytes[7] : (sbyte) valueBytes[0]);
            }
             
        }

        private float f32Value
        {
            get => BitConverter.ToSingle((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);
        }

        // u64
        private UInt64 u64Value
        {
            get => BitConverter.ToUInt64((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);
        }

        private Int64 i64Value
        {
            get => BitConverter.ToInt64((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);
        }

        private double f64Value
        {
            get => BitConverter.ToDouble((usesBigEndian ? valueBytes.Reverse().ToArray() : valueBytes), 0);
        }

        // UAT functions
        internal byte[] getUATValueBytes()
        {
            // Builds the 4-byte form from the decoded Value, always in BitConverter's host order,
            // regardless of usesBigEndian.
            return getUATValueBytes(Value, Type);
        }

        internal byte[] getValueBytes(bool useBigEndian)
        {
            // When the requested order matches the stored one, the live valueBytes array itself is
            // returned, not a copy; AddPayload and SetPayload only copy from it. Otherwise the
            // value is decoded and re-encoded into a fresh 8-byte array, leaving the stored bytes
            // and usesBigEndian unchanged.
            if (useBigEndian != usesBigEndian)
            {
                return getValueBytes(Value, Type, useBigEndian);
            }

            return valueBytes;
        }

        /// <summary>
        /// Encodes a decoded value into a new 8-byte array through the static setValue overloads. A
        /// dt with no case leaves all 8 bytes zero.
        /// </summary>
        private static byte[] getValueBytes(object Value, SMSInterfaceUtils.DataTypes dt, bool useBigEndian)
        {
            var value = Value; // getvalue

            var s = new byte[8];

            switch (dt)
            {
                case SMSInterfaceUtils.DataTypes.INSTR_F64:
                    setValue(Convert.ToDouble(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_F32:
                    setValue(Convert.ToSingle(value), s, useBigEndian);
                    break;


                case SMSInterfaceUtils.DataTypes.INSTR_I8:
                    setValue(Convert.ToSByte(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_U8:
                    setValue(Convert.ToByte(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_I16:
                    setValue(Convert.ToInt16(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_U16:
                    setValue(Convert.ToUInt16(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_U32:
                    setValue(Convert.ToUInt32(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_I32:
                    setValue(Convert.ToInt32(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_I64:
                    setValue(Convert.ToInt64(value), s, useBigEndian);
                    break;
                case SMSInterfaceUtils.DataTypes.INSTR_U64:
                    setValue(Convert.ToUInt64(value), s, useBigEndian);
                    break;
            }

            return s;
        }

        /// <summary>
        /// F32 keeps its 4 float bytes. Signed types up to 32 bits widen to Int32 and unsigned ones
        /// to UInt32, so an I8 of -1 becomes FF FF FF FF. F64, I64, U64 and any other type yield
        /// four zero bytes.
        /// </summary>
        private static byte[] getUATValueBytes(object Value, SMSInterfaceUtils.DataTypes dt)
        {
            switch (dt)
            {
                case SMSInterfaceUtils.DataTypes.INSTR_F32:
                    return BitConverter.GetBytes((float)Value);
                case SMSInterfaceUtils.DataTypes.INSTR_I8:
                case SMSInterfaceUtils.DataTypes.INSTR_I16:
                case SMSInterfaceUtils.DataTypes.INSTR_I32:
                    return BitConverter.GetBytes(Convert.ToInt32(Value)); // sent as integer
                case SMSInterfaceUtils.DataTypes.INSTR_U8:
                case SMSInterfaceUtils.DataTypes.INSTR_U16:
                case SMSInterfaceUtils.DataTypes.INSTR_U32:
                    return BitConverter.GetBytes(Convert.ToUInt32(Value));
                default:
                    return new byte[4];
            }
        }

        /// <summary>
        /// Each instance setter records the matching Type, then encodes into valueBytes with the
        /// order already held in usesBigEndian. SetValue assigns that order before calling them.
        /// </summary>
        private void setValue(UInt32 u32Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_U32;
            setValue(u32Value, this.valueBytes, usesBigEndian);
        }

        private void setValue(Int32 i32Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_I32;
            setValue(i32Value, this.valueBytes, usesBigEndian);
        }

        private void setValue(UInt16 u16Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_U16;
            setValue(u16Value, this.valueBytes, usesBigEndian);
            return;
        }

        private void setValue(Int16 i16Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_I16;
            setValue(i16Value, this.valueBytes, usesBigEndian);
        }


        private void setValue(byte u8Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_U8;
            setValue(u8Value, this.valueBytes, usesBigEndian);
            return;
        }

        private void setValue(sbyte i8Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_I8;
            setValue(i8Value, this.valueBytes, usesBigEndian);
        }


        private void setValue(float f32Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_F32;
            setValue(f32Value, this.valueBytes, usesBigEndian);
        }

        // u64
        private void setValue(UInt64 u64Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_U64;
            setValue(u64Value, this.valueBytes, usesBigEndian);
        }

        private void setValue(Int64 i64Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_I64;
            setValue(i64Value, this.valueBytes, usesBigEndian);
        }

        private void setValue(double f64Value)
        {
            Type = SMSInterfaceUtils.DataTypes.INSTR_F64;
            setValue(f64Value, this.valueBytes, usesBigEndian);
        }

        /// <summary>
        /// Clears the upper half, writes the 4 value bytes at the front, then reverses all 8 bytes
        /// for big-endian. On a little-endian host the value then occupies indices 4 to 7, with its
        /// most significant byte at index 4. Without the clear, bytes of an earlier wider value
        /// would stay in the 8 bytes that are sent.
        /// </summary>
        private static void setValue(UInt32 u32Value, byte[] a, bool useBigEndian)
        {
            Array.Clear(a, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(u32Value), 0, a, 0, 4);
            if (useBigEndian)
                Array.Reverse(a);
        }

        private static void setValue(Int32 i32Value, byte[] a, bool useBigEndian)
        {
            Array.Clear(a, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(i32Value), 0, a, 0, 4);
            if (useBigEndian)
                Array.Reverse(a);
        }

        private static void setValue(UInt16 u16Value, byte[] a, bool useBigEndian)
        {
            // Array.Clear(a, 2, 6) clears indices 2 to 7, the six bytes after the two value bytes.
            Array.Clear(a, 2, 4 + 2);
            Buffer.BlockCopy(BitConverter.GetBytes(u16Value), 0, a, 0, 2);
            if (useBigEndian)
                Array.Reverse(a);
            return;
        }

        private static void setValue(Int16 i16Value, byte[] a, bool useBigEndian)
        {
            Array.Clear(a, 2, 4 + 2);
            Buffer.BlockCopy(BitConverter.GetBytes(i16Value), 0, a, 0, 2);
            if (useBigEndian)
                Array.Reverse(a);
        }


        private static void setValue(byte u8Value, byte[] a, bool useBigEndian)
        {
            // All 8 bytes are cleared and the byte goes to index 0; big-endian reversal then moves
            // it to index 7, where u8Value reads it.
            Array.Clear(a, 0, 8);
            a[0] = u8Value;
            if (useBigEndian)
                Array.Reverse(a);
            return;
        }

        private static void setValue(sbyte i8Value, byte[] a, bool useBigEndian)
        {
            Array.Clear(a, 0, 8);

            // On a little-endian host, the low byte of the sign-extended short is the sbyte's own
            // bit pattern, so -1 stores 0xFF.
            var arr = BitConverter.GetBytes((short)i8Value);
            a[0] = arr[0];
            if (useBigEndian)
                Array.Reverse(a);
        }


        private static void setValue(float f32Value, byte[] a, bool useBigEndian)
        {
            Array.Clear(a, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(f32Value), 0, a, 0, 4);
            if (useBigEndian)
                Array.Reverse(a);
        }

        // u64
        private static void setValue(UInt64 u64Value, byte[] a, bool useBigEndian)
        {
            // All 8 bytes are overwritten, so the 64-bit types need no clearing.
            Buffer.BlockCopy(BitConverter.GetBytes(u64Value), 0, a, 0, 8);
            if (useBigEndian)
                Array.Reverse(a);
        }

        private static void setValue(Int64 i64Value, byte[] a, bool useBigEndian)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(i64Value), 0, a, 0, 8);
            if (useBigEndian)
                Array.Reverse(a);
        }

        private static void setValue(double f64Value, byte[] a, bool useBigEndian)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(f64Value), 0, a, 0, 8);
            if (useBigEndian)
                Array.Reverse(a);
        }

        #endregion

        /// <summary>
        /// Returns Value as string
        /// </summary>
        public string strValue
        {
            // Integer types use the boxed value's default ToString. F64 is shown with 7 decimal
            // places and F32 with 4, so 1.5f becomes "1.5000", with the decimal separator taken
            // from the current culture. Unknown types give "?".
            get
            {
                switch (Type)
                {
                    case SMSInterfaceUtils.DataTypes.INSTR_I8: 
                    case SMSInterfaceUtils.DataTypes.INSTR_U8:
                    case SMSInterfaceUtils.DataTypes.INSTR_I16: 
                    case SMSInterfaceUtils.DataTypes.INSTR_U16:	
                    case SMSInterfaceUtils.DataTypes.INSTR_I32: 
                    case SMSInterfaceUtils.DataTypes.INSTR_U32:		
                    case SMSInterfaceUtils.DataTypes.INSTR_I64: 
                    case SMSInterfaceUtils.DataTypes.INSTR_U64:
                        return Value.ToString();

                    case SMSInterfaceUtils.DataTypes.INSTR_F64: 
                        return f64Value.ToString("F7");
                    case SMSInterfaceUtils.DataTypes.INSTR_F32:
                        return f32Value.ToString("F4");
                }
                return "?";
            }
        }

        /// <summary>
        /// A null or blank format falls back to strValue. Otherwise the value is decoded as Type
        /// and formatted with the given .NET format string; types not listed return "?".
        /// </summary>
        public string getFormatValue(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
                return strValue;

            switch (Type)
            {
                case SMSInterfaceUtils.DataTypes.INSTR_F32: return f32Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_I8: return i8Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_U8: return u8Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_I16: return i16Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_U16: return u16Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_U32: return u32Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_I32: return i32Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_F64: return f64Value.ToString(format);
                case SMSInterfaceUtils.DataTypes.INSTR_I64: return i64Value.ToString(format);
                default: return "?";
            }
        }

        public override string ToString()
        {
            // Argument 3 (idx1) is printed before argument 2 (idx0). For example, Section 5, ID 7,
            // idx0 1 and idx1 2 give "S: 5 P: 7[2,1] V " followed by strValue.
            return String.Format("S: {0} P: {1}[{3},{2}] V {4}", Section, ID, idx0, idx1, strValue);
        }

        /// <summary>
        /// Returns null for an unsupported MajorVersion, for data too short to hold 24 bytes after
        /// the offset, and on any exception. data may be a List&lt;byte&gt; or a byte[], either one
        /// alone or paired with a start offset in a Tuple. Example: a 30-byte array with offset 6
        /// passes, since 30 &gt;= 24 + 6.
        /// </summary>
        public static InstructionBody Create(Int16 MajorVersion, bool useBigEndian = false, object data = null)
        {
            int exSize = ExpectedSize(MajorVersion);
            if (exSize == 0)
            {
                return null;
            }

            var b = new InstructionBody();

            try
            {
                List<byte> l8b = null;
                byte[] b8 = null;
                int offset = 0;

                if (data is List<byte>)
                    l8b = data as List<byte>;
                else if (data is byte[])
                    b8 = data as byte[];
                else if (data is Tuple<byte[], int>)
                {
                    var t = data as Tuple<byte[], int>;
                    b8 = t.Item1; offset = t.Item2;
                }
                else if (data is Tuple<List<byte>, int>)
                {
                    var t = data as Tuple<List<byte>, int>;
                    l8b = t.Item1; offset = t.Item2;
                }

                if (l8b != null)
                {
                    // Both Init overloads always return true, so the length test is what rejects
                    // input. A negative offset passes that test, but the indexing in Init then
                    // throws, and the catch returns null.
                    if (l8b.Count < exSize + offset || !b.Init(l8b, useBigEndian, offset))
                        return null;
                }

                if (b8 != null)
                {
                    if (b8.Length < exSize + offset || !b.Init(b8, useBigEndian, offset))
                        return null;
                }

                return b;
            }
            catch
            {

            }
            return null;

        }

        /// <summary>
        /// Header fields are decoded through Helper in the given byte order. The 8 value bytes are
        /// copied unchanged, and usesBigEndian records their order so the typed getters can decode
        /// them later. Response is read through sbyte, so a received 0xFF becomes the enum value
        /// -1.
        /// </summary>
        private bool Init(List<byte> data, bool useBigEndian, int offset = 0)
        {
            Request = (SMSInterfaceUtils.RequestTypes)data[offset + 0];
            Response = (SMSInterfaceUtils.Responses)(sbyte)data[offset + 1];
            Section = Helper.GetUInt16(data, offset + 2, useBigEndian);
            ID = Helper.GetUInt16(data, offset + 4, useBigEndian);
            // Type and Dim are cast from raw bytes without validation. An unknown Type makes Value
            // read the bytes as UInt64 and makes strValue return "?".
            Type = (SMSInterfaceUtils.DataTypes)data[offset + 6];
            Dim = (Dimension)data[offset + 7];
            idx0 = Helper.GetUInt16(data, offset + 8, useBigEndian);
            idx1 = Helper.GetUInt16(data, offset + 10, useBigEndian);
            Signature = Helper.GetUInt32(data, offset + 12, useBigEndian);

            usesBigEndian = useBigEndian;

            data.CopyTo(offset + 16, valueBytes, 0, 8);
            return true;
        }

        /// <summary>
        /// Same decoding as the List&lt;byte&gt; overload, reading from an array instead.
        /// </summary>
        private bool Init(byte[] data, bool useBigEndian = false, int offset = 0)
        {
            Request = (SMSInterfaceUtils.RequestTypes)data[offset + 0];
            Response = (SMSInterfaceUtils.Responses)(sbyte)data[offset + 1];
            Section = Helper.GetUInt16(data, offset + 2, useBigEndian);
            ID = Helper.GetUInt16(data, offset + 4, useBigEndian);
            Type = (SMSInterfaceUtils.DataTypes)data[offset + 6];
            Dim = (Dimension)data[offset + 7];
            idx0 = Helper.GetUInt16(data, offset + 8, useBigEndian);
            idx1 = Helper.GetUInt16(data, offset + 10, useBigEndian);
            Signature = Helper.GetUInt32(data, offset + 12, useBigEndian);

            usesBigEndian = useBigEndian;

            Buffer.BlockCopy(data, offset + 16, valueBytes, 0, 8);
            return true;
        }

        /// <summary>
        /// Appends exactly 24 bytes in offset order, re-encoding the value bytes only when
        /// useBigEndian differs from the stored order. Request and Response are cast straight to
        /// byte, so a Response of -1 is written as 0xFF, mirroring Init.
        /// </summary>
        public void AddPayload(List<byte> l, bool useBigEndian = false)
        {
            l.Add((byte)Request);
            l.Add((byte)Response);
            Helper.Add(l, Section, useBigEndian);
            Helper.Add(l, ID, useBigEndian);
            l.Add((byte)Type);
            l.Add((byte)Dim);
            Helper.Add(l, idx0, useBigEndian);
            Helper.Add(l, idx1, useBigEndian);
            Helper.Add(l, Signature, useBigEndian);
            l.AddRange(getValueBytes(useBigEndian));
        }

        /// <summary>
        /// Writes the same 24-byte layout into an existing array at offset. For an unknown version
        /// the expected size is 0, so the check only requires a.Length &gt;= offset. Any write past
        /// the end then throws and is caught as false.
        /// </summary>
        public bool SetPayload(short MajorVersion, byte[] a, int offset, bool useBigEndian = false)
        {
            try
            {
                if (a.Length < offset + ExpectedSize(MajorVersion))
                    return false;

                a[offset + 0] = (byte)Request;
                a[offset + 1] = (byte)Response;
                Helper.Set(a, offset + 2, Section, useBigEndian); // offset verified
                Helper.Set(a, offset + 4, ID, useBigEndian); // offset verified
                a[offset + 6] = (byte)Type;
                a[offset + 7] = (byte)Dim;
                Helper.Set(a, offset + 8, idx0, useBigEndian); // offset verified
                Helper.Set(a, offset + 10, idx1, useBigEndian); // offset verified
                Helper.Set(a, offset + 12, Signature, useBigEndian); // offset verified

                // Copies the 8 value bytes, in the requested order, into positions offset + 16 to
                // offset + 23.
                Buffer.BlockCopy(getValueBytes(useBigEndian), 0, a, offset + 16, 8);

                return true;
            }
            catch
            {
            }
            return false;
        }

        public byte[] Payload(short MajorVersion, bool useBigEndian = false)
        {
            // For an unsupported version the array has length 0, so the first write in SetPayload
            // throws and null is returned.
            byte[] result = new byte[ExpectedSize(MajorVersion)];
            if (!SetPayload(MajorVersion, result, 0, useBigEndian))
                return null;
            return result;
        }

        /// <summary>
        /// Overwrites only the Dim byte at offset + 7 of an already serialized body. Returns false
        /// when the buffer is shorter than offset plus the expected size.
        /// </summary>
        public static bool SetDim(short MajorVersion, byte dim, byte[] a, int offset)
        {
            if (a.Length < offset + ExpectedSize(MajorVersion))
                return false;

            a[offset + 7] = dim;
            return true;
        }

        /// <summary>
        /// List form of SetDim, which replaces the element in place.
        /// </summary>
        public static bool SetDim(short MajorVersion, byte dim, List<byte> l, int offset)
        {
            if (l.Count < offset + ExpectedSize(MajorVersion))
                return false;

            l[offset + 7] = dim;
            return true;
        }

        /// <summary>
        /// Rewrites the 4 signature bytes at offset + 12 in the requested byte order and leaves the
        /// rest of the serialized body untouched.
        /// </summary>
        public static bool SetSignature(short MajorVersion, UInt32 Signature, byte[] a, int offset, bool useBigEndian = false)
        {
            if (a.Length < offset + ExpectedSize(MajorVersion))
                return false;

            Helper.Set(a, offset + 12, Signature, useBigEndian);
            return true;
        }

        public static bool SetSignature(short MajorVersion, UInt32 Signature, List<byte> l, int offset, bool useBigEndian = false)
        {
            if (l.Count < offset + ExpectedSize(MajorVersion))
                return false;

            // The signature is encoded into a 4-byte scratch array with the array form of
            // Helper.Set, then copied element by element into list positions offset + 12 to offset
            // + 15.
            var t = new byte[4];
            Helper.Set(t, 0, Signature, useBigEndian);
            l[offset + 12] = t[0];
            l[offset + 13] = t[1];
            l[offset + 14] = t[2];
            l[offset + 15] = t[3];

            return true;
        }

        #endregion
    }
}
