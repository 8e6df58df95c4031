/*
 * Handler signature for log-message events, taking a sender and LogMessageEventArgs.
 */
namespace SmartFrame.App.Manager
{
    public delegate void LogMessageEvent(object sender, LogMessageEventArgs args);
}
