using System;

namespace Peak.Can.Basic
{
    /// <summary>
    /// Timestamp as reported by the adapter, split into a millisecond counter with overflow count
    /// and a microsecond remainder.
    /// </summary>
    public struct TPCANTimestamp
    {
        public UInt32 millis;
        public UInt16 millis_overflow;
        public UInt16 micros;

        /// <summary>
        /// The 64-bit literal forces ulong arithmetic so the overflow term does not wrap; each
        /// overflow adds 2^32 ms. Example: millis 5, overflow 1, micros 7 gives 4294967301007.
        /// </summary>
        public ulong TotalMicroseconds => Convert.ToUInt64(this.micros + 1000ul * this.millis + 4294967296000ul * this.millis_overflow);

        public ulong TotalMilliseconds => TotalMicroseconds / 1000;
    };
}
