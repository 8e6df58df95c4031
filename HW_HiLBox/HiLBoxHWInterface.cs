using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Modules.HW.HiLBox;
using SmartFrame.App.Settings.Module.HW;

namespace SmartFrame.Modules.HW.HiLBox
{  
    /// <summary>
    /// This class encapsulates the HiLBoxAPI.dll
    /// </summary>
    internal class HiLBoxHWInterface : IHiLBoxConnection
    {
        /// <summary>
        /// The exported name is DllGetObject. It returns the native handle that every other call
        /// takes; IntPtr.Zero means the library could not supply one.
        /// </summary>
        [DllImport("HiLBoxAPI.dll", EntryPoint = "DllGetObject", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr apiOpenInterface();

        [DllImport("HiLBoxAPI.dll", EntryPoint = "Connect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiConnect(IntPtr pInterface, String ipAdress, UInt16 port);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "Disconnect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiDisconnect(IntPtr pInterface);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "StartDataAquisition", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiStartDataAquisition(IntPtr pInterface);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "StopDataAquisition", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiStopDataAquisition(IntPtr pInterface);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "GetLastErrorString", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool apiGetLastErrorString(IntPtr pInterface, out IntPtr ptrString);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "BurnIPAddress", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiBurnIPAddress(IntPtr pInterface, UInt32 uiIPAddress);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "SetSerialProtocolEx", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiSetSerialProtocol(IntPtr pInterface, UInt32 uiChannel, UInt32 uiProtocol);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "SetSCIBaudrate", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiSetSCIBaudrate(IntPtr pInterface, UInt32 uiChannel, UInt32 uiBaudrate);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "SetCANBaudrate", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiSetCANBaudrate(IntPtr pInterface, UInt32 uiCAN, UInt32 uiBaudrate);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "GetUMRRData", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiGetUMRRData(IntPtr pInterface, IntPtr rawData, int offset, int structSize);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "GetUMRRData", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiGetUMRRDataArray(IntPtr pInterface, UInt16[] data, int offset, int structSize);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "SendUMRRData", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiSendUMRRData(IntPtr pInterface, IntPtr rawData);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "GetCANData", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiGetCANData(IntPtr pInterface, ref HilBoxCANFrame canFrame);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "SendDelay", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiSendDelay(IntPtr pInterface, UInt32 delayInMS);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "SendCANDataFrame", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apiSendCANData(IntPtr pInterface, UInt32 uiTimestamp, UInt32 uiCAN,  UInt32 uiIdent, UInt32 uiDataLength, Byte[] pcData);

        [DllImport("HiLBoxAPI.dll", EntryPoint = "GetConnectionState", CallingConvention = CallingConvention.Cdecl)]
        private static extern int apigetConnectionState(IntPtr pInterface);


        /// <summary>
        /// Settings of HiLBox (ipAdress, port, delay)
        /// </summary>
        public HiLBoxSettings Settings { get; set; }

        /// <summary>
        /// The last error message which was part in the HiLBox API DLL
        /// </summary>
        public String LastErrorString
        {
            get
            {
                // Each read of this property asks the DLL again, so the text reflects the most
                // recent native call.
                GetLastErrorString();
                return lastErrorString;
            }
        } 

        /// <summary>
        /// Serializes every native call on pInterface, so the reader and sender threads never enter
        /// the DLL at the same time.
        /// </summary>
        private Object lockAPI = new Object();
        private String lastErrorString = String.Empty;
        private IntPtr pInterface;
        private IntPtr pBD = IntPtr.Zero;
        private Int32 inputSizeBD;
        private HilBoxCANFrame canFrame;

        /// <summary>
        /// Default constructor
        /// </summary>
        public HiLBoxHWInterface()
        {
            #region initialize HiLBoxAPI.dll
            pInterface = IntPtr.Zero;
            // Called once per instance; every public method checks pInterface afterwards, so a
            // failed load makes them return early instead of throwing.
            pInterface = apiOpenInterface();
            #endregion

            // allocate memory for reading bd
            inputSizeBD = Marshal.SizeOf(new _DATABLOCK_DESCRIPTOR()); 
            // One buffer, reused for every descriptor read. It is released only by Dispose,
            // because there is no finalizer.
            pBD = Marshal.AllocHGlobal(inputSizeBD);

            // initialize connection state list
            ConnectionStates = new List<ConnectionState>() { ConnectionState.NONE, ConnectionState.NONE };
            // Two entries, one per channel, to match NumberOfChannels.
            LastConnectionStates = new List<ConnectionState>() { ConnectionState.NONE , ConnectionState.NONE};
        }
        

        #region Establishing connection
        /// <summary>
        /// Create connection to the HiLBox, using the given IP adress and port.
        /// For NUnit-Testing Window interface for manual input not available. So needed as method.
        /// </summary>
        /// <param name="ipAdress">IP-Adress of the Box</param>
        /// <param name="port">Port of the Box</param>
        public Boolean Connect(String ipAdress, UInt16 port)
        {
            if (pInterface == IntPtr.Zero)
                return false;

            bool connected = false;
            // Only the native call is held under the lock; the state update and event run outside
            // it.
            lock (lockAPI)
            {
                // successfull connection when returned 0
                if (apiConnect(pInterface, ipAdress, port) == 0)
                    connected = true;
            }
            if (connected)
            {
                // A single connect covers both channels, so both share one state.
                ConnectionStates[0] = ConnectionState.OPEN;
                ConnectionStates[1] = ConnectionState.OPEN;
                NotifyConnectionStateChange();
                return true;
            }
            else
            {
                // A failed connect replaces any earlier flags with Error on both channels.
                ConnectionStates[0] = ConnectionState.ERROR;
                ConnectionStates[1] = ConnectionState.ERROR;
                NotifyConnectionStateChange();
                return false;
            }
        }

        /// <summary>
        /// Disconnects from HiLBox
        /// </summary>
        /// <returns>if disconnecting successful</returns>
        public Boolean Disconnect()
        {
            // With no native handle there is nothing to close, so this reports success.
            if (pInterface == IntPtr.Zero)
                return true;    //for NUNIT Tests

            bool connectionClosed = false;

            lock (lockAPI)
            {
                // successfull connection when returned 0
                connectionClosed = apiDisconnect(pInterface) == 0;
            }

            // The state becomes Disconnected even if the native disconnect failed; the return
            // value still reports the failure.
            ConnectionStates[0] =  ConnectionState.NONE;
            ConnectionStates[1] =  ConnectionState.NONE;
            NotifyConnectionStateChange();

            return connectionClosed;
        }

        private Boolean GetLastErrorString()
        {
            if (pInterface == IntPtr.Zero)
            {
                lastErrorString = "Error loading HilBoxAPI.dll!";
                return true;
            }

            var ptr = IntPtr.Zero;
            if (apiGetLastErrorString(pInterface, out ptr))
            {
                // The text is read as ANSI and copied into a managed string at once.
                lastErrorString = Marshal.PtrToStringAnsi(ptr);
                return true;
            }
            else
            {
                lastErrorString = "Getting error string failed!";
                return false;
            }

        }
        #endregion

        #region Controlling Download- and Upload-Data streaming

        /// <summary>
        /// Starts stream for COMODOS-Detection-Data
        /// </summary>
        /// <returns></returns>
        internal Boolean StartDataAquisition()
        {
            if (pInterface == IntPtr.Zero)
                return false;                   

            // reset before each aqu start
            getRawDataErrorOccured = false;

            lock (lockAPI)
            {
                return (apiStartDataAquisition(pInterface) == 0);
            }
        }

        /// <summary>
        /// Stop stream for COMODOS-Detection-Data
        /// </summary>
        /// <returns></returns>
        internal Boolean StopDataAquisition()
        {
            if (pInterface == IntPtr.Zero)
                return false;                  

            lock (lockAPI)
            {
                return (apiStopDataAquisition(pInterface) == 0);
            }
        }
        #endregion




        #region Sending COMODOS-Download-Data       

        /// <summary>
        /// Sends UMRR raw data to sensor.
        /// Not needed.
        /// </summary>
        /// <param name="umrrInput">data to send</param>
        internal Boolean SendUMRRData(DETECTION_INPUT umrrInput)
        {
            if (pInterface == IntPtr.Zero)
                return false;           

            lock (lockAPI)
            {
                // Returns success without sending anything to the box.
                return true;     
            }
        }


        /// <summary>
        /// Sends CAN Data to sensor
        /// </summary>
        /// <param name="canData">CAN data to send</param>
        internal Boolean SendCANData(CANData canData)
        {
            if (pInterface == IntPtr.Zero)
                return false;

            lock (lockAPI)
            {
                // CANTime and CAN are narrowed to uint, so a negative channel number wraps to a
                // large value on the native side.
                bool sendsucced = apiSendCANData(pInterface, (uint)canData.CANTime, (uint)canData.CAN, canData.Ident,
                    (uint)canData.DataLength, canData.Data) == 0;

                // set delay after can message was send:
                if (Settings.Delay > 0)
                    apiSendDelay(pInterface, Settings.Delay);


                // State index is CAN + 1, so CAN 0 maps to entry 1. A CAN of 1 gives index 2,
                // which is out of range, so no state is touched.
                if (Basic.CalcUtil.IsInRange(canData.CAN + 1, 0, ConnectionStates.Count - 1))
                {
                    if (sendsucced)
                        // reset the error flag
                        ConnectionStates[canData.CAN + 1] &= ~ConnectionState.ERROR;
                    else
                        // set the error flag
                        ConnectionStates[canData.CAN + 1] |= ConnectionState.ERROR;
                }

                return sendsucced;
            }
        }

        /// <summary>
        /// Sets baudrate of CAN Channel of HiLBox.
        /// </summary>
        /// <param name="baudrate">New baudrate</param>
        /// <param name="uiCAN">CAN-Channel (0/1)</param>
        internal Boolean SetCANBaudrate(UInt32 baudrate, UInt32 uiCAN)
        {
            if (pInterface == IntPtr.Zero)
                return false;

            lock (lockAPI)
            {
                return apiSetCANBaudrate(pInterface, uiCAN, baudrate) == 0;
            }
        }

        /// <summary>
        /// Sets baudrate of Serial Channel of HiLBox.
        /// </summary>
        /// <param name="baudrate">New baudrate</param>
        /// <param name="uiChannel">Serial-Channel (0/1)</param>
        internal Boolean SetSCIBaudrate(UInt32 baudrate, UInt32 uiChannel)
        {
            if (pInterface == IntPtr.Zero)
                return false;

            lock (lockAPI)
            {
                return apiSetSCIBaudrate(pInterface, uiChannel, baudrate) == 0;
            }
        }
        #endregion 
   
        /// <summary>
        /// Gets the connection state from the HiLBoxAPI /DLL.
        /// </summary>
        /// <returns></returns>
        internal Boolean GetConnectionState()
        {
            if (pInterface == IntPtr.Zero)
                return false;

            lock (lockAPI)
            {
                // True only when the native side returns 0; the ConnectionStates list is left
                // unchanged.
                return (apigetConnectionState(pInterface) == 0);
            }
        }
                
 
        #region Reading CAN Data

        /// <summary>
        /// Tick count of the last frame received per CAN number. It starts at 0, so channels show a
        /// warning until their first frame arrives.
        /// </summary>
        int[] lastReceivedMessage = new int[2];

        internal bool ReadCANMessage(ref CANData canData)
        {
            if (pInterface == IntPtr.Zero)
                return false;

            bool success = false;

            lock (lockAPI)
            {
                // canFrame is a field that is reused, so on failure it still holds the previous
                // frame.
                success = (apiGetCANData(pInterface, ref canFrame) == 0);
            }
            if (success)
            {
                canData.Ident = canFrame.Identifier;
                canData.CAN = canFrame.CANNr;
                canData.CANTime = canFrame.TimeStamp;

                // Always copies 8 bytes whatever Length says, so canData.Data must hold at least 8
                // entries.
                for (int i = 0; i < 8; ++i)
                    canData.Data[i] = canFrame.Data[i];

                canData.DataLength = canFrame.Length;
                // Joins the two 32-bit halves into a 64-bit host time: high << 32 plus low, so
                // high 1 and low 5 give 4294967301.
                canData.HostTime = canFrame.TimeStampHigh;
                canData.HostTime <<= 32;
                canData.HostTime += canFrame.TimeStampLow;
                canData.ReadReturnValue = 1;

                // CANNr is used as an index without a range check here; only values 0 or 1 fit.
                lastReceivedMessage[canFrame.CANNr] = Environment.TickCount;
            }

            // Uses the current frame's CANNr, or the previous one after a failed read, only to
            // decide whether to refresh the warnings.
            if (Basic.CalcUtil.IsInRange(canFrame.CANNr, 0, lastReceivedMessage.Length - 1)
                && Basic.CalcUtil.IsInRange(canFrame.CANNr, 0, ConnectionStates.Count - 1))
            {
                for (int i = 0; i < lastReceivedMessage.Length; ++i)
                {
                    // Warns when a channel has been silent for more than 1000 ms. Subtracting tick
                    // counts also works across Environment.TickCount wrapping.
                    if (Environment.TickCount - lastReceivedMessage[i] > 1000)
                    {
                        ConnectionStates[i] |= ConnectionState.ReceiveTimeout;
                    }
                    else
                    {
                        // reset warning flag
                        ConnectionStates[i] &= ~ConnectionState.ReceiveTimeout;
                    }
                }
            }

            return success;
        }


        /// <summary>
        /// Once set, GetRawData stops calling the DLL until StartDataAquisition clears it, so the
        /// log is not flooded.
        /// </summary>
        bool getRawDataErrorOccured = false;
        private string error = string.Empty;
        private string wrongSizeError = "\nSizes of structs are not equal!";
        private string memcpyError = "\nError while copying structs!";
        internal Boolean GetRawData(ref DETECTION_INPUT rawData)
        {
            // no valid ini, so stop trying to get values..
            if (getRawDataErrorOccured)
                return false;

            Int32 retVal = -1;

            if (pInterface == IntPtr.Zero)
                return false;

            lock (lockAPI)
            {
                // First reads only the descriptor into pBD, so the block size is known before the
                // data itself is read.
                retVal = apiGetUMRRData(pInterface, pBD, 0, inputSizeBD);

                if (retVal == 0)
                {
                    rawData.s_datablock_descriptor = (_DATABLOCK_DESCRIPTOR)Marshal.PtrToStructure(pBD, typeof(_DATABLOCK_DESCRIPTOR));

                    // Blocks above 256*1024*60 ushorts are rejected without an error and without
                    // setting the flag.
                    if ((rawData.s_datablock_descriptor.blocksize / sizeof(ushort)) > (256 * 1024 * 60))
                        return false;
                    // initialize array with size of DataBlock + Descriptor
                    if (rawData.u16_datablock == null || (rawData.u16_datablock.Length * sizeof(ushort)) < rawData.s_datablock_descriptor.blocksize)
                    {
                        rawData.u16_datablock = new UInt16[rawData.s_datablock_descriptor.blocksize / sizeof(ushort)];
                    }

                    // Second read: the payload starts at offset inputSizeBD, right after the
                    // descriptor.
                    retVal = apiGetUMRRDataArray(pInterface, rawData.u16_datablock, inputSizeBD, (Int32)rawData.s_datablock_descriptor.blocksize);
                }
            }

            if (retVal == 0)
            {
                return true;
            }
            else if (retVal < 0)
            {
                // this bool is used to prevent a high log size
                // no error ini available, so not trying to get values anymore..
                getRawDataErrorOccured = true;

                error = "Error getting UMRR rawdatablock from HiLBoxAPI!";
                // -1 means a failed copy and -2 a size mismatch; any other negative code gets only
                // the base message.
                if (retVal == -1)
                    error += memcpyError;
                if (retVal == -2)
                    error += wrongSizeError;

                SmartFrame.App.Manager.ErrorManager.Error(error);

                return false;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Sets serial communication protocoll of HiLBox
        /// </summary>
        /// <param name="serialProtocol">SCI/SPI enum of HiLBoxSettings</param>
        /// <returns></returns>
        internal Boolean SetSerialProtocol(HiLBoxSettings.SerialProtocols serialProtocol, UInt32 channel)
        {
            if (pInterface == IntPtr.Zero)
                return false;

            lock (lockAPI)
            {
                return apiSetSerialProtocol(pInterface, channel, (UInt32)serialProtocol) == 0;
            }
        }

        /// <summary>
        /// Frees memory of object which was allocated in constructor.
        /// </summary>
        internal void Dispose()
        {
            // Safe to call more than once. pInterface is never released here.
            if (pBD != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pBD);
                pBD = IntPtr.Zero;
            }
        }
        #region Implementation of IConnection Interface 
        /// <summary>
        /// Eventhandler for notifying changes of connectionstates. 
        /// </summary>
        public event EventHandler ConnectionStatesChanged;

        /// <summary>
        /// The connection state of each channel separately
        /// </summary>
        public List<ConnectionState> ConnectionStates
        {
            get;
            private set;
        }

        /// <summary>
        /// The stored ConnectionStates.
        /// Used to decide if there was an actual change
        /// </summary>
        private List<ConnectionState> LastConnectionStates
        {
            get;
            set;
        }

        /// <summary>
        /// Provides Information about changes of ConenttionStates.
        /// In addition to the manipulation of the public flow. 
        /// </summary>
        private void NotifyConnectionStateChange()
        {
            if (ConnectionStates == null || LastConnectionStates == null)
                return;
            
            // Lists of different length are not compared and no event is raised.
            if (ConnectionStates.Count != LastConnectionStates.Count)
                return;

            if (ConnectionStates.Count == 0)
                return;

            for (int i = 0; i < ConnectionStates.Count; i++)
            {
                // Copies the current states into the stored copy; the event below fires even when
                // nothing changed.
                if (ConnectionStates[i] != LastConnectionStates[i])
                {
                    LastConnectionStates[i] = ConnectionStates[i];
                }
            }
            
            if (ConnectionStatesChanged != null)
                ConnectionStatesChanged(this, EventArgs.Empty);
        }

     

        /// <summary>
        /// Name of the connected channels
        /// </summary>
        public String ConnectionName 
        {
            get
            {
                return Settings.Name;
            }

            private set
            {
                Settings.Name = value;
            }
        }

        /// <summary>
        /// Number of available channels
        /// </summary>
        public Int32 NumberOfChannels 
        { 
            get 
            {
                // Fixed at two, to match the two entries in ConnectionStates.
                return 2;
            }
        }

        /// <summary>
        /// The index of an UpPart.
        /// Not important because of only one access to hilbox allowed at a time/only one hilbox per instance.
        /// </summary>
        public int ChannelIndex
        { 
            get;set;
        }

        public Boolean IsConnectionSuspended 
        {
            get
            {
                // Always false, since SuspendConnection does nothing.
                return false;
                // not needed - HiLBox is only stopping its replay of data, 
                // without a connection state change 
            }
        }

        /// <summary>
        /// Pauses connection. Dummy, as not relevant for hilbox...
        /// </summary>
        public void SuspendConnection() {
        }

        /// <summary>
        /// Resumes connection. Dummy, as not relevant for hilbox...
        /// </summary>
        public void ResumeConnection() 
        {
        }

        /// <summary>
        /// Restart connection...
        /// </summary>
        public void RestartConnection(ConnectionSettings settings) 
        {
            // no connection state change..
            
            UpdateSettings(settings);
        }

        /// <summary>
        /// Updates connection.
        /// </summary>
        public void UpdateConnection(ConnectionSettings settinmgs) 
        { 
            // no connection state change..
        }

        /// <summary>
        ///  Used to manage the ConnectionSettings in the connection dialog.
        /// </summary>
        /// <param name="settings"></param>
        private void UpdateSettings(ConnectionSettings settings)
        {
            if (settings != null)
            {
                // BusOffset is cast to byte, so values above 255 wrap around.
                Settings.ChannelNrOffset = (byte)settings.BusOffset;
            }
        }

        /// <summary>
        /// Used to manage the ConnectionSettings in the connection dialog.
        /// </summary>
        public ConnectionSettings GetConnectionSettings()
        {
            return new ConnectionSettings((int)Settings.ChannelNrOffset);
        }
        #endregion
    }
}
