/*
 * Extends the framework-level IfcDispatcher by exposing an associated DeviceProxy.
 */
namespace SmartFrame.Modules.DataPro.Commander
{
    public interface IfcDispatcher:SmartFrame.IfcDispatcher
    {
        DeviceProxy Device { get; }
    }
}
