/*
 * Lets the user measure an angle on the TMEM view. Three world-space points hold the tool's state:
 * a vertex (RefCenter), a reference point (RefP1) and a measured point (RefP2). UpdateControls
 * projects them onto three drawables: a ScaleRibbon from the vertex to the reference point, a
 * double-headed arrow from the vertex to the measured point, and a protractor built on the ribbon.
 * It then moves a floating popup that shows the signed angle in degrees. Mouse down tests the
 * ribbon's hotspots first and the arrow's second (offset by 3), and snaps the cursor onto the
 * chosen one; later mouse moves edit the world points for that hotspot. The constructor leaves the
 * tool inactive through Reset(false).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using WinForms = System.Windows.Forms;

using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    class AngleRulerProxy : BaseProxy
    {
        /// <summary>
        /// Ribbon whose p1 is the vertex and p2 the reference point; its hotspots 1 and 2 drag
        /// those points, and hotspot 0 drags the whole figure by the midpoint of the two.
        /// </summary>
        private ScaleRibbon angleBaseControl = new ScaleRibbon();
        DrawableProxy angleBase;

        /// <summary>
        /// Arrow drawn along vertex to measured point; its hit indices are shifted by 3 in
        /// HandleMouseDown, so its hotspot 0 becomes case 3.
        /// </summary>
        private SimpleArrow anglePointerControl = new SimpleArrow(ControlPoint.getPenBrush(ControlPoint.States.activated));
        DrawableProxy anglePointer;

        /// <summary>
        /// Built on angleBaseControl, so it follows the ribbon's points; unlike the ribbon and the
        /// arrow, Reset(false) does not remove it from drawables.
        /// </summary>
        private ProtractorControl protractorControl;
        DrawableProxy protractor;

        /// <summary>
        /// World coordinates of the vertex, reference and measured points; UpdateControls derives
        /// every screen position from these, so the figure stays anchored to the image when the
        /// view changes.
        /// </summary>
        private Point RefCenter;
        private Point RefP1;
        private Point RefP2;
        /// <summary>
        /// Hotspot most recently grabbed (0 to 3); it decides where the angle popup is anchored,
        /// and Reset sets it back to 0.
        /// </summary>
        private int LastHotSpot;

        /// <summary>
        /// Floating window showing the angle; it is shown once in the constructor, and afterwards
        /// only its Visibility, position and value change.
        /// </summary>
        ContextMenus.AngleInfoSingle angleInfo = new ContextMenus.AngleInfoSingle();

        /// <summary>
        /// Gives the angle popup its Master view; unlike RulerProxy, this class does not call it
        /// from its constructor.
        /// </summary>
        public void UpdateScaleInfoDependency(View_TMEMConfigurator master)
        {
            angleInfo.Master = master;
        }

        /// <summary>
        /// Wraps each control in a DrawableProxy and gives the arrow its own translate and rotate
        /// transforms, which UpdateControls writes to on every refresh.
        /// </summary>
        public AngleRulerProxy(MDXTMEMControl master) :
            base(master)
        {
            angleBase = new DrawableProxy(angleBaseControl);
            anglePointer = new DrawableProxy(anglePointerControl);
            protractorControl = new ProtractorControl(angleBaseControl);
            protractor = new DrawableProxy(protractorControl);

            anglePointer.Translation = new TranslateTransform();
            anglePointer.Rotation = new RotateTransform();

            anglePointerControl.Style = SimpleArrow.EndType.ArrowOnBoth;
            anglePointerControl.Length = 128;
            anglePointerControl.isDirty = true;
            angleBaseControl.p1.state = ControlPoint.States.activated;
            angleBaseControl.p2.state = ControlPoint.States.activated;
            drawables.Add(angleBase);
            drawables.Add(anglePointer);
            drawables.Add(protractor);

            angleInfo.Show();
            angleInfo.Visibility = System.Windows.Visibility.Collapsed;

            Reset(false);
        }

        /// <summary>
        /// Closes the popup window and drops the drawable references before base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                angleInfo?.Close();
                angleInfo = null;

                angleBase = null;
                anglePointer = null;
                angleBaseControl = null;
                anglePointerControl = null;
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
                // when its position falls outside the control.
                angleInfo.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                base.Visible = value;
            }
        }

        /// <summary>
        /// Deactivating tears down the DirectX resources, removes the ribbon and the arrow from
        /// drawables, and passes null to TMEMControl.update for each. Activating adds them back,
        /// parents the popup to the owning form and builds a default figure in screen pixels. The
        /// vertex sits at the control centre, the reference point 128 px straight up, and the
        /// measured point 20 px right and 100 px up; each is then converted to world coordinates.
        /// </summary>
        public void Reset(bool activate)
        {
            Active = activate;
            Visible = activate;
            LastHotSpot = 0;

            if (!activate)
            {
                deInitDX3D(TMEMControl);
                drawables.Remove(angleBase);
                drawables.Remove(anglePointer);
                TMEMControl.update(angleBase, null);
                TMEMControl.update(anglePointer, null);
                return;
            }

            drawables.Add(angleBase);
            drawables.Add(anglePointer);
            initDX3D(TMEMControl);
            AppHelpers.setOwner(angleInfo, TMEMControl.owningForm);

            Point center = new Point(TMEMControl.Width / 2.0, TMEMControl.Height / 2.0);
            Point reference = new Point(center.X, center.Y - 128);
            Point measure = new Point(center.X + 20, center.Y - 100);

            // Cancels any drag in progress so the next mouse move cannot edit the new figure.
            movingHotSpot = -1;
            RefCenter = TMEMControl.ScreenToWorld(center);
            RefP1 = TMEMControl.ScreenToWorld(reference);
            RefP2 = TMEMControl.ScreenToWorld(measure);
            UpdateControls();
        }

        /// <summary>
        /// Marks all drawables dirty, places the popup beside the last grabbed hotspot and
        /// refreshes the angle it shows. WPF reports NaN for an auto-sized Width or Height, so a
        /// half-size of 30 by 17 is used then.
        /// </summary>
        private void updateScaleInfoPos()
        {
            try
            {
                angleBase.isDirty = true;
                angleBaseControl.isDirty = true;
                anglePointer.isDirty = true;
                anglePointerControl.isDirty = true;
                protractorControl.isDirty = true;

                double x = 30;
                double y = 17;
                if (!double.IsNaN(angleInfo.Width) && !double.IsInfinity(angleInfo.Width))
                {
                    x = angleInfo.Width / 2;
                }
                if (!double.IsNaN(angleInfo.Height) && !double.IsInfinity(angleInfo.Height))
                {
                    y = angleInfo.Height / 2;
                }

                // For hotspot 0 the offset is the popup's half-size, which centres the popup on
                // the point; for other hotspots its left edge sits 10 px right of the point,
                // vertically centred.
                var offset = 0 == LastHotSpot ? new Vector(x, y) : new Vector(-10, y);
                bool dragable = 3 <= LastHotSpot;
                // Hotspots 0 to 2 take their position from the ribbon; hotspot 3 anchors the popup
                // at the measured point's screen position.
                Point pos = (3 > LastHotSpot ? angleBase.getHotSpot(LastHotSpot, out dragable, TMEMControl) : TMEMControl.WorldToScreen(RefP2)) - offset;
                System.Drawing.Point sPos = TMEMControl.PointToScreen(new System.Drawing.Point((int)pos.X, (int)pos.Y));
                angleInfo.Top = sPos.Y;
                angleInfo.Left = sPos.X;
                // Shown only while the tool is visible and the popup's top-left corner lies inside
                // the control shrunk by the popup size. For example, a 60 by 34 popup on a 400 by
                // 300 control needs 0 < pos.X < 340 and 0 < pos.Y < 266.
                angleInfo.Visibility = Visible && 0 < pos.X && (TMEMControl.Width - 2 * x) > pos.X && 0 < pos.Y && (TMEMControl.Height - 2 * y) > pos.Y
                    ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // Vector.AngleBetween gives the signed angle in degrees from the first vector to
                // the second, and the sign is flipped here. For example, a measured direction of
                // (1,0) and a reference direction of (0,1) give 90, so the popup shows -90.
                angleInfo.distance = -Vector.AngleBetween(RefP2 - RefCenter, RefP1 - RefCenter);
            }
            catch { }
        }

        /// <summary>
        /// Keeps the popup aligned with the figure when the control is resized, before the base
        /// class handles the resize.
        /// </summary>
        protected override void Master_SizeChanged(object sender, EventArgs e)
        {
            updateScaleInfoPos();
            base.Master_SizeChanged(sender, e);
        }

        /// <summary>
        /// Nothing is projected until TISF settings exist.
        /// </summary>
        protected override void UpdateControls()
        {
            if (null == TMEMControl?.Settings?.TISF)
                return;

            Point sRefC = TMEMControl.WorldToScreen(RefCenter);
            Point sRefP1 = TMEMControl.WorldToScreen(RefP1);
            Vector sRel2 = TMEMControl.WorldToScreen(RefP2) - sRefC;

            // The arrow is drawn around its midpoint, so its translation is the midpoint of vertex
            // and measured point. Its length is the full screen distance between them, scaled by
            // DpiScalingToUnit.
            anglePointerControl.Length = sRel2.Length * TMEMControl.DpiScalingToUnit;
            anglePointer.Translation.X = (sRefC + sRel2 / 2).X;
            anglePointer.Translation.Y = (sRefC + sRel2 / 2).Y;
            // The rotation adds the view orientation (converted from radians) to the angle from
            // the world vertex-to-measured direction to the +X axis.
            anglePointer.Rotation.Angle = SmartFrame.Basic.BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle)
                + Vector.AngleBetween(RefP2 - RefCenter, new Vector(100, 0));

            angleBaseControl.p1.point = sRefC;
            angleBaseControl.p2.point = sRefP1;
            updateScaleInfoPos();
        }

        /// <summary>
        /// While a hotspot is held, converts the cursor to world space and edits the figure,
        /// returning true so the event counts as handled; otherwise it returns false.
        /// </summary>
        public override bool HandleMouseMove(WinForms.MouseEventArgs e)
        {
            if (0 <= movingHotSpot)
            {
                Point p = TMEMControl.ScreenToWorld(new Point(e.X, e.Y));
                switch (movingHotSpot)
                {
                    // Translates all three points so that the midpoint of vertex and reference
                    // point lands under the cursor.
                    case 0:
                        {
                            Vector v = p - (RefCenter + (RefP1 - RefCenter) / 2);
                            RefCenter += v;
                            RefP1 += v;
                            RefP2 += v;
                            break;
                        }
                    case 1:
                        // With Shift held, dragging the vertex moves the whole figure; without it
                        // only the vertex moves and the angle changes.
                        if (SmartFrame.Generic.Keyboard.IsKeyDown(Keys.Shift) || SmartFrame.Generic.Keyboard.IsKeyDown(Keys.ShiftKey))
                        {
                            Vector v = p - RefCenter;
                            RefP1 += v;
                            RefP2 += v;
                        }
                        RefCenter = p;
                        break;
                    case 2:
                        RefP1 = p;
                        break;
                    case 3:
                        RefP2 = p;
                        break;
                }
                UpdateControls();
                TMEMControl.Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a drag only on a left click, with no drag already running and TISF settings
        /// present.
        /// </summary>
        public override bool HandleMouseDown(WinForms.MouseEventArgs e)
        {
            if (null == TMEMControl?.Settings?.TISF)
                return false;

            if (0 <= movingHotSpot || e.Button != WinForms.MouseButtons.Left)
                return false;

            Point p = new Point(e.X, e.Y);
            UpdateControls(); // needed for proper hotspot locations
            int h = angleBase.getHit(p, TMEMControl);
            if (0 > h)
            {
                // Ribbon hits take precedence. An arrow hit is shifted by 3, so arrow hotspot 0
                // becomes case 3; any other arrow hotspot falls to the default case and is not
                // draggable.
                h = anglePointer.getHit(p, TMEMControl);
                if (0 > h)
                    return false;
                h += 3;
            }

            bool draggable = true;
            switch (h)
            {
                case 1:
                case 2: // set reference base
                    p = angleBase.getHotSpot(h, out draggable, TMEMControl);
                    break;
                case 3: // set measured point
                    // The measured point becomes VectorCalc.LotPointLine of the click and the
                    // vertex-to-measured line; the cursor is warped there, so the first drag move
                    // starts from the new point.
                    RefP2 = VectorCalc.LotPointLine(TMEMControl.ScreenToWorld(p), RefCenter, RefP2);
                    p = TMEMControl.WorldToScreen(RefP2);
                    UpdateControls();
                    break;
                case 0:
                    // p becomes the LotPointLine result on the vertex-to-reference line, and RefP1
                    // moves to p + (p − RefCenter). That makes p the midpoint that the case-0 drag
                    // keeps under the cursor; for example, vertex (0,0) and p (2,0) give RefP1
                    // (4,0).
                    p = VectorCalc.LotPointLine(TMEMControl.ScreenToWorld(p), RefCenter, RefP1);
                    RefP1 = p + (p - RefCenter);
                    p = TMEMControl.WorldToScreen(p);
                    UpdateControls();
                    break;
                default:
                    draggable = false;
                    break;
            }

            // Warps the system cursor onto the hotspot and records it both as the active drag and
            // as the popup anchor.
            if (draggable)
            {
                SetCursorPos(p);
                movingHotSpot = h;
                LastHotSpot = h;
                orgPosition = p;
                return true;
            }

            return false;
        }
    }
}
