/*
 * Packs an ordered list of up to eight lane node keys into one 64-bit value, one byte per slot
 * from the low byte upward, each byte holding key plus one so that zero marks an empty slot. Count
 * is the position of the highest non-zero byte, and Add, InsertAt and RemoveAt keep the keys
 * contiguous by shifting whole bytes. Being a struct, a segment read from a list is a copy and
 * must be stored back after any change.
 */
using System;
using System.Diagnostics;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// little class, that can handle segments for easy storing
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Points = {Points}")]
    public struct LaneSegment
    {
        [System.ComponentModel.Browsable(false)]
        public ulong Points; // even 8 bit are used for each point. Each point ~ 256 max, the last Points are not negative. Maximum of points per segment is 8
        
        [System.ComponentModel.Browsable(false)]
        public bool Swapped; // if swapped - the pointkeys are handled reversed

        public int this[int index]
        {
            get {
                if (8 <= index || 0 > index) throw new ArgumentOutOfRangeException();
                // An empty slot reads as -1; for example Points 0x0302 gives this[0] = 1, this[1]
                // = 2 and this[2] = -1.
                return (int)((Points >> (index << 3)) & 0xFFL)-1;
            }
            set
            {
                if (8 <= index || index > Count || 0 > index) throw new ArgumentOutOfRangeException();
                int sfi = index << 3;
                Points &= ~(0xFFUL << sfi);
                // Values outside 0 to 254 clear the slot instead of being stored.
                Points |= (0 > value || 254 < value) ? 0UL : (((ulong)value + 1UL) << sfi);
            }
        }

        public int Count { get {
            if (0 == Points)
                return 0;
            if (0 == (Points & 0xFFFFFFFF00000000)) // 1-4
            {
                if (0 == (Points & 0xFFFFFFFFFFFF0000)) // 1/2
                    return (0 != (Points & 0xFFFFFFFFFFFFFF00)) ? 2 : 1;
                return  (0 != (Points & 0xFFFFFFFFFF000000)) ? 4 : 3;
            }
            if (0 == (Points & 0xFFFF000000000000)) // 5/6
                return  (0 != (Points & 0xFFFFFF0000000000)) ? 6 : 5;
            return (0 != (Points & 0xFF00000000000000)) ? 8 : 7;
        } }

        public int Add(int pointKey) {
            int r = Count;
            this[r] = pointKey;
            return r+1;
        }

        public void InsertAt(int pointKey, int index)
        {
            int c = Count;
            if (7 < c) throw new ArgumentOutOfRangeException();
            if (index == c)
            {
                this[c] = pointKey;
                return;
            }
            int sfi = index << 3;
            // Example: Points 0x0302 with InsertAt(5, 1) moves byte 1 up to byte 2 and writes 6
            // into byte 1, giving 0x030602, which holds keys 1, 5, 2.
            ulong mask = (~0UL << sfi);
            ulong lsb = ((Points & mask) << 8);
            Points &= ~mask;
            Points |= ((0 > pointKey || 254 < pointKey) ? 0UL : ((ulong)(pointKey + 1) << sfi)) | lsb;
        }

        public void RemoveAt(int index)
        {
            if (8 <= index || 0 > index)
                return;
            if (0 == index)
            {
                Points >>= 8;
                return;
            }
            int sfi = index << 3;
            ulong mask = ~0UL << sfi;
            // Bytes above index move down one slot, dropping the removed byte, while lower bytes
            // stay in place.
            ulong ans = (Points >> 8) & mask;
            Points &= ~mask;
            Points |= ans;
        }
    }
}
