/*
 * Draws one mounting issue as an overlay: a sensor marker, an optional second sensor, a band along
 * a zone or an area of interest, joined by a line. Update resolves the issue's keys against the
 * TISF settings, converts world positions to screen points, stores them in the public point fields
 * and marks the proxy dirty; every draw, hit test and distance call reads those stored points, so
 * Update has to run first. The WPF and GDI+ draw paths work only while DX3D is not initialized.
 * The DX3D path builds a line and a coverage object once and afterwards refreshes the existing
 * objects only when the proxy is dirty. AOIElement holds the world polygons and vertex buffers
 * built for each area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Util;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.Interfaces.DX3D;
using Point = System.Windows.Point;
using Pen = System.Windows.Media.Pen;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Forms.VisualStyles;
using System.Linq.Expressions;
using System.Xml.Linq;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;


namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    internal class CoverageIssueProxy : DrawableProxy
    {
        /// <summary>
        /// Shared by every instance; each GDI+ draw overwrites its color and width, and
        /// updateDX3DLine reads its current color as the fallback.
        /// </summary>
        private static System.Drawing.Pen pen2D = new System.Drawing.Pen(System.Drawing.Color.Red);

        private MDXTMEMControl TMEMControl;
		/// <summary>
		/// Screen coordinates written by Update; they keep their old values whenever Update leaves
		/// early.
		/// </summary>
		public Point SensorAt, SecSensorAt, TargetAt;
        /// <summary>
        /// Both arrays have the same length. TargetPolygonWorld interleaves left and right points
        /// as a strip, while TargetPolygon is an outline running forward along the left side and
        /// back along the right.
        /// </summary>
        public Point[] TargetPolygon, TargetPolygonWorld;
        /// <summary>
        /// Screen polygons for the area of interest; Update puts at most one entry here, holding a
        /// single point.
        /// </summary>
        public List<Point[]> AOI = new List<Point[]>();

        #region update variables

        /// <summary>
        /// Read through the control on each access, so the AddAOIPoints helpers always use the
        /// control's current TISF settings.
        /// </summary>
        internal TISFSettings tisf { get { return TMEMControl.Settings.TISF; } }
        private bool DX3DInitialized = false;
        private Pen pen = new Pen();

        #endregion

        public CoverageIssueProxy(MDXTMEMControl MDXControl, int id, MountingIssuesItemSource issue) : base(null)
        {
            Stub = this;
            ID = id;
            Issue = issue;
            TMEMControl = MDXControl;
        }

        public int ID { get; private set; }
        public MountingIssuesItemSource Issue { get; private set; }

        /// <summary>
        /// A non-negative key only marks that a sensor is referenced; Update checks separately
        /// whether the key is valid.
        /// </summary>
        public bool hasSensor { get { return Issue.SensorKey >= 0; } }
        public bool hasSecSensor { get { return Issue.SecSensorKey >= 0; } }
        /// <summary>
        /// True if any one of the trigger, statistics or zone keys is valid in the current
        /// settings.
        /// </summary>
        public bool hasTarget { get { return tisf.validTriggerKey(Issue.TriggerKey) || tisf.validStatisticsKey(Issue.StatisticsKey) || tisf.validZoneKey(Issue.ZoneKey); } }
        public bool isAOI { get { return Issue.AOI; } }

        public bool IsSelected { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Visible is cleared first, so any early return leaves the proxy hidden, and isDirty stays
        /// unset, which means existing DX3D objects are not refreshed either.
        /// </summary>
        public void Update(MDXTMEMControl TMEMControl)
        {
            TISFSettings tisf = TMEMControl.Settings.TISF;
            Visible = false;

            #region find world Points of items

            if (hasSensor)
            {
                if (!tisf.validSensorKey(Issue.SensorKey))
                {
                    return;
                }
                SensorSettings s = tisf.Sensors[Issue.SensorKey];
                SensorAt = TMEMControl.WorldToScreen(s.Position2D);
                // Uses the first key returned by AOIElementsList.Keys and, from that key's list,
                // only the Min point of the first element.
                if(isAOI)
                {
                    AOI.Clear();
                    if(0<Issue.AOIElementsList.Count)
                    {
                        List<AOIElement> list = Issue.AOIElementsList[Issue.AOIElementsList.Keys.ToList()[0]];
                        if(0<list.Count)
                        {
                            AOI.Add(new Point[] { TMEMControl.WorldToScreen(list[0].Min) });
                        }
                    }
                }
            }
            if (hasSecSensor)
            {
                if (!tisf.validSensorKey(Issue.SecSensorKey))
                {
                    return;
                }
                SensorSettings s = tisf.Sensors[Issue.SecSensorKey];
                SecSensorAt = TMEMControl.WorldToScreen(s.Position2D);
            }
            if (hasTarget)
            {
                // A valid zone key is used directly and lane stays -1. Otherwise the lane and
                // measurement line come from the trigger when the trigger key is non-negative, and
                // from the statistics entry when it is not.
                int lane = -1;
                int measline = Issue.ZoneKey;
                if(!tisf.validZoneKey(measline))
                {
                    if(0<=Issue.TriggerKey)
                    {
                        // If the trigger key is invalid, measline keeps the invalid zone key and
                        // the check below stops the update.
                        if(tisf.validTriggerKey(Issue.TriggerKey))
                        {
                            TriggerSettings trigger = tisf.Trigger[Issue.TriggerKey];
                            lane = trigger.Lane;
                            measline = trigger.MeasLine;
                        }
                    }
                    else
                    {
                        if (!tisf.validStatisticsKey(Issue.StatisticsKey))
                        {
                            return;
                        }
                        StatisticsSettings stat = tisf.Statistics[Issue.StatisticsKey];
                        lane = stat.Lane;
                        measline = stat.MeasLine;
                    }
                }
                // Stops with the proxy hidden if the resolved lane key is valid or the resolved
                // zone key is not.
                if(tisf.validLaneKey(lane) || !tisf.validZoneKey(measline))
                {
                    return;
                }
                ZoneSettings ms = tisf.Zones[measline];
                Point[] Nodes = ms.getNodes(tisf, TMEMControl.Settings.TISFConfiguration);
                // The half-width is 0.48 of the zone width, so the band is 96% as wide as the
                // zone.
                double halfwidth = ms.getWidth(tisf)*0.48;

                Point[] 
                    left = VectorCalc.getParallel(Nodes, -halfwidth), 
                    right = VectorCalc.getParallel(Nodes, halfwidth);

                // With 3 nodes, W is 6. The world array becomes L0,R0,L1,R1,L2,R2 and the screen
                // array becomes L0,L1,L2,R2,R1,R0.
                int W = left.Length + right.Length;
                TargetPolygonWorld = new Point[W];
                TargetPolygon = new Point[W];
                for (int i = 0; i < left.Length; i++)
                {
                    TargetPolygonWorld[2*i] = left[i];
                    TargetPolygonWorld[2*i+1] = right[i];
                    TargetPolygon[i] = TMEMControl.WorldToScreen(left[i]);
                    TargetPolygon[W-i-1] = TMEMControl.WorldToScreen(right[i]);
                }
                // TargetPolygon[W-1] holds right[0], so TargetAt is the screen midpoint of the
                // band's first cross-section, between L0 and R0.
                TargetAt = TargetPolygon[0] + (TargetPolygon[W-1] - TargetPolygon[0])/2;
            }
            Visible = true;

            #endregion

            // Tells draw(IDX3DRenderer) to refresh the objects it has already registered.
            isDirty = true;
        }

        /// <summary>
        /// The flag is set before drawing, so the DX3D objects are created at once. While the flag
        /// is set, both 2D draw methods do nothing.
        /// </summary>
        public override void initDX3D(IDX3DRenderer renderer)
        {
            DX3DInitialized = true;
            draw(renderer);
        }
        /// <summary>
        /// Handing a null list to the renderer removes this proxy's objects, and clearing the flag
        /// lets the 2D draw paths work again.
        /// </summary>
        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            DX3DInitialized = false;
            renderer.update(this, null);
        }

        public override void draw(IDX3DRenderer renderer)
        {
            // Returns when DX3D is off, there is no renderer, or the issue has nothing to show.
            if(!DX3DInitialized || renderer==null || (!hasSensor && !isAOI && !hasTarget && !hasSecSensor))
            {
                return;
            }
            float Z = (float)DX3DPrimitive.ZofLevel(DX3DPrimitive.Levels.level1);

            // Existing objects are updated in place: the coverage object only gets its layer
            // changed, and its vertex buffers are not rebuilt here, while the line gets new
            // endpoints and a new style.
            if (renderer.hasAny(this))
            {
                if (isDirty)
                {
                    List<IDX3DObject> list = renderer.get(this);
                    if (list != null)
                    {
                        foreach (object obj in list)
                        {
                            if (obj is MDXTMEMControl.DX3DCoverage)
                            {
                                (obj as DX3DBaseObject).layer = IsSelected ? DX3DLayers.Selected : DX3DLayers.Base;
                            }
                            if (obj is DX3DLine)
                            {
                                updateDX3DLine(obj as DX3DLine, Z, renderer as IDpiScaling);
                            }
                        }
                    }
                    isDirty = false;
                }
            }
            else
            {
                #region construct new

                DX3DLine dx3dLine = null;
                MDXTMEMControl.DX3DCoverage dx3dMaster = null;
                // If construction fails, whichever objects were already created are disposed, the
                // exception is swallowed and nothing is registered.
                try
                {
                    List<IDX3DObject> dx3dList = new List<IDX3DObject>();

                    dx3dLine = defineDX3DLine(Z, renderer as IDpiScaling);
                    if (dx3dLine != null)
                    {
                        dx3dList.Add(dx3dLine);
                    }
                    dx3dMaster = defineDX3DMaster(Z, renderer.DX3Ddevice);
                    if (dx3dMaster != null)
                    {
                        dx3dList.Add(dx3dMaster);
                    }
                    renderer.update(this, dx3dList);
                }
                catch
                {
                    if(dx3dLine!=null)
                    {
                        dx3dLine.Dispose();
                    }
                    if(dx3dMaster!=null)
                    {
                        dx3dMaster.Dispose();
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Returns null when there is no sensor or when updateDX3DLine finds no endpoint.
        /// </summary>
        private DX3DLine defineDX3DLine(float level, IDpiScaling dpiScaling)
        {
            if(!hasSensor)
            {
                return null;
            }
            DX3DLine res = new DX3DLine();
            if(!updateDX3DLine(res, level, dpiScaling))
            {
                return null;
            }
            return res;
        }
        /// <summary>
        /// The endpoint is chosen in this order: the first AOI point, then TargetAt, then
        /// SecSensorAt. The method returns false and leaves the line untouched when none of them
        /// applies.
        /// </summary>
        private bool updateDX3DLine(DX3DLine dx3dLine, float level, IDpiScaling dpiScaling)
        {
            Point end;
            if (isAOI && 0<AOI.Count && 0<AOI[0].Length)
            {
                end = AOI[0][0];
            }
            else if (hasTarget)
            {
                end = TargetAt;
            }
            else if (hasSecSensor)
            {
                end = SecSensorAt;
            }
            else
            {
                return false;
            }
            Point begin = SensorAt;

            dx3dLine.color = DrawingMediaConverter.ColorFromBrush(getPenBrush(), pen2D.Color);
            dx3dLine.layer = IsSelected ? DX3DLayers.Selected : DX3DLayers.Base;
            dx3dLine.width = IsSelected ? 3.5f : 1.5f;

            // The line is pulled 9 pixels, scaled for DPI, toward the endpoint at the sensor side.
            // With a second sensor, the far end is pulled back by the same amount. For example, a
            // sensor at (0,0), an end at (100,0) and a scale of 1 give a line from (9,0) to
            // (91,0).
            Vector e = end - begin;
            e.Normalize();
            e *= 9 * ((dpiScaling!=null) ? dpiScaling.DpiScalingToPixel : 1);
            begin = begin + e;
            if(hasSecSensor)
            {
                end -= e;
            }
            // The first node chain always holds exactly two points; on later updates they are
            // overwritten in place.
            if(dx3dLine.nodeChains==null)
            {
                dx3dLine.nodeChains = new List<List<Vector3>>();
            }
            if (dx3dLine.nodeChains.Count == 0)
            {
                dx3dLine.nodeChains.Add(new List<Vector3>{SmartFrame.Generic.Interfaces.DX3D.Util.getVector(begin,level,1), SmartFrame.Generic.Interfaces.DX3D.Util.getVector(end,level,1)});
            }
            else
            {
                dx3dLine.nodeChains[0][0] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(begin, level, 1);
                dx3dLine.nodeChains[0][1] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(end, level, 1);
            }
            return true;
        }
        /// <summary>
        /// Builds the coverage object and links it back to this proxy. For an AOI it recomputes
        /// each element's world polygons and replaces that element's vertex buffers; otherwise it
        /// makes one buffer from TargetPolygonWorld.
        /// </summary>
        private MDXTMEMControl.DX3DCoverage defineDX3DMaster(float level, Device device)
        {
            if (!hasSensor)
            {
                return null;
            }
            MDXTMEMControl.DX3DCoverage dx3d = new MDXTMEMControl.DX3DCoverage();
            dx3d.issue = this;
            dx3d.layer = DX3DLayers.Base;
            dx3d.ResetVertices(true);

            if (isAOI)
            {
                for (int i = 0; i < dx3d.issue.Issue.AOIElementsList.Count; i++)
                {
                    foreach (object obj in dx3d.issue.Issue.AOIElementsList.Keys)
                    {
                        dx3d.issue.AddAOIPoints(obj, dx3d.issue.Issue.AOIElementsList[obj]);
                        foreach (AOIElement aoie in dx3d.issue.Issue.AOIElementsList[obj])
                        {
                            // The element's previous buffers are disposed and the list is cleared
                            // before the new buffers are built.
                            if(aoie.vertices!=null)
                            {
                                foreach (VertexBuffer vb in aoie.vertices)
                                {
                                    if (!vb.Disposed)
                                    {
                                        vb.Dispose();
                                    }
                                }
                                aoie.vertices.Clear();
                            }
                            if(aoie.vertices==null)
                            {
                                aoie.vertices = new List<VertexBuffer>();
                            }
                            for (int j = 0; j < aoie.AOIWorldPoints.Count; j++)
                            {
                                // Polygons with 3 or fewer points get a null entry, so vertices[j]
                                // stays aligned with AOIWorldPoints[j].
                                if (3 < aoie.AOIWorldPoints[j].Length)
                                {
                                    aoie.vertices.Add(new VertexBuffer(typeof(CustomVertex.PositionTextured), aoie.AOIWorldPoints[j].Length,
                                        device, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed));
                                    MDXTMEMControl.DX3DCoverage.SetVertex(aoie.AOIWorldPoints[j], (float)SmartFrame.Generic.ControlProxies.DX3DPrimitive.ZofLevel(SmartFrame.Generic.ControlProxies.DX3DPrimitive.Levels.level1), aoie.vertices[j]);
                                }
                                else
                                {
                                    aoie.vertices.Add(null);
                                }
                            }
                        }
                    }
                }
            }
            else if(hasTarget && TargetPolygonWorld!=null)
            {
                // The buffer takes the interleaved left/right order that Update built for
                // TargetPolygonWorld.
                dx3d.vertices.Add(new VertexBuffer(typeof(CustomVertex.PositionTextured), TargetPolygonWorld.Length,
                    device, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed));
                MDXTMEMControl.DX3DCoverage.SetVertex(TargetPolygonWorld, (float)SmartFrame.Generic.ControlProxies.DX3DPrimitive.ZofLevel(SmartFrame.Generic.ControlProxies.DX3DPrimitive.Levels.level1), dx3d.vertices[0]);
            }

            return dx3d;
        }

		/// <summary>
		/// Skipped for checked issues, for hidden proxies and while DX3D is active. The band is
		/// drawn as a closed path, and the sensor gets a circle of radius 8.
		/// </summary>
		public override void draw(DrawingContext dc)
		{
            if(Issue.IsChecked || !Visible || DX3DInitialized)
            {
                return;
            }

            pen.Thickness = IsSelected ? 3.5 : 1.5;
            pen.Brush = getPenBrush();
            Brush b = getFillBrush();

            if (hasTarget)
            {
                // Segment i-1 runs to point i, with point 0 as the figure's start; the closed flag
                // supplies the last edge back to point 0.
                PathSegment[] segments = new PathSegment[TargetPolygon.Length - 1];
                for (int i = 1; i < TargetPolygon.Length; i++)
                {
                    segments[i-1] = new LineSegment(TargetPolygon[i], true);
                }
                Geometry gem = new PathGeometry(
                    new PathFigure[] { 
                        new PathFigure(TargetPolygon[0], segments, true)
                    });
                dc.DrawGeometry(b, pen, gem);
            }
            if(hasSensor)
            {
                if (hasTarget)
                {
                    dc.DrawLine(pen, SensorAt, TargetAt);
                }
                else if(hasSecSensor)
                {
                    dc.DrawLine(pen, SensorAt, SecSensorAt);
                    dc.DrawEllipse(b, pen, SecSensorAt, 8, 8);
                }
				dc.DrawEllipse(b, pen, SensorAt, 8, 8);
			}
        }

        /// <summary>
        /// Uses the same skip rules as the WPF path. The fill uses the pen color at alpha 120, with
        /// red as the fallback.
        /// </summary>
        public override void draw(System.Drawing.Graphics graphics)
        {
            if (Issue.IsChecked || !Visible || DX3DInitialized)
            {
                return;
            }

            pen2D.Color = DrawingMediaConverter.ColorFromBrush(getPenBrush(), pen2D.Color);
            pen2D.Width = IsSelected ? 3.5f : 1.5f;
            System.Drawing.Color col = DrawingMediaConverter.ColorFromBrush(getPenBrush(), System.Drawing.Color.Red);
            System.Drawing.Brush b = new SolidBrush(System.Drawing.Color.FromArgb(120, col.R, col.G, col.B));

            if (hasTarget)
            {
                System.Drawing.Point[] pts = new System.Drawing.Point[TargetPolygon.Length];
                for (int i = 0; i < TargetPolygon.Length; i++)
                {
                    pts[i] = PointCalc.getDrawingPoint(TargetPolygon[i]);
                }
                graphics.FillPolygon(b, pts);
                graphics.DrawPolygon(pen2D, pts);
            }
            if (hasSensor)
            {
                if (hasTarget)
                {
                    graphics.DrawLine(pen2D, PointCalc.getPointF(SensorAt), PointCalc.getPointF(TargetAt));
                }
                else if (hasSecSensor)
                {
                    graphics.DrawLine(pen2D, PointCalc.getPointF(SensorAt), PointCalc.getPointF(SecSensorAt));
					// A 16×16 box offset by 8 gives the same radius-8 circle as the WPF path.
					graphics.FillEllipse(b, (int)SecSensorAt.X - 8, (int)SecSensorAt.Y - 8, 16, 16);
					graphics.DrawEllipse(pen2D, (int)SecSensorAt.X - 8, (int)SecSensorAt.Y - 8, 16, 16);
				}
				graphics.FillEllipse(b, (int)SensorAt.X - 8, (int)SensorAt.Y - 8, 16, 16);
				graphics.DrawEllipse(pen2D, (int)SensorAt.X - 8, (int)SensorAt.Y - 8, 16, 16);
			}
            // Each AOI polygon is filled and, when there is a sensor, joined to the sensor by a
            // line to its first vertex.
            if(isAOI)
            {
                foreach (Point[] pol in AOI)
                {
                    System.Drawing.Point[] pts = new System.Drawing.Point[pol.Length];
                    for (int i = 0; i < pol.Length; i++)
                    {
                        pts[i] = PointCalc.getDrawingPoint(pol[i]);
                    }
                    graphics.FillPolygon(b, pts);
                    if (hasSensor)
                    {
                        graphics.DrawLine(pen2D, PointCalc.getPointF(SensorAt), PointCalc.getPointF(pol[0]));
                    }
                }
            }
        }

        #region dragging operation

        /// <summary>
        /// Returns 0 for any hit on the issue and NoHit otherwise. A hit means within 10 units of a
        /// sensor point, within 5 units of a connecting segment, or inside the band or an AOI
        /// polygon. Pixel distances are multiplied by DpiScalingToUnit; at a scale of 1.5, a point
        /// 8 pixels from the sensor measures 12 and misses.
        /// </summary>
        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            if(Issue.IsChecked || (!hasSensor && !hasTarget))
            {
                return ControlPoint.NoHit;
            }
            double s = (dpiScaling != null) ? dpiScaling.DpiScalingToUnit : 1;

            if(hasSensor)
            {
                if((At-SensorAt).Length * s <= 10)
                {
                    return 0;
                }
            }
            if (hasSecSensor)
            {
                if ((At - SecSensorAt).Length * s <= 10)
                {
                    return 0;
                }
                if(VectorCalc.distancePointToSegment(At, SensorAt, SecSensorAt)*s<=5)
                {
                    return 0;
                }
            }

            if (hasTarget)
            {
                if (hasSensor && VectorCalc.distancePointToSegment(At, SensorAt, TargetAt)*s<=5)
                {
                    return 0;
                }
                if (TargetPolygon != null && VectorCalc.PointInPolygon(At, TargetPolygon))
                {
                    return 0;
                }
            }

            if(isAOI)
            {
                foreach (Point[] pol in AOI)
                {
                    if (VectorCalc.PointInPolygon(At, pol))
                    {
                        return 0;
                    }
                }
            }

            return ControlPoint.NoHit;
        }

        public int getNextHit(Point At, IDpiScaling dpiScaling)
        {
            return 0;
        }

		/// <summary>
		/// HitCode values other than 0 return infinity. Otherwise the result is the smallest of the
		/// distance to the sensor, to the sensor-target segment and to TargetAt. A point inside the
		/// band returns 0 at once, and any other result is scaled by DPI only at the end.
		/// </summary>
		public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
		{
            double res = double.PositiveInfinity;
            if (HitCode!=0)
            {
                return res;
            }
            if (hasSensor)
            {
                res = (At - SensorAt).Length;
            }
            if (hasTarget)
            {
                if(hasSensor)
                {                   
                    res = Math.Min(res, VectorCalc.distancePointToSegment(At, SensorAt, TargetAt));
                }
                if (VectorCalc.PointInPolygon(At, TargetPolygon))
                {
                    return 0;
                }
                res = Math.Min(res, (At - TargetAt).Length);
            }
            return res * ((dpiScaling != null) ? dpiScaling.DpiScalingToUnit : 1);
		}

		/// <summary>
		/// succeeded is true only for HitCode 0 on an issue with a target or a sensor. The returned
		/// point is TargetAt when there is a target, otherwise SensorAt.
		/// </summary>
		public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
		{
            succeeded = (HitCode==0) && (hasTarget||hasSensor);
            if (hasTarget)
            {
                return TargetAt;
            }
            return SensorAt;
		}

        #endregion

        #region AOI rendering

        /// <summary>
        /// Whichever cast succeeds does the work; a key of any other type adds nothing.
        /// </summary>
        private void AddAOIPoints(object refSettings, List<AOIElement> list)
        {
            AddAOIPoints(refSettings as ZoneSettings, list);
            AddAOIPoints(refSettings as LaneSettings, list);
        }
        /// <summary>
        /// Min and Max are projected onto the zone's node path as fractions, then multiplied by the
        /// total length to get distances. The two are ordered so that f ≤ F, and equal values are
        /// widened by 0.2 on each side, so f = F = 5 becomes 4.8 to 5.2.
        /// </summary>
        private void AddAOIPoints(ZoneSettings zs, List<AOIElement> list)
        {
            if(zs==null)
            {
                return;
            }
            Point[] nodes = zs.getNodes(tisf, TMEMControl.Settings.TISFConfiguration);
            double hw = zs.getWidth(tisf)/2;
            double l = VectorCalc.getLength(nodes);
            foreach (AOIElement aoie in list)
            {
                aoie.AOIWorldPoints.Clear();
                double f = VectorCalc.factorPointOnSegment(aoie.Min, nodes)*l;
                double F = VectorCalc.factorPointOnSegment(aoie.Max, nodes)*l;
                if(F<f)
                {
                    OpUtil.Swap(ref f, ref F);
                }
                if(f==F)
                {
                    f -= 0.2;
                    F += 0.2;
                }

                AddAOIPoints(VectorCalc.getSubsegment(nodes, f, F), aoie, hw);
            }
        }
        private void AddAOIPoints(LaneSettings ls, List<AOIElement> list)
        {
            if (ls == null)
            {
                return;
            }
            // The calculated lane comes from the control's lanes renderer, and the half-width is
            // half the lane width.
            CalculatedLane cl = TMEMControl.lanesRenderer.getCalculatedLane(ls);
            foreach (AOIElement aoie in list)
            {
                aoie.AOIWorldPoints.Clear();
                AddAOIPoints(cl, aoie, cl.lane.Width/2);
            }
        }
        /// <summary>
        /// Min and Max must both pass the lane's point check, or the element gets no polygon. Each
        /// calculated segment can add its own sub-polygon for the same offset range.
        /// </summary>
        private void AddAOIPoints(CalculatedLane cl, AOIElement aoie, double halfWidth)
        {
            if (!cl.isPointOnLaneInfinity(aoie.Min))
            {
                return;
            }
            if (!cl.isPointOnLaneInfinity(aoie.Max))
            {
                return;
            }
            double f = cl.OffsetPointOnLane(aoie.Min);
            double F = cl.OffsetPointOnLane(aoie.Max);
            if (F < f)
            {
                OpUtil.Swap(ref f, ref F);
            }
            if (f == F)
            {
                f -= 0.2;
                F += 0.2;
            }

            foreach (CalculatedSegment seg in cl.Segments.Values)
            {
                AddAOIPoints(seg.getSubsegment(f, F), aoie, halfWidth);
            }
        }
        /// <summary>
        /// Builds an interleaved strip with the positive offset first. For 2 nodes, coords is
        /// L0,R0,L1,R1, which fills the 4 slots.
        /// </summary>
        private void AddAOIPoints(Point[] nodes, AOIElement aoie, double halfWidth)
        {
            if(nodes==null || 0==nodes.Length)
            {
                return;
            }
            Point[] left = VectorCalc.getParallel(nodes, halfWidth);
            Point[] right = VectorCalc.getParallel(nodes, -halfWidth);

            Point[] coords = new Point[nodes.Length * 2];
            for (int i = 0; i < left.Length * 2; i += 2)
            {
                coords[i] = left[i / 2];
                coords[i + 1] = right[i / 2];
            }
            aoie.AOIWorldPoints.Add(coords);
        }

        #endregion

        #region paintComponents

        /// <summary>
        /// A status below 2 draws in yellow; 2 or above draws in red. The fill uses the same hue at
        /// 0.45 opacity.
        /// </summary>
        private Brush getPenBrush()
        {
            if (Issue.Status < 2)
            {
                return Brushes.Yellow;
            }
            return Brushes.Red;
        }
        private Brush getFillBrush()
        {
            return new SolidColorBrush(Issue.Status >= 2 ? Colors.Red : Colors.Yellow) { Opacity = 0.45 };
        }

        #endregion
    }
    /// <summary>
    /// An area between Min and Max, holding one world strip per sub-segment and a parallel list of
    /// vertex buffers.
    /// </summary>
    public class AOIElement
    {
        public List<VertexBuffer> vertices { get; set; }

        public Point Min, Max;
        public bool isCritical, isBackground;
        public List<Point[]> AOIWorldPoints = new List<Point[]>();
        public AOIElement(Point m, Point M)
        {
            Min = m;
            Max = M;
        }

        /// <summary>
        /// A new area that starts at one point.
        /// </summary>
        public AOIElement(Point m) : this(m, m)
        {
        }

        /// <summary>
        /// A strip of n points yields n-2 triangles, so 6 points give 4. The method returns 0 for
        /// an index out of range or a strip of fewer than 3 points.
        /// </summary>
        internal int nbTriangles(int i)
        {
            if (i < AOIWorldPoints.Count && 3 <= AOIWorldPoints[i].Length)
            {
                return AOIWorldPoints[i].Length - 2;
            }
            return 0;
        }
    }
}
