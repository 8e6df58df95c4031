/*
 * 2D geometry on WPF points and vectors, mostly for polylines held as Point arrays. Single-segment
 * projection, nearest-point and distance primitives feed polyline routines that scan every segment
 * for the closest point while summing arc length. Those arc-length positions drive point lookup,
 * subsegments, tangents and parallel offsets. Simplification, intersections, point-in-polygon and
 * small PointF helpers complete it, and nothing keeps state.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace SmartFrame.Generic
{
	public static class VectorCalc
	{
		/// <summary>
		/// Steps distance f from p toward s: p (0,0), s (3,4) and f 10 give (6,8), beyond s.
		/// </summary>
		public static Point getPoint(Point p, Point s, double f)
		{
			Vector v = s - p;
			v.Normalize();
			return p + f * v;
		}
		public static Point getWeightPoint(Point p, Point s, double w)
		{
			return p + w * (s - p);
		}
		/// <summary>
		/// Signed projection length of p - s onto ls: p (5,5), s (0,0) and ls (10,0) give 5, and
		/// points behind s give negatives.
		/// </summary>
		public static double offsetPointOnSegment(Point p, Point s, Vector ls)
		{
			return ((p.X - s.X) * ls.X + (p.Y - s.Y) * ls.Y) / ls.Length;
		}
		public static double offsetPointOnSegment(Point p, Point s, Point e)
		{
			Vector v = e - s;
			return ((p.X - s.X) * v.X + (p.Y - s.Y) * v.Y) / v.Length;
		}
		/// <summary>
		/// Same projection over the squared length, so it is a fraction of ls, 0 at s and 1 at its
		/// end, unclamped; the example above gives 0.5.
		/// </summary>
		public static double factorPointOnSegment(Point p, Point s, Vector ls)
		{
			return ((p.X - s.X) * ls.X + (p.Y - s.Y) * ls.Y) / ls.LengthSquared;
		}
		public static double factorPointOnSegment(this Point p, Point s, Point e)
		{
			Vector v = e - s;
			return ((p.X - s.X) * v.X + (p.Y - s.Y) * v.Y) / v.LengthSquared;
		}
		public static Point LotPointLine(Point p, Point s, Vector ls)
		{
			return s + ls * factorPointOnSegment(p, s, ls);
		}
		public static Point LotPointLine(Point p, Point s, Point e)
		{
			Vector v = e - s;
			return s + v * factorPointOnSegment(p, s, v);
		}
		/// <summary>
		/// Determinant formula for infinite lines: p1 (0,0), p2 (2,2), p3 (0,2) and p4 (2,0) give f
		/// -8 and pOut (1,1).
		/// </summary>
		public static bool getLineIntersection(Point p1, Point p2, Point p3, Point p4, ref Point pOut)
		{
			Vector v1 = p1 - p2;
			Vector v2 = p3 - p4;
			double f = Vector.CrossProduct(v1, v2);

			// Near-parallel lines return false with pOut untouched; the threshold is absolute, so
			// very short direction vectors also count as parallel.
			if (Math.Abs(f) < 0.001d)
				return false;

			double c0 = p1.X * p2.Y - p1.Y * p2.X;
			double c1 = p3.X * p4.Y - p3.Y * p4.X;

			pOut = new(
				(c0 * v2.X - c1 * v1.X) / f,
				(c0 * v2.Y - c1 * v1.Y) / f);

			return true;
		}
		public static bool getLineIntersection(Point p0, Vector s0, Point p1, Vector s1, ref Point pOut)
		{
			return getLineIntersection(p0, p0 + s0, p1, p1 + s1, ref pOut);
		}
		public static bool isOn(Point p, Point s, Point e)
		{
			return 0.1d > distancePointLine(p, s, e);
		}
		public static bool isOn(Point p, Point s, Point e, double eps)
		{
			return eps > distancePointLine(p, s, e);
		}
		public static bool isRight(Point p, Point s, Point e)
		{
			// For s (0,0) and e (1,0), p (0,-1) is true, while p (0,1) and collinear points are
			// false.
			return (e.X - s.X) * (p.Y - s.Y) - (e.Y - s.Y) * (p.X - s.X) < 0d;
		}
		public static double distancePointLine(Point p, Point s, Point e)
		{
			double lineLength = (e - s).Length;

			// Lines shorter than 0.01 fall back to the distance from s; otherwise s (0,0), e
			// (10,0) and p (5,3) give 30 / 10 = 3.
			if (lineLength < 0.01d)
				return (p - s).Length;

			return Math.Abs((e.Y - s.Y) * p.X - (e.X - s.X) * p.Y + e.X * s.Y - e.Y * s.X) / lineLength;
		}
		public static Point nextPointOnSegment(Point p, Point s, Point e)
		{
			Vector v = e - s;

			if (v.Length < 0.00001d)
				return s;

			// Clamping the factor to 0..1 picks the closest segment point: p (15,2) on
			// (0,0)-(10,0) gives f 1.5 and returns e.
			double f = factorPointOnSegment(p, s, e);

			if (0 >= f)
				return s;
			else if (1 <= f)
				return e;
			else
				return s + v * f;
		}
		public static double distancePointToSegment(Point p, Point s, Point e)
		{
			return (nextPointOnSegment(p, s, e) - p).Length;
		}
		public static double distancePointToSegment(Point p, Point[] s)
		{
			if (1 == s.Length)
				return (p - s[0]).Length;

			double minDiffSqr = double.PositiveInfinity;

			for (int i = 1; i < s.Length; i++)
			{
				double dist = (nextPointOnSegment(p, s[i - 1], s[i]) - p).LengthSquared;

				// Squared distances avoid roots; ties keep the earlier segment, and a near-zero
				// hit ends the scan.
				if (dist < minDiffSqr)
				{
					if (dist < 0.00001d)
						return 0d;

					minDiffSqr = dist;
				}
			}

			return Math.Sqrt(minDiffSqr);
		}
		public static Point nextPointOnSegment(Point p, Point[] s)
		{
			if (0 == s.Length)
				return new();

			Point pOut = s[0];
			double minDiffSqr = double.PositiveInfinity;

			for (int i = 1; i < s.Length; i++)
			{
				Point pOfSegment = nextPointOnSegment(p, s[i - 1], s[i]);
				double dist = (pOfSegment - p).LengthSquared;

				if (dist < minDiffSqr)
				{
					if (dist < 0.00001d)
						return pOfSegment;

					pOut = pOfSegment;
					minDiffSqr = dist;
				}
			}

			return pOut;
		}
		/// <summary>
		/// Fraction of total length at p's nearest point. For (0,0),(10,0),(10,10), total 20, p
		/// (12,5) lands at (10,5), 15 along, giving 0.75.
		/// </summary>
		public static double factorPointOnSegment(Point p, Point[] s)
		{
			if (2 > s.Length)
				return 0d;

			double lenStart = 0d;
			double len = 0d;
			double minDiffSqr = double.PositiveInfinity;

			for (int i = 1; i < s.Length; i++)
			{
				Point pOfsegment = nextPointOnSegment(p, s[i - 1], s[i]);
				double dist = (pOfsegment - p).LengthSquared;

				if (dist < minDiffSqr)
				{
					lenStart = len + (pOfsegment - s[i - 1]).Length;
					minDiffSqr = dist;
				}

				len += (s[i] - s[i - 1]).Length;
			}

			if (len < 0.00001d)
				return 0d;

			// A nearest point at the end extrapolates on the last segment's line, so p (10,15)
			// gives (20 + 5) / 20 = 1.25; the start case below goes negative the same way.
			if (lenStart > len - 0.00001d)
			{
				Point p0 = LotPointLine(p, s[s.Length - 2], s[s.Length - 1]);
				return (len + (p0 - s[s.Length - 1]).Length) / len;
			}

			if (lenStart < 0.00001d)
				return -(LotPointLine(p, s[1], s[0]) - s[0]).Length / len;

			return lenStart / len;
		}
		/// <summary>
		/// Null or empty input gives (0,0); a polyline under 0.01 long gives its first point.
		/// </summary>
		public static Point getWeightPoint(Point[] points, double w)
		{
			if (null == points || points.Length < 1)
				return default(Point);

			double length = getLength(points);

			if (length < 0.01)
				return points[0];

			Vector v;
			return getPointAt(w * length, points, out v);
		}
		/// <summary>
		/// Subtracts segment lengths until pos falls inside one, and vN gets that segment's unit
		/// normal: for (0,0),(10,0),(10,10), pos 15 leaves 5 on the second segment, giving (10,5)
		/// and vN (1,0). Positions out of range extrapolate along the end segments; fewer than two
		/// points or any exception give defaults.
		/// </summary>
		public static Point getPointAt(double pos, Point[] points, out Vector vN)
		{
			if (null != points && points.Length > 1)
				try
				{
					double l = getLength(points);

					if (pos < 0.01d)
					{
						Vector vS = points[1] - points[0];
						vS.Normalize();
						vN = getNormal(vS);

						return points[0] + vS * pos;
					}

					if (pos > l - 0.01d)
					{
						Vector vS = points[points.Length - 1] - points[points.Length - 2];
						vS.Normalize();
						vN = getNormal(vS);

						return points[points.Length - 1] + vS * (pos - l);
					}

					for (int i = 0; i < points.Length - 1; i++)
					{
						Vector vS = points[i + 1] - points[i];

						if (vS.Length < pos)
							pos -= vS.Length;
						else
						{
							if (pos > 0.01d)
								pos /= vS.Length;

							vN = getNormal(vS);

							return points[i] + vS * pos;
						}
					}
				}
				catch { }

			vN = default(Vector);
			return default(Point);
		}
		/// <summary>
		/// Unit tangent at p's nearest point, blending vertex tangents: the chord from the previous
		/// to the next vertex inside, and the end segments' directions at the ends.
		/// </summary>
		public static Vector getTangentOnSegment(Point p, Point[] s)
		{
			if (2 > s.Length)
				return default(Vector);

			double[] len = new double[s.Length];
			Vector[] v = new Vector[s.Length];

			int index = -1;
			double lenStart = 0d;
			double len0 = 0d;
			double minDiffSqr = double.PositiveInfinity;

			v[0] = s[1] - s[0];
			v[0].Normalize();

			for (int i = 1; i < s.Length; i++)
			{
				Point pOfsegment = nextPointOnSegment(p, s[i - 1], s[i]);
				double dist = (pOfsegment - p).LengthSquared;

				if (dist < minDiffSqr)
				{
					lenStart = len0 + (pOfsegment - s[i - 1]).Length;
					minDiffSqr = dist;
					index = i - 1;
				}

				v[i] = (i < s.Length - 1) ? s[i + 1] - s[i - 1] : s[i] - s[i - 1];

				v[i].Normalize();

				len[i - 1] = len0;
				len0 += (s[i] - s[i - 1]).Length;
				len[i] = len0;
			}

			// A near-zero length or a nearest point at the very start returns the first direction.
			if (len0 < 0.00001d || lenStart < 0.00001d || 0 > index)
				return v[0];

			double f = len[index + 1] - len[index];
			// Segments of 0.1 or less blend half-and-half. For (0,0),(10,0),(10,10), p (5,-1)
			// gives f 0.5, mixing (1,0) and (0.707,0.707) into about (0.924,0.383).
			f = 0.1d < f ? (lenStart - len[index]) / f : 0.5d;

			Vector r = (1d - f) * v[index] + f * v[index + 1];
			r.Normalize();

			return r;
		}
		public static Vector getTangentOnSegment(int i, Point[] s)
		{
			if (0 > i || 2 > s.Length || i >= s.Length)
				return default(Vector);

			Vector v = (s.Length - 1 == i) ? (s[i] - s[i - 1]) : (s[i + 1] - s[i]);
			v.Normalize();

			return v;
		}
		public static Vector getNormalOnSegment(int i, Point[] s)
		{
			if (0 > i || 2 > s.Length || i >= s.Length)
				return default(Vector);

			if (0 == i || i == s.Length - 1)
				return getNormal(getTangentOnSegment(i, s));

			Vector v0 = getTangentOnSegment(i, s);
			Vector v1 = getTangentOnSegment(i - 1, s);

			// Outgoing plus incoming tangent averages the two directions; its normal is the
			// corner's offset direction.
			Vector v = v0 + v1;

			// Near-reversals cancel that sum, so the outgoing tangent or its negation is returned,
			// chosen by the sign of the angle from v0 to v1.
			if (v.Length < 0.05d)
			{
				if (!(Vector.AngleBetween(v0, v1) < 0d))
					return -v0;

				return v0;
			}

			return getNormal(v1 + v0);
		}

		/// <summary>
		/// Keeps the first point of the first run, the interior points of every run and the last
		/// point of the last; inner endpoints are dropped, so [A,B,C],[C,D,E] give A,B,D,E.
		/// </summary>
		public static Point[] Merge(Point[][] segments)
		{
			int numberOfPoints = 0;

			foreach (Point[] segment in segments)
				numberOfPoints += segment.Length - 2;

			numberOfPoints += 2;

			Point[] r = new Point[numberOfPoints];

			int j = -1;
			r[++j] = segments[0][0];

			for (int i = 0; i < segments.Length; i++)
				for (int k = 1; k < segments[i].Length - 1; k++)
					r[++j] = segments[i][k];

			r[++j] = segments[segments.Length - 1][segments[segments.Length - 1].Length - 1];

			return r;
		}

		public static double getLength(Point[] s)
		{
			double length = 0d;

			if (null != s && 1 < s.Length)
				for (int i = 1; i < s.Length; i++)
					length += (s[i] - s[i - 1]).Length;

			return length;
		}

		/// <summary>
		/// Cuts between arc lengths min and max, giving null for null or empty input or min &gt;=
		/// max. Ranges wholly before the start or past the end extrapolate along the end segments.
		/// </summary>
		public static Point[] getSubsegment(this Point[] s, double min, double max)
		{
			if (null == s || 0 == s.Length || min >= max)
				return null;

			if (0.01 >= max)
			{
				Vector d = s[1] - s[0];
				d.Normalize();

				return new Point[] { s[0] + min * d, s[0] + max * d };
			}

			double length = getLength(s);

			if (min >= length - 0.01)
			{
				Point p = s[s.Length - 1];
				Vector d = p - s[s.Length - 2];
				d.Normalize();

				return new Point[] { p + (min - length) * d, p + (max - length) * d };
			}

			// Result size is the vertex count, with its outer vertices replaced by interpolated
			// ends, minus one per further vertex skipped at either end.
			int iMin = s.Length;

			int i = 1;
			for (; i < s.Length; i++)
			{
				double d = (s[i] - s[i - 1]).Length;

				if (d > min)
					break;

				min -= d;
				iMin--;
			}

			// max becomes a distance back from the end. For (0,0),(10,0),(10,10),(0,10), min 5 and
			// max 25 give i 1, j 2 and (5,0),(10,0),(10,10),(5,10).
			max = length - max;

			int j = s.Length - 2;
			for (; j >= 0; j--)
			{
				double d = (s[j] - s[j + 1]).Length;

				if (d > max)
					break;

				max -= d;
				iMin--;
			}

			Point[] r = new Point[iMin];
			r[0] = getPoint(s[i - 1], s[i], min);

			for (int k = 0; k <= j - i; k++)
				r[k + 1] = s[i + k];

			r[iMin - 1] = getPoint(s[j + 1], s[j], max);

			return r;
		}

		/// <summary>
		/// Offsets along vertex normals; interior vertices scale by 1 / |sin| of the tangent-normal
		/// angle so both adjacent segments stay dist away, about 1.414 dist at a right angle, and
		/// the 0.33 floor caps sharp corners near three times dist.
		/// </summary>
		public static Point[] getParallel(Point[] s, double dist)
		{
			if (null == s || 0 == s.Length)
				return null;

			Point[] r = new Point[s.Length];
			r[0] = s[0] + getNormalOnSegment(0, s) * dist;

			for (int i = 1; i < s.Length; i++)
			{
				Vector v = getNormalOnSegment(i, s);

				double factor = Math.Abs(Math.Sin(((BaseAngle)new Angle(Vector.AngleBetween(getTangentOnSegment(i, s), v))).Rad));

				if (factor < 0.33d)
					factor = 0.33d;

				v *= dist / factor;

				r[i] = s[i] + v;
			}

			return r;
		}

		/// <summary>
		/// Each interior point moves from s[i] toward e[i] by its arc-length fraction along s, so
		/// the blend starts at s[0] and ends at e's last point; unequal lengths give null.
		/// </summary>
		public static Point[] getCrossing(Point[] s, Point[] e)
		{
			if (null == s || 0 == s.Length)
				return null;

			if (null == e || 0 == e.Length || s.Length != e.Length)
				return null;

			Point[] p = new Point[s.Length];
			p[0] = s[0];

			int iLast = s.Length - 1;
			double length = getLength(s);
			double lLast = 0d;

			for (int i = 1; i < iLast; i++)
			{
				lLast += (s[i] - s[i - 1]).Length;
				p[i] = getWeightPoint(s[i], e[i], lLast / length);
			}

			p[iLast] = e[iLast];

			return p;
		}
		/// <summary>
		/// Finds the interior point nearest the segment joining its neighbours, with ties keeping
		/// the earlier one; fewer than three points give (0, double.MaxValue).
		/// </summary>
		public static Tuple<int, double> getMinDeviance(List<Point> p)
		{
			int index = 0;
			double minDev = double.MaxValue;

			for (int i = 1; i < p.Count - 1; i++)
			{
				double dev = distancePointToSegment(p[i], p[i - 1], p[i + 1]);

				if (dev < minDev)
				{
					minDev = dev;
					index = i;
				}
			}

			return new(index, minDev);
		}
		/// <summary>
		/// Drops the least-deviating interior point until at most maxNodes remain, then, if
		/// minDistance is positive, until each interior point deviates at least that much.
		/// </summary>
		public static Point[] LimitGranularity(Point[] s, int maxNodes, double minDistance = 0d)
		{
			if (null == s)
				return s;

			if (2 == maxNodes)
				return new Point[] { s[0], s[s.Length - 1] };

			List<Point> points = s.ToList();

			while (maxNodes < points.Count)
			{
				(int i, double d) = getMinDeviance(points);

				points.RemoveAt(i);
			}

			if (0d < minDistance)
				while (2 < points.Count)
				{
					(int i, double d) = getMinDeviance(points);

					if (d >= minDistance)
						break;

					points.RemoveAt(i);
				}

			return points.ToArray();
		}

		public static float Length(PointF pS, PointF pE)
		{
			return (float)Math.Sqrt(LengthSquared(pS, pE));
		}
		public static float LengthSquared(PointF pS, PointF pE)
		{
			PointF v = pE - new SizeF(pS.X, pS.Y);

			return v.X * v.X + v.Y * v.Y;
		}

		public static float getVisible(float v, float min, float max)
		{
			// A reversed range returns its midpoint: v 5, min 10 and max 0 give 5.
			if (max < min)
				return (min + max) / 2f;

			if (v > max) v = max;
			if (v < min) v = min;

			return v;
		}
		public static double getVisible(double v, double min, double max)
		{
			if (max < min)
				return (min + max) / 2f;

			if (v > max) v = max;
			if (v < min) v = min;

			return v;
		}
		public static Vector getNormal(Vector v)
		{
			Vector r = new Vector(v.Y, -v.X);
			r.Normalize();

			return r;
		}
		/// <summary>
		/// Grows one side to refSize's aspect ratio so the result contains src: 200x100 against 4x3
		/// gives 200x150.
		/// </summary>
		public static Size getMatchingRatio(Size src, Size refSize)
		{
			if (src.Width * refSize.Height > src.Height * refSize.Width)
				return new Size(src.Width, src.Width * refSize.Height / refSize.Width);

			return new Size(src.Height * refSize.Width / refSize.Height, src.Height);
		}

		/// <summary>
		/// Crossing test that toggles on each edge spanning p.X (half-open, so vertical edges never
		/// count) whose line lies at greater Y than p; an odd count means inside.
		/// </summary>
		public static bool PointInPolygon(Point p, Point[] poly)
		{
			bool r = false;

			if (poly.Length < 3)
				return r;

			Point p0 = new(poly[poly.Length - 1].X, poly[poly.Length - 1].Y);
			Point p1;
			Point p2;
			Point p3;

			for (int i = 0; i < poly.Length; ++i)
			{
				p1 = new(poly[i].X, poly[i].Y);

				if (p1.X > p0.X)
				{
					p2 = p0;
					p3 = p1;
				}
				else
				{
					p2 = p1;
					p3 = p0;
				}

				if ((p1.X < p.X) == (p.X <= p0.X) && (p.Y - p2.Y) * (p3.X - p2.X) < (p3.Y - p2.Y) * (p.X - p2.X))
					r = !r;

				p0 = p1;
			}

			return r;
		}

		public static bool getSegmentIntersection(Point p00, Point p01, Point p10, Point p11, ref Point pOut)
		{
			return getSegmentIntersection(p00, p01 - p00, p10, p11 - p10, ref pOut);
		}
		/// <summary>
		/// Stays division-free until the end: w1 / w is the parameter along s0 and w0 / w along s1,
		/// and the sign tests reject either outside 0..1, endpoints kept. (0,0)-(2,2) with
		/// (0,2)-(2,0) gives w -8, w1 -4 and pOut (1,1).
		/// </summary>
		public static bool getSegmentIntersection(Point p0, Vector s0, Point p1, Vector s1, ref Point pOut)
		{
			double w = Vector.CrossProduct(s0, s1);

			if (Math.Abs(w) < 0.001d)
				return false;

			bool sign1 = w > 0;

			Vector p01 = p1 - p0;
			double w0 = Vector.CrossProduct(p01, s0);

			if ((0 > w0) == sign1)
				return false;

			double w1 = Vector.CrossProduct(p01, s1);

			if ((0 > w1) == sign1)
				return false;

			if ((w0 > w) == sign1 || (w1 > w) == sign1)
				return false;

			pOut = p0 + s0 * (w1 / w);

			return true;
		}

		public static PointF Substract(this PointF p, PointF point)
		{
			return new PointF(p.X - point.X, p.Y - point.Y);
		}
		public static PointF Add(this PointF p, PointF point)
		{
			return new PointF(p.X + point.X, p.Y + point.Y);
		}
		public static PointF Divide(this PointF p, float divisor)
		{
			return new PointF(p.X / divisor, p.Y / divisor);
		}
		public static double Length(this PointF p)
		{
			return Math.Sqrt(p.X * p.X + p.Y * p.Y);
		}

		public static double DistanceTo(this PointF p, PointF pointTo)
		{
			return Math.Sqrt(Math.Pow(p.X - pointTo.X, 2) + Math.Pow(p.Y - pointTo.Y, 2));
		}
		public static double DistanceTo(this PointF p, Point pointTo)
		{
			return Math.Sqrt(Math.Pow(p.X - pointTo.X, 2) + Math.Pow(p.Y - pointTo.Y, 2));
		}
		public static double DistanceTo(this Point p, Point pointTo)
		{
			return Math.Sqrt(Math.Pow(p.X - pointTo.X, 2) + Math.Pow(p.Y - pointTo.Y, 2));
		}
	}
}
