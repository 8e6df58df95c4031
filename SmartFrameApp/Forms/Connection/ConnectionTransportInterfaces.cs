/*
 * Defines the kinds of connection change and read-only property contracts for Ethernet, REST, SMS
 * Ethernet and RS485 serial connections; only the enum carries data-contract attributes for
 * serialization.
 */
using SmartFrame.Basic;
using System.Runtime.Serialization;

namespace SmartFrame.App.Forms.Connection
{
    /// <summary>
    /// Each value is marked EnumMember with no explicit Value, so its member name is its serialized
    /// name and renaming one changes the contract.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/SmartFrameServices/Types")]
    public enum ConnectionChangedOperation
    {
        [EnumMember]
        Register,
        [EnumMember]
        Deregister,
        [EnumMember]
        Update,
        [EnumMember]
        StateChanged,
    }

    public interface IEthernetClient
    {
        NetworkAddress NetworkAddress { get; }

        int Port { get; }

        bool IsServer { get; }

        uint DetectedSerialID { get; }
    }

    public interface ISMSEthernetConnection : IConnection
    {
        uint ClientID { get; }
    }

    public interface IRS485SerialPortConenction : IConnection
    {
        string COMPort { get; }

        uint DeviceSerial { get; }
    }

    /// <summary>
    /// A REST client also inherits address, port, server flag and detected serial ID from
    /// IEthernetClient.
    /// </summary>
    public interface IRESTClient : IEthernetClient
    {
        string Path { get; }

        string UserName { get; }

        string Password { get; }
    }
}
