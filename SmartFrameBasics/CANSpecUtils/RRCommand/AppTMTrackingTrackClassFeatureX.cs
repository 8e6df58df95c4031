namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2055 AppTMTrackingTrackClassFeatureX
    /// </summary>
    public static class AppTMTrackingTrackClassFeatureX
    {
        /// <summary>
        /// Section id 2055 for class feature speed limits, indices 0 to 2.
        /// </summary>
        public const int Section = 2055;      // 2055 main type or section id

        /// <summary>Configuration data (max. spped for pedestrian)</summary>
        public const int MaxPedestrianSpeed = 0;    // 0

        /// <summary>Configuration data (max.speed for bicycle)</summary>
        public const int MaxBicycleSpeed = 1;    // 1

        /// <summary>Configuration data (max. spped for truck)</summary>
        public const int MaxTruckSpeed = 2;    // 2
    }
}
