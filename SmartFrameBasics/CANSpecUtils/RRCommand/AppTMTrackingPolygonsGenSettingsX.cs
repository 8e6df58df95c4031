namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2043 AppTMTrackingPolygonsGenSettingsX
    /// </summary>
    public static class AppTMTrackingPolygonsGenSettingsX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2043;      // 2043 main type or section id

        /// <summary>Configuration data (Bitvector defining which polygon generation algorithms are active (LSB to MSB, polygon 1 to polygon 32))</summary>
        public const int ActivePolygons = 0;    // 0

        /// <summary>Configuration data (Bitvector defining which polygon generation algorithms are active (LSB to MSB, polygon 1 to polygon 32))</summary>
        public const int UsageDefaultTrack = 1;    // 1

        /// <summary>Configuration data (Bitvector defining which polygon generation algorithms are active (LSB to MSB, polygon 1 to polygon 32))</summary>
        public const int UsageDefaultTarget = 2;    // 2
    }
}
