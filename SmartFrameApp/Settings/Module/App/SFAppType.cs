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
        // App levels View_CANSingleValue names.
        OfflineViewer,
        DataPro_ViDaS,
        // The app level the CSV export names.
        YY,
        // App levels the UMRR processing settings keep their properties from.
        SFGEGMA,
        VPP,
        // App levels the CAN recorder settings hide their command properties from.
        Guard,
        GuardOld,
        Master,
        GuardHw,
        CanGatewayHwRcu,
        // App levels the command view settings hide their log option from.
        dSpace,
        JobProcessing,
        RecorderProcessing,
        Client,
        GIPOSim,
        // App levels the target view names.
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
        // App levels File_Video shows its overlay export in: replay, record and replay.
        replay,
        both,
        // App level the traffic configurator offers fewer drawing options in.
        Demo,
        // App levels the TMEM configurator settings hide their 2D-FFT options from.
        Maps,
        ServerApp,
        DataPro,
    }
}
