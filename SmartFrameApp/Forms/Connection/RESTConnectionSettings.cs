/*
 * Holds REST endpoint settings: it adds a user name, password and path to the inherited offset,
 * address, port and mode. Equality compares the base values together with all three strings.
 */
using System;
using System.Runtime.Serialization;

namespace SmartFrame.App.Forms.Connection
{
    [Serializable]
    [DataContract(Namespace = Constants.XMLNamespace)]
    public class RESTConnectionSettings : MoxaOnCellConnectionSettings , IEquatable<RESTConnectionSettings>
    {
        [DataMember]
        public string UserName { get; set; } = string.Empty;
        [DataMember]
        public string Password { get; set; } = string.Empty;
        [DataMember]
        public string Path { get; set; } = string.Empty;
        /// <summary>
        /// The default instance has offset 0, a fixed default address, empty strings and, through
        /// the other constructor, port 80.
        /// </summary>
        public RESTConnectionSettings() : this(0, Basic.NetworkAddress.Parse("192.168.11.100"), string.Empty, string.Empty, string.Empty)
        { 
        }

        public RESTConnectionSettings(int offset, 
            Basic.NetworkAddress address, 
            string path = "",
            string userName = "",
            string password = "",
            uint port = 80) : base(offset, address, port, Modes.NORMAL)
        {
            this.UserName = userName;
            this.Path = path;
            this.Password = password;
        }
        public bool Equals(RESTConnectionSettings other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // String == compares ordinally, so values that differ only in case are not equal.
            return base.Equals(other) 
                && this.UserName == other.UserName 
                && this.Password == other.Password 
                && Path == other.Path;
        }
    }
}
