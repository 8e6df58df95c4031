namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Explicit values stay fixed if the members are reordered.
    /// </summary>
    public enum TMCModes
    {
        Alignment = 0,
        Intersection = 1,
        Statistic = 2,
        Full = 3,
        ISOSNR = 4
    }
}
