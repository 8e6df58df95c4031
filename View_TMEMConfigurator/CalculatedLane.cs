using System;
using System.Collections.Generic;
using System.Windows;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// A SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings with an encasing TMConfigurator.CalculatedSegments
    /// </summary>
    public class CalculatedLane
    {
        /// <summary>
        /// The original lane info
        /// </summary>
        public LaneSettings lane;
        /// <summary>
        /// A list of calculated segments
        /// </summary>
        public Dictionary<int, CalculatedSegment> Segments = new Dictionary<int, CalculatedSegment>();
        /// <summary>
        /// the outer rectangle of the calculated segments
        /// </summary>
        public Rect BoundingRect = Rect.Empty;

        /// <summary>
        /// the constructor
        /// </summary>
        /// <param name="ls">Lane Settings of a Lane</param>
        public CalculatedLane(LaneSettings ls)
        {
            lane = ls;
            Calc();
        }
        //calculates the derived points and filling out the outer rectangle
        private void Calc()
        {
            // A lane with no segments keeps empty Segments and BoundingRect.Empty.
            if (0 == lane.Segments.Count)
                return;
            // Segment 0 anchors the chain at offset 0; every other offset follows from it through
            // shared nodes.
            Segments[0] = new CalculatedSegment(lane, 0, 0);
            Dictionary<int, int> connectedSegmentsNodes = new Dictionary<int, int>();
            // Maps each node id at an open segment end to the segment that owns it. A node shared
            // by several segments keeps the last segment written.
            connectedSegmentsNodes[lane.Segments[0][0]] = 0;
            connectedSegmentsNodes[lane.Segments[0][lane.Segments[0].Count - 1]] = 0;

            List<int> unconnected = new List<int>();
            for (int i = 1; i < lane.Segments.Count; i++)
                unconnected.Add(i);

            while (0 < unconnected.Count)
            {
                int selected = -1;
                int x = -1;
                int connection = -1;

                // First looks for a segment whose start node touches an already placed segment, so
                // offsets carry on in the segment's own direction.
                foreach (int i in unconnected)
                {
                    x = lane.Segments[i][0];
                    if (connectedSegmentsNodes.ContainsKey(x))
                    {
                        selected = i;
                        connection = connectedSegmentsNodes[x];
                        break;
                    }
                }

                // Segment 0 is never in unconnected, so selected > 0 means a match was found.
                if (0 < selected)
                {
                    CalculatedSegment connectedSegment = Segments[connection];
                    Segments[selected] = new CalculatedSegment(lane, selected,
                        x == lane.Segments[connection][0] ? connectedSegment.OffsetS : connectedSegment.OffsetE);
                    connectedSegmentsNodes[lane.Segments[selected][lane.Segments[selected].Count - 1]] = selected;
                    unconnected.Remove(selected);
                }
                else
                {
                    foreach (int i in unconnected)
                    {
                        // Otherwise a segment joined by its end node is used, taking the
                        // connected offset as its end.
                        x = lane.Segments[i][lane.Segments[i].Count - 1];
                        if (connectedSegmentsNodes.ContainsKey(x))
                        {
                            selected = i;
                            connection = connectedSegmentsNodes[x];
                            break;
                        }
                    }
                    if (0 < selected)
                    {
                        CalculatedSegment connectedSegment = Segments[connection];
                        double junction = x == lane.Segments[connection][0] ? connectedSegment.OffsetS : connectedSegment.OffsetE;
                        CalculatedSegment probe = new CalculatedSegment(lane, selected, 0);
                        Segments[selected] = new CalculatedSegment(lane, selected,
                            junction - (probe.OffsetE - probe.OffsetS));
                    }
                    else
                    {
                        // A segment that touches nothing placed starts over at offset 0, so
                        // offsets of separate pieces can overlap.
                        selected = unconnected[0];
                        Segments[selected] = new CalculatedSegment(lane, selected, 0);
                        connectedSegmentsNodes[lane.Segments[selected][lane.Segments[selected].Count - 1]] = selected;
                    }
                    // A segment joined by its end has that end already registered, so only its
                    // start node is added.
                    connectedSegmentsNodes[lane.Segments[selected][0]] = selected;
                    unconnected.Remove(selected);
                }
            }

            // The points of a segment whose calculation failed are null, and this loop would throw
            // on them.
            foreach (CalculatedSegment cs in Segments.Values)
                foreach (Point p in cs.points)
                    BoundingRect.Union(p);
            // Grows by the full width on each side, which is twice the half width the "on lane"
            // tests use.
            BoundingRect.Inflate(lane.Width, lane.Width);
        }

        #region Utility for all Calculated Lanes
        /// <summary>
        /// Returns the segments that containes a certain point on a lane
        /// </summary>
        /// <param name="at">the certain coordinate on the lane</param>
        /// <returns></returns>
        public List<CalculatedSegment> getSegment(double at)
        {
            List<CalculatedSegment> result = new List<CalculatedSegment>();
            CalculatedSegment bestExtension = null;
            double extensionOffset = double.MaxValue;
            // Offsets may run either way, so both orders are tested.
            foreach (CalculatedSegment seg in Segments.Values)
            {
                if ((at >= seg.OffsetS && at <= seg.OffsetE) ||
                    (at >= seg.OffsetE && at <= seg.OffsetS))
                    result.Add(seg);
                else
                {
                    double offset = Math.Min(Math.Abs(at - seg.OffsetS), Math.Abs(at - seg.OffsetE));
                    if (offset < extensionOffset)
                    {
                        extensionOffset = offset;
                        bestExtension = seg;
                    }
                }
            }
            // With no segment covering 'at', the one whose end is nearest is returned, so callers
            // can extrapolate. The result is empty only when there are no segments.
            if (result.Count == 0 && bestExtension != null)
                result.Add(bestExtension);
            return result;
        }
        /// <summary>
        /// Returns the length of the lane
        /// </summary>
        /// <returns>length</returns>
        public double getLength()
        {
            if (Segments.Count > 0)
            {
                double min = double.PositiveInfinity, max = double.NegativeInfinity;
                foreach (CalculatedSegment cs in Segments.Values)
                {
                    if (min > cs.OffsetS)
                        min = cs.OffsetS;
                    if (min > cs.OffsetE)
                        min = cs.OffsetE;
                    if (max < cs.OffsetS)
                        max = cs.OffsetS;
                    if (max < cs.OffsetE)
                        max = cs.OffsetE;
                }
                try
                {
                    // Double subtraction does not throw, so the catch is never reached.
                    return max - min;
                }
                catch
                {
                    return 0.0;
                }
            }
            return 0.0;
        }
        /// <summary>
        /// Returns the offset of a Point on the lane
        /// </summary>
        /// <param name="p">a point on the lane</param>
        /// <returns>offset of the point on the lane</returns>
        public double OffsetPointOnLane(Point p)
        {
            if (Segments.Count <= 0)
                return 0;
            int foundKey = -1;
            double distSquare = double.PositiveInfinity;

            foreach (KeyValuePair<int, CalculatedSegment> seg in Segments)
            {
                // The nearest segment wins. Its start offset plus the fraction of its length gives
                // the lane offset, e.g. OffsetS 10, OffsetE 30, factor 0.25 gives 15.
                Point closePoint = VectorCalc.nextPointOnSegment(p, seg.Value.points);
                double d = (closePoint - p).LengthSquared;
                if (d < distSquare)
                {
                    distSquare = d;
                    foundKey = seg.Key;
                }
            }
            if (-1 == foundKey)
                return 0;

            CalculatedSegment ThePoint = Segments[foundKey];
            double result = ThePoint.OffsetS + (ThePoint.OffsetE - ThePoint.OffsetS) * VectorCalc.factorPointOnSegment(p, ThePoint.points);
            return result;
        }
        /// <summary>
        /// Is the point on (or close to) a lane/lane segment
        /// </summary>
        /// <param name="p">the point</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLane(Point p)
        {
            // The default tolerance is half the lane width, so points inside the lane body count
            // as on the lane.
            return isPointOnLane(p, lane.Width / 2);
        }
        /// <summary>
        /// Is the point on (or close to) a lane/lane segment
        /// </summary>
        /// <param name="p">the point</param>
        /// <param name="distance">distance that count as "on"</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLane(Point p, double distance)
        {
            if (Segments.Count <= 0)
                return false;

            double distSquare = distance * distance;
            foreach (KeyValuePair<int, CalculatedSegment> seg in Segments)
            {
                Point closePoint = VectorCalc.nextPointOnSegment(p, seg.Value.points);
                double d = (closePoint - p).LengthSquared;
                if (d <= distSquare)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Is the point on (or close to) an extension to a lane/lane segment
        /// </summary>
        /// <param name="p">the point</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneExtension(Point p)
        {
            return isPointOnLaneExtension(p, lane.Width / 2);
        }
        /// <summary>
        /// Is the point on (or close to) an extension to a lane/lane segment
        /// </summary>
        /// <param name="p">the point</param>
        /// <param name="distance">distance that count as "on"</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneExtension(Point p, double distance)
        {
            foreach (Tuple<bool, int> node in lane.getListOfEndings())
            {
                if (Segments.ContainsKey(node.Item2))
                {
                    CalculatedSegment seg = Segments[node.Item2];
                    // Item1 picks the last two points (end of the segment) or the first two
                    // (start), so p0 to p1 always points out of the lane.
                    Point p0 = node.Item1 ? seg.points[seg.points.Length - 2] : seg.points[1];
                    Point p1 = node.Item1 ? seg.points[seg.points.Length - 1] : seg.points[0];
                    // Inside the distance limit and past the end point (factor > 0.99) counts as
                    // on the outward extension.
                    if (!(distance < VectorCalc.distancePointLine(p, p0, p1)) &&
                        VectorCalc.factorPointOnSegment(p, p0, p1) > 0.99)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Is the point on the lane or one of its extension
        /// </summary>
        /// <param name="p">the point</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneInfinity(Point p)
        {
            return isPointOnLaneInfinity(p, lane.Width / 2);
        }
        /// <summary>
        /// Is the point on the lane or one of its extension
        /// </summary>
        /// <param name="p">the point</param>
        /// <param name="distance">distance that count as "on"</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneInfinity(Point p, double distance)
        {
            if (Segments.Count <= 0)
                return false;
            // Each single point may match the lane or an extension.
            return isPointOnLane(p, distance) || isPointOnLaneExtension(p, distance);
        }
        /// <summary>
        /// Are the points on the lane
        /// </summary>
        /// <param name="pts">the points</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLane(Point[] pts)
        {
            return isPointOnLane(pts, lane.Width / 2);
        }
        /// <summary>
        /// Are the points on the lane
        /// </summary>
        /// <param name="pts">the points</param>
        /// <param name="distance">distance that count as "on"</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLane(Point[] pts, double distance)
        {
            if (Segments.Count <= 0)
                return false;

            foreach (Point p in pts)
                if (!isPointOnLane(p, distance))
                    return false;
            return true;
        }
        /// <summary>
        /// Are the points on the extensions
        /// </summary>
        /// <param name="pts">the points</param>
        /// <param name="distance">distance that count as "on"</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneExtension(Point[] pts, double distance)
        {
            foreach (Point p in pts)
                if (!isPointOnLaneExtension(p, distance))
                    return false;
            return true;
        }
        /// <summary>
        /// Are the points on the lane or one of its extension
        /// </summary>
        /// <param name="pts">the points</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneInfinity(Point[] pts)
        {
            return isPointOnLaneInfinity(pts, lane.Width / 2);
        }
        /// <summary>
        /// Are all the points on the lane or one of its extension
        /// </summary>
        /// <param name="pts">the points</param>
        /// <param name="distance">distance that count as "on"</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneInfinity(Point[] pts, double distance)
        {
            if (Segments.Count <= 0)
                return false;
            // All points must be on the lane, or all on extensions; a mix of the two gives false.
            return isPointOnLane(pts, distance) || isPointOnLaneExtension(pts, distance);
        }

        /// <summary>
        /// Are the points on (or close to) an extension to a lane/lane segment
        /// </summary>
        /// <param name="pts">the points</param>
        /// <returns>true = yes, false = no</returns>
        public bool isPointOnLaneExtension(Point[] pts)
        {
            return isPointOnLaneExtension(pts, lane.Width / 2);
        }
        /// <summary>
        /// Calculates the distance of a point to the lane
        /// </summary>
        /// <param name="p">point</param>
        /// <returns>distance</returns>
        public double DistancePointToLane(Point p)
        {
            double dist = DistanceSquaredPointToLane(p);
            // With no segments the distance is infinity, and it is returned as is.
            if (double.IsPositiveInfinity(dist))
                return dist;
            return Math.Sqrt(dist);
        }
        /// <summary>
        /// Calculates the distance (squared) of a point to the lane
        /// </summary>
        /// <param name="p">point</param>
        /// <returns>distance squared</returns>
        public double DistanceSquaredPointToLane(Point p)
        {
            double bestDistSquare = double.PositiveInfinity;
            foreach (KeyValuePair<int, CalculatedSegment> seg in Segments)
            {
                Point closePoint = VectorCalc.nextPointOnSegment(p, seg.Value.points);
                double d = (closePoint - p).LengthSquared;
                if (d < bestDistSquare)
                    bestDistSquare = d;
            }
            return bestDistSquare;
        }
        /// <summary>
        /// Calculates the offset on a lane segments with a give x-coordinate
        /// </summary>
        /// <param name="X">the x-coordinate</param>
        /// <param name="trafo">the transformation of the target coordinate system in e.g. the Birdview to the lane coordinate system</param>
        /// <returns>(double)the offset to the segment or double.NaN of no offset found</returns>
        public double getOffsetOfX(double X, Trafo4Param trafo)
        {
            Point p = new Point();
            Vector vN = new Vector();
            return getOffsetOfX(X, trafo, ref p, ref vN);
        }

        /// <summary>
        /// Calculates the offset on a lane segments with a give x-coordinate
        /// </summary>
        /// <param name="X">the x-coordinate</param>
        /// <param name="trafo">the transformation of the target coordinate system in e.g. the Birdview to the lane coordinate system</param>
        /// <param name="p">(ref) the position on the found offset</param>
        /// <param name="vN">(ref) the 2D normal vector on the found offset</param>
        /// <returns>(double)the offset to the segment or double.NaN of no offset found</returns>
        public double getOffsetOfX(double X, Trafo4Param trafo, ref Point p, ref Vector vN)
        {
            // The first segment in dictionary order that crosses X wins; later crossings are
            // ignored.
            foreach (CalculatedSegment s in Segments.Values)
            {
                double result = s.getFactorOfX(X, trafo, ref p, ref vN);
                if (!double.IsNaN(result))
                    return s.OffsetS + (s.OffsetE - s.OffsetS) * result;
            }
            return double.NaN;
        }
        /// <summary>
        /// Calculates the position and 2D normal vector of a lane segment at a certain offset
        /// </summary>
        /// <param name="at">the offset on the lane</param>
        /// <returns>a list of segments (coordinate and 2D normal vector on the lane)</returns>
        public List<KeyValuePair<Point, Vector>> getPositionAt(double at)
        {
            List<KeyValuePair<Point, Vector>> result = new List<KeyValuePair<Point, Vector>>();
            List<CalculatedSegment> caseSegments = getSegment(at);
            foreach (CalculatedSegment cs in caseSegments)
            {
                Point p;
                Vector vN;
                // Segments whose normal comes out shorter than 0.1 are left out, so the list can
                // be shorter than the segments found.
                if (cs.getPositionAt(at, out p, out vN))
                    result.Add(new KeyValuePair<Point, Vector>(p, vN));
            }
            return result;
        }

        #endregion Utility for all Calculated Lanes
    }
}
