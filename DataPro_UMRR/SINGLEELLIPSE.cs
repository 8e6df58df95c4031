/*
 * Describes one drawable ellipse with position, radii, angles, colours, border, track state and
 * source.
 */
using System;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct SINGLEELLIPSE
    {
        public Single f_x;
        public Single f_y;
        public Single f_Rx;
        public Single f_Ry;
        public Single f_phi_start;
        public Single f_phi_stop;
        public Single f_phi_rotate;
        /// <summary>
        /// Each colour is packed into one UInt32 in ARGB order.
        /// </summary>
        public UInt32 u32_content_ARGBcolor;
        public UInt32 u32_border_ARGBcolor;
        /// <summary>
        /// Two UInt16 fields follow the colours, and their order matters for native offsets.
        /// </summary>
        public UInt16 u16_border_width;
        public UInt16 u16_track_state;
        public SINGLELINE_SOURCES e_source;
    };
}
