/*
 * Shows a north arrow as a drawable overlay on the master control and lets the user drag it to a
 * new place or turn it to set the map's north bearing. The constructor registers the drawable,
 * places it through Reinit and subscribes to map property changes so UpdateControls re-rotates it.
 * A drag is a small state machine held in two fields: a left press on hit part 1 starts a rotation
 * by storing a bearing in oldBearing, and a press on part 0 starts a move by storing the hotspot
 * in oldPosition. Mouse moves then rotate or move the arrow, mouse up ends the drag, and Escape
 * restores the stored value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class NorthArrow : BaseProxy
    {
        #region Fields

        /// <summary>
        /// Drawable shared by all handlers; every change to its Translation or Rotation sets
        /// isDirty so the next paint picks it up.
        /// </summary>
        private DrawableProxy northArrow = new DrawableProxy(Generic.ControlProxies.NorthArrow.Active);
        /// <summary>
        /// NaN means no rotation drag is running; any other value is the bearing captured at mouse
        /// down, which Escape writes back.
        /// </summary>
        private double oldBearing = double.NaN;
        /// <summary>
        /// Point.Empty, which is (0,0), means no move drag is running; otherwise it holds the
        /// hotspot position captured at mouse down, which Escape restores.
        /// </summary>
        private System.Drawing.Point oldPosition = System.Drawing.Point.Empty;

        #endregion

        #region Properties
        /// <summary>
        /// Gates rotation drags in HandleMouseDown; it is on by default, while CanMove starts off
        /// false.
        /// </summary>
        public bool CanRotate { get; set; } = true;
        #endregion

        #region Constructors

        public NorthArrow(MDXTMEMControl master)
            : base(master)
        {
            drawables.Add(northArrow);

            Reinit();

            // The subscription keeps the arrow's angle following later NorthBearing and
            // Orientation changes on the map.
            tisf.Location.Map.PropertyChanged += Map_PropertyChanged;

        }

        /// <summary>
        /// Puts the arrow at a 50-pixel inset from the top-left, scaled by DPI (for example 75, 75
        /// at scaling 1.5), and sets its angle to the view rotation in degrees plus map North. Both
        /// transforms are replaced rather than edited.
        /// </summary>
        public void Reinit()
        {
            northArrow.Translation = new System.Windows.Media.TranslateTransform(50 * (TMEMControl?.DpiScalingToPixel ?? 1), 50 * (TMEMControl?.DpiScalingToPixel ?? 1));
            northArrow.Rotation = new System.Windows.Media.RotateTransform(Basic.BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + TMEMControl.Settings.TISF.Location.Map.North);
            northArrow.isDirty = true;
        }

        public bool CanMove { get; set; }
        #endregion

        #region Functions

        /// <summary>
        /// Only NorthBearing and Orientation changes trigger an update; other map properties are
        /// ignored.
        /// </summary>
        private void Map_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NorthBearing":
                case "Orientation":
                    {
                        UpdateControls();
                    }
                    break;
            }
        }

        /// <summary>
        /// Passes each coordinate to VectorCalc.getVisible with a DPI-scaled 50-pixel margin as
        /// lower and upper bound; for example, width 800 at scaling 1 gives bounds 50 and 750. The
        /// arrow's position is reworked against the new size before the base handler runs.
        /// </summary>
        protected override void Master_SizeChanged(object sender, EventArgs e)
        {
            northArrow.Translation.X = VectorCalc.getVisible(northArrow.Translation.X, 50 * (TMEMControl?.DpiScalingToPixel ?? 1), TMEMControl.Width - 50 * (TMEMControl?.DpiScalingToPixel ?? 1));
            northArrow.Translation.Y = VectorCalc.getVisible(northArrow.Translation.Y, 50 * (TMEMControl?.DpiScalingToPixel ?? 1), TMEMControl.Height - 50 * (TMEMControl?.DpiScalingToPixel ?? 1));
            northArrow.isDirty = true;

            base.Master_SizeChanged(sender, e);
        }
        /// <summary>
        /// A DPI change resets the arrow to its default inset, discarding any position set by a
        /// move drag; the rotation is kept.
        /// </summary>
        protected override void Master_DPIChanged(object sender, EventArgs e)
        {
            northArrow.Translation = new System.Windows.Media.TranslateTransform(50 * (TMEMControl?.DpiScalingToPixel ?? 1), 50 * (TMEMControl?.DpiScalingToPixel ?? 1));
            northArrow.isDirty = true;

            base.Master_DPIChanged(sender, e);
        }

        /// <summary>
        /// Uses the same angle formula as Reinit but edits the existing RotateTransform in place,
        /// then invalidates the control so it repaints.
        /// </summary>
        protected override void UpdateControls()
        {
            northArrow.Rotation.Angle = Basic.BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + TMEMControl.Settings.TISF.Location.Map.North;
            northArrow.isDirty = true;
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Rotation takes priority if both states were somehow set. While rotating, the new bearing
        /// is written into the map settings on every move and RequestExecute is called. While
        /// moving, the translation is set straight to the cursor position. Returns false when no
        /// drag is running.
        /// </summary>
        public override bool HandleMouseMove(MouseEventArgs e)
        {
            if (!double.IsNaN(oldBearing))
            {
                System.Windows.Point cmd = new System.Windows.Point(e.X, e.Y);

                bool fit;
                System.Windows.Point hotspot = northArrow.getHotSpot(0, out fit, TMEMControl);
                // Bearing is measured clockwise from screen-up around the arrow's hotspot:
                // atan2(dx, -dy) gives 0 straight up and 90 degrees to the right, then the view
                // rotation is removed so the value is relative to the map, not the screen.
                float newBearing = (float)Basic.BaseAngle.Rad2Deg(Math.Atan2(cmd.X - hotspot.X, hotspot.Y - cmd.Y) - TMEMControl.CurrentViewOrientationAngle);
                // The stored bearing includes the map orientation, while the arrow itself is drawn
                // with newBearing plus the view rotation; the two must stay consistent with the
                // formula used in Reinit and UpdateControls.
                TMEMControl.Settings.TISF.Location.Map.NorthBearing = newBearing + TMEMControl.Settings.TISF.Location.Map.Orientation;

                northArrow.Rotation.Angle = Basic.BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + newBearing;
                northArrow.isDirty = true;
                RequestExecute(null);
                TMEMControl.Invalidate();
                return true;
            }
            else if (oldPosition != System.Drawing.Point.Empty)
            {
                northArrow.Translation.X = e.X;
                northArrow.Translation.Y = e.Y;
                northArrow.isDirty = true;
                TMEMControl.Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Escape cancels a running drag: a rotation writes the captured bearing back, plus map
        /// orientation, and re-rotates the arrow, while a move puts the arrow back at the captured
        /// point. Each branch clears its state field, so a second Escape falls through to the base
        /// handler.
        /// </summary>
        public override bool HandleKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                if (!double.IsNaN(oldBearing))
                {
                    TMEMControl.Settings.TISF.Location.Map.NorthBearing = (float)oldBearing + TMEMControl.Settings.TISF.Location.Map.Orientation;
                    northArrow.Rotation.Angle = Basic.BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + oldBearing;
                    oldBearing = double.NaN;
                    northArrow.isDirty = true;
                    RequestExecute(null);
                    TMEMControl.Invalidate();
                    return true;
                }
                else if (oldPosition != System.Drawing.Point.Empty)
                {
                    northArrow.Translation.X = oldPosition.X;
                    northArrow.Translation.Y = oldPosition.Y;
                    northArrow.isDirty = true;
                    oldPosition = System.Drawing.Point.Empty;
                    TMEMControl.Invalidate();
                    return true;
                }
            }
            return base.HandleKeyDown(e);
        }

        /// <summary>
        /// Starts a drag only with the left button and only when no drag is already running. The
        /// result of getHit picks the part: 0 is the move handle and 1 is the rotation handle. Any
        /// other id, or a disabled action, returns false without changing state.
        /// </summary>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {

                System.Windows.Point cmd = new System.Windows.Point(e.X, e.Y);

                if (double.IsNaN(oldBearing) && oldPosition == System.Drawing.Point.Empty)
                {
                    int id = northArrow.getHit(cmd, TMEMControl);

                    if (id == 0 && !CanMove)
                        return false;
                    if (id == 1 && !CanRotate)
                        return false;
                    if (id != 0 && id != 1)
                        return false;

                    bool fit;
                    System.Windows.Point hotspot = northArrow.getHotSpot(id, out fit, TMEMControl);
                    // Nothing starts unless getHotSpot reports fit for the hit part.
                    if (fit)
                    {
                        System.Drawing.Point cursorpos = new System.Drawing.Point((int)hotspot.X, (int)hotspot.Y);
                        if (1 == id)
                        {
                            // The captured start value is map North, and the arrow is drawn at
                            // that angle right away so the picture matches the stored state.
                            oldBearing = TMEMControl.Settings.TISF.Location.Map.North;

                            northArrow.Rotation.Angle = Basic.BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + oldBearing;
                            northArrow.isDirty = true;
                        }
                        else if (id == 0)
                        {
                            oldPosition = cursorpos;
                        }
                        else
                        {
                            cursorpos = System.Drawing.Point.Empty;
                        }

                        // Reports the event as handled only after a drag state was set; the
                        // hotspot becomes the target passed to SetCursorPos.
                        if (cursorpos != System.Drawing.Point.Empty)
                        {
                            SetCursorPos(cursorpos.X, cursorpos.Y);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any left release ends both kinds of drag without restoring anything, so the values last
        /// written by HandleMouseMove stay; the method returns false in every case.
        /// </summary>
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                oldBearing = double.NaN;
                oldPosition = System.Drawing.Point.Empty;
            }
            return false;
        }

        public override bool MouseHelpActive => true;

        /// <summary>
        /// Gives the mouse-help entry for the part under the given point. This pairs the
        /// left-button key text with rotation help on part 1 or position help on part 0, and
        /// returns null when nothing or another part is hit.
        /// </summary>
        public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            int id = northArrow.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
            if (id < 0)
                return null;

            if (1 == id)
                return new Dictionary<string, string>{
                            { string.Format("{0}", WPF.Controls.Properties.Resources.KeyStr_MouseLeft),
                                Properties.Resources.MHelp_NorthArrowRotation }};

            if (id == 0)
                return new Dictionary<string, string>{
                            { string.Format("{0}", WPF.Controls.Properties.Resources.KeyStr_MouseLeft),
                                Properties.Resources.MHelp_NorthArrowPosition }};

            return null;
        }

        #endregion
    }
}
