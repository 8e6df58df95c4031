/*
 * Offers a fixed four-corner rectangle template, drawn next to a new-polygon image, that the user
 * grabs with the left mouse button, drags across the view and drops to request a new polygon. The
 * corners live in PolygonCtrl. ResetAll parks them at DPI-scaled pixel offsets and clears
 * movingHotSpot; any value of movingHotSpot other than NoHit marks an active drag. A mouse press
 * on a corner or edge starts the drag and sends a Fetch request, and mouse moves translate all
 * four corners together. A left release or double click sends Drop with the rectangle's world
 * origin and edge vectors, then resets; Escape or the remove gesture cancels with an Escape
 * request.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

using Point = System.Drawing.Point;

using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class PolygonAddProxy : BaseProxy
    {
        #region Constructor

        /// <summary>
        /// Creates the four corners in order 0 to 3 and closes the polygon so the last corner joins
        /// the first. ResetAll must run after the corners exist, since Reset skips any missing
        /// index.
        /// </summary>
        public PolygonAddProxy(MDXTMEMControl master) : base(master)
        {
            PolygonHead = new DrawableProxy(new ImageControl(Properties.Resources.NewPolygon));
            DropPolygon = new DrawableProxy(PolygonCtrl);

            for (int i = 0; i < 4; ++i)
            {
                PolygonCtrl.Add(new ControlPoint());
            }
            PolygonCtrl.Closed = true;
            ResetAll();

            drawables.Add(PolygonHead);
            drawables.Add(DropPolygon);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Payload passed to RequestExecute. action is Fetch, Drop or Escape, while start, v0 and
        /// v1 carry the rectangle in world coordinates as filled by UpdateData. reaction starts as
        /// Idle in both constructors.
        /// </summary>
        public class Data : MouseEventArgs
        {
            #region Construction

            public Data(MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
            }
            public Data() : base(MouseButtons.None, 0, 0, 0, 0)
            {
                reaction = Action.Idle;
            }
            #endregion

            #region Members

            public Action        action   { get; set; }
            public System.Windows.Point  start    { get; set; }
            public Vector  v0       { get; set; }
            public Vector  v1       { get; set; }
            public Action        reaction { get; set; }
            #endregion
        }

        public enum Action { Fetch, Drop, Escape, Idle }

        #endregion

        #region Protected Members
        /// <summary>
        /// Rebuilds corners 1 to 3 from the current position of corner 0 so the template keeps its
        /// size. height holds the X span and width the Y span. At scaling 1.0 these are (48 - 16) =
        /// 32 and (20 - 90) = -70, so corner 0 at (16, 90) gives corners (16, 20), (48, 20) and
        /// (48, 90), the same layout Reset produces.
        /// </summary>
        protected override void UpdateControls()
        {
            bool doubeMarker;
            System.Windows.Point point = PolygonCtrl.getHotSpot(ControlPointSet.HitAtNode(0), out doubeMarker, TMEMControl);
            double pixelToDpiScaling = TMEMControl?.DpiScalingToPixel ?? 1.0;
            double height = (offsetX1 - offsetX0) * pixelToDpiScaling;
            double width = (offsetY1 - offsetY0) * pixelToDpiScaling;

            PolygonCtrl.getStartPoint(1).point = new System.Windows.Point(point.X, point.Y + width);
            PolygonCtrl.getStartPoint(2).point = new System.Windows.Point(point.X + height, point.Y + width);
            PolygonCtrl.getStartPoint(3).point = new System.Windows.Point(point.X + height, point.Y);

            PolygonCtrl.isDirty = true;
        }

        /// <summary>
        /// Corner positions are pixel offsets multiplied by the DPI factor, so they are recomputed
        /// before the base handler runs; this also abandons any drag in progress.
        /// </summary>
        protected override void Master_DPIChanged(object sender, EventArgs e)
        {
            ResetAll();
            base.Master_DPIChanged(sender, e);
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Hit codes 0 through 4 count as on the template; negative codes mean nothing was hit.
        /// </summary>
        private bool isOn(Point at)
        {
            int hit = PolygonCtrl.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
            return ((0 <= hit) && (4 >= hit));
        }

        public override bool MouseHelpActive => true;

        /// <summary>
        /// Each help dictionary maps a localized gesture label to its description and is offered
        /// only while the cursor is over the template; null means no help.
        /// </summary>
        public override IDictionary<string, string> HelpMouseDown(Point at)
        {
            if (false == isOn(at))
            {
                return null;
            }
            return new Dictionary<string, string>()
            {
                [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click}"] = string.Empty,
                [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt}"] = Properties.Resources.MHelp_AddPolyDiscard
            };
        }

        public override IDictionary<string, string> HelpMouseMove(Point at)
        {
            if (false == isOn(at))
            {
                return null;
            }
            return new Dictionary<string, string>()
            {
                [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag}"] = Properties.Resources.MHelp_AddPolyPosition
            };
        }

        public override IDictionary<string, string> HelpMouseDoubleClick(Point at)
        {
            if (false == isOn(at))
            {
                return null;
            }
            return new Dictionary<string, string>()
            {
                [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_DoubleClick}"] = Properties.Resources.MHelp_AddPolyCreate
            };
        }

        /// <summary>
        /// During a drag, every corner moves by the same delta so the grabbed spot lands under the
        /// cursor and the shape is kept. For a node hit the reference is that corner's point; for
        /// the whole-object hit it is the object's hot spot. Example: grabbed corner at (16, 90)
        /// and cursor at (20, 100) give delta (4, 10), which is applied to all four corners.
        /// </summary>
        public override bool HandleMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleMouseMove(e);
            }

            System.Windows.Point start;

            if (movingHotSpot != ControlLineSet.HitObject)
            {
                ControlPoint p = PolygonCtrl.getStartPoint(PolygonCtrl.NodeFromHit(movingHotSpot));
				// A hit code that maps to no corner ends the drag and puts the template back.
				if (p == null)
				{
					ResetAll();
					return false;
				}
                start = p.point;
            }
            else
            {
                bool onSurface;
                start = PolygonCtrl.getHotSpot(movingHotSpot, out onSurface, TMEMControl);
            }
            System.Windows.Vector delta = new System.Windows.Point(e.X, e.Y) - start;
            for (int i = 0; i < 4; ++i)
            {
                PolygonCtrl.getStartPoint(i).point = (System.Windows.Point)(PolygonCtrl.getStartPoint(i).point + delta);

            }
            TMEMControl.Invalidate();
            return true;
        }

        /// <summary>
        /// Escape is consumed only while dragging. It restores the template and sends an Escape
        /// request built from empty mouse arguments, since no pointer position applies.
        /// </summary>
        public override bool HandleKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleKeyDown(e);
            }
            if (e.KeyCode == Keys.Escape)
            {
                ResetAll();
                Data data = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0)) {action = Action.Escape};
                RequestExecute(data);
                TMEMControl.Invalidate();
                return true;
            }
            return base.HandleKeyDown(e);

        }

        /// <summary>
        /// Releasing the left button during a drag is routed to the double-click handler, so it
        /// drops the polygon exactly as a double click would.
        /// </summary>
        public override bool HandleMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if (MouseButtons.Left != e.Button || ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleMouseUp(e);
            }
            return HandleMouseDoubleClick(e);
        }

        public override bool HandleMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            System.Windows.Point point = new System.Windows.Point(e.X, e.Y);
            int hit = PolygonCtrl.getHit(point, TMEMControl);
            // Edge hits, coded MinHitCode through MinHitCode + 4, are folded into hit 0 so
            // grabbing an edge drags through corner 0.
            if ((hit >= ControlLineSet.MinHitCode) &&
                (hit <= ControlLineSet.MinHitCode + 4))
            {
                hit = 0;
            }
            if ((0 > hit) ||
                (4 < hit))
            {
                return false;
            }

            bool onSurface;
            System.Windows.Point hotSpot = PolygonCtrl.getHotSpot(hit, out onSurface, TMEMControl);
            // A hit whose hot spot is reported as not on the surface is ignored.
            if (false == onSurface)
            {
                return false;
            }

            if (isRemoveEvent(e))
            {
                ResetAll();
                Data data = new Data(e) { action = Action.Escape };
                RequestExecute(data);
                TMEMControl.Invalidate();
                return true;
            }
            else if (e.Button == MouseButtons.Left)
            {
                movingHotSpot = hit;
                // The cursor is moved onto the hot spot, so the next move's delta is measured from
                // the grabbed point and the template does not jump by the grab offset.
                SetCursorPos(hotSpot);
                // The Fetch request carries the template's world geometry at the moment of
                // grabbing.
                Data data = new Data(e);
                UpdateData(data);
                data.action = Action.Fetch;
                RequestExecute(data);
                TMEMControl.Invalidate();
                return true;
            }
            return false;
        }




        public override bool HandleMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return false;
            }
            System.Windows.Point point = new System.Windows.Point(e.X, e.Y);
            int hit = PolygonCtrl.getHit(point, TMEMControl);
            // Any non-negative hit code accepts the drop.
            if (0 > hit)
            {
                return false;
            }
            Data data = new Data(e);
            UpdateData(data);
            data.action = Action.Drop;
            RequestExecute(data);

            // After Drop is sent, the template returns to its home position and the drag ends.
            ResetAll();
            TMEMControl.Invalidate();
            return true;
        }

        /// <summary>
        /// Converts corners 0, 1 and 3 through CoordTrafo.ScreenToWorld. start is corner 0, v0 runs
        /// from it to corner 1 and v1 from it to corner 3, so the two vectors give the rectangle's
        /// sides.
        /// </summary>
        private void UpdateData(Data d)
        {
            ControlPoint s = PolygonCtrl.getStartPoint(0);
            d.start = CoordTrafo.ScreenToWorld(s.point);

            s = PolygonCtrl.getStartPoint(1);
            d.v0 = CoordTrafo.ScreenToWorld(s.point) - d.start;

            s = PolygonCtrl.getStartPoint(3);
            d.v1 = CoordTrafo.ScreenToWorld(s.point) - d.start;
        }

        /// <summary>
        /// Places one corner of the home rectangle: index 0 at (X0, Y0), 1 at (X0, Y1), 2 at (X1,
        /// Y1) and 3 at (X1, Y0), each scaled by the control's DPI factor, or by 1.0 when there is
        /// no control. Indexes outside 0 to 3 only get their state set to Normal.
        /// </summary>
        private void Reset(int id)
        {
            ControlPoint s = PolygonCtrl.getStartPoint(id);
            if (null == s)
            {
                return;
            }
            double pixelToDpiScaling = TMEMControl?.DpiScalingToPixel ?? 1.0;

            switch(id)
            {
                case 0: s.point = new System.Windows.Point(offsetX0 * pixelToDpiScaling, offsetY0 * pixelToDpiScaling); break;
                case 1: s.point = new System.Windows.Point(offsetX0 * pixelToDpiScaling, offsetY1 * pixelToDpiScaling); break;
                case 2: s.point = new System.Windows.Point(offsetX1 * pixelToDpiScaling, offsetY1 * pixelToDpiScaling); break;
                case 3: s.point = new System.Windows.Point(offsetX1 * pixelToDpiScaling, offsetY0 * pixelToDpiScaling); break;
            }
            s.state = ControlPoint.States.Normal;
        }

        /// <summary>
        /// Ends any drag by clearing movingHotSpot, then restores all four corners.
        /// </summary>
        public void ResetAll()
        {
            movingHotSpot = ControlPoint.NoHit;
            for (int i = 0; i < 4; ++i)
            {
                Reset(i);
            }
        }
        #endregion

        /// <summary>
        /// Pixel offsets of the home rectangle at scaling 1.0: X runs from 16 to 48 and Y from 90
        /// to 20, a 32 by 70 box.
        /// </summary>
        private static int offsetY1 = 20, offsetY0 = 90, offsetX0 = 16, offsetX1 = 48;

        private Polygon                       PolygonCtrl = new Polygon();
        private DrawableProxy PolygonHead;
        private DrawableProxy DropPolygon;
    }
}
