/*
 * Declares the numeric codes used for CAN data: data format, value type, unit and channel trigger
 * enums, plus integer constants for coprocessor parameter numbers, action numbers and indication
 * flag masks. The enums use short or UInt16 as their underlying type, so new values must fit those
 * ranges. The flag constants are powers of two, so combining them with bitwise OR keeps each flag
 * distinct.
 */
using System;
namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// INTEL and LITTLE_ENDIAN share 0, and MOTOROLA and BIG_ENDIAN share 1, so each pair compares
    /// equal. Enum.ToString on such a value may return either alias, so do not rely on the printed
    /// name.
    /// </summary>
    public enum DataFormat : short
    {
        INTEL = 0,
        MOTOROLA = 1,
        LITTLE_ENDIAN = 0,
        BIG_ENDIAN = 1,
        VOLATILE = 2
    }

    /// <summary>
    /// SP_INT32 and SP_UINT32 are aliases of SP_INTEGER (0) and SP_UINTEGER (3). Unknown is -1,
    /// which the signed short base allows.
    /// </summary>
    public enum DataType : short
    {
        SP_INTEGER = 0,
        SP_INT32 = (SP_INTEGER),
        SP_FLOAT = 1,
        SP_STRING = 2,
        SP_UINTEGER = 3,
        SP_UINT32 = (SP_UINTEGER),
        SP_MODE = 4,
        SP_IEEE754FLOAT = 5,
        SP_IEEE754DOUBLE = 6,
        SP_INT8 = 7,
        SP_INT16 = 8,
        SP_INT64 = 9,
        SP_UINT8 = 10,
        SP_UINT16 = 11,
        SP_UINT64 = 12,

        // Types of their own other versions of this enum add.
        Unknown = -1,
        Bool = 13,
        // Names the grid views use.
        UFixed16 = 14,
        SFixed22 = 15,
    }

    /// <summary>
    /// Units are numbered 0 to 38 without gaps, so the next new unit would take 39 to keep the
    /// sequence.
    /// </summary>
    public enum DataUnit : short
    {
        NONE = 0,
        _m = 1,
        _km = 2,
        _s = 3,
        _ms = 4,
        _us = 5,
        _ns = 6,
        _mi_s = 7,
        _m_per_s = 8,
        _km_per_h = 9,
        _deg_per_s = 10,
        _rad_per_s = 11,
        _deg = 12,
        _rad = 13,
        _dB = 14,
        _g = 15,
        _dBm = 16,
        _Hz = 17,
        _kHz = 18,
        _MHz = 19,
        _GHz = 20,
        _V = 21,
        _degC = 22,
        _percent = 23,
        _m_per_s_sq = 24,
        _rad_sq = 25,
        _deg_sq = 26,
        _m_sq = 27,
        _W = 28,
        _mW = 29,
        _m_sq_per_s_sq = 30,
        _A = 31,
        _mA = 32,
        _x = 33,

        // Units of their own other versions of this enum add.
        TIME_SEC = 34,
        EPOCH_TIME_MILI_SEC = 35,
        EPOCH_TIME_NANO_SEC = 36,
        EPOCH_TIME_PICO_SEC = 37,
        // Flags shown in hex by the grid views.
        StatusFlags = 38,
    }

    public enum ChannelTriggerMode : UInt16
    {
        Legacy = 0,
        ChannelComplete = 1,
    }

    /// <summary>
    /// The top-level values are all 61 or below, while the Action values start at 260, so the two
    /// sets never overlap.
    /// </summary>
    static public class CoproParameter
    {
        //signals directly as Paraction
        public const int PureAction = 0;
        public const int SaveToEEPROM = 30;
        public const int ActivateCalibration = 16;
        public const int ResetCalibration = 51;
        public const int SaveCalibration = 50;
        public const int ActivateCompassOutput = 54;
        public const int Restart = 6;
        public const int StatusOutputFlags = 37;
        public const int StartRecord = 60;
        public const int StartPlayback = 61;

        static public class Action
        {
            public const int Control = 260;
            public const int Playback = 262;
            public const int RTC = 263;
            public const int Ethernet = 264;
            public const int Common = 265;
            public const int RelayMap = 266;
            public const int Settings = 267;
            public const int DataRecorderFilter = 268;
            public const int CompassAvailability = 298;
            public const int Extended = 1000;
        }

        static public class Values
        {
            /* Indication flags value
               * This is the value which Coproccessor shall send */
            public const int DeviceIDOffset = 52;
            public const int FlagsNone = 0;
            public const int FlagsStatus = 1;
            public const int FlagsTime = 2;
            public const int FlagsFWVersion = 4;
            public const int FlagsSN = 8;
            public const int FlagsTemperature = 16;
            public const int FlagsEthernetStatus = 32;
            public const int FlagsTaskStatus = 128;
            public const int FlagsDataRecorderStatus = 4096;//bit 12
            /// <summary>
            /// Worked example: FlagsStatus|FlagsTime|FlagsFWVersion|FlagsSN is 1|2|4|8 = 15.
            /// FlagsRecorder adds FlagsDataRecorderStatus: 4096|15 = 4127.
            /// </summary>
            public const int FlagsBase = 15;// 8 & 4 & 2 & 1 
            public const int FlagsRecorder = 4127; // 4096 + 15
            /// <summary>
            /// 7 is 1|2|4, that is Status, Time and FWVersion, or FlagsBase without FlagsSN.
            /// </summary>
            public const int FlagsCompassActive = 7;


        }
    }
}
