/*
 * Mirrors the selected polygon from tisf.Polygons as on-screen control points and turns mouse and
 * keyboard gestures on it into Data requests handed to RequestExecute, instead of editing the
 * settings itself. UpdateControls calls Update, which resyncs node positions and rebuilds the
 * lines from the polygon's vertex average to each attached sensor. A mouse down records what was
 * grabbed in movingHotSpot. Each later move sends SetPosition or SetCenterPosition, and the
 * release either attaches a sensor (Alt drag) or requests a Refresh. The Help methods return
 * shortcut-to-text pairs describing what a gesture at a point would do.
 */
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.WPF.Controls.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using PointF = System.Windows.Point;
using Keys = System.Windows.Forms.Keys;
using Resources = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class PolygonParameterProxy : BaseProxy
    {
        public const int MaxPolygonLength = 32;

        /// <summary>
        /// One ControlPoint per polygon point, held in screen coordinates. UpdatePolygonCtrl keeps
        /// its count equal to PointList.Count.
        /// </summary>
        Polygon PolygonCtrl = new Polygon();
        /// <summary>
        /// Marker at the polygon's vertex average in screen coordinates. It also serves as the
        /// shared anchor of every assignment line.
        /// </summary>
        ControlPoint Assignment = new ControlPoint();
        /// <summary>
        /// One line per valid attached sensor, plus one trailing entry whose loose end follows the
        /// cursor while an Alt drag is in progress.
        /// </summary>
        List<PointWithAnchor> AssignedTo = new List<PointWithAnchor>();

        DrawableProxy DrawPolygon;
        DrawableProxy DrawAssignment;
        /// <summary>
        /// Kept index-aligned with AssignedTo: UpdateAssignment adds and removes entries in both
        /// lists together.
        /// </summary>
        List<DrawableProxy> DrawAssignedTo = new List<DrawableProxy>();

        /// <summary>
        /// World position of the previous mouse event in a drag. Each move subtracts it to get an
        /// incremental, not cumulative, translation.
        /// </summary>
        PointF lastWorldPoint = new PointF(0, 0);
        /// <summary>
        /// Item1 is true during an Alt drag from the polygon body; Item2 is the current screen
        /// position of the loose line end.
        /// </summary>
        Tuple<bool, PointF> connectingPoint = new Tuple<bool, PointF>(false, new PointF(0, 0));
        /// <summary>
        /// Sentinel stored in movingHotSpot to mark a whole-polygon drag, as opposed to a node hit
        /// id. It is checked on every move and on release.
        /// </summary>
        const int movePolygonId = 9998;

        public PolygonParameterProxy(MDXTMEMControl master)
            : base(master)
        {
            DrawPolygon = new DrawableProxy(PolygonCtrl);
            // Closed makes the last node join back to the first, matching the index wrap to node 0
            // in HandleMouseDoubleClick.
            PolygonCtrl.Closed = true;

            Assignment.point = new PointF();
            DrawAssignment = new DrawableProxy(Assignment);
        }

        /// <summary>
        /// Adds or removes the polygon, centroid marker and assignment lines from drawables, and
        /// creates or releases their DX3D resources only when DX3D is already initialized. The
        /// Contains check makes repeated Show(true) calls add nothing twice. Every call repaints.
        /// </summary>
        public void Show(bool On)
        {
            if (On && tisf.validPolygonKey(Selected))
            {
                if (!drawables.Contains(DrawPolygon))
                {
                    if (DX3DInitialized)
                    {
                        DrawPolygon.initDX3D(TMEMControl);
                        Assignment.initDX3D(TMEMControl);
                        foreach (PointWithAnchor f in AssignedTo)
                            f.initDX3D(TMEMControl);
                    }
                    drawables.Add(DrawPolygon);
                    drawables.Add(DrawAssignment);
                    foreach (DrawableProxy c in DrawAssignedTo)
                        drawables.Add(c);
                }
                Active = true;
            }
            else
            {
                // This branch also runs for Show(true) with an invalid key, so an invalid
                // selection is hidden.
                Active = false;
                if (DX3DInitialized)
                {
                    DrawPolygon.deInitDX3D(TMEMControl);
                    Assignment.deInitDX3D(TMEMControl);
                    foreach (PointWithAnchor f in AssignedTo)
                        f.deInitDX3D(TMEMControl);
                }
                drawables.Remove(DrawPolygon);
                drawables.Remove(DrawAssignment);
                foreach (DrawableProxy c in DrawAssignedTo)
                    drawables.Remove(c);
            }
            TMEMControl.Invalidate();
            return;
        }

        public enum Action
        {
            SetPosition,
            SetCenterPosition,
            AddNode,
            RemoveNode,
            Remove,
            Refresh,
            AttachToSensor,
            DetachFromSensor,
            Idle
        }

        /// <summary>
        /// Request payload for RequestExecute. key is the polygon key, or -1 for Refresh. nodeKey
        /// is a node index, or a sensor key for attach and detach. position is an absolute world
        /// point and translation a world delta.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data(int id, MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta) { reaction = Action.Idle; key = id; }
            /// <summary>
            /// Overload for requests that don't come from a mouse event: it supplies an empty
            /// MouseEventArgs.
            /// </summary>
            public Data(int id) : this(id, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0)) { reaction = Action.Idle; key = id; }
            public Action action { get; set; }
            public int key { get; set; }
            public int nodeKey { get; set; }
            public PointF position { get; set; }
            public System.Windows.Vector translation { get; set; }
            public Action reaction { get; set; }
        }

        /// <summary>
        /// Key into tisf.Polygons. Every handler checks validPolygonKey before indexing with it.
        /// </summary>
        public int Selected { get; set; }

        protected override void UpdateControls()
        {
            // If tisf is null, the null-conditional yields false and nothing is updated.
            if (tisf?.validPolygonKey(Selected) ?? false)
                Update(Selected);
        }

        #region IMouseHelp Members

        /// <summary>
        /// True if point 'at' is hitting the object represented by the implementing class
        /// </summary>
        /// <param name="at">Mouse point in world coordinates</param>
        /// <returns>True if the implementing class determines that the current world location matches the mouse trigger action</returns>

        bool isOn(System.Drawing.Point at)
        {
            // A negative hit id means neither a node, an edge nor the body was hit.
            int hitId = PolygonCtrl.getHit(new PointF(at.X, at.Y), TMEMControl);
            return 0 <= hitId;
        }

        public override bool MouseHelpActive
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// When the polygon isn't hit, offers the detach hint only if the cursor lies within
        /// LockInPointRadius (after DPI scaling) of a line from the centroid to an attached sensor.
        /// When it is hit, a polygon with fewer than 4 segments gets the whole-polygon remove text,
        /// otherwise a node or edge hit gets the remove-node text.
        /// </summary>
        public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            int hitId = PolygonCtrl.getHit(new PointF(at.X, at.Y), TMEMControl);

            if (0 > hitId)
            {
                if (!tisf.validPolygonKey(Selected))
                    return null;

                PolygonSettings ps = tisf.Polygons[Selected];
                if (AssignedTo.Any())
                {
                    // Both ends of the line are screen coordinates, so the distance is in pixels
                    // before being scaled by DpiScalingToUnit.
                    PointF poly = this.Assignment.point;
                    foreach (int sk in ps.Sensors)
                        if (tisf.validSensorKey(sk))
                        {
                            PointF sensor = TMEMControl.WorldToScreen(tisf.Sensors[sk].Position2D);
                            if (VectorCalc.distancePointLine(PointCalc.getPoint(at), poly, sensor) * TMEMControl.DpiScalingToUnit < ControlPoint.LockInPointRadius)
                                return new Dictionary<string, string> { [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt}"] = Properties.Resources.MHelp_PolyDetachFromSensor };
                        }
                }
                return null;
            }

            // Example: a triangle has 3 segments; removing a point would leave 2, which Update
            // won't show, so the whole polygon is offered for removal.
            String cmd = (PolygonCtrl.NoOfSegments < 4 ? Properties.Resources.MHelp_PolyRemove : String.Empty);
            if (String.IsNullOrWhiteSpace(cmd) && (0 <= PolygonCtrl.NodeFromHit(hitId) || 0 <= PolygonCtrl.EdgeFromHit(hitId)))
                cmd = Properties.Resources.MHelp_PolyRemoveNode;

            if (String.IsNullOrWhiteSpace(cmd)) return null;

            return new Dictionary<string, string>
            {
                [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click}"] = string.Empty,
                [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt}"] = cmd,
            };
        }

        /// <summary>
        /// A body hit (HitObject) offers a drag to move the polygon and an Alt drag to attach it to
        /// a sensor. A node hit offers a drag to move that point.
        /// </summary>
        public override IDictionary<string, string> HelpMouseMove(System.Drawing.Point at)
        {
            PointF p = new PointF(at.X, at.Y);
            int hitId = PolygonCtrl.getHit(p, TMEMControl);

            if (ControlLineSet.HitObject == hitId)
                return new Dictionary<string, string>
                {
                    [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag}"] = Properties.Resources.MHelp_PolyPosition,
                    [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag}"] = Properties.Resources.MHelp_PolyAttachToSensor,
                };

            if (0 <= PolygonCtrl.NodeFromHit(hitId))
                return new Dictionary<string, string>
                {
                    [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag}"] = Properties.Resources.MHelp_PolyPointPosition,
                };

            return null;
        }

        public override IDictionary<string, string> HelpMouseDoubleClick(System.Drawing.Point at)
        {
            int hitId = PolygonCtrl.getHit(new PointF(at.X, at.Y), TMEMControl);
            // Only edges accept a double click, which inserts a point.
            if (0 > PolygonCtrl.EdgeFromHit(hitId)) return null;

            return new Dictionary<string, string>
            {
                [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_DoubleClick}"] = Properties.Resources.MHelp_AddPolyPoint,
            };
        }

        #endregion

        #region Moving
        /// <summary>
        /// Acts only while a drag begun in HandleMouseDown is active. During an Alt connect drag it
        /// just moves the loose line end and sends no request. Otherwise it sends the world delta
        /// for a body drag, or the absolute world position for a node drag. Example: last world
        /// point (10,5), now (12,4) gives v = (2,-1).
        /// </summary>
        public override bool HandleMouseMove(MouseEventArgs e) // move Anchor
        {
            Vector v;
            if ((ControlPoint.NoHit != movingHotSpot) && tisf.validPolygonKey(Selected))
            {
                PointF personal = new PointF(e.X, e.Y);
                PolygonSettings ps = tisf.Polygons[Selected];
                if ((movingHotSpot == movePolygonId) && connectingPoint.Item1)
                {
                    // Storing the cursor in Item2 keeps the loose end in place if UpdateAssignment
                    // rebuilds the lines during the drag.
                    connectingPoint = new Tuple<bool, PointF>(true, personal);
                    // UpdateAssignment places the loose-end entry last, at index count-1.
                    AssignedTo[AssignedTo.Count - 1].p.point = personal;
                    return true;
                }
                else
                {
                    PointF worldPos = TMEMControl.ScreenToWorld(personal);
                    v = worldPos - lastWorldPoint;
                    // Updated after computing v so the next move yields only the new increment.
                    lastWorldPoint = worldPos;
                    if (movingHotSpot == movePolygonId)
                        return UpdateCenterPosition(v);
                    else
                    {
                        // movingHotSpot holds the hit id saved at mouse down; NodeFromHit maps it
                        // to a node index.
                        int movingNode = PolygonCtrl.NodeFromHit(movingHotSpot);
                        return UpdatePosition(movingNode, worldPos);
                    }
                }
            }

            return base.HandleMouseMove(e);
        }

        public override bool HandleKeyDown(KeyEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot)
            {
                if (!tisf.validPolygonKey(Selected))
                    return base.HandleKeyDown(e);

                // Delete removes the whole selected polygon, and only when no drag is in progress.
                if (e.KeyCode == Keys.Delete)
                {
                    Data d = new Data(Selected);
                    d.action = Action.Remove;
                    RequestExecute(d);
                    return true;
                }
            }

            return base.HandleKeyDown(e);
        }

        /// <summary>
        /// Handles the isRemoveEvent gesture first: it detaches a sensor whose line from the
        /// centroid is near the click, else removes the hit node or edge. Otherwise a left press
        /// starts a drag. A body hit starts a whole-polygon drag, and with Alt held it also starts
        /// a sensor connection line; a node hit starts a node drag from its hot spot.
        /// </summary>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            int id;
            PointF mouse, pol, point;

            if ((ControlPoint.NoHit == movingHotSpot) && this.tisf.validPolygonKey(Selected))
            {
                point = new PointF(e.X, e.Y);
                pol = TMEMControl.ScreenToWorld(point);
                // Seeds lastWorldPoint so the first move's delta is measured from the press point.
                lastWorldPoint = pol;
                int hitId = PolygonCtrl.getHit(point, TMEMControl);

                PolygonSettings ps = this.tisf.Polygons[Selected];
                if (isRemoveEvent(e))
                {
                    if (AssignedTo.Any())
                    {
                        mouse = Assignment.point;
                        foreach (int sk in ps.Sensors)
                            if (tisf.validSensorKey(sk))
                            {
                                PointF sensor = TMEMControl.WorldToScreen(tisf.Sensors[sk].Position2D);
                                // The line runs from the centroid (Assignment.point) to the
                                // sensor, both in screen coordinates.
                                if (VectorCalc.distancePointLine(point, mouse, sensor) * TMEMControl.DpiScalingToUnit < ControlPoint.LockInPointRadius)
                                {
                                    Data d = new Data(Selected, e);
                                    d.nodeKey = sk;
                                    d.action = Action.DetachFromSensor;
                                    RequestExecute(d);
                                    return true;
                                }
                            }
                    }

                    if (0 > hitId) return base.HandleMouseDown(e);

                    if (0 <= PolygonCtrl.NodeFromHit(hitId))
                    {
                        id = PolygonCtrl.NodeFromHit(hitId);
                        // Below 4 points, removing one would leave 2, which Update refuses to
                        // show, so the whole polygon is removed.
                        if (4 > ps.PointList.Count)
                        {
                            Data d = new Data(Selected, e);
                            d.action = Action.Remove;
                            RequestExecute(d);
                            return true;
                        }
                        else
                            if (RemoveNode(id)) return true;
                    }
                    else if (0 <= PolygonCtrl.EdgeFromHit(hitId))
                    {
                        id = PolygonCtrl.EdgeFromHit(hitId);
                        if (4 > ps.PointList.Count)
                        {
                            Data d = new Data(Selected, e);
                            d.action = Action.Remove;
                            RequestExecute(d);
                            return true;
                        }
                        // Edge i starts at node i, so removing via an edge removes that edge's
                        // starting node.
                        Data seg = getSegFromEdge(id, ps);
                        if (null == seg) return base.HandleMouseDown(e);
                        if (RemoveNode(seg.nodeKey)) return true;
                    }
                    return base.HandleMouseDown(e);
                }

                if (0 > hitId) return base.HandleMouseDown(e);
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    // a move of the whole polygon
                    if (0 > PolygonCtrl.NodeFromHit(hitId))
                    {
                        orgPosition = point;
                        movingHotSpot = movePolygonId;
                        if (Keyboard.IsKeyDown(Keys.Alt))
                        {
                            connectingPoint = new Tuple<bool, PointF>(true, point);
                            // With Item1 now true, UpdateAssignment adds one extra line whose
                            // loose end starts at the press point.
                            UpdateAssignment(ps);
                        }
                        return true;
                    }

                    bool hit;
                    // Hands back the node's screen position and reports through hit whether it
                    // counts as a hot spot.
                    PointF pos = PolygonCtrl.getHotSpot(hitId, out hit, TMEMControl);
                    if (hit)
                    {
                        orgPosition = pos;
                        movingHotSpot = hitId;
                        SetCursorPos(pos);
                        return true;
                    }
                }
            }

            return base.HandleMouseDown(e);
        }

        /// <summary>
        /// A left double click on an edge inserts a point at the spot on that edge nearest the
        /// click, in world coordinates. Other hits on the polygon consume the event without action.
        /// Example: on a 4-point polygon, edge 3 runs from node 3 to node 0, and the new point goes
        /// to index 4.
        /// </summary>
        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && tisf.validPolygonKey(Selected))
            {
                PointF point = new PointF(e.X, e.Y);
                int hitId = PolygonCtrl.getHit(point, TMEMControl);
                if (0 > hitId) return false;

                PolygonSettings ps = this.tisf.Polygons[Selected];
                if (0 <= PolygonCtrl.EdgeFromHit(hitId))
                {
                    Data seg = getSegFromEdge(PolygonCtrl.EdgeFromHit(hitId), ps);
                    if (null == seg) return base.HandleMouseDoubleClick(e);
                    seg.action = Action.AddNode;
                    PointF p1 = PointCalc.getPoint(ps.PointList[seg.nodeKey]);
                    // The last edge wraps to node 0 because the polygon is closed.
                    PointF p2 = PointCalc.getPoint(ps.PointList[seg.nodeKey == PolygonCtrl.NoOfSegments - 1 ? 0 : seg.nodeKey + 1]);
                    // The new node goes after the edge's starting node.
                    seg.nodeKey++; // after
                    seg.position = VectorCalc.nextPointOnSegment(TMEMControl.ScreenToWorld(point), p1, p2);
                    RequestExecute(seg);
                    return true;
                }
                return true;
            }
            return base.HandleMouseDoubleClick(e);
        }

        /// <summary>
        /// Ending an Alt connect drag clears connectingPoint before UpdateAssignment, so the
        /// loose-end line is removed. The first unattached sensor, in Sensors.Keys order, within
        /// LockInPointRadius of the release point is then attached. Any other drag ends with a
        /// Refresh request under key -1.
        /// </summary>
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if ((movingHotSpot == movePolygonId) && connectingPoint.Item1)
            {
                connectingPoint = new Tuple<bool, PointF>(false, new PointF(0, 0));
                movingHotSpot = ControlPoint.NoHit;
                if (tisf.validPolygonKey(Selected))
                {
                    PolygonSettings ps = tisf.Polygons[Selected];
                    UpdateAssignment(ps);
                    PointF eve = PointCalc.getPoint(e.Location);
                    foreach (int sk in tisf.Sensors.Keys)
                        if (!ps.Sensors.Contains(sk))
                        {
                            SensorSettings s = tisf.Sensors[sk];
                            if ((TMEMControl.WorldToScreen(s.Position2D) - eve).Length * TMEMControl.DpiScalingToUnit < ControlPoint.LockInPointRadius)
                            {
                                Data d = new Data(Selected, e);
                                d.nodeKey = sk;
                                d.action = Action.AttachToSensor;
                                RequestExecute(d);
                                return true;
                            }
                        }
                }
            }
            else if (ControlPoint.NoHit != movingHotSpot)
                RequestExecute(new Data(-1) { action = Action.Refresh });
            return base.HandleMouseUp(e);
        }

        /// <summary>
        /// Requests that the node at index key move to the absolute world point p. The result is
        /// always true, so callers treat the move as handled.
        /// </summary>
        bool UpdatePosition(int key, PointF p)
        {
            Data d = new Data(Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            d.action = Action.SetPosition;
            d.position = p;
            d.nodeKey = key;
            RequestExecute(d);
            return true;
        }

        /// <summary>
        /// Requests that the whole polygon be shifted by the world delta v.
        /// </summary>
        bool UpdateCenterPosition(System.Windows.Vector v)
        {
            Data d = new Data(Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            d.action = Action.SetCenterPosition;
            d.translation = v;
            RequestExecute(d);
            return true;
        }

        bool RemoveNode(int key)
        {
            Data d = new Data(Selected, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            d.action = Action.RemoveNode;
            d.nodeKey = key;
            RequestExecute(d);
            return true;
        }

        /// <summary>
        /// Builds a Data whose nodeKey is the edge index, i.e. the edge's starting node.
        /// </summary>
        Data getSegFromEdge(int edge, PolygonSettings s)
        {
            Data d = new Data(Selected);
            d.nodeKey = edge;
            return d;
        }
        #endregion

        #region IDX3DRendererClient Members
        /// <summary>
        /// A polygon with 2 or fewer points is hidden and every control object cleared. Otherwise
        /// nodes and assignment lines are resynced and marked dirty; both update helpers always
        /// return true.
        /// </summary>
        void Update(int id)
        {
            PolygonSettings s = tisf.Polygons[id];
            if (2 >= s.PointList.Count)
            {
                Show(false);
                PolygonCtrl.RemoveAll();
                AssignedTo.Clear();
                DrawAssignedTo.Clear();
                return;
            }

            PolygonCtrl.isDirty = UpdatePolygonCtrl(s);
            bool isDirty = UpdateAssignment(s);
            Assignment.isDirty = isDirty;
            foreach (PointWithAnchor pwa in AssignedTo)
                pwa.isDirty = isDirty;
        }
        #endregion

        bool UpdatePolygonCtrl(PolygonSettings ps)
        {
            // Trims from the end and then appends until the control has exactly one point per
            // polygon point. The loop below overwrites every position.
            while (PolygonCtrl.NoOfSegments > ps.PointList.Count)
                PolygonCtrl.RemoveAt(PolygonCtrl.NoOfSegments - 1);

            while (PolygonCtrl.NoOfSegments < ps.PointList.Count)
                PolygonCtrl.Add(new ControlPoint());

            for (int i = 0; i < ps.PointList.Count; i++)
            {
                ControlPoint c = PolygonCtrl.getStartPoint(i);
                c.point = TMEMControl.WorldToScreen(PointCalc.getPoint(ps.PointList[i]));
                c.state = ControlPoint.States.ControlPointState;
            }
            return true;
        }

        /// <summary>
        /// Computes the centroid as the plain average of the points, not the area centroid.
        /// Example: (0,0), (4,0) and (4,2) sum to (8,2); dividing by n = 3 gives (2.67,0.67). It
        /// reads PointList[0], so the polygon needs at least one point. It then resizes AssignedTo,
        /// DrawAssignedTo and drawables together to one line per valid sensor, plus the loose end
        /// when connecting.
        /// </summary>
        bool UpdateAssignment(PolygonSettings ps)
        {
            PointF ctr = PointCalc.getPoint(ps.PointList[0]);
            int n = 1;
            for (; n < ps.PointList.Count; n++)
            {
                ctr.X += ps.PointList[n].X;
                ctr.Y += ps.PointList[n].Y;
            }
            ctr.X /= n;
            ctr.Y /= n;
            ctr = TMEMControl.WorldToScreen(ctr);
            // number of Sensor Assignments, for connecting points during attachment
            List<PointF> SensorPositions = new List<PointF>();
            foreach (int sk in ps.Sensors)
                if (tisf.validSensorKey(sk))
                {
                    SensorSettings s = tisf.Sensors[sk];
                    SensorPositions.Add(TMEMControl.WorldToScreen(s.Position2D));
                }
            int count = SensorPositions.Count + (connectingPoint.Item1 ? 1 : 0);

            while (AssignedTo.Count > count)
            {
                int i = AssignedTo.Count - 1;
                if (DX3DInitialized)
                    AssignedTo[i].deInitDX3D(TMEMControl);
                drawables.Remove(DrawAssignedTo[i]);
                DrawAssignedTo.RemoveAt(i);
                AssignedTo.RemoveAt(i);
            }
            while (AssignedTo.Count < count)
            {
                PointWithAnchor pwa = new PointWithAnchor();
                pwa.p.state = ControlPoint.States.Assignment;
                AssignedTo.Add(pwa);
                int last = AssignedTo.Count - 1;
                DrawableProxy d = new DrawableProxy(AssignedTo[last]);
                DrawAssignedTo.Add(d);
                if (DX3DInitialized)
                    AssignedTo[last].initDX3D(TMEMControl);
                drawables.Add(d);
            }

            Assignment.point = ctr;
            // The marker shows as a plain control point when nothing is attached or being
            // connected.
            Assignment.state = (0 == count) ? ControlPoint.States.ControlPointState : ControlPoint.States.Assignment;

            for (int i = 0; i < SensorPositions.Count; i++)
            {
                AssignedTo[i].Anchor = ctr;
                AssignedTo[i].p.point = SensorPositions[i];
            }

            // The extra entry exists only while connecting; it is last, and its end sits at the
            // cursor point stored in connectingPoint.
            if (count > SensorPositions.Count)
            {
                AssignedTo[count - 1].Anchor = ctr;
                AssignedTo[count - 1].p.point = connectingPoint.Item2;
            }

            return true;
        }
    }
}
