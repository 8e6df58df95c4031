/*
 * Runs a background polling loop that, while the configurator is operating, keeps detected sensors
 * and TMIBs up to date and reports mismatches against the configured setup. Each pass first makes
 * sure device proxies exist. It then takes the batch synchronizer lock and, in order, fetches
 * status info for sensors whose detection is incomplete, queues and runs a parameter batch, reads
 * the replies into the detected sensors, and runs a reply test for completed devices, releasing
 * the lock afterwards. Outside the lock it compares detected values with the tisf configuration
 * (frequency configuration, firmware region, antenna, unit type, topology, unsupported features)
 * and sends the results through Progress. The public DetectedSensors, DetectedTMIBs and
 * UnknownTMIBs collections are read and updated here but not created here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using StatusBatchHelper = SmartFrame.Modules.DataPro.Commander.StatusBatchHelper;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Worker
{
  /// <summary>
  /// The bool result is true once the loop ends on cancellation; progress values carry one device,
  /// one error state and whether that state applies.
  /// </summary>
  public class CheckDevicesWorker : EasyModeTaskWorker<bool, CheckDevicesProgress>
  {
    /// <summary>
    /// Start tick for the 15000 ms interval checked in LogDetectionStatus; it is set to the current
    /// tick on every idle pass and after every log, so logging resumes only after a full interval.
    /// </summary>
    private int lastLogTick = int.MinValue;
    /// <summary>
    /// Set by UpdateDeviceInfoAsync whenever it built any status request; ResetDevicesAsync clears
    /// it again, but only when both detected collections are set.
    /// </summary>
    private bool NeedsReset { get; set; }

    /// <summary>
    /// Keyed by device serial: UpdateDeviceInfoAsync maps replies back by DeviceSerial, and the
    /// checks look sensors up by the configured sensor's SerialNumberAsUInt32.
    /// </summary>
    public ObservableDictionary<uint, DetectedSensor> DetectedSensors { get; set; }

    /// <summary>
    /// Keyed by the TMIB serial, looked up with SerialNumberAsUint in CheckUnitTypes.
    /// </summary>
    public ObservableDictionary<uint, DetectedTMIB> DetectedTMIBs { get; set; }

    /// <summary>
    /// Bus and device ID pairs; PrepareBatch copies this list before adding TMIBs that report
    /// firmware version 0.
    /// </summary>
    public ObservableList<Tuple<int, int>> UnknownTMIBs { get; set; }

    public CheckDevicesWorker(View_TMEMConfigurator master)
      : base(master)
    {
    }

    /// <summary>
    /// Loops until cancelled. While idle it only clears the reset flag and sleeps 1 s; while
    /// operating it runs one detection pass and then waits 3 s. Every step re-checks IsOperating,
    /// so leaving operating mode mid-pass skips the remaining steps but still releases the lock.
    /// </summary>
    protected override async Task<bool> DoWorkAsync()
    {
      while (!IsCancelled)
      {
        if (IsIdle)
        {
          // Called synchronously; it only clears NeedsReset when that flag is set and both
          // collections exist.
          ResetDevicesAsync();
          lastLogTick = Environment.TickCount;
          // Blocks the worker thread rather than awaiting, so an idle pass always takes at least
          // one second.
          Thread.Sleep(1000);
        }
        else
        {
          // Tracks lock ownership so the lock is released exactly once, either after the batch
          // steps or in the finally block.
          var hasLock = false;
          try
          {
            Controller.Instance.EnsureMonitoring();
            // Runs before the lock is taken; it blocks until device initialization has finished.
            if (IsOperating) EnsureDetectedDeviceInfo();
            // With no BatchHelper or Synchronizer the result is false, so all batch steps are
            // skipped but the checks from CheckFB onward still run. The lock attempt waits up to
            // 1000 ms and honours CancelToken.
            hasLock = await (BatchHelper?.Synchronizer?.EnterAsync(this, 1000, CancelToken, nameof (DoWorkAsync)) ?? Task.FromResult(false));
            if (hasLock)
            {
              if (IsOperating) await UpdateDeviceInfoAsync();
              if (IsOperating) PrepareBatch();
              if (IsOperating) await (BatchHelper?.StartAndWaitForBatchAsync(CancelToken) ?? Task.FromResult(false));
              if (IsOperating) ReadBatch();
              if (IsOperating) await TestRepliesAsync();
              // Normal release: clears the batch and received parameters, then exits the
              // synchronizer; hasLock is reset so the finally block does not release a second
              // time.
              CleanupBatchHelper();
              hasLock = false;
            }
            // These checks only read the detected collections and the configuration, so they run
            // whether or not the lock was obtained.
            if (IsOperating) CheckFB();
            if (IsOperating) CheckFWSW();
            if (IsOperating) CheckAntennas();
            if (IsOperating) CheckUnitTypes();
            if (IsOperating) CheckTopology();
            if (IsOperating) CheckUnsupportedFeatures();
            if (IsOperating) LogDetectionStatus();
          }
          catch { /* ignored */ }
          finally
          {
            // Reached with hasLock still true only when an exception (or cancellation) interrupted
            // the steps between taking and releasing the lock.
            if (hasLock)
            {
              CleanupBatchHelper();
              hasLock = false;
            }
            // When operating mode ended, the loop goes straight back to the idle branch or exits
            // without waiting.
            if (IsOperating) await Task.Delay(3000);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Clears the batch before leaving the synchronizer, so the next holder of the lock starts with
    /// an empty batch and no leftover replies.
    /// </summary>
    private void CleanupBatchHelper()
    {
      BatchHelper?.ResetBatch();
      BatchHelper?.ClearAllReceivedParameter();
      BatchHelper?.Synchronizer?.Exit(this);
    }

    /// <summary>
    /// Collects the proxy keys of connected sensors that are not in bootloader, plus each sensor's
    /// DetectedBus when that bus proxy may also need setup, and has the hardware manager initialize
    /// them all. Example: proxy key 5 and DetectedBus 2, where proxy 5 reports a valid user device,
    /// gives the list [5, 2].
    /// </summary>
    private void EnsureDetectedDeviceInfo()
    {
      var init = new List<int>();

      foreach (var s in DetectedSensors.Values)
      {
        // Sensors without a valid connection or with their connection type in bootloader get no
        // initialization.
        if (!s.HasValidConnection || ConnectionInBootloader(s))
          continue;

        var key = s.validProxyKey;
        init.Add(key);

        // The bus is added only when it differs from the key, is positive and is not yet in the
        // list; a bus of 0 or below is never added.
        if (key == s.DetectedBus || init.Contains(s.DetectedBus) || 0 >= s.DetectedBus)
          continue;

        if (Master.GetExistingDeviceProxy(key)?.SWInfo()?.ValidUserDevice == true)
          init.Add(s.DetectedBus);
      }

      // With no candidates the hardware manager is not called at all.
      if (!init.Any())
        return;

      // The call runs on the thread pool and this thread blocks on Wait; an exception comes back
      // wrapped in an AggregateException and is swallowed by the catch in DoWorkAsync.
      Task.Run(() =>
      {
        Master?.HWManager.EnsureInitializedDevices(init, Master);
      }).Wait();
    }

    /// <summary>
    /// Builds status requests for sensors whose detection is incomplete, sends them in two rounds
    /// (type probes, then info requests), writes the replies into the device proxies and detected
    /// sensors, and finally refreshes every detected sensor from its proxy.
    /// </summary>
    private async Task UpdateDeviceInfoAsync()
    {
      var typeRequests = new List<Tuple<uint, StatusRequest>>();
      var additionalRequests = new Dictionary<uint, List<StatusRequest>>();

      // Iterates a copy so that sensor updates cannot break the enumeration.
      foreach (var s in DetectedSensors.Values.ToList())
      {
        if (s.IsDetectionComplete || !s.HasValidConnection || ConnectionInBootloader(s))
          continue;

        // The default interface is the first possible one for the detected type; for known types
        // the proxy's UserIfcID replaces it when defined.
        var ifcId = Unit.GetPossibleIfc(s.DetectedUnitType).FirstOrDefault();
        // A list is created even for sensors of unknown type, where it stays empty, so the second
        // round and its reply loop also visit those sensors without making any calls for them.
        additionalRequests[s.DeviceSerial] = new List<StatusRequest>();

        if (s.DetectedUnitType == UnitType.Unknown)
        {
          // WPS gets a defined value of 0 before probing; an already defined value is kept.
          if (!s.OriginalValues.WPS.IsDefined)
            s.OriginalValues.WPS = new DefinedValue<int>(0, true);

          // Four probes share the sensor's serial, each assuming a different unit type and
          // interface (UIB, MB, WIB, EIB); a reply to one of them identifies the type.
          typeRequests.Add(new Tuple<uint, StatusRequest>(s.DeviceSerial, new StatusRequest(s.ToDeviceInfo(UnitType.UIB), InterpretationTypes.IT_PDIInfo, typeof(PDIInfo), InterfaceID.UIBDEFAULT, 0, 16ul)));
          typeRequests.Add(new Tuple<uint, StatusRequest>(s.DeviceSerial, new StatusRequest(s.ToDeviceInfo(UnitType.MB), InterpretationTypes.IT_TMInterfaceInfo, typeof(TMInterfaceInfo), InterfaceID.ifcBase, 0, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_TMInterfaceConfig))));
          typeRequests.Add(new Tuple<uint, StatusRequest>(s.DeviceSerial, new StatusRequest(s.ToDeviceInfo(UnitType.WIB), InterpretationTypes.IT_TMInterfaceInfo, typeof(TMInterfaceInfo), InterfaceID.WIB, 0, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_TMInterfaceConfig))));
          typeRequests.Add(new Tuple<uint, StatusRequest>(s.DeviceSerial, new StatusRequest(s.ToDeviceInfo(UnitType.EIB), InterpretationTypes.IT_TMInterfaceInfo, typeof(TMInterfaceInfo), InterfaceID.EIB, 0, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_TMInterfaceConfig))));
        }
        else
        {
          var defaultDevice = s.ToDeviceInfo();
          var dev = Master?.GetValidDeviceProxy(s.validProxyKey);
          // The PDI request uses a fixed mask.
          var pdiMask = 4096ul;
          // Combines the default update masks of six interpretation types into one TM interface
          // info request.
          var tmMask = StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_InfoRequest) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_UserConfiguration) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_InApplicationTiming) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_TEMID) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_ExtendedSystemSpecs) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.IT_InApplicationExtendedTiming);

          if (dev != null)
          {
            // Clears the bits of fields the proxy has already initialized, so only missing fields
            // are requested; when all are initialized the mask becomes 0 and the request at 169 is
            // skipped.
            tmMask &= ~dev.TMStatus().InitializedFields;
            if (dev.SWInfo().UserIfcID.IsDefined)
              ifcId = (InterfaceID) dev.SWInfo().UserIfcID.Value;
          }

          if (0 != pdiMask)
            additionalRequests[s.DeviceSerial].Add(new StatusRequest(defaultDevice, InterpretationTypes.IT_PDIInfo, typeof(PDIInfo), ifcId, 0, pdiMask));
          if (0 != tmMask)
            additionalRequests[s.DeviceSerial].Add(new StatusRequest(defaultDevice, InterpretationTypes.IT_TMInterfaceInfo, typeof(TMInterfaceInfo), ifcId, 0, tmMask));

          // Always added: the mask is 283 with initialized bits cleared, the full 283 when no
          // proxy exists, and the request is sent even if the mask ends as 0.
          additionalRequests[s.DeviceSerial].Add(new StatusRequest(defaultDevice, InterpretationTypes.IT_InterfaceInfo, typeof(TMInterfaceInfo), ifcId, 0, ~(dev?.TMStatus()?.InitializedFields ?? 0) & 283ul));
        }
      }

      if (additionalRequests.Count > 0 || typeRequests.Count > 0)
      {
        NeedsReset = true;
      }

      if (typeRequests.Count > 0)
      {
        // With no StatusHelper a completed task stands in, and the loop below sees whatever Result
        // each request holds.
        await (StatusHelper?.UpdateRequestsAsync(typeRequests.Select(a => a.Item2), 1500, 250, 1500, this) ?? Task.FromResult(false));
        foreach (var r in typeRequests.ToList())
        {
          // Sensors removed from the dictionary during the await are skipped.
          if (!DetectedSensors.ContainsKey(r.Item1))
            continue;

          var detectedSensor = DetectedSensors[r.Item1];
          // Every probe result is passed to the proxy, whether or not it came from the matching
          // unit type.
          Master?.GetValidDeviceProxy(detectedSensor.validProxyKey)?.Update(r.Item2.Result, r.Item2.Mask);

          // A probe updates the detected sensor only while its type is still Unknown, so once a
          // reply has set a type, later probes for the same sensor are not applied to it.
          if (detectedSensor.DetectedUnitType != UnitType.Unknown || r.Item2.Result == null || r.Item2.DeviceInfo.UnitType == UnitType.Unknown)
            continue;

          detectedSensor.Update(r.Item2.Result, detectedSensor.DetectedBus, detectedSensor.DetectedDeviceID, r.Item2.Result.InterpretationType);
        }
      }

      if (additionalRequests.Count > 0)
      {
        // The second round has its own timeouts and runs after the type probes have finished.
        await (StatusHelper?.UpdateRequestsAsync(additionalRequests.Values.SelectMany(a => a), 2000, 500, caller: this) ?? Task.FromResult(false));

        foreach (var s in DetectedSensors.Values)
        {
          // Bootloader state is checked again because it may have changed during the await.
          if (!additionalRequests.ContainsKey(s.DeviceSerial) || ConnectionInBootloader(s))
            continue;

          var dev = Master?.GetValidDeviceProxy(s.validProxyKey);

          foreach (var r in additionalRequests[s.DeviceSerial])
          {
            // Each request records its own outcome, so a sensor with three requests reports three
            // replies or misses.
            s.ReplyReceived(r.Result != null);
            dev?.Update(r.Result, r.Mask);
            s.Update(r.Result, s.DetectedBus, s.DetectedDeviceID, r.InterpretationType);
          }
        }
      }

      // Runs for every detected sensor, including completed ones, so their state follows the
      // proxies.
      foreach (var s in DetectedSensors.Values)
      {
        s.Update(Master?.GetValidDeviceProxy(s.validProxyKey));
      }
    }

    /// <summary>
    /// Runs synchronously despite its return name; it only clears NeedsReset and leaves the
    /// collections unchanged.
    /// </summary>
    private void ResetDevicesAsync()
    {
      if (!NeedsReset || DetectedTMIBs == null || DetectedSensors == null)
        return;

      NeedsReset = false;
    }

    /// <summary>
    /// Queues parameter reads into the batch for each detected sensor still in detection. ReadBatch
    /// must read them back with the same group, parameter and interface arguments, or the replies
    /// are not found.
    /// </summary>
    private void PrepareBatch()
    {
      if (DetectedSensors == null || DetectedTMIBs == null)
        return;

      // A copy is enumerated; a cancellation returns at once and leaves the parameters queued so
      // far in the batch.
      foreach (var ds in DetectedSensors.Values.ToList())
      {
        if (IsCancelled)
          return;

        // A configuration of -1 excludes the sensor here and in ReadBatch.
        if (!ds.IsActive || !ds.IsAlive || ds.DetectedUnitType == UnitType.Unknown || !ds.HasValidConnection ||
            ds.IsDetectionComplete || ConnectionInBootloader(ds) || ds.SoftwareInfo.configuration == -1)
          continue;

        var bus = ds.DetectedBus;
        var id = ds.DetectedDeviceID;

        switch (ds.DetectedUnitType)
        {
          case UnitType.WIB:
            var devWIB = ds.ToDeviceInfo();
            BatchHelper?.AddUATToBatch(bus, id, 2000, 104, 0, MessageType.TRIGGER_RESPONSE, devWIB, 0, InterfaceID.WIB);
            BatchHelper?.AddUATToBatch(bus, id, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, devWIB, 0, InterfaceID.WIB);
            break;
          case UnitType.EIB:
            var confEIB = ds.ToDeviceInfo();
            BatchHelper?.AddUATToBatch(bus, id, 2000, 104, 0, MessageType.TRIGGER_RESPONSE, confEIB, 0, InterfaceID.EIB);
            BatchHelper?.AddUATToBatch(bus, id, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, confEIB, 0, InterfaceID.EIB);
            break;
          case UnitType.MB:
          case UnitType.SB:
            var devMBSB = ds.ToDeviceInfo();
            // When VersionUtil.IsVersion(..., 600) holds, MB and SB use the same group 2000
            // parameters 104 and 100 as the other types; otherwise group 3016 parameters 1, 10 and
            // 7 are queued. Both paths cast UserIfcID.Value, so it has to be defined.
            if (VersionUtil.IsVersion(devMBSB, 600))
            {
              BatchHelper?.AddUATToBatch(bus, id, 2000, 104, 0, MessageType.TRIGGER_RESPONSE, devMBSB, 0, (InterfaceID)devMBSB.UserIfcID.Value);
              BatchHelper?.AddUATToBatch(bus, id, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, devMBSB, 0, (InterfaceID)devMBSB.UserIfcID.Value);
            }
            else
            {
              BatchHelper?.AddUATToBatch(bus, id, 3016, 1, 0, MessageType.TRIGGER_RESPONSE, devMBSB, 0, (InterfaceID)devMBSB.UserIfcID.Value);
              BatchHelper?.AddUATToBatch(bus, id, 3016, 10, 0, MessageType.TRIGGER_RESPONSE, devMBSB, 0, (InterfaceID)devMBSB.UserIfcID.Value);
              BatchHelper?.AddUATToBatch(bus, id, 3016, 7, 0, MessageType.TRIGGER_RESPONSE, devMBSB, 0, (InterfaceID)devMBSB.UserIfcID.Value);
            }
            break;
          case UnitType.UIB1000:
            var devUIB1000 = ds.ToDeviceInfo();
            BatchHelper?.AddUATToBatch(bus, id, 2000, 104, 0, MessageType.TRIGGER_RESPONSE, devUIB1000, 0, (InterfaceID)devUIB1000.UserIfcID.Value);
            BatchHelper?.AddUATToBatch(bus, id, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, devUIB1000, 0, (InterfaceID)devUIB1000.UserIfcID.Value);
            break;
          case UnitType.UIB:
            var devUIB = ds.ToDeviceInfo();
            BatchHelper?.AddUATToBatch(bus, id, 2000, 104, 0, MessageType.TRIGGER_RESPONSE, devUIB, 0, InterfaceID.UIBDEFAULT);
            BatchHelper?.AddUATToBatch(bus, id, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, devUIB, 0, InterfaceID.UIBDEFAULT);
            break;
        }
      }

      // Merges UnknownTMIBs with TMIBs that report firmware version 0; Tuple compares by value, so
      // Contains catches a pair that is already listed.
      var stdTests = UnknownTMIBs.ToList();
      foreach (var dTmib in DetectedTMIBs.Values)
      {
        if (!dTmib.HasValidConnection || ConnectionInBootloader(dTmib))
          continue;

        var info = new Tuple<int, int>(dTmib.DetectedBus, dTmib.DetectedDeviceID);
        if (dTmib.TMIBStatus.FirmwareVersion == 0 && !stdTests.Contains(info))
        {
          stdTests.Add(info);
        }
      }
    }

    private int UnidentifiedCoProcessorsOnTMIBCount(DetectedTMIB detectedTMIB)
    {
      uint tmibCount = 0;

      return (int)tmibCount;
    }

    /// <summary>
    /// Reads the replies queued by PrepareBatch, using the same filter so that the same sensors are
    /// visited, and turns them into detected power, frequency band and antenna. The batch and
    /// received parameters are cleared at the end.
    /// </summary>
    private void ReadBatch()
    {
      if (DetectedSensors == null || DetectedTMIBs == null)
        return;

      // Shared output slot for every ref read; each read that succeeds overwrites it before it is
      // used.
      object o = null;
      foreach (var ds in DetectedSensors.Values.ToList())
      {
        if (IsCancelled)
          return;

        // Must match the filter in PrepareBatch, or sensors are read whose parameters were never
        // queued.
        if (!ds.IsActive || !ds.IsAlive || ds.DetectedUnitType == UnitType.Unknown || !ds.HasValidConnection || ds.IsDetectionComplete || ConnectionInBootloader(ds) || ds.SoftwareInfo.configuration == -1)
          continue;

        var bus = ds.DetectedBus;
        var id = ds.DetectedDeviceID;
        var anyRead = false;
        var devInfo = ds.ToDeviceInfo();

        switch (ds.DetectedUnitType)
        {
          case UnitType.MB:
            // Parameter 104 is read before 100 so that DetectedDBM is already updated when
            // AdjustBeamType uses it for the new frequency band.
            if (VersionUtil.IsVersion(devInfo, 600))
            {
              if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 104, ref o, 0, 0, devInfo, 0, (InterfaceID)devInfo.UserIfcID.Value) == true)
              {
                // A reply of 0 maps to 1300 and any other value to 2000, which CheckDBM turns into
                // 13 or 20.
                CheckDBM(ds, (Convert.ToInt32(o) == 0 ? 1300 : 2000));
                anyRead = true;
              }
              if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 100, ref o, 0, 0, devInfo, 0, (InterfaceID)devInfo.UserIfcID.Value) == true)
              {
                anyRead = true;
                var fShift = Convert.ToInt32(o);
                ds.DetectedFreqBand = fShift;
                ds.DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(ds.DetectedUnitType, ds.DetectedDBM, ds.DetectedFreqBand, ds.DetectedAntenna, ds.SoftwareInfo.configuration);
              }
            }
            else
            {
              object o1 = null;

              if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 3016, 7, ref o, 0, 0, devInfo, 0, (InterfaceID)devInfo.UserIfcID.Value) == true)
              {
                CheckDBM(ds, (Convert.ToInt32(o) == 0 ? 1300 : 2000));
                anyRead = true;
              }
              // Both parameters must arrive: f comes from parameter 1 (o1) and s from parameter 10
              // (o), and both are combined into a frequency band.
              if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 3016, 10, ref o, 0, 0, devInfo, 0, (InterfaceID)devInfo.UserIfcID.Value) == true && BatchHelper?.GetReceivedUATParameterValue(bus, id, 3016, 1, ref o1, 0, 0, devInfo, 0, (InterfaceID)devInfo.UserIfcID.Value) == true)
              {
                anyRead = true;
                var f = Convert.ToUInt32(o1);
                var s = Convert.ToUInt32(o);
                ds.DetectedFreqBand = SensorFrequencyUtil.WFModeFShift2FreqBand_12(f, s);
                ds.DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(ds.DetectedUnitType, ds.DetectedDBM, ds.DetectedFreqBand, ds.DetectedAntenna, ds.SoftwareInfo.configuration);
              }
            }
            break;
          case UnitType.EIB:
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 104, ref o, 0, 0, devInfo, 0, InterfaceID.EIB) == true)
            {
              CheckDBM(ds, (Convert.ToInt32(o) == 0 ? 1300 : 2000));
              anyRead = true;
            }
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 100, ref o, 0, 0, devInfo, 0, InterfaceID.EIB) == true)
            {
              anyRead = true;
              var fShift = Convert.ToInt32(o);
              ds.DetectedFreqBand = fShift;
              ds.DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(ds.DetectedUnitType, ds.DetectedDBM, ds.DetectedFreqBand, ds.DetectedAntenna, ds.SoftwareInfo.configuration);
            }
            break;
          case UnitType.WIB:
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 104, ref o, 0, 0, devInfo, 0, InterfaceID.WIB) == true)
            {
              CheckDBM(ds, (Convert.ToInt32(o) == 0 ? 1300 : 2000));
              anyRead = true;
            }
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 100, ref o, 0, 0, devInfo, 0, InterfaceID.WIB) == true)
            {
              anyRead = true;
              var fShift = Convert.ToInt32(o);
              ds.DetectedFreqBand = fShift;
              ds.DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(ds.DetectedUnitType, ds.DetectedDBM, ds.DetectedFreqBand, ds.DetectedAntenna, ds.SoftwareInfo.configuration);
            }
            break;
          case UnitType.SB:
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 104, ref o, 0, 0, devInfo, 0, (InterfaceID)devInfo.UserIfcID.Value) == true)
            {
              CheckDBM(ds, (Convert.ToInt32(o) == 0 ? 1300 : 2000));
              anyRead = true;
            }
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 100, ref o, 0, 0, devInfo, 0, (InterfaceID)devInfo.UserIfcID.Value) == true)
            {
              anyRead = true;
              var fShift = Convert.ToInt32(o);
              ds.DetectedFreqBand = fShift;
              ds.DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(ds.DetectedUnitType, ds.DetectedDBM, ds.DetectedFreqBand, ds.DetectedAntenna, ds.SoftwareInfo.configuration);
            }
            break;
          case UnitType.UIB1000:
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 104, ref o, 0, 0, devInfo, 0, InterfaceID.UIB1000) == true)
            {
              CheckDBM(ds, (Convert.ToInt32(o) == 0 ? 1300 : 2000));
              anyRead = true;
            }
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 100, ref o, 0, 0, devInfo, 0, InterfaceID.UIB1000) == true)
            {
              anyRead = true;
              var fShift = Convert.ToInt32(o);
              ds.DetectedFreqBand = fShift;
              ds.DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(ds.DetectedUnitType, ds.DetectedDBM, ds.DetectedFreqBand, ds.DetectedAntenna, ds.SoftwareInfo.configuration);
            }
            break;
          case UnitType.UIB:
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 104, ref o, 0, 0, devInfo, 0, InterfaceID.UIBDEFAULT) == true)
            {
              CheckDBM(ds, (Convert.ToInt32(o) == 0 ? 1300 : 2000));
              anyRead = true;
            }
            if (BatchHelper?.GetReceivedUATParameterValue(bus, id, 2000, 100, ref o, 0, 0, devInfo, 0, InterfaceID.UIBDEFAULT) == true)
            {
              anyRead = true;
              var fShift = Convert.ToInt32(o);
              ds.DetectedFreqBand = fShift;
              ds.DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(ds.DetectedUnitType, ds.DetectedDBM, ds.DetectedFreqBand, ds.DetectedAntenna, ds.SoftwareInfo.configuration);
            }
            break;
        }
        // The sensor counts as replied when at least one of its parameters was read in this batch.
        ds.ReplyReceived(anyRead);
      }

      BatchHelper?.ResetBatch();
      BatchHelper?.ClearAllReceivedParameter();
    }

    /// <summary>
    /// For sensors whose detection is complete and whose proxy reports a valid user device, queues
    /// one read per sensor, runs the batch and records whether each one answered. The batch is left
    /// filled; CleanupBatchHelper in DoWorkAsync clears it afterwards.
    /// </summary>
    private async Task TestRepliesAsync()
    {
      var sensorsToCheck = new List<DetectedSensor>();
      var tmibsToCheck = new List<DetectedTMIB>();

      foreach (var ds in DetectedSensors.Values)
      {
        if (!ds.IsActive || !ds.IsAlive || !ds.HasValidConnection || !ds.IsDetectionComplete ||
            ConnectionInBootloader(ds))
          continue;

        var sw = Master.GetExistingDeviceProxy(ds.Key)?.SWInfo();
        if (sw == null || !sw.ValidUserDevice)
          continue;

        switch (ds.DetectedUnitType)
        {
          case UnitType.EIB:
            BatchHelper.AddUATToBatch(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, ds.ToDeviceInfo(), 0, InterfaceID.EIB);
            break;
          case UnitType.WIB:
            BatchHelper.AddUATToBatch(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, ds.ToDeviceInfo(), 0, InterfaceID.WIB);
            break;
          case UnitType.UIB1000:
            BatchHelper.AddUATToBatch(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, ds.ToDeviceInfo(), 0, InterfaceID.UIB1000);
            break;
          case UnitType.SB:
          case UnitType.MB:
            var mbSw = Master.GetExistingDeviceProxy(ds.Key)?.SWInfo();
            // Only MB or SB devices that pass the version check get a request (group 3042,
            // parameter 22, plain TRIGGER on ifcTM).
            if (mbSw != null && VersionUtil.IsVersion(mbSw, 600))
              BatchHelper.AddUATToBatch(ds.DetectedBus, ds.DetectedDeviceID, 3042, 22, 0, MessageType.TRIGGER, ds.ToDeviceInfo(), 100, InterfaceID.ifcTM);
            break;

          case UnitType.UIB:
            BatchHelper.AddUATToBatch(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, 0, MessageType.TRIGGER_RESPONSE, ds.ToDeviceInfo(), 0, InterfaceID.UIBDEFAULT);
            break;
        }
        // Every sensor that passes the filter is checked; a type without a case in the switch gets
        // no request and is recorded as not replied.
        sensorsToCheck.Add(ds);
      }

      // TMIBs are only collected; they decide whether the batch is started but get no reply check.
      foreach (var tmib in DetectedTMIBs.Values)
      {
        if (!tmib.IsActive || !tmib.IsAlive || !tmib.HasValidConnection || !tmib.IsDetectionComplete ||
            ConnectionInBootloader(tmib))
          continue;

        tmibsToCheck.Add(tmib);
      }

      // When nothing qualifies, the batch is not started.
      if (!sensorsToCheck.Any() && !tmibsToCheck.Any())
        return;

      await BatchHelper.StartAndWaitForBatchAsync(CancelToken);

      foreach (var ds in sensorsToCheck)
      {
        // Filter re-applied because device state can change while the batch runs.
        if (!ds.IsActive || !ds.IsAlive || !ds.HasValidConnection || !ds.IsDetectionComplete ||
            ConnectionInBootloader(ds))
          continue;

        var reply = false;
        object o = null;

        switch (ds.DetectedUnitType)
        {
          case UnitType.EIB:
            reply = BatchHelper.GetReceivedUATParameterValue(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, ref o, 0, 0, ds.ToDeviceInfo(),
              0, InterfaceID.EIB);
            break;
          case UnitType.WIB:
            reply = BatchHelper.GetReceivedUATParameterValue(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, ref o, 0, 0, ds.ToDeviceInfo(),
              0, InterfaceID.WIB);
            break;
          case UnitType.UIB1000:
            reply = BatchHelper.GetReceivedUATParameterValue(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, ref o, 0, 0, ds.ToDeviceInfo(),
              0, InterfaceID.UIB1000);
            break;
          case UnitType.SB:
          case UnitType.MB:
            var sw = Master.GetExistingDeviceProxy(ds.Key)?.SWInfo();
            if (sw != null && VersionUtil.IsVersion(sw, 600))
              reply = BatchHelper.GetReceivedUATParameterValue(ds.DetectedBus, ds.DetectedDeviceID, 3042, 22, ref o, 0, 0, ds.ToDeviceInfo(), 100, InterfaceID.ifcTM);
            else
              reply = true;
            break;
          case UnitType.UIB:
            reply = BatchHelper.GetReceivedUATParameterValue(ds.DetectedBus, ds.DetectedDeviceID, 2000, 100, ref o, 0, 0, ds.ToDeviceInfo(),
              0, InterfaceID.UIBDEFAULT);
            break;
        }
        ds.ReplyReceived(reply);
      }
    }

    /// <summary>
    /// Reports, for every active configured sensor matched by serial with matching IDs, whether the
    /// detected antenna is incompatible with the configured sensor type. Compatible sensors are
    /// reported too, with the flag false.
    /// </summary>
    private void CheckAntennas()
    {
      if (DetectedSensors == null || Master?.settings == null)
        return;

      foreach (var s in tisf.Sensors.Values.ToList())
      {
        if (IsCancelled)
          return;

        if (!s.IsActive || !DetectedSensors.TryGetValueNotNull(s.SerialNumberAsUInt32, out var detectedSensor) || !detectedSensor.IDsMatch)
          continue;

        var detectedBeamType = detectedSensor.DetectedAntenna;
        // Without a detected power value the configured DBM is used to adjust the beam type.
        if (detectedSensor.DetectedDBM == 0)
          detectedBeamType = SensorBeamUtil.AdjustedBeamType(detectedBeamType, s.DBM);

        // An unassigned beam type never counts as incompatible; otherwise the RF generation beam
        // types of the detected and configured values are compared.
        var incompatible = detectedBeamType != SensorBeamTypes.NOT_ASSIGNED && SensorBeamUtil.RFGenBeamType(detectedBeamType) != SensorBeamUtil.RFGenBeamType(s.SensorType);
        ThreadUtils.Report(Progress, new CheckDevicesProgress(detectedSensor, DeviceErrorStates.WrongAntenna, incompatible));
      }
    }

    /// <summary>
    /// Reports a unit-type mismatch for matched sensors and TMIBs; a detected type of Unknown is
    /// never reported as a mismatch.
    /// </summary>
    private void CheckUnitTypes()
    {
      if (tisf == null)
        return;

      if (DetectedSensors != null)
      {
        foreach (var s in tisf.Sensors.Values.ToList())
        {
          if (IsCancelled)
            return;

          if (!s.IsActive || !DetectedSensors.TryGetValueNotNull(s.SerialNumberAsUInt32, out var detectedSensor) || !detectedSensor.IDsMatch)
            continue;

          var incompatible = detectedSensor.DetectedUnitType != UnitType.Unknown && detectedSensor.DetectedUnitType != s.UnitType;
          ThreadUtils.Report(Progress, new CheckDevicesProgress(detectedSensor, DeviceErrorStates.WrongUnitType, incompatible));
        }
      }

      if (DetectedTMIBs != null)
      {
        foreach (var s in tisf.TMIBs.Values.ToList())
        {
          if (IsCancelled)
            return;

          if (!s.IsActive || !DetectedTMIBs.TryGetValueNotNull(s.SerialNumberAsUint, out var detectedTMIB) || !detectedTMIB.IDsMatch)
            continue;

          var incompatible = detectedTMIB.DetectedUnitType != UnitType.Unknown && detectedTMIB.DetectedUnitType != s.UnitType;
          ThreadUtils.Report(Progress, new CheckDevicesProgress(detectedTMIB, DeviceErrorStates.WrongUnitType, incompatible));
        }
      }
    }

