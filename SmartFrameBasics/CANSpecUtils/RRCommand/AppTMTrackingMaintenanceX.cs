namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2040 AppTMTrackingMaintenanceX
    /// </summary>
    public static class AppTMTrackingMaintenanceX
    {
        /// <summary>
        /// Section id of the tracking maintenance parameter section, combined with an index below
        /// to address one setting.
        /// </summary>
        public const int Section = 2040;      // 2040 main type or section id

        /// <summary>
        /// Index of the maximum number of cycles a confirmed track may go without an update.
        /// </summary>
        public const int MaxCycleWithoutUpdateConfirmed = 2;    // 2
    }
}
