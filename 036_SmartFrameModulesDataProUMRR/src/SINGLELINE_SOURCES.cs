namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Values are sequential from 0 and are sent as ints, so inserting or reordering members shifts
    /// every later code.
    /// </summary>
    public enum SINGLELINE_SOURCES : int
    {
        APRIORI_HEADING = 0,
        ASSOCIATION_BOX,
        ASSOCIATION_MATCH,
        ASSOCIATION_ISINROUGHGATE,
        BARGRAPH,
        BLINDSPOT,
        BOUNDING_BOX,
        BOUNDING_BOX_INFO,
        BOUNDING_BOX_VIEW,
        BSD_TARGET,
        BUFFER_INFO,
        CLUSTER,
        CLUSTER_ASSIGN,
        CLUSTER_OVERLAP_HYPO_TRACK,
        CLUSTER_OVERLAP_DIRECT,
        CLUSTER_OVERLAP_SPLINE,
        CLUSTER_BIG_OBJ_CANDIDATE,
        CLUSTER_BB_AFTER_MERGE,
        CLUSTER_BIG_OBJ_MERGED_TGTS,
        CLUSTER_PRUNING_AND_SPLIT,
        CONVEX_HULL,
        CROSS_TRAFFIC,
        CYCLE_COUNT_TRACKING,
        DOUBLE_REFLECTION,
        DOW,
        DYN_EST_FROM_TGT_CLUSTER,
        EGO_SPEED_FACTOR,
        ENVIRONMENTAL_MODEL_SPLINE,
        ENVIRONMENTAL_MODEL_CONNECTION,
        ENVIRONMENTAL_MODEL_MARKER,
        ENVIRONMENTAL_MODEL_CONTROL,
        ENVIRONMENTAL_REFLECTION,
        EM_TILES,
        EXPECTED_HIT_POINT,
        GUARDRAIL,
        HEADING_CORRECTION,
        IMM_PROBABILITIES,
        LANE_HIST,
        LANE_HIST2,
        LEAST_SQUARE_HEADING,
        OBJECT_CLASSIFICATION,
        OBJ_LENGTH_ESTI,
        OBJECT_TEXT_INFO,
        OBJECT_TEXT_INFO_APP, // for the angle
        POLYGON,
        POLYGON_INDEX,
        PREDICTED_DRIVEWAY,
        PROTECTION_ZONE,
        PROTECTION_ZONE_TARGET,
        PT_OUTPUT_POSITION,
        RCTA,
        RIM_REFLECTION,
        ROUGH_GATES,
        GATES_IN_CONTOUR,
        SAFETY_DIST_TARGET, // "Collision Warning"
        SIGMAS_TARGET,
        SIGMAS_POSITION,
        SIGMAS_VELOCITY,
        SIGMA_POINTS,
        SPRAY,
        STOPLINE,
        TARGET_ABS_SPEED,
        TR_HEADING_CLUSTER,
        TR_LEAVING_BEAM,
        TRACK_CHAIN,
        TRACK_CONTACT,
        TRACK_NEIGHBOR,
        TRACK_SHADOW,
        TRACK_SHADOW_TARGET,
        TRACK_SPLIT,
        UPDATE_TRACKS,
        USE_EXT_TGT,
        VT_OUTPUT_POSITION, // position line = only position no error
        VT_OUTLINE, // VT_OUTLINE_COM
        VT_OUTLINE_PREDICTION, // VT_OUTLINE_COM
        VT_OUTLINE_FILTER, // VT_OUTLINE_FILTER
        VT_OUTLINE_FILTER_PREDICTION, // VT_OUTLINE_FILTER
        WA_OUTPUT, // Wheel angle
        VEGO_OUTPUT, // Vego from Vego model, enum value 78 (102.4)
        TRAFFIC_STATE,
        BEHAVIOR_MODEL_OBJECTIVE,
        VT_OUTLINE_REVERT, // VT_OUTLINE_COM
        BB_AFTER_PRUNING_AND_SPLIT,
        CANDIDATE_BEST_TRACK_AND_CLUSTER,
        CLUSTER_UPDATE_POS_MODIFICATION, // cluster position will be modified to generate final cluster-obj asso input
        VRU_OPTICS_OUT_VALID,
        VRU_OPTICS_OUT_INVALID,
        VRU_OBJECTS_CURRENT_TGTS,
        VRU_OBJECTS_OLD_TGTS,
        VRU_OBJ_DIRECTION, // vector with the ego object direction
        VRU_OBJ_SPEED, // text with the vru speed
        VRU_OBJ_BOUNDING_BOX,
        VRU_OBJ_TRACKLET_ASSO_STATES,
        VRU_OBJ_MAINTENANCE,
        VRU_OBJ_ASSO_LIMITS,
        VRU_OBJ_LOCATION_ERROR_ELLIPSE,
        VRU_OBJ_SPEED_ERROR_ELLIPSE,
        VRU_OBJ_CONFIDENCE_VALUES,
        VT_OUTLINE_UNCONFIRMED,
        VT_OUTLINE_NEW,
        SECONDARY_TRUCK_REFLECTION
    };
}
