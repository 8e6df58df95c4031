/*
 * Draws a straight arrow through Direct3D, WPF or GDI+ and hit-tests it as a single grip, code 0.
 * The arrow is centred on the origin and runs along Y from +Length/2 to -Length/2. Style picks the
 * heads: the end head sits at -Length/2 and the start head at +Length/2, each wing 3 units to the
 * side and 20 units back from its tip. The 3D line is created once and then rebuilt in place on
 * every later draw through updateDX3DLine, so changes to Length, Style or Z reach the renderer.
 * The WPF and GDI+ paths compute the same points directly and draw only while DX3DInitialized is
 * false.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Util;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SmartFrame.Generic.ControlProxies
{
    public class SimpleArrow : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// Static GDI+ pen shared by all instances. It is declared before Default, so its colour
        /// exists when Default's instance initializer reads it.
        /// </summary>
        private static Pen pen = new Pen(Color.Red);
        public static SimpleArrow Default = new SimpleArrow(ControlPoint.getPenBrush(ControlPoint.States.Selectable));

        /// <summary>
        /// Every draw path compares these values by equality, not as bit flags. For a Style outside
        /// these three values, the WPF and GDI+ paths draw only the shaft, and updateDX3DLine
        /// leaves chain 1 as it was.
        /// </summary>
        public enum EndType
        {
            ArrowOnStart = 1,
            ArrowOnEnd = 2,
            ArrowOnBoth = 3,
        }

        public EndType Style { get; set; } = EndType.ArrowOnEnd;

        private System.Windows.Media.Pen pen2;
        private System.Drawing.Color color = SimpleArrow.pen.Color;

        public SimpleArrow(System.Windows.Media.Brush brush)
        {
            // All strokes use ControlPoint.SelectedPenThickness, and the brush colour (red by
            // default) goes to the 3D line and the GDI+ pen. Length starts at 80, which puts the
            // tips at Y = ±40.
            this.pen2 = new System.Windows.Media.Pen(brush, ControlPoint.SelectedPenThickness);
            this.pen2.LineJoin = System.Windows.Media.PenLineJoin.Round;
            this.color = DrawingMediaConverter.ColorFromBrush(brush, this.color);
            this.Length = 80;
        }

        public double Length { get; set; }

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
            // Once registered, the first object is rebuilt as a line on every draw, with no dirty
            // check. A failed cast gives null, which updateDX3DLine ignores, and any exception is
            // swallowed.
            if (renderer.hasAny(this))
            {
                try
                {
                    List<IDX3DObject> d3dObjs = renderer.get(this);
                    if (d3dObjs != null && d3dObjs.Count > 0)
                    {
                        this.updateDX3DLine(d3dObjs[0] as DX3DLine, renderer as IDpiScaling);
                    }
                }
                catch
                {
                }
                return;
            }
            SmartFrame.Generic.DX3D.DX3DLine line = new DX3DLine();
            try
            {
                line.layer = DX3DLayers.Selected;
                line.width = ControlPoint.SelectedPenThickness;
                this.updateDX3DLine(line, renderer as IDpiScaling);
                renderer.update(this, new List<IDX3DObject>() { line });
            }
            catch
            {
                // A failure while building or registering disposes the new line and is swallowed.
                line.Dispose();
            }
        }
        /// <summary>
        /// Rewrites the line's chains in place, growing the lists as needed, so a fresh line and a
        /// reused one follow the same steps. For Length 80: the shaft is (0,40)→(0,-40), the end
        /// head (-3,-20)→(0,-40)→(3,-20) and the start head (-3,20)→(0,40)→(3,20). Chain 0 is
        /// always the shaft. With one head, that head is chain 1; with ArrowOnBoth, the end head is
        /// chain 1 and the start head chain 2.
        /// </summary>
        private void updateDX3DLine(DX3DLine dx3dLine, Interfaces.IDpiScaling dpiScaling)
        {
            if (null == dx3dLine)
            {
                return;
            }
            dx3dLine.color = this.color;
            if(null == dx3dLine.nodeChains)
            {
                dx3dLine.nodeChains = new List<List<Microsoft.DirectX.Vector3>>();
            }
            // At least two chains are guaranteed up front, so chain 1 exists for whichever single
            // head is drawn.
            while (2 > dx3dLine.nodeChains.Count)
            {
                dx3dLine.nodeChains.Add(new List<Microsoft.DirectX.Vector3>());
            }
            // Points are scaled to pixels by DpiScalingToPixel, or by 1 without DPI scaling.
            double xym = dpiScaling?.DpiScalingToPixel??1;
            System.Windows.Point thePoint0 = new System.Windows.Point(0, Length / 2);
            System.Windows.Point thePoint1 = new System.Windows.Point(thePoint0.X, -thePoint0.Y);
            System.Windows.Point thePoint3 = new System.Windows.Point(-3, thePoint1.Y + 20);
            System.Windows.Point thePoint4 = new System.Windows.Point(-thePoint3.X, thePoint3.Y);
            List<Microsoft.DirectX.Vector3> nodeChain0 = dx3dLine.nodeChains[0];
            while(nodeChain0.Count < 2)
            {
                nodeChain0.Add(new Microsoft.DirectX.Vector3());
            }
            nodeChain0[0] = thePoint0.getVector(Z, xym);
            nodeChain0[1] = thePoint1.getVector(Z, xym);
            // count is the index of the next free chain. It ends at 2 for one head and at 3 for
            // both.
            int count = 1;
            if (this.Style == SimpleArrow.EndType.ArrowOnEnd || this.Style == SimpleArrow.EndType.ArrowOnBoth)
            {
                nodeChain0 = dx3dLine.nodeChains[count];
                while (nodeChain0.Count < 3)
                {
                    nodeChain0.Add(new Microsoft.DirectX.Vector3());
                }
                nodeChain0[0] = thePoint3.getVector(Z, xym);
                nodeChain0[1] = thePoint1.getVector(Z, xym);
                nodeChain0[2] = thePoint4.getVector(Z, xym);
                count++;
            }
            if (this.Style == SimpleArrow.EndType.ArrowOnStart || this.Style == SimpleArrow.EndType.ArrowOnBoth)
            {
                // This loop only adds a chain for ArrowOnBoth, where count is 2 and a third chain
                // may not exist yet.
                while(count >= dx3dLine.nodeChains.Count)
                {
                    dx3dLine.nodeChains.Add(new List<Microsoft.DirectX.Vector3>());
                }
                nodeChain0 = dx3dLine.nodeChains[count];
                while (nodeChain0.Count < 3)
                {
                    nodeChain0.Add(new Microsoft.DirectX.Vector3());
                }
                // The start head mirrors the end-head wings across the X axis by negating Y.
                nodeChain0[0] = new System.Windows.Point(thePoint3.X, -thePoint3.Y).getVector(Z, xym);
                nodeChain0[1] = thePoint0.getVector(Z, xym);
                nodeChain0[2] = new System.Windows.Point(thePoint4.X, -thePoint4.Y).getVector(Z, xym);
                count++;
            }
            // Drops a third chain left over from an earlier ArrowOnBoth when only one head is
            // drawn now. For example, switching from Both to End leaves count at 2 and removes
            // chain 2.
            if (3 > count && 2 < dx3dLine.nodeChains.Count)
            {
                dx3dLine.nodeChains.RemoveAt(2);
            }


        }

        public void draw(System.Windows.Media.DrawingContext dc)
        {
            if (DX3DInitialized)
            {
                return;
            }
            // Same geometry as updateDX3DLine, but in unit coordinates without DPI scaling.
            System.Windows.Point start = new System.Windows.Point(0.0, this.Length / 2.0);
            System.Windows.Point end = new System.Windows.Point(start.X, -start.Y);
            System.Windows.Point leftWing = new System.Windows.Point(-3.0, end.Y + 20.0);
            System.Windows.Point rightWing = new System.Windows.Point(-leftWing.X, leftWing.Y);
            dc.DrawLine(this.pen2, start, end);
            if (this.Style == SimpleArrow.EndType.ArrowOnEnd || this.Style == SimpleArrow.EndType.ArrowOnBoth)
            {
                dc.DrawLine(this.pen2, end, leftWing);
                dc.DrawLine(this.pen2, end, rightWing);
            }
            if (this.Style == SimpleArrow.EndType.ArrowOnStart || this.Style == SimpleArrow.EndType.ArrowOnBoth)
            {
                dc.DrawLine(this.pen2, start, new System.Windows.Point(leftWing.X, -leftWing.Y));
                dc.DrawLine(this.pen2, start, new System.Windows.Point(rightWing.X, -rightWing.Y));
            }
        }

        public void draw(System.Drawing.Graphics graphics)
        {
            if (DX3DInitialized)
            {
                return;
            }
            // The shared static pen is recoloured and resized on every call.
            pen.Color = this.color;
            pen.Width = ControlPoint.SelectedPenThickness;
            System.Drawing.PointF start = new System.Drawing.PointF(0.0f, (float)(this.Length / 2.0));
            System.Drawing.PointF end = new System.Drawing.PointF(start.X, -start.Y);
            System.Drawing.PointF leftWing = new System.Drawing.PointF(-3f, end.Y + 20f);
            System.Drawing.PointF rightWing = new System.Drawing.PointF(-leftWing.X, leftWing.Y);
            graphics.DrawLine(pen, start, end);
            if (this.Style == SimpleArrow.EndType.ArrowOnEnd || this.Style == SimpleArrow.EndType.ArrowOnBoth)
            {
                graphics.DrawLine(pen, end, leftWing);
                graphics.DrawLine(pen, end, rightWing);
            }
            if (Style == SimpleArrow.EndType.ArrowOnStart || Style == SimpleArrow.EndType.ArrowOnBoth)
            {
                graphics.DrawLine(pen, start, new System.Drawing.PointF(leftWing.X, -leftWing.Y));
                graphics.DrawLine(pen, start, new System.Drawing.PointF(rightWing.X, -rightWing.Y));
            }
        }

        /// <summary>
        /// A hit is any point in the shaft's rectangle, widened by LockInPointRadius on every side.
        /// With Length 80 and radius r, |X| &lt; r and |Y| &lt; 40 + r return 0; every other point
        /// returns -1.
        /// </summary>
        public int getHit(System.Windows.Point At, Interfaces.IDpiScaling dpiScaling)
        {
            if (null != dpiScaling)
            {
                At = dpiScaling.ToUnit.Transform(At);
            }
            if (System.Math.Abs(At.X) < ControlPoint.LockInPointRadius &&
                System.Math.Abs(At.Y) < this.Length / 2.0 + ControlPoint.LockInPointRadius)
                return 0;
            return -1;
        }

        /// <summary>
        /// There is only one grip, so every point maps to code 0.
        /// </summary>
        public int getNextHit(System.Windows.Point At, Interfaces.IDpiScaling dpiScaling)
        {
            return 0;
        }

        /// <summary>
        /// Converts At into units and measures to the origin in units, with no DpiScalingToUnit
        /// factor; any code but 0 gives positive infinity. For example, At = (3,4) in units gives
        /// 5.
        /// </summary>
        public double getDistanceTo(System.Windows.Point At, int HitCode, Interfaces.IDpiScaling dpiScaling)
        {
            if (null != dpiScaling)
            {
                At = dpiScaling.ToUnit.Transform(At);
            }
            if (HitCode != 0)
                return double.PositiveInfinity;
            System.Windows.Vector vector = (System.Windows.Vector)At;
            return vector.Length;
        }

        /// <summary>
        /// The grip is the origin for any code, returned in units without a ToPixel conversion;
        /// succeeded is true only for code 0.
        /// </summary>
        public System.Windows.Point getHotSpot(int HitCode, out bool succeeded, Interfaces.IDpiScaling dpiScaling)
        {
            succeeded = HitCode == 0;
            return new System.Windows.Point(0.0, 0.0);
        }
    }
}
