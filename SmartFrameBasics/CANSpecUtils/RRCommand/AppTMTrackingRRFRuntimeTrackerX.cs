namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2047 AppTMTrackingRRFRuntimeTrackerX
    /// </summary>
    public static class AppTMTrackingRRFRuntimeTrackerX
    {
        /// <summary>
        /// Section id 2047 for runtime tracker settings; indices 0 to 3 below belong to it.
        /// </summary>
        public const int Section = 2047;      // 2047 main type or section id

        /// <summary>Configuration data (flag indicating wether default height is used for crossing track prediciton)</summary>
        public const int UseDefaultHeight = 0;    // 0

        /// <summary>Configuration data (default height used for crossing track prediciton)</summary>
        public const int DefaultHeightAboveGround = 1;    // 1

        /// <summary>Configuration data (length to predict tracks in [m])</summary>
        public const int DefaultTrackLength = 2;    // 2

        /// <summary>Configuration data (maximum number of spline points to predict track)</summary>
        public const int MaxTrackLength = 3;    // 3
    }
}
