/*
 * Draws a label as a horizontal bar in BarColor, filled from the left edge to the FillingState
 * percentage of the width. The bar and a border in the same color are painted first, and then the
 * base Label draws its text over them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.CANSingleValue.Controls
{
    public class HorizontalBarLabel : Label
    {
        private Color barColor = Color.Blue;

        public Color BarColor
        {
            set
            {
                barColor = value;
            }
            get
            {
                return barColor;
            }
        }

        private uint fillingState;     // to be shown in %
        public uint FillingState
        {
            get
            {
                return fillingState;
            }
            set
            {
                fillingState = value;
            }

        }

        protected override void OnPaint(PaintEventArgs e)
        {

            SolidBrush brush = new SolidBrush(barColor);
            // calculate the baseline:
            if (Width * fillingState > int.MaxValue)
                fillingState = 100;
            // Width times fillingState is computed as a long before the division, so a Width of
            // 200 at 25 percent gives 5000 / 100 = 50 pixels. A product above int.MaxValue resets
            // the stored state to 100, which fills the full width.
            int BaseLine = System.Convert.ToInt32(Width * fillingState) / 100;

            e.Graphics.FillRectangle(brush, new Rectangle(0, 0, BaseLine, Height));
            ControlPaint.DrawBorder(e.Graphics, new Rectangle(0, 0, Width, Height),
                                    barColor, ButtonBorderStyle.Solid);

            // This is called last, so the label's text is drawn on top of the bar.
            base.OnPaint(e);
        }
    }
}
