using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_PLL_MEASUREMENT_DATA
	/// <summary>
	/// Record of one PLL frequency measurement cycle. The field order is the marshalled layout of
	/// the recorded frame, so fields must not be reordered, inserted or removed without changing
	/// the producer side too.
	/// </summary>
	public struct PC_PLL_MEASUREMENT_DATA
	{
		/// <summary>
		/// Description strings are split on "|": the first part is the display label and the second
		/// the unit, so "Freq|Hz" shows as Freq in Hz.
		/// </summary>
		[Description("Freq|Hz")]
		public float f_pll_freq;                            // frequency where data were measured
		[Description("CenterDAC")]
		public ushort u16_pll_centerdacpos;	                // measured DAC position
		[Description("Nof Ops")]
		public ushort u16_nof_measurements;      	            // number of measurements in software
		[Description("Succ Ops")]
		public ushort u16_succ_measurements;                   // number of successful measurements in software
		[Description("DAC-Val")]
		public float f_filt_dacpos;	                        // filtered DAC position
		[Description("DACChange/s")]
		public float f_filt_dacpos_change;	                // dac position change, i. e. change of f_pos[0] at every   measure cycle
		/// <summary>
		/// Fields without a Description attribute are still part of the layout and still
		/// marshalled, they only lack a display label and unit.
		/// </summary>
		[Description("DPrior")]
		public short i16_default_priority;
		[Description("VtuneKal")]
		public short i16_pll_midcorr_offset;
		/// <summary>
		/// Each of the 32 bits can hold the state of one past measurement, so this covers the last
		/// 32 cycles.
		/// </summary>
		public uint u32_last32_measure_states;
		[Description("APrior")]
		public short i16_current_priority;
		public short i16_pll_measure_quality;
		public float f_maxposdiff;
		public uint u32_lastupdate_tick;	                //time stamp of last update = frame time stamp in case of pll measurements at main frequency
		/// <summary>
		/// The m1 and m2 fields mirror the main-frequency fields, once for each of the two
		/// additional measurement positions.
		/// </summary>
		[Description("Filt.DacPos M1")]
		public float f_filt_dacpos_m1;                      // filtered DAC position at f_pll_midcorr_pos_m1
		[Description("Filt.DacPos M2")]
		public float f_filt_dacpos_m2;                      // filtered DAC position at f_pll_midcorr_pos_m2
		[Description("Diff DAC Messert - Filter ")]
		public float f_diff_aktdac_filterdac;               //difference between current measured dac position and filtered dac position
		[Description("Filt Dac change m1")]
		public float f_filt_dacpos_change_m1;               // change of f_pos[1] at every measure cycle, 'change' of filtered dac position at f_pll_midcorr_pos_m1
		[Description("Filt Dac change m2")]
		public float f_filt_dacpos_change_m2;               // change of f_pos[1] at every measure cycle, 'change' of filtered dac position at f_pll_midcorr_pos_m2
		public short i16_maxima_detection_state;
		public float f_akt_dacpos;                          // current measured dac position as float value
		public float f_akt_schaetzpos;                      //compensated frequency
		public float f_filtered_schaetzpos;                 // filtered  dac position
		public float f_pc_schaetzpos_up;                    // UP Position
		public float f_pc_schaetzpos_down;                  // Down position
		public float f_pc_filtered_schaetzpos_up;	        // filtered position final up position
		public float f_pc_filtered_schaetzpos_down;	        // filtered position final down position
		//m1
		public float f_akt_dacpos_m1;                       // current measured dac position as float value at f_pll_midcorr_pos_m1
		public float f_akt_dacpos_m2;                       // current measured dac position as float value at f_pll_midcorr_pos_m2
		public float f_akt_schaetzpos_m1;                   //compensated frequency  at f_pll_midcorr_pos_m1
		public float f_akt_schaetzpos_m2;                   //compensated frequency  at f_pll_midcorr_pos_m2
		public float f_pc_schaetzpos_up_m1;	                // down position  final up position at f_pll_midcorr_pos_m1
		public float f_pc_schaetzpos_down_m1;	            // down position  final up position at f_pll_midcorr_pos_m1
		public float f_pc_schaetzpos_up_m2;	                // up position    final down position at f_pll_midcorr_pos_m2
		public float f_pc_schaetzpos_down_m2;	            // down position  final down position at f_pll_midcorr_pos_m2
		public short i16_pll_measure_lock_detect;
		/// <summary>
		/// Eight nested point sets follow, and the size of each one adds to the record size, so any
		/// change to PC_PLL_DATA_POINTS shifts every field that comes after it.
		/// </summary>
		public PC_PLL_DATA_POINTS s_pll_signal_upchirp;
		public PC_PLL_DATA_POINTS s_pll_signal_downchirp;
		public PC_PLL_DATA_POINTS s_pll_signal_upchirp_m1;
		public PC_PLL_DATA_POINTS s_pll_signal_upchirp_m2;
		public PC_PLL_DATA_POINTS s_pll_signal_downchirp_m1;
		public PC_PLL_DATA_POINTS s_pll_signal_downchirp_m2;
		public PC_PLL_DATA_POINTS s_pll_lockdetect_up;	    //Input signal of Lock Detector and Lock Detector State with Ref Position
		public PC_PLL_DATA_POINTS s_pll_lockdetect_down;	//UP and Down Position of Up and Down Chirp
	}
	#endregion
}
