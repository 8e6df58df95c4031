/*
 * Records CAN, CAN FD and port data items from a data input into binary recording files. Plain
 * files hold fixed-size records after a 16-byte header, and extended files hold a back-linked
 * chain of chunks after a marshalled file descriptor. The base file sink calls the hooks in turn:
 * pre-buffer hooks keep recent items, pre-record hooks prepare devices and write the header, the
 * record loop writes each item, and the stop and next-file hooks finish the descriptor and close
 * the writer. In the ExtendedPortRec format, preparation first asks each available device for its
 * static port data, writes that data and waits until every expected port has arrived or a timeout
 * passes. Around each record, scenario command lists are parsed into command indices and sent
 * through the command output, while a command input accepts remote start, stop and
 * replay-frequency commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Forms.Helper;
using SmartFrame.App.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.File.CANDataSink.Properties;
using SmartFrame.Modules.View.SMSCommand;
using static SmartFrame.Basic.SMSInterfaceUtils;
using CANSpecUtils = SmartFrame.Basic.CANSpecUtils;
using MessageBox = SmartFrame.App.Forms.Helper.MessageBox;

namespace SmartFrame.Modules.File.CANDataSink {
    /// <summary>
    /// The hooks share state through fields. dataInputItem holds the item most recently pulled from
    /// the input, and bw wraps the open stream from header writing until close. lastChunkOffset and
    /// fileDescriptor carry the extended chunk chain until the descriptor is rewritten at close.
    /// </summary>
    public class File_CANDataSink : FileSinkModulePreBuffer, IFileCANDataSink {
        // Created here: the base constructor calls CreateDataInterfaces before the constructor body runs.
        private TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        /// <summary>
        /// Carries outgoing device commands and the NEW_RECORD_FILE notice; HWManager also uses it
        /// to resolve the device manager.
        /// </summary>
        private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
        /// <summary>
        /// Remote commands arriving here are handled in commandInput_GotNewDataEvent.
        /// </summary>
        private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
        /// <summary>
        /// Set whenever a header is written through OnRecordBeginInternal. The next record loop
        /// call then stamps the start time and flushes the pre-buffer.
        /// </summary>
        private bool firstFrame;

        /// <summary>
        /// Limits warnings about unwritable items to one per file; the flag is shared by all three
        /// kinds of rejected item.
        /// </summary>
        private bool firstWrongFrame;
        private BinaryWriter bw;
        private SFDataItem dataInputItem;
        private FileDescriptor fileDescriptor;
        /// <summary>
        /// Byte size of the last written chunk, descriptor plus payload. The next chunk stores it
        /// as its back offset, and it is reset to 0 by a header write.
        /// </summary>
        private int lastChunkOffset;
        /// <summary>
        /// True when RecordingFileFormat is nonzero. It is fixed at pre-record begin and selects
        /// the descriptor and chunk layout instead of fixed records.
        /// </summary>
        private bool extendedFileFormat;
        /// <summary>
        /// Stays -1 until a SendDAQData file info sets it. Once positive, it also sets the
        /// pre-buffer span and the file length computation.
        /// </summary>
        private long replayHostFreq = -1;

        private CANDataSinkSettings CANDSSettings;

        private List<SFDataItem> PreBuffer = new List<SFDataItem>();
        /// <summary>
        /// Cached bus list; null means it is rebuilt on the next access.
        /// </summary>
        private IList<Int32> _ActiveBuses = null;
        /// <summary>
        /// For each CAN number, the static port IDs expected during extended port recording, each
        /// paired with a flag telling whether it has been written.
        /// </summary>
        Dictionary<int, List<Tuple<uint, bool>>> CAN2PortIds2wait4 = new Dictionary<int, List<Tuple<uint, bool>>>();
        /// <summary>
        /// For each CAN number, the nonzero port IDs read from the device as ports to record.
        /// </summary>
        Dictionary<int, List<uint>> CAN2PortIds2Save = new Dictionary<int, List<uint>>();
        /// <summary>
        /// For each CAN number, -1 marks list-based matching. Any other value is the host time
        /// stamp taken when the device was switched, after which every non-ignored port counts as
        /// static.
        /// </summary>
        private Dictionary<int, Int64> TimeStampsCONFIGMode = new Dictionary<int, Int64>();
        /// <summary>
        /// Table count read from RR2021Type1 devices; that CAN's wait list must reach this count
        /// plus one entries.
        /// </summary>
        private Dictionary<int, UInt32> numPortIds2Save = new Dictionary<int, UInt32>();
        private SMSDeviceManager hwManager;
        /// <summary>
        /// Wall-clock time when the static-port wait began or the last static port was written;
        /// together with timeoutInSeconds it bounds the wait in OnPreRecordLoop.
        /// </summary>
        private DateTime lastBufferTS;
        private int timeoutInSeconds;
        /// <summary>
        /// Seconds to wait while no static port has arrived yet; the constant below applies after
        /// each port that does arrive.
        /// </summary>
        private const int firstDataTimeout = 60;
        private const int endOfPortDataTimeout = 15;

        private string alternativeFolderFileName = string.Empty;
        private TimedCANRecordClass cTimedRecordHelper;
        /// <summary>
        /// Device tuples received through SetCANSpecIDMapping. Together with ActiveBuses they
        /// select the available devices, whose Item1 is used as device number and Item2 as CAN
        /// number.
        /// </summary>
        private IList<Tuple<int, int, int>> CANSpecDefinedDevices;
        /// <summary>
        /// Receiver device IDs per bus, built only when sensor checking is on; entries are removed
        /// when sending to them fails.
        /// </summary>
        private IDictionary<int, IList<int>> SendCommandReceiverDevices;
        /// <summary>
        /// Devices that failed a record command, grouped by bus. The map is cleared at each
        /// non-internal pre-record begin and listed in a warning box.
        /// </summary>
        private IDictionary<int, IList<int>> FailedReceiverDevices = new Dictionary<int, IList<int>>();

        /// <summary>
        /// These command objects and event args are reused for every send, so SendCommand clears
        /// their parameters before refilling them.
        /// </summary>
        private SFCommand sfCommandToSend = new SFCommand(SFCommandSwitch.SendSMS);
        private SFCommand sfCommandToBatch = new SFCommand(SFCommandSwitch.SendBatch);
        private DataEventArgs commandToSendEventArgs = new DataEventArgs(null);


        /// <summary>
        /// Gives 0 when no item is current, so time computations yield 0 instead of failing.
        /// </summary>
        private Int64 dataInputItemHostTime { get { return dataInputItem?.HostTime ?? 0; } }

        public override Object Settings {
            get { return CANDSSettings; }
            // Moves the PropertyChanged subscription from the old settings object to the new one,
            // so only the current settings drive extension updates; a null value leaves no
            // subscription.
            set {
                if (CANDSSettings != null) {
                    CANDSSettings.PropertyChanged -= CANDSSettings_PropertyChanged;
                }
                CANDSSettings = (CANDataSinkSettings)value;
                base.Settings = CANDSSettings;
                if (CANDSSettings != null) {
                    CANDSSettings.PropertyChanged += CANDSSettings_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// When the file format changes, FileName gets the new format's extension, with a dot added
        /// when missing, so "abc" becomes ".abc". A null result from ReplaceExtensionDR leaves
        /// FileName as it was.
        /// </summary>
        private void CANDSSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (nameof(CANDataSinkSettings.RecordingFileFormat) == e.PropertyName) {
                string newExtension = FileExtension;
                if (!string.IsNullOrEmpty(newExtension)) {
                    if (!newExtension.StartsWith(".")) {
                        newExtension = "." + newExtension;
                    }

                    string newFileName = DriveRecFiles.ReplaceExtensionDR(FileName, newExtension);
                    if (newFileName != null) {
                        FileName = newFileName;
                    }
                }
            }

        }

        /// <summary>
        /// Repeats the field initializers and replaces timingHelper with a fresh RealTimeIO,
        /// disposing any existing one first.
        /// </summary>
        public File_CANDataSink() {
            base.FileNameChanged += File_FileNameChanged;

            CAN2PortIds2wait4 = new Dictionary<int, List<Tuple<uint, bool>>>();
            CAN2PortIds2Save = new Dictionary<int, List<uint>>();
            TimeStampsCONFIGMode = new Dictionary<int, Int64>();
            numPortIds2Save = new Dictionary<int, UInt32>();
            FileExtensions = new string[] { SMSFiles.ENDING_DRX, SMSFiles.ENDING_DR2 };
            alternativeFolderFileName = string.Empty;
            FailedReceiverDevices = new Dictionary<int, IList<int>>();

            sfCommandToSend = new SFCommand(SFCommandSwitch.SendSMS);
            sfCommandToBatch = new SFCommand(SFCommandSwitch.SendBatch);
            commandToSendEventArgs = new DataEventArgs(null);
            timingHelper?.Dispose();
            timingHelper = new RealTimeIO(false);
        }

        /// <summary>
        /// Unhooks the file-name handler and disposes the timed-record helper before the base
        /// disposal runs.
        /// </summary>
        public override void Dispose() {
            FileNameChanged -= File_FileNameChanged;
            cTimedRecordHelper?.Dispose();
            cTimedRecordHelper = null;
            base.Dispose();
        }

        /// <summary>
        /// Returns the RecordingDataFormat enum as its integer value, or 0 when no settings are
        /// set.
        /// </summary>
        public int getRecordingFormat() {
            if (Settings == null) {
                return 0;
            }

            return (int)(Settings as CANDataSinkSettings).RecordingDataFormat;
        }

        /// <summary>
        /// Does nothing without settings; otherwise the integer is cast straight to the enum.
        /// </summary>
        public void setRecordingFormat(int newrecordingdataformat) {
            if (Settings == null) {
                return;
            }

            (Settings as CANDataSinkSettings).RecordingDataFormat = (CANDataSinkSettings.DRXDataFormat)newrecordingdataformat;
            return;

        }

        #region PreBuffer Handling

        /// <summary>
        /// The pre-buffer hooks give the base class access to PreBuffer. Items are appended at the
        /// end, so index 0 is always the oldest.
        /// </summary>
        protected override int GetPreBufferCount() {
            return PreBuffer.Count;
        }

        protected override void RemoveFirstPreBufferElement() {
            PreBuffer.RemoveAt(0);
        }

        protected override long GetTimeStampNewData() {
            return dataInputItemHostTime;
        }

        /// <summary>
        /// Host time of the oldest buffered item, or 0 when the list is empty or its first entry is
        /// null.
        /// </summary>
        protected override Int64 GetTimeStampFirstPreBufferElement() {
            if (PreBuffer.Count <= 0 || PreBuffer[0] == null) {
                return 0;
            }
            return PreBuffer[0].HostTime;
        }

        /// <summary>
        /// Pulls the next queued item into dataInputItem; the result tells whether one was
        /// available.
        /// </summary>
        protected override Boolean GetNewData() {
            return dataInput.ProvideData(ref dataInputItem, false);
        }

        /// <summary>
        /// Lets the input queue up to 10000 items and empties both queue and list. With a known
        /// replay frequency, the span becomes PreBufferedTime times that frequency, for example 5 ×
        /// 1,000,000 = 5,000,000 ticks.
        /// </summary>
        protected override Boolean OnPreBufferInit() {
            dataInput.MaxBufferSize = 10000;
            dataInput.ClearBuffer();
            PreBuffer.Clear();
            if (replayHostFreq > 0) {
                TimeSpanPreBuffer = (CANDSSettings.PreBufferedTime) * replayHostFreq;
                StartTimePreBuffer = 0;
            }
            return true;
        }

        protected override Boolean OnPreBufferReset() {
            PreBuffer.Clear();
            TimeSpanPreBuffer = 0;
            StartTimePreBuffer = 0;
            return true;
        }

        #endregion PreBuffer Handling

        #region Record Handling
        /// <summary>
        /// Rebuilt when OnPreRecordBegin clears the cache, from the monitor's CAN bus numbers
        /// walked last to first. A bus is kept when its number is odd or CheckIfCANIsSecBumper
        /// returns 0, and only while its channel is active: buses 1, 2, 3 with bus 2 failing the
        /// check give [3, 1]. An exception keeps the buses added before it.
        /// </summary>
        private IList<Int32> ActiveBuses {
            get {
                if (_ActiveBuses == null) {
                    _ActiveBuses = new List<Int32>();
                    try {
                        for (int i = ModuleManager.Instance.HWMonitor.CANBusNumbers.Count - 1; 0 <= i; --i) {
                            uint canBus = ModuleManager.Instance.HWMonitor.CANBusNumbers[i];
                            if ((1 == (canBus % 2)) || ModuleManager.Instance.HWMonitor.CheckIfCANIsSecBumper((int)canBus) == 0) {
                                if (ConnectionManager.Instance.IsChannelActiv((int)canBus)) {
                                    _ActiveBuses.Add((int)canBus);
                                }
                            }
                        }
                    } catch {

                    }
                }

                return _ActiveBuses;
            }
            set {
                _ActiveBuses = value;
            }
        }

        /// <summary>
        /// Prepares the input queue, lets the base open the stream and fixes the file layout; an
        /// internal record then just writes the header. Otherwise it collects command receivers,
        /// sets up the static port export and may ask about debug output. It finally writes the
        /// header and creates the writer at the payload start.
        /// </summary>
        protected override bool OnPreRecordBegin(ref FileStream fs) {
            dataInput.MaxBufferSize = 10000;
            dataInput.ClearBuffer();
            dataInputItem = null;
            SendCommandReceiverDevices = null;

            bool preResult = base.OnPreRecordBegin(ref fs);
            if (!preResult) {
                return preResult;
            }

            // Must be set before any header write, because WriteFileHeader takes the layout and
            // payload offset from it.
            extendedFileFormat = (CANDSSettings is CANDataSinkSettings) && ((int)CANDSSettings.RecordingFileFormat != 0);

            // Internal records skip device preparation and commands; their writer is created later
            // in OnRecordBeginInternal.
            if (CANDSSettings.IsInternalRecord) {
                WriteFileHeader(fs, true);
                return true;
            }

            FailedReceiverDevices.Clear();
            IDictionary<int, List<Tuple<int, int, bool>>> commandReceiver = null;
            // Forces ActiveBuses to read the hardware monitor again for this recording.
            _ActiveBuses = null;
            // With sensor checking on, record command receivers are limited to devices found on
            // active buses. The result later feeds UpdateRecordCommands and
            // SendCommandReceiverDevices.
            if (CANDSSettings.CheckSensorOnSendRecordCommands) {
                IList<Tuple<Int32, Int32, Int32>> availableDevs = ParameterBatchHelperUtils.getAvailableDevices(CANSpecDefinedDevices, ActiveBuses);
                commandReceiver = ParameterBatchHelperUtils.getAdjustSendCommandsReceiver(CANDSSettings.SendRecordCommandsTo, availableDevs);
            }
            // Clears the port bookkeeping, then prepares each available device that has a nonzero
            // device number, starting its export only when preparation succeeded. Setting
            // lastBufferTS to MinValue makes OnPreRecordLoop start its timeout on its first call.
            if (CANDSSettings.RecordingDataFormat == CANDataSinkSettings.DRXDataFormat.ExtendedPortRec) {
                lastBufferTS = DateTime.MinValue;
                CAN2PortIds2wait4.Clear();
                CAN2PortIds2Save.Clear();
                TimeStampsCONFIGMode.Clear();
                numPortIds2Save.Clear();
                foreach (var item in ParameterBatchHelperUtils.getAvailableDevices(CANSpecDefinedDevices, ActiveBuses)) {
                    if (0 != item.Item1 && PrepareExport(item.Item1, item.Item2)) {
                        StartExport(item.Item1, item.Item2);
                    }
                }
            }

            // The question appears only when it is enabled, at least one scenario exists, the
            // start trigger is normal and no commands are selected yet.
            if (CANDSSettings.AskForDebugData
                && (0 < CANDSSettings.ScenariosToSendByRecord.Count)
                && (CANDSSettings.RecordingTrigger == CANDataSinkSettings.StartRecordTrigger.Normal)
                && (CANDSSettings.SendRecordCommands == Resources.sendNoCommands)) {

                // The suggestion defaults to the first scenario. With several, the list is scanned
                // from the end: each name starting with AnyDebugScenario replaces the suggestion,
                // so the earliest one wins, unless a trimmed name equal to SelectedDebugScenario
                // is met first and ends the scan. For example, [A, D1, D2] with both D names
                // matching yields D1.
                string autoDebugScenarioName = CANDSSettings.ScenariosToSendByRecord[0].ScenariosName;
                List<string> buttonTexts = new List<string> { Resources.No };
                if (1 < CANDSSettings.ScenariosToSendByRecord.Count) {
                    buttonTexts.Add(Resources.Yes + " " + Resources.ConfigureScenario);
                    for (int i = CANDSSettings.ScenariosToSendByRecord.Count - 1; 0 <= i; --i) {
                        string scenarioName = CANDSSettings.ScenariosToSendByRecord[i].ScenariosName;
                        if (scenarioName.StartsWith(Resources.AnyDebugScenario)) {
                            autoDebugScenarioName = scenarioName;
                            if (scenarioName.Trim() == Resources.SelectedDebugScenario) {
                                break;
                            }
                        }
                    }
                }
                // The buttons end up as No, Yes with the suggested scenario, and, with more than
                // one scenario, Yes with configure.
                buttonTexts.Insert(1, Resources.Yes + " [" + autoDebugScenarioName + "]");

                // Results 1 to 3 match that button order; any other result leaves the settings
                // unchanged.
                switch (ShowDebugOutputQuestion(buttonTexts)) {
                    case 3:
                        ModuleManager.Instance.ShowPropertyGridDialog(this);
                        break;
                    case 2:
                        CANDSSettings.SendRecordCommands = autoDebugScenarioName;
                        break;
                    case 1:
                        CANDSSettings.SendRecordCommands = Resources.sendNoCommands;
                        break;
                    default:
                        break;
                }
            }

            // Applies the filtered receiver map to the settings' commands and keeps the per-bus
            // receiver IDs for SendBusCommand.
            if (null != commandReceiver) {
                CANDSSettings.UpdateRecordCommands(commandReceiver);
                SendCommandReceiverDevices = ParameterBatchHelperUtils.getCommandReceiverDevices(commandReceiver);
            }
            // setToPayload leaves the stream at the first payload byte, which is where the new
            // writer starts.
            WriteFileHeader(fs, true);
            bw = new BinaryWriter(fs);
            return true;
        }

        /// <summary>
        /// Kept out of OnPreRecordBegin, so the WPF types of the box are loaded only when it is shown.
        /// </summary>
        private int ShowDebugOutputQuestion(List<string> buttonTexts) {
            // Continuous recording gets its own question text, formatted with a line break; the
            // returned number identifies the chosen button.
            return MessageBox.Show(CANDSSettings.ContinuousRecordEnabled ? string.Format(Resources.ActivateDebugOutputContinousQuestion, Environment.NewLine) : Resources.ActivateDebugOutputQuestion,
                         Resources.ActivateDebugOutput, buttonTexts, MessageBoxImage.Question);
        }

        /// <summary>
        /// RR2021Type1 devices take their own path. Every other device, including one without
        /// software info, uses the list-based path, which fails for a device without software info
        /// because no wait list gets set up.
        /// </summary>
        private bool PrepareExport(Int32 deviceNr, Int32 canNr) {
            var SWInfo = GetDeviceProxy(deviceNr)?.SWInfo();
            if ((SWInfo != null) && (SWInfo.UnitType == UnitType.RR2021Type1)) {
                return PrepareExportRR(deviceNr, canNr);
            }
            return PrepareExportTDAX(deviceNr, canNr);
        }
        /// <summary>
        /// Reads both port lists, marks the CAN for list-based matching with -1, then sends two
        /// configuration commands; the second runs only if the first succeeded. SetupPortIds2wait4
        /// seeds its list with one entry, so the key is missing only when software info is
        /// unavailable.
        /// </summary>
        private bool PrepareExportTDAX(Int32 deviceNr, Int32 canNr) {
            const Int32 action = 2020;
            const Int32 cmdRD = 12;
            const Int32 cmdWR = 19;

            SetupPortIds2wait4(deviceNr, canNr);
            SetupPortIds2Save(deviceNr, canNr);

            if (!CAN2PortIds2wait4.ContainsKey(canNr))
                return false;

            TimeStampsCONFIGMode.Add(canNr, -1);
            return SendCmd(deviceNr, canNr, action, cmdRD, 0) && SendCmd(deviceNr, canNr, action, cmdWR, 0);
        }
        /// <summary>
        /// Reads the table count in a one-entry batch and stores it for AllStaticPortsReceived. It
        /// then switches the device, trying the second command only if the first fails, and removes
        /// the count again when both fail. The time stamp taken afterwards makes
        /// IsStaticPortToWrite accept any later port into the initially empty wait list.
        /// </summary>
        private bool PrepareExportRR(Int32 deviceNr, Int32 canNr) {
            var SWInfo = GetDeviceProxy(deviceNr)?.SWInfo();
            if (SWInfo == null) {
                return false;
            }

            GetFeatureInterface(SWInfo, out int sf, out InterfaceID ifcID);
            int currentDeviceID = SWInfo.DeviceID;
            BatchHelper.AddUATToBatch(canNr, currentDeviceID, CANSpecUtils.RRCommand.StaticDataExportStatus.Section, CANSpecUtils.RRCommand.StaticDataExportStatus.NOFNvmTables, 0, MessageType.ParameterRead, 0, 0, SWInfo, sf, ifcID);
            BatchHelper.StartBatch(true);
            // Blocks the calling thread in 5 ms steps until the batch has finished.
            while (BatchHelper.IsActive) { Thread.Sleep(5); }
            object val = 0;
            if (BatchHelper.GetReceivedUATParameterValue(canNr, currentDeviceID, CANSpecUtils.RRCommand.StaticDataExportStatus.Section, CANSpecUtils.RRCommand.StaticDataExportStatus.NOFNvmTables, ref val, 0, 0, SWInfo, sf, ifcID)) {
                numPortIds2Save.Add(canNr, Convert.ToUInt32(val));
            } else {
                return false;
            }

            if (!(SendCmd(deviceNr, canNr, CANSpecUtils.RRCommand.TopLevelFSMCommands.Section, CANSpecUtils.RRCommand.TopLevelFSMCommands.FSMCore0OpMode, 2) || SendCmd(deviceNr, canNr, CANSpecUtils.RRCommand.TopLevelFSMCommands.Section, CANSpecUtils.RRCommand.TopLevelFSMCommands.FSMCore0ParamWrDisable, 0))) {// try 2 different commands
                numPortIds2Save.Remove(canNr);
                return false;
            }
            TimeStampsCONFIGMode.Add(canNr, RealTimeIO.HostTimeStamp);
            CAN2PortIds2wait4.Add(canNr, new List<Tuple<uint, bool>>());
            return true;
        }


        /// <summary>
        /// Queues eight reads, indices 0 to 7, of section 2022 entry 0 and runs them. Each nonzero
        /// value received becomes a port to wait for, unflagged. Because the list starts with a
        /// fixed entry, it is never empty and is always stored; the result is logged.
        /// </summary>
        private void SetupPortIds2wait4(Int32 deviceNr, Int32 canNr) {
            var SWInfo = GetDeviceProxy(deviceNr)?.SWInfo();
            if (SWInfo == null) {
                return;
            }

            GetFeatureInterface(SWInfo, out int sf, out InterfaceID ifcID);
            int currentDeviceID = SWInfo.DeviceID;
            for (UInt16 num = 0; num < 8; num++) {
                BatchHelper.AddUATToBatch(canNr, currentDeviceID, 2022, 0, 0, MessageType.ParameterRead, 0, CommandUtil.Bus(canNr), currentDeviceID.ToString(), num, 0, SWInfo, sf, ifcID);
            }
            BatchHelper.StartBatch(true);
            while (BatchHelper.IsActive) { Thread.Sleep(5); }
            List<Tuple<uint, bool>> portids = new List<Tuple<uint, bool>>() { new Tuple<uint, bool>(85u, false) };
            for (UInt16 num = 0; num < 8; num++) {
                object val = 0;
                if (BatchHelper.GetReceivedUATParameterValue(canNr, currentDeviceID, 2022, 0, ref val, num, 0, SWInfo, sf, ifcID)) {
                    UInt32 portid = Convert.ToUInt32(val);
                    if (0 != portid) {
                        portids.Add(new Tuple<uint, bool>(portid, false));
                    };
                }
            }
            // Clears the batch so the next setup starts with an empty one.
            BatchHelper.ResetBatch();
            if (portids.Count != 0) {
                CAN2PortIds2wait4.Add(canNr, portids);
            }
            // Each tuple prints as an (id, flag) pair in the log line.
            string sPortIds = portids.Count != 0 ? string.Join(",", portids) : "-none-";
            string message = string.Format("EPR PortIds2Wait4 - CAN: {0} PortIDs: {1}", canNr, sPortIds);
            LogManager.Instance.AddLogEntry(message, SwitchLevel.Info);
        }

        /// <summary>
        /// With stamp -1, only listed port IDs count as static. Otherwise an item stamped at or
        /// after the switch counts unless its port is in PortIDstoIgnore, and an unseen port is
        /// appended already flagged; earlier items are rejected. With a switch at 1000: an item at
        /// 999 gives false, and an item at 1000 from unseen port 7 adds port 7 and gives true.
        /// </summary>
        private bool IsStaticPortToWrite(SFDataItem di) {
            if (false == CAN2PortIds2wait4.ContainsKey(di.CAN)) {
                return false;
            }

            if (TimeStampsCONFIGMode[di.CAN] < 0)
                return (CAN2PortIds2wait4.ContainsKey(di.CAN) && (CAN2PortIds2wait4[di.CAN].FindIndex(t => t.Item1 == di.PortID) >= 0));

            if (TimeStampsCONFIGMode[di.CAN] <= di.TimeStamp) {
                if (CANSpecUtils.RRCommand.StaticDataExportStatus.PortIDstoIgnore.Any(i => i == di.PortID)) {
                    return false;
                }
                if (CAN2PortIds2wait4[di.CAN].FindIndex(t => t.Item1 == di.PortID) < 0) {
                    CAN2PortIds2wait4[di.CAN].Add(new Tuple<uint, bool>(di.PortID, true));
                }
                return (true);
            }

            return false;
        }

        /// <summary>
        /// True when every wait-list entry is flagged and each CAN with a table count holds exactly
        /// count + 1 entries; a count of 3 therefore needs four distinct ports. With no CAN
        /// prepared, it is true at once.
        /// </summary>
        private bool AllStaticPortsReceived() {
            foreach (var canNr in CAN2PortIds2wait4.Keys) {
                if (CAN2PortIds2wait4[canNr].FindIndex(t => t.Item2 == false) >= 0) {
                    return false;
                }
            }

            foreach (var item in numPortIds2Save.Keys) {
                if (CAN2PortIds2wait4[item].Count != (numPortIds2Save[item] + 1)) {
                    return false;
                }
            }
            return (true);
        }

        /// <summary>
        /// Tuples are immutable, so the matching entry is replaced by a flagged copy; unknown CANs
        /// or ports are ignored.
        /// </summary>
        private void SetPortIds2Received(SFDataItem di) {
            if (false == CAN2PortIds2wait4.ContainsKey(di.CAN)) {
                return;
            }

            int index = CAN2PortIds2wait4[di.CAN].FindIndex(t => t.Item1 == di.PortID);
            if (index >= 0) {
                CAN2PortIds2wait4[di.CAN][index] = new Tuple<uint, bool>(di.PortID, true);
            }
        }

        /// <summary>
        /// Uses the same eight-index read as SetupPortIds2wait4, but of entry 1. Nonzero values
        /// become the CAN's ports to record, and a CAN with none gets no entry.
        /// </summary>
        private void SetupPortIds2Save(Int32 deviceNr, Int32 canNr) {
            var SWInfo = GetDeviceProxy(deviceNr)?.SWInfo();
            if (SWInfo == null) {
                return;
            }

            GetFeatureInterface(SWInfo, out int sf, out InterfaceID ifcID);
            int currentDeviceID = SWInfo.DeviceID;

            for (UInt16 num = 0; num < 8; num++) {
                BatchHelper.AddUATToBatch(canNr, currentDeviceID, 2022, 1, 0, MessageType.ParameterRead, 0, CommandUtil.Bus(canNr), currentDeviceID.ToString(), num, 0, SWInfo, sf, ifcID);
            }
            BatchHelper.StartBatch(true);
            while (BatchHelper.IsActive) { Thread.Sleep(5); }

            List<uint> portids = new List<uint>();
            for (UInt16 num = 0; num < 8; num++) {
                object val = 0;
                if (BatchHelper.GetReceivedUATParameterValue(canNr, currentDeviceID, 2022, 1, ref val, num, 0, SWInfo, sf, ifcID)) {
                    UInt32 portid = Convert.ToUInt32(val);
                    if (0 != portid) {
                        portids.Add(portid);
                    };
                }
            }
            BatchHelper.ResetBatch();
            if (portids.Any()) {
                CAN2PortIds2Save.Add(canNr, portids);
            }
        }


        private bool IsDynamicPortToWrite(SFDataItem di) {
            return (CAN2PortIds2Save.ContainsKey(di.CAN) && (CAN2PortIds2Save[di.CAN].IndexOf(di.PortID) >= 0));
        }

        /// <summary>
        /// Supplies the feature value and interface that each unit type's batch requests use;
        /// unlisted types get the first case's values and a false result.
        /// </summary>
        private bool GetFeatureInterface(IDeviceSWInfo SWInfo, out Int32 vF, out InterfaceID ifcID) {
            switch (SWInfo.UnitType) {
                case UnitType.Mars:
                    vF = 700;
                    ifcID = InterfaceID.CAN;
                    return true;
                case UnitType.RR2021Type1:
                    vF = 604;
                    ifcID = InterfaceID.LIN_17;
                    return true;
                case UnitType.R17Type2:
                    vF = 100;
                    ifcID = InterfaceID.System;
                    return true;
                case UnitType.UMRR_A4:
                    vF = 200;
                    ifcID = InterfaceID.TDAX_SlvA;
                    return true;
                case UnitType.UMRR_A7:
                    vF = 100;
                    ifcID = InterfaceID.ETH;
                    return true;
                default:
                    vF = 700;
                    ifcID = InterfaceID.CAN;
                    return false;
            }
        }

        /// <summary>
        /// These four helpers send fixed command codes of action 2020. SendCmd translates the codes
        /// for RR2021Type1 devices and skips some of them for UMRR units.
        /// </summary>
        private Boolean StartParameterWriteAccess(Int32 deviceNr, Int32 canNr) {
            const Int32 action = 2020;
            const Int32 cmd = 19;

            return SendCmd(deviceNr, canNr, action, cmd, 1);
        }

        private Boolean SwitchToExecutionMode(Int32 deviceNr, Int32 canNr) {
            const Int32 action = 2020;
            const Int32 cmd = 11;

            return SendCmd(deviceNr, canNr, action, cmd, 0);
        }

        private Boolean StartExport(Int32 deviceNr, Int32 canNr) {
            const Int32 action = 2020;
            const Int32 cmd = 20;

            return SendCmd(deviceNr, canNr, action, cmd, 0x01000001);
        }

        private Boolean StopExport(Int32 deviceNr, Int32 canNr) {
            const Int32 action = 2020;
            const Int32 cmd = 22;

            return SendCmd(deviceNr, canNr, action, cmd, 0);
        }
        /// <summary>
        /// Resolved through EnsureHWManager on the command output and cached in hwManager. It is
        /// null while no manager is available, which also makes BatchHelper and the device lookup
        /// null.
        /// </summary>
        private SMSDeviceManager HWManager {
            get {
                if (!CommanderUtil.EnsureHWManager(commandOutput, ref hwManager)) {
                    return null;
                }

                return hwManager;
            }
        }

        private ParameterBatchHelper BatchHelper {
            get { return HWManager?.StatusBatch?.BatchHelper; }
        }

        /// <summary>
        /// Looks up the device by number; the result is null when the device is missing or is not a
        /// DeviceProxy.
        /// </summary>
        private DeviceProxy GetDeviceProxy(int key) {
            var device = HWManager?.GetExistingDeviceData(null, key);
            if (device == null) {
                return null;
            }

            return device as DeviceProxy;
        }

        /// <summary>
        /// Sends one command as a single batched UAT action with no reply expected, to device ID
        /// deviceNr − 1 (device 3 goes to ID 2). For RR2021Type1 devices, action 2020 codes are
        /// mapped: 19 enables parameter writing with value 0, 11 sets the op mode to 1, 20 starts
        /// the static export with parValue kept, and 22 reports success without sending. UMRR_A4
        /// and UMRR_A7 treat 12 and 19 as successful without sending.
        /// </summary>
        private Boolean SendCmd(Int32 deviceNr, Int32 canNr, Int32 action, Int32 cmd, Int32 parValue) {
            var device = GetDeviceProxy(deviceNr);

            IDeviceSWInfo SWInfo = device?.SWInfo();
            int currentDeviceID = deviceNr - 1;
            switch (SWInfo.UnitType) {
                case UnitType.RR2021Type1:
                    if (action == 2020) {
                        switch (cmd) {
                            case 21:
                                break;
                            case 19:
                                action = CANSpecUtils.RRCommand.TopLevelFSMCommands.Section;
                                cmd = CANSpecUtils.RRCommand.TopLevelFSMCommands.FSMCore0ParamWrEnable;
                                parValue = 0x00000000;
                                break;
                            case 11:
                                action = CANSpecUtils.RRCommand.TopLevelFSMCommands.Section;
                                cmd = CANSpecUtils.RRCommand.TopLevelFSMCommands.FSMCore0OpMode;
                                parValue = 1;
                                break;
                            case 20:
                                action = CANSpecUtils.RRCommand.StaticDataExportCommands.Section;
                                cmd = CANSpecUtils.RRCommand.StaticDataExportCommands.StaticDataStartExport;
                                break;
                            case 22:
                                return true;
                            default:
                                break;
                        }
                    }
                    break;
                case UnitType.UMRR_A4:
                case UnitType.UMRR_A7:
                    if (action == 2020 && (cmd == 12 || cmd == 19)) {
                        return true;
                    }
                    break;
                case UnitType.R17Type2:
                default:
                    break;
            }

            GetFeatureInterface(SWInfo, out Int32 sf, out InterfaceID ifcID);
            return BatchHelper.BatchSingleUATAction(canNr, currentDeviceID, action, cmd, parValue, MessageType.NoReturnMessageExpected, 0, 0, SWInfo, sf, ifcID);
        }

        /// <summary>
        /// Returns false while static ports are still pending and true once preparation is done.
        /// Each call pulls one item; a static port item is flagged and written straight to the
        /// file, and it restarts the timeout with the 15 s limit. If the last port arrives at 20 s
        /// and others are still missing, the wait ends at 35 s with a warning. The port lists are
        /// then logged, devices go to execution mode and the before-record commands are sent.
        /// </summary>
        protected override bool OnPreRecordLoop(ref FileStream fs) {
            if (CANDSSettings.IsInternalRecord) {
                return true;
            }

            if (CANDSSettings.RecordingDataFormat == CANDataSinkSettings.DRXDataFormat.ExtendedPortRec) {
                // The first call starts the clock with the 60 s first-data timeout.
                if (DateTime.MinValue == lastBufferTS) {
                    lastBufferTS = DateTime.Now;
                    timeoutInSeconds = firstDataTimeout;
                }
                if ((GetNewData()) && IsStaticPortToWrite(dataInputItem)) {
                    SetPortIds2Received(dataInputItem);
                    lastBufferTS = DateTime.Now;
                    timeoutInSeconds = endOfPortDataTimeout;
                    WriteCANMessageToFile(dataInputItem);
                    dataInputItem = null;
                    return false;
                }
                if (!AllStaticPortsReceived()) {
                    if ((DateTime.Now - lastBufferTS).TotalSeconds < timeoutInSeconds) {
                        return false;
                    }
                    ErrorManager.Warning(Resources.msg_MissingStaticPorts, SwitchLevel.Error);
                }

                // The log text tells whether no static port ever arrived (timeout still 60 s) or
                // the wait ended after the last port that did arrive.
                string msg = firstDataTimeout == timeoutInSeconds ? "timeout, no data received!" : "EndOfData timeout!";
                foreach (int CAN in CAN2PortIds2wait4.Keys) {
                    msg += string.Format("\nCAN:{0}  Static Ports: {1}", CAN, string.Join(", ", CAN2PortIds2wait4[CAN]));
                }
                foreach (int CAN in CAN2PortIds2Save.Keys) {
                    msg += string.Format("\nCAN:{0}  Record Ports: {1}", CAN, string.Join(", ", CAN2PortIds2Save[CAN]));
                }
                LogManager.Instance.AddLogEntry(msg, SwitchLevel.Info);

                foreach (var item in ParameterBatchHelperUtils.getAvailableDevices(CANSpecDefinedDevices, ActiveBuses)) {
                    if (0 != item.Item1) {
                        SwitchToExecutionMode(item.Item1, item.Item2);
                    }
                }
            }
            // With onStart true and the second flag false, the scenario's before-record commands
            // are sent; receivers that failed are reported afterwards.
            SendCommands(true, false);

            CheckCommandReceiver();

            return true;
        }

        /// <summary>
        /// Except in extended port recording, items queued during preparation are dropped, so
        /// recording starts with newly arriving data.
        /// </summary>
        protected override bool OnPreRecordDone() {
            if (CANDSSettings.RecordingDataFormat != CANDataSinkSettings.DRXDataFormat.ExtendedPortRec) {
                dataInput.ClearBuffer();
                dataInputItem = null;
            }
            return true;
        }

        /// <summary>
        /// Once the base begins the record, announces the file through NEW_RECORD_FILE with the
        /// file name and the alternative folder name, sends the at-record commands, then writes the
        /// header.
        /// </summary>
        protected override Boolean OnRecordBegin(ref FileStream fs) {
            Boolean preResult = base.OnRecordBegin(ref fs);
            if (!preResult) {
                return (preResult);
            }

            SFCommand commandItem = new SFCommand(SFCommandSwitch.NEW_RECORD_FILE);
            commandItem.Parameters.Add(fileName);
            commandItem.Parameters.Add(alternativeFolderFileName);
            commandOutput.RaiseNewDataEvent(new DataEventArgs(commandItem));

            SendCommands(true, true);

            // For an internal record the header is rewritten as on restart; so is it for a file
            // opened without a pre-record (NEW_RECORD_FILE), which is still empty.
            return OnRecordBeginInternal(fs, CANDSSettings.IsInternalRecord || 0 == fs.Position);
        }

        /// <summary>
        /// Rewrites the header, leaving the stream at the payload start on restart or where it was
        /// otherwise. It arms the first-frame and warning flags and creates the writer only when
        /// none is open, as for internal records.
        /// </summary>
        private bool OnRecordBeginInternal(FileStream fs, bool restart = false) {
            WriteFileHeader(fs, restart);
            firstWrongFrame = true;
            firstFrame = true;

            if (bw == null) {
                bw = new BinaryWriter(fs);
            }
            return true;
        }

        /// <summary>
        /// With an open file, it first updates the descriptor and closes the writer, then lets the
        /// base switch files. The new file gets a fresh header with the stream at its payload start
        /// and firstFrame set, so its start time comes from its own first item.
        /// </summary>
        protected override bool OnContinuousRecordNextFile(ref FileStream fs) {
            if (fs == null || bw == null) {
                return base.OnContinuousRecordNextFile(ref fs);
            }

            StoppedCustomInternal(fs);
            return base.OnContinuousRecordNextFile(ref fs) && OnRecordBeginInternal(fs, true);
        }

        /// <summary>
        /// Writes the header at offset 0, then moves the stream to the payload start when
        /// setToPayload is set, or back where it was. Extended files get a new descriptor with a
        /// zero start stamp and restart the chunk chain. Plain files get the tick frequency as 8
        /// bytes at offset 0, and WriteFileHeaderStart later puts the start stamp at offset 8.
        /// </summary>
        private void WriteFileHeader(FileStream fs, Boolean setToPayload = false) {
            Int64 savedPos = setToPayload ? extendedFileFormat ? FileDescriptor.SizeOf : 16 : fs.Position;
            // A replay source frequency received through SendDAQData takes precedence over the local
            // host clock frequency, so stored time stamps are interpreted in the source's ticks.
            Int64 timeFreq = replayHostFreq > 0 ? replayHostFreq : timingHelper.HostTiming.ClockFrequency;

            if (extendedFileFormat) {
                fs.Position = 0;
                fileDescriptor = new FileDescriptor();
                fileDescriptor.FileType = 0x20585244u;
                fileDescriptor.MajorVersion = 1;
                fileDescriptor.MinorVersion = 0;
                // The creation time is stored in Windows file-time units derived from the current
                // UTC time.
                fileDescriptor.FileTime = DateTime.UtcNow.ToFileTime();
                fileDescriptor.TimeStampFrequency = timeFreq;
                fileDescriptor.TimeStamp = 0;
                WriteFileDescriptor(fs, ref fileDescriptor);
                lastChunkOffset = 0;
            } else {
                WriteInt64AtOffset(fs, timeFreq, 0);
            }
            fs.Position = savedPos;

        }

        /// <summary>
        /// Stores the start stamp in the descriptor's TimeStamp, rewriting the descriptor at offset
        /// 0, or as 8 bytes at offset 8. The position is restored so writing resumes where it
        /// stopped.
        /// </summary>
        private void WriteFileHeaderStart(FileStream fs, Int64 startPos) {
            Int64 savedPos = fs.Position;

            if (extendedFileFormat) {
                fs.Position = 0;
                fileDescriptor.TimeStamp = startPos;
                WriteFileDescriptor(fs, ref fileDescriptor);
            } else {
                WriteInt64AtOffset(fs, startPos, 8);
            }
            fs.Position = savedPos;
        }

        /// <summary>
        /// Writes the low byte first, so 0x0102 becomes 02 01 00 00 00 00 00 00. The stream is left
        /// just after the eighth byte, which is why callers restore their own position.
        /// </summary>
        private void WriteInt64AtOffset(FileStream fs, Int64 tmpInt64, Int64 offset) {
            fs.Position = offset; // header reset
            byte tmpByte = 0;
            for (int i = 0; i < 8; ++i) {
                tmpByte = (byte)(tmpInt64 & 0xFF);
                tmpInt64 >>= 8;
                fs.WriteByte(tmpByte); // start time
            }
        }

        /// <summary>
        /// Moves the current item into the pre-buffer and clears it; without pre-buffering it
        /// returns false and leaves the item current.
        /// </summary>
        protected override Boolean AddNewDataToPreBuffer() {
            if (!CANDSSettings.IsPreBufferingEnabled) {
                return false;
            }
            PreBuffer.Add(dataInputItem);
            dataInputItem = null;
            return true;
        }

        /// <summary>
        /// On the first call per file, the start stamp is the oldest pre-buffered item's host time,
        /// or else the current item's. It goes into the timing helper and the header, and buffered
        /// items are written ahead of the current one. File length in ms is elapsed ticks × 1000 /
        /// frequency, so 5,000,000 ticks at 10,000,000 Hz give 500 ms; fileSize is the stream
        /// position.
        /// </summary>
        protected override Boolean OnRecordLoop(ref FileStream fs) {
            if (firstFrame) {
                Int64 beginStampTime = ((CANDSSettings.IsPreBufferingEnabled) && (PreBuffer.Count > 0)) ? PreBuffer[0].HostTime : dataInputItemHostTime;
                timingHelper.HostTiming.BeginStampValue = beginStampTime;
                WriteFileHeaderStart(fs, beginStampTime);
                firstFrame = false;

                if (CANDSSettings.IsPreBufferingEnabled) {
                    foreach (SFDataItem preBufItem in PreBuffer) {
                        WriteCANMessageToFile(preBufItem);
                    }
                    PreBuffer.Clear();
                }
            }
            WriteCANMessageToFile(dataInputItem);

            Int64 sinceFileBegin = dataInputItemHostTime - timingHelper.HostTiming.BeginStampValue;
            if (replayHostFreq > 0) {
                fileLengthTime = (int)((sinceFileBegin * 1000) / (replayHostFreq));
            } else {
                fileLengthTime = (int)((sinceFileBegin * 1000) / (timingHelper.HostTiming.ClockFrequency));
            }
            fileSize = bw?.BaseStream.Position ?? 0;
            return true;
        }

        /// <summary>
        /// While the controller is monitoring, sends the after-record commands and ignores any
        /// failure. It then finishes the file and sets the input queue size to 0. In extended port
        /// recording, each device's export is stopped and parameter writing enabled again; SendCmd
        /// skips the stop for RR2021Type1.
        /// </summary>
        protected override Boolean StoppedCustom(FileStream fs) {
            if (SmartFrame.App.Forms.Controller.Controller.Instance.Monitoring) {
                try {
                    SendCommands(false, true);
                } catch { }
            }

            StoppedCustomInternal(fs);
            dataInput.MaxBufferSize = 0;

            if (CANDSSettings.RecordingDataFormat == CANDataSinkSettings.DRXDataFormat.ExtendedPortRec) {
                foreach (var item in ParameterBatchHelperUtils.getAvailableDevices(CANSpecDefinedDevices, ActiveBuses)) {
                    if (0 != item.Item1) {
                        StopExport(item.Item1, item.Item2);
                        StartParameterWriteAccess(item.Item1, item.Item2);
                    }
                }
            }

            return (true);
        }

        /// <summary>
        /// FilePositionOfLastChunk is the end position minus the last chunk's size, which is where
        /// that chunk starts: an end at 1040 with a 40-byte last chunk gives 1000. Closing the
        /// writer also closes its stream, and bw is nulled so later calls return at once.
        /// </summary>
        private void StoppedCustomInternal(FileStream fs) {
            if (bw == null) {
                return;
            }
            if (extendedFileFormat) {
                fileDescriptor.FilePositionOfLastChunk = bw.BaseStream.Position - lastChunkOffset;
                WriteFileDescriptor(fs, ref fileDescriptor);
            }
            bw.Close();
            bw = null;
        }

        #endregion Record Handling

        #region FileHandling

        /// <summary>
        /// Passes the filter that matches the selected file format.
        /// </summary>
        public override Boolean ChooseFileToSave() {
            if (ChooseFileToSave(GetFileFilter())) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null without settings; otherwise the DRX ending for the DRX format and the DR2 ending
        /// for any other format.
        /// </summary>
        public override string FileExtension => GetFileEnding();

        /// <summary>
        /// Set once in the constructor to both supported endings.
        /// </summary>
        public override string[] FileExtensions { get; }
        #endregion FileHandling

        #region Dataprocessing

        /// <summary>
        /// Registers the item input, the command output and the command input. The item input
        /// starts with a queue size of 0 and gets 10000 in OnPreBufferInit and OnPreRecordBegin.
        /// The command input takes up to three sources and queues up to 101 commands.
        /// </summary>
        public override void CreateDataInterfaces() {
            String type = GetType().Name;
            dataInput.module = type;
            dataInput.MaxBufferSize = 0;
            dataInterfaces.Add(dataInput);

            commandOutput.module = type;
            dataInterfaces.Add(commandOutput);

            commandInput.module = type;
            commandInput.MaxNrDataSources = 3;
            commandInput.MaxBufferSize = 101;
            commandInput.GotNewDataEvent += commandInput_GotNewDataEvent;
            dataInterfaces.Add(commandInput);
        }

        #endregion Dataprocessing

        #region MenuItems

        /// <summary>
        /// Builds a single "CAN" menu entry tagged with MenuSwitch.HIDE.
        /// </summary>
        protected override void CreateMenuItemList() {
            tsmiList = new List<ToolStripMenuItem> { };
            ToolStripMenuItem tsmi2 = new ToolStripMenuItem {
                Text = "CAN",
                Size = new System.Drawing.Size(40, 25),
                Tag = new MenuItemHandling(MenuSwitch.HIDE,
                        MenuSwitch.NONE, 0)
            };
            tsmiList.Add(tsmi2);
        }

        #endregion MenuItems

        #region RemoteControlInterface

        /// <summary>
        /// Any exception is reported as an error instead of propagating. SetCANSpecIDMapping and
        /// SendDAQData file info only update state, the silent commands answer through Results, and
        /// NEW_RECORD_FILE and STOP_RECORD_FILE start or stop recording.
        /// </summary>
        public void commandInput_GotNewDataEvent(object sender, DataEventArgs e) {
            try {
                if (!(e.NewData is SFCommand)) {
                    return;
                }
                SFCommand sfCommand = (e.NewData as SFCommand);
                if (sfCommand.Command == SFCommandSwitch.SetCANSpecIDMapping) {
                    // Needs at least three parameters; the list is taken from index 3 when four or
                    // more exist, else from index 2. A value of another type keeps the previous
                    // list.
                    if (2 < sfCommand.Parameters.Count) {
                        int indexCANSpecObject = (3 < sfCommand.Parameters.Count) ? 3 : 2;
                        var CANSpecDefinedDevices = sfCommand.Parameters[indexCANSpecObject] as IList<Tuple<Int32, Int32, Int32>>;
                        if (CANSpecDefinedDevices != null) {
                            this.CANSpecDefinedDevices = CANSpecDefinedDevices;
                        }
                    }
                    return;
                }

                // A file info followed by string, long and long supplies the replay source
                // frequency at index 2, which applies to later headers and length calculations.
                if ((SFCommandSwitch.SendDAQData == sfCommand.Command) && (sfCommand.Parameters.Count > 3)) {
                    if ((sfCommand.Parameters[0] is SyncCommand) &&
                        ((SyncCommand)sfCommand.Parameters[0] == SyncCommand.FileInfos) &&
                        (sfCommand.Parameters[1] is string) && (sfCommand.Parameters[2] is long) && (sfCommand.Parameters[3] is long)) {
                        OverwriteSourceFrequency((long)sfCommand.Parameters[2]);
                    }
                }

                // Results stay false unless exactly a file name, a creation time and a final time
                // arrive while the state is neither RecordStop nor RecordBegin. In that case a new
                // timed helper is created and true is returned.
                if (sfCommand.Command == SFCommandSwitch.NEW_RECORD_FILE_SILENT) {
                    sfCommand.Results.Clear();
                    sfCommand.Results.Add(false);
                    if (sfCommand.Parameters.Count == 3 && sfCommand.Parameters[0] is string && sfCommand.Parameters[1] is long && sfCommand.Parameters[2] is long) {
                        string filename = sfCommand.Parameters[0] as String;
                        long creationtime = (long)sfCommand.Parameters[1];
                        long finaltime = (long)sfCommand.Parameters[2];
                        if (RecordState != RecordStates.RecordStop && RecordState != RecordStates.RecordBegin) {
                            cTimedRecordHelper = new TimedCANRecordClass(filename, creationtime, finaltime, true);
                            sfCommand.Results.Clear();
                            sfCommand.Results.Add(true);
                        }
                    }
                } else if (sfCommand.Command == SFCommandSwitch.WAIT_FOR_RECORD_FILE_SILENT) {
                    // Answers true only in the loop state with a timed helper that has started,
                    // has no error and names the current file. A stopped record first makes the
                    // controller stop recording.
                    sfCommand.Results.Clear();
                    sfCommand.Results.Add(false);
                    if (RecordState == RecordStates.RecordStop) {
                        SmartFrame.App.Forms.Controller.Controller.Instance.StopRecording();
                    }
                    if (RecordState == RecordStates.RecordLoop && !cTimedRecordHelper.BErrorOccured && cTimedRecordHelper.BStartFunctionExecuted && cTimedRecordHelper.CheckforSameFileName(fileName)) {
                        sfCommand.Results.Clear();
                        sfCommand.Results.Add(true);
                    }
                } else if (sfCommand.Command == SFCommandSwitch.NEW_RECORD_FILE) {
                    // A non-empty name replaces fileName and starts a record; otherwise the
                    // command is ignored.
                    String newFilename = null;

                    if (0 < sfCommand.Parameters.Count) {
                        newFilename = sfCommand.Parameters[0] as String;
                    }

                    if (!String.IsNullOrEmpty(newFilename)) {
                        fileName = newFilename;

                        StartRecord();
                    }
                } else if (sfCommand.Command == SFCommandSwitch.STOP_RECORD_FILE) {
                    StopRecord();
                }
            } catch (Exception ex) {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
        }

        #endregion RemoteControlInterface

        #region Helper Methods
        /// <summary>
        /// Only this method changes replayHostFreq, and the value stays in effect for every later
        /// recording of this instance.
        /// </summary>
        private void OverwriteSourceFrequency(long sourceFreq) {
            replayHostFreq = sourceFreq;
        }

        /// <summary>
        /// Null without settings; the DRX format gives the DRX filter and any other format the DR2
        /// filter.
        /// </summary>
        private String GetFileFilter() {
            if (CANDSSettings == null) {
                return null;
            }
            if (CANDSSettings.RecordingFileFormat == CANDataSinkSettings.FileFormat.DRX) {
                return SMSFiles.FILTER_DRX;
            }

            return SMSFiles.FILTER_DR2;
        }

        private String GetFileEnding() {
            if (CANDSSettings == null) {
                return null;
            }
            if (CANDSSettings.RecordingFileFormat == CANDataSinkSettings.FileFormat.DRX) {
                return SMSFiles.ENDING_DRX;
            }
            return SMSFiles.ENDING_DR2;
        }

        /// <summary>
        /// Port items go to WriteSMSPortMessageToFile. Non-CAN items, and CAN FD items in plain
        /// files, are skipped with one warning per file. Extended files get a chunk linked back to
        /// the previous one, typed 1 for CAN and 2 for CAN FD; plain files get a fixed record with
        /// its data padded to 8 bytes.
        /// </summary>
        private void WriteCANMessageToFile(SFDataItem dataItem) {

            if (dataItem is PortDataItem) {
                WriteSMSPortMessageToFile(dataItem as PortDataItem);
                return;
            }

            if (!(dataItem is CANData)) {
                if (firstWrongFrame) {
                    ErrorManager.Warning("Cannot write unsupported data of type " + dataItem.Type);
                    firstWrongFrame = false;
                }
                return;
            }

            if ((dataItem is CANFDData) && !extendedFileFormat) {
                if (firstWrongFrame) {
                    ErrorManager.Warning("Cannot write CAN FD data to DR2 file " + fileName);
                    firstWrongFrame = false;
                }
                return;
            }

            CANData item = dataItem as CANData;

            Int64 savedPos = bw.BaseStream.Position;
            try {
                if (extendedFileFormat) {
                    ChunkDescriptor chunkDescriptor = new ChunkDescriptor();
                    chunkDescriptor.OffsetPreviousChunk = lastChunkOffset;
                    chunkDescriptor.MagicSyncByte = 126;
                    if (item is CANFDData) {
                        chunkDescriptor.ChunkType = 2;
                        chunkDescriptor.Version = 1;
                    } else {
                        chunkDescriptor.ChunkType = 1;
                        chunkDescriptor.Version = 1;
                    }
                    chunkDescriptor.PayloadSize = item.GetArchiveLength();

                    WriteChunkDescriptor(bw, ref chunkDescriptor);
                    item.WriteArchive(bw);
                    // The size of this whole chunk, descriptor plus payload, becomes the back
                    // offset of the next chunk and the basis for FilePositionOfLastChunk.
                    lastChunkOffset = (int)(bw.BaseStream.Position - savedPos);
                } else {
                    bw.Write(item.ReadReturnValue);
                    // CANTime is cut to 32 bits in plain records.
                    bw.Write((uint)item.CANTime);
                    bw.Write(item.CAN);
                    bw.Write(item.Ident);
                    bw.Write(item.DataLength);
                    if (8 == item.Data.Length) {
                        bw.Write(item.Data);
                    } else {
                        bw.Write(item.CopyDataWithPadding(8));
                    }
                    bw.Write((Int32)0); // Zero padding
                    bw.Write(item.HostTime);
                }
            } catch (Exception ex) {
                // After a failed write the stream returns to this record's start, so the next
                // record overwrites the partial one; the exception is then passed on.
                bw.BaseStream.Position = savedPos;
                throw ex;
            }
        }

        /// <summary>
        /// Port data needs the extended format; it is stored as type-3 chunks in the same
        /// back-linked chain as CAN chunks.
        /// </summary>
        private void WriteSMSPortMessageToFile(PortDataItem dataItem) {
            if (!extendedFileFormat) {
                if (firstWrongFrame) {
                    ErrorManager.Warning("Cannot write Port data to DR2 file " + fileName);
                    firstWrongFrame = false;
                }
                return;
            }

            Int64 savedPos = bw.BaseStream.Position;
            try {
                {
                    ChunkDescriptor chunkDescriptor = new ChunkDescriptor();
                    chunkDescriptor.OffsetPreviousChunk = lastChunkOffset;
                    chunkDescriptor.MagicSyncByte = 126;
                    chunkDescriptor.ChunkType = 3;
                    chunkDescriptor.Version = 1;
                    chunkDescriptor.PayloadSize = dataItem.GetArchiveLength();

                    WriteChunkDescriptor(bw, ref chunkDescriptor);
                    dataItem.WriteArchive(bw);
                    lastChunkOffset = (int)(bw.BaseStream.Position - savedPos);
                }
            } catch (Exception ex) {
                bw.BaseStream.Position = savedPos;
                throw ex;
            }
        }

        /// <summary>
        /// Marshals the struct into unmanaged memory, copies its FileDescriptor.SizeOf bytes into
        /// an array and writes them at offset 0. The stream position is restored so record writing
        /// continues where it was.
        /// </summary>
        private static void WriteFileDescriptor(FileStream fs, ref FileDescriptor fileDescriptor) {
            Int64 savedPos = fs.Position;
            fs.Position = 0;

            byte[] b = new byte[FileDescriptor.SizeOf];                                   // create a byte array and copy
            IntPtr p = Marshal.AllocHGlobal(b.Length);                                    // data into it...
            Marshal.StructureToPtr(fileDescriptor, p, false);
            Marshal.Copy(p, b, 0, b.Length);
            Marshal.FreeHGlobal(p);

            fs.Write(b, 0, b.Length);
            fs.Position = savedPos;
        }

        /// <summary>
        /// Uses the same marshalling as WriteFileDescriptor, but writes at the writer's current
        /// position, ahead of the payload.
        /// </summary>
        private static void WriteChunkDescriptor(BinaryWriter bw, ref ChunkDescriptor chunkDescriptor) {
            byte[] b = new byte[ChunkDescriptor.SizeOf];                                  // create a byte array and copy
            IntPtr p = Marshal.AllocHGlobal(b.Length);                                    // data into it...
            Marshal.StructureToPtr(chunkDescriptor, p, false);
            Marshal.Copy(p, b, 0, b.Length);
            Marshal.FreeHGlobal(p);

            bw.Write(b, 0, b.Length);
        }


        /// <summary>
        /// The warning runs on its own thread, so this call returns without waiting for the box to
        /// close.
        /// </summary>
        private void CheckCommandReceiver() {
            if (FailedReceiverDevices != null && FailedReceiverDevices.Count != 0) {
                (new Thread(ShowInfoReceiver)).Start();
            }
        }

        /// <summary>
        /// Appends one formatted line per failed bus and device to the base text.
        /// </summary>
        private void ShowInfoReceiver() {
            string msg = Resources.msg_ReceiversSkipped;
            string title = Resources.caption_ReceiversSkipped;
            foreach (int canNo in FailedReceiverDevices.Keys) {
                foreach (int devID in FailedReceiverDevices[canNo]) {
                    msg += string.Format(Resources.msg_InvalidRecordCommand_Receiver, canNo.ToString(), devID.ToString());
                }
            }
            MessageBox.Show(msg, title, MessageBoxImage.Warning);
        }


        /// <summary>
        /// Picks the scenario whose name equals SendRecordCommands. onStart with false sends the
        /// before-record list, onStart with true the at-record list, and no start with true the
        /// after-record list; no start with false sends nothing. Internal records, no selection or
        /// no output skip all of this.
        /// </summary>
        private void SendCommands(Boolean onStart, Boolean postStartOrPreStopAction) {
            if (CANDSSettings.IsInternalRecord) {
                return;
            }

            if ((CANDSSettings.SendRecordCommands == Resources.sendNoCommands) || (commandOutput == null)) {
                return;
            }

            try {
                SMSScenarios scenariosToSend = null;
                try {
                    // Indexing an empty match list throws, which is how a missing scenario is
                    // detected and reported.
                    scenariosToSend = CANDSSettings.ScenariosToSendByRecord.Where(t => t.ScenariosName == CANDSSettings.SendRecordCommands).ToList()[0];
                } catch {
                    ErrorManager.Instance.HandleError(Resources.error_chooseValidScenario, SwitchLevel.Warning);
                    return;
                }
                string sendString = null;
                if (onStart) {
                    if (postStartOrPreStopAction) {
                        if (scenariosToSend.SendAtRecord) {
                            sendString = scenariosToSend.CommandValuesAtRecord;
                        }
                    } else {
                        if (scenariosToSend.SendBeforeRecord) {
                            sendString = scenariosToSend.CommandValuesBeforeRecord;
                        }
                    }
                } else {
                    if (postStartOrPreStopAction) {
                        if (scenariosToSend.SendAfterRecord) {
                            SendCommands(scenariosToSend.CommandValuesAfterRecord);
                        }
                    }
                }

                if (!String.IsNullOrEmpty(sendString)) {
                    SendCommands(sendString);
                }
            } catch (Exception ex) {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
        }

        /// <summary>
        /// Sends each parsed index in order; a parse that stops early still leaves the indices read
        /// before that point.
        /// </summary>
        private void SendCommands(String Commands) {
            List<uint> commandNrs = new List<uint>();
            ParseCommands(Commands, ref commandNrs);

            foreach (uint nr in commandNrs) {
                int nrInt = (int)nr;
                SendCommand(nrInt);
            }
        }

        /// <summary>
        /// Indices beyond CommandsToSendByRecord are ignored. Without receiver checking or
        /// receivers, the command goes to the bus and device parsed from its settings, defaulting
        /// to bus 1 and device 0. Otherwise a CAN number with $CAN goes to every receiver bus; any
        /// other uses its parsed bus, or the first receiver bus when that is below 1.
        /// </summary>
        private void SendCommand(int nr) {
            if (CANDSSettings.CommandsToSendByRecord.Count <= nr) {
                return;
            }

            SMSCommandToSend commandToSend = CANDSSettings.CommandsToSendByRecord[nr];

            if ((SendCommandReceiverDevices == null) || (SendCommandReceiverDevices.Count == 0) || !CANDSSettings.CheckSensorOnSendRecordCommands) {
                SendCommand(CommandUtil.getBusNo(commandToSend.CANNumber, 1), CommandUtil.getDevID(commandToSend.DeviceNumber, 0), commandToSend);
            } else {
                string canNumber = commandToSend.CANNumber.ToUpper();
                if (!canNumber.Contains("$CAN")) {
                    int busNo = ParseUtil.getNo(canNumber);
                    if (1 > busNo) {
                        busNo = SendCommandReceiverDevices.Keys.First();
                    }
                    SendBusCommand(busNo, commandToSend);
                } else {
                    foreach (int busNo in SendCommandReceiverDevices.Keys) {
                        SendBusCommand(busNo, commandToSend);
                    }
                }
            }
        }

        /// <summary>
        /// Groups failed device IDs by bus, creating each list on first use; duplicate IDs are
        /// kept.
        /// </summary>
        private void addFailedReceiver(int bus, int devId) {
            if (FailedReceiverDevices == null) {
                return;
            }
            if (!FailedReceiverDevices.ContainsKey(bus)) {
                FailedReceiverDevices[bus] = new List<int>();
            }
            FailedReceiverDevices[bus].Add(devId);
        }


        /// <summary>
        /// Only buses in the receiver map get the command. With $SENSORID, each receiver ID below
        /// 48 becomes a target through getDevID. Otherwise a positive device ID is sent only when
        /// it, or it minus 52, is a receiver, while 0 or less is sent to device 0 unchecked. Failed
        /// targets are recorded and dropped from the receivers.
        /// </summary>
        private void SendBusCommand(int bus, SMSCommandToSend commandToSend) {
            if (SendCommandReceiverDevices.ContainsKey(bus)) {
                IList<int> receivers = SendCommandReceiverDevices[bus];
                string DevicesAc = commandToSend.DeviceNumber.ToUpper();
                List<int> removableDevIds = new List<int>();

                if (DevicesAc.Contains("$TMIB_Obsolete")) {
                    foreach (int devId in receivers) {
                        if (Unit.IsTmibID(devId)) {
                            int sendId = CommandUtil.getDevID(DevicesAc, devId);
                            if (!SendCommand(bus, sendId, commandToSend)) {
                                removableDevIds.Add(sendId);
                                addFailedReceiver(bus, sendId);
                            }
                        }
                    }
                    foreach (int sendId in removableDevIds) {
                        receivers.Remove(sendId);
                    }
                } else if (DevicesAc.Contains("$SENSORID")) {
                    foreach (int devId in receivers) {
                        if (devId < 48) {
                            int sendId = CommandUtil.getDevID(DevicesAc, devId);
                            if (!SendCommand(bus, sendId, commandToSend)) {
                                removableDevIds.Add(sendId);
                                addFailedReceiver(bus, sendId);
                            }
                        }
                    }
                    // Removal waits until after the loop, because the list must not change while
                    // foreach walks it.
                    foreach (int sendId in removableDevIds) {
                        receivers.Remove(sendId);
                    }
                } else {
                    int devId = CommandUtil.getDevID(DevicesAc, 0);
                    if (0 < devId) {
                        if ((receivers.Contains(devId)) || (receivers.Contains(devId - 52))) {
                            if (!SendCommand(bus, devId, commandToSend)) {
                                receivers.Remove(devId);
                                addFailedReceiver(bus, devId);
                            }
                        }
                    } else {
                        SendCommand(bus, 0, commandToSend);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the batch route first: a SendBatch command with command, bus and device is raised,
        /// and its Succeeded flag is returned after a yield. Only if that throws does it fall back
        /// to a SendSMS command carrying the single parameter fields, which always reports success.
        /// </summary>
        private Boolean SendCommand(int BusNo, int DeviceId, SMSCommandToSend commandToSend) {
            sfCommandToBatch.Parameters.Clear();
            try {
                sfCommandToBatch.Parameters.Add(commandToSend);
                sfCommandToBatch.Parameters.Add(BusNo);
                sfCommandToBatch.Parameters.Add(DeviceId);
                commandToSendEventArgs.NewData = sfCommandToBatch;
                commandOutput.RaiseNewDataEvent(commandToSendEventArgs);
                Thread.Yield();
                return sfCommandToBatch.Succeeded;
            } catch { }

            sfCommandToSend.Parameters.Clear();
            sfCommandToSend.Parameters.Add(commandToSend.ParValue);
            sfCommandToSend.Parameters.Add(commandToSend.ParNumber);
            sfCommandToSend.Parameters.Add(DeviceId.ToString());
            sfCommandToSend.Parameters.Add(commandToSend.ParAction);
            sfCommandToSend.Parameters.Add(CommandUtil.Bus(BusNo));
            sfCommandToSend.Parameters.Add(commandToSend.Format);
            sfCommandToSend.Parameters.Add(commandToSend.ParReadWrite);
            sfCommandToSend.Parameters.Add(commandToSend.SendAsUAT);

            commandToSendEventArgs.NewData = sfCommandToSend;
            commandOutput.RaiseNewDataEvent(commandToSendEventArgs);

            return true;
        }

        /// <summary>
        /// Splits on ';' and ignores empty parts. A part like [a-b] adds a through b inclusive, a
        /// part with no '[', ']' or '-' adds its number, and anything else stops with false.
        /// "1;[3-5];7" gives 1, 3, 4, 5, 7, while [5-3] adds nothing; an exception also gives
        /// false, keeping earlier entries.
        /// </summary>
        private Boolean ParseCommands(String stringCommands, ref List<uint> commands) {
            try {
                char[] separator = { ';' };
                string[] splittedCommands = stringCommands.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                commands.Clear();

                for (int i = 0; i < splittedCommands.Length; ++i) {
                    if ((splittedCommands[i].StartsWith("[")) && (splittedCommands[i].EndsWith("]")) && (splittedCommands[i].Contains("-"))) {
                        // For "[3-5]", '-' sits at index 2, so left is the one character after '['
                        // ("3") and right the one character between '-' and ']' ("5").
                        String left = splittedCommands[i].Substring(1, splittedCommands[i].IndexOf('-') - 1);
                        String right = splittedCommands[i].Substring(splittedCommands[i].IndexOf('-') + 1, splittedCommands[i].Length - splittedCommands[i].IndexOf('-') - 2);

                        int leftNr = HelperMethods.Instance.ParseToInt(left);
                        uint rightNr = (uint)HelperMethods.Instance.ParseToInt(right);

                        for (uint j = (uint)leftNr; j <= rightNr; ++j) {
                            commands.Add(j);
                        }
                    } else if ((!splittedCommands[i].StartsWith("["))
                        && (!splittedCommands[i].EndsWith("]"))
                        && (!splittedCommands[i].Contains("-"))) {

                        uint nr = (uint)HelperMethods.Instance.ParseToInt(splittedCommands[i]);
                        commands.Add(nr);
                    } else {
                        return false;
                    }
                }
            } catch {
                return false;
            }

            return true;
        }

        #endregion Helper Methods
    }
}
