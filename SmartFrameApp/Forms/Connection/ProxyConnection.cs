/*
 * Wraps an IConnection in a data-contract object that holds a serializable copy of its state and
 * forwards control requests to delegates supplied by the owner. Update reads the wrapped
 * connection, sets a communication type and hardware-module flag from the interfaces it
 * implements, and copies the channel, name, state and transport details into plain properties.
 * Restart, update, suspend, resume and settings requests are passed to the matching Handle
 * delegate. When that delegate is unset, the request does nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartFrame.Basic;

namespace SmartFrame.App.Forms.Connection
{
    [DataContract(Namespace = Constants.XMLNamespace)]
    [System.Diagnostics.DebuggerDisplay("{Type}: CH{ChannelIndex} - {ConnectionName}")]
    public class ProxyConnection : IConnection
    {
        /// <summary>
        /// Excluded from the data contract, so a deserialized proxy has a null Original and carries
        /// only the copied values.
        /// </summary>
        [IgnoreDataMember]
        public IConnection Original { get; private set; }
        [DataMember(IsRequired = true)]
        public CommunicationType Type { get; set; }

        [DataMember(IsRequired = true)]
        public bool IsHWModule { get; set; }
        
        [DataMember(IsRequired = true)]
        public Guid ID { get; set; }

        [DataMember(IsRequired = true)]
        public int ChannelIndex { get; set; }
        [DataMember(IsRequired = true)]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Private setter, so these values come only from Update or from deserialization.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ConnectionState> ConnectionStates { get; private set; }

        [DataMember(IsRequired = true)]
        public bool IsConnectionSuspended { get; private set; }

        [DataMember(IsRequired = true)]
        public int NumberOfChannels { get; private set; }

        [DataMember(IsRequired = true)]
        public uint DeviceSerial { get; set; }

        [DataMember(IsRequired = true)]
        public string COMPort { get; set; }

        [DataMember(IsRequired = true)]
        public NetworkAddress NetworkAddress { get; set; }

        [DataMember(IsRequired = true)]
        public int Port { get; set; }

        [DataMember(IsRequired = true)]
        public bool IsServer { get; set; }



        /// <summary>
        /// Passes null, so Update returns at once and only ID receives a value.
        /// </summary>
        public ProxyConnection() : this(null)
        {

        }

        public ProxyConnection(IConnection original)
        {
            this.Original = original;
            this.Update();
            // Set after Update, which never touches ID, so every new proxy gets its own fresh Guid
            // rather than an identity taken from the wrapped connection.
            this.ID = Guid.NewGuid();
        }

        public event EventHandler ConnectionStatesChanged;

        /// <summary>
        /// Each public operation below forwards to one of these delegates with this proxy as the
        /// first argument, so the owner decides what actually happens to the real connection.
        /// </summary>
        public Action<ProxyConnection, ConnectionSettings> HandleRestartConnection { get; set; }
        public Action<ProxyConnection, ConnectionSettings> HandleUpdateConnection { get; set; }
        public Action<ProxyConnection> HandleSuspendConnection { get; set; }
        public Action<ProxyConnection> HandleResumeConnection { get; set; }

        public Func<ProxyConnection, ConnectionSettings> HandleGetConnectionSettings { get; set; }

        public ConnectionSettings GetConnectionSettings()
        {
            // Yields null when no handler has been assigned.
            return this.HandleGetConnectionSettings?.Invoke(this);
        }

        public void RestartConnection(ConnectionSettings settings)
        {
            this.HandleRestartConnection?.Invoke(this, settings);
        }

        public void UpdateConnection(ConnectionSettings settings)
        {
            this.HandleUpdateConnection?.Invoke(this, settings);
        }

        public void SuspendConnection()
        {
            this.HandleSuspendConnection?.Invoke(this);
        }

        public void ResumeConnection()
        {
            this.HandleResumeConnection?.Invoke(this);
        }

        /// <summary>
        /// Does nothing without a wrapped connection. Otherwise it overwrites the copied
        /// properties, so it can be called again to refresh the snapshot.
        /// </summary>
        public void Update()
        {
            if (this.Original == null)
                return;

            // The checks run in order and the first match wins, so an object implementing
            // interfaces from several pairs is classed as RS485 before CAN, SMS_ETHERNET, ETHERNET
            // or REST.
            if (this.Original is IRS485SerialPortConenction ||
                this.Original is IRS485Connection)
                this.Type = CommunicationType.RS485;
            else if (this.Original is ICANDeviceConnection ||
                this.Original is ICANConnection)
                this.Type = CommunicationType.CAN;
            else if (this.Original is ISMSEtherentClientConnection ||
                this.Original is ISMSEthernetConnection)
                this.Type = CommunicationType.SMS_ETHERNET;
            else if (this.Original is IMoxaClientConnection ||
                this.Original is IMoxaOnCellConnection)
                this.Type = CommunicationType.ETHERNET;
            else if (this.Original is IRESTClientConnection ||
                this.Original is IRESTConnection)
                this.Type = CommunicationType.REST;
            else
                this.Type = CommunicationType.UNDEFINED;

            // True only for these five interfaces. The client-side interfaces in the type checks
            // above leave it false.
            this.IsHWModule = this.Original is IMoxaOnCellConnection ||
                this.Original is ISMSEthernetConnection ||
                this.Original is ICANConnection ||
                this.Original is IRS485Connection ||
                this.Original is IRESTConnection;

            this.ChannelIndex = this.Original.ChannelIndex;
            this.ConnectionName = this.Original.ConnectionName;
            // Copies the states into a new list instance, so later additions to the original's
            // collection appear here only after another Update.
            this.ConnectionStates = new List<ConnectionState>(this.Original.ConnectionStates);
            this.IsConnectionSuspended = this.Original.IsConnectionSuspended;

            this.NumberOfChannels = this.Original.NumberOfChannels;

            if (this.Original is IRS485SerialPortConenction)
            {
                var rs485 = this.Original as IRS485SerialPortConenction;
                this.COMPort = rs485.COMPort;
                this.DeviceSerial = rs485.DeviceSerial;
            }

            // This block runs after the RS485 block, so an object implementing both keeps the
            // Ethernet DetectedSerialID as DeviceSerial.
            if (this.Original is IEthernetClientConnection)
            {
                var eth = this.Original as IEthernetClientConnection;
                // Builds a separate NetworkAddress from the original's Addr instead of holding the
                // original's address object.
                this.NetworkAddress = new NetworkAddress(eth.NetworkAddress.Addr);
                this.Port = eth.Port;
                this.IsServer = eth.IsServer;
                this.DeviceSerial = eth.DetectedSerialID;
            }

            // Runs last, so for an object that is both an Ethernet and a REST client these values
            // replace the ones set just above.
            if (this.Original is IRESTClientConnection)
            {
                var eth = this.Original as IRESTClientConnection;
                this.NetworkAddress = new NetworkAddress(eth.NetworkAddress.Addr);
                this.Port = eth.Port;
                this.IsServer = eth.IsServer;
                this.DeviceSerial = eth.DetectedSerialID;
            }
           
        }
    }
}
