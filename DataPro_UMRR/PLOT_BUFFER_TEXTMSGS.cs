/*
 * Carries a fixed block of text messages and their count for native exchange.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PLOT_BUFFER_TEXTMSGS
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public SINGLETEXTMSG[] as_textmsg;
        /// <summary>
        /// Each SINGLETEXTMSG already holds 128 inline chars, so this buffer is large.
        /// </summary>
        public UInt32 u32_noftextmsgs;
    };
}
