/*
 * Curve helpers on WPF points. Bezier splits a control polygon at t = 0.5 using de Casteljau's
 * repeated halving, and each SplitN method repeats that split on every piece before handing all
 * pieces to VectorCalc.Merge. BSpline samples a clamped cubic B-spline of the given control points
 * with de Boor's algorithm, at ten evenly spaced parameter values per control point.
 */
using System.Windows;

namespace SmartFrame.Generic
{
    /// <summary>
    /// subdivide Bezier splines
    /// </summary>
    public class Bezier
    {
        /***************************************************************
        Subdivides a Bezier curve into 2 sub curves. It follows the
        Casteljau's algorithm
        input:	Points N + 1 control points of the Bezier curve
                ( p[0], ..., p[N] ) to be splitted
        output:
            Lpoints	N +1 control points of the Left Bezier curve
                                    ( Lpoints[0], ..., Lpoints[N] ) splitted
            Rpoints N +1 control points of the Right Bezier curve
                                    ( Rpoints[0], ..., Rpoints[N] ) splitted
        ***************************************************************/
        public static bool Split(Point[] spline, out Point[] left, out Point[] right)
        {
            // N is the curve degree; both halves receive the same number of control points as the
            // input.
            int N = spline.Length - 1;
            left = new Point[N + 1];
            right = new Point[N + 1];

            int lindex = 0;//current left index
            // Right control points are produced from the end backwards, so their index counts down
            // from N.
            int rindex = N;//current right index

            //tree = current layer
            Point[] tree = new Point[N + 1];
            for (int i = 0; i <= N; i++)
                tree[i] = spline[i];

            // Each pass replaces tree[0..i-1] with midpoints of neighbouring points and leaves
            // tree[i] untouched. For P0,P1,P2 this gives left P0,(P0+P1)/2,M and right
            // M,(P1+P2)/2,P2, where M is the curve point at t = 0.5.
            for (int i = N; i > 0; i--)
            {
                left[lindex++] = tree[0];//left leaf

                for (int j = 0; j < i; j++)
                {
                    var p = tree[j];
                    var q = tree[j + 1];
                    tree[j] = new Point((p.X + q.X) / 2, (p.Y + q.Y) / 2);
                }

                right[rindex--] = tree[i];//right leaf
            }

            // The last remaining point is the curve point at t = 0.5, shared as the last left and
            // the first right control point.
            left[lindex] = tree[0];
            right[0] = tree[0];

            return true;
        }
        /// <summary>
        /// A single split; the two halves are passed to VectorCalc.Merge as one array pair.
        /// </summary>
        public static Point[] Split(Point[] spline)
        {
            Point[][] separated = new Point[2][];
            Split(spline, out separated[0], out separated[1]);
            return VectorCalc.Merge(separated);
        }
        /// <summary>
        /// SplitN cuts the curve into 2^N pieces before merging, so Split2 gives 4 pieces and
        /// Split5 gives 32.
        /// </summary>
        public static Point[] Split2(Point[] spline)
        {
            Point[][] splitted = Split(new Point[][] { spline });
            return VectorCalc.Merge(Split(splitted));
        }
        public static Point[] Split3(Point[] spline)
        {
            Point[][] splitted = Split(new Point[][] { spline });
            splitted = Split(splitted);
            return VectorCalc.Merge(Split(splitted));
        }
        public static Point[] Split4(Point[] spline)
        {
            Point[][] splitted = Split(new Point[][] { spline });
            splitted = Split(splitted);
            splitted = Split(splitted);
            return VectorCalc.Merge(Split(splitted));
        }
        public static Point[] Split5(Point[] spline)
        {
            Point[][] splitted = Split(new Point[][] { spline });
            splitted = Split(splitted);
            splitted = Split(splitted);
            splitted = Split(splitted);
            return VectorCalc.Merge(Split(splitted));
        }

        private static Point[][] Split(Point[][] spline)
        {
            int N = spline.Length;
            // Each input curve becomes two neighbouring entries, the left half at 2i and the right
            // half at 2i+1, so the pieces stay in curve order.
            if (N == 0) return spline;

            Point[][] splitted = new Point[2 * N][];
            for (int i = 0; i < N; i++)
                Split(spline[i], out splitted[2 * i], out splitted[2 * i + 1]);
            return splitted;
        }
    }

