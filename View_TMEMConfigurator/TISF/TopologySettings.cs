/*
 * Holds a serialisable connection topology: which transport each sensor key uses, the bus-number
 * ranges per transport for sensors and for TMIB units, per-transport enable flags and connection
 * parameters. Every value is read and written through the base class's GetValue/SetValue, with
 * factories supplying defaults when nothing is stored. Bus numbers are worked out on demand:
 * getSensorBus combines a sensor's transport from SensorToDeviceMapping with the range start from
 * DeviceToBusMapping, whose getter re-applies the built-in default ranges on each read, and
 * getTMIBBus does the same with TMIBDeviceToBusMapping. The parameterless constructor seeds the
 * connection settings from the connections known to ConnectionManager, and CompareSettings tells
 * whether two instances differ enough to need hardware reinitialisation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using SmartFrame.Basic;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Settings;
using SmartFrame.Modules.HW.MoxaOnCell;
using SmartFrame.Modules.HW.SMSEthernet;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;

using SmartFrame.Modules.HW.REST;
namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    #region Serializable TISF

    /// <summary>
    /// Settings object compared against another instance through ICompareSettings, producing a
    /// CompareTISFResult.
    /// </summary>
    [Serializable]
    public class TopologySettings : BaseSettingsSerializable,
        ICompareSettings<TopologySettings, CompareTISFResult>
    {
        /// <summary>
        /// First bus number for ETHERNET sensors in getSensorBus, so ETHERNET sensor key 2 lands on
        /// bus 32 regardless of the stored ETHERNET range.
        /// </summary>
        public static readonly int EthernetStartBus = 30;

        /// <summary>
        /// Storage key passed to GetValue/SetValue for SensorToDeviceMapping; it differs from the
        /// property name, so changing this string changes where the mapping is stored and read
        /// back.
        /// </summary>
        private const string SensorMappingPropertyName = "DeviceMappingSensors";

        /// <summary>
        /// Maps a sensor key to its transport; keys missing here are treated as RS485 by
        /// getSensorDevType.
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, CommunicationHelper.DeviceType> SensorToDeviceMapping
        {
            get
            {
                return GetValue(() => new Dictionary<int, CommunicationHelper.DeviceType>(), SensorMappingPropertyName);
            }
            set
            {
                SetValue(value, SensorMappingPropertyName);
            }
        }

        /// <summary>
        /// Because the current device-to-bus-mapping is linked to the UI
        /// and is stored in the global settings, we couldn't change the offsetRanges 
        /// because the global settings aren't updated automatically always. To avoid a complicated update procedure 
        /// for the GlobalSettings an adjustment of the default mapping values was made in order to still have
        /// the new offsetRanges after adapting the default values. 
        /// So if either no global config or an old one is loaded the assigned values are the new default values.
        /// </summary>
        [Browsable(false)]
        public Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> DeviceToBusMapping
        {
            get
            {
                // On each read the stored dictionary (or, if none, fresh defaults that
                // createCurrentDeviceToBusMapping also stores through the setter) is passed
                // through adjustDefaultDeviceToBusMapping, which overwrites the CAN, RS485,
                // ETHERNET, UDP_ETHERNET and VIRTUAL entries with the built-in ranges; REST and
                // any other keys keep their stored values.
                return adjustDefaultDeviceToBusMapping(GetValue(() => createCurrentDeviceToBusMapping(forSensors:true), "DeviceToBusMapping"), forSensors:true);
            }
            set
            {
                SetValue(value, "DeviceToBusMapping");
            }
        }

        /// <summary>
        /// Built-in inclusive bus ranges for sensors per transport; any type without a case,
        /// UNDEFINED included, gets an UNDEFINED mapping of -1 to -1.
        /// </summary>
        public static DeviceToBusMapping getDefaultDeviceToBusMapping(CommunicationHelper.DeviceType device)
        {
            switch (device)
            {
                case CommunicationHelper.DeviceType.CAN:
                    return new DeviceToBusMapping(device, 20, 29);
                case CommunicationHelper.DeviceType.RS485:
                    return new DeviceToBusMapping(device, 10, 19);
                case CommunicationHelper.DeviceType.ETHERNET:
                    return new DeviceToBusMapping(device, 0, 9);
                case CommunicationHelper.DeviceType.UDP_ETHERNET:
                    return new DeviceToBusMapping(device, 40, 57);
                case CommunicationHelper.DeviceType.REST:
                    return new DeviceToBusMapping(device, 60, 69);
                case CommunicationHelper.DeviceType.VIRTUAL:
                    return new DeviceToBusMapping(device, 555, 555);  // Bus doesn't matter for simulated sensors.
                default:
                    return new DeviceToBusMapping(CommunicationHelper.DeviceType.UNDEFINED, -1, -1);
            }
        }

        /// <summary>
        /// Key is a sensor key; a key absent from SensorToDeviceMapping is reported as RS485, so
        /// unmapped sensors follow the RS485 branch of getSensorBus.
        /// </summary>
        public CommunicationHelper.DeviceType getSensorDevType(int Key)
        {
            if (!this.SensorToDeviceMapping.ContainsKey(Key))
            {
                return CommunicationHelper.DeviceType.RS485; //Assume RS485 as a default.
            }
            else
            {
                return this.SensorToDeviceMapping[Key];
            }
        }

        /// <summary>
        /// sensors is used only by the fallback branch, to decide which other sensors count towards
        /// the offset; RS485, ETHERNET and UDP_ETHERNET are computed directly from the key.
        /// </summary>
        public int getSensorBus(int Key, IDictionary<int, SensorSettings> sensors)
        {
            CommunicationHelper.DeviceType deviceType = getSensorDevType(Key);
            // Read before the switch because both the RS485 branch and the fallback branch start
            // from the stored range start; this call may also add a default mapping for the type.
            int rangeStart = getSensorBusOffsetRangeStart(Key);
            switch (deviceType)
            {
                case CommunicationHelper.DeviceType.RS485:
                    // RS485 range start is forced to 10 by the DeviceToBusMapping getter, so
                    // sensor key 3 gets bus 13.
                    return rangeStart + Key;
                case CommunicationHelper.DeviceType.ETHERNET:
                    return EthernetStartBus + Key; // Directly start at new bus numbers.
                case CommunicationHelper.DeviceType.UDP_ETHERNET:
                    // Uses the built-in UDP_ETHERNET start (40) rather than the stored mapping, so
                    // key 5 always gives bus 45.
                    return getDefaultDeviceToBusMapping(deviceType).OffsetRangeStart + Key;
                default:
                    // Virtual sensors (bus 555) keep their bus.
                    if (555 != rangeStart)
                    {
                        // For any other type the bus begins one above the range start, e.g. CAN
                        // start 20 gives 21; an UNDEFINED start of -1 becomes 0.
                        rangeStart++;
                    }

                    // Code to remove bus offset sensors before sensorKey below.
                    int sensorsBefore = deviceType == CommunicationHelper.DeviceType.ETHERNET ? 16 : 0;
                    // Iterates a snapshot of the mapping and counts sensors of the same transport
                    // with a smaller key that are either absent from sensors or not connected to a
                    // TMIB.
                    foreach (var sensorEntry in this.SensorToDeviceMapping.ToList())
                    {
                        // The current sensor should only be removed from the offset calculation if it is really in the sensors dictionary.
                        if (!sensors.ContainsKey(sensorEntry.Key) || !sensors[sensorEntry.Key].isConnectedToTMIB)
                        {
                            if (deviceType == sensorEntry.Value && sensorEntry.Key < Key)
                            {
                                sensorsBefore++;
                            }
                        }
                    }
                    // Every four such earlier sensors move the bus up by one through integer
                    // division: a CAN sensor with four counted predecessors gets 21 + 4/4 = 22,
                    // with three it stays on 21.
                    rangeStart += (sensorsBefore / 4);

                    // Increase bus by number of sensors if they are ethernet type by correspondig device type start range
                    if (sensors.ContainsKey(Key) && deviceType == CommunicationHelper.DeviceType.ETHERNET)
                    {
                        int index = sensors.Values.OrderBy(x => x.Key).ToList().IndexOf(sensors[Key]);
                        if (index != -1)
                        {
                            rangeStart = Math.Min(rangeStart + 2 + index, getDefaultDeviceToBusMapping(CommunicationHelper.DeviceType.ETHERNET).OffsetRangeEnd + 1);
                        }
                    }

                    // Only a positive result is returned; a result of zero or below, as from an
                    // UNDEFINED range with no counted predecessors, becomes bus 1.
                    if (0 < rangeStart)
                    {
                        return rangeStart;
                    }
                    return 1; //Fallback to "safe" Virtual bus.
            }
        }

        /// <summary>
        /// Looks up the range start for the sensor's transport; when the mapping has no entry for
        /// it (REST, for example, which the getter does not force), the built-in default, 60 for
        /// REST, is added to the dictionary the getter returned before reading it.
        /// </summary>
        private int getSensorBusOffsetRangeStart(int Key)
        {
            CommunicationHelper.DeviceType deviceType = getSensorDevType(Key);
            if (!this.DeviceToBusMapping.ContainsKey(deviceType))
            {
                this.DeviceToBusMapping.Add(deviceType, getDefaultDeviceToBusMapping(deviceType));
            }
            int result = this.DeviceToBusMapping[deviceType].OffsetRangeStart;
            return result;
        }




        [Browsable(false)]
        public Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> TMIBDeviceToBusMapping
        {
            get
            {
                // Same read-and-normalise pattern as DeviceToBusMapping, but only the ETHERNET and
                // REST entries are forced to their TMIB defaults.
                return adjustDefaultDeviceToBusMapping(GetValue(() => createCurrentDeviceToBusMapping(forSensors: false), "TMIBDeviceToBusMapping"), forSensors: false); 
            }
            set
            {
                SetValue(value, "TMIBDeviceToBusMapping");
            }
        }

        /// <summary>
        /// Built-in inclusive TMIB bus ranges; unlike the sensor defaults, an unsupported type
        /// keeps its own type with a -1 to -1 range.
        /// </summary>
        public static DeviceToBusMapping getDefaultTMIBDeviceToBusMapping(CommunicationHelper.DeviceType device)
        {
            switch (device)
            {
                case CommunicationHelper.DeviceType.ETHERNET:
                    return new DeviceToBusMapping(device, 0, 4);
                case CommunicationHelper.DeviceType.REST:
                    return new DeviceToBusMapping(device, 60, 64);
                default:
                    return new DeviceToBusMapping(device, -1, -1);
            }
        }

        public CommunicationHelper.DeviceType getTMIBDevType(TMIBSettings tmib)
        {
            // A null tmib makes the null-conditional yield no unit type, which falls to the
            // default case and gives UNDEFINED.
            switch (tmib?.UnitType)
            {
                case UnitType.Ethernet:
                    return CommunicationHelper.DeviceType.ETHERNET;
                case UnitType.REST:
                    return CommunicationHelper.DeviceType.REST;
                default:
                    return CommunicationHelper.DeviceType.UNDEFINED;
            }
        }

        /// <summary>
        /// Returns -1 for a null tmib, for a transport with no TMIB mapping, or when the computed
        /// bus is above the range end.
        /// </summary>
        public int getTMIBBus(TMIBSettings tmib)
        {
            if (tmib == null)
            {
                return -1;
            }
            CommunicationHelper.DeviceType deviceType = getTMIBDevType(tmib);
            if (TMIBDeviceToBusMapping.ContainsKey(deviceType))
            {
                DeviceToBusMapping mapping = TMIBDeviceToBusMapping[deviceType];
                // Update TMIB Mapping according to the actual new sensor mapping
                int bus = (tmib.DeviceID + 1) - 48 + mapping.OffsetRangeStart; // Complicated mapping is working around bad order in UI/type configuration.
                if (bus <= mapping.OffsetRangeEnd)
                {
                    return bus;
                }
            }
            return -1;
        }

        // Auto detects connections.
        public bool AutoDetectConnections
        {
            get
            {
                // Defaults to true when no value has been stored.
                return GetValue(true);
            }
            set
            {
                SetValue(value);
            }
        }

        // Connect to gateway over CAN.
        public bool UseCAN
        {
            get
            {
                // The transport enable flags below all default to true when no value has been
                // stored.
                return GetValue(true);
            }
            set
            {
                SetValue(value);
            }
        }

        // Connect to gateway over RS485.
        public bool UseRS485
        {
            get
            {
                return GetValue(true);
            }
            set
            {
                SetValue(value);
            }
        }

        // Connect to gateway over Ethernet.
        public bool UseEthernet
        {
            get
            {
                return GetValue(true);
            }
            set
            {
                SetValue(value);
            }
        }

        // Connect to gateway over SMSEthernet.
        public bool UseSMSEthernet
        {
            get
            {
                return GetValue(true);
            }
            set
            {
                SetValue(value);
            }
        }

        // Connect to gateway over REST.
        public bool UseREST
        {
            get
            {
                return GetValue(true);
            }
            set
            {
                SetValue(value);
            }
        }


        // Configured Baudrate for the CAN Bus.
        [Browsable(false)]
        public CANConnectionSettings CANConnectionSettings
        {
            get
            {
                // Lazily created with default settings on first read if nothing is stored; the
                // constructor writes the baud rate into this object.
                return GetValue(() => new CANConnectionSettings());
            }
            set
            {
                SetValue(value);
            }
        }

        [Browsable(false)]
        public RS485ConnectionSettings RS485ConnectionSettings
        {
            get
            {
                // The constructor copies COM ports, baud rate and RTS flag from a live RS485
                // connection into this object.
                return GetValue(() => new RS485ConnectionSettings());
            }
            set
            {
                SetValue(value);
            }
        }

        [Browsable(false)]
        public ConnectionSettingsClientList MoxaConnectionSettings
        {
            get
            {
                // Receives network address, mode and port from a Moxa OnCell connection in the
                // constructor.
                return GetValue(() => new ConnectionSettingsClientList());
            }
            set
            {
                SetValue(value);
            }
        }

        [Browsable(false)]
        public SMSEthernetConnectionSettingsClientList UDPConnectionSettings
        {
            get
            {
                // Receives address, mode, ports, client id and multicast settings from an SMS
                // Ethernet connection in the constructor.
                return GetValue(() => new SMSEthernetConnectionSettingsClientList());
            }
            set
            {
                SetValue(value);
            }
        }

        [Browsable(false)]
        public RESTConnectionSettingsClientList RESTConnectionSettings
        {
            get
            {
                // Receives address, mode, port, path and credentials from a REST connection in the
                // constructor.
                return GetValue(() => new RESTConnectionSettingsClientList());
            }
            set
            {
                SetValue(value);
            }
        }

        [Browsable(false)]
        public ObservableDictionary<string, RS485ConnectionSettings.RS485ComPortHelper> RS485Baudrates
        {
            get
            {
                // Keyed by string, with an RS485 COM-port helper per entry; it takes no part in
                // CompareSettings.
                return GetValue(() => new ObservableDictionary<string, RS485ConnectionSettings.RS485ComPortHelper>());
            }
            set
            {
                SetValue(value);
            }
        }


        /// <summary>
        /// Builds an empty dictionary and lets adjustDefaultDeviceToBusMapping fill it, so the
        /// sensor defaults here contain CAN, RS485, ETHERNET, UDP_ETHERNET and VIRTUAL but no REST
        /// entry, and the TMIB defaults contain ETHERNET and REST.
        /// </summary>
        private static Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> createDefaultDeviceToBusMapping(bool forSensors)
        {
            Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> mapping = new Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping>();

            // The default values for the deviceToBusMapping are assigned by the adjustDefaultDeviceToBusMapping() method.
            return adjustDefaultDeviceToBusMapping(mapping, forSensors:forSensors); 
        }

        /// <summary>
        /// A null mapping is replaced by a new default one; this does not recurse further because
        /// createDefaultDeviceToBusMapping always passes a non-null dictionary back in.
        /// </summary>
        private static Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> adjustDefaultDeviceToBusMapping( Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> mapping, bool forSensors)
        {
            // Adjust the default mapping
            if (mapping == null)
            {
                if (forSensors)
                {
                    mapping = createDefaultDeviceToBusMapping(true);
                }
                else
                {
                    mapping = createDefaultDeviceToBusMapping(false);
                }
            }
            else if (forSensors)
            {
                // Overwrites the entries in place on the dictionary passed in, discarding any
                // stored range for these five types.
                mapping[CommunicationHelper.DeviceType.CAN] = getDefaultDeviceToBusMapping(CommunicationHelper.DeviceType.CAN);
                mapping[CommunicationHelper.DeviceType.RS485] = getDefaultDeviceToBusMapping(CommunicationHelper.DeviceType.RS485);
                mapping[CommunicationHelper.DeviceType.ETHERNET] = getDefaultDeviceToBusMapping(CommunicationHelper.DeviceType.ETHERNET);
                mapping[CommunicationHelper.DeviceType.UDP_ETHERNET] = getDefaultDeviceToBusMapping(CommunicationHelper.DeviceType.UDP_ETHERNET);
                mapping[CommunicationHelper.DeviceType.VIRTUAL] = getDefaultDeviceToBusMapping(CommunicationHelper.DeviceType.VIRTUAL);
            }
            else
            {
                // Only these two TMIB entries are reset; other keys in a stored TMIB mapping are
                // kept.
                mapping[CommunicationHelper.DeviceType.ETHERNET] = getDefaultTMIBDeviceToBusMapping(CommunicationHelper.DeviceType.ETHERNET);
                mapping[CommunicationHelper.DeviceType.REST] = getDefaultTMIBDeviceToBusMapping(CommunicationHelper.DeviceType.REST);
            }

            return mapping;
        }

        private Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> createCurrentDeviceToBusMapping(bool forSensors)
        {
            Dictionary<CommunicationHelper.DeviceType, DeviceToBusMapping> mapping = null;
            if (forSensors)
            {
                // Stores the new defaults through the property setter as well as returning them,
                // so the factory passed to GetValue also records the value.
                this.DeviceToBusMapping =  mapping = TopologySettings.createDefaultDeviceToBusMapping(true);
            }
            else
            {
                this.TMIBDeviceToBusMapping = mapping =  TopologySettings.createDefaultDeviceToBusMapping(false); 
            }
            return mapping;
        }

        /// <summary>
        /// Initializes the connection settings from the connections currently known to the connection manager.
        /// </summary>
        public TopologySettings()
        {
            // Goes through every connection of every channel; the type checks run in this order,
            // so a connection implementing several of these interfaces is handled only by the
            // first matching branch.
            foreach (IConnection con in ConnectionManager.Instance.channelMapping.Values.SelectMany(a => a))
            {
                if (con is ICANConnection)
                {
                    var cSet = (CANConnectionSettings)con.GetConnectionSettings();
                    // Only the baud rate is copied; other CAN settings keep their defaults.
                    this.CANConnectionSettings.CANBaudrate = cSet.CANBaudrate;
                }
                else if (con is IRS485Connection)
                {
                    var cSet = (RS485ConnectionSettings)con.GetConnectionSettings();
                    this.RS485ConnectionSettings.COMPorts = cSet.COMPorts;
                    this.RS485ConnectionSettings.RS485Baudrate = cSet.RS485Baudrate;
                    this.RS485ConnectionSettings.RTSEnabled = cSet.RTSEnabled;
                }
                else if (con is ISMSEthernetConnection)
                {
                    var cSet = con.GetConnectionSettings() as SMSEthernetConnectionSettings;
                    UDPConnectionSettings.NetworkAddress = cSet.NetworkAddress;
                    UDPConnectionSettings.Mode = cSet.Mode;
                    UDPConnectionSettings.Port = cSet.Port;
                    UDPConnectionSettings.ClientID = cSet.ClientID;
                    UDPConnectionSettings.MultiCastAddress = cSet.MultiCastAddress;
                    UDPConnectionSettings.MulticastPort = cSet.MulticastPort;
                }
                else if (con is IMoxaOnCellConnection)
                {
                    var cSet = (MoxaOnCellConnectionSettings)con.GetConnectionSettings();
                    MoxaConnectionSettings.NetworkAddress = cSet.NetworkAddress;
                    MoxaConnectionSettings.Mode = cSet.Mode;
                    MoxaConnectionSettings.Port = cSet.Port;
                }
                else if (con is IRESTConnection)
                {
                    var cSet = con.GetConnectionSettings() as RESTConnectionSettings;
                    RESTConnectionSettings.NetworkAddress = cSet.NetworkAddress;
                    RESTConnectionSettings.Mode = cSet.Mode;
                    RESTConnectionSettings.Port = cSet.Port;
                    RESTConnectionSettings.Path = cSet.Path;
                    RESTConnectionSettings.UserName = cSet.UserName;
                    RESTConnectionSettings.Password = cSet.Password;
                }
            }
        }

        //--------------------------------------

        #region Serialization

        /// <summary>
        ///     This Constructor is necessary for Deserialization. Don't remove!
        /// </summary>
        public TopologySettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        ///     This method is necessary for Serialization. Don't remove!
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // All stored values are written by the base class; nothing extra is added here.
            base.GetObjectData(info, context);
        }

        #endregion

        #region ISettings Extension

        public CompareTISFResult CompareSettings(TopologySettings other)
        {
            // A null other yields a null result rather than a result marked unequal.
            if (other == null) return null;
            var result = new CompareTISFResult();

            // Each check can only clear HasEqualTopologies; nothing sets it back to true, so one
            // difference decides the outcome.
            if (!this.CANConnectionSettings.Equals(other.CANConnectionSettings))
                result.HasEqualTopologies = false;
            if (!this.RS485ConnectionSettings.Equals(other.RS485ConnectionSettings))
                result.HasEqualTopologies = false;
            if (!this.MoxaConnectionSettings.Equals(other.MoxaConnectionSettings))
                result.HasEqualTopologies = false;
            if (!this.UDPConnectionSettings.Equals(other.UDPConnectionSettings))
                result.HasEqualTopologies = false;
            if (!this.RESTConnectionSettings.Equals(other.RESTConnectionSettings))
                result.HasEqualTopologies = false;
            // Count checks come first so the per-entry loops below only need to look up this
            // instance's keys in other.
            if (this.SensorToDeviceMapping.Count != other.SensorToDeviceMapping.Count)
                result.HasEqualTopologies = false;
            // Both counts are read through the getter, so both sides have had their default ranges
            // re-applied before comparison.
            if (this.DeviceToBusMapping.Count != other.DeviceToBusMapping.Count)
                result.HasEqualTopologies = false;
            if (result.HasEqualTopologies)
            {
                // Runs only if everything so far matched; a missing key clears the flag and the
                // loop breaks before the indexer can be reached with that key.
                foreach (KeyValuePair<int, CommunicationHelper.DeviceType> pair in SensorToDeviceMapping)
                {
                    if (!other.SensorToDeviceMapping.ContainsKey(pair.Key))
                        result.HasEqualTopologies = false;
                    if (!result.HasEqualTopologies)
                        break;
                    if (pair.Value != other.SensorToDeviceMapping[pair.Key])
                        result.HasEqualTopologies = false;
                }
            }
            if (result.HasEqualTopologies)
            {
                // Same pattern for the sensor bus ranges, comparing each DeviceToBusMapping value
                // with Equals.
                foreach (KeyValuePair<CommunicationHelper.DeviceType, DeviceToBusMapping> pair in DeviceToBusMapping)
                {
                    if (!other.DeviceToBusMapping.ContainsKey(pair.Key))
                        result.HasEqualTopologies = false;
                    if (!result.HasEqualTopologies)
                        break;
                    if (!pair.Value.Equals(other.DeviceToBusMapping[pair.Key]))
                        result.HasEqualTopologies = false;
                }
            }
            // Any difference requests both a hardware device reinitialisation and a CAN
            // specification reload; the Use flags, AutoDetectConnections, RS485Baudrates and
            // TMIBDeviceToBusMapping have no effect on the result.
            if (!result.HasEqualTopologies)
            {
                result.NeedsHWDevicesReinit = true;
                result.NeedsCANSpecReload = true;
            }

            return result;
        }

        #endregion
    }

    #endregion
}
