/*
 * Assigns fixed uint codes 0 to 5 to CAN hardware commands for baudrates, reinitialization and
 * closing.
 */
namespace SmartFrame.Modules.HW.CAN
{
    public enum SFCommandSwitchHWCAN : uint
    {
        SetSpecialAutoDetectBaudrates = 0,
        ClearSpecialAutoDetectBaudrates = 1,
        GetCurrentBaudrates = 2,
        ReInitHW = 3,
        SetDirectBaudrate = 4,
        CloseHW = 5
    }
}
