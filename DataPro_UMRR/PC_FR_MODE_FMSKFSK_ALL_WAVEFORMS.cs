/*
 * Six combined-mode waveform records stored back to back as one inline array.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FR_MODE_FMSKFSK_ALL_WAVEFORMS
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public PC_FR_MODE_FMSKFSK_WAVEFORM[] as_fmskfsk_waveform;
    }
}
