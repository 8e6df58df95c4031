using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_RAW_TARGET
	/// <summary>
	/// One raw radar target. The field order is the marshalled layout, so fields must not be moved.
	/// </summary>
	public struct PC_RAW_TARGET
	{
		/// <summary>
		/// The fourth "|" part, after an empty unit slot, is the tooltip text.
		/// </summary>
		[Description("EgoSpeed|MeterPerSecond||Test ToolTip für ego_speed")]
		public float f_ego_speed;   // current ego velocity
		[Description("EgoYawrate|DegPerSecond")]
		public float f_ego_yawrate; // current yawrate
		[Description("Time|MilliSecond")]
		public double d_time_ms;    //time stamp of the center of the target measurement time
		public ulong u64_status;                  //Status of the UMRR Software for performance analysis
		public float f_binpos;      // measured bin position
		public ushort u16_tgt_valid;
		public ushort u16_type;     // target_type: unclassified/mobile/fixed/oncoming
		public ushort u16_original_target_index;  // original target list index
		[Description("PeakIdx")]
		public ushort u16_originalPeakIndex;      // original index of the target vector in case of Doppler and/or range gate interpolation
		[Description("I Factor")]
		public short i16_i_freq_factor; /* factor for intertwined frequency */
		[Description("K Factor")]
		public short i16_k_phase_factor; /* factor for intertwined frequency */
		[Description("AZ Angle|Deg")]
		public float f_az_angle;    // azimuth angle estimation
		[Description("EL Angle|Deg")] 
		public float f_el_angle;	// elevation angle estimation	
		[Description("EL Angle PM|Deg")]
		public float f_el_angle_PM;	// elevation angle estimation	
		[Description("Range|Meter")]
		public float  f_range;   // range measurement
		[Description("Speed|MeterPerSecond")]
		public float  f_speed;   // speed measurement
		[Description("Abs Level|dB")]
		public float f_abs_level_db;// rx level
		[Description("Bin Dist|Bin")]
		public short  i16_bin_distance;	// bin distance 
		[Description("Bin Pos|Bin")]
		public ushort u16_abs_binpos;	    // absolute bin position
		[Description("Clutter|dB")]
		public float   f_clutter_db;	    // clutter level
		[Description("Threshold|dB")]
		public float  f_threshold_db;   // adaptive threshold level before start of tracking and association
		/// <summary>
		/// The label gives degrees while the field comment gives radians, so the display unit and
		/// the stored unit may differ.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		[Description("Freq Diff Phases|Deg||Difference phases between intertwined frequencies")]
		public double[] ad_diff_phase;   // measured diff phase between fmain1 and fmain2 [rad]
		/// <summary>
		/// Exactly 63 antenna phase values are marshalled. A shorter array fails to marshal and a
		/// longer one is cut off.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 63)]
		[Description("Ant Diff Phases|Deg||Difference phases between RX antennas")]
		public double[]   ad_phase;         // measured phase between antennas [rad]
		/// <summary>
		/// A lower value means higher quality: 0 is high and 255 is low.
		/// </summary>
		[Description("Quality")]
		public short i16_quality;		    // quality level of target measurement (0=high, 255 = low), or feasibility of the measurement
		[Description("Del Type")]
		public ushort u16_deltype;		    // 0=nd   4=pm   5=var
		[Description("RCS|SquareMeter")]
		public float  f32_rcs;		        // rcs
		[Description("RCS|dB")]
		public float  f32_rcsDb;		    // rcs in dB
		/// <summary>
		/// Only values 0 to 3 are listed, with 0 meaning unknown.
		/// </summary>
		public ushort u16_peak_width;    // width of the peak : 0 = unknown, 1=range gate, 2=vfftresolution, 3=resolved double peaks
		public ushort u16_peak_power;
		[Description("SigmaRange|Meter||Standardabweichung (Sigma) der Entfernung")]
		public float f_sigma_range;      // Sigma der Entferungs-Messung
		[Description("SigmaSpeed|MeterPerSecond||Standardabweichung (Sigma) der Geschwindigkeit")]
		public float f_sigma_speed;      // Sigma der Geschwindigkeits-Messung
		[Description("SigmaAzAngle|Deg||Standardabweichung (Sigma) des Azimut-Winkels")]
		public float f_sigma_az_angle;   // Sigma des Azimut-Winkels
		[Description("SigmaElAngle|Deg||Standardabweichung (Sigma) des Elevations-Winkels")]
		public float f_sigma_el_angle;   // Sigma des Elevations-Winkels
		[Description("Plausibility")]
		public float f_plausibility;			// plausibility of the current radar target point
		public float f_Pd;			            // preliminary/not defined AB - detection probability (from AB detector)
		public float f_false_alarm_rate;     // preliminary/not defined AB - false alarm rate (from AB detector)
		public float f_sc_level;
		public ushort u16_target_length;
		public ushort u16_target_power;
		[Description("SNR|dB")]
		public float f32_snr_db;		        // Average SNR
		[Description("SM BB freq|Hz")]
		public float f32_smBbFreq;	            // Current SM baseband frequency
		[Description("SM tot gain|dB")]
		public float f32_smTotalGainDb;	        // Total gain of the current SM step [dB]
		[Description("SM add gain|dB")]
		public float f32_smAddGainDb;	        // Additional gain of the current SM step [dB]
		[Description("SM az gain|dB")]
		public float f32_smAzAngleGainDb;		// Gain on azimuth angle of the current SM step [dB]
		[Description("SM el gain|dB")]
		public float f32_smElAngleGainDb;		// Gain on elevation angle of the current SM step [dB]
		[Description("SM BB filt gain|dB")]
		public float f32_smBbFilterGaindBb;		// Gain in baseband filter of the current SM step [dB & Hz]
		[Description("VFFTu Abs")]
		public float f32_vfftRxAntUncorrAvgAmp;		   // Average amplitude of the target's velocity spectrum at all RX antennas without RX Antenna Calibration
		[Description("VFFTc Abs")]
		public float f32_vfftRxAntCorrAvgAmp;	           // Average amplitude of the target's velocity spectrum at all RX antennas with RX Antenna Calibration where the Delta Phis are subtracted
		[Description("VFFTDS Abs")]
		public float f32_vfftdsAmp;	                    // Amplitude of the target's velocity spectrum in the VFFT-DS algorithm 
		[Description("DBF Abs")]
		public float f32_dbfAmp;			            // Amplitude of the target's velocity spectrum in the DBF algorithm
		[Description("VFFTu SNR")]
		public float f32_vfftRxAntUncorrAvgSnr;		    // SNR of the target's velocity spectrum at all RX antennas without RX Antenna Calibration
		[Description("VFFTc SNR")]
		public float f32_vfftRxAntCorrAvgSnr;	            // SNR of the target's velocity spectrum at all RX antennas with RX Antenna Calibration where the Delta Phis are subtracted
		[Description("VFFTDS SNR")]
		public float f32_vfftdsSnr;	                // SNR of the target's velocity spectrum in the VFFT-DS algorithm 
		[Description("DBF SNR")]
		public float f32_dbfSnr;                      // SNR of the target's velocity spectrum in the DBF algorithm
		[Description("VFFTDS STR")]
		public float f32_vfftdsStr;	                // (SNR of VFFT-DS algorithm) / (Base Range Noise)
		[Description("DBF STR")]
		public float f32_dbfStr;	                    // (SNR of DBF algorithm) / (Base Range Noise)
		[Description("VFFTu Abs|dB")]
		public float f32_vfftRxAntUncorrAvgAmpDb;      // Average amplitude of the target's velocity spectrum at all RX antennas without RX Antenna Calibration
		[Description("VFFTc Abs|dB")]
		public float f32_vfftRxAntCorrAvgAmpDb;	        // Average amplitude of the target's velocity spectrum at all RX antennas with RX Antenna Calibration where the Delta Phis are subtracted
		[Description("VFFTDS Abs|dB")]
		public float f32_vfftdsAmpDb;	                // Amplitude of the target's velocity spectrum in the VFFT-DS algorithm 
		[Description("DBF Abs|dB")]
		public float f32_dbfAmpDb;			            // Amplitude of the target's velocity spectrum in the DBF algorithm
		[Description("VFFTu SNR|dB")]
		public float f32_vfftRxAntUncorrAvgSnrDb;		// SNR of the target's velocity spectrum at all RX antennas without RX Antenna Calibration
		[Description("VFFTc SNR|dB")]
		public float f32_vfftRxAntCorrAvgSnrDb;		    // SNR of the target's velocity spectrum at all RX antennas with RX Antenna Calibration where the Delta Phis are subtracted
		[Description("VFFTDS SNR|dB")]
		public float f32_vfftdsSnrDb;		            // SNR of the target's velocity spectrum in the VFFT-DS algorithm 
		[Description("DBF SNR|dB")]
		public float f32_dbfSnrDb;		                // SNR of the target's velocity spectrum in the DBF algorithm
		[Description("VFFTDS STR|dB")]
		public float f32_vfftdsStrDb;	                // (SNR of VFFT-DS algorithm) / (Base Range Noise)
		[Description("DBF STR|dB")]
		public float f32_dbfStrDb;		            // (SNR of DBF algorithm) / (Base Range Noise)
		[Description("RFFT-Clutter")]
		public float f32_clutter_rfft;   // Range-FFT-Clutter_Amplitude at target position [r, v]
		[Description("VFFT-Clutter")]
		public float f32_clutter_vfft;   // Velocity-FFT-Clutter_Amplitude at target position [r, v]
		[Description("RFFT-Clutter|dB")]
		public float f32_clutter_rfft_db;// Range-FFT-ClutterAmplitude [dB] at target position [r, v]
		[Description("VFFT-Clutter|dB")]
		public float f32_clutter_vfft_db;// Velocity-FFT-ClutterAmplitude [dB]]3 at target position [r, v]
		[Description("SCR|dB")]
		public float f32_scr_db;	      // SCR = min(rfft_scr_db,vfft_scr_db)
		[Description("RFFT-SCR|dB")]
		public float f32_scr_rfft_db;	  // Range-FFT-SCR [dB] = rfft_clutter_db - decision_threshold
		[Description("VFFT-SCR|dB")]
		public float f32_scr_vfft_db;	  // Velocity-FFT-SCR [dB] = vfft_clutter_db - decision_threshold
		[Description("Det Spec Idx")]
		public ushort u16_detSpecIdx;	  // Index of the detector specification	
		[Description("Range Gate|Bin")]
		public ushort u16_range_gate;    // range gate BIN
		[Description("V-FFT-Binpos|Bin")]
		public ushort u16_vfft_binpos;   // velocity fft BIN
		[Description("RX-Beam|Bin")]
		public ushort u16_rxBeam;	      // (List of) RX beam bins where the target was detected
		[Description("Range Gate")]
		public float f32_range_gate;
		[Description("Range Gate corr")]
		public float f32_range_gate_speed_corr;
		[Description("V-FFT-Binpos")]
		public float   f32_vfft_binpos;        // velocity fft BIN
		[Description("V-FFT-Binpos unamb")]
		public float   f32_vfftBinposUnamb;    // velocity fft BIN unambigouos
		[Description("RX-Beam")]
		public float   f32_rx_beam;	            // (List of) RX beam bins where the target was detected
		[Description("Range uncorr|Meter")]
		public float f32_base_range_uncorr;    // Rangecalculation without any speedcorrection
		[Description("Range corr|Meter")]
		public float f32_base_range_speed_corr;// Rangecalculation with speedcorrection
		[Description("AB-DiffPhase-Error|Deg")]
		public float f32_dphase_error;       // error[rad] of AB ramp phase
		[Description("AB-DiffFreq-Error|Hz")]
		public float   f32_dfreq_error;      // frequency error[Hz] of AB ramp phase
		[Description("AB-DiffTime-Error|MilliSecond")]
		public float   f32_dtime_error;	       // time error[ms] of AB ramp phase
		[Description("K Factor Error")]
		public float   f32_k_factor_error;     // K Factor Error
		[Description("Amb_Quality")]
		public int  i32_amb_quality;
		[Description("AzimuthCalcMethod")]
		public ushort u16_az_angle_calc_method;      // Method used to calculate the azimuth angle (unspecified, monopulse, phasemono)
		[Description("AB-Ramp-DiffPhase Variance|DiffPhaseVariance")]
		public float f32_ab_ramp_var_diff_phase;       // Varianz of the AB ramp phase
		[Description("AB-Ramp-DiffPhase StdDev|Deg")]
		public float f32_abRampDiffPhaseStdDev;	            // Standard deviation of up-down ramp AB phases at each RX antenna         
		[Description("AntDiffPhase Mean|Deg")]
		public float f32_ant_diff_phase_mean;  // Average of the AntDiffPhase
		[Description("StdDev AntDiffPhase|Deg")]
		public float f32_sigma_delta_phi;	        // Standard deviation of the AntDiffPhase developed in the absolute subsystem
		[Description("StdDev AntDiffPhaseMeas|Deg")]
		public float f32_sigma_delta_phi_meas;  // Standard deviation of the AntDiffPhase developed in the Terminal Measurement unit
		[Description("Angle StdDev MP|Deg")]
		public float f32_sigma_angle_monopulse;	// Standard deviation of the azimuth angle in the Monopulse methode
		[Description("StdDev RFFT-Bin|Bin")]
		public float	f32_sigmaRfftBinpos;	        // Standard deviation of the target's range bin 
		[Description("StdDev VFFT-Bin|Bin")]
		public float	f32_sigmaVfftBinpos;	        // Standard deviation of the target's Doppler bin 
		[Description("Noise|dB")]
		public float f32_noise_db;          // Noise[dB] at target position [r, v]
		[Description("ClassFeat Range-Gate-No")]
		public ushort                      u16_class_feat_rangegate_nof_bins_magnitude_over_threshold;  // Number of the bins with the same r which are left from the target over the threshold
		[Description("ClassFeat V-FFT-Bin-No")]
		public ushort                      u16_class_feat_vfft_nof_bins_magnitude_over_threshold;      // Number of the bins with the same v which are left and right of the target over the threshold
		[Description("ClassFeat V-FFT-Bin-Dist")]
		public ushort                      u16_class_feat_vfft_max_bin_dist_magnitude_over_threshold;    // Distance of the first v-bin left from the target which is lower than the threshold to the first v-bin right from the target which is lower than the threshold.
		[Description("ClassFeat V-FFT-Bin-Clusters")]
		public ushort                      u16_class_feat_vfft_nof_clusters_magnitude_over_threshold;  // Number of associated v-bin clusters which are over the threshold
		[Description("ClassFeat V-FFT-Peak-Width")]
		public float                       f32_class_feat_vfft_peak_width;   // Estimated peak width of the Range-FFT-Peak (with small detection threshold at all RX antennas) in units of bins multiplied with the cosine of the azimuth angle
		[Description("ClassFeat R-FFT-Peak-Width")]
		public float                       f32_class_feat_rfft_peak_width;   // Estimated peak width of the Velocity-FFT-Peak (with small detection threshold at all RX antennas) in units of bins
		[Description("ClassFeat Micro-Doppler-Magnitude-Ratio")]
		public float                       f32_class_feat_mdmr;              // Micro Doppler Magnitude Ratio between the features MDMRMin and MDMR
		[Description("ClassFeat Extended-Micro-Doppler-Magnitude-Ratio")]
		public float					   f32_class_feat_mdmr_ext;		        // Micro Doppler Magnitude Ratio extended to the bins in the neighbourhood
		[Description("ClassFeat Micro-Doppler-Width")]
		public ushort                      u16_class_feat_md_width;          // Micro Doppler Width derived from feature f28
		/// <summary>
		/// Like every ByValArray here, these arrays must be allocated to their exact SizeConst
		/// before marshalling: 25, 64, 12, 400, 7 and 3.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
		[Description("ClassFeat 2D Matching Merkmal")]
		public float[]                     af32_class_feat_matching_2d;      // Detection Feature for 2D-matching with target type presmission list for targetdetection
		/// <summary>
		/// Peak type codes run from 0 to 4, with 0 meaning none.
		/// </summary>
		[Description("Peak Type")]
		public ushort u16_peak_type;         // Type of the measured Peak : 0 = none, 1= signal, 2= noise, 3= ghost, 4= clutter
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		[Description("Ant Rx Ampl_dB")]
		public float[]    af_rx_ampl_db;      // measured amplitude at the RX Antennas in Db
		[Description("AB-Ramp-DiffPhase Mean|Deg")]
		public float f32_ab_ramp_mean_diff_phase; // Mean value of the AB ramp phase
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		[Description("AB-Ramp-DiffPhase|Deg")]
		public float[] af_ab_ramp_var_diff_phase; // phases between the RX antennas at reference and diff measurement
		/// <summary>
		/// 400 floats, which leaves room for 200 interleaved complex values if they are stored as
		/// real and imaginary pairs.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 400)]
		[Description("RDM-Peak-Surrounding")]
		public float[] af32_rdm_peak_surr_complex_data;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		[Description("Uncl_Ranges")]
		public float[]  af_uncl_ranges;   // unambigouus range to show the alternative peaks
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		[Description("DopplerFreq|Hz")]
		public float[]  af32_dopplerFreq;   // Doppler frequency corresponding to the AmbigouityPeaks in [Hz]
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		[Description("RangeFreq|Hz")]
		public float[]  af32_rangeFreq;     // Range base frequency corresponding to the AmbigouityPeaks in [Hz]
		/// <summary>
		/// Three sequence blocks of 12 RX antenna entries each, so 36 PC_TARGET_RXANT_DATA are
		/// embedded in every raw target.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		[Description("Seq")]
		public PC_TARGET_SEQ_DATA[] as_seqData;
		[Description("STG cell")]
		public PC_INDEX_XY_I32 s_stgCellIndex;
		[Description("STG cell F")]
		public PC_INDEX_XY_F32 s_stgCellIndexF32;
		[Description("PtuData")]
		public PC_PTU_DATA s_ptuData;
		[Description("RX-Mag-Var")]
		public float		f32_rxAntMagnVarFromMeasure;
		[Description("AZ-Angle-Calc-Method")]
		public ushort		u16_azAngleMethod;		// method used for angle calc
		[Description("EL Angle-Calc-Method")]
		public ushort		u16_elAngleMethod;		// method used for angle calc
	}
	#endregion
}
