/*
 * Describes one three-dimensional line segment with packed colour, width, track state and source.
 */
using System;
using System.Runtime.InteropServices;


namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct SINGLELINE2
    {
        /// <summary>
        /// Each coordinate array holds exactly two Single values inline, one per end point index.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] af_x;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] af_y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] af_z;
        /// <summary>
        /// Colour is packed into a single UInt32 in ARGB order.
        /// </summary>
        public UInt32 u32_ARGBcolor;
        public UInt16 u16_width;
        public UInt16 u16_track_state;
        public SINGLELINE_SOURCES e_source;
    }
}
