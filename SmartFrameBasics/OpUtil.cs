/*
 * Reverses byte order in place within groups of 2, 4 or 8 bytes of an array, using a generic Swap,
 * and builds low-bit masks of a requested width. The mask methods clamp the width to the size of
 * their type. They read from a shared table whose entry k has the k+1 lowest bits set, and all
 * four return 0 for widths of zero or less.
 */
using System;
using System.Runtime.CompilerServices;

namespace SmartFrame.Basic
{
    public static class OpUtil
    {
        #region Bit Mask / Byte reverse
        public static void Swap<T>(ref T x, ref T y)
        {
            T temp = y;
            y = x;
            x = temp;
        }

        /// <summary>
        /// Reverses each four-byte group in place starting at idx, so with len 8 the bytes 01 02 03
        /// 04 05 06 07 08 become 04 03 02 01 08 07 06 05. len should be a multiple of 4, and idx +
        /// len must stay within data, because each pass touches a whole group.
        /// </summary>
        public static void Array4ByteReverse(int idx, byte[] data, int len)
        {
            len += idx;
            while (idx < len)
            {
                Swap(ref data[idx], ref data[idx + 3]);
                Swap(ref data[idx + 1], ref data[idx + 2]);
                idx += 4;
            }
        }
        /// <summary>
        /// This uses the same pattern for two-byte groups, so 0xAB 0xCD becomes 0xCD 0xAB; len
        /// should be even.
        /// </summary>
        public static void Array2ByteReverse(int idx, byte[] data, int len)
        {

            len += idx;
            while (idx < len)
            {
                Swap(ref data[idx], ref data[idx + 1]);
                idx += 2;
            }
        }
        /// <summary>
        /// This uses the same pattern for eight-byte groups, swapping the outer pairs inward.
        /// </summary>
        public static void Array8ByteReverse(int idx, byte[] data, int len)
        {

            len += idx;
            while (idx < len)
            {
                Swap(ref data[idx], ref data[idx + 7]);
                Swap(ref data[idx + 1], ref data[idx + 6]);
                Swap(ref data[idx + 2], ref data[idx + 5]);
                Swap(ref data[idx + 3], ref data[idx + 4]);
                idx += 8;
            }
        }
        #endregion

        #region BitMask functions
        /// <summary>
        /// Create a bitmask for the given number of bits
        /// </summary>
        /// <param name="nbBits">Number of bits to be masked, can be tw 64</param>
        public static long BitMaskInt64(int nbBits)
        {
            // Widths of 64 or more clamp to the last entry, which has all 64 bits set and reads as
            // -1 as a long.
            if (nbBits >= 64)
            {
                return Int64Mask[63];
            }
            else
            {
                // For example, nbBits 3 reads entry 2, which is 0x7.
                return nbBits <= 0 ? 0 : Int64Mask[nbBits - 1];
            }
        }
        /// <summary>
        /// Create a bitmask for the given number of bits
        /// </summary>
        /// <param name="nbBits">Number of bits to be masked, can be tw 32</param>
        public static int BitMaskInt32(int nbBits)
        {
            // The width is clamped to 32 and the low 32 bits are kept; the unchecked cast turns a
            // full 32-bit mask into -1 rather than overflowing.
            return unchecked((int)((nbBits < 32 ? nbBits <= 0 ? 0 : Int64Mask[nbBits - 1] : Int64Mask[31]) & 0xFFFFFFFFL));
        }
        /// <summary>
        /// Create a bitmask for the given number of bits
        /// </summary>
        /// <param name="nbBits">Number of bits to be masked, can be tw 16</param>
        public static Int16 BitMaskInt16(int nbBits)
        {
            // A width of 16 or more gives 0xFFFF, which the unchecked cast turns into -1.
            return unchecked((Int16)((nbBits < 16 ? nbBits <= 0 ? 0 : Int64Mask[nbBits - 1] : Int64Mask[15]) & 0xFFFF));
        }
        /// <summary>
        /// Create a bitmask for the given number of bits
        /// </summary>
        /// <param name="nbBits">Number of bits to be masked, can be tw 8</param>
        public static byte BitMaskByte(int nbBits)
        {
            // The value here never exceeds 0xFF, so Convert.ToByte does not throw; a width of 8 or
            // more gives 255.
            return Convert.ToByte((nbBits < 8 ? nbBits <= 0 ? 0 : Int64Mask[nbBits - 1] : Int64Mask[7]) & 0xFF);
        }

        /// <summary>
        /// Entry k equals 2^(k+1) - 1. The last entry needs unchecked because 0xFFFFFFFFFFFFFFFF
        /// only fits a ulong literal.
        /// </summary>
        private static readonly long[] Int64Mask = new[]
        {
            0x0000000000000001L,
            0x0000000000000003L,
            0x0000000000000007L,
            0x000000000000000FL,
                        
            0x000000000000001FL,
            0x000000000000003FL,
            0x000000000000007FL,
            0x00000000000000FFL,
            0x00000000000001FFL,
            0x00000000000003FFL,

            0x00000000000007FFL,
            0x0000000000000FFFL,
            0x0000000000001FFFL,
            0x0000000000003FFFL,
            0x0000000000007FFFL,
            0x000000000000FFFFL,

            0x000000000001FFFFL,
            0x000000000003FFFFL,
            0x000000000007FFFFL,
            0x00000000000FFFFFL,
            0x00000000001FFFFFL,
            0x00000000003FFFFFL,
            0x00000000007FFFFFL,
            0x0000000000FFFFFFL,

            0x0000000001FFFFFFL,
            0x0000000003FFFFFFL,
            0x0000000007FFFFFFL,
            0x000000000FFFFFFFL,
            0x000000001FFFFFFFL,
            0x000000003FFFFFFFL,
            0x000000007FFFFFFFL,
            0x00000000FFFFFFFFL,

            0x00000001FFFFFFFFL,
            0x00000003FFFFFFFFL,
            0x00000007FFFFFFFFL,
            0x0000000FFFFFFFFFL,
            0x0000001FFFFFFFFFL,
            0x0000003FFFFFFFFFL,
            0x0000007FFFFFFFFFL,
            0x000000FFFFFFFFFFL,

            0x000001FFFFFFFFFFL,
            0x000003FFFFFFFFFFL,
            0x000007FFFFFFFFFFL,
            0x00000FFFFFFFFFFFL,
            0x00001FFFFFFFFFFFL,
            0x00003FFFFFFFFFFFL,
            0x00007FFFFFFFFFFFL,
            0x0000FFFFFFFFFFFFL,

            0x0001FFFFFFFFFFFFL,
            0x0003FFFFFFFFFFFFL,
            0x0007FFFFFFFFFFFFL,
            0x000FFFFFFFFFFFFFL,
            0x001FFFFFFFFFFFFFL,
            0x003FFFFFFFFFFFFFL,
            0x007FFFFFFFFFFFFFL,
            0x00FFFFFFFFFFFFFFL,

            0x01FFFFFFFFFFFFFFL,
            0x03FFFFFFFFFFFFFFL,
            0x07FFFFFFFFFFFFFFL,
            0x0FFFFFFFFFFFFFFFL,
            0x1FFFFFFFFFFFFFFFL,
            0x3FFFFFFFFFFFFFFFL,
            0x7FFFFFFFFFFFFFFFL,
            unchecked((long)0xFFFFFFFFFFFFFFFFL),
        };
        #endregion
    }
}
