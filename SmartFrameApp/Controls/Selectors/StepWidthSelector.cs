using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Controls.Selectors
{
    /// <summary>
    /// Picks a step width out of a list of values: shows the selected value with its unit and a
    /// mark per value; a left click selects the next value, a right click the previous one.
    /// </summary>
    public class StepWidthSelector : Control
    {
        public enum LabelHeightAligments
        {
            Center,
        }

        private List<float> values = new List<float>();
        private int selectedValueIndex;
        private bool hovered;

        public StepWidthSelector()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        public Color HoverColor { get; set; } = Color.Orange;

        public Color SelectedColor { get; set; } = Color.OrangeRed;

        public Color UnSelectedColor { get; set; } = Color.YellowGreen;

        public LabelHeightAligments LabelAlignment { get; set; }

        public string Unit { get { return unit; } set { unit = value; Invalidate(); } }
        private string unit = string.Empty;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<float> Values
        {
            get { return values; }
            // Null is turned into an empty list.
            set { values = value ?? new List<float>(); Invalidate(); }
        }

        /// <summary>
        /// Index into Values; kept within the list when values are there.
        /// </summary>
        public int SelectedValueIndex
        {
            // An out-of-range index is clamped on read while the stored value is kept. With no
            // values, the raw index comes back.
            get { return values.Count == 0 ? selectedValueIndex : Math.Max(0, Math.Min(values.Count - 1, selectedValueIndex)); }
            set { selectedValueIndex = value; Invalidate(); }
        }

        /// <summary>
        /// The selected step width; 0 without values.
        /// </summary>
        public float SelectedValue
        {
            get { return values.Count == 0 ? 0f : values[SelectedValueIndex]; }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (values.Count > 0)
            {
                // Adding Count - 1 modulo Count steps back one with wrap. For example, with 4
                // values index 0 becomes 3.
                int step = e.Button == MouseButtons.Right ? values.Count - 1 : 1;
                SelectedValueIndex = (SelectedValueIndex + step) % values.Count;
            }
            base.OnMouseClick(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hovered = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hovered = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            const int markSize = 4;
            Rectangle label = new Rectangle(0, 0, Width, Height - markSize - 2);
            // The value uses the default float formatting, directly followed by the unit.
            TextRenderer.DrawText(e.Graphics, SelectedValue + Unit, Font, label, hovered ? HoverColor : SelectedColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            // Marks are 4 px wide with 2 px gaps, centred. Too many marks start left of the
            // control.
            int left = (Width - values.Count * (markSize + 2)) / 2;
            for (int i = 0; i < values.Count; i++)
            {
                using (Brush brush = new SolidBrush(i == SelectedValueIndex ? SelectedColor : UnSelectedColor))
                {
                    e.Graphics.FillRectangle(brush, left + i * (markSize + 2), Height - markSize - 1, markSize, markSize);
                }
            }
        }
    }
}
