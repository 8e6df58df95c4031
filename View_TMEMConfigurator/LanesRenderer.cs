/*
 * Turns each lane's calculated geometry into line and text primitives for the render control:
 * border lines offset half the lane width to either side, two direction arrows per segment, a name
 * label and optional distance markers. Update() walks tisf.Lanes under a lock and builds only
 * lanes for which hasObject is false. Update(ls) passes the built lines and strings to
 * RenderControl and then records the lane in LineObjects and StringObjects. Geometry comes from
 * the CalculatedLaneCache singleton, which is reset per lane on invalidation and with a null lane
 * on dispose or when TISFSettings changes. Property-change events are traced back to the owning
 * lane, which is then invalidated.
 */
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Vector = System.Windows.Vector;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class LanesRenderer : RenderControlBase, ICalculatedLane
    {
        public LanesRenderer(IMDXRenderer master) : base(master) { }

        protected override void Dispose(bool disposing)
        {
            // The disposedValue check keeps a repeated Dispose from resetting the shared cache
            // again, and the reset with a null lane happens only when managed resources are being
            // released.
            if (disposedValue) return;
            if (disposing)
            {
                CalculatedLaneCache.Instance.ResetCalculatedLane(null);
            }
            base.Dispose(disposing);
        }

        public override void Update()
        {
            // Locks the lane dictionary while enumerating it and skips lanes that hasObject
            // already reports, so existing lanes are not rebuilt.
            if (tisf == null) return;
            lock (tisf.Lanes)
            {
                foreach (LaneSettings ls in tisf.Lanes.Values)
                    if (!hasObject(ls)) Update(ls);
            }
        }

        protected override void InvalidateSafe(object o)
        {
            // With no TISF or no zone dictionary, this returns before the base invalidation, so
            // nothing is invalidated at all.
            if (tisf?.Zones == null) return;
            base.InvalidateSafe(o);
            if (o is LaneSettings ls)
            {
                // Clears this lane's cached geometry, then invalidates every zone whose Lane
                // equals the lane key through the ZoneSettings render control, if one is
                // registered.
                ResetCalculatedLane(ls);
                RenderControl zreg = this.RenderControl.GetRenderControl(typeof(ZoneSettings));
                if (zreg != null)
                    foreach (ZoneSettings zs in tisf.Zones.Values)
                        if (zs.Lane == ls.Key)
                            zreg.Invalidate(zs);
            }
        }

        public void Update(LaneSettings ls)
        {
            CalculatedLane cl = getCalculatedLane(ls);
            // With no cached lane or no segments, the method returns before anything is drawn or
            // registered.
            if (cl == null || cl.Segments.Count == 0) return;
            List<Line2D> l2Ds = new List<Line2D>();
            List<String2D> s2Ds = new List<String2D>();

            Color color = RenderControl.GetItemColor(ls);

            // Each border sits w from the centre line; for example, a width of 4 puts the borders
            // 2 units to either side.
            double w = ((double)ls.Width) / 2;

            foreach (CalculatedSegment cs in cl.Segments.Values)
            {
                // Offsets the first point along its normal to seed the left (minus) and right
                // (plus) border start points.
                Vector pBefore = VectorCalc.getNormalOnSegment(0, cs.points) * w;
                PointF nextL = PointCalc.getPointF(cs.points[0] - pBefore);
                PointF nextR = PointCalc.getPointF(cs.points[0] + pBefore);
                for (int i = 1; i < cs.points.Length; i++)
                {
                    Vector lotPoint = VectorCalc.getNormalOnSegment(i, cs.points);
                    // Divides the offset by |sin| of the angle between tangent and normal, a
                    // miter-style lengthening at bends; the clamp at 0.33 limits it to about 3 w,
                    // so w=2 gives at most about 6.06.
                    double intersectionAngle = Math.Abs(Math.Sin(new Angle(Vector.AngleBetween(VectorCalc.getTangentOnSegment(i, cs.points), lotPoint)).Rad));
                    if (intersectionAngle < 0.33) intersectionAngle = 0.33;
                    lotPoint *= w / intersectionAngle;
                    // Each side is built only when its flag is set, and nextL/nextR carry the
                    // previous border point so consecutive lines join.
                    if (ls.ShowLeftBorder)
                    {
                        PointF nextPoint = PointCalc.getPointF(cs.points[i] - lotPoint);
                        Line2D l2dA = new Line2D(LineTypes.Lane, nextL, nextPoint, color);
                        l2Ds.Add(l2dA);
                        nextL = nextPoint;
                    }
                    if (ls.ShowRightBorder)
                    {
                        PointF nextPoint = PointCalc.getPointF(cs.points[i] + lotPoint);
                        Line2D l2dB = new Line2D(LineTypes.Lane, nextR, nextPoint, color);
                        l2Ds.Add(l2dB);
                        nextR = nextPoint;
                    }
                    pBefore = lotPoint;
                }
                // Arrow half-length is twice the width, capped at one eighth of the segment
                // length; for example, width 3 on a 40-long segment gives min(6, 5)=5.
                double arrowLength = 2*ls.Width;
                if (arrowLength > cs.Length / 8) arrowLength = cs.Length / 8;
                double from = cs.Length/4, to;
                // Lanes running both ways get arrows at both ends; otherwise DirectionReversed XOR
                // Swapped picks the start arrow, so a reversed lane on a swapped segment points to
                // the end again.
                ArrowLineTypes alty = ls.TrafficDirectionType == LaneSettings.LaneTrafficDirectionType.BothDirections ? ArrowLineTypes.BothEndArrows : ls.DirectionReversed ^ cs.Swapped ? ArrowLineTypes.StartOnlyArrow : ArrowLineTypes.EndOnlyArrow;
                // Arrows are centred at one quarter and, after from*=3, three quarters of the
                // segment; a length of 40 with half-length 5 gives the spans 5..15 and 25..35.
                Line2D.AddLine2D(cs.points.getSubsegment(from - arrowLength, from + arrowLength), LineTypes.Lane, alty, color, 2.5f, l2Ds);
                from *= 3;
                Line2D.AddLine2D(cs.points.getSubsegment(from - arrowLength, from + arrowLength), LineTypes.Lane, alty, color, 2.5f, l2Ds);
            }
            CalculatedSegment first = cl.Segments[0];
            Vector v = VectorCalc.getNormalOnSegment(0, first.points) * (w * 1.1);
            // The name label goes beside the start of the segment at [0], pushed 1.1 times the
            // half width along the minus-normal side, just beyond the left border.
            String2D s2D = new String2D(LineTypes.Lane, PointCalc.getPointF(first.points[0] - v), ls.HMIName, color);
            s2Ds.Add(s2D);
            // Distance markers are added only when enabled and the spacing is above 10.
            if (Settings.DistanceStringDrawingActive && Settings.DistanceStringDrawingSpace > 10) UpdateDistanceStrings(ls, s2Ds, l2Ds);
            RenderControl.UpdateLines(ls, l2Ds);
            RenderControl.UpdateStrings(ls, s2Ds);
            lock (LineObjects)
            {
                LineObjects.Add(ls);
            }
            lock (StringObjects)
            {
                StringObjects.Add(ls);
            }
        }

        /// <summary>
        /// Adds a perpendicular tick, and optionally a distance label, every spacing units measured
        /// along the lane's offsets, trying each distance on every segment.
        /// </summary>
        private void UpdateDistanceStrings(LaneSettings ls, List<String2D> stringList, List<Line2D> lineList)
        {
            CalculatedLane cl = getCalculatedLane(ls);
            if (cl == null) return;

            // maxLaneEnd is the largest start or end offset of any segment, used as the lane's
            // overall length.
            float maxLaneEnd = 0;
            foreach (CalculatedSegment cs in cl.Segments.Values)
            {
                if (cs.OffsetS > maxLaneEnd) maxLaneEnd = (float)cs.OffsetS;
                if (cs.OffsetE > maxLaneEnd) maxLaneEnd = (float)cs.OffsetE;
            }
            var spacing = Settings.DistanceStringDrawingSpace; // lane distance marker spacing in "m"
            // Rounds the marker count up: an end of 95 with spacing 20 gives floor(0.999+4.75)=5,
            // so 0..100 is tried, and a whole ratio such as 5.0 stays at 5.
            var maxdistance = (int)Math.Floor(0.999 + maxLaneEnd / spacing); // used in all generated segments
            var needsUnit = ls.ShowLeftDistance || ls.ShowRightDistance;
            foreach (CalculatedSegment seg in cl.Segments.Values)
            {
                for (int s = 0; s <= maxdistance; s++)
                {
                    double distance = s * spacing;

                    // Skips distances past the end plus a quarter width; with end 95, width 8 and
                    // spacing 20, the distance 100 exceeds 97 and is skipped.
                    if (distance > (maxLaneEnd + ls.Width / 4)) continue; 

                    // A marker is drawn only where getPositionAt returns true for this segment,
                    // yielding the centre point and normal.
                    if (seg.getPositionAt(distance, out System.Windows.Point middle, out Vector normal)) {

                        normal *= ls.Width / 2;  // make a perpendicular marker
                        PointF splP = PointCalc.getPointF(middle - normal);
                        PointF splN = PointCalc.getPointF(middle + normal);

                        Line2D moveLine = new Line2D(LineTypes.Lane, ArrowLineTypes.NoArrows, Settings.LaneColor, 0.75F, splP, splN); // make the marker line
                        lineList.Add(moveLine);
                        if (needsUnit)
                        {
                            // The label sits on the left end of the tick when ShowLeftDistance is
                            // set, otherwise on the right, and shows the converted distance
                            // followed by the unit text.
                            String2D moveText = new String2D(LineTypes.Lane, ls.ShowLeftDistance ? splP : splN,
                                HMIUnitConverter.distanceConverter.ConvertToString(distance) + HMIUnitConverter.distanceConverter.UnitText,
                                Settings.LaneColor); // make a label for the into which side the string goes
                            stringList.Add(moveText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This wrapper and getCalculatedLane delegate to the singleton cache, so every caller
        /// shares the same calculated lanes.
        /// </summary>
        public void ResetCalculatedLane(LaneSettings ls)
        {
            CalculatedLaneCache.Instance.ResetCalculatedLane(ls);
        }

        public CalculatedLane getCalculatedLane(LaneSettings ls)
        {
            return CalculatedLaneCache.Instance.getCalculatedLane(ls);
        }

        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A TISFSettings change resets the cache with a null lane and invalidates nothing else
            // here.
            if (e.IsProperty("Settings", "TISFSettings"))
            {
                ResetCalculatedLane(null);
            }
            else if (sender is TMEMConfiguratorSettings || sender is LaneSettings || sender is ObservableDictionary<int, TISF.MeasureZoneSettings> || sender is ObservableList<LanePoint> || sender is ObservableList<LaneSegment>
                || sender is StatisticsSettings || sender is ZoneSettings || sender is MeasureZoneSettings)
            {
                LaneSettings ls = null;
                if (sender is TMEMConfiguratorSettings)
                {
                    // Only these colour and distance-marker settings invalidate all lanes and the
                    // control; any other configurator property change returns without action.
                    if ("MLineColorStatistics" == e.PropertyName || "MLineColorStopbar" == e.PropertyName ||
                        "DistanceStringDrawingActive" == e.PropertyName || "DistanceStringDrawingSpace" == e.PropertyName ||
                        "LaneColor" == e.PropertyName || "MLineColorAdvanced" == e.PropertyName || "MLineColorCombi" == e.PropertyName)
                    {
                        if (tisf != null)
                            foreach (LaneSettings tls in tisf.Lanes.Values)
                                Invalidate(tls);
                        RenderControl.Invalidate();
                    }
                    return;
                }
                else if (sender is LaneSettings)
                {
                    ls = sender as LaneSettings;
                }
                else if (sender is ObservableDictionary<int, TISF.MeasureZoneSettings>)
                {
                    // Collections arrive as the sender, so the owning lane is found by comparing
                    // the sender with each lane's MeasureZones by Equals; the Nodes and Segments
                    // branches below work the same way.
                    foreach (LaneSettings tls in tisf.Lanes.Values)
                        if (((object) sender).Equals(tls.MeasureZones))
                        {
                            ls = tls;
                            break;
                        }
                }
                else if (sender is ObservableList<LanePoint>)
                {
                    foreach (LaneSettings tls in tisf.Lanes.Values)
                        if (((object) sender).Equals(tls.Nodes))
                        {
                            ls = tls;
                            break;
                        }
                }
                else if (sender is ObservableList<LaneSegment>)
                {
                    foreach (LaneSettings tls in tisf.Lanes.Values)
                        if (((object) sender).Equals(tls.Segments))
                        {
                            ls = tls;
                            break;
                        }
                }
                else if (sender is StatisticsSettings ss) ls = tisf.getReferenceLane(ss);
                else if (sender is ZoneSettings zs) ls = tisf.getReferenceLane(zs);
                else if (sender is MeasureZoneSettings)
                {
                    foreach (LaneSettings tls in tisf.Lanes.Values)
                    {
                        // The inner break leaves only the zone loop, so the outer loop checks ls
                        // to stop searching.
                        foreach (TISF.MeasureZoneSettings mzs in tls.MeasureZones.Values)
                            if (((object) sender).Equals(mzs))
                            {
                                ls = tls;
                                break;
                            }
                        if (ls != null) break;
                    }
                }

                // When no owning lane is found, nothing is invalidated.
                if (ls != null)
                {
                    Invalidate(ls);
                    RenderControl.Invalidate();
                }
            }
        }
    }
}
