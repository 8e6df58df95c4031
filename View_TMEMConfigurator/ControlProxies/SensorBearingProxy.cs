/*
 * Keeps one draggable ribbon per configured sensor, with a disabled anchor at the sensor position
 * and a handle toward its base direction. UpdateControls rebuilds that set from the settings on
 * each pass. getHit folds the sensor key and the ribbon part into one integer, which the mouse
 * handlers decode. The mouse handlers turn clicks and drags into Select, Reset and SetPosition
 * requests passed to RequestExecute, and record the selected sensor and the sensor being dragged,
 * which UpdateControls uses to colour the handles.
 */
using System;
using System.Collections.Generic;

using Windows = System.Windows;
using Forms = System.Windows.Forms;

using SFG = SmartFrame.Generic.ControlProxies;
using SFGI = SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class SensorBearingProxy : BaseProxy
    {
        #region helper class
        public enum Action
        {
            Select, SetPosition,
            Reset, Idle
        }
        /// <summary>
        /// Request payload for RequestExecute that carries the original mouse button, clicks,
        /// coordinates and wheel delta along with the sensor key; reaction starts as Idle.
        /// </summary>
        public class Data : System.Windows.Forms.MouseEventArgs
        {
            public Data(int id, System.Windows.Forms.MouseEventArgs ma)
                : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
                key = id;
            }
            public Action action { get; set; }
            public int key { get; set; }
            public Windows.Point position { get; set; }

            public Action reaction { get; set; }
        }
        #endregion

        #region private properties
        /// <summary>
        /// Key of the sensor clicked last; its handle is drawn Highlighted, or Dragged while
        /// movingHotSpot holds the same key.
        /// </summary>
        private int Selected { get; set; }
        #endregion

        #region private fields
        /// <summary>
        /// Both dictionaries are keyed by sensor key and are added to and removed from together, so
        /// a key is in both or in neither.
        /// </summary>
        private Dictionary<int, SFG.ScaleRibbon> SensorProxies = new Dictionary<int, SFG.ScaleRibbon>();
        private Dictionary<int, SFG.DrawableProxy> Sensors = new Dictionary<int, SFG.DrawableProxy>();
        #endregion

        #region constructor
        public SensorBearingProxy(MDXTMEMControl master) : base(master)
        { }
        #endregion

        #region private methods
        protected override void UpdateControls()
        {
            // With no sensor settings the existing ribbons are neither moved nor removed.
            if (null == TMEMControl?.Settings?.TISF?.Sensors) return;
            foreach (int key in TMEMControl.Settings.TISF.Sensors.Keys)
            {
                TISF.SensorSettings sensor = TMEMControl.Settings.TISF.Sensors[key];
                SFG.ScaleRibbon si;
                // A new sensor key gets a ribbon and drawable whose GPU resources are initialised
                // and which joins drawables; the anchor point p1 is disabled so only p2 can be
                // grabbed.
                if (!SensorProxies.ContainsKey(key))
                {
                    si = new SFG.ScaleRibbon();
                    SensorProxies[key] = si;
                    Sensors[key] = new SFG.DrawableProxy(si);
                    si.p1.state = SFG.ControlPoint.States.Disabled;
                    Sensors[key].initDX3D(TMEMControl);
                    drawables.Add(Sensors[key]);
                }
                else
                    si = SensorProxies[key];
                si.p2.state = (key == Selected) ? ((key == movingHotSpot) ? SFG.ControlPoint.States.Dragged: SFG.ControlPoint.States.Highlighted): SFG.ControlPoint.States.Normal;
                si.p1.point = TMEMControl.WorldToScreen(new System.Windows.Point(sensor.Position.X, sensor.Position.Y));
                si.p2.point = TMEMControl.WorldToScreen(sensor.getValidBaseDirection(TMEMControl.Settings.TISF.Location.Map));
                si.isDirty = true;
            }
            // Iterates over a copy of the keys because entries are removed inside the loop, which
            // would break enumeration of the dictionary itself.
            foreach (int key in new List<int>(Sensors.Keys))
            {
                if (!TMEMControl.Settings.TISF.validSensorKey(key)) 
                {
                    Sensors[key].deInitDX3D(TMEMControl);
                    drawables.Remove(Sensors[key]);
                    Sensors.Remove(key); SensorProxies.Remove(key);
                }
            }
        }
        #endregion
        #region overrides
        /// <summary>
        /// Encodes a hit as sensor key for ribbon parts 0 and 1 and as 100 + key for part 2 and
        /// above, e.g. part 2 of sensor 7 gives 107. The first ribbon in dictionary order that
        /// reports a hit wins. HandleMouseDown recovers the key with % 100, so the encoding holds
        /// only for keys 0 to 99.
        /// </summary>
        public override int getHit(System.Windows.Point p, SFGI.IDpiScaling dpiScaling)
        {
            foreach (KeyValuePair<int, SFG.ScaleRibbon> si in SensorProxies )
            {
                int n = si.Value.getHit(p, dpiScaling);
                if (2 <= n) return 100 + si.Key;
                if (0 <= n) return si.Key;
            }
            return SFG.ControlPoint.NoHit;
        }
        public override bool HandleMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (SFG.ControlPoint.NoHit == movingHotSpot) return base.HandleMouseMove(e);
            // Moves the handle on screen right away, before the settings round trip, so the
            // drawing follows the cursor.
            SensorProxies[movingHotSpot].p2.point = new System.Windows.Point(e.X, e.Y); 
            Data d = new Data(movingHotSpot, e);
            d.position = CoordTrafo.ScreenToWorld(new System.Windows.Point(e.X, e.Y));
            d.action = Action.SetPosition;
            RequestExecute(d);
            return true;
        }
        public override bool HandleMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            Windows.Point atPoint = new Windows.Point(e.X, e.Y);
            int nHit = getHit(atPoint, TMEMControl);
            // A miss returns false without calling the base handler.
            if (0 > nHit) return false;
            int ns = nHit % 100;
            Data d = new Data(ns, e);
            // The remove gesture is checked before the button test, so it takes priority over a
            // plain left click.
            if (isRemoveEvent(e))
            {
                d.action = Action.Reset;
                RequestExecute(d);
                Selected = ns;
                return true;
            }
            if (System.Windows.Forms.MouseButtons.Left == e.Button)
            {
                d.action = Action.Select;
                RequestExecute(d);
                Selected = ns;
                // Only a hit on the handle starts a drag; the cursor is snapped onto hotspot 2 so
                // the drag starts exactly on the handle.
                if (100 <= nHit)//middle hit
                {
                    movingHotSpot = ns;
                    bool ro;
                    SetCursorPos(SensorProxies[ns].getHotSpot(2, out ro, TMEMControl));
                }
                return true;
            }
            return base.HandleMouseDown(e);
        }
        #endregion
    }
}
