using System;
using System.Windows;
using SmartFrame.Basic;
using SmartFrame.SensorAdjustment;
using Xunit;

namespace SmartFrame.Tests.Basics
{
    public class SensorAdjustmentTests
    {
        static readonly double[] LaneCenters = { -5.25, -1.75, 1.75, 5.25 };

        /// <summary>
        /// A sensor at the origin looking along four straight lanes (two each way), whose detections
        /// come from a sensor that is really turned by misalignmentDeg.
        /// </summary>
        static Analyzer Road(double misalignmentDeg)
        {
            var analyzer = new Analyzer();
            analyzer.AddSensor(new Sensor(1, new Point(0, 0), 0, 0, 0, 200) { AntennaMinAngle = -0.6, AntennaMaxAngle = 0.6 });
            double turn = BaseAngle.Deg2Rad(misalignmentDeg);
            for (int lane = 0; lane < LaneCenters.Length; lane++)
            {
                bool reversed = LaneCenters[lane] > 0;
                analyzer.AddLane(new Lane(lane, 3.5, reversed, new[] { new Point(0, LaneCenters[lane]), new Point(250, LaneCenters[lane]) }));
                for (int i = 0; i < 1300; i++)
                {
                    double x = 55 + i * 0.11, y = LaneCenters[lane] + 0.3 * Math.Sin(i);
                    analyzer.AddTarget(new DetectedTarget(1, i, (float)(Math.Atan2(y, x) - turn), 0.3f, (float)Math.Sqrt(x * x + y * y), 0.1f, reversed ? 15 : -15, 0.1f, 10, 0, 0));
                }
            }
            return analyzer;
        }

        [Fact]
        public void EstimatesTheMisalignmentFromDetectionsAlongTheLanes()
        {
            Assert.Equal(1.5, Road(1.5).GetSensorEvaluation(1).AlignmentDeviation, 1);
        }

        /// <summary>
        /// A busy phantom lane beside the road would pull the estimate off (to about 1.2°) if its
        /// too slow or too strong detections were not filtered out.
        /// </summary>
        [Theory]
        [InlineData(-1f, 0)]
        [InlineData(-15f, 60)]
        public void IgnoresDetectionsOutsideTheSpeedAndRCSLimits(float speed, double rcs)
        {
            var analyzer = Road(1.5);
            for (int i = 0; i < 3000; i++)
            {
                double x = 60 + i * 0.04, y = 9 + 0.3 * Math.Sin(i);
                analyzer.AddTarget(new DetectedTarget(1, i, (float)Math.Atan2(y, x), 0.3f, (float)Math.Sqrt(x * x + y * y), 0.1f, speed, 0.1f, 10, 0, rcs));
            }

            Assert.Equal(1.5, analyzer.GetSensorEvaluation(1).AlignmentDeviation, 1);
        }
    }
}
