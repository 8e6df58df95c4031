/*
 * A proxy that draws a labeled rectangle on the master control and lets the user drag it. A mouse
 * down that hits the rectangle selects the Selectable item and starts dragging. While dragging,
 * every mouse move sets Position to the cursor and repaints the master. A mouse up over the
 * rectangle ends the drag. Subclasses restrict the Selectable type and fill in the label.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Point = System.Drawing.Point;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// NOT IN USE!!!!
    /// 
    /// A proxy object to control a TISF instance of a TMAPI class.
    /// </summary>
    [Obsolete()]
    public class SelectableItemControl : ControlProxy
    {
        protected MDXTMEMControl Master;
        public SelectableItemControl(MDXTMEMControl master) : base(master)
        {
            Master = master;
            MouseIsDragging = false;
            // Translation has to exist before Position is used, because Position reads and writes
            // its X and Y directly.
            rectangle.Translation = new System.Windows.Media.TranslateTransform(0, 0);
            rectangle.Scaling = new System.Windows.Media.ScaleTransform();
            rectangle.isDirty = true;
        }

        public virtual ISelectable Selectable { get; set; }

        private bool MouseIsDragging { get; set; }

        public Point Position
        {
            get
            {
                // The int casts truncate, so a translation of 12.7 gives 12.
                return new Point((int)rectangle.Translation.X, (int)rectangle.Translation.Y);
            }
            set
            {
                rectangle.Translation.X = value.X;
                rectangle.Translation.Y = value.Y;
                rectangle.isDirty = true;
            }

        }

        protected DrawableProxy rectangle = new DrawableProxy(new LabeledRectangle());

        public override void draw(Graphics graphics)
        {
            base.draw(graphics);
            rectangle.draw(graphics);
        }

        public override bool HandleMouseDown(MouseEventArgs e)
        {
            int i = rectangle.getHit(new System.Windows.Point(e.X, e.Y), null);
            if (i >= 0)
            {
                // Selectable is dereferenced here, so it must be set before any click can hit the
                // rectangle.
                Selectable.OnSelected(null);
                MouseIsDragging = true;
                return true;
            }
            return false;
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            if (MouseIsDragging)
            {
                // The rectangle's top-left corner snaps to the cursor, with no grab offset kept.
                Position = e.Location;
                Master.Invalidate();
                return true;
            }
            return false;
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            int i = rectangle.getHit(new System.Windows.Point(e.X, e.Y), null);
            // Dragging stops only when the release lands on the rectangle; otherwise the method
            // returns false and leaves the event unhandled.
            if (i >= 0)
            {
                MouseIsDragging = false;
                return true;
            }
            return false;
        }

    }
}
