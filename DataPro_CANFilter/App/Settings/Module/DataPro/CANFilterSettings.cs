/*
 * Holds the saved settings of a module that filters and routes CAN messages. Every property reads
 * and writes a keyed entry through GetValue and SetValue, and the first argument is the default
 * used when the entry is unset. The three list properties hand each new value to the attached
 * Generic.Filter through PreValueSet before storing it. The filter is built last in each
 * constructor, with this object as its parameter source. SetDLLInfo fills in the module type, the
 * description and any missing display defaults.
 */
using SmartFrame.Basic;
using System.Drawing;
using System.Collections.Generic;

namespace SmartFrame.App.Settings.Module.DataPro
{
    [System.Serializable]
    public sealed class CANFilterSettings : DataProSettings, Generic.Filter.IParameter, System.ComponentModel.INotifyPropertyChanged
    {
        private const string FilterCategory = "Filter";
        /// <summary>
        /// Default returned by the three list properties when nothing has been stored for them.
        /// </summary>
        private const string EmptyList = "-1";

        /// <summary>
        /// Created in both constructors after SetDLLInfo. The list setters use ?., so a value set
        /// while this is null is stored without notifying any filter.
        /// </summary>
        internal Generic.Filter DataFilter;

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), FilterCategory, "ApplyFilter", "ApplyFilter", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool ApplyFilter
        {
            get
            {
                return GetValue(false, "ApplyFilter");
            }
            set
            {
                SetValue(value, "ApplyFilter");
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), FilterCategory, "FilterMode", "FilterMode")]
        public DataPro.FilterModes FilterMode
        {
            get
            {
                // The default mode is ShowOnly, the first FilterModes member.
                return GetValue(DataPro.FilterModes.ShowOnly, "FilterMode");
            }
            set
            {
                SetValue(value, "FilterMode");
            }
        }


        [System.ComponentModel.Browsable(false)]
        public Generic.Filter.FilterType FilterType
        {
            get
            {
                // The cast goes by underlying value: ShowOnly is 0 and DoNotShow is 1, so they
                // become the FilterType members that carry those values.
                return (Generic.Filter.FilterType)FilterMode;
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), FilterCategory, "FilterChannelList", "FilterChannelList")]
        public string FilterChannelList
        {
            get
            {
                return GetValue(EmptyList, "FilterChannelList");
            }
            set
            {
                // The filter receives the new value before it is stored, so during that call the
                // getter still returns the old one.
                this.DataFilter?.PreValueSet("FilterChannelList", value);
                SetValue(value, "FilterChannelList");
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), FilterCategory, "FilterIDs", "FilterIDs")]
        public string FilterIDs
        {
            get
            {
                return GetValue(EmptyList, "FilterIDs");
            }
            set
            {
                this.DataFilter?.PreValueSet("FilterIDs", value);
                SetValue(value, "FilterIDs");
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), FilterCategory, "FilterPorts", "FilterPorts")]
        public string FilterPorts
        {
            get
            {
                return GetValue(EmptyList, "FilterPorts");
            }
            set
            {
                this.DataFilter?.PreValueSet("FilterPorts", value);
                SetValue(value, "FilterPorts");
            }
        }

        private const string RouterCategory = "Router";

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), RouterCategory, "ApplyRouter", "ApplyRouter", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool ApplyRouter
        {
            get
            {
                return GetValue(false, "ApplyRouter");
            }
            set
            {
                SetValue(value, "ApplyRouter");
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(CANFilterSettings), RouterCategory, "RouteDefinitions", "RouteDefinitions", Editor = typeof(CANRouteDefinitionCollectionEditor))]
        public List<CANRouteDefinition> RouteDefinitions
        {
            get
            {
                // The default comes from a lambda that builds a new empty list.
                return GetValue(() => { return new List<CANRouteDefinition>(); }, "RouteDefinitions");
            }
            set
            {
                SetValue(value, "RouteDefinitions");
            }
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            this.moduleType = "DataPro";
            // Name and ModuleRectColor are filled only when empty, so values already in
            // settingsList are kept.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
                settingsList["ModuleRectColor"] = Color.LightCyan;
            this.description = "Filter and Route CAN Messages";
        }

        public CANFilterSettings()
        {
            SetDLLInfo();
            this.DataFilter = new Generic.Filter(this);
        }

        /// <summary>
        /// SetDLLInfo runs before the given module settings' SettingsList is assigned, and the
        /// filter is created last.
        /// </summary>
        public CANFilterSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();
            SettingsList = moduleSettings.SettingsList;
            this.DataFilter = new Generic.Filter(this);
        }

        /// <summary>
        /// Adds one input and then one output interface description, matching the single data sink
        /// and single data source the CAN filter module creates.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }


    }
}
