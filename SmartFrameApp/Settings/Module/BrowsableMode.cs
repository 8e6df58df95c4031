namespace SmartFrame.App.Settings.Module
{
    /// <summary>
    /// How HMIPropertyAttribute shows a property in the property grid.
    /// </summary>
    public enum BrowsableMode
    {
        Always,
        Never,
        OnlyInModuleManager,
        AdvancedOnly,
        // Modes part 051 (HW_CAN) names.
        AllowFactory,
        AllowProduction,
        // Modes part 029 (target view) names; shown like any mode without its own case.
        Viewable,
        DisabledViewable,
        IfSignalProcessingModuleIsSelected,
    }
}
