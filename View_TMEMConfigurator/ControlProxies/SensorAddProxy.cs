#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Util;
using Brand = SmartFrame.App.Properties.Brand;
using DrawablesProxy = SmartFrame.Generic.ControlProxies.DrawableProxy;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

#endregion

using SmartFrame.Modules.View.TMConfigurator;
namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// class <code>TMEMConfigurator.ControlProxies</code> for handling proxys in software.
    /// <semantics>Provides class TMEMConfigurator.ControlProxies for handling proxys in software.</semantics>
    /// </summary>
    public class SensorAddProxy : BaseProxy
    {
        #region TMEMConfigurator.ControlProxies.Data

        /// <summary>
        /// class TMEMConfigurator.ControlProxies.Data for SensorAdd
        /// <semantics>Provides TMEMConfigurator.ControlProxies.Data for SensorAdd </semantics>
        /// </summary>
        public class Data : MouseEventArgs
        {
            /// <summary>
            /// Carries the mouse button, clicks, position and wheel delta of the triggering event
            /// on to whoever executes the request, with no reaction asked for until the handler
            /// sets one.
            /// </summary>
            public Data(MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
            }

            public Action action { get; set; }
            public Point at { get; set; }
            public SensorHMIType type { get; set; }
            public Action reaction { get; set; }
        }

        #endregion

        #region TMEMConfigurator.ControlProxies.Action

        /// <summary>
        /// enum TMEMConfigurator.ControlProxies.Action for SensorAddProxy
        /// <semantics>Provides TMEMConfigurator.ControlProxies.Action for SensorAddProxy </semantics>
        /// </summary>
        public enum Action
        {
            Fetch,
            Move,
            Drop,
            Escape,
            Idle,
            MoveMap
        };

        #endregion

        #region constructors

        /// <summary>
        /// constructor SensorAddProxy
        /// </summary>
        public SensorAddProxy(MDXTMEMControl master) : base(master)
        {
            // The selector image, its labels and the draggable beam points are separate drawables,
            // so each can be redrawn on its own.
            Beams = new DrawablesProxy(new Generic.ControlProxies.ImageControl(BeamSelector));
            BeamTxt = new DrawablesProxy(new GenericTextDrawable(BeamSelectorTextPos, BeamSelectorText));
            BeamTypes = new DrawablesProxy(BeamTypesSel);

            // init must run before the drawables are added, because it creates one control point
            // per offset and then lays them out.
            init();
            drawables.Add(Beams);
            drawables.Add(BeamTxt);
            drawables.Add(BeamTypes);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns every beam point to its slot in the selector and drops both the drag and the
        /// active selection, without sending any request.
        /// </summary>
        public void ResetAll()
        {
            movingHotSpot = ControlPoint.NoHit;
            idActive = ControlPoint.NoHit;
            for (var id = 0; id < BeamSelectorXOffsets.Length; id++)
            {
                reset(id);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// this enables the drawing of the Selector
        /// </summary>
        private static Bitmap BeamSelector
        {
            get
            {
                var bs = Brand.ImportObject("BeamSelector") as Bitmap;
                if (bs != null)
                {
                    return bs;
                }

                // A brand image takes precedence; without one the picture must match the 76 GHz
                // setting, because the offsets and texts below switch on the same flag.
                return SensorFrequencyUtil.EnableUseBand76
                    ? Resources.BeamSelector
                    : Resources.BeamSelectorNo76GHz;
            }
        }

        /// <summary>
        /// this enables the drawing of the Selector text
        /// </summary>
        private static Point[] BeamSelectorTextPos
        {
            get
            {
                // One label position per x offset, all on the same y, so labels and beam slots
                // stay aligned index by index.
                var offsets = BeamSelectorXOffsets;
                var result = new List<Point>();
                foreach (var offset in offsets)
                {
                    result.Add(new Point(offset, yOffset));
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// for branding branding the beam selector can be changed 
        /// with a string resource from the brand.
        /// this is just the fallback if no brand is available. 
        /// </summary>
        private static string[] BeamSelectorText
        {
            get
            {
                var bs = (Brand.ImportObject("BeamSelectorText") as string[]);
                if (bs != null)
                {
                    return bs;
                }

                // Must have as many entries as BeamSelectorXOffsets, because reinit writes text
                // position a for every offset a.
                return SensorFrequencyUtil.EnableUseBand76
                    ? new[] {"T44", "T45", "T132", "T48", "T49", "T171"}
                    : new[] {"T44", "T45", "T48", "T49"};
            }
        }

        /// <summary>
        /// this enables the placement of the beams on the beam selector.
        /// the index must match the text index
        /// for branding branding the beam selector can be changed 
        /// with a int list resource from the brand.
        /// this is just the fallback if no brand is available. 
        /// </summary>
        private static int[] BeamSelectorXOffsets
        {
            get
            {
                var bs = Brand.ImportObject("BeamSelectorXOffsets") as int[];
                if (bs != null)
                {
                    return bs;
                }

                // Offsets are in DPI-invariant units and are turned into pixels with ToPixel. The
                // count of entries sets how many beam buttons exist.
                return SensorFrequencyUtil.EnableUseBand76
                    ? new[] {25, 65, 103, 168, 236, 303}
                    : new[] {25, 65, 119, 188};
            }
        }

        /// <summary>
        /// this is the count of buttons to show on the beam selector
        /// </summary>
        private static int nofBeamsToSelect => BeamSelectorXOffsets.Length;

        private static List<SensorHMIType> types => App.Settings.Module.View.TMEMConfiguratorSettings.BrandedGUISensorTypes;

        /// <summary>
        /// this is the helper to convert from plain sensor beam types to
        /// the group the new HMI or branded HMI uses
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static SensorHMIType getHMIType(SensorBeamTypes t)
        {
            // Matching uses the reference beam type, so every beam variant maps to the group entry
            // that owns it.
            var types = SensorAddProxy.types;
            foreach (var type in types)
            {
                if (type.beam == SensorBeamUtil.ReferenceBeamType(t))
                {
                    return type;
                }
            }

            // Unknown beams fall back to the first entry, so the list must never be empty or this
            // throws.
            return types[0];
        }

        /// <summary>
        /// this enables the active and other related drawing
        /// </summary>
        private ControlPointSetExt BeamTypesSel = new ControlPointSetExt();

        /// <summary>
        /// this is the id of proxy that is currently displayed outside the box
        /// </summary>
        private int idActive = ControlPoint.NoHit;

        /// <summary>
        /// this is the b drawable of the selector background
        /// </summary>
        private DrawablesProxy Beams;

        /// <summary>
        /// this is the drawable of the selector text
        /// </summary>
        private DrawablesProxy BeamTxt;

        /// <summary>
        /// this is the b drawable of the selected drawing
        /// </summary>
        private DrawablesProxy BeamTypes;

        /// <summary>
        /// this defines the default y offset for the drawing of the text and the beams
        /// </summary>
        private static double yOffset = 0.5;

        /// <summary>
        /// this defines the height of the drawing
        /// </summary>
        private static int offsetY = 120;

        /// <summary>
        /// this defines the hitbox so we can detect when a selection is hit
        /// </summary>
        private static int hitoffsetY = 5;

        /// <summary>
        /// this is the defines the hitbox so we can detect when a selection is hit
        /// </summary>
        private static int hitHeight = 120;

        #endregion

        #region private methods

        /// <summary>
        /// this helper just returns if the click is within the beam selector bounds
        /// </summary>
        /// <param name="at"></param>
        /// <returns></returns>
        private bool isOn(System.Drawing.Point at)
        {
            // A negative hit id means the point is outside every beam hit box.
            var id = BeamTypesSel.getHit(new Point(at.X, at.Y), TMEMControl);
            return 0 <= id;
        }

        public override bool MouseHelpActive => true;

        public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            // Needed to map the hit to a beam node before its type is looked up.
            var id = BeamTypesSel.getHit(new Point(at.X, at.Y), TMEMControl);
            if (!isOn(at))
            {
                return null;
            }

            var beamHMIID = BeamTypesSel.NodeFromHit(id);
            // A brand can offer more selector slots than there are HMI types, so indexes past the
            // list get no help text.
            if ((0 > beamHMIID) || (beamHMIID >= types.Count))
            {
                return null;
            }

            return new Dictionary<string, string>
            {
                [$"{WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {WPF.Controls.Properties.Resources.KeyStr_Click}"] =
                    Resources.MHelp_AddSensorDiscard,
                [$"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_DoubleClick}"] =
                    string.Format(Resources.MHelp_CreateSensor, types[beamHMIID]),
                [$"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Drag}"] =
                    Resources.MHelp_AddSensorPosition
            };
        }

        /// <summary>
        /// Hit boxes and beam positions are stored in pixels, so they must be rebuilt before the
        /// base reacts to a new DPI.
        /// </summary>
        protected override void Master_DPIChanged(object sender, EventArgs e)
        {
            reinit();
            base.Master_DPIChanged(sender, e);
        }

        /// <summary>
        /// this is how we move the selector to show the user what he has clicked.
        /// it sends also a message to move the selector in the backend to show what
        /// the user is selecting. 
        /// So if the user moves the map the selector keeps its position.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseMove(MouseEventArgs e)
        {
            // Without an active drag, plain mouse moves belong to the base handling.
            if (ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleMouseMove(e);
            }

            // we have clicked somewhere
            var sel = BeamTypesSel.getCP(idActive);
            // A drag whose active point has disappeared cannot go on, so everything is reset and
            // the event is handed back.
            if (null == sel)
            {
                ResetAll();
                return false;
            }

            var newPosition = new Point(e.X, e.Y);
            var data = new Data(e);
            data.at = CoordTrafo.ScreenToWorld(newPosition);
            // Inside the control the beam follows the cursor. Outside it the point stays where it
            // is and MoveMap is sent instead, so the map can scroll under a beam that does not
            // move.
            if (TMEMControl.ClientRectangle.Contains(e.Location)) // we only use the screen as limit
            {
                sel.point = newPosition;
                data.action = Action.Move;
            }
            else
            {
                data.action = Action.MoveMap;
            }

            // The world position goes out on every move, so the backend can show where the sensor
            // would land.
            RequestExecute(data);
            TMEMControl.Invalidate();
            return true;
        }

        public override bool HandleKeyDown(KeyEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot)
            {
                return base.HandleKeyDown(e);
            }

            // Escape cancels a drag still in progress. Keys pressed while no drag is running go to
            // the base.
            if (e.KeyCode == Keys.Escape)
            {
                ResetAll();
                // Escape has no mouse position, so an empty event is wrapped around it.
                var data = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
                data.action = Action.Escape;
                RequestExecute(data);
                TMEMControl.Invalidate();
                return true;
            }

            return base.HandleKeyDown(e);
        }

        /// <summary>
        /// handle the initial selection of a beam
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            var p = new Point(e.X, e.Y);
            var id = BeamTypesSel.getHit(p, TMEMControl);

            // if click outside selector
            if (0 > id)
            {
                return false;
            }

            bool showIt;
            // getHotSpot reports through showIt whether this hit is the one to act on during a
            // drag. When it is not, the press is ignored so a drag does not start twice.
            var hs = BeamTypesSel.getHotSpot(id, out showIt, TMEMControl);
            // show only once during DnD
            if (!showIt)
            {
                return false;
            }

            var newSelector = BeamTypesSel.NodeFromHit(id);
            var newSel = BeamTypesSel.getCP(newSelector);

            // The remove gesture drops the current drag and sends Escape, leaving nothing active.
            if (isRemoveEvent(e))
            {
                reset();
                var data = new Data(e);
                data.action = Action.Escape;
                RequestExecute(data);
                TMEMControl.Invalidate();
                return true;
            }

            if (e.Button == MouseButtons.Left)
            {
                // A brand can offer more selector slots than there are HMI types, so slots past the
                // list cannot be fetched.
                if ((0 > newSelector) || (newSelector >= types.Count))
                {
                    return false;
                }

                movingHotSpot = id;
                // Switching to another beam first cancels the previous one with Escape and then
                // sends Fetch for the new type. The data object is reused, so action, position and
                // type are set again before the second send.
                if (newSelector != idActive)
                {
                    reset(idActive);
                    var data = new Data(e);
                    data.action = Action.Escape;
                    RequestExecute(data);

                    idActive = newSelector;
                    data.at = CoordTrafo.ScreenToWorld(hs);
                    data.action = Action.Fetch;
                    data.type = types[newSelector];
                    RequestExecute(data);
                }

                TMEMControl.Invalidate();
                return true;
            }

            return false;
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            // Releasing a button other than the left one is treated as movement only. The active
            // point is then given a state one step above Hover.
            if ((e.Button != MouseButtons.Left) && HandleMouseMove(e))
            {
                // get downs are not handle as DnD - just movement
                var cp = BeamTypesSel.getCP(idActive);
                if (null != cp)
                {
                    cp.state = ControlPoint.States.MouseOver + 1;
                }

                return true;
            }

            // Releasing the left button during a drag drops the sensor through the double-click
            // path.
            return ((e.Button == MouseButtons.Left) && (ControlPoint.NoHit != movingHotSpot)
                ? HandleMouseDoubleClick(e)
                : base.HandleMouseUp(e));
        }


        /// <summary>
        /// if we catch up a double click that means the user has released the mouse
        /// so we stop the movement and drop the sensor
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return false;
            }

            var p = new Point(e.X, e.Y);
            var id = BeamTypesSel.getHit(p, TMEMControl);

            if (0 > id)
            {
                return false;
            }

            var newSelector = BeamTypesSel.NodeFromHit(id);
            // A release over a beam other than the active one starts that beam instead of
            // dropping.
            if (newSelector != idActive) // not right selected we jump back to the idle phase
            {
                return HandleMouseDown(e);
            }

            Point hotSpot;
            {
                bool onlyOnce;
                // Only the hot spot position is used; the once-only flag does not matter when
                // dropping.
                hotSpot = BeamTypesSel.getHotSpot(id, out onlyOnce, TMEMControl);
            }

            var data = new Data(e);
            data.at = CoordTrafo.ScreenToWorld(hotSpot);
            data.action = Action.Drop;
            // The drop is sent with the beam's hot spot turned into world coordinates, not the raw
            // cursor position, and then the selector is reset.
            data.type = types[newSelector];

            RequestExecute(data);
            reset();
            TMEMControl.Invalidate();
            return true;
        }

        private void reset()
        {
            var id = BeamTypesSel.NodeFromHit(movingHotSpot);
            reset(id);
            // The dragged node and the active node can differ, so both are put back in their
            // slots.
            if (id != idActive)
            {
                reset(idActive);
            }

            idActive = ControlPoint.NoHit;
            movingHotSpot = ControlPoint.NoHit;
        }


        /// <summary>
        /// reset the given proxy so its ready for selection purposes
        /// </summary>
        /// <param name="id"></param>
        private void reset(int id)
        {
            var cp = BeamTypesSel.getCP(id);
            if (null != cp)
            {
                // id also indexes BeamSelectorXOffsets, so it must stay below the offset count.
                // Ids with no control point, such as NoHit, are skipped.
                cp.point = TMEMControl.ToPixel.Transform(new Point(BeamSelectorXOffsets[id], offsetY));
                cp.state = ControlPoint.States.Normal;
            }
        }

        /// <summary>
        /// create the idle state for the proxy.
        /// no initial or on interaction number for that the proxy is not used
        /// to transmit data
        /// </summary>
        private void init()
        {
            for (var a = 0; a < nofBeamsToSelect; a++)
            {
                // Positions are placeholders here; reinit sets the real pixel positions and hit
                // boxes.
                BeamTypesSel.addCP(a,
                    new ControlPoint {point = new Point(0, offsetY)});
            }

            reinit();
        }

        private void reinit() // redo the selector on initialization or resolution change
        {
            // Hit boxes are built from x = 2 in DPI-invariant units and scaled to pixels only when
            // they are stored.
            var hitPt = new Point(2, hitoffsetY); // DPI-invariant!
            int[] offsets = BeamSelectorXOffsets;
            var texts = BeamSelectorTextPos;
            var text = BeamTxt.Stub as GenericTextDrawable;
            for (var a = 0; a < offsets.Length; ++a)
            {
                var cp = BeamTypesSel.getCP(a);
                if (null == cp)
                {
                    continue;
                }

                cp.point = TMEMControl.ToPixel.Transform(new Point(offsets[a], offsetY));
                // Each box is twice the distance from its left edge to the beam centre, so the
                // centre sits in the middle of the box. Example: offsets 25 and 65 give box 0 from
                // 2 to 48 (width 46) and box 1 from 48 to 82 (width 34).
                var hitSize = new Size(2 * (offsets[a] - hitPt.X), hitHeight); // incoming sizes DPI-invariant too!
                BeamTypesSel.setHitRect(a,
                    new Rect(TMEMControl.ToPixel.Transform(hitPt),
                        new Size(hitSize.Width * TMEMControl.DpiScalingToPixel, hitSize.Height * TMEMControl.DpiScalingToPixel)));
                // The next box starts where this one ends, so the boxes tile the selector with no
                // gaps.
                hitPt = new Point(hitPt.X + hitSize.Width, hitoffsetY);
                if (null != text)
                {
                    text.Positions[a] = texts[a];
                }
            }

            // Marks the labels for redraw with their new positions.
            BeamTxt.isDirty = true;
        }
    }

    #endregion
}
