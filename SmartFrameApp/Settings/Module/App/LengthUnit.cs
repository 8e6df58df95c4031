namespace SmartFrame.App.Settings.Module.App
{
    /// <summary>
    /// Unit the views show lengths in (GlobalUnitSettings.GlobalLengthUnit).
    /// </summary>
    public enum LengthUnit
    {
        Meter,
        Feet,
        Default,
    }
}
