/*
 * A wizard page for moving and rotating the TISF coordinate system. The user can drag it in the 3D
 * view through CoordinateSystemProxy, or type values relative to the map (geo position and
 * azimuth), to the current system (X/Y and angle), to a chosen sensor or to a chosen lane. The
 * proxy's Position and Angle hold the pending pose. Each value handler writes that pose, then
 * calls UpdateContent with a bit mask that refreshes the other panels. The inReinit flag makes
 * those handlers and CommitChange ignore writes made by the page itself. OnPageEnter saves beam
 * visibility, rebuilds the pickers, registers the proxies and subscribes to PropertyChanged, and
 * the leave methods undo these steps.
 */
#region Using Directives

using GMap.NET;
using GMap.NET.WindowsPresentation;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

using SmartFrame.WPF.Controls;
using System.ComponentModel;

#endregion

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class TWCoordinateSystem : WPF.Controls.WizardPage
    {
        #region fields
        /// <summary>
        /// Owning configurator view; it supplies the MDX control, the settings that fill the
        /// pickers and the wizard context that receives undo commits.
        /// </summary>
        private View_TMEMConfigurator Master = null;
        private MDXTMEMControl TMEMControl;

        SensorSelectProxy SensorSelectCtrl = null;
        LaneSelectProxy LaneSelectCtrl = null;
        /// <summary>
        /// Proxy whose Position (world X/Y) and Angle (degrees) hold the pending origin and
        /// rotation, which every input on this page reads and writes.
        /// </summary>
        CoordinateSystemProxy CoordCtrl = null;

        /// <summary>
        /// These shortcuts give null when TMEMControl or its settings are missing, or when a combo
        /// box has no selection or holds an item of another type.
        /// </summary>
        private TISFSettings tisf => TMEMControl?.Settings?.TISF;
        private SensorSettings selectedSensor => cbDevice?.SelectedItem as SensorSettings;
        private LaneSettings selectedLane => cbLane?.SelectedItem as LaneSettings;

        // settings for restoring original state
        private List<bool> orgSensorVisibility = new List<bool>();

        #endregion fields

        #region constructor / destructor


        public TWCoordinateSystem(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            
            this.TMEMControl = Master.form.MDXControl;

            InitializeComponent();

            KeyText = Properties.Resources.str_TWCoordSystem_Key;
            Title = Properties.Resources.str_TWCoordSystem_Title;
            Subtitle = Properties.Resources.str_TWCoordSystem_Subtitle;

            SensorSelectCtrl = new SensorSelectProxy(TMEMControl);
            // The sensor and lane pickers share SelectCtrl_Execute, which tells them apart by the
            // type of the event data.
            SensorSelectCtrl.Execute += SelectCtrl_Execute;
            SensorSelectCtrl.Visible = true;
            SensorSelectCtrl.Active = true;

            LaneSelectCtrl = new LaneSelectProxy(TMEMControl);
            LaneSelectCtrl.Execute += SelectCtrl_Execute;
            LaneSelectCtrl.Visible = true;
            LaneSelectCtrl.Active = true;

            LaneSelectCtrl.AutoUpdate = true;
            // The normal and selected states are both Highlighted, so lanes look the same whether
            // or not they are selected.
            LaneSelectCtrl.NormalState = ControlPoint.States.Highlighted;
            LaneSelectCtrl.SelectedState = ControlPoint.States.Highlighted;

            CoordCtrl = new CoordinateSystemProxy(TMEMControl);
            CoordCtrl.Execute += CoordCtrl_Execute;
            CoordCtrl.Visible = true;
            CoordCtrl.Active = true;

            // The four angle inputs share the degree unit text, and the sensor and lane angles
            // reuse the angle-offset label.
            Azimuth         .Init(string.Empty, WPF.Controls.Properties.Resources.str_Azimuth    , HMIUnitConverter.angleConverterDeg.UnitTextEmbraced);
            OffsetAngle     .Init(string.Empty, Properties.Resources.str_TWCS_AngleOffset        , HMIUnitConverter.angleConverterDeg.UnitTextEmbraced);
            SensorAngle     .Init(string.Empty, Properties.Resources.str_TWCS_AngleOffset        , HMIUnitConverter.angleConverterDeg.UnitTextEmbraced);
            LaneAngle       .Init(string.Empty, Properties.Resources.str_TWCS_AngleOffset        , HMIUnitConverter.angleConverterDeg.UnitTextEmbraced);

            this.Azimuth    .Input.MinWidth = 30;
            
            // Offsets and coordinates show two decimals, while the angle texts on this page are
            // written with one decimal.
            this.OffsetToLane.NumberDecimals = 
                this.OffsetToSensor.NumberDecimals = 
                    this.XYCoord.NumberDecimals = 2;
        }

        public override void Dispose()
        {
            // Each proxy is detached from its Execute handler before disposal and its field is set
            // to null, so a second Dispose call skips it.
            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= SelectCtrl_Execute;
                SensorSelectCtrl.Dispose();
            }
            SensorSelectCtrl = null;

            if (LaneSelectCtrl != null)
            {
                LaneSelectCtrl.Execute -= SelectCtrl_Execute;
                LaneSelectCtrl.Dispose();
            }
            LaneSelectCtrl = null;

            if (CoordCtrl != null)
            {
                CoordCtrl.Execute -= CoordCtrl_Execute;
                CoordCtrl.Dispose();
            }
            CoordCtrl = null;

            TMEMControl = null;
            Master = null;

            base.Dispose();
        }

        #endregion constructor / destructor

        #region handlers

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // save original, to restore in OnPageLeave
            orgSensorVisibility = new List<bool>(TMEMControl.Settings.SensorBeamVisible);

            // Reinit sets the pose back to the origin with zero angle and rebuilds both pickers
            // before CoordCtrl is registered for drawing.
            this.Reinit();

            
            this.CoordCtrl.initDX3D(this.TMEMControl);
            // It is added on every page enter and removed in OnPageLeave, so the HMIControls list
            // holds it once per visit.
            this.TMEMControl.HMIControls.Add(this.CoordCtrl);
            
            // With WGS coordinates enabled, rotation is locked both in the 3D view and in all four
            // angle inputs, and only the position can change.
            this.CoordCtrl.SetCanRotate(!tisf.WGSCoordinatesEnabled);
            this.Azimuth.IsEnabled =
                this.SensorAngle.IsEnabled =
                    this.LaneAngle.IsEnabled =
                        this.OffsetAngle.IsEnabled = !tisf.WGSCoordinatesEnabled;

            this.CoordCtrl.Show(true);

            // It is removed again in OnPageLeaving, so settings changes reach this page only while
            // it is shown.
            this.TMEMControl.PropertyChanged += PropertyChangedHandler;

            // Mask 15 sets bits 0 to 3: bit 0 is the geo panel, bit 1 the X/Y and angle panel, bit
            // 2 the sensor panel and bit 3 the lane panel.
            UpdateContent(mask: 15);
        }

        public override bool OnPageLeaving()
        {
            // This mirrors the subscription in OnPageEnter, so entering the page again does not
            // add a second handler.
            this.TMEMControl.PropertyChanged -= PropertyChangedHandler;

            return base.OnPageLeaving();
        }

        public override void OnPageLeave()
        {
            // reset original state
            this.SensorSelectCtrl.deInitDX3D(this.TMEMControl);
            // Each removal matches an add in OnPageEnter, ReinitSensors or ReinitLanes.
            this.TMEMControl.HMIControls.Remove(this.SensorSelectCtrl);

            this.LaneSelectCtrl.deInitDX3D(this.TMEMControl);
            this.TMEMControl.HMIControls.Remove(this.LaneSelectCtrl);

            this.CoordCtrl.deInitDX3D(this.TMEMControl);
            this.TMEMControl.HMIControls.Remove(this.CoordCtrl);

            // This restores the list copied in OnPageEnter, undoing the beam hiding done by
            // OncbDeviceSelectionChanged.
            this.TMEMControl.Settings.SensorBeamVisible = orgSensorVisibility;

            base.OnPageLeave();
        }


        /// <summary>
        /// handle changes from select control by mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is SensorSelectProxy.Data preData)
            {
                var d = e as SensorSelectProxy.Data;
                // The key is checked before the Sensors lookup, so picks with keys the TISF does
                // not know are ignored.
                if (d.action == SensorSelectProxy.Action.Select &&
                    this.TMEMControl.Settings.TISF.validSensorKey(d.key))
                {
                    // When the item changes, this also raises OncbDeviceSelectionChanged, which
                    // hides the other sensors' beams and refreshes the sensor panel.
                    cbDevice.SelectedItem = this.TMEMControl.Settings.TISF.Sensors[d.key];
                    SensorSelectCtrl.Selected = d.key;
                    this.TMEMControl.Invalidate();
                }
            }
            else if (e is LaneSelectProxy.Data postData)
            {
                var d = e as LaneSelectProxy.Data;
                if (d.action == LaneSelectProxy.Action.Select &&
                     this.TMEMControl.Settings.TISF.validLaneKey(d.key))
                {
                    // When the item changes, this also raises OncbLaneSelectionChanged, which
                    // refreshes the lane panel.
                    cbLane.SelectedItem = this.TMEMControl.Settings.TISF.Lanes[d.key];
                    LaneSelectCtrl.Selected = d.key;
                    this.TMEMControl.Invalidate();
                }
            }
        }

        private void CoordCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only CoordinateSystemProxy data is handled. Any other action skips the switch and
            // only refreshes the panels.
            if (!(e is CoordinateSystemProxy.Data data))
                return;

            switch (data.action)
            {
                case CoordinateSystemProxy.Action.SetAngle:
                    CoordCtrl.Angle.Deg = data.angle;
                    break;
                case CoordinateSystemProxy.Action.SetPosition:
                    CoordCtrl.Position = new Point(data.position.X, data.position.Y);
                    break;
                case CoordinateSystemProxy.Action.SetBoth:
                    CoordCtrl.Angle.Deg = data.angle;
                    CoordCtrl.Position = new Point(data.position.X, data.position.Y);
                    break;
            }

            // 3 << 2 | 3 << 0 is 12 | 3 = 15, so all four panels follow the dragged pose.
            UpdateContent(mask: 3 << 2 | 3 << 0);
        }

        /// <summary>
        /// The rectangle starts 184 px from the left and 35 px above the bottom and is 80 px high.
        /// For example, ActualHeight 500 and ActualWidth 400 give the top-left (184, 465) and the
        /// size 394×80.
        /// </summary>
        Rect getPlaceholder()
        {
            var parRect = this.Root;

            // we position the Control at bottom, under Spinner-ArrowUp
            return new Rect(new Point(184, this.ActualHeight - 35),
                            new Size(ActualWidth - 6, 80));
        }
        #endregion

        #region Event handler

        private void OncbDeviceSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var sel = selectedSensor;

            if (sel != null)
            {
                SensorSelectCtrl.Selected = sel.Key;

                // show all for this device
                foreach (SensorSettings it in tisf.Sensors.Values)
                {
                    // Only the selected sensor's beam stays visible until OnPageLeave restores the
                    // saved list.
                    TMEMControl.Settings.SetSensorBeamVisible(it.SensorNr, sel == null || sel == it);
                }

                TMEMControl.Invalidate();

                // Only the sensor panel is refreshed, because a new selection does not change the
                // pose.
                UpdateContent(sel);
            }
        }

        private void OncbLaneSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var sel = selectedLane;

            if (sel != null && tisf.validLaneKey(sel.Key))
            {
                LaneSelectCtrl.Selected = sel.Key;

                TMEMControl.Invalidate();
            }
            // This runs even when the key check fails, but UpdateContent(LaneSettings) returns at
            // once on null.
            UpdateContent(sel);
        }

        /// <summary>
        /// set relative offset and angle of coordinate system
        /// used when loading a tisf without a coordinate system
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonApply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The pending pose is handed to the TISF settings together with the control.
            tisf.AdjustCoordinateSystem(TMEMControl, CoordCtrl.Position, CoordCtrl.Angle);

            TMEMControl.resetAuxRendering();

            // This is recorded as an undo step with HasEqualSensors set to false. CommitChange
            // drops it while inReinit is set.
            CommitChange(new CompareTISFResult() { HasEqualSensors = false },
                         commit_ChangeCoordSystem);

            // After the pose is applied it is set back to zero, so the panels show offsets
            // relative to the adjusted system.
            CoordCtrl.Position = new Point(0, 0);
            CoordCtrl.Angle.Rad = 0;
            UpdateContent(mask: 3 << 2 | 3 << 0);
        }

        private void GeoCoord_CoordinateChanged(object sender, EventArgs e)
        {
            // Without a valid geo anchor there is no transform to use, so geo edits are ignored.
            if (!tisf.Location.IsGeoCoordinateValid)
                return;

            // The transform is anchored at the TISF location and turned by the map orientation.
            // Coord.X holds latitude and Coord.Y longitude, as in Reinit.
            var transform = new GeoToLocalWorldTransform(new PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude), tisf.Location.Map.Orientation);
            CoordCtrl.Position = transform.GeoToWorld(new PointLatLng(Coord.X, Coord.Y));
            // Mask 14 sets bits 1 to 3 and refreshes every panel except the geo panel being
            // edited.
            UpdateContent(14);
        }

        private void Azimuth_InputTextChanged(object sender, EventArgs e)
        {
            if (inReinit)
                return;

            // The azimuth is the proxy angle plus the map orientation. For example, orientation 15
            // and angle 10 give 25, and typing 40 sets the angle to 40 − 15 = 25.
            double azimuth = new Angle180180(CoordCtrl.Angle.Deg + tisf.Location.Map.Orientation).Deg;
            double value = HMIConverter.getDouble(Azimuth.Input.Text, azimuth);

            // Changes under 0.05° are ignored, so the one-decimal text written back below parses
            // to the current value and starts no further update.
            if (Math.Abs(value - azimuth) < 0.05)
                return;

            CoordCtrl.Angle = new Angle180180(value - tisf.Location.Map.Orientation);
            Azimuth.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL, value);
            UpdateContent(14);
        }

        private void btnSnapGeo_Click(object sender, RoutedEventArgs e)
        {
            double azimuth = new Angle180180(CoordCtrl.Angle.Deg + tisf.Location.Map.Orientation).Deg;

            double value = 0;

            // Snaps to the nearest quarter turn. For example, 100 gives 90, −60 gives −90, −150
            // and 140 give 180, and 30 gives 0.
            if (Math.Abs(azimuth) >= 135)
                value = 180;
            else if (azimuth > 45)
                value = 90;
            else if (azimuth < -45)
                value = -90;

            // If the azimuth already sits on that quarter turn, nothing changes.
            if (Math.Abs(value - azimuth) < 0.05)
                return;

            CoordCtrl.Angle = new Angle180180(value - tisf.Location.Map.Orientation);
            Azimuth.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL, value);
            UpdateContent(14);
        }

        private void XYCoord_CoordinateChanged(object sender, EventArgs e)
        {
            if (inReinit) 
                return;

            CoordCtrl.Position = new Point(XYCoord.X, XYCoord.Y);
            // Mask 13 sets bits 0, 2 and 3, so the X/Y fields keep the text as typed.
            UpdateContent(13);
        }

        private void OffsetAngle_InputTextChanged(object sender, EventArgs e)
        {
            if (inReinit)
                return;

            // The offset angle is the proxy angle itself, without the map orientation.
            double angle = CoordCtrl.Angle.Deg;
            double value = HMIConverter.getDouble(OffsetAngle.Input.Text, angle);

            if (Math.Abs(value - angle) < 0.05)
                return;

            CoordCtrl.Angle = new Angle180180(value);
            OffsetAngle.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL, value);
            UpdateContent(13);
        }

        private void OffsetToSensor_CoordinateChanged(object sender, EventArgs e)
        {
            if (inReinit)
                return;

            var sensor = selectedSensor;
            if (sensor == null)
                return;

            // The offset is measured from the sensor position. For example, a sensor at (5, 2) and
            // an offset of (1, −1) place the origin at (6, 1). Mask 11 skips the sensor panel.
            CoordCtrl.Position = new Point(OffsetToSensor.X + sensor.Position.X, OffsetToSensor.Y + sensor.Position.Y);
            UpdateContent(11);
        }

        private void SensorAngle_InputTextChanged(object sender, EventArgs e)
        {
            if (inReinit)
                return;

            var sensor = selectedSensor;
            if (sensor == null)
                return;

            // The shown angle is −(proxy angle + sensor angle). For example, sensor 30 and proxy
            // 10 show −40, and typing −50 sets the proxy to −(−50 + 30) = 20.
            double angle = new Angle180180(-(CoordCtrl.Angle.Deg + sensor.Angle)).Deg;
            double value = HMIConverter.getDouble(SensorAngle.Input.Text, angle);

            if (Math.Abs(value - angle) < 0.05)
                return;

            CoordCtrl.Angle = new Angle180180(-(value + sensor.Angle));
            SensorAngle.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL, value);
            UpdateContent(11);
        }

        private void OffsetToLane_CoordinateChanged(object sender, EventArgs e)
        {
            if (inReinit)
                return;

            var lane = selectedLane;
            if (lane == null)
                return;

            // The lane start is the node named by the first entry of the first segment, so
            // Segments[0] must exist and hold at least two node references.
            var posLaneStart = lane.findNode(lane.Segments[0][0]).Position.getPoint();

            CoordCtrl.Position = new Point(OffsetToLane.X + posLaneStart.X, OffsetToLane.Y + posLaneStart.Y);
            // Mask 7 sets bits 0 to 2 and skips the lane panel being edited.
            UpdateContent(7);
        }

        private void LaneAngle_InputTextChanged(object sender, EventArgs e)
        {
            if (inReinit)
                return;

            var lane = selectedLane;
            if (lane == null)
                return;

            var posLaneStart = lane.findNode(lane.Segments[0][0]).Position.getPoint();
            var posLaneEnd = lane.findNode(lane.Segments[0][1]).Position.getPoint();

            // The lane direction runs from the first to the second node of the first segment. For
            // example, a start at (0, 0) and an end at (0, 10) give atan2(10, 0) = 90°.
            var laneAngle = BaseAngle.Rad2Deg(Math.Atan2(
                                        (posLaneEnd.Y - posLaneStart.Y),
                                        (posLaneEnd.X - posLaneStart.X)));

            // As with sensors, the shown angle is −(proxy angle + lane angle). A lane at 90° with
            // the proxy at 0 shows −90.
            double angle = new Angle180180(-(CoordCtrl.Angle.Deg + laneAngle)).Deg;
            double value = HMIConverter.getDouble(LaneAngle.Input.Text, angle);

            if (Math.Abs(value - angle) < 0.05)
                return;

            CoordCtrl.Angle = new Angle180180(-(value + laneAngle));
            LaneAngle.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL, value);
            UpdateContent(7);
        }


        #endregion

        #region undo redo

        /// <summary>
        /// Neuesten Änderungen in den Undo Stack legen, setzt Dirty Flag
        /// </summary>
        /// <param name="change">Änderungen</param>
        /// <param name="UndoRedoInfo">Beschreibung der Änderung </param> 
        private void CommitChange(CompareTISFResult change, string UndoRedoInfo)
        {
            // Commits from this page carry no sender object.
            CommitChange(null, change, UndoRedoInfo);
        }
        private void CommitChange(object s, CompareTISFResult change, string UndoRedoInfo)
        {
            // Changes that come from the page filling its own inputs are not committed.
            if (inReinit)
            {
                return;
            }

            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
        }

        #endregion


        #region content update

        /// <summary>
        /// Set while the page writes to its own inputs. Every input handler and CommitChange return
        /// early while it is true, and each writer clears it in finally.
        /// </summary>
        bool inReinit = false;

        private void Reinit()
        {
            CoordCtrl.Position = new Point(0, 0);
            CoordCtrl.Angle = new Angle180180(0);

            ReinitSensors();
            ReinitLanes();

            // The pose was just set to zero, so the azimuth starts at the map orientation.
            Azimuth.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL, tisf.Location.Map.Orientation);
            // The geo input is shown only when the TISF has a valid geo anchor; otherwise it is
            // zeroed and collapsed.
            if (tisf.Location.IsGeoCoordinateValid)
            {
                Coord.Visibility = Visibility.Visible;
                Coord.Y = tisf.Location.Longitude;
                Coord.X = tisf.Location.Latitude;
            }
            else
            {
                Coord.X = Coord.Y = 0;
                Coord.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateContent(ushort mask)
        {
            // The chosen refreshes run inside TMEMControl.Invoke, and the view is then invalidated
            // so the proxies are redrawn.
            TMEMControl.Invoke(new Action(() =>
            {
                if (CalcUtil.IsBitSet(mask, 0)) UpdateGeoContent();
                if (CalcUtil.IsBitSet(mask, 1)) UpdateContent();
                if (CalcUtil.IsBitSet(mask, 2)) UpdateContent(this.selectedSensor);
                if (CalcUtil.IsBitSet(mask, 3)) UpdateContent(this.selectedLane);
            }));

            TMEMControl.Invalidate();
        }

        private void UpdateGeoContent()
        {
            try
            {
                inReinit = true;

                if (tisf.Location.IsGeoCoordinateValid)
                {
                    PointLatLng point = new PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude);

                    var transform = new GeoToLocalWorldTransform(point, tisf.Location.Map.Orientation);
                    // toggle from local tisf coordinate system to global coordinates
                    // then set to control
                    point = transform.WorldToGeo(CoordCtrl.Position);
                    Coord.X = point.Lat;
                    Coord.Y = point.Lng;
                }

                // The azimuth text is refreshed even when there is no valid geo anchor.
                Azimuth.Input.Text = string.Format(EMCONSTS.FORMATSTRING_FLOAT_1DECIMAL,
                    new Angle180180(CoordCtrl.Angle.Deg + tisf.Location.Map.Orientation).Deg);
            }
            catch { }
            finally
            {
                inReinit = false;
            }
        }

        private void UpdateContent()
        {
            try
            {
                inReinit = true;
                XYCoord.X = CoordCtrl.Position.X;
                XYCoord.Y = CoordCtrl.Position.Y;
                OffsetAngle.Input.Text = CoordCtrl.Angle.Deg.ToString("F1");

            }
            catch { }
            finally
            {
                inReinit = false;
            }
        }


        private void UpdateContent(SensorSettings sensor)
        {
            if (sensor == null)
                return;

            try
            {
                inReinit = true;
                // The offset is the pose minus the sensor position, the inverse of
                // OffsetToSensor_CoordinateChanged.
                OffsetToSensor.X = CoordCtrl.Position.X - sensor.Position.X;
                OffsetToSensor.Y = CoordCtrl.Position.Y - sensor.Position.Y;
                SensorAngle.Input.Text = (-(CoordCtrl.Angle.Deg + sensor.Angle)).ToString("F1");
            }
            catch { }
            finally
            {
                inReinit = false;
            }
        }

        private void UpdateContent(LaneSettings lane)
        {
            if (lane == null)
                return;

            try
            {
                inReinit = true;
                var posLaneStart = lane.findNode(lane.Segments[0][0]).Position.getPoint();
                var posLaneEnd = lane.findNode(lane.Segments[0][1]).Position.getPoint();

                var laneAngle = BaseAngle.Rad2Deg(Math.Atan2(
                                            (posLaneEnd.Y - posLaneStart.Y),
                                            (posLaneEnd.X - posLaneStart.X)));

                // The offset is the pose minus the lane start, the inverse of
                // OffsetToLane_CoordinateChanged.
                OffsetToLane.X = CoordCtrl.Position.X - posLaneStart.X;
                OffsetToLane.Y = CoordCtrl.Position.Y - posLaneStart.Y;
                LaneAngle.Input.Text = (-(CoordCtrl.Angle.Deg + laneAngle)).ToString("F1");
            }
            catch { }
            finally
            {
                inReinit = false;
            }
        }
        #endregion

        #region reinit
        void ReinitSensors()
        {
            // With no sensors the group box is hidden, and the picker proxy and combo box are left
            // as they were.
            if (!TMEMControl.Settings.TISF.Sensors.Any())
            {
                this.gbSensor.Visibility = Visibility.Collapsed;
                return;
            }
            else
                this.gbSensor.Visibility = Visibility.Visible;

            try
            {
                inReinit = true;
                // The combo box lists sensors sorted by key, while the proxy receives keys in the
                // order of the Sensors values.
                cbDevice.ItemsSource = Master.settings.TISF.Sensors.Values.OrderBy(a => a.Key);
                // The proxy is removed, reset and refilled before it is added again, so it matches
                // the current sensors and appears once in HMIControls.
                SensorSelectCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(SensorSelectCtrl);

                SensorSelectCtrl.Reset();
                foreach (var it in tisf.Sensors.Values)
                {
                    SensorSelectCtrl.AddSensor(it.Key);
                }
                SensorSelectCtrl.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(SensorSelectCtrl);
                // Setting −1 and then 0 raises SelectionChanged even when index 0 was already
                // selected. OncbDeviceSelectionChanged does not check inReinit, so it runs for the
                // first sensor.
                cbDevice.SelectedIndex = -1;
                cbDevice.SelectedIndex = 0;
                cbDevice.Items.Refresh();

                var selectedSensor = (SensorSettings)cbDevice.SelectedItem;
                if (selectedSensor != null)
                    SensorSelectCtrl.Selected = selectedSensor.Key;

                // The combo box is enabled only when there are two or more sensors.
                cbDevice.IsEnabled = 1 < TMEMControl.Settings.TISF.Sensors.Count;
            }
            catch { }
            finally
            {
                inReinit = false;
            }
        }

        void ReinitLanes()
        {
            // Lanes follow the same steps as ReinitSensors, using the lane group box, combo box
            // and proxy.
            if (!TMEMControl.Settings.TISF.Lanes.Any())
            {
                this.gbLane.Visibility = Visibility.Collapsed;
                return;
            }
            else
                this.gbLane.Visibility = Visibility.Visible;

            try
            {
                inReinit = true;
                cbLane.ItemsSource = Master.settings.TISF.Lanes.Values.OrderBy(a => a.Key);
                LaneSelectCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(LaneSelectCtrl);

                LaneSelectCtrl.Reset();
                foreach (var it in tisf.Lanes.Values)
                {
                    LaneSelectCtrl.AddLane(it.Key);
                }
                LaneSelectCtrl.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(LaneSelectCtrl);
                // Setting −1 and then 0 forces OncbLaneSelectionChanged to run for the first lane
                // by key.
                cbLane.SelectedIndex = -1;
                cbLane.SelectedIndex = 0;
                cbLane.Items.Refresh();


                var selectedLane = (LaneSettings)cbLane.SelectedItem;
                if (selectedLane != null)
                    LaneSelectCtrl.Selected = selectedLane.Key;

                // The lane combo box is enabled only when there are two or more lanes.
                cbLane.IsEnabled = 1 < TMEMControl.Settings.TISF.Lanes.Count;
            }
            catch { }
            finally
            {
                inReinit = false;
            }
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Behandeln von Veränderung des Koordinatensystems
        /// </summary>
        /// <param name="sender">sender des events</param>
        /// <param name="e">zu behandelnde eventargs</param>
        public virtual void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A change named TISFSettings rebuilds everything. Otherwise the sender decides
                // whether only the sensor or the lane picker is rebuilt.
                if (e.PropertyName == "TISFSettings")
                    Reinit();
                else if (tisf.Sensors.Equals(sender))
                    ReinitSensors();
                else if (tisf.Lanes.Equals(sender))
                    ReinitLanes();
            }
            catch { }
            finally
            {
                // This runs in finally, so all four panels are refreshed even when a rebuild
                // throws.
                UpdateContent(mask: 3 << 2 | 3 << 0);
            }
        }
        #endregion
    }
}
