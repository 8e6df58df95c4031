/*
 * Describes how to reach a network camera stream (protocol, address, port, path and credentials)
 * and builds its connection URL from those parts. Every property is kept in the base class's keyed
 * value store and read back with a built-in default, so a new or partially deserialised object
 * still yields usable values. Picking a camera model from the shared static model list overwrites
 * protocol, address, port, path and make with that model's preset. The Update overloads copy an
 * IStreamingConnection into this object either entirely or only for the named fields.
 */
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Generics.Manager;
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Module;
using SmartFrame.Modules.File.Video;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module.File
    {
    [Serializable, TypeConverter(typeof(PropertySorter)), TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public class StreamSettings : BaseSettingsSerializable, IStreamingConnection, ICamVendor
        {
        const string AuthenticationCategory = "Authentication";
        const string CameraModelCategory = "CameraModel";
        const string ConnectionCategory = "Connection";
        string connectionString = string.Empty;
               
        [Browsable(false)]
        new public static List<SmartFrame.App.Settings.StreamDeviceSettings> CamModels { get; set; }

        /// <summary>
        /// Case-sensitive linear search that returns the first model whose name matches, or null
        /// for a blank name or when nothing matches; CamModels must not be null.
        /// </summary>
        private SmartFrame.App.Settings.StreamDeviceSettings getModel(string name)
            {
            if (!string.IsNullOrWhiteSpace(name))
                {
                foreach (var val in CamModels)
                    {
                    if (name.Equals(val.Name))
                        return val;
                    }
                }
            return null;
            }

        public StreamSettings() { }

        /// <summary>
        /// Sets the standard port for the chosen protocol, so true gives rtsp on 554 and false
        /// gives http on 80.
        /// </summary>
        public StreamSettings(bool isRtsp)
            {
            if (isRtsp)
                {
                this.Protocol = StreamingProtocols.rtsp;
                this.Port = 554; //rtsp standard
                }
            else
                {
                this.Protocol = StreamingProtocols.http;//http standard
                this.Port = 80;
                }
            }

        /// <summary>
        /// Serialisation constructor; the stored values are restored by the base class.
        /// </summary>
        public StreamSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [PropertyOrder(11),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), AuthenticationCategory, "Username", "Username"),
            RefreshProperties(RefreshProperties.All)]
        public string Username
            {
            get { return GetValue<string>(string.Empty, "Username"); }
            set { SetValue(value, "Username"); }
            }

        [Browsable(false)]
        public string UserName { get => Username; }

        [PropertyOrder(12),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), AuthenticationCategory, "Password", "Password"),
            PasswordPropertyText(true), RefreshProperties(RefreshProperties.All)]
        public string Password
            {
            get { return GetValue<string>(string.Empty, "Password"); }
            set { SetValue(value, "Password"); }
            }

        [PropertyOrder(20),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), CameraModelCategory, "CameraVendor", "Make"),
            ReadOnly(true), RefreshProperties(RefreshProperties.All)]
        public SmartFrame.Generics.Manager.CamModels Make
            {
            // Read-only in the grid because it is filled from the selected camera model's preset.
            get { return GetValue<SmartFrame.Generics.Manager.CamModels>(SmartFrame.Generics.Manager.CamModels.Unknown, "Make"); }
            set { SetValue(value, "Make"); }
            }

        [PropertyOrder(21),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), CameraModelCategory, "CamModel", "CamModel"),
            ReadOnly(false), RefreshProperties(RefreshProperties.All), TypeConverter(typeof(SmartFrame.Generics.Manager.StreamDeviceNameConverter))]
        public string CamModel
            {
            get { return GetValue<string>("Unknown", "CamModel"); }
            set
                {
                // Re-selecting the current model returns early, so fields the user edited
                // afterwards are not overwritten by the preset again.
                if (value == CamModel)
                    return;
                SetValue(value, "CamModel");
                if (null == StreamSettings.CamModels)
                    return;
                // An unknown model name keeps the new name but leaves protocol, address, port,
                // path and make as they were.
                var model = getModel(value);
                if (null != model)
                    {
                    Protocol = MJPEGCamConnectionSettings.StreamingProtocolsFrom(model.Protocol);
                    NetworkAddress = (NetworkAddress)model.NetworkAddress.Clone();
                    // The preset port is cast to ushort.
                    Port = (ushort)model.Port;
                    Path = model.Path;
                    Make = model.Make;
                    }
                }
            }

        [PropertyOrder(22),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), CameraModelCategory, "Protocol", "Protocol"),
            RefreshProperties(RefreshProperties.All)]
        public StreamingProtocols Protocol
            {
            // Defaults to rtsp, matching the default port of 554.
            get { return GetValue<StreamingProtocols>(StreamingProtocols.rtsp, "Protocol"); }
            set { SetValue(value, "Protocol"); }
            }

        [Browsable(false)]
        Streaming IStreamingConnection.Protocol { get => MJPEGCamConnectionSettings.Streaming(this.Protocol); }

        [PropertyOrder(31),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), CameraModelCategory, "NetworkAddress", "NetworkAddress", TypeConverter = typeof(NetworkAddressConverter)),
            RefreshProperties(RefreshProperties.All)]
        public NetworkAddress NetworkAddress
            {
            // Stored as text under the key "IPAddress" and parsed again on every read, falling
            // back to "localhost".
            get { return NetworkAddress.Parse(GetValue<string>("localhost", "IPAddress")); }
            set { SetValue(value.ToString(), "IPAddress"); }
            }

        [PropertyOrder(33),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), ConnectionCategory, "Port", "Port"),
            RefreshProperties(RefreshProperties.All)]
        public ushort Port
            {
            get { return GetValue<ushort>(554, "Port"); }
            set { SetValue(value, "Port"); }
            }

        [Browsable(false)]
        int IStreamingConnection.Port { get => Port; }

        [PropertyOrder(34),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), ConnectionCategory, "Path", "Path"),
            RefreshProperties(RefreshProperties.All)]
        public string Path
            {
            // Defaults to "h264" when no path has been stored.
            get { return GetValue<string>("h264", "Path"); }
            set { SetValue(value, "Path"); }
            }

        [PropertyOrder(41),
            HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), ConnectionCategory, "URL", "ConnectionString"),
            RefreshProperties(RefreshProperties.All)]
        public string ConnectionString { get => Connection; }

        [Browsable(false)]
        public string Connection { get => CamManagerUtil.CreateConnectionString(this); }

        /// <summary>
        /// Copies all six connection fields and returns false only for a null source. A port of
        /// 8080 stays 8080, zero or a negative port becomes 0, and a port above 65535 throws an
        /// overflow exception out of this method.
        /// </summary>
        public bool Update(IStreamingConnection other)
            {
            if (null == other)
                return false;
            Protocol = MJPEGCamConnectionSettings.StreamingProtocolsFrom(other.Protocol);
            NetworkAddress = other.NetworkAddress;
            Port = other.Port > 0 ? Convert.ToUInt16(other.Port) : (ushort)0;
            Path = other.Path;
            Username = other.UserName;
            Password = other.Password;
            return true;
            }

        /// <summary>
        /// Copies only the named fields. Names must match exactly, including "UserName" with a
        /// capital N unlike the Username property; an empty list copies nothing and returns true.
        /// </summary>
        public bool Update(IStreamingConnection other, params string[] fields)
            {
            if (null == other)
                return false;
            try
                {
                if (fields.Contains("Protocol"))
                    Protocol = MJPEGCamConnectionSettings.StreamingProtocolsFrom(other.Protocol);
                if (fields.Contains("NetworkAddress"))
                    NetworkAddress = other.NetworkAddress;
                if (fields.Contains("Port"))
                    Port = other.Port > 0 ? Convert.ToUInt16(other.Port) : (ushort)0;
                if (fields.Contains("Path"))
                    Path = other.Path;
                if (fields.Contains("UserName"))
                    Username = other.UserName;
                if (fields.Contains("Password"))
                    Password = other.Password;
                return true;
                }
            catch { }
            return false;
            }
        }
    }
