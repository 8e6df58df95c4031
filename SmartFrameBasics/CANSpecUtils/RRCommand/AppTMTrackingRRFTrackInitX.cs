namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of PSection 2051 AppTMTrackingRRFTrackInitX.
    /// </summary>
    public static class AppTMTrackingRRFTrackInitX
    {
        /// <summary>
        /// Section id 2051. Indices in this section are not contiguous: 4 to 8, 12 to 19 and 21 are
        /// not defined here.
        /// </summary>
        public const int Section = 2051;      // 2051 main type or section id

        /// <summary>Configuration data (initial standard deviation of x-position for new tracks [m])</summary>
        public const int InitialStdPositionLong = 0;    // 0

        /// <summary>Configuration data (initial standard deviation of y-position for new tracks [m])</summary>
        public const int InitialStdPositionLat = 1;    // 1

        /// <summary>Configuration data (initial cross covariance xy-position for new tracks)</summary>
        public const int InitialCrossCovariancePosition = 2;    // 2

        /// <summary>
        /// Index of the minimum cycle difference between associated detections.
        /// </summary>
        public const int MinCycleDiffInAssociatedDetections = 3;    // 3

        /// <summary>
        /// Index of the RMSE threshold on x-position; indices 9 to 11 form a group of RMSE
        /// thresholds.
        /// </summary>
        public const int RMSExPositionThreshold = 9;    // 9

        /// <summary>
        /// Index of the RMSE threshold on y-position.
        /// </summary>
        public const int RMSEyPositionThreshold = 10;    // 10

        /// <summary>
        /// Index of the RMSE threshold on Doppler.
        /// </summary>
        public const int RMSEDopplerThreshold = 11;    // 11

        /// <summary>
        /// Index of the velocity error threshold for tracks with an oncoming hypo axis.
        /// </summary>
        public const int VelocityErrorThresholdForOncomingHypoAxis = 20;    // 20

        /// <summary>Configuration data (maximum number of cycles the track is allowed to be in candidate state without update)</summary>
        public const int MaxCycleWithoutUpdateCandidate = 22;    // 22

        /// <summary>Configuration data (spline velocity sigma used for RRF prediction)</summary>
        public const int SplineVelocitySigma = 23;    // 23

        /// <summary>Configuration data (overlap-area / candidate-area factor for delaying track updates with crossing/oncoming hypo axis)</summary>
        public const int OverlapAreaToCandidateAreaRatioDelayThreshold = 24;    // 24

        /// <summary>Configuration data (overlap-area / candidate-area factor for deleting tracks with crossing/oncoming hypo axis)</summary>
        public const int OverlapAreaToCandidateAreaRatioDeletionThreshold = 25;    // 25

        /// <summary>Configuration data (Euclidean distance threshold between tracks depending on their SplineTypes for assignment wrt. spline) (10052)</summary>
        /// <remarks> RRF_F2.0.8</remarks>
        public const int EuclideanDistToSplineThreshold = 26;    // 26

        /// <summary>Configuration data (Angle distance threshold between tracks depending on their SplineTypes for assignment wrt. spline) (10052)</summary>
        /// <remarks> RRF_F2.0.8</remarks>
        public const int AngleDistToSplineThreshold = 27;    // 27

        /// <summary>Configuration data (Huber M-estimator of Robust linear regression, Max iterations)</summary>
        public const int RgrsnMaxIterations = 28;    // 28

        /// <summary>Configuration data (Huber Outlier threshold)</summary>
        public const int HuberOutlirThreshold = 29;    // 29

        /// <summary>Configuration data (x-position difference threshold for overlap track)</summary>
        /// <remarks> RRF_F2.0.18</remarks>
        public const int OverlapXPosThreshold = 30;    // 30

        /// <summary>Configuration data (velocity difference threshold for valid regressed velocity)</summary>
        /// <remarks> RRF_F2.0.18</remarks>
        public const int RegValidDopDiffThreshold = 31;    // 31

        /// <summary>Configuration data (range difference threshold for rejecting detections during association)</summary>
        public const int MaxRangeDiffGateCostCalc = 32;    // 32

        /// <summary>Configuration data (Doppler difference threshold for rejecting detections during association)</summary>
        public const int MaxDoppDiffGateCostCalc = 33;    // 33

        /// <summary>Configuration data (norm factor for range in normalized domain for association)</summary>
        public const int RangeNormFactor = 34;    // 34

        /// <summary>Configuration data (norm factor for velocity in normalized domain for association)</summary>
        public const int SpeedNormFactor = 35;    // 35

        /// <summary>Configuration data (norm factor for azimuth in normalized domain for association)</summary>
        public const int AzimuthNormFactor = 36;    // 36

        /// <summary>Configuration data (weighting factor for detection age index in cost)</summary>
        public const int TimeNormFactor = 37;    // 37

        /// <summary>Configuration data (Minimum number of PTS_VALUs for 1D ve regression)</summary>
        public const int HubVel1dMinPTSReg = 38;    // 38

        /// <summary>Configuration data (Maximum number of iterations for Huber optimition during 1D ve regression)</summary>
        public const int HubVel1dMaxIterations = 39;    // 39

        /// <summary>Configuration data (Maximum sqrt of RMSE distance (Vabs) used for absolute velocity optimization using Huber Estimation)</summary>
        public const int RMSEVabsHuberOptimThreshold = 40;    // 40

        /// <summary>Configuration data (Threshold on rmse x-position for linear regression result)</summary>
        public const int LinRegRMSEXPositionThreshold = 41;    // 41

        /// <summary>Configuration data (Threshold on expected doppler diff for linear regression result)</summary>
        public const int LinRegExpectedDopplerDiffThreshold = 42;    // 42

        /// <summary>Configuration data (Range threshold for azimuth pre-filter)</summary>
        public const int RangeThresholdToSkipDetAveraging = 43;    // 43

        /// <summary>Configuration data (Maximum range (in meter) until which azimuth pre-filter is started as per the given reduction factor)</summary>
        public const int AzimuthRangeScalingMaxRange = 44;    // 44

        /// <summary>Configuration data (Minimum range (in meter) below which azimuth pre-filter is started as per the given reduction factor)</summary>
        public const int AzimuthRangeScalingMinRange = 45;    // 45

        /// <summary>Configuration data (Maximum reduction factor using azimuth pre-filter)</summary>
        public const int AzimuthRangeScalingMaxReductionFactor = 46;    // 46
        
        /// <summary>Configuration data (minimum cycle threshold increase for converting the track as a crossing track)</summary>
        public const int MinCycleThresholdIncreaseCrossingHypoAxis = 47;    // 47

        /// <summary> Configuration data (Flag to skip the candidate creation) </summary>
        public const int SkipCandidateCreationFlag = 48;    // 48

        /// <summary>Configuration data (Euclidean distance threshold for candidate track creation) </summary>
        public const int EuclideanDistToCandidateThreshold = 49;    // 49

        /// <summary>Configuration data (Doppler diff threshold for candidate track creation) </summary>
        public const int DopplerDiffToCandidateThreshold = 50;    // 50

        /// <summary>Configuration data (Maximum sqrt of RMSE distance (Vabs) used for absolute velocity optimization using Huber Estimation)</summary>
        public const int RMSEVabsHuberOptimThresholdReceding = 51;    // Default Value = RMSEVabsHuberOptimThreshold Option

        /// <summary>Configuration data (Select the option for Z-PositionEstimation #11800 #14509)</summary>
        public const int ZPositionEstimationEnabled = 52;    // 52

        /// <summary>Configuration data (Default value to set the Z-Position  #11800 #14509)</summary>
        public const int ZPositionDefaultValue = 53;    // 53

        /// <summary>Configuration data (Set the maximum allowed value for the z-position (Output stream constraint))</summary>
        public const int ZPositionMaxValue = 54;    // 54

        // Candidate Near Stopped Track (#11752)
        public const int CandidateNearStoppedTRKDistThreshold = 55;
        /// <summary>
        /// The candidate gate sizes 56 to 58 follow the near-stopped-track distance threshold at 55
        /// and must keep their order.
        /// </summary>
        public const int CandidateFrontGateSize = 56;
        /// <summary>
        /// Back gate size index, between the front gate at 56 and the side gate at 58.
        /// </summary>
        public const int CandidateBackGateSize = 57;
        /// <summary>
        /// Side gate size index, the last of the candidate gate group.
        /// </summary>
        public const int CandidateSideGateSize = 58;

        // Scaling for crossing and Oncoming Tracks ( #18525 )
        public const int TrackOverlapXDiffThreshold = 59;
        /// <summary>
        /// Indices 59 to 63 set the thresholds for track overlap and slow tracks used in crossing
        /// and oncoming scaling.
        /// </summary>
        public const int TrackOverlapYDiffThreshold = 60;
        /// <summary>
        /// Velocity difference threshold for the track overlap check.
        /// </summary>
        public const int TrackOverlapVelDiffThreshold = 61;
        /// <summary>
        /// Heading difference threshold for the track overlap check.
        /// </summary>
        public const int TrackOverlapHeadingDiffThreshold = 62;
        /// <summary>
        /// Speed below which a track counts as slow for this scaling.
        /// </summary>
        public const int SlowTrackVelocityThreshold = 63;

        // Additional Crossing and Perpendicular Track Logic #24022,  #33340, #45970, #41407
        public const int PerpTrackToSplineDist = 64;
        /// <summary>
        /// Heading threshold for treating a track as perpendicular.
        /// </summary>
        public const int PerpTrackHeadingThreshold = 65;
        /// <summary>
        /// Index of the threshold on the fraction of detections perpendicular to the track.
        /// </summary>
        public const int FracDetsPerpToTrackThers = 66;

        // #24122 - adjacent target shift from Candidate to a real track
        public const int EnableCandidateTrackShift = 67;
        /// <summary>
        /// Upper limit on RMSE y-position, used together with the candidate track shift enabled at
        /// 67.
        /// </summary>
        public const int RMSEYPositionThresholdMax = 68;

        // #24530 - Distance travelled during RRF track delay
        public const int DistThresholdConfirmationDelay = 69;
        /// <summary>
        /// Speed threshold during the confirmation delay; distance is at 69 and heading at 71.
        /// </summary>
        public const int SpeedThresholdConfirmationDelay = 70;
        /// <summary>
        /// Heading threshold during the confirmation delay.
        /// </summary>
        public const int HeadingTHresholdConfirmationdelay = 71;

        // #24530 - Adaptive Gating for Longitudinal and Lateral - Scale Y Radius based the RMSEy
        public const int RMSEYScaleRangeMax = 72;
        /// <summary>
        /// Lower range bound for scaling the y radius; the upper bound is at 72.
        /// </summary>
        public const int RMSEYScaleRangeMin = 73;
        /// <summary>
        /// Upper limit on RMSE x used for adaptive gating.
        /// </summary>
        public const int RMSEXThresholdMax = 74;
        /// <summary>
        /// Upper range bound for scaling the x radius.
        /// </summary>
        public const int RMSEXScaleRangeMax = 75;
    }
}
