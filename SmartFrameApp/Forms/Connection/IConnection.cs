using System.Collections.Generic;

namespace SmartFrame.App.Forms.Connection
{
    /// <summary>
    /// Flags: each state is its own bit, so several can be combined, e.g. OPEN | INITIALIZED =
    /// 0x06. NONE is 0, so HasFlag(NONE) is true for every value; test it with equality instead.
    /// The data contract writes members by name, so renaming one changes the serialized form.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    [System.Flags]
    public enum ConnectionState
    {
        /// <summary>
        /// No Connection expected
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        NONE = 0x00,
        /// <summary>
        /// Connection is expected to work
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        EXPECT_DATA = 0x01,
        /// <summary>
        /// Connection successfully established
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        OPEN = 0x02,
        /// <summary>
        /// Communication initialized
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        INITIALIZED = 0x04,
        /// <summary>
        /// Connection error occurred
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ERROR = 0x08,
        /// <summary>
        /// too much SF CAN Frames have been discarded
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        NOMESSAGES = 0x10,
        /// <summary>
        /// SMARTCORE Data received, prompt even if NOMESSAGES are set
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        SMARTCORE_DATA_RECEIVED = 0x20,
        /// <summary>
        /// Connection is rarely used by SMARTCORE controller and in this region other devices can be connected temporarily
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        SUSPENDED = 0x40,
        /// <summary>
        /// No data received within the receive timeout
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ReceiveTimeout = 0x80,

        // Names the CAN adapters (HW_CAN) use.
        NotInitialized = 0x100,
        Pending = 0x200,
        ErrorFrame = 0x400,
        RecoveryNeeded = 0x800,
        Bootloader = 0x1000,
        // Names the LAN and UDP debug data modules use.
        FatalError = 0x2000,
        Connecting = 0x4000,
        Offline = 0x8000,
        OFFLINEPossible = 0x10000,
        // Names the REST module (HW_REST) uses.
        Parallel = 0x20000,
        Selected = 0x40000,
        // Names the gateway modules (HW_MoxaOnCell, HW_SMSEthernet) use.
        ClientConnected = 0x80000,
        MoxaCommunication = 0x100000,
        ConnectedByIceLog = 0x200000,
        ConnectedByRead = 0x400000,
        AddingFilter = 0x800000,
        IsListening = 0x1000000,
        Monitored = 0x2000000,
        Refused = 0x4000000,
        TimeoutToClearClients = 0x8000000,
        // The TMEM configurator: a connection being closed; no driver for it.
        Disconnecting = 0x10000000,
        DriverNotAvailable = 0x20000000,
    }

    public interface IConnection
    {
        /// <summary>
        /// Each entry can hold a combination of flags, not just one state.
        /// </summary>
        List<ConnectionState> ConnectionStates { get; }
        string ConnectionName { get; }

        /// <summary>
        /// return number of channels for connections whith more channels based on single SmartFrameConnection object (e.g. TMIBConnection)
        /// </summary>
        int NumberOfChannels { get; }

        /// <summary>
        /// used to identify a channel of the connection (e.g. TMIB connection) to be changed or inspected
        /// </summary>
        int ChannelIndex { get; set; }
        event System.EventHandler ConnectionStatesChanged;
        void SuspendConnection();
        void ResumeConnection();
        bool IsConnectionSuspended { get; }
        void RestartConnection(ConnectionSettings settings);
        void UpdateConnection(ConnectionSettings settings);
        ConnectionSettings GetConnectionSettings();
    }

    public interface ITMIBClientConnection : IMoxaClientConnection
    {
        int TMIBID { get; }
        bool IsSensorConnected(int sensorID);
    }
}
