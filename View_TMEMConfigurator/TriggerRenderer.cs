/*
 * Draws a relay symbol and a queue-length graphic for each trigger, caching one RelayDrawing and
 * one QueueLengthDrawing per TriggerSettings in dictionaries that fill lazily on first request.
 * Update walks tisf.Trigger under its lock: it invalidates both drawings of triggers whose
 * settings are not valid, and builds lines for valid ones that are not yet drawn. Live sensor data
 * arrives through UpdateRelays, as relay assignment and state bitmasks, and through UpdateQueues,
 * as CAN target signals carrying zone numbers and queue lengths; both change drawing state that
 * later line builds render. Settings changes dispose cached relay drawings or invalidate triggers,
 * and the constructor registers a TriggerSoundProxy with the control's HMI controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows;
using System.ComponentModel;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.ControlProxies;


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    class TriggerRenderer : RenderControlTMEM
    {

        /// <summary>
        /// Entries are created by getRelayDrawingObject and removed when a trigger is reset, when
        /// its key leaves tisf, or when the settings are replaced. The field is set to null on
        /// Dispose, after which the getters return null.
        /// </summary>
        Dictionary<TriggerSettings, RelayDrawing> calculatedTriggerRelays = new Dictionary<TriggerSettings, RelayDrawing>();
        /// <summary>
        /// Entries are removed only through RemoveCalculatedQueueEntry, which invalidates and
        /// disposes each drawing first.
        /// </summary>
        Dictionary<TriggerSettings, QueueLengthDrawing> calculatedQueues = new Dictionary<TriggerSettings, QueueLengthDrawing>();


        public TriggerRenderer(MDXTMEMControl master)
            : base(master)
        {
            TMEMControl.HMIControls.Add(new TriggerSoundProxy(master));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            if (disposing)
            {
                if (calculatedTriggerRelays != null)
                {
                    lock (calculatedTriggerRelays)
                    {
                        foreach (RelayDrawing s in calculatedTriggerRelays.Values)
                            if (s != null)
                                s.Dispose();
                        calculatedTriggerRelays.Clear();
                    }
                    calculatedTriggerRelays = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A queue drawing is cached under its own key, so invalidating a trigger also invalidates
        /// that drawing explicitly. This creates the drawing if none is cached yet.
        /// </summary>
        protected override void InvalidateSafe(object o)
        {
            base.InvalidateSafe(o);
            TriggerSettings t = o as TriggerSettings;
            if (t == null)
                return;
            QueueLengthDrawing qld = getQueueLengthDrawingObject(t);
            if (qld != null)
                Invalidate(qld);
        }

        /// <summary>
        /// For each trigger the queue drawing is handled before the relay. Settings that are not
        /// valid remove both from the display. Valid ones are built only when hasObject does not
        /// already report them.
        /// </summary>
        public override void Update()
        {
            lock (tisf.Trigger)
            {
                foreach (TriggerSettings ts in tisf.Trigger.Values)
                {
                    bool validTrigger = tisf.validSettings(ts);
                    QueueLengthDrawing qld = getQueueLengthDrawingObject(ts);
                    if (qld != null)
                    {
                        if (!validTrigger)
                            Invalidate(qld);
                        else if (!hasObject(qld))
                            Update(qld);
                    }
                    if (!validTrigger)
                        Invalidate(ts);
                    else if (!hasObject(ts))
                        Update(ts);


                }
            }
        }


        #region DRAW TRIGGERPOINT RELAY
        /// <summary>
        /// Relay lines are stored under the trigger as key, so Invalidate(ts) removes them; a null
        /// drawing, which occurs after Dispose, draws nothing.
        /// </summary>
        private void Update(TriggerSettings ts)
        {
            RelayDrawing rd = getRelayDrawingObject(ts);
            if (rd == null)
                return;

            rd.State = rd.State;
            RenderControl.UpdateLines(ts, rd.CreateLines());
            lock (LineObjects)
            {
                LineObjects.Add(ts);
            }
        }

        private void Update(QueueLengthDrawing qld)
        {
            if (qld == null)
                return;

            RenderControl.UpdateLines(qld, qld.CreateLines());
            lock (LineObjects)
            {
                LineObjects.Add(qld);
            }
        }



        public enum RelayStates { Unknown, UnAssigned, Active, NotActive };


        /// <summary>
        /// Bit n of Assignment and of States describes relay n. For each trigger listed on the
        /// sensor that still points back to it, the relay number is looked up. A negative number
        /// gives Unknown, a clear assignment bit gives UnAssigned, a clear state bit gives
        /// NotActive, and otherwise the state is Active. A missing relay drawing returns from the
        /// whole method, skipping the repaint.
        /// </summary>
        internal void UpdateRelays(int SensorKey, UInt64 Assignment, UInt64 States)
        {
            if (!tisf.validSensorKey(SensorKey))
                return;

            SensorSettings ss = tisf.Sensors[SensorKey];

            SensorCompleteData scd = TMEMControl.getSensorData(SensorKey);

            // Iterates a copy of the sensor's trigger list.
            foreach (int TriggerKey in ss.Triggers.ToList())
            {
                if (tisf.validTriggerKey(TriggerKey))
                {
                    TriggerSettings ts = tisf.Trigger[TriggerKey];
                    if (ts.Sensor == SensorKey)
                    {
                        RelayDrawing rd = getRelayDrawingObject(ts);
                        if (rd == null)
                            return;

                        // Example: relay 3 with Assignment 0b1000 and States 0 gives NotActive;
                        // with States 0b1000 it gives Active; with Assignment 0 it gives
                        // UnAssigned.
                        int relay = scd.getSensorRelay(ts.TriggerPointSettings.AssignedToRelay);

                        if (relay < 0)
                            rd.State = RelayStates.Unknown;
                        else if ((Assignment & ((UInt64)1 << relay)) == 0)
                            rd.State = RelayStates.UnAssigned;
                        else if ((States & ((UInt64)1 << relay)) == 0)
                            rd.State = RelayStates.NotActive;
                        else
                            rd.State = RelayStates.Active;
                    }
                }
            }
            // A single repaint after every matching trigger's state has been set.
            RenderControl.Invalidate();

        }

        /// <summary>
        /// Returns the cached drawing or creates and caches a new one under the lock; it returns
        /// null after Dispose or for a null trigger.
        /// </summary>
        internal RelayDrawing getRelayDrawingObject(TriggerSettings ts)
        {
            if (calculatedTriggerRelays == null || ts == null)
                return null;

            lock (calculatedTriggerRelays)
            {
                if (calculatedTriggerRelays.ContainsKey(ts))
                    return calculatedTriggerRelays[ts];
                RelayDrawing rd = new RelayDrawing(ts, TMEMControl);
                calculatedTriggerRelays[ts] = rd;
                return rd;
            }
        }
        #endregion

        #region DRAW + CALCULATE QUEUE POSITION

        /// <summary>
        /// The queue is reset first, even after Dispose. The relay drawing is then disposed and
        /// removed, so the next getRelayDrawingObject builds a fresh one; unknown keys change
        /// nothing.
        /// </summary>
        internal void ResetTriggerRelay(int key)
        {
            ResetQueue(key);

            if (calculatedTriggerRelays == null)
                return;

            lock (calculatedTriggerRelays)
            {
                if (tisf.validTriggerKey(key))
                {
                    TriggerSettings ts = tisf.Trigger[key];
                    if (calculatedTriggerRelays.ContainsKey(ts))
                    {
                        calculatedTriggerRelays[ts]?.Dispose();
                        calculatedTriggerRelays.Remove(ts);
                    }
                }
            }
        }

        private void ResetQueue(int key)
        {
            if (calculatedQueues == null)
                return;

            if (tisf.validTriggerKey(key))
                RemoveCalculatedQueueEntry(tisf.Trigger[key]);
        }

        /// <summary>
        /// Invalidates before disposing so the drawing's lines leave the display. Entries holding
        /// null are removed as well.
        /// </summary>
        private void RemoveCalculatedQueueEntry(TriggerSettings ts)
        {
            lock (calculatedQueues)
            {
                if (calculatedQueues.ContainsKey(ts))
                {
                    QueueLengthDrawing qld = calculatedQueues[ts];
                    if (qld != null)
                    {
                        Invalidate(qld);
                        qld.Dispose();
                    }

                    calculatedQueues.Remove(ts);
                }
            }

        }

        /// <summary>
        /// Whatever QueueLengthDrawing.Create returns, including null, is stored, so Create runs
        /// once per trigger until the entry is removed.
        /// </summary>
        private QueueLengthDrawing getQueueLengthDrawingObject(TriggerSettings ts)
        {
            if (calculatedQueues == null || ts == null)
                return null;

            lock (calculatedQueues)
            {
                if (calculatedQueues.ContainsKey(ts))
                    return calculatedQueues[ts];
                QueueLengthDrawing qld = QueueLengthDrawing.Create(ts, TMEMControl);
                calculatedQueues[ts] = qld;
                return qld;
            }
        }
        #endregion

        #region UPDATE

        /// <summary>
        /// The first pass prunes cached queues. With an empty target-signal list, every queue is
        /// removed. Otherwise a queue is removed when at least one signal carries a zone number and
        /// none of those zones maps to its trigger; signals without zones keep all queues. Removals
        /// wait until the enumeration ends. The second pass sets queue lengths for the triggers the
        /// zones map to, creating drawings as needed.
        /// </summary>
        internal void UpdateQueues(Sensor sensor)
        {
            List<TriggerSettings> removeList = new List<TriggerSettings>();

            // The sensor is found by bus number; when none is found, key -1 is passed to
            // getSensorData.
            SensorCompleteData scdCurrent = TMEMControl.getSensorData(tisf?.Sensor(0,sensor.BusNr,false)?.Key ?? -1);


            lock (calculatedQueues)
            {
                foreach (KeyValuePair<TriggerSettings, QueueLengthDrawing> pair in calculatedQueues)
                {
                    TriggerSettings ts = pair.Key;
                    if (sensor?.TargetSignals.Count != 0)
                    {
                        bool anyZone = false;
                        bool matched = false;
                        foreach (var t in sensor?.TargetSignals)
                        {
                            // The zone is read from the first of the listed signal names that
                            // yields a value, and defaults to -1 when none does; negative zones
                            // are ignored.
                            var x = Convert.ToInt32(InterpretedCANData.GetSignalValue(t, "Zone_Nr", "zoneID", "Zone") ?? -1);
                            if (x >= 0)
                            {
                                TriggerSettings tsNew = scdCurrent?.getTrigger(tisf, -1, x);
                                // A queue is kept when any reported zone maps to its trigger.
                                anyZone = true;
                                if (ts?.Key == tsNew?.Key)
                                    matched = true;
                            }
                        }
                        if (anyZone && !matched)
                            removeList.Add(ts);
                    }
                    else
                        removeList.Add(ts);
                }
            }

            foreach (TriggerSettings ts in removeList)
            {
                RemoveCalculatedQueueEntry(ts);
            }

            // Queue lengths are only written when control signals exist and at least one target
            // signal is present.
            if (sensor?.ControlSignals == null || sensor.TargetSignals?.Any()!= true)
                return;

            SensorCompleteData scd = TMEMControl.getSensorData(tisf?.Sensor(0,sensor.BusNr,false)?.Key ?? -1);
            if (scd == null)
                return;

            foreach (var t in sensor?.TargetSignals)
            {
                var x = Convert.ToInt32(InterpretedCANData.GetSignalValue(t, "Zone_Nr", "zoneID", "Zone") ?? -1);
                if (x >= 0)
                {
                    QueueLengthDrawing qld = getQueueLengthDrawingObject(scd.getTrigger(tisf, -1, x));
                    if (qld != null)
                    {
                        // A missing length defaults to -1. NaN, infinity and negative values all
                        // clamp to 0, so 12.5 stays 12.5 while a missing value becomes 0.
                        var ql = Convert.ToSingle(InterpretedCANData.GetSignalValue(t, "Queue_Length", "queueLength") ?? -1f);
                        qld.QueueLength = float.IsNaN(ql) || float.IsInfinity(ql) || ql < 0 ? 0 : ql;
                    }
                }
            }
        }


        #endregion UPDATE

        /// <summary>
        /// "Settings" or "TISFSettings" changes dispose every relay drawing and return without a
        /// repaint. Changes to the trigger dictionary drop the relays whose keys are no longer
        /// valid, collecting them first because the keys are being enumerated. Relay or queue
        /// colour changes redraw every trigger. Every path except the early return ends with a
        /// repaint.
        /// </summary>
        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsProperty("Settings", "TISFSettings"))
            {
                if (calculatedTriggerRelays != null)
                {
                    lock (calculatedTriggerRelays)
                    {
                        foreach (RelayDrawing rd in calculatedTriggerRelays.Values)
                        {
                            if (rd != null)
                                rd.Dispose();
                        }

                        calculatedTriggerRelays.Clear();
                    }
                }
                return;
            }

            if (sender is ObservableDictionary<int, TriggerSettings>)
            {
                if (calculatedTriggerRelays == null)
                    return;
                lock (calculatedTriggerRelays)
                {
                    List<TriggerSettings> removeList = new List<TriggerSettings>();
                    foreach (TriggerSettings rd in calculatedTriggerRelays.Keys)
                    {
                        if (!tisf.validTriggerKey(rd.Key))
                            removeList.Add(rd);
                    }

                    foreach (TriggerSettings ts in removeList)
                    {
                        calculatedTriggerRelays[ts]?.Dispose();
                        calculatedTriggerRelays.Remove(ts);
                    }
                }
            }
            else if (sender is TriggerSettings)
            {
                Invalidate(sender);
            }
            else if (sender is TriggerPointSettings)
            {
                Invalidate(null);
            }

            if (sender is TMEMConfiguratorSettings && e.IsProperty("RelayColorActive", "RelayColorNotActive", "RelayColorUnknown", "RelayColorNotAssigned", "QueueLengthLimitColor", "QueueLengthOKColor", "QueueLengthExcessColor"))
            {
                foreach (TriggerSettings ts in tisf.Trigger.Values)
                    Invalidate(ts);

            }
            RenderControl.Invalidate();
        }
    }
}
