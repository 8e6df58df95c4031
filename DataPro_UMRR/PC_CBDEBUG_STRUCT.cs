/*
 * Sequential interop record of debug state: nine short scalars and one float, followed by fixed
 * history buffers of 64 and 32 shorts.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Nine shorts fill 18 bytes, then 2 padding bytes align f_cb_max_y to offset 20. The arrays
    /// therefore start at 24, and the struct totals 920 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_CBDEBUG_STRUCT
    {
        public short i16_position;
        public short i16_ypos_cb_raw;
        public short i16_hit;
        public short i16_plateau_l;
        public short i16_plateau_r;
        public short i16_cb_pos;
        public short i16_cb_age;
        public short i16_dy_35m;
        public short i16_offset_cb_mem;
        /// <summary>
        /// This is the only 4-byte member. Adding or removing a short before it moves the padding
        /// and every later offset.
        /// </summary>
        public float f_cb_max_y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] ai16_pc_ypos;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] ai16_pc_ypos_unused;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] ai16_pc_new;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] ai16_pc_age;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] ai16_pc_age_unused;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] ai16_pc_quality;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] ai16_pc_range_density;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] ai16_pc_range_diff;
    }
}
