/*
 * Connects a target-drawing form to the module's data and command streams. Interpreted CAN data
 * arrives through dataInterface and goes to the base class. Commands arriving on commandInput
 * update sensor positions, analyzer output, polygons or the CANSpec device mapping. A
 * SetCANSpecIDMapping command fills canSpecDevices, which GetListOfDevices, DefineSensor and
 * setProxy read when the hardware manager asks this module, as a device foster, to prepare
 * proxies. Settings changes and commands set doRedraw, and RedrawCustom arms one flag per video
 * overlay stream that videoOverlayHelper_ForceNewRendering consumes. Dispose detaches the handlers
 * that the constructors, CreateDataInterfaces and the Settings setter attach.
 */
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace SmartFrame.Modules.View.TargetDraw
{
    /// <summary>
    /// Summary description for View_TargetDraw.
    /// </summary>
    public class View_TargetDraw : InterpretedCANDataViewModule, IDeviceFoster, ISFMultipleView
    {
        #region Properties
        /// <summary>
        /// Cached by the HWManager getter and filled or refreshed through the ref argument of
        /// CommanderUtil.EnsureHWManager, which also receives commandOutput.
        /// </summary>
        protected SMSDeviceManager hwManager;
        protected SMSDeviceManager HWManager
        {
            get
            {
                // When EnsureHWManager reports failure the getter yields null, so every caller
                // below uses ?. and returns null instead of throwing.
                if (!CommanderUtil.EnsureHWManager(commandOutput, ref hwManager))
                {
                    return null;
                }
                return hwManager;
            }
        }

        protected ICollection<int> EnsureHWProxies(ICollection<int> forDevices = null)
        {
            // With no argument the device list comes from GetListOfDevices, so it is either the
            // CANSpec mapping keys or the default keys 1 to 4; the result is null when no hardware
            // manager is available.
            return HWManager?.EnsureHWData(GetListOfDevices(forDevices), (IDeviceFoster)this);
        }

        /// <summary>
        /// Get valid device-proxy for specified device-key
        /// </summary>
        internal DeviceProxy GetValidDeviceProxy(int key)
        {
            // The manager's result is cast with as, so anything that is not a DeviceProxy also
            // comes back as null, as in the two lookups below.
            return HWManager?.GetValidDeviceData(this, key) as DeviceProxy;
        }

        /// <summary>
        /// Get device-proxy for specified device
        /// </summary>
        internal DeviceProxy GetDeviceProxy(int key)
        {
            return HWManager?.GetDeviceData(this, key) as DeviceProxy;
        }

        /// <summary>
        /// Gets a complete DeviceProxy-copy for specified device in a thread safe manner
        /// </summary>
        internal DeviceProxy GetDeviceProxyThreadSafe(int key)
        {
            return HWManager?.GetDeviceDataThreadSafe(this, key) as DeviceProxy;
        }

        /// <summary>
        /// Raises the proxy status in stages: Defined, then LIMITED, then Prepared. Both early
        /// stages call DefineSensor, which returns null for keys outside the CANSpec mapping, and
        /// in that case no status is set for that stage.
        /// </summary>
        public virtual DeviceProxy Prepare(DeviceProxySetter setter)
        {
            if (setter.State(this) >= DeviceProxy.Status.Prepared)
            {
                // do not overwrite the proxy if device was already provided by someone else
                return setter.Proxy;
            }

            DeviceProxy devData = setter.Proxy;
            if (setter.State(this) < DeviceProxy.Status.Defined)
            {
                devData = DefineSensor(setter);
                devData?.Set(this, DeviceProxy.Status.Defined);
            }
            if (setter.State(this) < DeviceProxy.Status.LIMITED)
            {
                devData = DefineSensor(setter);
                devData?.Set(this, DeviceProxy.Status.LIMITED);
            }
            // Set the (user) interface state always(!) otherwise we might cancel the whole device if a block is out of state
            devData = DeviceProxy.SetUserIfcStatus(devData, this);

            // When no proxy came back from the steps above, the setter's own proxy is used
            // instead, so a device outside the CANSpec mapping can still end up marked Prepared if
            // setter.Proxy is set.
            if (devData == null)
            {
                devData = setter.Proxy;
            }
            devData?.Set(this, DeviceProxy.Status.Prepared);
            return devData;
        }

        /// <summary>
        /// Prepare data for UI if it does not exist, otherwise update existing data by rereading if necessary.
        /// </summary>
        /// <param name="setter">See <see cref="SMSDeviceManager.PrepareDeviceData(IDeviceFoster, System.Collections.Generic.IEnumerable{int}, Func{DeviceProxySetter, DeviceProxy})"/></param>
        /// <returns>See <see cref="SMSDeviceManager.PrepareDeviceData(IDeviceFoster, System.Collections.Generic.IEnumerable{int}, Func{DeviceProxySetter, DeviceProxy})"/></returns>
        public virtual DeviceProxy Replanish(DeviceProxySetter setter)
        {
            // Only raises the status: a proxy already at or beyond Alive keeps its state, and
            // nothing is reread here.
            if (setter.State(this) < DeviceProxy.Status.Alive)
            {
                setter.Set(this, DeviceProxy.Status.Alive);
            }
            return setter.Proxy;
        }

        public virtual ICollection<int> AdjustDeviceList(IEnumerable<int> devices)
        {
            // Returns the requested devices unchanged, copied into a new list.
            return devices.ToList();
        }

        public virtual ICollection<int> UpdateHWData(Dictionary<int, DeviceProxy> proxies)
        {
            // Marks every non-null proxy Alive and returns only the keys that had a proxy. For
            // example, {1: p, 2: null} marks p and returns [1].
            foreach (int key in proxies.Keys)
            {
                proxies[key]?.Set(this, DeviceProxy.Status.Alive);
            }
            return proxies.Keys.Where(key => proxies[key] != null).ToArray();
        }
        #endregion

        #region Versiontest
        public virtual Type GetRequestData(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit)
        {
            // Only software-info and bootloader-info requests map to a result type; every other
            // interpretation type returns null, and bit is left unchanged.
            switch (type.refInterpretationType())
            {
                case InterpretationTypes.SOFTWARE_INFO:
                    return typeof(SoftwareInfo);
                case InterpretationTypes.BOOTLAODER_INFO:
                    return typeof(BootloaderStatus);
            }
            return null;
        }
        #endregion

        #region Handle Command CanSpec
        protected virtual void HandleSFCommand_NewCANSPec(SFCommand sfCommand)
        {
            // Parameter 3 must be a list of tuples whose items become sensor number, bus number
            // and device id in setProxy. Commands with three or fewer parameters, or with another
            // type at index 3, leave the current mapping untouched.
            if (sfCommand.Parameters.Count > 3)
            {
                if (!(sfCommand.Parameters[3] is IList<Tuple<int, int, int>> sensorInfo))
                {
                    return;
                }

                // A fresh dictionary replaces the old mapping instead of merging with it; when a
                // sensor number appears twice, the later tuple wins.
                canSpecDevices = new Dictionary<int, Tuple<int, int, int>>();
                foreach (Tuple<int, int, int> sensorIDInfo in sensorInfo)
                {
                    canSpecDevices[sensorIDInfo.Item1]
                        = sensorIDInfo;
                }

                if (canSpecDevices.Any())
                {
                    // Proxies are requested on the drive view's UI thread. If its handle does not
                    // exist yet, Form_Shown makes the same request once the form appears.
                    if (driveViewControl?.IsHandleCreated == true)
                    {
                        driveViewControl.BeginInvoke( (Action)(( ) =>
                        {
                            EnsureHWProxies(canSpecDevices.Keys);
                        }));
                    }
                }
                else
                {
                    // An empty tuple list clears the mapping, so GetListOfDevices falls back to
                    // the default keys.
                    canSpecDevices = null;
                }
            }
        }

        private Dictionary<int, Tuple<int, int, int>> canSpecDevices;
        /// <summary>
        /// Priority order: an explicit list is returned as given, then the mapping keys copied to
        /// an array, then the default keys 1, 2, 3 and 4.
        /// </summary>
        internal ICollection<int> GetListOfDevices(ICollection<int> forDevices = null)
        {
            if (forDevices != null)
            {
                return forDevices;
            }
            if (canSpecDevices != null)
            {
                return canSpecDevices.Keys.ToArray();
            }
            return new[] { 1, 2, 3, 4 };
        }

        internal static string TargetDraw_Foster = "TargetDraw_Foster";
        /// <summary>
        /// Looks for setter.Key among the mapping keys. On a match it fills the setter's fields and
        /// returns its proxy; otherwise it returns null, including when no mapping exists.
        /// </summary>
        private DeviceProxy DefineSensor(DeviceProxySetter setter)
        {
            if (canSpecDevices != null)
            {
                foreach (int sensorInfo in canSpecDevices.Keys)
                {
                    if (setter.Key == sensorInfo)
                    {
                        setProxy(setter, canSpecDevices[sensorInfo]);

                        return setter.Proxy;
                    }
                }
            }
            return null;
        }

        private void setProxy(DeviceProxySetter setter, Tuple<int, int, int> device)
        {
            // Only bus number, device id and name come from the tuple; unit type and communication
            // type stay undefined and co-processor use is off. For example, (5, 1, 12) gives Name
            // Sensor_ID5, BusNr 1 and DeviceID 12.
            setter.UnitType = UnitType.Unknown;
            setter.DeviceID = (int)device.Item3;
            setter.BusNr = (int)device.Item2;
            setter.Name = "Sensor_ID" + device.Item1;
            setter.IsCoProcessorPossible = false;
            setter.CommunicationType = CommunicationType.UNDEFINED;
        }
        #endregion

        #region View stuff
        /// <summary>
        /// Both are null when the window is not a TargetDrawForm or the form has no view control,
        /// which is why callers test them with ?. or a null check.
        /// </summary>
        private TargetDrawForm form => window as TargetDrawForm;
        private DriveViewMDXControl driveViewControl => form?.viewControl;

        public override object Settings
        {
            get { return settings; }
            set
            {
                // Handlers are removed from the previous settings before the reference changes, so
                // the old object no longer triggers redraws or overlay rendering for this module.
                if (settings != null)
                {
                    if (settings.VideoOverlayHelper != null)
                    {
                        settings.VideoOverlayHelper.ForceNewRendering -= videoOverlayHelper_ForceNewRendering;
                    }

                    settings.PropertyChanged -= settings_PropertyChanged;
                    settings.UnSubscribePropertyChangedEvents();
                }

                // The cast throws for a settings object of another type; a null value is accepted
                // and skips the subscriptions below.
                settings = (TargetDrawSettings)value;

                if (window != null)
                {
                    ((TargetDrawForm)window).Settings = settings;
                }

                if (settings != null)
                {
                    settings.VideoOverlayHelper.ForceNewRendering += videoOverlayHelper_ForceNewRendering;
                    settings.PropertyChanged += settings_PropertyChanged;
                }
            }
        }
        #endregion

        #region Variables
        private TargetDrawSettings settings;
        private TDataSink<InterpretedCANData> dataInterface = new TDataSink<InterpretedCANData>();
        /// <summary>
        /// Carries commands and overlay updates out to connected modules; the constructors hand the
        /// same source to the form so it can send as well.
        /// </summary>
        protected TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
        private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();

        /// <summary>
        /// One redraw flag per video overlay stream, indexed by stream number. It starts with
        /// stream 0 only and grows in videoOverlayHelper_ForceNewRendering.
        /// </summary>
        private List<bool> doRedrawVideoOverlay = new List<bool> { false };
        #endregion

        #region Init
        /// <summary>
        /// Constructor for design, builds a form. If you want to call this module without creating a new form use the 
        /// other constructor to add a form.
        /// </summary>
        public View_TargetDraw()
            : base(new TargetDrawForm())
        {
            ((TargetDrawForm)window).CommandOutput = commandOutput;
            // Form_Shown requests the mapped proxies once the form is visible and broadcasts the
            // current settings.
            form.Shown += Form_Shown;
        }

        /// <summary>
        /// Constructor for design.
        /// </summary>
        /// <param name="form">The form for the SFModule.</param>
        public View_TargetDraw(SmartFrameForm form)
            : base(form)
        {
            ((TargetDrawForm)window).CommandOutput = commandOutput;
            form.Shown += Form_Shown;
        }

        /// <summary>
        /// Module specific implementation of the IDisposable Interface.
        /// </summary>
        public override void Dispose()
        {
            if(form != null)
            {
                form.Shown -= Form_Shown;
            }
            // Event handlers are removed first so no further data or command events reach this
            // module while it is torn down.
            dataInterface.GotNewDataEvent -= dataInterface_GotNewDataEvent;
            dataInterface.ClearBuffer();
            commandInput.GotNewDataEvent -= commandInput_GotNewDataEvent;
            commandInput.ClearBuffer();

            if (settings != null)
            {
                settings.PropertyChanged -= settings_PropertyChanged;

                if (settings.VideoOverlayHelper != null)
                {
                    settings.VideoOverlayHelper.ForceNewRendering -= videoOverlayHelper_ForceNewRendering;
                }
                settings.UnSubscribePropertyChangedEvents();

                if (window != null)
                {
                    ((TargetDrawForm)window).Settings = settings;
                }
            }

            // base.Dispose runs while the settings object still exists; the settings are disposed
            // and cleared only afterwards, followed by the form.
            base.Dispose();

            if (settings != null)
            {
                settings.Dispose();
                settings = null;
            }

            if (window != null)
            {
                (window as TargetDrawForm).Dispose();
            }
            window = null;
        }

        /// <summary>
        /// Creates the data interface and command for the module.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            // Uses the runtime type name, so a derived module tags the sink with its own class
            // name.
            string typeName = GetType().Name;
            #region Data Interfaces
            dataInterface.module = typeName;
            dataInterfaces.Add(dataInterface);
            dataInterface.MaxBufferSize = 0;
            dataInterface.GotNewDataEvent += dataInterface_GotNewDataEvent;
            #endregion

            #region Command Interfaces
            // The command input gets a handler, while commandOutput below gets none; it is only
            // raised from UpdateChecks and NotifySettingsChanged.
            dataInterfaces.Add(commandInput);
            commandInput.GotNewDataEvent += commandInput_GotNewDataEvent;
            commandInput.MaxNrDataSources = 10;
            commandInput.MaxBufferSize = 20;

            dataInterfaces.Add(commandOutput);
            #endregion
        }

        /// <summary>
        /// Assignment and parameters for possible actions.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            // A single menu item without text is created; its Tag carries the MenuItemHandling
            // parameters.
            tsmiList = new List<System.Windows.Forms.ToolStripMenuItem>();

            System.Windows.Forms.ToolStripMenuItem popupFileOpenItem = new System.Windows.Forms.ToolStripMenuItem();
            popupFileOpenItem.Tag = new MenuItemHandling(MenuSwitch.NONE, MenuSwitch.DontCare, 0);
            tsmiList.Add(popupFileOpenItem);
        }

        public override bool InitModule()
        {
            ((TargetDrawForm)window).Initialize();

            // The form is initialized before the base initialization runs.
            return base.InitModule();
        }
        #endregion

        #region Events
        #region SetttingsEvent
        /// <summary>
        /// Receives events if changes in the settings has been made.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these display properties force a redraw, and the names must match the property
            // names exactly; any other property change is ignored here.
            if (e.PropertyName == "BackgroundColor" || e.PropertyName == "GuideLines" || 
                e.PropertyName == "SensorDrawing" || e.PropertyName == "ShowBackGroundImage" || 
                e.PropertyName == "BackGroundImage" || e.PropertyName == "BackGroundImagePosition" || 
                e.PropertyName == "BackGroundImageStretch")
            {
                doRedraw = true;
            }
        }
        #endregion

        #region Command Input
        /// <summary>
        /// Receives events if the command input gets new data.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            try
            {
                // UpdateChecks runs for every event, including ones whose data is not an
                // SFCommand, so sync events such as NewFile still reach the form and the overlay
                // helper.
                UpdateChecks(sender, e);
                SFCommand sfCommand = e.NewData as SFCommand;
                if (sfCommand == null)
                {
                    return;
                }

                if (sfCommand.Command == SFCommandSwitch.SetCANSpecIDMapping)
                {
                    HandleSFCommand_NewCANSPec(sfCommand);
                }
                else if (sfCommand.Command == SFCommandSwitch.CHANGE_SENSOR_POSITION
                    && sfCommand.Parameters.Count >= 1)
                {
                    if (driveViewControl != null)
                    {
                        // Parameter 1 is optional: a bool collection is copied to a list and
                        // anything else gives null. The result is stored on the form and also
                        // passed to the drive view.
                        form.sensorUsesGlobalCoordinates = 
                            (sfCommand.Parameters.Count >= 2 && sfCommand.Parameters[1] is ICollection<bool> cb)
                            ? cb.ToList()
                            : null;
                        // If parameter 0 is not a dictionary of sensor positions, null is passed
                        // on.
                        driveViewControl
                            .UpdateSensorPositions(sfCommand.Parameters[0] as Dictionary<int, SensorPosition>, form.sensorUsesGlobalCoordinates);
                        doRedraw = true;
                    }
                }
                else if (sfCommand.Command == SFCommandSwitch.NewAlarmAnalyzerResultsForTargetDraw
                    && sfCommand.Parameters.Count >= 1)
                {
                    // The whole parameter list goes to the form, which interprets the analyzer
                    // results.
                    form.ProcessAnalyzerOutput(sfCommand.Parameters);
                    doRedraw = true;
                }
                else if (sfCommand.Command == SFCommandSwitch.ADD_POLYGON_TO_DRAWINGS
                    && sfCommand.Parameters.Count > 2)
                {
                    // All three parameter types must match; otherwise the command is ignored and
                    // gets no result entry.
                    if (sfCommand.Parameters[0] is Dictionary<string, List<List<PointF>>>
                        && sfCommand.Parameters[1] is bool
                        && sfCommand.Parameters[2] is Dictionary<string, Color>)
                    {
                        bool ok = form.ProcessPolygons(sfCommand.Parameters[0] as Dictionary<string, List<List<PointF>>>,
                            (bool)sfCommand.Parameters[1], sfCommand.Parameters[2] as Dictionary<string, Color>);
                        // The outcome is appended to the command itself, so the sender can read
                        // whether the polygons were accepted.
                        sfCommand.Results.Add(ok);
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions from any branch are reported to ErrorManager and not rethrown, so
                // they do not propagate to the sink that raised the event.
                ErrorManager.Exception(exp);
            }
        }

        /// <summary>
        /// Adds new data to TargetDrawPanel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected override void dataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // UpdateChecks runs before the base handler, so the file time and the forced-update
            // flag are set before the data is processed.
            UpdateChecks(sender, e);

            base.dataInterface_GotNewDataEvent(sender, e);
        }
        private void UpdateChecks(object sender, DataEventArgs e)
        {
            // Only a NewFile sync resets the form's file state.
            if (e.SyncType == SyncType.NewFile)
            {
                (window as TargetDrawForm).HandleNewFileEvent();
            }

            if(e.SyncType == SyncType.NewFile ||
                e.SyncType == SyncType.StartMonitoring)
            {
                // The two flags are exclusive: StartMonitoring gives IsMonitoring true and
                // IsReplaying false, while NewFile gives the reverse.
                if (settings.VideoOverlayHelper != null && settings.VideoOverlayHelper.SpeedDisplaySettings != null)
                {
                    settings.VideoOverlayHelper.SpeedDisplaySettings.IsMonitoring = (e.SyncType == SyncType.StartMonitoring);
                    settings.VideoOverlayHelper.SpeedDisplaySettings.IsReplaying = (e.SyncType == SyncType.NewFile);
                }
                // The overlay helper is pushed on with VideoOverlayHelper sync so connected modules pick up
                // the switch between monitoring and replay.
                this.commandOutput.RaiseNewDataEvent(new DataEventArgs(settings.VideoOverlayHelper, SyncType.VideoOverlayHelper));
            }

            if (e.SyncType == SyncType.NewData &&
                e.NewData is InterpretedCANData canData &&
                settings.VideoOverlayHelper != null && settings.VideoOverlayHelper.SpeedDisplaySettings != null)
            {
                // During data flow the speed display follows the file time of each interpreted
                // data item.
                settings.VideoOverlayHelper.SpeedDisplaySettings.CurrentFileTime = canData.FileTime;
            }

            // Runs for every sync type, so a forced update never survives past the event that
            // requested it.
            CheckForForcingUpdate(e);
        }

        /// <summary>
        /// Checks if new data is necessary independent from the global UPDATE_DATA_PERIOD_MS.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void CheckForForcingUpdate(DataEventArgs e)
        {
            // A forced update is only ever requested for NewData. Every other sync type
            // clears the flag, so a forced update lasts for a single event only.
            if (e.SyncType == SyncType.NewData && settings.VideoOverlayHelper != null)
            {
                // The helper may only raise the flag through ref; it starts false, so an update is
                // forced only when the helper asks for it.
                bool forcedUpdateNeeded = false;
                settings.VideoOverlayHelper.RaiseVideoModuleConntectedCheck(ref forcedUpdateNeeded);
                ForceDoUpdate = forcedUpdateNeeded;
            }
            else
            {
                ForceDoUpdate = false;
            }
        }
        #endregion

        #region CanSpecCheck
        /// <summary>
        /// Compares the interpretation types in the sensor list with the groups from
        /// createNeededInterpretationTypes and logs the ones that are missing. Empty input or no
        /// groups returns without logging.
        /// </summary>
        public void checkCANSpec(InterpretedCANData canData)
        {
            if (canData == null || canData.SensorList == null || canData.SensorList.Count == 0)
            {
                return;
            }

            List<List<InterpretationTypes>> needed = createNeededInterpretationTypes();
            if (needed == null || needed.Count == 0)
            {
                return;
            }

            int counter = 0;
            string infoText = string.Empty;

            foreach (var ls in needed)
            {
                // Iterates a copy so found types can be removed from ls during the loop; this
                // changes the lists returned by createNeededInterpretationTypes.
                foreach (var t in ls.ToList())
                {
                    // The sensor's type is narrowed to short and compared with the needed type as
                    // int.
                    if (canData.SensorList.Count(a => (short)a.InterpretationType == (int)t) > 0)
                    {
                        ls.Remove(t);
                    }
                }

                counter += ls.Count;
                // Every group adds an entry, even a satisfied one. For example, groups [[1],[3]]
                // with only type 1 present give "<>" and then ",<3>", so infoText is "<>,<3>" and
                // counter is 1.
                infoText += string.Format("{0}<{1}>", (string.IsNullOrWhiteSpace(infoText) ? string.Empty : ","), string.Join(",", ls.Select(a => (int)a)));
            }

            // Nothing is logged when every needed type was found.
            if (counter == 0)
            {
                return;
            }

            LogFileManager.Instance.WriteToLogFile($"Insufficient CANSpec Info: {infoText}");
        }

        protected virtual List<List<InterpretationTypes>> createNeededInterpretationTypes()
        {
            // The default is one empty group, so checkCANSpec reports nothing unless a derived
            // class supplies types.
            return new List<List<InterpretationTypes>>() { new List<InterpretationTypes>() };
        }
        #endregion

        #region Update view
        protected override void InitView(InterpretedCANData newInterpretedCANData)
        {
            // The reinit flag is cleared before the form rebuilds itself from the new data.
            doViewReinit = false;
            (window as TargetDrawForm)?.InitForm(newInterpretedCANData);
        }
        #endregion
        #endregion

        #region Updates
        protected override void RedrawCustom()
        {
            // A redraw also runs when the overlay direction changed. It arms every stream flag so
            // each stream's next ForceNewRendering event redraws its overlay exactly once.
            if (doRedraw || (settings != null && settings.VideoOverlayHelper.DirectionChanged))
            {
                for (int j = 0; j < doRedrawVideoOverlay.Count; j++)
                {
                    doRedrawVideoOverlay[j] = true;
                }
                (window as TargetDrawForm)?.DoRedraw(null);
            }
        }

        /// <summary>
        /// Call the update method of the user container.
        /// </summary>
        protected override void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber)
        {
            // Holding viewDataLock keeps this form update from overlapping other code that takes
            // the same lock.
            lock (viewDataLock)
            {
                TargetDrawForm form = window as TargetDrawForm;
                if (form == null)
                {
                    return;
                }
                form.UpdateSensorList(completeSensorList, checkSensorNumber);
            }
        }

        protected override void UpdateData(object newData)
        {
            base.UpdateData(newData);
        }

        protected void videoOverlayHelper_ForceNewRendering(object sender, EventArgs e)
        {
            // Events without stream information count as stream 0.
            int _streamNb = (e is VideoOverlayHelper.EventArgsForStream) ? ((e as VideoOverlayHelper.EventArgsForStream).StreamNb) : 0;
            // The flag list is padded with false entries up to the stream number. For example,
            // stream 2 with a one-entry list adds two flags.
            while (_streamNb >= doRedrawVideoOverlay.Count)
            {
                doRedrawVideoOverlay.Add(false);
            }

            // Draws only when RedrawCustom armed this stream, then clears the flag, so repeated
            // events for the same stream do nothing until the next redraw pass.
            if (doRedrawVideoOverlay[_streamNb])
            {
                settings.VideoOverlayHelper.Updated = false;
                (window as TargetDrawForm).DoRedraw(settings.VideoOverlayHelper);
                doRedrawVideoOverlay[_streamNb] = false;
            }
        }
        #endregion

        #region MultipleViewInterface
        private bool isFirstView;
        bool ISFMultipleView.IsFirstView
        {
            get
            {
                return isFirstView;
            }
            set
            {
                isFirstView = value;
            }
        }
        /// <summary>
        /// Stays -1 until the multiple-view host assigns a source.
        /// </summary>
        private int sourceID = -1;
        int ISFMultipleView.SourceID
        {
            get
            {
                return sourceID;
            }
            set
            {
                sourceID = value;
            }
        }

        public string GroupName
        {
            get
            {
                // The app level is checked before the user level; ResultViewer users get the
                // settings name as the group name.
                if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SFAppType.VECTOR_WERKZEUG_3)
                {
                    return global::SmartFrame.Modules.View.TargetDraw.Properties.Resources.multipleViewGroupNameVW3;
                }
                else if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.ResultViewer)
                {
                    return settings.Name;
                }
                else
                {
                    return global::SmartFrame.Modules.View.TargetDraw.Properties.Resources.multipleViewGroupName;
                }
            }
        }
        public bool EnableMultipleView
        {
            get
            {
                // Multiple view is off for the Pilot, Development, Engineering and ResultViewer
                // user levels and on for any other level.
                return !(SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Pilot
                    || SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Development
                    || SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Engineering
                    || SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.ResultViewer);
            }
        }

        public bool EnableOwnSubMenu
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Sends updated settings to also open viewmodules
        /// </summary>
        /// <param name="changedItem">The changed item subscribable to our settings events, not used here</param>
        /// <returns>return ok if the notification was sent to at least one module</returns>
        public bool NotifySettingsChanged(object changedItem)
        {
            // Returns false only when commandOutput is null, and true as soon as the command has
            // been raised.
            if (commandOutput == null)
            {
                return false;
            }

            // changedItem travels as the only parameter of a SETTINGS_CHANGED command.
            SFCommand command = new SFCommand(SFCommandSwitch.SETTINGS_CHANGED);
            command.Parameters.Add(changedItem);
            this.commandOutput.RaiseNewDataEvent(new DataEventArgs(command));
            return true;
        }

        /// <summary>
        /// Handle Form-Loaded Event and commit settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Form_Shown(object sender, System.EventArgs e)
        {
            // Catches up on a CANSpec mapping that arrived before the drive view had a handle.
            // Monitoring is started first if it is not already running.
            if (canSpecDevices?.Any() == true 
                && driveViewControl?.IsHandleCreated == true)
            {
                if (!Controller.Instance.Monitoring)
                    Controller.Instance.StartMonitoring(true);

                driveViewControl.BeginInvoke((Action)(() =>
                {
                    EnsureHWProxies(canSpecDevices.Keys);
                }));
            }
            // The current settings are broadcast every time the form is shown, whether or not a
            // mapping exists.
            NotifySettingsChanged(this.Settings);
        }

        #endregion
    }
}
