/*
 * Holds one sensor's interpreted CAN data: control signals in ControlSignals, and one signal list
 * per detected target in TargetSignals, with a parallel host-time list. Targets arrive through
 * addSignalsToTargetList, which builds each group from the TargetSignalDummy template or inserts
 * it at its object number for RBHeader sensors; mergeSignalsToTargetList then fills unset signals
 * of an existing group. UpdateLiveState stamps tick counters for the sensor that just sent a frame
 * and clears the targets of others after a timeout, and Reset clears them per cycle. Clone and
 * OptimizedClone copy a sensor, the latter reusing an existing copy's signal objects.
 * InterpretedTarget wraps one target list for name-based value lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Basic
{
    namespace CANSpec
    {
        /// <summary>
        /// Besides storing the data, the class exposes the control signals as
        /// IInterpretedSignalsContainer.Signals and the targets as
        /// IInterpretedTargetsContainer.Targets, and answers IGetValue lookups against the control
        /// signals only.
        /// </summary>
        public class Sensor : ICloneable, IInterpretedChannel, IInterpretedSignalsContainer, IGetValue, IInterpretedTargetsContainer
        {
            //! All needed Values and Attributes of this Sensor
            public uint SensorNr;
            /// <summary>
            /// Shown by ToString and IInterpretedChannel.Name, and parsed by GetIDFromName, so its
            /// suffix after the last underscore matters.
            /// </summary>
            public string SensorName;
            public string SensorAliasName;
            public SensorPosition Position;
            /// <summary>
            /// Reset sets this and HostTimeFreq to 0; OptimizedClone copies both in its reuse
            /// branch.
            /// </summary>
            public long HostTime;
            public long HostTimeFreq;
            public bool CheckTriggertMessageID;
            /// <summary>
            /// Stored as int and read as InterpretationTypes by casting; a value of RBHeader
            /// switches addSignalsToTargetList to insertion by object number, and UpdateLiveState
            /// only acts for the header types it lists.
            /// </summary>
            public int InterpretationType;
            public int BusNr;
            public int NrOfExpectedTargets;
            public bool SensorIsOff;//Used when the Message Sen_Raw_Rep is missing the Sensor_on and Sensor_Start signals
            /// <summary>
            /// Exposed as the UsageType enum through IInterpretedChannel.UsageType by a plain cast;
            /// the UsageType_ constants below are the int values it can be compared with.
            /// </summary>
            public int UsageType;

            public ChannelTriggerMode TriggerMode;
            
            //! ist the corresponding portSensor aktiv oder ein dummy port?
            public bool IsInactive;

            /// <summary>
            /// Every IGetValue lookup and GetSignal on the sensor searches this list only, never
            /// the target lists.
            /// </summary>
            public List<Signal> ControlSignals = new List<Signal>();
            /// <summary>
            /// One inner list per target; for RBHeader sensors the outer index is the object
            /// number, otherwise it is arrival order.
            /// </summary>
            public List<List<Signal>> TargetSignals = new List<List<Signal>>();
            /// <summary>
            /// Holds (hostTime, hostTimeFreq) pairs; only the non-RBHeader path of
            /// addSignalsToTargetList appends one, so it lines up index by index with TargetSignals
            /// only for those sensors.
            /// </summary>
            public List<Tuple<long, long>> TargetSignalHostTime = new List<Tuple<long, long>>();
            /// <summary>
            /// Template whose names and order define each non-RBHeader target's signal list;
            /// OptimizedClone also compares its count to decide whether a copy can be reused.
            /// </summary>
            public List<Signal> TargetSignalDummy = new List<Signal>();

            // Props der Girl Sensoren, die irgendwie von außen koordiniert werden müssen
            public int NoNewFrameCounter = Int32.MinValue;
            /// <summary>
            /// Starts at -1 and is not read or written by the shown methods.
            /// </summary>
            public short InterfaceID = -1;
            /// <summary>
            /// Set true by Reset and carried into copies by OptimizedClone's reuse branch.
            /// </summary>
            public bool IsFresh = true;
            [Obsolete("Check for complete sensors is done in CANDataInterpretation.CheckForReceivedSignals")]
            public bool IsFreshAsCompleteSensor = true;

            /// <summary>
            /// The UsageType_ constants are spaced apart; values 0 to 32 are defined here for
            /// comparison with UsageType.
            /// </summary>
            public const int UsageType_free = 0;
            public const int UsageType_no3DTargets = 10;
            public const int UsageType_noTargets = 20;
            public const int UsageType_intern = 30;
            public const int UsageType_intern3D = 32;

            #region Properties
            /// <summary>
            /// Typed view of InterpretationType; the setter goes through short before being stored
            /// back in the int field.
            /// </summary>
            public InterpretationTypes InterpretationTypeAsEnum
            {
                get
                {
                    return (InterpretationTypes)InterpretationType;
                }
                set
                {
                    InterpretationType = (short)value;
                }

            }
            #endregion

            #region Public Methods

            /// <summary>
            /// Clones the instance.
            /// </summary>
            /// <returns>New sensor instance</returns>
            public object Clone()
            {
                // Make sure the signal collections are initialized
                if (ControlSignals == null) ControlSignals = new List<Signal>();
                if (TargetSignals == null) TargetSignals = new List<List<Signal>>();

                // MemberwiseClone copies every field, including TargetSignalDummy, which stays
                // shared with this instance; the two signal collections and the host time list are
                // replaced below.
                Sensor clonedSensor = this.MemberwiseClone() as Sensor;
                // Tuples are immutable, so copying the list into a new one is enough to make the
                // clone's host times independent.
                clonedSensor.TargetSignalHostTime = TargetSignalHostTime == null ? null : new List<Tuple<long, long>>(TargetSignalHostTime);

                // Make sure the signal collections are initialized
                clonedSensor.ControlSignals = new List<Signal>();
                clonedSensor.TargetSignals = new List<List<Signal>>();
                // If cloning any signal throws, the exception is swallowed and the clone keeps the
                // signals copied up to that point.
                try
                {
                    // Clone sensor control signals storage
                    foreach (var signal in ControlSignals.ToList())
                    {
                        if (signal != null)
                        {
                            clonedSensor.ControlSignals.Add(signal.Clone() as Signal);
                        }
                    }
                    int targetCounter = 0;
                    // Clone sensor target signals storage
                    foreach (var targetSignalGroup in TargetSignals.ToList())
                    {
                        // An empty group is added even for a null source group so that
                        // targetCounter keeps clone and source indices equal.
                        clonedSensor.TargetSignals.Add(new List<Signal>());
                        if (targetSignalGroup != null)
                        {
                            foreach (var signal in targetSignalGroup)
                            {
                                if (signal != null)
                                {
                                    clonedSensor.TargetSignals[targetCounter].Add(signal.Clone() as Signal);
                                }
                            }
                        }
                        targetCounter++;
                    }
                }
                catch
                {

                }

                return clonedSensor;
            }

            /// <summary>
            /// Fills copyToSensor from this sensor, reusing its signal objects when its shape
            /// matches; a mismatch in control-signal count or template count, or a null copy or
            /// list, makes it build a new copy through MemberwiseClone instead. Returns false as
            /// soon as one signal's OptimizedClone fails, leaving the copy partly updated.
            /// </summary>
            public bool OptimizedClone(ref Sensor copyToSensor)
            {                    
                //If Target changes create a new sensor.
                if (copyToSensor == null || copyToSensor.ControlSignals == null || copyToSensor.ControlSignals.Count != this.ControlSignals.Count ||
                    copyToSensor.TargetSignals == null || copyToSensor.TargetSignalDummy == null || copyToSensor.TargetSignalDummy.Count != this.TargetSignalDummy.Count)
                {
                    // Rebuild branch: fields are copied shallowly, then the signal lists and
                    // host-time list are replaced with fresh ones so the copy does not share them
                    // with this sensor.
                    copyToSensor = this.MemberwiseClone() as Sensor;

                    // Clone sensor control signals storage
                    copyToSensor.ControlSignals = new List<Signal>();

                    foreach (var signal in this.ControlSignals)
                    {
                        copyToSensor.ControlSignals.Add(signal.Clone() as Signal);
                    }

                    copyToSensor.TargetSignals = new List<List<Signal>>();
                    copyToSensor.TargetSignalHostTime = new List<Tuple<long, long>>(this.TargetSignalHostTime);
                    // Clone sensor target signals storage
                    int targetCounter = 0;
                    foreach (var targetSignalGroup in this.TargetSignals)
                    {
                        copyToSensor.TargetSignals.Add(new List<Signal>());

                        // Indexes the source group by targetCounter, which advances in step with
                        // the foreach, so it is the same list as targetSignalGroup.
                        foreach (var signal in this.TargetSignals[targetCounter])
                        {                           
                            copyToSensor.TargetSignals[targetCounter].Add(signal.Clone() as Signal);
                        }
                        targetCounter++;
                    }
                }
                else
                {
                    #region Adapt Clone Signals

                    // Clone sensor props
                    copyToSensor.Position = this.Position;
                    // Reuse branch: only these scalar fields and the host times below are
                    // refreshed; other fields keep the values the copy already had.
                    copyToSensor.IsInactive = this.IsInactive;
                    copyToSensor.NoNewFrameCounter = this.NoNewFrameCounter;
                    copyToSensor.SensorIsOff = this.SensorIsOff;
                    copyToSensor.IsFresh = this.IsFresh;
                    

                    // Clone sensor control signals storage
                    for (int i = 0; i < this.ControlSignals.Count; i++)
                    {
                        // The copy's signal is passed by ref because Signal.OptimizedClone may
                        // replace it; the result is written back into the same slot.
                        Signal signal = copyToSensor.ControlSignals[i];
                        if (!this.ControlSignals[i].OptimizedClone(ref signal))
                        {
                            return false;
                        }
                        copyToSensor.ControlSignals[i] = signal;
                    }

                    // Clone sensor target signals storage
                    while (copyToSensor.TargetSignals.Count > this.TargetSignals.Count)
                    {
                        // Trims surplus targets from the end, so a copy holding 5 targets when
                        // this sensor holds 3 keeps indices 0 to 2.
                        copyToSensor.TargetSignals.RemoveAt(copyToSensor.TargetSignals.Count - 1);
                    }
                    for (int targetCounter = 0; targetCounter < this.TargetSignals.Count; targetCounter++)
                    {
                        // Grows the copy to the same target count; after the first pass the
                        // condition is false, so it only runs once per call.
                        while (copyToSensor.TargetSignals.Count < this.TargetSignals.Count)
                        {
                            copyToSensor.TargetSignals.Add(new List<Signal>());
                        }

                        for (int j = 0; j < this.TargetSignals[targetCounter].Count; j++)
                        {
                            // Positions the copy already holds go through the OptimizedClone
                            // branch; missing positions get a fresh clone appended at index j.
                            if (j >= copyToSensor.TargetSignals[targetCounter].Count)
                            {
                                // A target longer than the copy's list at this index gets new
                                // clones appended, since there is no existing signal object to
                                // reuse.
                                copyToSensor.TargetSignals[targetCounter].Add(this.TargetSignals[targetCounter][j].Clone() as Signal);
                            }
                            else
                            {
                                Signal signal = copyToSensor.TargetSignals[targetCounter][j];
                                if (!this.TargetSignals[targetCounter][j].OptimizedClone(ref signal))
                                {
                                    return false;
                                }
                                copyToSensor.TargetSignals[targetCounter][j] = signal;
                            }
                        }
                    }

                    copyToSensor.HostTime = this.HostTime;
                    copyToSensor.HostTimeFreq = this.HostTimeFreq;
                    // A fresh list each call, so later changes to this sensor's host times do not
                    // reach the copy.
                    copyToSensor.TargetSignalHostTime = new List<Tuple<long, long>>(this.TargetSignalHostTime);

                    #endregion
                }

                return true;
            }

            /// <summary>
            /// Clears the per-cycle target data only; ControlSignals and TargetSignalDummy keep
            /// their contents.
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
            /// Adds values to the already created target at objectNumber. Returns false without
            /// changing anything when a signal marked as object number carries a different number,
            /// or when no target exists at that index yet.
            /// </summary>
            public bool mergeSignalsToTargetList(List<Signal> signals, int objectNumber, long hostTime, long hostTimeFreq)
            {
                //Check if all the Signals in the List belong to the same target
               foreach (Signal sig in signals)
              {
                    // Only signals flagged IsObjectNumber take part in the check; a list without
                    // any such signal passes.
                    if (sig.IsObjectNumber)
                    {
                        if (objectNumber != Convert.ToInt32(sig.Value))
                        {
                            return false;
                        }
                    }
              }

                //Not enough osn signals received jet
                while (TargetSignals.Count <= objectNumber)
                {
                    return false;
                }

                //Merge
                List<Signal> osnAtThisPosition = TargetSignals[objectNumber];
                foreach (Signal sig in signals)
                {
                    if (!sig.IsObjectNumber)
                    {
                        // Matches by name and writes only into a signal that has not been set, so
                        // the first value merged for a name is kept; later values for it are
                        // ignored.
                        var found = osnAtThisPosition.FirstOrDefault(a => a.Name == sig.Name);
                        if (found != null && found.WasSet == false)
                        {
                            found.Value = sig.Value;
                            found.WasSet = true;
                        }

                    }
                }

                
                return true;
            }

            /// <summary>
            /// Appends a new target and returns true if its first signal was set, otherwise removes
            /// it again and returns false. Non-RBHeader sensors build the group in
            /// TargetSignalDummy order, RBHeader sensors insert the given list at objectNumber.
            /// </summary>
            public bool addSignalsToTargetList(List<Signal> signals, int objectNumber, long hostTime, long hostTimeFreq)
            {
                // Some sensors provide targets without a proper object number implementation (Radar F5X, rear ultrasonic sensors...)
                if (InterpretationType != (int)InterpretationTypes.RBHeader)
                {
                    // The host-time entry is appended together with the group so both lists grow
                    // by one.
                    TargetSignals.Add(new List<Signal>());
                    TargetSignalHostTime.Add(new Tuple<long, long>(hostTime, hostTimeFreq));

                    for (int targetSignalIndex = 0; targetSignalIndex < TargetSignalDummy.Count; targetSignalIndex++)
                    {
                        Signal referenceSignal = TargetSignalDummy[targetSignalIndex];
                        // A received signal with the template's name is taken as is; otherwise a
                        // clone of the template fills the slot, so received signals whose names
                        // are not in the template are dropped.
                        Signal signal = signals.FirstOrDefault(a => a.Name == referenceSignal.Name);

                        signal = signal ?? referenceSignal.Clone() as Signal;

                        // Returning here leaves the new group and its host-time entry in place
                        // with only the signals added so far.
                        if (signal == null)
                        {
                            return false;
                        }

                        TargetSignals[TargetSignals.Count - 1].Add(signal);
                    }
                }
                else
                {
                    // List.Insert shifts later targets up by one and throws when objectNumber
                    // exceeds the current count; the new list holds the same Signal objects as the
                    // caller's list.
                    TargetSignals.Insert(objectNumber, new List<Signal>(signals));
                }

                // Checks the newly added target; when it is removed in the non-RBHeader path, its
                // host time entry is removed as well.
                int newTargetIndex = InterpretationType != (int)InterpretationTypes.RBHeader ? TargetSignals.Count - 1 : objectNumber;
                // A group with no signals is kept; otherwise the first signal's WasSet decides, so
                // for non-RBHeader sensors the first template signal acts as the validity marker.
                if (TargetSignals[newTargetIndex].Any() && !TargetSignals[newTargetIndex][0].WasSet)
                {
                    TargetSignals.RemoveAt(newTargetIndex);
                    if (InterpretationType != (int)InterpretationTypes.RBHeader)
                        TargetSignalHostTime.RemoveAt(TargetSignalHostTime.Count - 1);
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Only acts for VRSG headers, the VrIntern range and RBHeader. refSensorNr names the
            /// sensor whose frame just arrived: that one is stamped alive, any other clears its
            /// targets once its stamp has timed out.
            /// </summary>
            public void UpdateLiveState(int refSensorNr, Sensor inProcSensor)
            {
                InterpretationTypes iType = (InterpretationTypes)InterpretationType;
                
                bool isvrsensor = (  
                      iType == InterpretationTypes.VRSGHeader || (iType >= InterpretationTypes.VrInternLHSG && iType <= InterpretationTypes.VrInternRHSG)
                   || iType == InterpretationTypes.RBHeader);
                    if (isvrsensor)
                    {
                // Alive state of sensor | Check Sensor Header Signal but only for VR and LRR
                    // We have actually the switched sensor
                    if (SensorNr == refSensorNr)
                    {
                        if (inProcSensor != null)
                        {
                            // The in-process copy is stamped too, so its timeout check does not
                            // fire while the source sensor is alive.
                            inProcSensor.NoNewFrameCounter = Environment.TickCount;
                        }
                        // Resetting the counter is enough to make him "alive" else
                        // the alive signals for this side are not changed
                        NoNewFrameCounter = Environment.TickCount;

                        // Indicate that the Sensor is running
                        SensorIsOff = false;
                    }
                    else
                    {
                        // Compares the last tick stamp with ThreadUtils.TimeoutOccured using a
                        // limit of 2000.
                        if (ThreadUtils.TimeoutOccured(NoNewFrameCounter, 2000))
                        {
                            //remove target lists
                            TargetSignals.Clear();
                            TargetSignalHostTime.Clear();
                            // Keep in mind!
                            NoNewFrameCounter = Environment.TickCount;

                            // Update position switch state in control signals for the LRR sensor because
                            // this data get not available to us from the sensor anymore.
                            if (iType == InterpretationTypes.RBHeader)
                            {
                                // Alive state for LRR works different: we have to manipulate control signals
                                //to give to the sensor notice that nothing came in anymore
                                InterpretedCANData.GetSignal(ControlSignals, "Sensors_Present")?.setValue(0);
                            }
                            if (iType == InterpretationTypes.CrossTraffic)
                            {
                                // Alive state for CrossTraffic works different: we have to manipulate control signals
                                //to give to the sensor notice that nothing came in anymore
                                InterpretedCANData.GetSignal(ControlSignals, "Init_status")?.setValue(0);
                            }
                            // Marked off only in the timeout path; the next frame for this sensor
                            // sets it back to false.
                            SensorIsOff = true;
                        }
                    }
                    } // if(IsVoyagerSensor) 
            }
            #endregion

            #region Additional API
            /// <summary>
            /// Gets the string representation of a sensor.
            /// </summary>
            /// <returns>Sensor name</returns>
            public override string ToString()
            {
                // Returns null when SensorName is null.
                return SensorName;
            }

            /// <summary>
            /// Reads the part after the last underscore, drops a leading "ID" in any case, and
            /// parses the rest. Example: "Radar_ID12" gives "ID12", then "12", then 12; a name
            /// without an underscore is parsed whole because LastIndexOf returns -1 and the start
            /// becomes 0.
            /// </summary>
            public int GetIDFromName()
            {
                string idstring = SensorName.Substring(SensorName.LastIndexOf('_') + 1);

                // The length check keeps a bare "ID" unchanged; parsing it then fails and the
                // result is 0.
                if (idstring.ToUpper().StartsWith("ID") && idstring.Length > 2)
                {
                    idstring = idstring.Substring(2, idstring.Length-2);
                }
                int result = 0;
                // TryParse sets result to 0 on failure, so any non-numeric suffix yields 0 rather
                // than an exception.
                Int32.TryParse(idstring, out result);
                
                return result;
            }
            #endregion



            #region IInterpretedChannel Members

            /// <summary>
            /// SensorNr is cast from uint to int for the channel key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            int IInterpretedChannel.Key
            {
                get
                {
                    return (int)SensorNr;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            string IInterpretedChannel.Name
            {
                get
                {
                    return SensorName;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            string IInterpretedChannel.AliasName
            {
                get
                {
                    return SensorAliasName;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            InterpretationTypes IInterpretedChannel.InterpretationType
            {
                get
                {
                    return (InterpretationTypes)InterpretationType;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            UsageType IInterpretedChannel.UsageType
            {
                get
                {
                    return (UsageType)this.UsageType;
                }
            }

            /// <summary>
            /// Source and Target are both reported as UInt16.MaxValue for every sensor.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            UInt16 IInterpretedChannel.Source
            {
                get
                {
                    return UInt16.MaxValue;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            UInt16 IInterpretedChannel.Target
            {
                get
                {
                    return UInt16.MaxValue;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            int IInterpretedChannel.Bus
            {
                get
                {
                    return BusNr;
                }
            }

            /// <summary>
            /// Returns the live ControlSignals list, not a copy.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            IEnumerable<IInterpretedSignal> IInterpretedSignalsContainer.Signals
            {
                get
                {
                    return this.ControlSignals;
                }
            }

            /// <summary>
            /// An iterator: each enumeration wraps every current target list in a new
            /// InterpretedTarget, which copies the list's references at that moment.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            IEnumerable<IInterpretedTarget> IInterpretedTargetsContainer.Targets
            {
                get
                {
                    foreach (List<Signal> signals in this.TargetSignals)
                    {
                        yield return new InterpretedTarget(signals);
                    }
                }
            }

            /// <summary>
            /// Always reports true; the setter accepts and discards any value.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            bool IInterpretedChannel.IsExpected
            {
                get { return true; }
                [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]/*Needed for CANoe4SW compatibility*/
                set { }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            UInt32 IInterpretedChannel.ClientId
            {
                get; set;
            }
            #endregion

            #region IGetValue Members

            /// <summary>
            /// True only when the lookup yields a non-null value, so a missing signal and a null
            /// value look the same.
            /// </summary>
            public bool GetValue(out object value, params string[] names)
            {
                value = this.GetValue(names);
                return value != null;
            }

            public object GetValue(params string[] names)
            {
                return InterpretedCANData.GetSignalValue(ControlSignals, names);
            }


            /// <summary>
            /// Convert.ChangeType throws when the found value cannot be converted to TValue, for
            /// example a value too large for it.
            /// </summary>
            public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
            {
                value = default(TValue);
                var result = this.GetValue(names);
                if (result != null)
                {
                    value = (TValue)Convert.ChangeType(result, typeof(TValue));
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Gives default(TValue), such as 0 for int, when no signal matches, with no way to
            /// tell that from a real 0.
            /// </summary>
            public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
            {
                TValue value = default(TValue);
                this.GetValue(out value, names);
                return value;
            }

            public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
            {
                TValue value;
                if (!this.GetValue(out value, names))
                    return new DefinedValueRO<TValue>(refValue, false);

                return new DefinedValueRO<TValue>(value, true);
            }

            /// <summary>
            /// Matches on name or alias; the first control signal in list order that matches is
            /// returned.
            /// </summary>
            public IInterpretedSignal GetSignal(params string[] names)
            {
                foreach (Signal signal in ControlSignals)
                {
                    if (signal.Name.EqualsAny(names) || signal.AliasName.EqualsAny(names))
                        return signal;
                }
                return null;
            }


            #endregion
        }

        #region Struct InterpretedCANMessage
        /// <summary>
        /// Plain value container for one received CAN message with its decoded signals.
        /// </summary>
        public struct InterpretedCANMessage
        {
            public Int64 TimeStamp;
            public int can;
            public UInt32 Identifier;
            public int Modifier;
            public List<Signal> SignalList;

            /// <summary>
            /// Only bus, identifier and time stamp are taken from the data item; Modifier stays 0
            /// and SignalList stays null until set by the caller.
            /// </summary>
            public static InterpretedCANMessage CreateNewMessage(SFDataItem dataItem)
            {
                return new InterpretedCANMessage()
                {
                    can = dataItem.CAN,
                    Identifier = dataItem.Ident,
                    TimeStamp = dataItem.TimeStamp
                };
            }
        } 
        #endregion

        #region Struct Target
        public class Target
        {
            public UInt32 SensorNr;
            public UInt32 ObjectNumber;
            public UInt32 ObjectClass;
            public UInt32 SpeedX;
            public UInt32 SpeedY;
            public UInt32 Size;
            public UInt32 Length;
            public UInt32 Width;
            public List<TargetPosition> Positions;
        } 
        #endregion        

        /// <summary>
        /// Read-only view of one target's signal list; it has no name or alias, so both are empty
        /// strings.
        /// </summary>
        public class InterpretedTarget : IInterpretedTarget
        {
            private List<IInterpretedSignal> InternalSignals { get; set; }

            public IEnumerable<IInterpretedSignal> Signals
            {
                get
                {
                    return this.InternalSignals;
                }
            }

            public string Name
            {
                get { return string.Empty; }
            }

            public string AliasName
            {
                get { return string.Empty; }
            }

            /// <summary>
            /// Copies the references into a new list, so later adds or removals on the sensor's
            /// list do not change this target.
            /// </summary>
            public InterpretedTarget(List<Signal> signals)
            {
                this.InternalSignals = new List<IInterpretedSignal>(signals);
            }

            /// <summary>
            /// Looks for the object number under CANSpecHelper.ObjectNumberLookup first, then under
            /// "Object_Object_Number"; null means neither name gave a value.
            /// </summary>
            public UInt32? GetObjectNumber()
            {
                UInt32 result;

                if (this.GetValue<UInt32>(out result, CANSpecHelper.ObjectNumberLookup))
                {
                    return result;
                }
                else if (this.GetValue<UInt32>(out result, "Object_Object_Number"))
                {
                    return result;
                }

                return null;
            }

            #region IGetValue Members

            public object GetValue(params string[] names)
            {
                object value = null;
                this.GetValue(out value, names);
                return value;
            }

            /// <summary>
            /// Each signal answers the name lookup itself; the first signal that reports a value
            /// wins, in list order.
            /// </summary>
            public bool GetValue(out object value, params string[] names)
            {
                value = null;
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    if (((IGetValue)signal).GetValue(out value, names))
                        return true;
                }
                return false;
            }


            public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
            {
                TValue value = default(TValue);
                this.GetValue(out value, names);
                return value;
            }

            /// <summary>
            /// Conversion is left to each signal's own GetValue&lt;TValue&gt;; value stays
            /// default(TValue) when none answers.
            /// </summary>
            public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
            {
                value = default(TValue);
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    if (((IGetValue)signal).GetValue(out value, names))
                        return true;
                }
                return false;
            }

            public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
            {
                TValue value;
                if (!this.GetValue(out value, names))
                    return new DefinedValueRO<TValue>(refValue, false);

                return new DefinedValueRO<TValue>(value, true);
            }

            public IInterpretedSignal GetSignal(params string[] names)
            {
                // Casting each element to Signal holds because the constructor fills the list only
                // from a List<Signal>.
                foreach (Signal signal in this.Signals)
                {
                    if (signal.Name.EqualsAny(names) || signal.AliasName.EqualsAny(names))
                        return signal;
                }
                return null;
            }
            #endregion
        }
    }
}
