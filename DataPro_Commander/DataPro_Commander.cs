/*
 * Runs a commander module that turns SMS parameter commands, named commands and sequences, and raw
 * frame requests into outgoing CAN or port frames, and matches the replies. SFCommand requests on
 * the command input are dispatched by CommandInput_GotNewDataEvent either to repository handlers,
 * which edit settings.NamedCommands and NamedSequences under ManagerMutex, or to send paths. Named
 * sends go through SendExecItem: PrepareReceiver builds a bus-to-device map, AddItemToBatch
 * expands items into ParameterBatchHelper entries while recording a tree of what was sent, and
 * GetReceived and GetNamedResponses read the replies back along that tree. Outgoing frames are
 * cloned, timestamped and inserted into canDataOutput.
 */
namespace SmartFrame.Modules.DataPro.Commander
{
    using Basic;
    using Basic.CANSpec;
    using static SmartFrame.Basic.SMSInterfaceUtils;
    using Generic;
    using static SmartFrame.Generic.Filter;
    using Modules.DataPro.Interpretation;
    using Modules.View.SMSCommand;
    using SmartFrame.App;
    using SmartFrame.App.Forms.Connection;
    using SmartFrame.App.IO;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Module;
    using SmartFrame.App.Module.IO;
    using SmartFrame.App.Settings;
    using SmartFrame.App.Settings.Module;
    using SmartFrame.App.Settings.Module.DataPro;
    using static SmartFrame.App.Settings.ModuleConnection;
    using SmartFrame.Util;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Threading;
    using System.Windows.Forms;
    using View.SMSCommand;
    using DataTypes = Modules.View.SMSCommand.DataTypes;

    public partial class DataPro_Commander : IOModule, IDataProCommander, IModuleIdentifier
    {
        static internal string ModuleName = "Commander";
        /// <summary>
        /// Result texts for the handlers below, read from the resources once when the type
        /// initialises. Several are string.Format templates; for example SFResult_InvalidName takes
        /// the name, the repository label and a reason such as SFResult_NameAlreadyUsed.
        /// </summary>
        internal static string SFResult_ErrorSendingData = Properties.Resources.str_SFResult_ErrorSendingData;
        internal static string SFResult_UnknownItem = Properties.Resources.str_SFResult_UnknownItem;
        internal static string SFResult_NoMatchingDevice = Properties.Resources.str_SFResult_NoMatchingDevice;
        internal static string SFResult_TimeOut = Properties.Resources.str_SFResult_TimeOut;
        internal static string SFResult_ErrorSendingBatch = Properties.Resources.str_SFResult_ErrorSendingBatch;
        internal static string SFResult_InfiniteRecursion = Properties.Resources.str_SFResult_InfiniteRecursion;
        internal static string SFResult_NoValidReceivers = Properties.Resources.str_SFResult_NoValidReceivers;
        internal static string SFResult_ErrorSequenceStructure = Properties.Resources.str_SFResult_ErrorSequenceStructure;
        internal static string SFResult_Exception = Generic.Properties.Resources.str_SFResult_Exception;
        internal static string SFResult_InvalidName = Properties.Resources.str_SFResult_InvalidName;
        internal static string SFResult_NameAlreadyUsed = Properties.Resources.str_SFResult_NameAlreadyUsed;
        internal static string SFResult_NameNotDefined = Properties.Resources.str_SFResult_NameNotDefined;
        internal static string SFResult_EmptyName = Properties.Resources.str_SFResult_EmptyName;
        internal static string SFResult_CommandInUse = Properties.Resources.str_SFResult_CommandInUse;
        internal static string SFResult_SequenceWithUnknownCmd = Properties.Resources.str_SFResult_SequenceWithUnknownCmd;
        internal static string SFResult_InvalidCmd = Properties.Resources.str_SFResult_InvalidCmd;

        /// <summary>
        /// The settings object this module works on: NamedCommands and NamedSequences, the
        /// ManagerMutex that serialises repository edits, and send options such as
        /// SendQueryTimeOut, SendQueryRetryInterval, DigitsToCheck, LogCmdSend and
        /// IgnoreInactiveBus. Assign it through the Settings property so that the event wiring
        /// follows.
        /// </summary>
        internal CommanderSettings settings;

        /// <summary>
        /// Queues parameter queries, emits them on commandOutput and stores the replies that
        /// NewInterpretedChannelReceived and CANMessageReceived route to it. SendExecItem resets it
        /// and clears its received values both before and after each batch.
        /// </summary>
        internal ParameterBatchHelper BatchHelper;
        internal StatusBatchHelper StatusBatch;
        /// <summary>
        /// Built in the constructor with this module and StatusBatch; other modules obtain it
        /// through the GetParameter request "SMSDeviceManager".
        /// </summary>
        internal SMSDeviceManager DeviceManager;


        /// <summary>
        /// CreateDataInterfaces registers the four interfaces in the order they are declared here.
        /// The connection helpers address this module's InterfaceInfoList by the same positions: 0
        /// for interpreted data in, 1 for outgoing frames, 2 for command input and 3 for command
        /// output.
        /// </summary>
        private TDataSink<InterpretedCANData> dataInterface = new TDataSink<InterpretedCANData>();
        private TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();
        private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
        private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();

        /// <summary>
        /// Supplies the host timestamp that SendCANData and SendPortData put on each outgoing
        /// frame; it is disposed and nulled in Dispose.
        /// </summary>
        private RealTimeIO timingHelper = new RealTimeIO();

        /// <summary>
        /// Device tuples delivered as the fourth parameter of a SendCANSpec or SetCANSpecIDMapping
        /// command; PrepareReceiver passes them to getAvailableDevices. The field stays null until
        /// such a command arrives.
        /// </summary>
        internal IList<Tuple<int, int, int>> CANSpecDefinedDevices;

        /// <summary>
        /// Registration order fixes each interface's index (see the field comment above). Buffer
        /// limits are 20 interpreted items in, 1000 frames out, and 20 commands from at most 10
        /// connected sources; commandOutput keeps its defaults. Only the two sinks get handlers
        /// here; the Settings setter wires the commandOutput loopback.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            this.dataInterfaces.Add(this.dataInterface);
            this.dataInterface.MaxBufferSize = 20;
            this.dataInterface.GotNewDataEvent += new NewDataEventHandler(this.DataInterface_GotNewDataEvent);

            this.dataInterfaces.Add(this.canDataOutput);
            this.canDataOutput.MaxBufferSize = 1000;

            this.dataInterfaces.Add(this.commandInput);
            this.commandInput.GotNewDataEvent += new NewDataEventHandler(this.CommandInput_GotNewDataEvent);
            this.commandInput.MaxNrDataSources = 10;
            this.commandInput.MaxBufferSize = 20;

            this.dataInterfaces.Add(this.commandOutput);
        }

        /// <summary>
        /// Serialises SendExecItem so that only one batch at a time uses BatchHelper. This lock is
        /// separate from settings.ManagerMutex, which guards the repository; a named send from
        /// HandleSFCommand_Manager holds both, taking ManagerMutex first.
        /// </summary>
        object SendSequenceMutex = new object();

        /// <summary>
        /// The setter removes the previous handlers before subscribing new ones, so assigning the
        /// same or another settings object never leaves double subscriptions. Assigning null, as
        /// Dispose does, leaves both handlers detached. When BatchHelper exists, it takes the retry
        /// interval and digit count from the new settings.
        /// </summary>
        public override object Settings
        {
            get { return this.settings; }
            set
            {
                this.commandOutput.NewDataEvent -= this.CommandInput_GotNewDataEvent;
                if (this.settings != null)
                {
                    this.settings.PropertyChanged -= this.Settings_PropertyChanged;
                }
                this.settings = (CommanderSettings)value;
                if (this.settings != null)
                {
                    if (this.settings.SendCANData)
                    {
                        // With SendCANData on, every event raised on commandOutput is fed back
                        // into CommandInput_GotNewDataEvent; this includes batches from
                        // BatchHelper and repository notifications. In that handler, simulation
                        // and replay steps then go to canDataOutput.
                        this.commandOutput.NewDataEvent += this.CommandInput_GotNewDataEvent;
                    }
                    this.settings.PropertyChanged += this.Settings_PropertyChanged;

                    if (BatchHelper != null)
                    {
                        BatchHelper.TimerInterval = this.settings.SendQueryRetryInterval;
                        BatchHelper.DigitsToCheck = this.settings.DigitsToCheck;
                    }
                    this.settings.TakeoverBatchHelperParameter();
                }

            }
        }

        /// <summary>
        /// Name given to the ad-hoc sequence that getNamedSequence(List&lt;object&gt;) builds from
        /// a parameter list; that method never stores it in NamedSequences.
        /// </summary>
        public const string TemporarySequence = "Temporary Exec Sequence";
        /// <summary>
        /// Extension used by scfFilter and paramAndSCFExt for the command files that ExportTo
        /// writes.
        /// </summary>
        public const string scfExt = ".scf";

        /// <summary>
        /// Maps each bus number to the device IDs that may receive commands; PrepareReceiver
        /// rebuilds it at the start of each SendExecItem. Null means no receiver list could be
        /// built, and AddCommandToBatch then sends to the bus and device parsed from the command
        /// itself; an empty map is turned into null.
        /// </summary>
        private IDictionary<int, IList<int>> SendCommandReceiverDevices;

        /// <summary>
        /// Wires NewCANDataToSend to the local send handler and builds the helper chain:
        /// BatchHelper emits on commandOutput, StatusBatch wraps BatchHelper, and DeviceManager
        /// gets this module and StatusBatch. The digit count 3 and interval 1500 are only starting
        /// values; the Settings setter and every SendExecItem overwrite them from settings.
        /// </summary>
        public DataPro_Commander()
            : base()
        {
            this.NewCANDataToSend += this.NewCANDataToSend_Handler;

            this.BatchHelper = new ParameterBatchHelper();
            this.BatchHelper.CommandOutput = this.commandOutput;
            this.BatchHelper.DigitsToCheck = 3;
            this.BatchHelper.TimerInterval = 1500;

            this.StatusBatch = new StatusBatchHelper(this.BatchHelper);

            this.DeviceManager = new SMSDeviceManager(this, this.StatusBatch);
        }

        /// <summary>
        /// Handlers are removed before the base disposal. Setting Settings to null runs the setter,
        /// which also detaches the PropertyChanged handler and the commandOutput loopback. The
        /// timing helper is nulled after disposal, so a second Dispose call skips it.
        /// </summary>
        public override void Dispose()
        {
            this.dataInterface.GotNewDataEvent -= new NewDataEventHandler(this.DataInterface_GotNewDataEvent);
            this.commandInput.GotNewDataEvent -= new NewDataEventHandler(this.CommandInput_GotNewDataEvent);
            this.NewCANDataToSend -= this.NewCANDataToSend_Handler;
            this.Settings = null;
            if (this.timingHelper != null)
            {
                this.timingHelper.Dispose();
                this.timingHelper = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// The list is created empty, so this module adds no menu entries.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            this.tsmiList = new List<ToolStripMenuItem>();
        }

        
        /// <summary>
        /// Both helpers always run because | does not short-circuit. If either one created or moved
        /// a connection, SetConnections(false) is called once on the module manager before the base
        /// prerequisite check decides the result.
        /// </summary>
        public override bool InitModulePrerequisite()
        {
            var PartialConnected = this.checkAddInterpreterConnections();
            var connectedCommand = this.takeOverCommandConnections();

            if (PartialConnected | connectedCommand)
            {
                ModuleManager.Instance.SetConnections(false);
            }

            return base.InitModulePrerequisite();
        }

        /// <summary>
        /// Connects a loaded interpretation module to this one: its InterpretedCANData output goes
        /// to interface 0 and its SFCommandSource output to interface 2, and any link that already
        /// exists is skipped. Returns true only when a new connection was made; it returns false
        /// when no interpreter is loaded or both links were already present. InterfaceInfoList[i]
        /// is paired with DataInterfaces[i], so both lists are read in the same order. If several
        /// outputs match a type, the last one is used.
        /// </summary>
        private bool checkAddInterpreterConnections()
        {
            var mm = ModuleManager.Instance;

            SmartFrame.App.Module.IOModule Interpreter = mm.FindLoadedModule(typeof(IDataProInterpretation)) as SmartFrame.App.Module.IOModule;
            if (Interpreter == null)
            {
                return false;
            }

            var interpreterSettings = Interpreter.Settings as IOModuleSettings;
            DataInterfaceInfo CANdata = null;
            DataInterfaceInfo commands = null;
            for (int i = 0; i < interpreterSettings.InterfaceInfoList.Count; i++)
            {
                DataInterfaceInfo di = interpreterSettings.InterfaceInfoList[i];
                if (di.Type == DataInterfaceInfo.InterfaceType.Output)
                {
                    if (Interpreter.DataInterfaces[i] is TDataSource<InterpretedCANData>)
                    {
                        CANdata = di;
                    }
                    else if (Interpreter.DataInterfaces[i] is SFCommandSource)
                    {
                        commands = di;
                    }
                }
            }

            var ret = false;
            if (CANdata != null && mm.FindConnection(CANdata.ID, this.settings.InterfaceInfoList[0].ID) == null)
            {
                ret |= mm.Connect(CANdata, this.settings.InterfaceInfoList[0], ConnectionType.Data) != null;
            }
            if (commands != null && mm.FindConnection(commands.ID, this.settings.InterfaceInfoList[2].ID) == null)
            {
                ret |= mm.Connect(commands, this.settings.InterfaceInfoList[2], ConnectionType.Data) != null;
            }
            return ret;
        }

        /// <summary>
        /// Moves the connections of a loaded SMS command view module onto this module and then
        /// removes that module. Its SFDataItem outputs are re-bound to this module's frame output
        /// (interface 1), and its SFCommand inputs take their sources from this module's command
        /// input (interface 2). Returns true when at least one connection was moved and the old
        /// module was removed.
        /// </summary>
        private bool takeOverCommandConnections()
        {
            var mm = ModuleManager.Instance;

            SmartFrame.App.Module.IOModule Commands = mm.FindLoadedModule(typeof(IViewSMSCommand)) as SmartFrame.App.Module.IOModule;
            if (Commands == null)
            {
                return false;
            }

            var commandSettings = Commands.Settings as IOModuleSettings;
            bool oldModuleRemoved = false;
            for (int i = 0; i < commandSettings.InterfaceInfoList.Count; i++)
            {
                DataInterfaceInfo di = commandSettings.InterfaceInfoList[i];
                DataIO Command = Commands.DataInterfaces[i];
                switch (di.Type)
                {
                    case DataInterfaceInfo.InterfaceType.Output:
                        if (Command is TDataSource<SFDataItem>)
                        {
                            // Each pass looks up the first remaining connection leaving this
                            // output, connects this module's interface 1 to the same sink and then
                            // deletes the old link. Because the link is deleted, the index lookup
                            // is repeated rather than iterated, and the loop ends once
                            // FindConnectionIdx returns a negative index.
                            for (int connectionIdx = mm.FindConnectionIdx(di.ID);
                                0 <= connectionIdx;
                                connectionIdx = mm.FindConnectionIdx(di.ID))
                            {
                                var connection = mm.Settings.ModuleConnectionList[connectionIdx];

                                if (mm.Connect(this.settings.InterfaceInfoList[1].ID, connection.DataSinkID) != null)
                                {
                                    mm.RemoveConnection(connectionIdx, false);
                                    oldModuleRemoved = true;
                                }
                            }
                        }
                        break;
                    case DataInterfaceInfo.InterfaceType.Input:
                        if (Command is TDataSink<SFCommand>)
                        {
                            for (int connectionIdx = mm.FindConnectionIdx(-1, di.ID);
                                0 <= connectionIdx;
                                connectionIdx = mm.FindConnectionIdx(-1, di.ID))
                            {
                                var connection = mm.Settings.ModuleConnectionList[connectionIdx];

                                // A source that is already this module's own command output
                                // (interface 3) is not connected to interface 2, since that would
                                // feed the module back into itself; the old link is simply
                                // removed. Any other source is first re-pointed at interface 2.
                                if (this.settings.InterfaceInfoList[3].ID == connection.DataSourceID ||
                                    mm.Connect(connection.DataSourceID, this.settings.InterfaceInfoList[2].ID) != null)
                                {
                                    mm.RemoveConnection(connectionIdx, false);
                                    oldModuleRemoved = true;
                                }
                            }
                        }
                        break;
                }
            }

            // The old module is removed only after at least one of its connections was taken over;
            // otherwise it stays loaded and nothing changes.
            if (!oldModuleRemoved)
            {
                return false;
            }

            mm.RemoveModule(Commands, this, false);

            return true;
        }

        /// <summary>
        /// Keeps the commandOutput loopback in step when SendCANData changes at run time. Removing
        /// the handler first means it is attached at most once, even if the property is reported
        /// true several times in a row. Other property changes are ignored.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SendCANData")
            {
                this.commandOutput.NewDataEvent -= this.CommandInput_GotNewDataEvent;
                if (this.settings.SendCANData)
                {
                    this.commandOutput.NewDataEvent += this.CommandInput_GotNewDataEvent;
                }
            }
        }

