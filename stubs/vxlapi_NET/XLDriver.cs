// Stand-in for Vector's XL driver library (vxlapi_NET over vxlapi.dll). No Vector hardware is
// present here: the driver opens and reports a configuration with no channels, so no port can be
// opened; calls on a port answer XL_ERR_INVALID_PORT and a receive queue is always empty. Only the
// members the callers use are present.
namespace vxlapi_NET
{
    public static class XLDefine
    {
        public enum XL_Status { XL_SUCCESS, XL_ERR_QUEUE_IS_EMPTY, XL_ERR_INVALID_PORT, XL_ERROR }

        public enum XL_BusTypes : uint { XL_BUS_TYPE_CAN }

        public enum XL_AC_Flags : uint { XL_ACTIVATE_NONE }

        public enum XL_HardwareType { XL_HWTYPE_VIRTUAL }

        public enum XL_TransceiverType { XL_TRANSCEIVER_TYPE_NONE }

        [System.Flags]
        public enum XL_BusCapabilities : uint { XL_BUS_COMPATIBLE_CAN = 1, XL_BUS_ACTIVE_CAP_CAN = 2 }

        [System.Flags]
        public enum XL_ChannelCapabilities : uint { XL_CHANNEL_FLAG_CANFD_ISO_SUPPORT = 1 }

        public enum XL_InterfaceVersion : uint { XL_INTERFACE_VERSION, XL_INTERFACE_VERSION_V4 }

        public enum XL_EventTags : byte { XL_RECEIVE_MSG, XL_CHIP_STATE, XL_TRANSMIT_MSG }

        [System.Flags]
        public enum XL_MessageFlags : ushort
        {
            XL_CAN_MSG_FLAG_ERROR_FRAME = 1,
            XL_CAN_MSG_FLAG_OVERRUN = 2,
            XL_CAN_MSG_FLAG_REMOTE_FRAME = 4,
            XL_CAN_MSG_FLAG_TX_COMPLETED = 8
        }

        /// <summary>CAN FD data length codes: 0 to 8 are byte counts, 9 to 15 stand for 12 to 64 bytes.</summary>
        public enum XL_CANFD_DLC : byte
        {
            DLC_CAN_8BYTES = 8,
            DLC_CAN_12BYTES = 9,
            DLC_CAN_16BYTES = 10,
            DLC_CAN_20BYTES = 11,
            DLC_CAN_24BYTES = 12,
            DLC_CAN_32BYTES = 13,
            DLC_CAN_48BYTES = 14,
            DLC_CAN_64BYTES = 15
        }

        public enum XL_CANFD_RX_EventTags : ushort { XL_CAN_EV_TAG_RX_OK = 1, XL_CAN_EV_TAG_RX_ERROR, XL_CAN_EV_TAG_CHIP_STATE }

        public enum XL_CANFD_TX_EventTags : ushort { XL_CAN_EV_TAG_TX_MSG }

        [System.Flags]
        public enum XL_CANFD_TX_MessageFlags : uint { XL_CAN_TXMSG_FLAG_EDL = 1, XL_CAN_TXMSG_FLAG_BRS = 2 }
    }

    public static class XLClass
    {
        public class xl_channel_config
        {
            public string name = "";
            public XLDefine.XL_HardwareType hwType;
            public ulong channelMask;
            public XLDefine.XL_ChannelCapabilities channelCapabilities;
            public XLDefine.XL_BusCapabilities channelBusCapabilities;
            public XLDefine.XL_TransceiverType transceiverType;
            public uint transceiverState;
        }

        public class xl_driver_config
        {
            public uint dllVersion;
            public uint channelCount;
            public xl_channel_config[] channel = new xl_channel_config[0];
        }

        public class xl_can_msg
        {
            public uint id;
            public XLDefine.XL_MessageFlags flags;
            public ushort dlc;
            public byte[] data = new byte[8];
        }

        public class xl_tag_data
        {
            public xl_can_msg can_Msg = new xl_can_msg();
        }

        public class xl_event
        {
            public XLDefine.XL_EventTags tag;
            public ulong timeStamp;
            public xl_tag_data tagData = new xl_tag_data();
        }

        public class xl_chip_params
        {
            public uint bitrate;
            public byte sjw;
            public byte tseg1;
            public byte tseg2;
            public byte sam;
        }

        public class XLcanFdConf
        {
            public uint arbitrationBitRate;
            public uint sjwAbr;
            public uint tseg1Abr;
            public uint tseg2Abr;
            public uint dataBitRate;
            public uint sjwDbr;
            public uint tseg1Dbr;
            public uint tseg2Dbr;
        }

        public class XL_CAN_TX_MSG
        {
            public uint canId;
            public XLDefine.XL_CANFD_TX_MessageFlags msgFlags;
            public XLDefine.XL_CANFD_DLC dlc;
            public byte[] data = new byte[64];
        }

