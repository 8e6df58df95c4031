using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Thrown when the unit refuses a request; carries the negative response it sent.
    /// </summary>
    public class NegativeResponseException : Exception
    {
        public INegativeResponse NegativeResponse { get; private set; }

        public NegativeResponseException(string message, INegativeResponse negativeResponse)
            : base(message)
        {
            NegativeResponse = negativeResponse;
        }
    }
}
