/*
 * Tracks the live status of each configured sensor and TMIB for the configurator view. It keeps
 * SensorStatusWrapper and TMIBStatusWrapper objects keyed by device key in step with the TISF
 * settings, and draws one status drawable per sensor. The add, remove, update and reinit methods
 * rebuild these dictionaries from Master.settings and link each sensor wrapper into the TMIB
 * wrapper that lists it, announcing every change through RequestExecute with a Data record. CAN
 * messages, connection-alive events and compass angle events refresh ticks, flags and angles,
 * while a background thread forces timeouts on devices that are not alive. Dispose stops that
 * thread and detaches the handlers the constructor registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Basic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using Log = SmartFrame.App.Manager.LogManager;
using System.Windows.Threading;
using System.Windows;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.WPF.Controls;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using System.Threading;

using CANSpec = SmartFrame.Basic.CANSpec;
using SmartFrame.App.Module.IO;
namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public partial class SensorStatusProxy : BaseProxy, IDisposable
    {
        /// <summary>
        /// Sleep interval in milliseconds between passes of the timeout watchdog in
        /// watchForTimeout.
        /// </summary>
        public const int IsAliveThreashold = 1200;
        private View_TMEMConfigurator Master;
        //Sensor-Data
        public ObservableDictionary<int, SensorStatusWrapper> SensorStates { get { return sensorStates; } }
        /// <summary>
        /// Sensor wrappers keyed by sensor key. The same wrapper instances are also placed in TMIB
        /// wrappers' SensorStates, so an entry here and in a TMIB always refer to one object.
        /// handleFlags, HandleInstantStatistics and HandleAlive lock on this dictionary.
        /// </summary>
        private ObservableDictionary<int, SensorStatusWrapper> sensorStates = new ObservableDictionary<int,SensorStatusWrapper>();
        /// <summary>
        /// Kept key-for-key alongside sensorStates by addSensorStatus and removeSensorStatus;
        /// UpdateControls positions these and calcSensorDisplacement spreads them apart.
        /// </summary>
        private Dictionary<int, SensorStatusDrawable> sensorStatusDrawables = new Dictionary<int,SensorStatusDrawable>();
        /// <summary>
        /// Wrappers that put each sensor drawable into the base drawables list; the stored instance
        /// is needed so removeSensorStatus can remove exactly that entry again.
        /// </summary>
        private Dictionary<int, DrawableProxy> sensorStatusProxys = new Dictionary<int, DrawableProxy>();
        //TMIB-Data
        public ObservableDictionary<int, TMIBStatusWrapper> TMIBStates { get { return tmibStates; } }
        private ObservableDictionary<int, TMIBStatusWrapper> tmibStates = new ObservableDictionary<int, TMIBStatusWrapper>();
        //CompassData
        private Dictionary<int, int> sensorCompassBits = new Dictionary<int, int>();
        /// <summary>
        /// Per-sensor count of outstanding enableCompassMessageOutput calls, so CompassUpdater is
        /// enabled on the first request and disabled only when the last one is released.
        /// </summary>
        private Dictionary<int, int> sensorCompassRefCount = new Dictionary<int, int>();
        /// <summary>
        /// Set by stopThread; the watchdog loop checks it before each pass, so the thread ends
        /// within about one sleep interval.
        /// </summary>
        private bool cancelThread;
        #region SensorStatus
        /// <summary>
        /// Subscribes to CAN messages and alive-connection events and starts the watchdog at once.
        /// The thread is a background thread, so it does not keep the process running on its own.
        /// </summary>
        public SensorStatusProxy(View_TMEMConfigurator master)
            : base(master.form.MDXControl)
        {
            this.Master = master;
            Master.form.CANMessageReceived += OnCANMessageReceived;
            ConnectionManager.Instance.AliveConnectionStatus += OnAliveConnectionStatus;
            Thread watchDogThread = new Thread(watchForTimeout) { IsBackground = true };
            watchDogThread.Start();
        }

        /// <summary>
        /// Does nothing if the key already has a wrapper. Otherwise it builds the wrapper from the
        /// settings, links it to its TMIB, requests an Add, and creates its drawable. A TMIB added
        /// later picks the sensor up in addTMIBStatus instead, since that method scans tmib.Sensors
        /// for existing wrappers.
        /// </summary>
        public void addSensorStatus(SensorSettings sensor)
        {
            if (sensorStates.ContainsKey(sensor.Key))
                return;
            int sensorKey = sensor.Key;
            //DataModell
            SensorStatusWrapper sensorStatus = new SensorStatusWrapper(sensorKey);
            sensorStatus.HMIName = sensor.HMIName;
            sensorStatus.PropertyChanged += OnSensorStatusWrapperPropertyChanged;
            sensorStatus.CompassCheckChanged += OnCompassCheckChanged;
            // Plan and fine-tuning angles each get their own Angle180180, so later changes to the
            // plan values in updateSensorStatus do not move the fine-tuning values.
            sensorStatus.AzimuthPlan = new Angle180180(sensor.Angle);
            sensorStatus.ElevationPlan = new Angle180180(sensor.Elevation);
            sensorStatus.RollPlan = new Angle180180(sensor.Roll);
            sensorStatus.ZPositionPlan = sensor.Position.Z;
            // Fine-tuning starts equal to the plan, with each isDefined flag false to mark it as
            // not yet set.
            sensorStatus.AzimuthFinetuning = new Angle180180(sensor.Angle);
            sensorStatus.isAzimuthFTDefined = false;
            sensorStatus.ElevationFinetuning = new Angle180180(sensor.Elevation);
            sensorStatus.isElevationFTDefined = false;
            sensorStatus.ZPositionFinetuning = sensorStatus.ZPositionPlan;
            sensorStatus.isZPositionFTDefined = false;
            sensorStates.Add(sensorKey, sensorStatus);
            // A TMIB of -1 means the sensor has no TMIB; a TMIB not yet in tmibStates is skipped
            // here.
            if (sensor.TMIB != -1 && tmibStates.ContainsKey(sensor.TMIB))
                tmibStates[sensor.TMIB].SensorStates[sensor.Key] = sensorStatus;
            RequestExecute(new Data()
            {
                action = Action.Add,
                sensor = sensorStatus
            });
            //VisualModell
            SensorStatusDrawable sensorDrawable = new SensorStatusDrawable();
            sensorDrawable.SensorStatus = sensorStatus;
            sensorStatusDrawables.Add(sensorKey, sensorDrawable);
            DrawableProxy sensorStatusProxy = new DrawableProxy(sensorDrawable);
            sensorStatusProxys.Add(sensorKey, sensorStatusProxy);
            drawables.Add(sensorStatusProxy);
            // Forces a redraw so the new drawable appears.
            TMEMControl.Invalidate();
        }
        /// <summary>
        /// Tolerates a key with no wrapper: drawable and proxy entries are still removed and the
        /// control is redrawn. Event handlers are detached before the wrapper is dropped, so a late
        /// property change on it no longer reaches RequestExecute.
        /// </summary>
        public void removeSensorStatus(int sensorKey)
        {
            SensorStatusWrapper sensorStatus = null;
            // The sensor's settings are needed to find its TMIB. A key no longer in the settings
            // is unlinked from every TMIB state that still lists it.
            if (sensorStates.ContainsKey(sensorKey))
            {
                sensorStatus = sensorStates[sensorKey];
                sensorStatus.PropertyChanged -= OnSensorStatusWrapperPropertyChanged;
                sensorStatus.CompassCheckChanged -= OnCompassCheckChanged;
                if (Master.settings.TISF.Sensors.ContainsKey(sensorKey))
                {
                    SensorSettings sensor = Master.settings.TISF.Sensors[sensorKey];
                    if (sensor.TMIB != -1 && tmibStates.ContainsKey(sensor.TMIB) && tmibStates[sensor.TMIB].SensorStates.ContainsKey(sensorKey))
                        tmibStates[sensor.TMIB].SensorStates.Remove(sensorKey);
                }
                else
                {
                    foreach (TMIBStatusWrapper tmibStatus in tmibStates.Values)
                    {
                        if (tmibStatus.SensorStates.ContainsKey(sensorKey))
                            tmibStatus.SensorStates.Remove(sensorKey);
                    }
                }
                sensorStates.Remove(sensorKey);
                RequestExecute(new Data()
                {
                    action = Action.Remove,
                    sensor = sensorStatus
                });
            }
            if (sensorStatusDrawables.ContainsKey(sensorKey))
                sensorStatusDrawables.Remove(sensorKey);
            if (sensorStatusProxys.ContainsKey(sensorKey))
            {
                if (drawables.Contains(sensorStatusProxys[sensorKey]))
                    drawables.Remove(sensorStatusProxys[sensorKey]);
                sensorStatusProxys.Remove(sensorKey);
            }
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Refreshes only the name and plan values of an existing wrapper and ignores unknown keys;
        /// fine-tuning values, links and drawables stay as they are.
        /// </summary>
        public void updateSensorStatus(SensorSettings sensor)
        {
            if (!sensorStates.ContainsKey(sensor.Key))
                return;
            SensorStatusWrapper sensorStatus = sensorStates[sensor.Key];
            sensorStatus.HMIName = sensor.HMIName;
            sensorStatus.AzimuthPlan.Deg = sensor.Angle;
            sensorStatus.ElevationPlan.Deg = sensor.Elevation;
            sensorStatus.RollPlan.Deg = sensor.Roll;
            sensorStatus.ZPositionPlan = sensor.Position.Z;
        }

        /// <summary>
        /// Removes only wrappers whose key is no longer in the settings. The keys are copied with
        /// ToList because removeSensorStatus changes the dictionary during the loop.
        /// </summary>
        public void resetSensorStatus()
        {
            foreach (int key in sensorStates.Keys.ToList<int>())
            {
                if (!Master.settings.TISF.Sensors.ContainsKey(key))
                    removeSensorStatus(key);
            }
        }
        /// <summary>
        /// Drops every wrapper and creates fresh ones from the settings, so all runtime status held
        /// in the old wrappers is lost; reinitSensorStatus keeps existing wrappers instead.
        /// </summary>
        public void cleanSensorStatus()
        {
            foreach (int key in sensorStates.Keys.ToList<int>())
                removeSensorStatus(key);
            foreach (SensorSettings sensor in Master.settings.TISF.Sensors.Values)
                addSensorStatus(sensor);
        }
        /// <summary>
        /// Removes stale sensors, then updates those still present and adds new ones, so wrappers
        /// that survive keep their runtime status.
        /// </summary>
        public void reinitSensorStatus()
        {
            resetSensorStatus();
            foreach (SensorSettings sensor in Master.settings.TISF.Sensors.Values)
            {
                if (sensorStates.ContainsKey(sensor.Key))
                    updateSensorStatus(sensor);
                else
                    addSensorStatus(sensor);
            }
        }

        public SensorStatusWrapper getSensorStatus(int sensorKey)
        {
            if (sensorStates.ContainsKey(sensorKey))
                return sensorStates[sensorKey];
            return null;
        }

        /// <summary>
        /// Sensors whose IsCompassModulAvailable is not TRUE are ignored, so with no sensors, or
        /// none with a compass module, the result is true.
        /// </summary>
        public bool areAllSensorCompassesCalibrated()
        {
            foreach (SensorStatusWrapper sensor in sensorStates.Values)
            {
                if (sensor.IsCompassModulAvailable == TriState.TRUE && !sensor.IsCompassCalibrated)
                    return false;
            }
            return true; //only return true if all have been calibrated
        }

        internal SensorStatusDrawable getDrawable(int key){
            if (!sensorStatusDrawables.ContainsKey(key)) return null;
            return sensorStatusDrawables[key];
        }
        #endregion

        #region TMIBStatus
        /// <summary>
        /// Does nothing on a duplicate key. The wrapper links only sensors that already have a
        /// wrapper, and its PropertyChanged goes to the same handler that sensor wrappers use.
        /// </summary>
        public void addTMIBStatus(TMIBSettings tmib)
        {
            if (tmibStates.ContainsKey(tmib.Key))
                return;
            TMIBStatusWrapper tmibStatus = new TMIBStatusWrapper();
            tmibStatus.DeviceKey = tmib.Key;
            tmibStatus.SerialNumber = tmib.getSerialAsUInt();
            tmibStatus.HMIName = tmib.HMIName;
            tmibStatus.PropertyChanged += OnSensorStatusWrapperPropertyChanged;
            foreach (int skey in tmib.Sensors)
            {
                if (sensorStates.ContainsKey(skey))
                    tmibStatus.SensorStates[skey] = sensorStates[skey];
            }
            tmibStates.Add(tmib.Key, tmibStatus);
        }

        /// <summary>
        /// Clears the sensor links before removing the wrapper; the sensor wrappers themselves stay
        /// in sensorStates.
        /// </summary>
        public void removeTMIBStatus(int key)
        {
            if (tmibStates.ContainsKey(key))
            {
                tmibStates[key].PropertyChanged -= OnSensorStatusWrapperPropertyChanged;
                tmibStates[key].SensorStates.Clear();
                tmibStates.Remove(key);
            }
        }

        /// <summary>
        /// Rebuilds the sensor links from scratch, so a sensor dropped from tmib.Sensors is
        /// unlinked, then raises a "SensorStates" property change so listeners see the new set.
        /// </summary>
        public void updateTMIBStatus(TMIBSettings tmib)
        {
            if (!tmibStates.ContainsKey(tmib.Key))
                return;
            tmibStates[tmib.Key].SensorStates.Clear();
            foreach (int skey in tmib.Sensors)
            {
                if (sensorStates.ContainsKey(skey))
                    tmibStates[tmib.Key].SensorStates[skey] = sensorStates[skey];
            }
            tmibStates[tmib.Key].HMIName = tmib.HMIName;
            tmibStates[tmib.Key].SerialNumber = tmib.getSerialAsUInt();
            PropagateTMIBPropertyChanged(tmib, new PropertyChangedEventArgs("SensorStates"));
        }

        /// <summary>
        /// Removes every TMIB wrapper and re-adds one for each entry of RealTMIBs, with new
        /// wrappers and sensor links.
        /// </summary>
        public void cleanTMIBStatus()
        {
            foreach (int key in tmibStates.Keys.ToList<int>())
                tmibStates.Remove(key);
            foreach (TMIBSettings tmib in Master.settings.TISF.RealTMIBs)
                addTMIBStatus(tmib);
        }

        /// <summary>
        /// Keeps every key still present in TISF.TMIBs; the key list is copied because entries are
        /// removed while looping.
        /// </summary>
        public void resetTMIBStatus()
        {
            foreach (int key in tmibStates.Keys.ToList<int>())
            {
                if (!Master.settings.TISF.TMIBs.ContainsKey(key))
                    tmibStates.Remove(key);
            }
        }
        /// <summary>
        /// Re-adds or updates each TMIB in RealTMIBs after stale keys are removed, in the same way
        /// reinitSensorStatus does for sensors.
        /// </summary>
        public void reinitTMIBStatus()
        {
            resetTMIBStatus();
            foreach (TMIBSettings tmib in Master.settings.TISF.RealTMIBs)
            {
                if (tmibStates.ContainsKey(tmib.Key))
                    updateTMIBStatus(tmib);
                else
                    addTMIBStatus(tmib);
            }
        }
        public TMIBStatusWrapper getTMIBStatus(int key)
        {
            if (tmibStates.ContainsKey(key))
                return tmibStates[key];
            return null;
        }
        #endregion

        /// <summary>
        /// Sensors go first so TMIB add and update find the current sensor wrappers when they
        /// rebuild their links.
        /// </summary>
        public void reinitDeviceStates()
        {
            reinitSensorStatus();
            reinitTMIBStatus();
        }

        /// <summary>
        /// Sensor keys are checked before TMIB keys, so a key present in both reports the sensor;
        /// an unknown key counts as not alive.
        /// </summary>
        public bool isDeviceAlive(int key)
        {
            if (sensorStates.ContainsKey(key))
                return sensorStates[key].IsAlive;
            if (tmibStates.ContainsKey(key))
                return tmibStates[key].IsAlive;
            return false;
        }

        public void updateStatus()
        {
            foreach (SensorStatusWrapper sensor in sensorStates.Values)
            {
                sensor.updateState();
            }
        }

        /// <summary>
        /// Returns early while the control or its sensor settings are missing. For each sensor that
        /// has both a wrapper and settings, it maps the world X/Y to screen coordinates, applies
        /// the DPI factor, clears the displacement and marks the drawable dirty, then spreads
        /// overlapping drawables.
        /// </summary>
        protected override void UpdateControls()
        {
            if (TMEMControl == null || TMEMControl.Settings == null || TMEMControl.Settings.TISF == null || TMEMControl.Settings.TISF.Sensors == null)
                return;
            foreach (int key in sensorStates.Keys)
            {
                if (TMEMControl.Settings.TISF.Sensors.ContainsKey(key))
                {
                    SensorSettings sensor = TMEMControl.Settings.TISF.Sensors[key];
                    if (sensorStatusDrawables.ContainsKey(key))
                    {
                        Point worldScreenPosition = TMEMControl.WorldToScreen(new Point(sensor.Position.X, sensor.Position.Y));
                        worldScreenPosition.X *= TMEMControl.DpiScalingToUnit;
                        worldScreenPosition.Y *= TMEMControl.DpiScalingToUnit;
                        sensorStatusDrawables[key].Position = worldScreenPosition;
                        // Displacement is reset here so calcSensorDisplacement starts from the
                        // plain projected positions rather than adding to the offsets from the
                        // previous pass.
                        sensorStatusDrawables[key].Displacement = new Vector(0, 0);
                        sensorStatusDrawables[key].isDirty = true;
                    }
                    SensorStatusWrapper sensorStatus = getSensorStatus(key);
                    if (sensorStatus != null)
                    {
                        sensorStatus.updateState();
                    }
                }
            }
            calcSensorDisplacement();
        }

        /// <summary>
        /// Pushes each drawable away from earlier drawables that lie closer than
        /// EMCONSTS.DISPLACEMENT (call it D). The direction comes from the first close neighbour
        /// and stays fixed. Each further close neighbour moves the drawable one more step of D
        /// along it, and the position is re-read after each step. Example: an earlier drawable sits
        /// 0.3D to the left; move becomes (1,0) and target = (D,0) - (0.3D,0) = (0.7D,0).
        /// </summary>
        public void calcSensorDisplacement()
        {
            List<int> lastKeys = new List<int>();
            foreach (int key in sensorStatusDrawables.Keys)
            {
                // The first drawable visited is never moved; it only serves as a reference for the
                // ones after it.
                if (lastKeys.Count == 0)
                {
                    lastKeys.Add(key);
                    continue;
                }
                SensorStatusDrawable curSensorStatusDrawable = sensorStatusDrawables[key];
                Point position = curSensorStatusDrawable.DisplacedPosition;
                int idx = 1;
                Vector move = new Vector();
                bool haveDir = false;
                foreach (int lastKey in lastKeys)
                {
                    Point lastPosition = sensorStatusDrawables[lastKey].DisplacedPosition;
                    Vector dir = position - lastPosition;
                    if (dir.Length < EMCONSTS.DISPLACEMENT)
                    {
                        if (!haveDir)
                        {
                            move = position - lastPosition;
                            // Two drawables at the same spot give no direction, so (1,0) is used
                            // to avoid normalizing a zero vector.
                            if (move.Length == 0) move = new Vector(1, 0);
                            move.Normalize();
                            haveDir = true;
                        }
                        Vector target = move * (EMCONSTS.DISPLACEMENT * idx++);
                        target -= dir;
                        curSensorStatusDrawable.Displacement = target;
                        position = curSensorStatusDrawable.DisplacedPosition;
                    }
                }
                lastKeys.Add(key);
            }
        }
        #region EventHandling

        /// <summary>
        /// Routes alive events by client type: sensor events are matched by client ID, TMIB events
        /// by serial number. Other client types are ignored.
        /// </summary>
        private void OnAliveConnectionStatus(object sender, ConnectionManager.AliveConnectionStatusEventArgs e)
        {            
            switch (Unit.ID2ClientType(e.ClientID))
            {
                case Unit.ClientIDTypes.UMRR:
                    OnSensorAliveEvent(e.Status, e.ClientID, e.Bus);
                    break;
                case Unit.ClientIDTypes.TMIB:
                    OnTMIBv2AliveEvent(e.Status, e.SerialNumber, e.Bus);
                    break;
            }
        }
        /// <summary>
        /// Every sensor whose settings carry this ClientID is updated, not just the first. Keys
        /// that fail validSensorKey are skipped before their settings are read.
        /// </summary>
        private void OnSensorAliveEvent(ConnectionState status, uint ClientID, int Bus)
        {
            foreach (var key in sensorStates.Keys.ToList<int>())
            {
                if (!tisf.validSensorKey(key))
                    continue;
                if (ClientID == tisf.Sensors[key].ClientID)
                {
                    if (status.HasFlag(ConnectionState.OPEN))
                        sensorStates[key].updateTick(Environment.TickCount + 3000); //3sec timeout
                    // The alive check runs for any status, so a connection that is not OPEN gets
                    // no tick refresh but is still re-evaluated.
                    sensorStates[key].forceAliveCheck();
                }
            }
        }
        /// <summary>
        /// Updates only the first TMIB with a matching serial number. NONE, DriverNotAvailable or
        /// ERROR gives ERROR; Connecting or Disconnecting gives INITIALIZED; otherwise OPEN decides
        /// between CONNECTED and DISCONNECTED. Example: OPEN alone gives CONNECTED, data flow OK
        /// and a fresh tick.
        /// </summary>
        private void OnTMIBv2AliveEvent(ConnectionState status, uint SerialNumber, int Bus)
        {            
            foreach (var key in tmibStates.Keys)
            {
                if (!tisf.validTMIBKey(key))
                    continue;
                if (SerialNumber == tisf.TMIBs[key].SerialNumberAsUint)
                {
                    TMIBStatusWrapper tmibStatus = tmibStates[key];
                    if(status == ConnectionState.NONE || status.HasFlag(ConnectionState.DriverNotAvailable) || status.HasFlag(ConnectionState.ERROR))
                        tmibStatus.State = CommunicationState.ERROR;
                    else if(status.HasFlag(ConnectionState.Connecting) || status.HasFlag(ConnectionState.Disconnecting))
                        tmibStatus.State = CommunicationState.INITIALIZED;
                    else
                        tmibStatus.State = status.HasFlag(ConnectionState.OPEN) ? CommunicationState.CONNECTED : CommunicationState.DISCONNECTED;
                    // Data flow is judged apart from State: ERROR together with OPEN gives State
                    // ERROR but data flow OK, because only DriverNotAvailable blocks OK.
                    tmibStatus.DataFlowState = status.HasFlag(ConnectionState.OPEN) && !status.HasFlag(ConnectionState.DriverNotAvailable) ? DataFlowStateControl.DataFlowControlStates.OK : DataFlowStateControl.DataFlowControlStates.NOT_OK;
                    if (status.HasFlag(ConnectionState.OPEN))
                        tmibStatus.updateTick(Environment.TickCount);
                    tmibStatus.forceAliveCheck();
                    break;
                }
            }
        }
        /// <summary>
        /// Handles both wrapper types; the as-casts leave exactly one of sensor and tmib set, and
        /// any other sender is ignored.
        /// </summary>
        private void OnSensorStatusWrapperPropertyChanged(object sender, PropertyChangedEventArgs e) //master->slave infos, slave have an empty reaction-method
        {
            SensorStatusWrapper sensor = sender as SensorStatusWrapper;
            TMIBStatusWrapper tmib = sender as TMIBStatusWrapper;
            if (sensor != null || tmib != null)
                RequestExecute(new Data()
                {
                    action = Action.Property,
                    propertyName = e.PropertyName,
                    sensor = sensor,
                    tmib = tmib
                });
        }
        #endregion

        /// <summary>
        /// Forwards a change made on the TMIB settings as a Property action on its status wrapper;
        /// null arguments or an unknown key do nothing.
        /// </summary>
        public void PropagateTMIBPropertyChanged(TMIBSettings tmib, PropertyChangedEventArgs e)
        {
            if (tmib == null || e == null || !TMIBStates.ContainsKey(tmib.Key))
                return;
            TMIBStatusWrapper tmibStatus = TMIBStates[tmib.Key];
            this.RequestExecute(new Data()
            {
                action = Action.Property,
                propertyName = e.PropertyName,
                tmib = tmibStatus
            });
        }
        
        /// <summary>
        /// Builds two 64-bit masks over the TMIB's valid sensors: relays defined in the settings,
        /// and relays active in each sensor's relay matrix. It then writes each 16-bit slice into
        /// one of the TMIB's four TS2_SDLC matrices; a null tmib maps to key -1 and returns early.
        /// </summary>
        public void UpdateComHubMatrix(TMIBSettings tmib)
        {
            if (!TMIBStates.ContainsKey(tmib?.Key ?? -1))
                return;
            ulong allDefinedMappings = 0;
            ulong allComputedMappings = 0;
            foreach(int key in tmib.Sensors)
            {
                if(tisf.validSensorKey(key) && sensorStates.ContainsKey(key))
                {
                    allDefinedMappings |= tisf.getSensorDefinedRelays(tisf.Sensors[key]);
                    List<List<MappingWrapper>> matrix = sensorStates[key].SensorRelays.Matrix;
                    ulong sensorAssignment = 0;
                    for (int i = 0; i < 64; i++)
                    {
                        // Bit i comes from row i/16, column i%16; for example bit 35 is row 2,
                        // column 3. The relay matrix must therefore have at least four rows of
                        // sixteen.
                        if (matrix[i / 16][i % 16].Active)
                            sensorAssignment = sensorAssignment.SetBit(i);
                    }
                    allComputedMappings |= sensorAssignment;
                }
            }
            TMIBStatusWrapper tmibStatus = TMIBStates[tmib.Key];
            // Refreshing the tick here counts a matrix update as a sign of life for the TMIB.
            tmibStatus.updateTick(Environment.TickCount);
            for (int i = 0; i < 4; i++)
            {
                // Slice i covers bits i*16 to i*16+15; for i = 1 these are bits 16 to 31. The
                // Active value needs a bit both defined and computed, while Mapped uses the
                // defined bits alone.
                SetMatrix(tmibStatus.TS2_SDLC[i].Matrix, (int)((allDefinedMappings & allComputedMappings) >> (i * 16) & 0xFFFFUL), (int)((allDefinedMappings >> (i * 16)) & 0xFFFFUL));
            }
        }

        private void OnCANMessageReceived(object sender, IntrpretedMessageEventArgs args)
        {
            //Message incoming
            CANSpec.Sensor message = args.Message;
            uint ident = args.Data.TriggerdCANFrame.Ident;
            var data = args.Data;
            // Only these interpretation types are handled; any other CAN message is ignored.
            switch ((CANSpec.InterpretationTypes)message.InterpretationType)
            {
                case CANSpec.InterpretationTypes.TRACKED_OBJECTS:
                    {
                        handleTrackedObjects(message, ident);
                        break;
                    }

                // Both types carry the same flag signals and share one handler, which also
                // refreshes the sensor tick.
                case CANSpec.InterpretationTypes.INSTANT_STATISTICS:
                case CANSpec.InterpretationTypes.IO_MONITORING_SENSOR:
                    {
                        HandleInstantStatistics(message);
                        break;
                    }
                case CANSpec.InterpretationTypes.FULL_VERSION_INFO:
                case CANSpec.InterpretationTypes.VERSION_INFO:
                    {
                        handleFlags(message);
                        break;
                    }
                case CANSpec.InterpretationTypes.REQ_FOR_SENSORAPPL_STATE:
                    {
                        HandleAlive(message);
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Flags from version info are applied to the found key without the interface check that
        /// tracked-object messages get.
        /// </summary>
        private void handleFlags(CANSpec.Sensor message)
        {
            int sensorKey = Master.settings.TISF.SensorKey(0, message.BusNr); //sync, since we need at least the FULL_VERSION_INFO to be interpreted first, before we can handle flags
            handleFlags(message, sensorKey);
        }

        /// <summary>
        /// Applies flags only when the device proxy reports a defined UserIfcID equal to ifcID; a
        /// missing proxy or undefined ID skips the message.
        /// </summary>
        private void checkHandleFlags(CANSpec.Sensor message, int sKey, int ifcID)
        {
            //CheckDevice
            IDeviceSWInfo info = Master.GetExistingDeviceProxy(sKey)?.SWInfo();
            if (info != null && info.UserIfcID.IsDefined && (int)info.UserIfcID == ifcID)
            {
                handleFlags(message, sKey);
            }
        }

        /// <summary>
        /// Reads the four flag signals, with -1 for a missing signal; any conversion exception
        /// drops the whole message. For each flag, a present value is applied as SET or NOT_SET (0
        /// means NOT_SET). A missing value turns yellow only if HasFlags reports earlier flags for
        /// the same hash; otherwise it is left as it was. Example: Error_Flag = 1 gives
        /// ERROR_FLAG_SET.
        /// </summary>
        private void handleFlags(CANSpec.Sensor message, int sensorKey)
        {
            if (message == null) return;
            int errorFlag = -1; //undefinied
            int interferenceFlag = -1;
            int blindFlag = -1;
            int rainFlag = -1;

            try
            {
                errorFlag = Convert.ToInt32(InterpretedCANData.GetSignalValue(message.ControlSignals, "Error_Flag") ?? -1);
                interferenceFlag = Convert.ToInt32(InterpretedCANData.GetSignalValue(message.ControlSignals, "Interference") ?? -1);
                // Blind and rain accept either of two signal names, passed together to
                // GetSignalValue.
                blindFlag = Convert.ToInt32(InterpretedCANData.GetSignalValue(message.ControlSignals, "Blind", "Blind_Flag") ?? -1);
                rainFlag = Convert.ToInt32(InterpretedCANData.GetSignalValue(message.ControlSignals, "Rain", "Rain_Flag")?? -1);
            }
            catch { return; }
            // The lock is reentrant for the same thread, so HandleInstantStatistics can call this
            // while it already holds the lock on sensorStates.
            lock (sensorStates)
            {
                if (!sensorStates.ContainsKey(sensorKey))
                    return;
                SensorStatusWrapper sensor = sensorStates[sensorKey];
                sensor.UpdateTrackedObjectsTick();
                sensor.TrackedObjects = FlagStateControl.FlagStates.FLAG_NOT_DEFINED;
                //error_flag
                string hash = sensor.GetFlagsHash(message.InterpretationType, "errorFlag");
                if (errorFlag != -1) //Only use complete flags
                    sensor.SetFlagsFrom(hash);
                if (errorFlag != -1)
                    sensor.Error = errorFlag == 0 ? FlagStateControl.FlagStates.ERROR_FLAG_NOT_SET : FlagStateControl.FlagStates.ERROR_FLAG_SET;
                else if (sensor.HasFlags(hash))
                    sensor.Error = FlagStateControl.FlagStates.FLAG_YELLOW;
                //inference
                hash = sensor.GetFlagsHash(message.InterpretationType, "interferenceFlag");
                if (interferenceFlag != -1) //Only use complete flags
                    sensor.SetFlagsFrom(hash);
                if (interferenceFlag != -1)
                    sensor.Interference = interferenceFlag == 0 ? FlagStateControl.FlagStates.INTERFERENCE_FLAG_NOT_SET : FlagStateControl.FlagStates.INTERFERENCE_FLAG_SET;
                else if (sensor.HasFlags(hash))
                    sensor.Interference = FlagStateControl.FlagStates.FLAG_YELLOW;
                //blind
                hash = sensor.GetFlagsHash(message.InterpretationType, "blindFlag");
                if (blindFlag != -1) //Only use complete flags
                    sensor.SetFlagsFrom(hash);
                if (blindFlag != -1)
                    sensor.Blind = blindFlag == 0 ? FlagStateControl.FlagStates.BLIND_FLAG_NOT_SET : FlagStateControl.FlagStates.BLIND_FLAG_SET;
                else if (sensor.HasFlags(hash))
                    sensor.Blind = FlagStateControl.FlagStates.FLAG_YELLOW;
                //rain
                hash = sensor.GetFlagsHash(message.InterpretationType, "rainFlag");
                if (rainFlag != -1) //Only use complete flags
                    sensor.SetFlagsFrom(hash);
                if (rainFlag != -1)
                    sensor.Rain = rainFlag == 0 ? FlagStateControl.FlagStates.RAIN_FLAG_NOT_SET : FlagStateControl.FlagStates.RAIN_FLAG_SET;
                else if (sensor.HasFlags(hash))
                    sensor.Rain = FlagStateControl.FlagStates.FLAG_YELLOW;
            }
        }

        /// <summary>
        /// Tracked-object messages go through the interface check with 8 as the expected ID; the
        /// ident argument is not used on this path.
        /// </summary>
        private void handleTrackedObjects(CANSpec.Sensor message, uint ident)
        {           
            int sensorKey = Master.settings.TISF.SensorKey(0, message.BusNr); //sync, since we need at least the FULL_VERSION_INFO to be interpreted first, before we can handle flags
            checkHandleFlags(message, sensorKey, 8);
        }

        /// <summary>
        /// Applies the flags, then refreshes the alive tick, all under one lock so the sensor
        /// cannot be removed between the two steps.
        /// </summary>
        private void HandleInstantStatistics(CANSpec.Sensor message)
        {
            if (message == null) return;
            lock (sensorStates)
            {
                int sensorKey = Master.settings.TISF.SensorKey(0, message.BusNr); //sync, since we need at least the FULL_VERSION_INFO to be interpreted first, before we can handle flags
                handleFlags(message, sensorKey);
                if (SensorStates.ContainsKey(sensorKey))
                {
                    SensorStatusWrapper sensor = SensorStates[sensorKey];
                    if (sensor == null) return;
                    sensor.updateTick(Environment.TickCount);
                }
            }
        }
        /// <summary>
        /// Refreshes only the alive tick; flags stay untouched.
        /// </summary>
        private void HandleAlive(CANSpec.Sensor message)
        {
            if (message == null) return;
            lock (sensorStates)
            {
                int sensorKey = Master.settings.TISF.SensorKey(0, message.BusNr); //sync, since we need at least the FULL_VERSION_INFO to be interpreted first, before we can handle flags
                if (SensorStates.ContainsKey(sensorKey))
                {
                    SensorStatusWrapper sensor = SensorStates[sensorKey];
                    if (sensor == null) return;
                    sensor.updateTick(Environment.TickCount);
                }
            }
        }
        #region Compass Actions
        /// <summary>
        /// A compass check change only needs a redraw, since the drawables read their state from
        /// the wrapper.
        /// </summary>
        private void OnCompassCheckChanged(object sender, CompassCheckChangedEventArgs e)
        {
            TMEMControl.Invalidate();
        }
        #endregion
        #region Helper
        /// <summary>
        /// Writes bit index = i * rowCount + j of value to Active and of assignment to Mapped on
        /// the mirrored cell. For a 4x4 matrix, i = 0 and j = 1 use bit 1 and write cell [3][2].
        /// Each write is queued on the WPF dispatcher with BeginInvoke, so it happens later on the
        /// UI thread. index is declared inside the loop, so each queued delegate keeps its own
        /// value.
        /// </summary>
        private void SetMatrix(List<List<MappingWrapper>> matrix, int value, int assignment)
        {
            for (int i = 0; i < matrix.Count; i++)
            {
                for (int j = 0; j < matrix[i].Count; j++)
                {
                    int index = i * matrix.Count + j;
                    // Action<int, int> resolves to System.Action<T1,T2> because the nested Action
                    // enum declared below is not generic.
                    Application.Current.Dispatcher.BeginInvoke(new Action<int, int>((x, y) =>
                    {
                        matrix[matrix.Count - 1 - x][matrix.Count - 1 - y].Active = CalcUtil.IsBitSet(value, index);
                        matrix[matrix.Count - 1 - x][matrix.Count - 1 - y].Mapped = CalcUtil.IsBitSet(assignment, index);
                    }), i, j);
                }
            }
        }
        #endregion

        /// <summary>
        /// Every IsAliveThreashold ms, forces a data-flow and flag timeout on each wrapper that is
        /// not alive. Snapshots via ToList let the dictionaries change between passes. Any
        /// exception is swallowed, and the sleep sits in finally, so a failing pass still waits
        /// before the next one.
        /// </summary>
        private void watchForTimeout()
        {
            while (!cancelThread)
            {
                try
                {
                    foreach (SensorStatusWrapper s in SensorStates.Values.ToList())
                    {
                        if (!s.IsAlive)
                            s.forceDataFlowAndFlagTimeout();
                    }
                    foreach (TMIBStatusWrapper t in TMIBStates.Values.ToList())
                    {
                        if (!t.IsAlive)
                            t.forceDataFlowAndFlagTimeout();
                    }
                }
                catch { } finally { Thread.Sleep(IsAliveThreashold); }
            }
        }

        public void stopThread()
        {
            cancelThread = true;
        }
        #region Dispose
        /// <summary>
        /// Stops the watchdog and drops status for devices no longer in the settings before
        /// detaching handlers. Master is cleared last, so a second call skips the unsubscribe
        /// block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stopThread();
                resetSensorStatus();
                resetTMIBStatus();
                if (Master != null)
                {
                    if (Master.form != null)
                        Master.form.CANMessageReceived -= OnCANMessageReceived;
                    ConnectionManager.Instance.AliveConnectionStatus -= OnAliveConnectionStatus;
                    Master = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Compass Message
        /// <summary>
        /// Only the first request calls CompassUpdater.Enable; a false result leaves the count at 0
        /// and subscribes nothing. Later requests only raise the count, and each successful one
        /// adds one SensorAngleChanged subscription. Example: two calls give count 2, one Enable
        /// and two subscriptions. Exceptions are swallowed and 555 is ignored as it stands.
        /// </summary>
        public void enableCompassMessageOutput(SensorSettings sensor)
        {
            try
            {
                if (Master.settings.TISF.Bus(sensor) == 555)
                    return;
                lock (sensorCompassRefCount)
                {
                    if (!sensorCompassRefCount.ContainsKey(sensor.Key))
                        sensorCompassRefCount.Add(sensor.Key, 0);
                    if (sensorCompassRefCount[sensor.Key] > 0 || CompassUpdater.Instance.Enable(Master, sensor))
                    {
                        sensorCompassRefCount[sensor.Key]++;
                        Log.Log(string.Format("CompassData enabled Sensor: {0} RefCount: {1}", sensor.Key, sensorCompassRefCount[sensor.Key]));
                        CompassUpdater.Instance.SensorAngleChanged += Instance_SensorAngleChanged;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Each call undoes one successful enable: lowers the count and removes one subscription.
        /// When the count reaches 0 it disables the compass and drops the entry. Calls with no
        /// outstanding enable return without change, and exceptions are swallowed.
        /// </summary>
        public void disableCompassMessageOutput(SensorSettings sensor)
        {
            try
            {
                if (Master.settings.TISF.Bus(sensor) == 555)
                    return;
                lock (sensorCompassRefCount)
                {
                    if (!sensorCompassRefCount.ContainsKey(sensor.Key) || sensorCompassRefCount[sensor.Key] == 0)
                        return;
                    sensorCompassRefCount[sensor.Key]--;
                    Log.Log(string.Format("CompassData disabled Sensor: {0} RefCount: {1}", sensor.Key, sensorCompassRefCount[sensor.Key]));
                    CompassUpdater.Instance.SensorAngleChanged -= Instance_SensorAngleChanged;

                    if (sensorCompassRefCount[sensor.Key] == 0)
                    {
                        CompassUpdater.Instance.Disable(sensor);
                        sensorCompassRefCount.Remove(sensor.Key);
                    }
                }
            }
            catch { }
        }
        #endregion
        /// <summary>
        /// Accepts only events raised by CompassUpdater for a known sensor. The alive tick is
        /// refreshed before the angle values are copied. The renderer's aux data is refreshed even
        /// when one of those setters throws.
        /// </summary>
        private void Instance_SensorAngleChanged(object sender, SensorAngleEventArgs e)
        {
            if (!(sender is CompassUpdater))
                return;
            SensorStatusWrapper sw = getSensorStatus(e.SensorKey);
            if (sw == null)
                return;
            sw.updateTick(Environment.TickCount);
            try
            {
                sw.IsCompassCalibrated = e.IsCalibrated;
                // The ACC calibration state is taken from the compass calibration state; the event
                // carries no separate value for it.
                sw.IsACCCalibrated = sw.IsCompassCalibrated;
                sw.ElevationActual = new Angle180180(e.PitchAngle);
                sw.RollActual = new Angle180180(e.RollAngle);
                sw.LastCompassMesageTick = Environment.TickCount;
            }
            catch { }
            TMEMControl.sensorRenderer.UpdateAuxData();
        }

        /// <summary>
        /// Request record passed to RequestExecute. It derives from MouseEventArgs built with no
        /// button, zero clicks, zero coordinates and zero delta, so only the added properties carry
        /// meaning.
        /// </summary>
        public class Data : System.Windows.Forms.MouseEventArgs
        {
            public Action action { get; set; }
            public string propertyName { get; set; }
            public SensorStatusWrapper sensor { get; set; }
            public TMIBStatusWrapper tmib { get; set; }
            public Action reaction { get; set; }
            public Data()
                : base(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0)
            {
                // Starts with Idle so a receiver that sets no reaction is left in a neutral state.
                reaction = Action.Idle;
            }
        }
        /// <summary>
        /// Nested enum that, inside this class, takes the place of System.Action where the name is
        /// used without type arguments.
        /// </summary>
        public enum Action
        {
            Property,
            Remove,
            Add,
            Idle
        }
    }
}
