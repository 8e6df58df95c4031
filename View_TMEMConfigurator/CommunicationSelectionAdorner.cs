/*
 * Adorner that draws a small label box, with a translucent grey fill and a black one-pixel border,
 * next to a point on the adorned element. Callers move the box by setting Position, which triggers
 * a re-render. OnRender builds the label from the header given at construction and the optional
 * public Text, then places the box above and to the right of that point.
 */
using SmartFrame.Basic.CANSpec;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class CommunicationSelectionAdorner : Adorner
    {
        public const int MIN_DRAG_DISTANCE = 5; 
        private Point postition;
        public Point Position
        {
            get
            {
                return postition;
            }
            set
            {
                postition = value; 
                // Invalidating here makes WPF call OnRender again, so the box follows each new
                // Position.
                InvalidateVisual();
            }
        }

        private string Header;
        private Typeface UITypeFace;
        private FormattedText text;
        private double TextFontSize = 10;
        public string Text = string.Empty;
         
 
        private static Brush BackgroundBrush = new SolidColorBrush(Color.FromArgb(160, 208,208,208));
        private static Pen RectBorderPen = new Pen(new SolidColorBrush(Colors.Black), 1);
        private const int offXRect = 20, offYRect = 0;
        private const int marginTextX = 5, marginTextY = 3;
          
        public CommunicationSelectionAdorner(UIElement adornedSelection, string header, Typeface typeFace, double fontSize)
            : base(adornedSelection)
        {
            Header = header;
            UITypeFace = typeFace;
            TextFontSize = fontSize;
        }
         
        
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            
            if (text == null || !object.Equals(Text, text?.Text))
            {
                // The label is the header alone when Text is blank; for header "Bus" and Text "2"
                // it reads "Bus - 2".
                text = new FormattedText(Header + (string.IsNullOrWhiteSpace(Text) ? string.Empty : " - " + Text), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, UITypeFace, TextFontSize, Brushes.Black);

            }

            // The box starts 20 px right of Position, and its bottom edge sits on Position.Y
            // because offYRect is 0. A 40x12 text gives a 50x18 box (5 px side margins, 3 px top
            // and bottom) whose top is at Position.Y - 18.
            var rect = new Rect(new Point(Position.X + offXRect, Position.Y - offYRect - (text.Height + marginTextY * 2)), new Size(text.Width + marginTextX * 2, text.Height + marginTextY * 2));
            drawingContext.DrawRectangle(BackgroundBrush, RectBorderPen, rect);
            drawingContext.DrawText(text, new Point(rect.Left + marginTextX, rect.Top + marginTextY));
        }

    }
}
