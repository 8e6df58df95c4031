/*
 * Draws a horizontal bar with two thumbs for choosing a sub-range of RangeMin to RangeMax, and
 * lets the mouse drag the nearer thumb. ToX maps values onto the bar and ToValue maps mouse
 * positions back, clamped and rounded. Changes to LeftRange or RightRange, by code or by mouse, go
 * through SetRange, which repaints and raises RangeValuesChanged only on a real change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Controls
{
    /// <summary>
    /// A bar from RangeMin to RangeMax with two thumbs that the mouse drags; the part between
    /// LeftRange and RightRange is drawn in the focus colour and the values are written beside it.
    /// </summary>
    public class RangeSelectorControl : UserControl
    {
        private float rangeMin = 0;
        private float rangeMax = 100;
        private float leftRange = 0;
        private float rightRange = 100;
        /// <summary>
        /// Chosen on mouse down and cleared on mouse up; while it is 0, mouse moves change nothing.
        /// </summary>
        private int draggedThumb = 0; // 1 left, 2 right

        public event EventHandler RangeValuesChanged;

        public Color DisabledBarColor { get; set; } = Color.DimGray;
        public Color DisabledRangeLabelColor { get; set; } = Color.Gray;
        public Color InFocusBarColor { get; set; } = Color.DarkOrange;
        public Color InFocusRangeLabelColor { get; set; } = Color.Green;
        public Color OutputStringFontColor { get; set; } = Color.Black;
        public Color ThumbColor { get; set; } = Color.Crimson;
        public Font LabelFont { get; set; } = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
        public uint GapFromLeftMargin { get; set; } = 10;
        public uint GapFromRightMargin { get; set; } = 10;
        public uint MiddleBarWidth { get; set; } = 3;
        public float HeightOfThumb { get; set; } = 20;
        public float WidthOfThumb { get; set; } = 10;
        public int NumberOfDigits { get; set; } = 1;
        public int NumberOfTicks { get; set; } = 1;
        public bool ShowMidValue { get; set; } = true;

        public float RangeMin
        {
            get { return rangeMin; }
            // Neither bound pulls LeftRange or RightRange back inside, and no RangeValuesChanged
            // is raised.
            set { rangeMin = value; Invalidate(); }
        }

        public float RangeMax
        {
            get { return rangeMax; }
            set { rangeMax = value; Invalidate(); }
        }

        public float LeftRange
        {
            get { return leftRange; }
            // A value set from code is not clamped to the range or to RightRange; only dragging
            // keeps left no greater than right.
            set { SetRange(value, rightRange); }
        }

        public float RightRange
        {
            get { return rightRange; }
            set { SetRange(leftRange, value); }
        }

        public RangeSelectorControl()
        {
            DoubleBuffered = true;
        }

        private void SetRange(float left, float right)
        {
            // Skipping equal values keeps mouse moves that land on the same rounded value from
            // raising the event again.
            if (left == leftRange && right == rightRange)
            {
                return;
            }
            leftRange = left;
            rightRange = right;
            Invalidate();
            RangeValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The bar is inset by half a thumb on each side, so a thumb at either end stays inside the
        /// margin gaps.
        /// </summary>
        private float BarLeft => GapFromLeftMargin + WidthOfThumb / 2;
        private float BarRight => Width - GapFromRightMargin - WidthOfThumb / 2;
        private float BarY => HeightOfThumb / 2 + 2;

        private float ToX(float value)
        {
            // Example: range 0 to 100, width 200, gaps 10 and thumb width 10 give a bar from 15 to
            // 185, so value 50 lies at 15 + 0.5 * 170 = 100. An empty range puts every value at
            // the left end instead of dividing by zero.
            return rangeMax == rangeMin ? BarLeft : BarLeft + (value - rangeMin) / (rangeMax - rangeMin) * (BarRight - BarLeft);
        }

        private float ToValue(float x)
        {
            float value = BarRight == BarLeft ? rangeMin : rangeMin + (x - BarLeft) / (BarRight - BarLeft) * (rangeMax - rangeMin);
            // Mouse positions off the bar clamp to RangeMin or RangeMax; Math.Round needs
            // NumberOfDigits from 0 to 15 and throws otherwise.
            return (float)Math.Round(Math.Max(rangeMin, Math.Min(rangeMax, value)), NumberOfDigits);
        }

        private string FormatValue(float value)
        {
            return value.ToString("F" + NumberOfDigits);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            float left = ToX(leftRange), right = ToX(rightRange), y = BarY;
            using (Pen bar = new Pen(DisabledBarColor, MiddleBarWidth))
            using (Pen focus = new Pen(InFocusBarColor, MiddleBarWidth))
            using (Brush thumb = new SolidBrush(ThumbColor))
            using (Brush disabledLabel = new SolidBrush(DisabledRangeLabelColor))
            using (Brush focusLabel = new SolidBrush(InFocusRangeLabelColor))
            using (Brush output = new SolidBrush(OutputStringFontColor))
            {
                g.DrawLine(bar, BarLeft, y, BarRight, y);
                // NumberOfTicks counts intervals, so 4 ticks draw 5 marks; zero or less draws none
                // and avoids dividing by zero.
                for (int i = 0; NumberOfTicks > 0 && i <= NumberOfTicks; i++)
                {
                    float x = BarLeft + i * (BarRight - BarLeft) / NumberOfTicks;
                    g.DrawLine(Pens.Gray, x, y + HeightOfThumb / 2, x, y + HeightOfThumb / 2 + 3);
                }
                g.DrawLine(focus, left, y, right, y);
                g.FillRectangle(thumb, left - WidthOfThumb / 2, y - HeightOfThumb / 2, WidthOfThumb, HeightOfThumb);
                g.FillRectangle(thumb, right - WidthOfThumb / 2, y - HeightOfThumb / 2, WidthOfThumb, HeightOfThumb);

                float labelY = y + HeightOfThumb / 2 + 4;
                // The range ends are written under the bar ends, and the thumb values one line
                // lower, each aligned to the outer edge of its thumb.
                g.DrawString(FormatValue(rangeMin), LabelFont, disabledLabel, GapFromLeftMargin, labelY);
                SizeF maxSize = g.MeasureString(FormatValue(rangeMax), LabelFont);
                g.DrawString(FormatValue(rangeMax), LabelFont, disabledLabel, Width - GapFromRightMargin - maxSize.Width, labelY);
                g.DrawString(FormatValue(leftRange), LabelFont, focusLabel, left - WidthOfThumb / 2, labelY + maxSize.Height);
                SizeF rightSize = g.MeasureString(FormatValue(rightRange), LabelFont);
                g.DrawString(FormatValue(rightRange), LabelFont, focusLabel, right + WidthOfThumb / 2 - rightSize.Width, labelY + maxSize.Height);
                if (ShowMidValue)
                {
                    string mid = FormatValue((leftRange + rightRange) / 2);
                    // Centred between the two thumbs on the first label line.
                    g.DrawString(mid, LabelFont, output, (left + right - g.MeasureString(mid, LabelFont).Width) / 2, labelY);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // On a tie the left thumb is taken; calling OnMouseMove makes a plain click move the
            // chosen thumb to the pointer.
            draggedThumb = Math.Abs(e.X - ToX(leftRange)) <= Math.Abs(e.X - ToX(rightRange)) ? 1 : 2;
            OnMouseMove(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (draggedThumb == 1)
            {
                // Clamped against the other thumb, so the thumbs may meet but never cross.
                SetRange(Math.Min(ToValue(e.X), rightRange), rightRange);
            }
            else if (draggedThumb == 2)
            {
                SetRange(leftRange, Math.Max(ToValue(e.X), leftRange));
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            draggedThumb = 0;
        }
    }
}
