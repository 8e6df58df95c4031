/*
 * Wraps a network address as its text, held in Addr, which drives equality, ordering, hashing,
 * cloning, enumeration and serialization. Validity is a pattern check: a dotted IPv4 form with
 * parts 0 to 255, or a hostname of letters, digits and inner hyphens. An IPAddress is produced
 * only for strings that pass the IPv4 pattern. Construction can first pass the text through
 * NetworkUtil.DnsGetHostName, and both serialization paths carry only Addr.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Text;

namespace SmartFrame.Basic
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public class NetworkAddress : IComparable, ICloneable, System.Collections.IEnumerable
    {
        private const string defaultNetworkAddress = "127.0.0.1";
        public NetworkAddress(string address) : this(address, false) { }
        /// <summary>
        /// With dnsTranslate set, the stored text is the result of NetworkUtil.DnsGetHostName
        /// rather than the given string; otherwise the string is kept as given, without validation.
        /// </summary>
        public NetworkAddress(string address, bool dnsTranslate)
        {
            if (dnsTranslate)
            {
                address = NetworkUtil.DnsGetHostName(address);
            }
            Addr = address;
        }

        public NetworkAddress(System.Net.IPAddress ip) : this(ip.ToString()) { }

        [Browsable(false)]
        public readonly static NetworkAddress None = new NetworkAddress(System.Net.IPAddress.None.ToString());
        [Browsable(false)]

        public readonly static NetworkAddress Localhost = new NetworkAddress("localhost");

        /// <summary>
        /// Creates a new instance from the local machine's host name on each read.
        /// </summary>
        [Browsable(false)]
        public static NetworkAddress DNSDefault
        {
            get
            {
                return new NetworkAddress(System.Net.Dns.GetHostName());
            }
        }

        // Used for serialization in splitter settings.
        [Browsable(true)]
        [DataMember]
        public string Addr { get; private set; }

        public bool IsValid()
        {
            return IsValid(Addr);
        }
        public static bool IsValid(string networkAddressString)
        {
            return IsValidIP(networkAddressString) || IsValidHostname(networkAddressString);
        }

        public static NetworkAddress Parse(string ipString)
        {
            return new NetworkAddress(ipString);
        }

        [Browsable(false)]
        [IgnoreDataMember]
        public System.Net.IPAddress AsIPAddress
        {
            // Hostnames, including "localhost", give IPAddress.None; no DNS lookup is made here.
            get
            {
                if (IsValidIP(Addr))
                {
                    return getIPFromString(Addr);
                }
                return System.Net.IPAddress.None;
            }
        }

        public static System.Net.IPAddress getIPFromString(string s)
        {
            return System.Net.IPAddress.Parse(Regex.Replace(s, "0*([0-9]+)", "${1}"));
        }

        public int CompareTo(Object obj)
        {
            // Compares the address string with another address's string, or with the object
            // itself when it is a plain string.
            return Addr.CompareTo(obj is NetworkAddress ? ((NetworkAddress)obj).Addr : obj);
        }

        public Object Clone()
        {
            return new NetworkAddress(Addr);
        }

        /// <summary>
        /// Enumerates the characters of the address text.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return Addr.GetEnumerator();
        }

        // Default Deserializing Constructor
        public NetworkAddress(SerializationInfo info, StreamingContext context)
        {
            // Reads the same "NetworkAddress" key that GetObjectData writes.
            Addr = info.GetString("NetworkAddress");
        }

        /// <summary>
        /// Add members to info and store information needed for serialization.
        /// </summary>
        /// <param name="info">An existing empty SerializationInfo object this objects members should be added to.</param>
        /// <param name="context">Cotext this object should be serialized to. This is usually set by .Net.</param>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("NetworkAddress", Addr);
        }


        /// <summary>
        /// Compares texts through null-conditional access, so two null references are equal, and
        /// null against an instance is equal only when that instance's Addr is null.
        /// </summary>
        public static bool operator ==(NetworkAddress a, NetworkAddress b)
        {
            return a?.Addr == b?.Addr;
        }


        public static bool operator !=(NetworkAddress a, NetworkAddress b)
        {
            return a?.Addr != b?.Addr;
        }

        /// <summary>
        /// Matches any object whose ToString equals Addr, so a NetworkAddress and a plain string
        /// with the same text are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return Addr == obj.ToString();
        }

        public static bool IsSameAddress(NetworkAddress a, NetworkAddress b)
        {
            return NetworkUtil.IsSameNetworkAddress(a.Addr, b.Addr);
        }

        /// <summary>
        /// Agrees with Equals and the operators because all of them use the text of Addr.
        /// </summary>
        public override int GetHashCode()
        {
            return Addr.GetHashCode();
        }

        public override string ToString()
        {
            return this.Addr;
        }

        private static bool IsValidHostname(string ipString)
        {
            var hostnameChecker = new Regex(ValidHostnameRegex);
            return hostnameChecker.IsMatch(ipString);
        }

        internal static bool IsValidIP(string ipString)
        {
            var ipChecker = new Regex(ValidIpAddressRegex);
            return ipChecker.IsMatch(ipString);
        }

        private const string ValidIpAddressRegex = "^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
        /// <summary>
        /// Dot-separated labels of letters, digits and hyphens, where no label starts or ends with
        /// a hyphen; no length limit is applied.
        /// </summary>
        private const string ValidHostnameRegex = "^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\\-]*[a-zA-Z0-9])\\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\\-]*[A-Za-z0-9])$";
    }
}
