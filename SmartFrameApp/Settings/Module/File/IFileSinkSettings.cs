namespace SmartFrame.App.Settings.Module.File
{
    /// <summary>
    /// Settings that carry the FileSinkSettings of an embedded recorder.
    /// </summary>
    public interface IFileSinkSettings
    {
        FileSinkSettings FileSinkSettings { get; }
    }
}
