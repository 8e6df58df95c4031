/*
 * Holds the settings for one REST server connection entry and shows them in a property grid under
 * localized categories. Each stored property reads and writes through the inherited
 * GetValue/SetValue under a string key, and passes a fallback value to GetValue. ClientID is not
 * stored: it is computed from NetworkAddress each time it is read. The constructors write address,
 * port, channel and serial one after another through the same setters.
 */
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.HW.REST;
using System.Runtime.Serialization;
using SFGEN = SmartFrame.Generic;

namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// One entry of the list that RESTSettings.ClientConnectionSettingsList edits. The
    /// serialization constructor and the Dictionary known type let it round-trip through the base
    /// class's serializable storage.
    /// </summary>
    [Serializable]
    [LocalizableDisplayNameAttribute("HMIRESTServerSettings", typeof(HMIRESTServerSettings))]
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    [KnownType(typeof(Dictionary<string, object>))]
    public class HMIRESTServerSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// Category names passed to the localization attributes. ChannelCategory also serves as the
        /// storage key of Channel.
        /// </summary>
        private const string RESTServerConnectionCategory = "RESTServerConnection";
        private const string RESTServerAuthenticationCategory = "Authentication";
        private const string ChannelCategory = "Channel";
        [LocalizableCategoryAttribute(RESTServerConnectionCategory, typeof(HMIRESTServerSettings))]
        [LocalizableDescriptionAttribute("RESTServerIPAddress", typeof(HMIRESTServerSettings))]
        [LocalizableDisplayNameAttribute("RESTServerIPAddress", typeof(HMIRESTServerSettings))]
        [Browsable(true)]
        [ReadOnly(false)]
        public string NetworkAddress
        {
            // Stored under the key "IPAddress", not under the property name, so the key must stay
            // as it is for existing saved settings to load.
            get { return GetValue("192.168.11.100", "IPAddress"); }
            set { SetValue(value, "IPAddress"); }
        }

        [LocalizableCategoryAttribute(RESTServerConnectionCategory, typeof(HMIRESTServerSettings))]
        [LocalizableDescriptionAttribute("RESTServerIPPort", typeof(HMIRESTServerSettings))]
        [LocalizableDisplayNameAttribute("RESTServerIPPort", typeof(HMIRESTServerSettings))]
        [Browsable(true)]
        [ReadOnly(false)]
        public uint Port
        {
            // Stored under "Port" with a fallback of 80 when nothing is stored.
            get { return GetValue<uint>(80, "Port"); }
            set { SetValue(value, "Port"); }
        }

        [LocalizableCategoryAttribute(RESTServerConnectionCategory, typeof(HMIRESTServerSettings))]
        [LocalizableDescriptionAttribute("RESTServerPath", typeof(HMIRESTServerSettings))]
        [LocalizableDisplayNameAttribute("RESTServerPath", typeof(HMIRESTServerSettings))]
        [Browsable(true)]
        [ReadOnly(false)]
        public string Path
        {
            get { return GetValue(string.Empty, "Path"); }
            set { SetValue(value, "Path"); }
        }

        [LocalizableCategoryAttribute(RESTServerAuthenticationCategory, typeof(HMIRESTServerSettings))]
        [LocalizableDescriptionAttribute("RESTServerUserName", typeof(HMIRESTServerSettings))]
        [LocalizableDisplayNameAttribute("RESTServerUserName", typeof(HMIRESTServerSettings))]
        [Browsable(true)]
        [ReadOnly(false)]
        public string UserName
        {
            get { return GetValue(string.Empty, "UserName"); }
            set { SetValue(value, "UserName"); }
        }

        [LocalizableCategoryAttribute(RESTServerAuthenticationCategory, typeof(HMIRESTServerSettings))]
        [LocalizableDescriptionAttribute("RESTServerPassword", typeof(HMIRESTServerSettings))]
        [LocalizableDisplayNameAttribute("RESTServerPassword", typeof(HMIRESTServerSettings))]
        [Browsable(true)]
        [ReadOnly(false)]
        public string Password
        {
            get { return GetValue(string.Empty, "Password"); }
            set { SetValue(value, "Password"); }
        }

        [LocalizableCategoryAttribute(RESTServerConnectionCategory, typeof(HMIRESTServerSettings))]
        [LocalizableDescriptionAttribute("RESTServerClientID", typeof(HMIRESTServerSettings))]
        [LocalizableDisplayNameAttribute("RESTServerClientID", typeof(HMIRESTServerSettings))]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(false)]
        [ReadOnly(false)]
        public uint ClientID
        {
            // Derived from NetworkAddress through RESTClient.GetKey. IPAddress.Parse throws on a
            // null or unparsable address, and the catch then makes the getter return 0. The setter
            // discards any assigned value.
            get
            {
                try
                {
                    return RESTClient.GetKey(IPAddress.Parse(NetworkAddress));
                }
                catch { } ;
                return 0;
            }
            set { }
        }

        [LocalizableCategoryAttribute(ChannelCategory, typeof(HMIRESTServerSettings))]
        [LocalizableDescriptionAttribute(typeof(HMIRESTServerSettings), ChannelCategory)]
        [LocalizableDisplayNameAttribute(typeof(HMIRESTServerSettings), ChannelCategory)]
        [Browsable(true)]
        public int Channel
        {
            // Uses the "Channel" category string as its storage key, with a fallback of 1.
            get { return GetValue(1, ChannelCategory); }
            set { SetValue(value, ChannelCategory); }
        }

        [Browsable(false)]
        [TypeConverter(typeof(HexTypeConverter))]
        public uint DeviceSerial
        {
            // Hidden from the grid and shown as hex. It falls back to 0 when no serial is stored.
            get { return GetValue((uint)0, "DeviceSerial"); }
            set { SetValue(value, "DeviceSerial"); }
        }

        public HMIRESTServerSettings() : base()
        {
        }

        /// <summary>
        /// Only the address, port, bus and serial are stored, in that order. The parameterless base
        /// constructor runs implicitly.
        /// </summary>
        public HMIRESTServerSettings(string ipAddress, uint port, bool isClient, int assumedUMRRID, int bus, uint serialNumber = 0)
        {
            NetworkAddress = ipAddress;
            Port = port;
            Channel = bus;
            DeviceSerial = serialNumber;
        }
        /// <summary>
        /// A null, empty or whitespace ip becomes the string form of IPAddress.None, and isClient
        /// is passed as port == 0. For example, (id, 2, serial) with the defaults gives the None
        /// address, port 0, channel 2 and that serial.
        /// </summary>
        public HMIRESTServerSettings(uint id,int bus, uint serialNumber, string ip="", uint port = 0) : this(
            string.IsNullOrWhiteSpace(ip) ? IPAddress.None.ToString() : ip,
            port, port==0, 0 ,bus, serialNumber)
        {
            ClientID = id;
        }

        /// <summary>
        /// Deserialization constructor. All restoring of stored values is left to the base
        /// constructor.
        /// </summary>
        public HMIRESTServerSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {

        }

        
    }
}
