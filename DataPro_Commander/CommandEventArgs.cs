/*
 * Declares the handler signature for command events, receiving the sender and a CommandEventArgs.
 */
using SmartFrame.Basic;

namespace SmartFrame.Modules.DataPro.Commander
{
    public delegate void CommandEventHandler(object source, CommandEventArgs e);
}
