/*
 * Provides the drag-to-create tool for new zones. Six control points in a Graph form an axis from
 * point 0 (start) to point 1 (end), surrounded by a rectangle of half width offsetW at a fixed
 * screen spot. Dragging the tool or a node moves the axis, and UpdateControls keeps the outline
 * points beside it. Each step is reported through RequestExecute with a Data object. A press sends
 * Fetch; a left release or double-click sends Drop with world-coordinate ends; Escape or the
 * remove gesture sends Escape. After Drop and Escape the layout is reset.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.Util;


namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class ZoneAddProxy : BaseProxy
    {
        public enum Action { Fetch, Drop, Escape, Idle };

        /// <summary>
        /// Carries the action and the axis ends in world coordinates. Both constructors start
        /// reaction as Idle, and action keeps the enum default Fetch until it is set.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data(MouseEventArgs ma)
                : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
            }

            public Data()
                : base(MouseButtons.None, 0, 0, 0, 0)
            {
                reaction = Action.Idle;
            }

            public Action action { get; set; }
            public Point start { get; set; }
            public Point end { get; set; }
            public Action reaction { get; set; }
        }


        /// <summary>
        /// Unscaled pixel layout: the axis sits at x offsetX from y offsetY0 (start) up to offsetY1
        /// (end), with the outline offsetW to each side. Reset multiplies these by the DPI scale.
        /// </summary>
        static int offsetY1 = 20;
        static int offsetY0 = 90;
        static int offsetX = 32;
        static int offsetW = 10;

        DrawableProxy DropZone;
        DrawableProxy ZoneHead;
        /// <summary>
        /// interface to ControlPoints and connecting lines.
        /// </summary>
        Graph ZoneCtrl = new Graph();
        /// <summary>
        /// Default length of a newly created zone, depending on the unit system.
        /// </summary>
        internal static double defLengthOfNewZone
        {
            get
            {
                if (!HMIUnitConverter.isMetricSystem)
                {
                    // Imperial units get 60 metres converted to feet, and metric units get 20.
                    // HandleMouseDoubleClick uses this as the new zone's axis length.
                    return HMIUnitConverter.convertLengthValue(60, HMIUnitConverter.LengthUnits.Metre, HMIUnitConverter.LengthUnits.Feet);
                }
                else
                {
                    return 20;
                }
            }
        }

        public ZoneAddProxy(MDXTMEMControl master)
            : base(master)
        {
            this.ZoneHead = new DrawableProxy(new ImageControl(Properties.Resources.LaneHead));
            this.DropZone = new DrawableProxy(this.ZoneCtrl);

            // Each point is placed by Reset right after it is added.
            for (int i = 0; i < 6; ++i)
            {
                ZoneCtrl.addCP(i, new ControlPoint());
                Reset(i);
            }

            // Segment 0 is the axis from 0 to 1; the others trace the outline 0, 2, 4, 5, 3 and
            // back to 0.
            ZoneCtrl.addSeg(0, 0, 1);
            ZoneCtrl.addSeg(1, 0, 2);
            ZoneCtrl.addSeg(2, 0, 3);
            ZoneCtrl.addSeg(3, 3, 5);
            ZoneCtrl.addSeg(4, 5, 4);
            ZoneCtrl.addSeg(5, 4, 2);

            drawables.Add(this.ZoneHead);
            drawables.Add(this.DropZone);
        }

        public void ResetAll()
        {
            // Clearing movingHotSpot ends any drag, so the move, key and mouse-up handlers fall
            // back to the base class.
            movingHotSpot = ControlPoint.NoHit;
            for (int i = 0; i < 6; ++i)
            {
                Reset(i);
            }
        }

        protected override void UpdateControls()
        {
            bool suc;
            Point n0 = ZoneCtrl.getHotSpot(ControlPointSet.HitAtNode(0), out suc, this.TMEMControl);
            Point n1 = ZoneCtrl.getHotSpot(ControlPointSet.HitAtNode(1), out suc, this.TMEMControl);

            // d becomes the unit axis direction times offsetW (DPI-scaled), turned a quarter turn.
            // Example at scale 1 with n0 (32,90) and n1 (32,20): d goes from (0,-70) to (0,-10) to
            // (-10,0), so point 2 is (22,90), 3 is (42,90), 4 is (22,20) and 5 is (42,20).
            Vector d = n1 - n0;
            d.Normalize();
            d *= offsetW * TMEMControl?.DpiScalingToPixel ?? 1;
            d = new Vector(d.Y, -d.X);

            ZoneCtrl.getCP(2).point = n0 + d;
            ZoneCtrl.getCP(3).point = n0 - d;
            ZoneCtrl.getCP(4).point = n1 + d;
            ZoneCtrl.getCP(5).point = n1 - d;
            ZoneCtrl.isDirty = true;
        }

        public override int getHit(Point at,IDpiScaling dpiScaling)
        {
            // Graph hits above 6 become the object hit, and other hits above
            // ControlLineSet.HitObject pass through unchanged. Everything else falls to the strip
            // test below.
            int hit = ZoneCtrl.getHit(at,dpiScaling);
            if (6 < hit) return ControlLineSet.HitObject;
            if (ControlLineSet.HitObject < hit) return hit;

            // on line 0 or 1 return the object hit id
            double dpiscale = TMEMControl?.DpiScalingToPixel ?? 1;
            Point cpSt = ZoneCtrl.getCP(0).point;
            Point cpEnd = ZoneCtrl.getCP(1).point;
            // The axis test assumes the start lies below the end on screen, as in the reset
            // layout; for other layouts it never matches.
            if ((at.X >= (cpSt.X - offsetW * dpiscale)) && (at.X <= (cpSt.X + offsetW * dpiscale)) && (at.Y <= cpSt.Y) && (at.Y >= cpEnd.Y))
            {
                return ControlLineSet.HitObject;
            }
            else
            {
                return ControlPoint.NoHit;
            }
        }

        protected override void Master_DPIChanged(object sender, EventArgs e)
        {
            // Control points are placed from DPI-scaled offsets, so they are rebuilt at the new
            // scale before the base handler runs.
            ResetAll();

            base.Master_DPIChanged(sender, e);
        }

        bool isOn(System.Drawing.Point at)
        {
            // Any non-negative hit from the Graph counts as being on the tool.
            int h = ZoneCtrl.getHit(new Point(at.X, at.Y), TMEMControl);
            return (0 <= h);
        }

        public override bool MouseHelpActive
        {
            get
            {
                return true;
            }
        }

        public override System.Collections.Generic.IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            // No help is offered off the tool; the middle-click entry has an empty description.
            if (!isOn(at)) return null;

            return new System.Collections.Generic.Dictionary<string, string>
            {
                { string.Format("{0} {1}", WPF.Controls.Properties.Resources.KeyStr_MouseMiddle, WPF.Controls.Properties.Resources.KeyStr_Click),
                     string.Empty },
                { string.Format("{0} {1} {2}", WPF.Controls.Properties.Resources.KeyStr_MouseLeft, WPF.Controls.Properties.Resources.KeyStr_Ctrl, WPF.Controls.Properties.Resources.KeyStr_Alt),
                    Properties.Resources.MHelp_AddZoneDiscard },
                { string.Format("{0} {1}", WPF.Controls.Properties.Resources.KeyStr_MouseLeft, WPF.Controls.Properties.Resources.KeyStr_Drag),
                    Properties.Resources.MHelp_AddZonePosition },
                { string.Format("{0} {1}", WPF.Controls.Properties.Resources.KeyStr_MouseLeft, WPF.Controls.Properties.Resources.KeyStr_DoubleClick),
                    Properties.Resources.MHelp_AddZoneCreate }
            };
        }

        public override bool HandleKeyDown(KeyEventArgs e)
        {
            // Escape is handled only while a drag is in progress, and the Data it sends has no
            // position.
            if (ControlPoint.NoHit == movingHotSpot) return base.HandleKeyDown(e);

            if (e.KeyCode == Keys.Escape)
            {
                this.ResetAll();
                Data rq = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
                rq.action = Action.Escape;
                RequestExecute(rq);
                TMEMControl.Invalidate();
                return true;
            }

            return base.HandleKeyDown(e);
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot) return base.HandleMouseMove(e);

            Point at = new Point(e.X, e.Y);

            // by anyway drag the object by move the complete track
            if (movingHotSpot == ControlLineSet.HitObject)
            {
                // orgPosition holds the last mouse position, so each step moves both axis ends by
                // that step's delta and the whole shape slides.
                Vector mo = at - orgPosition;
                ZoneCtrl.getCP(0).point += mo;
                ZoneCtrl.getCP(1).point += mo;
            }
            else
            {
                ControlPoint cp = ZoneCtrl.getCP(ZoneCtrl.NodeFromHit(movingHotSpot));
                if (null == cp)
                {
                    this.ResetAll();
                    return false;
                }

                // With hit id 1, point 1 is first shifted by the gap between the dragged point and
                // the cursor, and then the dragged point is set to the cursor.
                if (1 == movingHotSpot)
                {
                    Vector mo = at - cp.point;
                    ZoneCtrl.getCP(1).point += mo;
                }

                // move even the dragged ControlPoint
                cp.point = at;
            }

            orgPosition = at;
            TMEMControl.Invalidate();

            return true;
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            // Releasing the left button after a drag is treated as a double-click, which drops the
            // zone.
            if (e.Button != MouseButtons.Left || ControlPoint.NoHit == movingHotSpot)
                return base.HandleMouseUp(e);

            return HandleMouseDoubleClick(e);
        }

        public override bool HandleMouseDown(MouseEventArgs e)
        {
            Point at = new Point(e.X, e.Y);
            int hit = getHit(at, TMEMControl);
            // Hits above 6 are not taken, and getHotSpot must also find a point for the hit.
            if (6 < hit) return false;

            bool suc;
            Point cp = ZoneCtrl.getHotSpot(hit, out suc, TMEMControl);
            if (!suc) return false;

            // The remove gesture discards the drag and reports Escape before the button is
            // checked.
            if (isRemoveEvent(e))
            {
                this.ResetAll();
                Data rq = new Data(e);
                rq.action = Action.Escape;
                RequestExecute(rq);
                TMEMControl.Invalidate();

                return true;
            }

            if (e.Button == MouseButtons.Left)
            {
                // A node hit records the node's position and moves the cursor onto it, so later
                // move deltas start at the node; an object hit records the raw press position.
                movingHotSpot = hit;
                if (hit == ControlLineSet.HitObject)
                {
                    orgPosition = at;
                }
                else
                {
                    orgPosition = cp;
                    SetCursorPos(cp);
                }

                {
                    // Fetch reports the current axis ends in world coordinates.
                    Data rq = new Data(e);
                    UpdateData(rq);
                    rq.action = Action.Fetch;
                    RequestExecute(rq);
                }

                TMEMControl.Invalidate();
                return true;
            }

            return false;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return false;

            Point at = new Point(e.X, e.Y);
            int hit = getHit(at, TMEMControl);
            // A negative hit means the press missed the tool.
            if (0 > hit) return false;

            Data rq = new Data(e);
            UpdateData(rq);
            // Only the direction of the drawn axis is kept, and the end is placed
            // defLengthOfNewZone from the start. Example in metric with start (0,0) and end
            // (0,50): dir is (0,1), so the end becomes (0,20).
            Vector dir = rq.end - rq.start;
            dir.Normalize();
            rq.end = rq.start + defLengthOfNewZone * dir;
            rq.action = Action.Drop;
            RequestExecute(rq);

            this.ResetAll();

            this.TMEMControl.Invalidate();
            return true;
        }

        private void UpdateData(Data d)
        {
            // Point 0 is the start and point 1 the end, both converted from screen to world
            // coordinates.
            d.start = CoordTrafo.ScreenToWorld(ZoneCtrl.getCP(0).point);
            d.end = CoordTrafo.ScreenToWorld(ZoneCtrl.getCP(1).point);
        }

        private void Reset(int id)
        {
            ControlPoint p = ZoneCtrl.getCP(id);
            if (null != p)
            {
                // Without a TMEMControl the scale is 1. Example at scale 1: point 0 goes to
                // (32,90), point 1 to (32,20) and point 2 to (42,90).
                double scale = TMEMControl?.DpiScalingToPixel ?? 1;
                switch (id)
                {
                    // start zone
                    case 0:
                        p.point = new Point(offsetX * scale, offsetY0 * scale);
                        break;
                    // end zone
                    case 1:
                        p.point = new Point(offsetX * scale, offsetY1 * scale);
                        break;
                    // start zone head
                    case 2:
                        p.point = new Point((offsetX + offsetW) * scale, offsetY0 * scale);
                        break;
                    // start zone tail
                    case 3:
                        p.point = new Point((offsetX - offsetW) * scale, offsetY0 * scale);
                        break;
                    // end zone head
                    case 4:
                        p.point = new Point((offsetX + offsetW) * scale, offsetY1 * scale);
                        break;
                    // end zone tail
                    case 5:
                        p.point = new Point((offsetX - offsetW) * scale, offsetY1 * scale);
                        break;
                }

                // Every reset point returns to the Normal state.
                p.state = ControlPoint.States.Normal;
            }
        }
    }
}
