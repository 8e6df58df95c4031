using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Module;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Generics.Manager;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings
{
    /// <summary>
    /// This class is supplied to the Camera Manager to describe what streaming function the camera is using.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public class StreamDeviceSettings : BaseSettingsSerializable, ICamItem, HMINamedObject, ICamVendor, IStreamingConnection
    {
        /// <summary>
        /// Name of the Camera Model used in <see cref="HMIPropertyAttribute"/>.
        /// </summary>
        public const string CamModelCategory = "CameraModel";

        /// <summary>
        /// Kept private, unlike CamModelCategory, so only this class groups its connection
        /// properties under this name.
        /// </summary>
        private const string ConnectionCategory = "CameraConnection";

        /// <summary>
        /// Constructor
        /// </summary>
        public StreamDeviceSettings()
            : base()
        {
            // Assigning Generic runs the Make setter, so a new instance starts with that maker's
            // default address, protocol, port and path, unless Generic equals the getter default
            // and the setter returns early.
            Make = CamModels.Generic;
        }

        /// <summary>
        /// Deserializes this class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public StreamDeviceSettings(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        /// <summary>
        /// The Camera Model given by the user. The user is able to name each camera unique to the system.
        /// </summary>
        [HMIProperty(ifcType: typeof(IStreamingConnection), HMIGroup: CamModelCategory, HMIName: CamModelCategory, HMIDescription: nameof(Name))]
        [PropertyOrder(10)]
        [RefreshProperties(RefreshProperties.All)]
        public string Name
        {
            // An unset name reads as an empty string, never null.
            get { return GetValue(defaultValue: string.Empty); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The name of the camera's maker.
        /// </summary>
        [HMIProperty(ifcType: typeof(IStreamingConnection), HMIGroup: CamModelCategory, HMIName: "CameraVendor", HMIDescription: nameof(Make))]
        [PropertyOrder(11)]
        [RefreshProperties(RefreshProperties.All)]
        public CamModels Make
        {
            // The getter default differs from the Generic maker set in the constructor; it only
            // shows for an instance whose stored value is missing, such as one deserialized
            // without it.
            get { return GetValue(defaultValue: CamModels.Zebra_FIXS); }
            set
            {
                // Returning early keeps a repeated assignment of the same maker from overwriting
                // the user's address, protocol, port and path with defaults.
                if (Make == value)
                    return;

                SetValue(value);
                // Make is already stored, so the defaults are looked up for the new maker;
                // protocol is set before port and path because their defaults depend on it.
                NetworkAddress = CamManagerUtil.DefaultIP(Make);
                Protocol = CamManagerUtil.DefaultProtocol(Make);
                // Reads Protocol back after it was assigned, so the port default matches the
                // maker's protocol rather than the previous one.
                Port = CamManagerUtil.DefaultPort(Protocol, Make);
                Path = CamManagerUtil.DefaultStreamPath(Protocol, Make);
            }
        }

        /// <summary>
        /// Protocol being used to support streaming.
        /// </summary>
        [HMIProperty(ifcType: typeof(IStreamingConnection), HMIGroup: ConnectionCategory, HMIName: nameof(Protocol), HMIDescription: nameof(Protocol))]
        [PropertyOrder(12)]
        [RefreshProperties(RefreshProperties.All)]
        public Streaming Protocol
        {
            // NONE is the default, which makes IsValid false until a protocol is chosen directly
            // or through a maker.
            get { return GetValue(defaultValue: Streaming.Unknown); }
            set
            {
                // Returning early keeps a repeated assignment of the same protocol from resetting
                // the port, path and device name.
                if (Protocol == value)
                    return;

                SetValue(value);
                // Port and path defaults depend on both protocol and maker, so a protocol change
                // resets any port or path the user typed earlier.
                Port = CamManagerUtil.DefaultPort(Protocol, Make);
                Path = CamManagerUtil.DefaultStreamPath(Protocol, Make);
                // Only the protocol setter updates the device name; a maker change reaches it only
                // if the maker's default protocol differs from the current one.
                DeviceName = CamManagerUtil.DefaultDeviceName(value);
            }
        }

        /// <summary>
        /// Dot format string of the camera's IP Address.
        /// </summary>
        [HMIProperty(ifcType: typeof(IStreamingConnection), HMIGroup: ConnectionCategory, HMIName: nameof(NetworkAddress), HMIDescription: nameof(NetworkAddress),
            TypeConverter = typeof(NetworkAddressConverter))]
        [PropertyOrder(13)]
        [RefreshProperties(RefreshProperties.All)]
        public NetworkAddress NetworkAddress
        {
            // NetworkAddress.None is returned until an address is set, either directly or through
            // a maker change.
            get { return GetValue(defaultValue: NetworkAddress.None); }
            set { SetValue(value); }
        }

        /// <summary>
        /// TCP Port number of the camera.
        /// </summary>
        [HMIProperty(ifcType: typeof(IStreamingConnection), HMIGroup: ConnectionCategory, HMIName: nameof(Port), HMIDescription: nameof(Port),
            TypeConverter = typeof(IPPortConverter))]
        [PropertyOrder(14)]
        [RefreshProperties(RefreshProperties.All)]
        public int Port
        {
            // Zero is also what an invalid port is stored as, so zero cannot tell "never set" from
            // "rejected".
            get { return GetValue(defaultValue: 0); }
            // A port that IsValuePort rejects is stored as zero instead of being rejected, so
            // callers never see an exception from this setter.
            set { SetValue(CamManagerUtil.IsValuePort(value) ? value : 0); }
        }

        /// <summary>
        /// URL path of the camera stream. This is combined with network address and port to create the path for the camera to use.
        /// </summary>
        [HMIProperty(ifcType: typeof(IStreamingConnection), HMIGroup: ConnectionCategory, HMIName: nameof(Path), HMIDescription: nameof(Path))]
        [PropertyOrder(15)]
        [RefreshProperties(RefreshProperties.All)]
        public string Path
        {
            // Like Name, an unset path reads as empty, and Connection is built from it as is.
            get { return GetValue(defaultValue: ""); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Complete address path to the camera, instead of the individual portions.
        /// </summary>
        [HMIProperty(ifcType: typeof(IStreamingConnection), HMIGroup: ConnectionCategory, HMIName: "URL", HMIDescription: "Connection")]
        [PropertyOrder(19)]
        [RefreshProperties(RefreshProperties.All)]
        public string Connection { get { return CamManagerUtil.CreateConnectionString(this); } }

        /// <summary>
        /// Windows named device to use when establishing a connection to the source.
        /// </summary>
        [Browsable(false)]
        public string DeviceName { get { return GetValue(defaultValue: "SMS RTSP Source Filter"); } set { SetValue(value); } }

        /// <summary>
        /// Name of this camera definition.
        /// </summary>
        [Browsable(false)]
        public string HMIName { get { return Name; } }

        /// <summary>
        /// Key to identify this camera definition. Always zero.
        /// </summary>
        [Browsable(false)]
        public int Key { get { return 0; } }

        /// <summary>
        /// Serial number of the camera. Not used by streaming protocols. Set it to number of zero.
        /// </summary>
        [Browsable(false)]
        public uint SN { get { return 0; } }

        /// <summary>
        /// Indicates if the camera is being used in the system. Always set to true.
        /// </summary>
        [Browsable(false)]
        public bool IsActive { get { return true; } }

        /// <summary>
        /// Credentials, username, to use for authentication. None used.
        /// </summary>
        [Browsable(false)]
        public string UserName { get { return string.Empty; } }

        /// <summary>
        /// Credentials, password, to use for authentication. None used.
        /// </summary>
        [Browsable(false)]
        public string Password { get { return string.Empty; } }

        /// <summary>
        /// Indicates if the camera configuration is valid. <see cref="CamManagerUtil.CameraConfigurationMessage(ICamItem)"/> to find out what is wrong.
        /// </summary>
        [Browsable(false)]
        public bool IsValid
        {
            get
            {
                // Only the protocol is checked; an empty address, zero port or empty path still
                // counts as valid here.
                return Protocol != Streaming.Unknown;
            }
        }

        /// <summary>
        /// Store the camera's desired frame size that can be supported by the streaming protocol.
        /// </summary>
        [Browsable(false)]
        public VideoSizeDefinition Format { get { return VideoSizeDefinition.Unspecified; } }

        /// <summary>
        /// Camera streaming definition.
        /// </summary>
        [Browsable(false)]
        public IStreamingConnection StreamingIfc { get { return this; } }

        /// <summary>
        /// Camera positioning controls. PTZ. Not supported.
        /// </summary>
        [Browsable(false)]
        public ICamPosition PositionIfc { get { return null; } }

        /// <summary>
        /// Camera hardware analog settings for auto exposure.
        /// </summary>
        [Browsable(false)]
        public IAnalogConnection AnalogIfc { get { return null; } }
    }
}
