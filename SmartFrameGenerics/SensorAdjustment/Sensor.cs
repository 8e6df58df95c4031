/*
 * Describes a sensor's placement (plane position, height, alignment, elevation) and antenna
 * coverage (range, minimum range, angle limits). Its Key is set only by a constructor, while every
 * other property stays publicly settable.
 */
namespace SmartFrame.SensorAdjustment {
    using System.Windows;

    public class Sensor {

        public int Key { get; private set; }

        public Point Position { get; set; }

        public double ZPosition { get; set; }

        public double Alignment { get; set; }

        public double Elevation { get; set; }

        public double AntennaRange { get; set; }

        public double AntennaMinRange { get; set; }

        public double AntennaMinAngle { get; set; }

        public double AntennaMaxAngle { get; set; }

        public Sensor(int key) {
            this.Key = key;
        }

        /// <summary>
        /// AntennaMinRange and both angle limits are not set here and stay 0 until assigned.
        /// </summary>
        public Sensor(int Key, Point Position, double ZPosition, double Alignment, double Elevation, double AntennaRange) : this(Key) {
            this.Position = Position;
            this.ZPosition = ZPosition;
            this.Alignment = Alignment;
            this.Elevation = Elevation;
            this.AntennaRange = AntennaRange;
        }

        /// <summary>
        /// Chains to the full constructor for key, placement and range, then copies both antenna
        /// angle limits from s.
        /// </summary>
        public Sensor(Sensor s) : this(
                s.Key, 
                s.Position,
                s.ZPosition,
                s.Alignment, 
                s.Elevation, 
                s.AntennaRange) {
            this.AntennaMinAngle = s.AntennaMinAngle;
            this.AntennaMaxAngle = s.AntennaMaxAngle;
        }

    }
}
