/*
 * Addresses one heatmap cell by unsigned x and y indices and carries its value and flags.
 */
using System;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct SINGLE_HEATMAP_ELEMENT
    {
        public UInt32 u32_index_x;
        public UInt32 u32_index_y;
        public Single f_value;
        public UInt16 u16_flags;
    };
}
