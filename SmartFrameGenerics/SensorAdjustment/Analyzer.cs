/*
 * Estimates how far a sensor's azimuth alignment is off by comparing where detected targets pile
 * up in angle with where the configured lanes should appear. Targets are stored per sensor and
 * counted when they pass the range, speed, angle and RCS filters; the per-sensor count gates
 * evaluation. GetSensorEvaluation runs a fixed chain: prepareDetectedTargets builds a range/angle
 * histogram, prepareLanes projects lanes into expected peaks, smoothFrequencyMap and peakSearch
 * find measured peaks, matchMeasuredPeaksByVectorField pairs them, and evaluateByPeakLocations
 * averages the angular offsets. These steps share histogram, SplinePeakList and LanesInFOV, so
 * prepareLanes must run before smoothing, peak search and matching. All map keys are metres or
 * degrees multiplied by ScaleFactor and snapped to slot grids.
 */
using SmartFrame.Basic;
using SmartFrame.Generic;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace SmartFrame.SensorAdjustment
{
    /// <summary>
    /// Holds per-sensor targets and the intermediate maps of the last evaluated sensor; one
    /// instance is not split between sensors while an evaluation runs, because the prepare steps
    /// clear shared state.
    /// </summary>
    public class Analyzer
    {
        #region Properties
        /// <summary>
        /// Progress toward the filtered-target goal, capped at 100; e.g. 2500 counted targets
        /// against minNofDetTar 5000 gives 50.
        /// </summary>
        public double DetTargetsPercentage
        {
            get
            {
                if (nofDetTargetsForAzEval < Settings[AnalyzerTyp.AzimuthCorrection].minNofDetTar)
                {
                    return nofDetTargetsForAzEval * 100d / Settings[AnalyzerTyp.AzimuthCorrection].minNofDetTar;
                }
                else
                {
                    return 100;
                }
            }
        }
        /// <summary>
        /// Smallest stored-target count across sensors, plus one, never above minNofDetTar; e.g.
        /// sensors holding 99 and 4000 targets give min(5000, 100, 4001) = 100. Returns 0 when no
        /// sensor has a target list.
        /// </summary>
        public int nofDetTargets
        {
            get
            {
                int minValue = Settings[AnalyzerTyp.AzimuthCorrection].minNofDetTar; 
                if (detTargets.Count == 0)
                {
                    return 0;
                }
                foreach (int key in detTargets.Keys)
                {
                    // Each list count is raised by one before it is compared with the running
                    // minimum.
                    minValue = System.Math.Min(minValue, detTargets[key].Count + 1);
                }
                return minValue;
            }
        }
        /// <summary>
        /// Smallest filter-passing count across sensors, capped at minNofDetTar, so the weakest
        /// sensor decides readiness for the whole batch.
        /// </summary>
        public int nofDetTargetsForAzEval
        {
            get
            {
                // The emptiness check looks at detTargets, but the loop below reads detTargetsCnt;
                // AddSensor and AddTarget create entries in both together.
                if (detTargets.Count == 0)
                {
                    return 0;
                }
                int minValue = Settings[AnalyzerTyp.AzimuthCorrection].minNofDetTar;
                foreach (int key in detTargetsCnt.Keys)
                {
                    minValue = System.Math.Min(minValue, detTargetsCnt[key][AnalyzerTyp.AzimuthCorrection]);
                }
                return minValue;
            }
        }
        #endregion Properties
        /// <summary>
        /// Only the AzimuthCorrection entry is created, and every setting lookup in this class uses
        /// that key.
        /// </summary>
        public Dictionary<AnalyzerTyp, AnalyzerSettings> Settings = new Dictionary<AnalyzerTyp, AnalyzerSettings>() { { AnalyzerTyp.AzimuthCorrection, new AnalyzerSettings() } };
        /// <summary>
        /// Tuning values for one analysis type; the Description texts give units, and the defaults
        /// apply when no other values are deserialized or set.
        /// </summary>
        [System.Serializable]
        public class AnalyzerSettings
        {
            #region Settings
            [Description("[m] Objects closer to sensor than this value won't be considered")]
            public double minRange { get; set; } = 50;
            [Description("[m] Objects so far (and more) away from sensor won't be considered")]
            public double maxRange { get; set; } = 300;
            [Description("[m] Range granularity - decides (for normal lane locations) how long are slots to accumulate data")]
            public double RangeSlotSize { get; set; } = 5;
            [Description("[m] extend of object uncertainty for assignment to range slot")]
            public double matchingRange { get; set; } = 1;
            [Description("[m] cell width -> calculations are lead in deg, but one need a reasonable cartesian cell to accumulate objects. This width will be used to estimate cell size in deg depending on distance")]
            public double ySlotSize { get; set; } = 0.25;
            [Description("[deg] minimal cell width - lower limit for calculated cell size (comp. 'ySlotSize')")]
            public double minAngleSlotSize { get; set; } = 0.1;
            [Description("[deg] maximal cell width - upper limit for calculated cell size (comp. 'ySlotSize')")]
            public double maxAngleSlotSize { get; set; } = 0.5;

            [Description("[m/s] minimal speed of objects to be considered")]
            public double minSpeed { get; set; } = 2.5;
            [Description("[m/s] maximal speed of objects to be considered")]
            public double maxSpeed { get; set; } = 45;
            [Description("[0. - 1.] threashold for similarity of compared distance vector fields")]
            public double similarityThreshold { get; set; } = 0.95d;
            [Description("[dB] minimal RCS of objects to be considered (e.g. to exclude pedestrian or bikes from calculations)")]
            public double minRCS { get; set; } = -50;
            [Description("[dB] maximal RCS of objects to be considered (e.g. to exclude trucks from calculations)")]
            public double maxRCS { get; set; } = 50;

            /// <summary>
            /// Used as the readiness goal in the count properties, as the subtrahend in AddTarget's
            /// return value, and at 80% as the stored-count floor in GetSensorEvaluation.
            /// </summary>
            [Description("[#] number of detected objects needed for reasonable calculations")]
            public int minNofDetTar { get; set; } = 5000;
            [Description("[#] number of tracked objects needed for reasonable calculations (currently: none)")]
            public int minNofTrackTar { get; set; }
            /// <summary>
            /// Multiplier that turns metres and degrees into integer dictionary keys; with 1000 a
            /// 125 m range slot becomes key 125000 and 3.008° becomes 3008.
            /// </summary>
            [Browsable(false)]
            public int ScaleFactor = 1000;
            /// <summary>
            /// Applied after Gaussian smoothing together with a 5%-of-row-maximum cut; values under
            /// either limit are set to zero.
            /// </summary>
            [Description("[#] lower limit of histogram values to be capped to zero to prevent noise influences")]
            public double minAfterSmoothing { get; set; } = 1;
            #endregion Settings
        }

        #region Properties
        /// <summary>
        /// Keyed by Sensor.Key; AddTarget and every prepare step look sensors up here, so a sensor
        /// must be registered before its targets or evaluation.
        /// </summary>
        private Dictionary<int, Sensor> Sensors = new Dictionary<int, Sensor>();
        private Dictionary<int, Lane> Lanes = new Dictionary<int, Lane>();

        /// <summary>
        /// Filled by prepareLanes with lanes that produced at least one expected peak; its average
        /// width sizes the smoothing, filter and peak-merge kernels.
        /// </summary>
        private Dictionary<int, Lane> LanesInFOV = new Dictionary<int, Lane>();

        /// <summary>
        /// All stored targets per sensor, filtered or not; only targets with Range -1 are left out.
        /// </summary>
        private Dictionary<int, List<DetectedTarget>> detTargets = new Dictionary<int, List<DetectedTarget>>();
        private Dictionary<int, List<TrackTarget>> trackedTargets = new Dictionary<int, List<TrackTarget>>();

        /// <summary>
        /// Per sensor and analysis type, the number of targets that passed the acceptance filter
        /// when they were added.
        /// </summary>
        private Dictionary<int, Dictionary<AnalyzerTyp, int>> detTargetsCnt = new Dictionary<int, Dictionary<AnalyzerTyp, int>>();

        /// <summary>
        /// sensor → DirectionReversed → range-slot key → angle-slot key → accumulated weight. Only
        /// the sensor last passed to prepareDetectedTargets is present.
        /// </summary>
        private Dictionary<int, Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>>> histogram = new Dictionary<int, Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>>>();

        /// <summary>
        /// Range-slot key → expected peaks derived from the lane geometry, each carrying its lane;
        /// it is rebuilt by prepareLanes and read by smoothing and matching.
        /// </summary>
        private SortedDictionary<int, List<Peak>> SplinePeakList = new SortedDictionary<int, List<Peak>>();
        #endregion

        #region Constructors
        public Analyzer()
        {
        }

        #endregion Constructors

        #region Functions Sensor
        public void ResetSensors()
        {
            Sensors.Clear();
        }
        /// <summary>
        /// Uses Dictionary.Add, so a key already present throws ArgumentException; unlike the
        /// single overload, it creates no target lists or counters.
        /// </summary>
        public void AddSensor(Sensor[] sensors)
        {
            if(sensors != null)
            {
                foreach(Sensor sensor in sensors)
                {
                    Sensors.Add(sensor.Key, sensor);
                }
            }
        }
        /// <summary>
        /// Registers or replaces a sensor and always leaves it with an empty target list and a zero
        /// AzimuthCorrection counter, discarding earlier targets.
        /// </summary>
        public void AddSensor(Sensor sensor)
        {
            if (sensor != null)
            {
                Sensors[sensor.Key]= sensor;
                // Clearing the counter dictionary also removes other analysis types, so the
                // AzimuthCorrection entry is written again right after.
                if (detTargets.ContainsKey(sensor.Key))
                {
                    detTargets[sensor.Key].Clear();
                    detTargetsCnt[sensor.Key].Clear();
                    detTargetsCnt[sensor.Key][AnalyzerTyp.AzimuthCorrection] = 0;
                }
                else
                {
                    detTargets[sensor.Key] = new List<DetectedTarget>();
                    detTargetsCnt[sensor.Key] = new Dictionary<AnalyzerTyp, int>();
                    detTargetsCnt[sensor.Key][AnalyzerTyp.AzimuthCorrection] = 0;
                }
            }
        }
        #endregion Functions Sensor

        #region Functions Lane
        public void ResetLanes()
        {
            Lanes.Clear();
        }
        /// <summary>
        /// A lane with an existing key replaces the old one instead of throwing.
        /// </summary>
        public void AddLane(Lane[] lanes)
        {
            if (lanes != null)
            {
                foreach (Lane lane in lanes)
                {
                    Lanes[lane.Key] = lane;
                }
            }
        }
        public void AddLane(Lane lane)
        {
            if (lane != null)
            {
                Lanes[lane.Key]=lane;
            }
        }
        #endregion Functions Lane

        #region Functions Targets
        /// <summary>
        /// The result maps each sensor key to AddTarget's remainder after that sensor's last target
        /// in the list, because later targets overwrite earlier entries.
        /// </summary>
        public Dictionary<int,int> AddTargets(List<DetectedTarget> targets)
        {
            if (targets == null)
            {
                return null;
            }
            Dictionary<int, int> retVal = new Dictionary<int, int>();
            foreach(DetectedTarget target in targets )
            {
                // AddTarget returns null only for a null target, so Value is read from a real
                // remainder for each non-null element.
                retVal[target.SensorKey]=AddTarget(target).Value;
            }
            return retVal;
        }
        /// <summary>
        /// Stores the target, counts it toward the evaluation goal if it passes the filter, and
        /// returns minNofDetTar minus the number stored for its sensor; e.g. 5000 - 1200 = 3800,
        /// which turns negative once more are stored than needed.
        /// </summary>
        public int? AddTarget(DetectedTarget target)
        {
            if (target == null)
            {
                return null;
            }
            if (!detTargets.ContainsKey(target.SensorKey))
            {
                detTargets[target.SensorKey] = new List<DetectedTarget>();
            }
            if (!detTargetsCnt.ContainsKey(target.SensorKey))
            {
                detTargetsCnt[target.SensorKey] = new Dictionary<AnalyzerTyp, int>();
                detTargetsCnt[target.SensorKey][AnalyzerTyp.AzimuthCorrection] = 0;
            }
            // Range -1 is not stored; such a target still reaches the filter below, where it fails
            // the minimum-range test and is not counted.
            if (target.Range != -1)
            {
                detTargets[target.SensorKey].Add(target);
            }
            // Same acceptance window as prepareDetectedTargets: range from minRange plus half a
            // slot (52.5 m by default) to the antenna range, absolute speed, alignment inside the
            // antenna angles and RCS inside its limits. The sensor must be registered once the
            // first test passes, or the Sensors lookup throws.
            if(!(target.Range < Settings[AnalyzerTyp.AzimuthCorrection].minRange + Settings[AnalyzerTyp.AzimuthCorrection].RangeSlotSize / 2d) &&
                !(target.Range > Sensors[target.SensorKey].AntennaRange) &&
                !(System.Math.Abs(target.Speed) < Settings[AnalyzerTyp.AzimuthCorrection].minSpeed) &&
                !(System.Math.Abs(target.Speed) > Settings[AnalyzerTyp.AzimuthCorrection].maxSpeed) &&
                !(target.Alignment < Sensors[target.SensorKey].AntennaMinAngle) &&
                !(target.Alignment > Sensors[target.SensorKey].AntennaMaxAngle) &&
                !(target.RCS < Settings[AnalyzerTyp.AzimuthCorrection].minRCS) &&
                !(target.RCS > Settings[AnalyzerTyp.AzimuthCorrection].maxRCS))
            {
                if(!detTargetsCnt.ContainsKey(target.SensorKey))
                {
                    detTargetsCnt[target.SensorKey] = new Dictionary<AnalyzerTyp, int>();
                    detTargetsCnt[target.SensorKey][AnalyzerTyp.AzimuthCorrection]=0;
                }
                detTargetsCnt[target.SensorKey][AnalyzerTyp.AzimuthCorrection]++;
            }

            // Counts stored targets, not filtered ones, so the remainder can reach zero before the
            // sensor is ready for evaluation.
            return Settings[AnalyzerTyp.AzimuthCorrection].minNofDetTar - detTargets[target.SensorKey].Count();
        }
        public void ResetDetectedTargets()
        {
            detTargets.Clear();
            detTargetsCnt.Clear();
        }
        /// <summary>
        /// Same shape as the detected-target overload; each sensor's value comes from its last
        /// tracked target in the list.
        /// </summary>
        public Dictionary<int, int> AddTargets(List<TrackTarget> targets)
        {
            if (targets == null)
            {
                return null;
            }
            Dictionary<int, int> retVal = new Dictionary<int, int>();
            foreach (TrackTarget target in targets)
            {
                retVal[target.SensorKey] = AddTarget(target);
            }
            return retVal;
        }
        /// <summary>
        /// The target is not null-checked, and the return is minNofTrackTar minus the stored count;
        /// with the default of 0 it is negative after the first target.
        /// </summary>
        public int AddTarget(TrackTarget target)
        {
            if (!trackedTargets.ContainsKey(target.SensorKey))
            {
                trackedTargets[target.SensorKey] = new List<TrackTarget>();
            }
            trackedTargets[target.SensorKey].Add(target);
            return Settings[AnalyzerTyp.AzimuthCorrection].minNofTrackTar - trackedTargets[target.SensorKey].Count();
        }
        public void ResetTrackTargets()
        {
            trackedTargets.Clear();
        }
        #endregion Functions Targets

        /// <summary>
        /// Leaves Settings untouched; sensors and lanes must be added again before the next
        /// evaluation.
        /// </summary>
        public void resetAll()
        {
            Sensors.Clear();
            Lanes.Clear();
            detTargets.Clear();
            detTargetsCnt.Clear();
            trackedTargets.Clear();

            histogram.Clear();
            SplinePeakList.Clear();

            LanesInFOV.Clear();
        }
        /// <summary>
        /// Fills the histogram for one sensor: each accepted target spreads a triangular weight
        /// over neighbouring angle slots in its range row. Afterward, the gaps inside each row are
        /// filled with zeros so the index-based convolutions treat list neighbours as adjacent
        /// slots.
        /// </summary>
        public void prepareDetectedTargets(int forSensor)
        {
            // Clearing drops every other sensor's map, so GetFrequencyMap works only for the
            // sensor prepared last.
            histogram.Clear();
            histogram[forSensor]=new Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>>();
            for (int i = 0; i < detTargets[forSensor].Count; i++)
            {
                if (!(detTargets[forSensor][i].Range < Settings[AnalyzerTyp.AzimuthCorrection].minRange + Settings[AnalyzerTyp.AzimuthCorrection].RangeSlotSize / 2d) &&
                    !(detTargets[forSensor][i].Range > Sensors[forSensor].AntennaRange) &&
                    !(System.Math.Abs(detTargets[forSensor][i].Speed) < Settings[AnalyzerTyp.AzimuthCorrection].minSpeed) &&
                    !(System.Math.Abs(detTargets[forSensor][i].Speed) > Settings[AnalyzerTyp.AzimuthCorrection].maxSpeed) &&
                    !(detTargets[forSensor][i].Alignment < Sensors[forSensor].AntennaMinAngle) &&
                    !(detTargets[forSensor][i].Alignment > Sensors[forSensor].AntennaMaxAngle) &&
                    !(detTargets[forSensor][i].RCS < Settings[AnalyzerTyp.AzimuthCorrection].minRCS) &&
                    !(detTargets[forSensor][i].RCS > Settings[AnalyzerTyp.AzimuthCorrection].maxRCS))
                {
                    // rangeSlot divided by the int ScaleFactor is an integer division; with
                    // default settings slot keys are multiples of 5000, so the result is whole
                    // metres.
                    int rangeSlot = GetRangeSlot(detTargets[forSensor][i].Range);
                    // Alignment is in radians and is converted to degrees for the angle grid; e.g.
                    // 3.0° at 100 m, with slot size 0.1432°, snaps to key 3008.
                    int angleSlot = GetAngleSlot(BaseAngle.Rad2Deg(detTargets[forSensor][i].Alignment), rangeSlot / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
                    if (!histogram[forSensor].ContainsKey(detTargets[forSensor][i].DirectionReversed))
                    {
                        histogram[forSensor][detTargets[forSensor][i].DirectionReversed] = new SortedDictionary<int, SortedDictionary<int, double>>();
                    }
                    if (!histogram[forSensor][detTargets[forSensor][i].DirectionReversed].ContainsKey(rangeSlot))
                    {
                        histogram[forSensor][detTargets[forSensor][i].DirectionReversed][rangeSlot] = new SortedDictionary<int, double> { };
                    }

                    // Vorgehen mit Berücksichtigung der unsicherheit:
                    
                    int Step = System.Convert.ToInt32(Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor * GetAngleSlotSize(rangeSlot / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor));

                    // Step is the angle slot size in key units, e.g. 143 at 100 m. The allocation
                    // is computed in degrees and centred on the target's slot.
                    double[] posSpot = generateAllocationForTarget((double)Step / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, detTargets[forSensor][i].Amplitude, detTargets[forSensor][i].SigmaAlignment);

                    for (int j = 0; j < posSpot.Length; j++)
                    {
                        // Offsets run from -len/2 to +len/2 steps around angleSlot; each position
                        // is re-snapped to the grid so that rounding cannot create keys between
                        // slots.
                        int h = GetAngleSlot((angleSlot + Step * (j - posSpot.Length / 2)) / (double)Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, rangeSlot / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
                        if (!histogram[forSensor][detTargets[forSensor][i].DirectionReversed][rangeSlot].ContainsKey(h))
                        {
                            histogram[forSensor][detTargets[forSensor][i].DirectionReversed][rangeSlot][h] = 0;
                        }
                        histogram[forSensor][detTargets[forSensor][i].DirectionReversed][rangeSlot][h] += posSpot[j];
                    }
                }
            }

            //fill empty Values with 0
            foreach (KeyValuePair<bool, SortedDictionary<int, SortedDictionary<int, double>>> keyValuePair in histogram[forSensor])
            {
                // Walks from one step above a row's smallest key to one step below its largest,
                // inserting 0 for each missing grid key, so the row becomes contiguous without
                // adding new end slots.
                foreach (KeyValuePair<int, SortedDictionary<int, double>> keyValuePairInner in keyValuePair.Value)
                {
                    int Step = System.Convert.ToInt32(Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor * GetAngleSlotSize(keyValuePairInner.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor));
                    int min = keyValuePairInner.Value.Keys.Min() + Step;
                    int max = keyValuePairInner.Value.Keys.Max() ;
                    // The loop advances by snapping i+Step back onto the grid instead of adding
                    // Step, which keeps generated keys equal to the keys produced during
                    // accumulation.
                    for (int i = min; i <= max - Step; i =GetAngleSlot((i+Step) / (double)Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, keyValuePairInner.Key / (double)Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor))
                    {
                        if (!keyValuePairInner.Value.ContainsKey(i))
                        {
                            keyValuePairInner.Value[i] = 0;
                        }
                    }
                }
            }



        }
        /// <summary>
        /// Builds a symmetric triangular weight array whose entries are SlotSize apart and whose
        /// half-width is sigma. Its peak height is amplitude*(sigma - x)/sigma² at the centre
        /// offset x.
        /// </summary>
        public double[] generateAllocationForTarget(double SlotSize, double amplitude, double sigma)
        {
            // When CalcUtil.IsEqual treats amplitude as zero at tolerance 1e-06, amplitude is set
            // to 2*sigma, which makes the single-slot weight below exactly 1.
            if (CalcUtil.IsEqual(amplitude, 0, 1e-06))
            {
                amplitude = 2 * sigma;
            }
            // StepSize is how many slots fit into sigma; below one slot the whole weight goes to
            // the target's own slot.
            double StepSize = sigma / SlotSize;
            if (StepSize < 1)
            {
                return new double[] { amplitude / (2 * sigma) };
            }
            else
            {
                // Length is 2*round(StepSize)+1, so it is always odd with a centre element; e.g.
                // sigma 0.3 and SlotSize 0.1 give length 7.
                double[] array = new double[2 * System.Convert.ToInt32(StepSize) + 1];
                double x = StepSize * SlotSize;
                for (int i = 0; i <= array.Length / 2; i++)
                {
                    // x starts at sigma, so the outermost entries are 0. For sigma 0.3, slot 0.1
                    // and amplitude 1, the values are 0, 1.111, 2.222 and 3.333 toward the centre,
                    // then mirrored.
                    array[i] = System.Math.Round(amplitude * (sigma - x) / (sigma * sigma), 3);
                    array[array.Length - 1 - i] = array[i];
                    x -= SlotSize;
                }
                return array;
            }
        }
        /// <summary>
        /// Turns each lane into expected peaks per range slot in sensor coordinates, records which
        /// lanes are in view, and links each expected peak to its neighbours within and across
        /// adjacent range slots.
        /// </summary>
        public void prepareLanes(int forSensor)
        {
            SplinePeakList.Clear();
            LanesInFOV.Clear();
            int rSlot = 0;
            int aSlot = 0;
            double rangeValue = 0;
            double angleValue = 0;
            SortedDictionary<int, List<int>> peaks = new SortedDictionary<int, List<int>>();
            List<Point> points = new List<Point>();
            foreach (KeyValuePair<int, Lane> keyValuePair in Lanes)
            {
                //convert lane coordinates to sensor coordinates
                foreach (Point linePoint in keyValuePair.Value.Points)
                {
                    // points is shared across lanes and cleared at the end of each lane, so it
                    // holds one lane at a time.
                    points.Add(Global2SensorCoordinates(linePoint, Sensors[forSensor]));
                }
                // The transformed lane points are replaced by the output of BSpline.GetPoints
                // before densifying.
                points = BSpline.GetPoints(points.ToArray()).ToList();
                //add intermediate points until no gap between neighbours exceeds a range slot
                double newX, newY;
                for (int i = 1; i < points.Count; i++)
                {
                    // While the X gap to the previous point exceeds a range slot, a midpoint is
                    // added and the list re-sorted by X, so points[i] becomes the new midpoint; a
                    // 12 m gap is split at 6 m and then at 3 m.
                    while (System.Math.Abs(points[i].X - points[i - 1].X) > Settings[AnalyzerTyp.AzimuthCorrection].RangeSlotSize)
                    {
                        newX = points[i - 1].X + (points[i].X - points[i - 1].X) / 2;
                        newY = (points[i].Y + points[i - 1].Y) / 2;
                        points.Add(new Point(newX,newY));
                        // Sorting keeps list order equal to X order, so the next gap test compares
                        // true neighbours.
                        points.Sort((Point p, Point q) => p.X.CompareTo(q.X));
                    }
                }
                //see if points are in range of interest and assign slots
                foreach (Point point in points)
                {
                    // Range and angle are taken in the sensor frame, with the angle in radians
                    // from Atan2.
                    rangeValue = GetRangeFromXY(point.X, point.Y);
                    angleValue = GetAngleFromXY(point.X, point.Y);
                    // Lane points are kept up to 5° beyond the antenna angles on each side, a
                    // wider window than the one used for targets.
                    if (!(angleValue > Sensors[forSensor].AntennaMaxAngle + BaseAngle.Deg2Rad(5)))
                    {
                        if (!(angleValue < Sensors[forSensor].AntennaMinAngle - BaseAngle.Deg2Rad(5)))
                        {
                            rSlot = GetRangeSlot(rangeValue);
                            // A point that rounds into slot 0 (under 2.5 m with defaults) is
                            // skipped.
                            if (!(rSlot == 0))
                            {
                                // Integer division by ScaleFactor, then the same minimum-range
                                // rule as for targets.
                                if (!(rSlot / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor < Settings[AnalyzerTyp.AzimuthCorrection].minRange + Settings[AnalyzerTyp.AzimuthCorrection].RangeSlotSize / 2.0))
                                {
                                    if (!(rSlot / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor > Sensors[forSensor].AntennaRange))
                                    {
                                        // All angle slots a lane hits in one range slot are
                                        // collected; one or several per slot are reduced to a
                                        // single expected peak below.
                                        aSlot = GetAngleSlot(BaseAngle.Rad2Deg(angleValue), rSlot / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
                                        if (!peaks.ContainsKey(rSlot))
                                        {
                                            peaks[rSlot] = new List<int>();
                                        }
                                        peaks[rSlot].Add(aSlot);
                                        if(!LanesInFOV.ContainsKey(keyValuePair.Key))
                                        {
                                            LanesInFOV.Add(keyValuePair.Key, keyValuePair.Value);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                //calculate middle points of slot range for all significant changes
                foreach (KeyValuePair<int, List<int>> rangeSlot in peaks)
                {
                    // Several hits in one range slot are turned into an arc length (spread in
                    // radians times range); above twice the lane width the slot is skipped. E.g.
                    // 2.0° and 3.5° at 100 m give 2.618 m, under the 7 m limit for a 3.5 m lane.
                    if (rangeSlot.Value.Count > 1)
                    {
                        // Lane edge?
                        if (BaseAngle.Deg2Rad(System.Math.Abs(rangeSlot.Value.Min() - rangeSlot.Value.Max()) / (double)Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor) * rangeSlot.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor > 2 * keyValuePair.Value.Width)
                        {
                            continue;
                        }
                        // The mean angle is snapped back to the grid; 2.75° at 100 m becomes key
                        // 2721.
                        aSlot = GetAngleSlot((double)rangeSlot.Value.Sum() / rangeSlot.Value.Count / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, (double)rangeSlot.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
                        peaks[rangeSlot.Key].Clear();
                        peaks[rangeSlot.Key].Add(aSlot);
                    }
                    else
                    {
                        aSlot = peaks[rangeSlot.Key].First();
                    }

                    if (!SplinePeakList.ContainsKey(rangeSlot.Key))
                    {
                        SplinePeakList[rangeSlot.Key] = new List<Peak>();
                    }
                    // The expected peak takes range and angle converted back from keys, weight 1,
                    // and the lane's direction flag.
                    Peak peak = new Peak((double)rangeSlot.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, (double)aSlot / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, 1, keyValuePair.Value.DirectionReversed, forSensor);
                    peak.matchedToLane = keyValuePair.Value;
                    peak.CalculateCartesian(Sensors[forSensor]);
                    SplinePeakList[rangeSlot.Key].Add(peak);
                }
                // peaks is per lane; clearing it keeps one lane's hits from merging with the next
                // lane's.
                peaks.Clear();
                points.Clear();
            }

            // Sorting by Alignment must come before calculateDistanceToNeighbors, which is given
            // each slot's ordered list.
            foreach (KeyValuePair<int, List<Peak>> slotPeaks in SplinePeakList)
            {
                slotPeaks.Value.Sort((Peak x, Peak y) => x.Alignment.CompareTo(y.Alignment));
            }
            foreach (KeyValuePair<int, List<Peak>> slotPeaks in SplinePeakList)
            {
                foreach (Peak peak in slotPeaks.Value)
                {
                    peak.calculateDistanceToNeighbors(slotPeaks.Value);
                }
            }
            List<Peak> valueList = new List<Peak>();
            // For slot index i, peaks from index i-1, i and i+1 are gathered, skipping indices off
            // either end; with three slots, index 0 gets 0–1, index 1 gets 0–2 and index 2 gets
            // 1–2. Neighbours are by position in key order, not by a fixed range distance.
            for (int i = 0; i < SplinePeakList.Keys.Count; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    if (i != 0 || j != -1)
                    {
                        if (i != SplinePeakList.Keys.Count - 1 || j != 1)
                        {
                            valueList.AddRange(SplinePeakList[SplinePeakList.Keys.ElementAt(i + j)].ToList());
                        }
                    }
                }
                foreach (Peak peak2 in SplinePeakList[SplinePeakList.Keys.ElementAt(i)])
                {
                    peak2.AddNeighbors(valueList);
                }
                valueList.Clear();
            }

        }

        /// <summary>
        /// Smooths each range row with a Gaussian sized by the angle that half a lane width covers
        /// at that range. It then drops weak values and, where two or more expected peaks exist,
        /// trims the row around its strongest value. It returns a new map and leaves source
        /// unchanged.
        /// </summary>
        public Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> smoothFrequencyMap(Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> source)
        {
            Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> val = new Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>>();
            double weightedSum = 0;
            double kernelSum = 0;
            double[] kernel;
            // Half the average width of the lanes in view; when no lane is in view,
            // GetAverageLaneWidth falls back to 3.5, giving 1.75.
            double LaneWidth = GetAverageLaneWidth(LanesInFOV.Values.ToList()) / 2.0;
            foreach (KeyValuePair<bool, SortedDictionary<int, SortedDictionary<int, double>>> direction in source)
            {
                if (!val.ContainsKey(direction.Key))
                {
                    val[direction.Key] = new SortedDictionary<int, SortedDictionary<int, double>>();
                }
                foreach (KeyValuePair<int, SortedDictionary<int, double>> rangeBin in direction.Value)
                {
                    
                    // Rows whose largest raw weight is 1 or less are not copied, so they are
                    // missing from the result.
                    if (!(source[direction.Key][rangeBin.Key].Max(x => x.Value) <= 1))
                    {
                        // Angle, in degrees, of a chord of length LaneWidth at this range; e.g.
                        // 1.75 m at 200 m is about 0.501°.
                        double halfAngleSlotsize = (BaseAngle.Rad2Deg(2 * System.Math.Asin(LaneWidth / (2 * (rangeBin.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor)))));
                        double angleSlotsize = GetAngleSlotSize((double)rangeBin.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);

                        if (!val[direction.Key].ContainsKey(rangeBin.Key))
                        {
                            val[direction.Key][rangeBin.Key] = new SortedDictionary<int, double>();
                        }
                        // The filter width is half that angle. At 200 m it is 0.2507° over 0.1°
                        // slots, so the kernel has 2*3+1 = 7 taps.
                        kernel = makeGaussKernel1d(halfAngleSlotsize / 2, angleSlotsize, 0.125);                                               
                        kernelSum = kernel.Sum();
                        double max=0;

                        // The convolution runs over list positions, not key values, so it relies
                        // on the zero-filled contiguous rows. Terms that fall past either end are
                        // left out but still divided by the full kernel sum, which lowers values
                        // near the row edges.
                        for (int i = 0; i < rangeBin.Value.Keys.Count; i++)
                        {
                            weightedSum = 0;
                            for (int j = 0; j < kernel.Length; j++)
                            {
                                if (i + j - (kernel.Length - 1) / 2 >= 0 && i + j - (kernel.Length - 1) / 2 <= rangeBin.Value.Keys.Count - 1)
                                {
                                    weightedSum = weightedSum + rangeBin.Value.Values.ElementAt(i + j - (kernel.Length - 1) / 2) * kernel[j];
                                }
                            }
                            val[direction.Key][rangeBin.Key][rangeBin.Value.Keys.ElementAt(i)] = weightedSum / kernelSum;
                        }
                        max = val[direction.Key][rangeBin.Key].Values.Max();
                        for (int i = 0; i < rangeBin.Value.Keys.Count; i++)
                        {
                            // Values under 5% of the smoothed row maximum, or under
                            // minAfterSmoothing, become 0.
                            if (val[direction.Key][rangeBin.Key][rangeBin.Value.Keys.ElementAt(i)] < 0.05 * max || val[direction.Key][rangeBin.Key][rangeBin.Value.Keys.ElementAt(i)]<Settings[AnalyzerTyp.AzimuthCorrection].minAfterSmoothing)
                            {
                                val[direction.Key][rangeBin.Key][rangeBin.Value.Keys.ElementAt(i)] = 0;
                            }
                        }
                        // A row left all zeros is removed and not trimmed further.
                        if (val[direction.Key][rangeBin.Key].Values.Max() == 0)
                        {
                            val[direction.Key].Remove(rangeBin.Key);
                            continue;
                        }
                        try
                        {
                            // continue inside the try skips to the next range row, so rows without
                            // two or more expected peaks in this direction keep their zero-padded
                            // smoothed values.
                            if (!SplinePeakList.ContainsKey(rangeBin.Key))
                            {
                                continue;
                            }
                            List<Peak> Checker = SplinePeakList[rangeBin.Key].Where(x => x.DirectionReversed == System.Convert.ToBoolean(direction.Key)).ToList();
                            if (Checker.Count <= 1)
                            {
                                continue;
                            }
                            // Spread of the expected peaks in degrees, rounded to 2 decimals and
                            // scaled into key units; e.g. 3.00° becomes 3000.
                            double splinePeakDistance = System.Math.Round(BaseAngle.Rad2Deg(Checker.Max(x => x.Alignment) - Checker.Min(x => x.Alignment)), 2) * Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor;
                            // If the row is wider than that spread, only keys within twice the
                            // spread of the strongest key stay; a maximum at 12000 with spread
                            // 3000 keeps keys 6000 through 18000.
                            if (System.Math.Round((double)val[direction.Key][rangeBin.Key].Keys.Max() - (double)val[direction.Key][rangeBin.Key].Keys.Min(), 2) > splinePeakDistance)
                            {
                                // On equal maxima, Aggregate keeps the later key.
                                double maxValKey= val[direction.Key][rangeBin.Key].Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
                                double border1 = maxValKey - 2 * splinePeakDistance;
                                double border2 = maxValKey + 2 * splinePeakDistance;
                                for (int p = val[direction.Key][rangeBin.Key].Count - 1; p >= 0; p--)
                                {
                                    int currentKey = val[direction.Key][rangeBin.Key].Keys.ElementAt(p);
                                    if (currentKey < border1 || border2 < currentKey)
                                    {
                                        val[direction.Key][rangeBin.Key].Remove(val[direction.Key][rangeBin.Key].Keys.ElementAt(p));
                                    }
                                }
                            }
                            // Leading and then trailing zeros are stripped so that the row starts
                            // and ends on non-zero values. An exception in this block is caught,
                            // and the row keeps whatever state it reached.
                            while (val[direction.Key][rangeBin.Key].Values.ElementAt(0) == 0)
                            {
                                val[direction.Key][rangeBin.Key].Remove(val[direction.Key][rangeBin.Key].Keys.ElementAt(0));
                            }
                            while (val[direction.Key][rangeBin.Key].Values.ElementAt(val[direction.Key][rangeBin.Key].Values.Count - 1) == 0)
                            {
                                val[direction.Key][rangeBin.Key].Remove(val[direction.Key][rangeBin.Key].Keys.ElementAt(val[direction.Key][rangeBin.Key].Values.Count - 1));

                            }
                        }
                        catch { };
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Gaussian sampled at slotSize steps over ±FilterWidthInDeg, with its variance set so that
        /// the curve falls to FullWidthAt at ±FilterWidthInDeg/2.
        /// </summary>
        private double[] makeGaussKernel1d(double FilterWidthInDeg, double slotSize, double FullWidthAt)
        {
            // delta is sigma², from sigma = W / sqrt(8·ln(1/f)); with f = 0.125 the value at ±W/2
            // is 0.125 and at ±W it is 1/4096.
            double delta = System.Math.Pow(FilterWidthInDeg / System.Math.Sqrt(8 * System.Math.Log(1 / FullWidthAt, System.Math.E)), 2);
            // Length 2*round(W/slot)+1 is odd, so the centre tap is 1 and the kernel is symmetric.
            double[] array = new double[2 * System.Convert.ToInt32(FilterWidthInDeg / slotSize) + 1];
            double offset = ((double)array.Length - 1.0) / 2.0 * slotSize;
            for (int i = 0; i <= array.Length / 2; i++)
            {
                array[i] = System.Math.Exp((0.0 - offset * offset) / (2.0 * delta));
                array[array.Length - 1 - i] = array[i];
                offset -= slotSize;
            }
            return array;
        }
        /// <summary>
        /// Convolves each range row with a Laplacian-of-Gaussian sized by lane width, keeping every
        /// key of the source row; unlike smoothFrequencyMap, it does no thresholding or trimming.
        /// </summary>
        public Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> LaneDetectionFilterFrequencyMap(Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> source)
        {            
            Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> dict = new Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>>();
            double val = 0;
            double k = 0;
            double[] kernel;
            double LaneWidth = GetAverageLaneWidth(LanesInFOV.Values.ToList()) / 2.0;
            foreach (KeyValuePair<bool, SortedDictionary<int, SortedDictionary<int, double>>> direction in source)
            {
                if (!dict.ContainsKey(direction.Key))
                {
                    dict[direction.Key] = new SortedDictionary<int, SortedDictionary<int, double>>();
                }
                foreach (KeyValuePair<int, SortedDictionary<int, double>> rangeBin in direction.Value)
                {
                    if (!dict[direction.Key].ContainsKey(rangeBin.Key))
                    {
                        dict[direction.Key][rangeBin.Key] = new SortedDictionary<int, double>();
                    }

                    // Half lane width divided by range, in radians, then converted to degrees;
                    // e.g. 1.75 m at 100 m gives about 1.003°.
                    double angle = (LaneWidth / ((rangeBin.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor)) * BaseAngle.Rad2Deg(1)); //Halbe Laenge der Fahrbahnbreit
                    double angleSlotsize = GetAngleSlotSize((double)rangeBin.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
                    // The kernel is built from 0.9 of that angle and the grid step at this range.
                    kernel = makeLoGKernel1d(angle * 0.9, angleSlotsize);

                    k = kernel.Sum();

                    // Same position-based convolution as smoothing, with edge terms left out and
                    // the result divided by the full kernel sum k.
                    for (int i = 0; i < source[direction.Key][rangeBin.Key].Keys.Count; i++)
                    {
                        val = 0;
                        for (int j = 0; j < kernel.Length; j++)//Faltung Anfang
                        {
                            if (i + j - (kernel.Length - 1) / 2 >= 0 && i + j - (kernel.Length - 1) / 2 <= rangeBin.Value.Keys.Count - 1)
                            {
                                val = val + source[direction.Key][rangeBin.Key].Values.ElementAt(i + j - (kernel.Length - 1) / 2) * kernel[j];
                            }
                        }//Faltung Ende
                        dict[direction.Key][rangeBin.Key][rangeBin.Value.Keys.ElementAt(i)] = val / k;
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// Mexican-hat kernel with sigma = LaneWidthInDeg/2, spanning ±1.5·LaneWidthInDeg (±3
        /// sigma) at SlotSize steps.
        /// </summary>
        private double[] makeLoGKernel1d(double LaneWidthInDeg, double SlotSize)
        {
            // delta is sigma²; alpha is sigma⁴ and alpha2 is 1/sigma², so each tap works out to
            // exp(-x²/2σ²)·(1 - x²/σ²).
            double delta = (LaneWidthInDeg / 2) * (LaneWidthInDeg / 2); ;
            double alpha = delta * delta;
            // Length 2*round(1.5·W/slot)+1; offset starts at the outer tap and steps inward,
            // rounded to 4 decimals to limit drift.
            double[] array = new double[2 * System.Convert.ToInt32(1.5 * LaneWidthInDeg / SlotSize) + 1];
            double offset = System.Math.Round((array.Length - 1) / 2 * SlotSize, 4);
            double alpha2 = 1 / delta;
            for (int i = 0; i <= array.Length / 2; i++)
            {
                // The centre tap is 1 and crosses zero at x = sigma; at x = 2·sigma the raw value
                // is about -0.406.
                array[i] = -(System.Math.Exp((-0.5) * (offset * offset) / delta) * ((offset * offset) / alpha - 1.0 / delta)) / alpha2;
                if (array[i] < 0)
                {
                    // Negative lobes are halved, so x = 2·sigma ends at about -0.203 and the
                    // kernel leans positive.
                    array[i] *= 0.5;
                }
                array[array.Length - 1 - i] = array[i];
                offset = System.Math.Round(offset - SlotSize, 4);
            }
            return array;
        }
        /// <summary>
        /// Finds local maxima in each smoothed row and merges maxima closer than a lane-width-based
        /// distance, keeping the larger. It then drops peaks under 5% of the row's strongest and
        /// returns them as Peak objects keyed by range slot, with Cartesian positions computed.
        /// </summary>
        public SortedDictionary<int, List<Peak>> peakSearch(int forSensor, Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> source)
        {
            bool rising;
            double LaneWidth = GetAverageLaneWidth(LanesInFOV.Values.ToList()) / 2.0;
            Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> temporary = new Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>>();
            SortedDictionary<int, List<Peak>> peakList = new SortedDictionary<int, List<Peak>>();
            int filter = 0;
            foreach (KeyValuePair<bool, SortedDictionary<int, SortedDictionary<int, double>>> direction in source)
            {
                if (!temporary.ContainsKey(direction.Key))
                {
                    temporary[direction.Key] = new SortedDictionary<int, SortedDictionary<int, double>>();
                }
                foreach (KeyValuePair<int, SortedDictionary<int, double>> KVPrangeBin in direction.Value)
                {
                    // Rows need at least two values and a non-zero maximum for a rising/falling
                    // comparison.
                    if (!(KVPrangeBin.Value.Values.Count < 2) && !(KVPrangeBin.Value.Values.Max() == 0.0))
                    {
                        // Merge distance in key units: 0.75 × (half lane width / range, in
                        // degrees) × ScaleFactor; e.g. 1.75 m at 100 m gives 752.
                        filter = System.Convert.ToInt32(0.75 * (LaneWidth / ((KVPrangeBin.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor)) * BaseAngle.Rad2Deg(1)) * Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
                        // rising is true while the profile rises. A switch from rising to falling
                        // marks a maximum at i. The first and last slot can never be peaks.
                        rising = KVPrangeBin.Value.Values.ElementAt(0) < KVPrangeBin.Value.Values.ElementAt(1);
                        for (int i = 1; i < KVPrangeBin.Value.Keys.Count - 1; i++)
                        {
                            if (rising && KVPrangeBin.Value.Values.ElementAt(i) > KVPrangeBin.Value.Values.ElementAt(i + 1))
                            {
                                rising = false;
                                // A negative maximum is skipped, but rising is already reset so the
                                // next rise is still detected.
                                if (KVPrangeBin.Value.Values.ElementAt(i) < 0)
                                {
                                    continue;
                                }
                                // peakList is keyed by range slot only, so peaks from both
                                // direction flags share one list, while temporary keeps them
                                // apart.
                                if (!peakList.ContainsKey(KVPrangeBin.Key))
                                {
                                    peakList[KVPrangeBin.Key] = new List<Peak>();
                                }
                                // The first maximum in a row is stored directly, with nothing to
                                // compare against yet.
                                if (!temporary[direction.Key].ContainsKey(KVPrangeBin.Key))
                                {
                                    temporary[direction.Key][KVPrangeBin.Key] = new SortedDictionary<int, double> { };
                                    temporary[direction.Key][KVPrangeBin.Key][KVPrangeBin.Value.Keys.ElementAt(i)] = KVPrangeBin.Value.Values.ElementAt(i);
                                    continue;
                                }
                                // Stored maxima are scanned from the last. A close, smaller one is
                                // replaced, and a close, larger one rejects the new maximum. If
                                // none of them decides the case by the time p reaches 0, the new
                                // maximum is added, and this includes one equal to a close
                                // neighbour.
                                for (int p = temporary[direction.Key][KVPrangeBin.Key].Keys.Count - 1; p >= 0; p--)
                                {
                                    if (System.Math.Abs(KVPrangeBin.Value.Keys.ElementAt(i) - temporary[direction.Key][KVPrangeBin.Key].Keys.ElementAt(p)) < filter && KVPrangeBin.Value.Values.ElementAt(i) > temporary[direction.Key][KVPrangeBin.Key].Values.ElementAt(p))
                                    {
                                        temporary[direction.Key][KVPrangeBin.Key].Remove(temporary[direction.Key][KVPrangeBin.Key].Keys.ElementAt(p));
                                        temporary[direction.Key][KVPrangeBin.Key][KVPrangeBin.Value.Keys.ElementAt(i)] = KVPrangeBin.Value.Values.ElementAt(i);
                                        break;
                                    }
                                    if (System.Math.Abs(KVPrangeBin.Value.Keys.ElementAt(i) - temporary[direction.Key][KVPrangeBin.Key].Keys.ElementAt(p)) < filter && KVPrangeBin.Value.Values.ElementAt(i) < temporary[direction.Key][KVPrangeBin.Key].Values.ElementAt(p))
                                    {
                                        break;
                                    }
                                    if (p == 0)
                                    {
                                        temporary[direction.Key][KVPrangeBin.Key][KVPrangeBin.Value.Keys.ElementAt(i)] = KVPrangeBin.Value.Values.ElementAt(i);
                                    }
                                }
                            }
                            else
                            {
                                if (!rising && KVPrangeBin.Value.Values.ElementAt(i) < KVPrangeBin.Value.Values.ElementAt(i + 1))
                                {
                                    rising = true;
                                }
                            }
                        }
                        // Only rows that produced at least one non-negative maximum get Peak
                        // objects.
                        if (temporary[direction.Key].ContainsKey(KVPrangeBin.Key))
                        {
                            double maxValue = temporary[direction.Key][KVPrangeBin.Key].Values.Max();
                            for (int p = temporary[direction.Key][KVPrangeBin.Key].Keys.Count - 1; p >= 0; p--)
                            {
                                // Stored maxima under 5% of the strongest in the row are removed
                                // before Peaks are built.
                                if (temporary[direction.Key][KVPrangeBin.Key].Values.ElementAt(p) < 0.05 * maxValue)
                                {
                                    temporary[direction.Key][KVPrangeBin.Key].Remove(temporary[direction.Key][KVPrangeBin.Key].Keys.ElementAt(p));
                                }
                            }
                            foreach (KeyValuePair<int, double> peak in temporary[direction.Key][KVPrangeBin.Key])
                            {
                                // Keys are turned back into metres and degrees, and the peak's
                                // value becomes its weight.
                                peakList[KVPrangeBin.Key].Add(new Peak((double)KVPrangeBin.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, (double)peak.Key / Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor, peak.Value, System.Convert.ToBoolean(direction.Key), forSensor));
                            }
                        }
                    }
                }
            }
            // Cartesian positions are computed once for all peaks, after every row has been built.
            foreach (Peak item in peakList.Values.SelectMany(x => x))
            {
                item.CalculateCartesian(Sensors[forSensor]);
            }
            return peakList;
        }
        #region matching
        /// <summary>
        /// Matches measured peaks to expected peaks by comparing distances to neighbours. Every
        /// range slot in PeaksToCompare with more than one peak must also exist in SplinePeakList,
        /// or the lookup throws.
        /// </summary>
        public void matchMeasuredPeaksByDistance(int forSensor, ref SortedDictionary<int, List<Peak>> PeaksToCompare)
        {
            foreach (KeyValuePair<int, List<Peak>> peaks in PeaksToCompare)
            {
                PeaksToCompare[peaks.Key].Sort((Peak x, Peak y) => x.Alignment.CompareTo(y.Alignment));
                foreach (Peak peak in peaks.Value)
                {
                    peak.calculateDistanceToNeighbors(peaks.Value);
                }
            }
            foreach (KeyValuePair<int, List<Peak>> content in PeaksToCompare)
            {
                // A lone peak in a slot has no neighbour distances to compare.
                if (content.Value.Count <= 1)
                {
                    continue;
                }
                foreach (Peak measuredPeak in content.Value)
                {
                    Dictionary<Peak, int> temporarySplinePeakTopPeakMap = new Dictionary<Peak, int>();
                    // For each non-zero neighbour distance the map is rewritten for every
                    // same-direction expected peak, so the count kept per expected peak comes from
                    // the last non-zero distance.
                    foreach (Peak.DistancePoint item in measuredPeak.neighborArray)
                    {
                        if (item.distance != 0.0)
                        {
                            foreach (Peak splinePeak in SplinePeakList[content.Key])
                            {
                                if (measuredPeak.DirectionReversed == splinePeak.DirectionReversed)
                                {
                                    // The value is how many of the expected peak's neighbour
                                    // distances, in the same direction, lie within ±matchingRange
                                    // of this distance.
                                    temporarySplinePeakTopPeakMap[splinePeak] = ArrayContainsValueWithinRange(item.distance, item.DirectionReversed, splinePeak.neighborArray, Settings[AnalyzerTyp.AzimuthCorrection].matchingRange);
                                }
                            }
                        }
                    }
                    Peak splineInsteadOfNull = null;
                    // The last candidate with a positive count, in dictionary order, wins; with
                    // none, matchedToSplinePeak is set to null.
                    foreach (KeyValuePair<Peak, int> candidate in temporarySplinePeakTopPeakMap)
                    {
                        if (candidate.Value > 0)
                        {
                            splineInsteadOfNull = candidate.Key;
                        }
                    }
                    measuredPeak.matchedToSplinePeak = splineInsteadOfNull;
                    if (splineInsteadOfNull != null)
                    {
                        measuredPeak.matchedToLane = splineInsteadOfNull.matchedToLane;
                    }
                }
            }
            
        }
        /// <summary>
        /// Counts entries whose direction flag matches and whose non-zero distance is strictly
        /// within range of distance; e.g. 10.3 against 10 with range 1 matches, since 9 &lt; 10.3
        /// &lt; 11.
        /// </summary>
        public int ArrayContainsValueWithinRange(double distance, bool direction, Peak.DistancePoint[] NeighborArray, double range)
        {
            int matches = 0;
            foreach (Peak.DistancePoint point in NeighborArray)
            {
                // Both bounds are open, so a difference exactly equal to range does not count.
                if (point.DirectionReversed == direction && point.distance != 0 && (point.distance - range) < distance && distance < (point.distance + range))
                {
                    matches++;
                }
            }
            return matches;
        }

        /// <summary>
        /// Matches measured peaks to expected peaks one-to-one per range slot by scoring how alike
        /// their neighbour vectors are. Each measured peak votes for its best expected peak, and
        /// each expected peak keeps only its best-scoring voter.
        /// </summary>
        public void matchMeasuredPeaksByVectorField(int forSensor, ref SortedDictionary<int, List<Peak>> PeaksToCompare)
        {
            double LaneWidth = GetAverageLaneWidth(LanesInFOV.Values.ToList()) / 2.0;
            Dictionary<Peak, List<KeyValuePair<Peak, double>>> dicGlobalMax = new Dictionary<Peak, List<KeyValuePair<Peak, double>>>();
            Dictionary<Peak, double> dicLocalMax = new Dictionary<Peak, double>();
            List<Peak> peakListforN = new List<Peak>();
            //Analog der Distanzberechnungsmethode alle Nachbarpeaks anadieren
            for (int i = 0; i < PeaksToCompare.Keys.Count; i++)
            {
                // Same i-1, i, i+1 neighbour gathering as in prepareLanes, this time over measured
                // peaks, so that their neighbour vectors exist before scoring.
                for (int j = -1; j < 2; j++)
                {
                    if (i != 0 || j != -1)
                    {
                        if (i != PeaksToCompare.Keys.Count - 1 || j != 1)
                        {
                            peakListforN.AddRange(PeaksToCompare[PeaksToCompare.Keys.ElementAt(i + j)].ToList());
                        }
                    }
                }
                foreach (Peak peak2 in PeaksToCompare[PeaksToCompare.Keys.ElementAt(i)])
                {
                    peak2.AddNeighbors(peakListforN);
                }
                peakListforN.Clear();
            }

            //fuer alle Key Schluessel Werte im Dictionary PeaksToCompare 
            foreach (KeyValuePair<int, List<Peak>> KeyValuePairMeasured in PeaksToCompare)
            {
                // Range slots with no expected peaks are skipped and their measured peaks stay
                // unmatched.
                if (SplinePeakList.ContainsKey(KeyValuePairMeasured.Key))
                {
                    //fuer alle Peaks in der Liste der gemessenenen Peaks
                    foreach (Peak measPeak in KeyValuePairMeasured.Value)
                    {

                        //fuer alle SplinePeak Nachbarn 
                        foreach (Peak splinePeak in SplinePeakList[KeyValuePairMeasured.Key])
                        {
                            if (measPeak.DirectionReversed == splinePeak.DirectionReversed)
                            {
                                // Scores are computed only against expected peaks with the same
                                // direction flag; maxDist is half the average lane width.
                                dicLocalMax[splinePeak] = calculateConformityOfPeaks(measPeak, splinePeak, LaneWidth);
                            }
                        }

                        // A measured peak whose best score is 0 votes for nothing.
                        if (0 < dicLocalMax.Values.Count && dicLocalMax.Values.Max() != 0)
                        {
                            // On tied scores Aggregate keeps the later entry, so the last best
                            // expected peak in dictionary order is chosen.
                            Peak maxPeakInDic = dicLocalMax.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
                            if (!dicGlobalMax.ContainsKey(maxPeakInDic))
                            {
                                dicGlobalMax[maxPeakInDic] = new List<KeyValuePair<Peak, double>>();
                            }
                            // Each vote stores the measured peak together with its score, for the
                            // per-expected-peak choice below.
                            dicGlobalMax[maxPeakInDic].Add(new KeyValuePair<Peak, double>(measPeak, dicLocalMax[maxPeakInDic]));
                        }
                        dicLocalMax.Clear();
                        
                    };
                    foreach (KeyValuePair<Peak, List<KeyValuePair<Peak, double>>> item in dicGlobalMax)
                    {
                        // Among the voters for one expected peak, the highest score wins (later on
                        // ties) and receives the link and the lane. Losing voters are not assigned
                        // here.
                        Peak tmp = item.Value.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
                        if (tmp != null)
                        {
                            tmp.matchedToSplinePeak = item.Key;
                            tmp.matchedToLane = item.Key.matchedToLane;
                        }
                    }
                    // Cleared per range slot, so the one-to-one rule holds only inside a slot.
                    dicGlobalMax.Clear();
                }
            }
        }

        /// <summary>
        /// Counts the measured peak's neighbour vectors that have, under the same dictionary key, a
        /// reference vector whose similarity exceeds similarityThreshold. Any exception ends the
        /// count early and returns the value reached so far.
        /// </summary>
        public int calculateConformityOfPeaks(Peak meas, Peak reference, double maxDist)
        {
            int val = 0;
            try
            {
                Dictionary<Vector, double> dic = new Dictionary<Vector, double>();
                foreach (KeyValuePair<bool, List<Vector>> v in meas.VectorToNeighbors)
                {
                    foreach (Vector vec in v.Value)
                    {
                        // A vector whose key is missing in the reference adds nothing.
                        if (reference.VectorToNeighbors.ContainsKey(v.Key))
                        {
                            foreach (Vector refVec in reference.VectorToNeighbors[v.Key])
                            {
                                dic[refVec] = calculateSimilarityOfTwoVectors(vec, refVec, maxDist);
                            }
                            // Only the best reference vector counts, so each measured vector adds
                            // at most 1.
                            if (dic.Keys.Count != 0 && dic.Values.Max() > Settings[AnalyzerTyp.AzimuthCorrection].similarityThreshold)
                            {
                                val++;
                            }
                        }
                        dic.Clear();
                    }
                }
            }
            catch { }
            return val;
        }
        /// <summary>
        /// Returns 0 when the vectors' difference is longer than maxDist. Otherwise it blends angle
        /// agreement (weight 2) with length agreement (weight 1) into a score where 1 means
        /// identical.
        /// </summary>
        public double calculateSimilarityOfTwoVectors(Vector v1, Vector v2, double maxDist)
        {
            if ((Vector.Subtract(v1, v2)).Length > maxDist)
            {
                return 0;
            }
            // cos(2Δθ)/2 + 0.5 is 1 for parallel or opposite vectors and 0 for perpendicular ones.
            double compAngle = (System.Math.Cos(2 * (System.Math.Atan2(v1.Y, v1.X) - System.Math.Atan2(v2.Y, v2.X))) / 2) + 0.5;
            // Relative length difference measured against v2; e.g. lengths 10.05 and 10 give
            // 0.995.
            double compLength = 1 - System.Math.Abs((v2.Length - v1.Length) / v2.Length);
            // v1 = (10,1) and v2 = (10,0) give angle term 0.990 and length term 0.995, for a score
            // of 0.992, above the 0.95 default threshold.
            return (2 * compAngle + compLength) / 3;
        }
        #endregion

        /// <summary>
        /// evaluation function using calculated angles
        /// </summary>
        /// <param name="source">sortedDictionary of measured Peaks</param>
        public double evaluateByPeakLocations(int forSensor, SortedDictionary<int, List<Peak>> source)
        {
            // Each matched measured peak contributes the expected-minus-measured alignment in
            // degrees.
            List<double> value = new List<double>();
            foreach (KeyValuePair<int, List<Peak>> peaks in source)
            {
                foreach (Peak peak in peaks.Value)
                {
                    if (peak.matchedToSplinePeak != null)
                    {
                        value.Add(BaseAngle.Rad2Deg(peak.matchedToSplinePeak.Alignment - peak.Alignment));

                    }
                }
            }
            // Mean and standard deviation come from Statistics, the deviation as the square root
            // of getVarianz.
            double aritMean = Statistics.getArithmeticMean(value.ToArray());
            double standdev = System.Math.Sqrt(Statistics.getVarianz(value.ToArray()));
            // Values outside mean ± one standard deviation are removed; for 1.0, 1.2, 1.1 and 3.0,
            // the value 3.0 falls outside and the result is 1.10.
            for (int p = value.Count - 1; p >= 0; p--)
            {
                if (value[p] > aritMean + standdev || value[p] < aritMean - standdev)
                {
                    value.RemoveAt(p);
                }
            }
            // The average of the remaining values, rounded to 2 decimals.
            return System.Math.Round(value.Sum() / value.Count, 2);
        }
        #region compose
        /// <summary>
        /// Runs the whole pipeline for one sensor and returns its alignment deviation, or null when
        /// the sensor is unknown, has too few stored targets or sees no lane.
        /// </summary>
        public SensorEvaluationData GetSensorEvaluation(int forSensor)
        {
            if (!Sensors.ContainsKey(forSensor))
            {
                return null;
            }
            // The floor is 80% of minNofDetTar in stored targets (4000 by default). detTargets
            // must hold the sensor, which the single AddSensor overload guarantees.
            if (detTargets[forSensor].Count < (8 * Settings[AnalyzerTyp.AzimuthCorrection].minNofDetTar) / 10)
            {
                return null;
            }
            SensorEvaluationData retVal = new SensorEvaluationData(Sensors[forSensor]);
            // Order matters: histogram first, then lanes, because smoothing, peak search and
            // matching read LanesInFOV and SplinePeakList.
            prepareDetectedTargets(forSensor);
            prepareLanes(forSensor);
            // Without any lane in view there are no expected peaks to compare against.
            if(LanesInFOV.Count == 0)
            {
                return null;
            }
            // Measured peaks pass through smoothing, peak search and vector-field matching before
            // the deviation is computed.
            Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> smoothedMap = smoothFrequencyMap(histogram[forSensor]);
            SortedDictionary<int, List<Peak>> meassuredPeakList = peakSearch(forSensor, smoothedMap);
            matchMeasuredPeaksByVectorField(forSensor, ref meassuredPeakList);
            retVal.AlignmentDeviation = evaluateByPeakLocations(forSensor,meassuredPeakList);

            return retVal;
        }

        /// <summary>
        /// Returns null unless every sensor with targets has at least minNofDetTar filtered
        /// targets, measured by the weakest sensor, and not just the requested ones.
        /// </summary>
        public List<SensorEvaluationData> GetSensorEvaluation(int[] forSensor)
        {
            if (nofDetTargetsForAzEval < Settings[AnalyzerTyp.AzimuthCorrection].minNofDetTar)
            {
                return null;
            }
            List<SensorEvaluationData> retVal = new List<SensorEvaluationData>();
            foreach (int key in forSensor)
            {
                // A sensor whose evaluation throws is left out of the list; a null result from the
                // single overload is added as null.
                try
                {
                    retVal.Add(GetSensorEvaluation(key));
                }
                catch 
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a new empty list for any input.
        /// </summary>
        public List<LaneEvaluationData> GetLaneEvaluation(int[] forLanes)
        {
            return new List<LaneEvaluationData>();
        }
        #endregion compose

        #region Calculation
        /// <summary>
        /// Snaps a lateral position to ySlotSize and scales it; e.g. 1.3 m gives 5 slots, 1.25 m,
        /// key 1250.
        /// </summary>
        private int GetYSlot(double yPos)
        {
            return System.Convert.ToInt32(System.Math.Round(yPos / Settings[AnalyzerTyp.AzimuthCorrection].ySlotSize) * Settings[AnalyzerTyp.AzimuthCorrection].ySlotSize * Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
        }
        /// <summary>
        /// Snaps a range to RangeSlotSize and scales it; e.g. 123.4 m rounds to 25 slots, 125 m,
        /// key 125000. Math.Round rounds halves to even.
        /// </summary>
        private int GetRangeSlot(double range)
        {
            return System.Convert.ToInt32(System.Math.Round(range / Settings[AnalyzerTyp.AzimuthCorrection].RangeSlotSize) * Settings[AnalyzerTyp.AzimuthCorrection].RangeSlotSize * Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
        }
        /// <summary>
        /// Snaps a degree angle to the grid step for this range and scales it; the Convert.ToInt32
        /// rounding of the scaled value yields the key.
        /// </summary>
        private int GetAngleSlot(double angle, double range)
        {
            double step = GetAngleSlotSize(range);
            return System.Convert.ToInt32(System.Math.Round(angle / step) * step * Settings[AnalyzerTyp.AzimuthCorrection].ScaleFactor);
        }
        /// <summary>
        /// Degree width of an arc of ySlotSize at range, clamped to [minAngleSlotSize,
        /// maxAngleSlotSize]. With defaults, 100 m gives 0.1432°, 300 m gives 0.1 (minimum) and 20
        /// m gives 0.5 (maximum).
        /// </summary>
        public double GetAngleSlotSize(double range)
        {
            double step = (180d * Settings[AnalyzerTyp.AzimuthCorrection].ySlotSize) / (System.Math.PI * range);
            // Only the minimum check uses the value rounded to 3 decimals; the maximum check uses
            // the unrounded step.
            if(System.Math.Round(step, 3)<Settings[AnalyzerTyp.AzimuthCorrection].minAngleSlotSize)
            {
                step = Settings[AnalyzerTyp.AzimuthCorrection].minAngleSlotSize;
            }
            else if(step> Settings[AnalyzerTyp.AzimuthCorrection].maxAngleSlotSize)
            {
                step = Settings[AnalyzerTyp.AzimuthCorrection].maxAngleSlotSize;
            }
            return step;
        }
        
        /// <summary>
        /// Translates to the sensor's position and rotates by minus its alignment (radians), so the
        /// sensor looks along +X. A sensor at the origin facing π/2 maps (0,10) to (10,0).
        /// </summary>
        private Point Global2SensorCoordinates(Point p, Sensor sensor)        {
            double dx = p.X-sensor.Position.X;
            double dy = p.Y-sensor.Position.Y;
            double x = (dx) * System.Math.Cos(sensor.Alignment) + (dy) * System.Math.Sin(sensor.Alignment);
            double y = (-dx) * System.Math.Sin(sensor.Alignment) + (dy) * System.Math.Cos(sensor.Alignment);
            return new Point(x, y);
        }
        private double GetRangeFromXY(double x, double y)
        {
            return System.Math.Sqrt(x * x + y * y);
        }
        /// <summary>
        /// Radians in (-π, π], the same unit as the antenna angle limits.
        /// </summary>
        private double GetAngleFromXY(double x, double y)
        {
            return System.Math.Atan2(y, x);
        }
        /// <summary>
        /// Unlike GetAngleFromXY, these helpers take the angle in degrees.
        /// </summary>
        private double GetXFromAngleAndRange(double r, double a)
        {
            return r * System.Math.Cos(BaseAngle.Deg2Rad(a));
        }
        private double GetYFromAngleAndRange(double r, double a)
        {
            return r * System.Math.Sin(BaseAngle.Deg2Rad(a));
        }
        /// <summary>
        /// Falls back to 3.5 for a null or empty list; callers halve the result.
        /// </summary>
        private double GetAverageLaneWidth(List<Lane> lanes)
        {
            if (lanes == null || lanes.Count() == 0)
            {
                return 3.5;
            }
            return lanes.Sum(x => x.Width) / lanes.Count();
        }
        #endregion

        #region Getter
        /// <summary>
        /// Returns the internal map itself; it throws for any sensor other than the one last passed
        /// to prepareDetectedTargets.
        /// </summary>
        public Dictionary<bool, SortedDictionary<int, SortedDictionary<int, double>>> GetFrequencyMap(int forSensor)
        {
            return histogram[forSensor];
        }
        /// <summary>
        /// These getters return the internal collections themselves, so changes made by callers
        /// affect the analyzer.
        /// </summary>
        public Dictionary<int, List<TrackTarget>> GetTrackedTargets()
        {
            return trackedTargets;
        }
        public List<TrackTarget> GetTrackedTargets(int forSensor)
        {
            return trackedTargets[forSensor];
        }
        public Dictionary<int, List<DetectedTarget>> GetDetectedTargets()
        {
            return detTargets;
        }
        /// <summary>
        /// An unknown sensor gets a new empty list rather than an exception.
        /// </summary>
        public List<DetectedTarget> GetDetectedTargets(int forSensor)
        {
            if (!detTargets.ContainsKey(forSensor))
            {
                return new List<DetectedTarget>();
            }
            return detTargets[forSensor];
        }
        /// <summary>
        /// Throws for a sensor or type with no counter.
        /// </summary>
        public int GetDetectedTargetsCnt(int forSensor, AnalyzerTyp typ)
        {
            return detTargetsCnt[forSensor][typ];
        }

        public Dictionary<int, Lane> GetLanes()
        {
            return Lanes;
        }
        public Dictionary<int, Sensor> GetSensors()
        {
            return Sensors;
        }
        public SortedDictionary<int, List<Peak>> GetSplinePeakList()
        {
            return SplinePeakList;
        }

        /// <summary>
        /// Sensor alignment is kept in radians and reported here in degrees.
        /// </summary>
        public double GetAzimut(int fromSensor)
        {
            return BaseAngle.Rad2Deg(Sensors[fromSensor].Alignment);
        }

        #endregion Getter

        /// <summary>
        /// Only AzimuthCorrection has an entry in Settings at construction.
        /// </summary>
        public enum AnalyzerTyp
        {
            AzimuthCorrection = 1,
            other = 2
        }

    }
}
