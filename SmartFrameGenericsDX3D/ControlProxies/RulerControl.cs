/*
 * Draws a measuring ruler for a ScaleRibbon in a DirectX renderer. The ruler is a closed outline
 * band around the ribbon segment, two rows of tick marks along its edges, and a translucent
 * textured quad behind it. On the first draw the control creates three DX3DLine objects and one
 * DX3DPolygon and registers them with the renderer in that order. Later draws fetch them back by
 * index and rebuild their geometry, but only when isDirty is set. UpdateRulerLines derives the
 * band from the ribbon endpoints, clips each edge to the scissor rectangle with CalcOutlinePos,
 * picks a tick spacing from pixels per unit and screen DPI, and passes each edge to CalcScalePos.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Properties;
using SmartFrame.Generic.Util;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace SmartFrame.Generic.ControlProxies
{
    using Util = SmartFrame.Generic.Interfaces.DX3D.Util;

    /// <summary>
    /// A Ruler Control that is visualised in the SmartFrameViewer with lines and boxes and
    /// which is using the IDrawable interface to be drawn.
    /// </summary>
    public class RulerControl : DX3DPrimitive, IDrawable, IDrawingDrawable
    {
        /// <summary>
        /// Length of the whole ribbon segment in units. Dividing the segment's pixel length by it
        /// gives pixels per unit, and SanityChecksOut rejects NaN or infinite values.
        /// </summary>
        public double rulerLengthInUnit = 0;

        /// <summary>
        /// Half-width of the band: each edge sits this far from the ribbon, on opposite sides along
        /// its normal, and tick lengths are 0.3, 0.5 or 0.7 of it.
        /// </summary>
        private float RulerHeight;
        private Pen pen2D;

        /// <summary>
        /// Sets the ruler's direction: 1 runs it from p2 to p1 and 2 from p1 to p2, and
        /// UpdateRulerLines turns 0 into 2.
        /// </summary>
        public int LastHotSpot = 1;

        private ScaleRibbon ScaleRibbon = new ScaleRibbon();
        /// <summary>
        /// Four-vertex textured quad behind the lines. It is created on the first draw as the
        /// fourth renderer object, and its vertices are refilled from the outline corners on dirty
        /// redraws.
        /// </summary>
        private DX3DPolygon rulerBackground;
        /// <summary>
        /// Scissor rectangle captured on dirty redraws before the lines are rebuilt. CalcOutlinePos
        /// clips against it, using X and Y as the near coordinates and Width and Height as the far
        /// ones.
        /// </summary>
        private Rectangle windowBounds;

        #region Public methods and constructor

        /// <summary>
        /// The given ribbon replaces the default one, so the ruler follows that ribbon's endpoints;
        /// a null color gives a black pen.
        /// </summary>
        public RulerControl(ScaleRibbon scaleRibbon, float rulerHeight, Color? color = null)
        {
            ScaleRibbon = scaleRibbon;
            RulerHeight = rulerHeight;
            pen2D = new Pen(color ?? Color.Black);
        }

        public override void initDX3D(IDX3DRenderer renderer)
        {
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
        }

        /// <summary>
        /// This method is part of the IDX3DDrawable interface and is used for
        /// drawing the control in a - besides WPF - DirectX 3D window.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {
            if (!DX3DInitialized || renderer == null)
                return;

            List<DX3DLine> dx3dLines = new List<DX3DLine>();
            // When the objects are already registered, they are rebuilt only if isDirty is set,
            // and each is read back by its creation index: outline, outer ticks, inner ticks,
            // background.
            if (renderer.hasAny(this))
            {
                if (isDirty)
                {
                    windowBounds = renderer.DX3Ddevice.ScissorRectangle;
                    List<IDX3DObject> dx3dObjects = renderer.get(this);
                    dx3dLines.Clear();
                    dx3dLines = new List<DX3DLine>()
                        {dx3dObjects[0] as DX3DLine, dx3dObjects[1] as DX3DLine, dx3dObjects[2] as DX3DLine};
                    if (dx3dObjects?.Count > 0) UpdateRulerLines(dx3dLines, renderer as IDpiScaling);

                    var polyLine = dx3dObjects[0] as DX3DLine;

                    System.Collections.Generic.List<Point> rulerOutline = new List<Point>();
                    // The outline chain holds five points and the last repeats the first, so
                    // stopping one short yields the four quad corners in order.
                    for (int i = 0; i < polyLine.nodeChains[0].Count - 1; i++)
                    {
                        rulerOutline.Add(new Point(polyLine.nodeChains[0][i].X, polyLine.nodeChains[0][i].Y));
                    }

                    if (dx3dObjects[2] != null)
                    {
                        DX3DPolygon.SetVertex(rulerOutline.ToArray(), (float) Z, rulerBackground.vertices);
                    }
 
                    isDirty = false;
                }
            }
            else
            {
                // First draw: build three lines on the Selected layer and fill them, then add the
                // background quad with a managed four-vertex buffer and register all four objects
                // together.
                dx3dLines.Clear();
                for (int i = 0; i < 3; i++)
                {
                    dx3dLines.Add(new DX3DLine());
                }


                foreach (var dx3dLine in dx3dLines)
                {
                    dx3dLine.layer = DX3DLayers.Selected;
                }

                try
                {
                    UpdateRulerLines(dx3dLines, renderer as IDpiScaling);
                    List<IDX3DObject> dx3dObjects = new List<IDX3DObject>();
                    dx3dObjects.AddRange(dx3dLines);
                    rulerBackground = new DX3DPolygon();
                    rulerBackground.texture = new Texture(renderer.DX3Ddevice, Resources.WhiteMaterial_a128, Usage.None, Pool.Managed);
                    rulerBackground.vertices = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, renderer.DX3Ddevice,
                                                Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed);
                    rulerBackground.NumVerts = 4;

                    dx3dObjects.Add(rulerBackground);
                    renderer.update(this, dx3dObjects);
                }
                catch
                {
                    foreach (var dx3dLine in dx3dLines)
                    {
                        dx3dLine.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites all three lines in place from the ribbon endpoints. It returns without any
        /// change when the endpoints or the unit length are not finite.
        /// </summary>
        private void UpdateRulerLines(List<DX3DLine> dx3dLines, IDpiScaling dpiScaling)
        {
            if (dx3dLines == null)
                return;

            if (!SanityChecksOut())
                return;

            if (LastHotSpot == 0)
                LastHotSpot = 2;

            // With LastHotSpot 1 the ruler starts at p2 and ends at p1; with 2 it starts at p1 and
            // ends at p2.
            Point[] rulerPos = new Point[2];
            rulerPos[0] = LastHotSpot == 2 ? ScaleRibbon.p1.point : ScaleRibbon.p2.point;
            rulerPos[1] = LastHotSpot == 1 ? ScaleRibbon.p1.point : ScaleRibbon.p2.point;


            dx3dLines[0].color = pen2D.Color;
            dx3dLines[1].color = pen2D.Color;
            dx3dLines[2].color = pen2D.Color;
            dx3dLines[0].width = Convert.ToSingle(1 * (dpiScaling?.DpiScalingToPixel ?? 1d));
            dx3dLines[1].width = Convert.ToSingle(1 * (dpiScaling?.DpiScalingToPixel ?? 1d));
            dx3dLines[2].width = Convert.ToSingle(1 * (dpiScaling?.DpiScalingToPixel ?? 1d));
            if (dx3dLines[0].nodeChains == null)
            {
                dx3dLines[0].nodeChains = new List<List<Vector3>>();
            }

            if (dx3dLines[1].nodeChains == null)
            {
                dx3dLines[1].nodeChains = new List<List<Vector3>>();
            }

            if (dx3dLines[2].nodeChains == null)
            {
                dx3dLines[2].nodeChains = new List<List<Vector3>>();
            }

            // The outline needs exactly one chain of at least five points, so extra chains left
            // from earlier states are trimmed.
            while (dx3dLines[0].nodeChains.Count < 1)
            {
                dx3dLines[0].nodeChains.Add(new List<Vector3>());
            }

            while (dx3dLines[0].nodeChains.Count > 1)
            {
                dx3dLines[0].nodeChains.Remove(dx3dLines[0].nodeChains[dx3dLines[0].nodeChains.Count - 1]);
            }

            var rulerMainOutline = dx3dLines[0].nodeChains[0];
            while (rulerMainOutline.Count < 5)
            {
                rulerMainOutline.Add(new Vector3());
            }

            // The outer edge lies RulerHeight back along the segment normal and the inner edge
            // RulerHeight forward, so the band is 2 × RulerHeight wide.
            Vector normalPos = VectorCalc.getNormalOnSegment(1, rulerPos);
            Point[] rulerOutline =
            {
                rulerPos[0] - normalPos * RulerHeight,
                rulerPos[1] - normalPos * RulerHeight
            };
            Point[] rulerInline =
            {
                rulerPos[0] + normalPos * RulerHeight,
                rulerPos[1] + normalPos * RulerHeight
            };

            // Corners run outer start, outer end, inner end, inner start and back to outer start,
            // which closes the outline.
            rulerMainOutline[0] = Util.getVector(rulerOutline[0], Z, 1);
            rulerMainOutline[1] = Util.getVector(rulerOutline[1], Z, 1);
            rulerMainOutline[2] = Util.getVector(rulerInline[1], Z, 1);
            rulerMainOutline[3] = Util.getVector(rulerInline[0], Z, 1);
            rulerMainOutline[4] = Util.getVector(rulerOutline[0], Z, 1);


            // Clips both edges to the window in place. Each call returns how far that edge's start
            // point moved, which CalcScalePos uses to keep ticks tied to the true ruler start.
            double firstPos = CalcOutlinePos(ref rulerOutline);
            double deltaPos = CalcOutlinePos(ref rulerInline);
            double rulerLength = VectorCalc.getLength(rulerPos);
            // Units covered by each clipped edge, scaled from the unclipped ribbon length. For
            // example, 10 units over 200 px with 100 px visible gives 5 units.
            double rulerLengthInUnitFirst = rulerLengthInUnit * VectorCalc.getLength(rulerOutline) / rulerLength;
            double rulerLengthInUnitDelta = rulerLengthInUnit * VectorCalc.getLength(rulerInline) / rulerLength;

            // Pixels per unit divided by the primary screen's effective DPI; smaller ratios mean
            // denser units and a larger spacing factor below.
            var pixelPerUnit = rulerLength / rulerLengthInUnit;
            var dpi = (float) DPIUtil.GetDpi(System.Windows.Forms.Screen.PrimaryScreen, DPIUtil.DpiType.Effective);
            double ratio = Math.Round(pixelPerUnit, 5) / Math.Round(dpi, 5);

            // Ruler scale factor to ease readability of small values as it gets hard to read value closer than 10% of the actual value
            int factor = 1;
            // Later checks override earlier ones, so the smallest threshold passed wins. For
            // example, pixelPerUnit 2 at 96 DPI gives a ratio of about 0.0208 and factor 10, so
            // there is one tick per 10 units, 20 px apart.
            if (ratio < 0.04)
                factor = 2;
            if (ratio < 0.03)
                factor = 5;
            if (ratio < 0.0221)
                factor = 10;
            if (ratio < 0.0163)
                factor = 20;
            if (ratio < 0.012)
                factor = 50;
            if (ratio < 0.00893)
                factor = 100;
            if (ratio < 0.0064)
                factor = 200;
            if (ratio < 0.00445)
                factor = 500;

            // Each tick now spans factor units, so the unit counts that set how many ticks are
            // drawn shrink by the same factor.
            pixelPerUnit *= factor;
            rulerLengthInUnitFirst /= factor;
            rulerLengthInUnitDelta /= factor;

            // Outer-edge ticks use sign 1 and inner-edge ticks sign -1, so the two rows point in
            // opposite directions along the vector that getPointAt returns.
            CalcScalePos(firstPos, pixelPerUnit, rulerLengthInUnitFirst, dx3dLines[1], rulerOutline, 1);
            CalcScalePos(deltaPos, pixelPerUnit, rulerLengthInUnitDelta, dx3dLines[2], rulerInline, -1);
        }

        /// <summary>
        /// This method is part of the IDrawable interface and is used for
        /// drawing the control in a WPF window. WPF is able to use this interface's
        /// DrawingContext very efficiently.
        /// </summary>
        public void draw(DrawingContext dc)
        {
            if (DX3DInitialized)
                return;
        }

        /// <summary>
        /// This method is part of the IDrawingDrawable interface and is used for drawing the
        /// hit test object on a System.Drawing window. Here you should check if DX3DInitialized
        /// is true; then stop, if it is, cause the SF3Renderer takes over the drawing. Otherwise
        /// you have to draw it in the "old" way.
        /// </summary>
        /// <param name="graphics"></param>
        public void draw(System.Drawing.Graphics graphics)
        {
            if (DX3DInitialized)
                return;
            this.pen2D.Color = this.pen2D.Color;
        }

        #endregion

        #region Private methods

        private bool SanityChecksOut()
        {
            if (double.IsNaN(ScaleRibbon.p1.point.X) || double.IsNaN(ScaleRibbon.p1.point.Y) ||
                double.IsNaN(ScaleRibbon.p2.point.X) || double.IsNaN(ScaleRibbon.p2.point.Y))
                return false;
            if (double.IsInfinity(ScaleRibbon.p1.point.X) || double.IsInfinity(ScaleRibbon.p1.point.Y) ||
                double.IsInfinity(ScaleRibbon.p2.point.X) || double.IsInfinity(ScaleRibbon.p2.point.Y))
                return false;

            if (double.IsNaN(rulerLengthInUnit) || double.IsInfinity(rulerLengthInUnit))
                return false;

            return true;
        }

        /// <summary>
        /// Rebuilds one row of ticks along the clipped edge rulerOutline, as one two-point chain
        /// per tick.
        /// </summary>
        private void CalcScalePos(double deltaPos0, double pixelPerUnit, double rulerLengthInUnitPos,
            DX3DLine dx3dLine, Point[] rulerOutline, int sign)
        {
            // Fractional part, in tick steps, of the offset from the true ruler start to the
            // clipped start; ticks are shifted back by it so they stay on whole steps. For
            // example, deltaPos0 70 and pixelPerUnit 20 give 3.5 steps and decimalPart 0.5, so
            // tick 0 lands 10 px before the clipped start.
            double decimalPart = deltaPos0 / pixelPerUnit - Math.Floor(deltaPos0 / pixelPerUnit);
            // Below 0.00001 units no ticks are drawn. Otherwise the count covers the edge plus the
            // shifted first tick, and the chain list is grown or trimmed to that count.
            double numberOfTicks = rulerLengthInUnitPos < 0.00001 ? 0d : Math.Ceiling(rulerLengthInUnitPos + decimalPart);
            while (dx3dLine.nodeChains.Count < numberOfTicks)
            {
                dx3dLine.nodeChains.Add(new List<Vector3>());
            }

            while (dx3dLine.nodeChains.Count > numberOfTicks)
            {
                dx3dLine.nodeChains.Remove(dx3dLine.nodeChains[dx3dLine.nodeChains.Count - 1]);
            }

            // Phase of the longer ticks. Continuing the example, floor(3.5) = 3 gives indexMod 5 -
            // 3 = 2, so tick i = 2 (step 5 from the true start) is longer. A remainder of 0 gives
            // 5, which maps to 0, and NaN spacing uses 0.
            int indexMod = double.IsNaN(pixelPerUnit) ? 0 : 5 - Convert.ToInt32(Math.Floor(deltaPos0 / pixelPerUnit)) % 5;
            indexMod = indexMod == 5 ? 0 : indexMod;
            for (int i = 0; i < dx3dLine.nodeChains.Count; i++)
            {
                // Ticks are 0.3 × RulerHeight long, 0.5 × where i % 5 equals indexMod, and 0.7 ×
                // where i % 10 does; with RulerHeight 20 that is 6, 10 and 14.
                double tickLength = i % 5 == indexMod ? RulerHeight * 0.5 : RulerHeight * 0.3;
                tickLength = i % 10 == indexMod ? RulerHeight * 0.7 : tickLength;
                Vector rulerVec = new Vector();
                Point pos = VectorCalc.getPointAt((i - decimalPart) * pixelPerUnit, rulerOutline, out rulerVec);
                Point tickEnd = pos + rulerVec * sign * tickLength;
                dx3dLine.nodeChains[i] = new List<Vector3>() {Util.getVector(pos, Z, 1), Util.getVector(tickEnd, Z, 1)};
            }
        }

        /// <summary>
        /// Moves each end of the edge onto the window boundary when it lies outside. pos[0] is
        /// clipped first, so pos[1] is clipped against the already shortened segment, and each
        /// check sees the point as the previous check left it. Returns how far the start point
        /// moved, 0 when it was inside.
        /// </summary>
        private double CalcOutlinePos(ref Point[] pos)
        {
            Point original = pos[0];
            if (pos[0].Y < windowBounds.Y)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.X, windowBounds.Y), new Point(windowBounds.Width, windowBounds.Y),
                    pos[0], pos[1],
                    ref pos[0]);
            if (pos[0].Y > windowBounds.Height)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.X, windowBounds.Height), new Point(windowBounds.Width, windowBounds.Height),
                    pos[0], pos[1],
                    ref pos[0]);
            if (pos[0].X < windowBounds.X)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.X, windowBounds.Y), new Point(windowBounds.X, windowBounds.Height),
                    pos[0], pos[1],
                    ref pos[0]);
            if (pos[0].X > windowBounds.Width)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.Width, windowBounds.Y), new Point(windowBounds.Width, windowBounds.Height),
                    pos[0], pos[1],
                    ref pos[0]);
            if (pos[1].Y < windowBounds.Y)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.X, windowBounds.Y), new Point(windowBounds.Width, windowBounds.Y),
                    pos[0], pos[1],
                    ref pos[1]);
            if (pos[1].Y > windowBounds.Height)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.X, windowBounds.Height), new Point(windowBounds.Width, windowBounds.Height),
                    pos[0], pos[1],
                    ref pos[1]);
            if (pos[1].X < windowBounds.X)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.X, windowBounds.Y), new Point(windowBounds.X, windowBounds.Height),
                    pos[0], pos[1],
                    ref pos[1]);
            if (pos[1].X > windowBounds.Width)
                VectorCalc.getLineIntersection(
                    new Point(windowBounds.Width, windowBounds.Y), new Point(windowBounds.Width, windowBounds.Height),
                    pos[0], pos[1],
                    ref pos[1]);
            return VectorCalc.getLength(new Point[] {original, pos[0]});
        }

        #endregion
    }
}
