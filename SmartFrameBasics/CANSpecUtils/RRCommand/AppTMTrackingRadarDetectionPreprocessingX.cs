namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2044 AppTMTrackingRadarDetectionPreprocessingX
    /// </summary>
    public static class AppTMTrackingRadarDetectionPreprocessingX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2044;      // 2044 main type or section id

        /// <summary>Configuration data (Threshold below which the mounting height affects the detection height)</summary>
        public const int DirectMultireflectionFilterHeightAboveGround = 0;    // 0

        /// <summary>Configuration data (Threshold how much the detection must be shifted before applying the filter which azimuth)</summary>
        public const int DirectMultireflectionFilterAzimuthThreshold = 1;    // 1

        /// <summary>Configuration data (Threshold-Line in Range-Doppler-Space used by direct multi reflection filter)</summary>
        public const int DirectMultireflectionRangeDopplerThreshold = 2;    // 2

        /// <summary>Configuration data (Threshold-Line for passing through the direct multi reflection filter)</summary>
        public const int DirectMultireflectionFilerRangeDopplerThreshold = 3;    // 3

        /// <summary>Configuration data (Threshold-Line for filter to be active)</summary>
        public const int DirectMultireflectionFilterRatioDiffThreshold = 4;    // 4
    }
}
