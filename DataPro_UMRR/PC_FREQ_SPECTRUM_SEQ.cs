/*
 * Three 16-bit counters, then five frequency blocks: 6 + 5 × 98,304 = 491,526 bytes. Every member
 * aligns to 2, so there is no padding, and the counters do not shrink the fixed arrays.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FREQ_SPECTRUM_SEQ
    {
        public ushort u16_nof_steps;
        public ushort u16_nof_freq;
        public ushort u16_nof_ant;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public PC_FREQ_SPECTRUM_FREQ[] as_Freq;
    }
}
