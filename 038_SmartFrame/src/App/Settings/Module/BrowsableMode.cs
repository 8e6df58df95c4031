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
        Visible = Always,
        AdvancedOnly,
        // Names other versions of this enum use.
        AlwaysVisible = Always,
        AdvancedMode = AdvancedOnly,
        Legacy = Never,
        AllowAll = Always,
        AllowFactory,
        AllowProduction,
        BrowsableClass = Always,
        Dynamic = Always,
        ReadWrite = Always,
        NotBrowsable = Never,
        Enabled = Always,
        Default = Always,
        Preset = Always,
        // Shown (read only in other versions).
        ShowRO = Always,
        // Names parts 021 and 046 use.
        ShowAlways = Always,
        Runtime = Always,
        // Names part 033 uses (read-only ones are shown like ShowRO).
        Browsable = Always,
        BrowseAll = Always,
        ReadOnly = Always,
        StaticBrowsableReadOnly = Always,
        // Modes part 029 (target view) names; shown like any mode without its own case.
        Viewable,
        DisabledViewable,
        IfSignalProcessingModuleIsSelected,
        // Names the download view (part 037) uses; shown like ShowRO.
        eConditional = Always,
        ReadOnlyWithOpenFileButton = Always,
        // Names the data recorder view (part 034) uses.
        Category = Always,
        DefaultBrowsable = Always,
        // Names the TMEM configurator (part 009) uses.
        Normal = Always,
        Hidden = Never,
        DevMode = AdvancedOnly,
    }
}
