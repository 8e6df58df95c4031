using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Util;
using Pen = System.Windows.Media.Pen;
using Brushes = System.Windows.Media.Brushes;
using DrawingContext = System.Windows.Media.DrawingContext;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace SmartFrame.Generic.ControlProxies
{
    using Util = SmartFrame.Generic.Interfaces.DX3D.Util;

    public class ScaleRibbon : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        #region Public methods and constructors

        public ScaleRibbon()
        {
            // Defaults to a 128-unit horizontal segment so a new ribbon has a non-zero length and
            // a direction to normalize.
            p1 = new ControlPoint();
            p2 = new ControlPoint();
            p1.point = new Point(0d, 0d);
            p2.point = new Point(-128d, 0d);
            p1.Level = p2.Level = Levels.level1;
        }


        public ControlPoint p1 { get; set; }


        public ControlPoint p2 { get; set; }

        public Point Center => p1.point + (p2.point - p1.point) * 0.5;

        public override void initDX3D(IDX3DRenderer renderer)
        {
            // The handles are initialized along with the ribbon so all three draw through the same
            // renderer.
            p1.initDX3D(renderer);
            p2.initDX3D(renderer);
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            p1.deInitDX3D(renderer);
            p2.deInitDX3D(renderer);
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

            DX3DLine dx3dLine;
            if (renderer.hasAny(this))
            {
                if (isDirty)
                {
                    List<IDX3DObject> dx3dObjects = renderer.get(this);
                    if (dx3dObjects?.Count > 0) updateDX3DLine(dx3dObjects[0] as DX3DLine, renderer as IDpiScaling);

                    isDirty = false;
                }
            }
            else
            {
                dx3dLine = new DX3DLine();
                dx3dLine.layer = DX3DLayers.Selected;
                try
                {
                    updateDX3DLine(dx3dLine, renderer as IDpiScaling);
                    renderer.update(this, new List<IDX3DObject>() {dx3dLine});
                }
                catch
                {
                    dx3dLine.Dispose();
                }
            }
        }

        // Helper method for using the shared code; also called from the draw() method.
        private void updateDX3DLine(DX3DLine dx3dLine, IDpiScaling dpiScaling)
        {
            if (dx3dLine == null)
                return;

            // The colour follows the handles' state and shows the mouse-over brush whenever either
            // handle is selectable.
            dx3dLine.color = DrawingMediaConverter.ColorFromBrush(ControlPoint
                    .getPenBrush(
                        p1.isSelectable || p2.isSelectable
                            ? ControlPoint.States.MouseOver
                            : ControlPoint.States.Normal),
                pen2D.Color);
            dx3dLine.width = Convert.ToSingle(ControlPoint.DefaultPenThickness * (dpiScaling?.DpiScalingToPixel ?? 1d));
            if (dx3dLine.nodeChains == null)
            {
                dx3dLine.nodeChains = new List<List<Vector3>>();
            }

            if (dx3dLine.nodeChains.Count == 0)
            {
                dx3dLine.nodeChains.Add(new List<Vector3>());
            }

            List<Vector3> nodeChain = dx3dLine.nodeChains[0];
            while (nodeChain.Count < 2)
            {
                nodeChain.Add(new Vector3());
            }

            // Coincident handles give a zero vector, and normalizing it yields NaN nodes.
            var lineVec = p2.point - p1.point;
            lineVec.Normalize();
            // The line is pulled in by 5 px at each end so it stops short of the handle markers.
            // Because ?? binds after the multiplication, a null scaler gives 1 px, not 5.
            lineVec = lineVec * (5 * dpiScaling?.DpiScalingToPixel ?? 1d);
            nodeChain[0] = Util.getVector(p1.point + lineVec, Z, 1);
            nodeChain[1] = Util.getVector(p2.point - lineVec, Z, 1);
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
            pen.Brush = ControlPoint.getPenBrush(
                p1.isSelectable || p2.isSelectable ? ControlPoint.States.MouseOver : ControlPoint.States.Normal);
            Point q1 = p1.point;
            Point q2 = p2.point;
            // When a handle is drawn hollow, the line is shortened by 4 units at each end so it
            // does not cross into the hollow marker.
            if (p1.isHollow || p2.isHollow)
            {
                Vector dir = q2 - q1;
                dir.Normalize();
                dir *= 4;
                q1 += dir;
                q2 -= dir;
            }

            dc.DrawLine(pen, q1, q2);
            p1.draw(dc);
            p2.draw(dc);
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
            // The DirectX path draws the ribbon when initialized, so the 2D path must not draw it
            // a second time.
            if (DX3DInitialized)
                return;
            pen2D.Color = DrawingMediaConverter.ColorFromBrush(
                ControlPoint.getPenBrush(
                    p1.isSelectable || p2.isSelectable
                        ? ControlPoint.States.MouseOver
                        : ControlPoint.States.Normal), pen2D.Color);
            Point q1 = p1.point;
            Point q2 = p2.point;
            if (p1.isHollow || p2.isHollow)
            {
                Vector dir = q2 - q1;
                dir.Normalize();
                dir *= 4;
                q1 += dir;
                q2 -= dir;
            }

            graphics.DrawLine(pen2D, (float)q1.X, (float)q1.Y, (float)q2.X, (float)q2.Y);
            p1.draw(graphics);
            p2.draw(graphics);
        }

        /// <summary>
        /// This method is part of the IHitTest interface and always called when determining wether
        /// the object is hit by MouseEvents. You shoud go deep enough to require meaningful
        /// hit testing, but you should be also efficient since this method could be called
        /// many times per second.
        /// </summary>
        /// <param name="At"></param>
        /// <returns></returns>
        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            // The handles are checked before the segment so they win where they overlap it; the
            // result is 1 for p1, 2 for p2, 0 for the line, and -1 for a miss.
            int hitcode = p1.getHit(At, dpiScaling);
            if (0 <= hitcode)
                return 1;
            hitcode = p2.getHit(At, dpiScaling);
            if (0 <= hitcode)
                return 2;
            // The segment is hit within 5 units after DPI scaling.
            if (VectorCalc.distancePointToSegment(At, p1.point, p2.point) * (dpiScaling?.DpiScalingToUnit ?? 1d) <
                5)
                return 0;
            return -1;
        }


        public int getNextHit(Point At, IDpiScaling dpiScaling)
        {
            double d0 = getDistanceTo(At, 0, dpiScaling);
            double d1 = getDistanceTo(At, 1, dpiScaling);
            double d2 = getDistanceTo(At, 2, dpiScaling);
            // Ties go to the later code: 2 wins against an equal distance, and 1 wins against an
            // equal 0.
            if (d0 < d1)
            {
                return d0 < d2 ? 0 : 2;
            }
            else
            {
                return d1 < d2 ? 1 : 2;
            }
        }


        public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
        {
            try
            {
                Point pos = getHotSpot(HitCode, out var succeeded, dpiScaling);
                if (succeeded)
                {
                    Vector dist = pos - At;
                    return dist.Length * (dpiScaling?.DpiScalingToUnit ?? 1d);
                }
            }
            catch
            {
            }

            // Unknown codes and exceptions both give infinity, so they never win a nearest-hit
            // comparison.
            return double.PositiveInfinity;
        }

        public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            succeeded = true;
            switch (HitCode)
            {
                case 0:
                    return Center;
                case 1:
                    return p1.point;
                case 2:
                    return p2.point;
                default:
                    succeeded = false;
                    break;
            }

            // Fallback point returned only alongside succeeded = false.
            return p1.point;
        }

        private System.Windows.Media.Pen pen = new System.Windows.Media.Pen();
        /// <summary>
        /// Static, so every ribbon shares one pen and its colour is overwritten on each 2D draw.
        /// </summary>
        private static System.Drawing.Pen pen2D = new System.Drawing.Pen(System.Drawing.Color.Red);

        #endregion
    }
}
