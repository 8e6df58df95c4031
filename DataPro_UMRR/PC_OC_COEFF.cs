/*
 * Two 48-slot arrays of complex values stored one after the other; the second begins right after
 * the 48th element of the first.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_OC_COEFF
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public PC_COMPLEX_DATA[] as_ant_online_cal;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public PC_COMPLEX_DATA[] as_ant_ref_values;
    }
}
