namespace SmartFrame.App.Settings.Module.App
{
    /// <summary>
    /// Unit the views show speeds in (GlobalUnitSettings.GlobalSpeedUnit).
    /// </summary>
    public enum SpeedUnit
    {
        MeterPerSecond,
        KilometerPerHour,
        MilesPerHour,
    }
}
