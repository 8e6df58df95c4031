/*
 * Carries heatmap elements plus a shared setting for native exchange in one fixed-size buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PLOT_BUFFER_HEATMAP_ELEMENTS
    {
        /// <summary>
        /// 56000 inline elements make this struct very large, so copies of it by value are costly.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56000)]
        public SINGLE_HEATMAP_ELEMENT[] as_heatmap_element;
        public UInt32 u32_nof_heatmap_elements;
        public UInt16 u16_use_global_value;
        /// <summary>
        /// Sits after the count and flag fields, at an offset fixed by the array size.
        /// </summary>
        public Single f_global_delta_value;
    };
}
