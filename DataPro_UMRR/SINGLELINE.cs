/*
 * Describes one drawable line segment with int colour and width for native exchange.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct SINGLELINE
    {
        /// <summary>
        /// Each coordinate array holds two Single values inline, so both arrays must be allocated
        /// before marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] x;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] y;
        public int color;
        public int width;
        public SINGLELINE_SOURCES source;
    }
}
