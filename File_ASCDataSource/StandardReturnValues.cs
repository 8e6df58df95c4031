namespace SmartFrame.Modules.File.ASCDataSource
{
    /// <summary>
    /// Return value of the replay steps that report no message count: Ok (0) sets no limit on the
    /// passes of a step.
    /// </summary>
    public enum StandardReturnValues
    {
        Ok = 0,
    }
}
