/*
 * Holds the shared codes of the sensor CAN interface specification: the interpretation type of
 * each telegram or status query, how a signal is coded, object and comparison operator kinds, how
 * a list item counter is applied, channel usage and interface kinds, and the numeric UDT indices
 * of the UAT header and response messages. None of this runs by itself. Other code stores,
 * compares or switches on these values, so a member's number carries the meaning, not its name.
 * Several enums leave gaps or give two names the same number, which matters wherever a value is
 * turned back into a name. Every enum here has a member at zero, so a field that was never
 * assigned reads as that member.
 */
using System;

//-----------------------------------------------------------------------------
// CAN Interface Specification of the sensor
// enum_1_02_20181205.docx
//-----------------------------------------------------------------------------

namespace SmartFrame.Basic.CANSpec
{
    //=============================================================================

    #region CAN Specification ENUMs V6.1
    /// <summary>
    /// Enum for telegram/message types (accord. to appl-spec)
    /// Version 12.09.2019
    /// </summary>
    public enum InterpretationTypes : short
    {
        /// <summary>
        /// Zero is also default(InterpretationTypes), so a field that was never assigned reads as
        /// defaultvalue rather than as any real telegram type.
        /// </summary>
        defaultvalue = 0,
        /// <summary>
        /// Codes in this first block are not contiguous: 1, 3, 9 to 11 and 13 to 20 have no member.
        /// Casting one of them gives an unnamed enum value, not an exception.
        /// </summary>
        MulticycleTargets = 2,

        /// <summary>
        /// UMRRCFG (2), the corresponding signal interpretation states "HEAD01" as SourceID and "TMCFG1" as TargetID within in UDT index 61010 "UAT_V4".
        /// These signals are used for UAT config V3, which was intorduced with SFTM V5.0
        /// </summary>
        UMRR = 4,
        Bumper = 5,
        SecWPS = 6,
        RBHeader = 7,
        Corner = 8,
        CB = 12,
        TM_PerVehicleCount = 21,
        SecSpecData = 22,
        SecResponse = 23,
        /// <summary>
        /// TMStatistics, TM_Instant_Statistic and TM_Relays come back as _V2 members (55, 56, 58)
        /// and _V3 members (64, 65, 66), and TM_Queues (63) as TM_Queues_V3 (67). Each version is
        /// its own code, so a handler keyed on one of them does not match the others.
        /// </summary>
        TMStatistics = 24,
        TM_Instant_Statistic = 25,

