/*
 * Describes one target gate with centre, range, angle, their sigma values, border style, track
 * state and source.
 */
using System;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct SINGLE_TARGETGATE
    {
        public Single f_x0; // Surface Center
        public Single f_y0;
        public Single f_R;
        public Single f_sigma_R;
        public Single f_phi; // Orientation
        public Single f_sigma_phi;
        /// <summary>
        /// The border colour is packed into one UInt32 in ARGB order.
        /// </summary>
        public UInt32 u32_border_ARGBcolor;
        public UInt16 u16_border_width;
        public UInt16 u16_track_state;
        public SINGLELINE_SOURCES e_source;
    }
}
