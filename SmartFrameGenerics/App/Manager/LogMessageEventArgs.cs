/*
 * Immutable event data carrying a message, its level and optional extra text. The two-argument
 * constructor sets AdditionalInfo to an empty string.
 */
using System;

// ReSharper disable once CheckNamespace
namespace SmartFrame.App.Manager
{
    public class LogMessageEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public string AdditionalInfo { get; private set; }

        public SwitchLevel Level { get; private set; }

        public LogMessageEventArgs(string message, SwitchLevel level) : this(message, String.Empty, level) { }

        public LogMessageEventArgs(string message, string additionalInfo, SwitchLevel level)
        {
            Message = message;
            AdditionalInfo = additionalInfo;
            Level = level;
        }
    }
}
