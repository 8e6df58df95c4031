/*
 * Tracks sensors and TMIB devices that report themselves over live connections, matches each to a
 * planned entry in the TISF settings, and can write the detected identity, addressing and wiring
 * back into those settings. Alive-status events from ConnectionManager and interpreted channels
 * from the master view are marshalled to the WPF dispatcher. There they fill the DetectedSensors
 * and DetectedTMIBs dictionaries and the GUID links between them. Two workers and a dispatcher
 * timer share those same dictionaries and drive periodic checks, while Progress objects report
 * detections, creations, link changes and validation results. Callers pair Init with DeInit around
 * a session, use Start and Cancel to run detection, and call ApplyDetectedDevices to commit the
 * result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.HW.MoxaOnCell;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Worker;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;

using SmartFrame.Modules.HW.REST;
namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect
{
  public class DeviceManager : IDisposable
  {
    /// <summary>
    /// Upper bound for the score from CalcDistanceToSensors and CalcDistanceToTMIB; a planned
    /// device only counts as a match below it. The same value is also added as a penalty when the
    /// planned device's serial already belongs to another keyed detected device, which pushes that
    /// candidate out of range.
    /// </summary>
    private static double DistanceThreashold = 10000;
    /// <summary>
    /// Re-entrancy guard for checkDetectedDevices, which runs from Init and from every timer tick.
    /// </summary>
    private bool _checkDetectedDevices;
    /// <summary>
    /// Set while a TMIB's UseForPlanning flag is copied onto its sensors, so the changes this
    /// causes do not restart the propagation.
    /// </summary>
    private bool ignoreUseForPlanningChanges;
    /// <summary>
    /// Resolved through Master on every access, so it is null whenever the master or its settings
    /// are missing; the public entry points return early in that case.
    /// </summary>
    private TISFSettings tisf { get { return Master?.settings?.TISF; } }
    private View_TMEMConfigurator Master { set; get; }
    private CommunicationHelper ComHelper { get { return Master?.communicationHelper;} }

    public bool AutoCreateDevices { get; set; }
    public bool IsBusy { get; private set; }
    private SetupCommunicationDevicesWorker ComWorker { get; set; }
    private CheckDevicesWorker CheckWorker { get; set; }

    /// <summary>
    /// Exposes the inverse of the communication worker's idle flag: true lets that worker cycle,
    /// false parks it.
    /// </summary>
    public bool DoCycleComDevices
    {
      get { return !ComWorker.IsIdle; }
      set { ComWorker.IsIdle = !value; }
    }

    private AutoDetectValidator AutoDetectValidator { get; set; }
    private DispatcherTimer Timer { get; set; }


    /// <summary>
    /// Keyed by the serial or client ID under which the device was first reported; each value
    /// carries a GUID used for sensor-to-TMIB links.
    /// </summary>
    public ObservableDictionary<uint, DetectedSensor> DetectedSensors { get; set; }
    public ObservableDictionary<uint, DetectedTMIB> DetectedTMIBs { get; set; }
    public ObservableList<ServerEntry> Servers { get; set; }

    /// <summary>
    /// Serials of every TMIB seen, kept without duplicates; RemoveDeadDevices leaves this list
    /// untouched.
    /// </summary>
    public ObservableList<uint> DetectedTMIBSerials { get; set; }

    public AutoDetectValidatorResult LastValidationResult { get; private set; }

    /// <summary>
    /// While true, FindBestMatchingSensor, FindBestMatchingTMIB and the CheckForConnection methods
    /// return early, so a settings entry that is being added is not matched or re-linked
    /// mid-creation.
    /// </summary>
    private bool IsCreatingNewDevice { get; set; }

    /// <summary>
    /// These Progress instances are created together with the DeviceManager, so by standard
    /// Progress&lt;T&gt; behaviour their handlers run on the synchronization context that was
    /// current at construction.
    /// </summary>
    public Progress<AutoDetectValidatorResult> ValidationResult { get; private set; } =
      new Progress<AutoDetectValidatorResult>();

    /// <summary>
    /// Sensor serials are reported as (bus, serial) pairs.
    /// </summary>
    public Progress<Tuple<int, uint>> SensorSerialDetected { get; private set; } = new Progress<Tuple<int, uint>>();
    public Progress<Tuple<int, uint>> TMIBSerialDetected { get; private set; } = new Progress<Tuple<int, uint>> ();
    public Progress<Tuple<SensorSettings, DetectedSensor>> SensorCreated { get; private set; } = new Progress<Tuple<SensorSettings, DetectedSensor>>();
    public Progress<Tuple<TMIBSettings, DetectedTMIB>> TMIBCreated { get; private set; } = new Progress<Tuple<TMIBSettings, DetectedTMIB>>();
    public Progress<Tuple<DetectedSensor, DetectedTMIB, bool>> ConnectionChanged { get; private set; } = new Progress<Tuple<DetectedSensor, DetectedTMIB, bool>>();

    /// <summary>
    /// Handed to CheckWorker in Start, which fills it.
    /// </summary>
    public ObservableList<Tuple<int, int>> UnkownTMIBs { get; set; } = new ObservableList<Tuple<int, int>>();

    /// <summary>
    /// Guards the two sides of every sensor-TMIB link, DetectedSensor.AssignedTMIB and
    /// DetectedTMIB.AssignedSensors, so they are read and changed together.
    /// </summary>
    private object assignmentLock = new object();

    public DeviceManager(View_TMEMConfigurator master)
    {
      Master = master;
      // Both workers start idle; Start releases CheckWorker and DoCycleComDevices controls
      // ComWorker, so constructing a manager does not begin detection.
      ComWorker = new SetupCommunicationDevicesWorker(master) {IsIdle = true};
      CheckWorker = new CheckDevicesWorker(master) {IsIdle = true};
      CheckWorker.Progress.ProgressChanged += HandleCheckDevicesProgress;
      ComWorker.Start();
      CheckWorker.Start();
      AutoDetectValidator = new AutoDetectValidator(master);
      Timer = new DispatcherTimer();
      // Ticks at the test protocol's time step and calls checkDetectedDevices; it only runs
      // between Init and DeInit.
      Timer.Interval = TimeSpan.FromMilliseconds(IWCommunicationTestProtocol.TIMEDIFF);
      Timer.Tick += Timer_Tick;
      DetectedSensors = new ObservableDictionary<uint, DetectedSensor>();
      DetectedTMIBs = new ObservableDictionary<uint, DetectedTMIB>();
      DetectedTMIBSerials = new ObservableList<uint>();
      Servers = new ObservableList<ServerEntry>();
    }

    /// <summary>
    /// Environment.TickCount value of the last TMIB alive check; long.MinValue makes the next check
    /// due at once.
    /// </summary>
    private long lastTestForType = long.MinValue;
    /// <summary>
    /// Forces an alive check on every detected sensor and, at most once every 10000 ms, on every
    /// detected TMIB. A sensor's planned key comes from AssignedSensorKey, falling back to its own
    /// Key; sensors with neither valid key are skipped.
    /// </summary>
    private void checkDetectedDevices()
    {
      // Returns at once if a previous call is still running; the finally block clears the flag
      // even when a check throws.
      if (_checkDetectedDevices) return;
      try
      {
        _checkDetectedDevices = true;

        string notSupportedText = string.Empty;
        var toBeReplaced = new List<SensorSettings>();
        // Iterates a snapshot because dispatcher callbacks and workers can change the dictionary
        // while the loop runs.
        foreach (var target in DetectedSensors.Values.ToList())
        {
          target.ForceAliveCheck();

          int key = target.AssignedSensorKey;
          if (!tisf.validSensorKey(key))
          {
            key = target.Key;
            if (!tisf.validSensorKey(key)) continue;
          }

          if (target.DetectedUnitType == UnitType.U_NOT_INITIALIZED)
            toBeReplaced.Add(tisf.Sensors[key]);
        }


        // Example: after Init resets lastTestForType to long.MinValue the first tick always
        // passes; if the last check ran at tick 50000, the next one waits until TickCount exceeds
        // 60000.
        if (Environment.TickCount > lastTestForType + 10000)
        {
          lastTestForType = Environment.TickCount;
          foreach (var target in DetectedTMIBs.Values.ToList())
          {
            target.ForceAliveCheck();
          }
        }

        if (!string.IsNullOrWhiteSpace(notSupportedText))
          App.Manager.ErrorManager.Error(string.Format(Resources.err_NotSupported_0C_Detected, notSupportedText, 2.4.ToString("F1", System.Globalization.CultureInfo.InvariantCulture), 3.15.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));

      }
      finally
      {
        _checkDetectedDevices = false;
      }
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
      checkDetectedDevices();
    }

    /// <summary>
    /// Starts a detection session: clears all detected state, optionally seeds it from the planned
    /// devices, starts the timer and subscribes to channel and alive events. Every subscription
    /// added here is removed in DeInit, so the two calls should alternate to avoid duplicate
    /// handlers.
    /// </summary>
    public void Init(bool usePlannedDevices)
    {
      if (tisf == null) return;
      DetectedSensors.Clear();
      DetectedTMIBs.Clear();
      DetectedTMIBSerials.Clear();
      UnkownTMIBs.Clear();

      // Seeds detected entries from the plan, keyed by stored serial. Sensors with serial 0 are
      // skipped; TMIBs with serial 0 are only kept when they are Moxa devices, so several such
      // TMIBs share key 0 and the last one wins.
      if (usePlannedDevices)
      {
        foreach (var sensor in tisf.Sensors.Values.ToList())
        {
          if (sensor.SerialNumberAsUInt32 == 0) continue;
          DetectedSensors[sensor.SerialNumberAsUInt32] = new DetectedSensor(sensor, tisf.Bus(sensor), Master);
        }

        foreach (var tmib in tisf.TMIBs.Values.ToList())
        {
          if (tmib.SerialNumberAsUint == 0 && !tmib.IsMoxa) continue;
          DetectedTMIBs[tmib.SerialNumberAsUint] = new DetectedTMIB(tmib, tisf.Bus(tmib));
          if (!DetectedTMIBSerials.Contains(tmib.SerialNumberAsUint)) DetectedTMIBSerials.Add(tmib.SerialNumberAsUint);
        }

        // Rebuilds the GUID links for each planned sensor whose TMIB key and both serials resolve
        // to seeded entries; any missing piece leaves that sensor unlinked.
        lock (assignmentLock)
        {
          foreach (var sensor in tisf.Sensors.Values.ToList())
          {
            if (sensor.TMIB == -1 || !DetectedSensors.ContainsKey(sensor.SerialNumberAsUInt32)) continue;
            var detectedSensor = DetectedSensors[sensor.SerialNumberAsUInt32];
            if (!tisf.TMIBs.ContainsKey(sensor.TMIB)) continue;
            var tmibSettings = tisf.TMIBs[sensor.TMIB];
            if (!DetectedTMIBs.ContainsKey(tmibSettings.SerialNumberAsUint)) continue;
            var detectedTMIB = DetectedTMIBs[tmibSettings.SerialNumberAsUint];
            detectedSensor.AssignedTMIB = detectedTMIB.GUID;
            if (!detectedTMIB.AssignedSensors.Contains(detectedSensor.GUID)) detectedTMIB.AssignedSensors.Add(detectedSensor.GUID);
          }

        }
      }
      else
      {
        // Without planned devices, SuperEasyMode switches the communication helper to SMS
        // Ethernet, and the connection blacklist is cleared in either mode.
        if (Master?.communicationHelper != null && Master.settings.TISF.Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
          Master.communicationHelper.UseSMSEthernet = true;
        ConnectionManager.ResetBlackList();
      }

      // Makes the next checkDetectedDevices include the TMIB alive check.
      lastTestForType = long.MinValue;
      Timer.Start();

      DetectedSensors.PropertyChanged += DetectedDevice_PropertyChanged;
      DetectedTMIBs.PropertyChanged += DetectedDevice_PropertyChanged;

      Master.NewInterpretedChannel += Master_NewInterpretedChannel;
      ConnectionManager.Instance.AliveConnectionStatus += OnAliveConnectionStatus;

      // Runs one check right away instead of waiting for the first tick.
      checkDetectedDevices();
    }

    /// <summary>
    /// Undoes Init. When server entries existed, the Ethernet and REST devices are reinitialised
    /// after the list is cleared.
    /// </summary>
    public void DeInit()
    {
      if (Master != null) Master.NewInterpretedChannel -= Master_NewInterpretedChannel;
      ConnectionManager.Instance.AliveConnectionStatus -= OnAliveConnectionStatus;

      DetectedSensors.PropertyChanged -= DetectedDevice_PropertyChanged;
      DetectedTMIBs.PropertyChanged -= DetectedDevice_PropertyChanged;
      Timer.Stop();
      var serverBlockDeletion = Servers.Count > 0;
      Servers.Clear();
      if (serverBlockDeletion)
      {
        Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
        Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.REST);
      }
    }

    /// <summary>
    /// Clears detected state and the last validation result but, unlike Init, touches neither the
    /// timer nor the event subscriptions.
    /// </summary>
    public void ResetAtWizardStart()
    {
      DetectedSensors.Clear();
      DetectedTMIBs.Clear();
      DetectedTMIBSerials.Clear();
      UnkownTMIBs.Clear();
      LastValidationResult = null;
    }

    private void HandleCheckDevicesProgress(object sender, CheckDevicesProgress progress)
    {
      progress.DetectedDevice.SetErrorState(progress.SetState, progress.ErrorState);
    }

    /// <summary>
    /// Re-validates all detected devices when an error state, detection completion or
    /// UseForPlanning changes. A TMIB's UseForPlanning value is first copied onto each sensor
    /// linked to it; the guard flag makes any UseForPlanning event raised by those copies return
    /// early, so validation runs once for the outer change.
    /// </summary>
    private void DetectedDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (EventHelper.IsProperty(e, "ErrorStates", "IsDetectionComplete", "UseForPlanning"))
      {
        if (EventHelper.IsProperty(e, "UseForPlanning"))
        {
          if (ignoreUseForPlanningChanges) return;
          if (sender is DetectedTMIB)
          {
            var dTMIB = sender as DetectedTMIB;
            ignoreUseForPlanningChanges = true;
            foreach (var sensorGuid in dTMIB.AssignedSensors)
            {
              var dSensor = DetectedSensors.Values.FirstOrDefault(a => a.GUID.Equals(sensorGuid));
              if (dSensor != null) dSensor.UseForPlanning = dTMIB.UseForPlanning;
            }

            ignoreUseForPlanningChanges = false;
          }
        }
        
        // The result is kept for later reads and also reported through ValidationResult.
        LastValidationResult = AutoDetectValidator.CheckForErrors(DetectedSensors, DetectedTMIBs);
        ValidationResult?.Report(LastValidationResult);
      }
    }

    /// <summary>
    /// Routes alive events by the client type encoded in the client ID; types other than UMRR
    /// sensors and serial ComHUBs are ignored.
    /// </summary>
    private void OnAliveConnectionStatus(object sender, ConnectionManager.AliveConnectionStatusEventArgs e)
    {
      switch (Unit.ID2ClientType(e.ClientID))
      {
        case Unit.ClientIDTypes.UMRR:
          OnSensorAliveEvent(e.Status, e.ClientID, e.Bus);
          break;
        case Unit.ClientIDTypes.ComHUB_Serial:
          OnComHubAliveEvent(e.Status, e.SerialNumber, e.Bus);
          break;
      }
    }

    /// <summary>
    /// Handles an initialised sensor connection. Lookup, creation and matching run on the
    /// dispatcher; with AutoCreateDevices the calling thread waits for that work and then performs
    /// the reinitialisations it requested, outside the dispatcher callback.
    /// </summary>
    private void OnSensorAliveEvent(ConnectionState status, uint ClientID, int Bus)
    {
      // Client ID 0 carries no identity, and only states with the INITIALIZED flag are processed.
      if (ClientID == 0) return;
      if (!status.HasFlag(ConnectionState.INITIALIZED)) return;
      // Set inside the dispatcher lambda through the CreateDetectedSensor out parameters and read
      // only after updateTask.Wait; without AutoCreateDevices they stay false and nothing is
      // reinitialised.
      var needsCANSpecReinit = false;
      var needsEthernetReinit = false;
      var needsRS485Reinit = false;

      var updateTask = Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        var detectedSensor = findDetectedSensor(ClientID, Bus);

        // An unknown sensor is registered under its client ID; if a planned sensor has the same
        // client ID, its HMI name and key are pre-assigned so later matching finds it.
        if (detectedSensor == null)
        {
          detectedSensor = new DetectedSensor(Master) {DeviceID = 0};
          var tisfSensor = tisf?.Sensors?.Values.ToList().FirstOrDefault(a => a.ClientID == ClientID);
          if (tisfSensor != null)
          {
            detectedSensor.Name = tisfSensor.HMIName;
            detectedSensor.AssignedSensorKey = tisfSensor.Key;
          }
          DetectedSensors[ClientID] = detectedSensor;
        }

        detectedSensor.Update(ClientID, Bus);

        // With AutoCreateDevices the detection is written into the settings; otherwise the device
        // is only matched to a planned sensor.
        if (AutoCreateDevices)
          CreateDetectedSensor(detectedSensor, out needsCANSpecReinit, out needsEthernetReinit, out needsRS485Reinit);
        else
          AssignDetectedSensor(detectedSensor, true);

        CheckForConnectionToTMIB(detectedSensor);
        // Listeners get the bus and the serial derived from the client ID, and only for IDs that
        // are valid serials.
        if (SensorSettings.IsValidSN(ClientID))
          SensorSerialDetected?.Report(new Tuple<int, uint>(Bus, Unit.ID2SN(ClientID)));
      }));

      if (AutoCreateDevices)
      {
        updateTask.Wait();
        if (needsCANSpecReinit) Master.form.ForceInterpreterToReloadCANSpec();
        if (needsEthernetReinit) ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
        if (needsRS485Reinit) ComHelper.reinitDevice(CommunicationHelper.DeviceType.RS485);
      }
    }

    /// <summary>
    /// Lookup order: exact key, then a planned sensor with the same client ID, then any device on
    /// the same bus whose serial matches the reported one.
    /// </summary>
    private DetectedSensor findDetectedSensor(uint ClientID, int Bus)
    {
      if (DetectedSensors.ContainsKey(ClientID)) return DetectedSensors[ClientID];
      // The first entry that passes either test wins, in dictionary order.
      foreach (var dSensor in DetectedSensors.Values)
      {
        if (tisf.validSensorKey(dSensor.Key) && ClientID == tisf.Sensors[dSensor.Key].ClientID)
          return dSensor;
        // Accepts a stored serial equal either to the raw reported ID or to its ID2SN conversion.
        if (dSensor.DetectedBus == Bus &&
            (dSensor.DeviceSerial == ClientID || dSensor.DeviceSerial == Unit.ID2SN(ClientID)))
          return dSensor;
      }
      return null;
    }

    /// <summary>
    /// Registers a serial ComHUB on the dispatcher: remembers its serial, creates a detected TMIB
    /// if none exists under it, refreshes it and matches it to a planned TMIB. Unlike the sensor
    /// path, the connection state is not checked and the caller does not wait for the dispatcher.
    /// </summary>
    private void OnComHubAliveEvent(ConnectionState status, uint serial, int Bus)
    {
      
      Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        if (!DetectedTMIBSerials.Contains(serial)) DetectedTMIBSerials.Add(serial);
        if (!DetectedTMIBs.ContainsKey(serial))
        {
          DetectedTMIB detectedTmib = null;
          var tmibSettings = tisf?.TMIBs?.Values.ToList().FirstOrDefault(a => a.SerialNumberAsUint == serial);
          // An unplanned ComHUB gets the next free TMIB key, and its device ID is derived from
          // that key by a fixed offset, so consecutive keys give consecutive IDs; a planned one
          // takes its values from the matching settings.
          if (tmibSettings == null)
          {
            detectedTmib = new DetectedTMIB();
            detectedTmib.Key = TISFSettings.findNextKey(tisf?.TMIBs.Keys ?? new int[0]);
            detectedTmib.Bus = Bus;
            detectedTmib.DeviceSerial = serial;
            detectedTmib.DeviceID = detectedTmib.Key + 48 -1;
            detectedTmib.IsActive = true;
          }
          else
          {
            detectedTmib = new DetectedTMIB(tmibSettings, Bus);
          }

          // Set after either branch, so a planned entry with another stored unit type is still
          // treated as a serial ComHUB.
          detectedTmib.DetectedUnitType = UnitType.U_SERIALCOMHUB;

          DetectedTMIBs[serial] = detectedTmib;
        }
        var detectedTMIB = DetectedTMIBs[serial];
        detectedTMIB.Update(Bus, detectedTMIB.DeviceID);

        AssignDetectedTMIB(detectedTMIB);
        // Any detected TMIB means Moxa Slave mode; the Ethernet, UDP and REST devices are
        // reinitialised only if the mode actually changes.
        UpdateMoxaMode(false);
      }));
    }

    /// <summary>
    /// Hardware tags update a sensor found by serial, software tags one found by bus and source ID,
    /// and both statistics types may create new sensors.
    /// </summary>
    void Master_NewInterpretedChannel(object sender, IInterpretedChannel e)
    {
      switch (e.InterpretationType)
      {
        case InterpretationTypes.SpecialTag_Type_400:
          HandleHWTag(e);
          break;
        case InterpretationTypes.SpecialTag_Type_399:
          HandleSWTag(e);
          break;
        case InterpretationTypes.Val_Type_612:
        case InterpretationTypes.Instant_Type_616:
          HandleInstantStatistics(e);
          break;
      }
    }

    /// <summary>
    /// Same flow as OnSensorAliveEvent, but keyed by the serial read from the channel; a null
    /// channel or a zero serial is ignored.
    /// </summary>
    private void HandleInstantStatistics(IInterpretedChannel channel)
    {
      if (channel == null) return;
      var serial = InterpretedDataHelper.GetSerial(channel, channel.ClientId);
      if (serial.Value == 0) return;
      var needsCANSpecReinit = false;
      var needsEthernetReinit = false;
      var needsRS485Reinit = false;

      var createTask = Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        var detectedSensor = findDetectedSensor(serial.Value, channel.Bus);
        if (detectedSensor == null)
        {
          detectedSensor = new DetectedSensor(channel, Master);
          var tisfSensor = tisf?.Sensors?.Values.ToList().FirstOrDefault(a => a.SerialNumberAsUInt32 == serial.Value);
          if (tisfSensor != null)
          {
            detectedSensor.Name = tisfSensor.HMIName;
            detectedSensor.AssignedSensorKey = tisfSensor.Key;
          }

          // Add cannot collide here: findDetectedSensor returned null, so no entry uses this
          // serial as its key.
          DetectedSensors.Add(serial.Value, detectedSensor);
        }

        detectedSensor.Update(channel);

        if (AutoCreateDevices)
          this.CreateDetectedSensor(detectedSensor, out needsCANSpecReinit, out needsEthernetReinit, out needsRS485Reinit);
        else
          AssignDetectedSensor(detectedSensor, true);

        CheckForConnectionToTMIB(detectedSensor);
        SensorSerialDetected?.Report(new Tuple<int, uint>(channel.Bus, serial.Value));
      }));

      if (AutoCreateDevices)
      {
        createTask.Wait();
        if (needsCANSpecReinit) Master.form.ForceInterpreterToReloadCANSpec();
        if (needsEthernetReinit) ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
        if (needsRS485Reinit) ComHelper.reinitDevice(CommunicationHelper.DeviceType.RS485);
      }
    }

    /// <summary>
    /// The sensor is found by bus and source device ID rather than serial; unknown senders are
    /// ignored.
    /// </summary>
    private void HandleSWTag(IInterpretedChannel channel)
    {
      var dSensor = GetDetectedSensorByBusID(channel);
      dSensor?.Update(channel);
    }

    private void HandleHWTag(IInterpretedChannel channel)
    {
      var dSensor = GetDetectedSensorBySerial(channel);
      dSensor?.Update(channel);
    }

    /// <summary>
    /// Returns null when the channel is null or its serial has no entry; no sensor is created here.
    /// </summary>
    private DetectedSensor GetDetectedSensorBySerial(IInterpretedChannel channel)
    {
      if (channel == null) return null;
      uint serial = InterpretedDataHelper.GetSerial(channel, channel.ClientId).Value;
      if (!DetectedSensors.ContainsKey(serial)) return null;
      return DetectedSensors[serial];
    }

    private DetectedSensor GetDetectedSensorByBusID(IInterpretedChannel channel)
    {
      if (channel == null) return null;
      return DetectedSensors.Values.FirstOrDefault(a =>
        a.DetectedBus == channel.Bus && a.DetectedDeviceID == channel.Source
        );
    }


    /// <summary>
    /// Begins detection: resets hardware device data on a separate thread, switches to Moxa Slave
    /// mode, reinitialises the Ethernet, UDP and REST devices, and hands the shared collections to
    /// both workers. CheckWorker leaves idle after delay milliseconds unless Cancel runs first.
    /// Nothing happens when there is no TISF.
    /// </summary>
    public void Start(int delay = 0)
    {
      if (tisf == null) return;
      IsBusy = true;

      new System.Threading.Thread(()=>
        {
          Master.HWManager?.ResetDeviceData();
      }).Start();

      ComHelper.MoxaMode = MoxaOnCellConnectionSettings.Modes.Slave;
      ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
      ComHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
      ComHelper.reinitDevice(CommunicationHelper.DeviceType.REST);
      // The workers receive these same collection instances, so their changes and this class's
      // changes are seen by both sides.
      ComWorker.DetectedSensors = DetectedSensors;
      ComWorker.DetectedTMIBs = DetectedTMIBs;
      CheckWorker.DetectedSensors = DetectedSensors;
      CheckWorker.DetectedTMIBs = DetectedTMIBs;
      CheckWorker.UnknownTMIBs = UnkownTMIBs;
      try
      {
        // The previous token is disposed before it is replaced. A Cancel between the delay and the
        // continuation cancels the continuation through the token, and IsCancellationRequested is
        // checked again inside it.
        abortStartToken?.Dispose();
        abortStartToken = new System.Threading.CancellationTokenSource();
        System.Threading.Tasks.Task.Delay(delay, abortStartToken.Token).ContinueWith((a) =>
        {
          if (!abortStartToken.IsCancellationRequested) CheckWorker.IsIdle = false;
         }, abortStartToken.Token);
      }
      catch { CheckWorker.IsIdle = true; }
    }

    private System.Threading.CancellationTokenSource abortStartToken = null;
    /// <summary>
    /// Parks both workers and cancels a pending delayed start; exceptions from the token are
    /// ignored.
    /// </summary>
    public void Cancel()
    {
      ComWorker.IsIdle = true;
      CheckWorker.IsIdle = true;
      try { abortStartToken?.Cancel(); } catch { }
      IsBusy = false;
    }

    /// <summary>
    /// Returns the Moxa connection registered for the device's detected bus, whatever its state.
    /// </summary>
    private IMoxaClientConnection FindConnection(DetectedDevice detectedDevice)
    {
      return ConnectionManager.GetConnection<IMoxaClientConnection>(detectedDevice.DetectedBus);
    }

    /// <summary>
    /// Among the Moxa connections on the device's bus, returns the first whose first connection
    /// state has INITIALIZED, or null; a matching connection that is not a MoxaClient also yields
    /// null.
    /// </summary>
    private MoxaClient FindActiveMoxaClient(DetectedDevice detectedDevice)
    {
      var allConnections = ConnectionManager.GetAllConnections<IMoxaClientConnection>(detectedDevice.DetectedBus);

      // return the first client that is alive
      foreach (var connection in allConnections)
        if (connection.ConnectionStates[0].HasFlag(ConnectionState.INITIALIZED))
          return connection as MoxaClient;
      return null;
    }

    /// <summary>
    /// REST counterpart of FindActiveMoxaClient, with the same first-alive rule.
    /// </summary>
    private RESTClient FindActiveRESTClient(DetectedDevice detectedDevice)
    {
      var allConnections =
        ConnectionManager.GetAllConnections<IRESTClientConnection>(detectedDevice.DetectedBus);

      // return the first client that is alive
      foreach (var connection in allConnections)
        if (connection.ConnectionStates[0].HasFlag(ConnectionState.INITIALIZED))
          return connection as RESTClient;
      return null;
    }

    /// <summary>
    /// Places a new sensor 100 units below the lowest planned one. Example: planned Y values 0 and
    /// -200 give (0, -300, 6) with angle 0; with no sensors the result is (0, 0, 6).
    /// CreateDetectedSensor later replaces the height.
    /// </summary>
    private Tuple<Point3D, float> GetNextSensorPosition()
    {
      var y = 0.0;
      if (tisf.Sensors.Count > 0) y = tisf.Sensors.Values.Min(a => a.Position2D.Y) - 100;
      return new Tuple<Point3D, float>(new Point3D(0, y, 6), 0);
    }

    /// <summary>
    /// Same rule for TMIBs at X -50: a lowest Y of 40 gives (-50, -60).
    /// </summary>
    private Point GetNextTMIBPosition()
    {
      var y = 0.0;
      if (tisf.TMIBs.Count > 0) y = tisf.TMIBs.Values.Min(a => a.Position.Y) - 100;
      return new Point(-50, y);
    }

    /// <summary>
    /// For each planned sensor whose serial has a detected entry, the detected power becomes both
    /// the planned and the accepted value; the detected frequency band becomes the accepted one on
    /// the detected entry only.
    /// </summary>
    public void ApplyDetectedValues()
    {
      if (Master?.settings?.TISF == null) return;
      foreach (var sensor in tisf.Sensors.Values.ToList())
      {
        if (DetectedSensors.ContainsKey(sensor.SerialNumberAsUInt32))
        {
          var dsensor = DetectedSensors[sensor.SerialNumberAsUInt32];
          sensor.DBM = dsensor.DetectedDBM;
          dsensor.DBM = dsensor.DetectedDBM;
          dsensor.FreqBand = dsensor.DetectedFreqBand;
        }
      }
    }

    /// <summary>
    /// Reverts the detected values to the accepted ones, so a following ApplyDetectedValues changes
    /// nothing until new values arrive.
    /// </summary>
    public void DiscardDetectedValues()
    {
      foreach (var dsensor in DetectedSensors.Values.ToList())
      {
        dsensor.DetectedDBM = dsensor.DBM;
        dsensor.DetectedFreqBand = dsensor.FreqBand;
      }
    }

    /// <summary>
    /// Commits the detection: creates or updates settings for every sensor and TMIB marked
    /// UseForPlanning, writes the links into the TMIB settings, fixes the device-type mapping per
    /// sensor, synchronizes with the view, performs the collected reinitialisations and rebuilds
    /// device proxies on a background thread.
    /// </summary>
    public void ApplyDetectedDevices()
    {
      var addedSensors = true;
      // Proxies are reset before the settings change; the background thread at the end resets them
      // again and recreates them for the final sensor keys.
      Master.ResetDeviceProxies();

      var needsCANSpecReinit = false;
      var needsEthernetReinit = false;
      var needsRS485Reinit = false;
      foreach (var dSensor in DetectedSensors.Values.ToList())
      {
        if (!dSensor.UseForPlanning) continue;
        var sensorCreated = false;
        var addedSensor = false;
        var resetRS485 = false;

        CreateDetectedSensor(dSensor, out sensorCreated, out addedSensor, out resetRS485);
        needsCANSpecReinit |= sensorCreated;
        needsEthernetReinit |= addedSensors;
        needsRS485Reinit |= resetRS485;
      }

      // TMIBs are processed after sensors; a TMIB that CreateDetectedSensor already created is
      // found again by FindBestMatchingTMIB through its equal serial or key.
      var needsHMIReload = false;
      foreach (var dTMIB in DetectedTMIBs.Values.ToList())
      {
        if (!dTMIB.UseForPlanning) continue;
        var hmiReload = false;
        CreateDetectedTMIB(dTMIB, out hmiReload);
        needsHMIReload |= hmiReload;
      }


      // Sensor settings get their TMIB key here, which the mapping loop below reads.
      ApplySensorToTMIBConnections();

      //check multi device usage
      for (int i = 1; i < tisf.Configuration.MaxSensorNumber; i++)
        if (tisf.validSensorKey(i))
        {
          // Keys run from 1 up to, but not including, MaxSensorNumber; invalid keys are skipped.
          // An active sensor first takes IsAliveDevice from whether it is mapped to UDP. One wired
          // to a valid TMIB is then forced to Ethernet, inherits the TMIB's server role and gets a
          // free port; a UMRR_RR-family sensor mapped to Ethernet or UDP moves to UDP as an alive
          // device.
          var sensor = tisf.Sensors[i];
          if (sensor.IsActive)
          {
            if(tisf.Topology.SensorToDeviceMapping.ContainsKey(sensor.Key))
              sensor.IsAliveDevice = tisf.Topology.getSensorDevType(sensor.Key) == CommunicationHelper.DeviceType.UDP_ETHERNET;
            if (tisf.validTMIBKey(sensor.TMIB))
            {
              tisf.Topology.SensorToDeviceMapping[sensor.Key] =
                CommunicationHelper.DeviceType.ETHERNET;
              sensor.IsAliveDevice = false;
              sensor.IsServer = tisf.TMIBs[sensor.TMIB].IsServer;
              checkAdjustPort(sensor, tisf.TMIBs[sensor.TMIB]);
            }
            else if (!sensor.IsActive)
            {
              tisf.Topology.SensorToDeviceMapping[sensor.Key] =
                CommunicationHelper.DeviceType.RS485;
              sensor.IsServer = sensor.IsAliveDevice = false;
            }
            else if (tisf.Topology.SensorToDeviceMapping.ContainsKey(sensor.Key) &&
                     Unit.IsFamilyUMRR_RR(sensor.UnitType))
            {
              if (tisf.Topology.getSensorDevType(sensor.Key) ==
                     CommunicationHelper.DeviceType.ETHERNET
                  || tisf.Topology.getSensorDevType(sensor.Key) ==
                  CommunicationHelper.DeviceType.UDP_ETHERNET)
              {
                tisf.Topology.SensorToDeviceMapping[sensor.Key] =
                  CommunicationHelper.DeviceType.UDP_ETHERNET;
                // The server role is only kept for unit types that support a UDP server.
                if (!UnitConnections.SupportsUDPServer(sensor.UnitType))
                  sensor.IsServer = false;
                sensor.IsAliveDevice = true;
              }
            }
          }
        }

      // Sensors, TMIBs and bus settings are synchronized before the reloads and reinitialisations
      // that follow.
      TISFSettings.SynchronizeSensors(Master.form.MDXControl, Master.settings.TISF, true);
      TISFSettings.SynchronizeTMIBs(Master.settings,Master.settings.TISF);
      TISFSettings.SynchronizeBus(Master.settings, Master.settings.TISF);

      if (needsCANSpecReinit || needsHMIReload)
        Master.form.ForceInterpreterToReloadCANSpec();



      // forceReinit rebuilds the Ethernet, UDP and REST devices even when the Moxa mode is
      // unchanged.
      UpdateMoxaMode(true);

      if (needsRS485Reinit)
        ComHelper.reinitDevice(CommunicationHelper.DeviceType.RS485);

      // Marks the sensor IDs in the settings as fixed once the detected values are applied.
      tisf.fixedSensorIDs = true;

      new System.Threading.Thread(() => {

        Master.ResetDeviceProxies();
        //create proxies
        if (Master.settings.TISF.Sensors.Any())
          Master.EnsureHWProxies(Master.settings.TISF.Sensors.Keys.ToArray());

      }).Start();

    }

    /// <summary>
    /// Picks the first of the four ports after the TMIB's own port that no wired sensor uses.
    /// Example: TMIB port 4000 with sensors on 4001 and 4003 gives 4002; if all four are taken the
    /// result is 0, which callers treat as none free.
    /// </summary>
    private ushort getFreePort(TMIBSettings tmib)
    {
      var ports = new List<ushort> {(ushort) (tmib.Port + 1), (ushort) (tmib.Port + 2), (ushort) (tmib.Port + 3), (ushort) (tmib.Port + 4)};
      foreach (var sensorKey in tmib.Sensors)
      {
        if(tisf.validSensorKey(sensorKey))ports.Remove(tisf.Sensors[sensorKey].Port);
      }

      if (!ports.Any()) return 0;

      return ports[0];
    }

    /// <summary>
    /// Moves a sensor off a port that clashes with its TMIB's port or with a lower-keyed sensor.
    /// Example: TMIB on 4000, sensor on 4000, 4001 free: the sensor gets 4001. Otherwise every
    /// lower-keyed sensor on the same port triggers a move, and the next free port is fetched for a
    /// further clash.
    /// </summary>
    private void checkAdjustPort(SensorSettings sensor, TMIBSettings tmib)
    {
      
      var newPort = getFreePort(tmib);
      if (newPort == 0) return;
      if (sensor.Port == tmib.Port)
      {
        sensor.Port = newPort;
        return;
      }

      for (int i = 1; i < sensor.Key; i++)
      {
        if (tisf.validSensorKey(i) && tisf.Sensors[i].Port == sensor.Port)
        {
          sensor.Port = newPort;
          newPort = getFreePort(tmib);
        }
      }
    }

    /// <summary>
    /// True if two devices with different serials, both marked UseForPlanning, are assigned the
    /// same key other than -1; the serial test keeps a device from clashing with itself. The
    /// pairwise scan grows with the square of the detected count.
    /// </summary>
    public bool CheckAssignedSensorKeysForConflicts()
    {
      foreach (var d1 in DetectedSensors.Values.ToList())
        foreach (var d2 in DetectedSensors.Values.ToList())
        {
          if (d1.AssignedSensorKey == d2.AssignedSensorKey
              && d1.DeviceSerial != d2.DeviceSerial
              && d1.AssignedSensorKey != -1
              && d1.UseForPlanning
              && d2.UseForPlanning) return true;
        }

      return false;
    }

    /// <summary>
    /// Rebuilds the TMIB side of the settings from the detected links under the lock. Each planned
    /// TMIB found by a detected key gets exactly its linked sensors, whose TMIB field is set to it.
    /// Planned sensors reached by no link get TMIB -1, and planned TMIBs reached by no detected
    /// TMIB get an empty list.
    /// </summary>
    private void ApplySensorToTMIBConnections()
    {
      if (Master?.settings?.TISF == null) return;
      var unassignedSensors = tisf.Sensors.Values.ToList();
      var unassignedTMIBs = tisf.TMIBs.Values.ToList();

      lock (assignmentLock)
      {
        foreach (var dTMIB in DetectedTMIBs.Values.ToList())
        {
          if (!tisf.TMIBs.ContainsKey(dTMIB.Key)) continue;
          var tmib = tisf.TMIBs[dTMIB.Key];
          tmib.Sensors.Clear();
          foreach (var assignedSensorGuid in dTMIB.AssignedSensors)
          {
            var assignedSensor = DetectedSensors.Values.FirstOrDefault(a => a.GUID == assignedSensorGuid);
            if (assignedSensor == null) continue;
            // The planned sensor is resolved from AssignedSensorKey first and the device's own Key
            // second; links to sensors with neither key are dropped.
            var assignedSensorKey = assignedSensor.AssignedSensorKey;
            if (!tisf.Sensors.ContainsKey(assignedSensorKey))
            {
              assignedSensorKey = assignedSensor.Key;
              if (!tisf.Sensors.ContainsKey(assignedSensorKey)) continue;
            }


            var sensorSettings = tisf.Sensors[assignedSensorKey];
            if (!tmib.Sensors.Contains(sensorSettings.Key)) tmib.Sensors.Add(sensorSettings.Key);
            sensorSettings.TMIB = tmib.Key;

            unassignedSensors.Remove(sensorSettings);
          }

          unassignedTMIBs.Remove(tmib);
        }


        foreach (var sensorSettings in unassignedSensors)
        {
          sensorSettings.TMIB = -1;
        }

        foreach (var tmibSettings in unassignedTMIBs) tmibSettings.Sensors.Clear();

        Master?.UpdateFlagsAndInfoBox();
      }
    }

    /// <summary>
    /// Slave mode when any TMIB is detected, NoProxy otherwise. Example: with forceReinit false and
    /// the mode already Slave nothing happens; a switch to NoProxy reinitialises the Ethernet, UDP
    /// and REST devices.
    /// </summary>
    private void UpdateMoxaMode(bool forceReinit)
    {
      var targetMode =
        DetectedTMIBs.Values.Count > 0 
          ? MoxaOnCellConnectionSettings.Modes.Slave
          : MoxaOnCellConnectionSettings.Modes.NoProxy;
      if (ComHelper != null && (ComHelper.MoxaMode != targetMode || forceReinit))
      {
        ComHelper.MoxaMode = targetMode;
        ComHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
        ComHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
        ComHelper.reinitDevice(CommunicationHelper.DeviceType.REST);
      }
    }

    /// <summary>
    /// Rebuilds the server list from Ethernet TMIBs that act as servers and are not alive devices.
    /// When none qualifies and the master uses a ComHUB, a single ComHUB entry is added.
    /// </summary>
    public void InitServerEntries()
    {
      Servers.Clear();
      foreach (var tmib in tisf.TMIBs.Values.ToList())
      {
        if (tisf.Topology.getTMIBDevType(tmib) != CommunicationHelper.DeviceType.ETHERNET) continue;
        if (tmib.IsAliveDevice) continue;
        if (!tmib.IsServer) continue;
        Servers.Add(new ServerEntry(tmib, Master.settings));
      }

      if (Servers.Count == 0 && Master.useComHUB)
        Servers.Add(new ServerEntry(UnitType.U_SERIALCOMHUB, Master.settings));
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Cancels and disposes both workers and the start token, then clears the detected collections;
    /// because the workers are nulled, a second call skips them.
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

      if (abortStartToken != null)
      {
        abortStartToken.Dispose();
        abortStartToken = null;
      }

      ComWorker = null;
      CheckWorker = null;
      DetectedSensors.Clear();
      DetectedTMIBs.Clear();
      UnkownTMIBs.Clear();
    }

    /// <summary>
    /// Creates or updates the planned sensor for a detection and wires it to a TMIB. Steps: drop
    /// dead devices, apply limits and filters, resolve the TMIB sharing the sensor's Moxa address,
    /// find or add the planned sensor, copy detected values, then link or unlink and report. The
    /// out flags tell the caller which devices to reinitialise afterwards.
    /// </summary>
    public void CreateDetectedSensor(DetectedSensor detectedSensor, out bool needsCANSpecReinit,
      out bool needsEthernetReinit, out bool needRS485Reinit)
    {
      try
      {
        // The out flags are set before any early return, so callers always read defined values;
        // the finally block clears IsCreatingNewDevice on every exit.
        needsCANSpecReinit = false;
        needsEthernetReinit = false;
        needRS485Reinit = false;
        var needsHMIReset = false;
        if (Master?.settings?.TISF == null) return;
        RemoveDeadDevices();
        // Nothing is created once the planned sensor count exceeds the configured maximum.
        if (tisf.Sensors.Count > Master.settings.TISFConfiguration.MaxSensorNumber) return;
        // An uninitialised unit type is only accepted in single-sensor mode, and unsupported
        // antenna types are ignored entirely.
        if (detectedSensor == null ||
            (detectedSensor.DetectedUnitType == UnitType.U_NOT_INITIALIZED && !tisf.IsAnySingleSensorMode))
          return;
        if (!TMEMConfiguratorSettings.IsSupportedBeamType(detectedSensor.DetectedAntenna)) return;

        HandleMoxaServer(detectedSensor);

        var detectedTMIB = FindMatchingDetectedTMIB(detectedSensor);
        TMIBSettings tisfTMIB = null;

        if (detectedTMIB != null)
          tisfTMIB =
            tisf.TMIBs.Values.ToList().FirstOrDefault(a => a.SerialNumberAsUint == detectedTMIB.DeviceSerial);

        var needsCANSpecReinitTMIB = false;
        // A detected TMIB without settings gets them first, so the sensor can be wired to a
        // planned TMIB below.
        if (detectedTMIB != null && tisfTMIB == null)
        {
          tisfTMIB = CreateDetectedTMIB(detectedTMIB, out needsCANSpecReinitTMIB);
        }

        needsCANSpecReinit |= needsCANSpecReinitTMIB;
        var tisfSensor = FindBestMatchingSensor(detectedSensor);
        Tuple<Point3D, float> nextPosition;

        // No planned sensor matched, so a new one is built with the next free key, a position
        // below the others, and elevation and mounting height defaulted for the detected antenna.
        // The flag blocks matching and link checks while addSensor runs; if the key is missing
        // afterwards the addition did not take place and the method stops.
        if (tisfSensor == null)
        {
          IsCreatingNewDevice = true;
          tisfSensor = new SensorSettings();
          tisfSensor.Key = TISFSettings.findNextKey(tisf.Sensors.Keys);
          nextPosition = GetNextSensorPosition();
          tisfSensor.Position = nextPosition.Item1;
          tisfSensor.Angle = nextPosition.Item2;
          tisfSensor.Elevation = SensorBeamUtil.getDefElevation(detectedSensor.DetectedAntenna);
          tisfSensor.Position = new Point3D(tisfSensor.Position.X, tisfSensor.Position.Y, SensorBeamUtil.getDefMountingHeight(detectedSensor.DetectedAntenna));
          tisfSensor.IsAliveDevice =
            detectedSensor.DetectedDeviceType == CommunicationHelper.DeviceType.UDP_ETHERNET;
          Master.addSensor(tisfSensor, false);
          if (!tisf.Sensors.ContainsKey(tisfSensor.Key)) return;
          needsHMIReset = true;
        }

        // Later writes go to the instance the settings dictionary holds under this key.
        tisfSensor = tisf.Sensors[tisfSensor.Key];
        tisfSensor.IsAliveDevice = detectedSensor.DetectedDeviceType == CommunicationHelper.DeviceType.UDP_ETHERNET;
        needsHMIReset |= ApplyDetectedSensor(detectedSensor, tisfSensor, out needsCANSpecReinit, out needsEthernetReinit,
          out needRS485Reinit);

        // A changed key also requires an HMI reset, unless the planned key was already the
        // assigned one.
        needsHMIReset |= (detectedSensor.Key != tisfSensor.Key && detectedSensor.AssignedSensorKey != tisfSensor.Key);
        detectedSensor.Key = tisfSensor.Key;

        //Assign sensor to tmib
        if (detectedTMIB != null && tisfTMIB != null)
        {
          // The link is tested and set under the lock; the master is told and listeners are
          // notified after the lock is released, and only when something changed.
          var connectionChanged = false;

          lock (assignmentLock)
          {
            connectionChanged = !detectedTMIB.AssignedSensors.Contains(detectedSensor.GUID) ||
                                detectedSensor.AssignedTMIB != detectedTMIB.GUID;

            needsHMIReset |= connectionChanged;

            if (!detectedTMIB.AssignedSensors.Contains(detectedSensor.GUID))
              detectedTMIB.AssignedSensors.Add(detectedSensor.GUID);
            detectedSensor.AssignedTMIB = detectedTMIB.GUID;
          }

          if (connectionChanged)
          {
            Master.connectTMIBWithSensor(tisfTMIB.Key, tisfSensor.Key);

            ConnectionChanged.Report(new Tuple<DetectedSensor, DetectedTMIB, bool>(
              detectedSensor, detectedTMIB, true));
          }
        }
        else
        {
          // Without a TMIB sharing its address the sensor is unlinked: any previous link on either
          // side is cleared, and the master disconnects it from its planned TMIB.
          bool connectionChanged = false;
          lock (assignmentLock)
          {
            connectionChanged =
              (detectedTMIB?.AssignedSensors.Contains(detectedSensor.GUID) ?? false) ||
              detectedSensor.AssignedTMIB != Guid.Empty;

            needsHMIReset |= connectionChanged;
            detectedSensor.AssignedTMIB = Guid.Empty;
            detectedTMIB?.AssignedSensors.Remove(detectedSensor.GUID);
          }

          if (connectionChanged)
          {
            Master.disconnectTMIBFromSensor(tisfSensor.TMIB, tisfSensor.Key);

            ConnectionChanged.Report(new Tuple<DetectedSensor, DetectedTMIB, bool>(
              detectedSensor, detectedTMIB, false));
          }
        }

        // The planned sensor always ends up active; listeners only hear of it when something
        // visible changed.
        tisfSensor.IsActive = true;
        if (needsHMIReset) SensorCreated?.Report(new Tuple<SensorSettings, DetectedSensor>(tisfSensor, detectedSensor));
      }
      finally
      {
        IsCreatingNewDevice = false;
      }
    }

    /// <summary>
    /// Matches against the best planned sensor and returns whether the HMI needs a reset.
    /// </summary>
    public bool AssignDetectedSensor(DetectedSensor detectedSensor, bool allowHandleMoxaServer)
    {
      return AssignDetectedSensor(detectedSensor, FindBestMatchingSensor(detectedSensor),allowHandleMoxaServer);
    }

    /// <summary>
    /// Binds a detected sensor to a planned one. Another detected device holding that key loses it
    /// (key -1, empty name), so at most one detected sensor claims a planned key. For a UDP device
    /// at distance 0, the planned address and port are first taken from its live connection.
    /// </summary>
    public bool AssignDetectedSensor(DetectedSensor detectedSensor, SensorSettings sensor, bool allowHandleMoxaServer)
    {
      if (detectedSensor == null) return false;
      // HandleMoxaServer runs before the null check on the planned sensor, so server reachability
      // and Moxa links are updated even without a match.
      if(allowHandleMoxaServer) HandleMoxaServer(detectedSensor);
      if (sensor == null) return false;
      if (detectedSensor.DetectedDeviceType == CommunicationHelper.DeviceType.UDP_ETHERNET && 0 == CalcDistanceToSensors(detectedSensor, sensor))
      {
        adjustNetworkAddress(sensor, detectedSensor);
      }
      var resetHMI = false;
      var otherDevice = DetectedSensors.Values.FirstOrDefault(a =>
        (a.Key == sensor.Key || a.AssignedSensorKey == sensor.Key) && a != detectedSensor);

      if (otherDevice != null)
      {
        resetHMI = true;
        otherDevice.Key = -1;
        otherDevice.Name = string.Empty;
      }

      resetHMI |= detectedSensor.Key != sensor.Key || detectedSensor.Name != sensor.HMIName;

      detectedSensor.AssignedSensorKey = sensor.Key;
      detectedSensor.Name = sensor.HMIName;

      return resetHMI;
    }
      
    /// <summary>
    /// For an Ethernet sensor whose Moxa connection matches a server entry by address, marks the
    /// entry reachable. For a Moxa gateway entry it also finds or creates the gateway's detected
    /// TMIB, links the sensor to it, reports a new link once, then matches and refreshes the TMIB.
    /// </summary>
    private void HandleMoxaServer(DetectedSensor detectedSensor)
    {
      if (detectedSensor == null) return;
      if (detectedSensor.DetectedDeviceType == CommunicationHelper.DeviceType.ETHERNET)
      {
        var serverEntry = FindServerEntry(detectedSensor);
        if (serverEntry != null)
        {
          serverEntry.IsReachable = FlagStateControl.FlagStates.Solid | FlagStateControl.FlagStates.LightGreen;
          if (serverEntry.UnitType == UnitType.U_MOXAGATEWAY)
          {
            var detectedTMIB = FindOrCreateDetectedMoxa(serverEntry, detectedSensor);
            detectedSensor.AssignedTMIB = detectedTMIB.GUID;
            if (!detectedTMIB.AssignedSensors.Contains(detectedSensor.GUID))
            {
              detectedTMIB.AssignedSensors.Add(detectedSensor.GUID);
              ConnectionChanged.Report(new Tuple<DetectedSensor, DetectedTMIB, bool>(
                detectedSensor, detectedTMIB, true));
            }

            if(detectedTMIB != null)
            {
              AssignDetectedTMIB(detectedTMIB);
              detectedTMIB.UpdateTick();
            }
          }
        }
      }
    }


    /// <summary>
    /// Copies detected values into the planned sensor and returns true when the beam type, serial,
    /// CAN specification inputs or network address changed. Detected values of -1, zero power, a
    /// negative band or an undefined antenna mean unknown and leave the stored value. The out flags
    /// ask the caller to reload the CAN specification or reinitialise Ethernet or RS485.
    /// </summary>
    public bool ApplyDetectedSensor(DetectedSensor detectedSensor, SensorSettings sensor,
      out bool needsCANSpecReinit, out bool needsEthernetReinit, out bool needsRS485Reinit)
    {
      needsCANSpecReinit = false;
      needsEthernetReinit = false;
      needsRS485Reinit = false;

      if (detectedSensor == null || sensor == null) return false;

      // A change in device ID, coprocessor ID, unit type or device-type mapping raises
      // needsCANSpecReinit.
      if (detectedSensor.DetectedDeviceID != -1)
      {
        needsCANSpecReinit |= sensor.SensorID != detectedSensor.DetectedDeviceID;
        sensor.SensorID = detectedSensor.DetectedDeviceID;
        detectedSensor.DeviceID = detectedSensor.DetectedDeviceID;
      }

      if (detectedSensor.DetectedCoProcessorID != -1)
      {
        needsCANSpecReinit |= sensor.CoProcessorID != detectedSensor.DetectedCoProcessorID;
        sensor.CoProcessorID = detectedSensor.DetectedCoProcessorID;
        detectedSensor.CoProcessorID = detectedSensor.DetectedCoProcessorID;
      }

      if (detectedSensor.DetectedUnitType != UnitType.U_NOT_INITIALIZED)
      {
        needsCANSpecReinit |= sensor.UnitType != detectedSensor.DetectedUnitType;
        sensor.UnitType = detectedSensor.DetectedUnitType;
        detectedSensor.SetErrorState(sensor.UnitType != detectedSensor.DetectedUnitType,
          DeviceErrorStates.WrongUnitType);
      }

      var resetMDXSensor1 = false;

      if (detectedSensor.DetectedAntenna != SensorBeamTypes.SBT_UNDEFINED)
      {
        // A detected power of 0 counts as unknown, so the stored power is used to adjust the beam
        // type instead.
        var DBM = detectedSensor.DetectedDBM != 0 ? detectedSensor.DetectedDBM : sensor.DBM;

        // A T48LS whose configuration marks the lite version is treated as the 48L antenna.
        if (detectedSensor.DetectedUnitType == UnitType.U_T48LS && SensorFrequencyUtil.IsT48liteVersion(detectedSensor.SoftwareInfo.configuration))
          detectedSensor.DetectedAntenna = SensorBeamTypes.SBT_48L;

        var sensorType =
          SensorBeamUtil.AdjustedBeamType(detectedSensor.DetectedAntenna, DBM);

        resetMDXSensor1 = sensor.SensorType != sensorType;
        if (resetMDXSensor1)
        {
          sensor.SensorType = sensorType;
          if (!SensorBeamUtil.VolatileAntennaType(SensorBeamUtil.ReferenceBeamType(sensorType)))
            detectedSensor.SetErrorState(false, DeviceErrorStates.WrongAntenna);
        }

        if (detectedSensor.DetectedDBM != 0 && sensor.DBM != detectedSensor.DetectedDBM)
        {
          sensor.DBM = detectedSensor.DetectedDBM;
          detectedSensor.SetErrorState(false, DeviceErrorStates.WrongDBM);
        }
      }

      // A negative detected band means unknown; otherwise the detected band replaces the stored
      // one, whether or not the two bands are exchangeable.
      if (detectedSensor.DetectedFreqBand >= 0 && sensor.FrequencyBand != detectedSensor.DetectedFreqBand)
      {
        if (!SensorFrequencyUtil.IsExchangebleFrequencyBand(sensor.UnitType, sensor.SensorType,
          detectedSensor.FreqBand, sensor.FrequencyBand))
        {
          detectedSensor.SetErrorState(false, DeviceErrorStates.WrongFB);
        }
        
        sensor.FrequencyBand = detectedSensor.DetectedFreqBand;
      }

      // A new serial counts as a change that the return value reports.
      var resetMDXSensor2 = sensor.SerialNumberAsUInt32 != detectedSensor.DeviceSerial;
      sensor.SerialNumberAsUInt32 = detectedSensor.DeviceSerial;
      if (tisf?.Sensors.ContainsKey(sensor.Key) == true)
      {
        needsCANSpecReinit |= tisf.Topology.SensorToDeviceMapping[sensor.Key] != detectedSensor.DetectedDeviceType;
        tisf.Topology.SensorToDeviceMapping[sensor.Key] = detectedSensor.DetectedDeviceType;
      }

      // The detected entry adopts the bus that the settings assign to the sensor.
      detectedSensor.Bus = tisf.Bus(sensor);

      // Pushes the detected IDs and bus into the sensor's device proxy; any exception is
      // swallowed, so the settings changes above stand regardless.
      try
      {
        var dataProSensor = new DeviceProxySetter(Master.GetValidDeviceProxy(sensor.Key));
        dataProSensor.DeviceID = detectedSensor.DetectedDeviceID;
        dataProSensor.CoProcessorID = detectedSensor.DetectedCoProcessorID;
        dataProSensor.BusNr = detectedSensor.Bus;
      }
      catch
      {
      }

      var resetMDXTMIP = false;
      switch (detectedSensor.DetectedDeviceType)
      {
        // Ethernet: address, port and server role are copied from the live Moxa connection when
        // any of them differs; a connection port of -1 leaves the stored port.
        case CommunicationHelper.DeviceType.ETHERNET:
          var moxaConnectionS = FindMoxaConnection(detectedSensor) as MoxaClient;

          if (moxaConnectionS != null)
          {
            if (!sensor.NetworkAddress.Equals(moxaConnectionS.NetworkAddress) ||
                (moxaConnectionS.Port != -1 && sensor.Port != moxaConnectionS.Port) ||
                sensor.IsServer != moxaConnectionS.IsServer)
            {
              resetMDXTMIP = true;
              sensor.NetworkAddress = moxaConnectionS.NetworkAddress;
              sensor.IsServer = moxaConnectionS.IsServer;
              if (moxaConnectionS.Port != -1) sensor.Port = (ushort) moxaConnectionS.Port;

              needsEthernetReinit = true;
            }
          }

          // When the serial changed and the sensor is linked to a detected TMIB of type COMHUB,
          // the Ethernet device is also reinitialised.
          if (resetMDXSensor2)
          {
            var assignedTMIB = Guid.Empty;
            if (!assignedTMIB.Equals(detectedSensor.AssignedTMIB))
            {
              var dTMIB = DetectedTMIBs.Values.ToList()
                .FirstOrDefault(a => a.GUID.Equals(detectedSensor.AssignedTMIB));

              if (dTMIB != null && dTMIB.DetectedUnitType == UnitType.U_COMHUB)
              {
                needsEthernetReinit = true;
              }
            }
          }

          break;
        // UDP sensors are reinitialised at once, inside this call, rather than through an out
        // flag.
        case CommunicationHelper.DeviceType.UDP_ETHERNET:
          resetMDXTMIP |= adjustNetworkAddress(sensor, detectedSensor);

          if (resetMDXTMIP) ComHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
          break;
        // RS485 sensors always request a reinitialisation.
        case CommunicationHelper.DeviceType.RS485:
          needsRS485Reinit = true;
          break;
      }

      sensor.IsActive = detectedSensor.IsActive;
      detectedSensor.Name = sensor.HMIName;

      // The MDX reset is requested only when the beam type changed and devices are created
      // automatically.
      TISFSettings.SynchronizeSensor(Master.form.MDXControl, Master.settings.TISF, sensor.Key,
        resetMDXSensor1 && AutoCreateDevices);

      return resetMDXSensor1 || needsCANSpecReinit || resetMDXSensor2 || resetMDXTMIP;
    }

    /// <summary>
    /// Searches the connections mapped to the sensor's detected bus: first an initialised Moxa
    /// connection, then any MoxaClient whose detected serial equals the sensor's; null when the bus
    /// has no mapping.
    /// </summary>
    private IMoxaClientConnection FindMoxaConnection(DetectedSensor detectedSensor)
    {
      List<IConnection> list = null;
      if (ConnectionManager.Instance.channelMapping.TryGetValueNotNull(detectedSensor.DetectedBus, out list))
      {
        var connection = list.FirstOrDefault(a => a is IMoxaClientConnection && a.ConnectionStates[0].HasFlag(ConnectionState.INITIALIZED))
          as IMoxaClientConnection;

        if (connection != null) return connection;

        foreach (var c in list)
        {
          var moxaClient = c as MoxaClient;

          if (moxaClient != null && moxaClient.DeviceState.DetectedSerialNumber == detectedSensor.DeviceSerial)
          {
            return moxaClient;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the first initialised SMS Ethernet connection on the sensor's bus, or null.
    /// </summary>
    private ISMSEtherentClientConnection FindUDPConnection(DetectedSensor detectedSensor)
    {
      List<IConnection> list = null;
      if (ConnectionManager.Instance.channelMapping.TryGetValueNotNull(detectedSensor.DetectedBus, out list))
      {
        var connection = list.FirstOrDefault(a => a is ISMSEtherentClientConnection && a.ConnectionStates[0].HasFlag(ConnectionState.INITIALIZED))
          as ISMSEtherentClientConnection;

        if (connection != null) return connection;
      }

      return null;
    }

    /// <summary>
    /// Copies address and port from the sensor's UDP connection and returns true if anything
    /// changed. Returns false when that connection is missing or not a MoxaClient; a connection
    /// port of -1 leaves the stored port.
    /// </summary>
    private bool adjustNetworkAddress(SensorSettings sensor, DetectedSensor detectedSensor)
    {
      var moxaConnection = FindUDPConnection(detectedSensor) as MoxaClient;
      if (moxaConnection == null) return false;
      if (sensor.NetworkAddress.Equals(moxaConnection.NetworkAddress))
      {
        if (moxaConnection.Port == -1 || sensor.Port == moxaConnection.Port)
          return false;
      }
      sensor.NetworkAddress = moxaConnection.NetworkAddress;
      if (moxaConnection.Port != -1) sensor.Port = (ushort) moxaConnection.Port;
      return true;
    }

    /// <summary>
    /// Matches the sensor's Moxa connection against the server list by network address; null
    /// without a connection or match.
    /// </summary>
    private ServerEntry FindServerEntry(DetectedSensor detectedSensor)
    {
      var connection = FindMoxaConnection(detectedSensor);
      if (connection != null)
      {
        return Servers.FirstOrDefault(a => a.Address.Equals(connection.NetworkAddress));
      }

      return null;
    }

    /// <summary>
    /// Finds or adds the planned TMIB for a detection, copies the detected values into it and
    /// reports it through TMIBCreated. Returns null when there is no TISF, the TMIB limit is
    /// exceeded or the detection is null. A new TMIB is placed 100 units below the lowest planned
    /// one.
    /// </summary>
    public TMIBSettings CreateDetectedTMIB(DetectedTMIB detectedTMIB, out bool needsCANSpecReinit)
    {
      try
      {
        needsCANSpecReinit = false;
        if (Master?.settings?.TISF == null) return null;
        if (tisf.TMIBs.Count > Master.settings.TISFConfiguration.MaxTMIBNumber) return null;
        if (detectedTMIB == null) return null;

        var tisfTMIB = FindBestMatchingTMIB(detectedTMIB);

        if (tisfTMIB == null)
        {
          IsCreatingNewDevice = false;
          var nextTMIBPosition = GetNextTMIBPosition();
          tisfTMIB = Master.addNewTMIB(detectedTMIB.DetectedUnitType);
          tisfTMIB.Position = nextTMIBPosition;
        }

        if (tisfTMIB != null)
        {
          detectedTMIB.Key = tisfTMIB.Key;
          ApplyDetectedTMIB(detectedTMIB, tisfTMIB, out needsCANSpecReinit);

          TMIBCreated?.Report(new Tuple<TMIBSettings, DetectedTMIB>(tisfTMIB, detectedTMIB));
        }

        tisfTMIB.IsActive = detectedTMIB.IsActive;

        TMIBCreated.Report(new Tuple<TMIBSettings, DetectedTMIB>(tisfTMIB, detectedTMIB));

        return tisfTMIB;
      }
      finally
      {
        IsCreatingNewDevice = false;
      }
    }

    /// <summary>
    /// Matches against the best planned TMIB.
    /// </summary>
    public void AssignDetectedTMIB(DetectedTMIB detectedTMIB)
    {
      AssignDetectedTMIB(detectedTMIB, FindBestMatchingTMIB(detectedTMIB));
    }

    /// <summary>
    /// Binds a detected TMIB to a planned one, taking the key from any other detected TMIB that
    /// held it. Moxa gateways take the planned device ID. When a Moxa connection exists for the
    /// serial, DetectedIsClient becomes the inverse of its server flag. The Moxa mode is then
    /// refreshed without forcing.
    /// </summary>
    public void AssignDetectedTMIB(DetectedTMIB detectedTMIB, TMIBSettings tmib)
    {
      if (detectedTMIB == null) return;
      if (tmib != null)
      {
        var otherDevice = DetectedTMIBs.Values.FirstOrDefault(a => a.Key == tmib.Key && a != detectedTMIB);
        if (otherDevice != null)
        {
          otherDevice.Name = string.Empty;
          otherDevice.Key = -1;
        }

        if (detectedTMIB.DetectedUnitType == UnitType.U_MOXAGATEWAY)
          detectedTMIB.DetectedDeviceID = tmib.DeviceID;
        detectedTMIB.Key = tmib.Key;
        detectedTMIB.Name = tmib.HMIName;
      }

      var moxaConnection = CommunicationHelper.GetMoxaConnection(detectedTMIB.DeviceSerial);
      if (moxaConnection != null)
        detectedTMIB.DetectedIsClient = new DefinedValue<bool>(!moxaConnection.IsServer, true);
      UpdateMoxaMode(false);
    }

    public void ApplyDetectedTMIB(DetectedTMIB detectedTMIB, out bool needsCANSpecReinit)
    {
      ApplyDetectedTMIB(detectedTMIB, FindBestMatchingTMIB(detectedTMIB), out needsCANSpecReinit);
    }

    /// <summary>
    /// Writes the detected device ID, serial and unit type into the planned TMIB and synchronizes
    /// it, then sets address and server role from the live connection.
    /// </summary>
    public void ApplyDetectedTMIB(DetectedTMIB detectedTMIB, TMIBSettings tmib, out bool needsCANSpecReinit)
    {
      needsCANSpecReinit = false;
      if (detectedTMIB == null || tmib == null) return;

      AssignDetectedTMIB(detectedTMIB, tmib);

      tmib.DeviceID = (ushort)detectedTMIB.DetectedDeviceID;
      var needsHMIReset = tmib.SerialNumberAsUint != detectedTMIB.DeviceSerial;

      tmib.SerialNumberAsUint = detectedTMIB.DeviceSerial;
      tmib.UnitType = detectedTMIB.DetectedUnitType;

      TISFSettings.SynchronizeTMIB(Master.settings, Master.settings.TISF, tmib.Key);

      // Moxa gateway: the address comes from the active client or is computed from the serial, and
      // the server role from the client when there is one. For a server, a Moxa TMIB stores the
      // client port minus one, e.g. 4001 gives 4000; other TMIBs store it unchanged.
      if (UnitType.U_MOXAGATEWAY == tmib.UnitType)
      {
        var client = FindActiveMoxaClient(detectedTMIB);
        tmib.NetworkAddress = 
          client?.NetworkAddress
          ?? CommunicationHelper.CalcIPAddressFromSerial(tmib.SerialNumberAsUint, tmib.NetworkAddress, tmib.UnitType);

        tmib.IsServer = client?.IsServer ?? tmib.IsServer;
        if (tmib.IsServer && client != null)
              tmib.Port16 = tmib.IsMoxa ? Convert.ToUInt16(client.Port - 1) : Convert.ToUInt16(client.Port);
      }
      else
      {
        // Other TMIBs use the active REST client the same way and are always servers.
        var client = FindActiveRESTClient(detectedTMIB);
        tmib.NetworkAddress =
          client?.NetworkAddress
          ?? CommunicationHelper.CalcIPAddressFromSerial(tmib.SerialNumberAsUint, tmib.NetworkAddress, tmib.UnitType);

        tmib.IsServer = true;
      }

      // A changed serial forces the Ethernet, UDP and REST devices to be rebuilt.
      UpdateMoxaMode(needsHMIReset);
    }

    /// <summary>
    /// Only Ethernet sensors can sit behind a TMIB. In single-sensor mode the first detected TMIB
    /// is used; otherwise the one whose detected bus equals the channel index of a Moxa connection
    /// sharing the sensor connection's network address.
    /// </summary>
    private DetectedTMIB FindMatchingDetectedTMIB(DetectedSensor detectedSensor)
    {
      if (detectedSensor == null || detectedSensor.DetectedDeviceType != CommunicationHelper.DeviceType.ETHERNET)
        return null;

      if (tisf.IsAnySingleSensorMode)
      {
        return DetectedTMIBs.Values.FirstOrDefault();
      }

      var moxaSensor = FindConnection(detectedSensor);
      var moxaConnections = ConnectionManager.GetAllConnections<IMoxaClientConnection>().
        Where(a => a.NetworkAddress.Equals(moxaSensor?.NetworkAddress));

      return DetectedTMIBs.Values.Where(a => moxaConnections.Any(b => b.ChannelIndex == a.DetectedBus)).FirstOrDefault();
    }

    /// <summary>
    /// Order: manual selection by key, exact non-zero serial, lowest distance below
    /// DistanceThreashold (the first of equal scores wins), and in discovery mode the first planned
    /// sensor whose key no detected sensor holds. Returns null while a device is being created.
    /// </summary>
    public SensorSettings FindBestMatchingSensor(DetectedSensor detectedSensor)
    {
      if (Master?.settings?.TISF == null || detectedSensor == null || IsCreatingNewDevice) return null;
      if (detectedSensor.IsManualSelection) return tisf.Sensors.Values.ToList().FirstOrDefault(
        a => a.Key == detectedSensor.Key || a.Key == detectedSensor.AssignedSensorKey
      );

      foreach (var sensor in tisf.Sensors.Values.ToList())
      {
        if (sensor.SerialNumberAsUInt32 > 0 && sensor.SerialNumberAsUInt32 == detectedSensor.DeviceSerial)
          return sensor;
      }

      SensorSettings bestFit = null;
      var bestDistance = double.MaxValue;
      foreach (var sensor in tisf.Sensors.Values.ToList())
      {
        var distance = CalcDistanceToSensors(detectedSensor, sensor);
        if (distance < DistanceThreashold && distance < bestDistance)
        {
          bestFit = sensor;
          bestDistance = distance;
        }
      }

      // Fallback in discovery mode: take the first sensor not yet detected
      if (bestFit == null && tisf.IsDiscoveryMode && tisf.Sensors.Count > 0)
        bestFit = tisf.Sensors.Values.ToList().FirstOrDefault(
          a => !DetectedSensors.Values.ToList().Any(
            b => b.Key == a.Key)
        );

      return bestFit;
    }
  
      
    /// <summary>
    /// Same order as FindBestMatchingSensor without the separate serial pass, since
    /// CalcDistanceToTMIB already scores an equal serial as 0.
    /// </summary>
    public TMIBSettings FindBestMatchingTMIB(DetectedTMIB detectedTMIB)
    {
      if (Master?.settings?.TISF == null || detectedTMIB == null || IsCreatingNewDevice) return null;
      if (detectedTMIB.IsManualSelection)
        return tisf.TMIBs.Values.ToList().FirstOrDefault(
          a => a.Key == detectedTMIB.Key);

      TMIBSettings bestFit = null;
      var bestDistance = double.MaxValue;

      foreach (var tmib in tisf.TMIBs.Values.ToList())
      {
        var distance = CalcDistanceToTMIB(detectedTMIB, tmib);
        if (distance < DistanceThreashold && distance < bestDistance)
        {
          bestFit = tmib;
          bestDistance = distance;
        }
      }

      if (bestFit == null && tisf.IsDiscoveryMode)
        bestFit = tisf.TMIBs.Values.ToList().FirstOrDefault(
          a => !DetectedTMIBs.Values.ToList().Any(
            b => b.Key == a.Key)
        );

      return bestFit;
    }

    /// <summary>
    /// Keys are collected before removal so the dictionaries are not changed while being
    /// enumerated. Links and DetectedTMIBSerials are left as they are.
    /// </summary>
    private void RemoveDeadDevices()
    {
      var deadSensors = DetectedSensors.Where(a => a.Value.ErrorStates.HasFlag(DeviceErrorStates.IsDead)).
        Select(b => b.Key).ToList();

      var deadTMIBs = DetectedTMIBs.Where(a => a.Value.ErrorStates.HasFlag(DeviceErrorStates.IsDead)).
        Select(b => b.Key).ToList();

      foreach (var deadSensor in deadSensors)
      {
        DetectedSensors.Remove(deadSensor);
      }

      foreach (var deadTMIB in deadTMIBs)
      {
        DetectedTMIBs.Remove(deadTMIB);
      }
    }

    /// <summary>
    /// Scores how well a planned sensor fits a detection; lower is better. Equal serial or key
    /// gives 0, an assigned key 1, single-sensor mode 0. Uninitialised detections, and outside
    /// discovery mode planned sensors without serial, score double.MaxValue. Otherwise penalties
    /// add up: a planned serial not yet detected (+1) with another unit type (+5) and device ID
    /// (+2) scores 8; if that serial belongs to a keyed detected sensor, +10000 takes it out of
    /// range.
    /// </summary>
    private double CalcDistanceToSensors(DetectedSensor detectedSensor, SensorSettings sensor)
    {
      if (detectedSensor.DeviceSerial == sensor.SerialNumberAsUInt32 || detectedSensor.Key == sensor.Key) return 0;
      if (detectedSensor.AssignedSensorKey == sensor.Key) return 1;
      if (tisf?.IsAnySingleSensorMode == true) return 0;
      if (detectedSensor.DetectedUnitType == UnitType.U_NOT_INITIALIZED) return double.MaxValue;
      if(!tisf.IsDiscoveryMode && sensor.SerialNumberAsUInt32 == 0) return double.MaxValue;
      var distance = 0.0;
      if (sensor.SerialNumberAsUInt32 != 0)
      {
        if (DetectedSensors.ContainsKey(sensor.SerialNumberAsUInt32))
        {
          if (DetectedSensors[sensor.SerialNumberAsUInt32].Key != -1) distance += DistanceThreashold;
        }
        else distance += 1.0;
      }

      if (detectedSensor.DetectedUnitType != sensor.UnitType) distance += 5;
      if (detectedSensor.DetectedDeviceID != sensor.SensorID) distance += 2;
      if (detectedSensor.HWInfos.beamType != SensorBeamTypes.SBT_UNDEFINED
          && detectedSensor.HWInfos.beamType != sensor.SensorType) distance += 2;

      return distance;
    }

    /// <summary>
    /// TMIB version of the same score, without the assigned-key step and the beam-type penalty.
    /// </summary>
    private double CalcDistanceToTMIB(DetectedTMIB detectedTMIB, TMIBSettings tmib)
    {
      if (detectedTMIB.DeviceSerial == tmib.SerialNumberAsUint || detectedTMIB.Key == tmib.Key) return 0;
      if (tisf?.IsAnySingleSensorMode == true) return 0;
      if (!tisf.IsDiscoveryMode && tmib.SerialNumberAsUint == 0) return double.MaxValue;
      var distance = 0.0;
      if (tmib.SerialNumberAsUint != 0)
      {
        if (DetectedTMIBs.ContainsKey(tmib.SerialNumberAsUint))
        {
          if (DetectedTMIBs[tmib.SerialNumberAsUint].Key != -1) distance += DistanceThreashold;
        }
        else distance += 1.0;
      }

      if (detectedTMIB.DetectedUnitType != tmib.UnitType) distance += 5;
      if (detectedTMIB.DetectedDeviceID != tmib.DeviceID) distance += 2;
      
      return distance;
    }

    /// <summary>
    /// Returns the TMIB already linked to the sensor, else the one registered under the serial
    /// derived from the server address, else a new Moxa gateway entry on the sensor's bus
    /// registered under that serial. Returns null for entries that are not Moxa gateways.
    /// </summary>
    private DetectedTMIB FindOrCreateDetectedMoxa(ServerEntry server, DetectedSensor detectedSensor)
    {
      if (server.UnitType != UnitType.U_MOXAGATEWAY) return null;

      DetectedTMIB lastConnection = null;
      lock (assignmentLock)
      {
        lastConnection = DetectedTMIBs.Values.FirstOrDefault(a => a.GUID.Equals(detectedSensor.AssignedTMIB));
        if (lastConnection != null) return lastConnection;
      }

      var serial = Unit.IP2SN(server.Address);
      if (DetectedTMIBs.ContainsKey(serial)) return DetectedTMIBs[serial];

      lastConnection = new DetectedTMIB();
      lastConnection.Bus = detectedSensor.DetectedBus;
      lastConnection.DetectedBus = detectedSensor.DetectedBus;
      lastConnection.DetectedUnitType = UnitType.U_MOXAGATEWAY;
      lastConnection.DeviceSerial = serial;
      
      DetectedTMIBs[serial] = lastConnection;

      return lastConnection;
    }


    /// <summary>
    /// Tries each detected TMIB and stops at the first that links the sensor. If none does, any
    /// previous link is removed from both sides under the lock and one disconnection is reported
    /// for the old TMIB.
    /// </summary>
    private void CheckForConnectionToTMIB(DetectedSensor detectedSensor)
    {
      if (IsCreatingNewDevice) return;
      var connectionChanged = false;
      foreach (var dTMIB in DetectedTMIBs.Values.ToList())
      {
        connectionChanged |= CheckForConnectionBetweenTMIBandSensor(dTMIB, detectedSensor);
        if (connectionChanged) break;
      }

      if (!connectionChanged)
      {
        var reportDisconnection = false;
        DetectedTMIB oldTMIB = null;
        lock (assignmentLock)
        {
          oldTMIB = DetectedTMIBs.Values.FirstOrDefault(a => a.GUID == detectedSensor.AssignedTMIB);
          if (oldTMIB != null && oldTMIB.AssignedSensors.Contains(detectedSensor.GUID))
          {
            oldTMIB.AssignedSensors.Remove(detectedSensor.GUID);
            reportDisconnection = true;
          }

          if (detectedSensor.AssignedTMIB != Guid.Empty)
          {
            detectedSensor.AssignedTMIB = Guid.Empty;
            reportDisconnection = true;
          }
        }

        if (reportDisconnection && oldTMIB != null)
          ConnectionChanged.Report(new Tuple<DetectedSensor, DetectedTMIB, bool>(
            detectedSensor, oldTMIB, false));
      }
    }

    /// <summary>
    /// Inverse of CheckForConnectionToTMIB: tests one TMIB against every detected sensor and
    /// unlinks and reports each sensor it does not connect.
    /// </summary>
    private void CheckForConnectionToSensor(DetectedTMIB detectedTMIB)
    {
      if (IsCreatingNewDevice) return;
      foreach (var dSensor in DetectedSensors.Values.ToList())
      {
        var isConnected = CheckForConnectionBetweenTMIBandSensor(detectedTMIB, dSensor);
        if (!isConnected)
        {
          var reportDisconnection = false;
          lock (assignmentLock)
          {
            if (dSensor.AssignedTMIB == detectedTMIB.GUID)
            {
              dSensor.AssignedTMIB = Guid.Empty;
              reportDisconnection = true;
            }

            if(detectedTMIB.AssignedSensors.Contains(dSensor.GUID))
            {
              detectedTMIB.AssignedSensors.Remove(dSensor.GUID);
              reportDisconnection = true;
            }
          }

          if (reportDisconnection)
            ConnectionChanged.Report(new Tuple<DetectedSensor, DetectedTMIB, bool>(
              dSensor, detectedTMIB, false));
        }
      }
    }

    /// <summary>
    /// Non-Moxa TMIBs count as connected only through an existing link. A Moxa TMIB connects a
    /// sensor whose Moxa connection has the planned TMIB's stored address, or any sensor in
    /// single-sensor mode; the sensor is then removed from any other TMIB and linked both ways,
    /// with disconnection and connection reported separately.
    /// </summary>
    private bool CheckForConnectionBetweenTMIBandSensor(DetectedTMIB detectedTMIB,
      DetectedSensor detectedSensor)
    {
      if (!detectedTMIB.IsMoxa)
      {
        return detectedSensor.AssignedTMIB == detectedTMIB.GUID;
      }

      NetworkAddress storedNetworkAddress = null;
      // Outside forced discovery, a planned TMIB without a stored address connects nothing; when
      // the TMIB is unplanned or discovery is forced, storedNetworkAddress stays null for the
      // comparison below.
      if (tisf.TMIBs.ContainsKey(detectedTMIB.Key) && !tisf.ForceDiscovery)
      {
        storedNetworkAddress = tisf.TMIBs[detectedTMIB.Key].NetworkAddress;
        if (storedNetworkAddress == null) return false;
      }

      var moxaSensor = FindConnection(detectedSensor);
      if (moxaSensor == null) return false;

      var connected = false;
      var reportConnection = false;
      var reportDisconnection = false;

      if (
        tisf.IsAnySingleSensorMode ||
        moxaSensor.NetworkAddress.Equals(storedNetworkAddress)
      )
      {
        DetectedTMIB oldSensor = null;
        lock (assignmentLock)
        {
          oldSensor =
            DetectedTMIBs.Values.FirstOrDefault(a =>
            {
              return a.AssignedSensors.Contains(detectedSensor.GUID);
            });
          if (oldSensor != null && oldSensor != detectedTMIB)
          {
            oldSensor.AssignedSensors.Remove(detectedSensor.GUID);
            reportDisconnection = true;
          }
        }

        // Reported after the lock is released.
        if (reportDisconnection && oldSensor != null)
          ConnectionChanged.Report(new Tuple<DetectedSensor, DetectedTMIB, bool>(
            detectedSensor, oldSensor, false));


        lock (assignmentLock)
        {
          if (detectedSensor.AssignedTMIB != detectedTMIB.GUID)
          {
            detectedSensor.AssignedTMIB = detectedTMIB.GUID;
            reportConnection = true;
          }

          if (!detectedTMIB.AssignedSensors.Contains(detectedSensor.GUID))
          {
            detectedTMIB.AssignedSensors.Add(detectedSensor.GUID);
            reportConnection = true;
          }
        }

        connected = true;
      }

      if (reportConnection)
        ConnectionChanged.Report(new Tuple<DetectedSensor, DetectedTMIB, bool>(
          detectedSensor, detectedTMIB, true));

      return connected;
    }
  }
}
