/*
 * The response to a direct command. It holds the command it answers, plus a decoded response and a
 * negative response, which only code in the same assembly can set.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSResponseDirect : ISFCommandUDSResponse
    {
        public ISFCommandUDSRequest Request { get; private set; }

        public INegativeResponse NegativeResponse { get; internal set; }

        public IUDSResponse Response { get; internal set; }

        public SFCommandUDSResponseDirect(ISFCommandUDSRequest request)
        {
            Request = request;
        }

        public override string ToString()
        {
            // Shows the response's own text, or "Response not set" while Response is null.
            return Response?.ToString() ?? "Response not set";
        }
    }
}
