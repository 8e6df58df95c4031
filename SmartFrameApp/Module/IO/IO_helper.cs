using System;
using SmartFrame.Basic;

namespace SmartFrame.App.Module.IO
{
    //This is a helper for IOAdapter for ALP Communication
    #region ENUMS
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(ResourceEnumConverter))]
    [LocalizableDescription(typeof(ApplicationProtocolType), "ApplicationProtocolType")]
    [LocalizableDisplayName(typeof(ApplicationProtocolType), "ApplicationProtocolType")]
    public enum ApplicationProtocolType
    {
        /// <summary>
        /// No member has value 0, so an unassigned field holds 0 rather than Undefined. Undefined
        /// is -1, which is 0xFF as an unsigned byte.
        /// </summary>
        Undefined = -1,             //unsigned 0xFF 
        SMS_CANv1 = 1,              //unsigned 0x01   (RGU)SMS CAN protocol. Depr. 
        /// <summary>
        /// Kept so that values 2 and 3 are not reused. Browsable(false) hides them from property
        /// grids.
        /// </summary>
        [Obsolete]
        [System.ComponentModel.Browsable(false)] // coder should not use that enum, its to old
        ATXMega_SDLC = 2,           //unsigned 0x02   (MCU)Protocol for SDLC interface. Depr. 
        [Obsolete]
        [System.ComponentModel.Browsable(false)] // coder should not use that enum, its to old
        STG = 3,                    //depr.
        SMS_CANv2 = 4,              //unsigned 0x04   (RGU)current SMS CAN protocol
        RADAR_Debug = 5,            //unsigned 0x05   (MCU)Radar searchtree functions
        LogMessage = 6,             //unsigned 0x06   (MCU)Logging of String Messages
        Alive = 7,                  //unsigned 0x07   (MCU)Alive-Request/Response 
        PortData = 8,               //unsigned 0x08   Raw Protocol on SDLC interface
        Interview = 9,              //depr TMIB communcation at moxa
        RESTMsg = 99,               //unsigned 0x99   REST message over ethernet, mostly used for SaphirX communication
        SMS_DLL = 10,               // SMS protocol through the device's own DLL
        TMIB14229 = 11,
        GenericCAN2TMIB = 12,
        SMSR994H = 13,
        SMSR994S = 14,
        // Plain CAN frames (the download view registers Ethernet buses for it).
        CAN = 15,
        // Devices the TMEM configurator registers.
        TMEM = 16,
        TMIB = 17,
    }

    public enum CANMessageType
    {
        /// <summary>
        /// UATLastMessage is -1, which keeps it outside the regular message types 0 to 3.
        /// </summary>
        UATLastMessage = -1,
        Undefined = 0,
        SetToDownload = 1,
        DownloadCommand = 2,
        DownloadDataMessage = 3,
        // Names the gateway modules (HW_MoxaOnCell, HW_SMSEthernet) use: Error and Upload lie
        // below Undefined.
        Error = -2,
        Upload = -3,
    }

    #endregion

    #region Structs
    //specialized from CDBasicCAN Message
    public struct CDRNGMessageFrame
    {
        /// <summary>
        /// Marshaled as sequential fields with default packing. The five 4-byte fields take 20
        /// bytes and CanMessage adds 8, reaching 28. Four padding bytes then align
        /// LocalRefTimeCounter to offset 32, for 40 bytes in total.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
        public System.Int32 DataType;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public System.UInt32 Cantime;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
        public System.Int32 CanBus;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public System.UInt32 CanId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
        public System.Int32 DataLength;
        /// <summary>
        /// The marshaler expects exactly 8 bytes here, and an array shorter than 8 makes marshaling
        /// throw.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
        public System.Byte[] CanMessage;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)]
        public System.Int64 LocalRefTimeCounter;
    }
    #endregion

    #region doppler hardware extension
    public enum DGHWSelectEnum
    {
        XTSDG_000000 = 0,
        XTSDG_010000 = 1,
        KTSDG_010000 = 2,
        KTSDG_010001 = 3,
        KTSDG_020000 = 4,
        WTSDG_000000 = 5,
        WTSDG_020000 = 6,
        TSDG_000X00 = 7,
        TSDG_01XXXX = 8,
        KT_VROS = 9
    };

    public enum DGHWFreqBandEnum
    {
        K_Band = 0,
        V_Band = 1,
        W_Band = 2,
    }

    /// <summary>
    /// Backed by uint, so each command is a 32-bit unsigned code. Codes run without gaps from 0 to
    /// 23, and each Get/Set pair is adjacent, e.g. GetRCS 9 and SetRCS 10.
    /// </summary>
    public enum DopplerV2SpecificCommand : uint
    {
        GetSynthesizerFrequency = 0,
        IfSwitchGet             = 1, // Specific for old RF Board, will be ignored by AMM based HW.
        IfSwitchSet             = 2, // Specific for old RF Board, will be ignored by AMM based HW.
        PllLockDetect           = 3, // Specific for old RF Board, will be ignored by AMM based HW.
        SetCan                  = 4,
        SetIpAddress            = 5,
        CheckHwCompatibility    = 6, // Will read FW-Version and KT_VROS specific HW-Rev., so far it was implemented in CDA now it will be part of the FW,
                                     // Specific for old DopplerDGN, will be ignored by AMM based HW.
        WriteConfigFile = 7,        // RFU
        ReadConfigFile = 8,         // RFU
        GetRCS = 9,                 
        SetRCS = 10,
        GetVelocity = 11,
        SetVelocity = 12,
        GetDistance = 13,
        SetDistance = 14,
        GetSetupDistance = 15,
        SetSetupDistance = 16,
        GetFirmwareVersion_KT_VROS = 17,    // Specific for new AMM based RF-Bord. KT_VROSe
        GetHardwareVersionError_KT_VROS = 18,
        GetPossibleRCS_KT_VROS = 19,
        GetPossibleDistances_KT_VROS = 20,
        GetIFOutCalibration_KT_VROS = 21,
        GetInitialSetup = 22,
        RestartServer = 23
    }
    #endregion
}
