/*
 * Lets the user pick one sensor, either from the combo box or by clicking it in the 3D view, and
 * edit that sensor's relay assignment, its failsafe settings and a live test-relay mask. Slider,
 * checkbox and matrix handlers write straight into the selected SensorSettings and record an undo
 * entry through Master.contextOfWizard.CommitChange; this recording is skipped while the sensor
 * list is being rebuilt. Load and Apply buttons queue jobs on Master.BBGW: a hardware-version
 * step, a per-sensor send or fill step, and, where set, a final step whose read-back refreshes the
 * page on the UI dispatcher. On entry the page saves the beam visibility, rebuilds the sensor list
 * and subscribes to control changes. When leaving, it unsubscribes, sends zero test masks and
 * restores the beams. The flags UpdatingDialogFields, inReinitSensors and inMapingChangedLevel
 * stop programmatic control updates from being treated as user edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.WPF.Controls;
using Res = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;
using ResCommon = SmartFrame.WPF.Controls.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaktionslogik für IWRelays.xaml
    /// </summary>
    public partial class IWRelays : WPF.Controls.WizardPage
    {
        /// <summary>
        /// 3D proxy that reports clicks on sensors through Execute; created here, re-registered
        /// with the control by ReinitSensors and removed again in OnPageLeave.
        /// </summary>
        private ControlProxies.SensorSelectProxy SensorSelectCtrl;
        /// <summary>
        /// Copy of the beam visibility taken in OnPageEnter and written back in OnPageLeave,
        /// because UpdateTWButtons hides the beams of unselected sensors while this page is shown.
        /// </summary>
        private List<bool> orgSensorVisibility = new List<bool>();
        private View_TMEMConfigurator Master = null;
        private MDXTMEMControl TMEMControl = null;
        /// <summary>
        /// True while code fills controls itself; TestRelay_MappingChanged checks it so that
        /// refilling the test matrix does not send masks to the hardware.
        /// </summary>
        private bool UpdatingDialogFields;
        /// <summary>
        /// Nesting depth of the two mapping-changed handlers; an undo entry is committed only when
        /// the depth is back to 0 after the outermost call.
        /// </summary>
        private int inMapingChangedLevel;
        /// <summary>
        /// While true, CommitChange returns at once, so the selection changes caused by rebuilding
        /// the sensor list do not create undo entries.
        /// </summary>
        private bool inReinitSensors;

        /// <summary>
        /// Sets ranges, defaults, text converters and step sizes of the failsafe sliders. The
        /// default values equal what SetDefaultsFS writes: delays of 100, 10 and 100 are passed
        /// through TimeDelay, and the thresholds are 300, 300, 5 and 30 with hysteresis 30. Because
        /// of this, SetDefaultFSBtnEnableUpdate can compare the sliders with their defaults.
        /// </summary>
        public IWRelays(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            TMEMControl = Master.form.MDXControl;
            InitializeComponent();

            // The test expander starts open; of the two rain sliders only FSRainLevel2 is shown
            // until UpdateFSSensorData picks one by the sensor's support.
            expRelTest.IsExpanded = true;
            FSRainLevel.Visibility = Visibility.Collapsed;
            FSRainLevel2.Visibility = Visibility.Visible;

            KeyText = Res.str_Outputs;
            Title = Res.str_Outputs;
            Subtitle = Res.str_IWRelays_Subtitle;

            // The proxy talks to the same control as the page, and its Execute events drive
            // SelectCtrl_Execute.
            SensorSelectCtrl = new ControlProxies.SensorSelectProxy(TMEMControl);
            SensorSelectCtrl.Execute += SelectCtrl_Execute;
            SensorSelectCtrl.Visible = true;
            SensorSelectCtrl.Active = true;

            // The three delay sliders share one range, so changing it here changes all three;
            // their values are in the unit returned by TimeDelay, and OnDelayValueChanged converts
            // them back with CycleDelay.
            FSInterferenceDelay.Min = FSRainDelay.Min = FSBlindDelay.Min = 0.05;
            FSInterferenceDelay.Max = FSRainDelay.Max = FSBlindDelay.Max = TISF.SensorSettings.TimeDelay(10000) / 10d;
            FSBlindLevel.Max = FSInterferenceLevel.Max = 1000;
            // Two rain level sliders with different ranges (0 to 6 and 4 to 100) exist, and
            // UpdateFSSensorData shows at most one of them for a sensor.
            FSRainLevel.Min = 0;
            FSRainLevel.Max = 6;
            FSRainLevel2.Min = 4;
            FSRainLevel2.Max = 100;
            Hysteresis.Max = 300;

            // Delay defaults go through TimeDelay so they are in the same unit as the Value that
            // UpdateFSSensorData assigns, which keeps the default comparison meaningful.
            FSBlindDelay.DefaultValue = TISF.SensorSettings.TimeDelay(100);
            FSBlindLevel.DefaultValue = 300;
            FSInterferenceDelay.DefaultValue = TISF.SensorSettings.TimeDelay(10);
            FSInterferenceLevel.DefaultValue = 300;
            FSRainDelay.DefaultValue = TISF.SensorSettings.TimeDelay(100);
            FSRainLevel.DefaultValue = 5;
            FSRainLevel2.DefaultValue = 30;
            Hysteresis.DefaultValue = 30;

            // All level sliders and the hysteresis slider share one converter instance; the three
            // delay sliders share a second one.
            FSBlindLevel.TextConverter = FSRainLevel.TextConverter = FSRainLevel2.TextConverter = FSInterferenceLevel.TextConverter = Hysteresis.TextConverter = new SmartFrame.Generic.TypeConverters.FloatTypeConverter0();
            FSBlindDelay.TextConverter = FSRainDelay.TextConverter = FSInterferenceDelay.TextConverter = new SmartFrame.Generic.TypeConverters.FloatTypeConverter2();

            FSBlindLevel.Slider.SmallChange = FSInterferenceLevel.Slider.SmallChange = 10;
            FSBlindLevel.Slider.LargeChange = FSInterferenceLevel.Slider.LargeChange = 100;
            FSBlindLevel.Slider.TickFrequency = FSInterferenceLevel.Slider.TickFrequency = 50;
            // The chained assignment sets large change, small change and tick frequency of
            // FSRainLevel to 1, as well as the small change of FSRainLevel2; with snapping,
            // FSRainLevel moves in whole steps only.
            FSRainLevel.Slider.LargeChange = FSRainLevel.Slider.SmallChange = FSRainLevel.Slider.TickFrequency = FSRainLevel2.Slider.SmallChange = 1;
            FSRainLevel.Slider.IsSnapToTickEnabled = true;

            FSRainLevel2.Slider.LargeChange = 10;
            FSRainLevel2.Slider.TickFrequency = 1;
            FSRainLevel2.Slider.IsSnapToTickEnabled = true;

            FSBlindDelay.Slider.SmallChange = FSRainDelay.Slider.SmallChange = FSInterferenceDelay.Slider.SmallChange = 1;
            FSBlindDelay.Slider.LargeChange = FSRainDelay.Slider.LargeChange = FSInterferenceDelay.Slider.LargeChange =
                FSBlindDelay.Slider.TickFrequency = FSRainDelay.Slider.TickFrequency = FSInterferenceDelay.Slider.TickFrequency = 10;

            Hysteresis.Slider.LargeChange = Hysteresis.Slider.TickFrequency = 10;
            Hysteresis.Slider.SmallChange = 1;
        }

        #region Page management

        /// <summary>
        /// Handlers are detached before each matrix is disposed so no mapping event reaches a page
        /// being torn down; references are then cleared before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (rmActiveRelays != null)
            {
                rmActiveRelays.MappingChanged -= OnRelayMappingChanged;
                rmActiveRelays.Dispose();
                rmActiveRelays = null;
            }

            if (rmFSRelays != null)
            {
                rmFSRelays.MappingChanged -= OnFSRelayMappingChanged;
                rmFSRelays.Dispose();
                rmFSRelays = null;
            }

            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= SelectCtrl_Execute;
                SensorSelectCtrl.Dispose();
            }
            SensorSelectCtrl = null;
            TMEMControl = null;
            Master = null;
            base.Dispose();
        }

        /// <summary>
        /// The visibility copy is taken before ReinitSensors, whose selection change can reach
        /// UpdateTWButtons and alter beam visibility; the copy therefore holds the state from
        /// before this page was shown.
        /// </summary>
        public override void OnPageEnter()
        {
            base.OnPageEnter();
            // A new list is built so that later changes to SensorBeamVisible do not alter the
            // saved state.
            orgSensorVisibility = new List<bool>(TMEMControl.Settings.SensorBeamVisible);

            ReinitSensors();

            // Paired with the removal in OnPageLeaving; entering the page again without leaving
            // would attach the handler a second time.
            TMEMControl.PropertyChanged += PropertyChangedHandler;

            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Unsubscribes through Master.form.MDXControl, which is the same object stored in
        /// TMEMControl by the constructor. ClearTestRelays then sends a zero mask to each sensor
        /// that still has test relays set.
        /// </summary>
        public override bool OnPageLeaving()
        {
            Master.form.MDXControl.PropertyChanged -= PropertyChangedHandler;
            ClearTestRelays();
            return base.OnPageLeaving();
        }

        /// <summary>
        /// Removes the select proxy from the 3D scene and the HMI list, then assigns the saved list
        /// back so beams hidden by this page reappear.
        /// </summary>
        public override void OnPageLeave()
        {
            SensorSelectCtrl.deInitDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Remove(SensorSelectCtrl);

            TMEMControl.Settings.SensorBeamVisible = orgSensorVisibility;
            base.OnPageLeave();
        }

        #endregion

        #region Control handling

        /// <summary>
        /// Only the Select action is handled; the key is validated before use. Setting
        /// cbDevice.SelectedItem runs the selection handler, which loads the sensor's data into the
        /// page.
        /// </summary>
        private void SelectCtrl_Execute(object sender, MouseEventArgs e)
        {
            if (!(e is SmartFrame.Modules.View.TMEMConfigurator.ControlProxies.SensorSelectProxy.Data))
                return;

            var Data = (e as SmartFrame.Modules.View.TMEMConfigurator.ControlProxies.SensorSelectProxy.Data);
            switch (Data.action)
            {
                case ControlProxies.SensorSelectProxy.Action.Select:
                    if (TMEMControl.Settings.TISF.validSensorKey(Data.key))
                    {
                        cbDevice.SelectedItem = TMEMControl.Settings.TISF.Sensors[Data.key];
                        SensorSelectCtrl.Selected = Data.key;
                        TMEMControl.Invalidate();
                    }
                    break;
            }
        }

        /// <summary>
        /// Position and size of the background-job dialog, derived from the page's current
        /// ActualWidth and ActualHeight so it sits along the bottom of the page.
        /// </summary>
        private Rect getPlaceholder()
        {
            var r = Root as Window;
            return new Rect(new Point(194 - 10, ActualHeight - 35), new Size(ActualWidth - 6, 80));
        }

        /// <summary>
        /// Called at the start of each user action so the result text of an earlier background job
        /// does not linger; it is guarded because txtInfo can be null.
        /// </summary>
        private void ResetInfo()
        {
            if (txtInfo != null)
            {
                txtInfo.Text = String.Empty;
                txtInfo.Visibility = Visibility.Hidden;
                txtInfo.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Rebinds the page to the newly selected sensor, or disables and hides the editing parts
        /// when nothing is selected; both paths end by updating beam visibility and the test
        /// matrix.
        /// </summary>
        private void OncbDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetInfo();

            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (s != null)
            {
                TMEMControl.getSensorData(s.Key);

                // Keeps the 3D highlight in step with the combo box when the selection came from
                // the list.
                SensorSelectCtrl.Selected = s.Key;

                ApplyFSBtn.BottomRowText = ApplyBtn.BottomRowText = s.HMIName;
                LoadFSBtn.BottomRowText = LoadBtn.BottomRowText = s.HMIName;
                // Load and apply buttons are enabled only for active sensors, matching
                // GetSensorsForBatch, which returns null for an inactive selected sensor.
                LoadFSBtn.IsEnabled = LoadBtn.IsEnabled = ApplyFSBtn.IsEnabled = ApplyBtn.IsEnabled = s.IsActive;

                // A dependency property raises its change callback only when the value changes.
                // Assigning the placeholder first guarantees that OnRelaysPropertyChanged rebuilds
                // the matrix even if s.Relays is the object already shown.
                Relays = dummyRelaySettings;
                Relays = s.Relays;

                UpdateFSSensorData();

                rmFSRelays.Visibility = Visibility.Visible;
                TMEMControl.Invalidate();
            }
            else
            {
                ApplyFSBtn.BottomRowText = ApplyBtn.BottomRowText = LoadFSBtn.BottomRowText = LoadBtn.BottomRowText = String.Empty;
                LoadFSBtn.IsEnabled = LoadBtn.IsEnabled = ApplyFSBtn.IsEnabled = ApplyBtn.IsEnabled = false;

                // With no sensor there is nothing to map, so both relay matrices are hidden.
                rmFSRelays.Visibility = rmActiveRelays.Visibility = Visibility.Hidden;
            }

            // Passing a null sensor makes every beam visible.
            UpdateTWButtons(s);
            UpdateTestRelays();
        }

        #endregion

        #region Commit helper

        /// <summary>
        /// Forwards an edit to the wizard context as an undo/redo entry; edits caused by
        /// ReinitSensors are dropped so a rebuild does not fill the history.
        /// </summary>
        protected void CommitChange(object s, SmartFrame.Modules.View.TMEMConfigurator.TISF.CompareTISFResult change, String UndoRedoInfo)
        {
            if (inReinitSensors) return;

            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
        }

        #endregion

        #region Default button handling

        /// <summary>
        /// The sender check keeps this handler tied to its button; without an argument,
        /// GetSensorsForBatch gives only the selected sensor, and only when it is active.
        /// </summary>
        private void SetDefaultsFSBtn_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (SetDefaultsFSBtn == sender)
                SetDefaultsFS(GetSensorsForBatch());
        }

        /// <summary>
        /// The check is queued with BeginInvoke so it runs after pending control updates, such as
        /// slider values set by UpdateFSSensorData, have been applied. The button is enabled when
        /// any slider differs from its default, when the mode is not Rain plus Blind, or when any
        /// of the 64 failsafe relays is unchecked. For example, with every relay cell set,
        /// GetRmFSRelayMask returns all 64 bits, so that last test is false.
        /// </summary>
        private void SetDefaultFSBtnEnableUpdate()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SetDefaultsFSEnable = FSBlindDelay.DefaultValue != FSBlindDelay.Value ||
                FSBlindLevel.DefaultValue != FSBlindLevel.Value ||
                FSInterferenceDelay.DefaultValue != FSInterferenceDelay.Value ||
                FSInterferenceLevel.DefaultValue != FSInterferenceLevel.Value ||
                FSRainDelay.DefaultValue != FSRainDelay.Value ||
                FSRainLevel.DefaultValue != FSRainLevel.Value ||
                FSRainLevel2.DefaultValue != FSRainLevel2.Value ||
                Hysteresis.DefaultValue != Hysteresis.Value ||
                CurrentFSMode != (byte)(TISF.SensorSettings.FSModes.Rain | TISF.SensorSettings.FSModes.Blind) ||
                0xFFFFFFFFFFFFFFFF != GetRmFSRelayMask(rmFSRelays);
            }));    
        }

        /// <summary>
        /// Builds the failsafe mode byte from the three checkboxes; an unchecked or undetermined
        /// box adds no bit. For example, only Rain and Blind checked gives the same value as the
        /// default combination tested above.
        /// </summary>
        private int CurrentFSMode => (FSInterference.IsChecked.GetValueOrDefault() ? (byte)TISF.SensorSettings.FSModes.Interference : 0x00) |
                                     (FSBlind.IsChecked.GetValueOrDefault() ? (byte)TISF.SensorSettings.FSModes.Blind : 0x00) |
                                     (FSRain.IsChecked.GetValueOrDefault() ? (byte)TISF.SensorSettings.FSModes.Rain : 0x00);

        /// <summary>
        /// One handler serves both load buttons and tells them apart by sender; it acts on the
        /// selected active sensor only.
        /// </summary>
        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (LoadFSBtn == sender)
                LoadFS(GetSensorsForBatch());
            else
                Load(GetSensorsForBatch());
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (ApplyFSBtn == sender)
                ApplyFS(GetSensorsForBatch());
            else
                Apply(GetSensorsForBatch());
        }

        /// <summary>
        /// The "All" variants pass true, so every active sensor is loaded or applied in one job.
        /// </summary>
        private void ButtonLoadAll_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (LoadAllFSBtn == sender)
                LoadFS(GetSensorsForBatch(true));
            else
                Load(GetSensorsForBatch(true));
        }

        private void ButtonApplyAll_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (ApplyAllFSBtn == sender)
                ApplyFS(GetSensorsForBatch(true));
            else
                Apply(GetSensorsForBatch(true));
        }

        /// <summary>
        /// Backed by a dependency property so the XAML can bind the defaults button's enabled state
        /// to it.
        /// </summary>
        private bool SetDefaultsFSEnable { get { return (bool)GetValue(SetDefaultsFSEnableProperty); } set { SetValue(SetDefaultsFSEnableProperty, value);} }

        /// <summary>
        /// Writes the raw default values straight into each given sensor; the delays here are the
        /// same values that the constructor passes through TimeDelay for the slider defaults, and
        /// all 64 failsafe output bits are set. No undo entry is committed here. Afterwards the
        /// controls are refilled from the selected sensor, which shows the result when that sensor
        /// was part of the batch. A null or empty array, as from an inactive selection, changes
        /// nothing.
        /// </summary>
        private void SetDefaultsFS(TISF.SensorSettings[] sensors)
        {
            if (sensors == null || sensors.Length == 0) return;
            foreach (var s in sensors)
            {
                s.FSMode = (Byte)(TISF.SensorSettings.FSModes.Rain | TISF.SensorSettings.FSModes.Blind);
                s.FSBlindDelay = 100;
                s.FSBlindThreshold = 300;
                s.FSInterferenceDelay = 10;
                s.FSInterferenceThreshold = 300;
                s.FSRainDelay = 100;
                s.FSRainThreshold = 5;
                s.FSRain2Threshold = 30;
                s.FSHysteresis = 30;
                s.OutputsActiveFS = UInt64.MaxValue;
            }

            UpdateFSSensorData();
        }

        #endregion

        #region Precision output

        /// <summary>
        /// Reacts to a click in the precision relay matrix. The clicked cell arrives as a
        /// MappingWrapper in OriginalSource. With no selection, -1 is passed as the key, and the
        /// method stops if no sensor data comes back.
        /// </summary>
        private void OnRelayMappingChanged(object sender, RoutedEventArgs arg)
        {
            ResetInfo();
            var wrapper = (arg.OriginalSource as MappingWrapper);
            if (wrapper == null)
                return;

            var sensor = TMEMControl.getSensorData((cbDevice.SelectedItem as SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings)?.Key ?? -1);
            if (sensor == null)
                return;

            try
            {
                // Rebuilding the matrix below can raise further mapping events; those run at a
                // depth above 1 and do not commit, so one click produces one undo entry.
                inMapingChangedLevel++;
                ulong orderedMask = 0;
                UInt16 mask = 0;
                // Re-order RelayAssignment (ordered by mapping) but in relays ascending order
                for (int i = 0; i < 64; i++)
                {
                    // Each 16-cell row is read once, at i = 0, 16, 32 and 48, and bit i % 16 of
                    // row i / 16 becomes bit i of the mask. For example, i = 17 takes bit 1 of row
                    // 1.
                    if ((i % 16) == 0)
                        mask = rmActiveRelays.Matrix.getRowAsUInt16(i / 16, 0);
                    if (CalcUtil.IsBitSet(Convert.ToUInt32(mask), i % 16))
                        orderedMask |= (1ul << i);
                }

                // The new assignment is derived from the ordered mask together with the clicked
                // cell's Mapped state; the matrix is then redrawn from Relays.RelayAssignment so
                // it shows the resulting order.
                Relays.RelayAssignment = sensor.createRelayAssignment(sensor.getRelayAssignmentMask(orderedMask, wrapper.Mapped));
                UpdateRelayAssignmentMatrix();
            }
            catch { }
            finally
            {
                // Any exception in the block above is discarded; the finally block still restores
                // the depth so later clicks can commit.
                inMapingChangedLevel--;
            }

            if (inMapingChangedLevel == 0)
                CommitChange(sensor.sensorSettings, new CompareTISFResult() { HasEqualSensors = false },
                                            String.Format("{0}:{1}", ResCommon.str_Changed, Res.IWRelays_AssignedRelays));
        }

        /// <summary>
        /// Static callback for RelaysProperty; it rebuilds the assignment matrix of the page
        /// instance whose Relays value changed.
        /// </summary>
        private static void OnRelaysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((IWRelays)source).UpdateSensorData();
        }

        #endregion

        #region Test Relay

        /// <summary>
        /// Null-propagating access, because TMEMControl is set to null by Dispose.
        /// </summary>
        private TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }

        /// <summary>
        /// Sends the test matrix to the selected sensor when it differs from the last mask sent to
        /// it. Refills done by UpdateTestRelays and ClearTestRelays are skipped through
        /// UpdatingDialogFields.
        /// </summary>
        private void TestRelay_MappingChanged(object sender, RoutedEventArgs e)
        {
            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (s == null)
                return;

            if (!UpdatingDialogFields && s != null)
            {
                // Each 16-bit row is widened to 64 bits before the shift, because the cast binds
                // tighter than the shift operator. Row r thus fills bits 16r to 16r + 15; for
                // example, a row 3 value of 0x0001 sets bit 48.
                UInt64 mask = (UInt64)TestRelay.Matrix.getRowAsUInt16(0, 0) | (UInt64)TestRelay.Matrix.getRowAsUInt16(1, 0) << 16 |
                              (UInt64)TestRelay.Matrix.getRowAsUInt16(2, 0) << 32 | (UInt64)TestRelay.Matrix.getRowAsUInt16(3, 0) << 48;

                // A sensor that has no stored mask counts as 0, so its first change away from
                // all-clear is sent.
                UInt64 oldMask = 0;
                if (TestRelayMasks != null && TestRelayMasks.ContainsKey(s))
                    oldMask = TestRelayMasks[s];

                if (mask != oldMask)
                {
                    // Starts a background job for this one sensor, then records the mask so that
                    // the same state is not sent again.
                    ApplyTestRelays(s, mask);
                    if (TestRelayMasks == null)
                        TestRelayMasks = new Dictionary<TISF.SensorSettings, UInt64>();
                    TestRelayMasks[s] = mask;
                }
            }
        }

        /// <summary>
        /// Last test mask sent, per sensor; it stays null until the first test change and is
        /// dropped by ClearTestRelays when the page is left.
        /// </summary>
        private Dictionary<TISF.SensorSettings, UInt64> TestRelayMasks = null;

        /// <summary>
        /// Redraws the test matrix from the stored mask of the selected sensor, or from 0 if none
        /// is stored. Bit i goes to row i / Columns and column i % Columns; with 16 columns, bit 20
        /// lands in row 1, column 4.
        /// </summary>
        private void UpdateTestRelays()
        {
            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (s == null)
                return;

            UInt64 mask = 0;
            if (s != null && TestRelayMasks != null && TestRelayMasks.ContainsKey(s))
                mask = TestRelayMasks[s];

            try
            {
                // Setting the cells raises mapping events; the flag makes TestRelay_MappingChanged
                // ignore them.
                UpdatingDialogFields = true;
                for (int i = 0; i < 64; i++)
                {
                    var row = i / TestRelay.Matrix.Columns;
                    var col = i % TestRelay.Matrix.Columns;
                    TestRelay.Matrix.Matrix[row][col].Mapped = ((UInt64)mask & (1ul << i)) != 0;
                }
                TestRelay.updateMatrix();
            }
            catch { }
            finally
            {
                UpdatingDialogFields = false;
            }
        }

        /// <summary>
        /// Sends a zero mask to every sensor whose last test mask was non-zero, then forgets all
        /// masks and empties the matrix. Nothing happens when no test mask was ever set.
        /// </summary>
        private void ClearTestRelays()
        {
            try
            {
                UpdatingDialogFields = true;
                if (TestRelayMasks != null)
                {
                    foreach (var t in TestRelayMasks)
                    {
                        if (t.Value != 0)
                            ClearTestRelays(t.Key);
                    }
                    TestRelayMasks = null;
                    TestRelay.Matrix.ClearMatrix();
                    TestRelay.updateMatrix();
                }
            }
            catch { }
            finally
            {
                UpdatingDialogFields = false;
            }
        }

        #endregion

        #region Failsafe Settings

        /// <summary>
        /// Fills every failsafe control from the selected sensor. Rain level 2 support takes
        /// precedence, and plain rain support counts only without it. The cases are: level 2
        /// supported shows FSRainLevel2 only; plain rain supported shows FSRainLevel only; neither
        /// supported shows FSRainLevel2. Without rain support, the rain controls show the checkbox
        /// set and default values instead of sensor values. The FS relay matrix and the defaults
        /// button state are refreshed last.
        /// </summary>
        private void UpdateFSSensorData()
        {
            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (s == null)
                return;

            try
            {
                UpdatingDialogFields = true;

                bool supportsRain2 = Master.tisfBatchHelper.IsRainLevel2Supported(s.Key);
                bool supportsRain = !supportsRain2 && Master.tisfBatchHelper.IsRainLevelSupported(s.Key);
                RainDetectionSupported = (supportsRain2 || supportsRain);

                FSRainLevel.Visibility = (supportsRain ? Visibility.Visible : Visibility.Hidden);
                FSRainLevel2.Visibility = (supportsRain2 || !supportsRain) ? Visibility.Visible : Visibility.Hidden;

                if (RainDetectionSupported)
                {
                    FSRain.IsChecked = CalcUtil.IsSet((byte)TISF.SensorSettings.FSModes.Rain, s.FSMode);
                    // Delays are stored in the sensor's own units and converted with TimeDelay to
                    // the slider unit; OnDelayValueChanged uses CycleDelay for the reverse.
                    FSRainDelay.Value = TISF.SensorSettings.TimeDelay(s.FSRainDelay);
                    FSRainLevel.Value = s.FSRainThreshold;
                    FSRainLevel2.Value = s.FSRain2Threshold;
                }
                else
                {
                    FSRain.IsChecked = true;
                    FSRainDelay.Value = FSRainDelay.DefaultValue;
                    FSRainLevel.Value = FSRainLevel.DefaultValue;
                    FSRainLevel2.Value = FSRainLevel2.DefaultValue;
                }
                FSInterference.IsChecked = CalcUtil.IsSet((byte)TISF.SensorSettings.FSModes.Interference, s.FSMode);
                FSBlind.IsChecked = CalcUtil.IsSet((byte)TISF.SensorSettings.FSModes.Blind, s.FSMode);

                FSBlindDelay.Value = TISF.SensorSettings.TimeDelay(s.FSBlindDelay);
                FSBlindLevel.Value = s.FSBlindThreshold;
                FSInterferenceDelay.Value = TISF.SensorSettings.TimeDelay(s.FSInterferenceDelay);
                FSInterferenceLevel.Value = s.FSInterferenceThreshold;
                Hysteresis.Value = s.FSHysteresis;

                UpdateFSRelayAssignmentMatrix(s);

                SetDefaultFSBtnEnableUpdate();

            }
            catch { }
            finally
            {
                UpdatingDialogFields = false;
            }
        }

        /// <summary>
        /// Copies the whole failsafe matrix into OutputsActiveFS on every click, so the stored mask
        /// always matches the matrix. An undo entry is committed only at the outermost nesting
        /// depth.
        /// </summary>
        private void OnFSRelayMappingChanged(object sender, RoutedEventArgs arg)
        {
            ResetInfo();
            var wrapper = (arg.OriginalSource as MappingWrapper);
            if (wrapper == null)
                return;

            var sensor = TMEMControl.getSensorData((cbDevice.SelectedItem as SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings)?.Key ?? -1);
            if (sensor == null)
                return;

            try
            {
                inMapingChangedLevel++;

                sensor.sensorSettings.OutputsActiveFS = GetRmFSRelayMask(rmFSRelays);
            }
            catch { }
            finally
            {
                inMapingChangedLevel--;
            }

            if (inMapingChangedLevel == 0)
                CommitChange(sensor.sensorSettings, new CompareTISFResult() { HasEqualSensors = false },
                                   String.Format("{0}:{1}", ResCommon.str_Changed, Res.IWRelays_FSRelays));
        }

        /// <summary>
        /// Reads a relay matrix into a 64-bit mask, with row r giving bits 16r to 16r + 15. It is
        /// static so SetDefaultFSBtnEnableUpdate can compare it to all bits set: a fully checked
        /// matrix returns UInt64.MaxValue.
        /// </summary>
        private static ulong GetRmFSRelayMask(RelayMatrix rm)
        {
            ulong orderedMask = 0;
            UInt16 mask = 0;
            // Re-order RelayAssignment (ordered by mapping) but in relays ascending order
            for (int i = 0; i < 64; i++)
            {
                if ((i % 16) == 0)
                    mask = rm.Matrix.getRowAsUInt16(i / 16, 0);
                if (CalcUtil.IsBitSet(Convert.ToUInt32(mask), i % 16))
                    orderedMask |= (1ul << i);
            }
            return orderedMask;
        }
        /// <summary>
        /// Stores the rounded slider value as the sensor's hysteresis and records it. Math.Round
        /// rounds halves to even, so 30.5 becomes 30 and 31.5 becomes 32. With no selection, -1 is
        /// passed to validSensorKey.
        /// </summary>
        private void OnHysteresisValueChanged(object sender, RoutedEventArgs e)
        {
            ResetInfo();

            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (!tisf.validSensorKey(s?.Key ?? -1))
                return;

            var sw = sender as SliderWithPrefix;
            if (sw == null)
                return;

            var val = Convert.ToUInt16(Math.Round(sw.Value));

            s.FSHysteresis = val;

            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false}, ResCommon.str_New + " " + Res.IWRelays_strHysteresis + " " + val.ToString());
        }

        /// <summary>
        /// Writes the threshold of whichever level slider raised the event. The rain thresholds are
        /// narrowed to UInt16. m starts as Interference and is only used to label the undo entry
        /// with the mode.
        /// </summary>
        private void OnThresholdValueChanged(object sender, RoutedEventArgs e)
        {
            ResetInfo();

            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (!tisf.validSensorKey(s?.Key ?? -1))
                return;

            var sw = sender as SliderWithPrefix;
            if (sw == null)
                return;

            var val = Convert.ToUInt32(Math.Round(sw.Value));
            var m = TISF.SensorSettings.FSModes.Interference;
            if (sw == FSInterferenceLevel)
            {
                s.FSInterferenceThreshold = val;
            }
            if (sw == FSBlindLevel)
            {
                s.FSBlindThreshold = val;
                m = TISF.SensorSettings.FSModes.Blind;
            }
            if (sw == FSRainLevel)
            {
                s.FSRainThreshold = Convert.ToUInt16(val);
                m = TISF.SensorSettings.FSModes.Rain;
            }
            if (sw == FSRainLevel2)
            {
                s.FSRain2Threshold = Convert.ToUInt16(val);
                m = TISF.SensorSettings.FSModes.Rain;
            }

            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false}, ResCommon.str_New + " " + m.ToString() + " " + Res.IWRelays_strThreshold + " " + val.ToString());
        }

        /// <summary>
        /// CycleDelay turns the slider value back into the stored delay unit. The undo text shows
        /// the slider value itself with two decimals, so 1.5 appears as "1.50".
        /// </summary>
        protected void OnDelayValueChanged(object sender, RoutedEventArgs e)
        {
            ResetInfo();

            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (!tisf.validSensorKey(s?.Key ?? -1))
                return;

            var sw = sender as SliderWithPrefix;
            if (sw == null)
                return;

            var val = TISF.SensorSettings.CycleDelay(sw.Value);

            var m = TISF.SensorSettings.FSModes.Interference;
            if (sw == FSInterferenceDelay)
            {
                s.FSInterferenceDelay = val;
            }
            if (sw == FSBlindDelay)
            {
                s.FSBlindDelay = val;
                m = TISF.SensorSettings.FSModes.Blind;
            }
            if (sw == FSRainDelay)
            {
                s.FSRainDelay = val;
                m = TISF.SensorSettings.FSModes.Rain;
            }


            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false }, $"{ResCommon.str_New} {m.ToString()} {Res.IWRelays_strDelay} {sw.Value.ToString("F2")}");
        }

        /// <summary>
        /// UpdateMask sets or clears one mode bit according to the checkbox state and leaves the
        /// other bits as they are. For example, with Rain and Blind set, unchecking Blind leaves
        /// only Rain. The undo text names the mode and whether it was switched on or off.
        /// </summary>
        private void FSModeChecked(object sender, RoutedEventArgs e)
        {
            ResetInfo();

            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (!tisf.validSensorKey(s?.Key ?? -1))
                return;

            var cb = sender as System.Windows.Controls.CheckBox;
            if (cb == null)
                return;

            var m = TISF.SensorSettings.FSModes.Interference;
            if (cb == FSInterference)
            {
                s.FSMode = Convert.ToByte(CalcUtil.UpdateMask((ushort)s.FSMode, (UInt16)TISF.SensorSettings.FSModes.Interference, cb.IsChecked.Value));
            }
            if (cb == FSBlind)
            {
                s.FSMode = Convert.ToByte(CalcUtil.UpdateMask((ushort)s.FSMode, (UInt16)TISF.SensorSettings.FSModes.Blind, cb.IsChecked.Value));
                m = TISF.SensorSettings.FSModes.Blind;
            }
            if (cb == FSRain)
            {
                s.FSMode = Convert.ToByte(CalcUtil.UpdateMask((ushort)s.FSMode, (UInt16)TISF.SensorSettings.FSModes.Rain, cb.IsChecked.Value));
                m = TISF.SensorSettings.FSModes.Rain;
            }

            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false},
                                m.ToString() + " " + (cb.IsChecked.Value ? Res.IWRelays_strFSActivated: Res.IWRelays_strFSDeactivated));
        }

        /// <summary>
        /// Backed by a dependency property so the XAML can bind to whether the selected sensor
        /// supports any rain detection.
        /// </summary>
        private bool RainDetectionSupported { get { return (bool)GetValue(RainDetectionSupportedProperty); } set { SetValue(RainDetectionSupportedProperty, value); } }

        #endregion

        #region State History

        /// <summary>
        /// Relay settings of the selected sensor; assigning it runs OnRelaysPropertyChanged, which
        /// redraws the assignment matrix.
        /// </summary>
        private TISF.RelaysSettings Relays { get { return (TISF.RelaysSettings)GetValue(RelaysProperty); } set { SetValue(RelaysProperty, value); } }
        /// <summary>
        /// One shared placeholder, used only so that assigning the real settings afterwards always
        /// counts as a value change.
        /// </summary>
        private static TISF.RelaysSettings dummyRelaySettings = new TISF.RelaysSettings();

        #endregion

        #region GUI

        /// <summary>
        /// Keeps at most one of the three sections open by collapsing the others when one expands.
        /// It does nothing while Master.ExpandingWizardContent is set, or before the named elements
        /// exist. Opening the test section refills the failsafe controls from the sensor.
        /// </summary>
        private void Box_Expanded(object sender, RoutedEventArgs e)
        {
            if (Master.ExpandingWizardContent)
                return;
            if (gbActiveOutputs == null || gbFSOutputs == null || expRelTest == null)
                return;

            ResetInfo();
            if (sender == gbActiveOutputs)
                gbFSOutputs.IsExpanded = expRelTest.IsExpanded = false;
            if (sender == gbFSOutputs)
                gbActiveOutputs.IsExpanded = expRelTest.IsExpanded = false;
            if (sender == expRelTest)
                gbActiveOutputs.IsExpanded = gbFSOutputs.IsExpanded = false;

            if (expRelTest.IsExpanded)
                UpdateFSSensorData();
        }

        /// <summary>
        /// Refreshes beams for the current selection and also redraws its test matrix.
        /// </summary>
        private void UpdateTWButtons()
        {
            UpdateTWButtons(cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings);
            UpdateTestRelays();
        }

        /// <summary>
        /// Each sensor's beam is visible when nothing is selected or when it is the selected
        /// sensor. The active-outputs box is hidden on every call.
        /// </summary>
        private void UpdateTWButtons(TMEMConfigurator.TISF.SensorSettings sensor)
        {
            foreach (SensorSettings s in tisf.Sensors.Values)
                TMEMControl.Settings.SetSensorBeamVisible(s.SensorNr, (sensor == null || sensor == s));
            gbActiveOutputs.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Sensor handling

        /// <summary>
        /// Lays Relays.RelayAssignment out as 4 rows of 16, with cell (row, c) taken from index row
        /// * 16 + c; for example, row 2, column 3 is index 35. At least 64 entries are therefore
        /// read.
        /// </summary>
        private void UpdateRelayAssignmentMatrix()
        {
            var m = new List<ObservableList<bool>>();
            for (int row = 0; row < 4; row++)
            {
                ObservableList<bool> col = new ObservableList<bool>();
                for (int c = 0; c < 16; c++)
                {
                    col.Add(Relays.RelayAssignment[row * 16 + c]);
                }
                m.Add(col);
            }

            rmActiveRelays.Matrix.setMatrix(m);
        }

        /// <summary>
        /// Same 4 by 16 layout for the failsafe outputs, built from the bits of OutputsActiveFS;
        /// bit 35 appears in row 2, column 3.
        /// </summary>
        private void UpdateFSRelayAssignmentMatrix(TISF.SensorSettings s)
        {
            var m = new List<ObservableList<bool>>();
            for (int row = 0; row < 4; row++)
            {
                ObservableList<bool> col = new ObservableList<bool>();
                for (int c = 0; c < 16; c++)
                {
                    col.Add(CalcUtil.IsBitSet(s.OutputsActiveFS, (row * 16 + c)));
                }
                m.Add(col);
            }

            rmFSRelays.Matrix.setMatrix(m);
        }

        /// <summary>
        /// Shared refresh used by the Relays change callback and by the final step of a relay load.
        /// </summary>
        private void UpdateSensorData()
        {
            UpdateRelayAssignmentMatrix();
        }


        /// <summary>
        /// Rebuilds the sensor list, sorted by key, and re-registers the 3D proxy. The proxy is
        /// taken out and reset before sensors are added and it is added back, so it is never
        /// registered twice. Commits are suppressed throughout, and any exception is discarded with
        /// the flag still cleared.
        /// </summary>
        private void ReinitSensors()
        {
            try
            {
                inReinitSensors = true;
                cbDevice.ItemsSource = Master.settings.TISF.Sensors.Values.OrderBy(a => a.Key);

                SensorSelectCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(SensorSelectCtrl);
                SensorSelectCtrl.Reset();
                foreach (var sensor in tisf.Sensors.Values)
                    SensorSelectCtrl.AddSensor(sensor.Key);
                SensorSelectCtrl.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(SensorSelectCtrl);

                // Going through -1 forces a selection change even when index 0 was already
                // selected, so the first sensor's data is reloaded after the rebuild.
                cbDevice.SelectedIndex = -1;
                cbDevice.SelectedIndex = 0;
                cbDevice.Items.Refresh();

                var s = (TMEMConfigurator.TISF.SensorSettings)cbDevice.SelectedItem;
                if (s != null)
                    SensorSelectCtrl.Selected = s.Key;

                // Choosing makes sense only with more than one sensor, so the box is disabled
                // otherwise.
                cbDevice.IsEnabled = (TMEMControl.Settings.TISF.Sensors.Count > 1);
            }
            catch { }
            finally
            {
                inReinitSensors = false;
            }
        }

        /// <summary>
        /// A change raised by the sensor collection rebuilds the list; a change to one of the
        /// failsafe properties listed in SetDefaultFSBtnProperties2Check re-evaluates the defaults
        /// button.
        /// </summary>
        public virtual void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (tisf.Sensors.Equals(sender))
                ReinitSensors();
            if (SetDefaultFSBtnProperties2Check.IndexOf(e.PropertyName) >= 0)
                SetDefaultFSBtnEnableUpdate();
        }

        #endregion

        #region Helper

        /// <summary>
        /// With all set, returns every active sensor. Otherwise it returns the selected sensor if
        /// it is active, or null, and the callers stop on null.
        /// </summary>
        private TMEMConfigurator.TISF.SensorSettings[] GetSensorsForBatch(bool all = false)
        {
            if (all)
                return Master.settings.TISF.Sensors.Values.Where(a => a.IsActive == true).ToArray();

            var s = cbDevice.SelectedItem as TMEMConfigurator.TISF.SensorSettings;
            if (s != null && s.IsActive)
                return new TMEMConfigurator.TISF.SensorSettings[] { s };

            return null;
        }

        private void Apply(TMEMConfigurator.TISF.SensorSettings[] sensors)
        {
            ApplyInternal(ApplyRelaySettingsBGW, sensors);
        }

        /// <summary>
        /// Runs the hardware-version step and then the given send step for all sensors. On success
        /// the final batch saves parameters on the sensors. FunctionsStartPercentage has one more
        /// entry than FunctionsInfo.
        /// </summary>
        private void ApplyInternal(BGWDelegate applyRelaySettingssBGW, TMEMConfigurator.TISF.SensorSettings[] sensors)
        {
            if (sensors == null || sensors.Length == 0)
                return;

            BGWArguments Arg = null;
            // Schritt 1: HwVersion aus PS lesen
            // Schritt 2: Relay-Konfiguration
            // Schritt 3: Speichern
            Arg = new BGWArguments(new BGWDelegate[] { Helper.TISFBatchHelper.EnsureHWVersionBGW, applyRelaySettingssBGW },
                                        new BGWDelegateArguments(sensors))
            {
                Owner = Root as Window,
                OnFinalBatch = Master.tisfBatchHelper.SaveParameterToSensorBGW,
                OnWorkCompleted = OnWorkCompletedApplyBGW,
                DlgPosition = getPlaceholder(),
                FunctionsInfo = new String[] { Res.CheckHWVersionBGW, Res.IWRelays_bgwApply_0 },
                FunctionsStartPercentage = new int[] { 2, 5, 90 },
            };
            Master.BBGW.Run(Arg);
        }

        /// <summary>
        /// The fill step requests the relay configuration, and the final batch reads it back and
        /// redraws the page; the result text goes to txtInfo.
        /// </summary>
        private void Load(TMEMConfigurator.TISF.SensorSettings[] sensors)
        {
            if (sensors == null || sensors.Length == 0)
                return;
            BGWArguments Arg = null;

            // Schritt 1: HwVersion aus PS lesen
            // Schritt 2: Relay-Konfiguration anfordern
            // Schritt 3: Relay-Konfiguration übernehmen
            Arg = new BGWArguments(new BGWDelegate[] { Helper.TISFBatchHelper.EnsureHWVersionBGW, LoadRelaySettingsFillBGW },
                                     new BGWDelegateArguments(sensors))
            {
                OnFinalBatch = LoadRelaySettingsGetBGW,
                OnWorkCompleted = OnWorkCompletedLoadBGW,
                Owner = Root as Window,
                DlgPosition = getPlaceholder(),
                FunctionsInfo = new String[] { Res.CheckHWVersionBGW, Res.IWRelays_bgwLoad_0 },
                FunctionsStartPercentage = new int[] { 2, 5, 80 },
            };
            Master.BBGW.Run(Arg);
        }



        /// <summary>
        /// Clearing a sensor's test relays means sending it a zero mask.
        /// </summary>
        private void ClearTestRelays(TMEMConfigurator.TISF.SensorSettings sensor)
        {
            ApplyTestRelays(sensor, 0);
        }

        /// <summary>
        /// Single-sensor job carrying the mask in TestRelayMask. No final batch or completion
        /// handler is set, so nothing is saved and no result text is shown.
        /// </summary>
        private void ApplyTestRelays(TMEMConfigurator.TISF.SensorSettings sensor, UInt64 relayMask)
        {
            var SettingsAndMask = new BGWDelegateArguments(sensor);
            SettingsAndMask.TestRelayMask = relayMask;
            BGWArguments Arg = new BGWArguments(new BGWDelegate[] { Helper.TISFBatchHelper.EnsureHWVersionBGW, ApplyTestRelaysBGW },
                                         SettingsAndMask)
            {
                Owner = Root as Window,
                DlgPosition = getPlaceholder(),
                FunctionsInfo = new String[] { Res.CheckHWVersionBGW, Res.IWRelays_bgwApplyTestRelay },
                FunctionsStartPercentage = new int[] { 2, 5, 90 },
            };
            Master.BBGW.Run(Arg);
        }

        private void ApplyFS(TMEMConfigurator.TISF.SensorSettings[] sensors)
        {
            ApplyInternal(ApplyFSRelaySettingsBGW, sensors);
        }

        /// <summary>
        /// Same sequence as Load, but for the failsafe configuration; the final step refills the
        /// failsafe controls.
        /// </summary>
        private void LoadFS(TMEMConfigurator.TISF.SensorSettings[] sensors)
        {
            if (sensors == null || sensors.Length == 0)
                return;

            // Schritt 1: HwVersion aus PS lesen
            // Schritt 2: Failsafe-Konfiguration anfordern
            // Schritt 3: Failsafe-Konfiguration übernehmen
            var Arg = new BGWArguments(new BGWDelegate[] { Helper.TISFBatchHelper.EnsureHWVersionBGW, LoadFSRelaySettingsFillBGW },
                                     new BGWDelegateArguments(sensors))
            {
                OnFinalBatch = LoadFSRelaySettingsGetBGW,
                OnWorkCompleted = OnWorkCompletedLoadBGW,
                Owner = Root as Window,
                DlgPosition = getPlaceholder(),
                FunctionsInfo = new String[] { Res.CheckHWVersionBGW, Res.IWRelays_bgwLoad_0 },
                FunctionsStartPercentage = new int[] { 2, 5, 80 },
            };
            Master.BBGW.Run(Arg);
        }

        /// <summary>
        /// Background step that sends the relay settings of each sensor in turn. It stops at the
        /// first sensor that returns a non-empty string and passes that string on as the job
        /// result; an empty string means every send succeeded.
        /// </summary>
        internal string ApplyRelaySettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return String.Empty;

            if (Context.Sensors != null)
                foreach (var s in Context.Sensors)
                {
                    var RS = Master.tisfBatchHelper.sendRelaySettings(s.Key);
                    if (!String.IsNullOrEmpty(RS))
                        return RS;
                }

            return String.Empty;
        }

        /// <summary>
        /// Background fill step for a relay load, with the same stop-at-first-error rule as the
        /// send steps.
        /// </summary>
        internal string LoadRelaySettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return String.Empty;

            if (Context.Sensors != null)
                foreach (var s in Context.Sensors)
                {
                    var RS = Master.tisfBatchHelper.loadRelaySettings_Fill(s.Key);
                    if (!String.IsNullOrEmpty(RS))
                        return RS;
                }

            return String.Empty;
        }

        /// <summary>
        /// Reads back the loaded relay values per sensor. The finally block redraws the matrix
        /// through Dispatcher.Invoke even when a sensor fails, so values already read are shown.
        /// </summary>
        internal string LoadRelaySettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return String.Empty;

            if (Context.Sensors != null)
            {

                try
                {
                    foreach (var s in Context.Sensors)
                    {
                        var RS = Master.tisfBatchHelper.loadRelaySettings_GetValues(s.Key);
                        if (!String.IsNullOrEmpty(RS))
                            return RS;
                    }
                }
                finally
                {
                    Dispatcher.Invoke(new Action(() => UpdateSensorData()));
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Sends the context's single test mask to each sensor in the context, stopping at the
        /// first error text.
        /// </summary>
        internal string ApplyTestRelaysBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return String.Empty;

            if (Context.Sensors != null)
                foreach (var s in Context.Sensors)
                {
                    var RS = Master.tisfBatchHelper.sendTestRelay(s.Key, Context.TestRelayMask);
                    if (!String.IsNullOrEmpty(RS))
                        return RS;
                }

            return String.Empty;
        }

        /// <summary>
        /// Background step sending the failsafe relay settings, stopping at the first non-empty
        /// result.
        /// </summary>
        internal string ApplyFSRelaySettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return String.Empty;

            if (Context.Sensors != null)
                foreach (var s in Context.Sensors)
                {
                    var RS = Master.tisfBatchHelper.sendFSRelaySettings(s.Key);
                    if (!String.IsNullOrEmpty(RS))
                        return RS;
                }

            return String.Empty;
        }


        /// <summary>
        /// Background fill step for a failsafe load, with the same stop-at-first-error rule.
        /// </summary>
        internal string LoadFSRelaySettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return String.Empty;

            if (Context.Sensors != null)
                foreach (var s in Context.Sensors)
                {
                    var RS = Master.tisfBatchHelper.loadFSRelaySettings_Fill(s.Key);
                    if (!String.IsNullOrEmpty(RS))
                        return RS;
                }

            return String.Empty;
        }

        /// <summary>
        /// Reads back the failsafe values; the finally block refills the failsafe controls on the
        /// UI thread whether or not a sensor failed.
        /// </summary>
        internal string LoadFSRelaySettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return String.Empty;

            if (Context.Sensors != null)
            {
                try
                {
                    foreach (var s in Context.Sensors)
                    {
                        var RS = Master.tisfBatchHelper.loadFSRelaySettings_GetValues(s.Key);
                        if (!String.IsNullOrEmpty(RS))
                            return RS;
                    }
                }
                finally
                {
                    Dispatcher.Invoke(new Action(() => UpdateFSSensorData()));
                }
            }
            return String.Empty;
        }


        /// <summary>
        /// Shows the load job's result in txtInfo, labelled with the load button text.
        /// </summary>
        private void OnWorkCompletedLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
        {
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, ResCommon.btnLoadText, Result);
        }

        /// <summary>
        /// Shows the apply job's result in txtInfo, labelled with the apply button text.
        /// </summary>
        private void OnWorkCompletedApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
        {
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, ResCommon.btnApplyText, Result);
        }

        #endregion

        #region Depedency Properties

        /// <summary>
        /// The default value in the metadata is a single RelaysSettings instance shared by every
        /// IWRelays page; OnRelaysPropertyChanged runs on each value change.
        /// </summary>
        public static readonly DependencyProperty RelaysProperty =
            DependencyProperty.Register("Relays", typeof(TMEMConfigurator.TISF.RelaysSettings), typeof(IWRelays),
                new PropertyMetadata(new TMEMConfigurator.TISF.RelaysSettings(), OnRelaysPropertyChanged));

        public static readonly DependencyProperty SetDefaultsFSEnableProperty =
            DependencyProperty.Register("SetDefaultsFSEnable", typeof(bool), typeof(IWRelays),
                new PropertyMetadata(false));

        /// <summary>
        /// Names of SensorSettings properties whose PropertyChanged makes PropertyChangedHandler
        /// recompute the defaults button; a name not listed here will not update it.
        /// </summary>
        private IList<string> SetDefaultFSBtnProperties2Check = new List<string>()
        {
            "FSMode", "FSBlindDelay", "FSBlindThreshold", "FSInterferenceDelay", "FSInterferenceThreshold", "FSRainDelay", "FSRainThreshold", "FSRain2Threshold", "FSHysteresis", "OutputsActiveFS"
        };

        /// <summary>
        /// Set by UpdateFSSensorData and false until a sensor with rain support is loaded.
        /// </summary>
        public static readonly DependencyProperty RainDetectionSupportedProperty =
            DependencyProperty.Register("RainDetectionSupported", typeof(bool), typeof(IWRelays),
                new PropertyMetadata(false));

        #endregion
    }
}
