using System;

namespace SmartFrame.Basic.Download
{
    /// <summary>
    /// Represents a download server reachable via a network address
    /// </summary>
    public class EthernetDownloadServer
    {
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name { get; private set;}
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public DownloadDeviceType Type { get; private set; }
        /// <summary>
        /// Gets the id of the device.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int Id { get; private set; }
        /// <summary>
        /// Gets the network address of the device.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public NetworkAddress Address { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetDownloadServer"/> class.
        /// </summary>
        public EthernetDownloadServer(String name, DownloadDeviceType type, int id, NetworkAddress addr)
        {
            // Values are stored as given; no argument is checked, so Name and Address may be null.
            Name = name;
            Type = type;
            Id = id;
            Address = addr;
        }
    }
}
