namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// The clock a sensor's time is synchronised to.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(SmartFrame.Basic.ResourceEnumConverter))]
    public enum AutoTimeSyncFormats
    {
        Localtime,
        UTC
    }
}
