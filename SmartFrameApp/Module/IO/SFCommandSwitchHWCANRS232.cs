namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Parameters[0] of an SFCommandSwitch.HWCANRS232 command: what the serial HW module (RS485 /
    /// CAN over RS232) is asked for.
    /// </summary>
    public enum SFCommandSwitchHWCANRS232
    {
        GetCurrentBaudrate,
        SetBaudrate_directly,
        GetConnectionSettings,
        SetConnectionSettings,
    }
}