        public class XLcanTxEvent
        {
            public XLDefine.XL_CANFD_TX_EventTags tag;
            public XL_CAN_TX_MSG tagData = new XL_CAN_TX_MSG();
        }

        public class XL_CAN_EV_RX_MSG
        {
            public uint canId;
            public XLDefine.XL_CANFD_DLC dlc;
            public byte[] data = new byte[64];
        }

        public class XL_CAN_RX_TAG_DATA
        {
            public XL_CAN_EV_RX_MSG canRxOkMsg = new XL_CAN_EV_RX_MSG();
        }

        public class XLcanRxEvent
        {
            public ushort tag;
            public ulong timeStamp;
            public XL_CAN_RX_TAG_DATA tagData = new XL_CAN_RX_TAG_DATA();
        }
    }

    /// <summary>The driver of a PC with no Vector hardware: it opens, lists no channel and opens no port.</summary>
    public class XLDriver
    {
        private bool isOpen;

        public XLDefine.XL_Status XL_OpenDriver()
        {
            isOpen = true;
            return XLDefine.XL_Status.XL_SUCCESS;
        }

        public XLDefine.XL_Status XL_CloseDriver()
        {
            isOpen = false;
            return XLDefine.XL_Status.XL_SUCCESS;
        }

        /// <summary>
        /// Unlike the real driver, which fills the configuration with the channels of the installed
        /// Vector hardware, this stub always reports zero channels once XL_OpenDriver has been
        /// called, and XL_ERROR before that.
        /// </summary>
        public XLDefine.XL_Status XL_GetDriverConfig(ref XLClass.xl_driver_config driverConfig)
        {
            if (!isOpen)
            {
                return XLDefine.XL_Status.XL_ERROR;
            }
            driverConfig.channelCount = 0;
            driverConfig.channel = new XLClass.xl_channel_config[0];
            return XLDefine.XL_Status.XL_SUCCESS;
        }

        public string XL_GetErrorString(XLDefine.XL_Status status)
        {
            return status.ToString();
        }

        /// <summary>
        /// The real call opens a port and grants access to the channels in accessMask; this stub
        /// ignores every argument, grants no permission and always answers XL_ERR_INVALID_PORT, so
        /// the port-based calls below never get a valid handle.
        /// </summary>
        public XLDefine.XL_Status XL_OpenPort(ref int portHandle, string appName, ulong accessMask, ref ulong permissionMask, uint rxQueueSize,
            XLDefine.XL_InterfaceVersion interfaceVersion, XLDefine.XL_BusTypes busType)
        {
            permissionMask = 0;
            return XLDefine.XL_Status.XL_ERR_INVALID_PORT;
        }

        public XLDefine.XL_Status XL_ClosePort(int portHandle) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_CanRequestChipState(int portHandle, ulong accessMask) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_SetNotification(int portHandle, ref int eventHandle, int queueLevel) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_ResetClock(int portHandle) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_ActivateChannel(int portHandle, ulong accessMask, XLDefine.XL_BusTypes busType, XLDefine.XL_AC_Flags flags) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_DeactivateChannel(int portHandle, ulong accessMask) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_CanSetChannelParams(int portHandle, ulong accessMask, XLClass.xl_chip_params chipParams) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_CanFdSetConfiguration(int portHandle, ulong accessMask, XLClass.XLcanFdConf canFdConf) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_CanTransmit(int portHandle, ulong accessMask, XLClass.xl_event xlEvent) => XLDefine.XL_Status.XL_ERR_INVALID_PORT;

        public XLDefine.XL_Status XL_CanTransmitEx(int portHandle, ulong accessMask, ref uint messageCountSent, XLClass.XLcanTxEvent txEvent)
        {
            messageCountSent = 0;
            return XLDefine.XL_Status.XL_ERR_INVALID_PORT;
        }

        /// <summary>
        /// Unlike the real driver, which hands back queued events, both receive calls answer
        /// XL_ERR_QUEUE_IS_EMPTY for any handle and leave the event untouched, so a receive loop
        /// here never gets a frame.
        /// </summary>
        public XLDefine.XL_Status XL_Receive(int portHandle, ref XLClass.xl_event xlEvent) => XLDefine.XL_Status.XL_ERR_QUEUE_IS_EMPTY;

        public XLDefine.XL_Status XL_CanReceive(int portHandle, ref XLClass.XLcanRxEvent xlEvent) => XLDefine.XL_Status.XL_ERR_QUEUE_IS_EMPTY;

        public XLDefine.XL_Status XL_GetReceiveQueueLevel(int portHandle, ref int queueLevel)
        {
            queueLevel = 0;
            return XLDefine.XL_Status.XL_ERR_INVALID_PORT;
        }
    }
}
