/*
 * Lets the user place a background map image in the view and calibrate it with a drag arrow, a
 * two-point scale ribbon and a floating info window for resolution and distance. Three WPF
 * transforms (scale, then rotation, then translation) map image pixels to world coordinates. Each
 * drag or text edit rebuilds them and writes ppm, orientation and position into
 * TMEMControl.Settings.TISF.Location.Map. Reset reads the stored map settings back to rebuild the
 * transforms. The ribbon ends are kept in image coordinates, so UpdateControls can re-project them
 * to the screen and they stay attached to the image when it moves, turns or rescales.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Microsoft.DirectX.Direct3DX;
using Microsoft.DirectX.Direct3D;
using Point = System.Drawing.Point;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Util;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    sealed class ImageMapProxy : BaseProxy
    {
        /// <summary>
        /// Drawable wrappers around middleArrowStub and scaleRibbonControl; the Visible setter adds
        /// them to and removes them from drawables.
        /// </summary>
        DrawableProxy middleArrow;
        DrawableProxy scaleRibbon;

        /// <summary>
        /// Ribbon end points in image pixel coordinates; ImageP1 and ImageP2 mark an end as fixed,
        /// which blocks dragging it and shows it in the Finished state.
        /// </summary>
        System.Windows.Point ImageRefP1;
        System.Windows.Point ImageRefP2;
        bool ImageP1;
        bool ImageP2;

        /// <summary>
        /// Null means identity in WorldToImage and ImageToWorld; Reset clears all three and
        /// rebuilds them only when a readable image is given.
        /// </summary>
        System.Windows.Media.Transform ImageTranslation;
        System.Windows.Media.Transform ImageRotation;
        System.Windows.Media.Transform ImageScale;

        /// <summary>
        /// Last cursor position in control pixels, used by HandleMouseMove to skip events where the
        /// mouse has not moved.
        /// </summary>
        System.Drawing.Point mouseLastPos;

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                // The info window follows the requested state at once; updateScaleInfoPos may
                // collapse it again when it would not fit inside the control.
                scaleInfo.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                if (scaleRibbon != null)
                {
                    if (value)
                    {
                        // The DirectX resources of both drawables are created or released here
                        // only when the device already exists.
                        if (DX3DInitialized)
                        {
                            scaleRibbon.initDX3D(TMEMControl);
                            middleArrow.initDX3D(TMEMControl);
                        }

                        drawables.Add(scaleRibbon);
                        drawables.Add(middleArrow);
                    }
                    else
                    {
                        if (DX3DInitialized)
                        {
                            scaleRibbon.deInitDX3D(TMEMControl);
                            middleArrow.deInitDX3D(TMEMControl);
                        }

                        drawables.Remove(scaleRibbon);
                        drawables.Remove(middleArrow);
                    }
                }

                base.Visible = value;
            }
        }

        /// <summary>
        /// The arrow's CanRotate and CanMove flags are exposed through the two properties below.
        /// </summary>
        RotateArrow middleArrowStub = new RotateArrow(ControlPoint.getPenBrush(ControlPoint.States.Highlighted));
        public bool CanRotate
        {
            get
            {
                return middleArrowStub.CanRotate;
            }
            set
            {
                middleArrowStub.CanRotate = value;
            }
        }

        public bool CanMove
        {
            get
            {
                return middleArrowStub.CanMove;
            }
            set
            {
                middleArrowStub.CanMove = value;
            }
        }

        ScaleRibbon scaleRibbonControl = new ScaleRibbon();
        RibbonInfo scaleInfo = new RibbonInfo();

        public ImageMapProxy(MDXTMEMControl master) : base(master)
        {
            // Wraps the stub controls as drawables before the info window is wired up, because
            // Reset and the Visible setter use them.
            middleArrow = new DrawableProxy(middleArrowStub);
            scaleRibbon = new DrawableProxy(scaleRibbonControl);
						
			AppHelpers.setOwner(scaleInfo, master.owningForm);
            // The window is shown once and then collapsed; later visibility is switched only
            // through Visibility.
            scaleInfo.Show();
            scaleInfo.Visibility = System.Windows.Visibility.Collapsed;
            // Text edits only record which box changed; the value is committed when that box loses
            // focus, keyboard focus or mouse capture.
            scaleInfo.Resolution.Input.TextChanged += new System.Windows.Controls.TextChangedEventHandler(Input_TextChanged);
            scaleInfo.Distance.Input.TextChanged += new System.Windows.Controls.TextChangedEventHandler(Input_TextChanged);
            scaleInfo.Resolution.Input.LostFocus += new RoutedEventHandler(Input_LostFocus);
            scaleInfo.Distance.Input.LostFocus += new RoutedEventHandler(Input_LostFocus);
            scaleInfo.Resolution.Input.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(Input_LostKeyboardFocus);
            scaleInfo.Distance.Input.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(Input_LostKeyboardFocus);
            scaleInfo.Resolution.Input.LostMouseCapture += new System.Windows.Input.MouseEventHandler(Input_LostMouseCapture);
            scaleInfo.Distance.Input.LostMouseCapture += new System.Windows.Input.MouseEventHandler(Input_LostMouseCapture);

            // Ensures the arrow has transforms that UpdateControls can write into.
            if (middleArrow.Translation == null)
                middleArrow.Translation = new System.Windows.Media.TranslateTransform();
            if (middleArrow.Rotation == null)
                middleArrow.Rotation = new System.Windows.Media.RotateTransform();

            // With no file the proxy stays hidden and all image transforms stay null.
            Reset(null);
        }

        void Input_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Input_LostFocus(sender, null);
        }

        void Input_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            Input_LostFocus(sender, null);
        }

        void Input_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits nothing unless a TextChanged event came first, so a plain focus change
            // leaves the map as it is.
            if (TextChangedIn == null) return;

            if (TextChangedIn == scaleInfo.Resolution.Input)
            {
                // Unparsable text falls back to the current value; the input is converted from the
                // display unit to millimetres.
                double resolution = HMIConverter.getDouble(scaleInfo.Resolution.Input.Text, scaleInfo.resolution);
                resolution = HMIUnitConverter.convertLengthValue(resolution, HMIUnitConverter.resolutionConverter.Unit, HMIUnitConverter.LengthUnits.Millimeter);
                // Rejects values below 0.001 without clearing TextChangedIn, so the next focus
                // loss tries the edit again.
                if (resolution < 0.001) return;

                scaleInfo.resolution = resolution;
            }
            else if (TextChangedIn == scaleInfo.Distance.Input)
            {
                double distance = HMIConverter.getDouble(scaleInfo.Distance.Input.Text, scaleInfo.distance);
                // Stored in metres; the scale rebuilt below depends only on scaleInfo.resolution.
                scaleInfo.distance = HMIUnitConverter.convertLengthValue(distance, HMIUnitConverter.distanceConverter.Unit, HMIUnitConverter.LengthUnits.Metre);
            }

            TextChangedIn = null;

            // A resolution of 2 gives a scale of 0.5, so 100 image pixels span 50 world units; the
            // same value is stored as ppm.
            ImageScale = new System.Windows.Media.ScaleTransform(1.0 / scaleInfo.resolution, 1.0 / scaleInfo.resolution);
            TMEMControl.Settings.TISF.Location.Map.ppm = scaleInfo.resolution;
            
            TMEMControl.Invalidate();
        }

        object TextChangedIn = null;
        void Input_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextChangedIn = sender;
        }

        /// <summary>
        /// Puts the ribbon 256 pixels wide, centred horizontally and 40 pixels below the control
        /// centre, and hides the proxy. When a readable image is given, it rebuilds the transforms
        /// from the stored map settings and shows the proxy again.
        /// </summary>
        public void Reset(string ImageFile)
        {
            int x = TMEMControl.Width / 2 - 128;
            int y = TMEMControl.Height / 2 + 40;

            scaleRibbonControl.p1.point = new System.Windows.Point(x, y);
            scaleRibbonControl.p2.point = new System.Windows.Point(x + 256, y);
            ImageP2 = ImageP1 = false;
            movingHotSpot = -1;
            System.Windows.Size imageSize = new System.Windows.Size(0, 0);
            Visible = false;
            
            ImageTranslation = null;
            ImageRotation = null;
            ImageScale = null;
            if (!string.IsNullOrEmpty(ImageFile))
            {
                
                // A missing or unreadable file leaves the size at 0 by 0, and the return below
                // keeps the proxy hidden.
                if (File.Exists(ImageFile))
                {
                    try
                    {
                        ImageInformation imageInfo = TextureLoader.ImageInformationFromFile(ImageFile);
                        imageSize = new System.Windows.Size(imageInfo.Width, imageInfo.Height);
                    }
                    catch { }
                }

                if (imageSize.Width < 1 || imageSize.Height < 1) return;

                // Rendered rotation is the view angle in degrees plus the stored orientation;
                // UpdateMapSettings stores orientation without the view angle.
                ImageRotation = new System.Windows.Media.RotateTransform(BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + TMEMControl.Settings.TISF.Location.Map.Orientation);
                ImageTranslation = new System.Windows.Media.TranslateTransform(TMEMControl.Settings.TISF.Location.Map.Position.X, TMEMControl.Settings.TISF.Location.Map.Position.Y);
                var worldInMeter = 10000d; // 10 km
                // ppm of 0.0001 or less is treated as unset; otherwise the scale is 1/ppm, so ppm
                // 0.5 makes one image pixel 2 world units.
                if (TMEMControl.Settings.TISF.Location.Map.ppm > 0.0001)
                    worldInMeter = 1.0 / TMEMControl.Settings.TISF.Location.Map.ppm;

                ImageScale = new System.Windows.Media.ScaleTransform(worldInMeter, worldInMeter);

                // Converts the default screen positions of the ribbon ends into image coordinates
                // through the new transforms, so they follow the image from now on.
                ImageRefP1 = WorldToImage(TMEMControl.ScreenToWorld(scaleRibbonControl.p1.point));
                ImageRefP2 = WorldToImage(TMEMControl.ScreenToWorld(scaleRibbonControl.p2.point));
                middleArrow.isDirty = true;
                Visible = true;

                updateScaleInfoPos();
                
                TMEMControl.Invalidate();
            }
        }

        /// <summary>
        /// Centres the info window on ribbon hot spot 0 by subtracting half its size, using 30 by
        /// 17 when the measured size is NaN or infinite. It collapses the window unless the proxy
        /// is visible and the window lies fully inside the control. It also refreshes the pixel
        /// span of the ribbon and, while an end is still loose, its world distance. Any exception
        /// is swallowed.
        /// </summary>
        void updateScaleInfoPos()
        {
            try
            {
                scaleRibbonControl.isDirty = true;
                double scaleInfoW = 30d;
                double scaleInfoH = 17d;
                scaleInfo.UpdateSize();

                if (!Double.IsNaN(scaleInfo.Width) && !Double.IsInfinity(scaleInfo.Width))
                    scaleInfoW = scaleInfo.Width / 2d;
                if (!Double.IsNaN(scaleInfo.Height) && !Double.IsInfinity(scaleInfo.Height))
                    scaleInfoH = scaleInfo.Height / 2d;

                bool isHot;
                System.Windows.Point pos = scaleRibbon.getHotSpot(0, out isHot, TMEMControl) - new System.Windows.Vector(scaleInfoW, scaleInfoH);
                // The hot spot is in control pixels; the window needs desktop screen coordinates.
                System.Drawing.Point p = TMEMControl.PointToScreen(new System.Drawing.Point((int)pos.X, (int)pos.Y));

                scaleInfo.Top = p.Y;
                scaleInfo.Left = p.X;

                scaleInfo.Visibility = Visible && pos.X > 0 && pos.X < TMEMControl.Width - 2 * scaleInfoW && pos.Y > 0 && pos.Y < TMEMControl.Height - 2 * scaleInfoH ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                
                scaleInfo.pixels = (ImageRefP2 - ImageRefP1).Length;
                // Once both ends are fixed, the distance is left to the user's input instead of
                // being recomputed.
                if(!ImageP1 || !ImageP2)
                    scaleInfo.distance = (ImageToWorld(ImageRefP2) - ImageToWorld(ImageRefP1)).Length;
            }
            catch { }
        }

        protected override void Master_SizeChanged(object sender, EventArgs e)
        {
            updateScaleInfoPos();
            base.Master_SizeChanged(sender, e);
        }

        protected override void UpdateControls()
        {
            // Returns early until the control and its settings exist.
            if (TMEMControl?.Settings?.TISF == null) return;

            // assign to middleArrow
            {
                // The arrow always marks the world origin, and its angle is the view angle minus
                // the map orientation.
                var middleArrowPos = TMEMControl.WorldToScreen(new System.Windows.Point(0, 0));
                middleArrow.Translation.X = middleArrowPos.X;
                middleArrow.Translation.Y = middleArrowPos.Y;
                middleArrow.Rotation.Angle = BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) - TMEMControl.Settings.TISF.Location.Map.Orientation;
                middleArrow.isDirty = true;
            }
            scaleRibbonControl.p1.state = ImageP1 ? ControlPoint.States.Finished : ControlPoint.States.Normal;
            // Re-projects the image-space ends through the current transforms, so the ribbon moves
            // with the image.
            scaleRibbonControl.p1.point = TMEMControl.WorldToScreen(ImageToWorld(ImageRefP1));
            scaleRibbonControl.p2.state = ImageP2 ? ControlPoint.States.Finished : ControlPoint.States.Normal;
            scaleRibbonControl.p2.point = TMEMControl.WorldToScreen(ImageToWorld(ImageRefP2));

            bool allDefined = ImageP1 && ImageP2;
            // Distance can be typed only after both ends are fixed; resolution is always editable.
            scaleInfo.Distance.Input.IsEnabled = allDefined;
            scaleInfo.Resolution.Input.IsEnabled = true;
            updateScaleInfoPos();
        }
#region Mouse Help
        public override bool MouseHelpActive
        {
            get
            {
                return true;
            }
        }

        public override IDictionary<string, string> HelpMouseDown(Point at)
        {
            // Arrow hit 0 is the move handle and hit 1 is the rotate handle; other hits give no
            // help.
            int hit = middleArrow.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
            if (hit < 0) return null;
            if (1 == hit) return new Dictionary<string, string>
            {
                { string.Format("{0}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft), SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.MHelp_MiddleArrowRotation },
            };
            if (0 == hit) return new Dictionary<string, string>
            {
                { string.Format("{0}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft), SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.MHelp_MiddleArrowPosition },
            };
            return null;
        }

#endregion

        public override bool HandleMouseDown(MouseEventArgs e)
        {
            // Ignores the press while a drag is already running, for buttons other than the left
            // one, and once both ribbon ends are fixed.
            if (0 <= movingHotSpot || (MouseButtons.Left != e.Button) || (ImageP1 && ImageP2)) return false;
            var eW = new System.Windows.Point(e.X, e.Y);

            bool isPressed;
            System.Windows.Point pos;

            int hit = scaleRibbon.getHit(eW, TMEMControl);
            // Ribbon hits 1 and 2 are its end points; a fixed end cannot be grabbed.
            if (0 < hit)
            {
                switch (hit)
                {
                    case 1: if(ImageP1) return false; break;
                    case 2: if(ImageP2) return false; break;
                    case 0: return false;
                }

                pos = scaleRibbon.getHotSpot(hit, out isPressed, TMEMControl);
                if (isPressed)
                {
                    SetCursorPos(pos);
                    // Shifted by one so the ribbon ends become drag modes 2 and 3, leaving 0 and 1
                    // for the arrow's move and rotate handles.
                    this.movingHotSpot = hit + 1;
                    this.orgPosition = pos;
                    return true;
                }
            }

            hit = middleArrow.getHit(eW, TMEMControl);
            // The arrow press is also passed to the control as a virtual mouse down at the snapped
            // hot-spot position.
            pos = middleArrow.getHotSpot(hit, out isPressed, TMEMControl);
            if (isPressed)
            {
                SetCursorPos(pos);
                this.movingHotSpot = hit;
                this.orgPosition = pos;
                mouseLastPos = new Point((int)pos.X, (int)pos.Y);
                TMEMControl.HandleVirtualMouseDown(mouseLastPos);
                return true;
            }

            return false;
        }

        /// <summary>
        /// NaN is ignored. Only the orientation and the rotation transform change; scale,
        /// translation and ppm stay as they are.
        /// </summary>
        public void ChangeMapRotation(float orientation)
        {
            if(float.IsNaN(orientation)) return;

            TMEMControl.Settings.TISF.Location.Map.Orientation = orientation;
            ImageRotation = new System.Windows.Media.RotateTransform(BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + TMEMControl.Settings.TISF.Location.Map.Orientation);
        }

        /// <summary>
        /// Mouse arguments copied from a move event, plus the angle that HandleMouseMove sends
        /// through RequestExecute during rotation.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data(MouseEventArgs ma) :
                base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
            }
            public double angle { get; set; }
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            if (0 > this.movingHotSpot) return false; //not in moving mode
            if ((this.mouseLastPos.X == e.X) && (this.mouseLastPos.Y == e.Y)) return false; // mouse has not moved

            var lastW = new System.Windows.Point(mouseLastPos.X, mouseLastPos.Y);
            var lastWitdh0 = new System.Windows.Point(0, 0);
            this.mouseLastPos = e.Location;
            var eW = new System.Windows.Point(e.X, e.Y);
            var zeroW = new System.Windows.Point();
            bool isPressed;

            switch (this.movingHotSpot)
            {
                case 0: // middleArrow
                    {
                        // ePos is the world delta of this move. The image point that sat at ePos
                        // is pinned to the world origin, and the point 100 world units to its
                        // right is pinned to (100, 0). Scale and orientation therefore come out
                        // unchanged, and the translation drops by the delta: a world move of (5,
                        // 0) takes (5, 0) off the map position.
                        var ePos = zeroW + (TMEMControl.ScreenToWorld(eW) - TMEMControl.ScreenToWorld(lastW));
                        var zeroPlus100 = new System.Windows.Point(100 + ePos.X, ePos.Y);

                        UpdateMapSettings(WorldToImage(ePos), lastWitdh0, WorldToImage(zeroPlus100), new System.Windows.Point(100, 0));

                        TMEMControl.HandleVirtualMouseMove(e.Location);
                        scaleRibbonControl.isDirty = true;                       
                        TMEMControl.Invalidate();
                        return true;
                    }
                case 1: // middleArrowRotate
                {
                    // The image point now at the world origin stays there, and the image x axis is
                    // turned to follow the cursor.
                    var middleArrowHotSpot = middleArrow.getHotSpot(0, out isPressed, TMEMControl);
                    var mapPosition = WorldToImage(zeroW);
                    var zeroPlus100 = new System.Windows.Point(100 + mapPosition.X, mapPosition.Y);

                    //Compute the angle
                    double angleRad = Math.Atan2(eW.X - middleArrowHotSpot.X, middleArrowHotSpot.Y - eW.Y);
                    // Uses the world length of 100 image pixels, so rotation keeps the current
                    // scale.
                    var scale = (ImageToWorld(zeroPlus100) - ImageToWorld(mapPosition)).Length;
                    // The cursor bearing is on screen; the view angle turns it into a world angle.
                    var back = (float)BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle - angleRad);
                    // The world vector the 100-pixel image step should map to: same length, turned
                    // by the new angle.
                    var newPos = new System.Windows.Media.RotateTransform(back).Transform(new System.Windows.Point(scale, 0));

                    var data = new ImageMapProxy.Data(e);
                    // Taken before UpdateMapSettings, so it carries the orientation from before
                    // this move.
                    data.angle = BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) - TMEMControl.Settings.TISF.Location.Map.Orientation;

                    UpdateMapSettings(mapPosition, lastWitdh0, zeroPlus100, newPos);

                    scaleRibbonControl.isDirty = true;
                    RequestExecute(data);
                    TMEMControl.Invalidate();
                    return true;
                }
                case 2: // scaleP1
                    // The dragged end is stored in image coordinates, and UpdateControls projects
                    // it back to the screen.
                    ImageRefP1 = WorldToImage(TMEMControl.ScreenToWorld(eW));
                    break;
                case 3: // scaleP2
                    ImageRefP2 = WorldToImage(TMEMControl.ScreenToWorld(eW));
                    break;
            }

            UpdateControls();
            TMEMControl.Invalidate();
            return true;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (MouseButtons.Left == e.Button)
            {
                var cmd = new System.Windows.Point(e.X, e.Y);

                // Refreshes the ribbon's screen positions before hit-testing so the test matches
                // what is drawn.
                UpdateControls();
                int hit = scaleRibbon.getHit(cmd, TMEMControl);
                if (0 >= hit) return false;

                // A double click toggles whether that end is fixed; hit 2 and any higher hit
                // toggle the second end.
                if (1 == hit) ImageP1 = !ImageP1;
                else ImageP2 = !ImageP2;

                UpdateControls();
                TMEMControl.Invalidate();
                return true;
            }

            return false;
        }



        /// <summary>
        /// Solves scale, rotation and translation so that image point pI1 lands on world point pW1
        /// and the step pI1 to pI2 maps onto pW1 to pW2. For example, image (0,0)-(200,0) onto
        /// world (0,0)-(100,0) gives ppm 2, scale 0.5 and angle 0. Pairs shorter than 1 unit on
        /// either side are ignored and leave everything unchanged.
        /// </summary>
        void UpdateMapSettings(System.Windows.Point pI1, System.Windows.Point pW1, System.Windows.Point pI2, System.Windows.Point pW2)
        {
            var wVector = pW2 - pW1;
            var pVector = pI2 - pI1;

            double worldDistance = wVector.Length;
            double imageDistance = pVector.Length;

            if (worldDistance < 1 || imageDistance < 1) return;

            // Translation is cleared first so ImageToWorld below applies only the new scale and
            // rotation; the difference to pW1 is then the translation that makes pI1 land exactly
            // on pW1.
            ImageTranslation = null;
            TMEMControl.Settings.TISF.Location.Map.ppm = imageDistance / worldDistance;
            ImageScale = new System.Windows.Media.ScaleTransform(worldDistance / imageDistance, worldDistance / imageDistance);

            // Vector.AngleBetween returns the signed angle in degrees from the image vector to the
            // world vector. It already includes the current view angle, which is removed before
            // it is stored as the map orientation; the rendered rotation adds it back.
            double orienation = System.Windows.Vector.AngleBetween(pVector, wVector);
            TMEMControl.Settings.TISF.Location.Map.Orientation = (float)(orienation - BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle));
            ImageRotation = new System.Windows.Media.RotateTransform(BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + TMEMControl.Settings.TISF.Location.Map.Orientation);

            wVector = pW1 - ImageToWorld(pI1);

            // The position is saved as floats in the settings, while the transform keeps full
            // precision.
            TMEMControl.Settings.TISF.Location.Map.Position = new System.Drawing.PointF((float)wVector.X, (float)wVector.Y);
            ImageTranslation = new System.Windows.Media.TranslateTransform(wVector.X, wVector.Y);
        }

        /// <summary>
        /// Undoes ImageToWorld in reverse order: translation, then rotation, then scale.
        /// </summary>
        System.Windows.Point WorldToImage(System.Windows.Point pos)
        {
            System.Windows.Point ret = new System.Windows.Point(pos.X, pos.Y);
            if (ImageTranslation != null) ret = ImageTranslation.Inverse.Transform(ret);
            if (ImageRotation != null) ret = ImageRotation.Inverse.Transform(ret);
            if (ImageScale != null) ret = ImageScale.Inverse.Transform(ret);

            return ret;
        }

        /// <summary>
        /// With scale 2, no rotation and translation (10, 5), image point (3, 4) becomes (6, 8) and
        /// then (16, 13).
        /// </summary>
        System.Windows.Point ImageToWorld(System.Windows.Point pos)
        {
            System.Windows.Point ret = new System.Windows.Point(pos.X, pos.Y);
            if (ImageScale != null) ret = ImageScale.Transform(ret);
            if (ImageRotation != null) ret = ImageRotation.Transform(ret);
            if (ImageTranslation != null) ret = ImageTranslation.Transform(ret);

            return ret;
        }
    }
}
