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
        // App levels part 049 names.
        OfflineViewer,
        DataPro_ViDaS,
        // The app level part 006 names.
        YY,
        // App levels the UMRR processing settings (part 036) keep their properties from.
        SFGEGMA,
        VPP,
        // App levels the CAN recorder settings (part 021) hide their command properties from.
        Guard,
        GuardOld,
        Master,
        GuardHw,
        CanGatewayHwRcu,
        // App levels the command view settings (part 020) hide their log option from.
        dSpace,
        JobProcessing,
        RecorderProcessing,
        Client,
        GIPOSim,
        // App levels part 029 (target view) names.
        Config,
        DDT,
        DM,
        DrTrack,
        FalseColorsDraw,
        FusionMapView,
        MapViewer,
        ODS_4,
        ODS_4_WithoutDrivingSimulator,
        ODS_6,
        PrSensor,
        Slave,
        SmartStudio,
        TargetOnMap,
        VECTOR_WERKZEUG_3,
        // App levels File_Video (part 033) shows its overlay export in: replay, record and replay.
        replay,
        both,
        // App level the traffic configurator (part 053) offers fewer drawing options in.
        Demo,
        // App levels the TMEM configurator settings (part 009) hide their 2D-FFT options from.
        Maps,
        ServerApp,
        DataPro,
    }
}
