/*
 * Links one serial port to the application's connection framework, with a status display and
 * status data for the ports. The constructor builds a protocol adapter manager, Open configures
 * and opens the port and starts a receive thread, and StartMonitoring lets that thread read. Bytes
 * it reads go to the adapter, which calls CANDataReceived with decoded items; these are tagged
 * with the channel, passed to InsertData and used to find the device serial. Outgoing items go
 * from HandleNewData to the adapter, which writes bytes back through sendDataViaInterface. A
 * two-slot semaphore lets one read and one write overlap, while Open and Close take both slots to
 * shut out port I/O, and PortStatus holds the state flags that raise ConnectionStatesChanged.
 */
namespace SmartFrame.Modules.HW.RS485
{
    using SmartFrame.App.Forms.Connection;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Settings.Module.HW;
    using SmartFrame.Basic;
    using SmartFrame.Modules.HW.RS485.Properties;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using static SmartFrame.App.Forms.Connection.RS485ConnectionSettings;
    using SmartFrame.App.Module.IO;

    /// <summary>
    /// Each instance handles one COM port and reports a single channel whose number comes from
    /// settings, device mapping or the detected serial.
    /// </summary>
    public class RS485SerialPort : IRS485SerialPortConenction, IConnection, IDisposable
    {
        public string COMPort
        {
            get
            {
                return this.PortStatus.COMPort;
            }
        }

        public uint DeviceSerial
        {
            get
            {
                return this.PortStatus.DeviceSerial;
            }
        }

        public RS485Settings Settings { get; set; }

        public string LastErrorMessage { get; private set; }

        /// <summary>
        /// Changes to State or DeviceSerial here raise ConnectionStatesChanged through
        /// PortStatus_PropertyChanged; other properties such as ChannelIndex do not.
        /// </summary>
        public RS485SerialPortStatusData PortStatus { get; private set; } = new RS485SerialPortStatusData();

        private SerialPort serialPort = new SerialPort();

        /// <summary>
        /// Two slots: the receive loop and sendDataViaInterface each take one, so reading and
        /// writing can overlap, while Open and Close take both and so wait until no read or write
        /// is in progress and block new ones.
        /// </summary>
        private SemaphoreSlim serialLock = new SemaphoreSlim(2, 2);
        /// <summary>
        /// Environment.TickCount of the last Smartcore message; CANDataReceived compares it against
        /// SMARTCORE_MESSAGE_TIMEOUT to clear SMARTCORE_DATA_RECEIVED.
        /// </summary>
        private int LastSmartcoreMessageTick { get; set; } = int.MinValue;

        /// <summary>
        /// Added to the channel index in the constructor when settings.configurator is set; with
        /// offset 10 and device index 0 the channel is 11, or 611 with a configurator.
        /// </summary>
        private const int newSerialPortOffset = 600;

        /// <summary>
        /// Waits for the slots one at a time, so each Wait blocks until a slot is free.
        /// </summary>
        private void GetLock(int count)
        {
            for (int i = 0; i < count; i++)
            {
                serialLock.Wait();
            }
        }

        /// <summary>
        /// Returns all slots in one call; the count must match what was taken, because releasing
        /// past the maximum of 2 throws SemaphoreFullException.
        /// </summary>
        private void ReleaseLock(int count)
        {
            serialLock.Release(count);
        }

        /// <summary>
        /// Handlers are attached before COMPort and the channel are set. The adapter is created
        /// last, and AdapterManager then stays non-null until Dispose.
        /// </summary>
        public RS485SerialPort(RS485Settings settings, string comPort, int deviceIndex)
        {
            Settings = settings;
            Settings.PropertyChanged += settings_PropertyChanged;
            PortStatus.PropertyChanged += PortStatus_PropertyChanged;

            PortStatus.COMPort = comPort;
            PortStatus.DeviceIndex = deviceIndex;
            // Channel numbers start at offset plus 1: offset 20 and device index 2 give channel
            // 23, or 623 when a configurator is present.
            PortStatus.ChannelIndex = this.Settings.ChannelNrOffset + deviceIndex + 1 + ((settings.configurator != null) ? newSerialPortOffset : 0);

            initProtocolAdapter();
        }

