namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Output pin for commands (SFCommand) a module sends to the modules joined to it.
    /// </summary>
    public class SFCommandSource : TDataSource<SFCommand>
    {
    }
}
