/*
 * Computes a 32-bit table-driven CRC over byte arrays and strings. The static constructor fills a
 * 256-entry table once. Each call then feeds the bytes in, low bit first, from a start value of
 * all ones, and inverts the result at the end.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SmartFrame.Basic
{
    public static class CRC32
    {
        private static UInt32[] table;
        
        #region Initialization
        static CRC32()
        {
            UInt32 polynomial = 0xedb88320;

            table = new UInt32[256];
            UInt32 temp;

            for (UInt32 i = 0; i < table.Length; ++i)
            {
                temp = i;

                // Each table entry is the remainder left after eight shift-right steps on the
                // index, XORing in the polynomial whenever the bit shifted out was 1.
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = unchecked((UInt32)((temp >> 1) ^ polynomial));
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }

                table[i] = temp;
            }
        }
        #endregion

        #region Public interface
        public static byte[] ComputeChecksumBytes(byte[] bytes)
        {
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }

        public static UInt32 ComputeChecksum(byte[] bytes)
        {
            UInt32 crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte index = (byte)(((crc) & 0xff) ^ bytes[i]);
                crc = unchecked((UInt32)((crc >> 8) ^ table[index]));
            }

            return unchecked(~crc);
        }

        public static UInt32 ComputeChecksum(string s)
        {
            // Strings are hashed as big-endian UTF-16, so "A" feeds the bytes 0x00 0x41.
            return CRC32.ComputeChecksum(System.Text.UnicodeEncoding.BigEndianUnicode.GetBytes(s));
        }
        #endregion
    }
}
