/*
 * Settings of one network camera connection, kept as named values through the base class's
 * GetValue and SetValue, where each getter passes the default used while nothing is stored. The
 * local protocol and model enums are translated to and from the shared Streaming and CamModels
 * enums: protocols by explicit switches, models by matching member names. The Update overloads
 * take the model from a vendor, or copy chosen connection fields from another
 * IStreamingConnection.
 */
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generics.Manager;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Protocols of the older camera settings (StreamSettings, the legacy StreamDeviceSettings).
    /// </summary>
    public enum StreamingProtocols
    {
        none,
        http,
        rtsp,
    }

    /// <summary>
    /// Makers of the network cameras the MJPEG handler reads; named like their CamModels.
    /// </summary>
    public enum MJPEGCamModels
    {
        Unknown,
        Axis,
        Foscam,
        Mobotix,
        Vivotek,
        Generic,
    }

    /// <summary>
    /// Connection of the single MJPEG/RTSP network camera of VideoSettings.
    /// </summary>
    [Serializable]
    public class MJPEGCamConnectionSettings : BaseSettingsSerializable, IStreamingConnection
    {
        public MJPEGCamConnectionSettings()
        {
        }

        /// <summary>
        /// Constructor used when deserializing; info and context go to the base class.
        /// </summary>
        public MJPEGCamConnectionSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public MJPEGCamModels CamModel
        {
            // Unknown until a model is set or taken over by Update(ICamVendor).
            get { return GetValue(MJPEGCamModels.Unknown); }
            set { SetValue(value); }
        }

        public StreamingProtocols Protocol
        {
            // Defaults to http; a stored none is shown through the interface as Streaming.Unknown.
            get { return GetValue(StreamingProtocols.http); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The interface sees the shared enum, translated from the local Protocol on each read,
        /// e.g. rtsp gives Streaming.rtsp and none gives Streaming.Unknown.
        /// </summary>
        SmartFrame.Generics.Manager.Streaming IStreamingConnection.Protocol => Streaming(Protocol);

        public NetworkAddress NetworkAddress
        {
            // Kept as text under the key "IPAddress", so every read parses it again; with nothing
            // stored, "localhost" is parsed.
            get { return NetworkAddress.Parse(GetValue("localhost", "IPAddress")); }
            set { SetValue(value.ToString(), "IPAddress"); }
        }

        public int Port
        {
            // Defaults to port 80.
            get { return GetValue(80); }
            set { SetValue(value); }
        }

        public string Path
        {
            // Path, UserName and Password all default to an empty string.
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public string UserName
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Masks the text when the property is shown in a property grid.
        /// </summary>
        [PasswordPropertyText(true)]
        public string Password
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public bool UseProxy
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Built anew on every read from the current field values.
        /// </summary>
        public string Connection => CamManagerUtil.CreateConnectionString(this);

        /// <summary>
        /// Takes the camera model from the maker of other.
        /// </summary>
        public bool Update(ICamVendor other)
        {
            // A null vendor changes nothing and reports false.
            if (other == null)
                return false;
            // Matched by member name, so a make with no member of the same name here sets Unknown.
            CamModel = MJPEGCamModelsFrom(other.Make);
            return true;
        }

        public bool Update(IStreamingConnection other)
        {
            // Copies the six connection fields; CamModel and UseProxy are left as they are.
            return Update(other, nameof(Protocol), nameof(NetworkAddress), nameof(Port), nameof(Path), nameof(UserName), nameof(Password));
        }

        /// <summary>
        /// Copies the named connection fields of other; false for null or a failed copy.
        /// </summary>
        public bool Update(IStreamingConnection other, params string[] fields)
        {
            // A null source changes nothing and reports false.
            if (other == null)
                return false;
            // Fields are matched by exact name; names not listed are skipped and unknown names are
            // ignored. If an assignment throws, the fields set before it stay changed and false is
            // returned.
            try
            {
                if (fields.Contains(nameof(Protocol)))
                    Protocol = StreamingProtocolsFrom(other.Protocol);
                if (fields.Contains(nameof(NetworkAddress)))
                    NetworkAddress = other.NetworkAddress;
                if (fields.Contains(nameof(Port)))
                    Port = other.Port;
                if (fields.Contains(nameof(Path)))
                    Path = other.Path;
                if (fields.Contains(nameof(UserName)))
                    UserName = other.UserName;
                if (fields.Contains(nameof(Password)))
                    Password = other.Password;
                return true;
            }
            catch { }
            return false;
        }

        public static SmartFrame.Generics.Manager.Streaming Streaming(StreamingProtocols protocol)
        {
            switch (protocol)
            {
                case StreamingProtocols.http:
                    return SmartFrame.Generics.Manager.Streaming.http;
                case StreamingProtocols.rtsp:
                    return SmartFrame.Generics.Manager.Streaming.rtsp;
                // none, and any value not listed, gives Streaming.Unknown.
                default:
                    return SmartFrame.Generics.Manager.Streaming.Unknown;
            }
        }

        /// <summary>
        /// The RTSP variants (UDP, TCP) all become rtsp.
        /// </summary>
        public static StreamingProtocols StreamingProtocolsFrom(SmartFrame.Generics.Manager.Streaming protocol)
        {
            // The mapping loses detail: RTSP_UDP and RTSP_TCP both become rtsp, so translating
            // back gives Streaming.rtsp.
            switch (protocol)
            {
                case SmartFrame.Generics.Manager.Streaming.http:
                    return StreamingProtocols.http;
                case SmartFrame.Generics.Manager.Streaming.rtsp:
                case SmartFrame.Generics.Manager.Streaming.RTSP_UDP:
                case SmartFrame.Generics.Manager.Streaming.RTSP_TCP:
                    return StreamingProtocols.rtsp;
                default:
                    return StreamingProtocols.none;
            }
        }

        public static MJPEGCamModels MJPEGCamModelsFrom(SmartFrame.Generics.Manager.CamModels make)
        {
            MJPEGCamModels model;
            // Parsed from the shared member's name, e.g. Generic maps to Generic; a name missing
            // here gives Unknown.
            return Enum.TryParse(make.ToString(), out model) ? model : MJPEGCamModels.Unknown;
        }

        public static SmartFrame.Generics.Manager.CamModels CamModels(MJPEGCamModels model)
        {
            SmartFrame.Generics.Manager.CamModels make;
            // The reverse lookup, by name; Unknown when CamModels has no member of that name.
            return Enum.TryParse(model.ToString(), out make) ? make : SmartFrame.Generics.Manager.CamModels.Unknown;
        }
    }
}
