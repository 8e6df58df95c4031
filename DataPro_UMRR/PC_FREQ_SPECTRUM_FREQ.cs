/*
 * Twelve antenna spectra per frequency, 12 × 8192 = 98,304 bytes inline.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FREQ_SPECTRUM_FREQ
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public PC_FREQ_SPECTRUM_DATA[] as_Ant;
    }
}
