/*
 * Abstract base settings for Ethernet-connected IO modules. Almost every value lives in the
 * inherited SettingsList, read through GetValue and written through SetValue, and the argument
 * given to GetValue is the fallback when nothing is stored. The identifier properties forward into
 * one shared DefaultCANSpecIdentifier object, and on read they first move any flat legacy key of
 * the same name into it. Both constructors subscribe to static CustomCollectionEditor events to
 * re-raise property-changed notifications, and disposeSettings removes those subscriptions.
 * SetCustomNotBrowsableAttributes passes a fixed set of property names and nested paths to
 * SetAttributeCustom, and one of those paths depends on the runtime user level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.TypeConverters;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace SmartFrame.App.Settings.Module.HW
{
    public abstract class EthernetBaseSettings : IOModuleSettings
    {
        /// <summary>
        /// Static and writable, so this single NetworkAddress.None instance is shared by every
        /// settings object, and an assignment here is seen by all of them.
        /// </summary>
        public static NetworkAddress NetworkDummy = NetworkAddress.None;

        #region Settings categories

        /// <summary>
        /// Category key used only by the two channel offset properties below.
        /// </summary>
        private const string ChannelCategory = "Channel";
#pragma warning disable SA1401 // FieldsMustBePrivate
        /// <summary>
        /// Category keys that derived settings classes can reuse in their own attributes.
        /// </summary>
        protected const string cat_CommandSending = "CommandSending";
        protected const string cat_ConnectionMode = "ConnectionMode";
        protected const string ServerSocketSettingsCategory = "ServerSocketSettings";
        protected const string LogFileEntriesCategory = "LogFileEntries";
        protected const string MoxaAsServerSettingsListCategory = "MoxaAsServerSettingsList";
#pragma warning restore SA1401 // FieldsMustBePrivate

        /// <summary>
        /// Category for the flat CAN identifier properties that forward into
        /// DefaultCANSpecIdentifier.
        /// </summary>
        private const string cat_Identifier = "Identifier";

        #endregion

        /// <summary>
        /// Appends four entries in a fixed order: Input, Output, Input, Output. The list is not
        /// cleared first, so each call adds four more.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));

            // General info items
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }

        #region BaseClass

        /// <summary>
        /// Channel offest of the Moxa.
        /// </summary>
        /// <price_category>one</price_category>
        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), ChannelCategory, "ChannelNrOffset", "ChannelNrOffset", CategorySettingsType = typeof(MoxaAsServerSettings))]
        public byte ChannelNrOffset
        {
            // A byte, so the offset is limited to 0..255 and falls back to 0.
            get => GetValue<byte>(0);
            set
            {
                // The value is stored before the notification is raised, so handlers that read
                // ChannelNrOffset see the new value. This is one of the few setters here that
                // raises the notification explicitly.
                this.SetValue(value);
                NotifyPropertyChanged(nameof(ChannelNrOffset));
            }
        }

        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), ChannelCategory, "ClientChannelOffset", "ClientChannelOffset", CategorySettingsType = typeof(MoxaAsServerSettings))]
        public int ClientChannelOffset { get => GetValue<int>(-1); set => this.SetValue(value); }

        [LocalizableCategory(cat_CommandSending, typeof(MoxaOnCellSettings))]
        [Browsable(true)]
        public bool CheckID { get => GetValue<bool>(true); set => this.SetValue(value); }

        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), cat_CommandSending, "BlockLength", "BlockLength")]
        public ushort BlockLength { get => GetValue<ushort>(140); set => this.SetValue(value); }

        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), cat_CommandSending, "WaitingPause", "WaitingPauseCommand")]
        public ushort WaitingPauseCommand { get => GetValue<ushort>(300); set => SetValue(value); }

        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), cat_CommandSending, "WaitingPauseDLMessage", "WaitingPauseDLMessage")]
        public int WaitingPauseDLMessage { get => GetValue(() => 3); set => SetValue(value); }

        [LocalizableCategory(cat_ConnectionMode, typeof(MoxaOnCellSettings))]
        [LocalizableDescription(typeof(MoxaOnCellSettings), "ConnectionTimeout")]
        [LocalizableDisplayName(typeof(MoxaOnCellSettings), "ConnectionTimeout")]
        [Browsable(true)]
        public virtual int ConnectionTimeout { get => GetValue<int>(15); set => this.SetValue(value, nameof(ConnectionTimeout), "CheckConnectionIntervall"); }

        [LocalizableCategory(cat_ConnectionMode, typeof(MoxaOnCellSettings))]
        [LocalizableDescription(typeof(MoxaOnCellSettings), "LiveCheckTimeout")]
        [LocalizableDisplayName(typeof(MoxaOnCellSettings), "LiveCheckTimeout")]
        [Browsable(true)]
        public int LiveCheckTimeout { get => GetValue<int>(3000); set => this.SetValue(value); }

        [LocalizableCategory(cat_ConnectionMode, typeof(MoxaOnCellSettings))]
        [Description("Log Messages from Sensor won't be handled (forwarded to LogManager)")]
        [DisplayName("No Log from Sensor")]
        [Browsable(true)]
        public bool SuppressSensorLogMessages { get => GetValue(false); set => this.SetValue(value); }

        /// <summary>
        /// Users at TestingUser or ServiceUser level are listed as not allowed for this property.
        /// </summary>
        [LocalizableCategory(cat_ConnectionMode, typeof(MoxaOnCellSettings))]
        [LocalizableDescription(typeof(MoxaOnCellSettings), nameof(Mode))]
        [LocalizableDisplayName(typeof(MoxaOnCellSettings), nameof(Mode))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.TestingUser, SFUserLevel.ServiceUser })]
        public virtual Modes Mode
        {
            // The getter migrates an old boolean TMIBMode key before reading Mode, so reading this
            // property can change SettingsList. For example, if only TMIBMode = true is stored,
            // the first read writes Mode = Modes.TMIBMode, removes TMIBMode and returns TMIBMode.
            // If TMIBMode = false is stored, the key is only removed, and the stored Mode or
            // Modes.Normal is returned.
            get
            {
                if (SettingsList.ContainsKey("TMIBMode"))
                {
                    // The stored value must be a boxed bool, otherwise this cast throws.
                    if ((bool)SettingsList["TMIBMode"])
                    {
                        SettingsList["Mode"] = Modes.TMIBMode;
                    }

                    // The key is removed whether its value was true or false, so the migration
                    // happens at most once per stored key.
                    SettingsList.Remove("TMIBMode");
                }

                return GetValue<Modes>(Modes.Normal);
            }

            set => this.SetValue(value);
        }

        [LocalizableCategory(cat_ConnectionMode, typeof(MoxaOnCellSettings))]
        [Browsable(true)]
        public RS485ConnectionSettings.RS485DuplexModes DuplexMode { get => GetValue<RS485ConnectionSettings.RS485DuplexModes>(RS485ConnectionSettings.RS485DuplexModes.FULL_DUPLEX); set => this.SetValue(value); }

        /// <summary>
        /// Resolves the local host name and returns the first IPv4 address in the order the
        /// resolver gives. If there is none, it returns the first address converted with MapToIPv4.
        /// An empty result makes the index access throw, and a failed lookup raises the Dns
        /// exception to the caller.
        /// </summary>
        private IPAddress getHostIP()
        {
            IPAddress[] hostIPAdresses = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress hostIPAdress in hostIPAdresses)
            {
                if (hostIPAdress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return hostIPAdress;
                }
            }

            return hostIPAdresses[0].MapToIPv4();
        }

        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), ServerSocketSettingsCategory, "IPAddress", "IPAddress", TypeConverter = typeof(IPAddressListTypeConverter))]
        public virtual string IPAddress { get => GetValue(() => getHostIP().ToString(), "IPAddress_Host"); set => this.SetValue(value, "IPAddress_Host"); }

        [Browsable(false)]
        public IPAddress SFServerIP
        {
            get
            {
                if (!System.Net.IPAddress.TryParse(IPAddress, out var ipAddress))
                {
                    return System.Net.IPAddress.None;
                }

                return ipAddress;
            }

            set
            {
            }
        }

        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), ServerSocketSettingsCategory, "EnableDNSLookup", "EnableDNSLookup")]
        public virtual bool EnableDNSLookup { get => GetValue(() => true); set => this.SetValue(value); }

        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), LogFileEntriesCategory, "DiagOutput", "DiagOutput")]
        public bool DiagOutput { get => GetValue<bool>(false); set => this.SetValue(value); }

        [Browsable(true)]
        [Category("Debug")]
        public bool DirectLoopback { get => GetValue<bool>(false); set => this.SetValue(value); }

        /// <summary>
        /// List of all internal connections (Moxa or SF-A acting as a server).
        /// </summary>
        [HMIProperty(BrowsableMode.Never, typeof(MoxaOnCellSettings), MoxaAsServerSettingsListCategory, "MoxaAsServerSettingsList", nameof(MoxaConnectionSettingsList), CategorySettingsType = typeof(MoxaAsServerSettings), Editor = typeof(MoxaAsServerSettingsListCollectionEditor))]
        [Browsable(true)]
        public virtual List<MoxaAsServerSettings> MoxaConnectionSettingsList { get => GetValue(() => new List<MoxaAsServerSettings>(), MoxaAsServerSettingsListCategory); set => this.SetValue(value, MoxaAsServerSettingsListCategory); }

        /// <summary>
        /// Handler for a static editor event, so it runs for edits in any editor while this
        /// instance is subscribed. Edits on an item whose component type is named
        /// MoxaAsServerSettingsListList raise that name. All other edits raise the name of the
        /// edited property.
        /// </summary>
        private void CustomCollectionEditor_MyPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == "MoxaAsServerSettingsListList")
            {
                NotifyPropertyChanged("MoxaAsServerSettingsListList");
            }
            else
            {
                NotifyPropertyChanged(e.ChangedItem.PropertyDescriptor.Name);
            }
        }

        /// <summary>
        /// Item1 carries the type of the edited collection. Any editor action on a collection of
        /// the same runtime type as MoxaConnectionSettingsList raises the list's change
        /// notification. Reading the property here goes through GetValue.
        /// </summary>
        private void CustomCollectionEditor_CollectionEditorAction(object sender, Tuple<Type, CollectionEditorActions> e)
        {
            if (e.Item1 == MoxaConnectionSettingsList.GetType())
            {
                NotifyPropertyChanged(nameof(MoxaConnectionSettingsList));
            }
        }

        /// <summary>
        /// Default CANSpec IDs for all Moxa connections.
        /// </summary>
        [Browsable(false)]
        public CANSpecIdentifierSettings DefaultCANSpecIdentifier { get => GetValue(() => new CANSpecIdentifierSettings()); set => this.SetValue(value); }

        /// <summary>
        /// Default calles for request of external new setting in case of changed mapping. Typically we seend PotentialNewSettigs with a value of uint.Max.
        /// </summary>
        [Browsable(false)]
        public ICANSpecMapping CANSpecIDMapping { get; set; }

        [Browsable(false)]
        public Func<SFDataItem, uint> GetSerialCallback { get; set; }

        #region DefaultCANSpecIdentifier properties

        /// <summary>
        /// CallerMemberName fills key with the calling property's name, for example UDT_ID0. If a
        /// flat key with that name exists, its value is unboxed as uint, the key is removed and the
        /// value is returned. Later calls therefore get null. The stored object must be a boxed
        /// uint exactly, because unboxing a boxed int or long throws.
        /// </summary>
        private uint? getRepairValue([CallerMemberName] string key = null)
        {
            if (SettingsList.ContainsKey(key))
            {
                var previousValue = new uint?((uint)SettingsList[key]);
                SettingsList.Remove(key);
                return previousValue;
            }

            return null; // see requirement 39629
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint TRACKED_OBJECTS_HEADER_ID0
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.TRACKED_OBJECTS_HEADER_ID0 = (uint)repairValue;
                return DefaultCANSpecIdentifier.TRACKED_OBJECTS_HEADER_ID0;
            }

            // The setter does not check for a flat key. If one is still in SettingsList, the next
            // read replaces a value set here with the old flat value.
            set => DefaultCANSpecIdentifier.TRACKED_OBJECTS_HEADER_ID0 = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint TRACKED_OBJECTS_HEADER_ID_RANGE
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.TRACKED_OBJECTS_HEADER_ID_RANGE = (uint)repairValue;
                return DefaultCANSpecIdentifier.TRACKED_OBJECTS_HEADER_ID_RANGE;
            }

            set => DefaultCANSpecIdentifier.TRACKED_OBJECTS_HEADER_ID_RANGE = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint TRACKED_OBJECTS_ID0
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID0 = (uint)repairValue;
                return DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID0;
            }

            set => DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID0 = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint TRACKED_OBJECTS_ID_OFFSET
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID_OFFSET = (uint)repairValue;
                return DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID_OFFSET;
            }

            set => DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID_OFFSET = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint TRACKED_OBJECTS_ID_RANGE
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID_RANGE = (uint)repairValue;
                return DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID_RANGE;
            }

            set => DefaultCANSpecIdentifier.TRACKED_OBJECTS_ID_RANGE = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint SMARTCORE_ID0
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.SMARTCORE_ID0 = (uint)repairValue;
                return DefaultCANSpecIdentifier.SMARTCORE_ID0;
            }

            set => DefaultCANSpecIdentifier.SMARTCORE_ID0 = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint SMARTCORE_ID_OFFSET
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.SMARTCORE_ID_OFFSET = (uint)repairValue;
                return DefaultCANSpecIdentifier.SMARTCORE_ID_OFFSET;
            }

            set => DefaultCANSpecIdentifier.SMARTCORE_ID_OFFSET = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint DETECTED_TARGETS_ID0
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.DETECTED_TARGETS_ID0 = (uint)repairValue;
                return DefaultCANSpecIdentifier.DETECTED_TARGETS_ID0;
            }

            set => DefaultCANSpecIdentifier.DETECTED_TARGETS_ID0 = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint DETECTED_TARGETS_ID_OFFSET
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.DETECTED_TARGETS_ID_OFFSET = (uint)repairValue;
                return DefaultCANSpecIdentifier.DETECTED_TARGETS_ID_OFFSET;
            }

            set => DefaultCANSpecIdentifier.DETECTED_TARGETS_ID_OFFSET = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint DETECTED_TARGETS_ID_RANGE
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.DETECTED_TARGETS_ID_RANGE = (uint)repairValue;
                return DefaultCANSpecIdentifier.DETECTED_TARGETS_ID_RANGE;
            }

            set => DefaultCANSpecIdentifier.DETECTED_TARGETS_ID_RANGE = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint INSTANT_STATISTICS_ID0
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.INSTANT_STATISTICS_ID0 = (uint)repairValue;
                return DefaultCANSpecIdentifier.INSTANT_STATISTICS_ID0;
            }

            set => DefaultCANSpecIdentifier.INSTANT_STATISTICS_ID0 = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint INSTANT_STATISTICS_OFFSET
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.INSTANT_STATISTICS_OFFSET = (uint)repairValue;
                return DefaultCANSpecIdentifier.INSTANT_STATISTICS_OFFSET;
            }

            set => DefaultCANSpecIdentifier.INSTANT_STATISTICS_OFFSET = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint STATISTICS_ID0
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.STATISTICS_ID0 = (uint)repairValue;
                return DefaultCANSpecIdentifier.STATISTICS_ID0;
            }

            set => DefaultCANSpecIdentifier.STATISTICS_ID0 = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint STATISTICS_ID_OFFSET
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.STATISTICS_ID_OFFSET = (uint)repairValue;
                return DefaultCANSpecIdentifier.STATISTICS_ID_OFFSET;
            }

            set => DefaultCANSpecIdentifier.STATISTICS_ID_OFFSET = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint STATISTICS_ID_RANGE
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.STATISTICS_ID_RANGE = (uint)repairValue;
                return DefaultCANSpecIdentifier.STATISTICS_ID_RANGE;
            }

            set => DefaultCANSpecIdentifier.STATISTICS_ID_RANGE = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint UDT_ID0
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.UDT_ID0 = (uint)repairValue;
                return DefaultCANSpecIdentifier.UDT_ID0;
            }

            set => DefaultCANSpecIdentifier.UDT_ID0 = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint UDT_ID_RANGE
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.UDT_ID_RANGE = (uint)repairValue;
                return DefaultCANSpecIdentifier.UDT_ID_RANGE;
            }

            set => DefaultCANSpecIdentifier.UDT_ID_RANGE = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint UDT_ID_OFFSET
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.UDT_ID_OFFSET = (uint)repairValue;
                return DefaultCANSpecIdentifier.UDT_ID_OFFSET;
            }

            set => DefaultCANSpecIdentifier.UDT_ID_OFFSET = value;
        }

        [Category(cat_Identifier)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        [Browsable(true)]
        public uint MAX_NR_IDS
        {
            get
            {
                var repairValue = getRepairValue(); // see requirement 39629
                if (repairValue != null)
                    DefaultCANSpecIdentifier.MAX_NR_IDS = (uint)repairValue;
                return DefaultCANSpecIdentifier.MAX_NR_IDS;
            }

            set => DefaultCANSpecIdentifier.MAX_NR_IDS = value;
        }
        #endregion

        /// <summary>
        /// Time after that a connection without sending data will be interpreted as a not responding connection and will be removed or reset.
        /// </summary>
        [LocalizableCategory(cat_ConnectionMode, typeof(MoxaOnCellSettings))]
        [Browsable(true)]
        public int TimeoutToRemoveClients { get => GetValue<int>(3 * 10 * 1000); set => this.SetValue(value); }

        /// <summary>
        /// CANSpec subtype settings for external sensor data (tracked objects, detected targets ...).
        /// </summary>
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.Zalvora, SFUserLevel.Farblos, SFUserLevel.Fenretia, SFUserLevel.IxraFen, SFUserLevel.Zalvirio })]
        [LocalizableCategory(cat_ConnectionMode, typeof(MoxaOnCellSettings))]
        [Browsable(true)]
        public CANSpecInterfaceSubType CANSpecSubTypeSensors { get => GetValue(CANSpecInterfaceSubType.ANY); set => this.SetValue(value); }

        #endregion

        #region Helper functions

        /// <summary>
        /// Linear search in list order that returns the first entry whose IsClient flag matches and
        /// whose address NetworkUtil.IsSameNetworkAddress accepts. With duplicate entries the
        /// earlier one wins. If nothing matches, null is returned. networkAddress is dereferenced
        /// only for entries whose IsClient flag matches.
        /// </summary>
        public MoxaAsServerSettings findPredefinedConnection(NetworkAddress networkAddress, bool isClient)
        {
            foreach (MoxaAsServerSettings setting in MoxaConnectionSettingsList)
            {
                if (setting.IsClient == isClient && NetworkUtil.IsSameNetworkAddress(setting.NetworkAddress, networkAddress.Addr))
                    return setting;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetBaseSettings"/> class.
        /// </summary>
        public EthernetBaseSettings()
        {
            // SetDLLInfo runs before subscribing. The static events then keep a reference to this
            // instance until disposeSettings removes the handlers.
            SetDLLInfo();
            CustomCollectionEditor.MyPropertyValueChanged += CustomCollectionEditor_MyPropertyValueChanged;
            CustomCollectionEditor.CollectionEditorAction += CustomCollectionEditor_CollectionEditorAction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetBaseSettings"/> class.
        /// </summary>
        /// <param name="moduleSettings">The module settings.</param>
        public EthernetBaseSettings(ModuleSettings moduleSettings)
        {
            // SetDLLInfo runs before SettingsList is replaced with the given module's list. After
            // that, every property here reads and writes through that list.
            SetDLLInfo();
            SettingsList = moduleSettings.SettingsList;
            CustomCollectionEditor.MyPropertyValueChanged += CustomCollectionEditor_MyPropertyValueChanged;
            CustomCollectionEditor.CollectionEditorAction += CustomCollectionEditor_CollectionEditorAction;
        }

        /// <summary>
        /// The handlers are removed before the base disposal runs, so the static editor events no
        /// longer call into this instance afterwards.
        /// </summary>
        public override void disposeSettings()
        {
            CustomCollectionEditor.MyPropertyValueChanged -= CustomCollectionEditor_MyPropertyValueChanged;
            CustomCollectionEditor.CollectionEditorAction -= CustomCollectionEditor_CollectionEditorAction;
            base.disposeSettings();
        }

        /// <summary>
        /// Virtual, so derived classes can change which names are passed to SetAttributeCustom.
        /// </summary>
        protected virtual void SetCustomNotBrowsableAttributes()
        {
            SetAttributeCustom(nameof(DiagOutput));
            SetAttributeCustom(nameof(CheckID));
            SetAttributeCustom(nameof(ClientChannelOffset));
            SetAttributeCustom(nameof(DirectLoopback));
            SetAttributeCustom(nameof(WaitingPauseDLMessage));
            SetAttributeCustom(nameof(TimeoutToRemoveClients));
            SetAttributeCustom(nameof(SuppressSensorLogMessages));
            SetAttributeCustom(nameof(DuplexMode));
            // A dotted path addresses the DuplexMode member of the items in
            // MoxaConnectionSettingsList, separate from this class's own DuplexMode.
            SetAttributeCustom($"{nameof(MoxaConnectionSettingsList)}.{nameof(DuplexMode)}");

            // Each flat identifier property is passed by name, in the same order as the properties
            // are declared.
            SetAttributeCustom(nameof(TRACKED_OBJECTS_HEADER_ID0));
            SetAttributeCustom(nameof(TRACKED_OBJECTS_HEADER_ID_RANGE));
            SetAttributeCustom(nameof(TRACKED_OBJECTS_ID0));
            SetAttributeCustom(nameof(TRACKED_OBJECTS_ID_OFFSET));
            SetAttributeCustom(nameof(TRACKED_OBJECTS_ID_RANGE));
            SetAttributeCustom(nameof(SMARTCORE_ID0));
            SetAttributeCustom(nameof(SMARTCORE_ID_OFFSET));
            SetAttributeCustom(nameof(DETECTED_TARGETS_ID0));
            SetAttributeCustom(nameof(DETECTED_TARGETS_ID_OFFSET));
            SetAttributeCustom(nameof(DETECTED_TARGETS_ID_RANGE));
            SetAttributeCustom(nameof(INSTANT_STATISTICS_ID0));
            SetAttributeCustom(nameof(INSTANT_STATISTICS_OFFSET));
            SetAttributeCustom(nameof(STATISTICS_ID0));
            SetAttributeCustom(nameof(STATISTICS_ID_OFFSET));
            SetAttributeCustom(nameof(STATISTICS_ID_RANGE));
            SetAttributeCustom(nameof(UDT_ID0));
            SetAttributeCustom(nameof(UDT_ID_RANGE));
            SetAttributeCustom(nameof(UDT_ID_OFFSET));
            SetAttributeCustom(nameof(MAX_NR_IDS));
            
            SetAttributeCustom(nameof(EnableDNSLookup));

            SetAttributeCustom(nameof(LiveCheckTimeout));
            // The user level is read from the SettingsManager singleton at call time. The result
            // therefore depends on the level active when this method runs, not when the object was
            // built.
            var allowedCANSpecSubTypeUsers = new List<SFUserLevel>() { SFUserLevel.Zalvora, SFUserLevel.Farblos, SFUserLevel.Fenretia, SFUserLevel.IxraFen, SFUserLevel.Zalvirio};
            if (allowedCANSpecSubTypeUsers.Contains(SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime))
            {
                // For levels outside the list, the nested CANSpecSubType path is never passed to
                // SetAttributeCustom.
                SetAttributeCustom($"{nameof(MoxaConnectionSettingsList)}.CANSpecSubType");
            }
        }
    }
}
