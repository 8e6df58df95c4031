// SmartFrame.App.Settings.Module.View.TMConfigurator.Settings.cs
using SmartFrame.Basic;
using SmartFrame.Modules.View.TargetDraw;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary; // binary serialisation for settings export/import
using System.Windows.Forms;
using System.Diagnostics;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrameConfigurator.Properties;
using SmartFrame.Modules.View.TMConfigurator.Controls;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic.CANSpec;




namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Holds the persisted options of the traffic configurator view on top of the target-drawing
    /// settings, plus two dictionaries of per-device settings: generated radar sensor entries keyed
    /// 0, 1, 2… and TMIB entries keyed from 48 upward. Both dictionaries are built from older
    /// per-sensor list entries in the settings list, and generateTMIBSettings must run after
    /// generateSensorSettings because it writes migrated relay mappings into the sensor entries.
    /// Imports run as OnImportEntry, OnImportMerge, then OnImportCompleted: entry snapshots two
    /// visibility flags, merge lets the user pick devices in a dialog and relinks sensors to TMIBs
    /// by bus number, and completion rebuilds old-format data and restores the flags. Binary save
    /// and load, device removal with before and after events, and a key-to-letter label helper
    /// complete the class.
    /// </summary>
    [Serializable]
    public class TMConfiguratorSettings : TargetDrawSettings
    {
        // CategoryNames are abused to create a reference list of Json SettingsGroupNames
        protected const string ComHubCategory = "ComHub";
        protected const string TMCReadWriteSettingsCategory = "TMCReadWriteSettings";
        protected const string TMCSettingsCategory = "TMCSettings";
        protected const string TMCAutoTimeSyncSettingsCategory = "TMCAutoTimeSyncSettings";

        #region Add Remove events

        /// <summary>
        /// RemoveSensor raises PreSensorRemoved while the entry is still in SensorSettings, so
        /// handlers can still read it, and raises SensorRemoved right after it is deleted.
        /// </summary>
        public event EventHandler<ObjectRemovedEventArgs<int>> PreSensorRemoved;
        public event EventHandler<ObjectRemovedEventArgs<int>> SensorRemoved;

        /// <summary>
        /// RemoveTMIB raises these in the same before and after order around deleting the entry
        /// from TMIBSensorSettings.
        /// </summary>
        public event EventHandler<ObjectRemovedEventArgs<int>> PreTMIBRemoved;
        public event EventHandler<ObjectRemovedEventArgs<int>> TMIBRemoved;

        #endregion Add Remove events

        /// <summary>
        /// Snapshots taken by OnImportEntry, so an import cannot change these two visibility flags;
        /// null means no snapshot is pending, and OnImportCompleted restores any set value and
        /// clears it again.
        /// </summary>
        private bool? _orgConfigBarVisible = null;
        private bool? _orgTMIBTabVisible = null;
        /// <summary>
        /// True on empty dictionaries; false as soon as any sensor's unit type fails
        /// Unit.IsFamilyUMRR_0C_11 or any TMIB entry has unit type UMRR_01_Type_56.
        /// </summary>
        public bool IsSupported
        {
            get
            {
                foreach(var item in SensorSettings.Values)
                {
                    if (!Unit.IsFamilyUMRR_0C_11(item.UnitType))
                    {
                        return false;
                    }
                }
                foreach(
                 var item in TMIBSensorSettings.Values)
                {
                    if (item.UnitType == UnitType.UMRR_01_Type_56)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        #region Misc Settings

        [HMIProperty(HMIPropertyAttribute.eObjType.CATEGORIZED_MULTINODE, typeof(TMConfiguratorSettings), "Misc", "EasyMode")]
        public virtual bool EasyMode
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.CATEGORIZED_MULTINODE, typeof(TMConfiguratorSettings), "Misc", "AllowRoll", NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] { global::SmartFrame.App.Settings.Module.App.SFUserLevel.DisplayUser })]
        public virtual bool AllowRoll
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.CATEGORIZED_MULTINODE, typeof(TMConfiguratorSettings), "Misc", "ShowTMIBTab")]
        public virtual bool ShowTMIBTab
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }


        #endregion Misc Settings


        #region ComHub Settings

        [HMIProperty(HMIPropertyAttribute.eObjType.REFERENCE, typeof(TMConfiguratorSettings), ComHubCategory, "AutoMapping")]
        public virtual bool AutoMapping
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Defaults to true; the attribute lists DisplayUser as a level that may not change it.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), ComHubCategory, "SaveValuesAfterSending", NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] { global::SmartFrame.App.Settings.Module.App.SFUserLevel.DisplayUser })]
        public bool SaveValuesAfterSending
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        #endregion ComHub Settings


        #region CoProcessorSettings

        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "CoProcessorSettings", "IsCoProcessorEnabled")]
        public bool IsCoProcessorEnabled
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        #endregion CoProcessorSettings

        #region Misc Settings

        /// <summary>
        /// Defaults to Gen1 when no value has been stored.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "Misc", "SupportedTrackingGeneration", NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] { global::SmartFrame.App.Settings.Module.App.SFUserLevel.DisplayUser })]
        public virtual SupportedTrackingGenerations SupportedTrackingGeneration
        {
            get { return GetValue<SupportedTrackingGenerations>(SupportedTrackingGenerations.Gen1); }
            set { SetValue(value); }
        }

        public enum SupportedTrackingGenerations
        {
            Gen1,
            Gen2,
            Gen15HO,
            V4orAbove,
        }

        #endregion Misc Settings

        #region TMC Settings
        #region Read/Write Settings

        /// <summary>
        /// Defaults to Ask, the first member of ReplaySettingsControlTypes.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCReadWriteSettingsCategory, "LoadReplaySettings")]
        public ReplaySettingsControlTypes LoadReplaySettings
        {
            get { return GetValue<ReplaySettingsControlTypes>(ReplaySettingsControlTypes.Ask); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCReadWriteSettingsCategory, "AutoSaveSettings", NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] { global::SmartFrame.App.Settings.Module.App.SFUserLevel.DisplayUser })]
        public bool AutoSaveSettings
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Defaults to 1500; the code here states no unit, so check the consumer before changing
        /// the default.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCReadWriteSettingsCategory, "SendQueryRetryInterval", NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] { global::SmartFrame.App.Settings.Module.App.SFUserLevel.DisplayUser })]
        public int SendQueryRetryInterval
        {
            get { return GetValue<int>(1500); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Defaults to 3 and is hidden from DisplayUser like the other read/write options.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.CATEGORIZED_MULTINODE, typeof(TMConfiguratorSettings), TMCReadWriteSettingsCategory, "DigitsToCheck", NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] { global::SmartFrame.App.Settings.Module.App.SFUserLevel.DisplayUser })]
        public int DigitsToCheck
        {
            get { return GetValue<int>(3); }
            set { SetValue(value); }
        }

        #endregion Read/Write Settings


        #region TMC Settings

        /// <summary>
        /// Defaults to Meter; the enum's Default member (3) is a separate choice and is not chosen
        /// here.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCSettingsCategory, "UnitOfLength")]
        public virtual UnitsOfLength UnitOfLength
        {
            get { return GetValue<UnitsOfLength>(UnitsOfLength.Meter); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCSettingsCategory, "ChangeSensorView", TypeConverter = typeof(LocalizedBooleanChangeSensorViewConverter))]
        public virtual bool ChangeSensorView
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCSettingsCategory, "EnableMultipleSensorSettings", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public virtual bool EnableMultipleSensorSettings
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.CATEGORIZED_MULTINODE, typeof(TMConfiguratorSettings), TMCSettingsCategory, "EnablePolygon0AutoProfiles", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public virtual bool EnablePolygon0AutoProfiles
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.CATEGORIZED_MULTINODE, typeof(TMConfiguratorSettings), TMCSettingsCategory, "TOCMode", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool TOCMode
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }


        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCSettingsCategory, "LaneColor")]
        public virtual Color LaneColor
        {
            get { return GetValue<Color>(Color.White); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCSettingsCategory, "BikeLaneColor")]
        public virtual Color BikeLaneColor
        {
            get { return GetValue<Color>(Color.White); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Hidden from the property grid; defaults to Alignment.
        /// </summary>
        [Browsable(false)]
        public virtual TMCModes TMCMode
        {
            get { return GetValue<TMCModes>(TMCModes.Alignment); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Overridden with a getter only, so this view always rotates drawn objects by their
        /// velocity vector whatever the base class would return.
        /// </summary>
        [Browsable(false)]
        public override bool RotateObjectByVelocityVector
        {
            get
            {
                return true;
            }
        }



        #region Defaults

        private Color GetTrackedObjectsColor(int index)
        {
            return GetColorFromList(index, DefaultTrackedObjectsColors);
        }
        private Color GetDetectetTargetsColor(int index)
        {
            return GetColorFromList(index, DefaultDetectedTargetsColors);
        }
        /// <summary>
        /// Picks a colour by wrapping the index around the list: with four colours, index 5 gives 5
        /// % 4 = 1, the second colour. Negative indexes are clamped to 0, and a null or empty list
        /// gives Red.
        /// </summary>
        private Color GetColorFromList(int index, List<Color> colors)
        {
            if (colors == null || colors.Count == 0)
            {
                return Color.Red;
            }

            if (index < 0)
            {
                index = 0;
            }
            index = index % colors.Count;

            return colors[index];
        }

        /// <summary>
        /// Both accessors pass the storage key "DefaultTargetColors" rather than the property name,
        /// so getter and setter share that entry; the default is built by a factory with four
        /// colours starting at Red.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "Object Drawing", "DefaultTrackedObjectsColors", CategorySettingsType = typeof(TargetDrawSettings))]
        public List<Color> DefaultTrackedObjectsColors
        {
            get { return GetValue<List<Color>>(() => new List<Color>() { Color.Red, Color.YellowGreen, Color.Yellow, Color.Cyan }, "DefaultTargetColors"); }
            set { SetValue(value, "DefaultTargetColors"); }
        }


        /// <summary>
        /// Unlike the tracked-objects list this uses no explicit key; its four default colours are
        /// lighter matches of the tracked ones.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "Object Drawing", "DefaultDetectedTargetsColors", CategorySettingsType = typeof(TargetDrawSettings))]
        public List<Color> DefaultDetectedTargetsColors
        {
            get { return GetValue<List<Color>>(() => new List<Color>() { Color.Salmon, Color.LawnGreen, Color.LightYellow, Color.LightCyan }); }
            set { SetValue(value); }
        }

        #endregion Defaults

        /// <summary>
        /// Per-sensor settings keyed by sensor key; the constructor fills it from old per-sensor
        /// lists when it is empty, and addNewSensor, RemoveSensor and imports edit it.
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, SpecificSensorSettings> SensorSettings
        {
            get { return GetValue<Dictionary<int, SpecificSensorSettings>>(() => new Dictionary<int, SpecificSensorSettings>()); }
            set { SetValue(value); }
        }

        /// <summary>
        /// TMIB settings keyed from 48 upward by generateTMIBSettings; each entry has isTMIBSensor
        /// set and is kept apart from SensorSettings.
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, SpecificSensorSettings> TMIBSensorSettings
        {
            get { return GetValue<Dictionary<int, SpecificSensorSettings>>(() => new Dictionary<int, SpecificSensorSettings>()); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowMeasLines
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowCountingZones
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowStopbars
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowLoops
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// OnImportEntry snapshots this flag and OnImportCompleted writes it back, so importing a
        /// settings file does not change whether the bar is shown.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "Misc", "ShowConfiguratorBar", NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] { global::SmartFrame.App.Settings.Module.App.SFUserLevel.DisplayUser })]
        public virtual bool ShowConfiguratorBar
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowStatisticRects
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowStatisticRectLines
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowRelays
        {
          get { return GetValue<bool>(true); }
          set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowCameras
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowTriggerPointRanges
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }

        }

        [Browsable(false)]
        public bool ShowScaleDrawing
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }

        }

        [Browsable(false)]
        public virtual bool ShowTMIBDrawing
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.CATEGORIZED_MULTINODE, typeof(TMConfiguratorSettings), "Misc", "ShowViewSelector")]
        public virtual bool ShowViewSelector
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Defaults to sek20; each PersistenceDurations member's numeric value equals its seconds.
        /// </summary>
        [Browsable(false)]
        public PersistenceDurations PersistenceDurationMenuPreset
        {
            get { return GetValue<PersistenceDurations>(PersistenceDurations.sek20); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The getter reads TailSettings.Duration and ignores the value stored by SetValue, so the
        /// setter writes both places to keep them equal.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.REFERENCE, typeof(TMConfiguratorSettings), "Object Drawing", "DefaultPersistenceDuration")]
        public float DefaultPersistenceDuration
        {
            get { return TailSettings.Duration; }
            set { SetValue(value); TailSettings.Duration = value; }
        }

        /// <summary>
        /// RefreshProperties.All makes the property grid reread every property after an edit here,
        /// which keeps DefaultPersistenceDuration's display in step with the tail duration.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "Object Drawing", "TailSettings", TypeConverter = typeof(TailDrawingSettingsConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public TailDrawingSettings TailSettings
        {
            get { return GetValue<TailDrawingSettings>(()=> new TailDrawingSettings()); }
            set { SetValue(value); }
        }

        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "Object Drawing", "UsePersistenceDurationPreset", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public virtual bool UsePersistenceDurationPreset
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        #region AutoTimeSync
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCAutoTimeSyncSettingsCategory, "EnableAutoTimeSync", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public virtual bool EnableAutoTimeSync
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Always reports UTC and discards any assigned value, so stored data cannot select another
        /// format.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCAutoTimeSyncSettingsCategory, "AutoTimeSyncFormat")]
        public virtual HW.AutoTimeSyncFormats AutoTimeSyncFormat
        {
            get { return HW.AutoTimeSyncFormats.UTC; }
            set { }
        }

        /// <summary>
        /// Seconds the sensor clock may differ from the PC clock before a sync is sent.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), TMCAutoTimeSyncSettingsCategory, "MinTimeDiffForSendingSync")]
        public virtual int MinTimeDiffForSendingSync
        {
            get { return GetValue<int>(5); }
            set { SetValue(value); }
        }
        #endregion

        #region Automissing 
        /// <summary>
        /// Both accessors pass the key "EnableAutoMissedFramesAquisition", which is spelled unlike
        /// the property name; both strings must stay identical so the getter reads what the setter
        /// wrote.
        /// </summary>
        [HMIProperty(HMIPropertyAttribute.eObjType.NORMAL, typeof(TMConfiguratorSettings), "AutoMissedFramesAcquisition", "EnableAutoMissedFramesAcquisition", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public virtual bool EnableAutoMissedFramesAcquisition
        {
            get { return GetValue<bool>(false, "EnableAutoMissedFramesAquisition"); }
            set { SetValue(value, "EnableAutoMissedFramesAquisition"); }
        }

        #endregion Automissing
        #endregion TMC Settings
        #endregion Settings

        #region Constructors

        /// <summary>
        /// Builds an empty instance with the view's start position (5, 50) and size 400 × 400;
        /// OnImportMergeExecute uses this form for a throwaway parsing instance.
        /// </summary>
        public TMConfiguratorSettings()
            :
            base()
        {
            SetDLLInfo();
            Location = new Point(5, 50);
            Size = new Size(400, 400);
        }

        /// <summary>
        /// Takes over the settings list of an existing ModuleSettings, fills both device
        /// dictionaries from old-format lists when they are empty, registers every sensor with the
        /// connection mapping, and only then subscribes to property-change events.
        /// </summary>
        public TMConfiguratorSettings(ModuleSettings moduleSettings)
            :
            base(moduleSettings, false)
        {
            SetDLLInfo();
            SettingsList = moduleSettings.SettingsList;

            // When a list has no "ShowTMIBTab" entry but does have "ShwoTMIBTab", the value under
            // "ShwoTMIBTab" is carried over to the current property.
            if (!settingsList.ContainsKey("ShowTMIBTab") && settingsList.ContainsKey("ShwoTMIBTab"))
            {
                ShowTMIBTab = GetValue<bool>(false, "ShwoTMIBTab");
            }


            #region Sensor Settings
            // generateSensorSettings removes each old per-sensor key it reads from the settings
            // list, so this conversion runs once per stored data set.
            if (SensorSettings.Count == 0)
            {
                SensorSettings = generateSensorSettings(moduleSettings.SettingsList);
            }

            // Runs after the sensor step because generateTMIBSettings copies relay mappings into
            // the entries SensorSettings already holds.
            if (TMIBSensorSettings.Count == 0)
            {
                TMIBSensorSettings = generateTMIBSettings(moduleSettings.SettingsList);
            }

            // Each sensor's bus number and sensor ID are passed to
            // ConnectionManager.addSensorToMapping; TMIB entries are not registered here.
            foreach (var item in SensorSettings.Values)
            {
                ConnectionManager.Instance.addSensorToMapping(item.BusNr, item.SensorID);
            }


            #endregion Sensor Settings

            // Subscribed last, so the assignments made during construction do not reach the
            // property-change handlers.
            SubscribePropertyChangedEvents();
        }

        #endregion Constructors

        #region Initialization

        protected override void SetInterfaceInfoList()
        {
            base.SetInterfaceInfoList();

        }

        /// <summary>
        /// After the base info is set, a blank name, or one equal to the TargetDraw module's
        /// resource name, is replaced by the "${ModuleName}" placeholder; the description is fixed
        /// and the per-sensor control settings are marked as shared.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            if (string.IsNullOrWhiteSpace(Name) || SmartFrame.Modules.View.TargetDraw.Properties.Resources.ModuleName.Equals(Name))

            {
                Name = "${ModuleName}";
            }

            Description = "Traffic UI";

            // Apply shared setting definitions
            // Note: The actual definitions are done in the config file (.json)
            sharedSettings.Add("LaneControlSettings");
            sharedSettings.Add("AlignmentControlSettings");
            sharedSettings.Add("MeasLineControlSettings");
            sharedSettings.Add("StatisticsSetupControlSettings");
            sharedSettings.Add("SensorNetworkControlSettings");
            sharedSettings.Add("RelayControlSettings");
            sharedSettings.Add("TriggerSettings");
            SetAttributeCustom("SensorBeamImageSettings");
            // Note: Unfortunately SetShared is not used here, because it replaces this class instance with a new one!!
            //       This may occur during connect, so the shared settings definitions were moved to the config file
        }

        #endregion Initialization


        #region OnImportEntry

        /// <summary>
        /// Called before a settings list is swapped in; records the two visibility flags so
        /// OnImportCompleted can put them back.
        /// </summary>
        public override void OnImportEntry()
        {
            base.OnImportEntry();

            _orgConfigBarVisible = ShowConfiguratorBar;
            _orgTMIBTabVisible = ShowTMIBTab;
        }

        #endregion OnImportEntry

        #region OnImportMerge

        /// <summary>
        /// Rejects any imported list that contains a "TISFSettings" entry by throwing
        /// InvalidOperationException with a localized message; every other list goes to the
        /// interactive merge.
        /// </summary>
        public override Dictionary<string, object> OnImportMerge(Dictionary<string, object> importedList)
        {
            if (importedList.ContainsKey("TISFSettings"))
            {
                throw new InvalidOperationException(Resources.str_CannotImportEMSettings);
            }
            else
            {
                return OnImportMergeExecute(importedList);
            }
        }

        /// <summary>
        /// Parses the imported list in a throwaway instance, lets the user pick devices in
        /// LoadDevicesForm, copies the chosen ones into this instance and rebuilds sensor–TMIB
        /// links. Returns this instance's SettingsList on success, and null for a null input, a
        /// cancelled dialog, no merge choice, or any exception.
        /// </summary>
        protected Dictionary<string, object> OnImportMergeExecute(Dictionary<string, object> importedList)
        {
            if (importedList == null) return null;

            try
            {
                // The parameterless constructor neither converts old data nor registers sensors or
                // subscribes to events, so parsing the import here leaves the connection mapping
                // and event handlers untouched.
                TMConfiguratorSettings dummySettings = new TMConfiguratorSettings();
                dummySettings.SettingsList = importedList;

                // Assigning importedList as the throwaway instance's list and then generating from
                // it removes the old per-sensor keys and the "TMIBSettings" key from the caller's
                // dictionary.
                if (dummySettings.SensorSettings.Count == 0)
                {
                    dummySettings.SensorSettings = generateSensorSettings(importedList);
                }

                if (dummySettings.TMIBSensorSettings.Count == 0)
                {
                    dummySettings.TMIBSensorSettings = dummySettings.generateTMIBSettings(importedList);
                }

                // Sensors are added before TMIBs, each group ordered by Key, which sets the row
                // order in the dialog.
                LoadDevicesForm loadDevForm = new LoadDevicesForm();

                foreach (var spSensor in dummySettings.SensorSettings.Values.OrderBy(a => a.Key))
                {
                    loadDevForm.Devices.Add(spSensor);
                }

                foreach (var spSensor in dummySettings.TMIBSensorSettings.Values.OrderBy(a => a.Key))
                {
                    loadDevForm.Devices.Add(spSensor);
                }

                loadDevForm.TopMost = true;
                // A dialog result other than OK, or OK without the merge option chosen, leaves
                // this instance unchanged and returns null.
                if (loadDevForm.ShowDialog() != DialogResult.OK || !loadDevForm.IsMergeSelected) return null;

                // check wanted settings by user
                foreach (var spSensor in loadDevForm.CheckedDevices)
                {
                    // Checked devices go to the dictionary that matches their isTMIBSensor flag
                    // and replace any existing entry with the same Key, so an imported sensor 0
                    // overwrites the current sensor 0.
                    if (spSensor.isTMIBSensor)
                    {
                        TMIBSensorSettings[spSensor.Key] = spSensor;
                    }
                    else
                    {
                        SensorSettings[spSensor.Key] = spSensor;
                    }
                }

                // Writing the snapshot field rather than ShowTMIBTab means OnImportCompleted
                // switches the TMIB tab on once the import finishes.
                if (TMIBSensorSettings.Count > 0)
                {
                    _orgTMIBTabVisible = true;
                }

                // Turns the multi-sensor option on when more than one sensor is present after the
                // merge and never turns it off.
                if (SensorSettings.Count > 1 || EnableMultipleSensorSettings)
                {
                    EnableMultipleSensorSettings = true;
                }

                // Every TMIB's links are cleared before the sensor loop, so each TMIB ends up
                // listing only the sensors on its bus after the merge.
                foreach (var tmib in TMIBSensorSettings.Values)
                {
                    tmib.ConnectedSensors.Clear();
                }

                foreach (var sensor in SensorSettings.Values)
                {
                    int sensorID = sensor.SensorID;
                    int sensorBus = sensor.BusNr;

                    // A sensor links to the first TMIB with the same BusNr: sensor key 0 on bus 1
                    // and TMIB key 48 on bus 1 give sensor 0 the list [48] and add 0 to TMIB 48's
                    // list; a sensor with no TMIB on its bus ends with an empty list.
                    var tmib = TMIBSensorSettings.Values.FirstOrDefault((a) => { return a.BusNr == sensorBus; });

                    if (tmib != null)
                    {
                        sensor.ConnectedSensors.Clear();
                        sensor.ConnectedSensors.Add(tmib.Key);

                        tmib.ConnectedSensors.Add(sensor.Key);
                    }
                    else
                    {
                        sensor.ConnectedSensors.Clear();
                    }
                }

                // Returns this instance's own list, which now holds the merged devices, rather
                // than the imported dictionary.
                return SettingsList;
            }
            catch { }

            // Reached only after an exception, which the empty catch above swallows.
            return null;
        }

        #endregion OnImportMerge

        #region OnImportCompleted

        /// <summary>
        /// Converts old-format lists that the import may have brought in, restores the flags
        /// snapshotted by OnImportEntry, updates every sensor entry, and calls the base completion
        /// last.
        /// </summary>
        public override void OnImportCompleted()
        {
            // Runs first, so the Update calls below act on the rebuilt sensor entries.
            copyOldSettingsToNewSettings();

            // Reset ShowConfiguratorBar setting
            if (_orgConfigBarVisible != null)
            {
                ShowConfiguratorBar = (bool)_orgConfigBarVisible;
                _orgConfigBarVisible = null;
            }
            if (_orgTMIBTabVisible != null)
            {
                ShowTMIBTab = (bool)_orgTMIBTabVisible;
                _orgTMIBTabVisible = null;
            }

            // Only sensor entries are updated; TMIB entries get no Update call here.
            foreach (var s in SensorSettings.Values)
            {
                s.Update();
            }
            base.OnImportCompleted();
        }

        #endregion OnImportCompleted


        #region Save/Load to/from binary

        /// <summary>
        /// Writes the whole settings dictionary with BinaryFormatter into a file that is created or
        /// overwritten and opened without sharing; any exception goes to ErrorManager at Error
        /// level and is not rethrown.
        /// </summary>
        public void SaveToBinary(string path)
        {
            try
            {
                Stream stream = new FileStream(path,
                FileMode.Create, FileAccess.Write, FileShare.None);

                BinaryFormatter formatter = new BinaryFormatter();

                // Only SettingsList is serialized, so the device dictionaries are saved only to
                // the extent they are stored as entries in that list.
                formatter.Serialize(stream, this.SettingsList);
                stream.Close();
            }
            catch (Exception exception)
            {
                ErrorManager.Instance.HandleException(exception, SwitchLevel.Error, false);
            }
        }

        /// <summary>
        /// Reads a dictionary from the file and, when tmcSettings is not null, wraps the swap in
        /// that instance's import entry and completion hooks; then refreshes the menus and sets
        /// reloadCANspec. Any exception is passed to ErrorManager, and reloadCANspec then stays as
        /// passed in.
        /// </summary>
        public void LoadFromBinary(string path, ref TMConfiguratorSettings tmcSettings, ref bool reloadCANspec)
        {
            try
            {
                ModuleSettings originalSettings = tmcSettings;

                // Passing this lets PropertyEditor.LoadDictionaryFromFile read the file in the
                // context of this settings instance.
                var importedList = SmartFrame.App.Forms.PropertyEditor.LoadDictionaryFromFile(path, this);

                if (originalSettings != null)
                {
                    // The entry hook runs before this instance's settings are disposed, so the
                    // visibility flags are read before the list is replaced.
                    originalSettings.OnImportEntry();
                    disposeSettings();

                    SettingsList = importedList;

                    originalSettings.OnImportCompleted();
                }

                SmartFrame.App.Manager.ModuleManager.Instance.UpdateMenus();

                // Set only after a load that raised no exception, so the caller reloads CAN
                // specifications only when a new list is in place.
                reloadCANspec = true;
            }
            catch (Exception exception)
            {
                ErrorManager.Instance.HandleException(exception, SwitchLevel.Error, false);
            }
        }

        #endregion Save/Load to/from binary

        #region Helpers

        /// <summary>
        /// Returns the per-sensor items of a stored ConfigureListSettings as a list of objects, for
        /// the nine element types tested below. Returns null when the key is missing or the stored
        /// value is of any other type, and callers then skip that key.
        /// </summary>
        private List<object> getGeneratedSensorSettingsList(string key, Dictionary<string, object> settings)
        {
            if (!settings.ContainsKey(key)) return null;

            object item = settings[key];

            if (item is ConfigureListSettings<AlignmentSettingsPerSensor>)
            {
                return ((ConfigureListSettings<AlignmentSettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<LaneSettingsPerSensor>)
            {
                return ((ConfigureListSettings<LaneSettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<MeasLineSettingsPerSensor>)
            {
                return ((ConfigureListSettings<MeasLineSettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<PolygonSettingsPerSensor>)
            {
                return ((ConfigureListSettings<PolygonSettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<StatisticsDisplaySettingsPerSensor>)
            {
                return ((ConfigureListSettings<StatisticsDisplaySettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<StatisticsSetupSettingsPerSensor>)
            {
                return ((ConfigureListSettings<StatisticsSetupSettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<SensorNetworkSettingsPerSensor>)
            {
                return ((ConfigureListSettings<SensorNetworkSettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<RelaySettingsPerSensor>)
            {
                return ((ConfigureListSettings<RelaySettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else if (item is ConfigureListSettings<TriggerSettingsPerSensor>)
            {
                return ((ConfigureListSettings<TriggerSettingsPerSensor>)item).SpecificSettingsList.Cast<object>().ToList();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Converts old-format lists, one per setting kind with one item per sensor, into one
        /// SpecificSensorSettings per sensor keyed 0..n−1. The key list puts
        /// "SensorNetworkControlSettings" first, so its item count sets n before any other list is
        /// applied.
        /// </summary>
        protected Dictionary<int, SpecificSensorSettings> generateSensorSettings(Dictionary<string, object> settings)
        {
            var sensorSettings = new Dictionary<int, SpecificSensorSettings>();
            var sensors = 0;

            foreach (string s in SpecificSensorSettingsKeyList)
            {
                var list = getGeneratedSensorSettingsList(s, settings);

                if (list != null)
                {
                    // Each recognised key is removed from the passed dictionary, even when no
                    // sensors exist to take its items, so the conversion cannot run twice on the
                    // same data.
                    settings.Remove(s);

                    // Create the full list at once and not append each sensor!
                    if (0 < list.Count && list[0] is SensorNetworkSettingsPerSensor)
                    {
                        // With no sensor-network list, sensors stays 0, no entries are created,
                        // and every other list is dropped.
                        sensors = list.Count;

                        for (int i = 0; i < sensors; i++)
                        {
                            sensorSettings.Add(i, new SpecificSensorSettings(i));

                            sensorSettings[i].SensorID = i;
                            sensorSettings[i].SensorNr = i; // Do not rely on position in the SpecificSensorSettingsKeyList - which can change in between SW versions!
                        }
                    }

                    // Need the right sensor id to work properly, so do it before adding them to the list
                    for (int i = 0; i < sensors && i < list.Count; i++)
                    {
                        // Applies only the first n items: with three sensors and a lane list of
                        // five, sensors 0–2 get lanes 0–2 and lanes 3–4 are discarded; a shorter
                        // list leaves the remaining sensors without that setting.
                        sensorSettings[i].setSpecificSettings(list[i]);
                    }
                }
            }

            return sensorSettings;
        }

        /// <summary>
        /// Wraps each item of the stored "TMIBSettings" list in a SpecificSensorSettings keyed 48
        /// plus its position, marks it as a TMIB, and moves its old relay mapping lists onto the
        /// sensor entries. Returns an empty dictionary when the key is absent.
        /// </summary>
        protected Dictionary<int, SpecificSensorSettings> generateTMIBSettings(Dictionary<string, object> settings)
        {
            var sensorSettings = new Dictionary<int, SpecificSensorSettings>();

            if (!settings.ContainsKey("TMIBSettings")) return sensorSettings;

            var list = (ConfigureListSettings<TMIBSettings>)settings["TMIBSettings"];

            // The key is removed from the passed dictionary after reading, so calling again on the
            // same dictionary yields an empty result.
            settings.Remove("TMIBSettings");

            int iPos = 0;

            foreach (var tmib in list.SpecificSettingsList)
            {
                int tmibID = tmib.TMIBDeviceID;
                // Keys are 48, 49, 50… by list position, so the third TMIB gets key 50 whatever
                // its device ID.
                int key = 48 + iPos;

                // Keys are distinct per position and the dictionary only gains them in this loop,
                // so a device ID of 250 is always replaced by the key; the third TMIB with ID 250
                // ends with SensorID 50.
                if (tmibID == 250 && !sensorSettings.ContainsKey(key))
                { // Set ID on depranded TMIB #2
                    tmibID = key;
                }

                var tmibSSS = new SpecificSensorSettings(key);

                tmibSSS.TMIBSettings = tmib;

                tmibSSS.SensorID = tmibID;
                tmibSSS.isTMIBSensor = true;
                sensorSettings.Add(key, tmibSSS);

                #region migrate relay mapping to sensor settings

                // Relay mapping j of the TMIB at position p goes to sensor key p + j: the TMIB at
                // position 1 with three mappings fills sensors 1, 2 and 3. Mappings for keys that
                // SensorSettings lacks are dropped, which is why sensor settings must exist first.
                if (tmib.SettingsList.ContainsKey("RelayMappingList"))
                {
                    var relayMappings = tmib.SettingsList["RelayMappingList"] as List<RelayMapping>;
                    int sensorOffset = 0;
                    foreach (var item in relayMappings)
                    {
                        // this is really stupid, but will work in the normal scenario
                        int sensor = (iPos) + sensorOffset++;

                        if (SensorSettings.ContainsKey(sensor))
                        {
                            SensorSettings[sensor].RelayMappingSDLC = item;
                        }

                    }
                    // Removing the old entry keeps the migration from running again for this TMIB.
                    tmib.SettingsList.Remove("RelayMappingList");
                }

                // Same position-plus-offset rule as above, written to the GPIO relay mapping
                // instead of the SDLC one.
                if (tmib.SettingsList.ContainsKey("RelayMappingListGPIO"))
                {
                    var relayMappings = tmib.SettingsList["RelayMappingListGPIO"] as List<RelayMapping>;
                    int sensorOffset = 0;
                    foreach (var item in relayMappings)
                    {
                        // this is really stupid, but will work in the normal scenario
                        int sensor = (iPos) + sensorOffset++;

                        if (SensorSettings.ContainsKey(sensor))
                        {
                            SensorSettings[sensor].RelayMappingGPIO = item;
                        }

                    }
                    tmib.SettingsList.Remove("RelayMappingListGPIO");
                }
                #endregion migrate relay mapping to sensor settings

                iPos++;
            }

            return sensorSettings;
        }


        /// <summary>
        /// When the list has no "SensorSettings" or "TMIBSensorSettings" entry, the data is taken
        /// as old format: the current entries are disposed and cleared, then rebuilt from the
        /// per-sensor lists. Sensors are rebuilt before TMIBs so the relay migration finds its
        /// targets.
        /// </summary>
        private void copyOldSettingsToNewSettings()
        {
            if (!SettingsList.ContainsKey("SensorSettings"))
            {
                foreach (var s in SensorSettings.Values)
                {
                    s.Dispose();
                }
                SensorSettings.Clear();
                SensorSettings = generateSensorSettings(SettingsList);
            }


            if (!SettingsList.ContainsKey("TMIBSensorSettings"))
            {
                foreach (var s in TMIBSensorSettings.Values)
                {
                    s.Dispose();
                }
                TMIBSensorSettings.Clear();
                TMIBSensorSettings = generateTMIBSettings(SettingsList);
            }
        }

        /// <summary>
        /// Parses the number after the last "ID" in the name, so "Sensor ID3" gives 3. Names
        /// without the case-sensitive text "ID" give -1, and -1 is also the fallback passed to
        /// HMIConverter.getInt for a non-numeric tail.
        /// </summary>
        public int getSensorKey(String SensorName)
        {
            if (!SensorName.Contains("ID"))
                return -1;
            return Util.HMIConverter.getInt(SensorName.Substring(SensorName.LastIndexOf("ID") + 2), -1);
        }

        /// <summary>
        /// Finds or derives the sensor's key, updates its existing settings entry, and sets the
        /// drawing colour of slot iSensor from the default colour list that matches the
        /// interpretation type.
        /// </summary>
        public void addNewSensor(int iSensor, Sensor sensor, bool isTMIB)
        {
            int key = getSensorKey(sensor.SensorName);

            // Old projects: Get key from number of sensor in sensorList
            if (key < 0)
            {
                // A name with no parsable ID falls back to the sensor's position in the caller's
                // list.
                key = iSensor;
            }

            // No entry is created for an unknown key; only an existing entry gets its number, TMIB
            // flag and a new position object built from sensor.Position.
            if (SensorSettings.ContainsKey(key))
            {
                SensorSettings[key].SensorNr = key; // Do not rely on position in the SpecificSensorSettingsKeyList - which can change in between SW versions!
                SensorSettings[key].isTMIBSensor = isTMIB;
                SensorSettings[key].SensorPosition = new ClassSensorPosition(sensor.Position);
            }

            Color firstColor = Color.Red;

            // The colour is picked by key: tracked objects with key 5 use index 5 % 4 = 1 of the
            // tracked list; interpretation types other than tracked or detected stay Red.
            if (sensor.InterpretationType == (Int32)InterpretationTypes.TrackedObjects)
            {
                firstColor = GetTrackedObjectsColor(key);
            }
            else if (sensor.InterpretationType == Convert.ToInt32(InterpretationTypes.DetectedTargets))
            {
                firstColor = GetDetectetTargetsColor(key);
            }

            // SensorDrawing is indexed by iSensor, the caller's position, not by the derived key,
            // so the two can differ for sensors named with an ID.
            this.SensorDrawing[iSensor].TargetColor = firstColor;
        }

        /// <summary>
        /// Does nothing and raises no event for an unknown key; otherwise raises PreSensorRemoved,
        /// removes the entry without disposing it, and raises SensorRemoved.
        /// </summary>
        public void RemoveSensor(int key)
        {
            if (!SensorSettings.ContainsKey(key))
            {
                return;
            }

            PreSensorRemoved?.Invoke(this, new ObjectRemovedEventArgs<int>(key));

            SensorSettings.Remove(key);

            SensorRemoved?.Invoke(this, new ObjectRemovedEventArgs<int>(key));
        }

        /// <summary>
        /// Mirrors RemoveSensor for TMIB entries; the removed entry is not disposed here.
        /// </summary>
        public void RemoveTMIB(int key)
        {
            if (!TMIBSensorSettings.ContainsKey(key))
            {
                return;
            }

            PreTMIBRemoved?.Invoke(this, new ObjectRemovedEventArgs<int>(key));

            TMIBSensorSettings.Remove(key);

            TMIBRemoved?.Invoke(this, new ObjectRemovedEventArgs<int>(key));
        }

        /// <summary>
        /// Only the sensor dictionary is cleared; TMIB entries stay, and the removed entries are
        /// not disposed.
        /// </summary>
        public void ResetSettingsPerSensorLists()
        {
            SensorSettings.Clear();
        }

        /// <summary>
        /// Returns sensors first and TMIBs after, in dictionary order, as a new list, so callers
        /// may change the list without changing the dictionaries.
        /// </summary>
        public List<IDevice> GetDevices()
        {
            var result = new List<IDevice>();

            if (SensorSettings.Count > 0)
            {
                foreach (SpecificSensorSettings sensorSettings in SensorSettings.Values)
                {
                    result.Add(sensorSettings);
                }
            }

            foreach (SpecificSensorSettings tmibSettings in TMIBSensorSettings.Values)
            {
                result.Add(tmibSettings);
            }

            return result;
        }

        #endregion Helpers

        #region Destroy settings

        /// <summary>
        /// Correctly dispose all children of the settings list.
        /// </summary>
        public override void disposeSettings()
        {
            #region SpecificSensorSettings
            // Disposes the items still held in old-format per-sensor lists inside SettingsList;
            // lists already converted and removed by generateSensorSettings are no longer found
            // here.
            foreach (String key in SpecificSensorSettingsKeyList)
            {
                var list = getGeneratedSensorSettingsList(key, SettingsList);
                if (list != null)
                {
                    foreach (var sSpecificSensor in list)
                    {
                        if (sSpecificSensor is IDisposable)
                        {
                            ((IDisposable)sSpecificSensor).Dispose();
                        }
                    }
                }
            }
            #endregion SpecificSensorSettings
            // The base cleanup runs between the old-list disposal and the dictionary entries, so
            // both device dictionaries are still read after it.
            base.disposeSettings();

            // Each sensor and TMIB entry disposes its own settings; the dictionaries themselves
            // are not cleared.
            foreach (var sensor in SensorSettings.Values)
            {
                sensor.disposeSettings();
            }

            foreach (var tmib in TMIBSensorSettings.Values)
            {
                tmib.disposeSettings();
            }
        }

        #endregion Destroy settings

        #region Labels for Sensors/TMIBs

        /// <summary>
        /// Order matters: generateSensorSettings creates the sensor entries from the
        /// "SensorNetworkControlSettings" list, so it must stay first for the later lists to find
        /// their sensors.
        /// </summary>
        private static List<String> SpecificSensorSettingsKeyList = new List<String>() { "SensorNetworkControlSettings", "AlignmentControlSettings", "LaneControlSettings", "LoopControlSettings", "MeasLineControlSettings", "PolygonControlSettings", "StatisticsDisplayControlSettings", "StatisticsSetupControlSettings", "RelayControlSettings", "TriggerSettingsPerSensor", "WizardSettingsPerSensor", "TMIBSettings" };

        /// <summary>
        /// Turns a key into a letter label in bijective base 26: 1 → "A", 26 → "Z", 27 → "AA", 28 →
        /// "AB", 53 → "BA". Zero gives "@", and a negative key gets "#" before the label of its
        /// absolute value.
        /// </summary>
        public static string SuffixFromKey(int key)
        {
            if (0 > key)
            {
                return "#" + SuffixFromKey(-key);
            }

            if (0 == key)
            {
                return "@";
            }

            // For 28: (28 − 1) / 26 = 1, giving the prefix "A", and (28 − 1) % 26 = 1 adds 'B', so
            // the result is "AB"; subtracting 1 first keeps 26 at "Z" instead of rolling over.
            int hundredth = (key - 1) / 26;
            return (0 == hundredth ? "" : SuffixFromKey(hundredth)) + Convert.ToChar(65 + (key - 1) % 26);
        }

        #endregion Labels for Sensors/TMIBs
        
        /// <summary>
        /// Kept only so stored values of this older enum can still be read; its converter maps them
        /// onto HW.AutoTimeSyncFormats.
        /// </summary>
        [Obsolete]
        [TypeConverter(typeof(TimeSyncMigrationConverter))]
        public enum AutoTimeSyncFormats
        {
            LocalTime,
            UTC,
        }

        /// <summary>
        /// Lets values of the nested obsolete enum convert to HW.AutoTimeSyncFormats and leaves
        /// every other conversion to ResourceEnumConverter.
        /// </summary>
        public class TimeSyncMigrationConverter : ResourceEnumConverter
        {
            public TimeSyncMigrationConverter(Type type)
                :base(type)
            {
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // Converts by numeric value, so a nested value maps to the HW member with the same
                // number; if that conversion throws, the exception is swallowed and UTC is
                // returned.
                if (value is AutoTimeSyncFormats && destinationType == typeof(HW.AutoTimeSyncFormats))
                {
                    try
                    {
                        return (HW.AutoTimeSyncFormats)Convert.ToInt32(value);
                    }
                    catch
                    {
                    }
                    return HW.AutoTimeSyncFormats.UTC;
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }

            /// <summary>
            /// Reports true for the HW enum whatever the source value, so the framework tries
            /// ConvertTo for that target.
            /// </summary>
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(HW.AutoTimeSyncFormats))
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }
        }
        /// <summary>
        /// Member values are the durations in seconds, so the preset can be cast to a number of
        /// seconds.
        /// </summary>
        public enum PersistenceDurations
        {
            sek5 = 5,
            sek10 = 10,
            sek20 = 20,
            sek30 = 30,
            sek60 = 60,
            sek90 = 90,
            sek120 = 120
        }


        #region Select Log File window

        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum ReplaySettingsControlTypes
        {
            Ask,
            AlwaysLoad,
            AlwaysIgnore
        }

        /// <summary>
        /// Meter, Foot and Yard take 0, 1 and 2, and Default is set to 3 explicitly, so inserting a
        /// member before Default would not shift its stored value.
        /// </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum UnitsOfLength
        {
            Meter,
            Foot,
            Yard,
            // The global unit of the program (TMEM configurator).
            Default = 3
        }

        #endregion Select Log File window
    }
}