        /// <summary>
        /// SYSADRVERS (26), TM_SW_TAG, identifies the array of signal interpretation which contains "SysAdr","SwVers" and tMAppVerMM "..."
        /// </summary>
        TM_SW_TAG = 26,
        /// <summary>
        /// Its obsolete counterpart WPS_PDI_TM_HW_TAG_Default keeps code 49, so the two names stay
        /// distinct values.
        /// </summary>
        WPS_PDI_TM_HW_TAG = 27,
        /// <summary>
        /// TM_Relays, is used by array of signal interpretation in this order: "IsActive", "Relay","Timestamp","Sysadr".
        /// </summary>
        TM_Relays = 28,
        PositionFrame = 29,
        Sensor_Setup_Coordiates = 30,
        WELMELOR_Split_Object_List = 31,
        /// <summary>
        /// UAT_1_Response = 32
        /// </summary>
        UAT_v1_Response = 32,
        /// <summary>
        /// UAT_2_Response = 33
        /// </summary>
        UAT_v2_Response = 33,
        TMIBSensor = 34,
        TMIB_Relais_SystemInfo_GPIO = 35,
        TMIB_Lanes_SystemInfo_SDLC = 36,
        /// <summary>
        /// UAT_3_Response = 37
        /// </summary>
        UAT_v3_Response = 37,
        /// <summary>
        /// The TMIB pair 38 and 39 and the Coprocessor pair 46 and 47 carry the same suffixes but
        /// different codes, so code keyed on one pair does not see the other.
        /// </summary>
        TMIB_Data_Recorder_Status = 38,
        TMIB_Data_Recorder_Time = 39,
        CoProcessor_Kompass_Modul = 40,
        CoProcessor_ACC_Modul = 41,
        CoProcessor_Gyro_Modul = 42,
        /// <summary>
        /// Coprocessor_Status (43) differs from the later CoProcessorStatus (134) and
        /// CoProcessor_Status (135) only in spelling and case, and each has its own code, so pick
        /// the member by its exact name.
        /// </summary>
        Coprocessor_Status = 43,
        Coprocessor_Task_Status = 44,
        Coprocessor_Ethernet_Status = 45,
        Coprocessor_Data_Recorder_Status = 46,
        Coprocessor_Data_Recorder_Time = 47,
        /// <summary>
        /// @Deprecated As of 16.09.2019
        /// </summary>
        [Obsolete]
        Coprocessor_Status_Default = 48,
        /// <summary>
        /// @Deprecated As of 20.09.2019
        /// </summary>
        [Obsolete]
        WPS_PDI_TM_HW_TAG_Default = 49,
        /// <summary>
        /// Named like the later TMIB_V2_INFOS (349) and TMIBv2Infos (350), yet all three carry
        /// different codes.
        /// </summary>
        TMIB_V2_Information = 50,
        /// <summary>
        /// @Deprecated As of 22.09.2019
        /// </summary>
        [Obsolete]
        MulticycleTargets_Default = 51,
        Spline_Info_Data = 52,
        /// <summary>
        /// PolygonStatus (245), POLY_STATUS (239) and StatusType_Polygon_Status (1012) are further
        /// codes with similar names. Comparing against this member matches 53 only.
        /// </summary>
        Polygon_Status = 53,
        /// <summary>
        /// UAT_v4_Response = 54  - UAT Report Version 4
        /// </summary>
        UAT_v4_Response = 54,
        TMStatistics_V2 = 55,
        TM_Instant_Statistic_V2 = 56,
        /// <summary>
        /// The attribute here carries no message. The member keeps code 57, so a stored or cast
        /// value of 57 still maps to a named member.
        /// </summary>
        [Obsolete]
        TM_SW_TAG_V2 = 57,
        TM_Relays_V2 = 58,
        /// <summary>
        /// TMIB_Task_Status and TMIB_Ethernet_Status repeat the names of Coprocessor_Task_Status
        /// (44) and Coprocessor_Ethernet_Status (45) under the new codes 59 and 60.
        /// </summary>
        TMIB_Task_Status = 59,
        TMIB_Ethernet_Status = 60,
        TMIB_Sensor_Status = 61,

        /// <summary>
        /// This code is separate from UAT_v4_Response (54) and from the later UATv4 (402), so the
        /// three names cannot be used in place of one another.
        /// </summary>
        UAT_v4 = 62,
        TM_Queues = 63,
        TMStatistics_V3 = 64,
        TM_Instant_Statistic_V3 = 65,
        TM_Relays_V3 = 66,
        /// <summary>
        /// This is the highest code of the sequential block. Codes 68 to 99 have no member, and the
        /// other named members start again at 100.
        /// </summary>
        TM_Queues_V3 = 67,

