namespace SmartFrame
{
    /// <summary>
    /// Values are frequencies in hertz, so _75MHz is 75,000,000. Unknown is 0 because no real
    /// bandwidth is zero hertz.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(SmartFrame.Basic.ResourceEnumConverter))]
    public enum Bandwidth
    {
        Unknown = 0,
        _75MHz = 75000000,
        _150MHz = 150000000,
    }

    /// <summary>
    /// Marked serializable, so stored data holds these numbers. Keep existing values when adding
    /// members.
    /// </summary>
    [System.Serializable]
    public enum CommunicationType
    {
        UNDEFINED = 0,
        CAN = 1,
        RS485 = 2,
        ETHERNET = 3,
        VIRTUAL = 4,
        SMS_ETHERNET = 5,
        REST = 6,
    }

    /// <summary>
    /// Both negative values mean there is no usable device type. Real types start at 0.
    /// </summary>
    public enum CoreDeviceType
    {
        Invalid = -2,
        Unknown = -1,
        UMRR = 0,
        TMIB = 1,
        UMRRNEW = 2,
        BUMPER = 3,
    }

    public interface IDevice : IBusDevice
    {
        UnitType UnitType { get; }
        CommunicationType CommunicationType { get; }
        bool IsCoProcessorPossible { get; }
        bool isTMIBSensor { get; }
    }

    /// <summary>
    /// Invalid and Unknown stay negative so every real platform has a value of 0 or more. PC is 0,
    /// and the next new platform would be 15.
    /// </summary>
    public enum PlatformType
    {
        Invalid = -2,
        Unknown = -1,
        PC = 0,
        TMS320C2812 = 1,
        C32 = 2,
        TMS320F28x35 = 3,
        TMS320C6727 = 4,
        TMS320C667x = 5,
        LM3S9B96 = 6,
        TMS320C6657 = 7,
        ATXMega_128A1U = 8,
        MPC5775K = 9,
        AM335x_Cortex_A8 = 10,
        S32R274 = 11,
        ToBeDefined_A1 = 12,
        S32R294_A4 = 13,
        S32R294_A7 = 14,
    }

    /// <summary>
    /// Numbered without gaps from 0 to 121, so a new beam type takes 122.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(SmartFrame.Basic.ResourceEnumConverter))]
    public enum SensorBeamTypes
    {
        Unknown = 0,
        UNDEFINED = Unknown,
        AntennaType29 = 1,
        AntennaType29_13 = 2,
        AntennaType30 = 3,
        AntennaType30_13 = 4,
        AntennaType31 = 5,
        AntennaType31_13 = 6,
        AntennaType32 = 7,
        AntennaType32_13 = 8,
        AntennaType29plus = 9,
        AntennaType32plus = 10,
        AntennaType38_20 = 11,
        AntennaType38_13 = 12,
        AntennaType39_20 = 13,
        AntennaType39_13 = 14,
        AntennaType40_20 = 15,
        AntennaType40_13 = 16,
        AntennaTypeTest = 17,
        AntennaBeam1 = 18,
        AntennaBeam2 = 19,
        AntennaBeam3 = 20,
        AntennaBeam4 = 21,
        AntennaBeam5 = 22,
        AntennaBeam6 = 23,
        AntennaBeam7 = 24,
        AntennaBeam8 = 25,
        AntennaBeam9 = 26,
        AntennaBeam10 = 27,
        AntennaType41R_20 = 28,
        AntennaType41R_13 = 29,
        AntennaType41L_20 = 30,
        AntennaType41L_13 = 31,
        AntennaType42_20 = 32,
        AntennaType42_13 = 33,
        AntennaType43_20 = 34,
        AntennaType43_13 = 35,
        AntennaType44_HighPower_WF2 = 36,
        AntennaType44_LowPower_WF2 = 37,
        AntennaType45_HighPower_WF2 = 38,
        AntennaType45_LowPower_WF2 = 39,
        AntennaType45x_20 = 40,
        AntennaType45x_13 = 41,
        AntennaType146 = 42,
        AntennaType146_Straight = 43,
        AntennaType46 = 44,
        AntennaType132_W1 = 45,
        AntennaType132_W0 = 46,
        AntennaType153 = 47,
        AntennaType153_Straight = 48,
        AntennaType48_HighPower = 49,
        AntennaType48_LowPower = 50,
        AntennaType48_HighPower_W1 = 51,
        AntennaType48_LowPower_W1 = 52,
        AntennaType48_HighPower_W2 = 53,
        AntennaType48_LowPower_W2 = 54,
        AntennaType44_HighPower_WF2ES = 55,
        AntennaType44_LowPower_WF2ES = 56,
        AntennaType44_HighPower_WF2EN = 57,
        AntennaType44_LowPower_WF2EN = 58,
        AntennaType45_HighPower_WF2ES = 59,
        AntennaType45_LowPower_WF2ES = 60,
        AntennaType45_HighPower_WF2EN = 61,
        AntennaType45_LowPower_WF2EN = 62,
        /// <summary>
        /// Obsolete members keep their numbers so that 63 to 66 are not reused for other beam
        /// types.
        /// </summary>
        [System.Obsolete]
        AntennaType44_HighPower_W3 = 63,
        [System.Obsolete]
        AntennaType44_LowPower_W3 = 64,
        [System.Obsolete]
        AntennaType45_HighPower_W3 = 65,
        [System.Obsolete]
        AntennaType45_LowPower_W3 = 66,
        AntennaType44_HighPower_WF1E = 67,
        AntennaType44_LowPower_WF1E = 68,
        AntennaType45_HighPower_WF1E = 69,
        AntennaType45_LowPower_WF1E = 70,
        AntennaType48_HighPower_W6 = 71,
        AntennaType48_LowPower_W6 = 72,
        AntennaType48lite_LowPower_W0 = 73,
        AntennaType48lite_HighPower_W0 = 74,
        AntennaType48lite_LowPower_W1 = 75,
        AntennaType48lite_HighPower_W1 = 76,
        AntennaType49_HighPower = 77,
        AntennaType49_LowPower = 78,
        AntennaType152_W0 = 79,
        AntennaType152_W1 = 80,
        AntennaType152_W2 = 81,
        AntennaType152_W3 = 82,
        AntennaType152_W4 = 83,
        AntennaType171_W0 = 84,
        AntennaType171_W1 = 85,
        AntennaType171_W2 = 86,
        AntennaType171_W3 = 87,
        AntennaType171_W4 = 88,
        AntennaType171_W0_79GHz = 89,
        AntennaType171_W1_79GHz = 90,
        AntennaType171_W2_79GHz = 91,
        AntennaType171_W3_79GHz = 92,
        AntennaType171_W4_79GHz = 93,
        AntennaType172_W0 = 94,
        AntennaType172_W1 = 95,
        AntennaType169_W0 = 96,
        AntennaType169_W1 = 97,
        AntennaType169_W2 = 98,
        AntennaType169_W3 = 99,
        AntennaType169_W0_R = 100,
        AntennaType169_W1_R = 101,
        AntennaType44_HighPower_WF1 = 102,
        AntennaType44_LowPower_WF1 = 103,
        AntennaType45_HighPower_WF1 = 104,
        AntennaType45_LowPower_WF1 = 105,
        AntennaType157_W0 = 106,
        AntennaType184_W0 = 107,
        AntennaType184_W1 = 108,
        AntennaType164_W0 = 109,
        AntennaType164_W1 = 110,
        AntennaType164_MR_W1 = 111,
        AntennaType169_MR_W0 = 112,
        AntennaType169_mrr_W0 = 113,
        AntennaType171_MR_W1 = 114,
        AntennaType171_MR_SPEED = 115,
        AntennaType171_MR_DUAL = 116,
        AntennaType150 = 117,
        AntennaType48_HighPowerPlus = 118,
        AntennaType31_Color_Interleaved = 119,
        AntennaType32_Slot = 120,
        AntennaType35 = 121,
    }

