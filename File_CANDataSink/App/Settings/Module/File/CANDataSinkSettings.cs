using SmartFrame.App.Settings.Module.File;
using SmartFrame.App.Settings.Module;
using System.Collections.Generic;
using System.ComponentModel;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Modules.File.CANDataSink;
using SmartFrame.Modules.File.CANDataSink.Properties;
using SmartFrame.Basic;
using System;
using System.Linq;
using SmartFrame.App.Forms;
using System.Collections;
using System.Drawing.Design;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace SmartFrame.App.Settings.Module.File

{
    /// <summary> Settings class for the <see cref="CANDataSink.CANDataSink"/> class. </summary>
    /// <seealso cref="SmartFrame.App.Settings.Module.ModuleSettings" />
    [Serializable]
    public class CANDataSinkSettings : FileSinkSettings
    {

        /// <summary> {@inheritdoc} </summary>
        protected override void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            base.NotifyPropertyChanged(info);

            // RecordingFileFormat is derived from RecordingDataFormat, so a change to the data
            // format also raises a change for the file format, and bound views refresh both.
            if ("RecordingDataFormat" == info)
            {
                base.NotifyPropertyChanged(nameof(RecordingFileFormat));
            }

        }

        /// <summary> {@inheritdoc} </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            // A default is filled in only when no name is set yet, so a chosen name is kept.
            if (string.IsNullOrWhiteSpace(Name))
                Name = "${File_CANDataSink}";

            // The cast throws if the entry is missing or is not a Color. Only the empty color is
            // replaced, so a chosen color is kept.
            if (Color.Empty == (Color)settingsList["ModuleRectColor"])
            {
                settingsList["ModuleRectColor"] = Color.Azure;
            }

            description = $"Save CanData to File (.dr2/.drx)";
        }

        /// <summary> Default constructor. </summary>
        public CANDataSinkSettings()
        {
            this.SetDLLInfo();
        }

        /// <summary> Copy constructor. </summary>
        /// <param name="moduleSettings"> The old ModuleSettings holding all information.</param>
        public CANDataSinkSettings(ModuleSettings moduleSettings)
        {
            this.SetDLLInfo();
            this.SettingsList = moduleSettings.SettingsList;

            // Only the getter's side effect matters here; the value is discarded.
            var dummy = RecordingTrigger;
        }

        #region Public properties

        /// <summary> RecordCommands category</summary>
        private const string RecordCommandsCategory = "RecordCommands";

        /// <summary> Recording category</summary>
        private const string RecordingCategory = "Recording";

        /// <summary> The commands that can be sent by record. </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSinkSettings), RecordCommandsCategory,
 
             group: "CommandsToSendByRecord",
             TypeConverter = typeof(System.Drawing.Design.UITypeEditor),
             NotAllowedAppTypes = new []{ SFAppType.Guard,  SFAppType.GuardOld, SFAppType.Master, SFAppType.GuardHw, SFAppType.CanGatewayHwRcu},
             Editor = typeof(SMSCommandToSendCollectionEditor))]
        [PropertyOrder(43)]
        public List<SMSCommandToSend> CommandsToSendByRecord
        {
            get => GetValue(new List<SMSCommandToSend>());
            set => SetValue(value);
        }

        /// <summary> The scenarios that can be sent by record. </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSinkSettings), RecordCommandsCategory,
 
             group: "ScenariosToSendByRecord",
             TypeConverter = typeof(System.Drawing.Design.UITypeEditor),
             NotAllowedAppTypes = new[] { SFAppType.Guard, SFAppType.GuardOld, SFAppType.Master, SFAppType.GuardHw, SFAppType.CanGatewayHwRcu },
             Editor = typeof(ScenariosCollectionEditor))]
        [PropertyOrder(44)]
        public List<SMSScenarios> ScenariosToSendByRecord
        {
            get
            {
                // Reading this property rebuilds the shared dropdown list from scratch: the
                // no-commands entry first, then each scenario name once. Duplicate names collapse
                // into one entry, and names of removed scenarios disappear.
                var scenarios = GetValue(new List<SMSScenarios>());
                // get all used scenario names into the list used by ScenarioNameConverter
                ScenarioNameConverter.ScenarioNames.Clear();
                ScenarioNameConverter.ScenarioNames.Add(Resources.sendNoCommands);
                foreach (var scenario in scenarios)
                {
                    if (!ScenarioNameConverter.ScenarioNames.Contains(scenario.ScenariosName)) 
                        ScenarioNameConverter.ScenarioNames.Add(scenario.ScenariosName);
                }
                return scenarios;
            }
            set => SetValue(value);
        }
