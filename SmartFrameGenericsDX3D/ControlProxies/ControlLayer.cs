/*
 * Gathers control proxies into one list that a host can paint and feed input to as a single
 * control. The Selected property is the state shared by all members: its setter keeps the proxies'
 * own Selected and Active flags in step, both 2D draw paths paint it in a second pass, and each
 * input and help method tries it before walking the list. Enter and leave are broadcast to every
 * active proxy, while the other events and help queries stop at the first proxy that claims them.
 * The 3D path draws in plain list order and ignores the selection.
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
using SmartFrame.Generic.ControlProxies;

namespace SmartFrame.Generic.ControlProxies
{
    /// <summary>
    /// An ordered group of control proxies. The selected proxy is painted last, so it is on top,
    /// and it gets the first chance at every input event. The others are then offered the event in
    /// list order, and the first one that handles it stops the dispatch.
    /// </summary>
    public class ControlLayer : List<ControlProxy>, IHMIControl, IHMIHelpControl, IDrawable, IDrawingDrawable, IDX3DDrawable
    {
        /// <summary>
        /// The loops below skip a proxy by testing its own Selected flag, not this field, so the
        /// field and the flags agree only when selection is changed through the property.
        /// </summary>
        private ControlProxy _selected = null;
        public ControlProxy Selected
        {
            get { return _selected; }
            // At most one proxy is marked selected. Selecting a proxy also activates it, but
            // deselecting leaves it active.
            set
            {
                // The old proxy is cleared before the new one is marked, so assigning the proxy
                // that is already selected clears and then sets its flag again, and it stays
                // selected.
                if (_selected != null)
                {
                    _selected.Selected = false;
                }
                _selected = value;
                // Assigning null leaves nothing selected. The value is not checked against the
                // list, so a proxy outside the list can be selected and is then still drawn in 2D
                // and offered events first.
                if (_selected != null)
                {
                    _selected.Selected = true;
                    _selected.Active = true;
                }
            }
        }

        #region IDX3DDrawable implementation
        /// <summary>
        /// Both do nothing, so calling init or deinit on the layer does not reach any of its
        /// proxies.
        /// </summary>
        public void initDX3D(IDX3DRenderer renderer) { }
        public void deInitDX3D(IDX3DRenderer renderer) { }
        /// <summary>
        /// In 3D every visible proxy is drawn in list order, and the selected one gets no special
        /// place, unlike in the 2D paths.
        /// </summary>
        public void draw(IDX3DRenderer renderer)
        {
            // Because the selected proxy has no separate pass here, a selected proxy that is
            // hidden or not in the list is not drawn in 3D.
            foreach (ControlProxy cp in this)
            {
                if (cp != null && cp.Visible)
                {
                    cp.draw(renderer);
                }
            }
        }
        #endregion

        #region IDrawable implementation
        /// <summary>
        /// Two passes give the stacking order. For example, with the list A, B, C where B is
        /// selected, A and C are drawn first and B last, so B covers them.
        /// </summary>
        public void draw(DrawingContext dc)
        {
            foreach (ControlProxy cp in this)
            {
                // Null entries are skipped when drawing but not in input dispatch, where a null
                // entry would throw.
                if (cp != null && cp.Visible && !cp.Selected)
                {
                    cp.draw(dc);
                }
            }
            if (Selected != null)
            {
                // The selected proxy is drawn even when it is not visible.
                Selected.draw(dc);
            }
        }
        /// <summary>
        /// Same two passes as the vector path, so both 2D back ends stack proxies the same way.
        /// </summary>
        public void draw(Graphics graphics)
        {
            foreach (ControlProxy cp in this)
            {
                if (cp != null && cp.Visible && !cp.Selected)
                {
                    cp.draw(graphics);
                }
            }
            if (Selected != null)
            {
                Selected.draw(graphics);
            }
        }

        #endregion

        #region IHMIControl implementation
        /// <summary>
        /// Enter and leave go to every active proxy, including the selected one. The layer always
        /// reports them as unhandled so outer handlers still see them.
        /// </summary>
        public bool HandleMouseEnter(EventArgs e)
        {
            foreach (ControlProxy cp in this)
            {
                // Inactive proxies get neither enter nor leave, and the proxies' return values are
                // ignored, so none of them can stop the broadcast.
                if (cp.Active)
                {
                    cp.HandleMouseEnter(e);
                }
            }
            return false;
        }
        /// <summary>
        /// Leave goes to the proxies that are active at the time of this call, which need not be
        /// the ones that received the matching enter.
        /// </summary>
        public bool HandleMouseLeave(EventArgs e)
        {
            foreach (ControlProxy cp in this)
            {
                if (cp.Active)
                {
                    cp.HandleMouseLeave(e);
                }
            }
            return false;
        }
        public bool HandleMouseDown(MouseEventArgs e)
        {
            // The selected proxy is offered the event without an Active check, so it gets input
            // even if its Active flag was cleared after it was selected.
            if (Selected != null)
            {
                if (Selected.HandleMouseDown(e))
                {
                    return true;
                }
            }
            // For example, with A, B, C where B is selected, B is asked first. If it returns
            // false, A is asked, and if A returns true, C never sees the event.
            foreach (ControlProxy cp in this)
            {
                // The selected proxy is excluded here because it already had its turn above.
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseDown(e))
                    {
                        return true;
                    }
                }
            }
            // False means no proxy claimed the event, so the caller may pass it on.
            return false;
        }
        /// <summary>
        /// Each event is routed afresh from the current selection and flags, so the proxy that
        /// claimed a mouse down is not sure to get the matching up if another proxy ahead of it
        /// claims it.
        /// </summary>
        public bool HandleMouseUp(MouseEventArgs e)
        {
            if (Selected != null)
            {
                if (Selected.HandleMouseUp(e))
                {
                    return true;
                }
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseUp(e))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Moves follow the same chain, so a selected proxy that returns true for moves keeps every
        /// other proxy from seeing them.
        /// </summary>
        public bool HandleMouseMove(MouseEventArgs e)
        {
            if (Selected != null)
            {
                if (Selected.HandleMouseMove(e))
                {
                    return true;
                }
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseMove(e))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// No position test is made at this level, so any active proxy may claim a wheel event
        /// wherever the cursor is.
        /// </summary>
        public bool HandleMouseWheel(MouseEventArgs e)
        {
            if (Selected != null)
            {
                if (Selected.HandleMouseWheel(e))
                {
                    return true;
                }
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseWheel(e))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike enter and leave, a capture change stops at the first proxy that returns true, so
        /// later proxies may not learn of it.
        /// </summary>
        public bool HandleMouseCaptureChanged(EventArgs e)
        {
            if (Selected != null)
            {
                if (Selected.HandleMouseCaptureChanged(e))
                {
                    return true;
                }
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseCaptureChanged(e))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool HandleMouseClick(MouseEventArgs e)
        {
            if (Selected != null)
            {
                if (Selected.HandleMouseClick(e))
                {
                    return true;
                }
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseClick(e))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The layer routes a double click only to HandleMouseDoubleClick and does not also send
        /// HandleMouseClick.
        /// </summary>
        public bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (Selected != null)
            {
                if (Selected.HandleMouseDoubleClick(e))
                {
                    return true;
                }
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseDoubleClick(e))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Hover carries no position, so the receiver is chosen only by the flags and the list
        /// order.
        /// </summary>
        public bool HandleMouseHover(EventArgs e)
        {
            if (Selected != null)
            {
                if (Selected.HandleMouseHover(e))
                {
                    return true;
                }
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected)
                {
                    if (cp.HandleMouseHover(e))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool HandleKeyDown(KeyEventArgs e)
        {
            if (Selected != null && Selected.HandleKeyDown(e))
            {
                return true;
            }
            foreach (ControlProxy cp in this)
            {
                // The && short-circuits, so HandleKeyDown is called on a proxy only after the
                // Active and Selected tests pass, which is the same order as the nested ifs of the
                // mouse handlers.
                if (cp.Active && !cp.Selected && cp.HandleKeyDown(e))
                {
                    return true;
                }
            }
            return false;
        }
        public bool HandleKeyUp(KeyEventArgs e)
        {
            if (Selected != null && Selected.HandleKeyUp(e))
            {
                return true;
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected && cp.HandleKeyUp(e))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Key presses are routed like key down and up. The layer neither reads nor sets e.Handled
        /// itself.
        /// </summary>
        public bool HandleKeyPress(KeyPressEventArgs e)
        {
            if (Selected != null && Selected.HandleKeyPress(e))
            {
                return true;
            }
            foreach (ControlProxy cp in this)
            {
                if (cp.Active && !cp.Selected && cp.HandleKeyPress(e))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IHMIHelpControl implementation
        /// <summary>
        /// Always true, so callers always query the layer. The answer is whatever its proxies give,
        /// or null.
        /// </summary>
        public bool MouseHelpActive => true;
        /// <summary>
        /// Neither the selected proxy's Active flag nor any proxy's MouseHelpActive is checked, so
        /// a proxy is queried even if it reports that it has no mouse help.
        /// </summary>
        public System.Collections.Generic.IDictionary<System.String, System.String> HelpMouseDown(System.Drawing.Point at)
        {
            IDictionary<string, string> help = null;
            if (Selected != null)
            {
                help = Selected.HelpMouseDown(at);
            }
            // The first proxy that returns a non-null dictionary wins. The selected proxy is asked
            // before the list.
            if (help == null)
            {
                foreach (ControlProxy cp in this)
                {
                    if (cp.Active && !cp.Selected)
                    {
                        help = cp.HelpMouseDown(at);
                        // Any non-null result ends the search, an empty dictionary included.
                        if (help != null)
                        {
                            break;
                        }
                    }
                }
            }
            // Null when the selected proxy and every active proxy returned null, or when the layer
            // is empty and nothing is selected.
            return help;
        }

        public System.Collections.Generic.IDictionary<System.String, System.String> HelpMouseMove(System.Drawing.Point at)
        {
            IDictionary<string, string> help = null;
            if (Selected != null)
            {
                help = Selected.HelpMouseMove(at);
            }
            if (help == null)
            {
                foreach (ControlProxy cp in this)
                {
                    if (cp.Active && !cp.Selected)
                    {
                        help = cp.HelpMouseMove(at);
                        if (help != null)
                        {
                            break;
                        }
                    }
                }
            }
            return help;
        }

        public System.Collections.Generic.IDictionary<System.String, System.String> HelpMouseWheel(System.Drawing.Point at)
        {
            IDictionary<string, string> help = null;
            if (Selected != null)
            {
                help = Selected.HelpMouseWheel(at);
            }
            if (help == null)
            {
                foreach (ControlProxy cp in this)
                {
                    if (cp.Active && !cp.Selected)
                    {
                        help = cp.HelpMouseWheel(at);
                        if (help != null)
                        {
                            break;
                        }
                    }
                }
            }
            return help;
        }

        public System.Collections.Generic.IDictionary<System.String, System.String> HelpMouseClick(System.Drawing.Point at)
        {
            IDictionary<string, string> help = null;
            if (Selected != null)
            {
                help = Selected.HelpMouseClick(at);
            }
            if (help == null)
            {
                foreach (ControlProxy cp in this)
                {
                    if (cp.Active && !cp.Selected)
                    {
                        help = cp.HelpMouseClick(at);
                        if (help != null)
                        {
                            break;
                        }
                    }
                }
            }
            return help;
        }

        public System.Collections.Generic.IDictionary<System.String, System.String> HelpMouseDoubleClick(System.Drawing.Point at)
        {
            IDictionary<string, string> help = null;
            if (Selected != null)
            {
                help = Selected.HelpMouseDoubleClick(at);
            }
            if (help == null)
            {
                foreach (ControlProxy cp in this)
                {
                    if (cp.Active && !cp.Selected)
                    {
                        help = cp.HelpMouseDoubleClick(at);
                        if (help != null)
                        {
                            break;
                        }
                    }
                }
            }
            return help;
        }

        /// <summary>
        /// Same order as HelpMouseDown. The point at is passed unchanged to every proxy asked.
        /// </summary>
        public System.Collections.Generic.IDictionary<System.String, System.String> HelpMouseHover(System.Drawing.Point at)
        {
            IDictionary<string, string> help = null;
            if (Selected != null)
            {
                help = Selected.HelpMouseHover(at);
            }
            if (help == null)
            {
                foreach (ControlProxy cp in this)
                {
                    if (cp.Active && !cp.Selected)
                    {
                        help = cp.HelpMouseHover(at);
                        if (help != null)
                        {
                            break;
                        }
                    }
                }
            }
            return help;
        }

        #endregion
    }
}
