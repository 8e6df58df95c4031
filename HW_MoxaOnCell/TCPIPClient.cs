/*
 * Carries CAN data framed by an RS-485 protocol adapter over a TCP socket to and from a Moxa
 * device. It works in two ways. In server mode (MoxaIsTCPServer) it opens its own non-blocking
 * socket through Resurrection and connects it in Reconnect. Otherwise CreateUpdate wraps a socket
 * that was already accepted and picks the subclass from the mode. Outgoing messages go into
 * AdapterManager, which calls back sendDataViaInterface and SendData. The ioWorker loop polls the
 * socket and hands the bytes to ProcessReceivedData, which feeds the adapter. Every touch of the
 * socket goes through connectionLock, which the worker and the senders share.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Manager;
using SmartFrame.Util;

using SmartFrame.App.Settings.Module.HW;
using ConnectionMode = SmartFrame.App.Settings.Module.HW.ConnectionModes;
using ConnState = SmartFrame.App.Forms.Connection.ConnectionState;

using RS485BaudRate = SmartFrame.App.Forms.Connection.RS485ConnectionSettings.RS485Baudrates;
using DuplexMode = SmartFrame.App.Forms.Connection.RS485ConnectionSettings.RS485DuplexModes;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Forms.Controller;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;
    public class TCPIPClient : MoxaClient
    {
        /// <summary>
        /// Shared by all instances: each constructor increments it and copies the result to
        /// counterID, so the first client built gets 1 and the third gets 3.
        /// </summary>
        private static int Counter = 0;
        private int counterID;

        #region variables

        /// <summary>
        /// Set as both the send and the receive buffer size in the ClientSocket setter; the receive
        /// loop sizes its read buffer from the socket's ReceiveBufferSize.
        /// </summary>
        protected const int DefaultSendReceiveBufferSize = 8192;
        private Socket socket;

        internal RS485ProtocolAdapterManager AdapterManager { get; set; }

        /// <summary>
        /// Extra room added to the read buffer in ioWorker_DoWork_2G. With an 8192-byte receive
        /// buffer, one read buffer is 8192 + 1048576 = 1056768 bytes, which one poll can fill with
        /// many Receive calls.
        /// </summary>
        private int leftOverBufferSize = 1048576;
        #endregion

        #region properties

        /// <summary>
        /// Duplex Mode.
        /// </summary>
        public DuplexMode DuplexMode
        {
            // This property can only be written. The value goes to the adapter, and it is dropped
            // while AdapterManager is null, as it is after Dispose.
            set
            {
                if (AdapterManager != null)
                {
                    AdapterManager.DuplexMode = value;
                }
            }
        }

        /// <summary>
        /// Formatted string containing remote network address
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // In server mode the configured address and port are shown even before a connect
                // succeeds. In client mode the accepted socket's remote end is shown, or a
                // placeholder if there is none.
                if (ConnectionMode == ConnectionMode.MoxaIsTCPServer)
                {
                    return $"{NetworkAddress}:{Port}";
                }
                if (ClientSocket?.RemoteEndPoint == null)
                {
                    return "???.???.???.???:????";
                }
                var rep = (IPEndPoint)ClientSocket.RemoteEndPoint;
                return $"{rep.Address}:{rep.Port}";
            }
        }

        public override IPEndPoint RemoteEndPoint
        {
            get
            {
                // When the socket is not connected, or its endpoint is not an IPEndPoint,
                // UndefinedEP is returned instead.
                IPEndPoint rep = Connected ? ClientSocket.RemoteEndPoint as IPEndPoint : null;
                if (rep == null)
                {
                    rep = UndefinedEP;
                }

                return rep;
            }
        }

        public override bool Connected
        {
            get
            {
                return ClientSocket?.Connected ?? false;
            }
        } 

        /// <summary>
        /// Every assignment runs the start or stop side effects. A socket gets its options,
        /// Connected state, the OPEN flag, the worker and the adapter. Null cancels the worker,
        /// stops the adapter and sets NotConnected.
        /// </summary>
        private Socket ClientSocket
        {
            get { return socket; }
            set
            {
                // Monitor locks are reentrant, so CreateTCPClient and CloseSocket can assign this
                // while they already hold connectionLock.
                lock (connectionLock)
                {
                    socket = value;
                    if (socket != null)
                    {
                        socket.ReceiveBufferSize = DefaultSendReceiveBufferSize;
                        // Timeouts are in milliseconds, so blocking sends and receives give up
                        // after one second.
                        socket.ReceiveTimeout = 1000;
                        socket.SendBufferSize = DefaultSendReceiveBufferSize;
                        socket.SendTimeout = 1000;
                        socket.Ttl = 42;
                        connectionState = MoxaClientConnectionStates.Connected;
                        ConnectionStates[0] |= ConnState.OPEN;
                        // The worker starts only if it is not already running, so a new socket
                        // reuses a worker that is still busy.
                        if (ioWorker != null && !ioWorker.IsBusy)
                            SmartFrame.App.Manager.HelperMethods.Instance.CheckForInvokationAndRunBGW(ioWorker);
                        AdapterManager?.startOperating();
                    }
                    else
                    {
                        // This only asks for cancellation; the worker loop ends at its next
                        // CancellationPending check.
                        ioWorker?.CancelAsync();
                        AdapterManager?.stopOperating();
                        connectionState = MoxaClientConnectionStates.NotConnected;
                    }
                }
                // Listeners are told outside the lock, after the state has been set.
                notifyConnectionStateChangeWhenChanged();
            }
        }
        #endregion

        /// <summary>
        /// In TMIBv2 mode a UMRRClient counts as both TMIB and sensor. A TMIBClient counts as TMIB
        /// only, and any other client counts as sensor only.
        /// </summary>
        protected override bool IsTMIB => ( settings.Mode == Modes.TMIBv2Mode && this is UMRRClient) || (this is TMIBClient);

        protected override bool IsSensor => (settings.Mode == Modes.TMIBv2Mode && this is UMRRClient) || (!(this is TMIBClient));

        #region overridden methods

        public override void UpdateHWStatus()
        {
            if (this != null && ConnectionMode == ConnectionMode.MoxaIsTCPServer)
            {
                // Server mode turns the connection state into a device state and mirrors the
                // suspension flag onto it. Client mode copies the flags collected in
                // ConnectionStates[0].
                switch (ConnectionState)
                {
                    case MoxaClientConnectionStates.Connected:
                        DeviceState.State = ConnState.OPEN;
                        break;
                    case MoxaClientConnectionStates.NoData:
                        DeviceState.State = ConnState.ReceiveTimeout;
                        break;
                    default:
                        DeviceState.State = ConnState.NONE;
                        break;
                }

                if (IsConnectionSuspended)
                    DeviceState.State |= ConnState.SUSPENDED;
                else
                    DeviceState.State &= ~ConnState.SUSPENDED;
            }
            else
            {
                DeviceState.State = ConnectionStates[0];
            }
            base.UpdateHWStatus();
        }

        #endregion

        #region creation
        /// <summary>
        /// create method
        /// </summary>
        /// <category>constructor</category>
        public static TCPIPClient CreateUpdate(MoxaClient refClient, Socket clientSocket, Socket serverSocket, MoxaOnCellSettings settings, int channel)
        {
            // A null refClient means a new client is built from the settings. A refClient that is
            // not a TCPIPClient makes the method return null.
            var newClient = refClient == null;

            var tcpRefClient = refClient as TCPIPClient;

            if (!newClient && tcpRefClient == null)
            { 
                return null;
            }
            
            try
            {
                // Any exception in this block makes the method return null, for example when
                // clientSocket has no IP remote endpoint.
                IPEndPoint remoteEndPoint = clientSocket.RemoteEndPoint as IPEndPoint;
                NetworkAddress networkAddress = new NetworkAddress(remoteEndPoint.Address.ToString(), settings.EnableDNSLookup);
                if (newClient)
                {
                    // A predefined connection matching the remote address chooses the mode;
                    // without one, the mode from settings is used.
                    var predefConn = settings.findPredefinedConnection(networkAddress, true);
                    var mode = predefConn?.Mode ?? settings.Mode;
                    switch (mode)
                    {
                        case Modes.TMIBMode:
                            tcpRefClient = new TMIBClient(settings);
                            break;
                        case Modes.TMIBv2Mode:
                        case Modes.UMRRMode:
                            tcpRefClient = new UMRRClient(settings);
                            break;
                        default:
                            tcpRefClient = new TCPIPClient(settings);
                            break;
                    }
                    LogManager.Log($"{tcpRefClient.ConnectionName} Created @{Environment.TickCount}: Port {remoteEndPoint.Port}, {mode} ");
                    if (predefConn != null)
                    {
                        tcpRefClient.CANSpecSubType =  predefConn.CANSpecSubType;
                        // A channel of -1 or less falls back to the remote port when a
                        // configurator is set or the mode is TMIBv2, and to 1 otherwise. Example:
                        // predefined channel -1, configurator set, remote port 4001 gives channel
                        // 4001.
                        tcpRefClient.Channel = predefConn.Channel >= 0 ? predefConn.Channel : (settings.configurator != null || mode == Modes.TMIBv2Mode ) ? remoteEndPoint.Port : 1;
                        tcpRefClient.DuplexMode = predefConn.DuplexMode;
                    }
                    else if (settings.configurator == null)
                    {
                        // Example: offset 4000, UMRR mode, port 4003 gives channel 3. An offset of
                        // -1 gives 1 outside TMIBv2, and TMIBv2 always uses the port itself.
                        tcpRefClient.Channel = (settings.ClientChannelOffset == -1 && mode != Modes.TMIBv2Mode) ? 1 : (remoteEndPoint.Port) - (mode == Modes.TMIBv2Mode ? 0 : settings.ClientChannelOffset);
                    }
                    else
                    {
                        tcpRefClient.Channel = (remoteEndPoint.Port) - (mode == Modes.TMIBv2Mode ? 0 : settings.ClientChannelOffset);
                    }
                }
                else if(channel > 0)
                {
                    tcpRefClient.Channel = channel;
                }

                tcpRefClient.ChannelIndex = tcpRefClient.Channel;

                // Assigning the socket starts the worker and the adapter. The mode is then set to
                // client, so Resurrection and Reconnect do nothing for this client.
                tcpRefClient.ClientSocket = clientSocket;
                tcpRefClient.ConnectionState = MoxaClientConnectionStates.Connected;
                tcpRefClient.ConnectionMode = ConnectionMode.MoxaIsTCPClient;

                tcpRefClient.NetworkAddress = networkAddress;
                tcpRefClient.Port = tcpRefClient.DeviceState.Port = remoteEndPoint.Port;
            }
            catch
            {
                tcpRefClient = null;
            }
            return tcpRefClient;

        }
        #endregion

        #region constructor

        public TCPIPClient(EthernetBaseSettings settings, bool isDummy = false) :
            base(settings, isDummy)
        {
            ConnectionName = nameof(TCPIPClient);

            // Filler bytes are added only for a plain TCPIPClient, not for TMIBClient, UMRRClient
            // or UMRRTMIBClient.
            bool fillData = !(this is TMIBClient) && !(this is UMRRClient) && !(this is UMRRTMIBClient);

            // The adapter gets this client's sendDataViaInterface as its output and
            // CANDataReceived for decoded data. This closes the send and receive path between the
            // socket and the adapter.
            AdapterManager = new RS485ProtocolAdapterManager(sendDataViaInterface, CANDataReceived);
            AdapterManager.CheckForReply = false;
            AdapterManager.Baudrate = RS485BaudRate._115200;
            // Mode is virtual, so a subclass override already applies here. TMIBClient takes its
            // block length from settings and gets IsInMoxa false; UMRRClient gets 0 and true.
            AdapterManager.BlockLength = Mode == Modes.TMIBMode ? settings.BlockLength : 0;
            AdapterManager.AddFillerBytes = fillData;
            AdapterManager.IsInMoxa = Mode != Modes.TMIBMode;
            counterID = Counter = Counter + 1;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Configuring TCPIPClient.
        /// </summary>
        /// <category>configuration</category>
        public override void Configure(MoxaAsServerSettings mss)
        {
            // Goes through the DuplexMode property, so it reaches the adapter only while one
            // exists. ChannelIndex follows Channel.
            DuplexMode = mss.DuplexMode;
            NetworkAddress = HMIConverter.getNetworkAddress(mss.NetworkAddress, NetworkAddress.Localhost);
            Port = mss.Port;
            Channel = mss.Channel;
            ChannelIndex = mss.Channel;
            NewUMRRID = mss.AssumedUMRRID;
            CANSpecSubType = mss.CANSpecSubType;
            // The mode is set before Resurrection, because Resurrection opens a socket only in
            // server mode.
            ConnectionMode = mss.IsClient ? ConnectionMode.MoxaIsTCPClient : ConnectionMode.MoxaIsTCPServer;
            // (Re)open TCP client
            Resurrection();
        }

        /// <summary>
        /// Open a ethernet client connection from the the pool
        /// </summary>
        /// <category>connection</category>
        public override void Resurrection()
        {
            // Each call builds a new socket and assigns it through ClientSocket, which marks the
            // client Connected and starts the worker before any connect happens.
            if (ConnectionMode.MoxaIsTCPServer == ConnectionMode && !disposedValue)
            {
                CreateTCPClient();
            }
        }

        public override bool Reconnect(IPEndPoint localIPEndPoint)
        {
            // Only server-mode clients connect out; accepted clients return false.
            if (ConnectionMode.MoxaIsTCPServer != ConnectionMode)
            {
                return false;
            }
            Resurrection();
            if (ClientSocket == null)
            {
                return false;
            }
            try
            {
                ClientSocket?.Connect(NetworkAddress.Addr, Port);
            }
            catch (SocketException e)
            {
                // A non-blocking connect throws this code at once. Up to 20 polls of 100 ms give
                // the connect about 2 s to finish.
                if (e.ErrorCode == 10035)
                {
                    int counter = 0;
                    while (!(ClientSocket?.Connected ?? false) && counter < 20)
                    {
                        // Waits up to 100 ms for the socket to become writable: under Mono only
                        // this (not Connected itself) completes a pending non-blocking connect.
                        ClientSocket?.Poll(100000, SelectMode.SelectWrite);
                        counter++;
                    }
                }
                else
                {
                    // Any other socket error is followed by a short pause, and Connected is
                    // reported as it stands.
                    Thread.Sleep(100);
                }
            }
            return Connected;
        }

        /// <summary>
        /// AdapterManager is set to null even when disposing is false, so later calls through ?.
        /// skip the adapter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    AdapterManager?.Dispose();
                }
                AdapterManager = null;
            }
        }

        /// <summary>
        /// The socket is non-blocking so that Connect in Reconnect returns at once. If building it
        /// throws, ClientSocket keeps its previous value.
        /// </summary>
        public void CreateTCPClient()
        {
            lock (connectionLock)
            {
                try
                {
                    ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    ClientSocket.Blocking = false;
                }
                catch
                {
                }
            }
        }

        public override void ClearOutputBuffer()
        {
            AdapterManager?.clearTXBuffer();
        }

        public override bool BufferIsFilled
        {
            get
            {
                // More than one queued entry counts as filled, so 0 or 1 entries gives false.
                return (this.AdapterManager?.TXBufferCount ?? 0) > 1;
            }
        }

        public override void AddCANMessageToSendBuffer(SFDataItem data)
        {
            // Data is dropped while the connection is suspended, or when ConnectionManager.IsBlack
            // reports the detected serial ID for this communication type.
            if (!IsConnectionSuspended && !SmartFrame.App.Forms.Connection.ConnectionManager.IsBlack(DetectedSerialID, CommunicationType.T8_20_DCITMIB))
            {
                AdapterManager?.SendData(data);
            }
        }

        public override void RemoveSendBufferDuplicates()
        {

        }

        protected override void ProcessReceivedData(byte[] readBuffer, int bytesRcvd)
        {
            // Only the bytes actually received are copied out of the large read buffer before the
            // adapter sees them; the base class then gets the same data.
            AdapterManager?.Receive(readBuffer.Take(bytesRcvd).ToArray());
            base.ProcessReceivedData(readBuffer, bytesRcvd);
        }
        #endregion

        #region protected methods

        protected override bool sendDataViaInterface(byte[] data)
        {
            return SendData(data, data.Length);
        }

        /// <summary>
        /// Sends in 1024-byte chunks, giving each chunk up to 25 tries; a partly sent chunk has its
        /// rest retried. Example: 2500 bytes gives 2 + 1 = 3 chunks, ending at 1024, 2048 and 2500.
        /// The method returns true only when every byte has gone out, and 0 bytes gives 0 chunks
        /// and false.
        /// </summary>
        private bool SendData(byte[] sendBuffer, int nrBytesToSend)
        {
            const int trys = 25;

            // The lock covers only this null check. If the socket becomes null later, ?. yields
            // null, Convert.ToInt32 turns that into 0, and the send returns false.
            lock (connectionLock)
            {
                if (ClientSocket == null)
                    return false;
            }
            int cnt = 0;                    // Counts bytes sent
            int chunkLength = 1024;
            int nrChunks = (nrBytesToSend / chunkLength) + ((nrBytesToSend % chunkLength) != 0 ? 1 : 0);
            for (int i = 0; i < nrChunks; i++)
            {
                int sentBytes = 0;
                for (int numberTrys = 0; numberTrys < trys; numberTrys++)
                {
                    try
                    {
                        lock (connectionLock)
                        {
                            sentBytes = Convert.ToInt32(ClientSocket?.Send(sendBuffer, cnt, Math.Min(chunkLength * (i + 1), nrBytesToSend) - cnt, SocketFlags.None));
                            if (AdapterManager != null)
                            {
                                // The pauses are read from settings again on every send. The
                                // download pause applies only to TMIB clients outside TMIBv2 mode.
                                AdapterManager.CommandSendingPause = (int)settings.WaitingPauseCommand;
                                AdapterManager.DLCommandSendingPause = IsTMIB && settings.Mode != Modes.TMIBv2Mode ? settings.WaitingPauseDLMessage : 0;
                            }
                        }
                    }
                    catch (SocketException e)
                    {
                        if (e.ErrorCode == 10035) // this means the internal buffer is not big enough, just wait and try it again
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                        else if (e.ErrorCode == 10053) // discard the rest of the send buffed because the conenction is closed (probably the other side)
                        {
                            // The connection is gone, so the socket is closed and any queued
                            // adapter data is dropped.
                            CloseSocket();
                            AdapterManager?.clearTXBuffer();
                        }
                        return false;
                    }
                    if (sentBytes == 0) // Error when sending data.
                    {
                        return false;
                    }
                    cnt += sentBytes;
                    if (cnt == nrBytesToSend)
                    {
                        // A completed send also updates LastReceivedDataTimeStamp.
                        LastReceivedDataTimeStamp = Environment.TickCount;
                        return true;
                    }
                    // A chunk that was fully sent moves on to the next one; the rest of a partly
                    // sent chunk is sent on the next try.
                    if (cnt >= chunkLength * (i + 1))
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Worker body: it returns at once unless the client is connected and has a socket. When
        /// the program is headless or monitoring, received data is counted and processed. Otherwise
        /// reads only keep the connection state up to date.
        /// </summary>
        protected override void ioWorker_DoWork_2G(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (connectionState != MoxaClientConnectionStates.Connected || ClientSocket == null)
            {
                return;
            }

            int bytesReceived = 0;
            byte[] readBuffer = new byte[ClientSocket.ReceiveBufferSize + leftOverBufferSize];
            int justReceived = -1;
            // Ends when cancellation is requested or the worker is gone.
            while (!(ioWorker?.CancellationPending ?? true)) // Loop until canceled
            {
                try
                {
                    bool onlineorSH = SmartFrame.App.Program.IsHeadless || Controller.Instance.Monitoring;
                    if (onlineorSH)
                    {
                        lock (connectionLock)
                        {
                            if (ClientSocket == null)
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                        }
                        justReceived = -1;
                    }
                    bytesReceived = 0;
                    try
                    {
                        lock (connectionLock)
                        {
                            // Waits 2500 µs for data. A readable socket with nothing available
                            // sets TimeoutToRemoveClientsExpired.
                            if (ClientSocket?.Poll(2500, SelectMode.SelectRead) ?? false)
                            {
                                if (ClientSocket.Available == 0)
                                {
                                    TimeoutToRemoveClientsExpired = true;                                    
                                }
                                else
                                {   
                                    // Drains everything available into one buffer, adding each
                                    // read at the current offset, until nothing is left, a read
                                    // returns 0, or cancellation is requested.
                                    while (!ioWorker.CancellationPending && ClientSocket.Available > 0 && 
                                        (justReceived = ClientSocket.Receive(readBuffer, bytesReceived, readBuffer.Length - bytesReceived, SocketFlags.None)) != 0)
                                    {
                                        bytesReceived += justReceived;
                                    }
                                }
                            }
                        }
                        // A poll without an exception clears the NONE flag.
                        ConnectionStates[0] &= ~ConnState.NONE;
                        notifyConnectionStateChangeWhenChanged();
                    }
                    catch (SocketException ex)
                    {
                        // Any code other than the two treated as transient sets NONE. When online
                        // it ends the worker; otherwise it marks ConnectionLost and the loop goes
                        // on after 100 ms.
                        if (ex.ErrorCode != 10060 && ex.ErrorCode != 10035)
                        {
                            ConnectionStates[0] |= ConnState.NONE;
                            notifyConnectionStateChangeWhenChanged();
                            if (onlineorSH)
                            {
                                return;
                            }
                            connectionState = MoxaClientConnectionStates.ConnectionLost;
                        }
                        if (!onlineorSH)
                        {
                            Thread.Sleep(100);
                            continue;
                        }
                    }
                    // With nothing read, a 5 ms sleep keeps the loop from spinning.
                    if (bytesReceived == 0)
                    {
                        if (onlineorSH)
                        {
                            Thread.Sleep(5);
                        }
                        else
                        {
                            lock (connectionLock)
                            {
                                if ((ClientSocket?.Poll(1, SelectMode.SelectRead) ?? false) && ClientSocket?.Available == 0)
                                {
                                }
                            }
                            Thread.Sleep(5);
                        }
                    }
                    else
                    {
                        // Online, the bytes are counted and processed; offline, receiving data
                        // only restores the Connected state.
                        LastReceivedDataTimeStamp = Environment.TickCount;
                        if (onlineorSH)
                        {
                            ReceivedBytes += bytesReceived;
                            ProcessReceivedData(readBuffer, bytesReceived);
                        }
                        else
                        {
                            connectionState = MoxaClientConnectionStates.Connected;
                        }
                    }
                }
                catch (SocketException ex)
                {
                    // Exceptions outside the inner catch set NONE too. The two transient codes
                    // pause 100 ms and the loop goes on; any other code ends the worker.
                    ConnectionStates[0] |= ConnState.NONE;
                    notifyConnectionStateChangeWhenChanged();
                    if (ex.ErrorCode == 10060 || ex.ErrorCode == 10035)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        public override void Close()
        {
            // The worker is stopped before the base class closes the connection.
            StopIOThread();
            base.Close();
        }

        protected override void Disconnect()
        {
            try
            {
                lock(connectionLock)
                {
                    // Shutdown is tried only on a connected socket and its exceptions are ignored;
                    // the socket is closed either way.
                    if (ClientSocket?.Connected ?? false)
                    {
                        ClientSocket.Shutdown(SocketShutdown.Both);
                    }
                }
            }
            catch { }
            finally
            {
                CloseSocket();
            }
        }

        #endregion

        #region monitoring
        public override void StartMonitoring()
        {
            // The adapter runs only while monitoring, just as it does while a socket is set.
            AdapterManager?.startOperating();
            base.StartMonitoring();
        }

        public override void StopMonitoring()
        {
            AdapterManager?.stopOperating();
            base.StopMonitoring();
        }
        #endregion

        private void CloseSocket()
        {
            lock (connectionLock)
            {
                if (ClientSocket != null)
                {
                    ClientSocket.Close();
                    // Going through the setter cancels the worker, stops the adapter and sets
                    // NotConnected before the OPEN and Connecting flags are cleared.
                    ClientSocket = null;
                    ConnectionStates[0] &= ~ConnState.OPEN;
                    ConnectionStates[0] &= ~ConnState.Connecting;
                }
            }
            notifyConnectionStateChangeWhenChanged();
        }
    }
}
