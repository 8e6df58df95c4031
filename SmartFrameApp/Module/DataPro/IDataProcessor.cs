namespace SmartFrame.App.Module.DataPro
{
    /// <summary>
    /// Marks a module that processes data between the hardware and the views.
    /// </summary>
    public interface IDataProcessor
    {
    }
}
