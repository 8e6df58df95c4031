/*
 * Keeps one REST device connection per client ID and links a protocol adapter, a requester for
 * outgoing data, a UDT manager and an alive manager into one client. Create picks a subclass from
 * the client type in the ID, applies server settings and registers the client under its IP-derived
 * key. Inbound bytes go into a ring buffer for the adapter, and decoded items land in a bounded
 * response queue that GetSFData drains. Alive items and timeouts set flags in the first
 * ConnectionStates entry, which the ConnectionState getter maps to a four-value state and reports
 * through ConnectionStatesChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.HW.REST.Properties;
using SmartFrame.Modules.DataPro.Commander;
using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;
using ConnectionStateFlags = SmartFrame.App.Forms.Connection.ConnectionState;

namespace SmartFrame.Modules.HW.REST
{
    /// <summary>
    /// Most per-device values (address, port, channel, serial, credentials) are stored in
    /// DeviceState, so the status object and this client always show the same values.
    /// </summary>
    abstract public class RESTClient : IRESTClientConnection, IUDTReceiver, INotifyAlive, IDisposable
    {
        /// <summary>
        /// Serialises SFDataReceived so that two decoded items are never queued and trimmed at the
        /// same time.
        /// </summary>
        private object DataInputGate = new object();

        /// <summary>
        /// Both buffers go to the adapter in the constructor and are disposed and set to null on
        /// Dispose, so later calls such as UDTDataReceived become no-ops.
        /// </summary>
        private RingBuffer<byte[]> RXBuffer = new RingBuffer<byte[]>(30);
        private RingBuffer<byte[]> TXBuffer = new RingBuffer<byte[]>(30);
        /// <summary>
        /// Upper bound for responseQueue before SFDataReceived trims it down to 80 percent.
        /// </summary>
        private const int MaxResponseQueueLength = 20;
        /// <summary>
        /// Milliseconds with no alive item after which IsNotAlive reports the device as not alive.
        /// </summary>
        private const int IsAliveTimeOut = 5000;

        private RESTProtocolAdapter UATUDTAdapter
        {
            get { return adapter; }
            // Assigning the adapter wires its callbacks: outgoing bytes go through sendRESTData,
            // and decoded items come back through SFDataReceived. Assigning null, as Disconnect
            // does, skips the wiring.
            set
            {
                adapter = value;
                if (UATUDTAdapter != null)
                {
                    UATUDTAdapter.SendToHardware = sendRESTData;
                    UATUDTAdapter.ReceiveFrameworkData = SFDataReceived;

                    UATUDTAdapter.ConvertSFDataData = RESTManager.GetRESTMessage;
                    UATUDTAdapter.ConvertRESTMsg = RESTManager.GetSFData;
                }
            }
        }
        private RESTProtocolAdapter adapter;

        public RESTHWStatus.DeviceState DeviceState { get; protected set; }
        protected IUATRequester UATSender { get; set; }

        protected IUDTManager UDTManager { get; set; }
        protected IRESTConnectionManager AliveManager { get; set; }

        protected RESTSettings Settings { get { return settings; } }
        protected RESTSettings settings;

        /// <summary>
        /// Builds "address:port", with the port formatted by IPPortConverter.
        /// </summary>
        public string ConnectionString => $"{NetworkAddress}:{Generic.TypeConverters.IPPortConverter.Instance.ConvertToString(Port)}";

        /// <summary>
        /// The port is 0 here, so only the address of this endpoint is meaningful.
        /// </summary>
        public IPEndPoint RemoteEndPoint => new IPEndPoint(NetworkAddress.AsIPAddress, 0);

        /// <summary>
        /// True only while both the adapter and the requester are set. Disconnect clears both, so
        /// after it every send fails.
        /// </summary>
        public bool Connected => UATUDTAdapter != null && UATSender != null;

        /// <summary>
        /// Starts at long.MaxValue and is replaced by Init and by each matching alive item.
        /// </summary>
        protected long LastReceivedAliveTimeStamp = long.MaxValue;
        bool isOperating;
        RESTConnectionStates connectionState;
        
        protected virtual bool IsComHub { get => false; }
        protected virtual bool IsSensor { get => false; }

        internal virtual Unit.ClientIDTypes UnitClientType => Unit.ClientIDTypes.Undefined;
        /// <summary>
        /// Combines the detected serial with the subclass client type, so the same serial gives
        /// different IDs for different subclasses.
        /// </summary>
        internal uint ClientID => Unit.SN2ID(DetectedSerialID, UnitClientType);

        public bool TimeoutToRemoveClientsExpired { get; protected set; }
        ConnectionState lastConnectionState;
        /// <summary>
        /// Checked against IsAliveTimeOut (5000 ms) from the last alive stamp.
        /// </summary>
        internal bool IsNotAlive => ThreadUtils.TimeoutOccured(ref LastReceivedAliveTimeStamp, IsAliveTimeOut);
        /// <summary>
        /// True once an address other than None and a port from 1 to 65534 are set. Until then,
        /// Notify calls may adopt address and port from outside.
        /// </summary>
        internal bool HadValidConnection => !NetworkAddress.None.Equals(NetworkAddress.AsIPAddress) && Port > 0 && Port < ushort.MaxValue;
        /// <summary>
        /// The constructor always puts one entry into ConnectionStates, so index 0 exists. All flag
        /// changes of this client go through this entry.
        /// </summary>
        internal ConnectionState RESTConnectionState { get => ConnectionStates[0]; set => ConnectionStates[0] = value; }
        /// <summary>
        /// Raises ConnectionStatesChanged only when entry 0 differs from the last value raised, so
        /// repeated calls with an unchanged state stay silent.
        /// </summary>
        protected void notifyConnectionStateChangeWhenChanged(EventArgs e)
        {
            if (ConnectionStates == null)
                return;
            if (ConnectionStates.Count == 0)
                return;
            if (lastConnectionState.Equals(ConnectionStates[0]))
                return;
            lastConnectionState = ConnectionStates[0];
            ConnectionStatesChanged?.Invoke(this, e);
        }
        protected object connectionStateLock = new object();
        public RESTConnectionStates ConnectionState
        {
            // Refreshes the flags first and then maps them in priority order: Parallel, then
            // Selected, then INITIALIZED, then a past valid endpoint, then EXPECT_DATA. For
            // example, INITIALIZED with EXPECT_DATA and no Offline flag gives Connected.
            // INITIALIZED with Offline keeps the previous value.
            get
            {
                UpdateConnectionState();
                // Offline is set by UpdateConnectionState when the alive timeout has passed, so
                // "configured" here means the device is still counted as alive.
                var connectionConfigured = !RESTConnectionState.HasFlag(ConnectionStateFlags.Offline);
                if (RESTConnectionState.HasFlag(ConnectionStateFlags.Parallel))
                    connectionState = RESTConnectionStates.TryingToConnect;
                else if (RESTConnectionState.HasFlag(ConnectionStateFlags.Selected))
                    connectionState = RESTConnectionStates.Connected;
                else if (RESTConnectionState.HasFlag(ConnectionStateFlags.INITIALIZED))
                {
                    if (connectionConfigured)
                        connectionState = RESTConnectionState.HasFlag(ConnectionStateFlags.EXPECT_DATA) ? RESTConnectionStates.Connected :  RESTConnectionStates.NotConnected;
                }
                else if (HadValidConnection)
                    connectionState = RESTConnectionStates.ConnectionLost;
                else if (!RESTConnectionState.HasFlag(ConnectionStateFlags.EXPECT_DATA))
                    connectionState = RESTConnectionStates.NotConnected;
                else if (connectionConfigured)
                    connectionState = RESTConnectionStates.TryingToConnect;
                else
                    connectionState = RESTConnectionStates.NotConnected;
                // The getter itself may raise ConnectionStatesChanged, so reading this property
                // can notify subscribers.
                notifyConnectionStateChangeWhenChanged(null);
                return connectionState;
            }
            set
            {
                lock (connectionStateLock)
                {
                    connectionState = value;
                }
                notifyConnectionStateChangeWhenChanged(null);
            }
        }

        public enum RESTConnectionStates
        {
            NotConnected,
            Connected,
            TryingToConnect,
            ConnectionLost,
        }
        /// <summary>
        /// The key comes only from the IP address, so two clients at the same address share the
        /// same registration key.
        /// </summary>
        public static uint GetKey(IPAddress ip) => Unit.IP2ID(ip, Unit.ClientIDTypes.REST);
        public uint Key => GetKey(NetworkAddress.AsIPAddress);
        public static RESTClient Create(uint id, RESTSettings settings, IUATRequester requester, IUDTManager manager,
            IRESTConnectionManager connectionManager, HMIRESTServerSettings mss)
        {
            RESTClient returnClient = null;
            try
            {
                switch (Unit.ID2ClientType(id))
                {
                    case Unit.ClientIDTypes.Undefined:
                        returnClient = UMRRRESTClient.Create(id, settings);
                        break;
                    case Unit.ClientIDTypes.Fleet:
                    case Unit.ClientIDTypes.REST:
                        returnClient = ComHubRESTClient.Create(id, settings);
                        break;
                    default:
                        // For an unhandled client type nothing was created, so there is nothing to
                        // dispose.
                        return returnClient;
                }
                // Notify is called before Init because Init registers under Key, which depends on
                // the network address that Notify may set.
                returnClient?.Notify(mss);
                if (returnClient?.Init(requester, manager, connectionManager) == true)
                    return returnClient;
            }
            catch
            {
            }
            returnClient?.Dispose();
            return null;
        }

        protected virtual bool Init(uint id)
        {
            // Derives the serial from the ID. Setting it may look up a channel from the settings
            // list, but the next lines then force Channel to the serial number value.
            DetectedSerialID = Unit.ID2SN(id);
            SerialNumberDetected = true;
            Channel = Convert.ToInt32(Unit.ID2SN(id));
            return true;
        }

        protected virtual bool Init(IUATRequester requester, IUDTManager manager, IRESTConnectionManager connectionManager)
        {
            // An adapter is needed to carry any traffic, so without one registration is refused.
            if (UATUDTAdapter == null)
                return false;
            if (manager == null && requester == null)
                return false;
            try
            {
                UATSender = requester;
                UDTManager = manager;
                // Registration with the UDT manager is what routes received bytes into
                // UDTDataReceived for this client.
                UDTManager.Register(this, Key);
                AliveManager = connectionManager;
                AliveManager.Register(Key, NetworkAddress.AsIPAddress);
                // Backdates the alive stamp by IsAliveTimeOut plus 1 ms, so the 5000 ms alive
                // check counts as already passed until the first matching alive item arrives.
                LastReceivedAliveTimeStamp = Environment.TickCount - IsAliveTimeOut-1;
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The flag list gets its single NONE entry before anything reads RESTConnectionState. The
        /// adapter is created before the settings check, so it exists even with null settings.
        /// </summary>
        protected RESTClient(RESTSettings settings)
        {
            ConnectionName = "RESTClient";
            NumberOfChannels = 1;
            ConnectionStates = new List<ConnectionState> { ConnectionStateFlags.NONE };

            UATUDTAdapter = new RESTProtocolAdapter(RXBuffer, TXBuffer);

            DeviceState = new RESTHWStatus.DeviceState();
            if (settings == null)
                return;
            this.settings = settings;
            connectionState = RESTConnectionStates.NotConnected;
        }
        #region IDisposable Support
        protected bool disposedValue;

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Runs only once, because disposedValue blocks later calls. The managed path stops
        /// monitoring and frees the buffers, and Close then unregisters the client.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    StopMonitoring();
                    RXBuffer?.Dispose();
                    RXBuffer = null;
                    TXBuffer?.Dispose();
                    TXBuffer = null;
                }

                Close();

                disposedValue = true;
            }
        }
        #endregion

        /// <summary>
        /// Under the lock, sets entry 0 from the alive stamp. When the removal timeout has passed,
        /// all flags are cleared. When only the alive timeout has passed, INITIALIZED is cleared
        /// and Offline is set. Otherwise the reverse. The connection manager is told only when the
        /// flags changed.
        /// </summary>
        internal void UpdateConnectionState()
        {
            lock (connectionStateLock)
            {
                // If no settings are present, a 1 ms removal timeout is used.
                TimeoutToRemoveClientsExpired = ThreadUtils.TimeoutOccured(ref LastReceivedAliveTimeStamp, settings?.TimeoutToRemoveClients ?? 1) ;
                var previousState = RESTConnectionState;
                if (TimeoutToRemoveClientsExpired)
                    RESTConnectionState = ConnectionStateFlags.NONE;
                else if (IsNotAlive)
                {
                    // IsServer is always true for this class, so INITIALIZED follows the alive
                    // state.
                    if (IsServer)
                        RESTConnectionState &= ~ConnectionStateFlags.INITIALIZED;
                    RESTConnectionState |= ConnectionStateFlags.Offline;
                }
                else
                {
                    RESTConnectionState &= ~ConnectionStateFlags.Offline;
                    if (IsServer)
                        RESTConnectionState |= ConnectionStateFlags.INITIALIZED;
                }
                if (previousState != RESTConnectionState )
                    ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, RESTConnectionState, Channel));
            }
        }
        int lastStatusTick;
        int logStateCounter;
        /// <summary>
        /// Copies the refreshed flags and bus into DeviceState. The time stamp here lets
        /// SFDataReceived limit refreshes to one per second.
        /// </summary>
        public virtual void UpdateHWStatus()
        {
            UpdateConnectionState();
            DeviceState.State = RESTConnectionState;
            // When Channel is -1, the bus is taken as one plus the configured channel offset. For
            // example, an offset of 4 gives bus 5.
            DeviceState.Bus = Channel != -1 ? Channel : 1 + settings.ChannelNrOffset;

            lastStatusTick = Environment.TickCount;
        }

        internal void LogState()
        {
            // Logs a lost connection at most twice. The counter goes back to 0 with each matching
            // alive item, so a new loss after recovery is logged again.
            if (ConnectionState == RESTConnectionStates.ConnectionLost && !TimeoutToRemoveClientsExpired && logStateCounter < 2)
            {
                logStateCounter++;
                LogFileManager.Instance.WriteToLogFile(string.Format(Resources.RESTClient_Lost_Connection, ConnectionString, ClientID), SwitchLevel.Info);
            }
        }

        /// <summary>
        /// Entry point for raw device bytes from the UDT manager. The adapter reads them from
        /// RXBuffer.
        /// </summary>
        public void UDTDataReceived(byte[] data) => RXBuffer?.add(data);

        public void NotifyActivation(bool isRunning)
        {
            if (isRunning)
            {
                StartMonitoring();
                return;
            }
            StopMonitoring();
        }
        /// <summary>
        /// Accepts an alive item only for this client ID. The first item adopts the server address
        /// and port, and later items from another IP are rejected. Accepting an item refreshes the
        /// alive stamp, sets INITIALIZED and clears Selected.
        /// </summary>
        public bool Notify(AliveDataItem aliveItem)
        {
            if (!ClientID.Equals(aliveItem.ClientID))
                return false;
            if (!HadValidConnection)
            {
                DeviceState.NetworkAddress = NetworkAddress = new NetworkAddress(aliveItem.ServerIP.ToString());
                DeviceState.Port = Port = aliveItem.ServerPort;
            }

            if (!Equals(aliveItem.ServerIP, NetworkAddress.AsIPAddress))
                return false;
            logStateCounter = 0;
            LastReceivedAliveTimeStamp = Environment.TickCount;
            RESTConnectionState = (RESTConnectionState | ConnectionStateFlags.INITIALIZED) & ~ConnectionStateFlags.Selected ;
            if (!IsConnectionSuspended)
                ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, RESTConnectionState, Channel));
            return true;
        }
        /// <summary>
        /// Applies the server settings for this client. A null argument is accepted as a no-op, so
        /// Create can go on without them.
        /// </summary>
        public bool Notify(HMIRESTServerSettings rss)
        {
            if (rss == null)
                return true;
            if (!ClientID.Equals(rss.ClientID))
                return false;

            // Without a valid endpoint, the settings fill in address, port, path and credentials.
            // Otherwise the client's own address and port are written back into the settings
            // object.
            if (!HadValidConnection)
            {
                NetworkAddress = new NetworkAddress(rss.NetworkAddress);
                Port = Convert.ToInt32(rss.Port);
                Path = rss.Path;
                UserName = rss.UserName;
                Password = rss.Password;
                UnitType = UnitClientType.ToString();

            }
            else
            {
                rss.NetworkAddress = NetworkAddress.ToString();
                rss.Port = Convert.ToUInt32(Port);

            }
            // The channel from the settings sets the bus, the adapter channel and ChannelIndex in
            // one chain.
            DeviceState.Bus = Channel = ChannelIndex = rss.Channel;
            DeviceState.ClientID = ClientID;

            // EXPECT_DATA is what lets an INITIALIZED, alive device map to Connected.
            RESTConnectionState |= ConnectionStateFlags.EXPECT_DATA;

            return true;
        }

        public virtual void ClearOutputBuffer() => UATUDTAdapter?.clearTXBuffer();
        /// <summary>
        /// True only when at least two items are waiting in the adapter's transmit buffer.
        /// </summary>
        public virtual bool BufferIsFilled => (UATUDTAdapter?.TXBufferCount ?? 0) > 1;

        public virtual void SendFrameworkData(SFDataItem data)
        {
            if (!IsConnectionSuspended)
                UATUDTAdapter?.SendFrameworkData(data);
        }
        public virtual void SendRESTData(RESTDataItem data)
        {
        }

        /// <summary>
        /// Called by the adapter to send an encoded message. It returns false when the client is
        /// not connected, when the requester throws, or when it returns 0.
        /// </summary>
        bool sendRESTData(byte[] data) => sendData(data, data.Length);
        private bool sendData(byte[] data, int nrBytesToSend)
        {
            if (!Connected)
                return false;
            int result = 0;
            try
            {
                result = UATSender.SendDataRequest(data, nrBytesToSend, this);
            }
            catch (Exception)
            {
            }
            if (result == 0)
                return false;
            return true;
        }

        object readCANDataBufferLock = new object();
        /// <summary>
        /// Filled by SFDataReceived and drained one item at a time by GetSFData, both under
        /// readCANDataBufferLock.
        /// </summary>
        protected Queue<SFDataItem> responseQueue = new Queue<SFDataItem>();
        protected object connectionLock = new object();

        public List<ConnectionState> ConnectionStates { get; }
        public string ConnectionName { get; internal set; }
        public int NumberOfChannels { get; }
        public int ChannelIndex { get; set; }
        public event EventHandler ConnectionStatesChanged;
        public bool IsConnectionSuspended { get; }
        public void SuspendConnection()
        {
        }
        public void ResumeConnection()
        {
        }
        public void RestartConnection(ConnectionSettings settings)
        {
        }
        public void UpdateConnection(ConnectionSettings settings)
        {
        }
        /// <summary>
        /// Uses the configured channel offset, the current address, three empty strings and port
        /// 80.
        /// </summary>
        public virtual ConnectionSettings GetConnectionSettings() => new RESTConnectionSettings(settings.ChannelNrOffset, NetworkAddress, "", "", "", 80u);

        #region IClient Members
        public NetworkAddress NetworkAddress { get => DeviceState.NetworkAddress; set => DeviceState.NetworkAddress = value; }
        public int Port { get => DeviceState.Port; set => DeviceState.Port = value; }
        public int Channel
        {
            get => DeviceState.Bus;
            // Keeps the adapter's channel in step with the bus number in DeviceState.
            set
            {
                DeviceState.Bus = value;
                if (adapter != null)
                    adapter.Channel = value;
            }
        }

        public bool IsServer => true;
        public uint DetectedSerialID
        {
            get => DeviceState.DetectedSerialNumber;
            set
            {
                // Acts only when the value changes. For a non-zero serial, the channel comes from
                // the matching device entry in ClientConnectionSettingsList; with no match, the
                // serial itself is used as the channel.
                if (DeviceState.DetectedSerialNumber != value)
                {
                    DeviceState.DetectedSerialNumber = value;
                    if (DetectedSerialID != uint.MinValue)
                    {
                        var rss = settings.ClientConnectionSettingsList.FirstOrDefault(a => a.DeviceSerial == DetectedSerialID);
                        Channel = rss?.Channel ?? Convert.ToInt32(DetectedSerialID);
                        settings.ChannelNrOffset = settings.ChannelNrOffset;
                    }
                }
            }
        }

        public string UnitType { get => DeviceState.UnitType; set => DeviceState.UnitType = value; }
        public string Path { get => DeviceState.Path; set => DeviceState.Path = value; }
        public string UserName { get => DeviceState.UserName; set => DeviceState.UserName = value; }
        public string Password { get => DeviceState.Password; set => DeviceState.Password = value; }

        public void ResetDetectedSerial()
        {
            SerialNumberDetected = false;
        }

        /// <summary>
        /// Returns false with outData unchanged when the queue is empty. Otherwise it hands out the
        /// oldest decoded item.
        /// </summary>
        public bool GetSFData(ref SFDataItem outData)
        {
            lock (readCANDataBufferLock)
            {
                if ((responseQueue?.Count ?? 0) == 0)
                    return false;
				outData = responseQueue.Dequeue();
                return true;
            }
        }
        #endregion

        #region UDT Stuff
        protected bool doDetectSerialNumber;

        /// <summary>
        /// Called by the adapter for each decoded item. It tags the item with the channel (1 when
        /// Channel is -1), queues it and trims the queue, refreshes the status at most once per
        /// second, and finally raises a state change if entry 0 changed.
        /// </summary>
        void SFDataReceived(SFDataItem rcvData)
        {
            lock (DataInputGate)
            {
                try
                {
                    rcvData.CAN = Channel != -1 ? Channel : 1;
                    // A serial found by ConnectionManager.IsBlack triggers SuspendConnection.
                    if (ConnectionManager.IsBlack(DetectedSerialID, App.Forms.Connection.CommunicationType.REST))
                        SuspendConnection();
                    lock (readCANDataBufferLock)
                    {
                        if (!IsConnectionSuspended)
                            responseQueue?.Enqueue(rcvData);
                        // Trimming removes the oldest items down to 80 percent of the limit. For
                        // example, with the limit of 20, a 21st item makes the loop drop the 5
                        // oldest, leaving 16. With the suspended limit of 2, the queue drops to 1.
                        var maxLength = IsConnectionSuspended ? 2 : MaxResponseQueueLength;
                        if (responseQueue.Count > maxLength)
                        {
                            while (responseQueue.Count > maxLength * 0.8)
                                responseQueue.Dequeue();
                        }
                    }
                    if (ThreadUtils.TimeoutOccured(lastStatusTick, 1000))
                        UpdateHWStatus();
                    // Outside monitoring, received data alone marks the client Connected. During
                    // monitoring, the Selected flag is cleared instead.
                    if (!Controller.Instance.Monitoring)
                        connectionState = RESTConnectionStates.Connected;
                    else
                        ConnectionStates[0] &= ~ConnectionStateFlags.Selected;
                }
                catch
                {

                }
                finally
                {
                    notifyConnectionStateChangeWhenChanged(null);
                }
            }
        }

        #endregion
        #region IOWorker Methods
        protected bool SerialNumberDetected;
        protected BackgroundWorker ioWorker = null;
        public bool IsIOWorkerBusy => ioWorker?.IsBusy ?? false;

        /// <summary>
        /// Returns at once unless the state is Connected and the adapter and requester are set.
        /// After that it loops until cancellation is requested, re-checking the connection under
        /// connectionLock and sleeping while it is missing.
        /// </summary>
        protected virtual void ioWorker_DoWork_2G(object sender, DoWorkEventArgs e)
        {
            if (connectionState != RESTConnectionStates.Connected || !Connected)
                return;
            while (!ioWorker.CancellationPending)
            {
                try
                {
                    if (Program.IsHeadless || Controller.Instance.Monitoring)
                    {  
                        lock (connectionLock)
                        {
                            if (!Connected)
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                        }
                    }
                    else
                        Thread.Sleep(200);
                }
                catch
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Creates a new cancellable worker each time it is called. The previous worker, if any, is
        /// just replaced.
        /// </summary>
        protected void initIOWorker()
        {
            ioWorker = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true
            };

            ioWorker.DoWork += new DoWorkEventHandler(ioWorker_DoWork_2G);
        }
        #endregion IOWorker Methods

        #region Connect/Disconnect Methods

        /// <summary>
        /// Tells the connection manager the flags are NONE, unregisters from both managers and
        /// disposes the adapter. Clearing the references then makes Connected false. The finally
        /// block clears INITIALIZED and EXPECT_DATA even if an earlier step threw.
        /// </summary>
        protected virtual void Disconnect()
        {
            try
            {
                ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, ConnectionStateFlags.NONE, Channel));
                UDTManager?.Unregister(this);
                AliveManager?.Unregister(Key);

                try
                {
                    UATUDTAdapter?.Dispose();
                }
                catch { }

                UDTManager = null;
                UATSender = null;
                UATUDTAdapter = null;
                AliveManager = null;
            }
            catch
            {
            }
            finally
            {
                lock (connectionLock)
                {
                    RESTConnectionState &= ~ConnectionStateFlags.INITIALIZED;
                    RESTConnectionState &= ~ConnectionStateFlags.EXPECT_DATA;
                }
                notifyConnectionStateChangeWhenChanged(null); 
            }
        }

        /// <summary>
        /// Start Sending/Receiving data. Protocol Adapter is activated.
        /// </summary>
        private void startOperating()
        {
            // Clearing both buffers first stops stale bytes from an earlier session from reaching
            // the adapter.
            RXBuffer?.clear();
            TXBuffer?.clear();
            LogFileManager.Instance.WriteToLogFile("RESTClient.startOperating", SwitchLevel.Info, true);
            isOperating = true;
            UATUDTAdapter?.startOperating();
            lock (connectionLock)
                connectionState = RESTConnectionStates.TryingToConnect;

            notifyConnectionStateChangeWhenChanged(null);
        }

        /// <summary>
        /// Stop Sending/Receiving data. Protocol Adapter is deactivated.
        /// </summary>
        private void stopOperating()
        {
            // Reports NONE to the connection manager before the adapter stops, then clears the
            // flags that mark the device as ready.
            isOperating = false;
            ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, ConnectionStateFlags.NONE, Channel));
            UATUDTAdapter?.stopOperating();

            lock (connectionLock)
            {
                RESTConnectionState &= ~ConnectionStateFlags.INITIALIZED;
                RESTConnectionState &= ~ConnectionStateFlags.EXPECT_DATA;
            }

            notifyConnectionStateChangeWhenChanged(null);
        }
        /// <summary>
        /// Starts operating and then makes sure a worker runs. With no worker, or one whose
        /// cancellation is pending, a new worker is created. An idle worker is restarted. A busy
        /// worker that is not cancelling is left alone.
        /// </summary>
        public virtual void StartMonitoring()
        {
            startOperating();
            if (ioWorker != null && !ioWorker.IsBusy)
            {
                HelperMethods.Instance.CheckForInvokationAndRunBGW(ioWorker);
            }
            else if (ioWorker?.CancellationPending ?? true)
            {
                initIOWorker();
                HelperMethods.Instance.CheckForInvokationAndRunBGW(ioWorker);
            }
        }

        public virtual void StopMonitoring()
        {
            stopOperating();
        }

        /// <summary>
        /// Requests cancellation only from a running worker and then stops operating. It does not
        /// wait for the worker to end.
        /// </summary>
        protected void StopIOThread()
        {
            if (ioWorker?.IsBusy ?? false)
            {
                ioWorker?.CancelAsync();
            }
            StopMonitoring();
        }

        public virtual void Resurrection()
        {
            
        }

        public virtual bool Reconnect(IPEndPoint localIPEndPoint) => false;

        /// <summary>
        /// Used by Dispose. It stops the worker and operation, resets the removal flag and then
        /// unregisters. Because of this order, the connection manager gets NONE from both
        /// stopOperating and Disconnect.
        /// </summary>
        public virtual void Close()
        {
            StopIOThread();
            TimeoutToRemoveClientsExpired = false;
            Disconnect();
        }

        #endregion Connect/Disconnect Methods
    }
    public class ComHubRESTClient : RESTClient, IComHubRESTConnection
    {
        /// <summary>
        /// Returns a client only for IDs of type REST. Init(id) sets the serial and channel before
        /// the base factory registers the client.
        /// </summary>
        internal static RESTClient Create(uint id, RESTSettings settings)
        {
            if (Unit.ID2ClientType(id) != Unit.ClientIDTypes.REST)
                return null;
            ComHubRESTClient returnClient = null;
            try
            {
                returnClient = new ComHubRESTClient(settings);
                if (returnClient.Init(id))
                    return returnClient;
            }
            catch
            {
            }
            returnClient?.Dispose();
            return null;
        }

        private ComHubRESTClient(RESTSettings settings) : base(settings)
        {
            ConnectionName = "ComHubRESTClient";
        }

        protected override bool IsComHub => true;

        /// <summary>
        /// Gives REST as the client type, so ClientID for this subclass is built from the serial
        /// with the REST type.
        /// </summary>
        internal override Unit.ClientIDTypes UnitClientType => Unit.ClientIDTypes.REST;
    }
    public class UMRRRESTClient : RESTClient, IUMRRRESTConnection
    {
        /// <summary>
        /// Returns a client only for IDs whose type is Undefined, matching the branch in
        /// RESTClient.Create that calls this method.
        /// </summary>
        internal static RESTClient Create(uint id, RESTSettings settings)
        {
            if (Unit.ID2ClientType(id) != Unit.ClientIDTypes.Undefined)
                return null;
            UMRRRESTClient returnClient = null;
            try
            {
                returnClient = new UMRRRESTClient(settings);
                if (returnClient.Init(id))
                    return returnClient;
            }
            catch
            {
            }
            returnClient?.Dispose();
            return null;
        }

        private UMRRRESTClient(RESTSettings settings) : base(settings)
        {
            ConnectionName = "UMRRRESTClient";

        }

        /// <summary>
        /// Marks this subclass as a sensor. Its UnitClientType stays Undefined from the base class.
        /// </summary>
        protected override bool IsSensor => true;
    }

}
