using System;
using System.Linq;
using System.Collections.Generic;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.App.Module.IO;
using System.IO.Ports;
using System.Threading;
using SmartFrame.App.IO;

namespace SmartFrame.Modules.HW.CANRS232
{
    /// <summary>
    /// Serial-port CAN adapter. Every port read and write runs under lockAPI, and connection state
    /// is reported through ConnectionStates[0] as combinable flags.
    /// </summary>
    class CANRS232API : HW.Helper.RS232.RS232Instrument, SmartFrame.App.Forms.Connection.IRS485Connection, IDisposable
    {
        #region attributes

        #region attributes of interface SmartFrame.App.Forms.Connection.IRS485Connection

        /// <summary>
        /// This starts equal to the constructor's initial state, so no change event fires until the
        /// state really changes.
        /// </summary>
        private SmartFrame.App.Forms.Connection.ConnectionState lastConnectionState = SmartFrame.App.Forms.Connection.ConnectionState.NONE;

        /// <summary>
        /// List containing current RS232 connection state(s).
        /// </summary>
        public List<SmartFrame.App.Forms.Connection.ConnectionState> ConnectionStates { get; private set; }

        /// <summary>
        /// Name of the corresponding RS232 connection.
        /// </summary>
        public string ConnectionName { get; private set; }

        public int NumberOfChannels { get; private set; }

        public int ChannelIndex { get; set; }

        #endregion

        #region other attributes of class CANRS232API
        /// <summary>
        /// Interface pointer
        /// </summary>
        private IntPtr pInterface = IntPtr.Zero;
        private RealTimeIO timingHelper = new RealTimeIO();

        /// <summary>
        /// Sync object
        /// </summary>
        private object lockAPI = new object();

        /// <summary>
        /// Last error string
        /// </summary>
	    private string lastErrorString = "";
        /// <summary>
        /// length of message that is sent
        /// </summary>
        private int sendMessageLength = 28;

        /// <summary>
        /// Int32.MinValue marks that no SmartCore message has been seen yet.
        /// </summary>
        int LastSmartcoreMessageTick { get; set; } = Int32.MinValue;

        private int lastReadTickCount = Int32.MinValue;
        #endregion
        #endregion
        #region constructor
        /// <summary>
        /// standard constructor
        /// </summary>
        public CANRS232API()
            : base(false)
        {
            pInterface = IntPtr.Zero;
            ConnectionName = "RS485";
            NumberOfChannels = 1;

            // create new list that will be filled
            ConnectionStates = new List<SmartFrame.App.Forms.Connection.ConnectionState>();
            ConnectionStates.Add(SmartFrame.App.Forms.Connection.ConnectionState.NONE);
        }

        #endregion

        #region Property GetLastErrorString

        /// <summary>
        /// Property GetLastErrorString
        /// </summary>
        public string LastErrorString
        {
            // Each read copies the base class ErrorString first, so the value is always current.
            get
            {               
                GetLastErrorString();
                return lastErrorString;
            }
        }
        #endregion
        #region internal methods of class CANRS232API
        /// <summary>
        /// Open CAN interface
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="baudRate"></param>
        /// <param name="rtsEnable">enable RTS</param>
        /// <returns></returns>
        internal bool OpenCANInterface(string comPort, int baudRate, bool rtsEnable)
        {
            List<string> lstPortNames = new List<string>();
            lstPortNames.AddRange(SerialPort.GetPortNames());

            // The port name is checked against the names present on the system before any settings
            // change, so a missing port leaves the current settings untouched.
            if (!lstPortNames.Contains(comPort))
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleError(Properties.Resources.string_COMPortNA, SmartFrame.App.Manager.SwitchLevel.Warning);
                // set state of Connection automatically evaluated in attribute ConnectionState
                ConnectionStates[0] = SmartFrame.App.Forms.Connection.ConnectionState.ERROR;

                return false;
            }

