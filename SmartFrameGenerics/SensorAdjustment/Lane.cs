/*
 * Stores a lane as a private copy of its polyline points, with width, direction flag and optional
 * stop-bar values. The spline points are derived once, at construction, from the copied points
 * through BSpline.GetPoints.
 */
namespace SmartFrame.SensorAdjustment {
    using System.Windows;
    using SmartFrame.Generic;

    public class Lane {

        public int Key { get; private set; }

        public System.Windows.Point[] Points { get; private set; }

        public System.Windows.Point[] SplinePoints { get; set; }

        public double Width { get; set; }

        public double[] StopbarAt { get; private set; }
                
        public bool DirectionReversed { get; set; }

        public Lane(int key, double width, bool direction, System.Windows.Point[] points) {
            this.Key = key;
            this.Points = new Point[points.Length];
            // The copy means later changes to the caller's array do not alter the lane.
            points.CopyTo(this.Points, 0);
            this.Width = width;
            this.DirectionReversed = direction;
            this.SplinePoints = BSpline.GetPoints(this.Points);
        }

        public void setStopbar(double[] at) {
            // A null argument leaves StopbarAt unchanged, so it is still null if it was never set.
            if (at != null) {
                this.StopbarAt = new double[at.Length];
                at.CopyTo(this.StopbarAt, 0);
            }
        }
    }
}
