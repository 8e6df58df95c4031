/*
 * Holds one log message as a fixed text field plus its notice level.
 */
using SmartFrame.Modules.DataPro.UMRR;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct SINGLE_LOGMSG
    {
        /// <summary>
        /// Marshals as 255 single-byte characters inline under the default ANSI character set.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] ai8_text;
        public NOTICE_LEVEL e_notice_level;
    };
}
