/*
 * One antenna's spectrum: 4096 signed 16-bit samples inline, 8192 bytes.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FREQ_SPECTRUM_DATA
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public short[] i16_data;
    }
}
