namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Parameters of an SFCommandSwitch.RequestDevices command: DeviceType followed by the kind of
    /// device asked for (CAN: the CAN buses). Receivers answer Results[0] true and Results[1]
    /// the list of IDevice.
    /// </summary>
    public enum RequestDevicesParameter
    {
        DeviceType,
        CAN,
        // Filters of the TMEM configurator.
        ActiveOnly,
        SensorsOnly,
    }
}
