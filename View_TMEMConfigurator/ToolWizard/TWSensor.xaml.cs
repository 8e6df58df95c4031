/*
 * Lets the user pick a sensor, edit its visible track and target flags and its target device ID,
 * and load or apply sensor and polygon settings between TMEMControl.Settings.TISF and the
 * hardware. A sensor is picked through the Selector list or through SensorSelectCtrl in the 3D
 * view; both paths end in Select, which stores the key in selectedSensor and calls fillData to
 * refresh the controls from that sensor's SensorSettings. Checkbox edits write flags straight into
 * that SensorSettings and commit them through Master.contextOfWizard, while inSetPolygon keeps the
 * refresh in fillData from committing. Load and Apply hand Master.BBGW.Run a list of static BGW
 * delegates plus an OnFinalBatch step and an OnWorkCompleted handler, which commits the outcome
 * and shows the result text. OnPageEnter registers the proxy and the PropertyChanged handler and
 * OnPageLeave removes them, so the two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SmartFrame.Basic;
using static SmartFrame.Basic.UndoRedoEventArgs;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.ToolWizard;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    /// <summary>
    /// Interaction logic for TWSensor.xaml
    /// </summary>
    public partial class TWSensor : WizardPage
    {
        #region Constructor

        /// <summary>
        /// Key of the sensor shown on the page; -1 means none is selected. Select compares against
        /// it to skip repeated selections, and fillData checks it with validSensorKey before using
        /// it.
        /// </summary>
        private int selectedSensor = -1;
        /// <summary>
        /// Selection proxy for the 3D view. It is created once here, but it is only added to
        /// TMEMControl.HMIControls between OnPageEnter and OnPageLeave. Its Execute event feeds
        /// SensorSelectCtrl_Execute.
        /// </summary>
        SensorSelectProxy SensorSelectCtrl = null;
        private MDXTMEMControl TMEMControl;
        private View_TMEMConfigurator Master;

        public TWSensor(View_TMEMConfigurator Master)
        {
            // Both fields are taken from Master, so Master.form.MDXControl must already exist when
            // the page is built.
            this.Master = Master;
            TMEMControl = Master.form.MDXControl;
            InitializeComponent();

            KeyText = Properties.Resources.str_TWSensors_KeyText;
            Title = Properties.Resources.str_TWSensors_Title;
            Subtitle = Properties.Resources.str_TWSensors_Subtitle;

            // Initialized here with the file only; OnPageEnter initializes it again with the
            // location description, which can change between visits.
            LocationName.Init(Master.settings.TISFFile);

            // The checkboxes are built once, and fillData, TrackFlag_Changed and Targets_Changed
            // address them by child index, so the panel children must stay in the same order as
            // the flag lists.
            CreateTargetCheckBoxes(TargetsFlags, Targets_Changed);
            TWPolygones.CreateTrackCheckBoxes(TrackFlags, TrackFlag_Changed);

            // The proxy is told every sensor key later, in fillExistingSensors; here it is only
            // created, wired up and switched on.
            SensorSelectCtrl = new SensorSelectProxy(TMEMControl);
            SensorSelectCtrl.Execute += SensorSelectCtrl_Execute;
            SensorSelectCtrl.Visible = true;
            SensorSelectCtrl.Active = true; //no reason for simulation here, but say 'deselect' if get rejected. Be consistent with other synchron controls!!
        }

        /// <summary>
        /// Detaches the handler before disposing the proxy, so the proxy cannot call back into a
        /// page that is being torn down, and then drops the references to the control and the
        /// master.
        /// </summary>
        public override void Dispose()
        {
            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= SensorSelectCtrl_Execute;
                SensorSelectCtrl.Dispose();
            }
            SensorSelectCtrl = null;

            TMEMControl = null;
            Master = null;
            base.Dispose();
        }
        #endregion Constructor

        /// <summary>
        /// Returns null instead of throwing when TMEMControl or its settings are gone, as they are
        /// after Dispose.
        /// </summary>
        private TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }
        /// <summary>
        /// The selected sensor's settings, or null when selectedSensor is -1 or no longer a valid
        /// key, for example after the sensor was removed.
        /// </summary>
        SensorSettings SelectedSensor
        {
            get
            {
                if (!TMEMControl.Settings.TISF.validSensorKey(selectedSensor))
                    return null;
                return TMEMControl.Settings.TISF.Sensors[selectedSensor];
            }
        }

        #region Visible sensor target flags

        /// <summary>
        /// Target flags offered as checkboxes, in checkbox order. Only these bits are editable on
        /// this page; all other target bits come from PolygonSettings.DefaultTargetFlags when
        /// Targets_Changed rebuilds the value.
        /// </summary>
        internal static List<GeneralTargetFlags> visibleSensorTargetFlags = new List<GeneralTargetFlags>()
        {
                    GeneralTargetFlags.ignore_targets,
                    GeneralTargetFlags.dont_init_tracks,
                    GeneralTargetFlags.dont_associate_with_track,
                    GeneralTargetFlags.stationary_target_can_init_track
                };


        /// <summary>
        /// Here the parameter Master is the StackPanel that receives the checkboxes, not the page's
        /// Master field. One checkbox is added per flag, with the same handler for both Checked and
        /// Unchecked.
        /// </summary>
        private void CreateTargetCheckBoxes(StackPanel Master, RoutedEventHandler func)
        {
            string tip = string.Empty;
            foreach (GeneralTargetFlags flag in visibleSensorTargetFlags)
            {
                CheckBox cb = new CheckBox();
                cb.Content = flag.ToString();
                cb.Checked += new RoutedEventHandler(func);
                cb.Unchecked += new RoutedEventHandler(func);
                Master.Children.Add(cb);

                // Tips are joined as "tip," plus a newline for every flag that has one, so the
                // last tip also ends with a comma; flags without a tip add nothing.
                string ttTxt = PolygonSettings.getToolTip(flag);
                if (ttTxt != null)
                    tip += ttTxt + "," + Environment.NewLine;
            }
            Master.ToolTip = tip;
        }
        #endregion Visible sensor target flags

        /// <summary>
        /// With no sensors in the configuration there is nothing to edit, so the page reports
        /// Forward whatever base.Status holds; otherwise the base value is used.
        /// </summary>
        public override NavigationStatus Status
        {
            get
            {
                if (TMEMControl.Settings.TISF.Sensors.Count == 0)
                    return NavigationStatus.Forward;

                return base.Status;
            }
            set
            {
                base.Status = value;
            }
        }

        /// <summary>
        /// Virtual switch for derived pages: when it returns false, ApplyAllBtn stays collapsed and
        /// UpdateTWButtonsState leaves the button emphasis alone.
        /// </summary>
        protected virtual bool isToolWizard { get { return true; } }
        #region WizardPage implementation
        /// <summary>
        /// The proxy is initialized for DX3D before it is added to HMIControls; OnPageLeave undoes
        /// both in the reverse order.
        /// </summary>
        public override void OnPageEnter()
        {
            (SensorSelectCtrl as IDX3DImpl).initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(SensorSelectCtrl);

            LocationName.Init(Master.settings.TISFFile, Master.settings.TISF.Location.Description);
            // Subscribed on every enter and removed on every leave, so exactly one subscription
            // exists while the page is shown.
            TMEMControl.PropertyChanged += PropertyChangedHandler;

            // The batch helper is told to activate sensor output before the sensor list and
            // selection are rebuilt below.
            Master.tisfBatchHelper.activateSensorOutputViaTMIB();
            // The multi-sensor controls only appear with at least two sensors: with 1 sensor, 1 <
            // 1 is false and they collapse; with 2 they show. ApplyAllBtn also needs isToolWizard.
            LoadAllBtn.Visibility = 1 < TMEMControl.Settings.TISF.Sensors.Count ? Visibility.Visible : Visibility.Collapsed;
            ApplyAllBtn.Visibility = isToolWizard && 1 < TMEMControl.Settings.TISF.Sensors.Count ? Visibility.Visible : Visibility.Collapsed;
            Selector.IsEnabled = 1 < TMEMControl.Settings.TISF.Sensors.Count;
            TMEMControl.Invalidate();

            // Rebuilds the list and selection last, after the proxy and handlers are in place, and
            // only then runs the base enter logic.
            fillExistingSensors();
            base.OnPageEnter();
        }

        /// <summary>
        /// Unsubscribing first keeps late TISFSettings notifications from calling fillData on a
        /// page that is leaving.
        /// </summary>
        public override void OnPageLeave()
        {
            TMEMControl.PropertyChanged -= PropertyChangedHandler;
            (SensorSelectCtrl as IDX3DImpl).deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(SensorSelectCtrl);
            TMEMControl.Invalidate();

            base.OnPageLeave();
        }
        #endregion WizardPage implementation





        /// <summary>
        /// Only Data arguments with the Select action are handled; every other argument type or
        /// action is ignored.
        /// </summary>
        private void SensorSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if( e is SensorSelectProxy.Data)
            {
                SensorSelectProxy.Data data = e as SensorSelectProxy.Data;
                switch (data.action)
                {
                    case SensorSelectProxy.Action.Select:
                        Select(data.key);
                        break;
                }
            }
        }

        #region private helper
        /// <summary>
        /// Clears both the Selector and the proxy, then adds every sensor to both in the order of
        /// Sensors.Values and selects the first one.
        /// </summary>
        private void fillExistingSensors()
        {
            SensorSelectCtrl.Reset();
            Selector.Items.Clear();
            int first = -1;
            foreach (SensorSettings sensor in TMEMControl.Settings.TISF.Sensors.Values)
            {
                if (first < 0)
                    first = sensor.Key;
                Selector.Items.Add(sensor);
                SensorSelectCtrl.AddSensor(sensor.Key);                
            }

            // Reset to -1 so the equality guard in Select does not skip the first sensor when it
            // was also the previous selection. With no sensors, first stays -1, Select(-1) then
            // returns at once and fillData is not run.
            selectedSensor = -1;
            Select(first);
        }

        /// <summary>
        /// selectedSensor is set before fillData runs. fillData sets Selector.SelectedItem, which
        /// can raise Selector_SelectionChanged and call Select again with the same key; the guard
        /// on the first line then returns at once instead of recursing.
        /// </summary>
        private void Select(int key)
        {
            if (selectedSensor == key) return;
            SensorSelectCtrl.Selected = key;
            selectedSensor = key;
            fillData();
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// ResetInfo runs before the key check, so the info boxes are cleared even when there is no
        /// valid sensor to show.
        /// </summary>
        private void fillData()
        {
            ResetInfo();
            if (!TMEMControl.Settings.TISF.validSensorKey(selectedSensor))
                return;
            SensorSettings sensor = TMEMControl.Settings.TISF.Sensors[selectedSensor];
            // The control's per-sensor data is reset each time the sensor is shown.
            TMEMControl.resetSensorData(sensor.Key);

            UpdateTWButtonsState();

            Selector.SelectedItem = sensor;

            // The target ID box is only offered for the UMRR_RR unit family; a null sensor counts
            // as SENSORTYPE_INVALID, which the same test judges.
            DataTarget.Visibility = Unit.IsFamilyUMRR_RR(sensor?.UnitType ?? UnitType.SENSORTYPE_INVALID) ? Visibility.Visible : Visibility.Collapsed;
            tbTargetNumber.Text = TargetNumberShadow;

            try
            {
                // While this flag is true the Checked/Unchecked handlers return without writing
                // flags or committing, so showing a sensor does not count as an edit. The finally
                // block clears it even if a step throws.
                inSetPolygon = true;
                ApplyBtn.BottomRowText = sensor.HMIName;
                LoadBtn.BottomRowText = sensor.HMIName;
                // Hardware load and apply buttons are only enabled for active sensors, matching
                // the IsActive checks in the click handlers and in GetSensorsForBatch.
                LoadBtn.IsEnabled = sensor.IsActive;
                ApplyBtn.IsEnabled = sensor.IsActive;
                btnLoadPoly.IsEnabled = sensor.IsActive;
                btnCommitPoly.IsEnabled = sensor.IsActive;
                // A box is checked only when every bit of its flag is set: with flag 0x6 and
                // stored flags 0x2, (0x2 & 0x6) == 0x2, which is not 0x6, so the box stays
                // unchecked.
                for (int i = 0; i < TWPolygones.visibleTrackFlags.Count; i++)
                {
                    (TrackFlags.Children[i] as CheckBox).IsChecked = (sensor.GeneralTrackFlag & (uint)TWPolygones.visibleTrackFlags[i]) == (uint)TWPolygones.visibleTrackFlags[i];
                }

                for (int i = 0; i < visibleSensorTargetFlags.Count; i++)
                {
                    (TargetsFlags.Children[i] as CheckBox).IsChecked = (sensor.GeneralTargetFlag & (uint)visibleSensorTargetFlags[i]) == (uint)visibleSensorTargetFlags[i];
                }
            }
            finally
            {
                inSetPolygon = false;
            }
        }

        /// <summary>
        /// Clears the polygon info box and collapses the BGW info box together.
        /// </summary>
        private void ResetInfo()
        {
            ResetInfo(txtInfoPoly);
            resetBGWInfo();
        }

        /// <summary>
        /// A null box is skipped. Hidden keeps the box's layout space in WPF, unlike the Collapsed
        /// used by resetBGWInfo.
        /// </summary>
        private void ResetInfo(TextBox info)
        {
            if (info != null)
            {
                info.Text = string.Empty;
                info.Visibility = Visibility.Hidden;
                info.Foreground = System.Windows.Media.Brushes.Black;
            }
        }
        #endregion private helper






        #region context and commit
        /// <summary>
        /// signal user what can be Loaded/Applied to the hardware
        /// </summary>
        private void UpdateTWButtonsState()
        {
            // With no change context, or on a page that is not a tool wizard, the emphasis is left
            // as it is.
            if (isToolWizard == false || Master == null || Master.contextIW == null)
                return;

            CompareTISFResult ChangesSelectedSensor, ChangesAllSensors;
            // GetChanges fills two results, one for the selected sensor and one for all sensors; a
            // button is emphasized when its result reports that not all settings are equal.
            Master.contextIW.GetChanges(selectedSensor, out ChangesSelectedSensor, out ChangesAllSensors);

            ApplyBtn.Emphasized = ChangesSelectedSensor.AreAllSettingsEqual == false;
            ApplyAllBtn.Emphasized = ChangesAllSensors.AreAllSettingsEqual == false;

            btnCommitPoly.Emphasized = ChangesSelectedSensor.AreAllSettingsEqual == false;
        }



        /// <summary>
        /// Resolves the selected sensor, or passes null when the key is invalid, and forwards to
        /// the overload below.
        /// </summary>
        private void CommitChange(CompareTISFResult change, String UndoRedoInfo)
        {
            
            CommitChange(TMEMControl.Settings.TISF.validSensorKey(selectedSensor) ?
                TMEMControl.Settings.TISF.Sensors[selectedSensor] : null
                , change, UndoRedoInfo);
        }

        /// <summary>
        /// The change goes to Master.contextOfWizard. Dispatcher.Invoke runs the button update on
        /// the UI thread, which lets this method be called from BGW steps; on the UI thread it runs
        /// directly.
        /// </summary>
        private void CommitChange(SensorSettings s, CompareTISFResult change, String UndoRedoInfo)
        {
            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
            Dispatcher.Invoke(UpdateTWButtonsState);
        }
        #endregion context


        #region info



        private void resetBGWInfo()
        {
           if(BGWInfo != null) BGWInfo.Visibility = Visibility.Collapsed;
        }



        #endregion info


        #region general events
        /// <summary>
        /// A null selection only clears the sensor-specific labels and hides the target box; a real
        /// sensor goes through Select so that selectedSensor, the proxy and the controls stay in
        /// step.
        /// </summary>
        private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetInfo();
            resetBGWInfo();
            SensorSettings sensor = Selector.SelectedItem as SensorSettings;
            if (sensor == null)
            {
                ApplyBtn.BottomRowText = string.Empty;
                LoadBtn.BottomRowText = string.Empty;
                DataTarget.Visibility = Visibility.Collapsed;
            }
            else
            {
                Select(sensor.Key);
            }
        }
        #region target ID
        /// <summary>
        /// Shows the selected sensor's TargetDeviceID as eight uppercase hex digits, so 0x1A2B
        /// appears as "00001A2B"; with nothing selected it is empty.
        /// </summary>
        String TargetNumberShadow
        {
            get
            {
                SensorSettings sensor = Selector.SelectedItem as SensorSettings;
                if (sensor == null) return string.Empty;
                return sensor.TargetDeviceID.ToString("X8");
            }
            set
            {
                // The setter ignores value and parses the text box itself; both callers pass that
                // same text. When parsing gives null the stored ID is kept.
                object _newTargetID = HexTypeConverter.ParseHexString(tbTargetNumber.Text, CultureInfo.InvariantCulture, typeof(UInt32));
                SensorSettings sensor = Selector.SelectedItem as SensorSettings;
                if (_newTargetID != null && sensor != null)
                {
                    sensor.TargetDeviceID = (UInt32)_newTargetID;
                }
                // Writing the formatted value back normalizes the box, so text that does not parse
                // reverts to the stored ID.
                tbTargetNumber.Text = TargetNumberShadow;
            }
        }

        private void OnTargetNumberChanged(object sender, RoutedEventArgs e)
        {
            TargetNumberShadow = tbTargetNumber.Text;
        }

        /// <summary>
        /// Return stores the ID at once; marking the event handled keeps the key from being
        /// processed further.
        /// </summary>
        private void tbTargetNumber_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                TargetNumberShadow = tbTargetNumber.Text;
            }
        }
        #endregion target ID

        /// <summary>
        /// Set by fillData while it checks boxes from stored flags; the change handlers below do
        /// nothing while it is true.
        /// </summary>
        private bool inSetPolygon { get; set; }

        /// <summary>
        /// Rebuilds GeneralTrackFlag from the visible checkboxes and commits it as a
        /// polygon-settings change with its own undo/redo label.
        /// </summary>
        private void TrackFlag_Changed(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (!TMEMControl.Settings.TISF.validSensorKey(selectedSensor))
                return;

            if (!inSetPolygon)
            {
                SensorSettings sensor = TMEMControl.Settings.TISF.Sensors[selectedSensor];
                // The value starts from the default track flags, not from the sensor's current
                // value, so each bit outside visibleTrackFlags ends up as in the default; only the
                // listed bits follow the checkboxes.
                uint flags = PolygonSettings.DefaultInSpeedTrackFlags;
                
                for( int i = 0; i < TrackFlags.Children.Count; i++)
                {
                    // Child i corresponds to visibleTrackFlags[i], so the order in which
                    // TWPolygones.CreateTrackCheckBoxes adds the boxes must match that list.
                    if ((TrackFlags.Children[i] as CheckBox).IsChecked.Value)
                            flags |= (uint)(TWPolygones.visibleTrackFlags[i]);
                        else
                            flags &= ~(uint)(TWPolygones.visibleTrackFlags[i]);
                }

                sensor.GeneralTrackFlag = flags;
                CommitChange(sensor, new CompareTISFResult() { HasEqualSensorPolygonSettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TrackFlags);
            }
        }

        /// <summary>
        /// Same pattern as TrackFlag_Changed for target flags: start from DefaultTargetFlags, set
        /// or clear each visible bit by checkbox index, store the result and commit.
        /// </summary>
        private void Targets_Changed(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (!TMEMControl.Settings.TISF.validSensorKey(selectedSensor))
                return;

            if (!inSetPolygon)
            {
                SensorSettings sensor = TMEMControl.Settings.TISF.Sensors[selectedSensor];
                uint flags = PolygonSettings.DefaultTargetFlags;
                for (int i = 0; i < TargetsFlags.Children.Count; i++)
                {
                    if ((TargetsFlags.Children[i] as CheckBox).IsChecked.Value)
                        flags |= (uint)(visibleSensorTargetFlags[i]);
                    else
                        flags &= ~(uint)(visibleSensorTargetFlags[i]);
                }

                sensor.GeneralTargetFlag = flags;
                CommitChange(sensor, new CompareTISFResult() { HasEqualSensorPolygonSettings = false },SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TargetFlags);
            }
        }
        #endregion general events










        /// <summary>
        /// Position of the BGW dialog. For a page of 800 by 600 it gives a rectangle at (183, 567),
        /// 792 wide and 83 high.
        /// </summary>
        private Rect getPlaceholder()
        {
            return new Rect(new Point(183, ActualHeight - 33), new Size(ActualWidth - 8, 83));
        }

        #region BGW
        #region BGW buttons
        /// <summary>
        /// Shared handler for the target-ID save button and the polygon commit button, told apart
        /// by sender. Nothing happens without a selected active sensor.
        /// </summary>
        private void btnCommit_Click(object sender, RoutedEventArgs e)
        {
            resetBGWInfo();
            SensorSettings sensor = Selector.SelectedItem as SensorSettings;
            if (sensor == null || sensor.IsActive == false) return;

            if (btnSaveTarget.Equals(sender))
            {
                // save target ID setting //
                if( Unit.IsFamilyUMRR_RR(sensor.UnitType) == false)
                    return;
                // An empty AssResultInfo means success; either communication step that fails sets
                // the error text.
                String AssResultInfo = String.Empty;
                object queryResult = null;
                int bus = tisf.Bus(sensor);
                
                // The query runs first; because of the else-if, the following action is only sent
                // when the query succeeds and the bus is not CommunicationUtils.VirtualChannel.
                if (!Master.BatchHelper.BatchSingleUATQuery(tisf.Bus(sensor), sensor.SensorID, 2000,
                    220, (uint)sensor.TargetDeviceID, MessageType.GET_RESPONSE,
                    ref queryResult, 0, 0, null, 0, 0))
                {
                    AssResultInfo = Properties.Resources.str_IWMAssCompleteInstallation_CommunicationError;
                }
                else if (CommunicationUtils.VirtualChannel != bus &&
                    !Master.BatchHelper.BatchSingleUATAction(bus, sensor.SensorID, 1000, 
                 344, 
                 uint.MaxValue,
                 MessageType.SET_REQUEST, 0, 0, null, 0, 0))
                    AssResultInfo = Properties.Resources.str_IWMAssCompleteInstallation_CommunicationError;
                // This branch runs synchronously on the UI thread, not through Master.BBGW, and
                // reports its result in BGWInfo.
                BatchBackgroundWorker.OnWorkCompleted(BGWInfo, String.Format("{0} {1}", btnSaveTarget.Content, Properties.Resources.TWSensor_TargetIDBoxHeader), AssResultInfo);
            }
            else if (btnCommitPoly.Equals(sender))
            {
                // Polygon apply for the selected sensor only; after the delegate runs,
                // SaveParameterToSensorBGW is the final step and OWCApplyPolyBGW reports the
                // result.
                BGWArguments BGWEx = new BGWArguments(new BGWDelegate[] { ApplyPolygonSettingsBGW },
                    new BGWDelegateArguments(sensor));
                BGWEx.OnWorkCompleted = OWCApplyPolyBGW;
                BGWEx.OnFinalBatch = Master.tisfBatchHelper.SaveParameterToSensorBGW;
                BGWEx.Owner = Root as Window;
                BGWEx.DlgPosition = getPlaceholder();
                BGWEx.FunctionsInfo = new string[] { Properties.Resources.IWRelays_bgwApply_0 };
                // In every run built on this page the percentage array has one entry per delegate
                // plus one more, here 1 delegate and 2 entries; keep that pattern when steps are
                // added or removed.
                BGWEx.FunctionsStartPercentage = new int[] { 5, 90 };
                Master.BBGW.Run(BGWEx);
            }
        }

        /// <summary>
        /// Shared handler for the target-ID load button and the polygon load button, told apart by
        /// sender; only an active selected sensor is used.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            resetBGWInfo();

            SensorSettings sensor = Selector.SelectedItem as SensorSettings;
            if (sensor == null || sensor.IsActive == false) return;

            if (btnLoadTarget.Equals(sender))
            {
                if (Unit.IsFamilyUMRR_RR(sensor.UnitType) == false)
                    return;
                String AssResultInfo = String.Empty;
                object queryResult = null;
                
                // On success the query result is converted to uint and stored as TargetDeviceID,
                // and the box is refreshed through TargetNumberShadow; on failure the stored ID is
                // kept.
                if (Master.BatchHelper.BatchSingleUATQuery(tisf.Bus(sensor), sensor.SensorID, 2000,
                    220, 0,
                    MessageType.GET_REQUEST, ref queryResult, 0, 0, null, 0, 0))
                {
                    sensor.TargetDeviceID = Convert.ToUInt32(queryResult);
                    tbTargetNumber.Text = TargetNumberShadow;
                }
                else
                {
                    AssResultInfo = Properties.Resources.str_IWMAssCompleteInstallation_CommunicationError;
                }
                BatchBackgroundWorker.OnWorkCompleted(BGWInfo, String.Format("{0} {1}", btnLoadTarget.Content, Properties.Resources.TWSensor_TargetIDBoxHeader), AssResultInfo);
            }
            else if (btnLoadPoly.Equals(sender))
            {
                // Pre-fill then fill for the selected sensor; LoadPolygonSettingsGetBGW then reads
                // the values as the final step, and OWCLoadPolyBGW commits them. Three percentage
                // entries match the two delegates plus the final step.
                BGWArguments BGWEx = new BGWArguments(
                    new BGWDelegate[]
                    {
                        LoadPolygonSettingsPreFillBGW,
                        LoadPolygonSettingsFillBGW
                    },
                    new BGWDelegateArguments(sensor));
                BGWEx.OnFinalBatch = LoadPolygonSettingsGetBGW;
                BGWEx.OnWorkCompleted = OWCLoadPolyBGW;
                BGWEx.FunctionsInfo = new string[]
                {
                    Properties.Resources.Info_bgwPrefill,
                    Properties.Resources.IWRelays_bgwLoad_0
                };
                BGWEx.FunctionsStartPercentage = new int[] { 5, 40, 80 };
                BGWEx.Owner = Root as Window;
                BGWEx.DlgPosition = getPlaceholder();
                Master.BBGW.Run(BGWEx);
            }
        }



        /// <summary>
        /// Load and apply for the selected sensor; GetSensorsForBatch(false) gives null when no
        /// active sensor is selected.
        /// </summary>
        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            Load(GetSensorsForBatch(false));
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            Apply(GetSensorsForBatch(false));
        }

        /// <summary>
        /// The "All" buttons batch every active sensor of the configuration.
        /// </summary>
        private void ButtonLoadAll_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            Load(GetSensorsForBatch(true));
        }

        private void ButtonApplyAll_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            Apply(GetSensorsForBatch(true));
        }
        #endregion BGW buttons

        #region Property Changed
        /// <summary>
        /// Only the "TISFSettings" property, matched exactly, triggers a refresh of the shown
        /// sensor; other property names are ignored.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("TISFSettings"))
            {
                fillData();
            }
        }
        #endregion Property Changed

        #region BGW Apply

        /// <summary>
        /// With all set, returns every active sensor from Master.settings.TISF, possibly an empty
        /// array; otherwise a one-element array with the selected sensor if it is active, else
        /// null.
        /// </summary>
        private SensorSettings[] GetSensorsForBatch(bool all)
        {
            if (all)
                return Master.settings.TISF.Sensors.Values.Where(a => a.IsActive).ToArray();
            else if (SelectedSensor != null && SelectedSensor.IsActive)
                return new SensorSettings[] { SelectedSensor };
            else
                return null;
        }

        /// <summary>
        /// Null or empty input returns at once. Any exception thrown while preparing or starting
        /// the run is caught here and not reported.
        /// </summary>
        private void Apply(SensorSettings[] sensors)
        {
            try
            {
                if (sensors == null || !sensors.Any()) return;

                // check relay connection - adjust relays if they have changed
                foreach (var s in sensors)
                    (TMEMControl.getSensorData(s.Key))?.adjustRelaysToConnection(tisf);

                // The run works on the devices tisf returns for these sensors rather than on the
                // sensor array itself.
                object[] devices = tisf.GetDevicesForSensors(sensors);

                foreach (var sensor in sensors)
                    TMEMControl.resetSensorData(sensor.Key);

                // Seven steps plus SaveParameterToDevicesBGW as the final step give the eight
                // percentage entries below; OWCApplyBGW handles completion.
                BGWArguments BGWEx = new BGWArguments(
                    new BGWDelegate[]
                    {
                        TISFBatchHelper.EnsureHWVersionBGW,
                        ApplySensorPositionBGW,
                        QueryCheckSensorFixedParametersBGW,
                        LoadCheckSensorFixedParametersBGW,
                        ApplySensorSettingsBGW,
                        TISFBatchHelper.ApplyTMIBSettingsBGW,
                        DeactivateDebugBGW
                    },
                    new BGWDelegateArguments(devices));
                BGWEx.OnWorkCompleted = OWCApplyBGW;
                BGWEx.OnFinalBatch = SaveParameterToDevicesBGW;
                BGWEx.Owner = Root as Window;
                BGWEx.DlgPosition = getPlaceholder();
                BGWEx.FunctionsInfo = new string[]
                {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.IWRelays_bgwApply_0
                };
                BGWEx.FunctionsStartPercentage = new int[] { 2, 5, 10, 12, 14, 80, 92, 97 };
                Master.BBGW.Run(BGWEx);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the polygon settings of each sensor in the context. The first exception stops the
        /// loop and its message becomes the step's result; an empty string means success, as in the
        /// other steps.
        /// </summary>
        internal static String ApplyPolygonSettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {
                foreach (SensorSettings s in sList)
                {

                    Master.tisfBatchHelper.sendPolygonSettings(s.Key);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same sending loop as ApplyPolygonSettingsBGW: each sensor's polygon settings, an
        /// exception message on failure, empty on success.
        /// </summary>
        internal static String ReinitPolygonsSettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {
                foreach (SensorSettings s in sList)
                {
                    Master.tisfBatchHelper.sendPolygonSettings(s.Key);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// The sensor list is not used; the context only has to be non-null for the polygon status
        /// parameter update to run.
        /// </summary>
        internal static String UpdateStastusRequestsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            Master.tisfBatchHelper.UpdateHWParameter_PolygonStatus();

            return string.Empty;
        }


        /// <summary>
        /// Pre-fill step of the polygon load, one call per sensor. Exceptions are not caught here.
        /// </summary>
        internal static String LoadPolygonSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            foreach (SensorSettings s in Context.Sensors)
            {
                Master.tisfBatchHelper.loadPolygonSettings_PreFill(s.Key);
            }

            return string.Empty;
        }

        /// <summary>
        /// Fill step of the polygon load, one call per sensor, run after the pre-fill step.
        /// </summary>
        internal static String LoadPolygonSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            foreach (SensorSettings s in Context.Sensors)
            {
                Master.tisfBatchHelper.loadPolygonSettings_Fill(s.Key);
            }

            return string.Empty;
        }

        /// <summary>
        /// Instance method because it uses TMEMControl and the Dispatcher. Only the first sensor is
        /// read, matching the single-sensor context built in btnLoad_Click.
        /// </summary>
        internal String LoadPolygonSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            if (sList.Count > 0)
            {
                int key = sList[0].Key;
                Master.tisfBatchHelper.loadPolygonSettings_GetValues(key);

                // Each loaded polygon is replaced by the result of addExtPolygon for the sensor,
                // walking the list from the last index down to 0.
                SensorCompleteData scData = TMEMControl.getSensorLoadData(key);
                // set missing informations for direction calculation handling //
                for (int i = scData.polygons.Count - 1; i >= 0; i--)
                {
                    scData.polygons[i] = TMEMControl.Settings.TISF.addExtPolygon(scData.polygons[i], sList[0]);
                }

                // fillData touches WPF controls, so it is run through the Dispatcher on the UI
                // thread.
                Dispatcher.Invoke(fillData);
            }

            return string.Empty;
        }

        /// <summary>
        /// Pre-fills the frequency settings query for each sensor; the values are read and checked
        /// in the next step.
        /// </summary>
        internal static String QueryCheckSensorFixedParametersBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {
                foreach (SensorSettings s in sList)
                {
                    Master.tisfBatchHelper.loadSensorFrequencySettings_PreFill(s.Key);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }


        /// <summary>
        /// Reads the frequency settings of each active sensor and checks them against the region
        /// restrictions. Two invalid sensors named A and B give "\nA\nB\n" followed by the
        /// invalid-installation text; an exception gives "\n" plus that text; all valid gives an
        /// empty string.
        /// </summary>
        internal static String LoadCheckSensorFixedParametersBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            string InvalidSensorList = string.Empty;
            if (Context == null) return InvalidSensorList;

            List<SensorSettings> sList = Context.Sensors;
            try
            {
                foreach (SensorSettings s in sList)
                {
                    if (s.IsActive)
                    {
                        Master.tisfBatchHelper.loadSensorFrequencySettings_GetValue(s.Key);

                        if (!Master.validFrequencySettings(s.Key, Master.RegionRestrictions(s)))
                        {
                            if (string.IsNullOrEmpty(InvalidSensorList))
                                InvalidSensorList = "\n";
                            InvalidSensorList += s.HMIName + "\n";
                        }                            
                    }
                }
            }
            catch
            {
                InvalidSensorList = "\n";
            }

            if (!string.IsNullOrEmpty(InvalidSensorList))
                InvalidSensorList += Properties.Resources.IWSensor_CompleteInstallation_Invalid;

            return InvalidSensorList;
        }

        /// <summary>
        /// For each sensor the CC settings are sent before the position settings; an exception
        /// stops the loop and its message is returned.
        /// </summary>
        internal static String ApplySensorPositionBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {

                foreach (SensorSettings s in sList)
                {
                    Master.tisfBatchHelper.sendSensorCCSettings(s.Key);
                    Master.tisfBatchHelper.sendSensorPositionSettings(s.Key);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates and sends the settings batch of each sensor; failure returns the exception
        /// message.
        /// </summary>
        internal static String ApplySensorSettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {

                foreach (SensorSettings s in sList)
                {
                        Master.tisfBatchHelper.createSendSensorBatch(s.Key);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }
        /// <summary>
        /// Deactivates debug on each sensor as the last step of Apply; failure returns the
        /// exception message.
        /// </summary>
        internal static string DeactivateDebugBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {
                foreach (SensorSettings s in sList)
                {
                        Master.tisfBatchHelper.deactivateDebug(s.Key);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Function to save the given Parameters
        /// </summary>
        /// <param name="Master">Interface to form</param>
        /// <param name="Context">Context which was given in the BGW constructor.</param>
        internal static string SaveParameterToDevicesBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            // The TMIB save only runs when the sensor save returned an empty string; the result of
            // the TMIB save is not returned.
            string Result = Master.tisfBatchHelper.SaveParameterToSensorBGW(Master, Context);
            if (String.IsNullOrEmpty(Result))
                Master.tisfBatchHelper.SaveParameterToTMIBBGW(Master, Context);
            return Result;
        }

        #endregion BGW Apply

        #region BGW Load

        /// <summary>
        /// Only a null array ends Load early. The load data in TMEMControl is cleared before the
        /// run, so the later steps start from empty load data.
        /// </summary>
        private void Load(SensorSettings[] sensors)
        {
            try
            {
                if (sensors == null) return;
                TMEMControl.resetSensorLoadData();

                // Five steps plus LoadSensorSettingsCommitBGW as the final step give the six
                // percentage entries below; OWCLoadBGW handles completion.
                BGWArguments BGWEx = new BGWArguments(
                    new BGWDelegate[]
                    {
                        TISFBatchHelper.EnsureHWVersionBGW,
                        LoadSensorSettingsPreFillPrerequisitesBGW,
                        LoadSensorSettingsPreFillBGW,
                        LoadSensorSettingsFillBGW,
                        LoadSensorSettingsGetBGW
                    },
                    new BGWDelegateArguments(sensors));
                BGWEx.OnFinalBatch = LoadSensorSettingsCommitBGW;
                BGWEx.OnWorkCompleted = OWCLoadBGW;
                BGWEx.FunctionsInfo = new string[]
                {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.Info_bgwPrefill,
                    Properties.Resources.Info_bgwPrefill,
                    Properties.Resources.IWRelays_bgwLoad_0
                };
                BGWEx.FunctionsStartPercentage = new int[] { 2, 5, 9, 30, 95, 98 };
                BGWEx.Owner = Root as Window;
                BGWEx.DlgPosition = getPlaceholder();
                Master.BBGW.Run(BGWEx);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Pre-Function to pre fill the 'Pos Settings' of the batch provide by tisfBatchHelper.
        /// This needs to be separated from LoadSensorSettingsPreFillBGW because LoadSensorSettingsPreFillBGW needs Position Settings from this batch...
        /// </summary>
        /// <param name="Master">Interface to form</param>
        /// <param name="Context">Context which was given in the BGW constructor.</param>
        internal static String LoadSensorSettingsPreFillPrerequisitesBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            // Builds the prerequisite part of the load batch for every sensor; the first exception
            // ends the loop with its message.
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {
                    foreach (SensorSettings s in sList)
                    {
                        Master.tisfBatchHelper.createLoadSensorBatch_PreFillPrerequisites(s.Key);
                    }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }


        /// <summary>
        /// Pre-Function to pre fill the 'Misc Settings' and 'Fix Settings' of the batch provide by tisfBatchHelper 
        /// and to determine the sensor position if needed.
        /// </summary>
        /// <param name="Master">Interface to form</param>
        /// <param name="Context">Context which was given in the BGW constructor.</param>
        internal static String LoadSensorSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            try
            {
                // Position updating is switched on for every sensor position before the pre-fill
                // runs; LoadSensorSettingsGetBGW switches it off again.
                Master.tisfBatchHelper.DoUpdateSensorPosition = true;
                Master.tisfBatchHelper.SensorPostionsToHandle = TISFBatchHelper.SensorPostionsFlags.All;
                foreach (SensorSettings s in sList)
                {
                    Master.tisfBatchHelper.startSensorPositionOutput(s.Key);
                    Master.tisfBatchHelper.createLoadSensorBatch_PreFill(s.Key);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// For each sensor the position values are read before the fill batch is built. Exceptions
        /// are not caught here.
        /// </summary>
        internal static String LoadSensorSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;

            foreach (SensorSettings s in Context.Sensors)
            {
                Master.tisfBatchHelper.loadSensorPositionSettings_GetValues(s.Key);
                Master.tisfBatchHelper.createLoadSensorBatch_Fill(s.Key);
            }

            return string.Empty;
        }

        /// <summary>
        /// Function to evaluate the result of the batch.
        /// </summary>
        /// <param name="Master">Interface to form</param>
        /// <param name="Context">Context which was given in the BGW constructor.</param>
        internal String LoadSensorSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            List<SensorSettings> sList = Context.Sensors;

            // Position updating is switched off before the batch values are read for each sensor.
            Master.tisfBatchHelper.DoUpdateSensorPosition = false;
            Master.tisfBatchHelper.SensorPostionsToHandle = TISFBatchHelper.SensorPostionsFlags.All;
            foreach (SensorSettings s in sList)
            {
                Master.tisfBatchHelper.LoadSensorBatch_GetValues(s.Key);
            }
            // The lane results are taken over on the UI thread, and the returned string becomes
            // this step's result.
            return Dispatcher.Invoke(new Func<List<SensorSettings>,String>(TakeOverLoadLanesResults), sList) as String;
        }

        /// <summary>
        /// Function to transfer the results into the active configuration
        /// </summary>
        /// <param name="Master">Interface to form</param>
        /// <param name="Context">Context which was given in the BGW constructor.</param>
        internal String LoadSensorSettingsCommitBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            List<SensorSettings> sList = Context.Sensors;
            // Runs TakeOverLoadResults on the UI thread as the final step of Load; its string
            // becomes the result.
            return Dispatcher.Invoke(new Func<List<SensorSettings>, String>(TakeOverLoadResults), sList) as String;
        }

        /// <summary>
        /// Commits the loaded lane values for one sensor and resets that sensor's control data; it
        /// returns an empty string.
        /// </summary>
        private String TakeOverLoadLanesResults(SensorSettings s)
        {
                Master.tisfBatchHelper.loadLaneSettings_CommitValues(s.Key);
                TMEMControl.resetSensorData(s.Key);
            
            return string.Empty;
        }
        /// <summary>
        /// Joins the per-sensor results with spaces and trims them; since each returns an empty
        /// string, three sensors give "   ", which trims to "".
        /// </summary>
        private String TakeOverLoadLanesResults(List<SensorSettings> sList)
        {
            string ret = string.Empty;
            foreach (SensorSettings s in sList)
            {
                ret += " " + TakeOverLoadLanesResults(s);
            }
            return ret.Trim();
        }

        /// <summary>
        /// Commits the loaded batch values, completes each loaded polygon with addExtPolygon, then
        /// records the change as a sensor change with the no-undo marker string instead of a
        /// visible label. Sensors without load data skip the polygon step.
        /// </summary>
        private String TakeOverLoadResults(SensorSettings s)
        {
            Master.tisfBatchHelper.LoadSensorBatch_CommitValues(s.Key);
            SensorCompleteData sData = TMEMControl.getSensorLoadData(s.Key);
            if (sData != null)
            {
                for (int i = sData.polygons.Count - 1; i >= 0; i--)
                {                    
                    // set missing informations for direction calculation handling //
                    sData.polygons[i] = TMEMControl.Settings.TISF.addExtPolygon(sData.polygons[i], s);
                }
            }


            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false }, "#noUndoRedoEvent");

            return string.Empty;
        }
        /// <summary>
        /// After all sensors are taken over, lane direction types are checked once, then the page
        /// is refreshed.
        /// </summary>
        private String TakeOverLoadResults(List<SensorSettings> sList)
        {
            string ret = string.Empty;
            foreach (SensorSettings s in sList)
            {
                ret += " " + TakeOverLoadResults(s);
            }

            CheckDirectionType();
            fillData();

            return ret.Trim();
        }

        /// <summary>
        /// For each lane, checks whether any zone on that lane has a trigger whose MeasLine is the
        /// zone's key and whose predefined app is TripwireAntipole. If none does and the lane is
        /// bidirectional, the lane is set to BothDirections; lanes with such a trigger keep their
        /// current type.
        /// </summary>
        private void CheckDirectionType()
        {
            foreach (LaneSettings lane in TMEMControl.Settings.TISF.Lanes.Values)
            {
                bool onlyLane = false;
                foreach (ZoneSettings zone in TMEMControl.Settings.TISF.Zones.Values)
                {
                    if (zone.Lane == lane.Key)
                    {
                        foreach (TriggerSettings trigger in TMEMControl.Settings.TISF.Trigger.Values)
                        {
                            if (trigger.MeasLine == zone.Key && trigger.TriggerPointSettings.PredefinedTriggerApp == PredefinedTriggerApps.TripwireAntipole)
                            {
                                onlyLane = true;
                            }
                        }
                    }
                }
                if (onlyLane == false && lane.BiDirectional == true)
                {
                    lane.TrafficDirectionType = LaneSettings.LaneTrafficDirectionType.BothDirections;
                }
            }
        }
        #endregion BGW Load

        #region Background Worker Complete Handling

        /// <summary>
        /// A single sensor is committed with its own undo/redo label; for several sensors one
        /// COMMIT event is raised on Root instead. The result is shown in every case, even on
        /// failure.
        /// </summary>
        private void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
        {

            if (Context != null)
            {
                string UndoRedoEventInfo = SmartFrame.WPF.Controls.Properties.Resources.btnLoadText + " " + Properties.Resources.str_SensorElement;
                if (Context.Sensors.Count == 1)
                {
                    CommitChange(Context.Sensors[0], new CompareTISFResult(), UndoRedoEventInfo);
                }
                else
                {
                    Root.RaiseUndoRedoEvent(UndoRedoCommands.COMMIT, UndoRedoEventInfo);
                }
            }

            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        /// <summary>
        /// Only a result that is empty or whitespace counts as success; then each sensor is
        /// committed to contextIW with a null comparison and the no-undo marker. The buttons are
        /// refreshed whatever the result.
        /// </summary>
        private void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
        {
            if (String.IsNullOrWhiteSpace(Result) && Context != null)
            {
                // no commit, but overwrite context witch applied settings
                foreach (SensorSettings s in Context.Sensors)
                    Master.contextIW.CommitChange(s, null, "#noUndoRedoEvent");
            }
            // in every case update User Control:
            Dispatcher.Invoke(UpdateTWButtonsState);
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }


        /// <summary>
        /// Records loaded polygon settings with an inverted comparison. Several sensors are
        /// committed one by one with the no-undo marker, followed by one COMMIT event, so the whole
        /// load undoes as one step.
        /// </summary>
        private void OWCLoadPolyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
        {
            if (Context != null)
            {
                InvertedCompareTISFResult LoadCompare = new InvertedCompareTISFResult() { HasEqualSensorPolygonSettings = false };
                string UndoRedoEventInfo = SmartFrame.WPF.Controls.Properties.Resources.btnLoadText + " " + Properties.Resources.TWSensor_PolygonBoxHeader;
                if (Context.Sensors.Count == 1)
                    CommitChange(Context.Sensors[0], LoadCompare, UndoRedoEventInfo);
                else
                {
                    foreach (SensorSettings s in Context.Sensors)
                    {
                        CommitChange(s, LoadCompare, "#noUndoRedoEvent");
                    }

                    Root.RaiseUndoRedoEvent(UndoRedoCommands.COMMIT, UndoRedoEventInfo);
                }
            }
            BatchBackgroundWorker.OnWorkCompleted(txtInfoPoly, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        /// <summary>
        /// After a successful polygon apply, each sensor is committed with an inverted comparison
        /// and the no-undo marker; a failed result only shows the message in txtInfoPoly.
        /// </summary>
        private void OWCApplyPolyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
        {
            if (String.IsNullOrWhiteSpace(Result) && Context != null)
            {
                // no commit, but overwrite context with applied settings
                foreach (SensorSettings s in Context.Sensors)
                {
                    CommitChange(s, new InvertedCompareTISFResult() { HasEqualSensorPolygonSettings = false }, "#noUndoRedoEvent");
                }
            }
            BatchBackgroundWorker.OnWorkCompleted(txtInfoPoly, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }
        #endregion Background Worker Complete Handling
        #endregion BGW
    }
}
