/*
 * Exception type raised for batch helper failures, with an optional message.
 */
using System;

namespace SmartFrame.Modules.DataPro.Commander
{
    public class BatchHelperException : Exception
    {
        public BatchHelperException()
        {
        }

        public BatchHelperException(string message) : base(message)
        {
        }
    }
}
