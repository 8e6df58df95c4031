/*
 * Shows and edits one selected camera on the map through three on-screen handles: an arrow for
 * position and bearing, a camera image, and a V-shaped field-of-view graph. UpdateControls
 * rebuilds all three from the selected camera's settings and marks them dirty. Mouse and key
 * handlers never change the settings themselves; they package each edit as a Data request and pass
 * it to RequestExecute. The hit codes from getHit select the edit during a drag: 0 sets position,
 * 1 sets bearing, and 2 or 3 set field of view.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Collections.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class CameraParameterProxy : BaseProxy
    {
        /// <summary>
        /// Request payload sent through RequestExecute: key is the camera index and action picks
        /// which of position, angle or fov the receiver should read.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data( int id, MouseEventArgs ma ) : base( ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta )
            {
                reaction = Action.Idle;
                key = id;
            }

            /// <summary>
            /// Used for requests that carry no mouse state, such as a Delete key press or the
            /// refresh sent with key -1 after a drag.
            /// </summary>
            public Data( int id ) : base( MouseButtons.None, 0, 0, 0, 0 )
            {
                reaction = Action.Idle;
                key = id;
            }

            public Action action { get; set; }

            public int key { get; set; }

            public Point position { get; set; }

            public double angle { get; set; }

            public double fov { get; set; }

            public Action reaction { get; set; }
        }

        public enum Action
        {
            SetPosition,
            SetAngle,
            SetFieldofView,
            Remove,
            Idle,
            Refresh
        }

        public int Selected { get; set; }

        private DrawableProxy newCamera;
        private DrawableProxy cameraFOVCtrl;
        private DrawableProxy arrow = new DrawableProxy(new RotateArrow(ControlPoint.getPenBrush(ControlPoint.States.Highlighted)));
        private ImageControl cameraImageControl = new ImageControl(Properties.Resources.Camera);
        private Graph cameraFOVGraph = new Graph();
        /// <summary>
        /// Yaw, position and field of view captured at mouse-down, so a key press during a drag can
        /// restore them.
        /// </summary>
        private double oldBearing = double.NaN;
        private Point oldPosition;
        private double oldFOV;

        public CameraParameterProxy( MDXTMEMControl master) : base( master )
        {
            cameraFOVCtrl = new DrawableProxy(cameraFOVGraph);
            cameraFOVCtrl.isDirty = true;
            newCamera = new DrawableProxy(cameraImageControl);
            newCamera.Translation = new TranslateTransform(50, 50);
            newCamera.isDirty = true;
            arrow.Translation = new TranslateTransform(50, 50);
            arrow.isDirty = true;

            // CP 0 is the camera apex and CPs 1 and 2 are the ray ends; the two segments join the
            // apex to each end, drawing the V.
            for (int i = 0; i < 3; i++)
            {
                ControlPoint cp = new ControlPoint() { state = SmartFrame.Generic.ControlProxies.ControlPoint.States.Highlighted };
                cameraFOVGraph.addCP(i, cp);
            }
            cameraFOVGraph.addSeg(0, 0, 1);
            cameraFOVGraph.addSeg(1, 0, 2);
        }

        /// <summary>
        /// The drawables are added only once, tested by the arrow's presence, so calling Show(true)
        /// again does not duplicate them. If DirectX is already up they are initialised here before
        /// being drawn.
        /// </summary>
        public void Show(bool On)
        {
            if (On && tisf.validCameraKey(this.Selected))
            {
                if (!this.drawables.Contains(arrow))
                {
                    if (DX3DInitialized)
                    {
                        newCamera.initDX3D(this.TMEMControl);
                        arrow.initDX3D(this.TMEMControl);
                        cameraFOVCtrl.initDX3D(this.TMEMControl);
                    }
                    this.drawables.Add(newCamera);
                    this.drawables.Add(arrow);
                    this.drawables.Add(cameraFOVCtrl);
                }

                this.Active = true;
            }
            else
            {
                this.Active = false;
                this.Reset();
            }

            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Clears the selection and detaches all three drawables, releasing DirectX resources first
        /// when they were initialised.
        /// </summary>
        public void Reset()
        {
            this.Selected = ControlPoint.NoHit;
            if (DX3DInitialized)
            {
                arrow.deInitDX3D(this.TMEMControl);
                cameraFOVCtrl.deInitDX3D(this.TMEMControl);
                newCamera.deInitDX3D(this.TMEMControl);
            }
            this.drawables.Remove(arrow);
            this.drawables.Remove(cameraFOVCtrl);
            this.drawables.Remove(newCamera);
        }

        protected override void UpdateControls()
        {
            if (!tisf.validCameraKey(Selected)) return;

            CamPositionSettings camPos = tisf.Cameras[Selected].CameraPosition;
            Point camPosSF = TMEMControl.WorldToScreen(new Point(camPos.Position.X, camPos.Position.Y));
            double scaling = TMEMControl?.DpiScalingToPixel ?? 1;

            // The arrow rotation in degrees is the view orientation minus the camera yaw, so the
            // arrow turns with the map view.
            arrow.Translation = new TranslateTransform(camPosSF.X, camPosSF.Y);
            arrow.Rotation = new RotateTransform(
                SmartFrame.Basic.BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) - camPos.Yaw);

            // The image is scaled by DPI, and its translation and rotation are derived from the
            // arrow angle so that the camera picture stays next to the arrow tip as it turns.
            Size imageSize = new Size(cameraImageControl.Size.Width * scaling, cameraImageControl.Size.Height * scaling);
            newCamera.Translation = new TranslateTransform(
                  camPosSF.X - Math.Cos(Math.PI / 180.0 * arrow.Rotation.Angle) * imageSize.Width - imageSize.Width * 2.0 / 3.0,
                  camPosSF.Y - Math.Sin(Math.PI / 180.0 * arrow.Rotation.Angle) * imageSize.Height + imageSize.Height / 2.0);
            newCamera.Rotation = new RotateTransform(arrow.Rotation.Angle - 90, imageSize.Width * 2.0 / 3.0, -imageSize.Height / 2.0);

            calcFOVControlPos(camPos, TMEMControl);

            newCamera.isDirty = true;
            arrow.isDirty = true;
            cameraFOVCtrl.isDirty = true;

            return;
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            // Outside a drag, or with no valid camera, the event falls through to the base
            // handler.
            if (ControlPoint.NoHit == movingHotSpot || !tisf.validCameraKey(Selected))
                return base.HandleMouseMove(e);

            Point mousePositionScreen = new Point(e.X, e.Y);
            switch (movingHotSpot)
            {
                case 0: //Position
                    setPosition(TMEMControl.ScreenToWorld(mousePositionScreen));
                    break;
                case 1: //Angle
                    bool b;
                    Point arrowPos = arrow.getHotSpot(0, out b, TMEMControl);
                    // Atan2(dx, -dy) gives the screen angle measured clockwise from straight up.
                    // Example with view orientation 0: mouse directly right of the arrow hotspot
                    // gives atan2(positive, 0) = 90 degrees, sent as bearing -90.
                    setBearing(-SmartFrame.Basic.BaseAngle.Rad2Deg( Math.Atan2(
                        mousePositionScreen.X - arrowPos.X, arrowPos.Y - mousePositionScreen.Y)
                        - TMEMControl.CurrentViewOrientationAngle));
                    break;
                case 2:
                case 3:
                    setFOV(calcFOV(mousePositionScreen));
                    break;
            }

            return true;
        }

        public override int getHit(Point At, IDpiScaling dpiScaling)
        {
            // Arrow hits count only for a valid camera that is not assigned, so assigned cameras
            // cannot be moved or turned. A FOV hit still returns 2 or 3.
            int hit = arrow.getHit(At, dpiScaling);
            if (ControlPoint.NoHit != hit)
                return !tisf.validCameraKey(Selected) || tisf.Cameras[Selected].IsAssigned ? ControlPoint.NoHit : hit;

            // The FOV ray ends are renumbered 2 and 3 to stay distinct from the arrow's hit codes.
            hit = cameraFOVGraph.getCP(1)?.getHit(At, TMEMControl) ?? ControlPoint.NoHit;
            if (ControlPoint.NoHit != hit)
                return 2;

            hit = cameraFOVGraph.getCP(2)?.getHit(At, TMEMControl) ?? ControlPoint.NoHit;
            return (ControlPoint.NoHit == hit)? ControlPoint.NoHit : 3;
        }

        public override Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling )
        {
            ControlPoint cp;
            switch (HitCode)
            {
                case 0:
                case 1: return arrow.getHotSpot(HitCode, out succeeded, dpiScaling);
                case 2:
                    cp = cameraFOVGraph.getCP(1);
                    if (cp != null) return cp.getHotSpot(0, out succeeded, dpiScaling);
                    break;
                case 3:
                    cp = cameraFOVGraph.getCP(2);
                    if (cp != null) return cp.getHotSpot(0, out succeeded, dpiScaling);
                    break;
            }
            return base.getHotSpot(HitCode, out succeeded, dpiScaling);
        }

        public override bool HandleMouseDown(MouseEventArgs e)
        {
            if (ControlPoint.NoHit != movingHotSpot || e.Button != MouseButtons.Left || !tisf.validCameraKey(this.Selected))
                return base.HandleMouseDown(e);

            Point ptDevice = new Point(e.X, e.Y);
            // Refreshes handle positions first so hit-testing uses the current camera settings.
            UpdateControls();

            int hot = getHit(ptDevice, TMEMControl);
            if (0 > hot)
                return base.HandleMouseDown(e);

            if (isRemoveEvent(e))
            {
                Data dat = new Data(this.Selected, e);
                dat.action = Action.Remove;
                this.RequestExecute(dat);
                return true;
            }

            CamPositionSettings camSettings = tisf.Cameras[Selected].CameraPosition;
            // The bearing is saved as the absolute yaw so that a key press during an
            // angle drag can pass it straight back to setBearing.
            oldBearing = camSettings.Yaw;
            oldPosition = new Point(camSettings.Position.X, camSettings.Position.Y);
            oldFOV = camSettings.FieldOfView;

            bool succeeded;
            // The cursor snaps to the grabbed hotspot, so the first move event starts from the
            // handle itself. Otherwise a position drag, which uses the mouse point directly, would
            // make the camera jump.
            Point newPosDevice = getHotSpot(hot, out succeeded, TMEMControl);
            if (succeeded)
            {
                movingHotSpot = hot;
                SetCursorPos(newPosDevice);
                return true;
            }
            return base.HandleMouseDown(e);
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if (ControlPoint.NoHit != movingHotSpot)
            {
                // After any drag a Refresh request is sent with key -1, which names no camera.
                Data data = new Data(-1);
                data.action = Action.Refresh;
                RequestExecute(data);
            }
            return base.HandleMouseUp(e);
        }

        public override bool HandleKeyDown(KeyEventArgs e)
        {
            // Any key pressed during a drag restores the snapshot taken at mouse-down and ends the
            // drag. Outside a drag, only Delete acts, and it requests removal of the selected
            // camera.
            switch (movingHotSpot)
            {
                case 0: setPosition(oldPosition); break;
                case 1: setBearing(oldBearing); break;
                case 2:
                case 3: setFOV(oldFOV); break;
                default:
                    if (!TMEMControl.Settings.TISF.validCameraKey(this.Selected)) return base.HandleKeyDown(e);
                    if (e.KeyCode == System.Windows.Forms.Keys.Delete)
                    {
                        Data dat = new Data(this.Selected);
                        dat.action = Action.Remove;
                        this.RequestExecute(dat);
                        return true;
                    }
                    return base.HandleKeyDown(e);
            }
            this.movingHotSpot = ControlPoint.NoHit;
            return true;
        }

        /// <summary>
        /// No local state changes; the Data request is the only effect, and the new position
        /// arrives back through UpdateControls.
        /// </summary>
        private void setPosition(Point p)
        {
            Data dat = new Data(this.Selected, new MouseEventArgs( MouseButtons.None, 0, 0, 0, 0 ));
            dat.position = p;
            dat.action = Action.SetPosition;
            RequestExecute(dat);
            return;
        }

        private void setBearing(double a)
        {
            Data dat = new Data(this.Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            dat.angle = a;
            dat.action = Action.SetAngle;
            RequestExecute(dat);
            return;
        }

        private void setFOV(double fw)
        {
            Data dat = new Data(this.Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            dat.fov = fw;
            dat.action = Action.SetFieldofView;
            RequestExecute(dat);
            return;

        }

        private double calcConfinedFieldOfView()
        {
            double cur = SmartFrame.Basic.BaseAngle.Rad2Deg((tisf.validCameraKey(Selected) ? tisf.Cameras[Selected].CameraPosition.FieldOfView : CamPositionSettings.DefFOV) / 2.0);
            if (cur >= 89) return 89;
            if (cur <= 3) return 3;
            return cur;
        }

        /// <summary>
        /// Measures the angle between the arrow axis (hotspot 0 to hotspot 1) and the mouse
        /// direction from hotspot 0 as a half-angle. That value is clamped to 3 up to 89, then
        /// doubled. Example: 30 degrees off axis gives 60. A value of 1 gives 6, and 95 gives 178.
        /// </summary>
        private double calcFOV( Point p )
        {
            bool b;
            Point Pt = getHotSpot(0, out b, TMEMControl);
            Point Ptlim = getHotSpot(1, out b, TMEMControl);
            double val = Math.Abs(Vector.AngleBetween(Ptlim - Pt, p - Pt));
            if (val >= 89) return 178;
            return 2 * (val > 3 ? val : 3);
        }

        private void calcFOVControlPos(CamPositionSettings camPos, IDpiScaling scaling)
        {
            Point camPosSF = new Point(camPos.Position.X, camPos.Position.Y);
            Point screenPos = TMEMControl.WorldToScreen(camPosSF);
            double fov = camPos.FieldOfView / 2.0;

            //calculate object distance for fov curve
            double dist = (TMEMControl.ScreenToWorld(screenPos + new Vector(0, (65 * scaling?.DpiScalingToPixel) ?? 1)) - camPosSF).Length;
            Vector posDelta = new Vector(dist, 0);
            Matrix m = new Matrix();
            // Each ray is the distance vector rotated by yaw minus or plus half the field of view.
            // Matrix.Rotate works in degrees.
            m.Rotate(camPos.Yaw - fov);
            Point leftRay = camPosSF + Vector.Multiply(posDelta, m);
            m = new Matrix();
            m.Rotate(camPos.Yaw + fov);
            Point rightRay = camPosSF + Vector.Multiply(posDelta, m);
            cameraFOVGraph.getCP(0).point = screenPos;
            cameraFOVGraph.getCP(1).point = TMEMControl.WorldToScreen(leftRay);
            cameraFOVGraph.getCP(2).point = TMEMControl.WorldToScreen(rightRay);
            return;
        }
    }
}
