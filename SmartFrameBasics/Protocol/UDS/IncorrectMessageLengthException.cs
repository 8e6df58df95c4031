using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Thrown when a message is shorter, longer or otherwise sized than its service allows
    /// (negative response code 0x13 on the wire).
    /// </summary>
    public class IncorrectMessageLengthException : Exception
    {
        /// <summary>
        /// With isCheckUpToLength the message must be exactly expectedLength bytes long, otherwise
        /// at least that long.
        /// </summary>
        public IncorrectMessageLengthException(int expectedLength, bool isCheckUpToLength, ServiceIDs requestSid)
            : this(expectedLength, isCheckUpToLength, null, requestSid)
        {
        }

        public IncorrectMessageLengthException(int expectedLength, bool isCheckUpToLength, string message, ServiceIDs requestSid)
            : base(string.Format("{0}: expected {1} {2} bytes. {3}", requestSid, isCheckUpToLength ? "exactly" : "at least", expectedLength, message).TrimEnd())
        {
        }

        public IncorrectMessageLengthException(int minLength, int maxLength, ServiceIDs requestSid)
            : this(minLength, maxLength, null, requestSid)
        {
        }

        public IncorrectMessageLengthException(int minLength, int maxLength, string message, ServiceIDs requestSid)
            : base(string.Format("{0}: expected {1} to {2} bytes. {3}", requestSid, minLength, maxLength, message).TrimEnd())
        {
        }
    }
}
