/*
 * Holds the text names for CAN channels, messages and signals as string constants in three nested
 * static classes, so callers write AliasNames.Channels.X instead of a literal. Channel values
 * begin with "Channel_" and message values with "Message_". No signal value starts with either
 * prefix, so the three groups never share a value. No code runs here; every member is a const,
 * which the compiler copies into each calling assembly, so a changed value only takes effect where
 * those callers are rebuilt.
 */
namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Static and holding only nested classes, so it cannot be instantiated and adds nothing beyond
    /// qualifying the three groups of names.
    /// </summary>
    public static class AliasNames
    {
        /// <summary>
        /// Most values are "Channel_" followed by the member name. The first member's name starts
        /// with an underscore because a C# identifier cannot begin with a digit.
        /// </summary>
        public static class Channels
        {
            /// <summary>
            /// The leading underscore exists only in the C# name. The string itself is
            /// "Channel_3F2_Response", so a text search for this channel must leave the underscore
            /// out.
            /// </summary>
            public const string _3F2_Response = "Channel_3F2_Response";

            /// <summary>
            /// Each response name equals the matching request name below plus "_Response", e.g.
            /// "Channel_UAT_v2" and "Channel_UAT_v2_Response". A StartsWith test on a request name
            /// therefore also matches its response.
            /// </summary>
            public const string UAT_v1_Response = "Channel_UAT_v1_Response";
            public const string UAT_v2_Response = "Channel_UAT_v2_Response";
            public const string UAT_v3_Response = "Channel_UAT_v3_Response";
            public const string UAT_v4_Response = "Channel_UAT_v4_Response";
            /// <summary>
            /// Request names for the four UAT variants. Adding a fifth variant means adding both a
            /// request and a response constant to keep the pairs complete.
            /// </summary>
            public const string UAT_v1 = "Channel_UAT_v1";
            public const string UAT_v2 = "Channel_UAT_v2";
            public const string UAT_v3 = "Channel_UAT_v3";
            public const string UAT_v4 = "Channel_UAT_v4";

            /// <summary>
            /// From here on the channel names stand alone, with no request/response pairing.
            /// </summary>
            public const string BSD_Target_Control = "Channel_BSD_Target_Control";
            public const string CB_Target_Control = "Channel_CB_Target_Control";
            public const string Chip_Revisions = "Channel_Chip_Revisions";

            /// <summary>
            /// The CoPro_ block parallels the TMIB_ block further down: DataRec_State,
            /// DataRec_Time, Error_frequency, Ethernet_Status, Status and Task_Status exist under
            /// both prefixes as separate names. The CF and EF status names differ between them,
            /// e.g. CoPro_CF_Status against TMIB_CF_DATA_Status.
            /// </summary>
            public const string CoPro_DataRec_State = "Channel_CoPro_DataRec_State";
            public const string CoPro_DataRec_Time = "Channel_CoPro_DataRec_Time";
            public const string CoPro_ACC_Modul = "Channel_CoPro_ACC_Modul";
            public const string CoPro_CF_Status = "Channel_CoPro_CF_Status";
            public const string CoPro_Compass_Modul = "Channel_CoPro_Compass_Modul";
            public const string CoPro_EF_Status = "Channel_CoPro_EF_Status";
            public const string CoPro_Error_frequency = "Channel_CoPro_Error_frequency";
            public const string CoPro_Ethernet_Status = "Channel_CoPro_Ethernet_Status";
            public const string CoPro_Gyro_Modul = "Channel_CoPro_Gyro_Modul";
            public const string CoPro_Status = "Channel_CoPro_Status";
            public const string CoPro_Task_Status = "Channel_CoPro_Task_Status";
            public const string CoPro_TSDG_LockDetect = "Channel_CoPro_TSDG_LockDetect";
            public const string CoPro_TSDG_Status = "Channel_CoPro_TSDG_Status";
            /// <summary>
            /// The two rain names use different case in their suffixes ("Rain_Details" and
            /// "RAIN_INFO"). The values keep that case, and .NET string equality is case-sensitive
            /// by default, so any comparison must match it exactly.
            /// </summary>
            public const string DET_Rain_Details = "Channel_DET_Rain_Details";
            public const string DET_RAIN_INFO = "Channel_DET_RAIN_INFO";
            public const string FMSK_Workpar_reglerinfo = "Channel_FMSK_Workpar_reglerinfo";
            public const string Freq_Range_Set = "Channel_Freq_Range_Set";
            public const string Daltefen_System_Info = "Channel_Daltefen_System_Info";
            public const string PLL_Workparset = "Channel_PLL_Workparset";
            public const string Profiler_ID0 = "Channel_Profiler_ID0";
            public const string RaceLogic = "Channel_RaceLogic";
            public const string RCTA_Warnalgo_info = "Channel_RCTA_Warnalgo_info";
            /// <summary>
            /// Four versioned variants, V1 to V4, of one base name. The suffix is an upper-case V
            /// here but a lower-case v in the UAT names above.
            /// </summary>
            public const string Sensor_AdditionalInfos_V1 = "Channel_Sensor_AdditionalInfos_V1";
            public const string Sensor_AdditionalInfos_V2 = "Channel_Sensor_AdditionalInfos_V2";
            public const string Sensor_AdditionalInfos_V3 = "Channel_Sensor_AdditionalInfos_V3";
            public const string Sensor_AdditionalInfos_V4 = "Channel_Sensor_AdditionalInfos_V4";
            public const string Sensor_Setup_Coordinates = "Channel_Sensor_Setup_Coordinates";
            public const string SensorIdent = "Channel_SensorIdent";
            public const string Smartcore_Echo = "Channel_Smartcore_Echo";
            public const string Smartcore_ErrorMsgTyp2 = "Channel_Smartcore_ErrorMsgTyp2";
            public const string Smartcore_Version_Tag = "Channel_Smartcore_Version_Tag";
            public const string System_Data = "Channel_System_Data";
            /// <summary>
            /// TM_Counted_Objects and TM_Relays each have a second form ending in _UMRR_0A_0F. Both
            /// forms are distinct strings, so an exact-match lookup on one never returns the other.
            /// </summary>
            public const string TM_Counted_Objects = "Channel_TM_Counted_Objects";
            public const string TM_Counted_Objects_UMRR_0A_0F = "Channel_TM_Counted_Objects_UMRR_0A_0F";
            public const string TM_HW_Identification = "Channel_TM_HW_Identification";
            public const string TM_Instant_Statistics = "Channel_TM_Instant_Statistics";
            public const string TM_Relays = "Channel_TM_Relays";
            public const string TM_Relays_UMRR_0A_0F = "Channel_TM_Relays_UMRR_0A_0F";
            public const string TM_Statistics = "Channel_TM_Statistics";
            public const string TM_SW_Tag = "Channel_TM_SW_Tag";
            public const string TMIB_DataRec_Statec = "Channel_TMIB_DataRec_State";
            public const string TMIB_DataRec_Time = "Channel_TMIB_DataRec_Time";
            public const string TMIB_CF_DATA_Status = "Channel_TMIB_CF_DATA_Status";
            public const string TMIB_EF_DATA_Status = "Channel_TMIB_EF_DATA_Status";
            public const string TMIB_Error_frequency = "Channel_TMIB_Error_frequency";
            public const string TMIB_Ethernet_Status = "Channel_TMIB_Ethernet_Status";
            public const string TMIB_Lane_System_Info = "Channel_TMIB_Lane_System_Info";
            public const string TMIB_Relay_System_Info = "Channel_TMIB_Relay_System_Info";
            public const string TMIB_Sensor_Status = "Channel_TMIB_Sensor_Status";
            public const string TMIB_Status = "Channel_TMIB_Status";
            public const string TMIB_Task_Status = "Channel_TMIB_Task_Status";
            public const string TMIB_V2_Information = "Channel_TMIB_V2_Information";
            /// <summary>
            /// The Messages class has object message names with matching FRONT_ and REAR_ prefixes,
            /// but nothing in this file links those messages to these channels.
            /// </summary>
            public const string Tracking_Front = "Channel_Tracking_Front";
            public const string Tracking_Rear = "Channel_Tracking_Rear";
            public const string UDT_ID0_Diag_Coordiates = "Channel_UDT_ID0_Diag_Coordiates";
            public const string UDT_ID0_Diag_Errors = "Channel_UDT_ID0_Diag_Errors";
            public const string VEGO_ESTIMATION = "Channel_VEGO_ESTIMATION";
            public const string Vehicle_Data = "Channel_Vehicle_Data";
            public const string Warnalgo = "Channel_Warnalgo";
            public const string Warnalgo_Daltefen = "Channel_Warnalgo_Daltefen";
            /// <summary>
            /// Two parameter-set names, V3 and V5. This class holds no V4 constant between them.
            /// </summary>
            public const string Workpar_PDI_V3 = "Channel_Workpar_PDI_V3";
            public const string Workpar_PDI_V5 = "Channel_Workpar_PDI_V5";

        }

        /// <summary>
        /// Every value here begins with "Message_". For most members that prefix is added to the
        /// member name. The last four members already carry it in their names, so their value
        /// equals the name.
        /// </summary>
        public static class Messages
        {
            /// <summary>
            /// The state messages use two-digit suffixes (_01 to _03) and the time message a
            /// one-digit suffix (_1). A new entry must copy the exact format, e.g. _04 rather than
            /// _4.
            /// </summary>
            public const string TMIB_DataRec_State_01 = "Message_TMIB_DataRec_State_01";
            public const string TMIB_DataRec_State_02 = "Message_TMIB_DataRec_State_02";
            public const string TMIB_DataRec_State_03 = "Message_TMIB_DataRec_State_03";
            public const string TMIB_DataRec_Time_1 = "Message_TMIB_DataRec_Time_1";
            public const string CoPro_DataRec_State_01 = "Message_CoPro_DataRec_State_01";
            public const string CoPro_DataRec_State_02 = "Message_CoPro_DataRec_State_02";
            public const string CoPro_DataRec_State_03 = "Message_CoPro_DataRec_State_03";
            public const string CoPro_DataRec_Time_1 = "Message_CoPro_DataRec_Time_1";
            /// <summary>
            /// Ethernet status messages run from Msg01 to Msg04. The Signals class has field names
            /// for Msg01, Msg02 and Msg04, and none for Msg03.
            /// </summary>
            public const string CoPro_Ethernet_Stat_Msg01 = "Message_CoPro_Ethernet_Stat_Msg01";
            public const string CoPro_Ethernet_Stat_Msg02 = "Message_CoPro_Ethernet_Stat_Msg02";
            public const string CoPro_Ethernet_Stat_Msg03 = "Message_CoPro_Ethernet_Stat_Msg03";
            public const string CoPro_Ethernet_Stat_Msg04 = "Message_CoPro_Ethernet_Stat_Msg04";
            /// <summary>
            /// Object message names combine a side (FRONT or REAR), a part (Control, Data0, Data1
            /// or Header) and an ID suffix. FRONT has only ID0 entries. REAR has ID0 and ID2, with
            /// Data1 only for ID0.
            /// </summary>
            public const string FRONT_Object_Control_ID0 = "Message_FRONT_Object_Control_ID0";
            public const string FRONT_Object_Data0_ID0 = "Message_FRONT_Object_Data0_ID0";
            public const string FRONT_Object_Header_ID0 = "Message_FRONT_Object_Header_ID0";
            public const string REAR_Object_Control_ID0 = "Message_REAR_Object_Control_ID0";
            public const string REAR_Object_Control_ID2 = "Message_REAR_Object_Control_ID2";
            public const string REAR_Object_Data0_ID0 = "Message_REAR_Object_Data0_ID0";
            public const string REAR_Object_Data0_ID2 = "Message_REAR_Object_Data0_ID2";
            public const string REAR_Object_Data1_ID0 = "Message_REAR_Object_Data1_ID0";
            public const string REAR_Object_Header_ID0 = "Message_REAR_Object_Header_ID0";
            public const string REAR_Object_Header_ID2 = "Message_REAR_Object_Header_ID2";
            /// <summary>
            /// Five version-tag message names, Msg01 to Msg05, using the same two-digit numbering
            /// as the Ethernet ones.
            /// </summary>
            public const string SmartcoreVersionTag_Msg01 = "Message_SmartcoreVersionTag_Msg01";
            public const string SmartcoreVersionTag_Msg02 = "Message_SmartcoreVersionTag_Msg02";
            public const string SmartcoreVersionTag_Msg03 = "Message_SmartcoreVersionTag_Msg03";
            public const string SmartcoreVersionTag_Msg04 = "Message_SmartcoreVersionTag_Msg04";
            public const string SmartcoreVersionTag_Msg05 = "Message_SmartcoreVersionTag_Msg05";
            /// <summary>
            /// Setup coordinate messages are numbered MSG0 to MSG2, starting at zero and in
            /// capitals, unlike the Msg01-style names above.
            /// </summary>
            public const string UDT_Setup_Coor_Workpar_MSG0 = "Message_UDT_Setup_Coor_Workpar_MSG0";
            public const string UDT_Setup_Coor_Workpar_MSG1 = "Message_UDT_Setup_Coor_Workpar_MSG1";
            public const string UDT_Setup_Coor_Workpar_MSG2 = "Message_UDT_Setup_Coor_Workpar_MSG2";
            /// <summary>
            /// Raw target names pair Frame0/Frame1 data with Header0/Header1, all for ID0 only.
            /// </summary>
            public const string UMRR_RawTarget_Data_Frame0_ID0 = "Message_UMRR_RawTarget_Data_Frame0_ID0";
            public const string UMRR_RawTarget_Data_Frame1_ID0 = "Message_UMRR_RawTarget_Data_Frame1_ID0";
            public const string UMRR_RawTarget_Header0_ID0 = "Message_UMRR_RawTarget_Header0_ID0";
            public const string UMRR_RawTarget_Header1_ID0 = "Message_UMRR_RawTarget_Header1_ID0";
            /// <summary>
            /// UATv4 response messages: one header name and three target names numbered 1 to 3.
            /// </summary>
            public const string Message_UATv4_Response_Header = "Message_UATv4_Response_Header";
            public const string Message_UATv4_Response_Target_Msg1 = "Message_UATv4_Response_Target_Msg1";
            public const string Message_UATv4_Response_Target_Msg2 = "Message_UATv4_Response_Target_Msg2";
            public const string Message_UATv4_Response_Target_Msg3 = "Message_UATv4_Response_Target_Msg3";
        }

        /// <summary>
        /// Signal values share no prefix and often differ from the member name, e.g.
        /// TMIB_ProductNumber has the value "TMIB_Product_Number". Use the value, not the member
        /// name, when matching text from outside the code.
        /// </summary>
        public static class Signals
        {
            /// <summary>
            /// The member names spell out NumberOf while the values use "Nof", e.g.
            /// TMIB_NumberOfAssignedUMRR maps to "TMIB_Nof_Assigned_UMRR".
            /// </summary>
            public const string TMIB_ID = "TMIB_ID";
            public const string TMIB_ProductNumber = "TMIB_Product_Number";
            public const string TMIB_NumberOfConectedUMRR = "TMIB_Nof_Connected_UMRR";
            public const string TMIB_NumberOfAssignedUMRR = "TMIB_Nof_Assigned_UMRR";

            /// <summary>
            /// Fifteen data-recorder names, from TMIB_DataRec_Version to TMIB_DataRec_Timestamp.
            /// The CoPro_DataRec_ block below repeats the same fifteen suffixes in the same order.
            /// </summary>
            public const string TMIB_DataRec_Version = "TMIB_DataRec_Version";
            public const string TMIB_DataRec_State = "TMIB_DataRec_State";
            public const string TMIB_DataRec_FillLevel = "TMIB_DataRec_FillLevel";
            public const string TMIB_DataRec_ModeState = "TMIB_DataRec_ModeState";
            public const string TMIB_DataRec_EndlessLoop = "TMIB_DataRec_EndlessLoop";
            public const string TMIB_DataRec_StartStop = "TMIB_DataRec_StartStop";
            public const string TMIB_DataRec_Overflow = "TMIB_DataRec_Overflow";
            public const string TMIB_DataRec_AutoSave = "TMIB_DataRec_AutoSave";
            public const string TMIB_DataRec_RecordTimestamp = "TMIB_DataRec_RecordTimestamp";
            public const string TMIB_DataRec_SaveBlockIndex = "TMIB_DataRec_SaveBlockIndex";
            public const string TMIB_DataRec_SaveBlockAddress = "TMIB_DataRec_SaveBlockAddress";
            public const string TMIB_DataRec_PlayBlockIndex = "TMIB_DataRec_PlayBlockIndex";
            public const string TMIB_DataRec_PlayBlockAddress = "TMIB_DataRec_PlayBlockAddress";
            public const string TMIB_DataRec_CANIdent = "TMIB_DataRec_CANIdent";
            public const string TMIB_DataRec_Timestamp = "TMIB_DataRec_Timestamp";

            /// <summary>
            /// Two CoPro members have values that differ from their names: CoPro_ID is
            /// "Coprocessor_ID" and CoPro_Status is "CoPro_Status_Flags". A search for the literal
            /// "CoPro_ID" therefore finds neither.
            /// </summary>
            public const string CoPro_ID = "Coprocessor_ID";
            public const string CoPro_Status = "CoPro_Status_Flags";
            public const string CoPro_DataRec_Version = "CoPro_DataRec_Version";
            /// <summary>
            /// Signals.CoPro_DataRec_State and Channels.CoPro_DataRec_State share a member name but
            /// not a value ("CoPro_DataRec_State" against "Channel_CoPro_DataRec_State"). Always
            /// write the enclosing class to pick the right one.
            /// </summary>
            public const string CoPro_DataRec_State = "CoPro_DataRec_State";
            public const string CoPro_DataRec_FillLevel = "CoPro_DataRec_FillLevel";
            public const string CoPro_DataRec_ModeState = "CoPro_DataRec_ModeState";
            public const string CoPro_DataRec_EndlessLoop = "CoPro_DataRec_EndlessLoop";
            public const string CoPro_DataRec_StartStop = "CoPro_DataRec_StartStop";
            public const string CoPro_DataRec_Overflow = "CoPro_DataRec_Overflow";
            public const string CoPro_DataRec_AutoSave = "CoPro_DataRec_AutoSave";
            public const string CoPro_DataRec_RecordTimestamp = "CoPro_DataRec_RecordTimestamp";
            public const string CoPro_DataRec_SaveBlockIndex = "CoPro_DataRec_SaveBlockIndex";
            public const string CoPro_DataRec_SaveBlockAddress = "CoPro_DataRec_SaveBlockAddress";
            public const string CoPro_DataRec_PlayBlockIndex = "CoPro_DataRec_PlayBlockIndex";
            public const string CoPro_DataRec_PlayBlockAddress = "CoPro_DataRec_PlayBlockAddress";
            public const string CoPro_DataRec_CANIdent = "CoPro_DataRec_CANIdent";
            public const string CoPro_DataRec_Timestamp = "CoPro_DataRec_Timestamp";

            /// <summary>
            /// The unnumbered Ethernet_Stat_Modsig sits beside per-message Modsig names for Msg01,
            /// Msg02 and Msg04.
            /// </summary>
            public const string Ethernet_Stat_Modsig = "Ethernet_Stat_Modsig";
            /// <summary>
            /// The target address appears both as one name and as four parts, P1 to P4. The Msg04
            /// source address below follows the same pattern, but lists its four parts before the
            /// whole-address name.
            /// </summary>
            public const string Ethernet_Stat_Msg01_IP_V4_Target = "Ethernet_Stat_Msg01_IP_V4_Target";
            public const string Ethernet_Stat_Msg01_IP_V4_Target_P1 = "Ethernet_Stat_Msg01_IP_V4_Target_P1";
            public const string Ethernet_Stat_Msg01_IP_V4_Target_P2 = "Ethernet_Stat_Msg01_IP_V4_Target_P2";
            public const string Ethernet_Stat_Msg01_IP_V4_Target_P3 = "Ethernet_Stat_Msg01_IP_V4_Target_P3";
            public const string Ethernet_Stat_Msg01_IP_V4_Target_P4 = "Ethernet_Stat_Msg01_IP_V4_Target_P4";
            public const string Ethernet_Stat_Msg01_Modsig = "Ethernet_Stat_Msg01_Modsig";
            /// <summary>
            /// The subnet mask name is split across two messages: a _low suffix here and a _High
            /// suffix in Msg02. The values keep that differing capitalisation.
            /// </summary>
            public const string Ethernet_Stat_Msg01_Subnetmask_low = "Ethernet_Stat_Msg01_Subnetmask_low";
            public const string Ethernet_Stat_Msg02_Gateway = "Ethernet_Stat_Msg02_Gateway";
            public const string Ethernet_Stat_Msg02_Modsig = "Ethernet_Stat_Msg02_Modsig";
            public const string Ethernet_Stat_Msg02_Subnetmask_High = "Ethernet_Stat_Msg02_Subnetmask_High";
            public const string Ethernet_Stat_Msg04_IP_Source_P1 = "Ethernet_Stat_Msg04_IP_Source_P1";
            public const string Ethernet_Stat_Msg04_IP_Source_P2 = "Ethernet_Stat_Msg04_IP_Source_P2";
            public const string Ethernet_Stat_Msg04_IP_Source_P3 = "Ethernet_Stat_Msg04_IP_Source_P3";
            public const string Ethernet_Stat_Msg04_IP_Source_P4 = "Ethernet_Stat_Msg04_IP_Source_P4";
            public const string Ethernet_Stat_Msg04_IP_V4_Source = "Ethernet_Stat_Msg04_IP_V4_Source";
            public const string Ethernet_Stat_Msg04_Modsig = "Ethernet_Stat_Msg04_Modsig";
            public const string Ethernet_Stat_Msg04_Port = "Ethernet_Stat_Msg04_Port";

            /// <summary>
            /// Nineteen version-tag names, each starting with "SmartcoreVersionTag_" in both the
            /// member name and the value.
            /// </summary>
            public const string SmartcoreVersionTag_CAN_Baudrate = "SmartcoreVersionTag_CAN_Baudrate";
            public const string SmartcoreVersionTag_Compiler_Type = "SmartcoreVersionTag_Compiler_Type";
            public const string SmartcoreVersionTag_Configuration = "SmartcoreVersionTag_Configuration";
            public const string SmartcoreVersionTag_Default_CAN_ID = "SmartcoreVersionTag_Default_CAN_ID";
            public const string SmartcoreVersionTag_Default_Interface = "SmartcoreVersionTag_Default_Interface";
            public const string SmartcoreVersionTag_Expro = "SmartcoreVersionTag_Expro";
            public const string SmartcoreVersionTag_Interim_Release_Tag1 = "SmartcoreVersionTag_Interim_Release_Tag1";
            public const string SmartcoreVersionTag_Interim_Release_Tag2 = "SmartcoreVersionTag_Interim_Release_Tag2";
            public const string SmartcoreVersionTag_Main_Release_Tag1 = "SmartcoreVersionTag_Main_Release_Tag1";
            public const string SmartcoreVersionTag_Main_Release_Tag2 = "SmartcoreVersionTag_Main_Release_Tag2";
            public const string SmartcoreVersionTag_Main_Release_Tag3 = "SmartcoreVersionTag_Main_Release_Tag3";
            public const string SmartcoreVersionTag_Mode_Signal1 = "SmartcoreVersionTag_Mode_Signal1";
            public const string SmartcoreVersionTag_Password_Option = "SmartcoreVersionTag_Password_Option";
            public const string SmartcoreVersionTag_POE_Option = "SmartcoreVersionTag_POE_Option";
            public const string SmartcoreVersionTag_Release_Type = "SmartcoreVersionTag_Release_Type";
            public const string SmartcoreVersionTag_RS485_Baudrate = "SmartcoreVersionTag_RS485_Baudrate";
            public const string SmartcoreVersionTag_Start_Pattern = "SmartcoreVersionTag_Start_Pattern";
            public const string SmartcoreVersionTag_Start_Time = "SmartcoreVersionTag_Start_Time";
            public const string SmartcoreVersionTag_Tag_Type = "SmartcoreVersionTag_Tag_Type";

            /// <summary>
            /// Unprefixed names, mostly equal to their member names. Short generic values such as
            /// "Result" or "CRC" carry no device or message hint, so the channel or message they
            /// belong to cannot be read from the string itself.
            /// </summary>
            public const string BufferCount = "BufferCount";
            public const string CycleDuration = "CycleDuration";
            public const string DeviceID = "DeviceID";
            public const string FitError = "FitError";
            public const string GeomagneticField = "GeomagneticField";
            public const string GyroTemperature = "GyroTemperature";
            public const string NoiseLeveldB = "NoiseLeveldB";
            public const string NumberOfSamples = "NumberOfSamples";
            public const string Result = "Result";
            /// <summary>
            /// ErrorFlag is one of the few members here whose value differs from its name: the
            /// value has an underscore, "Error_Flag".
            /// </summary>
            public const string ErrorFlag = "Error_Flag";
            public const string CRC = "CRC";
            public const string Interference = "Interference";
            public const string ParAction = "ParAction";
            public const string ParNo = "ParNo";
            public const string ParType = "ParType";
            public const string Pitch = "Pitch";
            public const string Roll = "Roll";
            public const string Tilt = "Tilt";
            public const string Yaw = "Yaw";
            public const string SUB_MODE = "SUB_MODE";
            public const string Task_Number = "Task_Number";
            public const string Temperature = "Temperature";
            /// <summary>
            /// Unlike every neighbour, this value contains spaces instead of underscores, "Tracking
            /// Sensor ID0". It must be written exactly so wherever it is compared.
            /// </summary>
            public const string Tracking_Sensor_ID0 = "Tracking Sensor ID0";
            /// <summary>
            /// Four ID names numbered 0 to 3 with no separator before the digit, followed by a sync
            /// name.
            /// </summary>
            public const string UMRRID0 = "UMRRID0";
            public const string UMRRID1 = "UMRRID1";
            public const string UMRRID2 = "UMRRID2";
            public const string UMRRID3 = "UMRRID3";
            public const string UMRRSyncChannel = "UMRRSyncChannel";

            /// <summary>
            /// Every value in this block begins with "Object_" except Track_ID. Several repeat the
            /// word, as in "Object_Object_ID".
            /// </summary>
            public const string Track_ID = "Track_ID";
            public const string Object_Cycle_Count = "Object_Cycle_Count";
            public const string Object_Cycle_Duration = "Object_Cycle_Duration";
            public const string Object_Mode_Signal0 = "Object_Mode_Signal0";
            public const string Object_Mode_Signal1 = "Object_Mode_Signal1";
            public const string Object_Number_Of_Messages = "Object_Number_Of_Messages";
            public const string Object_Number_Of_Objects = "Object_Number_Of_Objects";
            public const string Object_Object_Type = "Object_Object_Type";
            public const string Object_Object_Class = "Object_Object_Class";
            public const string Object_Object_Diagnose = "Object_Object_Diagnose";
            public const string Object_Object_ID = "Object_Object_ID";
            public const string Object_Object_Length = "Object_Object_Length";
            public const string Object_Object_Number = "Object_Object_Number";
            public const string Object_Object_Time = "Object_Object_Time";
            public const string Object_Sensor_ID = "Object_Sensor_ID";
            public const string Object_x_Point1 = "Object_x_Point1";
            public const string Object_x_Speed = "Object_x_Speed";
            public const string Object_y_Point1 = "Object_y_Point1";
            public const string Object_y_Speed = "Object_y_Speed";

            /// <summary>
            /// Each angle appears twice, with _deg and _rad suffixes, for both az and el. The four
            /// UMRR_Sync_ names further down form their own sub-prefix.
            /// </summary>
            public const string UMRR_Angle_az_deg = "UMRR_Angle_az_deg";
            public const string UMRR_Angle_az_rad = "UMRR_Angle_az_rad";
            public const string UMRR_Angle_el_deg = "UMRR_Angle_el_deg";
            public const string UMRR_Angle_el_rad = "UMRR_Angle_el_rad";
            public const string UMRR_Cycle_Duration = "UMRR_Cycle_Duration";
            public const string UMRR_Mode_Signal1 = "UMRR_Mode_Signal1";
            public const string UMRR_Number_Of_Objects = "UMRR_Number_Of_Objects";
            public const string UMRR_Object_Number = "UMRR_Object_Number";
            public const string UMRR_Range = "UMRR_Range";
            public const string UMRR_Sensor_ID = "UMRR_Sensor_ID";
            public const string UMRR_Sensor_Mode = "UMRR_Sensor_Mode";
            public const string UMRR_Sensor_State = "UMRR_Sensor_State";
            public const string UMRR_Sigma_Angle_az = "UMRR_Sigma_Angle_az";
            public const string UMRR_Sigma_Angle_el = "UMRR_Sigma_Angle_el";
            public const string UMRR_Sigma_Range = "UMRR_Sigma_Range";
            public const string UMRR_Sigma_Speed = "UMRR_Sigma_Speed";
            public const string UMRR_Speed_radial = "UMRR_Speed_radial";
            public const string UMRR_Sync_Sensor_Mode = "UMRR_Sync_Sensor_Mode";
            public const string UMRR_Sync_Sensor_Sub_Mode = "UMRR_Sync_Sensor_Sub_Mode";
            public const string UMRR_Sync_Sync_ID = "UMRR_Sync_Sync_ID";
            public const string UMRR_Sync_Time = "UMRR_Sync_Time";
            public const string UMRR_Target_Pfa = "UMRR_Target_Pfa";

            /// <summary>
            /// Four further UMRR_ names kept apart from the block above, following the same prefix
            /// convention.
            /// </summary>
            public const string UMRR_Amplitude = "UMRR_Amplitude";
            public const string UMRR_RCS = "UMRR_RCS";
            public const string UMRR_NoiseLevel = "UMRR_NoiseLevel";
            public const string UMRR_Object_Class = "UMRR_Object_Class";

            /// <summary>
            /// The values of ByteOrder and PortByteOrder contain "Body", giving "BodyByteOrder" and
            /// "PortBodyByteOrder", which their member names leave out.
            /// </summary>
            public const string ByteOrder = "BodyByteOrder";
            public const string PortByteOrder = "PortBodyByteOrder";
            public const string UATVersion = "UATVersion";
            public const string SourceDeviceID = "SourceDeviceID";
            /// <summary>
            /// Number_Of_Objects and Object_Number are unprefixed and distinct from the similarly
            /// worded Object_ and UMRR_ names above, so each is a separate key.
            /// </summary>
            public const string Number_Of_Objects = "Number_Of_Objects";
            public const string MessageType = "MessageType";
            public const string Object_Number = "Object_Number";
            public const string UATID = "UATID";
            /// <summary>
            /// Lower-camel-case names, each built from the C# type keyword it is named after.
            /// </summary>
            public const string intVal = "intVal";
            public const string floatVal = "floatVal";
            /// <summary>
            /// DataFormat has the same text as the DataFormat enum in BasicsJSONParsed.cs, but this
            /// constant is only a string and not tied to that enum.
            /// </summary>
            public const string DataFormat = "DataFormat";
            public const string Dimension = "Dimension";
            public const string Index1 = "Index1";
            public const string Index2 = "Index2";
            /// <summary>
            /// The three Instruction members drop that word from their values: "Request",
            /// "Response" and "DataType". The last of these equals the name of the DataType enum.
            /// </summary>
            public const string InstructionRequest = "Request";
            public const string InstructionResponse = "Response";
            public const string InstructionDataType = "DataType";
            /// <summary>
            /// The remaining value-holder names. Together with intVal and floatVal above, they make
            /// seven such names.
            /// </summary>
            public const string ulongVal = "ulongVal";
            public const string uintVal = "uintVal";
            public const string ushortVal = "ushortVal";
            public const string byteVal = "byteVal";
            public const string sbyteVal = "sbyteVal";
        }
    }
}
