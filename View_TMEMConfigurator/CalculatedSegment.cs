using System.Windows;
using SmartFrame.Generic;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// A lane segment derived with points based on a b-spline. 
    /// </summary>
    public class CalculatedSegment
    {
        /// <summary>
        /// Start offset of this segment. This value can differ from one of its connected segments due to lane width.
        /// </summary>
        public double OffsetS
        {
            get;
            private set;
        }
        /// <summary>
        /// End offset of this segment with the same restrictiones as for OffSetS
        /// </summary>
        public double OffsetE { get; private set; }
        /// <summary>
        /// Length of this segment. 
        /// </summary>
        public double Length
        {
            get
            {
                return System.Math.Abs(OffsetE - OffsetS);
            }
        }
        /// <summary>
        /// Is the offset decrementing(true) or incrementing(false)
        /// </summary>
        public bool Swapped
        {
            get
            {
                return OffsetS > OffsetE;
            }
        }
        /// <summary>
        /// The derived points.
        /// </summary>
        public Point[] points { get; private set; }
        /// <summary>
        /// The constructor: calculates the derived points for rendering
        /// </summary>
        /// <param name="ls">Lane Settings of a Lane</param>
        /// <param name="key">Index of the lane segment needed to be derived</param>
        /// <param name="offset">Start offset of this segment</param>
        public CalculatedSegment(LaneSettings ls, int key, double offset)
        {
            // Both offsets start equal, so a segment that fails or has fewer than 2 nodes has
            // length 0.
            OffsetE = OffsetS = offset;
            LaneSegment segment = ls.Segments[key];

            double length = 0;
            try
            {
                {
                    int pkt = segment.Count;
                    // Fewer than 2 nodes leaves points null, and callers that read points will
                    // throw.
                    if (pkt < 2)
                        return;
                    else if (pkt == 2)
                    {
                        points = new Point[2];
                        points[0] = PointCalc.getPoint(ls.findNode(segment[0]).Position);
                        points[1] = PointCalc.getPoint(ls.findNode(segment[1]).Position);
                    }
                    else if (pkt == 3)
                    {
                        Point[] pts = new Point[4];
                        pts[0] = PointCalc.getPoint(ls.findNode(segment[0]).Position);
                        // The middle node is doubled to give the spline the 4 control points it is
                        // fed for longer segments.
                        pts[2] = pts[1] = PointCalc.getPoint(ls.findNode(segment[1]).Position);
                        pts[3] = PointCalc.getPoint(ls.findNode(segment[2]).Position);
                        points = BSpline.GetPoints(pts);
                    }
                    else
                    {
                        Point[] pts = new Point[pkt];
                        for (int i = 0; i < pkt; i++)
                            pts[i] = PointCalc.getPoint(ls.findNode(segment[i]).Position);
                        points = BSpline.GetPoints(pts);
                    }
                }
            }
            catch
            {
                points = null;
                return;
            }

            for (int i = 1; i < points.Length; i++)
                length += (points[i] - points[i - 1]).Length;
            // A swapped segment runs toward smaller offsets, e.g. offset 100 and length 30 gives
            // OffsetE 70.
            if (segment.Swapped)
                OffsetE -= length;
            else
                OffsetE += length;
        }
        /// <summary>
        /// Find the position and the 2D normal vector at a certain offset to the center
        /// </summary>
        /// <param name="pos">the certain offset</param>
        /// <param name="p">(out) the position</param>
        /// <param name="vN">(out) the 2D normal vector</param>
        /// <returns>true: if the offset is in this segment, false otherwise</returns>
        public bool getPositionAt(double pos, out Point p, out Vector vN)
        {
            // Turns the lane offset into a distance from the segment start, whichever way the
            // offsets run.
            if (OffsetE > OffsetS)
                pos -= OffsetS;
            else
                pos = OffsetS - pos;

            p = VectorCalc.getPointAt(pos, points, out vN);
            // A normal shorter than 0.1 is read as the offset being off this segment.
            return vN.Length > 0.1;
        }
        /// <summary>
        /// determines a fraction of the points array, that is supposed to in between of two offsets
        /// </summary>
        /// <param name="min">beginning offset</param>
        /// <param name="max">end offset</param>
        /// <returns>an array of points, that are inbetween these offsets</returns>
        public Point[] getSubsegment(double min, double max)
        {
            if (OffsetE > OffsetS)
            {
                min -= OffsetS;
                max -= OffsetS;
            }
            else
            {
                min = OffsetS - min;
                max = OffsetS - max;
            }
            return VectorCalc.getSubsegment(points, min, max);
        }
        /// <summary>
        /// determines a fraction of the points array, that is supposed to in between of two offsets
        /// </summary>
        /// <param name="min">beginning offset</param>
        /// <param name="max">end offset</param>
        /// <returns>an array of points, that are inbetween these offsets, including a surrounding line</returns>
        public Point[] getEnclosedSubsegment(double min, double max)
        {
            // Unlike getSubsegment, min and max go in unchanged, so the caller passes distances
            // along the segment, not lane offsets.
            return VectorCalc.getSubsegment(points, min, max);
        }
        /// <summary>
        /// the offset of a lane that carries points with a certain X inside the trapezoidal region, with prediction wheres belonging points and normal vector
        /// </summary>
        /// <param name="X">a certaint X-coordinate</param>
        /// <param name="trafo">Transformation of the target system to the actual used coordinate</param>
        /// <param name="p">(ref) predicted point  position on a found offset (if found)</param>
        /// <param name="vN">(ref) predicted offset normal vector (if found)</param>
        /// <returns>offset found</returns>
        public double getFactorOfX(double X, Trafo4Param trafo, ref Point p, ref Vector vN)
        {
            if (0 == points.Length)
                return double.NaN;
            p = points[0];
            Point os = trafo.TargetToOrg(p);
            double last = os.X - X;
            double startDiff = -last;
            // X within 0.1 of the first point gives fraction 0.
            if (System.Math.Abs(last) < 0.1)
            {
                if (points.Length > 1)
                    vN = VectorCalc.getNormal(points[1] - p);
                return 0.0;
            }
            // A zero-length segment cannot be turned into a fraction.
            if (Length == 0)
                return double.NaN;

            double calc = 0.0;
            Point next;
            for (int i = 1; i < points.Length; i++)
            {
                next = points[i];
                Point on = trafo.TargetToOrg(next);
                if (i == 1)
                    startDiff = on.X - os.X;

                if (System.Math.Abs(on.X - X) < 0.1)
                {
                    vN = next - p;
                    calc += vN.Length;
                    p = next;
                    vN = VectorCalc.getNormal(vN);
                    return calc / Length;
                }
                // A sign change between two neighbouring points means X lies between them;
                // interpolate, e.g. os.X 2, on.X 6, X 3 gives f 0.25.
                if ((on.X - X) * (os.X - X) < 0)
                {
                    double f = System.Math.Abs(os.X - X) / System.Math.Abs(os.X - on.X);
                    vN = f * (next - p);
                    calc += vN.Length;
                    p += vN;
                    vN = VectorCalc.getNormal(vN);
                    return calc / Length;
                }

                calc += (next - p).Length;
                p = next;
                os = on;
            }

            if (points.Length >= 2)
            {
                // X is before the start: extrapolate along the first piece, giving a negative
                // fraction.
                if (last * startDiff > 0)
                    return -(points[1] - points[0]).Length * last / startDiff / Length;
                os = trafo.TargetToOrg(points[points.Length - 1]);
                Point os2 = trafo.TargetToOrg(points[points.Length - 2]);
                last = os.X - X;
                startDiff = os2.X - os.X;
                // X is past the end: extrapolate along the last piece, giving a fraction above 1.
                if (last * startDiff > 0)
                    return 1.0 + (os2 - os).Length * last / startDiff / Length;
            }

            return double.NaN;
        }
    }
}
