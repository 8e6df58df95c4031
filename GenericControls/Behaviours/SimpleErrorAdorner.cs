/*
 * Flags one property's validation error on an element. Each render reads that property's message
 * from the IDataErrorInfo source. If the message is present, it draws a small half-transparent red
 * dot left of the element and puts the message in the tooltip. If the message is blank, it
 * restores the tooltip saved at construction.
 */
using SmartFrame.WPF.Controls.Behaviours;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace SmartFrame.WPF.Controls.Behaviours
{
    public class SimpleErrorAdorner : Adorner
    {
        string name { get; set; }
        IDataErrorInfo errInfo { get; set; }
        /// <summary>
        /// Captured once in the constructor and never updated afterwards.
        /// </summary>
        object orgTTip { get; set; }
        public SimpleErrorAdorner(FrameworkElement adornedElement, string propName, IDataErrorInfo checkErr ) : base(adornedElement)
        {
            name = propName;
            errInfo = checkErr;
            orgTTip = adornedElement.ToolTip;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            string texte = errInfo[name];
            if (string.IsNullOrWhiteSpace(texte))
            {
                (AdornedElement as FrameworkElement).ToolTip = orgTTip;
                return;
            }
            UIElement adornedElement = this.AdornedElement;
            Rect adornedElementRect = new Rect(adornedElement.DesiredSize);
            SolidColorBrush brush = new SolidColorBrush(Colors.Red);
            brush.Opacity = 0.5;
         
            Pen pen = new Pen(new SolidColorBrush(Colors.Red), 1.5);
            double radius = 4;
            // Radius 4 puts the centre at x = -6, so the dot spans -10 to -2, left of the element
            // and at half its rendered height.
            Point pt = new Point(-radius - 2, AdornedElement.RenderSize.Height / 2);
            drawingContext.DrawEllipse(brush, pen, pt, radius, radius);
            (AdornedElement as FrameworkElement).ToolTip = texte;
        }
    }
}
