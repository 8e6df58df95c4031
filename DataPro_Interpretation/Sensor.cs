/*
 * Holds the live state of one sensor channel: control signals, a list of target signal lists with
 * per-target host timestamps, and a template list of expected target signals. Incoming targets are
 * appended through addSignalsToTargetList, which pads them from the template and rejects any whose
 * signal names stray from it. UpdateLiveState tracks frame arrival and clears the targets after a
 * timeout. Clone and OptimizedClone produce snapshots, the latter reusing an existing copy where
 * its shape allows. The class also exposes itself as a channel, a signal container, a target
 * container and a value source over the control signals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SmartFrame.App.Logging;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Basic.Collection;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class Sensor : ICloneable, IInterpretedChannel, IInterpretedSignalsContainer, IGetValue, IInterpretedTargetsContainer
    {
        #region Variables

        public List<Signal> ControlSignals = new List<Signal>();
        /// <summary>
        /// One inner list per target. On the non-Present path each entry has a matching timestamp
        /// at the same index in TargetSignalHostTime; the Present path inserts targets without a
        /// timestamp.
        /// </summary>
        public List<List<Signal>> TargetSignals = new List<List<Signal>>();
        public List<Tuple<long, long>> TargetSignalHostTime = new List<Tuple<long, long>>(); // per target signal timestamps; for Tuple, Item1 = HostTime, Iteme2 = HostTimeFrequency
        /// <summary>
        /// Template for a target. Its signal names and order are what addSignalsToTargetList checks
        /// against, and its entries are cloned to pad short targets.
        /// </summary>
        public List<Signal> TargetSignalDummy = new List<Signal>();

        /// <summary>
        /// Holds an Environment.TickCount stamp of the last frame once UpdateLiveState runs for a
        /// matching sensor number.
        /// </summary>
        public int NoNewFrameCounter = (int.MinValue);
        public short InterfaceID = (-1);
        public bool IsFresh = true;
        [Obsolete("Check for complete sensors is done in CANDataInterpretation.CheckForReceivedSignals")]
        public bool IsFreshAsCompleteSensor = true;

        /// <summary>
        /// Used in IInterpretedChannel to find relevant data for specific channel. Should be the same as BusNr
        /// </summary>
        public uint SensorNr;
        public string SensorName;
        public string SensorAliasName;
        public SensorPosition Position;
        
        /// <summary>
        /// HostTime of last received frame
        /// </summary>
        public long HostTime;
        public long HostTimeFreq;

        public bool CheckTriggertMessageID;
        public int InterpretationType;
        public int BusNr;
        public int NrOfExpectedTargets;
        public bool SensorIsOff;

        public const int UsageType_free = 0;
        public const int UsageType_no3DTargets = 10;
        public const int UsageType_noTargets = 20;
        public const int UsageType_intern = 30;
        /// <summary>
        /// Holds one of the UsageType_ constants, read back as the UsageType enum through
        /// IInterpretedChannel.
        /// </summary>
        public int UsageType;

        public ChannelTriggerMode TriggerMode;

        public bool IsInactive;

        #endregion

        #region Methods
        
        public InterpretationTypes InterpretationTypeAsEnum
        {
            get
            {
                // Narrowed through short before the enum cast, so only the low 16 bits of
                // InterpretationType count.
                return (InterpretationTypes)(short)InterpretationType;
            }
            set
            {
                InterpretationType = (int)value;
            }
        }

        public object Clone()
        {
            // Deep copy of the signal lists and the timestamps. Other reference fields, including
            // TargetSignalDummy, stay shared with the source.
            var sensor = (MemberwiseClone() as Sensor);
            sensor.TargetSignalHostTime = new List<Tuple<long, long>>(TargetSignalHostTime);
            sensor.ControlSignals = new List<Signal>();
            foreach (var signal in ControlSignals)
                sensor.ControlSignals.Add((signal.Clone() as Signal));
            sensor.TargetSignals = new List<List<Signal>>();
            var i = 0;
            foreach (var targetSignalsList in TargetSignals)
            {
                sensor.TargetSignals.Add(new List<Signal>());
                foreach (var targetSignal in TargetSignals[i])
                    sensor.TargetSignals[i].Add((targetSignal.Clone() as Signal));
                i++;
            }
            return sensor;
        }
        /// <summary>
        /// Refreshes copyToSensor from this sensor, reusing its signal objects when the control
        /// signal count and template count match. Otherwise it builds a fresh copy with the same
        /// deep copying as Clone. Returns true in both cases unless a signal copy reports failure.
        /// </summary>
        public bool OptimizedClone(ref Sensor copyToSensor)
        {
            if (copyToSensor == null
                || copyToSensor.ControlSignals == null || copyToSensor.ControlSignals.Count != ControlSignals.Count
                || copyToSensor.TargetSignals == null
                || copyToSensor.TargetSignalDummy == null || copyToSensor.TargetSignalDummy.Count != TargetSignalDummy.Count)
            {
                copyToSensor = MemberwiseClone() as Sensor;
                copyToSensor.ControlSignals = new List<Signal>();
                foreach (var signal in ControlSignals)
                    copyToSensor.ControlSignals.Add((signal.Clone() as Signal));
                copyToSensor.TargetSignals = new List<List<Signal>>();
                copyToSensor.TargetSignalHostTime = new List<Tuple<long, long>>(TargetSignalHostTime);
                var j = 0;
                foreach (var targetSignalsList in TargetSignals)
                {
                    copyToSensor.TargetSignals.Add(new List<Signal>());
                    foreach (var targetSignal in TargetSignals[j])
                        copyToSensor.TargetSignals[j].Add((targetSignal.Clone() as Signal));
                    j++;
                }
            }
            else
            {
                // On the reuse path only these fields, the signals and the timestamps are
                // refreshed. Names, numbers, types and all other fields keep the destination's
                // values.
                copyToSensor.Position = Position;
                copyToSensor.IsInactive = IsInactive;
                copyToSensor.NoNewFrameCounter = NoNewFrameCounter;
                copyToSensor.SensorIsOff = SensorIsOff;
                copyToSensor.IsFresh = IsFresh;
                for (var i = 0; i < ControlSignals.Count; i++)
                {
                    Signal signal = copyToSensor.ControlSignals[i];
                    if (ControlSignals[i].OptimizedClone(ref signal) == false)
                        return false;
                    copyToSensor.ControlSignals[i] = signal;
                }
                // Extra target lists are dropped from the end and missing ones appended. Each
                // signal is then either updated in place or cloned when the destination list is
                // shorter.
                while (copyToSensor.TargetSignals.Count > TargetSignals.Count)
                    copyToSensor.TargetSignals.RemoveAt(copyToSensor.TargetSignals.Count - 1);
                for (var i = 0; i < TargetSignals.Count; i++)
                {
                    while (copyToSensor.TargetSignals.Count < TargetSignals.Count)
                        copyToSensor.TargetSignals.Add(new List<Signal>());
                    for (var j = 0; j < TargetSignals[i].Count; j++)
                        if (j >= copyToSensor.TargetSignals[i].Count)
                            copyToSensor.TargetSignals[i].Add((TargetSignals[i][j].Clone() as Signal));
                        else
                        {
                            Signal signal = copyToSensor.TargetSignals[i][j];
                            if (TargetSignals[i][j].OptimizedClone(ref signal) == false)
                                return false;
                            copyToSensor.TargetSignals[i][j] = signal;
                        }
                }
                copyToSensor.HostTime = HostTime;
                copyToSensor.HostTimeFreq = HostTimeFreq;
                copyToSensor.TargetSignalHostTime = new List<Tuple<long, long>>(TargetSignalHostTime);
            }
            return true;
        }

        /// <summary>
        /// Clears the targets and their timestamps but leaves the control signals and template
        /// alone.
        /// </summary>
        public void Reset()
        {
            IsFresh = true;
            TargetSignals.Clear();
            TargetSignalHostTime.Clear();
            HostTime = 0;
            HostTimeFreq = 0;
        }

        /// <summary>
        /// Non-Present types append a copy of signals and record hostTime and hostTimeFreq. Present
        /// inserts at objectNumber and ignores the timestamps; objectNumber must not exceed the
        /// current target count, or List.Insert throws. Returns false, undoing the addition, when
        /// the target does not follow the template.
        /// </summary>
        public bool addSignalsToTargetList(List<Signal> signals, int objectNumber, long hostTime, long hostTimeFreq)
        {
            if (InterpretationType != (int)InterpretationTypes.Present)
            {
                TargetSignals.Add(new List<Signal>(signals));
                TargetSignalHostTime.Add(new Tuple<long, long>(hostTime, hostTimeFreq));

                // Pads a short target from the template: with 3 signals and 5 template entries,
                // clones of template entries 3 and 4 are appended.
                for (var i = TargetSignals[TargetSignals.Count - 1].Count; i < TargetSignalDummy.Count; i++)
                {
                    Signal sig = new Signal();
                    sig = TargetSignalDummy[i].Clone() as Signal;
                    TargetSignals[TargetSignals.Count - 1].Add(sig);
                }
            }
            else
                TargetSignals.Insert(objectNumber, new List<Signal>(signals));

            var Count = 0;
            // Checks the list just added: the last one, or the one inserted at objectNumber on the
            // Present path.
            var newTargetIndex = InterpretationType != (int)InterpretationTypes.Present ? TargetSignals.Count - 1 : objectNumber;
            foreach (Signal sig in TargetSignals[newTargetIndex])
            {
                // The target is rejected if it has more signals than the template or if any signal
                // name differs from the template name at the same position. On the Present path a
                // shorter target passes as long as its names match the start of the template.
                if (TargetSignalDummy.Count <= Count || sig.Name != TargetSignalDummy[Count].Name)
                {
                    // The target list is removed, together with the timestamp added above on the
                    // non-Present path.
                    TargetSignals.RemoveAt(newTargetIndex);
                    if (InterpretationType != (int)InterpretationTypes.Present)
                        TargetSignalHostTime.RemoveAt(TargetSignalHostTime.Count - 1);
                    return false;
                }
                Count++;
            }

            return true;
        }

        /// <summary>
        /// Runs only for StatObjects, ExtStatObjects and TargetsInLane. A call whose refSensorNr is
        /// this sensor's number marks it alive; any other call checks whether this sensor has gone
        /// quiet.
        /// </summary>
        public void UpdateLiveState(int refSensorNr, Sensor inProcSensor)
        {
            switch ((InterpretationTypes)(short)InterpretationType)
            {
                case InterpretationTypes.StatObjects:
                case InterpretationTypes.ExtStatObjects:
                case InterpretationTypes.TargetsInLane:
                    break;
                default:
                    return;
            }

            if (SensorNr == refSensorNr)
            {
                // The in-process copy is stamped too, so a later timeout check on it starts from
                // the same time.
                if (inProcSensor != null)
                    inProcSensor.NoNewFrameCounter = Environment.TickCount;

                NoNewFrameCounter = Environment.TickCount;
                SensorIsOff = false;
            }
            else
            {
                // When ThreadUtils.TimeoutOccured reports 2000 since the last stamp, the targets
                // are dropped and the stamp restarts, so the next clear waits another full period.
                // A type-specific status signal is set to 0 where present, and the sensor is
                // flagged off.
                if (ThreadUtils.TimeoutOccured(NoNewFrameCounter, 2000))
                {
                    TargetSignals.Clear();
                    TargetSignalHostTime.Clear();
                    NoNewFrameCounter = Environment.TickCount;
                    if ((short)InterpretationType == (short)InterpretationTypes.ExtStatObjects)
                        InterpretedCANData.GetSignal(ControlSignals, "Sensors_Present")?.setValue(0);
                    if ((short)InterpretationType == (short)InterpretationTypes.TargetsInLane)
                        InterpretedCANData.GetSignal(ControlSignals, "Init_status")?.setValue(0);
                    SensorIsOff = true;
                }
            }
        }

        public override string ToString()
        {
            return SensorName;
        }

        /// <summary>
        /// extracts the sourceID (if available) from the sensor's name
        /// </summary>
        public int GetIDFromName()
        {
            // Takes the text after the last underscore, or the whole name when there is none, then
            // strips a leading ID in any case.
            string idSting = SensorName.Substring(SensorName.LastIndexOf('_') + 1);
            if (idSting.ToUpper().StartsWith("ID") && idSting.Length > 2)
                idSting = idSting.Substring(2, idSting.Length - 2);

            int result = 0;
            // A failed parse leaves 0. Example: a name ending in _ID3 gives 3, which is below 48,
            // so the source ID offset for this interpretation type is added. A value of 48 or more
            // is returned as parsed.
            int.TryParse(idSting, out result);
            if (result < 48) // sourceID due to index
                result += ChannelMask.GetSourceIDOffset(InterpretationTypeAsEnum);

            return result;
        }
        #endregion

        #region Constructor

        public Sensor() { }

        #endregion

        #region IInterpretedChannel
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int IInterpretedChannel.Key { get { return (int)SensorNr; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string IInterpretedChannel.Name { get { return SensorName; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string IInterpretedChannel.AliasName { get { return SensorAliasName; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        InterpretationTypes IInterpretedChannel.InterpretationType { get { return (InterpretationTypes)(short)InterpretationType; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        UsageType IInterpretedChannel.UsageType { get { return (UsageType)UsageType; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ushort IInterpretedChannel.Source { get { return ushort.MaxValue; } } // Info for channel 2 view

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ushort IInterpretedChannel.Target { get { return ushort.MaxValue; } } // Info for channel 2 view

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Int32 IInterpretedChannel.Bus { get { return BusNr; } }

        /// <summary>
        /// Always reports expected; assignments are ignored.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool IInterpretedChannel.IsExpected { get { return true; } set { } }
        #endregion

        #region IInterpretedSignalsContainer
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<IInterpretedSignal> IInterpretedSignalsContainer.Signals { get { return ControlSignals; } }
        #endregion

        #region IInterpretedTargetsContainer
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<IInterpretedTarget> IInterpretedTargetsContainer.Targets
        {
            get
            {
                foreach (var x in TargetSignals)
                {
                    yield return new InterpretedTarget(x);
                }
            }
        }
        #endregion

        #region IGetValue
        /// <summary>
        /// Value lookups search only the control signals, not the targets, and a null value counts
        /// as not found.
        /// </summary>
        public bool GetValue(out object value, params string[] names)
        {
            value = GetValue(names);
            return value != null;
        }

        public object GetValue(params string[] names)
        {
            return InterpretedCANData.GetSignalValue(ControlSignals, names);
        }


        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            value = default(TValue);

            var _value = GetValue(names);
            if (_value != null)
            {
                // Convert.ChangeType does the conversion, so a value that cannot convert to TValue
                // throws rather than returning false.
                value = (TValue)Convert.ChangeType(_value, typeof(TValue));
                return true;
            }

            return false;
        }

        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            TValue value = default(TValue);
            GetValue(out value, names);
            return value;
        }

        /// <summary>
        /// isDefined records whether a non-null value was found.
        /// </summary>
        public DefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            DefinedValue<TValue> dValue = new DefinedValue<TValue>(refValue, false);
            dValue.isDefined = GetValue<TValue>(out dValue.value, names);
            return dValue;
        }
        #endregion
    }
}
