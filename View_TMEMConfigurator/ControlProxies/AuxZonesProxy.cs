/*
 * Draws auxiliary zones as Graph outlines over the map and lets callers step through their ids in
 * cyclic order. Zones are registered through the inherited AddZone and DelZone, which create a
 * Graph per id and call Update. Update switches visibility through Show and Hide, which keep the
 * shared drawables list and each zone's DrawableProxy DX3D state in step. It then rebuilds the
 * Graph's control points and segments from the zone's nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Generic.ControlProxies;
using System.Drawing.Drawing2D;
using SmartFrame.Generic;
using System.Windows;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class AuxZonesProxy : BaseZonesTypedProxy<Graph>
    {
        protected override DX3DPrimitive.Levels defLevel { get { return DX3DPrimitive.Levels.level5; } }
        /// <summary>
        /// Aux outlines start in the Hidden state, and every control point built in Update takes
        /// NormalState, so they stay hidden until NormalState is changed.
        /// </summary>
        public AuxZonesProxy(MDXTMEMControl master) : base(master) { NormalState = ControlPoint.States.Hidden; }

        /// <summary>
        /// Returns true if any zone present to be displayed
        /// </summary>
        public bool hasAny { get { return 0 < Zones.Count; } }
        /// <summary>
        /// Gets the next Aux Zone if any is present, -1 otherwise
        /// </summary>
        /// <param name="id">id of Selected Zone or a Aux Zone</param>
        public int GetNext(int id)
        {
            // mi starts at id, meaning nothing has been found yet, and the first key replaces it.
            // A candidate above id is then improved only by a smaller key that is still above id.
            // A candidate at or below id (a wrap-around) is replaced by any key above id or by a
            // smaller key. With keys {1,3,5}: id 3 gives 5, id 5 wraps to 1, and id 7 gives 1.
            int mi = id;
            foreach (int i in Zones.Keys)
                if (mi == id)
                    mi = i;
                else if (mi > id)
                {
                    if (i > id && i < mi)
                        mi = i;
                }
                else
                {
                    if (i < mi || i > id)
                        mi = i;
                }

            // Returns -1 when no key other than id exists, including when there are no zones at
            // all.
            return mi != id ? mi : -1;
        }
        /// <summary>
        /// Gets the previous Aux Zone if any is present, -1 otherwise
        /// </summary>
        /// <param name="id">id of Selected Zone or an Aux Zone</param>
        public int GetPrevious(int id)
        {
            // Mirror of GetNext. A candidate below id is improved only by a larger key that is
            // still below id. A wrapped candidate is replaced by any key below id or by a larger
            // key. With keys {1,3,5}: id 3 gives 1, and id 1 wraps to 5.
            int mi = id;
            foreach (int i in Zones.Keys)
                if (mi == id)
                    mi = i;
                else if (mi < id)
                {
                    if (i < id && i > mi)
                        mi = i;
                }
                else
                {
                    if (i > mi || i < id)
                        mi = i;
                }

            return mi != id ? mi : -1;
        }
        public ICollection<int> GetZones()
        {
            // Builds a new list, so the result does not change when zones are added or removed
            // later.
            List<int> ret = new List<int>();
            foreach (int i in Zones.Keys)
                ret.Add(i);
            return ret;
        }
        public ICollection<ZoneSettings> GetZonesSettings()
        {
            List<ZoneSettings> ret = new List<ZoneSettings>();
            // Keys that tisf.validZoneKey rejects are skipped, so this can return fewer entries
            // than GetZones.
            foreach (int i in Zones.Keys)
                if (tisf.validZoneKey(i))
                    ret.Add(tisf.Zones[i]);
            return ret;
        }
        protected override void Show(int id)
        {
            // The drawables check keeps a zone from being added twice when Update runs repeatedly
            // for the same id.
            if (Zones.ContainsKey(id) && !drawables.Contains(Zones[id]))
            {
                if (DX3DInitialized)
                    Zones[id].initDX3D(TMEMControl);
                else
                    Zones[id].deInitDX3D(TMEMControl);
                drawables.Add(Zones[id]);
            }
        }
        protected override void Hide(int id)
        {
            if (Zones.ContainsKey(id))
            {
                if (DX3DInitialized)
                    Zones[id].deInitDX3D(TMEMControl);
                drawables.Remove(Zones[id]);
            }
        }
        public override void Reset()
        {
            // Every drawable is deinitialized before base.Reset clears drawables, Zones and
            // ZoneProxies, because after that the proxies can no longer be reached.
            foreach (DrawableProxy d in drawables) d.deInitDX3D(TMEMControl);
            base.Reset();
        }

        #region proxy protocol
        protected override void Update(int id)
        {
            // Ids that were never added through AddZone have no Graph and are ignored.
            if (!ZoneProxies.ContainsKey(id))
                return;
            if (NormalState == ControlPoint.States.Disabled)
                Hide(id);
            else
                Show(id);
            // Every DX3D object of the zone's Graph that is a DX3DBaseObject is put on the
            // OverObjects layer.
            IList<IObject> DX3DObjects = (ZoneProxies[id] as IDX3DImpl).getDX3DObjects(TMEMControl);
            if (DX3DObjects != null)
                foreach (var o in DX3DObjects)
                    if (o is DX3DBaseObject)
                        (o as DX3DBaseObject).layer = DX3DLayers.OverObjects;

            ZoneSettings zone = tisf.Zones[id];

            Graph g = ZoneProxies[id];
            // Segments are dropped and rebuilt on each update, while control points are reused and
            // only the surplus ones are removed.
            g.removeAllSeg();

            Point[] nodes = getNodes(zone);
            // With no nodes the whole Graph is emptied and the zone shows nothing.
            if (nodes == null)
            {
                g.RemoveAll();
                return;
            }

            // The two marker ids are taken out of the list so that the surplus pass below never
            // deletes them.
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
            // nodes[1] is read here, so the zone needs at least two nodes. The markers sit on
            // opposite sides of the first node, offset by the first segment's normal times half
            // the zone width.
            Vector n = VectorCalc.getNormal(nodes[1] - p) * zone.getWidth(tisf) / 2;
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
                cpp.state = NormalState;
                cpp.point = TMEMControl.WorldToScreen(nodes[i]);
            }

            // Segment ids count up from 0. For three nodes, segment 0 joins nodes 0–1, segment 1
            // joins nodes 1–2, segment 2 joins node 0 to the right marker, and segment 3 joins
            // node 0 to the left marker.
            int seg = 0;
            for (int i = 1; i < nodes.Length; i++)
                g.addSeg(seg++, i - 1, i);
            g.addSeg(seg++, 0, rightMarkerId);
            g.addSeg(seg++, 0, leftMarkerId);
        }
        #endregion proxy protocol
    }
}
