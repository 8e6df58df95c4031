/*
 * Carries a fixed block of ellipse records followed by their count for native exchange.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PLOT_BUFFER_ELLIPSES
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2300)]
        public SINGLEELLIPSE[] as_ellipse;
        /// <summary>
        /// The count follows the whole 2300-element array in memory.
        /// </summary>
        public uint u32_nofellipses;
    };
}