            lock (lockAPI)
            {
                // Settings were valid. Now attempt to open the connection.
                
                // set comport, baudrate and rts usage and open connection
                this.SerialPortSettings.PortName = comPort;
                this.SerialPortSettings.BaudRate = baudRate;
                this.SerialPortSettings.RtsEnable = rtsEnable;
                // Read and write timeouts are fixed here, whatever the caller passes.
                this.SerialPortSettings.ReadTimeOutValue = 100;
                this.SerialPortSettings.WriteTimeOutValue = 200;

                try
                {
                    this.OpenPort();

                    // set connected in state with online signal
                    ConnectionStates[0] = SmartFrame.App.Forms.Connection.ConnectionState.OPEN | SmartFrame.App.Forms.Connection.ConnectionState.EXPECT_DATA;
                    // This restarts the read-timeout reference when the port opens, so the ReceiveTimeout
                    // flag is measured from this tick value.
                    lastReadTickCount = 0;

                    notifyConnectionStateChange(null);
                }
                catch (Exception)
                {
                    // On a failed open the state is replaced with ERROR alone, so OPEN and
                    // EXPECT_DATA are cleared.
                    ConnectionStates[0] = SmartFrame.App.Forms.Connection.ConnectionState.ERROR;
                    notifyConnectionStateChange(null);
                    return false;
                }

            }

            return true;
        }

        #region Close
        /// <summary>
        /// Close the interface
        /// </summary>
        internal bool Close()
        {
            lock (lockAPI)
            {
                // The state is replaced, not masked, so ERROR, ReceiveTimeout and SMARTCORE_DATA_RECEIVED are all
                // cleared on close.
                this.ClosePort();
              
                // set Connection as changed. This is done automatically in the attribute ConnectionState 
                ConnectionStates[0] = SmartFrame.App.Forms.Connection.ConnectionState.NONE;

                notifyConnectionStateChange(null);
            }
            return true;
        }
        #endregion

        byte[] sendMessageBuffer;

        private byte[] sendMessageBlockBuffer;

        internal CANRS232Errors SendMessage(CANData candata, bool boSendMessageBlock, int blockLength, bool repeaterMode)
        {
            CANRS232Errors returnValue = CANRS232Errors.NoError;

            int byteLength = 0;
            // The eight 0xFF sync bytes are written only when the buffer is first created. The
            // four start bytes are written on every call, and the payload starts at index 12.
            if (sendMessageBuffer == null || sendMessageBuffer.Length < sendMessageLength)
            {
                sendMessageBuffer = new byte[sendMessageLength];

                // send 4 high bytes
                sendMessageBuffer[byteLength++] = 0xFF;
                sendMessageBuffer[byteLength++] = 0xFF;
                sendMessageBuffer[byteLength++] = 0xFF;
                sendMessageBuffer[byteLength++] = 0xFF;

                // send 4 more high bytes for sync
                sendMessageBuffer[byteLength++] = 0xFF;
                sendMessageBuffer[byteLength++] = 0xFF;
                sendMessageBuffer[byteLength++] = 0xFF;
                sendMessageBuffer[byteLength++] = 0xFF;
            }
            else
            {
                byteLength = 8;
            }

            // start of message
            if (repeaterMode)
            {
                // start of repeated message
                sendMessageBuffer[byteLength++] = 0xCA;
                sendMessageBuffer[byteLength++] = 0xCB;
                sendMessageBuffer[byteLength++] = 0xCC;
                sendMessageBuffer[byteLength++] = 0xCD;
            }
            else
            {
                sendMessageBuffer[byteLength++] = 0xAA;
                sendMessageBuffer[byteLength++] = 0xAB;
                sendMessageBuffer[byteLength++] = 0xAC;
                sendMessageBuffer[byteLength++] = 0xAD;
            }

            // ident
            sendMessageBuffer[byteLength++] = (byte)((candata.Ident >> 8) & 0xFF);
            sendMessageBuffer[byteLength++] = (byte)((candata.Ident) & 0xFF);
            
            // length
            sendMessageBuffer[byteLength++] = (byte)(candata.DataLength & 0xFF);

            // data
            for (int i = candata.DataLength - 1; i >= 0; --i)
            {
                sendMessageBuffer[byteLength++] = candata.Data[i];
            }
            // crc
            sendMessageBuffer[byteLength] = sendMessageBuffer[4];
            for (int i = 5; i < byteLength; ++i)
            {
                sendMessageBuffer[byteLength] = (byte)(sendMessageBuffer[byteLength] ^ sendMessageBuffer[i]);
            }

            byteLength++;

            // end of message
            if (repeaterMode)
            {
                // end of repeated message
                sendMessageBuffer[byteLength++] = 0xEA;
                sendMessageBuffer[byteLength++] = 0xEB;
                sendMessageBuffer[byteLength++] = 0xEC;
                sendMessageBuffer[byteLength++] = 0xED;
            }
            else
            {
                sendMessageBuffer[byteLength++] = 0xDA;
                sendMessageBuffer[byteLength++] = 0xDB;
                sendMessageBuffer[byteLength++] = 0xDC;
                sendMessageBuffer[byteLength++] = 0xDD;
            }

            // if CANData shall be send as a sequence of messages
            if (boSendMessageBlock && !repeaterMode)
            {
                int timerMessageLength = 7;
                // The repeat count and the copy stride are based on this length. Each copy takes
                // messageLength bytes from the start of sendMessageBuffer.
                int messageLength = timerMessageLength + candata.DataLength + 1 + 4 + 8;

                // min. length of one message = 7 + 1 + 4 + 8 = 20
                // length of one sent message = 7 + candata.DataLength + 1 + 4 + 8
                // min. time for sending one CAN message

                // 1000 ms per second
                // 10 bits per serial data (8, 1 Start, 1 Stop)              
                int NoOfSentMessages = (((settings.BaudRate * blockLength / 1000) / 10) + messageLength - 1) / messageLength;

                // The block buffer only ever grows and is reused, so it can be longer than the
                // current block.
                if (sendMessageBlockBuffer == null || sendMessageBlockBuffer.Length < (NoOfSentMessages * messageLength))
                {
                    sendMessageBlockBuffer = new byte[NoOfSentMessages * messageLength];
                }

                // write message to sendMessageBlockBuffer
                for (int i = 0; i < NoOfSentMessages; ++i)
                {
                    Buffer.BlockCopy(sendMessageBuffer, 0, sendMessageBlockBuffer, i * messageLength, messageLength);
                }

                lock (lockAPI)
                {
                    // Only the bytes of the current block are written, never the whole buffer,
                    // because stale bytes from an earlier, longer block may remain at the end.
                    if (this.WriteBytes(sendMessageBlockBuffer, (NoOfSentMessages * messageLength)) == false)
                    {
                        returnValue = CANRS232Errors.WriteDataFailed;
                    }
                }

            }
            else
            {
                lock (lockAPI)
                {
                    if (this.WriteBytes(sendMessageBuffer, byteLength) == false)
                    {
                        returnValue = CANRS232Errors.WriteDataFailed;
                    }
                }
            }

            // A successful write clears an ERROR flag left by an earlier failure. Other flags are
            // not touched.
            if (returnValue == CANRS232Errors.NoError)
                ConnectionStates[0] &= ~SmartFrame.App.Forms.Connection.ConnectionState.ERROR;
            else
                ConnectionStates[0] |= SmartFrame.App.Forms.Connection.ConnectionState.ERROR;

            notifyConnectionStateChange(null);

            return returnValue;
        }