        /// <summary>
        /// Each StatusType_ member adds its offset to this base, so offsets 0 to 47 give the codes
        /// 1000 to 1047, well inside the short range of the underlying type.
        /// </summary>
        StatusOnlyInterpretationTypes_Base = 1000,
        /// <summary>
        /// This member shares 1000 with the base member, so turning 1000 into text may return
        /// either name. One switch also cannot list both as case labels.
        /// </summary>
        StatusType_Polygon = StatusOnlyInterpretationTypes_Base,
        StatusType_Spline = StatusOnlyInterpretationTypes_Base + 1,
        StatusType_PDI = StatusOnlyInterpretationTypes_Base + 2,
        StatusType_SWInfo = StatusOnlyInterpretationTypes_Base + 3,
        /// <summary>
        /// StatusType_AppTMVersion is 1000 + 4 = 1004, while AppTMVersion further down is 106. A
        /// shared name part does not mean a shared code.
        /// </summary>
        StatusType_AppTMVersion = StatusOnlyInterpretationTypes_Base + 4,
        StatusType_TRKVersion = StatusOnlyInterpretationTypes_Base + 5,
        StatusType_AppTM_VerMM = StatusOnlyInterpretationTypes_Base + 6,
        StatusType_TRK_VerMM = StatusOnlyInterpretationTypes_Base + 7,
        StatusType_Spline_Version = StatusOnlyInterpretationTypes_Base + 8,
        StatusType_Spline_Param = StatusOnlyInterpretationTypes_Base + 9,
        StatusType_Polygon_Version = StatusOnlyInterpretationTypes_Base + 10,
        StatusType_Polygon_Param = StatusOnlyInterpretationTypes_Base + 11,
        StatusType_Polygon_Status = StatusOnlyInterpretationTypes_Base + 12,
        /// <summary>
        /// Worked example: the base 1000 plus offset 13 gives 1013. Inserting a member in the
        /// middle of this block would renumber every code after it, so new status types go at the
        /// end with offset 48.
        /// </summary>
        StatusType_PDI_SN = StatusOnlyInterpretationTypes_Base + 13,
        StatusType_PDI_SNs = StatusOnlyInterpretationTypes_Base + 14,
        StatusType_PDI_Type = StatusOnlyInterpretationTypes_Base + 15,
        StatusType_PDI_TypeFull = StatusOnlyInterpretationTypes_Base + 16,
        StatusType_PDI_DSPData = StatusOnlyInterpretationTypes_Base + 17,
        StatusType_PDI_RFData = StatusOnlyInterpretationTypes_Base + 18,
        StatusType_PDI_RadomData = StatusOnlyInterpretationTypes_Base + 19,
        StatusType_PDI_MACAddress = StatusOnlyInterpretationTypes_Base + 20,
        StatusType_SWInfo_BaseVer = StatusOnlyInterpretationTypes_Base + 21,
        StatusType_SWInfo_BaseVerMM = StatusOnlyInterpretationTypes_Base + 22,
        StatusType_SWInfo_Version = StatusOnlyInterpretationTypes_Base + 23,
        StatusType_SWInfo_VerMM = StatusOnlyInterpretationTypes_Base + 24,
        StatusType_PDI_RFType = StatusOnlyInterpretationTypes_Base + 25,
        StatusType_PDI_Housing = StatusOnlyInterpretationTypes_Base + 26,
        StatusType_PDI_HMI = StatusOnlyInterpretationTypes_Base + 27,
        StatusType_SWInfo_HMI = StatusOnlyInterpretationTypes_Base + 28,
        StatusType_SWInfo_Config = StatusOnlyInterpretationTypes_Base + 29,
        /// <summary>
        /// StatusType_TMIfcInfo (1030) and its _Ver, _VerMM and _Time variants differ from
        /// TMIfcInfo (356), TMIfcVer (359), TMIfcVerMM (361) and TMIfcTime (358) further down,
        /// although the names match.
        /// </summary>
        StatusType_TMIfcInfo = StatusOnlyInterpretationTypes_Base + 30,
        StatusType_TMIfcInfo_Ver = StatusOnlyInterpretationTypes_Base + 31,
        StatusType_TMIfcInfo_VerMM = StatusOnlyInterpretationTypes_Base + 32,
        StatusType_TMIfcInfo_Time = StatusOnlyInterpretationTypes_Base + 33,
        StatusType_TMIfcInfo_VerG = StatusOnlyInterpretationTypes_Base + 34,
        StatusType_TMIfcInfo_Config = StatusOnlyInterpretationTypes_Base + 35,
        StatusType_TMIfcInfo_Region = StatusOnlyInterpretationTypes_Base + 36,
        StatusType_TMIfcInfo_HWType = StatusOnlyInterpretationTypes_Base + 37,
        StatusType_TMIfcInfo_HWSN = StatusOnlyInterpretationTypes_Base + 38,
        StatusType_Bootloader = StatusOnlyInterpretationTypes_Base + 39,
        StatusType_TMIfcInfo_Acc = StatusOnlyInterpretationTypes_Base + 40,
        StatusType_ModCtrlInfo = StatusOnlyInterpretationTypes_Base + 41,
        StatusType_BaseIfcInfo = StatusOnlyInterpretationTypes_Base + 42,
        StatusType_UserIfcInfo = StatusOnlyInterpretationTypes_Base + 43,
        StatusType_CalibrationInfo = StatusOnlyInterpretationTypes_Base + 44,
        StatusType_TMIfcInfo_RFType = StatusOnlyInterpretationTypes_Base + 45,
        StatusType_RadarControl = StatusOnlyInterpretationTypes_Base + 46,
        /// <summary>
        /// Offset 47 gives 1047, the highest status-only code.
        /// </summary>
        StatusType_TMIfcInfo_AppID = StatusOnlyInterpretationTypes_Base + 47,

