/*
 * Holds presence-detection debug values for native interop. It has two-slot hit counters, a
 * two-word hit memory, an index, four 32-entry x/y sample buffers and the current x/y position.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Sequential layout packs the fields in order into 292 bytes. u32_hitmem starts at offset 20,
    /// which is already 4-byte aligned, so no padding is inserted anywhere.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_BSD_DEBUG_STRUCT
    {
        public short i16_presence_detected;
        public short i16_hitmem_length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public short[] ai16_min_nofhits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public short[] ai16_nofhits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public short[] ai16_noftype2hits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public short[] ai16_nofrimreflhits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public uint[] u32_hitmem;
        public short i16_index;
        /// <summary>
        /// These buffers are copied inline, so they always take 64 bytes each whether or not every
        /// slot is used. In a default instance the arrays are null until they are allocated or
        /// filled by marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] ai16_x_mem1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] ai16_x_mem2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] ai16_y_mem1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] ai16_y_mem2;
        public short i16_x_pos;
        public short i16_y_pos;
        public short i16_rimReflInCycle;
    }
}
