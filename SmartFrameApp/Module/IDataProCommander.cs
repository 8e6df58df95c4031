namespace SmartFrame.App.Module
{
    /// <summary>
    /// Marks the module that sends sensor commands and parameter batches, so other modules can
    /// find it among the loaded modules.
    /// </summary>
    public interface IDataProCommander
    {
    }
}
