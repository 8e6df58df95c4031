/*
 * Adds a translation vector and an alignment deviation to a sensor that starts either from a bare
 * key or as a copy of a master sensor.
 */
namespace SmartFrame.SensorAdjustment {
    using System.Windows;

    public class SensorEvaluationData : Sensor{

        public Vector Translation { get; set; }

        public double AlignmentDeviation { get; set; }

        public SensorEvaluationData(int key) : base(key) { }

        public SensorEvaluationData(Sensor master) : base(master) { }     
    }
}
