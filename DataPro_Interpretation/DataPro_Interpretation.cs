/*
 * Decodes incoming raw CAN data items against a loaded CAN specification and publishes the results
 * to other modules through three data interfaces and a command channel. Raw items arrive on
 * dataInput, where dataInput_GotNewDataEvent filters sync commands and hands data to
 * InterpreteNewData. That method runs the CAN interpreter and, in calibration mode, the work
 * parameter set interpreter, then raises decoded frames, per-sensor lists and signal status on
 * dataOutput. LoadCSDFile reloads the specification under loadCANSpecLock, the same lock the
 * decode path holds, and CommitNewCSdFile announces the new specification, helpers and ID mapping
 * to views and command listeners. The reverse path, SendWorkParameterSet, encodes a work parameter
 * set back into raw CAN frames on canDataOutput. InitModule dereferences settings, so Settings
 * must be assigned before it runs.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.DataPro;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class DataPro_Interpretation : IOModule, IDataProInterpretation, IModuleIdentifier, IDataProcessor
    {
        /// <summary>
        /// Command channel to other modules; assigned in CreateDataInterfaces and used for
        /// file-position resets and the specification ID mapping command.
        /// </summary>
        SFCommandSource commandOutput;
        CANDataInterpretation canInterpreter;
        WorkParSetInterpretation wpsIntepreter;

        /// <summary>
        /// Rebuilt for every data item in InterpreteNewData; in calibration mode it is compared
        /// with the item's CAN value and passed to the work parameter set interpreter.
        /// </summary>
        InterpretedCANMessage interpretedCANMessage;
        /// <summary>
        /// Result of the most recent decode; the timer-mode branch of dataInput_GotNewDataEvent
        /// reads it to answer NewFrame without decoding again.
        /// </summary>
        bool newFrame = false;

        private InterpretationSettings settings;
        /// <summary>
        /// Makes the missing-trigger-sensor error appear once; it is cleared again when the trigger
        /// sensor selection changes.
        /// </summary>
        private bool noTriggerFrameErrorShown = false;

        public delegate void SendWPSEventHandler(WorkParameterSets wps);

        /// <summary>
        /// Swapping settings first detaches every handler from the old object and disposes it, so
        /// the old instance raises nothing into this module afterwards. The new object's two
        /// workparset handlers are invoked at once, so the work parameter set interpreter starts
        /// with the current identifier and CAN values. Assigning null, as Dispose does, performs
        /// only the detach step, and the CAN interpreter receives the same reference either way.
        /// </summary>
        public override object Settings
        {
            get { return this.settings; }
            set
            {
                if (this.settings != null)
                {
                    settings.CSDFileChosenEvent -= CSDFileChosenEventHandler;
                    settings.TriggerSensorChangedEvent -= OnFrameTriggerSensorChanged;
                    settings.TriggerWorkparsetIdentifierChangedEvent -= OnTriggerWorkparsetIdentifierChanged;
                    settings.TriggerWorkparsetCanChangedEvent -= OnTriggerWorkparsetCanChanged;
                    settings.PropertyChanged -= settings_PropertyChanged;
                    this.settings.Dispose();
                }
                this.settings = (InterpretationSettings)value;
                if (this.settings != null)
                {
                    settings.CSDFileChosenEvent += CSDFileChosenEventHandler;
                    settings.TriggerSensorChangedEvent += OnFrameTriggerSensorChanged;
                    settings.TriggerWorkparsetIdentifierChangedEvent += OnTriggerWorkparsetIdentifierChanged;
                    this.OnTriggerWorkparsetIdentifierChanged(this, new EventArgs());
                    settings.TriggerWorkparsetCanChangedEvent += OnTriggerWorkparsetCanChanged;
                    this.OnTriggerWorkparsetCanChanged(this, new EventArgs());
                    settings.PropertyChanged += settings_PropertyChanged;
                }
                if (this.canInterpreter != null)
                    canInterpreter.Settings = this.settings;
            }
        }

        /// <summary>
        /// Generic sensor setting changes reload the specification with doManipulateGenericSensors
        /// false; the tracking controller count and ForceReloadCANSpec pass true.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GenericSensorSettings" || e.PropertyName == nameof(InterpretationSettings.GenericSensorSettingsList))
            {
                LoadCSDFile(false);
            }
            if (e.PropertyName == "NumberOfTrackingController" || e.PropertyName == nameof(InterpretationSettings.ForceReloadCANSpec))
            {
                // force reload of spec. because TrackingController is different now, the mapping of Envsensor to track is changed 
                LoadCSDFile(true);
            }
        }

        public override object CreateSettings()
        {
            return new InterpretationSettings();
        }

        /// <summary>
        /// Loads the specification with errors shown (silent false); the init result is whether a
        /// new specification was loaded, so a blank or unloadable file makes InitModule return
        /// false.
        /// </summary>
        public override bool InitModule()
        {
            base.InitModule();
            return LoadCSDFile(settings.EnableAutomaticGenericSensorSettingsManipulationAtInit, false);
        }

        /// <summary>
        /// dataOutput carries decoded frames and control events; canDataOutput carries raw CAN
        /// frames encoded from work parameter sets.
        /// </summary>
        TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        TDataSource<InterpretedCANData> dataOutput = new TDataSource<InterpretedCANData>();
        TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();
        
        /// <summary>
        /// Serialises InterpreteNewData; LoadCSDFile does not take this lock and shares
        /// loadCANSpecLock with the decode path instead.
        /// </summary>
        object interpretationLock = new object();

        public SingleValueHelper singleValueHelper = new SingleValueHelper();

        /// <summary>
        /// Wires the work parameter set collection so that sending a set routes through
        /// SendWorkParameterSet back into raw CAN frames.
        /// </summary>
        public DataPro_Interpretation()
            : base()
        {
            this.canInterpreter = new CANDataInterpretation(this.commandOutput);
            this.wpsIntepreter = new WorkParSetInterpretation();
            this.wpsIntepreter.WorkParameterSets.SendEventHandler = new SendWPSEventHandler(SendWorkParameterSet);
        }

        ToolStripMenuItem tsmiOpenFile = new ToolStripMenuItem();

        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
            tsmiOpenFile.Text = Resources.OpenFile;
            tsmiOpenFile.Click += tsmiOpenFile_Click;
            tsmiList.Add(tsmiOpenFile);
        }

        /// <summary>
        /// Unhooks the input and menu handlers before disposing the CAN interpreter; setting
        /// Settings to null detaches the settings events and disposes the settings object.
        /// </summary>
        public override void Dispose()
        {
            dataInput.GotNewDataEvent -= dataInput_GotNewDataEvent;

            if (tsmiOpenFile != null)
            {
                tsmiOpenFile.Click -= tsmiOpenFile_Click;
                tsmiOpenFile.Dispose();
                tsmiOpenFile = null;
            }

            if (canInterpreter != null)
            {
                canInterpreter.Dispose();
                canInterpreter = null;
            }

            this.Settings = null;

            base.Dispose();
        }

        /// <summary>
        /// Registers input, decoded output, raw CAN output and command source in this order.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            var moduleName = this.GetType().Name;

            this.dataInput.module = moduleName;
            this.dataInput.MaxBufferSize = 0; // Unlimited size means that the minimum size of GetData method is used
            this.dataInterfaces.Add(this.dataInput);
            dataInput.GotNewDataEvent += dataInput_GotNewDataEvent;

            this.dataOutput.module = moduleName;
            this.dataInterfaces.Add(this.dataOutput);
            this.dataOutput.MaxBufferSize = 100;

            this.canDataOutput.module = moduleName;
            this.dataInterfaces.Add(this.canDataOutput);
            this.canDataOutput.MaxBufferSize = 1000;

            this.dataInterfaces.Add(new SFCommandSource());
            // Retrieves the command source by position, so this depends on how many interfaces
            // were added ahead of it.
            this.commandOutput = (SFCommandSource)this.dataInterfaces[3];
            this.commandOutput.PinConnectionEvent += CommandOutput_PinConnectionEvent;
        }

        /// <summary>
        /// Lets the user pick a specification file, starting in the folder of the current one
        /// resolved against RelativeCSDPath; any exception, including from path resolution, is
        /// reported as an error instead of being thrown.
        /// </summary>
        private void tsmiOpenFile_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = Resources.OpenFileDlg_Filter + Basic.SMSFiles.FILTER_NORVOLIN;
                dlg.DefaultExt = Basic.SMSFiles.EXT_NORVOLIN;
                if (settings.CANSpecificationFile != string.Empty)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(FileUtil.GetAbsolutePath(settings.CANSpecificationFile, settings.RelativeCSDPath));
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    settings.CANSpecificationFile = dlg.FileName;
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
            }
        }

        /// <summary>
        /// Decoded frames waiting out TriggerDelay, oldest first; cleared on every jump, new file,
        /// playback or replay start.
        /// </summary>
        List<InterpretedCANData> holdingList = new List<InterpretedCANData>();
        /// <summary>
        /// One argument object reused for every decoded-data event this module raises.
        /// </summary>
        DataEventArgs dataEventArgsData = new DataEventArgs(null, SyncType.NewData);
             
        /// <summary>
        /// Entry point for every item on dataInput. Position changes (jump, new file, playback,
        /// replay start) reset the decoding state. They are forwarded unchanged on dataOutput and
        /// also sent as a reset command carrying the new position, before the item is checked as
        /// data. Setting e.SyncAwnser to NewFrame reports back to the sender that a full frame was
        /// produced.
        /// </summary>
        private void dataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            try
            {
                if (e.SyncType == SyncType.JumpTo || e.SyncType == SyncType.NewFile ||
                    e.SyncType == SyncType.PlayBackTo || e.SyncType == SyncType.StartReplay)
                {
                    // forward Command to Data Output!
                    // reset the interpreters.
                    canInterpreter.ResetInterpreter();
                    // The work parameter set interpreter is reset only in calibration mode, the
                    // only mode in which it is fed.
                    if (settings.CalibrationModeOn)
                    {
                        wpsIntepreter.ResetInterpreter();
                    }

                    dataOutput.RaiseNewDataEvent(e); // forward the command.

                    // forward the command to the track Fusion.
                    SFCommand cmd = new SFCommand(SFCommandSwitch.CMD_RESET_FILE_POSITION);
                    // The command carries the new position from the event data as its only
                    // parameter.
                    cmd.Parameters.Add(e.NewData);
                    DataEventArgs newArgs = new DataEventArgs(null);
                    newArgs.NewData = cmd;
                    commandOutput.RaiseNewDataEvent(newArgs);
                    // ... and reset his own buffer
                    holdingList.Clear();
                }

                // In instant mode nothing is decoded here; the event only reports NewFrame
                // when the last decode produced a complete frame, which throttles the upstream
                // stream.
                if (e.SyncType != SyncType.NewDataSilent &&
                   settings.DataProcessingTrigger == UpdateViewBy.UpdateTimer)
                {
                    // regulage the DataStream!
                    if (newFrame)
                    {
                        e.SyncAwnser = SyncAwnserType.NewFrame;
                    }
                    return;
                }

                // With the UpdateTimer trigger only NewDataSilent items reach this point, because
                // the branch above returns for every other sync type.
                if (e.SyncType == SyncType.NewData ||
                    e.SyncType == SyncType.NewDataSilent)
                {
                    if (e.NewData is SFDataItem)
                    {
                        var silent = (e.SyncType == SyncType.NewDataSilent);

                        // A missing trigger sensor list is reported, but decoding still goes
                        // ahead.
                        if (settings.TriggerFrameBySensorsList.Count == 0 && !noTriggerFrameErrorShown)
                        {
                            ErrorManager.Instance.HandleError(((ModuleSettings)settings).Name + "\n" + Resources.error_NoTriggeringSensor, SwitchLevel.Error);
                            this.noTriggerFrameErrorShown = true;
                        }

                        if (InterpreteNewData(silent, e.NewData as SFDataItem))
                        {
                            e.SyncAwnser = SyncAwnserType.NewFrame;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // It is Expected the Thread will be Aborted
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
        }

        /// <summary>
        /// Decodes one raw item and returns whether it completed a frame. It holds
        /// interpretationLock for the whole call and loadCANSpecLock while the CAN interpreter
        /// runs, so a reload cannot replace the specification mid-decode. The CAN interpreter
        /// reports through ref flags: createNewData when signal values changed, checkSignalValues
        /// when status values changed, and the indexes of the sensors that triggered.
        /// </summary>
        bool InterpreteNewData(bool silent, Basic.SFDataItem tmpData)
        {
            bool createNewData;
            bool checkSignalValues;
            List<int> indexOfTriggeredSensors = new List<int>();

            // Lock the thread.
            lock (interpretationLock)
            {
                createNewData = false;
                checkSignalValues = false;

                lock (loadCANSpecLock)
                {
                    interpretedCANMessage = new InterpretedCANMessage(); // clear the interpreted can data field!

                    // Interprete.
                    newFrame = canInterpreter.InterpreteNewData(tmpData, ref interpretedCANMessage, this.settings.CalibrationModeOn,
                                                                ref createNewData, ref checkSignalValues, ref indexOfTriggeredSensors);

                    // Misalignment
                    if (this.settings.TriggerDelay > 0)
                    {
                        // A positive TriggerDelay suppresses the normal output for this item;
                        // frames leave only through the delayed buffer below.
                        silent = true;

                        // Holds all cycles -> so the targetArrays are filled.
                        if (newFrame)
                        {
                            // A clone is stored so that later decodes do not alter the buffered
                            // frame.
                            holdingList.Add(canInterpreter.InterpretedData.Clone() as InterpretedCANData);

                            //  send last cycle every time the cycles exceedes max holding time
                            if(holdingList.Count > this.settings.TriggerDelay)
                            {
                                holdingList[0].IsCompletedSensorList = true;
                                // The same buffered object is raised once per sensor, with
                                // TriggeredSensorID changed before each raise.
                                for (int i = 0; i < holdingList[0].SensorList.Count; i++)
                                {
                                    holdingList[0].TriggeredSensorID = i;
                                    this.dataOutput.RaiseNewDataEvent(dataEventArgsData, holdingList[0]);
                                }

                                // If there are new data from wps params, holdingList is greater than TriggerDelay
                                while (holdingList.Count > this.settings.TriggerDelay)
                                    holdingList.RemoveAt(0);
                            }

                        }
                    }
                }

                // The optional data interpreter taken from the loaded specification sees every
                // item; results it raises come back through DataInterpreter_NewInterpretedData.
                this.DataInterpreter?.Interprete(tmpData);

                // Only items whose CAN value matches the decoded message go to the work parameter
                // set interpreter; a completed set gets its send handler so receivers can write it
                // back.
                if (settings.CalibrationModeOn && tmpData.CAN == interpretedCANMessage.can)
                {
                    if (wpsIntepreter.ProcessInterpretedCANMessage(interpretedCANMessage, tmpData.DataLength))
                    {
                        var wps = wpsIntepreter.LastInterpretedwps;
                        wps.SendEventHandler = new SendWPSEventHandler(SendWorkParameterSet);
                        this.dataOutput.RaiseNewDataEvent(new DataEventArgs(wps, SyncType.NewWPSData));
                    }
                }

                if (!silent)
                {
                    // Holds the CAN interpreter's own lock while changing TriggeredSensorID on its
                    // shared CompleteSensorList.
                    lock (canInterpreter.interpretationLock)
                    {
                        foreach (int index in indexOfTriggeredSensors)
                        {
                            canInterpreter.CompleteSensorList.TriggeredSensorID = index; // some modules need the information, which sensor has triggered the frame

                            if (canInterpreter.CompleteSensorList.TriggerdCANFrame == null)
                            {
                                // Fallback, in case no sensorTrigger is defined in CSD
                                canInterpreter.CompleteSensorList.TriggerdCANFrame = tmpData;
                            }

                            // Skips triggered indexes of -1 or at or beyond the sensor count.
                            if (canInterpreter.CompleteSensorList != null &&
                                canInterpreter.CompleteSensorList.SensorList != null &&
                                canInterpreter.CompleteSensorList.SensorList.Count > canInterpreter.CompleteSensorList.TriggeredSensorID &&
                                canInterpreter.CompleteSensorList.TriggeredSensorID != -1)
                            {
                                // There are new CAN values -> raise Event.
                                if (createNewData) // update when some Signals changed.
                                {
                                    // Sensors with neither control nor target signals are not
                                    // published.
                                    if (canInterpreter.CompleteSensorList.SensorList[canInterpreter.CompleteSensorList.TriggeredSensorID].ControlSignals.Count > 0 ||
                                        canInterpreter.CompleteSensorList.SensorList[canInterpreter.CompleteSensorList.TriggeredSensorID].TargetSignals.Count > 0)
                                    {
                                        canInterpreter.CompleteSensorList.FileTime = tmpData.FileTime;
                                        this.WriteTracksToLogFile(canInterpreter.CompleteSensorList);
                                        this.dataOutput.RaiseNewDataEvent(this.dataEventArgsData, canInterpreter.CompleteSensorList);
                                    }
                                }
                                if (checkSignalValues) // update, when the status values (OK, SensorBlind) have changed.
                                {
                                    this.dataOutput.RaiseNewDataEvent(this.dataEventArgsData, canInterpreter.LastChannelFrameSignals);
                                }
                            }
                        }
                    }
                }

                // if there are enough data to read, raise it!
                if (newFrame && !silent)
                {
                    canInterpreter.InterpretedData.FileTime = tmpData.FileTime;
                    dataOutput.InsertData(canInterpreter.InterpretedData, SyncType.NewData);
                    newFrameCounter++;
                }
            }

            return newFrame;
        }

        int newFrameCounter = 0;
        /// <summary>
        /// The data interpreter currently subscribed to; InitDataInterpreter replaces it after each
        /// successful specification load.
        /// </summary>
        IDataInterpreter DataInterpreter;

        private void DataInterpreter_NewInterpretedData(object sender, IInterpretedChannel e)
        {
            this.dataOutput.RaiseNewDataEvent(dataEventArgsData, e);
        }
    
        /// <summary>
        /// Detaches the previous interpreter's event before attaching the new one, so no event is
        /// received twice; if the CAN interpreter has none, the old reference stays but is no
        /// longer subscribed.
        /// </summary>
        private void InitDataInterpreter()
        {
            if (DataInterpreter != null)
            { 
                this.DataInterpreter.NewInterpretedData -= DataInterpreter_NewInterpretedData;
            }
            if (canInterpreter?.DataInterpreter != null)
            { 
                this.DataInterpreter = canInterpreter.DataInterpreter;
                this.DataInterpreter.NewInterpretedData += DataInterpreter_NewInterpretedData;
            }
        }

        /// <summary>
        /// Logs each target of the configured sensor as one line, but only when logging is enabled
        /// and that sensor triggered the frame.
        /// </summary>
        private void WriteTracksToLogFile(InterpretedCANData interpretedCANData)
        {
            if (!this.settings.WriteTargetsToLogFile)
                return;

            if ((interpretedCANData.TriggeredSensorID != this.settings.WriteTargetsOfSensor) || settings.WriteTargetsOfSensor < 0 || settings.WriteTargetsOfSensor > interpretedCANData.SensorList.Count)
                return;

            Sensor s = interpretedCANData.SensorList[this.settings.WriteTargetsOfSensor];
            if (s.TargetSignals.Count <= 0)
                return;

            // FileTime is read as milliseconds: 3723004 gives 01:02:03:004.
            TimeSpan t = new TimeSpan(0, 0, 0, 0, interpretedCANData.FileTime);
            string str = this.settings.WriteTargetsToLogFileString + "      , FileTime: " + t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2") + ":" + t.Milliseconds.ToString("D3") + " " + ((ModuleSettings)settings).Name + ": ";

            for (int nT = 0; nT < s.TargetSignals.Count; nT++)
            {
                string line = str + "";

                // Each signal of the target is appended as its name, a colon, its value and a dash
                // separator.
                foreach (Signal s2 in s.TargetSignals[nT])
                {
                    line = line + s2.Name + ": " + s2.Value + " - ";
                }

                LogFileManager.Instance.WriteToLogFile(line);
            }
        }

        private void OnFrameTriggerSensorChanged(object sender, EventArgs e)
        {
            // when the settings has changed, reset the error
            this.noTriggerFrameErrorShown = false;
            // Pushes the new trigger sensor list to the CAN interpreter.
            canInterpreter.UpdateFrameTriggerMessage(settings.TriggerFrameBySensorsList);
        }

        /// <summary>
        /// Parses the identifier strings from settings and passes them together;
        /// UseAllWpsID_Special counts as true for any nonzero value.
        /// </summary>
        private void OnTriggerWorkparsetIdentifierChanged(object sender, EventArgs e)
        {
            uint wpsID = (uint)HelperMethods.Instance.ParseToInt(this.settings.WorkparsetIdentifier);
            uint specialWpsID = (uint)HelperMethods.Instance.ParseToInt(this.settings.WorkparsetIdentifier_Special);
            bool useAllWpsIDsforSpecialWpsID = HelperMethods.Instance.ParseToInt(this.settings.UseAllWpsID_Special) != 0;
            bool enableGenericSensorSettingsList = this.settings.EnableGenericSensorSettingsList;
            this.wpsIntepreter.SetNewWorkparsetIdentifier(wpsID, specialWpsID, useAllWpsIDsforSpecialWpsID, enableGenericSensorSettingsList);
        }

        private void OnTriggerWorkparsetCanChanged(object sender, EventArgs e)
        {
            int wpsCan = HelperMethods.Instance.ParseToInt(this.settings.WorkparsetCan);
            this.wpsIntepreter.SetNewWorkparsetCan(wpsCan);
        }

        private void CSDFileChosenEventHandler(object sender, EventArgs e)
        {
            LoadCSDFile(true);
        }

        /// <summary>
        /// When a module connects to the command output while the application is stopped, the
        /// current specification is re-announced so that the new receiver also gets the mapping
        /// command.
        /// </summary>
        private void CommandOutput_PinConnectionEvent(object sender, DataEventArgs e)
        {
            if (ModuleManager.Instance.State == ModuleManager.AppState.Stopped)
            { 
                this.CommitNewCSdFile();
            }
        }

        /// <summary>
        /// Returns true only when the CAN interpreter loads a new specification; a blank file name
        /// skips loading and returns false. Monitor locks are reentrant, so it is insideLoadCSDFile
        /// that turns a nested call on the same thread into an immediate false. Such a call can
        /// come from an event raised during loading.
        /// </summary>
        private bool LoadCSDFile(bool doManipulateGenericSensors, bool silent = true)
        {
            bool newSpecLoaded = false;
            lock (loadCANSpecLock)
            {
                if (insideLoadCSDFile)
                {
                    return newSpecLoaded;
                }
                insideLoadCSDFile = true;
                try
                {

                // The CAN interpreter is registered with receivers before loading, whether or not
                // loading succeeds.
                this.dataOutput.RaiseNewDataEvent(new DataEventArgs(this.canInterpreter, SyncType.RegisterCANInterpreter));
                if (!string.IsNullOrWhiteSpace(settings.CANSpecificationFile))
                {
                    newSpecLoaded = canInterpreter.LoadCSDFile(doManipulateGenericSensors, silent);
                    // ValidCANSpecificationFile keeps the last file that loaded successfully.
                    settings.ValidCANSpecificationFile = newSpecLoaded ? settings.CANSpecificationFile : settings.ValidCANSpecificationFile;
                }
                if (newSpecLoaded)
                { 
                    InitDataInterpreter();
                    CommitNewCSdFile();
                }

                // Sensor names and trigger messages are refreshed even after a failed or skipped
                // load.
                settings.SensorList = this.GetSensorList();
                canInterpreter.UpdateFrameTriggerMessage(settings.TriggerFrameBySensorsList);
                }
                finally
                {
                    insideLoadCSDFile = false;
                }
            }

            return newSpecLoaded;
        }

        /// <summary>
        /// Announces the loaded specification in a fixed sequence on dataOutput: decoded data, then
        /// the data interpreter, the single value helper and the work parameter set interpreter. It
        /// then sends SetCANSpecIDMapping on the command output. Receivers read the command
        /// parameters by position, so the order of the Add calls is part of the contract.
        /// </summary>
        private void CommitNewCSdFile()
        {
            dataOutput.InsertData(canInterpreter.InterpretedData, SyncType.NewCANSpecLoaded);
            this.dataOutput.RaiseNewDataEvent(new DataEventArgs(this.canInterpreter.DataInterpreter, SyncType.NewCANSpecLoaded));
            // CanSpecType takes the interpretation type of the first sensor; with no sensors it
            // keeps its previous value.
            if (canInterpreter?.CompleteSensorList?.SensorList?.Count > 0)
            {
                singleValueHelper.CanSpecType = canInterpreter.CompleteSensorList.SensorList[0].InterpretationType;
            }
            dataOutput.RaiseNewDataEvent(new DataEventArgs(singleValueHelper, SyncType.SetSingleValueHelper));
            this.dataOutput.RaiseNewDataEvent(new DataEventArgs(this.wpsIntepreter, SyncType.RegisterWPSInterpreter));

            SpecMapping = canInterpreter.GetCANSpecIdentifierMapping() as NORVOLINFileMapping; // store it here for use in the command.
            var newArgs = new DataEventArgs(null);
            SFCommand cmd = new SFCommand(SFCommandSwitch.SetCANSpecIDMapping);

            cmd.Parameters.Add(canInterpreter.InterpretedData); // [0] -> CANSpec.InterpretedCANData
            cmd.Parameters.Add(SpecMapping); //[1] -> NORVOLINFileMapping
            cmd.Parameters.Add(canInterpreter.DataInterpreter); //[2] -> CAN.IDataInterpreter
            var providedDataPool = canInterpreter.GetCANSpecDefinedDevices();
            // The defined devices are an optional fourth parameter, so the command carries three
            // or four parameters.
            if (providedDataPool != null)
                cmd.Parameters.Add(providedDataPool);
            
            newArgs.NewData = cmd;

            commandOutput.RaiseNewDataEvent(newArgs); // forward the command to modules
        }

        /// <summary>
        /// Names follow specification order, so a list index matches a sensor index; the result is
        /// null when no data has been decoded yet.
        /// </summary>
        private System.Collections.Generic.List<string> GetSensorList()
        {
            if (this.canInterpreter.InterpretedData == null)
            {
                return null;
            }

            System.Collections.Generic.List<string> sensorList = new System.Collections.Generic.List<string>();

            foreach (var sensor in canInterpreter.InterpretedData.SensorList)
            {
                sensorList.Add(sensor.SensorName);
            }

            return sensorList;
        }

        /// <summary>
        /// Reverse path: splits a work parameter set into interpreted messages and encodes each one
        /// into a raw CAN frame.
        /// </summary>
        public void SendWorkParameterSet(WorkParameterSets wps)
        {
            List<InterpretedCANMessage> icanList;
            wpsIntepreter.UnInterpreteWPS(wps, out icanList);
            foreach (InterpretedCANMessage ican in icanList)
            {
                SendInterpretedCANMessage(ican);
            }
        }

        private void SendInterpretedCANMessage(InterpretedCANMessage interpretedCANMessage)
        {
            CANData canDataFrame;
            // Messages the CAN interpreter cannot encode are dropped without notice.
            if (canInterpreter.UnInterpreteData(interpretedCANMessage, out canDataFrame))
            {
                canDataOutput.InsertData(canDataFrame);
            }
        }

        private NORVOLINFileMapping SpecMapping { get; set; }

        /// <summary>
        /// Guard flag and lock for LoadCSDFile; InterpreteNewData also holds this lock while
        /// decoding.
        /// </summary>
        private bool insideLoadCSDFile = false;
        private object loadCANSpecLock = new object();
    }

    /// <summary>
    /// Shared by this module and the views through the SetSingleValueHelper event.
    /// CanSpecType stays -1 until a specification with sensors is loaded.
    /// </summary>
    public class SingleValueHelper
    {
        public event SingleValueEventHandler NewSingleValueFormAcquired;
        public event SingleValueEventHandler AddSingleValueToOsci;
        public event OsciAvailableCheckEventHandler OsciAvailableCheck;
        public int CanSpecType = -1;

        public void RaiseNewSingleValueFormAcquired(int sensorID, int targetID, int signalID)
        {
            NewSingleValueFormAcquired?.Invoke(this, new SingleValueEventArgs(sensorID, targetID, signalID));
        }

        public void RaiseAddSingleValueToOsci(int sensorID, int targetID, int signalID)
        {
            AddSingleValueToOsci?.Invoke(this, new SingleValueEventArgs(sensorID, targetID, signalID));
        }

        /// <summary>
        /// Subscribers may set osciIsAvailable; with no subscriber the caller's value is unchanged.
        /// </summary>
        public void RaiseOsciAvailableCheck(ref bool osciIsAvailable)
        {
            OsciAvailableCheck?.Invoke(this, ref osciIsAvailable);
        }

    }

    /// <summary>
    /// Identifies one signal by sensor, target and signal index for SingleValueHelper events.
    /// </summary>
    public class SingleValueEventArgs : EventArgs
    {
        public SingleValueEventArgs(int sensorID, int targetID, int signalID)
        {
            SensorID = sensorID;
            SignalID = signalID;
            TargetID = targetID;
        }

        public int SensorID { get; set; }
        public int TargetID { get; set; }
        public int SignalID { get; set; }
    }

}
