using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Forms;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using GMap.NET;
using SmartFrame.OSM;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Allows to work with an OSM drawable, which is yet still limited to the
    /// bounding box.
    /// </summary>
    public class OSMSelectProxy : BaseProxy
    {
        /// <summary>
        /// A hit code for the centre point, chosen to stay apart from the node and line hit codes
        /// of the selector polygon.
        /// </summary>
        private static readonly int CenterHitCode = 2000;
        /// <summary>
        /// A sentinel meaning that no rotate or resize drag through the manipulator has an anchor
        /// yet.
        /// </summary>
        private static Point invalidPoint = new Point(double.MaxValue, double.MaxValue);

        /// <summary>
        /// Data bindings
        /// </summary>
        private DataBundle Data { get; set; }

        /// <summary>
        /// Selector visualisation
        /// </summary>
        private Polygon Selector { get; set; }
        private DrawableProxy SelectorProxy { get; set; }

        /// <summary>
        /// Manipulption area
        /// </summary>
        private ManipulateObjectDrawable Manipulate { get; set; }
        private DrawableProxy ManipulateProxy { get; set; }

        /// <summary>
        /// Center of the bounding box
        /// </summary>
        private Point Center { get; set; }
        private ControlPoint CenterPoint { get; set; }
        private DrawableProxy CenterProxy { get; set; }

        /// <summary>
        /// Movement anchor
        /// </summary>
        private Point lastPosition = invalidPoint;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="master"></param>
        public OSMSelectProxy(MDXTMEMControl master) : base(master)
        {
        }

        /// <summary>
        /// Init with a bounding box
        /// </summary>
        /// <param name="data"></param>
        public void Init(DataBundle data)
        {
            Data = data;
            // Any earlier selector and its DirectX resources are dropped before the new one is
            // built.
            CreateSelector();
        }

        /// <summary>
        /// Reset all
        /// </summary>
        public void Deinit()
        {
            Reset();
            Data = null;
        }

        /// <summary>
        /// Remove all method to make the object ready for the next data
        /// bundle, in case of multimap support of OSM
        /// </summary>
        private void Reset()
        {
            // The drawables are cleared first so nothing draws a proxy while it is being torn
            // down.
            drawables.Clear();
            SelectorProxy?.deInitDX3D(TMEMControl);
            Selector = null;
            SelectorProxy = null;
            CenterProxy?.deInitDX3D(TMEMControl);
            CenterPoint = null;
            CenterProxy = null;
            ManipulateProxy?.deInitDX3D(TMEMControl);
            Manipulate = null;
            ManipulateProxy = null;
        }

        /// <summary>
        /// Create the bounding box selection object
        /// </summary>
        private void CreateSelector()
        {
            Reset();

            // With no data only the centre point and manipulator are made; UpdateControls then
            // returns early because Selector is null.
            if (Data != null)
            {
                Selector = new Polygon() { Closed = true };

                // Safe access the polygon
                lock (Data.BoundingBox.DataLock)
                {
                    // Only the number of nodes is taken here; their screen positions are filled in
                    // by UpdateControls.
                    foreach (PointLatLng p in Data.BoundingBox.Polygon)
                        Selector.Add(new ControlPoint() { state = ControlPoint.States.Fixed });
                }

                // Create selector area
                Center = Data.CenterOfBoundingBox();
                SelectorProxy = new DrawableProxy(Selector);
                if (DX3DInitialized)
                    SelectorProxy.initDX3D(TMEMControl);
                drawables.Add(SelectorProxy);
            }

            // Additionally create in any case the magnefier points
            CenterPoint = new ControlPoint() { state = ControlPoint.States.Fixed };
            CenterProxy = new DrawableProxy(CenterPoint);
            if (DX3DInitialized)
                CenterProxy.initDX3D(TMEMControl);
            drawables.Add(CenterProxy);

            Manipulate = new ManipulateObjectDrawable(TMEMControl) { isDirty = true };
            ManipulateProxy = new DrawableProxy(Manipulate);
            if (DX3DInitialized)
                ManipulateProxy.initDX3D(TMEMControl);
            drawables.Add(ManipulateProxy);
        }

        /// <summary>
        /// MouseDown event handling, used to move the corner points
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            // The manipulator gets the first chance; any drag it claims is tracked as HitOffset,
            // and its Mode picks the action.
            Point p = new Point(e.X, e.Y);

            // Check whether the manipulator shall handle this (offset|rotation|expand|edit)
            if (Manipulate.HandleMouseDown(p))
            {
                movingHotSpot = ManipulateObjectDrawable.HitOffset;
                return true;
            }

            // Check hit with the control
            int hit = getHit(p, TMEMControl);
            if (hit != ControlPoint.NoHit)
            {
                // Handle clip drag-mode
                if (hit == CenterHitCode)
                {
                    movingHotSpot = CenterHitCode;
                    // A drag on the centre always moves the whole polygon.
                    Manipulate.Mode = ManipulateObjectDrawable.Modes.Move;
                    return true;
                }
                // Pickup bounding box resizing
                else if (hit != ControlLineSet.HitObject)
                {
                    // A hit on a node turns into the polygon index, so HandleEdit and the other
                    // handlers can index the polygon directly with movingHotSpot.
                    int offset = Selector.NodeFromHit(hit);
                    movingHotSpot = offset;
                    return true; // grab a control point
                }
            }

            // Serve base
            return base.HandleMouseDown(e);
        }

        /// <summary>
        /// Support object clicking, object is composed of line and controlpoints
        /// </summary>
        /// <param name="at"></param>
        /// <param name="dpiScaling"></param>
        /// <returns></returns>
        public override int getHit(System.Windows.Point at, IDpiScaling dpiScaling)
        {
            // The centre point is tested before the polygon so it wins where the two overlap.
            int hit = CenterPoint?.getHit(at, dpiScaling) ?? ControlPoint.NoHit;
            if (hit != ControlPoint.NoHit)
                return CenterHitCode;

            return Selector?.getHit(at, dpiScaling) ?? ControlPoint.NoHit;
        }


        /// <summary>
        /// MouseMove event handling, used to move the corner points
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseMove(MouseEventArgs e)
        {
            Point position = new Point(e.X, e.Y);
            
            // Having grabbed the bounding box
            if (movingHotSpot != ControlPoint.NoHit)
            {
                Point worldPoint = TMEMControl.ScreenToWorld(position);
                // Edit and Move work on geographic coordinates, while Rotate and Resize need world
                // coordinates for their geometry.
                PointLatLng latLong = Data.GeoTrafo.WorldToGeo(worldPoint);

                // Take action in accordance with the mode
                switch (Manipulate.Mode)
                {
                    case ManipulateObjectDrawable.Modes.Edit:
                        HandleEdit(latLong);
                        break;
                    case ManipulateObjectDrawable.Modes.Move:
                        HandleMove(latLong);
                        break;
                    case ManipulateObjectDrawable.Modes.Rotate:
                        HandleRotate(worldPoint);
                        break;
                    case ManipulateObjectDrawable.Modes.Resize:
                        HandleResize(worldPoint);
                        break;
                }
                return true;
            }

            // If we shall update the mode, show it to the user
            if (Manipulate.HandleMouseOver(position))
                return true;

            return base.HandleMouseMove(e);
        }

        /// <summary>
        /// MouseMove event handling, used to move the corner points
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private void HandleEdit(PointLatLng latLong)
        {
            // Update the bounding box with clippling
            lock (Data.BoundingBox.DataLock)
            {
                // Only the grabbed node moves, and the centre is worked out again from the new
                // polygon.
                Data.BoundingBox.Polygon[movingHotSpot] = latLong;
                Center = Data.CenterOfBoundingBox();
            }
        }

        /// <summary>
        /// MouseMove event handling, used to move the corner points
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private void HandleMove(PointLatLng latLong)
        {
            // Update the bounding box with clippling
            lock (Data.BoundingBox.DataLock)
            {
                // We have to determine the movement offset, the easier
                // way is possibly to make it geo-based
                SizeLatLng osmOffset = new SizeLatLng();
                if (movingHotSpot == CenterHitCode)
                {
                    // The offset is the anchor minus the mouse, and it is then added to every
                    // node.
                    osmOffset = Data.GeoTrafo.WorldToGeo(Center) - latLong;
                }
                else if (movingHotSpot == ManipulateObjectDrawable.HitOffset)
                {
                    Point position = TMEMControl.ScreenToWorld(Manipulate.Position);
                    osmOffset = Data.GeoTrafo.WorldToGeo(position) - latLong;
                }
                else
                {
                    // Dragging a node in Move mode moves the whole polygon by that node's travel.
                    osmOffset = Data.BoundingBox.Polygon[movingHotSpot] - latLong;
                }
                for (int ti = 0; ti < Data.BoundingBox.Polygon.Count; ti++)
                    Data.BoundingBox.Polygon[ti] += osmOffset;
                Center = Data.CenterOfBoundingBox();
            }
        }

        /// <summary>
        /// MouseMove event handling, used to move the corner points
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private void HandleRotate(Point worldPoint)
        {
            // Update the bounding box wrt rotation
            lock (Data.BoundingBox.DataLock)
            {
                // Determine the angle
                Point firstPos;
                if (movingHotSpot == ManipulateObjectDrawable.HitOffset)
                {
                    // On the first move of a drag the anchor is the current point, so that step
                    // turns by zero.
                    if (lastPosition == invalidPoint)
                        lastPosition = worldPoint;
                    firstPos = lastPosition;
                    // Manipulator drags apply the angle step by step against the previous mouse
                    // position, while node drags measure from the node itself.
                    lastPosition = worldPoint;
                }
                else
                {
                    firstPos = Data.GeoTrafo.GeoToWorld(Data.BoundingBox.Polygon[movingHotSpot]);
                }

                Vector firstReference = Center - firstPos;
                Vector secondReference = Center - worldPoint;
                // For example, references (1,0) and (0,1) give +90 degrees about the centre; the
                // centre itself stays fixed.
                RotateTransform arrow = new RotateTransform(
                    Vector.AngleBetween(firstReference, secondReference),
                    Center.X, Center.Y);

                // Iterate over all corners
                for (int ti = 0; ti < Data.BoundingBox.Polygon.Count; ti++)
                {
                    // The rotation is done in world space, because latitude and longitude degrees
                    // are not of equal length.
                    Point originalWorld = Data.GeoTrafo.GeoToWorld(Data.BoundingBox.Polygon[ti]);
                    Point scaledWorld = arrow.Transform(originalWorld);
                    PointLatLng scaledGeo = Data.GeoTrafo.WorldToGeo(scaledWorld);
                    Data.BoundingBox.Polygon[ti] = scaledGeo;
                }
            }
        }

        /// <summary>
        /// MouseMove event handling, used to move the corner points
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private void HandleResize(Point worldPoint)
        {
            // Update the bounding box wrt resize
            lock (Data.BoundingBox.DataLock)
            {
                // Determine the scale
                Point firstPos;
                if (movingHotSpot == ManipulateObjectDrawable.HitOffset)
                {
                    if (lastPosition == invalidPoint)
                        lastPosition = worldPoint;
                    firstPos = lastPosition;
                    lastPosition = worldPoint;
                }
                else
                {
                    firstPos = Data.GeoTrafo.GeoToWorld(Data.BoundingBox.Polygon[movingHotSpot]);
                }

                Vector firstReference = Center - firstPos;
                Vector secondReference = Center - worldPoint;
                double delta = firstReference.Length - secondReference.Length;
                // The scale is the ratio of the distances from the centre. For example, going from
                // 100 to 120 gives delta -20 and a scale of 1.2. A first position lying on the
                // centre gives a zero length and a scale that is not finite.
                double scale = 1 - delta / firstReference.Length;
                ScaleTransform stransform = new ScaleTransform(scale, scale, Center.X, Center.Y);

                // Iterate over all corners
                for (int ti = 0; ti < Data.BoundingBox.Polygon.Count; ti++)
                {
                    Point originalWorld = Data.GeoTrafo.GeoToWorld(Data.BoundingBox.Polygon[ti]);
                    Point scaledWorld = stransform.Transform(originalWorld);
                    PointLatLng scaledGeo = Data.GeoTrafo.WorldToGeo(scaledWorld);
                    Data.BoundingBox.Polygon[ti] = scaledGeo;
                }
            }
        }

        /// <summary>
        /// Handle mouseUp
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if (movingHotSpot != ControlPoint.NoHit)
            {
                // After each drag the manipulator goes back to Edit mode, and the anchor and the
                // grab are cleared.
                Manipulate.Mode = ManipulateObjectDrawable.Modes.Edit;
                lastPosition = invalidPoint;
                movingHotSpot = ControlPoint.NoHit;
                return true;
            }
            return base.HandleMouseUp(e);
        }

        /// <summary>
        /// Handle mouseDblClick (insert new node if near)
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            Point position = new Point(e.X, e.Y);
            int hit = Selector?.getHit(position, TMEMControl) ?? ControlPoint.NoHit;
            if (e.Button == System.Windows.Forms.MouseButtons.Left && hit != ControlPoint.NoHit)
            {
                // Determine the edge being clicked
                int edge = Selector.EdgeFromHit(hit);
                // The edge runs from its start node to the next one, wrapping from the last node
                // back to 0, because the polygon is closed.
                Point p1 = Selector.getStartPoint(edge).point;
                Point p2 = Selector.getStartPoint(edge == Selector.NoOfSegments - 1 ? 0 : edge + 1).point;
                // The new node is snapped onto the clicked edge, so inserting it leaves the
                // outline unchanged.
                Point np = VectorCalc.nextPointOnSegment(position, p1, p2);
                Point worldPoint = TMEMControl.ScreenToWorld(np);
                PointLatLng latLong = Data.GeoTrafo.WorldToGeo(worldPoint);

                // Insert edge
                lock (Data.BoundingBox.DataLock)
                {
                    // The node is inserted right after the edge's start, and the selector gets the
                    // same index so both lists stay aligned.
                    Data.BoundingBox.Polygon.Insert(edge + 1, latLong);
                    Selector.InsertAt(edge + 1, new ControlPoint() { point = position, state = ControlPoint.States.Fixed });
                    Center = Data.CenterOfBoundingBox();
                }
            }

            return base.HandleMouseDoubleClick(e);
        }

        /// <summary>
        /// Make visualization updated
        /// </summary>
        protected override void UpdateControls()
        {
            base.UpdateControls();

            // Skip on invalid pointers
            if (Data == null || Selector == null)
                return;

            bool change = false;
            double top = double.MaxValue;
            lock (Data.BoundingBox.DataLock)
            {
                // Create correct number of nodes
                int count = Selector.NoOfSegments - Data.BoundingBox.Polygon.Count;
                if (count > 0)
                    Selector.RemoveRange(Data.BoundingBox.Polygon.Count - 1, count);
                while (count++ < 0)
                    Selector.Add(new ControlPoint() { state = ControlPoint.States.Fixed });

                // Update node position based on OSM
                for (int ti = 0; ti < Data.BoundingBox.Polygon.Count; ti++)
                {
                    Point worldPoint = Data.GeoTrafo.GeoToWorld(Data.BoundingBox.Polygon[ti]);
                    Point screenPoint = TMEMControl.WorldToScreen(worldPoint);
                    ControlPoint cp = Selector.getStartPoint(ti);
                    if (cp != null && cp.point != screenPoint)
                    {
                        cp.point = screenPoint;
                        change = true;
                    }
                    // The topmost screen Y of the polygon sets where the manipulator is drawn.
                    top = Math.Min(top, screenPoint.Y);
                }
            }

            // Update centerpoint
            Point scenter = TMEMControl.WorldToScreen(Center);
            if (CenterPoint.point != scenter)
            {
                CenterPoint.point = scenter;
                CenterPoint.isDirty = true;
            }

            // Update dependant visualization
            if (change)
            {
                Selector.isDirty = true;
                // The manipulator sits 90 pixels left of the centre and 30 above the top; it only
                // moves when a node has moved.
                Manipulate.Position = new Point(scenter.X, top) + new Vector(-90, -30);
            }
        }
    }
}
