namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Parameter commands of the modules: Parameters[0] of the command is the Op.
    /// </summary>
    public static class SMSModuleParameterDef
    {
        public enum Op
        {
            Get,
            Set,
        }
    }
}