#pragma warning disable 162
    /// <summary>
    /// Copies the firmware configuration and region of each matched sensor into its status, then
    /// checks the frequency settings against the region restrictions and reports the result as
    /// WrongFB.
    /// </summary>
    private void CheckFB()
    {
      if (DetectedSensors == null || Master?.settings == null)
        return;

      foreach (var s in tisf.Sensors.Values.ToList())
      {
        if (IsCancelled)
          return;

        if (!s.IsActive || !DetectedSensors.TryGetValueNotNull(s.SerialNumberAsUInt32, out var dS) || dS == null)
          continue;

        var status = Master.SensorStatusProxy.getSensorStatus(s.Key);
        if (status != null)
        {
          status.FWConfiguration = dS.SoftwareInfo.configuration;
          status.SensorConfiguredForRegion = dS.SoftwareInfo.SensorConfiguredForRegion;
        }

        var regionRestrictions = Master.RegionRestrictions(s);
        // No restrictions means nothing to check and no report for this sensor.
        if (0 >= regionRestrictions.Count)
          continue;

        // Fixed-bandwidth sensor types set to 5 MHz are skipped.
        if (SensorBeamUtil.FixedBandwidth(s.UnitType, s.SensorType) && s.Bandwidth == Bandwidth._5MHz)
          continue;

        var incompatible = !Master.validFrequencySettings(s.Key, regionRestrictions, dS.SoftwareInfo.configuration);
        ThreadUtils.Report(Progress, new CheckDevicesProgress(dS, DeviceErrorStates.WrongFB, incompatible));
      }
    }

    /// <summary>
    /// Reports a firmware region mismatch for each detected sensor and logs every mismatch. Sensors
    /// already flagged WrongFirmware are skipped, so this check never clears that flag itself.
    /// </summary>
    private void CheckFWSW()
    {
      if (DetectedSensors == null)
        return;

      try
      {
        foreach (var dS in DetectedSensors.Values.ToList())
        {
          if (IsCancelled)
            return;

          if (!dS.IsActive || !dS.IsAlive || dS.ErrorStates.HasFlag(DeviceErrorStates.WrongFirmware) || !dS.IDsMatch)
            continue;

          var swInvalid = false;
          // A configuration of -1 is never invalid; otherwise the XOR is true when exactly one
          // side is US. Example: registered US with a sensor configured for US gives false, while
          // registered US with a non-US sensor, or not registered US with a US sensor, gives true.
          swInvalid = dS.SoftwareInfo.configuration != -1 && (ProtectionHelper.Instance.isRegisteredUS ^ (dS.SoftwareInfo.SensorConfiguredForRegion == SensorFrequencyUtil.ConfigRegion.US));

          ThreadUtils.Report(Progress, new CheckDevicesProgress(dS, DeviceErrorStates.WrongFirmware, swInvalid));
          if (swInvalid)
            LogFileManager.Instance.WriteToLogFile($"{Resources.errNotCompatibleFW}{String.Format(Resources.IWCommunicationTestProtocol_IncompatibleSensor, dS.Name)}");
        }
      }
      catch
      {
        //ignore others that change during detection
      }
    }

