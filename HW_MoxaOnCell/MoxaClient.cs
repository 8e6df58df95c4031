/*
 * Base class for a connection to a Moxa device that receives CAN frames over Ethernet. Subclasses
 * supply the socket, the send path and the read loop run on a BackgroundWorker, and they feed each
 * frame into CANDataReceived. That method stamps the channel on the frame, sends log items to the
 * log, loops frames back or checks them, and queues them in readCANDataBuffer, which consumers
 * drain through GetCANData under readCANDataBufferLock. CheckCANData drives detection of the
 * serial number, the sensor ID (UMRRID), smartcore traffic and the CAN spec subtype, and the
 * results are stored in DeviceState. The ConnectionState getter derives link status from
 * LastReceivedDataTimeStamp and updates the flag list ConnectionStates; a change to its first
 * entry raises ConnectionStatesChanged.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using Modes = SmartFrame.App.Settings.Module.HW.Modes;
using ConnectionFlags = SmartFrame.App.Forms.Connection.ConnectionState;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;
    public abstract class MoxaClient : IEthernetClientConnection, IMoxaClientConnection
    {
        #region static

        /// <summary>
        /// Upper bound on queued received frames. Once it is exceeded, CANDataReceived trims the
        /// queue to 80 % of this value, or of a tenth of it while the connection is suspended.
        /// </summary>
        public static readonly int MaxRxBufferSize = 10000;

        /// <summary>
        /// Builds a new endpoint with any address and port 0 on every read, so callers never share
        /// one instance.
        /// </summary>
        public static IPEndPoint UndefinedEP => new IPEndPoint(IPAddress.Any, 0);

        #endregion

        #region private member vars

        /// <summary>
        /// Backing value for Port; it stays -1 until a port is assigned.
        /// </summary>
        private int port = -1;
        /// <summary>
        /// A value of -1 means no sensor ID has been detected. It is read through UMRRID, which
        /// also reports -1 while settings.CheckID is off.
        /// </summary>
        protected int umrrID = -1;
        protected object connectionLock = new object();
        /// <summary>
        /// Guards connectionState while the ConnectionState property reads or writes it.
        /// </summary>
        protected object connectionStateLock = new object();
        private int channelIndex;
        /// <summary>
        /// Copy of ConnectionStates[0] from the last raised event.
        /// notifyConnectionStateChangeWhenChanged compares against it so the event fires only on a
        /// real change.
        /// </summary>
        private ConnectionState lastConnectionState;

        #region IO
        /// <summary>
        /// Guards readCANDataBuffer, which is written in CANDataReceived and read in GetCANData,
        /// ClearInputBuffer and RxCANDataCount.
        /// </summary>
        private object readCANDataBufferLock = new object();
        #endregion 
        #endregion

        /// <summary>
        /// Environment.TickCount of the last received data. The timeouts in ConnectionState, IsDead
        /// and the removal check are measured from it, and it is passed by ref to
        /// ThreadUtils.TimeoutOccured.
        /// </summary>
        public long LastReceivedDataTimeStamp = Environment.TickCount;

        /// <summary>
        /// With null settings the client keeps its defaults and gets no IO worker. A dummy
        /// (read/writer-only) client keeps the settings but also gets no worker here;
        /// StartMonitoring creates one when none exists.
        /// </summary>
        public MoxaClient(EthernetBaseSettings settings, bool isDummy)
        {
            DeviceState = new MoxaHWDeviceState();
            isReadWriterOnly = isDummy;
            ConnectionName = "MoxaClient";
            NumberOfChannels = 1;
            // One channel, so ConnectionStates has a single entry at index 0, which all of the
            // flag logic below reads and writes.
            ConnectionStates = new List<ConnectionState> { default(ConnectionState) };
            if (settings == null)
            {
                return;
            }

            this.settings = settings;
            CANSpecSubType = settings.CANSpecSubTypeSensors;
            if (isDummy)
            {
                return;
            }

            connectionState = MoxaClientConnectionStates.NotConnected;
            initIOWorker();
        }

        #region subclass accessables
        protected EthernetBaseSettings settings;
        protected MoxaClientConnectionStates connectionState;
        protected bool disposedValue;
        protected BackgroundWorker ioWorker;

        protected abstract bool IsTMIB { get; }
        protected abstract bool IsSensor { get; }
        protected abstract bool sendDataViaInterface(byte[] data);
        #endregion

        #region interface implementations
        #region IEthernetClient
        public abstract bool Connected { get; }
        public abstract string ConnectionString { get; }
        public abstract IPEndPoint RemoteEndPoint { get; }
        #endregion

        #region IEthernetClientConnection

        public virtual void Configure(MoxaAsServerSettings mss)
        {
        }

        #region IO


        /// <summary>
        /// Each read recomputes the state instead of returning a stored value. A read can therefore
        /// change ConnectionStates[0] and raise ConnectionStatesChanged.
        /// </summary>
        public virtual MoxaClientConnectionStates ConnectionState
        {
            get
            {
                lock (connectionStateLock)
                {
                    if (!Connected)
                    {
                        // Without a connected socket the client is reported as still trying,
                        // whatever state was set before.
                        connectionState = MoxaClientConnectionStates.TryingToConnect;
                    }

                    // For a connected socket, a gap of 10 s without data marks NoData and
                    // otherwise the state is Connected.
                    else if (ThreadUtils.TimeoutOccured(ref LastReceivedDataTimeStamp, 10000))
                    {
                        connectionState = MoxaClientConnectionStates.NoData;
                        ConnectionStates[0] |= ConnectionFlags.ReceiveTimeout;
                    }
                    else
                    {
                        connectionState = MoxaClientConnectionStates.Connected;
                        var currentState = ConnectionStates[0];
                        currentState &= ~ConnectionFlags.ReceiveTimeout;
                        // A live data flow sets both connected flags and clears any earlier
                        // receive timeout, leaving the other bits unchanged.
                        currentState |= ConnectionFlags.ConnectedByIceLog | ConnectionFlags.ConnectedByRead;
                        ConnectionStates[0] = currentState;
                    }

                    // Separately from the state above, once no data has arrived for
                    // settings.TimeoutToRemoveClients, the flags are replaced by NONE. While the
                    // connection is suspended they are replaced by AddingFilter alone. In both
                    // cases the connected flags are dropped.
                    TimeoutToRemoveClientsExpired = ThreadUtils.TimeoutOccured(ref LastReceivedDataTimeStamp, settings.TimeoutToRemoveClients);
                    if (TimeoutToRemoveClientsExpired)
                    {
                        ConnectionStates[0] = IsConnectionSuspended ?
                        ConnectionFlags.AddingFilter :
                        ConnectionFlags.NONE;
                    }
                }

                // Called after the lock is released, so event handlers run without
                // connectionStateLock held.
                notifyConnectionStateChangeWhenChanged(null);
                return connectionState;
            }
            set
            {
                // Setting Connected restarts the no-data timer, so the next read does not fall
                // straight back to NoData.
                if (value == MoxaClientConnectionStates.Connected)
                {
                    LastReceivedDataTimeStamp = Environment.TickCount;
                }

                lock (connectionStateLock)
                {
                    connectionState = value;
                }

                notifyConnectionStateChangeWhenChanged(null);
            }
        }
        /// <summary>
        /// The connection counts as dead after ConnectionTimeout minutes plus LiveCheckTimeout
        /// milliseconds without data. For example, 2 and 5000 give 2*60*1000 + 5000 = 125000 ms.
        /// </summary>
        public virtual bool IsDead => ThreadUtils.TimeoutOccured(ref LastReceivedDataTimeStamp, settings.ConnectionTimeout * 60 * 1000 + settings.LiveCheckTimeout);

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Runs only once, guarded by disposedValue. It clears and nulls the receive queue, then
        /// Close stops the worker and disconnects before the worker itself is disposed. After this,
        /// GetCANData returns false and ClearInputBuffer does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                #region IO
                if (readCANDataBuffer != null)
                {
                    readCANDataBuffer.Clear();
                    readCANDataBuffer = null;
                }
                #endregion
                Close();

                ioWorker?.Dispose();
                ioWorker = null;

                disposedValue = true;
            }
        }

        #region IO

        /// <summary>
        /// Reports false when there is no worker.
        /// </summary>
        public bool IsIOWorkerBusy => ioWorker?.IsBusy ?? false;

        /// <summary>
        /// Creates a new cancellable worker whose DoWork is the subclass read loop. StartMonitoring
        /// calls this again to replace a worker that has been cancelled.
        /// </summary>
        protected void initIOWorker()
        {
            ioWorker = new BackgroundWorker();
            ioWorker.WorkerSupportsCancellation = true;
            ioWorker.DoWork += ioWorker_DoWork_2G;
        }

        /// <summary>
        /// Lese Roh-Daten vom EthernetDevice
        /// </summary>
        protected abstract void ioWorker_DoWork_2G(object sender, DoWorkEventArgs e);

        public abstract void ClearOutputBuffer();
        public abstract bool BufferIsFilled { get; }
        public abstract void AddCANMessageToSendBuffer(SFDataItem data);
        public abstract void RemoveSendBufferDuplicates();

        protected abstract void Disconnect();

        /// <summary>
        /// Byte counter for the current GetDSPRate window; it is reset to 0 each time a rate is
        /// produced.
        /// </summary>
        public int ReceivedBytes { get; protected set; } = 0;
        public int ReceivedBytesCoProcessor { get; private set; } = 0;

        internal void IncreaseReceivedBytes(int nofBytesToAdd)
        {
            ReceivedBytes += nofBytesToAdd;
        }

        internal void IncreaseReceivedBytesCoProcessor(int nofBytesToAdd)
        {
            ReceivedBytesCoProcessor += nofBytesToAdd;
        }

        private int lastTickDSPRate = 0;
        private int lastTickCoProcessorRate = 0;
        /// <summary>
        /// Produces a throughput value at most once per second and returns false until 1000 ms have
        /// passed since the last window. A negative difference, which happens when TickCount wraps,
        /// restarts the window. The divisor is whole seconds by integer division: 5000 bytes over
        /// 2500 ms gives 5000 / 2 = 2500 bytes/s.
        /// </summary>
        public bool GetDSPRate(ref string rateString, out float rateFloat, bool showSuffix)
        {
            rateFloat = 0.0f;
            int diff = Environment.TickCount - lastTickDSPRate;
            if (diff < 0)
            {
                lastTickDSPRate = Environment.TickCount;
                return false;
            }
            else if (diff < 1000)
            {
                return false;
            }

            rateFloat = (float)ReceivedBytes / (diff / 1000);
            rateString = NetworkUtil.ToPrettySizeString(rateFloat, NetworkUtil.SizeSuffixes.bytes, showSuffix);
            if (showSuffix)
            {
                rateString += "/s";
            }

            // Starts the next window only after a rate was produced, so bytes keep adding up
            // across calls that returned false.
            ReceivedBytes = 0;
            lastTickDSPRate = Environment.TickCount;
            return true;
        }
        /// <summary>
        /// Uses the same windowed calculation as GetDSPRate, over ReceivedBytesCoProcessor with its
        /// own window start.
        /// </summary>
        internal bool GetCoProcessorRate(ref string rateString, out float rateFloat, bool showSuffix)
        {
            rateFloat = 0.0f;
            int diff = Environment.TickCount - lastTickCoProcessorRate;
            if (diff < 0)
            {
                lastTickCoProcessorRate = Environment.TickCount;
                return false;
            }
            else if (diff < 1000)
            {
                return false;
            }

            rateFloat = (float)ReceivedBytesCoProcessor / (diff / 1000);
            rateString = NetworkUtil.ToPrettySizeString(rateFloat, NetworkUtil.SizeSuffixes.bytes, showSuffix);
            if (showSuffix)
            {
                rateString += "/s";
            }

            ReceivedBytesCoProcessor = 0;
            lastTickCoProcessorRate = Environment.TickCount;
            return true;
        }


        /// <summary>
        /// FIFO of received frames; Dispose sets it to null.
        /// </summary>
        protected Queue<SFDataItem> readCANDataBuffer = new Queue<SFDataItem>();
        /// <summary>
        /// Can Daten Lesen
        /// </summary>
        /// <param name="outData">Daten des einelnen CANFrames</param>
        /// <returns>ture wenn noch Daten im Buffer</returns>
        public bool GetCANData(ref SFDataItem outData)
        {
            lock (readCANDataBufferLock)
            {
                if (readCANDataBuffer == null || readCANDataBuffer.Count == 0)
                {
                    return false;
                }

                outData = readCANDataBuffer.Dequeue();
                return true;
            }
        }
        public void ClearInputBuffer()
        {
            lock (readCANDataBufferLock)
            {
                readCANDataBuffer?.Clear();
            }
        }

        /// <summary>
        /// The base version only refreshes the receive timestamp. An override that skips this call
        /// lets ConnectionState fall to NoData after 10 s even while bytes arrive.
        /// </summary>
        protected virtual void ProcessReceivedData(byte[] readBuffer, int bytesRcvd)
        {
            LastReceivedDataTimeStamp = Environment.TickCount;
        }

        /// <summary>
        /// Clearing the flag makes the next CheckForSerialnumberAndBatch turn serial detection back
        /// on.
        /// </summary>
        public void ResetDetectedSerial()
        {
            SerialNumberDetected = false;
        }

        /// <summary>
        /// Called from CANDataReceived for each checked frame. Serial detection stays on until
        /// SerialNumberDetected is set, and while it is on, the stored serial is reset to 0.
        /// DetectedUMRRID returns to -1 for every frame so CheckCANData can detect it afresh.
        /// </summary>
        internal void CheckForSerialnumberAndBatch()
        {
            doDetectSerialNumber = !SerialNumberDetected;
            if (doDetectSerialNumber)
            {
                DetectedSerialID = 0U;
            }

            DetectedUMRRID = -1;
            LastReceivedDataTimeStamp = Environment.TickCount;
        }

        /// <summary>
        /// Only idents outside the detected-targets window are examined. For example, with
        /// SMARTCORE_ID0 0x100 and offset 0x10, ident 0x130 gives UMRRID (0x130 - 0x100) / 0x10 =
        /// 3.
        /// </summary>
        internal void CheckForSmartcore(uint ident)
        {
            if (ident < settings.DETECTED_TARGETS_ID0 || ident >= settings.DETECTED_TARGETS_ID0 + settings.MAX_NR_IDS)
            {
                // The upper bound is inclusive and spans 16 slots (0 to 15) of
                // SMARTCORE_ID_OFFSET. UMRRID is then the distance from SMARTCORE_ID0, divided
                // by the offset.
                IsInSmartcore = ident >= settings.SMARTCORE_ID0 && ident <= settings.SMARTCORE_ID0 + 15U * settings.SMARTCORE_ID_OFFSET;
                if (IsInSmartcore)
                {
                    UMRRID = (int)((ident - settings.SMARTCORE_ID0) / settings.SMARTCORE_ID_OFFSET);
                }

                // Also called with false, so the smartcore flag can expire while other idents
                // arrive.
                HandleSmartcoreFlag(IsInSmartcore);
            }
        }
        /// <summary>
        /// True only for the four fixed idents tied to each known subtype. Every other subtype,
        /// including ANY, returns false.
        /// </summary>
        internal bool CheckForCoProcessorChannel(uint ident)
        {
            switch (DetectedSubtype)
            {
                case CANSpecInterfaceSubType.ESR21_MSR24_CR2:
                    {
                        return ident >= 0x434U && ident <= 0x437U;
                    }
                case CANSpecInterfaceSubType.ESR22_MSR25_CR3:
                    {
                        return ident >= 0x734U && ident <= 0x737U;
                    }
                default:
                    return false;
            }
        }

        protected int LastSmartcoreMessageTick { get; set; }
        /// <summary>
        /// Sets the smartcore flag on a smartcore frame and clears it once
        /// CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT passes without one. The timeout check runs
        /// after the tick is refreshed, so a fresh frame keeps the flag.
        /// </summary>
        internal virtual void HandleSmartcoreFlag(bool isInSmartCore)
        {
            if (isInSmartCore)
            {
                LastSmartcoreMessageTick = Environment.TickCount;
                ConnectionStates[0] |= ConnectionFlags.SMARTCORE_DATA_RECEIVED;
            }

            if (SmartcoreMessageTimedOut)
            {
                ConnectionStates[0] &= ~ConnectionFlags.SMARTCORE_DATA_RECEIVED;
            }

            notifyConnectionStateChangeWhenChanged(null);
        }
        internal bool SmartcoreMessageTimedOut => ThreadUtils.TimeoutOccured(LastSmartcoreMessageTick, CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT);

        /// <summary>
        /// Maps a CAN ident to a sensor index, or to -1. Without forceCheck it returns -1 when ID
        /// checking is off or the client is read/writer-only; otherwise it updates the smartcore
        /// flag and may adopt the index as UMRRID. With forceCheck it only returns the index.
        /// </summary>
        internal int CheckUMRRID(uint ident, bool forceCheck)
        {
            if (!forceCheck)
            {
                if (settings == null || !settings.CheckID || isReadWriterOnly)
                {
                    return -1;
                }
            }

            var returnID = -1;
            var detectSmartCore = false;
            var doCheck = false;
            if (settings.CANSpecIDMapping != null)
            {
                ushort lookUpResult = GetLookupID(ident);
                // ushort.MaxValue is the not-found value from GetLookupID, and results of 4 or
                // more are ignored.
                if (lookUpResult != ushort.MaxValue && lookUpResult < 4)
                {
                    returnID = lookUpResult;
                    doCheck = true;
                }
            }
            else
            {
                // Tries each sensor index in turn and stops at the first whose smartcore or data
                // window holds the ident. For the UDT window alone, UDT_ID0 0x700 with offset 0x10
                // puts ident 0x725 at index 2, in [0x720, 0x730).
                for (int i = 0; i < settings.MAX_NR_IDS; i++)
                {
                    if (CheckIfIDIsInRange(ident, i, settings.SMARTCORE_ID0, settings.SMARTCORE_ID_OFFSET, settings.SMARTCORE_ID_OFFSET))
                    {
                        doCheck = true;
                        detectSmartCore = true;
                    }
                    else if (CheckIfIDIsInRange(ident, i, settings.UDT_ID0, settings.UDT_ID_OFFSET, settings.UDT_ID_OFFSET) ||
                        CheckIfIDIsInRange(ident, i, settings.TRACKED_OBJECTS_HEADER_ID0, settings.TRACKED_OBJECTS_ID_OFFSET, settings.TRACKED_OBJECTS_HEADER_ID_RANGE) ||
                        CheckIfIDIsInRange(ident, i, settings.TRACKED_OBJECTS_ID0, settings.TRACKED_OBJECTS_ID_OFFSET, settings.TRACKED_OBJECTS_ID_RANGE) ||
                        CheckIfIDIsInRange(ident, i, settings.DETECTED_TARGETS_ID0, settings.DETECTED_TARGETS_ID_OFFSET, settings.DETECTED_TARGETS_ID_RANGE) ||
                        CheckIfIDIsInRange(ident, i, settings.STATISTICS_ID0, settings.STATISTICS_ID_OFFSET, settings.STATISTICS_ID_RANGE))
                    {
                        doCheck = true;
                    }

                    if (doCheck)
                    {
                        if (!forceCheck)
                        {
                            IsInSmartcore = detectSmartCore;
                            HandleSmartcoreFlag(IsInSmartcore);
                        }
                        returnID = i;
                        break;
                    }
                }
            }
            // A new index is adopted only when none is known yet, or when the ident is among the
            // 512 starting at TRACKED_OBJECTS_HEADER_ID0. Other frames never overwrite an existing
            // UMRRID.
            if (!forceCheck && returnID != -1 && UMRRID != returnID)
            {
                if (-1 == UMRRID || (ident >= settings.TRACKED_OBJECTS_HEADER_ID0 && ident < settings.TRACKED_OBJECTS_HEADER_ID0 + 512U))
                {
                    UMRRID = returnID;
                    string id2Info = string.Empty;
                    if (Channel > 1)
                    {
                        // Channel-adjusted ID for the log text, adding 4 for each channel above
                        // the first. For example, UMRRID 1 on Channel 3 gives 1 + 2*4 = 9.
                        int id2 = UMRRID + (Channel - 1) * 4;
                        id2Info = string.Format(Properties.Resources.string_IDDetected_CAN2, Channel, id2);
                    }
                    // The detection is logged only for UMRRTMIBClient instances.
                    if (this is UMRRTMIBClient)
                    {
                        LogFileManager.Log(string.Format(Properties.Resources.string_IDDetected, RemoteEndPoint.Address, RemoteEndPoint.Port, UMRRID) + id2Info, SwitchLevel.Verbose);
                    }
                }
            }
            return returnID;
        }
        /// <summary>
        /// Handles idents in the block that starts 48 above UDT_ID0 and has NOF_TMIB entries. When
        /// data bytes 0 and 1, read as a little-endian 16-bit value, equal 30000, UMRRID becomes
        /// the ident's offset from UDT_ID0.
        /// </summary>
        private void CheckTMIBID(SFDataItem data)
        {
            if (data.Ident >= settings.UDT_ID0 + 48U && data.Ident < settings.UDT_ID0 + 48U + TMIBClient.NOF_TMIB)
            {
                if (settings.CANSpecIDMapping != null)
                {
                    GetLookupID(data.Ident);
                }
                if (Convert.ToUInt16((data.Data[1] << 8) & 0xff00) + data.Data[0] == 30000)
                {
                    UMRRID = (int)(data.Ident - settings.UDT_ID0);
                    if (this is TCPIPClient && ConnectionMode == ConnectionModes.MoxaIsTCPServer && settings.Mode != Modes.TMIBv2Mode)
                    {
                        // One-based position in the block. For example, ident UDT_ID0 + 50 gives
                        // 50 - 48 + 1 = 3, and this is assigned to Channel only for idents below
                        // UDT_ID0 + 250.
                        int new_channel = ((int)data.Ident) - ((int)settings.UDT_ID0 + 48) + 1;
                        if (data.Ident >= settings.UDT_ID0 + 250U)
                        {
                            new_channel -= 202;
                        }
                        else
                        {
                            if (Channel != new_channel)
                            {
                                Channel = new_channel;
                                // update settings.ChannelNrOffset
                                settings.ChannelNrOffset = settings.ChannelNrOffset;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the ident first for the detected subtype and then for ANY. If both fail and no
        /// subtype has been detected yet, it falls back to the configured sensor subtype. id starts
        /// as ushort.MaxValue, which callers treat as not found.
        /// </summary>
        protected ushort GetLookupID(uint canIdent)
        {
            ushort id = ushort.MaxValue;

            if (settings.CANSpecIDMapping != null)
            {
                if (settings.CANSpecIDMapping.IdentToID(canIdent, DetectedSubtype, ref id))
                {
                    return id;
                }

                if (settings.CANSpecIDMapping.IdentToID(canIdent, CANSpecInterfaceSubType.ANY, ref id))
                {
                    return id;
                }

                if (DetectedSubtype == CANSpecInterfaceSubType.ANY && settings.CANSpecSubTypeSensors != CANSpecInterfaceSubType.ANY)
                {
                    settings.CANSpecIDMapping.IdentToID(canIdent, settings.CANSpecSubTypeSensors, ref id);
                    return id;
                }
            }

            return id;
        }

        /// <summary>
        /// True when the ident falls inside any identifier window of the mapping for the given
        /// sensor index. A null mapping or a null identifier list gives false.
        /// </summary>
        private static bool CheckIfIDIsInRange(uint canIDToCheck, int umrrID, ICANSpecIdentifierMapping mapping)
        {
            if (mapping == null || mapping.Identifier == null)
            {
                return false;
            }

            foreach (ICANSpecIdentifier ident in mapping.Identifier)
            {
                if (CheckIfIDIsInRange(canIDToCheck, umrrID, ident.ID0, ident.Offset, ident.Range))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The window for a sensor index is [base + index*offset, start + range). For example, base
        /// 0x500, offset 0x10, range 4 and index 1 give [0x510, 0x514).
        /// </summary>
        private static bool CheckIfIDIsInRange(uint canIDToCheck, int umrrID, uint canIDBase, uint canIDOffset, uint canIDRange)
        {
            uint canIDCurrentMin = (uint)(canIDBase + umrrID * canIDOffset);
            return canIDToCheck >= canIDCurrentMin && canIDToCheck < canIDCurrentMin + canIDRange;
        }
        #endregion

        /// <summary>
        /// Only requests cancellation and pauses 1 ms; it does not wait for the read loop to end.
        /// Exceptions are swallowed so that Close still reaches StopMonitoring and Disconnect.
        /// </summary>
        protected void StopIOThread()
        {
            try
            {
                ioWorker?.CancelAsync();
                Thread.Sleep(1);
            }
            catch
            {
            }

            StopMonitoring();
        }
        public virtual void Resurrection()
        {
        }

        public virtual bool Reconnect(IPEndPoint localIPEndPoint)
        {
            return false;
        }

        /// <summary>
        /// The worker is asked to stop before Disconnect, so the read loop is flagged before its
        /// socket goes away.
        /// </summary>
        public virtual void Close()
        {
            StopIOThread();
            LastReceivedDataTimeStamp = int.MinValue;
            TimeoutToRemoveClientsExpired = false;
            Disconnect();
        }

        public virtual void StopMonitoring()
        {
        }

        /// <summary>
        /// An idle worker is started again. A busy worker is left running unless it has a pending
        /// cancellation; in that case a new worker replaces it, because a BackgroundWorker cannot
        /// run twice at once. With no worker, one is created.
        /// </summary>
        public virtual void StartMonitoring()
        {
            if (ioWorker != null && !ioWorker.IsBusy)
            {
                HelperMethods.Instance.CheckForInvokationAndRunBGW(ioWorker);
                return;
            }

            if (ioWorker?.CancellationPending ?? true)
            {
                initIOWorker();
                HelperMethods.Instance.CheckForInvokationAndRunBGW(ioWorker);
            }
        }

        public virtual void UpdateHWStatus()
        {
            // The bus number is the channel, with -1 treated as 1, plus ChannelNrOffset. For
            // example, Channel 2 with offset 4 gives bus 6.
            DeviceState.Bus = (Channel != -1 ? Channel : 1) + settings.ChannelNrOffset;
            float rateFloat;
            string rateString = string.Empty;
            // DataRate changes only when GetDSPRate completes a one-second window.
            if (GetDSPRate(ref rateString, out rateFloat, true))
            {
                DeviceState.DataRate = rateFloat;
            }
        }
        public bool IsConnectionSuspended { get; private set; }

        /// <summary>
        /// Sets AddingFilter on every channel. While suspended, CANDataReceived stops queuing
        /// frames and cuts the queue limit to a tenth.
        /// </summary>
        public void SuspendConnection()
        {
            IsConnectionSuspended = true;
            for (int i = 0; i < ConnectionStates.Count; i++)
            {
                ConnectionStates[i] |= ConnectionFlags.AddingFilter;
            }
        }

        /// <summary>
        /// Clears AddingFilter on every channel, so frames are queued again under the full limit.
        /// </summary>
        public void ResumeConnection()
        {
            IsConnectionSuspended = false;
            for (int i = 0; i < ConnectionStates.Count; i++)
            {
                ConnectionStates[i] &= ~ConnectionFlags.AddingFilter;
            }
        }

        public int RxCANDataCount
        {
            get
            {
                // Locked because CANDataReceived writes the queue concurrently with readers.
                lock (readCANDataBufferLock)
                {
                    return readCANDataBuffer.Count;
                }
            }
        }
        #endregion
        #endregion
        #endregion

        #region public member vars
        public MoxaHWDeviceState DeviceState { get; protected set; }
        public CANSpecInterfaceSubType CANSpecSubType { get; set; } = CANSpecInterfaceSubType.ANY;

        /// <summary>
        /// Stored in DeviceState, so the detected subtype and the device status stay one value.
        /// </summary>
        public CANSpecInterfaceSubType DetectedSubtype
        {
            get { return this.DeviceState.SubType; }
            set
            {
                this.DeviceState.SubType = value;
            }
        }

        public virtual NetworkAddress NetworkAddress
        {
            get
            {
                return DeviceState.NetworkAddress;
            }
            set
            {
                DeviceState.NetworkAddress = value;
            }
        }

        /// <summary>
        /// Mirrored into DeviceState so the status display shows the same port.
        /// </summary>
        public virtual int Port
        {
            get { return port; }
            set
            {
                port = value;
                DeviceState.Port = value;
            }
        }


        /// <summary>
        /// Set from isDummy. It makes CheckUMRRID skip unforced checks and changes which frames
        /// CheckCANData passes for sensors.
        /// </summary>
        private bool isReadWriterOnly { get; set; }


        /// <summary>
        /// Reads -1 whenever settings.CheckID is off, even if an ID was stored. The setter also
        /// copies the value into DeviceState.DeviceID.
        /// </summary>
        public int UMRRID
        {
            get
            {
                if (!this.settings.CheckID)
                {
                    return -1;
                }

                return umrrID;
            }
            protected set
            {
                umrrID = value;
                this.DeviceState.DeviceID = value;
            }
        }

        /// <summary>
        /// Acts only when the value changes. In TMIBv2 mode with a nonzero serial, the matching
        /// entry in MoxaConnectionSettingsList supplies the channel: always for a server, and for a
        /// client only if the entry was marked as a client. That entry then records this
        /// connection's role, address and port. Without a matching entry, the serial itself becomes
        /// the channel.
        /// </summary>
        public virtual uint DetectedSerialID
        {
            get
            {
                return DeviceState.DetectedSerialNumber;
            }
            set
            {
                if (DeviceState.DetectedSerialNumber != value)
                {
                    DeviceState.DetectedSerialNumber = value;
                    if (settings.Mode == Modes.TMIBv2Mode && DetectedSerialID != 0U)
                    {
                        var msSettings = settings.MoxaConnectionSettingsList.FirstOrDefault(a => a.DeviceSerial == DetectedSerialID);
                        if (msSettings != null)
                        {
                            if (IsServer)
                            {
                                Channel = msSettings.Channel;
                            }
                            else if (msSettings.IsClient)
                            {
                                Channel = msSettings.Channel;
                            }
                            msSettings.IsClient = !IsServer;
                            msSettings.NetworkAddress = NetworkAddress.ToString();
                            msSettings.Port = Port;
                        }
                        else
                        {
                            Channel = Convert.ToInt32(DetectedSerialID);
                        }

                        settings.ChannelNrOffset = settings.ChannelNrOffset;
                    }
                }
            }
        }

        public int DetectedUMRRID { get; set; }

        public int NewUMRRID { get; set; }
        public bool IsInSmartcore { get; set; }
        public bool DoChangeUMRRID { get; set; }

        public bool TimeoutToRemoveClientsExpired { get; protected set; }
        public bool IsServer => DeviceState.IsServer;

        public virtual ConnectionModes ConnectionMode
        {
            // Derived from DeviceState.IsServer, so setting the mode and reading IsServer stay
            // consistent.
            get { return DeviceState.IsServer ? ConnectionModes.MoxaIsTCPServer : ConnectionModes.MoxaIsTCPClient; }
            set { DeviceState.IsServer = value == ConnectionModes.MoxaIsTCPServer; }
        }

        public virtual Modes Mode => Modes.Normal;
        /// <summary>
        /// A client whose Mode is UMRRMode also matches TMIBv2Mode requests. Every other mode
        /// matches only itself, and the base Mode is Normal.
        /// </summary>
        public bool ModeMatches(Modes mode)
        {
            return Mode == mode || (Mode == Modes.UMRRMode && (mode == Modes.UMRRMode || mode == Modes.TMIBv2Mode));
        }
        /// <summary>
        /// A value of -1 means unknown; CANDataReceived and UpdateHWStatus use 1 in that case.
        /// </summary>
        public int Channel { get; set; }

        public List<ConnectionState> ConnectionStates { get; private set; }

        #region IEthernetClientConnection
        public string ConnectionName { get; set; }

        public int NumberOfChannels { get; private set; }

        /// <summary>
        /// Only a real change makes ConnectionManager refresh its channel list.
        /// </summary>
        public virtual int ChannelIndex
        {
            get
            {
                return channelIndex;
            }
            set
            {
                if (channelIndex == value)
                {
                    return;
                }

                channelIndex = value;
                ConnectionManager.Instance.updateConnectionChannels(this);
            }
        }

        public event EventHandler ConnectionStatesChanged;

        /// <summary>
        /// Raises ConnectionStatesChanged only when ConnectionStates[0] differs from its value at
        /// the last raise. For a TCPIPClient in server mode, the new flags are also copied into
        /// DeviceState.State.
        /// </summary>
        protected void notifyConnectionStateChangeWhenChanged(EventArgs e = null)
        {
            if (ConnectionStates == null)
            {
                return;
            }

            if (ConnectionStates.Count == 0)
            {
                return;
            }

            if (lastConnectionState.Equals(ConnectionStates[0]))
            {
                return;
            }

            lastConnectionState = ConnectionStates[0];
            if (this is TCPIPClient && ConnectionMode == ConnectionModes.MoxaIsTCPServer)
            {
                DeviceState.State = ConnectionStates[0];
            }

            ConnectionStatesChanged?.Invoke(this, e);
        }

        public void RestartConnection(ConnectionSettings settings)
        {
        }

        public void UpdateConnection(ConnectionSettings settinmgs)
        {
        }

        public virtual ConnectionSettings GetConnectionSettings()
        {
            // Reports the channel offset, address, detected ID and serial, always in NORMAL mode.
            return new MoxaClientConnectionSettings(settings.ChannelNrOffset, this.NetworkAddress, UMRRID, MoxaOnCellConnectionSettings.Modes.NORMAL)
            {
                DetectedSerial = DetectedSerialID
            };
        }
        #endregion
        #endregion

        #region private methods

        protected virtual CommunicationType ClientCommType => CommunicationType.RS485;
        /// <summary>
        /// Exceptions are swallowed so a bad frame does not stop the calling receive loop. Log
        /// items only reach the log. With DirectLoopback the frame is echoed to the send buffer and
        /// never queued. Frames that CheckCANData rejects are dropped.
        /// </summary>
        protected virtual void CANDataReceived(SFDataItem rcvData)
        {
            try
            {
                rcvData.CAN = Channel != -1 ? Channel : 1;
                if (rcvData is CANData)
                {
                    ((rcvData as CANData)).ReadReturnValue = (int)ReadReturnValues.NewData;
                }

                if (rcvData is LogDataItem)
                {
                    string logMessage = string.Format("CH {0}{2}: {1}", rcvData.CAN, (rcvData as LogDataItem).LogInfo, DetectedSerialID == 0U ? string.Empty : string.Format(" [0x{0:X8}]", DetectedSerialID));
                    LogManager.Instance.AddLogEntry(logMessage, SwitchLevel.Verbose, null, true);
                    return;
                }

                if (settings.DirectLoopback)
                {
                    AddCANMessageToSendBuffer(rcvData);
                    return;
                }

                CheckForSerialnumberAndBatch();
                if (!CheckCANData(rcvData))
                {
                    return;
                }

                // When ConnectionManager.IsBlack returns true for this serial and communication
                // type, the connection is suspended before queuing.
                if (ConnectionManager.IsBlack(DetectedSerialID, ClientCommType))
                {
                    SuspendConnection();
                }

                lock (readCANDataBufferLock)
                {
                    if (!IsConnectionSuspended)
                    {
                        readCANDataBuffer?.Enqueue(rcvData);
                    }

                    // Oldest frames are removed in bulk. Normally, more than 10000 queued frames
                    // are cut down to 8000; while suspended, the limit is 1000 and the queue is
                    // cut to 800.
                    int rxCANDataBufferLimit = IsConnectionSuspended ? MaxRxBufferSize / 10 : MaxRxBufferSize;
                    if (readCANDataBuffer.Count > rxCANDataBufferLimit)
                    {
                        while (readCANDataBuffer.Count > rxCANDataBufferLimit * 8 / 10)
                        {
                            readCANDataBuffer.Dequeue();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false to drop a frame. Serial detection runs while it is pending or for TMIB
        /// clients. Otherwise, a read/writer-only sensor, or a sensor without UMRRID that receives
        /// a PortDataItem, sets DetectedUMRRID and returns before the ID and subtype checks.
        /// </summary>
        protected virtual bool CheckCANData(SFDataItem data)
        {
            CheckForSmartcore(data.Ident);
            if (this is TMIBClient || doDetectSerialNumber)
            {
                DetectSerial(data);
            }
            else
            {
                if (IsSensor && isReadWriterOnly)
                {
                    // A read/writer-only sensor accepts the frame only while DetectedUMRRID is
                    // negative, and fills it from a forced CheckUMRRID.
                    if (DetectedUMRRID < 0)
                    {
                        DetectedUMRRID = CheckUMRRID(data.Ident, true);
                        return true;
                    }
                    return false;
                }
                else if (IsSensor && UMRRID < 0 && data is PortDataItem)
                {
                    DetectedUMRRID = data.CAN;
                    return true;
                }
            }

            if (IsSensor)
            {
                CheckUMRRID(data.Ident, false);
            }

            if (IsTMIB)
            {
                CheckTMIBID(data);
            }

            DetectSubtype(data);
            return true;
        }

        /// <summary>
        /// Tries three sources in order and stops at the first that yields a serial: the CANSpec
        /// mapping parser, then the settings callback (0 means no serial), then the fixed ident
        /// rules in DetectSerialLegacy. Each success turns detection off.
        /// </summary>
        internal virtual void DetectSerial(SFDataItem data)
        {
            if (settings.CANSpecIDMapping != null)
            {
                uint parsedSerial = 0U;
                if (settings.CANSpecIDMapping.TryParseSerial(data, ref parsedSerial))
                {
                    // The parsed serial also becomes the channel while no channel is set or the
                    // channel still equals the port.
                    if (0 >= Channel || Port == Channel)
                    {
                        // Speziell für tMIB2(HW=1) damit den richtigen Kanal lernt
                        Channel = Convert.ToInt32(parsedSerial);
                    }

                    DetectedSerialID = parsedSerial;
                    doDetectSerialNumber = false;
                    SerialNumberDetected = true;
                    return;
                }
            }

            if (settings.GetSerialCallback != null)
            {
                uint serial = settings.GetSerialCallback(data);
                if (serial != 0U)
                {
                    DetectedSerialID = serial;
                    doDetectSerialNumber = false;
                    SerialNumberDetected = true;
                    ConnectionStatesChanged?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }

            DetectSerialLegacy(data);
        }

        /// <summary>
        /// Runs the forced sensor ID check first, so the statistics rule below can use
        /// DetectedUMRRID. Frames with 7 or fewer data bytes are then ignored.
        /// </summary>
        private void DetectSerialLegacy(SFDataItem data)
        {
            if (IsSensor && DetectedUMRRID < 0)
            {
                DetectedUMRRID = CheckUMRRID(data.Ident, true);
            }

            if (data.DataLength <= 7)
            {
                return;
            }

			if (IsSensor && data is PortDataItem)
			{
				DetectedSerialID = data.IDClient;
				DetectedUMRRID = data.CAN;
				doDetectSerialNumber = false;
				SerialNumberDetected = true;
				return;
			}

			// For a UDT frame among the first 16 idents whose bytes 0 and 1 hold the values
			// compared here, the serial is taken from bytes 2 to 5.
			if (IsSensor && data.Ident >= settings.UDT_ID0 && data.Ident <= settings.UDT_ID0 + 15U && data.Data[0] == 107 && data.Data[1] == 0)
            {
                DetectedSerialID = BitConverter.ToUInt32(data.Data, 2);
                doDetectSerialNumber = false;
                SerialNumberDetected = true;
                return;
            }
            // Matches the instant statistics frame of the detected sensor. For example, index 2
            // with offset 0x10 gives ident ID0 + 0x20, and the serial is taken from bytes 4 to 7.
            if (IsSensor && DetectedUMRRID >= 0 && data.Ident == (long)settings.INSTANT_STATISTICS_ID0 + DetectedUMRRID * (long)settings.INSTANT_STATISTICS_OFFSET && data.DataLength == 8)
            {
                DetectedSerialID = BitConverter.ToUInt32(data.Data, 4);
                doDetectSerialNumber = false;
                SerialNumberDetected = true;
                return;
            }
            // Unlike the rules above, this one is not limited to sensors, and it is the only rule
            // that also sets OPEN and notifies.
            if (data.Ident >= settings.UDT_ID0 && data.Ident < settings.UDT_ID0 + settings.UDT_ID_RANGE && data.Data[0] == 53 && data.Data[1] == 117)
            {
                DetectedSerialID = BitConverter.ToUInt32(data.Data, 4);
                doDetectSerialNumber = false;
                SerialNumberDetected = true;
                ConnectionStates[0] |= ConnectionFlags.OPEN;
                notifyConnectionStateChangeWhenChanged(null);
            }
        }

        /// <summary>
        /// Runs until a mask in SerialBitMaks, keyed by the ident, matches with a concrete subtype.
        /// Subtype detection then stops for later frames.
        /// </summary>
        protected virtual void DetectSubtype(SFDataItem data)
        {
            if (settings.CANSpecIDMapping == null || !detectSubtype)
            {
                return;
            }

            if (settings.CANSpecIDMapping.SerialBitMaks.ContainsKey(data.Ident))
            {
                ISignalMask signalMask = settings.CANSpecIDMapping.SerialBitMaks[data.Ident];
                if (signalMask.Matches(data.Data) && signalMask.Subtype != CANSpecInterfaceSubType.ANY)
                {
                    DetectedSubtype = signalMask.Subtype;
                    detectSubtype = false;
                }
            }
        }

        /// <summary>
        /// Cleared once DetectSubtype finds a subtype; nothing in this class sets it back.
        /// </summary>
        private bool detectSubtype = true;
        protected bool doDetectSerialNumber;
        /// <summary>
        /// Once set, detection stays off until ResetDetectedSerial clears it.
        /// </summary>
        protected bool SerialNumberDetected;
        #endregion
    }
}
