/*
 * Magnitude samples per sequence: three sequences, each holding a step count and a fixed
 * 4096-entry buffer.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DETECTION_MAGNITUDE
    {
        /// <summary>
        /// Sequence
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PC_DETECTION_SEQ[] as_Seq;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DETECTION_SEQ
    {
        /// <summary>
        /// Number of steps (Chirps/Code groups)
        /// </summary>
        public ushort u16_nof_steps;

        /// <summary>
        /// Always 4096 slots, 8,194 bytes per sequence including the count, whatever u16_nof_steps
        /// holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public ushort[] au16_data;
    }
}
