/*
 * Draws and edits a camera overlay on the 3D TMEM view: a rotatable arrow at the camera location,
 * a camera image beside it, and a two-handle wedge showing the view angle. UpdateControls
 * recomputes every screen position from the VideoOverlayHelper settings, and the mouse handlers
 * turn drags into requests. Position and view-angle changes go out as Data objects through
 * RequestExecute, while direction drags write the settings directly. The left button snapshots the
 * current state so that any key pressed during a drag can restore it. Show(true) must follow DX3D
 * initialisation, and Reset undoes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using SmartFrame.App;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using Microsoft.DirectX;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class VideoOverlayProxy : BaseProxy
    {
        /// <summary>
        /// What a drag moves: the arrow's hit codes (0 move, 1 rotate), then the two view-angle handles.
        /// </summary>
        private enum Movement { Position = 0, Direction = 1, FieldOfViewL = 2, FieldOfViewR = 3 }

        /// <summary>
        /// Builds the three drawables and a graph of three control points. Point 0 is the wedge
        /// apex and points 1 and 2 are the view-angle handles, joined by two segments from point 0.
        /// The arrow is first placed at the stored camera location's X/Y; UpdateControls later
        /// replaces this with screen coordinates.
        /// </summary>
        public VideoOverlayProxy(MDXTMEMControl master)
            : base(master)
        {
            this.cameraFieldOfViewCtrl = new DrawableProxy(cameraFieldOfViewGraph);
            cameraFieldOfViewCtrl.isDirty = true;

            this.newCamera = new DrawableProxy(cameraImageControl);
            this.newCamera.Translation = new System.Windows.Media.TranslateTransform(0, 0);
            this.newCamera.isDirty = true;

            this.arrow.Translation = new TranslateTransform(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation.X, ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation.Y);
            this.arrow.isDirty = true;

            // The point indices 0 to 2 must match those used by CalcFieldOfViewControlPos and
            // HandleMouseDown.
            for (int i = 0; i < 3; ++i)
            {
                ControlPoint cp = new ControlPoint();
                cp.state = ControlPoint.States.Shadows;
                cameraFieldOfViewGraph.addCP(i, cp);
            }
            cameraFieldOfViewGraph.addSeg(0, 0, 1);
            cameraFieldOfViewGraph.addSeg(1, 0, 2);
        }

        public static int ArrowID = -1;
        private DrawableProxy newCamera;

        private DrawableProxy cameraFieldOfViewCtrl;

        /// <summary>
        /// Used as the key of every Data request; Reset sets it to ControlPoint.NoHit.
        /// </summary>
        private int Selected { get; set; }
        private DrawableProxy arrow = new DrawableProxy(new RotateArrow(ControlPoint.getPenBrush(ControlPoint.States.Shadows)));
        private ImageControl cameraImageControl = new ImageControl(Properties.Resources.Camera);
        private Graph cameraFieldOfViewGraph = new Graph();
        /// <summary>
        /// The four saved values are snapshots taken on a left mouse down; HandleKeyDown uses them
        /// to cancel a drag.
        /// </summary>
        private double savedBearing;
        private System.Windows.Point savedPosition;
        private Vector3 savedDirection;
        private double savedFieldOfView;
        /// <summary>
        /// Registers the drawables only when turning on with DX3D ready; any other call, including
        /// turning on before DX3D is ready, removes them through Reset. Either way the control is
        /// repainted.
        /// </summary>
        public void Show(bool on)
        {
            if (on && DX3DInitialized)
            {
                this.newCamera.initDX3D(TMEMControl);
                this.arrow.initDX3D(TMEMControl);
                this.cameraFieldOfViewCtrl.initDX3D(TMEMControl);

                drawables.Add(newCamera);
                drawables.Add(arrow);
                drawables.Add(cameraFieldOfViewCtrl);
            }
            else
            {
                Reset();
            }
            TMEMControl.Invalidate();
        }
        /// <summary>
        /// Builds a new direction point at a fixed distance of 500 from the camera location,
        /// whatever the previous distance was. It uses the given angle in degrees and takes the
        /// tilt from the current direction vector, passed with its sign flipped. The settings are
        /// written directly and flagged with DirectionChanged, unlike UpdatePosition, which goes
        /// through RequestExecute.
        /// </summary>
        private void ChangeDirection(double angle)
        {
            PolarCoordinates pc = TrafoCalc.Cartesian2Polar(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection - ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation);
            pc = PolarCoordinates.CreateRad(500, BaseAngle.Deg2Rad(angle), -pc.Tilt.Rad);
            ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection = TrafoCalc.Polar2Cartesian(pc) + ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation;
            ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).DirectionChanged = true;
        }

        /// <summary>
        /// Returns the horizontal heading of location to direction in degrees and ignores Z. For
        /// example, an offset of (0, 10) gives 90 and an offset of (-10, 0) gives 180.
        /// </summary>
        private double getOverlayBearing()
        {
            Vector3 end = new Vector3(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection.X, ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection.Y, ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection.Z);
            Vector3 start = new Vector3(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation.X, ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation.Y, ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation.Z);
            Vector3 dist = end - start;
            return BaseAngle.Rad2Deg(Math.Atan2(dist.Y, dist.X));
        }

        /// <summary>
        /// Removes the drawables even when DX3D is not initialised, so it is also safe to call
        /// before Show(true).
        /// </summary>
        public void Reset()
        {
            Selected = ControlPoint.NoHit;
            if (DX3DInitialized)
            {
                arrow.deInitDX3D(TMEMControl);
                cameraFieldOfViewCtrl.deInitDX3D(TMEMControl);
                newCamera.deInitDX3D(TMEMControl);
            }
            drawables.Remove(arrow);
            drawables.Remove(cameraFieldOfViewCtrl);
            drawables.Remove(newCamera);
        }

        /// <summary>
        /// Places the wedge points around the screen point center. Handle 1 sits at angle + 89 -
        /// fov and handle 2 at angle + 91 + fov, where fov is the clamped half angle. For fov = 30
        /// that gives angle + 59 and angle + 121, symmetric about angle + 90.
        /// </summary>
        public void CalcFieldOfViewControlPos(System.Windows.Point center, double angle)
        {
            double length;
            double dpiLength = 65;
            // The length is 65 scaled to pixels; if TMEMControl is null the whole product is null
            // and the length becomes 1, not 65.
            length = TMEMControl?.DpiScalingToPixel * dpiLength ?? 1;

            for (int i = 0; i < 3; i++)
            {
                int sign = i == 1 ? 1 : -1;
                double angleInRad = (float)(BaseAngle.Deg2Rad(angle + (90 - sign - sign * CalcConfinedFieldOfView())));
                var controlPoint = this.cameraFieldOfViewGraph.getCP(i);
                // The angle is negated because screen Y grows downward, so positive angles turn
                // counter-clockwise on screen.
                controlPoint.point = (i == 0) && (controlPoint != null) ? new System.Windows.Point(center.X, center.Y) : new System.Windows.Point(center.X + (Math.Cos(-angleInRad) * length), center.Y + (Math.Sin(-angleInRad) * length));
            }
        }

        /// <summary>
        /// Converts the camera location to a screen point. The arrow angle is the view orientation
        /// minus the overlay bearing, both in degrees.
        /// </summary>
        protected override void UpdateControls()
        {
            System.Windows.Point p = PointCalc.getPoint(TMEMControl.WorldToScreen(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation));
            double angle = BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) - getOverlayBearing();

            double scale = TMEMControl?.DpiScalingToPixel ?? 1;
            System.Windows.Size size = new System.Windows.Size(cameraImageControl.Size.Width * scale, cameraImageControl.Size.Height * scale);

            this.arrow.Translation = new TranslateTransform(p.X, p.Y);
            this.arrow.Rotation = new RotateTransform(angle);

            // The constant is pi/180 and converts the arrow angle to radians. The image is offset
            // from the arrow point by its DPI-scaled size and rotated 90 degrees less than the
            // arrow, about (2w/3, -h/2).
            this.newCamera.Translation = new System.Windows.Media.TranslateTransform(p.X - ((Math.Cos(0.017453292519943295 * this.arrow.Rotation.Angle) * size.Width)) - ((size.Width * 2) / 3), p.Y - ((Math.Sin(0.017453292519943295 * this.arrow.Rotation.Angle) * size.Height)) + size.Height / 2);
            this.newCamera.Rotation = new RotateTransform(this.arrow.Rotation.Angle - 90, (size.Width * 2) / 3, -size.Height / 2);

            // The wedge is passed the negated arrow angle, matching the negated trigonometry in
            // CalcFieldOfViewControlPos.
            CalcFieldOfViewControlPos(p, -angle);

            newCamera.isDirty = true;
            arrow.isDirty = true;
            cameraFieldOfViewCtrl.isDirty = true;
        }

        /// <summary>
        /// Moves with no active drag go to the base proxy; during a drag, returning true consumes
        /// the event.
        /// </summary>
        public override bool HandleMouseMove(MouseEventArgs e)
        {
            if (ControlPoint.NoHit == this.movingHotSpot)
            {
                return base.HandleMouseMove(e);
            }
            System.Windows.Point m = new System.Windows.Point(e.X, e.Y);

            if (this.movingHotSpot == (int)Movement.Direction)
            {
                bool success;
                System.Windows.Point p = this.arrow.getHotSpot((int)Movement.Position, out success, TMEMControl);
                // Atan2(dx, -dy) measures clockwise from screen-up, so a mouse point straight to
                // the right of the arrow centre gives 90. The view orientation is then subtracted
                // to get a world heading.
                double angle = BaseAngle.Rad2Deg(Math.Atan2((m.X - p.X), (p.Y - m.Y))) - BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle);
                ChangeDirection(-angle);
            }
            else if (this.movingHotSpot == (int)Movement.Position)
            {
                // Moving the position passes angle 0; UpdatePosition keeps the direction offset by
                // shifting it with the location.
                UpdatePosition(TMEMControl.ScreenToWorld(new System.Windows.Point(m.X, m.Y)));
            }
            else if (this.movingHotSpot >= (int)Movement.FieldOfViewL)
            {
                SetFieldOfView(CalcHalfFieldOfView(m));
            }
            return true;
        }
        /// <summary>
        /// Returns the half view angle in degrees that the mouse makes with the camera's heading,
        /// clamped to 1 through 89.
        /// </summary>
        public double CalcHalfFieldOfView(System.Windows.Point mousePoint)
        {
            double result;
            // Since the arrow angle is the view orientation minus the bearing, this works out to
            // the overlay bearing in radians.
            double alpha = (-this.arrow.Rotation.Angle + BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle)) * 0.017453292519943295;
            System.Windows.Point mouse = TMEMControl.ScreenToWorld(mousePoint);
            System.Windows.Point pos = TMEMControl.ScreenToWorld(new System.Windows.Point(this.arrow.Translation.X, this.arrow.Translation.Y));
            // A point 25 world units along the heading gives the reference vector; only its
            // direction matters.
            double pointX = pos.X + Math.Cos(alpha) * 25;
            double pointY = pos.Y + Math.Sin(alpha) * 25;
            System.Windows.Point direction2 = new System.Windows.Point(pointX, pointY);
            System.Windows.Vector vector1 = new System.Windows.Vector(mouse.X - pos.X, mouse.Y - pos.Y);
            System.Windows.Vector vector2 = new System.Windows.Vector(direction2.X - pos.X, direction2.Y - pos.Y);
            // Vector.AngleBetween is signed, so the operands are swapped for the left handle. This
            // gives a positive angle when either handle is dragged outward on its own side.
            if (((int)Movement.FieldOfViewL) == this.movingHotSpot)
            {
                result = System.Windows.Vector.AngleBetween(vector1, vector2);
            }
            else
            {
                result = System.Windows.Vector.AngleBetween(vector2, vector1);
            }
            if (result >= 89)
            {
                result = 89;
            }
            if (result <= 1)
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// A down press during an active drag is passed to the base proxy unchanged.
        /// </summary>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            if (ControlPoint.NoHit != movingHotSpot)
            {
                return base.HandleMouseDown(e);
            }

            System.Windows.Point m = new System.Windows.Point(e.X, e.Y);
            int ahit = this.arrow.getHit(m, TMEMControl);

            if (e.Button == MouseButtons.Left)
            {
                // The snapshot is taken on every left press before hit testing, so a press that
                // misses the overlay still overwrites the saved state.
                savedBearing = BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) - getOverlayBearing();
                savedPosition = PointCalc.getPoint(TMEMControl.WorldToScreen(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation));
                savedDirection = ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection;
                // The saved field of view is the half angle in degrees read from the settings.
                savedFieldOfView = BaseAngle.Rad2Deg(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).FieldOfView) / 2.0;

                // Points 1 and 2 are the view-angle handles; point 0, the apex, is not hit-tested.
                ControlPoint cp1 = this.cameraFieldOfViewGraph.Points.ElementAt(1);
                ControlPoint cp2 = this.cameraFieldOfViewGraph.Points.ElementAt(2);

                int cpHit1 = cp1.getHit(m, TMEMControl);
                int cpHit2 = cp2.getHit(m, TMEMControl);

                if (ahit < 0 && cpHit1 < 0 && cpHit2 < 0)
                {
                    return base.HandleMouseDown(e);
                }

                bool success, success1, success2 = false;
                System.Windows.Point p = this.arrow.getHotSpot(ahit, out success, TMEMControl);
                System.Windows.Point pL = cp1.getHotSpot(cpHit1, out success1, TMEMControl);
                System.Windows.Point pR = cp2.getHotSpot(cpHit2, out success2, TMEMControl);
                // A hit code that yields no hot spot is treated as a miss, and the event is
                // reported as not handled without reaching the base proxy.
                if (!success && !success1 && !success2)
                {
                    return false;
                }

                // When both handles report a hot spot, the right handle wins because it is
                // assigned last. The cursor is snapped to the hit handle's hot spot so that the
                // drag starts exactly on it.
                if (success1 || success2)
                {
                    if (success1)
                    {
                        this.movingHotSpot = (int)Movement.FieldOfViewL;
                    }

                    if (success2)
                    {
                        this.movingHotSpot = (int)Movement.FieldOfViewR;

                    }

                    if (cpHit1 >= 0)
                    {
                        SetCursorPos(pL);
                    }
                    else
                    {
                        SetCursorPos(pR);
                    }
                    return true;
                }

                if (success)
                {
                    // Only the move and rotate hit codes start an arrow drag. After a drag starts,
                    // control still reaches the base handler at the end of the method.
                    if (ahit != (int)Movement.Direction && ahit != (int)Movement.Position)
                    {
                        return base.HandleMouseDown(e);
                    }
                    this.movingHotSpot = ahit;
                    SetCursorPos(p);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (0 > ahit)
                {
                    return base.HandleMouseDown(e);
                }

                bool success;
                System.Windows.Point p = this.arrow.getHotSpot(ahit, out success, TMEMControl);

                if (!success)
                {
                    return false;
                }
                showContextMenu(m);

                return true;
            }

            return base.HandleMouseDown(e);
        }

        /// <summary>
        /// A right-button release over the arrow is consumed, pairing with the context menu opened
        /// on the down press.
        /// </summary>
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            System.Windows.Point m = new System.Windows.Point(e.X, e.Y);
            int ahit = this.arrow.getHit(m, TMEMControl);

            if (0 > ahit)
            {
                return base.HandleMouseUp(e);
            }

            if (e.Button == MouseButtons.Right)
            {
                return true;
            }

            return base.HandleMouseUp(e);
        }

        /// <summary>
        /// During a drag, any key cancels it by resending the state saved at mouse down, then
        /// clears the drag. It returns false even when a drag was cancelled.
        /// </summary>
        public override bool HandleKeyDown(KeyEventArgs e)
        {

            if (this.movingHotSpot == ControlPoint.NoHit)
            {
                return false;
            }

            if (movingHotSpot == (int)Movement.Direction)
            {
                // Cancelling a rotation must also restore the saved direction vector; a cancelled
                // move only needs the location and bearing, because UpdatePosition carries the
                // direction along.
                UpdatePosition(TMEMControl.ScreenToWorld(savedPosition), savedBearing, savedDirection);
            }
            else if (movingHotSpot == (int)Movement.Position)
            {
                UpdatePosition(TMEMControl.ScreenToWorld(savedPosition), savedBearing);
            }
            else if (movingHotSpot == (int)Movement.FieldOfViewL || movingHotSpot == (int)Movement.FieldOfViewR)
            {
                SetFieldOfView(savedFieldOfView);
            }

            this.movingHotSpot = ControlPoint.NoHit;
            return false;
        }
        /// <summary>
        /// Returns the zero-based index of the screen that contains the point, or 0 when no screen
        /// does.
        /// </summary>
        private int ConvertMousePointToScreenIndex(System.Drawing.Point mousePoint)
        {
            for (int n = 1; n <= System.Windows.Forms.Screen.AllScreens.Count(); n++)
            {
                System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.AllScreens[n - 1].Bounds;
                if (bounds.Contains(mousePoint))
                {
                    return (n - 1);
                }
            }
            return 0;
        }
        /// <summary>
        /// Data.action starts as SetPosition, the first member, unless it is set; the constructors
        /// set only reaction to Idle.
        /// </summary>
        public enum Action
        {
            SetPosition,
            Idle,
            SetFieldofView,
            ContextMenu,
            Remove,
            Refresh
        }

        /// <summary>
        /// Carries one edit request to RequestExecute; key holds the Selected value.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data(int id, MouseEventArgs ma)
                : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                this.reaction = Action.Idle;
                this.key = id;
            }

            public Data(int id)
                : base(MouseButtons.None, 0, 0, 0, 0)
            {
                this.reaction = Action.Idle;
                this.key = id;
            }

            public Action action { get; set; }

            public int key { get; set; }

            public double oldCameraDirectionX { get; set; }

            public double oldCameraDirectionY { get; set; }

            public System.Windows.Point position { get; set; }

            public int ScreenIndex { get; set; }

            public double angle { get; set; }
            /// <summary>
            /// The full view angle in radians, as filled in by SetFieldOfView.
            /// </summary>
            public float UpdateFieldofView;
            public Action reaction { get; set; }
        }

        /// <summary>
        /// The screen index comes from the global cursor position, while position keeps the
        /// control-relative point p.
        /// </summary>
        private void showContextMenu(System.Windows.Point p)
        {
            Data d = new Data(this.Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            d.ScreenIndex = ConvertMousePointToScreenIndex(Cursor.Position);
            d.action = Action.ContextMenu;
            d.position = p;
            RequestExecute(d);
        }
        /// <summary>
        /// Moves the direction point by the same X/Y offset as the location, so the heading is
        /// kept. For example, a location of (10,10), a direction of (20,10) and a new point of
        /// (15,10) give a direction of (25,10).
        /// </summary>
        private void UpdatePosition(System.Windows.Point p, double a = 0)
        {
            Data d = new Data(this.Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            float camDirX = ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection.X;
            float camDirY = ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraDirection.Y;

            camDirX -= ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation.X - (float)p.X;
            camDirY -= ((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).CameraLocation.Y - (float)p.Y;
            d.oldCameraDirectionX = camDirX;
            d.oldCameraDirectionY = camDirY;
            d.position = p;
            d.angle = a;

            d.action = Action.SetPosition;
            RequestExecute(d);
        }
        /// <summary>
        /// Sends an explicit direction instead of deriving it from the current settings; used to
        /// restore a snapshot.
        /// </summary>
        private void UpdatePosition(System.Windows.Point p, double angle, Vector3 oldCameraDirection)
        {
            Data d = new Data(this.Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            d.oldCameraDirectionX = oldCameraDirection.X;
            d.oldCameraDirectionY = oldCameraDirection.Y;
            d.position = p;
            d.angle = angle;
            d.action = Action.SetPosition;
            RequestExecute(d);
        }
        /// <summary>
        /// Converts the stored full angle in radians to a half angle in degrees and clamps it to 1
        /// through 89. For example, pi/2 gives 45.
        /// </summary>
        private double CalcConfinedFieldOfView()
        {
            double fieldOfView = BaseAngle.Rad2Deg(((VideoOverlayHelperData)TMEMControl.Settings.VideoOverlayHelper).FieldOfView) / 2.0;
            if (fieldOfView >= 89)
            {
                return 89;
            }
            if (fieldOfView <= 1)
            {
                return 1;
            }
            return fieldOfView;
        }

        /// <summary>
        /// Takes a half angle in degrees and sends the full angle in radians; for example, 30
        /// becomes 60 degrees, about 1.047.
        /// </summary>
        private void SetFieldOfView(double fw)
        {
            Data d = new Data(this.Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            d.UpdateFieldofView = (float)BaseAngle.Deg2Rad(fw * 2);
            d.action = Action.SetFieldofView;
            RequestExecute(d);
        }
    }
}
