/*
 * Pairs a handle point with an anchor position and a link line between them, drawn and hit-tested
 * as one object. The handle is a separate ControlPoint that draws itself, and this class adds only
 * the line, coloured red when the handle is selectable and dark blue otherwise. Hit code 0 means
 * the handle and 1 means the line, and both codes resolve to the handle's position for distance
 * and hot spot. The anchor itself has no hit test.
 */
using System.Windows.Media;
using Media = System.Windows.Media;
using System.Drawing;
using System.Drawing.Drawing2D; 
using Drawing = System.Drawing;
using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;
using WinVector = System.Windows.Vector;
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
    /// 基準点をもった、ハンドル点
    /// </summary>
    public class PointWithAnchor : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
        public PointWithAnchor() : base()
#pragma warning restore CS0618 // 型またはメンバーが旧型式です
        {
            // By default the anchor is at the origin and the handle 30 units above it on a y-down
            // screen.
            Anchor = new WinPoint(0, 0);
            p = new ControlPoint();
            p.point = new WinPoint(0, -30);
        }

        /// <summary>
        /// 描画ペン
        /// </summary>
       private Media.Pen pen = new Media.Pen();     //< DrawingContextのペン情報

        /// <summary>
        /// ハンドル点の位置
        /// </summary>
        public ControlPoint p { get; set; }

        /// <summary>
        /// 基準点
        /// </summary>
        public WinPoint Anchor { get; set; }

        #region 描画要素処理

        /// <summary>
        /// 描画処理（DX3D用）
        /// </summary>
        /// <param name="renderer">描画できるレンダラー</param>
        public override void draw(IDX3DRenderer renderer)
        {
            if ((!DX3DInitialized) || (renderer == null))
            {
                return;
            }
            //---ハンドル点
            p.draw(renderer);
            //---リンク線分
            if (renderer.hasAny(this))
            {
                // The handle registers itself through its own draw call above; here only the link
                // line is managed, and an existing line is rebuilt only when isDirty is set.
                if (isDirty)
                {
                    var line = renderer.get(this);
                    if ((line != null) && (0 < line.Count))
                        updateDX3DLine(line[0] as DX3DLine, renderer as IDpiScaling);
                    isDirty = false;
                }
            }
            else
            {
                // On first registration the line is built and handed over; if that fails it is
                // disposed and the exception swallowed.
                DX3DLine line = new DX3DLine();
                try
                {
                    updateDX3DLine(line, renderer as IDpiScaling);
                    renderer.update(this, new List<IDX3DObject> { line });
                }
                catch
                {
                    line.Dispose();
                }
            }
        }
        private void updateDX3DLine(DX3DLine dx3dLine, IDpiScaling dpiScaling)
        {
            if (dx3dLine == null)
                return;
            // Colour follows the handle: Red when selectable, DarkBlue otherwise, with
            // ControlPoint's shared pen colour as fallback.
            dx3dLine.color = DrawingMediaConverter.ColorFromBrush(ControlPoint.getPenBrush(p.isSelectable ? ControlPoint.States.Selectable : ControlPoint.States.Fixed), ControlPoint.pen2D.Color);
            float dpiScale = System.Convert.ToSingle(dpiScaling?.DpiScalingToPixel ?? 1.0);
            // Width is 2.5 scaled by the pixel DPI factor.
            dx3dLine.width = ControlPoint.DefaultPenThickness * dpiScale;
            // Existing chains are cleared rather than replaced, so the renderer's line object is
            // updated in place before the single segment is added.
            if (dx3dLine.nodeChains == null)
                dx3dLine.nodeChains = new List<List<Vector3>>();
            else
                dx3dLine.nodeChains.Clear();
            ControlLineSet.addDX3DSegment(dx3dLine.nodeChains, p.point, Anchor, this.Z, false, dpiScale);
        }

        /// <summary>
        /// 描画処理（WPF用）
        /// </summary>
        /// <param name="dc">Drawingコンテキスト</param>
        public void draw(System.Windows.Media.DrawingContext dc)
        {
            // The WPF path runs only when DX3D is off; only the pen's brush is set, so it keeps
            // WPF's default thickness of 1.
            if (DX3DInitialized) return;
            pen.Brush = ControlPoint.getPenBrush(p.isSelectable ? ControlPoint.States.Selectable : ControlPoint.States.Fixed);
            WinPoint pp = p.point;
            // A hollow handle has no fill, so the line start is moved 5 units toward the anchor to
            // stop at the circle: handle (0,-30) and anchor (0,0) give v (0,1) after Normalize,
            // and the start becomes (0,-25).
            if (p.isHollow)
            {
                WinVector v = Anchor - pp;
                v.Normalize();
                v *= ControlPoint.DefaultPointRadius;
                pp += v;
            }
            // The line is drawn before the handle so the handle circle is painted over its end.
            dc.DrawLine(pen, pp, Anchor);
            p.draw(dc);
        }

        /// <summary>
        /// 描画処理（System.Drawing用）
        /// </summary>
        /// <param name="graphics">グラフィックス</param>
        public void draw(Drawing.Graphics graphics)
        {
            if (DX3DInitialized) return;
            // Uses this class's own static pen, falling back to its current colour.
            pen2D.Color = DrawingMediaConverter.ColorFromBrush(ControlPoint.getPenBrush(p.isSelectable ? ControlPoint.States.Selectable : ControlPoint.States.Fixed), pen2D.Color);
            WinPoint pp = p.point;
            if (p.isHollow)
            {
                WinVector v = Anchor - pp;
                v.Normalize();
                v *= ControlPoint.DefaultPointRadius;
                pp += v;
            }
            graphics.DrawLine(pen2D, (float)pp.X, (float)pp.Y, (float)Anchor.X, (float)Anchor.Y);
            p.draw(graphics);
        }

        #endregion 描画要素処理

        #region IHitTest処理

        /// <summary>
        /// Shared by all instances and separate from ControlPoint.pen2D; only its colour is ever
        /// set, so it keeps the default width of 1.
        /// </summary>
        private static System.Drawing.Pen pen2D = new System.Drawing.Pen(Drawing.Color.Red);
        public int getHit(WinPoint At, IDpiScaling dpiScaling)
        {
            // The handle takes priority: a position that hits both handle and line returns 0.
            int r = p.getHit(At, dpiScaling);
            if (0 <= r)
                return 0;
            // The link line distance is scaled by DpiScalingToUnit and must be strictly below
            // LockInPointRadius, unlike the handle's inclusive test.
            if ((VectorCalc.distancePointToSegment(At, p.point, Anchor)*(dpiScaling?.DpiScalingToUnit ?? 1.0)) < ControlPoint.LockInPointRadius)
                return 1;
            return ControlPoint.NoHit;
        }

        public int getNextHit(WinPoint At, IDpiScaling dpiScaling)
        {
            // Always returns 0, the handle.
            return 0;
        }

        public double getDistanceTo(WinPoint At, int HitCode, IDpiScaling dpiScaling)
        {
            if ((0 > HitCode) || (1 < HitCode))
                return double.PositiveInfinity;
            // Codes 0 and 1 both measure to the handle, so a line hit is ranked by the handle's
            // distance.
            return (p.point - At).Length*(dpiScaling?.DpiScalingToUnit ?? 1.0);
        }
        public WinPoint getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            succeeded = true;
            if ((0 > HitCode) || (1 < HitCode))
            {
                succeeded = false;
            }
            // The handle position is returned for both the handle and the line; succeeded is false
            // only outside 0 and 1.
            return p.point;
        }

        #endregion IHitTest処理
    }
}
