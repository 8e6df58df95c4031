/*
 * Holds the persisted configuration of a TMIB device for the configurator: network addresses,
 * interface roles, relay activation and mappings, RS485 channel settings and LED display options.
 * Single values go through the inherited keyed GetValue/SetValue and get/set calls. Multi-valued
 * settings are kept as whole arrays (interface roles, channel baud rates, transmit modes, BIU
 * flags) and exposed as enum or bool properties that each read and write one fixed index. The
 * relay-mapping getters normalize the stored mapping before returning it. GetObjectData writes
 * fixed keys, and the streaming constructor reads them back only on the old-persistence path,
 * using the member count to decide which later groups exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    #region TMIB Module Settings 
    /// <summary>
    /// Settings object for one TMIB device; instances start from SetDefaultValues, and the
    /// streaming constructor can load and convert the older key-based format.
    /// </summary>
    [Serializable]
    public class TMIBSettings : BaseSettingsSerializable, ISpecificDefaultSettings
    {
        // default IP addresses; not to be changed at the moment
        public static NetworkAddress DefPCHostIP = new NetworkAddress("192.168.11.1");
        /// <summary>
        /// Shared static fallbacks; the address getters read them inside their default delegates,
        /// so each fallback uses the field's current value at the moment the delegate runs.
        /// </summary>
        public static NetworkAddress DefComHubIP = new NetworkAddress("192.168.11.100");
        public static NetworkAddress DefSDLCIP = new NetworkAddress("192.168.11.101");
        public static IPAddress DefSubnetMask = new IPAddress(0x00FFFFFF); // network byte order!!
        /// <summary>
        /// All-zero value, so the gateway default prints as 0.0.0.0.
        /// </summary>
        public static IPAddress DefGateway = new IPAddress(0x00000000);

        // **********************************************************************

        #region TMIB Server Mode
        [Browsable(false), 
            LocalizableCategory("TMIBEthernetConnection", typeof(TMIBSettings)),
            LocalizableDisplayName("TMIBServerMode", typeof(TMIBSettings)),
            LocalizableDescription("TMIBServerMode", typeof(TMIBSettings))]
        public bool TmibServerMode {
            // Defaults to false when nothing is stored; the property is hidden from the property
            // grid.
            get { return GetValue(false,
                "TmibServerMode"); }
            set { SetValue(value, "TmibServerMode"); }
        }
        #endregion

        #region Ethernet Connection
        // several IP tranfer...
        [Browsable(false), TypeConverter(typeof(IPAddressConverter)),
            LocalizableCategory("TMIBEthernetConnection", typeof(TMIBSettings)),
            LocalizableDisplayName("TmibIPAddress", typeof(TMIBSettings)),
            LocalizableDescription("TmibIPAddress", typeof(TMIBSettings))]
        public string TmibIPAddress
        {
            // Stored as a dotted string; when no value is stored, the default comes from
            // DefComHubIP through a delegate. The streaming constructor and GetObjectData convert
            // it to and from a packed uint.
            get { return get<string>("TmibIPAddress", () => DefComHubIP.ToString()); }
            set { set("TmibIPAddress", value); }
        }
        [Browsable(false), TypeConverter(typeof(IPAddressConverter)),
            LocalizableCategory("TMIBEthernetConnection", typeof(TMIBSettings)),
            LocalizableDisplayName("TargetIPAddress", typeof(TMIBSettings)),
            LocalizableDescription("TargetIPAddress", typeof(TMIBSettings))]
        public string TargetIPAddress
        {
            // Defaults to the PC host address, so the target stored here is the machine the device
            // sends to.
            get { return get<string>("TargetIPAddress", () => DefPCHostIP.ToString()); }
            set { set("TargetIPAddress", value); }
        }
        [Browsable(false), TypeConverter(typeof(IPAddressConverter)),
            LocalizableCategory("TMIBEthernetConnection", typeof(TMIBSettings)),
            LocalizableDisplayName("SubnetMask", typeof(TMIBSettings)),
            LocalizableDescription("SubnetMask", typeof(TMIBSettings))]
        public string SubnetMask
        {
            // Kept as text like the other addresses; IPAddressStringToUInt32 turns it into the
            // packed form when saving.
            get { return get<string>("SubnetMask", () => DefSubnetMask.ToString()); }
            set { set("SubnetMask", value); }
        }
        [Browsable(false), TypeConverter(typeof(IPAddressConverter)),
            LocalizableCategory("TMIBEthernetConnection", typeof(TMIBSettings)),
            LocalizableDisplayName("GatewayIPAddress", typeof(TMIBSettings)),
            LocalizableDescription("GatewayIPAddress", typeof(TMIBSettings))]
        public string GatewayIPAddress
        {
            // Falls back to DefGateway, so a fresh instance reports 0.0.0.0.
            get { return get<string>("GatewayIPAddress", () => DefGateway.ToString()); }
            set { set("GatewayIPAddress", value); }
        }
        [Browsable(false),
            LocalizableCategory("TMIBEthernetConnection", typeof(TMIBSettings)),
            LocalizableDisplayName("TargetPort", typeof(TMIBSettings)),
            LocalizableDescription("TargetPort", typeof(TMIBSettings))]
        public uint TargetPort
        {
            // Unsigned port with a default of 55555; it is saved and loaded as a plain uint with
            // no conversion.
            get { return GetValue((uint)55555, "TargetPort"); }
            set { SetValue(value, "TargetPort"); }
        }

        /// <summary>
        /// Turns a uint whose most significant byte is the first octet into dotted text. On a
        /// little-endian host, 0xC0A80B01 becomes bytes [01,0B,A8,C0], reversed to [C0,A8,0B,01],
        /// reread as 0x010BA8C0, and IPAddress then yields 192.168.11.1.
        /// </summary>
        public string IPAddressUInt32ToString(uint ipAddress)
        {
            return new IPAddress(BitConverter.ToUInt32(BitConverter.GetBytes(ipAddress).Reverse().ToArray(), 0)).ToString();
        }

        /// <summary>
        /// Inverse of IPAddressUInt32ToString: the address bytes [192,168,11,1] are reversed and
        /// read as a little-endian uint, giving 0xC0A80B01, so the first octet ends up in the top
        /// byte.
        /// </summary>
        public uint IPAddressStringToUInt32(string value)
        {
            return BitConverter.ToUInt32(HMIConverter.getIPAddress(value).GetAddressBytes().Reverse().ToArray(),0);
        }
        #endregion

        #region Control Parameters
        // Number of connected UMRRs:
        [Browsable(true),
        LocalizableCategory("TMIBControlParameter", typeof(TMIBSettings)),
        LocalizableDisplayName("NumberOfConnectedUMRRs", typeof(TMIBSettings)),
        LocalizableDescription("NumberOfConnectedUMRRs", typeof(TMIBSettings))]
        public UInt16 NumberOfConnectedUMRRs
        {
            // Getter default is 4, but SetDefaultValues stores 0, so new instances report 0.
            get { return GetValue((UInt16)4, "NumberOfConnectedUMRRs"); }
            set { SetValue(value, "NumberOfConnectedUMRRs"); }
        }

        // device ID:
        [Browsable(false),
        LocalizableCategory("TMIBControlParameter", typeof(TMIBSettings)),
        LocalizableDisplayName("TMIBDeviceID", typeof(TMIBSettings)),
        LocalizableDescription("TMIBDeviceID", typeof(TMIBSettings))]
        public UInt16 TMIBDeviceID
        {
            // Default 250 applies until a value is stored; SetDefaultValues leaves it alone.
            get { return GetValue((UInt16)250, "TMIBDeviceID"); }
            set { SetValue(value, "TMIBDeviceID"); }
        }

        /// <summary>
        /// The two constants bound the device-ID window used by BusNr: 48 is inclusive and 52 is
        /// exclusive.
        /// </summary>
        const int busID48 = 48;
        const int busID52 = 52;
        /// <summary>
        /// Maps a device ID to a 1-based bus number: 48 gives 1, 49 gives 2, 50 gives 3 and 51
        /// gives 4. Any ID outside 48 to 51, such as 10 or 52, also gives 1.
        /// </summary>
        public static int BusNr(int deviceID)
        {
            if ((busID48 > deviceID) || (busID52 <= deviceID))
            {
                return 1;
            }
            return 1 + (deviceID - busID48);
        }

        #region get/set interface 
        /// <summary>
        /// Index 0 holds the Ethernet role, 1 and 2 the CAN0 and CAN1 roles, and 3 the UART0 role.
        /// The four typed properties below depend on this layout, and the array is excluded from
        /// XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, Browsable(false)]
        public Int32[] InterfaceConfigurations
        {
            // Default array {0,0,0,1}; its first entry, 0, is not a named
            // InterfaceConfigurationEthernet value, and SetDefaultValues overwrites it with
            // IsDebugInterface (3).
            get { return (Int32[])get("InterfaceConfigurations", new Int32[] { 0, 0, 0, 1 }); }
            set { set("InterfaceConfigurations", value); }
        }

        [Browsable(true),
        LocalizableCategory("TMIBControlParameter", typeof(TMIBSettings)),
        LocalizableDisplayName("EthernetInterfaceConfig", typeof(TMIBSettings)),
        LocalizableDescription("EthernetInterfaceConfig", typeof(TMIBSettings))]
        public InterfaceConfigurationEthernet EthernetInterfaceConfig
        {
            get
            {
                // Casts without checking, so an undefined stored integer comes back as an unnamed
                // enum value; only the streaming constructor repairs this slot.
                return (InterfaceConfigurationEthernet)InterfaceConfigurations[0];
            }
            set
            {
                // Writes into the element of the array that InterfaceConfigurations returns rather
                // than calling its setter; the CAN, UART0, BIU and channel properties below work
                // the same way.
                InterfaceConfigurations[0] = Convert.ToInt32(value);
            }
        }

        [Browsable(true),
        LocalizableCategory("TMIBControlParameter", typeof(TMIBSettings)),
        LocalizableDisplayName("CAN0InterfaceConfig", typeof(TMIBSettings)),
        LocalizableDescription("CAN0InterfaceConfig", typeof(TMIBSettings))]
        public InterfaceConfiguration CAN0InterfaceConfig
        {
            get
            {
                // CAN0 role comes from index 1 and uses the four-member InterfaceConfiguration, so
                // stored values 0 to 3 map to named roles.
                return (InterfaceConfiguration)InterfaceConfigurations[1];
            }
            set
            {
                InterfaceConfigurations[1] = Convert.ToInt32(value);
            }
        }

        [Browsable(true),
        LocalizableCategory("TMIBControlParameter", typeof(TMIBSettings)),
        LocalizableDisplayName("CAN1InterfaceConfig", typeof(TMIBSettings)),
        LocalizableDescription("CAN1InterfaceConfig", typeof(TMIBSettings))]
        public InterfaceConfiguration CAN1InterfaceConfig
        {
            get
            {
                // CAN1 role comes from index 2, with the same enum and casting as CAN0.
                return (InterfaceConfiguration)InterfaceConfigurations[2];
            }
            set
            {
                InterfaceConfigurations[2] = Convert.ToInt32(value);
            }
        }

        [Browsable(true),
        LocalizableCategory("TMIBControlParameter", typeof(TMIBSettings)),
        LocalizableDisplayName("UART0InterfaceConfig", typeof(TMIBSettings)),
        LocalizableDescription("UART0InterfaceConfig", typeof(TMIBSettings))]
        public InterfaceConfigurationUART0 UART0InterfaceConfig
        {
            get
            {
                // UART0 uses its own two-member enum; the default entry 1 maps to IsSensorBus.
                return (InterfaceConfigurationUART0)InterfaceConfigurations[3];
            }
            set
            {
                InterfaceConfigurations[3] = Convert.ToInt32(value);
            }
        }
        #endregion

        #region interface options
        // device ethernet interface config ENUM
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum InterfaceConfigurationEthernet
        {
            /// <summary>
            /// Values start at 2, so these names line up numerically with IsUserInterface and
            /// IsDebugInterface in InterfaceConfiguration.
            /// </summary>
            IsUserInterface = 2,
            IsDebugInterface = 3
        }

        // device can interface config ENUM
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum InterfaceConfiguration
        {
            /// <summary>
            /// Implicit values 0 to 3; integers stored in the interface array are cast straight to
            /// these members.
            /// </summary>
            IsUnused,
            IsSensorBus,
            IsUserInterface,
            IsDebugInterface
        }

        // device uart0 interface config ENUM
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum InterfaceConfigurationUART0
        {
            /// <summary>
            /// Values 0 and 1, matching the first two members of InterfaceConfiguration.
            /// </summary>
            IsUnused,
            IsSensorBus,
        }
        #endregion
        #endregion

        #region TMIB Icon Size
        // ****************************************************************
        // --- MIC icon size ------------------------------------------
        [Browsable(false)]
        public int IconSize
        {
            // Icon size with a default of 8; the constructor and SetDefaultValues also write 8
            // explicitly.
            get { return GetValue(8, "IconSize"); }
            set { SetValue(value, "IconSize"); }
        }
        // --------------------------------------------------
        #endregion

        #region Sensor Icon Collapsed
        // ****************************************************************
        // --- Sensor Icon ...
        [Browsable(false)]
        public bool[] CollapsedSensors
        {
            // Four flags that all default to false when nothing is stored; this array is not
            // marked XmlIgnore, unlike the other arrays here.
            get { return (Boolean[])get("CollapsedSensors", new Boolean[4]); }
            set { set("CollapsedSensors", value); }
        }

        // --------------------------------------------------
        #endregion

        #region NEMA TS1 / TS2 ON/OFF
        // ****************************************************************
        // --- NEMA TS1 ON/OFF ------------------------------------------
        [Browsable(true),
        LocalizableCategory("TMIBRelayActivation", typeof(TMIBSettings)),
        LocalizableDisplayName("NemaTS1Active", typeof(TMIBSettings)),
        LocalizableDescription("NemaTS1Active", typeof(TMIBSettings))]
        public bool NemaTS1Active
        {
            // Getter default is true, but SetDefaultValues stores false, so freshly built settings
            // report false.
            get { return GetValue(true, "NemaTS1Active"); }
            set 
            {
                // Compares against the current value first, so the value is written and the
                // notification raised only on a real change.
                if (value != NemaTS1Active)
                {
                    SetValue(value, "NemaTS1Active");
                    // Raises the change under the name TMIBRelayOutputType rather than
                    // NemaTS1Active, so listeners bound to that name refresh when either NEMA flag
                    // flips.
                    NotifyPropertyChanged("TMIBRelayOutputType");
                }
            }
        }
        // --- NEMA TS2 ON/OFF ------------------------------------------
        [Browsable(true),
        LocalizableCategory("TMIBRelayActivation", typeof(TMIBSettings)),
        LocalizableDisplayName("NemaTS2Active", typeof(TMIBSettings)),
        LocalizableDescription("NemaTS2Active", typeof(TMIBSettings))]
        public bool NemaTS2Active
        {
            // Same pattern as NemaTS1Active: the default is true until SetDefaultValues writes
            // false.
            get { return GetValue(true, "NemaTS2Active"); }
            set
            {
                // Skips both the write and the notification when the value is unchanged.
                if (value != NemaTS2Active)
                {
                    SetValue(value, "NemaTS2Active");
                    // Same notification name as NemaTS1Active, so both flags drive one dependent
                    // value.
                    NotifyPropertyChanged("TMIBRelayOutputType");
                }
            }
        }
        // --------------------------------------------------
        #endregion

        #region GPIO additional
        // NEMA TS1 additional relays ------------------------------------------
        [Browsable(true), 
            LocalizableCategory("TMIBRelayNEMATS1", typeof(TMIBSettings)),
            LocalizableDisplayName("InvertGPIO", typeof(TMIBSettings)),
            LocalizableDescription("InvertGPIO", typeof(TMIBSettings))]
        public Boolean InvertGPIO
        {
            // Single flag with a false default, saved under the key InvertGPIO.
            get { return GetValue(false, "InvertGPIO"); }
            set { SetValue(value, "InvertGPIO"); }
        }
        // --------------------------------------------------
        #endregion

        #region NEMA TS2 BIUs
        // NEMA TS2 BIUs  ------------------------------------------
        [System.Xml.Serialization.XmlIgnore, Browsable(false)]
        public bool[] BiuActivateStates
        {
            // Backing array for the four BIU flags; index 0 is ID 8 up to index 3 for ID 11, and
            // it is saved under the key ActivateBIUs.
            get { return (Boolean[])get("BiuActivateStates", new Boolean[] { false, false, false, false }); }
            set { set("BiuActivateStates", value); }
        }

        [Browsable(true),
        LocalizableCategory("TMIBRelayNEMATS2", typeof(TMIBSettings)),
        LocalizableDisplayName("ActivateBiuID8", typeof(TMIBSettings)),
        LocalizableDescription("ActivateBiuID8", typeof(TMIBSettings))]
        public bool ActivateBiuID8
        {
            // Reads slot 0 of BiuActivateStates; the next three properties use slots 1 to 3 in the
            // same way.
            get { return BiuActivateStates[0]; }
            set { BiuActivateStates[0] = value; }
        }

        [Browsable(true),
        LocalizableCategory("TMIBRelayNEMATS2", typeof(TMIBSettings)),
        LocalizableDisplayName("ActivateBiuID9", typeof(TMIBSettings)),
        LocalizableDescription("ActivateBiuID9", typeof(TMIBSettings))]
        public bool ActivateBiuID9
        {
            // Slot 1 of the BIU flag array.
            get { return BiuActivateStates[1]; }
            set { BiuActivateStates[1] = value;}
        }

        [Browsable(true),
        LocalizableCategory("TMIBRelayNEMATS2", typeof(TMIBSettings)),
        LocalizableDisplayName("ActivateBiuID10", typeof(TMIBSettings)),
        LocalizableDescription("ActivateBiuID10", typeof(TMIBSettings))]
        public bool ActivateBiuID10
        {
            // Slot 2 of the BIU flag array.
            get { return BiuActivateStates[2]; }
            set { BiuActivateStates[2] = value; }
        }

        [Browsable(true),
        LocalizableCategory("TMIBRelayNEMATS2", typeof(TMIBSettings)),
        LocalizableDisplayName("ActivateBiuID11", typeof(TMIBSettings)),
        LocalizableDescription("ActivateBiuID11", typeof(TMIBSettings))]
        public bool ActivateBiuID11
        {
            // Slot 3 of the BIU flag array, the last of the four.
            get { return BiuActivateStates[3]; }
            set { BiuActivateStates[3] = value; }
        }
        // --------------------------------------------------
        #endregion

        #region SDLC Mapping
        // ****************************************************************
        // Mapping matrix and Name of T-Rx for SM-sensor ...
        [Browsable(false)]
        public RelayMapping RelayAssignmentSDLC
        {
            #region get
            // Each read runs the stored mapping through CheckRelayAssignment with 64 relays,
            // stores the result through the setter and then reads it back. A missing or empty
            // mapping is therefore replaced by a default one before it is returned.
            get
            {
                RelayAssignmentSDLC = CheckRelayAssignment((RelayMapping)get("RelayAssignmentSDLC",
                    null), 64);
                return (RelayMapping)get("RelayAssignmentSDLC", null);
            }
            #endregion 
            #region set
            // Stored under the key RelayAssignmentSDLC, while GetObjectData writes it under the
            // older key RelayAssignment.
            set { set("RelayAssignmentSDLC", value); }
            #endregion 
        }
        // --------------------------------------------------------------------
        #endregion

        #region GPIO Mapping
        // ****************************************************************
        // Mapping matrix and Name of T-Rx for GPIO/NEMA ...
        [Browsable(false)]
        public RelayMapping RelayAssignmentGPIO
        {
            #region get
            // Same normalize-store-reread sequence as the SDLC mapping, but sized for 16 relays.
            get
            {
                RelayAssignmentGPIO = CheckRelayAssignment((RelayMapping)get("RelayAssignmentGPIO",
                    null), 16); 
                return (RelayMapping)get("RelayAssignmentGPIO", null);
            }
            #endregion
            #region set
            // Plain keyed store; CheckRelayAssignment does not run until the next read.
            set { set("RelayAssignmentGPIO", value); }
            #endregion
        }

        /// <summary>
        /// Guarantees a usable mapping: a null mapping is replaced by a new RelayMapping(1,
        /// relaysPerTMIB), and an existing mapping whose Mapping is null gets a new matrix of the
        /// same size. In both cases SetDefaultData(-1) then fills the data. A mapping that already
        /// has a matrix is returned unchanged, whatever its size.
        /// </summary>
        private RelayMapping CheckRelayAssignment(RelayMapping rm, int relaysPerTMIB)
        {
            if (rm == null)
            {
                rm = new RelayMapping(1, relaysPerTMIB);
                rm.SetDefaultData(-1);
            }
            if (rm.Mapping == null)
            {
                rm.CreateRelayMapping(1, relaysPerTMIB);
                rm.SetDefaultData(-1);
            }
            return rm;
        }
        // --------------------------------------------------------------------
        #endregion

        #region SDLC Sensorbus RS485 baudrate
        // ****************************************************************
        // --- SDLC Sensorbus Baudrates -------------------------------
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum RS485BaudRate
        {
            /// <summary>
            /// Explicit start at 3, so baud_230400 is 4; a channel entry of 0 is not a named value.
            /// </summary>
            baud_115200 = 3,
            baud_230400
        }

        /// <summary>
        /// Four channel entries that default to zeros; SetDefaultValues replaces each with 3
        /// (baud_115200).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, Browsable(false)]
        public Int32[] ChannelBaudrates
        {
            get { return (Int32[])get("ChannelBaudrates", new Int32[4]); }
            set { set("ChannelBaudrates", value); }
        }

        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch0BaudRate", typeof(TMIBSettings)),
        LocalizableDescription("Ch0BaudRate", typeof(TMIBSettings))]
        public RS485BaudRate Ch0BaudRate
        {
            // Cast without checking, so the zeros of a never-defaulted array appear as an unnamed
            // value.
            get { return (RS485BaudRate)ChannelBaudrates[0]; }
            set { ChannelBaudrates[0] = Convert.ToInt32(value); }
        }
        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch1BaudRate", typeof(TMIBSettings)),
        LocalizableDescription("Ch1BaudRate", typeof(TMIBSettings))]
        public RS485BaudRate Ch1BaudRate
        {
            // Channel 1 uses index 1 of ChannelBaudrates.
            get { return (RS485BaudRate)ChannelBaudrates[1]; }
            set { ChannelBaudrates[1] = Convert.ToInt32(value); }
        }
        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch2BaudRate", typeof(TMIBSettings)),
        LocalizableDescription("Ch2BaudRate", typeof(TMIBSettings))]
        public RS485BaudRate Ch2BaudRate
        {
            // Channel 2 uses index 2 of ChannelBaudrates.
            get { return (RS485BaudRate)ChannelBaudrates[2]; }
            set { ChannelBaudrates[2] = Convert.ToInt32(value); }
        }
        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch3BaudRate", typeof(TMIBSettings)),
        LocalizableDescription("Ch3BaudRate", typeof(TMIBSettings))]
        public RS485BaudRate Ch3BaudRate
        {
            // Channel 3 uses the last slot, index 3.
            get { return (RS485BaudRate)ChannelBaudrates[3]; }
            set { ChannelBaudrates[3] = Convert.ToInt32(value); }
        }
        // --------------------------------------------------
        #endregion

        #region SDLC Sensorbus RS485 transmit mode
        // ****************************************************************
        // --- SDLC Sensorbus TransmitModes -------------------------------
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum RS485TransmitMode
        {
            /// <summary>
            /// Zero is HalfDuplex, so the all-zero default array already means half duplex on every
            /// channel.
            /// </summary>
            HalfDuplex = 0,
            FullDuplex = 1
        }

        [System.Xml.Serialization.XmlIgnore, Browsable(false)]
        public Int32[] ChannelTransmitModes
        {
            // Fresh four-entry zero array when nothing is stored; it is saved under the same key
            // ChannelTransmitModes.
            get { return (Int32[])get("ChannelTransmitModes", new Int32[4]); }
            set { set("ChannelTransmitModes", value); }
        }

        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch0TransmitMode", typeof(TMIBSettings)),
        LocalizableDescription("Ch0TransmitMode", typeof(TMIBSettings))]
        public RS485TransmitMode Ch0TransmitMode
        {
            // Index 0 of ChannelTransmitModes, cast without checking.
            get { return (RS485TransmitMode)ChannelTransmitModes[0]; }
            set { ChannelTransmitModes[0] = Convert.ToInt32(value); }
        }
        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch1TransmitMode", typeof(TMIBSettings)),
        LocalizableDescription("Ch1TransmitMode", typeof(TMIBSettings))]
        public RS485TransmitMode Ch1TransmitMode
        {
            // Index 1 of ChannelTransmitModes.
            get { return (RS485TransmitMode)ChannelTransmitModes[1]; }
            set { ChannelTransmitModes[1] = Convert.ToInt32(value); }
        }
        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch2TransmitMode", typeof(TMIBSettings)),
        LocalizableDescription("Ch2TransmitMode", typeof(TMIBSettings))]
        public RS485TransmitMode Ch2TransmitMode
        {
            // Index 2 of ChannelTransmitModes.
            get { return (RS485TransmitMode)ChannelTransmitModes[2]; }
            set { ChannelTransmitModes[2] = Convert.ToInt32(value); }
        }
        [Browsable(true),
        LocalizableCategory("TMIBSensorConnectionSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("Ch3TransmitMode", typeof(TMIBSettings)),
        LocalizableDescription("Ch3TransmitMode", typeof(TMIBSettings))]
        public RS485TransmitMode Ch3TransmitMode
        {
            // Index 3 of ChannelTransmitModes.
            get { return (RS485TransmitMode)ChannelTransmitModes[3]; }
            set { ChannelTransmitModes[3] = Convert.ToInt32(value); }
        }
        #endregion

        #region LED settings
        // ****************************************************************
        // --- LED Settings -------------------------------------------
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum LEDPage
        { 
            /// <summary>
            /// Pages are numbered 0 to 3; the gap up to 10 separates them from the two special
            /// modes.
            /// </summary>
            Page_1 = 0,
            Page_2 = 1,
            Page_3 = 2,
            Page_4 = 3,
            Auto_Rotate = 10,
            // LEDs switched off (TMEM configurator).
            OFF = 11
        }

        [Browsable(true),
        LocalizableCategory("LEDSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("LEDDisplayPage", typeof(TMIBSettings)),
        LocalizableDescription("LEDDisplayPage", typeof(TMIBSettings))]
        public LEDPage LEDDisplayPage
        {
            // Uses the non-generic get with a boxed Page_1 default and casts the result back to
            // LEDPage.
            get { return (LEDPage)get("LEDDisplayPage", LEDPage.Page_1); }
            set { set("LEDDisplayPage", value); }
        }

        // Range for Page ROTATION TIME: 1 ... 60 Seconds!
        [Browsable(true),
        LocalizableCategory("LEDSettings", typeof(TMIBSettings)),
        LocalizableDisplayName("DisplayPageUpdate", typeof(TMIBSettings)),
        LocalizableDescription("DisplayPageUpdate", typeof(TMIBSettings))]
        public int DisplayPageUpdate
        {
            // Rotation interval in seconds, defaulting to 1.
            get { return GetValue(1, "DisplayPageUpdate"); }
            // Clamps the value to 1..60 before storing it: 0 is stored as 1, 75 as 60 and 30
            // unchanged. The streaming constructor's value is clamped the same way.
            set { int temp = ((value < 1) ? 1 : value); temp = ((temp > 60) ? 60 : temp); SetValue(temp, "DisplayPageUpdate"); }
        }
        #endregion 

        // --------------------------------------------------
        // CONSTRUCTORS....
        // --------------------------------------------------
        #region Constructors
        public TMIBSettings() 
        {
            // Set here and again inside SetDefaultValues; the second write leaves the value at 8.
            IconSize = 8;  // 8 is standard icon size
            // Writes every grouped default, including the array slots and channel enums, into the
            // store.
            SetDefaultValues();
        }

        /// <summary>
        /// Streaming constructor: the base reads its own data first, and legacy keys are read only
        /// when the base's isOldPersistence flag is set.
        /// </summary>
        public TMIBSettings(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            // Any exception in the legacy read falls to the catch, which reapplies
            // SetDefaultValues. Values set before the failure, such as the IP addresses or relay
            // mappings that SetDefaultValues does not cover, keep what was read.
            try
            {
                // This branch reads the older key names, for example RelayAssignment and
                // ActivateBIUs, and maps them onto the current properties.
                if (isOldPersistence)
                {
                    // The cast with as yields null for a mismatched type; the SDLC getter later
                    // replaces a null mapping with a default one.
                    RelayAssignmentSDLC = info.GetValue("RelayAssignment", typeof(RelayMapping)) as RelayMapping;
                    set("RelayMappingList", info.GetValue("RelayMappingList", typeof(List<RelayMapping>)) as List<RelayMapping>);
                    // The NEMA setters compare against the current value, so reading a value equal
                    // to the stored state raises no notification.
                    NemaTS1Active = info.GetBoolean("NemaTS1Active");
                    NemaTS2Active = info.GetBoolean("NemaTS2Active");
                    // Mandatory in this format; a missing key throws and sends the load to the
                    // defaults in the catch.
                    IconSize = info.GetInt32("IconSize");
                    InvertGPIO = info.GetBoolean("InvertGPIO");
                    // Legacy key ActivateBIUs fills the array behind ActivateBiuID8 to
                    // ActivateBiuID11.
                    BiuActivateStates = (Boolean[])info.GetValue("ActivateBIUs", typeof(Boolean[]));
                    // Key ChannelBaudRates with a capital R; the property is spelled
                    // ChannelBaudrates.
                    ChannelBaudrates = (Int32[])info.GetValue("ChannelBaudRates", typeof(Int32[]));
                    // The first nine keys read above form the base set, which is why the next
                    // block starts at MemberCount > 9.
                    ChannelTransmitModes = (Int32[])info.GetValue("ChannelTransmitModes", typeof(Int32[]));

                    // 16.11.2012: new values added ?
                    if (info.MemberCount > 9)
                    {
                        // Addresses are stored as packed uints and turned back into dotted text,
                        // so each of these four reads depends on IPAddressUInt32ToString matching
                        // IPAddressStringToUInt32.
                        TmibIPAddress = IPAddressUInt32ToString(info.GetUInt32("TmibIPAddress"));
                        TargetIPAddress = IPAddressUInt32ToString(info.GetUInt32("TargetIPAddress"));
                        SubnetMask = IPAddressUInt32ToString(info.GetUInt32("SubnetMask"));
                        GatewayIPAddress = IPAddressUInt32ToString(info.GetUInt32("GatewayIPAddress"));
                        // Port is read straight as a uint with no conversion.
                        TargetPort = info.GetUInt32("TargetPort");
                        NumberOfConnectedUMRRs = info.GetUInt16("NumberOfConnectedUMRRs");
                        // The stream key is TmibDeviceID, spelled differently from the
                        // TMIBDeviceID property.
                        TMIBDeviceID = info.GetUInt16("TmibDeviceID");
                        // Replaces the whole role array; the two checks below then repair entries
                        // that are not named enum values.
                        InterfaceConfigurations = (Int32[])info.GetValue("InterfaceConfigurations", typeof(Int32[]));
                        // Fremdeinwirkung abfangen: set default values !
                        if (!Enum.IsDefined(typeof(InterfaceConfigurationEthernet), EthernetInterfaceConfig))
                        {
                            // A first entry other than 2 or 3 is reset to IsDebugInterface (3);
                            // the CAN entries are not checked.
                            EthernetInterfaceConfig = InterfaceConfigurationEthernet.IsDebugInterface;
                        }
                        if (!Enum.IsDefined(typeof(InterfaceConfigurationUART0), UART0InterfaceConfig))
                        {
                            // A UART0 entry other than 0 or 1 is reset to IsSensorBus.
                            UART0InterfaceConfig = InterfaceConfigurationUART0.IsSensorBus;
                        }
                    }

                    // Each higher member count enables another later group: the GPIO mapping above
                    // 17, collapsed sensors above 19, LED settings above 20 and server mode above
                    // 22.
                    if (info.MemberCount > 17)
                    {
                        // Same key name and as-cast pattern as the SDLC mapping; a null result is
                        // replaced on the next getter call.
                        RelayAssignmentGPIO = info.GetValue("RelayAssignmentGPIO", typeof(RelayMapping)) as RelayMapping;
                        set("RelayMappingListGPIO", info.GetValue("RelayMappingListGPIO", typeof(List<RelayMapping>)) as List<RelayMapping>);
                    }

                    if (info.MemberCount > 19)
                    {
                        // Replaces the whole flag array when this group is present; otherwise the
                        // four-false default remains.
                        CollapsedSensors = (Boolean[])info.GetValue("CollapsedSensors", typeof(Boolean[]));
                    }

                    if (info.MemberCount > 20)
                    {
                        // Read as Int32 and cast to LEDPage, so any integer is accepted, including
                        // ones outside the named pages.
                        LEDDisplayPage = (LEDPage)info.GetValue("LEDDisplayPage", typeof(Int32));
                        // Passes through the clamping setter, so a stored 0 becomes 1.
                        DisplayPageUpdate = Convert.ToInt32(info.GetValue("DisplayPageUpdate", typeof(Int32)));
                    }

                    if (info.MemberCount > 22)
                    {
                        // Only streams with more than 22 members carry this flag; older ones keep
                        // the false default.
                        TmibServerMode = (Boolean)info.GetValue("TmibServerMode", typeof(Boolean));
                    }
                }
            }
            catch
            {
                SetDefaultValues();
            }
        }

        /// <summary>
        /// Writes the legacy-style keys that the streaming constructor reads, after the base class
        /// has added its own entries.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base entries go first; the key names must match the reads in the streaming
            // constructor.
            base.GetObjectData(info, context);
            // Reading RelayAssignmentSDLC runs CheckRelayAssignment, so a default mapping is
            // created and stored if none existed before it is written.
            info.AddValue("RelayAssignment", RelayAssignmentSDLC, typeof(RelayMapping));
            // The GPIO getter likewise guarantees a mapping before it is written.
            info.AddValue("RelayAssignmentGPIO", RelayAssignmentGPIO, typeof(RelayMapping));
            // Flags are written as plain booleans; the reader uses GetBoolean for the same keys.
            info.AddValue("NemaTS1Active", NemaTS1Active);
            info.AddValue("NemaTS2Active", NemaTS2Active);
            // Integer size, read back with GetInt32.
            info.AddValue("IconSize", IconSize);
            // Written under InvertGPIO, matching the reader's key.
            info.AddValue("InvertGPIO", InvertGPIO);
            // The BIU array goes under ActivateBIUs, the name the reader expects.
            info.AddValue("ActivateBIUs", BiuActivateStates, typeof(Boolean[]));
            // Key ChannelBaudRates, matching the reader's spelling rather than the property name.
            info.AddValue("ChannelBaudRates", ChannelBaudrates, typeof(Int32[]));
            // Transmit modes keep their property name as the key.
            info.AddValue("ChannelTransmitModes", ChannelTransmitModes, typeof(Int32[]));
            // server mode:
            info.AddValue("TmibServerMode", TmibServerMode);
            // ipa stuff:
            info.AddValue("TmibIPAddress", IPAddressStringToUInt32(TmibIPAddress));
            info.AddValue("TargetIPAddress", IPAddressStringToUInt32(TargetIPAddress));
            // The mask text goes through the same packing as the addresses.
            info.AddValue("SubnetMask", IPAddressStringToUInt32(SubnetMask));
            // Gateway text is packed the same way.
            info.AddValue("GatewayIPAddress", IPAddressStringToUInt32(GatewayIPAddress));
            // Port is written as the stored uint.
            info.AddValue("TargetPort", TargetPort);
            //all the others:
            info.AddValue("NumberOfConnectedUMRRs", NumberOfConnectedUMRRs);
            // Written under TmibDeviceID, the spelling the reader uses.
            info.AddValue("TmibDeviceID", TMIBDeviceID);
            // The four-slot role array is written whole, in the same index order.
            info.AddValue("InterfaceConfigurations", InterfaceConfigurations, typeof(Int32[]));
            // Four collapse flags are written as a bool array.
            info.AddValue("CollapsedSensors", CollapsedSensors, typeof(Boolean[]));
            // Stored with type LEDPage, while the reader asks for Int32 and casts.
            info.AddValue("LEDDisplayPage", LEDDisplayPage, typeof(LEDPage));
            // Value already in 1..60 because the setter clamps it.
            info.AddValue("DisplayPageUpdate", DisplayPageUpdate, typeof(Int32));
        }
        #endregion

        #region Set Default Values
        /// <summary>
        /// Resets UI, relay, channel, interface and LED settings in place. The IP addresses, port,
        /// device ID, server mode, collapse flags and relay mappings are left unchanged.
        /// </summary>
        public void SetDefaultValues()
        {
            // Repeats the constructor's icon size so that the catch path in the streaming
            // constructor also restores it.
            IconSize = 8;  // 8 is standard icon size
            // Overrides the getter's true default with false; the setter raises the
            // TMIBRelayOutputType notification only if the value changes.
            NemaTS1Active = false;
            NemaTS2Active = false;

            // All four channels get 3, since the zero-filled default array is not a named baud
            // rate.
            Ch0BaudRate = RS485BaudRate.baud_115200;
            Ch1BaudRate = RS485BaudRate.baud_115200;
            Ch2BaudRate = RS485BaudRate.baud_115200;
            Ch3BaudRate = RS485BaudRate.baud_115200;

            // Writes 0 explicitly, which also fills the array if it has not been stored yet.
            Ch0TransmitMode = RS485TransmitMode.HalfDuplex;
            Ch1TransmitMode = RS485TransmitMode.HalfDuplex;
            Ch2TransmitMode = RS485TransmitMode.HalfDuplex;
            Ch3TransmitMode = RS485TransmitMode.HalfDuplex;

            // Clears inversion and then each BIU flag through its index property.
            InvertGPIO = false;
            ActivateBiuID8 = false;
            ActivateBiuID9 = false;
            ActivateBiuID10 = false;
            ActivateBiuID11 = false;

            // Sets the roles through the slot properties: Ethernet 3, both CAN slots 0 and UART0
            // 1.
            EthernetInterfaceConfig = InterfaceConfigurationEthernet.IsDebugInterface;
            CAN0InterfaceConfig = InterfaceConfiguration.IsUnused;
            CAN1InterfaceConfig = InterfaceConfiguration.IsUnused;
            UART0InterfaceConfig = InterfaceConfigurationUART0.IsSensorBus;
            // Zero connected UMRRs, unlike the getter's fallback of 4.
            NumberOfConnectedUMRRs = 0;
            // Page_1 with a one-second rotation interval, the lowest the setter allows.
            LEDDisplayPage = LEDPage.Page_1;
            DisplayPageUpdate = 1;
        }
        #endregion 

        #region Convert XML Data
        /// <summary>
        /// Asks each relay mapping to convert its XML-loaded data, GPIO first and then SDLC.
        /// Reading each property first runs CheckRelayAssignment, so a missing mapping is created
        /// before ConvertXMLData is called on it.
        /// </summary>
        public void ConvertXMLData()
        {
            // The getter creates a default mapping if none exists before the conversion runs.
            RelayAssignmentGPIO.ConvertXMLData();
            // SDLC mapping is normalized by its getter the same way before conversion.
            RelayAssignmentSDLC.ConvertXMLData();
        }
        #endregion
    }
    #endregion
}
