/*
 * Same field types and order as PC_FMSK_ANT_DATA, without Description metadata: four IQ correction
 * floats, two averaged deviations and an energy value, 22 bytes of fields padded to 24 by float
 * alignment.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FMSKFSK_ANT_DATA
    {
        public float f_i_corr_tanphi;
        public float f_q_corr_ampcosphi;
        public float f_amperror_antenna;
        public float f_phaseerror_antenna_deg;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public short[] ai16_deviation_averaged;
        public ushort u16_average_energy;
    }
}