    /// <summary>
    /// Values are set by hand and are not in declaration order. For example, UMRR_9 is 0 while
    /// UMRR_0A is 1.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(SmartFrame.Basic.ResourceEnumConverter))]
    public enum UnitType
    {
        Unknown = -1,
        UMRR_0A = 1,
        UMRR_9 = 0,
        UMRR_0C = 2,
        UMRR_0F = 3,
        TMIB = 4,
        Bumper = 5,
        UMRR_10 = 6,
        TMIB_V2 = 7,
        UMRR_88 = 8,
        SRO = 9,
        UMRR_11 = 10,
        UMRR_89 = 11,
        Moxa = 12,
        TMIB_V3 = 13,
        CRO = 14,
        UMRR_12 = 18,
        UMRR_96 = 96,
        UMRR_9D = 157,
        UMRR_A4 = 164,
        UMRR_9F = 159,
        /// <summary>
        /// COM_HUB has the same value, 13, as TMIB_V3. Once stored or compared the two are equal,
        /// and converting 13 back to text may give either name.
        /// </summary>
        COM_HUB = 13,
        UMRR_A1 = 161,
        UMRR_A7 = 167,
        // Names other versions of this enum use.
        UNKNOWN = Unknown,
        unknVendorUnit = Unknown,
        Invalid = Unknown,
        TMIB_UMRRv1 = TMIB,
        TMIB_UMRRv2_A123 = TMIB_V2,
        UMRR_11_BPLUS = UMRR_11,
        UMRR_11E = UMRR_12,
        UMRR_90T = UMRR_A1,
        UMRR_0C_BPLUS = UMRR_A4,
        UMRR_0E = UMRR_A7,
        CEM = 200,
        ASSWL = 201,
        Undefined = Unknown,
        TM11 = UMRR_11,
        TMA4 = UMRR_A4,
        TMA7 = UMRR_A7,
        antipedrestraint = UMRR_A4,
        airbag = UMRR_A7,
        RadarIPS2_RIO = UMRR_A1,
        DataPro = 300,
        MQB = 301,
        MQBCIP = 302,
        RadarIPS_Lite = 303,
        SAT1_A = 304,
        SAT_A_IDC = 305,
        TM5_uRR = 306,
        UMRR_0B = 307,
        UMRR_3 = 308,
        S_DatabusType_NONE = 320,
        S_DatabusType_USER_PC = 321,
        S_DatabusType_TELEMOTION = 322,
        S_DatabusType_APPLICATION = 323,
        S_DatabusType_APP_LINE = 324,
        S_DatabusType_APP_LINE_REMOTE = 325,
        S_DatabusType_COMPID_REMOTE = 326,
        S_DatabusType_KL_15_REMOTE = 327,
        S_DatabusType_APPENDIX_3 = 328,
        S_DatabusType_APPENDIX_5 = 329,
        S_DatabusType_LSS_REMOTE = 330,
    }
}
