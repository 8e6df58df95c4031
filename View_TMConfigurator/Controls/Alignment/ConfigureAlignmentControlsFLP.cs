/*
 * Keeps each sensor's alignment settings (orientation, height, elevation, roll, antenna type and
 * 3D beam flag) in step with the drawing view and with the sensor hardware. The sensor exchanges
 * branch by tracking generation. When mainSettings is null or Gen2, the 1G methods queue numbered
 * parameter reads and writes. Otherwise the 2G methods send position changes and read positions
 * back from incoming frames through HandleSensorPositionFrame. Two flags, activateTargets and
 * getAlignmentValues, are set when the page becomes visible or the target display is toggled.
 * DoCustomAction, run through the background worker, and OnBatchFininshed then consume them.
 * configureAlignmentControl is created only in InitControls, so InitControls must run before any
 * method that uses it.
 */
using SmartFrame.Modules.DataPro.Commander;
using static SmartFrame.Modules.View.SMSCommand.CommandUtil;
using SmartFrame.Basic.CANSpec;
using System.ComponentModel;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Basic;
using System.Collections.Generic;
using System.Threading;
using DalraVio.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Alignment
{
    public class ConfigureAlignmentControlsFLP : ConfigureControlsFLP<AlignmentSettingsPerSensor>
    {
        #region Fields

        /// <summary>
        /// Created in InitControls and also stored as customConfigurationControl; stays null if
        /// InitControls returned early.
        /// </summary>
        private ConfigureAlignmentControl configureAlignmentControl;
        /// <summary>
        /// Requests that the next custom action switch targets on the selected sensor and off on
        /// the previous one. The 2G path clears it after queuing; the 1G path leaves it set, so
        /// every later 1G custom action queues the target commands again.
        /// </summary>
        private bool activateTargets = false;
        /// <summary>
        /// Requests a read of orientation and height on the next custom action. It is cleared once
        /// the reads are queued or the position output is started, and again at the end of
        /// OnBatchFininshed.
        /// </summary>
        private bool getAlignmentValues = false;
        /// <summary>
        /// Container created by InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;

        #endregion

        #region Constructor and Destructor

        public ConfigureAlignmentControlsFLP(ParameterBatchHelper parameterBatchHelper, MDXTMConfiguratorControl mdxConfigControl, TMConfiguratorBaseForm tmConfigForm)
            : base(parameterBatchHelper, mdxConfigControl)
        {
            // Runs first so that components exists before anything else can reach Dispose.
            InitializeComponent();
            Visible = false;

            // The form's settings are cast, so they must be a TMConfiguratorSettings or the
            // constructor throws. The import ends in CalculateSensorBeams3D, which dereferences
            // configureAlignmentControl, so InitControls must already have created it by this
            // point.
            HandleSettingsImport((TMConfiguratorSettings)tmConfigForm.Settings);

            // -1 marks that no sensor has been selected yet, so the first custom action has no
            // previous sensor to switch targets off on.
            LastSelectedKey = -1;
        }

        internal void HandleSettingsImport(TMConfiguratorSettings settings)
        {
            // The base import runs first so that the pushes below read the newly imported
            // per-sensor settings.
            base.HandleSettingsImport(settings);
            OverwriteSensorAlignmentWithTMCSettings();
            CalculateSensorBeams3D();
        }

        public override void OverwriteSensorWithTMCSettings()
        {
            OverwriteSensorAlignmentWithTMCSettings();
        }

        #region Further Fields and Methods
        /// <summary>
        /// Pushes every sensor's stored alignment into the view. For each sensor it sets the
        /// orientation, then the drawing entry at index SensorNr if it exists, then height,
        /// elevation and roll. MainSettings is cast to TargetDrawSettings, so it must be one. In
        /// SensorCalibration mode the 3D beam is always shown, whatever CalcBeam3D says.
        /// </summary>
        public void OverwriteSensorAlignmentWithTMCSettings()
        {
            foreach (SpecificSensorSettings sensorSettings in MainSettings.SensorSettings.Values)
            {
                AlignmentSettingsPerSensor alignmentSettings = sensorSettings.AlignmentSettings;
                mdxConfigControl.UpdateSensorAlignment(sensorSettings.SensorNr, alignmentSettings.Alignment);
                TargetDrawSettings tds = (TargetDrawSettings)MainSettings;
                // Bounds check on the drawing list. With two drawing entries, a sensor with
                // SensorNr 2 skips its beam settings here but still gets its height and elevation
                // update below.
                if (tds.SensorDrawing.Count > sensorSettings.SensorNr)
                {
                    SensorDrawingSettings sds = tds.SensorDrawing[sensorSettings.SensorNr];
                    sds.SensorBeamType = alignmentSettings.AntennaType;
                    sds.ShowBeamCalc3D = TMCMode == TMCModes.SensorCalibration ? true : alignmentSettings.CalcBeam3D;
                }
                mdxConfigControl.UpdateSensorHeightAndElevation(sensorSettings.SensorNr, alignmentSettings.SensorHeightF, alignmentSettings.Elevation, alignmentSettings.Roll);
            }
        }

        /// <summary>
        /// Every sensor key gets the same two fixed arguments; configureAlignmentControl must
        /// exist.
        /// </summary>
        public void InitBeamsOnPlane()
        {
            foreach (SpecificSensorSettings sensorSettings in MainSettings.SensorSettings.Values)
            {
                configureAlignmentControl.UpdateBeamOnPlane(sensorSettings.Key, 0.2f, true);
            }
        }

        /// <summary>
        /// Collects each antenna type once, in dictionary enumeration order, from the sensors with
        /// CalcBeam3D set. For example, three such sensors with types A, A and B produce [A, B].
        /// The list is passed on even when empty.
        /// </summary>
        public void CalculateSensorBeams3D()
        {
            List<SensorBeamTypes> typeList = new List<SensorBeamTypes>();
            foreach (SpecificSensorSettings sensorSettings in MainSettings.SensorSettings.Values)
            {
                if (sensorSettings.AlignmentSettings.CalcBeam3D && !typeList.Contains(sensorSettings.AlignmentSettings.AntennaType))
                    typeList.Add(sensorSettings.AlignmentSettings.AntennaType);
            }
            configureAlignmentControl.CalculateBeam3D(typeList);
        }
        #endregion

        #endregion

        #region Initialization
        public override void InitControls(MDXTMConfiguratorControl mdxConfigControl)
        {
            // A null control or settings leaves activationControl, setSaveToSensorControl and
            // configureAlignmentControl unassigned.
            if (mdxConfigControl == null || mdxConfigControl.Settings == null)
                return; // Needed for design mode
            // In SensorCalibration mode both controls are built with every flag false, and the
            // show-targets event is not subscribed. In that mode only HandleVisibilityChange sets
            // the flags, and it never starts the custom action.
            if (mdxConfigControl.Settings.TMCMode == TMCModes.SensorCalibration)
            {
                activationControl = new ActivationControl(Resources.stringConfigure, Resources.stringAlignment, false, false, false, false, false);
                setSaveToSensorControl = new SetnSaveToSensorControl(false, false, false, false);
            }
            else
            {
                activationControl = new ActivationControl(Resources.stringConfigure, Resources.stringAlignment);
    			// The target/object group box is enabled only when the registered country code
    			// does not restrict access.
    			if (ProtectionHelper.Instance.RegisteredCountryCode != ProtectionHelper.RegisterRestrictions.RestrictAccess)
                    activationControl.ActivateTargetOrObjectsGrpBox(true);
                activationControl.ShowTargetsOrObjectsChanged += activationControl_ShowTargetsOrObjectsChanged;
                setSaveToSensorControl = new SetnSaveToSensorControl(false, true, false, false);
            }
            // The alignment control reports progress on the activation control's progress bar, so
            // activationControl must be built first.
            configureAlignmentControl = new ConfigureAlignmentControl(mdxConfigControl, activationControl.ProgressBar);
            customConfigurationControl = configureAlignmentControl;
            configureAlignmentControl.UserChangedSettings += configureAlignmentControl_UserChangedSettings;
        }

        /// <summary>
        /// A toggle of the target or object display re-queues target activation and runs the custom
        /// action in the background worker. It does nothing while the settings are absent.
        /// </summary>
        void activationControl_ShowTargetsOrObjectsChanged(object sender, EventArgs e)
        {
            if (mdxConfigControl == null || mdxConfigControl.Settings == null)
                return;
            activateTargets = true;
            RunBGW(ConfigurationActions.DoCustomAction);
        }

        /// <summary>
        /// Key of the sensor whose targets were last switched on. Both custom-action paths use it
        /// to send a targets-off command when the selection moves to another sensor.
        /// </summary>
        private int LastSelectedKey { get; set; }

        /// <summary>
        /// When the page is showing, a new selection goes through HandleVisibilityChange, which
        /// re-sets both flags and starts the target switch and value read for the new sensor.
        /// </summary>
        protected override void SelectedSensorChanged()
        {
            base.SelectedSensorChanged();
            if (this.IsVisible)
                HandleVisibilityChange();
        }

        /// <summary>
        /// Copies the selected sensor's orientation, antenna type and 3D flag into the drawing
        /// entry at its SensorNr, then redraws the lines. If the key is unknown, only UpdateLines
        /// runs. If the drawing entry does not exist yet, the method returns without redrawing.
        /// </summary>
        void configureAlignmentControl_UserChangedSettings(object sender, EventArgs e)
        {
            if (MainSettings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                int sensorNr = MainSettings.SensorSettings[this.SelectedKey].SensorNr;
                if (sensorNr >= ((TargetDrawSettings)MainSettings).SensorDrawing.Count)
                    return; // Yet to be set
                SensorDrawingSettings sds = ((TargetDrawSettings)MainSettings).SensorDrawing[sensorNr];
                if (sds != null)
                {
                    sds.CustomSensorOrientation = MainSettings.SensorSettings[this.SelectedKey].AlignmentSettings.Alignment;
                    sds.SensorBeamType = MainSettings.SensorSettings[this.SelectedKey].AlignmentSettings.AntennaType;
                    // Same rule as in OverwriteSensorAlignmentWithTMCSettings: SensorCalibration
                    // mode always shows the 3D beam.
                    sds.ShowBeamCalc3D = TMCMode == TMCModes.SensorCalibration ? true : MainSettings.SensorSettings[this.SelectedKey].AlignmentSettings.CalcBeam3D;
                    ((TargetDrawSettings)MainSettings).SensorDrawing[sensorNr] = sds;
                }
            }
            UpdateLines();
        }


        protected override void HandleVisibilityChange()
        {
            try
            {
                // Any background work still running is cancelled before the base visibility
                // handling. Exceptions from either step are logged at Info level and swallowed, so
                // the flags below are still set.
                CancelBGW();
                base.HandleVisibilityChange();
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info, false);
            }
            activateTargets = true;
            getAlignmentValues = true;
            // In SensorCalibration mode both flags stay set but no custom action is started here.
            if (TMCMode != TMCModes.SensorCalibration)
                RunBGW(ConfigurationActions.DoCustomAction);
        }

        [Obsolete]
        public override void HandleResponseCustom(Int32 deviceID, Int32 action, Int32 parNr, Single parFloatValue, Int32 parValue)
        {
            // Only a reply for the selected sensor to action 172, parameter 4 is handled; this is
            // the pair the 1G path writes and reads as the orientation ("Al"). The float value
            // becomes the alignment.
            if (deviceID == this.SelectedKey && mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey) && (action == 172 && parNr == 4))
            {
                mdxConfigControl.Settings.SensorSettings[this.SelectedKey].AlignmentSettings.Alignment = parFloatValue;
                configureAlignmentControl.UpdateAlignmentControls();
                UpdateLines();
            }
        }

        /// <summary>
        /// Chooses the exchange path. A null mainSettings or the Gen2 generation runs the 1G
        /// method; any other generation runs the 2G method. The same test is used in the three
        /// dispatchers below.
        /// </summary>
        public override void DoCustomAction()
        {
            if (mainSettings == null || mainSettings.SupportedTrackingGeneration == TMConfiguratorSettings.SupportedTrackingGenerations.Gen2)
                DoCustomAction1G();
            else
                DoCustomAction2G();
        }

        public override Boolean SendToSensor_FillBatch(Int32 sensorKey)
        {
            if (mainSettings == null || mainSettings.SupportedTrackingGeneration == TMConfiguratorSettings.SupportedTrackingGenerations.Gen2)
                return SendToSensor_FillBatch_1G(sensorKey);
            else
                return SendToSensor_FillBatch_2G(sensorKey);
        }

        public override Boolean LoadFromSensor_GetReceivedValues(int sensorKey)
        {
            if (mainSettings == null || mainSettings.SupportedTrackingGeneration == TMConfiguratorSettings.SupportedTrackingGenerations.Gen2)
                return LoadFromSensor_GetReceivedValues_1G(sensorKey);
            else
                return true; // Because we use HandleSensorPositionFrame
        }

        public override Boolean LoadFromSensor_FillBatch(Int32 sensorKey)
        {
            if (mainSettings == null || mainSettings.SupportedTrackingGeneration == TMConfiguratorSettings.SupportedTrackingGenerations.Gen2)
                return LoadFromSensor_FillBatch_1G(sensorKey);
            else
                return LoadFromSensor_FillBatch_2G(sensorKey);
        }

        /// <summary>
        /// The send paths already call base.SaveInSensor between their two batch runs, so a
        /// separate save would repeat it.
        /// </summary>
        public override Boolean SaveInSensor(Int32 sensorKey)
        {
            return true; // nothing to do because automatically done at the end of the send-batch
        }

        /// <summary>
        /// Queues the commands of the 1G custom action. It returns at once if the selected key is
        /// unknown. While visible, it queues targets off for the previously selected sensor and
        /// targets on or off for the selected one, then reads of orientation (172/4) and height
        /// (172/1). While hidden, it queues one targets-off command to ID 255 on the selected
        /// sensor's bus.
        /// </summary>
        private void DoCustomAction1G()
        {
            if (!mainSettings.SensorSettings.ContainsKey(this.SelectedKey))
                return;
            SpecificSensorSettings sensor = MainSettings.SensorSettings[SelectedKey];
            if (this.Visible)
            {
                if (activateTargets)
                {
                    // First deactivate old selected
                    if (this.LastSelectedKey != -1 && this.LastSelectedKey != this.SelectedKey && MainSettings.SensorSettings.ContainsKey(LastSelectedKey))
                        AddParameterToBatch(MainSettings.SensorSettings[LastSelectedKey].BusNr, MainSettings.SensorSettings[LastSelectedKey].SensorID, 0, 18, (Int32)0, false, "TgtOff");
                    AddParameterToBatch(sensor.BusNr, sensor.SensorID, 0, 18, (Int32)(activationControl.ShowTargets ? 1 : 0), false, "TgtOn");
                }
                if (getAlignmentValues)
                {
                    // Reads are queued with placeholder value 0 and the flag true.
                    // OnBatchFininshed later takes the replies through GetReceivedParameterValue.
                    AddParameterToBatch(sensor.BusNr, sensor.SensorID, 172, 4, (Single)0, true, "Al");
                    AddParameterToBatch(sensor.BusNr, sensor.SensorID, 172, 1, (Int32)0, true, "SH");
                    getAlignmentValues = false;
                }
                // Remembered even when activateTargets is false, so the next switch compares
                // against the current selection.
                this.LastSelectedKey = this.SelectedKey;
            }
            else
                AddParameterToBatch(sensor.BusNr, 255, 0, 18, (Int32)0, false, "TgtOff");
        }

        /// <summary>
        /// After the base handling, reads the replies of a finished custom-action batch. This runs
        /// for Gen2 whenever mainSettings is set, and otherwise only when mainSettings is null and
        /// getAlignmentValues is still set. It waits 100 ms, clears the targets and creates missing
        /// alignment settings. Then it applies orientation and height, each only if its reply
        /// arrived.
        /// </summary>
        public override void OnBatchFininshed(Int32 sensorKey, ConfigurationActions configAction)
        {
            base.OnBatchFininshed(sensorKey, configAction);
            if (configAction == ConfigurationActions.DoCustomAction && ((getAlignmentValues && mainSettings == null) || (mainSettings != null && mainSettings.SupportedTrackingGeneration == TMConfiguratorSettings.SupportedTrackingGenerations.Gen2)))
            {
                Thread.Sleep(100);
                mdxConfigControl.ClearTargets();
                if (mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey))
                {
                    SpecificSensorSettings sensorSettings = mdxConfigControl.Settings.SensorSettings[sensorKey];
                    if (sensorSettings.AlignmentSettings == null)
                        sensorSettings.AlignmentSettings = new AlignmentSettingsPerSensor();
                    AlignmentSettingsPerSensor sensorAlSs = sensorSettings.AlignmentSettings;
                    // returnValue is one shared field, so each reply is used right after its read
                    // and before the next read overwrites it.
                    if (GetReceivedParameterValue(sensorKey, 172, 4, ref returnValue))
                    {
                        sensorAlSs.Alignment = (Single)returnValue;
                        configureAlignmentControl.UpdateAlignmentControls();
                        mdxConfigControl.UpdateSensorAlignment(sensorSettings.SensorNr, sensorAlSs.Alignment);
                    }
                    if (GetReceivedParameterValue(sensorKey, 172, 1, ref returnValue))
                    {
                        // Height arrives as an integer and is mirrored into the float
                        // SensorHeightF that the view and the 2G path use.
                        sensorAlSs.SensorHeight = (Int32)returnValue;
                        sensorAlSs.SensorHeightF = sensorAlSs.SensorHeight;
                        configureAlignmentControl.UpdateSensorHeightControls();
                        mdxConfigControl.UpdateSensorHeightAndElevation(sensorSettings.SensorNr, sensorAlSs.SensorHeightF, sensorAlSs.Elevation, sensorAlSs.Roll);
                    }
                }
                UpdateLines();
                getAlignmentValues = false;
            }
        }

        /// <summary>
        /// Queues orientation and integer height writes plus a broadcast targets-off. Inside an
        /// active sensor batch it returns there, and the outer batch does the sending. Otherwise it
        /// runs the batch, saves, runs the batch again and waits. It then queues targets on again
        /// without starting that batch, and clears this sensor's targets in the view. It returns
        /// false only for an unknown key.
        /// </summary>
        private Boolean SendToSensor_FillBatch_1G(Int32 sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            SpecificSensorSettings sensor = MainSettings.SensorSettings[sensorKey];
            AddParameterToBatch(sensor.BusNr, sensor.SensorID, 172, 4, sensor.AlignmentSettings.Alignment, false, "Al");
            AddParameterToBatch(sensor.BusNr, sensor.SensorID, 172, 1, sensor.AlignmentSettings.SensorHeight, false, "SH");
            AddParameterToBatch(sensor.BusNr, 255, 0, 18, (Int32)0, false, "TgtOff"); // deactivate targets temporary because of the save in Sensor.

            // With sensorBatchActive, the save, the wait and the target reactivation below are all
            // skipped.
            if (sensorBatchActive)
            {
                return true;
            }
            StartAndWaitForBatch();
            // The save is placed between two batch runs, so it goes out only after the writes
            // above have been sent.
            base.SaveInSensor(sensorKey);
            StartAndWaitForBatch();

            // ab here changes are made to the sensor, so wait some time before the next data is sent to the sensor
            HelperMethods.Instance.RealTimeWait(250000);
            AddParameterToBatch(sensor.BusNr, sensor.SensorID, 0, 18, (Int32)(activationControl.ShowTargets ? 1 : 0), false, "TgtOn"); // reactivate targets only once after a sucsessful save of the alignment in the sensor.
            mdxConfigControl.ClearTargets(sensor.SensorID);
            return true;
        }

        /// <summary>
        /// Applies the replies in order and stops at the first missing one. If the orientation
        /// arrived but the height did not, the orientation is already stored and pushed to the
        /// view, yet the result is false.
        /// </summary>
        private Boolean LoadFromSensor_GetReceivedValues_1G(Int32 sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            if (!GetReceivedParameterValue(sensorKey, 172, 4, ref returnValue))
                return false;
            mdxConfigControl.Settings.SensorSettings[sensorKey].AlignmentSettings.Alignment = (Single)returnValue;
            mdxConfigControl.UpdateSensorAlignment(mdxConfigControl.Settings.SensorSettings[sensorKey].SensorNr, mdxConfigControl.Settings.SensorSettings[sensorKey].AlignmentSettings.Alignment);
            if (!GetReceivedParameterValue(sensorKey, 172, 1, ref returnValue))
                return false;
            // Unlike OnBatchFininshed, this path stores the height without updating the view's
            // height display.
            mdxConfigControl.Settings.SensorSettings[sensorKey].AlignmentSettings.SensorHeight = (Int32)returnValue;
            mdxConfigControl.Settings.SensorSettings[sensorKey].AlignmentSettings.SensorHeightF = (Single)mdxConfigControl.Settings.SensorSettings[sensorKey].AlignmentSettings.SensorHeight;
            return true;
        }

        /// <summary>
        /// Queues the same two reads as the 1G custom action; LoadFromSensor_GetReceivedValues_1G
        /// consumes their replies.
        /// </summary>
        private Boolean LoadFromSensor_FillBatch_1G(Int32 sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            SpecificSensorSettings sensor = MainSettings.SensorSettings[sensorKey];
            AddParameterToBatch(sensor.BusNr, sensor.SensorID, 172, 4, (Single)0, true, "Al");
            AddParameterToBatch(sensor.BusNr, sensor.SensorID, 172, 1, (Int32)0, true, "SH");
            return true;
        }

        /// <summary>
        /// Same flow as SendToSensor_FillBatch_1G, but first it starts the position output. The
        /// values then go as six position changes: orientation, float height, elevation, roll, and
        /// X and Y always sent as 0.
        /// </summary>
        private Boolean SendToSensor_FillBatch_2G(Int32 sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            SpecificSensorSettings sensor = MainSettings.SensorSettings[sensorKey];
            #region Sending
            // A false return, from an unknown key or a non-integer query reply, is ignored, and
            // the position changes are still queued.
            StartPositionWPSOutput(sensorKey);

            AddPositionChangeToBatch(sensor.BusNr, sensor.SensorID, SensorPositionSetupValues.XYOri, sensor.AlignmentSettings.Alignment, false, "Al");
            AddPositionChangeToBatch(sensor.BusNr, sensor.SensorID, SensorPositionSetupValues.ZPosGround, sensor.AlignmentSettings.SensorHeightF, false, "SH");
            AddPositionChangeToBatch(sensor.BusNr, sensor.SensorID, SensorPositionSetupValues.XPos, (Single)0, false, "X"); // doesn't correspond to MagViewer but no UI control
            AddPositionChangeToBatch(sensor.BusNr, sensor.SensorID, SensorPositionSetupValues.YPos, (Single)0, false, "Y"); // doesn't correspond to MagViewer but no UI control
            AddPositionChangeToBatch(sensor.BusNr, sensor.SensorID, SensorPositionSetupValues.XZOri, sensor.AlignmentSettings.Elevation, false, "El");
            AddPositionChangeToBatch(sensor.BusNr, sensor.SensorID, SensorPositionSetupValues.YZOri, sensor.AlignmentSettings.Roll, false, "Roll");

            AddParameterToBatch(sensor.BusNr, 255, 0, 18, (Int32)0, false, "TgtOff"); // deactivate targets temporary because of the save in Sensor.

            if (sensorBatchActive)
            {
                return true;
            }
            StartAndWaitForBatch();
            base.SaveInSensor(sensorKey);
            StartAndWaitForBatch();

            // ab here changes are made to the sensor, so wait some time before the next data is sent to the sensor
            HelperMethods.Instance.RealTimeWait(250000);
            AddParameterToBatch(sensor.BusNr, sensor.SensorID, 0, 18, (Int32)(activationControl.ShowTargets ? 1 : 0), false, "TgtOn"); // reactivate targets only once after a sucsessful save of the alignment in the sensor.
            mdxConfigControl.ClearTargets(sensor.SensorID);
            return true;
            #endregion
        }

        /// <summary>
        /// Gen2 exchange. Like 1G, it switches off the sensor that was selected before; unlike 1G,
        /// it clears activateTargets once handled.
        /// </summary>
        private void DoCustomAction2G()
        {
            // Unlike the 1G path, each sensor lookup here is checked separately, so an unknown
            // selected key skips only the commands that need it.
            if (this.Visible)
            {
                if (activateTargets)
                {
                    // First deactivate old selected
                    if (this.LastSelectedKey != -1 && this.LastSelectedKey != this.SelectedKey && MainSettings.SensorSettings.ContainsKey(LastSelectedKey))
                        AddParameterToBatch(MainSettings.SensorSettings[LastSelectedKey].BusNr, MainSettings.SensorSettings[LastSelectedKey].SensorID, 0, 18, (Int32)0, false, "TgtOff");
                    if (MainSettings.SensorSettings.ContainsKey(SelectedKey))
                        AddParameterToBatch(MainSettings.SensorSettings[SelectedKey].BusNr, MainSettings.SensorSettings[SelectedKey].SensorID, 0, 18, (Int32)(activationControl.ShowTargets ? 1 : 0), false, "TgtOn");
                    activateTargets = false;
                }
                if (getAlignmentValues)
                {
                    // The position values are not read here. They arrive in later frames that
                    // HandleSensorPositionFrame processes.
                    StartPositionWPSOutput(this.SelectedKey);
                    getAlignmentValues = false;
                }
                this.LastSelectedKey = this.SelectedKey;
            }
            else
            {
                // While hidden, only the selected sensor's own ID is switched off, unlike the 1G
                // path's command to ID 255.
                if (MainSettings.SensorSettings.ContainsKey(SelectedKey))
                    AddParameterToBatch(MainSettings.SensorSettings[this.SelectedKey].BusNr, MainSettings.SensorSettings[this.SelectedKey].SensorID, 0, 18, (Int32)0, false, "TgtOff");
            }
        }

        /// <summary>
        /// Sends a blocking query of parameter 40 and queues it back with bit 0x200 added, keeping
        /// the other bits (for example 0x05 becomes 0x205). It then queues parameter 42 set to 2
        /// through the output-start call. It returns false for an unknown key or a non-integer
        /// reply, and queues nothing then.
        /// </summary>
        Boolean StartPositionWPSOutput(Int32 sensorKey)
        {
            if (!MainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            SpecificSensorSettings sensor = MainSettings.SensorSettings[sensorKey];
            SendSingleQuery(sensor.BusNr, sensor.SensorID, 0, 40, (Int32)0, true, "Get Active WP", ref returnValue);
            if (!(returnValue is Int32))
                return false;
            Int32 data = (Int32)returnValue;
            AddParameterToBatch(sensor.BusNr, sensor.SensorID, 0, 40, (data | 0x00000200), false, "Activate WP");
            AddStartWPSOutputParameterToBatch(sensor.BusNr, sensor.SensorID, 0, 42, (Int32)2);
            return true;
        }

        /// <summary>
        /// Takes one position frame, maps its network ID to a configured sensor, and stores the
        /// orientation, elevation, roll and signed height it carries. Each value is reported to
        /// parameterBatchHelper. Missing signals leave the stored values as they are. Once all
        /// positions are set, it updates the view and reports parameter 42 as received, matching
        /// the value 2 that StartPositionWPSOutput queued.
        /// </summary>
        public void HandleSensorPositionFrame(Sensor sensor)
        {
            if (sensor == null || sensor.ControlSignals == null)
                return;
           
            
            // A missing ID signal becomes -1, which the check below treats as not yet updated.
            Int32 sensorNumber = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u4_SensorNetwork_ID") ?? -1);
            if (0 > sensorNumber)
                return; // Not updated
            Int32 controlID = GetDeviceNrReception(sensorNumber, sensor.BusNr);
            if (controlID == -1 || !mainSettings.SensorSettings.ContainsKey(controlID))
                return;

            AlignmentSettingsPerSensor sensorAlgSettings = MainSettings.SensorSettings[controlID].AlignmentSettings;
            SensorNetworkSettingsPerSensor sensorSetnSettings = MainSettings.SensorSettings[controlID].SensorNetworkSettings;
            Single zPosF = 0;
            Int32 zPosSign = 0;
            Object val = InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Setup_xy_rotation");
            if (val != null)
            {
                sensorAlgSettings.Alignment = Convert.ToSingle(val);
                // Angles above 180 are mapped into the negative range: a received 350 becomes -1 ×
                // (360 − 350) = -10.
                if (sensorAlgSettings.Alignment > 180)
                    sensorAlgSettings.Alignment = -1f * (360f - sensorAlgSettings.Alignment);
                // Each angle is reported twice, once as the signed value and once after
                // NormalizedAngle conversion.
                parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.XYOri, sensorAlgSettings.Alignment);
                parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.XYOri, (Single)(new NormalizedAngle((double)sensorAlgSettings.Alignment)).Deg);
                // Only the orientation updates the view right away; elevation and roll reach it
                // with the height once all positions are set.
                mdxConfigControl.UpdateSensorAlignment(MainSettings.SensorSettings[controlID].SensorNr, sensorAlgSettings.Alignment);
            }
            val = InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Setup_xz_rotation");
            if (val != null)
            {
                sensorAlgSettings.Elevation = Convert.ToSingle(val);
                if (sensorAlgSettings.Elevation > 180)
                    sensorAlgSettings.Elevation = -1f * (360f - sensorAlgSettings.Elevation);
                parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.XZOri, sensorAlgSettings.Elevation);
                parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.XZOri, (Single)(new NormalizedAngle((double)sensorAlgSettings.Elevation)).Deg);
            }
            val = InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Setup_yz_rotation");
            if (val != null)
            {
                sensorAlgSettings.Roll = Convert.ToSingle(val);
                if (sensorAlgSettings.Roll > 180)
                    sensorAlgSettings.Roll = -1f * (360f - sensorAlgSettings.Roll);
                parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.YZOri, sensorAlgSettings.Roll);
                parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.YZOri, (Single)(new NormalizedAngle((double)sensorAlgSettings.Roll)).Deg);
            }
            // X and Y are always reported as 0, matching the zeros the 2G send path writes.
            parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.XPos, 0);
            parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.YPos, 0);
            val = InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Setup_z_pos");
            if (val != null)
            {
                zPosF = Convert.ToSingle(val);
                val = InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Setup_z_pos_sign");
                // The height is stored only when its sign signal is also present. A sign of 1
                // negates it: z 2.5 with sign 1 gives -2.5, and any other sign keeps 2.5.
                if (val != null)
                {
                    zPosSign = Convert.ToInt32(val);
                    sensorAlgSettings.SensorHeightF = zPosSign == 1 ? 0 - zPosF : zPosF;
                    parameterBatchHelper.PositionReceived(sensor.BusNr, sensorNumber, SensorPositionSetupValues.ZPosGround, sensorAlgSettings.SensorHeightF);
                }
            }
            if (parameterBatchHelper.AllPositionsSet)
            {
                mdxConfigControl.UpdateSensorHeightAndElevation(MainSettings.SensorSettings[controlID].SensorNr, sensorAlgSettings.SensorHeightF, sensorAlgSettings.Elevation, sensorAlgSettings.Roll);
                parameterBatchHelper.ParameterReceived(sensor.BusNr, sensorNumber, 0, 42, 2, 2, 2f, 1);
            }
        }

        /// <summary>
        /// The 2G load only starts the position output. The values arrive through
        /// HandleSensorPositionFrame, which is why LoadFromSensor_GetReceivedValues returns true
        /// for this generation.
        /// </summary>
        Boolean LoadFromSensor_FillBatch_2G(Int32 sensorKey)
        {
            return StartPositionWPSOutput(sensorKey);
        }

        #endregion


        /// <summary>
        /// Delegates to configureAlignmentControl, so it needs InitControls to have created that
        /// control.
        /// </summary>
        public void ReleaseObjects()
        {
            configureAlignmentControl.ReleaseObjects();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes both handlers so that the child controls no longer call into this
                // instance once it is disposed.
                if (activationControl != null)
                {
                    activationControl.ShowTargetsOrObjectsChanged -= activationControl_ShowTargetsOrObjectsChanged;
                }
                if (configureAlignmentControl != null)
                {
                    configureAlignmentControl.UserChangedSettings -= configureAlignmentControl_UserChangedSettings;
                }
                // Drops the base class's reference to the alignment control before the base
                // dispose runs.
                customConfigurationControl = null;
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
