/*
 * Runs firmware downloads to sensors and related devices as a view module, either from the
 * interactive SMSDownloadForm (parameterless constructor) or without a window for batch use (bool
 * constructor). Both paths start the same BackgroundWorker. Its DoWork handler checks the CAN
 * channel, parses the download file and picks an IDownloadExecutor by unit type and bus. It then
 * runs the executor's PrepareDownload, Download and FinishDownload steps in that order, with RS485
 * baud-rate handling around them. Requests go out on commandOutput as SFCommand objects, and their
 * Results lists are read right after the event is raised, so they depend on the handler having
 * filled them in. The settings object is shared state: the download command overwrites several
 * fields for one run and restores them after the worker ends, and the class also fills device
 * proxies for the hardware manager as an IDeviceFoster.
 */
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Forms.Helper;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Basic.Download;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Commander;
using static SmartFrame.Modules.DataPro.Commander.StatusBatchHelper;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSDownload.DownloadExecutor;
using SmartFrame.Modules.View.SMSDownload.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = SmartFrame.App.Forms.Helper.MessageBox;
using SmartFrame.Modules.View.SMSDownload;
using DownloadFile = SmartFrame.Basic.Download.DownloadFile;
using DownloadDeviceType = SmartFrame.Basic.Download.DownloadDeviceType;
using DownloadDeviceTypeHelper = SmartFrame.Basic.Download.DownloadDeviceTypeHelper;

