/*
 * List of 2D points used as a lane or way shape. It can be parsed from and written to the
 * space-separated x,y form, extended at either end, and thinned so that collinear middle points
 * are removed.
 */
using SmartFrame.Basic;
using SmartFrame.Generic;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SmartFrame.OSM
{
    [System.Serializable]
    public class PointList : INotifyPropertyChangedImpl
    {
        private List<Point> points = new List<Point>();
        public List<Point> Points { get => points; set { if (points != value) { points = value; NotifyPropertyChanged("Points"); } } }

        public PointList()
        {

        }

        /// <summary>
        /// Tokens are separated by single spaces; a token Point.Parse rejects, including the empty
        /// token from a double space, becomes (0,0) so the point count matches the token count.
        /// </summary>
        public PointList(string source)
        {
            var tokens = source.Split(' ');
            foreach (var t in tokens)
            {
                try
                {
                    Points.Add(Point.Parse(t));
                }
                catch
                {
                    Points.Add(new Point());
                }
            }
        }

        public PointList(IEnumerable<Point> source)
        {
            Points.AddRange(source);
        }

        public override string ToString()
        {
            return string.Join(" ", Points.Select((a) => $"{a.X},{a.Y}"));
        }

        /// <summary>
        /// behind true appends the points after the existing ones, and false inserts them before
        /// the first point while keeping their order.
        /// </summary>
        public void Merge(IEnumerable<Point> points, bool behind)
        {
            if (behind)
            {
                MergeBehind(points);
            }
            else
            {
                MergeInfront(points);
            }
        }
        public void MergeBehind( IEnumerable<Point> points)
        {
            Points.AddRange(points);
        }
        public void MergeInfront( IEnumerable<Point> points)
        {
            Points.InsertRange(0, points);
        }

        /// <summary>
        /// Distinct first removes every exact duplicate anywhere in the list. Then each point for
        /// which VectorCalc.isOn with tolerance 0.3 holds against its neighbours is removed, and
        /// the passes repeat until one removes nothing.
        /// </summary>
        public void Simplify()
        {
            Points = Points.Distinct().ToList();
            bool found = false;
            do
            {
                found = false;
                for(int i= 0; i < (Points.Count-2); i++)
                {
                    var p1 = Points[i];
                    var p2 = Points[i + 1];
                    var p3 = Points[i + 2];
                    if (VectorCalc.isOn(p2, p1, p3, 0.3))
                    {
                        Points.Remove(p2);
                        found = true;
                    }
                }
            } while (found);
        }

        /// <summary>
        /// Recomputed on every read from a copy of the points.
        /// </summary>
        public double Length => VectorCalc.getLength(Points.ToArray());
    }

}
