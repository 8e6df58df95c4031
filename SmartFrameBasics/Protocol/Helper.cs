/*
 * Provides byte-level helpers for a diagnostic protocol layer: padding payloads to a fixed length
 * with a fill byte and trimming them back, reading and setting the high suppression bit of a byte,
 * and checking a received message's length and leading service ID. It also copies addressing
 * between address types and builds a default table of CAN identifiers. Most of the file is
 * overloads that write or read 16-, 32- and 64-bit integers in a byte list or array. Overloads
 * with a BigEndian flag either defer to the fixed big-endian versions further down or use
 * BitConverter, which follows the running machine's byte order. No state is shared; the only
 * fields are read-only constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SmartFrame.Basic.Protocol
{
    public static class Helper
    {
        /// <summary>
        /// Equals 255, the target address of the first entry built by CreateDefaultCANIdentMapping.
        /// </summary>
        public static readonly ushort FunctionalTargetAddress = 0x00ff;
        public static readonly int MaxPayloadLengthMultiFrame = 4095;   // 2^12-1
        public static readonly int MaxSequenceNumber = 0x000f;          // 2^4-1
        /// <summary>
        /// Fill value that StuffData writes into every position after the copied bytes.
        /// </summary>
        public static readonly byte StuffByte = 0xAA;

        /// <summary>
        /// Copies the elements of source to a new array with the specified <paramref name="length"/>. If
        /// source is shorter than length, the new array is stuffed with <see cref="Protocol.Helper.StuffByte"/>
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">source is longer than length</exception>
        public static byte[] StuffData(byte[] source, int length)
        {
            // A null source is rejected before its Length is read.
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            if (source.Length > length)
            {
                throw new ArgumentException("data longer than length");
            }
            // When the lengths already match, the source array itself is returned rather than a
            // copy, so writing into the result also changes source.
            if (source.Length == length)
            {
                return source;
            }

            // Example: a 3-byte source with length 8 gives the three bytes followed by five
            // StuffByte values.
            byte[] result = new byte[length];
            Buffer.BlockCopy(source, 0, result, 0, source.Length);
            // stuff with 0xAA
            for (int i = source.Length; i < result.Length; i++)
                result[i] = StuffByte;
            return result;
        }

        /// <summary>
        /// Copies the first num bytes of source to a new array with the specified <paramref name="length"/>
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">source is shorter than length</exception>
        public static byte[] UnStuffData(byte[] source, int length)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            // Asking for more bytes than the source holds is refused. Asking for exactly
            // source.Length still yields a new copy, unlike StuffData.
            if (source.Length < length)
            {
                throw new ArgumentException("data shorter than length");
            }
            // The result always holds just the first length bytes, so trailing stuff bytes are
            // dropped; 8 bytes with length 3 keep bytes 0 to 2.
            byte[] result = new byte[length];
            Buffer.BlockCopy(source, 0, result, 0, length);
            return result;
        }
        public static bool IsSuppressionBitSet(byte b)
        {
            // Tests bit 7, so 0x81 gives true and 0x01 gives false.
            return ((b & 0x80) != 0);
        }

        
        public static byte GetValueWithoutSuppressionBit(byte b)
        {
            // Clears bit 7 and keeps bits 0 to 6, so 0x81 gives 0x01.
            return ((byte)(b & 0x7F));
        }

        public static byte GetSuppressionMask(bool suppress)
        {
            return suppress ? (byte)0x80 : (byte)0x00;
        }

        public static byte MaskWithSuppression(byte value, bool suppress)
        {
            // ORs in bit 7 when suppress is true, so (0x01, true) gives 0x81. With suppress false
            // the value passes through unchanged, so a bit 7 already set in value stays set.
            return (byte)(value | GetSuppressionMask(suppress));
        }

        /// <summary>
        /// convert an array of bytes to a 64-Bit integer considering
        /// its incorrectly aligned bytes
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ulong ConvertToUInt64(byte[] source)
        {
            // Treats the input as big-endian, so {0x12, 0x34} gives 0x1234.
            return ConvertToUInt64(source, true);
        }

        /// <summary>
        /// convert an array of bytes to a 64-Bit integer considering
        /// its incorrectly aligned bytes
        /// </summary>
        /// <param name="source"></param>
        /// <param name="isBigEndian"></param>
        /// <returns></returns>
        public static ulong ConvertToUInt64(byte[] source, bool isBigEndian)
        {
            // The buffer starts zeroed, so positions not filled from source stay zero.
            byte[] temporary = new byte[sizeof(ulong)];
            // Big-endian input is right-aligned and little-endian input left-aligned in the 8-byte
            // buffer, so that shorter inputs act as a value with leading zero bytes. Source must be
            // at most 8 bytes long, or BlockCopy throws.
            Buffer.BlockCopy(source, 0, temporary, isBigEndian ? temporary.Length - source.Length : 0, source.Length);
            // Example: big-endian {0x12, 0x34} lands as 00 00 00 00 00 00 12 34. Reversing gives
            // 34 12 00 00 00 00 00 00, which BitConverter on a little-endian machine reads as
            // 0x1234.
            if (isBigEndian)
                Array.Reverse(temporary);
            // Little-endian input is read as is, so {0x34, 0x12} becomes 34 12 00 00 00 00 00 00
            // and reads as 0x1234.
            return BitConverter.ToUInt64(temporary, 0);
        }


        /// <summary>
        /// Copies every addressing field from one addressing object to another whose address type
        /// may differ. Message type, target address type and bus are assigned as they are.
        /// </summary>
        public static void CopyAddressing<TFrom, TTo>(IUDSAddressing<TFrom> from, IUDSAddressing<TTo> to)
        {
            to.MessageType = from.MessageType;
            // Convert.ChangeType needs IConvertible values and throws OverflowException when an
            // address does not fit the target type, for example a source address of 300 copied
            // into a byte.
            to.SourceAddress = (TTo)Convert.ChangeType(from.SourceAddress, typeof(TTo));
            to.TargetAddress = (TTo)Convert.ChangeType(from.TargetAddress, typeof(TTo));
            to.TargetAddressType = from.TargetAddressType;
            to.RemoteAddress = (TTo)Convert.ChangeType(from.RemoteAddress, typeof(TTo));
            to.Bus = from.Bus;
        }

        public static List<DoCAN.CANIdentMapping> CreateDefaultCANIdentMapping()
        {
            // A new list is built on each call, so callers may change it without touching the
            // defaults. For each address n from 1 to 8, one entry maps the request from address 0
            // (CANIdent 2015 + n) and another maps the reply back to 0 (CANIdent 2024 + n - 1).
            // Target 255 matches FunctionalTargetAddress.
            return new List<DoCAN.CANIdentMapping>() {
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 255, CANIdent = 2015},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 1, CANIdent = 2016},
                new DoCAN.CANIdentMapping() { SourceAddress = 1, TargetAddress = 0, CANIdent = 2024},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 2, CANIdent = 2017},
                new DoCAN.CANIdentMapping() { SourceAddress = 2, TargetAddress = 0, CANIdent = 2025},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 3, CANIdent = 2018},
                new DoCAN.CANIdentMapping() { SourceAddress = 3, TargetAddress = 0, CANIdent = 2026},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 4, CANIdent = 2019},
                new DoCAN.CANIdentMapping() { SourceAddress = 4, TargetAddress = 0, CANIdent = 2027},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 5, CANIdent = 2020},
                new DoCAN.CANIdentMapping() { SourceAddress = 5, TargetAddress = 0, CANIdent = 2028},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 6, CANIdent = 2021},
                new DoCAN.CANIdentMapping() { SourceAddress = 6, TargetAddress = 0, CANIdent = 2029},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 7, CANIdent = 2022},
                new DoCAN.CANIdentMapping() { SourceAddress = 7, TargetAddress = 0, CANIdent = 2030},
                new DoCAN.CANIdentMapping() { SourceAddress = 0, TargetAddress = 8, CANIdent = 2023},
                new DoCAN.CANIdentMapping() { SourceAddress = 8, TargetAddress = 0, CANIdent = 2031}             
            };
        }

        /// <summary>
        /// Validates a received message against one expected length. With exactLength true its
        /// length must equal length; otherwise it must be at least length.
        /// </summary>
        public static void CheckSourceData(byte[] source, int length, bool exactLength, UDS.ServiceIDs serviceID)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            if (exactLength == true)
            {
                // Length errors are raised before byte 0 is compared, so a message that is too
                // short is reported as a length error, not as a wrong service.
                if (source.Length != length)
                {
                    throw new UDS.IncorrectMessageLengthException(length, true, serviceID);
                }
            }
            else
            {
                if (source.Length < length)
                {
                    throw new UDS.IncorrectMessageLengthException(length, false, serviceID);
                }
            }
            // Byte 0 carries the service ID; any other value raises WrongServiceTypeException.
            if (source[0] != (byte)serviceID)
            {
                throw new UDS.WrongServiceTypeException(serviceID);
            }
        }

        /// <summary>
        /// Same checks with an inclusive range: with minLength 2 and maxLength 4, messages of 2, 3
        /// or 4 bytes pass.
        /// </summary>
        public static void CheckSourceData(byte[] source, int minLength, int maxLength, UDS.ServiceIDs serviceID)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }
            if (source.Length < minLength || source.Length > maxLength)
            {
                throw new UDS.IncorrectMessageLengthException(minLength, maxLength, serviceID);
            }
            if (source[0] != (byte)serviceID)
            {
                throw new UDS.WrongServiceTypeException(serviceID);
            }
        }

        public static void DoDelay(int delay)
        {
            // Only positive delays block the calling thread. Zero and negative values return at
            // once, so -1 never reaches Thread.Sleep, which treats it as an infinite wait.
            if (delay > 0)
            {
                System.Threading.Thread.Sleep(delay);
            }
        }

        // adders
        public static void Add(this System.Collections.Generic.List<byte> l, ushort u, bool BigEndian)
        {
            // These extension overloads pick the byte order per call. BigEndian routes to the
            // fixed big-endian Add overload of the same type further down; otherwise
            // BitConverter.GetBytes appends in the machine's order, which is 34 12 for 0x1234 on a
            // little-endian machine.
            if (BigEndian)
            {
                Add(l, u);
            }
            else
            {
                l.AddRange(BitConverter.GetBytes(u));
            }
        }
        public static void Add(this System.Collections.Generic.List<byte> l, short i, bool BigEndian)
        {
            if (BigEndian)
            {
                Add(l, i);
            }
            else
            {
                l.AddRange(BitConverter.GetBytes(i));
            }
        }
        public static void Add(this System.Collections.Generic.List<byte> l, uint u, bool BigEndian)
        {
            if (BigEndian)
            {
                Add(l, u);
            }
            else
            {
                l.AddRange(BitConverter.GetBytes(u));
            }
        }
        public static void Add(this System.Collections.Generic.List<byte> l, int i, bool BigEndian)
        {
            if (BigEndian)
            {
                Add(l, i);
            }
            else
            {
                l.AddRange(BitConverter.GetBytes(i));
            }
        }
        /// <summary>
        /// All eight bytes are appended on either path, so the list always grows by eight.
        /// </summary>
        public static void Add(this System.Collections.Generic.List<byte> l, ulong u, bool BigEndian)
        {
            if (BigEndian)
            {
                Add(l, u);
            }
            else
            {
                l.AddRange(BitConverter.GetBytes(u));
            }
        }

        // setters
        public static void Set(byte[] a, int offset, ushort u, bool BigEndian)
        {
            // Writes over existing bytes at offset instead of appending, so the array length does
            // not change. On the BitConverter path all 2, 4 or 8 bytes must fit after offset, or
            // BlockCopy throws ArgumentException.
            if (BigEndian)
            {
                Set(a, offset, u);
            }
            else
            {
                Buffer.BlockCopy(BitConverter.GetBytes(u), 0, a, offset, 2);
            }
        }
        public static void Set(byte[] a, int offset, System.Int16 i, bool BigEndian)
        {
            if (BigEndian)
            {
                Set(a, offset, i);
            }
            else
            {
                Buffer.BlockCopy(BitConverter.GetBytes(i), 0, a, offset, 2);
            }
        }
        public static void Set(byte[] a, int offset, uint u, bool BigEndian)
        {
            if (BigEndian)
            {
                Set(a, offset, u);
            }
            else
            {
                Buffer.BlockCopy(BitConverter.GetBytes(u), 0, a, offset, 4);
            }
        }
        public static void Set(byte[] a, int offset, int i, bool BigEndian)
        {
            if (BigEndian)
            {
                Set(a, offset, i);
            }
            else
            {
                Buffer.BlockCopy(BitConverter.GetBytes(i), 0, a, offset, 4);
            }
        }
        public static void Set(byte[] a, int offset, ulong u, bool BigEndian)
        {
            if (BigEndian)
            {
                Set(a, offset, u);
            }
            else
            {
                Buffer.BlockCopy(BitConverter.GetBytes(u), 0, a, offset, 8);
            }
        }

        // getters
        public static System.UInt16 GetUInt16(System.Collections.Generic.List<byte> l, int offset, bool BigEndian)
        {
            // Each little-endian read copies the whole list with ToArray before BitConverter reads
            // it in the machine's order. The big-endian path indexes the list directly.
            if (!BigEndian)
            {
                return BitConverter.ToUInt16(l.ToArray(), offset);
            }
            return GetUInt16(l, offset);
        }
        public static System.Int16 GetInt16(System.Collections.Generic.List<byte> l, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToInt16(l.ToArray(), offset);
            }
            return GetInt16(l, offset);
        }
        public static System.UInt32 GetUInt32(System.Collections.Generic.List<byte> l, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToUInt32(l.ToArray(), offset);
            }
            return GetUInt32(l, offset);
        }
        public static int GetInt32(System.Collections.Generic.List<byte> l, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToInt32(l.ToArray(), offset);
            }
            return GetInt32(l, offset);
        }
        public static System.UInt64 GetUInt64(System.Collections.Generic.List<byte> l, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToUInt64(l.ToArray(), offset);
            }
            return GetUInt64(l, offset);
        }
        /// <summary>
        /// The array overloads read in place without copying; offset plus the value size must fit
        /// inside the array.
        /// </summary>
        public static System.UInt16 GetUInt16(byte[] a, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToUInt16(a, offset);
            }
            return GetUInt16(a, offset);
        }
        public static System.Int16 GetInt16(byte[] a, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToInt16(a, offset);
            }
            return GetInt16(a, offset);
        }
        public static System.UInt32 GetUInt32(byte[] a, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToUInt32(a, offset);
            }
            return GetUInt32(a, offset);
        }
        public static int GetInt32(byte[] a, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToInt32(a, offset);
            }
            return GetInt32(a, offset);
        }
        public static System.UInt64 GetUInt64(byte[] a, int offset, bool BigEndian)
        {
            if (!BigEndian)
            {
                return BitConverter.ToUInt64(a, offset);
            }
            return GetUInt64(a, offset);
        }

        // adders
        public static void Add(System.Collections.Generic.List<byte> l, ushort u)
        {
            // Most significant byte first, so 0x1234 appends 0x12 and then 0x34.
            l.Add((byte)((u >> 8) & 0xFF));
            l.Add((byte)(u & 0xFF));
        }
        public static void Add(System.Collections.Generic.List<byte> l, System.Int16 i)
        {
            // For a negative short the right shift keeps the sign, and masking with 0xFF keeps one
            // byte, so -2 appends 0xFF, 0xFE.
            l.Add((byte)((i >> 8) & 0xFF));
            l.Add((byte)(i & 0xFF));
        }
        public static void Add(System.Collections.Generic.List<byte> l, uint u)
        {
            // Example: 0x12345678 appends 12 34 56 78.
            l.Add((byte)((u >> 24) & 0xFF));
            l.Add((byte)((u >> 16) & 0xFF));
            l.Add((byte)((u >> 8) & 0xFF));
            l.Add((byte)(u & 0xFF));
        }
        public static void Add(System.Collections.Generic.List<byte> l, int i)
        {
            l.Add((byte)((i >> 24) & 0xFF));
            l.Add((byte)((i >> 16) & 0xFF));
            l.Add((byte)((i >> 8) & 0xFF));
            l.Add((byte)(i & 0xFF));
        }
        public static void Add(System.Collections.Generic.List<byte> l, ulong u)
        {
            // Shifts run on the 64-bit value, so all eight bytes come out, highest first.
            l.Add((byte)((u >> 56) & 0xFF));
            l.Add((byte)((u >> 48) & 0xFF));
            l.Add((byte)((u >> 40) & 0xFF));
            l.Add((byte)((u >> 32) & 0xFF));
            l.Add((byte)((u >> 24) & 0xFF));
            l.Add((byte)((u >> 16) & 0xFF));
            l.Add((byte)((u >> 8) & 0xFF));
            l.Add((byte)(u & 0xFF));
        }

        // setters
        public static void Set(byte[] a, int offset, ushort v)
        {
            // Example: 0x1234 at offset 4 sets a[4] = 0x12 and a[5] = 0x34. The mask keeps each
            // value within 0 to 255, so Convert.ToByte does not overflow; offset + 1 must lie
            // inside the array.
            a[offset] = Convert.ToByte(((v >> 8) & 0xFF));
            a[offset + 1] = Convert.ToByte((v & 0xFF));
        }
        public static void Set(byte[] a, int offset, System.Int16 v)
        {
            a[offset] = Convert.ToByte(((v >> 8) & 0xFF));
            a[offset + 1] = Convert.ToByte((v & 0xFF));
        }
        public static void Set(byte[] a, int offset, uint v)
        {
            a[offset] = Convert.ToByte(((v >> 24) & 0xFF));
            a[offset + 1] = Convert.ToByte(((v >> 16) & 0xFF));
            a[offset + 2] = Convert.ToByte(((v >> 8) & 0xFF));
            a[offset + 3] = Convert.ToByte((v & 0xFF));
        }
        public static void Set(byte[] a, int offset, int v)
        {
            // For an int of -1, each of the four bytes becomes 0xFF.
            a[offset] = Convert.ToByte(((v >> 24) & 0xFF));
            a[offset + 1] = Convert.ToByte(((v >> 16) & 0xFF));
            a[offset + 2] = Convert.ToByte(((v >> 8) & 0xFF));
            a[offset + 3] = Convert.ToByte((v & 0xFF));
        }
        public static void Set(byte[] a, int offset, ulong v)
        {
            // Same layout as Add(ulong), but written into a from offset through offset + 7.
            a[offset] = Convert.ToByte(((v >> 56) & 0xFF));
            a[offset + 1] = Convert.ToByte(((v >> 48) & 0xFF));
            a[offset + 2] = Convert.ToByte(((v >> 40) & 0xFF));
            a[offset + 3] = Convert.ToByte(((v >> 32) & 0xFF));
            a[offset + 4] = Convert.ToByte(((v >> 24) & 0xFF));
            a[offset + 5] = Convert.ToByte(((v >> 16) & 0xFF));
            a[offset + 6] = Convert.ToByte(((v >> 8) & 0xFF));
            a[offset + 7] = Convert.ToByte((v & 0xFF));
        }

        // getters
        public static System.UInt16 GetUInt16(this System.Collections.Generic.List<byte> l, int offset)
        {
            // Only this two-argument list reader is declared as an extension method. Bytes 12 34
            // read as 0x1234.
            return (ushort)((l[offset] << 8) | (l[offset + 1]));
        }
        public static System.Int16 GetInt16(System.Collections.Generic.List<byte> l, int offset)
        {
            // In the default unchecked context the cast keeps the low 16 bits, so bytes FF FE read
            // as -2.
            return (System.Int16)((l[offset] << 8) | (l[offset + 1]));
        }
        public static System.UInt32 GetUInt32(System.Collections.Generic.List<byte> l, int offset)
        {
            // A first byte of 0x80 or more makes the int expression negative. The unchecked cast
            // to uint still keeps the bit pattern, so 80 00 00 01 reads as 0x80000001.
            return (uint)((l[offset] << 24) | (l[offset + 1] << 16) | (l[offset + 2] << 8) | (l[offset + 3]));
        }
        public static int GetInt32(System.Collections.Generic.List<byte> l, int offset)
        {
            // Same layout read as signed, so FF FF FF FE gives -2.
            return ((l[offset] << 24) | (l[offset + 1] << 16) | (l[offset + 2] << 8) | (l[offset + 3]));
        }
        public static System.UInt64 GetUInt64(System.Collections.Generic.List<byte> l, int offset)
        {
            // Each byte is widened to ulong before shifting, because a shift on an int uses only
            // the low five bits of the count, so << 56 would act as << 24.
            return ((ulong)l[offset] << 56) | ((ulong)l[offset + 1] << 48) | ((ulong)l[offset + 2] << 40) | ((ulong)l[offset + 3] << 32) |
                ((ulong)l[offset + 4] << 24) | ((ulong)l[offset + 5] << 16) | ((ulong)l[offset + 6] << 8) | (l[offset + 7]);
        }
        public static System.UInt16 GetUInt16(byte[] a, int offset)
        {
            // Array counterpart of the list reader: bytes 12 34 at offset read as 0x1234.
            return (ushort)((a[offset] << 8) | (a[offset + 1]));
        }
        public static System.Int16 GetInt16(byte[] a, int offset)
        {
            return (System.Int16)((a[offset] << 8) | (a[offset + 1]));
        }
        public static System.UInt32 GetUInt32(byte[] a, int offset)
        {
            // As with the list version, an int that goes negative from a high first byte keeps its
            // bit pattern when cast to uint.
            return (uint)((a[offset] << 24) | (a[offset + 1] << 16) | (a[offset + 2] << 8) | (a[offset + 3]));
        }
        public static System.Int32 GetInt32(byte[] a, int offset)
        {
            return ((a[offset] << 24) | (a[offset + 1] << 16) | (a[offset + 2] << 8) | (a[offset + 3]));
        }
        public static System.UInt64 GetUInt64(byte[] a, int offset)
        {
            // Widened to ulong byte by byte for the same reason as the list version, so 01 00 00
            // 00 00 00 00 00 reads as 0x0100000000000000.
            return ((ulong)a[offset] << 56) | ((ulong)a[offset + 1] << 48) | ((ulong)a[offset + 2] << 40) | ((ulong)a[offset + 3] << 32) |
                ((ulong)a[offset + 4] << 24) | ((ulong)a[offset + 5] << 16) | ((ulong)a[offset + 6] << 8) | (a[offset + 7]);
        }
    }
}
