namespace SmartFrame.App.Module
{
    /// <summary>
    /// Marks the view that builds and sends single sensor commands, so other modules can find it
    /// among the loaded modules.
    /// </summary>
    public interface IViewSMSCommand
    {
    }
}
