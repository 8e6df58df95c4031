namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2037 AppTMTrackingOutputX
    /// </summary>
    public static class AppTMTrackingOutputX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2037;      // 2037 main type or section id

        /// <summary>Configuration data (Boolean flag indicating output of track position along spline (true) or vehicle position referenced to spline (false))</summary>
        public const int OutputPositionOnSpline = 0;    // 0

        /// <summary>Configuration data (Maximum distance of predcted position to best matching spline)</summary>
        public const int MaxDistToSpline = 1;    // 1

        /// <summary>Configuration data (Maximum square distance between two overlapping tracks to merge them)</summary>
        public const int MaxSquareDistBtwTracks = 2;    // 2

        /// <summary>Configuration data (Maximum course angle difference between two overlapping tracks to merge them)</summary>
        public const int MaxCourseAngleDiffBtwTracks = 3;    // 3

        /// <summary>Configuration data (Number of cycles before switching to new best matching spline)</summary>
        public const int NofCycleForSplineSwitch = 4;    // 4

        /// <summary>Configuration data (Number of cycles before switching to new best matching spline)</summary>
        public const int NofCycleForTrackSwitch = 5;    // 5

        /// <summary>Configuration data (Distance between closest spline point of actual and new best matching spline should be less than this threshold)</summary>
        public const int BestSplineDistDiffThreshold = 6;    // 6

        /// <summary>Configuration data (Boolean flag to enable the velocity output on the spline)</summary>
        public const int SpeedOnSpline = 7;    // 7

        /// <summary>Configuration data (Low pass filter constant for distance and velocity between track and spline)</summary>
        public const int AccLowpassFilterConstant = 8;    // 8

        /// <summary>Configuration data (Low pass filter constant for distance and velocity between track and spline)</summary>
        public const int SlowInchingTrkDeletionMaxLifetimeSpeed = 9;    // 9

        /// <summary>Configuration data (Low pass filter constant for distance and velocity between track and spline)</summary>
        public const int SlowInchingTrkDeletionMaxCurrentSpeed = 10;    // 10

        /// <summary>Configuration data (Low pass filter constant for distance and velocity between track and spline)</summary>
        public const int SlowInchingTrkDeletionMinCycleAge = 11;    // 11
    }
}
