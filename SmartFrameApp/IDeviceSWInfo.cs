namespace SmartFrame
{
    /// <summary>
    /// A device together with its interface versions (older parts call it IDeviceHWInfo).
    /// </summary>
    public interface IDeviceSWInfo : IVersionDevice, IDevice
    {
    }
}
