using System;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.WPF.Controls;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Control for switching from the worldview to the birdview. It is a horizontal angle arrow with an angle indicator in the center.
    /// </summary>
    sealed class WorldOrientationProxy : BaseProxy
    {
        /// <summary>
        /// Used as the default arrow length in pixels and as the offset of the reference point from
        /// the view centre, so a double click or reset puts the reference this far from the centre.
        /// </summary>
        private const double defLength = 128;

        /// <summary>
        /// Actual Controls
        /// </summary>
        private ScaleRibbon angleBaseControl = new ScaleRibbon();
        private SimpleArrow anglePointerControl = new SimpleArrow(ControlPoint.getPenBrush(ControlPoint.States.Home));
        private ContextMenus.AngleInfoSingle angleInfo = new ContextMenus.AngleInfoSingle();

        /// <summary>
        /// Proxies for the controls
        /// </summary>
        private DrawableProxy angleBase;
        private DrawableProxy anglePointer;


        /// <summary>
        /// Reference direction for the angle arrow.
        /// </summary>
        private Point Ref;

        /// <summary>
        /// Hot-spot the info window is attached to
        /// </summary>
        private int LastHotSpot;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="master"></param>
        public WorldOrientationProxy(MDXTMEMControl master) : base(master)
        {
            // Each proxy wraps one drawable and carries its hit-testing and transforms for the
            // master control.
            angleBase = new DrawableProxy(angleBaseControl);

            anglePointer = new DrawableProxy(anglePointerControl);
            // The pointer is placed by translation and rotation, so both transforms must exist
            // before UpdateControls writes Translation.X and Translation.Y.
            anglePointer.Translation = new TranslateTransform();
            anglePointer.Rotation = new RotateTransform();
            anglePointerControl.Style = SimpleArrow.EndType.ArrowOnEnd;
            anglePointerControl.Length = defLength;
            anglePointerControl.isDirty = true;

            // The ribbon's first point sits at the view centre and the second follows Ref; only
            // hot-spot 2 is grabbed by the mouse handling.
            angleBaseControl.p1.state = ControlPoint.States.Home;
            angleBaseControl.p2.state = ControlPoint.States.Fixed;

            // Add to the controls
            drawables.Add(anglePointer);
            // These adds are undone at once by Reset(false) below, which removes both proxies
            // again.
            drawables.Add(angleBase);

            // Setup the info window
            angleInfo.Show();
            // The info window is shown once and then only collapsed or made visible, so Top, Left
            // and Width stay usable later.
            angleInfo.Visibility = Visibility.Collapsed;

            // Do the reset to finalize 
            Reset(false);
        }

        /// <summary>
        /// Update the master information
        /// </summary>
        /// <param name="master"></param>
        public void UpdateScaleInfoDependency(View_TMEMConfigurator master)
        {
            // The info window's master is set from outside and is not set by this class itself.
            angleInfo.Master = master;
        }

        /// <summary>
        /// Dispose the proxy
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The controls are only released here; Close is not called on the second pass because
            // angleInfo is null by then.
            if (disposing)
            {
                // Free the infowindow, no meaning to call that twice
                angleInfo?.Close();
                angleInfo = null;

                angleBase = null;
                anglePointer = null;
                angleBaseControl = null;
                anglePointerControl = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Show/Hide the proxy
        /// </summary>
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            // The info window is a separate window, so it does not follow the proxy's visibility
            // unless it is set here too.
            set
            {
                // Update the info visibility as well
                angleInfo.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                base.Visible = value;
            }
        }
        
        /// <summary>
        /// Reset the display
        /// </summary>
        /// <param name="activate"></param>
        public void Reset(bool activate)
        {
            // Set the state
            Active = activate;
            // Setting Visible also hides or shows the info window through the overridden setter.
            Visible = activate;

            // Reset the hot-spot information
            LastHotSpot = 0;

            // Handle the controls
            if (!activate)
            {
                // Deinit the rendering
                deInitDX3D(TMEMControl);

                // Remove the controls from the graph
                drawables.Remove(angleBase);
                // Removal comes before the update so the master sees the controls gone when it is
                // told about them.
                drawables.Remove(anglePointer);

                // Update the compound arrow (so other controls can update themseves
                TMEMControl.update(angleBase, null);
                // Passing null tells the master that these controls no longer supply data.
                TMEMControl.update(anglePointer, null);
            }
            else
            {
                // Add the controls to the graph
                drawables.Add(angleBase);
                drawables.Add(anglePointer);

                // Init the rendering
                initDX3D(TMEMControl);

                // Set the infowindows dependency
                AppHelpers.setOwner(angleInfo, TMEMControl.owningForm);

                // No control is grabbed
                movingHotSpot = -1;

                // Default directions
                Ref = new Point(TMEMControl.Width / 2 + TMEMControl.CurrentViewOrientation.Y * defLength,
                    TMEMControl.Height / 2 - TMEMControl.CurrentViewOrientation.X * defLength);

                // Update the drawing objects
                UpdateControls();
            }
        }

        /// <summary>
        /// Update the infowindow position
        /// </summary>
        private void updateScaleInfoPos()
        {
            // All failures are swallowed here, since positioning the info window during sizing or
            // drawing must not break the view.
            try
            {
                // Mark the proxies as dirty
                angleBase.isDirty = true;
                angleBaseControl.isDirty = true;
                anglePointer.isDirty = true;
                anglePointerControl.isDirty = true;

                // Default parameters
                double cx = 30, cy = 17;
                // Width and Height are NaN until WPF has laid out the window, so fixed half-sizes
                // of 30 by 17 are used until then.
                if (!double.IsNaN(angleInfo.Width) && !double.IsInfinity(angleInfo.Width))
                    cx = angleInfo.Width / 2;
                if (!double.IsNaN(angleInfo.Height) && !double.IsInfinity(angleInfo.Height))
                    cy = angleInfo.Height / 2;

                // Hot-Spot (in the middle or at the right end and borders)
                Vector borders = LastHotSpot == 0 ? new Vector(cx, cy) : new Vector(-10, cy);

                // We have to take into account the display offset to put the 
                // height reference or the back reference in the center
                bool dummy;
                // The window is centred on hot-spot 0, or placed 10 pixels right of the other
                // hot-spot and centred vertically on it.
                Point hs = angleBase.getHotSpot(LastHotSpot, out dummy, TMEMControl) - borders;

                // Convert the drawing-area properties to screen properties
                System.Drawing.Point pos = TMEMControl.PointToScreen(new System.Drawing.Point((int)hs.X, (int)hs.Y));

                // Before we apply it to the info window, we have to know
                // how big the drawing area is
                angleInfo.Top = pos.Y;
                // PointToScreen already gives screen pixels, so the window is placed in screen
                // coordinates rather than inside the drawing area.
                angleInfo.Left = pos.X;
                // The window is hidden once its box would reach past the drawing area. For
                // example, with a 600 pixel width and cx of 30, hs.X must stay below 540.
                angleInfo.Visibility = Visible && hs.X > 0 && hs.X < TMEMControl.Width - 2 * cx && hs.Y > 0 && hs.Y < TMEMControl.Height - 2 * cy ? Visibility.Visible : Visibility.Collapsed;

                // Calculate the distance to the north
                Point center = new Point(TMEMControl.Width / 2, TMEMControl.Height / 2);
                // This is the signed angle in degrees between the reference direction and screen
                // up (north). The sign is flipped, so a reference turned clockwise from north
                // gives a positive value.
                angleInfo.distance = -Vector.AngleBetween(Ref - center, new Vector(0, -100));
            }
            catch
            {
            };
        }

        /// <summary>
        /// React on sizing events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Master_SizeChanged(object sender, EventArgs e)
        {
            // Object adapting to the window size
            updateScaleInfoPos();
            base.Master_SizeChanged(sender, e);
        }

        /// <summary>
        /// Update the graphical representation of the control
        /// </summary>
        protected override void UpdateControls()
        {
            // If the TISF hasn't been instantiated yet don't bother
            if (TMEMControl?.Settings?.TISF == null)
                return;

            // Calculate the current angle between the two arrows
            Point center = new Point(TMEMControl.Width / 2, TMEMControl.Height / 2);
            // "back" is always 100 pixels straight above the centre, so the angle is measured
            // against screen up.
            Point back = new Point(center.X, center.Y - 100);
            // For example, Ref due right of the centre gives -90 degrees from AngleBetween, which
            // is about -1.571 radians.
            double angle = BaseAngle.Deg2Rad(Vector.AngleBetween(Ref - center, back - center));

            // Orientate the map towards the view position
            // As the angle is technical (i.e. +X to -X, +Y to +Y and Z to Z
            // except Z has to be mirrored, we have to give the back angle
            TMEMControl.SetToBirdView(-angle);

            // Adapt the Pointer and Ribbon to the new vector
            Vector v = back - center;
            // The pointer always has the fixed 100-pixel length of "back", scaled for DPI, and
            // stays centred half-way along it. Only the ribbon end follows Ref.
            anglePointerControl.Length = v.Length * TMEMControl.DpiScalingToUnit;
            anglePointer.Translation.X = (center + v / 2).X;
            anglePointer.Translation.Y = (center + v / 2).Y;
            angleBaseControl.p1.point = center;
            angleBaseControl.p2.point = Ref;

            // Display the value in the infowindow
            updateScaleInfoPos();
        }

        /// <summary>
        /// Mouse move handling for grabbing control points
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseMove(MouseEventArgs e)
        {
            // Handle all if we have a control point
            if (2 == movingHotSpot)
            {
                // Apply the cursor
                Ref = new Point(e.X, e.Y);

                // Update the control
                UpdateControls();
                // A redraw is forced because the map rotation and the control geometry have both
                // changed.
                TMEMControl.Invalidate();

                // The move is consumed only while hot-spot 2 is grabbed; otherwise other proxies
                // get the event.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mouse down handling to initiate the control point grabbing
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            // If the peer hasn't handled this, try the own handling
            if (0 <= movingHotSpot || e.Button != System.Windows.Forms.MouseButtons.Left)
                base.HandleMouseDown(e);

            // Get the position from the event
            Point position = new Point(e.X, e.Y);

            // Update the control so hot-spots are at the correct position
            UpdateControls();

            // Check whether we hit a control point of the angle object
            int controlHit = angleBase.getHit(position, TMEMControl);
            if (controlHit < 2)
                return false;

            // Or we have a hot-spot
            bool valid = true;
            if (controlHit == 2)
                position = angleBase.getHotSpot(controlHit, out valid, TMEMControl);
            else
                valid = false;

            // Update, if hot-spot found
            if (valid)
            {
                // Map the MouseCursor position to a control point position before grabbing
                SetCursorPos(position);

                movingHotSpot = controlHit;
                LastHotSpot = controlHit;
                orgPosition = position;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Defaults the rotation angle by dbl click
        /// </summary>
        /// <param name="e">mouse data</param>
        /// <returns></returns>
        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            // Only the left button resets the angle; other buttons go to the base handler.
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return base.HandleMouseDoubleClick(e);

            Point pos = new Point(e.X, e.Y);
            
            // Update the graphic control position, thus we can query for hot-spot inclusion 
            UpdateControls();

            // Check whether we have hit a hotspot (maybe the compass)
            int hs = angleBase.getHit(pos, TMEMControl);
            // A double click anywhere on the ribbon, any hit of 0 or more, resets it to point
            // straight up, which is north.
            if (0 > hs)
                return false;

            // Reset the rotation reference arrow
            Ref = new Point(TMEMControl.Width / 2, TMEMControl.Height / 2 - defLength);

            // Refresh display
            UpdateControls();
            TMEMControl.Invalidate();
            return true;
        }
    }
}
