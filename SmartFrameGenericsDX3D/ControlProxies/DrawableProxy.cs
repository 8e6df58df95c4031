/*
 * Wraps a stub drawable and applies an optional translation, rotation and scaling to it for three
 * targets: a WPF DrawingContext, a GDI+ Graphics and a DX3D renderer. For 2D targets the
 * transforms are applied around the stub's own draw call and then undone. For 3D, a combined
 * matrix is written into the renderer's objects for the stub, but only while isDirty is set. Hit
 * tests map the queried point back into stub coordinates through the inverse transforms. Hotspots
 * are mapped forward into screen coordinates, so distances are measured there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;

using Point = System.Windows.Point;
using Matrix = System.Windows.Media.Matrix;

namespace SmartFrame.Generic.ControlProxies
{
    public class DrawableProxy : IDrawable, IDrawingDrawable, IDX3DDrawable, IDX3DRefreshable, IHitTest
    {
        public DrawableProxy(IDrawable stub)
        {
            Stub = stub;
            // The transform properties are plain auto-properties that do not set isDirty, so a
            // caller must set isDirty to true after changing them for draw(IDX3DRenderer) to
            // rebuild the 3D matrix.
            isDirty = false;
        }

        public TranslateTransform Translation { get; set; }
        public RotateTransform Rotation { get; set; }
        public ScaleTransform Scaling { get; set; }

        public IDrawable Stub { get; protected set; }
        public bool isDirty { get; set; }

        public virtual void initDX3D(IDX3DRenderer renderer)
        {
            // The Stub != this check stops a proxy whose stub is itself from calling back into
            // this method forever.
            if (this.Stub != null && this.Stub != this && this.Stub is IDX3DDrawable)
            {
                (this.Stub as IDX3DDrawable).initDX3D(renderer);
            }
        }
        public virtual void deInitDX3D(IDX3DRenderer renderer)
        {
            if (this.Stub != null && this.Stub != this && this.Stub is IDX3DDrawable)
            {
                (this.Stub as IDX3DDrawable).deInitDX3D(renderer);
            }
        }
        public virtual void draw(IDX3DRenderer renderer)
        {
            if (this.Stub == null || !(this.Stub is IDX3DDrawable))
            {
                return;
            }
            if (isDirty)  // update transformations if they have been dirty
            {
                // WPF matrices multiply row vectors, so the product Scaling * Rotation *
                // Translation scales a point first, then rotates it, then translates it, in the
                // same order as the 2D paths.
                Matrix m = new Matrix();
                m.SetIdentity();
                if (Scaling != null)
                {
                    m *= Scaling.Value;
                }
                if (Rotation != null)
                {
                    m *= Rotation.Value;
                }
                if (Translation != null)
                {
                    m *= Translation.Value;
                }
                Microsoft.DirectX.Matrix dxm = TrafoCalc.getDX3DMatrix(m);
                List<IDX3DObject> objs = renderer.get(Stub as IDX3DDrawable);
                // If the renderer holds no objects for the stub yet, the stub is drawn once so it
                // can register them, and the list is then fetched again.
                if (objs == null && Stub != this)  // to be sure that renderer knows prio to manipulation
                {
                    (Stub as IDX3DDrawable).draw(renderer);
                    objs = renderer.get(Stub as IDX3DDrawable);
                }
                if (objs != null)   // to enable manipulation after init code is finished check only for not null
                {
                    // Only objects that are DX3DBaseObject receive the matrix in ToScreen; other
                    // object types in the list are left unchanged.
                    foreach (IDX3DObject obj in objs)
                    {
                        if (obj is DX3DBaseObject)
                        {
                            (obj as DX3DBaseObject).ToScreen = dxm;
                        }
                    }
                }
                // The flag is cleared even when no objects were found, so the matrix is not
                // applied again until isDirty is set once more.
                isDirty = false;
            }
            // The stub is drawn on every call, so in a call where it was first drawn during the
            // matrix step it is drawn twice.
            if (Stub != this)
            {
                (Stub as IDX3DDrawable).draw(renderer);
            }
        }
        public virtual void draw(DrawingContext dc)
        {
            if (Stub != null)
            {
                // pcount counts only the transforms actually pushed, so the finally block pops
                // exactly that many even if the stub's draw throws.
                int pcount = 0;
                try
                {
                    // With pushes in the order translation, rotation, scaling, the last push acts
                    // first on content, so content is scaled, then rotated, then translated.
                    if (Translation != null) { dc.PushTransform(Translation); pcount++; }
                    if (Rotation != null) { dc.PushTransform(Rotation); pcount++; }
                    if (Scaling != null) { dc.PushTransform(Scaling); pcount++; }
                    this.Stub.draw(dc);
                }
                finally
                {
                    while (--pcount >= 0) { dc.Pop(); }
                }
            }
        }
        public virtual void draw(Graphics graphics)
        {
            // A stub that also draws through 3D skips its own 2D path while 3D is initialised.
            if (Stub == null || !(Stub is IDrawingDrawable))
            {
                return;
            }
            // Saving and restoring the Graphics state keeps the transforms added here from
            // reaching whatever the caller draws afterwards.
            System.Drawing.Drawing2D.GraphicsState gs = graphics.Save();
            try
            {
                if (Translation != null)
                {
                    // Each Prepend puts the new transform before the existing ones, so the later
                    // calls act on points first: scaling first, then rotation, then this
                    // translation.
                    graphics.TranslateTransform((float)Translation.X, (float)Translation.Y, MatrixOrder.Prepend);
                }
                if (Rotation != null && !Double.IsNaN(Rotation.Angle))
                {
                    // The transform is centred only when the absolute centre coordinates sum to
                    // more than 1.0; with a centre of (0.4, 0.5) the sum is 0.9, so the rotation
                    // is about the origin.
                    bool tr = (Math.Abs(Rotation.CenterX) + Math.Abs(Rotation.CenterY)) > 1.0;
                    if (tr)
                    {
                        graphics.TranslateTransform((float)Rotation.CenterX, (float)Rotation.CenterY, MatrixOrder.Prepend);
                    }
                    // The translations before and after are prepended around the rotation, so a
                    // point is moved by minus the centre, rotated, and moved back.
                    graphics.RotateTransform((float)Rotation.Angle, MatrixOrder.Prepend);
                    if (tr)
                    {
                        graphics.TranslateTransform(-(float)Rotation.CenterX, -(float)Rotation.CenterY, MatrixOrder.Prepend);
                    }
                }
                if (Scaling != null)
                {
                    bool tr = (Math.Abs(Scaling.CenterX) + Math.Abs(Scaling.CenterY)) > 1.0;
                    if (tr)
                    {
                        graphics.TranslateTransform((float)Scaling.CenterX, (float)Scaling.CenterY, MatrixOrder.Prepend);
                    }
                    graphics.ScaleTransform((float)Scaling.ScaleX, (float)Scaling.ScaleY, MatrixOrder.Prepend);
                    if (tr)
                    {
                        graphics.TranslateTransform(-(float)Scaling.CenterX, -(float)Scaling.CenterY, MatrixOrder.Prepend);
                    }
                }
                (Stub as IDrawingDrawable).draw(graphics);
            }
            finally
            {
                graphics.Restore(gs);
            }
        }
        /// <summary>
        /// Returns the stub's hit code for the point mapped into stub coordinates, or -1 when the
        /// stub cannot hit-test or the mapping throws.
        /// </summary>
        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            if (Stub != null && Stub is IHitTest)
            {
                try
                {
                    // A non-invertible transform has a null Inverse, so the mapping in
                    // getTranslated throws in that case and the catch below returns -1.
                    Point transAt = getTranslated(At);
                    return (Stub as IHitTest).getHit(transAt, dpiScaling);
                }
                catch { }   // if point could not be translated back we simply cannot find any hit
            }
            return -1;
        }
        public int getNextHit(Point At, IDpiScaling dpiScaling) 
        {
            if (Stub != null && Stub is IHitTest)
            {
                try
                {
                    Point transAt = getTranslated(At);
                    return (Stub as IHitTest).getNextHit(transAt, dpiScaling);
                }
                catch { }   // if point could not be translated back we simply cannot find any hit
            }
            return -1;
        }

        /// <summary>
        /// The hotspot is transformed to screen coordinates first, so the distance is measured
        /// against the point as given. The result is converted to units when DPI
        /// scaling is supplied.
        /// </summary>
        public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
        {
            if (Stub != null && Stub is IHitTest)
            {
                try
                {
                    bool suc;
                    Point hp = getHotSpot(HitCode, out suc, dpiScaling);
                    if (suc)
                    {
                        // hp is already in screen coordinates, so the vector length is in the same
                        // units as At before it is scaled by DpiScalingToUnit.
                        Vector w = hp - (Point)At;
                        return w.Length * ((dpiScaling != null) ? dpiScaling.DpiScalingToUnit : 1);
                    }
                }
                catch { }
            }
            // Positive infinity means "no distance" and covers a missing stub, a failed hotspot
            // and any exception.
            return Double.PositiveInfinity;
        }
        public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            // Get hotspot from stub 
            if (Stub == null || !(Stub is IHitTest))
            {
                succeeded = false;
                return new Point();
            }
            else
            {
                Point pnt = (Stub as IHitTest).getHotSpot(HitCode, out succeeded, dpiScaling);
                if (succeeded)
                {
                    // Transform to inverse
                    try
                    {
                        // The forward order scaling, rotation, translation matches how the stub is
                        // drawn, so the hotspot lands where it appears on screen.
                        if (Scaling != null)
                        {
                            pnt = Scaling.Transform(pnt);
                        }
                        if (Rotation != null)
                        {
                            pnt = Rotation.Transform(pnt);
                        }
                        if (Translation != null)
                        {
                            pnt = Translation.Transform(pnt);
                        }
                    }
                    catch
                    {
                        // In case the point cannot be translated back, we would not have access to it
                        succeeded = false;
                    }
                }
                return pnt;
            }
        }

        /// <summary>
        /// Undoes the draw transforms in reverse order. With Translation (10,0) and Scaling 2, the
        /// point (30,4) becomes (20,4) and then (10,2).
        /// </summary>
        private Point getTranslated(Point p)
        {
            Point transAt = p;
            if (Translation != null)
            {
                transAt = Translation.Inverse.Transform(transAt);
            }
            if (Rotation != null)
            {
                transAt = Rotation.Inverse.Transform(transAt);
            }
            if (Scaling != null)
            {
                transAt = Scaling.Inverse.Transform(transAt);
            }
            return transAt;

        }
    }
}
