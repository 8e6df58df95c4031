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
    }
}
