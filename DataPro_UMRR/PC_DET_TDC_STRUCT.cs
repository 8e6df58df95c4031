/*
 * Collects per-antenna averaged deviations and energies, then a call counter, settle flags, a
 * count of near-range peaks and a deviation flag. Both per-antenna arrays have twelve slots. In
 * sequential layout the block is 82 bytes: 12 × 4 for as_iq_data, 12 × 2 for au16_average_energy,
 * then five 2-byte fields, all aligned to 2, so there is no padding.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_DET_TDC_STRUCT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        [System.ComponentModel.Description("Dev av|||Deviation averaged")]
        public PC_DET_TDC_ANT_STRUCT[] as_iq_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        [System.ComponentModel.Description("Energy av|||Energy averaged")]
        public ushort[] au16_average_energy;
        [System.ComponentModel.Description("Aufrufe")]
        public ushort u16_count;
        [System.ComponentModel.Description("aktuell eingeschwungen")]
        public ushort u16_tdc_settled;
        [System.ComponentModel.Description("erstmals eingeschwungen")]
        public ushort u16_tdc_ft_settled;
        [System.ComponentModel.Description("Nahbereichspeaks")]
        public short i16_tdc_lowfreq_target;
        [System.ComponentModel.Description("Abweichung erkannt")]
        public ushort u16_deviation_detected;
    }
}
