namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2053 AppTMTrackingSplinesModelX
    /// </summary>
    public static class AppTMTrackingSplinesModelX
    {
        /// <summary>
        /// Section id 2053 for spline model settings, indices 0 to 10.
        /// </summary>
        public const int Section = 2053;      // 2053 main type or section id

        /// <summary>Configuration data (if True, extensions are created to support crossing/oncoming/perpendicular targets)</summary>
        public const int SplineExtensionsActive = 0;    // 0

        /// <summary>Configuration data (Max allowed Euclidean distance between track and spline after heading and position shift.)</summary>
        public const int MaxAllowedSplineHeadingDiff = 1;    // 1

        /// <summary>Configuration data (Max allowed Euclidean distance between track and spline after heading and position shift. (for 10 meters))</summary>
        public const int MaxAllowedSplineDistance = 2;    // 2

        /// <summary>Configuration data (Max allowed Euclidean distance between track and spline after heading and position shift. (for 10 meters) for VRU)</summary>
        public const int MaxAllowedSplineDistanceForVRU = 3;    // 3

        /// <summary>Configuration data (Max allowed velocity for VRU spline extensions (for Pedestrian, Bicycle and Motorbike).)</summary>
        public const int MaxVRUSpeed = 4;    // 4

        /// <summary>Configuration data (Averaging distance correction)</summary>
        public const int DistNormFactor = 5;    // 5

        /// <summary>Configuration data (Averaging angle correction)</summary>
        public const int AngleNormFactor = 6;    // 6

        /// <summary>Configuration data (Max acceleration in curve)</summary>
        public const int MaxACCInCurve = 7;    // 7

        /// <summary>Configuration data (Max allowed Euclidean distance between track and spline after heading and position shift.)</summary>
        public const int MaxAllowedSplineDistanceTrackInit = 8;    // 8

        /// <summary>Configuration data (Max allowed Euclidean distance between track and spline after heading and position shift.)</summary>
        public const int MaxAllowedSplineHeadingDiffTrackInit = 9;    // 9

        /// <summary>Configuration data (Averaging distance between spline and track)</summary>
        public const int DistNormFactorVRU = 10;    // 10
    }
}
