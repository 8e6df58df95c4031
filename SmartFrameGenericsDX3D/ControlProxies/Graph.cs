/*
 * Extends a line set with segments defined by pairs of handle ids, stored in a dictionary keyed by
 * segment id. Each segment adds one to a lock count on both of its end nodes, and removeCP refuses
 * to delete a node while its count is above zero, so a node must be detached from every segment
 * before it can be removed. Changes to points or segments set isDirty to flag that a redraw is
 * needed. Segment lookups by number use position in the segment dictionary, and numbers out of
 * range fall through to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.DX3D;

namespace SmartFrame.Generic.ControlProxies
{
    public class Graph : ControlLineSet
    {
        /// <summary>
        /// Locking> ノードが消されるのを防ぐ仕掛け
        /// </summary>
        private Dictionary<int, int> lockPoint = new Dictionary<int, int>();                      //< ノードのロック回数
        /// <summary>
        /// Missing entries and a count of 0 both mean unlocked.
        /// </summary>
        private bool isLocked(int id) { return lockPoint.ContainsKey(id) && 0 < lockPoint[id]; }  //< ノードのロック有無の判定

        public ICollection<ControlPoint> Points
        {
            // Passes the underlying point set's collection through without copying.
            get{ return points.Points; }
        }

        public ICollection<int>          IDs   //< このグラフに属している頂点のID
        {
            get{ return points.IDs; }
        }

        public ControlPoint addCP(int id, ControlPoint cp)
        {
            isDirty = true;
            return points.addCP(id, cp);
        }

        public ControlPoint createCP(int id)
        {
            isDirty = true;
            return points.createCP(id);
        }

        public ControlPoint  getCP(int id)
        {
            // Sets isDirty on every lookup, not only on changes.
            isDirty = true;
            return points.getCP(id);
        }

        public ControlPoint  removeCP(int id)
        {
            // Returns null without any change while a segment still uses the node.
            if (isLocked(id)) return null;
            isDirty = true;         //< 表示を消したら再描画が必要なので
            // The count is zero at this point, so its entry is dropped.
            lockPoint.Remove(id);
            return points.removeCP(id);
        }

        private Dictionary<int,KeyValuePair<int,int>> segments = new Dictionary<int,KeyValuePair<int,int>>();   //< 線分
        public int SegmentCount
        {
            get { return segments.Count; }
        }

        public bool addSeg(int id, int startPoint, int endPoint)
        {
            // Rejects loops, reused segment ids and ends that are not current nodes, returning
            // false without change.
            if (startPoint == endPoint) return false;
            if (segments.ContainsKey(id)) return false;
            if (!IDs.Contains(startPoint)) return false;
            if (!IDs.Contains(endPoint)) return false;
            isDirty = true;
            segments.Add(id, new KeyValuePair<int, int>(startPoint, endPoint));
            // Each end gains one lock; for example a node used by two segments has count 2 and
            // stays locked until both are removed.
            if (lockPoint.ContainsKey(startPoint)) lockPoint[startPoint]++; else lockPoint[startPoint] = 1;
            if (lockPoint.ContainsKey(endPoint)) lockPoint[endPoint]++; else lockPoint[endPoint] = 1;
            return true;
        }

        public bool removeSeg(int id)
        {
            if (!segments.ContainsKey(id)) return false;
            var s = segments[id];
            // Only decrements; an entry may reach 0 and remain, which isLocked treats as unlocked.
            lockPoint[s.Key]--;
            lockPoint[s.Value]--;
            segments.Remove(id);
            isDirty = true;
            return true;
        }

        public void removeAllSeg()
        {
            // Dropping all segments releases every lock at once.
            lockPoint.Clear();
            segments.Clear();
            isDirty = true;
        }

        public override void RemoveAll()
        {
            // Segments and their locks are cleared before the base class clears the rest.
            removeAllSeg();
            base.RemoveAll();
            isDirty = true;
        }

        protected override System.Windows.Point RefPoint
        {
            get {
                // Returns the first point in the set's enumeration order, or (0,0) when the set is
                // empty.
                foreach (var cp in points.Points)
                {
                    return cp.point;
                }
                return new System.Windows.Point();
            }
        }

        public override KeyValuePair<ControlPoint, ControlPoint> getSegment(int No)
        {
            // No is a position in the segment dictionary's enumeration, not a segment id;
            // positions outside 0 to NoOfSegments-1 are handled by the base class.
            if ((0  > No) || (NoOfSegments <= No)) return base.getSegment(No);
            KeyValuePair<int, KeyValuePair<int, int>> l = this.segments.ElementAt(No);
            return new KeyValuePair<ControlPoint, ControlPoint>
                     (this.points.getCP(l.Value.Key),   //< 始点
                      this.points.getCP(l.Value.Value));    //< 終点
       }

        public override KeyValuePair<int, int> getSegmentNodes(int No)
        {
            if ((0 > No) || (NoOfSegments <= No)) return base.getSegmentNodes(No);
            return segments.ElementAt(No).Value;
        }

        public override int NoOfSegments     //< 線分の数
        {
            // Same count as SegmentCount, exposed through the base class's property.
            get { return segments.Count; }
        }
    }

}
