namespace SmartFrame.App.Settings.Module.File
{
    /// <summary>
    /// Settings that carry the FileSourceSettings of an embedded player.
    /// </summary>
    public interface IFileSourceSettings
    {
        FileSourceSettings FileSourceSettings { get; }
    }
}
