namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2050 AppTMTrackingRRFTrackDimensionX
    /// </summary>
    public static class AppTMTrackingRRFTrackDimensionX
    {
        /// <summary>
        /// Section id 2050 for track dimension settings, indices 0 to 4.
        /// </summary>
        public const int Section = 2050;      // 2050 main type or section id

        /// <summary>Configuration data (Maximum projection age)</summary>
        public const int MaximumProjectionAge = 0;    // 0

        /// <summary>Configuration data (Quantile probability for computing track length)</summary>
        public const int AverageQuantileProb = 1;    // 1

        /// <summary>Configuration data (factor to add on top of projection points gap for computing track length)</summary>
        public const int LengthScaleFactor = 2;    // 2

        /// <summary>Configuration data (alpha for computing low filter for smoothing track length)</summary>
        public const int LengthSmoothingAlpha = 3;    // 3

        /// <summary>Configuration data (minimum number of projection points for reliable length)</summary>
        public const int MinimumNOFProjectionPoint = 4;    // 4
    }
}
