namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Custom is 0. The Custom_ variants are separate values, 6 and 7.
    /// </summary>
    public enum PredefinedTriggerApps
    {
        Custom = 0,
        ETA,
        PresenceDetection,
        SpeedTrigger,
        QueueLengthMeasurement,
        WrongDirection,
        Custom_ETA,
        Custom_WrongDirection
    }
}
