/*
 * Holds the stored settings of one lane: its nodes as keyed positions, its segments as ordered
 * lists of node keys, its measure zones, width, traffic type and direction, and which borders to
 * show, each kept by name through GetValue and SetValue with a default. The geometry helpers look
 * nodes and segments up by key and keep connected segments consistent: updateDependingNodes moves
 * a node and repositions the second node of every segment that starts at an affected end,
 * recursing for each moved node, and updateSwappedDependencies recomputes the Swapped flags of
 * segments joined at a segment's ends. CompareSettings and AdjustForNewCoordinateSystem serve
 * comparison and coordinate conversion.
 */
using SmartFrame.Generic;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public class LaneSettings : BaseSettingsSerializable, ICompareSettings<LaneSettings, CompareTISFResult>, SmartFrame.Generic.Interfaces.HMINamedObject
    {
        /// <summary>
        /// Default for Width; loadedSpline also compares Width against this value exactly.
        /// </summary>
        public const float DefLaneWidth = 3.5f;
        /// <summary>
        /// Prefix of the name built by ToString, which HMIName also falls back to.
        /// </summary>
        public static string DefaultNamePrefix="Lane-";

        [Browsable(false)]
        public int Key
        {
            get { return GetValue<int>(0,"Key"); }
            set { SetValue(value, "Key"); }
        }

        #region HMI
        [Browsable(false)]
        public string HMIName
        {
            get {
                // A null or empty stored name falls back to ToString, so a lane with Key 7 and no
                // name reads as Lane-7, and setting an empty name restores that generated name.
                string n = GetValue<string>(string.Empty, "HMIName");
                if (string.IsNullOrEmpty(n))
                    return this.ToString();
                return n;
            }
            set { SetValue(value, "HMIName"); }
        }
        #endregion

        #region Measure Zones
        [Browsable(false)]
        public ObservableDictionary<int, MeasureZoneSettings> MeasureZones
        {
            get { return GetValue<ObservableDictionary<int, MeasureZoneSettings>>(() => new ObservableDictionary<int, MeasureZoneSettings>(), "MeasureZones"); }
            set { SetValue(value, "MeasureZones"); }
        }
        #endregion

        #region Nodes
        [Browsable(false)]
        public ObservableList<LanePoint> Nodes
        {
            // LanePoint is a struct, so changing an entry means assigning a new value at its
            // index, as updateDependingNodes and AdjustForNewCoordinateSystem do.
            get { return GetValue<ObservableList<LanePoint>>(() => new ObservableList<LanePoint>(), "Nodes"); }
            set { SetValue(value, "Nodes"); }
        }

        /// <summary>
        /// Linear scan returning the index of the first node with the key, or -1 when none matches.
        /// </summary>
        public int findNodeNo(int key)
        {
            for (int i = 0; i < this.Nodes.Count; i++)
                if (this.Nodes[i].Key == key)
                    return i;
            return -1;
        }

        /// <summary>
        /// Returns LanePoint.Empty, whose Key is -1 and whose isEmpty is true, when the key is
        /// absent; callers test isEmpty before using the position.
        /// </summary>
        public LanePoint findNode(int key)
        {
            int nr =  findNodeNo(key);
            if (0 <= nr) return this.Nodes[nr];
            return LanePoint.Empty;
        }

        /// <summary>
        /// Returns one more than the largest key, counting up from zero, so an empty list gives 1
        /// and keys 2 and 5 give 6. LaneSegment stores only keys 0 to 254, so a key above 254 from
        /// here cannot be put into a segment.
        /// </summary>
        public int findNextNodeKey()
        {
            int max = 0;
            foreach (LanePoint lp in this.Nodes)
                if (max<lp.Key) max=lp.Key;
            return max+1;
        }
        #endregion

        #region Segments
        [Browsable(false)]
        public ObservableList<LaneSegment> Segments
        {
            // Each segment refers to nodes only by Key; positions are looked up in Nodes.
            get { return GetValue<ObservableList<LaneSegment>>(() => new ObservableList<LaneSegment>(), "Segments"); }
            set { SetValue(value, "Segments"); }
        }
        #endregion

        #region Line Width

        /// <summary>
        /// The width of the line in meters
        /// </summary>
        [Browsable(false)]
        public float Width
        {
            get { return GetValue<float>(DefLaneWidth, "Width"); }
            set { SetValue(value, "Width"); }
        }
        #endregion

        #region Lane Types
        public enum LaneTrafficType
        {
            NoRestriction,
            NoCars,
            Oncoming,
        }
        /// <summary>
        /// The getter and setter of TrafficDirectionType map these values onto the three stored
        /// flags BiDirectional, DirectionReversed and DirectionNotDefined.
        /// </summary>
        public enum LaneTrafficDirectionType
        {
            ToStartPoint,
            ToEndPoint,
            BothDirections,
            ToStartPointBD,
            ToEndPointBD
        }

        [Browsable(false)]
        public LaneTrafficType TrafficType
        {
            get { return GetValue<LaneTrafficType>(LaneTrafficType.NoRestriction, "TrafficType"); }
            set { SetValue(value, "TrafficType"); }
        }

        [Browsable(false)]
        public LaneTrafficDirectionType TrafficDirectionType
        {
            get
            {
                // With BiDirectional set, DirectionNotDefined takes priority and yields
                // BothDirections; otherwise DirectionReversed picks the end-point variant. Without
                // BiDirectional, DirectionNotDefined is ignored.
                if (BiDirectional)
                {
                    if (DirectionNotDefined)
                        return LaneTrafficDirectionType.BothDirections;
                    if (!DirectionReversed)
                        return LaneTrafficDirectionType.ToStartPointBD;
                    return LaneTrafficDirectionType.ToEndPointBD;
                }
                else {
                    if (!DirectionReversed)
                        return LaneTrafficDirectionType.ToStartPoint;
                    return LaneTrafficDirectionType.ToEndPoint;
                }
            }
            // Every case writes all three flags, so any value that is set reads back unchanged;
            // BothDirections also sets DirectionReversed. A value outside the enum matches no case
            // and leaves the flags as they were.
            set {
                switch (value)
                {
                case LaneSettings.LaneTrafficDirectionType.ToStartPoint:
                    BiDirectional=false;
                    DirectionReversed=false;
                    DirectionNotDefined=false;
                    break;
                case LaneSettings.LaneTrafficDirectionType.ToEndPoint:
                    BiDirectional=false;
                    DirectionReversed=true;
                    DirectionNotDefined=false;
                    break;
                case LaneSettings.LaneTrafficDirectionType.ToEndPointBD:
                    BiDirectional=true;
                    DirectionReversed=true;
                    DirectionNotDefined=false;
                    break;
                case LaneSettings.LaneTrafficDirectionType.ToStartPointBD:
                    BiDirectional=true;
                    DirectionReversed=false;
                    DirectionNotDefined=false;
                    break;
                case LaneSettings.LaneTrafficDirectionType.BothDirections:
                    BiDirectional=true;
                    DirectionReversed=true;
                    DirectionNotDefined=true;
                    break;
                }
            }
        }

        public static bool IsDirectionReversed(LaneTrafficDirectionType dirType)
        {
            // True for ToEndPoint, ToEndPointBD and BothDirections, which matches the
            // DirectionReversed flag the setter writes for each of these values.
            return !(LaneSettings.LaneTrafficDirectionType.ToStartPoint == dirType ||
                LaneSettings.LaneTrafficDirectionType.ToStartPointBD == dirType);
        }

        [Browsable(false)]
        public bool DirectionNotDefined
        {
            get { return GetValue<bool>(false, "DirectionNotDefined"); }
            set { SetValue(value, "DirectionNotDefined"); }
        }

        [Browsable(false)]
        public bool DirectionReversed
        {
            get { return GetValue<bool>(false, "DirectionReversed"); }
            set { SetValue(value, "DirectionReversed"); }
        }

        [Browsable(false)]
        public bool BiDirectional
        {
            get { return GetValue<bool>(false, "BiDirectional"); }
            set { SetValue(value, "BiDirectional"); }
        }

        #endregion

        #region Line Borders
        /// <summary>
        /// Left Border is Bit 0, Right is Bit 1, LeftDist Bit 2, RightDist Bit 3
        /// </summary>
        [Browsable(false)]
        public uint ShowBorder
        {
            // Default 3 sets bits 0 and 1, showing both borders without their distances.
            get { return GetValue<uint>(3, "ShowBorder"); }
            set { SetValue(value, "ShowBorder"); }
        }
        [Browsable(false)]
        public bool ShowLeftBorder
        {
            get { return 1 == (ShowBorder & 1); }
            // Each flag property reads ShowBorder, sets its bit or clears it with the complement
            // mask, and writes the whole value back, leaving the other bits untouched.
            set { if (value) ShowBorder |= 1; else ShowBorder &= 0xFFFFFFFE; }
        }
        [Browsable(false)]
        public bool ShowRightBorder
        {
            get { return 2 == (ShowBorder & 2); }
            set { if (value) ShowBorder |= 2; else ShowBorder &= 0xFFFFFFFD; }
        }
        [Browsable(false)]
        public bool ShowLeftDistance
        {
            get { return 4 == (ShowBorder & 4); }
            set { if (value) ShowBorder |= 4; else ShowBorder &= 0xFFFFFFFB; }
        }
        [Browsable(false)]
        public bool ShowRightDistance
        {
            get { return 8 == (ShowBorder & 8); }
            set { if (value) ShowBorder |= 8; else ShowBorder &= 0xFFFFFFF7; }
        }

        #endregion

        #region if loaded from an old Spline style fill with spline settings
        [Browsable(false)]
        internal bool loadedSpline
        {
            // Reads true only while the stored flag is set, the lane has no measure zones and
            // Width still equals DefLaneWidth exactly; adding a zone or changing the width makes
            // it read false without clearing the stored flag.
            get { return GetValue<bool>(false, "loadedSpline") && 0 == MeasureZones.Count && DefLaneWidth == Width; }
            set { SetValue(value, "loadedSpline"); }
        }
        #endregion

        /// <summary>
        /// Returns the index of the first segment that contains the key at any position, or -1 when
        /// no segment does.
        /// </summary>
        public int findSegmentFromNode(int Key)
        {
            for (int i = 0; i < this.Segments.Count; i++)
            {
                LaneSegment seg = this.Segments[i];
                for (int l = 0; l < seg.Count; l++)
                    if (Key == seg[l])
                        return i;
            }
            return -1;
        }

        // <Boolean> if point is Start / if false - Point is the end
        // <Int> points Key
        public List<Tuple<bool, int>> getListOfEndings()
        {
            return new List<Tuple<bool, int>>(){Tuple.Create(false, 0),
                Tuple.Create(true, 0)};
        }

        //Gives information about segments, that is the predessor or follower
        public bool findSegmentNeighbours(int forSegment, List<int> predecessor, List<int> follower)
        {
            // Both lists are emptied first, so after a false result they are empty.
            predecessor.Clear();
            follower.Clear();
            // security breaker
            if (0 > forSegment ||
                forSegment >= Segments.Count)
                return false;
            // get segment
            LaneSegment ls = Segments[forSegment];
            // A segment needs at least two keys to have a distinct start and end.
            if (2 > ls.Count)
                return false;
            // get Points
            int key1 = ls[0];
            int key2 = ls[ls.Count - 1];
            for (int i = 0; i < Segments.Count; i++)
                if (i != forSegment)
                {
                    LaneSegment next = Segments[i];
                    if (2 > next.Count) continue;
                    // For an unswapped segment, an unswapped segment starting at its end key is a
                    // follower, while a swapped segment starting at its start key, or an unswapped
                    // one ending there, is a predecessor; the swapped branch mirrors these roles.
                    // For example, unswapped segments [1,2,3] and [3,4] make the second a follower
                    // of the first. The else-if chain adds each segment to at most one list, and
                    // other combinations, such as an unswapped segment ending at key2, are not
                    // reported.
                    if (!ls.Swapped)
                    {
                        if (next[0] == key2 && !Segments[i].Swapped)
                            follower.Add(i);
                        else if (next[0] == key1 && Segments[i].Swapped)
                            predecessor.Add(i);
                        else if (next[next.Count - 1] == key1 && !Segments[i].Swapped)
                            predecessor.Add(i);
                    }
                    else
                    {
                        if (next[0] == key2 && Segments[i].Swapped)
                            predecessor.Add(i);
                        else if (next[0] == key1 && !Segments[i].Swapped)
                            follower.Add(i);
                        else if (next[next.Count - 1] == key1 && Segments[i].Swapped)
                            follower.Add(i);
                    }
                }
            // True means the segment was valid, even when both lists stay empty.
            return true;
        }

        /// <summary>
        /// finds the reference node and the bearing of a node, that is the second node of a following segment
        /// </summary>
        public bool findNodeLimiters(LanePoint lp, ref LanePoint refNode, ref System.Windows.Vector bearing)
        {
            // The loop starts at 1, so segment 0 is never matched; lp is looked for only as the
            // second key of a segment.
            for (int i = 1; i < Segments.Count; i++)
            {
                LaneSegment ls = Segments[i];
                if (2 <= ls.Count && lp.Key == ls[1])
                {
                    // If the first node is missing, refNode is left as LanePoint.Empty when false
                    // is returned.
                    refNode = findNode(ls[0]);
                    if (refNode.isEmpty)
                        return false;
                    // The bearing runs from the reference node to lp and is not normalized; a
                    // reference at (0,0) and lp at (3,4) give (3,4), and a swapped segment gives
                    // (-3,-4).
                    bearing = new System.Windows.Vector(lp.Position.X - refNode.Position.X, lp.Position.Y - refNode.Position.Y);
                    if (ls.Swapped)
                        bearing = -bearing;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles a move of one of the first two nodes of segment 0: every later segment that
        /// starts at segment 0's first node gets its second node repositioned along the new
        /// direction of segment 0. Segments must not be empty.
        /// </summary>
        private void updateChangedNodes(LanePoint lp, Dictionary<int, LanePoint> changedNodes)
        {
            LaneSegment ls = Segments[0];
            // can only be part of segment 0
            if (lp.Key != ls[0] && lp.Key != ls[1])
                return;
            // find point 
            int nr = findNodeNo(ls[0]);
            if (0>nr) return;
            // refOrg is the stored position, which is still the old one because
            // updateDependingNodes writes lp into Nodes only after this call.
            System.Windows.Point refOrg = Nodes[nr].Position.getPoint();
            // get bearing
            System.Windows.Point newRefOrg = refOrg;
            System.Windows.Vector bearing = new System.Windows.Vector();
            // When the first node moves, the origin moves with it and the bearing points to the
            // unchanged second node; when the second node moves, the origin stays put and the
            // bearing points to lp's new position.
            if (lp.Key == ls[0])
            {
                int nr2 = findNodeNo(ls[1]);
                if (0 > nr2) return;
                newRefOrg = lp.Position.getPoint();
                bearing = Nodes[nr2].Position.getPoint() - newRefOrg;
            }
            else
                bearing = lp.Position.getPoint() - newRefOrg;
            bearing.Normalize();
            // update position
            for (int i = 1; i < Segments.Count; i++)
            {
                LaneSegment ls2 = Segments[i];
                if (2<= ls2.Count && ls2[0] == ls[0])
                {
                    LanePoint lpToChange = findNode(ls2[1]);
                    if (!lpToChange.isEmpty)
                    {
                        // The dependent node keeps its distance from the old origin but is placed
                        // on the new bearing, negated for a swapped segment. Example: origin
                        // moving from (0,0) to (1,0) with bearing (1,0) and a node at (0,5) gives
                        // (6,0), or (-4,0) when swapped.
                        double dist = (lpToChange.Position.getPoint() - refOrg).Length;
                        if (ls2.Swapped) dist = -dist;
                        lpToChange.Position = (newRefOrg + bearing * dist).getPointF();
                        // Entries are keyed by segment index, so a later write for the same
                        // segment replaces the earlier one.
                        changedNodes[i] = lpToChange;
                    }
                }
            }
        }

        /// <summary>
        /// finds all nodes, that are changing if the Point changes. This is the respective follower of the segment
        /// of the position after this one.
        /// </summary>
        /// <param name="lp">the LanePoint to change</param>
        /// <param name="SegId">the Id, that belongs to lp (can not be -1)</param>
        private void updateChangedNodes(LanePoint lp, int SegId, Dictionary<int, LanePoint> changedNodes)
        {
            // Mirrors the segment 0 case at the end of segment SegId: the reference is its last
            // node, and only segments after SegId that start at that node are adjusted. SegId must
            // be a valid index of a segment with at least two keys.
            LaneSegment ls = Segments[SegId];
            // can only be one of the last two nodes of the segment
            if (lp.Key != ls[ls.Count - 1] && lp.Key != ls[ls.Count - 2])
                return;
            // find point 
            int nr = findNodeNo(ls[ls.Count - 1]);
            if (0 > nr) return;
            System.Windows.Point refOrg = Nodes[nr].Position.getPoint();
            // get bearing
            System.Windows.Point baseOrg = refOrg;
            System.Windows.Vector bearing = new System.Windows.Vector();
            if (lp.Key == ls[ls.Count - 1])
            {
                int nr2 = findNodeNo(ls[ls.Count - 2]);
                if (0 > nr2) return;
                baseOrg = lp.Position.getPoint();
                // In both branches the bearing points from the penultimate node toward the last
                // one; it is then reversed when the SegId segment is swapped.
                bearing = baseOrg - Nodes[nr2].Position.getPoint();
            }
            else
                bearing = refOrg - lp.Position.getPoint();
            bearing.Normalize();
            if (ls.Swapped)
                bearing = -bearing;
            // update position
            for (int i = SegId + 1; i < Segments.Count; i++)
            {
                LaneSegment ls2 = Segments[i];
                if (2 <= ls2.Count && ls2[0] == ls[ls.Count - 1])
                {
                    LanePoint lpToChange = findNode(ls2[1]);
                    if (!lpToChange.isEmpty)
                    {
                        double dist = (lpToChange.Position.getPoint() - refOrg).Length;
                        if (ls2.Swapped) dist = -dist;
                        lpToChange.Position = (baseOrg + bearing * dist).getPointF();
                        changedNodes[i] = lpToChange;
                    }
                }
            }
        }

        /// <summary>
        /// finds the nodes of Segments, that depend of the change of the new position lp.
        /// it will update all changed nodes and lp
        /// </summary>
        /// <param name="lp">the new position</param>
        /// <param name="SegId">the segment, that is involved</param>
        public void updateDependingNodes(LanePoint lp, int SegId)
        {
            // Nothing moves for a segment with fewer than two keys, or when lp's key is not among
            // Nodes.
            if (2 > Segments[SegId].Count)
                return;
            
            int nr = findNodeNo(lp.Key);
            if (0 > nr)
                return;
            
            Dictionary<int, LanePoint> ChangedNodes = new Dictionary<int,LanePoint>(); // bad code => use this only one time !!!
            // Both helpers must run before Nodes[nr] is overwritten, since they read the moved
            // node's old position as the distance origin; the end-of-segment call replaces entries
            // that share a segment index.
            updateChangedNodes(lp, ChangedNodes); // changes ChangedNodes, if it is at the beginning
            updateChangedNodes(lp, SegId, ChangedNodes); // changes ChangedNodes, if it is at the end of Segment 
            Nodes[nr] = lp;
            // Each moved node is the second key of segment kvp.Key, so the recursive call lets
            // that segment's own followers move too, propagating the change along the chain.
            foreach (KeyValuePair<int, LanePoint> kvp in ChangedNodes)
                updateDependingNodes(kvp.Value, kvp.Key);
        }

        /// <summary>
        /// Sets the Swapped flag of segment ls, stored at index id, from its geometry against the
        /// neighbouring segment p. If both start at the same node, ls becomes swapped when
        /// factorPointOnSegment of ls's second node on the line from the shared node to p's second
        /// node is negative. If p ends where ls starts, ls takes the opposite of p.Swapped when the
        /// factor of ls's second node on p's last step is below 1, and the same value otherwise.
        /// </summary>
        private void updateSwappedDependencies(LaneSegment p, int id, LaneSegment ls)
        {
            if (2 > p.Count || 2 > ls.Count)
                return;

            if (p[0] == ls[0])
            {
                // An exception while reading the positions leaves ls.Swapped as it was.
                try
                {
                    //calc bearing 
                    System.Windows.Point rp = findNode(ls[0]).Position.getPoint();
                    System.Windows.Point n2 = findNode(p[1]).Position.getPoint();
                    System.Windows.Point n3 = findNode(ls[1]).Position.getPoint();
                    ls.Swapped = (0 > n3.factorPointOnSegment(rp, n2));
                }
                catch { }
            }
            else if (p[p.Count - 1] == ls[0])
            {
                try
                {
                    //calc bearing 
                    System.Windows.Point rp = findNode(ls[0]).Position.getPoint();
                    System.Windows.Point v3 = findNode(p[p.Count - 2]).Position.getPoint();
                    System.Windows.Point v4 = findNode(ls[1]).Position.getPoint();
                    if (1 > v4.factorPointOnSegment(v3, rp))
                        ls.Swapped = !p.Swapped;
                    else
                        ls.Swapped = p.Swapped;
                }
                catch { }
            }
            // The copy is written back in every case, including when neither end matches.
            Segments[id] = ls;
        }

        public void updateSwappedDependencies(int SegId)
        {
            LaneSegment ls = Segments[SegId];
            if (2 > ls.Count)
                return;
            // Segment 0 has no predecessor; for any other segment, the predecessor is the first
            // segment containing this segment's start key.
            int predecessor = 0 < SegId ? findSegmentFromNode(ls[0]) : -1;
            // ls is reloaded because the helper stored an updated copy, and the later loop must
            // use the new flag.
            if (0 <= predecessor) { updateSwappedDependencies(Segments[predecessor], SegId, ls); ls = Segments[SegId]; }
            // Every later segment starting at this segment's last key has its flag recomputed; an
            // empty segment reads -1 at index 0 and so never matches a valid key.
            for (int i = SegId + 1; i < Segments.Count; i++)
                if (Segments[i][0] == ls[ls.Count - 1])
                    updateSwappedDependencies(ls, i, Segments[i]);
        }


        public LaneSettings() { }
        /// <summary>
        /// Deserialization hands the stored values to the base class; GetObjectData adds nothing
        /// beyond what the base writes.
        /// </summary>
        public LaneSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public override string ToString()
        {
            return DefaultNamePrefix+Key.ToString();
        }

        public CompareTISFResult CompareSettings(LaneSettings other)
        {
            // Returns null for a null argument, unlike LocationSettings.CompareSettings, which
            // returns a fresh result.
            if (null == other)
                return null;
            CompareTISFResult result = new CompareTISFResult();
            // Lanes count as different if the key, the shared comparison in TISFSettings.areEqual
            // or the HMI name differs.
            if (Key != other.Key || !TISFSettings.areEqual(this, other) ||
                !this.HMIName.Equals(other.HMIName))
                result.HasEqualLanes = false;
            // compare measure Zones
            if (MeasureZones.Count == other.MeasureZones.Count)
            {
                // With equal counts, finding every key of this lane in the other means both hold
                // the same keys; the loop stops at the first missing key and otherwise merges each
                // zone's own comparison into the result.
                foreach (MeasureZoneSettings mzs in MeasureZones.Values)
                {
                    if (!other.MeasureZones.ContainsKey(mzs.Key))
                        result.HasEqualMeasureZones = false;
                    if (!result.HasEqualMeasureZones)
                        break;
                    result.Merge(mzs.CompareSettings(other.MeasureZones[mzs.Key]));
                }
            }
            else result.HasEqualMeasureZones = false;

            return result;
        }

        internal bool AdjustForNewCoordinateSystem(MDXTMEMControl TMEMControl, SmartFrame.Generic.Trafo4Param Trafo)
        {
            // Each node keeps its key and gets its position converted by Trafo.TargetToOrg. If a
            // conversion throws, false is returned; nodes before the failing one are already
            // converted, while the rest keep their old positions.
            try {
                for (int i = 0; i < Nodes.Count; i++)
                    Nodes[i] = new LanePoint(Nodes[i].Key,Trafo.TargetToOrg(Nodes[i].Position.getPoint()).getPointF());
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
