/*
 * Holds a tracked target's original and current position and speed together with a position sigma.
 * CalculateCartesian does nothing here, so Position and Speed change only through their setters.
 */
namespace SmartFrame.SensorAdjustment {
    using System.Drawing;

    public class TrackTarget : ISensorUpdate {
        public int SensorKey { get; set; }

        public long TimeStamp { get; set; }

        public PointF orgPosition { get; set; }

        public SizeF sigma_Position { get; set; }

        public SizeF orgSpeed { get; set; }

        public PointF Position { get; set; }

        public SizeF Speed { get; set; }

        public void CalculateCartesian(Sensor sensor) {
            
        }
    }
}
