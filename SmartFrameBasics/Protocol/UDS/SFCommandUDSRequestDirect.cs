/*
 * A command that wraps an already built UDS request object, with a fixed display label.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestDirect : SFCommandUDSRequestBase
    {
        public IUDSRequest Request { get; set; }

        public override string ToString()
        {
            return "Request Direct";
        }
    }
}
