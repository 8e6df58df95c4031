/*
 * Converts sensors, lanes, measuring lines, triggers and statistics between the TISF tables and
 * the per-sensor TMConfigurator settings, in both directions. Sensors are copied into TISF, lanes
 * are turned into sensor-relative Lane objects, and TMConfigurator lanes, measuring lines,
 * triggers and statistics are fed back through the addExt* methods. Each addExt* method first
 * looks for a matching entry and otherwise stores the item under the next free key of its
 * dictionary. Lane positions are translated with SensorRelPositionFromWorld and
 * WorldPositionFromSensor, and lane offsets with CalculatedLaneCache. CheckConvertMeasurementZones
 * and CheckConvertTrigger rework loaded data, nesting locks as Trigger, Statistics, Zones, Lanes
 * and as Sensors, Trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.WPF.Controls;
using PointF = System.Drawing.PointF;
using Point = System.Windows.Point;
using Property = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public partial class TISFSettings : BaseSettingsSerializable, ICompareSettings<TISFSettings, CompareTISFResult>
    {
        /// <summary>
        /// collect the currently applied MappingMatrices (TS1 and TS2) of all Sensors
        /// </summary>
        /// <returns></returns>
        Dictionary<SensorSettings, Tuple<MappingMatrix, MappingMatrix>> getOrgRelayMapping()
        {
            // The dictionary is keyed by the SensorSettings object. Each value pairs the TS1 and
            // TS2 matrices assigned to that sensor at the time of the call.
            var mappingMatrices = new Dictionary<SensorSettings, Tuple<MappingMatrix, MappingMatrix>>();
            // The Sensors lock keeps the sensor table from changing while its values are
            // enumerated.
            lock (Sensors)
            {
                foreach (SensorSettings s in Sensors.Values)
                    mappingMatrices[s] = new Tuple<MappingMatrix, MappingMatrix>(s.MappingMatrixTS1, s.MappingMatrixTS2);
            }
            return mappingMatrices;
        }

        private static SpecificSensorSettings getSensor(SensorSettings s, TISFSettings tisf)
        {
            if (s == null)
                return null;
            // A null sensor yields null, so callers have to test the result.
            var sss = new SpecificSensorSettings();
            sss.Key = s.Key;
            sss.SensorID = s.SensorID;
            sss.CoProcessorID = s.CoProcessorID;
            sss.SensorNr = s.SensorNr;
            sss.RelayMappingGPIO = s.RelayMappingGPIO;
            sss.RelayMappingSDLC = s.RelayMappingSDLC;
            // A TMIB of -1 stands for no connected sensor, and the list is then left empty. The
            // reverse getSensor reads the first list entry back into TMIB.
            if (s.TMIB != -1)
            {
                sss.ConnectedSensors.Add(s.TMIB);
            }
            // The bus number comes from the TISF topology, not from the sensor itself.
            sss.BusNr = tisf.Bus(s);
            // World X and Y map to the network position. Z becomes the height twice: as a float,
            // and as an int truncated toward zero, so Z = 5.8 gives SensorHeightF 5.8 and
            // SensorHeight 5.
            sss.SensorNetworkSettings.XPos = Convert.ToSingle(s.Position.X);
            sss.SensorNetworkSettings.YPos = Convert.ToSingle(s.Position.Y);
            sss.SensorNetworkSettings.XOri = s.Angle;
            sss.AlignmentSettings.SensorHeightF = Convert.ToSingle(s.Position.Z);
            sss.AlignmentSettings.SensorHeight = (int)s.Position.Z;
            // Alignment is always written as 0 here. The sensor's Angle goes to XOri.
            sss.AlignmentSettings.Alignment = 0f;
            sss.AlignmentSettings.Elevation = s.Elevation;
            sss.AlignmentSettings.Roll = s.Roll;
            sss.AlignmentSettings.AntennaType = s.SensorType;
            sss.EthernetSettings.DeviceIP = s.NetworkAddress;
            // Target address and port come from the topology's connection settings, cast to
            // MoxaOnCellConnectionSettings. The cast throws InvalidCastException if the settings
            // are of another type.
            sss.EthernetSettings.TargetIP = ((MoxaOnCellConnectionSettings)tisf.Topology.MoxaConnectionSettings).NetworkAddress;
            // Subnet and gateway come from the TMIBServer entry, so every converted sensor gets
            // the same values.
            sss.EthernetSettings.DeviceSubnet = tisf.TMIBServer.SubnetMask;
            sss.EthernetSettings.DeviceGateway = tisf.TMIBServer.Gateway;
            sss.EthernetSettings.TargetPort = ((MoxaOnCellConnectionSettings)tisf.Topology.MoxaConnectionSettings).Port;
            sss.EthernetSettings.DeviceIsServer = s.IsServer;
            sss.UnitType = s.UnitType;
            return sss;
        }
        private static SensorSettings getSensor(SpecificSensorSettings sss, TMConfiguratorSettings settings)
        {
            if (sss == null)
                return null;
            // Rebuilds a TISF sensor from the TMConfigurator sensor. XOri is read back into
            // Azimuth, whereas getSensor above writes XOri from Angle.
            var s = new SensorSettings();
            s.Key = sss.Key;
            s.SensorType = sss.AlignmentSettings.AntennaType;
            // The height comes from SensorHeightF, so the fractional part dropped by the int
            // SensorHeight is kept.
            s.Position = new Point3D(sss.SensorNetworkSettings.XPos, sss.SensorNetworkSettings.YPos, sss.AlignmentSettings.SensorHeightF);
            s.Azimuth = sss.SensorNetworkSettings.XOri;
            s.Alignment = sss.AlignmentSettings.Alignment;
            s.Elevation = sss.AlignmentSettings.Elevation;
            s.Roll = sss.AlignmentSettings.Roll;
            s.Key = sss.Key;

            s.SensorID = sss.SensorID;
            s.CoProcessorID = sss.CoProcessorID;
            s.SensorNr = sss.SensorNr;
            s.RelayMappingGPIO = sss.RelayMappingGPIO;
            s.RelayMappingSDLC = sss.RelayMappingSDLC;
            s.ReportInterval = sss.StatisticsSetupSettings.ReportInterval;
            s.UnitType = sss.UnitType;
            // Only the first connected sensor is taken over. With an empty list, TMIB keeps the
            // value a new SensorSettings starts with.
            if (0 < sss.ConnectedSensors.Count)
                s.TMIB = sss.ConnectedSensors[0];
            return s;
        }
        /// <summary>
        /// copy all SensorSettings of the given TMConfiguratorSettings into TISFSettings
        /// </summary>
        /// <param name="tisf">this TISFSettings is filled with the sensorSettings of this TMConfiguratorSettings</param>
        /// <param name="settings"></param>
        public static void SynchronizeSensors(TISFSettings tisf, TMConfiguratorSettings settings)
        {
            // Sensors already present in the TISF table are overwritten by key.
            foreach (SpecificSensorSettings s in settings.SensorSettings.Values)
            {
                // The limit is checked before each copy against the current count, including
                // sensors that already existed. Example: with MaxSensorNumber 4 and four sensors
                // already stored, the error is reported and nothing is copied, even for a key that
                // would only be overwritten.
                if (tisf.Sensors.Count >= tisf.Configuration.MaxSensorNumber)
                {
                    ErrorManager.Instance.HandleError(string.Format(Property.str_TISF_ConvertExceedMaxNrSensors, tisf.Configuration.MaxSensorNumber), SwitchLevel.Error);
                    // The method returns instead of skipping, so sensors copied up to this point
                    // stay in the table.
                    return;
                }
                var sensor = getSensor(s, settings);
                if (sensor != null)
                    tisf.Sensors[sensor.Key] = sensor;
            }
        }

        private static List<PointF> NodesOfLaneSegment(LaneSettings ls, int segment)
        {
            // convert lane to trafo-coordinates
            if (ls == null || segment >= ls.Segments.Count) return null;
            // A segment is a list of node indices that findNode resolves to positions.
            var laneSegment = ls.Segments[segment];
            int segmentCount = laneSegment.Count;
            // A lane needs at least two points, so shorter segments are skipped before any lookup
            // is done.
            if (segmentCount < 2) return null;
            var lsPoints = new List<PointF>();
            for (int i = 0; i < segmentCount; ++i)
            {
                var lp = ls.findNode(laneSegment[i]);
                // Nodes that findNode reports as empty are left out. The count is then checked
                // again, because dropped nodes can leave fewer than two points.
                if (!lp.isEmpty) lsPoints.Add(lp.Position);
            }
            if (lsPoints.Count < 2) return null;
            return lsPoints;
        }
        private static List<Lane> getLane(LaneSettings ls, SensorSettings s, bool fillSplines)
        {
            // Each lane segment with at least two resolved nodes becomes one Lane. Null input
            // gives an empty list, not null.
            var theLanes = new List<Lane>();
            if (ls == null || s == null) return theLanes;
            for (int j = 0; j < ls.Segments.Count; j++)
                if (NodesOfLaneSegment(ls, j) is var lsPoints &&
                  lsPoints != null && 2 <= lsPoints.Count)
                {
                    // Converts the world points to the sensor's frame. Everything below reads
                    // lsPoints as sensor-relative, so the start point and the length depend on
                    // this call.
                    SensorRelPositionFromWorld(s, lsPoints);
                    var l = new Lane();
                    l.Width = ls.Width;
                    // A swapped segment inverts the lane's direction. Example: a reversed lane
                    // with a swapped segment gives DirGoing false.
                    l.DirGoing = ls.DirectionReversed ^ ls.Segments[j].Swapped;
                    l.BiDirectional = ls.BiDirectional;
                    // Only NoCars is passed through. Every other traffic type becomes
                    // NoRestriction.
                    l.TrafficType = (LaneSettings.LaneTrafficType.NoCars == ls.TrafficType) ? Lane.LaneTrafficType.NoCars : Lane.LaneTrafficType.NoRestriction;
                    l.XPos = lsPoints[0].X;
                    l.YPos = lsPoints[0].Y;
                    // The length is the X coordinate of the last point in the sensor frame, not
                    // the distance travelled along the curve.
                    l.Length = lsPoints[lsPoints.Count - 1].X;
                    if (fillSplines)
                    {
                     // With two points, control points are inserted at one third and two thirds of
                     // the line, which gives a straight cubic Bézier. Example: p0 (0,0) and p1
                     // (9,3) give dp (3,1) and the list (0,0), (3,1), (6,2), (9,3).
                     if (2 == lsPoints.Count)
                    {
                         var p0 = lsPoints[0];
                         var p1 = lsPoints[1];
                         var dp = VectorCalc.Divide(VectorCalc.Substract(p1, p0), 3);
                        lsPoints.Insert(1, VectorCalc.Add(p0, dp));
                        lsPoints.Insert(2, VectorCalc.Substract(p1, dp));
                    }
                    else if (3 == lsPoints.Count)
                          lsPoints.Insert(1, new PointF(lsPoints[1].X, lsPoints[1].Y));
                    }
                    // Fewer than three points can only remain when fillSplines is false. Such
                    // lanes get reset Bézier points, and all others pass their whole point list.
                    if (lsPoints.Count < 3)
                        l.resetBezierPoints();
                    else
                        l.setBezierPoints(lsPoints);
                    theLanes.Add(l);
                }
            return theLanes;
        }
        private static LaneSettings getLane(Lane l, SensorSettings s, Trafo4Param trafo)
        {
            if (l == null || s == null) return null;

            var ls = new LaneSettings();
            // Key -1 marks a lane not yet in the Lanes table. addExtLane assigns the real key.
            ls.Key = -1;
            ls.Width = l.Width;
            ls.DirectionNotDefined = l.DirectionNotDefined;
            // DirGoing is written straight into DirectionReversed. This reverses the forward
            // mapping for a single, unswapped segment.
            ls.DirectionReversed = l.DirGoing;
            ls.BiDirectional = l.BiDirectional;
            ls.TrafficType = (Lane.LaneTrafficType.NoCars == l.TrafficType) ? LaneSettings.LaneTrafficType.NoCars : LaneSettings.LaneTrafficType.NoRestriction;

            // TMEM presumes a single lane as a single segment, only
            var lsPoints = new List<PointF>();
            for (int i = 0; i < l.CPoints.Count; ++i)
                lsPoints.Add(new PointF(l.CPoints[i].X + l.XPos, l.CPoints[i].Y + l.YPos));
            if (!l.Bended)
            {
                // remove control points if sensor doesn't use bended lanes...
                lsPoints.RemoveAt(2);
                // Index 2 is removed before index 1 because each removal shifts the later points.
                // The reverse order would drop the original index 3 instead. This requires at
                // least three control points, otherwise RemoveAt throws.
                lsPoints.RemoveAt(1);
            }
            // Turns the sensor-frame points back into world coordinates before they become nodes.
            WorldPositionFromSensor(s, lsPoints);
            var laneSegment = new LaneSegment();
            // The nodes are numbered 0 to n-1, and the single segment lists them in that order.
            for (int i = 0; i < lsPoints.Count; ++i)
            {
                laneSegment.Add(i);
                ls.Nodes.Add(new LanePoint(i, lsPoints[i]));
            }
            ls.Segments.Add(laneSegment);

            return ls;
        }
        /// <summary>
        /// add a new Lane
        /// </summary>
        /// <param name="newLane"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public LaneSettings addExtLane(LaneSettings newLane, SensorSettings s)
        {
            if (newLane == null || s == null)
                return null;

            lock (Lanes)
            {
                // A matching lane already in the table is reused, so loading the same lane twice
                // keeps one entry.
                LaneSettings ls = findLane(newLane);
                if (ls == null)
                {
                    newLane.Key = findNextKey(Lanes.Keys);
                    // addLane stores a copy. The result is therefore read back from the table, and
                    // the caller's newLane is not the object stored there.
                    addLane(newLane);
                    // addLane logs and swallows its exceptions, so a missing key here means the
                    // copy failed.
                    if (!validLaneKey(newLane.Key))
                        return null;
                    ls = Lanes[newLane.Key];
                }
                else
                {
                    // An existing lane loaded as a spline only takes over the width and the spline
                    // flag of the new lane. Its geometry is kept.
                    if (ls.loadedSpline)
                    {
                        ls.Width = newLane.Width;
                        ls.loadedSpline = newLane.loadedSpline;
                    }
                }
                return ls;
            }
        }

        /// <summary>
        /// copy the given LaneSettings with its Key into the Lane-Dictionary
        /// </summary>
        /// <param name="laneData">copy this LaneSettings to the Lane table</param>
        internal void addLane(LaneSettings laneData)
        {
            try
            {
                var lane = new LaneSettings();
                // Copying into a fresh instance keeps the caller's object separate from the table
                // entry. An existing entry with the same key is replaced.
                laneData.CopyTo(lane);
                Lanes[laneData.Key] = lane;
            }
            catch (Exception exp)
            {
                // The failure is reported and not rethrown, so the caller has to check the table
                // itself.
                ErrorManager.Instance.HandleException("Creating new Lane failed: ", exp, SwitchLevel.Error, true);
            }
        }

        public static void SynchronizeLanes(TMConfiguratorSettings settings, TISFSettings tisf)
        {
            foreach (var sss in settings.SensorSettings.Values)
            {
                // Only sensors present in both models by key are handled.
                if (tisf.Sensors.ContainsKey(sss.Key))
                {
                    var s = tisf.Sensors[sss.Key];

                    // The TISF lanes are appended to the existing LaneList without clearing it
                    // first. fillSplines is false, so two-point lanes keep reset Bézier points.
                    foreach (var ls in tisf.LanesOfSensor(sss.Key))
                    {
                        List<Lane> theLanes = getLane(ls, s, false);
                        if (theLanes != null)
                            foreach (var l in theLanes)
                                sss.LaneSettings.LaneList.Add(l);
                    }
                }
            }
        }

        public static void SynchronizeLanes(TMConfiguratorSettings settings, TISFSettings tisf, MDXTMEMControl control)
        {
            // A null control falls back to the overload that works on the TISF tables.
            if (control == null)
            {
                SynchronizeLanes(settings, tisf);
                return;
            }

            foreach (var sss in settings.SensorSettings.Values)
            {
                if (tisf.Sensors.ContainsKey(sss.Key))
                {
                    // Lanes and sensor data are taken from the control, not from the TISF tables.
                    // Sensors without data are skipped and keep their current LaneList.
                    SensorCompleteData scd = control.getSensorData(sss.Key);
                    if (scd == null)
                        continue;

                    // The list is cleared and lane bending is switched on before the lanes are
                    // filled with splines. Every lane with two or more nodes therefore carries
                    // Bézier points.
                    sss.LaneSettings.LaneList.Clear();
                    sss.LaneSettings.LaneBending = true;
                    sss.LaneSettings.StickLanesTogether = false;

                    foreach (var ls in scd.lanes)
                    {
                        List<Lane> theLanes = getLane(ls, scd.sensorSettings, true);
                        if (theLanes != null)
                            sss.LaneSettings.LaneList.AddRange(theLanes);
                    }
                }
            }
        }

        public static void SynchronizeLanes(TISFSettings tisf, TMConfiguratorSettings settings)
        {
            foreach (var sss in settings.SensorSettings.Values)
            {
                if (tisf.Sensors.ContainsKey(sss.Key))
                {
                    var s = tisf.Sensors[sss.Key];
                    // The transform uses scale 1, the TMConfigurator orientation XOri and the TISF
                    // sensor position. getMLine and getTrigger use it to map X positions onto lane
                    // offsets.
                    var trafo = new Trafo4Param(1d, sss.SensorNetworkSettings.XOri, s.Position.X, s.Position.Y, false);
                    int laneNr = 0;
                    foreach (var l in sss.LaneSettings.LaneList)
                    {
                        var ls = getLane(l, s, trafo);
                        // ls is replaced by the table entry from addExtLane. This entry is what
                        // the measure zones and triggers are attached to.
                        ls = tisf.addExtLane(ls, s);
                        int mLineNr = 0;
                        // Every measuring line of the sensor is applied to every lane. mLineNr and
                        // laneNr index the two-dimensional offset and trigger tables.
                        foreach (var ml in sss.MeasLineSettings.MeasLineList)
                        {
                            // special case - one lane can have multiple triggerlines, but tisf filter distance has to be 
                            // adapted in TMConfig system (in multiple lanes)
                            var mla = new MeasLine(ml);
                            // mla is a copy, so the shift does not alter the stored measuring
                            // line. Example: XPos 20 with an offset of 1.5 becomes 21.5.
                            mla.XPos += sss.StatisticsSetupSettings.StatisticsOffsets[mLineNr, laneNr];

                            var mzs = tisf.addExtMLine(getMLine(mla, ls, trafo), ls);
                            try
                            {
                                var tps = new TriggerPointSettings();
                                // A missing trigger entry for this line and lane throws here. The
                                // empty catch skips only that trigger, and the statistics below
                                // are still handled.
                                sss.TriggerSettings.TriggerPointSettings[mLineNr][laneNr].CopyTo(tps);
                                // let the trigger point offset follow the new offset
                                tps.RangeOffsetMin += mla.XPos;
                                tps.RangeOffsetMax += mla.XPos;
                                var ts = getTrigger(tps, s, ls, mzs, trafo);
                                if (ts != null)
                                    tisf.addExtTrigger(ts, s, ls, mzs);
                            }
                            catch { }
                            try
                            {
                                var sts = getStatistics(sss.StatisticsDisplaySettings, s, ls, mzs);
                                if (sts != null)
                                    tisf.addExtStatistics(sts, s, ls, mzs);
                            }
                            catch { }
                            mLineNr++;
                        }
                        laneNr++;
                    }
                }
            }
        }
        
        static MeasureZoneSettings getMLine(MeasLine ml, LaneSettings ls, Trafo4Param trafo)
        {
            if (ml == null || ls == null || trafo == null)
                return null;

            // Maps the sensor-frame X position to an offset along the lane. NaN means the position
            // cannot be placed on the lane, and no measure zone is made.
            double pos = CalculatedLaneCache.Instance.getCalculatedLane(ls).getOffsetOfX(ml.XPos, trafo);
            if (double.IsNaN(pos))
                return null;

            var mzs = new MeasureZoneSettings();
            mzs.Key = -1;
            mzs.Position = (float)pos;
            // CountingZoneEnd is stored negated as RangeAhead and CountingZoneStart as
            // RangeBehind. The reverse getMLine undoes the signs.
            mzs.RangeAhead = -ml.CountingZoneEnd;
            mzs.RangeBehind = ml.CountingZoneStart;
            mzs.MeasureZoneFunction = MeasureZoneFunctions.ADS;

            return mzs;
        }
        static MeasLine getMLine(MeasureZoneSettings mzs)
        {
            var ml = new MeasLine();
            // Position is copied into XPos without any coordinate transform.
            ml.CountingZoneEnd = -mzs.RangeAhead;
            ml.CountingZoneStart = mzs.RangeBehind;
            ml.XPos = mzs.Position;
            return ml;
        }
        /// <summary>
        /// add a new MeasureZone in the MeasureZone-Dictionary of the given LaneSettings 
        /// </summary>
        /// <param name="newMLineTemplate"></param>
        /// <param name="ls"></param>
        /// <returns></returns>
        public MeasureZoneSettings addMLine(MeasureZoneSettings newMLineTemplate, LaneSettings ls)
        {
            // A null template gives a default measure zone. Otherwise the stored zone is a copy,
            // and the copy is what gets returned.
            var newMLine = new MeasureZoneSettings();
            if (newMLineTemplate != null)
                newMLineTemplate.CopyTo(newMLine);

            lock (Lanes)
            {
                // Keys are unique only within this lane's MeasureZones, not across lanes.
                newMLine.Key = findNextKey(ls.MeasureZones.Keys);
                ls.MeasureZones[newMLine.Key] = newMLine;
                return ls.MeasureZones.ContainsKey(newMLine.Key) ? ls.MeasureZones[newMLine.Key] : null;
            }
        }
        public MeasureZoneSettings addExtMLine(MeasureZoneSettings newMLine, LaneSettings ls)
        {
            if (newMLine == null || ls == null) return null;

            lock (Lanes)
            {
                // An existing matching measure zone is preferred, so repeated imports don't
                // multiply zones.
                return findMLine(newMLine, ls, true) ?? addMLine(newMLine, ls);
            }
        }

        /// <summary>
        /// copy the given ZoneSettings with a new Key in the Zone-Dictionary
        /// </summary>
        /// <param name="zoneData">copy this ZoneSettings to the new Zone table</param>
        internal void addZone(ZoneSettings zoneData)
        {
            try
            {
                // Unlike addExtZone, this keeps the key given in zoneData and replaces any zone
                // already stored under it.
                var z = new ZoneSettings();
                zoneData.CopyTo(z);
                Zones[zoneData.Key] = z;
            }
            catch (Exception exp)
            {
                ErrorManager.Exception(exp, "Creating new Zone failed: ");
            }
        }

        public void CheckConvertMeasurementZones(TISFConfiguration config)
        {
            // The locks are nested in this order: Trigger, Statistics, Zones, Lanes.
            lock (Trigger)
            {
                lock (Statistics)
                {
                    lock (Zones)
                    {
                        lock (Lanes)
                        {
                            foreach (var ls in Lanes.Values)
                            {
                                foreach (var mzs in ls.MeasureZones.Values)
                                {
                                    // Every valid trigger and statistics entry of the zone gets
                                    // its own Zone. Keys that fail validation are skipped.
                                    foreach (var ts in mzs.Trigger)
                                        if (validTriggerKey(ts))
                                            addZone(Trigger[ts], ls, mzs, config);
                                    foreach (var sts in mzs.Statistics)
                                        if (validStatisticsKey(sts))
                                            addZone(Statistics[sts], ls, mzs, config);
                                }
                                // The lane's measure zones are cleared after conversion, so
                                // triggers and statistics then refer only to Zones.
                                ls.MeasureZones.Clear();
                            }
                        }
                    }
                    // The repair calls run after the conversion. They drop entries whose zone or
                    // sensor can no longer be resolved.
                    CheckRepairStatistics();
                }
                CheckRepairTrigger();
            }
        }

        private void addZone(TriggerSettings ts, LaneSettings ls, MeasureZoneSettings mzs, TISFConfiguration config)
        {
            // A trigger keeps its own range around the measure zone position, whereas statistics
            // below use the measure zone's range.
            var zs = addExtZone(getZone(ls, mzs.Position, ts.RangeAhead, ts.RangeBehind), config);
            if (zs != null)
            {
                // Lane -1 with MeasLine set to the zone key moves the link from lane and measure
                // zone to the Zone. addExtZone may return an existing zone, which then collects
                // several triggers.
                ts.Lane = -1;
                ts.MeasLine = zs.Key;
                zs.Trigger.Add(ts.Key);
            }
        }
        private void addZone(StatisticsSettings sts, LaneSettings ls, MeasureZoneSettings mzs, TISFConfiguration config)
        {
            // For statistics, the zone spans the measure zone's own RangeAhead and RangeBehind.
            var zs = addExtZone(getZone(ls, mzs.Position, mzs.RangeAhead, mzs.RangeBehind), config);
            if (zs != null)
            {
                sts.Lane = -1;
                sts.MeasLine = zs.Key;
                zs.Statistics.Add(sts.Key);
            }
        }

        public ZoneSettings addExtZone(ZoneSettings newZone, TISFConfiguration config, bool force=false)
        {
            if (newZone == null) return null;

            lock (Zones)
            {
                // force skips the lookup, so the zone is always added as new.
                var z = force ? null : findZone(newZone, config, true, true);
                if (z != null) return z;

                // for zones without lane assigned, we check, if we could lay a zone on a lane of this sensor
                // the nodes of the zone are not replaced by the calculated ones from the lane rather we
                // want to know, where the zone would be positioned on the lane, if loaded via TMEM
                if (0 > newZone.Lane)
                {
                    // The nodes and width are captured before the lanes are tried. The width is
                    // restored afterwards, so the zone keeps its own width whether it was attached
                    // or not.
                    var n = newZone.Nodes;
                    var width = newZone.Width;
                    foreach (var ls in Lanes.Values)
                    {
                        if (ls == null)
                            continue;
                        var cl = CalculatedLaneCache.Instance.getCalculatedLane(ls);
                        if (cl == null)
                            continue;
                        // A lane is tried only if the zone's points lie on the lane, or on its
                        // extension, within 0.25.
                        if (!cl.isPointOnLaneInfinity(n, 0.25))
                            continue;
                        // if zone will be really attached to a lane, we use it (lane and offset)
                        if (AutoAttachTo(newZone, cl, n, config))
                            break;          // further lanes don't interest us...
                    }
                    newZone.Width = width;
                }
                // The zone itself, not a copy, is stored under the next free key. Any key it had
                // before is overwritten.
                newZone.Key = findNextKey(Zones.Keys);
                Zones[newZone.Key] = newZone;
                return newZone;
            }
        }

        //try to compare the points of the given zone with the points of any lane and if there's a match
        //calculate the offsets...
        bool AutoAttachTo(ZoneSettings zs, CalculatedLane cl, Point[] pts, TISFConfiguration config)
        {
            if (cl == null) return false;
            // offset of both points relative lane start
            float f0 = Convert.ToSingle(cl.OffsetPointOnLane(pts[0]));
            float f1 = Convert.ToSingle(cl.OffsetPointOnLane(pts[pts.Length - 1]));
            zs.AttachTo(cl.lane, f0, cl.lane.DirectionReversed ? f1 - f0 : f0 - f1);
            // The zone stays attached only if the nodes rebuilt from the lane match the original
            // points.
            if (areEqualNodes(pts, zs.getNodesFromLane(cl.lane, config))) return true;
            // detach again...
            zs.Lane = -1;
            zs.Position = 0;
            zs.RangeAhead = 0;
            zs.SetPointList(pts);
            return false;
        }

        internal ZoneSettings getZone(LaneSettings ls, double rangeMin, double rangeMax)
        {
            var zone = new ZoneSettings();
            // The key is taken from Zones, but addExtZone assigns a new one when the zone is
            // stored.
            zone.Key = findNextKey(Zones.Keys);
            zone.Lane = ls.Key;
            zone.Width = 0;
            // The position uses rangeMin, or rangeMax on a reversed lane. RangeAhead is rangeMin -
            // rangeMax in both cases. Example: 10 and 14 give position 10, or 14 if reversed, and
            // RangeAhead -4.
            zone.Position = Convert.ToSingle(ls.DirectionReversed ? rangeMax : rangeMin);
            zone.RangeAhead = Convert.ToSingle(rangeMin - rangeMax);
            return zone;
        }

        internal ZoneSettings getZone(LaneSettings ls, float mzsPosition, double rangeAhead, double rangeBehind)
        {
            var zone = new ZoneSettings();
            zone.Key = findNextKey(Zones.Keys);
            zone.Lane = ls.Key;
            zone.Width = 0;
            // direction is 1, or -1 on a reversed lane.
            double direction = ls.DirectionReversed ? -1 : 1;
            // The zone starts rangeBehind before the measure zone position along the driving
            // direction.
            zone.Position = Convert.ToSingle(mzsPosition - direction*rangeBehind);
            // Direction cancels out here, so RangeAhead always equals -(rangeBehind + rangeAhead).
            // Example: position 50, rangeBehind 5, rangeAhead -10 give position 45 and RangeAhead
            // 5. On a reversed lane the same values give 55 and 5.
            zone.RangeAhead = Convert.ToSingle(direction * (zone.Position - mzsPosition - direction * rangeAhead));

            return zone;
        }

        private ZoneSettings getZone(Point[] nodes, float mzsPosition, double rangeAhead, double rangeBehind)
        {
            var zone = new ZoneSettings();
            // Only the nodes are copied, as PointF values. The zone is not linked to a lane.
            zone.Key = findNextKey(Zones.Keys);

            foreach (var n in nodes)
                zone.PointList.Add(PointCalc.getPointF(n));
            return zone;
        }

        // check TriggerSettings-Key and store RelayMapping in SensorSettings
        internal void CheckConvertTrigger()
        {
            lock (Sensors)
            {
                lock (Trigger)
                {
                    foreach (var s in Sensors.Values)
                    {
                        // Sensors that already have a relay map are left as they are. Only sensors
                        // without one are converted.
                        if (0 < s.SensorRelayMap.Count)
                            continue;
                        
                        // prepare temporary MappingMatrices
                        MappingMatrix templMX1 = s.MappingMatrixTS1;
                        MappingMatrix templMX2 = s.MappingMatrixTS2;

                        // create a direct mapping matrix otherwise subsequently addRelayAssignment will fail
                        s.MappingMatrixTS1 = SensorSettings.createTSMapping(MaxPolygonNumberPerSensor);
                        // The TS1 mapping has MaxPolygonNumberPerSensor entries and the TS2
                        // mapping 64.
                        s.MappingMatrixTS2 = SensorSettings.createTSMapping(64);

                        foreach (var t in s.Triggers)
                        {
                            if (!validTriggerKey(t))
                                continue;
                            // The relay is folded into the polygon range. Example: relay 19 with
                            // 16 polygons per sensor gives 3, which is assigned to itself.
                            int pid = Trigger[t].TriggerPointSettings.AssignedToRelay % MaxPolygonNumberPerSensor;
                            s.addRelayAssignment(pid, pid);
                        }
                        // restore temporary mappings
                        s.MappingMatrixTS1 = templMX1;
                        s.MappingMatrixTS2 = templMX2;

                        adjustSensorTriggerMap(s);
                    }
                }
            }
        }

        // for compatibility, adjust sensor relaymap...
        internal void adjustSensorTriggerMap(SensorSettings s)
        {
            // htr gives, for each polygon index, the triggers mapped to it.
            var htr = s.getTriggerMap(this);
            for (int i = 0; i < MaxPolygonNumberPerSensor; ++i)
            {
                // The first set column in TS2 is used, with TS1 as the fallback. Indices without a
                // set column, or mapped to themselves, need no change.
                int col = s.MappingMatrixTS2.getFirstColumnSet(i);
                if (0 > col)
                    col = s.MappingMatrixTS1.getFirstColumnSet(i);
                if (0 > col) continue;
                if (i == col) continue;
                if (s.SensorRelayMap.ContainsKey(i))
                    s.SensorRelayMap[i] = new Tuple<int, int>(col, s.SensorRelayMap[i].Item2);
                if (!htr.ContainsKey(i)) continue;
                // Every trigger under polygon i is moved to the mapped relay. Example: row 2 with
                // its first set column at 5 makes those triggers use relay 5.
                foreach (var v in htr[i])
                    v.TriggerPointSettings.AssignedToRelay = col;
            }
        }

        public void CheckRepairTrigger()
        {
            lock (Trigger)
            {
                // The loop runs over a copy of the values, so triggers can be removed from the
                // dictionary while it runs.
                foreach (var ts in Trigger.Values.ToList())
                {
                    if (ts == null) continue;
                    var ls = getZone(ts);
                    var s = validSensorKey(ts.Sensor) ? Sensors[ts.Sensor] : null;
                    if (s == null || ls == null)
                    {
                        // A trigger is removed if its sensor key is invalid or its zone cannot be
                        // resolved. If the sensor still exists, the trigger's key is also removed
                        // from the sensor's list.
                        s?.Triggers.Remove(ts.Key);
                        Trigger.Remove(ts.Key);
                    }
                }
            }
        }

        /// <summary>
        /// get a new TriggerSettings but don't insert it into the tables
        /// </summary>
        /// <param name="tps">use this TriggerSettings</param>
        /// <param name="s">to calculate the right offset...</param>
        /// <param name="ls">to calculate the right offset... and sets Lane-Key</param>
        /// <param name="mzs">to calculate the right offset... and sets Measurezone-Key</param>
        /// <param name="trafo">to calculate the right offset...</param>
        /// <returns></returns>
        static TriggerSettings getTrigger(TriggerPointSettings tps, SensorSettings s, LaneSettings ls, MeasureZoneSettings mzs, Trafo4Param trafo)
        {
            var cl = CalculatedLaneCache.Instance.getCalculatedLane(ls);
            // The start of the range is mapped from the sensor X position to a lane offset. NaN
            // means it is not on the lane, and no trigger is made.
            double positionMin = cl.getOffsetOfX(tps.RangeOffsetMin, trafo);

            if (double.IsNaN(positionMin))
                return null;

            double positionMax = positionMin;
            // A range up to 0.5 wide is treated as a single point, and its end uses the same
            // offset without a second lookup.
            if (Math.Abs(tps.RangeOffsetMin - tps.RangeOffsetMax) > 0.5)
            {
                positionMax = cl.getOffsetOfX(tps.RangeOffsetMax, trafo);
                if (double.IsNaN(positionMax))
                    return null;
            }

            var ts = new TriggerSettings();
            ts.Key = -1;
            ts.TriggerLineMode = TriggerLineMode.TriggerSpec;
            // The given tps object is referenced, not copied, and the offsets below change it in
            // place.
            ts.TriggerPointSettings = tps;
            ts.Sensor = s.Key;
            ts.Lane = ls.Key;
            ts.MeasLine = mzs.Key;

            // The ordering is decided by the range order combined with the lane direction. The
            // offsets are stored relative to the measure zone position, negated and swapped when
            // needed. Example: position 100 with offsets 95 and 105 on a forward lane gives Min -5
            // and Max 5. On a reversed lane the same values give Min -5 and Max 5 without the
            // swap.
            if (positionMax < positionMin ^ ls.DirectionReversed)
            {
                tps.RangeOffsetMin = Convert.ToSingle(positionMin - mzs.Position);
                tps.RangeOffsetMax = Convert.ToSingle(positionMax - mzs.Position);
            }
            else
            {
                tps.RangeOffsetMax = Convert.ToSingle(positionMin - mzs.Position) * -1;
                tps.RangeOffsetMin = Convert.ToSingle(positionMax - mzs.Position) * -1;
            }

            return ts;
        }
        public TriggerSettings addExtTrigger(TriggerSettings newTrigger, SensorSettings s, LaneSettings ls, MeasureZoneSettings mzs)
        {
            if (newTrigger == null || mzs == null || s == null || ls == null)
                return null;

            lock (Trigger)
            {
                // An existing matching trigger on this lane and measure zone is returned as it is.
                var ts = findTrigger(newTrigger, ls, mzs, true);
                if (ts != null)
                    return ts;

                MeasureZoneSettings newmzs = null;
                // A measure zone equal to mzs (compared with false) but still without triggers is
                // reused. A zone that already carries a trigger gets a separate copy instead.
                foreach (var otherMzs in ls.MeasureZones.Values)
                {
                    if (!areEqual(otherMzs, mzs, false))
                        continue;
                    if (0 != otherMzs.Trigger.Count)
                        continue;
                    newmzs = otherMzs;
                    break;
                }

                if (newmzs == null)
                    newmzs = addMLine(mzs, ls);

                newTrigger.Key = findNextKey(Trigger.Keys);
                newTrigger.MeasLine = newmzs.Key;
                // The offsets are moved from mzs to the chosen measure zone. They stay unchanged
                // when both have the same position.
                newTrigger.TriggerPointSettings.RangeOffsetMax = newTrigger.TriggerPointSettings.RangeOffsetMax - mzs.Position + newmzs.Position;
                newTrigger.TriggerPointSettings.RangeOffsetMin = newTrigger.TriggerPointSettings.RangeOffsetMin - mzs.Position + newmzs.Position;
                Trigger[newTrigger.Key] = newTrigger;
                // The key is added to the sensor and the measure zone only if it is not there yet.
                if (!s.Triggers.Contains(newTrigger.Key))
                    s.Triggers.Add(newTrigger.Key);
                if (!newmzs.Trigger.Contains(newTrigger.Key))
                    newmzs.Trigger.Add(newTrigger.Key);

                return newTrigger;
            }
        }

        public void CheckRepairStatistics()
        {
            lock (Statistics)
            {
                // Same cleanup as CheckRepairTrigger. A copy is iterated, and entries without a
                // valid sensor or a resolvable zone are removed from the table and from their
                // sensor.
                foreach (var sts in Statistics.Values.ToList())
                {
                    if (sts == null) continue;
                    var ls = getZone(sts);
                    var s = validSensorKey(sts.Sensor) ? Sensors[sts.Sensor] : null;
                    if (s == null || ls == null)
                    {
                        s?.Statistics.Remove(sts.Key);
                        Statistics.Remove(sts.Key);
                    }
                }
            }
        }

        static StatisticsSettings getStatistics(StatisticsDisplaySettingsPerSensor sds, SensorSettings s, LaneSettings ls, MeasureZoneSettings mzs)
        {
            var sts = new StatisticsSettings();
            // Key -1 marks an entry not yet stored. The sensor, lane and measure zone keys link it
            // to its place.
            sts.Key = -1;
            sts.Sensor = s.Key;
            sts.Lane = ls.Key;
            sts.MeasLine = mzs.Key;
            // The feature flags and the vehicle class bits are derived from the display
            // selections.
            sts.ActiveStatisticsFeatures = StatisticsSettings.FeatureFromItem(sds.StatisticItemsToShow);
            sts.VehicleClassesBits = StatisticsSettings.GetObjectClassBits(sds.VehicleClassesToShow);

            return sts;
        }
        public StatisticsSettings addExtStatistics(StatisticsSettings newSts, SensorSettings s, LaneSettings ls, MeasureZoneSettings mzs)
        {
            if (newSts == null || mzs == null || s == null || ls == null)
                return null;

            // Only the Trigger lock is taken here, although Statistics and the lane's MeasureZones
            // are changed.
            lock (Trigger)
            {
                // An exact match returns the stored entry, and nothing is added.
                var sts = findStatistics(newSts, true);
                if (sts == null)
                {
                    // A partial match means another statistics entry already uses this measure
                    // zone. The new entry then gets its own copy of the measure zone under a new
                    // key in this lane.
                    sts = findStatistics(newSts, false);
                    if (sts != null)
                    {
                        var newmzs = new MeasureZoneSettings();
                        mzs.CopyTo(newmzs);
                        newmzs.Key = findNextKey(ls.MeasureZones.Keys);
                        ls.MeasureZones[newmzs.Key] = newmzs;
                        newSts.MeasLine = newmzs.Key;
                        mzs = newmzs;
                    }
                    newSts.Key = findNextKey(Statistics.Keys);
                    Statistics[newSts.Key] = newSts;
                    if (!s.Statistics.Contains(newSts.Key))
                        s.Statistics.Add(newSts.Key);
                    if (!mzs.Statistics.Contains(newSts.Key))
                        mzs.Statistics.Add(newSts.Key);
                }
                return sts;
            }
        }

        static Polygon getPolygon(PolygonSettings p, SensorSettings s)
        {
            if (p == null || s == null)
                return null;

            // PolygonDataOfType is called on p before its points and limits are read.
            PolygonDataOfType(p);

            var np = new Polygon();
            // The point list is copied, so converting it to sensor coordinates leaves the stored
            // polygon's world points unchanged.
            np.PointList = new List<PointF>(p.PointList);
            SensorRelPositionFromWorld(s, np.PointList);
            // Speed limits, heading limits and flags are copied without any transform.
            np.XSpeedMax = p.XSpeedMax;
            np.XSpeedMin = p.XSpeedMin;
            np.YSpeedMax = p.YSpeedMax;
            np.YSpeedMin = p.YSpeedMin;
            np.HeadingMax = p.HeadingMax;
            np.HeadingMin = p.HeadingMin;
            np.PolygonTrackFlagsInSpeedRange = p.PolygonTrackFlagsInSpeedRange;
            np.PolygonTrackFlagsOutOfSpeedRange = p.PolygonTrackFlagsOutOfSpeedRange;
            np.PolygonTargetFlags = p.PolygonTargetFlags;
            return np;
        }
    }
}
