/*
 * Edits the TISF configuration (polygons, triggers, statistics and cameras), keeps lane coverage
 * states and relay displays current, and keeps the local camera list in step with the shared
 * CamManager. Add and remove methods follow one pattern: validate keys, update the dictionary and
 * the cross-references held by sensors and zones, raise "IsNew" or "IsRemoving", invalidate the
 * affected renderer, then call settings.BackupTISF. Relay data arriving from the sensor feeds goes
 * through populateRelayInfo, which updates the trigger renderer, raises a command event and fills
 * the relay matrix. Camera callbacks from CamManager share the inSubscriberCall flag, so calls
 * this instance makes back into the manager are not handled again here.
 */
using Newtonsoft.Json;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.HW.MoxaOnCell;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  public partial class View_TMEMConfigurator : Modules.View.TargetDraw.View_TargetDraw, IDeviceFoster, ISettingsLoader, IOriginator<TISFSettings>, IViewTMEMConfigurator, Generics.Manager.ICamSubscriber, Generics.Manager.ICamStatusInfoSubscriber, IWizardMaster
  {
    /// <summary>
    /// A null lane re-checks every lane, and a null sensor uses every active sensor. A lane gets
    /// Assigned when any checked sensor covers it directly, AuxilaryOnly when it is covered only as
    /// an auxiliary lane, and Unassigned otherwise; Assigned wins over AuxilaryOnly.
    /// </summary>
    public void UpdateLaneAssignment(LaneSettings lane, SensorSettings sensor)
    {
      IEnumerable<LaneSettings> lanesToCheck;
      if (lane != null)
        lanesToCheck = new List<LaneSettings>()
        {
          lane
        };
      else
        lanesToCheck = tisf.Lanes.Values;
      IEnumerable<SensorSettings> sensorsToCheck;
      if (sensor != null)
        sensorsToCheck = new List<SensorSettings>()
        {
          sensor
        };
      else
        sensorsToCheck = tisf.Sensors.Values.Where(a => a.IsActive);
      List<LaneSettings> coveredLanes = new List<LaneSettings>();
      List<LaneSettings> coveredAuxLanes = new List<LaneSettings>();
      foreach (SensorSettings sensorSettings in sensorsToCheck)
      {
        SensorCompleteData sensorData = form.MDXControl.getSensorData(sensorSettings.Key);
        SPLINE_STATUS_TAG splineStatus = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SplineStatus(GetDeviceProxy(sensorSettings.Key));
        // If no spline status is available, the auxiliary lane lookup falls back to 8 as the
        // maximum number.
        List<LaneSettings> auxLanes = sensorData.getAuxLanes(settings.TISF, Convert.ToInt32(splineStatus?.MaxNumber ?? 8U));
        coveredLanes.AddRange(sensorData.lanes);
        coveredAuxLanes.AddRange(auxLanes);
      }
      List<LaneSettings> distinctLanes = coveredLanes.Distinct().ToList();
      List<LaneSettings> distinctAuxLanes = coveredAuxLanes.Distinct().ToList();
      foreach (LaneSettings laneSettings in lanesToCheck)
      {
        // Seeds missing keys with Unassigned, so a lane that stays uncovered is not counted as a
        // change and is not redrawn.
        if (!LaneAssignments.ContainsKey(laneSettings.Key))
          LaneAssignments[laneSettings.Key] = LaneAssignment.Unassigned;
        LaneAssignment laneAssignment = LaneAssignment.Unassigned;
        if (distinctLanes.Contains(laneSettings))
          laneAssignment = LaneAssignment.Assigned;
        else if (distinctAuxLanes.Contains(laneSettings))
          laneAssignment = LaneAssignment.AuxilaryOnly;
        // The renderer is invalidated only when the state really changes, so repeated calls with
        // the same coverage cause no redraws.
        if (laneAssignment != LaneAssignments[laneSettings.Key])
        {
          LaneAssignments[laneSettings.Key] = laneAssignment;
          form.MDXControl.lanesRenderer.Invalidate(laneSettings);
        }
      }
    }

    public void removePolygon(int Key)
    {
      TISFSettings tisf = this.form.MDXControl.Settings.TISF;
      lock (tisf.Polygons)
      {
        // An unknown key is ignored, and a removal that would leave MinPolygonNumber or fewer
        // polygons is refused, so the count never drops below that limit through this method.
        if (!tisf.validPolygonKey(Key) || tisf.Polygons.Count <= this.settings.MinPolygonNumber)
          return;
        PolygonSettings polygon = tisf.Polygons[Key];
        // Sensor links are dropped first so that no sensor keeps a key that points to a deleted
        // polygon; keys of unknown sensors are skipped.
        foreach (int sensor in polygon.Sensors)
        {
          if (tisf.validSensorKey(sensor))
            tisf.Sensors[sensor].Polygons.Remove(Key);
        }
        // "IsRemoving" is raised while the polygon is still in the dictionary, before the removal.
        tisf.NotifyPropertyChanged(polygon, "IsRemoving");
        tisf.Polygons.Remove(Key);
        this.settings.BackupTISF();
      }
    }

    public void addPolygon(PolygonSettings polygonData)
    {
      TISFSettings tisf = this.form.MDXControl.Settings.TISF;
      lock (tisf.Polygons)
      {
        // Refuses a key that already exists and refuses to grow past MaxPolygonNumber.
        if (tisf.validPolygonKey(polygonData.Key) || tisf.Polygons.Count >= this.settings.MaxPolygonNumber)
          return;
        tisf.addPolygon(polygonData);
        // The key is checked again because tisf.addPolygon may not have stored the polygon;
        // "IsNew" is raised only for a polygon that is really there.
        if (tisf.validPolygonKey(polygonData.Key))
          tisf.NotifyPropertyChanged(tisf.Polygons[polygonData.Key], "IsNew");
        this.settings.BackupTISF();
      }
    }

    public void removeTrigger(int Key)
    {
      TISFSettings tisf = this.form.MDXControl.Settings.TISF;
      lock (tisf.Trigger)
      {
        // Stays null until a valid sensor is found, so the finally block resets sensor data only
        // when a sensor was touched, including when a later step throws.
        SensorCompleteData sensorData = null;
        try
        {
          if (!tisf.validTriggerKey(Key))
            return;
          TriggerSettings triggerSettings = tisf.Trigger[Key];
          form.MDXControl.triggerRenderer.Invalidate(triggerSettings);
          form.MDXControl.triggerRenderer.ResetTriggerRelay(Key);
          if (tisf.validSensorKey(triggerSettings.Sensor))
          {
            sensorData = getSensorData(triggerSettings.Sensor);
            sensorData.sensorSettings.Triggers.Remove(Key);
            // The trigger is unlinked from its sensor (Sensor = -1) and its relay assignment is
            // released before the trigger itself is removed.
            triggerSettings.Sensor = -1;
            sensorData.delRelayAssignment(triggerSettings.TriggerPointSettings.AssignedToRelay);
          }
          if (tisf.validZoneKey(triggerSettings.MeasLine))
            tisf.Zones[triggerSettings.MeasLine].Trigger.Remove(Key);
          this.form.MDXControl.zonesRenderer.Invalidate(null);
          tisf.NotifyPropertyChanged(triggerSettings, "IsRemoving");
          tisf.Trigger.Remove(Key);
        }
        finally
        {
          if (sensorData != null)
          {
            resetSensorData(sensorData.sensorSettings.Key);
            form.MDXControl.NotifyPropertyChanged(sensorData.sensorSettings, TISFSettings.PropertySensorAttached);
          }
        }
      }
    }

    public void addTrigger(TriggerSettings triggerData)
    {
      TISFSettings tisf = this.form.MDXControl.Settings.TISF;
      // Rejects a trigger whose key already exists or whose settings tisf.validSettings does not
      // accept.
      if (tisf.validTriggerKey(triggerData.Key) || !tisf.validSettings(triggerData))
        return;
      ZoneSettings measLine = null;
      lock (tisf.Zones)
      {
        measLine = tisf.Zones[triggerData.MeasLine];
        if (measLine == null)
          return;
        // Only one trigger per sensor is allowed on a measurement line; a second trigger from the
        // same sensor on the same zone is dropped silently.
        foreach (int triggerKey in measLine.Trigger)
        {
          if (tisf.validTriggerKey(triggerKey) && tisf.Trigger[triggerKey].Sensor == triggerData.Sensor)
            return;
        }
      }
      SensorCompleteData sensorData = getSensorData(triggerData.Sensor);
      if (sensorData == null)
        return;
      // The relay assignment is reserved before the trigger object is built and stored.
      sensorData.addRelayAssignment(triggerData.TriggerPointSettings.AssignedToRelay);
      TriggerSettings triggerSettings = new TriggerSettings();
      try
      {
        // A new TriggerSettings receives a copy of triggerData through CopyTo, and that copy is
        // what gets stored.
        triggerData.CopyTo(triggerSettings);
        tisf.Trigger[triggerData.Key] = triggerSettings;
        tisf.NotifyPropertyChanged(triggerSettings, "IsNew");
        if (!sensorData.sensorSettings.Triggers.Contains(triggerData.Key))
          sensorData.sensorSettings.Triggers.Add(triggerData.Key);
        if (!measLine.Trigger.Contains(triggerData.Key))
          measLine.Trigger.Add(triggerData.Key);
        // Failures in UI notification are swallowed so that the relay activation and the backup
        // still run.
        try
        {
          this.form.MDXControl.zonesRenderer.Invalidate(null);
          form.MDXControl.NotifyPropertyChanged(sensorData.sensorSettings, TISFSettings.PropertySensorAttached);
        }
        catch
        {
        }
        tisf.ActivateBIUForSensorRelays(triggerSettings.Sensor, triggerSettings.TriggerPointSettings.AssignedToRelay);
        settings.BackupTISF();
      }
      catch
      {
        // Any other failure is reported through ErrorManager and not rethrown; the finally block
        // still resets the sensor data.
        ErrorManager.Error("Creating new Trigger object failed");
      }
      finally
      {
        resetSensorData(sensorData.sensorSettings.Key);
      }
    }

    internal void UpdateRelays(SmartFrame.Basic.CANSpec.Sensor sensor)
    {
      // Runs only when the sensor has control signals and a trigger renderer exists.
      if (sensor?.ControlSignals == null || form?.MDXControl?.triggerRenderer == null)
        return;
      // The sensor key comes from the Device_ID value; a missing value becomes -1, and the Sensor
      // lookup then decides the outcome.
      int key = Convert.ToInt32(sensor.GetValue("u4_SensorNetwork_ID", "Device_ID") ?? -1);
      SensorSettings sensorSettings = settings?.TISF?.Sensor(key, sensor.BusNr, false);
      if (sensorSettings == null)
        return;
      // This path reads both the relay assignment mask and the relay state mask from the control
      // signals and stops if either is missing.
      object assignmentValue = InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u16_relays_assignment");
      if (assignmentValue == null)
        return;
      ulong assignment = Convert.ToUInt64(Convert.ToInt64(assignmentValue));
      object relayValue = InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u16_relays");
      if (relayValue == null)
        return;
      ulong relay = Convert.ToUInt64(Convert.ToInt64(relayValue));
      populateRelayInfo(sensorSettings, relay, assignment);
    }

    /// <summary>
    /// This variant reads the relay state as two 32-bit parts and has no assignment mask.
    /// </summary>
    internal void UpdateRelaysV2(SmartFrame.Basic.CANSpec.Sensor sensor)
    {
      if (sensor?.ControlSignals == null || form?.MDXControl?.triggerRenderer == null)
        return;
      object relaysLow = sensor.GetValue("u32_relays_pt1");
      object relaysHigh = sensor.GetValue("u32_relays_pt2");
      if (relaysLow == null || relaysHigh == null)
        return;
      int key = Convert.ToInt32(sensor.GetValue("u4_SensorNetwork_ID", "Device_ID") ?? -1);
      SensorSettings sensorSettings = settings?.TISF?.Sensor(key, sensor.BusNr, false);
      if (sensorSettings == null)
        return;
      // The high part fills bits 32 to 63 and the low part bits 0 to 31, e.g. high 1 and low 2
      // give 0x0000000100000002.
      ulong relay = Convert.ToUInt64(Convert.ToUInt32(relaysHigh)) << 32 | Convert.ToUInt64(Convert.ToUInt32(relaysLow));
      populateRelayInfo(sensorSettings, relay);
    }

    /// <summary>
    /// Without an assignment mask the default ulong.MaxValue sets every bit, so every relay counts
    /// as assigned. Called by both UpdateRelays and UpdateRelaysV2.
    /// </summary>
    private void populateRelayInfo(SensorSettings s, ulong relayValue, ulong relayAssignment = ulong.MaxValue)
    {
      form.MDXControl.triggerRenderer.UpdateRelays(s.Key, relayAssignment, relayValue);
      // One DataEventArgs wrapping bitStatesOutputCommand is created once and reused; its
      // parameters are refilled for each call, relay value first and sensor key second.
      if (bitStatesOutputCommandDataEventArgs == null)
        bitStatesOutputCommandDataEventArgs = new DataEventArgs(bitStatesOutputCommand);
      bitStatesOutputCommand.Parameters.Clear();
      bitStatesOutputCommand.Parameters.Add(relayValue);
      bitStatesOutputCommand.Parameters.Add(s.Key);
      commandOutput.RaiseNewDataEvent(bitStatesOutputCommandDataEventArgs);
      //SetMatrix in any case, no matter if ComHub or not
      SetMatrix(s, relayValue, relayAssignment);
      // The ComHub matrix is refreshed in addition only when the sensor's TMIB is valid and is of
      // unit type eCOM_HUB_N32.
      if (tisf.validTMIBKey(s.TMIB))
      {
        TMIBSettings tmib = tisf.TMIBs[s.TMIB];
        if (UnitType.u8_TMIB_eCOM_HUB_N32 == tmib.UnitType)
        {
          SensorStatusProxy.UpdateComHubMatrix(tmib);
        }
      }
    }

    /// <summary>
    /// This function sets the matrix data of a TMIB/ComHub instance, such that the relays 
    /// configured by the user are marked as available, active and i16949 relays are marked as mapped
    /// </summary>
    private void SetMatrix(SensorSettings s, ulong value, ulong assignment)
    {
      // Nothing is done without a status wrapper or for sensor data that is not SMv2.
      SensorStatusWrapper sswrapper = SensorStatusProxy.getSensorStatus(s.Key);
      if (sswrapper == null)
        return;

      SensorCompleteData scd = getSensorData(s.Key);
      if (scd == null || !scd.IsSMv2)
        return;

      //get the matrix given by the wrapper class
      List<List<MappingWrapper>> matrixData = sswrapper.SensorRelays.Matrix;

      //loop thorough reported structure in the sm v 2
      for (int relay = 0; relay < 64; relay++)
      {
        // getSensorRelay maps the loop index to the i16949 relay number; a negative result marks
        // the relay as unavailable, and that number is the bit position tested in both masks.
        int i16949Relay = (scd).getSensorRelay(relay);
        bool available = 0 <= i16949Relay;
        bool assmt = 1ul == ((assignment >> i16949Relay) & 1ul);
        bool acti = 1ul == ((value >> i16949Relay) & 1ul);
        // The matrix is written on the UI thread. The values are passed as arguments, so each
        // queued call uses its own relay index and not the loop variable at the time it runs.
        // Matrix rows hold 16 relays each, e.g. relay 37 goes to row 2, column 5.
        Application.Current.Dispatcher.BeginInvoke(new Action<int, bool, bool, bool>((x, av, ass, ac) =>
        {
          matrixData[x / 16][x % 16].Available = av; //this should be the setting of the relays defined by code
          matrixData[x / 16][x % 16].Active = ac; //this should be the actual state reported by the sensor
          matrixData[x / 16][x % 16].Mapped = ass; //this should be set by the i16949 settings
        }), relay, assmt, available, acti);
      }
    }

    /// <summary>
    /// Sends the sensor settings, the target object class description and the class manager on the
    /// command output, in that order.
    /// </summary>
    internal void RegisterAtTMStatisticsViewer()
    {
      commandOutput.RaiseNewDataEvent(new DataEventArgs(settings.SensorSettings));
      commandOutput.RaiseNewDataEvent(new DataEventArgs(settings.GetTargetObjectClassDescription()));
      commandOutput.RaiseNewDataEvent(new DataEventArgs(settings.ClassManager));
    }

    internal void RaiseNewDataEvent(DataEventArgs DAE)
    {
      this.commandOutput.RaiseNewDataEvent(DAE);
    }

    public void removeStatistics(int Key)
    {
      TISFSettings tisf = form.MDXControl.Settings.TISF;
      // Removal mirrors removeTrigger: unlink the sensor (Sensor = -1), unlink the zone, raise
      // "IsRemoving", remove, and drop the display rectangle last.
      lock (tisf.Statistics)
      {
        if (!tisf.validStatisticsKey(Key))
          return;
        StatisticsSettings statisticsSettings = tisf.Statistics[Key];
        if (tisf.validSensorKey(statisticsSettings.Sensor))
        {
          SensorSettings sensorSettings = tisf.Sensors[statisticsSettings.Sensor];
          sensorSettings.Statistics.Remove(Key);
          statisticsSettings.Sensor = -1;
          form.MDXControl.NotifyPropertyChanged(sensorSettings, TISFSettings.PropertySensorAttached);
        }
        if (tisf.validZoneKey(statisticsSettings.MeasLine))
          tisf.Zones[statisticsSettings.MeasLine].Statistics.Remove(Key);
        form.MDXControl.zonesRenderer.Invalidate(null);
        tisf.NotifyPropertyChanged(statisticsSettings, "IsRemoving");
        tisf.Statistics.Remove(Key);
        form.MDXControl.statisticsRenderer.RemoveStatistcsDisplayRect(statisticsSettings);
      }
    }

    public StatisticsSettings addStatistics(StatisticsSettings statisticsData)
    {
      TISFSettings tisf = form.MDXControl.Settings.TISF;
      // Returns null, with nothing changed, when the key already exists, the sensor or zone key is
      // invalid, or the lane check in this condition matches.
      if (tisf.validStatisticsKey(statisticsData.Key) || !tisf.validSensorKey(statisticsData.Sensor) || (!tisf.validZoneKey(statisticsData.MeasLine) || tisf.validLaneKey(statisticsData.Lane)))
        return null;
      ZoneSettings zone = tisf.Zones[statisticsData.MeasLine];
      // As with triggers, each zone accepts only one statistics entry per sensor.
      foreach (int statisticsKey in zone.Statistics)
      {
        if (tisf.validStatisticsKey(statisticsKey) && tisf.Statistics[statisticsKey].Sensor == statisticsData.Sensor)
          return null;
      }
      SensorSettings sensor = tisf.Sensors[statisticsData.Sensor];
      StatisticsSettings statisticsSettings = new StatisticsSettings();
      try
      {
        // The stored object is a copy of statisticsData made with CopyTo, and that copy is
        // returned, not the argument.
        statisticsData.CopyTo(statisticsSettings);
        if (!sensor.Statistics.Contains(statisticsData.Key))
          sensor.Statistics.Add(statisticsData.Key);
        if (!zone.Statistics.Contains(statisticsData.Key))
          zone.Statistics.Add(statisticsData.Key);
        tisf.Statistics[statisticsData.Key] = statisticsSettings;
        tisf.NotifyPropertyChanged(statisticsSettings, "IsNew");
        // Errors while updating the display are ignored so the backup and the return value still
        // go through.
        try
        {
          form.MDXControl.NotifyPropertyChanged(sensor, TISFSettings.PropertySensorAttached);
          form.MDXControl.zonesRenderer.Invalidate(null);
          form.MDXControl.statisticsRenderer.AddStatistcsDisplayRect(statisticsSettings);
        }
        catch
        {
        }
        settings.BackupTISF();
        return statisticsSettings;
      }
      catch
      {
        // Any other failure is logged and returns null.
        ErrorManager.Error("Creating new Statistics object failed");
        return null;
      }
    }

    public void removeCamera(int Key)
    {
      lock (tisf.Cameras)
      {
        if (!tisf.validCameraKey(Key))
          return;
        CameraSettings cameraSettings = tisf.Cameras[Key];
        tisf.NotifyPropertyChanged(cameraSettings, "IsRemoving");
        tisf.Cameras.Remove(Key);
        settings.BackupTISF();
      }
    }

    /// <summary>
    /// Stores the given instance under its key and ignores a key that already exists, without
    /// replacing it.
    /// </summary>
    public void addCamera(CameraSettings cameraData)
    {
      lock (tisf.Cameras)
      {
        if (tisf.validCameraKey(cameraData.Key))
          return;
        tisf.Cameras[cameraData.Key] = cameraData;
        tisf.NotifyPropertyChanged(cameraData, "IsNew");
        settings.BackupTISF();
      }
    }

    public bool AddCamera(Generics.Manager.ICamSubscriber master, Generics.Manager.ICamItem camData)
    {
      // Ignores calls that come from this instance, from no master, during another subscriber
      // call, or with camera data CamManager does not accept.
      if (this.Equals(master) || master == null || (inSubscriberCall || !Generics.Manager.CamManagerUtil.IsValid(camData)))
        return false;
      try
      {
        // Set for the whole call and cleared in finally, so the CamManager calls made below cannot
        // re-enter this instance's subscriber methods.
        inSubscriberCall = true;
        CameraSettings camera = CameraSettings.Create(camData);
        if (camera == null)
          return false;
        Generics.Manager.CamManager instance = Generics.Manager.CamManager.Instance;
        CameraSettings cameraSettings = tisf.FindCamera(camData);
        // A matching camera already exists locally: with the same key, only a missing position is
        // pushed to the manager; with a different key, the manager entries are replaced with the
        // local settings.
        if (cameraSettings != null)
        {
          if (tisf.Cameras.ContainsKey(camera.Key))
          {
            if (cameraSettings.Key == camera.Key)
            {
              if (camData.PositionIfc == null)
                instance.UpdateCamera(this, cameraSettings, View_TMEMConfigurator.PositionFields);
              return true;
            }
            instance.RemoveCamera(this, camData.Key);
            instance.RemoveCamera(this, cameraSettings.Key);
            instance.AddCamera(this, cameraSettings);
            instance.AddCamera(this, this.tisf.Cameras[camData.Key]);
            return true;
          }
          instance.RemoveCamera(this, camData.Key);
          instance.RemoveCamera(this, cameraSettings.Key);
          instance.AddCamera(this, cameraSettings);
          return true;
        }
        // Without a local match but with a clashing key, the incoming camera gets the manager's
        // NextKey before it is added locally, so neither entry is overwritten.
        if (tisf.Cameras.ContainsKey(camera.Key))
        {
          camera.Key = instance.NextKey;
          instance.RemoveCamera(this, camData.Key);
          instance.AddCamera(this, camera);
          instance.AddCamera(this, this.tisf.Cameras[camData.Key]);
        }
        this.addCamera(camera);
        // When the incoming item carries no position, the local position fields are sent back to
        // the manager.
        if (camData.PositionIfc == null)
          instance.UpdateCamera(this, camera, View_TMEMConfigurator.PositionFields);
        this.NotifyPropertyChanged("AddCameraFromMaster");
        return true;
      }
      catch
      {
      }
      finally
      {
        inSubscriberCall = false;
      }
      return false;
    }

    public bool RemoveCamera(Generics.Manager.ICamSubscriber master, int key)
    {
      // Uses the same guards as AddCamera but does not set inSubscriberCall, since removeCamera
      // makes no calls back to the manager.
      if (this.Equals(master) || master == null || (inSubscriberCall || !this.tisf.Cameras.ContainsKey(key)))
        return false;
      try
      {
        this.removeCamera(key);
        this.NotifyPropertyChanged("RemoveCameraFromMaster");
        return true;
      }
      catch
      {
      }
      return false;
    }

    public bool UpdateCamera(Generics.Manager.ICamSubscriber master, Generics.Manager.ICamItem camData, params string[] fields)
    {
      if (this.Equals(master) || master == null || (inSubscriberCall || !this.tisf.Cameras.ContainsKey(camData.Key)))
        return false;
      try
      {
        inSubscriberCall = true;
        CameraSettings camera = this.tisf.Cameras[camData.Key];
        // A redraw is needed only when the position or the active flag changes and camera.Update
        // reports that something was applied.
        bool positionChanged = camData.PositionIfc != null && !camera.CameraPosition.Equals((object) camData.PositionIfc);
        bool propertyChange = positionChanged | camData.IsActive != camera.IsActive;
        bool updated = camera.Update(camData, fields);
        if (updated & propertyChange)
          this.form.MDXControl.cameraRenderer.Invalidate(camera);
        return updated;
      }
      catch
      {
      }
      finally
      {
        inSubscriberCall = false;
      }
      return false;
    }

    public bool SetIndex(Generics.Manager.ICamSubscriber master, List<int> keyOrder, int singleMode)
    {
      if (this.Equals(master) || keyOrder == null || inSubscriberCall)
        return false;
      try
      {
        inSubscriberCall = true;
        // keyOrder must have exactly as many entries as there are local cameras and contain every
        // local key; otherwise nothing changes.
        if (keyOrder.Count != tisf.Cameras.Count)
          return false;
        foreach (int key in tisf.Cameras.Keys)
        {
          if (!keyOrder.Contains(key))
            return false;
        }
        // A singleMode of 0 means no single-mode camera; any other value must be a known camera
        // key.
        if (singleMode != 0 && !tisf.Cameras.ContainsKey(singleMode))
          return false;
        this.tisf.SingleModeCamera = singleMode;
        // The position in keyOrder becomes the video channel, e.g. keyOrder [7, 3] gives camera 7
        // channel 0 and camera 3 channel 1.
        for (int index = 0; index < keyOrder.Count; ++index)
          tisf.Cameras[keyOrder[index]].VideoChannelID = index;
        return true;
      }
      catch
      {
      }
      finally
      {
        inSubscriberCall = false;
      }
      return false;
    }

    /// <summary>
    /// Orders camera keys by VideoChannelID and then by key. Unknown keys sort after known ones,
    /// and two unknown keys compare equal.
    /// </summary>
    private int CompareCamerasByOrder(int c1, int c2)
    {
      if (!tisf.Cameras.ContainsKey(c1))
        return tisf.Cameras.ContainsKey(c2) ? 1 : 0;
      if (!tisf.Cameras.ContainsKey(c2))
        return -1;
      int channelDifference = tisf.Cameras[c1].VideoChannelID - tisf.Cameras[c2].VideoChannelID;
      if (channelDifference != 0)
        return channelDifference;
      return c1 - c2;
    }

    /// <summary>
    /// Makes CamManager match the local camera list. Manager cameras with the same key and similar
    /// settings are kept and updated, every other manager channel is removed, and the remaining
    /// local cameras are added. The order is then reapplied, keeping the active index. Exceptions
    /// are swallowed.
    /// </summary>
    internal void ForceCameras()
    {
      try
      {
        int activeIndex;
        List<int> channels = Generics.Manager.CamManager.Instance.GetChannels(out activeIndex).ToList();
        List<int> keptKeys = new List<int>();
        foreach (Generics.Manager.ICamItem camera in Generics.Manager.CamManager.Instance.GetCameras())
        {
          if (tisf.Cameras.ContainsKey(camera.Key) && !keptKeys.Contains(camera.Key) && tisf.Cameras[camera.Key].IsSimilar(camera))
            keptKeys.Add(camera.Key);
        }
        foreach (int channel in channels)
        {
          if (!keptKeys.Contains(channel))
            Generics.Manager.CamManager.Instance.RemoveCamera(this, channel);
        }
        foreach (CameraSettings cameraSettings in tisf.Cameras.Values)
        {
          if (keptKeys.Contains(cameraSettings.Key))
            Generics.Manager.CamManager.Instance.UpdateCamera(this, cameraSettings);
          else
            Generics.Manager.CamManager.Instance.AddCamera(this, cameraSettings);
        }
        this.ForceCameraOrder(activeIndex);
        VideoOverlayHelper videoOverlayHelper = this.settings?.VideoOverlayHelper;
        if (videoOverlayHelper == null)
          return;
        // The overlay helper is unregistered and registered again after the camera list has been
        // rebuilt.
        Generics.Manager.CamManager.Instance.Unregister(videoOverlayHelper);
        Generics.Manager.CamManager.Instance.Register(videoOverlayHelper);
      }
      catch
      {
      }
    }

    internal void ForceCameraOrder(int singleMode)
    {
      List<int> list = tisf.Cameras.Keys.ToList();
      list.Sort(new Comparison<int>(this.CompareCamerasByOrder));
      // An active index that is not a local camera key is replaced by 0, which means no
      // single-mode camera.
      if (!list.Contains(singleMode))
        singleMode = 0;
      Generics.Manager.CamManager.Instance.SetIndex(this, list, singleMode);
    }

    public event EventHandler<Tuple<Generics.Manager.ICamItem, string, SwitchLevel>> CameraStatusUpdate;

    /// <summary>
    /// Forwards a manager status message to CameraStatusUpdate, with the master passed as sender.
    /// </summary>
    public void UpdateCameraStatus(Generics.Manager.ICamSubscriber master, Generics.Manager.ICamItem camData, string text, SwitchLevel level)
    {
      CameraStatusUpdate?.Invoke(master, new Tuple<Generics.Manager.ICamItem, string, SwitchLevel>(camData, text, level));
    }

    internal void UpdateFlagsAndInfoBox()
    {
      form?.MDXControl?.FlagsAndInfoBox?.FlagsControl?.setSensorsAndTMIBs(settings.TISF);
    }

    /// <summary>
    /// Creates the batch worker only once; later calls do nothing while an instance exists.
    /// </summary>
    private void InitializeBGW()
    {
      if (BBGW != null)
        return;

      BBGW = new BatchBackgroundWorker(this);
    }

    /// <summary>
    /// Sets the field to null after disposing, so a repeated call does nothing and InitializeBGW
    /// can create a new worker.
    /// </summary>
    private void DisposeBGW()
    {
      BBGW?.Dispose();
      BBGW = null;
    }
  }
}
