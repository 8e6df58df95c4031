/*
 * A command asking for an ECU reset of the given ResetType.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestECUReset : SFCommandUDSRequestBase
    {
        public ResetTypes ResetType { get; set; }

        public override string ToString()
        {
            return "ECU Reset";
        }
    }
}
