using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Thrown when the first byte of the data is not the ID of the service that parses it.
    /// </summary>
    public class WrongServiceTypeException : Exception
    {
        public WrongServiceTypeException(ServiceIDs expectedSid)
            : base(string.Format("Data does not start with the service ID 0x{0:X} ({0}).", expectedSid))
        {
        }
    }
}
