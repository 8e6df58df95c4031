/*
 * Places one draggable measurement point on the TMEM view and shows, in a floating popup, the
 * power that the selected sensor reports there, labelled dBm. The point is stored in world
 * coordinates (MeasPoint) and drawn through a single ControlPoint, whose screen position
 * UpdateControls recomputes after each view or drag change. Reset(true) activates the tool only
 * when the TISF settings hold at least one sensor. With exactly one sensor, that sensor is
 * selected and the point starts on it; with several, none is selected until a double-click picks
 * the nearest. Without a selected sensor the point is drawn in the Normal state and the readout is
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using WinForms = System.Windows.Forms;

using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    class PowerMeterProxy : BaseProxy
    {
        /// <summary>
        /// Screen-space marker; its hotspot is both the drag handle and the popup anchor.
        /// </summary>
        public ControlPoint CP { get; set; } = new ControlPoint();
        DrawableProxy MPointProxy;

        PowerInfoSingle scaleInfo = new PowerInfoSingle();

        /// <summary>
        /// Sensor whose power is shown; null means none is selected, and the readout is then 0.
        /// </summary>
        SensorSettings sensor;
        /// <summary>
        /// Measurement position in world coordinates; drags write it and UpdateControls projects it
        /// to the screen.
        /// </summary>
        Point MeasPoint;

        /// <summary>
        /// Gives the popup its Master view; the constructor does not call it.
        /// </summary>
        public void UpdateScaleInfoDependency(View_TMEMConfigurator master)
        {
            scaleInfo.Master = master;
        }

        /// <summary>
        /// Registers the control point for drawing, shows the popup once and collapses it;
        /// Reset(false) then leaves the tool inactive.
        /// </summary>
        public PowerMeterProxy(MDXTMEMControl master) :
            base(master)
        {
            MPointProxy = new DrawableProxy(CP);
            drawables.Add(MPointProxy);

            scaleInfo.Show();
            scaleInfo.Visibility = System.Windows.Visibility.Collapsed;

            Reset(false);
        }

        /// <summary>
        /// Closes the popup, ignoring any exception from Close, and drops the control point
        /// references before base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try { scaleInfo?.Close(); } catch { }
                scaleInfo = null;

                MPointProxy = null;
                CP = null;
            }

            base.Dispose(disposing);
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                // The popup is made visible here first; updateScaleInfoPos may collapse it again
                // when it would fall outside the control.
                scaleInfo.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                base.Visible = value;
            }
        }

        /// <summary>
        /// Activation is refused when there is no TISF or it holds no sensors. Deactivating clears
        /// the sensor, tears down the DirectX resources, and removes the point from drawables and
        /// from the control's rendering.
        /// </summary>
        public void Reset(bool activate)
        {
            if (null == tisf || 1 > tisf.Sensors.Count)
                activate = false;

            Active = activate;
            Visible = activate;

            if (activate)
            {
                drawables.Add(MPointProxy);
                initDX3D(TMEMControl);
                AppHelpers.setOwner(scaleInfo, TMEMControl.owningForm);
                // Selects a sensor automatically only when there is exactly one; with several, the
                // user chooses by double-click.
                sensor = 1 == tisf.Sensors.Count ? tisf.Sensors.Values.ToList()[0] : null;
            }
            else
            {
                sensor = null;
                deInitDX3D(TMEMControl);
                drawables.Remove(MPointProxy);
                TMEMControl.update(MPointProxy, null);
            }
            // The start position is the selected sensor's 2D position, or 128 px left of the
            // control centre when none is selected; this also runs on deactivation.
            CP.point = null == sensor ? new Point(TMEMControl.Width / 2.0 - 128, TMEMControl.Height / 2.0) : TMEMControl.WorldToScreen(sensor.Position2D);

            movingHotSpot = -1;
            // Cancels any drag and stores the start position in world coordinates, which later
            // drags and redraws read.
            MeasPoint = TMEMControl.ScreenToWorld(CP.point);
            updateScaleInfoPos();
        }

        /// <summary>
        /// Restyles the point, anchors the popup 10 px to its right and vertically centred, and
        /// recomputes the power. When WPF reports an auto-sized (NaN) Width or Height, a 60 by 34
        /// popup is assumed.
        /// </summary>
        void updateScaleInfoPos()
        {
            try
            {
                CP.state = null == sensor ? ControlPoint.States.Normal : ControlPoint.States.activated;
                CP.isDirty = true;

                double x = 30;
                double y = 17;
                if (!double.IsNaN(scaleInfo.Width) && !double.IsInfinity(scaleInfo.Width))
                {
                    x = scaleInfo.Width / 2;
                }
                if (!double.IsNaN(scaleInfo.Height) && !double.IsInfinity(scaleInfo.Height))
                {
                    y = scaleInfo.Height / 2;
                }

                var offset = new Vector(-10, y);
                Point pos = MPointProxy.getHotSpot(0, out var _, TMEMControl) - offset;
                System.Drawing.Point sPos = TMEMControl.PointToScreen(new System.Drawing.Point((int)pos.X, (int)pos.Y));
                scaleInfo.Top = sPos.Y;
                scaleInfo.Left = sPos.X;
                // Shown only while the tool is visible and the popup's top-left corner lies inside
                // the control shrunk by the popup's size.
                scaleInfo.Visibility = Visible && 0 < pos.X && (TMEMControl.Width - 2 * x) > pos.X && 0 < pos.Y && (TMEMControl.Height - 2 * y) > pos.Y
                    ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                double power = 0;
                if (null != sensor)
                {
                    // The world point is wrapped in a list and passed to
                    // TISFSettings.SensorRelPositionFromWorld; the same list then goes to
                    // sensor.getPowerAtPlane with 1f, and the first returned value becomes the
                    // readout.
                    var p = new List<Point> { MeasPoint };
                    TISFSettings.SensorRelPositionFromWorld(sensor, p);
                    power = (double)(sensor.getPowerAtPlane(p, 1f))[0];
                }

                scaleInfo.distance = power;
            }
            catch { }
        }

        protected override void Master_SizeChanged(object sender, EventArgs e)
        {
            updateScaleInfoPos();
            base.Master_SizeChanged(sender, e);
        }

        /// <summary>
        /// Re-projects the world point to the screen and refreshes the popup; this is skipped until
        /// TISF settings exist.
        /// </summary>
        protected override void UpdateControls()
        {
            if (null == TMEMControl?.Settings?.TISF)
                return;

            CP.point = TMEMControl.WorldToScreen(MeasPoint);
            updateScaleInfoPos();
        }

        /// <summary>
        /// While dragging, the point follows the cursor in world coordinates, and the power is
        /// recomputed on each move.
        /// </summary>
        public override bool HandleMouseMove(WinForms.MouseEventArgs e)
        {
            if (0 <= movingHotSpot)
            {
                Point p = new Point(e.X, e.Y);
                MeasPoint = TMEMControl.ScreenToWorld(p);

                UpdateControls();
                TMEMControl.Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// On a left click that hits the point: with more than one sensor, a remove gesture
        /// (isRemoveEvent) clears the selected sensor instead of dragging. Otherwise a draggable
        /// hotspot starts a drag, with the cursor snapped onto it.
        /// </summary>
        public override bool HandleMouseDown(WinForms.MouseEventArgs e)
        {
            if (0 <= movingHotSpot || e.Button != WinForms.MouseButtons.Left)
                return false;
            if (null == TMEMControl?.Settings?.TISF)
                return false;

            Point p = new Point(e.X, e.Y);
            UpdateControls(); // needed for proper hotspot locations
            var h = MPointProxy.getHit(p, TMEMControl);
            if (0 > h)
                return false;

            if (1 < tisf.Sensors.Count && isRemoveEvent(e))
            {
                sensor = null;
                UpdateControls();
                return true;
            }

            // move power meter point on plane
            Point hP = MPointProxy.getHotSpot(h, out var draggable, TMEMControl);
            if (draggable)
            {
                SetCursorPos(hP);
                movingHotSpot = h;
                orgPosition = hP;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing with exactly one sensor or a non-left button. Otherwise it clears a
        /// selected sensor, or selects the sensor whose Position2D is nearest MeasPoint. The
        /// comparison is strict, so a tie keeps the first sensor enumerated, and with no sensors
        /// nothing is selected.
        /// </summary>
        public override bool HandleMouseDoubleClick(WinForms.MouseEventArgs e)
        {
            if (1 == tisf.Sensors.Count || e.Button != WinForms.MouseButtons.Left)
                return false;

            try
            {
                if (null != sensor)
                {
                    sensor = null;
                    return true;
                }

                double d_min = double.MaxValue;
                foreach (var s in tisf.Sensors.Values)
                {
                    var d = (MeasPoint - s.Position2D).Length;
                    if (d < d_min)
                    {
                        d_min = d;
                        sensor = s;
                    }
                }

                return true;
            }
            finally
            {
                // Runs on both true returns, so the point's style and the readout follow the new
                // selection.
                UpdateControls();
            }
        }

        /// <summary>
        /// Popup variant that shows the value with a "dBm" postfix and one decimal; for example,
        /// -12.345 is shown as -12.3.
        /// </summary>
        public class PowerInfoSingle : RibbonInfoSingle
        {
            public PowerInfoSingle()
            {
                Distance.Postfix.Content = "dBm";
                minDistance = 0;
            }
            /// <summary>
            /// Empty override, so this popup does nothing when the length-unit property changes.
            /// </summary>
            protected override void globalLengthUnit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
            }
            protected override void updateContent()
            {
                Distance.Input.Text = distance.ToString("F1");
            }
        }
    }
}
