/*
 * Adds settable maximum attempt count and delay values to the base security-level access request.
 */
namespace SmartFrame.Basic.Protocol.UDS.SELDATRO
{
    public class SMTCSFCommandUDSRequestAccessSecurityLevel : SFCommandUDSRequestAccessSecurityLevel
    {
        public int MaxAttempts { get; set; }

        public int Delay { get; set; }
    }
}
