/*
 * Bridges the application's data pipeline to CAN hardware. OpenHW tries four backend classes,
 * keeps the ones that open, and numbers their channels into one contiguous bus range that starts
 * just after ChannelNrOffset. Outgoing CANData from the data sink is mapped from that full bus
 * number to the owning device's local channel and sent. A background worker drains each device,
 * shifts local channel numbers back up by the device offset, and pushes the frames to the output
 * source. All access to the device map goes through interfaceLock, which is also handed to each
 * backend, and SFCommands drive baudrate, reinit and close actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using SmartFrame.Basic;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Forms.Connection;

namespace SmartFrame.Modules.HW.CAN
{
    public class HW_CAN : HWCANModule, IUSBHWModule, ICANConnection
    {
        #region Member

        /// <summary>
        /// Guards HWInterfaces and every call into the devices. The same object is passed to each
        /// backend constructor in OpenHW, so device code and this module serialize on one lock.
        /// </summary>
        private object interfaceLock = new object();

        private App.Settings.Module.HW.CANSettings settings;

        /// <summary>
        /// Maps each opened device connection (key) to its status data, whose channel list carries
        /// local Index, FullIndex, timing and state. It is null before OpenHW and after
        /// DisposeHWInterfaces, so readers check it for null.
        /// </summary>
        private CANHWStatusData HWInterfaces
        {
            get;
            set;
        }

        /// <summary>
        /// Sink for frames to send to hardware. Items reach canDataInput_GotNewDataEvent, which
        /// keeps only CANData.
        /// </summary>
        private TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        /// <summary>
        /// Source for frames read from hardware by the background worker, with channel numbers
        /// already converted to full bus numbers.
        /// </summary>
        private TDataSource<CANData> canDataOutput = new TDataSource<CANData>();
        private TDataSink<SFCommand> SFdataInput = new TDataSink<SFCommand>();

        /// <summary>
        /// Taken inside interfaceLock while channel numbers are rebuilt, so the lock order is
        /// always interfaceLock first, then this one.
        /// </summary>
        private object updateCANBusNumbersLock = new object();
        /// <summary>
        /// Handed to every opened device as its NewDataHandle. The worker waits on it when a pass
        /// reads nothing, and StopMonitoring and Dispose set it to wake the worker.
        /// </summary>
        private AutoResetEvent NewDataHandle = new AutoResetEvent(false);
        /// <summary>
        /// Set for the length of ReInitHW so the worker stops draining devices while they are
        /// replaced.
        /// </summary>
        private bool isInReinit = false;

        #endregion

        #region Module
        /// <summary>
        /// The setter moves the PropertyChanged subscription from the old settings object to the
        /// new one, so only the current settings trigger renumbering or reinit. A value of another
        /// type leaves settings null with no subscription.
        /// </summary>
        public override object Settings {
            get {
                return settings;
            }
            set {
                if (settings != null) {
                    settings.PropertyChanged -= settings_PropertyChanged;
                }

                settings = value as App.Settings.Module.HW.CANSettings;

                if (settings != null) {
                    settings.PropertyChanged += settings_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// A change of ChannelNrOffset only renumbers the existing channels. A change of
        /// ChannelTimings reopens all hardware, because timings are applied when devices are
        /// opened.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (EventHelper.IsProperty(e, new[] { nameof(settings.ChannelNrOffset) })) {
                UpdateCANBusNumbers();
            } else if (EventHelper.IsProperty(e, new[] { nameof(settings.ChannelTimings) })) {
                ReInitHW();
            }
        }

        /// <summary>
        /// Rebuilds each device's offset and each channel's FullIndex so that full numbers run
        /// without gaps across devices in dictionary order. Example with ChannelNrOffset 2: a first
        /// device with two channels gets offset 3 and full numbers 3 and 4. A second device with
        /// three channels gets offset 2+2+1 = 5 and full numbers 5, 6 and 7. The status list is
        /// refilled to match, and the connection manager is told about each device's new channels.
        /// </summary>
        private void UpdateCANBusNumbers() {
            lock (interfaceLock) {
                if (HWInterfaces != null) {
                    lock (updateCANBusNumbersLock) {
                        if (!Program.IsHeadless) {
                            HWStatus.ClearCANBusList();
                        }

                        int startIndex = 0;
                        foreach (var deviceData in HWInterfaces.DeviceData.Values) {
                            deviceData.DeviceChannelIndexOffset = startIndex + settings.ChannelNrOffset + 1;

                            foreach (var channelData in deviceData.ChannelData) {
                                channelData.FullIndex = deviceData.DeviceChannelIndexOffset + channelData.Index;

                                if (!Program.IsHeadless) {
                                    HWStatus.AddCANBus((uint)channelData.FullIndex, channelData.Name);
                                }
                            }

                            // startIndex accumulates the channel counts of the previous devices,
                            // which gives the running sum used in the offset formula.
                            startIndex += deviceData.ChannelData.Count;
                        }
                    }

                    if (!Program.IsHeadless) {
                        HWStatus.CANBusNumbersChanged = true;
                    }

                    foreach (ICANDeviceConnection hwInterface in HWInterfaces.DeviceData.Keys) {
                        ConnectionManager.Instance.updateConnectionChannels(hwInterface);
                    }
                }
            }
        }

        /// <summary>
        /// Holds exactly one element. Index 0 is the module's combined state, which UpdateState
        /// replaces in place.
        /// </summary>
        public List<ConnectionState> ConnectionStates {
            get;
            private set;
        } = new List<ConnectionState> { ConnectionState.NONE };

        public HW_CAN() :
            base() {
            ConnectionManager.Instance.ConnectionStatesChanged += Devices_ConnectionStatesChanged;
        }

        /// <summary>
        /// HW status handlers and the settings subscription are detached before the devices are
        /// closed. The handle is set before it is disposed so a worker blocked in WaitOne returns.
        /// It is then set to null so the worker's null-conditional wait is skipped afterwards.
        /// </summary>
        public override void Dispose() {
            DeinitHWStatus();

            if (settings != null) {
                settings.PropertyChanged -= settings_PropertyChanged;
            }

            DisposeHWInterfaces();

            if (NewDataHandle != null) {
                NewDataHandle.Set();
                NewDataHandle.Dispose();
                NewDataHandle = null;
            }

            ConnectionManager.Instance.ConnectionStatesChanged -= Devices_ConnectionStatesChanged;

            base.Dispose();
        }

        /// <summary>
        /// Registers one CAN output source and two sinks with the module framework. The output
        /// keeps up to 1000 buffered items, and the CAN input is given a buffer size of 0.
        /// </summary>
        public override void CreateDataInterfaces() {
            String _Modulename = this.GetType().Name;

            #region Add CAN_2_DataSource to the List of dataInterfaces
            canDataOutput.module = _Modulename;
            this.dataInterfaces.Add(canDataOutput);
            canDataOutput.MaxBufferSize = 1000;
            #endregion

            #region Add CAN_DataSink to the List of dataInterfaces
            this.dataInterfaces.Add(dataInput);
            dataInput.module = _Modulename;
            dataInput.MaxBufferSize = 0;
            dataInput.GotNewDataEvent += new NewDataEventHandler(canDataInput_GotNewDataEvent);
            #endregion

            #region Add dataInput for type SFCommand to the List of dataInterfaces
            this.dataInterfaces.Add(SFdataInput);
            SFdataInput.GotNewDataEvent += new NewDataEventHandler(sfCommandInput_GotNewDataEvent);
            #endregion
        }

        /// <summary>
        /// Handles only events that carry an SFCommand with the SFCommand sync type. Any other
        /// payload on this sink is ignored.
        /// </summary>
        private void sfCommandInput_GotNewDataEvent(object sender, DataEventArgs e) {
            if (e.SyncType == SyncType.SFCommand && e.NewData is SFCommand)
                ProcessSFCommand(e.NewData as SFCommand);
        }

        /// <summary>
        /// Parameters[0] selects the sub-command, and any further parameters belong to that
        /// sub-command. Commands for another switch, or commands without a valid first parameter,
        /// return without touching Results.
        /// </summary>
        private void ProcessSFCommand(SFCommand sfCommand) {
            SFCommandSwitchHWCAN command;

            #region Check for correct command switch
            if (sfCommand.Command != SFCommandSwitch.HW_CAN)
                return;
            #endregion

            #region Parse HW command
            if (sfCommand.Parameters.Count <= 0 || !(sfCommand.Parameters[0] is SFCommandSwitchHWCAN))
                return;

            command = (SFCommandSwitchHWCAN)sfCommand.Parameters[0];
            sfCommand.Results.Clear();
            #endregion

            #region Process command
            switch (command) {
                case SFCommandSwitchHWCAN.SetSpecialAutoDetectBaudrates:
                    SetSpecialAutoDetectBaudrates(sfCommand); break;

                case SFCommandSwitchHWCAN.ClearSpecialAutoDetectBaudrates:
                    ClearSpecialAutoDetectBaudrates(sfCommand); break;

                case SFCommandSwitchHWCAN.GetCurrentBaudrates:
                    GetCurrentBaudrates(sfCommand); break;

                case SFCommandSwitchHWCAN.ReInitHW:
                    GetHWReInit(sfCommand); break;

                case SFCommandSwitchHWCAN.SetDirectBaudrate:
                    SetDirectBaudrate(sfCommand); break;

                case SFCommandSwitchHWCAN.CloseHW:
                    GetCloseHW(sfCommand); break;
            }
            #endregion
        }

        /// <summary>
        /// Results layout on success: true, the channel count, then one pair of FullIndex and
        /// baudrate per channel. Example with two channels: [true, 2, 3, b3, 4, b4]. With no
        /// channels open, Results is [false, message].
        /// </summary>
        private void GetCurrentBaudrates(SFCommand sfCommand) {
            sfCommand.Results.Clear();

            lock (interfaceLock) {
                List<Tuple<int, uint>> baudrates = new List<Tuple<int, uint>>();

                if (HWInterfaces != null) {
                    foreach (var deviceData in HWInterfaces.DeviceData.Values) {
                        foreach (var channelData in deviceData.ChannelData) {
                            baudrates.Add(new Tuple<int, uint>(channelData.FullIndex, channelData.Timing.Baudrate));
                        }
                    }
                }

                if (baudrates.Count > 0) {
                    sfCommand.Results.Add(true);
                    sfCommand.Results.Add(baudrates.Count);

                    foreach (Tuple<int, uint> b in baudrates) {
                        sfCommand.Results.Add(b.Item1);
                        sfCommand.Results.Add(b.Item2);
                    }
                } else {
                    sfCommand.Results.Add(false);
                    sfCommand.Results.Add("No HW interfaces initialized");
                }
            }
        }

        /// <summary>
        /// When HWInterfaces is null the count falls back to 1, so a reinit is still attempted.
        /// Only an existing but empty device map reports failure.
        /// </summary>
        private void GetHWReInit(SFCommand sfCommand) {
            sfCommand.Results.Clear();
            if ((HWInterfaces?.DeviceData.Count ?? 1) > 0) {
                ReInitHW();
                sfCommand.Results.Add(true);
            } else {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("No HW interfaces initialized");
            }
        }

        /// <summary>
        /// In contrast to GetHWReInit, a null HWInterfaces falls back to 0 here, so closing is done
        /// only when at least one device is open.
        /// </summary>
        private void GetCloseHW(SFCommand sfCommand) {
            sfCommand.Results.Clear();
            if ((HWInterfaces?.DeviceData.Count ?? 0) > 0) {
                CloseHW();
                sfCommand.Results.Add(true);
            } else {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("No HW interfaces closed");
            }
        }

        /// <summary>
        /// Expects exactly three parameters: the sub-command, a full bus number, and either an
        /// auto-baudrate enum or a predefined timing. The enum is translated to a predefined timing
        /// first. On failure, Results holds false, CANBase.LastErrorString and the message from
        /// SetBaudrate.
        /// </summary>
        private void SetDirectBaudrate(SFCommand sfCommand) {
            sfCommand.Results.Clear();
            if (sfCommand.Parameters.Count == 3 && sfCommand.Parameters[1] is int &&
                (sfCommand.Parameters[2] is CANBase.AutoBaudrateConfigEnum || sfCommand.Parameters[2] is App.Module.HW.CAN.PredefinedTimings)) {
                int fullCannelIndex = (int)sfCommand.Parameters[1];
                App.Module.HW.CAN.PredefinedTimings predefined = App.Module.HW.CAN.PredefinedTimings.Custom;

                if (sfCommand.Parameters[2] is CANBase.AutoBaudrateConfigEnum) {
                    predefined = CANBase.TranslateBaudrate((CANBase.AutoBaudrateConfigEnum)sfCommand.Parameters[2]);
                } else if (sfCommand.Parameters[2] is App.Module.HW.CAN.PredefinedTimings) {
                    predefined = (App.Module.HW.CAN.PredefinedTimings)sfCommand.Parameters[2];
                }

                string result = SetBaudrate(fullCannelIndex, predefined);

                if (string.IsNullOrEmpty(result)) {
                    sfCommand.Results.Add(true);
                } else {
                    sfCommand.Results.Add(false);
                    sfCommand.Results.Add(CANBase.LastErrorString);
                    sfCommand.Results.Add(result);
                }
            } else {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("Command parameters not correct");
            }
        }

        /// <summary>
        /// Returns an empty string on success and an error text otherwise. Timings outside
        /// DefaultPredefinedAutoTimings are rejected before any lock is taken. The first device
        /// owning a channel with this FullIndex receives the call, and it is passed the full number
        /// rather than the local Index.
        /// </summary>
        private string SetBaudrate(int fullCannelIndex, App.Module.HW.CAN.PredefinedTimings predefined) {
            if (!CANBase.DefaultPredefinedAutoTimings.Contains(predefined)) {
                return "Timing could not be set, unkown predefined timing.";
            }

            lock (interfaceLock) {
                if (HWInterfaces != null) {
                    foreach (var interfaceData in HWInterfaces.DeviceData) {
                        if (interfaceData.Value.ChannelData.Any(a => a.FullIndex == fullCannelIndex)) {
                            (interfaceData.Key as CANBase)?.SetBaudRate(fullCannelIndex, predefined);
                            return string.Empty;
                        }
                    }
                }
            }
            return $"{nameof(SetBaudrate)}() CAN {fullCannelIndex} is no valid number.";
        }

        /// <summary>
        /// Expects two parameters: the sub-command and a list of either enum values or predefined
        /// timings. The result list from CANBase is empty on success. Otherwise Results holds
        /// false, LastErrorString, then each returned message.
        /// </summary>
        private void SetSpecialAutoDetectBaudrates(SFCommand sfCommand) {
            sfCommand.Results.Clear();
            if (sfCommand.Parameters.Count == 2 && (sfCommand.Parameters[1] is List<CANBase.AutoBaudrateConfigEnum> ||
                sfCommand.Parameters[1] is List<App.Module.HW.CAN.PredefinedTimings>)) {
                List<string> results;
                if (sfCommand.Parameters[1] is List<CANBase.AutoBaudrateConfigEnum>) {
                    lock (interfaceLock) {
                        CANBase.SetSpecialAutodetectBautrates((List<CANBase.AutoBaudrateConfigEnum>)sfCommand.Parameters[1]);
                    }
                }

                lock (interfaceLock) {
                    results = sfCommand.Parameters[1] is List<App.Module.HW.CAN.PredefinedTimings> timings ? CANBase.SetSpecialAutodetectBautrates(timings)
                        : CANBase.SetSpecialAutodetectBautrates((List<CANBase.AutoBaudrateConfigEnum>)sfCommand.Parameters[1]);
                    if (results.Count == 0) {
                        sfCommand.Results.Add(true);
                    } else {
                        sfCommand.Results.Add(false);
                        sfCommand.Results.Add(CANBase.LastErrorString);
                        foreach (string result in results) {
                            sfCommand.Results.Add(result);
                        }
                    }
                }
            } else {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("Command parameters not correct");
            }
        }

        /// <summary>
        /// Valid only when the sub-command is the sole parameter. The call goes to CANBase
        /// statically under interfaceLock.
        /// </summary>
        private void ClearSpecialAutoDetectBaudrates(SFCommand sfCommand) {
            sfCommand.Results.Clear();
            if (sfCommand.Parameters.Count == 1) {
                lock (interfaceLock) {
                    CANBase.ClearSpecialAutodetectBautrates();
                }

                sfCommand.Results.Add(true);
            } else {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("Command parameters not correct");
            }
        }

        protected override void CreateMenuItemList() {
            this.tsmiList = new List<ToolStripMenuItem>();
        }

        /// <summary>
        /// Skipped when headless. Deinit first removes earlier button subscriptions so repeated
        /// calls don't attach the click handlers twice. An existing CANHWStatus is reused, and a
        /// new one is created only if none is set.
        /// </summary>
        public override void InitHWStatus() {
            if (Program.IsHeadless)
                return;

            DeinitHWStatus();

            CANHWStatus canHWStatus = HWStatus as CANHWStatus;
            if (canHWStatus == null) {
                canHWStatus = new CANHWStatus();
                HWStatus = canHWStatus;
            }

            canHWStatus.SettingsClicked += propsButton_Click;
            canHWStatus.ReinitClicked += reInitButton_Click;
            canHWStatus.Init();
        }

        /// <summary>
        /// Copies the configured name, asks each device for its buffer level, then refreshes the
        /// status view from the same data, all under interfaceLock. Exceptions are reported as
        /// warnings instead of propagating.
        /// </summary>
        public override void UpdateHWStatus() {
            try {
                lock (interfaceLock) {
                    if (HWInterfaces != null) {
                        HWInterfaces.Name = settings.Name;

                        foreach (var interfaceData in HWInterfaces.DeviceData) {
                            (interfaceData.Key as CANBase)?.GetBufferLevel();
                        }
                    }

                    if (!Program.IsHeadless)
                        (HWStatus as CANHWStatus)?.Update(HWInterfaces);
                }
            } catch (Exception ex) {
                ErrorManager.Exception(ex, SwitchLevel.Warning);
            }
        }

        /// <summary>
        /// Mirrors InitHWStatus: detaches both click handlers after Deinit and does nothing when
        /// headless or when no CANHWStatus is set.
        /// </summary>
        public void DeinitHWStatus() {
            if (Program.IsHeadless)
                return;

            CANHWStatus canHWStatus = HWStatus as CANHWStatus;
            if (canHWStatus == null)
                return;

            canHWStatus.Deinit();
            canHWStatus.SettingsClicked -= propsButton_Click;
            canHWStatus.ReinitClicked -= reInitButton_Click;
        }

        /// <summary>
        /// The device-type text is passed to the property dialog unless the app level is Basic, in
        /// which case null is passed.
        /// </summary>
        private void propsButton_Click(object sender, EventArgs e) {
            ModuleManager.Instance.ShowPropertyGridDialog(this, SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel != App.Settings.Module.App.SFAppType.Basic ? Modules.HW.CAN.Properties.Resources.str_DeviceType : null);
        }

        /// <summary>
        /// ReInitHW runs synchronously on the UI thread, so the wait cursor stays visible until
        /// reopening finishes.
        /// </summary>
        private void reInitButton_Click(object sender, EventArgs e) {
            Cursor.Current = Cursors.WaitCursor;
            ReInitHW();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Records whether any current device is suspended before OpenHW replaces them. The newly
        /// opened devices are then all suspended or all resumed to match. isInReinit keeps the
        /// worker from reading devices during the swap.
        /// </summary>
        public override void ReInitHW() {
            isInReinit = true;
            bool isSuspended = false;

            lock (interfaceLock) {
                isSuspended = HWInterfaces?.DeviceData.Keys.Any(a => a.IsConnectionSuspended) ?? false;
            }

            OpenHW();

            lock (interfaceLock) {
                foreach (ICANDeviceConnection hwInterface in HWInterfaces.DeviceData.Keys) {
                    if (isSuspended) {
                        hwInterface.SuspendConnection();
                    } else {
                        hwInterface.ResumeConnection();
                    }
                }
            }
            isInReinit = false;
        }

        /// <summary>
        /// Does nothing while the app is quitting. Otherwise the old devices are disposed and each
        /// backend is tried in order under interfaceLock. Opened ones are kept and numbered, and
        /// monitoring is started on them when headless or when the controller is monitoring. The
        /// state becomes ERROR if none opened.
        /// </summary>
        public override void OpenHW() {
            if (ModuleManager.Instance.State == ModuleManager.AppState.Quitting)
                return;

            UpdateState(ConnectionState.NONE);
            ConnectionManager.RegisterConnection(this);

            lock (interfaceLock) {
                DisposeHWInterfaces();
                HWInterfaces = new CANHWStatusData();
                OpenHWInterface(new CANSofting(interfaceLock, settings));
                OpenHWInterface(new CANVector(interfaceLock, settings));
                OpenHWInterface(new CAN232(interfaceLock, settings));
                OpenHWInterface(new PCAN(interfaceLock, settings));

                UpdateCANBusNumbers();

                if (Program.IsHeadless || App.Forms.Controller.Controller.Instance.Monitoring) {
                    foreach (var hwInterface in HWInterfaces.DeviceData.Keys) {
                        ((CANBase)hwInterface).StartMonitoring();
                    }
                }

                this.UpdateHWStatus();
            }

            if (HWInterfaces.DeviceData.Count == 0) {
                UpdateState(ConnectionState.ERROR);
            }
        }

        /// <summary>
        /// The offset given before Open is ChannelNrOffset + 1 plus the channels of devices already
        /// added, the same value UpdateCANBusNumbers assigns later. A device that fails to open is
        /// closed and disposed without being added. If an exception occurs, it is closed, removed
        /// if already added, and disposed, and only a warning is logged.
        /// </summary>
        private void OpenHWInterface(CANBase hwInterface) {
            try {
                hwInterface.StatusData.DeviceChannelIndexOffset = settings.ChannelNrOffset + 1 +
                    HWInterfaces.DeviceData.Values.Sum(a => a.ChannelData.Count);
                if (hwInterface.Open()) {
                    hwInterface.Initialize();
                    hwInterface.NewDataHandle = NewDataHandle;
                    HWInterfaces.DeviceData.Add(hwInterface, hwInterface.StatusData);
                    ConnectionManager.Instance.registerConnection(hwInterface);
                } else {
                    hwInterface.CloseCANInterface();
                    hwInterface.Dispose();
                }
            } catch {
                ErrorManager.Warning("Error while opening " + hwInterface.ConnectionName + " HW interface.");

                try {
                    hwInterface.CloseCANInterface();
                } finally {
                    if (HWInterfaces.DeviceData.ContainsKey(hwInterface)) {
                        HWInterfaces.DeviceData.Remove(hwInterface);
                    }
                    hwInterface.Dispose();
                }
            }
        }

        /// <summary>
        /// Each device's monitoring is started, then the background worker is started if idle, or
        /// recreated and started if a cancelled run is still marked busy.
        /// </summary>
        public override void StartMonitoring() {
            canDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.None));

            if (HWInterfaces != null) {
                foreach (var hwInterface in HWInterfaces.DeviceData.Keys) {
                    (hwInterface as CANBase)?.StartMonitoring();
                }
            }

            if (!IsBGWBusy) {
                RunBGW();
            } else if (IsBGWCancelled) {
                InitializeBackgoundWorker();
                RunBGW();
            }
        }

        /// <summary>
        /// Setting the handle after cancelling wakes a worker blocked in WaitOne so it can see the
        /// cancel flag and leave its loop.
        /// </summary>
        public override void StopMonitoring() {
            BGWCancelAsync();
            NewDataHandle.Set();
        }

        /// <summary>
        /// Accepts CANData whose FileTime is negative, or any FileTime when EnablePlayback is on.
        /// The item is cloned, keeping the CANFD type, so rewriting its CAN field doesn't change
        /// the shared original.
        /// </summary>
        private void canDataInput_GotNewDataEvent(object sender, DataEventArgs e) {
            SFDataItem dataItem = e.NewData as SFDataItem;

            if (e.NewData is CANData &&
                    (dataItem.FileTime < 0 || (settings.EnablePlayback && dataItem.FileTime >= 0))) {
                CANData sendCanData = null;

                if (dataItem is CANFDData)
                    sendCanData = dataItem.Clone() as CANFDData;
                else
                    sendCanData = dataItem.Clone() as CANData;

                // Transfer SmartFrame CAN bus number
                lock (interfaceLock) {
                    // Translates the full bus number to the owning device's local Index and sends
                    // only when that channel has the OPEN flag. Example: full number 4 on a device
                    // with offset 3 is sent as local channel 1. FeedbackDelay pauses after each
                    // send while interfaceLock is still held.
                    if (HWInterfaces != null) {
                        foreach (var interfaceData in HWInterfaces.DeviceData) {
                            CANHWStatusChannelData channelData = interfaceData.Value.ChannelData.FirstOrDefault(a => a.FullIndex == sendCanData.CAN);

                            // Check if CAN bus reached HW
                            if (channelData != null && channelData.State.HasFlag(ConnectionState.OPEN)) {
                                // Start of CAN bus has index 0 on HW
                                sendCanData.CAN = channelData.Index;
                                (interfaceData.Key as CANBase)?.SendMessage(sendCanData);

                                if (settings.FeedbackDelay > 0) {
                                    Thread.Sleep((int)settings.FeedbackDelay);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs until cancelled. Under interfaceLock, each device is read until it returns no
        /// frame, and local channel numbers become full numbers by adding the device offset, for
        /// example local 1 plus offset 3 gives 4. Frames are pushed to the output after the lock is
        /// released. If nothing was read, the loop blocks on NewDataHandle. Exceptions are logged
        /// so the loop keeps running.
        /// </summary>
        protected override void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            while (!IsBGWCancelled) {
                try {
                    bool isSleepingPreferred = true;
                    List<CANData> inputData = new List<CANData>();

                    lock (interfaceLock) {
                        if (HWInterfaces != null) {
                            foreach (var interfaceData in HWInterfaces.DeviceData) {
                                if (isInReinit) {
                                    break;
                                }

                                CANData canData = null;

                                do {
                                    (interfaceData.Key as CANBase)?.ReadMessage(out canData);
                                    if (canData != null) {
                                        isSleepingPreferred = false;

                                        canData.CAN += interfaceData.Value.DeviceChannelIndexOffset;

                                        inputData.Add(canData);
                                    }
                                }
                                while (canData != null && !isInReinit);
                            }
                        }
                    }

                    foreach (var dataItem in inputData) {
                        canDataOutput.InsertData(dataItem);
                    }

                    if (isSleepingPreferred) {
                        NewDataHandle?.WaitOne();
                    }
                } catch (Exception ex) {
                    ErrorManager.Exception(ex, SwitchLevel.Warning);
                }
            }
        }

        /// <summary>
        /// Closes each backend and detaches it from the shared handle before disposing the status
        /// data. HWInterfaces ends as null.
        /// </summary>
        private void DisposeHWInterfaces() {
            lock (interfaceLock) {
                if (HWInterfaces != null) {
                    foreach (var interfaceData in HWInterfaces.DeviceData) {
                        if (interfaceData.Key is CANBase hwInterface) {
                            hwInterface.CloseCANInterface();
                            hwInterface.NewDataHandle = null;
                        }
                    }
                    HWInterfaces.Dispose();
                    HWInterfaces = null;
                }
            }
        }

        public override void CloseHW() {
            DisposeHWInterfaces();
            ConnectionManager.DeregisterConnection(this);
        }

        /// <summary>
        /// Both chip parameter hooks report false and do nothing.
        /// </summary>
        protected override bool SetChipParameter(int channel) {
            return false;
        }

        protected override bool GetChipParameter(int channel) {
            return false;
        }

        /// <summary>
        /// A USB change matching this module's VID and PID, or the second fixed pair checked below,
        /// triggers a full reinit. All other devices are ignored.
        /// </summary>
        public void OnUSBDeviceChange(object sender, USBDeviceChangeDetectionEventArgs e) {
            if (e.PID == this.PID && e.VID == this.VID) {
                ReInitHW();
            }

            if (e.PID == "000A" && e.VID == "077E") {
                ReInitHW();
            }
        }

        #endregion

        #region USB Change Detection
        /// <summary>
        /// Constant identifiers compared against USB change events in OnUSBDeviceChange.
        /// </summary>
        public string VID { get { return "1248"; } }
        public string PID { get { return "1001"; } }
        #endregion

        #region ICANConnection

        public bool IsConnectionSuspended {
            get; private set;
        }

        public event EventHandler ConnectionStatesChanged;

        /// <summary>
        /// The device list is copied under the lock so that each device's SuspendConnection runs
        /// outside interfaceLock. The SUSPENDED flag is added to the current module state.
        /// </summary>
        public void SuspendConnection() {
            IEnumerable<ICANDeviceConnection> currentDeviceList = null;
            lock (interfaceLock) {
                currentDeviceList = HWInterfaces.DeviceData.Keys.ToList();
            }

            IsConnectionSuspended = true;
            UpdateState(ConnectionStates[0] | ConnectionState.SUSPENDED);

            foreach (ICANDeviceConnection connection in currentDeviceList) {
                connection.SuspendConnection();
            }
        }

        /// <summary>
        /// Same snapshot pattern as SuspendConnection. The SUSPENDED flag is cleared from the
        /// current state and every device is resumed.
        /// </summary>
        public void ResumeConnection() {
            IEnumerable<ICANDeviceConnection> currentDeviceList = null;
            lock (interfaceLock) {
                currentDeviceList = HWInterfaces.DeviceData.Keys.ToList();
            }

            IsConnectionSuspended = false;
            UpdateState(ConnectionStates[0] & ~ConnectionState.SUSPENDED);

            foreach (ICANDeviceConnection connection in currentDeviceList) {
                connection.ResumeConnection();
            }
        }

        /// <summary>
        /// Writes the requested baudrate into the first channel timing, if one exists, and the bus
        /// offset into ChannelNrOffset, then always reopens the hardware. The offset is cast to
        /// byte.
        /// </summary>
        public void RestartConnection(ConnectionSettings conSettings) {
            if (conSettings is CANConnectionSettings canConSettings) {
                var timingOfFirstChannel = settings.ChannelTimings.FirstOrDefault();
                if (timingOfFirstChannel != null) {
                    timingOfFirstChannel.Predefined = CANBase.TranslateBaudrate(canConSettings.CANBaudrate);
                }

                settings.ChannelNrOffset = (byte)canConSettings.BusOffset;
            }
            ReInitHW();

        }

        /// <summary>
        /// Delegates to the first open device when there is one. With no devices, or HWInterfaces
        /// null, the settings are applied through a full restart instead.
        /// </summary>
        public void UpdateConnection(ConnectionSettings settings) {

            ICANDeviceConnection firstHwInterface = HWInterfaces?.DeviceData.Keys.FirstOrDefault();
            if (firstHwInterface != null) {
                firstHwInterface.UpdateConnection(settings);
            } else {
                RestartConnection(settings);
            }
        }

        /// <summary>
        /// Reports the baudrate of bus ChannelNrOffset + 1, the first full number assigned by the
        /// renumbering, by casting it to the CANBaudrates enum. Without a timing for that bus, a
        /// default CANConnectionSettings is returned.
        /// </summary>
        public ConnectionSettings GetConnectionSettings() {
            CANConnectionSettings conSettings = new CANConnectionSettings();
            var timing = settings.GetTimingForBus(settings.ChannelNrOffset + 1);
            if (timing != null) {
                conSettings.CANBaudrate = (CANConnectionSettings.CANBaudrates)timing.Baudrate;
            }

            return conSettings;
        }

        /// <summary>
        /// A new list of every channel state across all devices, flattened in dictionary order. It
        /// is empty when no devices are open.
        /// </summary>
        public List<ConnectionState> DeviceStates {
            get {
                List<ConnectionState> states = new List<ConnectionState>();
                lock (interfaceLock) {
                    if (HWInterfaces != null) {
                        states.AddRange(HWInterfaces.DeviceData.Values.SelectMany(a => a.ChannelData).Select(b => b.State));
                    }
                }
                return states;
            }
        }

        public string ConnectionName => "HW_CAN";
        #endregion

        #region IDeviceConnection
        /// <summary>
        /// The module presents itself as a single channel at index 0, and assignments to
        /// ChannelIndex are ignored.
        /// </summary>
        public int NumberOfChannels => 1;
        public int ChannelIndex { get => 0; set { } }

        /// <summary>
        /// Reacts only to events whose sender is a device connection. The channel states are
        /// combined by the connection manager, and the module's own SUSPENDED flag is kept on the
        /// result.
        /// </summary>
        private void Devices_ConnectionStatesChanged(object sender, EventArgs e) {
            if (sender is ICANDeviceConnection connection) {
                ConnectionState state = ConnectionManager.CombineStates(DeviceStates);

                if (IsConnectionSuspended) {
                    state = state | ConnectionState.SUSPENDED;
                }
                UpdateState(state);
            }
        }

        /// <summary>
        /// Raises ConnectionStatesChanged only when the state actually differs. The new state is
        /// also copied into HWInterfaces so the status display shows it.
        /// </summary>
        private void UpdateState(ConnectionState state) {
            if (ConnectionStates[0] != state) {
                if (HWInterfaces != null) {
                    HWInterfaces.State = state;
                }
                ConnectionStates[0] = state;
                ConnectionStatesChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