#pragma warning restore 162

    /// <summary>
    /// Maps the reported power to DetectedDBM (below 1700 gives 13, otherwise 20, so 1300 gives 13
    /// and 2000 gives 20), updates the detected antenna, and in SuperEasyMode copies the power into
    /// the configured sensor as well.
    /// </summary>
    private void CheckDBM(DetectedSensor detectedSensor, int dbm)
    {
      detectedSensor.DetectedDBM = dbm < 1700 ? 13 : 20;

      var b = SensorBeamUtil.AdjustedBeamType(detectedSensor.DetectedAntenna, detectedSensor.DetectedDBM);
      // Uses DetectedFreqBand as it stands; in ReadBatch that is the value from the previous pass,
      // because parameter 100 is read afterwards.
      b = SensorFrequencyUtil.AdjustBeamType(detectedSensor.DetectedUnitType, detectedSensor.DetectedDBM, detectedSensor.DetectedFreqBand, detectedSensor.DetectedAntenna, detectedSensor.SoftwareInfo.configuration);
      detectedSensor.DetectedAntenna = b;

      if (tisf == null)
        return;

      // The assigned sensor key is tried first and the sensor's own key second; if neither is
      // valid in tisf, only the detected values are updated.
      var key = detectedSensor.AssignedSensorKey;
      if (!tisf.validSensorKey(key))
      {
        key = detectedSensor.Key;
        if (!tisf.validSensorKey(key))
          return;
      }

      var ss = tisf.Sensors[key];

      if (tisf.Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
      {
        ss.DBM = detectedSensor.DetectedDBM;
        detectedSensor.DBM = detectedSensor.DetectedDBM;
        detectedSensor.FreqBand = detectedSensor.DetectedFreqBand;
      }
    }

    /// <summary>
    /// Only in discovery mode: switches configured sensors and TMIBs on or off to follow what was
    /// detected and whether it is dead.
    /// </summary>
    private void CheckTopology()
    {
      if (DetectedSensors == null || DetectedTMIBs == null || Master?.settings == null)
        return;

      if (tisf.IsDiscoveryMode)
      {
        // Sensor activity is adjusted only when more than one sensor is allowed.
        if (Master.settings.TISFConfiguration.MaxSensorNumber > 1)
        {
          foreach (var ds in DetectedSensors.Values.ToList())
          {
            ds.IsActive = !ds.ErrorStates.HasFlag(DeviceErrorStates.IsDead);
            // The activity is written to the configured sensor under the assigned key if that key
            // is valid, else under the sensor's own key.
            if (tisf.validSensorKey(ds.AssignedSensorKey))
              tisf.Sensors[ds.AssignedSensorKey].IsActive = ds.IsActive;
            else if (tisf.validSensorKey(ds.Key))
              tisf.Sensors[ds.Key].IsActive = ds.IsActive;
          }

          foreach (var sensor in tisf.Sensors.Values.ToList())
          {
            // Configured sensors that no detected sensor refers to by key or assigned key are
            // switched off.
            if(!DetectedSensors.Values.Any(a => a.Key == sensor.Key || a.AssignedSensorKey == sensor.Key))
              sensor.IsActive = false;
          }
        }

        foreach (var tm in DetectedTMIBs.Values.ToList())
        {
          if (tm.IsMoxa) //moxa cell are always online and can not be detected anyway, avoid switching off by status change
            continue;

          tm.IsActive = !tm.ErrorStates.HasFlag(DeviceErrorStates.IsDead);
          if (tisf.TMIBs.ContainsKey(tm.Key))
            tisf.TMIBs[tm.Key].IsActive = tm.IsActive;
        }

        // Real TMIBs without a detected counterpart are switched off, and each one's state,
        // changed or not, is passed to the TMIB select control.
        foreach (var tmib in tisf.RealTMIBs.ToList())
        {
          if (!DetectedTMIBs.Values.Any(a => a.Key == tmib.Key))
            tmib.IsActive = false;

          Master.TMIBProxyManager.TMIBSelectCtrl.SetTMIBActive(tmib.Key, tmib.IsActive);
        }
      }
    }

    /// <summary>
    /// Sets or clears the UnsupportedFeatures error on detected sensors and TMIBs. UseForPlanning
    /// is only set to false here, never back to true.
    /// </summary>
    private void CheckUnsupportedFeatures()
    {
      foreach (var sensor in DetectedSensors.Values)
      {
        // Sensors without an assigned antenna keep their current error state.
        if (sensor.DetectedAntenna == SensorBeamTypes.NOT_ASSIGNED)
          continue;

        var unsupportedFeatures = !TMEMConfiguratorSettings.IsSupportedBeamType(sensor.DetectedAntenna);
        sensor.SetErrorState(unsupportedFeatures, DeviceErrorStates.UnsupportedFeatures);
        if (unsupportedFeatures)
          sensor.UseForPlanning = false;
      }

      foreach (var tmib in DetectedTMIBs.Values)
      {
        if (tmib.TMIBStatus.FirmwareVersion < 100) //old versions should be reported differently
          continue;

        bool hasAssignedIncompatibleSensor = false;
        // Only assigned sensors that are found by GUID and have completed detection are checked;
        // the search stops at the first incompatible one.
        foreach (var guid in tmib.AssignedSensors)
        {
          var sensor = DetectedSensors.Values.FirstOrDefault(a => a.GUID == guid);
          if (sensor == null || !sensor.IsDetectionComplete)
            continue;

          hasAssignedIncompatibleSensor = hasAssignedIncompatibleSensor ||
                                          !TMIB_STATUS_TAG.IsCompatibleToSensor(tmib.DetectedUnitType,
                                                      sensor.DetectedUnitType,
                                                      tmib.TMIBStatus.FirmwareVersion, sensor.SoftwareInfo.IsSMV2);
          if (hasAssignedIncompatibleSensor)
            break;
        }

        // A TMIB detected as not a client must support server mode; an undefined client state is
        // not counted.
        var incorrectConfiguredTMIB = tmib.DetectedIsClient.IsDefined && !tmib.DetectedIsClient && !tmib.TMIBStatus.supportsServerMode();
        var unsupportedFeatures = hasAssignedIncompatibleSensor || incorrectConfiguredTMIB || !tmib.TMIBStatus.isRelay64Version;
        tmib.SetErrorState(unsupportedFeatures, DeviceErrorStates.UnsupportedFeatures);
        if (unsupportedFeatures)
          tmib.UseForPlanning = false;
      }
    }

    /// <summary>
    /// Logs the incomplete-detection message from AutoDetectValidator when
    /// ThreadUtils.TimeoutOccured reports 15000 ms since lastLogTick. The interval restarts even
    /// when the message is empty and nothing is written.
    /// </summary>
    private void LogDetectionStatus()
    {
      if(!ThreadUtils.TimeoutOccured(lastLogTick, 15000))
        return;

      var message = AutoDetectValidator.CheckForIncompleteDetection(DetectedSensors, DetectedTMIBs, true);
      if (!string.IsNullOrEmpty(message))
        LogFileManager.Log(message);

      lastLogTick = Environment.TickCount;
    }

    /// <summary>
    /// Reads the bootloader flag for the device's connection type rather than for the device
    /// itself: TMIBs always use the Ethernet state and sensors the type given by the topology. A
    /// type without an entry in DeviceStates counts as not in bootloader.
    /// </summary>
    private bool ConnectionInBootloader(DetectedDevice detectedDevice)
    {
      var devType = CommunicationHelper.DeviceType.UNDEFINED;
      if (detectedDevice is DetectedTMIB)
        devType = CommunicationHelper.DeviceType.ETHERNET;
      else
        devType = tisf.Topology.getSensorDevType(detectedDevice.Key);

      if (ComHelper.DeviceStates.ContainsKey(devType))
      {
        var state = ComHelper.DeviceStates[devType];

        return state.HasFlag(ConnectionState.Bootloader);
      }
      return false;
    }

    /// <summary>
    /// Runs ResetDevicesAsync once more on the thread pool after the work loop has ended.
    /// </summary>
    protected override async Task WorkFinishedAsync()
    {
      await Task.Run(() =>
      {
        ResetDevicesAsync();
      });
    }

    /// <summary>
    /// Drops the collection references before base disposal; the methods here that test them for
    /// null then return without doing anything.
    /// </summary>
    protected override void Dispose(bool dispoing)
    {
      DetectedSensors = null;
      DetectedTMIBs = null;

      base.Dispose(dispoing);
    }
  }
}
