namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Explicit values: Normal is 0 and Boresight is 1.
    /// </summary>
    public enum TriggerLineMode
    {
        Normal = 0,
        Boresight = 1,
        Enter = 2,
        // Line given by the trigger specification (TMEM configurator).
        TriggerSpec = 3
    }
}
