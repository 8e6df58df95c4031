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
    }
}
