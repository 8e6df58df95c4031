/*
 * Implements a device client that talks over UDP through a shared requester and a UDT manager
 * instead of its own socket. Outgoing CAN messages are batched into protocol bodies under
 * SenderGate and handed to the transport adapter, which calls back sendDataViaInterface to push
 * the bytes out in chunks with retries. Incoming datagrams arrive through UDTDataReceived, go into
 * the receive ring buffer, and decoded items return through CANDataReceived. Connection state
 * lives as flags in ConnectionStates[0], updated by alive packets, server settings and timeouts,
 * and the ConnectionState getter maps those flags onto client states. StartMonitoring starts the
 * background sender thread and StopMonitoring stops it.
 */
namespace SmartFrame.Modules.HW.SMSEthernet
{
    using SmartFrame.Basic;
    using SmartFrame.Modules.HW.MoxaOnCell;

    using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.HW;
using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using SmartFrame.App.Module.IO;
    using SmartFrame.App.Settings.Module.HW;
    using SmartFrame.Generic.TypeConverters;
    using System.Net.Sockets;
    using System.Xml.Serialization;
    using SmartFrame.Generic;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Forms.Controller;
    using SmartFrame.App;
    using SmartFrame.App.Forms.Connection;

    using static SmartFrame.App.Settings.Module.HW.MoxaAsServerSettings;
    using static SmartFrame.Modules.HW.MoxaOnCell.MoxaClient;
    using static SmartFrame.Modules.HW.MoxaOnCell.MoxaHWDeviceState;

    using ConnectionFlags = SmartFrame.App.Forms.Connection.ConnectionState;
    using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;


    public class UDPClient : MoxaClient, ISMSEtherentClientConnection, IUDTReceiver, INotifyAlive
    {
        /// <summary>
        /// Number of send attempts per chunk in SendData before it gives up, counting both
        /// zero-byte results and SocketExceptions.
        /// </summary>
        private const int maxNrOfRequestTrials = 25;
        /// <summary>
        /// Chunk size in bytes used by SendData unless Settings.EnableMaxPacket is set, in which
        /// case the whole buffer goes out in one request.
        /// </summary>
        private const int maxBytesSendPerPart = 512;
        /// <summary>
        /// Serializes CANDataReceived, so decoded items and the state changes they cause are
        /// handled one at a time.
        /// </summary>
        private object DataInputGate = new object();

        private SMSTransportProtocolAdapter adapter;

        /// <summary>
        /// Receive ring buffer of 256 * 1024 = 262144 bytes, shared with the adapter;
        /// ProcessReceivedData appends raw datagrams to it. It is cleared in startOperating and
        /// nulled on Dispose, hence the null-conditional accesses.
        /// </summary>
        private RingBuffer<byte> RXBuffer = new RingBuffer<byte>(256 * 1024);

        /// <summary>
        /// Transmit ring of up to 30 byte arrays, given to the adapter together with RXBuffer.
        /// </summary>
        private RingBuffer<byte[]> TXBuffer = new RingBuffer<byte[]>(30);

        /// <summary>
        /// Runs SendingLoop from startOperating until stopOperating clears isOperating.
        /// </summary>
        private Thread SenderThread;

        /// <summary>
        /// Collects messages with Ident 1012, while dataBodyToSend collects all others. Adding to
        /// one body first flushes the other, so after each add at most one of them is pending.
        /// </summary>
        private CANProtocolBody downloadBodyToSend;
        private CANProtocolBody dataBodyToSend;

        /// <summary>
        /// Guards both pending bodies and every adapter send from AddCANMessageToSendBuffer,
        /// AddPortDataToSendBuffer and SendingLoop.
        /// </summary>
        object SenderGate = new object();

        /// <summary>
        /// Loop condition for SendingLoop.
        /// </summary>
        private bool isOperating = false;

        public override Modes Mode => Modes.UDPMode;

        /// <summary>
        /// Application protocol of the CAN messages sent to the device.
        /// </summary>
        private ApplicationProtocolType CurrentCANAppType => ApplicationProtocolType.SMS_CANv2;

