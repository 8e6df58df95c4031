/*
 * Provides a generic base panel that stacks an activation control, a send/save/load control and a
 * sensor-type-specific configuration control top-down, and runs sensor communication on one reused
 * BackgroundWorker. A button click picks a ConfigurationActions value, RunBGW packs it into
 * BGWArguments, and bgw_DoWork drives parameterBatchHelper through staged fill-and-run batches by
 * calling abstract and virtual hooks that a subclass supplies. Received values come back through
 * GetReceivedParameterValue, and bgw_RunWorkerCompleted re-enables controls and shows OK or
 * Failed. UpdateLines turns each sensor's local lines and strings into global coordinates for the
 * MDX control, while SelectedKey, MainSettings and TMCMode are state that most steps read.
 */
using SmartFrame.Modules.DataPro.Commander;
using static SmartFrame.Modules.View.SMSCommand.CommandUtil;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using DalraVio.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    /// <summary>
    /// Base panel combining the activation, the send/save and the configuration controls of a sensor.
    /// </summary>
    ///
    public abstract class ConfigureControlsFLP<T> : FlowLayoutPanel, IConfigureControlsFLP where T : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Key into MainSettings.SensorSettings of the sensor being configured; -1 means none is
        /// selected, which the SelectedKey setter uses to disable the activate button.
        /// </summary>
        private int selectedKey;

        /// <summary>
        /// Sets a value indicating the unit in which the distances and sizes are shown.
        /// </summary>
        public TMConfiguratorSettings.UnitsOfLength UnitOfLength
        {
            // Write-only: the value is forwarded to the configuration control and not stored here,
            // so setting it while that control is null has no effect.
            set
            {
                if (this.customConfigurationControl != null)
                {
                    this.customConfigurationControl.UnitOfLength = value;
                }
            }
        }
        /// <summary>
        /// Main-Configurator settings for manipulating.
        /// </summary>
        public TMConfiguratorSettings MainSettings
        {
            get { return mainSettings; }
            set
            {
                // Unhooking the old instance first stops it from calling into this panel after
                // replacement, and means assigning the same instance again leaves exactly one
                // subscription per event.
                if (mainSettings != null)  // actual "mainSettings" is replaced => remove old
                {
                    mainSettings.PreSensorRemoved -= OnPreSensorRemoved;
                    mainSettings.SensorRemoved -= OnSensorRemoved;
                }
                mainSettings = value;
                if (value != null)  //new "mainSettings" is assigned => add new
                {
                    mainSettings.PreSensorRemoved += OnPreSensorRemoved;
                    mainSettings.SensorRemoved += OnSensorRemoved;

                    // HandleMainSettings runs only for a non-null value, so assigning null (as
                    // Dispose does) just detaches the removal handlers.
                    HandleMainSettings();
                }
            }
        }

        public int SelectedKey
        {
            get
            {
                return selectedKey;
            }
            set
            {
                selectedKey = value;
                // The configuration control receives the new key before the name lookup and
                // SelectedSensorChanged run, so those steps already see the new selection there.
                this.customConfigurationControl.SelectedKey = value;
                // A key of -1 means no sensor is selected, so activation stays impossible until a
                // real key is set.
                this.activationControl.btnActivate.Enabled = value != -1;

                string selectedName = this.GetSelectedSensorName(this.selectedKey);
                // The base GetSelectedSensorName returns an empty string, so the shown name stays
                // unchanged unless a subclass overrides the lookup.
                if(!string.IsNullOrWhiteSpace(selectedName))
                    this.activationControl.SetSelectedSensorName(selectedName);

                // Runs last so co-processor settings, bird view, controls and lines refresh for
                // the key just stored.
                this.SelectedSensorChanged();
            }
        }

        /// <summary>
        /// Hook for subclasses to map a key to a display name; an empty or whitespace result leaves
        /// the name shown in the activation control untouched.
        /// </summary>
        protected virtual string GetSelectedSensorName(int Key)
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty in the base class and not called anywhere in this panel, so any effect comes from
        /// overrides and their callers.
        /// </summary>
        public virtual void OverwriteSensorWithTMCSettings()
        {
        }
        /// <summary>
        /// Called from the MainSettings setter for each non-null assignment; the base step passes
        /// the settings on to the activation control, and overrides can add work around it.
        /// </summary>
        protected virtual void HandleMainSettings()
        {
            this.activationControl.MainSettings = MainSettings;
        }

        /// <summary>
        /// Returns a reference to the integrated settings- save-/ load- and query- singals from/ to sensors control.
        /// </summary>
        public SetnSaveToSensorControl SetSaveSensorControl { get { return this.setSaveToSensorControl; } }

        #region Vars

        /// <summary>
        /// Contains common settings for the display and the interaction with MDX-model.
        /// </summary>
        protected TMConfiguratorSettings mainSettings;

        /// <summary>
        /// Activates the interaction with the sensor by frequently sending query signals to the sensor.
        /// </summary>
        protected ActivationControl activationControl;

        /// <summary>
        /// Sets integrated buttons to send and save settings in sensor as well as to load settings from sensor.
        /// </summary>
        protected SetnSaveToSensorControl setSaveToSensorControl;

        /// <summary>
        /// Generic type for the different configuration controls.
        /// </summary>
        protected CustomConfigurationControlBase<T> customConfigurationControl;

        /// <summary>
        /// Reference to created control for displaying the differen configuration settings.
        /// </summary>
        protected MDXTMConfiguratorControl mdxConfigControl;

        /// <summary>
        /// Helper which sends and receives data from sensors.
        /// </summary>
        protected ParameterBatchHelper parameterBatchHelper;

        /// <summary>
        /// Background info, if the specified bird view was activated for a sensor
        /// </summary>
        private bool sensorSpecificBirdViewActive;

        /// <summary>
        /// Amount of sensor currently communicated with simultaneously via CAN-Bus (if 
        /// the amount of sensors is more than one, the controls won't change the selected sensor's 
        /// bird view automatically)
        /// </summary>
        private int numberOfSensorsOnSelectedSensorBus = 0;

        /// <summary>
        /// Activation was not enough when configured for specific sensor if Monitoring 
        /// is not active. In this case we activate it on activation and deactivate it on 
        /// deactivation - just like that
        /// </summary>
        private bool stopMonitoringAtDeactivateAction = false;

        /// <summary>
        /// Stores actual mode of TMConfigurator.
        /// </summary>
        private TMCModes tmcMode;

        /// <summary>
        /// Indicates if a sensor batch is currently active to avoid changing into sensors by other controls or program interactions.
        /// </summary>
        protected bool sensorBatchActive;

        /// <summary>
        /// Helper to start background work.
        /// </summary>
        protected BackgroundWorker bgw = new BackgroundWorker();

        /// <summary>
        /// List to visualize text collected in background work.
        /// </summary>
        protected List<String2D> stringList = new List<String2D>();

        /// <summary>
        /// List to visualize lines collected in background work.
        /// </summary>
        protected List<Line2D> lineList = new List<Line2D>();

        /// <summary>
        /// Holds the last parameter value received from a sensor.
        /// </summary>
        protected object returnValue = 0;

        /// <summary>
        /// Container created by InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion Vars
    
        #region Public Methods
    
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigureControlsFLP(ParameterBatchHelper parameterBatchHelper, MDXTMConfiguratorControl mdxConfigControl)
        {
            this.InitializeComponent();
            // Wires DoWork, ProgressChanged and RunWorkerCompleted once; the same worker serves
            // every action, which is why RunBGW has to wait while it is busy.
            this.InitializeBGW();

            this.parameterBatchHelper = parameterBatchHelper;

            // Grow-and-shrink auto sizing with a top-down, non-wrapping flow stacks the three
            // controls vertically and fits the panel to them; CheckSize later caps this with
            // MaximumSize so AutoScroll can show a scroll bar.
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            this.WrapContents = false;
            this.FlowDirection = FlowDirection.TopDown;
            this.Padding = new Padding(3,0,0,0);
            this.AutoScroll = true;

            this.mdxConfigControl = mdxConfigControl;
            // InitControls is where the subclass assigns activationControl, setSaveToSensorControl
            // and customConfigurationControl; each block below skips a null field, so wiring and
            // layout only touch controls that were created.
            this.InitControls(mdxConfigControl);
            this.LocalizeControls();

            // Added first so it sits at the top of the flow; its fresh ActivationControlSettings
            // is what UpdateLines consults for ShowHelpLines.
            if (this.activationControl != null)
            {
                this.activationControl.ActivationButtonClicked += activationControl_ActivationButtonClicked;
                this.activationControl.DeactivationButtonClicked += activationControl_DeactivationButtonClicked;
                this.activationControl.ShowHelpLinesClicked += activationControl_ShowHelpLinesClicked;
                this.activationControl.Settings = new ActivationControlSettings();
                this.activationControl.Margin = new Padding(activationControl.Margin.Left, 0, activationControl.Margin.Right, 0);
                this.Controls.Add(this.activationControl);
            }
            if (this.setSaveToSensorControl != null)
            {
                this.setSaveToSensorControl.SendToSensorClicked += setSaveToSensorControl_SendToSensorClicked;
                this.setSaveToSensorControl.SaveInSensorClicked += setSaveToSensorControl_SaveInSensorClicked;
                this.setSaveToSensorControl.LoadFromSensorClicked += setSaveToSensorControl_LoadFromSensorClicked;
                this.setSaveToSensorControl.CancelClicked += setSaveToSensorControl_CancelClicked;
                // Disabled until an Activate run completes, when bgw_RunWorkerCompleted enables
                // it; the deactivation handler disables it again.
                this.setSaveToSensorControl.Enabled = false;
                this.setSaveToSensorControl.Margin = new Padding(setSaveToSensorControl.Margin.Left, 0, setSaveToSensorControl.Margin.Right, 0);
                this.Controls.Add(this.setSaveToSensorControl);
            }
            if (this.customConfigurationControl != null)
            {
                this.Controls.Add(this.customConfigurationControl);
                // Also disabled until activation; its UpdateDrawingNeeded event makes edits redraw
                // through UpdateLines.
                this.customConfigurationControl.Enabled = false;
                this.customConfigurationControl.UpdateDrawingNeeded += customConfigurationControl_UpdateDrawingNeeded;

                this.customConfigurationControl.Margin = new Padding(customConfigurationControl.Margin.Left, 0, customConfigurationControl.Margin.Right, 0);
            }

            // get settings reference and process import
            this.mainSettings = this.mdxConfigControl.Settings;
            // The field was assigned directly above, not through MainSettings, so the sensor
            // removal events are not subscribed here. HandleSettingsImport dereferences
            // customConfigurationControl, so InitControls has to have created it.
            this.HandleSettingsImport(this.mainSettings);

            // Sensor moves in the MDX view rebuild the lines, since every line is placed relative
            // to its sensor's position and angle.
            this.mdxConfigControl.SensorPositionChanged += mdxConfigControl_SensorPositionChanged;
        }

        /// <summary>
        /// Creates the activation, send/save and configuration controls.
        /// </summary>
        public abstract void InitControls(MDXTMConfiguratorControl mdxConfigControl);

        /// <summary>
        /// Fills the batch with the parameters to send to the sensor.
        /// </summary>
        public abstract bool SendToSensor_FillBatch(int sensorKey);

        /// <summary>
        /// Fills the batch with the parameters to query from the sensor.
        /// </summary>
        public abstract bool LoadFromSensor_FillBatch(int sensorKey);

        /// <summary>
        /// Takes over the values received from the sensor.
        /// </summary>
        public abstract bool LoadFromSensor_GetReceivedValues(int sensorKey);

        /// <summary>
        /// Localizes each created control; the constructor calls it right after InitControls, and
        /// overrides can extend it.
        /// </summary>
        public virtual void LocalizeControls()
        {
            if (this.activationControl != null)
            {
                HelperMethods.Instance.LocalizeControl(this.activationControl);
            }
            if (this.setSaveToSensorControl != null)
            {
                HelperMethods.Instance.LocalizeControl(this.setSaveToSensorControl);
            }
            if (this.customConfigurationControl != null)
            {
                HelperMethods.Instance.LocalizeControl(this.customConfigurationControl);
            }
        }

        /// <summary>
        /// Rebuilds all lines and strings for every sensor, not only the one whose drawing changed.
        /// </summary>
        void customConfigurationControl_UpdateDrawingNeeded(object sender, System.EventArgs e)
        {
            this.UpdateLines();
        }

        /// <summary>
        /// Adjust the controls, when new settings where imported
        /// </summary>
        /// <param name="settings">Settings which where imported in the panel</param>
        public virtual void HandleSettingsImport(TMConfiguratorSettings settings)
        {
            // The base version replaces the field (not the property, so event wiring is unchanged)
            // and gives the configuration control the MDX control it draws into.
            this.mainSettings = settings;
            this.customConfigurationControl.MDXConfigControl = this.mdxConfigControl;
        }

        /// <summary>
        /// Updates all controls of the configuration control.
        /// </summary>
        public void UpdateControls()
        {
            // Also called after a TMCMode change so the visible inputs follow the new mode.
            this.customConfigurationControl.UpdateAllControls();
        }

        /// <summary>
        /// Empty hook; the base panel shows no co-processor settings of its own.
        /// </summary>
        public virtual void ShowOrHideCoProcessorSettings(bool show)
        {
        }

        /// <summary>
        /// Whenever main settings are visualized (e.g. Antenna Lobe in BF) update the lines. 
        /// </summary>
        void mdxConfigControl_SensorPositionChanged(object sender, System.EventArgs e)
        {
            UpdateLines();
        }
        /// <summary>
        /// Toggling help lines only decides whether the help block in UpdateLines runs, so a full
        /// rebuild covers it.
        /// </summary>
        void activationControl_ShowHelpLinesClicked(object sender, EventArgs e)
        {
            UpdateLines();
        }

        /// <summary>
        /// Hook that runs after the member lists are cleared and before any sensor's lines are
        /// gathered, so an override can prepare state for the pass.
        /// </summary>
        protected virtual void PreUpdateLines()
        {
        }

        /// <summary>
        /// Recalculates the lines and strings of all sensors and passes them to the MDX control.
        /// </summary>
        public void UpdateLines()
        {
            // Without the MDX control or settings there is nowhere to draw and no sensors to
            // iterate, so the previously drawn lists stay as they are.
            if (this.mdxConfigControl == null || this.MainSettings == null)
                return;
            
            // recalculate all lines and strings
            this.lineList.Clear();
            this.stringList.Clear();

            // Scratch lists passed by ref to the configuration control for each sensor; the
            // RecalculateAndAdd helpers move their contents into the member lists and clear them,
            // so each sensor starts from empty scratch lists.
            List<Line2D> tempLineList = new List<Line2D>();
            List<String2D> tempStringList = new List<String2D>();
            this.PreUpdateLines();

            foreach (SpecificSensorSettings sensor in this.MainSettings.SensorSettings.Values)
            {
                // The custom control fills sensor-relative coordinates looked up by sensor.Key,
                // while the helpers rotate and shift them using the MDX position stored under
                // sensor.SensorNr.
                this.customConfigurationControl.UpdateLinesAndStringCustom(ref tempLineList, ref tempStringList, sensor.Key);
                RecalculateAndAddLineList(sensor.SensorNr, tempLineList);
                RecalculateAndAddStringList(sensor.SensorNr, tempStringList);
            }

            // Help lines are drawn only when the activation settings ask for them and the
            // configuration control is currently enabled.
            if (this.activationControl.Settings != null && this.activationControl.Settings.ShowHelpLines 
                && this.customConfigurationControl.Enabled)
            {
                this.customConfigurationControl.UpdateHelpLinesAndStringsCustom(ref tempLineList, ref tempStringList);
                // Help geometry belongs to the selected sensor; with no valid selection the
                // gathered help items stay in the scratch lists and are dropped with them.
                if (this.MainSettings.SensorSettings.ContainsKey(this.SelectedKey))
                {
                    RecalculateAndAddLineList(this.MainSettings.SensorSettings[this.SelectedKey].SensorNr,
                                              tempLineList);
                    RecalculateAndAddStringList(this.MainSettings.SensorSettings[this.SelectedKey].SensorNr,
                                                tempStringList);
                }
                // Places the help target sensor onto the selected sensor; it returns without
                // changes when no sensor is selected.
                this.UpdateHelpTargetSensor();
            }
            // This panel is passed as the owner of the lines and strings, and Invalidate then
            // requests a repaint of the MDX control.
            mdxConfigControl.UpdateLines(this, this.lineList);
            mdxConfigControl.UpdateStrings(this, this.stringList);
            this.mdxConfigControl.Invalidate();
        }

        /// <summary>
        /// Only StartPoint is moved, since a string has a single anchor; unlike lines, no sensor
        /// angle is added to it.
        /// </summary>
        void RecalculateAndAddStringList(int sensorID, List<String2D> tempStringList)
        {
            foreach (String2D String2D in tempStringList)
            {
                String2D.StartPoint = this.RecalculatePoint(sensorID, String2D.StartPoint);
            }
            this.stringList.AddRange(tempStringList);
            tempStringList.Clear();
        }

        /// <summary>
        /// Walks the MDX sensor positions in enumeration order and stops at the first whose sensor
        /// is not active; currentID stays -1, so every non-negative key passes the comparison and,
        /// when all are active, the last one seen is used. That position is then moved onto the
        /// selected sensor.
        /// </summary>
        private void UpdateHelpTargetSensor()
        {
            SensorPosition helpSensor = null;
            int currentID = -1;
            int helpID = -1;
            foreach (int id in this.mdxConfigControl.SensorPositions.Keys)
            {
                if (currentID < id)
                {
                    helpSensor = this.mdxConfigControl.SensorPositions[id];
                    helpID = id;
                    if (!this.mdxConfigControl.isActiveSensor(id))
                        break;
                }
            }
            // Nothing happens when no position was found or no sensor is selected, because the
            // selected sensor's placement is the source of the copy.
            if (helpSensor == null || !this.MainSettings.SensorSettings.ContainsKey(this.SelectedKey))
                return;

            // The helper takes the selected sensor's angle and X/Y position with Z forced to 0, so
            // its targets line up with that sensor's view.
            helpSensor.XOffsetAngle = this.mdxConfigControl.SensorPositions[this.MainSettings.SensorSettings[this.SelectedKey].SensorNr].XOffsetAngle;
            helpSensor.Position = new Vector3(this.mdxConfigControl.SensorPositions[this.MainSettings.SensorSettings[this.SelectedKey].SensorNr].Position.X,
                                              this.mdxConfigControl.SensorPositions[this.MainSettings.SensorSettings[this.SelectedKey].SensorNr].Position.Y,
                                              0);

            // Walks the targets from the end; each translation is treated as sensor-local and
            // mapped to global coordinates with the same rotation and shift the lines get.
            for (int index = helpSensor.TargetsToDraw.Count - 1; index >= 0; index--)
            {
                PointF translation = new PointF(helpSensor.TargetsToDraw[index].Translation.X, helpSensor.TargetsToDraw[index].Translation.Y);
                translation = this.RecalculatePoint(this.MainSettings.SensorSettings[this.SelectedKey].SensorNr, translation);
                helpSensor.TargetsToDraw[index].Translation = new Vector3(translation.X, translation.Y, 0);

                // Example: ScalingY 2 and ScalingX 1 give a factor of 2, so a target 0.5 wide
                // becomes 1.0 wide while its Y and Z dimensions stay.
                float scaleFactor = this.mainSettings.ScalingY/this.mainSettings.ScalingX;
                helpSensor.TargetsToDraw[index].Dimensions = new Vector3(helpSensor.TargetsToDraw[index].Dimensions.X*scaleFactor, helpSensor.TargetsToDraw[index].Dimensions.Y, helpSensor.TargetsToDraw[index].Dimensions.Z);

                // Only active targets are projected, and only when ProjectObjects is set; the map
                // entry is filed under helpID, the helper position's key.
                if (this.mainSettings != null && this.mainSettings.ProjectObjects && helpSensor.TargetsToDraw[index].IsActive)
                {
                    this.mdxConfigControl.AddTargetToMap(helpID, helpSensor.TargetsToDraw[index].Translation,
                                                         helpSensor.TargetsToDraw[index].Dimensions,
                                                         helpSensor.TargetsToDraw[index].Color);
                }
            }
        }

        /// <summary>
        /// Each line is moved to global coordinates and tagged with its sensor ID, and its arc
        /// start angle gets XOffsetAngle added while the points are rotated with XOffsetAngleRad,
        /// so arcs turn along with the rest.
        /// </summary>
        private void RecalculateAndAddLineList(int sensorID, List<Line2D> tempLineList)
        {
            foreach (Line2D line in tempLineList)
            {
                line.StartPoint = this.RecalculatePoint(sensorID, line.StartPoint);
                line.EndPoint = this.RecalculatePoint(sensorID, line.EndPoint);
                line.SensorID = sensorID;

                // For an unknown sensor RecalculatePoint leaves the points as they are and no
                // angle is added, but SensorID is still set.
                if (this.mdxConfigControl.isValidSensorPosition(sensorID))
                {
                    line.StartAngleOfArc += (float) this.mdxConfigControl.SensorPositions[sensorID].XOffsetAngle;
                }
            }
            this.lineList.AddRange(tempLineList);
            tempLineList.Clear();
        }

        /// <summary>
        /// move sensor-specific position to global-sensor position
        /// </summary>
        /// <param name="sensorID">The sensor whose position and angle are applied.</param>
        /// <param name="pointF">The sensor-specific point.</param>
        private PointF RecalculatePoint(int sensorID, PointF pointF)
        {
            PointF originPoint = pointF;
            var result = originPoint;
            // Rotates the point about the origin by XOffsetAngleRad, then shifts it by the
            // sensor's X/Y position. Example: angle π/2, point (1, 0) and position (10, 5) rotate
            // to (0, 1) and end at (10, 6).
            if (this.mdxConfigControl.isValidSensorPosition(sensorID))
            {
                result.X =
                    Convert.ToSingle(Math.Cos(this.mdxConfigControl.SensorPositions[sensorID].XOffsetAngleRad) *
                                     originPoint.X -
                                     Math.Sin(this.mdxConfigControl.SensorPositions[sensorID].XOffsetAngleRad) *
                                     originPoint.Y);
                result.Y =
                    Convert.ToSingle(Math.Cos(this.mdxConfigControl.SensorPositions[sensorID].XOffsetAngleRad) *
                                     originPoint.Y +
                                     Math.Sin(this.mdxConfigControl.SensorPositions[sensorID].XOffsetAngleRad) *
                                     originPoint.X);
                return new PointF(result.X + this.mdxConfigControl.SensorPositions[sensorID].Position.X,
                                  result.Y + this.mdxConfigControl.SensorPositions[sensorID].Position.Y);
            }
            // An invalid sensor ID returns the point in sensor-local coordinates.
            return originPoint;
        }

        /// <summary>
        /// Starts Deactivate and then blocks the UI thread, pumping messages every 25 ms, until the
        /// worker is idle, so the controls are disabled only after Dectivate, and any send it
        /// prompts, has finished.
        /// </summary>
        void activationControl_DeactivationButtonClicked(object sender, EventArgs e)
        {
            // Subscribers hear about deactivation before the worker starts.
            if (DeactivationButtonClicked != null)
                DeactivationButtonClicked(this, e);

            this.RunBGW(ConfigurationActions.Deactivate);
            int i = 0;
            while (bgw.IsBusy)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(25);
                i++;
            }
            // IsActive is cleared here, while bgw_RunWorkerCompleted only ever sets it, after an
            // Activate run.
            this.IsActive = false;
            this.customConfigurationControl.Enabled = false;
            if (this.setSaveToSensorControl != null)
                this.setSaveToSensorControl.Enabled = false;
        }
        public event EventHandler ActivationButtonClicked;
        public event EventHandler DeactivationButtonClicked;
    
        /// <summary>
        /// Unlike deactivation this returns at once; IsActive and the enabled state are set later
        /// by bgw_RunWorkerCompleted when the Activate run succeeds.
        /// </summary>
        void activationControl_ActivationButtonClicked(object sender, EventArgs e)
        {
            if (ActivationButtonClicked != null)
                ActivationButtonClicked(this, e);

            this.RunBGW(ConfigurationActions.Activate);
        }

        void setSaveToSensorControl_SendToSensorClicked(object sender, EventArgs e)
        {
            // Editing is disabled for the run so values cannot change mid-batch;
            // bgw_RunWorkerCompleted re-enables it while IsActive holds.
            this.customConfigurationControl.Enabled = false;
            this.RunBGW(ConfigurationActions.SendToSensor);
        }

        void setSaveToSensorControl_LoadFromSensorClicked(object sender, EventArgs e)
        {
            // Same pattern for loading; on success the completion handler also refreshes all
            // controls and lines.
            this.customConfigurationControl.Enabled = false;
            this.RunBGW(ConfigurationActions.LoadFromSensor);
        }

        void setSaveToSensorControl_SaveInSensorClicked(object sender, EventArgs e)
        {
            // Same pattern; this run only queues and sends the command built by SaveInSensor.
            this.customConfigurationControl.Enabled = false;
            this.RunBGW(ConfigurationActions.SaveInSensor);
        }

        void setSaveToSensorControl_CancelClicked(object sender, EventArgs e)
        {
            // Re-enables editing at once and asks the worker to stop; the batch wait loop sees
            // CancellationPending, resets the batch and reports cancellation, so the run ends as
            // Undefined.
            this.customConfigurationControl.Enabled = true;
            this.CancelBGW();
        }

        #region Should be overwritten
        /// <summary>
        /// Hooks called by Activate and Dectivate and around most SensorBatch stages; empty in the
        /// base class.
        /// </summary>
        public virtual void ActivateCustom()
        {
        }
        public virtual void DeactivateCustom()
        {
        }
    
        /// <summary>
        /// Pre-fill, fill and post-fill each run as a separate batch in bgw_Action_SendToSensor; a
        /// stage returning false aborts the send.
        /// </summary>
        public virtual bool SendToSensor_PreFillBatch(int sensorKey)
        {
            return true;
        }
        public virtual bool SendToSensor_PostFillBatch(int sensorKey)
        {
            return true;
        }
        /// <summary>
        /// First starts whatever is already queued and returns false if that batch is cancelled,
        /// then queues the command for the sensor; the caller runs that batch. False also means the
        /// key is unknown.
        /// </summary>
        public virtual bool SaveInSensor(int sensorKey)
        {
            if (!this.MainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            ConfigurationSelectionControl.SensorHWParameter par = getSensorHWData(sensorKey);
            if(this.StartAndWaitForBatch())
                return false;
            SpecificSensorSettings sensorSettings = this.MainSettings.SensorSettings[sensorKey];
            // The command uses action 0x88 with parameter 0 and value 0; read-back is suppressed
            // when the hardware data reports TrackingModuleVersion below 3.
            this.AddParameterToBatch(sensorSettings.BusNr, sensorSettings.SensorID, 0x88, 0, 0, false, "Save", (par.TrackingModuleVersion < 3));
            return true;
        }
        /// <summary>
        /// Load counterpart of SendToSensor_PreFillBatch; its batch runs before
        /// LoadFromSensor_FillBatch is called.
        /// </summary>
        public virtual bool LoadFromSensor_PreFillBatch(int sensorKey)
        {
            return true;
        }
    
        /// <summary>
        /// Kept for overrides; nothing in this panel calls it.
        /// </summary>
        [Obsolete()]
        public virtual void HandleResponseCustom(int deviceID, int action, int parNr, float parFloatValue, int parValue)
        {
        }
        /// <summary>
        /// Resolves the selected sensor's key and bus and calls the two-argument overload; with no
        /// selected sensor nothing happens. bgw_DoWork picks this overload when the arguments carry
        /// -1.
        /// </summary>
        public virtual void DoCustomAction()
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                SpecificSensorSettings sensor = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey];
                this.DoCustomAction(sensor.Key, sensor.BusNr);
            }
        }
        public virtual void DoCustomAction(int sensorKey, int busNr)
        {
        }
        /// <summary>
        /// Called at the end of each DoWork pass that did not fail or get cancelled, for every
        /// action, and by the FinishBatch stage of SensorBatch with SendToSensor as the action.
        /// </summary>
        public virtual void OnBatchFininshed(int sensorKey, ConfigurationActions configAction)
        {
        }
        #endregion Should be overwritten

        /// <summary>
        /// False for the relay and TMIB panel types, which keeps Activate and Dectivate from
        /// switching the 3D view for them.
        /// </summary>
        private bool ChangeViewForSensor()
        {
            // no sensor specifics for relays or TMIBs
            return !(this is ConfigureControlsFLP<RelaySettingsPerSensor> || 
                     this is ConfigureControlsFLP<TMIBSettings>);
        }

        private void Activate()
        {
            // Runs on the worker thread from bgw_DoWork; the configuration control is marked
            // active before the custom hook so overrides see that state.
            this.customConfigurationControl.IsActivated = true;
            // Bird view is set only when more than one sensor shares the bus, the mode is not
            // PositionDeterminationStatistic, ChangeSensorView is off (when it is on,
            // SelectedSensorChanged has already switched) and the panel type allows it; the flag
            // records this for Dectivate.
            if (this.numberOfSensorsOnSelectedSensorBus > 1 && this.tmcMode != TMCModes.PositionDeterminationStatistic && !this.mdxConfigControl.Settings.ChangeSensorView && this.ChangeViewForSensor())
            {
                this.mdxConfigControl.SetToBirdView(this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorNr);
                this.sensorSpecificBirdViewActive = true;
            }
            this.ActivateCustom();
            this.customConfigurationControl.UpdateAllControls();
            // Cleared after UpdateAllControls, so any change marked while the controls refresh is
            // not later treated as an unsent edit.
            this.customConfigurationControl.UserChangedSettingsSinceActivation = false;
        }
        /// <summary>
        /// Reverse of Activate: offers to send pending edits while the sensor is still set up,
        /// restores the saved view only if Activate set the bird view, then runs the custom hook.
        /// </summary>
        private void Dectivate()
        {
            this.customConfigurationControl.IsActivated = false;
            CheckForUnsendManipulatedData();
            if (this.sensorSpecificBirdViewActive && this.ChangeViewForSensor())
            {
                this.mdxConfigControl.SetToBackupAdjustment();
            }
            this.sensorSpecificBirdViewActive = false;
            this.DeactivateCustom();
        }
        /// <summary>
        /// Asks whether edits made since activation should be sent. On Yes it runs pre-fill, fill,
        /// post-fill and save, each followed by StartAndWaitForBatch, and a batch returning true
        /// (cancelled) stops the chain. The change flag is cleared once the pre-fill batch was not
        /// cancelled, even if a later batch is.
        /// </summary>
        protected void CheckForUnsendManipulatedData()
        {
            CheckForUnsendManipulatedDataCustom();
            if (this.customConfigurationControl.UserChangedSettingsSinceActivation && this.tmcMode != TMCModes.PositionDeterminationStatistic)
            {
                // something was changed, but not send to sensor
                if (this.customConfigurationControl.TMCMode == TMCModes.Undefined && !(this is ConfigureControlsFLP<AlignmentSettingsPerSensor>))
                {
                    return;
                }
                if (MainForm.Instance.ShowMessageBox(Resources.stringValuesChangedSendToSensor, Resources.stringSendToSensorQ,
                                                     MessageBoxButtons.YesNo, System.Windows.MessageBoxImage.Question) ==
                    DialogResult.Yes)
                {
                    // Sending mode is switched on for the whole chain and switched off afterwards
                    // whatever the outcome.
                    this.setSaveToSensorControl.SetControlsToSendingMode(true, this.customConfigurationControl);
                    this.SendToSensor_PreFillBatch(this.SelectedKey);
                    if (!this.StartAndWaitForBatch())
                    {
                        this.SendToSensor_FillBatch(this.SelectedKey);
                        if(!this.StartAndWaitForBatch())
                        {
                            this.SendToSensor_PostFillBatch(this.SelectedKey);
                            if (!this.StartAndWaitForBatch())
                            {
                                this.SaveInSensor(this.SelectedKey);
                                this.StartAndWaitForBatch();
                            }
                        }
                        this.customConfigurationControl.UserChangedSettingsSinceActivation = false;
                    }
                    this.setSaveToSensorControl.SetControlsToSendingMode(false, this.customConfigurationControl);
                }
            }
        }

        protected virtual void CheckForUnsendManipulatedDataCustom()
        {
        }
        public event EventHandler NumberOfSensorsOnSelectedSensorBusChanged;
        /// <summary>
        /// Raised only when the count actually changes; Activate reads the count to decide on the
        /// bird view.
        /// </summary>
        public int NumberOfSensorsOnSelectedSensorBus 
        { 
            get
            { return this.numberOfSensorsOnSelectedSensorBus; }
            set
            {
                if (this.numberOfSensorsOnSelectedSensorBus != value)
                {
                    this.numberOfSensorsOnSelectedSensorBus = value;
                    if (NumberOfSensorsOnSelectedSensorBusChanged != null)
                    {
                        NumberOfSensorsOnSelectedSensorBusChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the sensor settings' ToString for the name, and a missing key leaves the shown name
        /// as it is; the SelectedKey setter goes through GetSelectedSensorName instead.
        /// </summary>
        protected virtual void SetSelectedSensorName()
        {
            if (!MainSettings.SensorSettings.ContainsKey(SelectedKey))
                return;
            this.activationControl.SetSelectedSensorName(this.MainSettings.SensorSettings[this.SelectedKey].ToString());
        }

        /// <summary>
        /// Co-processor settings are updated even while hidden, with null for an unknown key; view,
        /// controls and lines are refreshed only when the panel is visible.
        /// </summary>
        protected virtual void SelectedSensorChanged()
        {
            SpecificSensorSettings sensor = this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey) ? this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey] : null;
            this.customConfigurationControl.SetCoProcessorSettings(sensor);
            
            if (this.IsVisible)
            {
                if (this.mdxConfigControl.Settings.ChangeSensorView && sensor != null)
                {
                    this.mdxConfigControl.SetToBirdView(sensor.SensorNr);
                }
                this.customConfigurationControl.UpdateAllControls();
                this.UpdateLines();
            }
        }
        #endregion Public Methods
    
        #region Background Worker
        /// <summary>
        /// Cancellation support lets the cancel button and RunBGW stop a run; progress support lets
        /// the batch wait loop hand progress bar updates to the UI thread through ProgressChanged.
        /// </summary>
        void InitializeBGW()
        {
            this.bgw.WorkerSupportsCancellation = true;
            this.bgw.WorkerReportsProgress = true;
            
            this.bgw.RunWorkerCompleted += this.bgw_RunWorkerCompleted;
            this.bgw.ProgressChanged += this.bgw_ProgressChanged;
            this.bgw.DoWork += this.bgw_DoWork;
        }

        /// <summary>
        /// If monitoring is off and the call needs no invoke, monitoring is started and flagged so
        /// a later Deactivate stops it again; a Deactivate request in the same call stops it
        /// straight away.
        /// </summary>
        protected bool RunBGW(ConfigurationActions configurationAction, int sensorKey, int busNr, bool returnWhenBusy)
        {
            if (!Controller.Instance.Monitoring && !Controller.Instance.InvokeRequired)
            {
                Controller.Instance.StartMonitoring(true);
                this.stopMonitoringAtDeactivateAction = true;
            }
            if (configurationAction == ConfigurationActions.Deactivate && this.stopMonitoringAtDeactivateAction)
            {
                Controller.Instance.StartMonitoring(false);
                this.stopMonitoringAtDeactivateAction = false;
            }
            // With returnWhenBusy a running worker is reported as success without anything new
            // being queued.
            if (this.bgw.IsBusy && returnWhenBusy)
                return true;

            // Otherwise it waits on the calling thread in 25 ms steps: beyond 100 steps (about 2.5
            // s) it requests cancellation on each pass, and beyond 200 steps (about 5 s) it gives
            // up.
            int i = 0;
            while (this.bgw.IsBusy)
            {
                if (i > 100)
                    this.CancelBGW();
                if (i > 200)
                    break;
                Application.DoEvents();
                System.Threading.Thread.Sleep(25);
                i++;
            }
            // Only an idle worker receives the new arguments; false means the previous run did not
            // end in time.
            if (!this.bgw.IsBusy)
            {
                var bgwArg = new BGWArguments();
                bgwArg.ConfigurationAction = configurationAction;
                bgwArg.SensorKey = sensorKey;
                bgwArg.BusNr = busNr;
                HelperMethods.Instance.CheckForInvokationAndRunBGW(this.bgw, bgwArg);
                return true;
            }
            return false;
        }

        protected bool RunBGW(ConfigurationActions configurationAction, int sensorKey, int busNr)
        {
            return this.RunBGW(configurationAction, sensorKey, busNr, false);
        }
        protected bool RunBGW(ConfigurationActions configurationAction)
        {
            // Key and bus -1 mean no explicit sensor; only DoCustomAction reads them, the other
            // actions use SelectedKey.
            return this.RunBGW(configurationAction, -1, -1);
        }
        /// <summary>
        /// Only requests cancellation; the running batch notices CancellationPending in its wait
        /// loop.
        /// </summary>
        protected void CancelBGW()
        {
            if (this.bgw.IsBusy)
                this.bgw.CancelAsync();
        }

        /// <summary>
        /// Runs on the worker thread. A missing or wrongly typed argument ends as Undefined, which
        /// the completion handler shows as Failed.
        /// </summary>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!(e.Argument is BGWArguments))
            {
                e.Result = ConfigurationActions.Undefined;
                return;
            }
            BGWArguments bgwArgs = (BGWArguments)e.Argument;
            
            // Sets the worker thread's UI culture from the app language, and the resource culture
            // with it, so strings read during the run match the chosen language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(SettingsManager.Instance.AppSettings.Language);
            App.Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            ConfigurationActions configurationAction = bgwArgs.ConfigurationAction;
            try
            {
                // Each run starts from an empty batch and no received values, with progress routed
                // to the activation control's bar.
                this.parameterBatchHelper.ProgressBar = this.activationControl.ProgressBar;
                this.parameterBatchHelper.ResetBatch();
                this.parameterBatchHelper.ClearAllReceivedParameter();
                switch (configurationAction)
                {
                    case ConfigurationActions.Activate:
                        this.Activate();
                        break;
                    case ConfigurationActions.Deactivate:
                        this.Dectivate();
                        break;

                    case ConfigurationActions.DoCustomAction:
                        if(bgwArgs.SensorKey == -1 || bgwArgs.BusNr == -1)
                            this.DoCustomAction();
                        else
                            this.DoCustomAction(bgwArgs.SensorKey, bgwArgs.BusNr);
                        break;

                    #region Send to Sensor / Save in Sensor / LoadFromSensor
                    case ConfigurationActions.SendToSensor:
                        // Runs the staged send batches and then queues the command from
                        // SaveInSensor; the StartAndWaitForBatch below runs that last batch.
                        if (!this.bgw_Action_SendToSensor() || !this.SaveInSensor(this.SelectedKey))
                        {
                            e.Result = ConfigurationActions.Undefined;
                            return;
                        }
                        break;

                    case ConfigurationActions.SaveInSensor:
                        if (!this.SaveInSensor(this.SelectedKey))
                        {
                            e.Result = ConfigurationActions.Undefined;
                            return;
                        }
                        break;

                    case ConfigurationActions.LoadFromSensor:
                        if (!this.bgw_Action_LoadFromSensor())
                        {
                            e.Result = ConfigurationActions.Undefined;
                            return;
                        }
                       break;
                    #endregion Send to Sensor / Save in Sensor / LoadFromSensor
                }
                // Load runs and reads its own batches inside bgw_Action_LoadFromSensor, so no
                // further batch runs; every other action runs whatever its step queued, and a
                // cancelled batch turns the result into Undefined.
                if (configurationAction != ConfigurationActions.LoadFromSensor)
                {
                    if (this.StartAndWaitForBatch())
                    {
                        e.Result = ConfigurationActions.Undefined;
                        return;
                    }
                }
                // Reached only when no step failed or was cancelled; it passes SelectedKey even
                // for a DoCustomAction run that named another sensor.
                this.OnBatchFininshed(this.SelectedKey, configurationAction);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as Undefined, so the completion handler shows
                // Failed.
                LogFileManager.Instance.WriteToLogFile(ex.Message, SwitchLevel.Error, true);
                e.Result = ConfigurationActions.Undefined;
                return;
            }
            finally
            {
                // The batch is reset on every exit path, including early returns and exceptions.
                this.parameterBatchHelper.ResetBatch();
            }
            // Final progress report; the action itself then becomes the result the completion
            // handler switches on.
            this.bgw.ReportProgress(100);
            e.Result = configurationAction;
        }

        /// <summary>
        /// Reads version data first, then runs pre-fill, fill and post-fill as separate batches; a
        /// stage returning false or a batch returning true (cancelled) yields false.
        /// </summary>
        private bool bgw_Action_SendToSensor()
        {
            this.initStatisticsModuleVersion(this.SelectedKey);
            if(!this.SendToSensor_PreFillBatch(this.SelectedKey))
                return false;
            if (!this.StartAndWaitForBatch())
            {
                if(!this.SendToSensor_FillBatch(this.SelectedKey))
                    return false;
                if(!this.StartAndWaitForBatch())
                {
                    if(!this.SendToSensor_PostFillBatch(this.SelectedKey))
                        return false;
                    // Cleared before the post-fill batch runs, so a cancelled final batch still
                    // leaves the edits marked as sent.
                    this.customConfigurationControl.UserChangedSettingsSinceActivation = false;
                    if(!this.StartAndWaitForBatch())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same staging for load: pre-fill batch, fill batch, then LoadFromSensor_GetReceivedValues
        /// reads the answers while they are still held by the helper; any false stage or cancelled
        /// batch returns false.
        /// </summary>
        private bool bgw_Action_LoadFromSensor()
        {
            this.initStatisticsModuleVersion(this.SelectedKey);
            if (!this.LoadFromSensor_PreFillBatch(this.SelectedKey))
                return false;
            if (!this.StartAndWaitForBatch())
            {
                if (!this.LoadFromSensor_FillBatch(this.SelectedKey))
                    return false;
                if (!this.StartAndWaitForBatch())
                {
                    if (!this.LoadFromSensor_GetReceivedValues(this.SelectedKey))
                        return false;

                    this.customConfigurationControl.UserChangedSettingsSinceActivation = false;
                }
                else
                    return false;
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress and updates the helper's progress bar
        /// there; the reported percentage itself is not read.
        /// </summary>
        private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if(this.activationControl != null)
                this.parameterBatchHelper.UpdateProgressBar();
        }
        #endregion BackgroundWorker
        /// <summary>
        /// Use if you want to deactivate the control if it is no longer visible and you want to focus
        /// on receiving from one sensor in deactiviation method
        /// Not using events to make things work faster
        /// </summary>
        public bool IsEnabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }
        /// <summary>
        /// Use if you want to deactivate the control if it is no longer visible and you want to focus
        /// on receiving from one sensor in deactiviation method
        /// Not using events to make things work faster
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Setting the same mode again does nothing; a new mode is passed to the configuration
        /// control, Undefined hides load/save on the send control, and the controls refresh.
        /// </summary>
        public TMCModes TMCMode { 
            get { return this.tmcMode; }
            set { 
                if (this.tmcMode != value)
                {
                    this.tmcMode = value;
                    this.customConfigurationControl.TMCMode = value;
                    if (this.setSaveToSensorControl != null)
                        this.setSaveToSensorControl.HideLoadSaveIfStatisticControl = value == TMCModes.Undefined;
                    this.UpdateControls();
                }
            }
        }

        #region Background worker
        /// <summary>
        /// Runs on the UI thread. A successful Activate sets IsActive, enables editing and sending
        /// and draws the lines.
        /// </summary>
        void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ConfigurationActions result = (ConfigurationActions) e.Result;
                if (result == ConfigurationActions.Activate)
                {
                    this.IsActive = true;
                    this.customConfigurationControl.Enabled = true;
                    if (this.setSaveToSensorControl != null)
                        this.setSaveToSensorControl.Enabled = true;
                    this.UpdateLines();
                }
                // Re-enables editing after any result while the panel is active, undoing the
                // disabling done by the send, save and load handlers.
                if (this.IsActive && !this.customConfigurationControl.InvokeRequired)
                    this.customConfigurationControl.Enabled = true;
                if (result == ConfigurationActions.LoadFromSensor)
                {
                    this.customConfigurationControl.UpdateAllControls();
                    this.UpdateLines();
                }

                // Undefined is the only failure marker: any other result shows OK at 100, a
                // failure shows Failed with -1.
                if (result != ConfigurationActions.Undefined)
                {
                    this.activationControl.UpdateProgessBar(100, Resources.stringOK);
                }
                else
                {
                    this.activationControl.UpdateProgessBar(-1, Resources.stringFailed);
                }
                if (this.setSaveToSensorControl != null)
                    this.setSaveToSensorControl.ResetButtons();
            }
            catch (Exception ex)
            {
                // Any exception in this handler goes to the error manager instead of escaping the
                // event.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
        }
        #endregion Background worker
        /// <summary>
        /// Sends one parameter to the specified sensor. The method
        /// waits until the sending process is finished.
        /// </summary>
        /// <param name="canNr">The CAN number.</param>
        /// <param name="deviceNr">The device number.</param>
        /// <param name="action">The action.</param>
        /// <param name="parNr">The parameter number.</param>
        /// <param name="parValue">The parameter value.</param>
        /// <param name="readOnly">True, if the parameter is read only.</param>
        /// <param name="dummy">A dummy comment.</param>
        protected void SendSingleQuery(int canNr, int deviceNr, int action,
            int parNr, object parValue, bool readOnly, string dummy)
        {
            // Queues the single parameter and blocks until the batch finishes or is cancelled; the
            // cancel result is ignored.
            this.AddParameterToBatch(canNr, deviceNr, action, parNr, parValue, readOnly, dummy);
            this.StartAndWaitForBatch();
        }

        /// <summary>
        /// Sends one parameter to the specified sensor. The method
        /// waits until the sending process is finished and returns 
        /// the parameter, which is stored in the return value then.
        /// </summary>
        /// <param name="canNr">The CAN number.</param>
        /// <param name="deviceNr">The device number.</param>
        /// <param name="action">The action.</param>
        /// <param name="parNr">The parameter number.</param>
        /// <param name="parValue">The parameter value.</param>
        /// <param name="readOnly">True, if the parameter is read only.</param>
        /// <param name="dummy">A dummy comment.</param>
        /// <param name="returnValue">The value of this reference is set to the received
        /// parameter value from the sensor.</param>
        protected void SendSingleQuery(int canNr, int deviceNr, int action,
            int parNr, object parValue, bool readOnly, string dummy,
            ref object returnValue)
        {
            this.AddParameterToBatch(canNr, deviceNr, action, parNr, parValue, readOnly, dummy);
            this.StartAndWaitForBatch();
            // After the batch the received value is looked up by the same bus, device, action and
            // parameter number that were sent.
            this.parameterBatchHelper.GetReceivedParameterValue(canNr, deviceNr, action, parNr, ref returnValue);
        }

        protected bool GetReceivedUATParameterValue(int busNr, int deviceID, int action, int parNr, ref object returnValue)
        {
            // Pass-throughs to the helper's UAT lookup, with or without four index values.
            return this.parameterBatchHelper.GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue);
        }
        protected bool GetReceivedUATParameterValue(int busNr, int deviceID, int action, int parNr, ref object returnValue
            , ushort index1, ushort index2, ushort index3, ushort index4)
        {
            return this.parameterBatchHelper.GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue, index1, index2, index3, index4);
        }

        /// <summary>
        /// Translates a sensor key into its bus and sensor ID; an unknown key returns false and
        /// leaves returnValue unchanged.
        /// </summary>
        protected bool GetReceivedParameterValue(int sensorKey, int action, int parNr, ref object returnValue)
        {
            if (!MainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            SpecificSensorSettings sensor = this.MainSettings.SensorSettings[sensorKey];
            return this.parameterBatchHelper.GetReceivedParameterValue(sensor.BusNr, sensor.SensorID, action, parNr, ref returnValue);
        }

        /// <summary>
        /// Same lookup as the four-argument overload, also copied into received; an unknown key
        /// returns false without touching received.
        /// </summary>
        [Obsolete("Use GetReceivedParameterValue(int, int, int, ref object)")]
        protected bool GetReceivedParameterValue(int sensorKey, int action, int parNr, ref object returnValue, ref bool received)
        {
            if (!MainSettings.SensorSettings.ContainsKey(sensorKey))
                return false;
            SpecificSensorSettings sensor = this.MainSettings.SensorSettings[sensorKey];
            received = this.parameterBatchHelper.GetReceivedParameterValue(sensor.BusNr, sensor.SensorID, action, parNr, ref returnValue);
            return received;
        }

        /// <summary>
        /// Starts the queued batch and polls every 50 ms until the helper is idle, the worker is
        /// cancelled or the timeout passes. True means cancelled, by the worker or by the helper's
        /// Canceled flag after missing parameters are checked; a timeout resets the batch, sets
        /// timeOutOccured and returns false unless cancellation is also pending. A batch that fails
        /// to start returns false.
        /// </summary>
        protected bool StartAndWaitForBatchWithTimeOut(int timeoutMS, out bool timeOutOccured)
        {
            timeOutOccured = false;
            // Deadline based on Environment.TickCount; for timeoutMS 0 or negative the check is
            // skipped. Example: TickCount 10000 and 2000 ms give a deadline of 12000.
            int timeOut = Environment.TickCount + timeoutMS;
            if (!this.parameterBatchHelper.StartBatch(true))
                return false;
            while (this.parameterBatchHelper.IsActive && !this.bgw.CancellationPending)
            {
                System.Threading.Thread.Sleep(50);
                // Inside a worker run progress goes through ReportProgress to the UI thread;
                // otherwise the bar is updated directly from the calling thread.
                if (this.bgw.IsBusy)
                    this.bgw.ReportProgress(0);
                else
                    this.parameterBatchHelper.UpdateProgressBar();
                if (timeoutMS > 0 && ThreadUtils.TimeoutReached(timeOut))
                {
                    timeOutOccured = true;
                    break;
                }
            }
            if (this.bgw.CancellationPending || timeOutOccured)
            {
                this.parameterBatchHelper.ResetBatch();
                return this.bgw.CancellationPending;
            }

            // Only a batch that ended normally is checked for unanswered parameters.
            this.parameterBatchHelper.CheckForMissingParameter();

            return this.parameterBatchHelper.Canceled;
        }

        /// <summary>
        /// No timeout, so only completion or cancellation ends the wait; callers treat true as stop
        /// and false as continue.
        /// </summary>
        protected bool StartAndWaitForBatch()
        {
            bool timeOutOccured;
            return this.StartAndWaitForBatchWithTimeOut(-1, out timeOutOccured);
        }

        /// <summary>
        /// Add one parameter to the parameter batch helper.
        /// </summary>
        /// <param name="canNr">The CAN number.</param>
        /// <param name="deviceNr">The device number.</param>
        /// <param name="action">The action.</param>
        /// <param name="parNr">The parameter number.</param>
        /// <param name="parValue">The parameter value.</param>
        /// <param name="readOnly">True, if the parameter is read only.</param>
        /// <param name="dummy">A dummy comment.</param>
        protected void AddParameterToBatch(int canNr, int deviceNr, int action,
            int parNr, object parValue, bool readOnly, string dummy)
        {
            this.AddParameterToBatch(canNr, deviceNr, action, parNr, parValue, readOnly, dummy, false);
        }

        /// <summary>
        /// Shortest form: not read-only and read-back kept, so GetRWMode yields WriteRead.
        /// </summary>
        protected void AddParameterToBatch(int canNr, int deviceNr, int action, int parNr, object parValue)
        {
            this.AddParameterToBatch(canNr, deviceNr, action, parNr, parValue, false, string.Empty);
        }

        protected void AddParameterToBatch(int canNr, int deviceNr, int action, int parNr, object parValue, bool readOnly, string dummy, bool noReadBack)
        {
            // Only a boxed float is tagged VirtualFloat; any other boxed type is tagged int32.
            // Example: 1.5f goes as VirtualFloat, 3 as int32.
            DataTypes dataType = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.int32;
            // The bus comes from CommandUtil.Bus(canNr) and the device name from GetDeviceString,
            // so deviceNr -1 is named TrackingController.
            this.parameterBatchHelper.AddToBatch(canNr, deviceNr, action, parNr, parValue, GetRWMode(readOnly, noReadBack), dataType, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), noReadBack);
        }

        /// <summary>
        /// Read-only becomes ReadOnly. Otherwise no read-back becomes Write, and the default is
        /// WriteRead. Read-only wins when both are set.
        /// </summary>
        private ReadWriteModes GetRWMode(bool readOnly, bool noReadBack)
        {
            var result = ReadWriteModes.WriteRead;
            if (readOnly)
                result = ReadWriteModes.ReadOnly;
            else if (noReadBack)
                result = ReadWriteModes.Write;
            return result;
        }

        /// <summary>
        /// The UAT overloads fix the data type by the C# type of parValue, int32 here, and pass
        /// four or eight index values straight through.
        /// </summary>
        protected void AddUATParameterToBatch(int canNr, int deviceNr, int action, int parNr, int parValue, bool readOnly, bool noReadBack)
        {
            this.parameterBatchHelper.AddUATToBatch(canNr, deviceNr, action, parNr, parValue, GetRWMode(readOnly, noReadBack), DataTypes.int32, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), noReadBack);
        }
        protected void AddUATParameterToBatch(int canNr, int deviceNr, int action, int parNr, int parValue, bool readOnly, bool noReadBack
            , UInt16 index1, UInt16 index2, UInt16 index3, UInt16 index4)
        {
            this.parameterBatchHelper.AddUATToBatch(canNr, deviceNr, action, parNr, parValue, GetRWMode(readOnly, noReadBack), DataTypes.int32, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), noReadBack, index1, index2, index3, index4);
        }
        protected void AddUATParameterToBatch(int canNr, int deviceNr, int action, int parNr, int parValue, bool readOnly, bool noReadBack
            , UInt16 index1, UInt16 index2, UInt16 index3, UInt16 index4, UInt16 index5, UInt16 index6, UInt16 index7, UInt16 index8)
        {
            this.parameterBatchHelper.AddUATToBatch(canNr, deviceNr, action, parNr, parValue, GetRWMode(readOnly, noReadBack), DataTypes.int32, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), noReadBack, index1, index2, index3, index4, index5, index6, index7, index8);
        }
        /// <summary>
        /// Float variants are tagged VirtualFloat and otherwise match the int overloads.
        /// </summary>
        protected void AddUATParameterToBatch(int canNr, int deviceNr, int action, int parNr, float parValue, bool readOnly, bool noReadBack)
        {
            this.parameterBatchHelper.AddUATToBatch(canNr, deviceNr, action, parNr, parValue, GetRWMode(readOnly, noReadBack), DataTypes.VirtualFloat, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), noReadBack);
        }
        protected void AddUATParameterToBatch(int canNr, int deviceNr, int action, int parNr, float parValue, bool readOnly, bool noReadBack
            , UInt16 index1, UInt16 index2, UInt16 index3, UInt16 index4)
        {
            this.parameterBatchHelper.AddUATToBatch(canNr, deviceNr, action, parNr, parValue, GetRWMode(readOnly, noReadBack), DataTypes.VirtualFloat, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), noReadBack, index1, index2, index3, index4);
        }
        protected void AddUATParameterToBatch(int canNr, int deviceNr, int action, int parNr, float parValue, bool readOnly, bool noReadBack
            , UInt16 index1, UInt16 index2, UInt16 index3, UInt16 index4, UInt16 index5, UInt16 index6, UInt16 index7, UInt16 index8)
        {
            this.parameterBatchHelper.AddUATToBatch(canNr, deviceNr, action, parNr, parValue, GetRWMode(readOnly, noReadBack), DataTypes.VirtualFloat, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), noReadBack, index1, index2, index3, index4, index5, index6, index7, index8);
        }

        protected void AddStartWPSOutputParameterToBatch(int canNr, int deviceNr, int action, int parNr, object parValue)
        {
            // Always Write, with the noReadBack argument passed as false; the data type follows
            // the same float/int32 rule.
            ReadWriteModes readWriteMode = ReadWriteModes.Write;
            DataTypes dataType = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.int32;
            this.parameterBatchHelper.AddToBatch(canNr, deviceNr, action, parNr, parValue, readWriteMode, dataType, CommandUtil.Bus(canNr), this.GetDeviceString(deviceNr), false);
        }

        protected int GetDeviceNrReception(int sensorID, int busNr)
        {
            // Reverse lookup from sensor ID and bus to settings key; the first match wins and -1
            // means no match, the same value used for no selection.
            SpecificSensorSettings settings = this.MainSettings.SensorSettings.Values.FirstOrDefault(a => a.SensorID == sensorID && a.BusNr == busNr);
            if (settings != null)
                return settings.Key;
            return -1;
        }

        private string GetDeviceString(int deviceNr)
        {
            // -1 is Tracking Controller
            if (deviceNr == -1)
                return "TrackingController";
            return deviceNr.ToString();
        }

        protected void AddPositionChangeToBatch(int canNr, int deviceNr, SensorPositionSetupValues posValueType,
            float posValue, bool readOnly, string dummy)
        {
            // Read-only maps to ReadOnly and anything else to WriteRead; unlike GetRWMode there is
            // no Write-only case here.
            ReadWriteModes rwMode = readOnly ? ReadWriteModes.ReadOnly : ReadWriteModes.WriteRead;
            this.parameterBatchHelper.AddPositionChangeToBatch(posValueType, posValue, 
                rwMode, CommandUtil.Bus(canNr), canNr, this.GetDeviceString(deviceNr), deviceNr);
        }

        /// <summary>
        /// Redraws the MDX control with the demanded settings.
        /// </summary>
        public void DoRedraw()
        {
            // Drawing is left entirely to the configuration control.
            this.customConfigurationControl.DoRedraw();
        }

        public bool IsVisible 
        {
            get { return this.Visible; }
            set
            {
                // Setting the same value does nothing; a real change updates Visible and then runs
                // HandleVisibilityChange.
                if (this.Visible != value)
                {
                    this.Visible = value;
                    this.HandleVisibilityChange();
                }
            }
        }

        protected virtual void HandleVisibilityChange()
        {
            // In statistic mode a panel becoming visible is editable without activation; any panel
            // becoming visible gets its progress bar reset to 0 with no text.
            if (this.tmcMode == TMCModes.PositionDeterminationStatistic && this.IsVisible)
            {
                this.customConfigurationControl.Enabled = true;
            }
            if (this.IsVisible)
            {
                this.activationControl.UpdateProgessBar(0, string.Empty);
            }
        }

        /// <summary>
        /// This function is called when the sensor is changed  It should update the controls visible state for only the visible controls
        /// </summary>
        public virtual void UpdateVisibility()
        {
            // Hidden panels skip the refresh, as in SelectedSensorChanged.
            if (this.IsVisible)
            {
                this.customConfigurationControl.UpdateAllControls();
            }
        }

        /// <summary>
        /// Lets an outside sequence drive one stage of a send or load for a given sensor. Apart
        /// from GetLoadBatchData and Save, each stage is wrapped in ActivateCustom and
        /// DeactivateCustom. sensorBatchActive is set on entry and cleared here only when a stage
        /// throws, after which the exception is thrown on.
        /// </summary>
        public bool SensorBatch(SpecificSensorSettings sensor, SensorBatchStates batchState)
        {
            this.sensorBatchActive = true;
            bool result = true;
            try
            {
                if (batchState != SensorBatchStates.GetLoadBatchData && batchState != SensorBatchStates.Save)
                {
                    this.ActivateCustom();
                }
                switch (batchState)
                {
                    case SensorBatchStates.FillPreSendBatch:
                        result = this.SendToSensor_PreFillBatch(sensor.Key);
                        break;
                    case SensorBatchStates.FillSendBatch:
                        result = this.SendToSensor_FillBatch(sensor.Key);
                        break;
                    case SensorBatchStates.FillPostSendBatch:
                        result = this.SendToSensor_PostFillBatch(sensor.Key);
                        break;
                    case SensorBatchStates.Save:
                        result = this.SaveInSensor(sensor.Key);
                        break;
                    case SensorBatchStates.FinishBatch:
                        this.OnBatchFininshed(sensor.Key, ConfigurationActions.SendToSensor);
                        break;
                    case SensorBatchStates.FillPreLoadBatch:
                        result = this.LoadFromSensor_PreFillBatch(sensor.Key);
                        break;
                    case SensorBatchStates.FillLoadBatch:
                        result = this.LoadFromSensor_FillBatch(sensor.Key);
                        break;
                    case SensorBatchStates.GetLoadBatchData:
                        result = this.LoadFromSensor_GetReceivedValues(sensor.Key);
                        // Reading the load answers also redraws the lines so the drawing follows
                        // the values just taken over.
                        this.UpdateLines();
                        break;
                    default:
                        // Unknown states return true at once, so DeactivateCustom is skipped
                        // although ActivateCustom already ran.
                        return true;
                }
                if (batchState != SensorBatchStates.GetLoadBatchData && batchState != SensorBatchStates.Save)
                {
                    this.DeactivateCustom();
                }
            }
            catch (Exception ex)
            {
                this.sensorBatchActive = false;
                throw ex;
            }
            return result;
        }

        public void AutoDeActive(bool activate)
        {
            // Simulates a click on the activation button when the wanted state differs from the
            // current one, judged by IsActive or by the button text. Since && binds tighter than
            // ||, this reads (activate and (not active or text says Activate)) or (not activate
            // and (active or text says DeActivate)).
            if (activate && (!this.IsActive || this.activationControl.btnActivate.Text == Resources.btnActivate) ||
                !activate && (this.IsActive || this.activationControl.btnActivate.Text == Resources.btnDeActivate))
                this.activationControl.btnActivate_Click(this, EventArgs.Empty);
        }

        #region Size Handling
        public void CheckSize(Size formSize)
        {
            // Only trigger panels re-align their controls; useMinHeight is true when the aligned
            // heights do not fit the form.
            if(typeof(T) == typeof(TriggerSettingsPerSensor))
            {
                bool useMinHeight = this.CheckIfControlsFitInFormSize(formSize, false);
                if (this.activationControl != null)
                    this.activationControl.AlignControls(useMinHeight);
                if (this.setSaveToSensorControl != null)
                    this.setSaveToSensorControl.AlignControls(useMinHeight);
                if (this.customConfigurationControl != null)
                    this.customConfigurationControl.AlignControls(useMinHeight);
            }
            // set width to the biggest controls width
            int controlWidth = this.activationControl.Width > this.customConfigurationControl.Width ?
                this.activationControl.Width : this.customConfigurationControl.Width;
            // Width is the widest of the three controls. Example: 300, 280 and 320 give 320, so
            // MaximumSize gets a width of 346.
            if(this.setSaveToSensorControl != null)
                controlWidth = this.setSaveToSensorControl.Width > controlWidth ? this.setSaveToSensorControl.Width : controlWidth;

            // Example: form height 800 with the parent at Y 100 caps the panel at 688; AutoScroll
            // handles content beyond that.
            this.MaximumSize = new Size(controlWidth+26, formSize.Height-12 - this.Parent.Location.Y); // 12 due to panel resize placeholder, 26 for scroll bar of form
            
            // if we need a scroll-bar, set Minimum size to avoid removing controls
            if (this.CheckIfControlsFitInFormSize(formSize, true)) // use current heights to check
            {
                // Fixing the minimum at the maximum stops GrowAndShrink from shrinking the panel
                // to a height that would need no scroll bar.
                this.MinimumSize = new Size(controlWidth+26, this.MaximumSize.Height);
            }
            else
            {
                // When everything fits, the size floor is dropped and auto sizing decides alone.
                this.MinimumSize = new Size(0, 0);
            }
        }

        /// <summary>
        /// Sums each control's height, the vertically aligned one unless it is -1 or current
        /// heights are requested, onto 12 and the parent's top. Example: 12 + 100 + 50 + 400 = 562;
        /// with the parent top at 300 that is 862, above a form height of 800, so true.
        /// </summary>
        private bool CheckIfControlsFitInFormSize(Size formSize, bool useCurrentHeights)
        {
            int requiredHeight = 12; // 12 space for resizing element
            if (this.activationControl != null)
                requiredHeight += this.activationControl.HeigthVerticallyAligned == -1  || useCurrentHeights ? this.activationControl.Size.Height : this.activationControl.HeigthVerticallyAligned;
            if (this.setSaveToSensorControl != null)
                requiredHeight += this.setSaveToSensorControl.HeigthVerticallyAligned == -1 || useCurrentHeights ? this.setSaveToSensorControl.Size.Height : this.setSaveToSensorControl.HeigthVerticallyAligned;
            if (this.customConfigurationControl != null)
                requiredHeight += this.customConfigurationControl.HeigthVerticallyAligned == -1  || useCurrentHeights ? this.customConfigurationControl.Size.Height : this.customConfigurationControl.HeigthVerticallyAligned;

            // return true if the controls don't fit in the form size
            return (requiredHeight + this.Parent.Bounds.Top > formSize.Height);
        }

        #endregion Size Handling

        #region Helper Methods for Controls
        /// <summary>
        /// Sets a back value with a value that is already in the parameterBatchHelper 
        /// as a receivedparameter. This is true for all Signals that are send with sendQuery
        /// or via batchMode after setting one parameter
        /// </summary>
        /// <param name="sensorKey">Key for mainSettings.SensorSettings - Dictionary for getting the sensor used</param>
        /// <param name="integerBackSettings">Datastructure that should hold the recieved value</param>
        /// <param name="action">The action.</param>
        /// <param name="parNr">The parameter number.</param>
        /// <param name="offset">a offset for the params used in the base system (e.g. HFValue)</param>
        protected void SetIntegerBackValueWithReturnValue(int sensorKey, IntegerBackSettings integerBackSettings,
                                                          int action, int parNr, int offset, bool negateValue)
        {
            // Reads the answer stored under parNr + offset but writes it back under parNr.
            // Example: parNr 5 and offset 100 read parameter 105 and store it at 5, negated when
            // negateValue is set; nothing is stored if no answer arrived.
            if (this.GetReceivedParameterValue(sensorKey, action, parNr + offset, ref this.returnValue))
            {
                int value = (int)this.returnValue;
                if (negateValue)
                    value *= -1;
                integerBackSettings.SetBackValue(parNr, value);
            }
        }
        protected void SetIntegerBackValueWithReturnValue(int sensorKey, IntegerBackSettings integerBackSettings,
                                                          int action, int parNr, int offset)
        {
            this.SetIntegerBackValueWithReturnValue(sensorKey, integerBackSettings, action, parNr, offset, false);
        }
        protected void SetIntegerBackValueWithReturnValue(int sensorKey,
                                                          IntegerBackSettings integerBackSettings,
                                                          int action, int parNr)
        {
            this.SetIntegerBackValueWithReturnValue(sensorKey, integerBackSettings, action, parNr, 0);
        }
        
        protected void AddIntegerBackValueToSendBatch(int busNr, int sensorID, IntegerBackSettings integerBackSettings, int action, int parNr, string desc)
        {
            this.AddIntegerBackValueToSendBatch(busNr, sensorID, integerBackSettings, action, parNr, desc, 0);
        }
        /// <summary>
        /// Counterpart of SetIntegerBackValueWithReturnValue: takes the value at parNr, optionally
        /// negates it and queues it under parNr + parOffset, so the same offset and sign
        /// round-trip.
        /// </summary>
        protected void AddIntegerBackValueToSendBatch(int busNr, int sensorID, IntegerBackSettings integerBackSettings, int action, int parNr, string desc, int parOffset, bool negateValue)
        {
            int value = integerBackSettings.GetBackValue(parNr);
            if (negateValue)
                value *= -1;
            this.AddParameterToBatch(busNr, sensorID, action, parNr + parOffset, value, false, desc);
        }
        protected void AddIntegerBackValueToSendBatch(int busNr, int sensorID, IntegerBackSettings integerBackSettings, int action, int parNr, string desc, int parOffset)
        {
            this.AddIntegerBackValueToSendBatch(busNr, sensorID, integerBackSettings, action, parNr, desc, parOffset, false);
        }
        #endregion Helper Methods for Controls

        protected ConfigurationSelectionControl.SensorHWParameter getSensorHWData(int Key)
        {
            // Returns a new default SensorHWParameter when the MDX control's parent is not a
            // TMConfiguratorBaseForm or has no selection control.
            TMConfiguratorBaseForm parent = this.mdxConfigControl.Parent as TMConfiguratorBaseForm;
            if (parent == null || parent.configurationSelectionControl1 == null)
                return new ConfigurationSelectionControl.SensorHWParameter();
            return parent.configurationSelectionControl1.getSensorHWData(Key);
        }
        protected void initStatisticsModuleVersion(int Key)
        {
            // Runs up to three query batches, for statistics module version, tracking module
            // version and tracking module parameters, each only if the previous fill succeeded and
            // its batch was not cancelled, then reads the parameters in. Received values are
            // cleared afterwards, so this runs before an action's own batches; any exception is
            // swallowed.
            try
            {
                if (!this.MainSettings.SensorSettings.ContainsKey(Key))
                    return;
                TMConfiguratorBaseForm parent = this.mdxConfigControl.Parent as TMConfiguratorBaseForm;
                if (parent == null)
                    return;
                ConfigurationSelectionControl par = parent.configurationSelectionControl1;
                par.ResetSensorHWPar(Key);
                List<SpecificSensorSettings> sensorSettingsList = new List<SpecificSensorSettings>() { this.MainSettings.SensorSettings[Key] };
                try
                {
                    if (par.FillQueryStatisticsModuleVersion(this.parameterBatchHelper, sensorSettingsList))
                        if (!this.StartAndWaitForBatch() && !this.bgw.CancellationPending)
                            if (par.FillQueryTrackingModuleVersion(this.parameterBatchHelper, sensorSettingsList))
                                if (!this.StartAndWaitForBatch() && !this.bgw.CancellationPending)
                                    if (par.FillQueryTrackingModuleParameter(this.parameterBatchHelper, sensorSettingsList))
                                        if (!this.StartAndWaitForBatch())
                                            par.ReadInTrackingModuleParameter(this.parameterBatchHelper, sensorSettingsList);
                }
                finally
                {
                    this.parameterBatchHelper.ClearAllReceivedParameter();
                }
            }
            catch
            {
            }
        }

        private void OnPreSensorRemoved(object sender, ObjectRemovedEventArgs<int> e)
        {
            // The panel's own hook runs before the configuration control's, for both the
            // pre-removal and the removal event.
            HandlePreSensorRemoved(e.Key);
            this.customConfigurationControl.HandlePreSensorRemoved(e.Key);   
        }

        private void OnSensorRemoved(object sender, ObjectRemovedEventArgs<int> e)
        {
            HandleSensorRemoved(e.Key);
            this.customConfigurationControl.HandleSensorRemoved(e.Key);
        }

        private void OnPreTMIBRemoved(object sender, ObjectRemovedEventArgs<int> e)
        {
            // Same order for TMIB removal: panel hook first, then the configuration control.
            this.HandlePreTMIBRemoved(e.Key);
            this.customConfigurationControl.HandlePreTMIBRemoved(e.Key);
        }

        private void OnTMIBRemoved(object sender, ObjectRemovedEventArgs<int> e)
        {
            HandleTMIBRemoved(e.Key);
            this.customConfigurationControl.HandleTMIBRemoved(e.Key);
        }
        
        /// <summary>
        /// Empty hooks for subclasses; the key is the removed entry's key taken from the event.
        /// </summary>
        protected virtual void HandlePreSensorRemoved(int sensorKey)
        {

        }

        protected virtual void HandleSensorRemoved(int sensorKey)
        {

        }

        protected virtual void HandlePreTMIBRemoved(int sensorKey)
        {

        }

        protected virtual void HandleTMIBRemoved(int sensorKey)
        {

        }
        #region IDisposable Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // Unhooks every event wired in the constructor so the child controls and MDX control
            // no longer call into this panel.
            if (disposing)
            {
                this.parameterBatchHelper = null;
                if (this.activationControl != null)
                {
                    this.activationControl.ActivationButtonClicked -= this.activationControl_ActivationButtonClicked;
                    this.activationControl.DeactivationButtonClicked -= this.activationControl_DeactivationButtonClicked;
                    this.activationControl.ShowHelpLinesClicked -= this.activationControl_ShowHelpLinesClicked;
                }
                if (this.setSaveToSensorControl != null)
                {
                    this.setSaveToSensorControl.SendToSensorClicked -= this.setSaveToSensorControl_SendToSensorClicked;
                    this.setSaveToSensorControl.SaveInSensorClicked -= this.setSaveToSensorControl_SaveInSensorClicked;
                    this.setSaveToSensorControl.LoadFromSensorClicked -= this.setSaveToSensorControl_LoadFromSensorClicked;
                    this.setSaveToSensorControl.CancelClicked -= this.setSaveToSensorControl_CancelClicked;
                }
                if (this.customConfigurationControl != null)
                    this.customConfigurationControl.UpdateDrawingNeeded -= this.customConfigurationControl_UpdateDrawingNeeded;
                if (this.mdxConfigControl != null)
                    this.mdxConfigControl.SensorPositionChanged -= this.mdxConfigControl_SensorPositionChanged;

                if (this.stringList != null)
                {
                    this.stringList.Clear();
                    this.stringList = null;
                }
                
                if (this.lineList != null)
                {
                    this.lineList.Clear();
                    this.lineList = null;
                }

                if (this.components != null)
                    this.components.Dispose();

                if (this.activationControl != null)
                {
                    this.activationControl.MainSettings = null;
                    // The ActivationControlSettings created in the constructor is disposed here.
                    this.activationControl.Settings.Dispose();
                    this.activationControl.Settings = null;
                    this.activationControl = null;
                }
                // Going through the property unhooks the sensor removal handlers, and
                // HandleMainSettings is skipped for null.
                this.MainSettings = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion IDisposable Methods
        #region Types
        /// <summary>
        /// Undefined doubles as the failure result of bgw_DoWork; every other value names an action
        /// and comes back unchanged on success.
        /// </summary>
        public enum ConfigurationActions
        { Undefined = 0,
            Activate,
            Deactivate,
            DoCustomAction,
            SendToSensor,
            SaveInSensor,
            LoadFromSensor
        }

        /// <summary>
        /// Argument bundle for the worker; bgw_DoWork checks the argument's type before unboxing
        /// it, and -1 in SensorKey or BusNr means no explicit sensor.
        /// </summary>
        struct BGWArguments
        {
            public ConfigurationActions ConfigurationAction;
            public int SensorKey;
            public int BusNr;
        }
        #endregion Types
    }
}
