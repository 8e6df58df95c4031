/*
 * A polygon proxy whose WPF and GDI+ draw overrides only pass the call on to the Polygon base
 * drawing.
 */
using SD = System.Drawing;
using SWM = System.Windows.Media;

namespace SmartFrame.Generic.ControlProxies
{
    internal class ControlArea : Polygon
    {
        public override void draw(SWM.DrawingContext dc)
        {
            base.draw(dc);
        }

        public override void draw(SD.Graphics graphics)
        {
            base.draw(graphics);
        }
    }
}
