/*
 * Turns control points into a sampled curve through BSpline.GetPoints, sums its arc length and
 * answers every query by distance along that polyline. setPoints must run first with at least four
 * points. After that, each t in [0,1] maps to the distance t*Length, and the segments are walked
 * to find a point plus the VectorCalc.getNormal value of the containing segment. CalcSegments and
 * ApproximatePointByXValue build on these queries to emit Line2D segments, optionally shifted
 * sideways, or to find the sample nearest an X value.
 */
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Lanes
{
    public class BezierLane
    {
        /// <summary>
        /// Highest control point index kept in cPoints, so at most eight points (indices 0 to 7)
        /// are stored for debug drawing.
        /// </summary>
        private static int DEGREE = 7;

        /// <summary>
        /// Stays null until setPoints gets four or more points; while null, every query returns
        /// false or zeros.
        /// </summary>
        private Point[] points = null;
        public double Length { get; private set; }

        List<PointF> cPoints = new List<PointF>();

        public BezierLane()
        {
        }

        /// <summary>
        /// Fewer than four points leave the old curve, control points and Length untouched;
        /// otherwise the spline is recomputed from all points.
        /// </summary>
        public void setPoints(List<PointF> points)
        {
            if(points.Count < 4)
            {
                return;
            }

            Point[] temp = new Point[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                setPoint(i, points[i].X, points[i].Y);
                temp[i] = new Point(points[i].X, points[i].Y);
            }

            this.points = BSpline.GetPoints(temp);

            // Length is the sum of the straight sample segments, e.g. samples (0,0),(3,0),(3,4)
            // give 3 + 4 = 7.
            Length = 0;
            for (int i = 1; i < this.points.Length; i++)
            {
                Length += (this.points[i] - this.points[i - 1]).Length;
            }

        }

        /// <summary>
        /// Clamps t and scales it by Length, so t is a fraction of arc length: with Length 7, t =
        /// 0.5 asks for the point 3.5 units along.
        /// </summary>
        public bool getPositionAt(double t, out Point p, out Vector vN)
        {
            if (t < 0) t = 0;
            else if (t > 1) t = 1;

            return getPointAt(t * Length, out p, out vN);
        }

        /// <summary>
        /// With no curve or fewer than two samples, returns false with a zero point and zero
        /// vector; distances within 0.01 of either end snap to the first or last sample.
        /// </summary>
        public bool getPointAt(double pos, out Point p, out Vector vN)
        {
            if (this.points != null && this.points.Length > 1)
            {
                if (pos < 0.01)
                {
                    p = this.points[0];
                    vN = VectorCalc.getNormal(this.points[1] - this.points[0]);
                    return true;
                }
                else if (pos > this.Length - 0.01)
                {
                    p = this.points[this.points.Length - 1];
                    vN = VectorCalc.getNormal(this.points[this.points.Length - 1] - this.points[this.points.Length - 2]);
                    return true;
                }
                // Subtracts whole segment lengths until the rest falls inside one segment: with
                // segments 3 and 4 and pos 5, 2 remains, giving fraction 2/4 = 0.5 of segment two.
                for (int i = 0; i < this.points.Length - 1; i++)
                {
                    Vector v = this.points[i + 1] - this.points[i];
                    if (v.Length < pos) pos -= v.Length;
                    else
                    {
                        if (pos > 0.01)
                        {
                            pos = pos / v.Length;
                        }
                        p = this.points[i] + v * pos;
                        vN = VectorCalc.getNormal(v);
                        return true;
                    }
                }
            }
            p = new Point();
            vN = new Vector();
            return false;
        }

        /// <summary>
        /// Returns the negated normal at arc fraction t, or (0,0) when no curve is set.
        /// </summary>
        public PointF orthogonal(double t)
        {
            Point p;
            Vector vN;



            if (!getPositionAt(t, out p, out vN)) return new PointF(0, 0);
            return new PointF((float)-vN.X, (float)-vN.Y);
        }

        /// <summary>
        /// Out-of-range t or a missing curve yield (0,0), which callers cannot tell from a real
        /// point at the origin.
        /// </summary>
        public PointF getPoint(double t, int degree, bool weighted)
        {
            if (t < 0 || t > 1)
            {
                return new PointF(0, 0);
            }
            Point p;
            Vector tmp;
            if (!getPositionAt(t, out p, out tmp))
            {
                return new PointF(0, 0);
            }
            return PointCalc.getPointF(p);
        }

        /// <summary>
        /// Rejects t outside [0,1] instead of clamping it; on false both outputs are zero points.
        /// </summary>
        public bool getPointAndOrthogonal(double t, out Point p, out Point orto)
        {
            p = new Point();
            Vector vN = new Vector();

            orto = new Point();
            if (t < 0 || t > 1)
            {
                return false;
            }
            if (!getPositionAt(t, out p, out vN))
            {
                return false;
            }

            orto = new Point(-vN.X, -vN.Y);
            return true;
        }

        public void CalcSegments(ref List<Line2D> lineList, int nofSteps, double orthogonalOffset, int degree, Color color, bool drawDebug, LineTypes lineType = LineTypes.Lane)
        {
            CalcSegments(ref lineList, 0, 1, nofSteps, orthogonalOffset, degree, color, drawDebug, lineType);
        }

        /// <summary>
        /// A null list or a range outside [0,1] returns without touching the list; otherwise the
        /// list is cleared and refilled.
        /// </summary>
        public void CalcSegments(ref List<Line2D> lineList, double tStart, double tEnd, int nofSteps, double orthogonalOffset, int degree, Color color, bool drawDebug, LineTypes lineType = LineTypes.Lane)
        {
            if (lineList == null)
            {
                return;
            }
            if (tStart < 0 || tEnd > 1)
            {
                return;
            }
            lineList.Clear();
            double lastX = 0;
            double lastY = 0;
            bool init = true;
            // Keeps only samples t = i/nofSteps inside [tStart, tEnd]; with nofSteps 4 and range
            // 0.25 to 0.75, t = 0.25, 0.5 and 0.75 are kept.
            for (int i = 0; i <= nofSteps; i++)
            {
                double t = i / (double)nofSteps;
                if (!(t < tStart) && !(t > tEnd))
                {
                    PointF pointF = this.getPoint(t, degree, true);
                    if (Math.Abs(orthogonalOffset) > 0.01)
                    {
                        PointF normal = this.orthogonal(t);
                        pointF = new PointF((float)(pointF.X + normal.X * orthogonalOffset), (float)(pointF.Y + normal.Y * orthogonalOffset));
                    }

            
                    // The first kept sample seeds the previous point with itself, so that line has
                    // equal ends and each kept sample adds one line running from the current point
                    // back to the previous one.
                    if (init)
                    {
                        lastX = pointF.X;
                        lastY = pointF.Y;
                        init = false;
                    }
                    Line2D line = new Line2D(lineType, pointF, new PointF((float)lastX, (float)lastY), color);

                    lineList.Add(line);

                    lastX = pointF.X;
                    lastY = pointF.Y;
                    
                }
            }

            // Appends pink lines joining consecutive stored control points.
            if (drawDebug)
            {
                for (int i = 0; i < this.cPoints.Count - 1; i++)
                {
                    lineList.Add(new Line2D(lineType, this.cPoints[i], this.cPoints[i + 1], Color.Pink));
                }
            }
        }
        /// <summary>
        /// Samples t from 0 in steps of 0.003 while below 1.0 and keeps the sample whose X, after
        /// any offset, is nearest X; the strict comparison keeps the earliest on ties. The chosen t
        /// is written back.
        /// </summary>
        public PointF ApproximatePointByXValue(double X, double orthogonalOffset, ref double t, int degree)
        {
            double tSample = 0.0;
            double bestT = 0.0;
            double minDistance = double.MaxValue;
            PointF result = new PointF(0f, 0f);

            for (; tSample < 1.0; tSample += 0.003)
            {
                Point s;
                s = default;
                Point vN;
                vN = default;
                if (this.getPointAndOrthogonal(tSample, out s, out vN))
                {
                    if (Math.Abs(orthogonalOffset) > 0.01)
                    {
                        s = new Point(s.X + vN.X * orthogonalOffset, s.Y + vN.Y * orthogonalOffset);
                    }
                }
                double distance = Math.Abs(s.X - X);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    bestT = tSample;
                    result.X = (float)s.X;
                    result.Y = (float)s.Y;
                    new PointF((float)(vN.X * orthogonalOffset), (float)(vN.Y * orthogonalOffset));
                }
            }
            t = bestT;
            return result;
        }

        /// <summary>
        /// Searches without offset and discards the found t.
        /// </summary>
        public PointF ApproximatePointByXValue(double X, int degree)
        {
            double dummy = 0;
            return this.ApproximatePointByXValue(X, 0, ref dummy, degree);
        }

        public PointF ApproximatePointByXValue(double X, double orthogonalOffset, ref double t)
        {
            return this.ApproximatePointByXValue(X, orthogonalOffset, ref t, 3);
        }

        public PointF ApproximatePointByXValue(double X)
        {
            double dummy = 0;
            return this.ApproximatePointByXValue(X, 0, ref dummy);
        }

        /// <summary>
        /// Overwrites an existing entry or appends; IDs outside 0 to DEGREE are ignored.
        /// </summary>
        private void setPoint(int pointID, float x, float y)
        {
            if (pointID > DEGREE || pointID < 0) return;
            if (this.cPoints.Count <= pointID)
            {
                this.cPoints.Add(new PointF(x, y));
                return;
            }
            this.cPoints[pointID] = new PointF(x, y);
        }
    }
}
