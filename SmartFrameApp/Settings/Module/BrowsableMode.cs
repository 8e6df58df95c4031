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
        // Modes HW_CAN names.
        AllowFactory,
        AllowProduction,
        // Modes the target view names; shown like any mode without its own case.
        Viewable,
        DisabledViewable,
        IfSignalProcessingModuleIsSelected,
    }
}
