/*
 * Runs a wizard page that checks sensor mountings by recording detections, letting an Analyzer
 * estimate each sensor's azimuth alignment, and classifying how far the settings, the measured
 * values and the reference values differ. The check button starts a BackgroundWorker. Its
 * worker_doWork initialises the analyzer with sensors and lanes, reconfigures the sensors in
 * batches, and records until enough targets arrive or the user cancels. It then restores the
 * sensor configuration and evaluates each sensor. While recordingObjects is set, interpreted CAN
 * messages are turned into DetectedTarget objects and fed to that Analyzer. Each sensor has a
 * SensorItemSource holding its reference values, DialogState and coverage flag; the selected one
 * drives UpdateControls, and OnPageEnter subscribes the page's handlers while OnPageLeave removes
 * most of them, so the two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.View;

using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;

using SmartFrame.Generic.Interfaces;

using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TargetDraw.BeamVis;

using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

using SmartFrame.SensorAdjustment;
using SmartFrame.WPF.Controls;
using SmartFrame.Generic.ControlProxies;

using Sensor = SmartFrame.Basic.CANSpec.Sensor;

using MessageBox = SmartFrame.WPF.Controls.MessageBox;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Settings for recording sensor measurements and preparing finetuning
    /// </summary>
    public partial class IWMAssFinetuning : WizardPage
    {
        #region create objects for analyzer
        /// <summary>
        /// Builds the analyzer's sensor model from the settings: key, ground position, mounting
        /// height, and azimuth and elevation passed through Angle180180 and converted to radians,
        /// plus the constant 120. Antenna range and a symmetric azimuth window come from the
        /// antenna parameters of the sensor type.
        /// </summary>
        internal static SmartFrame.SensorAdjustment.Sensor createSensor(SensorSettings s)
        {
            SmartFrame.SensorAdjustment.Sensor analyzerSensor = new SmartFrame.SensorAdjustment.Sensor(s.Key,
                                s.Position2D,
                                s.Position.Z,
                                new Angle180180(s.Angle).Rad,
                                new Angle180180(s.Elevation).Rad,
                                120);

            AntennaConfiguration.AntennaParameters antParam = AntennaConfiguration.GetAntennaParameters(s.SensorType, -1);
            analyzerSensor.AntennaRange = antParam.RangeAtSNR;
            analyzerSensor.AntennaMaxAngle = new Angle180180(antParam.AzimuthClipping).Rad;
            // The azimuth window is symmetric: the minimum is the negated maximum, so a 60°
            // clipping gives -60° to 60°, in radians.
            analyzerSensor.AntennaMinAngle = -analyzerSensor.AntennaMaxAngle;

            try
            {
                // Minimum range is height divided by tan(elevation clipping minus mounting
                // elevation), the horizontal distance at which a ray descending at that angle from
                // the mounting height reaches ground level. Example: 6 m height and a 45°
                // difference give 6 / 1 = 6 m. If anything here throws, AntennaMinRange keeps its
                // default and the sensor is still returned.
                analyzerSensor.AntennaMinRange = s.Position.Z / Math.Tan(new Angle180180(antParam.ElevationClipping - s.Elevation).Rad);
            }
            catch { }
            return analyzerSensor;
        }

        /// <summary>
        /// Turns one calculated lane into analyzer lanes, one per segment, with ID lane key × 100 +
        /// segment number. A bidirectional lane adds a second lane over the same points with ID
        /// lane key × 100 + 50 + segment number. Example: lane 3, segment 2 gives 302, plus 352
        /// when bidirectional.
        /// </summary>
        internal static ICollection<Lane> createLane(CalculatedLane cl)
        {
            List<Lane> lanes = new List<Lane>();
            foreach (int num in cl.Segments.Keys)
            {
                CalculatedSegment segment = cl.Segments[num];

                // XOR lets a swapped segment flip the lane's direction: a reversed lane with an
                // unswapped segment gives true, and a reversed lane with a swapped segment gives
                // false.
                bool reverseDirection = cl.lane.DirectionReversed ^ segment.Swapped;

                lanes.Add(new Lane(cl.lane.Key * 100 + num,
                                // Breite der Fahrspur. Der Analyzer verwendet die Fahrspurbreite, um zu prüfen, ob ein Ziel
                                // innerhalb einer Fahrspur liegt.
                                cl.lane.Width,
                                // Die Fahrtrichtung.
                                 reverseDirection,
                                // Die Routenbeschreibung der Fahrspur
                                segment.points));

                // The twin lane has the same width and points and only the opposite direction, so
                // traffic in both directions falls into a lane.
                if (cl.lane.BiDirectional)
                {
                    lanes.Add(new Lane(cl.lane.Key * 100 + 50 + num,
                                    // Breite der Fahrspur. Der Analyzer verwendet die Fahrspurbreite, um zu prüfen, ob ein Ziel
                                    // innerhalb einer Fahrspur liegt.
                                    cl.lane.Width,
                                    // Die Fahrtrichtung.
                                    !reverseDirection,
                                     // Die Routenbeschreibung der Fahrspur
                                    segment.points));
                }
            }
            return lanes;
        }

        /// <summary>
        /// Converts the target lists of one interpreted message into detections tagged with the
        /// sensor key. Range, azimuth and radial speed are required, and a target missing any of
        /// them is skipped. Standard deviations, amplitude and RCS go through Convert, which turns
        /// a null value into 0. Missing quality signals therefore give 0 rather than dropping the
        /// target.
        /// </summary>
        internal static List<DetectedTarget> createRawTargets(SensorSettings s, Sensor message, uint ident)
        {
            Object signalValue;
            double noiseLevel = 0;

            // The noise level is read once per message from the control signals and shared by all
            // its targets. A conversion failure leaves it at 0.
            try { noiseLevel = Convert.ToDouble(InterpretedCANData.GetSignalValue(message.ControlSignals, "UMRR_NoiseLevel", "NoiseLeveldB")); }
            catch { }

            List<DetectedTarget> detObjs = new List<DetectedTarget>();
            foreach (List<Signal> target in message.TargetSignals)
            {
                // A failed conversion drops only the current target; the loop carries on with the
                // next one.
                try
                {
                    // Each lookup offers several signal names. A null result means none of them
                    // was present, and the target is skipped.
                    signalValue = InterpretedCANData.GetSignalValue(target, "UMRR_Range", "Range", "range");
                    if (signalValue == null)
                        continue;
                    float dist = Convert.ToSingle(signalValue);

                    signalValue = InterpretedCANData.GetSignalValue(target, "UMRR_Angle_az_rad", "Azimuth", "azimuth");
                    if (signalValue == null)
                        continue;
                    float azim = Convert.ToSingle(signalValue);

                    signalValue = InterpretedCANData.GetSignalValue(target, "UMRR_Speed_radial", "Speed_Radial", "speed_radial");
                    if (signalValue == null)
                        continue;
                    float speed = Convert.ToSingle(signalValue);

                    float distQual = Convert.ToSingle(InterpretedCANData.GetSignalValue(target, "UMRR_Sigma_Range", "Sigma_Range"));
                    float azimQual = Convert.ToSingle(InterpretedCANData.GetSignalValue(target, "UMRR_Sigma_Angle_az", "Sigma_Angle"));
                    float speedQual = Convert.ToSingle(InterpretedCANData.GetSignalValue(target, "UMRR_Sigma_Speed", "Sigma_Speed"));
                    double ampl = Convert.ToDouble(InterpretedCANData.GetSignalValue(target, "UMRR_Amplitude", "Amplitude"));
                    double RCS = Convert.ToDouble(InterpretedCANData.GetSignalValue(target, "UMRR_RCS", "RCS"));
                    detObjs.Add(new DetectedTarget(s.Key, 0, azim, azimQual, dist, distQual, speed, speedQual, ampl, noiseLevel, RCS));
                }
                catch { }
            }
            return detObjs;
        }

        /// <summary>
        /// Converts the tracked objects of a message into TrackTarget instances holding the sensor
        /// key, the position of point 1 and the speed components. Both position coordinates are
        /// required. Missing speed components become 0 through Convert, and an exception drops only
        /// the affected object.
        /// </summary>
        internal static List<TrackTarget> createTrackObjects(SensorSettings s, Sensor message, uint ident)
        {
            List<TrackTarget> objs = new List<TrackTarget>();
            foreach (List<Signal> target in message.TargetSignals)
            {
                try
                {
                    var signalValue = InterpretedCANData.GetSignalValue(target, "Object_x_Point1", "x_Point1");
                    if (signalValue == null)
                    {
                        continue;
                    }
                    float posx = Convert.ToSingle(signalValue);

                    signalValue = InterpretedCANData.GetSignalValue(target, "Object_y_Point1", "y_Point1");
                    if (signalValue == null)
                    {
                        continue;
                    }
                    float posy = Convert.ToSingle(signalValue);

                    float x = Convert.ToSingle(InterpretedCANData.GetSignalValue(target, "Object_x_Speed", "Speed_x", "speed_x"));
                    float y = Convert.ToSingle(InterpretedCANData.GetSignalValue(target, "Object_y_Speed", "Speed_y", "speed_y"));
                    TrackTarget obj = new TrackTarget();
                    obj.SensorKey = s.Key;
                    obj.orgPosition = new System.Drawing.PointF(posx, posy);
                    obj.orgSpeed = new System.Drawing.SizeF(x, y);
                    objs.Add(obj);
                }
                catch { }
            }
            return objs;
        }

        /// <summary>
        /// Adds every lane that carries cars to the Evaluator. Lanes of type NoCars are skipped, as
        /// are lanes for which the renderer returns no calculated geometry. All segment lanes of
        /// one lane are added in a single call.
        /// </summary>
        private void addLanes(ICollection<LaneSettings> lanes)
        {
            foreach (LaneSettings lane in lanes)
            {
                if (lane.TrafficType == LaneSettings.LaneTrafficType.NoCars)
                    continue;
                CalculatedLane cl = TMEMControl.lanesRenderer.getCalculatedLane(lane);
                if (cl != null)
                    Evaluator.AddLane(createLane(cl).ToArray());
            }
        }
        #endregion

        #region fields support
        /// <summary>
        /// Drawing control taken from the master form in the constructor; its Settings supply
        /// analyzer settings, lanes and sensor positions. Set to null in Dispose.
        /// </summary>
        private MDXTMEMControl TMEMControl;
        #endregion

        #region cached settings
        /// <summary>
        /// Owning configurator and source of the settings, batch helpers, sensor status proxy and
        /// coverage issue lists. It is null after Dispose, which the ?. accessors below tolerate.
        /// </summary>
        private View_TMEMConfigurator Master;

        private ParameterBatchHelper BatchHelper
        {
            get => Master?.BatchHelper;
        }
        private TISFBatchHelper tisfBatchHelper
        {
            get => Master?.tisfBatchHelper;
        }

        /// <summary>
        /// Null when the control or its settings are not set.
        /// </summary>
        private TISFSettings tisf { get => TMEMControl?.Settings?.TISF; }

        #endregion
        #region internal communication handling
        /// <summary>
        /// Runs worker_doWork, with progress and cancellation enabled in the constructor.
        /// CancelAsync only sets CancellationPending, so worker_doWork has to poll it between its
        /// steps.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        // result management
        private string fileNameWithoutExtension = string.Empty;
        /// <summary>
        /// savedfileName holds the directory kept by saveData, and fileNameWithoutExtension the
        /// base path of the current recording without extension. An empty string in either means
        /// there is none.
        /// </summary>
        private string savedfileName = string.Empty;

        #endregion

        #region graphic controls
        /// <summary>
        /// Draws coverage issues in the 3D view. It is added to the HMI controls in OnPageEnter and
        /// removed in OnPageLeave, and it raises Execute for clicks that Ctrl_Execute handles.
        /// </summary>
        private ControlProxies.CoverageIssuesProxy GraphicCtrl;
        #endregion

        #region sensor management
        /// <summary>
        /// Die aktuell ausgewählte oder angezeigte SensorEinstellung.
        /// </summary>
        private SensorSettings selectedSensor
        {
            get
            {
                return selectedSensorItem == null ? null : selectedSensorItem.Sensor;
            }
        }

        /// <summary>
        /// Die aktuell ausgewählte oder angezeigte UMM Statusanzeige.
        /// </summary>
        private SensorStatusWrapper selectedSensorStatus
        {
            get
            {
                return selectedSensorItem == null ? null : selectedSensorItem.Status;
            }
        }
        /// <summary>
        /// Item chosen in cbDevices, null until OncbDevicesSelectionChanged sets it.
        /// selectedSensor, selectedSensorStatus, the diff values and the deviation properties all
        /// read through it and fall back to null, 0 or None.
        /// </summary>
        private SensorItemSource selectedSensorItem = null;

        /// <summary>
        /// Alle verfügbaren/verwendeten SensorEinstellungen
        /// </summary>
        private ICollection<SensorSettings> Sensors
        {
            // Falls back to an empty list when the master or any settings level is missing, so
            // loops over Sensors need no null checks.
            get => Master?.settings?.TISF?.Sensors?.Values ?? new List<SensorSettings>();
        }
        #endregion

        #region evaluation analyzer
        /// <summary>
        /// Collects sensors, lanes and targets for one check; initAnalyser resets it before each
        /// run.
        /// </summary>
        private Analyzer Evaluator = new Analyzer();
        /// <summary>
        /// Latest evaluation per sensor key. It is kept across page visits, so OnPageEnter can
        /// restore reference data from an earlier check. initAnalyser removes entries only for the
        /// sensors checked again.
        /// </summary>
        private Dictionary<int, SensorEvaluationData> evaluationResult = new Dictionary<int, SensorEvaluationData>();
        /// <summary>
        /// Per-sensor items keyed by sensor key, rebuilt from Sensors in every OnPageEnter and used
        /// as the combo box source.
        /// </summary>
        private Dictionary<int, IWMAssFinetuning.SensorItemSource> sensorItems = new Dictionary<int, IWMAssFinetuning.SensorItemSource>();
        #endregion

        #region deviation class stuff
        /// <summary>
        /// Signed differences of settings minus measured values for the selected sensor, or 0
        /// without a selection.
        /// </summary>
        private double diffAzimuth { get { return selectedSensorItem != null ? selectedSensorItem.diffAzimuth : 0; } }
        private double diffElevation { get { return selectedSensorItem != null ? selectedSensorItem.diffElevation : 0; } }
        private double diffZPosition { get { return selectedSensorItem != null ? selectedSensorItem.diffZPosition : 0; } }

        /// <summary>
        /// Severity classes ordered by value. The code compares them with &lt; and &gt;, so the
        /// numeric order carries meaning and any new member must keep it.
        /// </summary>
        private enum DeviationClass
        {
            None = 0,
            OK_Auto = 1,
            OK_Override = 2,
            Warn_Override = 3,
            Error_Manual = 4,
            Error = 5,
        };

        /// <summary>
        /// Classifies an azimuth difference in degrees by its absolute value: up to 0.1 is None, up
        /// to 0.5 OK_Auto, 1.5 OK_Override, 3 Warn_Override and 5 Error_Manual, and anything above
        /// is Error. Example: -1.2 becomes 1.2 and gives OK_Override, while 6 gives Error.
        /// </summary>
        static private DeviationClass getAzimuthDeviation(double dev)
        {
            dev = Math.Abs(dev);
            if (dev <= 0.1) return DeviationClass.None;
            if (dev <= 0.5) return DeviationClass.OK_Auto;
            if (dev <= 1.5) return DeviationClass.OK_Override;
            if (dev <= 3) return DeviationClass.Warn_Override;
            if (dev <= 5) return DeviationClass.Error_Manual;
            return DeviationClass.Error;
        }
        /// <summary>
        /// Elevation uses tighter bands in degrees: 0.1, 0.2, 0.5, 0.7 and 1.0. Example: 0.6 gives
        /// Warn_Override and 1.2 gives Error.
        /// </summary>
        static private DeviationClass getElevationDeviation(double dev)
        {
            dev = Math.Abs(dev);
            if (dev <= 0.1) return DeviationClass.None;
            if (dev <= 0.2) return DeviationClass.OK_Auto;
            if (dev <= 0.5) return DeviationClass.OK_Override;
            if (dev <= 0.7) return DeviationClass.Warn_Override;
            if (dev <= 1.0) return DeviationClass.Error_Manual;
            return DeviationClass.Error;
        }
        /// <summary>
        /// Uses the same bands as elevation, applied to a height difference in the metres shown by
        /// the page. Example: 0.15 gives OK_Auto.
        /// </summary>
        static private DeviationClass getZPositionDeviation(double dev)
        {
            dev = Math.Abs(dev);
            if (dev <= 0.1) return DeviationClass.None;
            if (dev <= 0.2) return DeviationClass.OK_Auto;
            if (dev <= 0.5) return DeviationClass.OK_Override;
            if (dev <= 0.7) return DeviationClass.Warn_Override;
            if (dev <= 1.0) return DeviationClass.Error_Manual;
            return DeviationClass.Error;
        }

        /// <summary>
        /// CurrentDeviation compares the sensor settings with the measured finetuning values.
        /// AdjustmentDeviation compares the settings with the reference values, and CheckDeviation
        /// the measured values with the reference values. Each returns the worst class of azimuth,
        /// elevation and height, or None without a selection.
        /// </summary>
        private DeviationClass CurrentDeviation
        {
            get { return selectedSensorItem == null ? DeviationClass.None : selectedSensorItem.CurrentDeviation; }
        }
        private DeviationClass AdjustmentDeviation
        {
            get { return selectedSensorItem == null ? DeviationClass.None : selectedSensorItem.AdjustmentDeviation; }
        }
        private DeviationClass CheckDeviation
        {
            get { return selectedSensorItem == null ? DeviationClass.None : selectedSensorItem.CheckDeviation; }
        }
        #endregion

        #region sensors to tune && possible to tune
        /// <summary>
        /// A sensor still needs checking while it is active and its mounting has not been accepted.
        /// </summary>
        private bool ShallBeTuned(SensorSettings s)
        {
            return (s != null && s.IsActive && !s.MountingAccepted);
        }

        /// <summary>
        /// A sensor can be checked when a status wrapper exists for it and it is connected. In
        /// evaluation mode the connection is not required, since recorded data is replayed.
        /// </summary>
        private bool CanBeTuned(SensorSettings s)
        {
            if (s == null)
                return false;
            SensorStatusWrapper ssw = Master.SensorStatusProxy.getSensorStatus(s.Key);
            return ssw != null && (Master.settings.EvaluateFinetuning || ssw.State == CommunicationState.CONNECTED);
        }

        /// <summary>
        /// True when no active sensor is waiting for acceptance; an empty sensor list, or one with
        /// only inactive sensors, counts as all accepted. It gates the wizard's next button and the
        /// SensorsTuned flag.
        /// </summary>
        private bool AllSensorAccepted
        {
            get
            {
                foreach (SensorSettings s in Sensors)
                {
                    if (ShallBeTuned(s))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns a new list of the sensors that both need and allow checking. Callers own the
        /// list: prepareSensors removes unreachable sensors from it, and the worker then uses the
        /// shortened list for reconfiguration and evaluation.
        /// </summary>
        private ICollection<SensorSettings> SensorsForTuning
        {
            get
            {
                List<SensorSettings> sensor = new List<SensorSettings>();
                foreach (SensorSettings s in Sensors)
                {
                    if (ShallBeTuned(s) && CanBeTuned(s))
                        sensor.Add(s);
                }
                return sensor;
            }
        }
        #endregion

        #region control states

        /// <summary>
        /// True when the settings have moved from the reference by more than the OK_Auto band, so
        /// the reset button has something to undo.
        /// </summary>
        private bool needsReset { get { return DeviationClass.OK_Auto < AdjustmentDeviation; } }
        /// <summary>
        /// A manual correction of Error_Manual size needs one coverage check. overrideSensorData
        /// clears coverageChecked again after a noticeable change.
        /// </summary>
        private bool needsCoverageCheck
        {
            get
            {
                return selectedSensorItem != null && DeviationClass.Error_Manual == AdjustmentDeviation && !selectedSensorItem.coverageChecked;
            }
        }
        /// <summary>
        /// OK_Override and Warn_Override results must be confirmed by the user. None and OK_Auto
        /// are accepted in evaluateData, while Error_Manual and Error need manual correction.
        /// </summary>
        private bool needsOverrideConfirmation
        {
            get
            {
                DeviationClass dev = CheckDeviation;
                return DeviationClass.OK_Auto < dev && dev <= DeviationClass.Warn_Override;
            }
        }
        /// <summary>
        /// True while any issue of the selected sensor is unchecked. The loop starts at 1 because
        /// entry 0 is the select-all row, which PrepareCoverageList marks with ID -1.
        /// </summary>
        private bool hasIssues
        {
            get
            {
                if (selectedSensor == null || !Master.contextIW.SensorCoverageIssues.ContainsKey(selectedSensor.Key))
                    return false;
                ObservableList<MountingIssuesItemSource> lstIssues = Master.contextIW.SensorCoverageIssues[selectedSensor.Key];
                for (int i = 1; i < lstIssues.Count; ++i)
                {
                    if (!lstIssues[i].IsChecked)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// NoData means no usable result and Checked a result that is present and shown. Manual
        /// lets the sliders adjust the mounting, and CoverageTest shows the issue list and the 3D
        /// markers.
        /// </summary>
        private enum DialogState
        {
            NoData,
            Checked,
            Manual,
            CoverageTest
        }

        /// <summary>
        /// Derives the state from the data. It is NoData while recording, when the sensor needs no
        /// check or is unreachable, or when no result or a NaN deviation exists. It is Manual when
        /// the check gives Error_Manual, and otherwise Checked, which includes the Error class.
        /// </summary>
        private DialogState StateOfSelectedSensor
        {
            get
            {
                if (InRecordingThread || !ShallBeTuned(selectedSensor) || !CanBeTuned(selectedSensor) || !evaluationResult.ContainsKey(selectedSensor.Key) || double.IsNaN(evaluationResult[selectedSensor.Key].AlignmentDeviation))
                    return DialogState.NoData;
                if (DeviationClass.Error_Manual == CheckDeviation)
                    return DialogState.Manual;
                return DialogState.Checked;
            }
        }

        /// <summary>
        /// Reads and writes the state stored in the selected item. The setter stores only a changed
        /// value but refreshes the controls through Dispatcher.Invoke in any case, so it can be
        /// assigned from the worker thread.
        /// </summary>
        private DialogState State
        {
            get
            {
                return selectedSensorItem == null ? DialogState.NoData : selectedSensorItem.State;
            }
            set
            {
                if (selectedSensorItem != null && value != State)
                    selectedSensorItem.State = value;
                Dispatcher.Invoke((Action)(() =>
                {
                    UpdateControls();                   
                }));
            }
        }
        #endregion

        /// <summary>
        /// Create a new fine tuning page
        /// </summary>
        public IWMAssFinetuning(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            TMEMControl = Master.form.MDXControl;
            
            InitializeComponent();
            KeyText = Properties.Resources.str_IWMADataRecording_KeyText;
            Title = Properties.Resources.str_IWMADataRecording_Title;
            Subtitle = Properties.Resources.str_IWMADataRecording_Subtitle;

            correctAzimuth.CurrValue.Visibility = Visibility.Hidden;
            correctAzimuth.Prefix.Visibility = Visibility.Hidden;
            correctElevation.CurrValue.Visibility = Visibility.Hidden;
            correctElevation.Prefix.Visibility = Visibility.Hidden;
            correctHeight.CurrValue.Visibility = Visibility.Hidden;
            correctHeight.Prefix.Visibility = Visibility.Hidden;

            // The slider ranges bound a correction relative to the reference: ±5° for azimuth, the
            // upper limit of Error_Manual, and ±0.99 for elevation and height, just inside their
            // 1.0 Error_Manual limit. The azimuth slider runs reversed.
            correctAzimuth.Slider.Maximum = 5.0;
            correctAzimuth.Slider.Minimum = -5.0;
            correctAzimuth.Slider.IsDirectionReversed = true;
            correctAzimuth.Slider.ValueChanged += Slider_ValueChanged;

            correctElevation.Slider.Maximum = 0.99;
            correctElevation.Slider.Minimum = -0.99;
            correctElevation.Slider.ValueChanged += Slider_ValueChanged;

            correctHeight.Slider.Maximum = 0.99;
            correctHeight.Slider.Minimum = -0.99;
            correctHeight.Slider.ValueChanged += Slider_ValueChanged;

            correctAzimuth.Slider.SmallChange = 0.01;
            correctAzimuth.Slider.LargeChange = 1;
            correctElevation.Slider.SmallChange = 0.01;
            correctElevation.Slider.LargeChange = 0.1;
            correctHeight.Slider.SmallChange = 0.01;
            correctHeight.Slider.LargeChange = 0.1;

            // The list view gets the coverage list of key 1 as its first source;
            // OncbDevicesSelectionChanged replaces it with the selected sensor's list.
            Master.ensureSensorCoverage(1);
            CoverageListView.ItemsSource = Master.contextIW.SensorCoverageIssues[1];

            GraphicCtrl = new ControlProxies.CoverageIssuesProxy(Master.form.MDXControl);

            // Only DoWork and ProgressChanged are wired. The end of a run is handled in the
            // finally block of worker_doWork, not in a completion event.
            worker.DoWork += new DoWorkEventHandler(worker_doWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;

            // The help control plays the finetuning video; its hooks are removed in Dispose.
            ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_FINETUNING;
            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;

            btnCheckInstallation.Content = Brand.Translate(Properties.Resources.str_IWMAssFinetuning_CheckOrientation);
        }

        /// <summary>
        /// Bereinigt Ressourcen.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribes before releasing references. Removing a newly created delegate works
            // because delegates compare by target and method. worker, Master and TMEMControl are
            // then set to null, so later accessors see null.
            if (ShowHelp != null)
            {
                ShowHelp.ActionHook -= ShowHelp_ActionHook;
                ShowHelp.ErrorHook -= ShowHelp_ErrorHook;
                ShowHelp = null;
            }
            if (GraphicCtrl != null)
            {
                GraphicCtrl.Execute -= Ctrl_Execute;
                GraphicCtrl.Dispose();
            }
            if (worker != null)
            {
                worker.DoWork -= new DoWorkEventHandler(worker_doWork);
                worker.ProgressChanged -= new ProgressChangedEventHandler(worker_ProgressChanged);
                worker.Dispose();
                worker = null;
            }
            TMEMControl = null;
            Master = null;
            base.Dispose();
        }

        #region overrides
        /// <summary>
        /// The maintenance page is paired with this page only in tools mode; otherwise there is no
        /// buddy.
        /// </summary>
        public override System.Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;
            return typeof(IWSensors_Maintenance);
        }

        /// <summary>
        /// In tools mode the page is always active, otherwise the base status applies.
        /// </summary>
        public override NavigationStatus Status
        {
            get
            {
                // In tools mode the page is reachable in any state; the cast expects Root to be a
                // Wizard.
                Wizard root = Root as Wizard;
                if (root.ConfigMode is ToolsMode)
                    return NavigationStatus.Set_Active;
                return base.Status;
            }
        }

        public override void OnPageEnter()
        {
            Master.settings.TISF.fixedSensorIDs = true;
            tisfBatchHelper.InitDevices();

            // Status reinitialisation runs on its own thread so the page opens without waiting for
            // it. Status changes arrive later through OnSensorStatusWrapperPropertyChanged.
            new Thread(() =>
            {
                Master.SensorStatusProxy.reinitSensorStatus();
            }).Start();

            // A new visit starts with no recording and an empty progress bar.
            recordingObjects = false;
            InRecordingThread = false;
            Progress = 0;

            // Items are rebuilt for every sensor. A stored evaluation restores the analyzer's
            // azimuth as the reference, and if that gives an Error check the reference goes back
            // to the plan values. Without a stored evaluation the measured values are reset to the
            // plan.
            sensorItems.Clear();
            foreach (var s in Sensors)
            {
                SensorItemSource ssitem = new SensorItemSource(Master, s);
                sensorItems[s.Key] = ssitem;
                ssitem.UpdatePlanData();
                if (evaluationResult.ContainsKey(s.Key))
                {
                    ssitem.UpdateRefData(evaluationResult[s.Key]);

                    if (DeviationClass.Error == ssitem.CheckDeviation)
                        ssitem.UpdateRefData(null);
                }
                else
                {
                    ssitem.UpdateFineTuning(null);
                }

                // Each sensor gets an empty coverage issue list, created if missing, so the later
                // indexers find a list.
                Master.ensureSensorCoverage(s.Key);
                Master.contextIW.SensorCoverageIssues[s.Key].Clear();
            }
            cbDevices.ItemsSource = sensorItems.Values;
            cbDevices.SelectedIndex = -1; // to be sure its set and got an event even if its the first in the list
            cbDevices.Items.Refresh();
            cbDevices.SelectedIndex = 0;
            // The handler is also called directly; it ignores its sender and arguments.
            OncbDevicesSelectionChanged(null, null);

            // The 3D proxy is registered with the drawing control and initialised only while the
            // page is shown; OnPageLeave reverses these steps.
            Master.form.MDXControl.HMIControls.Add(GraphicCtrl);
            GraphicCtrl.Execute += Ctrl_Execute;
            GraphicCtrl.initDX3D(TMEMControl);

            CoverageListView.SelectionChanged -= List_SelectionChanged;

            // Help is shown only when it is enabled in the settings and the help file is valid.
            ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ? Visibility.Visible : Visibility.Collapsed;
            (Root as Wizard).ContextHelp += OnContextHelp;

            (Root as Wizard).Closing += OnWizardClosing;

            // The message and forwarded-data handlers feed the recording loop; both are removed in
            // OnPageLeave.
            Master.form.CANMessageReceived += OnCANMessageReceived;
            Master.ForwardDataEvent += OnForwardedDataEvent;


            SmartFrame.App.Forms.Controller.Controller.Instance.EnsureMonitoring();

            // Evaluation mode replaces the hint with a notice that recorded data is replayed.
            tbNotification.Text = !Master.settings.EvaluateFinetuning ? Properties.Resources.str_IWMAssFinetuning_Hint : "Evaluation Mode !\nUse/Replay data recorded for defined sensor(s) configuration.";

            base.OnPageEnter();

            UpdateControls();
        }

        /// <summary>
        /// Returning null blocks moving on from this page while recording or while any sensor still
        /// needs acceptance. Other components use the base logic.
        /// </summary>
        public override IWizardPage getNext(IWizardComponent Of)
        {
            if (object.ReferenceEquals(Of, this))
            {
                if (!AllSensorAccepted || InRecordingThread)
                    return null;
            }
            return base.getNext(Of);
        }

        /// <summary>
        /// Called when the wizard window is closing. The recorded data is removed.
        /// </summary>
        private void OnWizardClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (Root as Wizard).Closing -= OnWizardClosing;
            // Deletes an unsaved recording directory. A saved directory is kept, because saveData
            // has already emptied the base path.
            resetData();
        }

        /// <summary>
        /// Leaving is refused while the worker runs. Before leaving, spline tracking is switched
        /// back on for the sensors still due for checking, and this call blocks until the batch
        /// completes.
        /// </summary>
        public override bool OnPageLeaving()
        {
            if (worker.IsBusy || InRecordingThread)
                return false;

            var sensors = SensorsForTuning;

            setTrackingOnSplines(sensors, true);

            return base.OnPageLeaving();
        }

        /// <summary>
        /// Meldet die Ereignisse der Seite ab und beendet eine laufende Aufzeichnung.
        /// </summary>
        public override void OnPageLeave()
        {
            // Reverses OnPageEnter by detaching the 3D proxy and the data and help handlers. It
            // then cancels a running worker, which stops at its next CancellationPending check.
            GraphicCtrl.Execute -= Ctrl_Execute;
            GraphicCtrl.deInitDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Remove(GraphicCtrl);
            GraphicCtrl.Reset();

            Master.ForwardDataEvent -= OnForwardedDataEvent;
            Master.form.CANMessageReceived -= OnCANMessageReceived;

            (Root as Wizard).ContextHelp -= OnContextHelp;

            if (worker.IsBusy)
                worker.CancelAsync();
            ResetEvents();

            CoverageListView.SelectionChanged -= List_SelectionChanged;

            Master.settings.TISF.SensorsTuned = AllSensorAccepted;
            base.OnPageLeave();
        }
        #endregion

        #region private worker support  procedures
        /// <summary>
        /// Forwards the worker's reported percentage to the progress bar.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            UpdateProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Dient der Abarbeitung der Beobachtungsdaten in einem eigenen Thread.
        /// </summary>
        private void worker_doWork(object sender, DoWorkEventArgs args)
        {
            // for the time being only these sensors will be recorded
            var sensors = SensorsForTuning;
            // Runs on the worker thread, so all UI access goes through Dispatcher.Invoke. The
            // sequence is: initialise the analyzer, prepare the directory, configure the sensors,
            // record, restore the sensors, evaluate. Each cancellation check returns early, while
            // the finally blocks undo the steps already started and reset the page state.
            try
            {
                // Thread-Flags
                InRecordingThread = true;
                Dispatcher.Invoke(() => { tbNotification.Text = Properties.Resources.str_IWMAssFinetuning_CheckOrientation; });
                UpdateProgress(0);
                Dispatcher.Invoke((Action)(() => { UpdateControls(); }));

                // test all other thinks can be initialized
                if (!initAnalyser(sensors)) return;
                // Bitmap data is excluded while prepareDirectory saves the recording environment;
                // the outer finally turns it back on.
                Master.settings.TISF.Location.Map.excludeBitmapData = true;
                Master.settings.TISF.Location.Overlay.excludeBitmapData = true;

                // Empty in evaluation mode or when preparing the directory fails.
                fileNameWithoutExtension = prepareDirectory();

                if (worker.CancellationPending) return;
                try
                {
                    // If configuring the sensors throws, they are reconfigured for normal
                    // operation before the exception is rethrown. The exception ends DoWork, but
                    // the outer finally still resets the page.
                    prepareSensors(sensors);
                }
                catch
                {
                    reconfigureSensors(sensors);
                    throw;
                }

                if (worker.CancellationPending)
                {
                    reconfigureSensors(sensors);
                    return;
                }

                // Deadlines relative to the start: after 15 s at least 1 %, after 60 s 20 % and
                // after 300 s 60 % of the target count must be reached. Otherwise the user is
                // asked whether to cancel.
                int tick = Environment.TickCount;
                List<Tuple<int, double>> deadlines = new List<Tuple<int, double>>
                {
                    new Tuple<int, double> (tick + 15000, 1.0),
                    new Tuple<int, double> (tick + 60000, 20.0),
                    new Tuple<int, double> (tick + 300000, 60.0),
                };

                try
                {
                    // 1st execute recording
                    startRecording(fileNameWithoutExtension);
                    Dispatcher.Invoke(() => { tbNotification.Text = Properties.Resources.str_IWMAssFinetuning_RecordingStarted; });
                    // Waits a second after starting the recording before UpdateFWandSNrBGW runs
                    // for all sensors.
                    System.Threading.Thread.Sleep(1000);

                    TMEMControl.sensorRenderer.UpdateFWandSNrBGW(Master, new BGWDelegateArguments(Sensors.ToArray()));

                    // Polls every 100 ms until cancellation, full target coverage or the end of a
                    // replayed file.
                    while (!worker.CancellationPending)
                    {
                        Thread.Sleep(100);
                        double percentage = Evaluator.DetTargetsPercentage;
                        if (100.0 <= percentage)
                            break;

                        // Searches backwards for the latest deadline that has passed. If progress
                        // is below its threshold the user is asked, and a result above 1 cancels.
                        // That deadline and all earlier ones are then removed, so each one prompts
                        // at most once. Example: at 70 s with 10 %, the 60 s entry is found, 10 <
                        // 20 prompts, and two entries are removed, leaving the 300 s one.
                        for (int i = deadlines.Count - 1; 0 <= i; --i)
                        {
                            if (Environment.TickCount >= deadlines[i].Item1)
                            {
                                if (percentage < deadlines[i].Item2 &&
                                    1 < MessageBox.Show(Root, Properties.Resources.str_IWMAssFinetuning_CancelCheckLowTraffic,
                                            Generic.Properties.Resources.caption_Warning + ": " +
                                            Properties.Resources.str_IWMAssFinetuning_LowTrafficCaption,
                                        new List<string> { SmartFrame.App.Properties.Resources.str_ContinueQuestion, Properties.Resources.str_IWMAssFinetuning_CancelCheck }, System.Windows.MessageBoxImage.Question, 1))
                                    worker.CancelAsync();
                                for (; 0 <= i; --i)
                                    deadlines.RemoveAt(0);
                                break;
                            }
                        }
                        // An end of file ends the loop. Below 70 % it counts as cancellation, so
                        // no evaluation follows.
                        if (endOfFile) // an end of file should stop the worker only if enough data is available
                        {
                            if (70.0 > percentage)
                                worker.CancelAsync();
                            break;
                        }
                        // Maps 0–100 % of targets onto 10–90 % of the bar: 50 % gives 10 + 50 ×
                        // 0.8 = 50.
                        UpdateProgress(Convert.ToInt32(10 + (Math.Round(percentage) * 0.8)));
                    }
                }
                finally
                {
                    // Runs on normal exit, cancellation and exceptions alike, and stops the
                    // recording before the sensors go back to normal operation.
                    UpdateProgress(90);
                    // stop eventual recording
                    stopRecording();
                    UpdateProgress(92);
                    reconfigureSensors(sensors);
                    UpdateProgress(98);
                }

                // A cancelled run skips evaluation, and the results removed in initAnalyser stay
                // removed.
                if (worker.CancellationPending) return;

                Dispatcher.Invoke(() => { tbNotification.Text = Properties.Resources.str_IWMAssFinetuning_EvaluatingObjects; });

                // Each checked sensor is evaluated in turn; cancelling between sensors leaves the
                // remaining ones without results.
                foreach (var s in sensors)
                {
                    evaluateData(s.Key);
                    if (worker.CancellationPending) return;
                }

                Dispatcher.Invoke(() => { tbNotification.Text = Properties.Resources.str_IWMAssFinetuning_CheckDone; });
            }
            finally
            {
                // Runs on every exit, including the early returns. It restores bitmap data,
                // completes the progress bar and resets the batch state. Errors in the batch reset
                // are ignored so that the flags below are still updated.
                Master.settings.TISF.Location.Map.excludeBitmapData = false;
                Master.settings.TISF.Location.Overlay.excludeBitmapData = false;
                UpdateProgress(100);
                try
                {
                    BatchHelper.ResetBatch();
                    BatchHelper.ClearAllReceivedParameter();
                    if (worker.CancellationPending)
                    {
                        Dispatcher.Invoke(() => { tbNotification.Text = Properties.Resources.str_IWMAssFinetuning_CheckCancelled; });
                        // A cancellation notice stays visible for two seconds before the controls
                        // are reset.
                        Thread.Sleep(2000);
                    }
                }
                catch { }
                // Clearing InRecordingThread before State is assigned lets StateOfSelectedSensor
                // return the new result instead of NoData.
                InRecordingThread = false;
                Master.settings.TISF.SensorsTuned = AllSensorAccepted;
                State = StateOfSelectedSensor; // triggers as well UpdateControls()
            }
        }

        /// <summary>
        /// Prepare evaluator for new data by removing previous data.
        /// </summary>
        private bool initAnalyser(ICollection<SensorSettings> sensors)
        {
            // Returns false when there are no sensors, which ends the worker run before anything
            // is recorded.
            if (sensors == null || sensors.Count == 0)
                return false;
            Evaluator.resetAll();
            // Analyzer settings are taken from the drawing control's settings on each run.
            Evaluator.Settings[Analyzer.AnalyzerTyp.other] = TMEMControl.Settings.AnalyzerSettings;

            foreach (SensorSettings s in sensors)
            {
                // Old results and coverage issues of the checked sensors are discarded. The issue
                // list is cleared on the UI thread because it is bound to the list view.
                evaluationResult.Remove(s.Key);
                if (Master.contextIW.SensorCoverageIssues.ContainsKey(s.Key))
                    Dispatcher.Invoke(() => Master.contextIW.SensorCoverageIssues[s.Key].Clear());

                // Only sensors with an item are added to the analyzer; their reference returns to
                // the plan and their measured values are reset.
                if (sensorItems.ContainsKey(s.Key))
                {
                    Evaluator.AddSensor(createSensor(s));
                    var ssitem = sensorItems[s.Key];
                    ssitem.UpdateRefData(null);
                    ssitem.UpdatePlanData();
                    ssitem.UpdateFineTuning(null);
                }
            }
            // All lanes are added, whichever sensors are being checked.
            addLanes(TMEMControl.Settings.TISF.Lanes.Values);

            Dispatcher.Invoke((Action)(() => { UpdateControls(); }));

            return true;
        }

        /// <summary>
        /// Prepare the sensors for uat measuring.
        /// </summary>
        private void prepareSensors(ICollection<SensorSettings> sensors)
        {
            try
            {
                // Evaluation mode replays data, so no sensor is reconfigured.
                if (Master.settings.EvaluateFinetuning)
                    return;

                Dispatcher.Invoke(() => { tbNotification.Text = Properties.Resources.IWFineTuning_PrepareSensorsTTip; });
                BatchHelper.Executor = null;

                // Für alle verbundenen Geräte wird eine HWProxy erzeugt. Da diese Methode evaluateFinetuning überspringt, gibt es hier keine Einschränkungen mehr auf das SensorModel.
                ICollection<int> noAliveSensor = Master.EnsureHWProxies(sensors.Select(s => s.Key).ToArray());

                // Entferne alle Sensoren, mit den Übertragungsproxies nicht funktioniert haben
                if (noAliveSensor == null || noAliveSensor.Any())
                {
                    // EnsureHWProxies returns the keys without a working proxy, and those sensors
                    // are removed from the caller's list. The ToArray copy allows removal while
                    // iterating.
                    foreach (var s in sensors.ToArray())
                    {
                        if (noAliveSensor.Contains(s.Key))
                            sensors.Remove(s);
                    }
                }

                // set starting position and sensor direction
                BatchHelper.Executor = worker;
                // Three batches follow, each mapped to a slice of the progress bar: 1–4, 4–5 and
                // 5–6 %. BatchHelper.Executor is the worker during these batches.
                BatchHelper.StartPercentage = 1;
                BatchHelper.EndPercentage = 4;
                foreach (var s in sensors)
                {
                    if (s.IsActive)
                    {
                        Master.settings.TISF.Bus(s);
                        tisfBatchHelper.sendSensorPositionSettings(s.Key);
                        // Recording uses special polygon settings and switches spline tracking
                        // off; reconfigureSensors sends uint.MaxValue polygons and turns tracking
                        // back on.
                        tisfBatchHelper.sendSensorPolygonSettings(s.Key, 0xFFFFFF1Fu, uint.MaxValue);
                        tisfBatchHelper.sendSensorTrackingOnSplines(s.Key, false);
                        // Sensors whose target device differs from the alive client are redirected
                        // to it, and reconfigureSensors resets the same sensors to 0.
                        if (Master.communicationHelper.AliveClientID != s.TargetDeviceID)
                            tisfBatchHelper.sendSensorTargetDeviceID(s.Key, Master.communicationHelper.AliveClientID);
                        if (worker.CancellationPending)
                            return;
                    }
                }

                // StartAndWaitForBatch blocks until the queued commands are processed, so the
                // position settings are in place before the lane settings and debug activation
                // follow.
                BatchHelper.StartAndWaitForBatch();
                BatchHelper.StartPercentage = 4;
                BatchHelper.EndPercentage = 5;

                foreach (var s in sensors)
                {
                    if (s.IsActive)
                    {
                        Master.settings.TISF.Bus(s);
                        tisfBatchHelper.sendLaneSettings(s.Key);
                        tisfBatchHelper.activateDebug(s.Key);
                        if (worker.CancellationPending)
                            return;
                    }
                }

                BatchHelper.StartAndWaitForBatch();
                BatchHelper.StartPercentage = 5;
                BatchHelper.EndPercentage = 6;

                foreach (var s in sensors)
                {
                    if (s.IsActive)
                    {
                        Master.settings.TISF.Bus(s);
                        // Debug activation is sent again in a batch of its own.
                        tisfBatchHelper.activateDebug(s.Key);
                        if (worker.CancellationPending)
                            return;
                    }
                }

                BatchHelper.StartAndWaitForBatch();
                // Restores the full progress range for later batches.
                BatchHelper.StartPercentage = 0;
                BatchHelper.EndPercentage = 100;

                if (worker.CancellationPending)
                    return;

                UpdateProgress(6);
                Thread.Sleep(200); // kurze Zwangspause

                if (worker.CancellationPending)
                    return;

                // 5. Sensorparameter speichern
                foreach (var s in sensors)
                    tisfBatchHelper.saveParameterInSensor(s.Key, false);
                Thread.Sleep(300); // kurze Zwangspause
                if (worker.CancellationPending)
                    return;
            }
            finally
            {
                // Progress reaches 8 % and the executor is cleared even on an early return or an
                // exception.
                UpdateProgress(8);
                BatchHelper.Executor = null;
            }
        }

        /// <summary>
        /// Marked obsolete; applies setTargetDisplay to each sensor.
        /// </summary>
        [Obsolete]
        private void setTargetDisplay(ICollection<SensorSettings> sensors, bool On)
        {
            foreach (SensorSettings s in sensors)
            {
                setTargetDisplay(s.Key, On);
            }
        }

        /// <summary>
        /// Switching on saves the current target display, then configures the last valid object
        /// channel of the sensor for trail drawing and returns after that one. Switching off
        /// restores the saved display and has every sensor position clear its target list on the
        /// next rendering.
        /// </summary>
        [Obsolete]
        private void setTargetDisplay(int sKey, bool On)
        {
            if (On)
            {
                // save current state of target display
                tisf.PreserveTargetDisplay(TMEMControl, sKey);

                List<int> deviceChannels = TISFSettings.GetListOfObjectChannels(TMEMControl, sKey);
                if (deviceChannels.Any())
                {
                    // Channels are scanned from the end, and negative or out-of-range channels are
                    // skipped.
                    for (int i = deviceChannels.Count - 1; 0 <= i; --i)
                    {
                        int c = deviceChannels[i];
                        if (0 <= c && TMEMControl.Settings.SensorDrawing.Count > c)
                        {
                            SensorDrawingSettings setting = TMEMControl.Settings.SensorDrawing[c];
                            // empfangenen Objekte zeichnen
                            // Zeichenmodus ist Spur
                            // setze genutzes Modul auf alle SMS mit Dev-Proxy
                            setting.DrawTargets = true;
                            setting.UsageType = 0;
                            // Trail setup for positions
                            setting.TailSettings.Duration = Math.Max(10, setting.TailSettings.Duration); // one measure cycle
                            setting.TailSettings.Opacity = 1;
                            setting.TailSettings.Persistency = 0.9f;
                            setting.TailSettings.ForcePointObjects = true;
                            setting.TailSettings.TailZoom = Math.Min(0.4f, Math.Max(0.8f, setting.TailSettings.TailZoom));
                            return;
                        }
                    }
                }
            }
            else
            {
                // restore target setting
                tisf.RestoreTargetDisplay(TMEMControl, sKey);
                foreach (var sp in TMEMControl.SensorPositions.Values)
                {
                    sp.ClearTargetListWithNextRendering = true;
                }
            }
        }

        /// <summary>
        /// Configure sensors for normal opeartion
        /// </summary>
        private void reconfigureSensors(ICollection<SensorSettings> sensors)
        {
            try
            {
                // As in prepareSensors, nothing is sent in evaluation mode.
                if (Master.settings.EvaluateFinetuning)
                    return;

                BatchHelper.Executor = null;
                // Restoration fills 90–95 % of the progress bar in two batches, between the 90 and
                // 98 the worker sets around it.
                BatchHelper.StartPercentage = 90;
                BatchHelper.EndPercentage = 93;

                foreach (var s in sensors)
                {
                    if (s.IsActive)
                    {
                        Master.settings.TISF.Bus(s);
                        // Reverses the recording setup: polygons go back to uint.MaxValue, debug
                        // is switched off, spline tracking is switched on, and the target device
                        // is reset using the same comparison as prepareSensors.
                        tisfBatchHelper.sendSensorPolygonSettings(s.Key, uint.MaxValue, uint.MaxValue);
                        tisfBatchHelper.deactivateDebug(s.Key);
                        tisfBatchHelper.sendSensorTrackingOnSplines(s.Key, true);
                        if (Master.communicationHelper.AliveClientID != s.TargetDeviceID) tisfBatchHelper.sendSensorTargetDeviceID(s.Key, 0);
                    }
                }

                BatchHelper.StartAndWaitForBatch();
                BatchHelper.StartPercentage = 93;
                BatchHelper.EndPercentage = 95;
                foreach (var s in sensors)
                {
                    if (s.IsActive)
                    {
                        Master.settings.TISF.Bus(s);
                        tisfBatchHelper.deactivateDebug(s.Key);
                    }
                }

                // The second batch repeats debug deactivation.
                BatchHelper.StartAndWaitForBatch();
                UpdateProgress(95);
                Thread.Sleep(200); // kurze Zwangspause

                // Übergib gespeicherten Werte der Konfiguration an alle versorgten Geräte
                foreach (var s in sensors)
                    tisfBatchHelper.saveParameterInSensor(s.Key, false);

                Thread.Sleep(300); // kurze Zwangspause
            }
            finally
            {
                BatchHelper.Executor = null;
            }
        }

        /// <summary>
        /// Runs the spline tracking change on a thread pool thread and blocks the caller, usually
        /// the UI thread, until the work item sets the event. Without sensors there is nothing to
        /// send.
        /// </summary>
        private void setTrackingOnSplines(ICollection<SensorSettings> sensors, bool trackingOnSplinesOn)
        {
            if (sensors.Count == 0)
                return;

            ManualResetEvent[] waithandles = new ManualResetEvent[]
            {
                new ManualResetEvent(false)
            };

            Tuple<ManualResetEvent, bool, ICollection<SensorSettings>> loginWork = new Tuple<ManualResetEvent, bool, ICollection<SensorSettings>>(waithandles[0], trackingOnSplinesOn, sensors);
            ThreadPool.QueueUserWorkItem(setTrackingOnSplinesOn, loginWork);

            WaitHandle[] waitHandles = waithandles;
            WaitHandle.WaitAll(waitHandles);
        }

        private void setTrackingOnSplinesOn(object data)
        {
            Tuple<ManualResetEvent, bool, ICollection<SensorSettings>> loginData = data as Tuple<ManualResetEvent, bool, ICollection<SensorSettings>>;
            // Item1 is the event, Item2 the on/off flag and Item3 the sensors. The event is set in
            // finally, so an exception cannot leave the caller waiting.
            try
            {
                InternalSetTrackingOnSplines(loginData.Item3, loginData.Item2);
            }
            finally { loginData.Item1.Set(); }
        }

        /// <summary>
        /// Configure sensors for normal opeartion
        /// </summary>
        private void InternalSetTrackingOnSplines(ICollection<SensorSettings> sensors, bool trackingOnSplinesON)
        {
            try
            {
                // Evaluation mode sends nothing, but the caller is still released.
                if (Master.settings.EvaluateFinetuning)
                    return;

                BatchHelper.Executor = null;

                // Für alle verbundenen Geräte wird eine HWProxy erzeugt. Da diese Methode evaluateFinetuning überspringt, gibt es hier keine Einschränkungen mehr auf das SensorModel.
                ICollection<int> noAliveSensor = Master.EnsureHWProxies(sensors.Select(s => s.Key).ToArray());

                // Entferne alle Sensoren, mit den Übertragungsproxies nicht funktioniert haben
                if (noAliveSensor == null || noAliveSensor.Any())
                {
                    // Unreachable sensors are removed from the passed collection, and all of them
                    // are removed when EnsureHWProxies returns null. Every caller passes a list it
                    // created itself, so only that list changes.
                    foreach (var s in sensors.ToArray())
                    {
                        if (noAliveSensor == null || noAliveSensor.Contains(s.Key))
                            sensors.Remove(s);
                    }
                }

                foreach (var s in sensors)
                {
                    if (s.IsActive)
                    {
                        tisfBatchHelper.sendSensorTrackingOnSplines(s.Key, trackingOnSplinesON);
                    }
                }

                // One batch carries the tracking setting for all remaining active sensors and is
                // awaited.
                BatchHelper.StartAndWaitForBatch();
            }
            finally
            {
                BatchHelper.Executor = null;
            }
        }

        /// <summary>
        /// Evaluate detected objects.
        /// </summary>
        private void evaluateData(int sensorKey)
        {
            // Sensors without an item or a status wrapper are skipped, since the results are
            // stored in the status.
            if (!sensorItems.ContainsKey(sensorKey))
                return;
            var sis = sensorItems[sensorKey];
            if (sis.Status == null)
                return;
            try
            {
                // A null evaluation leaves the previous result untouched.
                SensorEvaluationData newResult = Evaluator.GetSensorEvaluation(sensorKey);
                if (newResult == null)
                    return;

                // UpdateFineTuning stores the measured azimuth in the status, where CheckDeviation
                // compares it with the reference. Example: alignment 30° and deviation 1.2 give a
                // measured 31.2°, a check difference of 1.2 and OK_Override, so the user must
                // confirm.
                evaluationResult[sensorKey] = newResult;
                sis.UpdateFineTuning(newResult);
                var CheckDev = sis.CheckDeviation;
                // None and OK_Auto are accepted without user action. OK_Auto also writes the
                // measured values into the settings and redraws the sensor, while None leaves the
                // settings unchanged.
                if (DeviationClass.OK_Auto >= CheckDev)
                {
                    // onyl AutoAlign should be override by default, others should by aggreed by pushing a button
                    if (DeviationClass.OK_Auto == CheckDev)
                    {
                        // Azimuth is in SensorStatus in Degree
                        sis.overrideSensorData(sis.Status.AzimuthFinetuning.Deg, 
                                    sis.Status.ZPositionFinetuning, sis.Status.ElevationFinetuning.Deg);
                        TISFSettings.SynchronizeSensor(Master.form.MDXControl, Master.settings.TISF, sis.Sensor.Key, true);
                    }
                    sis.Sensor.MountingAccepted = true;
                    // This runs on the worker thread, so the binding notification goes through the
                    // dispatcher.
                    Dispatcher.Invoke((Action)(() => { sis.Notify("IsAccepted"); }));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a message's sensor number to a sensor position, then that position's UMMRID to a
        /// TISF sensor key. An invalid position or key gives null.
        /// </summary>
        private SensorSettings getSensor(SmartFrame.Basic.CANSpec.Sensor message)
        {
            // ggf Id anpassen
            if (!TMEMControl.isValidSensorPosition((int)message.SensorNr))
                return null;
            int id = TMEMControl.SensorPositions[(int)message.SensorNr].UMMRID;
            if (!TMEMControl.Settings.TISF.validSensorKey(id))
                return null;
            return TMEMControl.Settings.TISF.Sensors[id];
        }

        /// <summary>
        /// Creates and add LiveObjects to the associated Collection, if CanBeTuned.
        /// </summary>
        private void handleObjects(SmartFrame.Basic.CANSpec.Sensor message, uint ident)
        {
            // Works only while recording. Messages from sensors that are not due or not reachable
            // are ignored, so their targets never reach the analyzer.
            if (!recordingObjects)
                return;

            var s = getSensor(message);
            if (s == null || !ShallBeTuned(s) || !CanBeTuned(s))
                return;

            var rtls = createRawTargets(s, message, ident);

            foreach (DetectedTarget rt in rtls)
            {
                Evaluator.AddTarget(rt);
            }
        }

        /// <summary>
        /// Same gating as handleObjects, applied to tracked objects.
        /// </summary>
        private void handleTrackedObjects(SmartFrame.Basic.CANSpec.Sensor message, uint ident)
        {
            if (!recordingObjects)
                return;

            var s = getSensor(message);
            if (s == null || !ShallBeTuned(s) || !CanBeTuned(s))
                return;

            var tts = createTrackObjects(s, message, ident);

            foreach (TrackTarget tt in tts)
            {
                Evaluator.AddTarget(tt);
            }
        }
        private bool hasData
        {
            get { return !string.IsNullOrEmpty(fileNameWithoutExtension); }
        }
        private bool hasSavedData
        {
            get { return !string.IsNullOrEmpty(savedfileName); }
        }
        /// <summary>
        /// Directory part of the recording base path; appending the extension does not change it.
        /// Example: base R\A\A gives R\A. It is empty when there is no recording.
        /// </summary>
        private string ResultPath
        {
            get
            {
                if (!hasData) return string.Empty;
                return Path.GetDirectoryName(fileNameWithoutExtension + SMSFiles.EXT_TISF);
            }
        }
        /// <summary>
        /// Deletes the whole recording directory with its files. After saveData the base path is
        /// empty, so a saved directory is not deleted; only the remembered saved name is forgotten.
        /// </summary>
        private void resetData()
        {
            string dirName = ResultPath;
            if (!string.IsNullOrEmpty(dirName))
                Directory.Delete(dirName, true);
            fileNameWithoutExtension = string.Empty;
            if (hasSavedData)
                savedfileName = string.Empty;
        }
        /// <summary>
        /// Keeps the recording by clearing the base path, so resetData will no longer delete the
        /// directory. It returns the directory if the file with extension EXT_TISF exists. If that
        /// file is missing, the directory is deleted and an empty string marks failure.
        /// </summary>
        private string saveData()
        {
            string dirName = ResultPath;
            if (string.IsNullOrEmpty(dirName)) return string.Empty;
            string zipFileName = fileNameWithoutExtension + SMSFiles.EXT_TISF;
            fileNameWithoutExtension = string.Empty;
            if (Directory.Exists(dirName))
            {
                if (File.Exists(zipFileName))
                    return dirName;
                Directory.Delete(dirName, true);
            }
            return string.Empty;
        }
        /// <summary>
        /// Relative folder, resolved by FileUtil.GetAbsolutePath.
        /// </summary>
        private static string PATH_RECORDING = "\\recording";
        /// <summary>
        /// Deletes a previous unsaved recording, then creates a directory named after the TISF file
        /// plus date and time and returns the base path inside it. This happens only in normal
        /// mode; evaluation mode or any exception returns an empty string.
        /// </summary>
        private string prepareDirectory()
        {
            resetData();

            if (!Master.settings.EvaluateFinetuning)
            {
                try
                {
                    string basename = Path.GetFileNameWithoutExtension(Master.settings.TISFFile);
                    // The time stamp is the year, two-digit month and day, an underscore, then the
                    // culture's short time without colons, so 09:05 becomes 0905. Runs within the
                    // same minute reuse the same name.
                    string timeStr = System.DateTime.Now.Year.ToString() + System.DateTime.Now.Month.ToString("D2") + System.DateTime.Now.Day.ToString("D2") +
                                        "_" + System.DateTime.Now.ToShortTimeString().Replace(":", "");
                    string fname = basename + "_" + timeStr;
                    string rootDir = FileUtil.GetAbsolutePath(PATH_RECORDING, true);
                    string fullDirname = rootDir + "\\" + fname;
                    // An existing directory of the same name is emptied of its files before reuse.
                    if (!Directory.Exists(fullDirname))
                        Directory.CreateDirectory(fullDirname);
                    else
                        foreach (string file in Directory.GetFiles(fullDirname))
                            File.Delete(file);
                    string fullFilename = fullDirname + "\\" + fname;
                    // Writes the recording environment under the same base path that the recording
                    // will use.
                    Master.SaveRecordingEnvironment(fullFilename);
                    return fullFilename;
                }
                catch { }
            }
            return string.Empty;
        }
        /// <summary>
        /// Starts file recording in normal mode when exactly one CAN file sink module exists; with
        /// none or several, no file is started. In both modes the flags are set so the analyzer
        /// receives targets.
        /// </summary>
        private void startRecording(string fileName)
        {
            try
            {
                if (!Master.settings.EvaluateFinetuning)
                {
                    string recSMSName = fileName + SMSFiles.EXT_DR2;
                    List<IFileSink> sinks = (ControllerCore.Instance as IControllerUtil).GetCANDataFileSinkModules(ModuleManager.Instance.Modules);
                    if (1 == sinks.Count)
                        (ControllerCore.Instance as IControllerUtil).StartRecordingIntern(recSMSName, sinks);
                }
                // endOfFile is cleared before recordingObjects is set, so an earlier end of file
                // cannot stop the new loop.
                endOfFile = false;
                recordingObjects = true;
            }
            catch { }
        }
        private void stopRecording()
        {
            // Clears recordingObjects first, so no further targets reach the analyzer while the
            // recording stops.
            recordingObjects = false;
            if (!Master.settings.EvaluateFinetuning)
            {
                (ControllerCore.Instance as IControllerUtil).StopRecordingIntern();
            }
        }

        /// <summary>
        /// Detaches the status and coverage list handlers of the current selection. It is called
        /// before a new selection is attached and when the page is left.
        /// </summary>
        private void ResetEvents()
        {
            if (selectedSensorItem == null)
                return;
            if (selectedSensorStatus != null)
                selectedSensorStatus.PropertyChanged -= OnSensorStatusWrapperPropertyChanged;
            if (selectedSensor != null && Master.contextIW.SensorCoverageIssues[selectedSensor.Key] != null)
                Master.contextIW.SensorCoverageIssues[selectedSensor.Key].PropertyChanged -= CoverageIssues_PropertyChanged;
        }
        /// <summary>
        /// Gates target intake in OnCANMessageReceived and in the handle methods.
        /// </summary>
        private bool recordingObjects = false;
        /// <summary>
        /// Set by the worker for the whole run and read on the UI thread to lock the controls and
        /// navigation.
        /// </summary>
        private bool InRecordingThread = false;
        /// <summary>
        /// Set by OnForwardedDataEvent and read by the recording loop.
        /// </summary>
        private bool endOfFile = false;
        /// <summary>
        /// Last value sent to the progress bar.
        /// </summary>
        private int Progress = 0;
        /// <summary>
        /// Subject line used in the results dialog.
        /// </summary>
        private static string SUBJECT = "Easymode Recording";
        #endregion
        #region handling of events
        /// <summary>
        /// Called for each interpreted CAN message. While recording, only messages of
        /// interpretation type 4 are passed on as raw targets. Exceptions stay inside the handler.
        /// </summary>
        private void OnCANMessageReceived(object sender, IntrpretedMessageEventArgs args)
        {
            try
            {
                Sensor Message = args.Message;
                uint ident = args.Data.TriggerdCANFrame.Ident;
                if ((short)Message.InterpretationType == 4 && recordingObjects)
                {
                    handleObjects(Message, ident);
                }
            }
            catch { }
        }

        /// <summary>
        /// Any forwarded data event marks the end of the replayed file for the recording loop.
        /// </summary>
        private void OnForwardedDataEvent(object sender, DataEventArgs e)
        {
            endOfFile = true;
        }

        /// <summary>
        /// Erhöht die Azimut-Korrektur um 0,1 Grad
        /// </summary>
        private void btnUpAzimuthClick(object sender, RoutedEventArgs e)
        {
            // Slider changes raise Slider_ValueChanged, which applies the correction only in
            // Manual state; the slider keeps its value within its range.
            correctAzimuth.Slider.Value += 0.1;
        }

        /// <summary>
        /// Verringert die Azimut-Korrektur um 0,1 Grad
        /// </summary>
        private void btnDownAzimuthClick(object sender, RoutedEventArgs e)
        {
            correctAzimuth.Slider.Value -= 0.1;
        }

        /// <summary>
        /// Erhöht die Elevations-Korrektur um 0,1 Grad
        /// </summary>
        private void btnUpElevationClick(object sender, RoutedEventArgs e)
        {
            correctElevation.Slider.Value += 0.1;
        }

        /// <summary>
        /// Verringert die Elevations-Korrektur um 0,1 Grad
        /// </summary>
        private void btnDownElevationClick(object sender, RoutedEventArgs e)
        {
            correctElevation.Slider.Value -= 0.1;
        }

        /// <summary>
        /// Erhöht die Höhen-Korrektur um 0,1 m
        /// </summary>
        private void btnUpHeightClick(object sender, RoutedEventArgs e)
        {
            correctHeight.Slider.Value += 0.1;
        }

        /// <summary>
        /// Verringert die Höhen-Korrektur um 0,1 m
        /// </summary>
        private void btnDownHeightClick(object sender, RoutedEventArgs e)
        {
            correctHeight.Slider.Value -= 0.1;
        }

       

        /// <summary>
        /// Bestätigung des aktuell ausgewählten Sensors. Somit wird der Sensor nicht erneut durchgemessen.
        /// </summary>
        private void btnConfirmSensor_Click(object sender, RoutedEventArgs e)
        {
            if (selectedSensorItem == null)
                return;
            selectedSensorItem.Sensor.MountingAccepted = true;
            tbNotification.Text = string.Empty;
            selectedSensorItem.Notify("IsAccepted");

            // Accepting the sensor turns its spline tracking back on, blocking until the setting
            // is sent, and drops the view to NoData.
            var sensors = new List<SensorSettings> { selectedSensor };
            setTrackingOnSplines(sensors, true);

            State = DialogState.NoData; // triggers UpdateControls()
        }

        /// <summary>
        /// Change the state of an sensor, so that it will be tracked after a finetuning proccess and after sensor maintenance.
        /// </summary>
        private void btnResetSensorConfirmation_Click(object sender, RoutedEventArgs e)
        {
            if (selectedSensorItem == null)
                return;
            selectedSensorItem.Sensor.MountingAccepted = false;
            selectedSensorItem.coverageChecked = false;
            // The hint is shown only when the check button is disabled.
            tbNotification.Text = btnCheckInstallation.IsEnabled ? string.Empty : Properties.Resources.str_IWMAssFinetuning_Hint;
            selectedSensorItem.Notify("IsAccepted");

            State = StateOfSelectedSensor; // trigers UpdateControls()
        }

        private void btnManual_Click(object sender, RoutedEventArgs e)
        {
            // Manual correction is refused for the Error class.
            if (DeviationClass.Error == CheckDeviation)
                return;

            tbNotification.Text = string.Empty;

            var sensors = new List<SensorSettings> { selectedSensor };
            setTrackingOnSplines(sensors, false);

            // The sliders are synchronised before State becomes Manual, so Slider_ValueChanged
            // ignores the slider events raised here.
            UpdateManualPosition();
            State = DialogState.Manual; // trigers UpdateControls()
        }

        /// <summary>
        /// Runs the coverage check, marks it done and turns spline tracking back on. A missing or
        /// empty issue list counts as passed; otherwise the page switches to CoverageTest.
        /// </summary>
        private void btnCheckManual_Click(object sender, RoutedEventArgs e)
        {
            if (selectedSensorItem == null)
                return;

            Master.CheckSensorCoverage(selectedSensor.Key);
            selectedSensorItem.coverageChecked = true;

            var sensors = new List<SensorSettings> { selectedSensor };
            setTrackingOnSplines(sensors, true);

            if (!PrepareCoverageList(selectedSensor.Key))
            {
                tbNotification.Text = Properties.Resources.str_IWFineTuning_CoverageTestOK;
                UpdateControls();
            }
            else
                State = DialogState.CoverageTest; // triggers UpdateControls
        }

        /// <summary>
        /// Writes the values into the selected sensor's settings, redraws it and moves the sliders
        /// to the new offsets.
        /// </summary>
        private void overrideSelectedSensorData(double azimuth, double height, double elevation)
        {
            if (selectedSensorStatus == null)
                return;

            selectedSensorItem.overrideSensorData(azimuth, height, elevation);

            TISFSettings.SynchronizeSensor(Master.form.MDXControl, Master.settings.TISF, selectedSensor.Key, true);

            UpdateManualPosition();
            UpdateControls();
        }
        private void btnOverrideValues_Click(object sender, RoutedEventArgs e)
        {
            if (selectedSensorStatus == null)
                return;
            tbNotification.Text = string.Empty;
            // Adopts the measured finetuning values: azimuth and elevation in degrees, and height.
            overrideSelectedSensorData(selectedSensorStatus.AzimuthFinetuning.Deg, selectedSensorStatus.ZPositionFinetuning, selectedSensorStatus.ElevationFinetuning.Deg);
        }

        private void btnResetValues_Click(object sender, RoutedEventArgs e)
        {
            if (selectedSensorStatus == null)
                return;
            tbNotification.Text = string.Empty;
            // Returns the sensor to its reference values.
            overrideSelectedSensorData(selectedSensorItem.AzimuthDegRef, selectedSensorItem.ZPositionRef, selectedSensorItem.ElevationDegRef);
        }

        private void btnSaveResults_Click(object sender, RoutedEventArgs e)
        {
            if (!hasData)
                return;
            // saveData clears the base path, so after saving only the saved directory remains and
            // the save button is disabled.
            savedfileName = saveData();
            tbNotification.Text = hasSavedData ? string.Format(Properties.Resources.str_IWFineTuning_SaveDataOK, savedfileName) : Properties.Resources.str_IWFineTuning_SaveDataFailed;
            UpdateControls();
        }

        /// <summary>
        /// Minimises the main window while the dialog is open and restores its previous state in
        /// finally. The current recording is preferred over a saved one. Every file of its
        /// directory is attached, and only the file names are listed in the message.
        /// </summary>
        private void btnSendResults_Click(object sender, RoutedEventArgs e)
        {
            if (!hasData && !hasSavedData)
                return;
            System.Windows.Forms.FormWindowState prevState = MainForm.Instance.WindowState;
            try 
            {
                MainForm.Instance.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                eMailDialog eMail = new eMailDialog();
                eMail.To = EMCONSTS.EMAILADRESS_RECORDING;
                eMail.Subject = IWMAssFinetuning.SUBJECT;
                eMail.FromName = SmartFrame.WPF.Controls.Properties.Resources.str_eMailDialog_DefaultName;
                string strAttachments = "\n\n" + SmartFrame.WPF.Controls.Properties.Resources.str_eMailDialog_AttachmentsPrefix + ":";
                string strAttachmentsShort = "\n\n" + SmartFrame.WPF.Controls.Properties.Resources.str_eMailDialog_AttachmentsPrefix + ":";
                string result = this.hasData ? this.fileNameWithoutExtension : this.savedfileName;
                if (!string.IsNullOrEmpty(result))
                {
                    List<string> files = new List<string>();

                    foreach (string file in Directory.GetFiles(System.IO.Path.GetDirectoryName(result + SMSFiles.EXT_TISF)))
                    {
                        if (System.IO.File.Exists(file))
                        {
                            files.Add(file);
                            strAttachments = strAttachments + "\n\t" + file;
                            strAttachmentsShort = strAttachmentsShort + "\n\t" + System.IO.Path.GetFileName(file);
                        }
                    }
                    if (0 < files.Count)
                        eMail.Attachments = files;
                    else
                        strAttachments = string.Empty;
                }
                eMail.Message = SmartFrame.WPF.Controls.Properties.Resources.str_eMailDialog_EnterMessage + strAttachmentsShort;
                AppHelpers.setOwner(eMail, Root);
                // Success is reported only when the dialog returns true.
                if (eMail.ShowDialog().Value)
                    SmartFrame.WPF.Controls.MessageBox.Show(Root, Properties.Resources.str_IWMAssFinetuning_SendResultsSuccessfull, Properties.Resources.str_IWMAssFinetuning_SendResults, MessageBoxImage.Exclamation);
            }
            finally 
            { 
                MainForm.Instance.WindowState = prevState;
            }
        }
        #endregion

        #region wizard button handling
        /// <summary>
        /// The button is disabled first to stop repeated clicks, and while recording it acts as
        /// cancel. Otherwise a running batch is cancelled and the worker started. The UI thread
        /// then waits up to 10 × 100 ms for the worker to set InRecordingThread.
        /// </summary>
        private void OnBtnCheckInstallationClicked(object sender, RoutedEventArgs e)
        {
            btnCheckInstallation.IsEnabled = false;
            if (InRecordingThread)
            {
                worker.CancelAsync();
                return;
            }

            if (BatchHelper.IsActive)
            {
                BatchHelper.CancelBatch();
            }
            worker.RunWorkerAsync();

            // mit dem Warten einfache Druckwellen unterbinden, falls der Worker gecancelt wurde.
            for (int i = 0; i < 10; ++i)
            {
                if (InRecordingThread)
                    break;
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Acts only in Manual state. A slider holds the offset from the reference, so the new
        /// setting is reference plus offset: reference 30° and slider 1.5 give 31.5°. The other two
        /// values are passed unchanged, and only elevation and height changes pass true as the last
        /// argument of SynchronizeSensor.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (State != DialogState.Manual)
                return;

            bool updateVis = false;

            if (sender == correctAzimuth.Slider)
            {
                selectedSensorItem.overrideSensorData(new Angle180180(correctAzimuth.Slider.Value + selectedSensorItem.AzimuthDegRef).Deg, selectedSensor.Position.Z, selectedSensor.Elevation);
            }
            else if (sender == correctElevation.Slider)
            {
                selectedSensorItem.overrideSensorData(selectedSensor.Angle, selectedSensor.Position.Z, new Angle180180(correctElevation.Slider.Value + selectedSensorItem.ElevationDegRef).Deg);
                updateVis = true;
            }
            else if (sender == correctHeight.Slider)
            {
                selectedSensorItem.overrideSensorData(selectedSensor.Angle, correctHeight.Slider.Value + selectedSensorItem.ZPositionRef, selectedSensor.Elevation);
                updateVis = true;
            }
            TISFSettings.SynchronizeSensor(Master.form.MDXControl, Master.settings.TISF, selectedSensor.Key, updateVis);
            UpdateControls();
        }

        /// <summary>
        /// Detaches the handlers of the old selection and attaches the new ones. It then shows the
        /// new sensor's coverage list, moves the sliders and recomputes the state. Exceptions are
        /// swallowed.
        /// </summary>
        private void OncbDevicesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetEvents();
            try 
            { 
                if (cbDevices.SelectedItem == null) return;
             
                selectedSensorItem = (SensorItemSource)cbDevices.SelectedItem;
                
                if (Master.contextIW.SensorCoverageIssues[selectedSensor.Key] != null)
                {
                    CoverageListView.ItemsSource = Master.contextIW.SensorCoverageIssues[selectedSensor.Key];
                    Master.contextIW.SensorCoverageIssues[selectedSensor.Key].PropertyChanged += CoverageIssues_PropertyChanged;
                    CoverageListView.Items.Refresh();
                }
                if (selectedSensorStatus != null)
                    selectedSensorStatus.PropertyChanged += OnSensorStatusWrapperPropertyChanged;
                PrepareCoverageList(selectedSensor.Key);
                UpdateManualPosition();
                tbNotification.Text = string.Empty;
                State = StateOfSelectedSensor; // triggers UpdateControls
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reacts only to State changes. It refreshes the item's IsAvailable binding and, for the
        /// selected sensor, the controls, both through the dispatcher.
        /// </summary>
        private void OnSensorStatusWrapperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ssw = sender as SensorStatusWrapper;
            if (ssw == null)
                return;

            if (e.PropertyName == "State")
            {
                int sensorKey = ssw.DeviceKey;
                if (sensorItems.ContainsKey(sensorKey))
                {
                    Dispatcher.Invoke((Action)(() => { sensorItems[sensorKey].Notify("IsAvailable"); }));
                    if (selectedSensor != null && selectedSensor.Key == sensorKey)
                        Dispatcher.Invoke((Action)(() => { UpdateControls(); }));
                }
            }
        }
        private void OnContextHelp(object sender, EventArgs e)
        {
            try
            {
                ShowHelp.DoShowHelp();
            }
            catch 
            {}
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }
        private void ShowHelp_ActionHook(object sender, EventArgs e)
        {
            (Root as Wizard).Topmost = false;
        }
        /// <summary>
        /// A missing video file gets a message naming the file, while other errors use the
        /// exception message. Both are reported as warnings.
        /// </summary>
        private void ShowHelp_ErrorHook(object sender, ErrorEventArgs e)
        {
            System.IO.FileNotFoundException ffe = e.GetException() as System.IO.FileNotFoundException;
            string strErrorText = ffe != null ? string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, ffe.FileName) : e.GetException().Message;
            ErrorManager.Instance.HandleError(strErrorText, SwitchLevel.Warning);
        }
        #endregion

        #region update
        /// <summary>
        /// Recomputes the enablement and visibility of all controls from the recording flag, the
        /// state and the deviation classes. It must run on the UI thread, so worker code calls it
        /// through the dispatcher.
        /// </summary>
        private void UpdateControls()
        {
            bool canProceed = AllSensorAccepted;
            setWizardButtons(canProceed);
            UpdateCheckOrientation();
            btnSendResults.IsEnabled = !InRecordingThread && (hasData || hasSavedData);
            btnSaveResults.IsEnabled = !InRecordingThread && hasData;
            if (btnSaveResults.IsEnabled)
            {
                btnSaveResults.ToolTip = string.Format(Properties.Resources.str_IWFineTuning_SaveDataTTip, ResultPath);
            }
            var st = State;

            // Manual correction is possible for a sensor due for checking, outside Manual state
            // and below the Error class.
            btnManuell.IsEnabled = ShallBeTuned(selectedSensor) && DialogState.Manual != st && DeviationClass.Error > CheckDeviation;
            btnCheckManual.IsEnabled = true;
            // The coverage check button appears only in Manual state, when the adjustment reaches
            // Error_Manual and has not been checked. While it is visible the confirm button is
            // hidden, so confirming requires the check first.
            btnCheckManual.Visibility = !InRecordingThread && DialogState.Manual == st && needsCoverageCheck ? Visibility.Visible : Visibility.Hidden;
            btnConfirmSensor.Visibility = InRecordingThread || btnCheckManual.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;

            // During a coverage test, neither confirming nor resetting the confirmation is
            // possible.
            btnConfirmSensor.IsEnabled = DialogState.CoverageTest != st && selectedSensor != null && !selectedSensor.MountingAccepted;
            btnResetSensorConfirmation.IsEnabled = DialogState.CoverageTest != st && selectedSensor != null && selectedSensor.MountingAccepted;

            // Override needs a shown result that requires confirmation. Reset needs a result or
            // Manual state, with the settings moved beyond OK_Auto.
            btnOverrideValues.IsEnabled = DialogState.Checked == st && needsOverrideConfirmation;
            btnResetValues.IsEnabled = (DialogState.Checked == st || DialogState.Manual == st) && needsReset;

            cbDevices.IsEnabled = !InRecordingThread; // no switch allowed, if recording is on...

            pbObjects.Visibility = InRecordingThread ? Visibility.Visible : Visibility.Collapsed;
            CoverageListView.Visibility = !InRecordingThread && DialogState.CoverageTest == st ? Visibility.Visible : Visibility.Collapsed;
            manualCorr.Visibility = !InRecordingThread && DialogState.Manual == st ? Visibility.Visible : Visibility.Hidden;
            expDetails.Visibility = !InRecordingThread && DialogState.NoData != st ? Visibility.Visible : Visibility.Hidden;

            // The elevation and height rows appear only during manual correction; the azimuth row
            // is shown whenever the details are.
            Visibility vi = manualCorr.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            lblElevationErr.Visibility = vi; tbElevation.Visibility = vi; aslElevation.Visibility = vi;
            lblMountingHeigthErr.Visibility = vi; tbMountingHeigth.Visibility = vi; dslMountingHeight.Visibility = vi;

            // The 3D issue markers are drawn and react to input only during the coverage test.
            GraphicCtrl.Visible = DialogState.CoverageTest == st;
            GraphicCtrl.Active = DialogState.CoverageTest == st;

            // An Error check replaces the notification text.
            if (selectedSensorItem != null && DeviationClass.Error == selectedSensorItem.CheckDeviation)
                tbNotification.Text = Properties.Resources.str_IWFineTuning_ErrorPlanCheck;

            UpdateStatesAndValues();
        }

        private void setWizardButtons(bool canProceed)
        {
            Wizard wiz = Root as Wizard;
            if (wiz == null)
                return;
            // While recording, all wizard buttons are locked, and next also needs all sensors
            // accepted.
            wiz.nextButton.IsEnabled = !InRecordingThread && canProceed;
            wiz.backButton.IsEnabled = !InRecordingThread;
            wiz.cancelButton.IsEnabled = !InRecordingThread;
            wiz.finishButton.IsEnabled = !InRecordingThread;
        }

        private void UpdateCheckOrientation()
        {
            // While recording the button becomes cancel and stays enabled; otherwise it is enabled
            // only if some sensor can be checked.
            btnCheckInstallation.Content = InRecordingThread ? Properties.Resources.str_IWMAssFinetuning_CancelCheck : Brand.Translate(Properties.Resources.str_IWMAssFinetuning_CheckOrientation);
            btnCheckInstallation.IsEnabled = InRecordingThread || 0 < SensorsForTuning.Count;
        }

        /// <summary>
        /// Stores the value and updates the bar through the bar's dispatcher, so worker code can
        /// call it.
        /// </summary>
        private void UpdateProgress(int newProgress)
        {
            Progress = newProgress;
            UpdateProgress();
        }

        private void UpdateProgress()
        {
            pbObjects.Dispatcher.Invoke(() => { pbObjects.Value = Progress; });
        }

        /// <summary>
        /// Update slider to reflect current value.
        /// </summary>
        private void UpdateManualPosition()
        {
            if (selectedSensorItem == null)
                return;
            // The sliders show settings minus reference: a sensor angle of 31.5° with reference
            // 30° gives 1.5. Setting the values raises Slider_ValueChanged, which writes reference
            // plus offset back in Manual state.
            correctAzimuth.Slider.Value = new Angle180180(selectedSensorItem.Sensor.Angle - selectedSensorItem.AzimuthDegRef).Deg;
            correctElevation.Slider.Value = new Angle180180(selectedSensorItem.Sensor.Elevation - selectedSensorItem.ElevationDegRef).Deg;
            correctHeight.Slider.Value = (selectedSensorItem.Sensor.Position.Z - selectedSensorItem.ZPositionRef);
        }

        /// <summary>
        /// Update the color of the state label and the values of the deviation.
        /// </summary>
        private void UpdateStatesAndValues()
        {
            // The overall label is NOT_OK from Warn_Override upward, comparing the settings with
            // the measured values.
            bool HasResult = selectedSensor != null && evaluationResult.ContainsKey(selectedSensor.Key);
            if (!HasResult)            
                okResult.CurrentState = LabelStates.NOT_AVAILABLE;
            else 
                okResult.CurrentState = CurrentDeviation >= DeviationClass.Warn_Override ? LabelStates.NOT_OK : LabelStates.OK;

            // The no-results hint appears only outside recording, for a sensor due for checking
            // that has no result.
            noResultsInfo.Visibility = InRecordingThread || HasResult || !ShallBeTuned(selectedSensor) ? Visibility.Collapsed : Visibility.Visible;

            var st = State;
            // Without data or during the coverage test, all deviation labels and values are
            // cleared.
            if (DialogState.NoData == st || DialogState.CoverageTest == st)
            {
                aslAzimuth.CurrentState = LabelStates.NOT_AVAILABLE;
                aslElevation.CurrentState = LabelStates.NOT_AVAILABLE;
                dslMountingHeight.CurrentState = LabelStates.NOT_AVAILABLE;

                tbAzimuth.Text = string.Empty;
                tbElevation.Text = string.Empty;
                tbMountingHeigth.Text = string.Empty;
            }
            else
            {
                #region make values fit into the deviation states
                double width = 60.0;
                tbAzimuth.Width = width;
                tbElevation.Width = width;
                tbMountingHeigth.Width = width;

                aslAzimuth.Width = 50.0;
                aslElevation.Width = 50.0;
                dslMountingHeight.Width = 50.0;
                #endregion

                // A value is shown in Manual state or when its measured value is defined; && binds
                // tighter than ||.
                if (DialogState.Manual == State || selectedSensorStatus != null && selectedSensorStatus.isAzimuthFTDefined)
                {
                    // Up to OK_Override counts as OK; above that, the sign of settings minus
                    // measured picks the direction. Example: 32° set against 31.2° measured gives
                    // 0.8 and OK_Override, while 33° gives 1.8, Warn_Override and TURN_LEFT.
                    if (DeviationClass.OK_Override >= selectedSensorItem.AzimuthDeviation)
                        aslAzimuth.CurrentState = LabelStates.OK;
                    else
                        aslAzimuth.CurrentState = 0 < selectedSensorItem.diffAzimuth ? LabelStates.TURN_LEFT : LabelStates.TURN_RIGHT;

                    // The Error class adds a >5° marker, matching the top band of
                    // getAzimuthDeviation.
                    string strFormat = EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL + '°' + (DeviationClass.Error == selectedSensorItem.AzimuthDeviation ? ">5°" : "");
                    tbAzimuth.Text = string.Format(strFormat, diffAzimuth);
                }
                else
                {
                    aslAzimuth.CurrentState = LabelStates.NOT_AVAILABLE;
                    tbAzimuth.Text = string.Empty;
                }
                if (DialogState.Manual == State || selectedSensorStatus != null && selectedSensorStatus.isElevationFTDefined)
                {
                    if (DeviationClass.OK_Override >= selectedSensorItem.ElevationDeviation)
                        aslElevation.CurrentState = LabelStates.OK;
                    else
                        aslElevation.CurrentState = 0 < selectedSensorItem.diffElevation ? LabelStates.TURN_UP : LabelStates.TURN_DOWN;

                    // Elevation marks Error beyond 1°, its top band; height does the same with 1 m
                    // below.
                    string strFormat = EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL + '°' + (DeviationClass.Error == selectedSensorItem.ElevationDeviation ? ">1°" : "");
                    tbElevation.Text = string.Format(strFormat, diffElevation);
                }                   
                else
                {
                    aslElevation.CurrentState = LabelStates.NOT_AVAILABLE;
                    tbElevation.Text = string.Empty;
                }
                if (DialogState.Manual == State || selectedSensorStatus != null && selectedSensorStatus.isZPositionFTDefined)
                {
                    if (DeviationClass.OK_Override >= selectedSensorItem.ZPositionDeviation)
                        dslMountingHeight.CurrentState = LabelStates.OK;
                    else
                        dslMountingHeight.CurrentState = 0 < selectedSensorItem.diffZPosition ? LabelStates.MOVE_UP : LabelStates.MOVE_DOWN;

                    string strFormat = EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL + 'm' + (DeviationClass.Error == selectedSensorItem.ZPositionDeviation ? ">1m" : "");
                    tbMountingHeigth.Text = string.Format(strFormat, diffZPosition);
                }
                else
                {
                    dslMountingHeight.CurrentState = LabelStates.NOT_AVAILABLE;
                    tbMountingHeigth.Text = string.Empty;
                }
            }
        }
        #endregion
        #region handling of coverage test
        /// <summary>
        /// Rebuilds the 3D markers for a sensor's issues. Entry 0 becomes the select-all row with
        /// ID -1, the others get their list index as ID, and unchecked ones are drawn. Returns
        /// false without a list or with an empty list, true otherwise.
        /// </summary>
        private bool PrepareCoverageList(int Key)
        {
            GraphicCtrl.Reset();

            if (!Master.contextIW.SensorCoverageIssues.ContainsKey(Key))
                return false;

            ObservableList<MountingIssuesItemSource> lstIssues = Master.contextIW.SensorCoverageIssues[Key];
            if (lstIssues.Count == 0)
                return false;
            lstIssues[0].ID = -1;

            for (int i = 1; i < lstIssues.Count; ++i)
            {
                MountingIssuesItemSource MII = lstIssues[i];
                MII.ID = i;
                if (!MII.IsChecked)
                    GraphicCtrl.AddIssue(i, MII);
            }
            return true;
        }
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The select-all row at index 0 and no selection both map to -1. The view is
            // invalidated to redraw the highlight.
            int idx = CoverageListView.SelectedIndex <= 0 ? -1 : CoverageListView.SelectedIndex;
            GraphicCtrl.SelectedIssue = idx;
            Master.form.MDXControl.Invalidate();
        }
        /// <summary>
        /// Checking the select-all row sets every entry, itself included, to its value. Any other
        /// entry adds or removes its own marker. When no unchecked issue remains, the page returns
        /// to Manual state.
        /// </summary>
        private void CoverageIssues_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (selectedSensor == null || !Master.contextIW.SensorCoverageIssues.ContainsKey(selectedSensor.Key))
                return;
            if (sender is MountingIssuesItemSource)
            {
                ObservableList<MountingIssuesItemSource> lstIssues = Master.contextIW.SensorCoverageIssues[selectedSensor.Key];
                MountingIssuesItemSource MII = sender as MountingIssuesItemSource;
                bool check = MII.IsChecked;
                if (0 > MII.ID)
                {
                    foreach (MountingIssuesItemSource M in lstIssues)
                        M.IsChecked = check;
                    CoverageListView.Items.Refresh();
                }
                else if (!check) // sonst
                    GraphicCtrl.AddIssue(MII.ID, MII);
                else
                    GraphicCtrl.DelIssue(MII.ID);

                if (!hasIssues)
                    State = DialogState.Manual;
            }
        }
        /// <summary>
        /// Handles clicks on markers. Keys must name an issue row, from 1 up to the row count minus
        /// one. Reset checks the issue and Select selects its row.
        /// </summary>
        private void Ctrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (selectedSensor == null || !Master.contextIW.SensorCoverageIssues.ContainsKey(selectedSensor.Key))
                return;
            if (e is ControlProxies.CoverageIssuesProxy.Data)
            {
                ObservableList<MountingIssuesItemSource> lstIssues = Master.contextIW.SensorCoverageIssues[selectedSensor.Key];
                ControlProxies.CoverageIssuesProxy.Data eData = e as ControlProxies.CoverageIssuesProxy.Data;
                if (0 < eData.key && eData.key < CoverageListView.Items.Count)
                {
                    if (eData.action == ControlProxies.CoverageIssuesProxy.Action.Reset)
                    {
                        if (eData.key < lstIssues.Count)
                        {
                            lstIssues[eData.key].IsChecked = true;
                            CoverageListView.Items.Refresh();
                        }
                    }
                    else if (eData.action == ControlProxies.CoverageIssuesProxy.Action.Select)
                    {
                        CoverageListView.SelectedIndex = eData.key;
                    }
                }
            }
        }
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            var gridView = CoverageListView.View as GridView;
            if (gridView != null && 2 <= gridView.Columns.Count)
            {
                // die Autoformatierung erstellt mit der letzten Spalte einen Schiss, weil das ContentPresentor stretch der ListViewItems nicht mit in die Rechnung nimmt ...
                // also machen wir die Optimierung der zweiten Spalte von Hand
                var cell = sender as TextBlock;
                // Measures the cell without limits and caps the width at 420. Column 1 only grows,
                // or is set while it is still automatic (NaN).
                cell.Measure(new Size(double.MaxValue, double.MaxValue));
                double width = Math.Min(cell.DesiredSize.Width, 420);

                var columns = gridView.Columns;
                if (width > columns[1].Width || (double.IsNaN(columns[1].Width)))
                    columns[1].Width = width;
                var presenter = System.Windows.Media.VisualTreeHelper.GetParent(cell) as ContentPresenter;
                if (presenter != null)
                    presenter.Margin = new Thickness(0);
            }
        }
        #endregion
        #region support internal MonitoringAndDebugging on recording-device
        /// <summary>
        /// Raises a Standby command with a single boolean parameter on the form's command output.
        /// </summary>
        private void ActivateInternalRecording(bool On)
        {
            SFCommand cmd = new SFCommand(SFCommandSwitch.Standby);
            cmd.Parameters.Clear();
            cmd.Parameters.Add(On);
            cmd.Results.Clear();
            Master.form.CommandOutput.RaiseNewDataEvent(new SmartFrame.App.Module.IO.DataEventArgs(cmd));
        }
        #endregion

        /// <summary>
        /// View model for one sensor in the combo box. It holds the reference values used by every
        /// deviation class, the dialog state and the coverage check flag, and writes plan and
        /// measured values into the status wrapper. Text, IsAccepted and IsAvailable have empty
        /// setters, and their changes are announced through Notify.
        /// </summary>
        private class SensorItemSource : INotifyPropertyChangedImpl
        {
            private View_TMEMConfigurator Master;
            public SensorSettings Sensor;
            public SensorStatusWrapper Status;
            public bool coverageChecked { get; set; }

            public SensorItemSource(View_TMEMConfigurator Master, SensorSettings s)
            {
                this.Master = Master;
                this.Sensor = s;
                // May be null, in which case UpdateFineTuning and UpdatePlanData do nothing and
                // CheckDeviation returns None.
                this.Status = Master.SensorStatusProxy.getSensorStatus(s.Key);
                coverageChecked = false;
                UpdateRefData(null);
            }
            public string Text
            {
                get 
                {return Sensor.HMIName;
                }
                set { }
            }
            public bool IsAccepted
            {
                get 
                {
                    return Sensor.MountingAccepted;
                }
                set { }
            }
            public bool IsAvailable
            {
                get 
                {
                    // Same rule as CanBeTuned, with the added requirement that the sensor is
                    // active.
                    if (!Sensor.IsActive || Status == null) return false;
                    return Master.settings.EvaluateFinetuning || Status.State == CommunicationState.CONNECTED;
                }
                set { }
            }
            public DialogState State { get; set; }

            #region the referenze data
            public double AzimuthDegRef { get; set; }
            public double ElevationDegRef { get; set; }
            public double ZPositionRef { get; set; }
            /// <summary>
            /// With an evaluation, the azimuth reference is the analyzer's alignment in degrees, so
            /// 0.5236 rad gives 30°. Without one it is the planned angle and the state drops to
            /// NoData. The elevation and height references come from the current settings in both
            /// cases.
            /// </summary>
            public void UpdateRefData(SensorEvaluationData evaluationData)
            {
                // important to analyze data
                if (evaluationData != null)
                {
                    AzimuthDegRef = BaseAngle.Rad2Deg(evaluationData.Alignment);
                }
                else
                {
                    AzimuthDegRef = Sensor.Angle;
                    State = DialogState.NoData;
                }
                ElevationDegRef = Sensor.Elevation;
                ZPositionRef = Sensor.Position.Z;
            }
            #endregion
            #region the fine tuning data
            /// <summary>
            /// Erstellt oder Löscht das Ausrichtungsergebnis.<br/>
            /// Die Fabrikausrichtung der Sensoren wird mit übernommen.<br/>
            /// Das Ergebnis wird in der FTSensorMountingStatus-Anzeige und in Stats hinterlegt.
            /// </summary>
            public void UpdateFineTuning(SensorEvaluationData evaluationData)
            {
                // The measured azimuth is alignment plus deviation in degrees: 30° + 1.2 = 31.2°.
                // Elevation and height are not measured: they take the settings and are marked
                // undefined, so their check differences are 0 while the references match the
                // settings.
                if (Status == null) return;
                if (evaluationData != null)
                {
                    Status.isAzimuthFTDefined = true;
                    Status.AzimuthFinetuning.Deg = evaluationData.AlignmentDeviation + BaseAngle.Rad2Deg(evaluationData.Alignment);
                }
                else
                {
                    Status.isAzimuthFTDefined = false;
                    Status.AzimuthFinetuning.Deg = Sensor.Angle;
                }
                Status.isElevationFTDefined = false;
                Status.ElevationFinetuning.Deg = Sensor.Elevation;
                Status.isZPositionFTDefined = false;
                Status.ZPositionFinetuning = Sensor.Position.Z;
            }
            /// <summary>
            /// Copies the reference values into the status as plan values.
            /// </summary>
            public void UpdatePlanData()
            {
                if (Status == null) return;
                Status.AzimuthPlan.Deg = AzimuthDegRef;
                Status.ElevationPlan.Deg = ElevationDegRef;
                Status.ZPositionPlan = ZPositionRef;
            }

            /// <summary>
            /// Writes new mounting values into the settings and the status plan, then updates the
            /// position through the batch helper. An angle change beyond the None band of 0.1°, or
            /// any height change, clears coverageChecked: 30° to 30.05° keeps it, while 30° to
            /// 30.2° clears it.
            /// </summary>
            public void overrideSensorData(double azimuth, double height, double elevation)
            {
                if (DeviationClass.None != getAzimuthDeviation(new Angle180180(Sensor.Angle - azimuth).Deg))
                    coverageChecked = false;
                Sensor.Angle = (float)azimuth;

                if (DeviationClass.None != getElevationDeviation(new Angle180180(Sensor.Elevation - elevation).Deg))
                    coverageChecked = false;
                Sensor.Elevation = (float)elevation;

                if (height != Sensor.Position.Z)
                    coverageChecked = false;
                Sensor.Position = new System.Windows.Media.Media3D.Point3D(Sensor.Position.X, Sensor.Position.Y, height);

                if (Status != null)
                {
                    Status.AzimuthPlan.Deg = Sensor.Angle;
                    Status.ElevationPlan.Deg = Sensor.Elevation;
                    Status.ZPositionPlan = Sensor.Position.Z;
                }
                Master?.tisfBatchHelper?.UpdateSensorPosition(Sensor.Key);
            }
            #endregion
            #region the evaluation results
            /// <summary>
            /// Differences of settings minus measured values, with the angles passed through
            /// Angle180180.
            /// </summary>
            public double diffAzimuth { get { return new Angle180180(Sensor.Angle - Status.AzimuthFinetuning.Deg).Deg; } }
            public double diffElevation { get { return new Angle180180(Sensor.Elevation - Status.ElevationFinetuning.Deg).Deg; } }
            public double diffZPosition { get { return Sensor.Position.Z - Status.ZPositionFinetuning; } }
            
            public DeviationClass AzimuthDeviation { get { return getAzimuthDeviation(diffAzimuth); } }
            public DeviationClass ElevationDeviation { get { return getElevationDeviation(diffElevation); } }
            public DeviationClass ZPositionDeviation { get { return getElevationDeviation(diffZPosition); } }

            /// <summary>
            /// Worst of the three classes, by the enum order.
            /// </summary>
            public DeviationClass CurrentDeviation
            {
                get
                {
                    DeviationClass max = AzimuthDeviation;
                    DeviationClass dev = ElevationDeviation;
                    if (dev > max) max = dev;
                    dev = ZPositionDeviation;
                    return dev > max ? dev : max;
                }
            }
            /// <summary>
            /// How far the settings have moved from the reference, for example after a manual
            /// correction; the worst class of the three.
            /// </summary>
            public DeviationClass AdjustmentDeviation
            {
                get
                {
                    DeviationClass max = getAzimuthDeviation(new Angle180180(Sensor.Angle - AzimuthDegRef).Deg);
                    DeviationClass dev = getElevationDeviation(new Angle180180(Sensor.Elevation - ElevationDegRef).Deg);
                    if (dev > max) max = dev;
                    dev = getZPositionDeviation(Sensor.Position.Z - ZPositionRef);
                    return dev > max ? dev : max;
                }
            }
            /// <summary>
            /// How far the measured values lie from the reference; None without a status.
            /// </summary>
            public DeviationClass CheckDeviation
            {
                get
                {
                    if (Status == null) return DeviationClass.None;
                    DeviationClass max = getAzimuthDeviation(new Angle180180(Status.AzimuthFinetuning.Deg - AzimuthDegRef).Deg);
                    DeviationClass dev = getElevationDeviation(new Angle180180(Status.ElevationFinetuning.Deg - ElevationDegRef).Deg);
                    if (dev > max) max = dev;
                    dev = getZPositionDeviation(Status.ZPositionFinetuning - ZPositionRef);
                    return dev > max ? dev : max;
                }
            }

            /// <summary>
            /// Raises PropertyChanged for a computed property such as IsAccepted or IsAvailable.
            /// </summary>
            public void Notify(string name) { NotifyPropertyChanged(name); }
            #endregion

           
        }
    }
}
