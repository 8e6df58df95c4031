/*
 * Base for line-based control proxies: a set of control points joined by segments, which
 * subclasses define through NoOfSegments and getSegment; here those give zero segments and empty
 * pairs. One segment list feeds three drawing paths: a Direct3D line built once and updated when
 * dirty, a WPF DrawingContext path and a GDI+ path. The two 2D paths return early once Direct3D is
 * initialised. Hit testing asks the owned ControlPointSet first and then the segments; a segment
 * is encoded as MinHitCode plus its index, and HitObject (0) stands for the whole object.
 */
using System;
using System.Drawing;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Properties;
using SmartFrame.Generic.DX3D;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3DX;
using System.Collections.Generic;
using SmartFrame.Generic.Util;
using System.Windows;
using System.Windows.Media. Imaging;
using SW = System.Windows;
using SWM = System.Windows.Media;
using SI = System.IO;
using SD = System.Drawing;

namespace SmartFrame.Generic.ControlProxies
{
    public class ControlLineSet : DX3DPrimitive, SmartFrame.Generic.Interfaces.IDrawable,SmartFrame.Generic.Interfaces.IDrawingDrawable, SmartFrame.Generic.Interfaces.IHitTest
    {
        /// <summary>
        /// Reference point returned as the hot spot for the HitObject code; the origin here,
        /// overridden by subclasses such as Polygon.
        /// </summary>
        protected virtual System.Windows.Point RefPoint { get { return new System.Windows.Point(); } }

        /*
        //
        //DX3D and degugging utilities
        //
        */
        protected virtual float PenThickness { get { return ControlPoint.DefaultPenThickness;} }
        /// <summary>
        /// Direct3D line colour: the brush for the Selectable or Fixed state converted to a
        /// System.Drawing colour, with the current 2D pen colour passed as the second argument.
        /// </summary>
        protected virtual System.Drawing.Color LineColor { get { return DrawingMediaConverter.ColorFromBrush(ControlPoint.getPenBrush(isSelectable ? ControlPoint.States.Selectable : ControlPoint.States.Fixed), ControlPoint.pen2D.Color); } }
        //

        //
        //Access properties
        //
        protected System.Windows.Media.Pen pen = new System.Windows.Media.Pen() { Thickness = ControlPoint.DefaultPenThickness};
        /// <summary>
        /// Point set owned by this line set; it is initialised, drawn and hit-tested together with
        /// the segments.
        /// </summary>
        protected ControlPointSet points = new ControlPointSet();
        /// <summary>
        /// Node indices of segment No; the base has no segments and returns (-1, -1).
        /// </summary>
        public virtual KeyValuePair<int, int> getSegmentNodes(int No)
        {
            return new KeyValuePair<int, int>(-1, -1);
        }
        //                  
        public virtual KeyValuePair<ControlPoint, ControlPoint> getSegment(int No)
        {
            // Both ends are null in the base; the loops over NoOfSegments never reach this while
            // NoOfSegments is 0.
            return new KeyValuePair<ControlPoint, ControlPoint>(null, null);
        }
        public virtual ControlPoint getStartPoint(int No)
        {
            return getSegment(No).Key;
        }
        public virtual ControlPoint getEndPoint(int No)
        {
            return getSegment(No).Value;
        }
        public virtual void RemoveAll()
        {
            points.removeAll();
        }
        //
        public virtual bool isSelectable
        {
            get
            {
                //Will return true as long as there is at least one point that might be picked for interaction
                foreach (ControlPoint cp in points.Points)
                    if (cp.isSelectable)
                        return true;
                return false;  //going through all points without any finding able to interact would return false;
            }
        }
        //
        public virtual int NoOfSegments { get { return 0; } }

        public bool isValidSegment(int i)
        {
            // True for indices 0 through NoOfSegments - 1, so with no segments every index is
            // invalid.
            return (0 <= i) && (i < this.NoOfSegments);
        }
        //
        //Overide for Hit code and internal states.
        //
        public static int MinHitCode = 10001;
        /// <summary>
        /// Hit code for the body of the object; getHotSpot maps it to RefPoint.
        /// </summary>
        public static int HitObject = 0;
        //
        public static int HitAtEdge(int i)
        {
            // Edge i is encoded as 10001 + i, e.g. edge 3 gives 10004; getHit returns this when
            // the cursor is near edge i.
            return i + ControlLineSet.MinHitCode;
        }
        //
        //
        //Provided Access to main data
        //

