using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Forms;
using Point = System.Windows.Point;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// The system user representation, called the "dwarf" for historical reasons.
    /// </summary>
    sealed class CoordinateSystemProxy : BaseProxy
    {
        /// <summary>
        /// Describes the request sent to the peer through RequestExecute; Idle is the default
        /// reaction.
        /// </summary>
        public enum Action
        {
            SetPosition,
            SetAngle,
            SetBoth,
            Idle,
            Refresh
        }

        /// <summary>
        /// Derives from MouseEventArgs so requests can travel the same RequestExecute path as mouse
        /// data; synthesized requests use zeroed mouse fields.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data(MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
            }
            public Data() : base(MouseButtons.None, 0, 0, 0, 0)
            {
                reaction = Action.Idle;
            }
            public Action action { get; set; }
            public Point position { get; set; }
            public double angle { get; set; }
            public Action reaction { get; set; }
        }

        RotateArrow arrow = new RotateArrow(ControlPoint.getPenBrush(ControlPoint.States.Fixed));

        /// <summary>
        /// Logical access properties
        /// </summary>
        public Point Position = new Point(0, 0);
        /// <summary>
        /// Angle is the bearing in degrees relative to the world. The view orientation is added
        /// when drawing and subtracted when sending.
        /// </summary>
        public Angle180180 Angle = new Angle180180(0.0);

        /// <summary>
        /// Proxy access.
        /// </summary>
        private DrawableProxy Arrow;

        /// <summary>
        /// These hold the bearing and position from before a drag so Escape can restore them; NaN
        /// means no drag is under way.
        /// </summary>
        double oldBearing = double.NaN;
        Point oldPosition;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="master"></param>
        public CoordinateSystemProxy(MDXTMEMControl master) : base(master)
        {
            Arrow = new DrawableProxy(arrow);
            // The start offset of 50,50 is replaced by the world position on the first
            // UpdateControls.
            Arrow.Translation = new TranslateTransform(50, 50);
            Arrow.Rotation = new RotateTransform();
            Arrow.isDirty = true;
        }

        /// <summary>
        /// If we can rotate we have to tell the arrow, so it
        /// can display a rotation handle.
        /// </summary>
        /// <param name="can"></param>
        public void SetCanRotate(bool can)
        {
            arrow.CanRotate = can;
        }

        /// <summary>
        /// Show or hide the dwarf
        /// </summary>
        /// <param name="On"></param>
        public void Show(bool On)
        {
            if (On)
            {
                // The Contains check keeps the arrow from being added or initialised twice on
                // repeated Show(true).
                if (!drawables.Contains(Arrow))
                {
                    // DirectX resources are only made when the proxy's rendering is already up.
                    // Otherwise a later initDX3D of the proxy covers the arrow.
                    if (DX3DInitialized)
                        Arrow.initDX3D(TMEMControl);
                    drawables.Add(Arrow);
                }
                Active = true;
            }
            else
            {
                Active = false;
                // Active is cleared first so input is no longer routed to the arrow while it is
                // torn down.
                if (DX3DInitialized)
                    Arrow.deInitDX3D(TMEMControl);
                drawables.Remove(Arrow);
            }

            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Reset after correction
        /// </summary>
        public void Reset()
        {
            if (DX3DInitialized)
                Arrow.deInitDX3D(TMEMControl);
            drawables.Remove(Arrow);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Update the geometric representation
        /// </summary>
        protected override void UpdateControls()
        {
            // Query the control the "best" screen position, which
            // is limited to our screen size (but it might be nice
            // the get an out-of-screen information anyway.
            Point sp = TMEMControl.WorldToScreen(Position);
            // WorldToScreen is recomputed on every update, so the arrow follows panning and
            // zooming.
            Arrow.Translation.X = sp.X;
            Arrow.Translation.Y = sp.Y;

            // Adjust the angle
            Arrow.Rotation.Angle = Angle.Deg + BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle);
            Arrow.isDirty = true;
        }

        /// <summary>
        /// Check the hit of the dwarf
        /// </summary>
        /// <param name="at"></param>
        /// <returns></returns>
        private bool isOn(System.Drawing.Point at)
        {
            // Look at its position
            int controlHit = Arrow.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);

            return (0 <= controlHit);
        }

        /// <summary>
        /// Return that we shall handle the mouse ever
        /// </summary>
        public override bool MouseHelpActive { get { return true; } }

        /// <summary>
        /// Return the help about the mouse to the derived class
        /// </summary>
        /// <param name="at"></param>
        /// <returns></returns>
        public override IDictionary<string, string> HelpMouseMove(System.Drawing.Point at)
        {
            // Returning null means no help text is given, even though MouseHelpActive is always
            // true.
            return null;
        }

        /// <summary>
        /// Mouse move handling
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseMove(MouseEventArgs e)
        {
            // Skip all if we don't move a control point
            if (ControlPoint.NoHit == movingHotSpot)
                return base.HandleMouseMove(e);

            // Rotation object
            if (1 == movingHotSpot)
            {
                // Work in world reference system
                System.Windows.Point position = new System.Windows.Point(e.X, e.Y);

                // Calculate the angle
                bool valid;
                // Hot-spot 0 is the arrow's pivot. The bearing is measured clockwise from screen
                // up because the Y difference is negated, which suits screen coordinates that grow
                // downward.
                Point center = Arrow.getHotSpot(0, out valid, TMEMControl);
                // For example, the mouse 10 pixels right of the centre at the same height gives
                // atan2(10, 0), which is 90 degrees.
                double bearing = BaseAngle.Rad2Deg(Math.Atan2(position.X - center.X, center.Y - position.Y));

                // Inform the TISF peer about the change and let the graph update
                UpdateAngle(bearing);
            }
            // Position object
            else if (0 == movingHotSpot)
            {
                // The position is sent in world coordinates, so it stays valid across later
                // zooming and panning.
                System.Windows.Point position = TMEMControl.ScreenToWorld(new System.Windows.Point(e.X, e.Y));

                // Inform the TISF peer about the change and let the graph update
                UpdatePosition(position);
            }
            // Consume across all operation-modes
            return true;
        }

        /// <summary>
        /// Mouse down handling
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            // The arrow only starts a drag on a left click while nothing is grabbed.
            if (ControlPoint.NoHit != movingHotSpot || e.Button != System.Windows.Forms.MouseButtons.Left)
                return base.HandleMouseDown(e);

            // Get the position information
            Point at = new Point(e.X, e.Y);

            // Adjust the control to the correct angles and positions
            UpdateControls();

            // Check if we have hit part of that object
            int controlHit = Arrow.getHit(at, TMEMControl);
            if (0 > controlHit)
                return base.HandleMouseDown(e);

            // Test for DEL
            if (isRemoveEvent(e))
                return true;

            // We have to check against QueryHotSpot, because we might have hit one of
            // the special OSM control points.
            bool valid;
            Point hs = Arrow.getHotSpot(controlHit, out valid, TMEMControl);
            if (valid)
            {
                // The saved bearing is in screen terms, view orientation included, which matches
                // what UpdateAngle expects for the undo.
                if (1 == controlHit)
                    oldBearing = Angle.Deg + BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle);
                else if (0 == controlHit)
                {
                    // A copy is made so the old value survives later changes to Position.
                    oldPosition = new Point(Position.X, Position.Y);
                }
                else
                    return base.HandleMouseDown(e);
                // Map the MouseCursor position to a control point position before grabbing
                movingHotSpot = controlHit;
                // The cursor is snapped onto the hot-spot so the first move does not jump by the
                // grab offset.
                SetCursorPos(hs);
                return true;
            }
            return base.HandleMouseDown(e);
        }

        /// <summary>
        /// Handle the Mouse up event. Goal is to release the control point if any is grabbed.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                oldBearing = double.NaN;
                // NaN marks that no drag is under way; the values are set on any left release,
                // even when nothing was grabbed.
                oldPosition.X = oldPosition.Y = double.NaN;
            }

            // Update the ownership sign
            if (ControlPoint.NoHit != movingHotSpot)
                RequestExecute(new Data() { action = Action.Refresh });

            return base.HandleMouseUp(e);
        }

        /// <summary>
        /// Handle key event to abort a control point movement
        /// </summary>
        /// <param name="e"></param>
        public override bool HandleKeyDown(KeyEventArgs e)
        {
            // Keys other than Escape are passed to the base handler, while Escape during a drag
            // restores the saved state and ends the drag.
            if (ControlPoint.NoHit == movingHotSpot || e.KeyCode != Keys.Escape)
                return base.HandleKeyDown(e);

            if (1 == movingHotSpot)
            {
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

        /// <summary>
        /// React on TISF
        /// </summary>
        /// <param name="a"></param>
        private void UpdateAngle(double a)
        {
            Data nd = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            nd.action = Action.SetAngle;
            // The view orientation is subtracted so the value stored is a world bearing. For
            // example, a screen bearing of 90 with a view at 30 degrees stores 60.
            nd.angle = -BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + a;
            RequestExecute(nd);
        }

        private void UpdatePosition(Point p)
        {
            Data nd = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            nd.action = Action.SetPosition;
            nd.position = p;
            RequestExecute(nd);
        }

        private void UpdateBoth(Point p, double a)
        {
            Data nd = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            nd.action = Action.SetBoth;
            nd.position = p;
            nd.angle = a;
            RequestExecute(nd);
        }
    }
}
