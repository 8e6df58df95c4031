using SmartFrame.Basic.Properties;
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Thrown when no matching reply arrived within the P2 (or P2*) time.
    /// </summary>
    public class RequestTimeoutException : Exception
    {
        public IUDSRequest Request { get; private set; }

        public RequestTimeoutException(IUDSRequest request)
            : base(string.Format(Resources.str_RequestedServiceTimedOut, request))
        {
            Request = request;
        }
    }
}
