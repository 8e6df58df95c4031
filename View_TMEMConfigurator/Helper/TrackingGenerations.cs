namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// Tracking generations by their number, as reported in the "Generation" status value.
    /// </summary>
    public enum TrackingGenerations
    {
        First = 1,
        Fifth = 5,
    }
}
