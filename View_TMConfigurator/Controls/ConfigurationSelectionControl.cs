/*
 * Lets the user choose which configuration panel is shown, choose the sensor those panels edit,
 * and run parameter load or save batches against sensors in the background. Each mode's list in
 * modeSpecificControls decides which toggle buttons in checkBoxList are visible. Checking a button
 * hides every other visible panel and deactivates one that is active. The sensor combo box is
 * filled from MainSettings and pushes the selected sensor key into every panel. The context menu
 * starts batchBGW, which first queries per-sensor hardware versions into sensorHWData and then
 * walks the SensorBatchStates phases through ParameterBatchHelper. FillModeSpecificControlsList
 * must run before UpdateVisibility(TMCModes), and MainSettings and ParameterBatchHelper must be
 * set before the menu or a batch is used.
 */
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.App.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Properties = DalraVio.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    public partial class ConfigurationSelectionControl : UserControl
    {
        /// <summary>
        /// Per-sensor hardware values keyed by SpecificSensorSettings.Key. They are filled on the
        /// worker thread inside initStatisticsModuleVersion, and the get methods lock this
        /// dictionary while reading it.
        /// </summary>
        private Dictionary<int, SensorHWParameter> sensorHWData = new Dictionary<int, SensorHWParameter>();

        /// <summary>
        /// Hardware values read back from one sensor. The two version fields stay 0 until a query
        /// answer is stored, and the spline limits keep their defaults unless
        /// ReadInTrackingModuleParameter overwrites them.
        /// </summary>
        public class SensorHWParameter
        {
            public int StatisticsModuleVersion
            {
                get;
                set;
            }

            public int TrackingModuleVersion
            {
                get;
                set;
            }

            public int NumberOfLanes
            {
                get;
                set;
            }

            public int NumberOfMeasLines
            {
                get;
                set;
            }

            /// <summary>
            /// Stays 8 when the tracking module version is 0 or when the read in
            /// ReadInTrackingModuleParameter returns no value.
            /// </summary>
            public int MaxNumberOfSplines
            {
                get;
                set;
            } = 8;

            /// <summary>
            /// ReadInTrackingModuleParameter writes 6 here again after a successful read, so this
            /// class never gives it any other value.
            /// </summary>
            public int MaxNumberOfSplineNodes
            {
                get;
                set;
            } = 6;
        }

        /// <summary>
        /// Lets UpdateSensorComboBox post itself to the UI thread with BeginInvoke when it is
        /// called from another thread.
        /// </summary>
        private delegate void UpdateSensorComboBoxInvoked();

        private ParameterBatchHelper parameterBatchHelper;

        /// <summary>
        /// Set only by UpdateVisibility(TMCModes), which falls back to TOC for unknown modes. It is
        /// used as a key into modeSpecificControls, so that key must exist there.
        /// </summary>
        private TMCModes tmcMode;

        /// <summary>
        /// The single worker that runs load and save batches. Its IsBusy flag decides which context
        /// menu items are offered and whether StartBatch launches a new run.
        /// </summary>
        private BackgroundWorker batchBGW = new BackgroundWorker();

        /// <summary>
        /// StartBatch writes this before the worker starts; DoWork and the completion handler read
        /// it to choose between the save and load phases.
        /// </summary>
        private bool saveBatch;

        /// <summary>
        /// The key of the sensor to batch, or -1 for every sensor in both the normal and the TMIB
        /// lists.
        /// </summary>
        private int batchForSensor;

        /// <summary>
        /// Source of both sensor lists. UpdateSensorComboBox and SetSelectedSensor check it for
        /// null; the batch and menu code use it directly.
        /// </summary>
        public TMConfiguratorSettings MainSettings { get; set; }

        /// <summary>
        /// One panel per configuration type, set from outside. Its keys decide which toggle buttons
        /// UpdateVisibility creates.
        /// </summary>
        private Dictionary<TMConfiguratorBaseForm.ConfigurationTypes, IConfigureControlsFLP> configurationControls = new Dictionary<TMConfiguratorBaseForm.ConfigurationTypes, IConfigureControlsFLP>();
        /// <summary>
        /// For each mode, the configuration types that may be shown or batched. Rebuilt by
        /// FillModeSpecificControlsList.
        /// </summary>
        private Dictionary<TMCModes, List<TMConfiguratorBaseForm.ConfigurationTypes>> modeSpecificControls = new Dictionary<TMCModes, List<TMConfiguratorBaseForm.ConfigurationTypes>>();
        public bool AutoActivate
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Because this is true, checking a toggle button deactivates an active panel instead of
        /// refusing the change. It also means the event is raised in
        /// chkConfigurationVisibileButton_CheckedChanged, not UpdateVisibility().
        /// </summary>
        public bool AutoDeactivate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Toggle buttons created lazily in UpdateVisibility(), one per configuration type, each
        /// with its type stored in Tag.
        /// </summary>
        private Dictionary<TMConfiguratorBaseForm.ConfigurationTypes, CheckBox> checkBoxList = new Dictionary<TMConfiguratorBaseForm.ConfigurationTypes, CheckBox>();

        public event EventHandler ConfigurationControlSelectionChanged;

        /// <summary>
        /// Wires the batch worker with progress reporting and cancellation enabled, so CancelBatch
        /// can call CancelAsync and the phases can poll CancellationPending.
        /// </summary>
        public ConfigurationSelectionControl()
        {
            InitializeComponent();

            batchBGW.DoWork += batchBGW_DoWork;
            batchBGW.WorkerReportsProgress = true;
            batchBGW.ProgressChanged += batchBGW_ProgressChanged;
            batchBGW.RunWorkerCompleted += batchBGW_RunWorkerCompleted;
            batchBGW.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// True only when no panel is active; an empty panel dictionary also gives true.
        /// </summary>
        public bool TargetDrawingAllowed
        {
            get
            {
                foreach (var ccFLP in configurationControls.Values)
                {
                    if (ccFLP.IsActive)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Write-only. It must be set before a batch starts or before CancelBatch or
        /// RedrawProgressBar runs, because those use the helper without a null check.
        /// </summary>
        public ParameterBatchHelper ParameterBatchHelper { set { parameterBatchHelper = value; } }

        public Dictionary<TMConfiguratorBaseForm.ConfigurationTypes, IConfigureControlsFLP> ConfigurationControls
        {
            get { return configurationControls; }
            set { configurationControls = value; }
        }

        /// <summary>
        /// Clears and rebuilds the per-mode type lists, so repeated calls do not stack up entries.
        /// Polygons is added only for V4orAbove and never to Full. For example, with any other
        /// generation, Statistic holds Lanes, MeasLines, StatisticsSetup and StatisticsDisplay.
        /// </summary>
        public void FillModeSpecificControlsList(TMConfiguratorSettings.SupportedTrackingGenerations supportedGenerations)
        {
            modeSpecificControls.Clear();
            modeSpecificControls.Add(TMCModes.Alignment, new List<TMConfiguratorBaseForm.ConfigurationTypes>());
            modeSpecificControls[TMCModes.Alignment].Add(TMConfiguratorBaseForm.ConfigurationTypes.SensorNetwork);
            modeSpecificControls[TMCModes.Alignment].Add(TMConfiguratorBaseForm.ConfigurationTypes.Alignment);
            modeSpecificControls[TMCModes.Alignment].Add(TMConfiguratorBaseForm.ConfigurationTypes.Wizard);

            modeSpecificControls.Add(TMCModes.Systemtest, new List<TMConfiguratorBaseForm.ConfigurationTypes>());
            modeSpecificControls[TMCModes.Systemtest].Add(TMConfiguratorBaseForm.ConfigurationTypes.Lanes);
            modeSpecificControls[TMCModes.Systemtest].Add(TMConfiguratorBaseForm.ConfigurationTypes.MeasLines);
            if (supportedGenerations == TMConfiguratorSettings.SupportedTrackingGenerations.V4orAbove)
            {
                modeSpecificControls[TMCModes.Systemtest].Add(TMConfiguratorBaseForm.ConfigurationTypes.Polygons);
            }
            modeSpecificControls[TMCModes.Systemtest].Add(TMConfiguratorBaseForm.ConfigurationTypes.TriggerSetup);
            modeSpecificControls[TMCModes.Systemtest].Add(TMConfiguratorBaseForm.ConfigurationTypes.TMIB);

            modeSpecificControls.Add(TMCModes.Statistic, new List<TMConfiguratorBaseForm.ConfigurationTypes>());
            modeSpecificControls[TMCModes.Statistic].Add(TMConfiguratorBaseForm.ConfigurationTypes.Lanes);
            modeSpecificControls[TMCModes.Statistic].Add(TMConfiguratorBaseForm.ConfigurationTypes.MeasLines);
            if (supportedGenerations == TMConfiguratorSettings.SupportedTrackingGenerations.V4orAbove)
            {
                modeSpecificControls[TMCModes.Statistic].Add(TMConfiguratorBaseForm.ConfigurationTypes.Polygons);
            }
            modeSpecificControls[TMCModes.Statistic].Add(TMConfiguratorBaseForm.ConfigurationTypes.StatisticsSetup);
            modeSpecificControls[TMCModes.Statistic].Add(TMConfiguratorBaseForm.ConfigurationTypes.StatisticsDisplay);

            modeSpecificControls.Add(TMCModes.TOC, new List<TMConfiguratorBaseForm.ConfigurationTypes>());
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.SensorNetwork);
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.Alignment);
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.Lanes);
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.MeasLines);
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.StatisticsSetup);
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.StatisticsDisplay);
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.TriggerSetup);
            if (supportedGenerations == TMConfiguratorSettings.SupportedTrackingGenerations.V4orAbove)
            {
                modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.Polygons);
            }
            modeSpecificControls[TMCModes.TOC].Add(TMConfiguratorBaseForm.ConfigurationTypes.TMIB);

            modeSpecificControls.Add(TMCModes.Full, new List<TMConfiguratorBaseForm.ConfigurationTypes>());
            modeSpecificControls[TMCModes.Full].Add(TMConfiguratorBaseForm.ConfigurationTypes.SensorNetwork);
            modeSpecificControls[TMCModes.Full].Add(TMConfiguratorBaseForm.ConfigurationTypes.Alignment);
            modeSpecificControls[TMCModes.Full].Add(TMConfiguratorBaseForm.ConfigurationTypes.Lanes);
            modeSpecificControls[TMCModes.Full].Add(TMConfiguratorBaseForm.ConfigurationTypes.MeasLines);
            modeSpecificControls[TMCModes.Full].Add(TMConfiguratorBaseForm.ConfigurationTypes.ISO_SNR);
        }

        /// <summary>
        /// Refreshes each panel's visibility, creates any missing toggle button and sets each
        /// button's Checked state from its panel's IsVisible. It then raises
        /// ConfigurationControlSelectionChanged once for the whole pass.
        /// </summary>
        private void UpdateVisibility()
        {
            foreach (var cT in configurationControls.Keys)
            {
                if (configurationControls.ContainsKey(cT))
                {
                    configurationControls[cT].UpdateVisibility();
                    if (!checkBoxList.ContainsKey(cT))
                    {
                        // Created only once per type and appended after the label and combo box,
                        // so the buttons appear in the dictionary's enumeration order.
                        CheckBox cb = new CheckBox();

                        cb.Appearance = System.Windows.Forms.Appearance.Button;
                        cb.Font = new Font("Verdana", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                        cb.Location = new System.Drawing.Point(79, 3);
                        cb.Name = "chkConfigure" + cT.ToString();
                        cb.AutoSize = true;
                        cb.TabIndex = 3;
                        cb.Tag = cT;
                        cb.Text = GetConfTypeString(cT);
                        cb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                        cb.UseVisualStyleBackColor = true;
                        cb.CheckedChanged += new System.EventHandler(this.chkConfigurationVisibileButton_CheckedChanged);
                        cb.Margin = new Padding(2, 2, 2, 2);
                        checkBoxList.Add(cT, cb);
                        flpSelectionButtons.Controls.Add(cb);
                    }
                    // Changing Checked here raises CheckedChanged when the value differs, which
                    // runs the selection handler for that button.
                    checkBoxList[cT].Checked = configurationControls[cT].IsVisible;
                    // Only in Systemtest and TOC mode does a visible TMIB panel trigger a sensor
                    // list refresh, which switches the combo box to the TMIB sensors.
                    if (tmcMode == TMCModes.Systemtest || tmcMode == TMCModes.TOC)
                    switch (cT)
                    {
                        case TMConfiguratorBaseForm.ConfigurationTypes.TMIB:
                            if (configurationControls[cT].IsVisible)
                            {
                                UpdateSensorComboBox();
                            }
                            break;
                    }
                }
            }

            if (ConfigurationControlSelectionChanged != null)
            {
                ConfigurationControlSelectionChanged(this, EventArgs.Empty);
            }
        }

        private string GetConfTypeString(TMConfiguratorBaseForm.ConfigurationTypes confType)
        {
            return HelperMethods.Instance.GetLocalizedEnumValueString(confType, this);
        }

        /// <summary>
        /// Switches the SensorNetwork button between the network text and the info text. The sensor
        /// combo box is shown only in the network case.
        /// </summary>
        public void SetSensorNetworkCheckBox(bool sensorNetwork)
        {
            if (checkBoxList.ContainsKey(TMConfiguratorBaseForm.ConfigurationTypes.SensorNetwork))
            {
                checkBoxList[TMConfiguratorBaseForm.ConfigurationTypes.SensorNetwork].Text = sensorNetwork ? Properties.Resources.stringSensorNetwork : Properties.Resources.stringSensorInfo;
            }
            cmbSensor.Visible = sensorNetwork;
        }

        /// <summary>
        /// Falls back to TOC for a mode without a list, so modeSpecificControls must contain TOC.
        /// UpdateVisibility() runs first so that every panel has a button before checkBoxList is
        /// indexed below.
        /// </summary>
        public void UpdateVisibility(TMCModes tmcMode)
        {
            if (modeSpecificControls.ContainsKey(tmcMode))
            {
                this.tmcMode = tmcMode;
            }
            else
            {
                this.tmcMode = TMCModes.TOC;
            }
            UpdateVisibility();

            // Hides buttons for types outside the mode. A visible panel outside the mode is
            // deactivated if active, then hidden. Every panel is told the current mode.
            foreach (var cT in configurationControls.Keys)
            {
                checkBoxList[cT].Visible = modeSpecificControls[this.tmcMode].Contains(cT);
                if (configurationControls[cT].IsVisible && !modeSpecificControls[this.tmcMode].Contains(cT))
                {
                    if (configurationControls[cT].IsActive)
                    {
                        configurationControls[cT].AutoDeActive(false);
                    }
                    configurationControls[cT].IsVisible = false;
                }
                configurationControls[cT].TMCMode = this.tmcMode;
            }
        }

        /// <summary>
        /// Loads the resource texts again at load time; the designer sets the menu items to fixed
        /// English text.
        /// </summary>
        private void ConfigurationSelectionControl_Load(object sender, EventArgs e)
        {
            lblCSCConfigure.Text = Properties.Resources.stringConfigure;

            tsmiLoadBatch.Text = Properties.Resources.tsmiLoadBatch;
            tsmiSaveBatch.Text = Properties.Resources.tsmiSaveBatch;
            tsmiLoadSettings.Text = Properties.Resources.tsmiLoadSettings;
            tsmiSaveSettings.Text = Properties.Resources.tsmiSaveSettings;
            tsmiCancelBatch.Text = Properties.Resources.tsmiCancelBatch;
        }

        /// <summary>
        /// Checking a button hides every other visible panel, deactivating an active one first.
        /// Unchecking the button of a visible, active panel deactivates that panel. Afterwards the
        /// selection event is raised, the panel's visibility is set from the button and the active
        /// panel is resized.
        /// </summary>
        private void chkConfigurationVisibileButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chkBoxButton = sender as CheckBox;
            if (chkBoxButton == null || !(chkBoxButton.Tag is TMConfiguratorBaseForm.ConfigurationTypes))
            {
                return;
            }

            TMConfiguratorBaseForm.ConfigurationTypes tmcT = (TMConfiguratorBaseForm.ConfigurationTypes)chkBoxButton.Tag;
            if (!configurationControls.ContainsKey(tmcT))
            {
                return;
            }

            // The sensor list is refreshed both on check and uncheck, because UpdateSensorComboBox
            // reads the TMIB button state to choose between the TMIB and the normal sensor list.
            switch (tmcT)
            {
                case TMConfiguratorBaseForm.ConfigurationTypes.TMIB:
                    if (chkBoxButton.Checked)
                    {
                        UpdateSensorComboBox();
                    }
                    else
                    {
                        UpdateSensorComboBox();
                    }
                    break;
            }

            // Holds the last active panel found in the loop. Once set, it stays set for the
            // remaining iterations.
            IConfigureControlsFLP activatable = null;
            foreach (var cTs in configurationControls.Keys)
            {
                IConfigureControlsFLP currentCCFLP = configurationControls[cTs];
                if (chkBoxButton.Checked && currentCCFLP.IsVisible && configurationControls[tmcT] != currentCCFLP)
                {
                    if (currentCCFLP.IsActive)
                    {
                        if (!AutoDeactivate)
                        {
                            chkBoxButton.Checked = false;
                            return;
                        }
                        activatable = currentCCFLP;
                    }

                    if (AutoDeactivate)
                    {
                        AutoDeActivate(activatable, null);
                    }
                    else
                    {
                        chkBoxButton.Checked = true;
                        return;
                    }
                    // The other panel is hidden before its button is unchecked. The nested
                    // CheckedChanged call for that button then finds the panel invisible and does
                    // not deactivate it a second time.
                    currentCCFLP.IsVisible = false;
                    if (checkBoxList.ContainsKey(cTs))
                    {
                        checkBoxList[cTs].Checked = false;
                    }
                }
                else if (!chkBoxButton.Checked && currentCCFLP.IsVisible && configurationControls[tmcT] == currentCCFLP)
                {
                    if (currentCCFLP.IsActive)
                    {
                        if (AutoDeactivate)
                        {
                            AutoDeActivate(configurationControls[tmcT], null);
                            chkBoxButton.Checked = false;
                        }
                        else
                        {
                            chkBoxButton.Checked = true;
                            return;
                        }
                    }
                }
            }

            // One of these two branches is taken because AutoDeactivate is true. Handlers of the
            // event therefore run before IsVisible of the clicked panel is updated below.
            if (AutoDeactivate && chkBoxButton.Checked)
            {
                if (ConfigurationControlSelectionChanged != null)
                {
                    ConfigurationControlSelectionChanged(this, EventArgs.Empty);
                }
            }
            else if (AutoDeactivate && !chkBoxButton.Checked)
            {
                if (ConfigurationControlSelectionChanged != null)
                {
                    ConfigurationControlSelectionChanged(this, EventArgs.Empty);
                }
            }
            else
            {
                UpdateVisibility();
            }

            // The clicked panel's visibility follows its button only after the loop has hidden the
            // others.
            configurationControls[tmcT].IsVisible = chkBoxButton.Checked;

            // Resizing needs a parent, because the parent's size is used as the available area.
            if (this.Parent != null)
            {
                CheckForActiveFLPSize(this.Parent.Size);
            }
        }

        public bool TOCMode { get; set; }

        /// <summary>
        /// Runs on the UI thread through Invoke, which waits until each step is done. A
        /// SpecificSensorSettings object is appended and selected; any other value clears the
        /// selection. Both changes raise SelectedIndexChanged while it is attached.
        /// </summary>
        public void resetSensorListSelection(object o)
        {
            if (o is SpecificSensorSettings)
            {
                cmbSensor.Invoke(new Action(() => { cmbSensor.Items.Add(o); }));
                cmbSensor.Invoke(new Action(() => { cmbSensor.SelectedItem = o; }));
            }
            else
            {
                cmbSensor.Invoke(new Action(() => { cmbSensor.SelectedIndex = -1; }));
            }
        }

        /// <summary>
        /// Refills the combo box from MainSettings. The change handler is detached during the
        /// refill, so Clear and re-selection do not push keys to the panels. It is reattached and
        /// called once at the end.
        /// </summary>
        public void UpdateSensorComboBox()
        {
            // A call from another thread is posted to the UI thread and returns at once, without
            // waiting for the refill.
            if (cmbSensor.InvokeRequired)
            {
                cmbSensor.BeginInvoke(new UpdateSensorComboBoxInvoked(UpdateSensorComboBox));
                return;
            }
            cmbSensor.SelectedIndexChanged -= cmbSensor_SelectedIndexChanged;
            object lastSelection = cmbSensor.SelectedItem;
            cmbSensor.Items.Clear();

            if (MainSettings != null)
            {
                // The TMIB sensor list is used while the TMIB button is checked; otherwise the
                // normal sensor list is used.
                Dictionary<int, SpecificSensorSettings> sss = MainSettings.SensorSettings;
                foreach (var cT in checkBoxList.Keys)
                {
                    if (checkBoxList[cT].Checked && cT == TMConfiguratorBaseForm.ConfigurationTypes.TMIB)
                    {
                        sss = MainSettings.TMIBSensorSettings;
                        break;
                    }
                }
                // Items are shown sorted by their Key.
                foreach (var ss in sss.Values.OrderBy(a => a.Key))
                {
                    cmbSensor.Items.Add(ss);
                }

                // The previous selection is kept if the same item is still in the list. Otherwise
                // the dictionary's first entry is selected, which is not necessarily the lowest
                // Key shown at the top. For example, with keys inserted as 3 then 1, the list
                // shows 1 and 3 but 3 is selected.
                if (lastSelection != null && cmbSensor.Items.Contains(lastSelection))
                {
                    cmbSensor.SelectedItem = lastSelection;
                }
                else if (sss.Count > 0)
                {
                    cmbSensor.SelectedItem = sss.First().Value;
                }
                else
                {
                    cmbSensor.SelectedIndex = -1;
                }

                HelperMethods.AutoDropDownWidth(cmbSensor);
                cmbSensor.SelectedIndexChanged += cmbSensor_SelectedIndexChanged;
                cmbSensor_SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Recomputes the drop-down width each time the list opens, because items can change
        /// between openings.
        /// </summary>
        private void cmbSensor_DropDown(object sender, EventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            if (cmb == null)
            {
                return;
            }
            HelperMethods.AutoDropDownWidth(cmb);
        }

        /// <summary>
        /// Pushes the selected sensor into every panel. The bus count counts the entries of
        /// MainSettings.SensorSettings with the same BusNr. For example, with sensors on buses 1, 1
        /// and 2, picking a bus-1 sensor gives 2. With no selection, each panel gets key -1 and
        /// count 0 and UpdateControls is not called.
        /// </summary>
        private void cmbSensor_SelectedIndexChanged(object sender, EventArgs e)
        {
            var sss = (SpecificSensorSettings)cmbSensor.SelectedItem;
            foreach (var ccflp in configurationControls.Values)
            {
                if (sss != null)
                {
                    ccflp.SelectedKey = sss.Key;
                    ccflp.NumberOfSensorsOnSelectedSensorBus = MainSettings.SensorSettings.Where(a => a.Value.BusNr == sss.BusNr).Count();
                    ccflp.UpdateControls();
                }
                else
                {
                    ccflp.NumberOfSensorsOnSelectedSensorBus = 0;
                    ccflp.SelectedKey = -1;
                }
                // Removing before adding keeps exactly one subscription per panel, even though
                // this handler runs many times.
                ccflp.ActivationButtonClicked -= ccFLP_ActivationButtonClicked;
                ccflp.DeactivationButtonClicked -= ccFLP_DeactivationButtonClicked;
                ccflp.ActivationButtonClicked += ccFLP_ActivationButtonClicked;
                ccflp.DeactivationButtonClicked += ccFLP_DeactivationButtonClicked;
            }
        }

        /// <summary>
        /// The sensor can be changed again once a panel is deactivated.
        /// </summary>
        private void ccFLP_DeactivationButtonClicked(object sender, EventArgs e)
        {
            cmbSensor.Enabled = true;
        }

        /// <summary>
        /// While a panel is active, the sensor combo box is locked so the sensor cannot change
        /// underneath it.
        /// </summary>
        private void ccFLP_ActivationButtonClicked(object sender, EventArgs e)
        {
            cmbSensor.Enabled = false;
        }

        /// <summary>
        /// Changes nothing. It returns true only when MainSettings is set and a sensor is selected.
        /// </summary>
        public bool SetSelectedSensor()
        {
            if (MainSettings == null)
            {
                return false;
            }
            if (cmbSensor.SelectedIndex < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls AutoDeActive(false) on the first panel and AutoDeActive(true) on the second; a
        /// null argument is skipped.
        /// </summary>
        private void AutoDeActivate(IConfigureControlsFLP ccflpToDeactivate, IConfigureControlsFLP ccflpToActivate)
        {
            if (ccflpToDeactivate != null)
            {
                ccflpToDeactivate.AutoDeActive(false);
            }
            if (ccflpToActivate != null)
            {
                ccflpToActivate.AutoDeActive(true);
            }
        }

        /// <summary>
        /// Rebuilds the menu each time it opens. Cancel Batch is shown only while the worker runs,
        /// the settings items are always hidden, and the sensor submenus are rebuilt only when the
        /// worker is idle.
        /// </summary>
        private void cmsBatch_Opening(object sender, CancelEventArgs e)
        {
            bool busy = batchBGW.IsBusy;
            tsmiCancelBatch.Visible = busy;

            tsmiLoadBatch.Visible = !busy;
            tsmiSaveBatch.Visible = !busy;

            tsmiLoadSettings.Visible = false;
            tsmiSaveSettings.Visible = false;
            if (batchBGW.IsBusy)
            {
                return;
            }

            AddSensorDropDownItems(tsmiLoadBatch);
            AddSensorDropDownItems(tsmiSaveBatch);
        }

        /// <summary>
        /// Detaches and clears the old entries, then adds one entry per normal sensor followed by
        /// one per TMIB sensor. An extra entry tagged -1 is added only when there is more than one
        /// entry. For example, one normal sensor and one TMIB sensor give three entries, the last
        /// using the all-devices text.
        /// </summary>
        private void AddSensorDropDownItems(ToolStripMenuItem tsmi)
        {
            bool TMIBPossible;
            foreach (ToolStripMenuItem t in tsmi.DropDownItems)
            {
                t.Click -= tsmiDropDown_Click;
            }
            tsmi.DropDownItems.Clear();
            TMIBPossible = false;

            foreach (SpecificSensorSettings ssEntr in MainSettings.SensorSettings.Values)
            {
                tsmi.DropDownItems.Add(generateToolStripMenuItem(ssEntr));
            }
            foreach (SpecificSensorSettings ssEntr in MainSettings.TMIBSensorSettings.Values)
            {
                tsmi.DropDownItems.Add(generateToolStripMenuItem(ssEntr));
                TMIBPossible = true;
            }
            if (tsmi.DropDownItems.Count > 1)
            {
                ToolStripMenuItem tsmiAll = new ToolStripMenuItem(TMIBPossible ? Properties.Resources.stringAllDevices : Properties.Resources.stringAllSensors);
                tsmiAll.Tag = -1;
                tsmiAll.Click += tsmiDropDown_Click;
                tsmi.DropDownItems.Add(tsmiAll);
            }
        }

        /// <summary>
        /// The Tag holds the sensor key as int, which tsmiDropDown_Click requires before it starts
        /// a batch.
        /// </summary>
        private ToolStripMenuItem generateToolStripMenuItem(SpecificSensorSettings sss)
        {
            ToolStripMenuItem tsmiSensor = new ToolStripMenuItem(sss.ToString());
            tsmiSensor.Tag = sss.Key;
            tsmiSensor.Click += tsmiDropDown_Click;
            return tsmiSensor;
        }

        /// <summary>
        /// Handles both the sensor entries and Cancel Batch. The cancel item has no int Tag, so
        /// after CancelBatch it returns at the Tag check. A save batch is chosen when the entry's
        /// owner is the Save Batch menu.
        /// </summary>
        private void tsmiDropDown_Click(object sender, EventArgs e)
        {
            if (sender == tsmiCancelBatch)
            {
                CancelBatch();
            }

            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            if (tsmi == null)
            {
                return;
            }

            if (!(tsmi.Tag is int))
            {
                return;
            }

            StartBatch(tsmi.OwnerItem.Equals(tsmiSaveBatch), (int)tsmi.Tag);
        }

        /// <summary>
        /// The helper is reset first, then cancellation is requested; the worker's wait loops stop
        /// on CancellationPending.
        /// </summary>
        private void CancelBatch()
        {
            parameterBatchHelper.ResetBatch();
            if (batchBGW.IsBusy)
            {
                batchBGW.CancelAsync();
            }
        }

        /// <summary>
        /// Starts monitoring if needed, cancels any running batch and polls IsBusy up to 20 times
        /// at 10 ms, at most 200 ms. The worker is started only when idle, with all panels disabled
        /// first so they cannot be edited during the batch.
        /// </summary>
        private void StartBatch(bool save, int sensor)
        {
            if (!App.Forms.Controller.Controller.Instance.Monitoring)
            {
                App.Forms.Controller.Controller.Instance.StartMonitoring(true);
            }
            CancelBatch();
            for (int i = 0; i < 20 && batchBGW.IsBusy; i++)
            {
                Thread.Sleep(10);
            }
            saveBatch = save;
            batchForSensor = sensor;
            sfProgressBar1.Visible = true;
            if (!batchBGW.IsBusy)
            {
                SetEnableForAllConfigControls(false);
                batchBGW.RunWorkerAsync();
            }
            flpSelectionButtons.Invalidate();
        }

        /// <summary>
        /// Runs on the worker thread. Phases: hardware query, pre phase, main phase, an extra post
        /// phase for save, then GetLoadBatchData or FinishBatch. Each later phase is skipped once
        /// cancellation is pending. e.Result is -1 on failure or exception, 0 when cancellation was
        /// requested and 1 otherwise.
        /// </summary>
        private void batchBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Sets the worker thread's UI culture to the app language, so resource texts read
                // during the batch match the UI.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(SettingsManager.Instance.AppSettings.Language);
                SmartFrame.App.Properties.Resources.Culture = Thread.CurrentThread.CurrentUICulture;
                bool ret = true;
                parameterBatchHelper.ProgressBar = sfProgressBar1;
                parameterBatchHelper.ResetBatch();
                parameterBatchHelper.ClearAllReceivedParameter();

                // The hardware query covers only MainSettings.SensorSettings. For a key found only
                // in the TMIB list, no query runs and sensorHWData is left unchanged.
                if (batchForSensor == -1)
                {
                    initStatisticsModuleVersion(MainSettings.SensorSettings.Values);
                }
                else
                {
                    if (MainSettings.SensorSettings.ContainsKey(batchForSensor))
                    {
                        initStatisticsModuleVersion(new List<SpecificSensorSettings>() { MainSettings.SensorSettings[batchForSensor] });
                    }
                }

                if (saveBatch)
                {
                    ret = FillBatch(SensorBatchStates.FillPreSendBatch);
                }
                else
                {
                    ret = FillBatch(SensorBatchStates.FillPreLoadBatch);
                }

                StartAndWaitForBatch();

                // With cancellation pending and ret still true, control falls through to the end
                // and the result is 0.
                if (!batchBGW.CancellationPending)
                {
                    if (saveBatch)
                    {
                        ret &= FillBatch(SensorBatchStates.FillSendBatch);
                    }
                    else
                    {
                        ret &= FillBatch(SensorBatchStates.FillLoadBatch);
                    }

                    StartAndWaitForBatch();

                    // The post phase for save also sends the Save state per sensor inside
                    // FillBatch.
                    if (saveBatch && !batchBGW.CancellationPending)
                    {
                        ret &= FillBatch(SensorBatchStates.FillPostSendBatch);
                        StartAndWaitForBatch();
                    }

                    // A failed GetLoadBatchData gives -1 at once, whatever ret holds.
                    if (!saveBatch && !batchBGW.CancellationPending)
                    {
                        if (!FillBatch(SensorBatchStates.GetLoadBatchData))
                        {
                            e.Result = -1;
                            return;
                        }
                    }
                    if (saveBatch && !batchBGW.CancellationPending)
                    {
                        if (!FillBatch(SensorBatchStates.FinishBatch))
                        {
                            e.Result = -1;
                            return;
                        }
                    }
                }
                // ret combines every FillBatch result assigned to it, so a failure in an earlier
                // phase is kept even if a later phase succeeds.
                if (!ret)
                {
                    e.Result = -1;
                    return;
                }
            }
            catch (Exception exc)
            {
                LogFileManager.Instance.WriteToLogFile(exc.Message, SwitchLevel.Error, true);
                e.Result = -1;
                return;
            }
            // The result is 0 when cancellation was requested, even if every phase had already
            // run.
            e.Result = batchBGW.CancellationPending ? 0 : 1;
        }

        /// <summary>
        /// Starts the queued batch and polls every 50 ms until the helper is inactive or
        /// cancellation is requested. On cancellation it resets the helper and returns false;
        /// otherwise it checks for missing parameters and returns the helper's Canceled flag. It
        /// also returns false when the helper does not start.
        /// </summary>
        private bool StartAndWaitForBatch()
        {
            if (!parameterBatchHelper.StartBatch(true))
            {
                return false;
            }
            while (parameterBatchHelper.IsActive && !batchBGW.CancellationPending)
            {
                Thread.Sleep(50);
            }
            if (batchBGW.CancellationPending)
            {
                parameterBatchHelper.ResetBatch();
                return false;
            }
            parameterBatchHelper.CheckForMissingParameter();
            return parameterBatchHelper.Canceled;
        }

        /// <summary>
        /// Builds the sensor list: one key is looked up in the normal list first, then in the TMIB
        /// list, and -1 takes both lists. An unknown key gives an empty list and true. Each sensor
        /// is offered to every panel allowed in the current mode: TMIB sensors only to the TMIB
        /// panel, others to every non-TMIB panel. Any false result makes the return false, but the
        /// loop continues.
        /// </summary>
        private bool FillBatch(SensorBatchStates batchState)
        {
            List<SpecificSensorSettings> sensors = new List<SpecificSensorSettings>();

            if (batchForSensor != -1)
            {
                if (MainSettings.SensorSettings.ContainsKey(batchForSensor))
                {
                    sensors.Add(MainSettings.SensorSettings[batchForSensor]);
                }
                else if (MainSettings.TMIBSensorSettings.ContainsKey(batchForSensor))
                {
                    sensors.Add(MainSettings.TMIBSensorSettings[batchForSensor]);
                }
            }
            else
            {
                sensors.AddRange(MainSettings.SensorSettings.Values);
                sensors.AddRange(MainSettings.TMIBSensorSettings.Values);
            }
            bool ret = true;
            foreach (var cConfT in configurationControls.Keys)
            {
                if (modeSpecificControls[tmcMode].Contains(cConfT))
                {
                    foreach (var sss in sensors)
                    {
                        IConfigureControlsFLP ccFLP = null;

                        if ((sss.isTMIBSensor && cConfT == TMConfiguratorBaseForm.ConfigurationTypes.TMIB)
                            || (!sss.isTMIBSensor && cConfT != TMConfiguratorBaseForm.ConfigurationTypes.TMIB))
                        {
                            ccFLP = configurationControls[cConfT];
                        }

                        if (ccFLP != null)
                        {
                            if (!ccFLP.SensorBatch(sss, batchState))
                            {
                                ret = false;
                            }
                        }
                    }
                }
            }
            // After the post phase for save, each sensor gets SensorBatchStates.Save once, through
            // the TMIB panel or the Lanes panel. That panel must be registered, because the
            // indexer throws for a missing key and DoWork then reports -1.
            if (batchState == SensorBatchStates.FillPostSendBatch)
            {
                foreach (var sss in sensors)
                {
                    IConfigureControlsFLP ccFLP = null;
                    if (sss.isTMIBSensor)
                    {
                        ccFLP = (configurationControls[TMConfiguratorBaseForm.ConfigurationTypes.TMIB]);
                    }
                    else
                    {
                        ccFLP = (configurationControls[TMConfiguratorBaseForm.ConfigurationTypes.Lanes]);
                    }
                    if (ccFLP != null)
                    {
                        if (!ccFLP.SensorBatch(sss, SensorBatchStates.Save))
                        {
                            ret = false;
                        }
                    }
                }
            }
            return ret;
        }

        private void batchBGW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            flpSelectionButtons.Invalidate();
        }

        /// <summary>
        /// Runs on the UI thread. It re-enables the panels, then shows the outcome as a colour and
        /// text. DoEvents and a 500 ms pause keep the result visible before the bar is hidden.
        /// Panels are refreshed after a load, the current selection is pushed again and
        /// DoLoadSaveSettings is raised with AutoBackUp true.
        /// </summary>
        private void batchBGW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetEnableForAllConfigControls(true);
            if (e.Result != null)
            {
                int res = (int)e.Result;
                sfProgressBar1.Value = 100;

                if (res == -1)
                {
                    sfProgressBar1.ForeColor = Color.Red;
                    sfProgressBar1.Text = Properties.Resources.stringFailed;

                }
                else if (res == 0)
                {
                    sfProgressBar1.ForeColor = Color.Orange;
                    sfProgressBar1.Text = Properties.Resources.stringCancelled;
                }
                else if (res == 1)
                {
                    sfProgressBar1.ForeColor = Color.YellowGreen;
                    sfProgressBar1.Text = Properties.Resources.stringOK;
                }
                sfProgressBar1.Invalidate();
                Application.DoEvents();
                Thread.Sleep(500);
            }

            if (!saveBatch)
            {
                UpdateAllControls();
            }
            cmbSensor_SelectedIndexChanged(sender, e);
            sfProgressBar1.Visible = false;
            flpSelectionButtons.Invalidate();
            if (DoLoadSaveSettings != null)
            {
                DoLoadSaveSettings(this, new DoLoadSaveSettingsEventArgs(saveBatch,true));
            }
        }

        /// <summary>
        /// Refreshes only the panels allowed in the current mode.
        /// </summary>
        private void UpdateAllControls()
        {
            foreach (var cConfT in configurationControls.Keys)
            {
                if (configurationControls.ContainsKey(cConfT) && modeSpecificControls[tmcMode].Contains(cConfT))
                {
                    configurationControls[cConfT].UpdateControls();
                }
            }
        }

        /// <summary>
        /// Disables the panels while a batch runs and re-enables them when it completes.
        /// </summary>
        private void SetEnableForAllConfigControls(bool enable)
        {
            foreach (var cConfT in configurationControls.Keys)
            {
                configurationControls[cConfT].IsEnabled = enable;
            }
        }

        public void ResetSensorHWPar()
        {
            sensorHWData.Clear();
        }

        /// <summary>
        /// Replaces one entry with default values: versions 0 and spline limits 8 and 6.
        /// </summary>
        public void ResetSensorHWPar(int Key)
        {
            sensorHWData[Key] = new SensorHWParameter();
        }

        /// <summary>
        /// Returns 0 for a sensor with no entry, the same as one whose version was never read.
        /// </summary>
        public int getStatisticsModuleVersion(int Key)
        {
            lock (sensorHWData)
            {
                return sensorHWData.ContainsKey(Key) ? sensorHWData[Key].StatisticsModuleVersion : 0;
            }
        }

        /// <summary>
        /// Returns null for an unknown key; the query steps use this to skip sensors without an
        /// entry.
        /// </summary>
        public SensorHWParameter getSensorHWData(int Key)
        {
            lock (sensorHWData)
            {
                if (!sensorHWData.ContainsKey(Key))
                {
                    return null;
                }
                return sensorHWData[Key];
            }
        }
        /// <summary>
        /// Creates a default entry when none exists, so the result is never null.
        /// </summary>
        public SensorHWParameter getValidSensorHWData(int Key)
        {
            lock (sensorHWData)
            {
                if (!sensorHWData.ContainsKey(Key))
                {
                    sensorHWData[Key] = new SensorHWParameter();
                }
                return sensorHWData[Key];
            }
        }

        /// <summary>
        /// Returns false for a null or empty collection. Otherwise it gives each sensor a fresh
        /// entry and queues one read-only uint8 read per sensor; the answers are available only
        /// after StartAndWaitForBatch.
        /// </summary>
        public bool FillQueryStatisticsModuleVersion(ParameterBatchHelper pBH, ICollection<SpecificSensorSettings> sensors)
        {
            if (sensors == null || sensors.Count == 0)
            {
                return false;
            }

            foreach (SpecificSensorSettings sss in sensors)
            {
                sensorHWData[sss.Key] = new SensorHWParameter();
                parameterBatchHelper.AddToBatch(sss.BusNr, sss.SensorID, 69, 0, 0, ReadWriteModes.ReadOnly, DataTypes.uint8, CommandUtil.Bus(sss.BusNr), sss.SensorID.ToString(), false);
            }

            return true;
        }

        /// <summary>
        /// Stores the first answer as the statistics module version. Only sensors whose version is
        /// at least 6 get the next read queued, and the result is true if any were queued. For
        /// example, versions 5 and 7 queue a read only for the second sensor and return true.
        /// </summary>
        public bool FillQueryTrackingModuleVersion(ParameterBatchHelper pBH, ICollection<SpecificSensorSettings> sensors)
        {
            bool ret = false;
            object o = 0;

            foreach (SpecificSensorSettings sss in sensors)
            {
                SensorHWParameter hWData = getSensorHWData(sss.Key);
                if (hWData != null && (pBH.GetReceivedParameterValue(sss.BusNr, sss.SensorID, 69, 0, ref o)))
                {
                    hWData.StatisticsModuleVersion = (int)o;
                    if (6 <= hWData.StatisticsModuleVersion)
                    {
                        ret = true;
                        parameterBatchHelper.AddToBatch(sss.BusNr, sss.SensorID, 201, 16, 0, ReadWriteModes.ReadOnly, DataTypes.uint8, CommandUtil.Bus(sss.BusNr), sss.SensorID.ToString(), false);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Needs a version of at least 6 and a received answer. A positive tracking module version
        /// queues the last read and makes the result true.
        /// </summary>
        public bool FillQueryTrackingModuleParameter(ParameterBatchHelper pBH, ICollection<SpecificSensorSettings> sensors)
        {
            bool ret = false;
            object o = 0;

            foreach (SpecificSensorSettings sss in sensors)
            {
                SensorHWParameter hWData = getSensorHWData(sss.Key);
                if ((hWData != null) && (6 <= hWData.StatisticsModuleVersion) && (pBH.GetReceivedParameterValue(sss.BusNr, sss.SensorID, 201, 16, ref o)))
                {
                    hWData.TrackingModuleVersion = (int)o;
                    if (0 < hWData.TrackingModuleVersion )
                    {
                        ret = true;
                        parameterBatchHelper.AddToBatch(sss.BusNr, sss.SensorID, 100, 0, 0, ReadWriteModes.ReadOnly, DataTypes.uint8, CommandUtil.Bus(sss.BusNr), sss.SensorID.ToString(), false);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// For sensors with a positive tracking version, it stores the received value as
        /// MaxNumberOfSplines and returns false if any of those values is missing.
        /// </summary>
        public bool ReadInTrackingModuleParameter(ParameterBatchHelper pBH, ICollection<SpecificSensorSettings> sensors)
        {
            bool ret = true;
            object o = 0;

            foreach (SpecificSensorSettings sss in sensors)
            {
                SensorHWParameter hWData = getSensorHWData(sss.Key);
                if (hWData != null && 0 < hWData.TrackingModuleVersion)
                {
                    if(pBH.GetReceivedParameterValue(sss.BusNr, sss.SensorID, 100, 0, ref o))
                    {
                        hWData.MaxNumberOfSplines = (int)o;
                    }
                    else
                    {
                        ret = false;
                    }
                    hWData.MaxNumberOfSplineNodes = 6;
                }
            }

            return ret;
        }

        /// <summary>
        /// Holds the sensorHWData lock for the whole query chain, so the get methods on other
        /// threads wait until it ends. Each of the three rounds runs only if the previous one
        /// queued reads and no cancellation is pending. Exceptions are swallowed, and the finally
        /// step clears received parameters so the batch phases start without the query answers.
        /// </summary>
        private void initStatisticsModuleVersion(ICollection<SpecificSensorSettings> sensors)
        {
            lock (sensorHWData)
            {
                try
                {
                    sensorHWData.Clear();
                    if (FillQueryStatisticsModuleVersion(parameterBatchHelper, sensors))
                    {
                        StartAndWaitForBatch();

                        if (!batchBGW.CancellationPending && FillQueryTrackingModuleVersion(parameterBatchHelper, sensors))
                        {
                            StartAndWaitForBatch();

                            if (!batchBGW.CancellationPending && FillQueryTrackingModuleParameter(parameterBatchHelper, sensors))
                            {
                                StartAndWaitForBatch();

                                ReadInTrackingModuleParameter(parameterBatchHelper, sensors);
                            }
                        }
                    }
                }
                catch
                {

                }
                finally
                {
                    parameterBatchHelper.ClearAllReceivedParameter();
                }
            }
        }

        /// <summary>
        /// Raised with Save true for a save. AutoBackUp is true after a batch and false when it
        /// comes from the settings menu items.
        /// </summary>
        public event EventHandler<DoLoadSaveSettingsEventArgs> DoLoadSaveSettings;
        public class DoLoadSaveSettingsEventArgs : EventArgs
        {
            public DoLoadSaveSettingsEventArgs(bool save, bool autoBackup)
            {
                this.Save = save;
                this.AutoBackUp = autoBackup;
            }
            public bool Save { get; set; }
            public bool AutoBackUp { get; set; }
        }

        /// <summary>
        /// Shared by both settings items; the sender decides between save and load.
        /// </summary>
        private void tsmiLoadSettings_Click(object sender, EventArgs e)
        {
            if (DoLoadSaveSettings != null)
            {
                DoLoadSaveSettings(this, new DoLoadSaveSettingsEventArgs(sender == tsmiSaveSettings, false));
            }
        }

        /// <summary>
        /// A zero width or height is ignored. Only the first visible panel is resized, and the
        /// button row is limited to the form width minus 30 so it wraps. For example, a width of
        /// 800 gives a maximum size of 770 by 500.
        /// </summary>
        public void CheckForActiveFLPSize(Size formSize)
        {
            if (formSize.Width == 0 || formSize.Height == 0)
            {
                return;
            }

            foreach (var cConfT in configurationControls.Keys)
            {
                if (configurationControls.ContainsKey(cConfT) && configurationControls[cConfT].IsVisible)
                {
                    configurationControls[cConfT].CheckSize(formSize);
                    break;
                }
            }
            flpSelectionButtons.MaximumSize = new Size(formSize.Width - 30, 500);
        }

        /// <summary>
        /// Returns the first visible panel's size when it is a FlowLayoutPanel, otherwise an empty
        /// size of 0 by 0.
        /// </summary>
        public Size GetSizeOfVisibleConfigureFLP()
        {
            foreach (var cConfT in configurationControls.Keys)
            {
                if (configurationControls.ContainsKey(cConfT) && configurationControls[cConfT].IsVisible)
                {
                    FlowLayoutPanel flp = configurationControls[cConfT] as FlowLayoutPanel;
                    if (flp != null)
                    {
                        return flp.Size;
                    }
                }
            }
            return new Size();
        }

        #region IDisposable Members

        /// <summary>
        /// Detaches the Click handlers of the sensor submenu entries, clears the combo box and
        /// drops the helper reference before the designer components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeEventHandler(tsmiLoadBatch);
                DisposeEventHandler(tsmiSaveBatch);
                cmbSensor.Items.Clear();
                parameterBatchHelper = null;
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void DisposeEventHandler(ToolStripMenuItem tsmi)
        {
            foreach (ToolStripMenuItem t in tsmi.DropDownItems)
            {
                t.Click -= tsmiDropDown_Click;
            }
        }

        #endregion

        /// <summary>
        /// Updates the bar only while it is shown, which is between StartBatch and the end of the
        /// completion handler.
        /// </summary>
        internal void RedrawProgressBar()
        {
            if (sfProgressBar1.Visible)
            {
                parameterBatchHelper.UpdateProgressBar();
            }
        }

        private void ConfigurationSelectionControl_Click(object sender, EventArgs e)
        {
            this.BringToFront();
        }
    }
}
