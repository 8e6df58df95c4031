/*
 * Provides a two-point distance ruler on the TMEM view. The end points are held in world
 * coordinates (RefP1, RefP2) and mapped onto a ScaleRibbon in screen space. A RulerControl built
 * on that ribbon receives the measured length and the last grabbed hotspot. A floating popup shows
 * the world distance between the points and is anchored at the last grabbed hotspot. Mouse down on
 * a ribbon hotspot above 0 starts a drag, mouse moves update the matching end point, and
 * UpdateControls refreshes the ribbon, the ruler and the popup after each change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using WinForms = System.Windows.Forms;

using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    class RulerProxy : BaseProxy
    {
        /// <summary>
        /// Ribbon between the two end points; getHotSpot reports whether a hit hotspot can be
        /// dragged.
        /// </summary>
        private ScaleRibbon scaleRibbonControl = new ScaleRibbon();
        DrawableProxy scaleRibbon;

        /// <summary>
        /// Built on the ribbon with the value 25; this proxy sets its rulerLengthInUnit and
        /// LastHotSpot.
        /// </summary>
        private RulerControl rulerControl;
        DrawableProxy ruler;

        /// <summary>
        /// World-space end points; UpdateControls recomputes the ribbon's screen points from them.
        /// </summary>
        private Point RefP1;
        private Point RefP2;
        /// <summary>
        /// Last grabbed hotspot; it chooses the popup anchor and is passed on to the ruler.
        /// </summary>
        private int LastHotSpot;

        ContextMenus.RibbonInfoSingle scaleInfo = new ContextMenus.RibbonInfoSingle();

        /// <summary>
        /// Unlike the other two measurement proxies, this constructor sets the popup's Master from
        /// the owning form, so master.owningForm must not be null here.
        /// </summary>
        public RulerProxy(MDXTMEMControl master) :
            base(master)
        {
            rulerControl = new RulerControl(scaleRibbonControl, 25);
            scaleRibbon = new DrawableProxy(scaleRibbonControl);
            ruler = new DrawableProxy(rulerControl);

            UpdateScaleInfoDependency(master.owningForm.Master);

            scaleInfo.Show();
            scaleInfo.Visibility = System.Windows.Visibility.Collapsed;

            Reset(false);
        }

        public void UpdateScaleInfoDependency(View_TMEMConfigurator master)
        {
            scaleInfo.Master = master;
        }

        /// <summary>
        /// Closes the popup, ignoring any exception from Close, and drops the drawable references
        /// before base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try { scaleInfo?.Close(); } catch { }
                scaleInfo = null;

                scaleRibbon = null;
                scaleRibbonControl = null;

                ruler = null;
                rulerControl = null;
            }

            base.Dispose(disposing);
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                // The popup is made visible here first; updateScaleInfoPos may collapse it again
                // when it would fall outside the control.
                scaleInfo.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                base.Visible = value;
            }
        }

        /// <summary>
        /// Activating adds the ruler and ribbon and parents the popup; deactivating removes both
        /// and clears their rendering. Either way the ruler is reset to a horizontal 256 px segment
        /// centred on the control (128 px each side), stored in world coordinates, and its length
        /// is recomputed.
        /// </summary>
        public void Reset(bool activate)
        {
            Active = activate;
            Visible = activate;
            LastHotSpot = 0;

            if (activate)
            {
                drawables.Add(ruler);
                drawables.Add(scaleRibbon);
                initDX3D(TMEMControl);
                AppHelpers.setOwner(scaleInfo, TMEMControl.owningForm);
            }
            else
            {
                deInitDX3D(TMEMControl);
                drawables.Remove(scaleRibbon);
                drawables.Remove(ruler);
                TMEMControl.update(scaleRibbon, null);
                TMEMControl.update(ruler, null);
            }
            scaleRibbonControl.p1.point = new Point(TMEMControl.Width / 2.0 - 128, TMEMControl.Height / 2.0);
            scaleRibbonControl.p2.point = new Point(TMEMControl.Width / 2.0 + 128, TMEMControl.Height / 2.0);
            scaleRibbonControl.p1.state = ControlPoint.States.activated;
            scaleRibbonControl.p2.state = ControlPoint.States.activated;

            // Cancels any drag in progress so a stale hotspot cannot move the reset points.
            movingHotSpot = -1;
            RefP1 = TMEMControl.ScreenToWorld(scaleRibbonControl.p1.point);
            RefP2 = TMEMControl.ScreenToWorld(scaleRibbonControl.p2.point);
            rulerControl.rulerLengthInUnit = VectorCalc.getLength(new Point[] { RefP1, RefP2 });
            updateScaleInfoPos();
        }

        /// <summary>
        /// Marks the ribbon and ruler dirty, anchors the popup and shows the distance. A half-size
        /// of 30 by 17 applies while WPF reports an auto-sized (NaN) Width or Height.
        /// </summary>
        private void updateScaleInfoPos()
        {
            try
            {
                scaleRibbonControl.isDirty = true;
                rulerControl.isDirty = true;

                double x = 30;
                double y = 17;
                if (!double.IsNaN(scaleInfo.Width) && !double.IsInfinity(scaleInfo.Width))
                {
                    x = scaleInfo.Width / 2;
                }
                if (!double.IsNaN(scaleInfo.Height) && !double.IsInfinity(scaleInfo.Height))
                {
                    y = scaleInfo.Height / 2;
                }

                // Hotspot 0 centres the popup on that hotspot; hotspots 1 and 2 place its left
                // edge 10 px to the right, vertically centred.
                var offset = 0 == LastHotSpot ? new Vector(x, y) : new Vector(-10, y);
                Point pos = scaleRibbon.getHotSpot(LastHotSpot, out var _, TMEMControl) - offset;
                System.Drawing.Point sPos = TMEMControl.PointToScreen(new System.Drawing.Point((int)pos.X, (int)pos.Y));
                scaleInfo.Top = sPos.Y;
                scaleInfo.Left = sPos.X;
                // For example, a 60 by 34 popup on a 400 by 300 control is shown only for 0 <
                // pos.X < 340 and 0 < pos.Y < 266.
                scaleInfo.Visibility = Visible && 0 < pos.X && (TMEMControl.Width - 2 * x) > pos.X && 0 < pos.Y && (TMEMControl.Height - 2 * y) > pos.Y
                    ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // Straight-line distance in world units; for example, end points (0,0) and (3,4)
                // show 5.
                scaleInfo.distance = (RefP2 - RefP1).Length;
            }
            catch { }
        }

        protected override void Master_SizeChanged(object sender, EventArgs e)
        {
            updateScaleInfoPos();
            base.Master_SizeChanged(sender, e);
        }

        /// <summary>
        /// Skipped until TISF settings exist; otherwise it projects both end points, recomputes the
        /// ruler length and refreshes the popup.
        /// </summary>
        protected override void UpdateControls()
        {
            if (null == TMEMControl?.Settings?.TISF)
                return;

            scaleRibbonControl.p1.point = TMEMControl.WorldToScreen(RefP1);
            scaleRibbonControl.p2.point = TMEMControl.WorldToScreen(RefP2);
            rulerControl.rulerLengthInUnit = VectorCalc.getLength(new Point[] { RefP1, RefP2 });
            rulerControl.LastHotSpot = LastHotSpot;

            updateScaleInfoPos();
        }

        /// <summary>
        /// Only hotspots above 0 are dragged: hotspot 1 moves RefP1, and any other moves RefP2.
        /// </summary>
        public override bool HandleMouseMove(WinForms.MouseEventArgs e)
        {
            if (null == TMEMControl?.Settings?.TISF)
                return false;

            if (0 < movingHotSpot)
            {
                Point p = new Point(e.X, e.Y);
                if (1 == movingHotSpot)
                {
                    RefP1 = TMEMControl.ScreenToWorld(p);
                }
                else
                {
                    RefP2 = TMEMControl.ScreenToWorld(p);
                }
                UpdateControls();
                TMEMControl.Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hits at 0 or below are ignored, so only the ribbon's higher hotspots can start a drag;
        /// the cursor is then snapped onto the hotspot.
        /// </summary>
        public override bool HandleMouseDown(WinForms.MouseEventArgs e)
        {
            if (0 <= movingHotSpot || e.Button != WinForms.MouseButtons.Left)
                return false;

            Point p = new Point(e.X, e.Y);
            UpdateControls(); // needed for proper hotspot locations
            int h = scaleRibbon.getHit(p, TMEMControl);
            if (0 >= h)
                return false;

            Point hP = scaleRibbon.getHotSpot(h, out bool draggable, TMEMControl);
            if (draggable)
            {
                SetCursorPos(hP);
                movingHotSpot = h;
                LastHotSpot = h;
                orgPosition = hP;
                return true;
            }

            return false;
        }
    }
}
