/*
 * Builds a per-sensor snapshot of a TISF settings tree. The settings factory collects the sensor's
 * settings, location, TMIB, bus, lanes and polygons, then the measure zones that pass a validity
 * test. Zone collection stops at 32 zones or 128 nodes, and flags record which limit stopped it.
 * Callers map lane and zone keys to list indices, fetch lane-less statistics and trigger entries
 * per zone index, query relay mapping, and rank other TISF lanes as auxiliary candidates by beam
 * geometry. The copy factory keeps the source's shared references but starts with empty lane,
 * polygon and zone lists.
 */
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TargetDraw.BeamVis;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public sealed class SensorCompleteData : IDisposable
    {
        #region fields
        /// <summary>
        /// Points to the source instance when built by the copy factory; null when built from
        /// settings.
        /// </summary>
        public SensorCompleteData Master;
        public LocationSettings location;
        public SensorSettings sensorSettings;

        public TMIBSettings tmib;
        public int bus;

        public List<LaneSettings> lanes;
        public List<LaneSettings> auxLanes;
        public List<PolygonSettings> polygons;
        public List<MeasureZoneSettings> ZoneSettings;

        /// <summary>
        /// Set when zone collection stops because 32 zones were already accepted.
        /// </summary>
        public bool tooManyMLines;
        /// <summary>
        /// Set when adding the next valid zone would push the node total past 128.
        /// </summary>
        public bool tooManySegments;
        /// <summary>
        /// Running sum of node counts of the accepted zones, checked against the 128-node limit.
        /// </summary>
        public int nbNodes;

        /// <summary>
        /// Defaults to 20, so IsSMv2 is true and IsSMv3 false unless a sensor reports another
        /// version.
        /// </summary>
        public int SMVersion = 20;
        #endregion

        #region factory
        /// <summary>
        /// Returns null for null input. The lists are new and empty, so zone and lane lookups on
        /// the copy find nothing until they are filled.
        /// </summary>
        public static SensorCompleteData Create(SensorCompleteData other)
        {
            if (other == null) { return null; }

            try
            {
                return new SensorCompleteData()
                {
                    Master = other,
                    location = other.location,
                    sensorSettings = other.sensorSettings,
                    tmib = other.tmib,
                    bus = other.bus,
                    SMVersion = other.SMVersion,
                    lanes = new List<LaneSettings>(),
                    polygons = new List<PolygonSettings>(),
                    ZoneSettings = new List<MeasureZoneSettings>()
                };
            }
            catch { }
            return null;

        }

        /// <summary>
        /// Returns null when the TISF settings are missing, the key is invalid, or any step throws,
        /// so callers must check for null.
        /// </summary>
        public static SensorCompleteData Create(View_TMEMConfigurator Module, int Key, ICalculatedLane calcLanes, ITMSensor sensorPar)
        {
            var tisf = Module.settings.TISF;
            if (tisf == null || !tisf.validSensorKey(Key)) return null;

            try
            {
                var sc = new SensorCompleteData();
                sc.Master = null;
                sc.location = tisf.Location;
                sc.sensorSettings = tisf.Sensors[Key];
                // Runs before anything else reads the sensor settings, and writes missing
                // statistics keys into the shared sensor settings object itself.
                sc.repairStatistics(tisf);

                sc.SMVersion = 20;
                if (sensorPar != null)
                {
                    // An undefined version from the sensor keeps the default of 20.
                    if (sensorPar.StatisticModuleVersion.IsDefined)
                    {
                        sc.SMVersion = (int)sensorPar.StatisticModuleVersion;
                    }
                }

                // With an invalid TMIB key, tmib stays null.
                if (tisf.validTMIBKey(sc.sensorSettings.TMIB))
                {
                    sc.tmib = tisf.TMIBs[sc.sensorSettings.TMIB];
                }

                sc.bus = tisf.Bus(sc.sensorSettings);

                sc.lanes = tisf.LanesOfSensor(Key, 22);
                sc.polygons = tisf.PolygonsOfSensor(Key, (sensorPar as ITrackingDeviceSupport)?.PolygonStatus);

                var coverageRange = Module.settings.GetCoverageConfiguration(Module.settings.TISFConfiguration.workingMode);

                // The floor is 5 and the fallback is 10 when no coverage configuration exists. For
                // example, MinLevel 3 gives 5, MinLevel 12 gives 12, and no configuration gives
                // 10.
                var minLevel = Math.Max(5.0, coverageRange?.MinLevel ?? 10.0) ;
                sc.ZoneSettings = new List<MeasureZoneSettings>();
                // int.MaxValue asks for every zone of the sensor; the caps are applied inside the
                // loop instead.
                foreach (ZoneSettings ms in tisf.ZonesOfSensor(Key, int.MaxValue).Keys)
                {
                    // The count check comes before the validity test. Once 32 zones are accepted,
                    // the flag is set even if the remaining zones would all be rejected.
                    if (sc.ZoneSettings.Count >= 32)
                    {
                        sc.tooManyMLines = true;
                        break;
                    }
                    if (tisf.ZoneValidForSensor(sc.sensorSettings, ms, Module, minLevel))
                    {
                        var seg = ms.getNodes(tisf, Module.settings.TISFConfiguration);
                        // For example, with 124 nodes taken and a 6-node zone, 130 exceeds 128.
                        // The zone is skipped and the loop ends, so smaller later zones are not
                        // tried.
                        if (sc.nbNodes + seg.Length > 128)
                        {
                            sc.tooManySegments = true;
                            break;
                        }
                        sc.nbNodes += seg.Length;
                        sc.ZoneSettings.Add((MeasureZoneSettings)ms);
                    }
                }
                // Sorting by key happens after collection, so the indices used by getSensorZone,
                // getStatistics and getTrigger follow key order.
                sc.ZoneSettings.Sort((a, b) => a.Key.CompareTo(b.Key));
                return sc;
            }
            catch { }
            return null;
        }
        #endregion

        #region properties
        /// <summary>
        /// Any version of 50 or more counts as both SMv2 and SMv3.
        /// </summary>
        public bool IsSMv2 { get => SMVersion >= 20; }
        public bool IsSMv3 { get => SMVersion >= 50; }
        #endregion

        #region ctor
        private SensorCompleteData()
        {
        }
        #endregion

        #region misc

        /// <summary>
        /// Linear search returning the index in lanes, or -1 when no lane has the key.
        /// </summary>
        public int getSensorLane(int lKey)
        {
            for (var i = 0; i < lanes.Count; i++)
            {
                if (lanes[i].Key == lKey) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index in the key-sorted zone list, or -1.
        /// </summary>
        public int getSensorZone(int zKey)
        {
            for (var i = 0; i < ZoneSettings.Count; i++)
            {
                if (zKey == ZoneSettings[i].Key) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Adds the key of each statistics entry whose Sensor equals this sensor's key and that the
        /// sensor's list lacks. The Contains check prevents duplicate keys.
        /// </summary>
        private void repairStatistics(TISFSettings tisf)
        {
            foreach (var ss in tisf.Statistics.Values)
            {
                if (ss.Sensor == sensorSettings.Key && !sensorSettings.Statistics.Contains(ss.Key))
                {
                    sensorSettings.Statistics.Add(ss.Key);
                }
            }
        }

        /// <summary>
        /// Returns the StatiticsSettings having a relationship to the given lane and measure line
        /// </summary>
        /// <param name="tisf"></param>
        /// <param name="lane">Use -1 for no lane</param>
        /// <param name="mLine">Use -1 for no mLine</param>
        /// <returns></returns>
        public StatisticsSettings getStatistics(TISFSettings tisf, int lane, int mLine)
        {
            if (tisf == null) { return null; }
            // Any non-negative lane returns null, so only lane-less queries (negative lane) reach
            // the zone search.
            if (0 <= lane) { return null; }
            if ((0 > mLine) || (ZoneSettings.Count <= mLine)) { return null; }
            // Elements are typed MeasureZoneSettings; the cast yields null for any element that is
            // not ZoneSettings.
            var ms = ZoneSettings[mLine] as ZoneSettings;
            if (ms == null) { return null; }
            foreach (var ssKey in ms.Statistics)
            {
                if (tisf.validStatisticsKey(ssKey))
                {
                    var ss = tisf.Statistics[ssKey];
                    // Returns the first matching entry in the zone's Statistics order.
                    if ((ss.Sensor == sensorSettings.Key) && (ss.MeasLine == ms.Key) && !tisf.validLaneKey(ss.Lane)) // !valLkey(ss.Lane) means no relation to any lane
                    {
                        return ss;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors getStatistics, searching the zone's Trigger keys in the TISF trigger table
        /// instead.
        /// </summary>
        public TriggerSettings getTrigger(TISFSettings tisf, int lane, int mLine)
        {
            if (tisf == null) { return null; }
            if (0 <= lane) { return null; }
            if ((0 > mLine) || (ZoneSettings.Count <= mLine)) { return null; }
            var ms = ZoneSettings[mLine] as ZoneSettings;
            if (ms == null) { return null; }
            foreach (var tgKey in ms.Trigger)
            {
                if (tisf.validTriggerKey(tgKey))
                {
                    var tg = tisf.Trigger[tgKey];
                    if ((tg.Sensor == sensorSettings.Key) && (tg.MeasLine == ms.Key) && !tisf.validLaneKey(tg.Lane)) // !valLkey(ss.Lane) means no relation to any lane
                    {
                        return tg;
                    }
                }
            }
            return null;
        }

        #region relays
        public UInt64 getRelayAssignment()
        {
            // The mask from the sensor's relay settings passes through getRelayAssignmentMask,
            // which returns it unchanged.
            return getRelayAssignmentMask(sensorSettings.Relays.getRelayAssignmentAsUInt64());
        }
        public UInt64 getRelayAssignmentMask(UInt64 orgmask, bool On = false)
        {
            // Returns orgmask as given; On does not affect the result.
            return orgmask;
        }

        public ObservableList<bool> createRelayAssignment(UInt64 Mask)
        {
            return RelaysSettings.createRelayAssignment(Mask);
        }

        public void adjustRelaysToConnection(TISFSettings tisf)
        {
            // Empties the relay map and replaces both mapping matrices with 16- and 64-sized ones;
            // the tisf argument is not read.
            sensorSettings.SensorRelayMap.Clear();
            sensorSettings.MappingMatrixTS1 = SensorSettings.createTSMapping(16);
            sensorSettings.MappingMatrixTS2 = SensorSettings.createTSMapping(64);
        }

        /// <summary>
        /// Returns the relay at the physical sensor that has the requested target relay mapped to it (if there is one)
        /// </summary>
        /// <param name="targetRelay">Physical relay of TMBox/EM South/EM North to lookup</param>
        /// <returns>physical relay that the EM object has assigned to it</returns>
        public int getSensorRelay(int targetRelay)
        {
            // Valid target relays are 0 to 63 and map to the same number; for example, 5 gives 5,
            // while 64 or -1 gives -1.
            if (0 > targetRelay || 64 <= targetRelay)
            {
                return -1;
            }
            return targetRelay;
        }

        public bool canAddRelayAssignment(int targetRelay)
        {
            // True for any target from 0 to 63; otherwise it depends on the sensor having a free
            // relay.
            return 0 <= getSensorRelay(targetRelay) || 0 <= sensorSettings.FreeSensorRelay;
        }

        public bool canChangeRelayAssignment(int oldTargetRelay, int newTargetRelay)
        {
            if (canAddRelayAssignment(newTargetRelay)) { return true; }
            int oldAssignment = getSensorRelay(oldTargetRelay);
            if (0 > oldAssignment) { return false; }

            // Indexes the relay map by the old sensor relay and allows the change when that
            // entry's second item is at most 1.
            return sensorSettings.SensorRelayMap[oldAssignment].Item2 <= 1;
        }

        public int addRelayAssignment(int targetRelay)
        {
            // Neither this method nor delRelayAssignment changes the map; both return the
            // getSensorRelay result for non-negative input.
            if (0 > targetRelay) { return -1; }
            return getSensorRelay(targetRelay);
        }

        public int delRelayAssignment(int targetRelay)
        {
            if (0 > targetRelay) { return -1; }
            return getSensorRelay(targetRelay);
        }
        #endregion

        public List<LaneSettings> getAuxLanes(TISFSettings tisf, int maxLanes)
        {
            // The budget is what remains after this sensor's own lanes; for example, maxLanes 8
            // with 5 lanes allows up to 3 auxiliary lanes.
            maxLanes -= lanes.Count;
            var al = new List<LaneSettings>();
            if (0 < maxLanes)
            {
                foreach (var ls in tisf.Lanes.Values)
                {
                    // Candidates are all TISF lanes not already in this sensor's lane list.
                    if (!lanes.Contains(ls))
                    {
                        al.Add(ls);
                    }
                }
                var sd = getEvaluationOfLanes(sensorSettings, al);
                al.Clear();
                // The ranking iterates from highest importance down, so the best candidates fill
                // the budget first.
                foreach (var kvp in sd)
                {
                    if (0 >= maxLanes) { break; }
                    maxLanes--;
                    al.Add(kvp.Value);
                }
            }
            return al;
        }

        private static SortedDictionary<double, LaneSettings> getEvaluationOfLanes(SensorSettings s, List<LaneSettings> candidates)
        {
            // The comparer reverses the usual double order, so keys run from largest to smallest.
            var rank = new SortedDictionary<double, LaneSettings>(Comparer<double>.Create(delegate (double x, double y)
                {
                    return x > y ? -1 : x < y ? 1 : 0;
                }));
            foreach (var ls in candidates)
            {
                var i = getLaneImportance(s, ls);
                // Lanes scoring zero or less are excluded.
                if (0 >= i) { continue; }
                // Equal scores are bumped by 0.1 until the key is free. Two lanes scoring 2.0 end
                // up at 2.0 and 2.1, so the later one ranks higher.
                while (rank.ContainsKey(i))
                {
                    i += 0.1;
                }
                rank[i] = ls;
            }
            return rank;
        }

        private static double getLaneImportance(SensorSettings s, LaneSettings ls)
        {
            var cl = CalculatedLaneCache.Instance.getCalculatedLane(ls);
            // A lane without a calculated lane scores 0 and is therefore dropped from the ranking.
            if (cl == null) { return 0; }
            var pointList = new List<System.Windows.Point>();
            var diffAngles = new List<double>();
            foreach (var seg in cl.Segments.Values)
            {
                // Samples every 5 units while the position is below Length minus 2.5. For a length
                // of 12 this gives positions 0 and 5, and the end point at 12 is then added
                // separately.
                for (var pos = 0.0; pos < seg.Length - 2.5; pos += 5)
                {
                    seg.getPositionAt(pos, out System.Windows.Point pt, out System.Windows.Vector dir);
                    pointList.Add(pt);
                    // The angle is taken between the sensor-to-point vector and the segment
                    // normal. NaN or infinite angles are stored as 0.
                    var diffAngle = Vector.AngleBetween(pt - s.Position2D, VectorCalc.getNormal(dir));
                    diffAngles.Add(!double.IsNaN(diffAngle) && !double.IsInfinity(diffAngle) ? diffAngle : 0);
                }
                seg.getPositionAt(seg.Length, out System.Windows.Point pt2, out System.Windows.Vector dir2);
                pointList.Add(pt2);
                var diffAngle2 = Vector.AngleBetween(pt2 - s.Position2D, VectorCalc.getNormal(dir2));
                diffAngles.Add(!double.IsNaN(diffAngle2) && !double.IsInfinity(diffAngle2) ? diffAngle2 : 0);
            }
            // The point list is passed to SensorRelPositionFromWorld with the sensor before
            // scoring.
            TISFSettings.SensorRelPositionFromWorld(s, pointList);
            var importance = getLaneImportance(s, pointList, diffAngles);
            return importance;
        }

        private static double getLaneImportance(SensorSettings s, List<Point> pointsOfLane, List<double> diffAngles)
        {
            // Passes the sensor's height (Z as float), elevation, roll and type, plus the waveform
            // derived from unit type, sensor type and frequency band.
            return BeamOnPlane.getLaneImportance(
                (float)s.Position.Z,
                s.Elevation,
                s.Roll,
                s.SensorType,
                SensorFrequencyUtil.getWaveForm(s.UnitType, s.SensorType, s.FrequencyBand),
                pointsOfLane,
                diffAngles);
        }
        #endregion

        #region IDisposable support
        private bool disposedValue = false;

        void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.location = null;
                    this.lanes?.Clear();
                    this.lanes = null;
                    this.polygons?.Clear();
                    this.polygons = null;
                    this.ZoneSettings?.Clear();
                    this.ZoneSettings = null;
                    this.tmib = null;
                    this.sensorSettings = null;
                    this.Master = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