        /// <summary>
        /// Must run before any receiving or sending; a port name not listed by the system only sets
        /// ERROR and returns without locking or touching the port.
        /// </summary>
        public void Open()
        {
            if (!SerialPort.GetPortNames().Contains(this.PortStatus.COMPort))
            {
                this.PortStatus.State |= ConnectionState.ERROR;
                return;
            }

            bool hasLock = false;
            try
            {
                // Stored for display before locking; the same value is applied to the port below.
                PortStatus.Baudrate = Settings.getBaudfromPort(this.PortStatus.COMPort);

                GetLock(2);
                hasLock = true;

                // Returning here still releases both slots in finally and skips the code after it,
                // so no second receive thread is started for an open port.
                if (serialPort.IsOpen)
                {
                    return;
                }
                serialPort.PortName = this.PortStatus.COMPort;
                serialPort.BaudRate = (int)this.Settings.getBaudfromPort(this.PortStatus.COMPort);
                serialPort.RtsEnable = true; //EasyVISION MPU only allows connection if this is set (it is unclear why this is needed)
                serialPort.ReadTimeout = this.Settings.ReadTimeout;
                serialPort.WriteTimeout = this.Settings.WriteTimeout;
                // 65536 bytes; the receive loop sizes its local buffer from this value.
                serialPort.ReadBufferSize = ushort.MaxValue + 1;

                // OPEN and ReceiveTimeout are set before the port opens; ReceiveTimeout stays
                // until CANDataReceived sees data once a device serial is known.
                this.PortStatus.State |= ConnectionState.OPEN;
                this.PortStatus.State |= ConnectionState.ReceiveTimeout;
                serialPort.Open();

                // Both slots are given back before ConnectionManager is called, so registration
                // does not run under the port lock.
                ReleaseLock(2);
                hasLock = false;
                ConnectionManager.RegisterConnection(this);

                this.PortStatus.State |= ConnectionState.INITIALIZED;
                this.PortStatus.State &= ~ConnectionState.ERROR;
            }
            catch (Exception ex)
            {
                this.setErrorCommunicationState(ex);
                // This keeps only the ERROR bit and clears every other state flag.
                this.PortStatus.State &= ConnectionState.ERROR;
                // Returning here leaves the receive thread unstarted, so a failed Open produces no
                // reading.
                return;
            }
            finally
            {
                if (hasLock)
                {
                    ReleaseLock(2);
                    hasLock = false;
                }
            }

            // Reached only after a successful open; clearing the flag is needed because an earlier
            // Close or DisposeThread set it, which would end the new loop at once.
            this.cancelReceive = false;
            AdapterManager?.HandleDuplexMode(RS485ConnectionSettings.RS485DuplexModes.HALF_DUPLEX);
            // A new foreground thread is created on each successful Open; it runs
            // receiveDataViaInterface until cancelReceive is set.
            this.receiveThread = new System.Threading.Thread(this.receiveDataViaInterface);
            this.receiveThread.Name = "HW_RS485 RX via Interface";
            this.receiveThread.Start();
        }

        /// <summary>
        /// Clears OPEN and INITIALIZED and sets ERROR; other flags stay. Logs and records the
        /// message only when an exception is given.
        /// </summary>
        private void setErrorCommunicationState(Exception ex = null)
        {
            //update state information
            this.PortStatus.State &= ~ConnectionState.OPEN;
            this.PortStatus.State &= ~ConnectionState.INITIALIZED;
            this.PortStatus.State |= ConnectionState.ERROR;

            //log exception
            if (ex != null)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Verbose);
                this.LastErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Deregisters first, then takes both slots so no read or write overlaps the discard and
        /// close of the port.
        /// </summary>
        public void Close()
        {
            try
            {
                ConnectionManager.DeregisterConnection(this);

                GetLock(2);

                if (serialPort.IsOpen)
                {
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();
                    serialPort.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Verbose);
                this.LastErrorMessage = ex.Message;
            }
            finally
            {
                ReleaseLock(2);
            }

            // The whole state is replaced, dropping ERROR, INITIALIZED and all other flags; only
            // SUSPENDED survives, and only if the connection is suspended.
            this.PortStatus.State = (this.IsConnectionSuspended) ? ConnectionState.SUSPENDED : ConnectionState.NONE;

            // The receive loop checks this only between iterations. The handle wakes it if it is
            // blocked waiting for monitoring, and it is awaited, so that the next Open starts the
            // only receive thread.
            this.cancelReceive = true;
            isMonitoringhandle?.Set();
            this.DisposeThread();

            // The adapter stops only after the receive thread has ended or been aborted, so no new
            // bytes reach it afterwards.
            AdapterManager?.stopOperating();
        }

