namespace SmartFrame.App.Forms.Connection
{
    /// <summary>
    /// Kind of link a connection uses; blocked serial numbers are kept per kind.
    /// </summary>
    public enum CommunicationType
    {
        UNDEFINED,
        VIRTUAL,
        RS485,
        CAN,
        SMS_ETHERNET,
        ETHERNET,
        REST,
        Smartcore,
        T8_20_DCITMIB,
        // Kinds the TMEM configurator blocks serials for: sensors behind a Moxa, sensors
        // and TMIBs reached by UDP.
        MoxaSensor = 9,
        UDPSensor = 10,
        UDPTMIB = 11,
        // Devices reached through a Moxa gateway (cellular link).
        CDMA = 12,
    }

    /// <summary>
    /// Connection of a hardware module that talks to devices over RS485.
    /// </summary>
    public interface IRS485Connection : IConnection
    {
    }

    /// <summary>
    /// Connection of a hardware module that provides CAN buses.
    /// </summary>
    public interface ICANConnection : IConnection
    {
    }

    /// <summary>
    /// Connection of one CAN interface device.
    /// </summary>
    public interface ICANDeviceConnection : IConnection
    {
    }

    /// <summary>
    /// Connection of a hardware module that serves Moxa clients.
    /// </summary>
    public interface IMoxaOnCellConnection : IConnection
    {
    }

    /// <summary>
    /// Connection of a client that reaches its devices through a Moxa server.
    /// </summary>
    public interface IMoxaClientConnection : IConnection, IEthernetClient
    {
    }

    /// <summary>
    /// Connection of one UMRR sensor reached through a Moxa gateway.
    /// </summary>
    public interface IUMRRClientConnection : IMoxaClientConnection
    {
    }

    /// <summary>
    /// Connection of one sensor behind a TMIB reached through a Moxa gateway.
    /// </summary>
    public interface IUMRRTMIBClientConnection : IMoxaClientConnection
    {
    }

    /// <summary>
    /// Connection of one TMIB reached over SMS Ethernet (UDP).
    /// </summary>
    public interface ITMIBUDPConnection : ISMSEtherentClientConnection
    {
    }

    /// <summary>
    /// Connection of one UMRR sensor reached over SMS Ethernet (UDP).
    /// </summary>
    public interface IUMRRUDPConnection : ISMSEtherentClientConnection
    {
    }

    /// <summary>
    /// Connection of one SMS Ethernet client.
    /// </summary>
    public interface ISMSEtherentClientConnection : IConnection
    {
        /// <summary>
        /// The client's address (the download goes to it by FTP).
        /// </summary>
        SmartFrame.Basic.NetworkAddress NetworkAddress { get; }
    }

    /// <summary>
    /// Connection of one Ethernet client with its address.
    /// </summary>
    public interface IEthernetClientConnection : IConnection, IEthernetClient
    {
    }

    /// <summary>
    /// Connection of a hardware module that serves REST clients.
    /// </summary>
    public interface IRESTConnection : IConnection
    {
    }

    /// <summary>
    /// Connection of one REST client with its address.
    /// </summary>
    public interface IRESTClientConnection : IConnection, IRESTClient
    {
    }

    /// <summary>
    /// Connection of a HiLBox (hardware-in-the-loop box) with its two CAN and serial channels.
    /// </summary>
    public interface IHiLBoxConnection : IConnection
    {
    }

    /// <summary>
    /// Connection of one REST client that is a ComHub.
    /// </summary>
    public interface IComHubRESTConnection : IRESTClientConnection
    {
    }

    /// <summary>
    /// Connection of one REST client that is a UMRR sensor.
    /// </summary>
    public interface IUMRRRESTConnection : IRESTClientConnection
    {
    }
}
