/*
 * Drives a WPF wizard page that edits the TISF polygons of a sensor view. Users can create, move,
 * reshape, remove and colour polygons, attach them to sensors, order them per sensor, and set
 * per-polygon and per-sensor flag bitmasks through generated check boxes. Four proxy controls
 * hooked into the MDXTMEMControl report mouse actions through their Execute events. The handlers
 * turn those actions into edits of Master.settings.TISF and pass most edits through CommitChange,
 * so the wizard context and undo/redo follow them. OnPageEnter attaches proxies, handlers and the
 * timer and fills the sensor list, and OnPageLeave detaches them, synchronizes polygons and
 * restores beam visibility, so the two must be paired. Load and Apply run chains of background
 * steps whose results come back to the UI thread through the Dispatcher.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using SmartFrame;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Settings.Module.App;
    using SmartFrame.Basic;
    using SmartFrame.Generic;
    using SmartFrame.Generic.ControlProxies;
    using SmartFrame.Generic.Interfaces;
    using SmartFrame.Modules.DataPro.Commander;
    using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
    using SmartFrame.Modules.View.TMEMConfigurator.Helper;
    using SmartFrame.Modules.View.TMEMConfigurator.Properties;
    using SmartFrame.Modules.View.TMEMConfigurator.TISF;
    using SmartFrame.Util;
    using SmartFrame.WPF.Controls;
    using Timer = System.Timers.Timer;
    using Color = System.Windows.Media.Color;
    using Point = System.Windows.Point;
    using Size = System.Windows.Size;

    /// <summary>
    /// Interaction logic for TWPolygones.xaml
    /// </summary>
    public partial class TWPolygones : WizardPage
    {
        #region Fields

        /// <summary>
        /// Proxy that lets the user drop a new four-node polygon in the view. Its Drop action is
        /// handled by AddPolygonControl_Execute, which AddBtn_Click also calls directly with a drop
        /// it builds itself.
        /// </summary>
        private PolygonAddProxy AddPolygonCtrl;
        /// <summary>
        /// Proxy that reports clicks selecting or removing polygons by key. fillExistingPolygons
        /// refills it with every TISF key, and Select tells it which key is current.
        /// </summary>
        private PolygonSelectProxy PolygonSelectCtrl;
        /// <summary>
        /// Proxy for editing the selected polygon's nodes, centre and sensor attachment. Select
        /// keeps its Selected key equal to selectedPolygon and shows or hides it depending on
        /// whether that key is a real TISF polygon.
        /// </summary>
        private PolygonParameterProxy PolygonCtrl;
        /// <summary>
        /// Proxy used only to pick a sensor in the view (SelectOnly). A pick selects the lvSensors
        /// row with the same key, and that row's selection drives the rest of the page.
        /// </summary>
        private SensorSelectProxy SensorSelectCtrl;
        private MDXTMEMControl TMEMControl;
        private View_TMEMConfigurator Master;
        /// <summary>
        /// Shared style for every generated flag check box. Each constructor rebuilds it before the
        /// Create...CheckBoxes calls, which assign it to each box they create, so the style must
        /// exist first.
        /// </summary>
        private static Style cbStyle;
        /// <summary>
        /// Event data of the previous PolygonCtrl action. When a Refresh action follows a
        /// SetPosition, this remembered data names the node and position that are committed as one
        /// undo step for the whole drag.
        /// </summary>
        private PolygonParameterProxy.Data lastActionData = null;
        /// <summary>
        /// Placeholder polygon that is not in the TISF settings. fillExistingPolygons gives it the
        /// next free key, and selectedPolygon holds that key whenever no real polygon is shown.
        /// Drop fills its nodes before it is handed to AddPolygon.
        /// </summary>
        private PolygonSettings newPolygon = new PolygonSettings();
        /// <summary>
        /// Key of the polygon shown in the editor, or newPolygon.Key when none is. It is -1 only
        /// briefly inside fillExistingPolygons, which forces the following Select call not to
        /// return early.
        /// </summary>
        private int selectedPolygon = -1;
        /// <summary>
        /// Rows of lvSensors, one per TISF sensor, cleared and refilled on each OnPageEnter.
        /// </summary>
        private ObservableList<SensorAttachmentItemSource> SensorList = new ObservableList<SensorAttachmentItemSource>();
        /// <summary>
        /// Polygons attached to the selected sensor, kept in that sensor's priority order.
        /// UpdatePolygonList writes this order back to the sensor as its key list.
        /// </summary>
        protected ObservableList<PolygonSettings> PolyList = new ObservableList<PolygonSettings>();
        /// <summary>
        /// Corner coordinates of the shown polygon, converted to the short distance unit and
        /// rounded, bound to icCoordinates.
        /// </summary>
        private ObservableList<BindablePoint> CoordToShow = new ObservableList<BindablePoint>();
        /// <summary>
        /// Sensor beam visibility captured on page entry. updateSensorPolygons hides every beam
        /// except the selected sensor's, so OnPageLeave puts this list back.
        /// </summary>
        private List<bool> orgSensorVisibility = new List<bool>();

        /// <summary>Internal polygon selection change without any action taken</summary>
        private bool internSelectionChanged = false;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Builds the flag check boxes, the four view proxies and the unit-converting bindings of
        /// the range sliders. The proxies are created and wired here, but they are added to the
        /// view's HMI controls only in OnPageEnter.
        /// </summary>
        public TWPolygones(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            this.TMEMControl = Master.form.MDXControl;
            this.InitializeComponent();
            // The style has to be complete before the check box factories run below, since each of
            // them assigns cbStyle to every box it adds.
            TWPolygones.cbStyle = new Style();
            TWPolygones.cbStyle.Setters.Add(new Setter(CheckBox.HeightProperty, 16.0));
            TWPolygones.cbStyle.Setters.Add(new Setter(CheckBox.FontSizeProperty, 11.0));
            TWPolygones.cbStyle.Setters.Add(new Setter(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center));
            TWPolygones.cbStyle.Setters.Add(new Setter(CheckBox.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            TWPolygones.cbStyle.Setters.Add(new Setter(CheckBox.MarginProperty, new Thickness(3.0, 3.0, 3.0, 1.0)));

            // Each panel gets one box per entry of its visible flag list, in list order.
            // setToPolygon, updateSensorPolygons and both flag handlers rely on child index i
            // matching list index i.
            TWPolygones.CreateTargetCheckBoxes(this.TargetsFlags, this.Targets_Changed);
            TWPolygones.CreateTrackCheckBoxes(this.InLimitTrackFlags, this.TrackFlag_Changed);
            TWPolygones.CreateTrackCheckBoxes(this.OutLimitTrackFlags, this.TrackFlag_Changed);

            TWPolygones.CreateTargetCheckBoxes(this.GlobalTargetsFlags, this.Targets_Changed);
            TWPolygones.CreateTrackCheckBoxes(this.GlobalTrackFlags, this.TrackFlag_Changed);

            // The SMv3 panels use their own flag enums but the same two handlers, which tell the
            // panels apart by the check box's Parent.
            TWPolygones.CreateRadarDetectionCheckBoxes_SMv3(this.RadarDetectionFlags_SMv3, this.Targets_Changed);
            TWPolygones.CreateTrackCheckBoxes_SMv3(this.InLimitTrackFlags_SMv3, this.TrackFlag_Changed);

            TWPolygones.CreateRadarDetectionCheckBoxes_SMv3(this.GlobalRadarDetectionFlags_SMv3, this.Targets_Changed);
            TWPolygones.CreateTrackCheckBoxes_SMv3(this.GlobalTrackFlags_SMv3, this.TrackFlag_Changed);

            this.KeyText = Properties.Resources.str_TWPolygones_Key;
            this.Title = Properties.Resources.str_TWPolygones_Title;
            this.Subtitle = Properties.Resources.str_TWPolygones_Subtitle;
            this.AddPolygonCtrl = new PolygonAddProxy(this.TMEMControl);
            this.AddPolygonCtrl.Execute += this.AddPolygonControl_Execute;
            this.AddPolygonCtrl.Visible = true;
            this.AddPolygonCtrl.Active = true;
            this.PolygonSelectCtrl = new PolygonSelectProxy(this.TMEMControl);
            this.PolygonSelectCtrl.Execute += this.PolygonSelectCtrl_Execute;
            this.PolygonSelectCtrl.Visible = true;
            this.PolygonSelectCtrl.Active = true;
            this.PolygonSelectCtrl.SelectedState = ControlPoint.States.A;
            this.PolygonSelectCtrl.NormalState = ControlPoint.States.A;
            this.PolygonCtrl = new PolygonParameterProxy(this.TMEMControl);
            this.PolygonCtrl.Execute += this.PolygonCtrl_Execute;
            this.PolygonCtrl.Visible = true;
            this.PolygonCtrl.Active = true;
            this.SensorSelectCtrl = new SensorSelectProxy(this.TMEMControl);
            this.SensorSelectCtrl.SelectOnly = true;
            this.SensorSelectCtrl.Execute += this.SensorSelectCtrl_Execute;
            this.SensorSelectCtrl.Visible = true;
            this.SensorSelectCtrl.Active = true;
            this.lvSensors.ItemsSource = this.SensorList;
            this.colorPicker.ColorChanged += this.colorPicker_ColorChanged;
            this.SensorPolygons.ItemsSource = this.PolyList;
            // The slider text boxes bind two-way to LowerValue and UpperValue of the element named
            // root through a speed unit converter. updateUnits re-runs these bindings when the
            // unit changes.
            this.rsXSpeed.LowerValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverter), Path = new PropertyPath("LowerValue"), Mode = BindingMode.TwoWay });
            this.rsXSpeed.UpperValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverter), Path = new PropertyPath("UpperValue"), Mode = BindingMode.TwoWay });
            this.rsYSpeed.LowerValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverter), Path = new PropertyPath("LowerValue"), Mode = BindingMode.TwoWay });
            this.rsYSpeed.UpperValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverter), Path = new PropertyPath("UpperValue"), Mode = BindingMode.TwoWay });
            this.rsXSpeed_RRV.LowerValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverter), Path = new PropertyPath("LowerValue"), Mode = BindingMode.TwoWay });
            this.rsXSpeed_RRV.UpperValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverter), Path = new PropertyPath("UpperValue"), Mode = BindingMode.TwoWay });
            // The Y range of the _RRV slider is an angle, so it uses the degree converter instead
            // of the speed converter.
            this.rsYSpeed_RRV.LowerValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = HMIUnitConverter.angleConverterDeg, Path = new PropertyPath("LowerValue"), Mode = BindingMode.TwoWay });
            this.rsYSpeed_RRV.UpperValueTxt.SetBinding(TextBox.TextProperty, new Binding { ElementName = "root", Converter = HMIUnitConverter.angleConverterDeg, Path = new PropertyPath("UpperValue"), Mode = BindingMode.TwoWay });


            // The tool tips are composed from format strings with the word for polygon filled in.
            this.AddBtn.ToolTip = string.Format(Properties.Resources.ttstr_Create, SmartFrameConfigurator.Properties.Resources.stringPolygon);
            this.RemoveBtn.ToolTip = string.Format(Properties.Resources.ttstr_Remove, SmartFrameConfigurator.Properties.Resources.stringPolygon);
            this.lbPolygons.ToolTip = new TextBlock { Text = string.Format(Properties.Resources.ttstr_HMIName, SmartFrameConfigurator.Properties.Resources.stringPolygon) + "\n" + Properties.Resources.str_TWPolygons_lvPoly_DoubleClick_tt };

            // No sensor is selected yet at this point, so this hides the priority grid, opens
            // expPolygon, shows every sensor beam and builds the Apply All tool tip from the
            // active sensors.
            this.updateSensorPolygons();

            // The 100 ms timer polls RefreshCoordinates, which is set whenever the selected
            // polygon's points change. A burst of point changes therefore causes at most one
            // editor refresh per tick. The timer runs only between OnPageEnter and OnPageLeave.
            this.Timer = new Timer(100.0);
            this.Timer.Elapsed += this.OnTimerElapsed;
        }

        #endregion Constructors and Destructors

        #region Properties

        private Timer Timer { get; set; }

        private TISFSettings tisf
        {
            get
            {
                // Read live from the control on every access, so it follows any replacement of the
                // control's Settings and is null when the control, its settings or TISF are
                // missing.
                return this.TMEMControl?.Settings?.TISF;
            }
        }

        /// <summary>
        /// False on this page, so the Apply buttons stay hidden, polygon settings open first and
        /// UpdateTWButtonsState returns at once. A derived page can override this to enable those
        /// parts.
        /// </summary>
        protected virtual bool isToolWizard
        {
            get
            {
                return false;
            }
        }
        #endregion Properties

        #region Public Methods and Operators

        /// <summary>
        /// Stops the timer before unhooking it so no tick runs on a half-torn-down page. It then
        /// detaches each handler this page attached, disposes the proxies and the placeholder, and
        /// clears the lists before calling the base class.
        /// </summary>
        public override void Dispose()
        {
            if(this.Timer != null)
            {
                this.Timer.Stop();
                this.Timer.Elapsed -= this.OnTimerElapsed;
                this.Timer.Dispose();
                this.Timer = null;
            }
            // Unhooks the coordinate handler from the TISF polygons. It reads tisf through
            // TMEMControl, so it has to run before TMEMControl is set to null further down.
            this.resetPolygonEventAttachment();
            if(this.colorPicker != null)
            {
                this.colorPicker.ColorChanged -= this.colorPicker_ColorChanged;
            }
            if(this.AddPolygonCtrl != null)
            {
                this.AddPolygonCtrl.Execute -= this.AddPolygonControl_Execute;
                this.AddPolygonCtrl.Dispose();
            }
            this.AddPolygonCtrl = null;
            if(this.SensorSelectCtrl != null)
            {
                this.SensorSelectCtrl.Execute -= this.SensorSelectCtrl_Execute;
                this.SensorSelectCtrl.Dispose();
            }
            this.SensorSelectCtrl = null;
            if(this.PolygonSelectCtrl != null)
            {
                this.PolygonSelectCtrl.Execute -= this.PolygonSelectCtrl_Execute;
                this.PolygonSelectCtrl.Dispose();
            }
            this.PolygonSelectCtrl = null;
            if(this.PolygonCtrl != null)
            {
                this.PolygonCtrl.Execute -= this.PolygonCtrl_Execute;
                this.PolygonCtrl.Dispose();
            }
            this.PolygonCtrl = null;
            if(this.lvSensors != null)
            {
                this.lvSensors.ItemsSource = null;
            }
            if(this.newPolygon != null)
            {
                this.newPolygon.Dispose();
            }
            this.newPolygon = null;
            if(this.SensorList != null)
            {
                this.SensorList.Clear();
            }
            this.SensorList = null;
            if(this.PolyList != null)
            {
                this.PolyList.Clear();
            }
            this.PolyList = null;
            TMEMControl = null;
            Master = null;
            base.Dispose();
        }

        /// <summary>
        /// Adds one styled check box per visibleTrackFlags entry to the panel. func is wired to
        /// both Checked and Unchecked, so the handler sees every toggle in either direction. The
        /// list is read once per call, so the boxes follow the user level at that moment.
        /// </summary>
        internal static void CreateTrackCheckBoxes(StackPanel Master, RoutedEventHandler func)
        {
            foreach (GeneralTrackFlags flag in visibleTrackFlags)
            {
                CheckBox cb = new CheckBox();
                cb.Content = PolygonSettings.getDispName(flag);
                cb.Checked += func;
                cb.Unchecked += func;
                cb.ToolTip = PolygonSettings.getToolTip(flag);
                cb.Style = cbStyle;
                Master.Children.Add(cb);
            }
        }
        /// <summary>
        /// Same as CreateTrackCheckBoxes, but for the target flags of visibleTargetFlags.
        /// </summary>
        internal static void CreateTargetCheckBoxes(StackPanel Master, RoutedEventHandler func)
        {
            foreach (GeneralTargetFlags flag in visibleTargetFlags)
            {
                CheckBox cb = new CheckBox();
                cb.Content = PolygonSettings.getDispName(flag);
                cb.Checked += func;
                cb.Unchecked += func;
                cb.ToolTip = PolygonSettings.getToolTip(flag);
                cb.Style = cbStyle;
                Master.Children.Add(cb);
            }
        }

        /// <summary>
        /// Builds a fresh list on every read. When EnableAllFeatures is false, eight of the twelve
        /// entries are removed, leaving delete_tracks, dont_transmit_tracks, deactivate_tracks and
        /// can_hold, in that order.
        /// </summary>
        static internal List<GeneralTrackFlags> visibleTrackFlags
        {
            get
            {
                List<GeneralTrackFlags> flag = new List<GeneralTrackFlags>()
                {
                    GeneralTrackFlags.delete_tracks,
                    GeneralTrackFlags.dont_transmit_tracks,
                    GeneralTrackFlags.deactivate_tracks,
                    GeneralTrackFlags.slow_moving_track,
                    GeneralTrackFlags.can_hold,
                    GeneralTrackFlags.use_apriori_heading_from_ego_lane_hist,
                    GeneralTrackFlags.use_apriori_heading_from_hypo_axes,
                    GeneralTrackFlags.use_apriori_heading_from_spline,
                    GeneralTrackFlags.hypo_track_spacing_active,
                    GeneralTrackFlags.hypo_blindspot_active,
                    GeneralTrackFlags.show_vru,
                    GeneralTrackFlags.advanced_behavior
                };
                if (!EnableAllFeatures)
                {
                    flag.Remove(GeneralTrackFlags.slow_moving_track);
                    flag.Remove(GeneralTrackFlags.use_apriori_heading_from_ego_lane_hist);
                    flag.Remove(GeneralTrackFlags.use_apriori_heading_from_hypo_axes);
                    flag.Remove(GeneralTrackFlags.use_apriori_heading_from_spline);
                    flag.Remove(GeneralTrackFlags.hypo_track_spacing_active);
                    flag.Remove(GeneralTrackFlags.hypo_blindspot_active);
                    flag.Remove(GeneralTrackFlags.show_vru);
                    flag.Remove(GeneralTrackFlags.advanced_behavior);
                }
                return flag;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read. When EnableAllFeatures is false, eleven of the
        /// fourteen entries are removed, leaving dont_init_tracks, dont_associate_with_track and
        /// stationary_target_can_init_track. ignore_targets is among the hidden ones but is still
        /// set or cleared by OnrbTypeChanged.
        /// </summary>
        static internal List<GeneralTargetFlags> visibleTargetFlags
        {
            get
            {
                List<GeneralTargetFlags> flag = new List<GeneralTargetFlags>()
                {
                    GeneralTargetFlags.ignore_targets,
                    GeneralTargetFlags.dont_init_tracks,
                    GeneralTargetFlags.dont_associate_with_track,
                    GeneralTargetFlags.stationary_target_can_init_track,
                    GeneralTargetFlags.hypo_0_inactive,
                    GeneralTargetFlags.hypo_1_inactive,
                    GeneralTargetFlags.hypo_2_inactive,
                    GeneralTargetFlags.hypo_3_inactive,
                    GeneralTargetFlags.no_init_tracks_hypo_axes,
                    GeneralTargetFlags.no_init_tracks_spline,
                    GeneralTargetFlags.stationary_target_can_update_track,
                    GeneralTargetFlags.hypo_blindspot_special_tgts,
                    GeneralTargetFlags.use_for_bsd,
                    GeneralTargetFlags.init_tracks_radial,
                };
                if (!EnableAllFeatures)
                {
                    flag.Remove(GeneralTargetFlags.ignore_targets);
                    flag.Remove(GeneralTargetFlags.hypo_0_inactive);
                    flag.Remove(GeneralTargetFlags.hypo_1_inactive);
                    flag.Remove(GeneralTargetFlags.hypo_2_inactive);
                    flag.Remove(GeneralTargetFlags.hypo_3_inactive);
                    flag.Remove(GeneralTargetFlags.no_init_tracks_hypo_axes);
                    flag.Remove(GeneralTargetFlags.no_init_tracks_spline);
                    flag.Remove(GeneralTargetFlags.stationary_target_can_update_track);
                    flag.Remove(GeneralTargetFlags.hypo_blindspot_special_tgts);
                    flag.Remove(GeneralTargetFlags.use_for_bsd);
                    flag.Remove(GeneralTargetFlags.init_tracks_radial);
                }
                return flag;
            }
        }

        /// <summary>
        /// Not filtered by user level: all fifteen SMv3 track flags are offered, in this order, for
        /// both the polygon panel and the sensor-wide panel.
        /// </summary>
        internal static List<GeneralTrackFlagsSMv3> visibleTrackFlagsSMv3
        {
            get
            {
                List<GeneralTrackFlagsSMv3> flag = new List<GeneralTrackFlagsSMv3>()
                {
                    GeneralTrackFlagsSMv3.delete_tracks,
                    GeneralTrackFlagsSMv3.dont_transmit_tracks,
                    GeneralTrackFlagsSMv3.can_hold,
                    GeneralTrackFlagsSMv3.dont_show_stat_objects,
                    GeneralTrackFlagsSMv3.dont_merge,
                    GeneralTrackFlagsSMv3.dont_extend,
                    GeneralTrackFlagsSMv3.use_hypo_heading_in_trk_init_and_heading_corr_module,
                    GeneralTrackFlagsSMv3.use_spline_heading_in_trk_init_and_heading_corr_module,
                    GeneralTrackFlagsSMv3.hypo_0_active,
                    GeneralTrackFlagsSMv3.hypo_1_active,
                    GeneralTrackFlagsSMv3.hypo_2_active,
                    GeneralTrackFlagsSMv3.hypo_3_active,
                    GeneralTrackFlagsSMv3.hypo_track_spacing_active,
                    GeneralTrackFlagsSMv3.use_spline_direction_in_assoc,
                    GeneralTrackFlagsSMv3.polygon_is_for_u_turn

                };
                return flag;
            }
        }

        /// <summary>
        /// Not filtered by user level: all six SMv3 radar detection flags are offered, in this
        /// order, for both the polygon panel and the sensor-wide panel.
        /// </summary>
        internal static List<GeneralRadarDetFlagsSMv3> visibleRadarDetFlagsSMv3
        {
            get
            {
                List<GeneralRadarDetFlagsSMv3> flag = new List<GeneralRadarDetFlagsSMv3>()
                {
                        GeneralRadarDetFlagsSMv3.ignore_radar_detection,
                        GeneralRadarDetFlagsSMv3.dont_init_tracks,
                        GeneralRadarDetFlagsSMv3.ignore_stat_detection,
                        GeneralRadarDetFlagsSMv3.dont_associate,
                        GeneralRadarDetFlagsSMv3.use_for_object_clutter_suppression,
                        GeneralRadarDetFlagsSMv3.ignore_in_candidate_creation
                };
                return flag;
            }
        }

        /// <summary>
        /// Adds one styled box per SMv3 track flag. The index order of the boxes matches
        /// visibleTrackFlagsSMv3.
        /// </summary>
        static internal void CreateTrackCheckBoxes_SMv3 (StackPanel Master, RoutedEventHandler func)
        {
            foreach (GeneralTrackFlagsSMv3 flag in visibleTrackFlagsSMv3)
            {
                CheckBox cb = new CheckBox();
                cb.Content = PolygonSettings.getDispName(flag);
                cb.Checked += func;
                cb.Unchecked += func;
                cb.ToolTip = PolygonSettings.getToolTip(flag);
                cb.Style = cbStyle;
                Master.Children.Add(cb);
            }
        }
        /// <summary>
        /// Adds one styled box per SMv3 radar detection flag. The index order of the boxes matches
        /// visibleRadarDetFlagsSMv3.
        /// </summary>
        static internal void CreateRadarDetectionCheckBoxes_SMv3(StackPanel Master, RoutedEventHandler func)
        {
            foreach (GeneralRadarDetFlagsSMv3 flag in visibleRadarDetFlagsSMv3)
            {
                CheckBox cb = new CheckBox();
                cb.Content = PolygonSettings.getDispName(flag);
                cb.Checked += func;
                cb.Unchecked += func;
                cb.ToolTip = PolygonSettings.getToolTip(flag);
                cb.Style = cbStyle;
                Master.Children.Add(cb);
            }
        }

        /// <summary>
        /// Read anew on each access. It is false for the runtime user levels IVL, POWERUSER,
        /// ExpertUser and ClientSpecific, and true for every other level, which then sees the full
        /// TISF flag lists.
        /// </summary>
        private static bool EnableAllFeatures
        {
            get
            {
                switch (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime)
                {
                    case SFUserLevel.IVL:
                    case SFUserLevel.POWERUSER:
                    case SFUserLevel.ExpertUser:
                    case SFUserLevel.ClientSpecific:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Order matters. The beam state is saved before anything hides beams. The proxies are
        /// attached before fillExistingPolygons feeds them keys. The undo/redo reset comes after
        /// the sensor list setup and before the single-sensor auto-assignment is committed. The
        /// timer starts last.
        /// </summary>
        public override void OnPageEnter()
        {
            // A new list copied from the current one, so the later SetSensorBeamVisible calls in
            // updateSensorPolygons do not alter what OnPageLeave restores.
            this.orgSensorVisibility = new List<bool>(TMEMControl.Settings.SensorBeamVisible);

            // Brings the speed headers and slider texts up to the current unit before anything is
            // shown.
            this.updateUnits();
            this.SensorSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(this.SensorSelectCtrl);
            this.PolygonCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(this.PolygonCtrl);
            this.AddPolygonCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(this.AddPolygonCtrl);
            this.PolygonSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(this.PolygonSelectCtrl);
            // Vertical scrolling of a hosting ScrollViewer is disabled while the page is shown.
            // OnPageLeave sets it back to Auto.
            if (this.Parent != null && this.Parent is ScrollViewer)
            {
                (this.Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            // The list shows the live Values collection of the TISF polygons. Index 0 preselects
            // the first polygon if there is one.
            this.lbPolygons.ItemsSource = Master.settings.TISF.Polygons.Values;
            this.lbPolygons.SelectedIndex = 0;
            // An empty list passes -1, so fillExistingPolygons takes the first key it finds or
            // falls back to the placeholder when there are no polygons.
            this.fillExistingPolygons(this.lbPolygons.SelectedItem != null ? ((PolygonSettings)this.lbPolygons.SelectedItem).Key : -1);
            this.Master.form.MDXControl.Invalidate();
            // The renderer is updated after the selection is set up, so the view draws the current
            // polygons and their highlight.
            this.TMEMControl.polygonRenderer.Update();
            (this.Root as System.Windows.Window).KeyDown += this.TWPolygones_KeyDown;
            // Unit changes and the control's TISFSettings and SensorSynchronized changes reach
            // PropertyChangedHandler. OnPageLeave removes these same subscriptions.
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += this.PropertyChangedHandler;
            this.TMEMControl.PropertyChanged += this.PropertyChangedHandler;
            this.ResetInfo();

            #region fill SensorList and check
            // Becomes true only when the loop below detaches polygons. It decides whether polygons
            // are synchronized at the end of this method.
            bool changedTISF = false;
            this.SensorList.Clear();
            foreach (var s in this.tisf.Sensors.Values)
            {
                if (s.Polygons.Count > int.MaxValue)
                {
                    for (int i = s.Polygons.Count - 1; i >= int.MaxValue; i--)
                    {
                        DetachPoly(Master.settings.TISF.Polygons[s.Polygons[i]], s);
                        changedTISF = true;
                    }
                }

                // The text is "RRF" for an SMv3 device with software info and empty otherwise. It
                // appears in the sensor row and in the assignment expander header.
                string statisticModuleInfo = GetStatisticModuleInfo(s);

                // Each row gets the sensor, the polygon list box and the info area.
                // SensorList.PropertyChanged is hooked only after the list is filled, so IsChecked
                // changes of rows are committed by PropertyChangedHandler only from then on.
                this.SensorList.Add(new SensorAttachmentItemSource(s, this.lbPolygons, this.BGWInfo, statisticModuleInfo));
                // The sensor proxy must know every sensor key so a click in the view can select
                // the matching row.
                this.SensorSelectCtrl.AddSensor(s.Key);
            }
            // Load All needs at least two sensors and Load needs one. The Apply buttons also need
            // isToolWizard. With a single sensor the sensor column is hidden.
            this.LoadAllBtn.Visibility = 1 < this.SensorList.Count ? Visibility.Visible : Visibility.Collapsed;
            this.LoadAllBtn.ToolTip = Properties.Resources.str_TWPolygons_btnLoadAll_tt;
            this.LoadBtn.Visibility = 0 < this.SensorList.Count ? Visibility.Visible : Visibility.Collapsed;
            this.ApplyAllBtn.Visibility = this.isToolWizard && 1 < this.SensorList.Count ? Visibility.Visible : Visibility.Collapsed;
            this.ApplyBtn.Visibility = this.isToolWizard && 0 < this.SensorList.Count ? Visibility.Visible : Visibility.Collapsed;
            this.expSensorAsignments.Visibility = 0 < this.SensorList.Count ? Visibility.Visible : Visibility.Collapsed;
            this.SensorColumn.Visible = 1 < this.SensorList.Count;

            // this update may make a change to the undo/redo manager, so clear this change.
            this.Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.RESET, "TWPolygons OnPageEnter");

            // With exactly one sensor, every TISF polygon not yet attached to it is attached, and
            // the whole batch is committed once against that sensor. With zero or several sensors,
            // assignment is left to the user.
            if (1 == this.SensorList.Count)
            {
                bool changedPolygons = false;
                SensorSettings s = this.SensorList[0].Sensor;
                foreach (var ps in this.tisf.Polygons.Values)
                {
                    if (s.Polygons.Contains(ps.Key))
                    {
                        continue;
                    }
                    AttachPoly(ps, s);
                    changedPolygons = true;
                }
                if (changedPolygons)
                {
                    this.CommitChange(s, new CompareTISFResult() { HasEqualPolygones = false }, string.Format(Properties.Resources.IW_SEM_AutoAssigned, Properties.Resources.str_TWPolygones_Key));
                }
            }
            if (0 != this.SensorList.Count)
            {
                // Going through -1 forces a SelectionChanged even when row 0 was already selected,
                // so OnlbSensorSelectionChanged refreshes the sensor panels.
                this.lvSensors.SelectedIndex = -1;
                this.lvSensors.SelectedIndex = 0;
            }
            // Items.Refresh makes the rows re-read their state after polygons may have been
            // auto-attached above.
            this.lvSensors.Items.Refresh();
            this.SensorList.PropertyChanged += this.PropertyChangedHandler;
            #endregion

            #region expander settings
            // The tool wizard opens the sensor assignment expander and this page opens the polygon
            // settings expander. Box_Expanded then keeps the two mutually exclusive.
            if (this.isToolWizard)
            {
                this.expSensorAsignments.IsExpanded = true;
            }
            else
            {
                this.expPolygonSettings.IsExpanded = true;
            }

            #endregion

            this.updateSensorPolygons();
            // Polygons are synchronized here only when the detach loop changed assignments.
            // OnPageLeave synchronizes every time.
            if(changedTISF)
            {
                TISFSettings.SynchronizePolygons(this.Master.settings, this.Master.settings.TISF);
            }
            this.Timer.Start();

            base.OnPageEnter();
        }

        /// <summary>
        /// Returns "RRF" only when the sensor's device proxy exists, reports software info and is
        /// SMv3. A null sensor, a missing proxy or missing info, or any other device gives an empty
        /// string.
        /// </summary>
        private string GetStatisticModuleInfo(SensorSettings s)
        {
            if (s == null)
                return string.Empty;

            DeviceProxy proxy = Master.GetDeviceProxy(s.Key);
            if ((proxy?.SWInfo()) != null)
            {
                return proxy.IsSMv3() ? "RRF" : string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Mirrors OnPageEnter. The timer stops first so no coordinate refresh is dispatched during
        /// tear-down. Handlers and proxies are removed, then polygons are synchronized and the beam
        /// visibility saved on entry is restored.
        /// </summary>
        public override void OnPageLeave()
        {
            this.Timer.Stop();
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= this.PropertyChangedHandler;
            (this.Root as System.Windows.Window).KeyDown -= this.TWPolygones_KeyDown;
            this.TMEMControl.PropertyChanged -= this.PropertyChangedHandler;
            this.SensorList.PropertyChanged -= this.PropertyChangedHandler;
            if ((this.Parent != null) && (this.Parent is ScrollViewer))
            {
                (this.Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            // An undo/redo reset is raised before the controls are removed and settings are
            // synchronized, as on page entry.
            this.Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.RESET, "TWPolygons OnPageLeave");
            this.SensorSelectCtrl.deInitDX3D(this.TMEMControl);
            this.TMEMControl.HMIControls.Remove(this.SensorSelectCtrl);
            this.PolygonSelectCtrl.deInitDX3D(this.TMEMControl);
            this.TMEMControl.HMIControls.Remove(this.PolygonSelectCtrl);
            this.AddPolygonCtrl.deInitDX3D(this.TMEMControl);
            this.TMEMControl.HMIControls.Remove(this.AddPolygonCtrl);
            this.PolygonCtrl.deInitDX3D(this.TMEMControl);
            this.TMEMControl.HMIControls.Remove(this.PolygonCtrl);
            TISFSettings.SynchronizePolygons(this.Master.settings, this.Master.settings.TISF);

            // Restores the list saved in OnPageEnter, undoing the per-sensor beam filter, and the
            // control is redrawn with it.
            this.TMEMControl.Settings.SensorBeamVisible = orgSensorVisibility;
            this.TMEMControl.Invalidate();

            base.OnPageLeave();
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Return moves keyboard focus to the next element and is marked handled, so no later
        /// handler treats it as a normal Return.
        /// </summary>
        private void Grid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Handles clicks on polygons in the view. Every such event first resets the add proxy. A
        /// Remove for a key that is not in TISF only drops the proxy's entry and reselects the
        /// list's current polygon. A Remove for a valid key goes through RemovePolygon, and a
        /// Select shows the polygon.
        /// </summary>
        private void PolygonSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is PolygonSelectProxy.Data)
            {
                PolygonSelectProxy.Data d = e as PolygonSelectProxy.Data;
                this.AddPolygonCtrl.ResetAll();
                if (d.action == PolygonSelectProxy.Action.Remove)
                {
                    if (!this.tisf.validPolygonKey(d.key))
                    {
                        this.PolygonSelectCtrl.DelPolygon(d.key);
                        this.Select((this.lbPolygons.SelectedItem as PolygonSettings).Key);
                        return;
                    }
                    this.RemovePolygon(d.key);
                    return;
                }
                if (d.action == PolygonSelectProxy.Action.Select)
                {
                    this.Select(d.key);
                }
            }
        }

        /// <summary>
        /// Applies node edits from the parameter proxy to the polygon selected in lbPolygons, then
        /// invalidates its rendering and calls its Changed. Adding or removing a node commits at
        /// once. SetPosition and SetCenterPosition change points silently, and a drag is committed
        /// when the proxy follows it with a Refresh.
        /// </summary>
        private void PolygonCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            PolygonParameterProxy.Data d = e as PolygonParameterProxy.Data;
            if (d == null)
            {
                return;
            }
            PolygonSettings p = this.lbPolygons.SelectedItem as PolygonSettings;
            switch (d.action)
            {
                case PolygonParameterProxy.Action.AddNode:
                    {
                        // A polygon holds at most eight nodes. An insert into a full polygon
                        // returns before any commit, redraw or update of lastActionData.
                        if (8 <= p.PointList.Count)
                        {
                            return;
                        }
                        // Inserts at the index the proxy supplies, so the new node lands between
                        // its neighbours in node order.
                        p.PointList.Insert(d.nodeKey, d.position.getPointF());
                        this.CommitChange(p, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Node);
                        break;
                    }
                case PolygonParameterProxy.Action.RemoveNode:
                    {
                        // Removes the node at the proxy's index and commits.
                        p.PointList.RemoveAt(d.nodeKey);
                        this.CommitChange(p, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_Node + " " + SmartFrame.WPF.Controls.Properties.Resources.str_removed);
                        break;
                    }
                case PolygonParameterProxy.Action.SetPosition:
                    {
                        // No commit here. A drag sends many SetPosition events, and only the last
                        // one is committed when the Refresh arrives.
                        p.PointList[d.nodeKey] = d.position.getPointF();
                        break;
                    }
                // Attaching or detaching only changes the two key lists and refreshes the sensor
                // rows. An invalid sensor key returns before the redraw at the end.
                case PolygonParameterProxy.Action.AttachToSensor:
                    {
                            if (!this.tisf.validSensorKey(d.nodeKey))
                            {
                                return;
                            }
                            AttachPoly(p, this.tisf.Sensors[d.nodeKey]);
                        this.lvSensors.Items.Refresh();
                    }
                    break;
                case PolygonParameterProxy.Action.DetachFromSensor:
                    {
                            if (!this.tisf.validSensorKey(d.nodeKey))
                            {
                                return;
                            }
                            DetachPoly(p, this.tisf.Sensors[d.nodeKey]);
                        this.lvSensors.Items.Refresh();
                        break;
                    }
                case PolygonParameterProxy.Action.SetCenterPosition:
                    {
                        // Moves every node by the same world translation. For example, a node at
                        // (1.0, 2.0) with translation (0.5, -1.0) ends at (1.5, 1.0).
                        for (int i = 0; i < p.PointList.Count; i++)
                        {
                            PointF ptf = p.PointList[i];
                            p.PointList[i] = new PointF(ptf.X + (float)d.translation.X, ptf.Y + (float)d.translation.Y);
                        }
                        break;
                    }
                case PolygonParameterProxy.Action.Remove:
                    {
                        // Removes the page's selected polygon, not a key carried by the event.
                        this.RemovePolygon(this.selectedPolygon);
                        break;
                    }
            }
            // On a Refresh that follows a SetPosition, commits one undo step named after the last
            // node and its position. For example, node 2 ending at (3.25, -1.5) is described with
            // Node[2](3.25:-1.50) and the distance unit. A Refresh after any other action commits
            // nothing.
            if ((null != this.lastActionData) && (PolygonParameterProxy.Action.Refresh == d.action))
            {
                PolygonSettings commitTarget = p;
                string commitString = SmartFrame.WPF.Controls.Properties.Resources.str_New + " {0} {1} " + HMIUnitConverter.distanceConverter.UnitText;
                string commitTargetString = Properties.Resources.str_Position;
                string pString = string.Empty;
                switch (this.lastActionData.action)
                {
                    case PolygonParameterProxy.Action.SetPosition:
                        {
                            pString = SmartFrame.WPF.Controls.Properties.Resources.str_Node + "[" + this.lastActionData.nodeKey.ToString()
                                                            + "](" + this.lastActionData.position.X.ToString("F2")
                                                            + ":" + this.lastActionData.position.Y.ToString("F2") + ")";
                            break;
                        }
                    default:
                        {
                            commitTarget = null;
                            break;
                        }
                }
                if (null != commitTarget)
                {
                    this.CommitChange(commitTarget, new CompareTISFResult() { HasEqualPolygones = false }, string.Format(commitString, commitTargetString, pString));
                }
            }
            // Stored for every action, including Refresh, so a second Refresh in a row finds a
            // Refresh as the last action and commits nothing.
            this.lastActionData = d;
            this.TMEMControl.polygonRenderer.Invalidate(p);
            p.Changed();
            this.TMEMControl.Invalidate();
        }

        /// <summary>
        /// Handles the add proxy. Fetch shows the placeholder. Escape goes back to the first listed
        /// polygon, or to the placeholder when the list is empty. Drop turns the dropped shape into
        /// four nodes and adds it. Idle and any other action do nothing.
        /// </summary>
        private void AddPolygonControl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!(e is PolygonAddProxy.Data))
            {
                return;
            }
            PolygonAddProxy.Data d = e as PolygonAddProxy.Data;
            switch (d.action)
            {
                case PolygonAddProxy.Action.Idle:
                    {
                        break;
                    }
                case PolygonAddProxy.Action.Fetch:
                    {
                        this.Select(this.newPolygon.Key);
                        break;
                    }
                case PolygonAddProxy.Action.Escape:
                    {
                        this.lbPolygons.SelectedIndex = 0;
                        this.Select(this.lbPolygons.SelectedItem != null ? (this.lbPolygons.SelectedItem as PolygonSettings).Key : this.newPolygon.Key);
                        break;
                    }
                case PolygonAddProxy.Action.Drop:
                    {
                        // The placeholder is reused, so its old nodes are cleared first. The
                        // corners are start, start+v0, start+v0+v1 and start+v1, so the nodes run
                        // around the shape. For example, start (0,0), v0 (2,0) and v1 (0,3) give
                        // (0,0), (2,0), (2,3), (0,3).
                        this.newPolygon.PointList.Clear();
                        this.newPolygon.PointList.Add(d.start.getPointF());
                        this.newPolygon.PointList.Add((d.start + d.v0).getPointF());
                        this.newPolygon.PointList.Add((d.start + d.v0 + d.v1).getPointF());
                        this.newPolygon.PointList.Add((d.start + d.v1).getPointF());
                        this.AddPolygon(this.newPolygon);
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Maps a sensor picked in the view to the lvSensors row with the same key. Setting
        /// SelectedItem raises OnlbSensorSelectionChanged, which updates the panels. Button
        /// emphasis is refreshed for every event, including non-Select actions.
        /// </summary>
        private void SensorSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is SensorSelectProxy.Data)
            {
                SensorSelectProxy.Data d = e as SensorSelectProxy.Data;
                switch (d.action)
                {
                    case SensorSelectProxy.Action.Select:
                        {
                            foreach (var item in this.lvSensors.Items)
                            {
                                SensorAttachmentItemSource source = item as SensorAttachmentItemSource;
                                if (null != source)
                                {
                                    if (source.Sensor.Key == d.key)
                                    {
                                        this.lvSensors.SelectedItem = item;
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            this.UpdateTWButtonsState();
        }

        /// <summary>
        /// Hands the polygon to Master.addPolygon and goes on only if its key is then valid in
        /// TISF. With a single sensor, the polygon is attached to it. The addition is committed and
        /// all polygon views are rebuilt with the new key selected.
        /// </summary>
        private void AddPolygon(PolygonSettings pp)
        {
            // Read before any change, because fillExistingPolygons later gives the placeholder the
            // next free key and pk must still name the polygon just added.
            int pk = pp.Key;
            Master.addPolygon(pp);
            if (this.tisf.validPolygonKey(pk))
            {
                if (1 == this.SensorList.Count)
                {
                    AttachPoly(this.tisf.Polygons[pk], this.SensorList[0].Sensor);
                    // internSelectionChanged keeps the refilled priority list from moving the
                    // selection, and the finally clears it even if the refresh throws.
                    try
                    {
                        this.internSelectionChanged = true;
                        this.updateSensorPolygons(this.SensorList[0].Sensor);
                    }
                    finally
                    {
                        this.internSelectionChanged = false;
                    }
                }

                this.CommitChange(pp, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Polygon);
                this.fillExistingPolygons(pk);
            }
        }

        /// <summary>
        /// Chooses the key to show next, commits the removal while the polygon still exists,
        /// removes it through Master and rebuilds the polygon views and sensor panels. The
        /// placeholder key is ignored. A key missing from TISF still goes to Master.removePolygon,
        /// but without a commit.
        /// </summary>
        private void RemovePolygon(int key)
        {
            if (key == this.newPolygon.Key)
            {
                return;
            }
            PolygonSettings ps = this.tisf.validPolygonKey(key) ? this.tisf.Polygons[key] : null;
            // k becomes the first listed polygon when the removed one is not first, or the second
            // one when it is. -1 means none is chosen yet, and -2 marks that the removed key came
            // first. With keys [4, 7, 9, 12], removing 7 gives 4 and removing 4 gives 7. With two
            // items or fewer, k stays -1 and fillExistingPolygons picks the first remaining key.
            int k = -1;
            if (2 < this.lbPolygons.Items.Count)
            {
                for (int i = 0; i < this.lbPolygons.Items.Count - 1; ++i)
                {
                    if ((this.lbPolygons.Items[i] as PolygonSettings).Key == key)
                    {
                        if (0 <= k)
                        {
                            break;
                        }
                        k = -2;
                        continue;
                    }
                    if (-1 == k)
                    {
                        k = (this.lbPolygons.Items[i] as PolygonSettings).Key;
                    }
                    if (-2 == k)
                    {
                        k = (this.lbPolygons.Items[i] as PolygonSettings).Key;
                        break;
                    }
                }
            }
            if (null != ps)
            {
                this.CommitChange(ps, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_removed);
            }
            Master.removePolygon(key);
            this.fillExistingPolygons(k);
            this.updateSensorPolygons();
        }

        /// <summary>
        /// Hides the background worker's info area. Many handlers call this first so a stale load
        /// or apply result disappears once the user acts again.
        /// </summary>
        private void ResetInfo()
        {
            if (this.BGWInfo != null)
            {
                this.BGWInfo.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Null when no row is selected or the selected item is not a SensorAttachmentItemSource.
        /// </summary>
        private SensorSettings SelectedSensor
        {
            get
            {
                return (this.lvSensors.SelectedItem as SensorAttachmentItemSource)?.Sensor;
            }
        }

        /// <summary>
        /// Makes key the shown polygon. A key that is already shown is ignored. A valid TISF key
        /// shows the parameter proxy and offers Remove only above the minimum polygon count. Any
        /// other key falls back to the placeholder and hides the proxy. Add is offered below the
        /// maximum count, then fillData syncs the list and editor.
        /// </summary>
        private void Select(int key)
        {
            if (this.selectedPolygon == key)
            {
                return;
            }
            this.PolygonSelectCtrl.Selected = key;
            if (this.tisf.validPolygonKey(key))
            {
                this.selectedPolygon = key;
                this.PolygonCtrl.Selected = this.selectedPolygon;
                // For example, with a minimum of 1, Remove is hidden while one polygon exists and
                // shown when there are two.
                this.RemoveBtn.Visibility = this.tisf.Polygons.Count > TMEMControl.Settings.MinPolygonNumber ? Visibility.Visible : Visibility.Collapsed;
                this.PolygonCtrl.Show(true);
            }
            else
            {
                this.selectedPolygon = this.newPolygon.Key;
                this.RemoveBtn.Visibility = Visibility.Collapsed;
                this.PolygonCtrl.Show(false);
                this.PolygonCtrl.Selected = this.selectedPolygon;
            }
            this.AddBtn.Visibility = this.tisf.Polygons.Count < TMEMControl.Settings.MaxPolygonNumber ? Visibility.Visible : Visibility.Collapsed;
            this.fillData();
            this.TMEMControl.Invalidate();
        }

        /// <summary>
        /// Rebuilds the polygon proxy from all TISF keys, resets the placeholder to the next free
        /// key, rebinds lbPolygons and selects key. A negative key means the first TISF polygon, or
        /// the placeholder when there are none.
        /// </summary>
        private void fillExistingPolygons(int key)
        {
            this.PolygonSelectCtrl.Reset();
            foreach (var ps in this.tisf.Polygons.Values)
            {
                if (key < 0)
                {
                    key = ps.Key;
                }
                this.PolygonSelectCtrl.AddPolygon(ps.Key);
            }
            ((PolygonSettings)this.newPolygon).SettingsList.Clear();
            this.newPolygon.Key = TISFSettings.findNextKey(this.tisf.Polygons.Keys);
            // Makes the Select call below run even when key equals the previous selection, so the
            // editor is reloaded after the rebuild.
            this.selectedPolygon = -1;
            try
            {
                // Setting null first forces the list to re-read the Values collection. Exceptions
                // during the rebinding are swallowed.
                this.lbPolygons.ItemsSource = null;
                this.lbPolygons.ItemsSource = Master.settings.TISF.Polygons.Values;
            }
            catch
            {
            }
            this.Select(key < 0 ? this.newPolygon.Key : key);
        }

        /// <summary>
        /// Loads the selected polygon into the editor, or the placeholder when selectedPolygon is
        /// not a TISF key. Selecting the polygon in the list can raise OnlbSelectionChanged, whose
        /// Select call then returns early because the key is already shown.
        /// </summary>
        private void fillData()
        {
            PolygonSettings ps = this.newPolygon;
            if (this.tisf.validPolygonKey(this.selectedPolygon))
            {
                ps = this.tisf.Polygons[this.selectedPolygon];
            }
            // The placeholder is not in the list, so the list selection is cleared instead.
            if (this.selectedPolygon == this.newPolygon.Key)
            {
                this.lbPolygons.SelectedIndex = -1;
            }
            else
            {
                this.lbPolygons.SelectedItem = ps;
            }
            this.setToPolygon(ps);
            this.ResetInfo();
        }

        /// <summary>
        /// Copies a polygon into every editor control. inSetPolygon is held for the whole copy so
        /// TrackFlag_Changed and Targets_Changed ignore the boxes ticked here. The finally clears
        /// it even if a step throws.
        /// </summary>
        private void setToPolygon(PolygonSettings polygon)
        {
            try
            {
                // The priority list is only moved to the polygon when the selected sensor has it
                // attached.
                if (this.SensorPolygons.Items.Contains(polygon))
                {
                    this.SensorPolygons.SelectedItem = polygon;
                }
                this.inSetPolygon = true;
                switch (polygon.Type)
                {
                    case PolygonType.DIRECTION: { this.rbDirection.IsChecked = true; break; }
                    case PolygonType.LIMIT: { this.rbLimit.IsChecked = true; break; }
                    case PolygonType.DISABLE: { this.rbIgnore.IsChecked = true; break; }
                }
                switch (polygon.Direction)
                {
                    case PolygonDirection.APPROACHING:
                        {
                            this.btnDirection.IsChecked = false;
                            break;
                        }
                    case PolygonDirection.RECEDING:
                        {
                            this.btnDirection.IsChecked = true;
                            break;
                        }
                }
                // The editor's expander, sliders and bindings all take the same polygon as
                // DataContext, so they edit that object directly.
                this.colorPicker.DrawingColor = polygon.Color;
                this.expPolygonSettings.DataContext = polygon;
                this.rsXSpeed.DataContext = polygon;
                this.rsYSpeed.DataContext = polygon;
                this.rsXSpeed_RRV.DataContext = polygon;
                this.rsYSpeed_RRV.DataContext = polygon;
                // Box i is ticked only when every bit of flag i is set in the mask. For example,
                // with mask 0b0110, a flag of 0b0010 is ticked and a flag of 0b1000 is not.
                for (int i = 0; i < visibleTrackFlags.Count; i++)
                {
                    (this.InLimitTrackFlags.Children[i] as CheckBox).IsChecked = (polygon.PolygonTrackFlagsInSpeedRange & (uint)visibleTrackFlags[i]) == (uint)visibleTrackFlags[i];
                }
                for (int i = 0; i < visibleTrackFlags.Count; i++)
                {
                    (this.OutLimitTrackFlags.Children[i] as CheckBox).IsChecked = (polygon.PolygonTrackFlagsOutOfSpeedRange & (uint)visibleTrackFlags[i]) == (uint)visibleTrackFlags[i];
                }
                for (int i = 0; i < visibleTargetFlags.Count; i++)
                {
                    (this.TargetsFlags.Children[i] as CheckBox).IsChecked = (polygon.PolygonTargetFlags & (uint)visibleTargetFlags[i]) == (uint)visibleTargetFlags[i];
                }
                for (int i = 0; i < visibleTrackFlagsSMv3.Count; i++)
                {
                    (this.InLimitTrackFlags_SMv3.Children[i] as CheckBox).IsChecked = (polygon.PolygonTrackFlagsInSpeedRangeSMv3 & (uint)visibleTrackFlagsSMv3[i]) == (uint)visibleTrackFlagsSMv3[i];
                }
                for (int i = 0; i < visibleRadarDetFlagsSMv3.Count; i++)
                {
                    (this.RadarDetectionFlags_SMv3.Children[i] as CheckBox).IsChecked = (polygon.PolygonRadarDetectionFlagsSMv3 & (uint)visibleRadarDetFlagsSMv3[i]) == (uint)visibleRadarDetFlagsSMv3[i];
                }
                this.Coordinates.Header = DialogLayoutHelpers.ExpanderHeader(Properties.Resources.str_TWPolygons_CoordinatesHeader + " " + HMIUnitConverter.distanceShortConverter.UnitTextEmbraced);
                // ItemsSource is detached while the list is refilled and reattached afterwards,
                // then refreshed.
                this.CoordToShow.Clear();
                this.icCoordinates.ItemsSource = null;
                // Metres show two decimals and other length units none.
                int decimals = HMIUnitConverter.distanceShortConverter.Unit == HMIUnitConverter.LengthUnits.Metre ? 2 : 0;
                // A polygon without points leaves the coordinate list empty.
                if (polygon?.PointList?.Any() ?? false)
                {
                    foreach (var pnt in polygon?.PointList)
                    {
                        this.CoordToShow.Add(new BindablePoint(UnitPosition(pnt, decimals)) { NumberDecimals = decimals });
                    }
                }
                this.icCoordinates.ItemsSource = this.CoordToShow;
                this.icCoordinates.Items.Refresh();
            }
            finally
            {
                this.inSetPolygon = false;
            }
        }

        /// <summary>
        /// Converts a point stored in metres to the short distance unit and rounds each axis. For
        /// example, 1.234 m shown with two decimals becomes 1.23.
        /// </summary>
        private Point UnitPosition(PointF pos, int NumberDecimals)
        {
            return new Point(
                Math.Round((double)HMIUnitConverter.convertLengthValue(pos.X, HMIUnitConverter.LengthUnits.Metre, HMIUnitConverter.distanceShortConverter.Unit), NumberDecimals),
                Math.Round((double)HMIUnitConverter.convertLengthValue(pos.Y, HMIUnitConverter.LengthUnits.Metre, HMIUnitConverter.distanceShortConverter.Unit), NumberDecimals)
            );
        }

        /// <summary>
        /// Keeps the polygon settings expander and the sensor assignment expander mutually
        /// exclusive when the user opens one. It is skipped while the master is expanding wizard
        /// content itself.
        /// </summary>
        private void Box_Expanded(object sender, RoutedEventArgs e)
        {
            if (Master.ExpandingWizardContent)
            {
                return;
            }
            this.ResetInfo();
            if ((sender == this.expPolygonSettings) && (this.expSensorAsignments != null))
            {
                this.expSensorAsignments.IsExpanded = false;
            }
            if ((sender == this.expSensorAsignments) && (this.expPolygonSettings != null))
            {
                this.expPolygonSettings.IsExpanded = false;
            }
        }

        /// <summary>
        /// Rewrites the speed headers with the current unit and makes each slider text binding
        /// convert its value again. A unit change does not change the bound LowerValue or
        /// UpperValue, so nothing else would refresh the texts.
        /// </summary>
        private void updateUnits()
        {
            this.gbSpeed.Header = DialogLayoutHelpers.ExpanderHeader(SmartFrame.Basic.Properties.Resources.str_LimitsCapitalized + ": " + Properties.Resources.str_Speed + " [" + HMIUnitConverter.speedHourConverter.UnitText + "]");
            // The RRV group shows the same speed unit header as the main one.
            this.gbSpeed_RRV.Header = gbSpeed.Header;
            this.rsXSpeed.LowerValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.rsXSpeed.UpperValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.rsYSpeed.LowerValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.rsYSpeed.UpperValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.rsXSpeed_RRV.LowerValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.rsXSpeed_RRV.UpperValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.rsYSpeed_RRV.LowerValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.rsYSpeed_RRV.UpperValueTxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// Only for tool wizard pages with an IW context. It asks the context for the differences
        /// of the selected sensor (-1 when none is selected) and of all sensors, and emphasizes
        /// Apply and Apply All when something is unapplied.
        /// </summary>
        private void UpdateTWButtonsState()
        {
            if (false == this.isToolWizard || null == this.Master || null == this.Master.contextIW)
            {
                return;
            }
            this.Master.contextIW.GetChanges(this.SelectedSensor != null ? this.SelectedSensor.Key : -1, out var Single, out var All);
            this.ApplyAllBtn.Emphasized = !All.AreAllSettingsEqual;
            this.ApplyBtn.Emphasized = !Single.AreAllSettingsEqual;
        }

        /// <summary>
        /// Commits against the sensor selected in lvSensors.
        /// </summary>
        private void CommitChange(CompareTISFResult change, string UndoRedoInfo)
        {
            this.CommitChange(this.SelectedSensor, change, UndoRedoInfo);
        }

        /// <summary>
        /// Settings changes on this page go through here so the wizard context records them under
        /// UndoRedoInfo and the Apply button emphasis follows them.
        /// </summary>
        private void CommitChange(object s, CompareTISFResult change, string UndoRedoInfo)
        {
            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
            // Even in the HMI thread, the buttons doesn't get updated, yet. (No idea, why, because the print to HMI works..., but Invoke seem to be the fix)
            this.Dispatcher.Invoke(this.UpdateTWButtonsState);
        }

        /// <summary>
        /// Delete removes the selected polygon. The handler is attached to the window only between
        /// OnPageEnter and OnPageLeave, and RemovePolygon ignores the placeholder.
        /// </summary>
        private void TWPolygones_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.ResetInfo();
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                this.RemovePolygon(this.selectedPolygon);
            }
        }

        /// <summary>
        /// Removes the page's selected polygon. RemovePolygon does nothing for the placeholder.
        /// </summary>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            this.RemovePolygon(this.selectedPolygon);
        }

        /// <summary>
        /// Builds a drop in screen pixels and converts it to world coordinates. For an 800 by 600
        /// view, start is (384, 335), p0 is (416, 335) and p1 is (384, 265): a 32 by 70 pixel
        /// rectangle centred on (400, 300). v0 and v1 are the world-space edge vectors from start.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            PolygonAddProxy.Data d = new PolygonAddProxy.Data();
            Point p = new Point((double)this.TMEMControl.Width / 2.0 - 16.0, (double)this.TMEMControl.Height / 2.0 + 35.0);
            Point p0 = new Point(p.X + 32.0, p.Y);
            Point p1 = new Point(p.X, p.Y - 70.0);
            d.start = this.TMEMControl.ScreenToWorld(p);
            d.v0 = this.TMEMControl.ScreenToWorld(p0) - d.start;
            d.v1 = this.TMEMControl.ScreenToWorld(p1) - d.start;
            d.action = PolygonAddProxy.Action.Drop;
            this.AddPolygonControl_Execute(sender, d);
        }

        /// <summary>
        /// Called before the handler is attached to a newly selected polygon, so the selected
        /// polygon's point list is the only one on which this page has attached it.
        /// </summary>
        private void resetPolygonEventAttachment()
        {
            foreach (var ps in this.tisf.Polygons.Values)
            {
                ps.PointList.CollectionChanged -= this.OnCoordinateCollectionChanged;
            }
        }

        /// <summary>
        /// Moves the coordinate watch to the newly selected polygon and shows it, then refreshes
        /// the sensor rows and flag visibility. With the selection cleared, only the coordinate
        /// display is detached and the rest refreshed.
        /// </summary>
        private void OnlbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ResetInfo();
            this.icCoordinates.ItemsSource = null;
            if (lbPolygons.SelectedItem != null)
            {
                this.resetPolygonEventAttachment();
                ((PolygonSettings)lbPolygons.SelectedItem).PointList.CollectionChanged += this.OnCoordinateCollectionChanged;
                this.Select(((PolygonSettings)this.lbPolygons.SelectedItem).Key);
            }
            this.lvSensors.Items.Refresh();
            UpdatePolygonParameterUI();
        }

        /// <summary>
        /// Update polygonparameter ui element visibility based on enabled RRF or TISF flags
        /// </summary>
        private void UpdatePolygonParameterUI()
        {
            // Both flag groups start hidden and are switched on by the sensors inspected below.
            Visibility showTrackTisf = Visibility.Collapsed;
            Visibility showTrackRRF = Visibility.Collapsed;

            var selectedPolygon = this.lbPolygons.SelectedItem as PolygonSettings;
            // Walk through all sensors that are checked. If one sensor is RRF, the RRF flags will be visible; if one sensor is TISF, the TISF flags will be visible.
            if (selectedPolygon != null)
            {
                // For an attached polygon, each of its sensors is checked, stopping once both
                // groups are visible. An unattached polygon uses the selected sensor row instead.
                if (selectedPolygon.Sensors.Count > 0)
                {
                    foreach (int sensorKey in selectedPolygon.Sensors)
                    {
                        ShowPolygonParametersBasedOnSensorSelection(sensorKey, ref showTrackTisf, ref showTrackRRF);
                        if (Visibility.Visible == showTrackTisf && Visibility.Visible == showTrackRRF)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    ShowPolygonParametersBasedOnSensorSelection(ref showTrackTisf, ref showTrackRRF);
                }
                //sets a polygon to rrf if visibility os showTrackRRF is visible
                selectedPolygon.IsRRF = (showTrackRRF == Visibility.Visible);
                // An RRF polygon is moved off the Direction type onto Limit.
                if (selectedPolygon.IsRRF)
                {
                    if (this.rbDirection.IsChecked.Value)
                    {
                        this.rbLimit.IsChecked = true;
                    }
                }
            }
            else
            {
                ShowPolygonParametersBasedOnSensorSelection(ref showTrackTisf, ref showTrackRRF);
            }

            // The TISF and RRF groups are shown independently, so a polygon attached to both kinds
            // of sensor shows both groups.
            this.LimitTrack.Visibility = showTrackTisf;
            this.GlobalTargets.Visibility = showTrackTisf;
            this.inLimitTrack.Visibility = showTrackTisf;
            this.outLimitTrack.Visibility = showTrackTisf;
            this.Targets.Visibility = showTrackTisf;

            this.RRFTrackingFlags.Visibility = showTrackRRF;
            this.RRFRadarDetectionFlags.Visibility = showTrackRRF;
            this.inLimitTrackSMv3.Visibility = showTrackRRF;
            this.radarDetectionSMv3.Visibility = showTrackRRF;
        }

        /// <summary>
        /// With no selected sensor row, both visibilities stay as they were, which here means
        /// hidden.
        /// </summary>
        private void ShowPolygonParametersBasedOnSensorSelection(ref Visibility limitTrackVisibility, ref Visibility rrfFTrackingFlagsVisibility)
        {
            SensorAttachmentItemSource item = this.lvSensors.SelectedItem as SensorAttachmentItemSource;
            if (item != null)
            {
                ShowPolygonParametersBasedOnSensorSelection(item.Sensor.Key, ref limitTrackVisibility, ref rrfFTrackingFlagsVisibility);
            }
        }

        /// <summary>
        /// Only ever switches groups on, never off, so results add up across sensors. A known SMv3
        /// device shows the RRF group and any other known device the TISF group. A sensor without a
        /// device proxy shows both.
        /// </summary>
        private void ShowPolygonParametersBasedOnSensorSelection(int sensorKey, ref Visibility limitTrackVisibility, ref Visibility rrfFTrackingFlagsVisibility)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            if (proxy != null)
            {
                if (proxy.IsSMv3())
                {
                    rrfFTrackingFlagsVisibility = Visibility.Visible;
                }
                else
                {
                    limitTrackVisibility = Visibility.Visible;
                }
            }
            else
            {
                limitTrackVisibility = Visibility.Visible;
                rrfFTrackingFlagsVisibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// With no sensor, clears the button texts and tool tips and collapses the assignment
        /// expander. Otherwise it labels Load and Apply with the sensor's name and highlights the
        /// sensor in the view. Button state, polygon list, beams and flag visibility then follow
        /// the selection.
        /// </summary>
        private void OnlbSensorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ResetInfo();
            SensorSettings settings = this.SelectedSensor;
            if (settings == null)
            {
                this.LoadBtn.BottomRowText = string.Empty;
                this.ApplyBtn.BottomRowText = string.Empty;
                this.LoadBtn.ToolTip = string.Empty;
                this.ApplyBtn.ToolTip = string.Empty;
                this.expSensorAsignments.IsExpanded = false;
                this.expSensorAsignments.Header = DialogLayoutHelpers.ExpanderHeader(Properties.Resources.str_newSensorName);
            }
            else
            {
                this.LoadBtn.BottomRowText = settings.HMIName;
                this.ApplyBtn.BottomRowText = settings.HMIName;
                this.ApplyBtn.ToolTip = string.Empty;
                this.LoadBtn.ToolTip = string.Format(Properties.Resources.str_TWPolygons_btnLoad_tt, settings.HMIName);
                this.SensorSelectCtrl.Selected = settings.Key;
            }
            this.UpdateTWButtonsState();
            this.updateSensorPolygons(settings);
            UpdatePolygonParameterUI();
        }

        /// <summary>
        /// Fills the panels that depend on sensor s: priority grid, beam visibility, the polygon
        /// list in the sensor's order and the sensor-wide flag boxes. A null s shows all beams and
        /// returns right after them.
        /// </summary>
        private void updateSensorPolygons(SensorSettings s)
        {
            // The lifted comparison is false for a null s, so no sensor or zero polygons hides the
            // priority grid. expPolygon is then forced open but never closed here.
            this.gridPriority.Visibility = 0 < s?.Polygons?.Count ? Visibility.Visible : Visibility.Collapsed;
            this.expPolygon.IsExpanded |= Visibility.Collapsed == this.gridPriority.Visibility;

            #region Sensor beams
            // show all beams when no sensor is selected, otherwise only the beam of the selected sensor.
            foreach (SensorSettings s2 in this.tisf.Sensors.Values)
            {
                TMEMControl.Settings.SetSensorBeamVisible(s2.SensorNr, (null == s) || (s2 == s));
            }
            if (null == s)
            {
                return;
            }
            #endregion

            // Opens the assignment expander when polygon settings are collapsed, and never closes
            // it.
            this.expSensorAsignments.IsExpanded |= !this.expPolygonSettings.IsExpanded;
            this.expSensorAsignments.Header = DialogLayoutHelpers.ExpanderHeader(s.HMIName + " " + GetStatisticModuleInfo(s));
            this.ApplyBtn.ToolTip = string.Format(Properties.Resources.str_TWPolygons_btnApply_tt, s.HMIName, this.getPolygonsOfSensorStr(s));
            this.PolyList.Clear();
            // Keys missing from TISF are skipped, so PolyList can be shorter than s.Polygons.
            // UpdatePolygonList below then writes the shown list back to the selected sensor
            // without those keys.
            foreach (int pk in s.Polygons)
            {
                if (this.tisf.validPolygonKey(pk))
                {
                    this.PolyList.Add(this.tisf.Polygons[pk]);
                }
            }
            this.SensorPolygons.Items.Refresh();
            // Going through -1 forces a SelectionChanged for the first polygon. Callers that must
            // keep the current selection set internSelectionChanged around this call.
            this.SensorPolygons.SelectedIndex = -1;
            this.SensorPolygons.SelectedIndex = 0;
            this.UpdatePolygonList();

            try
            {
                // Guards the sensor-wide boxes the same way setToPolygon guards the polygon boxes,
                // so loading them neither writes back nor commits.
                this.inSetPolygon = true;

                for (int i = 0; i < visibleTrackFlags.Count; i++)
                {
                    (this.GlobalTrackFlags.Children[i] as CheckBox).IsChecked = (s.GeneralTrackFlag & (uint)visibleTrackFlags[i]) == (uint)visibleTrackFlags[i];
                }
                for (int i = 0; i < visibleTargetFlags.Count; i++)
                {
                    (this.GlobalTargetsFlags.Children[i] as CheckBox).IsChecked = (s.GeneralTargetFlag & (uint)visibleTargetFlags[i]) == (uint)visibleTargetFlags[i];
                }
                for (int i = 0; i < visibleRadarDetFlagsSMv3.Count; i++)
                {
                    (this.GlobalRadarDetectionFlags_SMv3.Children[i] as CheckBox).IsChecked = (s.GeneralRadarDetectionFlagSMv3 & (uint)visibleRadarDetFlagsSMv3[i]) == (uint)visibleRadarDetFlagsSMv3[i];
                }

                for (int i = 0; i < visibleTrackFlagsSMv3.Count; i++)
                {
                    (this.GlobalTrackFlags_SMv3.Children[i] as CheckBox).IsChecked = (s.GeneralTrackFlagSMv3 & (uint)visibleTrackFlagsSMv3[i]) == (uint)visibleTrackFlagsSMv3[i]; 
                }
            }
            finally
            {
                this.inSetPolygon = false;
            }
        }

        /// <summary>
        /// Refreshes the selected sensor's panels without letting the priority list change the
        /// shown polygon. It then builds the Apply All tool tip from the active sensors, one line
        /// each in the form name {polygon names}.
        /// </summary>
        private void updateSensorPolygons()
        {
            try
            {
                this.internSelectionChanged = true;
                this.updateSensorPolygons(this.SelectedSensor);
            }
            finally
            {
                this.internSelectionChanged = false;
            }
            string applyAllTT = Properties.Resources.str_TWPolygons_btnApplyAll_tt;
            foreach (var s in Master.settings.TISF.Sensors.Values)
            {
                if (s.IsActive)
                {
                    applyAllTT += "\n" + s.HMIName + " {" + this.getPolygonsOfSensorStr(s) + "}";
                }
            }
            this.ApplyAllBtn.ToolTip = new TextBlock { Text = applyAllTT };
        }

        /// <summary>
        /// Joins the HMI names of the sensor's valid polygons with ", " and cuts the trailing
        /// separator. For example, A and B give "A, B". A null sensor or no valid polygons gives an
        /// empty string.
        /// </summary>
        private string getPolygonsOfSensorStr(SensorSettings s)
        {
            string str = string.Empty;
            if (null != s)
            {
                foreach (int pk in s.Polygons)
                {
                    if (Master.settings.TISF.validPolygonKey(pk))
                    {
                        str += Master.settings.TISF.Polygons[pk].HMIName + ", ";
                    }
                }
            }
            if (2 < str.Length)
            {
                return str.Substring(0, str.Length - 2);
            }
            return str;
        }

        /// <summary>
        /// Sets the selected polygon's type from the radio button that raised the event and keeps
        /// the ignore_targets bit in step: set for Ignore, cleared for Direction and Limit. The
        /// change is then committed.
        /// </summary>
        private void OnrbTypeChanged(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            if (null == this.lbPolygons.SelectedItem)
            {
                return;
            }
            PolygonSettings mpo = this.lbPolygons.SelectedItem as PolygonSettings;
            if (sender == this.rbDirection)
            {
                mpo.Type = PolygonType.DIRECTION;
                mpo.PolygonTargetFlags = mpo.PolygonTargetFlags & ~(uint)GeneralTargetFlags.ignore_targets;
            }
            else
            if (sender == this.rbLimit)
            {
                mpo.Type = PolygonType.LIMIT;
                mpo.PolygonTargetFlags = mpo.PolygonTargetFlags & ~(uint)GeneralTargetFlags.ignore_targets;
            }
            else
            if (sender == this.rbIgnore)
            {
                mpo.Type = PolygonType.DISABLE;
                mpo.PolygonTargetFlags = mpo.PolygonTargetFlags | (uint)GeneralTargetFlags.ignore_targets;
            }
            this.CommitChange(mpo, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TargetFlags);
        }

        /// <summary>
        /// The toggle's checked state means RECEDING and unchecked means APPROACHING. setToPolygon
        /// uses the same mapping when loading a polygon.
        /// </summary>
        private void OnbtnDirectionChanged(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            if (null == this.lbPolygons.SelectedItem)
            {
                return;
            }
            PolygonSettings mpo = this.lbPolygons.SelectedItem as PolygonSettings;
            mpo.Direction = this.btnDirection.IsChecked.Value ? PolygonDirection.RECEDING : PolygonDirection.APPROACHING;
            this.CommitChange(mpo, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.polygonType_Direction);
        }

        /// <summary>
        /// Set by the collection-change event, then read and cleared by the timer handler.
        /// </summary>
        private bool RefreshCoordinates { get; set; }

        private void OnCoordinateCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RefreshCoordinates = true;
        }

        /// <summary>
        /// Runs on a timer thread every 100 ms. When points have changed, it picks the selected
        /// polygon or the placeholder and reloads the editor with it on the UI thread through a
        /// blocking Dispatcher.Invoke.
        /// </summary>
        private void OnTimerElapsed(object sender, EventArgs e)
        {
            if (this.RefreshCoordinates)
            {
                PolygonSettings ps = this.newPolygon;
                if (this.tisf.validPolygonKey(this.selectedPolygon))
                {
                    ps = this.tisf.Polygons[this.selectedPolygon];
                }
                this.Dispatcher.Invoke(new Action(() => { this.setToPolygon(ps); }));
                this.RefreshCoordinates = false;
            }
        }

        /// <summary>
        /// Runs on each text change, so typing in a real polygon's name raises one commit per
        /// change. The placeholder gets no commit, but the list's selected item is redrawn either
        /// way.
        /// </summary>
        private void OnPolygonTextChanged(object sender, TextChangedEventArgs e)
        {
            this.ResetInfo();
            if (this.tisf.validPolygonKey(this.selectedPolygon))
            {
                // A name edit is committed under its own description.
                this.Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, this.tisf.Polygons[this.selectedPolygon].HMIName + " " + SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Name);
            }
            this.TMEMControl.polygonRenderer.Invalidate(this.lbPolygons.SelectedItem);
            this.TMEMControl.Invalidate();
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            this.adjustSensorColumn();
        }

        private void lvSensors_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.adjustSensorColumn();
        }

        /// <summary>
        /// Stretches the second grid column over the width left after the first, minus 20. For
        /// example, a 300 wide list with a 100 wide first column gives 180. Views with fewer than
        /// two columns are left alone.
        /// </summary>
        private void adjustSensorColumn()
        {
            GridView dv = this.lvSensors.View as GridView;
            if (null != dv)
            {
                if (2 <= dv.Columns.Count)
                {
                    GridViewColumnCollection gvc = dv.Columns;
                    gvc[1].Width = this.lvSensors.ActualWidth - gvc[0].ActualWidth - 20.0;
                }
            }
        }

        /// <summary>
        /// Applies the picked colour to the polygon selected in the list, commits it and redraws
        /// that polygon. With nothing selected, for example while the placeholder is shown, the
        /// colour is not stored.
        /// </summary>
        private void colorPicker_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            this.ResetInfo();
            PolygonSettings ps = this.lbPolygons.SelectedItem as PolygonSettings;
            if (null == ps)
            {
                return;
            }
            ps.Color = this.colorPicker.DrawingColor;
            // A colour change is committed like the name edit.
            this.Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, ps.HMIName + " " + SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Color);
            this.TMEMControl.polygonRenderer.Invalidate(ps);
        }

        /// <summary>
        /// Opening a speed group closes the flag groups of its own kind: the TISF groups for
        /// gbSpeed and the SMv3 groups for gbSpeed_RRV.
        /// </summary>
        private void gbSpeed_Expanded(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            if ((sender.Equals(this.gbSpeed)) && (this.gbSpeed.IsExpanded))
            {
                if (this.inLimitTrack != null)
                {
                    this.inLimitTrack.IsExpanded = false;
                }
                if (this.outLimitTrack != null)
                {
                    this.outLimitTrack.IsExpanded = false;
                }
                if (null != this.Targets)
                {
                    this.Targets.IsExpanded = false;
                }
            }
            if ((sender.Equals(this.gbSpeed_RRV)) && (this.gbSpeed_RRV.IsExpanded))
            {
                if (this.inLimitTrackSMv3 != null)
                {
                    this.inLimitTrackSMv3.IsExpanded = false;
                }
                if (this.outLimitTrack != null)
                {
                    this.radarDetectionSMv3.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Opening or closing one flag group applies the same state to every other TISF and SMv3
        /// flag group. Opening any of them also closes both speed groups.
        /// </summary>
        private void flags_Expanded(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            if (sender is Expander)
            {
                Expander exp = sender as Expander;

                if (exp != this.inLimitTrack && this.inLimitTrack != null)
                {
                    this.inLimitTrack.IsExpanded = exp.IsExpanded;
                }
                if (exp != this.outLimitTrack && this.outLimitTrack != null)
                {
                    this.outLimitTrack.IsExpanded = exp.IsExpanded;
                }
                if (exp != this.Targets && this.Targets != null)
                {
                    this.Targets.IsExpanded = exp.IsExpanded;
                }
                if (exp != this.inLimitTrackSMv3 && this.inLimitTrackSMv3 != null)
                {
                    this.inLimitTrackSMv3.IsExpanded = exp.IsExpanded;
                }
                if (exp != this.radarDetectionSMv3 && this.radarDetectionSMv3 != null)
                {
                    this.radarDetectionSMv3.IsExpanded = exp.IsExpanded;
                }

                if (exp.IsExpanded && null != this.gbSpeed)
                {
                    this.gbSpeed.IsExpanded = false;
                }
                if (exp.IsExpanded && null != this.gbSpeed_RRV)
                {
                    this.gbSpeed_RRV.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// True while setToPolygon or updateSensorPolygons load values into the boxes. The two flag
        /// handlers then skip writing back and committing.
        /// </summary>
        private bool inSetPolygon { get; set; }

        /// <summary>
        /// Rebuilds the whole mask of the box's panel from its check boxes instead of toggling one
        /// bit. Bits of flags without a box therefore come from the panel's default mask, not from
        /// the stored value. The Parent of the box decides which sensor or polygon mask is written.
        /// </summary>
        private void TrackFlag_Changed(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            CheckBox cb = sender as CheckBox;
            if (null == cb)
            {
                return;
            }
            if (!this.inSetPolygon)
            {
                if (cb.Parent == this.GlobalTrackFlags)
                {
                    SensorSettings mso = this.SelectedSensor;
                    if (null != mso)
                    {
                        // For example, a default of 0b0001 with boxes for 0b0010 (ticked) and
                        // 0b0001 (unticked) gives 0b0010.
                        uint x = PolygonSettings.DefaultInSpeedTrackFlags;
                        for (int i = 0; i < this.GlobalTrackFlags.Children.Count; ++i)
                        {
                            if ((this.GlobalTrackFlags.Children[i] as CheckBox).IsChecked.Value)
                            {
                                x |= (uint)visibleTrackFlags[i];
                            }
                            else
                            {
                                x &= ~(uint)visibleTrackFlags[i];
                            }
                        }
                        mso.GeneralTrackFlag = x;

                        // When the converter returns true, the sensor panels are reloaded so the
                        // boxes show the mask again after conversion.
                        if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsToSMv3(mso))
                        {
                            this.updateSensorPolygons(mso);
                        }
                        this.CommitChange(mso, new CompareTISFResult() { HasEqualSensorPolygonSettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TrackFlags);
                    }
                }
                else if (cb.Parent == this.GlobalTrackFlags_SMv3)
                {
                    SensorSettings s = this.SelectedSensor;
                    if (null != s)
                    {
                        uint x = PolygonSettings.DefaultTrackFlagsSMv3;
                        for (int i = 0; i < this.GlobalTrackFlags_SMv3.Children.Count; ++i)
                        {
                            if ((this.GlobalTrackFlags_SMv3.Children[i] as CheckBox).IsChecked.Value)
                            {
                                x |= (uint)visibleTrackFlagsSMv3[i];
                            }
                            else
                            {
                                x &= ~(uint)visibleTrackFlagsSMv3[i];
                            }
                        }
                        s.GeneralTrackFlagSMv3 = x;
                        if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsFromSMv3(s))
                        {
                            this.updateSensorPolygons(s);
                        }
                        this.CommitChange(s, new CompareTISFResult() { HasEqualSensorPolygonSettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TrackFlags);
                    }
                }
                else
                {
                    // Polygon panels need a polygon selected in the list, so the placeholder never
                    // receives flags here.
                    if (null == this.lbPolygons.SelectedItem)
                    {
                        return;
                    }
                    PolygonSettings mpo = this.lbPolygons.SelectedItem as PolygonSettings;
                    if (cb.Parent == this.InLimitTrackFlags)
                    {
                        uint x = PolygonSettings.DefaultInSpeedTrackFlags;
                        for (int i = 0; i < this.InLimitTrackFlags.Children.Count; ++i)
                        {
                            if ((this.InLimitTrackFlags.Children[i] as CheckBox).IsChecked.Value)
                            {
                                x |= (uint)visibleTrackFlags[i];
                            }
                            else
                            {
                                x &= ~(uint)visibleTrackFlags[i];
                            }
                        }
                        mpo.PolygonTrackFlagsInSpeedRange = x;
                        if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsToSMv3(mpo))
                        {
                            this.fillData();
                        }
                    }
                    else if (cb.Parent == this.OutLimitTrackFlags)
                    {
                        uint x = PolygonSettings.DefaultOutSpeedTrackFlags;
                        for (int i = 0; i < this.OutLimitTrackFlags.Children.Count; ++i)
                        {
                            if ((this.OutLimitTrackFlags.Children[i] as CheckBox).IsChecked.Value)
                            {
                                x |= (uint)visibleTrackFlags[i];
                            }
                            else
                            {
                                x &= ~(uint)visibleTrackFlags[i];
                            }
                        }
                        // Only this mask is stored, with no SMv3 conversion step.
                        mpo.PolygonTrackFlagsOutOfSpeedRange = x;
                    }
                    else if (cb.Parent == this.InLimitTrackFlags_SMv3)
                    {
                        uint x = PolygonSettings.DefaultTrackFlagsSMv3;
                        for (int i = 0; i < this.InLimitTrackFlags_SMv3.Children.Count; ++i)
                        {
                            if ((this.InLimitTrackFlags_SMv3.Children[i] as CheckBox).IsChecked.Value)
                            {
                                x |= (uint)visibleTrackFlagsSMv3[i];
                            }
                            else
                            {
                                x &= ~(uint)visibleTrackFlagsSMv3[i];
                            }
                        }
                        mpo.PolygonTrackFlagsInSpeedRangeSMv3 = x;
                        if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsFromSMv3(mpo))
                        {
                            this.fillData();
                        }
                    }
                    // Each polygon panel commits here, whichever mask was changed.
                    this.CommitChange(mpo, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TrackFlags);
                }
            }
        }

        /// <summary>
        /// Same scheme as TrackFlag_Changed, applied to target masks and SMv3 radar detection masks
        /// for the selected sensor or polygon.
        /// </summary>
        private void Targets_Changed(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            CheckBox cb = sender as CheckBox;
            if (null == cb)
            {
                return;
            }
            if (!this.inSetPolygon)
            {
                uint n;
                if (cb.Parent == this.GlobalTargetsFlags)
                {
                    SensorSettings mso = this.SelectedSensor;
                    // Starts from the default target mask, so flags without a box keep default
                    // bits.
                    n = PolygonSettings.DefaultTargetFlags;
                    for (int i = 0; i < this.GlobalTargetsFlags.Children.Count; ++i)
                    {
                        if ((this.GlobalTargetsFlags.Children[i] as CheckBox).IsChecked.Value)
                        {
                            n |= (uint)visibleTargetFlags[i];
                        }
                        else
                        {
                            n &= ~(uint)visibleTargetFlags[i];
                        }
                    }
                    mso.GeneralTargetFlag = n;
                    if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsToSMv3(mso))
                    {
                        this.updateSensorPolygons(mso);
                    }
                    this.CommitChange(mso, new CompareTISFResult() { HasEqualSensorPolygonSettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TargetFlags);
                }
                else if (cb.Parent == this.GlobalRadarDetectionFlags_SMv3)
                {
                    SensorSettings s = this.SelectedSensor;
                    n = PolygonSettings.DefaultRadarDetectionFlagsSMv3;
                    for (int i = 0; i < GlobalRadarDetectionFlags_SMv3.Children.Count; ++i)
                    {
                        if ((GlobalRadarDetectionFlags_SMv3.Children[i] as CheckBox).IsChecked.Value)
                        {
                            n |= (uint)visibleRadarDetFlagsSMv3[i];
                        }
                        else
                        {
                            n &= ~(uint)visibleRadarDetFlagsSMv3[i];
                        }
                    }
                    s.GeneralRadarDetectionFlagSMv3 = n;
                    if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsFromSMv3(s))
                    {
                        this.updateSensorPolygons(s);
                    }
                    this.CommitChange(s, new CompareTISFResult() { HasEqualSensorPolygonSettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TargetFlags);
                }
                else
                {
                    if (null == this.lbPolygons.SelectedItem)
                    {
                        return;
                    }
                    PolygonSettings mpo = this.lbPolygons.SelectedItem as PolygonSettings;
                    if (cb.Parent == this.TargetsFlags)
                    {
                        // The polygon target mask is rebuilt from the default plus the visible
                        // boxes. This is why the ignore_targets bit set by OnrbTypeChanged falls
                        // back to its default here when that flag has no box.
                        n = PolygonSettings.DefaultTargetFlags;
                        for (int i = 0; i < this.TargetsFlags.Children.Count; ++i)
                        {
                            if ((this.TargetsFlags.Children[i] as CheckBox).IsChecked.Value)
                            {
                                n |= (uint)visibleTargetFlags[i];
                            }
                            else
                            {
                                n &= ~(uint)visibleTargetFlags[i];
                            }
                        }
                        mpo.PolygonTargetFlags = n;
                        if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsToSMv3(mpo))
                        {
                            this.fillData();
                        }
                    }
                    else if (cb.Parent == this.RadarDetectionFlags_SMv3)
                    {
                        n = PolygonSettings.DefaultRadarDetectionFlagsSMv3;
                        for (int i = 0; i < this.RadarDetectionFlags_SMv3.Children.Count; ++i)
                        {
                            if ((this.RadarDetectionFlags_SMv3.Children[i] as CheckBox).IsChecked.Value)
                            {
                                n |= (uint)visibleRadarDetFlagsSMv3[i];
                            }
                            else
                            {
                                n &= ~(uint)visibleRadarDetFlagsSMv3[i];
                            }
                        }

                        mpo.PolygonRadarDetectionFlagsSMv3 = n;
                        if (TISFBatchHelper.PolygonVersionConverter.ConvertFlagsFromSMv3(mpo))
                        {
                            this.fillData();
                        }
                    }
                    this.CommitChange(mpo, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_TargetFlags);
                }
            }
        }

        /// <summary>
        /// Double-clicking a sensor row or a polygon item toggles a sensor row's IsChecked, but
        /// only when both a polygon and a sensor row are selected. PropertyChangedHandler then
        /// commits the changed assignment.
        /// </summary>
        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var sndr = sender as ListViewItem; // as ListViewItem;
            if (null == sndr)
            {
                return;
            }
            SensorAttachmentItemSource sAI = sndr.Content as SensorAttachmentItemSource; // as SensorAttachmentItemSource;
            PolygonSettings pItem = sndr.Content as PolygonSettings; // as PolygonSettings;
            if (null != sAI)
            {
                pItem = this.lbPolygons.SelectedItem as PolygonSettings;
            }
            else
            if (null != pItem)
            {
                sAI = this.lvSensors.SelectedItem as SensorAttachmentItemSource;
            }
            if ((null == pItem) || (null == sAI))
            {
                return;
            }
            sAI.IsChecked = !sAI.IsChecked;
        }

        /// <summary>
        /// Load and Apply act on the selected sensor only when it is active. The All variants take
        /// every active sensor.
        /// </summary>
        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            object[] sensors = GetSensorsForBatch(false);
            this.Load(sensors);
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            object[] sensors = GetSensorsForBatch(false);
            this.Apply(sensors);
        }

        private void ButtonLoadAll_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            object[] sensors = GetSensorsForBatch(true);
            this.Load(sensors);
        }

        private void ButtonApplyAll_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            object[] sensors = GetSensorsForBatch(true);
            this.Apply(sensors);
        }

        /// <summary>
        /// Ignored while internSelectionChanged is set, so refilling a sensor's list does not
        /// change the shown polygon. The view is redrawn either way.
        /// </summary>
        private void SensorPolygons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ResetInfo();
            PolygonSettings p = this.SensorPolygons.SelectedItem as PolygonSettings;
            if ((null != p) && !this.internSelectionChanged)
            {
                this.Select(p.Key);
            }
            this.TMEMControl.Invalidate();
        }

        /// <summary>
        /// Replaces the selected sensor's key list with a new list built from PolyList, so the
        /// sensor's polygon priority matches the displayed order.
        /// </summary>
        private void UpdatePolygonList()
        {
            SensorSettings ms = this.SelectedSensor;
            if (null != ms)
            {
                ObservableList<int> newlist = new ObservableList<int>();
                foreach (var p in this.PolyList)
                {
                    newlist.Add(p.Key);
                }
                ms.Polygons = newlist;
            }
        }

        /// <summary>
        /// Moves the selected polygon one place up. For example, [A, B, C] with B selected becomes
        /// [B, A, C]. The first item stays where it is, and the new order goes to the sensor
        /// without a commit.
        /// </summary>
        private void UpBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            PolygonSettings p = SensorPolygons.SelectedItem as PolygonSettings;
            int i = this.PolyList.IndexOf(p);
            if (0 < i)
            {
                this.PolyList.Remove(p);
                this.PolyList.Insert(i - 1, p);
                SensorPolygons.SelectedItem = p;
                this.UpdatePolygonList();
            }
        }

        /// <summary>
        /// Moves the selected polygon one place down. For example, [A, B, C] with B selected
        /// becomes [A, C, B]. The last item stays where it is.
        /// </summary>
        private void DownBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ResetInfo();
            PolygonSettings p = SensorPolygons.SelectedItem as PolygonSettings;
            int i = this.PolyList.IndexOf(p);
            if (this.PolyList.Count - 1 > i)
            {
                this.PolyList.Remove(p);
                this.PolyList.Insert(i + 1, p);
                SensorPolygons.SelectedItem = p;
                this.UpdatePolygonList();
            }
        }

        /// <summary>
        /// Shared by the unit settings, the view control and the sensor list. A unit change
        /// reformats the editor. IsChecked of a sensor row commits the new assignment and
        /// refreshes. TISFSettings rebuilds the polygon views keeping the current polygon.
        /// SensorSynchronized refreshes only the flag visibility.
        /// </summary>
        private void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("GlobalLengthUnit"))
            {
                this.updateUnits();
                this.setToPolygon(this.tisf.validPolygonKey(this.selectedPolygon) ? this.tisf.Polygons[this.selectedPolygon] : this.newPolygon);
            }
            else
            if (e.PropertyName.Equals("IsChecked") && (sender is SensorAttachmentItemSource))
            {
                SensorAttachmentItemSource s = sender as SensorAttachmentItemSource;
                this.CommitChange(s.Sensor, new CompareTISFResult() { HasEqualPolygones = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Assignment + ": " + Properties.Resources.str_TWPolygones_Key);
                this.updateSensorPolygons();
                UpdatePolygonParameterUI();
            }
            else
            if (e.PropertyName == "TISFSettings")
            {
                this.fillExistingPolygons(this.lbPolygons.SelectedItem != null ? ((PolygonSettings)this.lbPolygons.SelectedItem).Key : -1);
            }
            else
            if (e.PropertyName.Equals("SensorSynchronized"))
            {
                UpdatePolygonParameterUI();
            }
        }

        /// <summary>
        /// Adds the loaded polygons through addExtPolygon from last to first and replaces each
        /// loaded entry with the returned settings. It commits with the "#noUndoRedoEvent"
        /// description and clears the sensor's load data. It always returns an empty string.
        /// </summary>
        private string TakeOverLoadResults(SensorSettings s)
        {
            SensorCompleteData scd = TMEMControl.getSensorLoadData(s.Key);

            for (int i = scd.polygons.Count - 1; i >= 0; i--)
            {
                PolygonSettings ps = this.tisf.addExtPolygon(scd.polygons[i], s);
                scd.polygons[i] = ps;
            }
            this.CommitChange(s, new CompareTISFResult() { HasEqualPolygones = false }, "#noUndoRedoEvent");
            TMEMControl.resetSensorData(s.Key);
            return string.Empty;
        }

        /// <summary>
        /// Has to run on the UI thread, which LoadPolygonSettingsGetBGW ensures through
        /// Dispatcher.Invoke. The polygon views are rebuilt once after all sensors, not per sensor.
        /// </summary>
        private string TakeOverLoadResults(
            List<SensorSettings> sList
        )
        {
            string res = string.Empty;

            foreach (SensorSettings s in sList)
            {
                res += " " + this.TakeOverLoadResults(s);
            }
            this.fillExistingPolygons(-1);
            this.updateSensorPolygons();
            return res.Trim();
        }

        /// <summary>
        /// Area for the batch dialog, computed from the page's current size when a batch starts.
        /// </summary>
        private Rect getPlaceholder()
        {
            return new Rect(new Point(183.0, this.ActualHeight - 35.0), new Size(this.ActualWidth - 8.0, 83.0));
        }

        /// <summary>
        /// Returns null when the selected sensor is missing or inactive, which Load and Apply treat
        /// as nothing to do. With all set, the array can be empty.
        /// </summary>
        private SensorSettings[] GetSensorsForBatch(bool all)
        {
            if (all)
            {
                return Master.settings.TISF.Sensors.Values.Where(a => a.IsActive).ToArray();
            }
            if ((null != this.SelectedSensor) && (this.SelectedSensor.IsActive))
            {
                return new SensorSettings[] { this.SelectedSensor };
            }
            return null;
        }

        /// <summary>
        /// Clears each sensor's cached data, then runs the steps in order on the batch worker:
        /// hardware version check, configuration mode, status update, sending polygon settings and
        /// operational mode. Saving to the sensor is the final batch and OWCApplyPolyBGW runs on
        /// completion. Exceptions while starting are swallowed.
        /// </summary>
        private void Apply(object[] sensors)
        {
            try
            {
                if (null == sensors)
                {
                    return;
                }
                foreach (SensorSettings s in sensors)
                {
                    TMEMControl.resetSensorData(s.Key);
                }
                BGWArguments arg = new BGWArguments(new BGWDelegate[]{
                    TISFBatchHelper.EnsureHWVersionBGW,
                    Master.tisfBatchHelper.SetConfigurationModeBGW,
                    UpdateStatusRequestsBGW,
                    ApplyPolygonSettingsBGW,
                    Master.tisfBatchHelper.SetOperationalModeBGW,
                },
                new BGWDelegateArguments(sensors));
                arg.OnWorkCompleted = this.OWCApplyPolyBGW;
                arg.OnFinalBatch = Master.tisfBatchHelper.SaveParameterToSensorBGW;
                arg.Owner = this.Root as System.Windows.Window;
                arg.DlgPosition = this.getPlaceholder();
                arg.FunctionsInfo = new string[] {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.str_UpdateDeviceStatus,
                    Properties.Resources.IWRelays_bgwApply_0,
                    Properties.Resources.str_TWPolygones_ReinitPolygones,
                };
                arg.FunctionsStartPercentage = new int[] { 2, 3, 5, 90, };
                Master.BBGW.Run(arg);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resets the load cache, then runs the version check, status update, pre-fill and fill
        /// steps. LoadPolygonSettingsGetBGW reads the values and takes them over as the final
        /// batch, and OWCLoadPolyBGW records the load afterwards.
        /// </summary>
        private void Load(object[] sensors)
        {
            try
            {
                if (null == sensors)
                {
                    return;
                }
                TMEMControl.resetSensorLoadData();
                BGWArguments arg = new BGWArguments(new BGWDelegate[]
                {
                    TISFBatchHelper.EnsureHWVersionBGW,
                    UpdateStatusRequestsBGW,
                    LoadPolygonSettingsPreFillBGW,
                    LoadPolygonSettingsFillBGW,
                }, new BGWDelegateArguments(sensors))
                {
                    OnFinalBatch = this.LoadPolygonSettingsGetBGW,
                    OnWorkCompleted = this.OWCLoadPolyBGW,
                    FunctionsInfo = new string[]{
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.str_UpdateDeviceStatus,
                    Properties.Resources.Info_bgwPrefill,
                    Properties.Resources.IWRelays_bgwLoad_0,
                },
                    FunctionsStartPercentage = new int[] { 2, 3, 5, 40, 80, },
                    Owner = this.Root as System.Windows.Window,
                    DlgPosition = this.getPlaceholder(),
                };
                Master.BBGW.Run(arg);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends each sensor's polygon settings. The first exception stops the loop and its message
        /// becomes the step result; an empty string means success.
        /// </summary>
        private static string ApplyPolygonSettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (null == Context)
            {
                return string.Empty;
            }
            List<SensorSettings> Sensors = Context.Sensors;

            try
            {
                foreach (SensorSettings s in Sensors)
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
        /// Requests one polygon status update for the whole batch, not one per sensor.
        /// </summary>
        private static string UpdateStatusRequestsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (null == Context)
            {
                return string.Empty;
            }

            

            Master.tisfBatchHelper.UpdateHWParameter_PolygonStatus();
            return string.Empty;
        }

        /// <summary>
        /// Runs the pre-fill step for each sensor in batch order.
        /// </summary>
        private static string LoadPolygonSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (null == Context)
            {
                return string.Empty;
            }
            foreach (SensorSettings s in Context.Sensors)
            {
                Master.tisfBatchHelper.loadPolygonSettings_PreFill(s.Key);
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs the fill step for each sensor in batch order.
        /// </summary>
        private static string LoadPolygonSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (null == Context)
            {
                return string.Empty;
            }
            foreach (SensorSettings s in Context.Sensors)
            {
                Master.tisfBatchHelper.loadPolygonSettings_Fill(s.Key);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the values on the worker thread, then hands the sensor list to TakeOverLoadResults
        /// on the UI thread and returns its text as the result.
        /// </summary>
        private string LoadPolygonSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (null == Context)
            {
                return string.Empty;
            }
            List<SensorSettings> sList = Context.Sensors;

            foreach (SensorSettings s in sList)
            {
                Master.tisfBatchHelper.loadPolygonSettings_GetValues(s.Key);
            }
            return this.Dispatcher.Invoke(new Func<List<SensorSettings>, string>(this.TakeOverLoadResults), sList) as string;
        }

        /// <summary>
        /// Runs on the UI thread, called from OWCLoadPolyBGW after a load.
        /// </summary>
        private void markChangedState(BGWDelegateArguments Context)
        {
            if (null == Context)
            {
                return;
            }
            string changeStr = SmartFrame.WPF.Controls.Properties.Resources.btnLoadText + " " + Properties.Resources.str_TWPolygones_Key;
            // A single-sensor load is committed against that sensor. Multi-sensor loads raise one
            // plain commit.
            if (1 == Context.Sensors.Count)
            {
                this.CommitChange(Context.Sensors[0], new CompareTISFResult() { HasEqualPolygones = false }, changeStr);
            }
            else
            {
                Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, changeStr);
            }
        }

        /// <summary>
        /// Records the load as a change whenever a context exists, even when Result carries an
        /// error text, then shows the result in the info area.
        /// </summary>
        private void OWCLoadPolyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            if (null != Context)
            {
                this.Dispatcher.Invoke(new Action<BGWDelegateArguments>(this.markChangedState), Context);
            }
            BatchBackgroundWorker.OnWorkCompleted(this.BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        /// <summary>
        /// Only an apply whose result is empty or whitespace marks each sensor as matching the IW
        /// context, using the inverted comparison. The button emphasis is refreshed on the UI
        /// thread either way.
        /// </summary>
        private void OWCApplyPolyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            if ((string.IsNullOrWhiteSpace(Result)) && (null != Context))
            {
                foreach (SensorSettings s in Context.Sensors)
                {
                    Master.contextIW.CommitChange(s, new InvertedCompareTISFResult() { HasEqualPolygones = false }, "#noUndoRedoEvent");
                }
            }
            this.Dispatcher.Invoke(this.UpdateTWButtonsState);
            BatchBackgroundWorker.OnWorkCompleted(this.BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }

        #region IToolWizardControl Support

        /// <summary>
        /// Mouse info comes straight from the view control for the given point.
        /// </summary>
        public override object getMouseInfo(System.Drawing.Point at)
        {
            return this.TMEMControl.getMouseInfo(at);
        }

        public override bool hasMouseInfo
        {
            get { return true; }
        }
        #endregion IToolWizardControl Support

        /// <summary>
        /// Links polygon and sensor in both directions and adds each key only once, so repeated
        /// calls change nothing. A null argument does nothing.
        /// </summary>
        internal static void AttachPoly(PolygonSettings ps, SensorSettings s)
        {
            if ((null == ps) || (null == s) || (s.Polygons.Count >= int.MaxValue))
            {
                return;
            }
            if (!ps.Sensors.Contains(s.Key))
            {
                ps.Sensors.Add(s.Key);
            }
            if (!s.Polygons.Contains(ps.Key))
            {
                s.Polygons.Add(ps.Key);
            }
        }

        /// <summary>
        /// Removes the link from both sides. A null argument does nothing.
        /// </summary>
        internal static void DetachPoly(PolygonSettings ps, SensorSettings s)
        {
            if ((null == ps) || (null == s))
            {
                return;
            }
            ps.Sensors.Remove(s.Key);
            s.Polygons.Remove(ps.Key);
        }

        #endregion Methods
    }
}
