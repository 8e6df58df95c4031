/*
 * Draws a compass marker (a circle, two crossing thin lines, a filled shape, two heavy strokes and
 * an "N" label) through Direct3D as a textured quad, or through WPF or GDI+, and hit-tests it as
 * two grips: 0 near the centre and 1 on the upper grip. The WPF and GDI+ draws return once
 * DX3DInitialized is set, leaving the 3D quad to the renderer. Both 2D paths and getHit read the
 * shared static point tables by index, so their index layout has to agree across all of them.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;
using Pen = System.Drawing.Pen;

namespace SmartFrame.Generic.ControlProxies
{
    public class NorthArrow : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// Static GDI+ and shape data shared by every instance; points[0] is the circle centre,
        /// points[5] the grip for code 1 and points[8] the label origin, and the 2D draws and
        /// getHit all rely on that layout.
        /// </summary>
        private static Pen pen2D;
        private static System.Drawing.Font font2D;
        private static System.Drawing.Point[] points2D;
        private static System.Windows.Point[] points;
        private static System.Windows.Media.Geometry geo;
        public static NorthArrow Default;
        public static NorthArrow Active;
        private System.Windows.Media.Pen pen1;
        private System.Windows.Media.Pen pen3;
        /// <summary>
        /// The "N" label is formatted once in the constructor with the instance brush and reused on
        /// every WPF draw.
        /// </summary>
        private FormattedText N;
        private static System.Windows.Point extend
        {
            get
            {
                return new System.Windows.Point(55, 55);
            }
        }
        /// <summary>
        /// Both WPF pens and the label share the given brush: pen1 (width 1) draws the crossing
        /// lines, and pen3 (width 3, round joins) draws the circle, the filled shape and the heavy
        /// strokes.
        /// </summary>
        public NorthArrow(Brush brush)
        {
            this.pen1 = new System.Windows.Media.Pen(brush, 1.0);
            this.pen3 = new System.Windows.Media.Pen(brush, 3.0);
            this.pen3.LineJoin = PenLineJoin.Round;
            double emSize = 13;
            this.N = new FormattedText("N", System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                new Typeface(new System.Windows.Media.FontFamily("Book Antiqua"), FontStyles.Normal, FontWeights.Bold, FontStretches.Condensed), emSize,
                (brush));
        }
        public System.Drawing.Bitmap Image { get; set; }
        /// <summary>
        /// Builds the textured quad once per renderer. After that it only rewrites the quad's
        /// vertices when isDirty is set, then clears the flag.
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
                if (isDirty)
                {
                    // Only the first registered object is treated as the image. If the cast fails,
                    // updateImage gets null and returns, and isDirty is still cleared.
                    List<IDX3DObject> d3dObjs = renderer.get(this);
                    if(d3dObjs!=null && 0 < d3dObjs.Count)
                    {
                        updateImage(d3dObjs[0] as SmartFrame.Generic.DX3D.DX3DImage, renderer as IDpiScaling);
                    }
                    isDirty = false;
                }
                return;
            }
            SmartFrame.Generic.DX3D.DX3DImage dx3dImg = new SmartFrame.Generic.DX3D.DX3DImage();
            try
            {
                // The texture comes from the Image bitmap, so Image must be set before the first
                // 3D draw; the four PositionTextured vertices are the quad that SetVertex fills.
                dx3dImg.texture = new Texture(renderer.DX3Ddevice, Image, Usage.None, Pool.Managed);
                dx3dImg.vertices = new VertexBuffer(
                        typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured), 4, renderer.DX3Ddevice, Usage.WriteOnly,
                        Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured.Format, Pool.Managed);
                this.updateImage(dx3dImg, renderer as IDpiScaling);
                renderer.update(this, new List<IDX3DObject>() { dx3dImg });
            }
            catch
            {
                // On any exception in the steps above, the partly built image is disposed and the
                // exception is swallowed.
                dx3dImg.Dispose();
            }
        }      
        /// <summary>
        /// Places the quad on a fixed rectangle at depth Z: origin (-20,-50) and size 40×70, so X
        /// runs from -20 to 20 and Y from -50 to 20.
        /// </summary>
        private void updateImage(DX3DImage dx3dImg, SmartFrame.Generic.Interfaces.IDpiScaling dpiScaling)
        {
            if(null == dx3dImg?.vertices)
            {
                return;
            }
            SmartFrame.Generic.DX3D.DX3DImage.SetVertex(new Rectangle(new System.Drawing.Point(-20, -50), new System.Drawing.Size(40, 70)), (float)Z, dx3dImg.vertices);
        }

        /// <summary>
        /// The ellipse radii are the X and Y offsets from points[0] to points[3], so points[3] sets
        /// the circle size.
        /// </summary>
        public void draw(DrawingContext dc)
        {
            if (DX3DInitialized)
            {
                return;
            }
            dc.DrawLine(this.pen1, points[1], points[4]);
            dc.DrawLine(this.pen1, points[2], points[3]);
            dc.DrawEllipse(null, this.pen3, points[0], points[3].X - points[0].X, points[3].Y - points[0].Y);
            // geo is filled and outlined with pen3's brush, then the heavy strokes run
            // points[0]→points[7]→points[5].
            dc.DrawGeometry(this.pen3.Brush, this.pen3, geo);
            dc.DrawLine(this.pen3, points[0], points[7]);
            dc.DrawLine(this.pen3, points[7], points[5]);
            dc.DrawText(this.N, points[8]);
        }

        /// <summary>
        /// Mirrors the WPF drawing on the shared static pen2D, whose colour and width are
        /// overwritten on every call. The colour is taken from pen1's brush, with pen2D's current
        /// colour passed as the default.
        /// </summary>
        public void draw(Graphics graphics)
        {
            if (DX3DInitialized)
            {
                return;
            }
            pen2D.Color = DrawingMediaConverter.ColorFromBrush(this.pen1.Brush, pen2D.Color);
            pen2D.Width = 1f;
            graphics.DrawLine(pen2D, (float)points[1].X, (float)(points[1].Y), (float)(points[4].X), (float)(points[4].Y));
            graphics.DrawLine(pen2D, (float)(points[2].X), (float)(points[2].Y), (float)(points[3].X), (float)points[3].Y);
            // Only the X offset is used, so this circle is round; its bounding box is centred on
            // points[0].
            float radius = (float)(points[3].X - points[0].X);
            graphics.DrawEllipse(pen2D, (float)(points[0].X) - radius, (float)(points[0].Y) - radius, radius + radius, radius + radius);
            // The fill brush is created on every call, with red passed as the default colour, and
            // it is disposed at the end.
            System.Drawing.Brush brush = new SolidBrush(DrawingMediaConverter.ColorFromBrush(pen3.Brush, System.Drawing.Color.Red));
            graphics.FillPolygon(brush, points2D);
            pen2D.Width = 3f;
            graphics.DrawLine(pen2D, (float)(points[0].X), (float)(points[0].Y), (float)(points[7].X), (float)(points[7].Y));
            graphics.DrawLine(pen2D, (float)(points[7].X), (float)(points[7].Y), (float)(points[5].X), (float)(points[5].Y));
            // The triangle points2D is outlined with the 3-wide pen after it has been filled.
            graphics.DrawLine(pen2D, points2D[0], points2D[1]);
            graphics.DrawLine(pen2D, points2D[0], points2D[2]);
            graphics.DrawLine(pen2D, points2D[2], points2D[1]);           
            graphics.DrawString("N", font2D, brush, (float)(points[8].X), (float)(points[8].Y));
            brush.Dispose();
        }

        /// <summary>
        /// Converts At to unit space, then returns 1, 0 or -1. The strip |X| &lt; 5 with -50 &lt; Y
        /// &lt; -20 (from |Y+35| &lt; 15) and the 5-unit circle around points[5] are tested first.
        /// Where they overlap the 10-unit centre circle, the result is 1.
        /// </summary>
        public int getHit(System.Windows.Point At, IDpiScaling dpiScaling)
        {
            if(null != dpiScaling)
            {
                At = dpiScaling.ToUnit.Transform(At);
            }
            if (System.Math.Abs(At.X) < 5.0 && System.Math.Abs(At.Y + 35.0) < 15.0)
                return 1;
            if ((At - points[5]).Length <= 5)
                return 1;
            if ((At - points[0]).Length <= 10)
                return 0;
            return -1;
        }

        public int getNextHit(System.Windows.Point At, IDpiScaling dpiScaling)
        {
            if (null != dpiScaling)
            {
                At = dpiScaling.ToUnit.Transform(At);
            }
            // Y ≤ -35, the middle of the grip strip, picks code 1. For example, Y = -40 gives 1
            // and Y = -30 gives 0.
            if (!(-35 < At.Y))
                return 1;
            return 0;
        }

        /// <summary>
        /// Measures from At to the hot spot in the coordinates getHotSpot returns (pixels when a
        /// ToPixel transform exists) and scales the result by DpiScalingToUnit. Codes other than 0
        /// and 1, and any exception, give positive infinity.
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
                    return vector.Length*(null != dpiScaling? dpiScaling.DpiScalingToUnit: 1);
                }
            }
            catch
            {
            }
            return double.PositiveInfinity;
        }

        /// <summary>
        /// Code 0 maps to points[0] and every other code to points[5], but succeeded is true only
        /// for 0 and 1. Without dpiScaling or its ToPixel transform, the unit point is returned
        /// unchanged.
        /// </summary>
        public System.Windows.Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            System.Windows.Point hotSpot = new System.Windows.Point();
            succeeded = HitCode == 0 || HitCode == 1;
            System.Windows.Point unitPoint = HitCode == 0 ? points[0] : (points[5]);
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
