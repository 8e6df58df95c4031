using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// Owns three background workers, a dispatcher timer and a cancellation source; Dispose cancels
    /// and releases the workers and the source, and clears the detection dictionaries.
    /// </summary>
    public class DeviceManager : IDisposable
    {
        /// <summary>
        /// Resolved through Master on every access, so it is null whenever Master, its settings or
        /// the TISF part is missing; most public entry points check Master?.settings?.TISF before
        /// touching it.
        /// </summary>
        private TISFSettings tisf { get { return Master?.settings?.TISF; } }
        private View_TMEMConfigurator Master { get; set; }
        /// <summary>
        /// Also resolved through Master on each access; UpdateMoxaMode checks it for null, while
        /// the other callers use it directly.
        /// </summary>
        private CommunicationHelper ComHelper { get { return Master?.communicationHelper; } }

        /// <summary>
        /// When true, each detection handler creates or updates the planned device and blocks until
        /// the dispatcher work has finished, so that it can then trigger the CAN spec or Ethernet
        /// reinit; when false, detected wrappers are only assigned to existing planned devices.
        /// </summary>
        public bool AutoCreateDevices { get; set; }
        /// <summary>
        /// Set to true only by Start, once the TISF check has passed, and set back to false only by
        /// Cancel.
        /// </summary>
        public bool IsBusy { get; private set; }

        private SetupCommunicationDevicesWorker ComWorker { get; set; }
        private CheckDevicesWorker CheckWorker { get; set; }
        private ChangeIDWorker IDWorker { get; set; }
        /// <summary>
        /// Reads false once Dispose has set IDWorker to null.
        /// </summary>
        public bool IsChangeIDWorkerBusy { get { return IDWorker?.IsBusy ?? false; } }
        /// <summary>
        /// Inverts ComWorker.IsIdle. The constructor creates the worker idle and Start does not
        /// change it, so communication-device cycling runs only after this property is set to true.
        /// </summary>
        public bool DoCycleComDevices {
            get { return !ComWorker.IsIdle; }
            set { ComWorker.IsIdle = !value; }
        }

        private TestProtocolWrapperValidator WrapperValidator { get; set; }
        public Progress<TestProtocolWrapperValidatorResult> ValidationResult { get; private set; }
        private System.Windows.Threading.DispatcherTimer Timer { get; set; }

        /// <summary>
        /// Die Sensoren die von SmartFrame gefunden wurden
        /// KEY: SeriennumerSensor
        /// </summary>
        public ObservableDictionary<uint, SensorTestProtocolWrapper> DetectedSensors { get; set; }

        /// <summary>
        /// Die TMIBs die von SmartFrame gefunden wurden
        /// KEY: SeriennumerTMIB
        /// </summary>
        public ObservableDictionary<uint, TMIBTestProtocolWrapper> DetectedTMIBs { get; set; }

        /// <summary>
        /// Alle Ethernet Server-Verbindungen die gestartet oder in der Liste sind
        /// </summary>
        public ObservableList<ServerEntry> Servers { get; set; }

        /// <summary>
        /// Die Seriennummern der Sensoren die von SM gefunden wurden
        /// </summary>
        public ObservableList<uint> DetectedSensorSerials { get; set; }

        /// <summary>
        /// Die Seriennummern der TMIBs die von SM gefunden wurden
        /// </summary>
        public ObservableList<uint> DetectedTMIBSerials { get; set; }

        /// <summary>
        /// Each report carries (bus, serial) and is made at the end of the dispatcher work for an
        /// alive event or an instant-statistics message.
        /// </summary>
        public Progress<Tuple<int, uint>> SensorSerialDetected { get; private set; } = new Progress<Tuple<int, uint>>();
        public Progress<Tuple<int, uint>> TMIBSerialDetected { get; private set; } = new Progress<Tuple<int, uint>>();
        /// <summary>
        /// CreateDetectedSensor reports here only when a key, setting, link or network value
        /// actually changed; CreateDetectedTMIB reports to TMIBCreated on every successful pass.
        /// </summary>
        public Progress<Tuple<SensorSettings, SensorTestProtocolWrapper>> SensorCreated { get; private set; } = new Progress<Tuple<SensorSettings, SensorTestProtocolWrapper>>();
        public Progress<Tuple<TMIBSettings, TMIBTestProtocolWrapper>> TMIBCreated { get; private set; } = new Progress<Tuple<TMIBSettings, TMIBTestProtocolWrapper>>();

        /// <summary>
        /// Item3 is true when a sensor is linked to a TMIB and false when it is unlinked; in the
        /// unlink report from CreateDetectedSensor the TMIB item can be null.
        /// </summary>
        public Progress<Tuple<SensorTestProtocolWrapper,TMIBTestProtocolWrapper,bool>> ConnectionChanged { get; private set; } = new Progress<Tuple<SensorTestProtocolWrapper, TMIBTestProtocolWrapper, bool>>();
        /// <summary>
        /// Holds (bus, source) pairs from TMIB status messages that carried no defined serial.
        /// HandleTMIBStatus keeps at most one entry per source value, whatever the bus, and removes
        /// the pair again once a message from it carries a serial.
        /// </summary>
        public ObservableList<Tuple<int,int>> UnkownTMIBs { get; set; } = new ObservableList<Tuple<int, int>>();

        /// <summary>
        /// Forwards the ChangeIDWorker's own Progress object, so subscribers receive the worker's
        /// reports directly.
        /// </summary>
        public Progress<ChangeIDProgressInfo> ChangeIDProgress { get { return IDWorker.Progress; } }

        /// <summary>
        /// Recomputed by Wrapper_PropertyChanged and set to null by ResetAtWizardStart.
        /// </summary>
        public TestProtocolWrapperValidatorResult LastValidationResult { get; private set; }

        /// <summary>
        /// True while CreateDetectedSensor is building a new planned sensor, until its finally
        /// block. While it is set, FindBestMatchingSensor and FindBestMatchingTMIB return null, and
        /// the CheckForConnection methods return without changing any links.
        /// </summary>
        private bool IsCreatingNewDevice { get; set; }
        /// <summary>
        /// Guards both sides of each sensor–TMIB link, so AssignedTMIB and AssignedSensors are read
        /// and changed together.
        /// </summary>
        private object assignmentLock = new object();

        /// <summary>
        /// Both workers are created with IsIdle set to true before they are started, so their loops
        /// run but do no work until Start or DoCycleComDevices clears the flag. The timer is only
        /// configured here; Init starts it.
        /// </summary>
        public DeviceManager(View_TMEMConfigurator master)
        {
            Master = master;
            ComWorker = new SetupCommunicationDevicesWorker(master) { IsIdle = true };
            CheckWorker = new CheckDevicesWorker(master) { IsIdle = true };
            // The handler is attached before CheckWorker.Start, so every progress item from the
            // check worker reaches HandleCheckDevicesProgress.
            CheckWorker.Progress.ProgressChanged += HandleCheckDevicesProgress;
            ComWorker.Start();
            CheckWorker.Start();
            IDWorker = new ChangeIDWorker(Master);
            ValidationResult = new Progress<TestProtocolWrapperValidatorResult>();
            WrapperValidator = new TestProtocolWrapperValidator(master);
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromMilliseconds(IWCommunicationTestProtocol.TIMEDIFF);
            Timer.Tick += Timer_Tick;
            DetectedSensors = new ObservableDictionary<uint, SensorTestProtocolWrapper>();
            DetectedTMIBs = new ObservableDictionary<uint, TMIBTestProtocolWrapper>();
            DetectedSensorSerials = new ObservableList<uint>();
            DetectedTMIBSerials = new ObservableList<uint>();
            Servers = new ObservableList<ServerEntry>();
        }

        /// <summary>
        /// On every tick, each detected sensor and TMIB wrapper is asked for an alive check. ToList
        /// takes a snapshot, so wrappers that are added or removed during the calls do not break
        /// the loop.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            foreach (var wrapper in DetectedSensors.Values.ToList())
            {
                wrapper.ForceAliveCheck();
            }
            foreach (var wrapper in DetectedTMIBs.Values.ToList())
            {
                wrapper.ForceAliveCheck();
            }
        }

        /// <summary>
        /// Resets all detection state. When usePlannedDevices is set, it seeds wrappers from the
        /// planned TISF devices and restores their saved sensor–TMIB links. It then starts the
        /// timer and subscribes to events. Each call must be paired with DeInit, because the
        /// subscriptions at the end are added again on every call. When tisf is null, it returns
        /// before clearing anything or subscribing.
        /// </summary>
        public void Init(bool usePlannedDevices)
        {
            if (tisf == null) return;
            DetectedSensors.Clear();
            DetectedTMIBs.Clear();
            DetectedSensorSerials.Clear();
            DetectedTMIBSerials.Clear();
            UnkownTMIBs.Clear();

            if (usePlannedDevices)
            {
                // Planned sensors with serial 0 are skipped; here and in CalcDistanceToSensors, a
                // serial of 0 is treated as unset.
                foreach (var sensor in tisf.Sensors.Values.ToList())
                {
                    if (sensor.SerialNumberAsUInt32 != 0)
                    {
                        DetectedSensors[sensor.SerialNumberAsUInt32] = new SensorTestProtocolWrapper(sensor, tisf.Bus(sensor));
                        if (!DetectedSensorSerials.Contains(sensor.SerialNumberAsUInt32))
                            DetectedSensorSerials.Add(sensor.SerialNumberAsUInt32);
                    }
                }
                foreach (var tmib in tisf.TMIBs.Values.ToList())
                {
                    // A planned TMIB with IsMoxa is seeded even when its serial is 0, so all such
                    // TMIBs share key 0 and the last one overwrites the earlier ones.
                    // DetectedTMIBSerials still holds 0 only once.
                    if (tmib.SerialNumberAsUint != 0 || tmib.IsMoxa)
                    {
                        DetectedTMIBs[tmib.SerialNumberAsUint] = new TMIBTestProtocolWrapper(tmib, tisf.Bus(tmib));
                        if (!DetectedTMIBSerials.Contains(tmib.SerialNumberAsUint))
                            DetectedTMIBSerials.Add(tmib.SerialNumberAsUint);
                    }
                }



                // Rebuilds the saved links. A planned sensor is linked only when its TMIB key is
                // not -1, its serial was seeded above, the TMIB key exists in tisf.TMIBs, and that
                // TMIB's serial was also seeded.
                lock (assignmentLock)
                {
                    foreach (var s in tisf.Sensors.Values.ToList())
                    {
                        if (s.TMIB != -1 && DetectedSensors.ContainsKey(s.SerialNumberAsUint))
                        {
                            var wrapper = DetectedSensors[s.SerialNumberAsUint];
                            var key = tisf.TMIBs.ContainsKey(s.TMIB);
                            if (key)
                            {
                                var tmib = tisf.TMIBs[s.TMIB];
                                var key2 = DetectedTMIBs.ContainsKey(tmib.SerialNumberAsUint);
                                if (key2)
                                {
                                    var dtmib = DetectedTMIBs[tmib.SerialNumberAsUint];
                                    wrapper.AssignedTMIB = dtmib.GUID;
                                    // The Contains check keeps AssignedSensors free of duplicates
                                    // when Init restores the same link twice.
                                    if (!dtmib.AssignedSensors.Contains(wrapper.GUID))
                                        dtmib.AssignedSensors.Add(wrapper.GUID);
                                }
                            }
                        }
                    }
                }
            }

            // The alive-check timer and the event subscriptions start only after seeding, so the
            // handlers always see the seeded dictionaries.
            Timer.Start();
            DetectedSensors.PropertyChanged += Wrapper_PropertyChanged;
            DetectedTMIBs.PropertyChanged += Wrapper_PropertyChanged;
            Master.NewInterpretedChannel += Master_NewInterpretedChannel;
            SmartFrame.App.Forms.Connection.ConnectionManager.Instance.AliveConnectionStatus += OnAliveConnectionStatus;
        }

        /// <summary>
        /// Removes the subscriptions made by Init and stops the timer. It leaves the detected
        /// dictionaries and serial lists as they are.
        /// </summary>
        public void DeInit()
        {
            if (Master != null) Master.NewInterpretedChannel -= Master_NewInterpretedChannel;
            SmartFrame.App.Forms.Connection.ConnectionManager.Instance.AliveConnectionStatus -= OnAliveConnectionStatus;

            DetectedSensors.PropertyChanged -= Wrapper_PropertyChanged;
            DetectedTMIBs.PropertyChanged -= Wrapper_PropertyChanged;
            Timer.Stop();

            // The Ethernet device is reinitialised only when server entries existed before
            // clearing, so a DeInit with no servers avoids a needless reinit.
            var hadServers = Servers.Any();
            Servers.Clear();
            if (hadServers)
            {
                // reinit all as there might channels that are connected from discovery
                Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
            }
        }



        /// <summary>
        /// Clears the same detection state as Init and also the last validation result, but keeps
        /// the timer and the event subscriptions running.
        /// </summary>
        public void ResetAtWizardStart()
        {
            DetectedSensors.Clear();
            DetectedTMIBs.Clear();
            DetectedSensorSerials.Clear();
            DetectedTMIBSerials.Clear();
            UnkownTMIBs.Clear();
            LastValidationResult = null;
        }


        /// <summary>
        /// Upper bound for a usable match score from the CalcDistance methods. For example, a
        /// planned sensor with an undetected serial (+1), a different unit type (+5), a different
        /// device ID (+2) and a different beam type (+2) scores 10 and can still match. One whose
        /// serial already belongs to a keyed detected wrapper gets +10000 and is always rejected.
        /// </summary>
        private static double DistanceThreashold = 10000;

        #region Device Detection

        /// <summary>
        /// Called through the check worker's Progress object, and sets or clears the reported error
        /// flag on the wrapper named in the report.
        /// </summary>
        private void HandleCheckDevicesProgress(object sender, CheckDevicesProgress progress)
        {
            progress.Wrapper.SetErrorState(progress.SetState, progress.ErrorState);
        }

        /// <summary>
        /// Set while a TMIB's UseForPlanning value is copied to its sensors, so that the resulting
        /// sensor change events return early instead of copying again or revalidating once per
        /// sensor.
        /// </summary>
        private bool ignoreUseForPlanningChanges = false;

        /// <summary>
        /// Only ErrorStates, IsDetectionComplete and UseForPlanning changes lead to revalidation. A
        /// UseForPlanning change on a TMIB wrapper is first copied to every assigned sensor wrapper
        /// that is still in DetectedSensors. Guids without a matching wrapper are skipped.
        /// </summary>
        private void Wrapper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (EventHelper.IsProperty(e, new[] { "ErrorStates", "IsDetectionComplete", "UseForPlanning" }))
            {
                if (EventHelper.IsProperty(e, new[] { "UseForPlanning" }))
                {
                    if (ignoreUseForPlanningChanges)
                        return;

                    if(sender is TMIBTestProtocolWrapper)
                    {
                        var tmibWrapper = sender as TMIBTestProtocolWrapper;
                        ignoreUseForPlanningChanges = true;

                        foreach (var sensorGuid in tmibWrapper.AssignedSensors)
                        {
                            var sensorWrapper = DetectedSensors.Values.FirstOrDefault(a => a.GUID.Equals(sensorGuid));
                            if (sensorWrapper != null)
                                sensorWrapper.UseForPlanning = tmibWrapper.UseForPlanning;
                        }

                        ignoreUseForPlanningChanges = false;
                    }
                }
                // One validation runs after the copy loop and covers all the sensor changes
                // together; the result is stored and then reported to ValidationResult
                // subscribers.
                LastValidationResult = WrapperValidator.CheckForErrors(DetectedSensors, DetectedTMIBs);
                ValidationResult?.Report(LastValidationResult);
            }
        }

        /// <summary>
        /// Wird bei alive-Events aufgerufen
        /// </summary>
        private void OnAliveConnectionStatus(object sender, SmartFrame.App.Forms.Connection.ConnectionManager.AliveConnectionStatusEventArgs e)
        {
            // Only sensor and TMIB client IDs are handled; alive events for any other client type
            // are ignored.
            switch (Unit.ID2ClientType(e.ClientID))
            {
                case Unit.ClientIDTypes.Sensor:
                    OnSensorAliveEvent(e.Status, e.SerialNumber, e.Bus);
                    break;
                case Unit.ClientIDTypes.TMIB:
                    OnTMIBv2AliveEvent(e.Status, e.SerialNumber, e.Bus);
                    break;
            }
        }
        /// <summary>
        /// Handles an alive event for a sensor. Events without the OPEN flag are dropped. An
        /// unknown serial gets a new wrapper with DeviceID 0, and it takes its name and key from a
        /// planned sensor with the same serial, if there is one. The wrapper is then updated from
        /// the bus and serial, created or assigned according to AutoCreateDevices, checked for a
        /// TMIB link, and reported.
        /// </summary>
        private void OnSensorAliveEvent(SmartFrame.App.Forms.Connection.ConnectionState status, UInt32 SerialNumber, int Bus)
        {
            if (!status.HasFlag(SmartFrame.App.Forms.Connection.ConnectionState.OPEN))
                return;

            var needsCANSpecReinit = false;
            var needsEthernetReinit = false;

            // The collection work runs on the application dispatcher. The two reinit flags are
            // captured by the closure and are valid only after the posted work has completed.
            var task = System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!DetectedSensorSerials.Contains(SerialNumber))
                    DetectedSensorSerials.Add(SerialNumber);

                SensorTestProtocolWrapper wrapper = null;
                if (!DetectedSensors.ContainsKey(SerialNumber))
                {
                    wrapper = new SensorTestProtocolWrapper() { DeviceID = 0 };
                    var sensor = Master?.settings?.TISF?.Sensors?.Values?.FirstOrDefault(a => a.SerialNumberAsUint == SerialNumber);
                    if (sensor != null)
                    {
                        wrapper.Name = sensor.HMIName;
                        wrapper.Key = sensor.Key;
                    }
                    DetectedSensors.Add(SerialNumber, wrapper);
                }

                wrapper = DetectedSensors[SerialNumber];
                wrapper.Update(SerialNumber, Bus);

                if (AutoCreateDevices)
                {
                    CreateDetectedSensor(wrapper, out needsCANSpecReinit, out needsEthernetReinit);
                }
                else
                {
                    AssignDetectedSensor(wrapper, true);
                }

                CheckForConnectionToTMIB(wrapper);

                SensorSerialDetected?.Report(new Tuple<int, uint>(Bus, SerialNumber));
            }));

            // Only in auto-create mode does the caller wait for the dispatcher work. It then reads
            // the flags and runs the CAN spec reload and the Ethernet reinit after the collection
            // updates are done.
            if (AutoCreateDevices)
            {
                task.Wait();
                if (needsCANSpecReinit) Master.form.ForceInterpreterToReloadCANSpec();
                if (needsEthernetReinit) ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
            }
        }

        /// <summary>
        /// TMIB alive events on buses above 4 are ignored, and the connection status is not
        /// checked. Only an existing wrapper whose DetectedBus equals the event's bus is updated;
        /// the third Update argument is 48 + Bus - 1, which gives 48 for bus 1 and 51 for bus 4.
        /// </summary>
        private void OnTMIBv2AliveEvent(SmartFrame.App.Forms.Connection.ConnectionState status, UInt32 SerialNumber, int Bus)
        {
            if (Bus > 4)
                return;

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var wrapper = DetectedTMIBs.Values.FirstOrDefault(a => a.DetectedBus == Bus);
                if (wrapper != null)
                {
                    wrapper.Update(SerialNumber, Bus, 48 + Bus - 1);
                    // UpdateMoxaMode(false) reinitialises the devices only if the newly detected
                    // unit type changes the required mode.
                    UpdateMoxaMode(false);
                }
            }));

        }

        /// <summary>
        /// Sends each interpreted channel to its handler according to its interpretation type;
        /// channels of any other type are ignored.
        /// </summary>
        private void Master_NewInterpretedChannel(object sender, SmartFrame.Basic.CANSpec.IInterpretedChannel e)
        {
            switch (e.InterpretationType)
            {
                case Basic.CANSpec.InterpretationTypes.HWTag:
                    HandleHWTag(e);
                    break;
                case Basic.CANSpec.InterpretationTypes.VTag:
                    HandleSWTag(e);
                    break;
                case Basic.CANSpec.InterpretationTypes.InstantStatistics:
                case Basic.CANSpec.InterpretationTypes.InstantStatisticsWithoutObjects:
                    HandleInstantStatistics(e);
                    break;
                case Basic.CANSpec.InterpretationTypes.CoProcessorStatus:
                    HandleCoProcessorStatus(e);
                    break;
                case Basic.CANSpec.InterpretationTypes.TMIBStatus:
                    HandleTMIBStatus(e);
                    break;
                case Basic.CANSpec.InterpretationTypes.TMIBv2Infos:
                    HandleTMIBV2Infos(e);
                    break;
            }
        }

        /// <summary>
        /// Same flow as OnSensorAliveEvent, but the serial and all wrapper data come from the
        /// interpreted channel, and a channel without a defined serial is ignored. A new wrapper is
        /// built from the channel instead of a bare wrapper with DeviceID 0.
        /// </summary>
        private void HandleInstantStatistics(SmartFrame.Basic.CANSpec.IInterpretedChannel channel)
        {
            if (channel == null) return;
            var serial = Basic.CANSpec.InterpretedDataHelper.GetSerial(channel);
            if (!serial.isDefined) return;

            var needsCANSpecReinit = false;
            var needsEthernetReinit = false;

            var task = System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!DetectedSensorSerials.Contains(serial))
                    DetectedSensorSerials.Add(serial);

                SensorTestProtocolWrapper wrapper = null;
                if (!DetectedSensors.ContainsKey(serial))
                {
                    wrapper = new SensorTestProtocolWrapper(channel);
                    var sensor = Master?.settings?.TISF?.Sensors?.Values?.FirstOrDefault(a => a.SerialNumberAsUint == serial);
                    if (sensor != null)
                    {
                        wrapper.Name = sensor.HMIName;
                        wrapper.Key = sensor.Key;
                    }
                    DetectedSensors.Add(serial, wrapper);
                }

                wrapper = DetectedSensors[serial];
                wrapper.Update(channel);

                if (AutoCreateDevices)
                {
                    CreateDetectedSensor(wrapper, out needsCANSpecReinit, out needsEthernetReinit);
                }
                else
                {
                    AssignDetectedSensor(wrapper,true);
                }
                CheckForConnectionToTMIB(wrapper);
                // The reported bus is the channel's bus, so SensorSerialDetected subscribers
                // receive the same (bus, serial) shape as for alive events.
                SensorSerialDetected?.Report(new Tuple<int, uint>(channel.Bus, serial));
            }));

            // As with alive events, only auto-create mode blocks on the dispatcher work so that
            // the reinit flags are set before they are read.
            if (AutoCreateDevices)
            {
                task.Wait();
                if (needsCANSpecReinit) Master.form.ForceInterpreterToReloadCANSpec();
                if (needsEthernetReinit) ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
            }
        }

        /// <summary>
        /// VTag channels are matched to a sensor wrapper by bus and source device ID, not by
        /// serial; if no wrapper matches, the channel is dropped.
        /// </summary>
        private void HandleSWTag(Basic.CANSpec.IInterpretedChannel channel)
        {
            GetDetectedSensorByBusID(channel)?.Update(channel);
        }

        /// <summary>
        /// HWTag channels are matched by serial, and only wrappers that already exist are updated.
        /// </summary>
        private void HandleHWTag(Basic.CANSpec.IInterpretedChannel channel)
        {
            GetDetectedSensorBySerial(channel)?.Update(channel);
        }

        /// <summary>
        /// If the channel's serial names a detected sensor, that wrapper is updated and then
        /// reassigned without the server handling. If not, the coprocessor ID is only guessed: the
        /// first sensor on the same bus whose unit type has a coprocessor and whose
        /// DetectedCoProcessorID is still -1 gets the channel source as MostLikelyCoProcessorID.
        /// </summary>
        private void HandleCoProcessorStatus(Basic.CANSpec.IInterpretedChannel channel)
        {
            SensorTestProtocolWrapper wrapper = GetDetectedSensorBySerial(channel);

            if (wrapper != null)
            {
                wrapper.Update(channel);
                AssignDetectedSensor(wrapper,false);
            }
            else
            {
                wrapper = DetectedSensors.Values.FirstOrDefault(a => a.DetectedBus == channel.Bus && a.DetectedUnitType.HasCoProcessor() && a.DetectedCoProcessorID == -1);
                if (wrapper != null)
                    wrapper.MostLikelyCoProcessorID = channel.Source;
            }
        }

        /// <summary>
        /// Returns null for a null channel, an undefined serial, or a serial that has no wrapper
        /// yet; it never creates a wrapper.
        /// </summary>
        private SensorTestProtocolWrapper GetDetectedSensorBySerial(Basic.CANSpec.IInterpretedChannel channel)
        {
            if (channel == null) return null;
            var serial = Basic.CANSpec.InterpretedDataHelper.GetSerial(channel);
            if (!serial.isDefined || !DetectedSensors.ContainsKey(serial)) return null;
            var wrapper = DetectedSensors[serial];
            return wrapper;
        }

        /// <summary>
        /// Picks the first wrapper whose detected bus and device ID equal the channel's bus and
        /// source.
        /// </summary>
        private SensorTestProtocolWrapper GetDetectedSensorByBusID(Basic.CANSpec.IInterpretedChannel channel)
        {
            if (channel == null) return null;
            return DetectedSensors.Values.FirstOrDefault(a => a.DetectedBus == channel.Bus && a.DetectedDeviceID == channel.Source);
        }

        /// <summary>
        /// A status message without a defined serial is recorded only in UnkownTMIBs, and this
        /// happens on the calling thread rather than on the dispatcher. For example, if (1,5) is
        /// stored and (2,5) arrives, (1,5) is removed and (2,5) is added. A message with a serial
        /// removes its own (bus, source) pair and then follows the same detect, create-or-assign
        /// and link flow as sensors.
        /// </summary>
        private void HandleTMIBStatus(Basic.CANSpec.IInterpretedChannel channel)
        {
            if (channel == null) return;
            var serial = Basic.CANSpec.InterpretedDataHelper.GetSerial(channel);

            var sourceTuple = new Tuple<int, int>(channel.Bus, (int)channel.Source);

            if (!serial.isDefined)
            {
                if (!UnkownTMIBs.Contains(sourceTuple))
                {
                    UnkownTMIBs.RemoveAll(a => a.Item2 == sourceTuple.Item2);
                    UnkownTMIBs.Add(sourceTuple);
                }
                return;
            }
            else
            {
                UnkownTMIBs.Remove(sourceTuple);
            }

            var needsCANSpecReinit = false;

            var task = System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!DetectedTMIBSerials.Contains(serial))
                    DetectedTMIBSerials.Add(serial);

                TMIBTestProtocolWrapper wrapper = null;
                if (!DetectedTMIBs.ContainsKey(serial))
                {
                    var tmib = Master?.settings?.TISF?.TMIBs?.Values?.FirstOrDefault(a => a.SerialNumberAsUint == serial);
                    // The new wrapper's unit type starts as Unknown before the first Update, so
                    // only data from the channel can set it.
                    wrapper = new TMIBTestProtocolWrapper(channel);
                    wrapper.DetectedUnitType = UnitType.Unknown;
                    if (tmib != null)
                    {
                        wrapper.Name = tmib.HMIName;
                        wrapper.Key = tmib.Key;
                    }
                    DetectedTMIBs[serial] = wrapper;
                }

                wrapper = DetectedTMIBs[serial];
                wrapper.Update(channel);

                if (AutoCreateDevices)
                {
                    CreateDetectedTMIB(wrapper, out needsCANSpecReinit);
                }
                else
                {
                    AssignDetectedTMIB(wrapper);
                }
                // Once the TMIB is placed, every detected sensor is checked against it, and links
                // that no longer hold are removed.
                CheckForConnectionToSensor(wrapper);
                TMIBSerialDetected?.Report(new Tuple<int, uint>(channel.Bus, serial));
            }));

            // TMIB creation only ever asks for a CAN spec reload; there is no Ethernet flag on
            // this path.
            if (AutoCreateDevices)
            {
                task.Wait();
                if (needsCANSpecReinit) Master.form.ForceInterpreterToReloadCANSpec();
            }
        }

        /// <summary>
        /// Like HandleSWTag, this looks up an existing TMIB wrapper by bus and source on the
        /// dispatcher, and only updates that wrapper and the mode; it never creates a wrapper.
        /// </summary>
        private void HandleTMIBV2Infos(Basic.CANSpec.IInterpretedChannel channel)
        {
            if (channel == null) return;           

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var wrapper = DetectedTMIBs.Values.FirstOrDefault(a => a.DetectedBus == channel.Bus && a.DetectedDeviceID == channel.Source);
                if (wrapper != null)
                {
                    wrapper.Update(channel);
                    UpdateMoxaMode(false);
                }
            }));
        }

        #endregion



        /// <summary>
        /// Returns without setting IsBusy when there is no TISF. Otherwise, it switches MoxaMode to
        /// UDPServer, reinitialises both Ethernet device types, turns on the additional data
        /// interpreter, and hands the dictionaries and the unknown-TMIB list to the workers.
        /// ComWorker stays idle; only the check worker is released, after the delay.
        /// </summary>
        public void Start(int delay = 0)
        {
            if (Master?.settings?.TISF == null) return;
            IsBusy = true;
            ComHelper.MoxaMode = SmartFrame.App.Forms.Connection.MoxaOnCellConnectionSettings.Modes.UDPServer;
            ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
            ComHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
            Master.tisfBatchHelper.IsAdditionalDataInterpreterActive = true;

            ComWorker.DetectedSensors = DetectedSensors;
            ComWorker.DetectedTMIBs = DetectedTMIBs;
            CheckWorker.DetectedSensors = DetectedSensors;
            CheckWorker.DetectedTMIBs = DetectedTMIBs;
            CheckWorker.UnknownTMIBs = UnkownTMIBs;

            try
            {
                // The continuation reads the abortStartToken field when it runs, not the source it
                // was created with. A Cancel after a later Start therefore also stops a delay that
                // an earlier Start left pending.
                abortStartToken?.Dispose();
                abortStartToken = new System.Threading.CancellationTokenSource();

                // If the token is cancelled during the delay, the continuation is cancelled along
                // with it and the check worker stays idle; a delay of 0 still goes through the
                // continuation.
                Task.Delay(delay, abortStartToken.Token).ContinueWith(a => { if (!abortStartToken.IsCancellationRequested) CheckWorker.IsIdle = false; }, abortStartToken.Token);
            }
            catch
            {
                // Task.Delay throws for a delay below -1, and in that case the check worker is
                // kept idle.
                CheckWorker.IsIdle = true;
            }
        }

        /// <summary>
        /// Puts both workers into idle, cancels any pending delayed start, and clears IsBusy. An
        /// exception from Cancel is swallowed so that IsBusy is always reset.
        /// </summary>
        public void Cancel()
        {
            if (Master?.tisfBatchHelper != null)
                Master.tisfBatchHelper.IsAdditionalDataInterpreterActive = false;
            ComWorker.IsIdle = true;
            CheckWorker.IsIdle = true;

            try
            {
                abortStartToken?.Cancel();
            }
            catch { }
            IsBusy = false;
        }

        System.Threading.CancellationTokenSource abortStartToken;



        #region Change ID

        /// <summary>
        /// The change-ID worker receives the current dictionaries right before it starts, so it
        /// works on whatever detection state exists at this point.
        /// </summary>
        public void StartChangeID()
        {
            IDWorker.DetectedSensors = DetectedSensors;
            IDWorker.DetectedTMIBs = DetectedTMIBs;
            IDWorker.Start();
        }

        public void CancelChangeID()
        {
            IDWorker.Cancel();
        }

        #endregion

        #region -- Manage Wrappers --

        /// <summary>
        /// Makes sure a planned sensor exists for the wrapper and matches it. The planned TMIB it
        /// connects through is created first when needed, then the sensor is matched or created,
        /// detected values are applied, and the link is set or cleared. Reinit needs are passed to
        /// the caller through the out flags. IsCreatingNewDevice is always reset in the finally
        /// block, even when a guard returns early.
        /// </summary>
        public void CreateDetectedSensor(SensorTestProtocolWrapper wrapper, out bool needsCANSpecReinit, out bool needsEthernetReinit)
        {
            try
            {
                needsCANSpecReinit = false;
                needsEthernetReinit = false;
                var neededAction = false;

                if (Master?.settings?.TISF == null) return;

                // Dead wrappers are dropped first, so they neither hold keys nor count as detected
                // in the distance scores used below.
                RemoveDeadWrapper();

                // Creation stops once the planned sensor count is above MaxSensorNumber; the out
                // flags stay false.
                if (tisf.Sensors.Count > Master.settings.TISFConfiguration.MaxSensorNumber) return;
                if (wrapper == null || (wrapper.DetectedUnitType == UnitType.Unknown && !tisf.IsAnySingleSensorMode)) return; // if sensor does not send unit tag and there is no tmib in singlemode, we do not know the unit type

                // Marks the wrapper's server entry as reachable and may create a wrapper for its
                // TMIB before the TMIB lookup below.
                HandleMoxaServer(wrapper);
                // The TMIB wrapper is found through the sensor's network connection. If no planned
                // TMIB has its serial, one is created and its CAN spec need is merged into this
                // method's flag.
                var tmibWrapper = FindMatchingTMIBWrapper(wrapper);
                TMIBSettings tmib = null;
                if (tmibWrapper != null)
                {
                    tmib = tisf.TMIBs.Values.FirstOrDefault(a => a.SerialNumberAsUint == tmibWrapper.DeviceSerial);
                }

                if (tmibWrapper != null && tmib == null)
                {
                    tmib = CreateDetectedTMIB(tmibWrapper, out var tmibCreatedCANSpec);
                    needsCANSpecReinit = needsCANSpecReinit || tmibCreatedCANSpec;
                }

                // The match is looked up before IsCreatingNewDevice is set; once the flag is set,
                // matching would return null.
                var sensor = FindBestMatchingSensor(wrapper);

                if (sensor == null)
                {
                    IsCreatingNewDevice = true;
                    sensor = new SensorSettings();
                    // A new sensor gets the next free key and a position 100 units below the
                    // lowest planned sensor. Its elevation and mounting height (Z) come from the
                    // detected antenna, and it is marked as an alive device when it was detected
                    // over UDP Ethernet.
                    sensor.Key = TISFSettings.findNextKey(tisf.Sensors.Keys);
                    var pos = GetNextSensorPosition();
                    sensor.Position = pos.Item1;
                    sensor.Angle = pos.Item2;
                    sensor.Elevation = SensorBeamUtil.getDefElevation(wrapper.DetectedAntenna);
                    sensor.Position = new System.Windows.Media.Media3D.Point3D(sensor.Position.X, sensor.Position.Y, SensorBeamUtil.getDefMountingHeight(wrapper.DetectedAntenna));
                    sensor.IsAliveDevice = wrapper.DetectedDeviceType == CommunicationHelper.DeviceType.UDP_ETHERNET;
                    Master.addSensor(sensor, false);
                    // If addSensor did not store the sensor under its key, the method returns with
                    // no report.
                    if (!tisf.Sensors.ContainsKey(sensor.Key)) return; // fail abort
                    neededAction = true;
                }
                // From here on, all changes go to the instance held in tisf.Sensors under that
                // key.
                sensor = tisf.Sensors[sensor.Key];

                sensor.IsAliveDevice = wrapper.DetectedDeviceType == CommunicationHelper.DeviceType.UDP_ETHERNET;

                neededAction |= ApplyDetectedSensor(wrapper, sensor, out needsCANSpecReinit,out needsEthernetReinit);
                // A wrapper that pointed at a different key also counts as a change that needs a
                // report.
                neededAction |= !(wrapper.Key == sensor.Key);
                wrapper.Key = sensor.Key;

                // Both a TMIB wrapper and a planned TMIB exist, so the link is made on both sides.
                // Master.connectTMIBWithSensor and the report run only when either side was
                // missing the link.
                if (tmibWrapper != null && tmib != null)
                {
                    bool assignedchanged;

                    lock (assignmentLock)
                    {
                        assignedchanged = !tmibWrapper.AssignedSensors.Contains(wrapper.GUID) || wrapper.AssignedTMIB != tmibWrapper.GUID;
                        neededAction |= assignedchanged;
                        if (!tmibWrapper.AssignedSensors.Contains(wrapper.GUID))
                            tmibWrapper.AssignedSensors.Add(wrapper.GUID);
                        wrapper.AssignedTMIB = tmibWrapper.GUID;
                    }

                    if (assignedchanged)
                    {
                        Master.connectTMIBWithSensor(tmib.Key, sensor.Key);
                        ConnectionChanged?.Report(new Tuple<SensorTestProtocolWrapper, TMIBTestProtocolWrapper, bool>(wrapper, tmibWrapper, true));
                    }
                }
                else
                {
                    // Without a TMIB wrapper or a planned TMIB, any existing link is cleared on
                    // both sides. Master.disconnectTMIBFromSensor is given the TMIB key still
                    // stored on the planned sensor.
                    bool assignedchanged;
                    lock (assignmentLock)
                    {
                        assignedchanged = (tmibWrapper?.AssignedSensors.Contains(wrapper.GUID) ?? false) || wrapper.AssignedTMIB != Guid.Empty;
                        neededAction |= assignedchanged;
                        wrapper.AssignedTMIB = Guid.Empty;
                        tmibWrapper?.AssignedSensors.Remove(wrapper.GUID);
                    }

                    if (assignedchanged)
                    {
                        Master.disconnectTMIBFromSensor(sensor.TMIB, sensor.Key);
                        ConnectionChanged?.Report(new Tuple<SensorTestProtocolWrapper, TMIBTestProtocolWrapper, bool>(wrapper, tmibWrapper, false));
                    }
                }

                sensor.IsActive = true;
                // SensorCreated fires only when something was created, changed or relinked, so
                // repeated detections of an unchanged sensor stay silent.
                if (neededAction) SensorCreated?.Report(new Tuple<SensorSettings, SensorTestProtocolWrapper>(sensor, wrapper));
            }
            finally
            {
                IsCreatingNewDevice = false;
            }
        }

        /// <summary>
        /// Assigns the wrapper to the planned sensor found by FindBestMatchingSensor, which may be
        /// null.
        /// </summary>
        public bool AssignDetectedSensor(SensorTestProtocolWrapper wrapper, bool allowHandleMoxaServer)
        {
            return AssignDetectedSensor(wrapper, FindBestMatchingSensor(wrapper), allowHandleMoxaServer);
        }

        /// <summary>
        /// Gives the wrapper the planned sensor's key and name, and returns true if this changed
        /// the wrapper or took the key from another wrapper. The server handling runs even when no
        /// sensor was found. For a UDP device whose distance is 0, the planned network address is
        /// updated from the open connection.
        /// </summary>
        public bool AssignDetectedSensor(SensorTestProtocolWrapper wrapper, SensorSettings sensor, bool allowHandleMoxaServer)
        {
            if (wrapper == null) return false;
            if (allowHandleMoxaServer) HandleMoxaServer(wrapper);
            if (sensor == null) return false;
            if(wrapper.DetectedDeviceType == CommunicationHelper.DeviceType.UDP_ETHERNET && 0.0 == CalcDistanceToSensors(wrapper, sensor))
            {
                adjustNetworkAddress(sensor, wrapper);
            }

            var alreadyChanged = false;

            // A key may belong to only one wrapper, so any other wrapper that holds it is reset to
            // key -1 and an empty name, which marks it as unassigned. For example, if wrapper A
            // holds key 3 and wrapper B is assigned to sensor 3, A drops to -1 and the method
            // returns true.
            var alreadyAssignedWrapper = DetectedSensors.Values.FirstOrDefault(a => a.Key == sensor.Key && a != wrapper);
            if (alreadyAssignedWrapper != null)
            {
                alreadyChanged = true;
                alreadyAssignedWrapper.Key = -1;
                alreadyAssignedWrapper.Name = string.Empty;
            }

            alreadyChanged |= wrapper.Key != sensor.Key || wrapper.Name != sensor.HMIName;

            wrapper.Key = sensor.Key;
            wrapper.Name = sensor.HMIName;

            return alreadyChanged;
        }

        /// <summary>
        /// Applies only to wrappers detected over ETHERNET that have a server entry at their
        /// connection's address. The entry is marked fully reachable, and for a TMIBv2Moxa entry
        /// the matching TMIB wrapper is found or created, assigned and ticked.
        /// </summary>
        private void HandleMoxaServer(SensorTestProtocolWrapper wrapper)
        {
            if (wrapper == null) return;
            if (wrapper.DetectedDeviceType == CommunicationHelper.DeviceType.ETHERNET)
            {
                var serverEntry = FindServerEntry(wrapper);
                if (serverEntry != null)
                {
                    serverEntry.IsReachable = FlagStateControl.FlagStates.All;
                    if (serverEntry.UnitType == UnitType.TMIBv2Moxa)
                    {
                        var tmibWrapper = FindOrCreateDetectedMoxa(serverEntry, wrapper);
                        if (tmibWrapper != null)
                        {
                            AssignDetectedTMIB(tmibWrapper);
                            tmibWrapper.UpdateTick();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every detected value that is known into the planned sensor and the wrapper; -1
        /// IDs, Unknown types and a DBM of 0 count as not detected. needsCANSpecReinit is raised
        /// when the device ID, coprocessor ID, unit type or device mapping changes. The return
        /// value is true when the type, bandwidth, CAN spec values, serial or network settings
        /// changed.
        /// </summary>
        public bool ApplyDetectedSensor(SensorTestProtocolWrapper wrapper, SensorSettings sensor, out bool needsCANSpecReinit, out bool needsEthernetReinit)
        {
            needsCANSpecReinit = false;
            needsEthernetReinit = false;
            if (wrapper == null || sensor == null) return false;

            bool assignmentChange = false;

            if (wrapper.DetectedDeviceID != -1)
            {
                needsCANSpecReinit = needsCANSpecReinit || sensor.SensorID != wrapper.DetectedDeviceID;
                sensor.SensorID = wrapper.DetectedDeviceID;
                wrapper.DeviceID = wrapper.DetectedDeviceID;
            }
            if (wrapper.DetectedCoProcessorID != -1)
            {
                needsCANSpecReinit = needsCANSpecReinit || sensor.CoProcessorID != wrapper.DetectedCoProcessorID;
                sensor.CoProcessorID = wrapper.DetectedCoProcessorID;
                wrapper.CoProcessorID = wrapper.DetectedCoProcessorID;
            }
            if (wrapper.DetectedUnitType != UnitType.Unknown)
            {
                needsCANSpecReinit = needsCANSpecReinit || sensor.UnitType != wrapper.DetectedUnitType;
                sensor.UnitType = wrapper.DetectedUnitType;
                wrapper.SetErrorState(sensor.UnitType != wrapper.DetectedUnitType, DeviceErrorStates.WrongUnitType);
            }

            if (wrapper.HWInfos.beamType != SensorBeamTypes.Unknown)
            {
                // The detected DBM is used when it is non-zero, otherwise the planned one. It
                // adjusts the detected beam type, and the sensor type is replaced only when the
                // adjusted type differs.
                var dbm = wrapper.DetectedDBM != 0 ? wrapper.DetectedDBM : sensor.DBM;
                var beamType = SensorBeamUtil.AdjustedBeamType(wrapper.HWInfos.beamType, dbm);
                assignmentChange = sensor.SensorType != beamType;
                if (assignmentChange)
                {
                    sensor.SensorType = beamType;
                    wrapper.SetErrorState(false, DeviceErrorStates.WrongAntenna);
                }
                if (wrapper.DetectedDBM != 0 && sensor.DBM != wrapper.DetectedDBM)
                {
                    sensor.DBM = wrapper.DetectedDBM;
                    wrapper.SetErrorState(false, DeviceErrorStates.WrongDBM);
                }
            }

            var bandwidthChange = false;
            if (wrapper.DetectedBandwidth != Bandwidth.Unknown)
            {
                bandwidthChange = sensor.Bandwidth != wrapper.DetectedBandwidth;
                sensor.Bandwidth = wrapper.Bandwidth = wrapper.DetectedBandwidth;
            }

            // A serial change is tracked on its own, because on Ethernet it can require a reinit
            // when the sensor is linked to a TMIBv2.
            var assignmentChange2 = sensor.SerialNumberAsUInt32 != wrapper.DeviceSerial;
            sensor.SerialNumberAsUInt32 = wrapper.DeviceSerial;

            // The device mapping is read and written only when the sensor is stored in
            // tisf.Sensors under its key.
            if (tisf?.Sensors.ContainsKey(sensor.Key) ?? false)
            {
                needsCANSpecReinit = needsCANSpecReinit || tisf.Topology.SensorToDeviceMapping[sensor.Key] != wrapper.DetectedDeviceType;
                tisf.Topology.SensorToDeviceMapping[sensor.Key] = wrapper.DetectedDeviceType;
            }

            // The bus comes from the planned settings, and the hardware parameters are then filled
            // with it and with the detected IDs.
            wrapper.Bus = tisf.Bus(sensor);

            var hwPar = Master.getValidSensorHWData(sensor);
            hwPar.DeviceID = wrapper.DetectedDeviceID;
            hwPar.CoProcessorID = wrapper.DetectedCoProcessorID;
            hwPar.BusNr = wrapper.Bus;

            var networkChange = false;

            switch (wrapper.DetectedDeviceType)
            {
                case CommunicationHelper.DeviceType.ETHERNET:
                    // Over ETHERNET, the planned address, server flag and port are taken from the
                    // bus's client connection. A connection port of -1 leaves the planned port
                    // unchanged. Any difference sets needsEthernetReinit, so the caller
                    // reinitialises after the dispatcher work has finished.
                    if (FindMoxaConnection(wrapper) is SmartFrame.Modules.HW.MoxaOnCell.MoxaClient connection)
                    {
                        if (!sensor.NetworkAddress.Equals(connection.NetworkAddress) || connection.Port != -1 && sensor.Port != (ushort)connection.Port || sensor.IsServer != connection.IsServer)
                        {
                            networkChange = true;
                            sensor.NetworkAddress = connection.NetworkAddress;
                            sensor.IsServer = connection.IsServer;
                            if(connection.Port != -1)
                                sensor.Port = (UInt16)connection.Port;
                            needsEthernetReinit = true;
                        }
                    }

                    if (assignmentChange2 && wrapper.AssignedTMIB != Guid.Empty)
                    {
                        var aTMIB = DetectedTMIBs.Values.FirstOrDefault(a => a.GUID.Equals(wrapper.AssignedTMIB));
                        if (aTMIB != null && aTMIB.DetectedUnitType == UnitType.TMIBv2)
                            needsEthernetReinit = true;
                    }

                    break;
                // Over UDP Ethernet, the UDP device is reinitialised right here when the address
                // changed, not through an out flag.
                case CommunicationHelper.DeviceType.UDP_ETHERNET:
                    networkChange |= adjustNetworkAddress(sensor, wrapper);
                    if (networkChange)
                        ComHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
                    break;
            }

            sensor.IsActive = wrapper.IsActive;
            wrapper.Name = sensor.HMIName;

            // The visualisation is always synchronised; the last argument is true only in
            // auto-create mode, and only when the sensor type or bandwidth changed.
            TISFSettings.SynchronizeSensor(Master.form.MDXControl, Master.settings.TISF, sensor.Key, (assignmentChange || bandwidthChange) && AutoCreateDevices); // update sensor visualization
            return assignmentChange || bandwidthChange || needsCANSpecReinit || assignmentChange2 || networkChange;
        }

        /// <summary>
        /// Prefers the first client connection on the wrapper's bus whose first state has the OPEN
        /// flag. If none is open, it falls back to a TCPIPClient on that bus whose detected serial
        /// equals the wrapper's, whatever its state. It returns null when the bus has no channel
        /// mapping.
        /// </summary>
        private SmartFrame.App.Forms.Connection.IMoxaClientConnection FindMoxaConnection(SensorTestProtocolWrapper wrapper)
        {
            if (SmartFrame.Basic.CollectionHelper.TryGetValueNotNull(SmartFrame.App.Forms.Connection.ConnectionManager.Instance.channelMapping, wrapper.DetectedBus, out var list))
            {
                var c = list.FirstOrDefault(a => a is SmartFrame.App.Forms.Connection.IMoxaClientConnection && a.ConnectionStates[0].HasFlag(SmartFrame.App.Forms.Connection.ConnectionState.OPEN)) as SmartFrame.App.Forms.Connection.IMoxaClientConnection;
                if (c != null)
                    return c;

                foreach (var connection in list)
                {
                    if (connection is SmartFrame.Modules.HW.MoxaOnCell.TCPIPClient moxaConnection && moxaConnection.DeviceState.DetectedSerialNumber == wrapper.DeviceSerial)
                        return moxaConnection;
                }
            }
            return null;
        }

        /// <summary>
        /// Only a connection that is open on the wrapper's bus is returned; there is no fallback by
        /// serial.
        /// </summary>
        private SmartFrame.App.Forms.Connection.ISMSEtherentClientConnection FindUDPConnection(SensorTestProtocolWrapper wrapper)
        {
            if (SmartFrame.Basic.CollectionHelper.TryGetValueNotNull(SmartFrame.App.Forms.Connection.ConnectionManager.Instance.channelMapping, wrapper.DetectedBus, out var list))
            {
                return list.FirstOrDefault(a => a is SmartFrame.App.Forms.Connection.ISMSEtherentClientConnection && a.ConnectionStates[0].HasFlag(SmartFrame.App.Forms.Connection.ConnectionState.OPEN)) as SmartFrame.App.Forms.Connection.ISMSEtherentClientConnection;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when an open UDP connection of the MoxaClient type exists and its
        /// address, or its known port, differs from the planned one. In that case the address is
        /// copied, and the port too unless it is -1.
        /// </summary>
        private bool adjustNetworkAddress(SensorSettings sensor, SensorTestProtocolWrapper wrapper)
        {
            if (!(FindUDPConnection(wrapper) is SmartFrame.Modules.HW.MoxaOnCell.MoxaClient connection)) return false;
            if (sensor.NetworkAddress.Equals(connection.NetworkAddress) && (connection.Port == -1 || sensor.Port == (ushort)connection.Port))
                return false;

            sensor.NetworkAddress = connection.NetworkAddress;
            if (connection.Port != -1)
                sensor.Port = (UInt16)connection.Port;
            return true;
        }

        /// <summary>
        /// Server entries are looked up by the address of the wrapper's client connection.
        /// </summary>
        private ServerEntry FindServerEntry(SensorTestProtocolWrapper wrapper)
        {
            var connection = FindMoxaConnection(wrapper);
            if (connection != null)
            {
                return Servers.FirstOrDefault(a => a.Address.Equals(connection.NetworkAddress));
            }
            return null;
        }


        /// <summary>
        /// Returns the matched or newly created planned TMIB, or null when there is no TISF, the
        /// TMIB count is above MaxTMIBNumber, or the wrapper is null. A new TMIB is placed at X
        /// -50, 100 units below the lowest planned TMIB, and the wrapper's key is set before the
        /// detected values are applied.
        /// </summary>
        public TMIBSettings CreateDetectedTMIB(TMIBTestProtocolWrapper wrapper, out bool needsCANSpecReinit)
        {
            try
            {
                needsCANSpecReinit = false;
                if (Master?.settings?.TISF == null) return null;
                if (tisf.TMIBs.Count > Master.settings.TISFConfiguration.MaxTMIBNumber) return null;
                if (wrapper == null) return null;

                var tmib = FindBestMatchingTMIB(wrapper);

                if (tmib == null)
                {
                    IsCreatingNewDevice = false;
                    var pos = GetNextTMIBPosition();
                    tmib = Master.addNewTMIB(wrapper.DetectedUnitType);
                    tmib.Position = pos;
                }

                if (tmib != null)
                {
                    wrapper.Key = tmib.Key;
                    ApplyDetectedTMIB(wrapper, tmib, out needsCANSpecReinit);
                    TMIBCreated?.Report(new Tuple<TMIBSettings, TMIBTestProtocolWrapper>(tmib, wrapper));
                }

                tmib.IsActive = wrapper.IsActive;
                TMIBCreated?.Report(new Tuple<TMIBSettings, TMIBTestProtocolWrapper>(tmib, wrapper));
                return tmib;
            }
            finally
            {
                IsCreatingNewDevice = false;
            }
        }

        /// <summary>
        /// Assigns the wrapper to the planned TMIB found by FindBestMatchingTMIB, which may be
        /// null.
        /// </summary>
        public void AssignDetectedTMIB(TMIBTestProtocolWrapper wrapper)
        {
            AssignDetectedTMIB(wrapper, FindBestMatchingTMIB(wrapper));
        }

        /// <summary>
        /// Like the sensor version, this takes the planned key away from any other wrapper and
        /// copies the key and name. For a TMIBv2Moxa, the detected device ID comes from the plan
        /// instead. The client flag and the mode update run even when no planned TMIB was found.
        /// </summary>
        public void AssignDetectedTMIB(TMIBTestProtocolWrapper wrapper, TMIBSettings tmib)
        {
            if (wrapper == null) return;
            if (tmib != null)
            {
                var alreadyAssignedWrapper = DetectedTMIBs.Values.FirstOrDefault(a => a.Key == tmib.Key && a != wrapper);
                if (alreadyAssignedWrapper != null)
                {
                    alreadyAssignedWrapper.Name = string.Empty;
                    alreadyAssignedWrapper.Key = -1;
                }

                if (wrapper.DetectedUnitType == UnitType.TMIBv2Moxa)
                    wrapper.DetectedDeviceID = tmib.DeviceID;
                wrapper.Key = tmib.Key;
                wrapper.Name = tmib.HMIName;
            }

            var conn = CommunicationHelper.GetMoxaConnection(wrapper.DeviceSerial);
            if (conn != null)
                wrapper.DetectedIsClient = new Basic.CANSpec.DefinedValue<bool>(!conn.IsServer, true);

            UpdateMoxaMode(false);
        }

        public void ApplyDetectedTMIB(TMIBTestProtocolWrapper wrapper, out bool needsCANSpecReinit)
        {
            ApplyDetectedTMIB(wrapper, FindBestMatchingTMIB(wrapper), out needsCANSpecReinit);
        }

        /// <summary>
        /// Assigns the wrapper and writes the detected device ID, serial and unit type into the
        /// planned TMIB. It then synchronises the TMIB, and takes the address, server flag and port
        /// from the TMIB's connection. Without a connection, the address is computed from the
        /// serial and IsServer becomes false.
        /// </summary>
        public void ApplyDetectedTMIB(TMIBTestProtocolWrapper wrapper, TMIBSettings tmib, out bool needsCANSpecReinit)
        {
            needsCANSpecReinit = false;
            if (wrapper == null || tmib == null) return;

            AssignDetectedTMIB(wrapper, tmib);

            tmib.DeviceID = (UInt16)wrapper.DetectedDeviceID;
            var assignmentChange = tmib.SerialNumberAsUint != wrapper.DeviceSerial;
            tmib.SerialNumberAsUint = wrapper.DeviceSerial;
            tmib.UnitType = wrapper.DetectedUnitType;

            var connection = FindConnection(wrapper) as SmartFrame.Modules.HW.MoxaOnCell.MoxaClient;
            TISFSettings.SynchronizeTMIB(Master.settings, Master.settings.TISF, tmib.Key);
            tmib.NetworkAddress = connection?.NetworkAddress ?? CommunicationHelper.CalcIPAddressFromSerial(tmib.SerialNumberAsUint, tmib.NetworkAddress, tmib.UnitType);
            tmib.IsServer = connection?.IsServer ?? false;
            // For example, a connection port of -1 casts to 65535 and the planned port is kept;
            // without a connection, the planned port is written back unchanged.
            if ((UInt16)(connection?.Port ?? tmib.Port) != 65535) tmib.Port = (UInt16)(connection?.Port ?? tmib.Port); // Port greater than 65535 is invalid (-1 is assigned if port is unknown)
            // A serial change on a TMIBv2 forces a reinit even if the mode stays the same.
            UpdateMoxaMode(assignmentChange && tmib.UnitType == UnitType.TMIBv2);

        }

        /// <summary>
        /// Only sensors detected over ETHERNET can have a TMIB; in single-sensor mode, the first
        /// detected TMIB is used. Otherwise, the result is the first TMIB wrapper whose detected
        /// bus is the channel index of any client connection with the same network address as the
        /// sensor's connection.
        /// </summary>
        private TMIBTestProtocolWrapper FindMatchingTMIBWrapper(SensorTestProtocolWrapper wrapper)
        {
            if (wrapper == null || wrapper.DetectedDeviceType != CommunicationHelper.DeviceType.ETHERNET) return null;
            if (tisf.IsAnySingleSensorMode)
            {
                //returns the only tmib that was found or null
                return DetectedTMIBs.Values.FirstOrDefault();
            }
            var moxaSensor = FindConnection(wrapper);
            var moxaConnections = SmartFrame.App.Forms.Connection.ConnectionManager.GetAllConnections<SmartFrame.App.Forms.Connection.IMoxaClientConnection>().Where(a => a.NetworkAddress.Equals(moxaSensor?.NetworkAddress));

            return DetectedTMIBs.Values.Where(a => moxaConnections.Any(b => b.ChannelIndex == a.DetectedBus)).FirstOrDefault();
        }

        /// <summary>
        /// Returns null while a new device is being created. A manually selected wrapper gets the
        /// planned sensor with its key. Otherwise the planned sensor with the lowest distance below
        /// the threshold wins; a tie keeps the first one found. In discovery mode, if none
        /// qualifies, the first planned sensor whose key no wrapper holds is taken.
        /// </summary>
        public SensorSettings FindBestMatchingSensor(SensorTestProtocolWrapper wrapper)
        {
            if (Master?.settings?.TISF == null || wrapper == null || IsCreatingNewDevice) return null;

            if (wrapper.IsManualSelection)
                return tisf.Sensors.Values.FirstOrDefault(a => a.Key == wrapper.Key);

            SensorSettings bestMatchingSensor = null;
            var bestSensorDistance = double.MaxValue;

            foreach (var sensor in tisf.Sensors.Values.ToList())
            {
                var dist = CalcDistanceToSensors(wrapper, sensor);
                if (dist < DistanceThreashold && dist < bestSensorDistance)
                {
                    bestMatchingSensor = sensor;
                    bestSensorDistance = dist;
                }
            }

            if (bestMatchingSensor == null && tisf.IsDiscoveryMode && tisf.Sensors.Count > 0)
                bestMatchingSensor = tisf.Sensors.Values.FirstOrDefault(a => !DetectedSensors.Values.Any(b => b.Key == a.Key)); // for verification

            return bestMatchingSensor;
        }



        /// <summary>
        /// Works the same way as FindBestMatchingSensor with the TMIB distance; the discovery
        /// fallback returns null when no planned TMIB is free.
        /// </summary>
        public TMIBSettings FindBestMatchingTMIB(TMIBTestProtocolWrapper wrapper)
        {
            if (Master?.settings?.TISF == null || wrapper == null || IsCreatingNewDevice) return null;

            if (wrapper.IsManualSelection)
                return tisf.TMIBs.Values.FirstOrDefault(a => a.Key == wrapper.Key);

            TMIBSettings bestMatchingTMIB = null;
            var bestTMIBDistance = double.MaxValue;
            foreach (var tmib in tisf.TMIBs.Values.ToList())
            {
                var dist = CalcDistanceToTMIB(wrapper, tmib);
                if (dist < DistanceThreashold && dist < bestTMIBDistance)
                {
                    bestMatchingTMIB = tmib;
                    bestTMIBDistance = dist;
                }
            }

            if (bestMatchingTMIB == null && tisf.IsDiscoveryMode)
                bestMatchingTMIB = tisf.TMIBs.Values.FirstOrDefault(a => !DetectedTMIBs.Values.Any(b => b.Key == a.Key)); // for verification


            return bestMatchingTMIB;
        }

        /// <summary>
        /// The dead keys are collected first, so the dictionaries are not changed while they are
        /// being enumerated. The serial lists keep their entries.
        /// </summary>
        private void RemoveDeadWrapper()
        {
            var deadSensorWrappers = DetectedSensors.Where(a => a.Value.ErrorStates.HasFlag(DeviceErrorStates.IsDead)).Select(a => a.Key).ToList();
            var deadTMIBWrappers = DetectedTMIBs.Where(a => a.Value.ErrorStates.HasFlag(DeviceErrorStates.IsDead)).Select(a => a.Key).ToList();
            foreach (var deadSensor in deadSensorWrappers)
                DetectedSensors.Remove(deadSensor);
            foreach (var deadTMIB in deadTMIBWrappers)
                DetectedTMIBs.Remove(deadTMIB);
        }

        /// <summary>
        /// A serial or key match scores 0, and in single-sensor mode every planned sensor scores 0.
        /// An unknown unit type, or an unset planned serial outside discovery mode, scores
        /// MaxValue. Otherwise, penalties add up: +10000 if the planned serial belongs to a keyed
        /// wrapper, +1 if it is not detected, +5 for the unit type, +2 for the device ID and +2 for
        /// a known, different beam type.
        /// </summary>
        private double CalcDistanceToSensors(SensorTestProtocolWrapper wrapper, SensorSettings sensor)
        {

            if (wrapper.DeviceSerial == sensor.SerialNumberAsUInt32 || wrapper.Key == sensor.Key)
                return 0;
            if (tisf?.IsAnySingleSensorMode ?? false)
                return 0;
            if (wrapper.DetectedUnitType == UnitType.Unknown)
                return double.MaxValue;
            if (!tisf.IsDiscoveryMode && sensor.SerialNumberAsUInt32 == 0)
                return double.MaxValue;

            double dist = 0;

            if (sensor.SerialNumberAsUInt32 != 0)
            {
                if (DetectedSensors.ContainsKey(sensor.SerialNumberAsUInt32))
                {
                    if (DetectedSensors[sensor.SerialNumberAsUInt32].Key != -1)
                        dist += 10000;
                }
                else
                {
                    dist += 1;
                }
            }

            if (wrapper.DetectedUnitType != sensor.UnitType)
                dist += 5;
            if (wrapper.DetectedDeviceID != sensor.SensorID)
                dist += 2;
            if (wrapper.HWInfos.beamType != SensorBeamTypes.Unknown && wrapper.HWInfos.beamType != sensor.SensorType)
                dist += 2;
            return dist;
        }

        /// <summary>
        /// Same scoring as for sensors, but without the unknown-unit-type rejection and the beam
        /// penalty. For example, an undetected serial, the same unit type and a different device ID
        /// give 1 + 2 = 3.
        /// </summary>
        private double CalcDistanceToTMIB(TMIBTestProtocolWrapper wrapper, TMIBSettings tmib)
        {
            if (wrapper.DeviceSerial == tmib.SerialNumberAsUint || wrapper.Key == tmib.Key)
                return 0;
            if (tisf?.IsAnySingleSensorMode ?? false)
                return 0;
            if (!tisf.IsDiscoveryMode && tmib.SerialNumberAsUint == 0)
                return double.MaxValue;

            double dist = 0;

            if (tmib.SerialNumberAsUint != 0)
            {
                if (DetectedTMIBs.ContainsKey(tmib.SerialNumberAsUint))
                {
                    if (DetectedTMIBs[tmib.SerialNumberAsUint].Key != -1)
                        dist += 10000;
                }
                else
                {
                    dist += 1;
                }
            }

            if (wrapper.DetectedUnitType != tmib.UnitType)
                dist += 5;
            if (wrapper.DetectedDeviceID != tmib.DeviceID)
                dist += 2;
            return dist;
        }

        /// <summary>
        /// First looks for the TMIB wrapper the sensor is already linked to, then for one whose Bus
        /// equals the sensor's detected bus. A new TMIBv2Moxa wrapper is added under key 0 only
        /// when that key is free; if it is taken by a wrapper on another bus, null is returned.
        /// </summary>
        private TMIBTestProtocolWrapper FindOrCreateDetectedMoxa(ServerEntry server, SensorTestProtocolWrapper sensorWrapper)
        {
            if (server.UnitType != UnitType.TMIBv2Moxa) return null;
            TMIBTestProtocolWrapper moxaWrapper = null;

            lock (assignmentLock)
            {
                moxaWrapper = DetectedTMIBs.Values.FirstOrDefault(a => a.GUID.Equals(sensorWrapper.AssignedTMIB));
            }
            if (moxaWrapper == null)
            {
                moxaWrapper = DetectedTMIBs.Values.FirstOrDefault(a => a.Bus == sensorWrapper.DetectedBus);
            }

            if (moxaWrapper == null && !DetectedTMIBs.ContainsKey(0))
            {
                moxaWrapper = new TMIBTestProtocolWrapper();
                moxaWrapper.Bus = sensorWrapper.DetectedBus;
                moxaWrapper.DetectedBus = sensorWrapper.DetectedBus;
                moxaWrapper.DetectedUnitType = UnitType.TMIBv2Moxa;
                DetectedTMIBs.Add(0, moxaWrapper);
            }

            return moxaWrapper;
        }


        /// <summary>
        /// Links the sensor to the first TMIB wrapper that shares its network address, and stops
        /// there. If none matches, any existing link is removed on both sides; the unlink is
        /// reported only when the old TMIB wrapper still exists.
        /// </summary>
        private void CheckForConnectionToTMIB(SensorTestProtocolWrapper sensorWrapper)
        {
            if (IsCreatingNewDevice) return;

            var found = false;
            foreach (var tmibWrapper in DetectedTMIBs.Values.ToList())
            {
                found |= CheckForConnectionBetweenTMIBandSensor(tmibWrapper, sensorWrapper);
                if (found) break;
            }

            if (!found)
            {
                bool removed = false;
                TMIBTestProtocolWrapper assignedTMIB = null;

                lock (assignmentLock)
                {
                    assignedTMIB = DetectedTMIBs.Values.FirstOrDefault(a => a.GUID == sensorWrapper.AssignedTMIB);
                    if (assignedTMIB != null && assignedTMIB.AssignedSensors.Contains(sensorWrapper.GUID))
                    {
                        assignedTMIB.AssignedSensors.Remove(sensorWrapper.GUID);
                        removed = true;
                    }
                    if (sensorWrapper.AssignedTMIB != Guid.Empty)
                    {
                        sensorWrapper.AssignedTMIB = Guid.Empty;
                        removed = true;
                    }
                }
                
                if (removed && assignedTMIB != null)
                {                    
                    ConnectionChanged?.Report(new Tuple<SensorTestProtocolWrapper, TMIBTestProtocolWrapper, bool>(sensorWrapper, assignedTMIB, false));
                }
            }
        }

        /// <summary>
        /// Checks one TMIB against every detected sensor; each sensor that does not match loses its
        /// link to this TMIB, and the loss is reported once per sensor.
        /// </summary>
        private void CheckForConnectionToSensor(TMIBTestProtocolWrapper tmibWrapper)
        {
            if (IsCreatingNewDevice) return;
            foreach (var sensorWrapper in DetectedSensors.Values.ToList())
            {
                var found = CheckForConnectionBetweenTMIBandSensor(tmibWrapper, sensorWrapper);

                if (!found)
                {
                    var notify = false;
                    lock (assignmentLock)
                    {
                        if (sensorWrapper.AssignedTMIB == tmibWrapper.GUID)
                        {
                            sensorWrapper.AssignedTMIB = Guid.Empty;
                            notify = true;
                        }
                        if (tmibWrapper.AssignedSensors.Contains(sensorWrapper.GUID))
                        {
                            tmibWrapper.AssignedSensors.Remove(sensorWrapper.GUID);
                            notify = true;
                        }
                    }

                    if (notify)
                        ConnectionChanged?.Report(new Tuple<SensorTestProtocolWrapper, TMIBTestProtocolWrapper, bool>(sensorWrapper, tmibWrapper, false));
                }
            }
        }

        /// <summary>
        /// Returns true when both addresses are known and either equal or single-sensor mode is
        /// active; otherwise it returns false and changes nothing. For a TMIB with IsMoxa that has
        /// a planned entry, the planned address is used unless ForceDiscovery is set. On a match,
        /// the sensor is first moved off any other TMIB, with a false report, and then linked, with
        /// a true report only if the link was new.
        /// </summary>
        private bool CheckForConnectionBetweenTMIBandSensor(TMIBTestProtocolWrapper tmibWrapper, SensorTestProtocolWrapper sensorWrapper)
        {
            NetworkAddress moxaAddress = null;
            if (tmibWrapper.IsMoxa && tisf.TMIBs.ContainsKey(tmibWrapper.Key) && !tisf.ForceDiscovery)
            {
                moxaAddress = tisf.TMIBs[tmibWrapper.Key].NetworkAddress;                
            }
            else
            {
                moxaAddress = FindConnection(tmibWrapper)?.NetworkAddress;                
            }
            

            if (moxaAddress == null)
                return false;

            var sensorConnection = FindConnection(sensorWrapper);

            if (moxaAddress == null || sensorConnection == null)
                return false;

            var msg = false;
            var match = false;
            var removed = false;
            if (moxaAddress.Equals(sensorConnection.NetworkAddress) || tisf.IsAnySingleSensorMode)
            {
                TMIBTestProtocolWrapper beforeMatchingWrapper = null;
                lock (assignmentLock)
                {
                    beforeMatchingWrapper = DetectedTMIBs.Values.FirstOrDefault(a => a.AssignedSensors.Contains(sensorWrapper.GUID));
                    if (beforeMatchingWrapper != null && beforeMatchingWrapper != tmibWrapper)
                    {
                        beforeMatchingWrapper.AssignedSensors.Remove(sensorWrapper.GUID);
                        removed = true;
                    }
                }

                if (removed && beforeMatchingWrapper != null)
                {
                    ConnectionChanged?.Report(new Tuple<SensorTestProtocolWrapper, TMIBTestProtocolWrapper, bool>(sensorWrapper, beforeMatchingWrapper, false));
                }

                lock (assignmentLock)
                {
                    if (sensorWrapper.AssignedTMIB != tmibWrapper.GUID)
                    {
                        sensorWrapper.AssignedTMIB = tmibWrapper.GUID;
                        msg = true;
                    }
                    if (!tmibWrapper.AssignedSensors.Contains(sensorWrapper.GUID))
                    {
                        tmibWrapper.AssignedSensors.Add(sensorWrapper.GUID);
                        msg = true;
                    }
                }
                match = true;
            }
            if (msg)
                ConnectionChanged?.Report(new Tuple<SensorTestProtocolWrapper, TMIBTestProtocolWrapper, bool>(sensorWrapper, tmibWrapper, true));
            return match;
        }

        /// <summary>
        /// Returns the client connection mapped to the wrapper's detected bus.
        /// </summary>
        private SmartFrame.App.Forms.Connection.IMoxaClientConnection FindConnection(TestProtocolWrapper wrapper)
        {
            return SmartFrame.App.Forms.Connection.ConnectionManager.GetConnection<SmartFrame.App.Forms.Connection.IMoxaClientConnection>(wrapper.DetectedBus);
        }

        /// <summary>
        /// Places a new sensor 100 units below the lowest planned Y at X 0, with Z 6 and angle 0.
        /// For example, sensors at Y 0 and Y -100 give Y -200, and with no sensors Y is 0.
        /// CreateDetectedSensor then replaces Z.
        /// </summary>
        private Tuple<System.Windows.Media.Media3D.Point3D, float> GetNextSensorPosition()
        {
            double yPos = 0;
            if (tisf.Sensors.Count > 0)
                yPos = tisf.Sensors.Values.Min(a => a.Position2D.Y) - 100;
            return new Tuple<System.Windows.Media.Media3D.Point3D, float>(new System.Windows.Media.Media3D.Point3D(0, yPos, 6), 0f);
        }

        /// <summary>
        /// Same rule as for sensors: for example, TMIBs at Y 0 and Y 50 give the point (-50, -100).
        /// </summary>
        private System.Windows.Point GetNextTMIBPosition()
        {
            double yPos = 0;
            if (tisf.TMIBs.Count > 0)
                yPos = tisf.TMIBs.Values.Min(a => a.Position.Y) - 100;
            return new System.Windows.Point(-50, yPos);
        }

        #endregion

        #region -- Misc --

        /// <summary>
        /// Planned sensors whose serial has a wrapper take the detected bandwidth and DBM, and the
        /// wrapper's own values are set to match. Planned sensors without a detected serial are
        /// left unchanged.
        /// </summary>
        public void ApplyDetectedValues()
        {
            if (Master?.settings?.TISF == null) return;
            foreach (var sensor in tisf.Sensors.Values.ToList())
            {
                if (DetectedSensors.ContainsKey(sensor.SerialNumberAsUInt32))
                {
                    var wrapper = DetectedSensors[sensor.SerialNumberAsUInt32];
                    sensor.Bandwidth = wrapper.DetectedBandwidth;
                    wrapper.Bandwidth = wrapper.DetectedBandwidth;
                    sensor.DBM = wrapper.DetectedDBM;
                    wrapper.DBM = wrapper.DetectedDBM;
                }
            }
        }

        /// <summary>
        /// The reverse of ApplyDetectedValues: each wrapper's detected bandwidth and DBM are reset
        /// to its current values.
        /// </summary>
        public void DiscardDetectedValues()
        {
            foreach (var wrapper in DetectedSensors.Values.ToList())
            {
                wrapper.DetectedBandwidth = wrapper.Bandwidth;
                wrapper.DetectedDBM = wrapper.DBM;
            }
        }

        /// <summary>
        /// Runs CreateDetectedSensor for every wrapper marked UseForPlanning, then
        /// CreateDetectedTMIB for every such TMIB wrapper. It then rebuilds the planned links from
        /// the wrapper links and synchronises sensors and TMIBs. The CAN spec is reloaded at most
        /// once, a mode reinit is forced, and the sensor IDs are marked as fixed.
        /// </summary>
        public void ApplyDetectedDevices()
        {
            var needsCANSpec = false;
            var needsEthernet = false;
            foreach (var wrapper in DetectedSensors.Values.ToList())
            {
                if (wrapper.UseForPlanning)
                {
                    CreateDetectedSensor(wrapper, out bool cANSpecReinit, out bool ethernetReinit);
                    needsCANSpec |= cANSpecReinit;
                    needsEthernet |= ethernetReinit;
                }
            }

            var nCANSpec2 = false;
            foreach (var wrapper in DetectedTMIBs.Values.ToList())
            {
                if (wrapper.UseForPlanning)
                {
                    CreateDetectedTMIB(wrapper, out bool cans);
                    nCANSpec2 |= cans;
                }
            }

            ApplySensorToTMIBConnections();

            TISFSettings.SynchronizeSensors(Master.form.MDXControl, Master.settings.TISF, true); // update sensor visualization
            TISFSettings.SynchronizeTMIBs(Master.settings, Master.settings.TISF);
            Master.ResetSensorHWPar();

            if (needsCANSpec || nCANSpec2)
                Master.form.ForceInterpreterToReloadCANSpec();

            UpdateMoxaMode(true);


            tisf.fixedSensorIDs = true;
        }

        /// <summary>
        /// Makes the planned links mirror the wrapper links. Each planned TMIB that has a wrapper
        /// gets its sensor list rebuilt from AssignedSensors, and every sensor added to a list gets
        /// that TMIB's key. Planned sensors that were not reached get TMIB -1, and planned TMIBs
        /// without a wrapper get an empty list.
        /// </summary>
        private void ApplySensorToTMIBConnections()
        {
            if (Master?.settings?.TISF == null) return;

            var restSensors = tisf.Sensors.Values.ToList();
            var restTMIBs = tisf.TMIBs.Values.ToList();

            lock (assignmentLock)
            {


                foreach (var tmibWrapper in DetectedTMIBs.Values.ToList())
                {
                    if (tisf.TMIBs.ContainsKey(tmibWrapper.Key))
                    {
                        var tmib = tisf.TMIBs[tmibWrapper.Key];
                        tmib.Sensors.Clear();
                        foreach (var sensorGuid in tmibWrapper.AssignedSensors)
                        {
                            var sensorWrapper = DetectedSensors.Values.FirstOrDefault(a => a.GUID == sensorGuid);
                            if (sensorWrapper != null)
                            {
                                if (tisf.Sensors.ContainsKey(sensorWrapper.Key))
                                {
                                    var sensor = tisf.Sensors[sensorWrapper.Key];
                                    if (!tmib.Sensors.Contains(sensor.Key))
                                        tmib.Sensors.Add(sensor.Key);
                                    sensor.TMIB = tmib.Key;
                                    restSensors.Remove(sensor);
                                }
                            }
                        }
                        restTMIBs.Remove(tmib);
                    }
                }

                //other tmibs or moxas will now be unassigned
                foreach (var rest in restSensors)
                {
                    rest.TMIB = -1;
                }
                foreach (var rest in restTMIBs)
                {
                    rest.Sensors.Clear();
                }
            }
            
        }

        /// <summary>
        /// With no detected TMIBs the mode is UDPServer1; if any detected TMIB is a
        /// UDPSenU256Client the mode is UDPClient; otherwise it is UDPServer. Both Ethernet device
        /// types are reinitialised only when the mode changes or forceReinit is set.
        /// </summary>
        private void UpdateMoxaMode(bool forceReinit)
        {
            var mode = SmartFrame.App.Forms.Connection.MoxaOnCellConnectionSettings.Modes.IgnoreTMIB;
            if (DetectedTMIBs.Values.Count > 0)
                mode = DetectedTMIBs.Values.Any(a => a.DetectedUnitType == UnitType.UDPSenU256Client) ? SmartFrame.App.Forms.Connection.MoxaOnCellConnectionSettings.Modes.UDPClient : SmartFrame.App.Forms.Connection.MoxaOnCellConnectionSettings.Modes.UDPServer;
            else
                mode = SmartFrame.App.Forms.Connection.MoxaOnCellConnectionSettings.Modes.UDPServer1;

            if (ComHelper != null && (ComHelper.MoxaMode != mode || forceReinit))
            {
                ComHelper.MoxaMode = mode;
                ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
                ComHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
            }
        }

        /// <summary>
        /// Lists the planned TMIBs, and the planned sensors that are connected to a TMIB and are
        /// not plain Sensor units, that use ETHERNET, are servers and are not alive devices. If
        /// none qualifies, a single default entry is added, so the list is never empty afterwards.
        /// </summary>
        public void InitServerEntries()
        {
            Servers.Clear();
            foreach (var tmib in tisf.TMIBs.Values.ToList())
            {
                if (tisf.Topology.getTMIBDevType(tmib.Key) == CommunicationHelper.DeviceType.ETHERNET
                    && !tmib.IsAliveDevice && tmib.IsServer)
                    Servers.Add(new ServerEntry(tmib));
            }
            foreach (var sensor in tisf.Sensors.Values.ToList())
            {
                if (sensor.UnitType != UnitType.Sensor && sensor.isConnectedToTMIB
                    && tisf.Topology.getSensorDevType(sensor.Key) == CommunicationHelper.DeviceType.ETHERNET
                    && !sensor.IsAliveDevice && sensor.IsServer)
                    Servers.Add(new ServerEntry(sensor));
            }

            if (Servers.Count == 0)
                Servers.Add(new ServerEntry());
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Runs the cleanup and suppresses finalisation of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing argument is not checked. Each worker is cancelled before it is disposed
        /// and then set to null, and the token source is disposed and cleared.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (ComWorker != null)
            {
                ComWorker.Cancel();
                ComWorker.Dispose();
            }
            if (CheckWorker != null)
            {
                CheckWorker.Cancel();
                CheckWorker.Dispose();
            }
            if (IDWorker != null)
            {
                IDWorker.Cancel();
                IDWorker.Dispose();
            }

            if (abortStartToken != null)
            {
                abortStartToken.Dispose();
                abortStartToken = null;
            }

            ComWorker = null;
            CheckWorker = null;
            IDWorker = null;
            DetectedSensors.Clear();
            DetectedTMIBs.Clear();
            UnkownTMIBs.Clear();
        }

        #endregion
    }
}
