/*
 * Draws a filled rectangle in GDI+ with an optional label below it, and answers hit tests and
 * distance queries for it as a single hit code 0. The WPF draw does nothing. Hit testing and
 * distance scale the size by DpiScalingToPixel but leave the position unscaled. Distances are then
 * converted back with DpiScalingToUnit.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;

using SmartFrame.Generic.Interfaces;

using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Brush = System.Drawing.Brush;
using FontStyle = System.Drawing.FontStyle;

namespace SmartFrame.Generic.ControlProxies
{
    public class LabeledRectangle: IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// The font and brush are static, so every instance shares them.
        /// </summary>
        private static Font textFont = new Font("Book Antiqua", 8, FontStyle.Bold);
        private static Brush textColor = System.Drawing.Brushes.Black;

        public Brush RectColor { get; set; }
        public String Label { get; set; }
        public Boolean ShowLabel { get; set; }
        public Size Size { get; set; }
        public Point Position { get; set; }

        /// <summary>
        /// The label's top-left corner sits 5 units below the rectangle's bottom edge, at the left
        /// edge of the rectangle.
        /// </summary>
        private Point TextPosition {
            get {
                return new Point(Position.X, Position.Y + Size.Height + 5);
            }
        }

        public LabeledRectangle()
        {
            // The defaults are an empty label shown under a red 30 by 30 square at the origin.
            Label = String.Empty;
            Size = new Size(30, 30);
            Position = new Point(0, 0);
            RectColor = System.Drawing.Brushes.Red;
            ShowLabel = true;
        }

        public void draw(DrawingContext dc)
        {
        }

        public void draw(Graphics graphics)
        {
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even one, so
            // a position of 2.5 draws at 2.
            graphics.FillRectangle(RectColor, new Rectangle(Convert.ToInt32(Position.X), Convert.ToInt32(Position.Y), 
                Convert.ToInt32(Size.Width), Convert.ToInt32(Size.Height)));
            if (ShowLabel)
            {
                graphics.DrawString(Label, textFont, textColor, PointCalc.getDrawingPoint(TextPosition));
            }
        }

        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            // Only the size is scaled. With Position (10,10), Size 30 and a factor of 1.5, X
            // values from 10 to 55 count as inside, and the edges are included.
            double scf = (dpiScaling != null) ? dpiScaling.DpiScalingToPixel : 1;
            if (At.X >= Position.X)
            {
                if (At.X <= Position.X + Size.Width * scf)
                {
                    if (At.Y >= Position.Y)
                    {
                        if (At.Y <= Position.Y + Size.Height * scf)
                        {
                            return 0;
                        }
                    }
                }
            }
            return -1;
        }

        public int getNextHit(Point At, IDpiScaling dpiScaling)
        {
            // Always reports hit code 0, whatever the point.
            return 0;
        }

        public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
        {
            double scf = (dpiScaling != null) ? dpiScaling.DpiScalingToPixel : 1;
            double dist = Double.PositiveInfinity;
            // br is the bottom-right corner with the size scaled to pixels, and the tests below
            // split the plane into nine regions around the rectangle.
            Point br = Position + new Vector(Size.Width * scf, Size.Height * scf);
            if (At.X < Position.X)
            {
                if (At.Y < Position.Y)
                {// Location is top left
                    // Corner regions use the straight-line distance to the nearest corner; At
                    // (0,0) against Position (10,10) gives sqrt(200), about 14.14.
                    dist = (At - Position).Length;
                }
                else if (At.Y > br.Y)
                {// Location is bottom left
                    dist = (At - new Point(Position.X, br.Y)).Length;
                }
                else
                {// Location is to the left
                    // Side regions use the distance along one axis only.
                    dist = Position.X - At.X;
                }
            }
            else if (At.X > br.X)
            {
                if (At.Y < Position.Y)
                {// Location is top right
                    dist = (At - new Point(br.X, Position.Y)).Length;
                }
                else if (At.Y > br.Y)
                {// Location is bottom right
                    dist = (At - br).Length;
                }
                else
                {// Location is to the right
                    dist = At.X - br.X;
                }
            }
            else if (At.Y < Position.Y)
            {// Location is top
                dist = Position.Y - At.Y;
            }
            else if (At.Y > br.Y)
            {// Location is bottom
                dist = At.Y - br.Y;
            }
            else
            {
                // Inside the rectangle the distance is 0, returned before any unit conversion.
                return 0.0; // All other cases are inside
            }
            return ((dpiScaling != null) ? dpiScaling.DpiScalingToUnit : 1) * dist;
        }

        public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            // Only hit code 0 succeeds, and the hotspot is always the top-left Position.
            succeeded = HitCode == 0;
            return Position;
        }

    }
}
