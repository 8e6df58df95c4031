/*
 * Keeps two screen overlays in the base proxy's drawables list: a north arrow pinned near the
 * top-right corner and a cross at the world origin. UpdateControls moves the cross to the screen
 * position of world (0,0) and rotates both overlays by the view angle, adding map north for the
 * arrow. It also sets their visibility from the settings. The size and DPI handlers re-pin the
 * arrow, and hiding either overlay also clears its rendered objects through update(..., null).
 */
using System.Collections.Generic;
using SmartFrame.Generic.ControlProxies;
using System.Drawing;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Media;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using Point = System.Windows.Point;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    internal sealed class InfoGraphicsProxy : BaseProxy
    {
        private DrawableProxy Center;
        private DrawableProxy northArrow = new DrawableProxy(SmartFrame.Generic.ControlProxies.NorthArrow.Default);
        private NullPoint XYCross = new NullPoint();

        #region initialization

        /// <summary>
        /// Starts inactive, unselected and visible. The arrow sits 50 pixels, scaled for DPI, from
        /// the right and top edges, so a width of 800 at a scale of 1.25 places it at (737.5,
        /// 62.5).
        /// </summary>
        public InfoGraphicsProxy(MDXTMEMControl master) : base(master)
        {
            Active = false; 
            Visible = true; 
            Selected = false;

            northArrow.Translation = new TranslateTransform(
                TMEMControl.Width - 50 * (master?.DpiScalingToPixel??1),
                50 * (master?.DpiScalingToPixel ?? 1)
                );
            northArrow.Rotation = new RotateTransform();
            northArrow.isDirty = true;

            Center = new DrawableProxy(XYCross);
            Center.Translation = new TranslateTransform();
            Center.Rotation = new RotateTransform();
            Center.isDirty = true;

            ShowCenter = true;
            ShowNorthArrow = true;
        }
        /// <summary>
        /// Visibility is the same as membership in drawables. The setter does nothing when the
        /// value is unchanged, so the repeated assignments from UpdateControls never add
        /// duplicates.
        /// </summary>
        public bool ShowNorthArrow
        {
            get
            {
                return drawables.Contains(northArrow);
            }
            set
            {
                if (value != ShowNorthArrow)
                {
                    if (value)
                    {
                        drawables.Add(northArrow);

                    }
                    else
                    {
                        drawables.Remove(northArrow);
                        TMEMControl.update(SmartFrame.Generic.ControlProxies.NorthArrow.Default, null);
                    }
                }
            }
        }
        /// <summary>
        /// Works like ShowNorthArrow, but clears the rendered objects keyed by XYCross.
        /// </summary>
        public bool ShowCenter
        {
            get
            {
                return drawables.Contains(Center);
            }
            set
            {
                if (value != ShowCenter)
                {
                    if (value)
                    {
                        drawables.Add(Center);
                    }
                    else
                    {
                        drawables.Remove(Center);
                        TMEMControl.update(XYCross, null);
                    }
                }
            }
        }

        #endregion

        #region update multiple_proxies

        protected override void UpdateControls()
        {
            // Does nothing until the control, its settings and their TISF part all exist.
            if (TMEMControl?.Settings?.TISF == null)
            {
                return;
            }

            Point WorldGround = TMEMControl.WorldToScreen(new Point(0, 0));

            Center.Translation.X = WorldGround.X;
            Center.Translation.Y = WorldGround.Y;
            // The view angle is in radians, while RotateTransform expects degrees.
            Center.Rotation.Angle = BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle);
            Center.isDirty = true;

            northArrow.Rotation.Angle = BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + tisf.Location.Map.North;

            ShowCenter = TMEMControl.Settings.ShowCenter;
            // The arrow shows only when the setting is on and either the geo coordinate is valid
            // or map north differs from 0 by more than 0.1.
            ShowNorthArrow = TMEMControl.Settings.ShowNorthArrow && (tisf.Location.IsGeoCoordinateValid || System.Math.Abs(tisf.Location.Map.North) > 0.1);
            northArrow.isDirty = true;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// The arrow's translation is rebuilt from the current width, so it stays 50 scaled pixels
        /// from the right edge.
        /// </summary>
        protected override void Master_SizeChanged(object sender, System.EventArgs e)
        {
            northArrow.Translation = new TranslateTransform(TMEMControl.Width - 50 * (TMEMControl?.DpiScalingToPixel ?? 1), 50 * (TMEMControl?.DpiScalingToPixel ?? 1));
            northArrow.isDirty = true;
            base.Master_SizeChanged(sender, e);
        }
        protected override void Master_DPIChanged(object sender, System.EventArgs e)
        {
            northArrow.Translation = new TranslateTransform(TMEMControl.Width - 50 * (TMEMControl?.DpiScalingToPixel ?? 1), 50 * (TMEMControl?.DpiScalingToPixel ?? 1));
            northArrow.isDirty = true;
            base.Master_DPIChanged(sender, e);
        }

        #endregion
    }
}
