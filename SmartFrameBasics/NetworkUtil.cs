/*
 * Static IPv4 helpers. They check a server/client/gateway/subnet setup, find subnet ranges and
 * test membership, resolve names through DNS without throwing, and convert addresses to and from
 * integers. They also format byte sizes and test reachability by ping or HTTP HEAD.
 * ConnectionPlausabilityCheck yields status codes that NetworkPlausabilityCheck turns into
 * resource messages. The name-based subnet checks resolve through DnsGetHostAddresses and test
 * each IPv4 result with CheckIfIPAddressIsInSubnetOfTarget. Three static members are shared by all
 * callers: the DNS flag, the reserved address list and the optional address-search callback.
 */
using SmartFrame.Basic.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SmartFrame.Basic
{
    public static class NetworkUtil
    {
        /// <summary>
        /// The ordinal of each member is the power of 1024 (or 1000) used by the size formatters,
        /// and its name is printed as the suffix.
        /// </summary>
        public enum SizeSuffixes
        {
            bytes,
            KB,
            MB,
            GB,
            TB,
            PB,
            EB,
            ZB,
            YB
        }

      

        /// <summary>
        /// Shared by every caller of DnsGetHostName. It is only cleared inside the lookup's catch,
        /// and the lookup only runs while it is true, so once false it stays false for the life of
        /// the process.
        /// </summary>
        private static bool DNSServerActive = true;

        #region BalanceOfIPPackage
        #region NetworkPlausabilityCheck
        /// <summary>
        /// ConnectionPlausabilityCheck only ever adds the non-zero members, so an empty result list
        /// is what means plausible.
        /// </summary>
        public enum PlausibilityStatus
        {
            Valid = 0,
            SubnetMaskInvalid,
            ServerEqualsClient,
            ServerIPNotInSubnet,
            ClientIPNotInSubnet,
            ServerClientNotInSameSubnet,
            GatewayClientNotInSameSubnet,
            StandardServerIPonClient,
            Subnet0,
            Subnet32

        }

        /// <summary>
        /// The messages are appended to errorMsg rather than replacing it. The uint values are
        /// addresses with the first octet in the high byte, as IPToUInt produces them.
        /// </summary>
        public static bool NetworkPlausabilityCheck(bool serverMode, uint subnet, uint gateway, uint target, uint device,ref string errorMsg)
        {
            var status = NetworkUtil.ConnectionPlausabilityCheck(serverMode, subnet, gateway, target, device);
            // An empty list counts as valid and appends the valid message.
            if (status == null || status.Count == 0 || status[0] == NetworkUtil.PlausibilityStatus.Valid)
            {
                errorMsg += Resources.IPCheck_Valid;
                return true;
            }
            // This flag is true only for the first status, so "\n" separates messages without
            // leading the first one. For two errors the result reads "A\nB".
            var addNewLine = true;
            foreach (var error in status)
            {
                if (!addNewLine)
                {
                    errorMsg += "\n";
                }
                addNewLine = false;
                switch (error)
                {
                    case NetworkUtil.PlausibilityStatus.SubnetMaskInvalid:
                        errorMsg += Resources.IPCheck_SubnetMaskInvalid;
                        break;
                    case NetworkUtil.PlausibilityStatus.Subnet32:
                        errorMsg += Resources.IPCheck_Subnet32;
                        break;
                    case NetworkUtil.PlausibilityStatus.Subnet0:
                        errorMsg += Resources.IPCheck_Subnet0;
                        break;
                    case NetworkUtil.PlausibilityStatus.StandardServerIPonClient:
                        errorMsg += Resources.IPCheck_StandardServerIPonClient;
                        break;
                    case NetworkUtil.PlausibilityStatus.ServerIPNotInSubnet:
                        // In server mode the device is the server, so a server address outside the
                        // subnet is reported as the device's.
                        errorMsg += serverMode ? Resources.IPCheck_DeviceIPNotInSubnet : Resources.IPCheck_TargetIPNotInSubnet;
                        break;
                    case NetworkUtil.PlausibilityStatus.ServerEqualsClient:
                        errorMsg += Resources.IPCheck_ServerEqualsClient;
                        break;
                    case NetworkUtil.PlausibilityStatus.ServerClientNotInSameSubnet:
                        errorMsg += Resources.IPCheck_ServerClientNotInSameSubnet;
                        break;
                    case NetworkUtil.PlausibilityStatus.GatewayClientNotInSameSubnet:
                        errorMsg += Resources.IPCheck_GatewayClientNotInSameSubnet;
                        break;
                    case NetworkUtil.PlausibilityStatus.ClientIPNotInSubnet:
                        errorMsg += !serverMode ? Resources.IPCheck_DeviceIPNotInSubnet : Resources.IPCheck_TargetIPNotInSubnet;
                        break;
                }
            }
            return false;
        }
        #endregion


        /// <summary>
        /// A single list shared process-wide. It starts empty, and the getter below hands out this
        /// same instance, so callers fill it directly.
        /// </summary>
        private static List<UInt32> _reservedIP = new List<UInt32>();
        public static List<UInt32> ReservedIPAddress
        {
            get
            {
                return _reservedIP;
            }
        }


        /// <summary>
        /// Check if the server, client and gateway addresses are plausible within the subnet
        /// </summary>
        public static List<PlausibilityStatus> ConnectionPlausabilityCheck(bool serverMode, UInt32 subnet, UInt32 gateway, UInt32 target, UInt32 device)
        {
            // The checks run in a fixed order and most stop at the first failure. Only the two
            // in-subnet checks of a mode can report together, and the reserved-address check is
            // added after an otherwise passing run.
            var plausabilityError = new List<NetworkUtil.PlausibilityStatus>();
            if (target == device)
            {
                plausabilityError.Add(NetworkUtil.PlausibilityStatus.ServerEqualsClient);
                return plausabilityError;
            }

            if (subnet == UInt32.MaxValue)
            {
                plausabilityError.Add(NetworkUtil.PlausibilityStatus.Subnet32);
                return plausabilityError;
            }
            if (subnet == 0)
            {
                plausabilityError.Add(NetworkUtil.PlausibilityStatus.Subnet0);
               
                return plausabilityError;
            }

            // Convert prints the binary digits without leading zeros, and the pattern demands a
            // run of ones followed by a run of zeros. 0xFFFFFF00 passes, while 0xFFFF00FF
            // ("…1100000000111…") fails.
            string binarySubnetString = Convert.ToString(subnet, 2);
            var result = Regex.IsMatch(binarySubnetString, "^1*0*$");

            if (!result)
            {
                plausabilityError.Add(NetworkUtil.PlausibilityStatus.SubnetMaskInvalid);
                return plausabilityError;
            }


            if (gateway == 0 && (target & subnet) != (device & subnet))
            {
                plausabilityError.Add(NetworkUtil.PlausibilityStatus.ServerClientNotInSameSubnet);
                return plausabilityError;
            }

            var isValid = true;
            // Server mode treats device as server and target as client; the else branch swaps the
            // roles, so the gateway is always compared with the client side.
            if (serverMode)
            {
                if (!NetworkUtil.isValidIPInSubnet(device, subnet))
                {
                    plausabilityError.Add(NetworkUtil.PlausibilityStatus.ServerIPNotInSubnet);
                    isValid = false;
                }

                if (!NetworkUtil.isValidIPInSubnet(target, subnet))
                {
                    plausabilityError.Add(NetworkUtil.PlausibilityStatus.ClientIPNotInSubnet);
                    isValid = false;
                }

                if (!isValid)
                {
                    return plausabilityError;
                }

                //the gateway has to be in the same subnet as the client
                if (gateway != 0)
                {
                    if ((gateway & subnet) != (target & subnet))
                    {
                        plausabilityError.Add(NetworkUtil.PlausibilityStatus.GatewayClientNotInSameSubnet);
                        return plausabilityError;
                    }
                }
            }
            else
            {
                if (!NetworkUtil.isValidIPInSubnet(target, subnet))
                {
                    plausabilityError.Add(NetworkUtil.PlausibilityStatus.ServerIPNotInSubnet);
                    isValid = false;
                }

                if (!NetworkUtil.isValidIPInSubnet(device, subnet))
                {
                    plausabilityError.Add(NetworkUtil.PlausibilityStatus.ClientIPNotInSubnet);
                    isValid = false;
                }

                if (!isValid)
                {
                    return plausabilityError;
                }

                //the gateway has to be in the same subnet as the client
                if (gateway != 0)
                {
                    if ((gateway & subnet) != (device & subnet))
                    {
                        plausabilityError.Add(NetworkUtil.PlausibilityStatus.GatewayClientNotInSameSubnet);
                        return plausabilityError;
                    }
                }

             
            }

            //a client ip among the reserved ip addresses is problematic
            if (ReservedIPAddress.Contains(device))
            {
                // This runs in both modes, whenever the earlier checks did not return.
                plausabilityError.Add(NetworkUtil.PlausibilityStatus.StandardServerIPonClient);
            }
        

           

            return plausabilityError;
        }

        //checks that the host part of the ip is neither all zero nor all one
        private static bool isValidIPInSubnet(UInt32 ip, UInt32 subnet)
        {
            return ((ip & ~subnet) != 0 && (ip | subnet) != UInt32.MaxValue);
        }
        #endregion
       
        #region POTENTIAL_CONNECTION_PARTNER

        private static bool byteIsInRange(byte value, byte lower, byte upper)
        {
            return (value >= lower && value <= upper);
        }

        /// <summary>
        /// The out values are the first and last host address of the target's subnet. They are
        /// Broadcast when any input has fewer than four bytes.
        /// </summary>
        public static bool CheckIfIPAddressIsInSubnetOfTarget(IPAddress address, IPAddress targetIP, IPAddress subnet, out IPAddress startAddress, out IPAddress endAddress)
        {
            byte[] addressBytes = address.GetAddressBytes();
            byte[] targetBytes = targetIP.GetAddressBytes();
            byte[] subnetBytes = subnet.GetAddressBytes();

            //byte length == 4 for ipv4 -> no supporting ipv6 in this scenario
            startAddress = IPAddress.Broadcast;
            endAddress = IPAddress.Broadcast;

            if (addressBytes.Length < 4 || targetBytes.Length < 4 || subnetBytes.Length < 4)
            {
                return false;
            }

            var min = new byte[addressBytes.Length];
            var max = new byte[addressBytes.Length];

            //min == "the networkaddress" - since in the subnet "0"'s are on the rightside the min bits are given by an AND of the targetIP & subnet
            //max == the inverted subnet - all "0" are "1" everything else "0" so get the "way to high part" and OR it with the targetIP
            for (int i = 0; i < addressBytes.Length; i++)
            {
                // The network address keeps the target's masked bits, and the broadcast address
                // sets every host bit.
                min[i] = (byte)(targetBytes[i] & subnetBytes[i]);
                max[i] = (byte)(targetBytes[i] | (~subnetBytes[i])); //Invert SUBNETMASK == OR THE IP with all "way to high" parts
            }

            //81.1.0  <- subnet address
            //81.1.255<- broadcast
            //the host nr is "not part of the subnet" the host nr is the lowest byte
            //that why it has to be changed since this is just for a subnet conversion
            //and not for checking in subnet with the ipv4 onwards byte
            min[min.Length-1]++;
            max[max.Length-1]--;

            startAddress = new IPAddress(min);
            endAddress= new IPAddress(max);

            // Each octet is compared with its own bound separately, and the address is in range
            // only when all four octets are.
            var byte0 = byteIsInRange(addressBytes[0], min[0], max[0]);
            var byte1 = byteIsInRange(addressBytes[1], min[1], max[1]);
            var byte2 = byteIsInRange(addressBytes[2], min[2], max[2]);
            var byte3 = byteIsInRange(addressBytes[3], min[3], max[3]);
            return byte0 && byte1 && byte2 && byte3;
        }

        public static bool CheckIfNetworkAddressIsInSubnetOfTarget(NetworkAddress address, NetworkAddress targetAddr, IPAddress subnet, out IPAddress startAdress, out IPAddress endAdress)
        {
            // The NetworkAddress target is reduced to its IPAddress and handled by the overload
            // below.
            return CheckIfNetworkAddressIsInSubnetOfTarget(address, targetAddr.AsIPAddress, subnet, out startAdress, out endAdress);
        }

        public static bool CheckIfNetworkAddressIsInSubnetOfTarget(NetworkAddress address, IPAddress targetIP, IPAddress subnet, out IPAddress startAdress, out IPAddress endAdress)
        {
            // The if governs the whole foreach. The first IPv4 result inside the range wins, and
            // the out values of that call are returned.
            if(address.IsValid())
            foreach (var hostAddress in NetworkUtil.DnsGetHostAddresses(address.Addr))
            {
                if (hostAddress.AddressFamily == AddressFamily.InterNetwork && NetworkUtil.CheckIfIPAddressIsInSubnetOfTarget(hostAddress, targetIP, subnet, out startAdress, out endAdress))
                {
                    return true;
                }
            }
            startAdress = IPAddress.Broadcast;
            endAdress = IPAddress.Broadcast;
            return false;
        }

        public static IPAddress[] DnsGetHostAddresses(string hostNameOrAddress)
        {
            try
            {

                // When NetworkAddress.IsValidIP accepts the text, it is replaced by the string
                // form of the address getIPFromString returns before the lookup.
                if (NetworkAddress.IsValidIP(hostNameOrAddress))
                {
                    hostNameOrAddress = NetworkAddress.getIPFromString(hostNameOrAddress).ToString();
                }

                return Dns.GetHostAddresses(hostNameOrAddress);
            }
            catch
            {
            }
            // Every failure, including lookup errors, ends here, so callers see an empty array
            // instead of an exception.
            return new IPAddress[0];
        }
        public static string DnsGetHostName(string ipAddress)
        {
            try
            {
                // While the flag is false, no query is made and the input text comes back
                // unchanged.
                if (DNSServerActive)
                {
                    var ipHostEntry = Dns.GetHostEntry(ipAddress);

                    if (ipHostEntry != null)
                    {
                        return ipHostEntry.HostName;
                    }
                }
            }
            catch(SocketException e)
            {
                // Only this socket error code switches DNS queries off; any other socket error
                // sets the flag back to true.
                DNSServerActive = (e.ErrorCode != 0x2AFC);//11004
            }
            catch
            {
                //dont care ask the system for the hostname
            }
            return ipAddress;
        }

        public static bool HostName2IPAddressInSubnetOfTarget(NetworkAddress address, IPAddress targetIP, IPAddress subnet, out IPAddress matchingIPAddress)
        {
            if (address.IsValid())
                foreach (var hostAddress in NetworkUtil.DnsGetHostAddresses(address.Addr))
                {
                    IPAddress dummy;
                    // The range bounds are not needed here, so both out arguments go to one
                    // throwaway variable.
                    if (hostAddress.AddressFamily == AddressFamily.InterNetwork && NetworkUtil.CheckIfIPAddressIsInSubnetOfTarget(hostAddress, targetIP, subnet, out dummy, out dummy))
                    {
                        matchingIPAddress = hostAddress;
                        return true;
                    }
                }
            matchingIPAddress = IPAddress.Broadcast;
            return false;
        }

        public static List<IPAddress> GetAvailableHostIPAdresses()
        {
            // Only IPv4 addresses that resolve for the local host name are kept. Lookup errors are
            // not caught here.
            return Dns.GetHostAddresses(Dns.GetHostName()).ToList().Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToList();
        }

        /// <summary>
        /// When set, this replaces the built-in search below, and it receives the ipOnly flag.
        /// </summary>
        public static Func<bool, List<NetworkAddress>> GetGetAvailableHostNetworkAdressesCallback { get; set; }

        /// <summary>
        /// search for available host addresses using the dns api
        /// </summary>
        public static List<NetworkAddress> GetAvailableHostNetworkAdresses(bool ipOnly = false)
        {
            // An exception from the callback gives an empty list, never a fallback to the DNS
            // search.
            if (GetGetAvailableHostNetworkAdressesCallback != null)
            {
                try
                {
                    return GetGetAvailableHostNetworkAdressesCallback(ipOnly);
                }
                catch
                {
                    return new List<NetworkAddress>();
                }
            }

            var returnVal = new List<NetworkAddress>();
            //Add auto address if not onlyIP
            if (!ipOnly)
            {
                // The DNS default entry comes first, ahead of the local IPv4 addresses.
                returnVal.Add(NetworkAddress.DNSDefault);
            }

            foreach (var a in GetAvailableHostIPAdresses())
            {
                returnVal.Add(NetworkAddress.Parse(a.ToString()));
            }
            return returnVal;
        }

        public static bool CheckAddress(IPAddress ipAddress)
        {
            // Returns true when any local interface holds this exact unicast address; the
            // interface state is not checked.
            foreach (var nif in NetworkInterface.GetAllNetworkInterfaces())
            {
                var collection = nif.GetIPProperties().UnicastAddresses;
                if (collection.Count > 0)
                {
                    foreach (var connection in collection)
                    {
                        if (connection.Address.Equals(ipAddress))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        public static bool CheckIfSubnetIsValid(IPAddress subnetMask)
        {
            if (subnetMask == null)
            {
                return false;
            }

            uint ip = BitConverter.ToUInt32(subnetMask.GetAddressBytes().Reverse().ToArray(), 0);
            string binary = Convert.ToString(ip, 2);

            return Regex.IsMatch(binary, @"^1*0*$");
        }

        public static bool CheckIfIPAddressIsBroadcast(IPAddress address, IPAddress subnetMask)
        {
            uint ip = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            uint inverseMask = ~BitConverter.ToUInt32(subnetMask.GetAddressBytes(), 0);
            return (ip & inverseMask) == inverseMask;
        }

        public static bool CheckIfIPAddressIsZero(IPAddress address, IPAddress subnetMask)
        {
            uint ip = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            uint inverseMask = ~BitConverter.ToUInt32(subnetMask.GetAddressBytes(), 0);
            return (ip & inverseMask) == 0;
        }

        public static int IPToInt(IPAddress address)
        {
            //Warning! big endian -> little endian
            return BitConverter.ToInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
        }
        public static int IPToInt(NetworkAddress address)
        {
            //Warning! big endian -> little endian
            return BitConverter.ToInt32(address.AsIPAddress.GetAddressBytes().Reverse().ToArray(), 0);
        }

        /// <summary>
        /// This reverses the bytes again, so IntToIP(IPToInt(a)) gives back a for an IPv4 address.
        /// </summary>
        public static IPAddress IntToIP(int ipAddress)
        {
            return new IPAddress((uint)BitConverter.ToUInt32(BitConverter.GetBytes(ipAddress).Reverse().ToArray(), 0));
        }
        public static NetworkAddress IntToNetworkAddress(int ipAddress)
        {
            return new NetworkAddress(IntToIP(ipAddress).ToString());
        }

        public static UInt32 IPToUInt(this IPAddress address)
        {
            return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
        }

        public static UInt32 IPToUInt(NetworkAddress address)
        {
            return BitConverter.ToUInt32(address.AsIPAddress.GetAddressBytes().Reverse().ToArray(), 0);
        }

        public static IPAddress UIntToIP(UInt32 ipAddress)
        {
            // This is the inverse of IPToUInt, so UIntToIP(0xC0A80101) is 192.168.1.1.
            return new IPAddress(BitConverter.ToUInt32(BitConverter.GetBytes(ipAddress).Reverse().ToArray(), 0));
        }


        public static NetworkAddress UIntToNetworkAddress(UInt32 ipAddress)
        {
            return new NetworkAddress(UIntToIP(ipAddress).ToString());
        }


        /// <summary>
        /// WARNING SIMPLE APPROACH DONT USE THIS FOR ANYTHING ELSE THAN ALGORITHMIC SEARCHING
        /// </summary>
        public static byte GetLowestByte(this IPAddress address)
        {
            // A null address or an empty byte array yields 0. For IPv4 the result is the last
            // octet, for example 20 for 192.168.1.20.
            if (address == null)
                return 0;
            var bytes = address.GetAddressBytes();
            if (bytes.Length == 0)
                return 0;
            return bytes[bytes.Length - 1];
        }

        public static bool IsSameNetworkAddress(String a, String b)
        {
            // Both names are resolved, and they match when any IPv4 address appears in both lists,
            // compared by text. An unresolvable name gives an empty list and therefore false.
            var ipA = NetworkUtil.DnsGetHostAddresses(a);
            var ipB = NetworkUtil.DnsGetHostAddresses(b);
            foreach (var jpA in ipA)
            {
                if (jpA.AddressFamily == AddressFamily.InterNetwork)
                    foreach (var jpB in ipB)
                    {
                        if (jpB.AddressFamily == AddressFamily.InterNetwork && jpA.ToString() == jpB.ToString())
                        {
                            return true;
                        }
                    }
            }
            return false;
        }

        //class D
        public static bool IsValidMulticastAddress(IPAddress ip)
        {
            var bytes = ip.GetAddressBytes();
            // For IPv4, masking the first octet with 0xF0 keeps its top four bits, and 0xE0 is the
            // pattern 1110. For example 239 (0xEF) passes, while 240 (0xF0) fails.
            if (bytes.Length < 4)
            {
                return false;
            }
            //addresses from 224 - 239 are used as multicast
            return ((bytes[0] & 0xf0) == 0xe0);
        }

        #region human readable String
        public static string ToPrettySizeString(double value, Boolean showSuffix)
        {
            // With minSize bytes the unit is chosen freely, starting from plain bytes.
            return ToPrettySizeString(value, NetworkUtil.SizeSuffixes.bytes, showSuffix, 2);
        }
        public static string ToPrettySizeString(this double value, NetworkUtil.SizeSuffixes minSize, Boolean showSuffix)
        {
            return ToPrettySizeString(value, minSize, showSuffix, 2);
        }
        public static string ToPrettySizeString(double value, NetworkUtil.SizeSuffixes minSize, Boolean showSuffix, int nrDecimals)
        {
            // Negative values are formatted by magnitude and prefixed with "-".
            if (value < 0)
            {
                return "-" + ToPrettySizeString(-value, minSize, showSuffix, nrDecimals);
            }
            // Zero is handled here because the logarithm of 0 is negative infinity; it is printed
            // with the minSize suffix.
            if (value == 0)
            {
                return ToSizeFormat((decimal)value, showSuffix, minSize, nrDecimals);
            }
            // Truncating the logarithm gives the largest unit the value reaches, and the clamps
            // then keep it between minSize and YB. For 1536, log1024 is about 1.06, so the unit is
            // KB.
            var mag = (int)Math.Log(value, 1024);
            mag = Math.Max(mag, (int)minSize);
            mag = Math.Min(mag, (int)NetworkUtil.SizeSuffixes.YB);
            // The example continues as 1536 / 1024 = 1.5, printed as "1.5 KB". Values too large
            // for decimal make the cast throw.
            return ToSizeFormat((decimal)value / (1L << (mag * 10)), showSuffix, (NetworkUtil.SizeSuffixes)mag, nrDecimals);
        }
        public static string ToPrettySizeStringBase10(double value, NetworkUtil.SizeSuffixes minSize, Boolean showSuffix, int nrDecimals)
        {
            if (value < 0)
            {
                return "-" + ToPrettySizeStringBase10(-value, minSize, showSuffix, nrDecimals);
            }
            if (value == 0)
            {
                return ToSizeFormat((decimal)value, showSuffix, minSize, nrDecimals);
            }
            // The same steps as the base-1024 version, with powers of 1000: 1500000 gives unit 2
            // (MB) and prints "1.5 MB".
            var mag = (int)Math.Log(value, 1000);
            mag = Math.Max(mag, (int)minSize);
            mag = Math.Min(mag, (int)NetworkUtil.SizeSuffixes.YB);
            return ToSizeFormat((decimal)value / (decimal)(Math.Pow(1000, mag)), showSuffix, (NetworkUtil.SizeSuffixes)mag, nrDecimals);
        }

        public static string ToSizeFormat(decimal value, Boolean showSuffix, NetworkUtil.SizeSuffixes suffix, int nrDecimals)
        {
            // Math.Round on decimal rounds midpoints to even by default. The number is printed in
            // the current culture, and Trim drops the trailing space when the suffix is hidden.
            return (((Math.Round(value, nrDecimals)) + " " + (showSuffix ? suffix.ToString() : string.Empty)).Trim());
        }

        #endregion

        public static bool IsINetPresent(string url = "http://www.google.com", int timeout = 1000)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            // Any response to the HEAD request counts as present. A failure counts as present
            // unless IsMissingServerException says no server answered.
            try
            {
                var request = WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = timeout;

                using (var response = request.GetResponse()) return true;
            }
            catch (Exception ex)
            {
                // check for currently missing INET server
                return !IsMissingServerException(ex);
            }

        }

        public static bool IsMissingServerException(Exception ex)
        {
            var webEx = ex as WebException;
            if (webEx != null)
            {
                // A WebException that carries no HTTP response, or one with status 408, counts as
                // a missing server. An HTTP error such as 404 shows that a server answered, and
                // any other exception type returns false.
                var rsp = webEx.Response as HttpWebResponse;
                    if (rsp == null || rsp.StatusCode == HttpStatusCode.RequestTimeout) 
                    return true;
            }

            return false;
        }
        public static bool IsSourceAvailable(NetworkAddress netAddress, int timeoutMilliseconds = 1000)
        {
            // An address that is a valid IP is pinged by its IPAddress text. Any other valid
            // address is pinged by name, which Ping resolves itself.
            return netAddress.IsValid() && PingHost(NetworkAddress.IsValidIP(netAddress.Addr) ? netAddress.AsIPAddress.ToString() : netAddress.Addr, timeoutMilliseconds);
        }
        public static bool IsSourceAvailable(IPAddress ip, int timeoutMilliseconds = 1000)
        {
            return PingHost(ip.ToString(), timeoutMilliseconds);
        }
        private static bool PingHost(string nameOrAddress, int timeoutMilliseconds)
        {
            try
            {
                // A ping that fails with PingException yields false; a reply with any status other
                // than Success is also false.
                using (var pingSender = new Ping())
                {
                    return pingSender.Send(nameOrAddress, timeoutMilliseconds).Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
            }
            return false;
        }
        public static bool IsSourceAvailable(string strAddress, int timeoutMilliseconds = 1000)
        {
            // Only the host part of the URL is pinged. The text must contain "://" to be stripped
            // at all.
            var strNameOrAddress = NetworkUtil.StripAddress(strAddress);
            // Text with no "://" is reported as available without any ping, while an empty host
            // part counts as unavailable.
            if (strNameOrAddress == null)
                return true;
            if (String.IsNullOrEmpty(strNameOrAddress))
                return false;
            Ping pingSender = null;
            try
            {
                // Create a Ping instance.
                pingSender = new Ping();
                PingReply reply = pingSender.Send(strNameOrAddress, timeoutMilliseconds);
                return (reply.Status == IPStatus.Success);
            }
            catch (System.Net.NetworkInformation.PingException)
            {
                // Handle all other reasons why the ping did not complete
                // as sucessfully as we would expect
            }
            finally
            {
                // Ensure Ping instance is disposed
                pingSender.Dispose();
            }
            return false;
        }

        private static string StripAddress(string strNameOrAddress)
        {
            int iFind;
            // strip off any protocol 
            iFind = strNameOrAddress.IndexOf("://");
            if (0 > iFind)
                return null;  // does not read like a valid address
            strNameOrAddress = strNameOrAddress.Substring(iFind + 3);
            iFind = strNameOrAddress.IndexOf("/");
            if (0 <= iFind)
                strNameOrAddress = strNameOrAddress.Substring(0, iFind);
            // strip of any credentials
            iFind = strNameOrAddress.IndexOf("@");
            if (0 <= iFind)
                strNameOrAddress = strNameOrAddress.Substring(iFind + 1);
            // strip off any port
            iFind = strNameOrAddress.IndexOf(":");
            if (0 <= iFind)
                strNameOrAddress = strNameOrAddress.Substring(0, iFind);
            return strNameOrAddress;
        }

        /// <summary>
        /// Creates an unique Number - collision NOT impossible partion in Ip 12345678345 => port: 1234 iptBit3 1 iptBit4 8 31thBit is zero rest is one
        /// </summary>
        public static uint Address2ID(IPEndPoint ipPoint)
        {
            if (ipPoint == null)
                return 0;
            // Only the low 16 bits of the port are used, matching the ushort parameter.
            return Address2ID(ipPoint.Address, (ushort)(ipPoint.Port & 0xFFFF));
        }

        /// <summary>
        /// Creates an unique Number - collision NOT impossible partion in Ip 12345678345 => port: 1234 iptBit3 1 iptBit4 8 31thBit is zero rest is one
        /// </summary>
        public static uint Address2ID(IPAddress ip, ushort port)
        {
            if (ip == null)
                return 0;
            byte[] ipBytes = ip.GetAddressBytes();
            byte[] portBytes = BitConverter.GetBytes(port);
            return BitConverter.ToUInt32(new byte[] { (byte)(ipBytes[3] ^ portBytes[0]), (byte)(ipBytes[2] ^ portBytes[1]), (byte)((0x80) | ipBytes[0] ^ ipBytes[1]), 0 }, 0);
        }
    }
}
