/*
 * Holds the manager's own copies of camera settings. CamExchangeSettings carries a camera's
 * identity and flags and owns three sub-objects: the streaming connection, the analog input and
 * the 3D position. Each class has two Update forms: one copies every value from another instance
 * of its interface, and the other copies only the properties named in a field list. Create builds
 * a new container from a valid ICamItem through the full Update, and the container's partial
 * Update passes the same field list on to its sub-objects. Field names are matched as exact,
 * case-sensitive property names.
 */
using SmartFrame.Basic;
using System;
using System.Linq;
using System.Windows.Media.Media3D;

namespace SmartFrame.Generics.Manager
{
    /// <summary>
    /// StreamingConnection: implements the streaming connection structure
    /// </summary>
    class StreamingConnection : IStreamingConnection
    {
        public Streaming Protocol { get; set; }
        /// <summary>
        /// Non-null defaults let CreateConnectionString and IsSimilar read a freshly created
        /// connection.
        /// </summary>
        public NetworkAddress NetworkAddress { get; set; } = NetworkAddress.None;
        public int Port { get; set; }
        public string Path { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;

        public string Connection
        {
            get
            {
                // Rebuilt on every read from the current values, so it reflects the latest Update.
                return CamManagerUtil.CreateConnectionString(this);
            }
        }
        public bool Update(IStreamingConnection other)
        {
            if (other == null)
                return false;

            // Copies all six values; a null other leaves the object unchanged and returns false.
            Protocol = other.Protocol;
            NetworkAddress = other.NetworkAddress;
            Port = other.Port;
            Path = other.Path;
            UserName = other.UserName;
            Password = other.Password;
            return true;
        }
        public bool Update(IStreamingConnection other, params string[] fields)
        {
            if (other == null)
                return false;

            try
            {
                // Properties not named keep their values, so fields {"Port"} changes only Port. A
                // null fields array throws inside the try, and the method returns false.
                if (fields.Contains("Protocol"))
                    Protocol = other.Protocol;
                if (fields.Contains("NetworkAddress"))
                    NetworkAddress = other.NetworkAddress;
                if (fields.Contains("Port"))
                    Port = other.Port;
                if (fields.Contains("Path"))
                    Path = other.Path;
                if (fields.Contains("UserName"))
                    UserName = other.UserName;
                if (fields.Contains("Password"))
                    Password = other.Password;
                return true;
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// implements the TV cards
    /// </summary>
    class AnalogConnection : IAnalogConnection
    {
        /// <summary>
        /// S-Video is the input used until an Update sets another pin.
        /// </summary>
        public VideoInputPins InputPin { get; set; } = VideoInputPins.SVideoIn;

        public bool Update(IAnalogConnection other)
        {
            if (other == null)
                return false;

            InputPin = other.InputPin;
            return true;
        }
        public bool Update(IAnalogConnection other, params string[] fields)
        {
            if (other == null)
                return false;

            try
            {
                if (fields.Contains("InputPin"))
                    InputPin = other.InputPin;
                return true;
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// implements the cam position
    /// </summary>
    public class CamPosition : ICamPosition
    {
        public Vector3D Position { get; set; }
        public YawPitchRoll Angles { get; set; }
        public float FieldOfView { get; set; }
        public Vector3D Scaling { get; set; }

        public bool Update(ICamPosition other)
        {
            if (other == null)
                return false;

            Position = other.Position;
            Angles = other.Angles;
            FieldOfView = other.FieldOfView;
            Scaling = other.Scaling;
            return true;
        }
        /// <summary>
        /// Same rule as the partial connection update: only the named vectors, angles and field of
        /// view are replaced.
        /// </summary>
        public bool Update(ICamPosition other, params string[] fields)
        {
            if (other == null)
                return false;

            try
            {
                if (fields.Contains("Position"))
                    Position = other.Position;
                if (fields.Contains("Angles"))
                    Angles = other.Angles;
                if (fields.Contains("FieldOfView"))
                    FieldOfView = other.FieldOfView;
                if (fields.Contains("Scaling"))
                    Scaling = other.Scaling;
                return true;
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// CamExchangeSettings: updatable container for camera management
    /// </summary>
    class CamExchangeSettings : ICamItem, SmartFrame.Generic.Interfaces.HMINamedObject, ICamVendor
    {
        public string DeviceName { get; set; }
        public string Name { get; set; }
        public string HMIName { get; set; }
        public VideoSizeDefinition Format { get; set; } = VideoSizeDefinition.Native;
        /// <summary>
        /// Neither Update copies Key. Create sets it once, so an update cannot move a camera to
        /// another key.
        /// </summary>
        public int Key { get; set; }
        public CamModels Make { get; set; }
        public uint SN { get; set; }
        public bool IsValid { get; set; }
        public bool IsActive { get; set; }
        public IStreamingConnection StreamingIfc { get { return StreamingConnection; } }
        /// <summary>
        /// The three sub-objects stay null until an Update sees a non-null counterpart on the other
        /// item. They are created only here, as the concrete classes of this file, which the casts
        /// in Update rely on.
        /// </summary>
        private IStreamingConnection StreamingConnection { get; set; }
        public IAnalogConnection AnalogIfc { get { return AnalogConnection; } }
        private IAnalogConnection AnalogConnection { get; set; }
        public ICamPosition PositionIfc { get { return CamPosition; } }
        private ICamPosition CamPosition { get; set; }

        public bool Update(ICamItem other)
        {
            if (other == null)
                return false;

            try
            {
                // Format is not copied by either Update, so it keeps its initial Native value.
                HMIName = other.HMIName;
                Make = other.Make;
                Name = other.Name;
                DeviceName = other.DeviceName;
                SN = other.SN;
                IsValid = other.IsValid;
                IsActive = other.IsActive;

                // A null sub-interface on other leaves the matching local object as it is rather
                // than clearing it.
                if (other.StreamingIfc != null)
                {
                    // The as-cast gives null both when nothing exists yet and for a foreign
                    // implementation; in either case a new StreamingConnection takes its place.
                    StreamingConnection _streamingData = StreamingConnection as StreamingConnection;
                    if (_streamingData == null)
                        StreamingConnection = _streamingData = new StreamingConnection();

                    if (!_streamingData.Update(other.StreamingIfc))
                        return false;
                }

                if (other.PositionIfc != null)
                {
                    CamPosition _posData = CamPosition as CamPosition;
                    if (_posData == null)
                        CamPosition = _posData = new CamPosition();

                    if (!_posData.Update(other.PositionIfc))
                        return false;
                }

                if (other.AnalogIfc != null)
                {
                    AnalogConnection _analogData = AnalogConnection as AnalogConnection;
                    if (_analogData == null)
                        AnalogConnection = _analogData = new AnalogConnection();

                    if (!_analogData.Update(other.AnalogIfc))
                        return false;
                }

                return true;
            }
            catch { }

            return false;
        }
        public bool Update(ICamItem other, params string[] fields)
        {
            if (other == null)
                return false;

            // An empty field list means a full update, which is what UpdateCamera gets when it is
            // called without field names.
            if (fields.Count() == 0)
                return Update(other);

            try
            {
                // IsValid and IsActive are not matched here, so a partial update never changes
                // them.
                if (fields.Contains("HMIName"))
                    HMIName = other.HMIName;
                if (fields.Contains("Make"))
                    Make = other.Make;
                if (fields.Contains("DeviceName"))
                    DeviceName = other.DeviceName;
                if (fields.Contains("Name"))
                    Name = other.Name;
                if (fields.Contains("SN"))
                    SN = other.SN;

                if (other.StreamingIfc != null)
                {
                    StreamingConnection _streamingData = StreamingConnection as StreamingConnection;
                    // A missing sub-object gets a full copy rather than a partial one, so none of
                    // its properties is left at the default of a blank object.
                    if (_streamingData == null)
                    {
                        StreamingConnection = _streamingData = new StreamingConnection();
                        _streamingData.Update(other.StreamingIfc);
                    }
                    else if (!_streamingData.Update(other.StreamingIfc, fields))
                        return false;
                }

                if (other.PositionIfc != null)
                {
                    CamPosition _posData = CamPosition as CamPosition;
                    if (_posData == null)
                    {
                        CamPosition = _posData = new CamPosition();
                        _posData.Update(other.PositionIfc);
                    }
                    else if (!_posData.Update(other.PositionIfc, fields))
                        return false;
                }

                if (other.AnalogIfc != null)
                {
                    AnalogConnection _analogData = AnalogConnection as AnalogConnection;
                    if (_analogData == null)
                    {
                        AnalogConnection = _analogData = new AnalogConnection();
                        _analogData.Update(other.AnalogIfc);
                    }
                    else if (!_analogData.Update(other.AnalogIfc, fields))
                        return false;
                }

                return true;
            }
            catch { }

            return false;
        }

        public static CamExchangeSettings Create(ICamItem other)
        {
            // Rejects null and invalid items. Key is set before Update because Update never copies
            // it.
            if (!CamManagerUtil.IsValid(other))
                return null;

            CamExchangeSettings obtain = new CamExchangeSettings { Key = other.Key };

            // A failed copy of any sub-object discards the whole new object.
            if (!obtain.Update(other))
                return null;

            return obtain;
        }
    }
}
