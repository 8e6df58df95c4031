/*
 * Describes one text label placed in three dimensions, with font, size, colour, track state and
 * source.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct SINGLETEXTMSG
    {
        public Single f_x;
        public Single f_y;
        public Single f_z;
        /// <summary>
        /// With the default ANSI character set each char marshals as one byte, giving a fixed
        /// 128-byte text field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] ai8_text;
        public FONT_STYLE e_font_style;
        public Single f_size;
        public UInt32 u32_ARGBcolor;
        public UInt16 u16_track_state;
        public SINGLELINE_SOURCES e_source;
    };
}