        // Members that other versions of this enum name; their codes follow the ones above.
        AD_Data_Message = 100,
        ANGLE_CAL_STATUS = 101,
        ANTENNA_CONFIG_INFO = 102,
        APP_TSStatus = 103,
        AirlineCount2 = 104,
        AntennaType = 105,
        AppTMVersion = 106,
        AppTMVersionMM = 107,
        ApplicationVersion = 108,
        AutoDetection = 109,
        AuxSensorStatus = 110,
        BASE_INTERFACE_INFO = 111,
        /// <summary>
        /// Code 112 is skipped between BASE_INTERFACE_INFO (111) and this member; this block also
        /// leaves out 179, 197, 198, 200 and 201.
        /// </summary>
        BLOCKAGE_FAULT_INFO_1_14 = 113,
        BLOCKAGE_FAULT_INFO_V2 = 114,
        BLOCKAGE_FAULT_INFO_V3 = 115,
        BOOTLAODER_INFO = 116,
        BOOTLOADER_VERSION_INFO = 117,
        BOOTLOADER_VERSION_INFO_V2 = 118,
        BRAKE_RESULT = 119,
        BRAKE_RESULT_V2 = 120,
        BaseIfcStatus = 121,
        BootStatus = 122,
        BootloaderStatus = 123,
        BootloaderVersion = 124,
        BulkSpeed = 125,
        BumperConfig = 126,
        BusDataTM_ModControl = 127,
        BusDataTM_TMInterfaceInfo = 128,
        CALVERS = 129,
        CONFIG = 130,
        CanCompass = 131,
        ChannelConfiguration = 132,
        ClassSpecificParameter = 133,
        CoProcessorStatus = 134,
        CoProcessor_Status = 135,
        ConfigurationCounter = 136,
        ConfigurationSensor = 137,
        CountDown = 138,
        CrossTraffic = 139,
        DATA_TM_VERSION_INFO = 140,
        DATA_TM_VERSION_INFO_V4 = 141,
        DIAGNOSIS_RESULT = 142,
        DIAGNOSTICS_FAULT_INFO = 143,
        DIAGNOSTICS_FAULT_INFO_V2 = 144,
        DPM_APP_STATUS_INFO = 145,
        DPM_APP_STATUS_INFO_V2 = 146,
        DYNAMIC_COMP = 147,
        DataRecorderState = 148,
        DataRecorderTimestamp = 149,
        DataRecorder_Status = 150,
        DataRecorder_StatusReport = 151,
        DataRecorder_Timestamp = 152,
        DetectedTargets = 153,
        DeviceSerNum = 154,
        EOLTest = 155,
        EVENT_RECORDER_STATUS = 156,
        EVENT_RECORDING_INFO = 157,
        EVENT_RECORDING_INFO_V2 = 158,
        EchoLevel = 159,
        EchoLevelMessage = 160,
        EventMsg = 161,
        ExtStatObjects = 162,
        FCPSensor = 163,
        FULL_VERSION_INFO = 164,
        FW_VERSION = 165,
        FXD_FMT_STR = 166,
        FrameTriggering = 167,
        G2Msg = 168,
        GVIFSoftwareTag = 169,
        GenericCANMessageSensor = 170,
        HWAntennaType = 171,
        HWHardwareFailure = 172,
        HWInfo = 173,
        HWInfo_PDI = 174,
        HWInfo_Ver = 175,
        HWTag = 176,
        HardwareVersion = 177,
        HwSwVersion = 178,
        /// <summary>
        /// An enum initializer may refer to a member declared later, so IFCVERS takes
        /// USER_INTERFACE_INFO's 403. Code 179, which its position in the list would suggest, stays
        /// unused.
        /// </summary>
        IFCVERS = USER_INTERFACE_INFO,
        IFC_VERS = 180,
        IIDMirror = 181,
        INSTANT_STATISTICS = 182,
        INTERFACE_CONFIGURATION = 183,
        INTERFACE_CONFIGURATION_V3 = 184,
        INTERFACE_CONFIGURATION_V4 = 185,
        IO_MONITORING_SENSOR = 186,
        IT_ExtendedSystemSpecs = 187,
        IT_InApplicationExtendedTiming = 188,
        IT_InApplicationTiming = 189,
        IT_InfoRequest = 190,
        IT_InterfaceInfo = 191,
        IT_PDIInfo = 192,
        IT_TEMID = 193,
        IT_TMInterfaceConfig = 194,
        IT_TMInterfaceInfo = 195,
        IT_UserConfiguration = 196,
        // SMSDeviceManager's names for the status types StatusBatchHelper queries.
        I_TELEMOTION_INFO = 199,
        /// <summary>
        /// This is the second alias of 403. Changing USER_INTERFACE_INFO's value moves all three
        /// names together, and converting 403 to text may yield any of them.
        /// </summary>
        I_USERINTERFACE_INFO = USER_INTERFACE_INFO,
        InstallationStatus = 202,
        InstantStatistics = 203,
        InstantStatisticsWithoutObjects = 204,
        /// <summary>
        /// This block is ordered by name, not by value. Codes such as 616, 612, 399 and 400 sit out
        /// of sequence, so find the next free code by checking every value, not by adding one to
        /// the last line.
        /// </summary>
        Instant_Type_616 = 616,
        InstantaenousMeasure = 205,
        KURVLESEN = 206,
        MOD_CONTROL_INFO = 207,
        MOD_DELAY = 208,
        MOD_DELAY_COMP = 209,
        MRRObject = 210,
        MRRObject2 = 211,
        MRRObject3 = 212,
        MRRObject4 = 213,
        MRRObject5 = 214,
        MRRObject6 = 215,
        MRRObjectDetection = 216,
        MRRObjectDetection2 = 217,
        MRRSignalStatus = 218,
        Miscellaneous = 219,
        ModControlStatus = 220,
        NIROSSensor = 221,
        NT_HW_STAT_TAG = 222,
        NT_MOXA_STAT_TAG = 223,
        OPEN_LD_BLOCK_INFO = 224,
        OPEN_LD_FAULT_INFO_1_14 = 225,
        OPEN_LD_FAULT_INFO_V2 = 226,
        OPEN_LD_FAULT_INFO_V3 = 227,
        OPEN_LD_FAULT_INFO_V4 = 228,
        OPERATION_MODE_INFO = 229,
        ObjectKind = 230,
        ObjectStatus = 231,
        ObjectsToHandle = 232,
        PARK_ASSIST_INFO = 233,
        PDIInfo = 234,
        PDI_INFO = 235,
        POLYGONS = 236,
        POLYGON_APPL_STATUS_INFO = 237,
        POLYGON_STATUS_INFO = 238,
        POLY_STATUS = 239,
        PiezoLevelMonitoring = 240,
        PiezoSensorStatus = 241,
        PiezoSigStatus = 242,
        PolygonInfo = 243,
        PolygonParameter = 244,
        PolygonStatus = 245,
        PolygonVersion = 246,
        Present = 247,
        ProductionLine = 248,
        ProprietaryByte = 249,
        RADAR_CONTROL_INFO = 250,
        RAT_STATUS = 251,
        REQ_FOR_SENSORAPPL_STATE = 252,
        RVS_NT_DEBUG_TAG = 253,
        RVS_NT_DEBUG_TAG_1 = 254,
        RadarAnomaly = 255,
        SC_Data_Message = 256,
        SEMData = 257,
        SIGNAL_BLOCKAGE_INFO = 258,
        SIGNAL_BLOCKAGE_INFO_V3 = 259,
        SMARTSensor2Sensor = 260,
        SMARTSensor3Sensor = 261,
        SMCommonSoftwareTag = 262,
        SM_SplStatus = 263,
        SM_TRK_Version = 264,
        SM_UPER_Status = 265,
        SOFTWARE_INFO = 266,
        SPLINE = 267,
        SPLINE_INFO_DATA = 268,
        SPLINE_INFO_DATA_V2 = 269,
        STRCALCUSERIFCVERS = 270,
        STRWA = 271,
        SWAntennaType = 272,
        SWHardwareFailure = 273,
        /// <summary>
        /// SWINFO (274) and SWInfo (275) differ only in letter case. A name lookup that ignores
        /// case finds two candidates for the same text.
        /// </summary>
        SWINFO = 274,
        SWInfo = 275,
        SWInfo1 = 276,
        SWInfo_All = 277,
        SWInfo_BaseVersion = 278,
        SWInfo_Branch = 279,
        SWInfo_BsData = 280,
        SWInfo_ExBootVals = 281,
        SWInfo_Param1 = 282,
        SWInfo_Param2 = 283,
        SWInfo_Param_All = 284,
        SWInfo_Param_Base = 285,
        SWInfo_Param_GPDo = 286,
        SWInfo_Param_GPStore = 287,
        SWInfo_Param_RunTimeAppli = 288,
        SWInfo_TinyInfo = 289,
        SWInfo_TinyInfoExt = 290,
        SWInfo_Ver = 291,
        SW_VERSION = 292,
        SecureSMARTSensor3BSensor = 293,
        SecureSMARTSensor3Sensor = 294,
        SensorCompleteRDIStatus = 295,
        SensorCompleteRDIStatus2 = 296,
        SensorErrorCode = 297,
        SensorErrorCodeList = 298,
        SensorInfo = 299,
        SensorInfoExt = 300,
        SensorPDIStatus = 301,
        SensorPolygonStatus = 302,
        SensorSplineStatus = 303,
        SerialNumber = 304,
        SigpackResponse = 305,
        SoftwareTag = 306,
        /// <summary>
        /// By name these two sit between SoftwareTag (306) and SplineStatus_Par (307). By value
        /// they fall between UATv1 (398) and UATv2 (401).
        /// </summary>
        SpecialTag_Type_399 = 399,
        SpecialTag_Type_400 = 400,
        SplineStatus_Par = 307,
        SplineVersion = 308,
        SplinesV2Info = 309,
        StatObjects = 310,
        StationConfigurationMessage = 311,
        Statistics = 312,
        StatisticsExtV4 = 313,
        StatisticsExtV5 = 314,
        Statistics_v7 = 315,
        StatsMSG3V6 = 316,
        StatusBootLoader = 317,
        StatusCANBaudrateDefinitions = 318,
        StatusDeviceModeExtendedGlobal = 319,
        StatusDeviceModeExtendedTMEM = 320,
        StatusDeviceModePredefinedGlobal = 321,
        StatusDeviceModePredefinedTMEM = 322,
        StatusDeviceMode_Globals3D = 323,
        StatusDeviceMode_TMEM3D = 324,
        StatusSWInfo = 325,
        SystemReset = 326,
        TAG_MC_FW = 327,
        TAG_MC_HW = 328,
        TAG_MC_SW = 329,
        TAG_MC_SW_REF = 330,
        TAG_STATISTIC = 331,
        TAG_STATISTIC_REF = 332,
        TEMPERATURE_INFO = 333,
        TFStatus = 334,
        TFStatusMessage = 335,
        TF_Data_Message = 336,
        TMC = 337,
        TMCSensorValue = 338,
        TMCommon = 339,
        TMConfigStatus = 340,
        TMDetectionStatus = 341,
        TMEventStatus = 342,
        TMHardwareInfo = 343,
        TMIBStatus = 344,
        TMIBStatusState = 345,
        TMIBStatusTimestamp = 346,
        TMIB_LocalTimestamp = 347,
        TMIB_STATUS = 348,
        TMIB_V2_INFOS = 349,
        TMIBv2Infos = 350,
        TMINTERFACE_STATUS_TAG = 351,
        TMIfcAcc = 352,
        TMIfcConfig = 353,
        TMIfcHWSN = 354,
        TMIfcHWType = 355,
        TMIfcInfo = 356,
        TMIfcRegion = 357,
        TMIfcTime = 358,
        TMIfcVer = 359,
        TMIfcVerG = 360,
        TMIfcVerMM = 361,
        TMInterfaceStatus = 362,
        TMLaneStatus = 363,
        TMOutputStatus = 364,
        TMSensorSW_TAG = 365,
        TMSensorStatus = 366,
        TMSensorStatusContinuous = 367,
        TMStatisticStatus = 368,
        TMZoneStatus = 369,
        TM_ConfigurationCounter = 370,
        TM_Info = 371,
        TM_STATUS_INFO = 372,
        TM_SensorStatusContinuous = 373,
        TRACKED_OBJECTS = 374,
        TRACKING_EXTERNAL_SLOT_OCC = 375,
        TRACKING_EXTERNAL_SLOT_OCC_V4 = 376,
        TRG_EXPSTATIONARY_STATISTICS = 377,
        TRKM_HW = 378,
        TRKVERS = 379,
        TRK_FW_VERSION_INFO = 380,
        TRK_FW_VERSION_INFO_V3 = 381,
        TRK_FW_VERSION_INFO_V4 = 382,
        TRK_STATUS_INFO = 383,
        TRK_STATUS_INFO_V2 = 384,
        T_Countdown = 385,
        T_FIRMWARETAG = 386,
        TargetsInLane = 387,
        TemperatureValue = 388,
        Title = 389,
        TrackedObject_v7 = 390,
        TrackedObjects = 391,
        TrackingStatus = 392,
        TriggerBits = 393,
        TriggerPointsStatus = 394,
        TrkVersion = 395,
        TrkVersionMM = 396,
        UAT_v2_Request = 397,
        UATv1 = 398,
        UATv2 = 401,
        UATv4 = 402,
        USER_INTERFACE_INFO = 403,
        UfcpUat256PlusSensor = 404,
        UfcpUat256Sensor = 405,
        UrmUat256PlusSensor = 406,
        UrmUat256Sensor = 407,
        UserIfcStatus = 408,
        VERSION_INFO = 409,
        VOLTAGE_INFO = 410,
        VPH = 411,
        VRSGHeader = 412,
        VS_ClassificationData_Message = 413,
        VTag = 414,
        Val_Type_612 = 612,
        VirtualRosetteSensor = 415,
        VrInternLHSG = 416,
        VrInternRHSG = 417,
        WPM_STATUS = 418,
        WPSHardWareInfo_Type = 419,
        WPSPDI_HW = 420,
        WPSPDI_VERSION = 421,
        WPS_PDI_HW_TAG = 422,
        WPS_PDI_MSG = 423,
        WPS_PDI_VERSION_EXTENDED_TAG = 424,
        WPS_PDI_VERSION_TAG = 425,
        WPS_TX_MON_MSG = 426,
        WakeUpFlags = 427,
        // Names the CSV export uses.
        ObstacleTracks = 428,
        /// <summary>
        /// 429 is the top of the 100-to-429 run. Below the status-only block, only 612 and 616 lie
        /// above it.
        /// </summary>
        StationaryTargets = 429,
    }

