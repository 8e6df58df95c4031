/*
 * Shows a rotatable arrow over the selected sensor and turns drags on it into edits. Dragging
 * hotspot 0 moves the sensor and dragging hotspot 1 turns it. Each change goes out as a Data
 * request through RequestExecute, and the proxy does not write the settings itself. UpdateControls
 * places and turns the arrow from the sensor's settings. HandleMouseDown saves the value being
 * dragged, so a key press during the drag can restore it, and HandleMouseUp clears it and asks for
 * a Refresh. Show and Reset add the arrow to drawables or take it out, creating or releasing GPU
 * resources only when DX3D is initialised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

using SmartFrame.Generic.ControlProxies;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class SensorParameterProxy : BaseProxy
    {

        #region helper class
        public enum Action
        {
            SetPosition, 
            SetAngle, 
            SetBoth, 
            Remove, 
            Idle, 
            Refresh
        }
        public class Data : MouseEventArgs
        {
            public Data(int id, MouseEventArgs ma)
                : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
                key = id;
            }
            /// <summary>
            /// Builds a request with no mouse information, for actions started from the keyboard or
            /// on mouse up.
            /// </summary>
            public Data(int id)
                : base(System.Windows.Forms.MouseButtons.None,0, 0, 0, 0)
            {
                reaction = Action.Idle;
                key = id;
            }
            public Action action { get; set; }
            public int key { get; set; }
            public Point position { get; set; }
            public double angle { get; set; }
            public Action reaction { get; set; }
        }
        #endregion

        #region private fields
        /// <summary>
        /// Position or bearing saved at mouse down so a key press can undo a drag; NaN means
        /// nothing is saved.
        /// </summary>
        private Point oldPosition;
        /// <summary>
        /// One arrow drawable shared by whichever sensor is selected; UpdateControls moves it to
        /// that sensor.
        /// </summary>
        private DrawableProxy Arrow = new DrawableProxy(new RotateArrow(ControlPoint.getPenBrush(ControlPoint.States.Highlighted)));
        private double oldBearing = double.NaN;
        #endregion

        #region public properties
        public int Selected { get; set; }
        #endregion

        #region constructor
        public SensorParameterProxy(MDXTMEMControl master): base(master)
        {
            // Start values only; UpdateControls overwrites translation and rotation once a valid
            // sensor is selected.
            Arrow.Translation = new System.Windows.Media.TranslateTransform(50.0, 50.0);
            Arrow.Rotation = new System.Windows.Media.RotateTransform();
            Arrow.isDirty = true;
        }
        #endregion

        #region public methods
        public void Show(bool On)
        {
            // Turning on with an invalid selection falls into the off branch, so the arrow is
            // hidden.
            if (On && TMEMControl.Settings.TISF.validSensorKey(Selected))
            {
                // The Contains check stops repeated Show(true) calls from adding the arrow twice
                // or initialising it again.
                if (!drawables.Contains(Arrow))
                {
                    if (DX3DInitialized) Arrow.initDX3D(TMEMControl);
                    drawables.Add(Arrow);
                }
                Arrow.isDirty = true;
                Active = true;
            }
            else
            {
                Active = false;
                if (DX3DInitialized) Arrow.deInitDX3D(TMEMControl);
                drawables.Remove(Arrow);
            }
            TMEMControl.Invalidate();

        }
        public void Reset()
        {
            Selected = ControlPoint.NoHit;
            if (DX3DInitialized) Arrow.deInitDX3D(TMEMControl);
            drawables.Remove(Arrow);
            TMEMControl.Invalidate();
        }
        protected override void UpdateControls()
        {
            if (TMEMControl?.Settings?.TISF?.validSensorKey(Selected) ?? false)
            {
                Point p = TMEMControl.WorldToScreen(new Point(TMEMControl.Settings.TISF.Sensors[Selected].Position.X, TMEMControl.Settings.TISF.Sensors[Selected].Position.Y));
                // Rotation on screen is the view orientation, converted from radians to degrees,
                // minus the sensor bearing. With the view at 0 and a bearing of -90, the arrow
                // turns by 90.
                double angle = BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) - TMEMControl.Settings.TISF.Sensors[Selected].Angle;
                // Only a real change in angle or position marks the arrow dirty, so an unchanged
                // arrow is not rebuilt on every update.
                if ((angle != Arrow.Rotation.Angle) || (0 != (p - new Point(Arrow.Translation.X, Arrow.Translation.Y)).Length))
                {
                    Arrow.Translation.X = p.X;
                    Arrow.Translation.Y = p.Y;
                    Arrow.Rotation.Angle = angle;
                    Arrow.isDirty = true;
                }
            }
        }
        #endregion

        #region private methods
        private bool isOn(System.Drawing.Point at)
        {
            int nHit = Arrow.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
            return (0 <= nHit);
        }
        #endregion

        #region virtual / override mouse in/output

        public override bool MouseHelpActive
        {
            get { return true; }
        }

        /// <summary>
        /// Returns mouse-help entries for the arrow part under the cursor: drag to rotate and
        /// remove on the rotation handle, and drag to move, remove and right-click info box on the
        /// centre. The result is null on a miss, on a point that is not grabbable, or when the
        /// selected sensor has no entry in SensorPositions.
        /// </summary>
        public override IDictionary<string, string> HelpMouseMove(System.Drawing.Point at)
        {
            int nHit = Arrow.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
            if (0 > nHit) return null;
            bool ro;
            Point p = Arrow.getHotSpot(nHit, out ro, TMEMControl);
            if (ro)
            {
                if ((1 == nHit) && TMEMControl.SensorPositions.ContainsKey(Selected))
                {
                    return new Dictionary<string, string>() {
                        { String.Format("{0} {1}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag), SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.MHelp_SensorRotation},
                        { String.Format("{0} {1} {2}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt), SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.MHelp_SensorRemove}
                    };
                }
                if ((0 == nHit) && TMEMControl.SensorPositions.ContainsKey(Selected))
                {
                    return new Dictionary<string, string>() {
                        { String.Format("{0} {1}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag), SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.MHelp_SensorPosition},
                        { String.Format("{0} {1} {2}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt), SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.MHelp_SensorRemove},
                        { String.Format("{0} {1}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseRight, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click), SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.MHelp_SensorInfoBox}
                    };
                }
            }
            return null;
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            // During a drag movingHotSpot holds the arrow hotspot index (0 centre, 1 rotation
            // handle), not a sensor key.
            if ((ControlPoint.NoHit != movingHotSpot) && (TMEMControl.Settings.TISF.validSensorKey(Selected)))
            {
                if (1 == movingHotSpot)
                {
                    Point at = new Point(e.X, e.Y);
                    //center of sensor:
                    bool ro;
                    // Uses the arrow's centre as drawn, so the angle is measured around the sensor
                    // as it appears on screen.
                    Point sCenter = Arrow.getHotSpot(0, out ro, TMEMControl);
                    //direction
                    UpdateAngle(-BaseAngle.Rad2Deg(Math.Atan2(at.X - sCenter.X,
                                                                sCenter.Y - at.Y) -
                                                    TMEMControl.CurrentViewOrientationAngle));
                }
                else if (0 == movingHotSpot)
                {
                    // Hotspot 0 sends the cursor's world position directly, so the sensor centre
                    // follows the cursor.
                    UpdatePosition(TMEMControl.ScreenToWorld(new System.Windows.Point(e.X, e.Y)));
                }
                return true;
            }
            return base.HandleMouseMove(e);
        }

        public override bool HandleKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot)
            {
                // Delete is handled only when a valid sensor is selected; other keys go to the
                // base handler.
                if (!(TMEMControl?.Settings?.TISF.validSensorKey(Selected) ?? false))
                    return base.HandleKeyDown(e);
                if (System.Windows.Forms.Keys.Delete == e.KeyCode)
                {
                    Data d = new Data(Selected);
                    d.action = Action.Remove;
                    RequestExecute(d);
                    return true;
                }
                return base.HandleKeyDown(e);
            }
            
            // Reached only during a drag. Any key during a drag restores the value saved at mouse down
            // and ends the drag.
            if (1 == movingHotSpot)
            {
                // Sends the bearing saved at mouse down back through a normal SetAngle request,
                // then marks it as unused with NaN.
                UpdateAngle(oldBearing);
                oldBearing = double.NaN;
            }
            else if (0 == movingHotSpot)
            {
                UpdatePosition(oldPosition);
                oldPosition.X = oldPosition.Y = double.NaN;
            }
            movingHotSpot = ControlPoint.NoHit;
            return true;
        }

        public override bool HandleMouseDown(MouseEventArgs e)
        {
            // A new drag starts only on a left press, with no drag in progress and a valid
            // selection.
            if ((ControlPoint.NoHit != movingHotSpot) ||
                (System.Windows.Forms.MouseButtons.Left != e.Button)||
                (!(TMEMControl?.Settings?.TISF.validSensorKey(Selected) ?? false)))
                return base.HandleMouseDown(e);
            
            Point atPoint = new Point(e.X, e.Y);
            // Moves the arrow to the selected sensor's current settings first, so the hit test
            // matches where the sensor is now.
            UpdateControls();
            int nHit = Arrow.getHit(atPoint, TMEMControl);
            if (0 > nHit) return base.HandleMouseDown(e);

            if (isRemoveEvent(e))
            {
                Data d = new Data(Selected, e);
                d.action = Action.Remove;
                RequestExecute(d);
                return true;
            }
            bool ro;
            Point pro = Arrow.getHotSpot(nHit, out ro, TMEMControl);
            // Only grabbable hotspots start a drag, and only when the selected sensor has an entry
            // in SensorPositions.
            if (ro) 
            {
                if ((1 == nHit) && TMEMControl.SensorPositions.ContainsKey(Selected))
                    oldBearing = tisf.Sensors[Selected].Angle;
                else if ((0 == nHit) && TMEMControl.SensorPositions.ContainsKey(Selected))
                    oldPosition = new Point(tisf.Sensors[Selected].Position.X, tisf.Sensors[Selected].Position.Y);
                else
                    return base.HandleMouseDown(e);

                movingHotSpot = nHit;
                // Snaps the cursor onto the grabbed hotspot so later moves are measured from it.
                SetCursorPos(pro);
                return true;
            }
            return base.HandleMouseDown(e);
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            // Any left release drops the saved undo values, so a later key press cannot restore an
            // old drag.
            if (System.Windows.Forms.MouseButtons.Left == e.Button)
            {
                oldBearing = double.NaN;
                oldPosition.X = oldPosition.Y = double.NaN;
            }
            if (ControlPoint.NoHit != movingHotSpot)
            {
                // Key -1 marks a refresh that is not tied to one sensor; it is sent only when a
                // drag was active.
                RequestExecute(new Data(-1) { action = Action.Refresh });
            }
            return base.HandleMouseUp(e);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Sends the new bearing for the selected sensor through RequestExecute; the arrow moves on
        /// the next UpdateControls after the settings change.
        /// </summary>
        private void UpdateAngle(double a)
        {
            Data d = new Data(Selected, new MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0));
            d.action = Action.SetAngle;
            d.angle = a;
            RequestExecute(d);
        }
        private void UpdatePosition(Point p)
        {
            Data d = new Data(Selected, new MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0));
            d.action = Action.SetPosition;
            d.position = p;
            RequestExecute(d);
        }
        private void UpdateBoth(Point p, double a)
        {
            Data d = new Data(Selected, new MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0));
            d.action = Action.SetBoth;
            d.position = p;
            d.angle = a;
            RequestExecute(d);
        }
        #endregion
    }
}
