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
        /// Values are stored as short, so new members must stay within the short range.
        /// </summary>
        defaultvalue = 0,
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
        TMStatistics = 24,
        TM_Instant_Statistic = 25,

        /// <summary>
        /// SYSADRVERS (26), TM_SW_TAG, identifies the array of signal interpretation which contains "SysAdr","SwVers" and tMAppVerMM "..."
        /// </summary>
        TM_SW_TAG = 26,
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
        TMIB_Data_Recorder_Status = 38,
        TMIB_Data_Recorder_Time = 39,
        CoProcessor_Kompass_Modul = 40,
        CoProcessor_ACC_Modul = 41,
        CoProcessor_Gyro_Modul = 42,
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
        TMIB_V2_Information = 50,
        /// <summary>
        /// @Deprecated As of 22.09.2019
        /// </summary>
        [Obsolete]
        MulticycleTargets_Default = 51,
        Spline_Info_Data = 52,
        Polygon_Status = 53,
        /// <summary>
        /// UAT_v4_Response = 54  - UAT Report Version 4
        /// </summary>
        UAT_v4_Response = 54,
        TMStatistics_V2 = 55,
        TM_Instant_Statistic_V2 = 56,
        [Obsolete]
        TM_SW_TAG_V2 = 57,
        TM_Relays_V2 = 58,
        TMIB_Task_Status = 59,
        TMIB_Ethernet_Status = 60,
        TMIB_Sensor_Status = 61,

        /// <summary>
        /// Values 62 to 67 continue the numbering after the V2 types; existing numbers must not be
        /// reused because configs refer to them by number.
        /// </summary>
        UAT_v4 = 62,
        TM_Queues = 63,
        TMStatistics_V3 = 64,
        TM_Instant_Statistic_V3 = 65,
        TM_Relays_V3 = 66,
        TM_Queues_V3 = 67,

        /// <summary>
        /// Types from 1000 upward are status-only and are all derived from this base, so shifting
        /// the base renumbers every StatusType member at once.
        /// </summary>
        StatusOnlyInterpretationTypes_Base = 1000,
        StatusType_Polygon = StatusOnlyInterpretationTypes_Base,
        StatusType_Spline = StatusOnlyInterpretationTypes_Base + 1,
        StatusType_PDI = StatusOnlyInterpretationTypes_Base + 2,
        StatusType_SWInfo = StatusOnlyInterpretationTypes_Base + 3,
        StatusType_AppTMVersion = StatusOnlyInterpretationTypes_Base + 4,
        StatusType_TRKVersion = StatusOnlyInterpretationTypes_Base + 5,
        StatusType_AppTM_VerMM = StatusOnlyInterpretationTypes_Base + 6,
        StatusType_TRK_VerMM = StatusOnlyInterpretationTypes_Base + 7,
        StatusType_Spline_Version = StatusOnlyInterpretationTypes_Base + 8,
        StatusType_Spline_Param = StatusOnlyInterpretationTypes_Base + 9,
        StatusType_Polygon_Version = StatusOnlyInterpretationTypes_Base + 10,
        StatusType_Polygon_Param = StatusOnlyInterpretationTypes_Base + 11,
        StatusType_Polygon_Status = StatusOnlyInterpretationTypes_Base + 12,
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
        /// New status types must take the next free offset after 47 to keep existing numbers
        /// stable.
        /// </summary>
        StatusType_TMIfcInfo_AppID = StatusOnlyInterpretationTypes_Base + 47,
    }

    /// <summary>
    /// Order matters: members without explicit values take 1, 2, 3 in declaration order, so
    /// inserting a member renumbers the ones after it.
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
    /// Implicitly numbered from RESULT = 0; adding a member anywhere but the end changes the stored
    /// numbers of the members after it.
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
    /// Comparison and bitwise operators numbered implicitly from NOP = 0; the order must match the
    /// stored operator codes.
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
    /// DoNotUse is -1 so that 0 remains a valid usage, namely UseForOffset.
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
        /// Explicit values keep the stored interface type stable if members are reordered.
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
        /// The response message indexes run consecutively from 17001 after this header index; a new
        /// version appends after 17018.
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