        /// <summary>
        /// Setting a non-null adapter wires its callbacks: bytes it wants sent go to
        /// sendDataViaInterface, and decoded items come back through CANDataReceived. Setting null,
        /// as Disconnect does, only clears the field.
        /// </summary>
        private SMSTransportProtocolAdapter UATUDTAdapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                if (UATUDTAdapter != null)
                {

                    UATUDTAdapter.SendToHardware = new SendDataDelegate<byte[]>(sendDataViaInterface);

                    UATUDTAdapter.ReceiveFrameworkData = new ReceiveDataDelegate<SFDataItem>(CANDataReceived);
                }
            }
        }

        protected IUATRequester UATSender
        {
            get; set;
        }

        protected IUDTManager UDTManager { get; set; }

        public override string ConnectionString
        {
            get
            {
                return $"{NetworkAddress.ToString()}:{PortText(Port)}";
            }
        }

        /// <summary>
        /// The text IPPortConverter gives a port (the number, "????" for none), without loading the
        /// converter: it is a WPF value converter too, and where there is no WPF (Mono) it cannot load.
        /// </summary>
        internal static string PortText(int port)
        {
            // Port 0 and negative ports give the invalid-port text.
            return port > 0 ? port.ToString() : IPPortConverter.InvalidPort;
        }

        public override IPEndPoint RemoteEndPoint
        {
            get
            {
                // A Port of -1 maps to 0 so the IPEndPoint constructor accepts it; other negative
                // values still reach the constructor unchanged.
                return new IPEndPoint(NetworkAddress.AsIPAddress, Port != -1 ? Port : 0);
            }
        }

        public override bool Connected
        {
            get
            {
                // True only while both the adapter and the requester are set. Init sets the
                // requester and Disconnect clears both, so SendData refuses to send before Init
                // and after Disconnect.
                return UATUDTAdapter != null && UATSender != null;
            }
        }

        protected override bool IsTMIB
        {
            get
            {
                return false;
            }
        }

        protected override bool IsSensor
        {
            get
            {
                return false;
            }
        }

        protected override CommunicationType ClientCommType
        {
            get
            {
                return CommunicationType.SMS_ETHERNET;
            }
        }

        internal virtual Unit.ClientIDTypes UnitClientType
        {
            get
            {
                return Unit.ClientIDTypes.UMRR;
            }
        }

        internal uint ClientID
        {
            get
            {
                // The same serial number yields a different ID for each client type, because
                // subclasses override UnitClientType.
                return Unit.SN2ID(DetectedSerialID, UnitClientType);
            }
        }

        public override bool IsDead
        {
            get
            {
                // Both must hold: the base reports dead and no alive refresh has come in for 5000
                // ms.
                return base.IsDead && IsNotAlive;
            }
        }

        internal bool IsNotAlive
        {
            get
            {
                // LastReceivedAliveTimeStamp is refreshed by matching alive packets, and in server
                // mode by every received datagram.
                return ThreadUtils.TimeoutOccured(ref LastReceivedAliveTimeStamp, 5000);
            }
        }
        internal bool HadValidConnection
        {
            get
            {
                // Needs an address other than IPAddress.None and a port strictly between 0 and
                // 65535, so ports 0 and 65535 both count as invalid.
                return !NetworkAddress.None.Equals(NetworkAddress.AsIPAddress) && 0 < Port && ushort.MaxValue > Port;
            }
        }

        internal ConnectionState RALBETOConnectionState
        {
            get
            {
                // Slot 0 of ConnectionStates holds this client's flag set; CANDataReceived also
                // writes it directly.
                return ConnectionStates[0];
            }
            set
            {
                ConnectionStates[0] = value;
            }
        }

        public override MoxaClientConnectionStates ConnectionState
        {
            get
            {
                // Refreshes the flags first, so the mapping below sees current timeout, Monitored
                // and Refused values.
                UpdateConnectionState();

                // This is true while the base reports dead (Refused) or the alive timeout has
                // passed, so the Online branch below needs a live, alive client.
                var isNotConnected = RALBETOConnectionState.HasFlag(ConnectionFlags.Refused) || IsNotAlive;

                // Branch order decides the result: TimeoutToClearClients beats Pending, which
                // beats Monitored. For example, Monitored|OPEN with no alive for over 5 s gives
                // Established, Monitored alone gives Offline, and Monitored with a fresh alive and
                // a live base gives Online.
                if (RALBETOConnectionState.HasFlag(ConnectionFlags.TimeoutToClearClients))
                {
                    connectionState = MoxaClientConnectionStates.Not_Assigned;
                }
                else if (RALBETOConnectionState.HasFlag(ConnectionFlags.Pending))
                {
                    connectionState = MoxaClientConnectionStates.Established;
                }
                else if (RALBETOConnectionState.HasFlag(ConnectionFlags.Monitored))
                {
                    if (isNotConnected)
                    {
                        connectionState = RALBETOConnectionState.HasFlag(ConnectionFlags.OPEN) ? MoxaClientConnectionStates.Established : MoxaClientConnectionStates.Offline;
                    }
                    else
                    {
                        connectionState = MoxaClientConnectionStates.Online;
                    }
                }
                else if (HadValidConnection)
                {
                    // No timeout, pending or monitoring flag, but a usable address and port are
                    // set.
                    connectionState = MoxaClientConnectionStates.Assigned;
                }
                else if (!RALBETOConnectionState.HasFlag(ConnectionFlags.OPEN))
                {
                    connectionState = MoxaClientConnectionStates.Offline;
                }
                else
                {   // strange, because we had a bad network address assigned 
                    if (isNotConnected)
                    {
                        connectionState = MoxaClientConnectionStates.Not_Assigned;
                    }
                    else
                    {
                        connectionState = MoxaClientConnectionStates.Offline;
                    }
                }

                // The getter itself writes connectionState, so reading the property can raise a
                // change notification.
                notifyConnectionStateChangeWhenChanged();

                return connectionState;
            }
            set
            {
                // Takes the same lock UpdateConnectionState holds while changing the flags.
                lock (connectionStateLock)
                {
                    connectionState = value;
                }
                notifyConnectionStateChangeWhenChanged();
            }
        }

        protected RALBETOEthernetSettings Settings
        {
            get
            {
                return settings as RALBETOEthernetSettings;
            }
        }

        public bool IsServer { get; set; }

        public static uint GetKey(IPEndPoint endPoint)
        {
            // For a server-mode client whose RemoteEndPoint equals endPoint, this gives the same
            // value as Key.
            return NetworkUtil.Address2ID(endPoint);
        }

        public uint Key
        {
            get
            {
                // This is the key Init registers with the UDT manager. Create calls Notify(mss)
                // before Init, so IsServer is already decided at registration.
                return IsServer ? NetworkUtil.Address2ID(RemoteEndPoint) : ClientID;
            }
        }

        /// <summary>
        /// Builds the subclass matching the ID's client type, applies the server settings, then
        /// attaches requester and manager. It returns null for an unknown type, a failed step or an
        /// exception, and disposes any half-built client.
        /// </summary>
        public static UDPClient Create(uint id, EthernetBaseSettings settings, IUATRequester Requester, IUDTManager Manager, MoxaAsServerSettings mss)
        {
            UDPClient client = null;
            try
            {
                switch (Unit.ID2ClientType(id))
                {
                    case Unit.ClientIDTypes.UMRR:
                        client = UMRRUDPClient.Create(id, settings);
                        break;
                    case Unit.ClientIDTypes.TMIB:
                        client = TMIBUDPClient.Create(id, settings);
                        break;
                    default:
                        return client;
                }
                // The result of Notify is ignored, so mismatching settings leave the client in
                // active client mode; a null mss does the same.
                client?.Notify(mss);
                if (client?.Init(Requester, Manager) ?? false)
                {
                    return client;
                }
            }
            catch
            {
            }
            // Reached after a failed Init or an exception; the partially set up client is disposed
            // before null is returned.
            client?.Dispose();
            return null;
        }

        /// <summary>
        /// Seeds identity from the client ID alone. Channel starts as the serial number until
        /// Notify(mss) replaces it with mss.Channel; DeviceState must be the
        /// EthUDPHWStatus.DeviceState created by the constructor.
        /// </summary>
        protected virtual bool Init(uint id)
        {
            DetectedSerialID = Unit.ID2SN(id);
            DetectedUMRRID = 0;
            SerialNumberDetected = true;
            (DeviceState as EthUDPHWStatus.DeviceState).ClientID = id;
            DeviceState.DeviceID = 0;
            Channel = Convert.ToInt32(Unit.ID2SN(id));
            return true;
        }

        /// <summary>
        /// Fails without an adapter, or when both requester and manager are null. If settings is
        /// not a RALBETOEthernetSettings, Settings is null and the resulting exception makes this
        /// return false. The endpoint built from SFServerIP and UDPUATInPort only rejects
        /// IPAddress.None; it is not stored.
        /// </summary>
        protected virtual bool Init(IUATRequester Requester, IUDTManager Manager)
        {
            if (UATUDTAdapter == null)
            {
                return false;
            }
            if (Manager == null && Requester == null)
            {
                return false;
            }
            try
            {
                IPEndPoint destinationPoint = new IPEndPoint(Settings.SFServerIP, Settings.UDPUATInPort);

                if (IPAddress.None.Equals(destinationPoint.Address))
                {
                    return false;
                }

                this.UATSender = Requester;
                this.UDTManager = Manager;
                this.UDTManager.Register(this, Key);

                // A single option with key 8 carrying Settings.AliveClientID, passed as header
                // info with every adapter send.
                optHI = new List<Tuple<uint, object>>() { new Tuple<uint, object>(8u, Settings.AliveClientID) };
                return true;
            }
            catch
            {
            }
            return false;
        }

        protected List<Tuple<uint, object>> optHI = new List<Tuple<uint, object>>();

        /// <summary>
        /// Starts at long.MaxValue until the first alive packet or server-mode datagram sets a tick
        /// count.
        /// </summary>
        protected long LastReceivedAliveTimeStamp = long.MaxValue;

        /// <summary>
        /// Creates the adapter, which wires its callbacks, and the device state object that
        /// Init(id) casts.
        /// </summary>
        protected UDPClient(EthernetBaseSettings settings)
            : base(settings, false)
        {
            ConnectionName = "UDPClient";

            UATUDTAdapter = new SMSTransportProtocolAdapter(RXBuffer, TXBuffer);

            DeviceState = new EthUDPHWStatus.DeviceState();
        }

        protected override void Dispose(bool disposing)
        {
            // StopMonitoring runs before the buffers are disposed, so the sender thread and
            // adapter stop first.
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
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Recomputes the flags under connectionStateLock. In client mode, an expired
        /// TimeoutToRemoveClients wipes all flags. Server mode always sets Monitored and reports
        /// status on each call. A client with no alive for 5 s loses Monitored. Refused then
        /// mirrors base.IsDead in every case.
        /// </summary>
        internal void UpdateConnectionState()
        {
            lock (connectionStateLock)
            {
                // Never true in server mode; with no settings, the timeout is 1 ms.
                TimeoutToRemoveClientsExpired = !IsServer && ThreadUtils.TimeoutOccured(ref LastReceivedAliveTimeStamp, settings?.TimeoutToRemoveClients ?? 1);

                if (TimeoutToRemoveClientsExpired)
                {
                    RALBETOConnectionState = ConnectionFlags.NONE;
                }
                else if (IsServer)
                {
                    RALBETOConnectionState = RALBETOConnectionState | ConnectionFlags.Monitored;
                    ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, RALBETOConnectionState, Channel));
                }
                else if (IsNotAlive)
                {
                    // The report here tells the connection manager that monitoring was lost.
                    RALBETOConnectionState &= ~ConnectionFlags.Monitored;
                    ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, RALBETOConnectionState, Channel));
                }

                // The ConnectionState getter reads Refused as not connected.
                if (base.IsDead)
                {
                    RALBETOConnectionState |= ConnectionFlags.Refused;
                }
                else
                {
                    RALBETOConnectionState &= ~ConnectionFlags.Refused;
                }
            }
        }

        public override void UpdateHWStatus()
        {
            UpdateConnectionState();
            // Copies the fresh flags into the device state before the base updates the rest.
            DeviceState.State = RALBETOConnectionState;
            base.UpdateHWStatus();
        }

        public void UDTDataReceived(byte[] data)
        {
            // Each datagram from the UDT manager is processed whole, using its full length.
            ProcessReceivedData(data, data.Length);
        }

        public void NotifyActivation(bool isRunning)
        {
            if (isRunning)
            {
                StartMonitoring();
            }
            else
            {
                StopMonitoring();
            }
        }

        /// <summary>
        /// Accepts an alive packet only when its ClientID matches and its server IP and port match
        /// this client. Before any valid address exists, it adopts the packet's address and port,
        /// so the second check then passes. On acceptance it switches to client mode, refreshes the
        /// alive time and sets Monitored while clearing Pending.
        /// </summary>
        public bool Notify(AliveDataItem aliveItem)
        {
            if (!ClientID.Equals(aliveItem.ClientID))
            { // Is this my data packet ?
                return false;
            }
            if (!HadValidConnection)
            {   // auto detection active or client is AliveServer
                DeviceState.NetworkAddress = NetworkAddress = new NetworkAddress(aliveItem.ServerIP.ToString());
                DeviceState.Port = Port = aliveItem.ServerPort;
            }
            // Once an address is known, packets from another server IP or port are refused, even
            // with a matching ClientID.
            if (!object.Equals(aliveItem.ServerIP, NetworkAddress.AsIPAddress) || aliveItem.ServerPort != Port)
            { // Is this alive data packet for me ?
                return false;
            }

            DeviceState.IsServer = false;
            LastReceivedAliveTimeStamp = Environment.TickCount;
            // Clearing Pending lets the ConnectionState getter reach the Monitored branch.
            RALBETOConnectionState = (RALBETOConnectionState | ConnectionFlags.Monitored) & ~ConnectionFlags.Pending;

            if (!IsConnectionSuspended)
            {
                // Not reported while the connection is suspended, though the flags and timestamp
                // are still updated.
                ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, RALBETOConnectionState, Channel));
            }
            return true;
        }

        /// <summary>
        /// Applies server settings for this client's ID; null settings mean active client mode and
        /// succeed without change. For server-mode settings, or while no valid address is set, the
        /// address and port come from the settings. Otherwise the known address and port are
        /// written back into mss.
        /// </summary>
        public bool Notify(MoxaAsServerSettings mss)
        {
            if (mss == null)
            { // Active client mode
                return true;
            }

            uint id = ClientID;
            if (!id.Equals(mss.ClientID))
            {   // Is this the right UDPClientsettings ?
                return false;
            }
            // Server mode here means the settings are not marked as a client; this drives Key and
            // UpdateConnectionState.
            IsServer = !mss.IsClient;

            if (!HadValidConnection || !mss.IsClient)
            {   // auto detection active or client is not AliveServer
                DeviceState.NetworkAddress = NetworkAddress = new NetworkAddress(mss.NetworkAddress);
                DeviceState.Port = Port = mss.Port;
                DeviceState.IsServer = true;
            }
            else
            {   // Client is AliveServer
                // The address learned from alive packets overwrites the settings' values, so the
                // settings object follows the client.
                mss.NetworkAddress = NetworkAddress.ToString();
                mss.Port = Port;
                DeviceState.IsServer = false;
            }
            CANSpecSubType = mss.CANSpecSubType;
            // Channel, ChannelIndex and DeviceState.Bus all take the channel from the settings,
            // replacing the serial-based value set by Init(id).
            DeviceState.Bus = ChannelIndex = Channel = mss.Channel;
            RALBETOConnectionState = (RALBETOConnectionState | ConnectionFlags.Monitored) & ~ConnectionFlags.Pending;
            // Only server mode is reported here; client mode reports when alive packets arrive.
            if (!IsConnectionSuspended && DeviceState.IsServer)
            {
                ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, RALBETOConnectionState, Channel));
            }
            return true;
        }
        public override void ClearOutputBuffer()
        {
            UATUDTAdapter?.clearTXBuffer();
        }
        public override bool BufferIsFilled
        {
            // A single queued item does not count as filled; two or more do.
            get { return (UATUDTAdapter?.TXBufferCount ?? 0) > 1; }
        }

        /// <summary>
        /// Port data is sent at once. Other items are treated as CAN messages and batched by Ident:
        /// 1012 goes into the download body and the rest into the data body. Nothing is queued
        /// while the connection is suspended, and exceptions are swallowed.
        /// </summary>
        public override void AddCANMessageToSendBuffer(SFDataItem data)
        {
            if (IsConnectionSuspended)
            {
                return;
            }

            if (data is PortDataItem)
            {
                AddPortDataToSendBuffer(data as PortDataItem);
                return;
            }

            var rawData = data as CANData;

            if (data == null)
                return;

            try
            {
                lock (SenderGate)
                {
                    if (rawData.Ident == 1012u)
                    {
                        // Flushing the other kind first keeps the send order between download and
                        // data messages.
                        if (dataBodyToSend != null)
                        {
                            sendCANBody(ref dataBodyToSend);
                        }

                        if (downloadBodyToSend == null)
                        {
                            downloadBodyToSend = new CANProtocolBody(rawData, CurrentCANAppType);
                        }
                        else
                        {
                            downloadBodyToSend.addCANDataToPayload(rawData);
                        }
                        // For example, a body whose payload reaches 1280 or more bytes after this
                        // add is sent immediately; a smaller one waits for more messages or a
                        // switch to data messages.
                        if (downloadBodyToSend?.Payload?.Count >= 1280)
                        {   // we must send the body if 1280 or more bytes are collected
                            sendCANBody(ref downloadBodyToSend);
                        }
                    }
                    else
                    {
                        if (downloadBodyToSend != null)
                        {
                            sendCANBody(ref downloadBodyToSend);
                        }

                        if (dataBodyToSend == null)
                        {
                            dataBodyToSend = new CANProtocolBody(rawData, CurrentCANAppType);
                        }
                        else
                        {
                            dataBodyToSend.addCANDataToPayload(rawData);
                        }
                        // Data bodies go out from 264 bytes of payload, or earlier from
                        // SendingLoop.
                        if (dataBodyToSend?.Payload?.Count >= 264)
                        {   // we must send the body if 264 or more bytes are collected
                            sendCANBody(ref dataBodyToSend);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sent immediately under SenderGate without flushing pending CAN bodies, so port data can
        /// go out ahead of CAN messages collected earlier.
        /// </summary>
        private void AddPortDataToSendBuffer(PortDataItem portData)
        {
            try
            {
                lock (SenderGate)
                {
                    UATUDTAdapter?.SendData(portData.Data.ToList(), ApplicationProtocolType.PortData, optHI);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing for this client.
        /// </summary>
        public override void RemoveSendBufferDuplicates()
        {

        }

        /// <summary>
        /// Thread entry point; returns without looping if the client or its adapter is missing.
        /// </summary>
        private static void StartSender(object state)
        {
            UDPClient client = state as UDPClient;
            if (client?.UATUDTAdapter == null)
                return;
            client.SendingLoop();
        }

        /// <summary>
        /// About every 5 ms, sends a partial data body, but only while no download body is pending.
        /// A partial download body stays until it reaches 1280 bytes or a non-1012 message flushes
        /// it. Exceptions are swallowed so the loop keeps running until isOperating is cleared.
        /// </summary>
        private void SendingLoop()
        {
            while (isOperating)
            {
                try
                {
                    lock (SenderGate)
                    {
                        if (UATUDTAdapter != null && dataBodyToSend != null && downloadBodyToSend == null)
                        {   // we want to flush the data body if no more downloadBodys are in the pipe
                            sendCANBody(ref dataBodyToSend);
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(5);
            }
        }

        private void sendCANBody(ref CANProtocolBody body)
        {
            // The body is serialized once without a CRC, sent with the optHI header options, and
            // then nulled through the ref, so the next message starts a new body.
            var messageToSend = body.convertToByteListWithoutCRC(); // we use the body only once !
            UATUDTAdapter.SendData(messageToSend, CurrentCANAppType, optHI);
            body = null;
        }

        /// <summary>
        /// Counts and buffers every datagram. In server mode, any traffic counts as alive, since no
        /// alive packets refresh the timestamp there.
        /// </summary>
        protected override void ProcessReceivedData(byte[] readBuffer, int bytesRcvd)
        {
            ReceivedBytes += bytesRcvd;
            RXBuffer?.add(readBuffer);

            if (IsServer)
            {
                LastReceivedAliveTimeStamp = Environment.TickCount;
            }
            base.ProcessReceivedData(readBuffer, bytesRcvd);
        }

        protected override bool sendDataViaInterface(byte[] data)
        {
            return SendData(data, data.Length);
        }

        /// <summary>
        /// Splits data into chunks and sends each through the requester to RemoteEndPoint. For
        /// example, 1300 bytes with EnableMaxPacket off go as 512, 512 and 276 bytes. It returns
        /// false if not connected or if a chunk still sends zero bytes after 25 tries.
        /// </summary>
        private bool SendData(byte[] data, int nrBytesToSend)
        {
            if (!Connected)
            {
                return false;
            }
            int nrBytesSend = 0;
            int bytesToSend = Settings.EnableMaxPacket ? nrBytesToSend : Math.Min(maxBytesSendPerPart, nrBytesToSend);

            // Sized for the first chunk; later, shorter chunks reuse it, and only bytesToSend
            // bytes of it are passed on.
            byte[] partialData = new byte[bytesToSend];

            while (nrBytesSend < nrBytesToSend)
            {
                int tries = 0;
                bytesToSend = Math.Min(bytesToSend, nrBytesToSend - nrBytesSend);

                Buffer.BlockCopy(data, nrBytesSend, partialData, 0, bytesToSend);

                int sendBytes = 0;
                // Retries until the requester reports a positive count; a SocketException counts
                // as a failed try after a 1 ms pause.
                for (tries = 0; sendBytes == 0 && tries < maxNrOfRequestTrials; tries++)
                {
                    try
                    {
                        sendBytes = UATSender.SendDataRequest(partialData, bytesToSend, RemoteEndPoint);
                        // On UDP Level no send confirmation is given. So wait a few millisec until message is sent.
                        if (0 < sendBytes)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(1);
                    }
                }
                if (0 == sendBytes)
                {   // Oops we did not send the full package after maxNrOfRequestTrials -> no chance to collect all data packages 
                    return false;
                }
                // The offset advances by the count the requester reports, so a short send makes
                // the next chunk start right after the bytes actually sent.
                nrBytesSend += sendBytes;
            }
            // Stamped only after the whole buffer has gone out.
            LastReceivedDataTimeStamp = Environment.TickCount;
            return true;
        }



        /// <summary>
        /// Hands decoded items to the base under DataInputGate. Outside monitoring, any received
        /// data marks the connection Established; during monitoring it only clears Pending. The
        /// state notification runs in the finally block, even when the base throws.
        /// </summary>
        protected override void CANDataReceived(SFDataItem rcvData)
        {
            lock (DataInputGate)
            {
                try
                {
                    base.CANDataReceived(rcvData);
                    if (!Controller.Instance.Monitoring)
                    {
                        connectionState = MoxaClientConnectionStates.Established;
                    }
                    else
                    {
                        ConnectionStates[0] &= ~ConnectionFlags.Pending;
                    }
                }
                catch
                {
                }
                finally
                {
                    notifyConnectionStateChangeWhenChanged();
                }
            }
        }

        protected override void ioWorker_DoWork_2G(object sender, DoWorkEventArgs e)
        {
            // The worker does nothing unless the connection is already Established with adapter
            // and requester set.
            if (!(connectionState == MoxaClientConnectionStates.Established && Connected)) return;
            // The loop does no I/O itself; it only idles until cancellation, checking Connected
            // under connectionLock when headless or monitoring.
            while (ioWorker != null && !ioWorker.CancellationPending)
            {
                try
                {
                    if (Program.IsHeadless || Controller.Instance.Monitoring)
                    {   // Lock only, if needed
                        lock (connectionLock)
                        {
                            if (!Connected)
                            {   // Sometimes the connection has been lost and then reconnected from other thread
                                // So we need another Connected check!
                                Thread.Sleep(100);
                                continue;
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reports NONE to the connection manager, unregisters from the UDT manager and disposes
        /// the adapter. Nulling requester and adapter makes Connected false. Monitored and OPEN are
        /// cleared in finally, so they drop even when a step throws.
        /// </summary>
        protected override void Disconnect()
        {
            try
            {
                ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, ConnectionFlags.NONE, Channel));
                UDTManager?.Unregister(this);
                try
                {
                    UATUDTAdapter?.Dispose();
                }
                catch
                {
                }
                UDTManager = null;
                UATSender = null;
                UATUDTAdapter = null;
            }
            catch
            {
            }
            finally
            {
                lock (connectionLock)
                {
                    RALBETOConnectionState &= ~ConnectionFlags.Monitored;
                    RALBETOConnectionState &= ~ConnectionFlags.OPEN;
                }
                notifyConnectionStateChangeWhenChanged();
            }
        }

        /// <summary>
        /// Resets buffers and pending bodies so no stale data is sent, starts the adapter and the
        /// sender thread, and sets the state to Not_Assigned. isOperating must be true before the
        /// thread starts, or SendingLoop would exit at once.
        /// </summary>
        private void startOperating()
        {
            RXBuffer?.clear();
            TXBuffer?.clear();
            dataBodyToSend = null;
            downloadBodyToSend = null;

            LogFileManager.Instance.WriteToLogFile("UDPClient.StartOperating", SwitchLevel.Verbose, true);

            isOperating = true;
            if (UATUDTAdapter != null)
            {
                UATUDTAdapter.suppressSensorLog = settings.SuppressSensorLogMessages;
                UATUDTAdapter.startOperating();
            }

            SenderThread = new Thread(new ParameterizedThreadStart(StartSender));
            SenderThread.Start(this);
            lock (connectionLock)
            {
                connectionState = MoxaClientConnectionStates.Not_Assigned;
            }
            notifyConnectionStateChangeWhenChanged();
        }

        /// <summary>
        /// Clears isOperating first so SendingLoop exits. It waits up to 200 ms for the thread and
        /// aborts it if it is still running, then clears Monitored and OPEN.
        /// </summary>
        private void stopOperating()
        {
            isOperating = false;
            ConnectionManager.Instance.NotifyAliveConnectionStatus(this, new ConnectionManager.AliveConnectionStatusEventArgs(ClientID, ConnectionFlags.NONE, Channel));

            UATUDTAdapter?.stopOperating();
            if (SenderThread?.Join(200) == false)
            {
                SenderThread.Abort();
            }
            SenderThread = null;
            lock (connectionLock)
            {
                RALBETOConnectionState &= ~ConnectionFlags.Monitored;
                RALBETOConnectionState &= ~ConnectionFlags.OPEN;
            }
            notifyConnectionStateChangeWhenChanged();
        }

        /// <summary>
        /// Starts the sender and adapter before the base monitoring starts.
        /// </summary>
        public override void StartMonitoring()
        {
            startOperating();
            base.StartMonitoring();
        }
        /// <summary>
        /// Stops the sender and adapter before the base monitoring stops.
        /// </summary>
        public override void StopMonitoring()
        {
            stopOperating();
            base.StopMonitoring();
        }
    }

    /// <summary>
    /// UDP client whose IDs use the TMIB client type; ClientID is derived with that type.
    /// </summary>
    public class TMIBUDPClient : UDPClient, ITMIBUDPConnection
    {
        /// <summary>
        /// Returns null when the ID is not a TMIB ID or Init(id) fails; a client built before a
        /// failure is disposed.
        /// </summary>
        internal static UDPClient Create(uint id, EthernetBaseSettings settings)
        {
            if (Unit.ID2ClientType(id) != Unit.ClientIDTypes.TMIB)
            {
                return null;
            }
            TMIBUDPClient client = null;
            try
            {
                client = new TMIBUDPClient(settings);
                if (client.Init(id))
                {
                    return client;
                }
            }
            catch
            {
            }
            client?.Dispose();
            return null;
        }


        private TMIBUDPClient(EthernetBaseSettings settings)
          : base(settings)
        {
            ConnectionName = "TMIBUDPClient";
        }

        protected override bool IsTMIB
        {
            get
            {
                return true;
            }
        }

        internal override Unit.ClientIDTypes UnitClientType
        {
            get
            {
                return Unit.ClientIDTypes.TMIB;
            }
        }
    }

    /// <summary>
    /// UDP client for UMRR IDs, marked as a sensor; it keeps the base UnitClientType of UMRR.
    /// </summary>
    public class UMRRUDPClient : UDPClient, IUMRRUDPConnection
    {
        /// <summary>
        /// Returns null for non-UMRR IDs or a failed Init(id), disposing any client already built.
        /// </summary>
        internal static UDPClient Create(uint id, EthernetBaseSettings settings)
        {
            if (Unit.ID2ClientType(id) != Unit.ClientIDTypes.UMRR)
            {
                return null;
            }
            UMRRUDPClient client = null;
            try
            {
                client = new UMRRUDPClient(settings);
                if (client.Init(id))
                {
                    return client;
                }
            }
            catch
            {
            }
            client?.Dispose();
            return null;
        }

        private UMRRUDPClient(EthernetBaseSettings settings)
           : base(settings)
        {
            ConnectionName = "UMRRUDPClient";
        }

        protected override bool IsSensor
        {
            get
            {
                return true;
            }
        }
    }
}
