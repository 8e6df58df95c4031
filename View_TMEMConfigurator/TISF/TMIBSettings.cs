/*
 * Holds the persisted settings of one bus interface unit, a COM_HUB or a Moxa, for the
 * configurator: its identity, map position, network endpoint, serial channel setup and relay
 * mapping matrices. Most properties read and write through the base class's GetValue/SetValue,
 * which return the given default or factory result when nothing is stored. Several values are
 * derived rather than stored: Bus and the sensor interface server address come from DeviceID, the
 * serial number comes from NetworkAddress, and HMIName falls back to ToString. The UnitType setter
 * rewrites Port16 before storing the new type. CompareSettings checks a fixed set of fields
 * against another instance and reports any difference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using LEDPage = SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings.LEDPage;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF {
    /// <summary>
    /// Serves both as a REST/Ethernet client endpoint and as a comparable settings object;
    /// CompareSettings below supplies the ICompareSettings result.
    /// </summary>
    [Serializable]
    public class TMIBSettings : SmartFrame.App.Settings.BaseSettingsSerializable, SmartFrame.App.Forms.Connection.IRESTClient, SmartFrame.App.Forms.Connection.IEthernetClient, SmartFrame.Basic.ICompareSettings<TMIBSettings, CompareTISFResult>, SmartFrame.Generic.Interfaces.HMINamedObject {
        /// <summary>
        /// Backing field of ClientID. Writing this field directly skips the HMIName change
        /// notification that the ClientID setter raises.
        /// </summary>
        [Browsable(false)]
        public uint clientID;

        #region general settings

        /// <summary>
        /// Unique identifier of this instance.
        /// </summary>
        [Browsable(false)]
        public int Key {
            // The default 0 is what is returned while no value has been stored for this property.
            get => GetValue(0);
            set => SetValue(value);
        }

        /// <summary>
        /// TRUE=> is relevant and do an action
        /// </summary>
        [Browsable(false)]
        public bool IsActive {
            get => GetValue(true);
            set => SetValue(value);
        }

        /// <summary>
        /// Name of the COM-Hub Device, which should be displayed in the HMI.
        /// </summary>
        [Browsable(false)]
        public string HMIName {
            // An empty or unset stored name falls back to ToString, so a COM_HUB with DeviceID 50
            // and no name shows as "COM HUB-3".
            get {
                var name = GetValue(string.Empty);
                return string.IsNullOrEmpty(name) ? ToString() : name;
            }
            set => SetValue(value);
        }

        /// <summary>
        /// Position of the TMIB object on the map.
        /// </summary>
        [Browsable(false)]
        public Point Position {
            get => GetValue(() => new Point(0.0, 0.0));
            set => SetValue(value);
        }

        /// <summary>
        /// Bus address of this Device in the bus hierarchy.
        /// valid values are in the range of 48 up to 51.
        /// </summary>
        [Browsable(false)]
        public ushort DeviceID {
            // The default is read from the static DefaultDeviceID each time the getter runs, so
            // changing that static field changes the result for every instance that has no stored
            // DeviceID.
            get => GetValue(DefaultDeviceID);
            set => SetValue(value);
        }

        /// <summary>
        /// Maps the four IDs starting at DefaultDeviceID to buses 1 to 4, and any ID outside that
        /// window to bus 1. With the default of 48, ID 50 gives 1 + (50 - 48) = 3, while 47 and 52
        /// both give 1.
        /// </summary>
        public static int BusNr(int deviceID) {
            return DefaultDeviceID > deviceID || DefaultDeviceID + 4 <= deviceID ? 1 : 1 + (deviceID - DefaultDeviceID);
        }

        [Browsable(false)]
        public int Bus => BusNr(DeviceID);

        [Browsable(false)]
        public UnitType UnitType {
            get => GetValue(UnitType.COM_HUB);
            // Only COM_HUB and Moxa are accepted; any other value returns without storing anything
            // or raising a notification.
            set {
                if (value != UnitType.COM_HUB && value != UnitType.Moxa)
                    return;
                // The switch reads the stored type before SetValue runs, so it sees the old type.
                // Going from COM_HUB or MOXA_NPORT to Moxa sets Port16 to 4000, and going from
                // Moxa to COM_HUB sets it back to 80. Setting the same type again leaves the port
                // unchanged.
                switch (UnitType) {
                case UnitType.MOXA_NPORT:
                case UnitType.COM_HUB:
                    if (value == UnitType.Moxa)
                        Port16 = 4000;
                    break;

                case UnitType.Moxa:
                    if (value != UnitType.Moxa)
                        Port16 = 80;
                    break;
                }
                SetValue(value);
            }
        }

        public bool IsComHub => UnitType == UnitType.COM_HUB;
        public bool IsMoxa => UnitType == UnitType.Moxa;

        public int MaxNofSubServers => MaxConnectedSubservers(UnitType);
        public int MaxNofSensors => MaxConnectedSensors(UnitType);

        /// <summary>
        /// Moxa allows 4 sensors, MOXA_NPORT and COM_HUB allow 12 each, and every other type allows
        /// none.
        /// </summary>
        public static int MaxConnectedSensors(UnitType type) {
            switch (type) {
            case UnitType.Moxa:
                return 4;

            case UnitType.MOXA_NPORT:
                return 12;

            case UnitType.COM_HUB:
                return 12;

            default:
                return 0;
            }
        }

        /// <summary>
        /// Returns 0 for a null proxy or for a proxy that is not a TMIB sensor; otherwise applies
        /// the per-type limits from the overload above.
        /// </summary>
        public static int MaxConnectedSensors(DataPro.Commander.DeviceProxy tmib) {
            if (tmib?.isTMIBSensor != true)
                return 0;
            return MaxConnectedSensors(tmib.UnitType);
        }

        /// <summary>
        /// A COM_HUB gets no subservers; every other type gets the same count as its sensor limit,
        /// for example 4 for a Moxa.
        /// </summary>
        public static int MaxConnectedSubservers(UnitType type) {
            return UnitType.COM_HUB == type
                       ? 0
                       : MaxConnectedSensors(type);
        }

        #region check unit settings for software configurator

        public bool canConnectUnitForType(UnitType sensorType) {
            return UnitConnections.canConnectUnit2TMIB(UnitType, sensorType);
        }

        /// <summary>
        /// Applies the checks in order, and the first decisive one wins. The type rule between this
        /// unit's type and sensorType must allow the connection. Without a proxy, or with a proxy
        /// of unknown type, the answer is true. A proxy that is not a TMIB sensor gives false. If
        /// no sensor can be resolved from sHWPar, or its IsSMv2 flag is undefined, the answer is
        /// true. Otherwise the device status decides, and a missing status counts as compatible.
        /// </summary>
        public bool canConnectUnit(UnitType sensorType, SmartFrame.Modules.DataPro.Commander.DeviceProxy tmib = null, SmartFrame.Modules.DataPro.Commander.DeviceProxy sHWPar = null) {
            if (!canConnectUnitForType(sensorType))
                return false;

            if (tmib == null || tmib.UnitType == UnitType.Unknown)
                return true;
            if (!tmib.isTMIBSensor)
                return false;

            var sensor = sHWPar != null ? DeviceProxyUtil.TMSensor(sHWPar) : null;
            if (sensor == null || !sensor.IsSMv2.IsDefined)
                return true;

            return DeviceProxyUtil.TMIBStatus(tmib)?.IsCompatibleToSensor(sensorType, (bool)sensor.IsSMv2) ?? true;
        }

        #endregion check unit settings for software configurator

        #endregion general settings

        #region network settings

        public uint ClientID {
            get => clientID;
            // HMIName can depend on the client, so the HMI is told to refresh it whenever the ID
            // changes.
            set {
                clientID = value;
                NotifyPropertyChanged("HMIName");
            }
        }

        /// <summary>
        /// The stored setting may hold either a string or a NetworkAddress, and both are accepted.
        /// If it is neither, the value is read again through GetValue with the parsed default
        /// address and rebuilt from its string form.
        /// </summary>
        NetworkAddress getNetworkValue(string settingName, string defValue) {
            var tmp = get(settingName, defValue);
            if (tmp is string)
                return new NetworkAddress(tmp as string);
            if (tmp is NetworkAddress)
                return tmp as NetworkAddress;
            return new NetworkAddress(GetValue(() => HMIConverter.getIPAddress(defValue), settingName).ToString());
        }

        /// <summary>
        /// IP address that is used for contacting with this TMIB device unit.
        /// </summary>
        [Browsable(false)]
        public NetworkAddress NetworkAddress {
            get => getNetworkValue("IPAddress", "192.168.11.100");
            // Stores the string form under the explicit key "IPAddress", which is the key the
            // getter reads. SerialNumber is derived from this address, so its change is announced
            // too. A null value throws at ToString.
            set {
                SetValue(value.ToString(), "IPAddress");
                NotifyPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Port that is used for contacting with this TMIB device unit.
        /// </summary>
        [Browsable(false)]
        public int Port => Port16;

        /// <summary>
        /// Port that is used for contacting with this TMIB device unit.
        /// </summary>
        [Browsable(false)]
        public ushort Port16 {
            // Defaults to 80. The UnitType setter overwrites this value when switching to or from
            // Moxa.
            get => GetValue(() => (ushort)80);
            set => SetValue(value);
        }

        [Browsable(false)]
        public virtual string Path {
            get => GetValue("api/v1");
            set => SetValue(value);
        }

        [Browsable(false)]
        public virtual string UserName {
            get => GetValue(string.Empty);
            set => SetValue(value);
        }

        [Browsable(false)]
        public virtual string Password {
            get => GetValue(string.Empty);
            set => SetValue(value);
        }

        /// <summary>
        /// IP address which is used for the COMHUB interface network.
        /// </summary>
        [Browsable(false)]
        public IPAddress SDLCNetworkComHubIP {
            get => GetValue(() => HMIConverter.getIPAddress("192.168.11.100"));
            set => SetValue(value);
        }

        /// <summary>
        /// IP address, which is used for the SDLC network.
        /// </summary>
        [Browsable(false)]
        public IPAddress SDLCNetworkSDLCIP {
            get => GetValue(() => HMIConverter.getIPAddress("192.168.11.101"));
            set => SetValue(value);
        }

        /// <summary>
        /// subnet mask, which is used for the SDLC network.
        /// </summary>
        [Browsable(false)]
        public IPAddress SubnetMaskSDLC {
            get => GetValue(() => SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings.DefSubnetMask);
            set => SetValue(value);
        }

        /// <summary>
        /// gateway, which is used for the SDLC network.
        /// </summary>
        [Browsable(false)]
        public IPAddress GatewaySDLC {
            get => GetValue(() => SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings.DefGateway);
            set => SetValue(value);
        }

        /// <summary>
        /// If this unit is IsServer, then this is the active unit for the SDLC, otherwise its only a client via ETH connected.
        /// </summary>
        [Browsable(false)]
        public bool IsServer {
            get => GetValue(true);
            set => SetValue(value);
        }

        /// <summary>
        /// TRUE=> TMIB device is present in the network.
        /// </summary>
        [Browsable(false)]
        public bool IsAliveDevice {
            get => GetValue(false);
            set => SetValue(value);
        }

        /// <summary>
        /// The TMID is the device ID of the node to which messages are destinated.
        /// </summary>
        [Browsable(false)]
        public uint TargetDeviceID {
            get => GetValue(() => 16777217u);
            set => SetValue(value);
        }

        /// <summary>
        /// The IP-Address is the address of the node to which messages are to be sent.
        /// </summary>
        [Browsable(false)]
        public IPAddress TargetIPAddress {
            get => GetValue(HMIConverter.getIPAddress("192.168.11.1"));
            set => SetValue(value);
        }

        /// <summary>
        /// The port to which messages are to be sent. <b>SMS-C</b> devices are communicated at ActiveSensorEnvBusData.TargetPort = 55555.
        /// </summary>
        [Browsable(false)]
        public ushort TargetPort {
            get => GetValue(() => (ushort)55555);
            set => SetValue(value);
        }

        /// <summary>
        /// IP address of TMIB activating the SDLC bus for sensors connected to the SMS-C.
        /// </summary>
        static readonly Dictionary<int, NetworkAddress> SensorInterfaceServerIPAddressMapping = new Dictionary<int, NetworkAddress> {
            { 48, NetworkAddress.Parse("192.168.11.100") },
            { 49, NetworkAddress.Parse("192.168.11.3") },
            { 50, NetworkAddress.Parse("192.168.11.4") },
            { 51, NetworkAddress.Parse("192.168.11.5") }
        };

        /// <summary>
        /// Used only when UnitType is Moxa. MOXA_NPORT and COM_HUB both use the table above.
        /// </summary>
        static readonly Dictionary<int, NetworkAddress> SensorInterfaceServerIPAddressMappingMoxa = new Dictionary<int, NetworkAddress> {
            { 48, NetworkAddress.Parse("192.168.11.248") },
            { 49, NetworkAddress.Parse("192.168.11.249") },
            { 50, NetworkAddress.Parse("192.168.11.250") },
            { 51, NetworkAddress.Parse("192.168.11.251") }
        };

        [Browsable(false)]
        public NetworkAddress SensorInterfaceServerIPAddress {
            get {
                // The getter has a side effect: an out-of-range DeviceID is written back as 48
                // before the lookup. Because both tables cover exactly IDs 48 to 51, the indexer
                // lookup then cannot miss.
                if ((48 > DeviceID) || ((51 < DeviceID)))
                    DeviceID = 48;
                return UnitType != UnitType.Moxa ? SensorInterfaceServerIPAddressMapping[DeviceID] : SensorInterfaceServerIPAddressMappingMoxa[DeviceID];
            }
        }

        [Browsable(false)]
        public InterfaceConfiguration[] InterfaceConfigurations {
            // Four entries, one per interface. Index 0 is the one toggled by isEMDebugInterface,
            // and by default index 3 carries the sensor bus.
            get => GetValue(createDefaultInterfaceConfiguration);
            set => SetValue(value);
        }

        InterfaceConfiguration[] createDefaultInterfaceConfiguration() {
            return new[] { InterfaceConfiguration.DEBUG_INTERFACE, InterfaceConfiguration.UNUSED, InterfaceConfiguration.UNUSED, InterfaceConfiguration.SENSOR_BUS };
        }

        [Browsable(false)]
        public bool isEMDebugInterface {
            get => InterfaceConfigurations[0] == InterfaceConfiguration.DEBUG_INTERFACE;
            set {
                // True only when entry 0 is DEBUG_INTERFACE. Setting false writes USER_INTERFACE
                // into that element of the array and raises the notification directly, since
                // SetValue is not called.
                if (isEMDebugInterface != value) {
                    InterfaceConfigurations[0] = value ? InterfaceConfiguration.DEBUG_INTERFACE : InterfaceConfiguration.USER_INTERFACE;
                    NotifyPropertyChanged("isEMDebugInterface");
                }
            }
        }

        /// <summary>
        /// Kept in a plain field rather than through GetValue/SetValue, and announced only when the
        /// value actually changes.
        /// </summary>
        [Browsable(false)]
        public int NbActiveSensors {
            get { return nbActiveSensors; }
            set {
                if (nbActiveSensors != value) {
                    nbActiveSensors = value;
                    NotifyPropertyChanged("NbActiveSensors");
                }
            }
        }
        [Browsable(false)]
        public BaudRates[] ChannelBaudRates {
            get => GetValue(createDefaultBaudRates);
            set => SetValue(value);
        }

        /// <summary>
        /// One baud rate per channel; all four channels start at 115200.
        /// </summary>
        BaudRates[] createDefaultBaudRates() {
            return new[] { BaudRates._115200, BaudRates._115200, BaudRates._115200, BaudRates._115200 };
        }

        [Browsable(false)]
        public DuplexMode[] ChannelTransmitModes {
            get => GetValue(createDefaultDuplexModes);
            set => SetValue(value);
        }

        /// <summary>
        /// A new enum array is zero-filled, so all four channels start as HALF_DUPLEX.
        /// </summary>
        DuplexMode[] createDefaultDuplexModes() {
            return new DuplexMode[4];
        }

        [Browsable(false)]
        public bool NemaTS1Active {
            get => GetValue(false);
            set => SetValue(value);
        }

        [Browsable(false)]
        public bool NemaTS2Active {
            get => GetValue(true);
            set => SetValue(value);
        }

        [Browsable(false)]
        public bool InvertGPIO {
            get => GetValue(false);
            set => SetValue(value);
        }

        [Browsable(false)]
        public bool[] BiuActiveStates {
            // One active flag per BIU; all four start as active.
            get => GetValue(() => new[] { true, true, true, true });
            set => SetValue(value);
        }

        public static readonly string BIUStateChangedKey = "BIUStateChanged";

        /// <summary>
        /// Raises a change notification under BIUStateChangedKey rather than a property name, for
        /// listeners that react to any BIU state change.
        /// </summary>
        public void NotifiyBIUStatesChanged() {
            NotifyPropertyChanged(BIUStateChangedKey);
        }

        [Browsable(false)]
        public LEDPage LEDDisplayPage {
            get => GetValue(LEDPage.OFF);
            set => SetValue(value);
        }

        /// <summary>
        /// Built once for all instances and sorted by the enum names as text, not by their numeric
        /// values.
        /// </summary>
        public static IEnumerable<LEDPage> PossibleEnumLEDPageTypes { get; } = new ObservableList<LEDPage>(Enum.GetValues(typeof(LEDPage)).OfType<LEDPage>().OrderBy(a => a.ToString()));
        public IEnumerable<LEDPage> EnumLEDPageTypes {
            get { return PossibleEnumLEDPageTypes; }
        }

        [Browsable(false)]
        public int DisplayPageUpdate {
            get => GetValue(5);
            // Clamps the value to the range 1 to 60 before storing it: 0 becomes 1, 90 becomes 60,
            // and 30 is stored as given.
            set {
                var val = value < 1 ? 1 : value;
                val = val > 60 ? 60 : val;
                SetValue(val);
            }
        }

        /// <summary>
        /// no longer used - but settings may still occure
        /// </summary>
        [Browsable(false)]
        public RelayMapping RelayAssignmentSDLC {
            // Stored nowhere itself. Reading converts MappingMatrixTS2, and writing replaces that
            // matrix with the converted mapping.
            get => RelayMapping.Convert(MappingMatrixTS2);
            set => MappingMatrixTS2 = RelayMapping.Convert(value);
        }

        /// <summary>
        /// no longer used - but settings may still occure
        /// </summary>
        [Browsable(false)]
        public RelayMapping RelayAssignmentGPIO {
            // Same conversion as above, but backed by MappingMatrixTS1.
            get => RelayMapping.Convert(MappingMatrixTS1);
            set => MappingMatrixTS1 = RelayMapping.Convert(value);
        }

        [Browsable(false)]
        public MappingMatrix MappingMatrixTS1 {
            // The TS1 default has 16 columns, while TS2 below uses 64. Both start with the
            // ONLY_SENSOR_SYNC mapping.
            get => GetValue(() => createTSMapping(16, DefaultRelayMatrixMapping.ONLY_SENSOR_SYNC));
            set => SetValue(value);
        }

        [Browsable(false)]
        public MappingMatrix MappingMatrixTS2 {
            get => GetValue(() => createTSMapping(64, DefaultRelayMatrixMapping.ONLY_SENSOR_SYNC));
            set => SetValue(value);
        }

        MappingMatrix createTSMapping(int columns, DefaultRelayMatrixMapping defValue = DefaultRelayMatrixMapping.ONLY_SENSOR_SYNC) {
            // Builds a single-row matrix whose AlternatingCount is a quarter of the columns: 4 for
            // TS1 and 16 for TS2.
            return new MappingMatrix(columns, 1, defValue) { AlternatingCount = columns / 4 };
        }

        [Browsable(false)]
        public ObservableList<int> Sensors {
            get => GetValue(() => new ObservableList<int>());
            set => SetValue(value);
        }

        /// <summary>
        /// Serial0x version of the IP address, used to handle the label of this COM-HUB in the infrastructure hierarchy.
        /// <Remarks>String is formatted in C-style<Remarks/>
        /// </summary>
        [Browsable(false)]
        public string SerialNumber {
            // Computed from NetworkAddress through Unit.IP2SN, formatted by the serial number
            // converter, with "0x" removed. The empty setter discards assignments, so changing the
            // serial means changing the IP address.
            get => ((SensorSettings.SerialNoConverter)
                .ConvertToString(Unit.IP2SN(NetworkAddress)))
                .Replace("0x", "");
            set { }
        }

        /// <summary>
        /// value of SerialNumber string
        /// </summary>
        [Browsable(false)]
        public uint SerialNumberAsUInt32 => SerialNumberAsUint;

        /// <summary>
        /// The numeric form of the same derived serial. SerialNumberAsUInt32, getSerialAsUInt and
        /// DetectedSerialID all return this value, and the setter ignores writes.
        /// </summary>
        public uint SerialNumberAsUint {
            get => Unit.IP2SN(NetworkAddress);
            set { }
        }

        public uint getSerialAsUInt() {
            return SerialNumberAsUint;
        }

        /// <summary>
        /// detected serial number
        /// </summary>
        public uint DetectedSerialID => SerialNumberAsUint;

        /// <summary>
        /// Returns null without a TISF context. Otherwise it builds hardware info from Key, the bus
        /// that tisf assigns to this unit and DeviceID, passing -1 and UnitType.COM_HUB as fixed
        /// arguments. Every interface ID and version is marked as defined.
        /// </summary>
        public DeviceHWInfo getHWInfo(TISFSettings tisf) {
            return tisf == null
                ? null :
                new DataPro.Interpretation.DeviceHWInfo(Key, tisf.Bus(this), DeviceID, -1, UnitType.COM_HUB) {
                    BaseIfcMajorVersion = new DefinedValue<int>(1, true),
                    BaseIfcMinorVersion = new DefinedValue<int>(0, true),
                    UserIfcID = new DefinedValue<int>(65535, true),
                    UserIfcMajorVersion = new DefinedValue<int>(1, true),
                    UserIfcMinorVersion = new DefinedValue<int>(0, true)
                };
        }

        #endregion network settings

        /// <summary>
        /// Starts at 1 for each new instance.
        /// </summary>
        int nbActiveSensors = 1;

        public static readonly string DefaultNamePrefix = "COM HUB-";

        public static readonly string DefaultMoxaPrefix = "Moxa-";

        /// <summary>
        /// Static and writable. It supplies the DeviceID default and the lower bound of the window
        /// used by BusNr.
        /// </summary>
        [NonSerialized]
        public static ushort DefaultDeviceID = 48;

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="T:TMIBSettings" /> class.
        /// </summary>
        public TMIBSettings() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:TMIBSettings" /> class.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        public TMIBSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {
        }

        /// <inheritdoc />
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            // Adds nothing beyond what the base class writes.
            base.GetObjectData(info, context);
        }

        #endregion Serialization

        #region Helper functions

        /// <summary>
        /// Reverses the bytes of the integer before building the IPAddress, so on a little-endian
        /// machine the most significant byte of ipAddress becomes the first octet of the text.
        /// </summary>
        string IPAddressUInt32ToString(uint ipAddress) {
            return new System.Net.IPAddress(BitConverter.ToUInt32(BitConverter.GetBytes(ipAddress).Reverse().ToArray(), 0)).ToString();
        }

        /// <summary>
        /// Inverse of the helper above: the first octet of the parsed address ends up as the most
        /// significant byte of the result.
        /// </summary>
        uint IPAddressStringToUInt32(string value) {
            return BitConverter.ToUInt32(HMIConverter.getIPAddress(value).GetAddressBytes().Reverse().ToArray(), 0);
        }

        #endregion Helper functions

        #region Object functions

        /// <inheritdoc />
        public override string ToString() {
            // Chooses the Moxa prefix only for Moxa; every other type, including MOXA_NPORT, uses
            // the COM HUB prefix. The number counts from 1 off the fixed base 48, so DeviceID 51
            // on a Moxa gives "Moxa-4". This text is also the HMIName fallback.
            return (UnitType == UnitType.Moxa ? DefaultMoxaPrefix : DefaultNamePrefix) + (DeviceID - 48 + 1);
        }

        #endregion Object functions

        /// <summary>
        /// Calls the TMIB devive transform function.
        /// </summary>
        /// <param name="TMEMControl">The MDXTMEM control.</param>
        /// <param name="Trafo">The coordinate transformation.</param>
        /// <returns>bool.</returns>
        internal bool AdjustForNewCoordinateSystem(MDXTMEMControl TMEMControl, SmartFrame.Generic.Trafo4Param Trafo) {
            // Maps Position from target to original coordinates. If the transform throws, Position
            // is left as it was and false is returned.
            try {
                Position = Trafo.TargetToOrg(Position);
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines all diferences to the given settings.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public CompareTISFResult CompareSettings(TMIBSettings other) {
            // A missing counterpart yields no result at all, rather than a result marked as
            // different.
            if (other == null)
                return null;

            var sResult = new CompareTISFResult();

            // Position counts as equal when the two points are at most 0.1 apart. HMIName compares
            // the names as displayed, including the ToString fallback. Port, path, credentials,
            // channel settings, BIU states and sensors are not part of this check.
            if (Key != other.Key
                || IsActive != other.IsActive
                || !HMIName.Equals(other.HMIName)
                || (Position - other.Position).Length > 0.1
                || DeviceID != other.DeviceID

                || SerialNumberAsUint != other.SerialNumberAsUint
                || UnitType != other.UnitType
                || !NetworkAddress.Equals(other.NetworkAddress)
                || !SDLCNetworkSDLCIP.Equals(other.SDLCNetworkSDLCIP)

                || isEMDebugInterface != other.isEMDebugInterface
                || NbActiveSensors != other.NbActiveSensors
                || NemaTS1Active != other.NemaTS1Active
                || NemaTS2Active != other.NemaTS2Active
                || InvertGPIO != other.InvertGPIO
                || LEDDisplayPage != other.LEDDisplayPage
                || DisplayPageUpdate != other.DisplayPageUpdate
                || !MappingMatrixTS1.CompareSettings(other.MappingMatrixTS1)
                || !MappingMatrixTS2.CompareSettings(other.MappingMatrixTS2)
                ) {
                // The flag is only ever cleared here, never set to true, so a result reports
                // equality through whatever value CompareTISFResult starts with.
                sResult.HasEqualTMIBs = false;
            }
            return sResult;
        }

        /// <summary>
        /// The member names give the rate, and the stored numeric values 3 and 4 are what the enum
        /// holds for them.
        /// </summary>
        public enum BaudRates {
            _115200 = 3,
            _230400 = 4
        }

        public enum DuplexMode {
            HALF_DUPLEX = 0,
            FULL_DUPLEX = 1
        }

        /// <summary>
        /// Values used in InterfaceConfigurations. isEMDebugInterface switches entry 0 between
        /// DEBUG_INTERFACE and USER_INTERFACE.
        /// </summary>
        public enum InterfaceConfiguration {
            UNUSED = 0,
            SENSOR_BUS = 1,
            USER_INTERFACE = 2,
            DEBUG_INTERFACE = 3
        }
    }
}
