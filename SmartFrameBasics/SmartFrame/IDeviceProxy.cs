/*
 * Contracts for fetching a bus-device interface by type through an out parameter, and for setting
 * a device through a proxy with an ancestor depth.
 */
namespace SmartFrame
{
    public interface IfcDispatcher
    {
        bool GetInterface<T>(out T ifc) where T : class, IBusDevice;
    }

    public interface IDeviceProxy
    {
        T Set<T>(T source, int ancestorDeep = 0) where T : class, IBusDevice;
    }
}