        /// <summary>
        /// The flag is set before the signal so the woken loop sees it on its check. The
        /// AutoResetEvent stays signaled until the next WaitOne takes it, even if the loop is not
        /// waiting.
        /// </summary>
        public void StartMonitoring()
        {
            isMonitoring = true;
            isMonitoringhandle.Set();
        }

        /// <summary>
        /// Sends no signal; the loop sees the flag on its next pass, reads nothing and then blocks
        /// at its wait.
        /// </summary>
        public void StopMonitoring()
        {
            isMonitoring = false;
        }

        /// <summary>
        /// Copies the adapter's send and receive counters and buffer figures into PortStatus so
        /// status bindings can show them.
        /// </summary>
        public void UpdateHWStatus()
        {
            this.PortStatus.RXErrorMessages = this.AdapterManager.RXErrorMessages;
            this.PortStatus.RXValidMessages = this.AdapterManager.RXValidMessages;
            this.PortStatus.TXErrorMessages = this.AdapterManager.TXErrorMessages;
            this.PortStatus.TXValidMessages = this.AdapterManager.TXValidMessages;
            this.PortStatus.TXBufferSize = this.AdapterManager.TXBufferSize;
            this.PortStatus.TXBufferCount = this.AdapterManager.TXBufferCount;
        }

        /// <summary>
        /// Passes changed settings on to the adapter. A channel offset change recomputes the
        /// channel, and a "State" change only raises ConnectionStatesChanged.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (EventHelper.IsProperty(e, nameof(this.Settings.ChannelNrOffset)))
            {
                UpdateBusNr();
            }
            else if (EventHelper.IsProperty(e, nameof(this.Settings.DuplexMode)))
            {
                this.AdapterManager.DuplexMode = this.Settings.DuplexMode;
            }
            else if (EventHelper.IsProperty(e, nameof(this.Settings.Baudrate)))
            {
                this.AdapterManager.Baudrate = this.Settings.Baudrate;
            }
            else if (EventHelper.IsProperty(e, nameof(this.Settings.BlockLength)))
            {
                this.AdapterManager.BlockLength = this.Settings.BlockLength;
            }
            else if (EventHelper.IsProperty(e, "State"))
            {
                this.ConnectionStatesChanged?.Invoke(this, null);
            }
        }

        private void PortStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (EventHelper.IsProperty(e, nameof(this.PortStatus.State), nameof(this.PortStatus.DeviceSerial)))
            {
                this.ConnectionStatesChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Recomputes the channel as offset plus index plus 1, for example 20 + 2 + 1 = 23,
        /// replacing any channel taken from device mapping or the serial, then informs
        /// ConnectionManager.
        /// </summary>
        private void UpdateBusNr()
        {
            this.PortStatus.ChannelIndex = this.Settings.ChannelNrOffset + this.PortStatus.DeviceIndex + 1;
            ConnectionManager.Instance.updateConnectionChannels(this);
        }

        #region IDisposable Support

        /// <summary>
        /// disposedValue makes repeat calls do nothing. The managed branch stops the receive thread
        /// before disposing the adapter it feeds, and the event handlers are removed in either
        /// branch.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose local resources
                    this.DisposeThread();
                    AdapterManager?.Dispose();
                    // The handle is signaled before it is disposed, so no waiter is left blocked
                    // on a disposed handle.
                    isMonitoringhandle?.Set();
                    isMonitoringhandle?.Dispose();
                    serialLock?.Dispose();
                }

