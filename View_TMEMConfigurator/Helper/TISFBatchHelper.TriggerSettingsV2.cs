/*
 * Moves per-zone trigger settings between the configurator's TriggerSettings model and device
 * parameter group 3018, using the zone index as the sub-index of every entry. The write path,
 * sendTriggerSettingsV2, builds one DeviceBatch of ParameterWrite entries for all zones and hands
 * it to BatchHelper. Loading runs in stages: PreFill, Fill, GetValues (queues ParameterRead
 * entries for the same parameters) and CommitValues. CommitValues turns the values BatchHelper has
 * received into new, updated or removed triggers in tisf.Trigger. The two paths use mirrored
 * conversions: speeds are divided or multiplied by 3.6, pulse times scaled by 1000, and the
 * reference point passes through the same coordinate transform.
 */
using System;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMConfigurator;
using System.Windows;
using SmartFrame.Basic;
using SmartFrame.Generic;
using System.Linq;
using SmartFrame.Modules.View.RALBETOCommand.Batch;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        #region helper functions

        /// <summary>
        /// Several predefined apps collapse onto one device application: the three custom variants
        /// all become Custom, and both presence variants become PresenceDetection. Any value not
        /// listed returns None, the same value written for a disabled zone.
        /// </summary>
        static TriggerApplications getV2App ( PredefinedTriggerApps SMV1App )
        {
            switch (SMV1App)
            {
                case PredefinedTriggerApps.CustomExit:
                case PredefinedTriggerApps.CustomWithSpeedFilter: 
                case PredefinedTriggerApps.FullCustom: return TriggerApplications.Custom;
                case PredefinedTriggerApps.ETA: return TriggerApplications.ETA;
                case PredefinedTriggerApps.PresenceDetection: 
                case PredefinedTriggerApps.FullDetection_EntrySurveillance: return TriggerApplications.PresenceDetection;
                case PredefinedTriggerApps.QueueLengthMeasurement: return TriggerApplications.QueueLength;
                case PredefinedTriggerApps.SpeedTrigger: return TriggerApplications.SpeedTrigger;
                case PredefinedTriggerApps.WrongDirection: return TriggerApplications.WrongDirection;
            }
            return TriggerApplications.None;
        }

        /// <summary>
        /// Not an exact inverse of getV2App: Custom always comes back as FullCustom, so CustomExit
        /// and CustomWithSpeedFilter do not survive a write and read. FullDetection becomes
        /// PresenceDetection, and every unlisted value, None included, falls back to FullCustom.
        /// </summary>
        static PredefinedTriggerApps getPredefinedApp ( TriggerApplications SMV2App )
        {
            switch (SMV2App)
            {
                case TriggerApplications.Custom: return PredefinedTriggerApps.FullCustom;
                case TriggerApplications.ETA: return PredefinedTriggerApps.ETA;
                case TriggerApplications.PresenceDetection:
                case TriggerApplications.FullDetection: return PredefinedTriggerApps.PresenceDetection;
                case TriggerApplications.QueueLength: return PredefinedTriggerApps.QueueLengthMeasurement;
                case TriggerApplications.SpeedTrigger: return PredefinedTriggerApps.SpeedTrigger;
                case TriggerApplications.WrongDirection: return PredefinedTriggerApps.WrongDirection;
            }
            return PredefinedTriggerApps.FullCustom;
        }

        /// <summary>
        /// Scales by 10 and truncates toward zero, e.g. 2.57 gives 25 and -2.57 gives -25.
        /// </summary>
        private int toBackInt ( float f )
        {
            return (int)(10f * f);
        }

        /// <summary>
        /// Same scaling for doubles: 1.99 gives 19, because the cast drops the fraction instead of
        /// rounding.
        /// </summary>
        private int toBackInt ( double f )
        {
            return (int)(10d * f);
        }

        #endregion
        #region sendTriggerSettingsV2

        /// <summary>
        /// Sensor-level trigger settings are sent first and unconditionally, even when the early
        /// returns below then skip every zone entry.
        /// </summary>
        public void sendTriggerSettingsV2 ( SensorCompleteData scd )
        {
            SensorSettings ss = scd.sensorSettings;
            sendSensorTriggerSettingsV2(scd);
            // With no triggers on the sensor, no zone parameter is written at all, not even the
            // None application.
            if (ss.Triggers.Count == 0) { return; }
            IDeviceSWInfo DevInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            if (DevInfo == null) { return; }
            // t stays null when the sensor uses global coordinates. Otherwise it is built from the
            // sensor's azimuth and position, and TargetToOrg moves points into the sensor's own
            // frame.
            Generic.Trafo4Param t = (DeviceProxyUtil.UseGlobalCoordinates(ss)) ? null : new Generic.Trafo4Param(1, ss.Azimuth, ss.Position.X, ss.Position.Y, false);
            SensorObjectClassMapping classmapping = Master.settings.ClassManager.getMapping(ss.Key);
            // If the sensor has no class mapping, its used classes are initialised and the lookup
            // repeated. The mapping can still be null, which the ?. on the class-bits entry
            // handles.
            if (classmapping == null) { Master.settings.InitUsedClasses(ss.Key); classmapping = Master.settings.ClassManager.getMapping(ss.Key); }
            DeviceBatch batch = new DeviceBatch(DevInfo);
            // z is both the list index and the device sub-index. A list entry that is not a
            // ZoneSettings is skipped but still uses up its index, so device zone numbers follow
            // list positions.
            for (int z = 0; z < scd.ZoneSettings.Count; z++)
            {
                ZoneSettings zs = scd.ZoneSettings[z] as ZoneSettings; if (zs == null) { continue; }
                TriggerSettings ts = scd.getTrigger(tisf, -1, z);
                // && binds tighter than ||, so the queue-length test is one combined condition. A
                // zone with no trigger, a negative relay, or a queue-length app on a sensor that
                // cannot set it gets only parameter 1 = None.
                if ( ts == null || ts.TriggerPointSettings.AssignedToRelay < 0 || PredefinedTriggerApps.QueueLengthMeasurement == ts.TriggerPointSettings.PredefinedTriggerApp && !TMEMControl.CanSetQueueLengthApp(ss.Key))
                { batch.AddUATEntry(3018, 1, Convert.ToUInt16(TriggerApplications.None), MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value); }
                else
                {
                    TriggerPointSettings tps = ts.TriggerPointSettings;
                    // The configurator's relay index is translated to the sensor's relay. A
                    // negative result skips the zone completely, so nothing is written for it, not
                    // even None.
                    int relay = scd.getSensorRelay(tps.AssignedToRelay);
                    if ( relay < 0 ) { continue; }
                    TriggerApplications mode = getV2App(tps.PredefinedTriggerApp);
                    batch.AddUATEntry(3018, 1, Convert.ToUInt16(mode), MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    // Only the class part of the combined bits is sent, remapped by EmbeddedMap,
                    // or 0 when there is no mapping. The bits must fit 0..65535 or
                    // Convert.ToUInt16 throws OverflowException.
                    batch.AddUATEntry(3018, 11, classmapping?.EmbeddedMap(Convert.ToUInt16(TriggerPointSettings.GetClassesBits(tps.GetObjectClassAndTriggerAppBits()))) ?? 0, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    batch.AddUATEntry(3018, 2, Convert.ToUInt16(relay), MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    // Only Custom and ETA zones carry time offsets and a reference point.
                    if ( tps.isCustomOrETA )
                    {
                        batch.AddUATEntry(3018, 7, tps.TimeOffsetMin, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                        batch.AddUATEntry(3018, 8, tps.TimeOffsetMax, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);

                        // The reference point is the zone's first node, so the zone needs at least
                        // one node or the [0] index throws.
                        Point pointref = zs.getNodes(tisf, Master.settings.TISFConfiguration)[0];
                        if ( t != null ) { pointref = t.TargetToOrg(pointref); }
                        batch.AddUATEntry(3018, 5, pointref.X, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                        batch.AddUATEntry(3018, 6, pointref.Y, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    }
                    // For queue length, parameter 10 carries QueueMaxSpeed unscaled, while other
                    // apps put SpeedMax/3.6 there. The load path reads 10 back the same way for
                    // each case.
                    if (PredefinedTriggerApps.QueueLengthMeasurement == tps.PredefinedTriggerApp)
                    {
                        batch.AddUATEntry(3018, 20, ts.TriggerPointSettings.QueueMinLength, MessageType.ParameterWrite, (ushort) z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                        batch.AddUATEntry(3018, 10, tps.QueueMaxSpeed, MessageType.ParameterWrite, (ushort) z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    }
                    else
                    {
                        // Wrong-direction zones get their two extra limits, then fall through to
                        // the normal speed entries below.
                        if (PredefinedTriggerApps.WrongDirection == tps.PredefinedTriggerApp)
                        {
                            batch.AddUATEntry(3018, 18, tps.WDMinMileage, MessageType.ParameterWrite, (ushort) z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                            batch.AddUATEntry(3018, 19, tps.WDMaxHeadingDifference, MessageType.ParameterWrite, (ushort) z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                        }
                        // Speeds are stored in km/h and sent in m/s, e.g. 50 km/h is sent as about
                        // 13.89.
                        batch.AddUATEntry(3018, 9, tps.SpeedMin/3.6f, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                        batch.AddUATEntry(3018, 10, tps.SpeedMax/3.6f, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    }


                    // Every curve type other than HoldingPulse is sent as 1. The load path maps
                    // any non-zero value to MultiPulse, so other curve types come back as
                    // MultiPulse.
                    batch.AddUATEntry(3018, 14, (ts.RelayPulseSettings.PulseCurveType != RelayPulseSettings.PulseCurveTypes.HoldingPulse) ? 1 : 0, MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    // Seconds become whole milliseconds, rounded down, e.g. a delay of 1.2345 s is
                    // sent as 1234.
                    batch.AddUATEntry(3018, 17, Convert.ToInt32(Math.Floor(ts.RelayPulseSettings.Delay * 1000)), MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    // Pulse duration is sent for every curve type, but the load path only takes it
                    // back for MultiPulse.
                    batch.AddUATEntry(3018, 15, Convert.ToInt32(Math.Floor(ts.RelayPulseSettings.PulseDuration * 1000)), MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                    batch.AddUATEntry(3018, 16, Convert.ToInt32(Math.Floor(ts.RelayPulseSettings.Extension * 1000)), MessageType.ParameterWrite, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                }
            }
            // All zone entries of this sensor are queued together as one batch.
            BatchHelper.AddDeviceBatch(batch);
        }

        #endregion
        #region loadTriggerSettingsV2

        /// <summary>
        /// Does nothing; the load sequence goes on with Fill, GetValues and CommitValues.
        /// </summary>
        public void loadTriggerSettingsV2_PreFill ( SensorCompleteData scd )
        {
        }

        /// <summary>
        /// Fill only delegates to the sensor-level step; zone parameters are requested in
        /// GetValues.
        /// </summary>
        public void loadTriggerSettingsV2_Fill ( SensorCompleteData scd )
        {
            loadSensorTriggerSettingsV2_Fill(scd);
        }

        /// <summary>
        /// The guard here is ActiveTriggerFeatures, not the trigger count used when sending. Each
        /// zone gets a read for every parameter the write path can send, whatever its application,
        /// so CommitValues can decide afterwards which values apply.
        /// </summary>
        public void loadTriggerSettingsV2_GetValues ( SensorCompleteData scd )
        {
            SensorSettings ss = scd.sensorSettings;
            loadSensorTriggerSettingsV2_GetValues(scd);
            if ( (int)ss.ActiveTriggerFeatures == 0 ) { return; }
            IDeviceSWInfo DevInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            if (DevInfo == null) { return; }
            DeviceBatch batch = new DeviceBatch(DevInfo);
            for (int z = 0; z < scd.ZoneSettings.Count; z++)
            {
                ZoneSettings zs = scd.ZoneSettings[z] as ZoneSettings; if (zs == null) { continue; }
                // The value argument of a read entry is 0 or 0f and differs per parameter,
                // matching the kind of value sent for that parameter on write.
                batch.AddUATEntry(3018, 1, 0, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 11, 0, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 2, 0, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 9, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 10, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 18, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 19, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 7, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 8, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 5, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 6, 0f, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 14, 0, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 17, 0, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 15, 0, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                batch.AddUATEntry(3018, 16, 0, MessageType.ParameterRead, (ushort)z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value);
                // Parameter 20 is only requested from sensors that can run the queue-length
                // application.
                if (TMEMControl.CanSetQueueLengthApp(ss.Key))
                {
                    batch.AddUATEntry ( 3018, 20, 0f, MessageType.ParameterRead, (ushort) z, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value );
                }
            }

            BatchHelper.AddDeviceBatch(batch);
            // Parameter 20 is passed to DefineOptionalParameter for this bus and device;
            // CommitValues keeps the default QueueMinLength when no value for it is received.
            BatchHelper.DefineOptionalParameter(DevInfo.BusNr, DevInfo.DeviceID, 3018, 20);
        }

        /// <summary>
        /// scd supplies the sensor settings and scdLoad the zones to walk. Each zone ends in one of
        /// three outcomes: its trigger is removed, a new trigger is added, or the existing one
        /// takes over the loaded values. The result is always an empty string.
        /// </summary>
        public string loadTriggerSettingsV2_CommitValues ( SensorCompleteData scd, SensorCompleteData scdLoad )
        {
            // The trigger lookup, the choice of a new key and the add or remove calls all run
            // under this lock, so other code locking tisf.Trigger cannot interleave with them.
            lock (tisf.Trigger)
            {
                SensorSettings ss = scd.sensorSettings;
                if ((int)ss.ActiveTriggerFeatures == 0) { return string.Empty; }
                SensorObjectClassMapping classmapping = Master.settings.ClassManager.getMapping(ss.Key);
                if (classmapping == null) { Master.settings.InitUsedClasses(ss.Key); classmapping = Master.settings.ClassManager.getMapping(ss.Key); }
                IDeviceSWInfo DevInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
                if (DevInfo == null) { return string.Empty; }
                object readval = null;
                for (int z = 0; z < scdLoad.ZoneSettings.Count; z++)
                {
                    ZoneSettings zs = scdLoad.ZoneSettings[z] as ZoneSettings; if (zs == null) { continue; }
                    TriggerSettings ts = null;
                    // The zone's trigger is the first valid key whose trigger belongs to this
                    // sensor; triggers of other sensors on the same zone are left untouched.
                    foreach (int key in zs.Trigger)
                    {
                        if (!tisf.validTriggerKey(key)) { continue; }
                        if (tisf.Trigger[key].Sensor != ss.Key) { continue; }
                        ts = tisf.Trigger[key];
                        break;
                    }

                    TriggerSettings tsN = new TriggerSettings();
                    TriggerPointSettings tps = tsN.TriggerPointSettings;
                    // If parameter 1 was not received, the value 0 is cast and compared as the
                    // application.
                    TriggerApplications auswahl = (TriggerApplications)(BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 1, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToInt32(readval) : 0);
                    // A None application removes this sensor's trigger for the zone, if there is
                    // one, and skips the rest of the zone.
                    if (auswahl == TriggerApplications.None)
                    {
                        if ( ts != null ) { Master.removeTrigger(ts.Key); }
                        continue;
                    }
                    tps.PredefinedTriggerApp = getPredefinedApp(auswahl);
                    int classesbits = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 11, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToInt32(readval) : 0);
                    // Received class bits are mapped back through VirtualMap, or used raw when
                    // there is no mapping; a negative value makes Convert.ToUInt16 throw.
                    tps.VehicleClassesBits = classmapping?.VirtualMap(Convert.ToUInt16(classesbits)) ?? classesbits;
                    tps.BitsToVehicleClassList(TriggerPointSettings.GetPersistanceBitsClasses(tps.VehicleClassesBits));
                    // The received relay is clamped to 0..64, e.g. 70 becomes 64 and -3 becomes 0;
                    // a missing value gives 0. It is stored as received, with no
                    // sensor-to-configurator translation.
                    tps.AssignedToRelay = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 2, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Math.Min(64, Math.Max(0, Convert.ToInt32(readval))) : 0);

                    
                    // Mirrors the write path: queue-length zones read parameter 10 unscaled as
                    // QueueMaxSpeed. Any value that is not received keeps the default of the new
                    // TriggerPointSettings.
                    if (PredefinedTriggerApps.QueueLengthMeasurement == tsN.TriggerPointSettings.PredefinedTriggerApp)
                    {
                        tps.QueueMinLength =
                            BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 20,
                                ref readval, (ushort) z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID) DevInfo.UserIfcID.Value)
                                ? Convert.ToSingle(readval)
                                : tps.QueueMinLength;
                        tps.QueueMaxSpeed =
                            BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 10,
                                ref readval, (ushort) z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID) DevInfo.UserIfcID.Value)
                                ? Convert.ToSingle(readval)
                                : tps.QueueMaxSpeed;
                    } else {
                        // m/s back to km/h, e.g. 13.89 received gives about 50.
                        tps.SpeedMin = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 9, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToSingle(readval) * 3.6f : tps.SpeedMin);
                        tps.SpeedMax = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 10, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToSingle(readval) * 3.6f : tps.SpeedMax);
                    }
                    // These fields are not transmitted, so they are reset: direction 1, range
                    // offset 0, and time offsets 0 unless the app is Custom or ETA.
                    tps.SpeedDir = 1;
                    tps.RangeOffsetMin = 0.0f;
                    tps.TimeOffsetMax = tps.TimeOffsetMin = 0;
                    if (tps.isCustomOrETA)
                    {
                        tps.TimeOffsetMin = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 7, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToSingle(readval) : 0);
                        tps.TimeOffsetMax = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 8, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToSingle(readval) : 0);
                        // Zone nodes come in the configurator's frame and must be moved into the
                        // sensor frame before they can be compared with the received reference
                        // point.
                        Point[] npV1 = zs.getNodes(tisf, Master.settings.TISFConfiguration);
                        // The reference point arrives in the sensor frame, so the nodes are moved
                        // into the same frame as on write.
                        Generic.Trafo4Param t = (DeviceProxyUtil.UseGlobalCoordinates(ss)) ? null : new Generic.Trafo4Param(1, ss.Azimuth, ss.Position.X, ss.Position.Y, false);
                        if ( t != null ) { npV1 = npV1.Select(p => t.TargetToOrg(p)).ToArray(); }
                        // Only zones whose polyline is longer than 0.25 use the reference point;
                        // shorter ones keep RangeOffsetMin at 0.
                        double npLen = VectorCalc.getLength(npV1);
                        if (npLen > 0.25)
                        {
                            bool readx = BatchHelper.GetReceivedUATParameterValue ( DevInfo.BusNr, DevInfo.DeviceID, 3018, 5, ref readval, (ushort) z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID) DevInfo.UserIfcID.Value );
                            double refx = (readx ? Convert.ToDouble ( readval ) : npV1[0].X);
                            // The non-short-circuit & still queries parameter 6 when x is missing,
                            // but ready is then false, so both coordinates are needed.
                            bool ready = readx & BatchHelper.GetReceivedUATParameterValue( DevInfo.BusNr, DevInfo.DeviceID, 3018, 6, ref readval, (ushort) z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID) DevInfo.UserIfcID.Value );
                            double refy = (ready ? Convert.ToDouble ( readval ) : npV1[0].Y);
                            // The range offset is the point's fractional position along the
                            // polyline times its length, e.g. a factor of 0.4 on a 20-long zone
                            // gives 8.
                            if ( ready )
                            {
                                tps.RangeOffsetMin = Convert.ToSingle ( VectorCalc.factorPointOnSegment ( new Point ( refx, refy ), npV1 ) * npLen );
                            }
                        }
                    }
                    // Wrong-direction limits are read for every application; values that are not
                    // received keep the new settings' defaults.
                    tps.WDMinMileage = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 18, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToSingle(readval) : tps.WDMinMileage);
                    tps.WDMaxHeadingDifference = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 19, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? Convert.ToSingle(readval) : tps.WDMaxHeadingDifference);
                    // 0 gives HoldingPulse and any other value gives MultiPulse; a missing value
                    // also gives HoldingPulse.
                    tsN.RelayPulseSettings.PulseCurveType = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 14, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? (Convert.ToInt32(readval) == 0 ? RelayPulseSettings.PulseCurveTypes.HoldingPulse : RelayPulseSettings.PulseCurveTypes.MultiPulse) : RelayPulseSettings.PulseCurveTypes.HoldingPulse);
                    // Milliseconds back to seconds, e.g. 250 gives 0.25; a missing value gives 0.
                    tsN.RelayPulseSettings.Delay = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 17, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? (Convert.ToInt32(readval))/1000f : 0f);
                    tsN.RelayPulseSettings.Extension = (BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 16, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value) ? (Convert.ToInt32(readval))/1000f : 0f);
                    // Because of &&, parameter 15 is only looked up for MultiPulse; every other
                    // case gives a duration of 0.
                    tsN.RelayPulseSettings.PulseDuration = (tsN.RelayPulseSettings.PulseCurveType == RelayPulseSettings.PulseCurveTypes.MultiPulse && BatchHelper.GetReceivedUATParameterValue(DevInfo.BusNr, DevInfo.DeviceID, 3018, 15, ref readval, (ushort)z, 0, DevInfo, 0, (SMSInterfaceUtils.InterfaceID)DevInfo.UserIfcID.Value)) ? (Convert.ToInt32(readval))/1000f : 0f;

                    // Without an existing trigger a new one is created under the next free key,
                    // bound to this sensor and zone with lane -1. Otherwise takeoverLoadedTPS
                    // merges the loaded point settings into the existing trigger.
                    if ( ts == null)
                    {
                        tsN.Key = TISFSettings.findNextKey ( tisf.Trigger.Keys );
                        tsN.Sensor = ss.Key;
                        tsN.Lane = -1;
                        tsN.MeasLine = zs.Key;
                        Master.addTrigger(tsN);
                    } else
                    {
                        takeoverLoadedTPS ( ts.TriggerPointSettings, tps );
                        // The existing trigger takes the RelayPulseSettings object of tsN itself,
                        // not a field-by-field copy.
                        ts.RelayPulseSettings = tsN.RelayPulseSettings;
                    }
                }

                // No error text is ever produced; every early exit also returns an empty string.
                return string.Empty;
            }
        }

        #endregion
    }
}