    /// <summary>
    /// The members after SINGLE take implicit codes: FUNCTION is 1, CONST_SIG 2 and MODE_VAL 3.
    /// Inserting a member shifts every later code.
    /// </summary>
    public enum SignalType : short
    {
        /// <summary>coded on two bytes, start and stop byte defined</summary>
        SINGLE = 0,
        /// <summary>
        /// simple function: calculated from bytes at stat and stop byte defined
        /// y = a0 + a1*x + ... + an*x^n; where the start and the stop byte is to define
        /// </summary>
        FUNCTION,
        /// <summary>static signal is not coded, but its information is placed in memory</summary>
        CONST_SIG,
        /// <summary>for mode signal interpretations, which get their info directly without bit value</summary>
        MODE_VAL
    }

    /// <summary>
    /// Implicit numbering runs from RESULT at 0 to RAILWAY at 9, with VEHICLE at 5 and PSD_SEG at
    /// 7. A new kind must go at the end to keep these codes.
    /// </summary>
    public enum ObjectType : short
    {
        RESULT = 0,
        TARGET,
        TRACKING,
        CHANNEL,
        CONTROL,
        /// <summary>output of the heart of the sensor for adaptive cruise control</summary>
        VEHICLE,
        MARGIN,
        /// <summary>Road Edge Segments</summary>
        PSD_SEG,
        ROAD,
        /// <summary>
        /// D-Tracker track type uses for output of railway object identification
        /// </summary>
        RAILWAY
    }

