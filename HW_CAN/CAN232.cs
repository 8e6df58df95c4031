/*
 * Drives one or more CANUSB adapters as CAN channels and gives each adapter its own
 * LawicelChannelData. OpenCANInterfaceLocked lists the adapters and builds the channel list.
 * InitializeChannelLocked then opens each channel and registers that channel's receive callback,
 * after which SendMessageLocked packs outgoing frames for the driver. Received frames go through
 * the channel's callback to the AddMessage delegate and refresh its LastReceivedDataTimestamp. A
 * 10 ms timer started in Initialize checks that timestamp and raises an error frame for any
 * channel idle longer than 10 seconds. CloseCANInterfaceLocked closes the channel handles and
 * stops that timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Timers;
using SmartFrame.Modules.HW.CAN;
using SmartFrame.App.Manager;
using SmartFrame.App.Forms.Connection;
using System.Runtime.CompilerServices;
using SmartFrame.App.IO;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.HW.CAN.Properties;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.CAN.Controls;
using SmartFrame.App.Settings.Module.HW;

namespace SmartFrame.Modules.HW.CAN
{
    /// <summary>
    /// Works with LawicelChannelData. Channels of any other CANHWStatusChannelData type are skipped
    /// by the watchdog and by close, and are refused by InitializeChannelLocked.
    /// </summary>
    public class CAN232 : CANBase
    {
        /// <summary>
        /// Receive watchdog. Initialize enables it and hooks receiveTimer_Tick, and
        /// CloseCANInterfaceLocked stops it and unhooks the handler, so the next Initialize
        /// subscribes only once.
        /// </summary>
        private System.Timers.Timer NoDataTimer { get; set; } = new System.Timers.Timer();

        // Konstruktor
        public CAN232(object lockObj, CANSettings settings)
            : base(lockObj, settings)
        {
            StatusData.Name = "Lawicel CANUSB";
        }

#pragma warning disable IDE1006 // Benennungsstile
        /// <summary>
        /// Runs on a timer thread every 10 ms. Each channel either gets an error frame for silence,
        /// or has its Pending and ERROR flags cleared.
        /// </summary>
        private void receiveTimer_Tick(object sender, ElapsedEventArgs e)
#pragma warning restore IDE1006 // Benennungsstile
        {
            foreach (var channelData in StatusData.ChannelData)
            {
                var lawicelChannelData = channelData as LawicelChannelData;
                if (lawicelChannelData == null)
                {
                    continue;
                }

                // LastReceivedDataTimestamp is set from Environment.TickCount in the receive
                // callback, so 1000 * 10 is a 10 second silence window.
                if (ThreadUtils.TimeoutOccured(lawicelChannelData.LastReceivedDataTimestamp, 1000 * 10))
                {
                    try
                    {
                        // On timeout the flags below are left untouched. An exception from the
                        // error-frame path is reported and the loop moves on to the next channel.
                        ErrorFrameOccured(lawicelChannelData);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                        continue;
                    }
                }

                // Reached only when the channel has received data within the window. Any earlier
                // error state clears as soon as frames arrive again.
                lawicelChannelData.State &= ~ConnectionState.Pending;
                lawicelChannelData.State &= ~ConnectionState.ERROR;
            }
        }

        // CAN Start, will only funciton with only one Card connected
        protected override bool OpenCANInterfaceLocked()
        {
            // A repeated open first closes the channels that already exist, so their driver
            // handles are released before the adapters are listed again.
            if (StatusData.ChannelData.Count > 0)
            {
                CloseCANInterface();
            }

            StatusData.State = ConnectionState.NONE;
            try
            {
                var s = new StringBuilder(32);
                // Returns the number of adapters and writes the first adapter's name into s, using
                // a 32-character buffer. Zero or a negative count ends the open with
                // StatusData.State left at NONE.
                int lawicelAdaptersCount = Lawicel.CANUSB.canusb_getFirstAdapter(s, 32);

                if (lawicelAdaptersCount <= 0)
                {
                    
                    return false;
                }

                // Channel i takes the timing of bus DeviceChannelIndexOffset + i. For example,
                // with offset 2 and three adapters, buses 2, 3 and 4 are used.
                var canTiming = Settings.GetTimingForBus(StatusData.DeviceChannelIndexOffset);
                if (canTiming == null)
                {
                    ErrorManager.Warning(String.Format(Resources.str_NotEnoughTimingsDefined, StatusData.DeviceChannelIndexOffset, StatusData.Name));
                }
                // A channel without timing is still added, but with state ERROR instead of OPEN,
                // so InitializeChannelLocked will refuse it.
                var channelData = new LawicelChannelData(0, canTiming, AddMessage, TimingHelper);
                channelData.Name = s.ToString();
                channelData.State = canTiming != null ? ConnectionState.OPEN : ConnectionState.ERROR;
                StatusData.ChannelData.Add(channelData);

                // Adapters after the first come from canusb_getNextAdapter. When that call returns
                // 0 or less, no channel is added for that i, but the loop goes on.
                for (var i = 1; i < lawicelAdaptersCount; i++)
                {
                    canTiming = Settings.GetTimingForBus(StatusData.DeviceChannelIndexOffset + i);
                    if (canTiming == null)
                    {

                        ErrorManager.Warning(String.Format(Resources.str_NotEnoughTimingsDefined, StatusData.DeviceChannelIndexOffset + i, StatusData.Name));
                    }
                    s = new StringBuilder(32);
                    if (Lawicel.CANUSB.canusb_getNextAdapter(s, 32) > 0)
                    {
                        channelData = new LawicelChannelData(i, canTiming, AddMessage, TimingHelper);
                        channelData.Name = s.ToString();
                        channelData.State = canTiming != null ? ConnectionState.OPEN : ConnectionState.ERROR;
                        StatusData.ChannelData.Add(channelData);
                    }
                }

                // The interface is marked OPEN even when some channels have no timing. The error
                // state is carried by each channel.
                StatusData.State |= ConnectionState.OPEN;
                return true;
            }
            catch (Exception ex)
            {
                // Failures become a false return plus an internal-error text in LastErrorString.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
                ErrorMsg(-1, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The watchdog starts only after the base initialization succeeds.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                NoDataTimer.Enabled = true;
                NoDataTimer.Interval = 10;
                NoDataTimer.Elapsed += receiveTimer_Tick;

                return true;
            }
            return false;
        }

        protected override bool InitializeChannelLocked(CANHWStatusChannelData channelData)
        {
            // Only channels that OpenCANInterfaceLocked marked OPEN, meaning they had timing, can
            // be initialized.
            if (!(channelData is LawicelChannelData lawicelChannel) || !lawicelChannel.State.HasFlag(ConnectionState.OPEN))
            {
                return false;
            }

            //Check if channel is already initialized
            if (lawicelChannel.State.HasFlag(ConnectionState.INITIALIZED))
            {
                // An INITIALIZED channel is closed first, so re-initialization opens a fresh
                // handle instead of stacking a second one.
                CloseChannelLocked(lawicelChannel);
            }

            HandleTimingSupport(lawicelChannel);

            // The driver receives the bit rate as whole kbit/s in text form. For example, 500000
            // becomes "500" and 125000 becomes "125".
            var baudrate = (lawicelChannel.Timing.Baudrate / 1000).ToString();
            const uint mask = 9;

            // A handle greater than zero counts as success. Any other value returns false and
            // leaves the channel not INITIALIZED.
            lawicelChannel.DeviceHandle = Lawicel.CANUSB.canusb_Open(lawicelChannel.Name, baudrate, 0, 0xffffffff, mask);
            if (lawicelChannel.DeviceHandle > 0)
            {
                lawicelChannel.State |= ConnectionState.INITIALIZED;
                // The delegate is held in the channel's CANCallback property, so it stays
                // referenced for as long as the driver may call it.
                Lawicel.CANUSB.canusb_setReceiveCallBack(lawicelChannel.DeviceHandle, lawicelChannel.CANCallback);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same path as the first initialization, which closes an already initialized handle before
        /// reopening it.
        /// </summary>
        protected override bool ReInitializeChannelLocked(CANHWStatusChannelData channelData)
        {
            return InitializeChannelLocked(channelData);
        }

        /// <summary>
        /// Returns -2 when no matching open channel exists, -3 when it is not initialized, -1 when
        /// the driver write fails, and 0 on success.
        /// </summary>
        protected override int SendMessageLocked(CANData sendMessage)
        {
            // The frame's CAN number is matched against the channel Index assigned at open, which
            // is the adapter position.
            var lawicelChannel = StatusData.ChannelData.FirstOrDefault(a => a.Index == sendMessage.CAN) as LawicelChannelData;

            if (lawicelChannel == null || !lawicelChannel.State.HasFlag(ConnectionState.OPEN))
            {
                return -2;
            }

            if (!lawicelChannel.State.HasFlag(ConnectionState.INITIALIZED))
            {
                return -3;
            }

            Lawicel.CANUSB.CANMsg canMsg;
            canMsg = new Lawicel.CANUSB.CANMsg();

            canMsg.id = sendMessage.Ident;
            canMsg.len = (byte)sendMessage.DataLength;
            canMsg.data = 0;

            // Byte i is stored at bits i*8 of the 64-bit data field, little-endian. For example,
            // the bytes 0x11, 0x22 give 0x2211. ReceiveMessgesCallback unpacks it the same way.
            for (var i = 0; i < canMsg.len; i++)
            {
                canMsg.data = canMsg.data + ((UInt64)sendMessage.Data[i] << (i * 8));
            }

            canMsg.timestamp = (uint)sendMessage.CANTime;
            // The driver returns 1 for success. Any other value is treated as a failure.
            var error = Lawicel.CANUSB.canusb_Write(lawicelChannel.DeviceHandle, ref canMsg);

            // handling error codes
            if (1 != error)
            {
                // -5 is reported as a full transmit FIFO. Both failure branches return -1 and
                // differ only in the text written to LastErrorString.
                if (-5 == error)
                {
                    ErrorMsg(-1, "FIFO full. Can't send message."); //can't send CAN Message
                    return -1;
                }
                ErrorMsg(-2, "Failed to send message.");
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Each channel is closed whether or not an earlier one failed. A failed close marks only
        /// that channel as ERROR.
        /// </summary>
        protected override void CloseCANInterfaceLocked()
        {
            var closedChannels = new List<CANHWStatusChannelData>();
            foreach (var channelData in StatusData.ChannelData)
            {
                var lawicelChannel = channelData as LawicelChannelData;
                if (lawicelChannel != null && CloseChannelLocked(lawicelChannel))
                {
                    closedChannels.Add(lawicelChannel);
                }
            }

            // No Channel left -> mark Status as disconnected
            StatusData.State &= ~ConnectionState.INITIALIZED;
            // Stopping the watchdog here prevents error frames for channels that were closed on
            // purpose.
            NoDataTimer.Stop();
            NoDataTimer.Elapsed -= receiveTimer_Tick;
        }

        /// <summary>
        /// A driver return of 1 means success and clears the Transmit flag; on failure the
        /// channel loses Transmit and is marked Error.
        /// </summary>
        private bool CloseChannelLocked(LawicelChannelData lawicelChannel)
        {
            var error = Lawicel.CANUSB.canusb_Close(lawicelChannel.DeviceHandle);
            if (1 == error)
            {
                lawicelChannel.State &= ~ConnectionState.INITIALIZED;
                return true;
            }
            // INITIALIZED is cleared even when the driver refuses the close, so a later
            // initialization will not try to close this handle again.
            lawicelChannel.State &= ~ConnectionState.INITIALIZED;
            lawicelChannel.State |= ConnectionState.ERROR;
            ErrorMsg(error, "");
            return false;
        }

        // Errormeldung
        private void ErrorMsg(int errorCode, string txt)
        {
            // Nur für Softwarefehler, die nicht interpretiert werden können
            switch (errorCode)
            {
                // Internal Error
                case -1:
                    LastErrorString = Resources.string_Error + txt;
                    break;
                // Read Error
                case -2:
                    LastErrorString = Resources.string_Error + txt;
                    break;
                // No Connection to the USB CAN
                case -3:
                    LastErrorString = Resources.string_Error + txt;
                    break;
                // no Error
                case 0:
                    break;

                default:
                    // Driver codes are shown as hex, left-aligned in 8 characters. For example, 5
                    // becomes "0x5" followed by padding. Codes 0 leave LastErrorString unchanged.
                    LastErrorString = String.Format(Resources.string_Error + " 0x{0,-8:X}\n", errorCode);
                    break;
            }
        }

        protected override void GetBufferLevelLocked()
        {
            
        }
    }

    /// <summary>
    /// Per-adapter channel state. It holds the driver handle, the receive delegate registered with
    /// the driver, and the sinks that received frames are passed to.
    /// </summary>
    public class LawicelChannelData : CANHWStatusChannelData
    {
        private uint deviceHandle;
        private Action<CANData> addMessage;
        private RealTimeIO timingHelper;

        public uint DeviceHandle
        {
            get { return deviceHandle; }
            set
            {
                if (deviceHandle != value)
                {
                    deviceHandle = value;
                    NotifyPropertyChanged("DeviceHandle");
                }
            }
        }

        public LawicelChannelData(int index, SmartFrame.App.Module.HW.CAN.CANTiming timing, Action<CANData> addDataCallback, RealTimeIO timingHelper)
            : base(index, false, timing)
        {
            AddMessage = addDataCallback;
            TimingHelper = timingHelper;
            // Binds the receive delegate once per channel, so frames carry this channel's Index.
            CANCallback = ReceiveMessgesCallback;
        }

        public Action<CANData> AddMessage
        {
            get { return this.addMessage;}
            set
            {
                if (this.addMessage != value)
                {
                    this.addMessage = value;
                    NotifyPropertyChanged("AddMessage");
                }
            }
        }

        public RealTimeIO TimingHelper
        {
            get { return this.timingHelper; }
            set
            {
                if(this.timingHelper != value)
                {
                    this.timingHelper = value;
                    NotifyPropertyChanged("TimingHelper");
                }
            }
        }

        public Lawicel.CANUSB.CANMsgCallbackDef CANCallback { get; set; }

        /// <summary>
        /// Called by the driver for each received frame. It unpacks the frame into a new CANData,
        /// stamps it with host time, hands it to AddMessage and then refreshes the watchdog
        /// timestamp.
        /// </summary>
        private void ReceiveMessgesCallback(ref Lawicel.CANUSB.CANMsgCallback msg)
        {
            if (IsDisposed)
            {
                return;
            }

            CANData canRxBuffer = new CANData();
            canRxBuffer.CAN = Index;

            canRxBuffer.CANTime = msg.timestamp;

            // Copies only the first len bytes, up to 8, from the packed 64-bit data. The remaining
            // bytes of Data stay as CANData created them.
            for (int i = 0; i < 8; i++)
            {
                if (i < msg.len)
                {
                    canRxBuffer.Data[i] = (byte)((msg.data >> (i * 8)) & 0xff);
                }
            }

            canRxBuffer.DataLength = msg.len;
            canRxBuffer.Ident = msg.id;
            canRxBuffer.ReadReturnValue = 1;

            var timestamp = 0L; 
            // Without a TimingHelper the host time stays 0.
            TimingHelper?.GetCurrentHostTimeStamp(ref timestamp);
            canRxBuffer.HostTime = timestamp;
            AddMessage?.Invoke(canRxBuffer);
            State &= ~ConnectionState.Pending;
            // This is the value receiveTimer_Tick compares against its 10 second window.
            LastReceivedDataTimestamp = Environment.TickCount;
        }

        /// <summary>
        /// Dropping the delegates on disposal, together with the IsDisposed check in the callback,
        /// stops frames from being forwarded after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    TimingHelper = null;
                    CANCallback = null;
                    AddMessage = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
