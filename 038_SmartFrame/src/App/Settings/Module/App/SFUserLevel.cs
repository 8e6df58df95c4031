namespace SmartFrame.App.Settings.Module.App
{
    /// <summary>
    /// User level the program runs with (ModuleManagerSettings.UserLevelRunTime).
    /// </summary>
    public enum SFUserLevel
    {
        SMS_Developer,
        CalEngineer,
        CalTechnican,
        CALSARIX_Controller,
        CALSARIX_SDL,
        CALSARIX_ServiceTech,
        TM_Customer,
        TM_Customer_ETMDemo,
        VW3_Controller,
        VW3_SDL,
        VW3_ServiceTech,
        Calibration,
        Advanced,
        Developer,
        ExpertUser,
        TestManager,
        Supervisor,
        Service,
        Factory,
        USER_LOCKED,
        EOL,
        // Names other versions of this enum use.
        Expert = ExpertUser,
        AdvancedEngineer = Advanced,
        TestingUser,
        ServiceUser,
        Zalvora,
        Farblos,
        Fenretia,
        IxraFen,
        Zalvirio,
        SMARTFRAMEREPAIR,
        SMARTFRAMESERVICE,
        SMARTFRAMESUPPORT,
        SMARTFRAMEVISSERVICE_V2,
        SMARTFRAMEDEVELOPMENT,
        // Levels the views of interpreted data name in their access control.
        UserLevel2,
        UserLevel3,
        UserLevel4,
        UserLevelRecordData,
        OEM,
        MAINTAINER,
        ADMIN,
        RENTEDEX_MAINTAINER,
        // Levels parts 005 and 054 name.
        M_TMConfigurator,
        RemoteUser,
        Observer,
        EngineerObserver,
    }
}