        internal CANRS232Errors ReadMessageSequence(ref List<CANData> newCANDataList, ref CANRS232Errors replyState, bool writeBytesToLogFile, bool snifferMode)
        {
            lock (lockAPI)
            {
                List<byte> readBuffer = new List<byte>();
                // Sync words passed to ReadBytes. In sniffer mode the first two become the start
                // and end markers that SendMessage uses for non-repeater frames.
                UInt32 dwSync1 = 0xCACBCCCD;
                UInt32 dwSync2 = 0xEAEBECED;
                UInt32 dwSync3 = 0xBABBBCBD;
                UInt32 dwSync4 = 0xFAFBFCFD;
                if (snifferMode == true)
                {
                    dwSync1 = 0xAAABACAD;
                    dwSync2 = 0xDADBDCDD;
                }
                int readIndex = 0;
                
                long messageTimeStamp = 0;
                List<byte> replyBytes;
                List<byte> readBytes;

                if (this.ReadBytes(ref readBuffer, 2000, dwSync1, dwSync2, dwSync3, dwSync4, out replyBytes, out readBytes))
                {                    
                    lastReadTickCount = Environment.TickCount;                
                    if (readBuffer.Count > 0)
                    {
                        if (writeBytesToLogFile)
                        {
                            string logBytes = " " + Properties.Resources.string_Data + ": ";
                            foreach (byte tmpByte in readBuffer)
                            {
                                logBytes += tmpByte.ToString("X") + " ";
                            }
                            LogFileManager.Instance.WriteToLogFile(logBytes, SwitchLevel.Verbose, true);
                        }

                        // check CRC
                        byte crc = readBuffer[readBuffer.Count - 1];
                        readBuffer.RemoveAt(readBuffer.Count - 1);
                        // CRC is value of byte at the beginning of message
                        byte checkCRC = readBuffer[0];
                        // check CRC for all bytes until the CRC itself
                        for (int i = 1; i < readBuffer.Count; ++i)
                        {
                            checkCRC = (byte)(checkCRC ^ readBuffer[i]);
                        }
                        if (checkCRC != crc)
                        {
                            string errorText = String.Format(HW.CANRS232.Properties.Resources.error_WrongCheckSum,
                                readBytes.Count, readBuffer.Count, replyBytes.Count,
                                crc,
                                checkCRC);

                            LogFileManager.Instance.WriteToLogFile(errorText, SwitchLevel.Verbose, true);

                            ConnectionStates[0] |= SmartFrame.App.Forms.Connection.ConnectionState.ERROR;
                            notifyConnectionStateChange(null);
                            return CANRS232Errors.WrongChecksumRead;
                        }

                        // Each record needs at least ident (2 bytes), length (1 byte) and one more
                        // byte. A shorter tail ends the loop without an error.
                        while (readBuffer.Count > readIndex + 3)
                        {
                            CANData data = new CANData();
                            data.ReadReturnValue = 1;
                            data.Ident= readBuffer[readIndex++];
                            data.Ident <<= 8;
                            data.Ident += readBuffer[readIndex++];
                            data.DataLength = readBuffer[readIndex++];
                            // More than 8 data bytes cannot be a valid CAN frame, so the whole
                            // read is rejected. It is reported as WrongChecksumRead, and records
                            // already added to newCANDataList stay in the list.
                            if(data.DataLength > 8)
                            {
                                ConnectionStates[0] |= SmartFrame.App.Forms.Connection.ConnectionState.ERROR;
                                notifyConnectionStateChange(null);
                                return CANRS232Errors.WrongChecksumRead;
                            }

                            // Host time and CAN time both come from the same host timestamp, taken
                            // as each record is parsed.
                            timingHelper.GetCurrentHostTimeStamp(ref messageTimeStamp);
                            data.HostTime = messageTimeStamp;
                            data.CANTime = (UInt64)messageTimeStamp;

                            if (readBuffer.Count < (readIndex + data.DataLength))
                            {
                                // When ReadBytes returned at least 5 raw bytes, a truncated last
                                // record is dropped and the earlier records are kept. Otherwise
                                // the read counts as IncompleteMessage.
                                if (readBytes.Count >= 5)
                                    break;

                                ConnectionStates[0] |= SmartFrame.App.Forms.Connection.ConnectionState.ERROR;
                                notifyConnectionStateChange(null);
                                return CANRS232Errors.IncompleteMessage;
                            }
        
                            for (int i = data.DataLength - 1; i >= 0; --i)
                                {
                                    data.Data[i] = readBuffer[readIndex++];
                                }
                            newCANDataList.Add(data);
                            // Any SmartCore ident refreshes the tick and sets SMARTCORE_DATA_RECEIVED.
                            if(CommunicationUtils.IsSmartcoreMessage(data.Ident))
                            {
                                LastSmartcoreMessageTick = Environment.TickCount;
                                ConnectionStates[0] |= SmartFrame.App.Forms.Connection.ConnectionState.SMARTCORE_DATA_RECEIVED;
                                notifyConnectionStateChange(null);
                            }

                            // This is checked after every record, so SMARTCORE_DATA_RECEIVED drops once no
                            // SmartCore ident has arrived within SMARTCORE_MESSAGE_TIMEOUT. It is
                            // only evaluated while reads succeed and contain data.
                            if (ThreadUtils.TimeoutOccured(LastSmartcoreMessageTick, CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
                            {
                                ConnectionStates[0] &= ~SmartFrame.App.Forms.Connection.ConnectionState.SMARTCORE_DATA_RECEIVED;
                                notifyConnectionStateChange(null);
                            }
                        }

                    }


                    if (replyBytes.Count > 0)
                    {
                        if (writeBytesToLogFile)
                        {
                            string logBytes = " " + Properties.Resources.string_Reply + ": ";
                            foreach (byte tmpByte in replyBytes)
                            {
                                logBytes += tmpByte.ToString("X") + " ";
                            }

                            LogFileManager.Instance.WriteToLogFile(logBytes, SwitchLevel.Verbose, true);
                        }

                        // A reply is evaluated whenever reply bytes arrive, whether or not a data
                        // frame came with it.
                        CheckForCommandReply(replyBytes, ref replyState);
                    }

                    // Any successful read clears both ERROR and ReceiveTimeout, including an ERROR set by
                    // an earlier send.
                    ConnectionStates[0] &= ~SmartFrame.App.Forms.Connection.ConnectionState.ERROR;
                    ConnectionStates[0] &= ~SmartFrame.App.Forms.Connection.ConnectionState.ReceiveTimeout;
                    notifyConnectionStateChange(null);

                    return CANRS232Errors.NoError;
                }

                // ReceiveTimeout is set only after 5000 ms without a successful read. A single failed
                // read only returns NoValidDataRead.
                if(ThreadUtils.TimeoutOccured(lastReadTickCount,5000 ))
                {
                    ConnectionStates[0] |= SmartFrame.App.Forms.Connection.ConnectionState.ReceiveTimeout;
                    notifyConnectionStateChange(null);
                }

                return CANRS232Errors.NoValidDataRead;
            }
        }

        internal void CheckForCommandReply(List<byte> replyBytes, ref CANRS232Errors replyState)
        {
            replyState = CANRS232Errors.NoReplyFound;

            // A reply needs at least 5 bytes and must start with 0x03 0xF0. The status code is at
            // index 3. Any other code leaves replyState as NoReplyFound.
            if (replyBytes.Count < 5)
            return;

        if ((replyBytes[0] != 0x03) || (replyBytes[1] != 0xF0))
            return;

            if (replyBytes[3] == 0x00)
            {
                replyState = CANRS232Errors.ReplyOK;
            }
            else if (replyBytes[3] == 0x01)
            {
                replyState = CANRS232Errors.ReplyWrongCRC;
            }
            else if (replyBytes[3] == 0x02)
            {
                replyState = CANRS232Errors.ReplyWrongID;
            }
            else if (replyBytes[3] == 0x03)
            {
                replyState = CANRS232Errors.ReplyWrongNumberOfData;
            }
        }


		/// <summary>
		/// Get last error string from library
		/// </summary>
		public void GetLastErrorString()
		{
            lastErrorString = this.ErrorString;
		}
        #endregion

        #region methods of interface SmartFrame.App.Forms.Connection.IRS485Connection

        /// <summary>
        /// Attribute that is true if connection is suspended.
        /// </summary>
        public bool IsConnectionSuspended { get; internal set; }


        /// <summary>
        /// Suspends the connection
        /// </summary>
        public void SuspendConnection()
        {
            IsConnectionSuspended = true;
        }


        /// <summary>
        /// Resumes the connection
        /// </summary>
        public void ResumeConnection()
        {
            IsConnectionSuspended = false;
        }

        /// <summary>
        /// Closes, sets up and reopens the connection
        /// </summary>
        /// <param name="settings">connection settings to be used</param>
        public void RestartConnection(SmartFrame.App.Forms.Connection.ConnectionSettings settings)
        {
        }


        /// <summary>
        /// Updates changed connection settings
        /// </summary>
        /// <param name="settinmgs">the new connection settings</param>
        public void UpdateConnection(SmartFrame.App.Forms.Connection.ConnectionSettings settinmgs)
        {
        }


        /// <summary>
        /// Get the current connection settings
        /// </summary>
        /// <returns>the current RS485 connection settings</returns>
        public App.Forms.Connection.ConnectionSettings GetConnectionSettings()
        {
            return new App.Forms.Connection.RS485ConnectionSettings(0, (App.Forms.Connection.RS485ConnectionSettings.RS485Baudrates)settings.BaudRate, settings.PortName,settings.RtsEnable);
        }


        /// <summary>
        /// Event that is fired when the connection state changes
        /// </summary>
        public event EventHandler ConnectionStatesChanged;

        /// <summary>
        /// Notifies the connection screen that the connection is changed
        /// </summary>
        /// <param name="e">The event args</param>
        protected void notifyConnectionStateChange(EventArgs e)
        {
            // Only ConnectionStates[0] is compared, and the event fires only when its value
            // differs from the last one sent. Repeated calls with an unchanged state are therefore
            // cheap.
            if (ConnectionStates == null) return;
            if (ConnectionStates.Count == 0) return;
            if (lastConnectionState.Equals(ConnectionStates[0])) return;

            lastConnectionState = ConnectionStates[0];

            if (ConnectionStatesChanged != null)
            {
                // The event is raised on whichever thread changed the state, often while lockAPI
                // is held.
                ConnectionStatesChanged(this, e);
            }
        }

        #endregion


        #region Implementation of IDisposable
        /// <summary>
        /// Called by the main application when disposing.
        /// </summary>
        public void Dispose()
        {
            // Only the timing helper is released here. The serial port is closed only through
            // Close.
            if (timingHelper != null)
                timingHelper.Dispose();

            timingHelper = null;
        }

        #endregion
    }
}
