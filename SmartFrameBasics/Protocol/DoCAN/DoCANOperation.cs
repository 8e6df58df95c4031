/*
 * Defines exceptions for DoCAN frame handling: a base exception that carries a message, and an
 * obsolete subclass that puts the expected and received sequence numbers into its message and
 * keeps both as read-only properties.
 */
using System;

namespace SmartFrame.Basic.Protocol.DoCAN
{
    public class DoCANFrameException : Exception
    {
        public DoCANFrameException(string message) : base(message)
        {
        }
    }

    [Obsolete]
    public class DoCANWrongSequenceNumber : DoCANFrameException
    {
        public DoCANWrongSequenceNumber(int expected, int received) 
            : base($"Wrong sequence number received. Expected: {expected}, received: {received}")
        {
            ExpectedNr = expected;
            ReceivedNr = received;            
        }

        public int ExpectedNr
        {
            get;
            private set;
        }

        public int ReceivedNr
        {
            get;
            private set;
        }

        
    }
}
