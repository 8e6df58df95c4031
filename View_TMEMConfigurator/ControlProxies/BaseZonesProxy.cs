/*
 * Serves as the base for proxies that draw a keyed set of zones. Show and Hide add or remove a
 * zone's drawable from the rendered list, and create or release its DX3D resources only when the
 * proxy's DX3D is already set up. getNodes filters out zone outlines that carry no usable
 * geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Util;
using SmartFrame.App;
using System.Windows.Forms;
using System.Windows;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;


namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class BaseZonesProxy : BaseProxy
    {
        protected const int rightMarkerId = 9999;
        protected const int leftMarkerId = 9998;

        protected Dictionary<int, DrawableProxy> Zones = new Dictionary<int, DrawableProxy>();
        
        public BaseZonesProxy(MDXTMEMControl master)
            : base(master)
        {
            // Selection is drawn with the Touched state and the resting look with Highlighted;
            // both can be changed through the properties.
            this.SelectedState = ControlPoint.States.Touched;
            this.NormalState = ControlPoint.States.Highlighted;
        }

        protected virtual void Show(int id)
        {
            // The Contains check stops a visible zone from being added and initialized a second
            // time when Show is called again.
            if (Zones.ContainsKey(id) && !this.drawables.Contains(Zones[id]))
            {
                if (DX3DInitialized)
                {
                    Zones[id].initDX3D(this.TMEMControl);
                }
                this.drawables.Add(Zones[id]);
            }
        }

        protected virtual void Hide(int id)
        {
            if (Zones.ContainsKey(id))
            {
                if (DX3DInitialized)
                {
                    Zones[id].deInitDX3D(this.TMEMControl);
                }
                this.drawables.Remove(Zones[id]);
            }
        }

        public ControlPoint.States SelectedState { get; set; }
        public ControlPoint.States NormalState { get; set; }

        protected Point[] getNodes(ZoneSettings zs)
        {
            var result = zs.getNodes(tisf, TMEMControl.Settings.TISFConfiguration);

            // Fewer than two nodes, or exactly two that both sit at (0,0), count as a zone without
            // geometry and yield null, so callers must check for it.
            if ((result.Length <= 1) ||
                ((result.Length == 2) && (result[0] == result[1]) && (result[0] == new Point(0, 0))))
            {
                return null;
            }

            return result;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            // A left double-click is handled exactly like a mouse-down; other buttons go to the
            // base handler.
            if (e.Button != MouseButtons.Left) return base.HandleMouseDoubleClick(e);
            return HandleMouseDown(e);
        }
    }
}
