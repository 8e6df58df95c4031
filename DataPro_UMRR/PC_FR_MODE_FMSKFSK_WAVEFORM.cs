/*
 * Waveform status for the combined mode: five frequency entries and twelve antenna entries inline,
 * then tracking counters, sampling and frequency-range values, FFT setup, search-bin bounds, IQ
 * correction counters, a gain switch, and speed and range factors. Field order and types match
 * PC_FR_MODE_FMSK_WAVEFORM; only the last two float names differ, and no field carries Description
 * metadata. In sequential layout the arrays take 5 × 24 = 120 and 12 × 24 = 288 bytes, so
 * u16_count begins at offset 408.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FR_MODE_FMSKFSK_WAVEFORM
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public PC_FMSKFSK_FREQ_DATA[] as_freq_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public PC_FMSKFSK_ANT_DATA[] as_ant_data;
        public ushort u16_count;
        public ushort u16_tdc_settled;
        public ushort u16_tdc_ft_settled;
        public short i16_tdc_lowfreq_target;
        public ushort u16_deviation_detected;
        /// <summary>
        /// The five 2-byte fields before this one end at offset 418, so 4-byte alignment places
        /// this float at 420 with 2 bytes of padding.
        /// </summary>
        public float f_osc_antenna_const;
        public float f_factor_ft_to_fa;
        public float f_fa_kHz;
        public float f_center_frequency_offset_GHz;
        public float f_min_freq_GHz;
        public float f_max_freq_GHz;
        public ushort u16_type;
        public ushort u16_base_type;
        public ushort u16_fft_window;
        public ushort u16_nof_steps;
        public ushort u16_nof_freq;
        public ushort u16_fft_length;
        public ushort u16_chirp_index;
        public ushort u16_chip_index;
        public float f_offset_diffphase_deg;
        public float f_offset_difflevel_db;
        public short i16_antenna_level_offset_scale;
        public ushort u16_df_control_counter;
        public ushort u16_fhub_control_counter;
        public ushort u16_startsearchbin;
        public ushort u16_stopsearchbin;
        public short i16_raw_freq_select;
        public ushort u16_try_iq_correction;
        public ushort u16_iqc_count;
        public ushort u16_iq_counter;
        public ushort u16_reinit_iq_checkcount;
        public short i16_gain_switch;
        public float f_speed_calc;
        public ushort u16_nof_distorted_bins_by_hipassfilter_bin;
        public float f_rangecalcfaktor;
    }
}