    /// <summary>
    /// Codes run 0 to 8 in declaration order, and the enum has no Flags attribute, so And is 7 and
    /// Or is 8. Combining members with a bitwise or gives another member's code, for example Equal
    /// | NotEqual = 3 = LessThan.
    /// </summary>
    public enum OperatorType : ushort
    {
        NOP = 0,
        Equal,
        NotEqual,
        LessThan,
        GreaterThan,
        LessOrEqual,
        GreaterOrEqual,
        /// <summary>&amp; binary</summary>
        And,     
        /// <summary>| binary</summary>
        Or,
    }
    #endregion CAN Specification ENUMs V6.1

    #region CAN Specification ENUMs V6.2
    /// <summary>
    /// The underlying type is int and DoNotUse is -1, so default(ListCounterUsageType) is
    /// UseForOffset (0), not DoNotUse. A field meant to start as unused has to be set to DoNotUse
    /// explicitly.
    /// </summary>
    public enum ListCounterUsageType
    {
        DoNotUse                = -1,
        UseForOffset            = 0,
        UseForIDOffset          = 1,
        UseForBytePosition      = 2,
        UseForBitPosition       = 3,
        UseForResolution        = 4,
        UseForDataCorrection    = 5,
        UseForConstValue        = 6,
        UseForBytePositionName  = 7,
        UseForBitPositionName   = 8,
    }
    #endregion CAN Specification ENUMs V6.2

