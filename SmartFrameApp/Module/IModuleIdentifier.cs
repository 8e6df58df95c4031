namespace SmartFrame.App.Module
{
    /// <summary>
    /// Marks a module class, so callers can find a loaded module by the interface it implements.
    /// </summary>
    public interface IModuleIdentifier
    {
    }
}
