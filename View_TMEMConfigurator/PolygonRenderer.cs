/*
 * Draws each polygon in tisf.Polygons as a closed outline with a name label, passing the
 * primitives to the render control and recording the polygon in LineObjects and StringObjects.
 * Update() locks the polygon dictionary and builds only polygons that hasObject does not already
 * report.
 */
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Collections.Generic;
using System.Drawing;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class PolygonRenderer : RenderControlBase
    {
        public PolygonRenderer(IMDXRenderer master) : base(master) { }

        public override void Update()
        {
            if (tisf == null)
                return;

            lock (tisf.Polygons)
            {
                foreach (PolygonSettings ps in tisf.Polygons.Values)
                {
                    if (!hasObject(ps))
                        Update(ps);
                }
            }
        }

        public void Update(PolygonSettings ps)
        {
            // A null polygon or one with fewer than three points is neither drawn nor registered.
            if (ps == null || ps.PointList.Count < 3)
                return;
            List<Line2D> l2Ds = new List<Line2D>();
            List<String2D> s2Ds = new List<String2D>();
            Line2D l2D;
            for (int i = 0; i < ps.PointList.Count - 1; i++)
            {
                l2D = new Line2D(LineTypes.Polygon, ps.PointList[i], ps.PointList[i + 1], ps.Color);
                l2Ds.Add(l2D);
            }
            // Closing edge from the last point back to the first, so n points give n lines.
            l2Ds.Add(new Line2D(LineTypes.Polygon, ps.PointList[ps.PointList.Count - 1], ps.PointList[0], ps.Color));

            var posString = ps.PointList[0];
            // The label is anchored at the first vertex, shifted by -3 in both X and Y.
            posString.X -= 3; posString.Y -= 3;
            String2D s2D = new String2D(LineTypes.Polygon, posString, ps.HMIName, ps.Color);
            s2Ds.Add(s2D);

            RenderControl.UpdateLines(ps, l2Ds);
            RenderControl.UpdateStrings(ps, s2Ds);

            lock (LineObjects)
            {
                LineObjects.Add(ps);
            }
            lock (StringObjects)
            {
                StringObjects.Add(ps);
            }
        }
    }
}