namespace SmartFrame.Modules.View.RALBETODownload
{
    /// <summary>
    /// Users at the two customer levels listed here are not allowed to use this module.
    /// </summary>
    [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[]
    {
        SFUserLevel.CustomerCalibrator,
        SFUserLevel.CustomerUser
    })]
    public class View_RALBETODownload : ViewModule, IDeviceFoster, IViewSMSDownload, IModuleIdentifier
    {
        // Cache filled through CommanderUtil.EnsureHWManager by the HWManager property; read it
        // through that property so it gets filled.
        private SMSDeviceManager hwManager;
        // Set true by backgroundWorker_DoWork as soon as it starts; DoDownloadCommand clears it
        // and polls it to know the worker is running before it waits on IsBusy.
        private bool downloadStarted;
        // Null when the batch constructor is used, which is why several members reach the form
        // only through the ?. operator.
        private SMSDownloadForm form;
        // Created by initBGW_Batch or by InitBGW_Dialog; both wire the same DoWork handler but
        // different progress and completion handlers.
        internal BackgroundWorker backgroundWorker;
        private SMSDownloadSettings settings;
        // Mirrors worker progress for batch callers; the batch completion handler sets it to 100
        // on success and -1 on failure.
        public int ProgressPercentage { get; set; }
        // Last status or error text reported by the worker in batch mode.
        public string ProgressString { get; set; }
        // Raised only by onRunWorkerCompleted_Batch, after DownloadActive and ProgressPercentage
        // have been updated.
        public event RunWorkerCompletedEventHandler DownloadFinished;
        // Cleared by the batch completion handler when the worker ends.
        public bool DownloadActive { get; private set; }
        // CAN data from other modules; canDataInput_GotNewDataEvent forwards each item to the
        // active executor.
        private TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        // CAN frames produced by the executor are raised here again through OnExecutorNewCANData.
        private TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();
        // Incoming commands, handled by commandInput_GotNewDataEvent.
        private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
        // Outgoing requests and executor commands; the Results of requests raised here are read
        // back as soon as the raise returns.
        private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
        private TDataSink<InterpretedCANData> interpretedDataInput = new TDataSink<InterpretedCANData>();
        // Target address for UMRR_12 Ethernet downloads. DoDownloadCommand fills it from parameter
        // 7, or from the broadcast address, and clears it afterwards. CreateUMRR12Executor uses it
        // instead of prompting when it is non-empty or in batch mode.
        private string UMRR12_FTP_IP { get; set; } = string.Empty;
        // True for the batch constructor. DoWork then skips the CAN availability check, file
        // parsing and start logging, and reports unexpected exceptions at warning level.
        private bool usedInBatch;
        // Constants
        private const ulong CheckFieldsSWInfo = 0xFFFUL;
        // Outcome of the last download or handled command. It is written by the worker, by the
        // dialog completion handler and by the command handler, and copied as the first Results
        // entry.
        private bool result = false;
        // Error text of the last download or command, copied as the second Results entry; the
        // worker overwrites it from its own collector at the end.
        private string errorString = string.Empty;
        // Relative path for FTP executors: set directly for UMRR_12 and offered as the default
        // answer when the COM hub path is asked for.
        private const string DefRelPath_FTPDownload = "/install";
        // Created only by the dialog constructor and set to null in Dispose; executors,
        // virtual-device lookups and the verification methods use it.
        private CommandHelper CommandHelper { get; set; }
        #region Download
        
        // Batch constructor: the base gets no window, so form and CommandHelper stay null, and the
        // worker is wired to the batch handlers.
        public View_RALBETODownload(bool usedInBatch) : base (null)
        { 
            ProgressPercentage = 0;
            ProgressString = "";
            this.usedInBatch = usedInBatch;
            
            initBGW_Batch();
        }
        // Runs one download synchronously for CAN_DOWNLOAD_COMMAND. Parameters 0 to 2 (file path,
        // CAN channel and device ID, all strings) are required; 3 is a UnitType, 4 to 6 are the
        // J2SC, UAT and SetTempID0 flags, and 7 is the FTP address. For example, a command with
        // five parameters overrides path, channel, ID, unit type and J2SC, and keeps UAT and
        // SetTempID0 as they were.
        private void DoDownloadCommand(SFCommand sfCommand)
        {
            // Fewer than three parameters throws; commandInput_GotNewDataEvent catches this and
            // reports it in Results.
            if(sfCommand.Parameters.Count < 3) //minimum
            {
                throw new Exception(Resources.Error_SFCommand_Not_Enough_Paramaters);
            }
            // The current values are saved so that the command's overrides can be undone once the
            // worker has finished.
            string origin = this.settings.FilePath;
            string originCANChnr = this.settings.CANChannelNr;
            string originDeviceID = this.settings.DeviceID;
            string originUnityType = this.settings.UnitType;
            bool originJ2SC = this.settings.J2SC;
            bool originUAT = this.settings.UAT;
            bool originSetTempID0 = this.settings.SetTempID0;

            // Each present parameter must have the expected type; an optional one is checked only
            // when the count reaches its index.
            if (!(sfCommand.Parameters[0] is string) 
                || !(sfCommand.Parameters[1] is string)
                || !(sfCommand.Parameters[2] is string)  // these are mandatory
                || (sfCommand.Parameters.Count > 3 && !(sfCommand.Parameters[3] is UnitType))
                || (sfCommand.Parameters.Count > 4 && !(sfCommand.Parameters[4] is bool))
                || (sfCommand.Parameters.Count > 5 && !(sfCommand.Parameters[5] is bool)) // these are optional
                || (sfCommand.Parameters.Count > 6 && !(sfCommand.Parameters[6] is bool))
                || (sfCommand.Parameters.Count > 7 && !(sfCommand.Parameters[7] is string))) // these are optional
            {
                throw new Exception(Resources.Error_SFCommand_Wrong_Parameter);
            }
            this.settings.FilePath = (string)sfCommand.Parameters[0];
            this.settings.CANChannelNr = (string)sfCommand.Parameters[1];
            this.settings.DeviceID = (string)sfCommand.Parameters[2];
            if (sfCommand.Parameters.Count > 3)
            {
                // Settings hold the unit type as a string, so the enum is stored by name;
                // Unit.getUnitType turns it back later.
                this.settings.UnitType = ((UnitType)sfCommand.Parameters[3]).ToString();
            }
            if(sfCommand.Parameters.Count > 4)
            {
                this.settings.J2SC = (bool)sfCommand.Parameters[4];
            }
            if (sfCommand.Parameters.Count > 5)
            {
                this.settings.UAT = (bool)sfCommand.Parameters[5];
            }
            if (sfCommand.Parameters.Count > 6)
            {
                this.settings.SetTempID0 = (bool)sfCommand.Parameters[6];
            }
            // Without an eighth parameter the broadcast address is stored. It is non-empty, so
            // CreateUMRR12Executor takes it instead of asking for an address.
            UMRR12_FTP_IP = sfCommand.Parameters.Count > 7 ? sfCommand.Parameters[7].ToString() : IPAddress.Broadcast.ToString();
            this.settings.adjustSettingsinSF();
            // Reset before starting so that the outcome reported afterwards belongs to this run.
            this.result = false;
            this.downloadStarted = false;
            this.errorString = string.Empty;
            // StartDL returns false when the form refuses to start; the first loop is then skipped
            // and the second ends at once because the worker is not busy.
            bool started = this.StartDL();
            // Pumps the message loop until DoWork sets downloadStarted, so that IsBusy is checked
            // only after the worker has begun and UI-thread handlers can still run meanwhile.
            while(started && !this.downloadStarted)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(250);
            }
            // Blocks the command until the worker completes, still pumping messages so that
            // progress and completion handlers can run.
            while(this.backgroundWorker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(250);
            }
            // Restore the saved settings. UMRR12_FTP_IP is cleared so that a later dialog download
            // asks for an address again.
            this.settings.FilePath = origin;
            this.settings.CANChannelNr = originCANChnr;
            this.settings.DeviceID = originDeviceID;
            this.settings.UnitType = originUnityType;
            this.settings.J2SC = originJ2SC;
            this.settings.UAT = originUAT;
            this.settings.SetTempID0 = originSetTempID0;
            UMRR12_FTP_IP = string.Empty;
        }
        // Takes the first command parameter as a DownloadParameter; any other type becomes null
        // and so gives false.
        private bool setDownloadParameters(SFCommand sfCommand)
        {
            return this.setDownloadParameters(sfCommand.Parameters[0] as DownloadParameter);
        }
        // Stores non-null parameters in the settings and reports whether it did.
        private bool setDownloadParameters(DownloadParameter parameters)
        {
            if(parameters == null)
            {
                return false;
            }
            this.settings.DownloadParamters = parameters;
            return true;
        }
        // Returns a one-element list holding the current parameters; the command handler appends
        // it after the result flag and error text.
        private List<object> getDownloadParamters()
        {
            return new List<object>() { this.settings.DownloadParamters };
        }

        // Asks another module what the device reports, sending
        // CAN_DL_REQUEST_DL_PARAMETERS_COMMAND with unit type, device ID and channel, then looks
        // the answer up in settings.DeviceDownloadParameter. Results are read by position: 0
        // success flag, 1 device hex text, 2 CommunicationType, 3 UnitType, 4 optional proxy
        // UnitType. When the answer is incomplete, the unit type differs or no entry matches, it
        // logs a warning and returns null, and the worker then falls back to
        // settings.DownloadParamters.
        private DownloadParameter requestDownloadParamters()
        {
            SFCommand reqParameters = new SFCommand(SFCommandSwitch.CAN_DL_REQUEST_DL_PARAMETERS_COMMAND);
            reqParameters.Parameters.Add(this.settings.UnitType);
            reqParameters.Parameters.Add(this.settings.DeviceID);
            reqParameters.Parameters.Add(this.settings.CANChannelNr);
            // Default results read as failure when no handler fills them in.
            reqParameters.Results = new List<object>() { false, string.Empty };
            this.commandOutput.RaiseNewDataEvent(new DataEventArgs(reqParameters));
            bool success = false;
            string devHex = string.Empty;
            CommunicationType comType = CommunicationType.UNDEFINED;
            UnitType unitType = UnitType.Unknown;
            UnitType proxyUnitType = UnitType.Unknown;
            if (reqParameters.Results.Count >= 0 && reqParameters.Results[0] is bool)
            {
                success = (bool)reqParameters.Results[0];
            }
            if (reqParameters.Results.Count >= 1 && reqParameters.Results[1] is string)
            {
                devHex = (string)reqParameters.Results[1];
            }
            // Communication type and unit type are read only when at least four results are
            // present.
            if (reqParameters.Results.Count >= 4)
            {
                if (reqParameters.Results[2] is CommunicationType)
                {
                    comType = (CommunicationType)reqParameters.Results[2];
                }
                if (reqParameters.Results[3] is UnitType)
                {
                    unitType = (UnitType)reqParameters.Results[3];
                }
            }
            if (reqParameters.Results.Count >= 5 && reqParameters.Results[4] is UnitType)
            {
                proxyUnitType = (UnitType)reqParameters.Results[4];
            }
            // All three values must be known for a lookup; otherwise it falls through to the
            // could-not-get warning.
            if (success && comType != CommunicationType.UNDEFINED && unitType != UnitType.Unknown)
            {
                // A device whose unit type differs from the configured one gets its own warning,
                // and the dictionary is not consulted.
                if (Unit.getUnitType(this.settings.UnitType) != unitType)
                {
                    ErrorManager.Instance.HandleError(Resources.str_RequestParamters_TypeMismatch + Environment.NewLine + Resources.str_RequestParamters_UsingSettingsParameter, SwitchLevel.Warning);
                    return null;
                }
                // The lookup key is a (UnitType, DownloadPath) pair that
                // DownloadParameter.ToParameterTuple builds from the three reported values.
                Tuple<UnitType, DownloadPath> key = DownloadParameter.ToParameterTuple(unitType, comType, proxyUnitType);
                if(this.settings.DeviceDownloadParameter.ContainsKey(key))
                {
                    return this.settings.DeviceDownloadParameter[key];
                }
            }
            ErrorManager.Instance.HandleError(Resources.str_RequestParamters_ColudNotGetParamters + Environment.NewLine + Resources.str_RequestParamters_UsingSettingsParameter, SwitchLevel.Warning);
            return null;
        }


        #region Batch
        // Batch wiring: progress goes into the ProgressPercentage and ProgressString properties
        // instead of a form, and completion raises DownloadFinished.
        private void initBGW_Batch()
        {
            //initialise background worker
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(onProgressChanged_Batch);
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(onRunWorkerCompleted_Batch);
        }
        // Maps the outcome to a percentage: a false bool result, an error or a cancel gives -1,
        // anything else gives 100. For example, Result true with no error and no cancel gives 100.
        private void onRunWorkerCompleted_Batch(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any exception here, including one from a DownloadFinished subscriber, is swallowed.
            try
            {
                this.DownloadActive = false;
                this.ProgressPercentage = e.Result is bool && !(bool)e.Result || e.Error != null || e.Cancelled ? -1 : 100;
                this.DownloadFinished?.Invoke(sender, e);
            }
            catch 
            { }
        }
        // Negative percentages are ignored, so the last value stays. A non-null user state is cast
        // straight to string, so reporters must pass text.
        private void onProgressChanged_Batch(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= 0)
            {
                ProgressPercentage = e.ProgressPercentage;
            }
            if (e.UserState != null)
            {
                ProgressString = (string)e.UserState;
            }
        }
        #endregion
        #endregion
        #region old stuff
        // Dialog constructor: the base receives a new SMSDownloadForm as its window, and the form
        // is initialised with this module. CommandHelper is created before the worker is wired to
        // the dialog handlers.
        public View_RALBETODownload() : base(new SMSDownloadForm())
        {

            this.form = this.window as SMSDownloadForm;

            this.form.Init(this);

            this.CommandHelper = new CommandHelper(this);

            this.InitBGW_Dialog();
        }
        // Called on view updates; an update with no data only makes the form re-evaluate its
        // buttons, and exceptions go to ErrorManager.
        protected override void UpdateUI(object sender, DataEventArgs e)
        {
            if (!showAllowed)
                return;
            try
            {
                if (e.NewData == null)
                {
                    this.form.CheckButtons();
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex);
            }
        }
        #region All Downloads    
        // Same worker setup as the batch path, but progress and completion go to the form.
        private void InitBGW_Dialog()
        {
            //initialise background worker
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.OnProgressChanged_Dialog);
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnRunWorkerCompleted_Dialog);
        }

        // Stores the bool result and tells the form the download ended; any exception here, such
        // as from a non-bool result, is swallowed.
        private void OnRunWorkerCompleted_Dialog(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {                
                this.result = (bool)e.Result;
                this.form.onDownloadEnd();
            }
            catch
            { }        
        }
        private void OnProgressChanged_Dialog(object sender, ProgressChangedEventArgs e)
        {
            // Form.Invoke runs the form's handler on the thread that owns the form and waits until
            // it returns.
            this.form.Invoke(new Action(() => this.form.OnProgressChanged_Dialog(sender, e)));
        }

        // Builds the name-to-device map the form offers as download targets. It asks for the PPO
        // vectors (Results 0 success, 1 IList<IDevice>, 2 optional list of EthernetDownloadServer)
        // and filters the devices by the type of the file in settings.FilePath. With no readable
        // file the type is Unknown and every kind of entry is considered. Any exception returns
        // null instead of a partial map.
        internal Dictionary<string, DownloadDevice> getListOfDestinations()
        {
            try
            {
                SFCommand getPPOVectors = new SFCommand(SFCommandSwitch.CAN_GET_PPO_VECTOR);
                getPPOVectors.Results = new List<object>() { false, string.Empty };
                this.commandOutput.RaiseNewDataEvent(new DataEventArgs(getPPOVectors));

                // Silent parse: an empty path or a missing file gives null without an error
                // message.
                DownloadFile file = this.ParseFileSilent(this.settings.FilePath);
                DownloadDeviceType devTypTMIB = file == null ? DownloadDeviceType.Unknown : file.getDevType();

                // Names must be unique: Dictionary.Add throws on a repeated name, and the outer
                // catch then returns null.
                Dictionary<string, DownloadDevice> sendObjs = new Dictionary<string, DownloadDevice>();


                bool success = getPPOVectors.Results.Count > 0 && getPPOVectors.Results[0] is bool && (bool)getPPOVectors.Results[0];
                // The Ethernet server list is handed to checkSetServerAddress for DSP and TRUGRD
                // entries and supplies the GrDS camera entries; it is null when absent.
                List<EthernetDownloadServer> eds = success && getPPOVectors.Results.Count > 2 && getPPOVectors.Results[2] is List<EthernetDownloadServer> ? getPPOVectors.Results[2] as List<EthernetDownloadServer> : null;

                if (success && getPPOVectors.Results[1] is IList<IDevice> vectors)
                {
                    foreach (IDevice dev in vectors)
                    {
                        // For these four file types, a device whose ID is not valid for that type
                        // gets no entry at all.
                        if ((devTypTMIB == DownloadDeviceType.DSP || devTypTMIB == DownloadDeviceType.TMIB || devTypTMIB == DownloadDeviceType.Copro || devTypTMIB == DownloadDeviceType.TRUGRD) &&
                                !DownloadDeviceTypeHelper.IsValidDeviceID(devTypTMIB, dev.DeviceID))
                            continue;

                        // Address bit width is checked only when a file is known; without a file
                        // every device passes.
                        if (file == null || Unit.getUnit(dev.UnitType).supportsBitWidth((int)file.AddressBitWidth, dev.DeviceID))
                        {
                            // A TMIB sensor gets only a TMIB entry under its plain name when the
                            // file is TMIB or unknown, and continue skips the later checks. So
                            // with an unknown file type a TMIB sensor never gets a TRUGRD entry.
                            if ((devTypTMIB == DownloadDeviceType.TMIB || devTypTMIB == DownloadDeviceType.Unknown) && dev.isTMIBSensor)
                            {
                                DownloadDevice info = new DownloadDevice(dev, DownloadDeviceType.TMIB);
                                info.DeviceID = dev.DeviceID;
                                string name = String.Format("{0}", dev.Name);
                                sendObjs.Add(name, info);
                                continue;
                            }
                            // Devices with a non-negative ID get a DSP entry with a " DSP" suffix;
                            // checkSetServerAddress then receives the server list after the fixed
                            // default address is set.
                            if ((devTypTMIB == DownloadDeviceType.DSP || devTypTMIB == DownloadDeviceType.Unknown) && 0 <= dev.DeviceID)
                            {
                                DownloadDevice info = new DownloadDevice(dev, DownloadDeviceType.DSP);
                                info.DeviceID = dev.DeviceID;
                                info.serverAddress = new NetworkAddress("192.168.11.11");
                                info.checkSetServerAddress(eds);
                                string name = String.Format("{0} DSP", dev.Name);
                                sendObjs.Add(name, info);
                            }
                            // TRUGRD entries are marked as Ethernet on bus 555, the bus value
                            // CreateUMRR12Executor and CreateCOMHubExecutor branch on; they use
                            // the plain device name.
                            if ((devTypTMIB == DownloadDeviceType.TRUGRD || devTypTMIB == DownloadDeviceType.Unknown) &&
                                0 <= dev.DeviceID && dev.isTMIBSensor)
                            {
                                DownloadDevice info = new DownloadDevice(dev, DownloadDeviceType.TRUGRD);
                                info.DeviceID = dev.DeviceID;
                                info.CommunicationType = CommunicationType.ETHERNET;
                                info.serverAddress = new NetworkAddress("192.168.11.100");
                                info.checkSetServerAddress(eds);
                                info.BusNr = 555;
                                string name = String.Format("{0}", dev.Name);
                                sendObjs.Add(name, info);

                            }
                            // Co-processor entries take the CoProcessorID, which must be positive,
                            // as their device ID.
                            if ((devTypTMIB == DownloadDeviceType.Copro || devTypTMIB == DownloadDeviceType.Unknown) && dev.IsCoProcessorPossible && 0 < dev.CoProcessorID)
                            {
                                DownloadDevice info = new DownloadDevice(dev, DownloadDeviceType.Copro);
                                info.DeviceID = dev.CoProcessorID;
                                string name = String.Format("{0} Copro", dev.Name);
                                sendObjs.Add(name, info);
                            }
                        }
                    }
                    // Camera entries come only from the server list, and only when the file type
                    // is unknown or GrDS.
                    if (devTypTMIB == DownloadDeviceType.Unknown || devTypTMIB == DownloadDeviceType.GrDS)
                    {
                        if (eds != null) 
                        { 
                            foreach (EthernetDownloadServer eds_ in eds)
                            {
                                if (eds_.Type == DownloadDeviceType.GrDS)
                                {
                                    DownloadDevice info = new DownloadDevice(eds_);
                                    string name = String.Format("{0} Cam", eds_.Name);
                                    sendObjs.Add(name, info);
                                }
                            }
                        }
                    }
                }
                return sendObjs;
            }
            catch { }
            return null;
        }
        // Asks whether loom profiles exist and starts only on a true answer, or when no handler
        // answered and Results is empty; a false or non-bool first result stops here.
        internal void CheckAndStartDL()
        {
            SFCommand hasLoom = new SFCommand(SFCommandSwitch.CAN_DL_HAS_LOOMPROFILES_COMMAND);
            this.commandOutput.RaiseNewDataEvent(new DataEventArgs(hasLoom));
            if (hasLoom.Results.Count == 0 || hasLoom.Results[0] is bool && (bool)hasLoom.Results[0])
            {
                this.StartDL();
            }
        }
        // Cancels the executor first, then flags the worker; DoWork reacts to CancellationPending
        // at its checkpoint and in its finally block. Returns true whether or not anything was
        // running.
        internal bool CancelDL()
        {
            this.Executor?.Cancel();
            if (this.backgroundWorker.IsBusy)
                this.backgroundWorker.CancelAsync();
            return true;
        }
        #endregion
        // Parsed download file; DoWork assigns it only outside batch mode, so in batch mode it
        // keeps whatever value was assigned before the run.
        internal DownloadFile File { get; set; }
        // Executor of the current run; InitDownloadExecutor creates it and DeInitDownloadExecutor
        // disposes and clears it at the end of the worker.
        internal IDownloadExecutor Executor { get; set; }

        // Returns null when CommanderUtil.EnsureHWManager reports failure; the ref argument lets
        // it fill the cached field.
        internal SMSDeviceManager HWManager
        {
            get
            {
                if (!CommanderUtil.EnsureHWManager(this.commandOutput, ref this.hwManager))
                    return null;

                return this.hwManager;
            }
        }

        internal void ResetDevices()
        {
            this.HWManager?.ResetDeviceData();
        }

        // Without an explicit list, the keys of the DSP destinations in the form are used.
        internal ICollection<int> EnsureHWProxies(ICollection<int> forDevices = null)
        {
            return this.HWManager?.EnsureHWData(this.GetListOfDevices(forDevices), this);
        }

        // This and the next two lookups return null when no hardware manager is available.
        internal DeviceProxy GetValidDeviceProxy(int key)
        {
            return this.HWManager?.GetValidDeviceData(this, key) ?? null;
        }

        internal DeviceProxy GetDeviceProxy(int key)
        {
            return this.HWManager?.GetDeviceData(this, key) ?? null;
        }

        internal DeviceProxy GetDeviceProxyThreadSafe(int key)
        {
            return this.HWManager?.GetDeviceDataThreadSafe(this, key) ?? null;
        }

        // One SW info request used by VerifyDownload to refresh the fields named by
        // CheckFieldsSWInfo.
        private static ICollection<RequestTemplate> VerifyTemplates = new List<RequestTemplate>()
        {
            new RequestTemplate(InterpretationTypes.StatusSWInfo, CheckFieldsSWInfo, (InterfaceID)0, StatusBatchHelper.SendBackEverything)
        };
        // Assigning anything other than SMSDownloadSettings stores null; the form, when there is
        // one, gets the same reference.
        public override object Settings
        {
            get { return this.settings; }
            set 
            {
                this.settings = value as SMSDownloadSettings;
                if (this.form != null)
                {
                    this.form.Settings = this.settings;
                }
            }
        }

        #region IDeviceFoster

        // Fills a proxy for the hardware manager. States of 30 and above are returned unchanged.
        // Below 10 the proxy is defined: keys of 48 and above first as TMIB, and if the state is
        // still below 10 the sensor path runs. For example, key 50 in a low state runs DefineTMIB;
        // if no TMIB destination matches it returns null, the state stays low and DefineSensor
        // runs. A null from SetUserIfcStatus makes the result null; otherwise the setter's proxy
        // is marked Initialized.
        public DeviceProxy Prepare(DeviceProxySetter setter)
        {
            if (30 <= (int)setter.State(this))
                return setter.Proxy;

            DeviceProxy result = setter.Proxy;

            bool tmibSensor = 48 <= setter.Key;
            if (10 > (int)setter.State(this))
            {
                result = tmibSensor ? this.DefineTMIB(setter) : this.DefineSensor(setter);
                result?.Set(this, DeviceProxy.Status.Defined);
            }

            if (10 > (int)setter.State(this))
            {
                result = this.DefineSensor(setter);
                result?.Set(this, DeviceProxy.Status.Defined);
            }

            result = DeviceProxy.SetUserIfcStatus(result, this);
            if (result != null)
            {
                result = setter.Proxy;
            }

            result?.Set(this, DeviceProxy.Status.Initialized);

            return result;
        }

        // Any state below 50 is raised to Initialized; the proxy is returned in every case.
        public DeviceProxy Replanish(DeviceProxySetter setter)
        {
            if (50 > (int)setter.State(this))
            {
                setter.Set(this, DeviceProxy.Status.Initialized);
            }
            return setter.Proxy;
        }

        // The device list is returned unchanged, copied into a new list.
        public ICollection<int> AdjustDeviceList(IEnumerable<int> devices)
        {
            return devices.ToList();
        }

        // Marks every non-null proxy Initialized and returns only the keys whose proxy is
        // non-null.
        public ICollection<int> UpdateHWData(Dictionary<int, DeviceProxy> proxies)
        {
            foreach (int key in proxies.Keys)
            {
                proxies[key]?.Set(this, DeviceProxy.Status.Initialized);
            }
            return proxies.Keys.Where(key => proxies[key] != null).ToArray();
        }

        #region Sensor Handling

        // Maps the reference interpretation type to the status class to request, SW info or
        // bootloader status; any other type gives null.
        public System.Type GetRequestData(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit)
        {
            switch (type.refInterpretationType())
            {
                case InterpretationTypes.StatusSWInfo:
                    return typeof(SoftwareInfo);
                case InterpretationTypes.StatusBootLoader:
                    return typeof(BootloaderStatus);
            }
            return null;
        }


        // An explicit list wins; otherwise the form's destinations are read directly and only DSP
        // entries are kept.
        internal ICollection<int> GetListOfDevices(ICollection<int> forDevices = null)
        {
            if (forDevices != null)
                return forDevices;

            var devices = new List<int>();
            foreach(object obj in this.form.getDestinationObjects())
            {
                if (!(obj is KeyValuePair<string, DownloadDevice> info) || info.Value?.DownloadType != DownloadDeviceType.DSP)
                    continue;
                devices.Add(info.Value.Key);
            }
            return devices;
        }

        // A key is active when a DSP destination in the form has it, or when CommandHelper knows a
        // virtual device for it.
        private bool IsActiveDevice(int key)
        {
            foreach (object obj in this.form.getDestinationObjects())
            {
                if (!(obj is KeyValuePair<string, DownloadDevice> info) || info.Value?.DownloadType != DownloadDeviceType.DSP)
                    continue;
                if (key == info.Value.Key)
                {
                    return true;
                }
            }

            if (CommandHelper.GetVirtualDevice(key) != null)
            {
                return true;
            }

            return false;
        }

        // Finds the DSP destination with the setter's key and falls back to a virtual device from
        // CommandHelper. Only when a DSP destination was found is a Copro destination with the
        // same key looked for, and its device ID becomes the co-processor ID; otherwise the ID
        // stays -1. Finally the bus is registered with InterfaceCommander for the protocol of the
        // communication type.
        private DeviceProxy DefineSensor(DeviceProxySetter setter)
        {
            DownloadDevice download = null;
            // Copied into a list because the destinations may be walked twice.
            List<object> destinations = this.form.getDestinationObjects().Cast<object>().ToList();
            foreach(object obj in destinations)
            {
                if(obj is KeyValuePair<string, DownloadDevice> info)
                {
                    DownloadDevice dev = info.Value;
                    if(dev?.DownloadType == DownloadDeviceType.DSP
                        && setter.Key == dev.Key)
                    {
                        download = dev;
                        break;
                    }
                }
            }

            int coProcessorID = -1;

            if (download == null)
            {
                download = this.getDownloadDevice(setter.Key);
            }
            else
            {
                foreach (object obj in destinations)
                {
                    if (obj is KeyValuePair<string, DownloadDevice> info)
                    {
                        DownloadDevice dev = info.Value;
                        if (dev?.DownloadType == DownloadDeviceType.Copro
                            && setter.Key == dev.Key)
                        {
                            coProcessorID = dev.DeviceID;
                            break;
                        }
                    }
                }
            }
            
            // No destination and no virtual device: the proxy is left undefined and Prepare sees
            // null.
            if (download == null)
                return null;

            this.setProxy(setter, download);

            setter.isTMIBSensor = false;
            setter.CoProcessorID = coProcessorID;

            // Ethernet buses are registered for the CAN protocol, all others for RALBETO.
            switch (setter.CommunicationType)
            {
                case CommunicationType.ETHERNET:
                case CommunicationType.UEthernet:
                    InterfaceCommander.Instance.RegisterDevice(setter.BusNr, ApplicationProtocolType.CAN);
                    break;
                case CommunicationType.USB:
                case CommunicationType.RS485:
                default:
                    InterfaceCommander.Instance.RegisterDevice(setter.BusNr, ApplicationProtocolType.SMS_CANv2);
                    break;
            }
            return setter.Proxy;
        }

        // Only form destinations typed TMIB with a matching key qualify. There is no
        // virtual-device fallback, so a miss returns null and Prepare then tries DefineSensor.
        private DeviceProxy DefineTMIB(DeviceProxySetter setter)
        {
            DownloadDevice download = null;
            foreach (object obj in this.form.getDestinationObjects())
            {
                if (obj is KeyValuePair<string, DownloadDevice> info)
                {
                    DownloadDevice dev = info.Value;
                    if (dev?.DownloadType == DownloadDeviceType.TMIB
                        && setter.Key == dev.Key)
                    {
                        download = dev;
                        break;
                    }
                }
            }

            if (download == null)
                return null;

            this.setProxy(setter, download);
            setter.isTMIBSensor = true;
            return setter.Proxy;
        }

        // Wraps a virtual device as Copro when its ID is a valid co-processor ID, otherwise as
        // DSP; returns null when CommandHelper knows no such key.
        private DownloadDevice getDownloadDevice(int key)
        {
            DeviceHWInfo virtualDev = CommandHelper.GetVirtualDevice(key);
            if (virtualDev == null)
                return null;
            return new DownloadDevice(virtualDev, DownloadDeviceTypeHelper.IsValidCoproDeviceID(virtualDev.DeviceID) ? DownloadDeviceType.Copro : DownloadDeviceType.DSP);
        }

        // Copies identity and link data from the destination; co-processor capability comes from
        // the unit type, not from the destination.
        private void setProxy(DeviceProxySetter setter, DownloadDevice device)
        {
            setter.UnitType = device.UnitType;
            setter.DeviceID = device.DeviceID;
            setter.BusNr = device.BusNr;
            setter.Name = device.Name;
            setter.IsCoProcessorPossible = Unit.HasCoProcessor(device.UnitType);
            setter.CommunicationType = device.CommunicationType;
        }

        #endregion

        #endregion

        #region Command Input

        // Adds a device described by eight parameters: key, bus, co-processor ID, communication
        // type and device ID as ints, the co-processor flag, the name, and the unit type as an
        // int. The key is initialised in the hardware manager, its proxy is filled from the
        // parameters and marked Created, then Prepare runs and the bus is registered. Wrong counts
        // or types throw; failures after validation return false.
        private bool addDeviceToSMSDeviceManager(SFCommand sfCommand)
        {
            if (sfCommand.Parameters.Count < 8)
            {
                throw new Exception(Resources.Error_SFCommand_Not_Enough_Paramaters);
            }
            if (!(sfCommand.Parameters[0] is int) || !(sfCommand.Parameters[1] is int)
                || !(sfCommand.Parameters[2] is int) || !(sfCommand.Parameters[3] is int)
                || !(sfCommand.Parameters[4] is int) || !(sfCommand.Parameters[5] is bool)
                || !(sfCommand.Parameters[6] is string) || !(sfCommand.Parameters[7] is int))
            {
                throw new Exception(Resources.Error_SFCommand_Wrong_Parameter);
            }
            try
            {
                ICollection<int> devices = new List<int>();
                int key = (int)sfCommand.Parameters[0];
                devices.Add(key);
                
                this.HWManager.EnsureInitializedDevices(devices, this);

                // The setter wraps the proxy the hardware manager now holds for the key, so the
                // values below go into that proxy.
                DeviceProxySetter setter = new DeviceProxySetter(this.HWManager.GetDeviceData(this, key));
                setter.BusNr = (int)sfCommand.Parameters[1];
                setter.CoProcessorID = (int)sfCommand.Parameters[2];
                setter.CommunicationType = (CommunicationType)sfCommand.Parameters[3];
                setter.DeviceID = (int)sfCommand.Parameters[4];
                setter.IsCoProcessorPossible = (bool)sfCommand.Parameters[5];
                setter.Name = (string)sfCommand.Parameters[6];
                setter.UnitType = (UnitType)sfCommand.Parameters[7];
                setter.Set(this, DeviceProxy.Status.Created);

                // Prepare then applies its state thresholds to the proxy just marked Created.
                this.Prepare(setter);
                // Unlike DefineSensor, this registers the bus for the CAN protocol whatever the
                // communication type.
                InterfaceCommander.Instance.RegisterDevice(setter.BusNr, ApplicationProtocolType.CAN);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Handles the four commands this module owns and rewrites Results as the result flag, the
        // error text, then any extra values. Any other command goes to the active executor, and
        // its Results are not touched here. An exception becomes a false flag with its message
        // after the error prefix.
        private void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.NewData == null || !(e.NewData is SFCommand))
                return;
            var sfCommand = e.NewData as SFCommand;
            if (sfCommand == null)
                return;
            // Extra values appended after the flag and error text; only the get-parameters command
            // fills it.
            var result_bla = new List<object>();
            try
            {
                switch (sfCommand.Command)
                {
                    case SFCommandSwitch.CAN_DOWNLOAD_COMMAND:
                        // Returns only after the worker has finished, and the worker leaves result
                        // and errorString set for the Results written below.
                        this.DoDownloadCommand(sfCommand);
                        break;
                    case SFCommandSwitch.CAN_DL_GET_DL_PARAMETERS_COMMAND:
                        result_bla = this.getDownloadParamters();
                        this.result = result_bla.Count > 0;
                        this.errorString = this.result ? string.Empty : Resources.DLError + " Could not get DownloadParamter";
                        break;
                    case SFCommandSwitch.CAN_DL_SET_DL_PARAMETERS_COMMAND:
                        this.result = this.setDownloadParameters(sfCommand);
                        this.errorString = this.result ? string.Empty : Resources.DLError + " Could not set DownloadParamter";
                        break;
                    case SFCommandSwitch.CAN_ADD_DEVICE_TO_SMSDEVICEMANAGER:
                        this.result = this.addDeviceToSMSDeviceManager(sfCommand);
                        this.errorString = this.result ? string.Empty : Resources.DLError + " Could not add device";
                        break;
                    default:
                        // The return skips the Results rewrite at the end.
                        this.Executor?.ReceiveSFCommand(sfCommand);
                        return;
                }
            }
            catch (Exception ex)
            {
                this.result = false;
                this.errorString = Resources.DLError + ex.Message;
            }
            sfCommand.Results.Clear();
            sfCommand.Results.Add(this.result);
            sfCommand.Results.Add(this.errorString);
            sfCommand.Results.AddRange(result_bla);
        }

        // Broadcasts the final outcome as a CAN_DL_INFORM_ABOUT_RESULT command from the worker's
        // finally block.
        private void NotifyEndOfDownload (bool result)
        {
            SFCommand endResult = new SFCommand(SFCommandSwitch.CAN_DL_INFORM_ABOUT_RESULT);
            endResult.Parameters.Add(result);
            this.commandOutput.RaiseNewDataEvent(new DataEventArgs(endResult));
        }

        #endregion

        #region CAN Input and Output

        // Every item goes to the executor first; the view is updated per item only when the update
        // trigger is not the timer.
        private void canDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            this.Executor?.ReceiveCANData(e.NewData as SFDataItem);
            if (((IOModuleSettings)this.settings).DataProcessingTrigger == UpdateViewBy.UpdateTimer)
            {
                return;
            }
            base.UpdateView(this, e);
        }
        #endregion


        // Starts monitoring if it is off, then starts the worker unless the form's onStartDL
        // refuses. Without a form the download always starts.
        internal bool StartDL()
        {
            if (Controller.Instance.Monitoring == false)
            {
                Controller.Instance.StartMonitoring(true);
            }

            if (this.form?.onStartDL() ?? true)
            {
                HelperMethods.Instance.CheckForInvokationAndRunBGW(this.backgroundWorker);
                return true;
            }
            return false;
        }

        /// <summary>
        /// background worker for the download task itself
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Local error collector, separate from the errorString field; the finally block copies
            // it into the field.
            var errorString = new StringBuilder();
            bool enableSensorReset = false;
            // Modules implementing IHWRS485 are collected first, for the baud-rate switch and the
            // port resets around the transfer.
            var sensorResetModules = new List<SmartFrameModule>();

            foreach (var module in ModuleManager.Instance.Modules)
            {
                if (module is IHWRS485)
                {
                    sensorResetModules.Add(module);
                }
            }
            try
            {
                #region Initialisation
                int bus = 0;
                int dlNr = -1;
                // The result starts false, so every early return reports failure; only the end of
                // the transfer sets it true.
                e.Result = false;

                // Aligns this module's resource culture with the application's before message
                // texts are built.
                Resources.Culture = App.Properties.Resources.Culture;

                // Releases the first wait loop in DoDownloadCommand.
                downloadStarted = true;
                this.errorString = String.Empty;
                this.form?.onDownloadStart();

                DownloadParameter downloadParameter = null;
                // When allowed, the device's own parameters are requested; a null answer falls
                // back to the configured parameters, which may be null too.
                if (this.settings.IsParameterRequestAllowed)
                {
                    downloadParameter = this.requestDownloadParamters();
                }
                if (downloadParameter == null)
                {
                    downloadParameter = this.settings.DownloadParamters;
                }
                // J2SC selects hardware channel 0, otherwise 1. CheckCAN may overwrite it, and
                // InitDownloadExecutor passes it on as CanIsHWSecBumper.
                int coHwChannel = this.settings.J2SC ? 0 : 1;
                #endregion


                #region CAN Bus Number Check
                Stopwatch watch = Stopwatch.StartNew();
                // Skipped in batch mode, which leaves bus at 0 and coHwChannel as set above.
                if (!usedInBatch)
                {
                    // Timeout in seconds from the download parameters, or else from settings,
                    // turned into milliseconds; for example 5 gives 5000 ms of retries.
                    long availabilityTimeOutValue = (downloadParameter != null ? downloadParameter.CanChannelAvailableTimeOut : this.settings.CanChannelAvailableTimeOut) * 1000;
                    bool canAvailable = false;
                    while (watch.ElapsedMilliseconds < availabilityTimeOutValue)
                    {
                        try
                        {
                            // CheckCAN reports whether the channel is available and fills in its
                            // bus number and hardware channel.
                            canAvailable = ModuleManager.Instance.HWMonitor.CheckCAN(this.settings.CANChannelNr, ref bus, ref coHwChannel);
                            //check for duplicate active bus numbers
                            if (ModuleManager.Instance.HWMonitor.getDuplicateActiveCANBusNumbers().Contains((uint)bus))
                            {
                                // A bus number that is active twice aborts at once, without
                                // waiting for the timeout.
                                errorString.AppendLine(Resources.str_ErrorDuplicateCANBusNrs);
                                ErrorManager.Instance.HandleError(errorString.ToString(), SwitchLevel.Error);
                                e.Result = false;
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are retried until the timeout has passed; then the last
                            // one is thrown on to the outer handlers.
                            if (watch.ElapsedMilliseconds >= availabilityTimeOutValue)
                            {
                                e.Result = false;
                                throw ex;
                            }
                        }
                        if (canAvailable)
                        {
                            break;
                        }
                    }
                    // Timed out without availability; the message names the last bus value seen.
                    if (!canAvailable)
                    {
                        errorString.AppendLine(String.Format(Resources.DLError_ChannelNotAvailable, bus));
                        e.Result = false;
                        return;
                    }
                }

                #endregion

                #region Parsing of File
                this.settings.adjustSettingsinSF();
                // Progress values are percentages: 1 while reading the file, 5 when switching to
                // download mode, and 0 with failure texts.
                this.backgroundWorker.ReportProgress(1, Resources.DLStatus_ReadingFile);
                if (!usedInBatch)
                {
                    // ParseFile reports its own error through ErrorManager and returns null on any
                    // failure.
                    File = this.ParseFile();
                    if (File == null)
                    {
                        errorString.AppendLine(Resources.DLStatus_ParsingFileFailed);
                        this.backgroundWorker.ReportProgress(0, errorString.ToString());
                        e.Result = false;
                        return;
                    }
                }
                // First cancellation checkpoint, taken before the executor for this run is
                // created.
                if (this.backgroundWorker.CancellationPending)
                {
                    this.Executor.Cancel();
                    e.Result = false;
                    return;
                }
                try
                {
                    // Builds and configures the executor for the bus and unit type; a
                    // CancelException means an address or path prompt was dismissed.
                    this.InitDownloadExecutor(bus, coHwChannel, dlNr, downloadParameter);
                }
                catch (CancelException)
                {
                    // Flags cancellation and returns; the finally block then sees
                    // CancellationPending, logs the cancel and forces the result to false.
                    this.backgroundWorker.CancelAsync();
                    Thread.Yield();
                    return;
                }
                if (!usedInBatch)
                {
                    // Without a device, the dummy destination's key is used as the name in the
                    // log.
                    string name = this.Executor.Device?.Name ?? DownloadDevice.DummyDownloadDestination.Key;
                    // TRUGRD stream downloads log FTP as the channel and skip the parameter dump.
                    if(!(this.Executor is SmartFrame.Modules.View.SMSDownload.DownloadExecutor.TRUGRDStreamExecutor))
                    {                       
                        LogFileManager.Instance.WriteToLogFile(String.Format(Resources.LogStartDownload, this.settings.FilePath, this.settings.CANChannelNr, name), SwitchLevel.Info);
                        LogFileManager.Instance.WriteToLogFile(downloadParameter.ToStringComplette(), SwitchLevel.Info);
                    }
                    else
                    {
                        LogFileManager.Instance.WriteToLogFile(String.Format(Resources.LogStartDownload, this.settings.FilePath, "FTP", name), SwitchLevel.Info);
                    }
                }
                #endregion
                
                #region DownloadFunction

                // PrepareDownload, Download and FinishDownload run in this order; a false from any
                // of them ends the run as failed.
                this.backgroundWorker.ReportProgress(5, Resources.DLStatus_SetToDLMode);
                if (!this.Executor.PrepareDownload(File))
                {
                    errorString.AppendLine(Resources.DLStatus_DLFailed);
                    e.Result = false;
                    return;
                }
                this.dataInput.ClearBuffer();


                #region check if RS485 should be switched to baudrate 921600
                // The baud-rate handling below needs a valid proxy for the target and an
                // SMSDownloadExecutor; otherwise the transfer starts directly.
                DeviceProxy devProxy = this.GetValidDeviceProxy(this.Executor.Device.Key);
                if (devProxy != null && this.Executor is SMSDownloadExecutor)
                {
                    try
                    {
                        IDeviceSWInfo swinfo = null;
                        devProxy.GetInterface(out swinfo);
                        // Requires all of: acceleration enabled, a unit of the Unix family, an
                        // RS485 link, and device software of at least 700 as returned by
                        // VersionUtil.VersionMM. Then the sensor and each RS485 module switch to
                        // 921600 baud, with a 2.5 s pause after each module.
                        if (((SMSDownloadExecutor)this.Executor).AccelerateBaudate &&
                            Unit.IsFamilyUnix(Executor.DeviceType) && this.Executor.Device.CommunicationType == CommunicationType.RS485 &&
                            VersionUtil.IsVersion(VersionUtil.VersionMM(swinfo), 700, int.MaxValue))
                        {
                            ((SMSDownloadExecutor)this.Executor).SetRS485BaudRate(921600);
                            foreach (SmartFrameModule module in sensorResetModules)
                            {
                                ((IHWRS485)module).PrepareForDownload(this.Executor.Bus, 921600);
                                // Records that ports were switched, so they are reset after the
                                // transfer or after a failure.
                                enableSensorReset = true;
                                Thread.Sleep(2500);
                            }
                        }

                        // When HWMonitor's converter check for this bus is true, units other than
                        // the two uRADAR long-range types need a confirmation; an answer of 1
                        // returns with the result still false.
                        if (ModuleManager.Instance.HWMonitor.CheckIfCANIsConnectedViaMoxa(this.Executor.Bus))
                        {
                            if(Executor.Device.UnitType != UnitType.uRADAR_LR && Executor.Device.UnitType != UnitType.uRADAR_LRR)
                            {
                                if(MessageBox.Show(Resources.info_SwitchMOXABaudRate + "\n\n" + Resources.info_SwitchBaudrateInWizard + "\n\n" + Resources.info_SwitchMOXABaudRateNotice + "\n\n" + Resources.info_SwitchMOXABaudRateQuestion,
                                Resources.info_SwitchMOXABaudRateCaption, new List<string>() { Resources.btnLabel_NO, Resources.btnLabel_YES }, System.Windows.MessageBoxImage.Warning) == 1)
                                    return;
                            }
                        }
                        else if (this.Executor.Device.CommunicationType == CommunicationType.RS485 && !Unit.IsFamilyUnix(Executor.DeviceType))
                        {
                            // For RS485 on a non-Unix unit, the last module that reports a rate
                            // other than -1 sets rs485Baudrate. Above 115200 the download is
                            // refused with a warning dialog.
                            int rs485Baudrate = -1;
                            foreach (SmartFrameModule module in sensorResetModules)
                            {
                                int tmpBaudrate = ((IHWRS485)module).GetRS485BaudrateFromBus(Executor.Bus);
                                if (-1 != tmpBaudrate)
                                {
                                    rs485Baudrate = tmpBaudrate;
                                }
                            }
                            if (rs485Baudrate > 115200)
                            {
                                MessageBox.Show(Resources.wrn_SwitchBaudrateInWizard + Resources.info_SwitchBaudrateInWizard, Resources.DLStatus_DLCancelled, MessageBoxImage.Warning);
                                errorString.AppendLine(Resources.wrn_SwitchBaudrateInWizard);
                                e.Result = false;
                                return;
                            }
                        }

                    }
                    catch
                    {
                        // Any failure in this block only warns, and the transfer still goes ahead.
                        ErrorManager.Warning(Resources.wrn_SwitchingRS485Failed);
                    }
                }
                #endregion

                if (!this.Executor.Download(File))
                {
                    errorString.AppendLine(Resources.DLStatus_DLFailed);
                    e.Result = false;
                    return;
                }

                // After a successful transfer the switched ports are reset one by one and the flag
                // is cleared, so the finally block does not reset them again.
                if (this.Executor.Device.CommunicationType == CommunicationType.RS485)
                {
                    if (enableSensorReset)
                    {
                        foreach (SmartFrameModule module in sensorResetModules)
                        {
                            ((IHWRS485)module).ResetPortAfterDownload(this.Executor.Bus);
                            Thread.Sleep(2500);
                            enableSensorReset = false;
                        }
                    }
                }

                if (!this.Executor.FinishDownload(File))
                {
                    errorString.AppendLine(Resources.DLStatus_DLFailed);
                    e.Result = false;
                    return;
                }
                // Reached only when all three executor steps succeeded.
                e.Result = true;
                #endregion
                return;            
            }
            catch (DownloadException ex)
            {
                // Download errors are reported at warning level, progress shows the failure, and
                // the executor is cancelled.
                errorString.AppendLine(ex.Message);
                ErrorManager.Error(errorString.ToString().TrimEnd(), SwitchLevel.Warning);
                this.backgroundWorker.ReportProgress(0, Resources.DLStatus_DLFailed);
                this.Executor?.Cancel();
                e.Result = false;
            }
            catch (Exception ex)
            {
                // Other exceptions are reported as warnings in batch mode and as errors otherwise.
                errorString.AppendLine(ex.Message);
                ErrorManager.Instance.HandleException(ex, usedInBatch ? SwitchLevel.Warning : SwitchLevel.Error, false);
                this.backgroundWorker.ReportProgress(0, Resources.DLStatus_DLFailed);
                this.Executor?.Cancel();
                e.Result = false;
            }
            finally
            {
                try
                {
                    // The wait cursor is shown during cleanup; the inner finally clears it even if
                    // cleanup throws.
                    System.Windows.Forms.Application.UseWaitCursor = true;
                    // Device data is reset after each run except TRUGRD stream downloads.
                    if (!(this.Executor is TRUGRDStreamExecutor))
                    {
                        this.ResetDevices();
                    }
                    // A pending cancel joins the collected errors into one log line ending with
                    // the cancelled text, and overrides a successful result.
                    if (this.backgroundWorker.CancellationPending)
                    {
                        errorString.Replace(Environment.NewLine, " - ");
                        errorString.Append(Resources.DLStatus_DLCancelled);
                        LogFileManager.Instance.WriteToLogFile(errorString.ToString().TrimEnd(), SwitchLevel.Info);
                        e.Result = false;
                    }
                    // If the ports were switched and the run failed, the sensor is forced to
                    // reset.
                    if (!(bool)e.Result && enableSensorReset && this.Executor is SMSDownloadExecutor)
                    {
                        this.backgroundWorker.ReportProgress(0, Resources.wrn_WaitForSensorReset);
                        ((SMSDownloadExecutor)this.Executor).ForceSensorReset();
                    }

                    // For RS485 links, ports still marked as switched are reset, and every RS485
                    // module's thread is ended, whether the download succeeded or not.
                    if(this.Executor != null && this.Executor.Device.CommunicationType == CommunicationType.RS485)
                    {
                        if (enableSensorReset)
                        {
                            foreach (SmartFrameModule module in sensorResetModules)
                            {
                                ((IHWRS485)module).ResetPortAfterDownload(this.Executor.Bus);
                                Thread.Sleep(2500);
                            }
                        }
                        foreach (SmartFrameModule module in sensorResetModules)
                        {
                            if (module is IHWRS485)
                            {
                                ((IHWRS485)module).EndRS485Thread();
                            }
                        }
                    }

                    // The field keeps the final error text for the Results of the download
                    // command.
                    this.errorString = errorString.ToString().TrimEnd();
                    // Unsubscribes and disposes the executor, so Executor is null once the worker
                    // ends.
                    this.DeInitDownloadExecutor();
                    this.dataInput.MaxBufferSize = 0;
                }
                finally
                {
                    System.Windows.Forms.Application.UseWaitCursor = false;
                }

                // On failure the error text is pushed as progress for the form or the batch
                // properties, and the outcome is then broadcast on commandOutput.
                this.result = (bool)e.Result;
                if (!this.result)
                {
                    this.backgroundWorker.ReportProgress(0, this.errorString);
                }
                this.NotifyEndOfDownload(this.result);
            }
        }

        // An empty path or a missing file is turned into an exception so that every failure takes
        // one path: the message is stored in errorString, reported through ErrorManager, and null
        // is returned.
        internal DownloadFile ParseFile()
        {
            try
            {
                if (settings.FilePath.Length == 0)
                    throw new Exception(Resources.DLError_PathEmpty);
                
                if (new FileInfo(this.settings.FilePath).Exists == false)
                    throw new Exception(Resources.DLError_FileNotExistent + this.settings.FilePath);
                
                return DownloadFile.Create(this.settings.FilePath);
            }
            catch (Exception ex)
            { 
                this.errorString = Resources.DLError + Resources.DL_ParseFile + ex.Message; 
                ErrorManager.Instance.HandleError(this.errorString, SwitchLevel.Error);
            }
            return null;
        }

        // Used for the destination list: an empty path or a missing file gives null without any
        // report, while exceptions from DownloadFile.Create still reach the caller.
        internal DownloadFile ParseFileSilent(string filePath)
        {
            if (filePath.Length > 0 && new FileInfo(filePath).Exists)
            {
                return DownloadFile.Create(filePath);
            }
            return null;
        }

        // Replaces any previous executor, configures the new one from settings and the values
        // found by the worker, and subscribes to its CAN data, command and progress events, which
        // DeInitDownloadExecutor removes again. The device is the form's current selection, or
        // null without a form.
        private void InitDownloadExecutor(int bus, int canIsHWSecBumper, int dlNr, DownloadParameter downloadParameter)
        {
            this.DeInitDownloadExecutor();

            this.Executor = this.CreateExecutor(bus);
            this.Executor.Init(settings);
            this.Executor.DeviceID = ParseUtil.getNo(settings.DeviceID);
            this.Executor.Bus = bus;
            this.Executor.DownloadParametersToUse = downloadParameter;
            this.Executor.DeviceType = Unit.getUnitType(this.settings.UnitType);
            this.Executor.DownloadNr = dlNr;
            this.Executor.Device = this.form?.getSelectedDevice();
            // UAT is used when hardware channel 0 is in use and UAT is enabled, or whenever the
            // unit is in the UMRR_RR family. For example, J2SC false gives channel 1 unless
            // CheckCAN changed it, so UAT then depends only on the family.
            if (this.Executor is SMSDownloadExecutor ralbetoExecutor)
            {
                ralbetoExecutor.CanIsHWSecBumper = canIsHWSecBumper;
                ralbetoExecutor.UseUAT = (canIsHWSecBumper == 0 && this.settings.UAT) || Unit.IsFamilyUMRR_RR(Unit.getUnitType(this.settings.UnitType));
            }
            this.Executor.NewCanData += new EventHandler<SFDataItem>(this.OnExecutorNewCANData);
            this.Executor.NewCommand += new EventHandler<SFCommand>(this.OnExecutorNewCommand);
            this.Executor.ProgressChanged += new EventHandler<Tuple<int, string>>(this.OnExecutorProgressChanged);
        }

        // Picks the executor from the configured unit type: COM hub and UMRR_12 depend on the bus,
        // UDS-compatible units get the UDS executor, and every other type gets the SMS executor.
        public IDownloadExecutor CreateExecutor(int bus)
        {
            switch (Unit.getUnitType(this.settings.UnitType))
            {
                case UnitType.COM_HUB:
                    return this.CreateCOMHubExecutor(bus);
                case UnitType.UDS_COMPATIBLE:
                    return new UDSDownloadExecutor(this.CommandHelper);
                case UnitType.UMRR_12:
                    return this.CreateUMRR12Executor(bus);
                default:
                    return new SMSDownloadExecutor(this.CommandHelper);
            }
        }
        // Bus 555 takes the Ethernet path. The address comes from UMRR12_FTP_IP in batch mode or
        // when it is set; otherwise a prompt offers the configured device address, or a default
        // that differs for camera updates. The address is checked against broadcast and for
        // reachability; camera update containers go to a TRUGRD stream executor, everything else
        // to FTP under DefRelPath_FTPDownload. Other buses use FTP when an Ethernet client
        // connection exists, else the SMS executor, asking about accelerated download on RS485
        // connections.
        private IDownloadExecutor CreateUMRR12Executor(int bus)
        {
            if (bus == 555) //Ethernet
            {
                // Only an update container whose meta file marks a camera update counts as a
                // camera; any other file does not.
                bool isCamera = (this.File as UpdateContainerFile)?.Container?.MetaFile?.IsCameraUpdate == true;
                NetworkAddress address = new NetworkAddress(IPAddress.Broadcast.ToString());
                if (usedInBatch || !string.IsNullOrEmpty(UMRR12_FTP_IP))
                {
                    address = new NetworkAddress(UMRR12_FTP_IP);
                }
                else
                {
                    IPAddress ipAddr = this.settings?.DeviceAddress?.AsIPAddress ?? IPAddress.None;

                    Tuple<bool, string> result = InputDialog.ShowDialog(MainForm.Instance, Resources.caption_EnterIP, !ipAddr.Equals(IPAddress.None) ? ipAddr.ToString() : isCamera ? "192.168.17.168" : "192.168.11.11");
                    // Dismissing the prompt throws CancelException, which the worker handles as a
                    // cancel.
                    if (!result.Item1)
                        throw new CancelException();
                    
                    address = new NetworkAddress(result.Item2);
                }

                if(address.AsIPAddress == IPAddress.Broadcast)
                    throw new InvalidOperationException(String.Format("{0}: {1}", Resources.err_InvalidIP, address));

                // An unreachable address throws, and the worker reports it as a failed download.
                if (!NetworkUtil.IsSourceAvailable(address.AsIPAddress, 1000))
                    throw new InvalidOperationException(String.Format("{0} at {1}", Resources.err_DeviceNotAvailable, address));

                if (isCamera)
                    return new TRUGRDStreamExecutor(this.CommandHelper) { TargetAddress = address };
                return new FTPDownloadExecutor(this.CommandHelper) { TargetAddress = address, OptionalRelativePath = DefRelPath_FTPDownload };
            }

            ISMSEtherentClientConnection connection = ConnectionManager.GetConnection<ISMSEtherentClientConnection>(bus);
            if(connection != null)
            {
                 return new FTPDownloadExecutor(this.CommandHelper) { TargetAddress = connection.NetworkAddress, OptionalRelativePath = DefRelPath_FTPDownload };
            }
            
            bool isAccelerationAllowed = false;
            if(ConnectionManager.GetConnection<IRS485Connection>(bus) != null || ConnectionManager.GetConnection<IRS485SerialPortConenction>(bus) != null)
            {
                List<string> buttons = new List<string> { App.Properties.Resources.noVal, App.Properties.Resources.yesVal };
                // Acceleration is allowed only when the dialog returns 2.
                isAccelerationAllowed = MessageBox.Show(Resources.msg_UseAcceleratedDownload, Resources.caption_UseAcceleratedDownload, buttons, System.Windows.MessageBoxImage.Question, 2) == 2;
            }
            return new SMSDownloadExecutor(this.CommandHelper, isAccelerationAllowed);
        }

        // Only bus 555 is supported. The user is asked for the hub address, then for a relative
        // path that defaults to DefRelPath_FTPDownload. Dismissing either prompt, or any other
        // bus, throws CancelException.
        private IDownloadExecutor CreateCOMHubExecutor(int bus)
        {
            if (bus == 555)
            {
                NetworkAddress address = new NetworkAddress(IPAddress.Broadcast.ToString());
                {
                    Tuple<bool, string> result = InputDialog.ShowDialog(MainForm.Instance, Resources.caption_EnterIP, "192.168.11.100");
                    if (!result.Item1)
                        throw new CancelException();
                    address = new NetworkAddress(result.Item2);
                }

                {
                    Tuple<bool, string> result = InputDialog.ShowDialog(MainForm.Instance, String.Format("Enter download path for {0}", address), DefRelPath_FTPDownload);
                    if (!result.Item1)
                        throw new CancelException();
                    string relpath = System.Convert.ToString(result.Item2);
                    return new FTPDownloadExecutor(this.CommandHelper) { TargetAddress = address, RelativePath = relpath };
                }

            }
            throw new CancelException();
        }

        // Unsubscribes before disposing. Removing newly created delegates works because delegates
        // for the same target and method compare equal to the subscribed ones.
        private void DeInitDownloadExecutor()
        {
            if (this.Executor == null)
                return;
            this.Executor.NewCanData -= new EventHandler<SFDataItem>(this.OnExecutorNewCANData);
            this.Executor.NewCommand -= new EventHandler<SFCommand>(this.OnExecutorNewCommand);
            this.Executor.ProgressChanged -= new EventHandler<Tuple<int, string>>(this.OnExecutorProgressChanged);
            this.Executor.Dispose();
            this.Executor = null;
        }

        // Executor progress tuples become worker progress reports, so they reach the dialog or
        // batch progress handler.
        private void OnExecutorProgressChanged(object sender, Tuple<int, string> e)
        {
            this.backgroundWorker.ReportProgress(e.Item1, e.Item2);
        }

        private void OnExecutorNewCommand(object sender, SFCommand e)
        {
            this.commandOutput.RaiseNewDataEvent(new DataEventArgs(e));
        }

        private void OnExecutorNewCANData(object sender, SFDataItem e)
        {
            this.canDataOutput.RaiseNewDataEvent(new DataEventArgs(e));
        }

        // Tears down the executor and the form before the base is disposed; CommandHelper is
        // released.
        public override void Dispose()
        {
            DeInitDownloadExecutor();
            this.form?.Deinit();
            CommandHelper = null;
            base.Dispose();
        }

        // Registers the interfaces in the order dataInput, canDataOutput, commandInput,
        // commandOutput, interpretedDataInput. canDataOutput's MaxBufferSize is 0 in batch mode
        // and 100000 otherwise, and commandInput accepts up to 10 sources.
        public override void CreateDataInterfaces()
        {
            string module = this.GetType().Name;

            this.dataInterfaces.Add(this.dataInput);
            this.dataInput.module = module;
            this.dataInput.MaxBufferSize = 0;
            this.dataInput.GotNewDataEvent += new NewDataEventHandler(this.canDataInput_GotNewDataEvent);

            this.canDataOutput.module = module;
            this.dataInterfaces.Add(this.canDataOutput);
            this.canDataOutput.MaxBufferSize = usedInBatch ? 0: 100000;

            this.commandInput.module = module;
            this.dataInterfaces.Add(this.commandInput);
            this.commandInput.GotNewDataEvent += new NewDataEventHandler(this.commandInput_GotNewDataEvent);
            this.commandInput.MaxNrDataSources = 10;

            this.commandOutput.module = module;
            this.dataInterfaces.Add(this.commandOutput);

            this.interpretedDataInput.module = module;
            this.interpretedDataInput.GotNewDataEvent += new NewDataEventHandler(this.InterpretedDataInput_GotNewDataEvent);
            this.dataInterfaces.Add(this.interpretedDataInput);
        }

        void InterpretedDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
        }

        // The menu list holds a single item tagged for the View menu.
        protected override void CreateMenuItemList()
        {
            this.tsmiList = new List<ToolStripMenuItem>();
            var tsmiItem = new ToolStripMenuItem();
            tsmiItem.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.View);
            this.tsmiList.Add(tsmiItem);
        }

        // When a new command connection was made, the module manager refreshes its connections
        // before the base prerequisite check runs.
        public override bool InitModulePrerequisite ()
        {
            if (this.checkAddInterpreterConnections ())
                ModuleManager.Instance.SetConnections ();
            return base.InitModulePrerequisite ();
        }
        // Finds the loaded IDataProCommander module and connects this module's interface at
        // InterfaceInfoList[3] to the commander's first input that is an SFCommand sink. Returns
        // true only when a new connection was made. No commander, an existing connection or a
        // failed connect all return false.
        private bool checkAddInterpreterConnections ()
        {
            var modMan = ModuleManager.Instance;

            // search port to connect
            IOModule comModule = modMan.FindLoadedModule (typeof (IDataProCommander)) as IOModule;

            if (comModule == null)
                return false;

            IOModuleSettings comSett = comModule.Settings as IOModuleSettings;
            // The info list and DataInterfaces are indexed with the same c, so both must be in the
            // same order.
            for (int c = 0; c < comSett.InterfaceInfoList.Count; c++)
            {
                DataInterfaceInfo info = comSett.InterfaceInfoList [c];

                if (info.Type != DataInterfaceInfo.InterfaceType.Input)
                    continue;

                if (!(comModule.DataInterfaces [c] is TDataSink<SFCommand>))
                    continue;

                // check if already connected
                if (modMan.FindConnection (((IOModuleSettings)this.settings).InterfaceInfoList [3].ID, info.ID) != null)
                    break;

                // connect
                if (modMan.Connect (((IOModuleSettings)this.settings).InterfaceInfoList [3].ID, info.ID) == null)
                    break;

                // is done
                return true;
            }

            return false;
        }

        #region CAN VS. RS485 CAN

        /// <summary>
        /// Check that the downloaded CAN is an Ethernet CAN
        /// </summary>
        /// <param name="channelNr"></param>
        /// <returns></returns>
        internal static bool isCANviaEthernet (string channelNr)
        {
            //get the bus number for the chosen CAN-Device
            try
            {
                // A nonzero hardware channel from CheckCAN counts as Ethernet at once; otherwise
                // HWMonitor decides from the bus. Errors and an unavailable channel give false.
                int bus = 0;
                int hw = 0;
                if (ModuleManager.Instance.HWMonitor.CheckCAN(channelNr, ref bus, ref hw))
                {
                    if(0 !=  hw)
                    {
                        return true;
                    }
                    return ModuleManager.Instance.HWMonitor.CheckIfCANIsEthernet(bus);
                }
            }
            catch { }

            return false;

        }

        /// <summary>
        /// Check that the downloaded CAN is an RS485 CAN
        /// </summary>
        /// <param name="channelNr"></param>
        /// <returns></returns>
        internal static bool isCANviaRS485 (string channelNr)
        {
            //get the bus number for the chosen CAN-Device
            try
            {
                // Same shape as isCANviaEthernet: a nonzero hardware channel also returns true
                // here, otherwise HWMonitor's RS485 check for the bus decides.
                int bus = 0;
                int hw = 0;
                if (ModuleManager.Instance.HWMonitor.CheckCAN(channelNr, ref bus, ref hw))
                {
                    if(0 != hw)
                    {
                        return true;
                    }
                    return ModuleManager.Instance.HWMonitor.CheckIfCANIsRS485(bus);
                }
            }
            catch { }

            return false;

        }


        /// <summary>
        /// UDS ECUs have to use UAT (CAN ProtocolID 0x1700+ECUID)
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        internal static bool usesUATMode (string deviceID)
        {
            // The device ID text is parsed to a number and mapped to a core device type; only the
            // two types listed use UAT.
            CoreDeviceType coreDevType = Unit.getCoreDeviceType(ParseUtil.getNo(deviceID));
            return coreDevType == CoreDeviceType.RECIPIENT_INF || coreDevType == CoreDeviceType.SEND_INFO;
        }

        #endregion

        #region Verification

        // Returns an error text, or an empty string when the meta file may be used. Checks run in
        // order: present, known meta version, compatible with the device. Pure downloads and
        // devices on bus 0 or below, or 555 and above, skip the device checks; for example bus 555
        // skips and bus 3 is checked. For delta updates the device's safe harbour hash, tried up
        // to three times, must equal the file's, and a hash that cannot be read only warns.
        internal static string VerifyMetafile(DownloadDevice Device, CommandHelper handler, UpdateMetaFile meta)
        {
            if (meta == null)
            {
                return Resources.str_UDS_InvalidDownloadFile;
            }
            if(!SemanticVersionRangeCollection.KnownMetaVersions.Supports(meta.MetaVersion))
            {
                return string.Format(Resources.err_MetaFile_InvalidVersion, meta.MetaVersion);
            }
            if (!Device.IsCompatibleMetaFile(meta))
            {
                return string.Format(Resources.err_MetaFile_InvalidTypeForDevice, Device.DownloadType,
                    meta.Filename, meta.Type, meta.DeviceType != DeviceTypes.Unknown ? "- ( " + meta.DeviceType.ToString() + " )" : string.Empty);
            }

            if (meta.IsPureDownload || Device.BusNr <= 0 || Device.BusNr >= 555)
            {
                return string.Empty;
            }

            if (meta.IsDeltaUpdate)
            {
                byte[] shh = null;
                for (int i = 0; i < 3 && shh == null; ++i)
                {
                    shh = handler.GetSafeHarbourHash(handler.GetDeviceProxy(Device.Key)?.SWInfo());
                }
                if (shh != null)
                {
                    // The file's hash is hex text; it is compared with the device's byte by byte.
                    byte[] fshh = ParseUtil.HexStringToByteArray(meta.SafeHarbourHash);
                    if (!shh.SequenceEqual(fshh))
                    {
                        return String.Format(Resources.err_MetaFile_SHHDoesNotMatch, meta.SafeHarbourHashString, ParseUtil.ByteArrayToHexString(shh));
                    }
                }
                else
                {
                    ErrorManager.Warning(Resources.wrn_DownloadExecutor_CannotGetSHH);
                }
            }

            return string.Empty;
        }

        // After a transfer, re-reads the device's SW info and compares project ID, the eight
        // version entries, the digit count, and the customer and applet IDs with the meta file. It
        // also returns an empty string when the device cannot be reached or its SW info stays
        // incomplete, only warning then; only a mismatch returns the validation error. The same
        // bus range as in VerifyMetafile is skipped.
        internal static string VerifyDownload(DownloadDevice Device, CommandHelper handler, TDAXMetaFile meta)
        {
            if (meta.IsPureDownload || Device.BusNr <= 0 || Device.BusNr >= 555)
            {
                return string.Empty;
            }

            // try to get sw version after update
            handler.ResetDeviceData();
            DeviceProxy proxy = handler.GetDeviceProxy(Device.Key);
            if (proxy?.SWInfo() == null)
            {
                ErrorManager.Warning(Resources.wrn_DownloadExecutor_CannotReconnect);
                return string.Empty;
            }
            SWINFO_STATUS_TAG swInfoNew = proxy.SWInfoStatus();
            // Up to three refresh requests with VerifyTemplates, stopping once every bit of
            // CheckFieldsSWInfo is set in InitializedFields.
            for (int i = 0; i < 3 && !CalcUtil.IsMaskSet(swInfoNew.InitializedFields, CheckFieldsSWInfo); ++i)
            {
                // try to update
                handler.EnsureHWData(new List<int>() { Device.Key }, VerifyTemplates);
            }
            if (!CalcUtil.IsMaskSet(swInfoNew.InitializedFields, CheckFieldsSWInfo))
            {
                ErrorManager.Warning(Resources.wrn_DownloadExecutor_InvalidDeviceSWInfo);
                return string.Empty;
            }
            if (swInfoNew.ProjectID != meta.VersionInfo.ProjectID || swInfoNew.Version[0] != meta.VersionInfo.SoftwareVersion ||
                swInfoNew.ValidVersionDigits != meta.VersionInfo.VersionDigits || swInfoNew.Version[1] != meta.VersionInfo.Version1 ||
                swInfoNew.Version[2] != meta.VersionInfo.Version2 || swInfoNew.Version[3] != meta.VersionInfo.Version3 ||
                swInfoNew.Version[4] != meta.VersionInfo.Version4 || swInfoNew.Version[5] != meta.VersionInfo.Version5 ||
                swInfoNew.Version[6] != meta.VersionInfo.Version6 || swInfoNew.Version[7] != meta.VersionInfo.Version7 ||
                swInfoNew.CustomerID != meta.VersionInfo.CustomerID ||
                swInfoNew.AppletID != meta.VersionInfo.AppletID)
            {
                return Resources.err_DownloadExecutor_UpdateValidationFailed;
            }

            return string.Empty;
        }

        // COM hub meta files get no check after the download, and the result is always empty.
        internal static string VerifyDownload(DownloadDevice Device, CommandHelper handler, COMHubMetaFile meta)
        {
            return string.Empty;
        }

        #endregion
        #endregion
    }
}