#pragma warning disable 
        // variations must be declared AFTER referenced list setting  e.g.:  ScenariosToSendByRecord
        // otherwise some values will be not available

        /// <summary> The name of the selected scenario to send by record. </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSinkSettings), RecordCommandsCategory,
             group: "SendRecordCommands", NotAllowedAppTypes = new []{ SFAppType.GuardHw,  SFAppType.CanGatewayHwRcu }, 
             TypeConverter = typeof(ScenarioNameConverter))]
        [PropertyOrder(42)]

        public string SendRecordCommands
        {
            // A missing or non-string stored value is repaired to the no-commands entry and
            // written back, so later reads see the repaired value.
            get
            {
                // safes 
                if (!settingsList.ContainsKey(nameof(SendRecordCommands)))
                    settingsList.Add(nameof(SendRecordCommands), Resources.sendNoCommands);

                if (!(settingsList[nameof(SendRecordCommands)] is string))
                    settingsList[nameof(SendRecordCommands)] = Resources.sendNoCommands;

                // get all used scenario names into the list used by ScenarioNameConverter
                 ScenarioNameConverter.ScenarioNames.Clear();
                ScenarioNameConverter.ScenarioNames.Add(Resources.sendNoCommands);
                // The list is read straight from settingsList, not through
                // ScenariosToSendByRecord. The cast throws if that entry holds anything other than
                // a List<SMSScenarios>.
                if (settingsList.ContainsKey(nameof(ScenariosToSendByRecord)))
                {
                    foreach (SMSScenarios scenario in (List<SMSScenarios>)settingsList[nameof(ScenariosToSendByRecord)])
                    {
                        if (!ScenarioNameConverter.ScenarioNames.Contains(scenario.ScenariosName))
                            ScenarioNameConverter.ScenarioNames.Add(scenario.ScenariosName);
                    }
                }
                // The returned name may no longer be in the dropdown list, for example after its
                // scenario was renamed or deleted; nothing here resets it.
                return (string)settingsList[nameof(SendRecordCommands)]; 

            }
            set
            {
                // This writes settingsList directly and raises the change itself instead of going
                // through SetValue.
                settingsList[nameof(SendRecordCommands)] = value;
                NotifyPropertyChanged(nameof(SendRecordCommands));
            }
        }



        /// <summary> Ask for debug settings. </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSinkSettings), RecordCommandsCategory,
        group:"AskForDebugData", NotAllowedAppTypes = new []{ SFAppType.GuardHw,  SFAppType.CanGatewayHwRcu }, TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        [PropertyOrder(40)]

        public bool AskForDebugData
        {
            get => GetValue(false);
            set => SetValue(value);
        }
#pragma warning restore 
        /// <summary> Should the selected Command be sent only when the CANCHoral sensor is running.  </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSinkSettings), RecordCommandsCategory,
        group: "CheckSensor", NotAllowedAppTypes = new[] { SFAppType.GuardHw, SFAppType.CanGatewayHwRcu })]
        [ReadOnly(false)]
        [PropertyOrder(41)]
        public bool CheckSensorOnSendRecordCommands
        { 
            get => GetValue(false);
            set => SetValue(value);
        }

        // List<(senderId, receiverId, messageRelevant)
        [Browsable(false), ReadOnly(false)]
        internal IDictionary<int, List<Tuple<int, int, bool>>> SendRecordCommandsTo { get; private set; } = new Dictionary<int, List<Tuple<int, int, bool>>>();


        /// <summary> Add SendRecordCommandsTo from a new CANDataSink.CAN_Settings. </summary>
        internal void UpdateRecordCommands(IDictionary<int, List<Tuple<int, int, bool>>> newSet)
        {
            // A null set is ignored and leaves the current map unchanged.
            if (newSet == null)
                return;

            // Merges by key. For a known key, each incoming tuple removes the first existing entry
            // with the same sender and receiver, and then all incoming tuples are appended.
            // Example: [(1,2,true),(3,4,false)] merged with [(1,2,false)] gives
            // [(3,4,false),(1,2,false)].
            foreach (var pair in newSet)
            {
                // exists already
                if (SendRecordCommandsTo.ContainsKey(pair.Key))
                {
                    var list = SendRecordCommandsTo[pair.Key];
                    foreach (var tin in pair.Value)
                    {
                        foreach (var tout in list)
                        {
                            if (tout.Item1 == tin.Item1 && tout.Item2 == tin.Item2)
                            {
                                // Removing inside the foreach works only because the break leaves
                                // the loop at once and the enumerator is never used again.
                                SendRecordCommandsTo[pair.Key].Remove(tout);
                                break;
                            }
                        }
                    }
                    SendRecordCommandsTo[pair.Key].AddRange(pair.Value);
                }
                else
                {
                    // This stores the caller's list by reference, so later merges into this key
                    // also change the caller's list.
                    SendRecordCommandsTo[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary> Type of the recording file. </summary>
        public enum FileFormat
        {
            /// <summary> Default CanHistory. </summary>
            DR2,
            /// <summary> Extended format of DR2 with Meta info in file and advanced analysis.</summary>
            DRX
        }

        /// <summary> Type of the recording file. </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum DRXDataFormat
        {
            /// <summary> Extended format of DR2 with Meta info in file and advanced analysis.</summary>
            Normal,
            /// <summary> Extended format with additional Meta info. The Recorder Port can be set for each sensor </summary>
            ExtendedPortRec
        }


        /// <summary> The <see cref="FileFormat"/> selected. Depends on <see cref="RecordingDataFormat"/>  </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSinkSettings), RecordingCategory, group: "RecordingFileFormat")]
        [PropertyOrder(20)]
        public FileFormat RecordingFileFormat
        {
            // Any data format other than Normal always reads back as DRX, whatever is stored. The
            // stored file format is only used for Normal, and the setter still stores what it is
            // given.
            get => RecordingDataFormat == DRXDataFormat.Normal 
                 ? GetValue(FileFormat.DR2) : FileFormat.DRX;
            set => SetValue(value);
        }

        /// <summary> The <see cref="DRXDataFormat"/> selected. </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANDataSinkSettings), RecordingCategory, group: "RecordingDataFormat")]
        [PropertyOrder(21)]
        public DRXDataFormat RecordingDataFormat
        {
            get => GetValue(DRXDataFormat.Normal);
            set => SetValue(value);
        }

        #endregion

        /// <inheritdoc/>
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).AddRange(new[]
                {
                    // Input (CAN-Data)
                    new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input),
                    new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output),
                    new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input)
                });
        }

    }
}
