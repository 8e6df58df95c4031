namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// First parameter of an SFCommand that players send to recorders to keep them in step.
    /// FileInfos: a file was loaded; the parameters that follow are its name, the clock frequency
    /// and the time stamp it begins with.
    /// </summary>
    public enum SyncCommand
    {
        FileInfos,
    }
}