    /// <summary>
    /// Calculate a B spline
    /// </summary>
    public class BSpline
    {
        public static Point[] GetPoints(Point[] spline)
        {
            if (spline == null)
                return null;
            // Fewer than three points are returned unchanged. Three points get their middle point
            // doubled so the cubic code below has the four points it needs.
            if (spline.Length < 3)
                return spline;
            if (spline.Length == 3)
                return GetPoints(new Point[] { spline[0], spline[1], spline[1], spline[2] });

            int cpn = spline.Length;
            const int spc = 4;
            // A cubic (order spc = 4) with cpn control points needs cpn + 4 knots.
            int kcn = spc + cpn;
            double[] k = new double[kcn];

            // knot values
            for (int i = 0; i < spc - 1; i++)
                k[i] = 0;
            // Clamped knots: four zeros, evenly spaced interior knots, then four ones. For
            // example, 5 points give 0,0,0,0,0.5,1,1,1,1, so the curve starts and ends at the
            // first and last control point.
            for (int i = 0; i < cpn - spc + 2; i++)
                k[spc - 1 + i] = ((double)i) / (cpn - spc + 1);
            for (int i = cpn + 1; i < kcn; i++)
                k[i] = 1;

            // Curve points
            int cpsn = cpn * 10;
            Point[] points = new Point[cpsn];
            double[] u = new double[cpsn];
            // The samples run from u = 0 to u = 1 inclusive, with at least 40 of them since cpn is
            // at least 4.
            for (int j = 0; j < cpsn; j++)
                u[j] = ((double)j) / (cpsn - 1);

            double[] n = new double[kcn];
            for (int i = 0; i < kcn - 1; i++)
                n[i] = k[i + 1];

            // n[j] is the knot after k[j]. The last entry is pushed past 1 so that u = 1 still
            // falls into a span.
            n[kcn - 1] = 2 * k[kcn - 1];

            int[] c = new int[cpsn], d = new int[cpsn];
            for (int i = 0; i < cpsn; i++)
            {
                int depth = 0;

                for (int j = 0; j < kcn; j++)
                {
                    // depth counts the knots equal to u (its multiplicity). c ends as the last
                    // index j with k[j] <= u < n[j], which is the knot span that holds u.
                    if ((k[j] <= u[i]) && (u[i] <= k[j]))
                        depth++;

                    if (!(u[i] < k[j]) && (u[i] < n[j]))
                        c[i] = j;
                }

                d[i] = depth;
            }

            Point[,] C = new Point[4, 4];
            double[,] a = new double[4, 4];
            for (int u_i = 0; u_i < cpsn; u_i++)
            {
                // For a knot multiplicity below 3, the de Boor recursion runs. At a knot of
                // multiplicity 3 or more the curve passes through a control point, which is taken
                // directly in the else branch.
                if (spc - 1 > d[u_i])
                {
                    // Column 0 is seeded with the four control points spline[c-3..c] that
                    // influence span c.
                    for (int h = 0; h <= spc - 1; h++)
                    {
                        int index = c[u_i];
                        index -= spc - 1;
                        index += h;
                        C[h, 0] = spline[index];
                    }

                    // Level ii blends neighbouring points with weight (u - k[jj]) / (k[jj+4-ii] -
                    // k[jj]). The number of levels and points shrinks by the knot multiplicity,
                    // and the last level holds the curve point.
                    for (int ii = 1; ii <= spc - 1 - d[u_i]; ii++)
                    {
                        int iig = c[u_i] - 3 + ii;

                        for (int jj = c[u_i] - d[u_i], kk = iig; jj >= kk; jj--)
                        {
                            int j_ = jj - (c[u_i] - 3);
                            int k_ = jj + 3 - ii + 1;
                            int k_1 = ii - 1;
                            int j_1 = j_ - 1;
                            a[j_, ii] = (u[u_i] - k[jj]) / (k[k_] - k[jj]);
                            C[j_, ii].X = (1 - a[j_, ii]) * C[j_1, k_1].X + a[j_, ii] * C[j_, k_1].X;
                            C[j_, ii].Y = (1 - a[j_, ii]) * C[j_1, k_1].Y + a[j_, ii] * C[j_, k_1].Y;
                        }
                    }

                    points[u_i] = C[spc - 1 - d[u_i], spc - 1 - d[u_i]];
                }
                else
                {
                    // At u = 1, c comes from the pushed-out last entry of n, and the curve ends at
                    // the last control point. Otherwise spline[c-3] is used; for example, at u = 0
                    // c is 3, which gives spline[0].
                    if ((c[u_i] + 1) == kcn)
                        points[u_i] = spline[cpn - 1];
                    else
                        points[u_i] = spline[c[u_i] - 3];
                }
            }

            return points;
        }
    }
}
