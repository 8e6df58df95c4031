/*
 * Collects evaluation results for one lane under that lane's Key, and Deviation, which starts
 * empty, maps a double key to a record holding at, Shift and Width.
 */
namespace SmartFrame.SensorAdjustment {
    using System.Collections.Generic;
    using System.Windows;
    
    public class LaneEvaluationData {
        
        public Dictionary<double, LanePointEvaluationData> Deviation;

        public int Key { get; private set; }

        public LaneEvaluationData(int key) {
            this.Key = key;
            this.Deviation = new Dictionary<double, LanePointEvaluationData>();
        }

        /// <summary>
        /// Only the lane's key is taken over, and no points or width are copied.
        /// </summary>
        public LaneEvaluationData(Lane master) : this(master.Key){ }
        
        public class LanePointEvaluationData {
            public double at { get; set; }
            public double Shift { get; set; }
            public double Width { get; set; }
        }
    }
}
