using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Three ushort counts (6 bytes) come before 5 × 196,608 bytes of frequency data, 983,046 bytes
    /// in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_CHANNEL_SEQ
    {
        /// <summary>
        /// Number of steps (Chirps/Code groups)
        /// </summary>
        public ushort u16_nof_steps;

        /// <summary>
        /// Number of frequencies
        /// </summary>
        public ushort u16_nof_freq;

        /// <summary>
        /// Number of antennas
        /// </summary>
        public ushort u16_nof_ant;

        /// <summary>
        /// Fixed at five slots, independent of u16_nof_freq.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public PC_CHANNEL_FREQ[] as_Freq;
    }
}
