/*
 * Holds the data recorder module's settings: a device table, one filter ID set per unit type, and
 * a flag for custom filtering. Every property reads and writes a value in the base class's keyed
 * store through GetValue/SetValue, with a default supplied when the key has no value yet.
 * FilterSettings.CreateFiltersDictionary builds the default per-unit map by calling Create for
 * each unit type that DataRecorderDevice reports as having a recorder. Both DataRecorderSettings
 * constructors call SetDLLInfo after the base constructor, so the default name and colour fill
 * only values that are still blank.
 */
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.DataRecorder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Linq;


using SmartFrame.Modules.View.DataRecorder.Properties;

using Evvaro.Design;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// View settings for the data recorder; FiltersPerUnit and IsCustomFilterEnabled are shown in
    /// the HMI property grid, while Devices is hidden from it.
    /// </summary>
    [Serializable]
    public class DataRecorderSettings : ViewSettings
    {
        /// <summary>
        /// Category names for the HMIProperty attributes: the fixed filter IDs and
        /// IsCustomFilterEnabled use FilterSettingsCategory, and the three CustomFilter* properties
        /// of FilterSettings use CustomFilterSettingsCategory.
        /// </summary>
        public const string FilterSettingsCategory = "FilterSettings";
        public const string CustomFilterSettingsCategory = "CustomFilterSettings";
      
      
        /// <summary>
        /// The stored key is "DeviceItems", not the property name, so any code that reads
        /// settingsList directly must use that string. An empty dictionary is the default.
        /// </summary>
        [Browsable(false)]
        public ObservableDictionary<int, DataRecorderDevice> Devices
        {
            get { return GetValue(() => new ObservableDictionary<int, DataRecorderDevice>(), "DeviceItems"); }
            set { SetValue(value, "DeviceItems"); }
        }

        
        /// <summary>
        /// The default comes from CreateFiltersDictionary, which has one entry per unit type with a
        /// data recorder. The editor is a no-add dictionary editor with read-only keys, so users
        /// can change only the FilterSettings values.
        /// </summary>
        [GenericDictionaryEditor(ValueConverterType = typeof(ExpandableObjectConverter), Title = "Filter Settings", KeyDisplayName = nameof(Type), ValueDisplayName = "Filter Settings", KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider))]
        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(FiltersPerUnit), nameof(FiltersPerUnit), Editor=typeof(GenericDictionaryEditorNoAdd<UnitType, FilterSettings>))]
        public Dictionary<UnitType, FilterSettings> FiltersPerUnit
        {
            get { return GetValue(() => FilterSettings.CreateFiltersDictionary(), "FiltersPerUnit"); }
            set { SetValue(value, "FiltersPerUnit"); }
        }
        
        /// <summary>
        /// Defaults to true when nothing has been stored under "IsCustomFilterEnabled".
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(IsCustomFilterEnabled), nameof(IsCustomFilterEnabled))]
        public bool IsCustomFilterEnabled
        {
            get { return GetValue(true, "IsCustomFilterEnabled"); }
            set { SetValue(value, "IsCustomFilterEnabled"); }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public DataRecorderSettings()
        {
            SetDLLInfo();
        }

        /// <summary>
        /// The base constructor runs first and takes values from the given module settings, so the
        /// blank checks in SetDLLInfo leave a copied name or colour alone.
        /// </summary>
        public DataRecorderSettings(ModuleSettings settings) : base(settings)
        {
            SetDLLInfo();
        }

        /// <summary>
        /// Adds an Input and an Output to the interface list built by the base class. The base
        /// call must come first, because the cast expects the list to already exist under
        /// "InterfaceInfoList".
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            base.SetInterfaceInfoList();
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }

        /// <summary>
        /// Runs the base setup first, then fills in a default name and colour only where they are
        /// blank, and finally applies SetAttributeCustom to the two filter properties.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            
            // A null, empty or whitespace-only name is replaced with the literal
            // "${DataRecorder}".
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${DataRecorder}";
            }
            // Unboxing requires the stored value to be a Color, so a null entry here throws. Only
            // Color.Empty is replaced with Pink.
            if((System.Drawing.Color)settingsList["ModuleRectColor"] == System.Drawing.Color.Empty)
            {
                settingsList["ModuleRectColor"] = System.Drawing.Color.Pink;
            }

            SetAttributeCustom(nameof(FiltersPerUnit));
            SetAttributeCustom(nameof(IsCustomFilterEnabled));


        }
    }

    /// <summary>
    /// Filter ID values for a single unit type, each stored under its own property name and shown
    /// in hex through UInt32HexTypeConverter. Defaults are the literals in each getter, for example
    /// StatEventStartID 0x780, ControlStartID 0x500 and ObjectStartID 0x510.
    /// </summary>
    [Serializable]
    public class FilterSettings : BaseSettingsSerializable
    {
        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(StatEventStartID), nameof(StatEventStartID), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 StatEventStartID
        {
            get { return GetValue((UInt32)0x780, "StatEventStartID"); }
            set { SetValue(value, "StatEventStartID"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(StatEventIDContinue), nameof(StatEventIDContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 StatEventIDContinue
        {
            get { return GetValue((UInt32)0x1, "StatEventIDContinue"); }
            set { SetValue(value, "StatEventIDContinue"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(EventTriggerStartID), nameof(EventTriggerStartID), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 EventTriggerStartID
        {
            get { return GetValue((UInt32)0x783, "EventTriggerStartID"); }
            set { SetValue(value, "EventTriggerStartID"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(PerVehicleStartID), nameof(PerVehicleStartID), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 PerVehicleStartID
        {
            get { return GetValue((UInt32)0x784, "PerVehicleStartID"); }
            set { SetValue(value, "PerVehicleStartID"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(PerVehicleIDContinue), nameof(PerVehicleIDContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 PerVehicleIDContinue
        {
            get { return GetValue((UInt32)0x1, "PerVehicleIDContinue"); }
            set { SetValue(value, "PerVehicleIDContinue"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(StatEventFilterContinue), nameof(StatEventFilterContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 StatEventFilterContinue
        {
            get { return GetValue((UInt32)0x8, "StatEventFilterContinue"); }
            set { SetValue(value, "StatEventFilterContinue"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(ControlStartID), nameof(ControlStartID), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 ControlStartID
        {
            get { return GetValue((UInt32)0x500, "ControlStartID"); }
            set { SetValue(value, "ControlStartID"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(ControlIDContinue), nameof(ControlIDContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 ControlIDContinue
        {
            get { return GetValue((UInt32)0x1, "ControlIDContinue"); }
            set { SetValue(value, "ControlIDContinue"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(ControlFilterContinue), nameof(ControlFilterContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 ControlFilterContinue
        {
            get { return GetValue((UInt32)0x80, "ControlFilterContinue"); }
            set { SetValue(value, "ControlFilterContinue"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(ObjectStartID), nameof(ObjectStartID), TypeConverter = typeof(UInt32HexTypeConverter))]
         
        public UInt32 ObjectStartID
        {
            get { return GetValue((UInt32)0x510, "ObjectStartID"); }
            set { SetValue(value, "ObjectStartID"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(ObjectIDContinue), nameof(ObjectIDContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 ObjectIDContinue
        {
            get { return GetValue((UInt32)0x3F, "ObjectIDContinue"); }
            set { SetValue(value, "ObjectIDContinue"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.FilterSettingsCategory, nameof(ObjectFilterContinue), nameof(ObjectFilterContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 ObjectFilterContinue
        {
            get { return GetValue((UInt32)0x80, "ObjectFilterContinue"); }
            set { SetValue(value, "ObjectFilterContinue"); }
        }

        /// <summary>
        /// The three CustomFilter* values default to 0 and appear under
        /// CustomFilterSettingsCategory rather than FilterSettingsCategory.
        /// </summary>
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.CustomFilterSettingsCategory, nameof(CustomFilterIDStart), nameof(CustomFilterIDStart), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 CustomFilterIDStart
        {
            get { return GetValue((UInt32)0x0, "CustomFilterIDStart"); }
            set { SetValue(value, "CustomFilterIDStart"); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.CustomFilterSettingsCategory, nameof(CustomFilterIDContinue), nameof(CustomFilterIDContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 CustomFilterIDContinue
        {
            get { return GetValue((UInt32)0x0, "CustomFilterIDContinue"); }
            set { SetValue(value, "CustomFilterIDContinue"); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(DataRecorderSettings), DataRecorderSettings.CustomFilterSettingsCategory, nameof(CustomFilterContinue), nameof(CustomFilterContinue), TypeConverter = typeof(UInt32HexTypeConverter))]
        public UInt32 CustomFilterContinue
        {
            get { return GetValue((UInt32)0x0, "CustomFilterContinue"); }
            set { SetValue(value, "CustomFilterContinue"); }
        }

        public FilterSettings() { }

        /// <summary>
        /// Deserialization constructor; it forwards the serialized data to the base class.
        /// </summary>
        public FilterSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Returns null for a unit type that GetUnitTypesWithDataRecorder does not list. Otherwise
        /// it returns a new instance with the getter defaults, plus overrides for CrossDomain.
        /// </summary>
        public static FilterSettings Create(SmartFrame.UnitType type)
        {
            var types = DataRecorderDevice.GetUnitTypesWithDataRecorder();
            if(!types.Contains(type))
            {
                return null;
            }
            FilterSettings settings = new FilterSettings();
           
            // Example: for CrossDomain, ObjectStartID becomes 0x502 instead of 0x510 and
            // ObjectIDContinue becomes 0x7D instead of 0x3F. ObjectFilterContinue is set to 0x80,
            // the same as its default.
            if(type == UnitType.CrossDomain)
            {
                settings.ObjectStartID = 0x502;
                settings.ObjectIDContinue = 0x7D;
                settings.ObjectFilterContinue = 0x80;
            }
            return settings;
        }

        /// <summary>
        /// Builds a new map keyed by every unit type that has a data recorder, with each value
        /// produced by Create.
        /// </summary>
        public static Dictionary<UnitType, FilterSettings> CreateFiltersDictionary()
        {
            Dictionary<UnitType, FilterSettings> settings = new Dictionary<UnitType, FilterSettings>();

            foreach(var type in DataRecorderDevice.GetUnitTypesWithDataRecorder())
            {
                // Dictionary.Add throws ArgumentException if the type list contains the same unit
                // type twice.
                settings.Add(type, Create(type));
            }
            return settings;
        }
        

        /// <summary>
        /// Adds nothing beyond what the base class writes.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
