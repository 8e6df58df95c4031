/*
 * Holds the settings of a module that saves raw data to a file. Each property reads and writes the
 * inherited settingsList dictionary, and carries attributes that place it in a category and order
 * in the property grid. Reading ScenariosToSendByRecord rebuilds the static
 * ScenarioNameConverter.ScenarioNames list, which then supplies the dropdown choices for
 * SendRecordCommands. So that dropdown shows the scenarios as they were at the last read. Both
 * constructors call SetDLLInfo to set the description and to fill a default name and rectangle
 * color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using SmartFrame.App.Settings.Module;
using SmartFrame.Modules.File.RawDataSink;
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Module.App;
using System.Windows.Forms;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings;
using Microsoft.CSharp;

namespace SmartFrame.App.Settings.Module.File
{
    [Serializable]
    public class RawDataSinkSettings : FileSinkSettings
    {
        /// <summary>
        /// Category keys that group the record-command properties and the cycle-timeout properties
        /// in the grid.
        /// </summary>
        private const string RecordCommandsCategory = "RecordCommands";
        private const string CyclesTimingCategory = "RecordingCyclesTiming";

        [HMIProperty(BrowsableMode.Always, typeof(RawDataSinkSettings), RecordCommandsCategory, nameof(CommandsToSendByRecord), nameof(CommandsToSendByRecord), TypeConverter = typeof(System.Drawing.Design.UITypeEditor), NotAllowedAppTypes = new SFAppType[] { SFAppType.Server, SFAppType.Healthy, SFAppType.FuncTest, SFAppType.MEVEA }, Editor = typeof(SMSCommandToSendCollectionEditor))]
        [PropertyOrder(43)]
        public List<SMSCommandToSend> CommandsToSendByRecord
        {
            // The stored key is "CommandsToSendByStartRecord", not the property name, so the
            // getter and setter must keep using that same key.
            get => GetValue<List<SMSCommandToSend>>(new List<SMSCommandToSend>(), "CommandsToSendByStartRecord");
            set => SetValue(value, "CommandsToSendByStartRecord");
        }

        [HMIProperty(BrowsableMode.Always, typeof(RawDataSinkSettings), RecordCommandsCategory, nameof(ScenariosToSendByRecord), nameof(ScenariosToSendByRecord), TypeConverter = typeof(System.Drawing.Design.UITypeEditor), NotAllowedAppTypes = new SFAppType[] { SFAppType.Server, SFAppType.Healthy, SFAppType.FuncTest, SFAppType.MEVEA }, Editor = typeof(ScenariosCollectionEditor))]
        [PropertyOrder(44)]
        public List<SMSScenarios> ScenariosToSendByRecord
        {
            get
            {
                List<SMSScenarios> _ScenariosToSendByRecord = GetValue<List<SMSScenarios>>(new List<SMSScenarios>(), nameof(ScenariosToSendByRecord));
                // Rebuilds the shared static list on every read: first it is cleared, then the
                // sendNoCommands entry goes first, then each scenario name is added once. For
                // example, scenarios A, B, A give [sendNoCommands, A, B].
                ScenarioNameConverter.ScenarioNames.Clear();
                ScenarioNameConverter.ScenarioNames.Add(SmartFrame.Modules.File.RawDataSink.Properties.Resources.sendNoCommands);
                foreach (SMSScenarios scenario in _ScenariosToSendByRecord)
                {
                    if (!ScenarioNameConverter.ScenarioNames.Contains(scenario.ScenariosName))
                    {
                        ScenarioNameConverter.ScenarioNames.Add(scenario.ScenariosName);
                    }
                }
                return _ScenariosToSendByRecord;
            }
            set => SetValue(value, nameof(ScenariosToSendByRecord));
        }

        [HMIProperty(BrowsableMode.Always, typeof(RawDataSinkSettings), RecordCommandsCategory, nameof(SendRecordCommands), nameof(SendRecordCommands), TypeConverter = typeof(ScenarioNameConverter), NotAllowedAppTypes = new SFAppType[] { SFAppType.Server, SFAppType.Healthy, SFAppType.FuncTest, SFAppType.MEVEA })]
        [PropertyOrder(42)]
        public string SendRecordCommands
        {
            get
            {
                // Seeds "SendNoCommands" when the key is absent, so the indexer read below has an
                // entry to return.
                if (!settingsList.ContainsKey(nameof(SendRecordCommands)))
                {
                    settingsList.Add(nameof(SendRecordCommands), "SendNoCommands");
                }
                // A stored value that is not a string is replaced with "SendNoCommands", so the
                // cast below always gets a string.
                if(!(settingsList[nameof(SendRecordCommands)] is string))
                {
                    settingsList[nameof(SendRecordCommands)] = "SendNoCommands";
                }
                return (string)settingsList[nameof(SendRecordCommands)];         
            }
            set
            {
                // Makes sure the key exists before overwriting it, then raises the change
                // notification for the grid.
                if (!settingsList.ContainsKey(nameof(SendRecordCommands)))
                {
                    settingsList.Add(nameof(SendRecordCommands), "SendNoCommands");
                }          
                settingsList[nameof(SendRecordCommands)] = value;
                NotifyPropertyChanged(nameof(SendRecordCommands)); 
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RawDataSinkSettings), CyclesTimingCategory, nameof(TimeOutForSensorCycle), nameof(TimeOutForSensorCycle))]
        [PropertyOrder(50)]
        public uint TimeOutForSensorCycle
        {
            // Uses 250 as the default when nothing is stored.
            get => GetValue<uint>(250, () => TimeOutForSensorCycle);
            // Clamps to a minimum of 30: 20 is stored as 30, and 31 is stored as 31.
            set => SetValue(((30 < value) ? value : 30), () => TimeOutForSensorCycle);
        }

        [HMIProperty(BrowsableMode.Always, typeof(RawDataSinkSettings), CyclesTimingCategory, nameof(TimeOutForAuxCycle), nameof(TimeOutForAuxCycle))]
        [PropertyOrder(51)]
        public uint TimeOutForAuxCycle
        {
            // Uses 2000 as the default when nothing is stored.
            get => GetValue<uint>(2000, () => TimeOutForAuxCycle);
            // Clamps to a minimum of 100: 50 is stored as 100, and 150 is stored as 150.
            set => SetValue(((100 < value) ? value : 100), () => TimeOutForAuxCycle);
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            description = "Save RawData to File (.umrr)";
            // A Name that is missing, blank or not a string (the "as" gives null) is replaced with
            // "File_RawDataSink".
            if (string.IsNullOrWhiteSpace(settingsList[nameof(Name)] as string))
            {
                settingsList[nameof(Name)] = "File_RawDataSink";
            }
            // This expects the entry to hold a Color; Color.Empty is replaced with Azure.
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.Azure;
            }
        }

        public RawDataSinkSettings()
        {
            SetDLLInfo();
        }

        /// <summary>
        /// SetDLLInfo runs before settingsList is replaced, so its defaults go into the list
        /// present at that moment, not into moduleSettings.SettingsList.
        /// </summary>
        public RawDataSinkSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();
            settingsList = moduleSettings.SettingsList;
        }

        /// <summary>
        /// Appends an Input interface and a UMRR_Data interface to the list stored under
        /// "InterfaceInfoList", which must already be a List&lt;DataInterfaceInfo&gt;.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.UMRR_Data));
        }
    }
}
