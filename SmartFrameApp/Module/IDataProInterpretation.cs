namespace SmartFrame.App.Module
{
    /// <summary>
    /// Marks the module that interprets bus data with the CAN specification, so other modules can
    /// find it among the loaded modules.
    /// </summary>
    public interface IDataProInterpretation
    {
    }
}