    #region CAN Specification ENUMs V7.0

    /// <summary>
    /// Usage type of the CAN interface
    /// </summary>
    public enum UsageType
    {
        /// <summary>can be assigned the first time the id is used (new ID in array)</summary>
        Free                = 0,
        /// <summary>case of default for unsorted IDs</summary>
        No3DTargets         = 10,
        /// <summary>announcements, warnings ... </summary>
        NoTargets           = 20,
        /// <summary>status messages to sensors </summary>
        Intern              = 30,
        /// <summary>status messages to sensors for newer TM versions than TM 5.0 </summary>
        Intern3D            = 32,
        /// <summary>
        /// Id is used for other information than the basic info, like guardrail etc.
        /// Id must not be re-assigned
        /// </summary>
        NotToInterpret      = 40
    };

    /// <summary>
    /// Interface types of sensor communication interfaces
    /// </summary>
    public enum InterfaceType : short
    {
        /// <summary>
        /// CAN is zero, so an InterfaceType field that was never assigned reads as CAN rather than
        /// ETHERNET or SMS.
        /// </summary>
        CAN = 0,
        ETHERNET = 1,
        SMS = 2
    };

    /// <summary>
    /// General interface constants for CAN messages
    /// </summary>
    static public class UDTIndex
    {
        /// <summary>
        /// Message indices follow the header without gaps: v1 uses 17001 to 17003, v2 17004 to
        /// 17008, v3 17009 to 17015 and v4 17016 to 17018. So v3 message n is 17008 + n, and
        /// message 4 is 17012.
        /// </summary>
        public const ushort UAT_Header        = 17000;
        /// <summary>
        /// UAT_v1 Response Message 1 
        /// </summary>
        public const ushort UAT_V1_Message1   = 17001;
        /// <summary>
        /// UAT_v1 Response Message 2 
        /// </summary>
        public const ushort UAT_V1_Message2   = 17002;
        /// <summary>
        /// UAT_v1 Response Message 3 
        /// </summary>
        public const ushort UAT_V1_Message3   = 17003;
        /// <summary>
        /// UAT_v2 Response Message 1 
        /// </summary>
        public const ushort UAT_V2_Message1   = 17004;
        /// <summary>
        /// UAT_v2 Response Message 2 
        /// </summary>
        public const ushort UAT_V2_Message2   = 17005;
        /// <summary>
        /// UAT_v2 Response Message 3 
        /// </summary>
        public const ushort UAT_V2_Message3   = 17006;
        /// <summary>
        /// UAT_v2 Response Message 4 
        /// </summary>
        public const ushort UAT_V2_Message4   = 17007;
        /// <summary>
        /// UAT_v2 Response Message 5 
        /// </summary>
        public const ushort UAT_V2_Message5   = 17008;

