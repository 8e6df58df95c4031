/*
 * Adds an optional rectangle to each handle so that a position anywhere inside it selects that
 * handle, in addition to the handle's own circle test. The rectangles live in a second dictionary
 * keyed by the same ids, and removeCP and removeAll clear them together with the points. getHit
 * returns the first handle in enumeration order that matches, not the nearest one, while
 * getNextHit and getDistanceTo measure to the nearer of the centre and the rectangle.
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

namespace SmartFrame.Generic.ControlProxies
{
    /// <summary>
    /// 複合コントロールポイント
    /// </summary>
    public class ControlPointSetExt : ControlPointSet
    {
        /// <summary>
        /// 追加ヒット領域の設定template<Key, Value>の一覧
        /// </summary>
        Dictionary<int, WinRect> hitLimits = new Dictionary<int, WinRect>();

        /// <summary>
        /// ハンドル点の削除
        /// </summary>
        /// <param name="id">ハンドルの番号（ハンドルの名前）</param>
        /// <returns>削除したハンドル点の描画設定</returns>
        public override ControlPoint removeCP(int id)
        {
            // Removing the rectangle first does nothing for ids that never had one.
            hitLimits.Remove(id);
            return base.removeCP(id);
        }

        /// <summary>
        /// 全削除
        /// </summary>
        public override void removeAll()
        {
            hitLimits.Clear();
            base.removeAll();
        }
        /// <summary>
        /// 区間判定用矩形の設定
        /// </summary>
        /// <param name="id">ハンドル番号（名前）</param>
        /// <param name="r">設定する矩形</param>
        /// <returns></returns>
        public ControlPoint setHitRect(int id, WinRect r)
        {
            // A rectangle can only be attached to an existing point; setting it again replaces the
            // previous one.
            if (!isValid(id) || !points.ContainsKey(id)) return null;
            hitLimits[id] = r;
            return points[id];
        }
        public override int getHit(WinPoint At, IDpiScaling dpiScaling)
        {
            foreach (KeyValuePair<int, ControlPoint> e in points)
            {
                // Points without a rectangle get WinRect.Empty, whose Contains is always false, so
                // only the circle test applies to them.
                if (getHitLimits(e.Key, dpiScaling).Contains(At)) return ControlPointSet.HitAtNode(e.Key);            //< 矩形に含まれる
                if (0 <= e.Value.getHit(At, dpiScaling)) return ControlPointSet.HitAtNode(e.Key);                     //< 拡張ヒット判定
            }
            return ControlPoint.NoHit;
        }
        public override int getNextHit(WinPoint At, IDpiScaling dpiScaling)
        {
            double l1 = double.PositiveInfinity;
            int r = ControlPoint.NoHit;
            foreach (KeyValuePair<int, ControlPoint> e in points)
            {
                double l2 = DistanceToId(e.Key, At, dpiScaling);
                if (l1 > l2)
                {
                    l1 = l2;
                    r = ControlPointSet.HitAtNode(e.Key);
                }
            }
            return r;
        }
        public override double getDistanceTo(WinPoint At, int HitCode, IDpiScaling dpiScaling)
        {
            // Unlike the base class, the distance here is not scaled by DpiScalingToUnit.
            return DistanceToId(NodeFromHit(HitCode), At, dpiScaling);
        }
        private double DistanceToId(int id, System.Windows.Point At, IDpiScaling dpiScaling)
        {
            // Also covers NoHit coming from an unmatched hit code.
            if (!points.ContainsKey(id)) return double.PositiveInfinity;
            //<- 注意：オーバーライドで、ドラグ中のハンドル点は対象から外した方がいいかも
            double l = (At - points[id].point).Length;
            if (hitLimits.ContainsKey(id))
            {
                WinRect r = hitLimits[id];
                // A position inside the rectangle counts as distance 0, the smallest possible, in
                // getNextHit.
                if (r.Contains(At))
                {
                    return 0.0;
                }
                // Otherwise the distance is the smaller of the centre distance and the distance to
                // the rectangle outline, passed as a closed chain of its four corners.
                l = System.Math.Min(l, VectorCalc.distancePointToSegment(At, new WinPoint[] { r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft, r.TopLeft })); 
            }
            return l;
        }


        /// <summary>
        /// 領域設定の取得
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private WinRect getHitLimits(int key, IDpiScaling dpiScaling)
        {
            // dpiScaling is not used; the stored rectangle is returned unchanged.
            if (!hitLimits.ContainsKey(key)) return WinRect.Empty;
            return hitLimits[key];
        }
    }
}
