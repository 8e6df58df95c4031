/*
 * Polygon proxy: an ordered list of control points, stored by index in the inherited point set,
 * whose consecutive pairs form segments. A closed polygon also links the last point back to the
 * first. A private count tracks the stored points, and insertion and removal shift later points
 * one slot at a time so indices stay contiguous from zero. A closed polygon also reports a hit on
 * the whole object when the cursor lies inside it.
 */
using System.Collections.Generic;
using SmartFrame.Generic.Interfaces;
using System.Windows;
using System.Windows.Media;
using SD = System.Drawing;

namespace SmartFrame.Generic.ControlProxies
{
    public class Polygon : ControlLineSet
    {
        /// <summary>
        /// Number of stored points; indices 0 to _noOfPoints - 1 are occupied in the point set.
        /// </summary>
        int _noOfPoints;
        protected override System.Windows.Point RefPoint  { 
            get { 
                // The hot spot is the mean of the points, e.g. (0,0), (4,0), (4,2) give (8/3,
                // 2/3); an empty polygon returns the origin and avoids dividing by zero.
                if (_noOfPoints == 0)
                    return new System.Windows.Point(0,0);
                double xt = 0;
                double yt = 0;
                foreach (ControlPoint cp in points.Points)
                {
                    xt += cp.point.X;
                    yt += cp.point.Y;
                }
                return new System.Windows.Point(xt / _noOfPoints, yt / _noOfPoints);
            }
        }

        //
        public override KeyValuePair<ControlPoint, ControlPoint> getSegment(int No)
        {
            if (0 <= No && No < NoOfSegments)
            {
                // In a closed polygon the last segment joins the last point to point 0, e.g. with
                // 4 points segment 3 is (3, 0).
                if (Closed)
                {
                    if (No == NoOfSegments - 1)
                        return new KeyValuePair<ControlPoint, ControlPoint>(points.getCP(No), points.getCP(0));
                    else
                        return new KeyValuePair<ControlPoint, ControlPoint>(points.getCP(No), points.getCP(No + 1));
                }
                else
                    return new KeyValuePair<ControlPoint, ControlPoint>(points.getCP(No), points.getCP(No + 1));
            }
            // Out-of-range numbers fall back to the base null pair.
            return base.getSegment(No);
        }

        //
        public override KeyValuePair<int, int> getSegmentNodes(int No)
        {
            if (0 <= No && No < NoOfSegments)
            {
                if (Closed)
                {
                    if (No == NoOfSegments - 1)
                        return new KeyValuePair<int, int>(No, 0);
                    else
                        return new KeyValuePair<int, int>(No, No + 1);
                }
                else
                    return new KeyValuePair<int, int>(No, No + 1);
            }
            return base.getSegmentNodes(No);
        }
        //

        public override int NoOfSegments
        {
            // Fewer than two points give no segments; otherwise n segments when closed and n - 1
            // when open, e.g. 4 points give 4 or 3.
            get { return (_noOfPoints < 2) ? 0 : _noOfPoints - ((Closed)?0:1); }
        }

        public bool Closed { get; set; }

        public virtual bool Add(ControlPoint cp)
        {
            // Refuses, returning false, once 9999 points are stored.
            if (_noOfPoints > 9998)
                return false;
            points.addCP(_noOfPoints, cp);
            _noOfPoints++;
            return true;
        }

        public virtual bool InsertAt(int at, ControlPoint cp)
        {
            if (at < 0 || _noOfPoints > 9998)
                return false;

            // Points move up one index from the end down to at, highest first, so none is
            // overwritten; e.g. inserting at 1 among 3 points moves 2 to 3, then 1 to 2.
            for (int i = _noOfPoints; i > at; i--)
                points.addCP(i, points.removeCP(i - 1));

            points.addCP(at, cp);
            _noOfPoints++;

            return true;
        }

        public virtual ControlPoint RemoveAt(int at)
        {
            if (at < 0 || at >= _noOfPoints)
                return null;
            //
            ControlPoint retval = points.removeCP(at);
            // Later points shift down one index to close the gap and keep indices contiguous.
            for (; at < _noOfPoints - 1; at++)
                points.addCP(at, points.removeCP(at + 1));

            _noOfPoints--;
            return retval;
        }

        public void RemoveRange(int at, int count)
        {
            // Removes from the highest index downward so the shifting in RemoveAt does not move
            // points still waiting to be removed.
            for (int i = at + count - 1; i >= at; i--)
                RemoveAt(i);
        }

        public override int getHit(System.Windows.Point At, SmartFrame.Generic.Interfaces.IDpiScaling dpiScaling)
        {
            int retval = base.getHit(At, dpiScaling);

            // The inside is tested only for closed polygons and only when neither points nor edges
            // were hit; a cursor inside the polygon yields HitObject.
            if (retval == ControlPoint.NoHit && Closed)
            {
                System.Windows.Point[] listOfPoint = new System.Windows.Point[_noOfPoints];
                for (int i = 0; i < _noOfPoints; i++)
                    listOfPoint[i] = points.getCP(i).point;

                if (SmartFrame.Generic.VectorCalc.PointInPolygon(At, listOfPoint))
                    retval = HitObject;
            }
            return retval;
        }

    }
}
