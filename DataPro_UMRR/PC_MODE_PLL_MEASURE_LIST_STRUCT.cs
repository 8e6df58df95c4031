/*
 * State of a PLL measurement and linearisation run: ownership and state values, minimum measure
 * counts, search settings and results, correction flags, a frequency offset, then 16
 * measurement-point slots and 15 DAC correction floats, all inline. Only the last three members
 * carry Description metadata.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_MODE_PLL_MEASURE_LIST_STRUCT
    {
        public short i16_pll_operation_owner;
        public ushort u16_pll_measure_state;
        public ushort u16_control_flag;
        public short i16_pll_s0_minimum_measures;
        public short i16_pll_sn_minimum_measures;
        public ushort u16_nof_linearisations;
        public ushort u16_nof_s0_controls;
        public ushort u16_nof_searches;
        public short i16_pll_searchcontrol;
        public short i16_pll_search_minerrordac;
        public short i16_nof_measure_points;
        public short i16_actual_measure_point;
        public short i16_rawfreq_coarsetune_setting;
        public short i16_pll_search_rawfreq;
        public short i16_potenzfkt_order;
        public short i16_pll_search_found_rawfreq;
        public short i16_pll_search_found_dac;
        public short i16_pll_corrfactors_initialised;
        public ushort u16_pll_lastupdate_corrfactor;
        public short i16_pll_mode_change_after_x_cycles;
        public short i16_pll_daccorr_available;
        /// <summary>
        /// The 21 two-byte fields above end at offset 42, so two padding bytes place this float at
        /// 44.
        /// </summary>
        public float f_freq_offset;
        [System.ComponentModel.Description("Anzahl Linearisierungs Punkte")]
        public ushort u16_nof_linearisation_points;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        [System.ComponentModel.Description("Daten der Linearisierungspunkte")]
        public PC_PLL_MEASUREMENT_DATA[] as_measurment_data;
        /// <summary>
        /// Fixed at 15 slots, one fewer than as_measurment_data; neither slot count follows
        /// u16_nof_linearisation_points.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public float[] af_dacsteigkorr;
    }
}
