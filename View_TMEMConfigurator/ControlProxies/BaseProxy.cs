/*
 * Provides the common base for the configurator's interactive overlays: a proxy owns a list of
 * drawable children, draws them in GDI, WPF and DX3D, and moves their DX3D objects to a layer that
 * follows its Visible and Selected state. Before each draw it calls UpdateControls, so subclasses
 * can sync their control points with the model first. Drag state is shared with subclasses through
 * movingHotSpot and orgPosition, and Escape or loss of mouse capture sends the dragged item back
 * to orgPosition. Subclasses report user actions to listeners through the Execute event. The
 * constructor subscribes to the master control's size and DPI events, and Dispose removes those
 * subscriptions.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class BaseProxy : ControlProxy, IHMIExecutor, IDisposable
    {
        protected MDXTMEMControl TMEMControl;

        /// <summary>
        /// Null-safe chain: yields null when the control, its settings or the TISF block is
        /// missing, and always null after Dispose has cleared TMEMControl.
        /// </summary>
        protected TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }
        public override bool Selected
        {
            // Reassigning the layer on every change keeps the DX3D objects' layer in step with the
            // new state; setting only the base flag would leave them on the old layer.
            set { base.Selected = value; updateDX3DLayer(); }
        }
        public override bool Visible
        {
            set { base.Visible = value; updateDX3DLayer(); }
        }

        /// <summary>
        /// Children drawn and initialised by this proxy in list order; null entries are allowed and
        /// skipped by every loop below.
        /// </summary>
        protected List<DrawableProxy> drawables = new List<DrawableProxy>();

        /// <summary>
        /// Index of the hotspot being dragged, or -1 when no drag is active; subclasses set it when
        /// a drag starts.
        /// </summary>
        protected int movingHotSpot = -1;
        /// <summary>
        /// Position an item snaps back to when a drag is cancelled; subclasses set it.
        /// </summary>
        protected System.Windows.Point orgPosition;

        public BaseProxy(MDXTMEMControl master)
            : base(master)
        {
            TMEMControl = master;

            TMEMControl.ClientSizeChanged += Master_SizeChanged;
            TMEMControl.DPIChanged += Master_DPIChanged;
        }

        protected virtual void Master_SizeChanged(object sender, EventArgs e)
        {
            TMEMControl.Invalidate();
        }

        protected virtual void Master_DPIChanged(object sender, EventArgs e)
        {
        }


        public override void initDX3D(IDX3DRenderer renderer)
        {
            base.initDX3D(renderer);
            // Base first, then children; deInitDX3D tears down in the reverse order.
            foreach (DrawableProxy c in drawables)
            {
                c?.initDX3D(renderer);
            }
        }
        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            foreach (DrawableProxy c in drawables)
            {
                c?.deInitDX3D(renderer);
            }
            base.deInitDX3D(renderer);
        }
        public override void draw(IDX3DRenderer renderer)
        {
            base.draw(renderer);
            // Runs before the children draw, so positions a subclass refreshes here show up in the
            // same frame.
            UpdateControls();
            foreach (DrawableProxy c in drawables)
            {
                c?.draw(renderer);
            }
        }
        /// <summary>
        /// Hidden maps to VisualLayer3, visible but unselected to VisualLayer1, visible and
        /// selected to VisualLayer2; Visible is checked first, so a hidden item lands on
        /// VisualLayer3 even while selected.
        /// </summary>
        private DX3DLayers layerFromStatus
        {
            get
            {
                if (!Visible) return DX3DLayers.VisualLayer3;
                if (!Selected) return DX3DLayers.VisualLayer1;
                return DX3DLayers.VisualLayer2;
            }
        }
        private void updateDX3DLayer()
        {
            foreach (DrawableProxy dProxy in drawables)
            {
                // A DX3DPrimitive stub hands out its objects itself; any other IDX3DDrawable stub
                // has its objects looked up on the control. Only DX3DBaseObject instances carry a
                // layer, so other objects are left as they are.
                DX3DPrimitive dx3DPrimitive = dProxy?.Stub as DX3DPrimitive;
                if (dx3DPrimitive != null)
                {
                    List<IObject> dx3DObjects = dx3DPrimitive.getDX3DObjects(TMEMControl);
                    if (dx3DObjects != null)
                    {
                        foreach (IObject o in dx3DObjects)
                        {
                            if (o is DX3DBaseObject)
                                (o as DX3DBaseObject).layer = layerFromStatus;
                        }
                    }
                }
                else if (dProxy?.Stub is IDX3DDrawable)
                {
                    List<IDX3DObject> dx3DObjects = TMEMControl.get(dProxy.Stub as IDX3DDrawable);
                    if (dx3DObjects != null)
                    {
                        foreach (IDX3DObject o in dx3DObjects)
                        {
                            if (o is DX3DBaseObject)
                                (o as DX3DBaseObject).layer = layerFromStatus;
                        }
                    }
                }
            }
        }

        public override void draw(Graphics graphics)
        {
            UpdateControls();
            foreach (DrawableProxy c in drawables)
            {
                c?.draw(graphics);
            }
        }
        public override void draw(System.Windows.Media.DrawingContext dc)
        {
            UpdateControls();
            foreach (DrawableProxy c in drawables)
            {
                c?.draw(dc);
            }
        }

        protected bool isRemoveMouseButton(MouseButtons b)
        {
            // These two buttons count as remove on their own, with no key held.
            return b == MouseButtons.Middle || b == MouseButtons.XButton1;
        }
        protected bool isRemoveEvent(MouseEventArgs e)
        {
            if (isRemoveMouseButton(e.Button)) return true;
            if (e.Button == MouseButtons.Left)
            {
                bool ks1 = SmartFrame.Generic.Keyboard.IsKeyDown(Keys.Alt);
                bool ks2 = SmartFrame.Generic.Keyboard.IsKeyDown(Keys.ControlKey);
                bool ks3 = SmartFrame.Generic.Keyboard.IsKeyDown(Keys.Delete);
                // Operator precedence groups this as (Alt and Ctrl) or Delete, so a left click
                // with Delete held is a remove even without Alt or Ctrl.
                return ks1 && ks2 || ks3;
            }
            return false;
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                movingHotSpot = -1;
            }
            return base.HandleMouseUp(e);
        }
        public override bool HandleKeyDown(KeyEventArgs e)
        {
            if (Keys.Escape == e.KeyCode)
            {
                // This test is 0 <= movingHotSpot, so a drag of any hotspot index is cancelled here.
                if (0 <= movingHotSpot)
                {
                    // A fake left-button move to orgPosition lets the subclass's own move logic
                    // put the item back, and only then is the drag state cleared.
                    HandleMouseMove(new MouseEventArgs(MouseButtons.Left, 0, (int)orgPosition.X, (int)orgPosition.Y, 0));
                    movingHotSpot = -1;
                    return true;
                }
            }
            return base.HandleKeyDown(e);
        }
        public override bool HandleMouseCaptureChanged(EventArgs e)
        {
            if (0 <= movingHotSpot)
            {
                // Losing capture mid-drag is handled like Escape, except that the event still goes
                // on to the base.
                HandleMouseMove(new MouseEventArgs(MouseButtons.Left, 0, (int)orgPosition.X, (int)orgPosition.Y, 0));
                movingHotSpot = -1;
            }
            return base.HandleMouseCaptureChanged(e);
        }
        public override bool HandleMouseWheel(MouseEventArgs e)
        {
            if (0 <= movingHotSpot)
            {
                // Wheel input is consumed during a drag so the view cannot scroll or zoom under
                // the item being moved.
                return true;
            }
            return base.HandleMouseWheel(e);
        }

        public event HMIExecutionHandler Execute;

        protected bool hasExecutor { get { return Execute != null; } }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void RequestExecute(MouseEventArgs args)
        {
            if (hasExecutor)
            {
                Execute(this, args);
            }
        }
        protected virtual void UpdateControls() { }

        protected void SetCursorPos(System.Windows.Point pw)
        {
            // The casts truncate, so (12.7, 3.2) becomes client point (12, 3).
            SetCursorPos((int)pw.X, (int)pw.Y);
            
        }

        protected void SetCursorPos(int x, int y)
        {
            // The point is in client coordinates of the master control; it is converted to screen
            // coordinates before the cursor is moved.
            System.Drawing.Point pw2 = TMEMControl.PointToScreen(new System.Drawing.Point(x, y));
            SystemInterops.SetCursorPos(pw2.X, pw2.Y);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The disposedValue guard makes repeat calls no-ops. With disposing false the event
        /// subscriptions are left in place.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (TMEMControl != null)
                    {
                        TMEMControl.ClientSizeChanged -= Master_SizeChanged;
                        TMEMControl.DPIChanged -= Master_DPIChanged;
                    }
                    TMEMControl = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

}
