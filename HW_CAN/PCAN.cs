using System;
using System.Linq;
using System.Threading;
using Peak.Can.Basic;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Modules.HW.CAN.Properties;

namespace SmartFrame.Modules.HW.CAN
{
    /// <summary>
    /// Driver for Peak PCAN-USB adapters through PCAN-Basic: one channel per available USB channel.
    /// A classic channel is set up with the bus timing registers BTR0/BTR1, an FD channel with a
    /// bit rate string; one receive thread waits on the channels' receive events and drains them.
    /// </summary>
    internal class PCAN : CANBase
    {
        /// <summary>
        /// PCAN-Basic numbers the USB channels from PCAN_USBBUS1 on.
        /// </summary>
        private const int MaxUSBChannels = 16;

        private volatile bool isCancelled;

        public PCAN(object lockObj, CANSettings settings)
            : base(lockObj, settings)
        {
            StatusData.Name = "PCAN";
        }

        /// <summary>
        /// Adds the available channels; a channel without a timing is added in the Error state and
        /// is not initialized. Returns false when no channel is available.
        /// </summary>
        protected override bool OpenCANInterfaceLocked()
        {
            StatusData.State = ConnectionState.NONE;

            for (int i = 0; i < MaxUSBChannels; i++)
            {
                ushort handle = (ushort)(PCANBasic.PCAN_USBBUS1 + i);
                uint condition;
                if (PCANBasic.GetValue(handle, TPCANParameter.PCAN_CHANNEL_CONDITION, out condition) != TPCANStatus.PCAN_ERROR_OK
                    || condition != PCANBasic.PCAN_CHANNEL_AVAILABLE)
                {
                    continue;
                }

                // Timings are looked up by the bus number the application sees.
                int index = StatusData.ChannelData.Count;
                App.Module.HW.CAN.CANTiming timing = Settings.GetTimingForBus(StatusData.DeviceChannelIndexOffset + index);
                if (timing == null)
                {
                    ErrorManager.Warning(string.Format(Resources.str_NotEnoughTimingsDefined, StatusData.DeviceChannelIndexOffset + index, StatusData.Name));
                }

                uint features;
                PCANBasic.GetValue(handle, TPCANParameter.PCAN_CHANNEL_FEATURES, out features);
                StatusData.ChannelData.Add(new PCANChannelData(index, handle, (features & PCANBasic.FEATURE_FD_CAPABLE) != 0, timing)
                {
                    Name = "PCAN-USB " + (i + 1),
                    State = timing != null ? ConnectionState.OPEN : ConnectionState.ERROR
                });
            }

            if (StatusData.ChannelData.Count == 0)
            {
                return false;
            }

            StatusData.State |= ConnectionState.OPEN;
            isCancelled = false;
            var channels = StatusData.ChannelData.OfType<PCANChannelData>().ToList();
            new Thread(() => RXThread(channels)) { Name = "RXThread PCAN", IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// An FD channel runs in FD mode only when its timing enables FD.
        /// </summary>
        private static bool IsFD(PCANChannelData channel)
        {
            return channel.IsFDSupported && channel.Timing.IsFDEnabled;
        }

        /// <summary>
        /// The registers of a 16 MHz SJA1000, whose time quantum clock CANTiming uses:
        /// BTR0 = (SJW - 1) &lt;&lt; 6 | (prescaler - 1), BTR1 = (TSeg2 - 1) &lt;&lt; 4 | (TSeg1 - 1),
        /// single sampling. 500k (prescaler 1, SJW 2, TSeg1 8, TSeg2 7) gives 0x4067.
        /// </summary>
        internal static ushort GetBTR0BTR1(App.Module.HW.CAN.CANTiming timing)
        {
            int btr0 = ((timing.SJW - 1) & 0x03) << 6 | ((timing.Prescaler - 1) & 0x3F);
            int btr1 = ((timing.TSeg2 - 1) & 0x07) << 4 | ((timing.TSeg1 - 1) & 0x0F);
            return (ushort)(btr0 << 8 | btr1);
        }

        /// <summary>
        /// Bit rate string of an FD channel: the clock, then the nominal and the data phase registers.
        /// </summary>
        internal static string GetBitrateFD(App.Module.HW.CAN.CANTiming timing)
        {
            return $"f_clock={App.Module.HW.CAN.CANTiming.Clock},nom_brp={timing.Prescaler},nom_tseg1={timing.TSeg1},nom_tseg2={timing.TSeg2},nom_sjw={timing.SJW}," +
                $"data_brp={timing.PrescalerData},data_tseg1={timing.TSeg1Data},data_tseg2={timing.TSeg2Data},data_sjw={timing.SJWData}";
        }

        /// <summary>
        /// Sets the channel up with its timing; a channel set up before is released first.
        /// </summary>
        protected override bool InitializeChannelLocked(CANHWStatusChannelData channelData)
        {
            if (!(channelData is PCANChannelData channel) || !channel.State.HasFlag(ConnectionState.OPEN))
            {
                return false;
            }

            HandleTimingSupport(channel);

            if (channel.State.HasFlag(ConnectionState.INITIALIZED))
            {
                PCANBasic.Uninitialize(channel.Handle);
                channel.State &= ~ConnectionState.INITIALIZED;
            }

            TPCANStatus status = IsFD(channel)
                ? PCANBasic.InitializeFD(channel.Handle, GetBitrateFD(channel.Timing))
                : PCANBasic.Initialize(channel.Handle, GetBTR0BTR1(channel.Timing));
            if (status == TPCANStatus.PCAN_ERROR_OK)
            {
                status = PCANBasic.SetReceiveEvent(channel.Handle, channel.ReceiveEvent);
            }

            if (status != TPCANStatus.PCAN_ERROR_OK)
            {
                LastErrorString = channel.Name + ": " + status;
                channel.State |= ConnectionState.NotInitialized;
                return false;
            }

            channel.State |= ConnectionState.INITIALIZED;
            channel.State &= ~ConnectionState.NotInitialized;
            return true;
        }

        protected override bool ReInitializeChannelLocked(CANHWStatusChannelData channelData)
        {
            return InitializeChannelLocked(channelData);
        }

        /// <summary>
        /// Sends on the channel whose Index is sendMessage.CAN. Returns 0 on success and -2 when the
        /// channel is unknown or not set up, a classic frame is longer than 8 bytes, or the driver
        /// refuses the frame.
        /// </summary>
        protected override int SendMessageLocked(CANData sendMessage)
        {
            var channel = StatusData.ChannelData.FirstOrDefault(a => a.Index == sendMessage.CAN) as PCANChannelData;
            if (channel == null || !channel.State.HasFlag(ConnectionState.INITIALIZED))
            {
                return -2;
            }

            TPCANMessageType type = sendMessage.Ident > 0x7FF ? TPCANMessageType.PCAN_MESSAGE_EXTENDED : TPCANMessageType.PCAN_MESSAGE_STANDARD;
            int length = Math.Min(sendMessage.DataLength, sendMessage.Data.Length);
            TPCANStatus status;
            if (IsFD(channel))
            {
                // With OnlySendClassicCan the frame goes out as a classic frame.
                bool useFD = !Settings.OnlySendClassicCan;
                if (useFD)
                {
                    type |= TPCANMessageType.PCAN_MESSAGE_FD;
                    if (channel.Timing.Baudrate != channel.Timing.BaudrateData)
                    {
                        type |= TPCANMessageType.PCAN_MESSAGE_BRS;
                    }
                }
                int dlc = GetDLCFromLength(length, useFD);
                var msg = new TPCANMsgFD { ID = sendMessage.Ident, MSGTYPE = type, DLC = (byte)dlc, DATA = new byte[64] };
                Array.Copy(sendMessage.Data, msg.DATA, Math.Min(length, GetLengthFromDLC(dlc)));
                status = PCANBasic.WriteFD(channel.Handle, ref msg);
            }
            else
            {
                if (length > 8)
                {
                    return -2;
                }
                var msg = new TPCANMsg { ID = sendMessage.Ident, MSGTYPE = type, LEN = (byte)length, DATA = new byte[8] };
                Array.Copy(sendMessage.Data, msg.DATA, length);
                status = PCANBasic.Write(channel.Handle, ref msg);
            }

            return status == TPCANStatus.PCAN_ERROR_OK ? 0 : -2;
        }

        /// <summary>
        /// Ends the receive thread and releases the channels.
        /// </summary>
        protected override void CloseCANInterfaceLocked()
        {
            isCancelled = true;
            foreach (var channel in StatusData.ChannelData.OfType<PCANChannelData>())
            {
                if (channel.State.HasFlag(ConnectionState.INITIALIZED))
                {
                    PCANBasic.Uninitialize(channel.Handle);
                    channel.State &= ~ConnectionState.INITIALIZED;
                }
                channel.ReceiveEvent.Set();
            }
            StatusData.State = ConnectionState.NONE;
        }

        protected override void GetBufferLevelLocked()
        {
        }

        /// <summary>
        /// Waits up to 1 s for a receive event of any channel, then drains every channel.
        /// </summary>
        private void RXThread(System.Collections.Generic.List<PCANChannelData> channels)
        {
            WaitHandle[] events = channels.Select(a => (WaitHandle)a.ReceiveEvent).ToArray();
            while (!isCancelled)
            {
                WaitHandle.WaitAny(events, 1000);
                foreach (var channel in channels)
                {
                    while (!isCancelled && channel.State.HasFlag(ConnectionState.INITIALIZED) && Receive(channel))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads one frame of the channel into the receive buffer; false when none was waiting.
        /// </summary>
        private bool Receive(PCANChannelData channel)
        {
            uint ident;
            TPCANMessageType type;
            byte[] data;
            ulong timestamp;
            if (IsFD(channel))
            {
                TPCANMsgFD msg;
                if (PCANBasic.ReadFD(channel.Handle, out msg, out timestamp) != TPCANStatus.PCAN_ERROR_OK)
                {
                    return false;
                }
                ident = msg.ID;
                type = msg.MSGTYPE;
                data = new byte[GetLengthFromDLC(msg.DLC)];
                Array.Copy(msg.DATA, data, data.Length);
            }
            else
            {
                TPCANMsg msg;
                TPCANTimestamp time;
                if (PCANBasic.Read(channel.Handle, out msg, out time) != TPCANStatus.PCAN_ERROR_OK)
                {
                    return false;
                }
                ident = msg.ID;
                type = msg.MSGTYPE;
                data = new byte[msg.LEN];
                Array.Copy(msg.DATA, data, data.Length);
                timestamp = time.TotalMicroseconds;
            }

            // Frames of up to 8 bytes go on as classic CAN when FD frames are not wanted (some
            // PCAN devices send their debug data as FD frames).
            bool isFDFrame = type.HasFlag(TPCANMessageType.PCAN_MESSAGE_FD) && (data.Length > 8 || !Settings.OnlySendClassicCan);
            CANData message = isFDFrame ? new CANFDData() : new CANData();
            message.Ident = ident;
            message.CAN = channel.Index;
            message.CANTime = timestamp;
            message.DataLength = data.Length;
            message.Data = data;

            if (type.HasFlag(TPCANMessageType.PCAN_MESSAGE_ERRFRAME))
            {
                ErrorFrameOccured(channel);
                message.ReadReturnValue = (int)ReadReturnValues.CAN_Error;
            }
            else
            {
                message.ReadReturnValue = (int)(type.HasFlag(TPCANMessageType.PCAN_MESSAGE_RTR) ? ReadReturnValues.RTR : ReadReturnValues.NewData);
            }

            long hostTime = 0;
            TimingHelper?.GetCurrentHostTimeStamp(ref hostTime);
            message.HostTime = hostTime;

            AddMessage(message);
            channel.LastReceivedDataTimestamp = Environment.TickCount;
            return true;
        }
    }

    /// <summary>
    /// PCAN channel: the driver's channel handle and the event the driver signals on receipt.
    /// </summary>
    public class PCANChannelData : CANHWStatusChannelData
    {
        public ushort Handle { get; }

        public AutoResetEvent ReceiveEvent { get; } = new AutoResetEvent(false);

        public PCANChannelData(int index, ushort handle, bool isFDSupported, App.Module.HW.CAN.CANTiming timing)
            : base(index, isFDSupported, timing)
        {
            Handle = handle;
        }
    }
}
