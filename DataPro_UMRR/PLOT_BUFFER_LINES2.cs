/*
 * Carries a fixed array of three-coordinate line records with an unsigned count for native
 * exchange.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PLOT_BUFFER_LINES2
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20000)]
        public SINGLELINE2[] as_line;
        /// <summary>
        /// The count sits after all 20000 inline line entries.
        /// </summary>
        public UInt32 u32_noflines;
    };
}
