/*
 * Carries a fixed block of target gate records and their count for native exchange.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PLOT_BUFFER_TARGETGATES
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500)]
        public SINGLE_TARGETGATE[] as_target_gate;
        /// <summary>
        /// The native offset of this count depends on the 500-element array before it.
        /// </summary>
        public UInt32 u32_nof_target_gates;
    };
}
