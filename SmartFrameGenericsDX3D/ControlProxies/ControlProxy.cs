/*
 * Base class for items held by a ControlLayer, giving default behavior for every interface it
 * takes part in: nothing is drawn, hit tests report no hit, every input event is left unhandled
 * and every help query returns null. The Visible, Active and Selected flags are plain stored state
 * that the layer reads on each draw and event and writes when selection changes. Derived classes
 * override only the members they need.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows;

using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;

namespace SmartFrame.Generic.ControlProxies
{
    /// <summary>
    /// Base for interactive overlay items. By default it draws nothing, never reports a hit, and
    /// leaves every event unhandled. Derived classes override what they need.
    /// </summary>
    public class ControlProxy : IDX3DImpl, IHMIControl, IHMIHelpControl, IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// The transform object is stored without a null check, and nothing in this class reads it.
        /// </summary>
        public ControlProxy(IWorldScreen trafo)
        {
            // A new proxy starts hidden, inactive and unselected, so a layer ignores it until
            // these flags are set.
            Visible = false; Selected = false; Active = false;
            CoordTrafo = trafo;
        }
        /// <summary>
        /// Virtual so a derived proxy can compute these flags, or react when the layer writes
        /// Selected and Active.
        /// </summary>
        public virtual bool Visible { get; set; }
        public virtual bool Active { get; set; }
        public virtual bool Selected { get; set; }
        /// <summary>
        /// Protected, so the transform handed to the constructor is reachable only from derived
        /// classes.
        /// </summary>
        protected virtual IWorldScreen CoordTrafo { get; set; }

        #region IDrawable implementation
        public virtual void draw(DrawingContext dc) { }
        public virtual void draw(Graphics graphics) { }
        #endregion

        #region IHitTest implementation
        public virtual int getHit(System.Windows.Point At, IDpiScaling dpiScaling)
        {
            // -1 is the "no hit" code, the same one the other hit testers use.
            return -1;
        }
        /// <summary>
        /// Also -1, so a proxy that never hits has no next hit either.
        /// </summary>
        public virtual int getNextHit(System.Windows.Point At, IDpiScaling dpiScaling) => -1;
        /// <summary>
        /// Positive infinity is larger than any real distance, so this proxy never wins a
        /// nearest-item comparison.
        /// </summary>
        public virtual double getDistanceTo(System.Windows.Point At, int HitCode, IDpiScaling dpiScaling) => Double.PositiveInfinity;
        public virtual System.Windows.Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            // Since succeeded is false, callers must ignore the returned point, which is the
            // origin (0, 0).
            succeeded = false;
            return new System.Windows.Point();
        }
        #endregion

        #region IHMIControl implementation
        /// <summary>
        /// Returning false lets a ControlLayer pass the event on to the next proxy. A derived class
        /// returns true to stop the dispatch there.
        /// </summary>
        public virtual bool HandleMouseEnter(EventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseLeave(EventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseDown(MouseEventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseUp(MouseEventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseMove(MouseEventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseWheel(MouseEventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseCaptureChanged(EventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseClick(MouseEventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            return false;
        }
        public virtual bool HandleMouseHover(EventArgs e)
        {
            return false;
        }
        public virtual bool HandleKeyDown(KeyEventArgs e)
        {
            return false;
        }
        public virtual bool HandleKeyUp(KeyEventArgs e)
        {
            return false;
        }
        public virtual bool HandleKeyPress(KeyPressEventArgs e)
        {
            return false;
        }

        #endregion

        #region IHMIHelpControl implementation

        /// <summary>
        /// False tells callers this proxy provides no mouse help, and each Help method returns
        /// null.
        /// </summary>
        public virtual bool MouseHelpActive => false;

        /// <summary>
        /// Null means no help here, and a ControlLayer then asks the next proxy.
        /// </summary>
        public virtual IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            return null;
        }

        public virtual IDictionary<string, string> HelpMouseMove(System.Drawing.Point at)
        {
            return null;
        }

        public virtual IDictionary<string, string> HelpMouseWheel(System.Drawing.Point at)
        {
            return null;
        }

        public virtual IDictionary<string, string> HelpMouseClick(System.Drawing.Point at)
        {
            return null;
        }

        public virtual IDictionary<string, string> HelpMouseDoubleClick(System.Drawing.Point at)
        {
            return null;
        }

        public virtual IDictionary<string, string> HelpMouseHover(System.Drawing.Point at)
        {
            return null;
        }
        #endregion
    }
}