        /// <summary>
        /// UAT_v3 Response Message 1 
        /// </summary>
        public const ushort UAT_V3_Message1   = 17009;
        /// <summary>
        /// UAT_v3 Response Message 2 
        /// </summary>
        public const ushort UAT_V3_Message2   = 17010;
        /// <summary>
        /// UAT_v3 Response Message 3 
        /// </summary>
        public const ushort UAT_V3_Message3   = 17011;
        /// <summary>
        /// UAT_v3 Response Message 4 
        /// </summary>
        public const ushort UAT_V3_Message4   = 17012;
        /// <summary>
        /// UAT_v3 Response Message 5 
        /// </summary>
        public const ushort UAT_V3_Message5   = 17013;
        /// <summary>
        /// UAT_v3 Response Message 6 
        /// </summary>
        public const ushort UAT_V3_Message6   = 17014;
        /// <summary>
        /// UAT_v3 Response Message 7 
        /// </summary>
        public const ushort UAT_V3_Message7   = 17015;

        /// <summary>
        /// UAT_v4 Response Message 1 
        /// </summary>
        public const ushort UAT_V4_Message1   = 17016;
        /// <summary>
        /// UAT_v4 Response Message 2 
        /// </summary>
        public const ushort UAT_V4_Message2   = 17017;
        /// <summary>
        /// UAT_v4 Response Message 3 
        /// </summary>
        public const ushort UAT_V4_Message3   = 17018;
    };
    #endregion CAN Specification ENUMs V7.0

    //=============================================================================
}
