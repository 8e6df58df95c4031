using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace SmartFrame.Modules.DataPro.UMRR
{

    /// <summary>
    /// Per-track high-pass filter record. Fields are marshaled in declaration order, so reordering,
    /// adding or removing a field shifts every later offset that the native side reads.
    /// </summary>
    public struct PC_TR_DEC_CA
    {
        public PC_TR_FILTER_STATEVECTOR_CA_RPV pc_dec_statevector_ca; //state vector, that is stored in LowPass
        /// <summary>
        /// Marshaled as exactly 16 floats. The managed array must be allocated with 16 elements
        /// before the struct is passed across, because marshaling uses the fixed size and not the
        /// array's own length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] af_p; // update threshold
        public float f_psi;    // scaling of measurement error depending on ERV (0.25 for CA filter)
        /// <summary>
        /// Three handles are always marshaled, whatever number are actually in use.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public ushort[] au16_filter_handle; //with LowPass still starts at 0
        public ushort u16_idx_ptr_array; //is used as index in the same direction like au16_filter_array
        public ushort u16_nof_successors;//measurement selection for HighPass
        public short i16_state;
        public ushort u16_index;
        /// <summary>
        /// The three-element arrays from here down are each copied as exactly three values; keep
        /// them the same length as au16_filter_handle.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] af_C;  //norm vector of scaling factor Hj_t kinematic matrix
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] af_mue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] af_likelihood;//innovation statistics
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public ushort[] au16_successors;
    }
    
    /// <summary>
    /// Constant-acceleration filter. The covariance a_P holds 16 floats, which is 4 × 4 for the
    /// four-float CA state vector (x, y, v, a).
    /// </summary>
    public struct PC_TR_FILTER_ACCELERATION_RPV
    {
        /// <summary>
        /// 17 state-vector slots next to 16 measurement slots. Both counts are fixed by SizeConst
        /// and must match the native arrays exactly.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public PC_TR_FILTER_STATEVECTOR_CA_RPV[] pc_statevector_ca_rpv;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_TR_MEASUREMENT_VECTOR[] pc_z_ca_rpv;
        /// <summary>
        /// Flat 4 × 4 covariance: 16 = 4 state floats squared. If the state vector gains or loses a
        /// float, this size must change with it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] a_P;

        public float f_speed;
        public float f_hx;
        public float f_hy;
        public float f_psi;
        public short i16_state;
        public ushort u16_index;
    }
    
    /// <summary>
    /// Constant-turn-rate filter. Its state has five floats (x, y, v, phi, dphi), so the covariance
    /// holds 5 × 5 = 25 floats.
    /// </summary>
    public struct PC_TR_FILTER_CONSTANT_TURNRATE_RPV
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public PC_TR_FILTER_STATEVECTOR_CT_RPV[] pc_statevector_ct_rpv;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_TR_MEASUREMENT_VECTOR[] pc_z_ct_rpv;
        /// <summary>
        /// 25 = 5 × 5, matching PC_TR_FILTER_STATEVECTOR_CT_RPV.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public float[] a_P;

        public float f_hx;
        public float f_hy;
        public short i16_state;
        public ushort u16_index;
    }
        
    /// <summary>
    /// Constant-velocity filter, with a four-float state (x, y, vx, vy) and a 16-float (4 × 4)
    /// covariance.
    /// </summary>
    public struct PC_TR_FILTER_CV_RPV
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public PC_TR_FILTER_STATEVECTOR_CV_RPV[] pc_statevector_cv_rpv;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_TR_MEASUREMENT_VECTOR[] pc_z_cv_rpv;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] a_P;

        public float f_speed;
        public float f_hx;
        public float f_hy;
        public short i16_state;
        public ushort u16_index;
        /// <summary>
        /// Appended after u16_index, so it sits at the end of this record. The other filter records
        /// have no such field and are not interchangeable with this one.
        /// </summary>
        public float f_likelihood;
    }
    

    /// <summary>
    /// Four-float state, so every array of these adds 16 bytes per element to the marshaled size.
    /// </summary>
    public struct PC_TR_FILTER_STATEVECTOR_CA_RPV
    {
        public float f_x;
        public float f_y;
        public float f_v;
        public float f_a;
    }

    /// <summary>
    /// Five-float state used by both the CT filter and the IMM mixing record.
    /// </summary>
    public struct PC_TR_FILTER_STATEVECTOR_CT_RPV
    {/// state vector
        public float f_x;
        public float f_y;
        public float f_v;
        public float f_phi;
        public float f_dphi;
    }
    public struct PC_TR_FILTER_STATEVECTOR_CV_RPV
    {
        public float f_x;
        public float f_y;
        public float f_vx;
        public float f_vy;
    }
    /// <summary>
    /// Two-float stationary state; its covariance in PC_TR_FILTER_STATIONARY_RP is 2 × 2 = 4
    /// floats.
    /// </summary>
    public struct PC_TR_FILTER_STATEVECTOR_STAT_RP
    {
        public float f_x;
        public float f_y;
    }
    public struct PC_TR_FILTER_STATEVECTOR_STAT_Y
    {
        public float f_y;
    }

    /// <summary>
    /// Stationary position filter. a_P has SizeConst 4, which is 2 × 2 for the two-float state.
    /// </summary>
    public struct PC_TR_FILTER_STATIONARY_RP
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public PC_TR_FILTER_STATEVECTOR_STAT_RP[] pc_statevector_stat_rp; ///< state vector of filter
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_TR_MEASUREMENT_VECTOR[] pc_z_stat_rp;///< measurement
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] a_P;

        public short i16_state;
        public ushort u16_index;
    }

    /// <summary>
    /// Filter over a single y coordinate. Its a_p array is still marshaled as 16 floats,
    /// independent of the one-float state.
    /// </summary>
    public struct PC_TR_FILTER_STAT_Y
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public PC_TR_FILTER_STATEVECTOR_STAT_Y[] s_pc_statevector_stat_y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_TR_MEASUREMENT_VECTOR[] s_pc_z_stat_y;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] a_p;

        public float f_dist;
        public float f_hx;
        public float f_hy;
        public short i16_state;
        public ushort u16_index;
    }

    /// <summary>
    /// IMM record mixing CV and CT. It reuses the five-float CT state, hence the 25-float
    /// covariance and one mixing weight per model in mue.
    /// </summary>
    public struct PC_TR_IMM_CV_CO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public PC_TR_FILTER_STATEVECTOR_CT_RPV[] pc_mix_statevector_cv_co;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_TR_MEASUREMENT_VECTOR[] pc_z_cv_co;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public float[] a_P;

        public float f_hx;
        public float f_hy;
        public short i16_state;
        public ushort u16_index;
        /// <summary>
        /// One weight per model in the interaction, so the length is 2.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] mue;
    }

    /// <summary>
    /// One measurement: range, angle and speed as three floats, 12 bytes per element in the 16-slot
    /// arrays above.
    /// </summary>
    public struct PC_TR_MEASUREMENT_VECTOR
    {
        /// state vector of filter
        /// measurement vector
        public float f_range;
        public float f_angle;
        public float f_speed;
    }

    /// <summary>
    /// Full tracked-object record. It embeds every filter record by value, so a change to any
    /// filter struct changes this struct's size and every later offset.
    /// </summary>
    public struct PC_TR_OBJECT
    {
        public float f_ego_speed;
        public float f_ego_yawrate;
        /// <summary>
        /// Two floats precede this double, so it starts on an 8-byte boundary; inserting a single
        /// 4-byte field before it would add padding under sequential layout.
        /// </summary>
        [Description("Time [ms]")]
        public double d_time_ms;

        /// Object data
        public float f_x;
        public float f_y;
        public float f_z;
        public float f_v_abs;
        public float f_vx;
        public float f_vy;
        public float f_vz;
        public float f_vx_rel;
        public float f_vy_rel;
        public float f_accx;
        public float f_accy;
        public float f_acc_v;
        public float f_acc_a;
        public float f_r;
        public float f_phi;
        public float f_vrad;
        public ushort u16_state;			//eODWarnLevel:2
        //similar to PC_TR_TARGET::i16_tracker_channel
        //0... DS, 1...SRR, 2...MRR
        public short i16_tracker_channel;
        public ushort u16_track_type;		
        public ushort u16_track_handle;
        /// <summary>
        /// An enum with the default int base type, so it occupies four bytes here and not two.
        /// </summary>
        public PC_TR_TRACK_STATE e_track_state;
        public float f_size;
        public float f_length;
        public float f_width;
        public float f_height;
        public float f_range;
        public float f_life_time;
        /// <summary>
        /// Both 80-element histories are marshaled in full every time; their length differs from
        /// the 88-element histogram in PC_TR_TARGET.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public ushort[] au16_target_histogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public float[] af_rcs_filtered_hist;
        public ushort u16_dont_predict;
        public ushort u16_nof_associations;
        public ushort u16_nof_updates;	//1,2,3.. number of updates
        //is a counter of overlaying targets [not used in MRR]
        public uint u32_hitmem;	//1,2,4,8.. pointer to position in memory
        public float f_quality;
        public float f_score;
        #region M2OD Usage
        /// <summary>
        /// The arrays sized 16 in this record are all marshaled as exactly 16 elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] af_score_sens;
        #endregion
        public float f32_filtered_score;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public ushort[] au16_nof_matches;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] af_pd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] af_rcs;
        public ushort u16_age;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public ushort[] au16_SensorFlags;
        //##### new parameters #####
        public short i16_lane_index;				//lane_index: -2 none 2, 1, 0, -1, -2 right to left; -3=uncertain
        public float f_lane_filter;					//value of discriminant functional  0...1 measure for certainty about hypothesis
        public float f_x_output;
        public float f_y_output;

        public uint u32_action;                         //0: force; 1: release action
        public ushort u16_comb_type;
        public float f_traffic_density;
        public ushort u16_class;

        //LowPass State Vector (x, y, v, phi, dphi)
        public PC_TR_FILTER_CV_RPV as_filter_cv_rpv; //CV model
        public PC_TR_FILTER_CONSTANT_TURNRATE_RPV as_filter_ct_rpv; //CT model
        public PC_TR_FILTER_STATIONARY_RP as_filter_stat_rp; //stationary model
        public PC_TR_FILTER_STAT_Y s_filter_stat_y; //stationary model
        public PC_TR_FILTER_ACCELERATION_RPV as_filter_ca_rpv; //CA model
        public PC_TR_IMM_CV_CO as_imm_cv_co; //interaction between CV and CT models
        public PC_TR_DEC_CA as_dec_ca; //HighPass (with state vector (x,y,v,a))

        public float f_var_R_maFil;
        public float f_var_P_maFil;
        public float f_var_V_maFil;

        public short i16_start_from_hold;
        public short i16_allowed_to_hold;
        public short i16_hold_state;

        public float f_heading;
        public float f_cosphi;

        public float f_max_speed;

        //##### simulated ultrasonic #####
        public float f_dmileage_achse;
        public float f_dmileage_quer;
        public float f_dmileage_achse_filtered;
        public float f_dmileage_quer_filtered;
        public float f_mileage_achse; //mileage of last update at the three ultrasonic modules (absolute value)
        public float f_mileage_quer;  //sum of sources that confirm existence
        public float f_heading_averaged;
        public ushort u16_fix_edge;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] af32_update_inno_achse;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] af32_update_inno_quer;
        public ushort u16_bitcoded_counted_mlines;
        public float f32_max_estimated_height;	//can be set to 0 if is part of siblings (max val. used for siblings)
        public ushort u16_probably_a_high_vehicle;
        public ushort u16_spline_number;
        public ushort u16_siblings_idx;
        public ushort u16_siblings_handle;
        public ushort u16_nof_length_targets;
        public ushort u16_is_part_of_siblings;
        public ushort u16_track_is_leaving_beam;
        public ushort u16_track_position_reverted; //only used for prediction for ALA store or drop
        public ushort u16_kalmanupdate_suppressed; //can be set to 1 in the case la update should not be considered because insufficient association points exist and position was synthesised at extrapolated location
        public float f_LSQ_speed;
        public float f_LSQ_heading;
        #region M2OD Usage
        public ushort u16_warnmode;
        public ushort u16_warning_left;
        public ushort u16_warning_right;
        public ushort u16_pcr_warning;

        //Time to collision (TTC)
        public float f_ttc_left;
        public float f_ttc_right;

        //number of targets associated to a track; used for SRR Virtual Barrier (SRR VB)
        public uint u32_nof_ass_targets;

        //used for virtual barrier
        public float f32_min_mirror_tracks_dist;
        public float f_dist_quer;       // y_target - y_track
        public float f_dist_achse;      // x_target - x_track

        //used for environmental classification
        public ushort u16_is_drone;

        //used for virtual VelocityMap
        public short i16_trk_behavior;

        //used for classification
        public float f_cl_pos_est_x;
        public float f_cl_pos_est_y;
        public float f_cl_pos_var_est;
        public float f_cl_head_var_est;
        public float f_cl_bbox_x;
        public float f_cl_bbox_y;
        public float f_cl_bbox_heading_x;
        public float f_cl_bbox_heading_y;
        public float f_cl_bbox_widthdiv2;
        public float f_cl_bbox_lengthdiv2;
        public float f_cl_qual_dist_sup_targets;
        public float f_cl_qual_ratio_sup_targets;
        public ushort u16_cl_nof_targets;
        public ushort u16_cl_cand_idx;
        public short i16_class_rforest;
        public short i16_class_gd;
        public short i16_class_gd_filtered;
        /// <summary>
        /// Six probabilities, marshaled as exactly six floats.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public float[] af_behavior_probs;
        public short i16_vru_idx;                   // suspected_vru_idx_ref
        public ushort u16_is_vru_flag;

        public float f32_assolimit_final_range_high;
        public float f32_assolimit_final_range_low;
        public float f32_assolimit_final_speed_high;
        public float f32_assolimit_final_speed_low;
        public float f32_assolimit_final_az_angle_high;
        public float f32_assolimit_final_az_angle_low;
        public float f32_assolimit_const_range_high;
        public float f32_assolimit_const_range_low;
        public float f32_assolimit_const_speed_high;
        public float f32_assolimit_const_speed_low;
        public float f32_assolimit_const_az_angle_high;
        public float f32_assolimit_const_az_angle_low;
        public float f32_assolimit_pred_range_high;
        public float f32_assolimit_pred_range_low;
        public float f32_assolimit_pred_speed_high;
        public float f32_assolimit_pred_speed_low;
        public float f32_assolimit_pred_az_angle_high;
        public float f32_assolimit_pred_az_angle_low;
        public float f32_r_acceleration;
        	
        //Track classes of the neural net
        //Defenition see umrrdefines.h -> PC_FUNC_CLASS
        //##### v_diff_feature #####
        public float f32_az_speed;
        public float f32_v_diff_feature_v_abs_diff;
        public float f32_v_diff_feature_mean;
        public float f32_v_diff_feature_stddev;
        public float f32_v_diff_feature_balance;
        public float f32_v_diff_feature_decision_value;
        #endregion
    }

    /// <summary>
    /// Holds at most 126 objects. u16_nof_objects says how many are valid, while all 126 slots are
    /// always marshaled.
    /// </summary>
    public struct PC_TR_OBJECT_LIST
    {
        public ushort u16_nof_objects;
        /// <summary>
        /// Every slot is a full PC_TR_OBJECT with its own embedded filters, so this list is large.
        /// The managed array needs 126 entries, and each entry needs its own fixed arrays
        /// allocated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public PC_TR_OBJECT[] as_obj;
    }


    /// <summary>
    /// One detection handed to the tracker. The Description text uses "name|unit" with optional
    /// notes after further separators.
    /// </summary>
    public struct PC_TR_TARGET
    {
        //rtarget_idx
        public ushort u16_sensor;
        public ushort u16_tgt_idx;
        public ushort u16_mode;
        public ushort u16_sub_mode;
        public float f_ego_speed;
        public float f_ego_yawrate;
        /// <summary>
        /// Four ushorts and two floats come first, 16 bytes in all, so this double is already
        /// 8-byte aligned.
        /// </summary>
        [Description("Time [ms]")]
        public double d_time_ms;
        [Description("associated?")]
        public short i16_associated;
        [Description("Range|Meter")]
        public float f_range;
        [Description("AZ Angle TKS|Deg")]
        public float f_az_angle_tks_deg;
        [Description("AZ Angle|Deg")]
        public float f_az_angle;
        [Description("original AZ Angle|Deg")]
        public float f_az_angle_org;
        [Description("EL Angle|Deg")]
        public float f_el_angle;
        [Description("Speed|MeterPerSecond")]
        public float f_speed;
        [Description("abs Level|dB")]
        public float f_abs_level;
        [Description("SC/ST/SN Level|dB")]
        public float f_level;
        [Description("X Pos|Meter")]
        public float f_pos_x;
        [Description("Y Pos|Meter")]
        public float f_pos_y;
        [Description("Z Pos|Meter")]
        public float f_pos_z;
        [Description("sin Az Angle")]
        public float f_sin_az_angle;
        [Description("cos Az Angle")]
        public float f_cos_az_angle;
        public float f_var_range;
        public float f_var_angle;
        public float f_var_speed;
        public float f_sigma_range;
        public float f_sigma_angle;
        public float f_sigma_speed;
        [Description("Status")]
        public ushort u16_status;
        public ushort u16_type;
        public ushort u16_rfmr_multireflections_status;
        [Description("Tracker Channel")]
        public short i16_tracker_channel;
        public float f_sigma_phase;
        public float f_binpos;
        public ushort u16_raw_target_idx; //global RTarget idx
        public ushort u16_rtarget_type;
        [Description("RCS|SquareMeter")]
        public float f_rcs;
        public float f_false_alarm_probability;
        public float f_prob_rim_reflection;
        public float f_prob_start_held_track;
        public ushort u16_track_handle;
        public ushort u16_track_handle2;
        public ushort u16_track_type;
        public ushort u16_ass_rank;
        public ushort u16_track_state;
        public ushort u16_peak_width;
        public ushort u16_peak_power;
        public float f_var_R_ma;
        public float f_var_P_ma;
        public float f_var_V_ma;
        public ushort u16_exclusion_flags;

        public float f_range_dist_sigma;		//distance in range to zi|hj_ true combined with variance of the object
        public float f_angle_dist_sigma;		//							:
        public float f_speed_dist_sigma;		//							:

        public float f_cycle_time;

        /// <summary>
        /// Seven class probabilities; af_class_prob_filt and af_class_prob_first below use the same
        /// count and must stay in step with it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public float[] af_class_prob;
        public short i16_class;
        public ushort u16_age;
        /// <summary>
        /// Despite the af_ prefix this is a single float, not an array.
        /// </summary>
        public float af_class_prob_rfmr;

        /// <summary>
        /// 88 entries here against 80 in PC_TR_OBJECT; the two histograms do not have the same
        /// length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 88)]
        public ushort[] au16_target_histogram;

        //target length in meter
        public float f_length;

        //only reset by the tracker! target histogram is only updated after motion compensation
        public ushort u16_histogram_updated;

        //#additional parameter#
        //Flag to bitcode, if the targets belongs to that lane
        public ushort u16_bitcoded_counted_lanes;

        //Flag to bitcode, if the targets belongs to that classes
        public ushort u16_bitcoded_counted_classes;

        //Flags to bitcode, if the targets is assigned to a moving line
        //-> movLine_span default length is 20meter
        public ushort u16_bitcoded_counted_mlines;

        public ushort u16_is_stationary;  //1 for models covering stationary targets (middle and high speed detections)
        public float f32_quality;    //TD quality (0...1)
        public float f32_score;      //TD score
        public ushort u16_is_truck_reflection;
        public ushort u16_is_in_shadow;
        public ushort u16_unknown_state;

        public float f32_max_p_diff;
        public ushort u16_combination_track_idx;

        public float f_rangegate_nof_bins_magnitude_over_threshold;
        public float f_vfft_nof_bins_magnitude_over_threshold;
        public float f_vfft_max_bin_dist_magnitude_over_threshold;
        public float f_vfft_nof_clusters_magnitude_over_threshold;

        public float f32_class_feat_vfft_peak_width;
        public float f32_class_feat_rfft_peak_width;
        public float f32_class_feat_mdmr;

        public float f32_class_feat_mdmr_ext;

        public float f32_class_feat_md_width;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public float[] af32_class_feat_matching_2d;

        public float f32_strong_rcs;

        public float f_abs_speed_in_spline_direction;

        public ushort u16_target_spline; //assigned spline index

        public ushort u16_spray_presence;

        public ushort u16_rim_ref_presence;

        public float f32_expected_z;

        public ushort u16_in_safety_gate; //inside the safety area (rivalidation Gate) Gates are used for LaneAssignment

        /// <summary>
        /// Sixteen 32-bit words, giving 512 bits.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public uint[] au32_bits_tracks_in_asso_box;

        public ushort u16_bsd_tgt;
        /// <summary>
        /// A 4-byte value placed after a ushort, so sequential layout inserts padding before it.
        /// </summary>
        public uint u32_track_id;

        //classification results
        public ushort u16_ground_ref;
        //Defenition see uumrrdefines.h -|> cPC_FUNC_CLASS....
        public short i16_class_RF;
        public ushort u16_big_obj_idx;
        public ushort u16_is_environmental_reflection;

        public float f_dist_quer;       // y_target - y_track
        public float f_dist_achse;      // x_target - x_track

        public float f32_th_width;
        public float f32_th_max;
        public float f32_th_kurt;
        public float f32_th_sigmaw;

        public float f32_th_moment1;
        public float f32_th_moment2;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public float[] af_class_prob_filt;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public float[] af_class_prob_first;
        public short i16_class_filt;
        public short i16_class_first;

        public float f_trk_cos_phi;
        public float f_trk_speed;
        public float f_trk_heading;
        public ushort u16_facing_bin;

        public short i16_vru_idx; //suspected_vru_idx
    }

    /// <summary>
    /// Sensor pose followed by up to 500 detections. u16_noftargets gives the number that are
    /// valid, while all 500 slots are marshaled.
    /// </summary>
    public struct PC_TR_TARGETBUFFER
    {
        [Description("SensorPosition X")]
        public float f_sensor_pos_x;
        [Description("SensorPosition Y")]
        public float f_sensor_pos_y;
        [Description("SensorPosition Z")]
        public float f_sensor_pos_z;
        /// <summary>
        /// The orientation angles are stated in degrees by their Description.
        /// </summary>
        [Description("SensorPosition OrientationOffsetXY|Deg||Yaw - Azimutwinkel)")]
        public float f_xy_orientation_angle_deg;
        [Description("SensorPosition OrientationOffsetXZ|Deg||Pitch - Elevationswinkel")]
        public float f_xz_orientation_angle_deg;
        [Description("SensorPosition OrientationOffsetYZ|Deg||Roll - (RAD(0.f)==nicht OUV, RAD(180.f)==OUV)")]
        public float f_yz_orientation_angle_deg;

        public ushort u16_noftargets;
        /// <summary>
        /// Each element carries several fixed arrays of its own, which must be allocated at their
        /// declared sizes before the buffer is marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500)]
        public PC_TR_TARGET[] as_tgt;
    }



    /// <summary>
    /// Per-cycle tracker statistics. The two 16-element arrays give one entry per target pool.
    /// </summary>
    public struct PC_TR_TRACK_GEN_CYCLE_OUTPUT
    {
        // Free space in target pools
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public ushort[] u16_nof_free_target_space;
        public ushort u16_nof_free_comb;
        public ushort u16_nof_free_track_channel;

        // Number of targets in target pools
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public ushort[] u16_nof_target;

        // Max number of targets in the association list
        public ushort u16_nof_max_targets_in_association_list;

        // Number of vehicle tracks
        public ushort u16_nof_vehicle_tracks;

        // Number of point tracks
        public ushort u16_nof_point_tracks;

        // Number of guardrail tracks
        public ushort u16_nof_guardrail_tracks;

        // Cycle time
        public float f_tcycle;

        // Cycle
        public uint u32_cycle;

        // Number of clusters
        public ushort u16_nof_cluster;
    }
    /// <summary>
    /// Stored as an int. A value read from native memory outside 0 to 3 still converts to this enum
    /// without error, since C# enums do not check their range.
    /// </summary>
    public enum PC_TR_TRACK_STATE
    {
        PC_TR_TRACK_STATE_DELETED = 0,
        PC_TR_TRACK_STATE_TENTATIVE = 1,
        PC_TR_TRACK_STATE_SUSPENDED = 2,
        PC_TR_TRACK_STATE_CONFIRMED = 3
    }
    /// <summary>
    /// Sensor and waveform parameters. The unit and formula notes on each field describe how the
    /// value is derived; the struct itself computes nothing.
    /// </summary>
    public struct PC_UMRR
    {
        public ushort u16_sensorMode;  // type of the measured waveform
        public ushort u16_waveform;    // PC_UMRR_WAVEFORM_NB
        public float f_Pos_x;           // position of the sensor in relation to the reference point
        public float f_Pos_y;           // position of the sensor in relation to the reference point
        public float f_Pos_orientation; //horizontal orientation angle of the sensor
        public float f_Pos_elevation;   //vertical orientation angle of the sensor
        public float f_Pos_z;

        /// <summary>
        /// Two main-lobe and four side-lobe field-of-view values, fixed regardless of
        /// s32FOV_nof_sidelobes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] //PC_ARS_MAX_OBJECTS_MAIN_LOBE
        public float[] af_FOV_mainlobe;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] //PC_ARS_MAX_OBJECTS_SIDE_LOBES
        public float[] af_FOV_sidelobe;

        public int s32FOV_nof_sidelobes;           //number of sidelobes available in FOV (here: 2)

        public float f_cycle_time;
        public float f_samplingRate;	// [Hz]         sampling-rate 
        public float f_lamda;		    // [m]          wave-length
        public float f_firstPhaseInterval;	// [m]
        public float f_phaseFactor;	// [rad/(m/s)]  phase factor

        // parameters for potato model
        public float f_noiseFreqVelocity_cl;	// [(m/s)^2]    noise of close velocity - 1/s_n_ r1st
        public float f_antennaConst;	// [m^2/rad)^2  constant of antenna gain
        public float f_deltaR_factor; // = fNoiseDeltaR_Const * fAntennaConst
        public float f_deltaV_factor; // = fNoiseDeltaV_Const * pow(GetPotatoValue()/fAntennaConst, 3.f/2.f);
        public float f_deltaV_konst;	// [m/s]
        public float f_noiseLevel_dB;	// [dB]

        public float f_noiseFreqRange_uncl;                    // [m^2] noise of uncritical frequency range - 1/ SQRT (s_n_r2nd)
        public float f_noisePhaseRange_uncl;                   // [m^2] noise of phase -1/( 4* Pi* SQRT(s_n_r1st))
        public float f_noiseFreqVelocity;                      // [(m/s)^2] noise of critical velocity
        public float f_sigmaDeltaR2;                           // [m^2]
        public float f_sigmaDeltaV;
        public float f_noiseFreqRange_cl;                      // [m^2] noise of close frequence
        /// <summary>
        /// Worked example: with a cycle time of 0.05 s this is 1/(4·π·0.05) ≈ 1.59.
        /// </summary>
        public float f_invSpeedCalc;                           // 1/(4*Pi*CYCLE_TIME)
        /// <summary>
        /// Worked example: a wavelength of 0.0125 m and a cycle time of 0.05 s give 0.0125 / 0.1 =
        /// 0.125 m/s.
        /// </summary>
        public float f_deltaV_hub;                             // [m/s]  ; = WAVE_LENGTH / (2.0 * CYCLE_TIME);
        public float f_sensor_speed_x;
        public float f_sensor_speed_y;
        public float f_sensor_pos_x;
        public float f_sensor_pos_y;
        public float f_avgDeltaAngle;	// [rad]
        public float f_sigmaDeltaAngle;
        public float f_az_angle_alignment; // Winkeldeviation durch Befestigung am Fahrzeug [deg]
        public float f_speedFactor; // return f_speedFactor = 1.f - pow(( ((GetFOVMain()) / 2.f) / DataPlatform_Rad2Deg(s_atan_lut_speedFactor.AtanD(s_maxSpeed_kmh/3.6 / 81.f*f_lamda)) ), 2);
    }
    /// <summary>
    /// Vehicle bus signals. The units come from each Description; yaw rate is in degrees per second
    /// here but in radians per second in PC_VEHICLE_MODEL_DATA.
    /// </summary>
    public struct PC_VEHICLE_DATA
    {
        // Vehicle-Statusflags
        [Description("Vehicle-Statusflags|NoUnit")]
        public ushort u16_valid;

        // Geschwindigkeit
        [Description("Geschwindigkeit|MeterPerSecond")]
        public float f_speed;

        // Gierrate
        [Description("Gierrate|DegPerSecond")]
        public float f_yaw_rate;

        // Radgeschwindigkeit (RL) linkes Hinterrad
        [Description("Radgeschwindigkeit (RL)|MeterPerSecond|||linkes Hinterrad")]
        public float f_wheel_velocity_rl;

        // Radgeschwindigkeit (RR) rechtes Hinterrad
        [Description("Radgeschwindigkeit (RR)|MeterPerSecond|||rechtes Hinterrad")]
        public float f_wheel_velocity_rr;

        // Radgeschwindigkeit (FL) linkes Vorderrad
        [Description("Radgeschwindigkeit (FL)|MeterPerSecond|||linkes Vorderrad")]
        public float f_wheel_velocity_fl;

        // Radgeschwindigkeit (FR) rechtes Hinterrad
        [Description("Radgeschwindigkeit (FR)|MeterPerSecond|||rechtes Hinterrad")]
        public float f_wheel_velocity_fr;

        // Lenkwinkel
        [Description("Lenkwinkel|Deg")]
        public float f_steering_wheel_angle;

        // Lenkgeschwindigkeit
        [Description("Lenkgeschwindigkeit|DegPerSecond")]
        public float f_steering_wheel_speed;

        // Querbeschleunigung Beschleunigung x Vielfaches der Erdbeschleunigung g
        [Description("Querbeschleunigung|NoUnit|||Vielfaches der Erdbeschleunigung g")]
        public float f_lateral_acceleration;
        
        // Korrekturfaktor Eigengeschwindigkeit
        [Description("Korrekturfaktor Eigengeschwindigkeit|NoUnit")]
        public float f_speed_factor;

        // Wegimpulse
        [Description("Wegimpulse|NoUnit")]
        public short i16_path_pulse;

        // Fahrtrichtung (0 = vorwaerts, 1 = rueckwaerts
        [Description("Fahrtrichtung|NoUnit|||0 = vorwaerts, 1 = rueckwaerts")]
        public ushort u16_drive_direction;

        // eingelegter Gang
        [Description("eingelegter Gang|NoUnit")]
        public short i16_gearshift_pos;

        // Blinkerstatus (links)
        [Description("Blinkerstatus (L)|NoUnit|||1 = an, 0 = aus")]
        public short i16_dir_indicator_left;

        // Blinkerstatus (rechts)
        [Description("Blinkerstatus (R)|NoUnit|||1 = an, 0 = aus")]
        public short i16_dir_indicator_right;
    }
    /// <summary>
    /// Vehicle geometry and odometry parameters. The yaw offsets are in radians per second.
    /// </summary>
    public struct PC_VEHICLE_DATA_PARAMETER
    {
        // Parameter-Statusflags
        [Description("Parameter-Statusflags|NoUnit")]
        public uint u32_offset_filter_control;

        // Umbruch Wegimpulszahl
        [Description("Umbruch Wegimpulszahl|NoUnit")]
        public int i32_max_number_of_inc;

        // Impulszahl pro Rad
        [Description("Impulszahl pro Rad|NoUnit")]
        public int i32_number_of_inc;

        // Reifenumfang
        [Description("Reifenumfang|Meter")]
        public float f_tire_scale;

        // Lenkuebersetzung
        [Description("Lenkuebersetzung|NoUnit")]
        public float f_steering_ratio;

        // Radstand
        [Description("Radstand|Meter")]
        public float f_wheelbase;

        // Spurweite
        [Description("Spurweite|Meter")]
        public float f_gauge;

        // Fahrzeugdrehachse
        [Description("Fahrzeugdrehachse|Meter")]
        public float f_central_turning_point;

        // maximaler Gierratenoffset
        [Description("maximaler Gierratenoffset|RadPerSecond")]
        public float f_max_yaw_offset;

        // Startoffset Gierrate
        [Description("Startoffset Gierrate|RadPerSecond")]
        public float f_yaw_offset_init;

        // rel Unterschied des Reifenumfangs
        [Description("rel Unterschied des Reifenumfangs|NoUnit|||Unterschied des Umfangs der Reifen der Hinterachse")]
        public float f_relative_wheel_radius_difference;

        // Eintritt Kurve
        [Description("Eintritt Kurve|Meter")]
        public float f_start_r_curve_absf;

        // Ende Kurve
        [Description("Ende Kurve|Meter")]
        public float f_end_r_curve_absf;
    }
    /// <summary>
    /// Filtered ego-motion state. f_cos_phi and f_sin_phi go with f_phi; all three are carried as
    /// separate fields and are not recomputed here.
    /// </summary>
    public struct PC_VEHICLE_MODEL_DATA
    {
        // Model-Statusflags
        [Description("Model-Statusflags|NoUnit")]
        public ushort u_state;

        // Geschwindigkeit
        [Description("Geschwindigkeit|MeterPerSecond")]
        public float f_speed;

        // Median der Geschwindigkeit
        [Description("Median der Geschwindigkeit|MeterPerSecond|||Median aus den letzten drei Werten")]
        public float f_speed_raw;

        // Betrag der Geschwindigkeit
        [Description("Betrag der Geschwindigkeit|MeterPerSecond")]
        public float f_abs_speed;

        // Beschleunigung
        [Description("Beschleunigung|MeterPerSquareSecond")]
        public float f_accel;

        // Standardabweichung der Geschwindigkeit
        [Description("Standardabweichung der Geschwindigkeit|MeterPerSecond")]
        public float f_variance_speed;

        // Gierrate
        [Description("Gierrate|RadPerSecond")]
        public float f_yaw_rate;

        // Gierbeschleunig
        [Description("Gierbeschleunig|RadPerSquareSecond")]
        public float f_yaw_accel;

        // Standardabweichung der Gierrate
        [Description("Standardabweichung der Gierrate|RadPerSecond")]
        public float f_variance_yaw;

        // Gierratenoffset
        [Description("Gierratenoffset|RadPerSecond")]
        public float f_yaw_offset;

        // Kurvenkruemmung
        [Description("Kurvenkruemmung|MeterInv")]
        public float f_filtered_curvature;

        // Rotationswinkel
        [Description("Rotationswinkel|Rad")]
        public float f_phi;

        // Kosinus des Rotationswinkels
        [Description("Kosinus des Rotationswinkels|NoUnit")]
        public float f_cos_phi;

        // Sinus des Rotationswinkels
        [Description("Sinus des Rotationswinkels|NoUnit")]
        public float f_sin_phi;

        // vx im Koordinatenursprung
        [Description("vx|MeterPerSecond|||im Koordinatenursprung")]
        public float f_host_vx;

        // vy im Koordinatenursprung
        [Description("vy|MeterPerSecond|||im Koordinatenursprung")]
        public float f_host_vy;

        // Zurueckgelegter Weg x-Richtung
        [Description("Zurueckgelegter Weg x-Richtung|Meter")]
        public float f_host_dx;

        // Zurueckgelegter Weg y-Richtung
        [Description("Zurueckgelegter Weg y-Richtung|Meter")]
        public float f_host_dy;

        // TP-gefilterte Gierrate
        [Description("TP-gefilterte Gierrate|RadPerSecond")]
        public float f_yaw_rate_sm;

        // max Gierrate gefiltert
        [Description("max Gierrate|RadPerSecond|||gefiltert")]
        public float f_yaw_rate_max_tp;

        // Rotation des Eigenfahrzeugs
        [Description("Rotation des Eigenfahrzeugs|Rad")]
        public float f_rot_host;

        // zurueckgelegter Weg
        [Description("zurueckgelegter Weg|Meter")]
        public float f_translation;

        // Kurvenradius
        [Description("Kurvenradius|Meter")]
        public float f_radius;
    }

    /// <summary>
    /// Waveform configuration set. Exactly one waveform record is marshaled, whatever value
    /// u16_nof_waveform_configs holds.
    /// </summary>
    public struct PC_WGTRS_CONFIG
    {
        public ushort u16_nof_waveform_configs;
        public ushort u16_ref_waveform_config_index;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public PC_WGTRS_WAVEFORM_CONFIG[] as_waveform_config;
    };
}
