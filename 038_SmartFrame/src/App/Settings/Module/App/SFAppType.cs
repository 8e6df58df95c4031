namespace SmartFrame.App.Settings.Module.App
{
    /// <summary>
    /// Kind of application the program runs as (ModuleManagerSettings.AppLevel).
    /// </summary>
    public enum SFAppType
    {
        Full,
        DALBENOCal,
        EOLCustomerVersion,
        viewer,
        installedClient,
        internalClient,
        simulink,
        oneLineCom,
        mda,
        AppGeneric,
        AppConsole,
        AppSilent,
        AppWindow,
        AppWindowTaskBar,
        Basic,
        Server,
        Healthy,
        FuncTest,
        MEVEA,
        Host,
        // Names other versions of this enum use.
        Viewer = viewer,
        OfflineViewer,
        DataPro_ViDaS,
        // The app level part 006 names; explicit, as counting on from an alias repeats a value.
        YY = Host + 1,
        // App levels the UMRR processing settings (part 036) keep their properties from.
        SFGEGMA,
        VPP,
    }
}