        //simplified
        public int EdgeFromHit(int HC)
        {
            // Reverses HitAtEdge: 10004 becomes 3. A code that lands outside the segment range,
            // including any code below 10001, which becomes negative, yields ControlPoint.NoHit.
            HC -= MinHitCode;
            return (isValidSegment(HC)) ? HC : ControlPoint.NoHit;
        }
        //provides the Node Index from a HitCode for display purposes
        public int NodeFromHit(int HC)
        {
            // Node lookup is handed to the point set.
            return this.points.NodeFromHit(HC);
        }
        

        public ControlLineSet()
        {
            // Places the line set on drawing level 5.
            Level = DX3DPrimitive.Levels.level5;
        }

        //
        //DX3D implementation
        //
        public override void initDX3D(IDX3DRenderer renderer)
        {
            // The points are initialised, and in deInitDX3D deinitialised, before the base
            // primitive.
            points.initDX3D(renderer);
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            points.deInitDX3D(renderer);
            base.deInitDX3D(renderer);
        }

        public override List<Interfaces.DX3D.IObject> getDX3DObjects(IDX3DRenderer renderer)
        {
            List<Interfaces.DX3D.IObject> dx3dObjects = base.getDX3DObjects(renderer);
            // Appends the point set's Direct3D objects to the base list so the renderer receives
            // both.
            dx3dObjects.AddRange(points.getDX3DObjects(renderer));
            return dx3dObjects;
        }

        public override void draw(IDX3DRenderer renderer)
        {
            // Nothing is drawn until initDX3D has run and a renderer is supplied.
            if (!DX3DInitialized || renderer == null)
                return;

            ((IDX3DImpl)points).draw(renderer);

            // When the renderer already holds this object's line, only the dirty flag triggers an
            // in-place update of the first stored object, and the flag is then cleared.
            if (renderer.hasAny(this))
            {
                if (isDirty) //update-call
                {
                    List<IDX3DObject> dx3dObjects = renderer.get(this);
                    if (dx3dObjects != null && dx3dObjects.Count > 0)
                        updateDX3DLine(dx3dObjects[0] as DX3DLine, renderer as IDpiScaling);

                    this.isDirty = false;
                }
                return;
            }

            // First draw: a new line of pen thickness is filled and handed to the renderer; if
            // filling or registering throws, the line is disposed and the exception is swallowed.
            DX3DLine dx3dLine = new DX3DLine();
            dx3dLine.width = PenThickness;
            try
            {
                updateDX3DLine(dx3dLine, renderer as IDpiScaling);
                renderer.update(this, new List<IDX3DObject>() { dx3dLine });
            }
            catch
            {
                dx3dLine.Dispose();
            }
        }

        private void updateDX3DLine(DX3DLine dx3dLine, IDpiScaling dpiScaling)
        {
            if (dx3dLine == null)
                return;

            // Rebuilds every node chain from the visible segments; existing chains are cleared and
            // reused rather than replaced.
            dx3dLine.color = LineColor;
            if (dx3dLine.nodeChains == null)
                dx3dLine.nodeChains = new List<List<Microsoft.DirectX.Vector3>>();
            else
                dx3dLine.nodeChains.Clear();

            // Pixel factor from the renderer's DPI scaling, or 1 when the renderer does not
            // implement IDpiScaling.
            double toPixel = (dpiScaling != null) ? dpiScaling.DpiScalingToPixel : 1;
            for (int i = 0; i < this.NoOfSegments; i++)
            {
                KeyValuePair<ControlPoint, ControlPoint> segment = getSegment(i);
                // A segment is skipped if either end is invisible; a hollow end clears toCenter,
                // so that segment becomes its own shortened chain instead of joining the previous
                // one.
                if (segment.Key.isVisible && segment.Value.isVisible)
                    addDX3DSegment(dx3dLine.nodeChains, segment.Key.point, segment.Value.point, Z, !segment.Key.isHollow && !segment.Value.isHollow, toPixel);
            }
        }

