using System.Collections.Generic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Generic.ControlProxies;
using System.Windows.Forms;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Base class for TrackManager Zones visualization.
    /// </summary>
    public class BaseZonesTypedProxy<T> : BaseZonesProxy
        where T : DX3DPrimitive, Generic.Interfaces.IDrawable, new()
    {
        /// <summary>
        /// If no layer is specified, use this one
        /// </summary>
        protected virtual DX3DPrimitive.Levels defLevel { get { return DX3DPrimitive.Levels.level6; } }

        /// <summary>
        /// Dictionary with DX3D graphical representation zone ID mapping.
        /// </summary>
        protected Dictionary<int, T> ZoneProxies = new Dictionary<int, T>();

        /// <summary>
        /// Skeleton init.
        /// </summary>
        /// <param name="master">Control control.</param>
        public BaseZonesTypedProxy(MDXTMEMControl master) : base(master) { }

        /// <summary>
        /// This proxy object should control zone with specified id, if specified zone doesn't exist - create and show it
        /// </summary>
        /// <param name="id">ID of the zone</param>
        public void AddZone(int id)
        {
            // Adding an id that is already controlled is a no-op, so the existing graph and its
            // proxy are never replaced or drawn twice.
            if (Zones.ContainsKey(id))
                return;
            // The graph and its drawable wrapper are created together; ZoneProxies and Zones must
            // always hold the same keys.
            ZoneProxies[id] = new T() { Level = defLevel };
            Zones[id] = new DrawableProxy(ZoneProxies[id]);
            // Update fills the graph from the zone settings before the first repaint, so a new
            // zone never shows up empty.
            Update(id);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Delete zone with specified id and hide it.
        /// </summary>
        /// <param name="id">ID of the zone</param>
        public void DelZone(int id)
        {
            // Hide runs before the entries are removed, because it looks the drawable up through
            // Zones.
            Hide(id);
            if (Zones.ContainsKey(id))
                Zones.Remove(id);
            if (ZoneProxies.ContainsKey(id))
                ZoneProxies.Remove(id);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
            // Hiding touches DX3D resources, so it is skipped until DX3D is initialized; the
            // collections are cleared either way.
            if (DX3DInitialized)
                foreach (int key in Zones.Keys)
                    Hide(key);
            drawables.Clear();
            Zones.Clear();
            ZoneProxies.Clear();
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Updates the controls.
        /// </summary>
        protected override void UpdateControls()
        {
            // Ids that are no longer valid zone keys are skipped rather than removed, so they stay
            // registered but are not redrawn.
            foreach (int id in ZoneProxies.Keys)
                if (tisf.validZoneKey(id))
                    Update(id);
        }

        protected virtual void Update(int id) { }
    }
}
