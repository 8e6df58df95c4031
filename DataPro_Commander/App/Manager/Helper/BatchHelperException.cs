/*
 * An exception type offering only the parameterless and message constructors of Exception.
 */
namespace SmartFrame.App.Manager.Helper
{
    using System;

    public class BatchHelperException : Exception
    {
        public BatchHelperException()
        {
        }

        public BatchHelperException(string message)
            : base(message)
        {
        }
    }
}
