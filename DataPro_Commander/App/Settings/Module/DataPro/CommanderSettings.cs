/*
 * Holds the Commander module's persisted settings: a dictionary of named commands, a dictionary of
 * named sequences that refer to commands by name, and the configuration, batch-timing and logging
 * values shown in the property grid. Most values live in the inherited settingsList and are read
 * and written through GetValue/SetValue. The logging flags, the bus-inactivity check and the UATv4
 * packet limit are held by CommandUtil and copied into settingsList. TakeoverBatchHelperParameter
 * pushes stored values into CommandUtil, and SettingsPersistance pulls CommandUtil's current
 * values back into settingsList before saving. ManagerMutex is created first in both constructors
 * and serialises access to the named dictionaries and the lookups over them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Settings persistance for CommandModule visible in SFProperty grid
    /// </summary>
    /// <remarks>Saved in the desktop as a plain ModuleSettings (its settings list).</remarks>
    [Serializable]
    public class CommanderSettings : DataProSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Category names for the grid attributes below; catConfiguration is also passed to the
        /// HMIProperty on IgnoreInactiveBus, although that property sits in the batch region.
        /// </summary>
        internal const string catConfiguration = "Configuration";
        internal const string catBatchConfiguration = "Batch Read/Write settings";
        internal const string catLogging = "Command Logging";

        #region SFCommand Named Commands

        /// <summary>
        /// Name of property NamedCommands
        /// </summary>
        public const string propNamedCommands = "NamedCommands";
        [SFPropertyAccessControl(NotAllowedAppTypes = new[] { SFAppType.AppGeneric, SFAppType.AppConsole, SFAppType.AppSilent, SFAppType.AppWindow, SFAppType.AppWindowTaskBar })]
        [DisplayName("Named Commands")]
        [Description("Individual Commands managed in Commander Module")]
        [Browsable(false)]
        public ObservableDictionary<string, SmartFrame.Modules.View.SMSCommand.SMSCommand> NamedCommands
        {
            // The getter takes no lock; the lambda builds an empty dictionary as the fallback that
            // @get may use for propNamedCommands.
            get { return @get<ObservableDictionary<string, SmartFrame.Modules.View.SMSCommand.SMSCommand>>(propNamedCommands, () => new ObservableDictionary<string, SmartFrame.Modules.View.SMSCommand.SMSCommand>()); }
            // The whole dictionary is replaced under ManagerMutex, so the swap cannot interleave
            // with NameDefined, CommandUsed or CheckValidSequence, which look up or iterate under
            // the same lock.
            set { lock (ManagerMutex) { @set(propNamedCommands, value); } }
        }

        /// <summary>
        /// Name of property propNamedSequences
        /// </summary>
        public const string propNamedSequences = "NamedSequences";
        [SFPropertyAccessControl(NotAllowedAppTypes = new[] { SFAppType.AppGeneric, SFAppType.AppConsole, SFAppType.AppSilent, SFAppType.AppWindow, SFAppType.AppWindowTaskBar })]
        [DisplayName("Named Sequences")]
        [Description("Collection of NamedCommands which can be send in one BatchProcess")]
        [Browsable(false)]
        public ObservableDictionary<string, SMSCommandSequence> NamedSequences
        {
            // Same pattern as NamedCommands, keyed by sequence name.
            get { return @get<ObservableDictionary<string, SMSCommandSequence>>(propNamedSequences, () => new ObservableDictionary<string, SMSCommandSequence>()); }
            set { lock (ManagerMutex) { @set(propNamedSequences, value); } }
        }

        /// <summary>
        /// Check if command or commandsequence name is defined
        /// </summary>
        public bool NameDefined(string name)
        {
            // A name counts as defined if it is a key in either dictionary, so commands and
            // sequences share one name space here; for example, a name defined only as a sequence
            // still returns true.
            lock (ManagerMutex)
                return NamedCommands.ContainsKey(name) || NamedSequences.ContainsKey(name);
        }

        /// <summary>
        /// Check if command is used in a sequence
        /// </summary>
        public bool CommandUsed(string name)
        {
            lock (ManagerMutex)
            {
                // Null, empty or whitespace names return false without scanning anything.
                if (!String.IsNullOrWhiteSpace(name))
                {
                    // Scans every item of every sequence and stops at the first item whose
                    // CommandName equals name. Object.Equals compares the strings by value,
                    // case-sensitively, and tolerates a null CommandName. With no sequences the
                    // loop does nothing and false is returned.
                    foreach (SMSCommandSequence sequence in NamedSequences.Values)
                        foreach (SMSSequenceItem item in sequence.Commands)
                            if (Object.Equals(name, item.CommandName))
                                return true;
                }
                return false;
            }
        }

        /// <summary>
        /// check valid given command(sequence" not valid if contains a command name that is not defined
        /// </summary>
        public bool CheckValidSequence(List<SMSSequenceItem> commands)
        {
            // Every item's CommandName must be defined as a command or a sequence. NameDefined
            // takes ManagerMutex again, which a C# lock allows on the same thread. The first
            // undefined name returns false, and an empty list returns true.
            lock (ManagerMutex)
            {
                foreach (SMSSequenceItem command in commands)
                    if (!NameDefined(command.CommandName))
                        return false;
                return true;
            }
        }
        #endregion // SFCommand Named Commands

        #region Configuration
        /// <summary>
        /// send frames to a CAN Analyzer? true, in most cases
        /// </summary>
        [Browsable(false)]
        public bool SendCANData { get { return true; } set { } }

        /// <summary>
        /// Wait For Device Info - Ignore inactive Buses
        /// </summary>
        [Category(catConfiguration)]
        [LocalizableDisplayName("CheckInactive", typeof(CommanderSettings))]
        [LocalizableDescription("CheckInactive", typeof(CommanderSettings))]
        [Browsable(true)]
        public bool CheckInactive 
        { 
            // The value is held by CommandUtil.CheckBusDeviceInactive, so the getter reflects
            // whatever CommandUtil currently holds, including changes made elsewhere.
            get
            {
                return SmartFrame.Modules.View.SMSCommand.CommandUtil.CheckBusDeviceInactive; // get value via CommandUtil instance
            }
            set
            {
                // The value is stored under the key CheckBusDeviceInactive rather than the
                // property name, because that is the key TakeoverBatchHelperParameter reads back.
                settingsList["CheckBusDeviceInactive"] = value;
                SmartFrame.Modules.View.SMSCommand.CommandUtil.CheckBusDeviceInactive = value; // transfer value to CommandUtil instance
            }
        }

        /// <summary>
        /// Consider only IFC defintions if no version subset is found for adressed version?
        /// </summary>
        [Category(catConfiguration)]
        [LocalizableDisplayName("BaseIfcOnly", typeof(CommanderSettings))]
        [LocalizableDescription("BaseIfcOnly", typeof(CommanderSettings))]
        [Browsable(true)]
        public bool BaseIfcOnly
        {
            // BaseIfcOnly, CANBasedOnly and PortBasedOnly are plain settingsList values, each
            // defaulting to false through GetValue.
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Use CAN Based numbers?
        /// </summary>
        [Category(catConfiguration)]
        [LocalizableDisplayName("CANBasedOnly", typeof(CommanderSettings))]
        [LocalizableDescription("CANBasedOnly", typeof(CommanderSettings))]
        [Browsable(true)]
        public bool CANBasedOnly
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Use Port based numbers?
        /// </summary>
        [Category(catConfiguration)]
        [LocalizableDisplayName("PortBasedOnly", typeof(CommanderSettings))]
        [LocalizableDescription("PortBasedOnly", typeof(CommanderSettings))]
        [Browsable(true)]
        public bool PortBasedOnly
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        #endregion // Configuration

        #region Batch Read/Write settings
        /// <summary>
        /// Whether to ignore inactive Buses
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CommanderSettings),
            catConfiguration, "IgnoreInactiveBus", "IgnoreInactiveBus",
            NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Service })]
        [LocalizableDisplayName("IgnoreInactiveBus", typeof(CommanderSettings))]
        [LocalizableDescription("IgnoreInactiveBus", typeof(CommanderSettings))]
        public bool IgnoreInactiveBus
        {
            // Read and written through GetValue/SetValue with default false. It is kept apart from
            // CheckInactive, whose value goes through CommandUtil.
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Write commands as they are sent by SMSCommand? default: false
        /// </summary>
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.ExpertUser, SFUserLevel.Developer, SFUserLevel.EOL, SFUserLevel.Service })]
        [Browsable(true)]
        [Category(catLogging)]
        public bool LogCmdSend
        {
            get { return CommandUtil.LogCmdSend; }
            // The chained assignment sets CommandUtil.LogCmdSend first and then stores the same
            // value in settingsList under "LogCmdSend" (nameof yields the member name). That is
            // the key TakeoverBatchHelperParameter reads, so setting true leaves both at true.
            set { settingsList[nameof(CommandUtil.LogCmdSend)] = CommandUtil.LogCmdSend = value; }
        }

        /// <summary>
        /// Whether to log command read into log file
        /// </summary>
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.ExpertUser, SFUserLevel.Developer, SFUserLevel.EOL, SFUserLevel.Service })]
        [Browsable(true)]
        [Category(catLogging)]
        public bool LogCmdRead
        {
            get { return CommandUtil.LogCmdRead; }
            // Same pattern as LogCmdSend, under the key "LogCmdRead".
            set { settingsList[nameof(CommandUtil.LogCmdRead)] = CommandUtil.LogCmdRead = value; }
        }

        /// <summary>
        /// Whether to write responded values into commander formatted log
        /// </summary>
        [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.ExpertUser, SFUserLevel.Developer, SFUserLevel.EOL, SFUserLevel.Service })]
        [Browsable(true)]
        [Category(catLogging)]
        public bool LogCmdAdd
        {
            get { return CommandUtil.LogCmdAdd; }
            // Same pattern as LogCmdSend, under the key "LogCmdAdd".
            set { settingsList[nameof(CommandUtil.LogCmdAdd)] = CommandUtil.LogCmdAdd = value; }
        }

        /// <summary>
        /// Whether to log Commands into Command Log
        /// </summary>
        [SFPropertyAccessControl(NotAllowedAppTypes = new[] { SFAppType.AppGeneric, SFAppType.AppConsole, SFAppType.AppSilent, SFAppType.AppWindow, SFAppType.AppWindowTaskBar },
    NotAllowedUserLevels = new[] { SFUserLevel.Service })]
        [Category(catLogging)]
        [Browsable(false)]
        [ReadOnly(true)]
        public bool WriteCommandToLogFile
        {
            // The getter is fixed to false and there is no setter, so the value cannot be changed
            // through this property.
            get { return false; }
        }

        /// <summary>
        /// Before the base class saves, UpdateBatchHelperParameter copies CommandUtil's current
        /// values into settingsList, so changes made directly on CommandUtil are included. Calling
        /// base first would save the older entries instead.
        /// </summary>
        public override void SettingsPersistance()
        {
            UpdateBatchHelperParameter();
            base.SettingsPersistance();
        }

        /// <summary>
        /// update 
        /// </summary>
        public void UpdateBatchHelperParameter()
        {
            // Each line reads a CommandUtil value and writes it back through the property setter.
            // This leaves CommandUtil unchanged and refreshes the matching settingsList entry.
            LogCmdSend = CommandUtil.LogCmdSend;
            LogCmdRead = CommandUtil.LogCmdRead;
            LogCmdAdd = CommandUtil.LogCmdAdd;
            DefaultMaxNumberOfUATv4Commands = CommandUtil.DefaultMaxNumberOfUATv4Commands;
            CheckInactive = CommandUtil.CheckBusDeviceInactive;
        }

        /// <summary>
        /// Takeover stored Settings into CommandUtil
        /// </summary>
        public void TakeoverBatchHelperParameter()
        {
            // Each key is passed to CheckSettings with its default (false, or 8 for the packet
            // limit) before the casts below run. The unboxing casts throw if an entry is missing,
            // null or of another type.
            CheckSettings("LogCmdSend", false);
            CheckSettings("LogCmdRead", false);
            CheckSettings("LogCmdAdd", false);
            CheckSettings("CheckBusDeviceInactive", false);
            CheckSettings("DefaultMaxNumberOfUATv4Commands", 8);

            // Copies the stored values into CommandUtil. The packet limit goes through its
            // property, whose setter also writes settingsList again.
            CommandUtil.LogCmdSend = (bool)this.settingsList["LogCmdSend"];
            CommandUtil.LogCmdRead = (bool)this.settingsList["LogCmdRead"];
            CommandUtil.LogCmdAdd = (bool)this.settingsList["LogCmdAdd"];
            CommandUtil.CheckBusDeviceInactive = (bool)this.settingsList["CheckBusDeviceInactive"];
            DefaultMaxNumberOfUATv4Commands = (int)this.settingsList["DefaultMaxNumberOfUATv4Commands"];
        }

        /// <summary>
        /// time to wait [ms] until a query is resent if no answer was received
        /// </summary>
        [Category(catBatchConfiguration)]
        [DisplayName("Send Retry Interval")]
        [Description("Time to wait [ms] until a query is resend if no answer was received.")]
        [Browsable(true)]
        public int SendQueryRetryInterval 
        { 
            get 
            {
                // Default of 1500 ms between resends of an unanswered query.
                return GetValue<int>(1500); 
            } 
            set 
            { 
                SetValue(value); 
            } 
        }
        /// <summary>
        /// Time-out in milliseconds for the send batch process in process exchange send
        /// </summary>
        [DisplayName("Send TimeOut")]
        [Description("Time to wait [ms] until break batch when there are still queries without response.")]
        [Browsable(true)]
        public int SendQueryTimeOut
        {
            get
            {
                // Default of 15000 ms, ten times the default retry interval, before the batch
                // stops while queries still lack responses. Unlike its neighbours, this property
                // has no Category attribute.
                return GetValue<int>(15000);
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// number of digits to be tested
        /// </summary>
        [Category(catBatchConfiguration)]
        [DisplayName("Digits to check")]
        [Description("Number of digits to compare when evaluate set and received floating value")]
        [Browsable(true)]
        public int DigitsToCheck
        {
            get 
            {
                // Default of 3 digits compared when checking a set floating value against the
                // received one.
                return GetValue<int>(3);
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Default value for number of UATv4 Commands which can be sent together in one packet
        /// </summary>
        [Category(catBatchConfiguration)]
        [DisplayName("Number of UATv4 Commands")]
        [Description("Defines maximal number of Commands, which shall be sent together in one UATv4 packet")]
        [Browsable(true)]
        public int DefaultMaxNumberOfUATv4Commands
        {
            get
            {
                // Like the logging flags, this value lives in CommandUtil;
                // TakeoverBatchHelperParameter passes 8 as its default to CheckSettings.
                return CommandUtil.DefaultMaxNumberOfUATv4Commands; // get value via CommandUtil instance
            }
            set
            {
                // Stored under "DefaultMaxNumberOfUATv4Commands", which is the key
                // TakeoverBatchHelperParameter reads back.
                settingsList[nameof(CommandUtil.DefaultMaxNumberOfUATv4Commands)] = CommandUtil.DefaultMaxNumberOfUATv4Commands = value; // transfer value to CommandUtil instance
            }
        }

        #endregion // Batch Read/Write settings

        #region constructor
        /// <summary>
        /// The lock is created first, because the named-command members lock on ManagerMutex and
        /// locking on a null object throws. SetDLLInfo then fills in the module defaults.
        /// </summary>
        public CommanderSettings()
        {
            ManagerMutex = new object();
            this.SetDLLInfo();

            // awake Setting if inactive
            _ = this.SendQueryRetryInterval;
            // These reads go through GetValue, each with its property's default.
            _ = this.DigitsToCheck;
            _ = this.SendQueryTimeOut;
        }

        /// <summary>
        /// Public lock object shared by the named-command members; both constructors assign it
        /// before anything else.
        /// </summary>
        public object ManagerMutex;

        /// <summary>
        /// SetDLLInfo runs before the list from moduleSettings is assigned. The reads that follow
        /// the assignment then go through the adopted list.
        /// </summary>
        public CommanderSettings(ModuleSettings moduleSettings)
        {
            ManagerMutex = new object();
            this.SetDLLInfo();
            this.SettingsList = moduleSettings.SettingsList;

            // awake Setting if inactive
            _ = this.SendQueryRetryInterval;
            _ = this.DigitsToCheck;
            _ = this.SendQueryTimeOut;
        }

        /// <summary>
        /// Extends the base module info. It sets the module type, a default Name and
        /// ModuleRectColor when these are missing, and the description, then registers the custom
        /// attributes.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            this.moduleType = "DataPro";

            // Name is replaced only when it is absent, empty or whitespace. The as-cast yields
            // null for a non-string entry, which also counts as missing.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";

            if ((Color)settingsList["ModuleRectColor"] == Color.Empty) // new instance without attribut ModuleRectColor
                settingsList["ModuleRectColor"] = Color.AliceBlue;

            this.description = "SMS Command Manager (Send/Read Commands programatically in batch mode)";
            // SetAttributeCustom is called for SendCANData, the three batch values and the UATv4
            // limit, but not for the logging flags.
            SetAttributeCustom("SendCANData");

            SetAttributeCustom("SendQueryRetryInterval");
            SetAttributeCustom("SendQueryTimeOut");
            SetAttributeCustom("DigitsToCheck");

            SetAttributeCustom("DefaultMaxNumberOfUATv4Commands");
        }

        /// <summary>
        /// Appends four entries in the order input, output, input, output; each input/output pair
        /// forms one data interface, giving ids 0 and 1. The list must already exist, because the
        /// as-cast would yield null and Add would throw.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            // only data-interface p1 (id = 0)
            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(
                new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(
                new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            // only data-interface p2 (id = 1)
            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(
                new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(
                new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }
        #endregion // constructor
    }
}
