/*
 * Holds the editable settings of a module that wraps a DataBlock DLL and decides what starts its
 * processing. UMRRSettings keeps each value in the inherited settingsList under a string key.
 * Several of its getters add a default on first read, and two getters move values found under the
 * older 'SensorID' and 'CANDataTriggerIdentifier' keys. CAN triggers are CANTriggerSettings
 * objects held in a CANTriggerSettingsListWrapper. The UMRRSettings.CANTriggerSettings string
 * names the selected trigger, and SelectedCANTriggerSettings resolves that name to an object and
 * caches it. CANTriggerSettingsListConverter fills the grid dropdown with the trigger names plus
 * an 'Edit List...' entry; choosing that entry opens a dialog on the list instead of being stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using SmartFrame.App.Settings.Module.App;
using System.Windows.Forms;
using SmartFrame.Basic;
using System.Runtime.Serialization;
using System.Reflection;
using SmartFrame.App.Settings.Editor;
using System.Drawing.Design;
using System.IO;
using System.Drawing;
using System.Globalization;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Describes one CAN message that can start processing. It holds an identifier kept both as
    /// text and as a parsed uint, an optional channel number, and an optional bit range inside the
    /// payload that is compared with ModeSignalValue. Serialization writes and reads the fields
    /// under fixed key names.
    /// </summary>
    [Serializable]
    public class CANTriggerSettings : ISerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// Parsed form of identifier. DetermineIdentifier refreshes it whenever identifier changes
        /// through a constructor or the Identifier setter. Setting IdentifierUInt directly leaves
        /// the identifier text as it was.
        /// </summary>
        private uint identifierUInt;
        private bool checkModeSignal;
        private int modeSignalValue;
        private byte startByte;
        private byte endByte;
        private byte startBit;
        private byte endBit;
        private string triggerSettingsName = "Unnamed";
        /// <summary>
        /// The parameterless constructor parses this default, so '0x3F2' gives IdentifierUInt 1010.
        /// </summary>
        private string identifier = "0x3F2";
        private int canChannelNr = -1;

        public CANTriggerSettings()
        {
            DetermineIdentifier();
        }

        /// <summary>
        /// Trigger on the identifier alone: CheckModeSignal is off and the byte and bit range stays
        /// 0.
        /// </summary>
        public CANTriggerSettings(string triggerSettingsName, string identifier)
        {
            this.triggerSettingsName = triggerSettingsName;
            // identifier must not be null, since DetermineIdentifier calls StartsWith on it.
            this.identifier = identifier;
            checkModeSignal = false;
            DetermineIdentifier();
        }

        /// <summary>
        /// Trigger with the mode signal check on. The parameter order (value, startBit, endBit,
        /// startByte, endByte) differs from the field order: ('0x700 ModeBit7', '0x700', 0, 7, 7,
        /// 0, 0) gives bits 7 to 7 of byte 0, compared with 0.
        /// </summary>
        public CANTriggerSettings(String triggerSettingsName, String identifier, int modeSignalValue, byte startBit, byte endBit, byte startByte, byte endByte)
        {
            this.triggerSettingsName = triggerSettingsName;
            this.identifier = identifier;
            checkModeSignal = true;
            this.modeSignalValue = modeSignalValue;
            this.startBit = startBit;
            this.endBit = endBit;
            this.startByte = startByte;
            this.endByte = endByte;
            DetermineIdentifier();
        }

        [Category("Trigger name")]
        [Description("Name of this trigger for quick choice")]
        public string TriggerSettingsName
        {
            get
            {
                return triggerSettingsName;
            }
            set
            {
                triggerSettingsName = value;
            }
        }

        [Category("CAN Value Specifaction")]
        [Description("Identifier of the message that should be interpreted. For HEX-Value start with '0x'.")]
        public string Identifier
        {
            get
            {
                return identifier;
            }
            // The text is stored before it is parsed. A string that fails to parse leaves
            // identifier updated and IdentifierUInt at its old value, and the exception reaches
            // the caller.
            set
            {
                identifier = value;
                DetermineIdentifier();
            }
        }

        [Browsable(false)]
        public uint IdentifierUInt
        {
            get { return identifierUInt; }
            set { identifierUInt = value; }
        }

        /// <summary>
        /// Only a lowercase '0x' prefix selects hex: '0x2FF' gives 767, '0x' alone gives 0, ''
        /// gives 0, and '767' gives 767 as decimal. '0X2FF' or any other non-digit text makes
        /// uint.Parse throw.
        /// </summary>
        private void DetermineIdentifier()
        {
            if (identifier.StartsWith("0x"))
            {
                if (identifier.Length == 2)
                    IdentifierUInt = 0;
                else
                    IdentifierUInt = uint.Parse(identifier.Substring(2), NumberStyles.AllowHexSpecifier);
            }
            else
            {
                if (identifier.Length == 0)
                    IdentifierUInt = 0;
                else
                    IdentifierUInt = uint.Parse(identifier);
            }
        }

        [Category("CAN Value Specifaction")]
        [Description("CAN Channel Number. Set to -1 for don't care")]
        public int CANChannelNr
        {
            get
            {
                return canChannelNr;
            }
            set
            {
                canChannelNr = value;
            }
        }

        [Category("ModeSignal")]
        [Description("Determines if a value determined by start- and stop byte/bits should be compared to ModeSignalValue")]
        public bool CheckModeSignal
        {
            get
            {
                return checkModeSignal;
            }
            set
            {
                checkModeSignal = value;
            }
        }

        [Category("ModeSignal")]
        [Description("If CheckModeSigal is set to true the value determined by start- and stop byte/bits will be compared to ModeSignalValue")]
        public int ModeSignalValue
        {
            get
            {
                return modeSignalValue;
            }
            set
            {
                modeSignalValue = value;
            }
        }

        [Category("ModeSignal")]
        [Description("Determines the starting byte of the CAN message data extraction. Zero based.")]
        public byte StartByte
        {
            get
            {
                return startByte;
            }
            set
            {
                startByte = value;
            }
        }

        [Category("ModeSignal")]
        public byte EndByte
        {
            get
            {
                return endByte;
            }
            set
            {
                endByte = value;
            }
        }

        [Category("ModeSignal")]
        [Description("Startbit of startbyte. Zero based.")]
        public byte StartBit
        {
            get
            {
                return startBit;
            }
            set
            {
                startBit = value;
            }
        }

        [Category("ModeSignal")]
        [Description("EndBit of endbyte. Zero based.")]
        public byte EndBit
        {
            get
            {
                return endBit;
            }
            set
            {
                endBit = value;
            }
        }

        #region ISerialization
        /// <summary>
        /// Key names must match those read by the deserializing constructor. Any exception is
        /// swallowed, so values after a failing AddValue are not written.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            try
            {
                info.AddValue("Identifier", identifier);
                info.AddValue("CANChannelNr", canChannelNr);
                info.AddValue("StartByte", startByte);
                info.AddValue("EndByte", endByte);
                info.AddValue("StartBit", startBit);
                info.AddValue("EndBit", endBit);
                info.AddValue("TriggerSettingsName", triggerSettingsName);
                info.AddValue("ModeSignalValue", modeSignalValue);
                info.AddValue("CheckModeSignal", checkModeSignal);
            }
            catch { }
        }

        public CANTriggerSettings(SerializationInfo info, StreamingContext context)
        {
            // If any read throws, the fields after it keep their initializer values ("Unnamed",
            // "0x3F2", -1). If the identifier read itself throws, DetermineIdentifier is skipped,
            // so IdentifierUInt stays 0.
            try
            {
                identifier = info.GetString("Identifier");
                // IdentifierUInt is not written by GetObjectData, so it is recomputed here from
                // the restored text.
                DetermineIdentifier();
                canChannelNr = info.GetInt32("CANChannelNr");
                startByte = info.GetByte("StartByte");
                endByte = info.GetByte("EndByte");
                startBit = info.GetByte("StartBit");
                endBit = info.GetByte("EndBit");
                triggerSettingsName = info.GetString("TriggerSettingsName");
                modeSignalValue = info.GetInt32("ModeSignalValue");
                checkModeSignal = info.GetBoolean("CheckModeSignal");
            }
            catch { }
        }
        #endregion

        #region INotifyPropertyChanged Members
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    /// <summary>
    /// Wraps the trigger list so it can be kept as one serializable value and edited through
    /// CANTriggerSettingsCollectionEditor.
    /// </summary>
    [Serializable]
    public class CANTriggerSettingsListWrapper : ISerializable
    {
        private List<CANTriggerSettings> canTriggerSettingsList = new List<CANTriggerSettings>();

        [Editor(typeof(CANTriggerSettingsCollectionEditor), typeof(UITypeEditor))]
        public List<CANTriggerSettings> CANTriggerSettingsList
        {
            get
            {
                return canTriggerSettingsList;
            }
            set
            {
                canTriggerSettingsList = value;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The list is added as one value of type List<CANTriggerSettings>; each element then
            // serializes through its own GetObjectData.
            info.AddValue("CANTriggerSettingsList", canTriggerSettingsList, canTriggerSettingsList.GetType());
        }

        public CANTriggerSettingsListWrapper()
        {
        }

        public CANTriggerSettingsListWrapper(SerializationInfo info, StreamingContext context)
        {
            try
            {
                // If the entry is missing or of another type, the exception is swallowed and the
                // list stays the empty one from the field initializer.
                canTriggerSettingsList = (List<CANTriggerSettings>)info.GetValue("CANTriggerSettingsList", canTriggerSettingsList.GetType());
            }
            catch { }
        }
    }

    public class CANTriggerSettingsCollectionEditor : CustomCollectionEditor
    {
        public CANTriggerSettingsCollectionEditor(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Shows each trigger in the collection editor by its TriggerSettingsName; any other item
        /// falls back to the base text.
        /// </summary>
        protected override string GetDisplayText(object value)
        {
            var castedValue = value as CANTriggerSettings;
            if (castedValue != null)
            {
                return castedValue.TriggerSettingsName;
            }

            return base.GetDisplayText(value);
        }
    }

    /// <summary>
    /// Turns the string property into a dropdown. ConvertTo rebuilds stringList each time it runs,
    /// and GetStandardValues returns whatever the last ConvertTo built. The choices therefore match
    /// the list as of the latest display conversion.
    /// </summary>
    public class CANTriggerSettingsListConverter : StringConverter
    {
        private string[] stringList;

        public List<CANTriggerSettings> CANTriggerSettingsList { get; set; }

        public static string EditListItem
        {
            get
            {
                // Sentinel placed last in the dropdown. The UMRRSettings.CANTriggerSettings setter
                // compares against this text to open the list editor instead of storing it.
                return "Edit List...";
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(stringList);
        }


        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // With a context, the list is taken from the UMRRSettings being edited. Without one,
            // the list last set on this converter is used.
            if (context != null)
            {
                // get CANTriggerSettingsList from parent object
                UMRRSettings settings = (UMRRSettings)context.Instance;
                CANTriggerSettingsList = settings.CANTriggerSettingsList.CANTriggerSettingsList;
            }

            if (CANTriggerSettingsList == null)
            {
                stringList = new string[] { "Error: CANTriggerSettingsList == null" };
            }
            else
            {
                // One slot per trigger plus the sentinel. The triggers 'Sync 0x2FF', '0x400
                // ModeBit0' and '0x700 ModeBit7' give four entries ending in 'Edit List...'.
                stringList = new string[CANTriggerSettingsList.Count + 1];
                int i = 0;
                foreach (CANTriggerSettings ts in CANTriggerSettingsList)
                {
                    stringList[i++] = ts.TriggerSettingsName;
                }
                stringList[i] = EditListItem;
            }

            // The converted value itself comes from StringConverter; this override only adds the
            // refresh of stringList.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Settings of the DataBlock DLL module. Each property reads and writes the inherited
    /// settingsList by key, so the key strings are the names under which values are kept and must
    /// stay unchanged.
    /// </summary>
    [Serializable]
    public class UMRRSettings : DataProSettings
    {
        /// <summary>
        /// Cached result of SelectedCANTriggerSettings. It is cleared whenever a new trigger name
        /// is stored.
        /// </summary>
        CANTriggerSettings selectedCANTriggerSettings;

        public event EventHandler DLLChosenEvent;

        [Editor(typeof(FilteredFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("DataBlock DLL")]
        [Description("Choose DLL holding DataBlockAPI with C-Core")]
        public String DataBlockDLL
        {
            get
            {
                return (String)settingsList["DataBlockDLL"];
            }
            // The path is first stored as given. When RelativeDLLPath is true, which is the
            // default, it is overwritten with its form relative to the entry assembly's location.
            // DLLChosenEvent is raised after the final value is stored.
            set
            {
                settingsList["DataBlockDLL"] = value;
                if (RelativeDLLPath)
                {
                    String relPath = FileUtil.RelativePath(Assembly.GetEntryAssembly().Location, value);
                    settingsList["DataBlockDLL"] = relPath;
                }
                if (DLLChosenEvent != null)
                    DLLChosenEvent(this, new EventArgs());
            }
        }

        [Category("DataBlock DLL")]
        [Description("Define expected minimal SW-Port delay - to be set above 0 only when using reference data of any of intermediate modules without preceding ones")]
        [Browsable(true)]
        public int MinFrameDelay
        {
            // The value read is clamped to 0..MaxFrameDelay: stored 7 with MaxFrameDelay 5 reads
            // 5, and stored -1 reads 0.
            get
            {
                CheckSettings("MinFrameDelay", 0);
                int delay = (int)settingsList["MinFrameDelay"];
                if (delay < 0)
                {
                    return 0;
                }
                else
                {
                    return ((MaxFrameDelay <= delay) ? MaxFrameDelay : delay);
                }
            }
            set
            {
                // The stored value is clamped the same way, so MaxFrameDelay has to be set first.
                // With MaxFrameDelay at 0, setting 3 stores 0; with MaxFrameDelay 5, setting 3
                // stores 3 and setting 8 stores 5.
                settingsList["MinFrameDelay"] = (0 <= value) ? ((MaxFrameDelay > value) ? value : MaxFrameDelay) : 0;
            }
        }

        [Category("DataBlock DLL")]
        [Description("Define expected maximal SW-Port delay - having no guarantee, that complete data achieved module, one has to define the max frame counter difference to trigger processing. Use 0 for not SWPort data")]
        [Browsable(true)]
        public int MaxFrameDelay
        {
            get
            {
                CheckSettings("MaxFrameDelay", 0);
                int maxdelay = (int)settingsList["MaxFrameDelay"];
                if (maxdelay < 0)
                {
                    return 0;
                }
                else
                {
                    return maxdelay;
                }
            }
            set
            {
                // Negative input is stored as 0. Lowering this later does not rewrite the stored
                // MinFrameDelay, but the MinFrameDelay getter still caps at the new maximum.
                settingsList["MaxFrameDelay"] = ((0 <= value)? value : 0);
            }
        }
        [Category("Tracking")]
        [Description("Determines whether the tracking debug data should be provided for displays")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [Browsable(true)]
        public bool TrackingDataOutputActive
        {
            get
            {
                CheckSettings("TrackingDataOutputActive", false);
                return (bool)settingsList["TrackingDataOutputActive"];
            }
            set
            {
                CheckSettings("TrackingDataOutputActive", false);
                settingsList["TrackingDataOutputActive"] = value;
            }
        }
        [Category("Tracking")]
        [Description("For distinction if calculated output wants to be compared")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [Browsable(true)]
        public int CoreID
        {
            get
            {
                CheckSettings("CoreID", 0);
                return (int)settingsList["CoreID"];
            }
            set
            {
                CheckSettings("CoreID", 0);
                settingsList["CoreID"] = value;
            }
        }
        [Category("DataBlock DLL")]
        [Description("In case of new file event this value will be send to datablock telling which modules need to be reset before next processing")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [DisplayName("Reset Command")]
        [Browsable(true)]
        public String ResetCommandString
        {
            get
            {
                // The default '0xFFFFFFFF' is kept as text; ResetCommand holds the parsed number.
                CheckSettings("ResetCommand", "0xFFFFFFFF");
                return (String)settingsList["ResetCommand"];
            }
            set
            {
                CheckSettings("ResetCommand", "0xFFFFFFFF");
                settingsList["ResetCommand"] = value;
                // The parsed value is cached in ResetCommand and not in settingsList. Until it is
                // set, ResetCommand parses the stored string.
                ResetCommand = (uint)SmartFrame.App.Manager.HelperMethods.Instance.ParseToInt(value);
            }
        }
        /// <summary>
        /// Stays null until a setter of ResetCommandString or ResetCommand runs. Setting
        /// ResetCommand directly does not change the stored text, so the two can differ.
        /// </summary>
        private uint? resetCommand;
        [Browsable(false)]
        public uint ResetCommand
        {
            get { return resetCommand ?? (uint)SmartFrame.App.Manager.HelperMethods.Instance.ParseToInt(ResetCommandString); }
            set { resetCommand = value; }
        }
        [Category("DataBlock DLL")]
        [Description("Determines the network ID of the data block. -1 to avoid overwriting the value.")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [Browsable(true)]
        public short NetworkID
        {
            get
            {
                // The default is cast to short because the getter unboxes with (short). A boxed
                // int under this key would make that cast throw InvalidCastException.
                CheckSettings("NetworkID", (short)-1);
                return (short)settingsList["NetworkID"];
            }
            set
            {
                CheckSettings("NetworkID", (short)-1);
                settingsList["NetworkID"] = value;
                NotifyPropertyChanged("NetworkID");
            }
        }

        [Category("DataBlock DLL")]
        [Description("Determines whether path to DataBlockDLL should be saved relative or absolut")]
        public bool RelativeDLLPath
        {
            get
            {
                // A missing key defaults to true, so DataBlockDLL paths are made relative unless
                // this is switched off.
                if (!settingsList.ContainsKey("RelativeDLLPath"))
                {
                    settingsList.Add("RelativeDLLPath", true);
                }
                return (bool)settingsList["RelativeDLLPath"];
            }
            set
            {
                if (!settingsList.ContainsKey("RelativeDLLPath"))
                {
                    settingsList.Add("RelativeDLLPath", true);
                }
                settingsList["RelativeDLLPath"] = value;
            }
        }

        [Browsable(false)]
        public int SensorID
        {
            get
            {
                // Probe1 maps to 0 and Probe2 maps to 1.
                return (int)Probe == 0 ? 0 : 1;
            }
        }

        [Category("DataBlock DLL")]
        [Description("Only rawdata blocks that were captured on the selected probe will be processed")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [Browsable(true)]
        public ProbeIDs Probe
        {
            get
            {
                // An older 'SensorID' entry decides the probe through AddProbeID. When neither key
                // exists, Probe1 is added.
                if (!(settingsList.ContainsKey("Probe")))
                {
                    if (settingsList.ContainsKey("SensorID"))
                    {
                        AddProbeID();
                    }
                    else
                    {
                        settingsList.Add("Probe", ProbeIDs.Probe1);
                    }
                }
                return (ProbeIDs)settingsList["Probe"];
            }
            set
            {
                if (!(settingsList.ContainsKey("Probe")))
                {
                    AddProbeID();
                }
                settingsList["Probe"] = value;
                // SensorID is derived from Probe, so its change is announced here.
                NotifyPropertyChanged("SensorID");
            }
        }
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA, SFAppType.VPP })]
        [Browsable(true)]
        [Description("Determines the data that fills the heatmap during processing")]
        public SmartFrame.Modules.DataPro.UMRR.E_HEATMAP_TYPE HeatmapType
        {
            get
            {
                // Stored as int, because the setter casts to int. The getter casts the boxed value
                // back to the enum, and the default 1 is an int too.
                CheckSettings("HeatmapType", 1);
                return (SmartFrame.Modules.DataPro.UMRR.E_HEATMAP_TYPE)settingsList["HeatmapType"];
            }
            set
            {
                CheckSettings("HeatmapType", 1);
                settingsList["HeatmapType"] = (int)value;
                NotifyPropertyChanged("HeatmapType");
            }
        }

        /// <summary>
        /// Maps a SensorID of 1 to Probe2 and any other value to Probe1. Both callers check first
        /// that 'Probe' is absent before this Add runs.
        /// </summary>
        private void AddProbeID()
        {
            if ((int)settingsList["SensorID"] == 1)
            {
                settingsList.Add("Probe", ProbeIDs.Probe2);
            }
            else
            {
                settingsList.Add("Probe", ProbeIDs.Probe1);
            }
        }

        [Category("DataBlock DLL")]
        [Description("Determines if the processing of the C-core should be deactivated during recording.")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [Browsable(true)]
        public bool DoNotProcessWhileRecording
        {
            get
            {
                CheckSettings("DoNotProcessWhileRecording", false);
                return (bool)settingsList["DoNotProcessWhileRecording"];
            }
            set
            {
                CheckSettings("DoNotProcessWhileRecording", false);
                settingsList["DoNotProcessWhileRecording"] = value;
            }
        }
        [Category("Process Trigger")]
        [Description("Determines if the start of the data should be cause by a rawdata or candata message")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [Browsable(true)]
        public ProcessTriggerModes ProcessTriggerMode
        {
            get
            {
                CheckSettings("ProcessTriggerMode", ProcessTriggerModes.RawData);
                return (ProcessTriggerModes)settingsList["ProcessTriggerMode"];
            }
            set
            {
                CheckSettings("ProcessTriggerMode", ProcessTriggerModes.RawData);
                settingsList["ProcessTriggerMode"] = value;
            }
        }
        [Description("Determines if a 0x2ff message should be send before processing.")]
        [Browsable(true)]
        public bool SendSyncBeforeProcessing
        {
            get
            {
                CheckSettings("SendSyncBeforeProcessing", false);
                return (bool)settingsList["SendSyncBeforeProcessing"];
            }
            set
            {
                CheckSettings("SendSyncBeforeProcessing", false);
                settingsList["SendSyncBeforeProcessing"] = value;
            }
        }
        [Category("Process Trigger")]
        [Description("Determines the CAN-message that should trigger the data processing in case of ProcessTriggerMode is set to CANData")]
        [SFPropertyAccessControl(NotAllowedAppTypes = new SFAppType[] { SFAppType.SFGEGMA })]
        [Browsable(true)]
        [TypeConverter(typeof(CANTriggerSettingsListConverter))]
        public string CANTriggerSettings
        {
            get
            {
                CheckSettings("CANTriggerSettings", string.Empty);
                return (string)settingsList["CANTriggerSettings"];
            }
            // Choosing the 'Edit List...' sentinel opens a modal PropertyEditor on the trigger
            // list wrapper and leaves the stored name unchanged. Any other value is stored and
            // drops the cached selection, so SelectedCANTriggerSettings resolves it again.
            set
            {
                CheckSettings("CANTriggerSettings", string.Empty);
                if (value == CANTriggerSettingsListConverter.EditListItem)
                {
                    SmartFrame.App.Forms.PropertyEditor propertyEditor = new SmartFrame.App.Forms.PropertyEditor();
                    propertyEditor.EnableImportExport(false);
                    if (propertyEditor.SetPropertyObject(CANTriggerSettingsList))
                    {
                        propertyEditor.ShowDialog();
                    }
                }
                else
                {
                    settingsList["CANTriggerSettings"] = value;
                    selectedCANTriggerSettings = null;
                }
            }
        }

        [Browsable(false)]
        public CANTriggerSettingsListWrapper CANTriggerSettingsList
        {
            get
            {
                // Creates the default trigger list on first access.
                CheckCANTriggerSettings();
                return (CANTriggerSettingsListWrapper)settingsList["CANTriggerSettingsList"];
            }
            set
            {
                CheckCANTriggerSettings();
                settingsList["CANTriggerSettingsList"] = value;
            }
        }

        [Browsable(false)]
        public CANTriggerSettings SelectedCANTriggerSettings
        {
            // Resolves the stored name to a trigger on the first call after a change; when names
            // repeat, the first match wins. If no name matches, the first trigger is chosen and
            // its name written back, so a stored 'Old' with the default list selects 'Sync 0x2FF'.
            // Returns null when the list is null or empty.
            get
            {
                if (selectedCANTriggerSettings == null)
                {
                    if (CANTriggerSettingsList.CANTriggerSettingsList != null)
                    {
                        if (CANTriggerSettingsList.CANTriggerSettingsList.Count > 0)
                        {
                            bool set = false;
                            foreach (CANTriggerSettings canTriggerSettings in CANTriggerSettingsList.CANTriggerSettingsList)
                            {
                                if (canTriggerSettings.TriggerSettingsName == CANTriggerSettings)
                                {
                                    selectedCANTriggerSettings = canTriggerSettings;
                                    set = true;
                                    break;
                                }
                            }
                            if (!set)
                            {
                                selectedCANTriggerSettings = CANTriggerSettingsList.CANTriggerSettingsList[0];
                                settingsList["CANTriggerSettings"] = selectedCANTriggerSettings.TriggerSettingsName;
                            }
                        }
                    }
                }
                return selectedCANTriggerSettings;
            }
        }

        /// <summary>
        /// Creates the three default triggers when no list is stored yet. An older
        /// 'CANDataTriggerIdentifier' value is matched against their Identifier strings, so '0x400'
        /// selects '0x400 ModeBit0'. With no match or no old key, the first trigger is selected.
        /// </summary>
        private void CheckCANTriggerSettings()
        {
            if (!settingsList.ContainsKey("CANTriggerSettingsList"))
            {
                CANTriggerSettingsListWrapper canTriggerSettingsListWrapper = new CANTriggerSettingsListWrapper();
                canTriggerSettingsListWrapper.CANTriggerSettingsList = new List<CANTriggerSettings>();
                canTriggerSettingsListWrapper.CANTriggerSettingsList.Add(new CANTriggerSettings("Sync 0x2FF", "0x2FF"));
                canTriggerSettingsListWrapper.CANTriggerSettingsList.Add(new CANTriggerSettings("0x400 ModeBit0", "0x400", 0, 0, 0, 0, 0));
                canTriggerSettingsListWrapper.CANTriggerSettingsList.Add(new CANTriggerSettings("0x700 ModeBit7", "0x700", 0, 7, 7, 0, 0));
                settingsList["CANTriggerSettingsList"] = canTriggerSettingsListWrapper;

                bool set = false;
                if (settingsList.ContainsKey("CANDataTriggerIdentifier"))
                {
                    foreach (CANTriggerSettings canTriggerSettings in canTriggerSettingsListWrapper.CANTriggerSettingsList)
                    {
                        // Compares text, not parsed values, so '0x2ff' would not match '0x2FF'.
                        if (canTriggerSettings.Identifier == settingsList["CANDataTriggerIdentifier"].ToString())
                        {
                            // Goes through the property setter, which stores the name and clears
                            // the cached selection.
                            CANTriggerSettings = canTriggerSettings.TriggerSettingsName;
                            set = true;
                            break;
                        }
                    }
                }
                if (!set)
                {
                    if (canTriggerSettingsListWrapper.CANTriggerSettingsList.Count > 0)
                    {
                        CANTriggerSettings = canTriggerSettingsListWrapper.CANTriggerSettingsList[0].TriggerSettingsName;
                    }
                }
            }
        }

        /// <summary>
        /// Calls the base first. It then sets the name to '${ModuleName}' only when the name is
        /// null or whitespace, and the color to LightCyan only when it is Color.Empty, so values
        /// already present are kept.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            moduleType = "DataPro";

            String initName = settingsList["Name"] as String;
            if (String.IsNullOrWhiteSpace(initName))
            {
                settingsList["Name"] = "${ModuleName}";
            }

            System.Drawing.Color backcolor = (System.Drawing.Color)settingsList["ModuleRectColor"];
            if (backcolor == System.Drawing.Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.LightCyan;
            }

            description = "Process rawdata with DSP source code (Wrapper for datablock)";
            DataProcessingTrigger = SmartFrame.App.Module.UpdateViewBy.NewDataEvent;
        }

        /// <summary>
        /// DataBlockDLL starts as an empty string.
        /// </summary>
        public UMRRSettings()
        {
            SetDLLInfo();
            settingsList.Add("DataBlockDLL", "");
        }

        /// <summary>
        /// SetDLLInfo runs on this instance's own list first; afterwards the list from
        /// moduleSettings is assigned through the SettingsList property.
        /// </summary>
        public UMRRSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();
            this.SettingsList = moduleSettings.SettingsList;
        }

        /// <summary>
        /// Appends eight interface entries in a fixed order: input, output, input, then five
        /// outputs. Each entry's position in InterfaceInfoList is its index, so reordering shifts
        /// every later one.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));     
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }

        /// <summary>
        /// Probe1 is 0 and Probe2 is 1, which is what SensorID reports.
        /// </summary>
        public enum ProbeIDs { Probe1, Probe2 }
        public enum ProcessTriggerModes { RawData, CANData }
    }

    /// <summary>
    /// Modal file picker for DataBlockDLL, limited to *.dll files.
    /// </summary>
    class FilteredFileNameEditor : System.Drawing.Design.UITypeEditor
    {
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// One dialog per editor instance, so its state carries over between edits.
        /// </summary>
        OpenFileDialog ofd = new OpenFileDialog();

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // An empty current value leaves InitialDirectory as it was. Otherwise the dialog opens
            // in the absolute form of the stored path's directory, which may be relative.
            if (value.ToString() != "")
            {
                ofd.InitialDirectory = FileUtil.GetAbsolutePath(Path.GetDirectoryName(value.ToString()), true);
            }
            ofd.Filter = "DataBlockAPI-Dll (*.dll)|*.dll";
            // On cancel the base result is returned, and UITypeEditor's base returns the value
            // unchanged.
            if (ofd.ShowDialog() == DialogResult.OK)
                return ofd.FileName;
            else
                return base.EditValue(context, provider, value);
        }
    }
}
