/*
 * Keeps an editable model of the sensors and TMIB-style hubs held in the master configurator's
 * TISF settings, and revalidates serials, connections and network addresses whenever one of the
 * wrapped items raises a property change. Init must run first: it moves Mode from None to Setup,
 * wraps each settings entry in a TopologySensor or TopologyTMIB, records its bus in OldBusMapping
 * and normalises the sensor-to-device-type mapping. Reset and Dispose tear this state down again.
 * Connect, Disconnect, Remove and CreateTMIB change the settings through Master and the wrapper
 * lists together. SetupTopology pushes the result to the connection layer and resynchronises bus
 * and TMIB settings when the devices or their buses differ from the snapshot taken in Init.
 */
using Newtonsoft.Json;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using static SmartFrame.UnitConnections;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;
    using SmartFrame.Modules.DataPro.Commander;
    /// <summary>
    /// Manages device topology, including sensors, TMIBs, and network configurations.
    /// Handles topology validation, drag-and-drop, error reporting, and synchronization with system settings.
    /// </summary>
    public class TopologyManager : INotifyPropertyChangedImpl, IDragDropAnchor, IDisposable
    {
        #region Static Properties
        /// <summary>
        /// List of supported sensor types.
        /// </summary>
        public static ObservableList<UnitType> SupportedSensorTypes = new ObservableList<UnitType>()
        {
            UnitType.UMRR10,
            UnitType.SRR2_4,
            UnitType.UMRR0F,
            UnitType.UMRR11_Type53,
            UnitType.UMRR11_Type45,
        };

        /// <summary>
        /// List of supported TMIB types.
        /// </summary>
        public static ObservableList<UnitType> SupportedTMIBTypes = new ObservableList<UnitType>()
        {
            UnitType.MoxaOnCell,
        };

        /// <summary>
        /// List of supported device communication types.
        /// </summary>
        public static ObservableList<CommunicationHelper.DeviceType> SupportedDeviceTypes = GetSupportedDeviceTypes();

        /// <summary>
        /// Runs once, as the initializer of a static field, so the list reflects which modules were
        /// available when the class was first used. Types are appended in the order CAN, RS485,
        /// Ethernet, virtual, and unavailable ones are skipped, so the list can be empty.
        /// </summary>
        private static ObservableList<CommunicationHelper.DeviceType> GetSupportedDeviceTypes()
        {
            ObservableList<CommunicationHelper.DeviceType> result = new ObservableList<CommunicationHelper.DeviceType>();
            if (ModuleManager.Instance.isCANModuleAvailable())
            {
                result.Add(CommunicationHelper.DeviceType.CAN);
            }
            if (ModuleManager.Instance.isRS485ModuleAvailable())
            {
                result.Add(CommunicationHelper.DeviceType.RS485);
            }
            if (ModuleManager.Instance.isEthernetModuleAvailable())
            {
                result.Add(CommunicationHelper.DeviceType.ETHERNET);
            }
            if (ProtectionHelper.Instance.VirtualDeviceSupported())
            {
                result.Add(CommunicationHelper.DeviceType.VIRTUAL);
            }
            return result;
        }
        #endregion

        #region Static Classes
        /// <summary>
        /// Enumerates possible error types in the topology.
        /// </summary>
        public enum Errors
        {
            /// <summary>
            /// The constructor gives each value exactly one entry in ErrorMessages, and UpdateError
            /// finds entries by this value.
            /// </summary>
            DuplicateSerial,
            InvalidSerial,
            InvalidNetwork,
            NotConnectedTMIBs
        }
        #endregion


        #region Private Properties
        /// <summary>
        /// Resolves through Master on every read, so it is null whenever Master or its settings
        /// are, for example after Dispose has cleared Master.
        /// </summary>
        private TISFSettings tisf
        {
            get
            {
                return Master?.settings?.TISF;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Reference to the main configurator view.
        /// </summary>
        public View_TMEMConfigurator Master { get; set; }

        /// <summary>
        /// Communication helper instance.
        /// </summary>
        public CommunicationHelper ComHelper { get { return Master?.communicationHelper; } }

        /// <summary>
        /// Device manager instance for device discovery and management.
        /// </summary>
        public DeviceManager DeviceManager { get { return Master?.DeviceManager; } }
        #endregion

        #region Observable Properties
        /// <summary>
        /// List of all sensors in the topology.
        /// </summary>
        public ObservableList<TopologySensor> Sensors
        {
            get { return sensors; }
            set
            {
                if (sensors != value)
                {
                    sensors = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// List of all TMIBs (TMIB devices) in the topology.
        /// </summary>
        public ObservableList<TopologyTMIB> TMIBs
        {
            get { return tmibs; }
            set
            {
                if (tmibs != value)
                {
                    tmibs = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// List of available local host network addresses.
        /// </summary>
        public ObservableList<NetworkAddress> AvailableHostAdresses
        {
            get { return availableHostAdresses; }
            set
            {
                if (availableHostAdresses != value)
                {
                    availableHostAdresses = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// List of available TMIB network addresses.
        /// </summary>
        public ObservableList<NetworkAddress> AvailableTMIBAdresses
        {
            get { return availableTMIBAddresses; }
            set
            {
                if (availableTMIBAddresses != value)
                {
                    availableTMIBAddresses = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// List of available sensor network addresses.
        /// </summary>
        public ObservableList<NetworkAddress> AvailableSensorAddresses
        {
            get { return availableSensorAdresses; }
            set
            {
                if (availableSensorAdresses != value)
                {
                    availableSensorAdresses = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Current topology mode (setup, measure, etc.).
        /// </summary>
        public TopologyModes Mode
        {
            get { return mode; }
            set
            {
                if (mode != value)
                {
                    mode = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Indicates if the topology has an invalid subnet configuration.
        /// </summary>
        public bool HasInvalidSubnet
        {
            get
            {
                return hasInvalidSubnet;
            }
            set
            {
                if (hasInvalidSubnet != value)
                {
                    hasInvalidSubnet = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// List of error messages for various topology validation errors.
        /// </summary>
        public ObservableList<MutableData<Errors, String>> ErrorMessages
        {
            get { return errorMessages; }
            set
            {
                if (errorMessages != value)
                {
                    errorMessages = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Recomputed by UpdateError: true when any entry other than NotConnectedTMIBs has a
        /// non-empty message. An active TMIB with no sensors shows its message but leaves this
        /// false on its own.
        /// </summary>
        public bool HasAnyErrors
        {
            get
            {
                return hasAnyErrors;
            }
            set
            {
                if (hasAnyErrors != value)
                {
                    hasAnyErrors = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the command to disconnect a sensor from its TMIB.
        /// Called when the user requests disconnecting a sensor.
        /// </summary>
        public ICommand DisconnectSensor
        {
            get
            {
                if (disconnectSensor == null)
                {
                    // The argument is cast with as, so a non-sensor argument arrives as null,
                    // which Disconnect ignores.
                    disconnectSensor = new RelayCommand((a) => { Disconnect(a as TopologySensor); });
                }
                return disconnectSensor;
            }
            set
            {
                if (disconnectSensor != value)
                {
                    disconnectSensor = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the command to remove a TMIB from the system.
        /// Called when the user requests removal of a TMIB (ComHub).
        /// </summary>
        public ICommand RemoveComHub
        {
            get
            {
                if (removeComHub == null)
                {
                    // Enabled while the settings hold more TMIBs than the configured minimum.
                    // Remove and CreateTMIB raise CanExecuteChanged through
                    // UpdateTMIBCommandStates so the UI can requery this.
                    removeComHub = new RelayCommand((a) => { Remove(a as TopologyTMIB); }, (b) => { return tisf.TMIBs.Count > tisf.Configuration.MinTMIBNumber; });
                }
                return removeComHub;
            }
            set
            {
                if (removeComHub != value)
                {
                    removeComHub = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the command to add a new TMIB (ComHub) to the system.
        /// </summary>
        public ICommand AddComHub
        {
            get
            {
                if (addComHub == null)
                {
                    // Passes key -1 to CreateTMIB, which asks Master for a new settings entry of
                    // type TMIB unless the settings already contain key -1.
                    addComHub = new RelayCommand((a) => { CreateTMIB(); }, (b) => { return tisf.TMIBs.Count < tisf.Configuration.MaxTMIBNumber; });
                }
                return addComHub;
            }
            set
            {
                if (addComHub != value)
                {
                    addComHub = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the command to add a new Moxa to the system.
        /// </summary>
        public ICommand AddMoxa
        {
            get
            {
                if (addMoxa == null)
                {
                    // Shares AddComHub's upper limit on the TMIB count but creates a MoxaOnCell
                    // entry.
                    addMoxa = new RelayCommand((a) => { CreateMoxa(-1); }, (b) => { return tisf.TMIBs.Count < tisf.Configuration.MaxTMIBNumber; });
                }
                return addMoxa;
            }
            set
            {
                if (addMoxa != value)
                {
                    addMoxa = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
        #region TopologyInfo
        private ObservableList<TopologySensor> sensors = new ObservableList<TopologySensor>();
        private ObservableList<TopologyTMIB> tmibs = new ObservableList<TopologyTMIB>();
        private ObservableList<NetworkAddress> availableHostAdresses = new ObservableList<NetworkAddress>();
        private ObservableList<NetworkAddress> availableTMIBAddresses = new ObservableList<NetworkAddress>();
        private ObservableList<NetworkAddress> availableSensorAdresses = new ObservableList<NetworkAddress>();
        /// <summary>
        /// Filled by the constructor with one entry per Errors value; UpdateError changes those
        /// entries in place instead of replacing the list.
        /// </summary>
        private ObservableList<MutableData<Errors, String>> errorMessages = new ObservableList<MutableData<Errors, String>>();
        /// <summary>
        /// Ticks once per second on the dispatcher thread after Init enables it, refreshing the
        /// available address lists; Reset disables it.
        /// </summary>
        private DispatcherTimer Timer { get; set; } = new DispatcherTimer();
        #endregion

        /// <summary>
        /// None means not initialized: Init throws unless Mode is None, and Reset sets it back to
        /// None.
        /// </summary>
        private TopologyModes mode = TopologyModes.None;
        private bool hasInvalidSubnet = false;
        private bool hasAnyErrors = false;
        private ICommand disconnectSensor;
        private ICommand removeComHub;
        private ICommand addComHub;
        private ICommand addMoxa;
        /// <summary>
        /// Cleared while a sensor's activation is copied to its TMIB, so the TMIB handler neither
        /// pushes the state back to every sensor of that TMIB nor runs its own ValidateAll.
        /// </summary>
        private bool IsActiveChangedTMIBEnabled = true;
        /// <summary>
        /// Cleared while TMIBs_PropertyChanged copies a TMIB property to its sensors. The change
        /// events those sensors raise then skip ValidateIPAddresses, and the TMIB handler validates
        /// once afterwards.
        /// </summary>
        private bool IsNetworkValidationEnabled = true;

        /// <summary>
        /// Subscribes to the control, list and timer events but leaves the timer disabled; Init
        /// starts it. The list handlers cast their sender to an item type, so they rely on the
        /// lists raising their items' property changes.
        /// </summary>
        public TopologyManager(View_TMEMConfigurator master)
        {
            if (master == null)
            {
                throw new ArgumentNullException("master");
            }
            Master = master;
            Master.form.MDXControl.PropertyChanged += Master_PropertyChanged;
            TMIBs.PropertyChanged += TMIBs_PropertyChanged;
            Sensors.PropertyChanged += Sensors_PropertyChanged;
            Timer.Tick += Timer_Tick;
            Timer.Interval = TimeSpan.FromSeconds(1);
            // Enum.GetValues returns the values in declaration order, giving four entries whose
            // messages start empty.
            foreach (Errors errortype in Enum.GetValues(typeof(Errors)))
            {
                ErrorMessages.Add(new MutableData<Errors, string>(errortype, String.Empty));
            }
            // Changes the static SupportedTMIBTypes list, so the result is shared by every
            // instance of this class.
            adjustSupportedTMIBTypes();
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes any second call a no-op. Disposing detaches from the MDX control,
        /// disposes and clears the wrappers through Reset, and then drops Master, after which tisf,
        /// ComHelper and DeviceManager all read as null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Master?.form?.MDXControl != null)
                    {
                        Master.form.MDXControl.PropertyChanged -= Master_PropertyChanged;
                    }
                    Reset();
                    Master = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        #region Init/Reset
        /// <summary>
        /// Initializes the topology manager and loads sensors/TMIBs from settings.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if already initialized.</exception>
        public void Init()
        {
            // Init can only run from the None mode; Reset, or a failed Init, makes it callable
            // again.
            if (Mode != TopologyModes.None)
            {
                throw new InvalidOperationException("TopologyManager is already initialized!");
            }
            try
            {
                Mode = TopologyModes.Setup;
                // Runs the settings' sensor/TMIB connection check before any settings entry is
                // read below.
                tisf.CheckRepairSensorsTMIBConnection();
                // From here on, a TargetAddress change on the communication helper revalidates
                // network addresses.
                ComHelper.PropertyChanged += ComHelper_PropertyChanged;
                AvailableHostAdresses = new ObservableList<NetworkAddress>(NetworkUtil.GetAvailableHostNetworkAdresses(true));
                // Snapshot of each device's bus keyed by settings key, compared later in
                // SetupTopology. Sensor and TMIB keys must not overlap, because Dictionary.Add
                // throws on a duplicate key, and the catch below then resets and rethrows.
                OldBusMapping.Clear();

                foreach (SensorSettings setting in tisf.Sensors.Values)
                {
                    OldBusMapping.Add(setting.Key, tisf.Bus(setting));
                    if (tisf.Topology.SensorToDeviceMapping.ContainsKey(setting.Key))
                    {
                        // Preliminary value taken from the stored mapping; the branches below may
                        // overwrite it.
                        setting.IsAliveDevice = tisf.Topology.getSensorDevType(setting.Key) == CommunicationHelper.DeviceType.UDP_ETHERNET;
                    }
                    // A TMIB key of -1 marks an unattached sensor.
                    TopologySensor topsensor = new TopologySensor(setting, tisf) { IsConnected = !(setting.TMIB == -1) };
                    if (topsensor.IsConnected && tisf.validTMIBKey(setting.TMIB))
                    {
                        // A sensor behind a Moxa shares that Moxa's address, as a new
                        // NetworkAddress built from its Addr.
                        if (tisf.TMIBs[setting.TMIB].IsMoxa)
                        {
                            topsensor.NetworkAddress = new NetworkAddress(tisf.TMIBs[setting.TMIB].NetworkAddress.Addr);
                        }
                    }
                    Sensors.Add(topsensor);

                    // Exactly one branch applies. A sensor on a known TMIB takes its mapping from
                    // the TMIB kind. An inactive sensor with no valid TMIB falls back to RS485. An
                    // active UMRR_RR-family sensor with a stored Ethernet or UDP mapping becomes
                    // UDP_ETHERNET and alive. Example: a sensor whose TMIB 3 is a ComHub becomes
                    // UDP_ETHERNET and alive, and loses IsServer if its unit type lacks UDP server
                    // support.
                    if (tisf.validTMIBKey(setting.TMIB))
                    {
                        setting.IsAliveDevice = tisf.TMIBs[setting.TMIB].IsComHub;
                        if (setting.IsAliveDevice)
                        {
                            tisf.Topology.SensorToDeviceMapping[setting.Key] = CommunicationHelper.DeviceType.UDP_ETHERNET;
                            if (!UnitConnections.SupportsUDPServer(setting.UnitType))
                            {   
                                // can not provide DAT messages over Port 151x.
                                // to prevent users, we ignore settings setting.IsServer here.
                                setting.IsServer = false; 
                            }
                        }
                        else 
                        { 
                            tisf.Topology.SensorToDeviceMapping[setting.Key] = CommunicationHelper.DeviceType.ETHERNET;
                            // Behind a non-hub TMIB the sensor uses plain Ethernet and copies the
                            // TMIB's server flag.
                            setting.IsServer = tisf.TMIBs[setting.TMIB].IsServer;
                        }
                    }
                    else if (!setting.IsActive)
                    {
                        // Inactive, unattached sensors lose both the server and the alive flag.
                        tisf.Topology.SensorToDeviceMapping[setting.Key] = CommunicationHelper.DeviceType.RS485;
                        setting.IsServer = setting.IsAliveDevice = false;
                    }
                    else if (tisf.Topology.SensorToDeviceMapping.ContainsKey(setting.Key) && Unit.IsFamilyUMRR_RR(setting.UnitType))
                    {
                        // Sensors with any other stored mapping keep it unchanged.
                        if (tisf.Topology.getSensorDevType(setting.Key) == CommunicationHelper.DeviceType.ETHERNET
                            || tisf.Topology.getSensorDevType(setting.Key) == CommunicationHelper.DeviceType.UDP_ETHERNET)
                        {
                            tisf.Topology.SensorToDeviceMapping[setting.Key] = CommunicationHelper.DeviceType.UDP_ETHERNET;
                            if (!UnitConnections.SupportsUDPServer(setting.UnitType))
                            {
                                setting.IsServer = false;
                            }
                            setting.IsAliveDevice = true;
                        }
                    }
                }
                foreach (TMIBSettings tmibsetting in tisf.TMIBs.Values)
                {
                    OldBusMapping.Add(tmibsetting.Key, tisf.Bus(tmibsetting));
                    // Each TMIB starts as not alive whatever the stored value was. It counts as
                    // connected when its settings list at least one sensor.
                    tmibsetting.IsAliveDevice = false;
                    TMIBs.Add(new TopologyTMIB(tmibsetting, tisf) { IsConnected = (tmibsetting.Sensors.Count > 0) });
                }
                // First refresh of the available addresses; the timer repeats it every second
                // afterwards.
                UpdateAvailableDeviceAdresses();
                // Validation runs only after both lists are complete, because the checks compare
                // sensors and TMIBs with each other.
                ValidateAll();
                Timer.IsEnabled = true;
            }
            catch
            {
                // Leaves the manager in the None mode with empty lists before the exception
                // propagates, so a caller can retry Init.
                Reset();
                throw;
            }
        }
        /// <summary>
        /// Resets the topology to its default state and clears all sensors and TMIBs.
        /// </summary>
        public void Reset()
        {
            // Item disposal runs inside try so that the finally block still empties both lists and
            // resets Mode if one Dispose throws; that exception still propagates.
            try
            {
                // Clears only the drag references; an adorner that is still shown stays in its
                // layer.
                ResetDragDrop();
                Timer.IsEnabled = false;
                foreach (TopologySensor sensor in Sensors)
                {
                    sensor.Dispose();
                }
                foreach (TopologyTMIB tmib in TMIBs)
                {
                    tmib.Dispose();
                }
            }
            finally
            {
                Sensors.Clear();
                TMIBs.Clear();
                Mode = TopologyModes.None;
            }
        }
        #endregion
        #region Setup, Init and Master Notifications
        /// <summary>
        /// ComHub is listed only when Master.useComHUB and settings.EnableUseTMIBv3 are both true,
        /// and is removed otherwise. Because the list is static, the instance that calls this last
        /// decides for all.
        /// </summary>
        private void adjustSupportedTMIBTypes()
        {
            if (!Master.useComHUB)
            {
                SupportedTMIBTypes.Remove(UnitType.ComHub);
                return;
            }
            if (!Master.settings.EnableUseTMIBv3)
            {
                SupportedTMIBTypes.Remove(UnitType.ComHub);
                return;
            }
            if (!SupportedTMIBTypes.Contains(UnitType.ComHub))
            {
                SupportedTMIBTypes.Add(UnitType.ComHub);
            }
        }
        /// <summary>
        /// Handles property changes of the master's view control.
        /// Adjusts the supported TMIB types when the TMIB v3 usage changes.
        /// </summary>
        private void Master_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The flag itself is read from Master.settings inside adjustSupportedTMIBTypes, not
            // from the event arguments.
            if (EventHelper.IsProperty(e, "EnableUseTMIBv3"))
            {
                adjustSupportedTMIBTypes();
            }
        }
        /// <summary>
        /// Each sensor event triggers at most one reaction, chosen by property name in the order
        /// written; the first matching branch wins.
        /// </summary>
        private void Sensors_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TopologySensor sensor = sender as TopologySensor;
            if (sensor != null)
            {
                if (EventHelper.IsProperty(e, "SerialNumber"))
                {
                    ValidateSerials();
                }
                else if (EventHelper.IsProperty(e, "NetworkAddress", "Port", "Path", "TargetDeviceID", "IsServer"))
                {
                    ValidateIPAddresses();
                }
                else if (EventHelper.IsProperty(e, "IsConnected"))
                {
                    ValidateConnections();
                }
                else if (EventHelper.IsProperty(e, "IsActive") && sensor.IsConnected && sensor.IsActive)
                {
                    // activate tmib as well
                    IsActiveChangedTMIBEnabled = false;
                    TopologyTMIB tmib = TMIBs.FirstOrDefault<TopologyTMIB>(a => a.Key == sensor.Sensor.TMIB);
                    if (tmib != null)
                    {
                        tmib.IsActive = sensor.IsActive;
                    }
                    IsActiveChangedTMIBEnabled = true;
                    // Runs after the flag is restored, because the TMIB handler skipped its own
                    // validation while the flag was cleared.
                    ValidateAll();
                }
                else if(EventHelper.IsProperty(e, "DeviceType"))
                {
                    // A new device type invalidates the sensor's proxies. The sensor is
                    // resynchronised into the MDX control before addresses are revalidated with
                    // its new type.
                    Master.ResetDeviceProxies(new int[] { sensor.Sensor.Key });
                    TISFSettings.SynchronizeSensor(Master.form.MDXControl, tisf, sensor.Key, false);
                    ValidateIPAddresses();
                }
            }
        }
        private void TMIBs_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events whose sender is not a TMIB wrapper are ignored.
            TopologyTMIB tmib = sender as TopologyTMIB;
            if (tmib == null)
            {
                return;
            }
            // Example: a Moxa TMIB listing sensors 4 and 7 changes its NetworkAddress. Both
            // sensors receive copies of the new address, their own events skip IP validation, and
            // the single check further down covers all three devices.
            IsNetworkValidationEnabled = false;

            foreach (int sensorKey in tmib.TMIB.Sensors)
            {
                TopologySensor sensor = Sensors.FirstOrDefault<TopologySensor>(a => a.Key == sensorKey);
                if (sensor != null)
                {
                    // When a sensor has just activated this TMIB, the flag is false, so the state
                    // is not copied back and none of the later branches match either.
                    if (EventHelper.IsProperty(e, "IsActive") && IsActiveChangedTMIBEnabled)
                    {
                        sensor.IsActive = tmib.IsActive;
                    }
                    else if (EventHelper.IsProperty(e, "IsServer"))
                    {
                        // Sensors act as servers only behind a Moxa that is a server, the same
                        // rule Connect applies.
                        sensor.IsServer = tmib.IsServer && tmib.IsMoxa;
                    }
                    else if (EventHelper.IsProperty(e, "IsAliveDevice"))
                    {
                        // Sensors are alive when their TMIB is alive or is not a Moxa, the same
                        // rule Connect applies.
                        sensor.IsAliveDevice = tmib.IsAliveDevice || !tmib.IsMoxa;
                    }
                    else if (EventHelper.IsProperty(e, "NetworkAddress"))
                    {
                        if (tmib.IsMoxa)
                            sensor.NetworkAddress = new NetworkAddress(tmib.NetworkAddress.Addr);
                    }
                }
            }
            IsNetworkValidationEnabled = true;
            if (EventHelper.IsProperty(e, "IsActive") && IsActiveChangedTMIBEnabled)
            {
                // The full check is needed because activation changes the connection error and
                // which devices the network checks cover.
                ValidateAll();
            }
            else if (EventHelper.IsProperty(e, "IsConnected"))
            {
                ValidateConnections();
            }
            else if (EventHelper.IsProperty(e, "NetworkAddress", "Port", "TargetDeviceID", "IsServer"))
            {
                ValidateIPAddresses();
            }
            else if (EventHelper.IsProperty(e, "SerialNumber", "UnitType"))
            {
                ValidateSerials();
            }
        }
        private void ComHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (EventHelper.IsProperty(e, "TargetAddress"))
            {
                // The helper's target address can change the IP checks' outcome, so a full address
                // validation follows.
                ValidateIPAddresses();
            }
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            UpdateAvailableDeviceAdresses();
        }
        // always update since it depends on the NetworkAddress of the already connected Moxa
        private void UpdateAvailableDeviceAdresses()
        {
            // Creates new list instances on every call, so the bound properties raise change
            // notifications on every tick even when the content is the same.
            AvailableSensorAddresses = new ObservableList<NetworkAddress>(CommunicationHelper.getConnectionSettingsOfAvailableSensors().Select(a => a.NetworkAddress));
            AvailableTMIBAdresses = new ObservableList<NetworkAddress>(CommunicationHelper.getConnectionSettingsOfAvailableTMIBs().Select(a => a.NetworkAddress));
        }
        private CommunicationType getSensorCommType(TopologySensor ts)
        {
            // Any TMIB key above zero selects MoxaSensor whatever the TMIB's kind is. Other keys
            // use the sensor's device type, and a MoxaSensor result becomes UDPSensor when
            // validTMIBKey rejects the key or the TMIB is a ComHub. Example: key -1 with a type
            // that maps to MoxaSensor becomes UDPSensor if validTMIBKey rejects -1.
            if (ts.Sensor.TMIB > 0)
            {
                return CommunicationType.MoxaSensor;
            }
            else
            {
                CommunicationType type = ts.DeviceType.ToCommunicationType();
                if (CommunicationType.MoxaSensor == type)
                {
                    if (!tisf.validTMIBKey(ts.Sensor.TMIB) || tisf.TMIBs[ts.Sensor.TMIB].IsComHub)
                    {
                        return CommunicationType.UDPSensor;
                    }
                }
                return type;
            }
        }
        /// <summary>
        /// Configures devices to use the current topology configuration.
        /// </summary>
        public void SetupTopology()
        {
            List<CommunicationHelper.DeviceType> activeDevices = new List<CommunicationHelper.DeviceType>();
            // to calculate which sensors to use:
            //  -  all remaining sensors which are still on Bus 0x02 (port of discover-device)
            //  -  all sensors (except the remaining sensors) which are on Ethernet or had be connected on Bus 0x02 (RS485 and CAN)
            {
                // Setting sensors
                foreach (TopologySensor ts in Sensors)
                {
                    // For every communication type the sensor's serial is marked allowed only for
                    // its own type, and additionally for UDPSensor when its topology type is
                    // UDP_ETHERNET; all other types are marked denied.
                    CommunicationType type = getSensorCommType(ts);
                    // popup colors
                    foreach (CommunicationType communicationType in Enum.GetValues(typeof(CommunicationType)))
                    {
                        if (communicationType == type || (communicationType == CommunicationType.UDPSensor && ts.TopologyType == CommunicationHelper.DeviceType.UDP_ETHERNET))
                        {
                            // allow us connected device
                            ConnectionManager.PaintItWhite(ts.Sensor.SerialNumberAsUInt32, communicationType);
                        }
                        else
                        {
                            // deny all other devices
                            ConnectionManager.PaintItBlack(ts.Sensor.SerialNumberAsUInt32, communicationType);
                        }
                    }
                    // Collects each device type used by an active sensor, without duplicates.
                    if (!activeDevices.Contains(ts.DeviceType) && ts.IsActive)
                    {
                        activeDevices.Add(ts.DeviceType);
                    }
                }

                // With at least one active TMIB, Ethernet is added if any Moxa exists and REST if
                // any ComHub exists; these counts include inactive TMIBs. The Moxa mode is Mixed
                // in that case and Alone otherwise.
                if (tisf.TMIBs.Values.Count(a => a.IsActive) > 0)
                {
                    if (!activeDevices.Contains(CommunicationHelper.DeviceType.ETHERNET))
                    {
                        if (tisf.TMIBs.Values.Count(a => a.IsMoxa) > 0)
                        {
                            activeDevices.Add(CommunicationHelper.DeviceType.ETHERNET);
                        }
                    }
                    if (!activeDevices.Contains(CommunicationHelper.DeviceType.REST))
                    {
                        if (tisf.TMIBs.Values.Count(a => a.IsComHub) > 0)
                        {
                            activeDevices.Add(CommunicationHelper.DeviceType.REST);
                        }
                    }
                    ComHelper.MoxaMode = MoxaOnCellConnectionSettings.Modes.Mixed;
                }
                else
                {
                    ComHelper.MoxaMode = MoxaOnCellConnectionSettings.Modes.Alone;
                }
                // setting TMIBs to keep devices active
                foreach (TMIBSettings tmibSetting in tisf.TMIBs.Values)
                {
                    if (tmibSetting.IsMoxa)
                    {
                        ConnectionManager.PaintItWhite(tmibSetting.SerialNumberAsUint, CommunicationType.MoxaSensor);
                    }
                    if (tmibSetting.IsComHub)
                    {
                        ConnectionManager.PaintItWhite(tmibSetting.SerialNumberAsUint, CommunicationType.UDPTMIB);
                    }
                }
                // Assigned before initActiveDevices runs at the end of this method.
                ComHelper.ActiveDevices = activeDevices;
            }
            // check if Sensors are connected with differently
            bool newSensorsBus = false;
            // Keys that Init recorded but that are now neither a TMIB nor a sensor, which means
            // devices removed since Init.
            int remaingSensorsCount = OldBusMapping.Keys.Count(a => !tisf.TMIBs.ContainsKey(a) && !tisf.Sensors.ContainsKey(a));
            // Counts TMIBs and sensors created after Init, since they have no entry in
            // OldBusMapping.
            int newSensorsCount = tisf.TMIBs.Keys.Count(a => !OldBusMapping.ContainsKey(a)) + tisf.Sensors.Keys.Count(a => !OldBusMapping.ContainsKey(a));
            // Example: Init saw sensors 1 and 2 and TMIB 10; the user removes TMIB 10 and adds
            // TMIB 11. One removed plus one new key is more than zero, so the bus settings are
            // resynchronised.
            if (remaingSensorsCount + newSensorsCount > 0)
            {
                newSensorsBus = true;
            }
            // Reached only when no key was added or removed, so the OldBusMapping indexer finds
            // every current key. A single device whose bus differs from the snapshot is enough to
            // trigger the resync.
            if (!newSensorsBus && tisf.Sensors.Values.Count(a => !(tisf.Bus(a) == OldBusMapping[a.Key])) + tisf.TMIBs.Values.Count(a => !(tisf.Bus(a) == OldBusMapping[a.Key])) > 0)
            {
                newSensorsBus = true;
            }
            if (newSensorsBus)
            {
                // fixedSensorIDs is cleared before syncing. The bus is synchronised before the
                // TMIBs, and Master updates its sensors last.
                tisf.fixedSensorIDs = false;
                TISFSettings.SynchronizeBus(Master.settings, tisf);
                TISFSettings.SynchronizeTMIBs(Master.settings, tisf);
                Master.updateSensors();
            }
            // Runs whether or not a resync happened, so the active device list assigned above
            // always takes effect.
            ComHelper.initActiveDevices();
        }
        #endregion
        #region Validations

        /// <summary>
        /// The three checks update separate error entries, so their order does not change the
        /// result.
        /// </summary>
        private void ValidateAll()
        {
            ValidateSerials();
            ValidateConnections();
            ValidateIPAddresses();
        }
        private void ValidateSerials()
        {
            // Only sensors with a non-empty serial are grouped; TMIBs are not checked for
            // duplicates, and sensors with an empty serial keep their previous IsSerialUnique.
            // Example: serials A, A and B mark the two A sensors as not unique and B as unique,
            // and set the DuplicateSerial message.
            var sameSerials = Sensors.Select(a => a).Where(b => !string.IsNullOrEmpty(b.SerialNumber))
                                                .GroupBy(a => a.SerialNumber);
            foreach (var serialGroup in sameSerials)
            {
                foreach (var device in serialGroup)
                {
                    device.IsSerialUnique = serialGroup.Count() < 2;
                }
            }
            bool duplicateExist = sameSerials.Any(a => a.Count() > 1);
            UpdateError(Errors.DuplicateSerial, duplicateExist ? Properties.Resources.Topology_DuplicateSN : String.Empty);

            // Any sensor or TMIB without a serial raises InvalidSerial, except MoxaOnCell units,
            // which are exempt.
            bool invalidExist = Sensors.Select<TopologySensor, TopologyDevice>(a => a).Concat(TMIBs).Any(b => String.IsNullOrEmpty(b.SerialNumber) && b.UnitType != UnitType.MoxaOnCell);
            UpdateError(Errors.InvalidSerial, invalidExist ? Properties.Resources.Topology_InvalidSN : String.Empty);
        }
        private void ValidateConnections()
        {
            // Only active TMIBs without a connected sensor count; UpdateError leaves this entry
            // out of HasAnyErrors.
            UpdateError(Errors.NotConnectedTMIBs, TMIBs.Any(a => !a.IsConnected && a.IsActive) ? Properties.Resources.str_IWTopology_DisconnectedTMIBPresent : String.Empty);
        }
        
        private void ValidateIPAddresses()
        {
            // Returns early while TMIBs_PropertyChanged copies TMIB values to sensors; the handler
            // validates once itself afterwards.
            if (!IsNetworkValidationEnabled)
            {
                return;
            }
            IPAddress minAddress = null;
            IPAddress maxAddress = null;
            foreach (TopologyDevice device in Sensors.Select<TopologySensor, TopologyDevice>(a => a).Concat(TMIBs)) 
            { 
                // Every flag is reset to valid first, so only the checks below can mark a device
                // invalid.
                device.IsSubnetValid = true;
                device.IsPortValid = true;
                device.IsNetworkAddressValid = true;
            }
            HasInvalidSubnet = false;

            // we need to initialize it first (used with copy paste and/or UMRR 0x0F Tunnel)
            IEnumerable<TopologyDevice> devicesToTest = Sensors.Select(a => a).Where(a => (a.DeviceType == CommunicationHelper.DeviceType.ETHERNET && !a.IsConnected) || (a.IsConnected && a.IsServer)).Select<TopologySensor, TopologyDevice>(b => b);
            devicesToTest = devicesToTest.Concat(TMIBs);

            foreach (var device in devicesToTest)
            {
                // Only Ethernet devices that are not servers must lie in the subnet of the Moxa
                // connection address under the TMIB server's subnet mask. minAddress and
                // maxAddress keep the range from the last device checked, for the message below.
                if (device.DeviceType == CommunicationHelper.DeviceType.ETHERNET && !device.IsServer)
                {
                    device.IsSubnetValid = NetworkUtil.CheckIfNetworkAddressIsInSubnetOfTarget(device.NetworkAddress, 
                        ((MoxaOnCellConnectionSettings)(tisf.Topology.MoxaConnectionSettings)).NetworkAddress, 
                        tisf.TMIBServer.SubnetMask, out minAddress, out maxAddress);
                    HasInvalidSubnet = HasInvalidSubnet || !device.IsSubnetValid;
                }
            }
            // Alive devices are left out of the duplicate checks. The result is a bit set: 1 for a
            // shared address, 2 for a shared port.
            int ipPortErrors = CheckForDuplicateIPAddressesPort(devicesToTest.Where(a => !a.IsAliveDevice));
            bool addressErrorExist = (1 == (ipPortErrors & 1));
            bool portErrorExist = (2 == (ipPortErrors & 2));

            // Runs after the flags above are set, because the notification depends on
            // IsNetworkAddressValid.
            TriggerAvailableAddressNotification();
            StringBuilder ipErrors = new StringBuilder();
            if (addressErrorExist)
            {
                ipErrors.AppendLine(Properties.Resources.Topology_DuplicateIPs);
            }
            if (portErrorExist)
            {
                ipErrors.AppendLine("Cannot use same port for same IP address.");
            }
            if (HasInvalidSubnet)
            {
                ipErrors.AppendLine(Properties.Resources.Topology_WrongIP1);
                ipErrors.AppendLine(String.Format("{0} {1} - {2}", Properties.Resources.Topology_WrongIP2, minAddress, maxAddress));
                ipErrors.AppendLine(Properties.Resources.Topology_WrongIP3);
            }
            // The assembled text is trimmed before it becomes the InvalidNetwork message; an empty
            // builder clears that error.
            ParseUtil.TrimEnd(ipErrors);
            UpdateError(Errors.InvalidNetwork, ipErrors.ToString());
        }

        /// <summary>
        /// Test if any IP address is used double. This method checks only devices which are connected by Ethernet and are not disconnetd automatically.
        /// </summary>
        /// <param name="devices">list of all devices in the topology pane which are not alive devices</param>
        private int CheckForDuplicateIPAddressesPort(IEnumerable<TopologyDevice> devices)
        {
            // Bit 1 marks a shared address and bit 2 a shared port; both can be set, for example a
            // result of 3.
            int errorCounter = 0;
            // checking DUPLICATE IP 
            foreach (var device1 in devices)
            {
                if (device1.DeviceType == CommunicationHelper.DeviceType.ETHERNET)
                {
                    // The inner loop walks from the end and stops at device1, so each unordered
                    // pair is compared once. Example: for devices A, B and C, A is compared with C
                    // and B, B with C, and C with none.
                    foreach (var device2 in devices.Reverse<TopologyDevice>())
                    {
                        if (device1 == device2)
                        {
                            break;
                        }
                        else if (device2.DeviceType == CommunicationHelper.DeviceType.ETHERNET && NetworkAddress.IsSameAddress(device1.NetworkAddress, device2.NetworkAddress) && !IsMoxaConnection(device1, device2))
                        {
                            // Two sensors that are each behind some MoxaOnCell, not necessarily
                            // the same one, may share an address as long as their ports differ.
                            // Any other shared address is an address error.
                            if (IsSensorAtTMIB(device1.Key, UnitType.MoxaOnCell) && IsSensorAtTMIB(device2.Key, UnitType.MoxaOnCell))
                            {
                                if (device1.Port == device2.Port)
                                {
                                    errorCounter |= 2;
                                    device1.IsPortValid = false;
                                    device2.IsPortValid = false;
                                }
                            }
                            else
                            {
                                errorCounter |= 1;
                                device1.IsNetworkAddressValid = false;
                                device2.IsNetworkAddressValid = false;
                            }
                        }
                    }
                }
            }
            return errorCounter;
        }

        /// <summary>
        /// Marks devices whose address is invalid or was not in the last refreshed list of
        /// available addresses. Connected sensors and non-Ethernet sensors keep their previous
        /// flag.
        /// </summary>
        private void TriggerAvailableAddressNotification()
        {
            // trigger notifications for adresses which are available
            foreach (TopologySensor sensor in Sensors)
            {
                if (sensor.DeviceType == CommunicationHelper.DeviceType.ETHERNET && !sensor.IsConnected)
                {
                    sensor.NotifyAvailableIPs = (!sensor.IsNetworkAddressValid) || (sensor.IsNetworkAddressValid && !AvailableSensorAddresses.Any(a => a.Equals(sensor.NetworkAddress)));
                }
            }
            foreach (TopologyTMIB tmib in TMIBs)
            {
                tmib.NotifyAvailableIPs = (!tmib.IsNetworkAddressValid) || (tmib.IsNetworkAddressValid && !AvailableTMIBAdresses.Any(a => a.Equals(tmib.NetworkAddress)));
            }
        }
        /// <summary>
        /// An unknown error value changes no message, but HasAnyErrors is still recomputed from all
        /// entries.
        /// </summary>
        private void UpdateError(Errors error, String message)
        {
            MutableData<Errors, String> md = errorMessages.FirstOrDefault<MutableData<Errors, String>>(a => a.Value1 == error);
            if (md != null)
            {
                md.Value2 = message;
            }

            HasAnyErrors = errorMessages.Where(a => a.Value1 != Errors.NotConnectedTMIBs).Any(b => !String.IsNullOrEmpty(b.Value2));
        }
        // its Moxa Connection, if at least one TopologyTMIB is Moxa AND at least one Sensor is Connected on that TMIB.
        private bool IsMoxaConnection(TopologyDevice device1, TopologyDevice device2)
        {
            // && binds tighter than ||, so either device may be the TMIB, and the other one must
            // be a sensor listed by some MoxaOnCell.
            return device1.IsTMIB && IsSensorAtTMIB(device2.Key, UnitType.MoxaOnCell) || device2.IsTMIB && IsSensorAtTMIB(device1.Key, UnitType.MoxaOnCell);
        }

        private bool IsSensorAtTMIB(int sensorKey, UnitType tmibType)
        {
            // Reads the TMIBs' sensor lists from the settings, not from the wrappers.
            return tisf.TMIBs.Values.Any<TMIBSettings>(a => a.UnitType == tmibType && a.Sensors.Contains(sensorKey));
        }
        #endregion

        #region Drag and Drop
        /// <summary>
        /// Filled by Init and read by SetupTopology to detect added, removed or re-bused devices.
        /// </summary>
        private Dictionary<int, int> OldBusMapping { get; set; } = new Dictionary<int, int>();

        public DragDropAdorner Adorner { get; set; }
        public UIElement DraggedElement { get; set; }
        public void UpdateAdorner(DragEventArgs args, String text = null)
        {
            // A no-op outside a drag started by DoDragDrop, because both references are null then.
            if (Adorner == null || DraggedElement == null || args == null)
            {
                return;
            }
            Point relativePos = args.GetPosition(DraggedElement);
            Adorner.Update(relativePos, text);
        }
        public void DoDragDrop(TopologySensor sensor, UIElement draggedElement, Typeface typeface, double fontsize)
        {
            // A null sensor or typeface aborts before any state changes.
            if (sensor == null || typeface == null)
            {
                return;
            }
            sensor.IsDragging = true;
            DraggedElement = draggedElement;
            Adorner = new DragDropAdorner(draggedElement, sensor.Name, typeface, fontsize);

            // Visualize Dragging
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(draggedElement as Visual);
            layer.Add(Adorner);

            // Do Drag Drop
            DataObject dataObject = new DataObject(sensor.Sensor);
            // The drag operation blocks until the drop completes, so the cleanup below runs only
            // afterwards. The dragged data is the sensor's settings object.
            DragDrop.DoDragDrop(draggedElement, dataObject, DragDropEffects.Move);

            // Drag Drop is done -> remove Adorner
            layer.Remove(Adorner);
            sensor.IsDragging = false;
            Adorner = null;
            DraggedElement = null;
        }
        public void ResetDragDrop()
        {
            Adorner = null;
            DraggedElement = null;
        }
        #endregion

        #region Connecting/Disconnecting/Removing
        public TopologyTMIB getTMIB(int sensorKey)
        {
            TopologySensor ts = Sensors.FirstOrDefault<TopologySensor>(a => a.Key == sensorKey);
            return getTMIB(ts);
        }
        public TopologyTMIB getTMIB(TopologyDevice s)
        {
            // Returns null for TMIBs, non-sensor devices, unconnected sensors and an empty TMIB
            // list; otherwise it returns the wrapper whose key matches the sensor's TMIB key.
            if (s == null || s.IsTMIB || !(s is TopologySensor) || !s.IsConnected || !TMIBs.Any())
            {
                return null;
            }
            return TMIBs.FirstOrDefault(a => (a.Key == (s as TopologySensor).Sensor.TMIB));
        }
        /// <summary>
        /// Disconnects a sensor from its currently connected TMIB and resets 
        /// its network and communication properties to default values.
        /// </summary>
        /// <param name="sensorKey">The key of the sensor to disconnect.</param>
        public void Disconnect(int sensorKey, int oldTMIBKey = -1)
        {
            Disconnect(Sensors.FirstOrDefault<TopologySensor>(a => a.Key == sensorKey), oldTMIBKey);
        }
        public void Disconnect(TopologySensor sensor, int oldTMIBKey = -1)
        {
            if (sensor == null)
            {
                return;
            }
            // Matches either the sensor's current TMIB or oldTMIBKey, so callers can release a
            // TMIB after the sensor's settings already point elsewhere.
            TopologyTMIB tmib = TMIBs.FirstOrDefault<TopologyTMIB>(a => a.Key == sensor.Sensor.TMIB || a.Key == oldTMIBKey);
            if (tmib != null)
            {
                // Master updates the settings first, so the following line counts the TMIB's
                // remaining sensors after the removal.
                Master.disconnectTMIBFromSensor(tmib.Key, sensor.Key);
                tmib.IsConnected = (tmib.TMIB.Sensors.Count > 0);
            }
            // The sensor falls back to RS485 and unconnected. Its address is recalculated from the
            // serial number, unit type and current address, replacing any address copied from a
            // Moxa.
            sensor.DeviceType = CommunicationHelper.DeviceType.RS485;
            sensor.IsAliveDevice = false;
            sensor.IsConnected = false;
            sensor.NetworkAddress = CommunicationHelper.CalcIPAddressFromSerial(sensor.Sensor.SerialNumberAsUInt32, sensor.NetworkAddress, sensor.UnitType);
        }

        /// <summary>
        /// remove the given tmib entirely. it can no be used again. Sensors are not allowed to be connected anymore.
        /// </summary>
        /// <param name="tmibKey">key of the TMIB or ComHub to remove</param>
        public void Remove(int tmibKey)
        {
            Remove(TMIBs.FirstOrDefault<TopologyTMIB>(a => a.Key == tmibKey));
        }
        private void Remove(TopologyTMIB tmib)
        {
            if (tmib == null)
            {
                return;
            }
            // Sensors are marked unconnected before Master removes the TMIB from the settings;
            // each change raises an event that revalidates connections.
            foreach (TopologySensor sensor in Sensors.Where(a => a.Sensor.TMIB == tmib.Key))
            {
                sensor.IsConnected = false;
            }
            Master.removeTMIB(tmib.Key);
            // The wrapper is taken out of the list without being disposed here.
            TMIBs.Remove(tmib);
            UpdateTMIBCommandStates();
            ValidateAll();
        }

        /// <summary>
        /// Creates a new TMIB, adds it to the topology and updates the UI.
        /// </summary>
        private void CreateTMIB()
        {
            CreateTMIB(-1, UnitType.TMIB);
        }
        public void CreateMoxa(int tmibKey)
        {
            CreateTMIB(tmibKey, UnitType.MoxaOnCell);
        }
        public void CreateTMIB(int tmibKey, UnitType type = UnitType.TMIB)
        {
            TMIBSettings setting;
            // An existing key wraps the stored settings. Any other key asks Master for a new entry
            // of the given type, placed at the world position of the control's centre. Example: a
            // control of 800 by 600 puts it at the world point for screen position 400, 300.
            if (tisf.TMIBs.ContainsKey(tmibKey))
            {
                setting = tisf.TMIBs[tmibKey];
            }
            else
            {
                setting = Master.addNewTMIB(type);
                setting.Position = Master.form.MDXControl.ScreenToWorld(new Point(Master.form.MDXControl.Width / 2, Master.form.MDXControl.Height / 2));
            }
            TMIBs.Add(new TopologyTMIB(setting, tisf));
            // The TMIB count changed, so the add and remove commands must requery their limits.
            UpdateTMIBCommandStates();
            ValidateAll();
        }
        private void UpdateTMIBCommandStates()
        {
            (AddComHub as RelayCommand)?.RaiseCanExecuteChanged();
            (RemoveComHub as RelayCommand)?.RaiseCanExecuteChanged();
        }
        public Tuple<bool, bool, int> CanConnect(int sensorKey, int tmibKey)
        {
            return CanConnect(Sensors.FirstOrDefault<TopologySensor>(a => a.Key == sensorKey), TMIBs.FirstOrDefault<TopologyTMIB>(a => a.Key == tmibKey));
        }
        /// <summary>
        /// Checks if a sensor can be connected to a TMIB, including sensor capacity and unit compatibility.
        /// </summary>
        /// <param name="sensor">The <see cref="TopologySensor"/> to check.</param>
        /// <param name="tmib">The <see cref="TopologyTMIB"/> to check against.</param>
        /// <returns>Whether the TMIB has capacity left, whether the unit can be connected, and the sensor capacity.</returns>
        public Tuple<bool, bool, int> CanConnect(TopologySensor sensor, TopologyTMIB tmib)
        {
            // A missing sensor or TMIB yields false, false and capacity 0.
            if (sensor == null || tmib == null)
            {
                return new Tuple<bool, bool, int>(false, false, 0);
            }
            // If the sensor got changed it has to be checked based on a unit target node
            DeviceProxy tmibProxy = Master.GetDeviceProxy(tmib.TMIB.Key);
            int sensorCapacity = tmib.TMIB.MaxNofSensors;
            // Example: with MaxNofSensors 4 and three linked sensors, capacity is left; with four
            // it is not. A sensor already linked to this TMIB is counted as well.
            bool exceeding = tmib.TMIB.Sensors.Count >= sensorCapacity;
            // A MoxaOnCell accepts any unit; other TMIBs decide using their own and the sensor's
            // device proxies.
            bool canConnectUnit = tmib.TMIB.UnitType == UnitType.MoxaOnCell || tmib.TMIB.canConnectUnit(sensor.UnitType, tmibProxy, Master.GetDeviceProxy(sensor.Key));
            return new Tuple<bool, bool, int>(!exceeding, canConnectUnit, sensorCapacity);
        }

        /// <summary>
        /// Connects a sensor to a TMIB by its keys and updates device type and network settings.
        /// </summary>
        /// <param name="sensorKey">Sensor device ID.</param>
        /// <param name="tmibKey">TMIB device ID.</param>
        public void Connect(int sensorKey, int tmibKey)
        {
            Connect(Sensors.FirstOrDefault<TopologySensor>(a => a.Key == sensorKey), TMIBs.FirstOrDefault<TopologyTMIB>(a => a.Key == tmibKey));
        }
        /// <summary>
        /// Connects a sensor to a TMIB and updates device type and network settings.
        /// </summary>
        /// <param name="sensor">The <see cref="TopologySensor"/> to connect.</param>
        /// <param name="tmib">The <see cref="TopologyTMIB"/> to connect to.</param>
        public void Connect(TopologySensor sensor, TopologyTMIB tmib)
        {
            if (sensor == null || tmib == null)
            {
                return;
            }
            // When the sensor is already on this TMIB, the link is kept and only the flags below
            // are refreshed. Otherwise it is first released from its old TMIB and then linked in
            // the settings.
            if (sensor.Sensor.TMIB != tmib.Key)
            {
                Disconnect(sensor);
                Master.connectTMIBWithSensor(tmib.Key, sensor.Key);
            }

            // Connect does not call CanConnect; callers decide beforehand whether the link is
            // allowed.
            sensor.DeviceType = CommunicationHelper.DeviceType.ETHERNET;
            // The same rules TMIBs_PropertyChanged applies: alive when the TMIB is alive or not a
            // Moxa, server only behind a Moxa that is a server.
            sensor.IsAliveDevice = tmib.IsAliveDevice || !tmib.IsMoxa;
            sensor.IsServer = tmib.IsServer && tmib.IsMoxa;
            sensor.IsConnected = true;
            tmib.IsConnected = true;
            if (tmib.IsMoxa)
            {
                // Behind a Moxa the sensor shares its address, as a new NetworkAddress built from
                // Addr.
                sensor.NetworkAddress = new NetworkAddress(tmib.NetworkAddress.Addr);
            }
        }
        #endregion
        #region Stuff
        public void ToggleIsActive(int key)
        {
            // Sensors are searched first, so a key found among the sensors never toggles a TMIB.
            // The toggle raises IsActive, which the property handlers propagate and validate.
            TopologySensor ts = Sensors.FirstOrDefault<TopologySensor>(a => a.Key == key);
            if (ts != null)
            {
                ts.IsActive = !ts.IsActive;
            }
            else
            {
                TopologyTMIB tmib = TMIBs.FirstOrDefault<TopologyTMIB>(a => a.Key == key);
                if (tmib != null)
                {
                    tmib.IsActive = !tmib.IsActive;
                }
            }
        }
        #endregion
    }
}
