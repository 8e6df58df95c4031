/*
 * Converts a WPF brush to a GDI+ color. Only a SolidColorBrush yields its ARGB color; any other
 * brush, or null, returns defColor.
 */
using System.Windows.Media;

namespace SmartFrame.Generic.Util
{
    public class DrawingMediaConverter
    {
        public static System.Drawing.Color ColorFromBrush(Brush brush, System.Drawing.Color defColor)
        {
            var scb = brush as SolidColorBrush;

            if (null == scb) return defColor;

            var color = scb.Color;

            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
