/*
 * A wizard page where the user picks one sensor, either from the combo box or by clicking it in
 * the 3D view through a SensorSelectProxy, and reads or writes that sensor's parameters; most
 * actions can also target every active sensor. Full load and apply run as ordered chains of
 * background steps through Master.BBGW. Tracking-parameter and minimum-cycle reads and writes run
 * on new threads, hold a lock on localCalls around the device call, and hand UI work back through
 * Dispatcher.Invoke. OnPageEnter snapshots beam visibility, rebuilds the sensor list and
 * subscribes to property changes; leaving unsubscribes, removes the proxy from the 3D control and
 * restores visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using static SmartFrame.Basic.UndoRedoEventArgs;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Windows.Forms;
using System.Security.Policy;
using SmartFrame.Generic.Interfaces;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for TWParameters.xaml
    /// </summary>
    public partial class TWParameters : WizardPage
    {
        #region private 

        /// <summary>
        /// TISF settings of the 3D control; null-propagating, so it yields null once TMEMControl or
        /// its Settings is null.
        /// </summary>
        private TISFSettings tisf
        {
            get { return TMEMControl?.Settings?.TISF; }
        }

        /// <summary>
        /// Null after Dispose clears Master; the cmd* methods use ?. on it, so they do nothing
        /// then.
        /// </summary>
        private TISFBatchHelper batchHelper
        {
            get { return Master?.tisfBatchHelper; }
        }
        #endregion

        //---------------------------------------------------------------------
        #region members
        View_TMEMConfigurator Master = null;
        /// <summary>
        /// Taken from Master.form.MDXControl in the constructor; OnPageLeaving and OnPageLeave
        /// reach the same control through that path.
        /// </summary>
        MDXTMEMControl TMEMControl = null;

        /// <summary>
        /// Beam visibility as it was on page entry; OnPageLeave writes it back so the single-beam
        /// highlighting set by UpdateTWButtons does not outlast the page.
        /// </summary>
        List<bool> orgSensorVisibility = new List<bool>();

        /// <summary>
        /// 3D picking proxy; clicks arrive through its Execute event. ReinitSensors registers it
        /// with the control and OnPageLeave unregisters it.
        /// </summary>
        ControlProxies.SensorSelectProxy SensorSelectCtrl = null;
        /// <summary>
        /// Set only inside the try of ReinitSensors and cleared in its finally, so an exception
        /// during the rebuild cannot leave commits blocked.
        /// </summary>
        bool inReinitSensors = false; //turns off CommitChange while reinit sensors because of PropertyChangedHandler

        /// <summary>
        /// Lock object held around every tracking and min-cycle device call in this page, so calls
        /// started from several worker threads run one at a time.
        /// </summary>
        object localCalls = new object();
        #endregion
        //---------------------------------------------------------------------
        public TWParameters(View_TMEMConfigurator Master)
        {
            // Master and TMEMControl are assigned before InitializeComponent and before the proxy
            // is built from TMEMControl.
            this.Master = Master;
            this.TMEMControl = Master.form.MDXControl;
            InitializeComponent();

            this.KeyText = Properties.Resources.TWSensor_AllParameterBoxHeader;
            this.Title = Properties.Resources.TWSensor_AllParameterBoxHeader;
            this.Subtitle = Properties.Resources.str_TWParameters_Subtitle;

            // The proxy is created once per page; ReinitSensors later fills it with sensor keys.
            SensorSelectCtrl = new SensorSelectProxy(TMEMControl);
            SensorSelectCtrl.Execute += new Generic.Interfaces.HMIExecutionHandler(SelectCtrl_Execute);
            SensorSelectCtrl.Visible = true;
            SensorSelectCtrl.Active = true;
            efMaxHoldTime.Prefix.Content = Properties.Resources.TWSensor_MaxHoldTime;
            efMaxHoldTime.Postfix.Content = "s";

            // Shows the default tracking values until a sensor's values are read from the device.
            updateFields(TISFBatchHelper.AuxTrackingPar.Create());

            // Sets the slider range (50 to 250, default 75) before any device value is loaded into
            // it.
            initMinCycle();
        }

        public override void Dispose()
        {
            // Unsubscribing with a newly built delegate works because delegates compare equal when
            // target and method match.
            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= new Generic.Interfaces.HMIExecutionHandler(SelectCtrl_Execute);
                SensorSelectCtrl.Dispose();
            }
            SensorSelectCtrl = null;
            TMEMControl = null;
            Master = null;

            base.Dispose();
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();
            // Copied with new List so the snapshot keeps its values while the live list changes.
            // This must come before ReinitSensors, whose selection of index 0 runs UpdateTWButtons
            // and changes beam visibility.
            orgSensorVisibility = new List<bool>(TMEMControl.Settings.SensorBeamVisible);
            ReinitSensors();

            // Subscribed only after the rebuild, so the rebuild itself does not trigger
            // PropertyChangedHandler.
            TMEMControl.PropertyChanged += PropertyChangedHandler;
            TMEMControl.Invalidate();
        }

        public override bool OnPageLeaving()
        {
            // Same control as TMEMControl, so this removes the handler added in OnPageEnter.
            Master.form.MDXControl.PropertyChanged -= PropertyChangedHandler;
            return base.OnPageLeaving();
        }

        public override void OnPageLeave()
        {
            ((Generic.ControlProxies.IDX3DImpl)SensorSelectCtrl).deInitDX3D(TMEMControl);
            ((List<Generic.ControlProxies.ControlProxy>)Master.form.MDXControl.HMIControls).Remove(SensorSelectCtrl);

            // Restores the visibility captured on entry.
            TMEMControl.Settings.SensorBeamVisible = orgSensorVisibility;

            base.OnPageLeave();
        }

        //-----------------------------------------------------------------
        #region direct control handling
        private void SelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only proxy Data events carry a sensor key and action; other mouse events are
            // ignored.
            if (!(e is ControlProxies.SensorSelectProxy.Data)) return;
            var ev = e as ControlProxies.SensorSelectProxy.Data;

            if (ev.action == SensorSelectProxy.Action.Select)
                if (TMEMControl.Settings.TISF.validSensorKey(ev.key))
                {
                    // Setting SelectedItem raises OncbDeviceSelectionChanged, which reloads
                    // tracking and min-cycle values for the clicked sensor.
                    cbDevice.SelectedItem = TMEMControl.Settings.TISF.Sensors[ev.key];
                    SensorSelectCtrl.Selected = ev.key;

                    TMEMControl.Invalidate();
                }
        }
        #endregion

        #region Update Sensors
        private Rect getPlaceholder()
        {
            // Position of the progress dialog: x is half the root width minus 75, y is the page
            // height minus 35. For example, a root 800 wide and a page 600 high give (325, 565)
            // with size (ActualWidth − 6, 80).
            return new Rect(new System.Windows.Point((Root as System.Windows.FrameworkElement).ActualWidth / 2 - 75, ActualHeight - 35), new System.Windows.Size(ActualWidth-6, 80));
        }

        /// <summary>
        /// Load and Apply act on the selected sensor, the All variants on every active sensor.
        /// GetSensorsForBatch returns null for an inactive selection, which LoadFull and ApplyFull
        /// treat as nothing to do.
        /// </summary>
        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            LoadFull(GetSensorsForBatch(false));
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            ApplyFull(GetSensorsForBatch(false));
        }

        private void ButtonLoadAll_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            LoadFull(GetSensorsForBatch(true));
        }

        private void ButtonApplyAll_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            ApplyFull(GetSensorsForBatch(true));
        }

        /// <summary>
        /// Reacts to a new selection by marking the sensor in the 3D view, labelling and enabling
        /// the full load and apply buttons, and reading tracking and min-cycle values from the
        /// device.
        /// </summary>
        private void OncbDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetInfo();
            var type = cbDevice.SelectedItem as SensorSettings;
            if (type != null)
            {
                TMEMControl.getSensorData(type.Key);
                SensorSelectCtrl.Selected = type.Key;

                ApplyFullBtn.BottomRowText = type.HMIName;
                LoadFullBtn.BottomRowText = type.HMIName;
                // Full load and apply are allowed only for active sensors.
                LoadFullBtn.IsEnabled = ApplyFullBtn.IsEnabled = type.IsActive;
                forSensor.Text = type.HMIName;

                // Called on the UI thread with a null info box, so read failures here are silent.
                // Dispatcher.Invoke inside these methods runs directly when already on the UI
                // thread.
                loadTrackingPar(null);
                loadMinCycle(null);

                TMEMControl.Invalidate();
            }
            else
            {
                ApplyFullBtn.BottomRowText = string.Empty;
                LoadFullBtn.BottomRowText = string.Empty;
                LoadFullBtn.IsEnabled = ApplyFullBtn.IsEnabled = false;
                forSensor.Text = string.Empty;
            }

            // Runs for both branches, so buttons are disabled when nothing is selected.
            adjustSensorButtons();
            UpdateTWButtons(type);
        }

        protected void CommitChange(object s, CompareTISFResult change, string UndoRedoInfo)
        {
            // During ReinitSensors the selection changes cause commits that must not reach
            // undo/redo.
            if (inReinitSensors) return;

            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
        }
        #endregion

        #region Direct Command 
        //-----------------------------------------------------------
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The direct command buttons target the selected sensor, or all active sensors when
            // cbAllSensors is checked.
            cmdSave(GetSensorsForBatch((bool)cbAllSensors.IsChecked));
        }
        private void btnEEPROM_Click(object sender, RoutedEventArgs e)
        {
            cmdEEPROM(GetSensorsForBatch((bool)cbAllSensors.IsChecked));
        }
        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            cmdRestart(GetSensorsForBatch((bool)cbAllSensors.IsChecked));
        }
        private void btnObjectsOn_Click(object sender, RoutedEventArgs e)
        {
            cmdObjects(GetSensorsForBatch((bool)cbAllSensors.IsChecked), true);
        }
        private void btnObjectsOff_Click(object sender, RoutedEventArgs e)
        {
            cmdObjects(GetSensorsForBatch((bool)cbAllSensors.IsChecked), false);
        }
        private void btnTargetsOn_Click(object sender, RoutedEventArgs e)
        {
            cmdTargets(GetSensorsForBatch((bool)cbAllSensors.IsChecked), true);
        }
        private void btnTargetsOff_Click(object sender, RoutedEventArgs e)
        {
            cmdTargets(GetSensorsForBatch((bool)cbAllSensors.IsChecked), false);
        }
        /// <summary>
        /// Relabels the write buttons between the sensor name and the all-sensors text.
        /// </summary>
        private void cbAllSensors_Checked(object sender, RoutedEventArgs e)
        {
            adjustSensorButtons();
        }
        //-----------------------------------------------------------

        private static RelaysSettings dummyRelaySettings = new RelaysSettings();
        //-----------------------------------------------------------
        #region methods
        private void cmdEEPROM(SensorSettings[] forSensors)
        {
            // Each cmd* method forwards the sensor array to a direct batch-helper command.
            batchHelper?.CommandDefStateDirect(forSensors);
        }
        private void cmdSave(SensorSettings[] forSensors)
        {
            batchHelper?.CommandSaveStateDirect(forSensors);
        }
        private void cmdRestart(SensorSettings[] forSensors)
        {
            batchHelper?.CommandRestartDirect(forSensors);
        }
        private void cmdObjects(SensorSettings[] forSensors, bool On)
        {
            batchHelper?.setTrackingDirect(forSensors, On);
        }
        private void cmdTargets(SensorSettings[] forSensors, bool On)
        {
            batchHelper?.setDebugDirect(forSensors, On);
        }

        /// <summary>
        /// The load buttons always show the selected sensor, because loads read one sensor. The
        /// write buttons show the all-sensors text when cbAllSensors is checked. With no selection,
        /// everything is disabled and the min-cycle group is collapsed.
        /// </summary>
        private void adjustSensorButtons()
        {
            var sensor = cbDevice.SelectedItem as SensorSettings;
            if (sensor != null)
            {
                LoadTrackingBtn.BottomRowText = btnLoadMinCycle.BottomRowText = sensor.HMIName;
                btnTrackingPar.BottomRowText = btnSaveMinCycle.BottomRowText = (bool)cbAllSensors.IsChecked ? Properties.Resources.str_AllSensors : sensor.HMIName;
                btnTrackingPar.IsEnabled = LoadTrackingBtn.IsEnabled = true;
                btnLoadMinCycle.IsEnabled = btnSaveMinCycle.IsEnabled = minCycle.IsEnabled = true;
            }
            else
            {
                LoadTrackingBtn.BottomRowText = string.Empty;
                btnTrackingPar.BottomRowText = string.Empty;
                btnTrackingPar.IsEnabled = LoadTrackingBtn.IsEnabled = false;
                btnLoadMinCycle.IsEnabled = btnSaveMinCycle.IsEnabled = minCycle.IsEnabled = false;

                gbMinCycle.IsExpanded = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread or on a worker thread. The combo box is read through the
        /// Dispatcher, and the device call is made under the lock outside the Dispatcher, so a
        /// worker call does not block the UI while the device answers. An empty or whitespace error
        /// string means success.
        /// </summary>
        void loadTrackingPar(System.Windows.Controls.TextBox info)
        {
            SensorSettings sensor = null;
            Dispatcher.Invoke(new Action(() => { sensor = cbDevice.SelectedItem as SensorSettings; }));
            if (sensor != null)
            {
                // Filled by the helper through ref; its fields are shown only on success.
                TISFBatchHelper.AuxTrackingPar par = new TISFBatchHelper.AuxTrackingPar();
                string err = string.Empty;
                lock (localCalls)
                {
                    err = batchHelper.loadTrackingPar(sensor, ref par);
                }
                if (string.IsNullOrWhiteSpace(err))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        updateFields(par);
                        // Keeps the object drawings' lengthwise anchor in step with the value read
                        // from the device.
                        adjustAnchorDisplaySettings(sensor.Key, par.Anchor);
                    }));
                }
                else
                {
                    // Failures are shown only when a target box is given; callers passing null get
                    // no message.
                    if (info != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            info.Text = Properties.Resources.TWSensor_errLoadingTrackingPar + Environment.NewLine + err;
                            info.Visibility = Visibility.Visible;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread started by btnTrackingPar_Click. If batchHelper is null, ret
        /// becomes null and IsNullOrWhiteSpace treats that as success.
        /// </summary>
        void setTrackingPar(SensorSettings[] forSensors, TISFBatchHelper.AuxTrackingPar par)
        {
            string ret = string.Empty;
            lock (localCalls)
            {
                ret = batchHelper?.setTrackingPar(forSensors, par);
            }
            if (string.IsNullOrWhiteSpace(ret))
            {
                // Updates anchor drawing only for the active sensors in the list.
                adjustAnchorDisplaySettings(forSensors, par.Anchor);
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                    {
                        txtInfo.Text = Properties.Resources.TWSensor_errLoadingTrackingPar;
                        txtInfo.Visibility = Visibility.Visible;
                    }));
            }
        }

        /// <summary>
        /// Same pattern as loadTrackingPar, but for the minimum cycle duration shown on the slider.
        /// </summary>
        void loadMinCycle(System.Windows.Controls.TextBox info)
        {
            SensorSettings sensor = null;
            Dispatcher.Invoke(new Action(() => { sensor = cbDevice.SelectedItem as SensorSettings; }));
            if (sensor != null)
            {
                // Starting value 75 matches the slider default; the helper overwrites it through
                // ref.
                ushort par = 75;
                string err = string.Empty;
                lock (localCalls)
                {
                    err = batchHelper.loadMinCycleDuration(sensor, ref par);
                }
                if (string.IsNullOrWhiteSpace(err))
                {
                    Dispatcher.Invoke(new Action(() =>
                        {
                            minCycle.Slider.Value = par;
                        }));
                }
                else
                {
                    if (info != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            info.Text = Properties.Resources.TWSensor_errLoadingTrackingPar + Environment.NewLine + err;
                            info.Visibility = Visibility.Visible;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Write counterpart of loadMinCycle; only failures are reported, because success needs no
        /// UI change.
        /// </summary>
        void setMinCycle(SensorSettings[] forSensors, ushort time)
        {
            string ret = string.Empty;
            lock (localCalls)
            {
                ret = batchHelper?.sendMinCycleDuration(forSensors, time);
            }
            if (!string.IsNullOrWhiteSpace(ret))
            {
                Dispatcher.Invoke(new Action(() =>
                    {
                        txtInfo.Text = Properties.Resources.TWSensor_errLoadingTrackingPar;
                        txtInfo.Visibility = Visibility.Visible;
                    }));
            }
        }

        void updateFields(TISFBatchHelper.AuxTrackingPar par)
        {
            // REAR checks rbFacing; any other anchor checks rbFront.
            if (par.Anchor == ObjectAnchorLengthwiseModes.REAR)
                rbFacing.IsChecked = true;
            else
                rbFront.IsChecked = true;

            cbOnLane.IsChecked = par.CenterOnLine;
            // One decimal in the current culture, e.g. 180 becomes "180.0" with a period
            // separator.
            efMaxHoldTime.Input.Text = par.MaxHoldTime.ToString("F1");
        }

        void adjustAnchorDisplaySettings(SensorSettings[] sensors, ObjectAnchorLengthwiseModes anchor)
        {
            foreach (var sensor in sensors)
            {
                // Inactive sensors keep their drawing settings.
                if(sensor.IsActive)
                    adjustAnchorDisplaySettings(sensor.Key, anchor);
            }
        }

        /// <summary>
        /// Maps a sensor key to its object channel indices and sets each matching drawing's anchor.
        /// Indices below zero or at least SensorDrawing.Count are skipped; with 4 drawings, channel
        /// 5 is ignored.
        /// </summary>
        void adjustAnchorDisplaySettings(int sKey, ObjectAnchorLengthwiseModes anchor)
        {
            foreach (var o in TISFSettings.GetListOfObjectChannels(TMEMControl, sKey))
            {
                if (o >=0 && TMEMControl.Settings.SensorDrawing.Count > o)
                    TMEMControl.Settings.SensorDrawing[o].ObjectAnchorLengthwise = anchor;
            }
        }

        /// <summary>
        /// With all true, returns every active sensor and may return an empty array. Otherwise it
        /// returns a one-element array for an active selection, or null.
        /// </summary>
        SensorSettings[] GetSensorsForBatch(bool all)
        {
            if (all)
                return Master.settings.TISF.Sensors.Values.Where((SensorSettings a) => { return a.IsActive; }).ToArray();

            var type = cbDevice.SelectedItem as SensorSettings;
            if (type != null && type.IsActive)
                return new SensorSettings[] { type };
            return null;
        }

        private void ApplyFull(SensorSettings[] sensors)
        {
            try
            {
                // Both null and empty arrays end the apply before anything is changed.
                if (sensors == null || !sensors.Any()) return;

                //cache and repare sensor settings

                foreach (var s in sensors)
                {
                    // Relay settings are matched to the TISF connection before the device list is
                    // built from the sensors.
                    var ssd = TMEMControl.getSensorData(s.Key);
                    if (ssd != null)
                        ssd.adjustRelaysToConnection(tisf);
                }

                object[] Devices;
                Devices = tisf.GetDevicesForSensors(sensors);

                foreach (var s in sensors)
                {
                    // Cached sensor data is reset after the device list is built and before the
                    // background steps run.
                    TMEMControl.resetSensorData(s.Key);
                }

                // Master.BBGW runs these eight steps in the listed order on the device list, then
                // SaveParameterToDevicesBGW as the final batch, then OWCApplyBGW.
                BGWArguments Args = new BGWArguments(
                    new BGWDelegate[]{
                        TISFBatchHelper.EnsureHWVersionBGW, 
                        TISFBatchHelper.LoadComHubIDFillBGW, 
                        TISFBatchHelper.LoadComHubIDGetBGW, 
                        TISFBatchHelper.ApplySensorPositionBGW, 
                        TISFBatchHelper.LoadCheckSensorFixedParametersBGW, 
                        TISFBatchHelper.ApplySensorSettingsBGW,
                        TISFBatchHelper.ApplyTMIBSettingsBGW, 
                        TISFBatchHelper.DeactivateDebugBGW
                    },
                    new BGWDelegateArguments(Devices)
                );

                Args.OnWorkCompleted = new BGWOWFDelegate(OWCApplyBGW);
                Args.OnFinalBatch = new BGWDelegate(TISFBatchHelper.SaveParameterToDevicesBGW);
                Args.Owner = Root as Window;
                Args.DlgPosition = getPlaceholder();

                Args.FunctionsInfo = new string[]
                {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.str_QueryTMIB,
                    Properties.Resources.str_QueryTMIB,
                    Properties.Resources.IWRelays_bgwApply_0
                };
                // Nine start percentages, one more than the eight steps.
                Args.FunctionsStartPercentage = new int[]
                {
                    2,5,6,7,10,
                    12,80,
                    92,97
                };
                Master.BBGW.Run(Args);
            }
            catch { }
        }

        private void LoadFull(SensorSettings[] sensors)
        {
            try
            {
                // Only null stops the load; an empty array still goes through the chain.
                if (sensors == null) return;

                // Clears earlier load data, since TakeOverLoadResults reads it per sensor after
                // the fill.
                TMEMControl.resetSensorLoadData();

                // The last step and the final batch are this page's own methods, so lane values
                // are committed before sensor values. Here the context holds sensors, not devices.
                BGWArguments Args = new BGWArguments(
                    new BGWDelegate[]{
                        TISFBatchHelper.EnsureHWVersionBGW,
                        TISFBatchHelper.LoadSensorSettingsPreFillPrerequisitesBGW,
                        TISFBatchHelper.LoadSensorSettingsPreFillBGW, 
                        TISFBatchHelper.LoadSensorSettingsFillBGW,
                        LoadSensorSettingsGetBGW
                    },
                    new BGWDelegateArguments(sensors)
                );

                Args.OnFinalBatch = new BGWDelegate(LoadSensorSettingsCommitBGW);
                Args.OnWorkCompleted = new BGWOWFDelegate(OWCLoadBGW);

                Args.FunctionsInfo = new string[]
                {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.Info_bgwPrefill,
                    Properties.Resources.Info_bgwPrefill,
                    Properties.Resources.IWRelays_bgwLoad_0
                };
                // Six start percentages: five steps plus the final batch.
                Args.FunctionsStartPercentage = new int[]
                {
                    2,5,9,
                    30,
                    95,98
                };
                Args.Owner = Root as Window;
                Args.DlgPosition = getPlaceholder();
                Master.BBGW.Run(Args);
            }
            catch {  }
        }

        /// <summary>
        /// Commits the loaded lane values for one sensor and drops its cached sensor data. It
        /// always returns empty, and empty means success to the batch runner.
        /// </summary>
        string TakeOverLoadLanesResults(SensorSettings s)
        {
            Master.tisfBatchHelper.loadLaneSettings_CommitValues(s.Key);
            TMEMControl.resetSensorData(s.Key);
            return string.Empty;
        }

        /// <summary>
        /// Joins the per-sensor results with spaces and trims them, so the result stays empty when
        /// every sensor succeeded.
        /// </summary>
        string TakeOverLoadLanesResults(List<SensorSettings> sList)
        {
            var ret = string.Empty;
            foreach(var s in sList)
                ret += " " + TakeOverLoadLanesResults(s);

            return ret.Trim();
        }

        /// <summary>
        /// Commits one sensor's loaded values and replaces each loaded polygon, in place and from
        /// the last index down, with the result of addExtPolygon.
        /// </summary>
        string TakeOverLoadResults(SensorSettings s)
        {
            Master.tisfBatchHelper.LoadSensorBatch_CommitValues(s.Key);

            var slData = TMEMControl.getSensorLoadData(s.Key);
            if (slData != null)
            {
                for(int idx=slData.polygons.Count-1;idx>=0; idx--)
                {
                    slData.polygons[idx] = TMEMControl.Settings.TISF.addExtPolygon(slData.polygons[idx], s);
                }
            }
            // HasEqualSensors false marks the sensor as changed; the info string keeps this from
            // becoming a separate undo step.
            CommitChange(s,
                new CompareTISFResult()
                {
                    HasEqualSensors = false,
                }, "#noUndoRedoEvent");

            return string.Empty;
        }

        string TakeOverLoadResults(List<SensorSettings> sList)
        {
            var ret = string.Empty;
            foreach (var s in sList)
                ret += " " + TakeOverLoadResults(s);

            // Runs after every sensor is committed, so lanes see the complete trigger set.
            CheckDirectionType();

            // Rebuilds the combo box and 3D proxy for the loaded sensors and rereads tracking and
            // min-cycle values for the first sensor.
            ReinitSensors();

            return ret.Trim();                    
        }

        /// <summary>
        /// Backgroundworker function to read the settings of the sensors
        /// </summary>
        /// <param name="Context">List of sensors to read out</param>
        /// <returns>empty string if it works</returns>
        internal string LoadSensorSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            // The background step reads each sensor on the worker thread, then marshals the lane
            // commit onto the UI thread and passes its string result back to the runner.
            if (Context == null) return string.Empty;
            var sensorList = Context.Sensors;

            // Sensor positions are not updated during the read, and all position kinds are
            // handled.
            Master.tisfBatchHelper.DoUpdateSensorPosition = false;
            Master.tisfBatchHelper.SensorPostionsToHandle = TISFBatchHelper.SensorPostionsFlags.All;

            foreach (var s in sensorList)
                Master.tisfBatchHelper.LoadSensorBatch_GetValues(s.Key);

            // Dispatcher.Invoke returns object, so the lane commit's string result is recovered
            // with as.
            var ret = Dispatcher.Invoke(new Func<List<SensorSettings>, string>(TakeOverLoadLanesResults), sensorList) as string;
            return ret;
        }

        internal string LoadSensorSettingsCommitBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            // Final batch of LoadFull; all committing happens on the UI thread through the
            // Dispatcher.
            if (Context == null) return string.Empty;
            var sensorList = Context.Sensors;

            var ret = Dispatcher.Invoke(new Func<List<SensorSettings>, string>(TakeOverLoadResults), sensorList) as string;
            return ret;
        }

        /// <summary>
        /// A lane has a directional trigger when some trigger's MeasLine equals the key of a zone
        /// on that lane, and that trigger uses the DirectionalTrigger app. For example, a
        /// BiDirectional lane whose zones only have standard triggers is set to BothDirections;
        /// lanes with a directional trigger, and one-way lanes, keep their type.
        /// </summary>
        private void CheckDirectionType()
        {
            foreach (var l in TMEMControl.Settings.TISF.Lanes.Values)
            {
                var laneHasDirectionalTrigger = false;
                foreach (var z in TMEMControl.Settings.TISF.Zones.Values)
                {
                    if (z.Lane == l.Key)
                    {
                        foreach (var t in TMEMControl.Settings.TISF.Trigger.Values)
                            if (t.MeasLine == z.Key)
                                if (t.TriggerPointSettings.PredefinedTriggerApp == PredefinedTriggerApps.DirectionalTrigger)
                                    laneHasDirectionalTrigger = true;
                    }
                }
                if (!laneHasDirectionalTrigger && l.BiDirectional)
                    l.TrafficDirectionType = LaneSettings.LaneTrafficDirectionType.BothDirections;
            }
        }

        void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            if (Context != null)
            {
                var UndoRedoInfo = SmartFrame.WPF.Controls.Properties.Resources.str_GetThenAll + " " + Properties.Resources.str_SensorElement;
                // One sensor commits through CommitChange with that sensor. Several sensors raise
                // a single COMMIT on Root, so the whole load becomes one undo step.
                if (Context.Sensors.Count == 1)
                    CommitChange(Context.Sensors[0], new CompareTISFResult(), Title + ": " + UndoRedoInfo);
                else
                    Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, Title + ": " + UndoRedoInfo);

            }
            // Shows the batch result in txtInfo with the load label.
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        private void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            // Sensors are committed to contextIW only when the whole apply returned an empty
            // result; the Master used here is the parameter, not the field.
            if (string.IsNullOrWhiteSpace(Result))
                if (Context != null)
                    foreach (var s in Context.Sensors)
                    {
                        Master.contextIW.CommitChange(s, null,"#noUndoRedoEvent");
                    }
            // Marshalled to the UI thread because it reads the combo box and changes beam
            // visibility.
            Dispatcher.Invoke(new Action(() => { UpdateTWButtons(); }));
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }
        #endregion

        #endregion

        private void TrackingPar_Expanded(object sender, RoutedEventArgs e)
        {
            if (txtInfo != null)
            {
                // The expander's help text is shown in black before the read starts.
                txtInfo.Text = Properties.Resources.TWSensor_TrackingParameterBoxTTip;
                txtInfo.Visibility = Visibility.Visible;
                txtInfo.Foreground = Brushes.Black;
            }
            // Reads on the UI thread with no info box, so failures stay silent.
            loadTrackingPar(null);
        }

        private void TrackingPar_Collapsed(object sender, RoutedEventArgs e)
        {
            ResetInfo();
        }

        private void btnTrackingPar_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();

            // Control values are read here on the UI thread, because the worker thread must not
            // touch them. An unparsable hold time falls back to 180.
            var Par = new TISFBatchHelper.AuxTrackingPar()
                {
                    MaxHoldTime = HMIConverter.getFloat(efMaxHoldTime.Input.Text, 180f),
                    CenterOnLine = (bool)cbOnLane.IsChecked
                };
            if (rbFront.IsChecked.Value == true)
                Par.Anchor = ObjectAnchorLengthwiseModes.FRONT;
            else
                Par.Anchor = ObjectAnchorLengthwiseModes.REAR;

            // The target list is fixed before the thread starts, so later selection changes do not
            // affect this write.
            var type = GetSensorsForBatch((bool)cbAllSensors.IsChecked);

            var t = new Thread(() =>
            {
                setTrackingPar(type, Par);
            });
            t.Start();
        }

        private void LoadTrackingBtn_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            var t = new Thread(() =>
            {
                // Passing txtInfo makes read failures visible, unlike the silent reads.
                loadTrackingPar(txtInfo);
            });
            t.Start();
        }
        #region MinCycle
        private void btnLoadMinCycle_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            var t = new Thread(() =>
            {
                loadMinCycle(txtInfo);
            });
            t.Start();
        }
        private void btnSaveMinCycle_Click(object sender, RoutedEventArgs e)
        {
            ushort parSlider = 0;
            try
            {
                // Floors the slider value before conversion, e.g. 87.6 becomes 87; the slider
                // range of 50 to 250 fits in a ushort.
                parSlider = Convert.ToUInt16(Math.Floor(minCycle.Slider.Value));
            }
            catch 
            {
                // The message is shown before ResetInfo runs, so it stays visible after the early
                // return.
                txtInfo.Text = SmartFrame.Basic.Properties.Resources.err_Response_InvalidRequest;
                txtInfo.Visibility = Visibility.Visible;
                return;
            }

            ResetInfo();

            var type = GetSensorsForBatch((bool)cbAllSensors.IsChecked);

            var t = new Thread(() =>
            {
                setMinCycle(type, parSlider);
            });
            t.Start();
        }
        private void initMinCycle()
        {
            // Arrow keys move by 1 and paging by 5; the explicit Ticks list draws a mark every 25
            // from 50 to 250.
            minCycle.Slider.TickFrequency = 5d;
            minCycle.Slider.SmallChange = 1d;
            minCycle.Slider.LargeChange = 5d;
            minCycle.Slider.Minimum = 50d;
            minCycle.Slider.Maximum = 250d;
            minCycle.Slider.Value = 75d;
            minCycle.Slider.Ticks = new DoubleCollection(new[] { 50d, 75d, 100d, 125d, 150d, 175d, 200d, 225d, 250d });
            minCycle.Slider.TickPlacement = TickPlacement.TopLeft;
            minCycle.Prefix.Content = string.Empty;
        }
        #endregion

        private void ResetInfo()
        {
            // Clears and hides the info box and sets its text back to black.
            if (txtInfo != null)
            {
                txtInfo.Text = string.Empty;
                txtInfo.Visibility = Visibility.Hidden;
                txtInfo.Foreground = Brushes.Black;
            }
        }

        private void UpdateTWButtons()
        {
            // Uses the current combo box selection.
            UpdateTWButtons(cbDevice.SelectedItem as SensorSettings);
        }
        /// <summary>
        /// A null sensor makes every beam visible; otherwise only the given sensor's beam is
        /// visible. With sensors 1 to 3 and sensor 2 selected, only beam 2 shows.
        /// </summary>
        private void UpdateTWButtons(SensorSettings sensor)
        {
            foreach (var s in tisf.Sensors.Values)
                TMEMControl.Settings.SetSensorBeamVisible(s.SensorNr, sensor == null || sensor == s);
        }

        /// <summary>
        /// Reinits the sensors combobox, if the list changed
        /// Primary used at initializing the page
        /// </summary>
        private void ReinitSensors()
        {
            // Rebuilds the sensor combo box and the 3D picking proxy from the current TISF
            // sensors, then reselects the first sensor. Exceptions are swallowed, and the finally
            // block always clears inReinitSensors.
            try
            {
                // Blocks CommitChange while the selection changes below fire handlers.
                inReinitSensors = true;

                // reload all 
                cbDevice.ItemsSource = Master.settings.TISF.Sensors.Values.OrderBy(a => a.Key);

                ((Generic.ControlProxies.IDX3DImpl)SensorSelectCtrl).deInitDX3D(TMEMControl);
                ((List<Generic.ControlProxies.ControlProxy>)TMEMControl.HMIControls).Remove(SensorSelectCtrl);
                // The proxy is taken out of the 3D control before Reset and added back after it is
                // refilled, so it is registered once with the new sensor set.
                SensorSelectCtrl.Reset();
                foreach (var s in tisf.Sensors.Values)
                {
                    SensorSelectCtrl.AddSensor(s.Key);
                }

                ((Generic.ControlProxies.IDX3DImpl)SensorSelectCtrl).initDX3D(TMEMControl);
                ((List<Generic.ControlProxies.ControlProxy>)TMEMControl.HMIControls).Add(SensorSelectCtrl);

                // trigger value changed 
                this.cbDevice.SelectedIndex = -1;
                // Going through -1 forces SelectionChanged even if index 0 was already selected,
                // so OncbDeviceSelectionChanged runs for the new list.
                this.cbDevice.SelectedIndex = 0;
                this.cbDevice.Items.Refresh();

                var sensor = (SensorSettings)cbDevice.SelectedItem;
                if (sensor != null)
                    SensorSelectCtrl.Selected = sensor.Key;

                // Selection is locked when there are zero sensors or one.
                cbDevice.IsEnabled = 1 < TMEMControl.Settings.TISF.Sensors.Count;

                // Reads the selected sensor's values again, silently, because the info box is
                // null.
                loadTrackingPar(null);
                loadMinCycle(null);
            }
            catch
            {
            }
            finally
            {
                inReinitSensors = false;
            }
        }

        public virtual void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilds only when the sender is the TISF Sensors collection itself; other property
            // changes on the control are ignored.
            if (tisf.Sensors.Equals(sender))
                ReinitSensors();
        }
    }
}
