/*
 * Groups the I/Q buffers of twelve antennas for one frequency, 196,608 bytes when marshalled.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_CHANNEL_FREQ
    {
        /// <summary>
        /// Number of antennas
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public PC_CHANNEL_DATA[] as_Ant;
    }
}
