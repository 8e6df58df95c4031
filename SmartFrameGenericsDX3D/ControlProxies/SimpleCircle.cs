using System;
using System.Windows;
using System.Windows.Media;
using SmartFrame.Generic.Interfaces;
using Brush = System.Drawing.Brush;
using Pen = System.Drawing.Pen;

namespace SmartFrame.Generic.ControlProxies
{
    public class SimpleCircle : IDrawable, IDrawingDrawable, IHitTest
    {
        #region Public methods and constructors

        public int Radius { get; set; }
        
        public float Thickness { get; set; }
        
        public Brush Color { get; set; }
        
        public Point Position { get; set; }

        public SimpleCircle(int radius, float thickness, Brush color, Point position)
        {
            Radius = radius;
            Thickness = thickness;
            Color = color;
            Position = position;
        }

        /// <summary>
        /// This method is part of the IDrawable interface and is used for
        /// drawing the control in a WPF window. WPF is able to use this interface's
        /// DrawingContext very efficiently.
        /// </summary>
        public void draw(DrawingContext dc)
        {
        }

        /// <summary>
        /// This method is part of the IDrawingDrawable interface and is used for drawing the
        /// hit test object on a System.Drawing window.
        /// </summary>
        /// <param name="graphics"></param>
        public void draw(System.Drawing.Graphics graphics)
        {
            using (var pen = new Pen(Color, Thickness))
                graphics.DrawEllipse(pen, Convert.ToSingle(Position.X - Radius), Convert.ToSingle(Position.Y - Radius), (float)(Radius * 2), (float)(Radius * 2));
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
            // Radius is compared to a distance that has been scaled to units, so a null scaler
            // compares it against raw pixels.
            if (Radius >= getDistanceTo(At, 0, dpiScaling)) return 0;
            return -1;
        }


        /// <summary>
        /// There is only one hot spot, so 0 is always the nearest.
        /// </summary>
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
            // Position is returned for every code, so callers must check succeeded.
            succeeded = HitCode == 0;
            return Position;
        }

        #endregion
    }
}
