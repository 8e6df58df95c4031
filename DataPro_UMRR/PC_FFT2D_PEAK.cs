/*
 * Describes one peak from a two-dimensional FFT. It records where the peak sits (sequence,
 * spectrum, range gate, velocity FFT bin, receive beam and antenna), its type, and its level and
 * detection threshold, each in linear and dB form. It also holds a dB ratio, links to
 * angle-resolution peaks, a created target index and a status. In sequential layout the seven
 * leading ushorts take 14 bytes, so two padding bytes push f32_magnitude to offset 16. The five
 * floats end at 36 and the record ends at 72 bytes.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FFT2D_PEAK
    {
        [System.ComponentModel.Description("Sequence")]
        public ushort u16_seq;
        [System.ComponentModel.Description("Det-Spec")]
        public ushort u16_det_spec;

        [System.ComponentModel.Description("Range-Gate|Bin")]
        public ushort u16_range_gate;
        [System.ComponentModel.Description("VFFT-Bin|Bin")]
        public ushort u16_vfft_bin;
        [System.ComponentModel.Description("RX-Beam")]
        public ushort u16_rxBeam;
        [System.ComponentModel.Description("RX-Antenna")]
        public ushort u16_rx_ant;
        [System.ComponentModel.Description("Peak Type")]
        public ushort u16_peak_type;
        [System.ComponentModel.Description("Level")]
        public float f32_magnitude;
        [System.ComponentModel.Description("Level|dB")]
        public float f32_magnitude_db;
        [System.ComponentModel.Description("Threshold")]
        public float f32_threshold;
        [System.ComponentModel.Description("Threshold|dB")]
        public float f32_threshold_db;
        [System.ComponentModel.Description("STR|dB")]
        public float f32_str_db;
        [System.ComponentModel.Description("Nof AngleResPeaks")]
        public ushort u16_nof_angle_res_peaks;
        /// <summary>
        /// Fifteen inline slots always exist in the layout; u16_nof_angle_res_peaks is a separate
        /// value and is not checked against this bound here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        [System.ComponentModel.Description("AngleResPeak-Idx")]
        public ushort[] au16_angle_res_peak_indexes;
        [System.ComponentModel.Description("Created Ext-Tgt Idx")]
        public ushort u16_created_target_index;
        [System.ComponentModel.Description("Peak Status")]
        public ushort u16_peak_status;
    }
}
