namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2038 AppTMTrackingHypoaxisHeadingX
    /// </summary>
    public static class AppTMTrackingHypoaxisHeadingX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2038;      // 2038 main type or section id

        /// <summary>Configuration data (For XSING0)</summary>
        public const int HypoHeading0 = 1;    // 1

        /// <summary>Configuration data (For XSING1)</summary>
        public const int HypoHeading1 = 2;    // 2

        /// <summary>Configuration data (For XSING2)</summary>
        public const int HypoHeading2 = 3;    // 3

        /// <summary>Configuration data (For XSING3)</summary>
        public const int HypoHeading3 = 4;    // 4

        /// <summary>Configuration data (For XSING0)</summary>
        public const int HypoSigmaHeading0 = 5;    // 5

        /// <summary>Configuration data (For XSING1)</summary>
        public const int HypoSigmaHeading1 = 6;    // 6

        /// <summary>Configuration data (For XSING2)</summary>
        public const int HypoSigmaHeading2 = 7;    // 7

        /// <summary>Configuration data (For XSING3)</summary>
        public const int HypoSigmaHeading3 = 8;    // 8

        /// <summary>Configuration data (Scaling factor to determine the track axis heading sigma)</summary>
        public const int HypoAxisHeadingStddevFactor = 9;    // 9

        /// <summary>Configuration data (Spline heading sigma)</summary>
        public const int SplineHeadingSigma = 10;    // 10

        /// <summary>Configuration data (Scaling factor to shift the look up point on the spline based on the long distance difference to the track)</summary>
        public const int GetBestSplinePosShiftLongFactor = 11;    // 11

        /// <summary>Configuration data (Min distance on the spline)</summary>
        public const int MinSplineDistForUpdate = 12;    // 12

        /// <summary>Configuration data (Min distance on the spline)</summary>
        public const int MinSplineAngleDiffForUpdate = 13;    // 13

        /// <summary>Configuration data (Min distance on the spline)</summary>
        public const int MaxSplineAngleDiffForUpdate = 14;    // 14

        /// <summary>Configuration data (Min distance on the spline)</summary>
        public const int MinSplineHeadingDiffForUpdate = 15;    // 15

        /// <summary>Configuration data (Maximum heading standard deviation to trigger a heading uncertainty increase)</summary>
        public const int MaxHeadingStdForUncertaintyIncrease = 16;    // 16

        /// <summary>Configuration data (Additive heading standard deviation to apply when internal heading std is below the threshold)</summary>
        public const int AdditiveHeadingStdForUncertaintyIncrease = 17;    // 17

        /// <summary>Configuration data (Additive Y position standard deviation to apply when internal Y position std is below the threshold)</summary>
        public const int VCSYPosAdditiveStdForUncertaintyIncrease = 18;    // 18

        /// <summary>Configuration data (Maximum Y position VCS std to trigger a track heading uncertainty increase)</summary>
        public const int MaxYPosVCSCarForUncertaintyIncrease = 19;    // 19

        /// <summary>Configuration data (Maximum age of start N tracking of the track, so that the heading uncertainty increase is still applied)</summary>
        public const int MaxStartNTrackingCycleAgeForUncertaintyIncrease = 20;    // 20

        /// <summary>Configuration data (Max. curve radius to extend spline with curved extension)</summary>
        public const int MaxCurvedSplineRadius = 21;    // 21

        /// <summary>Configuration data (Max. heading difference between VRU track and spline to keep VRU spline extensions active)</summary>
        public const int MaxTrackingVRUSplineHeadingDiff = 22;    // 22

        /// <summary>Configuration data (Additive heading variance to decrease for start N tracks to avoid wrong spline usage in strong curves (this value is the factor to be multiplied by the current heading uncertainty decreasing it))</summary>
        public const int HeadingVarDecreaseFactorForStartNTracks = 23;    // 23

        /// <summary>Configuration data (Maximum range of start N tracking of the track, so that the heading uncertainty increase is still applied)</summary>
        public const int MaxStartNTrackingRangeForUncertaintyIncrease = 24;    // 24
    }
}
