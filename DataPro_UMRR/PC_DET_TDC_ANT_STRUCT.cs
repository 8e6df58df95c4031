/*
 * Two averaged deviation values as signed 16-bit integers, 4 bytes inline; PC_DET_TDC_STRUCT
 * embeds twelve of them.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_DET_TDC_ANT_STRUCT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        [System.ComponentModel.Description("gemittelte Abweichung")]
        public short[] ai16_deviation_averaged;
    }
}
