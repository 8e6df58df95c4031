// Stand-in for Softing's CAN Layer 2 .NET library (CANL2dotNET over canL2.dll). No Softing
// interface is present here: the channel list is empty, no channel name can be opened, and calls on
// a channel that was not opened answer -104 (no answer from the hardware); no event is ever raised.
// Only the members the callers use are present.
namespace CANL2dotNET
{
    /// <summary>Entry of the channel list.</summary>
    public class CHDSNAPSHOT
    {
        public string ChannelName = "";
        public uint u32DeviceType;
    }

    /// <summary>Bus configuration of a channel in FIFO mode.</summary>
    public class L2CONFIG
    {
        public int s32Prescaler;
        public int s32Sjw;
        public int s32Tseg1;
        public int s32Tseg2;
        public int s32Sam;
        public int s32AccCodeStd;
        public int s32AccMaskStd;
        public int s32AccCodeXtd;
        public int s32AccMaskXtd;
        public int s32OutputCtrl;
        public int bEnableAck;
        public int bEnableErrorframe;
    }

    /// <summary>Content of a driver event: a received frame or a bus state.</summary>
    public class PARAM_CLASS
    {
        public int Can;
        public uint Ident;
        public int DataLength;
        public byte[] RCV_data = new byte[8];
        public uint Time;
        public int Bus_state;
    }

    public delegate void CANEventHandler(PARAM_CLASS param, int type);

    public class CANL2Channel
    {
        private const int NoHardwareAnswer = -104;
        private const int WrongChannelName = -536215523;

        public event CANEventHandler CANEvent;

        /// <summary>Writes the number of channels to count; the list is empty here.</summary>
        public int CANL2_get_all_CAN_channels(ref uint count, ref CHDSNAPSHOT[] channels)
        {
            count = 0;
            channels = new CHDSNAPSHOT[0];
            return 0;
        }

        public int INIL2_intitialize_channel(string channelName) => WrongChannelName;

        public int INIL2_close_channel() => NoHardwareAnswer;

        public int CANL2_initialize_fifo_mode(L2CONFIG config) => NoHardwareAnswer;

        public int CANL2_init_signals(int signals, int level) => NoHardwareAnswer;

        public int CANL2_send_data(uint ident, int extended, int dataLength, byte[] data) => NoHardwareAnswer;

        public int CANL2_read_rcv_fifo_level() => 0;

        public int CANL2_read_xmt_fifo_level() => 0;
    }
}
