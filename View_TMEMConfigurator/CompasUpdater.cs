/*
 * Polls enabled TMEM sensors for accelerometer angles and module temperature on a background
 * worker and raises events when either changes. Enable records a sensor's bus, ID and serial under
 * its key and starts the worker if none is running. Disable removes the key and stops the worker
 * once no keys remain. Every 50 ms the worker builds status requests under internalLock, awaits
 * their update through the master's StatusHelper, then passes each result to OnSensorAngelChanged
 * or OnSensorModCtrlChanged. Those two compare the result with a per-key cache and raise an event
 * only on change or when TimeoutOccured reports the 1000 ms limit for the cached timestamp.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.App.Manager;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Carries one accelerometer reading for a sensor key, and is also kept as the cached value
    /// that later readings are compared against.
    /// </summary>
    public class SensorAngleEventArgs : EventArgs
    {
        public SensorAngleEventArgs(int sensorKey, bool isCalibrated, float rollAngle, float pitchAngle)
        {
            SensorKey = sensorKey;
            IsCalibrated = isCalibrated;
            RollAngle = rollAngle;
            PitchAngle = pitchAngle;
        }

        public int SensorKey
        {
            get;
            private set;
        }

        public bool IsCalibrated
        {
            get;
            private set;
        }

        public float RollAngle
        {
            get;
            private set;
        }

        public float PitchAngle
        {
            get;
            private set;
        }

        /// <summary>
        /// Overloads rather than overrides object.Equals, so only direct calls use this tolerance.
        /// Angles count as equal when they differ by less than 0.1, so roll 10.00 against 10.05
        /// matches and 10.0 against 10.2 does not.
        /// </summary>
        public bool Equals(SensorAngleEventArgs other)
        {
            return other != null && other.SensorKey == SensorKey && other.IsCalibrated == IsCalibrated
            && Math.Abs(other.RollAngle - RollAngle) < 0.1f && Math.Abs(other.PitchAngle - PitchAngle) < 0.1f;
        }
    }

    public class SensorModCtrlDataEventArgs : EventArgs
    {
        public SensorModCtrlDataEventArgs(int sensorKey, int T)
        {
            SensorKey = sensorKey;
            Temperature = T;
        }

        public int SensorKey { get; private set; }

        public int Temperature { get; private set; }

        /// <summary>
        /// Temperatures within 1 degree count as equal, so 25 against 26 matches and 25 against 27
        /// does not.
        /// </summary>
        public bool Equals(SensorModCtrlDataEventArgs other)
        {
            return other != null && other.SensorKey == SensorKey && Math.Abs(other.Temperature - Temperature) <= 1;
        }
    }
    /// <summary>
    /// Process-wide singleton that owns the polling thread, the registered sensors and the cache of
    /// their last reported values.
    /// </summary>
    public class CompassUpdater
    {
        internal static string ModuleName;
        /// <summary>
        /// Polling period in milliseconds, used as the WaitOne timeout in the worker loop.
        /// </summary>
        private const int Interval = 50;

        #region SingleTon Pattern
        private static CompassUpdater _this;
        private Thread thread;
        private ManualResetEvent stopEvent;
        private View_TMEMConfigurator internalMaster; // ref to TMEMConf master

        /// <summary>
        /// Created on first access, and the same instance is returned afterwards.
        /// </summary>
        public static CompassUpdater Instance
        {
            get
            {
                if (_this == null)
                {
                    _this = new CompassUpdater();
                }
                return _this;
            }
        }

        #endregion

        /// <summary>
        /// Maps sensor key to (bus, sensor ID, device serial). The worker reads only the serial,
        /// and skips results whose serial is 0.
        /// </summary>
        private Dictionary<int, Tuple<int, int, uint>> SensorDict = new Dictionary<int, Tuple<int, int, uint>>();
        /// <summary>
        /// Last value raised per sensor key, with the tick count of that event, used to suppress
        /// repeated events.
        /// </summary>
        private Dictionary<int, SensorData> CurrentSensorResults = new Dictionary<int, SensorData>();
        private object internalLock = new object();

        private CompassUpdater()
        {
            if (ModuleName == null)
            {
                ModuleName = GetType().Name;
            }
        }

        #region Acc Update
        public event SensorAngleEventHandler SensorAngleChanged;

        /// <summary>
        /// Readings for keys that TISF does not accept are dropped. A key with no cache entry is
        /// stored without raising an event. Enable, however, seeds a default entry whose key is -1,
        /// so the first real reading after Enable differs and does raise one.
        /// </summary>
        private void OnSensorAngelChanged(int sensorKey, bool isCalibrated, float rollAngle, float pitchAngle)
        {
            SensorAngleEventArgs sender;
            if (internalMaster?.settings?.TISF.validSensorKey(sensorKey) == true)
            {
                sender = new SensorAngleEventArgs(sensorKey, isCalibrated, rollAngle, pitchAngle);
                bool changed = false;
                lock (internalLock)
                {
                    // sender freshness criteria check
                    if (!CurrentSensorResults.ContainsKey(sensorKey))
                    {
                        // not yet updated, so update them on first Worker Tick.
                        CurrentSensorResults[sensorKey] = new SensorData { AccData = sender };
                        return;
                    }
                    // Updates the cache and raises the event when the new reading differs from the
                    // cached one, or when TimeoutOccured reports the 1000 ms limit for the cached
                    // timestamp, so an unchanged value is still raised periodically.
                    if (!(CurrentSensorResults[sensorKey].AccData.Equals(sender) &&
                         !ThreadUtils.TimeoutOccured(CurrentSensorResults[sensorKey].LastUpdateAcc, 1000)))
                    {
                        CurrentSensorResults[sensorKey].AccData = sender;
                        CurrentSensorResults[sensorKey].LastUpdateAcc = Environment.TickCount;
                        changed = true;
                    }
                }
                // Raised outside the lock so that handlers run without holding internalLock.
                if (changed && SensorAngleChanged != null)
                {
                    // only then finnalay trigger if really something changed
                    SensorAngleChanged.Invoke(this, sender);
                }
            }
        }
        #endregion

        #region ModCtrl Update
        public event SensorModCtrlEventHandler SensorModCtrlDataChanged;

        /// <summary>
        /// Same flow as the angle path, but keyed on temperature with its own timestamp, so the two
        /// kinds of data refresh independently.
        /// </summary>
        private void OnSensorModCtrlChanged(int sensorKey, int temperature)
        {
            SensorModCtrlDataEventArgs sender;
            if (internalMaster?.settings?.TISF.validSensorKey(sensorKey) == true)
            {
                sender = new SensorModCtrlDataEventArgs(sensorKey, temperature);
                bool changed = false;
                lock (internalLock)
                {
                    // sender freshness criteria check
                    if (!CurrentSensorResults.ContainsKey(sensorKey))
                    {
                        // not yet updated, so update them on first Worker Tick.
                        CurrentSensorResults[sensorKey] = new SensorData { ModCtrlData = sender };
                        return;
                    }


                    // Raises the event when the temperature moves by more than 1 degree, or when
                    // the 1000 ms check on LastUpdateMC reports a timeout.
                    if (!(CurrentSensorResults[sensorKey].ModCtrlData.Equals(sender) &&
                         !ThreadUtils.TimeoutOccured(CurrentSensorResults[sensorKey].LastUpdateMC, 1000)))
                    {
                        CurrentSensorResults[sensorKey].ModCtrlData = sender;
                        CurrentSensorResults[sensorKey].LastUpdateMC = Environment.TickCount;
                        changed = true;
                    }
                }
                if (changed && SensorModCtrlDataChanged != null)
                {
                    // only then finnalay trigger if really something changed
                    SensorModCtrlDataChanged.Invoke(this, sender);
                }
            }
        }
        #endregion

        /// <summary>
        /// Stops the worker before clearing, so the next Enable starts a fresh thread with an empty
        /// cache. internalMaster is not cleared here.
        /// </summary>
        public void Reset()
        {
            StopWorkerThread();
            lock (internalLock)
            {
                SensorDict.Clear();
                CurrentSensorResults.Clear();
            }
        }

        /// <summary>
        /// Enable acc updating for a compass
        /// </summary>
        /// <param name="master">view reference to master</param>
        /// <param name="sensor">sensor reference</param>
        /// <returns>true for ok or false for error.</returns>
        public bool Enable(View_TMEMConfigurator master, SensorSettings sensor)
        {
            // The master is stored only if none is set. Later calls keep the earlier master until
            // the last sensor is disabled.
            if (internalMaster == null)
            {
                lock (internalLock)
                {
                    internalMaster = master;
                }
            }
            // Returns false without registering anything when the master has no TISF settings.
            if (internalMaster?.settings?.TISF == null) { return false; }

            int bus = internalMaster.settings.TISF.Bus(sensor);
            return this.Enable(sensor.Key, bus, sensor.SensorID, sensor.SerialNumberAsUInt32);
        }

        public void Disable(SensorSettings sensor)
        {
            this.Disable(sensor.Key);
        }
        #region private underlying implementation
        /// <summary>
        /// Enabling a key that is already registered keeps its original tuple but resets its cache
        /// entry, so the next readings raise events again.
        /// </summary>
        private bool Enable(int sensorKey, int bus, int sensorId, uint deviceSerial)
        {
            lock (internalLock)
            {
                if (!SensorDict.ContainsKey(sensorKey))
                {
                    SensorDict.Add(sensorKey, new Tuple<int, int, uint>(bus, sensorId, deviceSerial));
                }
                // The fresh SensorData carries default args with key -1, which guarantees that the
                // first real reading compares as changed.
                CurrentSensorResults[sensorKey] = new SensorData();
                if (thread == null)
                {
                    stopEvent = new ManualResetEvent(false);
                    thread = new Thread(WorkerThread);
                    thread.Start();
                }
            }
            return true;
        }


        /// <summary>
        /// The cache entry for the key is left in CurrentSensorResults. Only SensorDict membership
        /// controls polling.
        /// </summary>
        private void Disable(int sensorKey)
        {
            lock (internalLock)
            {
                if (!SensorDict.ContainsKey(sensorKey))
                {
                    return;
                }
                SensorDict.Remove(sensorKey);
                if (SensorDict.Keys.Count == 0)
                {
                    StopWorkerThread();
                    // Dropping the master lets the next Enable supply a new one.
                    internalMaster = null; // not longer accessible
                }
            }
        }
        /// <summary>
        /// Builds a diagnostic text with the serial as 8 hex digits and the mask as 4, for example
        /// serial 0x12AB becomes SN:0x000012AB.
        /// </summary>
        private static string err(uint SerialNb, StatusRequest sr, string txt)
        {
            return string.Format("SN:0x{0:X8} {1}:0x{2:X4} {3}", SerialNb, sr.InterpretationType, sr.Mask, txt);
        }

        #endregion

        /// <summary>
        /// Per-key cache entry. Both timestamps start at creation time.
        /// </summary>
        private class SensorData
        {
            public SensorAngleEventArgs AccData { get; set; } = new SensorAngleEventArgs(-1, false, 0.0f, 0.0f);
            public SensorModCtrlDataEventArgs ModCtrlData { get; set; } = new SensorModCtrlDataEventArgs(-1, 0);
            public long LastUpdateAcc { get; set; } = Environment.TickCount;
            public long LastUpdateMC { get; set; } = Environment.TickCount;
        }
        /// <summary>
        /// Each cycle has two phases. Request objects are collected under the lock, but the awaited
        /// update and the dispatch to the handlers run outside it.
        /// </summary>
        private async void WorkerThread()
        {
            // Keeps its own reference to the event, so that closing it at exit does not affect a
            // newer event created by a later Enable.
            ManualResetEvent localStop = stopEvent;

            // WaitOne returns true once stop is signalled, which ends the loop. Otherwise the loop
            // polls every Interval, which is 50 ms. The loop also ends when no stop event was
            // set up.
            while (localStop != null && !localStop.WaitOne(Interval, false))
            {
                try
                {
                    // Pairs each request with its device serial so that results can be filtered
                    // after the update.
                    List<Tuple<uint, StatusRequest>> buffer = new List<Tuple<uint, StatusRequest>>();
                    lock (internalLock)
                    {
                        foreach (int k in SensorDict.Keys)
                        {
                            Tuple<int, int, uint> devDict = SensorDict[k];

                            // Falls back to GetValidDeviceProxy when no proxy is found for the
                            // key. Sensors with no proxy or no SW info get no requests in this
                            // cycle.
                            DeviceProxy device = internalMaster.GetDeviceProxy(k);
                            if (device == null)
                            {
                                // find key stored in pprofile and get its device proxy
                                device = internalMaster.GetValidDeviceProxy(k);
                            }
                            IDeviceSWInfo swInfo = device != null ? device.SWInfo() : null;
                            if (swInfo != null)
                            {

                                var req = new System.Collections.Generic.List<StatusBatchHelper.RequestTemplate>();
                                // tmem sensors needs TMInterfaceInfo (0x0410) and ModCtrl (0x0411)
                                req.Add(new StatusBatchHelper.RequestTemplate(InterpretationTypes.BusDataTM_TMInterfaceInfo,
                                    StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.BusDataTM_TMInterfaceInfo),
                                    (InterfaceID)swInfo.UserIfcID.Value,
                                    0));
                                req.Add(new StatusBatchHelper.RequestTemplate(InterpretationTypes.BusDataTM_ModControl,
                                    2ul,
                                    (InterfaceID)swInfo.UserIfcID.Value,
                                    0));
                                // GetRequests may return null, which is treated the same as an
                                // empty result.
                                var sr = StatusBatchHelper.GetRequests(internalMaster, swInfo, req); // returns a collection of requests or null.
                                if (sr != null && sr.Any())
                                {
                                    foreach (var r in sr)
                                    {
                                        buffer.Add(new Tuple<uint, StatusRequest>(devDict.Item3, r));
                                    }
                                }
                            }
                        }
                    }

                    // When the master or its StatusHelper is missing, a completed task is awaited
                    // instead, and the dispatch loop below then sees whatever results the requests
                    // already hold.
                    await (internalMaster?.StatusHelper?.UpdateRequestsAsync(buffer.Select(a => a.Item2), 1000, 50, 1000, this) ?? Task.FromResult(false));
                    foreach (var t in buffer)
                    {
                        // A device serial of 0 is skipped, so such sensors never raise events.
                        if (t.Item1 == 0) { continue; }
                        var sr = t.Item2;
                        if (sr?.Result != null)
                        {
                            var ir = sr.Result as StatusResult<IDeviceStatus>;
                            if (ir == null) { continue; }
                            switch (sr.InterpretationType)
                            {
                                case InterpretationTypes.BusDataTM_TMInterfaceInfo: // 0x0410
                                    var tmi = ir.Parameter as TMInterfaceInfo;
                                    if (tmi == null || !tmi.hasValidParameter) { continue; }
                                    // Any AccCalStatus above zero is reported as calibrated.
                                    OnSensorAngelChanged(sr.DeviceInfo.Key, // int nodeNb, 
                                                            tmi.AccCalStatus > 0, // bool isCalibrated, 
                                                            tmi.AccRollAngle, // float rollAngle, 
                                                            tmi.AccPitchAngle); // float pitchAngle);
                                    break;
                                case InterpretationTypes.BusDataTM_ModControl: // 0x0411
                                    var mc = ir.Parameter as ModControlStatus;
                                    if (mc != null && mc.hasValidParameter)
                                    {
                                        // Converts Kelvin to Celsius and truncates first, so 298.6
                                        // K becomes 298 and then 25.
                                        OnSensorModCtrlChanged(sr.DeviceInfo.Key, // int nodeNb, 
                                                                (int)mc.Temperature - 273);
                                    }

                                    break;
                                default:
                                    // this should not be reached
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // DON'T LET TE UNEXPECTED EXCEPTION DISTURB THE ODER MAIN APPLICATION
                    ErrorManager.Exception(ex,
                        nameof(CompassUpdater) + " Worker Thread break to unexpected Exception.");
                    // Any exception ends polling. The thread field is cleared and the stop event
                    // is set, so the loop condition fails on its next check.
                    thread = null;
                    if (localStop != null)
                    {
                        localStop.Set();
                    }
                }
            }
            // Closes the event this loop used. The shared field is cleared only if it still refers
            // to that same event.
            if (localStop != null)
            {
                localStop.Close();
                if (stopEvent == localStop)
                {
                    stopEvent = null;
                }
            }
        }

        /// <summary>
        /// Signals stop, waits up to 200 ms for the thread to finish, and aborts it if it has not
        /// stopped. The thread field is cleared in every case.
        /// </summary>
        private void StopWorkerThread()
        {
            if (stopEvent != null)
            {
                stopEvent.Set();
            }
            if (thread != null)
            {
                thread.Join(200);
                if (thread?.ThreadState != ThreadState.Stopped)
                {
                    thread?.Abort();
                }
                thread = null;
            }
        }
    }
}
