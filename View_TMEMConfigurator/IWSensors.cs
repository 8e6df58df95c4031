using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Threading;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Collections.ObjectModel;

using SmartFrame.Basic;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using static SmartFrame.Generic.Interfaces.HMIUtil;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;

using SensorHMIType = SmartFrame.Modules.View.TMConfigurator.SensorHMIType;
using UnitConvert = SmartFrame.Util.HMIUnitConverter;
using UnitFormatProvider = SmartFrame.Util.HMIUnitConverter;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Wizard Seite zur Sensorkonfiguration
    /// </summary>
    public partial class IWSensors : WizardPage
    {
        /// <summary>
        /// Proxy for placing a new sensor by dragging it into the 3D view. OnPageEnter creates it
        /// and OnPageLeave disposes it and sets it to null, so it is null whenever the page is not
        /// shown.
        /// </summary>
        private SensorAddProxy AddSensorCtrl;
        /// <summary>
        /// Proxy that reports selection and removal clicks on sensor markers. It lives as long as
        /// the page, but it is registered with TMEMControl only between OnPageEnter and
        /// OnPageLeave.
        /// </summary>
        private SensorSelectProxy SensorSelectCtrl;
        /// <summary>
        /// Proxy that reports drags of the selected sensor's angle and position. Select keeps its
        /// Selected key equal to selectedSensor.
        /// </summary>
        private SensorParameterProxy SensorCtrl;
        /// <summary>
        /// Converts between the local world coordinates of the 3D view and latitude/longitude. Each
        /// OnPageEnter rebuilds it from the site location and map orientation, so the position
        /// handlers depend on the page having been entered.
        /// </summary>
        private GeoToLocalWorldTransform MapTrafo;
        private MDXTMEMControl TMEMControl;
        /// <summary>
        /// Owning configurator. Dispose clears it, and RefreshAfterAutoDetection checks for that to
        /// end its retry loop early.
        /// </summary>
        private View_TMEMConfigurator Master;
        /// <summary>
        /// Set when a change needs the whole sensor set rebuilt: a new sensor ID after a rotation,
        /// or a new unit type. OnPageLeave then calls Master.updateSensors once and clears the
        /// flag.
        /// </summary>
        private bool needTotalUpdate;
        /// <summary>
        /// Legend setting as it was on entry. OnPageEnter forces the legend on, and OnPageLeave
        /// ANDs this value back in.
        /// </summary>
        private bool orgShowBeamLegend;
        /// <summary>
        /// True while code writes slider values itself. The final slider handlers return early for
        /// stored sensors while it is set, so programmatic writes are neither stored twice nor
        /// committed as user edits.
        /// </summary>
        private bool internalDisplayChange;
        /// <summary>
        /// True while updateFBFields moves the WaveForm selection. WaveForm_SelectionChanged then
        /// returns at once, so the move is not taken as a user choice of band.
        /// </summary>
        private bool WaveFormFillOnly;
        /// <summary>
        /// Set by SensorName_TextChanged when the typed name differs from the stored one.
        /// SensorName_Change commits it once, on focus loss or Return, and then clears it.
        /// </summary>
        private bool hasSensorNameChanged;
        /// <summary>
        /// True while updateFrequencyFields refreshes the power controls. RadioButton_Checked then
        /// only updates enable and check states and skips reassigning bands or changing the power.
        /// </summary>
        private bool DBMFillOnly;
        /// <summary>
        /// Reentrancy guard: any call of RadioButton_Checked made while another call is still
        /// running returns immediately.
        /// </summary>
        private bool inDBMButton;

        #region Constructor
        /// <summary>
        /// Konstruktor des IWSensors
        /// </summary>
        /// <param name="Master">configurator owning this page</param>
        public IWSensors(View_TMEMConfigurator Master)
        {
            this.Master = Master;

            // All proxies created below are bound to this 3D control. Dispose drops the reference
            // again.
            TMEMControl = Master.form.MDXControl;
            InitializeComponent();

            KeyText = Properties.Resources.str_IWSensors_KeyText;
            Title = Properties.Resources.str_IWSensors_Title;
            Subtitle = Properties.Resources.str_IWSensors_Subtitle;

            // Hilfe einbauen
            ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_SENSORS;

            // Name edits are stored live on TextChanged, but they reach the undo history only on
            // LostFocus or Return, through SensorName_Change.
            SensorName.TextChanged += new TextChangedEventHandler(SensorName_TextChanged);
            SensorName.LostFocus += new RoutedEventHandler(SensorName_LostFocus);
            SensorName.KeyUp += new KeyEventHandler(SensorName_KeyUp);

            // Typed XY coordinates go through xyCoord, which also recomputes latitude and
            // longitude. The format provider shows them in the global length unit.
            XYCoord.CoordinateChanged += new EventHandler(XYCoord_CoordinateChanged);
            XYCoord.FormatProvider = UnitFormatProvider.lengthHeightConverter;

            // The azimuth field shows the map-relative angle, that is the sensor angle plus map
            // north (see fillAngle). Its unit label follows the degree converter.
            Azimuth.Init("", SmartFrame.WPF.Controls.Properties.Resources.str_Azimuth, UnitConvert.angleConverterDeg.UnitTextEmbraced);
            Azimuth.Input.MinWidth = 30;  // [px]

            // The height slider text follows the global length unit. PropertyChangedHandler renews
            // the unit label when that unit changes.
            HSlider.TextConverter = UnitFormatProvider.lengthHeightConverter;
            EASlider.Unit = UnitConvert.angleConverterDeg.UnitTextEmbraced;
            PosAngleUnit.Content = UnitConvert.angleConverterDeg.UnitTextEmbraced;

            PositionBox.Header = DialogLayoutHelpers.ExpanderHeader(Properties.Resources.str_IWSensorsExpPositionBox);
            SensorDetails.Header = DialogLayoutHelpers.ExpanderHeader(SmartFrame.WPF.Controls.Properties.Resources.str_Details);
            // At this point no sensor is passed, so the beam list is built without a sensor to
            // compare against and its first entry is preselected.
            initBeamSelector();
            // The placeholder name marks the sensor that has not been added yet. AddSensor clears
            // it if the user never renamed the sensor.
            newSensor.HMIName = Properties.Resources.str_newSensorName;

            // Sensor-Auswahl
            SensorSelectCtrl = new SensorSelectProxy(TMEMControl);
            // The selection proxy stays active for the whole life of the page. Only its
            // registration with TMEMControl follows page enter and leave.
            SensorSelectCtrl.Execute += new HMIExecutionHandler(SensorSelectCtrl_Execute);
            SensorSelectCtrl.Visible = true;
            SensorSelectCtrl.Active = true;
            SensorSelectCtrl.SelectedState = ControlPoint.States.Highlighted;
            // The geographic fields are display only. The position handlers derive latitude and
            // longitude from the XY position through MapTrafo.
            GeoCoord.IsEnabled = false;

            // Daten
            SensorCtrl = new SensorParameterProxy(TMEMControl);
            // Results of the parameter proxy arrive in SensorCtrl_Execute and act on the item
            // selected in Selector.
            SensorCtrl.Execute += new HMIExecutionHandler(SensorCtrl_Execute);
            SensorCtrl.Visible = true;
            SensorCtrl.Active = true;

            // The connect-to-server expander is hidden when the protection helper's customer check
            // returns true.
            ConnectToServerExpander.Visibility = ProtectionHelper.Instance.IsSyvilinCustomer() ? Visibility.Collapsed : Visibility.Visible;

            AddBtn.ToolTip = string.Format(Properties.Resources.ttstr_Create, SmartFrameConfigurator.Properties.Resources.stringSensor);
            RemoveBtn.ToolTip = string.Format(Properties.Resources.ttstr_Remove, SmartFrameConfigurator.Properties.Resources.stringSensor);
            ActiveState.ToolTip = Properties.Resources.IWSensor_ShowBeamBtnTTip;

            // The hint shown for the placeholder sensor reuses the tool tip text of the add
            // button.
            UnknownSensor.Text = AddBtn.ToolTip.ToString();

            // Both help hooks are removed again in Dispose.
            ShowHelp.ActionHook += new EventHandler(ShowHelp_ActionHook);
            ShowHelp.ErrorHook += new System.IO.ErrorEventHandler(ShowHelp_ErrorHook);
            // initUnitSelector hides the unit type combo when at most one unit type qualifies.
            initUnitSelector();
        }

        /// <summary>
        /// Freigabe von Ressourcen deren Nutzung eingestellt wurde
        /// </summary>
        public override void Dispose()
        {
            // Removing a newly created delegate works because delegate removal compares target and
            // method, not the delegate instance.
            ShowHelp.ActionHook -= new EventHandler(ShowHelp_ActionHook);
            ShowHelp.ErrorHook -= ShowHelp_ErrorHook;

            // OnPageLeave already disposes AddSensorCtrl and sets it to null, so this branch runs
            // only when the page is disposed without having been left.
            if (AddSensorCtrl != null)
            {
                AddSensorCtrl.Execute -= new HMIExecutionHandler(AddSensorControl_Execute);
                AddSensorCtrl.Dispose();
            }
            AddSensorCtrl = null;

            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= new HMIExecutionHandler(SensorSelectCtrl_Execute);
                SensorSelectCtrl.Dispose();
            }
            SensorSelectCtrl = null;

            if (SensorCtrl != null)
            {
                SensorCtrl.Execute -= new HMIExecutionHandler(SensorCtrl_Execute);
                SensorCtrl.Dispose();
            }
            SensorCtrl = null;

            // The placeholder sensor is owned by this page and disposed together with it.
            if (newSensor != null)
                newSensor.Dispose();
            newSensor = null;

            // Clearing TMEMControl and Master makes PropertyChangedHandler skip its sensor updates
            // and ends the retry loop of RefreshAfterAutoDetection.
            TMEMControl = null;

            this.Master = null;
            base.Dispose();
        }

        /// <summary>
        /// Provides target specific mouse coordinate and context information to wizard navigation
        /// </summary>
        /// <param name="at"></param>
        /// <returns>coordinate information or string to show as tool tip</returns>
        public override object getMouseInfo(System.Drawing.Point at)
        {
            // Delegates to the 3D control, so the tool tip shows whatever TMEMControl reports for
            // that screen point.
            return TMEMControl.getMouseInfo(at);
        }
        #endregion Constructor

        #region WizardPage Events

        /// <summary>
        /// Tells the wizard navigation that this page supplies mouse information through
        /// getMouseInfo.
        /// </summary>
        public override bool hasMouseInfo { get { return true; } }

        /// <summary>
        /// WizardPage Eventhandler
        /// Starte Sensorkonfiguration
        /// </summary>
        /// <returns></returns>
        public override bool OnPageEntering()
        {
            // Prepare Check of sensors against TMIB or seppal conf.
            Master.InitHWProxies(tisf.Sensors.Keys.Where(key => (tisf.Sensors[key].IsActive)).ToArray());
            // The proxies prepared above cover only keys whose sensor IsActive. The base class
            // decides whether entering proceeds.
            return base.OnPageEntering();
        }

        /// <summary>
        /// Starte Konfiguration f√ºr die Sensoren
        /// </summary>
        public override void OnPageEnter()
        {
            // Refilters the beam list for the current firmware before any sensor is selected.
            // adjustBeamSelector does nothing in super easy mode.
            adjustBeamSelector();
            // The add proxy is created on every entry because OnPageLeave disposes it.
            if (null == AddSensorCtrl)
            {
                AddSensorCtrl = new SensorAddProxy(TMEMControl);
                AddSensorCtrl.Execute += new HMIExecutionHandler(AddSensorControl_Execute);
                AddSensorCtrl.Visible = true;
                AddSensorCtrl.Active = true;
            }

            // Each proxy is initialised against the 3D control and added to its HMIControls list
            // here. OnPageLeave reverses both steps.
            SensorCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(SensorCtrl);

            SensorSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(SensorSelectCtrl);

            // UpdateAddControl keeps the add proxy registered only while the sensor count is below
            // the configured maximum.
            UpdateAddControl();
            UpdateCheckButtons();

            // Super easy mode hides the detailed editing controls and locks the automatic
            // checkbox.
            InitWorkingMode();

            Controller.Instance.EnsureMonitoring();

            // AutoDetect States
            if (DeviceManager?.LastValidationResult != null)
            {
                // If a previous validation found a wrong bandwidth, the page opens in auto-detect
                // mode; otherwise it uses the default layout. Nothing changes when no validation
                // result exists.
                PageMode = DeviceManager.LastValidationResult.HasWrongBandwidth
                                   ? SensorPageMode.AutoDetect
                                   : SensorPageMode.Default;

                ActualVsPlan.DetectedSensors = DeviceManager.DetectedSensors;
            }

            // Elevation limits come from the settings but are clamped to ±90°: a configured
            // minimum of -120 becomes -90 and a maximum of 100 becomes 90. Convert.ToInt32 rounds
            // fractional values before the clamp.
            MinElevationAngle = Math.Max(Convert.ToInt32(Master.settings.MinSensorElevationAngle), -90);
            MaxElevationAngle = Math.Min(Convert.ToInt32(Master.settings.MaxSensorElevationAngle), 90);

            // These subscriptions are paired with unsubscriptions in OnPageLeave.
            // PropertyChangedHandler reacts to unit, TISF, beam visibility, elevation limit and
            // firmware changes.
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += PropertyChangedHandler;
            TMEMControl.PropertyChanged += PropertyChangedHandler;
            (Root as Window).KeyDown += new KeyEventHandler(IWSensors_KeyDown);

            // The help button is visible only when wizard help is switched on and a valid help
            // file exists.
            ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ?
                Visibility.Visible :
                Visibility.Collapsed;

            (Root as Wizard).ContextHelp += new EventHandler(OnContextHelp);

            // The legend is forced on while the page is shown. The original value is kept for
            // OnPageLeave.
            orgShowBeamLegend = Master.settings.ShowSensorBeamsLegend;
            Master.settings.ShowSensorBeamsLegend = true;

            Master.form.MDXControl.Invalidate();

            // MapTrafo is rebuilt from the current site origin and map orientation, so position
            // conversions reflect changes made on other pages.
            PointLatLng orgPoint = new PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude);
            MapTrafo = new GeoToLocalWorldTransform(orgPoint, tisf.Location.Map.Orientation);

            // WaveForm is enabled in automatic band selection mode or whenever detailed
            // configuration is not allowed. InitFBSelection later sets it again from the number of
            // offered bands.
            WaveForm.IsEnabled = Master.settings.IsAutoFBSelectActive || !IsAllowedSensorConfig;
            WaveForm.ItemsSource = FBSelection;
            HSlider.Unit = UnitConvert.lengthHeightConverter.UnitTextEmbraced;

            // A key of -1 selects the sensor with the lowest key, or the placeholder when there
            // are no sensors.
            fillExistingSensors(-1);

            // The rebuild flag covers only changes made during this visit.
            needTotalUpdate = false;
            TMEMControl.ForceSensorBeamRenderingReset();

            // Existing conflicts are reported right away. An empty result leaves the info text
            // unchanged.
            string text = CheckConfiguration();
            if (!string.IsNullOrEmpty(text))
                setBGWInfo(text);

            if (Selector.Items.EqualsAny())
                Selector.SelectedIndex = 0;

            // The page handles its own vertical layout, so the vertical scroll bar of a hosting
            // ScrollViewer is turned off.
            if ((Parent != null) && (Parent is ScrollViewer))
                (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            TMEMControl.Invalidate();

            // Raises the RESET undo/redo command on entry, as OnPageLeave does on exit.
            Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.RESET, "IWSensors OnPageEnter");
            // The TMIB list of the auto-detect panel is shown only when the master uses TMIBs and
            // the protection helper's customer check is false.
            AutoDetectControl.TMIBList.Visibility = Master.useTMIB && !ProtectionHelper.Instance.IsSyvilinCustomer()
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Upadte available Unittyoes for AutoDetect Server
            AutoDetectServerControl.UpdateSupportedUnitTypes(Master);
            base.OnPageEnter();
        }

        /// <summary>
        /// Beende Konfiguration f√ºr die Sensoren
        /// </summary>
        public override bool OnPageLeaving()
        {
            // Verdeckungswinkel checken
            if (!Root.isClosing)
            {// checks coverage for invalid sensor setups and asks if neccessary
                // The coverage check runs only while the wizard is not closing, so closing the
                // wizard does not bring up its question.
                Master.CheckCoverage();
            }

            return base.OnPageLeaving();
        }


        /// <summary>
        /// Beende Konfiguration f√ºr die Sensoren
        /// </summary>
        public override void OnPageLeave()
        {
            // The add proxy is fully torn down and disposed. OnPageEnter creates a new one.
            if (AddSensorCtrl != null)
            {
                AddSensorCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(AddSensorCtrl);
                AddSensorCtrl.Execute -= new HMIExecutionHandler(AddSensorControl_Execute);
                AddSensorCtrl.Dispose();
                AddSensorCtrl = null;
            }

            // The selection and parameter proxies are only detached. The next entry attaches them
            // again.
            SensorSelectCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(SensorSelectCtrl);

            SensorCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(SensorCtrl);

            (Root as Window).KeyDown -= new KeyEventHandler(IWSensors_KeyDown);
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= PropertyChangedHandler;
            TMEMControl.PropertyChanged -= PropertyChangedHandler;
            (Root as Wizard).ContextHelp -= new EventHandler(OnContextHelp);
            // The legend was forced to true on entry, so this AND gives back the original value,
            // or false if the user switched the legend off meanwhile. Original true and still on
            // gives true; original false gives false.
            Master.settings.ShowSensorBeamsLegend &= orgShowBeamLegend;
            ActualVsPlan.DetectedSensors = null;

            // An auto detection that is still open is cancelled when the page is left.
            if (PageMode == SensorPageMode.AutoDetect)
            {
                DeinitAutoDetect();
            }

            // Runs the full sensor rebuild that ID or unit type changes during this visit asked
            // for.
            if (needTotalUpdate)
                Master.updateSensors();
            needTotalUpdate = false;

            // Leaving also settles hardware versions for ambiguous units and makes the interpreter
            // reload its CAN specification before the final redraw.
            Master.EnsureHWVersionForAmbiguous();

            Master.form.ForceInterpreterToReloadCANSpec();
            TMEMControl.Invalidate();
            Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.RESET, "IWSensors OnPageLeave");

            base.OnPageLeave();
        }
        /// <summary>
        /// On change page forward, ask for leaving the wizard path.
        /// </summary>
        /// <returns></returns>
        public override bool OnNext()
        {
            // In the tool wizard, Next also runs the coverage check. When the confirmation page is
            // in its final-adjustment state, the wizard jumps there instead of going to the next
            // page in order.
            if (isToolWizard)
            {   // Verdeckungswinkel checken
                Master.CheckCoverage();

                // modify dialog to simplify settings
                IWizardPage page = Root.findPageOfType(typeof(IWConfirmation));
                if ((null != page) && (NavigationStatus.FINAL_ADJUSTMENT == page.Status))
                    return Root.requestPage(page);
            }

            return base.OnNext();
        }
        #endregion WizardPage Events

        #region Event Handler

        private void SensorSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Every click in the 3D view first clears older warnings.
            resetBGWInfo();

            if (e is SensorSelectProxy.Data)
            {
                SensorSelectProxy.Data data = e as SensorSelectProxy.Data;

                // The add proxy is reset on every selection or removal click.
                if (AddSensorCtrl != null)
                    AddSensorCtrl.ResetAll();

                if (data.action == SensorSelectProxy.Action.Remove)
                {
                    // A key that is not in the TISF exists only as a proxy marker, so only that
                    // marker is deleted and the selection goes back to the item current in
                    // Selector. Stored sensors go through RemoveSensor.
                    if (!tisf.validSensorKey(data.key))
                    {
                        SensorSelectCtrl.DelSensor(data.key);
                        Select((Selector.SelectedItem as SensorSettings).Key);
                    }
                    else
                    {
                        RemoveSensor(data.key);
                    }
                }
                else if (data.action == SensorSelectProxy.Action.Select)
                {
                    Select(data.key);
                }
            }
        }

        /// <summary>
        /// Syncronisiere alle Datenfelder und zeige den aktuell ausgew√§hlten Sensor
        /// </summary>
        /// <param name="sender">EventHandler</param>
        /// <param name="e">EventArgs</param>
        private void SensorCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is SensorParameterProxy.Data)
            {
                SensorParameterProxy.Data data = e as SensorParameterProxy.Data;
                // Every parameter action works on the item selected in Selector, which Select
                // keeps in step with selectedSensor.
                SensorSettings sensor = Selector.SelectedItem as SensorSettings;

                switch (data.action)
                {
                    // The sensor ID is derived from the geographic azimuth of the new angle.
                    // Unless IDs are fixed, a different ID also moves the coprocessor ID to ID
                    // plus BASE_COPROCESSOR_ID and asks OnPageLeave for a full rebuild.
                    case SensorParameterProxy.Action.SetAngle:
                        sensor.Angle = (float)data.angle;
                        int sID = sensor.DefaultSensorID(tisf.Location.Map.getGeoAzimuth(data.angle));
                        if (!tisf.fixedSensorIDs && (sensor.SensorID != sID))
                        {
                            sensor.SensorID = sID;
                            sensor.CoProcessorID = sensor.SensorID + SensorSettings.BASE_COPROCESSOR_ID;
                            needTotalUpdate = true;
                        }
                        UpdateSensorChangedLocation(sensor);
                        break;

                    // Only X and Y come from the drag; the mounting height Z is kept. Latitude and
                    // longitude are recomputed through MapTrafo.
                    case SensorParameterProxy.Action.SetPosition:
                        sensor.Position = new Point3D(data.position.X, data.position.Y, sensor.Position.Z);
                        PointLatLng pos = MapTrafo.WorldToGeo(data.position);
                        sensor.SensorLatitude = pos.Lat;
                        sensor.SensorLongitude = pos.Lng;
                        UpdateSensorChangedLocation(sensor);
                        break;

                    // Combines the two cases above, but without the sensor ID update that SetAngle
                    // performs.
                    case SensorParameterProxy.Action.SetBoth:
                        sensor.Angle = (float)data.angle;
                        sensor.Position = new Point3D(data.position.X, data.position.Y, sensor.Position.Z);
                        pos = MapTrafo.WorldToGeo(data.position);
                        sensor.SensorLatitude = pos.Lat;
                        sensor.SensorLongitude = pos.Lng;
                        UpdateSensorChangedLocation(sensor);
                        break;

                    // The placeholder cannot be removed. Selection moves to the placeholder first;
                    // RemoveSensor then refills the list and picks the neighbour to show.
                    case SensorParameterProxy.Action.Remove:
                        resetBGWInfo();
                        if (selectedSensor != newSensor.Key)
                        {
                            int keyold = selectedSensor;
                            Select(newSensor.Key);
                            RemoveSensor(keyold);
                        }
                        break;
                }

                // Refresh marks the end of a drag, and the previous action chooses the undo text:
                // the azimuth with one decimal after a rotation, or X:Y after a move. If the
                // previous action was neither, the handler returns without a commit and without
                // updating lastAction.
                if (data.action == SensorParameterProxy.Action.Refresh)
                {
                    string text = SmartFrame.WPF.Controls.Properties.Resources.str_New + " ";
                    switch (lastAction)
                    {
                        case SensorParameterProxy.Action.SetAngle:
                            text += SmartFrame.WPF.Controls.Properties.Resources.str_Azimuth + " " + tisf.Sensors[selectedSensor].Azimuth.ToString("F1") + SmartFrame.Util.HMIUnitConverter.angleConverterDeg.UnitText;
                            UpdateSensorChangedLocation(sensor);
                            break;

                        case SensorParameterProxy.Action.SetPosition:
                        case SensorParameterProxy.Action.SetBoth:
                            text += Properties.Resources.str_Position + " (" + tisf.Sensors[selectedSensor].Position.X.ToString("F1") + ":" + tisf.Sensors[selectedSensor].Position.Y.ToString("F1") + ")" + UnitConvert.distanceShortConverter.UnitTextEmbraced;
                            UpdateSensorChangedLocation(sensor);
                            break;

                        default:
                            return;
                    }

                    CommitChange(new CompareTISFResult { HasEqualSensors = false }, text);
                }
                // Kept so that the next Refresh knows which kind of drag it finishes.
                lastAction = data.action;
            }
        }

        /// <summary>
        /// Lege einen neuen Sensor an, wenn noch unter der Obergrenze liegt
        /// </summary>
        /// <param name="sender">EventHandler</param>
        /// <param name="e">EventArgs</param>
        private void AddSensorControl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            resetBGWInfo();
            if (e is SensorAddProxy.Data)
            {
                SensorAddProxy.Data data = e as SensorAddProxy.Data;
                // This is the item in Selector. Move and Drop expect it to be the placeholder that
                // Fetch selected.
                SensorSettings sensor = Selector.SelectedItem as SensorSettings;

                switch (data.action)
                {
                    case SensorAddProxy.Action.Idle:
                        break;

                    // Fetch starts a placement. The placeholder takes the proxy's beam type, a
                    // unit type that supports it and default band settings, then becomes the
                    // selection with the beam list set to match.
                    case SensorAddProxy.Action.Fetch:
                        newSensor.SensorType = data.type.beam;
                        newSensor.UnitType = checkGetValidUnitType(newSensor);
                        assignDefFB(newSensor);
                        Select(newSensor.Key);
                        setBeamSelector(data.type.beam);
                        break;

                    // Position follows the pointer while dragging. Height is kept, latitude and
                    // longitude are recomputed, and the panel is refreshed without a commit.
                    case SensorAddProxy.Action.Move:
                        PointLatLng pos = MapTrafo.WorldToGeo(data.at);
                        sensor.Position = new Point3D(data.at.X, data.at.Y, sensor.Position.Z);
                        sensor.SensorLatitude = pos.Lat;
                        sensor.SensorLongitude = pos.Lng;
                        fillPosition(sensor);
                        Master.form.MDXControl.SetLocationMouseDown(e.Location);
                        break;
                    // Hands the mouse location to the map control's MoveMap instead of moving the
                    // sensor.
                    case SensorAddProxy.Action.MoveMap:
                        Master.form.MDXControl.MoveMap(e.Location, true);
                        break;

                    // Escape abandons the placement and selects the first entry of the list.
                    case SensorAddProxy.Action.Escape:
                        Selector.SelectedIndex = 0;
                        Select((Selector.SelectedItem as SensorSettings).Key);
                        break;

                    // Only a drop while the placeholder is selected creates a sensor. A drop while
                    // a stored sensor is selected does nothing.
                    case SensorAddProxy.Action.Drop:
                        if (selectedSensor == newSensor.Key)
                        {
                            sensor.SensorType = data.type.beam;
                            AddSensor(sensor);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// F√ºge einem neuen Sensor hinzu
        /// </summary>
        /// <param name="s">neuer Sensor</param>
        private void AddSensor(SensorSettings s)
        {
            // The key is read before Master.addSensor. Afterwards validSensorKey shows whether the
            // sensor is now part of the TISF, and the list is refilled with it selected.
            int key = s.Key;
            // An unchanged placeholder name is cleared instead of stored.
            if (s.HMIName == Properties.Resources.str_newSensorName)
                s.HMIName = string.Empty;

            // A new sensor gets the default elevation and mounting height of its beam type,
            // replacing what the placeholder showed.
            s.Elevation = SensorBeamUtil.getDefElevation(s.SensorType);
            s.Position = new Point3D(s.Position.X, s.Position.Y, SensorBeamUtil.getDefMountingHeight(s.SensorType));

            // Bands are assigned before storing. Manual settings are respected because
            // forceOverManual is false.
            assignValidFBAuto(s, null, false);

            Master.addSensor(s);
            if (tisf.validSensorKey(key))
                fillExistingSensors(key);

            UpdateAddControl();
            UpdateCheckButtons();

            // Turns the set check into a warning: NotAllowed gives the unsolvable text, ClearAll
            // or SetAll the hint that a specific configuration is needed, and Ok and SetFreq add
            // nothing in the switch.
            ActionUtil.Action status = CheckSensorSet();
            switch (status)
            {
                case ActionUtil.Action.NotAllowed:
                    setBGWInfo(Properties.Resources.wrn_NotSolvableConfig);
                    break;

                case ActionUtil.Action.Ok:
                case ActionUtil.Action.SetFreq:
                    break;

                case ActionUtil.Action.ClearAll:
                case ActionUtil.Action.SetAll:
                    setBGWInfo(getStringOfAction(status));
                    break;
            }

            if (status != ActionUtil.Action.Ok)
                setBGWInfo(getStringOfAction(status));

            CommitChange(new CompareTISFResult { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Sensor);

            // setBGWInfo replaces the text, so the interference result for the new sensor is what
            // stays visible, even when that result is empty.
            if (tisf.validSensorKey(key))
                CheckPossibleInterferenceInfo(tisf.Sensors[key]);
        }

        /// <summary>
        /// L√∂sche einen Sensor anhand des Keys
        /// </summary>
        /// <param name="key">Key des Sensors</param>
        private void RemoveSensor(int key)
        {
            // The placeholder cannot be removed. This also makes the Delete key do nothing while
            // it is selected.
            if (key == newSensor.Key)
                return;

            // Ermittle nach dem L√∂schen auszuw√§hlenden Sensor
            int nextKey = -1;

            // Finds the item to show after removal. The loop skips Selector's last item (the
            // placeholder when listed); -1 means nothing seen yet and -2 means the removed key
            // came first. If the removed sensor is not first, nextKey ends as the first item's
            // key; if it is first, the item after it is taken. Example with keys 1, 2, 3 plus
            // placeholder: removing 2 gives 1, removing 1 gives 2. With at most two items nextKey
            // stays -1, and fillExistingSensors picks the lowest key.
            if (Selector.Items.Count > 2)
            {
                for (int i = 0; i < Selector.Items.Count - 1; ++i)
                {
                    if ((Selector.Items[i] as SensorSettings).Key == key)
                    {
                        if (0 <= nextKey)
                            break;
                        else
                            nextKey = -2;

                        continue;
                    }

                    if (nextKey == -1)
                        nextKey = (Selector.Items[i] as SensorSettings).Key;

                    if (nextKey == -2)
                    {
                        nextKey = (Selector.Items[i] as SensorSettings).Key;
                        break;
                    }
                }
            }

            // The settings are captured before removal so that the undo record can carry the
            // removed sensor.
            SensorSettings removedSensor = tisf.validSensorKey(key) ? tisf.Sensors[key] : null;

            Master.removeSensor(key);
            fillExistingSensors(nextKey);

            UpdateAddControl();
            UpdateCheckButtons();

            // Only removals of stored sensors produce an undo record.
            if (removedSensor != null)
                CommitChange(removedSensor, null, SmartFrame.WPF.Controls.Properties.Resources.str_removed);

            // When more than one sensor remains, the newly shown sensor is checked for
            // interference.
            if ((tisf.Sensors.Count > 1) && tisf.validSensorKey(nextKey))
                CheckPossibleInterferenceInfo(tisf.Sensors[nextKey]);
        }
        #endregion

        #region Working mode

        /// <summary>
        /// Determines whether is active state changes or not.
        /// </summary>
        private bool IsAllowedSensorConfig
        {
            get
            {
                // False only in super easy mode. Callers then skip beam and unit changes, and band
                // selection stays automatic.
                if (Master.settings.TISFConfiguration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Inits the working mode related parameters.
        /// </summary>
        private void InitWorkingMode()
        {
            //Change parameters in super easy mode
            if (Master.settings.TISFConfiguration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
            {
                // Super easy mode hides the selectors, mounting details and auto-detect button,
                // and forces the automatic checkbox off and hidden, leaving only position, azimuth
                // and height editable.
                ActiveState.Visibility = Visibility.Collapsed;
                Selector.Visibility = Visibility.Collapsed;
                cbUnitType.Visibility = Visibility.Collapsed;
                BeamSelector.Visibility = Visibility.Collapsed;
                GeoCoord.Visibility = Visibility.Collapsed;
                GridMountingView.Visibility = Visibility.Collapsed;
                txtMPTip.Visibility = Visibility.Collapsed;
                PositionBox.IsExpanded = true;
                HSlider.Margin = new Thickness(10, 0, 0, 0);
                btnAutoDetect.Visibility = Visibility.Collapsed;
                SensorDetails.Visibility = Visibility.Visible;
                cbxAuto.IsEnabled = false;
                cbxAuto.IsChecked = false;
                cbxAuto.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Both modes open the position box. Only the normal mode shows the automatic
                // checkbox.
                PositionBox.IsExpanded = true;
                cbxAuto.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Beamselection
        private void initBeamSelector()
        {
            // With no sensor passed, every branded beam type is a candidate, and the first listed
            // one is preselected.
            reinitBeamSelector();
            setBeamSelector((BeamSelector.Items[0] as SensorHMIType).beam);
        }

        private void adjustBeamSelector(SensorSettings s = null)
        {
            // The list is refiltered only when detailed configuration is allowed. In super easy
            // mode it keeps its previous content.
            if (IsAllowedSensorConfig)
            {
                reinitBeamSelector(s);
            }
        }

        private void reinitBeamSelector(SensorSettings s = null)
        {
            // Rebuilt from the branded beam types on every call, so the selection is lost until
            // setBeamSelector restores it below.
            BeamSelector.Items.Clear();

            List<SensorHMIType> sensorTypes = TMEMConfiguratorSettings.BrandedSensorTypes;
            // FWConfig is -1 when no sensor, device proxy or status is available, and then every
            // type is listed. With a known firmware configuration, only types of the same RF
            // generation as the sensor's current type that the firmware allows remain.
            int FWConfig = Master.GetDeviceProxy(s?.Key ?? -1)?.TMStatus().FWConfiguration ?? -1;

            foreach (SensorHMIType type in sensorTypes)
            {
                if ((0 > FWConfig) ||
                    ((SensorBeamUtil.RFGenBeamType(type.beam) == SensorBeamUtil.RFGenBeamType(s.SensorType)) &&
                    SensorFrequencyUtil.AllowedBeamType(type.beam, FWConfig)))
                    BeamSelector.Items.Add(type);
            }

            // Reselects the sensor's own type, which Clear removed from the selection.
            if (s != null)
                setBeamSelector(s.SensorType);
        }

        private void initUnitSelector()
        {
            cbUnitType.Items.Clear();
            List<UnitType> unitTypes = SensorSettings.getSupportedUnitTypes();

            try
            {
                // With at most one supported unit type there is nothing to choose. The finally
                // block still hides the combo.
                if ((unitTypes?.Count ?? 0) <= 1)
                    return;

                // A unit type is listed once if it supports the reference beam of at least one
                // branded beam type. The inner break stops after the first match.
                foreach (UnitType type in unitTypes)
                {
                    foreach (SensorHMIType sType in TMEMConfiguratorSettings.BrandedSensorTypes)
                    {
                        if (Unit.getUnit(type).validBeamType(SensorBeamUtil.ReferenceBeamType(sType.beam)))
                        {
                            cbUnitType.Items.Add(type);
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Runs after the early return as well as after the loop, hiding the combo when it
                // offers at most one entry.
                if (1 >= cbUnitType.Items.Count)
                    cbUnitType.Visibility = Visibility.Collapsed;
            }
        }

        private void setBeamSelector(SensorBeamTypes type)
        {
            // Beams are compared by reference type, so variants sharing a reference beam count as
            // the same entry and keep the current selection. When no entry matches, the first one
            // is selected.
            SensorHMIType item = BeamSelector.SelectedIndex >= 0 ? BeamSelector.Items[BeamSelector.SelectedIndex] as SensorHMIType : null;
            if ((item != null) && (SensorBeamUtil.ReferenceBeamType(item.beam) == SensorBeamUtil.ReferenceBeamType(type)))
                return;

            for (int i = 0; i < BeamSelector.Items.Count; ++i)
            {
                item = BeamSelector.Items[i] as SensorHMIType;
                if ((item != null) && (SensorBeamUtil.ReferenceBeamType(item.beam) == SensorBeamUtil.ReferenceBeamType(type)))
                {
                    BeamSelector.SelectedIndex = i;
                    return;
                }
            }
            BeamSelector.SelectedIndex = 0;
        }

        private void setUnitSelector(UnitType type, SensorBeamTypes beam)
        {
            // Nothing to do in super easy mode or when the combo has at most one entry.
            if (!IsAllowedSensorConfig)
                return;

            if (1 >= cbUnitType.Items.Count)
                return;

            // The combo shows only when the beam supports more than one unit type. A unit type
            // that is not listed hides the combo instead of selecting anything.
            List<UnitType> units = Brand.UnitTypesOfBeam(beam);
            for (int i = 0; i < cbUnitType.Items.Count; ++i)
            {
                if ((UnitType)cbUnitType.Items[i] == type)
                {
                    cbUnitType.SelectedIndex = i;
                    cbUnitType.Visibility = units.Count > 1
                                          ? Visibility.Visible
                                          : Visibility.Collapsed;
                    return;
                }
            }
            cbUnitType.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Fill Data
        private void setSelector(SensorSettings s)
        {
            // Falls back to the first item when the sensor's key is not listed, for example the
            // placeholder at the sensor maximum.
            for (int i = 0; i < Selector.Items.Count; ++i)
            {
                SensorSettings sInd = Selector.Items[i] as SensorSettings;
                if (sInd != null && sInd.Key == s.Key)
                {
                    Selector.SelectedIndex = i;
                    return;
                }
            }
            Selector.SelectedIndex = 0;
        }


        /// <summary>
        /// Re-selecting the current key does nothing. fillExistingSensors sets selectedSensor to -1
        /// beforehand to force a full refresh.
        /// </summary>
        private void Select(int key)
        {
            // Handle selection changed request
            if (selectedSensor == key)
                return;

            // Hide current selected sensor
            SensorCtrl.Show(false);

            // The proxy highlight always follows the requested key, even when that key is not a
            // stored sensor.
            SensorSelectCtrl.Selected = key;

            SensorSettings current = null;
            // Branch for stored sensors. The remove button shows only while the sensor count is
            // above the configured minimum.
            if (tisf.validSensorKey(key))
            {
                // Show selected sensor
                selectedSensor = key;
                SensorCtrl.Selected = selectedSensor;
                SensorCtrl.Show(true);

                // Handle Remove button visibility state
                RemoveBtn.Visibility = (tisf.Sensors.Count > TMEMControl.Settings.MinSensorNumber)
                                     ? Visibility.Visible
                                     : Visibility.Collapsed;

                // use selected key
                selectedSensor = key;
                current = tisf.Sensors[key];
                // A sensor in automatic mode (UserSettings false) that may interfere gets new
                // bands when it is selected. Its beam is redrawn if its power class changed or the
                // new band forces a shape change.
                if (!current.UserSettings && CheckPossibleInterference(current))
                {
                    int oldFB = current.FrequencyBand;
                    bool oldHighPower = UnitItem.IsHighPower(current.DBM);
                    assignValidFBAuto(current, null, false);
                    updateBeamShape(current, oldHighPower != UnitItem.IsHighPower(current.DBM), oldFB);
                }

                // For a stored sensor the name box replaces the add button and the placeholder
                // hint.
                AddBtn.Visibility = Visibility.Collapsed;
                SensorName.Visibility = Visibility.Visible;
                UnknownSensor.Visibility = Visibility.Collapsed;
            }
            else
            {

                // Unknown keys fall back to the placeholder. The add button shows only below the
                // sensor maximum, and the placeholder gets automatic band settings.
                selectedSensor = newSensor.Key;
                SensorCtrl.Selected = selectedSensor;

                RemoveBtn.Visibility = Visibility.Collapsed;
                AddBtn.Visibility = (tisf.Sensors.Count < TMEMControl.Settings.MaxSensorNumber)
                                  ? Visibility.Visible
                                  : Visibility.Collapsed;

                newSensor.UserSettings = false;
                assignValidFBAuto(newSensor, null, false);
                SensorName.Visibility = Visibility.Collapsed;
                UnknownSensor.Visibility = Visibility.Visible;
            }
            // For the placeholder, current stays null, so CheckPossibleInterferenceInfo reports
            // nothing for it.
            fillData();
            CheckPossibleInterferenceInfo(current);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Executes: fill ExistingSensors 
        /// </summary>
        /// <param name="key"></param>
        private void fillExistingSensors(int key)
        {
            // The list and the proxy markers are rebuilt together, both in key order.
            SensorSelectCtrl.Reset();
            Selector.Items.Clear();

            // With a negative key, the first key in ascending order becomes the selection: keys 4,
            // 1, 7 select 1.
            foreach (SensorSettings sInd in tisf.Sensors.Values.OrderBy(a => a.Key))
            {
                if (key < 0)
                    key = sInd.Key;

                Selector.Items.Add(sInd);
                SensorSelectCtrl.AddSensor(sInd.Key);
            }

            //      Init newSensor for creation
            newSensor.SettingsList.Clear();
            // The placeholder is reset on every refill: its settings list is emptied, it gets the
            // placeholder name, the next free key from findNextKey and the default mounting height
            // of its beam type.
            newSensor.HMIName = Properties.Resources.str_newSensorName;
            newSensor.Key = TISFSettings.findNextKey(tisf.Sensors.Keys);
            newSensor.Position = new Point3D(newSensor.Position.X, newSensor.Position.Y, SensorBeamUtil.getDefMountingHeight(newSensor.SensorType));

            // The placeholder is offered only while more sensors may be added. At the maximum,
            // Selector holds only stored sensors.
            if (tisf.Sensors.Count < TMEMControl.Settings.MaxSensorNumber)
                Selector.Items.Add(newSensor);

            // set selected sensor 
            selectedSensor = -1;
            // selectedSensor was set to -1 just before, so Select cannot take its early return and
            // always refills the panel. A key that is still negative means no sensor exists, so
            // the placeholder is selected.
            Select(key < 0 ? newSensor.Key : key);
        }

        /// <summary>
        /// Update Controls for selected sensor
        /// </summary>
        private void fillData()
        {
            // Uses the stored sensor when selectedSensor is valid, otherwise the placeholder.
            SensorSettings s = newSensor;
            if (tisf.validSensorKey(selectedSensor))
                s = tisf.Sensors[selectedSensor];

            setSelector(s);
            UpdateTWButtonsState();
            reinitBeamSelector(s);
            SensorName.Text = s.HMIName;

            try
            {
                // Set so that the slider writes below are not committed. finally clears it even
                // when a fill step throws; such exceptions are swallowed and leave the later
                // fields unfilled.
                internalDisplayChange = true;

                fillPosition(s);

                fillAngle(s);

                fillFrequencyDetails(s);

                fillButtons(s);

                // The show-beam toggle mirrors the renderer's visibility for this sensor number.
                ActiveState.IsChecked = TMEMControl.Settings.isSensorBeamVisible(s.SensorNr);

                EASlider.Value = s.Elevation;
                HSlider.Value = s.Position.Z;
                // The unit combo is set last, with the sensor's unit and beam type deciding
                // whether it is visible.
                setUnitSelector(s.UnitType, s.SensorType);
            }
            catch { }
            finally
            {
                internalDisplayChange = false;
            }
        }

        /// <summary>
        /// Fill Position data
        /// </summary>
        /// <param name="s"></param>
        private void fillPosition(SensorSettings s)
        {
            GeoCoord.X = s.SensorLatitude;
            GeoCoord.Y = s.SensorLongitude;

            // Assigning a different value first means the next two assignments are always value
            // changes, even when the displayed coordinates already equal the sensor's.
            XYCoord.X = XYCoord.Y = 100000.0;
            XYCoord.X = s.Position.X;
            XYCoord.Y = s.Position.Y;

            // The distance warning is refreshed whenever a position is shown.
            CheckDistance(s);
        }

        /// <summary>
        /// Update Azimuth feelds of selected Sensor
        /// </summary>
        /// <param name="s"></param>
        private void fillAngle(SensorSettings s)
        {
            // The azimuth is shown relative to map north: an angle of 30 with north at 15 shows
            // 45, while the plain angle field shows 30. The azimuth text is written only while its
            // input is editable.
            if (Azimuth.IsEnabled && Azimuth.Input.IsEnabled)
                Azimuth.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_2DECIMALS, s.Angle + tisf.Location.Map.North);

            Angle.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_2DECIMALS, s.Angle);
        }

        private void fillFrequencyDetails(SensorSettings s)
        {
            int sensorConfig = Master.getSensorConfiguration(s);
            // High power is lowered to low power when full power is not allowed on the current
            // band under the region restrictions and firmware configuration of the sensor.
            if (UnitItem.IsHighPower(s.DBM) && !SensorFrequencyUtil.AllowedFullPower(s.FrequencyBand, Master.RegionRestrictions(s), s.UnitItem, sensorConfig))
                s.PowerSelector = DBMSelection.LowPower;

            InitFBSelection(s);
            updateFrequencyFields(s);
        }

        private void setFrequencyFields(SensorSettings s)
        {
            // The displayed band number comes from SensorFrequencyUtil.FI for the sensor's unit
            // and beam type.
            FrequencyBand.Text = SensorFrequencyUtil.FI(s.FrequencyBand, s.UnitType, s.SensorType, 0, -1).ToString();
            int PRFCount = SensorBeamUtil.SensorBeamType2PRFCount(s.SensorType);
            // The handler is detached while the list and value are replaced, so PRF_Change does
            // not treat them as a user edit. A beam type with four PRF sets offers 0 to 3.
            PRFSetID.SelectionChanged -= PRFSetID_SelectionChanged;
            List<int> srcList = new List<int>(PRFCount);
            for (int i = 0; i < PRFCount; ++i)
                srcList.Add(i);

            PRFSetID.ItemsSource = srcList;
            PRFSetID.SelectedValue = s.PRFSetID;
            PRFSetID.SelectionChanged += PRFSetID_SelectionChanged;

            // Carrier frequency of band, beam and unit, shown in GHz with three decimals.
            FrequencyValue.Content = SensorFrequencyUtil.Frequency(s.FrequencyBand, s.SensorType, s.UnitType).ToString("F3") + " [GHz]";

            updateFrequencyFieldsStyle(s);
        }

        private void updateFrequencyFields(SensorSettings s)
        {
            InitFBSelection(s);
            setFrequencyFields(s);
            try
            {
                // DBMFillOnly makes the call below only refresh the checkbox and radio states.
                // Automatic mode is checked for sensors without user settings and always in super
                // easy mode.
                DBMFillOnly = true;
                cbxAuto.IsChecked = !s.UserSettings || !IsAllowedSensorConfig;
                RadioButton_Checked(cbxAuto, null);

                // The radio buttons are finally set from the stored dBm, whatever
                // RadioButton_Checked chose before.
                rb13dBm.IsChecked = !UnitItem.IsHighPower(s.DBM);
                rb20dBm.IsChecked = !rb13dBm.IsChecked;
            }
            finally
            {
                DBMFillOnly = false;
            }
        }

        private void updateFrequencyFieldsStyle(SensorSettings s)
        {
            // Manually chosen band and PRF are shown in bold.
            FrequencyBand.FontWeight = s.UserFB ? FontWeights.Bold : FontWeights.Normal;
            PRFSetID.FontWeight = s.UserPRF ? FontWeights.Bold : FontWeights.Normal;
        }

        private void fillButtons(SensorSettings s)
        {
            LoadBtn.BottomRowText = s.HMIName;
            ApplyBtn.BottomRowText = s.HMIName;
            // Load and Apply need the sensor stored in the TISF and active. The placeholder's key
            // is the next free key, so it never qualifies.
            LoadBtn.IsEnabled = Master.settings.TISF.Sensors.ContainsKey(s.Key) && s.IsActive;
            ApplyBtn.IsEnabled = LoadBtn.IsEnabled;
        }

        #endregion

        #region Tool Relevant

        private void UpdateTWButtons()
        {
            // Only the tool wizard shows Load and Apply. The all-sensor buttons need at least two
            // sensors, the single ones at least one, and the separator follows the single buttons.
            if (!isToolWizard)
                return;

            Visibility visibility = Visibility.Collapsed;
            if (1 < Master.settings.TISF.Sensors.Count)
                visibility = Visibility.Visible;
            LoadAllBtn.Visibility = visibility;
            ApplyAllBtn.Visibility = visibility;

            visibility = Visibility.Collapsed;
            if (0 < Master.settings.TISF.Sensors.Count)
                visibility = Visibility.Visible;
            LoadBtn.Visibility = visibility;
            ApplyBtn.Visibility = visibility;

            TWSeparator.Visibility = visibility;
        }

        private void UpdateTWButtonsState()
        {
            if (!isToolWizard || (null == Master) || (null == Master.contextIW))
                return;

            // Apply buttons are emphasised when GetChanges reports unequal settings, locally for
            // the selected sensor and globally for all sensors. Outside the tool wizard nothing
            // happens.
            CompareTISFResult localResult, globalResult;
            Master.contextIW.GetChanges(selectedSensor, out localResult, out globalResult);

            ApplyBtn.Emphasized = !localResult.AreAllSettingsEqual;
            ApplyAllBtn.Emphasized = !globalResult.AreAllSettingsEqual;
        }

        /// <summary>
        /// Updates hmi control for adding new sensors
        /// </summary>
        private void UpdateAddControl()
        {
            // Tool wizard buttons are refreshed even when no add proxy exists.
            UpdateTWButtons();
            // handle addition at all
            if (null == AddSensorCtrl)
                return;

            // update state
            if (tisf.Sensors.Count < TMEMControl.Settings.MaxSensorNumber)
            {
                // Below the maximum the proxy is registered once; the Contains check prevents a
                // second registration. At the maximum it is detached and removed.
                if (!TMEMControl.HMIControls.Contains(AddSensorCtrl))
                {
                    TMEMControl.HMIControls.Add(AddSensorCtrl);
                    AddSensorCtrl.initDX3D(TMEMControl);
                }
            }
            else
            {
                AddSensorCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(AddSensorCtrl);
            }
        }

        /// <summary>
        /// Updatet die Visibilty der Auto Button 
        /// </summary>
        private void UpdateCheckButtons()
        {
            Visibility visibility = Visibility.Collapsed;
            // The auto and check frequency buttons need at least two active sensors. With no TISF
            // the lifted comparison null > 1 is false, so they stay hidden.
            if (tisf?.ActiveSensors.Count() > 1)
                visibility = Visibility.Visible;

            btnAutoFreq.Visibility = visibility;
            btnCheckFreq.Visibility = visibility;
        }
        #endregion

        private string getStringOfAction(ActionUtil.Action a)
        {
            // Maps a set verdict to a message. SetFreq and unlisted values give an empty string.
            switch (a)
            {
                case ActionUtil.Action.NotAllowed:
                    return strInvalidConfiguration;

                case ActionUtil.Action.Ok:
                    return Properties.Resources.str_CheckConfigForSensorsSuccessful;

                case ActionUtil.Action.SetFreq:
                    break;

                case ActionUtil.Action.ClearAll:
                case ActionUtil.Action.SetAll:
                    return strSpecificConfigNecessary;
            }

            return string.Empty;
        }
        #region Commit Undo / Redo Events
        private void CommitChange(CompareTISFResult change, string UndoRedoInfo)
        {
            // The undo record belongs to the selected stored sensor, or to null when the
            // placeholder is selected.
            CommitChange(tisf.validSensorKey(selectedSensor) ? tisf.Sensors[selectedSensor] : null, change, UndoRedoInfo);
        }

        private void CommitChange(SensorSettings s, CompareTISFResult change, string UndoRedoInfo)
        {
            // Each commit also refreshes the tool wizard button emphasis and the lane assignment.
            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
            UpdateTWButtonsState();
            Master.UpdateLaneAssignment(null, null);
        }
        #endregion


        #region Input checks

        /// <summary>
        /// Check distance to origin for a sensor
        /// </summary>
        /// <param name="s">sensor</param>
        private void CheckDistance(SensorSettings s)
        {
            // Only sensors that use global coordinates get a distance check. A sensor at X 30 and
            // Y 40 lies 50 from the origin and is flagged only when the configured maximum is
            // below 50.
            if (s != null && DeviceProxyUtil.UseGlobalCoordinates(s))
            {
                // Any earlier status text is cleared first.
                setStatusInfo(string.Empty);

                // Entfernung zum Origin pr√ºfen
                if (Math.Sqrt(Math.Pow(s.Position.X, 2) + Math.Pow(s.Position.Y, 2)) > Master.settings.MaxSensorDistanceFromOrigin)
                    setStatusInfo(string.Format(Properties.Resources.errStr_DistanceTooFar, s.HMIName));
            }
        }

        /// <summary>
        /// Set content of status info
        /// </summary>
        /// <param name="text">conten</param>
        private void setStatusInfo(string text)
        {
            // Invoke if necessary
            if (!StatusInfo.Dispatcher.CheckAccess())
            {
                // Calls from other threads are posted to the UI thread without waiting and end
                // here.
                StatusInfo.Dispatcher.BeginInvoke((Action<string>)setStatusInfo, new[] { text });
                return;
            }

            StatusInfo.Content = text;
        }

        /// <summary>
        /// Update BatchBackgroundWorker Info
        /// </summary>
        /// <param name="text"></param>
        private void addBGWInfo(string text)
        {
            // Empty text is ignored. Otherwise the text is appended on a new line, unless the box
            // is blank, and everything turns red.
            if (string.IsNullOrEmpty(text))
                return;

            // Invoke if necessary
            if (BGWInfo.Dispatcher.CheckAccess())
            {
                bool emptyText = string.IsNullOrWhiteSpace(BGWInfo.Text);
                BGWInfo.Visibility = Visibility.Visible;
                BGWInfo.Text = BGWInfo.Text + (!emptyText ? Environment.NewLine : string.Empty) + text;
                BGWInfo.Foreground = Brushes.Red;
                return;
            }

            // Calls from other threads are posted to the UI thread and repeated there.
            BGWInfo.Dispatcher.BeginInvoke((Action<string>)addBGWInfo, new[] { text });
        }

        /// <summary>
        /// Update BatchBackgroundWorker Info
        /// </summary>
        /// <param name="text"></param>
        private void setBGWInfo(string text)
        {
            // Invoke if necessary
            if (BGWInfo.Dispatcher.CheckAccess())
            {
                // The same text again changes nothing. Empty text hides the box and resets it to
                // black; any other text shows it in red.
                if (BGWInfo.Text.Equals(text))
                    return;

                bool emptyText = string.IsNullOrEmpty(text);
                BGWInfo.Visibility = emptyText ? Visibility.Collapsed : Visibility.Visible;
                BGWInfo.Text = text;
                BGWInfo.Foreground = emptyText ? Brushes.Black : Brushes.Red;
                return;
            }

            BGWInfo.Dispatcher.BeginInvoke((Action<string>)setBGWInfo, new[] { text });
        }

        /// <summary>
        /// Reset infomation provided
        /// </summary>
        private void resetBGWInfo()
        {
            // Does nothing while BGWInfo is not assigned.
            if (BGWInfo != null)
                setBGWInfo(string.Empty);
        }
        #endregion

        #region Hookups

        private void IWSensors_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete on the wizard window removes the selected sensor. RemoveSensor ignores the
            // placeholder.
            if (e.Key == Key.Delete)
                RemoveSensor(selectedSensor);
        }

        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            resetBGWInfo();
            RemoveSensor(selectedSensor);
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            resetBGWInfo();
            // The add button adds only while the placeholder is selected.
            if (selectedSensor == newSensor.Key)
                AddSensor(newSensor);
        }

        private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            resetBGWInfo();
            // A selection without an item is ignored.
            if (Selector.SelectedItem == null)
                return;

            var setting = Selector.SelectedItem as SensorSettings;
            Select(setting?.Key ?? -1);
            CheckPossibleInterferenceInfo(setting);
        }

        private void BeamSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            resetBGWInfo();
            // Without a selected beam, the unit combo is hidden.
            if (BeamSelector.SelectedItem == null)
            {
                cbUnitType.Visibility = Visibility.Collapsed;
                return;
            }

            SensorBeamTypes type = (BeamSelector.SelectedItem as SensorHMIType).beam;
            List<UnitType> units = Brand.UnitTypesOfBeam(type);
            // The unit combo shows only when it offers more than one entry and the new beam
            // supports more than one unit type.
            cbUnitType.Visibility = (cbUnitType.Items.Count > 1) && (units.Count > 1) ? Visibility.Visible : Visibility.Collapsed;

            // Placeholder branch. The same reference beam changes nothing. Otherwise power is
            // adapted to the new beam, and elevation and height take the beam's defaults, which
            // are shown at once.
            if (selectedSensor == newSensor.Key)
            {
                if (SensorBeamUtil.ReferenceBeamType(newSensor.SensorType) == type)
                    return;

                AdjustPowerSettings(newSensor, newSensor.UnitType, type);
                newSensor.SensorType = type;

                newSensor.Elevation = SensorBeamUtil.getDefElevation(type);
                EASlider.Value = newSensor.Elevation;
                newSensor.Position = new Point3D(newSensor.Position.X, newSensor.Position.Y, SensorBeamUtil.getDefMountingHeight(newSensor.SensorType));
                HSlider.Value = newSensor.Position.Z;

                UnitType unit = checkGetValidUnitType(newSensor);
                // -1 means no unit type supports the beam, and the current unit type is then kept.
                // A real change resets band and power to the region defaults and clears the manual
                // band and PRF flags.
                if (unit != newSensor.UnitType && unit >= 0)
                {
                    newSensor.UnitType = unit;
                    setUnitSelector(unit, type);
                    newSensor.UserPRF = newSensor.UserFB = false;
                    UnitItem unitItem = SensorFrequencyUtil.getDefParameter(newSensor.UnitItem, Master.RegionRestrictions());
                    newSensor.FrequencyBand = unitItem.FB;
                    newSensor.DBM = unitItem.DBM;
                    updateFrequencyFields(newSensor);
                }

                // Then the band chosen in WaveForm is checked again and power is adapted once
                // more. If automatic assignment changed anything, the frequency fields are
                // refilled.
                AdjustUpdateFrequencyBand(newSensor);
                AdjustPowerSettings(newSensor, newSensor.UnitType, type);
                if (assignValidFBAuto(newSensor, null, false))
                    fillFrequencyDetails(newSensor);
            }
            else if (tisf.validSensorKey(selectedSensor))
            {
                // Branch for stored sensors, read through Master.settings.TISF. The steps match
                // the placeholder branch, but a unit change also asks for a full rebuild and uses
                // the sensor's own restrictions and firmware configuration.
                SensorSettings oldS = Master.settings.TISF.Sensors[selectedSensor];
                if (SensorBeamUtil.ReferenceBeamType(oldS.SensorType) == type)
                    return;

                AdjustPowerSettings(oldS, oldS.UnitType, type);
                oldS.SensorType = type;

                UnitType unit = checkGetValidUnitType(oldS);
                if (unit != oldS.UnitType && unit >= 0)
                {
                    needTotalUpdate = true;
                    oldS.UnitType = unit;
                    setUnitSelector(unit, type);
                    oldS.UserPRF = oldS.UserFB = false;
                    UnitItem unitItem = SensorFrequencyUtil.getDefParameter(oldS.UnitItem, Master.RegionRestrictions(oldS), Master.getSensorConfiguration(oldS));
                    oldS.FrequencyBand = unitItem.FB;
                    oldS.DBM = unitItem.DBM;
                    updateFrequencyFields(oldS);
                }

                AdjustUpdateFrequencyBand(oldS);
                AdjustPowerSettings(oldS, oldS.UnitType, type);
                if (assignValidFBAuto(oldS, null, false))
                    fillFrequencyDetails(oldS);

                // Update mounting height for camera
                float elevation = SensorBeamUtil.getDefElevation(oldS.SensorType);
                float mheight = SensorBeamUtil.getDefMountingHeight(oldS.SensorType);

                // The beam defaults are written with internalDisplayChange set, so the final
                // slider handlers do not commit them separately; the single commit below covers
                // the beam change.
                internalDisplayChange = true;

                oldS.Elevation = elevation;
                EASlider.Value = elevation;
                oldS.Position = new Point3D(oldS.Position.X, oldS.Position.Y, mheight);
                HSlider.Value = oldS.Position.Z;

                internalDisplayChange = false;

                // Resyncs the sensor with a shape rebuild so the new beam is drawn.
                EnsureSensorShape(selectedSensor);
                TMEMControl.Invalidate();

                // The undo text names the new beam type through SensorHMIType's ToString.
                CommitChange(new CompareTISFResult { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + new SensorHMIType { beam = oldS.SensorType }.ToString());
            }
        }

        private void OncbUnitTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored in super easy mode, where the combo is hidden.
            if (!IsAllowedSensorConfig)
                return;

            resetBGWInfo();
            if (cbUnitType.SelectedItem == null)
                return;

            UnitType type = (UnitType)cbUnitType.SelectedItem;
            Unit unit = Unit.getUnit(type);

            // The placeholder only takes the new unit type. A stored sensor also asks for a full
            // rebuild on leave and gets an undo record named after the unit type.
            if (selectedSensor == newSensor.Key)
            {
                if (newSensor.UnitType == type)
                    return;

                newSensor.UnitType = type;
            }
            else if (Master.settings.TISF.validSensorKey(selectedSensor))
            {
                SensorSettings oldS = Master.settings.TISF.Sensors[selectedSensor];
                if (oldS.UnitType == (UnitType)cbUnitType.SelectedItem)
                    return;

                oldS.UnitType = type;
                needTotalUpdate = true;

                CommitChange(new CompareTISFResult { HasEqualSensors = false }, oldS.UnitType.ToString());
            }
        }

        private void WaveForm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while updateFBFields sets the selection itself.
            if (WaveFormFillOnly)
                return;

            FBItem selected = WaveForm.SelectedItem as FBItem;
            SensorSettings s = Selector.SelectedItem as SensorSettings;
            if ((selected == null) || (s == null))
                return;

            resetBGWInfo();
            // Despite its name, FBOld holds the band the user just chose. Choosing the current
            // band does nothing.
            int FBOld = selected.FrequencyBand;
            if (FBOld == s.FrequencyBand)
                return;

            try
            {
                // forceTakeOver is true, so the band may be taken even if other sensors use it.
                AdjustFrequencyBand(s, FBOld, true);
            }
            finally
            {
                // UserFB marks a manual choice only if the chosen band was kept. A fallback to
                // another band clears it.
                s.UserFB = FBOld == s.FrequencyBand;
            }
        }

        private void OnHeigthSliderValueChangedIntermediate(object sender, RoutedEventArgs e)
        {
            // Runs while the slider moves. Stored sensors are synced without a shape rebuild and
            // without an undo record; the final handler below does both.
            double z = HSlider.Value;

            if (selectedSensor == newSensor.Key)
            {
                newSensor.Position = new Point3D(newSensor.Position.X, newSensor.Position.Y, z);
            }
            else if (tisf.validSensorKey(selectedSensor))
            {
                Point3D pos = tisf.Sensors[selectedSensor].Position;
                tisf.Sensors[selectedSensor].Position = new Point3D(pos.X, pos.Y, z);
                TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, selectedSensor, false);
                TMEMControl.Invalidate();
            }
        }

        private void OnHeigthSliderValueChanged(object sender, RoutedEventArgs e)
        {
            // Final height change. The placeholder only stores Z; a stored sensor is synced with a
            // shape rebuild and committed once, unless code set the value.
            resetBGWInfo();
            double z = HSlider.Value;

            if (selectedSensor == newSensor.Key)
            {
                newSensor.Position = new Point3D(newSensor.Position.X, newSensor.Position.Y, z);
            }
            else if (tisf.validSensorKey(selectedSensor))
            {
                if (internalDisplayChange)
                    return;

                Point3D pos = tisf.Sensors[selectedSensor].Position;
                tisf.Sensors[selectedSensor].Position = new Point3D(pos.X, pos.Y, z);
                TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, selectedSensor, true);
                TMEMControl.Invalidate();

                // The undo text gives the height in the global length unit.
                CommitChange(new CompareTISFResult { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Height + " " + UnitFormatProvider.lengthHeightConverter.ConvertToString(tisf.Sensors[selectedSensor].Position.Z) + " " + UnitConvert.lengthHeightConverter.UnitText);
            }
        }

        private void OnElevationSliderValueChangedIntermediate(object sender, RoutedEventArgs e)
        {
            // Intermediate elevation change during a drag, synced without a shape rebuild and not
            // committed.
            double elevation = EASlider.Value;

            if (selectedSensor == newSensor.Key)
            {
                newSensor.Elevation = (float)elevation;
            }
            else if (tisf.validSensorKey(selectedSensor))
            {
                tisf.Sensors[selectedSensor].Elevation = (float)elevation;
                TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, selectedSensor, false);
                TMEMControl.Invalidate();
            }
        }

        private void OnElevationSliderValueChanged(object sender, RoutedEventArgs e)
        {
            resetBGWInfo();
            // Final elevation change, mirroring the final height handler: full sync and one undo
            // record with the elevation to one decimal.
            double elevation = EASlider.Value;

            if (selectedSensor == newSensor.Key)
            {
                newSensor.Elevation = (float)elevation;
            }
            else if (tisf.validSensorKey(selectedSensor))
            {
                if (internalDisplayChange)
                    return;

                tisf.Sensors[selectedSensor].Elevation = (float)elevation;
                TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, selectedSensor, true);
                TMEMControl.Invalidate();

                CommitChange(new CompareTISFResult { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Elevation + " " + tisf.Sensors[selectedSensor].Elevation.ToString("F1") + SmartFrame.Util.HMIUnitConverter.angleConverterDeg.UnitText);
            }
        }

        private void SensorName_TextChanged(object sender, TextChangedEventArgs e)
        {
            resetBGWInfo();
            SensorSettings s = Selector.SelectedItem as SensorSettings;
            if (s == null)
                return;

            // Surrounding blanks are ignored, so "Sensor 1 " counts as the same name as "Sensor
            // 1".
            String newName = SensorName.Text.Trim();
            hasSensorNameChanged = !s.HMIName.Equals(newName);
            if (hasSensorNameChanged)
            {
                s.HMIName = newName;
                fillButtons(s);

                // The renderer label is redrawn at once, before the change is committed.
                TMEMControl.sensorRenderer.Invalidate(s);
            }
        }

        private void SensorName_Change()
        {
            // Only stored sensors are committed. The flag is cleared in both cases.
            if (hasSensorNameChanged && tisf.validSensorKey(selectedSensor))
            {
                CommitChange(new CompareTISFResult(), SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Name + " " + tisf.Sensors[selectedSensor]);
            }
            hasSensorNameChanged = false;
        }

        private void SensorName_LostFocus(object sender, RoutedEventArgs e)
        {
            SensorName_Change();
        }

        private void SensorName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return is marked handled so it is not processed further.
                e.Handled = true;
                SensorName_Change();
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (inDBMButton)
                return;

            try
            {
                inDBMButton = true;

                resetBGWInfo();
                // Without a selection nothing happens. finally still clears the guard.
                SensorSettings s = Selector.SelectedItem as SensorSettings;
                if (s == null)
                    return;

                int sensorConfig = Master.getSensorConfiguration(s);
                List<string> restrictions = Master.RegionRestrictions(s);

                // Automatic checkbox branch. Unchecked means user settings. Each power radio
                // button is enabled only when bands exist for that power, and 20 dBm stays checked
                // only for a high-power sensor with that button enabled.
                if (sender.Equals(cbxAuto))
                {
                    s.UserSettings = !(bool)cbxAuto.IsChecked;
                    IEnumerable<UnitItem> lFBs = SensorFrequencyUtil.getFBFullPower(restrictions, s.UnitItem, sensorConfig);
                    rb20dBm.IsEnabled = lFBs == null ? false : lFBs.Any();
                    lFBs = SensorFrequencyUtil.getFBLowPower(restrictions, s.UnitItem, sensorConfig);
                    rb13dBm.IsEnabled = lFBs == null ? false : lFBs.Any();
                    rb20dBm.IsChecked = UnitItem.IsHighPower(s.DBM) && rb20dBm.IsEnabled;
                    rb13dBm.IsChecked = !rb20dBm.IsChecked;

                    // Switching a possibly interfering sensor to automatic reassigns its bands,
                    // overriding manual flags, then refreshes the fields and reports the change.
                    // finally redraws the beam when power class or band shape changed.
                    if (!DBMFillOnly && !s.UserSettings && CheckPossibleInterference(s))
                    {
                        int oldFB = s.FrequencyBand;
                        bool oldHighPower = UnitItem.IsHighPower(s.DBM);
                        try
                        {
                            if (assignValidFBAuto(s, null, true))
                            {
                                //Update Frequencybandassingment immediately
                                setFrequencyFields(s);
                                CheckPossibleInterferenceInfo(s);
                                addBGWInfo(string.Format(Properties.Resources.str_ChangedParameterForSensors, s.HMIName));
                            }
                            else
                                CheckPossibleInterferenceInfo(s);
                        }
                        finally
                        {
                            updateBeamShape(s, oldHighPower != UnitItem.IsHighPower(s.DBM), oldFB);
                        }

                    }
                }
                else if (!DBMFillOnly)
                {
                    // Radio branch: 20 for the rb20dBm button, otherwise 13.
                    int newDBM = sender.Equals(rb20dBm) ? 20 : 13;
                    int FBOld = s.FrequencyBand;
                    // setSensorDBM returns whether dBm changed and the band before the call.
                    // Comparing that band with the current one reveals a band move, for example to
                    // band 3 when 20 dBm is not allowed on the old 24 GHz band.
                    Tuple<bool, int> change = setSensorDBM(s, newDBM);
                    bool FBChanged = s.FrequencyBand != change.Item2;
                    // Manual flags only accumulate here; a power or band change forced by the
                    // radio buttons marks them as manual.
                    s.UserDBM |= change.Item1;
                    s.UserFB |= FBChanged;

                    // A power change refreshes all frequency fields; a band change alone refreshes
                    // only the band selection.
                    if (change.Item1)
                        updateFrequencyFields(s);
                    else if (FBChanged)
                        updateFBFields(s);
                    if (FBChanged)
                        addBGWInfo(string.Format(Properties.Resources.wrn_FBchangedDueToDBM, FBOld, s.FrequencyBand));

                    updateBeamShape(s, change.Item1, change.Item2);
                }
            }
            catch { }
            finally
            {
                inDBMButton = false;
            }
        }

        private Tuple<bool, int> setSensorDBM(SensorSettings s, int DBM)
        {
            // Applies a requested dBm and moves the band if the power needs it. Returns whether
            // dBm changed and the band before the call; the caller compares that band with the
            // current one.
            List<string> restrictions = Master.RegionRestrictions(s);
            int sensorConfig = Master.getSensorConfiguration(s);
            bool change = false;
            int newDBM = DBM;
            int newFB = s.FrequencyBand;
            int newPRF = s.PRFSetID;
            int oldFB = s.FrequencyBand;

            // High power on a band without full power: in the 24 GHz region, band 3 is used if it
            // allows full power; otherwise the request falls back to 13 dBm.
            if (UnitItem.IsHighPower(newDBM))
            {
                if (!SensorFrequencyUtil.AllowedFullPower(s.FrequencyBand, restrictions, s.UnitItem, sensorConfig))
                {
                    if (SensorFrequencyUtil.FrequencyBandRegion.Band24GHz == SensorFrequencyUtil.getFrequencyBandRegion(s.SensorType) &&
                        SensorFrequencyUtil.AllowedFullPower(3, restrictions, s.UnitItem, sensorConfig))
                    {
                        newFB = 3;
                    }
                    else
                        newDBM = 13;
                }
            }
            else if (s.UnitType == UnitType.Classic_3455 &&
                SensorFrequencyUtil.FrequencyBandRegion.Band24GHz == SensorFrequencyUtil.getFrequencyBandRegion(s.SensorType) &&
                s.FrequencyBand == 3)
            {
                // Low power on a Classic_3455 unit in the 24 GHz region moves the sensor from band
                // 3 to band 2.
                newFB = 2;
            }

            // At low power on a band that is not allowed, the first allowed entry supplies band
            // and PRF. If none exists, the sensor stays untouched and the result is (false, old
            // band).
            if (!UnitItem.IsHighPower(newDBM) && !SensorFrequencyUtil.Allowed(newFB, restrictions, s.UnitItem, sensorConfig))
            {
                List<UnitItem> lFBs = SensorFrequencyUtil.getFB(restrictions, s.UnitItem, sensorConfig).ToList();

                if (lFBs.Count == 0) return new Tuple<bool, int>(change, oldFB);

                newFB = lFBs[0].FB;
                newPRF = lFBs[0].PRF;
            }

            // change compares with the stored dBm, so asking for the current power reports no
            // change.
            change = newDBM != s.DBM;
            // The PRF set is copied only together with a band move.
            if (newFB != s.FrequencyBand)
            {
                s.FrequencyBand = newFB;
                s.PRFSetID = newPRF;
            }

            if (change)
                s.DBM = newDBM;

            updateBeamShape(s, change, oldFB);
            return new Tuple<bool, int>(change, oldFB);
        }

        /// <summary>
        /// Rebuilds the beam only on a power change or when SensorFrequencyUtil says the band move
        /// changes its shape.
        /// </summary>
        private void updateBeamShape(SensorSettings s, bool changedDBM, int oldFB)
        {
            if (!changedDBM &&
                !SensorFrequencyUtil.ForcesShapeChange(s.UnitType, s.SensorType, s.FrequencyBand, oldFB))
                return;

            EnsureSensorShape(s.Key);
        }

        private void change_Angle()
        {
            resetBGWInfo();

            SensorSettings cS = Selector.SelectedItem as SensorSettings;
            if (cS == null)
                return;

            // Unparsable text keeps the current angle. Angles that differ by less than 0.01° are
            // stored and synced but not committed: 30.004 after 30.0 updates the view without an
            // undo record.
            float angleChanged = HMIConverter.getFloat(Angle.Text, cS.Angle);
            // value changed?
            bool commit = Math.Abs(cS.Angle - angleChanged) >= 0.01;

            // update TISF
            cS.Angle = angleChanged;
            TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, cS.Key, false);

            // update HMI
            fillAngle(cS);
            // The redraw comes before the interference check.
            TMEMControl.Invalidate();

            // Bei einem negativen Winkel kann es zu Verdeckungen
            // bzw. R√ºckstreuungen kommen, weshalb dies gepr√ºft wird
            CheckPossibleInterferenceInfo(cS);

            // commit change, if any
            if (commit && tisf.validSensorKey(selectedSensor))
                CommitChange(new CompareTISFResult { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Azimuth + " " + tisf.Sensors[selectedSensor].Azimuth.ToString("F1") + SmartFrame.Util.HMIUnitConverter.angleConverterDeg.UnitText);
        }

        private void Angle_LostFocus(object sender, RoutedEventArgs e)
        {
            // Angle edits take effect on focus loss or Return.
            change_Angle();
        }

        private void Angle_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                change_Angle();
            }
        }

        private void xyCoord(double x, double y, SensorSettings s)
        {
            resetBGWInfo();

            if (s == null)
                return;

            // Moves smaller than 0.3 on both axes are applied but not committed: X 10.0 to 10.2
            // updates silently, 10.0 to 10.5 creates an undo record.
            bool commit = Math.Abs(s.Position.X - x) > 0.3 || Math.Abs(s.Position.Y - y) > 0.3;
            s.Position = new Point3D(x, y, s.Position.Z);

            // Latitude and longitude always follow the new XY position through MapTrafo.
            PointLatLng pos = MapTrafo.WorldToGeo(new Point(x, y));
            s.SensorLatitude = pos.Lat;
            s.SensorLongitude = pos.Lng;

            fillPosition(s);

            // The placeholder is not in the TISF, so only stored sensors are synced into the
            // renderer.
            if (selectedSensor != newSensor.Key)
                TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, s.Key, false);

            TMEMControl.Invalidate();

            if (commit && tisf.validSensorKey(selectedSensor))
                CommitChange(new CompareTISFResult { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Position + " (" + tisf.Sensors[selectedSensor].Position.X.ToString("F1") + ":" + tisf.Sensors[selectedSensor].Position.Y.ToString("F1") + ")" + SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitTextEmbraced);
        }

        private void XYCoord_CoordinateChanged(object sender, EventArgs e)
        {
            // Applies the control's coordinates to the item selected in Selector.
            xyCoord(XYCoord.X, XYCoord.Y, Selector.SelectedItem as SensorSettings);
        }

        private bool PRF_Change(SensorSettings s, string newPRF)
        {
            resetBGWInfo();
            if (s == null)
                return false;

            // Unparsable input keeps the current PRF set, and then nothing changes.
            int PRF = HMIConverter.getInt(newPRF, s.PRFSetID);
            if (PRF == s.PRFSetID)
                return false;

            try
            {
                // forceTakeOver is true, so the PRF set may be taken even if other sensors use the
                // same band.
                AdjustPRF(s, PRF, true);
            }
            finally
            {
                // UserPRF marks a manual choice only if the requested set was kept.
                s.UserPRF = PRF == s.PRFSetID;
            }

            return true;
        }

        private void PRFSetID_SelectionChanged(object sender, RoutedEventArgs e)
        {
            SensorSettings s = Selector.SelectedItem as SensorSettings;
            // AddedItems[0] is the newly selected PRF number, passed on as text.
            string PRF = ((e as SelectionChangedEventArgs).AddedItems[0]).ToString();

            // commit change, if any
            if ((s != null) && PRF_Change(s, PRF))
                s.UserPRF = true;
        }

        private void OnCheckConfiguration(object sender, RoutedEventArgs e)
        {
            // An empty check result is reported as success.
            string configCheck = CheckConfiguration();
            setBGWInfo(string.IsNullOrEmpty(configCheck) ? Properties.Resources.str_CheckConfigForSensorsSuccessful : configCheck);
        }
        #endregion

        private void Box_Expanded(object sender, RoutedEventArgs e)
        {
            // Ignored while the master expands wizard content. Otherwise expanding one box
            // collapses the other.
            if (Master.ExpandingWizardContent)
                return;

            resetBGWInfo();
            if ((sender == (object)PositionBox) && (null != (object)SensorDetails))
                SensorDetails.IsExpanded = false;

            if ((sender == (object)SensorDetails) && (null != (object)PositionBox))
                PositionBox.IsExpanded = false;
        }

        private void Activ_Toggled(object sender, RoutedEventArgs e)
        {
            resetBGWInfo();
            // Beam visibility is a display setting of the renderer; the placeholder is ignored and
            // nothing is committed.
            if (!tisf.validSensorKey(selectedSensor))
                return;

            SensorSettings oldSensor = tisf.Sensors[selectedSensor];
            TMEMControl.Settings.SetSensorBeamVisible(oldSensor.SensorNr, (bool)ActiveState.IsChecked);
            TMEMControl.Invalidate();
        }

        #region Event Handlers
        private void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unit types for the auto-detect server are refreshed even before the TMEMControl
            // check.
            if (e.IsProperty(nameof(Master.settings.EnableUseTMIBv3)))
            {
                AutoDetectServerControl.UpdateSupportedUnitTypes(Master);
            }

            // After Dispose, TMEMControl is null and nothing else runs.
            if (null == (object)TMEMControl)
                return;

            // current is the selected stored sensor or the placeholder.
            SensorSettings current = tisf.validSensorKey(selectedSensor) ? tisf.Sensors[selectedSensor] : newSensor;
            if (e.PropertyName.Equals("GlobalLengthUnit"))
            {// re-init heigth slider on change
                // A unit change re-initialises the height slider with its unchanged value, then
                // renews the unit label and refills the panel in the new unit.
                SliderWithPrefix.OnValuePropertyChanged(HSlider, new DependencyPropertyChangedEventArgs(SliderWithPrefix.ValueProperty,
                    current.Position.Z, current.Position.Z));
                HSlider.Unit = UnitConvert.lengthHeightConverter.UnitTextEmbraced;
                fillData();
            }
            else if (e.PropertyName.Equals("SensorBeamVisible"))
            {// re-init if visibility changes
                ActiveState.IsChecked = TMEMControl.Settings.isSensorBeamVisible(current.SensorNr);
            }
            else if (e.PropertyName.Equals("TISFSettings"))
            {
                // A replaced TISF rebuilds the list and keeps the current key when it still
                // exists.
                fillExistingSensors(selectedSensor);
            }
            else if (e.PropertyName.Equals("UnitType"))
            {
                // Re-InitHWProxies for changed sensors
                if (tisf.validSensorKey(current.Key))
                {
                    // Device proxies are reset and rebuilt only for a stored sensor.
                    Master.ResetDeviceProxies(current.Key);
                    Master.InitHWProxies(current.Key);
                }
                updateFrequencyFieldsStyle(current);
                setStatusInfo(string.Empty);

                CheckDistance(current);

                // A TMIB connection that the new unit type cannot use is dropped.
                UpdateValidAssignment(current);
            }
            else if (e.PropertyName.Equals("UserPRF") || e.PropertyName.Equals("UserFB") ||
                e.PropertyName.Equals("UserDBM") || e.PropertyName.Equals("UserSettings"))
            {
                updateFrequencyFieldsStyle(current);
            }
            else if (e.PropertyName.Equals("MinSensorElevationAngle"))
            {
                // Limit changes in the settings are clamped the same way as on entry.
                MinElevationAngle = Math.Max(Convert.ToInt32(Master.settings.MinSensorElevationAngle), -90);
            }
            else if (e.PropertyName.Equals("MaxSensorElevationAngle"))
            {
                MaxElevationAngle = Math.Min(Convert.ToInt32(Master.settings.MaxSensorElevationAngle), 90);
            }

            // Firmware changes count only when they come from the current sensor object.
            // Dispatcher.Invoke blocks the raising thread until the UI thread has adjusted beam
            // list and band.
            if (current.Equals(sender) && e.PropertyName.Equals("FWConfiguration"))
                Dispatcher.Invoke(() => AdjustUpdateFrequencyBandFWConfig(current));
        }

        /// <summary>
        /// Checks Valid Sensor TMIB Assignment
        /// </summary>
        private bool UpdateValidAssignment(SensorSettings s)
        {
            // Returns false when the sensor is not stored, is not connected to a valid TMIB, or
            // that TMIB can still connect its unit type.
            if (!tisf.validSensorKey(s?.Key ?? -1) || !tisf.validTMIBKey(s.TMIB))
                return false;

            TMIBSettings tmib = tisf.TMIBs[s.TMIB];
            
            if (tmib.canConnectUnit(s.UnitType, Master.GetDeviceProxy(tmib.Key), Master.GetDeviceProxy(s.Key)))
                return false;

            // The connection is dropped on both sides: on the sensor and in the TMIB's sensor
            // list.
            s.TMIB = -1;
            tmib.Sensors.Remove(s.Key);

            // After a 100 ms pause on a separate thread the warning is appended. addBGWInfo
            // marshals it to the UI thread, and this call returns true without waiting.
            new Thread(() =>
            {
                Thread.Sleep(100);
                addBGWInfo(string.Format(Properties.Resources.wrn_InvalidTMIBConnectionLoosed, s.HMIName, tmib.HMIName));
            }).Start();

            return true;
        }
        #endregion Event Handlers

        private void MakeOrigin_Click(object sender, RoutedEventArgs e)
        {
            if (!tisf.validSensorKey(selectedSensor))
                return;

            SensorSettings sensor = tisf.Sensors[selectedSensor];
            // Shifts the coordinate system so the selected sensor's 2D position becomes the
            // origin, then resets auxiliary rendering, commits and shows the sensor's position in
            // the new system.
            tisf.AdjustCoordinateSystem(TMEMControl, sensor.Position2D);
            TMEMControl.resetAuxRendering();
            this.CommitChange(new CompareTISFResult { HasEqualSensors = false }, Properties.Resources.commit_ChangeOfOrigin);
            this.fillPosition(tisf.Sensors[selectedSensor]);
        }

        #region On User Unterstuetzung

        private void OnContextHelp(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from showing help are swallowed.
                ShowHelp.DoShowHelp();
            }
            catch { }
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            // The never-show-again box controls whether help appears on later visits.
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        private void ShowHelp_ActionHook(object sender, EventArgs e)
        {
            (Root as Wizard).Topmost = false;
        }

        private void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e)
        {
            // A missing file gives a message with its name; any other error gives the exception's
            // own message.
            string messageText = (e.GetException() as System.IO.FileNotFoundException != null)
                               ? string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, (e.GetException() as System.IO.FileNotFoundException).FileName)
                               : e.GetException().Message;

            ErrorManager.Instance.HandleError(messageText, SwitchLevel.Error);
        }


        #endregion

        #region Auto Button Wizard

        private bool getWizardButtonState()
        {
            // canFinalize and canCancel follow this flag. Starting auto detection clears it, and
            // cancelling or the end of RefreshAfterAutoDetection sets it again.
            return wizardButtonEnabled;
        }

        private void DisableWizardButtons()
        {
            wizardButtonEnabled = false;
        }

        private void EnableWizardButtons()
        {
            wizardButtonEnabled = true;
        }
        #endregion

        #region BeamType support

        /// <summary>
        /// Returns the highest valid unittype on a BeamType change.
        /// Otherwise returns (UnitType)(-1)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private UnitType checkGetValidUnitType(SensorSettings s)
        {
            // Keeps the current unit type if it supports the beam and is listed for it. Otherwise
            // returns the first listed type that supports the beam, or -1 when none does.
            Unit u = Unit.getUnit(s.UnitType);
            List<UnitType> units = Brand.UnitTypesOfBeam(s.SensorType);
            if (u.validBeamType(s.SensorType) && units.Contains(s.UnitType))
                return s.UnitType;

            foreach (var id in units)
            {
                if (Unit.getUnit(id).validBeamType(s.SensorType))
                    return id;
            }

            return (UnitType)(-1);
        }

        private void AdjustPowerSettings(SensorSettings s, UnitType uType, SensorBeamTypes sbType)
        {
            // Starts from the beam's default dBm. Beams other than the two 76 GHz types fall back
            // to 13 when full power is not allowed on the current band for the new beam and unit
            // type.
            int newDBM = SensorFrequencyUtil.getDefDBM(sbType, Master.getSensorConfiguration(s));
            if (SensorBeamTypes.Standard_76 != sbType && SensorBeamTypes.Extended_76 != sbType &&
                !SensorFrequencyUtil.AllowedFullPower(s.FrequencyBand, Master.RegionRestrictions(s), new UnitItem { UnitType = uType, Type = sbType }, Master.getSensorConfiguration(s)))
                newDBM = 13;

            // The result goes through setSensorDBM, so the band may move too. The fields and beam
            // are then refreshed according to what changed.
            Tuple<bool, int> dbmChange = setSensorDBM(s, newDBM);
            if (dbmChange.Item1)
                updateFrequencyFields(s);
            else if (s.FrequencyBand != dbmChange.Item2)
                updateFBFields(s);
            updateBeamShape(s, dbmChange.Item1, dbmChange.Item2);
        }
        #endregion

        #region Update Local Beam to TISF

        private void UpdateSensorChangedLocation(SensorSettings s)
        {
            fillAngle(s);
            fillPosition(s);
            TISFSettings.SynchronizeSensor(TMEMControl, tisf, s.Key, false);
            // The batch helper is told about the new position of this sensor.
            Master.tisfBatchHelper.UpdateSensorPosition(s.Key);

            // Zones whose measurement line belongs to a trigger or statistic of this sensor are
            // redrawn, since they depend on its position.
            foreach (TriggerSettings tset in tisf.Trigger.Values)
            {
                if (s.Key == tset.Sensor  && tisf.validZoneKey(tset.MeasLine))
                {
                    TMEMControl.zonesRenderer.Invalidate(tisf.Zones[tset.MeasLine]);
                }
            }
            foreach (StatisticsSettings zset in tisf.Statistics.Values)
            {
                if (s.Key == zset.Sensor && tisf.validZoneKey(zset.MeasLine))
                {
                    TMEMControl.zonesRenderer.Invalidate(tisf.Zones[zset.MeasLine]);
                }
            }
            TMEMControl.Invalidate();

            CheckPossibleInterferenceInfo(s);
        }

        private void EnsureSensorShape(int sKey)
        {
            // Full sync with shape rebuild, then a reset of all beam rendering.
            TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, sKey, true);
            TMEMControl.ForceSensorBeamRenderingReset();
        }

        #endregion

        #region Load / Apply

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            // The all-sensor button takes every active sensor; the single button takes the
            // selected one if it is active.
            SensorSettings[] sensors = GetSensorsForBatch(sender == (object)ApplyAllBtn);
            if ((sensors == null) || !sensors.Any())
                return;

            // Relays are adjusted and devices collected before the sensor data are reset.
            foreach (SensorSettings s in sensors)
                TMEMControl.getSensorData(s.Key)?.adjustRelaysToConnection(tisf);

            object[] devices = tisf.GetDevicesForSensors(sensors);
            foreach (SensorSettings s in sensors)
                TMEMControl.resetSensorData(s.Key);

            // The background worker runs these steps in order, from hardware version check to
            // debug deactivation, on the collected devices.
            BGWArguments args = new BGWArguments(new BGWDelegate[]
                {
                    TISFBatchHelper.EnsureHWVersionBGW,
                    TISFBatchHelper.LoadComHubIDFillBGW,
                    TISFBatchHelper.LoadComHubIDGetBGW,
                    TISFBatchHelper.ApplySensorPositionBGW,
                    TISFBatchHelper.LoadCheckSensorFixedParametersBGW,
                    TISFBatchHelper.ApplySensorSettingsBGW,
                    TISFBatchHelper.ApplyTMIBSettingsBGW,
                    TISFBatchHelper.DeactivateDebugBGW
                }, new BGWDelegateArguments(devices));
            // OWCApplyBGW reports the result, and the final batch saves the parameters into the
            // sensors.
            args.OnWorkCompleted = OWCApplyBGW;
            args.OnFinalBatch = Master.tisfBatchHelper.SaveParameterToSensorBGW;
            args.Owner = Root as Window;
            // The progress dialog is placed by getPlaceholder.
            args.DlgPosition = getPlaceholder();
            args.FunctionsInfo = new string[]
                {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.str_QueryTMIB,
                    Properties.Resources.str_QueryTMIB,
                    Properties.Resources.IWRelays_bgwApply_0
                };
            // Start percentages for the progress display of the steps.
            args.FunctionsStartPercentage = new int[] { 2, 5, 6, 7, 10, 12, 80, 92, 97 };
            Master.BBGW.Run(args);
        }

        private void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            // An empty Result means success. Only then does the tool wizard record each sensor as
            // applied, marked to raise no undo event.
            if (isToolWizard && string.IsNullOrWhiteSpace(Result))
            {
                foreach (SensorSettings s in Context.Sensors)
                    Master.contextIW.CommitChange(s, (CompareTISFResult)null, "#noUndoRedoEvent");
            }

            // The button refresh runs on the UI thread through Dispatcher.Invoke.
            Dispatcher.Invoke(new Action(UpdateTWButtonsState));
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }

        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            SensorSettings[] sensors = GetSensorsForBatch(sender == (object)LoadAllBtn);
            if ((sensors == null) || (sensors.Length == 0))
                return;

            // Earlier load results are cleared before the new load.
            TMEMControl.resetSensorLoadData();
            // Hardware version check and prefill run as steps, and the final batch reads the
            // values.
            BGWArguments args = new BGWArguments(new BGWDelegate[]
                {
                    TISFBatchHelper.EnsureHWVersionBGW,
                    LoadSensorPositionSettingsPreFillBGW
                }, new BGWDelegateArguments(sensors));
            args.OnWorkCompleted = OWCLoadBGW;
            args.OnFinalBatch = LoadSensorPositionSettingsGetBGW;
            args.Owner = Root as Window;
            args.DlgPosition = getPlaceholder();
            args.FunctionsInfo = new string[]
                {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.IWRelays_bgwLoad_0
                };
            args.FunctionsStartPercentage = new int[] { 2, 5, 90, 95 };
            Master.BBGW.Run(args);
        }

        private static string LoadSensorPositionSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            // A missing context counts as success. The helper is switched to position update mode
            // for every position flag, and position output and frequency prefill start for each
            // sensor.
            if (Context == null)
                return string.Empty;

            List<SensorSettings> sensors = Context.Sensors;
            try
            {
                Master.tisfBatchHelper.DoUpdateSensorPosition = true;
                Master.tisfBatchHelper.SensorPostionsToHandle = TISFBatchHelper.SensorPostionsFlags.All;
                foreach (SensorSettings s in sensors)
                {
                    Master.tisfBatchHelper.startSensorPositionOutput(s.Key);
                    Master.tisfBatchHelper.loadSensorFrequencySettings_PreFill(s.Key);
                }
            }
            catch (Exception ex)
            {
                // An exception message becomes the step result, which the worker treats as
                // failure.
                return ex.Message;
            }

            return string.Empty;
        }

        private string LoadSensorPositionSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;

            List<SensorSettings> sensors = Context.Sensors;
            foreach (SensorSettings s in sensors)
            {
                // Reads the position and frequency values. In the tool wizard each sensor is also
                // recorded as changed, without an undo event.
                Master.tisfBatchHelper.loadSensorPositionSettings_GetValues(s.Key);
                Master.tisfBatchHelper.loadSensorFrequencySettings_GetValue(s.Key);
                if (isToolWizard)
                    Master.contextIW.CommitChange(s, new CompareTISFResult { HasEqualSensors = false }, "#noUndoRedoEvent");
            }

            // Switches the helper back out of position update mode.
            Master.tisfBatchHelper.DoUpdateSensorPosition = false;
            Master.tisfBatchHelper.SensorPostionsToHandle = TISFBatchHelper.SensorPostionsFlags.All;

            // The panel refresh and the undo text are built on the UI thread. One COMMIT event
            // then covers the whole load.
            Dispatcher.Invoke(new Action(fillData));
            string undoInfo = Dispatcher.Invoke(new Func<List<SensorSettings>, string>(getUndoInfo), sensors) as string;
            Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, undoInfo);
            return string.Empty;
        }

        private string getUndoInfo(List<SensorSettings> sList)
        {
            // With more than one sensor, the all-sensor button's label names the target; otherwise
            // the single button's label does.
            return LoadBtn.TopRowText + " " + (1 < sList.Count ? LoadAllBtn.BottomRowText : LoadBtn.BottomRowText);
        }

        private void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        private SensorSettings[] GetSensorsForBatch(bool all)
        {
            // Inactive sensors are never included. null means nothing to do, for example when the
            // placeholder or an inactive sensor is selected.
            if (all)
                return Master.settings.TISF.Sensors.Values.Where(a => a.IsActive).ToArray();

            SensorSettings selected = Selector.SelectedItem as SensorSettings;
            if ((selected != null) && selected.IsActive)
                return new SensorSettings[] { selected };

            return null;
        }

        private Rect getPlaceholder()
        {
            // Anchored 183 px from the left and 35 px above the bottom, nearly full width and 83
            // high: an 800 by 600 page gives origin (183, 565) and size 792 by 83.
            return new Rect(new Point(183, ActualHeight - 35), new Size(ActualWidth - 8, 83));
        }

        #endregion

        #region Auto detection

        private void OnApplyDetectedValues(object sender, RoutedEventArgs e)
        {
            // Applies the detected values and returns to the default layout.
            DeviceManager.ApplyDetectedValues();
            PageMode = SensorPageMode.Default;
        }

        private void OnCancelDetectedValues(object sender, RoutedEventArgs e)
        {
            DeviceManager.DiscardDetectedValues();
            PageMode = SensorPageMode.Default;
        }

        private void OnStartAutoDetectClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mode switches first and the finish and cancel buttons of the wizard are
                // disabled. Then discovery is forced and the device manager starts cycling
                // devices. Both progress events are subscribed here and unsubscribed in
                // DeinitAutoDetect.
                PageMode = SensorPageMode.AutoDetect;
                DisableWizardButtons();
                (Root as Wizard).updateButtons();

                tisf.ForceDiscovery = true;
                DeviceManager.Init(false);
                DeviceManager.DoCycleComDevices = true;
                DeviceManager.Start(2000);
                DeviceManager.ConnectionChanged.ProgressChanged += ConnectionChanged_ProgressChanged;
                DeviceManager.ValidationResult.ProgressChanged += ValidationResult_ProgressChanged;

                // The panel is bound to the live detected and planned collections.
                AutoDetectControl.DetectedSensors = DeviceManager.DetectedSensors;
                AutoDetectControl.DetectedTMIBs = DeviceManager.DetectedTMIBs;
                AutoDetectControl.Sensors = tisf.Sensors;
                AutoDetectControl.TMIBs = tisf.TMIBs;
                AutoDetectControl.ErrorMessage = string.Empty;
                AutoDetectControl.IsDetectionComplete = false;

                // The communication helper switches to automatic connection detection, and the COM
                // setup shows its status and allows manual port selection.
                Master.communicationHelper.AutoDetectConnections = true;
                AutoDetectControl.ComSetup.UpdateAvailable(Master.communicationHelper.COMPorts);
                AutoDetectControl.ComSetup.ComHelper = Master.communicationHelper;
                AutoDetectControl.ComSetup.ComHelper.AutoDetectStatus = string.Empty;
                AutoDetectControl.ComSetup.ComHelper.AdjustUsedHWSuspension();
                AutoDetectControl.ComSetup.AllowManualSelection = true;
                AutoDetectControl.ComSetup.AllowManualAutoSwitch = false;
                AutoDetectControl.ComSetup.DontShowMinimalisticView = true;
                AutoDetectControl.ComSetup.ShowAutoDetectStatus = true;
                AutoDetectControl.IsDetectionComplete = false;

                // The detected servers are shown in the server panel.
                AutoDetecServerControl.ServerEntries = DeviceManager.Servers;
                DeviceManager.InitServerEntries();
            }
            catch (Exception ex)
            {
                // Any failure is only logged.
                LogManager.Instance.AddLogEntry("OnStartAutoDetectClicked() failed!\n" + ex.Message, SwitchLevel.Error, null, false);
            }
        }

        private void ValidationResult_ProgressChanged(object sender, AutoDetectValidatorResult e)
        {
            // Detection is complete when nothing is incomplete, at least one detected sensor or
            // TMIB is marked for planning, and no key conflicts exist; one TMIB alone is enough.
            AutoDetectControl.IsDetectionComplete = !e.HasIncompleteDetection
                && (DeviceManager.DetectedSensors.Values.Count(a => a.UseForPlanning) + DeviceManager.DetectedTMIBs.Values.Count(a => a.UseForPlanning) > 0)
                && !DeviceManager.CheckAssignedSensorKeysForConflicts();

            // The message combines the unsupported-features text with the key conflict error.
            StringBuilder message = new StringBuilder();
            ParseUtil.AppendLineIfNotEmpty(message, e.HasUnsupportedFeaturesMessage);
            if (DeviceManager.CheckAssignedSensorKeysForConflicts())
                message.AppendLine(Properties.Resources.errInvalidKeyAssignment);

            AutoDetectControl.ErrorMessage = message.ToString();
        }

        private void OnFinishAutoDetectionClicked(object sender, RoutedEventArgs e)
        {
            // With conflicting keys, an error is shown and the page stays in auto-detect mode.
            if (DeviceManager.CheckAssignedSensorKeysForConflicts())
            {
                ErrorManager.Error(Properties.Resources.errInvalidKeyAssignment);
                return;
            }

            // Detected devices are applied, the session is closed, the list is rebuilt from the
            // lowest key and all sensors are updated. A background refresh follows.
            DeviceManager.ApplyDetectedDevices();
            DeinitAutoDetect();
            fillExistingSensors(-1);
            UpdateCheckButtons();
            Master.updateSensors(true, true);
            TMEMControl.Invalidate();

            // Warns when some sensors stayed inactive.
            if (tisf.ActiveSensors.Count() < tisf.Sensors.Values.Count)
                setBGWInfo(Properties.Resources.wrn_IWSensor_InactiveSensors);

            new Thread(RefreshAfterAutoDetection).Start();
        }

        /// <summary>
        /// Ensures the hardware proxies of the detected sensors and refreshes the page afterwards
        /// </summary>
        private void RefreshAfterAutoDetection()
        {
            // Waits one second, then makes up to three passes: EnsureHWProxies on the UI thread
            // returns the keys that still have no proxy, and the lambda writes that list back into
            // invalid, which the loop condition reads. 500 ms separate the passes.
            Thread.Sleep(1000);
            ICollection<int> invalid = tisf.Sensors.Keys.Where(k => tisf.Sensors[k].IsActive).ToList();

            for (int i = 0; i < 3 && invalid.Count > 0; ++i)
            {
                // Stops early once the page is disposed.
                if (Master == null)
                    return;

                try
                {
                    Dispatcher.Invoke(() => invalid = Master.EnsureHWProxies(invalid));
                    Thread.Sleep(500);
                }
                catch
                {
                    return;
                }
            }

            // Every UI step of the final refresh goes through the Dispatcher, since this runs on a
            // worker thread.
            Dispatcher.Invoke(new Action(fillData));
            Dispatcher.Invoke(() => TMEMControl.Invalidate());
            EnableWizardButtons();
            Dispatcher.Invoke(() => (Root as Wizard).updateButtons());
        }

        private void OnCancelAutoDetectionClicked(object sender, RoutedEventArgs e)
        {
            // Cancelling closes the session and enables the wizard buttons again.
            DeinitAutoDetect();
            EnableWizardButtons();
            (Root as Wizard).updateButtons();
        }

        private void DeinitAutoDetect()
        {
            // Undoes OnStartAutoDetectClicked: discovery off, no automatic device creation, cancel
            // and deinit the manager, drop subscriptions and bindings, default layout and the UDP
            // device reinitialised.
            Master.settings.TISF.ForceDiscovery = false;
            DeviceManager.AutoCreateDevices = false;
            DeviceManager.Cancel();
            DeviceManager.DeInit();
            DeviceManager.ConnectionChanged.ProgressChanged -= ConnectionChanged_ProgressChanged;
            DeviceManager.ValidationResult.ProgressChanged -= ValidationResult_ProgressChanged;

            AutoDetectControl.ComSetup.ComHelper = null;
            AutoDetectControl.DetectedSensors = null;
            AutoDetectControl.DetectedTMIBs = null;
            AutoDetectControl.Sensors = null;
            AutoDetectControl.TMIBs = null;
            AutoDetecServerControl.ServerEntries = null;

            PageMode = SensorPageMode.Default;
            Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
        }

        private void ConnectionChanged_ProgressChanged(object sender, Tuple<DetectedSensor, DetectedTMIB, bool> e)
        {
            // The panel filter is refreshed only while no keys conflict.
            if (!DeviceManager.CheckAssignedSensorKeysForConflicts())
                AutoDetectControl.RefreshFilter();
        }

        private void OnApplyServer(object sender, RoutedEventArgs e)
        {
            // Collects the distinct device types needed by the server entries and reinitialises
            // each of them once.
            List<CommunicationHelper.DeviceType> deviceTypes = new List<CommunicationHelper.DeviceType>();
            foreach (ServerEntry entry in AutoDetecServerControl.ServerEntries)
            {
                if (UnitType.SMS_Ethernet == entry.UnitType && !deviceTypes.Contains(CommunicationHelper.DeviceType.ETHERNET))
                    deviceTypes.Add(CommunicationHelper.DeviceType.ETHERNET);
                else if (UnitType.REST == entry.UnitType && !deviceTypes.Contains(CommunicationHelper.DeviceType.REST))
                    deviceTypes.Add(CommunicationHelper.DeviceType.REST);
                else if (!deviceTypes.Contains(CommunicationHelper.DeviceType.UDP_ETHERNET))
                    deviceTypes.Add(CommunicationHelper.DeviceType.UDP_ETHERNET);
            }

            foreach (CommunicationHelper.DeviceType deviceType in deviceTypes)
                Master.communicationHelper.reinitDevice(deviceType);
        }

        #endregion

        #region	FB Management
        private void InitFBSelection(SensorSettings s)
        {
            List<string> restrictions = Master.RegionRestrictions(s);
            int sensorConfig = Master.getSensorConfiguration(s);
            // Builds the band list from the bands allowed for the sensor's unit item, region and
            // firmware.
            List<UnitItem> c = SensorFrequencyUtil.getFB(restrictions, s.UnitItem, sensorConfig).ToList();

            // Keeps one PRF per band. The first entry for a band removes later entries with the
            // same band and a different PRF: (0,0),(0,1),(1,0) becomes (0,0),(1,0).
            for (int id = 0; id < c.Count - 1; id++)
                c.RemoveAll(t => t.FB == c[id].FB && t.PRF != c[id].PRF);

            // Sorted by band number for display.
            c = c.OrderBy(o => o.FB).ToList();

            FBSelection.Clear();
            for (int id = 0; id < c.Count; id++)
            {
                UnitItem u = c[id];
                // FB is the display number for this unit, beam and sensor ID; FrequencyBand is the
                // value stored in the sensor.
                FBItem fbItem = new FBItem
                {
                    FrequencyBand = u.FB,
                    FB = SensorFrequencyUtil.FI(u.FB, u.UnitType, u.Type, s.SensorID)
                };

                // The frequency range of the entry replaces the defaults.
                Tuple<double, double> minmax = SensorFrequencyUtil.MinMaxFrequency(u);
                fbItem.MinFrequency = minmax.Item1;
                fbItem.MaxFrequency = minmax.Item2;

                FBSelection.Add(fbItem);
            }

            WaveForm.Items.Refresh();
            updateFBFields(s);
            // The band combo is usable only with more than one choice.
            WaveForm.IsEnabled = (1 < WaveForm.Items.Count);
        }

        /// <summary>
        /// One entry of the band combo: the stored band number, its display number and its
        /// frequency range.
        /// </summary>
        public class FBItem
        {
            public int FrequencyBand { get; set; }
            public int FB { get; set; }
            /// <summary>
            /// These defaults stay only on the initial item of FBSelection; every item built by
            /// InitFBSelection gets its own range.
            /// </summary>
            public double MinFrequency { get; set; } = 24.050;
            public double MaxFrequency { get; set; } = 24.225;
        }

        /// <summary>
        /// Starts with one default item so WaveForm has an entry before the first InitFBSelection;
        /// Clear removes it.
        /// </summary>
        public ObservableCollection<FBItem> FBSelection { get; set; } = new ObservableCollection<FBItem>() { new FBItem() };

        private void updateFBFields(SensorSettings s)
        {
            try
            {
                // The guard keeps the selection change from being handled as a user choice. The
                // matching band is selected, otherwise the first entry.
                WaveFormFillOnly = true;
                for (int i = 0; i < FBSelection.Count; i++)
                {
                    if (FBSelection[i].FrequencyBand == s.FrequencyBand)
                    {
                        WaveForm.SelectedIndex = i;
                        return;
                    }
                }
                WaveForm.SelectedIndex = 0;
            }
            catch { }
            finally
            {
                // finally also runs after the return above, so the guard is cleared and the fields
                // redrawn in every case.
                WaveFormFillOnly = false;
                setFrequencyFields(s);
            }
        }

        private int getSelectedFB(SensorSettings s)
        {
            FBItem item = WaveForm.SelectedItem as FBItem;
            // Takes the band selected in WaveForm, otherwise the sensor's band, and 2 when there
            // is neither.
            return null != item ? item.FrequencyBand : (s?.FrequencyBand ?? 2);
        }

        private void AdjustUpdateFrequencyBandFWConfig(SensorSettings s)
        {
            if (s == null)
                return;

            // After a firmware change the beam list is refiltered and the band checked again
            // without forcing.
            reinitBeamSelector(s);
            int FBOld = getSelectedFB(s);
            AdjustFrequencyBand(s, FBOld, false);
            if (FBOld != s.FrequencyBand)
            {
                // A changed band is reported with its old and new number.
                setBGWInfo(string.Format(Properties.Resources.wrn_InvalidFBchanged, FBOld, s.FrequencyBand));
            }
            else
            {
                // An unchanged band that is not the first allowed band for the firmware produces a
                // hint naming both bands.
                List<string> restrictions = new List<string>();
                Master.AddRegionRestrictions(restrictions, s);
                UnitItem ut = s.UnitItem;
                List<UnitItem> c = SensorFrequencyUtil.getFB(restrictions, ut, Master.getSensorConfiguration(s)).ToList();
                if (c.Any() && c[0].FB != FBOld)
                    setBGWInfo(string.Format(Properties.Resources.wrn_FBNotEqualDefaultForFW, FBOld, c[0].FB));
            }
        }

        private void AdjustUpdateFrequencyBand(SensorSettings s)
        {
            // Checks the band selected in WaveForm again, without forcing.
            AdjustFrequencyBand(s, getSelectedFB(s));
        }

        /// <summary>
        /// Adjust FrequencyBand if no better PRF is available
        /// </summary>
        /// <param name="s"></param>
        /// <param name="fb"></param>
        /// <param name="forceTakeOver"></param>
        private void AdjustFrequencyBand(SensorSettings s, int fb, bool forceTakeOver = false)
        {
            // Note that oldFB holds the requested band, not the sensor's previous one.
            List<string> restrictions = Master.RegionRestrictions(s);
            int FWConfigID = Master.getSensorConfiguration(s);
            UnitItem oldParams = s.UnitItem;
            int oldDBM = s.DBM;
            int oldFB = fb;

            try
            {
                // Candidates are the bands allowed for the sensor. Without force, bands used by
                // other sensors are filtered out; then only entries of the requested band remain.
                List<UnitItem> FBss = SensorFrequencyUtil.getFB(restrictions, oldParams, FWConfigID).ToList();
                if (!forceTakeOver)
                    SensorSettings.adjustForFreeFB(tisf.Sensors.Values, s, FBss);
                FBss.RemoveAll(t => t.FB != fb);

                // Fall back
                if (SensorFrequencyUtil.FrequencyBandRegion.Band24GHz == SensorFrequencyUtil.getFrequencyBandRegion(oldParams.Type))
                {
                    // In the 24 GHz region, asking for band 3 switches to high power when the set
                    // allows full power there; asking for bands 0 to 2 while on band 3 switches to
                    // low power.
                    switch (fb)
                    {
                        case 3:
                            if (AllowedFullPowerInSet(fb, restrictions, oldParams, FWConfigID))
                            {
                                oldParams.PowerSelector = s.PowerSelector = DBMSelection.HighPower;
                                updateFrequencyFields(s);
                            }
                            break;

                        case 0:
                        case 1:
                        case 2:
                            if (s.FrequencyBand == 3)
                            {
                                oldParams.PowerSelector = s.PowerSelector = DBMSelection.LowPower;
                                updateFrequencyFields(s);
                                break;
                            }
                            break;
                    }
                }

                // If no candidate fits, the requested band is set directly and assignValidFB
                // searches a valid setting, overriding manual flags. Success returns, with finally
                // still running; failure restores the previous band.
                if (!SetAndCheckFB(s, FBss, FWConfigID, forceTakeOver))
                {
                    var fbo = s.FrequencyBand;
                    s.FrequencyBand = fb;
                    if (assignValidFB(s, true, true))
                        return;

                    s.FrequencyBand = fbo;
                    fb = fbo;
                }

                // With the 20 dBm radio checked, high power stays if the set allows it. Otherwise
                // automatic power, or FCC with more than two active sensors, sets power by the
                // band region. Either way the method returns.
                if (rb20dBm.IsChecked == true)
                {
                    if (UnitItem.IsHighPower(s.DBM) && AllowedFullPowerInSet(fb, restrictions, oldParams, FWConfigID))
                        s.PowerSelector = DBMSelection.HighPower;
                    else if (!s.UserDBM || SensorFrequencyUtil.isFCC(restrictions) && tisf.ActiveSensors.Count() > 2)
                        s.PowerSelector = SensorFrequencyUtil.IsHighPowerFrequencyBand(SensorFrequencyUtil.getFrequencyBandRegion(oldParams.Type)) ? DBMSelection.HighPower : DBMSelection.LowPower;

                    return;
                }

                // Without 20 dBm checked, power follows the band region.
                s.PowerSelector = SensorFrequencyUtil.IsHighPowerFrequencyBand(SensorFrequencyUtil.getFrequencyBandRegion(oldParams.Type)) ? DBMSelection.HighPower : DBMSelection.LowPower;
            }
            catch { }
            finally
            {
                // dbmChange compares power classes. PRFChange means the requested band was not
                // kept: asking for 3 and ending on 1 warns "3 to 1".
                bool dbmChange = UnitItem.IsHighPower(oldDBM) != UnitItem.IsHighPower(s.DBM);
                bool PRFChange = oldFB != s.FrequencyBand;

                updateFrequencyFields(s);
                updateBeamShape(s, dbmChange, oldFB);

                // Every call records an undo step and rewrites the interference text, then appends
                // any band or power warning.
                CommitChange(new CompareTISFResult { HasEqualSensorFrequencySettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_FrequencyBand);
                setBGWInfo(CheckPossibleInterference(s) ? Properties.Resources.IWSensor_PossibleInterferences : string.Empty);

                if (PRFChange)
                    addBGWInfo(string.Format(Properties.Resources.wrn_InvalidFBchanged, oldFB, s.FrequencyBand));

                if (dbmChange)
                    addBGWInfo(string.Format(Properties.Resources.wrn_DBMchangedDueToFB, SensorBeamUtil.DBMasString(oldDBM), SensorBeamUtil.DBMasString(s.DBM)));
            }
        }

        private void AdjustPRF(SensorSettings s, int PRF, bool forceTakeOver = false)
        {
            List<string> restrictions = Master.RegionRestrictions(s);
            int FWConfigID = Master.getSensorConfiguration(s);
            // Candidates are filtered to the requested PRF set. Without force, bands used by other
            // sensors are removed first.
            List<UnitItem> FBss = SensorFrequencyUtil.getFB(restrictions, s.UnitItem, FWConfigID).ToList();
            if (!forceTakeOver)
                SensorSettings.adjustForFreeFB(tisf.Sensors.Values, s, FBss);
            FBss.RemoveAll(t => t.PRF != PRF);

            bool oldHighPower = UnitItem.IsHighPower(s.DBM);
            int oldFB = s.FrequencyBand;

            try
            {
                // First tries the candidates, forcing the PRF when forceTakeOver is set. If that
                // fails, assignValidFB runs, and a change there ends the method; finally still
                // runs.
                if (SetAndCheckFB(s, FBss, FWConfigID, false, forceTakeOver))
                {
                    // Nothing to do
                }
                else if (assignValidFB(s))
                    return;

                // The 20 dBm branch returns here, so only the path below stores the PRF set,
                // checks interference and commits.
                if (rb20dBm.IsChecked == true)
                {
                    if (UnitItem.IsHighPower(s.DBM) && AllowedFullPowerInSet(s.FrequencyBand, restrictions, s.UnitItem, FWConfigID))
                        s.PowerSelector = DBMSelection.HighPower;
                    else if (!s.UserDBM || SensorFrequencyUtil.isFCC(restrictions) && tisf.ActiveSensors.Count() > 2)
                        s.PowerSelector = SensorFrequencyUtil.IsHighPowerFrequencyBand(SensorFrequencyUtil.getFrequencyBandRegion(s.SensorType)) ? DBMSelection.HighPower : DBMSelection.LowPower;

                    return;
                }
                s.PowerSelector = SensorFrequencyUtil.IsHighPowerFrequencyBand(SensorFrequencyUtil.getFrequencyBandRegion(s.SensorType)) ? DBMSelection.HighPower : DBMSelection.LowPower;

                s.PRFSetID = PRF;
                CheckPossibleInterferenceInfo(s);

                CommitChange(new CompareTISFResult { HasEqualSensorFrequencySettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_FrequencyBand);
            }
            finally
            {
                // Always refreshes fields and beam shape, whatever path was taken.
                updateFrequencyFields(s);
                updateBeamShape(s, oldHighPower != UnitItem.IsHighPower(s.DBM), oldFB);
            }
        }

        private bool assignValidFB(SensorSettings s, bool update = true, bool forceOverManual = false)
        {
            if (s == null)
                return false;

            bool changed = false;
            try
            {
                // Inactive sensors get the first valid or default settings; active ones go through
                // automatic assignment. Exceptions are swallowed, and the fields are refreshed
                // when update is set.
                if (!s.IsActive)
                    changed = assignValidFBFirst(s);
                else
                    changed = assignValidFBAuto(s, null, forceOverManual);
            }
            catch { }
            finally
            {
                if (update)
                    updateFrequencyFields(s);
            }

            return changed;
        }

        private bool assignDefFB(SensorSettings s, List<string> restrictions = null, int FWConfigID = -1)
        {
            if (restrictions == null)
                restrictions = Master.RegionRestrictions(s);

            // Starts from the defaults for region and firmware. FCC with more than two active
            // sensors caps the power at 13 dBm.
            UnitItem it = SensorFrequencyUtil.getDefParameter(s.UnitItem, restrictions, FWConfigID);
            if (it.isHighPower && SensorFrequencyUtil.isFCC(restrictions) && tisf.ActiveSensors.Count() > 2)
                it.DBM = 13;

            s.DBM = it.DBM;

            // A manual PRF set is kept.
            if (!s.UserPRF)
                s.PRFSetID = it.PRF; ;

            // A band move clears the manual band flag.
            if (s.FrequencyBand != it.FB)
                s.UserFB = false;

            s.FrequencyBand = it.FB;
            // Low power is marked as a manual power choice. The method always reports a change.
            s.UserDBM = !UnitItem.IsHighPower(s.DBM);
            return true;
        }
        
        private bool assignValidFBFirst(SensorSettings s, List<string> restrictions = null)
        {
            if (restrictions == null)
                restrictions = Master.RegionRestrictions(s);

            int FWConfigID = Master.getSensorConfiguration(s);
            // Valid settings within the set are kept and the method returns false. Otherwise
            // defaults are applied and it returns true.
            return tisf.ValidFrequencySettingsInSet(s.UnitItem, restrictions, s.SensorID, FWConfigID) ? false : assignDefFB(s, restrictions, FWConfigID);
        }

        /// <summary>
        /// Returns true when a band or PRF was assigned. others are the sensors to avoid; by
        /// default every other active sensor.
        /// </summary>
        private bool assignValidFBAuto(SensorSettings s, ICollection<SensorSettings> others = null, bool forceOverManual = false)
        {
            if (s == null)
                return false;

            List<string> restrictions = Master.RegionRestrictions(s);
            if (!s.IsActive)
                return assignValidFBFirst(s, restrictions);

            // A sensor with manual power, PRF and band is left alone unless forced.
            if (!forceOverManual && s.UserDBM && s.UserPRF && s.UserFB)
                return false;

            var sList = others;
            if (others == null)
                sList = tisf.Sensors.Values.Where(sI => sI.IsActive && sI.Key != s.Key).ToList();

            int FWConfigID = Master.getSensorConfiguration(s);
            var FBss = SensorFrequencyUtil.getFBFullPower(restrictions, s.UnitItem, FWConfigID).ToList();

            // only one at fcc possible
            if (SensorFrequencyUtil.isFCC(restrictions) && tisf.ActiveSensors.Count() > 2 &&
                UnitItem.IsHighPower(s.DBM))
            {
                // FCC with more than two active sensors at high power: power follows the band
                // region and band 3 moves to 2.
                s.PowerSelector = SensorFrequencyUtil.IsHighPowerFrequencyBand(SensorFrequencyUtil.getFrequencyBandRegion(s.SensorType)) ? DBMSelection.HighPower : DBMSelection.LowPower;
                if (3 == s.FrequencyBand)
                    s.FrequencyBand = 2;
            }

            // High power tries three tiers over the full-power bands: optimal, then good, then
            // free relative to the others. In each tier, if the current setting already fits, the
            // method returns false without a change; otherwise the first fitting candidate is set.
            // The list is fetched again for each tier because each adjust call filters it.
            if (UnitItem.IsHighPower(s.DBM))
            {
                // first check optimal
                if (SensorSettings.adjustForOptimalFB(sList, s, FBss))
                {
                    if (CheckSensorFB(s, FBss))
                        return false;

                    if (SetAndCheckFB(s, FBss, FWConfigID, forceOverManual, forceOverManual))
                        return true;
                }

                // second check feasible
                FBss = SensorFrequencyUtil.getFBFullPower(restrictions, s.UnitItem, FWConfigID).ToList();
                if (SensorSettings.adjustForGoodFB(sList, s, FBss))
                {
                    if (CheckSensorFB(s, FBss))
                        return false;

                    if (SetAndCheckFB(s, FBss, FWConfigID, forceOverManual, forceOverManual))
                        return true;
                }

                // last check free
                FBss = SensorFrequencyUtil.getFBFullPower(restrictions, s.UnitItem, FWConfigID).ToList();
                if (SensorSettings.adjustForFreeFB(sList, s, FBss))
                {
                    if (CheckSensorFB(s, FBss))
                        return false;

                    if (SetAndCheckFB(s, FBss, FWConfigID, forceOverManual, forceOverManual))
                        return true;
                }
            }

            // in 5GHz FrequencyBand no fall back
            if (SensorFrequencyUtil.IsHighPowerFrequencyBand(SensorFrequencyUtil.getFrequencyBandRegion(s.SensorType)))
                return false;

            // at 24 GHz check 24 Dbm
            var FBs = SensorFrequencyUtil.getFB(restrictions, s.UnitItem, FWConfigID).ToList();

            // first check optimal
            if (SensorSettings.adjustForOptimalFB(sList, s, FBs))
            {
                // Regions with a high-power band returned false before this point. For the rest,
                // the same three tiers run over all allowed bands, and success also sets low
                // power.
                if (CheckSensorFB(s, FBs))
                    return false;

                if (SetAndCheckFB(s, FBs, FWConfigID, forceOverManual, forceOverManual))
                {
                    s.PowerSelector = DBMSelection.LowPower;
                    return true;
                }
            }

            // second check feasible
            FBs = SensorFrequencyUtil.getFB(restrictions, s.UnitItem, FWConfigID).ToList();
            // Second tier: bands rated good against the others.
            if (SensorSettings.adjustForGoodFB(sList, s, FBs))
            {
                if (CheckSensorFB(s, FBs))
                    return false;

                if (SetAndCheckFB(s, FBs, FWConfigID, forceOverManual, forceOverManual))
                {
                    s.PowerSelector = DBMSelection.LowPower;
                    return true;
                }
            }

            // last check free
            FBs = SensorFrequencyUtil.getFB(restrictions, s.UnitItem, FWConfigID).ToList();
            // Third tier: bands not used by the others.
            if (SensorSettings.adjustForFreeFB(sList, s, FBs))
            {
                if (CheckSensorFB(s, FBs))
                    return false;

                if (SetAndCheckFB(s, FBs, FWConfigID, forceOverManual, forceOverManual))
                {
                    s.PowerSelector = DBMSelection.LowPower;
                    return true;
                }
            }

            // Still high power with nothing found: the full-power bands are tried again without
            // filtering, unless FCC with more than two active sensors.
            if (UnitItem.IsHighPower(s.DBM))
            {
                // check 20 dBm
                if (!SensorFrequencyUtil.isFCC(restrictions) || tisf.ActiveSensors.Count() <= 2)
                {
                    FBs = SensorFrequencyUtil.getFBFullPower(restrictions, s.UnitItem, FWConfigID).ToList();
                    if (SetAndCheckFB(s, FBs, FWConfigID, forceOverManual, forceOverManual))
                    {
                        s.PowerSelector = DBMSelection.HighPower;
                        return true;
                    }
                }
            }

            // finalize at 24 GHz with 13 dBm
            FBs = SensorFrequencyUtil.getFB(restrictions, s.UnitItem, FWConfigID).ToList();
            // Last resort: any allowed band at low power.
            if (SetAndCheckFB(s, FBs, FWConfigID, forceOverManual, forceOverManual))
            {
                s.PowerSelector = DBMSelection.LowPower;
                return true;
            }

            return false;
        }
        #endregion

        #region Possible interference
        private void CheckPossibleInterferenceInfo(SensorSettings sensor)
        {
            // Nothing is reported for null, which covers the placeholder from Select.
            if (sensor == null)
                return;

            // An unsolvable set is reported instead of any result for a single sensor.
            if (ActionUtil.Action.NotAllowed == IsSensorSetAllowed(getUnitSet(null), Master.RegionRestrictions()))
            {
                setBGWInfo(Properties.Resources.wrn_NotSolvableConfig);
                return;
            }

            setBGWInfo(CheckPossibleInterference(sensor) ? Properties.Resources.IWSensor_PossibleInterferences : string.Empty);
        }

        private bool CheckPossibleInterference(SensorSettings sensor)
        {
            return GetPossibleInterference(sensor) != null;
        }

        private SensorSettings GetPossibleInterference(SensorSettings sensor)
        {
            // Returns null for inactive sensors or when fewer than two sensors exist.
            if (sensor == null || !sensor.IsActive || 2 > tisf.Sensors.Count)
                return null;

            // The list starts with the sensor's own unit item and is narrowed by each other active
            // sensor in turn. The first sensor that empties it is returned: if B keeps it and C
            // removes it, C is the answer.
            List<UnitItem> playground = new List<UnitItem>();
            playground.Add(sensor.UnitItem);

            foreach (var sensorInd in tisf.Sensors.Values)
            {
                if (sensorInd.Key == sensor.Key)
                    continue;

                Angle180180 angle = SensorSettings.getInterferenceAngle(sensorInd, sensor);
                try
                {
                    // The angle is computed first, but inactive sensors are then skipped.
                    // Exceptions for a single sensor are ignored.
                    if (!sensorInd.IsActive)
                        continue;

                    SensorFrequencyUtil.adjustFBListForGood(playground, sensor.UnitItem, sensorInd.UnitItem, angle?.Deg);
                    if (!playground.Any())
                        return sensorInd;
                }
                catch { }
            }
            return null;
        }
        #endregion

        #region FB + DBMowerPower Assignment
        private List<SensorSettings> GetAllPossibleInterference(SensorSettings sensor)
        {
            // Unlike GetPossibleInterference, each pair is tested on its own with a fresh list,
            // and pairs without an interference angle are skipped.
            List<SensorSettings> interfering = new List<SensorSettings>();
            if (sensor == null || !sensor.IsActive)
                return interfering;

            foreach (SensorSettings sensorInd in tisf.Sensors.Values)
            {
                if ((sensorInd.Key == sensor.Key) || !sensorInd.IsActive)
                    continue;

                Angle180180 angle = SensorSettings.getInterferenceAngle(sensorInd, sensor);
                if (null == angle)
                    continue;

                try
                {
                    List<UnitItem> unit = new List<UnitItem>();
                    unit.Add(sensor.UnitItem);
                    SensorFrequencyUtil.adjustFBListForGood(unit, sensor.UnitItem, sensorInd.UnitItem, angle?.Deg);
                    if (!unit.Any())
                        interfering.Add(sensorInd);
                }
                catch { }
            }

            return interfering;
        }

        private bool CheckSensorFB(SensorSettings sensor, ICollection<UnitItem> fbs)
        {
            // True when the sensor's current unit type, reference beam, band and PRF appear among
            // the candidates.
            UnitItem u = sensor.UnitItem;
            foreach (var ut in fbs)
            {
                if (u.UnitType == ut.UnitType &&
                    SensorFrequencyUtil.FrequencySettingsRefType(u.Type) == SensorFrequencyUtil.FrequencySettingsRefType(ut.Type) &&
                    u.FB == ut.FB &&
                    u.PRF == ut.PRF)
                    return true;
            }
            return false;
        }

        private bool SetAndCheckFB(SensorSettings sensor, ICollection<UnitItem> fbs, int FWConfigID, bool forceFB = false, bool forcePRF = false)
        {
            // With manual band and PRF and no force, nothing may change.
            if (!forceFB && sensor.UserFB && !forcePRF && sensor.UserPRF)
                return false;

            UnitItem d = sensor.UnitItem;
            // Takes the first candidate valid for the sensor ID and firmware. Candidates that
            // contradict a manual band or PRF are skipped unless forced: with a manual band 1,
            // (0,0) is skipped and (1,2) applied.
            foreach (var dat in fbs)
            {
                if (SensorFrequencyUtil.ValidFrequence(dat.FB, d, sensor.SensorID, FWConfigID))
                {
                    try
                    {
                        if (!forceFB && sensor.UserFB && (sensor.FrequencyBand != dat.FB) ||
                            !forcePRF && sensor.UserPRF && (sensor.PRFSetID != dat.PRF))
                            continue;

                        sensor.FrequencyBand = dat.FB;
                        sensor.PRFSetID = dat.PRF;
                        return true;
                    }
                    catch { }
                }
            }
            return false;
        }

        private string autoAdjustSensors(SensorSettings sFirst, ICollection<SensorSettings> toConfigure, List<string> Changed, bool forceOverManual)
        {
            try
            {
                // done starts with the first sensor. Each sensor is assigned only against the
                // sensors handled before it, so the order of toConfigure matters.
                List<SensorSettings> done = new List<SensorSettings>() { sFirst };

                foreach (var sensor in toConfigure)
                {
                    if (done.Contains(sensor)) continue;

                    var oldFB = sensor.FrequencyBand;
                    var oldPRF = sensor.PRFSetID;
                    var oldHighPower = UnitItem.IsHighPower(sensor.DBM);
                    try
                    {
                        if (assignValidFBAuto(sensor, done, forceOverManual))
                        {
                            // Each name is recorded once. Flags for changed values are cleared,
                            // and a forced pass also clears UserSettings.
                            if (!Changed.Contains(sensor.HMIName))
                            {
                                if (oldFB != sensor.FrequencyBand)
                                    sensor.UserFB = false;

                                if (oldPRF != sensor.PRFSetID)
                                    sensor.UserPRF = false;

                                if (forceOverManual)
                                    sensor.UserSettings = false;

                                Changed.Add(sensor.HMIName);
                            }
                        }
                    }
                    finally
                    {
                        // The beam is redrawn when power class or band shape changed, even if
                        // assignment threw.
                        updateBeamShape(sensor, oldHighPower != UnitItem.IsHighPower(sensor.DBM), oldFB);
                    }

                    // The sensor counts as done whether or not it changed.
                    done.Add(sensor);
                }
            }
            catch { }

            // The result is the remaining configuration problem text; empty means success.
            return CheckConfiguration();
        }

        /// <summary>
        /// Configurates for sensor based on the first selected sensor.
        /// The rest will be configured independently.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAutoConfiguration(object sender, RoutedEventArgs e)
        {
            // Without sensors there is nothing to configure.
            if (tisf.Sensors.Count == 0)
                return;

            // A set that cannot be solved is refused at once.
            ActionUtil.Action a = IsSensorSetAllowed(getUnitSet(null), Master.RegionRestrictions());
            if (ActionUtil.Action.NotAllowed == a)
            {
                setBGWInfo(Properties.Resources.wrn_NotSolvableConfig);
                return;
            }

            // all okay, nothing to do
            if (string.IsNullOrWhiteSpace(CheckConfiguration()))
            {
                // Nothing to change: success with an empty change list.
                setBGWInfo(string.Format(Properties.Resources.str_ConfigForSensorsSuccessful, string.Empty));
                return;
            }

            SensorSettings selected = Selector.SelectedItem as SensorSettings;
            // Band 2 and low power stand in when nothing is selected. They only decide whether the
            // selected sensor's beam is redrawn.
            int FBOld = selected?.FrequencyBand ?? 2;
            bool dbmOld = UnitItem.IsHighPower(selected?.DBM ?? UnitItem.PowerSelector2DBM(DBMSelection.LowPower));
            List<string> sensorsChanged = new List<string>();
            string info = string.Empty;

            try
            {
                List<SensorSettings> sensors = tisf.ActiveSensors.ToList();

                if (sensors.Any())
                {
                    // The selected sensor, or else the first active one, gets valid or default
                    // settings, is switched to automatic and leaves the list.
                    SensorSettings first = selected != null ? selected : sensors[0];

                    if (assignValidFBFirst(first))
                        sensorsChanged.Add(first.HMIName);

                    first.UserSettings = false;
                    sensors.Remove(first);

                    // Moves the first sensor with a different unit type to the front, unless it is
                    // already first: with first of type A, [A, B, A] becomes [B, A, A].
                    for (int i = 0; i < sensors.Count(); ++i)
                    {
                        if (sensors[i].UnitType == first.UnitType)
                            continue;

                        if (i == 0)
                            break;

                        SensorSettings s = sensors[i];
                        sensors.Remove(s);
                        sensors.Insert(0, s);
                        break;
                    }

                    // A pass that respects manual settings runs first; if problems remain, a
                    // second pass overrides them.
                    info = autoAdjustSensors(first, sensors, sensorsChanged, false);
                    if (!string.IsNullOrWhiteSpace(info))
                        info = autoAdjustSensors(first, sensors, sensorsChanged, true);
                }
            }
            catch { }
            finally
            {
                // finally refreshes the selected sensor, lists the changed names and reports
                // success or the remaining interferences.
                string changes = string.Empty;

                // Adjust display
                if (sensorsChanged.Any())
                {
                    if (selected != null)
                    {
                        updateFrequencyFields(selected);
                        updateBeamShape(selected, dbmOld != UnitItem.IsHighPower(selected.DBM), FBOld);
                    }

                    changes = string.Format(Properties.Resources.str_ChangedParameterForSensors, string.Join(", ", sensorsChanged));
                }

                // Adjust Info
                info = CheckConfiguration();

                if (string.IsNullOrWhiteSpace(info))
                    setBGWInfo(string.Format(Properties.Resources.str_ConfigForSensorsSuccessful, changes));
                else
                    setBGWInfo(string.Format(Properties.Resources.str_ConfigForSensorsInterferences, changes) + "\n" + info);
            }
        }

        private ActionUtil.Action CheckSensorSet(ICollection<SensorSettings> sensors = null)
        {
            // Region restrictions come from the 3D control's settings.
            return IsSensorSetAllowed(getUnitSet(sensors), TMEMControl?.Settings?.RegionRestrictions);
        }

        /// <summary>
        /// FCC restrictions with more than two active sensors refuse full power for the whole set;
        /// otherwise the per-band rule decides.
        /// </summary>
        internal bool AllowedFullPowerInSet(int FB, List<string> restrictions, UnitItem item, int FWConfigID)
        {
            // not in set for FCC
            if ((tisf.ActiveSensors.Count() > 2) && SensorFrequencyUtil.isFCC(restrictions))
                return false;

            // Last check settings
            return SensorFrequencyUtil.AllowedFullPower(FB, restrictions, item, FWConfigID);
        }


        private void CheckSensorSetInfo(ICollection<SensorSettings> sensors = null)
        {
            // SetFreq and SetAll leave the info text as it is.
            switch (IsSensorSetAllowed(getUnitSet(sensors), TMEMControl?.Settings?.RegionRestrictions))
            {
                case ActionUtil.Action.NotAllowed:
                    setBGWInfo(Properties.Resources.wrn_NotSolvableConfig);
                    break;

                case ActionUtil.Action.Ok:
                    resetBGWInfo();
                    break;

                case ActionUtil.Action.SetFreq:
                    break;

                case ActionUtil.Action.ClearAll:
                    setBGWInfo(strSpecificConfigNecessary);
                    break;
            }
        }

        /// <summary>
        /// Executes: Update All FB and DBM 
        /// </summary> 
        /// <param name="forSensors"></param>
        /// <returns></returns>
        private string CheckConfiguration(ICollection<SensorSettings> forSensors = null)
        {
            // Defaults to the active sensors; no TISF gives an empty result.
            if (forSensors == null)
                forSensors = tisf?.ActiveSensors;
            if (forSensors == null)
                return string.Empty;


            List<string> wrongSensor = new List<string>();
            foreach (SensorSettings sensor in forSensors)
            {
                int sensorConfig = Master.getSensorConfiguration(sensor);
                // A sensor is wrong when high power is not allowed for it, when low power is not
                // allowed for it, or, whatever its power, when its frequency is invalid for its
                // sensor ID.
                if ((UnitItem.IsHighPower(sensor.DBM)
                    && !SensorFrequencyUtil.AllowedFullPower(sensor.UnitItem, Master.RegionRestrictions(sensor), sensorConfig))
                    || (!UnitItem.IsHighPower(sensor.DBM)
                    && !SensorFrequencyUtil.AllowedLowPower(sensor.UnitItem, Master.RegionRestrictions(sensor), sensorConfig)
                    || !SensorFrequencyUtil.ValidFrequence(sensor.UnitItem, sensor.SensorID, sensorConfig)))
                    wrongSensor.Add(sensor.HMIName);

            }
            // Stage one names the wrong sensors and stops there.
            if (wrongSensor.Any())
                return strInvalidSensorConfiguration(wrongSensor);

            // Stage two checks whether the set as a whole can be solved.
            if (ActionUtil.Action.NotAllowed == IsSensorSetAllowed(getUnitSet(forSensors), Master.RegionRestrictions()))
                return Properties.Resources.wrn_NotSolvableConfig;

            // Stage three lists interfering pairs once each: earlier sensors are removed, so A <=>
            // B appears but B <=> A does not.
            List<SensorSettings> alreadyChecked = new List<SensorSettings>();
            foreach (SensorSettings sensorInd in forSensors)
            {
                alreadyChecked.Add(sensorInd);
                List<SensorSettings> globalPossibleInterferences = GetAllPossibleInterference(sensorInd);
                globalPossibleInterferences.RemoveAll(t => alreadyChecked.Contains(t));

                if (!globalPossibleInterferences.Any())
                    continue;

                foreach (SensorSettings possibleInterference in globalPossibleInterferences)
                    wrongSensor.Add("\n  " + sensorInd.HMIName + " <=> " + possibleInterference.HMIName);
            }

            if (wrongSensor.Any())
                return strInvalidSensorFBConfiguration(wrongSensor);

            return string.Empty;
        }

        /// <summary>
        /// Other units that one unit faces: strict for facing angles, roughly for roughly facing
        /// ones. A pair can be in both lists.
        /// </summary>
        public class OpposedUnits
        {
            public List<UnitItem> strict = new List<UnitItem>();
            public List<UnitItem> roughly = new List<UnitItem>();
        }

        private IDictionary<UnitItem, OpposedUnits> getUnitSet(ICollection<SensorSettings> sensors = null, int ButOfKey = -1)
        {
            // Maps each active sensor's unit item to the units it faces; ButOfKey excludes one
            // sensor. Unit items that compare equal share one entry, and the later sensor wins in
            // usedIn.
            Dictionary<UnitItem, OpposedUnits> result = new Dictionary<UnitItem, OpposedUnits>();
            var usedIn = new Dictionary<UnitItem, SensorSettings>();

            var sListe = sensors ?? tisf?.ActiveSensors;
            if (null == sListe)
                return result;

            foreach (SensorSettings sensor in sListe)
            {
                if (!sensor.IsActive)
                    continue;

                UnitItem uI = sensor.UnitItem;
                if (ButOfKey == sensor.Key)
                    continue;

                usedIn[uI] = sensor;
                result[uI] = new OpposedUnits();
            }

            if (!result.Any())
                return result;

            // processed makes every unordered pair visited once. Relations are added in both
            // directions, and pairs without an interference angle get none.
            List<UnitItem> processed = new List<UnitItem>();
            UnitItem[] arrSet = result.Keys.ToArray(); //create an array so we don't modify the set in our loop
            foreach (UnitItem uI in arrSet)
            {
                processed.Add(uI);
                SensorSettings s = usedIn[uI];

                foreach (UnitItem uIInd in arrSet)
                {
                    if (processed.Contains(uIInd))
                        continue;

                    Angle180180 angle = SensorSettings.getInterferenceAngle(s, usedIn[uIInd]);
                    if (null == angle)
                        continue;

                    if (SensorFrequencyUtil.IsFacingAngle(angle?.Deg))
                    {
                        result[uI].strict.Add(uIInd);
                        result[uIInd].strict.Add(uI);
                    }
                    if (SensorFrequencyUtil.IsRoughlyFacingAngle(angle?.Deg))
                    {
                        result[uI].roughly.Add(uIInd);
                        result[uIInd].roughly.Add(uI);
                    }
                }
            }
            return result;
        }

        public static ActionUtil.Action IsSensorSetAllowed(IDictionary<UnitItem, OpposedUnits> Units, List<string> Restrictions)
        {
            // A 24 GHz NotAllowed decides at once. A 76 GHz NotAllowed or SetAll wins next. With
            // 76 GHz Ok or SetFreq the 24 GHz result is returned; otherwise the 76 GHz result
            // unless the 24 GHz one is SetAll.
            ActionUtil.Action a24 = IsSensorSetAllowedBand24(getUnitSubSet(Units, SensorFrequencyUtil.FrequencyBandRegion.Band24GHz), Restrictions);
            if (ActionUtil.Action.NotAllowed == a24)
                return a24;

            ActionUtil.Action a76 = IsSensorSetAllowedBand76(getUnitSubSet(Units, SensorFrequencyUtil.FrequencyBandRegion.Band76GHz), Restrictions);
            switch (a76)
            {
                case ActionUtil.Action.NotAllowed:
                case ActionUtil.Action.SetAll:
                    return a76;

                case ActionUtil.Action.Ok:
                case ActionUtil.Action.SetFreq:
                    return a24;
            }

            return ActionUtil.Action.SetAll != a24 ? a76 : a24;
        }

        public static ActionUtil.Action IsSensorSetAllowedBand24(IDictionary<UnitItem, OpposedUnits> Units, List<string> Restrictions)
        {
            // Fewer than two units are always fine.
            int sensorCount = Units?.Count ?? 0;
            if (2 > sensorCount)
                return ActionUtil.Action.Ok;

            // With more than four units, any unit facing more than three others is refused.
            if (4 < sensorCount)
            {
                foreach (var unitEntry in Units.Values)
                {
                    if (unitEntry.strict.Count + unitEntry.roughly.Count > 3)
                        return ActionUtil.Action.NotAllowed;
                }

                // Otherwise every four-unit subset is checked: five units give five subsets, six
                // give fifteen, more give null and are refused. The greatest enum value of the
                // subset results is kept.
                List<IDictionary<UnitItem, OpposedUnits>> Units4 = getUnit4SubSets(Units);
                if (Units4 == null)
                    return ActionUtil.Action.NotAllowed;

                ActionUtil.Action a = ActionUtil.Action.Ok;
                foreach (var UnitInd in Units4)
                {
                    ActionUtil.Action aInd = IsSensorSetAllowedBand24(UnitInd, Restrictions);
                    if (ActionUtil.Action.NotAllowed == aInd)
                        return aInd;

                    if (aInd > a)
                        a = aInd;
                }
                return a;
            }

            // Units are grouped by reference beam type. Old types map to current ones, and
            // anything else goes to Unknown.
            Dictionary<SensorBeamTypes, List<UnitItem>> typed = new Dictionary<SensorBeamTypes, List<UnitItem>>() {
                {SensorBeamTypes.Standard_24, new List<UnitItem>() },
                {SensorBeamTypes.Wide_24, new List<UnitItem>() },
                {SensorBeamTypes.Dynamik_24, new List<UnitItem>() },
                {SensorBeamTypes.Alps_24, new List<UnitItem>() },
                {SensorBeamTypes.WideDynamic_24, new List<UnitItem>() },

                {SensorBeamTypes.FCC_24_76, new List<UnitItem>() },
                {SensorBeamTypes.FCC_Wide_24_76, new List<UnitItem>() },

                // fake nodes
                {SensorBeamTypes.Unknown, new List<UnitItem>() }
            };

            foreach (var u in Units.Keys)
            {
                SensorBeamTypes type = SensorFrequencyUtil.FrequencySettingsRefType(u.Type);

                switch (type)
                {
                    case SensorBeamTypes.Standard_24_Old:
                    case SensorBeamTypes.Extended_24_Old:
                    case SensorBeamTypes.Dynamik_24_Old:
                    case SensorBeamTypes.Alps_24_Old:
                    case SensorBeamTypes.WideDynamic_24_Old:
                        type = SensorBeamTypes.Standard_24;
                        break;

                    case SensorBeamTypes.Wide_24_Old:
                        type = SensorBeamTypes.Wide_24;
                        break;

                    case SensorBeamTypes.FCC_Old:
                        type = SensorBeamTypes.FCC_24_76;
                        break;

                    default:
                        break;
                }

                if (typed.ContainsKey(type))
                    typed[type].Add(u);
                else
                    typed[SensorBeamTypes.Unknown].Add(u);
            }

            // With fewer than three units, or a refusal, this result stands.
            ActionUtil.Action a24ButFCC = IsSensorSetAllowedBand24ButFCC(Units, typed, Restrictions);
            if ((ActionUtil.Action.NotAllowed == a24ButFCC) || (sensorCount < 3))
                return a24ButFCC;

            // handle FCC
            if (SensorFrequencyUtil.isFCC(Restrictions))
            {
                // Under FCC, any high-power unit turns Ok into SetFreq.
                if (Units.Any(u => u.Key.isHighPower))
                {
                    if (ActionUtil.Action.Ok != a24ButFCC)
                        return a24ButFCC;

                    return ActionUtil.Action.SetFreq;
                }
            }
            return a24ButFCC;
        }

        public static ActionUtil.Action IsSensorSetAllowedBand24ButFCC(IDictionary<UnitItem, OpposedUnits> Units, Dictionary<SensorBeamTypes, List<UnitItem>> typesDictionary, List<string> Restrictions)
        {
            int sensorCount = Units?.Count ?? 0;
            if (2 > sensorCount)
                return ActionUtil.Action.Ok;

            // The "TR" restriction refuses more than two units.
            if (Restrictions.Contains("TR") && sensorCount > 2)
                return ActionUtil.Action.NotAllowed;

            UnitItem[] arrSet = Units.Keys.ToArray();
            bool use_2_4GHzOnly = false;

            // use_2_4GHzOnly is true when a single group, Unknown included, holds every unit.
            foreach (var unitEntry in typesDictionary.Values)
            {
                if (unitEntry.Count >= sensorCount)
                {
                    use_2_4GHzOnly = true;
                    break;
                }
            }

            switch (sensorCount)
            {
                // Two units need new frequencies only when they overlap.
                case 2:
                    if (SensorFrequencyUtil.Overlapped(arrSet[0], arrSet[1]))
                        return ActionUtil.Action.SetFreq;
                    return ActionUtil.Action.Ok;

                // Four units from mixed groups are refused when any group holds more than two;
                // then the three-unit checks follow.
                case 4:
                    if (!use_2_4GHzOnly)
                    {
                        foreach (var unitEntry in typesDictionary.Values)
                        {
                            if (unitEntry.Count > 2)
                                return ActionUtil.Action.NotAllowed;
                        }
                    }
                    goto case 3;

                // A single group refuses units that strictly face more than one other. Then any
                // high power in a single group, a facing unit on the same band or overlapping, or
                // two units with the same band and PRF asks for new frequencies.
                case 3:
                    if (use_2_4GHzOnly)
                    {
                        foreach (var unit in arrSet)
                        {
                            if (Units[unit].strict.Count > 1)
                                return ActionUtil.Action.NotAllowed;
                        }
                    }

                    // now check solution
                    foreach (var unit in arrSet)
                    {
                        if (use_2_4GHzOnly && unit.isHighPower)
                            return ActionUtil.Action.SetFreq;

                        // check in range
                        foreach (var opposed in Units[unit].strict)
                        {
                            if ((opposed.FB == unit.FB) ||
                                SensorFrequencyUtil.Overlapped(unit, opposed))
                                return ActionUtil.Action.SetFreq;
                        }

                        foreach (var opposed in arrSet)
                        {
                            if (unit.Equals(opposed))
                                continue;

                            if ((opposed.FB == unit.FB) &&
                                (opposed.PRF == unit.PRF))
                                return ActionUtil.Action.SetFreq;
                        }
                    }
                    return ActionUtil.Action.Ok;

                // Other counts fall through to NotAllowed.
                default:
                    break;
            }
            return ActionUtil.Action.NotAllowed;
        }

        public static ActionUtil.Action IsSensorSetAllowedBand76(IDictionary<UnitItem, OpposedUnits> Units, List<string> Restrictions)
        {
            // Under FCC, any 76 GHz unit is refused.
            if (SensorFrequencyUtil.isFCC(Restrictions) && Units?.Any() == true)
                return ActionUtil.Action.NotAllowed;

            int sensorCount = Units?.Count ?? 0;
            if (1 >= sensorCount)
                return ActionUtil.Action.Ok;

            // Grouped into Standard, Extended and Unknown.
            Dictionary<SensorBeamTypes, List<UnitItem>> typed = new Dictionary<SensorBeamTypes, List<UnitItem>>() {
                {SensorBeamTypes.Standard_76, new List<UnitItem>() },
                {SensorBeamTypes.Extended_76, new List<UnitItem>() },

                // fake nodes
                {SensorBeamTypes.Unknown, new List<UnitItem>() }
            };

            foreach (var u in Units.Keys)
            {
                SensorBeamTypes type = SensorFrequencyUtil.FrequencySettingsRefType(u.Type);

                if (typed.ContainsKey(type))
                    typed[type].Add(u);
                else
                    typed[SensorBeamTypes.Unknown].Add(u);
            }

            // At most two Extended and at most eight Standard units.
            if (typed[SensorBeamTypes.Extended_76].Count > 2)
                return ActionUtil.Action.NotAllowed;

            if (typed[SensorBeamTypes.Standard_76].Count > 8)
                return ActionUtil.Action.NotAllowed;

            ActionUtil.Action newVal = ActionUtil.Action.Ok;
            // With Extended units present, at most two Standard ones are allowed. Two Extended
            // units on different bands or with the same PRF need new frequencies.
            if (typed[SensorBeamTypes.Extended_76].Any())
            {
                if (typed[SensorBeamTypes.Standard_76].Count > 2)
                    return ActionUtil.Action.NotAllowed;

                if (typed[SensorBeamTypes.Extended_76].Count == 2)
                {
                    if ((typed[SensorBeamTypes.Extended_76][0].FB != typed[SensorBeamTypes.Extended_76][1].FB) ||
                        (typed[SensorBeamTypes.Extended_76][0].PRF == typed[SensorBeamTypes.Extended_76][1].PRF))
                        newVal = ActionUtil.Action.SetFreq;
                }

                if (typed[SensorBeamTypes.Standard_76].Any())
                {
                    // Standard units must use band 3 when the first Extended unit is on band 4,
                    // otherwise band 0. A second Standard unit must match too and use another PRF.
                    int fb = typed[SensorBeamTypes.Extended_76][0].FB == 4 ? 3 : 0;
                    if (typed[SensorBeamTypes.Standard_76][0].FB != fb)
                        return ActionUtil.Action.SetFreq;

                    if (typed[SensorBeamTypes.Standard_76].Count > 1)
                    {
                        if ((typed[SensorBeamTypes.Standard_76][1].FB != fb) ||
                            (typed[SensorBeamTypes.Standard_76][0].PRF == typed[SensorBeamTypes.Standard_76][1].PRF))
                            return ActionUtil.Action.SetFreq;
                    }
                }
                return newVal;
            }

            // only standard
            List<UnitItem>[] prfs = new List<UnitItem>[]{
                new List<UnitItem>(),
                new List<UnitItem>(),
                new List<UnitItem>(),
                new List<UnitItem>()
            };

            // Standard only: units strictly facing more than three others are refused, and units
            // on bands outside 0 to 3 are not counted.
            foreach (UnitItem i in typed[SensorBeamTypes.Standard_76])
            {
                if (Units[i].strict.Count > 3)
                    return ActionUtil.Action.NotAllowed;

                if (i.FB < 0 || i.FB >= 4) continue;
                prfs[i.FB].Add(i);
            }

            // Each band may carry at most two units with different PRFs: bands 0, 0, 1 with PRFs
            // 0, 1, 0 pass, but three on band 0 need new frequencies.
            for (int i = 0; i < 4; ++i)
            {
                int count = prfs[i].Count;
                if (count <= 1) continue;
                if (count != 2) return ActionUtil.Action.SetFreq;
                if (prfs[i][0].PRF == prfs[i][1].PRF)
                    return ActionUtil.Action.SetFreq;
            }
            return newVal;
        }

        private static IDictionary<UnitItem, OpposedUnits> getUnitSubSet(IDictionary<UnitItem, OpposedUnits> Units, SensorFrequencyUtil.FrequencyBandRegion bRegion)
        {
            // Copies the units of one band region with their own lists, so the caller's sets stay
            // unchanged.
            Dictionary<UnitItem, OpposedUnits> result = new Dictionary<UnitItem, OpposedUnits>();
            foreach (var unit in Units.Keys)
            {
                if (bRegion != SensorFrequencyUtil.getFrequencyBandRegion(unit.Type))
                    continue;

                result[unit] = new OpposedUnits()
                {   // deep copy to build print tree
                    strict = Units[unit].strict.ToList(),
                    roughly = Units[unit].roughly.ToList()
                };
            }

            // remove from within the tree
            List<UnitItem> removed = Units.Keys.ToList();
            // References to units outside the region are removed from the copied lists.
            removed.RemoveAll(u => result.ContainsKey(u));
            foreach (var u in result.Keys)
            {
                result[u].strict.RemoveAll(uI => removed.Contains(uI));
                result[u].roughly.RemoveAll(uI => removed.Contains(uI));
            }

            return result;
        }

        private static List<IDictionary<UnitItem, OpposedUnits>> getUnit4SubSets(IDictionary<UnitItem, OpposedUnits> Units)
        {
            // Up to four units form a single set. Five give each subset without one unit, six give
            // each subset without two (15 sets), and more give null.
            int cnt = Units?.Count ?? 0;

            List<IDictionary<UnitItem, OpposedUnits>> result = new List<IDictionary<UnitItem, OpposedUnits>>();
            switch (cnt)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                    result.Add(Units);
                    break;
                case 5:
                    foreach (var obj in Units.Keys)
                    {
                        result.Add(getUnitSubSet(Units, obj));
                    }

                    break;

                case 6:
                    UnitItem[] units = Units.Keys.ToArray();

                    for (int i = 0; i < 5; ++i)
                        for (int j = i + 1; j < 6; ++j)
                            result.Add(getUnitSubSet(Units, units[i], units[j]));
                    break;

                default:
                    return null;
            }

            return result;
        }

        private static IDictionary<UnitItem, OpposedUnits> getUnitSubSet(IDictionary<UnitItem, OpposedUnits> Units, params UnitItem[] butOff)
        {
            // With nothing to leave out, the same dictionary is returned, not a copy.
            if (butOff == null || butOff.Length == 0)
                return Units;

            Dictionary<UnitItem, OpposedUnits> result = new Dictionary<UnitItem, OpposedUnits>();
            foreach (var unit in Units.Keys)
            {
                if (butOff.Contains(unit))
                    continue;

                result[unit] = new OpposedUnits()
                {   // deep copy to build print tree
                    strict = Units[unit].strict.ToList(),
                    roughly = Units[unit].roughly.ToList()
                };
            }

            foreach (var u in result.Keys)
            {
                result[u].strict.RemoveAll(uI => butOff.Contains(uI));
                result[u].roughly.RemoveAll(uI => butOff.Contains(uI));
            }

            return result;
        }

        #endregion

        /// <summary>
        /// False here; a derived page can override it to enable the Load/Apply and coverage
        /// behaviour.
        /// </summary>
        protected virtual bool isToolWizard { get { return false; } }
        /// <summary>
        /// null once TMEMControl or its settings are missing, for example after Dispose.
        /// </summary>
        private TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }
        private DeviceManager DeviceManager { get { return Master?.DeviceManager; } }

        #region Message administration
        /// <summary>
        /// Empty when no names are given.
        /// </summary>
        private string strInvalidSensorConfiguration(ICollection<string> sensors)
        {
            return (null != sensors) && (0 < sensors.Count)
                   ? string.Format(Properties.Resources.err_InvalidSensorConfiguration, string.Join(", ", sensors)) : string.Empty;
        }
        private string strInvalidSensorFBConfiguration(ICollection<string> sensors)
        {
            return (null != sensors) && (0 < sensors.Count)
                   ? string.Format(Properties.Resources.err_InvalidSensorFBConfiguration, string.Join(", ", sensors)) : string.Empty;
        }
        #endregion
        /// <summary>
        /// Placeholder for the sensor being created. Its key is the next free key, and it is listed
        /// last in Selector while below the maximum.
        /// </summary>
        private SensorSettings newSensor = new SensorSettings();
        /// <summary>
        /// Key of the shown sensor, or the placeholder's key. -1 forces Select to refresh.
        /// </summary>
        private int selectedSensor = -1;

        /// <summary>
        /// Hints naming the automatic frequency button, built once from resources.
        /// </summary>
        private string strSpecificConfigNecessary = string.Format(Properties.Resources.wrn_SpecificConfigNecessary, Properties.Resources.str_btnAutoFreqSet);
        private string strInvalidConfiguration = string.Format(Properties.Resources.wrn_InvalidConfiguration, Properties.Resources.str_btnAutoFreqSet);

        /// <summary>
        /// Finishing and cancelling the wizard are blocked while auto detection runs.
        /// </summary>
        public override bool canFinalize { get { return getWizardButtonState(); } }
        public override bool canCancel { get { return getWizardButtonState(); } }
        /// <summary>
        /// The drag action before the current one, used by Refresh to label the undo step.
        /// </summary>
        private SensorParameterProxy.Action lastAction = SensorParameterProxy.Action.Idle;
        private bool wizardButtonEnabled = true;

        /// <summary>
        /// Lower bound of the elevation slider, set from the settings and clamped to -90.
        /// </summary>
        public int MinElevationAngle
        {
            get { return (int)GetValue(MinElevationAngleProperty); }
            set { SetValue(MinElevationAngleProperty, value); }
        }

        public int MaxElevationAngle
        {
            get { return (int)GetValue(MaxElevationAngleProperty); }
            set { SetValue(MaxElevationAngleProperty, value); }
        }

        public SensorPageMode PageMode
        {
            get { return (SensorPageMode)GetValue(PageModeProperty); }
            set { SetValue(PageModeProperty, value); }
        }

        /// <summary>
        /// Dependency properties, so the slider bounds and the page mode can be bound from the
        /// page's markup.
        /// </summary>
        public static readonly DependencyProperty MinElevationAngleProperty = DependencyProperty.Register("MinElevationAngle", typeof(int), typeof(IWSensors), new PropertyMetadata());
        public static readonly DependencyProperty MaxElevationAngleProperty = DependencyProperty.Register("MaxElevationAngle", typeof(int), typeof(IWSensors), new PropertyMetadata());

        /// <summary>
        /// The page starts in the default mode.
        /// </summary>
        public static readonly DependencyProperty PageModeProperty = DependencyProperty.Register("PageMode", typeof(SensorPageMode), typeof(IWSensors), new PropertyMetadata(SensorPageMode.Default));
    }
}
