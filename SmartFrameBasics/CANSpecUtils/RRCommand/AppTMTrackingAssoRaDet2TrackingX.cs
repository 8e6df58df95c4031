namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2041 AppTMTrackingAssoRaDet2TrackingX
    /// </summary>
    public static class AppTMTrackingAssoRaDet2TrackingX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2041;      // 2041 main type or section id

        /// <summary>Configuration data (Default cost for unassigned track)</summary>
        public const int CostUnassignedTrack = 0;    // 0

        /// <summary>Configuration data (Default cost for unassigned detection)</summary>
        public const int CostUnassignedDetection = 1;    // 1

        /// <summary>Configuration data (Factor to determine minimum BID for bidders, decent from eps)</summary>
        public const int BIDFactor = 2;    // 2

        /// <summary>Configuration data (Factor to determine the epsilon for the blackhorse phases, decent from costUnassignedTrack/costUnassignedDetection)</summary>
        public const int EPSFactor = 3;    // 3

        /// <summary>Configuration data (Maximum number of iterations for the auction)</summary>
        public const int MaxNOFAuction = 4;    // 4

        /// <summary>Configuration data (Normalization factor for range in data association before intermediate tracking)</summary>
        public const int RangeNormFactorApp = 5;    // 5

        /// <summary>Configuration data (Normalization factor for range in data association after intermediate tracking)</summary>
        public const int RangeNormFactorRec = 6;    // 6

        /// <summary>Configuration data (Normalization factor for relative velocity in data association before intermediate tracking)</summary>
        public const int SpeedNormFactorApp = 7;    // 7

        /// <summary>Configuration data (Normalization factor for relative velocity in data association after intermediate tracking)</summary>
        public const int SpeedNormFactorRec = 8;    // 8

        /// <summary>Configuration data (Normalization factor for azimuth angle in data association before intermediate tracking)</summary>
        public const int AzimuthNormFactorApp = 9;    // 9

        /// <summary>Configuration data (Normalization factor for azimuth angle in data association after intermediate tracking)</summary>
        public const int AzimuthNormFactorRec = 10;    // 10

        /// <summary>Configuration data (Normalization factor for elevation angle in data association)</summary>
        public const int ElevationAngleNormFactor = 11;    // 11

        /// <summary>Configuration data (Normalization factor for range in data association for clutter before)</summary>
        public const int RangeNormFactorTruckClutter = 12;    // 12

        /// <summary>Configuration data (Normalization factor for relative velocity in data association for clutter)</summary>
        public const int SpeedNOrmFactorTruckClutter = 13;    // 13

        /// <summary>Configuration data (Normalization factor for azimuth angle in data association for clutter)</summary>
        public const int AzimuthNormFactorTruckClutter = 14;    // 14

        /// <summary>Configuration data (Normalization factor for elevation angle in data association for clutter)</summary>
        public const int ElevationAngleNormFactorTruckClutter = 15;    // 15

        /// <summary>Configuration data (Reflection model param)</summary>
        public const int ReflectionModelSensorProjWeight = 16;    // 16

        /// <summary>Configuration data (Reflection model param)</summary>
        public const int ReflectionModelSensorProjBiasFactor = 17;    // 17

        /// <summary>Configuration data (Threshold to differentiate stopped and oncoming detection)</summary>
        public const int DopplerDiffThreshold = 18;    // 18

        /// <summary>Configuration data (Offset for range scaling with track age)</summary>
        public const int RangeAgeScalingOffsetApp = 19;    // 19

        /// <summary>Configuration data (Offset for range scaling with track age for intermediate tracking)</summary>
        public const int RangeAgeScalingOffsetRec = 20;    // 20

        /// <summary>Configuration data (Offset for speed scaling with track age)</summary>
        public const int SpeedAgeScalingOffsetApp = 21;    // 21

        /// <summary>Configuration data (Offset for speed scaling with track age for intermediate tracking)</summary>
        public const int SpeedAgeScalingOffsetRec = 22;    // 22

        /// <summary>Configuration data (Offset for azimuth scaling with track age)</summary>
        public const int AzimuthAgeScalingOffsetApp = 23;    // 23

        /// <summary>Configuration data (Offset for azimuth scaling with track age for intermediate tracking)</summary>
        public const int AzimuthAgeScalingOffsetRec = 24;    // 24

        /// <summary>Configuration data (Size of tracking gate in longitudinal direction for association before intermediate tracking)</summary>
        public const int LongitudinalGateSizeApp = 25;    // 25

        /// <summary>Configuration data (Size of tracking gate in longitudinal direction for association after intermediate tracking)</summary>
        public const int LongitudinalGateSizeRec = 26;    // 26

        /// <summary>Configuration data (Size of tracking gate in lateral direction for association before intermediate tracking)</summary>
        public const int LateralGateSizeApp = 27;    // 27

        /// <summary>Configuration data (Size of tracking gate in lateral direction for association after intermediate tracking)</summary>
        public const int LateralGateSizeRec = 28;    // 28

        /// <summary>Configuration data (Maximum gate enlargement factor for association before intermediate tracking)</summary>
        public const int MaxGateEnlargementFactorApp = 29;    // 29

        /// <summary>Configuration data (Maximum gate enlargement factor for association after intermediate tracking)</summary>
        public const int MaxGateEnlargementFactorRec = 30;    // 30

        /// <summary>Configuration data (Maximum track age taken into account for gate enlargement)</summary>
        public const int MaxCycleAgeForGateEnlargement = 31;    // 31

        /// <summary>Configuration data (Maximum range diff for association before intermediate tracking)</summary>
        public const int MaxRangeDiffApp = 32;    // 32

        /// <summary>Configuration data (Maximum range diff for association after intermediate tracking)</summary>
        public const int MaxRangeDiffRec = 33;    // 33

        /// <summary>Configuration data (Switch to disable gate scaling)</summary>
        public const int DisableGateScalingAutomotiveCity = 34;    // 34

        /// <summary>Configuration data (Range norm factor in onside intersection scenario for preassociation after tracking)</summary>
        public const int RangeNormScalingOnside = 35;    // 35

        /// <summary>Configuration data (Azimuth norm factor in onside intersection scenario for preassociation after tracking)</summary>
        public const int AzimuthNormScalingOnside = 36;    // 36

        /// <summary>Configuration data (Min FOV border limit to apply azimuth norm scaling)</summary>
        public const int MinFOVBorderLimit = 37;    // 37

        /// <summary>Configuration data (Max FOV border limit to apply azimuth norm scaling)</summary>
        public const int MaxFOVBorderLimit = 38;    // 38

        /// <summary>Configuration data (Threshold to differentiate stopped and receding detection)</summary>
        public const int DopplerDiffThresholdTruckClutter = 39;    // 39

        /// <summary>Configuration data (Radius in direction ofRadius in direction of vehicle heading width size of association gate)</summary>
        public const int LateralGateIncTruckClutter = 40;    // 40

        /// <summary>Configuration data (Radius in direction ofRadius in direction of vehicle heading height size of association gate)</summary>
        public const int LongitudinalGateIncTruckClutter = 41;    // 41

        /// <summary>Configuration data (Maximum track age for constant association gate for start N-Tracks)</summary>
        public const int AgeThresholdStartingTrack = 42;    // 42

        /// <summary>Configuration data (Radius in direction of vehicle heading width size of association gate)</summary>
        public const int LateralGateStartingTrack = 43;    // 43

        /// <summary>Configuration data (Radius in direction of vehicle heading height size of association gate)</summary>
        public const int LongitudinalGateStartingTrack = 44;    // 44

        /// <summary>Configuration data (Minimal spline length for intermediate tracking for truck and clutter)</summary>
        public const int MinLengthTruckClutterAssoc = 45;    // 45

        /// <summary>Configuration data (Lower bound factor of scaling gate size for clutter and truck)</summary>
        public const int MinGateScalingFactorTruckClutter = 46;    // 46

        /// <summary>Configuration data (Upper bound factor of scaling gate size for clutter and truck)</summary>
        public const int MaxGateScalingFactorTruckClutter = 47;    // 47

        /// <summary>Configuration data (Maximum age of start N tracking of the track, so that the gate scaling is still applied)</summary>
        public const int MaxGateScalingAgeTruckClutter = 48;    // 48
    }
}
