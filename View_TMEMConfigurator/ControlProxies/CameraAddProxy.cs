/*
 * Implements a drag-and-drop source for adding a camera: a camera icon and one control point sit
 * at a fixed, DPI-scaled spot, and the user drags the point onto the map. A left press on the
 * point sends Fetch, and moving sends Move while the pointer is inside the control and MoveMap
 * when it is outside. Releasing over the point sends Drop, and a remove gesture sends Escape. Each
 * event goes to listeners through BaseProxy's Execute with a Data argument that carries the world
 * position. After a drop or cancel the point snaps back to orgPosition, and idActive and
 * movingHotSpot track which node is grabbed.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    class CameraAddProxy : BaseProxy
    {
        private const int xPos = 15;
        private const int yPos = 45;
        private DrawableProxy camera;
        private DrawableProxy cam;
        /// <summary>
        /// Holds the single draggable control point, registered under id xPos (15).
        /// </summary>
        private ControlPointSetExt CameraSel = new ControlPointSetExt();
        
        /// <summary>
        /// Node id of the grabbed control point, or NoHit when nothing is grabbed.
        /// </summary>
        private int idActive = ControlPoint.NoHit;

        public CameraAddProxy(MDXTMEMControl master) : base(master)
        {
            var point = new System.Drawing.Point(0, 0);
            camera = new DrawableProxy(new ImageControl(Resources.CameraIcon, point));
            cam = new DrawableProxy(CameraSel);
            double scale = TMEMControl?.DpiScalingToPixel ?? 1;
            // Home position scales with DPI: at a scale of 1.5 it is (22.5, 67.5).
            orgPosition = new System.Windows.Point(xPos * scale, yPos * scale);
            ControlPoint cp = new ControlPoint();
            cp.point = orgPosition;
            CameraSel.addCP(xPos, cp);
            drawables.Add(camera);
            drawables.Add(cam);
        }

        public void ResetAll()
        {
            // Clears the drag index and sends every point home; idActive is not changed here.
            movingHotSpot = ControlPoint.NoHit;
            foreach (int i in CameraSel.IDs)
            {
                Reset(i);
            }
        }

        protected override void Master_DPIChanged(object sender, EventArgs e)
        {
            double scale = TMEMControl?.DpiScalingToPixel ?? 1;
            // The home position is recomputed for the new DPI and every point is sent back to it,
            // so none stays at a position scaled for the old DPI.
            orgPosition = new System.Windows.Point(xPos * scale, yPos * scale);
            ResetAll();
            base.Master_DPIChanged(sender, e);
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleMouseMove(e);
            }
            // If the grabbed node no longer exists, the drag is abandoned and the move is reported
            // as not handled.
            ControlPoint cp = CameraSel.getCP(idActive);
            if (null == cp)
            {
                ResetAll();
                return false;
            }
            System.Windows.Point mp = new System.Windows.Point(e.X, e.Y);
            Data args = new Data(e);
            args.at = CoordTrafo.ScreenToWorld(mp);
            // Inside the control the point follows the pointer. Outside it stays put and MoveMap
            // is sent instead, with the pointer's world position.
            if(TMEMControl.ClientRectangle.Contains(e.Location))
            {
                cp.point = mp;
                args.action = Action.Move;
            }
            else
            {
                args.action = Action.MoveMap;
            }
            RequestExecute(args);
            TMEMControl.Invalidate();
            return true;
        }
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            // Only a left press with no drag in progress can start a grab; anything else goes to
            // the base.
            if (ControlPoint.NoHit != movingHotSpot || e.Button != MouseButtons.Left)
            {
                return base.HandleMouseDown(e);
            }

            System.Windows.Point mp = new System.Windows.Point(e.X, e.Y);
            int hit = CameraSel.getHit(new System.Windows.Point(mp.X, mp.Y), TMEMControl);
            if (0 > hit)
            {
                return base.HandleMouseDown(e);
            }
            bool enabled;
            System.Windows.Point hotspot = CameraSel.getHotSpot(hit, out enabled, TMEMControl);
            // A disabled hotspot swallows nothing and starts no drag.
            if (!enabled)
            {
                return false;
            }
            int idNode = CameraSel.NodeFromHit(hit);
            ControlPoint cp = CameraSel.getCP(idNode);
            // Only left presses reach this point, so this fires only with Ctrl+Alt or Delete held;
            // the grab is cancelled and listeners get Escape.
            if (isRemoveEvent(e))
            {
                Reset();
                Data args = new Data(e);
                args.action = Action.Escape;
                RequestExecute(args);
                TMEMControl.Invalidate();
                return true;
            }
            if (e.Button == MouseButtons.Left)
            {
                movingHotSpot = hit;
                // Switching to another node first returns the old one and sends Escape, then sends
                // Fetch with the new hotspot's world position. The same args object is reused, and
                // the two calls run in order.
                if (idNode != idActive)
                {
                    Reset(idActive);
                    Data args = new Data(e);
                    args.action = Action.Escape;
                    RequestExecute(args);
                    idActive = idNode;
                    args.at = CoordTrafo.ScreenToWorld(hotspot);
                    args.action = Action.Fetch;
                    RequestExecute(args);
                }
                TMEMControl.Invalidate();
                return true;
            }
            return false;
        }
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                // A release of another button is handled as a final move; if that move is handled,
                // the active point's state goes back to Normal.
                if (HandleMouseMove(e))
                {
                    ControlPoint cp = CameraSel.getCP(idActive);
                    if (null != cp)
                    {
                        cp.state = ControlPoint.States.Normal;
                    }
                    return true;
                }
            }
            if (e.Button == MouseButtons.Left && ControlPoint.NoHit != movingHotSpot)
            {
                // A left release during a drag goes through the double-click path, which sends
                // Drop when the pointer is over the grabbed point.
                return HandleMouseDoubleClick(e);
            }
            return base.HandleMouseUp(e);
        }
        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return false;
            }
            System.Windows.Point mp = new System.Windows.Point(e.X, e.Y);
            int hit = CameraSel.getHit(mp, TMEMControl);
            if (0 > hit)
            {
                return false;
            }
            int idNode = CameraSel.NodeFromHit(hit);
            // A different node under the pointer is grabbed instead of dropped.
            if (idNode != idActive)
            {
                return HandleMouseDown(e);
            }
            bool enabled;
            System.Windows.Point hotspot = CameraSel.getHotSpot(hit, out enabled, TMEMControl);
            Data args = new Data(e);
            args.at = CoordTrafo.ScreenToWorld(hotspot);
            args.action = Action.Drop;
            RequestExecute(args);
            // After the drop the point goes home and the drag state is cleared.
            Reset();
            TMEMControl.Invalidate();
            return true;
        }

        private void Reset()
        {
            // Resets the node under the dragged hotspot and, if it differs, the active node too,
            // so neither is left away from home.
            int id = CameraSel.NodeFromHit(movingHotSpot);
            Reset(id);
            if (id != idActive)
            {
                Reset(idActive);
            }
            idActive = ControlPoint.NoHit;
            movingHotSpot = ControlPoint.NoHit;
        }
        private void Reset(int id)
        {
            // Unknown ids are ignored.
            ControlPoint cp = CameraSel.getCP(id);
            if (null != cp)
            {
                cp.point = orgPosition;
                cp.state = ControlPoint.States.Normal;
            }
        }

        public class Data : MouseEventArgs
        {
            public Data(MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta) { }
            /// <summary>
            /// Default event: left button, one click, at client point (0, 0).
            /// </summary>
            public Data() : base(MouseButtons.Left, 1, 0, 0, 0) { }

            public Action action { get; set; }
            /// <summary>
            /// World coordinates, converted from screen points with CoordTrafo.ScreenToWorld.
            /// </summary>
            public System.Windows.Point at { get; set; }
        }

        public enum Action
        {
            Fetch,
            Move,
            Drop,
            Escape,
            Idle,
            MoveMap,
        }
    }
}