        /// <summary>
        /// A segment whose start lies within 2 units of the end of the last chain extends that
        /// chain when toCenter is set. Otherwise a new chain starts; unless toCenter is set it is
        /// shortened by 5 * toPixel at each end to clear the point markers.
        /// </summary>
        internal static void addDX3DSegment(List<List<Microsoft.DirectX.Vector3>> chain, System.Windows.Point p1, System.Windows.Point p2, double Z, bool toCenter, double toPixel)
        {
            // A null chain list is ignored.
            if (chain == null)
                return;

            //continue the last chain when the segment starts where it ended
            if (chain.Count > 0)
            {
                List<Microsoft.DirectX.Vector3> lastNodes = chain[chain.Count - 1];
                if (lastNodes.Count > 0)
                {
                    Microsoft.DirectX.Vector3 start = Interfaces.DX3D.Util.getVector(p1, Z, 1);
                    // Example: if the last chain ends at (10,10) and p1 is (11,11), the gap is
                    // about 1.41, within 2, so with toCenter p2 is simply appended to that chain.
                    if (toCenter && (lastNodes[lastNodes.Count - 1] - start).Length() <= 2)
                    {
                        lastNodes.Add(Interfaces.DX3D.Util.getVector(p2, Z, 1));
                        return;
                    }
                }
            }

            // The offset stays zero when toCenter is set, so the new chain spans p1 to p2 exactly.
            System.Windows.Vector surface = new System.Windows.Vector();
            if (!toCenter)
            {
                surface = p2 - p1;
                surface.Normalize();
                // Example: p1 (0,0), p2 (100,0) and toPixel 1 give an offset of (5,0), so the
                // chain runs from (5,0) to (95,0).
                surface *= 5 * toPixel;
            }
            chain.Add(new List<Microsoft.DirectX.Vector3>() { Interfaces.DX3D.Util.getVector(p1 + surface, Z, 1), Interfaces.DX3D.Util.getVector(p2 - surface, Z, 1) });
        }
    
        //
        //virtual methcans for draw context copy
        //
        public virtual void draw(SWM.DrawingContext dc)
        {
            // The WPF path stands down while Direct3D is active, so the two paths do not both draw
            // the lines.
            if (DX3DInitialized)
                return;

            // The shared pen's brush is set from the Selectable or Fixed state on each call.
            pen.Brush = ControlPoint.getPenBrush(isSelectable ? ControlPoint.States.Selectable : ControlPoint.States.Fixed);
            for (int i = 0; i < this.NoOfSegments; i++)
            {
                KeyValuePair<ControlPoint, ControlPoint> segment = getSegment(i);
                
                if (segment.Key.isVisible && segment.Value.isVisible)
                    drawLine(dc, segment.Key, segment.Value, pen);
            }
            //
            //Mouse - Touck recognition
            //
            points.draw(dc);
        }

        public virtual void draw(SD.Graphics graphics)
        {
            if (DX3DInitialized)
                return;

            // The GDI+ pen is the static ControlPoint.pen2D, so its colour is reset to the current
            // state before each draw.
            ControlPoint.pen2D.Color = DrawingMediaConverter.ColorFromBrush(ControlPoint.getPenBrush(isSelectable ? ControlPoint.States.Selectable : ControlPoint.States.Fixed), ControlPoint.pen2D.Color);
            for (int i = 0; i < this.NoOfSegments; i++)
            {
                KeyValuePair<ControlPoint, ControlPoint> segment = getSegment(i);
                if (segment.Key.isVisible && segment.Value.isVisible)
                    drawLine(graphics, segment.Key, segment.Value);
            }
            //
            //Mouse - Touck recognition
            //
            points.draw(graphics);
        }

        public static void drawLine(SWM.DrawingContext dc, ControlPoint p1, ControlPoint p2, SWM.Pen pen)
        {
            System.Windows.Point point1 = p1.point;
            System.Windows.Point point2 = p2.point;
            // With a hollow end, both ends are pulled in by 4 units along the segment, e.g.
            // (0,0)-(100,0) is drawn from (4,0) to (96,0).
            if (p1.isHollow || p2.isHollow)
            {
                System.Windows.Vector surface = point2 - point1;
                surface.Normalize();
                surface *= 4;
                point1 += surface;
                point2 -= surface;
            }
            dc.DrawLine(pen, point1, point2);
        }

        public static void drawLine(SD.Graphics graphics, ControlPoint p1, ControlPoint p2)
        {
            System.Windows.Point point1 = p1.point;
            System.Windows.Point point2 = p2.point;
            // Same trimming as the WPF overload, but by ControlPoint.DefaultPointRadius.
            if (p1.isHollow || p2.isHollow)
            {
                System.Windows.Vector surface = point2 - point1;
                surface.Normalize();
                surface *= ControlPoint.DefaultPointRadius;
                point1 += surface;
                point2 -= surface;
            }
            graphics.DrawLine(ControlPoint.pen2D, (float)point1.X, (float)point1.Y, (float)point2.X, (float)point2.Y);
        }
        //
        //Hit Test behaviour - determines the method called when a mousemove is detected
        //
        //-----------------------------------------------------------------------
        // Function to check the current state
        // given the point below the cursor.
        // Returns:
        //      Valid HitCode from the points or the edges
        //      a negative code when no hits
        //-----------------------------------------------------------------------

