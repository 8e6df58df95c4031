/*
 * Edits traffic measurement zones for the wizard, both in a 3D view and in a side panel. Where the
 * page is a tool wizard it can also load zone settings from sensors or apply them to sensors.
 * Proxy controls built in the constructor are added to the render control in OnPageEnter and
 * removed in OnPageLeave. Their Execute events reach handlers that change the ZoneSettings held in
 * tisf and record edits through CommitChange. The shown zone is selectedZone, or the unsaved
 * newZone, pushed into the panel by Select, fillData and setToZone. A 250 ms timer redraws the
 * panel when RefreshDlg is set, and batch Load/Apply chains run through the master's background
 * worker.
 */
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using SmartFrame.App.Manager;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Util;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard
{
    /// <summary>
    /// Interaction logic for IWZones.xaml
    /// </summary>
    public partial class IWZones : SmartFrame.WPF.Controls.WizardPage
    {
        /// <summary>
        /// Overlay proxies for the 3D view. Each is created once in the constructor, added to
        /// TMEMControl.HMIControls in OnPageEnter and removed again in OnPageLeave. Those with an
        /// Execute handler send the user's mouse gestures to the matching *_Execute method of this
        /// page.
        /// </summary>
        ZoneAddProxy AddZoneCtrl;
        ZoneSelectProxy ZoneSelectCtrl;
        AuxZonesProxy AuxZonesCtrl;
        AuxLanesProxy AuxLanesCtrl;
        ZoneParameterProxy ZoneCtrl;
        LaneSelectProxy LaneSelectCtrl;
        SensorSelectProxy SensorSelectCtrl;
        /// <summary>
        /// Rectangle selection. The constructor sets it to report both zones and lanes, and
        /// GroupSelectCtrl_Execute handles each kind in its own pass.
        /// </summary>
        RectSelectProxy GroupSelectCtrl;
        /// <summary>
        /// Taken from Master.form.MDXControl in the constructor and cleared in Dispose; tisf and
        /// most members below read through it.
        /// </summary>
        MDXTMEMControl TMEMControl;

        /// <summary>
        /// The previous ZoneParameterProxy event that reached the end of ZoneCtrl_Execute. Drag
        /// events change zone data without committing; a later Refresh event reads this value to
        /// decide what to commit and how to word the undo/redo text.
        /// </summary>
        ZoneParameterProxy.Data lastActionData = null;

        /// <summary>
        /// Yields null when the control or its settings are missing. Most members dereference it
        /// without a check, so settings must exist while the page is active.
        /// </summary>
        internal TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }
        /// <summary>
        /// Returns the stored zone for selectedZone, or newZone when tisf is null or the key is not
        /// a valid zone key. For example, with selectedZone at -1 or at newZone's unused key,
        /// callers receive newZone.
        /// </summary>
        ZoneSettings selectedZoneSettings
        {
            get
            {
                if (!(tisf?.validZoneKey(selectedZone) ?? false)) return newZone;
                return tisf.Zones[selectedZone];
            }
        }
        /// <summary>
        /// Falls back to ZoneWithAssignment when the control or its settings are null. The Disabled
        /// mode hides the populate button in OnPageEnter and PropertyChangedHandler.
        /// </summary>
        public SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings.ZonePopulationModes ZoneFlag { get { return TMEMControl?.Settings?.ZonePopulationMode ?? SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings.ZonePopulationModes.ZoneWithAssignment; } }


        View_TMEMConfigurator Master;
        /// <summary>
        /// Created with a 250 ms interval in the constructor, started in OnPageEnter, stopped in
        /// OnPageLeave and disposed in Dispose. System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so OnTimerElapsed has to marshal its work to the dispatcher.
        /// </summary>
        System.Timers.Timer Timer { get; set; }

        /// <summary>
        /// Virtual and false here; an override returning true creates the sensor selection proxy
        /// and shows the sensor Load/Apply controls.
        /// </summary>
        protected virtual bool isToolWizard { get { return false; } }

        #region members

        /// <summary>
        /// Zone not yet stored in tisf.Zones. fillExistingZones gives it the next free key, and
        /// AddZone hands it to Master.addZone. Select uses its key to stand for the state where no
        /// stored zone is selected.
        /// </summary>
        ZoneSettings newZone = new ZoneSettings();
        /// <summary>
        /// Bound to lbZones only in the constructor; OnPageEnter and fillExistingZones rebind the
        /// list box to tisf.Zones.Values.
        /// </summary>
        protected SmartFrame.Basic.ObservableList<ZoneSettings> ZoneList = new SmartFrame.Basic.ObservableList<ZoneSettings>();
        /// <summary>
        /// Either -1 or a key set by Select, which is a valid zone key or newZone.Key. Select
        /// returns early when asked for the current value, so fillExistingZones resets this to -1
        /// to force a full refresh.
        /// </summary>
        int selectedZone = -1;
        /// <summary>
        /// Keys of sensors treated as SMv2, rebuilt on each OnPageEnter. GetSensorsForBatch uses it
        /// to limit the load-all batch to these sensors.
        /// </summary>
        List<int> sensorsSM2 = new List<int> { };

        #endregion

        #region ctor / on enter / leaving

        /// <summary>
        /// Coordinates shown in icCoordinates, already converted to the current short-distance unit
        /// and rounded; setToZone rebuilds it on each refresh.
        /// </summary>
        private SmartFrame.Basic.ObservableList<SmartFrame.Generic.BindablePoint> CoordToShow = new SmartFrame.Basic.ObservableList<SmartFrame.Generic.BindablePoint>();

        /// <summary>
        /// Builds and configures the proxies and edit fields and wires their handlers. It does not
        /// register the proxies with the render control; OnPageEnter does that, so the page draws
        /// nothing in the 3D view until it is entered.
        /// </summary>
        public IWZones(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            this.TMEMControl = Master.form.MDXControl;

            InitializeComponent();

            this.KeyText = Properties.Resources.str_IWZones_KeyText;
            this.Title = Properties.Resources.str_IWZones_Title;
            this.Subtitle = Properties.Resources.str_IWZones_Subtitle;

            AddZoneCtrl = new ZoneAddProxy(TMEMControl);
            AddZoneCtrl.Execute += new SmartFrame.Generic.Interfaces.HMIExecutionHandler(AddZoneControl_Execute);
			AddZoneCtrl.Visible = true;
            AddZoneCtrl.Active = true;

            ZoneSelectCtrl = new ZoneSelectProxy(TMEMControl);
            ZoneSelectCtrl.Execute += new SmartFrame.Generic.Interfaces.HMIExecutionHandler(ZoneSelectCtrl_Execute);
			ZoneSelectCtrl.Visible = true;
            ZoneSelectCtrl.Active = true;
            ZoneSelectCtrl.SelectedState = ControlPoint.States.MouseOver;
            ZoneSelectCtrl.NormalState = ControlPoint.States.MouseOver;

            AuxZonesCtrl = new AuxZonesProxy(TMEMControl);
            AuxZonesCtrl.NormalState = ControlPoint.States.Normal;
			AuxZonesCtrl.Visible = true;

            AuxLanesCtrl = new AuxLanesProxy(TMEMControl);
            AuxLanesCtrl.Visible = true;

            ZoneCtrl = new ZoneParameterProxy(TMEMControl);
            ZoneCtrl.Execute += new SmartFrame.Generic.Interfaces.HMIExecutionHandler(ZoneCtrl_Execute);
            ZoneCtrl.Visible = true;
            ZoneCtrl.Active = true;

            GroupSelectCtrl = new RectSelectProxy(TMEMControl);
            GroupSelectCtrl.Execute += new SmartFrame.Generic.Interfaces.HMIExecutionHandler(GroupSelectCtrl_Execute);
            // The rectangle proxy reports zones and lanes. GroupSelectCtrl_Execute uses them to
            // pick a primary zone and lane and to fill the auxiliary sets.
            GroupSelectCtrl.TypesToSelect = new List<Type> { typeof(SmartFrame.Modules.View.TMEMConfigurator.TISF.ZoneSettings), typeof(SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings) };
            GroupSelectCtrl.ImmediateMode = true;

            LaneSelectCtrl = new LaneSelectProxy(TMEMControl);
            LaneSelectCtrl.Execute += new SmartFrame.Generic.Interfaces.HMIExecutionHandler(LaneSelectCtrl_Execute);
            LaneSelectCtrl.Visible = true;
            LaneSelectCtrl.Active = true;
            LaneSelectCtrl.AutoUpdate = true;
            LaneSelectCtrl.NormalState = ControlPoint.States.MouseOver;
            LaneSelectCtrl.SelectedState = ControlPoint.States.Highlighted;

            // The sensor proxy exists only in tool-wizard mode. OnPageEnter, OnPageLeave and
            // Dispose check it for null before use.
            if(isToolWizard)
            {
                SensorSelectCtrl = new SensorSelectProxy(TMEMControl);
                SensorSelectCtrl.SelectOnly = true;
                SensorSelectCtrl.AutoUpdate = true;
                SensorSelectCtrl.Execute += new SmartFrame.Generic.Interfaces.HMIExecutionHandler(SensorSelectCtrl_Execute);
            SensorSelectCtrl.Visible = true;
                SensorSelectCtrl.Active = true;
            }
            // The sensor read/write row and its separator are shown only in tool-wizard mode.
            ReadWriteSensor.Visibility = isToolWizard? Visibility.Visible : Visibility.Collapsed;
            TWSeparator.Visibility = ReadWriteSensor.Visibility;

            // Width, position and range all report text changes to ZoneData_InputTextChanged.
            // Width, range and length use the short-distance converter's unit text; position uses
            // the long-distance converter, matching how the handler parses input.
            ZoneWidth.Init("", SmartFrame.WPF.Controls.Properties.Resources.str_width, SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitText);
            ZoneWidth.Prefix.MinWidth = 50;
            ZoneWidth.Postfix.MinWidth = 18;
            ZoneWidth.Input.MinWidth = 40;
            ZoneWidth.Input.Width = 40;
            ZoneWidth.InputTextChanged += ZoneData_InputTextChanged;

            // The cast gives distanceConverter's unit text. ZoneData_InputTextChanged and
            // setToZone also use distanceConverter for this field and distanceShortConverter for
            // the others.
            EditPosition.Init("", SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_MeasLine_Header_Position, ((SmartFrame.Util.ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText);
            EditPosition.Postfix.MinWidth = 18;
            EditPosition.Input.MinWidth = 40;
            EditPosition.Input.Width = 40;
            EditPosition.InputTextChanged += ZoneData_InputTextChanged;

            EditRange.Init("", SmartFrame.App.Properties.Resources.Length, SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitText);
            EditRange.Postfix.MinWidth = 18;
            EditRange.Input.MinWidth = 40;
            EditRange.Input.Width = 40;
            EditRange.InputTextChanged += ZoneData_InputTextChanged;

            EditLength.Init("", SmartFrame.App.Properties.Resources.Length, SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitText);
            EditLength.Prefix.MinWidth = 50;
            EditLength.Postfix.MinWidth = 18;
            EditLength.Input.MinWidth = 40;
            EditLength.Input.Width = 40;
            // Length is display only: it has no text handler, and setToZone fills it with either
            // the lane range or the polyline length.
            EditLength.Input.IsEnabled = false;
            EditLength.Input.IsReadOnly = true;

            // Each change to the shown coordinates sets RefreshDlg and re-runs the distance check
            // on the selected zone.
            CoordToShow.CollectionChanged += OnCoordinateCollectionChanged;

            // Replaced by tisf.Zones.Values in OnPageEnter and fillExistingZones.
            this.lbZones.ItemsSource = ZoneList;

            AddBtn.ToolTip = string.Format(Properties.Resources.ttstr_Create, Properties.Resources.str_Zone);
            RemoveBtn.ToolTip = string.Format(Properties.Resources.ttstr_Remove, Properties.Resources.str_Zone);

            ShowHelp.FileName = SmartFrame.Modules.View.TMEMConfigurator.Helper.EMCONSTS.VIDEOFILENAME_ZONES;
            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;

            // Builds the Apply and ApplyAll tooltips from the current trigger and statistics
            // assignments. This needs tisf to exist already at construction.
            updateSensorZones();
       
            // Interval is 250 milliseconds; the timer is not started until OnPageEnter.
            Timer = new System.Timers.Timer(250); // ms
            Timer.Elapsed += OnTimerElapsed;
        }

        /// <summary>
        /// Makes Return act like Tab: the event is marked handled and focus moves to the next
        /// element. An edit field therefore loses focus when Return is pressed.
        /// </summary>
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The cast gives null when the source is not a UIElement, and in that case the Return
            // branch would dereference null.
            UIElement originalSource = e.OriginalSource as UIElement;

            if (e.Key == Key.Return)
            {
                e.Handled = true;
                originalSource.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// The timer is stopped and detached first, so no Elapsed callback runs during teardown.
        /// resetZoneEventAttachment reads tisf, which goes through TMEMControl, so it must run
        /// before TMEMControl is cleared. Each proxy has its Execute handler removed before it is
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Elapsed -= OnTimerElapsed;
                Timer.Dispose();
                Timer = null;
            }

            resetZoneEventAttachment();

            if (AddZoneCtrl != null)
            {
                // A new delegate instance removes the earlier subscription because C# delegates
                // compare equal by target and method.
                AddZoneCtrl.Execute -= new SmartFrame.Generic.Interfaces.HMIExecutionHandler(AddZoneControl_Execute);
                AddZoneCtrl.Dispose();
            }
            AddZoneCtrl = null;

            if (LaneSelectCtrl != null)
            {
                LaneSelectCtrl.Execute -= new SmartFrame.Generic.Interfaces.HMIExecutionHandler(LaneSelectCtrl_Execute);
                LaneSelectCtrl.Dispose();
            }
            LaneSelectCtrl = null;

            if (ZoneSelectCtrl != null)
            {
                ZoneSelectCtrl.Execute -= new SmartFrame.Generic.Interfaces.HMIExecutionHandler(ZoneSelectCtrl_Execute);
                ZoneSelectCtrl.Dispose();
            }
            ZoneSelectCtrl = null;

            if (ZoneCtrl != null)
            {
                ZoneCtrl.Execute -= new SmartFrame.Generic.Interfaces.HMIExecutionHandler(ZoneCtrl_Execute);
                ZoneCtrl.Dispose();
            }
            AuxZonesCtrl?.Dispose();
            AuxZonesCtrl = null;
            AuxLanesCtrl?.Dispose();
            AuxLanesCtrl = null;
            ZoneCtrl = null;

            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= new SmartFrame.Generic.Interfaces.HMIExecutionHandler(SensorSelectCtrl_Execute);
                SensorSelectCtrl.Dispose();
            }
            LaneSelectCtrl = null;

            // newZone is disposed here because it belongs only to this page and was never passed
            // to tisf unless AddZone stored it.
            if (newZone != null)
                newZone.Dispose();
            newZone = null;

            if (ZoneList != null)
                ZoneList.Clear();
            ZoneList = null;

            if (GroupSelectCtrl != null)
            {
                GroupSelectCtrl.Execute -= new SmartFrame.Generic.Interfaces.HMIExecutionHandler(GroupSelectCtrl_Execute);
                GroupSelectCtrl.Dispose();
            }
            GroupSelectCtrl = null;

            TMEMControl = null;

            Master = null;
            // Base cleanup runs last, after every field of this page has been released.
            base.Dispose();
        }

        /// <summary>
        /// Registers every proxy with the render control and binds the list boxes to tisf. It then
        /// selects a zone and subscribes to key, unit and control property changes, which
        /// OnPageLeave removes again. Undo/redo is reset, and the timer starts last, once all state
        /// is filled.
        /// </summary>
        public override void OnPageEnter()
        {
            (this.Root as SmartFrame.WPF.Controls.Wizard).ContextHelp += this.IWZones_ContextHelp;

            updateUnits();
            ZoneCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(ZoneCtrl);
            AddZoneCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(AddZoneCtrl);
            ZoneSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(ZoneSelectCtrl);
            AuxZonesCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(AuxZonesCtrl);
            AuxLanesCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(AuxLanesCtrl);
            LaneSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(LaneSelectCtrl);
            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(SensorSelectCtrl);
            }
            // Vertical scrolling of a hosting ScrollViewer is disabled while this page is active;
            // OnPageLeave sets it back to Auto.
            if (Parent != null && Parent is ScrollViewer)
                (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            // The list shows the live zone dictionary values. The Key sort description is added
            // only once, because the items view keeps its sort descriptions across Refresh calls.
            lbZones.ItemsSource = tisf.Zones.Values;
            // Attaching needs at least one zone and at least one lane.
            AttachToLane.IsEnabled = tisf.Zones.Count > 0 && tisf.Lanes.Count > 0;
            if (lbZones.Items.SortDescriptions.Count == 0)
                lbZones.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Key", System.ComponentModel.ListSortDirection.Ascending));
            lbZones.Items.Refresh();
            // Index 0 is the zone with the lowest key after sorting; with an empty list no item is
            // selected.
            lbZones.SelectedIndex = 0;

            this.LaneSelector.ItemsSource = null;
            this.LaneSelector.ItemsSource = tisf.Lanes.Values;
            this.LaneSelector.Items.Refresh();
            this.LaneSelector.SelectedIndex = 0;

            GroupSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(GroupSelectCtrl);

			// The populate button is hidden only when the population mode is Disabled.
			btnPopulate.Visibility = ((ZoneFlag == TMEMConfiguratorSettings.ZonePopulationModes.Disabled) ? Visibility.Collapsed : Visibility.Visible);

            // In tool-wizard mode the sensor list is rebound to the current sensors and the first
            // one is selected.
            if (isToolWizard)
            {
                SensorSelector.ItemsSource = null;
                SensorSelector.ItemsSource = tisf.Sensors.Values;
                SensorSelector.Items.Refresh();
                SensorSelector.SelectedIndex = 0;
            }

            // Passing -1 when nothing is selected makes fillExistingZones pick the first
            // enumerated zone, or newZone if there are none.
            fillExistingZones(lbZones.SelectedItem != null ? ((ZoneSettings)lbZones.SelectedItem).Key : -1);

            Master.form.MDXControl.Invalidate();
            TMEMControl.zonesRenderer.Update();
            (this.Root as Window).KeyDown += new KeyEventHandler(TWZones_KeyDown);
            // Unit changes and control property changes both go to PropertyChangedHandler, which
            // branches on the property name.
            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += PropertyChangedHandler;
            TMEMControl.PropertyChanged += PropertyChangedHandler;

            ResetInfo();

            // A sensor counts as SMv2 when getSensorData reports IsSMv2. Because of "?? true", a
            // sensor whose data lookup returns null is also added.
            sensorsSM2.Clear();
            foreach (int key in tisf.Sensors.Keys)
                if (TMEMControl.getSensorData(key)?.IsSMv2 ?? true)
                    sensorsSM2.Add(key);

			// Turns wizard help back on each time the page is entered; the never-show-again box
			// can switch it off again.
			Master.settings.ShowWizardHelp = true;

            LoadAllBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnLoadAll_tt, Properties.Resources.str_Zones);
            // Service and ServiceProUs user levels hide both Load buttons. The single-sensor
            // buttons need at least one sensor; the all-sensor buttons need at least two. For
            // example, with one sensor, Apply is visible but ApplyAll is not.
            bool isServiceView = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SmartFrame.App.Settings.Module.App.SFUserLevel.Service ||
                                 SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SmartFrame.App.Settings.Module.App.SFUserLevel.ServiceProUs;
            ApplyAllBtn.Visibility = (1 < tisf.Sensors.Values.Count ? Visibility.Visible : Visibility.Collapsed); 
            ApplyBtn.Visibility = (0 < tisf.Sensors.Values.Count ? Visibility.Visible : Visibility.Collapsed); 
            LoadAllBtn.Visibility = !isServiceView && 1 < tisf.Sensors.Values.Count ? Visibility.Visible : Visibility.Collapsed;
            LoadBtn.Visibility = !isServiceView && 0 < tisf.Sensors.Values.Count ? Visibility.Visible : Visibility.Collapsed;
            ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ? Visibility.Visible : Visibility.Collapsed;

            // The undo/redo history is reset here and again in OnPageLeave, so recorded steps
            // cover only this visit to the page.
            Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.RESET, "IWZones OnPageEnter");

            // Setting -1 and then 0 raises a selection change even when index 0 was already
            // selected. That refreshes the sensor button texts and tooltips.
            if (0 != tisf.Sensors.Values.Count)
            {
                SensorSelector.SelectedIndex = -1;
                SensorSelector.SelectedIndex = 0;
            }
            SensorSelector.Items.Refresh();
            updateSensorZones();

            // From now on, RefreshDlg set by any handler is picked up within about one timer
            // interval.
            Timer.Start();

            base.OnPageEnter();
        }

        /// <summary>
        /// Runs the master's coverage check before the page is left, except while the wizard itself
        /// is closing.
        /// </summary>
        public override bool OnPageLeaving()
        {
            if (!Root.isClosing)
            {
                Master.CheckCoverage();
            }

            return base.OnPageLeaving();
        }

        /// <summary>
        /// Mirrors OnPageEnter. The timer and event subscriptions are removed first, then every
        /// proxy is de-initialised and removed from HMIControls. The group selection is reset
        /// before removal so no rectangle remains. Undo/redo is reset again.
        /// </summary>
        public override void OnPageLeave()
        {
            Timer.Stop();

            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= PropertyChangedHandler;
            (this.Root as Window).KeyDown -= new KeyEventHandler(TWZones_KeyDown);
            TMEMControl.PropertyChanged -= PropertyChangedHandler;

            if (Parent != null && Parent is ScrollViewer)
                (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            (this.Root as SmartFrame.WPF.Controls.Wizard).ContextHelp -= this.IWZones_ContextHelp;

            Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.RESET, "IWZones OnPageLeave");

            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(SensorSelectCtrl);
            }

            LaneSelectCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(LaneSelectCtrl);
            AuxLanesCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(AuxLanesCtrl);
            AuxZonesCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(AuxZonesCtrl);
            ZoneSelectCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(ZoneSelectCtrl);
            AddZoneCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(AddZoneCtrl);
            ZoneCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(ZoneCtrl);

            GroupSelectCtrl.Reset();
            GroupSelectCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(GroupSelectCtrl);

            // Unbinding the sensor list drops references to sensor settings while the page is
            // inactive; OnPageEnter binds it again.
            SensorSelector.ItemsSource = null;

            TMEMControl.Invalidate();
            base.OnPageLeave();
        }

        #endregion

        #region controls
        #region zone selection control
        /// <summary>
        /// Handles zone picking in the 3D view. Any pending add gesture is cancelled for every
        /// proxy event. Handled actions copy action into reaction at the end, which tells the proxy
        /// the action was carried out. Idle, navigation and context actions return early and leave
        /// reaction unset.
        /// </summary>
        private void ZoneSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ZoneSelectProxy.Data args = e as ZoneSelectProxy.Data;
            if (args == null)
                return;
            // Gives null unless the proxy sent QuerryData; only the MouseHelp case writes to it.
            ZoneSelectProxy.QuerryData QArgs = args as ZoneSelectProxy.QuerryData;
            // zs is null when the key is not a stored zone; Select and SelectAux depend on that.
            ZoneSettings zs = tisf.validZoneKey(args.key) ? tisf.Zones[args.key] : null;

            AddZoneCtrl.ResetAll();

            switch (args.action)
            {
                // Tells the proxy whether a multi-zone selection is active and whether the hovered
                // zone belongs to it. For example, with zones 1 and 3 selected, hovering 3 gives
                // ZoneGrp and AuxGrp true; hovering 5 gives ZoneGrp true and AuxGrp false.
                case ZoneSelectProxy.Action.MouseHelp:
                    if (1 < lbZones.SelectedItems.Count)
                    {
                        QArgs.ZoneGrp = true;
                        if (lbZones.SelectedItems.Contains(zs))
                            QArgs.AuxGrp = true;
                        else
                            QArgs.AuxGrp = false;
                    }
                    else
                        QArgs.ZoneGrp = false;
                    break;
                // The key leaves the auxiliary set first. If the key is not a stored zone, it is
                // only removed from the selection proxy, and the list box's current item is
                // selected again. Otherwise RemoveZone deletes and commits it.
                case ZoneSelectProxy.Action.Remove:
                    AuxZonesCtrl.DelZone(args.key);

                    if (!this.TMEMControl.Settings.TISF.validZoneKey(args.key))
                    {
                        ZoneSelectCtrl.DelZone(args.key);
                        Select(((ZoneSettings)lbZones.SelectedItem).Key);
                    }
                    else
                      RemoveZone(args.key);

                    break;

                // Escape collapses a multi-selection to the primary zone.
                case ZoneSelectProxy.Action.Escape:
                    clearZoneSelection();
                    break;
                // A plain click drops the auxiliary zones, selects the zone's lane when it is
                // attached to a valid lane, and then selects the zone.
                case ZoneSelectProxy.Action.Select:
                    clearZoneSelection();
                    if (zs != null)
                        if (tisf.validLaneKey(zs.Lane))
                            SelectLane(zs.Lane);
                    Select(args.key);
                    break;
                // A modifier click toggles the zone's place in the list box's multi-selection.
                // setSelectionVisibility then mirrors the change in the auxiliary zone proxy.
                case ZoneSelectProxy.Action.SelectAux:
                    if (zs == null)
                        return;
                    if (!lbZones.SelectedItems.Contains(zs))
                        lbZones.SelectedItems.Add(zs);
                    else
                        lbZones.SelectedItems.Remove(zs);
                    setSelectionVisibility();
                    break;
                case ZoneSelectProxy.Action.NextSelectAux:
                case ZoneSelectProxy.Action.PrevSelectAux:
                case ZoneSelectProxy.Action.ContextDialog:
                case ZoneSelectProxy.Action.Idle:
                    return;
                default:
                    return;
            }
            args.reaction = args.action;
        }


        /// <summary>
        /// Handles the add-zone gesture. Fetch shows newZone in the panel, and Escape returns to
        /// the first listed zone, or to newZone when the list is empty. Drop builds newZone's two
        /// nodes, stores it through AddZone and, when dropped on a lane, attaches it.
        /// </summary>
        private void AddZoneControl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is ZoneAddProxy.Data)
            {
                ZoneAddProxy.Data args = e as ZoneAddProxy.Data;
                switch (args.action)
                {
                    case ZoneAddProxy.Action.Idle:
                        break;
                    case ZoneAddProxy.Action.Fetch:
                        this.Select(this.newZone.Key);
                        break;
                    case ZoneAddProxy.Action.Escape:
                        lbZones.SelectedIndex = 0;
                        this.Select(lbZones.SelectedItem != null ? ((ZoneSettings)lbZones.SelectedItem).Key : newZone.Key);
                        break;
                        case ZoneAddProxy.Action.Drop:
                        // Hit-tests the drop point against lanes. An invalid key means the drop
                        // missed every lane and the zone is placed freely.
                        int laneKey = LaneSelectCtrl.getHit(new System.Windows.Point(e.X, e.Y), TMEMControl);
                        bool attachZone = tisf.validLaneKey(laneKey);
                       
                        // newZone's nodes are rebuilt from scratch for every drop.
                        newZone.PointList.Clear();

                        if(attachZone)
                        {
                            CalculatedLane cl = CalculatedLaneCache.Instance.getCalculatedLane(tisf.Lanes[laneKey]);
                            // Projects the drop point onto the lane and gets its offset along the
                            // lane. getPositionAt then returns candidate lane points at that
                            // offset.
                            float off = Convert.ToSingle(cl.OffsetPointOnLane(TMEMControl.ScreenToWorld(new System.Windows.Point(e.X, e.Y))));
                            
                                // calculate position on TrafficLane...
                                var l = cl.getPositionAt(off);
                                // No lane point at that offset means the zone falls back to free
                                // placement with the dragged start and end.
                                if (0 == l.Count)
                                    attachZone = false;
                                else
                                {
                                    // The first node sits on the lane. The second is
                                    // defLengthOfNewZone away along the lane normal, which is
                                    // negated unless the lane is reversed.
                                    newZone.PointList.Add(l[0].Key.getPointF());
                                    Vector vn = VectorCalc.getNormal(l[0].Value);
                                    newZone.PointList.Add((l[0].Key + ((cl.lane.DirectionReversed) ? vn : -vn) * ZoneAddProxy.defLengthOfNewZone).getPointF());
                                }
                        } 
                        
                        if (!attachZone)
                        {
                            newZone.PointList.Add(args.start.getPointF());
                            newZone.PointList.Add(args.end.getPointF());
                        }

                        // After a successful add, fillExistingZones selects the new stored zone.
                        // Attachment runs only when the selection is no longer newZone, so a
                        // failed add attaches nothing.
                        AddZone(newZone);
                        
                        if(attachZone && !selectedZoneSettings.Equals(newZone))
                        {
                            AttachZone(selectedZoneSettings, tisf.Lanes[laneKey]);
                            SelectLane(laneKey);
                        }

                        break;
                }
            }
        }
        #endregion

        #region group selection control
        /// <summary>
        /// For SelectAux it first chooses a primary lane and a primary zone. Each is the current
        /// selection if it lies inside the rectangle, otherwise the first other item found. Every
        /// zone inside is then added to the multi-selection, or for other actions removed from it,
        /// except the primary zone. Lanes inside are added to or removed from the auxiliary lanes
        /// the same way.
        /// </summary>
        private void GroupSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RectSelectProxy.Data args = e as RectSelectProxy.Data;
            if (args == null || args.items == null)
                return;

            if(RectSelectProxy.Action.SelectAux == args.action)
            {
                int firsLaneKey = -1;
                int secondLaneKey = -1;

                foreach (object item in args.items)
                {
                    LaneSettings lz = item as LaneSettings;
                    // Without braces, the else belongs to the inner if. For example, a rectangle
                    // over lanes 2 and 4 with lane 4 selected gives first 4; with lane 7 selected,
                    // first stays -1 and second becomes 2.
                    if (lz != null)
                        if (lz.Key == LaneSelectCtrl.Selected)
                            firsLaneKey = lz.Key;
                        else if (-1 == secondLaneKey)
                            secondLaneKey = lz.Key;
                }

                ZoneSettings firstZone = null;
                ZoneSettings secondZone = null;

                foreach (object item in args.items)
                {
                    ZoneSettings zs = item as ZoneSettings;
                    if (zs != null)
                        if(zs == lbZones.SelectedItem)
                            firstZone = zs;
                        else if (secondZone == null)
                            secondZone = zs;
                }
                if (firstZone == null)
                {
                    if (secondZone != null)
                        Select(secondZone.Key);
                }
                else
                {
                    // The primary zone is inside the rectangle, so the old multi-selection is
                    // cleared and the primary selected again. Select returns early if that key is
                    // already current.
                    lbZones.SelectedItems.Clear();
                    Select(firstZone.Key);
                }

                // Falls back to the first other lane only when the selected lane was not inside
                // the rectangle; with no lanes inside, the lane selection is unchanged.
                if (-1 == firsLaneKey)
                {
                    if (0 <= secondLaneKey)
                        SelectLane(secondLaneKey);
                }
                else
                    SelectLane(firsLaneKey);
            }

            foreach (object item in args.items)
            {
                ZoneSettings zs = item as ZoneSettings;
                if(zs != null)
                {
                    if (args.action == RectSelectProxy.Action.SelectAux)
                    {
                        if (!lbZones.SelectedItems.Contains(zs))
                            lbZones.SelectedItems.Add(zs);
                    }
                    else 
                    {
                        // Deselecting never removes the primary list item, so the panel always
                        // keeps a current zone.
                        if (zs != lbZones.SelectedItem)
                            lbZones.SelectedItems.Remove(zs);
                    }
                }
            }
            
            foreach (object item in args.items)
            {
                LaneSettings ls = item as LaneSettings;
                if (ls != null)
                {
                    if (args.action == RectSelectProxy.Action.SelectAux)
                        AuxLanesCtrl.AddLane(ls.Key);
                    else
                        AuxLanesCtrl.DelLane(ls.Key);
                }
            }
            setSelectionVisibility();
        }

        /// <summary>
        /// Keeps the auxiliary zone proxy equal to the list box's multi-selection minus the primary
        /// item. With fewer than two selected items, it is simply reset and the view redrawn. For
        /// example, with zones 1 (primary), 3 and 5 selected, zones 3 and 5 are added and any other
        /// auxiliary zone is dropped.
        /// </summary>
        private void setSelectionVisibility()
        {
            if (2 > lbZones.SelectedItems.Count)
            {
                AuxZonesCtrl.Reset();
                TMEMControl.Invalidate();
                return;
            }

            foreach(ZoneSettings zs in lbZones.SelectedItems.OfType<ZoneSettings>())
            {
                if(lbZones.SelectedItem != zs)
                    AuxZonesCtrl.AddZone(zs.Key);
            }

            foreach (ZoneSettings zs in AuxZonesCtrl.GetZonesSettings())
                if (!lbZones.SelectedItems.Contains(zs))
                    AuxZonesCtrl.DelZone(zs.Key);
        }
        #endregion

        /// <summary>
        /// Removes every selected item except the primary one. The list handler is detached during
        /// the loop so that removals do not run OnlbSelectionChanged, and the selection is copied
        /// with ToList because it changes inside the loop.
        /// </summary>
        private void clearZoneSelection()
        {
            lbZones.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(OnlbSelectionChanged);
            ZoneSettings zs = lbZones.SelectedItem as ZoneSettings;
            foreach (ZoneSettings tmp in lbZones.SelectedItems.OfType<ZoneSettings>().ToList())
            {
                if (tmp != zs)
                    lbZones.SelectedItems.Remove(tmp);
            }
            lbZones.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnlbSelectionChanged);

            setSelectionVisibility();
        }

        #region zone parameter control
        /// <summary>
        /// Handles drags and clicks on the selected zone's handles. Free zones are edited through
        /// PointList, and zones attached to a lane through Position and RangeAhead. Auxiliary zones
        /// of the same kind follow the primary zone. Drag steps do not commit; AddNode, RemoveNode
        /// and Remove commit at once, and Refresh commits the step in lastActionData. Early returns
        /// skip the bookkeeping at the end.
        /// </summary>
        private void ZoneCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ZoneParameterProxy.Data args = e as ZoneParameterProxy.Data;
            if (args == null)
                return;

            ZoneSettings zs = tisf.validZoneKey(args.key) ? tisf.Zones[args.key] : null;
            ZoneParameterProxy.NodeData nodeArgs = args as ZoneParameterProxy.NodeData;
            ZoneParameterProxy.SegData segArgs = args as ZoneParameterProxy.SegData;
            ZoneParameterProxy.ZoneData zoneArgs = args as ZoneParameterProxy.ZoneData;

            switch (args.action)
            {
                // Moves one node of a free zone; it is ignored for zones attached to a lane.
                case ZoneParameterProxy.Action.SetPosition:
                    if (zs == null || nodeArgs == null || tisf.validLaneKey(zs.Lane))
                        return;
                    zs.PointList[nodeArgs.nodeKey] = nodeArgs.position.getPointF();
                    break;

                // Adds the drag translation to every node of the free primary zone and of each
                // free auxiliary zone. Auxiliary zones attached to a lane stay where they are.
                case ZoneParameterProxy.Action.SetZonePosition:
                    {
                        if (zs == null || nodeArgs == null || tisf.validLaneKey(zs.Lane))
                            return;
                        Vector translation = nodeArgs.translation;
                        for (int i = 0; i < zs.PointList.Count; i++)
                            zs.PointList[i] = (PointCalc.getPoint(zs.PointList[i]) + translation).getPointF();

                        foreach (ZoneSettings auxZone in AuxZonesCtrl.GetZonesSettings())
                        {
                            if (!tisf.validLaneKey(auxZone.Lane))
                            {
                                for (int i = 0; i < auxZone.PointList.Count; i++)
                                    auxZone.PointList[i] = (PointCalc.getPoint(auxZone.PointList[i]) + translation).getPointF();
                            }
                        }
                    }
                    break;

                // position.X is a lane coordinate here. Dragging node 0 moves the start:
                // RangeAhead shrinks by (pos - Position) times s, where s is +1 for reversed lanes
                // and -1 otherwise. For example, on a forward lane, Position 10, RangeAhead 5 and
                // pos 12 give RangeAhead 7 and Position 12.
                case ZoneParameterProxy.Action.SetPositionOnLane:
                    {
                        if (zs == null || nodeArgs == null || !tisf.validLaneKey(zs.Lane))
                            return;
                        float pos = Convert.ToSingle(nodeArgs.position.X);
                        if (nodeArgs.nodeKey == 0)
                        {
                            // Auxiliary zones must be shifted before zs.Position changes, because
                            // their delta is computed from the primary's old position. Each one
                            // uses its own lane's direction sign.
                            foreach (ZoneSettings auxZone in AuxZonesCtrl.GetZonesSettings())
                            {
                                if (tisf.validLaneKey(auxZone.Lane))
                                {
                                    auxZone.RangeAhead -= (pos - zs.Position) * (tisf.Lanes[auxZone.Lane].DirectionReversed ? 1 : -1);
                                    auxZone.Position += pos - zs.Position;
                                }
                            }
                            zs.RangeAhead -= (pos - zs.Position) * (tisf.Lanes[zs.Lane].DirectionReversed ? 1 : -1);
                            zs.Position = pos;
                        }
                        else
                        {
                            // Any other node sets the range end: the new RangeAhead is (pos -
                            // Position) times s. For example, on a forward lane, Position 10, pos
                            // 4 and RangeAhead 3 give a delta of 3 and RangeAhead 6. Auxiliary
                            // lane zones get the same delta.
                            float deltaRange = (pos - zs.Position) * (tisf.Lanes[zs.Lane].DirectionReversed ? 1 : -1) - zs.RangeAhead;
                            foreach (ZoneSettings auxZone in AuxZonesCtrl.GetZonesSettings())
                            {
                                if (tisf.validLaneKey(auxZone.Lane))
                                    auxZone.RangeAhead += deltaRange;
                            }
                            zs.RangeAhead += deltaRange;
                        }
                    }
                    break;

                // Shifts a lane-attached zone, and every auxiliary zone attached to a lane, by
                // translation.X along their lanes.
                case ZoneParameterProxy.Action.SetZonePositionOnLane:
                    {
                        if (zs == null || nodeArgs == null || !tisf.validLaneKey(zs.Lane))
                            return;
                        float shift = Convert.ToSingle(nodeArgs.translation.X);
                        zs.Position += shift;
                        foreach (ZoneSettings auxZone in AuxZonesCtrl.GetZonesSettings())
                        {
                            if (tisf.validLaneKey(auxZone.Lane))
                                auxZone.Position += shift;
                        }
                    }
                    break;

                // Applies to free and attached zones alike; setNewWidth also moves auxiliary zone
                // widths by the same delta.
                case ZoneParameterProxy.Action.SetWidth:
                    if (zs == null || zoneArgs == null)
                        return;
                    setNewWidth(zs, Convert.ToSingle(zoneArgs.width));
                    break;

                // Free zones only. The dragged edge moves while the opposite edge stays put. The
                // centreline shifts by half the width change toward the dragged side, and the
                // width is floored at 0.1. For example, width 2 dragged to 3 on the right gives a
                // shift of +0.5 and width 3; on the left the shift is -0.5.
                case ZoneParameterProxy.Action.SetWidthLR:
                    {
                        if (zs == null || zoneArgs == null || tisf.validLaneKey(zs.Lane))
                            return;
                        double deltaWidth = zoneArgs.width - zs.Width;
                        float newWidth = zs.Width + (float)deltaWidth;
                        if (newWidth < 0.1f)
                            newWidth = 0.1f;
                        double shift = deltaWidth / 2.0;
                        if (!zoneArgs.right)
                            shift = -shift;
                        ShiftToParallel(zs, shift);
                        zs.Width = newWidth;
                    }
                    break;

                case ZoneParameterProxy.Action.AddNode:
                    // Refused at the configured node limit, for zones attached to a lane, or when
                    // prevNode is past the end. A negative nextNode appends after the last node;
                    // otherwise the node is inserted right after prevNode.
                    if (zs == null || segArgs == null || zs.PointList.Count >= TMEMControl.Settings.TISFConfiguration.MaxNumberOfZoneNodesPerZone || tisf.validLaneKey(zs.Lane) || segArgs.prevNode >= zs.PointList.Count)
                        return;
                    if (segArgs.nextNode < 0)
                        zs.PointList.Add(segArgs.position.getPointF());
                    else
                        zs.PointList.Insert(segArgs.prevNode + 1, segArgs.position.getPointF());
                    CommitChange(zs, new CompareTISFResult() { HasEqualMeasureZones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Node);
                    break;

                // Removes the node at index prevNode of a free zone and commits immediately.
                case ZoneParameterProxy.Action.RemoveNode:
                    if (zs == null || segArgs == null || tisf.validLaneKey(zs.Lane) || segArgs.prevNode >= zs.PointList.Count)
                        return;
                    zs.PointList.RemoveAt(segArgs.prevNode);
                    CommitChange(zs, new CompareTISFResult() { HasEqualMeasureZones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_Node + " " + SmartFrame.WPF.Controls.Properties.Resources.str_removed);
                    break;

                // Auxiliary zones are removed directly through Master without their own commit.
                // The selection then collapses, and RemoveZone deletes and commits the primary
                // zone.
                case ZoneParameterProxy.Action.Remove:
                    foreach (int auxKey in AuxZonesCtrl.GetZones())
                        Master.removeZone(auxKey);
                    clearZoneSelection();
                    RemoveZone(args.key);
                    break;

                // Commits the step recorded in lastActionData, which ends a drag. The undo text
                // follows the pattern "New {what} {value} unit", for example "New Position
                // Node[1](3.00:4.00)" followed by the unit text. Actions without a readable step
                // leave changed null, so nothing is committed.
                case ZoneParameterProxy.Action.Refresh:
                    if (lastActionData != null)
                    {
                        zs = tisf.validZoneKey(lastActionData.key) ? tisf.Zones[lastActionData.key] : null;
                        if (zs != null)
                        {
                            object changed = zs;
                            string format = SmartFrame.WPF.Controls.Properties.Resources.str_New + " {0} {1} " + ((SmartFrame.Util.ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText;
                            string what = Properties.Resources.str_Position;
                            string value = string.Empty;

                            switch (lastActionData.action)
                            {
                                // Lane moves report the node index and position, and re-run the US
                                // ETA update for triggers using this zone.
                                case ZoneParameterProxy.Action.SetPositionOnLane:
                                case ZoneParameterProxy.Action.SetZonePositionOnLane:
                                    nodeArgs = lastActionData as ZoneParameterProxy.NodeData;
                                    if (nodeArgs != null)
                                        value = SmartFrame.WPF.Controls.Properties.Resources.str_Node + "[" + nodeArgs.nodeKey.ToString() + "](" + nodeArgs.position.X.ToString("F2") + ":" + nodeArgs.position.Y.ToString("F2") + ")";
                                    else
                                        changed = null;
                                    UpdateETAforUS(zs);
                                    break;

                                // After a free drag, the end position is hit-tested against lanes.
                                // If a lane is hit and TISFSettings.AttachZone succeeds, the zone
                                // becomes attached and the panel is refreshed. Otherwise the first
                                // node is reported and ETA is updated. A zone without nodes
                                // commits nothing.
                                case ZoneParameterProxy.Action.SetZonePosition:
                                    if (zs.PointList.Count == 0)
                                        changed = null;
                                    else
                                    {
                                        nodeArgs = lastActionData as ZoneParameterProxy.NodeData;
                                        int laneKey = LaneSelectCtrl.getHit(TMEMControl.WorldToScreen(nodeArgs.position), TMEMControl);
                                        if (tisf.validLaneKey(laneKey) && TISFSettings.AttachZone(zs, tisf.Lanes[laneKey]))
                                        {
                                            setToZone(zs);
                                            value = "(" + nodeArgs.position.X.ToString("F2") + ":" + nodeArgs.position.Y.ToString("F2") + ")";
                                        }
                                        else
                                        {
                                            value = "(" + zs.PointList[0].X.ToString("F2") + ":" + zs.PointList[0].Y.ToString("F2") + ")";
                                            UpdateETAforUS(zs);
                                        }
                                    }
                                    break;

                                case ZoneParameterProxy.Action.SetPosition:
                                    nodeArgs = lastActionData as ZoneParameterProxy.NodeData;
                                    if (nodeArgs != null)
                                        value = SmartFrame.WPF.Controls.Properties.Resources.str_Node + "[" + nodeArgs.nodeKey.ToString() + "](" + nodeArgs.position.X.ToString("F2") + ":" + nodeArgs.position.Y.ToString("F2") + ")";
                                    else
                                        changed = null;
                                    break;

                                // Both width actions are reported with one decimal, for example
                                // "New width 2.5" followed by the unit text.
                                case ZoneParameterProxy.Action.SetWidth:
                                case ZoneParameterProxy.Action.SetWidthLR:
                                    what = SmartFrame.WPF.Controls.Properties.Resources.str_width;
                                    value = zs.Width.ToString("F1");
                                    break;

                                default:
                                    changed = null;
                                    break;
                            }

                            if (changed != null)
                                CommitChange(changed, new CompareTISFResult() { HasEqualMeasureZones = false }, string.Format(format, what, value));
                        }
                    }
                    break;
            }

            // Only events that reach this point are stored, so a rejected drag step does not
            // replace the last good one.
            lastActionData = args;
            TMEMControl.zonesRenderer.Invalidate(zs);
            RefreshDlg = true;
            TMEMControl.Invalidate();
        }
        #endregion

        /// <summary>
        /// Selects the lane with the given key in LaneSelector. Auxiliary lanes are cleared unless
        /// resetAux is false. A key that is not listed leaves the selection unchanged.
        /// </summary>
        private void SelectLane(int lKey, bool resetAux = true)
        {
            if(resetAux)
                AuxLanesCtrl.Reset();
            for (int i = 0; i < LaneSelector.Items.Count; i++)
            {
                LaneSettings ls = LaneSelector.Items[i] as LaneSettings;
                if (ls != null && ls.Key == lKey)
                {
                    LaneSelector.SelectedIndex = i;
                    break;
                }
            }
        }
        #region lane selection control
        /// <summary>
        /// Select makes the lane primary and clears the auxiliary lanes. SelectAux toggles the lane
        /// in the auxiliary set. When the lane removed is also the primary one, another auxiliary
        /// lane becomes primary first, and the rest of the auxiliary set is kept.
        /// </summary>
        void LaneSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is LaneSelectProxy.Data)
            {
                LaneSelectProxy.Data args = e as LaneSelectProxy.Data;

                switch (args.action)
                {
                    case LaneSelectProxy.Action.Select:
                        SelectLane(args.key,true);
                        break;
                    case LaneSelectProxy.Action.SelectAux:
                       var f = AuxLanesCtrl.GetLanesSettings();
                       foreach (LaneSettings ls in f)
                        {
                            if (args.key == ls.Key)
                            {
                                
                                if (LaneSelectCtrl.Selected == ls.Key)
                                {
                                    
                                   foreach (LaneSettings ls2 in f)
                                   {
                                        if (ls2.Key != ls.Key)
                                        {
                                           SelectLane(ls2.Key, false);
                                           break;
                                        }
                                   }

                                }
                                AuxLanesCtrl.DelLane(ls.Key);
                                return;
                            }
                        }
                        AuxLanesCtrl.AddLane(args.key);
                        break;
                    
                }
            }
        }
    #endregion

        #region sensor selection control
        /// <summary>
        /// Syncs SensorSelector with a sensor picked in the 3D view, then refreshes the Apply
        /// button emphasis. The handler does nothing outside tool-wizard mode.
        /// </summary>
        void SensorSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!isToolWizard)
                return;

            if (e is SensorSelectProxy.Data)
            {
                SensorSelectProxy.Data args = e as SensorSelectProxy.Data;

                switch (args.action)
                {
                    case SensorSelectProxy.Action.Select:
                        for (int i = 0; i < SensorSelector.Items.Count; i++)
                        {
                            SensorSettings ss = SensorSelector.Items[i] as SensorSettings;
                            if (ss != null)
                                if (ss.Key == args.key)
                                {
                                    SensorSelector.SelectedIndex = i;
                                    break;
                                }
                        }

                        break;
                }
            }
            UpdateTWButtonsState();
        }
        #endregion
        #endregion

        /// <summary>
        /// Offsets every node along its segment normal by factor divided by |sin| of the
        /// tangent-normal angle. The divisor is floored at 0.33, so the offset is at most about
        /// three times the factor. For example, a sine of 1 gives factor, 0.5 gives twice factor,
        /// and 0.1 is raised to 0.33. Normals come from the array read from zs.Nodes at the start.
        /// </summary>
        internal static void ShiftToParallel(ZoneSettings zs, double factor)
        {
            System.Windows.Point[] originalNodes = zs.Nodes;
            for (int i = 0; i < originalNodes.Length; i++)
            {
                Vector Up = VectorCalc.getNormalOnSegment(i, originalNodes);
                // to avoid scew angles
                double scwale = Math.Abs(Math.Sin(new SmartFrame.Basic.Angle(Vector.AngleBetween(VectorCalc.getTangentOnSegment(i, originalNodes), Up)).Rad));
                scwale = Math.Max(0.33, scwale);

                Up *= factor / scwale;
                zs.PointList[i] = (originalNodes[i] + Up).getPointF();
            }

        }

        #region change/remove

        /// <summary>
        /// The key is captured before Master.addZone; the add counts as successful when that key is
        /// afterwards a valid zone. On success the change is committed and fillExistingZones
        /// selects the new zone; on failure nothing is committed.
        /// </summary>
        private void AddZone(ZoneSettings zs)
        {
            int oldKey = zs.Key;
            Master.addZone(zs);
            if (tisf.validZoneKey(oldKey))
            {
                CommitChange(zs, new CompareTISFResult() { HasEqualMeasureZones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Zone);
                fillExistingZones(oldKey);
            }
        }

        /// <summary>
        /// Removes a stored zone and chooses the key to select afterwards. newZone's key is
        /// ignored. The change is committed while the zone still exists, before Master.removeZone.
        /// </summary>
        private void RemoveZone(int key)
        {
            if (key == newZone.Key)
                return;

            ZoneSettings zs = tisf.validZoneKey(key) ? tisf.Zones[key] : null;
            int preKey=-1;
            int max = 1;


            // If reading the item count throws, max stays 1 and no follow-up key is searched.
            try { max = lbZones.Items.Count; } catch {; }
            // With more than two listed items, preKey becomes the first listed key if the removed
            // zone is not first, else the second. Only the first max-1 items are checked. For
            // example, keys [1,3,5,7]: removing 5 gives 1, and removing 1 gives 3. With two or
            // fewer items, preKey stays -1 and the first enumerated zone is selected.
            if (2 < max)
            {
                for (int i = 0; i < max - 1; i++)
                {
                    if (((ZoneSettings)lbZones.Items[i]).Key == key)
                    {
                        if (0 <= preKey)
                            break;
                        preKey = -2;
                    }
                    else
                    {
                        if (-1 == preKey)
                            preKey = ((ZoneSettings)lbZones.Items[i]).Key;

                        if (-2 == preKey)
                        {
                            preKey = ((ZoneSettings)lbZones.Items[i]).Key;
                            break;
                        }
                    }
                }
            }
            if(zs != null)
                CommitChange(zs, new CompareTISFResult() { HasEqualMeasureZones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_removed);
            Master.removeZone(key);
            fillExistingZones(preKey);
            updateSensorZones();
        }
        #endregion
        #region other update methods


        /// <summary>
        /// reset the information bar
        /// </summary>
        private void ResetInfo()
        {
            // The background-batch info text is hidden; UpdateETAforUS and the batch completion
            // handlers show it again.
            if (BGWInfo != null)
                BGWInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Null when nothing is selected or the item is not a SensorSettings.
        /// </summary>
        SensorSettings SelectedSensor { get { return SensorSelector.SelectedItem as SensorSettings; } }
        LaneSettings SelectedLane { get { return LaneSelector.SelectedItem as LaneSettings; } }

        #region zone display methods
        /// <summary>
        /// display the selected zone
        /// </summary>
        /// <param name="key"></param>
        /// 
        private void Select(int key)
        {
            // Shows zone key in the panel and the 3D view. The same key returns at once, so
            // callers needing a refresh reset selectedZone first. A stored zone shows the
            // parameter proxy and the remove button. Any other key switches to newZone with both
            // hidden, although ZoneSelectCtrl still receives the raw key.
            if (selectedZone == key)
                return;
            ZoneSelectCtrl.Selected = key;
            if (tisf.validZoneKey(key))
            {
                selectedZone = key;
                RemoveBtn.Visibility = Visibility.Visible;


                ZoneCtrl.Selected = selectedZone;
                ZoneCtrl.Show(true);
            }

            else
            {
                selectedZone = newZone.Key;
                RemoveBtn.Visibility = Visibility.Collapsed;
                ZoneCtrl.Show(false);
                ZoneCtrl.Selected = selectedZone;
            }
            AddBtn.Visibility = Visibility.Visible;
            fillData();
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Registers every stored zone with the selection proxy and rebinds the list box. A
        /// negative key is replaced by the first zone enumerated from tisf.Zones.Values. newZone is
        /// cleared and given the next free key, and selectedZone is set to -1 so the final Select
        /// always refreshes.
        /// </summary>
        private void fillExistingZones(int key)
        {
            ZoneSelectCtrl.Reset();
            foreach (ZoneSettings zs in tisf.Zones.Values)
            {
                if (key < 0)
                    key = zs.Key;
                ZoneSelectCtrl.AddZone(zs.Key);
            }

            newZone.SettingsList.Clear();
            newZone.Key = TISFSettings.findNextKey(tisf.Zones.Keys);
            selectedZone = -1;
            // Errors from rebinding are swallowed, so the zone list may stay stale while selection
            // continues.
            try
            {
                lbZones.ItemsSource = null;
                lbZones.ItemsSource = tisf.Zones.Values;

                AttachToLane.IsEnabled = tisf.Zones.Count > 0 && tisf.Lanes.Count > 0;
                if (lbZones.Items.SortDescriptions.Count == 0)
                    lbZones.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Key", System.ComponentModel.ListSortDirection.Ascending));
                lbZones.Items.Refresh();
            }
            catch
            {; }
            updateZoneListVisibility();
            Select(key < 0 ? newZone.Key : key);
        }

        /// <summary>
        /// Shows either the zone list or the "none" placeholder, depending on whether any zone
        /// exists.
        /// </summary>
        private void updateZoneListVisibility()
        {
            bool existZone = 0 < tisf.Zones.Values.Count;
            lbZones.Visibility = existZone ? Visibility.Visible : Visibility.Collapsed;
            lbZonesNone.Visibility = existZone ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// For newZone the list box selection is cleared; otherwise the stored zone is selected. If
        /// that selection change reaches Select, it returns early because selectedZone is already
        /// set.
        /// </summary>
        private void fillData()
        {
            ZoneSettings zs = newZone;
            if (tisf.validZoneKey(selectedZone))
                zs = tisf.Zones[selectedZone];
            if (selectedZone == newZone.Key)
                lbZones.SelectedIndex = -1;
            else
                lbZones.SelectedItem = zs;
            setToZone(zs);
            ResetInfo();
        }

        /// <summary>
        /// Reports zones far from the origin for active sensors that have a device proxy and use
        /// global coordinates. The node loop stops at the first node more than 1000 from the
        /// origin, so a zone is flagged exactly when some node exceeds 1000. A zone without nodes
        /// keeps distance 0 and is never flagged. The status text is cleared first.
        /// </summary>
        void CheckDistanceZones(ZoneSettings zs)
        {
            string DistanceZoneSring = string.Empty;
            setStatusInfo(string.Empty);

            foreach (SensorSettings tisfSensor in Master.settings.TISF.Sensors.Values)
            {
                if (tisfSensor.IsActive)
                {
                    DeviceProxy device = Master.GetDeviceProxy(tisfSensor.Key);
                    if (device != null)
                    {
                        if (DeviceProxyUtil.UseGlobalCoordinates(tisfSensor))
                        {
                            double distance = 0;
                            foreach (System.Windows.Point zoneNode in zs.Nodes)
                            {
                                // calc distance to global space coordinates 
                                distance = Math.Sqrt(Math.Pow(zoneNode.X,2) + Math.Pow(zoneNode.Y,2));
                                if (distance > 1000)
                                    break;
                            }
                            if (distance > 1000)
                                DistanceZoneSring += (string.Format(Properties.Resources.errStr_DistanceZones, zs.HMIName, tisfSensor.HMIName) + " \n");
                        }
                    }
                }
            }
            if(!string.IsNullOrWhiteSpace(DistanceZoneSring))
                setStatusInfo(zs.HMIName + ": \n" +  DistanceZoneSring);
        }

        /// <summary>
        /// displays the given text in the information bar
        /// </summary>
        /// <param name="text"></param>
        void setStatusInfo(string text)
        {
            // BeginInvoke makes this callable from any thread, but the text appears only after the
            // dispatcher runs the queued action.
            StatusInfo.Dispatcher.BeginInvoke(new Action(() => { StatusInfo.Text = text; }));
        }
        /// <summary>
        /// prevents call the method twice at the same time
        /// </summary>
        bool inSetZone { get; set; }



        /// <summary>
        /// updates the display-window for the zone setup
        /// </summary>
        /// <param name="zs"></param>
        private void setToZone(ZoneSettings zs)
        {
           
            // Pushes zs into every panel field and the coordinate list. Text assignments below can
            // raise InputTextChanged, whose handler ends in fillData and setToZone again. This
            // flag turns such nested calls into no-ops, and finally clears it even if a conversion
            // throws.
            if (inSetZone)
                return;
            
            try
            {
                inSetZone = true;

                // Attached zones show position and range; free zones show length and editable
                // coordinates.
                bool isAttached = IsAttached(zs);
                AttachToLane.Content = AttachBtnText(zs);

                Coordinates.IsEnabled = !isAttached;
                EditPosition.Visibility = isAttached ? Visibility.Visible : Visibility.Hidden;
                EditRange.Visibility = isAttached ? Visibility.Visible : Visibility.Hidden;
                EditLength.Visibility = isAttached ? Visibility.Hidden : Visibility.Visible;

                EditPosition.Visibility = isAttached ? Visibility.Visible : Visibility.Hidden;
                // Position and range are editable only when the zone is stored and attached to the
                // lane chosen in LaneSelector. The attach button text follows the same test.
                EditRange.IsEnabled = isZoneAttachedToLane(zs, LaneSelector.SelectedItem as LaneSettings);
                EditPosition.IsEnabled = EditRange.IsEnabled;
                WidthDependancy.Visibility = InfoWidthVisibility(zs);
                

                ZoneWidth.Input.Text = HMIUnitConverter.distanceShortConverter.ConvertToString(zs.getWidth(tisf));
                EditPosition.Input.Text = HMIUnitConverter.distanceConverter.ConvertToString(zs.Position);
                // The range field shows the negated RangeAhead, and ZoneData_InputTextChanged
                // negates it back. Length is |RangeAhead| for attached zones and the polyline
                // length for free ones.
                EditRange.Input.Text = HMIUnitConverter.distanceShortConverter.ConvertToString(-zs.RangeAhead);
                EditLength.Input.Text = isAttached ? HMIUnitConverter.distanceShortConverter.ConvertToString(Math.Abs(zs.RangeAhead)) : HMIUnitConverter.distanceShortConverter.ConvertToString(VectorCalc.getLength(zs.Nodes));

                Coordinates.Header = SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.str_TWPolygons_CoordinatesHeader + " " + SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitTextEmbraced);
                CoordToShow.Clear();
                icCoordinates.ItemsSource = null;
                // Millimetre display uses 2 decimals; every other unit uses 0.
                int decimals = HMIUnitConverter.distanceShortConverter.Unit == HMIUnitConverter.LengthUnits.Millimeter ? 2 : 0;
                if (isAttached)
                {
                    // Attached zones have nodes computed from their lane, so the shown coordinates
                    // are read-only values from getNodes.
                    foreach (System.Windows.Point p in zs.getNodes(tisf, TMEMControl.Settings.TISFConfiguration))
                    {
                        CoordToShow.Add(new BindablePoint(UnitPosition(p.getPointF())) { NumberDecimals = decimals });
                    }
                }
                else
                {
                    // Unsubscribing before subscribing keeps exactly one handler on this zone's
                    // PointList, however often setToZone runs.
                    zs.PointList.CollectionChanged -= OnCoordinateCollectionChanged;
                    zs.PointList.CollectionChanged += OnCoordinateCollectionChanged;
                    foreach (PointF p in zs.PointList)
                    {
                        CoordToShow.Add(new BindablePoint(UnitPosition(p)) { NumberDecimals = decimals });
                    }
                }
                icCoordinates.ItemsSource = CoordToShow;
                icCoordinates.Items.Refresh();
            }
            finally
            {
                inSetZone = false;
            }
        }
        /// <summary>
        /// Converts a stored point from millimetres to the current short-distance unit and rounds
        /// it. For example, 1234.567 mm shown in millimetres becomes 1234.57.
        /// </summary>
        private System.Windows.Point UnitPosition(PointF pos)
        {
            int decimals = HMIUnitConverter.distanceShortConverter.Unit == HMIUnitConverter.LengthUnits.Millimeter  ? 2 : 0;
            return new System.Windows.Point(
                Math.Round(HMIUnitConverter.convertLengthValue(pos.X, HMIUnitConverter.LengthUnits.Millimeter, HMIUnitConverter.distanceShortConverter.Unit), decimals),
                Math.Round(HMIUnitConverter.convertLengthValue(pos.Y, HMIUnitConverter.LengthUnits.Millimeter, HMIUnitConverter.distanceShortConverter.Unit), decimals));
        }


        /// <summary>
        /// Re-reads unit texts, because the global length unit can change while the page is open.
        /// </summary>
        private void updateUnits()
        {
            ZoneWidth.Postfix.Content = HMIUnitConverter.distanceShortConverter.UnitText;
            EditPosition.Postfix.Content = ((SmartFrame.Util.ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText;
            EditRange.Postfix.Content = HMIUnitConverter.distanceShortConverter.UnitText;
            EditLength.Postfix.Content = HMIUnitConverter.distanceShortConverter.UnitText;
        }

        /// <summary>
        /// update the text on the two buttons under the tab without changing anything...
        /// </summary>
        void UpdateTWButtonsState()
        {

            // Tool-wizard only. Asks the wizard context for the differences of the selected sensor
            // (-1 when none) and of all sensors. It emphasises ApplyBtn and ApplyAllBtn where any
            // setting differs.
            if (!isToolWizard || Master == null || Master.contextIW == null)
                return;

            CompareTISFResult cchangesSensor;
            CompareTISFResult cchangesOverall;
            Master.contextIW.GetChanges(SelectedSensor != null ? SelectedSensor.Key : -1, out cchangesSensor, out cchangesOverall);

            ApplyAllBtn.Emphasized = !cchangesOverall.AreAllSettingsEqual;
            ApplyBtn.Emphasized = !cchangesSensor.AreAllSettingsEqual;
        }
        #endregion
        #endregion

        /// <summary>
        /// Records the change in the wizard context and then refreshes button emphasis.
        /// Dispatcher.Invoke blocks until the update runs on the UI thread, so this also works from
        /// batch threads.
        /// </summary>
        void CommitChange(object s, CompareTISFResult change, string UndoRedoInfo)
        {
            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
            this.Dispatcher.Invoke(UpdateTWButtonsState);
        }

    
        #region ZoneControl Methods
        /// <summary>
        /// newZone never counts as attached here, because its key is not a valid zone key.
        /// </summary>
        private bool isZoneAttachedToLane(ZoneSettings zs, LaneSettings ls)
        {
            return tisf.validZoneKey(zs.Key) && ls != null && zs.Lane == ls.Key;
        }
        /// <summary>
        /// True when any trigger or statistics entry of the sensor uses the zone as MeasLine;
        /// always false outside tool-wizard mode or without a sensor.
        /// </summary>
        private bool IsAssigneed(ZoneSettings zs, SensorSettings s)
        {
            if (!isToolWizard || s == null)
                return false;
            foreach (int tr in s.Triggers)
            {
                if (tisf.validTriggerKey(tr))
                    if (zs.Key == tisf.Trigger[tr].MeasLine)
                        return true;
            }
            foreach (int tr in s.Statistics)
            {
                if (tisf.validStatisticsKey(tr))
                    if (zs.Key == tisf.Statistics[tr].MeasLine)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// The width hint is shown only for attached zones whose own Width is exactly 0.
        /// </summary>
        public Visibility InfoWidthVisibility(ZoneSettings zs)
        {
            bool result = IsAttached(zs) && zs.Width == 0.0;
            return result ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        public bool IsAttached(ZoneSettings zs)
        {
            return tisf.validLaneKey(zs.Lane);
        }

        public bool existingZone(ZoneSettings zs)
        {
            return tisf.validZoneKey(zs.Key);
        }

        public string AttachBtnText(ZoneSettings zs)
        {
            return isZoneAttachedToLane(zs, LaneSelector.SelectedItem as LaneSettings) ? Properties.Resources.IWZone_btn_DetachFrom :             Properties.Resources.IWZone_btn_AttachTo;
        }

        /// <summary>
        /// Subscribed on the wizard window in OnPageEnter. Delete removes the selected zone, and
        /// RemoveZone ignores newZone's key.
        /// </summary>
        private void TWZones_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ResetInfo();
            
            if (e.Key == Key.Delete)
                RemoveZone(selectedZone);
        }

        /// <summary>
        /// The key is captured before auxiliary zones are removed through Master. The selection
        /// then collapses, and RemoveZone commits the primary removal once.
        /// </summary>
        private void RemoveBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetInfo();
            int key = selectedZone;
            //remove aux zones      
            foreach (int auxKey in AuxZonesCtrl.GetZones())
            {
                Master.removeZone(auxKey);
            }
            clearZoneSelection();
            RemoveZone(key);
        }

        /// <summary>
        /// Simulates a drop at the centre of the 3D view, defLengthOfNewZone long along world X. It
        /// goes through AddZoneControl_Execute, so a lane under the centre point makes the new zone
        /// attach to it.
        /// </summary>
        private void AddBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetInfo();

            System.Windows.Point p = new System.Windows.Point(TMEMControl.Width / 2.0, TMEMControl.Height / 2.0);
            ZoneAddProxy.Data data = new ZoneAddProxy.Data(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 1, Convert.ToInt32(p.X), Convert.ToInt32(p.Y), 0));

            data.start = TMEMControl.ScreenToWorld(p);
            data.end = data.start + new System.Windows.Vector(ZoneAddProxy.defLengthOfNewZone, 0);

            data.action = ZoneAddProxy.Action.Drop;
            AddZoneControl_Execute(sender, data);
        }

        /// <summary>
        /// Toggles the selected zones' attachment. The target lane is the LaneSelector item, or
        /// else the primary zone's own lane. Attach mode applies when a lane exists and the primary
        /// zone is not already on it. Every selected zone is first detached from its current lane;
        /// the others are then attached in attach mode, and the primary zone afterwards. Pressing
        /// while the primary zone sits on the chosen lane detaches them all.
        /// </summary>
        private void AttachToLane_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ZoneSettings zs = this.selectedZoneSettings;
            LaneSettings ls = LaneSelector.SelectedItem as LaneSettings;
            if (null == ls)
                ls = tisf.validLaneKey(zs.Lane) ? tisf.Lanes[zs.Lane] : null;
            bool attachMode = null != ls && !isZoneAttachedToLane(zs, ls);

            foreach (ZoneSettings zone in lbZones.SelectedItems.OfType<ZoneSettings>())
            {
                // detach each zone....
                if (tisf.validLaneKey(zone.Lane))
                    DetachZone(zone, tisf.Lanes[zone.Lane]);

                if (zone != zs)
                    if (attachMode)
                        AttachZone(zone, ls);
            }

            if (attachMode)
                AttachZone(zs, ls);
            
            setToZone(zs);

        }
        #endregion
        
        /// <summary>
        /// Copies every selected zone onto the auxiliary lanes plus the primary lane. A primary of
        /// -1 is added too, but PopulateZone skips invalid lane keys. The zone list and tooltips
        /// are rebuilt afterwards.
        /// </summary>
        private void OnClickPopulate(object sender, RoutedEventArgs e)
        {
            List<int> lls = new List<int>(AuxLanesCtrl.GetLanes());
            if(!lls.Contains(LaneSelectCtrl.Selected))
                lls.Add(LaneSelectCtrl.Selected);
            foreach(ZoneSettings zs in lbZones.SelectedItems.OfType<ZoneSettings>())
                PopulateZone(zs, lls);
            fillExistingZones(-1);
            updateSensorZones();
        }

        #region ZoneChanges
        /// <summary>
        /// Detaches the coordinate handler from every stored zone; setToZone re-attaches it only to
        /// the zone on display.
        /// </summary>
        private void resetZoneEventAttachment()
        {
            foreach(ZoneSettings zs in tisf.Zones.Values)
                zs.PointList.CollectionChanged -= OnCoordinateCollectionChanged;
        }

        /// <summary>
        /// Selecting a list item selects its lane without clearing auxiliary lanes, shows the zone,
        /// and then resyncs the auxiliary zones. With no item selected, only the coordinate list is
        /// cleared.
        /// </summary>
        private void OnlbSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ResetInfo();
            resetZoneEventAttachment();
            if (lbZones.SelectedItem == null)
            {
                icCoordinates.ItemsSource = null;
                return;
            }
            int zoneKey = ((ZoneSettings)lbZones.SelectedItem).Key;

            int lKey = tisf.validZoneKey(zoneKey) ? tisf.Zones[zoneKey].Lane : -1;
            if (tisf.validLaneKey(lKey))
                SelectLane(lKey, false);

            Select(zoneKey);

            setSelectionVisibility();
        }
        #region sensor selection events
        /// <summary>
        /// Tool-wizard only. Updates Load/Apply texts and tooltips for the selected sensor, or
        /// clears them when none is selected. It also highlights the sensor in the 3D view and
        /// refreshes button emphasis.
        /// </summary>
        private void OnSensorSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!isToolWizard)
                return;
            ResetInfo();
            SensorSettings ss = SelectedSensor;
            if(ss == null)
            {
                LoadBtn.BottomRowText = string.Empty;
                ApplyBtn.BottomRowText = string.Empty;
                LoadBtn.ToolTip = string.Empty;
                ApplyBtn.ToolTip = string.Empty;
            }
            else
            {
                LoadBtn.BottomRowText = ss.HMIName;
                ApplyBtn.BottomRowText = ss.HMIName;
                ApplyBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnApply_tt, ss.HMIName, Properties.Resources.str_Statistics + "/" + Properties.Resources.str_Trigger, Properties.Resources.str_Zones);
                LoadBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnLoad_tt, ss.HMIName, Properties.Resources.str_Zones);
                SensorSelectCtrl.Selected = ss.Key;
            }
            UpdateTWButtonsState();
            updateSensorZones(ss);
        }
        #endregion
        /// <summary>
        /// The attach button text and the enabled state of position and range depend on the
        /// selected lane, so the panel is refreshed.
        /// </summary>
        void OnLaneSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ResetInfo();
            LaneSettings ls = SelectedLane;
            LaneSelectCtrl.Selected = ls == null ? -1 : ls.Key;
            setToZone(selectedZoneSettings);
        }



        /// <summary>
        /// A null sensor leaves the Apply tooltip unchanged.
        /// </summary>
        void updateSensorZones(SensorSettings s)
        {
            if (s == null)
                return;
            ApplyBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnApply_tt, s.HMIName, getZonesOfSensorStr(s), Properties.Resources.str_Zones);
        }

        /// <summary>
        /// The ApplyAll tooltip has one line per active sensor, such as "Sensor A {Zone 1, Zone
        /// 2}". A TextBlock is used so the line breaks are shown.
        /// </summary>
        void updateSensorZones()
        {
            updateSensorZones(SelectedSensor);

            string toolTipAll = string.Format(Properties.Resources.str_TWType_btnApplyAll_tt, Properties.Resources.str_Zones);
            foreach (SensorSettings s in tisf.Sensors.Values)
                if (s.IsActive)
                    toolTipAll += "\n" + s.HMIName + " {" + getZonesOfSensorStr(s) +"}";
            ApplyAllBtn.ToolTip = new TextBlock { Text = toolTipAll };
        }

        /// <summary>
        /// Collects the distinct MeasLine keys from this sensor's triggers and then its statistics,
        /// in order of first appearance. It keeps only valid zones and joins their names. For
        /// example, keys 2 and 5 give "Z2, Z5" after the trailing ", " is cut. A null sensor or no
        /// zones gives an empty string.
        /// </summary>
        string getZonesOfSensorStr(SensorSettings s)
        {
            string msg = string.Empty;
            if (s != null)
            {
                List<int> zones = new List<int>();
                foreach (TriggerSettings ts in tisf.Trigger.Values)
                    if (ts.Sensor == s.Key)
                        if (!zones.Contains(ts.MeasLine))
                            zones.Add(ts.MeasLine);
                foreach (StatisticsSettings ss in tisf.Statistics.Values)
                    if (ss.Sensor == s.Key)
                        if (!zones.Contains(ss.MeasLine))
                            zones.Add(ss.MeasLine);
                foreach (int key in zones)
                    if (tisf.validZoneKey(key))
                        msg += tisf.Zones[key].HMIName + ", ";
            }
            if (2 < msg.Length)
                return msg.Substring(0, msg.Length - 2);
            return msg;
        }
        #endregion

        /// <summary>
        /// Set by handlers on any thread and cleared by OnTimerElapsed after it refreshes the
        /// panel.
        /// </summary>
        bool RefreshDlg { get; set; }


        /// <summary>
        /// Runs for both CoordToShow and the shown zone's PointList. The panel refresh is deferred
        /// to the timer, while the distance check runs at once.
        /// </summary>
        void OnCoordinateCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshDlg = true;
            CheckDistanceZones(selectedZoneSettings);
        }


            /// <summary>
            /// Runs on a timer thread. Dispatcher.Invoke blocks until setToZone has finished on the
            /// UI thread, and the flag is cleared afterwards.
            /// </summary>
            void OnTimerElapsed(object sender, EventArgs e)
        {
            if(RefreshDlg)
            {
                this.Dispatcher.Invoke(() => { setToZone(selectedZoneSettings); });
                RefreshDlg = false;
            }
        }

        /// <summary>
        /// Records a name change of the selected stored zone as an undo/redo commit and redraws the
        /// zone; nothing is done once TMEMControl is cleared.
        /// </summary>
        private void OnZoneTextChanged(object sender, TextChangedEventArgs e)
        {
            ResetInfo();

            if (TMEMControl == null)
                return;
            if (tisf.validZoneKey(selectedZone))
                Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.COMMIT, tisf.Zones[selectedZone].HMIName + " " + SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Name);
            TMEMControl.zonesRenderer.Invalidate(lbZones.SelectedItem);
            TMEMControl.Invalidate();
        }



        /// <summary>
        /// Parses an edited width, position or range into the selected zone. value starts as the
        /// current setting, so bad input is replaced by that value's text. Position and range
        /// change only zones attached to a lane. Auxiliary lane zones get the same absolute value
        /// rather than a shift. The finally block runs fillData even after an early return.
        /// </summary>
        private void ZoneData_InputTextChanged(object sender, EventArgs e)
        {

            try
            {
                EditFieldWithPrefix textBox = sender as EditFieldWithPrefix;
                if (textBox == null)
                    return; 

                float value = 0;

                ZoneSettings zs = this.selectedZoneSettings;

                if (zs == null)
                    return;

                if (object.Equals(sender, this.ZoneWidth))
                    value = zs.Width;
               else if (object.Equals(sender, this.EditPosition))
                    value = zs.Position;
               else if (object.Equals(sender, EditRange))
                    value = -zs.RangeAhead;

                try
                {
                    // backwards from METRIC to US if needed
                    value = Convert.ToSingle(object.Equals(sender, this.EditPosition) ? HMIUnitConverter.distanceConverter.ConvertFromString(textBox.Input.Text) : HMIUnitConverter.distanceShortConverter.ConvertFromString(textBox.Input.Text));

                }
                catch
                {
                    textBox.Input.Text = object.Equals(sender, this.EditPosition) ? HMIUnitConverter.distanceConverter.ConvertToString(value) : HMIUnitConverter.distanceShortConverter.ConvertToString(value);
                    return;
                }

                if (object.Equals(sender, this.ZoneWidth))
                {
                    setNewWidth(zs, value);
                }
                else if (object.Equals(sender, this.EditPosition))
                {
                    if (tisf.validLaneKey(zs.Lane))
                    {
                        foreach (ZoneSettings auxZone in AuxZonesCtrl.GetZonesSettings())
                        {
                            if (tisf.validLaneKey(auxZone.Lane))
                                auxZone.Position = value;
                        }
                        zs.Position = value;
                    }
                }
                else if (object.Equals(sender, EditRange))
                {
                    if (tisf.validLaneKey(zs.Lane))
                    {
                        foreach (ZoneSettings auxZone in AuxZonesCtrl.GetZonesSettings())
                        {
                            if (tisf.validLaneKey(auxZone.Lane))
                                auxZone.RangeAhead = -value;
                        }
                        // The range field shows -RangeAhead, so the parsed value is negated back
                        // before storing.
                        zs.RangeAhead = -value;
                    }
                }
            }
            finally
            {
                fillData();

            }
        }

        #region Top Buttons

        /// <summary>
        /// Load for the selected sensor only, if it is active.
        /// </summary>
        private void ButtonLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetInfo();
            object[] sensors = GetSensorsForBatch(false, true);
            Load(sensors);
        }

        /// <summary>
        /// Apply for the selected sensor only, if it is active.
        /// </summary>
        private void ButtonApply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetInfo();
            object[] sensors = GetSensorsForBatch(false, false);
            Apply(sensors);
        }

        /// <summary>
        /// Load for every active sensor listed in sensorsSM2.
        /// </summary>
        private void ButtonLoadAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetInfo();
            object[] sensors = GetSensorsForBatch(true, true);
            Load(sensors);
        }

        /// <summary>
        /// Apply for every active sensor, without the SMv2 filter.
        /// </summary>
        private void ButtonApplyAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetInfo();
            object[] sensors = GetSensorsForBatch(true, false);
            Apply(sensors);
        }

        #endregion



        /// <summary>
        /// Changes the primary zone's width to newWidth and moves each other auxiliary zone by the
        /// same delta, measured from getWidth. Auxiliary widths at or below 0 become 0.1. For
        /// example, a primary going from 3 to 4 moves an auxiliary zone from 1.5 to 2.5. A primary
        /// going from 3 to 1 moves an auxiliary 0.5 to 0.1.
        /// </summary>
        private void setNewWidth(ZoneSettings zs, float newWidth)
        {
            float deltaW = newWidth - zs.getWidth(tisf);
            foreach(ZoneSettings auxz in AuxZonesCtrl.GetZonesSettings())
            {
                if (auxz.Key != zs.Key)
                {
                    float w = auxz.getWidth(tisf) + deltaW;
                    auxz.Width = w <= 0 ? 0.1f : w;
                }
            }
            zs.Width = newWidth;
        }



        /// <summary>
        /// Shared by the global unit settings and TMEMControl. A unit change refreshes suffixes and
        /// field texts, a settings change rebuilds the zone list, and a population-mode change
        /// toggles the populate button.
        /// </summary>
        void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("GlobalLengthUnit"))
            {
                updateUnits();
                setToZone(selectedZoneSettings);
            }
            else if (e.PropertyName == "TISFSettings")
            {
                fillExistingZones(lbZones.SelectedItem != null ? ((ZoneSettings)lbZones.SelectedItem).Key : -1 );
            }
            else if (e.PropertyName == "ZonePopulationMode")
            {
                btnPopulate.Visibility = ((ZoneFlag == TMEMConfiguratorSettings.ZonePopulationModes.Disabled) ? Visibility.Collapsed : Visibility.Visible);
            }
        }

        #region takeover methods

        /// <summary>
        /// Writes the loaded values of one sensor into the settings and records them. The marker
        /// string "#noUndoRedoEvent" is passed as the undo text.
        /// </summary>
        private string TakeOverLoadResults( SensorSettings s)
        {        
            Master.tisfBatchHelper.LoadSensorBatch_CommitValues(s.Key);
            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false }, "#noUndoRedoEvent"); 
            return String.Empty;
        }

        /// <summary>
        /// Runs on the UI thread through LoadSensorSettingsCommitBGW. The zone list and tooltips
        /// are rebuilt once, after all sensors have been committed.
        /// </summary>
        private string TakeOverLoadResults(List<SensorSettings> sList)
        {
            string msg = string.Empty;
            foreach (SensorSettings s in sList)
            {
                msg += " " + TakeOverLoadResults(s);
            }
            fillExistingZones(-1);
            updateSensorZones();
            return msg.Trim();
        }

        /// <summary>
        /// Commits only when TISFSettings.AttachZone reports that the zone changed.
        /// </summary>
        private void AttachZone(ZoneSettings zs, LaneSettings ls)
        {
            if (TISFSettings.AttachZone(zs, ls))
                CommitChange(zs, new CompareTISFResult() { HasEqualMeasureZones = false }, Properties.Resources.IWZone_btn_AttachTo + " " + ls.ToString());
        }

        /// <summary>
        /// With a lane, DetachFrom decides whether anything changed. Without one, the lane key is
        /// simply cleared to -1 and the change always committed.
        /// </summary>
        private void DetachZone(ZoneSettings zs, LaneSettings ls)
        {
            bool change = true;
            if (ls != null)
                change = zs.DetachFrom(Master, ls, TMEMControl.Settings.TISFConfiguration); 
            else
                zs.Lane = -1;

            if (change)
                CommitChange(zs, new CompareTISFResult() { HasEqualMeasureZones = false }, Properties.Resources.IWZone_btn_DetachFrom + (ls != null ? (" " + ls.ToString()) : SmartFrameConfigurator.Properties.Resources.stringLane ));

        }

        /// <summary>
        /// Copies zs onto each valid lane through Master.TakeoverZone, using copy options derived
        /// from the working mode and population mode. Successful lanes build a text like " L1,
        /// L2,". The final comma is cut for the single commit, which is made only when at least one
        /// lane succeeded.
        /// </summary>
        private void PopulateZone(ZoneSettings zs, ICollection<int> lls)
        {
            string msg = string.Empty;
            
            Tuple<bool, bool, bool> transferOptions = SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings.getDefZoneCopyType(TMEMControl.Settings.TISFConfiguration.workingMode, ZoneFlag);

            foreach (int nest in lls)
            {
                if (!tisf.validLaneKey(nest))
                    continue;

                if (Master.TakeoverZone(tisf.Lanes[nest], zs, transferOptions))
                    msg += " " + tisf.Lanes[nest].HMIName + ",";
            }

            if (!string.IsNullOrEmpty(msg))
                CommitChange(zs, new CompareTISFResult() { HasEqualMeasureZones = false }, Properties.Resources.IWZone_PopulateOver + msg.Substring(0, msg.Count()-1));
        }
        #endregion

        #region help
        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            // The help setting is the inverse of the never-show-again box.
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        /// <summary>
        /// The wizard window stops being topmost when the help action fires.
        /// </summary>
        private void ShowHelp_ActionHook(object sender, EventArgs e)
        {
            (this.Root as SmartFrame.WPF.Controls.Wizard).Topmost = false;
		}

        private void IWZones_ContextHelp(object sender, EventArgs e)
        {
            try
            {
                // Any exception from showing help is swallowed here; file errors arrive through
                // ShowHelp_ErrorHook instead.
                ShowHelp.DoShowHelp();
            }
            catch
            {
            }
        }

        /// <summary>
        /// A missing help video gets a message naming the file; any other error reports its own
        /// message.
        /// </summary>
        private void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e)
        {
            FileNotFoundException fnf = e.GetException() as FileNotFoundException;
            string Message = (fnf != null) ? string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, fnf.FileName) : e.GetException().Message;
            ErrorManager.Instance.HandleError(Message, SmartFrame.App.Manager.SwitchLevel.Error);
        }
        #endregion

        /// <summary>
        /// Position and size of the batch progress dialog, derived from the page's current actual
        /// width and height.
        /// </summary>
        Rect getPlaceholder()
        {
            return new Rect(new System.Windows.Point(183, ActualHeight - 35), new System.Windows.Size(ActualWidth - 8, 83));
        }

        /// <summary>
        /// In all mode, it returns every active sensor, restricted to sensorsSM2 when loading; the
        /// array may be empty. Otherwise it returns the selected sensor if it is active. It returns
        /// null when there is none, and Load and Apply treat null or empty as nothing to do.
        /// </summary>
        SensorSettings[] GetSensorsForBatch(bool all, bool forLoad)
        {
            if(all)
            {
                return tisf.Sensors.Values.Where(a => a.IsActive && (!forLoad || sensorsSM2.Contains(a.Key))).ToArray();
            }
            else if(SelectedSensor != null && SelectedSensor.IsActive)
            {
                return new SensorSettings[] { SelectedSensor };
            }
            return null;
        }

        /// <summary>
        /// Clears cached data for each sensor, then runs five batch steps in order on the master's
        /// batch worker. SaveParameterToSensorBGW is the final batch, and OWCApplyBGW handles
        /// completion.
        /// </summary>
        void Apply(object[] sensors)
        {
            if(sensors == null || (0 == sensors.Length))
                return;
            foreach (SensorSettings s in sensors)
                TMEMControl.resetSensorData(s.Key);

            BGWArguments args = new BGWArguments(
                    new BGWDelegate[] { 
                        new BGWDelegate(TISFBatchHelper.EnsureHWVersionBGW), 
                        new BGWDelegate(TISFBatchHelper.ApplySensorPositionBGW), 
                        new BGWDelegate(TISFBatchHelper.LoadCheckSensorFixedParametersBGW), 
                        new BGWDelegate(TISFBatchHelper.ApplySensorSettingsBGW),
                        new BGWDelegate(TISFBatchHelper.DeactivateDebugBGW),                        
                        }, new BGWDelegateArguments(sensors));

            args.OnWorkCompleted = OWCApplyBGW;
            args.OnFinalBatch = Master.tisfBatchHelper.SaveParameterToSensorBGW;
            args.Owner = this.Root as Window;
            args.DlgPosition = getPlaceholder();
            args.FunctionsInfo = new string[] { Properties.Resources.CheckHWVersionBGW, Properties.Resources.IWRelays_bgwApply_0 };
            args.FunctionsStartPercentage = new int[] { (int)2, (int)7, (int)10, (int)12, (int)90, (int)92 };

            Master.BBGW.Run(args);
        }

        void Load(object[] sensors)
        {
            try
            {
                // The load cache is cleared even when there are no sensors, before the empty
                // check.
                TMEMControl.resetSensorLoadData();
                if (sensors == null || (0 == sensors.Length))
                    return;

                // The chain ends with this page's LoadSensorSettingsGetBGW.
                // LoadSensorSettingsCommitBGW then commits the values, and OWCLoadBGW records the
                // change. Exceptions raised while starting the batch are swallowed.
                BGWArguments args = new BGWArguments(
                        new BGWDelegate[] { 
                        new BGWDelegate(TISFBatchHelper.EnsureHWVersionBGW), 
                        new BGWDelegate(TISFBatchHelper.LoadSensorSettingsPreFillPrerequisitesBGW), 
                        new BGWDelegate(TISFBatchHelper.LoadSensorSettingsPreFillBGW),
                        new BGWDelegate(TISFBatchHelper.LoadSensorSettingsFillBGW),
                        new BGWDelegate(LoadSensorSettingsGetBGW),
                    }, new BGWDelegateArguments(sensors));
                args.OnFinalBatch = LoadSensorSettingsCommitBGW;
                args.OnWorkCompleted = OWCLoadBGW;
                args.Owner = this.Root as Window;
                args.DlgPosition = getPlaceholder();
                args.FunctionsInfo = new string[] { Properties.Resources.CheckHWVersionBGW, Properties.Resources.IWRelays_bgwLoad_0 };
                args.FunctionsStartPercentage = new int[] { (int)2, (int)5, (int)9, (int)30, (int)95, (int)98 };

                Master.BBGW.Run(args);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Batch step. It turns off sensor position updates, asks for all sensor positions, and
        /// reads values for each sensor. It then commits lane settings on the UI thread and returns
        /// the joined message. The Master parameter hides the field of the same name.
        /// </summary>
        internal string LoadSensorSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;
            List<SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings> sList = Context.Sensors;

            Master.tisfBatchHelper.DoUpdateSensorPosition = false;
            Master.tisfBatchHelper.SensorPostionsToHandle = TISFBatchHelper.SensorPostionsFlags.All;

            foreach (SensorSettings s in sList)
            {
                Master.tisfBatchHelper.LoadSensorBatch_GetValues(s.Key);
            }
            return this.Dispatcher.Invoke(new Func<List<SensorSettings>, string>(TakeOverLoadLanesResults), sList) as string;
        }

        /// <summary>
        /// Commits loaded lane settings for each sensor and joins their messages, which are empty
        /// strings here.
        /// </summary>
        private string TakeOverLoadLanesResults(List<SensorSettings> sList)
        {
            string msg = string.Empty;
            foreach (SensorSettings s in sList)
            {
                msg += " " + TakeOverLoadLanesResults(s);
            }
            return msg.Trim();
        }

        /// <summary>
        /// After committing lane settings, the sensor's cached data is reset so it is read again.
        /// </summary>
        private string TakeOverLoadLanesResults(SensorSettings s)
        {        
            Master.tisfBatchHelper.loadLaneSettings_CommitValues(s.Key);
            TMEMControl.resetSensorData(s.Key);
            return String.Empty;
        }

        /// <summary>
        /// Final batch step; commits the loaded zone values on the UI thread and returns the
        /// resulting message.
        /// </summary>
        internal string LoadSensorSettingsCommitBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;
            return this.Dispatcher.Invoke(new Func<List<SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings>, string>(TakeOverLoadResults), Context.Sensors) as string;
        }

        /// <summary>
        /// One sensor is committed as a change of its own. Several sensors produce a single
        /// undo/redo commit with the same "Load" text.
        /// </summary>
        private void markChangedState(BGWDelegateArguments Context)
        {
            if (Context == null)
                return;

            string undoredoinfo = SmartFrame.WPF.Controls.Properties.Resources.btnLoadText + " " + Properties.Resources.str_IWZones_KeyText;

            if( Context.Sensors.Count == 1)
                CommitChange(Context.Sensors[0], new CompareTISFResult() { HasEqualMeasureZones = false }, undoredoinfo);
            else
                Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, undoredoinfo);

        }

        /// <summary>
        /// Records the load on the UI thread, then lets BatchBackgroundWorker show the result in
        /// BGWInfo.
        /// </summary>
        private void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            if (Context != null)
            {
                this.Dispatcher.Invoke(new Action<BGWDelegateArguments>(markChangedState), Context);
            }
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        /// <summary>
        /// Only a result without text counts as success. In that case every applied sensor is
        /// recorded in contextIW with a null change, so its settings count as equal to the device.
        /// Button emphasis and the info text are refreshed either way.
        /// </summary>
        private void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            if (string.IsNullOrWhiteSpace(Result) && Context != null)
            {
                foreach(SensorSettings sens in Context.Sensors)
                    Master.contextIW.CommitChange(sens, null, "#noUndoRedoEvent");
            }
            this.Dispatcher.Invoke(UpdateTWButtonsState);
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }

        /// <summary>
        /// Mouse info for the wizard always comes from the 3D control.
        /// </summary>
        public override object getMouseInfo(System.Drawing.Point at)
        {
            return TMEMControl.getMouseInfo(at);
        }

        public override bool hasMouseInfo
        {
            get { return true; }
        }

        /// <summary>
        /// Runs only when MDXTMEMControl.US_ETA is set. Triggers changed by tisf.UpdateETAforUS are
        /// switched to PresenceDetection. Their keys, sorted, go into a red message in BGWInfo,
        /// posted to that element's dispatcher.
        /// </summary>
        private void UpdateETAforUS(ZoneSettings refZone)
        {
            string txt = string.Empty;

            if (MDXTMEMControl.US_ETA)
            {
                List<TriggerSettings> changedTriggerList = tisf.UpdateETAforUS(Master, null, refZone);
                if (changedTriggerList != null && changedTriggerList.Count > 0)
                {
                    foreach (TriggerSettings changedTrigger in changedTriggerList)
                    {
                        changedTrigger.TriggerPointSettings.PredefinedTriggerApp = TMConfigurator.Settings.PredefinedTriggerApps.PresenceDetection;
                    }
                    string str_USA = SmartFrameConfigurator.Properties.Resources.prefixUSOneTimeCalc + SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsETA;
                    string str_USB = SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsPresenceDetection;
                    txt = string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_SetToForTrigger, str_USA, str_USB, string.Join(", ", changedTriggerList.OrderBy(a => a.Key).ToList()));

                    BGWInfo.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            bool noText = string.IsNullOrEmpty(txt);
                            BGWInfo.Visibility = noText ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                            BGWInfo.Text = txt;
                            BGWInfo.Foreground = noText ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Red;
                        }));
                }
            }
        }
    }
}
