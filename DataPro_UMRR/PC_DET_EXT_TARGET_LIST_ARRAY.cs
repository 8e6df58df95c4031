/*
 * Two-level fixed grid of target lists: 3 sequences × 6 lists × 800 targets gives 14,400 target
 * records in one marshalled block.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET_LIST_ARRAY
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PC_DET_EXT_TARGET_LIST_ARRAY_SEQ[] as_ext_target_list_seq;
    }

    /// <summary>
    /// Six list slots per sequence, the same count as the per-sequence PC_DET_EXT_TARGET_LIST_DATA
    /// headers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET_LIST_ARRAY_SEQ
    {
        /// <summary>
        /// second level, one per seq (same channel setup)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public PC_DET_EXT_TARGET_LIST[] as_ext_target_list;
    }
}
