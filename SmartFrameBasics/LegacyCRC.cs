/*
 * Implements bitwise CRC routines over bytes and 16-bit words. The byte-list CRC32 is the core.
 * The array overload trims a copy down to a slice and keeps the low byte of the result, and the
 * UInt64 overload flattens its values to big-endian bytes before calling the core. The CRC16 byte
 * overload pairs bytes into words and feeds them to the word routine, starting from 0xFFFF.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic
{
    public static class LegacyCRC
    {
        // CRC32 Berechnung, die in der Software f√ºr OWP6 genutzt wird
        public static byte CalcCRC32(byte[] data, int startIndex, int length)
        {
            // The method works on a copy, so the trimming below leaves the caller's array
            // untouched.
            List<byte> dataList = new List<byte>(data);
            // length is an element count, not an end index. The range from startIndex must lie
            // within the array.
            if ((startIndex >= dataList.Count) || (length > dataList.Count - startIndex))
            {
                throw new Exception("Wrong data for CRC");
            }
            for (int i = 0; i < startIndex; ++i)
                dataList.RemoveAt(0);
            while (length < dataList.Count)
                dataList.RemoveAt(dataList.Count - 1);

            return (byte)(CalcCRC32(dataList) & 0xff);
        }

        public static uint CalcCRC32(List<byte> data)
        {
            // An empty list yields 0. A single byte skips the main loop and is only reduced by the
            // final 16 zero-bit shifts.
            if (data.Count == 0)
            {
                return 0;
            }

            uint crcPolynom = 0x18005;

            uint head = 0x80000000; //head mask
            uint crcPolynomShift = 0x00000001; //shift

            uint mask;

            int start = 0;

            int index;

            mask = 0x80000000;
            // This loop finds the highest set bit of the polynomial. Here that is bit 16, so start
            // becomes 17 and crcPolynomShift becomes 0x10000, the bit whose appearance triggers a
            // reduction.
            for (index = 32; index > 0; index--)
            {
                if (0 != (crcPolynom & mask))
                {
                    start = index;
                    break;
                }
                mask >>= 1;
            }

            crcPolynomShift <<= (start - 1);

            uint crcResult = data[0];
            uint value;

            for (int i = 1; i < data.Count; i++)
            {
                value = data[i];

                index = 16;
                while (index > 0)
                {
                    // When the top bit is set, XORing in the polynomial clears it, and the loop
                    // repeats without consuming a bit. This keeps the register below 0x10000
                    // before every shift.
                    if (0 != (crcResult & crcPolynomShift))
                    {
                        crcResult = crcResult ^ crcPolynom;
                        continue;
                    }
                    else
                    {
                        index--;

                        crcResult <<= 1;

                        // This extracts bit number index of value. Because value is a byte, the
                        // first eight of the 16 steps shift in zeros and the last eight shift in
                        // the byte, high bit first.
                        mask = 0x00000001;
                        mask <<= index;
                        mask &= value;
                        mask >>= index;

                        crcResult |= mask;
                    }
                }
            }

            mask = 0x00000000;

            // This flushes start - 1 = 16 zero bits and then does one last reduction check, so the
            // result always fits in 16 bits despite the uint return type.
            index = start - 1;
            while (index >= 0)
            {
                if (0 != (crcResult & crcPolynomShift))
                {
                    crcResult ^= crcPolynom;
                    continue;
                }
                else
                {
                    index--;
                    if (index >= 0)
                    {
                        crcResult <<= 1;
                        crcResult |= mask;
                    }
                }
            }

            return crcResult;
        }

        // CRC32 Berechnung, die in der Software f√ºr OWP7 genutzt wird (was?)
        public static uint CalcCRC32(List<UInt64> list, out List<byte> byteData)
        {
            // Each UInt64 becomes eight bytes, most significant first; 0x0102030405060708 gives 01
            // 02 03 04 05 06 07 08. byteData hands these bytes back to the caller.
            byteData = new List<byte>(list.Count * 8);
            for (int i = 0; i < list.Count; ++i)
            {
                byteData.Add((byte)((list[i] >> 56) & 0xFF));
                byteData.Add((byte)((list[i] >> 48) & 0xFF));
                byteData.Add((byte)((list[i] >> 40) & 0xFF));
                byteData.Add((byte)((list[i] >> 32) & 0xFF));
                byteData.Add((byte)((list[i] >> 24) & 0xFF));
                byteData.Add((byte)((list[i] >> 16) & 0xFF));
                byteData.Add((byte)((list[i] >> 8) & 0xFF));
                byteData.Add((byte)((list[i] >> 0) & 0xFF));
            }
            return LegacyCRC.CalcCRC32(byteData);
        }

        // CRC16 Berechnung, die in der Software f√ºr OWP7 genutzt wird (was?)
        public static ushort CalcCRC16(List<Byte> dataBytes)
        {
            if (dataBytes.Count % 2 != 0)
            {
                throw new Exception("Error calculating crc16: uneven number of bytes not allowed for calculation of CRC16");
            }

            List<ushort> data = new List<ushort>(dataBytes.Count / 2);
            for (int i = 0; i < dataBytes.Count / 2; ++i)
            {
                // Bytes pair up big-endian, so 0x12, 0x34 become the word 0x1234.
                data.Add((ushort)((dataBytes[i * 2] << 8) + (dataBytes[(i * 2) + 1])));
            }

            return LegacyCRC.CalcCRC16(0xFFFF, data);
        }

        /// <summary>
        /// Each word is folded into crc high byte first, then low byte, using the same swap, XOR-in
        /// and shift-XOR sequence for each half. Passing a previous result as crc continues a
        /// running checksum.
        /// </summary>
        public static ushort CalcCRC16(ushort crc, List<UInt16> data)
        {
            int dataIdx = 0;
            for (int i = 0; i < data.Count; ++i)
            {
                crc = (ushort)((crc >> 8) | (crc << 8));
                crc = (ushort)(crc ^ ((data[dataIdx]) >> 8));
                crc = (ushort)(crc ^ ((crc & 0xff) >> 4));
                crc = (ushort)(crc ^ (crc << 12));
                crc = (ushort)(crc ^ ((crc & 0xff) << 5));
                crc = (ushort)((crc >> 8) | (crc << 8));
                crc = (ushort)(crc ^ (((data[dataIdx++])) & 0xff));
                crc = (ushort)(crc ^ ((crc & 0xff) >> 4));
                crc = (ushort)(crc ^ (crc << 12));
                crc = (ushort)(crc ^ ((crc & 0xff) << 5));
            }
            return crc;
        }
    }
}
