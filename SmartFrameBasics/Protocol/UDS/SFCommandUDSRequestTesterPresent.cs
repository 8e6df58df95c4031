/*
 * A tester present command. SuppressPositiveResponse marks that no positive reply is wanted.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestTesterPresent : SFCommandUDSRequestBase
    {
        public bool SuppressPositiveResponse { get; set; }

        public override string ToString()
        {
            return "Tester Present";
        }
    }
}
