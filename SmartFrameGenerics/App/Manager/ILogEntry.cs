/*
 * Read-only record of one log entry: level, timestamp, message and force-output flag.
 */
using System;

namespace SmartFrame.App.Manager
{
    public interface ILogEntry
    {
        SwitchLevel Level { get; }
        DateTime Timestamp { get; }

        string Message { get; }

        bool ForceOutput { get; }
    }
}
