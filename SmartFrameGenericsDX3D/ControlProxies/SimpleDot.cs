using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Properties;
using SmartFrame.Generic.Util;
using DrawingContext = System.Windows.Media.DrawingContext;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace SmartFrame.Generic.ControlProxies
{
    public class SimpleDot : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        #region Public methods and constructors

        public int Radius
        {
            get { return radius; }
            set
            {
                // Unchanged values do not mark the dot dirty, which avoids needless DirectX
                // updates.
                if (this.radius == value) return;
                this.radius = value;
                this.isDirty = true;
            }
        }
        private int radius = 2;


        public System.Drawing.Brush Brush
        {
            get { return brush; }
            set
            {
                // Compared by reference, so an equal but different brush instance still marks the
                // dot dirty.
                if (this.brush == value) return;
                this.brush = value;
                this.isDirty = true;
            }
        }
        private Brush brush = Brushes.DarkGray;


        public Point Position
        {
            get { return position; }
            set
            {
                if (this.position == value) return;
                this.position = value;
                this.isDirty = true;
            }
        }
        private Point position;


        public SimpleDot(int radius, System.Drawing.Brush brush, Point position)
        {
            Radius = radius;
            Brush = brush;
            Position = position;
        }

        public override void initDX3D(IDX3DRenderer renderer)
        {
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
        }

        /// <summary>
        /// This method is part of the IDX3DDrawable interface and is used for
        /// drawing the control in a - besides WPF - DirectX 3D window.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {
            if (!DX3DInitialized || renderer == null)
                return;

            if (renderer.hasAny(this))
            {
                if (isDirty)
                {
                    updateSimpleDotDX3D(renderer);

                    isDirty = false;
                }
            }
            else
            {
                // Each dot owns its own texture and sprite; these are released through the
                // sprite's Dispose only if setup fails.
                DX3DSprite dx3dApex = new DX3DSprite();
                try
                {
                    SolidBrush brush = Brush as SolidBrush;
                    dx3dApex.Center = new Vector3(0f, 0f, 0f);
                    dx3dApex.Texture = new Texture(renderer.DX3Ddevice, Resources.WhiteDot14, Usage.None, Pool.Managed);
                    dx3dApex.Sprite = new Microsoft.DirectX.Direct3D.Sprite(renderer.DX3Ddevice);
                    // Only SolidBrush colours carry over to DirectX; any other brush renders dark
                    // grey.
                    dx3dApex.Color = brush != null ? brush.Color : System.Drawing.Color.DarkGray;
                    // Registered before sizing because updateSimpleDotDX3D reads the sprite back
                    // from the renderer.
                    renderer.update(this, new List<IDX3DObject>() { dx3dApex });
                    updateSimpleDotDX3D(renderer);
                }
                catch
                {
                    dx3dApex.Dispose();
                }
            }
        }

        private void updateSimpleDotDX3D(IDX3DRenderer renderer)
        {
            if (renderer == null)
                return;
            var dpiScalingScale = (renderer as IDpiScaling)?.DpiScalingToPixel ?? 1d;
            var dx3dObjects = renderer.get(this);

            if (dx3dObjects?.Count > 0)
            {
                if (dx3dObjects[0] is DX3DSprite dx3dApex)
                {
                    dx3dApex.Position = new Vector3((float)Position.X, (float)Position.Y, 0f);
                    SolidBrush solidBrush = Brush as SolidBrush;
                    dx3dApex.Color = solidBrush != null ? solidBrush.Color : System.Drawing.Color.DarkGray;
                    // The sprite is sized to the diameter in device pixels; the +0.25 rounds
                    // just-below-half values up, so radius 2 at 1.125 scale gives 4.5 + 0.25,
                    // which rounds to 5 px.
                    dx3dApex.Size = new System.Drawing.Size(Convert.ToInt32(Math.Round(2 * Radius * dpiScalingScale + 0.25)), Convert.ToInt32(Math.Round(2 * Radius * dpiScalingScale + 0.25)));
                }
            }
        }

        /// <summary>
        /// This method is part of the IDrawable interface and is used for
        /// drawing the control in a WPF window. WPF is able to use this interface's
        /// DrawingContext very efficiently.
        /// </summary>
        public void draw(DrawingContext dc)
        {
            if (DX3DInitialized)
                return;
        }

        /// <summary>
        /// This method is part of the IDrawingDrawable interface and is used for drawing the
        /// hit test object on a System.Drawing window. Here you should check if DX3DInitialized
        /// is true; then stop, if it is, cause the SF3Renderer takes over the drawing. Otherwise
        /// you have to draw it in the "old" way.
        /// </summary>
        /// <param name="graphics"></param>
        public void draw(System.Drawing.Graphics graphics)
        {
            if (DX3DInitialized) return;
            graphics.FillEllipse(Brush, Convert.ToSingle(Position.X - Radius), Convert.ToSingle(Position.Y - Radius), (float)(Radius * 2), (float)(Radius * 2));
        }

        /// <summary>
        /// This method is part of the IHitTest interface and always called when determining wether
        /// the object is hit by MouseEvents. You shoud go deep enough to require meaningful
        /// hit testing, but you should be also efficient since this method could be called
        /// many times per second.
        /// </summary>
        /// <param name="At"></param>
        /// <returns></returns>
        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            // The hit is inclusive at the edge: a distance exactly equal to Radius counts.
            if (Radius >= getDistanceTo(At, 0, dpiScaling)) return 0;
            return -1;
        }


        public int getNextHit(Point At, IDpiScaling dpiScaling)
        {
            return 0;
        }


        public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
        {
            if (HitCode != 0) return double.PositiveInfinity;
            return (Position - At).Length * (dpiScaling?.DpiScalingToUnit ?? 1d);
        }

        public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            succeeded = HitCode == 0;
            return Position;
        }

        #endregion
    }
}
