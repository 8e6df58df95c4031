namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2042 AppTMTrackingCoordinateTransformationX
    /// </summary>
    public static class AppTMTrackingCoordinateTransformationX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2042;      // 2042 main type or section id

        /// <summary>Configuration data (Threshold for mounting angle change to trigger reset of SBD status and sector blocking (rad))</summary>
        public const int MountingAngleChangeThreshold = 0;    // 0

        /// <summary>Configuration data (Threshold for mounting position change to trigger reset of SBD status and sector blocking (m))</summary>
        public const int MountingPosChangeThreshold = 1;    // 1
    }
}
