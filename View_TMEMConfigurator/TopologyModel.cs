/*
 * Wraps a sensor or a TMIB settings object in a view-model that gives both one common set of
 * properties for a topology editor. The abstract base holds UI-only flags for connection state,
 * validation and dragging. TopologySensor and TopologyTMIB forward most properties to their
 * wrapped settings object and raise PropertyChanged only when the value differs. Each subclass
 * also relays every PropertyChanged event of its wrapped object under the same name. Some setters
 * cascade: a new serial number recomputes the network address, and the sensor's device-type setter
 * rewrites the alive flag, the server flag and the topology mapping.
 */
using System;
using System.Net;

using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Members that consult topology data read the TISF property, which both subclass constructors
    /// set.
    /// </summary>
    public abstract class TopologyDevice : INotifyPropertyChangedImpl, IDisposable
    {
        // common properties
        public abstract int Key { get; set; }
        public abstract string Name { get; set; }
        public abstract UnitType UnitType { get; set; }
        public abstract bool IsTMIB { get; }
        public abstract bool IsMoxa { get; }
        /// <summary>
        /// Derived from the two abstract flags. A TopologySensor reports false for both, so it is
        /// always a sensor. A TopologyTMIB is never one, because IsTMIB is true even when IsMoxa is
        /// true.
        /// </summary>
        public bool IsSensor { get { return !IsTMIB && !IsMoxa; } }
        public abstract bool IsActive { get; set; }
        public virtual bool SupportStreamTargets { get; set; }
        public abstract bool IsServer { get; set; }
        public abstract bool IsAliveDevice { get; set; }
        public abstract CommunicationHelper.DeviceType DeviceType { get; set; }
        public abstract CommunicationHelper.DeviceType TopologyType { get; }
        public abstract string SerialNumber { get; set; }
        public abstract uint TargetDeviceID { get; set; }
        public abstract IPAddress TargetIPAddress { get; set; }
        public abstract ushort TargetPort { get; set; }
        public abstract NetworkAddress NetworkAddress { get; set; }
        public abstract ushort Port { get; set; }

        /// <summary>
        /// In the base these are plain auto-properties. TopologySensor maps them to positions 0 to
        /// 9 of its StreamsTargets and ignores sets.
        /// </summary>
        public virtual StreamTargetsSettings Stream0 { get; set; }
        public virtual StreamTargetsSettings Stream1 { get; set; }
        public virtual StreamTargetsSettings Stream2 { get; set; }
        public virtual StreamTargetsSettings Stream3 { get; set; }
        public virtual StreamTargetsSettings Stream4 { get; set; }
        public virtual StreamTargetsSettings Stream5 { get; set; }
        public virtual StreamTargetsSettings Stream6 { get; set; }
        public virtual StreamTargetsSettings Stream7 { get; set; }
        public virtual StreamTargetsSettings Stream8 { get; set; }
        public virtual StreamTargetsSettings Stream9 { get; set; }

        /// <summary>
        /// By default these return empty strings and discard writes. Only TopologyTMIB gives them
        /// real storage.
        /// </summary>
        public virtual string Path { get { return string.Empty; } set { } }
        public virtual string UserName { get { return string.Empty; } set { } }
        public virtual string Password { get { return string.Empty; } set { } }
        public TISFSettings TISF { get; set; }

        // optional properties of this class
        bool isConnected;
        /// <summary>
        /// TopologySensor reads this flag to decide whether a serial-number change may recompute
        /// the network address.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected != value)
                {
                    isConnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }

        /// <summary>
        /// This flag and the two validity flags below start as true, so a device counts as valid
        /// until some code marks it otherwise. isSubnetValid starts as false.
        /// </summary>
        private bool isSerialUnique = true;
        public bool IsSerialUnique {
            get { return isSerialUnique; }
            set {
                if (isSerialUnique != value)
                {
                    isSerialUnique = value;
                    NotifyPropertyChanged("IsSerialUnique");
                }
            }
        }

        private bool isNetworkAddressValid = true;
        public bool IsNetworkAddressValid
        {
            get { return isNetworkAddressValid; }
            set
            {
                if (isNetworkAddressValid != value)
                {
                    isNetworkAddressValid = value;
                    NotifyPropertyChanged("IsNetworkAddressValid");
                }
            }
        }

        private bool isPortValid = true;
        public bool IsPortValid
        {
            get { return isPortValid; }
            set
            {
                if (isPortValid != value)
                {
                    isPortValid = value;
                    NotifyPropertyChanged("IsPortValid");
                }
            }
        }
       
        bool isSubnetValid;
        public bool IsSubnetValid
        {
            get { return isSubnetValid; }
            set
            {
                if (isSubnetValid != value)
                {
                    isSubnetValid = value;
                    NotifyPropertyChanged("IsSubnetValid");
                }
            }
        }

        /// <summary>
        /// Setting this to true acts as a pulse. The field becomes true and a change is raised,
        /// then the recursive assignment sets it back to false and raises a second change. After
        /// the call the property reads false, and setting false while it is false does nothing.
        /// </summary>
        bool notifyAvailableIPs;
        public bool NotifyAvailableIPs
        {
            get { return notifyAvailableIPs; }
            set
            {
                if (notifyAvailableIPs != value)
                {
                    notifyAvailableIPs = value;
                    NotifyPropertyChanged("NotifyAvailableIPs");
                    NotifyAvailableIPs = false;
                }                
            }
        }

        bool isDragging = false;
        public bool IsDragging {
            get {
                return isDragging;
            }
            set {
                if (isDragging != value)
                {
                    isDragging = value;
                    NotifyPropertyChanged("IsDragging");
                }
            }
        }
        #region IDisposable Support
        /// <summary>
        /// Subclasses test this flag before calling the base Dispose, which is the point where it
        /// becomes true.
        /// </summary>
        protected bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    /// <summary>
    /// View-model over a SensorSettings object. Device-type lookups and writes go through
    /// TISF.Topology, keyed by the sensor's Key.
    /// </summary>
    public class TopologySensor : TopologyDevice
    {
        private SensorSettings sensor;
        public SensorSettings Sensor
        {
            get { return sensor; }
            set
            {
                if (sensor != value)
                {
                    sensor = value;
                    NotifyPropertyChanged("Sensor");
                }
            }
        }
        /// <summary>
        /// The key comes from the wrapped sensor, and assignments are ignored.
        /// </summary>
        public override int Key { get { return Sensor.Key; } set { } }
        public override string Name
        {
            // The getter reads the field and the setter writes through the property, but both
            // reach the same SensorSettings object. The name shown is its HMIName.
            get { return sensor.HMIName; }
            set
            {
                if (sensor.HMIName != value)
                {
                    Sensor.HMIName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Returns the mapping exactly as stored. DeviceType, below, reports a folded form of the
        /// same value.
        /// </summary>
        public override CommunicationHelper.DeviceType TopologyType { get { return this.TISF.Topology.getSensorDevType(Key); } }

        public override CommunicationHelper.DeviceType DeviceType
        {
            get
            {
                // Folds UDP_ETHERNET and BROADCAST into ETHERNET, so a sensor stored as
                // UDP_ETHERNET reads back as ETHERNET.
                CommunicationHelper.DeviceType res = this.TISF.Topology.getSensorDevType(Key);
                if (CommunicationHelper.DeviceType.UDP_ETHERNET == res ||
                    CommunicationHelper.DeviceType.BROADCAST == res)
                    res = CommunicationHelper.DeviceType.ETHERNET;
                return res;
            }
            set
            {
                CommunicationHelper.DeviceType deviceType = value;
                bool isServer = IsServer;
                // AdjustConnectionType may replace both the requested type and the server flag to
                // suit the unit type, passing them by reference.
                CommunicationHelper.AdjustConnectionType(UnitType, ref deviceType, ref isServer);
                // A sensor attached to a valid TMIB is always Ethernet. It counts as alive only if
                // that TMIB's unit type is ALIVESTICK, and an alive sensor then cannot be a
                // server. Without a TMIB, any Ethernet or UDP Ethernet type marks the sensor as
                // alive.
                if (Sensor.isConnectedToTMIB && TISF.validTMIBKey(Sensor.TMIB))
                {
                    deviceType = CommunicationHelper.DeviceType.ETHERNET;
                    IsAliveDevice = UnitType.ALIVESTICK == TISF.TMIBs[Sensor.TMIB].UnitType;
                    if (IsAliveDevice)
                        isServer = false;
                }
                else
                    IsAliveDevice = (deviceType == CommunicationHelper.DeviceType.ETHERNET ||
                        deviceType == CommunicationHelper.DeviceType.UDP_ETHERNET);
                // Alive devices are always stored as UDP_ETHERNET.
                if (IsAliveDevice)
                    deviceType = CommunicationHelper.DeviceType.UDP_ETHERNET;
                // The comparison uses the folded getter. A non-alive sensor stored as BROADCAST
                // that is assigned ETHERNET compares equal, so it stays BROADCAST. An alive sensor
                // always compares UDP_ETHERNET against the folded ETHERNET, so it rewrites the
                // mapping and notifies on every assignment.
                if (DeviceType != deviceType)
                {
                    this.TISF.Topology.SensorToDeviceMapping[Key] = deviceType;
                    NotifyPropertyChanged("DeviceType");
                }
                // Written even when the type did not change, because the adjustment or the alive
                // rule may have changed the server flag.
                IsServer = isServer;
            }
        }

        /// <summary>
        /// The unit type belongs to the sensor settings, and assignments are ignored.
        /// </summary>
        public override UnitType UnitType { get { return Sensor.UnitType; } set { } }
        public override bool IsTMIB { get { return false; } }
        public override bool IsMoxa { get { return false; } }
        public override bool IsActive
        {
            get { return Sensor.IsActive; }
            set
            {
                if (Sensor.IsActive != value)
                {
                    Sensor.IsActive = value;
                    NotifyPropertyChanged("IsActive");
                    // SupportStreamTargets is derived, so it is announced together with the flags
                    // that feed its bindings.
                    NotifyPropertyChanged("SupportStreamTargets");
                }
            }
        }
        public override bool IsServer
        {
            get { return Sensor.IsServer; }
            set
            {
                if (Sensor.IsServer != value)
                {
                    Sensor.IsServer = value;
                    NotifyPropertyChanged("IsServer");
                    NotifyPropertyChanged("SupportStreamTargets");
                }
            }
        }

        public override string SerialNumber
        {
            get { return Sensor.SerialNumber; }
            set
            {
                if (Sensor.SerialNumber != value)
                {
                    // The test compares the untrimmed value. Assigning " 123 " when "123" is
                    // stored therefore counts as a change: it stores "123" again and notifies.
                    Sensor.SerialNumber = (value != null) ? value.Trim() : value;
                    NotifyPropertyChanged("SerialNumber");
                    // While connected, the address is kept. Otherwise it is recomputed from the
                    // numeric serial, the current address and the unit type.
                    if (!IsConnected)
                        NetworkAddress = CommunicationHelper.CalcIPAddressFromSerial(
                            Sensor.SerialNumberAsUInt32, NetworkAddress, UnitType);
                }
            }
        }
        public override uint TargetDeviceID
        {
            get { return Sensor.TargetDeviceID; }
            set
            {
                if (Sensor.TargetDeviceID != value)
                {
                    Sensor.TargetDeviceID = value;
                    NotifyPropertyChanged("TargetDeviceID");
                }
            }
        }

        public override IPAddress TargetIPAddress
        {
            get { return Sensor.TargetIPAddress; }
            set
            {
                // The test compares references, so a new IPAddress instance with the same address
                // still counts as a change and raises a notification.
                if (!object.ReferenceEquals(Sensor.TargetIPAddress, value))
                {
                    Sensor.TargetIPAddress = value;
                    NotifyPropertyChanged("TargetIPAddress");
                }
            }
        }
        public override ushort TargetPort
        {
            get { return Sensor.TargetPort; }
            set
            {
                if (Sensor.TargetPort != value)
                {
                    Sensor.TargetPort = value;
                    NotifyPropertyChanged("TargetPort");
                }
            }
        }
        public override bool SupportStreamTargets
        {
            get
            { 
                // True only for the listed unit types when the sensor is alive. HVROI also
                // requires that the sensor is not a server, so an alive HVROI server yields false.
                // Assignments are ignored.
                if ((UnitType.HVROI == UnitType && !IsServer && IsAliveDevice) ||
                    (UnitType.ROIONLY == UnitType && IsAliveDevice) ||
                    (UnitType.ROI_TILT == UnitType && IsAliveDevice) ||
                    (UnitType.M060 == UnitType && IsAliveDevice) ||
                    (UnitType.A040 == UnitType && IsAliveDevice))
                    return true;
                return false;
            }
            set { }
        }

        /// <summary>
        /// Each stream property reads a fixed position, 0 to 9, of the sensor's StreamsTargets.
        /// </summary>
        public override StreamTargetsSettings Stream0 { get { return Sensor.StreamsTargets[0]; } set { } }
        public override StreamTargetsSettings Stream1 { get { return Sensor.StreamsTargets[1]; } set { } }
        public override StreamTargetsSettings Stream2 { get { return Sensor.StreamsTargets[2]; } set { } }
        public override StreamTargetsSettings Stream3 { get { return Sensor.StreamsTargets[3]; } set { } }
        public override StreamTargetsSettings Stream4 { get { return Sensor.StreamsTargets[4]; } set { } }
        public override StreamTargetsSettings Stream5 { get { return Sensor.StreamsTargets[5]; } set { } }
        public override StreamTargetsSettings Stream6 { get { return Sensor.StreamsTargets[6]; } set { } }
        public override StreamTargetsSettings Stream7 { get { return Sensor.StreamsTargets[7]; } set { } }
        public override StreamTargetsSettings Stream8 { get { return Sensor.StreamsTargets[8]; } set { } }
        public override StreamTargetsSettings Stream9 { get { return Sensor.StreamsTargets[9]; } set { } }

        public override NetworkAddress NetworkAddress
        {
            get { return Sensor.NetworkAddress; }
            set
            {
                // Null is ignored, so a null result from CalcIPAddressFromSerial leaves the
                // current address in place.
                if (Sensor.NetworkAddress != value && value != null)
                {
                    Sensor.NetworkAddress = value;
                    NotifyPropertyChanged("NetworkAddress");
                }
            }
        }

        public override ushort Port
        {
            get { return Sensor.Port; }
            set
            {
                if (Sensor.Port != value)
                {
                    Sensor.Port = value;
                    NotifyPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// The TopologyType setter assigns this flag. SupportStreamTargets depends on it and is
        /// announced with it.
        /// </summary>
        public override bool IsAliveDevice
        {
            get { return Sensor.IsAliveDevice; }
            set
            {
                if (Sensor.IsAliveDevice != value)
                {
                    Sensor.IsAliveDevice = value;
                    NotifyPropertyChanged("IsAliveDevice");
                    NotifyPropertyChanged("SupportStreamTargets");
                }
            }
        }

        /// <summary>
        /// Both arguments are required. The sensor's events are relayed from here on, until
        /// Dispose.
        /// </summary>
        public TopologySensor(SensorSettings sensor, TISFSettings tisf)
        {
            if (sensor == null)
                throw new ArgumentNullException("sensor");
            if (tisf == null)
                throw new ArgumentNullException("tisf");

            Sensor = sensor;
            TISF = tisf;
            Sensor.PropertyChanged += Sensor_PropertyChanged;
        }

        private void Sensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Forwards each property name unchanged, so changes made directly on SensorSettings
            // reach bindings to this wrapper.
            NotifyPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Uses Name, which is the sensor's HMIName.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region IDisposable Support
        /// <summary>
        /// Unsubscribes before calling the base. The base sets disposedValue, so the check only
        /// passes on the first call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Sensor.PropertyChanged -= Sensor_PropertyChanged;
            }

            base.Dispose(disposing);
        }
        #endregion
    }

    /// <summary>
    /// View-model over a TMIBSettings object. A TMIB always reports ETHERNET as its device type.
    /// </summary>
    public class TopologyTMIB : TopologyDevice
    {
        private TMIBSettings tmib;
        public TMIBSettings TMIB
        {
            get { return tmib; }
            set
            {
                if (tmib != value)
                {
                    tmib = value;
                    NotifyPropertyChanged("TMIB");
                }
            }
        }
        public override int Key { get { return TMIB.Key; } set { } }
        public override string Name
        {
            get { return TMIB.HMIName; }
            set
            {
                if (TMIB.HMIName != value)
                {
                    TMIB.HMIName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// A unit-type change clears the alive flag and reapplies AdjustConnectionType. Only the
        /// adjusted server flag is kept. UnitType is announced last, after the IsAliveDevice and
        /// IsServer notifications.
        /// </summary>
        public override UnitType UnitType
        {
            get { return TMIB.UnitType; }
            set
            {
                if (TMIB.UnitType != value)
                {
                    TMIB.UnitType = value;
                    IsAliveDevice = false;
                    CommunicationHelper.DeviceType deviceType = DeviceType;
                    bool isServer = IsServer;
                    CommunicationHelper.AdjustConnectionType(UnitType, ref deviceType, ref isServer);
                    IsServer = isServer;
                    NotifyPropertyChanged("UnitType");
                }
            }
        }
        public override bool IsTMIB { get { return true; } }
        /// <summary>
        /// Only MOXA_ONCELL counts, so MOXA_NPORT and MOXA_NE4110A units report false.
        /// </summary>
        public override bool IsMoxa { get { return UnitType == UnitType.MOXA_ONCELL; } }
        public override bool IsActive
        {
            get { return TMIB.IsActive; }
            set
            {
                if (TMIB.IsActive != value)
                {
                    TMIB.IsActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }
        public override bool IsServer
        {
            get { return TMIB.IsServer; }
            set
            {
                if (TMIB.IsServer != value)
                {
                    TMIB.IsServer = value;
                    NotifyPropertyChanged("IsServer");
                }
            }
        }
        /// <summary>
        /// The lookup is keyed by the TMIBSettings object itself, not by Key.
        /// </summary>
        public override CommunicationHelper.DeviceType TopologyType { get { return TISF.Topology.getTMIBDevType(TMIB); } }
        /// <summary>
        /// The getter is fixed to ETHERNET. The setter only applies the server flag that
        /// AdjustConnectionType produces, and it writes no mapping and raises no DeviceType change.
        /// </summary>
        public override CommunicationHelper.DeviceType DeviceType
        {
            get { return CommunicationHelper.DeviceType.ETHERNET; }
            set
            {
                CommunicationHelper.DeviceType deviceType = value;
                bool isServer = IsServer;
                CommunicationHelper.AdjustConnectionType(UnitType, ref deviceType, ref isServer);
                IsServer = isServer;
            }
        }
 
        public override string SerialNumber
        {
            get { return TMIB.SerialNumber; }
            set
            {
                if (TMIB.SerialNumber != value)
                {
 					// Trimmed like the sensor's serial. Unlike the sensor, the network address is
 					// recomputed whether or not the device is connected.
 					tmib.SerialNumber = (value != null) ? value.Trim() : value;
                    NotifyPropertyChanged("SerialNumber");
                    NetworkAddress = CommunicationHelper.CalcIPAddressFromSerial(TMIB.SerialNumberAsUint, NetworkAddress, UnitType);
                }
            }
        }
        public override uint TargetDeviceID
        {
            get { return TMIB.TargetDeviceID; }
            set
            {
                if (TMIB.TargetDeviceID != value)
                {
                    TMIB.TargetDeviceID = value;
                    NotifyPropertyChanged("TargetDeviceID");
                }
            }
        }

        public override IPAddress TargetIPAddress
        {
            get { return TMIB.TargetIPAddress; }
            set
            {
                // Compares references, as in TopologySensor, so an equal address held in a new
                // instance still notifies.
                if (!object.ReferenceEquals(TMIB.TargetIPAddress, value))
                {
                    TMIB.TargetIPAddress = value;
                    NotifyPropertyChanged("TargetIPAddress");
                }
            }
        }
        public override ushort TargetPort
        {
            get { return TMIB.TargetPort; }
            set
            {
                if (TMIB.TargetPort != value)
                {
                    TMIB.TargetPort = value;
                    NotifyPropertyChanged("TargetPort");
                }
            }
        }

        public override NetworkAddress NetworkAddress
        {
            get { return TMIB.NetworkAddress; }
            set
            {
                if (TMIB.NetworkAddress != value && value != null)
                {
                    TMIB.NetworkAddress = value;
                    NotifyPropertyChanged("NetworkAddress");
                }
            }
        }

        public override ushort Port
        {
            // Backed by TMIB.Port16. The port shifter in TopologyDeviceControl reads this value as
            // the base of its four-port block.
            get { return TMIB.Port16; }
            set
            {
                if (TMIB.Port != value)
                {
                    TMIB.Port16 = value;
                    NotifyPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// Path, UserName and Password have real storage only here. Sensors return the base's empty
        /// strings.
        /// </summary>
        public override string Path
        {
            get { return TMIB.Path; }
            set
            {
                if (TMIB.Path != value)
                {
                    TMIB.Path = value;
                    NotifyPropertyChanged("Path");
                }
            }
        }

        public override string UserName
        {
            get { return TMIB.UserName; }
            set
            {
                if (TMIB.UserName != value)
                {
                    TMIB.UserName = value;
                    NotifyPropertyChanged("UserName");
                }
            }
        }

        public override string Password
        {
            get { return TMIB.Password; }
            set
            {
                if (TMIB.Password != value)
                {
                    TMIB.Password = value;
                    NotifyPropertyChanged("Password");
                }
            }
        }
        public override bool IsAliveDevice
        {
            get { return TMIB.IsAliveDevice; }
            set
            {
                if (TMIB.IsAliveDevice != value)
                {
                    TMIB.IsAliveDevice = value;
                    NotifyPropertyChanged("IsAliveDevice");
                }
            }
        }

        /// <summary>
        /// Both arguments are required. The TMIB's events are relayed from here on, until Dispose.
        /// </summary>
        public TopologyTMIB(TMIBSettings tmib, TISFSettings tisf)
        {
            if (tmib == null)
                throw new ArgumentNullException("tmib");
            if (tisf == null)
                throw new ArgumentNullException("tisf");

            TMIB = tmib;
            TISF = tisf;
            TMIB.PropertyChanged += TMIB_PropertyChanged;
        }

        private void TMIB_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        #region IDisposable Support
        /// <summary>
        /// Unsubscribes before the base sets disposedValue, which makes repeated calls harmless.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                TMIB.PropertyChanged -= TMIB_PropertyChanged;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
