using SmartFrame.Basic.Properties;
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Thrown when a request was cancelled while waiting for its reply.
    /// </summary>
    public class RequestCanceledException : Exception
    {
        public IUDSRequest Request { get; private set; }

        public RequestCanceledException(IUDSRequest request)
            : base(string.Format("{0} {1}", request, Resources.str_cancelled))
        {
            Request = request;
        }
    }
}