        public virtual int getHit(System.Windows.Point At, SmartFrame.Generic.Interfaces.IDpiScaling dpiScaling)
        {
            //Candidates validity must be detremined by the points (vertices) first
            //In case of no hit there, all edges are then checked for hit!
            int retval = points.getHit(At, dpiScaling);
            
            // Edges are tested only when the point set reports a negative code. The first edge
            // whose distance, scaled to units, is below LockInPointRadius wins, so lower-numbered
            // segments take precedence.
            if (retval < 0)
            {
                double scaling = (dpiScaling != null) ? dpiScaling.DpiScalingToUnit : 1;
                for (int i = 0; i < this.NoOfSegments; i++)
                {
                    KeyValuePair<ControlPoint, ControlPoint> seg = getSegment(i);
                    if (VectorCalc.distancePointToSegment(At, seg.Key.point, seg.Value.point) * scaling < ControlPoint.LockInPointRadius)
                        return HitAtEdge(i);
                }
            }
            return retval;
        }

        public int getNextHit(System.Windows.Point At, SmartFrame.Generic.Interfaces.IDpiScaling dpiScaling)
        {
            //Candidates validity must be detremined by the points (vertices) first
            //In case of no hit there, all edges are then checked for hit!
            int retval = points.getNextHit(At, dpiScaling);
            // Unlike getHit there is no radius limit. It starts from the nearest point's distance,
            // or infinity if there is none, and only a strictly closer edge replaces it, so a
            // point wins a tie.
            double current_next = (retval != ControlPoint.NoHit) ? points.getDistanceTo(At, retval, dpiScaling) : double.PositiveInfinity;
            double scaling = (dpiScaling != null) ? dpiScaling.DpiScalingToUnit : 1;

            for (int i = 0; i < this.NoOfSegments; i++)
            {
                KeyValuePair<ControlPoint, ControlPoint> seg = getSegment(i);
                double candidate_next = VectorCalc.distancePointToSegment(At, seg.Key.point, seg.Value.point) * scaling;
                if (current_next > candidate_next)
                {
                    current_next = candidate_next;
                    retval = HitAtEdge(i);
                }
            }

            return retval;
        }

        //
        //Specifies the distance of the cursor the point that matches Hit Code.
        public double getDistanceTo(System.Windows.Point At, int HitCode, SmartFrame.Generic.Interfaces.IDpiScaling dpiScaling)
        {
            bool succeeded;
            // The distance is measured in units to the hot spot of HitCode; a code that cannot be
            // resolved gives positive infinity, so it loses any nearest-hit comparison.
            System.Windows.Point refPoint = getHotSpot(HitCode, out succeeded, dpiScaling);
            if (!succeeded)
                return double.PositiveInfinity;
            return (At - refPoint).Length * ((dpiScaling != null) ? dpiScaling.DpiScalingToUnit : 1);
        }

        public System.Windows.Point getHotSpot(int HitCode, out bool succeeded, SmartFrame.Generic.Interfaces.IDpiScaling dpiScaling)
        {
            // Resolution order: whole object, then point codes through the point set, then edge
            // codes. An edge's hot spot is its midpoint, e.g. (0,0)-(10,4) gives (5,2).
            if (ControlLineSet.HitObject == HitCode)
            {
                succeeded = true;
                return this.RefPoint;
            }
            System.Windows.Point refPoint = points.getHotSpot(HitCode, out succeeded, dpiScaling);
            if (succeeded)
                return refPoint;

            //Controllines defintions will be compared with the hitcode;
            int No = EdgeFromHit(HitCode);
            succeeded = isValidSegment(No);
            if (!succeeded)
                return refPoint;
            KeyValuePair<ControlPoint, ControlPoint> Edge = getSegment(No);
            // A segment with a null end fails, and the point set's returned point comes back with
            // succeeded false.
            succeeded = Edge.Key != null && Edge.Value != null;
            return (!succeeded) ? refPoint : Edge.Key.point + (Edge.Value.point - Edge.Key.point) / 2;
        }

    }
}
