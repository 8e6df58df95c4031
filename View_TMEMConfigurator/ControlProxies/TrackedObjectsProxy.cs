/*
 * Manages drawn overlays: trajectory dots per sensor, angle and distance histograms (raw and
 * filtered), a polar histogram and four near/far marker dots. Callers push data through the set
 * and reset methods of TrackedObjectsProxy, which only store world positions or histogram
 * dictionaries in drawables it owns. UpdateControls then converts the stored world points to
 * screen points through TMEMControl.WorldToScreen, so dots and markers follow view changes, while
 * the histograms draw at fixed pixel positions and are not reprojected. SensorTrajectoryDrawable
 * keeps world points and screen dots paired by index, and the histogram classes render their
 * dictionaries through GDI+ only.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Plain data holder for one tracked object: sensor and lane keys, world pose, match values
    /// against a lane and raw object fields; nothing in this class computes them.
    /// </summary>
    public class TrackedObject
    {
        public int SensorKey { get; set; }
        /// <summary>
        /// -1 marks an object that has no lane assigned.
        /// </summary>
        public int LaneKey { get; set; } = -1;

        public Point WorldPosition { get; set; }
        public Vector WorldDirection { get; set; }

        public Basic.Angle180180 DiffAngle { get; set; }
        public float Distance { get; set; }
        public bool IsOnLane { get; set; }

        public float ObjectNumber { get; set; }

        public int ObjectID { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Length { get; set; }
        public float SpeedX { get; set; }
        public float SpeedY { get; set; }
    }

    /// <summary>
    /// Holds the trajectory dots, histograms and the near and far marker dots, and reprojects world
    /// positions to screen positions on each update.
    /// </summary>
    public class TrackedObjectsProxy : BaseProxy
    {
        /// <summary>
        /// World coordinates of the four marker dots; UpdateControls projects them to screen on
        /// each update, and new Point() is the world origin, not a hidden state.
        /// </summary>
        private Point farPositionActual = new Point();
        private Point nearPositionActual = new Point();
        private Point farPositionPlan = new Point();
        private Point nearPositionPlan = new Point();

        /// <summary>
        /// Each proxy below wraps exactly one of the drawables declared further down, pairing is
        /// done in the constructor.
        /// </summary>
        private SmartFrame.Generic.ControlProxies.DrawableProxy histogramProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy filteredHistogramProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy filteredDistanceHistogramDrawableProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy distanceHistogramProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy circleHistogramProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy farPositionActualProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy nearPositonActualProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy farPositionPlanProxy;
        private SmartFrame.Generic.ControlProxies.DrawableProxy nearPositonPlanProxy;

        /// <summary>
        /// Keyed by sensor key; UpdateControls only reprojects entries whose key is also present in
        /// TISF.Sensors.
        /// </summary>
        private Dictionary<int, SensorTrajectoryDrawable> trajectoryDrawables = new Dictionary<int, SensorTrajectoryDrawable>();
        private Dictionary<int, SmartFrame.Generic.ControlProxies.DrawableProxy> trajectoryProxys = new Dictionary<int, DrawableProxy>();
        
        /// <summary>
        /// The second argument is the key-per-label divisor: angle histograms use 10 (keys
        /// presumably in tenth units), distance histograms use 1. The filtered variants are drawn
        /// 250 px lower.
        /// </summary>
        private HistogramDrawable histogramDrawable = new HistogramDrawable(new System.Drawing.Point(0, 0), 10);
        private HistogramDrawable distanceHistogramDrawable = new HistogramDrawable(new System.Drawing.Point(0, 0), 1);
        private HistogramDrawable filteredHistogramDrawable = new HistogramDrawable(new System.Drawing.Point(0, 250), 10);
        private HistogramDrawable filteredDistanceHistogramDrawable = new HistogramDrawable(new System.Drawing.Point(0, 250), 1);
        /// <summary>
        /// Polar histogram with its own fixed placement at (0,300), so it needs no offset argument
        /// here.
        /// </summary>
        private CircelHistogram circleHistogramDrawable = new CircelHistogram();
        
        /// <summary>
        /// Marker colors: red far actual, blue near actual, cyan far plan, pale violet red near
        /// plan; their (0,0) start position is overwritten by the first UpdateControls.
        /// </summary>
        private SmartFrame.Generic.ControlProxies.SimpleDot farPositionActualDrawable = new SmartFrame.Generic.ControlProxies.SimpleDot(7, Brushes.Red, new Point(0, 0));
        private SmartFrame.Generic.ControlProxies.SimpleDot nearPositionActualDrawable = new SmartFrame.Generic.ControlProxies.SimpleDot(7, Brushes.Blue, new Point(0, 0));
        private SmartFrame.Generic.ControlProxies.SimpleDot farPositionPlanDrawable = new SmartFrame.Generic.ControlProxies.SimpleDot(7, Brushes.Cyan, new Point(0, 0));
        private SmartFrame.Generic.ControlProxies.SimpleDot nearPositionPlanDrawable = new SmartFrame.Generic.ControlProxies.SimpleDot(7, Brushes.PaleVioletRed, new Point(0, 0));

        /// <summary>
        /// Wraps all nine drawables in DrawableProxy instances; the drawables themselves are
        /// created by the field initializers, which run before this body.
        /// </summary>
        public TrackedObjectsProxy(MDXTMEMControl master) : base(master)
        {
            this.histogramProxy = new DrawableProxy(histogramDrawable);
            this.distanceHistogramProxy = new DrawableProxy(distanceHistogramDrawable);
            this.filteredHistogramProxy = new DrawableProxy(filteredHistogramDrawable);
            this.filteredDistanceHistogramDrawableProxy = new DrawableProxy(filteredDistanceHistogramDrawable);
            this.circleHistogramProxy = new DrawableProxy(circleHistogramDrawable);
            this.farPositionActualProxy = new DrawableProxy(farPositionActualDrawable);
            this.nearPositonActualProxy = new DrawableProxy(nearPositionActualDrawable);
            this.farPositionPlanProxy = new DrawableProxy(farPositionPlanDrawable);
            this.nearPositonPlanProxy = new DrawableProxy(nearPositionPlanDrawable);            
        }

        public void addPoint(TrackedObject trackedObject)
        {
            //Nothing to do...
        }

        /// <summary>
        /// Forwards each object in list order to addPoint; a null list throws in the foreach.
        /// </summary>
        public void addPoints(List<TrackedObject> trackedObjects)
        {
            foreach (TrackedObject t in trackedObjects)
            {
                addPoint(t);
            }
        }

        /// <summary>
        /// Clears trajectories, all histograms and the actual markers; the plan markers are kept.
        /// </summary>
        public void reset()
        {
            // Clears dots only; the sensor entries stay in trajectoryDrawables, so later updates
            // still visit them.
            resetPoints();

            // A null Histogram makes each draw method return at once, so these charts vanish on
            // the next repaint.
            histogramDrawable.Histogram = null;
            distanceHistogramDrawable.Histogram = null;
            filteredHistogramDrawable.Histogram = null;
            filteredDistanceHistogramDrawable.Histogram = null;
            circleHistogramDrawable.Histogram = null;

            // The actual markers are not hidden: they move to wherever the world origin projects
            // on the next update.
            this.farPositionActual = new Point();
            this.nearPositionActual = new Point();
        }

        public void resetPoints()
        {
            // Each trajectory clears its world and screen lists together, keeping them
            // index-aligned.
            foreach (SensorTrajectoryDrawable sensorTrajectoryDrawable in this.trajectoryDrawables.Values)
            {
                sensorTrajectoryDrawable.clearPoints();
            }
        }

        public void setHistogram(Dictionary<int, int> histogram)
        {
            if (this.histogramDrawable != null)
            {
                // The drawable keeps the caller's dictionary reference, so later changes to that
                // dictionary show on the next draw.
                this.histogramDrawable.Histogram = histogram;
            }
        }

        public void setCircleHistogram(Dictionary<int, int> histogram)
        {
            if (this.circleHistogramDrawable != null)
            {
                this.circleHistogramDrawable.Histogram = histogram;
            }
        }

        public void setDistanceHistogram(Dictionary<int, int> histogram)
        {
            if (this.distanceHistogramDrawable != null)
            {
                this.distanceHistogramDrawable.Histogram = histogram;
            }
        }

        /// <summary>
        /// Either argument may be null, which hides only that filtered chart.
        /// </summary>
        public void setFilteredHistograms(Dictionary<int, int> angleHistogram, Dictionary<int, int> distanceHistogram)
        {
            if (this.filteredHistogramDrawable != null)
            {
                this.filteredHistogramDrawable.Histogram = angleHistogram;
            }

            if (this.filteredDistanceHistogramDrawable != null)
            {
                this.filteredDistanceHistogramDrawable.Histogram = distanceHistogram;
            }
        }

        /// <summary>
        /// Stores world coordinates only; the dots move on screen at the next UpdateControls.
        /// </summary>
        public void setNearAndFarPositionActual(Point near, Point far)
        {
            this.nearPositionActual = near;
            this.farPositionActual = far;
        }

        public void setNearAndFarPositionPlan(Point near, Point far)
        {
            this.nearPositionPlan = near;
            this.farPositionPlan = far;
        }

        protected override void UpdateControls()
        {
            // Without sensor settings no reprojection happens, so dots and markers keep their last
            // screen positions.
            if (TMEMControl?.Settings?.TISF?.Sensors == null)
            {
                return;
            }
            
            // Trajectories of sensors missing from the settings are skipped and keep stale screen
            // positions.
            foreach (Int32 sensorkey in trajectoryDrawables.Keys)
            {
                if (this.TMEMControl.Settings.TISF.Sensors.ContainsKey(sensorkey))
                {
                    SensorTrajectoryDrawable trajectoryDrawable = trajectoryDrawables[sensorkey];

                    // If the two lists ever differ in length, the whole update is abandoned,
                    // including the marker repositioning below.
                    if (trajectoryDrawable.orgPositions.Count != trajectoryDrawable.dotList.Count)
                    {
                        return;
                    }

                    for (Int32 i = 0; i < trajectoryDrawable.orgPositions.Count; i++)
                    {
                        // Dot i is always placed from world point i, which is why both lists must
                        // stay aligned.
                        trajectoryDrawable.dotList[i].Position = TMEMControl.WorldToScreen(trajectoryDrawable.orgPositions[i]);
                    }
                }
            }

            // Markers are reprojected from their stored world positions every update, so pan or
            // zoom changes move them too.
            this.farPositionActualDrawable.Position = TMEMControl.WorldToScreen(this.farPositionActual);
            this.nearPositionActualDrawable.Position = TMEMControl.WorldToScreen(this.nearPositionActual);
            this.farPositionPlanDrawable.Position = TMEMControl.WorldToScreen(this.farPositionPlan);
            this.nearPositionPlanDrawable.Position = TMEMControl.WorldToScreen(this.nearPositionPlan);
        }
    }

    /// <summary>
    /// Trajectory of dots for one sensor. orgPositions holds world coordinates and dotList the
    /// matching screen dots; both lists must stay index-aligned.
    /// </summary>
    public class SensorTrajectoryDrawable : IDrawable, IDrawingDrawable
    {
        /// <summary>
        /// Compared against Vector.Length in world units in addDot.
        /// </summary>
        private Int32 minDistance = 5;

        /// <summary>
        /// Screen-space dots, drawn in insertion order by both draw overloads.
        /// </summary>
        public List<SmartFrame.Generic.ControlProxies.SimpleDot> dotList = new List<SmartFrame.Generic.ControlProxies.SimpleDot>();
        /// <summary>
        /// World-space points, the source UpdateControls projects into dotList.
        /// </summary>
        public List<Point> orgPositions = new List<Point>();

        public void addDot(Point position, System.Drawing.Brush brush)
        {
            // Any new point closer than 5 world units to an existing point is dropped, which thins
            // out dense tracks. Each add costs O(n).
            foreach (Point orgPosition in orgPositions)
            {
                // Example: with (0,0) stored, (3,4) has length 5 and is kept, while (3,3) has
                // length about 4.24 and is dropped.
                if ((position - orgPosition).Length < minDistance)
                {
                    return;
                }
            }

            // The dot first takes the world coordinates as its screen position; the next
            // UpdateControls corrects it.
            SmartFrame.Generic.ControlProxies.SimpleDot simpleDot = new SmartFrame.Generic.ControlProxies.SimpleDot(2, brush, new System.Windows.Point(position.X, position.Y));

            // Both lists grow together so index i in each refers to the same point.
            orgPositions.Add(position);
            dotList.Add(simpleDot);
        }

        public void clearPoints()
        {
            dotList.Clear();
            orgPositions.Clear();
        }

        /// <summary>
        /// WPF overload: draws every dot in list order.
        /// </summary>
        public void draw(System.Windows.Media.DrawingContext dc)
        {
            foreach (SmartFrame.Generic.ControlProxies.SimpleDot simpleDot in dotList)
            {
                simpleDot.draw(dc);
            }
        }

        /// <summary>
        /// GDI+ overload: draws every dot in list order.
        /// </summary>
        public void draw(System.Drawing.Graphics graphics)
        {
            foreach (SmartFrame.Generic.ControlProxies.SimpleDot simpleDot in dotList)
            {
                simpleDot.draw(graphics);
            }
        }
    }

    /// <summary>
    /// Bar chart drawn into a 1000x200 area starting at Offset, with a 20 px label strip below.
    /// Bars follow the dictionary's enumeration order, not the sorted key order.
    /// </summary>
    public class HistogramDrawable : IDrawable, IDrawingDrawable
    {
        /// <summary>
        /// Maps a key to its count; null or empty means nothing is drawn.
        /// </summary>
        public Dictionary<Int32, Int32> Histogram { get; set; }
        public System.Drawing.Point Offset { get; set; }
        /// <summary>
        /// Keys are divided by this only for the three axis labels and the tick spacing, never for
        /// bar positions.
        /// </summary>
        public Int32 ValueScale { get; set; }

        public HistogramDrawable(System.Drawing.Point offset, Int32 valueScale)
        {
            Offset = offset;
            // Non-positive scales are clamped to 1 to avoid dividing by zero in the labels.
            ValueScale = (valueScale > 0) ? valueScale : 1;
        }

        public void draw(System.Windows.Media.DrawingContext dc)
        {
            //nop...
        }

        public void draw(System.Drawing.Graphics graphics)
        {
            // An empty or null histogram draws nothing, not even the black background.
            if (Histogram == null || Histogram.Count == 0)
            {
                return;
            }

            System.Drawing.Size size = new System.Drawing.Size(1000, 200);

            // Starts at 0, so negative counts never raise the peak and leave a peak of 0.
            Int32 max = 0;

            foreach (Int32 x in Histogram.Keys)
            {
                max = System.Math.Max(Histogram[x], max);
            }

            // Example: 200 entries give bars 5 px wide.
            float barWidth = (float)size.Width / (float)Histogram.Count;

            // The pen width equals the bar width, so each bar is drawn as one thick vertical line.
            System.Drawing.Pen barPen = new System.Drawing.Pen(Brushes.Red, barWidth);
            // Background covers the chart and the 20 px label strip, hiding anything drawn beneath
            // it first.
            graphics.FillRectangle(System.Drawing.Brushes.Black, Offset.X, Offset.Y, size.Width, size.Height + 20);

            // White baseline along the bottom edge of the 200 px chart area.
            graphics.DrawLine(System.Drawing.Pens.White, new System.Drawing.Point(Offset.X, Offset.Y + size.Height), new System.Drawing.Point(Offset.X + size.Width, Offset.Y + size.Height));

            // Example: 200 entries with a scale of 10 give a tick every 20th bar.
            Int32 markerSpace = System.Math.Max(1, Histogram.Count / ValueScale);
            // Ticks are 10 px tall and start at the first bar, left edge of the chart.
            for (Int32 x = 0; x < Histogram.Count; x += markerSpace)
            {
                graphics.DrawLine(System.Drawing.Pens.White, new System.Drawing.Point(Offset.X + (Int32)(x * barWidth), Offset.Y + size.Height), new System.Drawing.Point(Offset.X + (Int32)(x * barWidth), Offset.Y + size.Height + 10));
            }

            // Labels divide the keys with integer division, so -45 with a scale of 10 shows as -4.
            Int32 minDegrees = Histogram.Keys.Min() / ValueScale;
            graphics.DrawString(minDegrees.ToString(), EMCONSTS.PROXY_FONT_DEFAULT, EMCONSTS.PROXY_TEXT_BRUSH_DEFAULT, new System.Drawing.PointF(Offset.X + 3, Offset.Y + size.Height + 3));

            // Example: keys from -45 to 100 with a scale of 10 give (55 / 2) / 10 = 27 / 10 = 2.
            Int32 middleDegrees = ((Histogram.Keys.Max() + Histogram.Keys.Min()) / 2) / ValueScale;
            String sMiddleDegrees = middleDegrees.ToString();
            System.Drawing.SizeF markerSize = graphics.MeasureString(sMiddleDegrees, EMCONSTS.PROXY_FONT_DEFAULT);
            graphics.DrawString(sMiddleDegrees, EMCONSTS.PROXY_FONT_DEFAULT, EMCONSTS.PROXY_TEXT_BRUSH_DEFAULT, new System.Drawing.PointF(Offset.X + (size.Width / 2) - (markerSize.Width / 2), Offset.Y + size.Height + 3));

            // Right-aligned so the label ends at the chart's right edge.
            Int32 maxDegrees = Histogram.Keys.Max() / ValueScale;
            String sMaxDegrees = maxDegrees.ToString();
            markerSize = graphics.MeasureString(sMaxDegrees, EMCONSTS.PROXY_FONT_DEFAULT);
            graphics.DrawString(sMaxDegrees, EMCONSTS.PROXY_FONT_DEFAULT, EMCONSTS.PROXY_TEXT_BRUSH_DEFAULT, new System.Drawing.PointF(Offset.X + size.Width - markerSize.Width, Offset.Y + size.Height + 3));

            Double heightScale = 1;
            // When every count is zero, the scale stays 1 and all bars have zero height.
            if (max != 0)
            {
                // Example: a peak of 50 gives 4 px per count, so the peak bar reaches the top.
                heightScale = (float)size.Height / (float)max;
            }

            Int32 i = 0;

            // i counts bars in enumeration order and sets the x position; the key x only selects
            // the count.
            foreach (Int32 x in Histogram.Keys)
            {
                Int32 value = Histogram[x];
                // Bars grow upward from the baseline because screen y decreases going up.
                graphics.DrawLine(barPen, new System.Drawing.Point(Offset.X + (Int32)(i * barWidth), Offset.Y + size.Height), new System.Drawing.Point(Offset.X + (Int32)(i * barWidth), Offset.Y + size.Height - (Int32)(value * heightScale)));
                i++;
            }
            
            // Peak count shown at the top-left corner of the chart.
            graphics.DrawString("Peak: " + max, EMCONSTS.PROXY_FONT_DEFAULT, EMCONSTS.PROXY_TEXT_BRUSH_DEFAULT, new System.Drawing.PointF(Offset.X + 3, Offset.Y + 3));
        }
    }

    /// <summary>
    /// Polar histogram in a 400 px square at (0,300). Each key is a rotation in degrees, clockwise
    /// from straight up, and the ray length is its count.
    /// </summary>
    public class CircelHistogram : IDrawable, IDrawingDrawable
    {
        public Dictionary<Int32, Int32> Histogram { get; set; }

        /// <summary>
        /// Fixed top-left corner; with r = 200 the circle spans 400 px square from here.
        /// </summary>
        private System.Drawing.Point offset = new System.Drawing.Point(0, 300);

        public void draw(System.Windows.Media.DrawingContext dc)
        {
            //nop...
        }

        public void draw(System.Drawing.Graphics graphics)
        {
            if (Histogram == null || Histogram.Count == 0)
            {
                return;
            }

            Int32 r = 200;
            // Circle centre, (200,500) with the fixed offset; every ray starts here.
            System.Drawing.Point zero = new System.Drawing.Point(offset.X + r, offset.Y + r);
            Int32 max = 0;

            // Starts at 0, so an all-zero or all-negative histogram reports a peak of 0.
            foreach (Int32 x in Histogram.Values)
            {
                max = Math.Max(x, max);
            }

            // Black square clears the area, then a white circle marks the maximum ray length.
            graphics.FillRectangle(System.Drawing.Brushes.Black, offset.X, offset.Y, r * 2, r * 2);
            graphics.DrawEllipse(System.Drawing.Pens.White, offset.X, offset.Y, r * 2, r * 2);
            graphics.DrawString("Peak: " + max, EMCONSTS.PROXY_FONT_DEFAULT, EMCONSTS.PROXY_TEXT_BRUSH_DEFAULT, new System.Drawing.PointF(offset.X + 3, offset.Y + 3));
            
            Double heightScale = 1;

            // Counts are only scaled down when the peak exceeds the 200 px radius, so small peaks
            // are not stretched. Example: a peak of 400 gives a scale of 0.5.
            if (max > r)
            {
                heightScale = (float)r / (float)max;
            }
            
            foreach (Int32 x in Histogram.Keys)
            {
                Int32 value = Histogram[x];
                // Ray first points straight up from the centre with a length of the scaled count.
                Point end = new Point(zero.X, zero.Y - (Int32)(value * heightScale));
                // Example: key 90 and count 100 rotate the end (200,400) about (200,500) to
                // (300,500), pointing right.
                System.Windows.Media.RotateTransform transform = new System.Windows.Media.RotateTransform(x, zero.X, zero.Y);
                end = transform.Transform(end);
                // End coordinates are truncated to int because GDI+ takes integer points here.
                graphics.DrawLine(System.Drawing.Pens.Red, zero, new System.Drawing.Point((Int32)end.X, (Int32)end.Y));
            }
        }
    }
}
