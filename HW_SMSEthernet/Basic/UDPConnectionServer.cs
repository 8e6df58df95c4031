/*
 * Receives frames from UDP devices on one socket bound to a local address and port, and hands each
 * frame to the receiver registered for it. That receiver is found by the frame's source ID, or
 * else by a key built from the sender's endpoint. The same socket sends requests to devices
 * through SendDataRequest, with a lock around each send. Create binds the socket; Start launches
 * the polling thread and tells registered clients the server is active; Stop tells them it is
 * inactive and waits for the thread. Alive notifications go to the receiver registered under the
 * item's client ID.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Generic;
using SmartFrame.Modules.HW.SMSEthernet;

namespace SmartFrame.Basic
{
    public class UDPConnectionServer : UDTClientManager, IUATRequester, INotifyAlive
    {
        protected const int DefaultSendReceiveBufferSize = 0x20000; // 128 KBytes
        /// <summary>
        /// Serializes sends from different callers on the shared socket.
        /// </summary>
        private Object RequesterGate = new Object();
        private UdpClient Receiver;
        private Thread Receiving;
        private IPEndPoint ReceiverEndPoint;
        private UdpClient Requester;
        /// <summary>
        /// Reads 0 until InitReceiver has stored the endpoint.
        /// </summary>
        public UInt16 Port { get { return Convert.ToUInt16(ReceiverEndPoint?.Port ?? 0); } }
        public bool IsActive { get; private set; }

        /// <summary>
        /// Returns null after disposing the partly built instance when either socket step fails or
        /// throws. InitReceiver must come first, since InitRequester reuses the socket it creates.
        /// </summary>
        public static UDPConnectionServer Create(IPAddress server, ushort Port)
        {
            UDPConnectionServer newServer = null;
            try
            {
                newServer = new UDPConnectionServer();
                if (!newServer.InitReceiver(new IPEndPoint(server, Port)) ||
                    !newServer.InitRequester(new IPEndPoint(server, Port)))
                {
                    newServer.Dispose();
                    return null;
                }
            }
            catch
            {
                if (newServer != null) { newServer.Dispose(); }
                newServer = null;
            }
            return newServer;
        }
        #region IUATRequester
        /// <summary>
        /// The context must be the destination IPEndPoint. Returns the number of bytes sent, or 0
        /// when the server is stopped, the context is not an endpoint, there is no socket, or an
        /// exception occurs.
        /// </summary>
        public int SendDataRequest(byte[] data, int nbBytes, object context)
        {
            if (!IsActive) { return 0; }
            if (!(context is IPEndPoint dest)) { return 0; }
            try
            {
                lock (RequesterGate)
                {
                    return Requester?.Send(data, nbBytes, dest) ?? 0;
                }
            }
            catch { }
            return 0;
        }
        #endregion

        #region INotifyAlive 
        /// <summary>
        /// Routes the alive item to whatever is registered under its ClientID, and returns false
        /// when nothing is registered there.
        /// </summary>
        public bool Notify(AliveDataItem aliveDevice)
        {
            return ((INotifyAlive)GetRegistered(aliveDevice.ClientID))?.Notify(aliveDevice) ?? false;
        }
        #endregion

        private bool InitRequester(IPEndPoint ipE)
        {
            try
            {
                // Requests leave from the receiving socket: a second socket bound to the port
                // would take a share of the devices' frames that the loop never reads.
                Requester = Receiver;
                Requester.Client.SendBufferSize = DefaultSendReceiveBufferSize;
                return true;
            }
            catch { }
            return false;
        }
        private bool InitReceiver(IPEndPoint ipE)
        {
            try
            {
                ReceiverEndPoint = ipE;
                Receiver = new UdpClient();
                Receiver.ExclusiveAddressUse = false;
                Receiver.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                Receiver.ExclusiveAddressUse = false;
                // Non-blocking, so a Receive with no data throws instead of waiting; the loop
                // catches that and sleeps.
                Receiver.Client.Blocking = false;
                Receiver.Client.ReceiveBufferSize = DefaultSendReceiveBufferSize;
                // ReuseAddress is set before Bind so that other sockets can bind the same port.
                Receiver.Client.Bind(ReceiverEndPoint);
                return true;
            }
            catch { }
            return false;
        }

        private static void StartMonitoring(object state)
        {
            if (!(state is UDPConnectionServer server) || server.Receiver == null) { return; }
            server.MonitoringLoop();
        }

        private void MonitoringLoop()
        {
            // Runs until Stop clears IsActive or Dispose clears Receiver, checking Available every
            // 10 ms while idle.
            while (Receiver != null && IsActive)
            {
                try
                {
                    if (0 < Receiver.Available)
                    {
                        IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, ReceiverEndPoint.Port);
                        byte[] data = Receiver.Receive(ref remoteEP);
                        SMSTransportProtocolHeader header = SMSTransportProtocolHeader.Create(data);
                        // A frame needs a parsable header of version 1 or higher that carries a
                        // source ID; other frames are dropped.
                        if (header != null && header.ProtocolVersion >= 1 && header.ContainsSourceID)
                        {
                            // The source ID lookup wins, and the endpoint key is tried only when
                            // nothing is registered under that ID. The whole datagram, header
                            // included, is passed on.
                            IUDTReceiver recv = (GetRegistered(header.SourceID) ?? GetRegistered(UDPClient.GetKey(remoteEP)));
                            if (recv != null)
                            {
                                recv.UDTDataReceived(data);  // discard if no recv is registered for this ID
                            }
                        }
                        Thread.Yield();
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                catch
                {
                    Thread.Sleep(10);
                }
            }
        }

        #region Mastering of Starting/Stoppping UDPConnectionServer
        public bool Start()
        {
            try
            {
                Stop();
                // Set before the thread starts because the loop exits as soon as it reads false;
                // clients are told only once the thread is running.
                IsActive = true;
                Receiving = new Thread(StartMonitoring);
                Receiving.Start(this);
                NotifyClientsActivState();
                return true;
            }
            catch { }
            return false;
        }

        public void Stop()
        {
            // Clients are told first, then the flag is cleared, and Join waits for the loop to
            // finish its current pass.
            NotifyClientsNonActivState();
            IsActive = false;
            Receiving?.Join();
            Receiving = null;
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Stop runs first so the thread has ended before the socket is closed. Requester and
            // Receiver refer to the same UdpClient. base.Dispose runs last, after the socket is
            // released, and disposedValue makes later calls do nothing.
            if (!disposedValue)
            {
                Stop();
                try
                {
                    Requester?.Close();
                    if (disposing) { Requester?.Dispose(); }
                }
                catch { }

                try
                {
                    Receiver?.Close();
                    if (disposing) { Receiver?.Dispose(); }
                }
                catch { }
                Requester = null;
                Receiver = null;
                disposedValue = true;
                base.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
