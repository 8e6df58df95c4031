/*
 * Represents a sensor peak built either from a Cartesian position, from which range and angle are
 * derived, or from range and angle. It records vectors to neighboring peaks grouped by their
 * direction flag, and distances to a list of peaks. matchedToLane and matchedToSplinePeak start
 * null.
 */
namespace SmartFrame.SensorAdjustment {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using SmartFrame.Basic;

    public class Peak : ISensorUpdate {

        public int SensorKey { get; set; }

        public Point Position { get; set; }

        public double Alignment { get; set; }

        public double Range { get; set; }

        public double Ampltitude { get; set; }

        public Boolean DirectionReversed { get; set; }

        public Lane matchedToLane { get; set; }

        public Peak matchedToSplinePeak { get; set; }

        public DistancePoint[] neighborArray { get; set; }

        public Dictionary<Boolean, List<Vector>> VectorToNeighbors { get; set; }

        private Peak(double Amplitude, bool direction, int SensorKey) {
            this.Ampltitude = Amplitude;
            this.DirectionReversed = direction;
            this.SensorKey = SensorKey;
            this.matchedToLane = null;
            this.matchedToSplinePeak = null;
            VectorToNeighbors = new Dictionary<bool, List<Vector>>();
        }

        public Peak(Point Position, double Amplitude, bool direction, int SensorKey):this(Amplitude, direction, SensorKey) {
            this.Position = Position;
            // Range is the distance from the origin and Alignment is the Atan2 angle from the
            // positive x axis, so (3,4) gives range 5 and about 0.927 rad.
            this.Range = Math.Sqrt(Position.X * Position.X +Position.Y * Position.Y);
            this.Alignment = Math.Atan2(Position.Y, Position.X);
        }

        public Peak(double Range, double Alignment, double Amplitude, bool direction, int SensorKey) : this(Amplitude, direction, SensorKey) {
            this.Range = Range;
            // The angle argument goes through BaseAngle.Deg2Rad, while the other constructor
            // stores Atan2's radians directly, and Position keeps its default until
            // CalculateCartesian runs.
            this.Alignment = BaseAngle.Deg2Rad(Alignment); ;
        }

        /// <summary>
        /// Converts polar to Cartesian around the origin, so for a peak built from a position it
        /// gives that point back up to rounding.
        /// </summary>
        public void CalculateCartesian(Sensor sensor) {
            this.Position = new Point(
                this.Range * Math.Cos(this.Alignment),
                this.Range * Math.Sin(this.Alignment));
        }

        public void AddNeighbors(List<Peak> neighbors) {
            if (neighbors != null) {
                foreach (Peak p in neighbors) {
                    this.AddNeighbor(p);
                }
            }
        }

        public void AddNeighbor(Peak neighbor) {
            // Skips itself and null; a neighbor added twice gets a second vector, each running
            // from this peak's position to the neighbor's.
            if (neighbor != this && neighbor != null) {
                if (!this.VectorToNeighbors.ContainsKey(neighbor.DirectionReversed)) {
                    this.VectorToNeighbors[neighbor.DirectionReversed] = new List<Vector>();
                }
                this.VectorToNeighbors[neighbor.DirectionReversed].Add(new Vector(neighbor.Position.X - this.Position.X, neighbor.Position.Y - this.Position.Y));
            }
        }

        public bool calculateDistanceToNeighbors(List<Peak> peaks) {
            if (peaks == null) {
                return false;
            }

            // Holds one entry per input peak in the same order, and the entry for this peak itself
            // keeps distance 0.
            this.neighborArray = new DistancePoint[peaks.Count];

            DistancePoint dist;
            for (int i = 0; i < peaks.Count; i++) {
                dist.distance = 0;
                if (peaks[i] != this) {
                    dist.distance = this.calculateDistanceToPeak(peaks[i]);
                }
                dist.DirectionReversed = peaks[i].DirectionReversed;
                this.neighborArray[i] = dist;
            }

            return true;
        }

        public double calculateDistanceToPeak(Peak toPeak) {
            // Gives the chord between two points at this peak's range that are separated by the
            // angle difference, with the sign of that difference, and ignores the other peak's
            // range; range 10 with a difference of pi/3 gives 2*10*sin(pi/6) = 10.
            return 2 * this.Range * Math.Sin((this.Alignment - toPeak.Alignment) / 2);
        }

        public struct DistancePoint {
            public double distance;
            public Boolean DirectionReversed;
        }
    }
}
