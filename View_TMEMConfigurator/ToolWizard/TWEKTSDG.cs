/*
 * A wizard page that lists the active sensors and lets the user pick one through the list or the
 * 3D selection proxy; it then shows that sensor's edit group and hides the other beams.
 * OnPageEnter snapshots beam visibility and registers the property listener, selection proxy and
 * renderer, and OnPageLeave undoes this and restores the snapshot. OnPageLeaving lets the edit
 * group veto leaving. The Load button runs a fill step and a get step through the master's
 * BatchBackgroundWorker and refills the list on the UI thread. Two subclasses change the paired
 * page and the status per mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    /// <summary>
    /// Interaction logic for TWEKTSDG.xaml
    /// </summary>
    public partial class TWEKTSDG : WizardPage
    {
        View_TMEMConfigurator Master;
        MDXTMEMControl TMEMControl;
        TWEKTSDGRenderer Renderer;
        SensorSelectProxy SensorSelectCtrl;
        /// <summary>
        /// Null while the control or its settings are missing.
        /// </summary>
        TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }

        /// <summary>
        /// The renderer and selection proxy are created here but attached to the control only on
        /// page enter.
        /// </summary>
        public TWEKTSDG(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            TMEMControl = Master.form.MDXControl;
            InitializeComponent();
            base.KeyText = Properties.Resources.str_TWEKTSDG_Key;
            this.Title = Properties.Resources.str_TWEKTSDG_Title;
            this.Subtitle = Properties.Resources.str_TWEKTSDG_Subtitle;

            SensorSelectCtrl = new SensorSelectProxy(TMEMControl);
            SensorSelectCtrl.Execute += SensorSelectCtrl_Execute;
            SensorSelectCtrl.Visible = true;
            SensorSelectCtrl.Active = true;
            gbSensorEdit.Init(TMEMControl);
            Renderer = new TWEKTSDGRenderer(TMEMControl);
        }

        /// <summary>
        /// Disposes each list item, the proxy after unsubscribing, the renderer, the header and the
        /// edit group, then drops the references; the base is disposed last.
        /// </summary>
        public override void Dispose()
        {
            if (SensorList != null)
            {
                foreach (object o in SensorList.Items)
                {
                    TWEKTSDGListItem li = o as TWEKTSDGListItem;
                    if (li != null)
                        li.Dispose();
                }
                SensorList.Items.Clear();
                SensorList = null;
            }

            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= SensorSelectCtrl_Execute;
                SensorSelectCtrl.Dispose();
            }
            SensorSelectCtrl = null;

            if (Renderer != null)
            {
                Renderer.Dispose();
                Renderer = null;
            }

            if (ListHead != null)
                ListHead.Dispose();
            ListHead = null;

            if (gbSensorEdit != null)
                gbSensorEdit.Dispose();
            gbSensorEdit = null;

            TMEMControl = null;
            Master = null;
            base.Dispose();
        }


        #region State machine

        public override NavigationStatus Status
        {
            get
            {
                // Counts all sensors, including inactive ones that the list leaves out.
                if (tisf.Sensors.Count == 0)
                    return NavigationStatus.Skipped;
                return base.Status;
            }
            set
            {
                base.Status = value;
            }
        }
        /// <summary>
        /// Beam visibility as it was on page enter; Select changes it, and OnPageLeave restores it.
        /// </summary>
        List<bool> orgSensorVisibility = new List<bool>();
        public override void OnPageEnter()
        {
            base.OnPageEnter();
            orgSensorVisibility = new List<bool>(TMEMControl.Settings.SensorBeamVisible);

            TMEMControl.PropertyChanged += TMEMControl_PropertyChanged;

            SensorSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(SensorSelectCtrl);

            // Starts with the lowest sensor key, or 0 when there are none; Select then checks the
            // key.
            fillSensors(tisf.Sensors.Count > 0 ? tisf.Sensors.Keys.Min() : 0);

            Renderer.Active = true;
            TMEMControl.addRenderer(Renderer);
        }

        /// <summary>
        /// Leaving is allowed only if the base allows it and the edit group's DisableEKTSDG, given
        /// the active listed sensors, returns true.
        /// </summary>
        public override bool OnPageLeaving()
        {
            if (!base.OnPageLeaving())
                return false;

            List<TISF.SensorSettings> sensors = new List<TISF.SensorSettings>();
            foreach (object o in SensorList.Items)
            {
                TWEKTSDGListItem li = o as TWEKTSDGListItem;
                if (li != null && li.Sensor.IsActive)
                    sensors.Add((o as TWEKTSDGListItem).Sensor);
            }
            return this.gbSensorEdit.DisableEKTSDG(sensors);
        }

        /// <summary>
        /// Detaches in roughly reverse order of OnPageEnter, then restores the saved beam
        /// visibility.
        /// </summary>
        public override void OnPageLeave()
        {
            TMEMControl.PropertyChanged -= TMEMControl_PropertyChanged;

            TMEMControl.removeRenderer(Renderer);
            Renderer.Active = false;
            SensorSelectCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(SensorSelectCtrl);
            TMEMControl.Settings.SensorBeamVisible = orgSensorVisibility;

            base.OnPageLeave();
        }
        #endregion

        #region Selector logic
        /// <summary>
        /// Only the Select action is handled; other proxy actions are ignored.
        /// </summary>
        void SensorSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SensorSelectProxy.Data data = e as SensorSelectProxy.Data;

            if (data != null)
            {
                switch (data.action)
                {
                    case SmartFrame.Modules.View.TMEMConfigurator.ControlProxies.SensorSelectProxy.Action.Select:
                        Select(data.key);
                        break;
                }
            }
        }


        void resetBBGWMessage()
        {
            txtErrorSend.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Rebuilds the list from active sensors and registers each key with the proxy. Resetting
        /// selectedSensor to -1 stops Select from returning early when the key equals the previous
        /// selection.
        /// </summary>
        void fillSensors(int key)
        {
            SensorList.Items.Clear();
            foreach (TISF.SensorSettings sensor in tisf.Sensors.Values)
            {
                if (sensor.IsActive)
                {
                    SensorList.Items.Add(new TWEKTSDGListItem(sensor, TMEMControl));
                    SensorSelectCtrl.AddSensor(sensor.Key);
                }
            }
            selectedSensor = -1;
            Select(key);
        }

        #endregion

        #region Event Handling

        int selectedSensor = -1;


        /// <summary>
        /// An invalid key becomes -1, which hides the edit group. A valid key selects the list row
        /// and feeds the edit group and renderer. With key 3, only sensor 3's beam stays visible;
        /// with -1, all beams are shown.
        /// </summary>
        private void Select(int key)
        {
            if (selectedSensor == key)
                return;

            if (!tisf.validSensorKey(key))
                key = -1;

            selectedSensor = key;
            SensorSelectCtrl.Selected = key;

            if (-1 == key)
            {
                gbSensorEdit.Visibility = Visibility.Hidden;
            }
            else
            {
                foreach (object o in SensorList.Items)
                {
                    if (o is TWEKTSDGListItem)
                    {
                        TWEKTSDGListItem listitem = o as TWEKTSDGListItem;
                        if (listitem.Sensor.Key == key)
                        {
                            // This raises SelectionChanged, which calls Select with the same key;
                            // selectedSensor is already set, so that call returns at once.
                            SensorList.SelectedItem = listitem;
                            break;
                        }
                    }
                }

                gbSensorEdit.Init(tisf.Sensors[key]);
                gbSensorEdit.Visibility = Visibility.Visible;
                Renderer.Sensor = tisf.Sensors[key];
            }

            resetBBGWMessage();

            //Set the beam data correctly
            foreach (TISF.SensorSettings sensor in tisf.Sensors.Values)
            {
                TMEMControl.Settings.SetSensorBeamVisible(sensor.SensorNr, (-1 == key || sensor.Key == key));
            }

            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Clearing the list leaves SelectedItem null, which is ignored.
        /// </summary>
        private void SensorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SensorList.SelectedItem != null)
                Select((SensorList.SelectedItem as TWEKTSDGListItem).Sensor.Key);
        }


        #endregion

        #region BGW Button logic
        /// <summary>
        /// Only btnLoad starts a job; it needs the master and its contextIW to be present.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Master == null || Master.contextIW == null)
                return;

            this.resetBBGWMessage();
            BGWArguments args;
            #region Load
            if (sender == btnLoad)
            {
                // Passes every sensor, active or not, as the batch devices.
                Object[] Sensors = new Object[tisf.Sensors.Count];
                int i = 0;
                foreach (TISF.SensorSettings s in tisf.Sensors.Values)
                {
                    Sensors[i] = s;
                    ++i;
                }

                args = new BGWArguments(new BGWDelegate[] { LoadSettingsFillBGW }, new BGWDelegateArguments(Sensors));
                args.OnFinalBatch = LoadSettingsGetBGW;
                args.OnWorkCompleted = OWCLoadBGW;
                args.FunctionsInfo = new string[] { Properties.Resources.IWRelays_bgwLoad_0 };
                // The fill step runs from 5 to 80 with its batch, and the final get step runs from
                // 80 to 100.
                args.FunctionsStartPercentage = new int[] { 5, 80 };
            }
            else
                return;

            #endregion
            args.Owner = Master.contextIW.Owner;
            args.DlgPosition = getPlaceholder(sender);
            Master.BBGW.Run(args);
        }
        #endregion

        #region BGW Batchfunctions

        /// <summary>
        /// Runs on the worker thread; callBatchDelegate starts the batch after it returns.
        /// </summary>
        internal string LoadSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;
            foreach (TISF.SensorSettings sensor in Context.Sensors)
            {
                Master.tisfBatchHelper.loadSensorEKTSDGSettings_Fill(sensor.Key);
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs as the final step with no batch after it, then rebuilds the list on the UI thread
        /// through the dispatcher.
        /// </summary>
        internal string LoadSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;
            foreach (TISF.SensorSettings sensor in Context.Sensors)
            {
                Master.tisfBatchHelper.loadSensorEKTSDGSettings_GetValues(sensor.Key);
            }
            this.Dispatcher.Invoke(NotifyAll);
            return string.Empty;
        }

        #endregion

        #region OnWorkComplete
        /// <summary>
        /// Updates the edit group's speed on its dispatcher and shows the load result in
        /// txtErrorSend.
        /// </summary>
        void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            this.gbSensorEdit.Dispatcher.Invoke(gbSensorEdit.UpdateSpeed);
            BatchBackgroundWorker.OnWorkCompleted(txtErrorSend, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        #endregion

        #region MDX Tree Listener
        /// <summary>
        /// Rebuilds the list and keeps the current selection when it is still valid.
        /// </summary>
        void NotifyAll()
        {
            this.fillSensors(selectedSensor);
        }

        /// <summary>
        /// Only changes raised by the sensor dictionary trigger a rebuild.
        /// </summary>
        void TMEMControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ObservableDictionary<int, TISF.SensorSettings>)
            {
                NotifyAll();
            }
        }


        #endregion

        #region Placeholder
        /// <summary>
        /// The same rect for every sender: offset 188, 100, width ActualWidth - 16 (584 on a
        /// 600-wide page), height 90.
        /// </summary>
        Rect getPlaceholder(object sender)
        {
            return new Rect(new Point(188, 100), new Size(ActualWidth - 16, 90));
        }
        #endregion
    }

    public class TWEKTSDG_Maintenance : ToolWizard.TWEKTSDG
    {
        /// <summary>
        /// The paired page is IWSensors_Installation in InstallationMode, where the page is also
        /// skipped.
        /// </summary>
        public override System.Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            if (!(configMode is InstallationMode))
                return null;
            return typeof(IWSensors_Installation);
        }
        public TWEKTSDG_Maintenance(View_TMEMConfigurator Master) : base(Master) { }

        public override SmartFrame.WPF.Controls.NavigationStatus Status
        {
            get
            {
                if (!((Root as SmartFrame.WPF.Controls.Wizard).ConfigMode is InstallationMode))
                    return base.Status;
                return SmartFrame.WPF.Controls.NavigationStatus.Skipped;
            }
        }
    }
    public class TWEKTSDG_Installation : ToolWizard.TWEKTSDG
    {
        /// <summary>
        /// The paired page is TWEKTSDG_Maintenance in ToolsMode; the status is always Optional.
        /// </summary>
        public override System.Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;
            return typeof(TWEKTSDG_Maintenance);
        }

        public TWEKTSDG_Installation(View_TMEMConfigurator Master) : base(Master) { }

        public override SmartFrame.WPF.Controls.NavigationStatus Status { get { return SmartFrame.WPF.Controls.NavigationStatus.Optional; } }
    }
}