                // Dispose foreign resources
                if (Settings != null)
                {
                    Settings.PropertyChanged -= this.settings_PropertyChanged;
                }
                PortStatus.PropertyChanged -= PortStatus_PropertyChanged;
                this.AdapterManager = null;
                isMonitoringhandle = null;
                serialLock = null;

                disposedValue = true;
            }
        }

        /// <summary>
        /// Polls up to 100 times with 10 ms sleeps, about one second, pumping window messages
        /// between polls, then aborts a thread still running. An early return leaves the field set.
        /// The lock keeps calls from Close and Dispose from running together.
        /// </summary>
        private void DisposeThread()
        {
            this.cancelReceive = true;
            lock (this)
            {
                if (this.receiveThread != null)
                {
                    for (int i = 0; i < 100; i++)
                    {
                        if (!this.receiveThread.IsAlive) return;
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    if (this.receiveThread.IsAlive) this.receiveThread.Abort();
                    this.receiveThread = null;
                }
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion


        /// <summary>
        /// Holds one element: the combined flag value, not one entry per flag.
        /// </summary>
        public List<ConnectionState> ConnectionStates
        {
            get { return new List<ConnectionState> { this.PortStatus.State }; }
        }

        public string ConnectionName
        {
            get
            {
                return this.Settings.Name;
            }
            private set
            {
                this.Settings.Name = value;
            }
        }

        public int NumberOfChannels
        {
            get { return 1; }
        }

        /// <summary>
        /// Shares the value with PortStatus, so callers outside see the same channel that incoming
        /// items get.
        /// </summary>
        public int ChannelIndex
        {
            get { return this.PortStatus.ChannelIndex; }
            set { this.PortStatus.ChannelIndex = value; }
        }

        public bool IsConnectionSuspended { get; private set; }

        /// <summary>
        /// Incoming items then stop reaching InsertData and HandleNewData ignores outgoing ones;
        /// Close also keeps SUSPENDED while this flag is set.
        /// </summary>
        public void SuspendConnection()
        {
            this.IsConnectionSuspended = true;
            if ((this.PortStatus != null))
            {
                this.PortStatus.State |= ConnectionState.SUSPENDED;
            }
        }

        /// <summary>
        /// Only clears the flag; no other state changes, and the port is not reopened.
        /// </summary>
        public void ResumeConnection()
        {
            this.IsConnectionSuspended = false;
            if ((this.PortStatus != null))
            {
                this.PortStatus.State &= (~ConnectionState.SUSPENDED);
            }
        }

        public void RestartConnection(ConnectionSettings settings)
        {
            //DO Nothing
        }

        public void UpdateConnection(ConnectionSettings conSettings)
        {
            //DO NOting
        }

        public ConnectionSettings GetConnectionSettings()
        {
            return this.Settings.ConnectionSettings;
        }

        public event EventHandler ConnectionStatesChanged;

        /// <summary>
        /// Created in the constructor and set to null in Dispose.
        /// </summary>
        private RS485ProtocolAdapterManager AdapterManager { get; set; }

        /// <summary>
        /// Receives every decoded item while the connection is not suspended, with its CAN field
        /// set to this port's channel.
        /// </summary>
        public Action<SFDataItem> InsertData { get; set; }

        private bool isMonitoring = false;
        private bool cancelReceive;
        private Thread receiveThread;
        private AutoResetEvent isMonitoringhandle = new AutoResetEvent(false);
        private bool disposedValue;
        /// <summary>
        /// Timestamp of the last item that started a forced device check; items more than 1000
        /// units later start the next one.
        /// </summary>
        private long lastDataItemTimeStamp;

        #region ReceiveSend Data

        #region ReceiveSendDevice

        /// <summary>
        /// The adapter gets sendDataViaInterface as its way to write bytes and CANDataReceived as
        /// the target for decoded items. Reply checking is on and the duplex mode comes from
        /// settings.
        /// </summary>
        private void initProtocolAdapter()
        {
            this.AdapterManager = new RS485ProtocolAdapterManager(sendDataViaInterface, CANDataReceived);
            this.AdapterManager.CheckForReply = true;
            this.AdapterManager.DuplexMode = Settings.DuplexMode;
        }

        /// <summary>
        /// Runs for each decoded item from the adapter, on whatever thread drives it, which is
        /// mostly the receive loop.
        /// </summary>
        private void CANDataReceived(SFDataItem dataItem)
        {
            if (CommunicationUtils.IsSmartcoreMessage(dataItem.Ident))
            {
                this.LastSmartcoreMessageTick = Environment.TickCount;
                this.PortStatus.State |= ConnectionState.SMARTCORE_DATA_RECEIVED;
            }

            if (ThreadUtils.TimeoutOccured(this.LastSmartcoreMessageTick, CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
            {
                this.PortStatus.State &= ~ConnectionState.SMARTCORE_DATA_RECEIVED;
            }        

            // A blacklisted device serial suspends the connection, so this item and all later ones
            // are no longer forwarded.
            if (ConnectionManager.IsBlack(this.DeviceSerial, CommunicationType.Smartcore))
            {
                this.SuspendConnection();
            }

            //No proper pass info for RS485 now, all the messages pass by detault.
            if (!(this.IsConnectionSuspended))
            {
                // The channel is written only when the item is forwarded, so a suspended
                // connection leaves CAN as the adapter set it.
                dataItem.CAN = (this.PortStatus.ChannelIndex);
                dataItem.ReadReturnValue = 1;

                InsertData?.Invoke(dataItem);
            }
            if (dataItem is LogDataItem)
            {
                // With channel 5, serial 42 and text "x" this gives "CH 5 [0x0000002A]: x"; with
                // serial 0 the bracket part is left out.
                string logEntry = string.Format("CH {0}{2}: {1}", dataItem.CAN, (dataItem as LogDataItem).LogInfo, 
                    (this.PortStatus.DeviceSerial == 0) 
                    ? string.Empty 
                    : string.Format(" [0x{0:X8}]", this.PortStatus.DeviceSerial));
                SmartFrame.App.Manager.LogManager.Instance.AddLogEntry(logEntry, SwitchLevel.Verbose);
                // Log items end here and take no part in serial detection, device checks or
                // clearing ReceiveTimeout.
                return;
            }
            else
            {
                if (dataItem is PortDataItem)
                {
                    DetectSerialPortBased(dataItem);
                }
                else
                {
                    DetectSerial(dataItem);
                }
            }
            //validate detected device periodically.
            bool validateDetectedDevice = (this.lastDataItemTimeStamp + 1000L) < dataItem.TimeStamp;
            if (validateDetectedDevice)
            {
                this.lastDataItemTimeStamp = dataItem.TimeStamp;
            }
            ValidateDetectedDevice(validateDetectedDevice);
            
            // ReceiveTimeout is cleared only once a device serial is known, so the port stays in
            // timeout until detection succeeds.
            if (dataItem != null && (this.PortStatus.DeviceSerial != 0))
            {
                this.PortStatus.State &= ~ConnectionState.ReceiveTimeout;
            }
        }

        /// <summary>
        /// Runs only while no serial is known; once one is found it is kept for the life of this
        /// object, as nothing here resets it.
        /// </summary>
        private void DetectSerial(SFDataItem data)
        {
            if (data == null)
            {
                return;
            }
            if ((this.PortStatus.DeviceSerial == 0))
            {
                UInt32 serial = 0;

                // A CAN ID mapping takes priority over the callback; with neither set, serial
                // stays 0 and nothing changes.
                if (Settings.CANSpecIDMapping != null)
                {
                    //SerialID of RS485 Device is based on CANSpecID to Serial mapping and depends on specMessages like Keepalive
                    Settings.CANSpecIDMapping.TryParseSerial(data, ref serial);
                }
                else if (Settings.GetSerialCallback != null)
                {
                    serial = Settings.GetSerialCallback(data);
                }

                if (serial != 0)
                {
                    this.PortStatus.DeviceSerial = serial;
                    // A mapped channel wins; without a mapping and with UseSerialAsChannel off,
                    // the channel from settings stays.
                    DeviceMapping deviceMapping = Settings.DeviceMapping.FirstOrDefault(a => a.Serial == serial);
                    if (deviceMapping != null)
                    {
                        this.PortStatus.ChannelIndex = deviceMapping.Channel;
                    }
                    else if (Settings.UseSerialAsChannel)
                    {
                        this.PortStatus.ChannelIndex = (int)this.PortStatus.DeviceSerial;
                    }
                    ConnectionManager.UpdateConnection(this);
                }
            }
        }

        /// <summary>
        /// Same steps as DetectSerial, but the serial comes from the protocol adapter, not from the
        /// item's content.
        /// </summary>
        private void DetectSerialPortBased(SFDataItem data)
        {
            if (data == null)
            {
                return;
            }
            if ((this.PortStatus.DeviceSerial == 0))
            {
                UInt32 serial = AdapterManager.GetSerialFromProtocolAdapter();

                if (serial != 0)
                {
                    this.PortStatus.DeviceSerial = serial;
                    DeviceMapping deviceMapping = Settings.DeviceMapping.FirstOrDefault(a => a.Serial == serial);
                    if (deviceMapping != null)
                    {
                        this.PortStatus.ChannelIndex = deviceMapping.Channel;
                    }
                    else if (Settings.UseSerialAsChannel)
                    {
                        this.PortStatus.ChannelIndex = (int)this.PortStatus.DeviceSerial;
                    }
                    ConnectionManager.UpdateConnection(this);
                }
            }
        }
        
        /// <summary>
        /// Sends an alive notice when a serial is known and the device is either missing from
        /// DeviceMapping, which sends one on every item, or force is set, about once per 1000
        /// timestamp units.
        /// </summary>
        private void ValidateDetectedDevice(bool force)
        {
            uint serial = (this.PortStatus.DeviceSerial);
            if (serial != 0 && 
                (Settings.DeviceMapping.FirstOrDefault(a => a.Serial == serial) == null || force))
            {
                // INITIALIZED is added so the notice reports the port as initialized even when the
                // state lacks that flag.
                ConnectionState statusFlags = ConnectionState.INITIALIZED | this.PortStatus.State;
                ConnectionManager.Instance.NotifyAliveConnectionStatus(this,
                    new ConnectionManager.AliveConnectionStatusEventArgs(this.PortStatus.DeviceSerial, statusFlags, this.PortStatus.ChannelIndex));
            }
        }

        /// <summary>
        /// Outgoing path: only items for this port's channel on an initialized, unsuspended and not
        /// blacklisted connection are passed on. CANFD items are dropped.
        /// </summary>
        public void HandleNewData(SFDataItem dataItem)
        {
            if (((this.PortStatus.State & ConnectionState.INITIALIZED) != ConnectionState.INITIALIZED)
                || this.IsConnectionSuspended || ConnectionManager.IsBlack(this.DeviceSerial, CommunicationType.Smartcore))
            {
                return;
            }
            if (dataItem == null || dataItem is App.Module.IO.CANFDData)
            {
                return;
            }
            if (dataItem.CAN != this.PortStatus.ChannelIndex)
            {
                return;
            }

            // A SetToDownload message empties the adapter's pending queue before it is queued, so
            // it is not sent after stale data.
            if (dataItem is App.Module.IO.CANData && (dataItem as App.Module.IO.CANData).CanMessageType == CANMessageType.SetToDownload)
            {
                this.AdapterManager.clearTXBuffer();
            }
            this.AdapterManager.SendData(dataItem);
            // For CAN items with a message type above zero the caller blocks, polling each
            // millisecond, until the adapter has sent everything queued.
            if (dataItem is App.Module.IO.CANData && (int)(dataItem as App.Module.IO.CANData).CanMessageType > 0)
            {
                //wait until queue is empty
                while (this.AdapterManager.TXBufferCount > 0)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Write callback used by the adapter; it returns true even when the port is closed and
        /// nothing was written, and false only after an exception.
        /// </summary>
        private bool sendDataViaInterface(byte[] data)
        {
            bool hasLock = false;
            try
            {
                // The state is read before locking, and after the write this copy is stored back,
                // with ERROR cleared when the write ran.
                ConnectionState state = this.PortStatus.State;

                GetLock(1);
                hasLock = true;

                if (serialPort.IsOpen)
                {
                    serialPort.Write(data, 0, data.Length);
                    state &= ~ConnectionState.ERROR;
                }

                ReleaseLock(1);
                hasLock = false;
                this.PortStatus.State = state;

                return true;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(Resources.str_Exception_SendViaHWInterfaceFailed, ex, SwitchLevel.Verbose, true);
                this.PortStatus.State |= ConnectionState.ERROR;
            }
            finally
            {
                if (hasLock)
                {
                    ReleaseLock(1);
                    hasLock = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Receive thread body; it ends only when cancelReceive is set, which Close, DisposeThread
        /// and Dispose do.
        /// </summary>
        private void receiveDataViaInterface()
        {
            // The buffer is reused on every pass, so each chunk is copied out before it is handed
            // on.
            byte[] data = new byte[this.serialPort.ReadBufferSize];
            // Counts as "long ago", so the 1000 ms receive timeout can trigger from the first
            // empty pass.
            int lastReceiveTick = int.MinValue;

            while (!cancelReceive)
            {
                // Blocks while monitoring is off. StopMonitoring does not wake the thread, but
                // StartMonitoring, Close and Dispose do.
                if (!isMonitoring)
                {
                    isMonitoringhandle?.WaitOne();
                }
                int sleeptime = 0;

                bool hasLock = false;
                try
                {
                    int size = 0;

                    // One slot allows sends to overlap, while Open and Close wait for this read to
                    // finish.
                    GetLock(1);
                    hasLock = true;


                    if (serialPort.IsOpen && isMonitoring)
                    {
                        int numbytes = this.serialPort.BytesToRead;

                        //data could be bigger than internal local buffersize. Cap receive at data.Length. Other data will stay in SerialPort-Buffer internaly until next read.
                        if (numbytes > data.Length)
                        {
                            numbytes = data.Length;
                        }

                        if (numbytes > 0)
                        {
                            size = this.serialPort.Read(data, 0, numbytes);

                        }
                    }
                    else
                    {
                        sleeptime = 100;
                    }

                    // Released before the adapter runs, so decoding does not hold the slot and
                    // Close can take both slots meanwhile.
                    ReleaseLock(1);
                    hasLock = false;

                    if (size > 0)
                    {
                        byte[] buf = new byte[size];
                        System.Array.Copy(data, buf, size);
                        this.AdapterManager.Receive(buf);
                        lastReceiveTick = Environment.TickCount;
                        this.PortStatus.State &= ~ConnectionState.ERROR;
                    }
                    else
                    {
                        // After 1000 ms with no bytes ReceiveTimeout is set, and idle passes sleep
                        // 10 ms, so an idle port is polled about 100 times per second.
                        if (ThreadUtils.TimeoutOccured(lastReceiveTick, 1000))
                        {
                            this.PortStatus.State |= ConnectionState.ReceiveTimeout;
                        }
                        sleeptime = 10;
                    }
                }
                catch (TimeoutException)
                {
                    // A read timeout keeps the loop running and only marks the state; any other
                    // exception sets ERROR and the loop also goes on.
                    this.PortStatus.State |= ConnectionState.ReceiveTimeout;
                }
                catch (Exception)
                {
                    this.PortStatus.State |= ConnectionState.ERROR;
                }
                finally
                {
                    if (hasLock)
                    {
                        ReleaseLock(1);
                        hasLock = false;
                    }
                }

                if (sleeptime > 0)
                {
                    Thread.Sleep(sleeptime);
                }
            }
        }

        #endregion

        #endregion

    }

    /// <summary>
    /// Wraps one status control in the hardware status list, passes its Settings and Reinit button
    /// clicks on as events, and builds the channel list from the port status data.
    /// </summary>
    public class RS485HWStatus
        : SmartFrame.App.Module.HW.HWStatus
    {
        private StatusControls.RS485HWStatusControl StatusControl { get; set; }

        public event EventHandler SettingsClicked;
        public event EventHandler ReinitClicked;

        public RS485HWStatus()
        {
        }

        /// <summary>
        /// Clears the lines, then adds one line holding the status control, which is created on the
        /// first call and reused after. Binds the data and attaches the button handlers.
        /// </summary>
        public void Init(RS485StatusData statusData)
        {
            this.Clear();
            this.HWStatusLines.Add(new List<Control>());
            if (StatusControl == null)
            {
                StatusControl = new SmartFrame.Modules.HW.RS485.StatusControls.RS485HWStatusControl();
            }
            this.HWStatusLines[0].Add(StatusControl);
            StatusControl.StatusWPF.StatusData = statusData;
            StatusControl.StatusWPF.btnSettings.Click += this.Settings_Click;
            StatusControl.StatusWPF.btnReinit.Click += this.Reinit_Click;
        }

        /// <summary>
        /// Reverses Init by unbinding the data and detaching the handlers; it does nothing if the
        /// control was never created.
        /// </summary>
        public void Deinit()
        {
            if (this.StatusControl == null || this.StatusControl.StatusWPF == null)
            {
                return;
            }

            this.StatusControl.StatusWPF.StatusData = null;
            this.StatusControl.StatusWPF.btnSettings.Click -= this.Settings_Click;
            this.StatusControl.StatusWPF.btnReinit.Click -= this.Reinit_Click;
        }

        private void Settings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SettingsClicked?.Invoke(sender, e);
        }

        private void Reinit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ReinitClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// The rebuild is queued on the control's dispatcher and runs later, while
        /// CANBusNumbersChanged is set at once, before the list is rebuilt. Only initialized ports
        /// get an entry, named "RS485 " plus the COM port.
        /// </summary>
        public void UpdateBusNr()
        {
            StatusControl.StatusWPF.Dispatcher.BeginInvoke(new Action(() =>
            {
                RS485StatusData sd = this.StatusControl?.StatusWPF?.StatusData;
                if (sd == null)
                {
                    return;
                }
                // Locking the status data keeps the port list from being read while other code
                // holding the same lock changes it.
                lock (sd)
                {
                    this.ClearCANBusList();
                    foreach (var port in sd.SerialPorts)
                    {
                        if (port.State.HasFlag(ConnectionState.INITIALIZED))
                        {
                            this.AddCANBus((uint)port.ChannelIndex, "RS485 " + port.COMPort);
                        }
                    }
                }
            }));
            this.CANBusNumbersChanged = true;
        }
    }

    /// <summary>
    /// Shared status data for the display; each setter raises PropertyChanged only when the value
    /// really changes.
    /// </summary>
    public class RS485StatusData : INotifyPropertyChangedImpl
    {
        private string name = "HW_RS485";
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.NotifyPropertyChanged(nameof(this.Name));
                }
            }
        }

        private bool isSuspended;
        public bool IsSuspended
        {
            get
            {
                return this.isSuspended;
            }
            set
            {
                if (this.isSuspended != value)
                {
                    this.isSuspended = value;
                    this.NotifyPropertyChanged(nameof(this.IsSuspended));
                }
            }
        }

        private ConnectionState state;
        public ConnectionState State
        {
            get
            {
                return this.state;
            }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.NotifyPropertyChanged(nameof(this.State));
                }
            }
        }

        /// <summary>
        /// Replacing the list raises SerialPorts, but the forwarding handler stays attached only to
        /// the list created here.
        /// </summary>
        private ObservableList<RS485SerialPortStatusData> serialPorts = new ObservableList<RS485SerialPortStatusData>();
        public ObservableList<RS485SerialPortStatusData> SerialPorts
        {
            get
            {
                return this.serialPorts;
            }
            set
            {
                if (this.serialPorts != value)
                {
                    this.serialPorts = value;
                    this.NotifyPropertyChanged(nameof(this.SerialPorts));
                }
            }
        }

        /// <summary>
        /// Item changes in the port list are raised again as this object's own PropertyChanged, so
        /// bindings to the data see port updates.
        /// </summary>
        public RS485StatusData()
        {
            this.SerialPorts.PropertyChanged += (s, e) => { NotifyPropertyChanged(s, e); };
        }
    }
}
