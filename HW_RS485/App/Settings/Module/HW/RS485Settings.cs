/*
 * Holds the settings of an RS485 hardware module as named entries in the base class's settings
 * store, read through GetValue with a default and written through SetValue. ConnectionSettings
 * packs the offset, baud rate, active ports, duplex mode, device mapping and serial-as-channel
 * flag into one RS485ConnectionSettings object, and unpacks such an object back into those
 * entries. getBaudfromPort lets per-port entries override the module-wide baud rate. Both
 * constructors subscribe to static CustomCollectionEditor events, so disposeSettings must run to
 * release an instance. Two UI editors follow: a drop-down checklist for choosing active ports and
 * a collection editor for the per-port baud list.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Module;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.HW.RS485.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms.Design;

namespace SmartFrame.App.Settings.Module.HW
{
    [Serializable]
    public class RS485Settings : IOModuleSettings
    {
        #region Constants

        /// <summary>
        /// Category keys passed to the HMIProperty attributes below, which group the properties in
        /// the editor.
        /// </summary>
        public const string MiscellaneousCategory = "Misc";
        private const string ConnectionSettingsCategory = "ConnectionSettings";

        #endregion Constants

        [Browsable(false)]
        public IViewTMEMConfigurator configurator;

        #region Settings Properties

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), MiscellaneousCategory, "ChannelNrOffset", "ChannelNrOffset")]
        public int ChannelNrOffset
        {
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.AdvancedOnly, typeof(RS485Settings), MiscellaneousCategory, "ModuleInParallelUse", "ModuleInParallelUse")]
        public bool ModuleInParallelUse
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public RS485ConnectionSettings ConnectionSettings
        {
            // Builds a fresh object on every read, so changing the returned object does not change
            // these settings. To keep a change, assign the object back through the setter.
            get
            {
                return new RS485ConnectionSettings(ChannelNrOffset, Baudrate, ActiveCOMPorts, true, DuplexMode, DeviceMapping, UseSerialAsChannel);
            }
            // Copies each field back into its own entry. The active port list is cleared and
            // refilled in place rather than replaced, so code that holds the list returned by
            // ActiveCOMPorts sees the new ports.
            set
            {
                ChannelNrOffset = value.BusOffset;
                Baudrate = value.RS485Baudrate;
                ActiveCOMPorts.Clear();
                ActiveCOMPorts.AddRange(value.COMPorts);
                DuplexMode = value.DuplexMode;
                DeviceMapping = value.Mapping;
                UseSerialAsChannel = value.UseSerialAsChannel;
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), ConnectionSettingsCategory, "ReadTimeout", "ReadTimeout")]
        public int ReadTimeout
        {
            get { return GetValue<int>(15000); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), ConnectionSettingsCategory, "WriteTimeout", "WriteTimeout")]
        public int WriteTimeout
        {
            get { return GetValue<int>(15000); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), ConnectionSettingsCategory, "Baudrate", "Baudrate")]
        public RS485ConnectionSettings.RS485Baudrates Baudrate
        {
            get { return GetValue<RS485ConnectionSettings.RS485Baudrates>(RS485ConnectionSettings.RS485Baudrates._115200); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Starts from the module-wide Baudrate and scans every per-port entry without stopping
        /// early, so the last entry that matches wins. Example: entries COM3→9600 and COM3→19200
        /// give 19200 for "COM3", and a port with no entry gets Baudrate.
        /// </summary>
        public RS485ConnectionSettings.RS485Baudrates getBaudfromPort(string port_name)
        {
            RS485ConnectionSettings.RS485Baudrates rS485Baudrates = Baudrate;
            if (RS485COMPortSingleSettings != null)
            {
                foreach (RS485ComPortBaud rS485ComPortBaud in RS485COMPortSingleSettings)
                {
                    // Matching is plain string equality, so the port name must be spelled exactly
                    // as stored.
                    if (rS485ComPortBaud.COMPort == port_name)
                    {
                        rS485Baudrates = rS485ComPortBaud.BaudRate;
                    }
                }
            }
            return rS485Baudrates;
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), ConnectionSettingsCategory,
           "RS485COMPortSingleSettings", "RS485COMPortSingleSettings",
           Editor = typeof(RS485COMPortSelectionEditor))]
        [LocalizableDisplayName("RS485ComBaudrates", typeof(RS485ComPortBaud))]
        [LocalizableDescription("RS485ComBaudrates", typeof(RS485ComPortBaud))]
        [Browsable(true)]
        public ObservableList<RS485ComPortBaud> RS485COMPortSingleSettings
        {
            get
            {
                return GetValue<ObservableList<RS485ComPortBaud>>(() =>
                {
                    return new ObservableList<RS485ComPortBaud>();
                });
            }

            set { SetValue(value); }
        }

        [TypeConverter(typeof(ComPortListTypeConverter))]
        [Obsolete("Use ActiveCOMPorts")]
        [HMIProperty(BrowsableMode.Never, typeof(RS485Settings), ConnectionSettingsCategory, "ComPort", "ComPorts")]
        public string ComPorts
        {
            get
            {
                // Converts an older numeric "ComPort" entry into a port name, but only when no
                // "ComPorts" entry exists yet. The text after the first three characters of each
                // present port name is parsed and compared with the stored number. Example: stored
                // 3 and present ports COM1 and COM3 give "COM3". If no present port matches, the
                // entry stays empty.
                if (!settingsList.ContainsKey("ComPorts") && settingsList.ContainsKey("ComPort"))
                {
                    int selected = (int)settingsList["ComPort"];
                    settingsList["ComPorts"] = string.Empty;
                    foreach (string portName in SerialPort.GetPortNames())
                    {
                        if (Convert.ToInt32(portName.Substring(3).Trim()) == selected)
                        {
                            settingsList["ComPorts"] = portName;
                            break;
                        }
                    }
                }
                CheckSettings("ComPorts", string.Empty);

                // An empty selection falls back to the first port the system reports. The getter
                // therefore writes to the store, and its result depends on which ports are present
                // when it is read. With no ports present it stays empty.
                if ((string)settingsList["ComPorts"] == string.Empty)
                {
                    string[] ports = SerialPort.GetPortNames();
                    if (ports.Any())
                    {
                        settingsList["ComPorts"] = ports.First();
                    }
                }

                return (string)settingsList["ComPorts"];
            }
            set
            {
                settingsList["ComPorts"] = value;
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), ConnectionSettingsCategory, "DeviceMapping", "DeviceMapping")]
        [LocalizableDisplayName("DeviceMapping", typeof(RS485ConnectionSettings.DeviceMapping))]
        [LocalizableDescription("DeviceMapping", typeof(RS485ConnectionSettings.DeviceMapping))]
        [Browsable(true)]
        public List<RS485ConnectionSettings.DeviceMapping> DeviceMapping
        {
            // The factory supplies an empty list when no mapping has been stored.
            get { return GetValue<List<RS485ConnectionSettings.DeviceMapping>>(() => { return new List<RS485ConnectionSettings.DeviceMapping>(); }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Hidden from the editor, but still carried through ConnectionSettings in both directions.
        /// </summary>
        [HMIProperty(BrowsableMode.Never, typeof(RS485Settings), ConnectionSettingsCategory, "UseSerialAsChannel", "UseSerialAsChannel")]
        public bool UseSerialAsChannel
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), ConnectionSettingsCategory,
            "ActiveCOMPorts", "ActiveCOMPorts",
            Editor = typeof(COMPortMultiSelectionEditor),
            TypeConverter = typeof(ConcatValueConverter))]
        public List<string> ActiveCOMPorts
        {
            // With nothing stored, the default is a one-item list holding ComPorts. Reading this
            // property can therefore trigger the migration and first-port fallback in that getter.
            get { return GetValue<List<string>>(() => { return new List<string>() { ComPorts }; }); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), ConnectionSettingsCategory,
            "DuplexMode", "DuplexMode", UseTypeLocalization = true)]
        public RS485ConnectionSettings.RS485DuplexModes DuplexMode
        {
            get { return GetValue<RS485ConnectionSettings.RS485DuplexModes>(RS485ConnectionSettings.RS485DuplexModes.HALF_DUPLEX_LEGACY); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RS485Settings), "RS485Legacy", "BlockLength", "BlockLength")]
        public int BlockLength
        {
            get { return GetValue<int>(140); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public ICANSpecMapping CANSpecIDMapping { get; set; }

        [Browsable(false)]
        public Func<SFDataItem, uint> GetSerialCallback { get; set; }

        #endregion Settings Properties

        public RS485Settings() : base()
        {
            // Runs after base() so the defaults for Name and ModuleRectColor are filled into the
            // list the base class created.
            SetDLLInfo();
            CustomCollectionEditor.MyPropertyValueChanged +=
                new CustomCollectionEditor.MyPropertyValueChangedEventHandler(
                    CustomCollectionEditor_MyPropertyValueChanged
                );
            CustomCollectionEditor.CollectionEditorAction += CustomCollectionEditor_CollectionEditorAction;
        }

        /// <summary>
        /// Subscribes once to static events on CustomCollectionEditor; disposeSettings must run to
        /// unsubscribe. SettingsList is
        /// replaced before SetDLLInfo runs, so the defaults are applied to the supplied list.
        /// </summary>
        public RS485Settings(ModuleSettings moduleSettings) : base()
        {
            this.SettingsList = moduleSettings.SettingsList;
            SetDLLInfo();
            CustomCollectionEditor.MyPropertyValueChanged +=
                new CustomCollectionEditor.MyPropertyValueChangedEventHandler(
                    CustomCollectionEditor_MyPropertyValueChanged
                );
            CustomCollectionEditor.CollectionEditorAction += CustomCollectionEditor_CollectionEditorAction;
        }

        /// <summary>
        /// The event is static, so every live RS485Settings instance receives actions from any
        /// collection editor. Only actions on a collection whose type matches the per-port list
        /// raise a change notification here.
        /// </summary>
        private void CustomCollectionEditor_CollectionEditorAction(object sender, Tuple<Type, CollectionEditorActions> e)
        {
            if (e.Item1 == RS485COMPortSingleSettings.GetType())
            {
                NotifyPropertyChanged("RS485COMPortSingleSettings");
            }
        }

        /// <summary>
        /// Changes whose component type is named "RS485COMPortSingleSettingsList" are reported
        /// under that fixed name. Every other change is forwarded under the name of the property
        /// that changed. Like the handler above, this one receives events from editors opened for
        /// any instance.
        /// </summary>
        private void CustomCollectionEditor_MyPropertyValueChanged(object sender, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == "RS485COMPortSingleSettingsList")
            {
                NotifyPropertyChanged("RS485COMPortSingleSettingsList");
                return;
            }

            NotifyPropertyChanged(e.ChangedItem.PropertyDescriptor.Name);
        }

        /// <summary>
        /// The base defaults are applied first, and then only blank or missing values are replaced,
        /// so a stored Name or colour survives.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            ModuleType = "HW";

            // A null, empty or whitespace-only name gets the placeholder text.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${str_Name}";
            }

            // The colour is replaced only when it equals Color.Empty, so a colour the user chose
            // is kept.
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.LightSkyBlue;
            }

            description = Resources.str_Description;
        }

        public override void disposeSettings()
        {
            // Removal works with a newly built delegate because delegates compare equal when their
            // target and method match. Unsubscribing first means the static events no longer reach
            // this instance once the base has disposed it.
            CustomCollectionEditor.MyPropertyValueChanged -=
                new CustomCollectionEditor.MyPropertyValueChangedEventHandler(
                    CustomCollectionEditor_MyPropertyValueChanged);
            CustomCollectionEditor.CollectionEditorAction -= CustomCollectionEditor_CollectionEditorAction;
            base.disposeSettings();
        }

        /// <summary>
        /// Registers the data interfaces this module offers in InterfaceInfoList.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.RS485Master));
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.RS485MasterForSlaveInput));
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.RS485Master));
        }

        /// <summary>
        /// One entry of the per-port baud list, stored in the same key/value way as the outer
        /// settings.
        /// </summary>
        [Serializable]
        [LocalizableDisplayName("RS485ComBaudrates", typeof(RS485ComPortBaud))]
        [LocalizableDescription("RS485ComBaudrates", typeof(RS485ComPortBaud))]
        [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
        public class RS485ComPortBaud : BaseSettingsSerializable
        {
            /// <summary>
            /// Deserialization constructor; the base class restores the stored entries from the
            /// serialization data.
            /// </summary>
            public RS485ComPortBaud(SerializationInfo info, StreamingContext context) : base(info, context) { }

            public RS485ComPortBaud()
            { }

            /// <summary>
            /// Sets both values through their property setters, so they land in the entry store.
            /// </summary>
            public RS485ComPortBaud(string comPort, RS485ConnectionSettings.RS485Baudrates baud)
            {
                BaudRate = baud;
                COMPort = comPort;
            }

            [LocalizableDescription("COMPortRS485", typeof(RS485ComPortBaud))]
            [LocalizableDisplayName("COMPortRS485", typeof(RS485ComPortBaud))]
            [Browsable(true)]
            [ReadOnly(false)]
            public string COMPort
            {
                get { return GetValue<string>(""); }
                set { SetValue(value); }
            }

            [LocalizableDescription("BaudRate", typeof(RS485ComPortBaud))]
            [LocalizableDisplayName("BaudRate", typeof(RS485ComPortBaud))]
            [Browsable(true)]
            [ReadOnly(false)]
            public RS485ConnectionSettings.RS485Baudrates BaudRate
            {
                get { return GetValue<RS485ConnectionSettings.RS485Baudrates>(RS485ConnectionSettings.RS485Baudrates._115200); }
                set { SetValue(value); }
            }

            /// <summary>
            /// Returns the port name, so lists and editors show an entry by its port.
            /// </summary>
            public override string ToString()
            {
                return COMPort;
            }
        }
    }

    /// <summary>
    /// Drop-down editor that lets the user tick any number of the serial ports currently present on
    /// the system.
    /// </summary>
    public class COMPortMultiSelectionEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Port names are sorted as strings, so "COM10" comes before "COM2". Ports in the current
        /// value are ticked only if they are still present. The result is built from the ticked
        /// items in list order, so a stored port that is no longer present is dropped. Example:
        /// current [COM5, COM2] with COM1 and COM2 present gives [COM2] if the user changes
        /// nothing.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            List<string> current = value as List<string>;
            List<string> options = System.IO.Ports.SerialPort.GetPortNames().ToList();
            options.Sort();

            IWindowsFormsEditorService edSvc = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            // Without an editor service, for example when no UI host provides one, the value is
            // returned unchanged.
            if (edSvc != null)
            {
                System.Windows.Forms.CheckedListBox lb = new System.Windows.Forms.CheckedListBox();

                lb.CheckOnClick = true;

                lb.Items.AddRange(options.ToArray());

                foreach (string selectedValue in current)
                {
                    int optionFoundIndex = options.IndexOf(selectedValue);

                    if (optionFoundIndex >= 0)
                    {
                        lb.SetItemChecked(optionFoundIndex, true);
                    }
                }

                // Blocks until the drop-down closes; the ticked items are read only after that.
                edSvc.DropDownControl(lb);
                List<string> result = new List<string>();

                foreach (object itemChecked in lb.CheckedItems)
                {
                    result.Add(itemChecked.ToString());
                }

                return result;
            }

            return current;
        }
    }

    /// <summary>
    /// Collection editor for the per-port baud list; it sets a fixed window title.
    /// </summary>
    public class RS485COMPortSelectionEditor : CustomCollectionEditor
    {
        public RS485COMPortSelectionEditor(Type type) : base(type)
        {
            collectionFormText = "RS485 COM-Port Settings";
        }

        /// <summary>
        /// Shows each entry by its port name. The cast assumes every item is an RS485ComPortBaud.
        /// </summary>
        protected override string GetDisplayText(object value)
        {
            return (value as RS485Settings.RS485ComPortBaud).COMPort;
        }
    }
}
