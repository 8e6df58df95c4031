/*
 * Holds one sensor detection in polar form (angle and range, each with a sigma, plus speed,
 * amplitude, noise level and RCS) and turns it into a plane position. The constructor stores the
 * measured values, and Position keeps its default until CalculateCartesian is called with the
 * reporting sensor.
 */
namespace SmartFrame.SensorAdjustment {
    using System;
    using System.Drawing;
    using System.Windows;

    public class DetectedTarget : ISensorUpdate {

        public int SensorKey { get; set; }

        public long TimeStamp { get; set; }

        public float Alignment { get; set; }

        public float SigmaAlignment { get; set; }

        public float Range { get; set; }

        public float SigmaRange { get; set; }

        public float Speed { get; set; }

        public float SigmaSpeed { get; set; }

        public PointF Position { get; set; }

        public SizeF SigmaPosition { get; set; }

        public Boolean DirectionReversed { get; set; }

        public double Amplitude { get; set; }

        public double NoiseLevel { get; set; }

        public double RCS { get; set; }
        
        public DetectedTarget(
            int SensorKey,
            long TimeStamp,
            float Alignment,
            float SigmaAlignment,
            float Range,
            float SigmaRange,
            float Speed,
            float SigmaSpeed,
            double Amplitude,
            double NoiseLevel,
            double RCS) {
            this.SensorKey = SensorKey;
            this.TimeStamp = TimeStamp;
            this.Alignment = Alignment;
            this.SigmaAlignment = SigmaAlignment;
            this.Range = Range;
            this.SigmaRange = SigmaRange;
            this.Speed = Speed;
            this.SigmaSpeed = SigmaSpeed;
            // Only a strictly positive speed sets the flag, so zero and negative speeds leave
            // DirectionReversed false.
            this.DirectionReversed = Speed > 0;
            this.Amplitude = Amplitude;
            this.NoiseLevel = NoiseLevel;
            this.RCS = RCS;
        }

        public void CalculateCartesian(Sensor sensor) {
            // The sensor's alignment is added to the target's angle, and both must be in radians
            // for Math.Cos and Math.Sin; the result is offset by the sensor position, so range 10,
            // a summed angle of 0 and a sensor at (2,3) give (12,3).
            this.Position = new PointF(
                (float)(this.Range * Math.Cos(sensor.Alignment + this.Alignment) + sensor.Position.X),
                (float)(this.Range * Math.Sin(sensor.Alignment + this.Alignment) + sensor.Position.Y));
        }
    }
}
