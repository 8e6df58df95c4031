namespace SmartFrame.Modules.HW.LAN
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using static HW_LAN;
    using SmartFrame.App.Forms.Connection;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Module.IO;
    using SmartFrame.App.IO;
    using SmartFrame.Modules.HW.LAN.Properties;
    using ConnectionStateFlags = SmartFrame.App.Forms.Connection.ConnectionState;

    /// <summary>
    /// Socket Based LAN Interface 
    /// </summary>
    internal class SingleLANInterface : IDisposable
    {
        #region Fields

        /// <summary>
        /// The ip address.
        /// </summary>
        private IPAddress ipAddress;

        /// <summary>
        /// The ip address string.
        /// </summary>
        private string ipAddressString;

        /// <summary>
        /// Socket based client.
        /// </summary>
        private Socket socket;

        /// <summary>
        /// The connection state.
        /// </summary>
        private LANConnectionStates connectionState;

        /// <summary>
        /// The no data counter.
        /// </summary>
        private int noDataCounter;

        /// <summary>
        /// The hw status LAN module line.
        /// </summary>
        private HWStatusLANModuleLine hwStatusLANModuleLine = new HWStatusLANModuleLine();

        /// <summary>
        /// The monitoring on.
        /// </summary>
        private bool monitoringOn;

        /// <summary>
        /// The io worker.
        /// </summary>
        private BackgroundWorker ioWorker = new BackgroundWorker();

        /// <summary>
        /// The read CAN data buffer lock.
        /// </summary>
        private object readCANDataBufferLock = new object();

        /// <summary>
        /// The socket lock.
        /// </summary>
        private object socketLock = new object();

        /// <summary>
        /// The send CAN buffer.
        /// </summary>
        private byte[] sendCANBuffer = new byte[1500];

        /// <summary>
        /// The read CAN data buffer.
        /// </summary>
        private List<CANData> readCANDataBuffer = new List<CANData>();

        /// <summary>
        /// The nr sent messages.
        /// </summary>
        private int nrSentMessages;

        /// <summary>
        /// Bytes of a frame cut off at the end of the last receive, kept at the start of the
        /// receive buffer for the next receive to complete.
        /// </summary>
        private int pendingBytes;

        /// <summary>
        /// The timimng helper.
        /// </summary>
        private RealTimeIO timimngHelper = new RealTimeIO();
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleLANInterface"/> class.
        /// </summary>
        public SingleLANInterface()
        {
            this.connectionState = LANConnectionStates.NotConnected;
            this.ioWorker.DoWork += new DoWorkEventHandler(this.ioWorker_DoWork);
            this.ioWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ioWorker_RunWorkerCompleted);
            this.ioWorker.WorkerSupportsCancellation = true;
            this.IConnectionState = ConnectionStateFlags.NONE;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the wait every x messages.
        /// </summary>
        public ushort WaitEveryXMessages { get; set; }

        /// <summary>
        /// Gets or sets the waiting period.
        /// </summary>
        public ushort WaitingPeriod { get; set; }

        /// <summary>
        /// Gets HWStatusLANModuleLine.
        /// </summary>
        public HWStatusLANModuleLine HWStatusLANModuleLine
        {
            get
            {
                return this.hwStatusLANModuleLine;
            }
        }

        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        public IPAddress IPAddress
        {
            get
            {
                return this.ipAddress;
            }
            set
            {
                this.ipAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the ip address string.
        /// </summary>
        public string IPAddressString
        {
            get
            {
                return this.ipAddressString;
            }
            set
            {
                this.ipAddressString = value;
            }
        }

        /// <summary>
        /// Gets or sets the client socket.
        /// </summary>
        /// <value>The client socket.</value>
        public Socket ClientSocket
        {
            get
            {
                return this.socket;
            }

            set
            {
                lock (this.socketLock)
                {
                    this.socket = value;
                    // Short timeouts keep the worker loop responsive to cancellation and to
                    // monitoring being switched; timeouts surface as SocketException 10060 or
                    // 10035 and are counted, not treated as failures.
                    this.socket.ReceiveTimeout = 50;
                    this.socket.SendTimeout = 50;
                    this.noDataCounter = 0;
                    this.pendingBytes = 0;
                    this.connectionState = LANConnectionStates.Connected;
                    this.IConnectionState |= ConnectionStateFlags.OPEN;
                }

                // The setter may be called again for a new socket while the worker still runs; the
                // running worker then simply uses the new socket. A worker that Close has cancelled
                // ends instead, and ioWorker_RunWorkerCompleted starts it again for the new socket.
                if (!this.ioWorker.IsBusy)
                {
                    HelperMethods.Instance.CheckForInvokationAndRunBGW(this.ioWorker);
                }
            }
        }

        /// <summary>
        /// Gets Connection State.
        /// </summary>
        public LANConnectionStates ConnectionState
        {
            get 
            {
                LANConnectionStates oldState = this.connectionState;
                if (this.socket == null)
                {
                    this.connectionState = LANConnectionStates.NotConnected;
                }

                // Thresholds count failed polls: in monitoring mode each is about 250 ms, so more
                // than 40 is roughly ten seconds of silence; in IO mode each timeout adds 50 ms
                // sleep plus the 50 ms receive timeout. ConnectionLost is sticky here and is only
                // left when the worker sets Connected again on received data.
                if (this.noDataCounter > 40 && this.connectionState != LANConnectionStates.ConnectionLost)
                {
                    this.connectionState = LANConnectionStates.ConnectionLost;
                    if (oldState != this.connectionState)
                    {
                        LogFileManager.Instance.WriteToLogFile(string.Format(Resources.string_LostConnection, this.ipAddressString), SwitchLevel.Error);
                    }  
                }
                else if (this.noDataCounter > 10 && this.connectionState != LANConnectionStates.ConnectionLost)
                {
                    this.connectionState = LANConnectionStates.NoData;
                }
                else if (this.noDataCounter < 10 && this.connectionState != LANConnectionStates.NotConnected && this.connectionState != LANConnectionStates.ConnectionLost)
                {
                    this.connectionState = LANConnectionStates.Connected;
                }
                    
                return this.connectionState; 
            }

            set
            {
                lock (this.socketLock)
                {
                    this.connectionState = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets IConnectionState.
        /// </summary>
        public ConnectionStateFlags IConnectionState { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Get CAN Data from socket
        /// </summary>
        /// <param name="canData">CAN Data</param>
        /// <returns>True if CAN Data were read</returns>
        public bool GetCANData(ref CANData canData)
        {
            // The queue is FIFO and filled by the worker thread; callers poll until false to drain
            // all frames received so far.
            lock (this.readCANDataBufferLock)
            {
                if (this.readCANDataBuffer.Count == 0)
                {
                    return false;
                }

                canData = this.readCANDataBuffer[0];
                this.readCANDataBuffer.RemoveAt(0);
                return true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// IO Background worker thread function.
        /// </summary>
        /// <param name="sender">background worker</param>
        /// <param name="e">arguments</param>
        private void ioWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker only starts work on a live connection; started earlier, it flags an error
            // and exits, and the ClientSocket setter restarts it once a socket arrives.
            if (this.connectionState != LANConnectionStates.Connected || this.socket == null)
            {
                this.IConnectionState |= ConnectionStateFlags.ERROR;
                return;
            }

            byte[] bufferReceive = new byte[this.socket.ReceiveBufferSize];
            int bytesReceive = 0;
            byte[] testRead = new byte[this.socket.ReceiveBufferSize];
            while (!this.ioWorker.CancellationPending)
            {
                if (!this.monitoringOn)
                {
                    // only update socket receive buffer to check whether target is still alive
                    LANConnectionStates oldState = this.connectionState;
                    bytesReceive = 0;
                    try
                    {
                        bytesReceive = this.socket.Receive(testRead);
                    }
                    catch (SocketException err)
                    {
                        // 10060 is a timeout and 10035 is would-block; with the 50 ms
                        // ReceiveTimeout both just mean no data yet, so only other errors mark the
                        // link lost.
                        if ((err.ErrorCode != 10060) && (err.ErrorCode != 10035))
                        {
                            this.connectionState = LANConnectionStates.ConnectionLost;
                            this.IConnectionState |= ConnectionStateFlags.ERROR;
                        }
                    }

                    if (bytesReceive > 0)
                    {
                        this.connectionState = LANConnectionStates.Connected;
                        this.IConnectionState &= ~(ConnectionStateFlags.FatalError);
                        this.noDataCounter = 0;
                    }
                    else
                    {
                        // connection is closed by remote host
                        if ((this.socket != null) && this.socket.Poll(1, SelectMode.SelectRead) && (this.socket.Available == 0))
                        {
                            if (oldState != LANConnectionStates.ConnectionLost)
                            {
                                this.connectionState = LANConnectionStates.ConnectionLost;
                                LogFileManager.Instance.WriteToLogFile(string.Format(Resources.string_LostConnection, this.ipAddressString), SwitchLevel.Error);
                            }
                        }

                        this.IConnectionState |= ConnectionStateFlags.FatalError;
                        this.noDataCounter++;
                    }

                    // wait for 0.25 sec
                    Thread.Sleep(250);
                    continue;
                }

                try
                {
                    try
                    {
                        lock (this.socketLock)
                        {
                            if (this.socket != null)
                            {
                                if ((bytesReceive = this.socket.Receive(bufferReceive, this.pendingBytes, bufferReceive.Length - this.pendingBytes, SocketFlags.None)) <= 0)
                                {
                                    // A receive of 0 bytes: the peer has closed the connection.
                                    // It is counted as silence like a timeout (below, outside the
                                    // lock), so the link is reported lost after the same count.
                                    // With no socket, the receive is skipped and the counter is
                                    // cleared.
                                    throw new SocketException((int)SocketError.TimedOut);
                                }
                            }

                            this.noDataCounter = 0;
                        }
                    }
                    catch (SocketException err)
                    {
                        if ((err.ErrorCode == 10060) || (err.ErrorCode == 10035))
                        {
                            Thread.Sleep(50);
                            this.noDataCounter++;
                            continue;
                        }

                        // Interpret all other as "Sevice crash"
                        this.noDataCounter = 500;
                        Thread.Sleep(150);
                        continue;
                    }

                    this.ProcessReceivedData(bufferReceive, this.pendingBytes + bytesReceive);
                    this.IConnectionState &= ~(ConnectionStateFlags.FatalError);
                    Thread.Sleep(2);
                }
                catch (Exception ex)
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, false);
                    this.IConnectionState |= ConnectionStateFlags.ERROR;
                }
            }
        }

        /// <summary>
        /// Starts the worker again when a socket was set while the worker, cancelled by Close,
        /// was still ending.
        /// </summary>
        /// <param name="sender">background worker</param>
        /// <param name="e">arguments</param>
        private void ioWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.socket != null && this.connectionState == LANConnectionStates.Connected)
            {
                HelperMethods.Instance.CheckForInvokationAndRunBGW(this.ioWorker);
            }
        }

        /// <summary>
        /// Send CAN message via socket. 
        /// </summary>
        /// <param name="canData">CAN data</param>
        internal void SendCANData(CANData canData)
        {
            lock (this.socketLock)
            {
                // Client not connected
                if (this.socket == null || !this.socket.Connected)
                {
                    return;
                }
            }
						
            int i = 0;
            // Outgoing frame layout is 20 bytes: two reserved zeros, data length, a zero start
            // byte, 4-byte ident in host byte order, 8 data bytes always sent padded, and a 4-byte
            // zero timestamp. ReadCANMessage parses the same layout.
            this.sendCANBuffer[i++] = 0;
            this.sendCANBuffer[i++] = 0;
            this.sendCANBuffer[i++] = (byte)canData.DataLength;
            this.sendCANBuffer[i++] = 0;

            // Ident
            Buffer.BlockCopy(BitConverter.GetBytes(canData.Ident), 0, this.sendCANBuffer, i, 4);
            i += 4;

            // All 8 bytes are copied whatever DataLength is, so canData.Data must hold at least 8
            // entries.
            for (int j = 0; j < 8; j++)				// und Daten
            {
                this.sendCANBuffer[i++] = canData.Data[j];
            }

            // Timestamp - empty
            this.sendCANBuffer[i++] = 0;
            this.sendCANBuffer[i++] = 0;
            this.sendCANBuffer[i++] = 0;
            this.sendCANBuffer[i++] = 0;

            this.DoSendData(i);
            this.nrSentMessages++;

            // Pacing example: WaitEveryXMessages 10 and WaitingPeriod 5 sleep 5 ms after the 10th,
            // 20th, 30th message sent. Zero for either disables the pause.
            if (this.WaitEveryXMessages > 0 && (this.nrSentMessages % this.WaitEveryXMessages) == 0)
            {
                Thread.Sleep(this.WaitingPeriod);                
            }
        }

        /// <summary>
        /// Interrnal send method
        /// </summary>
        /// <param name="nrOffBytesToSend">Length of array</param>
        private void DoSendData(int nrOffBytesToSend)
        {
            // Up to 20 attempts, retried only on timeout or would-block with a 50 ms pause each,
            // so a stuck send blocks for about a second at most before giving up silently. 10054,
            // connection reset, also ends without an exception; other errors are rethrown to the
            // caller.
            for (int tryCountOnError = 0; tryCountOnError < 20; tryCountOnError++)
            {
                try
                {
                    lock (this.socketLock)
                    {
                        if (this.socket != null)
                        {
                            this.socket.Send(this.sendCANBuffer, nrOffBytesToSend, System.Net.Sockets.SocketFlags.None);
                            this.IConnectionState &= ~(ConnectionStateFlags.ERROR);
                        }
                    }                    
                }
                catch (SocketException err)
                {
                    if ((err.ErrorCode == 10060) || (err.ErrorCode == 10035))
                    {
                        Thread.Sleep(50);
                        this.noDataCounter++;
                        continue;
                    }

                    if (err.ErrorCode != 10054)
                    {
                        this.IConnectionState |= ConnectionStateFlags.ERROR;

                        throw err;
                    }
                }

                // Reached after a successful send or a reset connection; both end the retry loop.
                break;
            }
        }

        /// <summary>
        /// External Data processing
        /// </summary>
        /// <param name="data">Receive buffer</param>
        /// <param name="bytesRecv">Length of receive buffer</param>
        private void ProcessReceivedData(byte[] data, int bytesRecv)
        {
            int iData = 0;
            this.pendingBytes = 0;
            this.ReadData(data, bytesRecv, ref iData);
            Buffer.BlockCopy(data, bytesRecv - this.pendingBytes, data, 0, this.pendingBytes);
        }

        /// <summary>
        /// Internal method to read Data
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="bytesRecv">length of data</param>
        /// <param name="iData">iterator</param>
        /// <returns>Returns false if there was nothing to read</returns>
        private bool ReadData(byte[] data, int bytesRecv, ref int iData)
        {
            if (bytesRecv <= iData)
            {
                return false;
            }

            while (bytesRecv > iData)
            {
                if (!this.ReadCANMessage(data, bytesRecv, ref iData))
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a CAN message
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="bytesRecv">length of data</param>
        /// <param name="iData">iterator</param>
        /// <returns>Returns false on error</returns>
        private bool ReadCANMessage(byte[] data, int bytesRecv, ref int iData)
        {
            // Returning false stops parsing of the rest of the buffer. A frame is 20 bytes; one
            // split across two receives is kept as pending bytes and completed by the next receive.
            if (bytesRecv < (iData + 20))
            {
                this.pendingBytes = bytesRecv - iData;
                return false;
            }

            CANData canData = new CANData();

            // reserved data
            iData++;
            iData++;

            // length
            canData.DataLength = data[iData++];

            // startbyte
            iData++;

            // The index has already moved past the 4 header bytes when a bad length is rejected,
            // but the caller stops on false, so the offset is not reused.
            if (data[iData - 2] > 8)
            {
                return false;
            }

            // ident
            canData.Ident = BitConverter.ToUInt32(data, iData);
            iData += 4;

            // Idents above 0xFFF are treated as a corrupt frame and end parsing of this buffer.
            if (canData.Ident > 0xFFF)
            {
                return false;
            }

            // for remote frames, no data was received but still on index 0..7 you can
            // expect to see data. Therefore fill up the remaining buffer space with 0!
            // Remote Frames have a datalength >0
            if (bytesRecv < (iData + canData.DataLength))
            {
                return false;
            }

            for (int i = 0; i < canData.DataLength; i++)
            {
                canData.Data[i] = data[iData++];
            }

            // Each frame always carries 8 data slots on the wire, so unused bytes are skipped;
            // with DataLength 3, the index advances 3 for data and 5 for padding.
            iData += 8 - canData.DataLength;

            // relative time
            if (bytesRecv < (iData + 4))
            {
                return false;
            }

            canData.CANTime = BitConverter.ToUInt32(data, iData);
            iData += 4;

            // adjust, as Target returns 10µs units 
            canData.CANTime *= 100;

            // get host time stamp
            long hostTime = 0;
            this.timimngHelper.GetCurrentHostTimeStamp(ref hostTime);
            canData.HostTime = hostTime;

            canData.ReadReturnValue = (int)ErrorCodes.SmartFrame_NoError;

            lock (this.readCANDataBufferLock)
            {
                this.readCANDataBuffer.Add(canData);
            }

            return true;
        }

        /// <summary>
        /// Close Connections
        /// </summary>
        /// <param name="closeUDPReceiver">close UDP receiver</param>
        public void Close(bool closeUDPReceiver)
        {
            this.StopIOThread();
            lock (this.socketLock)
            {
                if (this.socket != null)
                {
                    // The worker is only asked to cancel, not awaited, so it may still be in a
                    // loop iteration; socket access is serialised by socketLock during shutdown.
                    // A connection that was reset or lost cannot be shut down; it is closed anyway.
                    try
                    {
                        this.socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException)
                    {
                    }

                    this.socket.Close();
                    this.socket = null;
                    this.IConnectionState &= ~(ConnectionStateFlags.OPEN);
                    this.IConnectionState &= ~(ConnectionStateFlags.INITIALIZED);
                }
            }
        }

        /// <summary>
        /// Start with monitoring only
        /// </summary>
        public void StartMonitoring()
        {
            // Despite the name, setting this switches the worker from the 250 ms liveness poll to
            // full frame receiving and decoding.
            this.monitoringOn = true;
            if (!this.ioWorker.IsBusy)
            {
                HelperMethods.Instance.CheckForInvokationAndRunBGW(this.ioWorker);
            }
        }

        /// <summary>
        /// Stops the monitoring.
        /// </summary>
        public void StopMonitoring()
        {
            this.monitoringOn = false;
        }

        /// <summary>
        /// Stop IO thread
        /// </summary>
        public void StopIOThread()
        {
            if (this.ioWorker.IsBusy)
            {
                this.ioWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Only the queue and timing helper are released here; the socket and worker are
            // handled by Close and StopIOThread.
            if (this.readCANDataBuffer != null)
            {
                this.readCANDataBuffer.Clear();
            }

            this.readCANDataBuffer = null;

            if (this.timimngHelper != null)
            {
                this.timimngHelper.Dispose();
            }

            this.timimngHelper = null;
        }
        #endregion
    }
}
