namespace SmartFrame.Modules.View.TMConfigurator
{
    /// <summary>
    /// Items of the configurator's TMIB menu (the index of their MenuItemHandling).
    /// </summary>
    public enum EnumMenuItem
    {
        AutoParameterMode,
    }
}