        /// <summary>
        /// Returns null for null, blank or unknown names instead of throwing, so callers can chain
        /// it with ?? after a type test.
        /// </summary>
        private SMSCommand getNamedCommand(string Name)
        {
            if (!string.IsNullOrWhiteSpace(Name) && this.settings.NamedCommands.ContainsKey(Name))
            {
                return this.settings.NamedCommands[Name];
            }
            return null;
        }

        private SMSCommandSequence getNamedSequence(string Name)
        {
            if (!string.IsNullOrWhiteSpace(Name) && this.settings.NamedSequences.ContainsKey(Name))
            {
                return this.settings.NamedSequences[Name];
            }
            return null;
        }

        /// <summary>
        /// Builds an ad-hoc sequence named TemporarySequence from a list of items. Each element is
        /// tried first as a copy of an SMSExecItem, then as an SMSSequenceItem resolved against
        /// settings, then through getExecItem. A single element that fits none of these makes the
        /// whole result null, and null or empty input also gives null.
        /// </summary>
        private SMSCommandSequence getNamedSequence(List<object> Par)
        {
            if (Par == null || Par.Count == 0)
            {
                return null;
            }
            var ret = new SMSCommandSequence(TemporarySequence);
            foreach (var item in Par)
            {
                var si = SMSExecItem.Create(item as SMSExecItem);
                if (si == null)
                {
                    si = SMSExecItem.Create(item as SMSSequenceItem, this.settings);
                }
                if (si == null)
                {
                    si = this.getExecItem(item);
                }
                if (si == null)
                {
                    return null;
                }
                ret.Commands.Add(si);
            }

            return ret;
        }

        /// <summary>
        /// Cursor-style parser: reads Par[at] as an SMSCommand or as the name of a stored command.
        /// It moves at forward by one only on success, so the caller can try another parser at the
        /// same position. Returns null when at is past the end.
        /// </summary>
        private SMSCommand getCommand(List<object> Par, ref int at)
        {
            if (Par == null || Par.Count <= at)
            {
                return null;
            }
            var ret = Par[at] as SMSCommand ?? this.getNamedCommand(Par[at] as string);

            if (ret != null)
            {
                at++;
            }
            return ret;
        }

        /// <summary>
        /// Follows the same cursor rule as getCommand. Par[at] may be a sequence object, the name
        /// of a stored sequence, or a list that getNamedSequence(List&lt;object&gt;) turns into a
        /// temporary sequence; these are tried in that order.
        /// </summary>
        private SMSCommandSequence getSequence(List<object> Par, ref int at)
        {
            if (Par == null || Par.Count <= at)
            {
                return null;
            }
            var ret = Par[at] as SMSCommandSequence
                ?? this.getNamedSequence(Par[at] as string)
                ?? this.getNamedSequence(Par[at] as List<object>);
            if (ret != null)
            {
                at++;
            }

            return ret;
        }

        /// <summary>
        /// Accepts a ready SMSSequenceItem as is. A list is parsed from its first element by the
        /// overload below, and any other object yields null.
        /// </summary>
        private SMSSequenceItem getSequenceItem(object Par)
        {
            var ret = Par as SMSSequenceItem;
            if (ret == null)
            {
                var at = 0;
                ret = this.getSequenceItem(Par as List<object>, ref at);
            }
            return ret;
        }

        /// <summary>
        /// If Par[at] is itself a whole item, it is taken and at advances by one. Otherwise every
        /// remaining element is folded into one new item: values, read/write modes and targets fill
        /// the matching fields, and a later element of the same kind overwrites an earlier one. In
        /// that case at ends at Par.Count.
        /// </summary>
        private SMSSequenceItem getSequenceItem(List<object> Par, ref int at)
        {
            if (Par == null || Par.Count <= at)
            {
                return null;
            }

            var ret = this.getSequenceItem(Par[at]);
            if (ret != null)
            {
                at++;
                return ret;
            }

            ret = new SMSSequenceItem();
            while (at < Par.Count)
            {
                if (Par[at] is SMSParValueForCommander)
                {
                    ret.Value = Par[at] as SMSParValueForCommander;
                }
                if (Par[at] is SMSRWModeForCommander)
                {
                    ret.RWMode = Par[at] as SMSRWModeForCommander;
                }
                if (Par[at] is SMSCommandTarget)
                {
                    ret.Target = Par[at] as SMSCommandTarget;
                }
                // This check succeeds only while no field is set, that is, when the first element
                // examined is not a value, mode or target; after one match, unrecognised elements
                // are skipped. Example: [mode, 5] gives an item with that mode and at = 2, while
                // [5, mode] gives null and leaves at unchanged.
                if (ret.Value == null && ret.RWMode == null && ret.Target == null)
                {
                    return null;
                }
                at++;
            }

            return ret;
        }

        /// <summary>
        /// Turns one parameter into an executable item. A name is resolved against settings, and a
        /// command or sequence object is wrapped with a fresh SMSSequenceItem built from it. A list
        /// is parsed first as a command form; only if that yields null is it parsed as a sequence
        /// form, whose trailing value list is applied through setValues. Other types give null.
        /// </summary>
        internal SMSExecItem getExecItem(object o)
        {
            if (o is string)
            {
                return SMSExecItem.Create(o as string, this.settings);
            }
            if (o is SMSCommand)
            {
                return SMSExecCommand.Create(o as SMSCommand, new SMSSequenceItem(o as SMSCommand));
            }
            if (o is SMSCommandSequence)
            {
                return SMSExecSequence.Create(o as SMSCommandSequence, new SMSSequenceItem(o as SMSCommandSequence), this.settings);
            }

            if (!(o is List<object>))
            {
                return null;
            }
            SMSExecItem ret = this.getExecCommand(o as List<object>, 0);
            if (ret != null)
            {
                return ret;
            }
            List<object> values = null;
            ret = this.getExecSequence(o as List<object>, 0, ref values);
            if (ret != null)
            {
                (ret as SMSExecSequence).setValues(values);
            }

            return ret;
        }

        /// <summary>
        /// Parses from position at on a local copy of the index, so the caller's position never
        /// moves. It reads an optional command or command name, then sequence-item fields from the
        /// rest. Without a command, the item alone goes to the settings-aware SMSExecCommand.Create
        /// overload. This method returns null only when at is past the end; the Create calls decide
        /// the rest.
        /// </summary>
        internal SMSExecCommand getExecCommand(List<object> Par, int at)
        {
            if (Par.Count <= at)
            {
                return null;
            }
            var Idx = at;
            var cmd = this.getCommand(Par, ref Idx);
            var si = this.getSequenceItem(Par, ref Idx);
            if (cmd != null)
            {
                return SMSExecCommand.Create(cmd, si);
            }
            return SMSExecCommand.Create(si, this.settings);
        }

        /// <summary>
        /// Parses a sequence form starting at at: a sequence or sequence name, then optionally a
        /// whole item, then optionally a value list, then item fields from the rest. Example:
        /// Parameters = [op, "Init", [1, 2]] with at = 1 gives sequence "Init", no item and values
        /// [1, 2]; the caller applies the values with setValues.
        /// </summary>
        internal SMSExecSequence getExecSequence(List<object> Par, int at, ref List<object> values)
        {
            if (Par.Count <= at)
            {
                return null;
            }
            var Idx = at;
            var seq = this.getSequence(Par, ref Idx);
            var si = (Idx < Par.Count) ? this.getSequenceItem(Par[Idx]) : null;
            if (si != null)
            {
                Idx++;
            }
            // values is an output for the caller. A List<object> at this position counts as values
            // for the sequence, not as item fields, once the preceding getSequenceItem call has
            // rejected it as an item.
            values = (Idx < Par.Count) ? Par[Idx] as List<object> : null;
            if (values != null)
            {
                Idx++;
            }
            if (si == null)
            {
                si = this.getSequenceItem(Par, ref Idx);
            }
            if (seq != null)
            {
                return SMSExecSequence.Create(seq, si, this.settings);
            }
            return SMSExecSequence.Create(si, this.settings);
        }

        /// <summary>
        /// Open-dialog filter text of the form "&lt;localised description&gt; |*.scf".
        /// </summary>
        public static string scfFilter => Properties.Resources.str_CSF_NameOfFiles + " |*" + scfExt;

        /// <summary>
        /// Filter for loading exports together with interface, status, command and parameter
        /// definition files; after the "|*" prefix, paramAndSCFExt expands to
        /// ".scf;*.interface;*.status;*.command;*.param;".
        /// </summary>
        public static string paramAndSCFFilter => $"{Properties.Resources.str_PARAM_And_SCF_NameOfFiles} |*{paramAndSCFExt}";

        public static string paramAndSCFExt => $"{scfExt};*.interface;*.status;*.command;*.param;";

        /// <summary>
        /// Parameters[1] is the file path. It is passed through FileUtil.GetExistingFileName with
        /// the desktop load path before the existence check, and both a blank path and a missing
        /// file report parameter 1 as invalid. The result of ImportFrom is returned unchanged.
        /// </summary>
        private object HandleImportSequence(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }

            var filePath = Parameters[1] as string;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            filePath = FileUtil.GetExistingFileName(filePath, SettingsManager.Instance.LoadDesktopFilePath);

