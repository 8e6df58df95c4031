/*
 * Five phase floats inline, 20 bytes; the count of 5 matches the five-slot frequency arrays in the
 * waveform records.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_PHI_STRUCT
    {

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        [System.ComponentModel.Description("F|||Number of Frequencies")]
        public float[] af_phi;
    }
}
