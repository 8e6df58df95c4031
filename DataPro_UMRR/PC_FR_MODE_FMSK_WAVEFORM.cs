/*
 * Status and configuration of one FMSK waveform as a fixed binary record. It holds five
 * per-frequency and twelve per-antenna entries inline, then counters for settling and deviation
 * detection, sampling rate and frequency bounds, FFT setup, search-bin bounds, IQ correction
 * counters, a gain switch, and speed and range factors. Declaration order is byte order, so the
 * field order and types must match the block this is read from. The Description texts give a
 * display label and, after '|', a unit such as MHz, GHz or Bin.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FR_MODE_FMSK_WAVEFORM
    {
        /// <summary>
        /// Five slots of 24 bytes, 120 bytes in total; the slot count is fixed and does not follow
        /// u16_nof_freq.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public PC_FMSK_FREQ_DATA[] as_freq_data;
        /// <summary>
        /// Twelve 24-byte antenna entries (22 bytes of fields plus 2 of padding) start at offset
        /// 120 and end at 408.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public PC_FMSK_ANT_DATA[] as_ant_data;
        /// <summary>
        /// The five 2-byte fields from here end at offset 418; 4-byte alignment pushes
        /// f_osc_antenna_const to 420, and the six floats from there end at 444.
        /// </summary>
        [System.ComponentModel.Description("TDC Count")]
        public ushort u16_count;
        [System.ComponentModel.Description("TDC setteld")]
        public ushort u16_tdc_settled;
        [System.ComponentModel.Description("TDC FT setteld")]
        public ushort u16_tdc_ft_settled;
        [System.ComponentModel.Description("TDC low Freq TGT")]
        public short i16_tdc_lowfreq_target;
        [System.ComponentModel.Description("TDC Devition detect")]
        public ushort u16_deviation_detected;
        [System.ComponentModel.Description("Antenna Const")]
        public float f_osc_antenna_const;
        [System.ComponentModel.Description("Ft/Fa")]
        public float f_factor_ft_to_fa;
        [System.ComponentModel.Description("Abtastfrequenz|kHz")]
        public float f_fa_kHz;
        [System.ComponentModel.Description("Mittenfrequenz|GHz")]
        public float f_center_frequency_offset_GHz;
        [System.ComponentModel.Description("Niedrigste Frequenz|GHz")]
        public float f_min_freq_GHz;
        [System.ComponentModel.Description("Höchste Frequenz|GHz")]
        public float f_max_freq_GHz;
        /// <summary>
        /// The eight ushorts from u16_type through u16_chip_index fill offsets 444 to 460 and end
        /// on a 4-byte boundary, so the two floats after them need no padding.
        /// </summary>
        [System.ComponentModel.Description("Typ")]
        public ushort u16_type;
        [System.ComponentModel.Description("Basis-Typ")]
        public ushort u16_base_type;
        [System.ComponentModel.Description("FFT Fenster")]
        public ushort u16_fft_window;
        [System.ComponentModel.Description("Anzahl Steps")]
        public ushort u16_nof_steps;
        [System.ComponentModel.Description("Anzahl Frequenzen")]
        public ushort u16_nof_freq;
        [System.ComponentModel.Description("FFT Länge")]
        public ushort u16_fft_length;
        [System.ComponentModel.Description("Chirp Index")]
        public ushort u16_chirp_index;
        [System.ComponentModel.Description("Chip Index")]
        public ushort u16_chip_index;
        [System.ComponentModel.Description("Offset Diff Phase|Deg")]
        public float f_offset_diffphase_deg;
        [System.ComponentModel.Description("Offset Diff Level|dB")]
        public float f_offset_difflevel_db;
        /// <summary>
        /// The eleven 2-byte fields from here through i16_gain_switch run from 468 to 490.
        /// </summary>
        [System.ComponentModel.Description("Ant Level Offset Scale")]
        public short i16_antenna_level_offset_scale;
        [System.ComponentModel.Description("DF Control Counter")]
        public ushort u16_df_control_counter;
        [System.ComponentModel.Description("Hub Control Counter")]
        public ushort u16_fhub_control_counter;
        [System.ComponentModel.Description("Start Search Bin")]
        public ushort u16_startsearchbin;
        [System.ComponentModel.Description("Stop Search Bin")]
        public ushort u16_stopsearchbin;
        [System.ComponentModel.Description("Raw Freq Select")]
        public short i16_raw_freq_select;
        [System.ComponentModel.Description("try IQ Corr")]
        public ushort u16_try_iq_correction;
        [System.ComponentModel.Description("IQC Count")]
        public ushort u16_iqc_count;
        [System.ComponentModel.Description("IQ Count")]
        public ushort u16_iq_counter;
        [System.ComponentModel.Description("Reinit IQ Count")]
        public ushort u16_reinit_iq_checkcount;
        [System.ComponentModel.Description("Gain Switch")]
        public short i16_gain_switch;
        /// <summary>
        /// Two padding bytes after i16_gain_switch place this float at 492.
        /// </summary>
        [System.ComponentModel.Description("V Auflösung|MeterPerSecondPerBin")]
        public float f_fmsk_speed_calc;
        [System.ComponentModel.Description("Distorted Bin|Bin")]
        public ushort u16_nof_distorted_bins_by_hipassfilter_bin;
        /// <summary>
        /// After the ushort at 496, two more padding bytes place this float at 500, making the
        /// whole record 504 bytes.
        /// </summary>
        [System.ComponentModel.Description("R Calc Faktor")]
        public float f_fmsk_rangecalcfaktor;
    }
}
