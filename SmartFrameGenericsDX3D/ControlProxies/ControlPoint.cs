/*
 * Models a single handle point whose state sets its colours, fill, visibility and selectability.
 * It renders through one of three paths: registration with a DX3D renderer when DX3D is
 * initialized, or direct drawing to a WPF DrawingContext or a System.Drawing Graphics when it is
 * not. The two direct draw methods return early whenever DX3DInitialized is true and the DX3D draw
 * returns when it is false, so the 2D and DX3D paths never both paint the same point. Hit testing
 * reports code 0 when a position lies within LockInPointRadius of the point or of its optional
 * extended selector point, and NoHit otherwise. The static sizes and the System.Drawing pen are
 * shared by every instance and by derived classes.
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

namespace SmartFrame.Generic.ControlProxies
{
    /// <summary>
    /// ハンドル点
    /// 
    /// ControlPointオブジェクトはコントロールポイントであり、予め位置を知りたいオブジェクトがコントロールポイントを
    /// 指定して登録するか、ユーザーアクションによって位置取り（ドラッグドロップなど）できる。コントロールポイントにとって取
    /// 得する必要がある情報は、一つはコントロールポイントのタイプで、通常点としてユーザーからは見えないが、それは別にして主に視認可能な
    /// コントロールポイント＝ハンドル点（略して「点」と呼ぶ）のタイプであり、もうひとつは選択するとき（マウスやタッチスクリーン）のヒット判定の情報である。
    /// 前者のコントロールポイントタイプの区別は、描画時の色やハンドルとなるかどうか、表示の有無の判定に使われ、後者のヒット判定の情報は、どのハンドル点が
    /// 選択されたかを取得するために必須の情報である。
    /// 
    /// ControlPointは基本的には、一つのポイントを扱うが、このコントロールポイントを拡張するなどして、面のコントロールポイント（composition）を
    /// 使用することがある（ControlPointSetExtなど）
    /// 
    /// ＋コントロールポイント（ハンドル点） 
    ///   ┃ ControlPointオブジェクト ：コントローラーで利用するハンドル点（Gui上に見えるハンドル）
    ///   ┃ interface IDX3DObject      ：DX3Dの描画系クラス
    ///   ┃ interface IDrawingDrawable ：System.Drawingの描画系クラス
    ///   ┃ interface IDrawable          ：WPFの描画系クラス
    ///   ┃ interface IHitTest            ：ヒット判定
    /// </summary>
    public class ControlPoint : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// Hit code meaning no hit; ControlPoint's own hits are always 0, and ControlPointSet and
        /// its derived classes reuse this value for their misses.
        /// </summary>
        static public int NoHit = -1;
        static public float DefaultPenThickness = 2.5f;
        static public float SelectedPenThickness = 3.0f;                                        //< 選択された表示のペンの太さ
        static public float DefaultPointRadius = 5.0f;                                          //< ハンドル点の大きさ（表示サイズの半径）
        static public float SelectedPointRadius = 9.0f;                                         //< 選択時のハンドルの太さ
        /// <summary>
        /// Compared with &lt;= against the DPI-scaled distance to the point in getHit, and with
        /// &lt; against the link line distance in PointWithAnchor.
        /// </summary>
        static public float LockInPointRadius = 11.0f;                                          //< ハンドル点のヒット判定するずれ量（貼り付く範囲）
        /// <summary>
        /// One pen shared by all instances and by NullPoint; each System.Drawing draw overwrites
        /// its width and colour before use, so no caller can rely on its settings between calls.
        /// </summary>
        static public Drawing.Pen pen2D = new Drawing.Pen(Drawing.Color.Red) { Width = DefaultPenThickness };
        /// <summary>
        /// Outline brush: DarkBlue for the two non-selectable states Fixed and Reference, Red for
        /// every other state.
        /// </summary>
        static public Media.Brush getPenBrush(States state)
        {
            if ((States.Fixed == state) || (States.Reference == state))
                return Media.Brushes.DarkBlue;
            else
                return Media.Brushes.Red;
        }
        static public Media.Brush getFillBrush(States state)
        {
            // A null result means the circle is drawn as an outline only; the System.Drawing path
            // checks for it before filling.
            switch (state)
            {
                case States.Fixed:
                    return Media.Brushes.DarkBlue;
                case States.Reference:
                    return Media.Brushes.Yellow;
                case States.Selectable:
                    return Media.Brushes.Red;
                case States.Hidden:
                case States.Open:
                    return null;
            }
            // Highlighted, Normal, MouseOver and all other unlisted states also end here, so they
            // are drawn without fill as well.
            return null;
        }

        /// <summary>
        /// 状態の種類
        /// </summary>
        public enum States { Open, Highlighted, Selectable, Fixed, Reference, Hidden, Normal, MouseOver,
            // States the TMEM configurator gives its points.
            activated, Assignment, ControlPointState, Disabled, Dragged, Finished, Home, Inactive, LightBlue, Orange, Red, Shadows, SnormalMove, SselectedMove, Touched, SelectedIdle, A };

        /// <summary>
        /// コンストラクタ
        /// </summary>
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
        public ControlPoint() : base()
#pragma warning restore CS0618 // 型またはメンバーが旧型式です
        {
            // Open is a visible, selectable, hollow state, and selector 0 turns off the extended
            // hit point.
            state              = States.Open;                                                   //< 初期状態の設定
            useExtendedSelector = 0;
        }

        /// <summary>
        /// ハンドル点の描画位置
        /// </summary>
        public WinPoint point { get; set; }

        /// <summary>
        /// 状態
        /// </summary>
        public States state { get; set; }      

        /// <summary>
        /// ハンドル点が選択可能かどうか
        /// </summary>
        public bool isSelectable
        {
            get {
                // Fixed, Reference and Hidden points are excluded; every other state counts as
                // selectable.
                return ((States.Fixed != state) && (States.Reference != state) && isVisible);
            }
        }

        /// <summary>
        /// ハンドル点が中抜き（塗りつぶしなし）かどうか
        /// </summary>
        public bool isHollow
        {
            get 
            {
                // Only Open and Highlighted count as hollow, although getFillBrush also gives no
                // fill for Hidden and the unlisted states; PointWithAnchor uses this flag to end
                // its link line at the circle's edge.
                return (
                    (States.Open == state) || 
                    (States.Highlighted == state));
            }
        }

        /// <summary>
        /// 表示されているかどうか
        /// </summary>
        public bool isVisible
        {
            get
            {
                return (States.Hidden != state);
            }
        }

        /// <summary>
        /// 拡張したスロットを使うかどうか
        /// </summary>
        public int useExtendedSelector
        {
            get;
            set;
        }

        /// <summary>
        /// 拡張ヒット判定の点の取得
        /// </summary>
        /// <param name="dpiScale">DPIスケール</param>
        /// <returns>点</returns>
        private WinPoint getExtended(double dpiScale = 1.0)
        {
            // Values 1 to 8 pick one of eight directions 10 units from the point, stepping from
            // right through up, left and down on a y-down screen; any other value returns the
            // point itself. Example: point (100,100), selector 2, dpiScale 1.5 gives (100+15,
            // 100-15) = (115,85).
            switch (useExtendedSelector)
            {
                case 1:
                    return this.point + (new WinVector(10, 0)*dpiScale);
                case 2:
                    return this.point + (new WinVector(10, -10) * dpiScale);
                case 3:
                    return this.point + (new WinVector(0, -10) * dpiScale);
                case 4:
                    return this.point + (new WinVector(-10, -10) * dpiScale);
                case 5:
                    return this.point + (new WinVector(-10, 0) * dpiScale);
                case 6:
                    return this.point + (new WinVector(-10, 10) * dpiScale);
                case 7:
                    return this.point + (new WinVector(0, 10) * dpiScale);
                case 8:
                    return this.point + (new WinVector(10, 10) * dpiScale);
            }
            return this.point;
        }

        #region 描画要素の登録処理

        /// <summary>
        /// 描画要素の登録処理
        /// </summary>
        /// <param name="renderer">描画できるレンダラー</param>
        public override void draw(IDX3DRenderer renderer)
        {
            // Only the DX3D path registers geometry, and a missing renderer is ignored.
            if ((!DX3DInitialized)|| (renderer == null)) return;
            // Registration happens once per renderer; later calls leave the existing entry as it
            // is, even if the point has moved.
            if (renderer.hasAny(this))
            {
                return;
            }
            DX3DPoint dx3d = new DX3DPoint();
            try
            {
                // The DX3D object reads the point through this one-entry map keyed 0, the same
                // layout ControlPointSet passes with many entries.
                dx3d.nodes = new Dictionary<int, ControlPoint>()
                {
                    {0, this}
                };
                renderer.update(this, new List<IDX3DObject>() { dx3d });
            }
            catch
            {
                // On any failure the new DX3D object is released and the exception is swallowed,
                // so the point may stay unregistered and a later call can try again.
                dx3d.Dispose();
            }
        }

        #endregion 描画要素の登録処理

        #region IDrawable 描画処理（WPF用）

        /// <summary>
        /// Reused across WPF draws; draw changes its thickness and brush on each call and restores
        /// the default thickness at the end.
        /// </summary>
        protected Media.Pen pen = new Media.Pen();     //< DrawingContextのペン情報

        /// <summary>
        /// DrawingContext 描画処理
        /// </summary>
        /// <param name="dc">DrawingContext</param>
        public virtual void draw(System.Windows.Media.DrawingContext dc)
        {
            // The WPF path runs only when DX3D is off, and hidden points draw nothing.
            if ((!isVisible)||DX3DInitialized) return;
            double r = DefaultPointRadius;
            pen.Thickness = DefaultPenThickness;
            pen.Brush = getPenBrush(state);
            Media.Brush f = getFillBrush(state);
            // Highlighted enlarges the circle from radius 5 to 9 and the outline from 2.5 to 3.
            if (state == States.Highlighted)
            {
                r = SelectedPointRadius;
                pen.Thickness = SelectedPenThickness;
            }
            // The selector stub is drawn only for selectable points, from the centre to the
            // extended point at scale 1.
            if (isSelectable && (0<useExtendedSelector))
            {
                dc.DrawLine(pen, point, this.getExtended());
            }
            dc.DrawEllipse(f, pen, point, r, r);
            pen.Thickness = DefaultPenThickness;
        }
        #endregion WPF用描画処理

        #region IDrawable 描画処理（System.Drawing用）

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="graphics">描画グラフィッククス</param>
        public virtual void draw(Graphics graphics)
        {
            if ((!isVisible)||DX3DInitialized) return;
            float r = DefaultPointRadius;
            pen2D.Width = DefaultPenThickness;
            // Converts the WPF brush to a System.Drawing colour, with Red as the fallback.
            pen2D.Color = DrawingMediaConverter.ColorFromBrush(getPenBrush(state), Drawing.Color.Red);
            Media.Brush f = getFillBrush(state);
            if (state == States.Highlighted)
            {
                r = SelectedPointRadius;
                pen2D.Width = SelectedPenThickness;
            }
            if (isSelectable && (0 < useExtendedSelector))
            {
                graphics.DrawLine(pen2D, PointCalc.getPointF(point), PointCalc.getPointF(this.getExtended()));
            }
            // DrawEllipse takes a bounding box, so the centre is shifted by the radius and the
            // radius doubled: point (50,40) with r 5 gives a 10 by 10 box at (45,35).
            float x = (float)point.X - r;
            float y = (float)point.Y - r;
            r = r + r;
            // The fill brush is created per call and disposed right after; states with no fill
            // skip it, and the outline is drawn last so it sits on top of the fill.
            if (f != null)
               using (var brush = new SolidBrush(DrawingMediaConverter.ColorFromBrush(f, Drawing.Color.Red)))
                  graphics.FillEllipse(brush, x, y, r, r);
            graphics.DrawEllipse(pen2D, x, y, r, r);
            // Resets the shared static pen width because other points and NullPoint draw with the
            // same pen.
            pen2D.Width = DefaultPenThickness;
        } 
        #endregion IDrawable描画処理（System.Drawing用）

        #region IHitTest ヒット区間判定処理
        public virtual int getHit(WinPoint At, IDpiScaling dpiScaling)
        {
            if (isVisible)
            { 
                // The distance to the point is scaled by DpiScalingToUnit before the comparison,
                // and a null dpiScaling counts as scale 1.
                if ((point - At).Length*(dpiScaling?.DpiScalingToUnit ?? 1.0) <= LockInPointRadius) return 0;
                if (0 < this.useExtendedSelector)
                {
                    // The extended point is placed using DpiScalingToPixel and its distance is
                    // compared unscaled; a hit on the stub end also returns 0, indistinguishable
                    // from a hit on the point.
                    if ((At - this.getExtended(dpiScaling?.DpiScalingToPixel ?? 1.0)).Length <= LockInPointRadius) return 0;
                }
            }
            return NoHit;
        }
        /// <summary>
        /// Always returns code 0, the only hit code a single point has.
        /// </summary>
        public virtual int getNextHit(WinPoint At, IDpiScaling dpiScaling)
        {
            return 0;
        }

        public virtual double getDistanceTo(WinPoint At, int HitCode, IDpiScaling dpiScaling)
        {
            // Any code other than 0 gets infinity, so nearest-hit searches never prefer it.
            if (HitCode != 0) return double.PositiveInfinity;
            return (point - At).Length*(dpiScaling?.DpiScalingToUnit ?? 1.0);
        }

        public virtual WinPoint getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            // The point is returned even on failure, so callers must check succeeded.
            succeeded = HitCode == 0;
            return point;
        } 
        #endregion IHitTest ヒット区間判定処理
    }
}
