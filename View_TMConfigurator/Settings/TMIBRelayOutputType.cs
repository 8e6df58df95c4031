/*
 * TMIB relay output types NEMA_TS1, NEMA_TS2 and ETH, with the fixed values 0 to 2.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    public enum TMIBRelayOutputType
    {
        NEMA_TS1 = 0,
        NEMA_TS2 = 1,
        ETH = 2
    }
}
