/*
 * Draws a fixed, non-selectable cross marker made of a horizontal and a vertical stroke taken from
 * a static coordinate table shared by all instances. With DX3D it registers one DX3DLine holding
 * two two-vertex chains and refreshes it in place when isDirty is set; otherwise it draws the same
 * two strokes with a WPF or System.Drawing pen. The constructor sets the state to Fixed, so the
 * marker is dark blue and not selectable, and getHit and getNextHit always report NoHit so picking
 * ignores it.
 */
using System.Windows.Media;
using Media = System.Windows.Media;
using System.Drawing;
using System.Drawing.Drawing2D; 
using Drawing = System.Drawing;
using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.DX3D;
using DX3D = SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;

using System.Collections.Generic;
using SmartFrame.Generic.Util;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using SmartFrame.Generic.ControlProxies;

namespace SmartFrame.Generic.ControlProxies
{ 
    /// <summary>   
    /// マーカー
    /// パフォーマンスを意識して位置情報はstatic配列にしている
    /// </summary>
    public class NullPoint : ControlPoint
    {
        /// <summary>
        /// マーカーの点の位置情報配列
        /// </summary>
        private static WinPoint[] points = { new WinPoint(0, 0), new WinPoint(-20, 0), new WinPoint(5, 0), new WinPoint(0, 5), new WinPoint(0, -20) };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NullPoint() : base()
        {
            // Fixed gives the DarkBlue pen and makes isSelectable false.
            state = States.Fixed;
            // The WPF pen is set once here, since the WPF draw does not change it.
            this.pen.Thickness = DefaultPenThickness;
            pen.Brush = ControlPoint.getPenBrush(state);
        }
        public override void draw(IDX3DRenderer renderer)
        {
            if ((!DX3DInitialized) || (renderer == null))
            {
                return;
            }
            if (renderer.hasAny(this))
            {
                // An existing registration is rebuilt only when isDirty is set, and the flag is
                // cleared afterwards.
                if (isDirty)
                {
                    var line = renderer.get(this);
                    // Only the first object registered for this marker is updated, and only if it
                    // is a DX3DLine.
                    if ((line != null) && (0 < line.Count))
                        updateNullPoint(line[0] as DX3DLine, renderer as IDpiScaling);
                    isDirty = false;
                }
            }
            else
            {
                // First registration: a dark blue line is filled and handed to the renderer; on
                // failure it is disposed and the exception swallowed.
                DX3DLine line = new DX3DLine();
                try
                {
                    line.color = System.Drawing.Color.DarkBlue;
                    updateNullPoint(line, renderer as IDpiScaling);
                    renderer.update(this, new List<IDX3DObject> { line });
                }
                catch
                {
                    line.Dispose();
                }
            }
        }

        private void updateNullPoint(DX3DLine dx3dLine, IDpiScaling dpiScaling)
        {
            if (dx3dLine == null)
                return;
            // Creates or pads the chains instead of replacing them, so a line object already held
            // by the renderer is changed in place.
            if (dx3dLine.nodeChains == null)
                dx3dLine.nodeChains = new List<List<Vector3>>();
            while (2 > dx3dLine.nodeChains.Count)
                dx3dLine.nodeChains.Add(new List<Vector3>());
            // Chain 0 is the horizontal stroke and chain 1 the vertical one; the first two
            // vertices of each are set below.
            List<Vector3> v1 = dx3dLine.nodeChains[0];
            List<Vector3> v2 = dx3dLine.nodeChains[1];

            while (v1.Count < 2) v1.Add(new Vector3());
            while (v2.Count < 2) v2.Add(new Vector3());

            double dpi = dpiScaling?.DpiScalingToPixel ?? 1.0;
            // The table coordinates are used as they are, without adding point, at the Z of level5
            // and scaled by the pixel DPI factor.
            v1[0] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(points[1], ZofLevel(Levels.level5), dpi);
            v1[1] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(points[2], ZofLevel(Levels.level5), dpi);
            v2[0] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(points[3], ZofLevel(Levels.level5), dpi);
            v2[1] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(points[4], ZofLevel(Levels.level5), dpi);
            // Line width follows the DPI factor: at 1.5 it is 2.5 * 1.5 = 3.75.
            dx3dLine.width = System.Convert.ToSingle(ControlPoint.DefaultPenThickness*dpi);
        }


        /// <summary>
        /// マーカーの描画（WPF）
        /// </summary>
        /// <param name="dc">Drawingコンテキスト</param>
        public override void draw(System.Windows.Media.DrawingContext dc)
        {
            if (!this.isVisible||DX3DInitialized) return;
            // The cross spans -20 to 5 on each axis, drawn from table entries 1 to 4.
            dc.DrawLine(pen, points[1], points[2]);
            dc.DrawLine(pen, points[3], points[4]);
        }

        /// <summary>
        /// マーカーの描画（System.Drawing）
        /// </summary>
        /// <param name="graphics">グラフィックス</param>
        public override void draw(Drawing.Graphics graphics)
        {
            if (!this.isVisible||DX3DInitialized) return;
            // The shared static pen is reset here because ControlPoint draws change its width and
            // colour; DarkBlue is the fallback colour.
            ControlPoint.pen2D.Width = ControlPoint.DefaultPenThickness;
            ControlPoint.pen2D.Color = DrawingMediaConverter.ColorFromBrush(getPenBrush(state), System.Drawing.Color.DarkBlue);
            graphics.DrawLine(ControlPoint.pen2D, (float)points[1].X, (float)points[1].Y, (float)points[2].X, (float)points[2].Y);
            graphics.DrawLine(ControlPoint.pen2D, (float)points[3].X, (float)points[3].Y, (float)points[4].X, (float)points[4].Y);
 
        }
        public override int getHit(WinPoint At, IDpiScaling dpiScaling)
        {
            // The marker can never be picked.
            return NoHit;
        }

        public override int getNextHit(WinPoint At, IDpiScaling dpiScaling)
        {
            return NoHit;
        }
    }
}
