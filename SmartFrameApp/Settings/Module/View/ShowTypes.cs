namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// What a grid cell shows: its current value or the smallest or largest value seen.
    /// </summary>
    public enum ShowTypes
    {
        Current,
        Min,
        Max,
    }
}
