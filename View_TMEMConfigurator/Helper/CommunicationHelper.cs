/*
 * Links the configurator's topology settings to the running ConnectionManager connections for CAN,
 * RS485, TCP/IP, UDP and REST links. Property setters write into the TISF topology and raise
 * change notifications. Depending on the property, they then either resume or suspend connections
 * at once, or queue a delayed restart in devicesToRestart. A BackgroundWorker started by the
 * constructor loops about once a second: roughly every twentieth pass it queues broken connections
 * of active device types, and on every pass it rebuilds and applies settings for queued restarts
 * that have fallen due. ConnectionStatesChanged events update the per-link state properties and
 * DeviceStates under a lock, and Dispose unsubscribes and cancels the worker.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.HW.MoxaOnCell;
using SmartFrame.Modules.HW.SMSEthernet;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using SmartFrame.Modules.HW.RS485;
using SmartFrame.Modules.HW.REST;


namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// Each instance owns a background worker and an event subscription on
    /// ConnectionManager.Instance, so it has to be disposed. Members that dereference Topology
    /// without a null check need the master's TISF settings to be present.
    /// </summary>
    public class CommunicationHelper : INotifyPropertyChangedImpl, IDisposable
    {
        /// <summary>
        /// Values of this enum are cast one-to-one to UnitConnections.UnitConnectionType by number,
        /// so the members must keep the same order as that enum; inserting a member here shifts the
        /// mapping of every later member.
        /// </summary>
        [ResourceManagerName("SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources")]
        [TypeConverter(typeof(SFResourceEnumConverter))]
        [Serializable]
        public enum DeviceType
        {
            UNDEFINED,
            CAN,
            RS485,
            ETHERNET,
            VIRTUAL,
            UDP_ETHERNET,
            REST,
            BROADCAST,
        }

        /// <summary>
        /// A plain integer cast, not a name lookup: for example ETHERNET, value 3, becomes
        /// whichever UnitConnectionType has the value 3.
        /// </summary>
        public static UnitConnections.UnitConnectionType ConnectionTypeOfDevType(DeviceType t) => (UnitConnections.UnitConnectionType)t;
        public static DeviceType DevTypeOfConnectionType(UnitConnections.UnitConnectionType t) => (DeviceType)t;


        /// <summary>
        /// getDeviceTypeOfTag matches these tags case-sensitively. BROADCAST and UNDEFINED have no
        /// tag of their own and both map to UNDEFINED_TAG in getTag.
        /// </summary>
        public const string UNDEFINED_TAG = "";
        public const string CAN_TAG = "CAN";
        public const string RS485_TAG = "RS485";
        public const string ETHERNET_TAG = "TCPIP";
        public const string UDP_ETHERNET_TAG = "UDP";
        public const string VIRTUAL_TAG = "VIRTUAL";
        public const string REST_TAG = "REST";

        /// <summary>
        /// Set in the constructor and cleared in Dispose. Once it is null, tisf and Topology become
        /// null and the worker's reconnect scan no longer runs.
        /// </summary>
        private View_TMEMConfigurator Master;
        /// <summary>
        /// Runs connectionWorker_doWork for the lifetime of this helper; either cancelling it or
        /// setting the field to null ends the loop.
        /// </summary>
        private BackgroundWorker connectionWorker;
        private string AutoDetectConnectionsStatus;
        /// <summary>
        /// Backing fields for the per-link state properties. They are written from
        /// OnConnectionStateChanged under connectionStateLock.
        /// </summary>
        private ConnectionState canState;
        private ConnectionState rs485State;
        private ConnectionState ethernetState;
        private ConnectionState smsEthernetState;
        private ConnectionState restState;

        /// <summary>
        /// Any string other than the six tag constants yields UNDEFINED, including null. For each
        /// of the six tagged types, getDeviceTypeOfTag(getTag(t)) returns t.
        /// </summary>
        public static DeviceType getDeviceTypeOfTag(string tag)
        {
            switch (tag)
            {
                case CAN_TAG:
                    return DeviceType.CAN;
                case RS485_TAG:
                    return DeviceType.RS485;
                case VIRTUAL_TAG:
                    return DeviceType.VIRTUAL;
                case ETHERNET_TAG:
                    return DeviceType.ETHERNET;
                case UDP_ETHERNET_TAG:
                    return DeviceType.UDP_ETHERNET;
                case REST_TAG:
                    return DeviceType.REST;
                default:
                    return DeviceType.UNDEFINED;
            }
        }
        /// <summary>
        /// Inverse of getDeviceTypeOfTag. BROADCAST and UNDEFINED both fall to the default branch,
        /// so the two cannot be told apart by their tag.
        /// </summary>
        public static string getTag(DeviceType devType)
        {
            switch (devType)
            {
                case DeviceType.CAN:
                    return CAN_TAG;
                case DeviceType.RS485:
                    return RS485_TAG;
                case DeviceType.VIRTUAL:
                    return VIRTUAL_TAG;
                case DeviceType.ETHERNET:
                    return ETHERNET_TAG;
                case DeviceType.UDP_ETHERNET:
                    return UDP_ETHERNET_TAG;
                case DeviceType.REST:
                    return REST_TAG;
                default:
                    return UNDEFINED_TAG;
            }
        }

        /// <summary>
        /// REST is grouped with TCP and UDP Ethernet here. CAN, RS485, VIRTUAL, BROADCAST and
        /// UNDEFINED return false.
        /// </summary>
        public static bool IsEthernetDeviceType(DeviceType type)
        {
            return (DeviceType.UDP_ETHERNET == type) || (DeviceType.ETHERNET == type) || (DeviceType.REST == type);
        }

        /// <summary>
        /// Delegates to UnitConnections and casts the result back, which relies on the shared
        /// numbering of the two enums.
        /// </summary>
        public static DeviceType GetDefEthernetDeviceType(UnitType type)
        {
            return (DeviceType)UnitConnections.GetDefEthernetConnectionType(type);
        }

        /// <summary>
        /// Lets the server or client role influence the default Ethernet type. Despite its name it
        /// returns a DeviceType, converted by value like the other helpers.
        /// </summary>
        public static DeviceType GetDefEthernetConnectionType(UnitType type, bool isServer)
        {
            return (DeviceType)UnitConnections.GetDefEthernetConnectionType(type, isServer);
        }

        /// <summary>
        /// Converts the device type by value and asks UnitConnections whether this unit type can
        /// use that link in the given role.
        /// </summary>
        public static bool Supports(UnitType type, DeviceType devType, bool isServer)
        {
            return UnitConnections.Supports(type, ConnectionTypeOfDevType(devType), isServer);
        }

        /// <summary>
        /// Converts devType, lets UnitConnections correct it, and writes the converted value back
        /// only when that call reports a change. isServer is passed through by reference, so any
        /// value UnitConnections stores in it reaches the caller. The returned flag is the one
        /// UnitConnections gave.
        /// </summary>
        public static bool AdjustConnectionType(UnitType type, ref DeviceType devType, ref bool isServer)
        {
            var unitConnType = ConnectionTypeOfDevType(devType);
            var adjusted = UnitConnections.AdjustConnectionType(type, ref unitConnType, ref isServer);
            if (adjusted)
                devType = DevTypeOfConnectionType(unitConnType);
            return adjusted;
        }

        /// <summary>
        /// Null when Master is null, which makes Topology null as well; getters below that
        /// dereference Topology directly then throw a NullReferenceException.
        /// </summary>
        private SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings tisf => Master?.settings.TISF;
        private TopologySettings Topology => tisf?.Topology;

        #region TESTUSED
        /// <summary>
        /// Assigning null empties the current list instead of storing null, so ActiveDevices is
        /// never null. A non-null value replaces the list reference.
        /// </summary>
        public List<DeviceType> ActiveDevices { get { return activeDevices; } set { if (value == null) activeDevices.Clear(); else activeDevices = value; } }
        private List<DeviceType> activeDevices = new List<DeviceType>();
        #endregion

        #region AutoDetectConnections
        /// <summary>
        /// The getter is true only when the stored flag is set and TISF is in discovery mode, while
        /// the setter compares and writes only the stored flag. After setting true outside
        /// discovery mode, the getter still returns false.
        /// </summary>
        public bool AutoDetectConnections
        {
            get
            {
                return Topology.AutoDetectConnections && tisf.IsDiscoveryMode;
            }
            set
            {
                if (Topology.AutoDetectConnections != value)
                {
                    Topology.AutoDetectConnections = value;
                    NotifyPropertyChanged("AutoDetectConnections");
                }
            }
        }

        /// <summary>
        /// Every assignment raises a notification, even when the text is unchanged.
        /// </summary>
        public string AutoDetectStatus
        {
            get { return AutoDetectConnectionsStatus; }
            set
            {
                AutoDetectConnectionsStatus = value;
                NotifyPropertyChanged("AutoDetectStatus");
            }
        }

        /// <summary>
        /// Null clears and keeps the existing list, and any non-null list replaces the reference;
        /// both paths raise a notification.
        /// </summary>
        public ObservableList<String> COMPortTestingList { get { return comporttestinglist; } set { if (value == null) comporttestinglist.Clear(); else comporttestinglist = value; NotifyPropertyChanged("COMPortTestingList"); } }
        private ObservableList<String> comporttestinglist = new ObservableList<String>();
        #endregion

        #region DeviceStates
        /// <summary>
        /// Last known first state per link, seeded in the constructor for CAN, ETHERNET,
        /// UDP_ETHERNET, REST, RS485 and VIRTUAL. OnConnectionStateChanged compares against it to
        /// drop repeated states, and calcLabelState reads from it. Other types have no entry.
        /// </summary>
        public Dictionary<DeviceType, ConnectionState> DeviceStates { get; private set; }
        #endregion

        #region Connections CAN
        public CANConnectionSettings.CANBaudrates CANBaudrate
        {
            get
            {
                return Topology.CANConnectionSettings.CANBaudrate;
            }
            set
            {
                // Equal values return early, so assigning the current rate neither queues a
                // restart nor notifies.
                if (Topology.CANConnectionSettings.CANBaudrate == value)
                    return;

                Topology.CANConnectionSettings.CANBaudrate = value;
                // The new rate reaches the CAN connection only when the worker rebuilds its
                // settings, about 1.2 seconds later through reinitDevice.
                reinitDevice(DeviceType.CAN);
                NotifyPropertyChanged("CANBaudrate");
            }
        }

        /// <summary>
        /// Notifies only on an actual change. The other state properties below follow the same
        /// pattern.
        /// </summary>
        public ConnectionState CANState
        {
            get { return canState; }
            set
            {
                if (canState != value)
                {
                    canState = value;
                    NotifyPropertyChanged("CANState");
                }
            }
        }

        public bool UseCAN
        {
            get
            {
                return Topology.UseCAN;
            }
            set
            {
                if (Topology.UseCAN != value)
                {
                    Topology.UseCAN = value;
                    NotifyPropertyChanged("UseCAN");
                    // The flag is stored before suspension is applied, so that later calls to
                    // UpdateConnectionSuspension(type) read the same value. Suspension takes
                    // effect on every CAN connection immediately rather than through
                    // devicesToRestart.
                    UpdateConnectionSuspension(DeviceType.CAN, value);
                }
            }
        }
        #endregion

        #region Connections RS485
        /// <summary>
        /// Toggles the rate through the CANBaudrate setter, which also queues the CAN restart and
        /// notifies.
        /// </summary>
        public void CycleCAN()
        {
            CANBaudrate = GetNextCanBaudrate();
        }
        /// <summary>
        /// Only 250k yields 500k. Any other current rate, whether 500k or any other member, yields
        /// 250k.
        /// </summary>
        public CANConnectionSettings.CANBaudrates GetNextCanBaudrate()
        {
            return (CANBaudrate == CANConnectionSettings.CANBaudrates._250k) ?
                CANConnectionSettings.CANBaudrates._500k : CANConnectionSettings.CANBaudrates._250k;
        }

        /// <summary>
        /// Single-port view over the COMPorts list in the topology. The getter returns the first
        /// entry, or null when the list is empty.
        /// </summary>
        [Obsolete("Use COMPorts")]
        public string COMPort
        {
            get
            {
                return Topology.RS485ConnectionSettings.COMPorts.FirstOrDefault();
            }
            set
            {
                // A value already anywhere in the list counts as no change, even if other ports
                // are listed too. Otherwise the list is reduced to this one port and an RS485
                // restart is queued.
                if (Topology.RS485ConnectionSettings.COMPorts.Contains(value))
                    return;
                Topology.RS485ConnectionSettings.COMPorts.Clear();
                Topology.RS485ConnectionSettings.COMPorts.Add(value);
                reinitDevice(DeviceType.RS485);
                NotifyPropertyChanged("COMPort");
            }
        }

        public ConnectionState RS485State
        {
            get { return rs485State; }
            set
            {
                if (rs485State != value)
                {
                    rs485State = value;
                    NotifyPropertyChanged("RS485State");
                }
            }
        }

        public bool UseRS485
        {
            get
            {
                return Topology.UseRS485;
            }
            set
            {
                if (Topology.UseRS485 != value)
                {
                    Topology.UseRS485 = value;
                    NotifyPropertyChanged("UseRS485");
                    // Same pattern as UseCAN: store, notify, then resume or suspend every RS485
                    // connection at once.
                    UpdateConnectionSuspension(DeviceType.RS485, value);
                }
            }
        }

        public RS485ConnectionSettings.RS485Baudrates RS485Baudrate
        {
            get
            {
                return Topology.RS485ConnectionSettings.RS485Baudrate;
            }
            set
            {
                if (Topology.RS485ConnectionSettings.RS485Baudrate == value)
                    return;

                Topology.RS485ConnectionSettings.RS485Baudrate = value;
                // A change to this bus-wide rate queues a delayed RS485 restart. Per-port rates
                // come from rs485ComPortBaudrates instead.
                reinitDevice(DeviceType.RS485);
                NotifyPropertyChanged("RS485Baudrate");
            }
        }

        /// <summary>
        /// Static, so shared by all instances. The sensor list below holds only the first three of
        /// these rates.
        /// </summary>
        public static ObservableList<RS485ConnectionSettings.RS485Baudrates> AvailableRS485Baudrates
        = new ObservableList<RS485ConnectionSettings.RS485Baudrates>() { RS485ConnectionSettings.RS485Baudrates._115200, RS485ConnectionSettings.RS485Baudrates._460800,
            RS485ConnectionSettings.RS485Baudrates._921600, RS485ConnectionSettings.RS485Baudrates._2000000, RS485ConnectionSettings.RS485Baudrates._3000000,
            RS485ConnectionSettings.RS485Baudrates._4000000, RS485ConnectionSettings.RS485Baudrates._5000000, RS485ConnectionSettings.RS485Baudrates._6000000 };

        public static ObservableList<RS485ConnectionSettings.RS485Baudrates> AvailableRS485Baudrates_Sensor
        = new ObservableList<RS485ConnectionSettings.RS485Baudrates>() { RS485ConnectionSettings.RS485Baudrates._115200, RS485ConnectionSettings.RS485Baudrates._460800,
            RS485ConnectionSettings.RS485Baudrates._921600 };

        /// <summary>
        /// Queried from ConnectionManager on every read, so bindings see the ports present at that
        /// moment.
        /// </summary>
        public List<string> AvailableCOMPorts => ConnectionManager.GetAvailableComPorts();

        /// <summary>
        /// Filled by UpdateRS485SettingsFromHW and read by createRS485ConnectionSettings. If that
        /// method has not run, RS485 settings are built with no ports.
        /// </summary>
        public List<string> COMPorts = new List<string>();
        /// <summary>
        /// Maps a COM port name to the helper carrying its baud rate. createRS485ConnectionSettings
        /// falls back to 115200 for ports that are missing here.
        /// </summary>
        public ObservableDictionary<string, RS485ConnectionSettings.RS485ComPortHelper> rs485ComPortBaudrates = new ObservableDictionary<string, RS485ConnectionSettings.RS485ComPortHelper>();

        /// <summary>
        /// Rebuilds both RS485 port fields from every loaded module that implements IHWRS485. Each
        /// matching module overwrites the results of the one before, so the last one wins. The
        /// notification is raised under the method's name, not a property name.
        /// </summary>
        public void UpdateRS485SettingsFromHW()
        {
            // Both fields are reset first, so they end up empty when no RS485 module is loaded.
            rs485ComPortBaudrates = new ObservableDictionary<string, RS485ConnectionSettings.RS485ComPortHelper>();
            COMPorts = new List<string>();
            foreach (SmartFrameModule module in ModuleManager.Instance.Modules)
            {
                if (module is IHWRS485)
                {
                    try
                    {
                        // Both as-casts yield null when the module is not an HW_RS485 or its
                        // settings are not RS485Settings. The dereference on the next line then
                        // throws, and the catch logs a warning and resets both fields to empty.
                        var HW_RS485_DropDownMenu = (module as HW_RS485).Settings as RS485Settings;
                        // Keyed by each single-port setting's COMPort, with the baud rate taken
                        // from that setting.
                        rs485ComPortBaudrates = HW_RS485_DropDownMenu.RS485COMPortSingleSettings.ToObservableDictionary(x => x.COMPort, x => new RS485ConnectionSettings.RS485ComPortHelper(x.COMPort, x.BaudRate, true));
                        COMPorts = HW_RS485_DropDownMenu.ActiveCOMPorts;
                        NotifyPropertyChanged("UpdateRS485SettingsFromHW");
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.Warning(ex.ToString());
                        rs485ComPortBaudrates = new ObservableDictionary<string, RS485ConnectionSettings.RS485ComPortHelper>();
                        COMPorts = new List<string>();
                    }
                }
            }

        }

        #endregion

        #region Connections MOXAONCELL
        /// <summary>
        /// The Moxa target address is also the base address for REST settings in
        /// getConnectionSettingsOfType. This setter and TargetPort only store and notify; neither
        /// queues a restart.
        /// </summary>
        public NetworkAddress TargetAddress
        {
            get
            {
                return Topology.MoxaConnectionSettings.NetworkAddress;
            }
            set
            {
                // The null check comes first, so Equals is never called on a missing address; a
                // null current value is always replaced.
                if (null == Topology.MoxaConnectionSettings.NetworkAddress || !Topology.MoxaConnectionSettings.NetworkAddress.Equals(value))
                {
                    Topology.MoxaConnectionSettings.NetworkAddress = value;
                    NotifyPropertyChanged("TargetAddress");
                }
            }
        }

        public uint TargetPort
        {
            get
            {
                return Topology.MoxaConnectionSettings.Port;
            }
            set
            {
                if (Topology.MoxaConnectionSettings.Port != value)
                {
                    Topology.MoxaConnectionSettings.Port = value;
                    NotifyPropertyChanged("TargetPort");
                }
            }
        }

        public MoxaOnCellConnectionSettings.Modes MoxaMode
        {
            get
            {
                // Falls back to TCPClient when the topology or its Moxa settings are missing, so
                // bindings can read the mode before settings load. The setter has no such
                // fallback.
                return Topology?.MoxaConnectionSettings?.Mode ?? MoxaOnCellConnectionSettings.Modes.TCPClient;
            }
            set
            {
                if (Topology.MoxaConnectionSettings.Mode == value)
                    return;

                Topology.MoxaConnectionSettings.Mode = value;
                NotifyPropertyChanged("MoxaMode");
            }
        }

        public bool UseEthernet
        {
            get
            {
                // The getter reports false when the topology is missing, but the setter
                // dereferences Topology directly.
                return Topology?.UseEthernet ?? false;
            }
            set
            {
                if (Topology.UseEthernet != value)
                {
                    Topology.UseEthernet = value;
                    NotifyPropertyChanged("UseEthernet");
                    // Applies to connections matched as ETHERNET, meaning IMoxaOnCellConnection
                    // instances and HW proxies of that type.
                    UpdateConnectionSuspension(DeviceType.ETHERNET, value);
                }
            }
        }

        public ConnectionState EthernetState
        {
            get { return ethernetState; }
            set
            {
                if (ethernetState != value)
                {
                    ethernetState = value;
                    NotifyPropertyChanged("EthernetState");
                }
            }
        }
        #endregion

        #region USE_NEW_UDP_CONNECTION
        #region SMSEhternetClient
        public ConnectionState SMSEthernetState
        {
            get { return smsEthernetState; }
            set
            {
                if (smsEthernetState != value)
                {
                    smsEthernetState = value;
                    NotifyPropertyChanged("SMSEthernetState");
                }
            }
        }

        public bool UseSMSEthernet
        {
            get
            {
                return Topology?.UseSMSEthernet ?? false;
            }
            set
            {
                if (Topology.UseSMSEthernet != value)
                {
                    Topology.UseSMSEthernet = value;
                    NotifyPropertyChanged("UseSMSEthernet");
                    // Toggling resumes or suspends every UDP_ETHERNET connection immediately.
                    UpdateConnectionSuspension(DeviceType.UDP_ETHERNET, value);
                }
            }
        }

        /// <summary>
        /// The multicast address, port and client ID, together with the UDP address and port below,
        /// go into createSMSEthernetSettings when the UDP connection is rebuilt. Changing any of
        /// them does not queue that rebuild.
        /// </summary>
        public NetworkAddress AliveMulticastAddress
        {
            get
            {
                return Topology.UDPConnectionSettings.MultiCastAddress;
            }
            set
            {
                if (null == Topology.UDPConnectionSettings.MultiCastAddress || !Topology.UDPConnectionSettings.MultiCastAddress.Equals(value))
                {
                    Topology.UDPConnectionSettings.MultiCastAddress = value;
                    NotifyPropertyChanged("AliveMulticastAddress");
                }
            }
        }

        public uint AliveMulticastPort
        {
            get
            {
                return Topology.UDPConnectionSettings.MulticastPort;
            }
            set
            {
                if (Topology.UDPConnectionSettings.MulticastPort != value)
                {
                    Topology.UDPConnectionSettings.MulticastPort = value;
                    NotifyPropertyChanged("AliveMulticastPort");
                }
            }
        }

        /// <summary>
        /// Shown and edited in hexadecimal through UInt32HexTypeConverter, while the stored value
        /// stays a plain uint.
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint AliveClientID
        {
            get
            {
                return Topology.UDPConnectionSettings.ClientID;
            }
            set
            {
                if (Topology.UDPConnectionSettings.ClientID != value)
                {
                    Topology.UDPConnectionSettings.ClientID = value;
                    NotifyPropertyChanged("AliveClientID");
                }
            }
        }

        public NetworkAddress UDPAddress
        {
            get
            {
                return Topology.UDPConnectionSettings.NetworkAddress;
            }
            set
            {
                if (null == Topology.UDPConnectionSettings.NetworkAddress || !Topology.UDPConnectionSettings.NetworkAddress.Equals(value))
                {
                    Topology.UDPConnectionSettings.NetworkAddress = value;
                    NotifyPropertyChanged("UDPAddress");
                }
            }
        }

        public uint UDPPort
        {
            get
            {
                return Topology.UDPConnectionSettings.Port;
            }
            set
            {
                if (Topology.UDPConnectionSettings.Port != value)
                {
                    Topology.UDPConnectionSettings.Port = value;
                    NotifyPropertyChanged("UDPPort");
                }
            }
        }
        #endregion

        #region RESTClient
        public bool UseREST
        {
            get
            {
                return Topology?.UseREST ?? false;
            }
            set
            {
                if (Topology.UseREST != value)
                {
                    Topology.UseREST = value;
                    NotifyPropertyChanged("UseREST");
                    // Toggling resumes or suspends every REST connection immediately.
                    UpdateConnectionSuspension(DeviceType.REST, value);
                }
            }
        }

        public ConnectionState RESTState
        {
            get { return restState; }
            set
            {
                if (restState != value)
                {
                    restState = value;
                    NotifyPropertyChanged("RESTState");
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Serialises OnConnectionStateChanged, so that for each event the state property write and
        /// the matching DeviceStates update happen together.
        /// </summary>
        private object connectionStateLock = new object();
        /// <summary>
        /// Pending restarts, mapping each device type to the Environment.TickCount value at which
        /// the worker may rebuild it. The dictionary is its own lock object, taken by reinitDevice,
        /// initActiveDevices, reinitAllDevices and the worker.
        /// </summary>
        private Dictionary<DeviceType, int> devicesToRestart = new Dictionary<DeviceType, int>();

        //####################################################################################################################//
        public CommunicationHelper(View_TMEMConfigurator master)
        {
            Master = master;
            // The worker starts before DeviceStates exists. It reads ActiveDevices and
            // devicesToRestart, which already exist as field initialisers, not DeviceStates.
            initConnectionWorker();
            DeviceStates = new Dictionary<DeviceType, ConnectionState>();
            // Each entry starts at the first state of the first matching connection, or NONE when
            // there is none. This gives the change check in OnConnectionStateChanged a baseline.
            DeviceStates.Add(DeviceType.CAN, getConnectionStateOfDevice(DeviceType.CAN));
            DeviceStates.Add(DeviceType.ETHERNET, getConnectionStateOfDevice(DeviceType.ETHERNET));
            DeviceStates.Add(DeviceType.UDP_ETHERNET, getConnectionStateOfDevice(DeviceType.UDP_ETHERNET));
            DeviceStates.Add(DeviceType.REST, getConnectionStateOfDevice(DeviceType.REST));
            DeviceStates.Add(DeviceType.RS485, getConnectionStateOfDevice(DeviceType.RS485));
            DeviceStates.Add(DeviceType.VIRTUAL, getConnectionStateOfDevice(DeviceType.VIRTUAL));
            // Subscribed last, after DeviceStates is filled, because the handler indexes into it.
            ConnectionManager.Instance.ConnectionStatesChanged += OnConnectionStateChanged;
        }

        public void Dispose()
        {
            // Unsubscribing first stops state events from arriving while the helper is torn down.
            ConnectionManager.Instance.ConnectionStatesChanged -= OnConnectionStateChanged;
            if (connectionWorker != null)
            {
                // Only requests cancellation. The loop notices within one 100 ms sleep slice, and
                // it also ends because connectionWorker becomes null just below.
                stopConnectionWorker();
                connectionWorker.Dispose();
                connectionWorker = null;
            }
            // Clearing Master makes tisf and Topology null, so members that dereference Topology
            // directly can no longer be used.
            Master = null;
        }

        /// <summary>
        /// Translates a connection's first state into the matching per-link property. Connection
        /// interfaces are checked in a fixed order, and an HW ProxyConnection supplies its type
        /// through ToDeviceType. Events from connections with no states, from unrecognised
        /// connection kinds, or carrying an unchanged state are dropped.
        /// </summary>
        private void OnConnectionStateChanged(object sender, EventArgs e)
        {
            // The cast below treats any non-null sender as an IConnection.
            if (sender == null) return;
            var deviceType = CommunicationHelper.DeviceType.UNDEFINED;
            ConnectionState connectionState = 0;
            lock (connectionStateLock)
            {
                var connection = (IConnection)sender;
                if (connection.ConnectionStates.Count > 0)
                {
                    connectionState = connection.ConnectionStates[0];
                    if (connection is ICANConnection)
                        deviceType = CommunicationHelper.DeviceType.CAN;
                    else if (connection is IRS485Connection)
                        deviceType = CommunicationHelper.DeviceType.RS485;
                    else if (connection is IRS485SerialPortConenction)
                        deviceType = CommunicationHelper.DeviceType.RS485;
                    else if (connection is IMoxaOnCellConnection)
                        deviceType = CommunicationHelper.DeviceType.ETHERNET;
                    else if (connection is ISMSEthernetConnection)
                        deviceType = CommunicationHelper.DeviceType.UDP_ETHERNET;
                    else if (connection is IRESTConnection)
                        deviceType = CommunicationHelper.DeviceType.REST;
                    else if (connection is ProxyConnection)
                        deviceType = (connection as ProxyConnection).Type.ToDeviceType();
                }
                // Comparing against the stored state keeps repeated values silent. For example,
                // OPEN reported twice for CAN updates CANState only once.
                if (deviceType == DeviceType.UNDEFINED || DeviceStates[deviceType] == connectionState)
                    return;
                switch (deviceType)
                {
                    case DeviceType.CAN:
                        CANState = connectionState;
                        break;
                    case DeviceType.RS485:
                        RS485State = connectionState;
                        break;
                    case DeviceType.ETHERNET:
                        EthernetState = connectionState;
                        break;
                    case DeviceType.UDP_ETHERNET:
                        SMSEthernetState = connectionState;
                        break;
                    case DeviceType.REST:
                        RESTState = connectionState;
                        break;
                    // VIRTUAL and other types without a state property return here, leaving
                    // DeviceStates untouched.
                    default:
                        return;
                }
                // Stored after the property so that the next event carrying the same value is
                // skipped.
                DeviceStates[deviceType] = connectionState;
            }
        }

        #region activeDevices
        /// <summary>
        /// Computes the distinct device types in use. It takes the types mapped in
        /// SensorToDeviceMapping for sensors that exist in TISF and are active, then the types of
        /// active TMIBs via getTMIBDevType. The order is first-seen and duplicates are skipped. The
        /// worker's reconnect scan covers only the resulting types.
        /// </summary>
        public void setupActiveDevices()
        {
            var devs = new List<DeviceType>();
            // Mapped sensor IDs that are missing from tisf.Sensors are skipped.
            foreach (var sid in Topology.SensorToDeviceMapping.Keys)
            {
                if (tisf.Sensors.ContainsKey(sid) && tisf.Sensors[sid].IsActive)
                {
                    if (!devs.Contains(Topology.SensorToDeviceMapping[sid]))
                        devs.Add(Topology.SensorToDeviceMapping[sid]);
                }
            }
            foreach (var t in tisf.TMIBs.Values)
            {
                if (!t.IsActive)
                    continue;
                var type = Topology.getTMIBDevType(t);
                if (devs.Contains(type))
                    continue;
                devs.Add(type);
            }
            ActiveDevices = devs;
        }

        /// <summary>
        /// Queues an immediate restart, at the current TickCount with no delay, for each active
        /// non-virtual type whose first connection has a state with neither the Connecting nor the
        /// OPEN bit. A type with no connection or an empty state list is not queued. A type already
        /// queued keeps its earlier due time.
        /// </summary>
        public void initActiveDevices()
        {
            foreach (var devType in ActiveDevices)
            {
                switch (devType)
                {
                    case DeviceType.UNDEFINED:
                    case DeviceType.VIRTUAL:
                        break;
                    default:
                        // Takes the queue lock per type so the worker never sees a half-updated
                        // queue.
                        lock (devicesToRestart)
                        {
                            var connection = getConnectionOfType(devType);
                            if (connection?.ConnectionStates?.Any() == true   // initial directly starts connection
                                && ((connection.ConnectionStates[0] & ConnectionState.Connecting) == 0)
                                && ((connection.ConnectionStates[0] & ConnectionState.OPEN) == 0)
                                && !devicesToRestart.ContainsKey(devType))
                                devicesToRestart.Add(devType, Environment.TickCount);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the whole queue with immediate restarts for the five real link types, which run
        /// on the next worker pass. Delayed entries from reinitDevice are dropped, and VIRTUAL is
        /// not queued.
        /// </summary>
        public void reinitAllDevices()
        {
            lock (devicesToRestart)
            {
                devicesToRestart.Clear();
                devicesToRestart[DeviceType.CAN] = Environment.TickCount;
                devicesToRestart[DeviceType.RS485] = Environment.TickCount;
                devicesToRestart[DeviceType.ETHERNET] = Environment.TickCount;
                devicesToRestart[DeviceType.UDP_ETHERNET] = Environment.TickCount;
                devicesToRestart[DeviceType.REST] = Environment.TickCount;
            }
        }


        /// <summary>
        /// Schedules a restart 1200 ms from now unless one is already queued, in which case the
        /// earlier due time stands. For example, a CAN baud change at tick 5000 queues tick 6200,
        /// and a second change at tick 5800 adds nothing. Both changes go out in the one rebuild at
        /// 6200, because settings are read only when the restart runs.
        /// </summary>
        public void reinitDevice(DeviceType type)
        {
            lock (devicesToRestart)
            {
                if (!devicesToRestart.ContainsKey(type))
                    devicesToRestart[type] = Environment.TickCount + 1200;
            }
        }

        /// <summary>
        /// While true, the worker leaves every queued entry in place. The reconnect scan can still
        /// add entries, and they are processed once the flag is cleared. The flag has its own lock
        /// because the worker thread reads it.
        /// </summary>
        public bool SuspendRestart
        {
            get
            {
                lock (suspendLock)
                    return suspendRestart;
            }
            set
            {
                lock (suspendLock)
                    suspendRestart = value;
            }
        }
        private bool suspendRestart = false;
        private object suspendLock = new object();
        #endregion


        #region devicesToReconnect
        /// <summary>
        /// A second call while a worker exists does nothing. The worker supports cancellation, but
        /// progress reporting is not enabled.
        /// </summary>
        private void initConnectionWorker()
        {
            if (connectionWorker != null) return;
            connectionWorker = new BackgroundWorker();
            connectionWorker.WorkerSupportsCancellation = true;
            connectionWorker.DoWork += connectionWorker_doWork;
            connectionWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Requests cancellation without waiting, and leaves a worker that is not running
        /// untouched. It must not be called after Dispose, which sets the worker to null.
        /// </summary>
        public void stopConnectionWorker()
        {
            if (connectionWorker.IsBusy)
            {
                connectionWorker.CancelAsync();
            }
        }
        #endregion

        #region worker
        /*Process delay restart worker*/
        private void connectionWorker_doWork(object sender, DoWorkEventArgs e)
        {
            // The counter cycles from 0 to 19 and each pass sleeps about one second. The reconnect
            // scan therefore runs roughly every 20 seconds, while due restarts are checked on
            // every pass.
            int autoConnectCounter = 0;
            try
            {
                // The loop ends when cancellation is requested, when the worker field is cleared,
                // or when the module manager reaches Stopped.
                while (connectionWorker != null && !connectionWorker.CancellationPending &&
                       ModuleManager.Instance.State != ModuleManager.AppState.Stopped)
                {
                    try
                    {
                        // The scan needs a live Master with contextIW; before that, or after
                        // Dispose, only queued restarts are processed.
                        if (autoConnectCounter == 0 && Master?.contextIW != null)
                        {
                            /*This should reconnect disconnected connections after ~ 20s connection interrupt*/
                            lock (devicesToRestart)
                            {
                                // Types already queued are skipped. For any other type, every
                                // connection is checked, and a single broken connection queues the
                                // whole type for an immediate restart.
                                foreach (var type in ActiveDevices)
                                {
                                    switch (type)
                                    {
                                        case DeviceType.UNDEFINED:
                                        case DeviceType.VIRTUAL:
                                            break;
                                        default:
                                            if (!devicesToRestart.ContainsKey(type))
                                            {
                                                var connections = getConnectionsOfType(type);
                                                foreach (var connection in connections)
                                                {
                                                    if (connection == null || connection.ConnectionStates.Count < 1)
                                                        continue;
                                                    // A connection counts as broken when Disconnecting
                                                    // is set, or when its state is exactly zero.
                                                    // EXPECT_DATA also counts, but only for types other
                                                    // than UDP_ETHERNET and REST, which start out in
                                                    // that state.
                                                    var isDisconnected = ((((ConnectionState)connection.ConnectionStates[0]).HasFlag(ConnectionState.Disconnecting)) // connection is broken
                                                        || ((((ConnectionState)connection.ConnectionStates[0]).HasFlag(ConnectionState.EXPECT_DATA))  // all UDP Connections AND REST are at first connecting after startup
                                                            && (type != DeviceType.UDP_ETHERNET && type != DeviceType.REST))  // Note: REST Connection is not connected, if no sensor is available - targets are only updated on connect
                                                        || connection.ConnectionStates[0] == 0);  // initial state after some issues, but no internal breakdown of state machin
                                                    if (isDisconnected) {
                                                        devicesToRestart[type] = Environment.TickCount;
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }

                        // The Count check is a quick pre-test; the queue is read again under the
                        // lock below.
                        if (devicesToRestart.Count > 0 && !SuspendRestart)
                        {
                            // Connections and their rebuilt settings are gathered under the lock
                            // and applied after it is released, so callers of reinitDevice are not
                            // blocked while UpdateConnection runs.
                            var connectionsToUpdate = new Dictionary<IConnection, ConnectionSettings>();
                            lock (devicesToRestart)
                            {
                                // ToList takes a snapshot so that entries can be removed while
                                // iterating.
                                foreach (var toRestart in devicesToRestart.ToList())
                                {
                                    if (ThreadUtils.TimeoutReached(toRestart.Value))
                                    {
                                        foreach (var connection in getConnectionsOfType(toRestart.Key))
                                        {
                                            // Settings are rebuilt from the current topology for
                                            // each connection, so every connection receives its
                                            // own settings object.
                                            var settings = getConnectionSettingsOfType(toRestart.Key);
                                            if (connection != null && settings != null)
                                                connectionsToUpdate.Add(connection, settings);
                                            // An entry is removed only when at least one
                                            // connection of its type exists. If none does, the due
                                            // entry stays queued and is checked again on each
                                            // pass.
                                            devicesToRestart.Remove(toRestart.Key);
                                        }

                                    }
                                }
                            }
                            /*Stop worker if module manager is stopped*/
                            if (ModuleManager.Instance.State == ModuleManager.AppState.Stopped)
                                return;
                            foreach (var toRestart in connectionsToUpdate.Keys)
                            {
                                toRestart.UpdateConnection(connectionsToUpdate[toRestart]);
                                // After the update, suspension is re-applied from the matching Use
                                // flag. withMaster is true so that Moxa and SMS Ethernet master
                                // connections resolve to their types.
                                UpdateConnectionSuspension(getTypeOfConnection(toRestart, true));
                            }
                        }

                        // Sleeps in ten 100 ms slices, so cancellation is noticed within about 100
                        // ms rather than a full second.
                        for (var i = 0; i < 10; i++)
                        {
                            if (connectionWorker == null || connectionWorker.CancellationPending)
                                break;
                            Thread.Sleep(100);
                        }


                        // For example, after pass 19 the counter returns to 0, so the following
                        // pass runs the reconnect scan again.
                        autoConnectCounter = autoConnectCounter >= 19 ? 0 : autoConnectCounter + 1;
                    }

                    catch (Exception ex)
                    {
                        // A failing pass is reported at Info level and the loop carries on with
                        // the next pass.
                        ErrorManager.Instance.HandleException(ex, SwitchLevel.Info);
                    }
                }
            }
            catch { }
        }
        #endregion

        #region suspend
        /// <summary>
        /// Reads the current Use flag for the type and applies it. VIRTUAL, UNDEFINED and BROADCAST
        /// do nothing.
        /// </summary>
        private void UpdateConnectionSuspension(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.CAN:
                    UpdateConnectionSuspension(type, UseCAN);
                    break;
                case DeviceType.RS485:
                    UpdateConnectionSuspension(type, UseRS485);
                    break;
                case DeviceType.ETHERNET:
                    UpdateConnectionSuspension(type, UseEthernet);
                    break;
                case DeviceType.UDP_ETHERNET:
                    UpdateConnectionSuspension(type, UseSMSEthernet);
                    break;
                case DeviceType.REST:
                    UpdateConnectionSuspension(type, UseREST);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resumes or suspends every connection returned by getConnectionsOfType, HW proxies
        /// included, skipping null entries.
        /// </summary>
        private void UpdateConnectionSuspension(DeviceType type, bool useConnection)
        {
            foreach (var connection in getConnectionsOfType(type))
            {
                if (connection != null)
                {
                    if (useConnection)
                        connection.ResumeConnection();
                    else
                        connection.SuspendConnection();
                }
            }
        }

        /// <summary>
        /// Re-applies the stored Use flag of each of the five real link types to its connections.
        /// </summary>
        public void AdjustUsedHWSuspension()
        {
            UpdateConnectionSuspension(DeviceType.RS485);
            UpdateConnectionSuspension(DeviceType.CAN);
            UpdateConnectionSuspension(DeviceType.ETHERNET);
            UpdateConnectionSuspension(DeviceType.UDP_ETHERNET);
            UpdateConnectionSuspension(DeviceType.REST);
        }
        #endregion

        /// <summary>
        /// Looks only at the first matching connection and its first state. Returns NONE when no
        /// connection matches or the match reports no states.
        /// </summary>
        public ConnectionState getConnectionStateOfDevice(DeviceType device)
        {
            var connection = getConnectionOfType(device);
            if (connection == null || connection.ConnectionStates.Count == 0)
                return ConnectionState.NONE;
            return connection.ConnectionStates[0];
        }
        /// <summary>
        /// UNDEFINED and VIRTUAL map straight to NOT_AVAILABLE. Any other type is looked up in
        /// DeviceStates, which holds entries only for the types seeded in the constructor.
        /// </summary>
        public LabelStates calcLabelState(DeviceType device)
        {
            if (device == DeviceType.UNDEFINED || device == DeviceType.VIRTUAL)
                return LabelStates.NOT_AVAILABLE;
            return this.calcLabelState(this.DeviceStates[device]);
        }

        /// <summary>
        /// Precedence runs as Fail, then disconnected, then Working, then Suspended. For example,
        /// Connected|Connecting|Suspended yields Warning. Only a state with neither the Connected
        /// nor the Connecting bit is disconnected, so Connected alone yields Ok.
        /// </summary>
        public LabelStates calcLabelState(ConnectionState state)
        {
            // An error bit outranks everything else, even on an open link.
            if ((state & ConnectionState.ERROR) != 0)
                return LabelStates.COMMUNICATION_ERROR;
            // For example, Connecting alone passes this check, while a state with only SUSPENDED
            // set has neither OPEN nor Connecting and yields NOMESSAGES.
            if (state == ConnectionState.NONE
                || (state & ConnectionState.Disconnecting) != 0
                || ((state & ConnectionState.OPEN) == 0
                    && (state & ConnectionState.Connecting) == 0))
                return LabelStates.COMMUNICATION_NOMESSAGES;

            // For example, OPEN|EXPECT_DATA yields INIT, OPEN|SUSPENDED yields SUSPENDED, and OPEN
            // alone reaches OK.
            if ((state & ConnectionState.EXPECT_DATA) != 0)
                return LabelStates.COMMUNICATION_INIT;
            else if (state.HasFlag(ConnectionState.SUSPENDED))
                return LabelStates.COMMUNICATION_SUSPENDED;
            return LabelStates.OK;
        }

        /// <summary>
        /// Walks every channel in ConnectionManager.channelMapping and collects the settings of
        /// Moxa client connections. Entries that are not MoxaClientConnectionSettings, that point
        /// at NetworkAddress.None, or that Equals one already listed are skipped, so each settings
        /// value appears once.
        /// </summary>
        public static List<MoxaClientConnectionSettings> getConnectionSettingsOfAvailableDevices()
        {
            List<MoxaClientConnectionSettings> availableDevices = new List<MoxaClientConnectionSettings>();
            foreach (List<IConnection> connectionList in ConnectionManager.Instance.channelMapping.Values)
            {
                foreach (var connection in connectionList)
                {
                    if (connection is IMoxaClientConnection)
                    {
                        MoxaClientConnectionSettings settings = ((connection as IMoxaClientConnection).GetConnectionSettings() as MoxaClientConnectionSettings);
                        if (settings != null && !NetworkAddress.None.Equals(settings.NetworkAddress) && availableDevices.IndexOf(settings) < 0)
                        {
                            availableDevices.Add(settings);
                        }
                    }
                }
            }
            return availableDevices;
        }

        /// <summary>
        /// Snapshots the Moxa client connections first. Returns true at the first one whose first
        /// state has OPEN without EXPECT_DATA or Disconnecting; connections with no states are
        /// ignored.
        /// </summary>
        public static bool HasAnyActiveMoxaConnections()
        {
            var connections = ConnectionManager.Instance.channelMapping.Values.SelectMany(a => a).Where(b => b is IMoxaClientConnection);
            foreach (var connection in connections.ToList())
            {
                if (connection.ConnectionStates == null || connection.ConnectionStates.Count == 0)
                    continue;
                var state = connection.ConnectionStates[0];
                if (state.HasFlag(ConnectionState.OPEN)
                    && !state.HasFlag(ConnectionState.EXPECT_DATA)
                    && !state.HasFlag(ConnectionState.Disconnecting))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Splits the available devices at DeviceID 48. IDs below 48 go here, while 48 and above go
        /// to getConnectionSettingsOfAvailableTMIBs, so the two lists never overlap and together
        /// cover the whole list.
        /// </summary>
        public static List<MoxaClientConnectionSettings> getConnectionSettingsOfAvailableSensors()
        {
            List<MoxaClientConnectionSettings> availableSensors = getConnectionSettingsOfAvailableDevices();
            if (availableSensors == null)
                return null;
            availableSensors = availableSensors.Where(a => a.DeviceID < 48).ToList();
            return availableSensors;
        }

        public static List<MoxaClientConnectionSettings> getConnectionSettingsOfAvailableTMIBs()
        {
            List<MoxaClientConnectionSettings> availableTMIBs = getConnectionSettingsOfAvailableDevices();
            if (availableTMIBs == null)
                return null;
            availableTMIBs = availableTMIBs.Where(a => a.DeviceID >= 48).ToList();
            return availableTMIBs;
        }

        /// <summary>
        /// Returns the first Moxa client, in channel order, whose DetectedSerialID equals the
        /// serial, or null when none does.
        /// </summary>
        public static IMoxaClientConnection GetMoxaConnection(uint deviceSerial)
        {
            foreach (List<IConnection> connectionList in ConnectionManager.Instance.channelMapping.Values)
                foreach (var connection in connectionList)
                {
                    if (connection is IMoxaClientConnection)
                        if ((connection as IMoxaClientConnection)?.DetectedSerialID == deviceSerial)
                        {
                            return (connection as IMoxaClientConnection);
                        }
                }
            return null;
        }

        /// <summary>
        /// Returns the first RS485 serial-port connection, in channel order, whose DeviceSerial
        /// equals the serial, or null when none does.
        /// </summary>
        public static IRS485SerialPortConenction GetRS485Connection(uint serial)
        {
            foreach (List<IConnection> connectionList in ConnectionManager.Instance.channelMapping.Values)
                foreach (var connection in connectionList)
                {
                    if (connection is IRS485SerialPortConenction)
                        if ((connection as IRS485SerialPortConenction)?.DeviceSerial == serial)
                        {
                            return (connection as IRS485SerialPortConenction);
                        }
                }
            return null;
        }

        /// <summary>
        /// Same search as GetRS485Connection, but returns that connection's COMPort. String.Empty
        /// means no connection with that serial was found.
        /// </summary>
        public String GetRS485ConnectionAsString(uint serial)
        {
            foreach (List<IConnection> connectionList in ConnectionManager.Instance.channelMapping.Values)
                foreach (var connection in connectionList)
                {
                    if (connection is IRS485SerialPortConenction)
                        if ((connection as IRS485SerialPortConenction)?.DeviceSerial == serial)
                        {
                            return (connection as IRS485SerialPortConenction)?.COMPort;
                        }
                }

            return String.Empty;
        }

        /// <summary>
        /// Delegates to the first connection named HW_RS485 and passes its result through. The
        /// method returns -1 when there is no such connection or when anything throws, including
        /// the case where the named connection is not an HW_RS485.
        /// </summary>
        public int CloseCOMPort(String COMPort)
        {
            try
            {
                foreach (IConnection connection in ConnectionManager.Instance.Connections)
                {
                    if (connection.ConnectionName == "HW_RS485")
                        return ((connection as HW_RS485).CloseCOMPort(COMPort));
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Counterpart of CloseCOMPort, with the same -1 convention.
        /// </summary>
        public int ReOpenCOMPort(String COMPort)
        {
            try
            {
                foreach (IConnection connection in ConnectionManager.Instance.Connections)
                {
                    if (connection.ConnectionName == "HW_RS485")
                        return ((connection as HW_RS485).ReOpenCOMPort(COMPort));
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        public bool HaveAnySensorsAtTMIBv2WrongIP()
        {
            return false;
        }

        public Dictionary<string, List<string>> SensorsAtTMIBv2WrongIP()
        {
            return new Dictionary<string, List<string>>();
        }


        /// <summary>
        /// Returns the first match in ConnectionManager order. HW proxies match by communication
        /// type, and any other proxy is skipped before the switch. For a type the switch does not
        /// handle, the first non-proxy connection ends the search with null.
        /// </summary>
        private IConnection getConnectionOfType(DeviceType type)
        {
            // Iterates over a ToList copy, so changes to the live list during the loop do not
            // affect this pass.
            foreach (IConnection connection in ConnectionManager.Instance.Connections.ToList())
            {
                if (connection is ProxyConnection)
                {
                    var proxyCon = (connection as ProxyConnection);
                    if (!proxyCon.IsHWModule || proxyCon.Type != type.ToCommunicationType())
                        continue;
                    return proxyCon;
                }
                switch (type)
                {
                    case DeviceType.CAN:
                        if (connection is ICANConnection)
                            return connection;
                        break;
                    case DeviceType.RS485:
                        if (connection is IRS485Connection)
                            return connection;
                        else if (connection is IRS485SerialPortConenction)
                            return connection;
                        break;
                    case DeviceType.ETHERNET:
                        if (connection is IMoxaOnCellConnection)
                            return connection;
                        break;
                    case DeviceType.UDP_ETHERNET:
                        if (connection is ISMSEthernetConnection)
                            return connection;
                        break;
                    case DeviceType.REST:
                        if (connection is IRESTConnection)
                            return connection;
                        break;
                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Like getConnectionOfType but collects every match. For types the switch does not handle,
        /// only matching HW proxies are returned. An empty list means there are no matches.
        /// </summary>
        private List<IConnection> getConnectionsOfType(DeviceType type)
        {
            var connections = new List<IConnection>();
            foreach (IConnection connection in ConnectionManager.Instance.Connections.ToList())
            {
                if (connection is ProxyConnection)
                {
                    var proxyCon = (connection as ProxyConnection);
                    if (proxyCon.IsHWModule && proxyCon.Type == type.ToCommunicationType())
                        connections.Add(proxyCon);
                    continue;
                }
                switch (type)
                {
                    case DeviceType.CAN:
                        if (connection is ICANConnection)
                            connections.Add(connection);
                        break;
                    case DeviceType.RS485:
                        if (connection is IRS485Connection)
                            connections.Add(connection);
                        else if (connection is IRS485SerialPortConenction)
                            connections.Add(connection);
                        break;
                    case DeviceType.ETHERNET:
                        if (connection is IMoxaOnCellConnection)
                            connections.Add(connection);
                        break;
                    case DeviceType.UDP_ETHERNET:
                        if (connection is ISMSEthernetConnection)
                            connections.Add(connection);
                        break;
                    case DeviceType.REST:
                        if (connection is IRESTConnection)
                            connections.Add(connection);
                        break;
                    default:
                        break;
                }
            }
            return connections;
        }

        /// <summary>
        /// Check order matters, because client interfaces are tested before master interfaces.
        /// IMoxaOnCellConnection and ISMSEthernetConnection map to a type only when withMaster is
        /// true; otherwise they fall through to the remaining checks.
        /// </summary>
        private static DeviceType getTypeOfConnection(IConnection connection, bool withMaster)
        {
            if (connection == null)
                return DeviceType.UNDEFINED;
            if (connection is ICANDeviceConnection)
                return DeviceType.CAN;
            if (connection is IRS485SerialPortConenction)
                return DeviceType.RS485;
            if (connection is ISMSEtherentClientConnection)
                return DeviceType.UDP_ETHERNET;
            if (connection is IMoxaClientConnection)
                return DeviceType.ETHERNET;
            if (connection is IMoxaOnCellConnection && withMaster)
                return DeviceType.ETHERNET;
            if (connection is ISMSEthernetConnection && withMaster)
                return DeviceType.UDP_ETHERNET;
            if (connection is IRESTClientConnection)
                return DeviceType.REST;
            if (connection is ProxyConnection)
                return (connection as ProxyConnection).Type.ToDeviceType();
            return DeviceType.UNDEFINED;
        }



        /*Define one bus for a device type; if this is not possible the device has UNDEFINED*/
        public static DeviceType GetDeviceTypeOfBus(int bus)
        {
            List<IConnection> connections = null;
            if (ConnectionManager.Instance.channelMapping.TryGetValueNotNull(bus, out connections))
            {
                // Master connections count as UNDEFINED here because withMaster is false. For
                // example, a bus with two CAN device connections yields CAN, while a bus mixing a
                // CAN and an RS485 connection has two distinct types and yields UNDEFINED. An
                // empty bus, or one the lookup does not find, is UNDEFINED too.
                var deviceTypes_in_bus = connections.Select(a => getTypeOfConnection(a, false)).Distinct();
                if (deviceTypes_in_bus.Count() == 1)
                    return deviceTypes_in_bus.First();
            }
            return DeviceType.UNDEFINED;
        }

        /// <summary>
        /// Builds fresh settings for one link from the current topology. Returns null when settings
        /// are not loaded or the type has no builder. A missing bus mapping is added to the
        /// topology with its default, so this call can change the stored settings.
        /// </summary>
        private ConnectionSettings getConnectionSettingsOfType(DeviceType type)
        {
            if (Master?.settings is null)
                return null;
            if (!Topology.DeviceToBusMapping.ContainsKey(type))
                Topology.DeviceToBusMapping.Add(type, TopologySettings.getDefaultDeviceToBusMapping(type));
            // The mapping's OffsetRangeStart becomes the settings offset for every type except
            // UDP_ETHERNET, whose builder passes 0.
            int offsetStart = Topology.DeviceToBusMapping[type].OffsetRangeStart;
            switch (type)
            {
                case DeviceType.CAN:
                    return new CANConnectionSettings(offsetStart, CANBaudrate);
                case DeviceType.RS485:
                    return createRS485ConnectionSettings(offsetStart);
                case DeviceType.VIRTUAL:
                    return new ConnectionSettings(offsetStart);
                case DeviceType.ETHERNET:
                    return createEthernetSettings(offsetStart, TargetAddress, TargetPort, MoxaMode);
                case DeviceType.REST:
                    // REST settings reuse the Moxa TargetAddress as their base address.
                    return createRESTSettings(offsetStart, TargetAddress);
                case DeviceType.UDP_ETHERNET:
                    return createSMSEthernetSettings(AliveMulticastAddress, AliveMulticastPort, AliveClientID, UDPAddress, UDPPort);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Maps each active sensor whose topology type is RS485 to its serial number and bus, and
        /// pairs every port in COMPorts with a baud rate. The duplex mode is always full duplex.
        /// </summary>
        private RS485ConnectionSettings createRS485ConnectionSettings(int offset)
        {
            var deviceMapping = new List<RS485ConnectionSettings.DeviceMapping>();
            foreach (var sensor in tisf.Sensors.Values)
            {
                if (sensor.IsActive && tisf.Topology.getSensorDevType(sensor.Key) == DeviceType.RS485)
                {
                    deviceMapping.Add(new RS485ConnectionSettings.DeviceMapping(sensor.SerialNumberAsUInt32, tisf.Bus(sensor)));
                }
            }

            var rs485ComPortBaudrates = new List<RS485ConnectionSettings.RS485ComPortHelper>();
            // For example, with two ports in COMPorts and only the first present in
            // rs485ComPortBaudrates, the first keeps its stored rate and the second gets 115200.
            foreach (var COMPort in COMPorts)
            {
                var baudrate = RS485ConnectionSettings.RS485Baudrates._115200;
                if (this.rs485ComPortBaudrates.ContainsKey(COMPort))
                    baudrate = this.rs485ComPortBaudrates[COMPort].BaudRate;
                rs485ComPortBaudrates.Add(new RS485ConnectionSettings.RS485ComPortHelper(COMPort, baudrate, false));
            }

            // The bus-wide RS485Baudrate is passed alongside the per-port list.
            return new RS485ConnectionSettings(offset, RS485Baudrate, COMPorts, true, RS485ConnectionSettings.RS485DuplexModes.FULL_DUPLEX, deviceMapping, true, rs485ComPortBaudrates);
        }

        /// <summary>
        /// Gathers TCP/IP clients from real TMIBs, sensors and the device manager's servers into
        /// one list. Active servers are added unless they are one of the two REST unit types
        /// excluded below. Active sub-servers are added whether or not their parent is active.
        /// </summary>
        private ConnectionSettings createEthernetSettings(int offset, NetworkAddress address, uint port, MoxaOnCellConnectionSettings.Modes mode)
        {
            var settings = new ConnectionSettingsClientList(offset, address, port, mode);
            foreach (var tmib in tisf.RealTMIBs)
            {
                if (shallSetTCPIPDevice(tmib))
                    addTCPIPDevice(settings.Clients, tmib);
            }

            foreach (var sensor in tisf.Sensors.Values)
            {
                if (shallSetTCPIPDevice(sensor))
                    addTCPIPDevice(settings.Clients, sensor);
            }

            foreach (var server in Master.DeviceManager.Servers)
            {
                if (server.IsActive && (server.UnitType != UnitType.UMRR_11_REST && server.UnitType != UnitType.UMRR_96_T153_T_REST))
                    addTCPIPDevice(settings.Clients, server);
                foreach (var subServer in server.SubServer)
                {
                    if (subServer.IsActive)
                        addTCPIPDevice(settings.Clients, subServer);
                }
            }
            return settings;
        }

        /// <summary>
        /// UMRR_96_T153_T_REST TMIBs are never set up over TCP/IP. Any other TMIB qualifies when it
        /// is active and has a serial number, or in discovery mode when the configuration marks a
        /// possible TMIB.
        /// </summary>
        private bool shallSetTCPIPDevice(SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings t)
        {
            if ((t == null || UnitType.UMRR_96_T153_T_REST == t.UnitType))
                return false;
            return (!string.IsNullOrWhiteSpace(t.SerialNumber) && t.IsActive) || (tisf.IsDiscoveryMode && tisf.Configuration.PossibleTMIB);
        }

        /// <summary>
        /// In discovery mode every non-null sensor qualifies; outside it, only active sensors that
        /// have a serial number.
        /// </summary>
        private bool shallSetTCPIPDevice(SensorSettings s)
        {
            if (s == null)
                return false;
            return (!string.IsNullOrWhiteSpace(s.SerialNumber) && s.IsActive) || tisf.IsDiscoveryMode;
        }

        /// <summary>
        /// A sensor behind a known TMIB is reached through that TMIB: a Moxa TMIB produces an entry
        /// with the TMIB's address, while any other TMIB adds nothing. A directly attached sensor
        /// needs TCP/IP and the ETHERNET topology type. In both paths, a server role uses the
        /// sensor's port and a client role uses -1, based on the relevant IsServer.
        /// </summary>
        private void addTCPIPDevice(List<MoxaAsServerSettings> devices, SensorSettings s)
        {
            if (s.isConnectedToTMIB && tisf.TMIBs.ContainsKey(s.TMIB))
            {
                var tmib = tisf.TMIBs[s.TMIB];
                if (tmib.IsMoxa)
                {
                    // Only server-role TMIBs are de-duplicated, by TMIB address plus sensor port;
                    // client-role entries are always added.
                    if (tmib.IsServer && devices.Any(a => a.NetworkAddress == tmib.NetworkAddress.ToString() && a.Port == s.Port))
                        return;
                    var server = new MoxaAsServerSettings(tmib.NetworkAddress.ToString(), tmib.IsServer ? s.Port : -1, !tmib.IsServer, s.SensorID, tisf.Bus(s), s.SerialNumberAsUInt32);
                    // ComHub TMIBs get TMIBv2Mode and other Moxa TMIBs get TMIBMode.
                    server.Mode = tmib.IsComHub ? global::SmartFrame.App.Settings.Module.HW.Modes.TMIBv2Mode : global::SmartFrame.App.Settings.Module.HW.Modes.TMIBMode;
                    server.CANSpecSubType = Unit.CANSpecIfc(s.UnitType);
                    devices.Add(server);
                }
                return;
            }
            if (!s.isConnectedToTCPIP || DeviceType.ETHERNET != Topology.getSensorDevType(s.Key))
                return;
            // A second sensor on the same address and port is skipped, so each endpoint is listed
            // once.
            if (devices.Any(a => a.NetworkAddress == s.NetworkAddress.ToString() && a.Port == s.Port))
                return;
            var client = new MoxaAsServerSettings(s.NetworkAddress.ToString(), s.IsServer ? s.Port : -1, !s.IsServer, s.SensorID, tisf.Bus(s), s.SerialNumberAsUInt32);
            client.Mode = global::SmartFrame.App.Settings.Module.HW.Modes.UMRRMode;
            client.CANSpecSubType = Unit.CANSpecIfc(s.UnitType);
            devices.Add(client);
        }

        /// <summary>
        /// Adds every qualifying TMIB without a duplicate check. The port is -1 unless the TMIB is
        /// a server, and the mode is always TMIBv2Mode.
        /// </summary>
        private void addTCPIPDevice(List<MoxaAsServerSettings> devices, TMIBSettings t)
        {
            var server = new MoxaAsServerSettings(t.NetworkAddress.ToString(), t.IsServer ? t.Port : -1, !t.IsServer, (int)t.DeviceID, tisf.Bus(t), t.SerialNumberAsUint);
            server.Mode = SmartFrame.App.Settings.Module.HW.Modes.TMIBv2Mode;
            server.CANSpecSubType = Unit.CANSpecIfc(t.UnitType);
            devices.Add(server);
        }

        /// <summary>
        /// Skips an endpoint that is already listed, then derives a channel number from its address
        /// and port.
        /// </summary>
        private void addTCPIPDevice(List<MoxaAsServerSettings> devices, ServerEntry server)
        {
            if (devices.Any(a => a.NetworkAddress == server.Address.Addr && a.Port == server.Port))
            {
                return;
            }
            var firstByte = NetworkUtil.GetLowestByte(server.Address.AsIPAddress);
            // For example, if GetLowestByte returns 20 and the port is 4001, the bus is 20 *
            // 100000 + 4001 = 2004001.
            int bus = firstByte * 100000 + (int)server.Port;
            // On a collision, the channel becomes one above the highest channel in the list, for
            // example 2004002 when 2004001 is the highest.
            if (devices.Any(a => a.Channel == bus))
                bus = (devices.Count > 0 ? devices.Max(a => a.Channel) + 1 : 1);
            var settings = new MoxaAsServerSettings(server.Address.Addr, (int)server.Port, false, -1, bus, 0);
            // REST and UMRR unit types get UMRRMode, the ComHub TMIB gets TMIBv2Mode, and every
            // other type falls back to TMIBMode.
            switch (server.UnitType)
            {
                case UnitType.TMIB_MOXA_REST:
                case UnitType.UMRR_96_T153_T_REST:
                case UnitType.UMRR_11_REST:
                case UnitType.UMRR_96_T153_REST:
                case UnitType.UMRR_0C_REST:
                    settings.Mode = SmartFrame.App.Settings.Module.HW.Modes.UMRRMode;
                    break;
                case UnitType.TMIB_MOXA_COMHUB:
                    settings.Mode = SmartFrame.App.Settings.Module.HW.Modes.TMIBv2Mode;
                    break;
                default:
                    settings.Mode = SmartFrame.App.Settings.Module.HW.Modes.TMIBMode;
                    break;
            }
            settings.CANSpecSubType = Unit.CANSpecIfc(server.UnitType);
            devices.Add(settings);
        }

        /// <summary>
        /// Builds the UDP client list with offset 0. It takes alive-device TMIBs and sensors, plus
        /// active servers whose unit type supports a UDP server.
        /// </summary>
        private ConnectionSettings createSMSEthernetSettings(NetworkAddress multicastIP, uint multicastPort, uint clientID, NetworkAddress address, uint port)
        {
            var settings = new SMSEthernetConnectionSettingsClientList(0, multicastIP, multicastPort, clientID, address, port);
            foreach (var tmib in tisf.RealTMIBs)
            {
                if (shallSetUDPDevice(tmib))
                    addUDPDevice(settings.Clients, tmib);
            }
            foreach (var sensor in tisf.Sensors.Values)
            {
                if (shallSetUDPDevice(sensor))
                    addUDPDevice(settings.Clients, sensor);
            }

            foreach (var server in Master.DeviceManager.Servers)
            {
                if (server.IsActive && UnitConnections.SupportsUDPServer(server.UnitType))
                    addUDPDevice(settings.Clients, server);
            }

            return settings;
        }

        /// <summary>
        /// Same rule as for TCP/IP plus IsAliveDevice, so the UMRR_96_T153_T_REST exclusion and the
        /// discovery-mode cases carry over.
        /// </summary>
        private bool shallSetUDPDevice(SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings t)
        {
            return shallSetTCPIPDevice(t) && t.IsAliveDevice;
        }

        private bool shallSetUDPDevice(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s)
        {
            return shallSetTCPIPDevice(s) && s.IsAliveDevice;
        }

        /// <summary>
        /// Sensors behind a known non-ComHub TMIB are skipped. The rest continue only if the
        /// topology assigns them UDP_ETHERNET. Address and port are filled only in the server role;
        /// a client-role sensor is added with an empty address and port 0 and carries its ClientID.
        /// </summary>
        private void addUDPDevice(List<MoxaAsServerSettings> devices, SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s)
        {
            if (s.isConnectedToTMIB && tisf.TMIBs.ContainsKey(s.TMIB) && !tisf.TMIBs[s.TMIB].IsComHub)
                return;
            if (DeviceType.UDP_ETHERNET != Topology.getSensorDevType(s.Key))
                return;
            string addr = string.Empty;
            int port = 0;
            if (s.IsServer)
            {
                port = s.Port;
                addr = s.NetworkAddress.AsIPAddress.ToString();
            }
            var settings = new MoxaAsServerSettings(addr, port, !s.IsServer, 0, tisf.Bus(s), s.SerialNumberAsUInt32);
            settings.Mode = global::SmartFrame.App.Settings.Module.HW.Modes.UDPMode;
            settings.ClientID = s.ClientID;
            settings.CANSpecSubType = Unit.CANSpecIfc(s.UnitType);
            devices.Add(settings);
        }

        /// <summary>
        /// Adds each TMIB with a client ID that Unit.SN2ID derives from its serial, with no
        /// address, port 0 and no duplicate check.
        /// </summary>
        private void addUDPDevice(List<MoxaAsServerSettings> devices, SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings t)
        {
            var settings = new MoxaAsServerSettings(Unit.SN2ID(t.SerialNumberAsUint, Unit.ClientIDTypes.TMIB), tisf.Bus(t), t.SerialNumberAsUint, string.Empty, 0);
            settings.Mode = global::SmartFrame.App.Settings.Module.HW.Modes.UDPMode;
            settings.CANSpecSubType = Unit.CANSpecIfc(t.UnitType);
            devices.Add(settings);
        }

        /// <summary>
        /// Skips endpoints that are already listed. NetworkUtil.Address2ID derives the serial from
        /// address and port, and the client ID comes from that serial. The channel is the client ID
        /// converted to int, replaced by the highest channel plus one if already in use.
        /// </summary>
        private void addUDPDevice(List<MoxaAsServerSettings> devices, ServerEntry server)
        {
            if (devices.Any(a => a.NetworkAddress == server.Address.Addr && a.Port == server.Port))
                return;
            var SerialId = NetworkUtil.Address2ID(server.Address.AsIPAddress, server.Port);
            var clientId = Unit.SN2ID(SerialId, Unit.ClientIDTypes.HMIPREMIUM);
            int bus = Convert.ToInt32(clientId);
            if (devices.Any(a => a.Channel == bus))
                bus = (devices.Count > 0 ? devices.Max(a => a.Channel) + 1 : 1);
            var settings = new MoxaAsServerSettings(server.Address.Addr, (int)server.Port, false, 0, bus, SerialId);
            settings.Mode = global::SmartFrame.App.Settings.Module.HW.Modes.UDPMode;
            settings.ClientID = clientId;
            settings.CANSpecSubType = Unit.CANSpecIfc(server.UnitType);
            devices.Add(settings);
        }

        /// <summary>
        /// REST clients come from qualifying real TMIBs and from active UMRR_96_T153_T_REST servers
        /// whose reachability flag is OK; sensors are not added.
        /// </summary>
        private ConnectionSettings createRESTSettings(int offset, NetworkAddress address)
        {
            var settings = new RESTConnectionSettingsClientList(offset, address);
            foreach (var tmib in tisf.RealTMIBs)
            {
                if (shallSetRESTDevice(tmib))
                    addRESTDevice(settings.Clients, tmib);
            }
            foreach (var server in Master.DeviceManager.Servers)
            {
                if (server.IsActive && server.UnitType == UnitType.UMRR_96_T153_T_REST && server.IsReachable == FlagStateControl.FlagStates.OK)
                    addRESTDevice(settings.Clients, server);
            }
            return settings;
        }

        /// <summary>
        /// Unlike the TCP/IP rule, there is no IsActive check. Any TMIB with a serial number
        /// qualifies, as does any TMIB in discovery mode when a possible TMIB is configured.
        /// </summary>
        private bool shallSetRESTDevice(SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings t)
        {
            if (t == null)
                return false;
            return (!string.IsNullOrWhiteSpace(t.SerialNumber)) || (tisf.IsDiscoveryMode && tisf.Configuration.PossibleTMIB);
        }

        /// <summary>
        /// Copies the TMIB's 16-bit port, path and credentials into the REST server entry, without
        /// a duplicate check.
        /// </summary>
        private void addRESTDevice(List<HMIRESTServerSettings> devices, TMIBSettings t)
        {
            var settings = new HMIRESTServerSettings(t.NetworkAddress.ToString(), t.Port16, false, (int)t.DeviceID, tisf.Bus(t), t.SerialNumberAsUint);
            settings.Path = t.Path;
            settings.UserName = t.UserName;
            settings.Password = t.Password;
            devices.Add(settings);
        }

        /// <summary>
        /// Skips listed endpoints. The channel is the value Unit.IP2SN derives from the address,
        /// raised to the highest channel plus one on a collision.
        /// </summary>
        private void addRESTDevice(List<HMIRESTServerSettings> devices, ServerEntry server)
        {
            if (devices.Any(a => a.NetworkAddress == server.Address.Addr && a.Port == server.Port))
                return;
            int bus = (int)Unit.IP2SN(server.Address.AsIPAddress);
            if (devices.Any(a => a.Channel == bus))
                bus = (devices.Count > 0 ? devices.Max(a => a.Channel) + 1 : 1);
            var settings = new HMIRESTServerSettings(server.Address.Addr, (uint)server.Port, false, -1, bus, 0);
            devices.Add(settings);
        }


        /// <summary>
        /// Units of the UMRR_RR family keep the source address. For all others, the byte at index 3
        /// is replaced by CalcLastIPByte and the first three bytes are kept. The default type
        /// argument is (UnitType)(-1), which takes whichever branches that value matches.
        /// </summary>
        public static IPAddress CalcIPAddressFromSerial(uint serial, IPAddress source, UnitType type = (UnitType)(-1))
        {
            if (Unit.IsFamilyUMRR_RR(type))
                return source;
            byte[] ipBytes = source.GetAddressBytes();
            ipBytes[3] = CalcLastIPByte(serial, type);
            return new IPAddress(ipBytes);
        }

        /// <summary>
        /// Converts to IPAddress and back through the string form, so source must not be null.
        /// </summary>
        public static NetworkAddress CalcIPAddressFromSerial(uint serial, NetworkAddress source, UnitType type = (UnitType)(-1))
        {
            return new NetworkAddress(CalcIPAddressFromSerial(serial, source.AsIPAddress, type).ToString());
        }

        /// <summary>
        /// Maps a serial to a host byte: PMD gives 11 + serial % 244, in the range 11 to 254, and
        /// other types give 2 + serial % 253, in the range 2 to 254. For example, serial 1000 gives
        /// 11 + 24 = 35 for PMD and 2 + 241 = 243 otherwise.
        /// </summary>
        private static byte CalcLastIPByte(uint serial, UnitType type)
        {
            if (type == UnitType.PMD)
                return (byte)(11 + serial % (254 - 10));
            return (byte)(2 + serial % (254 - 1));
        }
    }
}
