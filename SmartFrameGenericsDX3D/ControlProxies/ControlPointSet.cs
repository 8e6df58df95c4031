/*
 * Keeps handle points in a dictionary keyed by ids from 0 to 9999 and treats them as one object
 * for drawing and hit testing. Hit codes are ids shifted up by one through HitAtNode and
 * NodeFromHit, so -1 stays NoHit and code 0 maps to no node. With DX3D the whole dictionary is
 * registered as a single DX3DPoint; otherwise each point draws itself on a WPF or System.Drawing
 * surface. getHit picks the nearest point whose own hit test succeeds, while getNextHit picks the
 * nearest point at any distance.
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

namespace SmartFrame.Generic.ControlProxies
{
    /// <summary>
    /// ハンドル点の点集合
    /// </summary>
    public class ControlPointSet : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        public const int MaxId = 9999;
        public const int MinId = 0;
        /// <summary>
        /// Both bounds are inclusive: 0 and 9999 are valid, -1 and 10000 are not.
        /// </summary>
        static public bool isValid(int id) { return (MinId <= id) && (!(MaxId < id)); }
        /// <summary>
        /// Shifts an id up by one, so id 0 becomes hit code 1 and invalid ids give NoHit.
        /// </summary>
        static public int HitAtNode(int i) { if (!isValid(i)) return ControlPoint.NoHit; return 1 + i; }
        /// <summary>
        /// Reverses HitAtNode and also requires the id to be present: hit code 5 gives id 4 only if
        /// point 4 exists, while hit code 0 or NoHit gives NoHit.
        /// </summary>
        public int NodeFromHit(int HC) { HC--;  if (!isValid(HC) || !points.ContainsKey(HC)) return ControlPoint.NoHit; return HC; } 

        /// <summary>
        /// ハンドル点の設定
        /// </summary>
        protected Dictionary<int, ControlPoint> points = new Dictionary<int, ControlPoint>();

        /// <summary>
        /// ハンドル点の集合
        /// </summary>
        public ControlPointSet() : base() { }

        /// <summary>
        /// ハンドル点（頂点）の集合
        /// </summary>
        public ICollection<ControlPoint> Points
        {
            get 
            {
                // Returns the dictionary's own value view, which follows later additions and
                // removals rather than being a snapshot.
                return points.Values;
            }
        }

        /// <summary>
        /// ハンドル点のID(所謂、頂点番号)一覧
        /// </summary>
        public ICollection<int> IDs
        {
            get 
            {
                return points.Keys;
            }
        }

        /// <summary>
        /// ハンドル点の追加処理
        /// </summary>
        /// <param name="id">ハンドルの番号（ハンドルの名前）</param>
        /// <param name="cp">ハンドル点</param>
        /// <returns>追加されたハンドル点の描画設定</returns>
        public ControlPoint addCP(int id, ControlPoint cp)
        {
            // Invalid or already used ids are rejected with null, so an existing point is never
            // replaced; the given object is stored as is.
            if (!isValid(id) || points.ContainsKey(id)) return null;
            points[id] = cp;
            return cp;
        }

        /// <summary>
        /// ハンドル点の追加処理（ControlPointオブジェクト）
        /// </summary>
        /// <param name="id">ハンドルの番号（ハンドルの名前）</param>
        /// <returns>追加されたハンドル点の描画設定</returns>
        public ControlPoint createCP(int id)
        {
            if (!isValid(id) || points.ContainsKey(id)) return null;
            // The new point starts in its default Open state at the default position.
            points[id] = new ControlPoint();
            return points[id];
        }

        /// <summary>
        /// ハンドル点の取得処理（違う概念ならControlPointオブジェクトの設定取得に）
        /// </summary>
        /// <param name="id">ハンドルの番号（ハンドルの名前）</param>
        /// <returns>ハンドル点</returns>
        public ControlPoint getCP(int id)
        {
            // Returns null both for ids out of range and for ids with no point.
            if (!isValid(id)) return null;
            ControlPoint cp;
            if (!points.TryGetValue(id, out cp)) return null;
            return cp;
        }

        /// <summary>
        /// ハンドル点の削除
        /// </summary>
        /// <param name="id">ハンドルの番号（ハンドルの名前）</param>
        /// <returns>削除したハンドル点の描画設定</returns>
        public virtual ControlPoint removeCP(int id)
        {
            if (!isValid(id)) return null;
            ControlPoint v;
            // TryGetValue leaves v null when the id is absent and Remove is then a no-op, so
            // removing a missing id returns null without error.
            points.TryGetValue(id, out v);
            points.Remove(id);
            return v;
        }

        /// <summary>
        /// 全削除
        /// </summary>
        public virtual void removeAll()
        {
            // ControlPointSetExt overrides this and removeCP to clear its hit rectangles together
            // with the points.
            points.Clear();
        }

        #region 描画要素の登録処理

        /// <summary>
        /// 描画要素の登録処理
        /// </summary>
        /// <param name="renderer">描画できるレンダラー</param>
        public override void draw(IDX3DRenderer renderer)
        {
            if ((!DX3DInitialized) || (renderer == null)) return;

            if (renderer.hasAny(this))
            {
                return;
            }
            DX3DPoint dx3d = new DX3DPoint();
            try
            {
                // The DX3D object receives this same dictionary instance, not a copy, so changes
                // to the set change what it holds.
                dx3d.nodes = points;                //< 複数のハンドルをまとめて一つのオブジェクトに
                renderer.update(this, new List<IDX3DObject>() { dx3d });
            }
            catch
            {
                dx3d.Dispose();
            }
        }

        #endregion 描画要素の登録処理

        #region IDrawable 描画処理（WPF用）
        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="dc">Drawingコンテキスト</param>
        public void draw(System.Windows.Media.DrawingContext dc)
        {
            // Each point also returns early when DX3D is on, so this check only skips the loop.
            if (!DX3DInitialized)
            {
                foreach (ControlPoint p in points.Values)
                {
                    p.draw(dc);
                }
            }
        }
        #endregion WPF用描画処理

        #region IDrawable 描画処理（System.Drawing用）

        /// <summary>
        /// 描画 
        /// </summary>
        /// <param name="graphics">描画グラフィッククス</param>
        public void draw(Graphics graphics)
        {
            if (!DX3DInitialized)
            {
                foreach (ControlPoint p in points.Values)
                {
                    p.draw(graphics);
                }
            }
        }
        #endregion IDrawable描画処理（System.Drawing用）

        #region IHitTest ヒット区間判定処理

        /// <summary>
        /// ヒット判定
        /// </summary>
        /// <param name="At">対象点</param>
        /// <returns></returns>
        public virtual int getHit(WinPoint At, IDpiScaling dpiScaling)
        {
            // Keeps the smallest distance so far; ties keep the point met first, since the
            // comparison is strict.
            double l1 = double.PositiveInfinity;
            int id = -1;
            foreach (KeyValuePair<int, ControlPoint> e in points)
            {
                // Only points whose own test hits are considered, then ranked by distance to their
                // centre, so a hit on an extended selector still competes by centre distance.
                if (0 <= e.Value.getHit(At, dpiScaling)) {
                    double l2 = e.Value.getDistanceTo(At, 0, dpiScaling);
                    if (l1 > l2) {
                        l1 = l2;
                        id = e.Key;
                    }
                }
            }
            // id stays -1 when nothing hit, because valid keys are never negative.
            if (0 > id) return ControlPoint.NoHit;
            return HitAtNode(id);
        }
        public virtual int getNextHit(WinPoint At, IDpiScaling dpiScaling)
        {
            // Unlike getHit this ignores the lock-in radius and takes the nearest point at any
            // distance; an empty set yields NoHit.
            double l1 = double.PositiveInfinity;
            int r = ControlPoint.NoHit;
            foreach (KeyValuePair<int, ControlPoint> e in points)
            {
                { 
                    //< 注意：オーバーライドで、ドラグ中のハンドル点は対象から外すことがある
                    var l2 = e.Value.getDistanceTo(At, 0, dpiScaling);
                    if (l1 > l2)
                    {
                        l1 = l2;
                        r = ControlPointSet.HitAtNode(e.Key);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// ヒット判定と距離の係数
        /// </summary>
        /// <param name="HitCode"></param>
        /// <returns></returns>
        public virtual double getDistanceTo(WinPoint At, int HitCode, IDpiScaling dpiScaling)
        {
            // An unknown hit code becomes NoHit (-1), which no key matches, so it falls to
            // infinity below.
            int n = NodeFromHit(HitCode);//< 注意：オーバーライドで、ヒットコードの解釈方法を違えることがある
            if (!points.ContainsKey(n)) return double.PositiveInfinity;
            // Scaled by DpiScalingToUnit like ControlPoint's own distance, with scale 1 for a null
            // dpiScaling.
            return (At - points[n].point).Length*(dpiScaling?.DpiScalingToUnit ?? 1.0);
        }

        /// <summary>
        /// ヒット点の値
        /// </summary>
        /// <param name="HitCode">区間判定値</param>
        /// <returns>ヒット位置</returns>
        public WinPoint getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            int n = NodeFromHit(HitCode);//< 注意：オーバーライドで、ヒットコードの解釈方法を違えることがある
            succeeded = points.ContainsKey(n);
            // Failure returns the default point (0,0), so succeeded must be checked.
            if (!succeeded) return new WinPoint();
            return points[n].point;
        }
        #endregion IHitTest ヒット区間判定処理
   }
}
