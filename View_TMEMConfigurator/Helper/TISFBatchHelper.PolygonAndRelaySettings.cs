/*
 * Builds batched device parameter writes and reads for a sensor's polygon zones and fail-safe
 * settings, and checks polygon geometry before any polygon entry is queued. sendPolygonSettings
 * loads the sensor's configured data, rejects self-intersecting polygons through
 * CheckForSelfIntersection, and disables the sensor's polygons. It then writes a bitmask of valid
 * polygon slots, queues each polygon's header values and points, and finally zeroes the point
 * count of every unused slot up to the device's maximum. The relay methods look up the sensor's
 * send or load data by key and return a formatted error string when there is none; otherwise they
 * delegate to the V2 variants, which queue entries into BatchHelper and mark each one optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.RALBETOCommand.Batch;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Sending polygon settings
        /// </summary>
        /// <param name="sensorKey"></param>
        public void sendPolygonSettings(int sensorKey)
        {
            var deviceProxy = Master.GetDeviceProxy(sensorKey);

            // SMv2 specific polygon settings
            SensorCompleteData scd = deviceProxy == null || DeviceProxyUtil.IsSMv2(deviceProxy) ? TMEMControl.getSensorData(sensorKey) : null;
            bool supportsSMv3Polygons = false;

            // scd is null when the proxy exists but is not SMv2, or when TMEMControl has no data
            // for the key; in either case the method returns without queuing anything.
            if (null == scd)
            {
                return;
            }
            // supportsSMv3Polygons changes the per-polygon values below: heading bounds replace
            // the Y speed bounds, and a different set of flag entries is written.
            if (DeviceProxyUtil.IsSMv3(deviceProxy))
            {
                supportsSMv3Polygons = true;
            }

            var swInfo = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(deviceProxy);
            // A missing polygon status falls back to a default-constructed one, so polygonSpec is
            // never null below; its MaxNumber also bounds the empty-slot loop at the end.
            var polygonSpec = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.PolygonStatus(deviceProxy) ?? new POLYGON_STATUS_TAG();
            // Sending stops here only when the status reports no V2 polygon support and the device
            // is not SMv3; either kind of support lets it continue.
            if (false==(polygonSpec?.SupportsPolygonsV2))
            {
                if (false == supportsSMv3Polygons)
                {
                    // no need to send polygons if they are not supported
                    return;
                }
            }
            // Check for invalid polygon definitions
            string error = CheckForSelfIntersection(scd.polygons);
            // Validation runs before any entry is queued, so a self-intersecting polygon aborts
            // the whole send with a message naming that polygon's key and HMI name.
            if (!String.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }

            // deviceID and busNr address every entry queued below, and swInfo supplies the
            // interface ID that is cast for each entry.
            SensorSettings sensorSettings = scd.sensorSettings;
            int deviceID = sensorSettings.SensorID;
            int busNr = scd.bus;

            // First disable the polygons
            sendSensorPolygonSettings(sensorKey, uint.MaxValue, uint.MaxValue);

            // Display warning if more polygons are configured in CM than supported by sensor  
            if (sensorSettings.Polygons.Count > scd.polygons.Count)
            {
                // Selects the configured polygon keys that have no entry with the same Key in
                // scd.polygons and maps them to their HMI names; the query is deferred and only
                // runs inside String.Join.
                var polygonsNotSend = from a in sensorSettings.Polygons where false==scd.polygons.Any(b => b.Key == a) select
                                      Master.settings.TISF.Polygons[a].HMIName;
                var   str = new StringBuilder();
                // The limits shown come from polygonSpec, which is the default-constructed status
                // when the device reported none.
                str.AppendLine(String.Format(Resources.str_SensorSupportNrPolyAndPoints, sensorSettings.HMIName, polygonSpec.MaxNumber, polygonSpec.MaxNumberOfNodes));
                str.AppendLine(Resources.str_PolyNotSendToSensor);
                str.AppendLine(String.Join(", ", polygonsNotSend));

                SmartFrame.WPF.Controls.MessageBox.Show(Master.contextOfWizard.Owner, str.ToString());
            }

            // Calculate valid polys
            uint validPolys = validatePolygons(scd.polygons);

            // set valid polygons
            BatchHelper.AddUATToBatch(busNr, deviceID, 303, 0, Convert.ToInt32(validPolys), MessageType.SET, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);

            // sTrafo carries the sensor's azimuth and position and is used for point coordinates;
            // zeroTrafo has the same azimuth with zero offsets, so the speed-range corners are
            // mapped without the sensor's position.
            var sTrafo = new Trafo4Param(1.0, Convert.ToDouble(sensorSettings.Azimuth), sensorSettings.Position.X, sensorSettings.Position.Y, false);
            var zeroTrafo = new Trafo4Param(1.0, Convert.ToDouble(sensorSettings.Azimuth), 0.0, 0.0, false);

            // Send polygon configs and points
            int i = 0;
            // i tracks the polygon slot index alongside the foreach and is sent as the first index
            // of every entry for this polygon.
            foreach (var polygon in scd.polygons)
            {
                TISFSettings.PolygonDataOfType(polygon);

                // The extremes start inverted so that the first mapped corner in the
                // global-coordinate branch sets all four bounds; the other two branches overwrite
                // all four values.
                float speedXMin = float.MaxValue;
                float speedYMin = float.MaxValue;
                float speedXMax = float.MinValue;
                float speedYMax = float.MinValue;

                // For SMv3 the Y slots carry HeadingMin and HeadingMax instead of Y speeds.
                if (supportsSMv3Polygons)
                {
                    speedXMin = polygon.XSpeedMin;
                    speedYMin = polygon.HeadingMin;
                    speedXMax = polygon.XSpeedMax;
                    speedYMax = polygon.HeadingMax;
                }
                else if (false == DeviceProxyUtil.UseGlobalCoordinates(sensorSettings))
                {
                    // Without global coordinates the speed bounds are sent exactly as configured.
                    speedXMin = polygon.XSpeedMin;
                    speedYMin = polygon.YSpeedMin;
                    speedXMax = polygon.XSpeedMax;
                    speedYMax = polygon.YSpeedMax;
                }
                else
                {
                    // Check min/max of global points
                    var testPoints = new Point[]
                    {
                        new Point(polygon.XSpeedMin, polygon.YSpeedMin),
                        new Point(polygon.XSpeedMin, polygon.YSpeedMax),
                        new Point(polygon.XSpeedMax, polygon.YSpeedMin),
                        new Point(polygon.XSpeedMax, polygon.YSpeedMax)
                    };
                    // All four corners of the configured speed box are mapped, and the
                    // axis-aligned bounding box of the results is sent, because after mapping any
                    // corner can hold an extreme.
                    foreach (var testPoint in testPoints)
                    {
                        var transyPoint = zeroTrafo.OrgToTarget(testPoint);
                        speedXMin = (float)Math.Min(speedXMin, transyPoint.X);
                        speedYMin = (float)Math.Min(speedYMin, transyPoint.Y);
                        speedXMax = (float)Math.Max(speedXMax, transyPoint.X);
                        speedYMax = (float)Math.Max(speedYMax, transyPoint.Y);
                    }
                }

                // The value written is the number of polygons from this slot to the end: with
                // three polygons, slots 0, 1 and 2 receive 3, 2 and 1.
                BatchHelper.AddUATToBatch(busNr, deviceID, 304, 1, scd.polygons.Count - i,
                    MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(busNr, deviceID, 304, 2, Convert.ToSingle(speedXMin),
                    MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(busNr, deviceID, 304, 3, Convert.ToSingle(speedXMax),
                    MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(busNr, deviceID, 304, 4, Convert.ToSingle(speedYMin),
                    MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(busNr, deviceID, 304, 5, Convert.ToSingle(speedYMax),
                    MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(busNr, deviceID, 304, 0, polygon.PointList.Count,
                    MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);  // Has to be set last in this loop, because the TMEM sets the rest of the points settings to 0 when PolygonPointCount is set
                // Non-SMv3 devices receive three flag entries in group 304. SMv3 devices receive
                // the SMv3 track flags there and the radar detection flags in the separate group
                // 2009.
                if (false == supportsSMv3Polygons)
                {
                    BatchHelper.AddUATToBatch(busNr, deviceID, 304, 7,
                        polygon.PolygonTrackFlagsInSpeedRange,
                        MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                    BatchHelper.AddUATToBatch(busNr, deviceID, 304, 8,
                        polygon.PolygonTrackFlagsOutOfSpeedRange,
                        MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                    BatchHelper.AddUATToBatch(busNr, deviceID, 304, 9, polygon.PolygonTargetFlags,
                        MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);

                }
                else
                {
                    BatchHelper.AddUATToBatch(busNr, deviceID, 304, 7,
                        polygon.PolygonTrackFlagsInSpeedRangeSMv3,
                        MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                    BatchHelper.AddUATToBatch(busNr, deviceID, 2009, 8,
                        polygon.PolygonRadarDetectionFlagsSMv3,
                        MessageType.SET, Convert.ToUInt16(i), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                }
                // Each point is written as an X entry and a Y entry, indexed by polygon slot i and
                // point index j.
                for (int j = 0; j < polygon.PointList.Count; ++j)
                {
                    var point = polygon.PointList[j];
                    var sensorPoint = PointCalc.getPoint(point);
                    // When the sensor does not use global coordinates, each point is mapped with
                    // sTrafo.TargetToOrg, which involves the sensor's position and azimuth;
                    // otherwise the point is sent as PointCalc returns it.
                    if (false==DeviceProxyUtil.UseGlobalCoordinates(sensorSettings))
                    {
                        sensorPoint = sTrafo.TargetToOrg(sensorPoint);
                    }
                    BatchHelper.AddUATToBatch(busNr, deviceID, 305, 0, Convert.ToSingle(sensorPoint.X),
                        MessageType.SET, Convert.ToUInt16(i), Convert.ToUInt16(j), swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                    BatchHelper.AddUATToBatch(busNr, deviceID, 305, 1, Convert.ToSingle(sensorPoint.Y),
                        MessageType.SET, Convert.ToUInt16(i), Convert.ToUInt16(j), swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value);
                }
                i++;
            }
            // Set empty polygons
            for (int emptyIndex = scd.polygons.Count; emptyIndex < polygonSpec.MaxNumber; ++emptyIndex)
            {
                // Slots from the sent count up to polygonSpec.MaxNumber get a point count of 0:
                // with 2 polygons and MaxNumber 8, slots 2 to 7 are cleared. When the count
                // already reaches MaxNumber, nothing is queued here.
                BatchHelper.AddUATToBatch(busNr, deviceID, 304, 0, 0, MessageType.SET, Convert.ToUInt16(emptyIndex), 0, swInfo, 0, (SMSInterfaceUtils.InterfaceID)swInfo.UserIfcID.Value); // Has to be set last in this loop, because the TMEM sets the rest of the points settings to 0 when PolygonPointCount is set
            }
        }

        /// <summary>
        /// Only the list's Count is used; validPolygonsValue turns it into the contiguous mask.
        /// </summary>
        private uint validatePolygons(List<PolygonSettings> polygons)
        {
            return validPolygonsValue(polygons.Count);
        }

        /// <summary>
        /// Counts consecutive set bits starting at bit 0 and stops at the first clear bit: 0b0111
        /// gives 3, 0b1011 gives 2, and 0xFFFFFFFF gives 32 because the shifted value reaches 0.
        /// For masks built by validPolygonsValue it recovers the original count, up to 32.
        /// </summary>
        private int nbOfPolygons(uint validPolygons)
        {
            int count = 0;

            while ((validPolygons & 1) == 1)
            {
                ++count;
                validPolygons >>= 1;
            }

            return count;
        }
        /// <summary>
        /// Sets the lowest NbOfPolygons bits: 3 gives 0b111 = 7, and zero or a negative count gives
        /// 0. From 32 upward, C# takes the shift count modulo 32, so only bits that are already set
        /// are repeated and the result stays 0xFFFFFFFF.
        /// </summary>
        public static uint validPolygonsValue(int NbOfPolygons)
        {
            uint value = 0;
            for (int i = 0; i < NbOfPolygons; i++)
            {
                value |= 1u << i;
            }
            return value;
        }

        /// <summary>
        /// Returns the formatted error for the first polygon whose edges cross, or null when none
        /// do. Null entries and polygons with fewer than four points are skipped, since a triangle
        /// has no pair of non-adjacent edges. The private overload returns true for a polygon
        /// without a crossing.
        /// </summary>
        public static string CheckForSelfIntersection(ICollection<PolygonSettings> polygons)
        {
            foreach (var polygon in polygons)
            {
                if (null != polygon && polygon.PointList.Count >= 4 && !CheckForSelfIntersection(polygon))
                {
                    return String.Format(SmartFrameConfigurator.Properties.Resources.errorPolygonSelfIntersection, polygon.Key, polygon.HMIName);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true when no two non-adjacent edges intersect, and false at the first crossing.
        /// Edge n joins point n to n+1, and the closing edge joins the last point to point 0. For
        /// four points the checks are edge 0-1 against edge 2-3, and edge 1-2 against edge 3-0, the
        /// only non-adjacent pairs. At least four points are needed: with three, inner starts on
        /// the closing edge, which shares point 0 with edge 0-1, and that shared endpoint would
        /// count as a crossing.
        /// </summary>
        private static bool CheckForSelfIntersection(PolygonSettings ps)
        {
            // Check all edges (n and n+1), skip the neighbors (for n+2 also the last edge with the first), no inner loop
            int countPoints = ps.PointList.Count;
            for (int n = 0; n < countPoints - 2; ++n)
            {
                // For outer loop skip the last edge for n = 0
                int inner = n + 2;
                while (inner < countPoints)
                {
                    int innerNext = (inner + 1) == countPoints ? 0 : (inner + 1);
                    if (CheckLineSegmentIntersection(ps.PointList[n].X, ps.PointList[n].Y, ps.PointList[n + 1].X, ps.PointList[n + 1].Y,
                        ps.PointList[inner].X, ps.PointList[inner].Y, ps.PointList[innerNext].X, ps.PointList[innerNext].Y))
                    {
                        return false;
                    }
                    ++inner;
                    // After the increment, inner points at the closing edge, which shares point 0
                    // with edge 0-1, so the extra step moves it to countPoints and ends the inner
                    // loop for n = 0.
                    if (0 == n && inner == (countPoints - 1))
                    {
                        // Also skip the last edge in the inner loop for n = 0
                        ++inner;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Solves both segments in parametric form: uA is the position of the crossing along the
        /// first segment and uB along the second, each 0 at the start point and 1 at the end.
        /// Example: (0,0)-(2,2) against (0,2)-(2,0) gives a denominator of -8 and numerators of -4,
        /// so uA = uB = 0.5, the midpoint. Touching endpoints count as intersecting because the
        /// bounds are inclusive.
        /// </summary>
        private static bool CheckLineSegmentIntersection(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
        {
            // Calculate the direction of the lines
            float uA = ((x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3)) / ((y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1));
            // For parallel segments the shared denominator is 0. Float division then yields
            // infinity or NaN, and both fail the range test, so parallel and collinear segments
            // are reported as not intersecting.
            float uB = ((x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3)) / ((y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1));

            // If uA and uB are between 0-1, lines are colliding
            if (uA >= 0 && uA <= 1 && uB >= 0 && uB <= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the plain relay send before the fail-safe send. The fail-safe message comes first
        /// in the result, followed by a space and the plain message when that one is not blank.
        /// Item2 of the send data is passed as the sensor data and Item1 as the software info.
        /// </summary>
        public string sendAllRelaySettings(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (null == sendData)
            {
                // A missing entry for the key yields a message naming the sensor by the default
                // prefix followed by the key, instead of an exception.
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            string strOk = sendRelaySettingsV2(sendData.Item2, sendData.Item1);
            return sendFSRelaySettingsV2(sendData.Item2, sendData.Item1) + (!string.IsNullOrWhiteSpace(strOk) ? " " : string.Empty) + strOk;
        }

        /// <summary>
        /// Uses the same ordering and joining as sendAllRelaySettings, but queues read requests
        /// built from the send data.
        /// </summary>
        public string loadAllRelaySettings_Fill(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (null == sendData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            string strOk = loadRelaySettingsV2_Fill(sendData.Item2, sendData.Item1);
            return loadFSRelaySettingsV2_Fill(sendData.Item2, sendData.Item1) + (!string.IsNullOrWhiteSpace(strOk) ? " " : string.Empty) + strOk;
        }

        /// <summary>
        /// Reads values through the load data: its Item3 is passed as the sensor data and its Item1
        /// as the software info.
        /// </summary>
        public string loadAllRelaySettings_GetValues(int sensorKey)
        {
            var loadData = TMEMControl.getHWSensorLoadData(sensorKey);
            if (null == loadData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            string strOk = loadRelaySettingsV2_GetValues(loadData.Item3, loadData.Item1);
            return loadFSRelaySettingsV2_GetValues(loadData.Item3, loadData.Item1) + (!string.IsNullOrWhiteSpace(strOk) ? " " : string.Empty) + strOk;
        }

        /// <summary>
        /// The single-variant methods below share one pattern: fetch the send or load data by key,
        /// return the invalid-device message when it is null, and otherwise return the V2 method's
        /// message.
        /// </summary>
        public string sendRelaySettings(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (null == sendData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            return sendRelaySettingsV2(sendData.Item2, sendData.Item1);
        }

        public string loadRelaySettings_Fill(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (null == sendData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            return loadRelaySettingsV2_Fill(sendData.Item2, sendData.Item1);
        }

        public string loadRelaySettings_GetValues(int sensorKey)
        {
            var loadData = TMEMControl.getHWSensorLoadData(sensorKey);
            if (null == loadData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            return loadRelaySettingsV2_GetValues(loadData.Item3, loadData.Item1);
        }

        public string sendFSRelaySettings(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (null == sendData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            return sendFSRelaySettingsV2(sendData.Item2, sendData.Item1);
        }

        public string loadFSRelaySettings_Fill(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (null == sendData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            return loadFSRelaySettingsV2_Fill(sendData.Item2, sendData.Item1);
        }

        public string loadFSRelaySettings_GetValues(int sensorKey)
        {
            var loadData = TMEMControl.getHWSensorLoadData(sensorKey);
            if (null == loadData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            return loadFSRelaySettingsV2_GetValues(loadData.Item3, loadData.Item1);
        }

        /// <summary>
        /// The mask is passed unchanged to sendTestRelayV2 together with the sensor data.
        /// </summary>
        public string sendTestRelay(int sensorKey, ulong mask)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (null == sendData)
            {
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey.ToString());
            }

            return sendTestRelayV2(sendData.Item2, mask);
        }

        public string sendRelaySettingsV2(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            // Removed relays
            return string.Empty;
        }

        public string loadRelaySettingsV2_Fill(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            // Removed relays
            return string.Empty;
        }

        public string loadRelaySettingsV2_GetValues(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            // Removed relays
            return string.Empty;
        }

        /// <summary>
        /// Queues the fail-safe settings as one device batch of SET entries, then marks each entry
        /// optional by bus, device, group and index; the method always returns an empty string.
        /// </summary>
        public string sendFSRelaySettingsV2(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            var sensorSettings = scd.sensorSettings;

            // Splits OutputsActiveFS into its lower and upper 32 bits: for the 64-bit value
            // 0x0000000100000003, the low half is 3 and the high half is 1.
            uint faliSafeLow = (uint)((sensorSettings.OutputsActiveFS >> 0) & 0xFFFFFFFF);
            uint faliSafeHigh = (uint)((sensorSettings.OutputsActiveFS >> 32) & 0xFFFFFFFF);

            var ctlr = new DeviceBatch(SWInfo);
            ctlr.AddUATEntry(3017, 22, sensorSettings.FSMode, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 24, faliSafeLow, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 25, faliSafeHigh, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 31, sensorSettings.FSHysteresis, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 30, sensorSettings.FSInterferenceThreshold, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 32, sensorSettings.FSInterferenceDelay, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 33, sensorSettings.FSBlindDelay, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3052, 2, sensorSettings.FSRainThreshold, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            // FSRain2Threshold is cast to float, and loadFSRelaySettingsV2_Fill likewise requests
            // this entry with a float.
            ctlr.AddUATEntry(2000, 389, (float)sensorSettings.FSRain2Threshold, MessageType.SET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            BatchHelper.AddDeviceBatch(ctlr);

            // Every entry queued above is registered as optional. This list must stay in step with
            // those entries and with the read list in loadFSRelaySettingsV2_Fill.
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 22);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 24);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 25);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 31);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 30);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 32);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 33);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3052, 2);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 2000, 389);

            return string.Empty;
        }

        /// <summary>
        /// Queues GET requests for the same nine entries that sendFSRelaySettingsV2 writes, in the
        /// same order and with zero placeholder values, then marks each one optional; the method
        /// always returns an empty string.
        /// </summary>
        public string loadFSRelaySettingsV2_Fill(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            var ctlr = new DeviceBatch(SWInfo);
            ctlr.AddUATEntry(3017, 22, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 24, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 25, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 31, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 30, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 32, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3017, 33, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            ctlr.AddUATEntry(3052, 2, 0, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            // Passes 0f rather than 0, so this request carries a float value, as the send method
            // does for this entry.
            ctlr.AddUATEntry(2000, 389, 0f, MessageType.GET, 0, 0, true, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            BatchHelper.AddDeviceBatch(ctlr);

            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 22);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 24);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 25);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 31);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 30);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 32);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3017, 33);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 3052, 2);
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 2000, 389);

            return string.Empty;
        }
    }
}
