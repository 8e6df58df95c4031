/*
 * Announces this server on a UDP multicast group once per second and listens on the same group for
 * the alive messages of other devices. Create stores the group endpoint, the local interface
 * address and the client ID. It then opens a sending and a receiving socket bound to the same
 * local port and wires an SMSTransportProtocolAdapter between two ring buffers: encoded frames
 * leave through SendAliveMessage and decoded items come back through DataReceived. Start builds
 * the alive message and starts both the timer that hands it to the adapter and a thread that
 * copies received datagrams into RXBuffer; Stop halts both. Dispose stops first, then releases
 * sockets, adapter and buffers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static SmartFrame.Unit;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO.Protocol;

using System.Collections.Generic;
using SmartFrame.Modules.HW.SMSEthernet;

namespace SmartFrame.Basic
{
    public class AliveServer : IDisposable
    {
        /// <summary>
        /// Timer period in milliseconds, so the alive message is queued once per second.
        /// </summary>
        private const int EmitterPeriod = 1000;
        private SMSTransportProtocolAdapter adapter;
        public INotifyAlive NotifyAliveSignal { get; set; }
        public bool NotifyOwnAlive { get; set; } // By default all own alive messages are disregarded.
        public bool NotifySFAlive { get; set; }
        private IPEndPoint AliveMulticast;
        private UdpClient Monitor;
        private Thread Monitoring;
        private bool IsActiveMonitoring;
        private UdpClient Emitter;
        private Timer EmittingTimer;
        private ProtocolMessage AliveMessage;
        private AliveDataItem MasterAliveItem;
        /// <summary>
        /// Setting a non-null adapter wires its send and receive delegates to this instance;
        /// setting null, as Dispose does, skips the wiring.
        /// </summary>
        private SMSTransportProtocolAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                if (Adapter != null)
                {
                    Adapter.SendToHardware = new SendDataDelegate<byte[]>(SendAliveMessage);
                    Adapter.ReceiveFrameworkData = new ReceiveDataDelegate<SFDataItem>(DataReceived);
                }
            }
        }
        public IPAddress SFServer { get; private set; }
        /// <summary>
        /// Holds 0xFF000000 until Create overwrites it with the given ID; Start copies it into the
        /// alive message, and DataReceived compares against it to spot this server's own messages.
        /// </summary>
        public UInt32 ClientID { get; private set; } = 0xFF000000u;

        /// <summary>
        /// Raw datagram bytes from the monitoring thread, read by the adapter. TXBuffer holds the
        /// adapter's outgoing frames, and ServerTick skips a tick while it is not empty.
        /// </summary>
        private RingBuffer<byte> RXBuffer = new RingBuffer<byte>(512);
        private RingBuffer<byte[]> TXBuffer = new RingBuffer<byte[]>(3);
        private static SmartFrame.App.Module.IO.Protocol.AliveProtocolHeader header = 
            SmartFrame.App.Module.IO.Protocol.AliveProtocolHeader.Create(new Tuple<byte, byte>(0x3, 0x0));
        /// <summary>
        /// Private and static, and nothing in this class adds to it, so every SendData call gets
        /// the same empty list.
        /// </summary>
        private static List<Tuple<uint,object>> OHI = new List<Tuple<uint, object>>();

        /// <summary>
        /// While true, outgoing frames report success without being sent and incoming datagrams are
        /// dropped; the thread and the timer keep running.
        /// </summary>
        private bool IsSuspended { get; set; }
        /// <summary>
        /// Returns null after disposing the partly built instance when any socket setup fails or an
        /// exception occurs, so callers must check for null. The endpoint and the address are set
        /// first because InitEmitter and InitMonitor bind to them.
        /// </summary>
        public static AliveServer Create(uint ID, IPEndPoint mcTarget, IPAddress server)
        {
            AliveServer newServer = null;
            try
            {
                newServer = new AliveServer();
                newServer.AliveMulticast = mcTarget;
                newServer.SFServer = server;
                newServer.ClientID = ID;
                if (!newServer.InitEmitter() || !newServer.InitMonitor())
                {
                    newServer.Dispose();
                    return null;
                }
                newServer.Adapter = new SMSTransportProtocolAdapter(newServer.RXBuffer, newServer.TXBuffer);
                if (newServer.Adapter == null)
                {
                    newServer.Dispose();
                    newServer = null;
                }
            }
            catch
            {
                if (newServer != null) { newServer.Dispose(); }
                newServer = null;
            }
            return newServer;
        }

        private bool InitEmitter()
        {
            try
            {
                Emitter = new UdpClient();
                Emitter.ExclusiveAddressUse = false;
                // ReuseAddress is set before Bind so that Emitter and Monitor can both bind to
                // SFServer on the group port; both sockets join the group on the SFServer
                // interface.
                Emitter.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                Emitter.ExclusiveAddressUse = false;
                // Loopback lets the Monitor receive this server's own alive messages, which
                // DataReceived then drops unless NotifyOwnAlive is set.
                Emitter.MulticastLoopback = true;
                Emitter.Client.Bind(new IPEndPoint(SFServer, AliveMulticast.Port));
                Emitter.JoinMulticastGroup(AliveMulticast.Address, SFServer);
                // Its address, port and ID are filled in only by Start.
                MasterAliveItem = AliveDataItem.Create(null);
                
                // Created with an infinite due time so it does not fire until Start calls Change.
                EmittingTimer = new Timer(ServerTick, this, Timeout.Infinite, EmitterPeriod);
                return true;
            }
            catch (Exception exc)
            {
                ErrorManager.Exception(exc);
            }
            return false;
        }

        /// <summary>
        /// Called by the adapter for each encoded frame. Returns true only when the whole buffer
        /// went out; a null Emitter counts as 0 bytes sent, and an exception gives false.
        /// </summary>
        private bool SendAliveMessage(byte[] data)
        {
            try
            {
                // Reports success while suspended, so the adapter treats the frame as sent
                // although nothing leaves.
                if (IsSuspended) { return true; }
                var nbBytes = Emitter?.Send(data, data.Length, AliveMulticast) ?? 0;
                return (data.Length == nbBytes);
            }
            catch { }
            return false;
        }



        private static void ServerTick(object state)
        {
            // Adapter, buffer and message are read once: Stop or Dispose on another thread may
            // clear the fields while a tick runs.
            if (!(state is AliveServer server) || !(server.Adapter is SMSTransportProtocolAdapter aliveAdapter) || !(server.TXBuffer is RingBuffer<byte[]> txBuffer)) { return; }
            // A frame still waiting in the TX buffer means the previous one has not gone out yet,
            // so no new message is queued.
            if (txBuffer.BufferCount > 0) { return; }

            ProtocolMessage message = server.AliveMessage;
            // After Stop the message is null and later ticks send nothing.
            if (message != null)
            {
                aliveAdapter.SendData(message.convertToByteListWithoutCRC(), ApplicationProtocolType.Alive, OHI, 1);
            }
        }

        private bool InitMonitor()
        {
            try
            {
                Monitor = new UdpClient();
                Monitor.ExclusiveAddressUse = false;
                Monitor.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                Monitor.ExclusiveAddressUse = false;
                Monitor.Client.Bind(new IPEndPoint(SFServer, AliveMulticast.Port));
                Monitor.JoinMulticastGroup(AliveMulticast.Address, SFServer);
                return true;
            }
            catch(Exception exc)
            {
                ErrorManager.Exception(exc);
            }
            return false;
        }

        private static void StartMonitoring(object state)
        {
            // Thread entry point started by Start with the instance as its state.
            if (!(state is AliveServer server) || server.Adapter == null || server.Monitor == null) { return; }
            server.MonitoringLoop();
        }

        private void MonitoringLoop()
        {
            // Loops until Stop clears IsActiveMonitoring or the adapter is set to null.
            while(Adapter != null && IsActiveMonitoring)
            {
                try
                {
                    // Receive is called only when more than 3 bytes are queued, so it does not
                    // wait and the loop keeps rechecking its exit condition; otherwise the loop
                    // sleeps 10 ms.
                    if (3 < Monitor.Available)
                    {
                        IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, AliveMulticast.Port);
                        byte[] data = Monitor.Receive(ref remoteEP);
                        // While suspended, the datagram is still read and then dropped, so the
                        // socket queue does not fill.
                        if (!IsSuspended) { RXBuffer?.add(data); }
                        Thread.Yield();
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                catch
                {
                    // Errors are swallowed and the loop backs off 10 ms, so a failing socket does
                    // not spin the CPU.
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Called by the adapter for each decoded item. Items that are not alive items, and items
        /// from SF-type client IDs, are ignored. Master-type items pass only when NotifySFAlive is
        /// set. Even then, this server's own message is dropped unless NotifyOwnAlive is set; it
        /// matches when its server IP, server port and client ID equal SFServer, the port in
        /// AliveMessage and ClientID. Items of other types are passed on, and exceptions are
        /// swallowed.
        /// </summary>
        private void DataReceived(SFDataItem rcvData)
        {
            if (NotifyAliveSignal == null) { return; }
            try
            {
                if (!(rcvData is AliveDataItem aliveData)) { return; }
                if (ClientIDTypes.SF == ID2ClientType(aliveData.ClientID))
                {
                    return; // a client needs no notification !!
                }
                else if(ClientIDTypes.Master == ID2ClientType(aliveData.ClientID))
                {
                    if (!NotifySFAlive) return;
                    AliveDataItem masterData = (AliveMessage?.Body as SmartFrame.App.Module.IO.Protocol.AliveProtocolBody)?.DataItem;
                    // For example, with ClientID 0x01000001 and port 60001, a looped-back item
                    // carrying SFServer, 60001 and 0x01000001 is dropped.
                    if (!NotifyOwnAlive && masterData != null && aliveData.ServerIP.Equals(SFServer) && aliveData.ServerPort == masterData.ServerPort && aliveData.ClientID == ClientID) { return; }
                }
                NotifyAliveSignal?.Notify(aliveData);
            }
            catch { }
        }

        /// <summary>
        /// Stops any earlier run, then advertises port as the server port in the alive message.
        /// Returns false for port 0, a missing adapter or any exception.
        /// </summary>
        public bool Start(ushort port)
        {
            try
            {
                Stop();
                if (Adapter == null || port == 0) { return false; }
                MasterAliveItem.ServerIP = SFServer;
                MasterAliveItem.ServerPort = port;
                MasterAliveItem.ClientID = ClientID;
                AliveMessage = new ProtocolMessage(header, SmartFrame.App.Module.IO.Protocol.AliveProtocolBody.Create(MasterAliveItem));
                // RX bytes left from an earlier run are cleared before the adapter starts
                // decoding.
                RXBuffer?.clear();
                Adapter.startOperating();
                Adapter.clearTXBuffer();
                // A due time of 0 queues the first alive message at once, then one every
                // EmitterPeriod.
                EmittingTimer.Change(0, EmitterPeriod);
                // The flag is set before the thread starts, because the loop exits as soon as it
                // reads false.
                IsActiveMonitoring = true;
                Monitoring = new Thread(StartMonitoring);
                Monitoring.Start(this);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Works when already stopped. The flag is cleared before Join so the loop can exit, and
        /// Join waits for it to finish; the timer is paused and the message cleared so later ticks
        /// send nothing.
        /// </summary>
        public void Stop()
        {
            IsActiveMonitoring = false;
            Adapter?.stopOperating();
            Monitoring?.Join();
            Monitoring = null;
            EmittingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            AliveMessage = null;
        }

        /// <summary>
        /// Sockets, thread and timer keep running; only traffic is dropped, as IsSuspended
        /// describes.
        /// </summary>
        public void Suspend()
        {
            IsSuspended = true;
            return;
        }

        public void Resume()
        {
            IsSuspended = false;
            return;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Stop runs first so the monitoring thread has ended before its socket is closed. Each
        /// release sits in its own try, so one failure does not skip the rest. Managed objects are
        /// disposed only when disposing is true. Setting Adapter to null through the property skips
        /// the delegate wiring, and disposedValue makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Stop();
                NotifyAliveSignal = null;
                try
                {
                    try { Emitter?.DropMulticastGroup(AliveMulticast.Address); } catch { /* ignore */ }
                    Emitter?.Close();
                    if (disposing) { Emitter?.Dispose(); EmittingTimer?.Dispose(); }
                }
                catch { }

                try
                {
                    try { Monitor?.DropMulticastGroup(AliveMulticast.Address); } catch { /* ignore */ }
                    Monitor?.Close();
                    if (disposing) { Monitor?.Dispose(); }
                }
                catch { }

                try
                {
                    if (disposing) { Adapter?.Dispose(); }
                }
                catch { }

                if (disposing)
                {
                    if (RXBuffer != null) { RXBuffer.Dispose(); RXBuffer = null; }
                    if (TXBuffer != null) { TXBuffer.Dispose(); TXBuffer = null; }
                }
                EmittingTimer = null;
                Emitter = null;
                Monitor = null;
                Adapter = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
