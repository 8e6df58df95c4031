namespace SmartFrame.App.Module
{
    /// <summary>
    /// Marks the view that downloads firmware to the devices, so other modules can find it among
    /// the loaded modules.
    /// </summary>
    public interface IViewSMSDownload
    {
    }
}
