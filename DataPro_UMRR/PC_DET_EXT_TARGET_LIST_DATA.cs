using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Settings for one list. PC_DET_EXT_TARGET_LIST_DATA_ARRAY holds one per list, 3 × 6 of them.
    /// The marshalled size is 104 bytes, including the padding noted below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET_LIST_DATA
    {
        public float f_varDeltaR;

        public float f_varDeltaV;

        public float f_deltaR_factor;

        public float f_deltaV_factor;

        public float f_deltaV_konst;

        public float f_varDeltaR2;

        public float f_deltaV_hub;

        /// <summary>
        /// Noise is stored both as a linear value and in dB. Neither is derived from the other
        /// here.
        /// </summary>
        [Description("Noise")]
        public float f_noiselevel;

        [Description("Noise|dB")]
        public float f_noiseleveldb;

        public ushort u16_noftargets;

        /// <summary>
        /// u16_noftargets ends at byte 38, so 2 padding bytes put this float at offset 40.
        /// </summary>
        public float f_M_value;

        public float f_i_min;

        public float f_i_max;

        public float f_k_min;

        public float f_k_max;

        public float f_l_min;

        public float f_l_max;

        /// <summary>
        /// Number of frequencies
        /// </summary>
        [Description("Number of Frequencies")]
        public ushort u16_nof_freq;

        /// <summary>
        /// Number of antennas
        /// </summary>
        [Description("Number of Antennas")]
        public ushort u16_nof_ant;

        /// <summary>
        /// Number of DiffValues
        /// </summary>
        [Description("Number of DiffValues")]
        public ushort u16_nof_diff_values;

        [Description("Mode")]
        public ushort u16_mode;

        /// <summary>
        /// flag additional mixed output chirps with 0.5Hz lower frequency
        /// 
        /// 0: no additional mixed output with lower frequency
        /// 1: additional lower mixed output chirps
        /// </summary>
        [Description("Sub Mode")]
        public ushort u16_submode;

        /// <summary>
        /// Chirp Index
        /// </summary>
        [Description("Chirp Index")]
        public ushort u16_chirp_index;

        [Description("Gain")]
        public ushort i16_sit_gain;

        [Description("Nof Tgts Clusterctrl")]
        public ushort u16_nof_tgts_clusterctrl;

        [Description("Nof DSP Targets")]
        public ushort u16_nof_dsp_targets;

        /// <summary>
        /// The nine ushorts above end at byte 86. The double is aligned to 8, so it starts at
        /// offset 88.
        /// </summary>
        [Description("CycleDuration|MilliSecond")]
        public double d_Cycle_Duration__ms;//ms

        /// <summary>
        /// Index of used TX-beam
        /// </summary>
        [Description("TX-Beam")]
        public ushort u16_txBeam;

        /// <summary>
        /// Number of additional elements in rdm_peak_surr_complex_data:
        /// -  4 elements for NoM mode and UE PASS!
        /// -  0 elements for NoM mode and ESPI PASS!
        /// - 20 elements for RmNoM mode!
        /// </summary>
        [Description("Nof RDM Peak Surr Elems")]
        public ushort u16_nof_rdm_peak_surr_elems;
        
        /// <summary>
        /// Number of virtual RX antennas
        /// </summary>
        [Description("Nof virtual RX-Antennas")]
        public ushort u16_nof_virt_rx_antennas;
    }
}
