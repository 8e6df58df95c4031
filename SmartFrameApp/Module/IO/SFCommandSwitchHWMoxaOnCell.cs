namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Parameters[0] of a command to an Ethernet HW module (MoxaOnCell, SMSEthernet, REST): ReInit
    /// always reinitializes, IsConnected only when the module is not connected yet.
    /// </summary>
    public enum SFCommandSwitchHWMoxaOnCell
    {
        ReInit,
        IsConnected,
        CreateClient,
    }
}
