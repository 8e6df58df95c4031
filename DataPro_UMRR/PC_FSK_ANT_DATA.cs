/*
 * Holds one antenna's FSK IQ correction values in a fixed sequential layout suitable for
 * marshalling to or from native memory.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Per-antenna IQ correction values for FSK. The layout is identical to PC_FMSK_ANT_DATA.
    /// </summary>
    public struct PC_FSK_ANT_DATA
    {
        [System.ComponentModel.Description("IQ TAN Corr Value")]
        public float f_i_corr_tanphi;
        [System.ComponentModel.Description("IQ COS Corr Value")]
        public float f_q_corr_ampcosphi;
        [System.ComponentModel.Description("IQ Amp Error")]
        public float f_amperror_antenna;
        [System.ComponentModel.Description("IQ Phase Error|Deg")]
        public float f_phaseerror_antenna_deg;
        /// <summary>
        /// Marshalled inline as exactly two shorts, so the array must hold two elements before
        /// being marshalled to native memory.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public short[] ai16_deviation_averaged;
        /// <summary>
        /// Like the array, this field carries no Description text.
        /// </summary>
        public ushort u16_average_energy;
    }
}
