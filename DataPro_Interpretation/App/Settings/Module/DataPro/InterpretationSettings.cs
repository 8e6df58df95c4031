/*
 * Holds the settings of a DataPro interpretation module as named entries in the inherited
 * settingsList store, with a typed property for each entry that supplies its default through
 * GetValue. Several setters check their input first and raise a change event only when the value
 * was stored; on bad input they show a message box instead. The stored TriggerFrameBySensors
 * string is mirrored in a cached integer list, refreshed on construction and on each valid
 * assignment. Two property-grid editors complete the class: a file dialog that picks the CAN
 * specification file, and a checked-list drop-down that edits the trigger sensors through that
 * cached list and writes the joined string back through the setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Editor;
using System.Windows.Forms;
using SmartFrame.App.Settings;
using SmartFrame.App.Module;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.DataPro.Interpretation.Properties;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms.Design;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Access control for the whole settings object denies the listed user levels; single
    /// properties below deny further levels such as Calibration, or deny app types.
    /// </summary>
    [global::SmartFrame.App.Settings.Module.App.SFPropertyAccessControl(NotAllowedUserLevels = new global::SmartFrame.App.Settings.Module.App.SFUserLevel[] {
            global::SmartFrame.App.Settings.Module.App.SFUserLevel.Advanced,
            global::SmartFrame.App.Settings.Module.App.SFUserLevel.Developer,
            global::SmartFrame.App.Settings.Module.App.SFUserLevel.ExpertUser,
            global::SmartFrame.App.Settings.Module.App.SFUserLevel.TestManager,
            global::SmartFrame.App.Settings.Module.App.SFUserLevel.Supervisor})]
    [Serializable]
    public class InterpretationSettings : DataProSettings
    {
        // Category names used in the HMIProperty attributes; two of them are also reused as keys,
        // as noted below.
        private const string TargetListCompletenessCheckCategory = "TargetListCompletenessCheck";
        private const string WorkparsetsCategory = "Workparsets";
        private const string CalibrationCategory = "Calibration";
        // Also used as the settingsList key that stores the CAN specification file path.
        private const string CANspecificationFileCategory = "CANSpecificationFile";
        private const string FrameDeterminationCategory = "FrameDetermination";
        // Also the property name compared in CustomCollectionEditor_AcceptedWithChangedValues, so
        // changing this text changes which editor notifications are forwarded.
        private const string GenericSensorSettingsCategory = "GenericSensorSettings";

        // Builds settings with defaults; DataProcessingTrigger is set to NewDataEvent only here,
        // not in the constructor that copies existing settings.
        public InterpretationSettings()
            : base()
        {
            // The list must exist before ParseTriggerFrameBySensors runs, because that method
            // clears and refills it.
            triggerFrameBySensorsList = new List<int>();
            SetDLLInfo();
            ParseTriggerFrameBySensors(TriggerFrameBySensors);
            DataProcessingTrigger = UpdateViewBy.NewDataEvent;
            CustomCollectionEditor.AcceptedWithChangedValues += CustomCollectionEditor_AcceptedWithChangedValues;
        }

        // Wraps existing module settings: the shared SettingsList is taken over and the trigger
        // sensor list is rebuilt from its stored string.
        public InterpretationSettings(ModuleSettings moduleSettings)
        {
            triggerFrameBySensorsList = new List<int>();
            SetDLLInfo();
            // SettingsList must be assigned before parsing, so that TriggerFrameBySensors reads
            // the loaded value and not the default "0".
            this.SettingsList = moduleSettings.SettingsList;
            ParseTriggerFrameBySensors(TriggerFrameBySensors);
            CustomCollectionEditor.AcceptedWithChangedValues += CustomCollectionEditor_AcceptedWithChangedValues;
        }

        // Removes the handler that each constructor adds, so the editor event no longer calls into
        // this instance once it is disposed.
        public override void disposeSettings()
        {
            CustomCollectionEditor.AcceptedWithChangedValues -= CustomCollectionEditor_AcceptedWithChangedValues;
            base.disposeSettings();
        }

        // Forwards only notifications whose PropertyName is "GenericSensorSettings", raising a
        // change under that same name; other names are ignored.
        private void CustomCollectionEditor_AcceptedWithChangedValues(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GenericSensorSettingsCategory)
                this.NotifyPropertyChanged(GenericSensorSettingsCategory);            
        }

        // Raised by the CANSpecificationFile setter only; assigning ValidCANSpecificationFile
        // changes the same stored path without raising it.
        public event EventHandler CSDFileChosenEvent;

        /// <summary>
        /// event for AsyncDownloadManager handling, so that it can decide whether
        /// a MDA request/group must be redone or not, depending on the kind of
        /// frameindex/time change when changing frame/caret.
        /// </summary>
        public event EventHandler TriggerSensorChangedEvent;

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            TargetListCompletenessCheckCategory, "PlayBeep", "PlayBeep",
            NotAllowedUserLevels = new SFUserLevel[]{SFUserLevel.Calibration})]
        public PlayBeepOptions PlayBeep
        {
            // The old-format check runs on every read and write, so a bool loaded from older
            // settings is converted before the cast below.
            get
            {
                CheckPlayBeepSettings();
                return (PlayBeepOptions)settingsList["PlayBeep"];
            }
            set
            {
                CheckPlayBeepSettings();
                SetValue(value, "PlayBeep");
            }
        }

        // Converts a legacy bool PlayBeep entry to the enum: true becomes IntSpeaker and false
        // becomes Off; an entry that is already an enum is left alone.
        private void CheckPlayBeepSettings()
        {
            if (settingsList.ContainsKey("PlayBeep")
                && settingsList["PlayBeep"] is bool)
            {
            // it's an old type of beep settings
                bool val = (bool)settingsList["PlayBeep"];
                // The old entry is removed first so that Add does not meet an existing key.
                settingsList.Remove("PlayBeep");
                if (val)
                    settingsList.Add("PlayBeep", PlayBeepOptions.IntSpeaker);
                else
                    settingsList.Add("PlayBeep", PlayBeepOptions.Off);
            }
            // Called with Off as the value that goes with the PlayBeep key when CheckSettings
            // handles it.
            CheckSettings("PlayBeep", PlayBeepOptions.Off);
        }
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum PlayBeepOptions
        { 
            Off, IntSpeaker, ExtSpeaker
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            TargetListCompletenessCheckCategory, "WriteToLogFile","WriteToLogFile",
            NotAllowedUserLevels = new SFUserLevel[]{SFUserLevel.Calibration})]
        public bool WriteToLogFile
        {
            get
            {
                return GetValue<bool>(false, "WriteToLogFile");
            }
            set
            {
                SetValue(value, "WriteToLogFile");
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            TargetListCompletenessCheckCategory, "CheckForIncompleteTargets","CheckForIncompleteTargets",
            NotAllowedUserLevels = new SFUserLevel[]{SFUserLevel.Calibration})]
        public bool CheckForIncompleteTargets
        {
            get
            {
                    return GetValue<bool>(false, "CheckForIncompleteTargets");
            }
            set
            {
                  SetValue(value, "CheckForIncompleteTargets");
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            TargetListCompletenessCheckCategory, "IgnoreTransmissionGaps", "IgnoreTransmissionGaps",
            NotAllowedUserLevels = new SFUserLevel[]{SFUserLevel.Calibration})]
        public bool IgnoreTransmissionGaps
        {
            get
            {
                return GetValue<bool>(false, "IgnoreTransmissionGaps");
            }
            set
            {
                SetValue(value, "IgnoreTransmissionGaps");
            }
        }

        // A list of alias names that is only meaningful when IgnoreTransmissionGaps is set; it is
        // one of the properties passed to SetAttributeCustom in SetDLLInfo.
        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
           TargetListCompletenessCheckCategory, "DontIgnoreTransmissionGaps", "DontIgnoreTransmissionGaps",
           NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Calibration })]
        [Description("Used when general Flag IgnoreTrasmissionGaps set. This list contains AliasNames of channels/sensors which must be checked for continuity.\nEach target of this sensors must be complete to be recognized.")]
        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public ObservableList<string> DontIgnoreTransmissionGaps
        {
            get
            {
                // The default is supplied by a delegate that reads
                // CreateDefaultSensorsProtectedTransmissionGapSettings.
                return GetValue<ObservableList<string>>(new Func<ObservableList<string>>(() => { return CreateDefaultSensorsProtectedTransmissionGapSettings; }), "DontIgnoreTransmissionGaps"); 
            }
            set
            {
                SetValue(value, "DontIgnoreTransmissionGaps");
            }
        }

        // Each read builds a new list of five alias names, so two defaults never share one list
        // instance.
        private ObservableList<string> CreateDefaultSensorsProtectedTransmissionGapSettings
        {
            get
            {
                ObservableList<string> list = new ObservableList<string>();
                list.Add("Channel_UAT_v4_Response");
                list.Add("Channel_UAT_v3_Response");
                list.Add("Channel_UAT_v2_Response");
                list.Add("Channel_UAT_v1_Response");
                list.Add("Channel_3F2_Response");
                return list;
            }
        }


        // TriggerWorkparsetIdentifierChangedEvent is shared by the three identifier properties;
        // WorkparsetCan has its own event.
        public event EventHandler TriggerWorkparsetIdentifierChangedEvent;
        public event EventHandler TriggerWorkparsetCanChangedEvent;

        // Stored under the key "Identifier", not under the property name, so saved settings are
        // read through that key.
        public string WorkparsetIdentifier
        {
            get
            {
                return GetValue<string>("0x700", "Identifier");
            }
            set
            {
                // Only validates: the original string, for example "0x700", is stored as typed and
                // not the parsed integer.
                if (ParseIdentifierNumber(value))
                {
                  SetValue(value, "Identifier", "Identifier");

                  if (TriggerWorkparsetIdentifierChangedEvent != null)
                      TriggerWorkparsetIdentifierChangedEvent(this, new EventArgs());
                }
                else
                {
                  // On bad input nothing is stored and no event is raised; the previous value
                  // stays.
                  MessageBox.Show("Could not parse workparset identifier, check input!");
                }
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            WorkparsetsCategory, "WorkparsetIdentifier_Special", "WorkparsetIdentifier_Special", NotAllowedAppTypes = new SFAppType[] { SFAppType.viewer, SFAppType.installedClient, SFAppType.internalClient })]
        public string WorkparsetIdentifier_Special
        {
            get
            {
                return GetValue<string>("0x770", "WorkparsetIdentifier_Special");
            }
            set
            {
                // Same validate, store, then notify pattern as WorkparsetIdentifier, but stored
                // under its own property name.
                if (ParseIdentifierNumber(value))
                {
                    SetValue(value, "WorkparsetIdentifier_Special");

                    if (TriggerWorkparsetIdentifierChangedEvent != null)
                        TriggerWorkparsetIdentifierChangedEvent(this, new EventArgs());
                }
                else
                {
                    MessageBox.Show("Could not parse workparset WorkparsetIdentifier_Special, check input!");
                }
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            WorkparsetsCategory, "UseAllWpsID_Special", "UseAllWpsID_Special", NotAllowedAppTypes = new SFAppType[] { SFAppType.viewer, SFAppType.installedClient, SFAppType.internalClient })]
        public string UseAllWpsID_Special
        {
            get
            {
                return GetValue<string>("0", "UseAllWpsID_Special");
            }
            set
            {
                // Validated as an integer like the identifiers, although its default is "0".
                if (ParseIdentifierNumber(value))
                {
                    SetValue(value, "UseAllWpsID_Special");

                    if (TriggerWorkparsetIdentifierChangedEvent != null)
                        TriggerWorkparsetIdentifierChangedEvent(this, new EventArgs());
                }
                else
                {
                    MessageBox.Show("Could not parse workparset UseAllWpsID_Special, check input!");
                }
            }
        }

        // Stored under the key "WorkparCan"; a valid value raises TriggerWorkparsetCanChangedEvent
        // rather than the identifier event.
        [Category(WorkparsetsCategory)]
        [Description("Can number of the workparsets. For HEX-Value start with '0x'.")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.viewer, SFAppType.installedClient, SFAppType.internalClient })]
        public string WorkparsetCan
        {
            get
            {
                return GetValue<string>("1", "WorkparCan");
            }
            set
            {
                if (ParseIdentifierNumber(value))
                {
                    SetValue(value, "WorkparCan");

                    if (TriggerWorkparsetCanChangedEvent != null)
                        TriggerWorkparsetCanChangedEvent(this, new EventArgs());
                }
                else
                {
                    MessageBox.Show("Could not parse workparset can, check input!");
                }
            }
        }

        // Reports whether HelperMethods.Instance.ParseToInt accepts the text; any exception it
        // throws counts as failure, and the parsed number is discarded.
        private bool ParseIdentifierNumber(string stringID)
        {
            try
            {
                HelperMethods.Instance.ParseToInt(stringID);
            }
            catch
            {
                return false;
            }
            return true;
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            CalibrationCategory, "CalibrationModeOn", "CalibrationModeOn", 
            TypeConverter = typeof(LocalizedBooleanYesNoConverter), NotAllowedAppTypes = new SFAppType[] { SFAppType.viewer, SFAppType.installedClient, SFAppType.internalClient })]
        public bool CalibrationModeOn
        {
            get
            {
                return GetValue<bool>(false, "CalibrationModeOn");
            }
            set
            {
                SetValue(value, "CalibrationModeOn");
            }
        }


        // Writes the CAN specification path and, when RelativeCSDPath is set, rewrites it relative
        // to the entry assembly location.
        private void _setCSDFile(string name)
        {
            CheckSettings(CANspecificationFileCategory, "");
            // The path as given is stored first, so it stays in place whenever the relative
            // conversion below fails.
            settingsList[CANspecificationFileCategory] = name;
            if (RelativeCSDPath)
            {
                try
                {
                    // Only the stored text changes to the relative form.
                    string relative = FileUtil.RelativePath(Assembly.GetEntryAssembly().Location, name);
                    settingsList[CANspecificationFileCategory] = relative;
                }
                catch (ArgumentException)
                {
                    // This may happen for standalone terminals with a simulink-model, i.e. undefined absolut path
                    // keep original file information, no issue for program.
                }
                catch (Exception ex)
                {
                    // Other failures are reported through ErrorManager, and the path as given is
                    // kept.
                    ErrorManager.Instance.HandleException(ex);
                }
            }
        }

        // Hidden from the grid; its setter also rewrites CANSpecificationFile through _setCSDFile,
        // so both entries end up holding the same file.
        [Browsable(false)]
        public string ValidCANSpecificationFile
        {
            get
            {
                return GetValue<string>("", "ValidCANSpecificationFile");
            }
            set
            {
                // _setCSDFile is called even when the value is unchanged, so the relative-path
                // rule is applied again on each assignment.
                if (ValidCANSpecificationFile != value)
                    settingsList["ValidCANSpecificationFile"] = value;
                _setCSDFile(value);
            }
        }

        // The grid opens CSDFileEditor for this value; each assignment stores the path and then
        // raises CSDFileChosenEvent, even when the path is unchanged.
        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            CANspecificationFileCategory, "CANSpecificationFile", "CANSpecificationFile",
            Editor = typeof(CSDFileEditor))]
        public string CANSpecificationFile
        {
            get
            {
                return GetValue<string>("", CANspecificationFileCategory);
            }
            set
            {
                _setCSDFile(value);
                if (CSDFileChosenEvent != null)
                    CSDFileChosenEvent(this, new EventArgs());
            }
        }

        // Decides in _setCSDFile whether new paths are stored relative to the entry assembly.
        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            CANspecificationFileCategory, "RelativeCSDPath", "RelativeCSDPath",
            TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool RelativeCSDPath
        {
            get
            {
                // The key is "RelativeDLLPath", not the property name; saved settings are read
                // through that key.
                return GetValue<bool>(false, "RelativeDLLPath");
            }
            set
            {
                SetValue(value, "RelativeDLLPath");
            }
        }

        // Uses plain component-model attributes instead of HMIProperty and is one of the
        // properties passed to SetAttributeCustom in SetDLLInfo.
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [Category("Internal Configuration Parameter")]
        [DisplayName("DefinedCSDPathOnly")]
        [Description("Module shan't search a CANSpec definition files in auxiliary directories - it shall accept only provided file path")]
        [Browsable(true)]
        public bool useDefinedCSDPathOnly
        {
            get { return GetValue<bool>(false, "useDefinedCSDPathOnly"); }
            set { SetValue(value, "useDefinedCSDPathOnly"); }
        }
        
        // Also passed to SetAttributeCustom in SetDLLInfo; the value is only stored and read here.
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [Category("Internal Configuration Parameter")]
        [DisplayName("CalibrationApp")]
        [Description("Module is used in Calibration Environment")]
        [Browsable(true)]
        public bool isCalibrationApp
        {
            get { return GetValue<bool>(false, "isCalibrationApp"); }
            set { SetValue(value, "isCalibrationApp"); }
        }


        // Semicolon-separated sensor IDs, edited through TriggerFrameBySensorsUITypeEditor.
        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            FrameDeterminationCategory, "TriggerFrameBySensors", "TriggerFrameBySensors",
            Editor = typeof(TriggerFrameBySensorsUITypeEditor), NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Calibration })]
        public string TriggerFrameBySensors
        {
            get
            {
                return GetValue<string>("0", "TriggerFrameBySensors");
            }
            set
            {
                // Parsing refreshes TriggerFrameBySensorsList first; only then is the text stored
                // and TriggerSensorChangedEvent raised. With "2;x" the parse fails, so the list,
                // the stored text and listeners are all left untouched.
                if (ParseTriggerFrameBySensors(value))
                {
                    SetValue(value, "TriggerFrameBySensors");
                    if (TriggerSensorChangedEvent != null)
                        TriggerSensorChangedEvent(this, new EventArgs());
                }
                else
                    MessageBox.Show("Could not parse Filter IDs, check input!");
            }
        }

        // Parsed form of TriggerFrameBySensors; created in the constructors, then only cleared and
        // refilled, never replaced.
        private List<int> triggerFrameBySensorsList;

        // Splits on ';' and parses each token; any failing token makes the result false.
        // Duplicates are dropped and first appearance order is kept, so "3;1;3" gives [3, 1]. The
        // list is replaced only after every token has parsed.
        private bool ParseTriggerFrameBySensors(string stringIDs)
        {
            try
            {
                char[] delimiterChars = { ';' };
                string[] values = stringIDs.Split(delimiterChars);
                List<int> parsed = new List<int>();
                foreach (string id in values)
                {
                    int value = HelperMethods.Instance.ParseToInt(id);
                    if (!parsed.Contains(value))
                        parsed.Add(value);
                }
                triggerFrameBySensorsList.Clear();
                triggerFrameBySensorsList.AddRange(parsed);
            }
            catch
            {
                return false;
            }
            return true;
        }

        // Returns the live list, not a copy; the drop-down editor changes it directly before it
        // writes the joined string back.
        public List<int> TriggerFrameBySensorsList
        {
            get
            {
                return triggerFrameBySensorsList;
            }
        }

        /// <summary>
        /// Used in the PropertyGrid drop down editor, so to be able to show all sensor names to
        /// chose from.
        /// </summary>
        public List<string> SensorList { get; set; }

        // Integer with default 0; the attribute describes it as hold cycles.
        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            FrameDeterminationCategory, "TriggerDelay", "TriggerDelay",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.viewer, SFAppType.installedClient, SFAppType.internalClient })]
        [Description("Hold Cycles")]
        public int TriggerDelay
        {
            get
            {
                return GetValue<int>(0, "TriggerDelay");
            }
            set
            {
                SetValue(value, "TriggerDelay");
            }
        }


        // Integer with default 0; its description ties it to WriteTargetsToLogFile.
        [Category("Write Targets to LogFile")]
        [Description("Determines the sensor of which all interpreted should be written to the log file in case of property 'Write Targets To Log File' is set.")]
        [DisplayName("Write Targets of Sensor")]
        [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Calibration })]
        [Browsable(true)]
        public int WriteTargetsOfSensor
        {
            get { return GetValue<int>(0, "WriteTargetsOfSensor"); }
            set { SetValue(value, "WriteTargetsOfSensor"); }
        }
        
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [Category("Write Targets to LogFile")]
        [Description("Determines whether the targets of the sensor chosen with 'Write Targets of Sensor' should be written in log file")]
        [DisplayName("Write Targets to LogFile")]
        [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]{SFUserLevel.Calibration })]
        [Browsable(true)]
        public bool WriteTargetsToLogFile
        {
            get { return GetValue<bool>(false, "WriteTargetsToLogFile"); }
            set { SetValue(value, "WriteTargetsToLogFile"); }
        }

        [Category("Write Targets to LogFile")]
        [Description("Determines whether the target name that should be written in log file")]
        [DisplayName("Target name to write")]
        [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Calibration })]
        [Browsable(true)]
        public string WriteTargetsToLogFileString
        {
            // Defaults to "Track" when no entry exists.
            get { return GetValue<string>("Track", "WriteTargetsToLogFileString"); }
            set { SetValue(value, "WriteTargetsToLogFileString"); }
        }

        // Unlike the other properties, this one works on settingsList directly: an empty list is
        // created on first access and then returned by reference.
        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            GenericSensorSettingsCategory, "GenericSensorSettingsList", "GenericSensorSettingsList",
            Editor = typeof(GenericSensorSettingsCollectionEditor),
            NotAllowedAppTypes = new SFAppType[] { SFAppType.internalClient, SFAppType.viewer, 
                SFAppType.simulink, SFAppType.oneLineCom, SFAppType.mda })]
        public List<GenericSensorSettings> GenericSensorSettingsList
        {
            get
            {
                // When CheckSettings returns false, an empty list is added, so the cast below
                // always finds an entry.
                if (!CheckSettings("GenericSensorSettingsList"))
                {
                    settingsList.Add("GenericSensorSettingsList", new List<GenericSensorSettings>());
                }

                return (List<GenericSensorSettings>)settingsList["GenericSensorSettingsList"];
            }
            set
            {
                // The placeholder is added only so that the key exists before it is overwritten on
                // the next line.
                if (!CheckSettings("GenericSensorSettingsList"))
                {
                    settingsList.Add("GenericSensorSettingsList", new List<GenericSensorSettings>());
                }

                settingsList["GenericSensorSettingsList"] = value;
                // Raised on each assignment, whether or not the list changed.
                this.NotifyPropertyChanged("GenericSensorSettingsList");
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            GenericSensorSettingsCategory, "EnableGenericSensorSettingsList", "EnableGenericSensorSettingsList",
            NotAllowedAppTypes = new SFAppType[] { SFAppType.internalClient, SFAppType.viewer,
                SFAppType.simulink, SFAppType.oneLineCom, SFAppType.oneLineCom, SFAppType.mda })]
        public bool EnableGenericSensorSettingsList
        {
            get { return GetValue<bool>(false, "EnableGenericSensorSettingsList"); }
            // Passes "GenericSensorSettingsList" to SetValue as an extra argument alongside the
            // key.
            set { SetValue(value, "EnableGenericSensorSettingsList", "GenericSensorSettingsList"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(InterpretationSettings),
            GenericSensorSettingsCategory, "EnableAutomaticGenericSensorSettingsManipulationAtInit", "EnableAutomaticGenericSensorSettingsManipulationAtInit")]
        public bool EnableAutomaticGenericSensorSettingsManipulationAtInit
        {
            // Defaults to true, while the other flags here default to false.
            get { return GetValue<bool>(true, "EnableAutomaticGenericSensorSettingsManipulationAtInit"); }
            set { SetValue(value, "EnableAutomaticGenericSensorSettingsManipulationAtInit"); }
        }

        // Works as a command rather than a stored value: the getter always returns false and the
        // setter stores nothing.
        [Browsable(false)]
        public bool ForceReloadCANSpec
        {
            get
            {
                return false;
            }
            set
            {
                // Setting true raises a change named ForceReloadCANSpec; setting false raises one
                // named GenericSensorSettingsList instead.
                this.NotifyPropertyChanged(value ? "ForceReloadCANSpec" : "GenericSensorSettingsList");
            }
        }

        // Fills in module identity after the base class has set up its entries.
        protected override void SetDLLInfo()
        {
            // The base call comes first; the reads of "Name" and "ModuleRectColor" below use
            // entries already present in settingsList.
            base.SetDLLInfo();
            moduleType = "DataPro";
            // A null, empty or whitespace name is replaced by the ${ModuleName} placeholder; a
            // name that is already set is kept.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";
            // Only an unset colour (Color.Empty) is replaced, so a colour chosen earlier is kept.
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
                settingsList["ModuleRectColor"] = Color.LightCyan;
            description = "Process CANData to control/targets/channels";
            SetAttributeCustom("useDefinedCSDPathOnly");
            SetAttributeCustom("isCalibrationApp");
            SetAttributeCustom("DontIgnoreTransmissionGaps");
        }


        // Appends four interfaces to the existing list, one input followed by three outputs;
        // entries already in the list are kept.
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }
    }

    /// <summary>
    /// Modal editor that lets the user pick the CAN specification file with an open-file dialog.
    /// </summary>
    internal class CSDFileEditor : UITypeEditor
    {
        /// <summary>
        /// One dialog per editor instance, so its settings carry over between openings of the same
        /// editor.
        /// </summary>
        OpenFileDialog ofd = new OpenFileDialog();
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // An empty value skips this, leaving the dialog's previous or default directory;
            // otherwise the directory of the stored, possibly relative, path is turned into an
            // absolute path.
            if (value.ToString() != "")
                ofd.InitialDirectory = FileUtil.GetAbsolutePath(Path.GetDirectoryName(value.ToString()), true);
            ofd.DefaultExt = SMSFiles.EXT_NORVOLIN;
            ofd.Filter = Resources.OpenFileDlg_Filter + SMSFiles.FILTER_NORVOLIN;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                return ofd.FileName;
            }
            // On cancel the base implementation hands back the incoming value, so the property
            // stays as it was.
            return base.EditValue(context, provider, value);
        }
    }

    /// <summary>
    /// Drop-down editor that lists SensorList as check boxes, where the position of a sensor name
    /// in SensorList is the ID stored in TriggerFrameBySensors.
    /// </summary>
    internal class TriggerFrameBySensorsUITypeEditor : System.Drawing.Design.UITypeEditor
    {
        /// <summary>
        /// One CheckedListBox per editor instance, filled again by LoadValues each time the
        /// drop-down opens.
        /// </summary>
        public CheckedListBox checkbox = new CheckedListBox();
        private InterpretationSettings owner;
        public TriggerFrameBySensorsUITypeEditor()
        {
            checkbox.ItemCheck += Checkbox_ItemCheck;
        }

        /// <summary>
        /// Keeps the owner's ID list in step with each click, using the item position as the sensor
        /// ID, and writes the joined string back after each change.
        /// </summary>
        private void Checkbox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                if (!owner.TriggerFrameBySensorsList.Contains(e.Index))
                {
                    owner.TriggerFrameBySensorsList.Add(e.Index);
                    // The setter parses this string again and refills the same list in the same
                    // order, so the stored text and TriggerSensorChangedEvent follow each click.
                    // Checking item 2 with list [0] stores "0;2".
                    owner.TriggerFrameBySensors = string.Join(";", owner.TriggerFrameBySensorsList.ToArray());
                }
            }
            else
            {
                if (owner.TriggerFrameBySensorsList.Contains(e.Index))
                {
                    owner.TriggerFrameBySensorsList.Remove(e.Index);
                    owner.TriggerFrameBySensors = string.Join(";", owner.TriggerFrameBySensorsList.ToArray());
                }
            }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override bool IsDropDownResizable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Takes the settings object from the grid context, shows the check list, and writes the
        /// list back after the drop-down closes.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService))
            as IWindowsFormsEditorService;
            // owner must be set before LoadValues and the item-check handler run, because both
            // read its lists.
            owner = context.Instance as InterpretationSettings;
            if (editorService != null)
            {
                LoadValues();
                editorService.DropDownControl(checkbox);

            }
            // Also runs when no editor service was found, so the current list is written back and
            // TriggerSensorChangedEvent is raised in either case.
            return owner.TriggerFrameBySensors = string.Join(";", owner.TriggerFrameBySensorsList.ToArray());
        }
        /// <summary>
        /// Rebuilds the check list from owner.SensorList and ticks each position already held in
        /// TriggerFrameBySensorsList.
        /// </summary>
        private void LoadValues()
        {
            checkbox.Items.Clear();
            // Without a sensor list the box stays empty; the return comes before the handler is
            // detached, so the handler stays attached.
            if (owner.SensorList == null)
                return;
            // The handler is detached while the items are added, so filling the box does not write
            // back to the settings.
            checkbox.ItemCheck -= Checkbox_ItemCheck;
            foreach (String row in owner.SensorList)
            {
                // Items.Count before the Add is the index the row will get. With sensors A, B, C
                // and list [2, 0], A and C are ticked; IDs beyond the sensor count stay in the
                // list but have no box.
                bool check = owner.TriggerFrameBySensorsList.Contains(checkbox.Items.Count) ? true : false;
                checkbox.Items.Add(row, check);
            }
            checkbox.ItemCheck += Checkbox_ItemCheck;
        }
    }
}
