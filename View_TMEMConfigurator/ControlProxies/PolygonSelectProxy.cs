/*
 * Shows each known polygon as a closed outline and lets the user pick one to select or remove.
 * PolygonProxies holds each polygon's screen shape and Polygons its drawable wrapper, both keyed
 * by polygon id; AddPolygon and DelPolygon keep the two in step, and Show and Hide add or remove
 * the wrapper from the drawn list. Update copies a polygon's points from tisf into screen space
 * and applies SelectedState to the id in Selected and NormalState to the rest. Mouse handlers
 * hit-test all shapes and send a Select or Remove request for a polygon that is not selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;


namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class PolygonSelectProxy : BaseProxy
    {
        #region Constructor
        /// <summary>
        /// By default the selected polygon is drawn highlighted and the others inactive.
        /// </summary>
        public PolygonSelectProxy(MDXTMEMControl master) : base(master)
        {
            SelectedState = SmartFrame.Generic.ControlProxies.ControlPoint.States.Highlighted;
            NormalState = SmartFrame.Generic.ControlProxies.ControlPoint.States.Inactive;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Request payload: key is the id of the polygon that was hit, action is Select or Remove,
        /// and reaction starts as Idle.
        /// </summary>
        public class Data : MouseEventArgs
        {
            #region Construction

            public Data(int id, MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                this.reaction = Action.Idle;
                this.key = id;
            }

            #endregion

            #region Members

            public Action action { get; set; }
            public int    key    { get; set; }
            public Action reaction { get; set; }

            #endregion
        }

        public enum Action { Select, Remove, Idle }

        /// <summary>
        /// Ignores an id that is already present. Otherwise it builds a closed shape and a wrapper
        /// for the id and fills the shape from tisf.Polygons[id].
        /// </summary>
        public void AddPolygon(int id)
        {
            if (Polygons.ContainsKey(id))
            {
                return;
            }
            PolygonProxies[id] = new Polygon();
            PolygonProxies[id].Closed = true;
            Polygons[id] = new DrawableProxy(PolygonProxies[id]);
            Update(id);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Hide runs first because it looks the wrapper up in Polygons to take it out of the drawn
        /// list; unknown ids are skipped.
        /// </summary>
        public void DelPolygon(int id)
        {
            Hide(id);
            if (Polygons.ContainsKey(id))
            {
                Polygons.Remove(id);
            }
            if (PolygonProxies.ContainsKey(id))
            {
                PolygonProxies.Remove(id);
            }
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Adds the wrapper only once, and initialises its DirectX resources first when
        /// DX3DInitialized is set.
        /// </summary>
        private void Show(int id)
        {
            if (true == Polygons.ContainsKey(id) &&
                false == drawables.Contains(Polygons[id]))
            {
                if (DX3DInitialized)
                {
                    Polygons[id].initDX3D(TMEMControl);
                }
                drawables.Add(Polygons[id]);
            }
            return;
        }
        /// <summary>
        /// Releases the wrapper's DirectX resources when DX3DInitialized is set and drops it from
        /// the drawn list; both dictionaries keep their entries.
        /// </summary>
        private void Hide(int id)
        {
            if (true == Polygons.ContainsKey(id))
            {
                if (DX3DInitialized)
                {
                    Polygons[id].deInitDX3D(TMEMControl);
                }
                drawables.Remove(Polygons[id]);
            }
            return;
        }

        public int Selected { get; set; }
        public SmartFrame.Generic.ControlProxies.ControlPoint.States SelectedState { get; set; }
        public SmartFrame.Generic.ControlProxies.ControlPoint.States NormalState { get; set; }

        /// <summary>
        /// Releases the DirectX resources of every wrapper, then empties the drawn list and both
        /// dictionaries.
        /// </summary>
        public void Reset()
        {
            if (DX3DInitialized)
            {
                foreach (var item in Polygons.Values)
                {
                    item.deInitDX3D(TMEMControl);
                }
            }
            drawables.Clear();
            Polygons.Clear();
            PolygonProxies.Clear();
            TMEMControl.Invalidate();
        }
	    #endregion

	    #region Protected Members

        /// <summary>
        /// When SelectedState is Hidden, the selected polygon is taken out of drawing while the
        /// others are shown.
        /// </summary>
        private void Update(int id)
        {
            if (SelectedState.Equals(SmartFrame.Generic.ControlProxies.ControlPoint.States.Hidden) &&
                id == Selected)
            {
                Hide(id);
            }
            else
            {
                Show(id);
            }
            TISF.PolygonSettings polygon           = tisf.Polygons[id];
            Polygon              polygonProxy      = PolygonProxies[id];
            polygonProxy.isDirty = true;

            // A polygon with two or fewer points has its shape emptied, so it keeps no points to
            // outline.
            if (2 >= polygon.PointList.Count)
            {
                polygonProxy.RemoveAll();
                return;
            }
            // Trims or extends the closed shape to one segment per source point. For 5 points and
            // 7 segments, segments 6 and then 5 are removed.
            while (polygonProxy.NoOfSegments > polygon.PointList.Count)
            {
                polygonProxy.RemoveAt(polygonProxy.NoOfSegments - 1);
            }
            while (polygonProxy.NoOfSegments < polygon.PointList.Count)
            {
                polygonProxy.Add(new ControlPoint());
            }

            SmartFrame.Generic.ControlProxies.ControlPoint.States state = (id == Selected) ? SelectedState : NormalState;
            for (int i = 0; i < polygon.PointList.Count; ++i)
            {
                ControlPoint point = polygonProxy.getStartPoint(i);
                // Source points are in world coordinates and are converted to screen pixels on
                // every update.
                point.point = TMEMControl.WorldToScreen(SmartFrame.Generic.PointCalc.getPoint(polygon.PointList[i]));
                point.state = state;
            }
        }

	    /// <summary>
	    /// Refreshes only ids that tisf still reports as valid; the others keep their last shape.
	    /// </summary>
	    protected override void UpdateControls()
        {
            foreach (int key in PolygonProxies.Keys)
            {
                if (tisf.validPolygonKey(key))
                {
                    Update(key);
                }
            }
        }

        /// <summary>
        /// Any hit other than NoHit or the whole-object hit returns that polygon's id at once, in
        /// dictionary enumeration order. Otherwise the first id with a whole-object hit is
        /// returned, or NoHit when no polygon is hit.
        /// </summary>
        public override int getHit(Point p, IDpiScaling dpiScaling)
        {
            int idHit = ControlPoint.NoHit;

            foreach (KeyValuePair<int, Polygon> entry in PolygonProxies)
            {
                int hit = entry.Value.getHit(p, dpiScaling);
                if (ControlPoint.NoHit != hit)
                {
                    if (ControlLineSet.HitObject != hit)
                    {
                        return entry.Key;
                    }
                    if (ControlPoint.NoHit == idHit)
                    {
                        idHit = entry.Key;
                    }
                }
            }
            return idHit;
        }
        
        /// <summary>
        /// Help is offered only over a polygon that is not already selected, matching what
        /// HandleMouseDown accepts.
        /// </summary>
        private bool isOn(System.Drawing.Point at)
        {
            int hit = getHit(new Point(at.X, at.Y), TMEMControl);
            return ((0 <= hit) && (Selected != hit));
        }

        public override bool MouseHelpActive => true;

        public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            if (false == isOn(at))
            {
                return null;
            }
            return new Dictionary<string, string>()
                {
                    [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click}"] = string.Empty,
                    [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt}"] = Properties.Resources.MHelp_PolyRemove,
                    [$"{SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click}"] = Properties.Resources.MHelp_PolySelect
                };
        }

        /// <summary>
        /// A remove gesture released over any polygon is consumed so the base handler does not see
        /// it.
        /// </summary>
        public override bool HandleMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if (isRemoveEvent(e) &&
                getHit(new Point(e.X, e.Y), TMEMControl) >= 0)
            {
                return true;
            }
            return base.HandleMouseUp(e);
        }

        /// <summary>
        /// Clicks on empty space or on the selected polygon return false and are left to other
        /// handlers.
        /// </summary>
        public override bool HandleMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
            int key = getHit(new Point(e.X, e.Y), TMEMControl);
            if (0 > key ||
                key == Selected)
            {
                return false;
            }
            Data data = new Data(key, e);
            if (isRemoveEvent(e))
            {
                data.action = Action.Remove;
            }
            else if (e.Button == MouseButtons.Left)
            {
                data.action = Action.Select;
            }
            else
            {
                return false;
            }
            RequestExecute(data);
            return true;
        }

        /// <summary>
        /// A left double click behaves like a single press; other buttons go to the base handler.
        /// </summary>
        public override bool HandleMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {

            if (MouseButtons.Left != e.Button)
            {
                return base.HandleMouseDoubleClick(e);
            }
            return HandleMouseDown(e);
        }
        #endregion Protected Members


        #region Private Members

        private Dictionary<int, Polygon>       PolygonProxies = new Dictionary<int, Polygon>();
        private Dictionary<int, DrawableProxy> Polygons       = new Dictionary<int, DrawableProxy>();
        #endregion
    }
}
