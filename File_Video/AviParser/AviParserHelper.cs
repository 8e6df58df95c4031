/*
 * Decodes little-endian integers and four-character codes from byte arrays at a given offset, for
 * the AVI chunk readers. Each reader builds its value from the highest byte down, shifting left by
 * 8 between bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace AviParser
{
    public static class AviParserHelper
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FourCC
        {
            public uint DW;
            string code;
            public FourCC(byte[] data, int o = 0)
            {
                this.DW = Bytes2UInt(data, o);
                // Keeps the same four bytes as text, one char per byte, so bytes 'v','i','d','s'
                // give "vids" for string comparisons.
                this.code = string.Format("{0}{1}{2}{3}"
                        , Convert.ToChar(data[o]), Convert.ToChar(data[o + 1])
                        , Convert.ToChar(data[o + 2]),Convert.ToChar(data[o + 3]));
            }
            public override string ToString()
            {
                return this.code;
            }
        }
        public static int Bytes2Int(byte[] inBytes, int offset = 0)
        {
            // Addition binds tighter than shift, so this is ((b3<<8 + b2)<<8 + b1)<<8 + b0: bytes
            // 01 02 03 04 give 0x04030201, and a set top bit in b3 gives a negative result.
            return (((inBytes[offset + 3] << 8) + inBytes[offset + 2] << 8) + inBytes[offset + 1] << 8) + inBytes[offset];
        }
        public static UInt32 Bytes2UInt(byte[] inBytes, int offset = 0)
        {
            return ((((UInt32)inBytes[offset + 3] << 8) + inBytes[offset + 2] << 8) + inBytes[offset + 1] << 8) + inBytes[offset];
        }
        public static UInt16 Bytes2UInt16(byte[] inBytes, int offset = 0)
        {
            return (UInt16)((UInt16)(inBytes[offset + 1] << 8) + inBytes[offset]);
        }
        public static UInt64 Bytes2UInt64(byte[] inBytes, int offset = 0)
        {
            UInt64 t1 = Bytes2UInt(inBytes, offset);
            UInt64 t2 = Bytes2UInt(inBytes, offset + 4);
            // The low 32 bits come from offset and the high 32 bits from offset + 4.
            return (t2 << 32) + t1;
        }
    }
}
