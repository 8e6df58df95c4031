namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Input pin for the commands (SFCommand) other modules send.
    /// </summary>
    public class SFCommandSink : TDataSink<SFCommand>
    {
    }
}
