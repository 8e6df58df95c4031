/*
 * Shows the state of data recorder units (coprocessors and TMIBs) in an MDI child form and
 * forwards commands to the hardware. When a new CAN spec arrives, the input sink rebuilds the
 * shared device dictionary in the settings. Later frames update device fill level, recording
 * state, timestamps and alive ticks through the static handlers. Commands from the form, and the
 * alive-timeout query, go into a locked queue. A background worker, started once the form is
 * shown, feeds that queue one entry at a time into the hardware manager's parameter batch helper.
 * A one-second dispatcher timer forces device refreshes, and Dispose tears everything down in the
 * reverse order.
 */
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.RALBETOCommand;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace SmartFrame.Modules.View.DataRecorder
{
#region Plugin
    /// <summary>
    /// Plugin to display a Datarecorder in the SmartFrame mainwindow (a MDI child window)
    /// </summary>
    public class View_DataRecorder : ViewModule
    {
        /// <summary>
        /// SMSDeviceManager abstraction 
        /// </summary>
        private SMSDeviceManager hwManager;

        /// <summary>
        /// Settings
        /// </summary>
        private DataRecorderSettings settings;


        /// <summary>
        /// Resolves the manager through CommanderUtil.EnsureHWManager, which receives commandOutput
        /// and the cached field by ref. It returns null whenever that call reports failure, so
        /// every caller has to allow for a missing manager.
        /// </summary>
        internal SMSDeviceManager HWManager
        {
            get
            {
                if (!CommanderUtil.EnsureHWManager(commandOutput, ref hwManager))
                    return null;

                return hwManager;
            }
        }

        /// <summary>
        /// The null-conditional chain yields null when there is no manager or no status batch. The
        /// batch worker calls every member through ?. for this reason, so a missing helper makes
        /// those calls do nothing instead of throwing.
        /// </summary>
        internal ParameterBatchHelper BatchHelper
        {
            get { return HWManager?.StatusBatch?.BatchHelper; }
        }

        public override object Settings
        {
            get { return settings; }
            // Detaches the old settings before attaching the new ones, so events from a replaced
            // settings object no longer reach the form. Assigning null, as Dispose does, clears
            // the title, the filters and the device list on the form.
            set
            {
                // Deserialisation of settings
                if (settings != null)
                {
                    settings.PropertyChanged -= settings_PropertyChanged;
                    disposeDeviceAttachment(settings.Devices);
                    if (Form != null)
                    {
                        Form.Text = "";
                        Form.setFilterSettings(null);
                        Form.setDevices(null);
                    }
                }
                // Because of the 'as' cast, an object of any other type is treated like null and
                // leaves the module with no settings.
                settings = value as DataRecorderSettings;
                if (settings != null)
                {
                    settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);
                    foreach (DataRecorderDevice device in settings.Devices.Values)
                    {
                        // The handler is removed before it is added, so a device that is already
                        // subscribed does not end up with two handlers and fire twice.
                        device.PropertyChanged -= deviceSettings_PropertyChanged;
                        device.PropertyChanged += deviceSettings_PropertyChanged;
                    }
                    if (Form != null)
                    {
                        Form.Text = settings.Name;
                        Form.setFilterSettings(settings.FiltersPerUnit);
                        Form.setDevices(settings.Devices);
                    }
                }
            }
        }

        /// <summary>
        /// Null until the base window is a DataRecorderForm, which is why the settings setter
        /// checks it before use.
        /// </summary>
        private DataRecorderForm Form { get { return window as DataRecorderForm; } }

        /// <summary>
        /// Interface for input from the AnalyserManager Plugin
        /// </summary>
        private TDataSink<InterpretedCANData> dataInterface = new TDataSink<InterpretedCANData>();
        /// <summary>
        /// Interface for commands to the vehicle
        /// </summary>
        private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();

        /// <summary>
        /// Backgroundworker for a cyclic pull of signals if a transmission is required.
        /// </summary>
        private BackgroundWorker batchBackgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Queue of all incomming commands
        /// </summary>
        private Queue<CommandEventArgs> batchQueue = new Queue<CommandEventArgs>();

        /// <summary>
        /// Timer for cyclic screen refresh.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();

        #endregion

        /// <summary>
        /// Wires the form's command event into the batch queue. Starting the worker is deferred to
        /// the form's Shown event, but the refresh timer starts at once with a 1000 ms interval. A
        /// DispatcherTimer ticks on the thread that created it.
        /// </summary>
        public View_DataRecorder()
            : base(new SmartFrame.Modules.View.DataRecorder.DataRecorderForm())
        {
            Form.CommandEvent += OnCommandEvent;

            batchBackgroundWorker.DoWork += batchBackgroundWorkerDoWork;
            // Required for the CancelAsync call in Dispose. BackgroundWorker throws
            // InvalidOperationException on CancelAsync when cancellation support is off.
            batchBackgroundWorker.WorkerSupportsCancellation = true;

            Form.Shown += OnFormShown;

            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(1000);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Input is unsubscribed first so no new frames arrive during teardown. Next the worker is
        /// stopped and the timer is halted. Setting Settings to null then detaches the device
        /// handlers and clears the form. The form is disposed last.
        /// </summary>
        public override void Dispose()
        {
            dataInterface.GotNewDataEvent -= dataInterface_GotNewDataEvent;
            if (batchBackgroundWorker != null)
            {
                if (batchBackgroundWorker.IsBusy)
                    batchBackgroundWorker.CancelAsync();
                // Polls every 20 ms until the worker has left its loop. DoEvents keeps processing
                // window messages while this thread waits for the worker.
                while (batchBackgroundWorker.IsBusy)
                {
                    System.Threading.Thread.Sleep(20);
                    System.Windows.Forms.Application.DoEvents();
                }
                batchBackgroundWorker.DoWork -= batchBackgroundWorkerDoWork;
                batchBackgroundWorker = null;
            }
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer.Tick -= DispatcherTimer_Tick;
                dispatcherTimer = null;
            }
            Settings = null;
            if (Form != null)
            {
                Form.CommandEvent -= OnCommandEvent;
                Form.Shown -= OnFormShown;
                if (!Form.IsDisposed)
                    Form.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Only unhooks the change handlers. The devices stay in the dictionary.
        /// </summary>
        private void disposeDeviceAttachment(ObservableDictionary<int, DataRecorderDevice> devices)
        {
            foreach (DataRecorderDevice device in devices.Values)
            {
                device.PropertyChanged -= deviceSettings_PropertyChanged;
            }
        }

        #region SmartFrameModule members

        /// <summary>
        /// Deferred init.
        /// </summary>
        /// <returns>True if successfull.</returns>
        public override bool InitModulePrerequisite()
        {
            // SetConnections is called only when a new commander connection was actually created.
            if (checkAddCommanderConnections())
                ModuleManager.Instance.SetConnections();

            return base.InitModulePrerequisite();
        }

        /// <summary>
        /// Check if a commander is prensent. If true create a connection to the commander.
        /// </summary>
        /// <returns>True if connection has been added.</returns>
        private bool checkAddCommanderConnections()
        {
            // The commander's InterfaceInfoList and its DataInterfaces are walked by the same
            // index, so entry i of one is taken to describe entry i of the other. This module's
            // end of the connection is InterfaceInfoList[1]. CreateDataInterfaces adds
            // commandOutput as the second interface.
            ModuleManager mm = ModuleManager.Instance;
            IOModule commander = mm.FindLoadedModule(typeof(IDataProCommander)) as IOModule;
            if (commander == null)
                return false;

            // If the commander's settings are not IOModuleSettings, this is null and the loop
            // below throws.
            IOModuleSettings otherIOModuleSettings = commander.Settings as IOModuleSettings;

            for (int i = 0; i < otherIOModuleSettings.InterfaceInfoList.Count; i++)
            {
                DataInterfaceInfo dataInterfaceInfo = otherIOModuleSettings.InterfaceInfoList[i];
                if (commander.DataInterfaces[i] is TDataSink<SFCommand>)
                {
                    if (mm.FindConnection(settings.InterfaceInfoList[1].ID, dataInterfaceInfo.ID) == null &&
                        mm.Connect(settings.InterfaceInfoList[1].ID, dataInterfaceInfo.ID) != null)
                        return true;

                    // Only the first SFCommand sink is considered. If a connection already exists,
                    // or Connect returns null, the method reports false.
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the UI with new data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void UpdateUI(object sender, DataEventArgs e)
        {
        }

        /// <summary>
        /// Creates all IO-Interfaces of this module
        /// </summary>
        public override void CreateDataInterfaces()
        {
            // The order of the two Add calls fixes the indexes: dataInterface is 0 and
            // commandOutput is 1. The sink buffers at most 20 entries.
            string moduleAlias = GetType().Name;
            dataInterface.module = moduleAlias;
            dataInterface.MaxBufferSize = 20;
            this.dataInterfaces.Add(dataInterface);
            dataInterface.GotNewDataEvent += new NewDataEventHandler(dataInterface_GotNewDataEvent);

            this.dataInterfaces.Add(commandOutput);
        }

        /// <summary>
        /// Create the menuitems of this plugin
        /// </summary>
        protected override void CreateMenuItemList()
        {
            // Builds a single menu item, tagged for the View / ViewInterpreted menu. No text or
            // click handler is set here.
            tsmiList = new List<ToolStripMenuItem>();
            ToolStripMenuItem tsmi;

            tsmi = new ToolStripMenuItem();
            tsmi.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewInterpreted, 0);
            tsmiList.Add(tsmi);
        }
        #endregion

        /// <summary>
        /// Eventhandling for a change on the settings
        /// </summary>
        /// <param name="sender">settings</param>
        /// <param name="e"></param>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name, FiltersPerUnit and IsCustomFilterEnabled are forwarded to the form. Other
            // property names are ignored.
            if (e.PropertyName == "Name")
                Form.Text = settings.Name;
            else if (e.PropertyName == "FiltersPerUnit")
                Form.setFilterSettings(settings.FiltersPerUnit);
            else if (e.PropertyName == "IsCustomFilterEnabled")
                Form.setCustomFilterEnabled(settings.IsCustomFilterEnabled);
        }

        /// <summary>
        /// Eventhandling for a change on the settings for one particular channel
        /// </summary>
        /// <param name="sender">Channel settings</param>
        /// <param name="e"></param>
        private void deviceSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When a non-TMIB device turns alive while its timeout is still unknown (-1), a
            // read-only UAT query is queued to learn the timeout. TimeOutRequestActive stops
            // repeated IsAlive changes from queuing duplicate queries while one is outstanding.
            if (e.PropertyName == "IsAlive")
            {
                DataRecorderDevice device = sender as DataRecorderDevice;
                if (device != null && device.IsAlive && device.UnitType != UnitType.TMIB &&
                    device.IsAliveTimeout == -1 && !device.TimeOutRequestActive)
                {
                    device.TimeOutRequestActive = true;
                    CommandEventArgs timeObj = new SingleUATCommandEventArgs(device.CoProcessorID,
                        device.BusNr, 260, 38,
                            1, ReadWriteModes.ReadOnly, false);
                    timeObj.HandleCommandResult += delegate (object o)
                    {
                        try
                        {
                            // Integer arithmetic: a reply of 10 gives (5+1)*1000 = 6000, and a
                            // reply of 11 also gives 6000. A value that cannot be converted is
                            // swallowed, so IsAliveTimeout stays -1.
                            device.IsAliveTimeout = (Convert.ToInt32(o) / 2 + 1) * 1000;
                        }
                        catch { }
                        // The flag is cleared outside the try. A failed conversion therefore does
                        // not block a later request while the timeout is still -1.
                        device.TimeOutRequestActive = false;
                    };
                    // Goes through the same queue as form commands. The result delegate is invoked
                    // later by the batch worker on its own thread.
                    OnCommandEvent(this, timeObj);
                }
            }
            else if (e.PropertyName == "IsRecordingPending" || e.PropertyName == "IsPlayingPending")
            {
                DataRecorderDevice device = sender as DataRecorderDevice;
                if (device != null)
                {
                    // Invoke runs the cursor change on the form's thread and blocks until it
                    // completes. The wait cursor shows while either recording or playing is
                    // pending.
                    Form.Invoke(new System.Action(() =>
                    {
                        Form.Cursor = device.IsPlayingPending || device.IsRecordingPending ?
                            Cursors.WaitCursor : Cursors.Default;
                    }));
                }
            }
        }

        /// <summary>
        /// Eventhandling to stock a command event on the queue for the batch job.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Command arguments</param>
        private void OnCommandEvent(object sender, CommandEventArgs e)
        {
            // The count is read inside the lock, so the number shown matches the queue right after
            // this enqueue.
            int count;
            lock (batchQueue)
            {
                batchQueue.Enqueue(e);
                count = batchQueue.Count;
            }
            Form.setOutputQueueCount(count);
        }

        /// <summary>
        /// Start the backgroundworker after form was shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormShown(object sender, EventArgs e)
        {
            // The worker starts only after the window is visible, which gives
            // Form.setOutputQueueCount a shown form to update.
            batchBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Periodic update of certain values such as receive-counters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Guards the time before settings are assigned and after Dispose has set them to null.
            if (settings == null || settings.Devices == null)
                return;

            foreach (DataRecorderDevice device in settings.Devices.Values)
            {
                device.forceUpdate();
            }
        }

        /// <summary>
        /// New Smsdata signal for state of the data recorder (version 01.00.00 and later)
        /// </summary>
        /// <param name="sender">Data</param>
        /// <param name="e"></param>
        private void dataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // A NewCANSpecLoaded event rebuilds the device list. A NewData event is dispatched on
            // the interpretation type of the sensor that triggered the frame. A TriggeredSensorID
            // below 0 means no triggered sensor, and the frame is ignored. The state and timestamp
            // frames of coprocessors and TMIBs share a handler per kind.
            if (e.SyncType == SyncType.NewCANSpecLoaded && e.NewData is InterpretedCANData)
            {
                InterpretedCANData canData = e.NewData as InterpretedCANData;
                handleNewCANSpec(canData);
            }
            else if (e.SyncType == SyncType.NewData && e.NewData is InterpretedCANData)
            {
                InterpretedCANData canData = e.NewData as InterpretedCANData;
                if (canData.TriggeredSensorID >= 0)
                {
                    switch (canData.SensorList[canData.TriggeredSensorID].InterpretationType)
                    {
                        case (short)InterpretationTypes.BumperConfig:
                            handleBumperMessage(canData, settings.Devices);
                            break;
                        case (short)InterpretationTypes.TMIBStatus:
                            handleTMIBStatus(canData, settings.Devices);
                            break;
                        case (short)InterpretationTypes.CoProcessorStatus:
                            handleCoProcessorStatus(canData, settings.Devices);
                            break;
                        case (short)InterpretationTypes.DataRecorderState:
                        case (short)InterpretationTypes.TMIBStatusState:
                            handleDataRecorderStatus(canData, settings.Devices);
                            break;
                        case (short)InterpretationTypes.DataRecorderTimestamp:
                        case (short)InterpretationTypes.TMIBStatusTimestamp:
                            handleDataRecorderTimestamp(canData, settings.Devices);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds settings.Devices from the sensors in the new spec. BumperConfig sensors become
        /// coprocessor devices and TMIBStatus sensors become TMIB devices. Existing entries with
        /// the same key are kept and updated, and keys missing from the spec are removed. The
        /// form's device list is cleared first and set again at the end, so the form is not bound
        /// to the dictionary while it changes.
        /// </summary>
        private void handleNewCANSpec(InterpretedCANData canData)
        {
            if (canData == null || canData.SensorList == null)
                return;

            IEnumerable<Sensor> coProcessors = from c in canData.SensorList
                                               where c.InterpretationType == (int)InterpretationTypes.BumperConfig
                                               select c;

            IEnumerable<Sensor> tmibList = from t in canData.SensorList
                                           where t.InterpretationType == (int)InterpretationTypes.TMIBStatus
                                           select t;

            List<int> deviceKeys = new List<int>();

            // CoProcessors will be managed
            Form.setDevices(null);
            // Sensors whose name yields key -1 are skipped.
            foreach (Sensor sensor in coProcessors)
            {
                int key = Helper.getSensorKeyFromMessageName(sensor.SensorName);
                if (key != -1)
                {
                    if (!settings.Devices.ContainsKey(key))
                    {
                        // Without a usable device the ID defaults to 52. Otherwise it is one more
                        // than the highest CoProcessorID on the same bus: IDs 52 and 53 on bus 1
                        // give 54. If no device is on that bus, Max over the empty sequence throws
                        // InvalidOperationException, the catch swallows it, and 52 stays.
                        int newID = 52;
                        if (0 < settings.Devices.Count)
                        {
                            try
                            {
                                newID = settings.Devices.Values.Where((a) => a.BusNr == sensor.BusNr).Max((b) => b.CoProcessorID) + 1;
                            }
                            catch { }
                        }
                        
                        DataRecorderDevice device = new DataRecorderDevice()
                        {
                            Key = key,
                            CoProcessorID = newID
                        };
                        settings.Devices.Add(key, device);
                        device.PropertyChanged += deviceSettings_PropertyChanged;
                    }

                    // deviceKeys collects every key present in the new spec, and the cleanup below
                    // uses it. Two sensors with the same key are counted once.
                    if (!deviceKeys.Contains(key))
                        deviceKeys.Add(key);
                    DataRecorderDevice settingsDevice = settings.Devices[key];
                    // The coprocessor's DeviceID is reset to -1 here. handleBumperMessage fills it
                    // in later from the ident of the bumper configuration frame.
                    settingsDevice.DeviceID = -1;
                    settingsDevice.BusNr = sensor.BusNr;
                }
            }

            // TMIBs will be managed
            foreach (Sensor sensor in tmibList)
            {
                int key = Helper.getSensorKeyFromMessageName(sensor.SensorName);
                if (key != -1)
                {
                    if (!settings.Devices.ContainsKey(key))
                    {
                        DataRecorderDevice device = new DataRecorderDevice()
                        {
                            Key = key
                        };
                        device.PropertyChanged += deviceSettings_PropertyChanged;
                        device.UnitType = UnitType.TMIB;
                        settings.Devices.Add(key, device);
                    } 

                    if (!deviceKeys.Contains(key))
                        deviceKeys.Add(key);
                    DataRecorderDevice settingsDevice = settings.Devices[key];
                    // For TMIBs, DeviceID and CoProcessorID both equal the key. handleTMIBStatus
                    // matches on DeviceID, and the state and timestamp handlers match on
                    // CoProcessorID.
                    settingsDevice.DeviceID = key;
                    settingsDevice.CoProcessorID = settingsDevice.DeviceID;
                    settingsDevice.BusNr = sensor.BusNr;
                }
            }

            // Unused devices will be removed
            foreach (KeyValuePair<int, DataRecorderDevice> device in settings.Devices.Where(
                (a)=> !deviceKeys.Contains(a.Key)).ToList<KeyValuePair<int, DataRecorderDevice>>())
            {
                device.Value.PropertyChanged -= deviceSettings_PropertyChanged;
                settings.Devices.Remove(device);
            }
            Form.setDevices(settings.Devices);
        }

        /// <summary>
        /// Runs until cancelled. It idles in 100 ms steps while the queue is empty, a batch is
        /// active, or the controller is not monitoring. Otherwise it dequeues one entry, adds its
        /// queries to the batch helper, and starts the batch. It waits until the batch finishes or
        /// cancellation is requested, then checks for missing parameters. If a reply is expected,
        /// it reads the value back and hands it to the entry's result delegate.
        /// </summary>
        private void batchBackgroundWorkerDoWork(object sender, DoWorkEventArgs args)
        {
            while (!batchBackgroundWorker.CancellationPending)
            {
                try
                {
                    if (batchQueue.Count == 0 || (BatchHelper?.IsActive ?? false) || !Controller.Instance.Monitoring)
                    {
                        // A continue here still runs the finally block. So every idle poll also
                        // refreshes the queue count and resets and clears the batch helper.
                        Thread.Sleep(100);
                        continue;
                    }

                    CommandEventArgs queueEntry;
                    lock (batchQueue)
                        queueEntry = batchQueue.Dequeue();
                    // A batch entry keeps noReadBack true. Only a single UAT query can deliver a
                    // value to HandleCommandResult.
                    bool noReadBack = true;
                    long queryID = 0;
                    if (queueEntry is SingleUATCommandEventArgs)
                    {
                        var query = (queueEntry as SingleUATCommandEventArgs).Query;
                        noReadBack = query.NoReadBack;
                        queryID = query.QueryID;
                        BatchHelper?.AddToBatch(query);
                    }
                    else if (queueEntry is BatchCommandEventArgs)
                    {
                        var batchArgs = (queueEntry as BatchCommandEventArgs);
                        foreach (var query in batchArgs.Querys)
                        {
                            BatchHelper?.AddToBatch(query);
                        }
                        foreach (var query in batchArgs.UATQuerys)
                        {
                            BatchHelper?.AddToBatch(query);
                        }
                    }

                    BatchHelper?.StartBatch(true);
                    while (BatchHelper?.IsActive ?? false)
                    {
                        if (batchBackgroundWorker.CancellationPending)
                            break;
                        Thread.Sleep(10);
                    }

                    BatchHelper?.CheckForMissingParameter();

                    if (queueEntry.HandleCommandResult != null && !noReadBack)
                    {
                        object result = null;
                        int actionID = 0, coPro = 0, paraID = 0, busNr = 0;
                        // Splits the stored QueryID back into bus, coprocessor, action and
                        // parameter numbers so the matching received value can be looked up.
                        ParameterBatchHelperUtils.ParameterQueryToSend.GetActionAndParNrFromQueryID(queryID, out busNr,
                            out coPro, out actionID, out paraID);

                        // Action numbers of 260 and above are read from the UAT parameter store,
                        // and lower ones from the regular parameter store.
                        if(actionID >= 260)
                            BatchHelper?.GetReceivedUATParameterValue(busNr, coPro, actionID, paraID, ref result);
                        else
                            BatchHelper?.GetReceivedParameterValue(busNr, coPro, actionID, paraID, ref result);
                        // The delegate runs on the worker thread, not the UI thread.
                        queueEntry.HandleCommandResult(result);
                    }

                    // Pauses 100 ms between two queue entries.
                    Thread.Sleep(100);
                }
                finally
                {
                    // The queue count is refreshed, and the helper is reset and cleared after
                    // every iteration, so no batch state or received values carry over to the next
                    // entry.
                    Form.setOutputQueueCount(batchQueue.Count);
                    BatchHelper?.ResetBatch();
                    BatchHelper?.ClearAllReceivedParameter();
                }
            }
        }

        /// <summary>
        /// Retrieves the bumper addresination
        /// </summary>
        /// <param name="canData"></param>
        /// <param name="devices"></param>
        public static void handleBumperMessage(InterpretedCANData canData, ObservableDictionary<int, DataRecorderDevice> devices)
        {
            // Returns early on missing data, on an index past the end of the sensor list, or on a
            // frame that is not a bumper configuration.
            if (canData == null || canData.SensorList == null || canData.SensorList.Count <= canData.TriggeredSensorID ||
                canData.SensorList[canData.TriggeredSensorID].InterpretationType !=
                    (int)InterpretationTypes.BumperConfig)
                return;

            int key = Helper.getSensorKeyFromMessageName(canData.SensorList[canData.TriggeredSensorID].SensorName);
            // The device ID comes from the frame ident in unsigned arithmetic: ident 1408 gives
            // (1408-1280)/128 = 1, and ident 1535 also gives 1.
            uint ident = (canData.TriggerdCANFrame.Ident - 1280u) / 0x80;
            // Only devices already created by handleNewCANSpec are updated. An unknown key is
            // ignored.
            if (devices.ContainsKey(key))
                devices[key].DeviceID = (int)ident;
        }

        /// <summary>
        /// Retrieve the status information for one TMIB
        /// </summary>
        /// <param name="canData"></param>
        /// <param name="devices"></param>
        public static void handleTMIBStatus(InterpretedCANData canData, ObservableDictionary<int, DataRecorderDevice> devices)
        {
            // Reads the TMIB_ID signal, using -1 when it is absent. It refreshes the alive tick of
            // the first device with that DeviceID on the frame's CAN bus. Any exception, such as a
            // bad sensor index, is swallowed, and the frame then changes nothing.
            int tmibID;
            if (canData == null)
                return;

            try
            {
                Sensor sensor = canData.SensorList[canData.TriggeredSensorID];
                tmibID = Convert.ToInt32(
                    InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "TMIB_ID" }) ?? -1);
                devices.Values.FirstOrDefault((a) =>
                {
                    return a.DeviceID == tmibID && a.BusNr == canData.TriggerdCANFrame.CAN;
                })?.updateTick();
            }
            catch { }
        }

        /// <summary>
        /// Retrieves the status information for one CoProcessor
        /// </summary>
        /// <param name="canData"></param>
        /// <param name="devices"></param>
        public static void handleCoProcessorStatus(InterpretedCANData canData,
            ObservableDictionary<int, DataRecorderDevice> devices)
        {
            // Reads Coprocessor_ID, using -1 when it is absent. The alive tick is refreshed only
            // when exactly one device on the frame's bus has that CoProcessorID. Exceptions are
            // swallowed.
            if (canData == null)
                return;
            try
            {
                Sensor sensor = canData.SensorList[canData.TriggeredSensorID];
                int coProcessorID = Convert.ToInt32(
                    InterpretedCANData.GetSignalValue(
                        sensor.ControlSignals, new string[] { "Coprocessor_ID" }) ?? -1);
                FindMatchingDevice(devices, canData.TriggerdCANFrame.CAN, coProcessorID)?.updateTick();
            }
            catch { }
        }

        /// <summary>
        /// Retrieves the status of the datarecorder for the given bus and coprocessor
        /// </summary>
        /// <param name="canData"></param>
        /// <param name="devices"></param>
        public static void handleDataRecorderStatus(InterpretedCANData canData,
            ObservableDictionary<int, DataRecorderDevice> devices)
        {
            // Maps both ident ranges onto coprocessor IDs 48 to 55: ident 1843 gives 1843-1792 =
            // 51, and ident 1075 gives 1075-1024 = 51. An ident outside both ranges keeps -1, so
            // only a device whose CoProcessorID is -1 could match.
            if (canData == null)
                return;

            Sensor sensor = canData.SensorList[canData.TriggeredSensorID];
            int bus = canData.TriggerdCANFrame.CAN;
            int ident = (int)canData.TriggerdCANFrame.Ident;
            int coProcessorID = -1;
            if (ident >= 1840 && ident <= 1847)
                coProcessorID = ident - 1792;
            else if (ident >= 1072 && ident <= 1079)
                coProcessorID = ident - 1024;
            // Numeric values default to 0 and flags to null. If a conversion throws partway
            // through, values read before it are kept and the rest stay at their defaults.
            int fillLevel = 0, recordingState = 0, saveBlockIndex = 0, saveBlockAddress = 0,
                playBlockIndex = 0, playBlockAddress = 0;
            bool? autoStart = null, recordTimestamp = null, endlessLoop = null;
            try
            {
                // Each lookup is given a CoPro and a TMIB signal name, so one handler serves both
                // kinds of state frame.
                fillLevel = Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_FillLevel", "TMIB_DataRec_FillLevel" }));
                recordingState = Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_State", "TMIB_DataRec_State" }));
                saveBlockIndex = Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_SaveBlockIndex", "TMIB_DataRec_SaveBlockIndex" }));
                saveBlockAddress = Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_SaveBlockAddress", "TMIB_DataRec_SaveBlockAddress" }));
                playBlockIndex = Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_PlayBlockIndex", "TMIB_DataRec_PlayBlockIndex" }));
                playBlockAddress = Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_PlayBlockAddress", "TMIB_DataRec_PlayBlockAddress" }));
                Signal signalDummy = InterpretedCANData.GetSignal(sensor.ControlSignals, new string[] {
                    "CoPro_DataRec_RecordTimestamp", "TMIB_DataRec_RecordTimestamp" });
                // A flag stays null when its signal is missing and is true only for a raw value of
                // 1.
                if (signalDummy != null)
                    recordTimestamp = 1 == Convert.ToInt32(signalDummy.Value);
                signalDummy = InterpretedCANData.GetSignal(sensor.ControlSignals, new string[] {
                    "CoPro_DataRec_AutoSave", "TMIB_DataRec_AutoSave" });
                if (signalDummy != null)
                    autoStart = 1 == Convert.ToInt32(signalDummy.Value);
                signalDummy = InterpretedCANData.GetSignal(sensor.ControlSignals, new string[] {
                    "CoPro_DataRec_EndlessLoop", "TMIB_DataRec_EndlessLoop" });
                if (signalDummy != null)
                    endlessLoop = 1 == Convert.ToInt32(signalDummy.Value);
            }
            catch { }

            DataRecorderDevice device = FindMatchingDevice(devices, bus, coProcessorID);
            if (device != null)
            {
                RectangleStates recorderState;
                // States 0 to 4 map to black, red, dark green, yellow and blue, and any other
                // value maps to None. Only state 1 counts as recording and only state 2 as
                // playing.
                switch (recordingState)
                {
                    case 0: recorderState = RectangleStates.Black; break;
                    case 1: recorderState = RectangleStates.Red; break;
                    case 2: recorderState = RectangleStates.DarkGreen; break;
                    case 3: recorderState = RectangleStates.Yellow; break;
                    case 4: recorderState = RectangleStates.Blue; break;
                    default: recorderState = RectangleStates.None; break;
                }
                device.CurrentState = recorderState;
                device.FillLevel = fillLevel;
                device.IsRecording = recordingState == 1;
                device.IsPlaying = recordingState == 2;
                device.SaveBlockIndex = saveBlockIndex;
                device.SaveBlockAddress = saveBlockAddress;
                device.PlayBlockIndex = playBlockIndex;
                device.PlayBlockAddress = playBlockAddress;
                device.IsAutostartSet = autoStart;
                device.IsEndlessLoopSet = endlessLoop;
                device.IsRecordTimestampSet = recordTimestamp;
                
                // A pending record request ends once recording is reported. A pending play request
                // ends once playing is reported, or when save block address plus index is 0, e.g.
                // address 0 and index 0. deviceSettings_PropertyChanged handles property changes
                // named IsRecordingPending and IsPlayingPending by setting the form cursor.
                if (device.IsRecording)
                    device.IsRecordingPending = false;
                if (device.IsPlaying || device.SaveBlockAddress + device.SaveBlockIndex == 0)
                    device.IsPlayingPending = false;

                // Among the shown handlers, only this one refreshes the recorder tick in addition
                // to the general alive tick.
                device.updateTick();
                device.updateRecorderTick();
            }
        }

        /// <summary>
        /// Retrieves the current timestamp for the given bus and coprocessor
        /// </summary>
        /// <param name="canData"></param>
        /// <param name="devices"></param>
        public static void handleDataRecorderTimestamp(InterpretedCANData canData,
            ObservableDictionary<int, DataRecorderDevice> devices)
        {
            // Uses the same ident-to-coprocessor mapping as handleDataRecorderStatus. The
            // timestamp stays 0 when its conversion throws.
            if (canData == null)
                return;

            Sensor sensor = canData.SensorList[canData.TriggeredSensorID];
            int bus = canData.TriggerdCANFrame.CAN;
            int ident = (int)canData.TriggerdCANFrame.Ident;
            int coProcessorID = -1;
            if (ident >= 1840 && ident <= 1847)
                coProcessorID = ident - 1792;
            else if (ident >= 1072 && ident <= 1079)
                coProcessorID = ident - 1024;

            int timestamp = 0;

            try
            {
                Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_CANIdent", "TMIB_DataRec_CANIdent" }) ?? -1);

                timestamp = Convert.ToInt32(InterpretedCANData.GetSignalValue(
                    sensor.ControlSignals, new string[] { "CoPro_DataRec_Timestamp", "TMIB_DataRec_Timestamp" }));

            }
            catch { }

            // Only an unambiguous bus and coprocessor match receives the timestamp.
            DataRecorderDevice device = FindMatchingDevice(devices, bus, coProcessorID);
            if (device != null)
            {
                device.CurrentTimeAsTimestamp = timestamp;
                device.updateTick();
            }
        }

        /// <summary>
        /// Returns a device only when exactly one entry has the given bus and coprocessor ID. With
        /// zero matches, or with two devices on bus 1 that both carry ID 52, it returns null and
        /// the caller updates nothing.
        /// </summary>
        private static DataRecorderDevice FindMatchingDevice(ObservableDictionary<int, DataRecorderDevice> source, int bus, int coProcessorID)
        {
            List<DataRecorderDevice> devMatch = source.Values.Where((a) =>
            {
                return a.BusNr == bus && a.CoProcessorID == coProcessorID;
            }).ToList();

            if (devMatch.Count == 1)
                return devMatch[0];

            return null;
        }
    }
}
