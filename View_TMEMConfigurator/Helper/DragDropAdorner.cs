/*
 * Draws a drag-and-drop label beside the pointer: a partly see-through grey box with a black
 * border, holding the header and, when present, " - " plus a detail text. The caller creates it
 * for an adorned element with a typeface and font size, then calls Update as the pointer moves.
 * Each Update stores the position and invalidates the visual, so WPF calls OnRender again, which
 * rebuilds the text if needed and lays out the box from that position.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public class DragDropAdorner : Adorner
    {
        public const int MIN_DRAG_DISTANCE = 5; // Pixel

        // Distance in Pixels
        private const int offXRect = 20;
        private const int offYRect = 0;
        private const int marginTextX = 5;
        private const int marginTextY = 3;

        /// <summary>
        /// Shared by all instances; an alpha of 160 out of 255 keeps the grey box partly
        /// see-through.
        /// </summary>
        private static readonly Brush BackgroundBrush = new SolidColorBrush(Color.FromArgb(160, 208, 208, 208));
        private static readonly Pen RectBorderPen = new Pen(new SolidColorBrush(Colors.Black), 1);

        private string Text { get; set; } = String.Empty;

        private Point Position { get; set; }
        private string Header { get; }
        private Typeface UITypeFace { get; }
        private double FontSize { get; }
        private FormattedText FormattedText { get; set; }


        public DragDropAdorner(UIElement adornedSelection, string header, Typeface typeFace, double fontSize) : base(adornedSelection)
        {
            this.Header = header;
            this.UITypeFace = typeFace;
            this.FontSize = fontSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The formatted text is rebuilt when none exists yet or when the stored Text differs
            // from the formatted object's text; a blank or whitespace Text shows the header alone.
            if (this.FormattedText == null || !Object.Equals(this.Text, FormattedText?.Text))
                this.FormattedText = new FormattedText(Header + (String.IsNullOrWhiteSpace(Text) ? "" : " - " + Text), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, UITypeFace, FontSize, Brushes.Black);

            // The box is the text size plus padding on each side, with its left edge 20 px right
            // of the pointer and its bottom edge on the pointer's Y. Example: 100x16 text at
            // pointer (50,80) gives a 110x22 box at (70,58), with the text drawn at (75,61).
            Rect dragDropRect = new Rect(new Point(Position.X + offXRect, Position.Y - offYRect - (FormattedText.Height + 2 * marginTextY)), new Size(FormattedText.Width + 2 * marginTextX, FormattedText.Height + 2 * marginTextY));
            drawingContext.DrawRectangle(BackgroundBrush, RectBorderPen, dragDropRect);
            drawingContext.DrawText(FormattedText, new Point(dragDropRect.Left + marginTextX, dragDropRect.Top + marginTextY));
        }
        /// <summary>
        /// Updates the position and the Text of the <see cref="DragDropAdorner"/>.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="text">The text.</param>
        public void Update(Point position, string text)
        {
            // Text is stored before the position update, so the redraw that the update triggers
            // already uses it.
            this.Text = text;
            Update(position);
        }

        /// <summary>
        /// Updates the position of the <see cref="DragDropAdorner"/>.
        /// </summary>
        /// <param name="position">The position.</param>
        public void Update(Point position)
        {
            this.Position = position;
            this.InvalidateVisual();
        }
    }
}
