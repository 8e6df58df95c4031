/*
 * Keeps a table of position entries for the CAN sensors that the bumper-type spec entries
 * describe, and shows them in a form. Incoming InterpretedCANData drives the table: a new CAN spec
 * rebuilds it, and live messages fill in sensor IDs, orientation values and coprocessor status
 * flags. Form buttons send UAT commands back out through the command output. Those commands are
 * sent by the hardware manager's batch helper, which is resolved through that output. A single
 * module-wide calibration flag is set by the button handlers and read by the status handler, which
 * ends the calibration once the device reports that it is calibrated or that its buffer is full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System.Windows;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.DataPro.Commander;

namespace SmartFrame.Modules.View.Sensor3DPosition
{
    public class View_Sensor3DPosition : ViewModule
    {
        private ObservableDictionary<int, Sensor3DPosition> sensor3DPositionList = new ObservableDictionary<int, Sensor3DPosition>();
        private TDataSink<InterpretedCANData> dataInterface = new TDataSink<InterpretedCANData>();
        private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();

        private SMSDeviceManager hwManager;
        internal SMSDeviceManager HWManager
        {
            get
            {
                // EnsureHWManager fills hwManager by reference using the command output, and a
                // false result makes the property return null, so callers must handle a missing
                // manager.
                if (!CommanderUtil.EnsureHWManager(commandOutput, ref hwManager))
                    return null;
                else
                    return hwManager;
            }
        }
        internal ParameterBatchHelper BatchHelper => this.HWManager?.StatusBatch?.BatchHelper;

        private Sensor3DPositionForm form
        {
            get { return window as Sensor3DPositionForm; }
        }

        private Sensor3DPositionSettings settings;
        public override object Settings
        {
            get { return settings; }
            set
            {
                // Values of any other type are ignored, so settings and the form's settings keep
                // their previous object.
                if (value is Sensor3DPositionSettings s)
                {
                    settings = s;
                    form.Settings = s;
                }
            }
        }

        public View_Sensor3DPosition()
            : base(new Sensor3DPositionForm())
        {
            // The form is created in the base constructor call, so its button events can be wired
            // here, before any data arrives.
            form.CalibrateButtonClick += OnbtnCalibrationClicked;
            form.StartOutputClick += OnbtnStartOutputClicked;
            form.StopOutputClick += OnbtnStopOutputClicked;
        }

        public override void Dispose()
        {
            // Unsubscribing the data event first stops late messages from reaching a form that is
            // about to be disposed.
            dataInterface.GotNewDataEvent -= new NewDataEventHandler(dataInterface_GotNewDataEvent);
            if (form != null && !form.IsDisposed)
            {
                form.CalibrateButtonClick -= OnbtnCalibrationClicked;
                form.StartOutputClick -= OnbtnStartOutputClicked;
                form.StopOutputClick -= OnbtnStopOutputClicked;
                form.Dispose();
            }
            base.Dispose();
        }
        public override bool InitModulePrerequisite()
        {
            // The connections are applied again only when a new connection was actually created,
            // and this happens before the base prerequisites run.
            if (checkAddCommanderConnections()) //--> first add missing connections
            {
                ModuleManager.Instance.SetConnections(false);
            }
            return base.InitModulePrerequisite();
        }
        private bool checkAddCommanderConnections()
        {
            ModuleManager MM = ModuleManager.Instance;
            // With no commander module loaded, nothing is connected and false is returned.
            IOModule commanderModule = MM.FindLoadedModule(typeof(IDataProCommander)) as IOModule;
            if (commanderModule == null)
                return false;
            IOModuleSettings commanderSettings = commanderModule.Settings as IOModuleSettings;
            // This relies on InterfaceInfoList and DataInterfaces having the same order, because
            // an info at index i is paired with the interface at index i.
            for (int i = 0; i < commanderSettings.InterfaceInfoList.Count; i++)
            {
                DataInterfaceInfo dInfo = commanderSettings.InterfaceInfoList[i];
                if (commanderModule.DataInterfaces[i] is TDataSink<SFCommand>)
                {
                    // Index 1 of this module's interface list is used as the sending end, which
                    // matches commandOutput being the second interface added in
                    // CreateDataInterfaces.
                    if (MM.FindConnection(this.settings.InterfaceInfoList[1].ID, dInfo.ID) == null)
                    {
                        if (MM.Connect(this.settings.InterfaceInfoList[1], dInfo, ModuleConnection.ConnectionType.Data) != null)
                            return true;
                    }
                    // Only the first command sink is looked at: the loop stops there whether a
                    // connection was added, already existed or failed.
                    break;
                }
            }
            return false;
        }
   
        protected override void UpdateUI(object sender, DataEventArgs e)
        {
            form.updateControl();
        }

        public override void CreateDataInterfaces()
        {
            // The order of these calls fixes the interface positions: the data sink comes first at
            // index 0 and the command source second at index 1.
            DataInterfaces.Add(dataInterface);
            dataInterface.MaxBufferSize = 20;
            dataInterface.GotNewDataEvent += dataInterface_GotNewDataEvent;
            DataInterfaces.Add(commandOutput);

        }
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
            ToolStripMenuItem ts_1 = new ToolStripMenuItem();
            ts_1.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.View, 0);
            this.tsmiList.Add(ts_1);
        }
        private void dataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.SyncType == SyncType.NewCANSpecLoaded && e.NewData is InterpretedCANData)
            {
                InterpretedCANData ivData = e.NewData as InterpretedCANData;
                handleNewCANSpec(ivData);

            }
            else if (e.SyncType == SyncType.NewData && e.NewData is InterpretedCANData)
            {
                InterpretedCANData ivData = e.NewData as InterpretedCANData;
                // A negative TriggeredSensorID means no sensor matched the frame, so nothing is
                // dispatched; interpretation types other than the three listed are dropped.
                if (ivData.TriggeredSensorID >= 0)
                    switch ((InterpretationTypes)ivData.SensorList[ivData.TriggeredSensorID].InterpretationType)
                    {
                        case InterpretationTypes.Bumper:
                            handleBumperMessage(ivData);
                            break;
                        case InterpretationTypes.CanCompass:
                            handleCompassMessage(ivData);
                            break;
                        case InterpretationTypes.CoProcessorStatus:
                            handleCoProcessorStatusMessage(ivData);
                            break;
                        default:
                            break;
                    }
            }
        }
        private void handleNewCANSpec(InterpretedCANData canData)
        {
            // An empty or missing spec returns before Clear, so the previous table and form
            // contents remain.
            if (canData == null || canData.SensorList == null || canData.SensorList.Count == 0) return;
            List<Sensor> ls = canData.SensorList.Where(a => a.InterpretationType == (int)InterpretationTypes.Bumper).ToList();

            sensor3DPositionList.Clear();
            foreach (Sensor s in ls)
            {
                Sensor3DPosition n = new Sensor3DPosition();

                int myValue = 0;
                // The key comes from the sensor name; when it is -1 the entry's Key becomes 0, but
                // the dictionary still stores it under -1.
                myValue = Helper.getSensorKeyFormMessageName(s.SensorName);
 
                n.Key = myValue == -1 ? 0 : myValue;
                n.Bus = s.BusNr;
                // When two bumper sensors give the same key, the first one is kept and later ones
                // are skipped.
                if (!sensor3DPositionList.ContainsKey(myValue))
                {
                    sensor3DPositionList.Add(myValue, n);
                }
               
            }
            form.setSensor3DPositions(sensor3DPositionList);
        }

        private void handleBumperMessage(InterpretedCANData canData)
        {
            // The guard rejects a triggered index past the end of the list and sensors that are
            // not of bumper type.
            if (canData == null || canData.SensorList == null || canData.SensorList.Count <= canData.TriggeredSensorID || canData.SensorList[canData.TriggeredSensorID].InterpretationType != (int)InterpretationTypes.Bumper)
                return;

            int putKey = Helper.getSensorKeyFormMessageName(canData.SensorList[canData.TriggeredSensorID].SensorName);

            // The sensor ID comes from the identifier in blocks of 128 above 1280; for example,
            // ident 1536 gives (1536 - 1280) / 128 = 2.
            uint ID = ((canData.TriggerdCANFrame.Ident - 1280) / 128);

            // Frames from sensors that the last spec did not list are ignored.
            if (sensor3DPositionList.ContainsKey(putKey))
            {
                Sensor3DPosition s = sensor3DPositionList[putKey];
                s.SensorID = (int)ID;
                s.updateTick();
            }
        }
        private void handleCompassMessage(InterpretedCANData canData)
        {
            if (canData == null)
                return;

            Sensor sensor = canData.SensorList[canData.TriggeredSensorID];
            // The first registered interface is the fallback when the sensor's own interface ID is
            // not in the map.
            ICANSpecInterface iface = canData.Interfaces.ElementAt(0).Value;
            if (canData.Interfaces.ContainsKey(sensor.InterfaceID))
                iface = canData.Interfaces[sensor.InterfaceID];

            int bus = canData.TriggerdCANFrame.CAN;
            // Subtracting the interface's UDT base plus the coprocessor constant gives the sensor
            // ID, which is then matched together with the bus number against entries the bumper
            // messages have filled in.
            uint sensorID = (uint)(canData.TriggerdCANFrame.Ident - (iface.BaseID_UDT + CONSTS.CANIDENT_COPROCESSORID));

            Sensor3DPosition s3dp = sensor3DPositionList.Values.FirstOrDefault(a => a.SensorID == sensorID && a.Bus == bus);
            if (s3dp != null)
            {
                try
                {
                    // Each ?? keeps the current value when the signal is absent.
                    s3dp.BufferCount = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "BufferCount" }) ?? s3dp.BufferCount);

                    // Yaw is stored with its sign flipped, and the fallback is flipped as well so
                    // a missing signal leaves it unchanged: a stored 10 becomes -(-10) = 10.
                    s3dp.Yaw = -Convert.ToSingle(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "Yaw" }) ?? -s3dp.Yaw);
                    s3dp.Pitch = Convert.ToSingle(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "Pitch" }) ?? s3dp.Pitch);
                    s3dp.Roll = Convert.ToSingle(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "Roll" }) ?? s3dp.Roll);
                    s3dp.FitError = Convert.ToSingle(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "FitError" }) ?? s3dp.FitError);
                    s3dp.updateTick();
                }
                catch { }
            }
        }
        private void handleCoProcessorStatusMessage(InterpretedCANData canData)
        {
            if (canData == null)
                return;

            try
            {

                Sensor sensor = canData.SensorList[canData.TriggeredSensorID];
                int bus = canData.TriggerdCANFrame.CAN;

                // The ID signal is looked up by the same name twice; a missing signal gives -1,
                // which skips the update.
                int sensorID = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "Coprocessor_ID", "Coprocessor_ID" }) ?? -1);
                if (sensorID != -1)
                {
                    // Removing the coprocessor constant turns the reported ID into the SensorID
                    // space that the bumper handler uses.
                    sensorID = sensorID - CONSTS.CANIDENT_COPROCESSORID;
                    Sensor3DPosition s3dp = sensor3DPositionList.Values.FirstOrDefault(a => a.SensorID == sensorID && a.Bus == bus);
                    if (s3dp != null)
                    {
                        s3dp.CoProcessorStatusFlags = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "CoPro_Status_Flags", "Status_Flags" }));

                        if (isCalibrationInProgress)
                        {
                            // Calibration ends either when the device reports that it is
                            // calibrated or when the buffer reaches the maximum. It is saved only
                            // in the first case while the buffer is still below the maximum, so a
                            // full buffer stops the run without saving it.
                            if (s3dp.IsCompassCalibrated || s3dp.BufferCount >= CONSTS.MAX_BUFFERCOUNT)
                            {
                                stopCalibration(s3dp.CoProcessorID, s3dp.Bus);
                                if (s3dp.BufferCount < CONSTS.MAX_BUFFERCOUNT)
                                    saveCalibration(s3dp.CoProcessorID, s3dp.Bus);
                            }
                        }
                        // stopCalibration has already cleared the flag when it ran above, so the
                        // form receives false in that case.
                        form.setCalibrationWarning(s3dp, isCalibrationInProgress);
                        s3dp.updateTick();
                    }
                }
            }
            catch { }
        }

        private void OnbtnStartOutputClicked(object sender, RoutedEventArgs e)
        {
            // Only distinct buses taken from the table are used, and the virtual channel is
            // skipped. Each bus gets the broadcast device ID 0xFF, and the Start and Stop handlers
            // differ only in the value, 7 or 0.
            foreach (int bus in getBusList())
            {
                if (bus != CommunicationUtils.VirtualChannel)
                {
                    sendSingleUATCommand(0xFF, bus, 0x0104, 54, 7);
                    // The 50 ms pause after each bus blocks the thread that handles the click.
                    System.Threading.Thread.Sleep(50);
                }
            }
        }
        private void OnbtnStopOutputClicked(object sender, RoutedEventArgs e)
        {
            foreach (int bus in getBusList())
            {
                if (bus != CommunicationUtils.VirtualChannel)
                {
                    sendSingleUATCommand(0xFF, bus, 0x0104, 54, 0);
                    System.Threading.Thread.Sleep(50);
                }
            }
        }
        private List<int> getBusList()
        {
            return sensor3DPositionList.Values.Select(a => a.Bus).Distinct().ToList();
        }

        /// <summary>
        /// A single flag covers the whole module and not one sensor, so calibrating a second sensor
        /// is not tracked separately.
        /// </summary>
        bool isCalibrationInProgress = false;
        private void OnbtnCalibrationClicked(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the form has no selected entry.
            if (form.selectedSensor3DPosition == null)
                return;

            Sensor3DPosition s3dp = form.selectedSensor3DPosition;

            // The same button toggles the state: it stops the run when one is active and starts
            // one otherwise.
            if (isCalibrationInProgress)
                stopCalibration(s3dp.CoProcessorID, s3dp.Bus);
            else
                startCalibration(s3dp.CoProcessorID, s3dp.Bus);

            form.setCalibrationButton(isCalibrationInProgress);
        }
        private void startCalibration(int coProcessorID, int busNr)
        {
            // On the virtual channel the method returns before the flag is set, so the button
            // stays in its idle state.
            if (busNr == CommunicationUtils.VirtualChannel)
                return;

            // The attempt counter belongs to the form's current selection and not to the entry
            // looked up by coprocessor ID.
            form.selectedSensor3DPosition.NumberOfCalibrationAttempts++;

            sendSingleUATCommand(coProcessorID, busNr, 263, 16, 1);

            // The two commands are spaced by a 500 ms wait, and the flag is set only after a
            // further 3000 ms wait. During that time the status handler still sees no calibration
            // running.
            System.Threading.Thread.Sleep(500);

            sendSingleUATCommand(coProcessorID, busNr, 265, 51, 1);
            System.Threading.Thread.Sleep(3000);
            isCalibrationInProgress = true;
            form.setCalibrationButton(isCalibrationInProgress);
        }
        private void stopCalibration(int coProcessorID, int busNr)
        {
            if (busNr == CommunicationUtils.VirtualChannel)
                return;

            // The flag is cleared before the stop command is sent, so it is cleared even when no
            // hardware manager is available.
            isCalibrationInProgress = false;
            form.setCalibrationButton(isCalibrationInProgress);

            sendSingleUATCommand(coProcessorID, busNr, 263, 16, 0);
        }
        private void saveCalibration(int coProcessorID, int busNr)
        {
            // The save command goes to the same action as the second start command, but with
            // parameter 50 in place of 51.
            if (busNr != CommunicationUtils.VirtualChannel)
                sendSingleUATCommand(coProcessorID, busNr, 265, 50, 1);
        }
        private void sendSingleUATCommand(int deviceID, int busNr, int action, int parameter, int value)
        {
            // Each command is queued, run and then the batch is cleared, so only one UAT command
            // is ever in flight per call. BatchHelper is null when no hardware manager is
            // available, and then nothing is sent.
            this.BatchHelper?.AddUATToBatch(busNr, deviceID, action, parameter, value, ReadWriteModes.WriteRead, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), true);
            this.BatchHelper?.StartBatch(true);
            this.BatchHelper?.ResetBatch();
        }
    }
}
