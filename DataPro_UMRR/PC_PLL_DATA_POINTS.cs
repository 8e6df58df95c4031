/*
 * A 16-bit count followed by 257 inline 16-bit values, 516 bytes in all; the array keeps 257 slots
 * whatever the count holds.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_PLL_DATA_POINTS
    {
        public ushort u16_nof_data_points;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 257)]
        [System.ComponentModel.Description("Daten Punkte der PLL Signale")]
        public ushort[] as_data;
    }
}
