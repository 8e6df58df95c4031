/*
 * Top level of the spectrum nesting: three sequences of 491,526 bytes each, 1,474,578 bytes in one
 * block.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FREQ_SPECTRUM_DATA_STRUCT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PC_FREQ_SPECTRUM_SEQ[] as_Seq;
    }
}
