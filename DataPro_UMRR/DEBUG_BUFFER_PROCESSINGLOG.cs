/*
 * Marshals as 127 inline SINGLE_LOGMSG elements followed by a uint, for unmanaged interop.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct DEBUG_BUFFER_PROCESSINGLOG
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 127)]
        public SINGLE_LOGMSG[] as_logmsg;
        public uint u32_nof_logmsgs;
    };
}
