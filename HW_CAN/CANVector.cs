/*
 * Drives a Vector XL CAN interface. OpenCANInterfaceLocked opens the driver, then opens a port and
 * notification event for each CAN-capable hardware channel that has a timing, and starts a receive
 * thread for each. InitializeChannelLocked then programs the bit timing, and SendMessageLocked
 * transmits frames. The receive thread drains the driver queue into the base class's message
 * buffer through ReceiveCAN or ReceiveCANFD. All instances share one static XLDriver. Channel
 * state flags (OPEN, INITIALIZED, NotInitialized, ERROR) are set and cleared here and by the
 * receive thread.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.HW.CAN;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.CAN.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using SmartFrame.App.Module.IO;
using vxlapi_NET;

namespace SmartFrame.Modules.HW.CAN
{
    /// <summary>
    /// Uses classic CAN or CAN FD calls per channel, depending on whether the channel's timing
    /// enables FD and the hardware reports ISO CAN FD support.
    /// </summary>
    internal class CANVector : CANBase
    {
        /// <summary>
        /// Static, so every CANVector instance opens, configures and closes through this one driver
        /// object and shares its configuration snapshot.
        /// </summary>
        private static XLDriver driver = new XLDriver();
        private static XLClass.xl_driver_config driverConfig = new XLClass.xl_driver_config();
        /// <summary>
        /// Application name handed to XL_OpenPort for every port.
        /// </summary>
        private static string appName = "SFApp";
        private static XLDefine.XL_BusTypes busType = XLDefine.XL_BusTypes.XL_BUS_TYPE_CAN;
        /// <summary>
        /// No activation flags are passed when a channel is activated in InitializeChannelLocked.
        /// </summary>
        private static XLDefine.XL_AC_Flags flags = XLDefine.XL_AC_Flags.XL_ACTIVATE_NONE;

        /// <summary>
        /// Used by RXThread to block on a channel's notification handle; a return value of 258 is
        /// the Win32 WAIT_TIMEOUT code.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern int WaitForSingleObject(int handle, int timeOut);

        [DllImport("kernel32.dll", EntryPoint = "WaitForMultipleObjects", SetLastError = true)]
        public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] handles, bool bWaitAll, uint dwMilliseconds);

        public CANVector(object lockObj, CANSettings settings)
            : base(lockObj, settings)
        {
            StatusData.Name = "CAN Vector";
        }

        /// <summary>
        /// Runs the open sequence: driver open, config read, then per channel a port open,
        /// chip-state request, notification setup, clock reset and thread start. Any failing driver
        /// call throws through CheckStatusOrThrow, and the catch below reports it as a warning and
        /// returns false. Returns true only if at least one channel was added.
        /// </summary>
        protected override bool OpenCANInterfaceLocked()
        {
            // Starts from NONE so OPEN is OR'ed in below only after a successful run.
            StatusData.State = ConnectionState.NONE;

            // Both lists hold offset-adjusted bus numbers, used only for the summary warning.
            List<int> loadedChannels = new List<int>();
            List<int> notLoadedChannels = new List<int>();
            try
            {
                // Open the driver
                CheckStatusOrThrow(driver.XL_OpenDriver());
                // Get the driver configuration
                CheckStatusOrThrow(driver.XL_GetDriverConfig(ref driverConfig));

                // Walk over all available channels.
                for (int i = 0; i < driverConfig.channelCount; i++)
                {
                    // The index is the count of channels accepted so far, so accepted channels get
                    // consecutive indices. With an offset of 4 and two channels already added,
                    // index is 2 and the timing for bus 6 is requested.
                    int index = StatusData.ChannelData.Count;
                    XLClass.xl_channel_config channelConfig = driverConfig.channel[i];

                    // Skips virtual hardware and channels without a transceiver, and then requires
                    // both the active and compatible CAN capability bits.
                    if (channelConfig.hwType > XLDefine.XL_HardwareType.XL_HWTYPE_VIRTUAL & channelConfig.transceiverType > XLDefine.XL_TransceiverType.XL_TRANSCEIVER_TYPE_NONE)
                    {
                        // is this channel used for can communication.
                        if (CalcUtil.IsMaskSet((ulong)channelConfig.channelBusCapabilities, (ulong)XLDefine.XL_BusCapabilities.XL_BUS_ACTIVE_CAP_CAN) &
                            CalcUtil.IsMaskSet((ulong)channelConfig.channelBusCapabilities, (ulong)XLDefine.XL_BusCapabilities.XL_BUS_COMPATIBLE_CAN))
                        {
                            App.Module.HW.CAN.CANTiming timing = Settings.GetTimingForBus(StatusData.DeviceChannelIndexOffset + index);
                            // A channel without a timing is not opened and only appears as
                            // "Skipped" in the summary warning.
                            if (timing == null)
                            {
                                ErrorManager.Warning(string.Format(Resources.str_NotEnoughTimingsDefined,
                                    index + StatusData.DeviceChannelIndexOffset,
                                    StatusData.Name));
                                notLoadedChannels.Add(index + StatusData.DeviceChannelIndexOffset);
                                index++;
                                continue;
                            }

                            // The FD path is taken only if this ISO CAN FD capability bit is set
                            // and the timing also enables FD.
                            bool isFDSupported = CalcUtil.IsMaskSet((ulong)channelConfig.channelCapabilities, (ulong)XLDefine.XL_ChannelCapabilities.XL_CHANNEL_FLAG_CANFD_ISO_SUPPORT);
                            VectorChannelData vectorChannel = new VectorChannelData(index, channelConfig.channelMask, isFDSupported, timing);
                            // The name comes from a fixed-size buffer padded with NUL characters,
                            // which are trimmed here.
                            vectorChannel.Name = channelConfig.name.TrimEnd(new char[] { '\0' });

                            vectorChannel.State = timing != null ? ConnectionState.OPEN : ConnectionState.NotInitialized;

                            vectorChannel.ChannelConfig = channelConfig;
                            StatusData.ChannelData.Add(vectorChannel);
                            loadedChannels.Add(index + StatusData.DeviceChannelIndexOffset);

                            // The V4 interface version is chosen under the same condition that
                            // InitializeChannelLocked, SendMessageLocked and RXThread use to pick
                            // the FD calls, so a port opened with the legacy version is only used
                            // with classic calls.
                            XLDefine.XL_InterfaceVersion initVersion = XLDefine.XL_InterfaceVersion.XL_INTERFACE_VERSION;
                            if (vectorChannel.Timing.IsFDEnabled && isFDSupported)
                                initVersion = XLDefine.XL_InterfaceVersion.XL_INTERFACE_VERSION_V4;

                            // The mask is passed by reference. The driver returns the mask for
                            // which this application was granted init access, and that mask is
                            // stored as PermissionMask.
                            ulong permMask = vectorChannel.ChannelConfig.channelMask;
                            int _portHandle = 0;
                            // The 256 passed here is the receive queue size, matching
                            // RXMaxFillLevel set further down.
                            CheckStatusOrThrow(driver.XL_OpenPort(ref _portHandle, appName, channelConfig.channelMask, ref permMask, 256, initVersion,
                                busType));
                            vectorChannel.PermissionMask = permMask;
                            vectorChannel.PortHandle = _portHandle;
                            // The requested chip state arrives later as a chip-state event in the
                            // receive queue, where the receive methods mark the channel
                            // NotInitialized.
                            CheckStatusOrThrow(driver.XL_CanRequestChipState(vectorChannel.PortHandle, channelConfig.channelMask));

                            int _eventHandle = 0;
                            // The queue level of 1 makes the returned event handle signal once at
                            // least one event is queued; RXThread waits on this handle.
                            CheckStatusOrThrow(driver.XL_SetNotification(vectorChannel.PortHandle, ref _eventHandle, 1));
                            vectorChannel.EventHandle = _eventHandle;
                            // Resets the port's clock so the event timestamps that follow count
                            // from this point.
                            CheckStatusOrThrow(driver.XL_ResetClock(vectorChannel.PortHandle));

                            vectorChannel.ShowRXFillLevel = true;
                            vectorChannel.RXMaxFillLevel = 256;
                            // One receive thread is started per opened channel;
                            // CloseCANInterfaceLocked ends it through IsCancelled and Dispose.
                            if (vectorChannel.State.HasFlag(ConnectionState.OPEN))
                            {
                                vectorChannel.RXThread = new Thread(() => RXThread(vectorChannel));
                                vectorChannel.RXThread.Name = "RXThread " + vectorChannel.Name;
                                vectorChannel.RXThread.Start();
                            }
                            index++;
                        }
                    }
                }
                // The summary is only shown when at least one channel was skipped for a missing
                // timing.
                if (notLoadedChannels.Count > 0)
                {
                    string text = string.Format(
                        Resources.str_SummaryCANOpenInterface,
                        "Vector",
                        loadedChannels.Count + notLoadedChannels.Count);
                    text += "\n\n";
                    foreach (int item in loadedChannels)
                    {
                        text += $"{item} - Initialized\n";
                    }

                    foreach (int item in notLoadedChannels)
                    {
                        text += $"{item} - Skipped\n";
                    }
                    ErrorManager.Warning(text);
                }

                // With no accepted channel, the warning lists every channel the driver reports,
                // with its hardware type, transceiver type and transceiver state. It returns false
                // without setting OPEN.
                if (StatusData.ChannelData.Count == 0)
                {
                    string text = string.Format(Resources.error_VectorNoChannelFoundInfo0, driverConfig.dllVersion, driverConfig.channelCount);
                    for (int i = 0; i < driverConfig.channelCount; i++)
                    {
                        text +=
                            "\n " + string.Format(Resources.error_VectorNoChannelFoundInfo1, i, driverConfig.channel[i].hwType, driverConfig.channel[i].transceiverType,
                                driverConfig.channel[i].transceiverState);
                    }
                    ErrorManager.Instance.HandleException(new Exception(Resources.error_VectorNoChannelFound + text), SwitchLevel.Warning, false);

                    return false;
                }
                StatusData.State |= ConnectionState.OPEN;
                return true;
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Warning, false);
            }

            return false;
        }

        /// <summary>
        /// Stores the driver's text for the status in LastErrorString before throwing, so the
        /// message survives even when the caller swallows the exception.
        /// </summary>
        private void CheckStatusOrThrow(XLDefine.XL_Status xlStatus)
        {
            if (xlStatus != XLDefine.XL_Status.XL_SUCCESS)
            {
                LastErrorString = driver.XL_GetErrorString(xlStatus);
                throw new Exception(LastErrorString);
            }
        }

        /// <summary>
        /// Returns false for non-Vector data or a channel that was never opened. Otherwise it
        /// deactivates the channel, writes the bit timing (FD or classic), and reactivates it. The
        /// return value and the INITIALIZED/NotInitialized flags follow only the timing call; a
        /// failing deactivate or activate throws instead.
        /// </summary>
        protected override bool InitializeChannelLocked(CANHWStatusChannelData channelData)
        {
            if (!(channelData is VectorChannelData vectorChannel))
            {
                return false;
            }

            if (!vectorChannel.State.HasFlag(ConnectionState.OPEN))
                return false;

            HandleTimingSupport(vectorChannel);
            
            XLDefine.XL_Status setChannelResult = XLDefine.XL_Status.XL_ERROR;
            // The channel is deactivated before its parameters are written and reactivated
            // afterwards.
            CheckStatusOrThrow(driver.XL_DeactivateChannel(vectorChannel.PortHandle, vectorChannel.ChannelConfig.channelMask));

            // With auto-detect on, the ERROR flag is cleared so the channel starts clean under the
            // new timing.
            if (vectorChannel.Timing.IsAutoDetectEnabled)
            {
                vectorChannel.LastReceivedDataTimestamp = Environment.TickCount;
                vectorChannel.State &= ~ConnectionState.ERROR;
            }

            // Refreshing the timestamp restarts the 10000 inactivity window that RXThread checks
            // on each wait timeout.
            vectorChannel.LastReceivedDataTimestamp = Environment.TickCount;
            // FD configuration carries separate arbitration-phase and data-phase bit rates and
            // segment timings.
            if (vectorChannel.Timing.IsFDEnabled && vectorChannel.IsFDSupported)
            {
                var canFDConf = new XLClass.XLcanFdConf();
                canFDConf.arbitrationBitRate = vectorChannel.Timing.Baudrate;
                canFDConf.sjwAbr = vectorChannel.Timing.SJW;
                canFDConf.tseg1Abr = vectorChannel.Timing.TSeg1;
                canFDConf.tseg2Abr = vectorChannel.Timing.TSeg2;

                canFDConf.dataBitRate = vectorChannel.Timing.BaudrateData;
                canFDConf.sjwDbr = vectorChannel.Timing.SJWData;
                canFDConf.tseg1Dbr = vectorChannel.Timing.TSeg1Data;
                canFDConf.tseg2Dbr = vectorChannel.Timing.TSeg2Data;

                setChannelResult = driver.XL_CanFdSetConfiguration(vectorChannel.PortHandle, vectorChannel.ChannelConfig.channelMask, canFDConf);
            }
            else
            {
                XLClass.xl_chip_params chipParams = new XLClass.xl_chip_params();
                chipParams.bitrate = vectorChannel.Timing.Baudrate;
                chipParams.tseg1 = vectorChannel.Timing.TSeg1;
                chipParams.tseg2 = vectorChannel.Timing.TSeg2;
                chipParams.sjw = vectorChannel.Timing.SJW;
                chipParams.sam = 1;

                setChannelResult = driver.XL_CanSetChannelParams(vectorChannel.PortHandle, vectorChannel.ChannelConfig.channelMask, chipParams);
            }

            // Activation runs even when the timing call failed; that failure only shows in the
            // state flags and the return value.
            CheckStatusOrThrow(driver.XL_ActivateChannel(vectorChannel.PortHandle, vectorChannel.ChannelConfig.channelMask, busType, flags));

            if (setChannelResult == XLDefine.XL_Status.XL_SUCCESS)
            {
                vectorChannel.State |= ConnectionState.INITIALIZED;
                vectorChannel.State &= ~ConnectionState.NotInitialized;
                return true;
            }
            else
            {
                vectorChannel.State &= ~ConnectionState.INITIALIZED;
                vectorChannel.State |= ConnectionState.NotInitialized;
                return false;
            }
        }

        /// <summary>
        /// Reinitialization repeats the full deactivate, configure and activate sequence.
        /// </summary>
        protected override bool ReInitializeChannelLocked(CANHWStatusChannelData channeldata)
        {
            return InitializeChannelLocked(channeldata);
        }

        /// <summary>
        /// Sets each channel's cancel flag and disposes it, which ends its receive loop, then
        /// closes its port and finally the shared driver. Any exception is swallowed.
        /// </summary>
        protected override void CloseCANInterfaceLocked()
        {
            try
            {
                foreach (CANHWStatusChannelData channel in StatusData.ChannelData)
                {
                    if (!(channel is VectorChannelData vectorChannel))                    
                    {
                        return;
                    }

                    // RXThread checks this flag on every loop pass, so it stops within about one
                    // 1000 ms wait.
                    vectorChannel.IsCancelled = true;
                    vectorChannel.Dispose();

                    driver.XL_ClosePort(vectorChannel.PortHandle);
                }

                driver.XL_CloseDriver();
                StatusData.State = ConnectionState.NONE;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the driver's receive queue level per port; a failed query reports 0 instead of a
        /// stale value.
        /// </summary>
        protected override void GetBufferLevelLocked()
        {
            foreach (CANHWStatusChannelData channelData in StatusData.ChannelData)
            {
                if (!(channelData is VectorChannelData data))
                {
                    continue;
                }

                int bufferLevel = 0;
                var state = driver.XL_GetReceiveQueueLevel(data.PortHandle, ref bufferLevel);
                // Compared in the status display against RXMaxFillLevel, which is 256.
                data.RXFillLevel = state == XLDefine.XL_Status.XL_SUCCESS ? bufferLevel : 0;
            }
        }

        /// <summary>
        /// Returns 0 on success, -1 when the driver rejects the transmit, and -2 when the channel
        /// is unknown, not both OPEN and INITIALIZED, or the data is longer than 8 bytes on a
        /// classic channel. Channels are matched on Index, which does not include
        /// DeviceChannelIndexOffset.
        /// </summary>
        protected override int SendMessageLocked(CANData sendMessage)
        {
            CANHWStatusChannelData channel = StatusData.ChannelData.FirstOrDefault(a => a.Index == sendMessage.CAN);
            if (channel == null)
                return -2;

            if (!(channel is VectorChannelData vectorChannel))                               
                return -2;
            

            if (!vectorChannel.State.HasFlag(ConnectionState.OPEN) || !vectorChannel.State.HasFlag(ConnectionState.INITIALIZED))
                return -2;

            XLDefine.XL_Status xlRet = XLDefine.XL_Status.XL_ERROR;

            if (vectorChannel.IsFDSupported && vectorChannel.Timing.IsFDEnabled) //fdbus
            {
                UInt32 sentMsgCount = 0;
                XLClass.XLcanTxEvent txEvent = new XLClass.XLcanTxEvent();
                // Rounds the length up to the next valid FD size; for example 10 bytes become
                // DLC_CAN_12BYTES.
                XLDefine.XL_CANFD_DLC dlc = GetDLC((uint)sendMessage.DataLength, true);

                txEvent.tag = XLDefine.XL_CANFD_TX_EventTags.XL_CAN_EV_TAG_TX_MSG;
                txEvent.tagData = new XLClass.XL_CAN_TX_MSG();
                txEvent.tagData.canId = sendMessage.Ident;
                // The payload is zero-padded or cut to the DLC size, so the driver always gets
                // exactly as many bytes as the DLC states.
                txEvent.tagData.data = PadData(sendMessage.Data, dlc);
                txEvent.tagData.dlc = dlc;

                XLDefine.XL_CANFD_TX_MessageFlags flags = 0;

                // With OnlySendClassicCan set, no EDL or BRS flag is added, so the frame goes out
                // as classic CAN through the FD API. BRS is only set when the data bit rate
                // differs from the arbitration bit rate.
                if (!Settings.OnlySendClassicCan)
                {
                    flags |= XLDefine.XL_CANFD_TX_MessageFlags.XL_CAN_TXMSG_FLAG_EDL; // message is a CAN FD message
                    if (vectorChannel.Timing.Baudrate != vectorChannel.Timing.BaudrateData)
                        flags |= XLDefine.XL_CANFD_TX_MessageFlags.XL_CAN_TXMSG_FLAG_BRS; // message is transmitted using different bit rate
                }
                txEvent.tagData.msgFlags = flags;

                xlRet = driver.XL_CanTransmitEx(vectorChannel.PortHandle, vectorChannel.ChannelConfig.channelMask, ref sentMsgCount, txEvent);
            }
            else // canbus
            {
                // Classic frames carry at most 8 bytes.
                if (sendMessage.DataLength > 8)
                    return -2;

                XLClass.xl_event xlEvent = new XLClass.xl_event();
                xlEvent.tagData.can_Msg.id = sendMessage.Ident;
                xlEvent.tagData.can_Msg.dlc = (ushort)sendMessage.DataLength;
                // A fixed 8 bytes are copied into the event; the dlc set above tells how many of
                // them count.
                Buffer.BlockCopy(sendMessage.Data, 0, xlEvent.tagData.can_Msg.data, 0, 8);
                xlEvent.tag = XLDefine.XL_EventTags.XL_TRANSMIT_MSG;
                xlRet = driver.XL_CanTransmit(vectorChannel.PortHandle, vectorChannel.ChannelConfig.channelMask, xlEvent);
            }

            // A successful transmit clears NotInitialized and a failed one sets it, so the flag
            // follows the latest send.
            if (xlRet == XLDefine.XL_Status.XL_SUCCESS)
            {
                vectorChannel.State &= ~ConnectionState.NotInitialized;
                return 0;
            }

            vectorChannel.State |= ConnectionState.NotInitialized;
            return -1;
        }

        /// <summary>
        /// Lengths 0 to 8 map straight to the equal DLC code. With FD, longer lengths round up to
        /// the next FD size: 13 bytes give DLC_CAN_16BYTES and 33 give DLC_CAN_48BYTES. Any other
        /// case, classic above 8 or FD above 64, ends at DLC_CAN_8BYTES.
        /// </summary>
        private static XLDefine.XL_CANFD_DLC GetDLC(uint dataLength, bool useFD)
        {
            if (dataLength <= 8)
                return (XLDefine.XL_CANFD_DLC)(byte)dataLength;

            if (useFD)
            {
                if (dataLength <= 12) return XLDefine.XL_CANFD_DLC.DLC_CAN_12BYTES;
                else if (dataLength <= 16) return XLDefine.XL_CANFD_DLC.DLC_CAN_16BYTES;
                else if (dataLength <= 20) return XLDefine.XL_CANFD_DLC.DLC_CAN_20BYTES;
                else if (dataLength <= 24) return XLDefine.XL_CANFD_DLC.DLC_CAN_24BYTES;
                else if (dataLength <= 32) return XLDefine.XL_CANFD_DLC.DLC_CAN_32BYTES;
                else if (dataLength <= 48) return XLDefine.XL_CANFD_DLC.DLC_CAN_48BYTES;
                else if (dataLength <= 64) return XLDefine.XL_CANFD_DLC.DLC_CAN_64BYTES;
            }
            return XLDefine.XL_CANFD_DLC.DLC_CAN_8BYTES;
        }

        /// <summary>
        /// Inverse of the mapping above: the FD codes above 8 map to their byte counts, and codes 0
        /// to 8 are their own byte counts.
        /// </summary>
        private static int GetDLC(XLDefine.XL_CANFD_DLC dlc)
        {
            switch (dlc)
            {
                case XLDefine.XL_CANFD_DLC.DLC_CAN_12BYTES: return 12;
                case XLDefine.XL_CANFD_DLC.DLC_CAN_16BYTES: return 16;
                case XLDefine.XL_CANFD_DLC.DLC_CAN_20BYTES: return 20;
                case XLDefine.XL_CANFD_DLC.DLC_CAN_24BYTES: return 24;
                case XLDefine.XL_CANFD_DLC.DLC_CAN_32BYTES: return 32;
                case XLDefine.XL_CANFD_DLC.DLC_CAN_48BYTES: return 48;
                case XLDefine.XL_CANFD_DLC.DLC_CAN_64BYTES: return 64;
                default:
                    return (int)dlc;
            }
        }

        /// <summary>
        /// For a 10-byte source and DLC_CAN_12BYTES, the result is 12 bytes: the 10 source bytes
        /// followed by 2 zero bytes. A longer source is cut to the DLC size.
        /// </summary>
        private static byte[] PadData(byte[] source, XLDefine.XL_CANFD_DLC dlc)
        {
            int byteDlc = GetDLC(dlc);
            byte[] result = new byte[byteDlc];

            Buffer.BlockCopy(source, 0, result, 0, Math.Min(source.Length, byteDlc));
            return result;
        }

        /// <summary>
        /// Per-channel loop that waits up to 1000 ms on the notification handle. When the handle is
        /// signalled, it drains the queue with the FD or classic receive method until the queue
        /// reports empty. On a wait timeout it marks the channel ERROR and calls HandleAutoTiming
        /// if nothing was received within the last 10000 TickCount units.
        /// </summary>
        private void RXThread(VectorChannelData vectorChannel)
        {
            XLDefine.XL_Status stcanRet = XLDefine.XL_Status.XL_SUCCESS;
            XLDefine.XL_Status stcanFDRet = XLDefine.XL_Status.XL_SUCCESS;

            while (!vectorChannel.IsCancelled && !vectorChannel.IsDisposed)
            {
                if (WaitForSingleObject(vectorChannel.EventHandle, 1000) != 258)
                {
                    // Both statuses are reset so the drain loop runs at least once after each
                    // signal.
                    stcanRet = XLDefine.XL_Status.XL_SUCCESS;
                    stcanFDRet = XLDefine.XL_Status.XL_SUCCESS;

                    // Only one of the two statuses changes for a given channel. The drain ends
                    // when that status reports an empty queue, or when the channel is cancelled or
                    // disposed.
                    while ((stcanRet != XLDefine.XL_Status.XL_ERR_QUEUE_IS_EMPTY && stcanFDRet != XLDefine.XL_Status.XL_ERR_QUEUE_IS_EMPTY)
                         && !vectorChannel.IsCancelled && !vectorChannel.IsDisposed)
                    {
                        if (vectorChannel.Timing.IsFDEnabled && vectorChannel.IsFDSupported)
                        {
                            stcanFDRet = ReceiveCANFD(vectorChannel);
                        }
                        else
                        {
                            stcanRet = ReceiveCAN(vectorChannel);
                        }
                    }
                }

                else
                {
                    // LastReceivedDataTimestamp is refreshed by each received classic frame and
                    // each FD RX_OK event, and by InitializeChannelLocked.
                    if (ThreadUtils.TimeoutOccured(vectorChannel.LastReceivedDataTimestamp, 10000))
                    {
                        vectorChannel.State |= ConnectionState.ERROR;
                        HandleAutoTiming(vectorChannel);                        
                    }
                }
            }
        }

        /// <summary>
        /// Reads one event from the port. A received frame is turned into a CANData, classified
        /// with the precedence error frame, then remote frame, then overrun, then normal data, and
        /// added to the buffer under lockBuffer. The driver status is passed back so RXThread can
        /// tell when the queue is empty.
        /// </summary>
        private XLDefine.XL_Status ReceiveCAN(VectorChannelData vectorChannel)
        {
            if (vectorChannel.IsCancelled || vectorChannel.IsDisposed)
            {
                return XLDefine.XL_Status.XL_ERROR;
            }

            XLClass.xl_event xlEvent = new XLClass.xl_event();
            ReadReturnValues receiveResult = ReadReturnValues.NoResult;
            XLDefine.XL_Status xlStatus = 0;
            xlStatus = driver.XL_Receive(vectorChannel.PortHandle, ref xlEvent);

            if (xlStatus == XLDefine.XL_Status.XL_SUCCESS)
            {                
                if (xlEvent.tag == XLDefine.XL_EventTags.XL_RECEIVE_MSG)
                {
                    // Events flagged as transmit-complete are dropped and not buffered as received
                    // data.
                    if (xlEvent.tagData.can_Msg.flags.HasFlag(XLDefine.XL_MessageFlags.XL_CAN_MSG_FLAG_TX_COMPLETED))
                        return xlStatus;

                    if ((xlEvent.tagData.can_Msg.flags & XLDefine.XL_MessageFlags.XL_CAN_MSG_FLAG_ERROR_FRAME) == XLDefine.XL_MessageFlags.XL_CAN_MSG_FLAG_ERROR_FRAME)
                    {
                        ErrorFrameOccured(vectorChannel);
                        receiveResult = ReadReturnValues.CAN_Error;
                    }
                    else if ((xlEvent.tagData.can_Msg.flags & XLDefine.XL_MessageFlags.XL_CAN_MSG_FLAG_REMOTE_FRAME) == XLDefine.XL_MessageFlags.XL_CAN_MSG_FLAG_REMOTE_FRAME)
                    { 
                        receiveResult = ReadReturnValues.RTR;                        
                    }
                    else if ((xlEvent.tagData.can_Msg.flags & XLDefine.XL_MessageFlags.XL_CAN_MSG_FLAG_OVERRUN) == XLDefine.XL_MessageFlags.XL_CAN_MSG_FLAG_OVERRUN)
                    {                        
                        receiveResult = ReadReturnValues.Overrun;
                    }
                    else
                    {
                        receiveResult = ReadReturnValues.NewData;
                    }

                    var message = new CANData();
                    message.CAN = vectorChannel.Index;
                    message.CANTime = xlEvent.timeStamp / 1000;
                    Buffer.BlockCopy(xlEvent.tagData.can_Msg.data, 0, message.Data, 0, 8);
                    message.DataLength = xlEvent.tagData.can_Msg.dlc;
                    message.Ident = xlEvent.tagData.can_Msg.id;
                    message.ReadReturnValue = (int)receiveResult;

                    long hostTime = 0;
                    TimingHelper.GetCurrentHostTimeStamp(ref hostTime);
                    message.HostTime = hostTime;

                    // The buffer is shared with other threads, so the add runs under lockBuffer.
                    lock (lockBuffer)
                    {
                        AddMessage(message);
                    }

                    // The ERROR flag follows the latest frame: set by an error frame and cleared
                    // by any other frame.
                    if (receiveResult != ReadReturnValues.CAN_Error)
                        vectorChannel.State &= ~ConnectionState.ERROR;
                    else
                        vectorChannel.State |= ConnectionState.ERROR;

                    vectorChannel.State &= ~ConnectionState.NotInitialized;
                    // Feeds the 10000 inactivity check in RXThread.
                    vectorChannel.LastReceivedDataTimestamp = Environment.TickCount;
                }

                // Check the chip state and set state accordingly.
                else if (xlEvent.tag == (XLDefine.XL_EventTags.XL_CHIP_STATE))
                {
                    // This is where the answer to the chip-state request made after opening the
                    // port lands.
                    vectorChannel.State |= ConnectionState.NotInitialized;
                }
            }

            return xlStatus;
        }

        /// <summary>
        /// Reads one FD event. RX_OK events become a CANFDData, or a CANData when
        /// OnlySendClassicCan is set and the payload is 8 bytes or less. Error events set
        /// NotInitialized and call ErrorFrameOccured, and chip-state events set NotInitialized. On
        /// a channel without FD, the initial status below stays at queue empty, so the drain loop
        /// in RXThread ends.
        /// </summary>
        private XLDefine.XL_Status ReceiveCANFD(VectorChannelData vectorChannel)
        {
            if (vectorChannel.IsCancelled || vectorChannel.IsDisposed)
            {
                return XLDefine.XL_Status.XL_ERROR;
            }

            XLDefine.XL_Status xlStatus = XLDefine.XL_Status.XL_ERR_QUEUE_IS_EMPTY;
            XLClass.XLcanRxEvent xlCANFDEvent = new XLClass.XLcanRxEvent();

            if (vectorChannel.IsFDSupported && vectorChannel.Timing?.IsFDEnabled == true)
            {
                xlStatus = driver.XL_CanReceive(vectorChannel.PortHandle, ref xlCANFDEvent);

                if (xlStatus == XLDefine.XL_Status.XL_SUCCESS)
                {
                    var message = new CANFDData();

                    if ((int)xlCANFDEvent.tag == (int)XLDefine.XL_CANFD_RX_EventTags.XL_CAN_EV_TAG_RX_OK)
                    {
                        message.Ident = xlCANFDEvent.tagData.canRxOkMsg.canId;
                        message.CAN = vectorChannel.Index;
                        message.CANTime = xlCANFDEvent.timeStamp / 1000;

                        long hostTime = 0;
                        TimingHelper.GetCurrentHostTimeStamp(ref hostTime);
                        message.HostTime = hostTime;

                        // The payload length comes from the DLC code, so a 12-byte DLC copies 12
                        // bytes.
                        int dataLength = GetDLC(xlCANFDEvent.tagData.canRxOkMsg.dlc);
                        byte[] data = new byte[dataLength];
                        Buffer.BlockCopy(xlCANFDEvent.tagData.canRxOkMsg.data, 0, data, 0, dataLength);
                        message.DataLength = dataLength;
                        message.Data = data;
                        message.ReadReturnValue = (int)ReadReturnValues.NewData;

                        vectorChannel.State &= ~ConnectionState.NotInitialized;
                        vectorChannel.State &= ~ConnectionState.ERROR;
                    }
                    else if ((int)xlCANFDEvent.tag == (int)XLDefine.XL_CANFD_RX_EventTags.XL_CAN_EV_TAG_RX_ERROR)
                    {
                        // Error events are counted through ErrorFrameOccured but not buffered.
                        ErrorFrameOccured(vectorChannel);

                        vectorChannel.State |= ConnectionState.NotInitialized;
                        message.ReadReturnValue = (int)ReadReturnValues.CAN_Error;
                        return xlStatus;
                    }
                    else if ((int)xlCANFDEvent.tag == (int)XLDefine.XL_CANFD_RX_EventTags.XL_CAN_EV_TAG_CHIP_STATE)
                    {
                        // Chip-state events change only the NotInitialized flag.
                        vectorChannel.State |= ConnectionState.NotInitialized;
                        return xlStatus;
                    }
                    else
                        return xlStatus;

                    if (xlStatus == XLDefine.XL_Status.XL_SUCCESS)
                    {
                        // With OnlySendClassicCan, frames of 8 bytes or less are forwarded as
                        // CANData; all other successfully read frames stay CANFDData.
                        if (message.DataLength <= 8 && Settings.OnlySendClassicCan)
                        {
                            HandleMessageAsClassicCAN(message);
                            return xlStatus;
                        }

                        AddMessage(message);
                    }
                }
            }

            return xlStatus;
        }

        /// <summary>
        /// Forwards a can-fd message as a standard <see cref="CANData"/>. <see cref="CANFDData.Data"/>
        /// shouldn't exceed 8 bytes.
        /// </summary>
        private void HandleMessageAsClassicCAN(CANFDData fddata)
        {
            // Longer payloads are dropped without being forwarded.
            if (fddata.DataLength > 8)
                return;

            CANData message = new CANData();
            message.Ident = fddata.Ident;
            message.CAN = fddata.CAN;
            message.HostTime = fddata.HostTime;
            message.CANTime = fddata.CANTime;
            message.DataLength = fddata.DataLength;
            message.Data = fddata.Data;
            message.ReadReturnValue = fddata.ReadReturnValue;

            AddMessage(message);
        }
    }
}
