/*
 * Draws a handle through Direct3D, WPF or GDI+ and hit-tests it as two grips: 0 near the centre,
 * gated by CanMove, and 1 along the shaft, gated by CanRotate. The handle is a small circle at the
 * origin with three short ticks, plus a shaft ending in an arrowhead at (0,-80). The WPF and GDI+
 * draws do nothing once DX3DInitialized is set. All instances share one static point table and one
 * static GDI+ pen, so the geometry is fixed and only the colour varies per instance.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Util;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;

namespace SmartFrame.Generic.ControlProxies
{
    public class RotateArrow : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// Static fields initialise in textual order. pen must stay above Default, because
        /// constructing Default runs the instance initializer for color, which reads pen.Color.
        /// </summary>
        private static System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Red);
        public static RotateArrow Default = new RotateArrow(ControlPoint.getPenBrush(ControlPoint.States.Selectable));
        /// <summary>
        /// Unit-space outline: 0 is the centre; 1→2 is the shaft from (0,-2) to the tip (0,-80); 3
        /// and 4 are the arrowhead wings at Y = -60; 5–6, 7–8 and 9–10 are ten-unit ticks along +Y,
        /// +X and -X, from radius 2 out to 12.
        /// </summary>
        private static System.Windows.Point[] points = new System.Windows.Point[11]
        {
            new System.Windows.Point(0.0, 0.0),
            new System.Windows.Point(0.0, -2.0),
            new System.Windows.Point(0.0, -80.0),
            new System.Windows.Point(-3.0, -60.0),
            new System.Windows.Point(3.0, -60.0),
            new System.Windows.Point(0.0, 2.0),
            new System.Windows.Point(0.0, 12.0),
            new System.Windows.Point(2.0, 0.0),
            new System.Windows.Point(12.0, 0.0),
            new System.Windows.Point(-2.0, 0.0),
            new System.Windows.Point(-12.0, 0.0)
        };
        private System.Windows.Media.Pen pen1;
        private System.Windows.Media.Pen pen2;
        /// <summary>
        /// Red from the static pen is the default colour handed to ColorFromBrush in the
        /// constructor.
        /// </summary>
        private System.Drawing.Color color = RotateArrow.pen.Color;

        /// <summary>
        /// These flags only gate the codes getHit returns; no draw path reads them.
        /// </summary>
        public bool CanRotate { get; set; } = true;
        public bool CanMove { get; set; } = true;

        /// <summary>
        /// pen1 (width 1) draws the ticks and pen2 (width 2, round joins) draws the circle and
        /// shaft. The brush colour, with red as the default, is kept for the 3D line and the GDI+
        /// pen.
        /// </summary>
        public RotateArrow(System.Windows.Media.Brush brush)
        {
            this.pen1 = new System.Windows.Media.Pen(brush, 1.0);
            this.pen2 = new System.Windows.Media.Pen(brush, 2.0);
            this.pen2.LineJoin = PenLineJoin.Round;
            this.color = DrawingMediaConverter.ColorFromBrush(brush, this.color);
            this.Level = Levels.foreground;
        }

        /// <summary>
        /// Builds the 3D objects once. Once the renderer has any object for this arrow, the method
        /// returns at once, so later changes to Z or scaling are not applied here.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {
            if (DX3DInitialized == false)
            {
                return;
            }
            if (null == renderer)
            {
                return;
            }
            if (renderer.hasAny(this))
            {
                return;
            }
            Interfaces.IDpiScaling dpiScaling = renderer as Interfaces.IDpiScaling;
            SmartFrame.Generic.DX3D.DX3DImage dx3dImg = new SmartFrame.Generic.DX3D.DX3DImage();
            DX3DLine line = new DX3DLine();
            // Unit points are scaled to pixels by DpiScalingToPixel, or by 1 when the renderer has
            // no DPI scaling.
            double xym = dpiScaling?.DpiScalingToPixel ?? 1;
            try
            {
                line.layer = DX3DLayers.Selected;
                line.width = ControlPoint.SelectedPenThickness;
                line.color = color;
                line.nodeChains = new List<List<Microsoft.DirectX.Vector3>>();
                // Two chains: the shaft plus the left wing (1→2→3), then the right wing from the
                // tip (2→4).
                line.nodeChains.Add(new List<Microsoft.DirectX.Vector3>()
                {
                    points[1].getVector(Z,xym),points[2].getVector(Z,xym),points[3].getVector(Z,xym)
                });
                line.nodeChains.Add(new List<Microsoft.DirectX.Vector3>()
                {
                    points[2].getVector(Z,xym),
                    points[4].getVector(Z,xym)
                });
                dx3dImg.layer = DX3DLayers.Selected;
                dx3dImg.texture = new Texture(renderer.DX3Ddevice, Properties.Resources.RotateArrowPoint, Usage.None, Pool.Managed);
                dx3dImg.vertices = new VertexBuffer(
                        typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured), 4, renderer.DX3Ddevice, Usage.WriteOnly,
                        Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured.Format, Pool.Managed);
                // The bitmap is placed with its top-left at (-11,-11) at its own size, so it is
                // centred on the origin exactly when it is 22×22.
                DX3DImage.SetVertex(
                    new Rectangle(new System.Drawing.Point(-11, -11), Properties.Resources.RotateArrowPoint.Size), 
                    (float)Z, 
                    dx3dImg.vertices);
                renderer.update(this, new List<IDX3DObject>() { dx3dImg, line});
            }
            catch
            {
                // On any exception, both partly built objects are disposed and the exception is
                // swallowed.
                line.Dispose();
                dx3dImg.Dispose();
            }
        }

        public void draw(DrawingContext dc)
        {
            if (DX3DInitialized)
            {
                return;
            }
            // The radius-7 circle and the shaft use pen2; the ticks use the thin pen1.
            dc.DrawEllipse(null, this.pen2, points[0], 7.0, 7.0);
            dc.DrawLine(this.pen2, points[1], points[2]);
            dc.DrawLine(this.pen2, points[2], points[3]);
            dc.DrawLine(this.pen2, points[2], points[4]);
            dc.DrawLine(this.pen1, points[5], points[6]);
            dc.DrawLine(this.pen1, points[7], points[8]);
            dc.DrawLine(this.pen1, points[9], points[10]);
        }

        public void draw(Graphics graphics)
        {
            if (DX3DInitialized)
            {
                return;
            }
            // The shared static pen is recoloured and resized on every call; the 14×14 box at
            // (-7,-7) gives the same radius-7 circle as the WPF path.
            pen.Color = this.color;
            pen.Width = 2f;
            graphics.DrawEllipse(pen, (float)points[0].X - 7f, (float)points[0].Y - 7f, 14f, 14f);
            graphics.DrawLine(pen, (float)points[1].X, (float)(points[1].Y), (float)(points[2].X), (float)(points[2].Y));
            graphics.DrawLine(pen, (float)(points[2]).X, (float)(points[2]).Y, (float)(points[3]).X, (float)(points[3]).Y);
            graphics.DrawLine(pen, (float)(points[2]).X, (float)(points[2]).Y, (float)(points[4]).X, (float)(points[4]).Y);
            pen.Width = 1f;
            graphics.DrawLine(pen, (float)(points[5]).X, (float)(points[5]).Y, (float)(points[6]).X, (float)(points[6]).Y);
            graphics.DrawLine(pen, (float)(points[7]).X, (float)(points[7]).Y, (float)(points[8]).X, (float)(points[8]).Y);
            graphics.DrawLine(pen, (float)(points[9]).X, (float)(points[9]).Y, (float)(points[10]).X, (float)(points[10]).Y);
        }

        /// <summary>
        /// Tests in unit space, in this order: within 15 of the centre; then the shaft strip |X|
        /// &lt; 5 with -80 &lt; Y &lt; -10 (from |Y+45| &lt; 35); then within 5 of the tip. The
        /// centre test returns first, so a point near the centre yields -1 when CanMove is false,
        /// even if it also lies in the strip.
        /// </summary>
        public int getHit(System.Windows.Point At, IDpiScaling dpiScaling)
        {
            if (null != dpiScaling)
            {
                At = dpiScaling.ToUnit.Transform(At);
            }
            if ((At - points[0]).Length <= 15.0)
                return CanMove? 0: -1;
            if (System.Math.Abs(At.X) < 5.0 && System.Math.Abs(At.Y + 45.0) < 35.0)
                return CanRotate? 1: -1;
            if ((At - points[2]).Length <= 5)
                return CanRotate ? 1 : -1;
            return -1;
        }

        public int getNextHit(System.Windows.Point At, IDpiScaling dpiScaling)
        {
            if (null != dpiScaling)
            {
                At = dpiScaling.ToUnit.Transform(At);
            }
            // Y ≤ -45, the middle of the shaft strip, picks code 1. For example, Y = -60 gives 1
            // and Y = -20 gives 0.
            if (!(-45 < At.Y))
                return 1;
            return 0;
        }

        /// <summary>
        /// Returns the distance to the hot spot in getHotSpot's coordinates, multiplied by
        /// DpiScalingToUnit. Unsupported codes and any exception give positive infinity.
        /// </summary>
        public double getDistanceTo(System.Windows.Point At, int HitCode, IDpiScaling dpiScaling)
        {
            try
            {
                bool succeeded;
                System.Windows.Point at = this.getHotSpot(HitCode, out succeeded, dpiScaling);
                if (succeeded)
                {
                    System.Windows.Vector vector = at - At;
                    return vector.Length * (null != dpiScaling? dpiScaling.DpiScalingToUnit: 1);
                }
            }
            catch
            {
            }
            return double.PositiveInfinity;
        }

        /// <summary>
        /// Code 0 maps to the centre and every other code to the tip (0,-80), with succeeded true
        /// only for 0 and 1. The point is converted by ToPixel when that transform exists;
        /// otherwise it is returned in units.
        /// </summary>
        public System.Windows.Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            System.Windows.Point hotSpot = new System.Windows.Point();
            succeeded = HitCode == 0 || HitCode == 1;
            System.Windows.Point unitPoint = HitCode == 0 ? RotateArrow.points[0] : RotateArrow.points[2];
            System.Windows.Point? pixelPoint;
            if (dpiScaling == null)
            {

                pixelPoint = new System.Windows.Point?();
            }
            else
            {

                pixelPoint = dpiScaling.ToPixel?.Transform(unitPoint);
            }
            hotSpot = pixelPoint.HasValue ? pixelPoint.GetValueOrDefault() : unitPoint;
            return hotSpot;
        }
    }
}
