/*
 * Carries the per-detection measurement and debug values of one extended target across native
 * interop, in declaration order. Scalars come first. Then come fixed arrays for antenna phases,
 * difference phases, per-sequence data, range-Doppler peak surroundings and several azimuth
 * estimates, and last a nested PTU record. Each Description string gives a display label, usually
 * followed by a unit after a pipe. PC_DET_EXT_TARGET_LIST embeds 800 of these records inline, so
 * every byte added here grows each list by 800 bytes.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Field order is the byte order the native side sees, so reordering, retyping or inserting a
    /// field shifts every later offset. The two leading floats fill bytes 0–7, which puts d_time_ms
    /// 8-aligned at offset 8 and u64_status at 16 with no padding. Wherever a 2-byte field is
    /// followed by a 4-byte one, 2 padding bytes are inserted.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET
    {
        /// <summary>
        /// Velocity of the antenna measurement
        /// </summary>
        [Description("EgoSpeed|MeterPerSecond")]
        public float f_ego_speed;

        /// <summary>
        /// The unit, degrees per second, appears only in the Description text. The field itself is
        /// a plain float, and nothing here converts it.
        /// </summary>
        [Description("EgoYawrate|DegPerSecond")]
        public float f_ego_yawrate;

        /// <summary>
        /// Time of the measurement
        /// </summary>
        [Description("Time|MilliSecond")]
        public double d_time_ms;

        /// <summary>
        /// A 64-bit status word; this struct does not interpret its bits.
        /// </summary>
        [Description("Status")]
        public ulong u64_status;

        [Description("AZ Angle|Deg")]
        public float f_az_angle;

        [Description("EL Angle|Deg")]
        public float f_el_angle;

        [Description("EL Angle PM|Deg")]
        public float f_el_angle_PM;

        [Description("Range|Meter")]
        public float f_range;

        [Description("Speed|MeterPerSecond")]
        public float f_speed;

        /// <summary>
        /// This dB level and the linear f_level further down are separate fields. The same holds
        /// for the other linear/dB pairs in this record: the struct stores both values and derives
        /// neither from the other.
        /// </summary>
        [Description("Level|dB")]
        public float f_level_db;

        [Description("BinPos")]
        public float f_binpos;

        [Description("AbsBinPos")]
        public float f_abs_binpos;

        [Description("Sign2 TH DB|dB")]
        public float f_signalclutter_threshold_db;

        [Description("Sign2 TH")]
        public float f_signalclutter_threshold;

        [Description("PhiAz|Deg")]
        public float f_phi_angle_az;

        [Description("PhiEl|Deg")]
        public float f_phi_angle_el;

        [Description("PhiRV|Deg")]
        public float f_phi_RV;

        [Description("SigmaR0")]
        public float f_var_r0;

        [Description("SigmaV0")]
        public float f_var_v0;

        [Description("DistR")]
        public float f_distR;

        [Description("DistV")]
        public float f_distV;

        [Description("InvSnc")]
        public float f_inv_snc;

        [Description("Range0|Meter")]
        public float f_range0;

        [Description("Speed0|MeterPerSecond")]
        public float f_speed0;

        [Description("TestReind|Meter")]
        public float f_testreind;

        /// <summary>
        /// Index to second (matched) object (if available)
        /// </summary>
        [Description("MatchPartner")]
        public short i16_matchpartner;

        /// <summary>
        /// i16_matchpartner just above is a 2-byte short, so 2 padding bytes come before this float
        /// to keep it 4-byte aligned.
        /// </summary>
        [Description("MinDist")]
        public float f_minDist;

        [Description("Quality")]
        public float f_quality;

        [Description("BinDistance")]
        public float f_bin_distance;

        [Description("Level")]
        public float f_level;

        [Description("Clutter")]
        public float f_clutter;

        [Description("Threshold")]
        public float f_threshold;

        [Description("I Factor")]
        public float f_i_factor;

        [Description("K Factor")]
        public float f_k_factor;

        [Description("L Factor")]
        public float f_l_factor;

        /// <summary>
        /// A 2-byte value between floats, so sequential layout pads 2 bytes after it before
        /// f_sigma_phase.
        /// </summary>
        [Description("Del Type")]
        public ushort u16_deltype;

        [Description("Sigma Phase")]
        public float f_sigma_phase;

        [Description("Sigma Binpos")]
        public float f_sigma_binpos;

        [Description("Sigma Range|Meter")]
        public float f_sigma_range;

        [Description("Sigma Speed|MeterPerSecond")]
        public float f_sigma_speed;

        [Description("Sigma Azimut Winkel|Deg")]
        public float f_sigma_az_angle;

        [Description("Sigma Elevation Winkel|Deg")]
        public float f_sigma_el_angle;

        [Description("10 dB Ampl Peakwidth")]
        public float f_10db_peakwidth;

        [Description("Stabw Binpos Measuremen")]
        public float f_stabw_binposmeasure;

        /// <summary>
        /// Last scalar before the inline arrays that follow. Those arrays add fixed bulk regardless
        /// of content: 64 phase structs, 7 floats and 3 sequence records.
        /// </summary>
        [Description("Cluster Type")]
        public ushort u16_clustertype;

        /// <summary>
        /// Always 64 inline PC_PHI_STRUCT entries. The Description's last part refers to the
        /// antenna count, which PC_DET_EXT_TARGET_LIST_DATA carries as u16_nof_ant.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        [Description("PhiA|||Number of Antennas")]
        public PC_PHI_STRUCT[] as_ant;

        /// <summary>
        /// Always 7 floats. The Description refers to the DiffValues count, which
        /// PC_DET_EXT_TARGET_LIST_DATA carries as u16_nof_diff_values.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        [Description("DiffPhase|||Number of DiffValues")]
        public float[] af_diff_phase;

        /// <summary>
        /// Three entries, matching the three-sequence arrays used throughout these structs, such as
        /// as_ext_target_list_seq.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        [Description("Seq")]
        public PC_ADD_SIGPRO_SEQ_DATA[] as_addSigproSeqData;

        /// <summary>
        /// A 2-byte value followed by a 4-byte int, so 2 padding bytes separate it from
        /// i32_var_binpos.
        /// </summary>
        [Description("RCS|dB")]
        public short i16_rcs;

        /// <summary>
        /// The value is stored in units of (1/128 bin)², so dividing by 128² = 16384 gives bin².
        /// For example, 16384 is a variance of 1 bin², a standard deviation of 1 bin, and 4096 is
        /// 0.25 bin², a deviation of 0.5 bin.
        /// </summary>
        [Description("Binpos Varianz [(1/128 bin)^2]")]
        public int i32_var_binpos;

        /// <summary>
        /// Integer counterparts of f32_range_gate, f32_vfft_binpos and f32_rx_beam below; both
        /// forms are marshalled. These three ushorts take 6 bytes, so 2 padding bytes come before
        /// the next float.
        /// </summary>
        [Description("Range Gate|Bin")]
        public ushort u16_range_gate;

        [Description("V-FFT-Binpos|Bin")]
        public ushort u16_vfft_binpos;

        [Description("RX-Beam|Bin")]
        public ushort u16_rxBeam;

        [Description("Range Gate")]
        public float f32_range_gate;

        /// <summary>
        /// Corrected variants of the range gate sit next to the plain value. Each one is a separate
        /// field, and none is computed from another here.
        /// </summary>
        [Description("Range Gate V corr")]
        public float f32_range_gate_speed_corr;

        [Description("Range Gate BBF corr")]
        public float f32_rangeGateBbFilterCorr;

        [Description("V-FFT-Binpos")]
        public float f32_vfft_binpos;

        [Description("V-FFT-Binpos unamb")]
        public float f32_vfftBinposUnamb;

        [Description("RX-Beam")]
        public float f32_rx_beam;

        [Description("Range uncorr|Meter")]
        public float f32_base_range_uncorr;

        [Description("Range corr|Meter")]
        public float f32_base_range_speed_corr;

        [Description("AB-DiffPhase-Error|Deg")]
        public float f32_dphase_error;

        [Description("AB-DiffFreq-Error|Hz")]
        public float f32_dfreq_error;

        [Description("AB-DiffTime-Error|MilliSecond")]
        public float f32_dtime_error;

        [Description("K Factor Error")]
        public float f32_k_factor_error;

        [Description("Amb_Quality")]
        public int i32_amb_quality;

        /// <summary>
        /// A 2-byte method code followed by a float, so 2 padding bytes follow it.
        /// </summary>
        [Description("AzimuthCalcMethod")]
        public ushort u16_az_angle_calc_method;
        
        [Description("AB-Ramp-DiffPhase Variance|DiffPhaseVariance")]
        public float f32_ab_ramp_var_diff_phase;

        [Description("AntDiffPhase Mean|Deg")]
        public float f32_ant_diff_phase_mean;

        [Description("StdDev AntDiffPhase|Deg")]
        public float f32_sigma_delta_phi;

        [Description("StdDev AntDiffPhaseMeas|Deg")]
        public float f32_sigma_delta_phi_meas;

        [Description("Angle StdDev MP|Deg")]
        public float f32_sigma_angle_monopulse;

        [Description("StdDev RFFT-Bin|Bin")]
        public float f32_sigmaRfftBinpos;

        [Description("StdDev VFFT-Bin|Bin")]
        public float f32_sigmaVfftBinpos;

        [Description("SNR|dB")]
        public float f32_snr_db;

        [Description("Noise|dB")]
        public float f32_noise_db;

        [Description("Threshold|dB")]
        public float f32_threshold_db;

        [Description("Clutter|dB")]
        public float f32_clutter_db;

        [Description("VFFTu Abs")]
        public float f32_vfftRxAntUncorrAvgAmp;

        [Description("VFFTc Abs")]
        public float f32_vfftRxAntCorrAvgAmp;

        [Description("VFFTDS Abs")]
        public float f32_vfftdsAmp;

        [Description("DBF Abs")]
        public float f32_dbfAmp;

        [Description("VFFTu SNR")]
        public float f32_vfftRxAntUncorrAvgSnr;

        [Description("VFFTc SNR")]
        public float f32_vfftRxAntCorrAvgSnr;

        [Description("VFFTDS SNR")]
        public float f32_vfftdsSnr;

        [Description("DBF SNR")]
        public float f32_dbfSnr;

        [Description("VFFTDS STR")]
        public float f32_vfftdsStr;

        [Description("DBF STR")]
        public float f32_dbfStr;

        /// <summary>
        /// dB versions of the ten linear amplitude, SNR and STR values above, in the same order.
        /// </summary>
        [Description("VFFTu Abs|dB")]
        public float f32_vfftRxAntUncorrAvgAmpDb;

        [Description("VFFTc Abs|dB")]
        public float f32_vfftRxAntCorrAvgAmpDb;

        [Description("VFFTDS Abs|dB")]
        public float f32_vfftdsAmpDb;

        [Description("DBF Abs|dB")]
        public float f32_dbfAmpDb;

        [Description("VFFTu SNR|dB")]
        public float f32_vfftRxAntUncorrAvgSnrDb;

        [Description("VFFTc SNR|dB")]
        public float f32_vfftRxAntCorrAvgSnrDb;

        [Description("VFFTDS SNR|dB")]
        public float f32_vfftdsSnrDb;

        [Description("DBF SNR|dB")]
        public float f32_dbfSnrDb;

        [Description("VFFTDS STR|dB")]
        public float f32_vfftdsStrDb;

        [Description("DBF STR|dB")]
        public float f32_dbfStrDb;

        /// <summary>
        /// RFFT-Clutter
        /// </summary>
        [Description("RFFT-Clutter")]
        public float f32_clutter_rfft;

        /// <summary>
        /// VFFT-Clutter
        /// </summary>
        [Description("VFFT-Clutter")]
        public float f32_clutter_vfft;

        /// <summary>
        /// RFFT-Clutter in dB
        /// </summary>
        [Description("RFFT-Clutter|dB")]
        public float f32_clutter_rfft_db;

        /// <summary>
        /// VFFT-Clutter in dB
        /// </summary>
        [Description("VFFT-Clutter|dB")]
        public float f32_clutter_vfft_db;
        /// <summary>
        /// Signal-to-Clutter Ratio
        /// </summary>
        [Description("SCR|dB")]
        public float f32_scr_db;

        /// <summary>
        /// Signal-to-Clutter Ratio based on FFT clutter estimation
        /// </summary>
        [Description("RFFT-SCR|dB")]
        public float f32_scr_rfft_db;

        /// <summary>
        /// Signal-to-Clutter Ratio based on FFT clutter estimation in dB
        /// </summary>
        [Description("VFFT-SCR|dB")]
        public float f32_scr_vfft_db;

        /// <summary>
        /// Number of range gate conf
        /// </summary>
        [Description("ClassFeat Range-Gate-No")]
        public ushort u16_class_feat_rangegate_nof_bins_magnitude_over_threshold;

        /// <summary>
        /// Number of FFT bin conf
        /// </summary>
        [Description("ClassFeat V-FFT-Bin-No")]
        public ushort u16_class_feat_vfft_nof_bins_magnitude_over_threshold;

        /// <summary>
        /// Max FFT bin distance below threshold conf
        /// </summary>
        [Description("ClassFeat V-FFT-Bin-Dist")]
        public ushort u16_class_feat_vfft_max_bin_dist_magnitude_over_threshold;

        /// <summary>
        /// Number of FFT contiguous clusters osver threshold conf
        /// </summary>
        [Description("ClassFeat V-FFT-Bin-Clusters")]
        public ushort u16_class_feat_vfft_nof_clusters_magnitude_over_threshold;

        /// <summary>
        /// V-FFT magnitude peak width in number of bins
        /// </summary>
        [Description("ClassFeat V-FFT-Peak-Width")]
        public float f32_class_feat_vfft_peak_width;

        /// <summary>
        /// R-FFT magnitude peak width in number of bins
        /// </summary>
        [Description("ClassFeat R-FFT-Peak-Width")]
        public float f32_class_feat_rfft_peak_width;

        /// <summary>
        /// magnitude ratio between base peak and max. side peak
        /// </summary>
        [Description("ClassFeat Micro-Doppler-Magnitude-Ratio")]
        public float f32_class_feat_mdmr;

        /// <summary>
        /// magnitude ratio between total energy and max. side peak
        /// </summary>
        [Description("ClassFeat Extended-Micro-Doppler-Magnitude-Ratio")]
        public float f32_class_feat_mdmr_ext;

        /// <summary>
        /// width of micro-doppler peak / distance over main peak
        /// </summary>
        [Description("ClassFeat Micro-Doppler-Width")]
        public ushort u16_class_feat_md_width;

        /// <summary>
        /// object matching feature for 2D Matching
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        [Description("ClassFeat 2D Matching Merkmal")]
        public float[] af32_class_feat_matching_2d;

        /// <summary>
        /// Peak Type
        /// </summary>
        [Description("Peak Type")]
        public ushort u16_peak_type;

        /// <summary>
        /// AB-Ramp-DiffPhase Mean|Deg
        /// </summary>
        [Description("AB-Ramp-DiffPhase Mean|Deg")]
        public float f32_ab_ramp_mean_diff_phase;

        /// <summary>
        /// Multireflections-Status
        /// </summary>
        [Description("Multireflections-Status")]
        public ushort u16_multireflections_status;

        /// <summary>
        /// Always 400 floats. PC_DET_EXT_TARGET_LIST_DATA.u16_nof_rdm_peak_surr_elems documents how
        /// many additional elements (4, 0 or 20 by mode) are present. All 400 slots are marshalled
        /// either way.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 400)]
        [Description("RDM-Peak-Surrounding")]
        public float[] af32_rdm_peak_surr_complex_data;

        /// <summary>
        /// Array AZ angle Phase Monopulse|Deg cluster
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        [Description("AZ Angle Phase Monopulse|Deg")]
        public float[] af32_az_angle_PM;

        /// <summary>
        /// Array on Az Angle Digital Beam Forming, RxBeamforming
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        [Description("AZ Angle Digital Beam Forming|Deg")]
        public float[] af32_az_angle_DBF;

        /// <summary>
        /// Array on Az Angle ANGLE-FFT
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        [Description("AZ Angle Angle-FFT|Deg")]
        public float[] af32_az_angle_AFFT;

        /// <summary>
        /// Array on Az Angle Unitary-Esprit
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        [Description("AZ Angle Unitary Esprit|Deg")]
        public float[] af32_az_angle_UE;

        /// <summary>
        /// Array on Az Angle Unitary-Esprit pass 2
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        [Description("AZ Angle Unitary Esprit Pass 2|Deg")]
        public float[] af32_az_angle_UE_pass2;

        /// <summary>
        /// result class of angle estimationg
        /// </summary>
        [Description("AZ Angle Result Class")]
        public ushort u16_az_angle_resultClass;

        /// <summary>
        /// The last field: a nested PC_PTU_DATA whose own layout sets the tail of this record. Any
        /// change to that struct changes the size of every target and of every 800-entry list.
        /// </summary>
        [Description("PtuData")]
        public PC_PTU_DATA s_ptuData;
    }
}
