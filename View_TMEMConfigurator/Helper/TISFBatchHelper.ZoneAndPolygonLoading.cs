/*
 * Loads measurement zone and polygon configuration from the sensors in phases. A Fill or PreFill
 * step reads counts that arrived earlier and queues UAT parameter requests, and a later GetValues
 * step copies the answers into the SensorCompleteData objects. Zones use parameters 3018 and 3019,
 * and polygons use 303, 304 and 305, plus 2009 for SMv3 flags. The polygon steps run in the order
 * PreFill, Fill, GetValues, with the queued requests answered between steps, because each step
 * reads values the previous one queued and Fill sizes the lists that GetValues walks.
 * UpdateHWParameter_PolygonStatus separately queries polygon status for each active sensor, pushes
 * the results to Master and resets the data of every affected sensor.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Generic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.Sensor3DPosition;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using MessageType = SmartFrame.Modules.View.SMSCommand.MessageType;
using PolygonStatusType = SmartFrame.Basic.CANSpec.SensorParameter.PolygonStatusType;
using SmartFrame.Modules.View.RALBETOCommand.Batch;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        #region load/save zone settings
        /// <summary>
        /// Reads the point count of each zone (3018, sub 0), which must already have been received,
        /// and grows the zone's PointList by that many empty points. It then queues requests for
        /// the zone width (3018, sub 4) and for x and y of every point (3019, sub 0 and 1). A
        /// missing count aborts with an exception naming the sensor. Example: a zone reporting 4
        /// points gets 4 placeholders and 8 point requests, and GetValues later walks exactly these
        /// placeholders.
        /// </summary>
        private void loadMeasureZoneSettingsV3_Fill(DeviceProxy proxy, SensorCompleteData scd)
        {
            IDeviceSWInfo swInfo = proxy.SWInfo();
            // Without software info no interface ID can be derived, so nothing is queued.
            if (swInfo == null) return;

            var ss = scd.sensorSettings;
            int sensorkey = ss.SensorID;
            int bus = scd.bus;
            int maxNumberPoints = 0;
            object val = 0;

            // One batch object is shared by all zones of this sensor and is passed to
            // AddDeviceBatch after each zone's entries are appended.
            var batch = new DeviceBatch(swInfo);

            // Abruf des Status jeder Zone
            for (int j = 0; j < scd.ZoneSettings.Count; j++)
            {
                var zone = scd.ZoneSettings[j] as ZoneSettings;
                if (!BatchHelper.GetReceivedUATParameterValue(bus, sensorkey, 3018, 0, ref val, (ushort)j, 0, swInfo,
                   fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value))
                {
                    throw new Exception(string.Format(Resources.err_CorruptedZoneStructure, ss.HMIName));
                }

                // The same count drives both the placeholder list and the number of point
                // requests, so the two stay equal.
                int maxPoints = Convert.ToInt32(val);
                maxNumberPoints = maxPoints;
                for (int i = 0; i < maxPoints; i++)
                {
                    zone.PointList.Add(new PointF());
                }

                // Zone angefordert...
                batch.AddUATEntry(3018, 4, 0f, MessageType.Status, (ushort)j, 0,
                    false, 0, (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                // Punkte der Zonen anfordern...
                for (int i = 0; i < maxNumberPoints; i++)
                {
                    batch.AddUATEntry(3019, 0, 0f, MessageType.Status, (ushort)j, (ushort)i,
                        false, 0, (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                    batch.AddUATEntry(3019, 1, 0f, MessageType.Status, (ushort)j, (ushort)i,
                        false, 0, (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                }

                BatchHelper.AddDeviceBatch(batch);
            }
        }
        /// <summary>
        /// Second zone phase: copies the answers to the requests queued by
        /// loadMeasureZoneSettingsV3_Fill into each zone. The width is overwritten only when it was
        /// received. Points are taken into world coordinates through the sensor's azimuth and
        /// position, unless the sensor already reports global coordinates.
        /// </summary>
        private void loadMeasureZoneSettingsV3_GetValues(DeviceProxy proxy, SensorCompleteData scd)
        {
            IDeviceSWInfo swInfo = proxy.SWInfo();
            if (swInfo == null) return;

            var ss = scd.sensorSettings;
            // Null means the points are stored as received. Otherwise this transform, built from
            // the azimuth and mounting position, maps sensor-local points through OrgToTarget.
            Trafo4Param trafo = (DeviceProxyUtil.UseGlobalCoordinates(ss)) ? null : new Trafo4Param(1, ss.Azimuth, ss.Position.X, ss.Position.Y, false);
            int sensorkey = ss.SensorID;
            int bus = scd.bus;
            object val = 0;

            // Zonenkoordinaten zuweisen
            for (int j = 0; j < scd.ZoneSettings.Count; j++)
            {
                ZoneSettings zone = scd.ZoneSettings[j] as ZoneSettings;

                if (BatchHelper.GetReceivedUATParameterValue(bus, sensorkey, 3018, 4, ref val, (ushort)j, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value))
                {
                    zone.Width = Convert.ToSingle(val);
                }
                // The bound is the placeholder count added in the Fill phase, one entry per
                // requested point.
                for (int i = 0; i < zone.PointList.Count; i++)
                {
                    // NaN marks a coordinate that was not received, since 0 would be a valid
                    // position.
                    float fx = float.NaN;
                    float fy = float.NaN;
                    if (BatchHelper.GetReceivedUATParameterValue(bus, sensorkey, 3019, 0, ref val, (ushort)j, (ushort)i, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value))
                    {
                        fx = Convert.ToSingle(val);
                    }
                    if (BatchHelper.GetReceivedUATParameterValue(bus, sensorkey, 3019, 1, ref val, (ushort)j, (ushort)i, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value))
                    {
                        fy = Convert.ToSingle(val);
                    }

                    // Any missing coordinate discards the whole zone. A warning names the sensor
                    // and zone index, the slot in ZoneSettings becomes null, and the remaining
                    // points are skipped, so readers of ZoneSettings have to cope with null
                    // entries.
                    if (float.IsNaN(fx) || float.IsNaN(fy))
                    {
                        SmartFrame.App.Manager.ErrorManager.Warning(
                            string.Format(Resources.err_InvalidZoneData, ss.HMIName, j));
                        scd.ZoneSettings[j] = null;
                        break;
                    }

                    // Example: with global coordinates a received (12.5, 3.0) is stored unchanged;
                    // otherwise it passes through the transform and is converted back to PointF.
                    zone.PointList[i] = (trafo == null)
                        ? new PointF(fx, fy)
                        : (PointF)PointCalc.getPointF(trafo.OrgToTarget(new System.Windows.Point(fx, fy)));
                } // End for(int i = 0...
            } // End for(int j = 0...
        }

        /// <summary>
        /// Commits through the V2 implementation and returns its string unchanged.
        /// </summary>
        private string loadMeasureZoneSettingsV3_CommitValues(DeviceProxy proxy, SensorCompleteData scd, SensorCompleteData scdLoad)
        {
            return loadMeasureZoneSettingsV2_CommitValues(proxy, scd, scdLoad);
        }
        #endregion

        #region PolygonStatus

        /// <summary>
        /// Frage nach Polygonstatus...
        /// </summary>
        public void UpdateHWParameter_PolygonStatus()
        {
            // Alle neuen Anfragen im Dictionary sammeln, dann geht das Setzen schneller...
            var stats = new Dictionary<StatusRequest, int>();

            // Geht jeden Sensor einzeln durch
            var ss = Master.settings.TISF.Sensors.Values;
            // Only active sensors whose proxy reports polygon V2 support or is SMv3 get a request,
            // built from the query bits not yet initialized.
            foreach (var s in ss)
            {
                // Ist der Sensor reserviert?
                if (!s.IsActive)
                    continue;

                // Ist der Sensor adressierbar?
                var proxy = Master.GetDeviceProxy(s.Key);

                bool usesUAT = false;
                // SMv3 devices are treated as UAT devices and qualify even without polygon V2
                // support.
                if (DeviceProxyUtil.IsSMv3(proxy))
                {
                    usesUAT = true;
                }

                // The null-conditional chain makes a missing proxy or polygon status count as
                // unsupported, unless IsSMv3 has already set usesUAT.
                if (proxy?.PolygonStatus()?.SupportsPolygonsV2 == true || usesUAT == true)
                {
                    IDeviceSWInfo swInfo = proxy.SWInfo();

                    if (swInfo != null)
                    {
                        // Schon gültige Parameter Suchen, die von einer früheren Anfrage noch vorhanden sind
                        ulong queryMaskPolygonStatus = CalcUtil.ResetMask(
                            ulong.MaxValue,
                            proxy.GetMaskOfInitializedQueries(InterpretationTypes.ClassSpecificParameter));
                        // If all ClassSpecificParameter queries are already initialized, this
                        // sensor needs no request.
                        if (queryMaskPolygonStatus == 0)
                            continue;

                        // GetRequests turns the single PolygonStatus template into concrete status
                        // requests for this device's user interface; a null or empty result adds
                        // nothing.
                        var limPolygonStatus = SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.GetRequests(
                            Master,
                            swInfo, new[]
                            {
                                new SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.RequestTemplate(
                                    InterpretationTypes.PolygonStatus,
                                    queryMaskPolygonStatus,
                                    (InterfaceID)((IVersionDevice) swInfo).UserIfcID.Value,
                                    0)
                            });

                        // Und eintragen, welches Gerät diesen Request Befragt...
                        if (limPolygonStatus != null && limPolygonStatus.Any())
                        {
                            foreach (var lim in limPolygonStatus)
                            {
                                // Each request is mapped to its sensor so the results can be
                                // routed back. Because the key is the request object, a request
                                // returned for two sensors keeps only the last sensor.
                                stats[lim] = s.Key;
                            }
                        }
                    }
                }
            }

            // All collected requests are sent in one call with the values 2000, 500 and -1 and
            // this helper. On false, no results are applied and no sensor data is reset.
            if (!Master.StatusHelper.UpdateRequests(stats.Keys, 2 * 1000L, 500L, -1L, this))
            {
                return;
            }

            // Senversionsdaten eintragen...
            var keys = new List<int>();

            // Each result is written to Master under its sensor key with the mask it was requested
            // with. keys gathers every affected sensor once, even when that sensor had several
            // requests.
            foreach (var kvp in stats)
            {
                Master.Update(kvp.Value, kvp.Key.Result, kvp.Key.Mask);
                if (!keys.Contains(kvp.Value))
                    keys.Add(kvp.Value);
            }

            // Sensordaten von allen betroffenen Sensoren runtersetzen...
            foreach (int key in keys)
            {
                Master.resetSensorLoadData(key);
                Master.resetSensorData(key);
            }
        }

        #endregion

        #region Polygon Settings
        /// <summary>
        /// First polygon step: queues the overall status (303, sub 0) and, for each polygon the
        /// cached status marks active, its point count (304, sub 0). It proceeds only when sensor
        /// data exists, which requires the proxy to be null or SMv2, and only when software info
        /// exists and the device supports polygons V2 or is SMv3. loadPolygonSettings_Fill reads
        /// the point counts queued here.
        /// </summary>
        public void loadPolygonSettings_PreFill(int sensorKey)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            SensorCompleteData scd = (proxy == null || DeviceProxyUtil.IsSMv2(proxy))
                ? TMEMControl.getSensorData(sensorKey)
                : null;

            if (scd == null)
                return;

            bool usesUAT = false;
            if (DeviceProxyUtil.IsSMv3(proxy))
            {
                usesUAT = true;
            }

            IDeviceSWInfo swInfo = proxy.SWInfo();
            if (swInfo == null) return;
            // A missing polygon status is replaced by a new tag, so later member access does not
            // hit null; whether anything is queued then depends on usesUAT and the tag's defaults.
            POLYGON_STATUS_TAG psStatus = proxy.PolygonStatus() ?? new POLYGON_STATUS_TAG();

            if (psStatus?.SupportsPolygonsV2 != true && usesUAT != true)
                return;

            int key = scd.sensorSettings.SensorID;
            int bus = scd.bus;

            BatchHelper.AddUATToBatch(
                    bus, key, 303,
                    0, 0, MessageType.Status,
                    0, 0, swInfo,
                    fromVersion: 0,
                    ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

            // Jetzt resultat von PolygonStatus auswerten
            for (int i = 0; i < psStatus.MaxNumber; i++)
            {
                // Status may hold fewer entries than MaxNumber, and indices beyond it are treated
                // like inactive polygons.
                if (i < psStatus.Status.Count && psStatus.Status[i] != PolygonStatusType.Inactive)
                {
                    BatchHelper.AddUATToBatch(
                        bus, key, 304,
                        0, 0, MessageType.Status,
                        (ushort)i, 0, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                }
            }
        }

        /// <summary>
        /// Second polygon step: rebuilds scd.polygons with one fresh PolygonSettings per possible
        /// sensor polygon, so the list index equals the sensor polygon index. For each active
        /// polygon with at least three points it queues the limits, flags and every point. Example:
        /// MaxNumber 4 with only polygon 2 active and 5 points gives 4 entries, of which only entry
        /// 2 gets 5 placeholders and 10 point requests.
        /// </summary>
        public void loadPolygonSettings_Fill(int sensorKey)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            // Unlike the PreFill step, this works on the load data from getSensorLoadData.
            SensorCompleteData scd = (proxy == null || DeviceProxyUtil.IsSMv2(proxy))
                ? TMEMControl.getSensorLoadData(sensorKey)
                : null;

            if (scd == null)
                return;

            bool usesUAT = false;
            if (DeviceProxyUtil.IsSMv3(proxy))
            {
                usesUAT = true;
            }

            IDeviceSWInfo swInfo = proxy.SWInfo();
            if (swInfo == null) return;
            POLYGON_STATUS_TAG psStatus = proxy.PolygonStatus() ?? new POLYGON_STATUS_TAG();

            if (psStatus?.SupportsPolygonsV2 != true && usesUAT != true)
                return;

            int key = scd.sensorSettings.SensorID;
            int bus = scd.bus;
            object value = 0;

            // Lese den Polygonstatus Anfangs vom Sensor in scd.polygons aus
            loadSensorPolygonSettings_Fill(sensorKey);

            // Polygonsettings aus Sensor lesen, Polygonstatus wurde aus Sensor schon bestimmmt
            int maxPolygons = Convert.ToInt32(psStatus.MaxNumber);
            // A sensor reporting no polygons returns before the Clear, so its existing polygon
            // list is left as it is.
            if (maxPolygons == 0)
                return;

            scd.polygons.Clear();

            // Jetzt resultat von PolygonStatus auswerten
            for (int i = 0; i < maxPolygons; i++)
            {
                var polygonsettings = new PolygonSettings();

                scd.polygons.Add(polygonsettings);

                if (i >= psStatus.Status.Count || psStatus.Status[i] == PolygonStatusType.Inactive)
                    continue;

                // Anzahl der Punkte anfordern
                int maxPointsOnPolygon = 0;
                // The count was queued in loadPolygonSettings_PreFill. If it did not arrive it
                // stays 0, and the polygon keeps an empty PointList.
                if (BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 0, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value))
                {
                    maxPointsOnPolygon = Convert.ToInt32(value);
                }

                // Wenn keine Punkte, dann weitermachen...
                if (maxPointsOnPolygon <= 2)
                    continue;



                // Sub-parameters 1 to 7 of 304 are queued for both device types. GetValues reads 1
                // as the sensor-side index, 2 to 5 as the x and y (or heading) limits, and 7 as
                // track flags.
                BatchHelper.AddUATToBatch(
                    bus, key, 304,
                    1, 0, MessageType.Status,
                    (ushort)i, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                BatchHelper.AddUATToBatch(
                    bus, key, 304,
                    2, 0f, MessageType.Status,
                    (ushort)i, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                BatchHelper.AddUATToBatch(
                    bus, key, 304,
                    3, 0f, MessageType.Status,
                    (ushort)i, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                BatchHelper.AddUATToBatch(
                    bus, key, 304,
                    4, 0f, MessageType.Status,
                    (ushort)i, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                BatchHelper.AddUATToBatch(
                    bus, key, 304,
                    5, 0f, MessageType.Status,
                    (ushort)i, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                BatchHelper.AddUATToBatch(
                    bus, key, 304,
                    6, 0, MessageType.Status,
                    (ushort)i, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                BatchHelper.AddUATToBatch(
                    bus, key, 304,
                    7, 0, MessageType.Status,
                    (ushort)i, 0, swInfo,
                    fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                // SW2 normal flags

                if (usesUAT == false)
                {
                    // SMv2 devices also report out-of-speed-range track flags and target flags as
                    // 304 sub 8 and 9, while SMv3 devices deliver radar detection flags through
                    // 2009 sub 8.
                    BatchHelper.AddUATToBatch(
                        bus, key, 304,
                        8, 0, MessageType.Status,
                        (ushort)i, 0, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                    BatchHelper.AddUATToBatch(
                        bus, key, 304,
                        9, 0, MessageType.Status,
                        (ushort)i, 0, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                }
                else
                {
                    // SW3 flags

                    BatchHelper.AddUATToBatch(
                        bus, key, 2009,
                        8, 0, MessageType.Status,
                        (ushort)i, 0, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                }

                // Each placeholder point matches one x request (305 sub 0) and one y request (305
                // sub 1), indexed by polygon and point.
                for (int j = 0; j < maxPointsOnPolygon; j++)
                {
                    polygonsettings.PointList.Add(new PointF());

                    BatchHelper.AddUATToBatch(
                        bus, key, 305,
                        0, 0f, MessageType.Status,
                        (ushort)i, (ushort)j, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);

                    BatchHelper.AddUATToBatch(
                        bus, key, 305,
                        1, 0f, MessageType.Status,
                        (ushort)i, (ushort)j, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                }
            }
        }

        /// <summary>
        /// Last polygon step: reads the answers queued by loadPolygonSettings_Fill into the
        /// placeholder polygons and converts flags between the SMv2 and SMv3 forms. It then
        /// reorders the list by the index each sensor polygon reports, dropping polygons without a
        /// valid index or with fewer than three points. Limits and flags that were not received
        /// fall back to the PolygonSettings defaults.
        /// </summary>
        public void loadPolygonSettings_GetValues(int sensorKey)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            SensorCompleteData scd = (proxy == null || DeviceProxyUtil.IsSMv2(proxy))
                ? TMEMControl.getSensorLoadData(sensorKey)
                : null;

            if (scd == null)
                return;

            bool usesUAT = false;
            if (DeviceProxyUtil.IsSMv3(proxy))
            {
                usesUAT = true;
            }

            IDeviceSWInfo swInfo = proxy.SWInfo();
            if (swInfo == null) return;
            POLYGON_STATUS_TAG psStatus = proxy.PolygonStatus() ?? new POLYGON_STATUS_TAG();

            if (psStatus?.SupportsPolygonsV2 != true && usesUAT != true)
                return;

            var ss = scd.sensorSettings;
            int key = ss.SensorID;
            int bus = scd.bus;

            // Lese den Polygonstatus Anfangs vom Sensor in scd.polygons aus
            loadSensorPolygonSettings_GetValues(sensorKey);

            object value = 0;

            // Holds, per list position, the 1-based index the sensor reports for that polygon (304
            // sub 1), or -1 when the polygon is skipped or the index was not received.
            var newIndizes = new int[scd.polygons.Count];
            // Unlike the zone transform, this is built with zero in place of the mounting
            // position, so it applies no position offset; it is used only on the speed limit
            // corners below.
            var trafo = new Trafo4Param(1, ss.Azimuth, 0, 0, false);

            for (int i = 0; i < scd.polygons.Count; i++)
            {
                var polygon = scd.polygons[i];
                newIndizes[i] = -1;

                // Jetzt resultat von PolygonStatus auswerten wenn es denn gültige Daten mit mind. 3 Punkten gibt
                if (polygon.PointList.Count <= 2 || i >= psStatus.Status.Count || psStatus.Status[i] == PolygonStatusType.Inactive)
                    continue;

                bool isvalid = BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 1, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                newIndizes[i] = (isvalid == true) ? Convert.ToInt32(value) : -1;

                // Each limit takes its PolygonSettings default when not received. A received value
                // is unboxed as float, so the answer has to arrive as a boxed float.
                double xMin = Convert.ToDouble(BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 2, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value) ? (float)value : PolygonSettings.DefaultSpeedXMin);
                double xMax = Convert.ToDouble(BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 3, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value) ? (float)value : PolygonSettings.DefaultSpeedXMax);
                double yMin = Convert.ToDouble(BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 4, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value) ? (float)value : PolygonSettings.DefaultSpeedYMin);
                double yMax = Convert.ToDouble(BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 5, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value) ? (float)value : PolygonSettings.DefaultSpeedYMax);

                // SMv2 reads three flag sets from 304 sub 7, 8 and 9 and converts them with
                // ConvertFlagsToSMv3. SMv3 reads track flags from 304 sub 7 and radar detection
                // flags from 2009 sub 8 and converts them with ConvertFlagsFromSMv3.
                if (usesUAT == false)
                {
                    // SW2

                    isvalid = BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 7, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                    polygon.PolygonTrackFlagsInSpeedRange = (isvalid == true) ? Convert.ToUInt32(value) : PolygonSettings.DefaultInSpeedTrackFlags;

                    isvalid = BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 8, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                    polygon.PolygonTrackFlagsOutOfSpeedRange = (isvalid == true) ? Convert.ToUInt32(value) : PolygonSettings.DefaultOutSpeedTrackFlags;

                    isvalid = BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 9, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                    polygon.PolygonTargetFlags = (isvalid == true) ? Convert.ToUInt32(value) : PolygonSettings.DefaultTargetFlags;
                  
                    // Convert SW2 versions
                    TISFBatchHelper.PolygonVersionConverter.ConvertFlagsToSMv3(polygon);
                }
                else
                {
                    // SW3

                    isvalid = BatchHelper.GetReceivedUATParameterValue(bus, key, 304, 7, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                    polygon.PolygonTrackFlagsInSpeedRangeSMv3 = (isvalid == true) ? Convert.ToUInt32(value) : PolygonSettings.DefaultTrackFlagsSMv3;

                    isvalid = BatchHelper.GetReceivedUATParameterValue(bus, key, 2009, 8, ref value, (ushort)i, 0, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value);
                    polygon.PolygonRadarDetectionFlagsSMv3 = (isvalid == true) ? Convert.ToUInt32(value) : PolygonSettings.DefaultRadarDetectionFlagsSMv3;
                
                    // Convert SW3 versions
                    TISFBatchHelper.PolygonVersionConverter.ConvertFlagsFromSMv3(polygon);
                }

                // Only SMv2 sensors with global coordinates get their limits rotated. A rotated
                // rectangle is no longer axis aligned, so all four corners go through TargetToOrg
                // and their bounding box becomes the new range. Example: transformed corners
                // (3,1), (-2,4), (5,-1) and (0,2) give x from -2 to 5 and y from -1 to 4.
                if (usesUAT == false && DeviceProxyUtil.UseGlobalCoordinates(ss))
                {
                    var limitCoordinates = new[]
                    {
                        new System.Windows.Point(xMin, yMin),
                        new System.Windows.Point(xMin, yMax),
                        new System.Windows.Point(xMax, yMin),
                        new System.Windows.Point(xMax, yMax)
                    };

                    // The start values are the opposite extremes, so the first corner sets all
                    // four bounds.
                    xMin = yMin = double.MaxValue;
                    xMax = yMax = double.MinValue;

                    foreach (var item in limitCoordinates)
                    {
                        var wald = trafo.TargetToOrg(item);

                        xMin = Math.Min(xMin, wald.X);
                        yMin = Math.Min(yMin, wald.Y);
                        xMax = Math.Max(xMax, wald.X);
                        yMax = Math.Max(yMax, wald.Y);
                    }
                }

                polygon.XSpeedMin = Convert.ToSingle(xMin);
                polygon.XSpeedMax = Convert.ToSingle(xMax);

                // For SMv3 the second pair of limits (304 sub 4 and 5) is stored as the heading
                // range; for SMv2 it is stored as the y speed range.
                if (usesUAT == true)
                {
                    polygon.HeadingMin = Convert.ToSingle(yMin);
                    polygon.HeadingMax = Convert.ToSingle(yMax);
                }
                else
                {
                    polygon.YSpeedMin = Convert.ToSingle(yMin);
                    polygon.YSpeedMax = Convert.ToSingle(yMax);
                }

                // These are declared outside the point loop, so a coordinate that was not received
                // keeps the value from the previous point, or 0 for the first point.
                float fx = 0f;
                float fy = 0f;

                for (int j = 0; j < polygon.PointList.Count; j++)
                {
                    if (BatchHelper.GetReceivedUATParameterValue(bus, key, 305, 0, ref value, (ushort)i, (ushort)j, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value))
                    {
                        fx = Convert.ToSingle(value);
                    }
                    if (BatchHelper.GetReceivedUATParameterValue(bus, key, 305, 1, ref value, (ushort)i, (ushort)j, swInfo, fromVersion: 0, ifcID: (InterfaceID)((IVersionDevice)swInfo).UserIfcID.Value))
                    {
                        fy = Convert.ToSingle(value);
                    }

                    polygon.PointList[j] = new PointF(fx, fy);
                }

                // With sensor-local coordinates the points are handed to WorldPositionFromSensor
                // together with the sensor settings; with global coordinates they stay as
                // received.
                if (!DeviceProxyUtil.UseGlobalCoordinates(ss))
                {
                    TISFSettings.WorldPositionFromSensor(scd.sensorSettings, polygon.PointList);
                }

                TISFSettings.PolygonTypeOfData(polygon);
                // The polygon records the sensor it was read from.
                polygon.Sensors.Add(sensorKey);
            }

            // Sortieren entsprechen PolygonIndizies vom Sensor
            var rgsettings = new PolygonSettings[newIndizes.Length];
            // Places each read polygon in slot idx-1 of its sensor-reported index. Indices have to
            // lie between 1 and the list length, and a repeated index lets the later polygon
            // overwrite the earlier one. Example: newIndizes [-1, 2, 1] puts list entry 2 in slot
            // 0 and entry 1 in slot 1, while entry 0 is dropped.
            int nr = 0;
            foreach (int idx in newIndizes)
            {
                if (idx != -1 && scd.polygons.Count > nr)
                    rgsettings[idx - 1] = scd.polygons[nr];
                nr++;
            }

            // Löschen der bisherigen Polygondaten
            scd.polygons.Clear();

            // neu einsortieren entsprechend PolygonStatus..
            for (int i = 0; i < rgsettings.Length; i++)
            {
                // Empty slots, from skipped polygons or unused indices, are left out, so the
                // rebuilt list is compact and in sensor index order.
                if (rgsettings[i] != null)
                    scd.polygons.Add(rgsettings[i]);
            }

            // Invalide Polygone verwerfen
            for (int i = scd.polygons.Count - 1; i >= 0; i--)
            {
                // Removing from the end keeps RemoveAt from shifting entries that are still to be
                // checked.
                if (scd.polygons[i].PointList.Count < 3)
                    scd.polygons.RemoveAt(i);
            }
        }
        #endregion
    }
}
