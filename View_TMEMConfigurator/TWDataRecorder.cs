/*
 * Hosts the data-recorder control `drWPF` as a wizard page and runs its device commands one at a
 * time through `Master.BatchHelper`. On page enter, `init` rebuilds
 * `Master.settings.DataRecorderDevices` from the TISF sensors and real TMIBs.
 * `EnableDeviceMessages` then saves a value read from each reachable device and writes 4127 in its
 * place, and a background worker starts draining queued commands. Incoming CAN messages update
 * device status through the `View_DataRecorder` handlers. On page leave, the worker is cancelled,
 * the saved device values are written back and the handlers are removed. Two subclasses only
 * decide the page's visibility and buddy page for each configuration mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.App.Manager.Helper;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Basic.CANSpec;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using SmartFrame.Basic;

using SmartFrame.Modules.View.RALBETOCommand;
using SmartFrame.Modules.DataPro.Commander;
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    #region Data Recorder Tool
    public partial class TWDataRecorder : WizardPage
    {
        #region Properties

        /// <summary>
        /// Runs the command loop in `batchBackgroundWorker_DoWork`. `OnPageEnter` replaces it when
        /// the previous one is still busy, and `Dispose` sets it to null.
        /// </summary>
        BackgroundWorker batchBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Holds commands from `drWPF` and from `deviceSettings_PropertyChanged` until the worker
        /// takes them one at a time. The queue itself is the lock object for `Enqueue`, `Dequeue`
        /// and `Clear`.
        /// </summary>
        Queue<CommandEventArgs> batchQueue = new Queue<CommandEventArgs>();
        /// <summary>
        /// Maps a device key to the value read from that device before 4127 was written over it.
        /// `OnPageLeave` writes these values back and then clears the map. While the map is empty,
        /// the worker keeps calling `EnableDeviceMessages`.
        /// </summary>
        Dictionary<int, int> devicesActiveMessagesFlags = new Dictionary<int, int>();

        View_TMEMConfigurator Master;
        SensorStatusProxy SensorStatusProxy;

        #endregion

        /// <summary>
        /// The command handler is attached here once for the page's lifetime. The worker is only
        /// configured here and is first started by `OnPageEnter`.
        /// </summary>
        public TWDataRecorder(View_TMEMConfigurator master)
        {
            Master = master;
            InitializeComponent();

            drWPF.CommandEvent += new CommandEventHandler(OnCommandEvent);

            KeyText = Properties.Resources.str_TWDataRecorder_KeyText;
            Title = Properties.Resources.str_TWDataRecorder_Title;
            Subtitle = Properties.Resources.str_TWDataRecorder_Subtitle;
            LocationName.Init(Master.settings.TISFFile);

            this.batchBackgroundWorker.DoWork += new DoWorkEventHandler(batchBackgroundWorker_DoWork);
            this.batchBackgroundWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Cancels the worker and polls `IsBusy` up to 100 times at 10 ms each, so about one
        /// second, before disposing it. The `DoWork` handler is detached first so the worker cannot
        /// start the loop again.
        /// </summary>
        public override void Dispose()
        {
            if (this.batchBackgroundWorker != null)
            {
                this.batchBackgroundWorker.DoWork -= new DoWorkEventHandler(this.batchBackgroundWorker_DoWork);

                if (this.batchBackgroundWorker.IsBusy)
                {
                    this.batchBackgroundWorker.CancelAsync();
                }

                for (int i = 0; this.batchBackgroundWorker.IsBusy && i < 100; i++)
                {
                    Thread.Sleep(10);
                }

                this.batchBackgroundWorker.Dispose();
                this.batchBackgroundWorker = null;
            }

            if (this.drWPF != null)
            {
                // The handler is removed before `drWPF` is disposed, so the disposed control
                // cannot call back into this page.
                drWPF.CommandEvent -= new CommandEventHandler(OnCommandEvent);
                drWPF.Dispose();
            }
            Master = null;
        }

        /// <summary>
        /// `init` must run before `EnableDeviceMessages` because the device list and bus numbers
        /// are refreshed there. The queue is emptied so that commands left from an earlier visit
        /// are not sent.
        /// </summary>
        public override void OnPageEnter()
        {
            init();

            this.EnableDeviceMessages();

            lock (this.batchQueue)
                this.batchQueue.Clear();
            this.updateOutputQueueCount();
            // A worker that is still cancelling from the last page leave cannot be started
            // again, so a new one takes its place.
            if (this.batchBackgroundWorker.IsBusy)
            {
                this.batchBackgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                this.batchBackgroundWorker.DoWork += new DoWorkEventHandler(batchBackgroundWorker_DoWork);
            }
            this.batchBackgroundWorker.RunWorkerAsync();
            // Each page enter adds this handler once, and `OnPageLeave` removes it.
            Master.form.CANMessageReceived += new CANMessageReceivedEvent(OnCANMessageReceived);

            base.OnPageEnter();
        }

        /// <summary>
        /// Covers each active sensor with `HasStellaris` and each active real TMIB, skipping any on
        /// the virtual channel. For each, it reads the value at 260/0x25 and, only if an int other
        /// than -1 comes back, stores it and writes 4127. It is called from `OnPageEnter` and from
        /// the worker thread. An exception stops the remaining devices, but keys already stored are
        /// kept.
        /// </summary>
        private void EnableDeviceMessages()
        {
            this.SensorStatusProxy = Master.SensorStatusProxy;
            try
            {
                // Enable broadcasts in Data Recorders (by SLCM Active messages)
                foreach (SensorSettings sensor in Master.settings.TISF.Sensors.Values)
                {
                    int deviceBUS = Master.settings.TISF.Bus(sensor);
                    if (sensor.IsActive && SensorStatusProxy.getSensorStatus(sensor.Key).HasStellaris && deviceBUS != CommunicationUtils.VirtualChannel)
                    {
                        // -1 is the "no answer" marker. If the read leaves `o` unchanged, the
                        // check below skips the device and nothing is written to it.
                        object o = -1;
                        Master.BatchHelper.SendSingleUATQuery(deviceBUS, sensor.CoProcessorID, 260, 0x25, 0, ReadWriteModes.ReadOnly, ref o);
                        Thread.Sleep(100); // Give some time to the transaction

                        if (o != null && o is int && (int)o != -1)
                        {
                            // The indexer adds the key or replaces an existing entry for the same
                            // device.
                            devicesActiveMessagesFlags[sensor.Key] = (int)o;
                            Master.BatchHelper.SendSingleUATQuery(deviceBUS, sensor.CoProcessorID, 260, 0x25, 4127, ReadWriteModes.Write);
                            Thread.Sleep(100); // Give some time to the transaction
                        }
                    }
                }
                foreach (TMIBSettings realTmib in Master.settings.TISF.RealTMIBs)
                {
                    if (realTmib.IsActive)
                    {
                        int deviceBUS = Master.settings.TISF.Bus(realTmib);
                        if (deviceBUS != CommunicationUtils.VirtualChannel)
                        {
                            object o = -1;
                            // TMIBs are addressed by their `DeviceID` cast to int, and unlike
                            // sensors they have no Stellaris check.
                            Master.BatchHelper.SendSingleUATQuery(deviceBUS, (int)realTmib.DeviceID, 260, 0x25, 0, ReadWriteModes.ReadOnly, ref o);
                            Thread.Sleep(100); // Give some time to the transaction

                            if (o != null && o is int && (int)o != -1)
                            {
                                devicesActiveMessagesFlags[realTmib.Key] = (int)o;
                                Master.BatchHelper.SendSingleUATQuery(deviceBUS, (int)realTmib.DeviceID, 260, 0x25, 4127, ReadWriteModes.Write);
                                Thread.Sleep(100); // Give some time to the transaction
                            }
                        }
                    }
                }
            }
            catch
            {
                // Clears the batch helper so that the worker's next attempt starts from an empty
                // batch.
                this.Master.BatchHelper.ResetBatch();
                this.Master.BatchHelper.clearReceivedParameterList();
            }
        }

        /// <summary>
        /// Waits for the running batch to finish before sending restore writes through the same
        /// batch helper. Entries whose key is now in neither `Sensors` nor `TMIBs` are skipped. The
        /// unsubscribing after the try block runs even when restoring throws.
        /// </summary>
        public override void OnPageLeave()
        {
            try
            {
                if (this.batchBackgroundWorker.IsBusy)
                {
                    this.batchBackgroundWorker.CancelAsync();
                    // This waits on the batch helper, not on the worker, and has no time limit.
                    while (Master.BatchHelper.IsActive)
                    {
                        Thread.Sleep(100);
                    }
                }

                lock (this.batchQueue)
                    this.batchQueue.Clear();

                // Disable broadcasts in Data Recorders (by SLCM Active messages)
                foreach (KeyValuePair<int, int> kvp in this.devicesActiveMessagesFlags)
                {
                    // Both branches below overwrite these -1 defaults, and the else branch skips
                    // the entry, so -1 is never sent.
                    int coProcessorID = -1;
                    int deviceBUS = -1;
                    if (Master.settings.TISF.Sensors.ContainsKey(kvp.Key))
                    {
                        coProcessorID = Master.settings.TISF.Sensors[kvp.Key].CoProcessorID;
                        deviceBUS = Master.settings.TISF.Bus(Master.settings.TISF.Sensors[kvp.Key]);
                    }
                    else if (Master.settings.TISF.TMIBs.ContainsKey(kvp.Key))
                    {
                        coProcessorID = Master.settings.TISF.TMIBs[kvp.Key].DeviceID;
                        deviceBUS = Master.settings.TISF.Bus(Master.settings.TISF.TMIBs[kvp.Key]);
                    }
                    else
                    {
                        continue;
                    }
                    if (deviceBUS != CommunicationUtils.VirtualChannel)
                    {
                        // Writes back the value saved in `EnableDeviceMessages`. Devices on the
                        // virtual channel get only the pause below.
                        Master.BatchHelper.SendSingleUATQuery(deviceBUS, coProcessorID, 260, 0x25, kvp.Value, ReadWriteModes.Write);
                    }
                    Thread.Sleep(100); // Give some time to the transaction
                }
                // An exception before this line leaves the entries in place.
                this.devicesActiveMessagesFlags.Clear();
            }
            catch
            {
                Master.BatchHelper.clearReceivedParameterList();
                Master.BatchHelper.ResetBatch();
            }
            // Remove event for selected devices
            foreach (DataRecorderDevice device in Master.settings.DataRecorderDevices.Values)
            {
                device.PropertyChanged -= new PropertyChangedEventHandler(this.deviceSettings_PropertyChanged);
            }
            Master.form.CANMessageReceived -= new CANMessageReceivedEvent(OnCANMessageReceived);

            base.OnPageLeave();
        }

        /// <summary>
        /// Each sensor and each real TMIB other than `TMIB_V2` gets a device entry, created if
        /// missing and then refreshed from TISF. Entries whose key was not seen in this pass are
        /// unsubscribed and removed. `drWPF.Devices` is set to null first and reassigned at the
        /// end, so the control receives the rebuilt dictionary as a new assignment.
        /// </summary>
        private void init()
        {
            // Default ToolWizard data setup for this page
            if (Master == null) return;

            List<int> deviceKeys = new List<int>();
            this.drWPF.Devices = null;

            // Sensors
            foreach (SensorSettings senSetings in Master.settings.TISF.Sensors.Values)
            {
                // Get/create device in ToolWizard settings
                if (!Master.settings.DataRecorderDevices.ContainsKey(senSetings.Key))
                {
                    Master.settings.DataRecorderDevices.Add(senSetings.Key, new DataRecorderDevice(senSetings.Key));
                }
                DataRecorderDevice device = Master.settings.DataRecorderDevices[senSetings.Key];

                // Update / set device data
                device.BusNr = Master.settings.TISF.Bus(senSetings);
                device.DeviceID = senSetings.SensorID;
                device.CoProcessorID = senSetings.CoProcessorID;
                device.DeviceName = senSetings.HMIName;
                device.UnitType = senSetings.UnitType;
                // Only sensors reset their recording and playing flags here; TMIB entries keep
                // theirs.
                device.IsRecording = false;
                device.IsPlaying = false;

                deviceKeys.Add(senSetings.Key);
            }

            // TMIBs, no sensors
            foreach (TMIBSettings tmibSetings in Master.settings.TISF.RealTMIBs)
            {
                if (tmibSetings.UnitType == UnitType.TMIB_V2)
                {
                    continue; // No support for TMIBv2
                }

                // Get/create device in ToolWizard settings
                if (!Master.settings.DataRecorderDevices.ContainsKey(tmibSetings.Key))
                {
                    Master.settings.DataRecorderDevices.Add(tmibSetings.Key, new DataRecorderDevice(tmibSetings.Key));
                }
                DataRecorderDevice device = Master.settings.DataRecorderDevices[tmibSetings.Key];

                // Update / set device data
                device.BusNr = Master.settings.TISF.Bus(tmibSetings);
                device.DeviceID = (int)tmibSetings.DeviceID;
                // A TMIB has no separate co-processor, so its `DeviceID` fills both fields.
                device.CoProcessorID = (int)tmibSetings.DeviceID;
                device.DeviceName = tmibSetings.HMIName;
                device.UnitType = tmibSetings.UnitType;

                deviceKeys.Add(tmibSetings.Key);
            }

            // Remove unused devices and assign events
            foreach (var device in Master.settings.DataRecorderDevices.Where(d => !deviceKeys.Contains(d.Key)).ToList())
            {
                device.Value.PropertyChanged -= new PropertyChangedEventHandler(deviceSettings_PropertyChanged);
                Master.settings.DataRecorderDevices.Remove(device);
            }

            // Assign events
            foreach (DataRecorderDevice device in Master.settings.DataRecorderDevices.Values)
            {
                // `OnPageLeave` removes these handlers, so paired enter and leave calls leave each
                // device with at most one subscription.
                device.PropertyChanged += new PropertyChangedEventHandler(deviceSettings_PropertyChanged);
            }

            this.drWPF.Devices = Master.settings.DataRecorderDevices;
            this.drWPF.FiltersPerUnit = Master.settings.FiltersPerUnit;
        }

        /// <summary>
        /// Looks up the interpretation type of the sensor that triggered the message and hands the
        /// data to the matching `View_DataRecorder` handler, which updates the shared device
        /// dictionary. Message types not listed are ignored.
        /// </summary>
        private void OnCANMessageReceived(object sender, IntrpretedMessageEventArgs args)
        {
            InterpretedCANData data = args.Data;
            switch ((InterpretationTypes)data.SensorList[data.TriggeredSensorID].InterpretationType)
            {
                case InterpretationTypes.TMIBStatus:
                    View_DataRecorder.handleTMIBStatus(data, Master.settings.DataRecorderDevices);
                    break;
                case InterpretationTypes.CoProcessor_Status:
                    View_DataRecorder.handleCoProcessorStatus(data, Master.settings.DataRecorderDevices);
                    break;
                case InterpretationTypes.DataRecorder_Status:
                case InterpretationTypes.DataRecorder_StatusReport:
                    View_DataRecorder.handleDataRecorderStatus(data, Master.settings.DataRecorderDevices);
                    break;
                case InterpretationTypes.DataRecorder_Timestamp:
                case InterpretationTypes.TMIB_LocalTimestamp:
                    View_DataRecorder.handleDataRecorderTimestamp(data, Master.settings.DataRecorderDevices);
                    break;
            }
        }

        private void OnCommandEvent(object sender, CommandEventArgs e)
        {
            // Called from the control's event and from `deviceSettings_PropertyChanged`, so the
            // lock keeps the enqueue from overlapping the worker's dequeue or the clears on enter
            // and leave.
            lock (this.batchQueue)
                this.batchQueue.Enqueue(e as CommandEventArgs);
        }

        /// <summary>
        /// Checks cancellation on `sender`, the worker actually running this loop, so cancelling an
        /// old worker still ends its loop after the field points to a new one. Each pass first
        /// makes sure broadcasts are enabled, retrying about once a second while the map is empty.
        /// It then takes a single command only when the batch helper is idle. Exceptions are
        /// swallowed so the loop keeps running.
        /// </summary>
        private void batchBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    if (this.devicesActiveMessagesFlags.Any() == false)
                    {
                        this.EnableDeviceMessages();
                        Thread.Sleep(1000);
                        continue;
                    }

                    if (this.batchQueue.Count > 0 && !Master.BatchHelper.IsActive)
                    {
                        CommandEventArgs command;
                        lock (this.batchQueue)
                            command = this.batchQueue.Dequeue();
                        // Blocks this pass until the batch completes, so commands never overlap in
                        // the batch helper.
                        this.HandleBatchCommand(command);
                    }
                    Thread.Sleep(100);
                }
                catch { }
            }
        }

        /// <summary>
        /// Adds the command's queries to the batch, starts it, and waits until it ends or the
        /// worker is cancelled. For a single read, it decodes the query ID and passes the received
        /// value to `HandleCommandResult`. The `finally` block always refreshes the queue count and
        /// empties the batch helper, so the next command starts with no leftover queries or values.
        /// </summary>
        private void HandleBatchCommand(CommandEventArgs e)
        {
            try
            {
                var batchHelper = Master.BatchHelper;
                // Starts as true, so a `BatchCommandEventArgs` or an unrecognised argument type
                // never reaches the result callback below.
                bool isWrite = true;
                long queryID = 0;

                if (e is SingleCommandEventArgs)
                {
                    ParameterBatchHelperUtils.ParameterQueryToSend query = (e as SingleCommandEventArgs).Query;
                    // A query with `NoReadBack` true is treated as a write, and its callback is
                    // not invoked.
                    isWrite = query.NoReadBack;
                    queryID = query.QueryID;
                    batchHelper.AddToBatch(query);
                }
                else if (e is SingleUATCommandEventArgs)
                {
                    ParameterBatchHelperUtils.UATParameterQueryToSend query = (e as SingleUATCommandEventArgs).Query;
                    isWrite = query.NoReadBack;
                    queryID = query.QueryID;
                    batchHelper.AddToBatch(query);
                }
                else if (e is BatchCommandEventArgs)
                {
                    BatchCommandEventArgs batchQueryEvent = e as BatchCommandEventArgs;
                    foreach (var query in batchQueryEvent.Querys)
                        batchHelper.AddToBatch(query);

                    foreach (var query in batchQueryEvent.UATQuerys)
                        batchHelper.AddToBatch(query);
                }

                batchHelper.StartBatch(true);

                while (batchHelper.IsActive && !this.batchBackgroundWorker.CancellationPending)
                {
                    Thread.Sleep(50);
                }
                // Runs after the wait, whether the batch finished or cancellation ended the wait.
                batchHelper.CheckForMissingParameter();

                if (e.HandleCommandResult != null && !isWrite)
                {
                    int actionCode, UID, parNr, instance;
                    object o = null;
                    ParameterBatchHelperUtils.ParameterQueryToSend.GetActionAndParNrFromQueryID(queryID, out actionCode, out UID, out parNr, out instance);
                    // 0x104 is 260 in decimal, the same value passed to every UAT query in this
                    // file. Codes at or above it are read from the UAT received values, and lower
                    // ones from the plain parameter values.
                    if (actionCode >= 0x104)
                    {
                        batchHelper.GetReceivedUATParameterValue(actionCode, UID, parNr, instance, ref o);
                    }
                    else
                    {
                        batchHelper.GetReceivedParameterValue(actionCode, UID, parNr, instance, ref o);
                    }
                    e.HandleCommandResult(o);
                }
            }
            finally
            {
                this.updateOutputQueueCount();
                Master.BatchHelper.ResetBatch();
                Master.BatchHelper.clearReceivedParameterList();
            }
        }

        /// <summary>
        /// When a device other than a `CoProcessor` becomes alive with no timeout yet (-1) and no
        /// request in flight, a read at 260/0x26 is queued. Its result becomes the timeout in ms
        /// with integer division. For example, 7 gives (3 + 1) * 1000 = 4000, and 10 gives (5 + 1)
        /// * 1000 = 6000.
        /// </summary>
        private void deviceSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsAlive")
            {
                var device = sender as DataRecorderDevice;
                if (device != null && device.IsAlive && device.UnitType != UnitType.CoProcessor &&
                    device.IsAliveTimeout == -1 && device.TimeOutRequestActive == false)
                {
                    // Set before queuing, so further `IsAlive` changes do not queue a second
                    // request while this one is pending.
                    device.TimeOutRequestActive = true;
                    var commandEvent = new SingleUATCommandEventArgs(device.CoProcessorID, device.BusNr, 260, 0x26, 1, ReadWriteModes.ReadOnly, false);
                    // Runs on the worker thread inside `HandleBatchCommand`, and only if the
                    // query's `NoReadBack` is false.
                    commandEvent.HandleCommandResult += (o) =>
                    {
                        try
                        {
                            device.IsAliveTimeout = (Convert.ToInt32(o) / 2 + 1) * 1000;
                        }
                        catch { }
                        // Cleared outside the try, so a result that cannot be converted still
                        // allows a new request. The timeout then stays at -1.
                        device.TimeOutRequestActive = false;
                    };
                    this.OnCommandEvent(this, commandEvent);
                }
            }
            if (e.PropertyName == "IsRecordingPending" || e.PropertyName == "IsPlayingPending")
            {
                var device = sender as DataRecorderDevice;
                if (device != null)
                {
                    // Each change event calls `StartWait` while either action is pending and
                    // `EndWait` once neither is, based on the combined state at that moment.
                    if (device.IsPlayingPending || device.IsRecordingPending)
                    {
                        // `BeginInvoke` queues the call on the page's dispatcher and returns
                        // without waiting.
                        Dispatcher.BeginInvoke(new Action(AppHelpers.StartWait));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(AppHelpers.EndWait));
                    }
                }
            }
        }

        private void updateOutputQueueCount()
        {
            // The count is read when the dispatcher runs this action, not at the time of the call.
            this.drWPF.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.drWPF.OutputQueueCount = this.batchQueue.Count;
            }));
        }
    }
    #endregion Data Recorder Tool

    #region Data Recorder Tool implementations

    /// <summary>
    /// Hidden in installation mode and otherwise uses the base status. In installation mode its
    /// buddy is `IWSensors_Installation`.
    /// </summary>
    public class TWDataRecorder_Maintenance : TWDataRecorder
    {
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is InstallationMode) return typeof(IWSensors_Installation);
            else return null;
        }
        
        public TWDataRecorder_Maintenance(View_TMEMConfigurator Master) : base(Master) { }
        public override NavigationStatus Status
        {
            get
            {
                if (((Wizard)(this.Root)).ConfigMode is InstallationMode)
                {
                    return NavigationStatus.Hidden;
                }
                else
                {
                    return base.Status;
                }
            }
        }
    }

    /// <summary>
    /// Always hidden from navigation. In tools mode its buddy is the maintenance page.
    /// </summary>
    public class TWDataRecorder_Installation : TWDataRecorder
    {
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is ToolsMode) return typeof(TWDataRecorder_Maintenance);
            else return null;
        }
        public TWDataRecorder_Installation(View_TMEMConfigurator Master) : base(Master) { }
        public override NavigationStatus Status
        {
            get
            {
                return NavigationStatus.Hidden;
            }
        }
    }
    #endregion Data Recorder Tool implementations
}
