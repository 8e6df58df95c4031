/*
 * Holds one camera's configuration as named values in the settings base class. Values are read
 * through GetValue with per-property defaults and written through SetValue. The same object also
 * serves as its own streaming or analog connection view, chosen by two flags. Create builds an
 * instance from any ICamItem, the two ICamItem Update overloads copy all or selected fields from
 * one, and a third Update aligns position, angles and serial number with a SensorSettings.
 * IsSimilar and CompareSettings compare cameras field by field and report through a
 * CompareTISFResult, while the network address falls back to a value derived from the serial
 * number.
 */
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Generics.Manager;
using SmartFrame.App.Settings;
using SmartFrame.App.Properties;
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public class CameraSettings : BaseSettingsSerializable, ICompareSettings<CameraSettings, CompareTISFResult>, ICamItem, HMINamedObject, ICamVendor, IStreamingConnection, IAnalogConnection
    {
        public CameraSettings(){}

        /// <summary>
        /// Restoring from serialized data is left entirely to the base class.
        /// </summary>
        public CameraSettings(SerializationInfo info, StreamingContext context) : base(info,context){}

        /// <summary>
        /// Put in front of Key to form the fallback display name, e.g. Key 3 gives "CAM-3" before
        /// translation.
        /// </summary>
        public static string DefaultNamePrefix = "CAM-";
        /// <summary>
        /// Shared converter that SerialNumber uses to turn the UInt32 serial into text and back.
        /// </summary>
        public static UInt32HexTypeConverter SerialNoConverter = new UInt32HexTypeConverter();
        /// <summary>
        /// Base address for CalcDefaultAddress: returned as is when no serial is set, otherwise
        /// passed to the helper that derives an address from the serial.
        /// </summary>
        public static NetworkAddress DefSMSCam_IP = new NetworkAddress("192.168.11.101");

        /// <summary>
        /// Copies identity fields from camData, then either the streaming fields or, if there is no
        /// streaming view, the analog input pin, then the position. Streaming wins when both views
        /// exist, so IsAnalogDevice stays false in that case. Any exception, for example from a
        /// null camData or from a camData that is not an ICamVendor, makes the method return null
        /// instead of a partly filled object.
        /// </summary>
        public static CameraSettings Create(ICamItem camData)
        {
            try
            {
                IStreamingConnection streamingIf = camData.StreamingIfc;
                IAnalogConnection analogIf = camData.AnalogIfc;
                ICamPosition positionIf = camData.PositionIfc;

                CameraSettings cam = new CameraSettings();
                cam.Key = camData.Key;
                cam.Make = ((ICamVendor)camData).Make;
                cam.DeviceName = camData.DeviceName;
                cam.HMIName = camData.Name;
                cam.IsActive = camData.IsActive;
                cam.SerialNumberAsUInt32 = camData.SN;
                cam.Format = camData.Format;

                if(streamingIf != null) 
                {
                    cam.Protocol = streamingIf.Protocol;
                    cam.NetworkAddress = streamingIf.NetworkAddress;
                    cam.Port = streamingIf.Port;
                    cam.Path = streamingIf.Path;
                    cam.UserName = streamingIf.UserName;
                    cam.Password = streamingIf.Password;
                    cam.IsStreamingDevice = true;
                }
                else if (analogIf != null)
                {
                    cam.IsAnalogDevice = true;
                    cam.InputPin = analogIf.InputPin;
                }

                if(positionIf != null) 
                {
                    // Angles are taken in degrees from the source's angle set.
                    cam.CameraPosition.Position = positionIf.Position;
                    cam.CameraPosition.Scaling = positionIf.Scaling;
                    cam.CameraPosition.Yaw = positionIf.Angles.Yaw.Deg;
                    cam.CameraPosition.Pitch =positionIf.Angles.Pitch.Deg;
                    cam.CameraPosition.Roll = positionIf.Angles.Roll.Deg;
                    cam.CameraPosition.FieldOfView = positionIf.FieldOfView;
                }

                return cam;
            }
            catch 
            {
            }
            return null;
        }

        /// <summary>
        /// Also serves as the fallback that HMIName returns when no name is stored.
        /// </summary>
        public override string ToString()
        {
            return Brand.Translate(DefaultNamePrefix + Key.ToString());
        }

        #region Settings
        [System.ComponentModel.Browsable(false)]
        public string DeviceName
        {
            // An unset device name reads as this fixed default string rather than empty.
            get { return GetValue("SMS RTSP Source Filter"); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public string HMIName
        {
            get
            {
                // An empty stored name counts as unset and yields the translated prefix-plus-key
                // text, so storing an empty string does not blank the displayed name.
                string val = GetValue(string.Empty);
                if(string.IsNullOrEmpty(val))
                {
                    return ToString();
                }
                return val;
            }
            set
            {
                SetValue(value);
            }
        }
        [System.ComponentModel.Browsable(false)]
        public int Key
        {
            get { return GetValue(default(int)); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public int VideoChannelID
        {
            get { return GetValue(default(int)); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public bool IsActive
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public string SerialNumber
        {
            get
            {
                // The converter's text has its "0x" prefix removed before it is returned.
                return ((UInt32HexTypeConverter)SerialNoConverter).ConvertToString(SerialNumberAsUInt32).Replace("0x", string.Empty);
            }
            set
            {
                // Null, empty or whitespace text stores 0, which makes IsAssigned false.
                SerialNumberAsUInt32 = string.IsNullOrWhiteSpace(value) ? 0 : (UInt32)((UInt32HexTypeConverter)SerialNoConverter).ConvertFromString(value);
            }
        }
        [System.ComponentModel.Browsable(false)]
        public UInt32 SerialNumberAsUInt32
        {
            get { return GetValue((UInt32)0); }
            // The extra names passed with the value are this property and the two properties
            // computed from it.
            set { SetValue(value, "SerialNumberAsUInt32", "SerialNumber", "IsAssigned"); }
        }
        [System.ComponentModel.Browsable(false)]
        public bool IsAssigned
        {
            get
            {
                // A serial of 0 counts as unassigned, matching how the SerialNumber setter treats
                // blank text.
                return SerialNumberAsUInt32 != 0;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public NetworkAddress NetworkAddress
        {
            get
            {
                // The base helper reads the value under either of two keys and is given both the
                // default calculator and the repair function.
                return GetRepairedValue<NetworkAddress>(CalcDefaultAddress, RepairNetworkAddress, "IPCamAddress", "NetworkAddress");
            }
            set
            {
                SetValue(value, "NetworkAddress", "IPCamAddress");
            }
        }

        /// <summary>
        /// Serial 0 gives the fixed base address, and any other serial gives an address computed
        /// from the serial and the base address for the ISF unit type.
        /// </summary>
        private NetworkAddress CalcDefaultAddress()
        {
            if (SerialNumberAsUInt32 == 0)
            {
                return DefSMSCam_IP;
            }
            return CommunicationHelper.CalcIPAddressFromSerial(SerialNumberAsUInt32, DefSMSCam_IP,UnitType.ISF);
        }

        /// <summary>
        /// Turns a stored value of any shape into a NetworkAddress: a string is parsed, an
        /// IPAddress is converted through its text, and a NetworkAddress is kept. The None value of
        /// either type, or any other type, falls back to CalcDefaultAddress.
        /// </summary>
        private NetworkAddress RepairNetworkAddress(object oldValue)
        {
            if (oldValue is string)
            {
                return new NetworkAddress(oldValue.ToString());
            }
            else if (oldValue is IPAddress)
            {
                IPAddress oldIpAddress = oldValue as IPAddress;
                if (IPAddress.None.Equals(oldIpAddress))
                {
                    return CalcDefaultAddress();
                }
                return new NetworkAddress(oldIpAddress.ToString());
            }
            else if (oldValue is NetworkAddress)
            {
                NetworkAddress oldNetworkAddress = oldValue as NetworkAddress;
                if (NetworkAddress.None.Equals(oldNetworkAddress))
                {
                    return CalcDefaultAddress();
                }
                return oldNetworkAddress;
            }
            return CalcDefaultAddress();
        }
        [System.ComponentModel.Browsable(false)]
        public int Port
        {
            // Port 55555 is returned when no port is stored.
            get { return GetValue(() => 55555); }
            set { SetValue(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public CamModels Make
        {
            get { return GetValue(default(CamModels)); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public Streaming Protocol
        {
            get { return GetValue(Streaming.rtsp); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public string Path
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public string UserName
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public string Password
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public string FirmwareVersion
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public CamPositionSettings CameraPosition
        {
            // Create, Update and PositionIfc all work on the object this getter returns, so their
            // changes rely on it being the stored instance rather than a new one on each read.
            get { return GetValue(() => new CamPositionSettings()); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public VideoInputPins InputPin
        {
            get { return GetValue(VideoInputPins.CompositeVideoIn); }
            set { SetValue(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsValid
        {
            get
            {
                // Every instance reports itself as valid; no field is checked.
                return true;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string Name
        {
            get
            {
                return HMIName;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public uint SN
        {
            get
            {
                return SerialNumberAsUInt32;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public VideoSizeDefinition Format
        {
            get { return GetValue(VideoSizeDefinition.Unspecified); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public IStreamingConnection  StreamingIfc
        {
            // The object is its own streaming view only while the streaming flag is set, so Create
            // and IsSimilar see null for any other camera.
            get
            {
                if (!IsStreamingDevice)
                    return null;
                return this;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public ICamPosition PositionIfc
        {
            get
            {
                return CameraPosition;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public IAnalogConnection AnalogIfc
        {
            get
            {
                // Same pattern as StreamingIfc, controlled by the analog flag.
                if (!IsAnalogDevice)
                    return null;
                return this;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string Connection
        {
            get
            {
                // Rebuilt from the current fields on every read.
                return CamManagerUtil.CreateConnectionString(this);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsStreamingDevice
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsAnalogDevice
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }
        #endregion
        #region Interface Implementations

        /// <summary>
        /// Returns null for a null other. Otherwise HasEqualCameras ends true only if IsSimilar
        /// holds and key, HMI name, make and active flag also match, while every other flag keeps
        /// its default.
        /// </summary>
        public CompareTISFResult CompareSettings(CameraSettings other)
        {
            if (other == null)
                return null;

            var result = new CompareTISFResult
            { HasEqualCameras = IsSimilar(other) };

            result.HasEqualCameras = result.HasEqualCameras
                && Key == other.Key
                && HMIName.Equals(other.HMIName)
                && Make.Equals(other.Make)
                && IsActive.Equals(other.IsActive);
            return result;
        }
        #endregion

        /// <summary>
        /// First compares name, serial, device name, both type flags, format and position. Then it
        /// compares only the fields of the connection type in use: address, port, credentials and
        /// path for streaming, or the input pin for analog. The path comparison ignores case, so
        /// "/Live" equals "/live".
        /// </summary>
        internal bool IsSimilar(CameraSettings other)
        {
            if (!Name.Equals(other.Name)
                || SerialNumberAsUInt32 != other.SN
                || !DeviceName.Equals(other.DeviceName)
                || !IsStreamingDevice.Equals(other.IsStreamingDevice)
                || !IsAnalogDevice.Equals(other.IsAnalogDevice)
                || !Format.Equals(other.Format)
                || !CameraPosition.Equals(other.CameraPosition))
                return false;

            if (IsStreamingDevice)
            {
                if (!NetworkAddress.Equals(other.NetworkAddress)
                    || !Port.Equals(other.Port)
                    || !UserName.Equals(other.UserName)
                    || !Password.Equals(other.Password)
                    || !Path.ToLower().Equals(other.Path.ToLower()))
                    return false;
            }
            else if (IsAnalogDevice)
            {
                if (!InputPin.Equals(other.InputPin))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Makes the same checks through the interface views, where each type flag must match
        /// whether the other exposes that view. Position is checked last, and an other without a
        /// position view passes that check.
        /// </summary>
        internal bool IsSimilar(ICamItem other)
        {
            if (!Name.Equals(other.Name)
                || SerialNumberAsUInt32 != other.SN
                || !DeviceName.Equals(other.DeviceName)
                || !IsStreamingDevice.Equals(other.StreamingIfc != null)
                || !IsAnalogDevice.Equals(other.AnalogIfc != null)
                || !Format.Equals(other.Format))
                return false;

            if (IsStreamingDevice)
            {
                if (!NetworkAddress.Equals(other.StreamingIfc.NetworkAddress)
                    || !Port.Equals(other.StreamingIfc.Port)
                    || !UserName.Equals(other.StreamingIfc.UserName)
                    || !Password.Equals(other.StreamingIfc.Password)
                    || !Path.ToLower().Equals(other.StreamingIfc.Path.ToLower()))
                    return false;
            }
            else if (IsAnalogDevice)
            {
                if (!InputPin.Equals(other.AnalogIfc.InputPin))
                    return false;
            }
            return other.PositionIfc == null || CameraPosition.Equals(other.PositionIfc);
        }

        /// <summary>
        /// Copies name, make, serial, format and active flag. Connection fields are copied only
        /// when this camera already has the matching type flag, because the flags themselves are
        /// never copied. Returns false for null input, for any exception such as a failed cast, or
        /// when the position update reports failure, and fields set before that point stay changed.
        /// </summary>
        public bool Update(ICamItem other)
        {
            if (other == null)
                return false;

            try
            {
                HMIName = ((HMINamedObject)other).HMIName;
                Make = ((ICamVendor)other).Make;
                SerialNumberAsUInt32 = other.SN;
                Format = other.Format;
                IsActive = other.IsActive;

                if (other.StreamingIfc != null && IsStreamingDevice)
                {
                    var streamingIfc = other.StreamingIfc;
                    Protocol = streamingIfc.Protocol;
                    NetworkAddress = streamingIfc.NetworkAddress;
                    Port = streamingIfc.Port;
                    Path = streamingIfc.Path;
                    UserName = streamingIfc.UserName;
                    Password = streamingIfc.Password;
                }

                if (other.PositionIfc != null)
                    if (!CameraPosition.Update(other.PositionIfc))
                        return false;

                if (other.AnalogIfc != null && IsAnalogDevice)
                {
                    InputPin = other.AnalogIfc.InputPin;
                }

                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// With no field names this is the full Update; otherwise a value is copied only if its
        /// property name is listed, and "Name" is accepted for HMIName. Streaming fields here do
        /// not need IsStreamingDevice, but the input pin still needs IsAnalogDevice. The position
        /// update's result is not checked, so the method returns true unless an exception occurs.
        /// </summary>
        public bool Update(ICamItem other, params string[] fields)
        {
            if (other == null)
                return false;

            if (!fields.Any())
                return Update(other);

            try
            {
                if (fields.Contains("HMIName") || fields.Contains("Name"))
                    HMIName = ((HMINamedObject)other).HMIName;
                if (fields.Contains("Make"))
                    Make = ((ICamVendor)other).Make;
                if (fields.Contains("SN"))
                    SerialNumberAsUInt32 = other.SN;
                if (fields.Contains("Format"))
                    Format = other.Format;
                if (fields.Contains("IsActive"))
                    IsActive = other.IsActive;

                if (other.StreamingIfc != null)
                {
                    var streamingIfc = other.StreamingIfc;
                    if (fields.Contains("Protocol"))
                        Protocol = streamingIfc.Protocol;
                    if (fields.Contains("NetworkAddress"))
                        NetworkAddress = streamingIfc.NetworkAddress;
                    if (fields.Contains("Port"))
                        Port = streamingIfc.Port;
                    if (fields.Contains("Path"))
                        Path = streamingIfc.Path;
                    if (fields.Contains("UserName"))
                        UserName = streamingIfc.UserName;
                    if (fields.Contains("Password"))
                        Password = streamingIfc.Password;
                }

                // Only the listed position fields are copied.
                if (other.PositionIfc != null)
                    CameraPosition.Update(other.PositionIfc, fields);

                if (other.AnalogIfc != null && IsAnalogDevice
                    && fields.Contains("InputPin"))
                {
                    InputPin = other.AnalogIfc.InputPin;
                }

                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The sensor matches when its key or its serial equals this camera's serial; with no match
        /// it returns false and changes nothing. The result tells whether any value moved beyond
        /// its tolerance: more than 0.5 in position distance, more than 1 in yaw, more than 0.1 in
        /// pitch.
        /// </summary>
        internal bool Update(SensorSettings s)
        {
            if (SN != s.Key
                && SN != s.SerialNumberAsUInt32)
            {
                return false;
            }

            bool hasModifiedValue = false;
            // E.g. old (0,0,0) and new (0.3,0.3,0) are about 0.42 apart, so no change is reported,
            // yet the new position is still stored on the next line.
            if (((System.Windows.Media.Media3D.Vector3D)(CameraPosition.Position - s.Position)).Length > 0.5)
            {
                hasModifiedValue = true;
            }
            CameraPosition.Position = (System.Windows.Media.Media3D.Vector3D)s.Position;

            // Yaw and pitch are overwritten only beyond tolerance, e.g. yaw 10 against angle 10.8
            // keeps 10.
            if (Math.Abs(CameraPosition.Yaw - s.Angle) > 1)
            {
                hasModifiedValue = true;
                CameraPosition.Yaw = s.Angle;
            }
            if (Math.Abs(CameraPosition.Pitch - s.Elevation) > 0.1)
            {
                hasModifiedValue = true;
                CameraPosition.Pitch = s.Elevation;
            }
            // When the match came through the sensor key and the sensor carries a nonzero serial,
            // that serial replaces this one, e.g. SN 5 equal to key 5 with sensor serial 700
            // becomes 700.
            if (SN == s.Key
                && s.SerialNumberAsUInt32 != 0)
            {
                SerialNumberAsUInt32 = s.SerialNumberAsUInt32;
                hasModifiedValue = true;
            }

            return hasModifiedValue;
        }
    }
}
