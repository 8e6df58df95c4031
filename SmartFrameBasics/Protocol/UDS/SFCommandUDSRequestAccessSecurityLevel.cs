/*
 * A command requesting security access at SecurityLevel. The SELDATRO executor checks this level
 * to pick its retry path.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestAccessSecurityLevel : SFCommandUDSRequestBase
    {
        public SecurityAccessTypes SecurityLevel { get; set; }

        public override string ToString()
        {
            return "Security Access";
        }
    }
}
