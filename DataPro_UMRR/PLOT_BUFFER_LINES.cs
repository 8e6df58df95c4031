/*
 * Carries a fixed array of line records and an int count for native exchange.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PLOT_BUFFER_LINES
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20000)]
        public SINGLELINE[] Line;
        /// <summary>
        /// Signed int here, unlike the UInt32 counts in the other buffers.
        /// </summary>
        public int noflines;
    };
}
