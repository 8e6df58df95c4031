/*
 * Turns each zone of the TISF settings into line and text objects and hands them to the render
 * control, keyed by the zone. Update() builds only the zones that have no object yet, and
 * Update(zone) draws the outline, the end caps, crossing-arrow marks along the path and a label
 * under the start corner. Invalidating a zone also invalidates the triggers and statistics placed
 * on it, through their own render controls. Changes to the zone color settings, to a zone, or to a
 * zone's point list invalidate the affected zones. DescriptedZonesRenderer adds to the label the
 * zone index each sensor reports.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Drawing;
using System.Text;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class ZonesRenderer : RenderControlBase
    {
        /// <summary>
        /// Taken from master by a cast and used in Update(zone) to map between world and screen
        /// when placing the label.
        /// </summary>
        readonly IWorldScreen trafo;
        public ZonesRenderer(IMDXRenderer master) : base(master)
        {
            trafo = master as IWorldScreen;
        }

        public override void Update()
        {
            if (tisf != null)
            {
                // Locks the zone dictionary while iterating, and builds only zones that hasObject
                // does not report.
                lock (tisf.Zones)
                {
                    foreach (ZoneSettings zs in tisf.Zones.Values)
                    {
                        if (!hasObject(zs))
                            Update(zs);
                    }
                }
            }
        }

        protected override void InvalidateSafe(object o)
        {
            base.InvalidateSafe(o);
            // Triggers and statistics are drawn on their zone's geometry, so those on the same
            // MeasLine must be rebuilt along with the zone.
            if (o is ZoneSettings ms)
            {
                var rc = this.RenderControl.GetRenderControl(typeof(TriggerSettings));
                if (rc != null)
                {
                    foreach (var ts in tisf.Trigger.Values)
                    {
                        if (ts.MeasLine == ms.Key)
                            rc.Invalidate(ts);
                    }
                }
                rc = this.RenderControl.GetRenderControl(typeof(StatisticsSettings));
                if (rc != null)
                {
                    foreach (var sts in tisf.Statistics.Values)
                    {
                        if (sts.MeasLine == ms.Key)
                            rc.Invalidate(sts);
                    }
                }
            }
        }

        public void Update(ZoneSettings zs)
        {
            List<Line2D> list = new List<Line2D>();
            List<String2D> list2 = new List<String2D>();

            // Half width, so LP and RP are the zone edges on each side of the node path.
            double width = zs.getWidth(tisf)/2.0;

            var P = zs.getNodes(tisf, Settings.TISFConfiguration);
            var LP = VectorCalc.getParallel(P, width);
            var RP = VectorCalc.getParallel(P, -width);

            Color c = zs.getColor(Settings);
            // Zones with a Lane above zero get thicker lines (3 against 2).
            float w = zs.Lane > 0 ? 3f : 2f;

            Line2D.AddLine2D(LP, LineTypes.Loop, ArrowLineTypes.NoArrows, c, w, list);
            Line2D.AddLine2D(RP, LineTypes.Loop, ArrowLineTypes.NoArrows, c, w, list);

            list.Add(new Line2D(LineTypes.Loop, RP[0].getPointF(), LP[0].getPointF(), c) { Width = w });

            int idx = P.Length - 1;
            list.Add(new Line2D(LineTypes.Loop, RP[idx].getPointF(), LP[idx].getPointF(), c) { Width = w });

            var laenge = VectorCalc.getLength(P);
            // Mark half-length l is the larger of length/8 and 4*width, which gives one mark in
            // the middle or two marks at the quarter points.
            var l = Math.Max(laenge / 8.0, 4 * width);
            ArrowLineTypes glt = ArrowLineTypes.Crossing1;
            // Example for one mark: length 40 and half width 1.5 give l = max(5, 6) = 6, under the
            // cap 40/3, so one mark spans 14 to 26.
            if (l > laenge / 8)
            {
                if (l > laenge / 3)
                    l = laenge / 3;
                laenge = laenge / 2;
                Line2D.AddLine2D(VectorCalc.getSubsegment(P, laenge - l, laenge + l), LineTypes.Loop, glt, c, 2.5f, list);
            }
            else
            {
                // Example for two marks: length 80 and half width 1.5 give l = 10, so the marks
                // span 10 to 30 and 50 to 70.
                laenge = laenge / 4;
                Line2D.AddLine2D(VectorCalc.getSubsegment(P, laenge - l, laenge + l), LineTypes.Loop, glt, c, 2.5f, list);
                laenge = laenge * 3;
                Line2D.AddLine2D(VectorCalc.getSubsegment(P, laenge - l, laenge + l), LineTypes.Loop, glt, c, 2.5f, list);
            }


            // World direction of one screen unit along +y from RP[0], normalized, so the label
            // sits 0.3 world units away from the start corner whatever the view rotation.
            Vector vec = trafo.ScreenToWorld(trafo.WorldToScreen(RP[0]) + new Vector(0, 1)) - RP[0];
            vec.Normalize();
            String2D s = new String2D(LineTypes.Loop, (RP[0] + vec * 0.3).getPointF(), getDescription(zs), c, 8);
            list2.Add(s);

            // Lines and strings are stored under the zone key; the zone is then recorded in
            // LineObjects and StringObjects under their locks.
            this.RenderControl.UpdateLines(zs, list);
            this.RenderControl.UpdateStrings(zs, list2);
            lock (LineObjects) { LineObjects.Add(zs); }
            lock (StringObjects) { StringObjects.Add(zs); }
        }

        protected override void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings)
            {
                // Zone colors come from these settings, so a change to any of the five zone color
                // properties rebuilds every zone.
                if (e.PropertyName == "MLineColorStatistics" || e.PropertyName == "MLineColorStopbar" || e.PropertyName == "MLineColorAdvanced" || e.PropertyName == "MLineColorNotAssigned" || e.PropertyName == "MLineColorCombi")
                {
                    foreach (var zs in tisf.Zones.Values)
                    {
                        Invalidate(zs);
                    }
                    this.RenderControl.Invalidate();
                }
            }
            else
            {
                ZoneSettings zs = null;
                if (sender is ZoneSettings)
                {
                    zs = sender as ZoneSettings;
                }
                else if (sender is ObservableList<PointF>)
                {
                    // A point list change is matched to the first zone whose PointList equals the
                    // sender; senders of other types, or lists no zone owns, cause no redraw.
                    foreach (var ts in tisf.Zones.Values)
                    {
                        if (sender.Equals(ts.PointList))
                        {
                            zs = ts;
                            break;
                        }
                    }
                }
                if (zs != null)
                {
                    Invalidate(zs);
                    this.RenderControl.Invalidate();
                }
            }
        }

        /// <summary>
        /// Base label is the zone's HMIName; subclasses may extend it.
        /// </summary>
        protected virtual string getDescription(ZoneSettings zs)
        {
            return zs.HMIName;
        }
    }

    class DescriptedZonesRenderer : ZonesRenderer
    {
        protected MDXTMEMControl TMEMControl
        {
            get
            {
                return this.RenderControl as MDXTMEMControl;
            }
        }


        public DescriptedZonesRenderer(IMDXRenderer master) : base(master) { }


        protected override string getDescription(ZoneSettings zs)
        {
            // Appends each sensor that reports a non-negative index for this zone: sensors 2 and 5
            // with indices 0 and 3 on zone "A" give "A<2[0], 5[3]>". A sensor without data counts
            // as -1, and if no sensor matches, no brackets are added.
            var sb = new StringBuilder(base.getDescription(zs));
            var first = true;
            foreach (var kv in tisf.Sensors)
            {
                int idx=this.TMEMControl.getSensorData(kv.Key)?.getSensorZone(zs.Key)??-1;
                if (0 <= idx)
                {
                    if (first == false)
                        sb.Append(", ");
                    else
                    {
                        sb.Append("<");
                        first = false;
                    }
                    sb.Append(string.Format("{0}[{1}]",kv.Key, idx));
                }
            }
            if (first == false)
                sb.Append(">");

            return sb.ToString();
        }
    }
}