            if (!File.Exists(filePath))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            return this.ImportFrom(filePath, null);
        }

        /// <summary>
        /// Parameters[1] is the target path, and Parameters[2] is either one name or a
        /// List&lt;string&gt; of command and sequence names. Sequences are exported together with
        /// every command they reference, resolved transitively. An empty result or an unknown
        /// command name is an error; otherwise ExportTo writes the file to the absolute path.
        /// </summary>
        private object HandleExportSequence(List<object> Parameters)
        {
            if (Parameters.Count < 3)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }

            var filePath = Parameters[1] as string;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            // A list passed in Parameters[2] is used directly, so the steps below extend and trim
            // the caller's list in place; a single string is first wrapped in a new list.
            var cmdNames = Parameters[2] as List<string>;
            var cmdName = Parameters[2] as string;
            if (cmdNames == null)
            {
                if (cmdName != null)
                {
                    cmdNames = new List<string> { cmdName };
                }
                else
                {
                    return string.Format(SFCommand.SFResult_InvalidParameter, 2);
                }
            }
            var tempSeqs = new Dictionary<string, SMSCommandSequence>();
            // The bound is re-read on each pass, so names appended from a sequence's items are
            // themselves expanded. Names already present are not appended again, which also stops
            // sequences that refer to each other from looping. Example: ["SeqA"], with SeqA = c1,
            // SeqB and SeqB = c2, grows to [SeqA, c1, SeqB, c2].
            for (var i = 0; i < cmdNames.Count; i++)
            {
                var cmdToCheck = cmdNames[i];
                if (!this.settings.NamedSequences.ContainsKey(cmdToCheck))
                {
                    continue;
                }
                var seqToCheck = this.settings.NamedSequences[cmdToCheck];
                tempSeqs[cmdToCheck] = seqToCheck;
                foreach (var item in seqToCheck.Commands)
                {
                    if (!cmdNames.Contains(item.CommandName))
                    {
                        cmdNames.Add(item.CommandName);
                    }
                }
            }
            // Sequence names are dropped so that only command names remain; in the example, the
            // file receives commands c1 and c2 and sequences SeqA and SeqB.
            foreach (var item in tempSeqs.Keys)
            {
                cmdNames.Remove(item);
            }

            List<SMSCommand> cmds = new List<SMSCommand>();
            foreach (var cmdName1 in cmdNames)
            {
                if (!this.settings.NamedCommands.ContainsKey(cmdName1))
                {
                    return string.Format(SFResult_UnknownItem, 2, cmdName1);
                }
                cmds.Add(this.settings.NamedCommands[cmdName1]);
            }

            if (cmds.Count == 0)
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 2);
            }

            return this.ExportTo(FileUtil.GetAbsolutePath(filePath), cmds, tempSeqs.Values);
        }

        /// <summary>
        /// Builds a write-only SMS_SET command from a command definition, named after it and
        /// numbered by its ID, always with format uint32, no dimensions and the definition's
        /// signature. A definition without an argument gets a fixed empty value; otherwise the
        /// value starts at the definition's minimum. Null input gives null.
        /// </summary>
        internal SMSCommand CreateCommand(CommandDefinition cmd)
        {
            if (cmd == null)
            {
                return null;
            }

            var ret = this.CreateCommand(cmd.Section, MessageType.SMS_SET);

            ret.CommandName = cmd.Name;
            ret.ParNumber = cmd.ID.ToString();
            ret.CommandDescription = cmd.Description;
            ret.Format = DataTypes.uint32;
            ret.dimension = 0;
            ret.signature = cmd.GetSignature();
            if (string.IsNullOrEmpty(cmd.Argument))
            {
                ret.ValueFixed = true;
                ret.ParValue = string.Empty;
            }
            else
            {
                ret.ParValue = cmd.Min.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Creates the common skeleton for every generated command, with "$CAN" and "$SENSORID"
        /// placeholders for bus and device. The number of dimension entries picks the UAT format.
        /// The section supplies the Section name, the description and the ParAction key, and the
        /// message type fixes the read/write mode.
        /// </summary>
        internal SMSCommand CreateCommand(SectionDefinition section, MessageType type, ArrayList dimensionList=null)
        {
            var ret = new SMSCommand();

            ret.CANNumber = "$CAN";
            ret.DeviceNumber = "$SENSORID";
            var cmdType = UATFormatVersions.SMS;
            Dictionary<string, object> dim = null;
            ret.dimension = (byte)(dimensionList != null ? dimensionList.Count : 0);
            // Maps the dimension count to a format: 0 stays SMS; 1 or 2 give UATv3, with the
            // element counts stored as dim0Size and dim1Size (1 when "elements" is missing); 3 or
            // 4 give UATv1; more give UATv2. The count is cast to byte first.
            switch (ret.dimension)
            {
                case 0:
                    break;
                case 1:
                case 2:
                    if (ret.dimension == 2)
                    {
                        dim = dimensionList[1] as Dictionary<string, object>;
                        ret.dim1Size = (dim != null && dim.ContainsKey("elements")) ? Convert.ToUInt16(dim["elements"]) : (ushort)1;
                    }
                    dim = dimensionList[0] as Dictionary<string, object>;
                    ret.dim0Size = (dim != null && dim.ContainsKey("elements")) ? Convert.ToUInt16(dim["elements"]) : (ushort)1;
                    cmdType = UATFormatVersions.UATv3;
                    break;
                case 3:
                case 4:
                    cmdType = UATFormatVersions.UATv1;
                    break;
                default:
                    cmdType = UATFormatVersions.UATv2;
                    break;
            }
            ret.Section = section?.Name ?? string.Empty;
            // Example: a section with Key 5 and Description "Gain" gives SectionDescription "[5]
            // Gain" and ParAction "5". Without a section, SectionDescription is empty and
            // ParAction is "0".
            ret.SectionDescription = (section != null) ? string.Format("[{0}] {1}", section.Key, section.Description) : string.Empty;            
            ret.ParAction = ((section != null) ? section.Key : (ushort)0).ToString();
            // A section always lifts a plain SMS command to UATv3. So zero dimensions with a
            // section give UATv3, zero dimensions without a section stay SMS, and three dimensions
            // give UATv1 either way.
            if (section != null && (cmdType == UATFormatVersions.SMS))
            {
                cmdType = UATFormatVersions.UATv3;
            }
            ret.UATFormatVersion = cmdType;
            ret.CmdType = (int)cmdType;
            ret.MessageType = type;
            // Status commands are fixed to read-only and SMS_SET commands to write-only. Any other
            // message type defaults to write-then-read and leaves the mode editable.
            switch (type)
            {
                case MessageType.Status:
                    ret.ParReadWrite = ReadWriteModes.ReadOnly;
                    ret.RWFixed = true;
                    break;
                case MessageType.SMS_SET:
                    ret.ParReadWrite = ReadWriteModes.Write;
                    ret.RWFixed = true;
                    break;
                default:
                    ret.ParReadWrite = ReadWriteModes.WriteRead;
                    ret.RWFixed = false;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Reads one definition block, parsed into nested dictionaries and ArrayLists. It stores
        /// one named command per parameter or status entry, or one per array element when a
        /// "dimensions" list is present. Exceptions, including failed casts of the lists, are
        /// caught and only their message is written to the console, so commands stored before the
        /// failure remain.
        /// </summary>
        public void ParamParse(InterfaceDefinition Ifc, Dictionary<string, object> ParamDefinitions)
        {
            if (!ParamDefinitions.Any())
            {
                return;
            }
            try
            {
                bool isStatus = false;
                // Without a "parameters" list, the block is read from "status" instead and every
                // command becomes a status read; with neither key, nothing is created.
                var parameters = ParamDefinitions.ContainsKey("parameters") ? (ArrayList)ParamDefinitions["parameters"] : null;
                if (parameters == null)
                {
                    isStatus = true;
                    parameters = ParamDefinitions.ContainsKey("status") ? (ArrayList)ParamDefinitions["status"] : null;
                }

                if (parameters == null)
                {
                    return ;
                }

                var dimensionList = ParamDefinitions.ContainsKey("dimensions") ? (ArrayList)ParamDefinitions["dimensions"] : null;
                var section = ParseSection(Ifc, ParamDefinitions);
                // One SMSCommand is built per block and reused as a template for every parameter.
                // addNamedCommand stores a copy each time, so later changes to this instance do
                // not alter entries already stored.
                var command = this.CreateCommand(section, isStatus ? MessageType.Status : MessageType.ParameterWriteRead, dimensionList);
                if (dimensionList != null)
                {
                    this.paramParse(command, section, dimensionList, parameters, isStatus);
                }
                else
                {
                    this.paramParse(command, section, parameters, isStatus);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Fills the template command from one parameter dictionary: name with section suffix, ID,
        /// data format, access mode, UATv3 specifics, value and comment. The keys "name", "id" and
        /// "type" are required; a missing one throws and ends ParamParse through its catch.
        /// </summary>
        private void setSMSCommandValues(SMSCommand command, SectionDefinition section, Dictionary<string, object> parameters, bool isStatus, string value)
        {
            command.CommandName = this.updateCommandNameFromSection(parameters["name"].ToString(), section);
            var id = HMIConverter.getUInt16(parameters["id"].ToString(), 65535);
            var datatype = parameters["type"].ToString();
            command.ParNumber = id.ToString();
            // A type text containing "f" selects IEEE754Float, and anything else selects uint32;
            // for UATv3 commands the format is replaced below.
            command.Format = datatype.Contains("f") ? DataTypes.IEEE754Float : DataTypes.uint32;
            // Status entries ignore "access" and are always read-only. A parameter without
            // "access", or with any text other than "rw" and "w", is also read-only.
            var access = !isStatus && parameters.ContainsKey("access") ? parameters["access"].ToString() : "r";
            switch (access)
            {
                case "rw": // read write command
                    command.ParReadWrite = ReadWriteModes.WriteRead;
                    command.RWFixed = false;
                    break;
                case "w": // write command
                    command.ParReadWrite = ReadWriteModes.Write;
                    command.RWFixed = true;
                    break;
                default: // read command
                    command.ParReadWrite = ReadWriteModes.ReadOnly;
                    command.RWFixed = true;
                    break;
            }
            // For UATv3, the data type is mapped through ParseDataType and DataTypes2UATDataTypes.
            // A non-status command's message type follows its access: read-only becomes
            // ParameterRead, write-read becomes ParameterWriteRead, and write becomes
            // SMS_SET_REPLY. The dimension is reset to 0 here, and SetIndex sets it again for
            // array elements.
            if (command.UATFormatVersion == UATFormatVersions.UATv3)
            {
                command.Format = (DataTypes)(byte)SMSInterfaceUtils.DataTypes2UATDataTypes(SMSInterfaceUtils.ParseDataType(datatype));
                if (!isStatus)
                {
                    switch (command.ParReadWrite)
                    {
                        case ReadWriteModes.ReadOnly:
                            command.MessageType = MessageType.ParameterRead;
                            break;
                        case ReadWriteModes.WriteRead:
                            command.MessageType = MessageType.ParameterWriteRead;
                            break;
                        case ReadWriteModes.Write:
                            command.MessageType = MessageType.SMS_SET_REPLY;
                            break;
                        default:
                            break;
                    }
                }
                command.dimension = 0;
                command.signature = SMSInterfaceUtils.ValuedParamDefinition.GetSignature(parameters["name"].ToString(), id, datatype, section);
            }
            // Normalises the value to the format. Integral formats are cut at the first '.' or ','
            // ("3.7" becomes "3"), and a leading separator gives "0" (".5" becomes "0"). Float
            // formats get ".0" appended when there is no separator ("4" becomes "4.0"). Blank
            // values are left as they are.
            command.ParValue = value;
            if (!string.IsNullOrWhiteSpace(command.ParValue))
            {
                var pIdx = command.ParValue.IndexOf('.');
                if (0 > pIdx)
                {
                    pIdx = command.ParValue.IndexOf(',');
                }

                if (command.Format.IsIntegral())
                {
                    if (0 < pIdx)
                    {
                        command.ParValue = command.ParValue.Substring(0, pIdx);
                    }
                    else if (pIdx == 0)
                    {
                        command.ParValue = "0";
                    }
                }
                else if (0 > pIdx)
                {
                    command.ParValue += ".0";
                }
            }
            command.CommandDescription = parameters.ContainsKey("comment") ? parameters["comment"].ToString() : string.Empty;
        }

        /// <summary>
        /// Makes names unique per section and interface by appending the section key and, when
        /// present, the interface ID. Example: "gain" in section key 5 of interface 2 becomes
        /// "gain|5|2"; without a section it stays "gain".
        /// </summary>
        private string updateCommandNameFromSection(string name, SectionDefinition section)
        {
            if (section != null)
            {
                name = name + "|" + section.Key.ToString();
                if (section.Ifc != null) name = name + "|" + ((int)section.Ifc.ID).ToString();
            }
            return name;
        }

        /// <summary>
        /// Handles a flat parameter list: each entry's default, if scalar, becomes the value, and
        /// one command is stored per entry.
        /// </summary>
        private void paramParse(SMSCommand command, SectionDefinition section, ArrayList paramArrayList, bool isStatus)
        {
            foreach (Dictionary<string, object> parameters in paramArrayList)
            {
                object defValue = parameters.ContainsKey("default") ? parameters["default"] : null;
                string defValueAsStr = this.ValidateDefValue(defValue);
                this.setSMSCommandValues(command, section, parameters, isStatus, defValueAsStr);
                // isAdd is false when the name already exists in NamedCommands, which lets
                // addNamedCommand overwrite that entry. When the name is new, isAdd is true, and
                // if NameDefined already reports the name, addNamedCommand returns an error string
                // that is ignored here.
                this.addNamedCommand(string.Empty, 0, command, !this.settings.NamedCommands.ContainsKey(command.CommandName));
            }
        }

        /// <summary>
        /// Only boxed int, uint, long, decimal and double count as scalar defaults; float, short,
        /// strings and lists do not.
        /// </summary>
        private bool IsValidateDefValueType(object defValue)
        {
            return (defValue is Int32 || defValue is UInt32 || defValue is Int64 || defValue is decimal || defValue is double);
        }

        /// <summary>
        /// Turns a scalar default into its text, and anything else, including a default array, into
        /// the empty string. ToString follows the current culture, and setSMSCommandValues accepts
        /// either '.' or ',' as the separator.
        /// </summary>
        private string ValidateDefValue(object defValue)
        {
            if (defValue == null || !IsValidateDefValueType(defValue)) {
                return string.Empty;
            }
            return defValue.ToString();
        }

        /// <summary>
        /// Handles an array parameter list. For each entry, TraverseDefaultValues walks a fresh
        /// index vector with one slot per dimension and stores one command per element.
        /// defValueAsStr is the fallback used where the default gives no value for an element.
        /// </summary>
        private void paramParse(SMSCommand command, SectionDefinition section, ArrayList dimensionList, ArrayList paramArrayList, bool isStatus)
        {
            foreach (Dictionary<string, object> parameters in paramArrayList)
            {
                object defValue = parameters.ContainsKey("default") ? parameters["default"] : null;
                string defValueAsStr = ValidateDefValue(defValue);
                ushort[] indexVal = new System.UInt16[dimensionList.Count];
                var curLevel = 0;
                this.TraverseDefaultValues(command, section, parameters, isStatus, dimensionList, indexVal, curLevel, defValueAsStr);
            }
        }

        /// <summary>
        /// Walks every index combination depth-first, with the last dimension changing fastest.
        /// Example: dimensions of 2 and 3 elements visit [0,0], [0,1], [0,2], [1,0], [1,1], [1,2]
        /// and store six commands, each named with its index, such as "gain[1,2]|5|2".
        /// </summary>
        private void TraverseDefaultValues(SMSCommand command, SectionDefinition section, Dictionary<string, object> parameters, bool isStatus, ArrayList dimensionList, System.UInt16[] indexVal, int level, string defValue)
        {
            // Clears this level and every deeper one before the loop (StartLevel is passed level -
            // 1 and starts one above it), so deeper counters begin at 0 for each outer value.
            StartLevel(indexVal, level - 1);
            var dim = dimensionList[level] as Dictionary<string, object>;
            // noOfElements is the last index, not the count. A missing or non-dictionary entry
            // gives 0 and therefore exactly one pass.
            var noOfElements = (dim != null && dim.ContainsKey("elements")) ? Convert.ToInt32(dim["elements"]) - 1 : 0;
            for (ushort l = 0; l <= noOfElements; l++)
            {
                indexVal[level] = l;
                if (level < dimensionList.Count - 1)
                {
                    this.TraverseDefaultValues(command, section, parameters, isStatus, dimensionList, indexVal, (level + 1), defValue);
                }
                else
                {
                    // Looks up the element value in the raw "default" entry by the full index.
                    // When that yields nothing, the entry-wide fallback is used, which is empty
                    // for an array default.
                    string tempDefValue = getDefValue(parameters.ContainsKey("default") ? parameters["default"] : null, indexVal);
                    if (tempDefValue == null)
                    {
                        tempDefValue = defValue;                        
                    }
                    this.setSMSCommandValues(command, section, parameters, isStatus, tempDefValue);
                    SetIndex(command, indexVal);
                    this.addNamedCommand(string.Empty, 0, command, !this.settings.NamedCommands.ContainsKey(command.CommandName));
                }
            }
        }

        /// <summary>
        /// Picks the default for one element. A scalar default applies to every element. An array
        /// default is descended level by level, and a scalar met before the last level is used only
        /// when the index at that level and at every deeper level is 0. Example: default
        /// [[1,2],[3,4]] with index [1,0] yields "3"; default [7,8] with index [0,0] yields "7",
        /// and with [0,1] yields null.
        /// </summary>
        private string getDefValue(object defValue, System.UInt16[] indexVal)
        {
            if (IsValidateDefValueType(defValue))
            {
                return defValue.ToString();
            }

            for (int i = 0; i < indexVal.Length; i++)
            {
                defValue = getDefObject(defValue, indexVal, i);
                if (defValue == null)
                {
                    return null;
                }
                if (IsValidateDefValueType(defValue))
                {
                    if (isFirst(indexVal, i))
                    {
                        return defValue.ToString();
                    }
                    return null;
                }
            }
            ArrayList tempAl = defValue as ArrayList;
            if (indexVal[indexVal.Length - 1] < (tempAl != null ? tempAl.Count : 0))
            {
                defValue = tempAl[indexVal[indexVal.Length - 1]];
                if (!IsValidateDefValueType(defValue))
                {
                    return null;
                }
                return defValue.ToString();
            }
            return null;
        }

        /// <summary>
        /// Performs one descent step. It returns the element at indexVal[level] of a list default,
        /// or the object itself when it is already scalar or level is the last one. It returns null
        /// when the index is out of range or the object is not a list. The last level is left to
        /// getDefValue.
        /// </summary>
        private object getDefObject(object DefObject, System.UInt16[] indexVal, int level)
        {
            if (IsValidateDefValueType(DefObject) || level == indexVal.Length-1)
            {
                return DefObject;
            }
            ArrayList vList = DefObject as ArrayList;
            if (indexVal[level] < (vList != null ? vList.Count : 0))
            {
                return vList[indexVal[level]];
            }
            return null;
        }

        /// <summary>
        /// Zeroes the counters after the given level: level -1 clears them all, and level 0 keeps
        /// slot 0. A null array is ignored.
        /// </summary>
        private void StartLevel(System.UInt16[] indexVal, int level = -1)
        {
            level++;
            while (level < (indexVal != null ? indexVal.Length : 0))
            {
                indexVal[level] = 0;
                level++;
            }
        }

        /// <summary>
        /// Formats the index vector as a bracketed list; for example [1,0,2] becomes "[1,0,2]".
        /// Null or empty input gives the empty string.
        /// </summary>
        private string GetIndexString(System.UInt16[] indexVal)
        {
            if ((indexVal != null ? indexVal.Length : 0) > 0)
            {
                string start = string.Format("[{0}", indexVal[0]);
                for (int i = 1; i < indexVal?.Length; i++)
                {
                    start += string.Format(",{0}", indexVal[i]);
                }
                return start + "]";
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies the element index into the command. The dimension becomes the vector length,
        /// slots 0 to 3 go to UATv2Index1 to 4, and slots 4 to 7 go to UATv3Index5 to 8. The index
        /// text is then inserted before the first '|' of the name, so "gain|5|2" with [1,0] becomes
        /// "gain[1,0]|5|2"; a name without '|' gets the index appended.
        /// </summary>
        private void SetIndex(SMSCommand command, System.UInt16[] indexVal)
        {
            command.dimension = (byte)(indexVal != null ? indexVal.Length : 0);
            // With more than eight dimensions, no index field is set, although dimension still
            // records the full length.
            if (command.dimension <= 8)
            {
                if (command.dimension >= 8)
                {
                    command.UATv3Index8 = indexVal[7];
                }
                if (command.dimension >= 7)
                {
                    command.UATv3Index7 = indexVal[6];
                }
                if (command.dimension >= 6)
                {
                    command.UATv3Index6 = indexVal[5];
                }
                if (command.dimension >= 5)
                {
                    command.UATv3Index5 = indexVal[4];
                }
                if (command.dimension >= 4)
                {
                    command.UATv2Index4 = indexVal[3];
                }
                if (command.dimension >= 3)
                {
                    command.UATv2Index3 = indexVal[2];
                }
                if (command.dimension >= 2)
                {
                    command.UATv2Index2 = indexVal[1];
                }
                if (command.dimension >= 1)
                {
                    command.UATv2Index1 = indexVal[0];
                }
            }
            int idx = command.CommandName.IndexOf('|');
            if (0 > idx)
            {
                command.CommandName += this.GetIndexString(indexVal);
                return;
            }
            command.CommandName = command.CommandName.Insert(idx, this.GetIndexString(indexVal));
        }

        /// <summary>
        /// Returns true when every index from level to the end is 0. A negative level starts at 0,
        /// and a level past the end gives false. Example: for [1,0,0], level 1 gives true and level
        /// 0 gives false.
        /// </summary>
        private bool isFirst(System.UInt16[] indexVal, int level)
        {
            if (level >= indexVal.Length)
            {
                return false;
            }
            if (level < 0)
            {
                level = 0;
            }
            while (level < indexVal.Length)
            {
                if (0 < indexVal[level])
                {
                    return false;
                }
                level++;
            }
            return true;
        }

        /// <summary>
        /// Serialises the commands and sequences with BinaryFormatter into an SMSCommandExchange,
        /// replacing any existing file. Returns the empty string on success. On any exception, the
        /// partly written file is deleted and the formatted save error with the exception message
        /// is returned.
        /// </summary>
        internal string ExportTo(string path, ICollection<SMSCommand> commands, ICollection<SMSCommandSequence> sequences)
        {
            var toStore = new SMSCommandExchange
            {
                Commands = new List<SMSCommand>(commands),
                Sequences = new List<SMSCommandSequence>(sequences)
            };
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(fs, toStore);
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return string.Format(SmartFrame.App.Properties.Resources.err_SavingFile + ": " + e.Message, path);
            }
        }

        /// <summary>
        /// Entry point for everything arriving on commandInput, and for commandOutput's own events
        /// while SendCANData is on. Simulation and replay steps are passed on untouched. Other data
        /// is handled only when it is an SFCommand whose switch belongs to this module, and results
        /// are written into sfCommand.Results for the sender to read.
        /// </summary>
        private void CommandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Forward CAN Data or evaluate SF commands
            if (e.SyncType == SyncType.CANSimulationStep || e.SyncType == SyncType.CANReplayStep)
            {
                // Without SendCANData, the step goes back out on commandOutput; with it, the step
                // is put on the frame output, canDataOutput.
                if (!this.settings.SendCANData)
                {
                    this.commandOutput.RaiseNewDataEvent(e);
                    return;
                }
                this.canDataOutput.RaiseNewDataEvent(e);
                return;
            }

            SFCommand sfCommand = e.NewData as SFCommand;
            if (sfCommand == null)
            {
                return;
            }

            switch (sfCommand.Command)
            {
                case SFCommandSwitch.SendSMS:
                case SFCommandSwitch.SendRawMessage:
                case SFCommandSwitch.SendCANSpec:
                case SFCommandSwitch.SetCANSpecIDMapping:
                case SFCommandSwitch.SendBatch:
                case SFCommandSwitch.StartManagerSwitch:
                case SFCommandSwitch.SetParameter:
                case SFCommandSwitch.RegisterProtocol:
                    // Results are cleared once for all handled switches, so each handler appends
                    // to an empty list. A request without parameters is answered [false, message]
                    // before any handler runs.
                    sfCommand.Results.Clear();
                    if (sfCommand.Parameters.Count == 0)
                    {
                        sfCommand.Results.Add(false);
                        sfCommand.Results.Add(string.Format(SFCommand.SFResult_InvalidParameterCount, 0));
                        return;
                    }

                    switch (sfCommand.Command)
                    {
                        case SFCommandSwitch.SendCANSpec:
                        case SFCommandSwitch.SetCANSpecIDMapping:
                            this.HandleSFCommand_NewCANSPec(sfCommand);
                            break;
                        case SFCommandSwitch.SendBatch:
                            this.HandleSFCommand_Batch(sfCommand);
                            break;
                        case SFCommandSwitch.SendRawMessage:
                            this.HandleSFCommand_RawData(sfCommand);
                            break;
                        case SFCommandSwitch.StartManagerSwitch:
                            this.HandleSFCommand_Manager(sfCommand);
                            break;
                        case SFCommandSwitch.SetParameter:
                            this.HandleSFCommand_Parameter(sfCommand);
                            break;
                        case SFCommandSwitch.SendSMS:
                            this.HandleSFCommand_SendSMS(sfCommand);
                            break;
                    }
                    // RegisterProtocol is not in the inner switch. It needs exactly two int
                    // parameters, the device number and the protocol value cast to
                    // ApplicationProtocolType, and answers [success] or [false, message].
                    if (sfCommand.Command == SFCommandSwitch.RegisterProtocol)
                    {
                        if (sfCommand.Parameters.Count == 2 && 
                            sfCommand.Parameters[0] is int && 
                            sfCommand.Parameters[1] is int)
                        {
                            var success = InterfaceCommander.Instance.RegisterDevice((int)sfCommand.Parameters[0],
                                (ApplicationProtocolType)sfCommand.Parameters[1]);
                            sfCommand.Results.Clear();
                            sfCommand.Results.Add(success);
                        }
                        else
                        {
                            sfCommand.Results.Clear();
                            sfCommand.Results.Add(false);
                            sfCommand.Results.Add(string.Format(SFCommand.SFResult_InvalidParameterCount, 0));
                     
                        }

                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds one command from parameters 0 to 6 with SMSCommand.Create and sends it as a
        /// write, a read or both, according to its mode. Fewer than seven parameters give [false,
        /// message]. The built command replaces Parameters[0], so the caller can read it back.
        /// </summary>
        private void HandleSFCommand_RawData(SFCommand sfCommand)
        {
            //1: CAN Number, 2: Device Number, 3: Ident (as hex-String, with or without leading 0x), 4: DLC, 5: Data (as Hex-String), 6: Read/Write/Both
            if (sfCommand.Parameters.Count < 7)
            {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add(string.Format(SFCommand.SFResult_InvalidParameterCount, sfCommand.Parameters.Count));
                return;
            }

            // Parameters 7 and 8, used only when both are present, set the UAT version and the
            // bumperspeed value; the defaults are version 2 and 0. The unboxing casts need exactly
            // a boxed byte and a boxed uint; otherwise they throw.
            byte uatVersion = 2;
            uint bumperspeed = 0;
            if (sfCommand.Parameters.Count >= 9)
            {
                uatVersion = (byte)sfCommand.Parameters[7];
                bumperspeed = (uint)sfCommand.Parameters[8];
            }

            var command = SMSCommand.Create(sfCommand.Parameters[0], Convert.ToInt32(sfCommand.Parameters[1]), Convert.ToInt32(sfCommand.Parameters[2]), Convert.ToInt32(sfCommand.Parameters[3]), sfCommand.Parameters[4], (DataTypes)sfCommand.Parameters[5], (ReadWriteModes)sfCommand.Parameters[6], uatVersion, bumperspeed);

            if (command == null)
            {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add(string.Format(SFCommand.SFResult_InvalidParameter, SFCommand.SFResult_InvalidParameter_Unknown));
                return;
            }
            // When the fifth parameter's text is "Both", the command is first sent on Bus(1), then
            // switched to Bus(2) and sent again through the common send below. Results then holds
            // the send outcomes for both buses, followed by true.
            if (sfCommand.Parameters[4].ToString() == "Both")
            {
                command.CANNumber = CommandUtil.Bus(1);
                sfCommand.Parameters[0] = command;
                if (command.ParReadWrite == ReadWriteModes.Write || command.ParReadWrite == ReadWriteModes.WriteRead)
                    sfCommand.Results.Add(this.SendCommand(command, ReadWriteModes.Write));
                if (command.ParReadWrite == ReadWriteModes.ReadOnly || command.ParReadWrite == ReadWriteModes.WriteRead)
                    sfCommand.Results.Add(this.SendCommand(command, ReadWriteModes.ReadOnly));

                command.CANNumber = CommandUtil.Bus(2);
            }

            // Each send adds one bool. A WriteRead command sends a write and a separate read, so
            // for one bus Results becomes [write, read, true].
            sfCommand.Parameters[0] = command;
            if (command.ParReadWrite == ReadWriteModes.Write || command.ParReadWrite == ReadWriteModes.WriteRead)
                sfCommand.Results.Add(this.SendCommand(command, ReadWriteModes.Write));
            if (command.ParReadWrite == ReadWriteModes.ReadOnly || command.ParReadWrite == ReadWriteModes.WriteRead)
                sfCommand.Results.Add(this.SendCommand(command, ReadWriteModes.ReadOnly));
            sfCommand.Results.Add(true);
        }

        /// <summary>
        /// Sends a batch described by the command's parameters through
        /// CommanderUtil.SendBatchSMSCommand. Without a BatchHelper, the answer is [false,
        /// "BatchHelper is null."].
        /// </summary>
        private void HandleSFCommand_Batch(SFCommand sfCommand)
        {
            if (this.BatchHelper == null)
            {
                sfCommand.Results.Clear();
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("BatchHelper is null.");
                return;
            }

            CommanderUtil.SendBatchSMSCommand(this.BatchHelper, sfCommand);
        }

        /// <summary>
        /// A first parameter that is not an SMSCommand is handled as a raw frame request. A command
        /// followed by a sensor setup dictionary sends the three setup frames and answers one bool;
        /// anything else uses the default send path.
        /// </summary>
        private void HandleSFCommand_SendSMS(SFCommand sfCommand)
        {
            if (!(sfCommand.Parameters[0] is SMSCommand))
            {
                this.HandleSFCommand_RawData(sfCommand);
                return;
            }
            if (sfCommand.Parameters.Count > 1 && sfCommand.Parameters[1] is Dictionary<CommandUtil.SensorPositionSetupValues, float>)
            {
                var b = this.SendSensorSetupCommand(sfCommand.Parameters[0] as SMSCommand, sfCommand.Parameters[1] as Dictionary<CommandUtil.SensorPositionSetupValues, float>);
                sfCommand.Results.Add(b);
                return;
            }
            this.HandleSFCommand_SendSMS_Default(sfCommand);
        }

        /// <summary>
        /// Stores the device list from Parameters[3] only when at least four parameters are given
        /// and it is an IList of int triples. No result is added in any case, and the first two
        /// parameters are not read here.
        /// </summary>
        private void HandleSFCommand_NewCANSPec(SFCommand sfCommand)
        {
            //1: bool newSpec, 2: SendListMessage, 3: CANSpecDefinedDevices
            if (sfCommand.Parameters.Count > 3)
            {
                IList<Tuple<int, int, int>> CANSpecDefinedDevs = sfCommand.Parameters[3] as IList<Tuple<int, int, int>>;
                if (CANSpecDefinedDevs == null)
                {
                    return;
                }
                this.CANSpecDefinedDevices = CANSpecDefinedDevs;
            }
        }



        /// <summary>
        /// A WriteRead command is first checked with HWMonitor.CheckCAN; if the check fails, the
        /// answer is [false]. If the check reports ch == 1, the write and the read are sent as two
        /// separate frames and two bools are added. Any other command, or a ch other than 1, is
        /// sent once with its own mode.
        /// </summary>
        private void HandleSFCommand_SendSMS_Default(SFCommand sfCommand)
        {
            var cmd = sfCommand.Parameters[0] as SMSCommand;
            if (cmd.ParReadWrite == ReadWriteModes.WriteRead)
            {
                int bus = 0;
                int ch = 0;
                if (!ModuleManager.Instance.HWMonitor.CheckCAN(cmd.CANNumber.ToString(), ref bus, ref ch))
                {
                    sfCommand.Results.Add(false);
                    return;
                }
                if (ch == 1)
                {
                    sfCommand.Results.Add(this.SendCommand(cmd, ReadWriteModes.Write));
                    sfCommand.Results.Add(this.SendCommand(cmd, ReadWriteModes.ReadOnly));
                    return;
                }
            }

            sfCommand.Results.Add(this.SendCommand(cmd));
        }


        /// <summary>
        /// Answers the "SMSDeviceManager" request with (true, DeviceManager) and passes every other
        /// parameter name to the base class. Fewer than two parameters give the count error.
        /// </summary>
        protected override object HandleSFCommand_GetParameter(SFCommand sfCommand)
        {
            // Parameters:
            // 1: Switch
            // 2: Parameter name
            if (sfCommand.Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, sfCommand.Parameters.Count);
            }

            var getParameter = sfCommand.Parameters[1] as string;
            switch (getParameter)
            {
                case ("SMSDeviceManager"):
                    return new Tuple<bool, object>(true, this.DeviceManager);
                default:
                    return base.HandleSFCommand_GetParameter(sfCommand);
            }            
        }

        /// <summary>
        /// Full InterpretedCANData updates are acted on only while logging, or when they carry a
        /// completed sensor list or a newly loaded CAN spec. Single interpreted channels are always
        /// dispatched by type.
        /// </summary>
        private void DataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.NewData is InterpretedCANData)
            {
                if (e.SyncType == SyncType.Logging || (e.NewData as InterpretedCANData).IsCompletedSensorList || (e.NewData as InterpretedCANData).NewCANSpecLoaded)
                {
                    this.CANMessageReceived(sender, e.NewData as InterpretedCANData);
                }
                return;
            }

            IInterpretedChannel channel = e.NewData as IInterpretedChannel;
            if (channel != null)
            {
                this.NewInterpretedChannelReceived(sender, channel);
            }
        }

        /// <summary>
        /// Passes the sensor entry that triggered the update to the UATv4 reply handler, but only
        /// when the index is valid and that entry was interpreted as a UAT_v4_Response. The replies
        /// end in BatchHelper.UATV4ParameterReceived.
        /// </summary>
        private void CANMessageReceived(object sender, InterpretedCANData Data)
        {
            if (Data.TriggeredSensorID >= 0
                && Data.SensorList.Count > Data.TriggeredSensorID
                && ((short)Data.SensorList[Data.TriggeredSensorID].InterpretationType) == (short)InterpretationTypes.UAT_v4_Response)
            {
                GenericDataHandler.HandleUATv4Response(Data.SensorList[Data.TriggeredSensorID], BatchHelper.UATV4ParameterReceived);
            }
        }

        /// <summary>
        /// Routes each interpreted reply type to the matching decoder, which reports into
        /// BatchHelper: G2 and Sigpack replies as plain parameters, UATv1 and UATv2 with their
        /// version number, and UATv4 through its own callback. Other types are ignored.
        /// </summary>
        private void NewInterpretedChannelReceived(object sender, IInterpretedChannel channel)
        {
            if (channel == null)
            {
                return;
            }

            switch (channel.InterpretationType)
            {
                case InterpretationTypes.G2Msg:
                    GenericDataHandler.HandleResponse2G(channel, BatchHelper.ParameterReceived);
                    break;
                case InterpretationTypes.SigpackResponse:
                    GenericDataHandler.HandleResponse(channel, BatchHelper.ParameterReceived);
                    break;
                case InterpretationTypes.UATv1:
                    GenericDataHandler.HandleUATResponse(channel, 1, BatchHelper.UATParameterReceived); // Version 1
                    break;
                case InterpretationTypes.UATv2:
                    GenericDataHandler.HandleUATResponse(channel, 2, BatchHelper.UATParameterReceived); // Version 2
                    break;
                case InterpretationTypes.UATv4:
                    GenericDataHandler.HandleUATv4Response(channel, BatchHelper.UATV4ParameterReceived);
                    break;
                default:
                    break;
            }           
        }

        /// <summary>
        /// Runs one repository or send operation selected by Parameters[0]. BreakRunningBatch is
        /// handled before the lock, so it can cancel a batch while a named send holds ManagerMutex.
        /// Every other operation runs under ManagerMutex, and any exception becomes an
        /// invalid-parameter message.
        /// </summary>
        private void HandleSFCommand_Manager(SFCommand sfCommand)
        {
            if (sfCommand == null)
            {
                return;
            }
            object ret = string.Empty;
            if (sfCommand.Parameters[0] is SMSCommandSequenceOp && (SMSCommandSequenceOp)sfCommand.Parameters[0] == SMSCommandSequenceOp.BreakRunningBatch)
            {
                try
                {
                    HandleBreakRunningBatch();
                    // The result is [true] once HandleBreakRunningBatch returns, even when no
                    // batch was running; only an exception gives [false].
                    sfCommand.Results.Add(true);
                } catch (Exception) {
                    sfCommand.Results.Add(false);
                }
                return;
            }

            lock (this.settings.ManagerMutex)
            {
                try
                {
                    if (!(sfCommand.Parameters[0] is SMSCommandSequenceOp))
                    {
                        ret = string.Format(SFCommand.SFResult_InvalidParameter, 0);
                        return;
                    }
                    switch ((SMSCommandSequenceOp)sfCommand.Parameters[0])
                    {
                        case SMSCommandSequenceOp.Add:
                            ret = this.HandleAddNamedCommand(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.Get:
                            ret = this.HandleGetNamedCommand(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.Update:
                            ret = this.HandleUpdateNamedCommand(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.Remove:
                            ret = this.HandleRemoveNamedCommand(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.Send:
                            ret = this.HandleSendNamedCommand(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.AddNamedSequence:
                            ret = this.HandleAddNamedSequence(sfCommand.Parameters, true);
                            break;
                        case SMSCommandSequenceOp.GetNamedSequence:
                            ret = this.HandleGetNamedSequence(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.UpdateNamedSequence:
                            ret = this.HandleUpdateNamedSequence(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.RemoveNamedSequence:
                            ret = this.HandleRemoveNamedSequence(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.SendNamedSequence:
                            ret = this.HandleSendNamedSequence(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.GetResolvedSequence:
                            ret = this.HandleGetResolvedSequence(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.NamedCommand:
                            ret = this.HandleListNamedCommand();
                            break;
                        case SMSCommandSequenceOp.NamedSequence:
                            ret = this.HandleListNamedSequence();
                            break;
                        case SMSCommandSequenceOp.ExportSequencesToFile:
                            ret = this.HandleExportSequence(sfCommand.Parameters);
                            break;
                        case SMSCommandSequenceOp.ImportSequencesFromFile:
                            ret = this.HandleImportSequence(sfCommand.Parameters);
                            break;
                        default:
                            ret = string.Format(SFCommand.SFResult_InvalidParameter, 0);
                            break;
                    }
                }
                catch
                {
                    ret = string.Format(SFCommand.SFResult_InvalidParameter, SFCommand.SFResult_InvalidParameter_Unknown);
                }
                finally
                {
                    // The finally block turns the handler's return value into Results, and it also
                    // runs after the early return for a non-operation parameter. A three-item
                    // tuple gives [bool, message] plus the payload if it is not null. A four-item
                    // tuple, returned by sends, gives [bool, message, received, responses] with
                    // trailing nulls left out. Anything else gives [true, value] when the value is
                    // a non-string or an empty string, and [false, message] otherwise; for
                    // example, a listing gives [true, list].
                    if (ret is Tuple<bool, string, object>)
                    {
                        var doubleResult = ret as Tuple<bool, string, object>;
                        sfCommand.Results.Add(doubleResult.Item1);
                        sfCommand.Results.Add(doubleResult.Item2);
                        if (doubleResult.Item3 != null)
                        {
                            sfCommand.Results.Add(doubleResult.Item3);
                        }
                    }
                    else if (ret is Tuple<bool, string, object, object>)
                    {
                        var tripleResult = ret as Tuple<bool, string, object, object>;
                        sfCommand.Results.Add(tripleResult.Item1);
                        sfCommand.Results.Add(tripleResult.Item2);
                        if (tripleResult.Item4 != null || tripleResult.Item3 != null)
                        {
                            sfCommand.Results.Add(tripleResult.Item3);
                        }
                        if (tripleResult.Item4 != null)
                        {
                            sfCommand.Results.Add(tripleResult.Item4);
                        }
                    }
                    else
                    {
                        var okMsg = !(ret is string) || string.IsNullOrEmpty(ret as string);
                        sfCommand.Results.Add(okMsg);
                        sfCommand.Results.Add(ret);
                    }
                }
            }
        }

        /// <summary>
        /// Lists command names, hiding private commands whose name begins with the private prefix
        /// of an existing sequence. Example: while sequence "Init" is stored, "##Init.2" is left
        /// out; a "##" name whose sequence is gone is still listed.
        /// </summary>
        private object HandleListNamedCommand()
        {
            var seqList = this.HandleListNamedSequence() as List<string>;
            var cmdList = new List<string>();
            foreach (var cmdName in this.settings.NamedCommands.Keys)
            {
                if (cmdName.StartsWith("##"))
                {
                    var bFound = false;
                    foreach (var item in seqList)
                    {
                        if (cmdName.StartsWith(this.getPrivatePrefix(item)))
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound)
                    {
                        continue;
                    }

                }
                cmdList.Add(cmdName);
            }
            return cmdList;
        }

        /// <summary>
        /// Returns a copy of the stored command, so the caller cannot change the repository entry
        /// through the result.
        /// </summary>
        private object HandleGetNamedCommand(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }
            var name = Parameters[1] as string;
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (!this.settings.NamedCommands.ContainsKey(name))
            {
                return string.Format(SFResult_InvalidName, name, "NamedCommands", SFResult_NameNotDefined);
            }
            return new SMSCommand(this.settings.NamedCommands[name]);
        }

        /// <summary>
        /// Stores a copy of Parameters[1] under its own name, rejecting blank names and names that
        /// NameDefined already reports. When the last parameter is a module, it is named as the
        /// sender of the change notification; otherwise the notification has no sender.
        /// </summary>
        private object HandleAddNamedCommand(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }
            var cmd = Parameters[1] as SMSCommand;
            if (cmd == null)
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (string.IsNullOrWhiteSpace(cmd.CommandName))
            {
                return string.Format(SFResult_InvalidName, SFResult_EmptyName, "NamedCommands", string.Empty);
            }

            if (settings.NameDefined(cmd.CommandName))
            {
                return string.Format(SFResult_InvalidName, cmd.CommandName, "NamedCommands", SFResult_NameAlreadyUsed);
            }

            this.settings.NamedCommands[cmd.CommandName] = new SMSCommand(cmd);
            this.NotifyChangedRepository(Parameters[Parameters.Count - 1] as SmartFrameModule, SMSCommandSequenceOp.Add, cmd.CommandName);
            return string.Empty;
        }

        /// <summary>
        /// Replaces an existing command with a copy; unlike Add, it requires the name to exist
        /// already.
        /// </summary>
        private object HandleUpdateNamedCommand(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }

            var cmd = Parameters[1] as SMSCommand;
            if (cmd == null)
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (string.IsNullOrWhiteSpace(cmd.CommandName))
            {
                return string.Format(SFResult_InvalidName, SFResult_EmptyName, "NamedCommands", string.Empty);
            }

            if (!this.settings.NamedCommands.ContainsKey(cmd.CommandName))
            {
                return string.Format(SFResult_InvalidName, cmd.CommandName, "NamedCommands", SFResult_NameNotDefined);
            }

            this.settings.NamedCommands[cmd.CommandName] = new SMSCommand(cmd);
            this.NotifyChangedRepository(Parameters[Parameters.Count - 1] as SmartFrameModule, SMSCommandSequenceOp.Update, cmd.CommandName);
            return string.Empty;
        }

        /// <summary>
        /// Refuses to remove a command that settings.CommandUsed reports as in use; otherwise it
        /// deletes the command and notifies listeners.
        /// </summary>
        private object HandleRemoveNamedCommand(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }
            var name = Parameters[1] as string;
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (!this.settings.NamedCommands.ContainsKey(name))
            {
                return string.Format(SFResult_InvalidName, name, "NamedCommands", SFResult_NameNotDefined);
            }

            if (settings.CommandUsed(name))
            {
                return string.Format(SFResult_CommandInUse, name);
            }

            this.settings.NamedCommands.Remove(name);
            this.NotifyChangedRepository(Parameters[Parameters.Count - 1] as SmartFrameModule, SMSCommandSequenceOp.Remove, name);
            return string.Empty;
        }

        /// <summary>
        /// Parses the command form from Parameters[1] onward and sends it with the configured query
        /// timeout. The answer is SendExecItem's four-item tuple or an error string.
        /// </summary>
        private object HandleSendNamedCommand(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }
            var cmdToSend = this.getExecCommand(Parameters, 1);
            if (cmdToSend == null)
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, "1...");
            }

            return this.SendExecItem(cmdToSend, settings.SendQueryTimeOut);
        }

        /// <summary>
        /// Returns a new list, so later repository changes do not alter the caller's copy.
        /// </summary>
        private object HandleListNamedSequence()
        {
            return new List<string>(this.settings.NamedSequences.Keys);
        }

        /// <summary>
        /// Returns a copy of the stored sequence, so the caller cannot change the repository entry
        /// through the result.
        /// </summary>
        private object HandleGetNamedSequence(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }
            var name = Parameters[1] as string;
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (!this.settings.NamedSequences.ContainsKey(name))
            {
                return string.Format(SFResult_InvalidName, name, "NamedSequences", SFResult_NameNotDefined);
            }
            return new SMSCommandSequence(this.settings.NamedSequences[name]);
        }

        /// <summary>
        /// Creates a sequence either from a sequence object in Parameters[1], or from a name in
        /// Parameters[1] followed by items from Parameters[2] on. The name must not be in use.
        /// isAdd is true for Add and false when called from HandleUpdateNamedSequence; it controls
        /// whether addNamedCommand may overwrite the private commands it generates.
        /// </summary>
        private object HandleAddNamedSequence(List<object> Parameters, bool isAdd)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }

            var cmdSeq = Parameters[1] as SMSCommandSequence;
            var seqName = (cmdSeq == null) ? (Parameters[1] as string) : cmdSeq.SequenceName;
            if (string.IsNullOrWhiteSpace(seqName))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (this.settings.NameDefined(seqName))
            {
                return string.Format(SFResult_InvalidName, seqName, "NamedSequences", SFResult_NameAlreadyUsed);
            }
            // A complete sequence object is checked with CheckValidSequence and stored as a copy;
            // this branch returns without sending a change notification.
            if (cmdSeq != null)
            {
                if (!this.settings.CheckValidSequence(cmdSeq.Commands))
                {
                    return SFResult_SequenceWithUnknownCmd;
                }
                this.settings.NamedSequences[seqName] = new SMSCommandSequence(cmdSeq);
                return string.Empty;
            }
            if (Parameters.Count < 3)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }

            SMSCommandSequence seq = new SMSCommandSequence(seqName);

            // Each further parameter adds items or sets the sequence's mode or target. The first
            // error stops the loop, and nothing is stored under seqName. Parameter numbers in
            // messages are positions in Parameters, starting at 2.
            for (int i = 2; i < Parameters.Count; i++)
            {
                var ret = this.ParameterAdjustSequence(seq, i, Parameters[i], isAdd);
                if (!string.IsNullOrWhiteSpace(ret))
                {
                    return ret;
                }
            }

            // A sequence that ends up with no items is rejected even if every parameter was
            // accepted, for example when only a mode and a target were given.
            if (seq.Commands.Count == 0)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }

            this.settings.NamedSequences[seqName] = seq;

            this.NotifyChangedRepository(Parameters[Parameters.Count - 1] as SmartFrameModule, SMSCommandSequenceOp.AddNamedSequence, seqName);

            return string.Empty;
        }

        /// <summary>
        /// Implemented as remove then re-add with isAdd false, so the NameDefined check in
        /// HandleAddNamedSequence does not meet the sequence's own entry. On failure, the old
        /// sequence is put back. On success, private "##name." commands that CommandUsed no longer
        /// reports are deleted.
        /// </summary>
        private object HandleUpdateNamedSequence(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }

            var cmdSeq = Parameters[1] as SMSCommandSequence;
            var seqName = (cmdSeq == null) ? (Parameters[1] as string) : cmdSeq.SequenceName;
            if (string.IsNullOrWhiteSpace(seqName))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (!this.settings.NamedSequences.ContainsKey(seqName))
            {
                return string.Format(SFResult_InvalidName, seqName, "NamedSequences", SFResult_NameNotDefined);
            }

            var oldValue = this.settings.NamedSequences[seqName];
            this.settings.NamedSequences.Remove(seqName);
            var ret = this.HandleAddNamedSequence(Parameters, false) as string;
            if (!string.IsNullOrWhiteSpace(ret))
            {
                this.settings.NamedSequences[seqName] = oldValue;
            }
            else
            {
                var privatePrefix = this.getPrivatePrefix(seqName);
                foreach (var item in this.settings.NamedCommands.Keys.ToList())
                {
                    if (!item.StartsWith(privatePrefix))
                    {
                        continue;
                    }

                    if (this.settings.CommandUsed(item))
                    {
                        continue;
                    }

                    this.settings.NamedCommands.Remove(item);
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes a sequence that CommandUsed does not report as in use, then deletes its private
        /// "##name." commands that are no longer used, and notifies listeners.
        /// </summary>
        private object HandleRemoveNamedSequence(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }
            var name = Parameters[1] as string;
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, 1);
            }

            if (!this.settings.NamedSequences.ContainsKey(name))
            {
                return string.Format(SFResult_InvalidName, name, "NamedCommands", SFResult_NameNotDefined);
            }

            if (settings.CommandUsed(name))
            {
                return string.Format(SFResult_CommandInUse, name);
            }

            this.settings.NamedSequences.Remove(name);
            var privatePrefix = this.getPrivatePrefix(name);
            foreach (var item in this.settings.NamedCommands.Keys.ToList())
            {
                if (!item.StartsWith(privatePrefix))
                {
                    continue;
                }

                if (this.settings.CommandUsed(item))
                {
                    continue;
                }

                this.settings.NamedCommands.Remove(item);
            }
            this.NotifyChangedRepository(Parameters[Parameters.Count - 1] as SmartFrameModule, SMSCommandSequenceOp.RemoveNamedSequence, name);
            return string.Empty;
        }

        /// <summary>
        /// Parses the sequence form from Parameters[1] and applies the trailing value list with
        /// setValues, where a non-empty answer is an error. It then sends with the configured
        /// timeout.
        /// </summary>
        private object HandleSendNamedSequence(List<object> Parameters)
        {
            if (Parameters.Count < 2)
            {
                return string.Format(SFCommand.SFResult_InvalidParameterCount, Parameters.Count);
            }
            List<object> values = null;
            var seqToSend = this.getExecSequence(Parameters, 1, ref values);
            if (seqToSend == null)
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, "1...");
            }

            var result = seqToSend.setValues(values);
            if (!string.IsNullOrWhiteSpace(result))
            {
                return string.Format(SFCommand.SFResult_InvalidParameter, "1...") + " " + result;
            }            

            return this.SendExecItem(seqToSend, settings.SendQueryTimeOut);
        }

        /// <summary>
        /// Not supported; it always returns the not-implemented message, which
        /// HandleSFCommand_Manager reports as [false, message].
        /// </summary>
        private object HandleGetResolvedSequence(List<object> Parameters)
        {
            return SFCommand.SFResult_NotImplemented;
        }

        /// <summary>
        /// Announces a repository change as a StartManagerSwitch command carrying the operation,
        /// the name and, when known, the sender module. The command is raised on a new thread, so
        /// the receivers, which can include this module's own input through the loopback, do not
        /// run inside the caller's ManagerMutex section.
        /// </summary>
        private void NotifyChangedRepository(object sender, SMSCommandSequenceOp op, string name)
        {
            if (this.commandOutput == null)
            {
                return;
            }

            SFCommand sfCommandToSend = new SFCommand(SFCommandSwitch.StartManagerSwitch);
            sfCommandToSend.Parameters.Clear();
            sfCommandToSend.Parameters.Add(op);
            sfCommandToSend.Parameters.Add(name);
            if (sender != null)
            {
                sfCommandToSend.Parameters.Add(sender);
            }
            new Thread(() => this.commandOutput.RaiseNewDataEvent(new DataEventArgs(sfCommandToSend))).Start();
        }

        /// <summary>
        /// Cancels the running batch only when BatchHelper exists and is active; the return value
        /// is always null.
        /// </summary>
        private object HandleBreakRunningBatch()
        {
            if (BatchHelper == null || !this.BatchHelper.IsActive)
            {
                return null;
            }
            this.BatchHelper.CancelBatch();

            return null;
        }

        /// <summary>
        /// Interprets one sequence parameter. An SMSSequenceItem, or a list of them, is copied in
        /// after its command names are checked. A mode or target sets the sequence-wide value, and
        /// anything else goes to getAddParCommand. Returns the empty string on success or an error
        /// message.
        /// </summary>
        private string ParameterAdjustSequence(SMSCommandSequence seq, int ParNr, object Par, bool isAdd)
        {
            if (Par is SMSSequenceItem)
            {
                var command = (Par as SMSSequenceItem).CommandName;
                if (!this.settings.NameDefined(command))
                {
                    return $"{string.Format(SFCommand.SFResult_InvalidParameter, ParNr)}: {SFResult_SequenceWithUnknownCmd} {command}";
                }
                seq.Commands.Add(new SMSSequenceItem(Par as SMSSequenceItem));
                return string.Empty;
            }

            var seqItems = Par as List<SMSSequenceItem>;
            if (seqItems != null)
            {
                if (!this.settings.CheckValidSequence(seqItems))
                {
                    return SFResult_SequenceWithUnknownCmd;
                }
                foreach (var item in seqItems)
                {
                    seq.Commands.Add(new SMSSequenceItem(item));
                }
                return string.Empty;
            }

            if (Par is SMSRWModeForCommander)
            {
                seq.RWMode = new SMSRWModeForCommander(Par as SMSRWModeForCommander);
                return string.Empty;
            }

            if (Par is SMSCommandTarget)
            {
                seq.Target = new SMSCommandTarget(Par as SMSCommandTarget);
                return string.Empty;
            }

            return this.getAddParCommand(seq, ParNr, Par, isAdd);
        }

        /// <summary>
        /// Adds one item from a command name, a command object or a collection describing one item.
        /// A command object is stored through addNamedCommand and, when it has no name, gets the
        /// private name for its position; for example, the third item of "Init" becomes "##Init.2".
        /// Returns "" on success.
        /// </summary>
        private string getAddParCommand(SMSCommandSequence seq, int ParNr, object Par, bool isAdd)
        {
            var tempErrorMsg = string.Format(SFCommand.SFResult_InvalidParameter, ParNr);
            var commandName = Par as string;
            if (commandName != null)
            {
                if (!this.settings.NameDefined(commandName))
                {
                    return $"{tempErrorMsg}: {SFResult_SequenceWithUnknownCmd} {commandName}";
                }
                seq.Commands.Add(new SMSSequenceItem(commandName));
                return string.Empty;
            }

            if (Par is SMSCommand)
            {
                var r = this.addNamedCommand(seq.SequenceName, seq.Commands.Count, Par as SMSCommand, isAdd);
                if (r is string)
                {
                    return r as string;
                }

                var cmd = r as SMSCommand;
                if (cmd == null)
                {
                    return tempErrorMsg;
                }
                seq.Commands.Add(new SMSSequenceItem(cmd.CommandName));
                return string.Empty;
            }

            // A collection is folded into one item by getAddPar: exactly one name or command, plus
            // an optional mode, target and value. Without a name or command, the item is rejected.
            var cmdPar = Par as ICollection<object>;
            if (cmdPar == null)
            {
                return tempErrorMsg;
            }

            var tempSi = new SMSSequenceItem();
            SMSCommand tempCmd = null;
            foreach (var item in cmdPar)
            {
                var rr = this.getAddPar(tempSi, ref tempCmd, item, seq.SequenceName, seq.Commands.Count, isAdd);
                if (!string.IsNullOrWhiteSpace(rr))
                {
                    return $"{tempErrorMsg}: {rr}";
                }
            }

            if (string.IsNullOrWhiteSpace(tempSi.CommandName))
            {
                return $"{tempErrorMsg}: {SFResult_SequenceWithUnknownCmd}";
            }

            seq.Commands.Add(tempSi);
            return string.Empty;
        }

        /// <summary>
        /// Applies one element of an item collection. cmd records whether the item already has its
        /// command, so a second name or command is rejected with SFResult_NameAlreadyUsed, and a
        /// name must be defined. Elements of any other type are accepted and ignored.
        /// </summary>
        private string getAddPar(SMSSequenceItem si, ref SMSCommand cmd, object Par, string seqName, int id, bool isAdd)
        {
            var commandName = Par as string;
            if (commandName != null)
            {
                if (cmd != null)
                {
                    return (SFResult_NameAlreadyUsed);
                }

                if (!this.settings.NameDefined(commandName))
                {
                    return $"{SFResult_SequenceWithUnknownCmd} {commandName}";
                }

                si.CommandName = commandName;
                cmd = new SMSCommand() { CommandName = commandName };
                return string.Empty;
            }

            if (Par is SMSCommand)
            {
                if (cmd != null)
                {
                    return (SFResult_NameAlreadyUsed);
                }
                var r = this.addNamedCommand(seqName, id, Par as SMSCommand, isAdd);
                if (r is string)
                {
                    return r as string;
                }

                var cmdToAdd = r as SMSCommand;
                if (cmdToAdd == null)
                {
                    return string.Format(SFCommand.SFResult_InvalidParameter, SFCommand.SFResult_InvalidParameter_Unknown);
                }
                cmd = cmdToAdd;
                si.CommandName = cmd.CommandName;
                return string.Empty;
            }

            if (Par is SMSRWModeForCommander)
            {
                si.RWMode = new SMSRWModeForCommander(Par as SMSRWModeForCommander);
                return string.Empty;
            }

            if (Par is SMSCommandTarget)
            {
                si.Target = new SMSCommandTarget(Par as SMSCommandTarget);
                return string.Empty;
            }

            if (Par is SMSParValueForCommander)
            {
                si.Value = new SMSParValueForCommander(Par as SMSParValueForCommander);
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Stores a copy of cmdPar and returns it, or returns an error string. A blank name is
        /// replaced by the private name for seqName and position id, for example "##Init.3". Name
        /// clashes are checked when isAdd is true or the command came with a name; an unnamed
        /// command during an update overwrites its private slot without a check.
        /// </summary>
        private object addNamedCommand(string seqName, int id, SMSCommand cmdPar, bool isAdd)
        {
            var newCmd = new SMSCommand(cmdPar);
            var bIsNoNameDefined = string.IsNullOrWhiteSpace(newCmd.CommandName);
            if (bIsNoNameDefined)
            {
                newCmd.CommandName = this.getPrivatePrefix(seqName) + id.ToString();
            }
            if (isAdd || !bIsNoNameDefined)
            {
                if (this.settings.NameDefined(newCmd.CommandName))
                {
                    // With isAdd, any existing name is an error. Without it, an existing name is
                    // overwritten unless every listed index and FD field, turned into text, is
                    // also a defined name; in that case the clash is reported.
                    if (isAdd ||
                        this.settings.NameDefined(newCmd.UATv2Index1.ToString()) &&
                        this.settings.NameDefined(newCmd.UATv2Index2.ToString()) &&
                        this.settings.NameDefined(newCmd.UATv2Index3.ToString()) &&
                        this.settings.NameDefined(newCmd.UATv2Index4.ToString()) &&
                        this.settings.NameDefined(newCmd.UATv3Index5.ToString()) &&
                        this.settings.NameDefined(newCmd.UATv3Index6.ToString()) &&
                        this.settings.NameDefined(newCmd.UATv3Index7.ToString()) &&
                        this.settings.NameDefined(newCmd.UATv3Index8.ToString()) &&
                        this.settings.NameDefined(newCmd.FD00.ToString()) &&
                        this.settings.NameDefined(newCmd.FD01.ToString()) &&
                        this.settings.NameDefined(newCmd.FD02.ToString()) &&
                        this.settings.NameDefined(newCmd.FD03.ToString()) &&
                        this.settings.NameDefined(newCmd.FD04.ToString()) &&
                        this.settings.NameDefined(newCmd.FD05.ToString()) &&
                        this.settings.NameDefined(newCmd.FD06.ToString()) &&
                        this.settings.NameDefined(newCmd.FD07.ToString()) &&
                        this.settings.NameDefined(newCmd.FD08.ToString()) &&
                        this.settings.NameDefined(newCmd.FD09.ToString()) &&
                        this.settings.NameDefined(newCmd.FD10.ToString()) &&
                        this.settings.NameDefined(newCmd.FD11.ToString()) &&
                        this.settings.NameDefined(newCmd.FD12.ToString()) &&
                        this.settings.NameDefined(newCmd.FD13.ToString()) &&
                        this.settings.NameDefined(newCmd.FD14.ToString()) &&
                        this.settings.NameDefined(newCmd.FD15.ToString()) &&
                        this.settings.NameDefined(newCmd.FD16.ToString()) &&
                        this.settings.NameDefined(newCmd.FD17.ToString()) &&
                        this.settings.NameDefined(newCmd.FD18.ToString()) &&
                        this.settings.NameDefined(newCmd.FD19.ToString()) &&
                        this.settings.NameDefined(newCmd.FD20.ToString()) &&
                        this.settings.NameDefined(newCmd.FD21.ToString()) &&
                        this.settings.NameDefined(newCmd.FD22.ToString()) &&
                        this.settings.NameDefined(newCmd.FD23.ToString()) &&
                        this.settings.NameDefined(newCmd.FD24.ToString()) &&
                        this.settings.NameDefined(newCmd.FD25.ToString()) &&
                        this.settings.NameDefined(newCmd.FD26.ToString()) &&
                        this.settings.NameDefined(newCmd.FD27.ToString()) &&
                        this.settings.NameDefined(newCmd.FD28.ToString()) &&
                        this.settings.NameDefined(newCmd.FD29.ToString()) &&
                        this.settings.NameDefined(newCmd.FD30.ToString()) &&
                        this.settings.NameDefined(newCmd.FD31.ToString()) &&
                        this.settings.NameDefined(newCmd.FD32.ToString()) &&
                        this.settings.NameDefined(newCmd.FD33.ToString()) &&
                        this.settings.NameDefined(newCmd.FD34.ToString()) &&
                        this.settings.NameDefined(newCmd.FD35.ToString()) &&
                        this.settings.NameDefined(newCmd.FD36.ToString()) &&
                        this.settings.NameDefined(newCmd.FD37.ToString()) &&
                        this.settings.NameDefined(newCmd.FD38.ToString()) &&
                        this.settings.NameDefined(newCmd.FD39.ToString()) &&
                        this.settings.NameDefined(newCmd.FD40.ToString()) &&
                        this.settings.NameDefined(newCmd.FD41.ToString()) &&
                        this.settings.NameDefined(newCmd.FD42.ToString()) &&
                        this.settings.NameDefined(newCmd.FD43.ToString()) &&
                        this.settings.NameDefined(newCmd.FD44.ToString()) &&
                        this.settings.NameDefined(newCmd.FD45.ToString()) &&
                        this.settings.NameDefined(newCmd.FD46.ToString()) &&
                        this.settings.NameDefined(newCmd.FD47.ToString()) &&
                        this.settings.NameDefined(newCmd.FD48.ToString()) &&
                        this.settings.NameDefined(newCmd.FD49.ToString()) &&
                        this.settings.NameDefined(newCmd.FD50.ToString()) &&
                        this.settings.NameDefined(newCmd.FD51.ToString()) &&
                        this.settings.NameDefined(newCmd.FD52.ToString()) &&
                        this.settings.NameDefined(newCmd.FD53.ToString()) &&
                        this.settings.NameDefined(newCmd.FD54.ToString()) &&
                        this.settings.NameDefined(newCmd.FD55.ToString()) &&
                        this.settings.NameDefined(newCmd.FD56.ToString()) &&
                        this.settings.NameDefined(newCmd.FD57.ToString()) &&
                        this.settings.NameDefined(newCmd.FD58.ToString()) &&
                        this.settings.NameDefined(newCmd.FD59.ToString()) &&
                        this.settings.NameDefined(newCmd.FD60.ToString()) &&
                        this.settings.NameDefined(newCmd.FD61.ToString()) &&
                        this.settings.NameDefined(newCmd.FD62.ToString()) &&
                        this.settings.NameDefined(newCmd.FD63.ToString()))
                    {
                            return string.Format(SFResult_InvalidName, newCmd.CommandName, "NamedCommands", SFResult_NameAlreadyUsed);
                    }
                    
                }
            }
            // The repository keeps the copy, so later changes to cmdPar, such as to the reused
            // template in ParamParse, do not reach it.
            this.settings.NamedCommands[newCmd.CommandName] = newCmd;
            return newCmd;
        }

        /// <summary>
        /// Builds the prefix for commands generated for a sequence; for example, "Init" gives
        /// "##Init.". HandleListNamedCommand and the sequence removal code match names by this
        /// prefix.
        /// </summary>
        private string getPrivatePrefix(string name)
        {
            return $"##{name}.";
        }

        #region SendCommand

        /// <summary>
        /// Single commands use this path, bypassing the batch helper, and report only whether their
        /// frames were handed to the output.
        /// </summary>
        internal bool SendCommand(SMSCommand smsCommand)
        {
            return this.SendCommand(smsCommand, -1);
        }

        /// <summary>
        /// Sends the command once with the given mode and then restores its own mode, so the
        /// caller's command object ends unchanged. The raw and default SendSMS paths use it to
        /// split a write-read into two frames.
        /// </summary>
        internal bool SendCommand(SMSCommand smsCommand, ReadWriteModes readWriteMode)
        {
            var storeReadWrite = smsCommand.ParReadWrite;
            smsCommand.ParReadWrite = readWriteMode;
            var bRet = this.SendCommand(smsCommand, -1);
            smsCommand.ParReadWrite = storeReadWrite;
            return bRet;
        }

        /// <summary>
        /// Prepares the command type and then builds frames. UAT commands go through
        /// SendCommandAsUAT; others are parsed into one CANData by CommandUtil.ParseCommand and
        /// sent. Logging happens after parsing and before the send. Any exception is handed to
        /// ErrorManager and gives false.
        /// </summary>
        internal bool SendCommand(SMSCommand smsCommand, int readWriteOffset)
        {
            try
            {
                smsCommand.SetCommandParameterType(readWriteOffset);

                if (smsCommand.SendAsUAT)
                {
                    return this.SendCommandAsUAT(smsCommand);
                }

                var canData = new CANData();
                if (!CommandUtil.ParseCommand(smsCommand, canData, true, false))
                {
                    return false;
                }
                if (this.settings.LogCmdSend)
                {
                    smsCommand.WriteToLog(this.settings.Name, null, canData.CAN);
                }
                return this.SendCANData(canData);
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e);
            }
            return false;
        }

        /// <summary>
        /// Builds a port data item for plain UATv3 commands (not FD or free frames) whose bus uses
        /// the TMIB14229 or GenericCAN2TMIB protocol. An existing UATv4BatchCommand is used as is,
        /// and any other command is wrapped in one. Every other case gives null, and the caller
        /// falls back to CAN frames.
        /// </summary>
        public static SFDataItem ParseUATCommand (SMSCommand smsCommand)
        {
            if (smsCommand.SendAsFD || smsCommand.SendAsFree || smsCommand.UATFormatVersion != UATFormatVersions.UATv3)
            {
                return null;
            }

            var alldevN = CommandUtil.getBusNo(smsCommand.CANNumber, 1);
            if (ApplicationProtocolType.TMIB14229 == InterfaceCommander.Instance.GetProtocol(alldevN) ||
                       ApplicationProtocolType.GenericCAN2TMIB == InterfaceCommander.Instance.GetProtocol(alldevN))
            {
                return CommandUtil.ParseUATBatchCommand(smsCommand is UATv4BatchCommand ?
                    smsCommand as UATBatchCommand : new UATv4BatchCommand(smsCommand));
            }
            return null;
        }

        /// <summary>
        /// Prefers the port path when ParseUATCommand yields a PortDataItem. Otherwise the command
        /// may span several CAN frames, which are sent in order, stopping at the first failure.
        /// Only the first frame's bus is logged, and only when at least one frame was built.
        /// </summary>
        private bool SendCommandAsUAT(SMSCommand smsCommand)
        {
            var pdi = ParseUATCommand(smsCommand) as PortDataItem;
            if (pdi != null)
            {
                return this.SendPortData(pdi);
            }

            CANData[] canData;
            if (!CommandUtil.ParseUATCommand(smsCommand, out canData))
            {
                return false;
            }
            for (int i = 0; i < canData.Length; i++)
            {
                if (!this.SendCANData(canData[i]))
                {
                    return false;
                }
            }

            if (this.settings.LogCmdSend && canData.Length > 0)
            {
                smsCommand.WriteToLog(this.settings.Name, null, canData[0].CAN);
            }

            return true;
        }

        /// <summary>
        /// Builds SendCommandReceiverDevices from the active buses and the CAN spec devices before
        /// each batch. The map stays null when the helpers return none, and it is reset to null
        /// when empty.
        /// </summary>
        private void PrepareReceiver()
        {
            this.SendCommandReceiverDevices = null;
            IDictionary<int, List<Tuple<int, int, bool>>> receivers = null;

            var wishSend = new List<int>();
            foreach (var can in ModuleManager.Instance.HWMonitor.CANBusNumbers)
            {
                // Odd bus numbers always qualify; an even bus qualifies only when
                // CheckIfCANIsSecBumper returns 0 for it. In both cases the channel must be active
                // in ConnectionManager. The virtual channel is always added afterwards.
                if (can % 2 == 1 || 0 == ModuleManager.Instance.HWMonitor.CheckIfCANIsSecBumper((int)can))
                {
                    if (ConnectionManager.Instance.IsChannelActiv((int)can))
                    {
                        wishSend.Add((int)can);
                    }
                }
            }

            wishSend.Add(CommunicationUtils.VirtualChannel);
            var availableDevices = ParameterBatchHelperUtils.getAvailableDevices(this.CANSpecDefinedDevices, wishSend);
            receivers = ParameterBatchHelperUtils.getAdjustSendCommandsReceiver(new Dictionary<int, List<Tuple<int, int, bool>>>(), availableDevices);
            if (receivers != null)
            {
                this.SendCommandReceiverDevices = ParameterBatchHelperUtils.getCommandReceiverDevices(receivers);
            }
            if (this.SendCommandReceiverDevices != null && this.SendCommandReceiverDevices.Count == 0)
            {
                this.SendCommandReceiverDevices = null;
            }
        }

        /// <summary>
        /// Runs one executable item as a batch and waits at most TimeOut for it. Under
        /// SendSequenceMutex it rebuilds the receiver map and resets BatchHelper with the current
        /// retry interval and digit count. It then expands the item into batch entries and a tree
        /// of sent entries, starts the batch, and reads the results along that tree. Returns
        /// (success, message, received values, named responses), the first expansion error as a
        /// string, or an exception text.
        /// </summary>
        internal object SendExecItem(SMSExecItem eI, int TimeOut)
        {
            bool retTimeOut = false;
            try
            {
                lock (this.SendSequenceMutex)
                {
                    this.PrepareReceiver();
                    this.BatchHelper.ResetBatch();
                    this.BatchHelper.ClearAllReceivedParameter();
                    this.BatchHelper.TimerInterval = this.settings.SendQueryRetryInterval;
                    this.BatchHelper.DigitsToCheck = this.settings.DigitsToCheck;

                    var commandsSent = new List<Tuple<string, object, ReadWriteModes>>();
                    // Expansion stops the send only when the top-level item itself fails its
                    // checks. Errors inside a sequence are recorded in commandsSent, and the batch
                    // is still started.
                    var tempError = this.AddItemToBatch(eI, null, new Stack<string>(), commandsSent);
                    if (!string.IsNullOrWhiteSpace(tempError))
                    {
                        return tempError;
                    }

                    var success = BatchHelper.StartAndWaitForBatchWithTimeOut(TimeOut, out retTimeOut);
                    var retReceived = this.GetReceived(commandsSent);
                    var retResponses = this.GetNamedResponses(commandsSent);
                    // The message is empty on success, SFResult_TimeOut when the wait timed out,
                    // and SFResult_ErrorSendingBatch for other failures.
                    var sMsg = success ? string.Empty :
                        (retTimeOut ? SFResult_TimeOut : SFResult_ErrorSendingBatch);
                    return new Tuple<bool, string, object, object>(success, sMsg, retReceived, retResponses);
                }
            }
            catch (Exception e)
            {
                return $"Exception :{e.Message}";
            }
            finally
            {
                // Runs after every path, including the early error return, so no queued entries or
                // received values survive into the next send. The lock is taken again because the
                // inner lock was already released on return.
                lock (this.SendSequenceMutex)
                {
                    this.BatchHelper.ResetBatch();
                    this.BatchHelper.ClearAllReceivedParameter();
                }
            }
        }

        /// <summary>
        /// Returns null when bus and device are usable, or a no-matching-device message when either
        /// text contains "$SKIP_IT" in any letter case. Example: when both are marked, the template
        /// is filled with "CH ", " &amp; " and "DevID". With CommandUtil.CheckBusDeviceInactive
        /// set, no check is made.
        /// </summary>
        private string checkBusDeviceMismatch(string bus, string device)
        {
            if (CommandUtil.CheckBusDeviceInactive)
            {
                return null;
            }

            var bSkipCHActive = bus.ToUpper().Contains("$SKIP_IT");
            var bSkipDevActive = device.ToUpper().Contains("$SKIP_IT");
            if (!(bSkipCHActive || bSkipDevActive))
            {
                return null;
            }

            return string.Format(Properties.Resources.str_SFResult_NoMatchingDeviceTemplate,
                SFResult_NoMatchingDevice,
                bSkipCHActive ? "CH " : string.Empty,
                (bSkipCHActive && bSkipDevActive) ? " & " : string.Empty,
                bSkipDevActive ? "DevID" : string.Empty);
        }

        /// <summary>
        /// Adjusts the item for its caller, checks bus and device, and dispatches to the command or
        /// sequence expansion. Every path adds an entry (name, payload, mode) to listOfSentLists,
        /// where the payload is an error text, a nested list or a batch identifier; a missing mode
        /// counts as WriteRead.
        /// </summary>
        private string AddItemToBatch(SMSExecItem eI, SMSSequenceItem caller, Stack<string> CallStack, List<Tuple<string, object, ReadWriteModes>> listOfSentLists)
        {
            if (eI == null)
            {
                return SFResult_ErrorSendingData;
            }
            eI.AdjustForCaller(caller);

            var ret = this.checkBusDeviceMismatch(eI.Target.CANNumber, eI.Target.DeviceNumber);
            if (ret != null)
            {
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(eI.Name, ret, eI.RWMode.ParReadWrite ?? ReadWriteModes.WriteRead));
                return ret;
            }

            SMSExecCommand sCmd = eI as SMSExecCommand;
            if (sCmd != null)
            {
                return this.AddCommandToBatch(sCmd.Command, eI as SMSSequenceItem, listOfSentLists);
            }

            SMSExecSequence sSeq = eI as SMSExecSequence;
            if (sSeq != null)
            {
                var cmdInSeq = new List<Tuple<string, object, ReadWriteModes>>();
                // The sequence entry is added before expansion and holds the list that
                // AddSequenceToBatch fills, so the tree keeps the call order.
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(sSeq.Name, cmdInSeq, sSeq.RWMode.ParReadWrite ?? ReadWriteModes.WriteRead));
                return this.AddSequenceToBatch(sSeq.Sequence, eI, CallStack, cmdInSeq);
            }
            listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(eI.Name, SFResult_ErrorSendingData, eI.RWMode.ParReadWrite ?? ReadWriteModes.WriteRead));
            return SFResult_ErrorSendingData;
        }

        /// <summary>
        /// Expands a sequence's items in order into batch entries. CallStack holds the names of the
        /// sequences currently being expanded, so a sequence that reaches itself, directly or
        /// through others, is reported as SFResult_InfiniteRecursion instead of recursing. Errors
        /// of single items are recorded but not returned.
        /// </summary>
        private string AddSequenceToBatch(SMSCommandSequence sequence, SMSSequenceItem caller, Stack<string> CallStack, List<Tuple<string, object, ReadWriteModes>> listOfSentLists)
        {
            // Example: A contains B, and B contains A. Expanding A pushes A, then B, and the inner
            // A is stopped here with an entry carrying the recursion message.
            if (CallStack.Contains(sequence.SequenceName))
            {
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(sequence.SequenceName, SFResult_InfiniteRecursion, sequence.RWMode.ParReadWrite ?? ReadWriteModes.WriteRead));
                return SFResult_InfiniteRecursion;
            }
            object commands = null;
            try
            {
                CallStack.Push(sequence.SequenceName);
                sequence.AdjustForCaller(caller);

                var ret = this.checkBusDeviceMismatch(sequence.Target.CANNumber, sequence.Target.DeviceNumber);
                if (ret != null)
                {
                    listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(sequence.SequenceName, ret, sequence.RWMode.ParReadWrite ?? ReadWriteModes.WriteRead));
                    return ret;
                }
                List<Tuple<string, object, ReadWriteModes>> currentList = new List<Tuple<string, object, ReadWriteModes>>();
                commands = currentList;
                foreach (var seqItem in sequence.Commands)
                {                                       
                    this.AddItemToBatch(seqItem as SMSExecItem, sequence, CallStack, currentList);
                }
                return string.Empty; 
            }
            catch
            {
            }            
            finally
            {
                // Runs on every path after the push: it adds an entry with the item list (null if
                // expansion never started) and pops the name. On the bus/device mismatch path, the
                // list therefore holds both the error entry and this one.
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(sequence.SequenceName, commands, sequence.RWMode.ParReadWrite ?? ReadWriteModes.WriteRead));
                CallStack.Pop();                
            }
            // Reached only after the empty catch above has swallowed an exception.
            return SFResult_ErrorSendingData;
        }

        /// <summary>
        /// Expands one command into batch entries for each bus it may go to. The bus list is the
        /// command's CAN selection merged with a white list of receiver buses, or with an empty
        /// black list when bus and device checks are off. Without a receiver map, one entry goes
        /// straight to the parsed bus and device; with one, the command gets a nested entry that is
        /// filled once per bus.
        /// </summary>
        private string AddCommandToBatch(SMSCommand command, SMSSequenceItem caller, List<Tuple<string, object, ReadWriteModes>> listOfSentLists)
        {
            try
            {
                SMSSequenceItem.AdjustCommandForCaller(command, caller);

                Tuple<ListType, List<int>> CANBusNos = null;
                var ret = this.checkBusDeviceMismatch(command.CANNumber, command.DeviceNumber);

                if (ret == null)
                {
                    CANBusNos = Filter.MergeLists(Filter.GetCANList(command.CANNumber),
                        CommandUtil.CheckBusDeviceInactive ? new Tuple<ListType, List<int>>(  ListType.BlackList, null) :
                        new Tuple<ListType, List<int>>(ListType.WhiteList, this.SendCommandReceiverDevices.Keys.ToList()));
                    // With IgnoreInactiveBus set and no IViewTMEMConfigurator module loaded, a
                    // command aimed at exactly one bus keeps that bus in the white list even when
                    // the bus has no receivers.
                    if (settings.IgnoreInactiveBus &&
                        null == ModuleManager.Instance.FindLoadedModule(typeof(IViewTMEMConfigurator)))
                    {
                        var idx = this.IIBCheck(command.CANNumber);
                        if (idx != -1 &&
                            !CANBusNos.Item2.Contains(idx) && 
                            CANBusNos.Item1 == ListType.WhiteList)
                        {
                            CANBusNos.Item2.Add(idx);
                        }
                    }

                    // An empty bus list is reported through checkBusDeviceMismatch with the bus
                    // marked "$SKIP_IT", which yields the "CH" variant of the message.
                    if (Filter.IsNoMatch(CANBusNos))
                    {
                        ret = this.checkBusDeviceMismatch("$SKIP_IT", command.DeviceNumber);
                    }
                }

                if (ret != null)
                {
                    listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, ret, command.ParReadWrite));
                    return ret;
                }

                if (this.SendCommandReceiverDevices == null)
                {
                    this.AddCommandToBatch(
                        CommandUtil.getBusNo(command.CANNumber), 
                        CommandUtil.getDevID(command.DeviceNumber), 
                        command, 
                        listOfSentLists);
                    return string.Empty;
                }

                var cmdInCAN = new List<Tuple<string, object, ReadWriteModes>>();
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, cmdInCAN, command.ParReadWrite));
                var bNusList = CANBusNos.Item2 ?? new List<int>();
                // A black list that leaves no explicit buses falls back to bus 1.
                if ((!bNusList.Any()) && CANBusNos.Item1 != ListType.WhiteList)
                {
                    bNusList.Add(1);
                }
                foreach (var bNo in bNusList)
                {
                    this.AddBusCommandToBatch(bNo, command, cmdInCAN);
                }
                return string.Empty;
            }
            catch
            {
            }
            listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, SFResult_ErrorSendingData, command.ParReadWrite));
            return SFResult_ErrorSendingData;
        }

        /// <summary>
        /// Returns the single bus of a white list with exactly one entry, and -1 otherwise; an
        /// unparsable selection counts as an empty black list.
        /// </summary>
        private int IIBCheck(string canNumber)
        {
            var can = Filter.GetCANList(canNumber);
            can = can ?? new Tuple<ListType, List<int>>(ListType.BlackList, new List<int>());
            return (can.Item1 == ListType.WhiteList && (can.Item2?.Count() == 1)) ? can.Item2[0] : -1;
        }

        /// <summary>
        /// Resolves the device text into concrete device IDs on one bus and queues one entry per
        /// device. "$SENSORID" fans out to every receiver ID below 48, and "$SKIP_IT" is an error.
        /// A positive numeric ID is queued when the bus allows it, and a text for which getDevID
        /// gives no positive ID queues device 0.
        /// </summary>
        private string AddBusCommandToBatch(int bus, SMSCommand command, List<Tuple<string, object, ReadWriteModes>> listOfSentLists)
        {
            var sDevID = command.DeviceNumber.ToUpper();
            // A bus below the virtual channel that has no receivers is still used when checks are
            // off or IgnoreInactiveBus is set; otherwise an error entry is recorded.
            if (!this.SendCommandReceiverDevices.ContainsKey(bus))
            {
                if (bus < CommunicationUtils.VirtualChannel)
                {
                    if (CommandUtil.CheckBusDeviceInactive || settings.IgnoreInactiveBus)
                    {
                        this.AddCommandToBatch(bus, CommandUtil.getDevID(sDevID), command, listOfSentLists);
                        return string.Empty;
                    }
                    var sRet = string.Format(Properties.Resources.str_SFResult_NoMatchingDeviceAktive, SFResult_NoMatchingDevice, bus);
                    listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, sRet, command.ParReadWrite));
                    return sRet;
                }
            }

            if (sDevID.Contains("$SKIP_IT"))
            {
                var sRet = string.Format(Properties.Resources.str_SFResult_NoMatchingDeviceWithSelectedDevID, SFResult_NoMatchingDevice);
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, sRet, command.ParReadWrite));
                return sRet;
            }
            IList<int> devIDforSendingCommand = this.SendCommandReceiverDevices[bus];
            if (sDevID.Contains("$TMIB_Obsolete"))
            {
                foreach (var devID in devIDforSendingCommand)
                {
                    if (devID >= 48 && devID < 52)
                    {
                        var i = CommandUtil.getDevID(sDevID, devID);
                        this.AddCommandToBatch(bus, i, command, listOfSentLists);
                    }
                }
                return string.Empty;
            }

            if (sDevID.Contains("$SENSORID"))
            {
                foreach (var devID in devIDforSendingCommand)
                {
                    if (devID < 48)
                    {
                        this.AddCommandToBatch(bus, CommandUtil.getDevID(sDevID, devID), command, listOfSentLists);
                    }
                }
                return string.Empty;
            }
            int iDevID = CommandUtil.getDevID(sDevID);
            if (0 < iDevID)
            {
                // A numeric ID is accepted when the bus's receiver list holds the ID itself or the
                // ID minus 52. Example: ID 60 is queued if 60 or 8 is listed; otherwise an error
                // names the device and the bus.
                if (devIDforSendingCommand.Contains(iDevID) || devIDforSendingCommand.Contains(iDevID - 52))
                {
                    this.AddCommandToBatch(bus, iDevID, command, listOfSentLists);
                    return string.Empty;
                }

                var sRet = string.Format(Properties.Resources.str_SFResult_NoMatchingDeviceAktiveOnCH, SFResult_NoMatchingDevice, iDevID, bus);
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, sRet, command.ParReadWrite));
                return sRet;
            }
            this.AddCommandToBatch(bus, 0, command, listOfSentLists);
            return string.Empty;
        }

        /// <summary>
        /// Queues one command for one bus and device and records what to compare the reply with.
        /// UAT commands are checked with InvalidSendMode and silently dropped when the mode does
        /// not fit. Free CAN and CAN FD frames are queued raw, while other UAT commands and plain
        /// SMS parameters get a response ID and a BatchHelper entry for their format version.
        /// </summary>
        private void AddCommandToBatch(int BusNo, int DeviceId, SMSCommand command, List<Tuple<string, object, ReadWriteModes>> listOfSentLists)
        {
            var isFD = command.SendAsFD && command.SendAsUAT;
            var isFC = command.SendAsFree && command.SendAsUAT;
            // readWriteResponse marks entries that are not read back: free frames and plain
            // writes. The exception is a write of a UATv3 UAT command, which is still read back.
            // The recorded mode Write makes GetReceived return null for the entry.
            var readWriteResponse = (isFD || isFC || (command.ParReadWrite == ReadWriteModes.Write && !(command.SendAsUAT && command.UATFormatVersion == UATFormatVersions.UATv3)));
            var readWriteOut = (readWriteResponse) ? ReadWriteModes.Write : ReadWriteModes.WriteRead;
            // Copies the first Length bytes of FDData for the free-frame path; Buffer.BlockCopy
            // throws if Length exceeds the size of FDData.
            byte[] data = new byte[command.Length];
            Buffer.BlockCopy(command.FDData, 0, data, 0, command.Length);
            var par1 = HMIConverter.getInt(command.ParAction);
            var par2 = HMIConverter.getInt(command.ParNumber);

            if (command.SendAsUAT)
            {
                if (this.InvalidSendMode(command.MessageType, command.ParReadWrite))
                {
                    return;
                }

                if (isFD || isFC)
                {
                    var resp = ParameterBatchHelperUtils.UATResponse.Create(BusNo, DeviceId, 0, 0, command.Ident, 1);
                    resp.FreeCANFD = isFD;
                    resp.FreeCAN = isFC;
                    listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, resp, readWriteOut));
                    this.BatchHelper.AddFreeToBatch(BusNo, DeviceId, command.Ident, CommandUtil.Bus(BusNo), DeviceId.ToString(), data);
                    return;
                }

                // UATv3 IDs use the signature, the dimension and two indices; older formats pass
                // the format version plus 1 and all eight indices.
                var resultToCompare = (command.UATFormatVersion == UATFormatVersions.UATv3) ?
                    ParameterBatchHelperUtils.CreateUATID(BusNo, DeviceId, par1, par2, command.signature, command.dimension, command.UATv2Index1, command.UATv2Index2):
                    ParameterBatchHelperUtils.CreateUATID(BusNo, DeviceId, par1, par2, (int)command.UATFormatVersion + 1, command.UATv2Index1, command.UATv2Index2, command.UATv2Index3, command.UATv2Index4, command.UATv3Index5, command.UATv3Index6, command.UATv3Index7, command.UATv3Index8);

                // For writes and SET messages, the expected value is stored in the response
                // object: parsed as int for int8, as uint32 for uint32, and as float otherwise.
                // The response is tagged SMS_SET or SMS_SET_REPLY, and GetNamedResponses reports
                // this value instead of a read-back.
                if (command.ParReadWrite == ReadWriteModes.Write || command.MessageType == MessageType.SMS_SET_REPLY || command.MessageType == MessageType.SMS_SET)
                {
                    var uatRes = resultToCompare as ParameterBatchHelperUtils.UATResponse;
                    if (uatRes != null)
                    {
                        switch (command.Format)
                        {
                            case DataTypes.int8:
                                uatRes.Value = HMIConverter.getInt(command.ParValue);
                                break;
                            case DataTypes.uint32:
                                uatRes.Value = HMIConverter.getUInt32(command.ParValue);
                                break;
                            default:
                                {
                                    uatRes.Value = HMIConverter.getFloat(command.ParValue);
                                }
                                break;
                        }
                        uatRes.MessageType = command.MessageType == MessageType.SMS_SET ? MessageType.SMS_SET : MessageType.SMS_SET_REPLY;
                    }
                }
                listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, resultToCompare, readWriteOut));
                // The batch entry carries the indices its format version supports. UATv3 entries
                // get their message type adjusted by GetAdjustedMessageTypeForSend according to
                // the read/write mode.
                switch (command.UATFormatVersion)
                {
                    case UATFormatVersions.SMS:
                        this.BatchHelper.AddUATToBatch(BusNo, DeviceId, par1, par2, command.ParValue, command.ParReadWrite, command.Format, CommandUtil.Bus(BusNo), DeviceId.ToString(), readWriteResponse);
                        break;
                    case UATFormatVersions.UATv2:
                    case UATFormatVersions.UATv1:
                        this.BatchHelper.AddUATToBatch(BusNo, DeviceId, par1, par2, command.ParValue, command.ParReadWrite, command.Format, CommandUtil.Bus(BusNo), DeviceId.ToString(), readWriteResponse, command.UATv2Index1, command.UATv2Index2, command.UATv2Index3, command.UATv2Index4);
                        break;
                    case UATFormatVersions.UATv3:
                        this.BatchHelper.AddUATToBatch(BusNo, DeviceId, par1, par2, command.ParValue, this.GetAdjustedMessageTypeForSend(command.MessageType, command.ParReadWrite), command.Format, command.signature, command.dimension, command.UATv2Index1, command.UATv2Index2);
                        break;
                    default:
                        break;
                }
                return ;
            }
            // Non-UAT commands are recorded by their numeric query ID, which GetReceived later
            // reads back as a long.
            listOfSentLists.Add(new Tuple<string, object, ReadWriteModes>(command.CommandName, ParameterBatchHelperUtils.ParameterQueryToSend.GetQueryID(BusNo, DeviceId, par1, par2), readWriteOut));
            this.BatchHelper.AddToBatch(BusNo, DeviceId, par1, par2, command.ParValue, command.ParReadWrite, command.Format, CommandUtil.Bus(BusNo), DeviceId.ToString(), readWriteResponse);
        }

        /// <summary>
        /// Returns true for combinations the command's message type does not allow: writing a
        /// status or read parameter, or a read-only send of an SMS_SET or SMS_SET_REPLY message.
        /// </summary>
        private bool InvalidSendMode(MessageType mt, ReadWriteModes rwMode)
        {
            switch (mt)
            {
                case MessageType.Status:
                case MessageType.ParameterRead:
                    return rwMode == ReadWriteModes.Write;
                case MessageType.SMS_SET:
                case MessageType.SMS_SET_REPLY:
                    return rwMode == ReadWriteModes.ReadOnly;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Example: a ParameterWriteRead command sent ReadOnly becomes ParameterRead, sent Write
        /// becomes SMS_SET_REPLY, and sent WriteRead stays ParameterWriteRead. SMS_SET and Status
        /// are never changed.
        /// </summary>
        private MessageType GetAdjustedMessageTypeForSend(MessageType mt, ReadWriteModes rwMode)
        {
            if (mt == MessageType.SMS_SET || mt == MessageType.Status)
            {
                return mt;
            }
            if (rwMode == ReadWriteModes.ReadOnly)
            {
                return MessageType.ParameterRead;
            }
            if (rwMode == ReadWriteModes.Write)
            {
                return MessageType.SMS_SET_REPLY;
            }
            return mt;
        }

        /// <summary>
        /// Mirrors the sent tree into received values, one element per entry. Write-only entries
        /// and entries without payload give null, sequences and bus fan-outs give a nested list,
        /// and plain and UAT queries give (query ID, value) pairs; other payloads are looked up
        /// directly. An exception ends the walk and returns the partial list.
        /// </summary>
        private object GetReceived(List<Tuple<string, object, ReadWriteModes>> sentBatchCommands)
        {
            var ret = new List<object>();
            if (sentBatchCommands == null)
            {
                return ret;
            }
            try
            {
                foreach (var item in sentBatchCommands)
                {
                    var commandToEvaluate = item?.Item2;
                    object res = null;                    
                    if (commandToEvaluate != null && item.Item3 != ReadWriteModes.Write)
                    {
                        if (commandToEvaluate is List<Tuple<string, object, ReadWriteModes>>)
                        {
                            res = this.GetReceived(commandToEvaluate as List<Tuple<string, object, ReadWriteModes>>);                            
                        }
                        else if (commandToEvaluate is long)
                        {
                            res = new Tuple<long, object>((long)commandToEvaluate, BatchHelper.GetReceivedParameterValue((long)commandToEvaluate));                            
                        }
                        else
                        {
                            var uat = commandToEvaluate as ParameterBatchHelperUtils.UATResponse;
                            if (uat != null)
                            {
                                res = new Tuple<long, object>(uat.QueryID, BatchHelper.GetReceivedUATParameterValue(uat));                                
                            }
                            else
                            {
                                res = BatchHelper.GetReceivedUATParameterValue(commandToEvaluate);
                            }
                        }
                    }
                    ret.Add(res);
                 }
            }
            catch{
            }
            return ret;
        }

        /// <summary>
        /// Works like GetReceived, but pairs each value with its entry's name and mode and passes
        /// error texts through. SET responses, and UAT responses inside a list whose entry was sent
        /// as Write, are reported with result OK and their expected value instead of a read-back.
        /// </summary>
        private object GetNamedResponses(List<Tuple<string, object, ReadWriteModes>> sentBatchCommands, bool forceResponse = false)
        {
            var ret = new List<Tuple<string, ReadWriteModes, object>>();
            if (sentBatchCommands == null)
            {
                return ret;
            }
            try
            {
                foreach (var item in sentBatchCommands)
                {
                    var commandToEvaluate = item?.Item2;
                    object res = null;
                    if (commandToEvaluate != null)
                    {
                        if (commandToEvaluate is List<Tuple<string, object, ReadWriteModes>>)
                        {
                            // Children of an entry sent as Write are walked with forceResponse
                            // set.
                            res = GetNamedResponses(commandToEvaluate as List<Tuple<string, object, ReadWriteModes>>, item.Item3 == ReadWriteModes.Write);
                        }
                        else if (commandToEvaluate is long)
                        {
                            res = new Tuple<long, object>((long)commandToEvaluate, this.BatchHelper.GetReceivedParameterValue((long)commandToEvaluate));
                        }
                        else if (commandToEvaluate is string)
                        {
                            res = commandToEvaluate as string;
                        }
                        else
                        {
                            var uat = commandToEvaluate as ParameterBatchHelperUtils.UATResponse;
                            if (uat == null)
                            {
                                res = BatchHelper.GetReceivedUATParameterValue(commandToEvaluate);
                            }
                            else
                            {
                                forceResponse |= uat.MessageType== MessageType.SMS_SET || uat.MessageType == MessageType.SMS_SET_REPLY;
                                if (forceResponse)
                                {
                                    uat.Result = SMSInterfaceUtils.UATResultCode.OK;
                                    res = new Tuple<ParameterBatchHelperUtils.UATResponse, object>(uat, uat.Value);
                                }
                                else
                                {
                                    res = new Tuple<ParameterBatchHelperUtils.UATResponse, object>(uat, BatchHelper.GetReceivedUATParameterValue(uat));
                                }
                            }
                        }
                    }
                    ret.Add(new Tuple<string, ReadWriteModes, object>(item.Item1, item.Item3, res));
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Sends the sensor position setup as three 8-byte frames, one per subID 0 to 2, on
        /// identifier 0x3A0 plus the parsed device ID. The same CANData object is refilled for each
        /// frame; SendCANData queues a clone of it. Any exception, for example from a value that
        /// does not fit its conversion, is reported and gives false.
        /// </summary>
        internal bool SendSensorSetupCommand(SMSCommand smsCommand, Dictionary<CommandUtil.SensorPositionSetupValues, float> setupPositionList)
        {
            if (smsCommand == null)
            {
                return false;
            }

            try
            {
                int Bus = 0;
                int isSecBumper = 0;
                bool forBumper = false;
                bool forEthernut = false;
                var deviceID = CommandUtil.ParseDeviceNumber(smsCommand.DeviceNumber, ref forBumper, ref forEthernut);
                // Sending is refused only when CheckCAN fails and the resolved bus is below the
                // virtual channel; a bus at or above it is used even when the check failed.
                if (!ModuleManager.Instance.HWMonitor.CheckCAN(smsCommand.CANNumber.ToString(), ref Bus, ref isSecBumper) && Bus < CommunicationUtils.VirtualChannel)
                {
                    return false;
                }

                CANData canDataToSend = new CANData();
                canDataToSend.Ident = 0x3A0u + deviceID;
                canDataToSend.DataLength = 8;
                canDataToSend.CAN = Bus;
                for (int i = 0; i < 3; i++)
                {
                    this.CreateSetupCommandCANData(canDataToSend, setupPositionList, i);
                    if (!this.SendCANData(canDataToSend))
                    {
                        return false;
                    }
                }

                if (this.settings.LogCmdSend)
                {
                    smsCommand.WriteToLog(this.settings.Name, null, Bus);
                }
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Packs one setup frame into a 64-bit value whose top four bits hold subID. Distances and
        /// angles are scaled by 100 and rounded by Convert.ToInt32, and a missing value fills its
        /// field with all ones. BitConverter.GetBytes yields the eight bytes in the platform's byte
        /// order.
        /// </summary>
        private void CreateSetupCommandCANData(CANData canDataToSend, Dictionary<CommandUtil.SensorPositionSetupValues, float> setupPositionList, int subID)
        {
            UInt64 ReturnValue = 0;
            ReturnValue += (UInt64)subID << 60;

            switch(subID)
            {
                case 0:
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.RefPointDistX))
                    {
                        int tempVal = Convert.ToInt32(setupPositionList[CommandUtil.SensorPositionSetupValues.RefPointDistX] * 100.0f);
                        // Frame 0 holds the RefPointDistX magnitude in bits 8 to 25 with its sign
                        // at bit 31, and the COGY magnitude in bits 32 to 49 with its sign at bit
                        // 55. Example: -1.5 gives 150, shifted to 0x9600, plus 0x80000000.
                        ReturnValue += (UInt64)(0x3FFFF & Math.Abs(tempVal)) << 8; // 18 bits
                        if (tempVal < 0) { ReturnValue += 0x80000000; }                    
                    }
                    else
                    {
                        ReturnValue += (UInt64)(0x03FFFF << 8);
                    }
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.COGY))
                    {
                        int tempVal = Convert.ToInt32(setupPositionList[CommandUtil.SensorPositionSetupValues.COGY] * 100.0f);
                        ReturnValue += (UInt64)(0x3FFFF & Math.Abs(tempVal)) << 32; // 18 bits
                        if (tempVal < 0) { ReturnValue += 0x80000000000000; }                    
                    }
                    else
                    {
                        ReturnValue += ((UInt64)0x3FFFF << 32);
                    }
                    break;
                case 1:
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.MountingPointDistZ))
                    {
                        int tempVal = Convert.ToInt32(setupPositionList[CommandUtil.SensorPositionSetupValues.MountingPointDistZ] * 100.0f);
                        // Frame 1 holds the MountingPointDistZ magnitude in bits 0 to 16, with its
                        // sign at bit 23. The two apertures have negatives wrapped by adding 360,
                        // are scaled by 100, and go into bits 24 to 39 and 40 to 55. Example:
                        // HorAperture -10 becomes 350, then 35000, stored as 0x88B8 at bit 24.
                        ReturnValue += (UInt64)(0x1FFFF & Math.Abs(tempVal)); // 17 bits
                        if (tempVal < 0) { ReturnValue += 0x800000; }
                    }
                    else
                    {
                        ReturnValue += (UInt64)(0x1FFFF);
                    }
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.HorAperture))
                    {
                        float tempVal = setupPositionList[CommandUtil.SensorPositionSetupValues.HorAperture];
                        if (tempVal < 0) { tempVal += 360.0f; }
                        int tempVal2 = Convert.ToInt32(tempVal * 100.0f);
                        ReturnValue += (UInt64)(0xFFFF & tempVal2) << 24; // 16 bits
                    }
                    else
                    {
                        ReturnValue += ((UInt64)0xFFFF << 24);
                    }
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.VerAperture))
                    {
                        float tempVal = setupPositionList[CommandUtil.SensorPositionSetupValues.VerAperture];
                        if (tempVal < 0) { tempVal += 360.0f; }
                        int tempVal2 = Convert.ToInt32(tempVal * 100.0f);
                        ReturnValue += (UInt64)(0xFFFF & tempVal2) << 40; // 16 bits
                    }
                    else
                    {
                        ReturnValue += (((UInt64)0xFFFF) << 40);
                    }
                    break;
                case 2:
                    // Frame 2 holds RollAngle, wrapped and scaled like the apertures, in bits 0 to
                    // 15. COGX takes the low 17 bits of its signed scaled value (no Math.Abs) in
                    // bits 16 to 32, with a sign flag at bit 39. The last angle is converted
                    // unscaled with Convert.ToByte into bits 40 to 47, and that conversion throws
                    // outside 0 to 255.
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.RollAngle))
                    {
                        float tempVal = setupPositionList[CommandUtil.SensorPositionSetupValues.RollAngle];
                        if (tempVal < 0) { tempVal += 360.0f; }
                        int tempVal2 = Convert.ToInt32(tempVal * 100.0f);
                        ReturnValue += (UInt64)(0xFFFF & tempVal2); // 16 bits
                    }
                    else
                    {
                        ReturnValue += 0x0000FFFF;
                    }
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.COGX))
                    {
                        int tempVal = Convert.ToInt32(setupPositionList[CommandUtil.SensorPositionSetupValues.COGX] * 100.0f);
                        ReturnValue += (UInt64)(0x1FFFF & tempVal) << 16; // 17 bits
                        if (tempVal < 0) { ReturnValue += 0x8000000000; }
                    }
                    else
                    {
                        ReturnValue += (((UInt64)0x1FFFF) << 16);
                    }
                    if (setupPositionList.ContainsKey(CommandUtil.SensorPositionSetupValues.Mount_Radar_Angel_INThorizonPlane))
                    {
                        byte tempVal = Convert.ToByte(setupPositionList[CommandUtil.SensorPositionSetupValues.Mount_Radar_Angel_INThorizonPlane]);
                        ReturnValue += (UInt64)(0xFF & tempVal) << 40; // 8 bits
                    }
                    else
                    {
                        ReturnValue += ((UInt64)0xFF << 40);
                    }
                    break;
                default:
                    break;
            }

            canDataToSend.Data = BitConverter.GetBytes(ReturnValue);
        }

        #endregion SendCommand

        #region SendData
        /// <summary>
        /// Internal event subscribed by the constructor; whoever raises it receives the outcome in
        /// e.SyncAwnser.
        /// </summary>
        internal event EventHandler<DataEventArgs> NewCANDataToSend;

        /// <summary>
        /// A PortDataItem goes through SendPortData, and anything else is treated as CANData. A
        /// null or failed send gives ErrorOccured, as does any exception.
        /// </summary>
        private void NewCANDataToSend_Handler(object sender, DataEventArgs e)
        {
            try
            {
                if (e.NewData is PortDataItem)
                {
                    e.SyncAwnser = this.SendPortData(e.NewData as PortDataItem) ? SyncAwnserType.NewFrame : SyncAwnserType.ErrorOccured;
                }
                else
                {
                    e.SyncAwnser = this.SendCANData(e.NewData as CANData) ? SyncAwnserType.NewFrame : SyncAwnserType.ErrorOccured;
                }
            }
            catch
            {
                e.SyncAwnser = SyncAwnserType.ErrorOccured;
            }
        }

        /// <summary>
        /// Queues a clone of the frame, not the caller's object, stamped with the current host
        /// time, on canDataOutput. Returns false for null input or when the clone's ReadReturnValue
        /// equals 255 after insertion.
        /// </summary>
        private bool SendCANData(CANData data)
        {
            if (data == null)
            {
                return false;
            }

            CANData canDataToSend = (CANData)data.Clone();

            long ts = 0;
            timingHelper.GetCurrentHostTimeStamp(ref ts);
            canDataToSend.HostTime = ts;
            this.canDataOutput.InsertData(canDataToSend);
            return ((canDataToSend != null) && (canDataToSend.ReadReturnValue != 255));
        }

        /// <summary>
        /// Same sequence as SendCANData, for port data items: clone, timestamp, insert, then check
        /// ReadReturnValue against 255.
        /// </summary>
        private bool SendPortData(PortDataItem data)
        {
            if (data == null)
            {
                return false;
            }

            SFDataItem canDataToSend = (SFDataItem)data.Clone();

            long ts = 0;
            timingHelper.GetCurrentHostTimeStamp(ref ts);
            canDataToSend.HostTime = ts;
            this.canDataOutput.InsertData(canDataToSend);
            return canDataToSend.ReadReturnValue != 255;
        }

        #endregion SendData

        /// <summary>
        /// Container that ExportTo writes with BinaryFormatter; custom serialisation stores the
        /// lists under the keys "Commands" and "Sequences".
        /// </summary>
        [Serializable()]
        private class SMSCommandExchange : ISerializable
        {
            [Browsable(false)]
            public List<SMSCommand> Commands { get; set; }
            [Browsable(false)]
            public List<SMSCommandSequence> Sequences { get; set; }


            public SMSCommandExchange()
            {
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Commands", this.Commands, typeof(List<SMSCommand>));
                info.AddValue("Sequences", this.Sequences, typeof(List<SMSCommandSequence>));
            }

            /// <summary>
            /// Deserialisation reads both keys. Any failure is swallowed and leaves the affected
            /// list null, so readers of a loaded exchange must handle null lists.
            /// </summary>
            public SMSCommandExchange(SerializationInfo info, StreamingContext context)
                : this()
            {
                try
                {
                    this.Commands = info.GetValue("Commands", typeof(List<SMSCommand>)) as List<SMSCommand>;
                    this.Sequences = info.GetValue("Sequences", typeof(List<SMSCommandSequence>)) as List<SMSCommandSequence>;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// TimeOut and MethodExit follow NotHandled, so their values are 6 and 7.
        /// </summary>
        public enum ResultStatus { Idle, Sending, Succeeded, Warning, Failed, NotHandled,
            // States of their own the sequence commander uses.
            TimeOut = NotHandled + 1, MethodExit };

        /// <summary>
        /// Outcome of one executed item; it starts as NotHandled with empty Info.
        /// </summary>
        public class ExecResult
        {
            public ResultStatus Status { get; set; } = ResultStatus.NotHandled;
            public string Info { get; set; } = string.Empty;
        }

        /// <summary>
        /// Per-command result record; Bus and Device default to -1, and Idx holds eight zeros by
        /// default.
        /// </summary>
        public class NamedResult
        {
            public string Name { get; set; }
            public int Bus { get; set; } = -1;
            public int Device { get; set; } = -1;
            public UInt16[] Idx { get; set; } = new UInt16[8];
            public ExecResult Result { get; set; } = new ExecResult();

        }
    }
}
