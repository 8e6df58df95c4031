/*
 * Shows each zone as a Graph outline, tracks the Selected zone, and turns mouse and keyboard input
 * on the map into zone requests. Each handler builds a Data object with an Action, passes it to
 * the inherited RequestExecute, and treats any reaction other than Idle as handled. StartMouseDown
 * is set on mouse down. It is cleared by moving more than a few pixels, by the wheel, and by mouse
 * up and click, so only a short, still press counts as a click on empty space. getHit decides
 * which zone a point belongs to, and every handler and the mouse help use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic;
using System.Windows.Forms;
using System.Windows;
using ControlsResources = SmartFrame.WPF.Controls.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Control proxy of zones for visual map calibration
    /// </summary>
    public class ZoneSelectProxy : BaseZonesTypedProxy<Graph>
    {
        /// <summary>
        /// Time and arguments of the last mouse down; null when no press is pending.
        /// </summary>
        private Tuple<DateTime, MouseEventArgs> StartMouseDown;

        /// <summary>
        /// Request passed to RequestExecute. action is what is asked for, and key is the zone id
        /// (-1 when no zone applies). reaction starts as Idle and is read back afterwards to decide
        /// whether the event was handled.
        /// </summary>
        public class Data : MouseEventArgs
        {
            /// <summary>
            /// Requested actions with zone
            /// </summary>
            public Action action { get; set; }
            /// <summary>
            /// Key containing other (specific) data
            /// </summary>
            public int key { get; set; }
            /// <summary>
            /// Result of action on zone
            /// </summary>
            public Action reaction { get; set; }

            public Data(Action a) : base(MouseButtons.None, 0, 0, 0, 0)
            {
                this.reaction = Action.Idle;
                this.key = -1;
                this.action = a;
            }
            /// <summary>
            /// action is not set here, so it keeps the enum default, Select, until the caller
            /// assigns another value.
            /// </summary>
            public Data(int id, MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                this.reaction = Action.Idle;
                this.key = id;
            }
            public Data(Data other) : base(other.Button, other.Clicks, other.X, other.Y, other.Delta)
            {
                this.reaction = other.reaction;
                this.key = other.key;
                this.action = other.action;
            }
        }
        /// <summary>
        /// Used for mouse help. ZoneGrp, AuxGrp and Trigger start false and are read after
        /// RequestExecute returns.
        /// </summary>
        public class QuerryData : Data
        {
            public QuerryData(int id, MouseEventArgs ma) : base(id, ma) { }
            public QuerryData(int id) : base(id, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0)) { }
            public bool ZoneGrp { get; set; }
            public bool AuxGrp { get; set; }
            public bool Trigger { get; set; }
        }
        public enum Action
        {
            /// <summary>
            /// Set zone as the key zone (it becomes Selected), actually doesn't deselect aux zones
            /// </summary>
            Select = 0,
            /// <summary>
            /// Add zone to Aux zones selection
            /// </summary>
            SelectAux,
            /// <summary>
            /// Shifts Selected and Aux zone selection one time, if none zone was aux - it have no effect
            /// </summary>
            NextSelectAux,
            /// <summary>
            /// Shifts Selected and Aux zone selection one time in opposite direction
            /// </summary>
            PrevSelectAux,
            /// <summary>
            /// Remove the zone
            /// </summary>
            Remove,
            /// <summary>
            /// Deselects all the Aux zones, do nothing if none is selected
            /// </summary>
            Escape,
            /// <summary>
            /// Creates settings with specified widget and params
            /// </summary>
            ContextDialog,
            /// <summary>
            /// Nothing was done
            /// </summary>
            Idle,
            /// <summary>
            /// Simulation of something happened to set help message
            /// </summary>
            MouseHelp,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoneSelectProxy"/> class.
        /// </summary>
        /// <param name="master">The master.</param>
        public ZoneSelectProxy(MDXTMEMControl master) : base(master) { }

        /// <summary>
        /// Gets or sets the selected zone ID.
        /// </summary>
        /// <value>
        /// The selected zone ID
        /// </value>
        public int Selected { get; set; }

        #region ProxiedObject impl
        protected override void Update(int id)
        {
            // Only the selected zone is hidden when SelectedState is Disabled; every other zone is
            // shown. id is looked up directly in tisf.Zones and ZoneProxies, so it must have been
            // added first.
            if (SelectedState == ControlPoint.States.Disabled && id == Selected)
                Hide(id);
            else
                Show(id);
            ZoneSettings zone = tisf.Zones[id];

            Graph g = ZoneProxies[id];
            g.removeAllSeg();

            Point[] nodes = getNodes(zone);
            if (nodes == null)
            {
                g.RemoveAll();
                return;
            }

            List<int> IDS = g.IDs.ToList();
            IDS.Remove(leftMarkerId);
            IDS.Remove(rightMarkerId);

            //delete unneeded
            foreach (int idp in IDS)
                if (idp >= nodes.Length)
                    g.removeCP(idp);

            //create new
            g.createCP(leftMarkerId);
            g.createCP(rightMarkerId);
            Point p = nodes[0];
            Vector n = VectorCalc.getNormal(nodes[1] - p)*zone.getWidth(tisf) / 2;
            ControlPoint rmp = g.getCP(rightMarkerId);
            rmp.point = TMEMControl.WorldToScreen(p + n);
            rmp.state = NormalState;
            ControlPoint lmp = g.getCP(leftMarkerId);
            lmp.point = TMEMControl.WorldToScreen(p - n);
            lmp.state = NormalState;

            for (int i = 0; i < nodes.Length; i++)
            {
                g.createCP(i);
                ControlPoint cpp = g.getCP(i);
                // Only the first node of the selected zone takes SelectedState; all other points
                // use NormalState.
                cpp.state = i == 0 && Selected == id ? SelectedState : NormalState;
                cpp.point = TMEMControl.WorldToScreen(nodes[i]);
            }

            int seg = 0;
            for (int i = 1; i < nodes.Length; i++)
                g.addSeg(seg++, i - 1, i);
            g.addSeg(seg++, 0, rightMarkerId);
            g.addSeg(seg++, 0, leftMarkerId);
        }

        /// <summary>
        /// Gets the hit zone id or ControlPoint.NoHit
        /// </summary>
        /// <param name="p">position to test</param>
        /// <returns>id of zone pointed by mouse or ControlPoint.NoHit</returns>
        public override int getHit(System.Windows.Point p, IDpiScaling dpiScaling)
        {
            System.Windows.Point ps = TMEMControl.ScreenToWorld(p);
            // The first pass tests p in screen coordinates against each Graph's own points and
            // segments. It returns the first zone hit, in dictionary order.
            foreach (KeyValuePair<int, Graph> z in ZoneProxies)
                if (0 <= z.Value.getHit(p, dpiScaling))
                    return z.Key;

            // The second pass measures the world distance from ps to each zone's node polyline. It
            // skips zones farther than their width plus LockInPointRadius and keeps the nearest;
            // of two zones in reach at 1.5 and 0.8, the 0.8 one wins.
            double min = double.PositiveInfinity;
            int ret = ControlPoint.NoHit;
            foreach (KeyValuePair<int, Graph> z in ZoneProxies)
                try
                {
                    // Any exception for a zone, such as from an invalid key, is swallowed and that
                    // zone is skipped.
                    Point[] nodes = tisf.Zones[z.Key].getNodes(tisf, TMEMControl.Settings.TISFConfiguration);
                    var dist = VectorCalc.distancePointToSegment(ps, nodes);
                    if (dist > tisf.Zones[z.Key].getWidth(tisf) + ControlPoint.LockInPointRadius)
                        continue;
                    if (min > dist)
                    {
                        ret = z.Key;
                        min = dist;
                    }
                }
                catch{}
            return ret;
        }
        #endregion ProxiedObject impl

        private bool isOn(System.Drawing.Point at)
        {
            int key = getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
            return 0 <= key;
        }
        #region MouseHelp
        public override bool MouseHelpActive { get { return true; } }
        /// <summary>
        /// Help is offered only for a zone that is hit and is not Selected; otherwise the result is
        /// null.
        /// </summary>
        public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            if (!isOn(at))
                return null;
            int id = getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);

            if (id < 0)
                return null;
            if (id == Selected)
                return null;

            // The MouseHelp request asks the handler to classify the zone. With Trigger set, only
            // the select and aux-select hints are shown. A zone outside ZoneGrp gets the full set.
            // An AuxGrp member gets the aux-deselect hint, and any other zone gets the
            // aux-selection hint.
            QuerryData qd = new QuerryData(id, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
            qd.action = Action.MouseHelp;
            RequestExecute(qd);
            if (qd.Trigger)
                return new Dictionary<string, string>
                {
                    [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Click] = Properties.Resources.MHelp_ZoneSelect,
                    [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Ctrl] = Properties.Resources.MHelp_ZoneAuxSelect,
                };
            if (!qd.ZoneGrp)
                return new Dictionary<string, string>
                {
                    [ControlsResources.KeyStr_MouseMiddle + " " + ControlsResources.KeyStr_Click] = "",
                    [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Ctrl + " " + ControlsResources.KeyStr_Alt] = Properties.Resources.MHelp_ZoneRemove,
                    [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Click] = Properties.Resources.MHelp_ZoneSelect,
                    [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Ctrl] = Properties.Resources.MHelp_ZoneAuxSelect,
                };
            if (qd.AuxGrp && id != Selected)
            {
                qd.ZoneGrp = false;
                qd.AuxGrp = false;
                return new Dictionary<string, string>
                {
                    [ControlsResources.KeyStr_MouseMiddle + " " + ControlsResources.KeyStr_Click] = "",
                    [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Ctrl + " " + ControlsResources.KeyStr_Alt] = Properties.Resources.MHelp_ZoneRemove,
                    [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Ctrl] = Properties.Resources.MHelp_ZoneAuxDeselect,
                };
            }
            qd.ZoneGrp = false;
            qd.AuxGrp = false;
            return new Dictionary<string, string>
            {
                [ControlsResources.KeyStr_MouseMiddle + " " + ControlsResources.KeyStr_Click] = "",
                [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Ctrl + " " + ControlsResources.KeyStr_Alt] = Properties.Resources.MHelp_ZoneRemove,
                [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Click] = Properties.Resources.MHelp_ZoneSelect,
                [ControlsResources.KeyStr_MouseLeft + " " + ControlsResources.KeyStr_Ctrl] = Properties.Resources.MHelp_ZoneAuxSelection,
            };
        }
        #endregion


        #region Mouse event handling
        public override bool HandleKeyPress(KeyPressEventArgs e)
        {
            // Tab is acted on only while no hot spot is being dragged. Shift+Tab steps backwards
            // through the selection and Tab steps forwards.
            if (ControlPoint.NoHit == movingHotSpot)
            {
                if (e.KeyChar == '\t')
                {
                    Data d = new Data(Keyboard.IsKeyDown(Keys.ShiftKey) ? Action.PrevSelectAux : Action.NextSelectAux);
                    RequestExecute(d);
                    return d.reaction != Action.Idle;
                }
            }
            return false;
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            try
            {
                System.Windows.Point atp = new System.Windows.Point(e.X, e.Y);
                // With no pending press, the start point equals the release point and the distance
                // is 0.
                System.Windows.Point stp = StartMouseDown == null ? atp : new System.Windows.Point(StartMouseDown.Item2.X, StartMouseDown.Item2.Y);
                // A remove-type release within 10 pixels of its press is swallowed and goes no
                // further; the press itself is handled in HandleMouseDown.
                if (StartMouseDown != null && isRemoveEvent(e))
                    if (10 > (atp - stp).Length)
                        return true;

                int id = getHit(atp, TMEMControl);
                // A right-button release on a zone asks for the context dialog. Any other release
                // falls through to the base handler.
                if (0 <= id && e.Button == MouseButtons.Right)
                {
                    var d = new Data(id, e) { action = Action.ContextDialog };
                    RequestExecute(d);
                    return d.reaction != Action.Idle;
                }
            }
            finally
            {
                // The pending press is cleared on every path, including the early returns above.
                StartMouseDown = null;
            }
            return base.HandleMouseUp(e);
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            // Uses the Manhattan distance: a press at (100,100) followed by a move to (103,103)
            // gives 6, which is above 5, so the click candidate is cancelled.
            if (StartMouseDown != null && 5 < Math.Abs(e.X - StartMouseDown.Item2.X) + Math.Abs(e.Y - StartMouseDown.Item2.Y))
                StartMouseDown = null;
            return false;
        }

        public override bool HandleMouseWheel(MouseEventArgs e)
        {
            StartMouseDown = null;
            return base.HandleMouseWheel(e);
        }

        public override bool HandleMouseClick(MouseEventArgs e)
        {
            if (StartMouseDown != null)
            {
                try
                {
                    // A click counts only if it lands at a Manhattan distance under 5 and within
                    // 250 ms of the press. A distance of exactly 5 is neither cancelled in
                    // HandleMouseMove nor accepted here.
                    if (5 > Math.Abs(e.X - StartMouseDown.Item2.X) + Math.Abs(e.Y - StartMouseDown.Item2.Y))
                        if (250 > (DateTime.Now - StartMouseDown.Item1).TotalMilliseconds)
                        {
                            System.Windows.Point atp = new System.Windows.Point(e.X, e.Y);
                            int id = getHit(atp, TMEMControl);
                            // A click on empty space sends Escape to deselect aux zones. With Ctrl
                            // held, no request is sent, reaction stays Idle, and false is returned
                            // without calling the base handler.
                            if (0 > id)
                            {
                                var d = new Data(Action.Escape);
                                if (!Keyboard.IsKeyDown(Keys.ControlKey))
                                    RequestExecute(d);
                                return d.reaction != Action.Idle;
                            }
                        }
                }
                finally
                {
                    StartMouseDown = null;
                }
            }
            // Clicks on a zone, and late or moved clicks, go to the base handler.
            return base.HandleMouseClick(e);
        }

        public override bool HandleMouseDown(MouseEventArgs e)
        {
            // The press is recorded before the hit test, so presses outside zones also start a
            // click candidate for HandleMouseClick.
            StartMouseDown = new Tuple<DateTime, MouseEventArgs>(DateTime.Now, e);
            System.Windows.Point atp = new System.Windows.Point(e.X, e.Y);
            int id = getHit(atp, TMEMControl);
            // Presses off any zone, or on the Selected zone, return false so other handlers can
            // take them.
            if (0 > id || id == Selected)
                return false;

            var d = new Data(id, e);
            // Remove takes precedence over the button check. The left button selects the zone, or
            // adds it to the aux selection when Ctrl is held; other buttons are left unhandled.
            if (isRemoveEvent(e))
                d.action = Action.Remove;
            else if (e.Button == MouseButtons.Left)
                d.action = Keyboard.IsKeyDown(Keys.ControlKey) ? Action.SelectAux : Action.Select;
            else
                return false;

            RequestExecute(d);
            return d.reaction != Action.Idle; // don't delegate the event
        }
        #endregion
    }
}
