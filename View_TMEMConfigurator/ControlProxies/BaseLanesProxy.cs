/*
 * Keeps one drawable per lane id, built from the type argument T and wrapped in a DrawableProxy,
 * and puts lanes into or takes them out of the inherited drawables list. UpdateControls syncs
 * these lanes with TMEMControl.Settings.TISF.Lanes. With AutoUpdate set, it adds lanes for new
 * keys and deletes lanes whose key is no longer valid. Otherwise it only updates the lanes that
 * are still valid. Subclasses fill in Update, Show and Hide.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{

    public class BaseLanesProxy<T> : BaseProxy where T : IDrawable, new()
    {
        public BaseLanesProxy(MDXTMEMControl master) : base(master)
        {
            SelectedState = ControlPoint.States.Highlighted;
            NormalState = ControlPoint.States.Normal;
        }

        public bool AutoUpdate { get; set; }
        /// <summary>
        /// Holds the raw T per id, while Lanes holds the proxy wrapping that same object; AddLane,
        /// DelLane and Reset change both dictionaries together.
        /// </summary>
        protected Dictionary<int, T> LaneProxies = new Dictionary<int, T>();
        protected Dictionary<int, DrawableProxy> Lanes = new Dictionary<int, DrawableProxy>();

        public void AddLane(int id)
        {
            // A duplicate id returns here, so the existing lane keeps its object and is not
            // updated again.
            if (Lanes.ContainsKey(id))
            {
                return;
            }
            LaneProxies[id] = new T();
            Lanes[id] = new DrawableProxy(LaneProxies[id]);
            Update(id);
            // Force refresh to initialize dx3d content before any mouse is used
            TMEMControl.Invalidate();
        }

        public void DelLane(int id)
        {
            // Hide must run before the removal, since it looks up Lanes[id] to deinitialize the
            // proxy and take it out of drawables.
            Hide(id);
            if (Lanes.ContainsKey(id))
            {
                Lanes.Remove(id);
            }
            if (LaneProxies.ContainsKey(id))
            {
                LaneProxies.Remove(id);
            }
            TMEMControl.Invalidate();
        }

        protected virtual void Show(int id)
        {
            // The Contains check keeps a lane from being drawn twice; without DX3D initialized the
            // proxy is added uninitialized.
            if (Lanes.ContainsKey(id) && !drawables.Contains(Lanes[id]))
            {
                if (DX3DInitialized)
                {
                    Lanes[id].initDX3D(TMEMControl);
                }
                drawables.Add(Lanes[id]);
            }
        }

        protected virtual void Hide(int id)
        {
            if (Lanes.ContainsKey(id))
            {
                if (DX3DInitialized)
                {
                    Lanes[id].deInitDX3D(TMEMControl);
                }
                drawables.Remove(Lanes[id]);
            }
        }

        public ControlPoint.States SelectedState { get; set; }
        public ControlPoint.States NormalState { get; set; }

        public virtual void Reset()
        {
            if (DX3DInitialized)
            {
                // Lanes are deinitialized only when DX3D is initialized; drawables.Clear below
                // also drops any drawable not belonging to a lane.
                foreach (int id in Lanes.Keys)
                {
                    Hide(id);
                }
            }
            drawables.Clear();
            Lanes.Clear();
            LaneProxies.Clear();
            TMEMControl.Invalidate();

        }

        protected override void UpdateControls()
        {
            if (null == TMEMControl?.Settings?.TISF?.Lanes)
            {
                return;
            }

            if (AutoUpdate)
            {
                // Add new lanes 
                foreach (int id in TMEMControl.Settings.TISF.Lanes.Keys)
                {
                    if (!LaneProxies.ContainsKey(id))
                    {
                        // Example: settings keys {1, 2} and proxies {1} lead to AddLane(2).
                        AddLane(id);
                    }
                }
            }

            // Update lanes
            List<int> remove = new List<int>();
            foreach (int id in LaneProxies.Keys)
            {
                if (TMEMControl.Settings.TISF.validLaneKey(id))
                {
                    Update(id);
                }
                else
                {
                    // Ids are collected and deleted after the loop because DelLane changes
                    // LaneProxies, which would break this enumeration.
                    remove.Add(id);
                }
            }

            if (AutoUpdate)
            {
                foreach (int id in remove)
                {
                    DelLane(id);
                }
            }
        }

        protected virtual void Update(int id)
        {

        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            // A left double click is handled like a mouse down; other buttons go to the base
            // class.
            if (MouseButtons.Left != e.Button)
            {
                return base.HandleMouseDoubleClick(e);
            }

            return HandleMouseDown(e);
        }

    }
}
