/*
 * Defines the serializable zone and polygon settings of a TISF site. MeasureZoneSettings holds a
 * zone's lane position, ranges, function and the keys of its triggers and statistics; it picks a
 * draw colour and compares itself field by field. ZoneSettings adds a lane link, a width and its
 * own points, and resolves keys and its centre line against a TISFSettings passed in.
 * PolygonSettings holds corner points, target sensors, type, direction, colour, and speed, heading
 * and flag limits. Every property reads through GetValue with a default and writes through
 * SetValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// A measurement zone on a lane: position on the lane and the range ahead of and behind it,
    /// with the triggers and statistics evaluated in it.
    /// </summary>
    [Serializable]
    public class MeasureZoneSettings : BaseSettingsSerializable, ICompareSettings<MeasureZoneSettings, CompareTISFResult>
    {
        [Browsable(false)]
        public int Key
        {
            get { return GetValue(0, "Key"); }
            set { SetValue(value, "Key"); }
        }

        [Browsable(false)]
        public string HMIName
        {
            get
            {
                string n = GetValue<string>(string.Empty, "HMIName");
                // An empty stored name falls back to ToString, so a zone with key 3 and no name
                // shows as "Z-3".
                return string.IsNullOrEmpty(n) ? ToString() : n;
            }
            set { SetValue(value, "HMIName"); }
        }

        /// <summary>
        /// Offset on the lane, in metres.
        /// </summary>
        [Browsable(false)]
        public float Position
        {
            get { return GetValue(0f, "Position"); }
            set { SetValue(value, "Position"); }
        }

        [Browsable(false)]
        public float RangeAhead
        {
            get { return GetValue(0f, "RangeAhead"); }
            set { SetValue(value, "RangeAhead"); }
        }

        [Browsable(false)]
        public float RangeBehind
        {
            get { return GetValue(0f, "RangeBehind"); }
            set { SetValue(value, "RangeBehind"); }
        }

        [Browsable(false)]
        public MeasureZoneFunctions MeasureZoneFunction
        {
            // STOPBAR is the function when none is stored.
            get { return GetValue(MeasureZoneFunctions.STOPBAR, "MeasureZoneFunction"); }
            set { SetValue(value, "MeasureZoneFunction"); }
        }

        /// <summary>
        /// Keys of the triggers evaluated in this zone.
        /// </summary>
        [Browsable(false)]
        public ObservableList<int> Trigger
        {
            // The default comes from a factory, so each default is its own list rather than one
            // shared instance.
            get { return GetValue(() => new ObservableList<int>(), "Trigger"); }
            set { SetValue(value, "Trigger"); }
        }

        /// <summary>
        /// Keys of the statistics evaluated in this zone.
        /// </summary>
        [Browsable(false)]
        public ObservableList<int> Statistics
        {
            get { return GetValue(() => new ObservableList<int>(), "Statistics"); }
            set { SetValue(value, "Statistics"); }
        }

        [Browsable(false)]
        public bool canStatistics => MeasureZoneFunction != MeasureZoneFunctions.ADS;

        public virtual Color getColor(TMEMConfiguratorSettings settings)
        {
            // The order of tests matters. Zones with both kinds of attachment get the combined
            // colour, and statistics alone come before the function test. Only trigger-only zones
            // depend on the function: advance detection, or the stopbar colour for any other.
            // Zones with no attachments get the not-assigned colour.
            if (Trigger.Count > 0 && Statistics.Count > 0)
                return settings.MLineColorCombi;
            if (Statistics.Count > 0)
                return settings.MLineColorStatistics;
            if (Trigger.Count > 0)
                return MeasureZoneFunction == MeasureZoneFunctions.ADVANCE_DETECTION ? settings.MLineColorAdvanced : settings.MLineColorStopbar;
            return settings.MLineColorNotAssigned;
        }

        public CompareTISFResult CompareSettings(MeasureZoneSettings other)
        {
            CompareTISFResult result = new CompareTISFResult();
            // Scalar fields, trigger keys and statistic keys are judged separately, and a null
            // other clears all three flags. Keys compare in order, so [1,2] and [2,1] differ.
            if (other == null || Key != other.Key || HMIName != other.HMIName || Position != other.Position
                || RangeAhead != other.RangeAhead || RangeBehind != other.RangeBehind || MeasureZoneFunction != other.MeasureZoneFunction)
                result.HasEqualMeasureZones = false;
            if (other == null || !Trigger.SequenceEqual(other.Trigger))
                result.HasEqualTriggers = false;
            if (other == null || !Statistics.SequenceEqual(other.Statistics))
                result.HasEqualStatistics = false;
            return result;
        }

        public override string ToString()
        {
            // Uses ZoneSettings' prefix for both classes, so key 7 gives "Z-7".
            return ZoneSettings.DefaultNamePrefix + Key.ToString();
        }

        public MeasureZoneSettings() { }
        public MeasureZoneSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A zone of the TISF configuration: a measurement zone attached to a lane (Lane, Position,
    /// RangeAhead, Width; 0 = the lane's width) or given by its own points (PointList).
    /// </summary>
    [Serializable]
    public class ZoneSettings : MeasureZoneSettings
    {
        /// <summary>
        /// Static and writable: changing it renames every zone and measure zone that has no stored
        /// name.
        /// </summary>
        public static string DefaultNamePrefix = "Z-";

        /// <summary>
        /// Key of the lane the zone is attached to; -1 when it stands on its own points.
        /// </summary>
        [Browsable(false)]
        public int Lane
        {
            // Any key that validLaneKey rejects, not only -1, makes getNodes use the zone's own
            // points.
            get { return GetValue(-1, "Lane"); }
            set { SetValue(value, "Lane"); }
        }

        [Browsable(false)]
        public float Width
        {
            // A width of 0 means the lane's width, which getWidth resolves.
            get { return GetValue(0f, "Width"); }
            set { SetValue(value, "Width"); }
        }

        [Browsable(false)]
        public ObservableList<PointF> PointList
        {
            get { return GetValue(() => new ObservableList<PointF>(), "PointList"); }
            set { SetValue(value, "PointList"); }
        }

        [Browsable(false)]
        public System.Windows.Point[] Nodes => PointList.Select(p => new System.Windows.Point(p.X, p.Y)).ToArray();

        public void SetPointList(System.Windows.Point[] pts)
        {
            // Narrows the points to float and replaces the whole list.
            PointList = new ObservableList<PointF>(pts.Select(p => new PointF((float)p.X, (float)p.Y)));
        }

        public float getWidth(TISFSettings tisf)
        {
            // A set width wins. Width 0 takes the lane's width only when the lane key is valid and
            // otherwise stays 0, so Width 0 on a 3.5 m lane gives 3.5.
            if (Width == 0 && tisf.validLaneKey(Lane))
                return tisf.Lanes[Lane].Width;
            return Width;
        }

        public List<TriggerSettings> getTrigger(TISFSettings tisf, int sensorKey)
        {
            // Skips keys with no valid trigger and keeps only triggers of the given sensor, in the
            // zone's key order.
            return Trigger.Where(k => tisf.validTriggerKey(k) && tisf.Trigger[k].Sensor == sensorKey).Select(k => tisf.Trigger[k]).ToList();
        }

        public List<StatisticsSettings> getStatistics(TISFSettings tisf, int sensorKey)
        {
            return Statistics.Where(k => tisf.validStatisticsKey(k) && tisf.Statistics[k].Sensor == sensorKey).Select(k => tisf.Statistics[k]).ToList();
        }

        /// <summary>
        /// The triggers and statistics assigned to the zone.
        /// </summary>
        public List<object> getAttachments(TISFSettings tisf)
        {
            List<object> result = new List<object>();
            // Triggers come first, then statistics; keys that do not resolve are dropped.
            result.AddRange(Trigger.Where(k => tisf.validTriggerKey(k)).Select(k => (object)tisf.Trigger[k]));
            result.AddRange(Statistics.Where(k => tisf.validStatisticsKey(k)).Select(k => (object)tisf.Statistics[k]));
            return result;
        }

        /// <summary>
        /// The zone's centre line: taken from its lane when attached, else its own points.
        /// </summary>
        public System.Windows.Point[] getNodes(TISFSettings tisf, TISFConfiguration config)
        {
            // Attached zones are recomputed from the lane on every call; other zones return their
            // stored points.
            return tisf.validLaneKey(Lane) ? getNodesFromLane(tisf.Lanes[Lane], config) : Nodes;
        }

        public System.Windows.Point[] getNodesFromLane(LaneSettings ls, TISFConfiguration config)
        {
            // Uses the cached calculated lane and caps the points at the per-sensor polygon
            // maximum.
            return getNodesFromLane(CalculatedLaneCache.Instance.getCalculatedLane(ls), Position, RangeAhead, TISFSettings.MaxDefinablePolygonsPerSensor);
        }

        /// <summary>
        /// Points along the lane from offset 'from' over 'range' in driving direction (offsets grow
        /// on reversed lanes, fall otherwise): both ends and the lane points between, at most max.
        /// </summary>
        public static System.Windows.Point[] getNodesFromLane(CalculatedLane cl, double from, double range, int max)
        {
            // The far end lies range ahead in driving direction: from 20 with range 10 gives 30 on
            // a reversed lane and 10 otherwise.
            double to = from + (cl.lane.DirectionReversed ? range : -range);
            // Keeps lane vertex offsets strictly between the ends. The product is negative only
            // there, so the ends themselves are excluded and are not doubled when added below.
            List<double> offsets = cl.Segments.Values.SelectMany(seg => seg.points).Select(p => cl.OffsetPointOnLane(p))
                .Where(o => (o - from) * (o - to) < 0).Distinct().ToList();
            // Sorted to run from 'from' toward 'to', so offsets between 20 and 10 come out as 18,
            // 15, 12.
            offsets = (from < to ? offsets.OrderBy(o => o) : offsets.OrderByDescending(o => o)).ToList();
            offsets.Insert(0, from);
            offsets.Add(to);
            if (max >= 2 && offsets.Count > max)
                offsets = Enumerable.Range(0, max).Select(i => offsets[(int)((long)i * (offsets.Count - 1) / (max - 1))]).ToList();
            // Each offset becomes the first position getPositionAt yields for it. An offset that
            // yields none is dropped, so the result can hold fewer points than offsets.
            return offsets.SelectMany(o => cl.getPositionAt(o).Take(1)).Select(kv => kv.Key).ToArray();
        }

        /// <summary>
        /// Attaches the zone to the lane at position with the range ahead; it takes the lane's width.
        /// </summary>
        public bool AttachTo(LaneSettings ls, float position, float range)
        {
            Lane = ls.Key;
            Position = position;
            RangeAhead = range;
            // Width 0 makes getWidth follow the lane; the stored point list is left as it was.
            Width = 0;
            return true;
        }

        /// <summary>
        /// Detaches the zone from its lane, keeping its place as own points and its width.
        /// </summary>
        public bool DetachFrom(View_TMEMConfigurator master, LaneSettings ls, TISFConfiguration config)
        {
            // Only the lane the zone is attached to can detach it; otherwise nothing changes and
            // false is returned.
            if (ls == null || Lane != ls.Key)
                return false;
            SetPointList(getNodesFromLane(ls, config));
            // A zone that used the lane's width keeps that width as its own value once free.
            if (Width == 0)
                Width = ls.Width;
            Lane = -1;
            return true;
        }

        internal bool AdjustForNewCoordinateSystem(MDXTMEMControl TMEMControl, SmartFrame.Generic.Trafo4Param Trafo)
        {
            try {
                // Every node is mapped before the list is replaced, so if a mapping throws, the
                // points stay unchanged and false is returned.
                SetPointList(Nodes.Select(p => Trafo.TargetToOrg(p)).ToArray());
            }
            catch
            {
                return false;
            }
            return true;
        }

        public ZoneSettings() { }
        public ZoneSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A polygon of the TISF configuration (direction, disable or limit area) given by its corner points.
    /// </summary>
    [Serializable]
    public class PolygonSettings : BaseSettingsSerializable
    {
        public static string DefaultNamePrefix = "P-";

        [Browsable(false)]
        public int Key
        {
            get { return GetValue(0, "Key"); }
            set { SetValue(value, "Key"); }
        }

        [Browsable(false)]
        public string HMIName
        {
            get
            {
                string n = GetValue<string>(string.Empty, "HMIName");
                // An empty stored name falls back to prefix plus key, so key 2 shows as "P-2".
                return string.IsNullOrEmpty(n) ? DefaultNamePrefix + Key.ToString() : n;
            }
            set { SetValue(value, "HMIName"); }
        }

        [Browsable(false)]
        public ObservableList<PointF> PointList
        {
            get { return GetValue(() => new ObservableList<PointF>(), "PointList"); }
            set { SetValue(value, "PointList"); }
        }

        /// <summary>
        /// Keys of the sensors the polygon is sent to.
        /// </summary>
        [Browsable(false)]
        public ObservableList<int> Sensors
        {
            get { return GetValue(() => new ObservableList<int>(), "Sensors"); }
            set { SetValue(value, "Sensors"); }
        }

        [Browsable(false)]
        public PolygonType Type
        {
            get { return GetValue(PolygonType.DIRECTION, "Type"); }
            set { SetValue(value, "Type"); }
        }

        [Browsable(false)]
        public PolygonDirection Direction
        {
            get { return GetValue(PolygonDirection.APPROACHING, "Direction"); }
            set { SetValue(value, "Direction"); }
        }

        [Browsable(false)]
        public Color Color
        {
            get { return GetValue(Color.Red, "Color"); }
            set { SetValue(value, "Color"); }
        }

        // Speed and heading limits and flags; defaults as the traffic configurator's polygons.
        public const float DefaultSpeedXMin = -83.33f;
        public const float DefaultSpeedXMax = 83.33f;
        public const float DefaultSpeedYMin = -50f;
        public const float DefaultSpeedYMax = 50f;
        public const float DefaultHeadingMin = -180f;
        public const float DefaultHeadingMax = 180f;
        public const uint DefaultInSpeedTrackFlags = 336u;
        public const uint DefaultOutSpeedTrackFlags = 23u;
        public const uint DefaultTargetFlags = 744u;
        public const uint DefaultTrackFlagsSMv3 = 0u;
        public const uint DefaultRadarDetectionFlagsSMv3 = 0u;

        /// <summary>
        /// Each limit and flag property returns its Default constant until a value is stored.
        /// </summary>
        [Browsable(false)]
        public float XSpeedMin { get { return GetValue(DefaultSpeedXMin, "XSpeedMin"); } set { SetValue(value, "XSpeedMin"); } }
        [Browsable(false)]
        public float XSpeedMax { get { return GetValue(DefaultSpeedXMax, "XSpeedMax"); } set { SetValue(value, "XSpeedMax"); } }
        [Browsable(false)]
        public float YSpeedMin { get { return GetValue(DefaultSpeedYMin, "YSpeedMin"); } set { SetValue(value, "YSpeedMin"); } }
        [Browsable(false)]
        public float YSpeedMax { get { return GetValue(DefaultSpeedYMax, "YSpeedMax"); } set { SetValue(value, "YSpeedMax"); } }
        [Browsable(false)]
        public float HeadingMin { get { return GetValue(DefaultHeadingMin, "HeadingMin"); } set { SetValue(value, "HeadingMin"); } }
        [Browsable(false)]
        public float HeadingMax { get { return GetValue(DefaultHeadingMax, "HeadingMax"); } set { SetValue(value, "HeadingMax"); } }
        [Browsable(false)]
        public uint PolygonTrackFlagsInSpeedRange { get { return GetValue(DefaultInSpeedTrackFlags, "PolygonTrackFlagsInSpeedRange"); } set { SetValue(value, "PolygonTrackFlagsInSpeedRange"); } }
        [Browsable(false)]
        public uint PolygonTrackFlagsOutOfSpeedRange { get { return GetValue(DefaultOutSpeedTrackFlags, "PolygonTrackFlagsOutOfSpeedRange"); } set { SetValue(value, "PolygonTrackFlagsOutOfSpeedRange"); } }
        [Browsable(false)]
        public uint PolygonTargetFlags { get { return GetValue(DefaultTargetFlags, "PolygonTargetFlags"); } set { SetValue(value, "PolygonTargetFlags"); } }
        [Browsable(false)]
        public uint PolygonTrackFlagsInSpeedRangeSMv3 { get { return GetValue(DefaultTrackFlagsSMv3, "PolygonTrackFlagsInSpeedRangeSMv3"); } set { SetValue(value, "PolygonTrackFlagsInSpeedRangeSMv3"); } }
        [Browsable(false)]
        public uint PolygonRadarDetectionFlagsSMv3 { get { return GetValue(DefaultRadarDetectionFlagsSMv3, "PolygonRadarDetectionFlagsSMv3"); } set { SetValue(value, "PolygonRadarDetectionFlagsSMv3"); } }

        /// <summary>
        /// True when the polygon's track flags are the RRF (SMv3) ones.
        /// </summary>
        [Browsable(false)]
        public bool IsRRF
        {
            get { return GetValue(false, "IsRRF"); }
            set { SetValue(value, "IsRRF"); }
        }

        /// <summary>
        /// Tells the listeners that the points were edited in place.
        /// </summary>
        public void Changed()
        {
            // Assigns a copy, so the setter receives a new list instance holding the edited
            // points.
            PointList = new ObservableList<PointF>(PointList);
        }

        public static string getDispName(Enum flag)
        {
            // Underscores become spaces, so a flag named A_B shows as "A B".
            return flag.ToString().Replace('_', ' ');
        }

        public static string getToolTip(Enum flag)
        {
            // Appends the flag's numeric value in hex, so value 16 gives "NAME (0x10)".
            return string.Format("{0} (0x{1:X})", getDispName(flag), Convert.ToUInt64(flag));
        }

        public CompareTISFResult CompareSettings(PolygonSettings other)
        {
            CompareTISFResult result = new CompareTISFResult();
            // Only key, name, type, direction, colour, points and sensors are compared; the speed,
            // heading and flag limits and IsRRF are not.
            if (other == null || Key != other.Key || HMIName != other.HMIName || Type != other.Type || Direction != other.Direction
                || Color != other.Color || !PointList.SequenceEqual(other.PointList) || !Sensors.SequenceEqual(other.Sensors))
                result.HasEqualPolygones = false;
            return result;
        }

        internal bool AdjustForNewCoordinateSystem(MDXTMEMControl TMEMControl, SmartFrame.Generic.Trafo4Param Trafo)
        {
            try {
                // All points are mapped before the list is replaced, so a transform that throws
                // leaves the polygon as it was and returns false.
                PointList = new ObservableList<PointF>(PointList.Select(p => Trafo.TargetToOrg(new System.Windows.Point(p.X, p.Y)))
                    .Select(p => new PointF((float)p.X, (float)p.Y)));
            }
            catch
            {
                return false;
            }
            return true;
        }

        public PolygonSettings() { }
        public PolygonSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
