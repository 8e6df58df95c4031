/*
 * Per-antenna IQ correction values: tangent and amplitude-cosine terms, an amplitude error and a
 * phase error in degrees, followed by two averaged deviations and an average energy. The fields
 * total 22 bytes, and 4-byte float alignment pads the struct to 24, so the 12-entry array in
 * PC_FR_MODE_FMSK_WAVEFORM takes 288 bytes.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FMSK_ANT_DATA
    {
        [System.ComponentModel.Description("IQ TAN Corr Value")]
        public float f_i_corr_tanphi;
        [System.ComponentModel.Description("IQ COS Corr Value")]
        public float f_q_corr_ampcosphi;
        [System.ComponentModel.Description("IQ Amp Error")]
        public float f_amperror_antenna;
        [System.ComponentModel.Description("IQ Phase Error|Deg")]
        public float f_phaseerror_antenna_deg;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public short[] ai16_deviation_averaged;
        public ushort u16_average_energy;
    }
}
