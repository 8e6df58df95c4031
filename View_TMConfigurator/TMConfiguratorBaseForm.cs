namespace SmartFrame.Modules.View.TMConfigurator
{
    using global::SmartFrame.App.Manager;
    using global::SmartFrame.App.Module.IO;
    using global::SmartFrame.Basic;
    using global::SmartFrame.Basic.CANSpec;
    using global::SmartFrame.App.Settings.Module.DataPro;
    using global::SmartFrame.App.Settings.Module.View;
    using global::SmartFrame.Modules.DataPro.Commander;
    using global::SmartFrame.Modules.DataPro.Interpretation;
    using global::SmartFrame.Modules.View.TargetDraw;
    using global::SmartFrame.Modules.View.TMConfigurator.Controls;
    using global::SmartFrame.Modules.View.TMConfigurator.Controls.Alignment;
    using global::SmartFrame.Modules.View.TMConfigurator.Controls.Lanes;
    using global::SmartFrame.Modules.View.TMConfigurator.Controls.MeasLines;
    using global::SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork;
    using global::SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
    using global::SmartFrame.Modules.View.TMConfigurator.MDXControl;
    using System.Windows.Forms;

    /// <summary>
    /// Form of the traffic configurator: the target view with the configurator's 3D control in
    /// place of the drive view, the configuration selection bar above it and the configuration
    /// pages at its side. The pages send through the view's command output; the sensors' answers
    /// and frames come in with the interpreted data.
    /// </summary>
    public class TMConfiguratorBaseForm : TargetDrawForm
    {
        /// <summary>
        /// The configuration pages, in the order their buttons are shown.
        /// </summary>
        public enum ConfigurationTypes
        {
            SensorNetwork,
            Alignment,
            Lanes,
            MeasLines,
            Polygons,
            StatisticsSetup,
            StatisticsDisplay,
            TriggerSetup,
            TMIB,
            Wizard,
            ISO_SNR
        }

        protected MDXTMConfiguratorControl mdxConfigControl;

        internal ConfigurationSelectionControl configurationSelectionControl1;

        protected ParameterBatchHelper parameterBatchHelper = new ParameterBatchHelper();

        private Panel pnlConfigure;
        private ConfigureSensorNetworkControlsFLP sensorNetworkPage;
        private ConfigureAlignmentControlsFLP alignmentPage;
        private ConfigureStatisticsDisplaysControlsFLP statisticsDisplayPage;

        public TMConfiguratorBaseForm()
        {
            SuspendLayout();
            mdxConfigControl = new MDXTMConfiguratorControl();
            mdxConfigControl.Dock = DockStyle.Fill;
            mdxConfigControl.Name = "mdxConfigControl";
            // The configurator's control takes the place of the drive view, as driveViewControl.
            Controls.Remove(driveViewControl);
            Controls.Add(mdxConfigControl);
            Controls.SetChildIndex(mdxConfigControl, 0);
            driveViewControl = mdxConfigControl;

            pnlConfigure = new Panel();
            pnlConfigure.Dock = DockStyle.Left;
            pnlConfigure.AutoSize = true;
            pnlConfigure.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(pnlConfigure);

            configurationSelectionControl1 = new ConfigurationSelectionControl();
            configurationSelectionControl1.Dock = DockStyle.Top;
            configurationSelectionControl1.ParameterBatchHelper = parameterBatchHelper;
            configurationSelectionControl1.DoLoadSaveSettings += configurationSelectionControl1_DoLoadSaveSettings;
            configurationSelectionControl1.ConfigurationControlSelectionChanged += (s, e) => configurationSelectionControl1.CheckForActiveFLPSize(Size);
            Controls.Add(configurationSelectionControl1);
            ResumeLayout(false);
            Resize += (s, e) => configurationSelectionControl1.CheckForActiveFLPSize(Size);
        }

        /// <summary>
        /// The view's command output; the pages' parameter batches are sent on it too.
        /// </summary>
        public new TDataSource<SFCommand> CommandOutput
        {
            get { return base.CommandOutput; }
            set
            {
                base.CommandOutput = value;
                parameterBatchHelper.CommandOutput = value;
            }
        }

        public new TMConfiguratorSettings Settings
        {
            get { return base.Settings as TMConfiguratorSettings; }
            set
            {
                base.Settings = value;
                mdxConfigControl.Settings = value;
                configurationSelectionControl1.MainSettings = value;
                if (value == null)
                {
                    return;
                }
                if (configurationSelectionControl1.ConfigurationControls.Count == 0)
                {
                    // The pages read the settings of the 3D control when they are made.
                    sensorNetworkPage = new ConfigureSensorNetworkControlsFLP(parameterBatchHelper, mdxConfigControl, this);
                    alignmentPage = new ConfigureAlignmentControlsFLP(parameterBatchHelper, mdxConfigControl, this);
                    statisticsDisplayPage = new ConfigureStatisticsDisplaysControlsFLP(parameterBatchHelper, mdxConfigControl, this);
                    AddPage(ConfigurationTypes.SensorNetwork, sensorNetworkPage);
                    AddPage(ConfigurationTypes.Alignment, alignmentPage);
                    AddPage(ConfigurationTypes.Lanes, new ConfigureLanesControlsFLP(parameterBatchHelper, mdxConfigControl, this));
                    AddPage(ConfigurationTypes.MeasLines, new ConfigureMeasLinesControlsFLP(parameterBatchHelper, mdxConfigControl));
                    AddPage(ConfigurationTypes.StatisticsDisplay, statisticsDisplayPage);
                }
                else
                {
                    foreach (IConfigureControlsFLP page in configurationSelectionControl1.ConfigurationControls.Values)
                    {
                        page.MainSettings = value;
                        page.HandleSettingsImport(value);
                    }
                }
                configurationSelectionControl1.FillModeSpecificControlsList(value.SupportedTrackingGeneration);
                configurationSelectionControl1.UpdateVisibility(value.TMCMode);
                UpdateSensorLists();
            }
        }

        private void AddPage(ConfigurationTypes type, Control page)
        {
            page.Visible = false;
            page.Dock = DockStyle.Top;
            pnlConfigure.Controls.Add(page);
            configurationSelectionControl1.ConfigurationControls.Add(type, (IConfigureControlsFLP)page);
        }

        /// <summary>
        /// Forgets the hardware data read from the sensors; new interpreted data brings new sensors.
        /// </summary>
        public void ClearSensorList()
        {
            configurationSelectionControl1.ResetSensorHWPar();
        }

        /// <summary>
        /// Redraws the configuration pages that are shown, after each redraw of the view.
        /// </summary>
        public void ObligatoryRedraw()
        {
            foreach (IConfigureControlsFLP page in configurationSelectionControl1.ConfigurationControls.Values)
            {
                if (page.IsVisible)
                {
                    page.DoRedraw();
                }
            }
        }

        /// <summary>
        /// Makes every interpretation module load its CAN specification again (the sensor network
        /// changed).
        /// </summary>
        public void ForceInterpreterToReloadCANSpec()
        {
            foreach (var module in ModuleManager.Instance.Modules)
            {
                if (module is DataPro_Interpretation && module.Settings is InterpretationSettings interpretationSettings)
                {
                    interpretationSettings.ForceReloadCANSpec = true;
                }
            }
        }

        public void UpdateSensorLists()
        {
            configurationSelectionControl1.UpdateSensorComboBox();
        }

        public void resetSensorListSelection(object sensor)
        {
            configurationSelectionControl1.resetSensorListSelection(sensor);
        }

        /// <summary>
        /// The frame of the triggering sensor goes to the page that handles it: parameter answers
        /// to the batch helper, statistics to the statistics page, setup positions to the
        /// alignment page, counters and tags to the sensor network page. Targets are drawn only
        /// while no page is active.
        /// </summary>
        public override void UpdateSensorList(InterpretedCANData interpretedCANData, bool checkSensorNumber)
        {
            if (configurationSelectionControl1.TargetDrawingAllowed)
            {
                base.UpdateSensorList(interpretedCANData, checkSensorNumber);
            }
            if (interpretedCANData?.SensorList == null || interpretedCANData.TriggeredSensorID < 0
                || interpretedCANData.TriggeredSensorID >= interpretedCANData.SensorList.Count)
            {
                return;
            }
            Sensor sensor = interpretedCANData.SensorList[interpretedCANData.TriggeredSensorID];
            switch (sensor.InterpretationTypeAsEnum)
            {
                case InterpretationTypes.G2Msg:
                    GenericDataHandler.HandleResponse2G(sensor, parameterBatchHelper.ParameterReceived);
                    break;
                case InterpretationTypes.SigpackResponse:
                    GenericDataHandler.HandleResponse(sensor, parameterBatchHelper.ParameterReceived);
                    break;
                case InterpretationTypes.UATv1:
                    GenericDataHandler.HandleUATResponse(sensor, 1, parameterBatchHelper.UATParameterReceived);
                    break;
                case InterpretationTypes.UATv2:
                    GenericDataHandler.HandleUATResponse(sensor, 2, parameterBatchHelper.UATParameterReceived);
                    break;
                case InterpretationTypes.UATv4:
                case InterpretationTypes.UAT_v4_Response:
                    GenericDataHandler.HandleUATv4Response(sensor, parameterBatchHelper.UATV4ParameterReceived);
                    break;
                case InterpretationTypes.TMStatistics:
                case InterpretationTypes.TMStatistics_V2:
                case InterpretationTypes.TMStatistics_V3:
                    statisticsDisplayPage?.HandleStatisticsFrame(sensor, !App.Forms.Controller.Controller.Instance.Monitoring);
                    break;
                case InterpretationTypes.TM_Instant_Statistic:
                case InterpretationTypes.TM_Instant_Statistic_V2:
                case InterpretationTypes.TM_Instant_Statistic_V3:
                    statisticsDisplayPage?.HandleInstantStatisticsFrame(sensor);
                    break;
                case InterpretationTypes.Sensor_Setup_Coordiates:
                    alignmentPage?.HandleSensorPositionFrame(sensor);
                    break;
                default:
                    sensorNetworkPage?.UpdateInfoRects(sensor);
                    break;
            }
        }

        /// <summary>
        /// Saves the settings to a file the user picks, or loads them from one (menu or end of a
        /// batch); the batch's automatic backup goes to the temp folder.
        /// </summary>
        private void configurationSelectionControl1_DoLoadSaveSettings(object sender, ConfigurationSelectionControl.DoLoadSaveSettingsEventArgs e)
        {
            TMConfiguratorSettings settings = Settings;
            if (settings == null)
            {
                return;
            }
            if (e.AutoBackUp)
            {
                // After settings were sent to the sensors they are kept as a backup when wanted.
                if (e.Save && settings.AutoSaveSettings)
                {
                    settings.SaveToBinary(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TMConfigurator" + SMSFiles.EXT_SET + SMSFiles.EXT_BACKUP));
                }
                return;
            }
            FileDialog dialog = e.Save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
            using (dialog)
            {
                dialog.Filter = "Settings files (*" + SMSFiles.EXT_SET + ")|*" + SMSFiles.EXT_SET;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                if (e.Save)
                {
                    settings.SaveToBinary(dialog.FileName);
                    return;
                }
                bool reloadCANspec = false;
                settings.LoadFromBinary(dialog.FileName, ref settings, ref reloadCANspec);
                Settings = settings;
                if (reloadCANspec)
                {
                    ForceInterpreterToReloadCANSpec();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                parameterBatchHelper.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
