using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System;
using System.Windows;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// This proxy does not modify the settings it will only raise the event drop after button was double clicked.
    /// It will allow to show a line like control which is useful to get two positions form the user.
    /// All control data is given back as LaneAddProxy.Data
    /// </summary>
    public class LaneAddProxy : BaseProxy
    {
        public LaneAddProxy(MDXTMEMControl master) : base(master)
        {
            // The lane head image is added to drawables before the lane graph, so the graph is
            // drawn on top of it if drawables draw in order.
            LaneHead = new DrawableProxy(new ImageControl(Resources.LaneHead));
            DropLane = new DrawableProxy(LaneCtrl);

            // Four control points: 0 is the lane start, 1 the lane end, 2 and 3 the two corners of
            // the block arrow at the start.
            for (int i = 0; i < 4; ++i)
            {
                LaneCtrl.addCP(i, new ControlPoint()); // Add CPs to the line
                Reset(i);                              // Resets the individual CP to their start position
            }

            // Add the lane line and two line segments at the start of the lane for the block arrow
            LaneCtrl.addSeg(0, 0, 1);
            // Segments 1 and 2 both start at node 0, so the arrow corners are drawn relative to
            // the lane start.
            LaneCtrl.addSeg(1, 0, 2);
            LaneCtrl.addSeg(2, 0, 3);

            drawables.Add(LaneHead);
            drawables.Add(DropLane);
        }

        private DrawableProxy DropLane;    /// < holds the lane control which starts after the lane head towards the end 
        private DrawableProxy LaneHead;    /// < highlights location where you select the lane

        /// <summary>
        /// With offsetY0 = 90 and offsetY1 = 20 the idle arrow is 70 units long before DPI scaling.
        /// </summary>
        private static int offsetY1 = 20;  /// < End position Y direction
        private static int offsetY0 = 90;  /// < Start position Y direction
        private static int offsetX = 32;   /// < initial x offset from center to middle of block arrow
        /// <summary>
        /// At 150% scaling the arrow is 2 * 24 * 1.5 = 72 pixels wide.
        /// </summary>
        private static int offsetW = 24;   /// < half with of block arrow

        public enum Action
        {
            Fetch,   /// < Initial Button Down
            Drop,    /// < Drop at button release
            Escape,  /// < Exit action
            Idle     /// < No event happened
        }

        /// <summary> 
        /// Handles all the data as input (in/out) for the Callback.
        /// Will include all Mouse events and the action registered
        /// on this level. 
        /// </summary>
        public class Data : MouseEventArgs
        {
            /// <summary>
            /// Creates the Data form MouseEvent. By default 
            /// reaction will be set to Action.Idle
            /// </summary>
            /// <param name="ma"></param>
            public Data(MouseEventArgs ma): base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
            }
            /// <summary>
            /// The action states which event happened
            /// </summary>
            public Action action { get; set; }
            /// <summary>
            /// Normalized start position used to setup 
            /// lane data. It is set on Action.Fetch
            /// triggered by the button down/move.
            /// </summary>
            public Point start { get; set; }
            /// <summary>
            /// Normalized end position used to setup
            /// lane data. It is set on Action.Fetch
            /// triggered by the move position. 
            /// </summary>
            public Point end { get; set; }
            /// <summary>
            /// May be overwritten as callback to receive the data 
            /// will be triggered at any registered action. 
            /// This can be used like an ok/abort situation.
            /// The default after processing will be set to 
            /// Action.Idle
            /// </summary>
            public Action reaction { get; set; }
        }
        /// <summary>
        /// LaneCtrl is used to drag out a line which later
        /// can be added as lane using double click - see above
        /// </summary>
        private Graph LaneCtrl = new Graph();

        /// <summary>
        /// Null until ShowNodePosition is first called.
        /// </summary>
        private DrawableProxy NodePosition;

        #region Public methods 

        /// <summary>
        /// Shows at that point a highlighted node. 
        /// Used to highlight selected node position.
        /// That the position of first line point can be influenced.
        /// </summary>
        /// <param name="p"></param>
        public void ShowNodePosition(System.Drawing.Point p)
        {
            // Only one node highlight exists at a time, so the previous one is removed before a
            // new one is added.
            if (drawables.Contains(NodePosition))
            {
                drawables.Remove(NodePosition);
            }
            NodePosition = new DrawableProxy(new ImageControl(Resources.HighlightNode, p));
            drawables.Add(NodePosition);
        }
        /// <summary>
        /// Later to clear preivously added node position
        /// </summary>
        public void clearNodePosition()
        {
            drawables.Remove(NodePosition);
        }
        /// <summary>
        /// Resets all control points without regarding to the 
        /// settings.
        /// </summary>
        public void ResetAll()
        {
            // Clearing movingHotSpot first makes HandleMouseMove stop dragging even while the
            // button is still held.
            movingHotSpot = ControlPoint.NoHit; // first reset any move so its released immidiatly.

            for (int i = 0; i < 4; ++i) // now reset all
            {
                Reset(i);
            }
        }
        /// <summary>
        /// We want to be always on mouse position.
        /// Settings do not matter. We need the mouse
        /// over the lane head.
        /// </summary>
        protected override void UpdateControls()
        {
            bool isValid;
            // The isValid results are not checked here; the arrow corners are rebuilt from
            // whatever the first two control points hold.
            Point st = LaneCtrl.getHotSpot(ControlPointSet.HitAtNode(0), out isValid, TMEMControl);                          // startpoint is at mouse position 

            Vector v = LaneCtrl.getHotSpot(ControlPointSet.HitAtNode(1), out isValid, TMEMControl) - st;
            v.Normalize();                                                                                                   // The normal vector is perpendicular relativ to startpoint
            v *= offsetW * (TMEMControl?.DpiScalingToPixel ?? 1.0);                                                          // It is extended by given offset
            // Rotating (x, y) to (y, -x) turns the lane direction into its perpendicular, so
            // corners 2 and 3 sit offsetW to either side of the start. A lane pointing straight
            // up, (0, -1), gives (-1, 0).
            v = new Vector(v.Y, -v.X);                                                                                      
            LaneCtrl.getCP(2).point = st + v;                                                                                // Set the right end point with offset
            LaneCtrl.getCP(3).point = st - v;                                                                                // Set the left end point with offset

            LaneCtrl.isDirty = true;                                                                                         // mark for redraw
        }
        protected override void Master_DPIChanged(object sender, EventArgs e)
        {
            // Control point positions are stored in pixels scaled by the old DPI, so they are
            // rebuilt with the new scaling before the base handles the change.
            ResetAll();
            base.Master_DPIChanged(sender, e);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Hit test is relative to start Point as well as the middle Point which comes from the 
        /// position were the moueslick happened.
        /// </summary>
        /// <param name="at">point of mouse</param>
        /// <returns>true if at is in a clickable are for the proxy</returns>
        private bool isOn(System.Drawing.Point at)
        {
            int index = LaneCtrl.getHit(new Point(at.X,at.Y), TMEMControl);

            // A hit on node 0 or no hit at all falls back to the box test below; a hit on any
            // other node counts as on the proxy.
            if (1 > index)
            {
                index = 0;

                bool valid;
                Point st = LaneCtrl.getHotSpot(1, out valid, TMEMControl); // is the start of lane

                if (!valid)
                {
                    return false;
                }

                double dpiScaling = TMEMControl?.DpiScalingToPixel ?? 1.0;  // With more than 100% screen resolution
                // The box is offsetW either side of hot spot 1 and runs from 5 below to 5 + 70
                // above it. At 100% scaling and a hot spot at (32, 20) this is x 8 to 56, y -55 to
                // 25.
                if (at.X < st.X - offsetW * dpiScaling
                 || at.X > st.X + offsetW * dpiScaling
                 || at.Y > st.Y + 5.0 * dpiScaling
                 || at.Y < st.Y - (5 + offsetY0 - offsetY1) * dpiScaling)
                {
                    return false;
                }
            }

            return 0 <= index;
        }

        #endregion 

        #region Supply Functions of DrawableProxy

        public override bool MouseHelpActive => true;

        public override System.Collections.Generic.IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            if (!isOn(at))
            {
                return null;
            }

            // The middle-click entry has an empty description and is shown as a key only.
            return new System.Collections.Generic.Dictionary<string, string>()
            {
                { $"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click}", string.Empty},
                {$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt}",Properties.Resources.MHelp_AddLaneDiscard },
                {$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Drag}",Properties.Resources.MHelp_AddLanePosition },
                {$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_DoubleClick}",Properties.Resources.MHelp_AddLaneCreate },
            };
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            // Without a drag in progress the move is left to the base class.
            if (ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleMouseMove(e); // See if base wants to react
            }

            // We are moving a hot spot. Update it.
            ControlPoint cp = LaneCtrl.getCP(LaneCtrl.NodeFromHit(movingHotSpot));
            if (null == cp)
            {
                ResetAll();
                return false; // No hot spots available to move.
            }
            Point curr = new Point(e.X, e.Y);
            // When hot spot 1 is dragged, node 1 is moved by the same offset before the hot spot's
            // own node snaps to the cursor, so both ends move together. If the node is node 1
            // itself, it simply ends at the cursor.
            if (1 == movingHotSpot)
            {
                Vector move = curr - cp.point;  // We move both points by the same offset
                LaneCtrl.getCP(1).point += move;// We move second corner of normal vector
            }
            cp.point = curr; // And move it

            // The arrow corners are only recomputed in UpdateControls, not here.
            TMEMControl.Invalidate();

            return true;
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            // Dropped earlier on the way?
            if (MouseButtons.Left != e.Button || ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleMouseUp(e);
            }
            // drop as Mouse button gets released
            return HandleMouseDoubleClick(e);
        }

        public override bool HandleKeyDown(KeyEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleKeyDown(e);
            }

            if (e.KeyCode == Keys.Escape)
            {
                ResetAll();

                // Now call our callback
                Data d = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
                // The event's coordinates are all zero, and start and end are left unset;
                // receivers must not read a position on Escape.
                d.action = Action.Escape;
                RequestExecute(d);

                TMEMControl.Invalidate();

                return true; // We did handle it, so stop here
            }

            return base.HandleKeyDown(e);

        }

        public override bool HandleMouseDown(MouseEventArgs e)
        {

            Point curr = new Point(e.X, e.Y);
            int index = LaneCtrl.getHit(curr, TMEMControl);

            // Same clickable box as isOn; a mouse down outside it is not handled, so other proxies
            // can take it.
            if (1 > index)
            {
                bool valid;
                Point st = LaneCtrl.getHotSpot(1, out valid, TMEMControl); // is the start of lane

                if (!valid)
                {
                    return false;
                }

                double dpiScaling = TMEMControl?.DpiScalingToPixel ?? 1.0;  // With more than 100% screen resolution
                if (curr.X < st.X - offsetW * dpiScaling
                 || curr.X > st.X + offsetW * dpiScaling
                 || curr.Y > st.Y + 5.0 * dpiScaling
                 || curr.Y < st.Y - (5 + offsetY0 - offsetY1) * dpiScaling)
                {
                    return false;
                }
            }

            // Remove any dragging with right mouse or combination of Ctrl+Alt+MouseLeft
            if (isRemoveEvent(e))
            {
                ResetAll();
                Data d = new Data(e);
                d.action = Action.Escape;
                RequestExecute(d);
                TMEMControl.Invalidate();
                return true; // We did handle it, stop here.
            }
            if (e.Button == MouseButtons.Left)
            {
                // Enable drag mode after left mouse pressed 
                movingHotSpot = 1; // End User can press double mouse left click to quit this mode
                Data d = new Data(e);
                // start and end are set from the current control points before Fetch is raised.
                UpdateData(d);
                d.action = Action.Fetch;
                RequestExecute(d);

                TMEMControl.Invalidate();

                return true;
            }
            return false;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) // Double click works with left 
            {
                return false;
            }
 
            Point curr = new Point(e.X, e.Y); 
            int index = LaneCtrl.getHit(curr, TMEMControl);
            // Only react if hit 
            if (0 > index)
            {
                return false;
            }

            Data d = new Data(e);
            // The data is read before ResetAll, which would otherwise move the points back to
            // their idle position.
            UpdateData(d);
            d.action = Action.Drop;
            RequestExecute(d);
            ResetAll();

            TMEMControl.Invalidate();

            return true;
        }
        #endregion

        /// <summary>
        /// Called to update the userdata to be returned.
        /// </summary>
        /// <param name="d">Data instance</param>
        private void UpdateData(Data d)
        {
            d.start = CoordTrafo.ScreenToWorld(LaneCtrl.getCP(0).point);
            d.end = CoordTrafo.ScreenToWorld(LaneCtrl.getCP(1).point);
        }

        /// <summary>
        /// Initializes a control point - (32,90) is the start of the vertical line.
        /// The other end is at (32,20) - see above to get the block arrow.
        /// (56,90) and (8,90) are the corners for the arrow.
        /// </summary>
        /// <param name="id"></param>
        private void Reset(int id)
        {
            ControlPoint c = LaneCtrl.getCP(id);

            if (null != c)
            {
                double dpiScaling = TMEMControl?.DpiScalingToPixel ?? 1.0;

                switch (id)
                {
                    case 0:
                        // Idle positions scale with DPI; for example at 125% node 0 sits at (40,
                        // 112.5).
                        c.point = new Point(offsetX * dpiScaling, offsetY0 * dpiScaling);
                        break;
                    case 1:
                        c.point = new Point(offsetX * dpiScaling, offsetY1 * dpiScaling);
                        break;
                    case 2:
                        c.point = new Point((offsetX + offsetW) * dpiScaling, offsetY0 * dpiScaling);
                        break;
                    case 3:
                        c.point = new Point((offsetX - offsetW) * dpiScaling, offsetY0 * dpiScaling);
                        break;
                }
                c.state = ControlPoint.States.Normal;
            }
        }

    }
}
