/*
 * Camera handling and screen/world conversion for a Direct3D drive view. The camera is held in
 * currentView as a location, a look-at point and an up vector. Navigation methods such as
 * cameraMove, Zoom, cameraZoom, MoveCameraDirection, SetToBirdView and updateMotionCamera edit
 * currentView, then call SetUpCameraPosition, which rebuilds View and Projection, pushes them to
 * the device and saves the camera into settings. The conversion methods run Project/Unproject
 * against those matrices and divide or offset by the settings scaling. UpdateVideoOverlayHelper
 * swaps the shared device, camera and scaling for one offscreen overlay frame and puts them back
 * in a finally block; Dispose releases dialogs, sensor positions and other resources.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using SmartFrame.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Manager;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TargetDraw.BackGroundImage;
using SmartFrame.Modules.View.TargetDraw.MDXControl;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces.DX3D;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl : DirectXBase, IWorldScreen, IViewProjection
    {
        #region VideoOverlay

        /// <summary>
        /// Renders one overlay frame into a system-memory surface held by the helper. The shared
        /// `device` field, the camera and the settings scaling are switched to the overlay's values
        /// because Render, Zoom, SetUpCameraPosition and MoveCameraDirection all read those fields.
        /// The finally block restores them after early returns and exceptions. Exceptions are
        /// swallowed, so a frame that fails part way does not reach the line that sets Updated.
        /// </summary>
        internal void UpdateVideoOverlayHelper(VideoOverlayHelper videoOverlayHelper)
        {
            // Returning before the swap means nothing needs restoring in this case.
            if (videoOverlayDevice == null)
            {
                return;
            }

            // Saved before anything changes so the finally block can restore the on-screen camera.
            CameraAdjustment origCamAdj = GetCameraAdjustment();
            Device origDevice = device;

            // From here on, every method that uses `device` (viewport, transforms, rendering)
            // works against the overlay device.
            device = videoOverlayDevice;
            Vector3 origScaling = new Vector3(settings.ScalingX, settings.ScalingY, settings.ScalingZ);
            try
            {
                DisplayMode dm = videoOverlayDevice.DisplayMode;

                // Stored before validation, so even a helper rejected below becomes the last one
                // seen.
                lastVideoOverlayHelper = videoOverlayHelper;
                // A zero dimension would make the aspect ratio below divide by zero; returning
                // still runs the finally block.
                if (videoOverlayHelper.VideoSize.Height == 0 || videoOverlayHelper.VideoSize.Width == 0)
                {
                    return;
                }


                // Values outside the open range 0..180 are rejected; the value is passed unchanged
                // to PerspectiveFovRH below.
                if (videoOverlayHelper.FieldOfView <= 0 || videoOverlayHelper.FieldOfView >= 180)// unrealistic
                {
                    return;
                }

                // Render size starts at the video size and is clamped to the back buffer further
                // down.
                int horW = videoOverlayHelper.VideoSize.Width;
                int horH = videoOverlayHelper.VideoSize.Height;



                // New present parameters only take effect through Reset, so the back buffer is
                // resized only when the video size differs.
                if (videoOverlayPP.BackBufferWidth != videoOverlayHelper.VideoSize.Width || videoOverlayPP.BackBufferHeight != videoOverlayHelper.VideoSize.Height)
                {
                    videoOverlayPP.BackBufferHeight = videoOverlayHelper.VideoSize.Height;
                    videoOverlayPP.BackBufferWidth = videoOverlayHelper.VideoSize.Width;
                    videoOverlayDevice.Reset(new PresentParameters[] { videoOverlayPP });
                }
                // The false argument keeps the on-screen control from being invalidated for an
                // overlay frame.
                SetCameraAdjustment(videoOverlayHelper.CameraAdjustmentSet, false);



                // Clamp the render size to the back buffer; e.g. video 1920x1080 with a 1280x1080
                // back buffer renders 1280x1080.
                if (videoOverlayPP.BackBufferWidth < videoOverlayHelper.VideoSize.Width)
                {
                    horW = videoOverlayPP.BackBufferWidth;
                }
                if (videoOverlayPP.BackBufferHeight < videoOverlayHelper.VideoSize.Height)
                {
                    horH = videoOverlayPP.BackBufferHeight;
                }


                // User input is applied in the order zoom, direction, mouse move. The resulting
                // camera is copied back onto the helper so the next call starts from it.
                if (videoOverlayHelper.ZoomChanged || videoOverlayHelper.DirectionChanged || videoOverlayHelper.MouseMoved)
                {
                    if (videoOverlayHelper.ZoomChanged)
                    {
                        // adjust zoom
                        if (videoOverlayHelper.ZoomPositiv)
                        {
                            // With reDraw false, Zoom skips only Invalidate; it still rebuilds
                            // View and Projection, now on the overlay device.
                            Zoom(videoOverlayHelper.ZoomChangeDelta, false);
                        }
                        else
                        {
                            Zoom(-videoOverlayHelper.ZoomChangeDelta, false);
                        }
                        videoOverlayHelper.ZoomChanged = false;
                        // Copy the zoomed camera back so the helper carries it into later frames.
                        videoOverlayHelper.CameraDirection = currentView.cameraDirection;
                        videoOverlayHelper.CameraLocation = currentView.cameraLocation;
                    }

                    if (videoOverlayHelper.DirectionChanged)
                    {
                        // adjust viewing direction
                        videoOverlayHelper.DirectionChanged = false;
                        // Properties cannot be passed by ref, so the vectors are copied into
                        // locals, changed, and written back.
                        if (videoOverlayHelper.DirectionChangeDelta != 0.0)
                        {
                            Vector3 cameraDirection = videoOverlayHelper.CameraDirection;
                            Vector3 cameraLocation = videoOverlayHelper.CameraLocation;
                            MoveCameraDirection(videoOverlayHelper.CameraDirectionChange,
                                ref cameraDirection, cameraLocation, (float)videoOverlayHelper.DirectionChangeDelta);
                            videoOverlayHelper.CameraDirection = cameraDirection;
                            videoOverlayHelper.CameraLocation = cameraLocation;
                        }
                        SetCameraAdjustment(videoOverlayHelper.CameraAdjustmentSet, false);
                    }

                    if (videoOverlayHelper.MouseMoved)
                    {
                        // The resulting camera is copied back the same way as after a zoom.
                        HandlePositionMouseMove(videoOverlayHelper.DeltaX, videoOverlayHelper.DeltaY);
                        videoOverlayHelper.MouseMoved = false;
                        videoOverlayHelper.CameraDirection = currentView.cameraDirection;
                        videoOverlayHelper.CameraLocation = currentView.cameraLocation;
                    }
                    // This overwrites the Projection that SetUpCameraPosition built from the
                    // control's Width/Height. This branch takes the aspect ratio from the full
                    // video size; the branch below uses the clamped render size.
                    Projection = Matrix.PerspectiveFovRH(videoOverlayHelper.FieldOfView,
                        (float)videoOverlayHelper.VideoSize.Width / (float)videoOverlayHelper.VideoSize.Height, 1f, maxCamHeight);
                    videoOverlayDevice.Transform.Projection = Projection;
                }
else
                {
                    // e.g. a 640x480 render size gives aspect 1.333, with the near plane at 1 and
                    // the far plane at maxCamHeight.
                    Projection = Matrix.PerspectiveFovRH(videoOverlayHelper.FieldOfView,
                        (float)horW / (float)horH, 1f, maxCamHeight);
                     
                    videoOverlayDevice.Transform.Projection = Projection;
                }

                // The current target is kept so it can be restored after drawing. The new target
                // copies its multisample settings, uses the display format, and is created
                // lockable.
                Surface origSurface = videoOverlayDevice.GetRenderTarget(0);
                videoOverlayHelper.RenderTarget = videoOverlayDevice.CreateRenderTarget(horW, horH, dm.Format,
                    origSurface.Description.MultiSampleType, origSurface.Description.MultiSampleQuality, true);

                // The scene is drawn into the helper's target instead of the overlay back buffer.
                videoOverlayDevice.SetRenderTarget(0, videoOverlayHelper.RenderTarget);
                int result;
                videoOverlayDevice.CheckCooperativeLevel(out result);

                // This value is the HRESULT for a device that was lost and can now be reset. The
                // reset uses videoOverlayPP, the overlay device's own parameters.
                if (result == -2005530519) // D3DERR_DEVICENOTRESET 
                {
                    videoOverlayDevice.Reset(new PresentParameters[] { videoOverlayPP });
                }

                // Colour and depth are cleared so the frame starts from BackgroundColor with an
                // empty depth buffer.
                videoOverlayDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer, BackgroundColor, 1.0f, 0);
                // Render reads the scaling from settings, so the helper's scaling is applied only
                // for this frame and is restored in finally.
                settings.ScalingX = videoOverlayHelper.Scaling.X;
                settings.ScalingY = videoOverlayHelper.Scaling.Y;
                settings.ScalingZ = videoOverlayHelper.Scaling.Z;
                videoOverlayDevice.BeginScene();
                Render(videoOverlayHelper);
                videoOverlayDevice.EndScene();

                // The CPU cannot read the render target directly. GetRenderTargetData copies it
                // into this system-memory plain surface of the same size and format.
                videoOverlayHelper.DestTarget = videoOverlayDevice.CreateOffscreenPlainSurface(horW, horH, dm.Format,
                    Pool.SystemMemory);
                videoOverlayDevice.GetRenderTargetData(videoOverlayHelper.RenderTarget, videoOverlayHelper.DestTarget);

                // The surface's unmanaged object, fetched with the dxMagicNumber argument, is
                // handed to the helper.
                videoOverlayHelper.UnmanagedSurface = videoOverlayHelper.DestTarget.GetObjectByValue(dxMagicNumber);
                // Updated marks a completed frame; ClearColor records the colour the frame was
                // cleared with.
                videoOverlayHelper.Updated = true;
                videoOverlayHelper.ClearColor = BackgroundColor;
                // Later drawing on the overlay device goes to its back buffer again.
                videoOverlayDevice.SetRenderTarget(0, origSurface);

            }
            catch
            {

            }
            finally
            {
                // restore
                device = origDevice;
                // device is restored before this point, so SetCameraAdjustment sends
                // View/Projection to the main device, not the overlay one.
                currentView = origCamAdj;
                SetCameraAdjustment(origCamAdj, false);
                // Without this, later on-screen rendering and ScreenToWorld would use the
                // overlay's scaling.
                settings.ScalingX = origScaling.X;
                settings.ScalingY = origScaling.Y;
                settings.ScalingZ = origScaling.Z;
            }
        }
        #endregion

        #region disposing
        /// <summary>
        /// Resets the main device when the client area and the back buffer differ in size; e.g.
        /// client 800x600 with buffer 800x500 sets both sizes to 800x600 and resets.
        /// </summary>
        internal void CheckSize()
        {
            if (device == null)
            {
                return;
            }
            // `&&` binds tighter than `||`, so this reads (height > 0 and height differs) or
            // (width > 0 and width differs).
            if ((ClientRectangle.Height > 0) && pp.BackBufferHeight != ClientRectangle.Height ||
                (ClientRectangle.Width > 0) && (pp.BackBufferWidth != ClientRectangle.Width))
            {
                pp.BackBufferHeight = ClientRectangle.Height;
                pp.BackBufferWidth = ClientRectangle.Width;
                device.Reset(new PresentParameters[] { pp });
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing is true; the base Dispose runs in both
            // cases.
            if (disposing)
            {
                if (bgiDlg != null)
                {
                    // The handler is removed before the dialog is disposed, so the dialog keeps no
                    // reference back to this control.
                    bgiDlg.NewBGILoadedFromWeb -= new EventHandler(bgiDlg_NewBGILoadedFromWeb);
                    if (!bgiDlg.IsDisposed)
                    {
                        bgiDlg.Dispose();
                    }
                    bgiDlg = null;
                }

                if (videoOverlaySpeedDisplay != null)
                {
                    videoOverlaySpeedDisplay.Reset();
                    videoOverlaySpeedDisplay = null;
                }
                // Runs the same handler as a lost device, with this control as the sender.
                device_DeviceLost(this, new EventArgs());
                stripe = null;
                laneLinePoints = null;
                ContextMenuItemsDispose();

                if ((components != null))
                {
                    components.Dispose();
                }
                Settings = null;
                if (sensorPositions != null)
                {
                    // Each sensor position is disposed before the dictionary is cleared and
                    // dropped.
                    foreach (SensorPosition sensorPosition in sensorPositions.Values)
                    {
                        sensorPosition.Dispose();
                    }
                    sensorPositions.Clear();
                    sensorPositions = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();

            toolTip1 = new System.Windows.Forms.ToolTip(components);

            this.Load += new System.EventHandler(this.DriveViewMDXControl_Load);
        }
        #endregion


        #region properties and members from interfaces

        /// <summary>
        /// True when the look-at point is less than 1 unit from the camera in XY, meaning the
        /// camera looks nearly straight down. e.g. location (0,0,100) and direction (0,0,0) give 0
        /// &lt; 1, so the view counts as a bird view. When 3D is not allowed, the view is reported
        /// as a bird view.
        /// </summary>
        public bool IsBirdView
        {
            get {
                if (Is3DViewAllowed)
                {
                    return new Vector2(currentView.cameraDirection.X - currentView.cameraLocation.X, currentView.cameraDirection.Y - currentView.cameraLocation.Y).LengthSq() < 1.0;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Overriding this with false makes IsBirdView true and disables the Ctrl jump to sensor 0
        /// in cameraMove.
        /// </summary>
        protected virtual bool Is3DViewAllowed
        {
            get { return true; }
        }

        /// <summary>
        /// 2D world points are taken to lie on the ground plane z = 0.
        /// </summary>
        public PointF WorldToScreen(float x, float y)
        {
            Vector3 pos;
            pos.X = x;
            pos.Y = y;
            pos.Z = 0;
            return WorldToScreen(pos);
        }

        public Vector3 ScreenToWorld(PointF pos)
        {
            return ScreenToWorld(pos.X,pos.Y);
        }


        /// <summary>
        /// Adapter for System.Windows points; the world Z coordinate is dropped.
        /// </summary>
        public System.Windows.Point WorldToScreen(System.Windows.Point pos)
        {
            PointF ptF = WorldToScreen((float)pos.X, (float)pos.Y);
            return new System.Windows.Point(ptF.X, ptF.Y);
        }


        /// <summary>
        /// Adapter for System.Windows points; the world Z returned by ScreenToWorld is dropped.
        /// </summary>
        public System.Windows.Point ScreenToWorld(System.Windows.Point pos)
        {
            Vector3 ptF = ScreenToWorld((float)pos.X, (float)pos.Y);
            return new System.Windows.Point(ptF.X, ptF.Y);
        }

        /// <summary>
        /// computes the screen to world trasnformations
        /// </summary>
        public Vector3 ScreenToWorld(float xScreen, float yScreen)
        {
            // The camera location is projected to find its screen depth, x/y are replaced by the
            // screen point, and the result is unprojected at that depth. The offset from the
            // camera is then turned into world units by dividing by the scaling. The world matrix
            // is a translation by the camera location, matching WorldToScreen, which projects
            // cameraLocation minus the point.
            Vector3 result = currentView.cameraLocation;
            // Without a device, the camera location is returned unscaled.
            if (device == null)
            {
                return result;
            }

            result.Project(
                device.Viewport,
                Projection,
                View,
                Matrix.Translation(currentView.cameraLocation));

            result.Y = yScreen; // the 3dPos screen represantation x.y
            result.X = xScreen; // in z=projection/camLocation.z


            // camLocation before angle adjustment!
            result.Unproject(device.Viewport, Projection,
                View, Matrix.Translation(currentView.cameraLocation));

            // Reverses the camera-minus-point form that WorldToScreen projects, then removes the
            // per-axis scaling.
            result.X = (currentView.cameraLocation.X - result.X) / settings.ScalingX;
            result.Y = (currentView.cameraLocation.Y - result.Y) / settings.ScalingY;
             
            return result;
        }


        /// <summary>
        /// Only X and Y of pos3D are used; the projected point keeps the camera's Z. Without a
        /// device an empty PointF is returned.
        /// </summary>
        public PointF WorldToScreen(Vector3 pos3D)
        {
            if (device == null)
            {
                return new PointF();
            }
            Vector3 newPos = currentView.cameraLocation;
            
            newPos.X -= pos3D.X; 
            newPos.Y -= pos3D.Y;

            newPos.Project(
                device.Viewport,
                Projection,
                View,
                Matrix.Translation(currentView.cameraLocation));

            return new PointF(newPos.X, newPos.Y);
        }

        /// <summary>
        /// Rebuilt by SetUpCameraPosition from currentView.
        /// </summary>
        public Matrix View { get; protected set; }

        /// <summary>
        /// Set by SetUpCameraPosition and, during overlay frames, by UpdateVideoOverlayHelper.
        /// </summary>
        public Matrix Projection { get; protected set; }

        #endregion

        /// <summary>
        /// calculates the parameters nescessary to display a top view
        /// </summary>
        /// <param name="xLocation">camera x offset at top</param>
        /// <param name="yLocation">camera y offset at top</param>
        /// <param name="zLocation">camera distance from top</param>
        public virtual bool CalculateBirdView(
            ref float xLocation,
            ref float yLocation,
            ref float zLocation)
        {
            try
            {
                // Starting at the extreme values lets the first vertex replace both bounds.
                PointF min = new PointF(float.MaxValue, float.MaxValue);
                PointF max = new PointF(float.MinValue, float.MinValue);

                // -1 includes every sensor. If nothing contributes, false is returned and the ref
                // outputs stay untouched.
                if (!CalculateBirdViewOutline(ref min, ref max, -1))
                {
                    return false;
                }

                // The larger extent of the box sets the height, so the whole box fits. The visible
                // width at distance z is 2·z·tan(fov/2), plus a 1.2 margin; e.g. size 100 and fov
                // π/4 give 100/(2·0.414)·1.2 ≈ 145.
                float size = max.X - min.X;
                if ((max.Y - min.Y) > size)
                {
                    size = (max.Y - min.Y);
                }

                // that's what we really need to calculate
                zLocation = (float)(
                        1.2 * // zoom out ...;
                        size /
                        (2 * Math.Tan(fieldOfView / 2))); // little shrinking

                // The camera is centred over the bounding box.
                yLocation = (max.Y + min.Y) / 2.0f;
                xLocation = (max.X + min.X) / 2.0f;

                return true;
            }
            catch (Exception exc)
            {
                // Errors are reported through ErrorManager, and false is returned.
                ErrorManager.Instance.HandleException(exc, SwitchLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Grows min/max from the sensor beam vertices (all sensors, or only sensorID), then from
        /// range-line and lane positions, which extend X only. count adds one per vertex and one
        /// per lane group, so true means at least one value contributed.
        /// </summary>
        protected virtual bool CalculateBirdViewOutline(ref PointF min, ref PointF max, int sensorID)
        {
            if (sensorBeamVertices == null)
            {
                return false;
            }



            int count = 0;
            for (int nr = 0; nr < sensorBeamVertices.Length; nr++)
            {
                // sensorID -1 means all sensors; otherwise only the array at that index is read.
                if (sensorID != -1 && nr != sensorID)
                {
                    continue;
                }

                // Sensors without beam vertices are skipped and add nothing to count.
                if (sensorBeamVertices[nr] == null)
                {
                    continue;
                }

                for (int i = 0; i < sensorBeamVertices[nr].Length; i++)
                {
                    float val = sensorBeamVertices[nr][i].X;
                    if (val < min.X)
                    {
                        min.X = val;
                    }
                    if (val > max.X)
                    {
                        max.X = val;
                    }
                    val = sensorBeamVertices[nr][i].Y;
                    if (val < min.Y)
                    {
                        min.Y = val;
                    }
                    if (val > max.Y)
                    {
                        max.Y = val;
                    }
                    count++;
                }
            }

            // hostile lanes we want to display too!

            LaneSettings laneSettings = settings.AutomotiveSettings.LaneSettings;
            // Range lines count only when there are more than one; the first and last positions
            // widen the X range.
            if (laneSettings.RangeLinesSettings.NumberRangeLines > 1)
            {
                float val = laneSettings.RangeLinesSettings.PosFirstRangeLine;
                if (val < min.X)
                {
                    min.X = val;
                }
                if (val > max.X)
                {
                    max.X = val;
                }
                val = laneSettings.RangeLinesSettings.PosLastRangeLine;
                if (val < min.X)
                {
                    min.X = val;
                }
                if (val > max.X)
                {
                    max.X = val;
                }
                count++;
            }
            // Lanes count only when there are more than one; lane start and end widen the X range.
            if (laneSettings.NumberOfLanes > 1)
            {
                float val = laneSettings.LaneStart;
                if (val < min.X)
                {
                    min.X = val;
                }
                if (val > max.X)
                {
                    max.X = val;
                }

                val = laneSettings.LaneEnd;
                if (val < min.X)
                {
                    min.X = val;
                }
                if (val > max.X)
                {
                    max.X = val;
                }
                count++;
            }

            // False when no vertex, range line or lane contributed; e.g. all beam arrays null, one
            // range line and one lane.
            return count > 0;
        }

        #region DirectXBase

        public CameraAdjustment GetCameraAdjustment()
        {
            return currentView;
        }
        public void SetCameraAdjustment(CameraAdjustment cameraAdjustment)
        {
            SetCameraAdjustment(cameraAdjustment, true);
        }
        /// <summary>
        /// The three vectors are copied field by field into currentView, then the matrices are
        /// rebuilt. doRedraw false skips both the scale drawing update and Invalidate, which the
        /// overlay renderer relies on.
        /// </summary>
        public void SetCameraAdjustment(CameraAdjustment cameraAdjustment, bool doRedraw)
        {
            {
                currentView.cameraLocation = cameraAdjustment.cameraLocation;
                currentView.cameraDirection = cameraAdjustment.cameraDirection;
                currentView.cameraUpVector = cameraAdjustment.cameraUpVector;
                SetUpCameraPosition(doRedraw);


                if (doRedraw)
                {
                    Invalidate();
                }
            }
        }


        protected override void SetUpCameraPosition()
        {
            SetUpCameraPosition(true);
        }

        /// <summary>
        /// Builds View with LookAtRH, pushes it to the device and saves the camera into settings.
        /// camDirNorm is the unit vector from the look-at point to the camera; e.g. location
        /// (0,0,100) looking at the origin gives (0,0,1). Near-vertical views (|z| &gt; 0.99) get
        /// tight clip planes around the camera height; other views use nearPlane..maxCamHeight.
        /// </summary>
        protected override void SetUpCameraPosition(bool redraw)
        {
            if (device == null || settings == null) // should not happen ... but it does
            {
                return;
            }

            View = Matrix.LookAtRH(currentView.cameraLocation,
                                       currentView.cameraDirection,
                                       currentView.cameraUpVector);



            device.Transform.View = View;

            // store current values
            settings.CameraUpVector = currentView.cameraUpVector;
            settings.CameraLocation = currentView.cameraLocation;
            settings.CameraDirection = currentView.cameraDirection;

            camDirNorm = currentView.cameraDirection;

            Vector3 cameraOffset = currentView.cameraLocation;
            cameraOffset.Subtract(camDirNorm);
            camDirNorm = Vector3.Normalize(cameraOffset);
            if (Math.Abs(camDirNorm.Z) > 0.99)
            {
                // adjust because we are close to birdview though not directl
                // or our direction is parallel to the camera up?
                float near = currentView.cameraLocation.Z - 50.0f;
                if (near < 1)
                {
                    near = 1;
                }
                Projection = Matrix.PerspectiveFovRH(
                fieldOfView,  // field-of-view
                (float)Width / (float)Height,     // aspect ratio
                near,    // near plane
                currentView.cameraLocation.Z + 10.0f);    // far plane
            }
            else
            {
                Projection = Matrix.PerspectiveFovRH(
                    fieldOfView,  // field-of-view
                    (float)Width / (float)Height,     // aspect ratio
                    nearPlane,    // near plane
                    maxCamHeight);    // far plane
            }

            device.Transform.Projection = Projection;

            // redraw false skips UpdateScaleDrawing, so the grid keeps its previous layout.
            if (redraw)
            {
                UpdateScaleDrawing();
            }
        }

        public virtual void UpdateScaleDrawing()
        {
            UpdateGridRendering();
        }

        /// <summary>
        /// Puts the camera at birdviewHeight over the origin, looking at the origin. The +X up
        /// vector makes world X point up on screen.
        /// </summary>
        public virtual void SetToBirdView() // stitch bird view
        {
            currentView.cameraLocation = new Vector3(
                                        0,
                                        0,
                                        birdviewHeight);

            currentView.cameraDirection = new Vector3(0, 0, 0);

            currentView.cameraUpVector = new Vector3(1, 0, 0);

            SetUpCameraPosition();
            Invalidate();
        }

        /// <summary>
        /// sensorNb is used as the key into sensorPositions; the default offset of 50 applies.
        /// </summary>
        public void SetToBirdView(int sensorNb)
        {
            SetToBirdView(sensorPositions[sensorNb].XOffsetAngleRad,
                sensorPositions[sensorNb].Position);
        }

        /// <summary>
        /// Keeps the current XY position with offset 0, so only the view's rotation changes.
        /// </summary>
        public void SetToBirdView(double angle)
        {
            SetToBirdView(angle, currentView.cameraLocation, 0.0f);
        }

        /// <summary>
        /// (cos a, sin a) is the unit X axis rotated by angle. The camera moves offset units along
        /// it, keeps its current height and looks straight down at (x, y, 0), with that axis as
        /// screen up. e.g. angle 0, location (10,5,·), offset 50 gives camera (60,5,Z) and look-at
        /// (60,5,0). base.SetUpCameraPosition calls the DirectXBase implementation directly, not
        /// this class's override.
        /// </summary>
        public virtual void SetToBirdView(double angle, Vector3 location, float offset = 50.0f)
        {

            PointF offPos = new PointF();

            offPos.X = Convert.ToSingle(Math.Cos(angle) * 1 - Math.Sin(angle) * 0);
            offPos.Y = Convert.ToSingle(Math.Cos(angle) * 0 + Math.Sin(angle) * 1);

            location.X += (offPos.X * offset);
            location.Y += (offPos.Y * offset);

            currentView.cameraLocation = new Vector3(
                location.X,
                location.Y,
                currentView.cameraLocation.Z);

            currentView.cameraDirection = new Vector3(
                location.X,
                location.Y, 0);

            currentView.cameraUpVector = new Vector3(offPos.X, offPos.Y, 0);

            base.SetUpCameraPosition();
            Invalidate();
        }

        /// <summary>
        /// Places the camera at sensor 0, with Z up, looking at the ground point below a spot 100
        /// units along the sensor's x axis. Only currentView changes; View and Projection are
        /// rebuilt when SetUpCameraPosition next runs.
        /// </summary>
        private void SetToSensor0()
        {
            currentView.cameraLocation = sensorPositions[0].Position;
            currentView.cameraUpVector = new Vector3(0, 0, 1);
            PolarCoordinates pTmp = PolarCoordinates.CreateRad(100d, 0d, 0d); // 100 -> view into x distance 100
            Vector3 direction = sensorPositions[0].SensorCoord2World(pTmp, false);
            currentView.cameraDirection = new Vector3(direction.X,
                                                      direction.Y,
                                                      0);
        }
        /// <summary>
        /// move the display in a plane parallel to the z plane of the sensor
        /// </summary>
        /// <param name="delta"></param>
        internal void cameraMove(PointF delta)
        {
            // In bird view, or when Alt is not pressed, the camera location is panned: it is
            // projected to the screen, moved by delta and unprojected at the same depth. delta.X
            // goes to screen Y and delta.Y to screen X. Otherwise only the look-at point is moved.
            // Exceptions are swallowed.
            try
            {
                Vector3 pos = currentView.cameraLocation;
                Vector3 diff = currentView.cameraDirection - pos;
                diff.Z = 0;// XY only

                bool isBirdView = IsBirdView; // determine before any changes with cam
                if (isBirdView || !AltIsPressed)
                {
                    // With Ctrl in a 3D-capable view, the camera jumps to the sensor 0 view
                    // instead of panning.
                    if (CtrlIsPressed && Is3DViewAllowed)
                    {
                        SetToSensor0();
                        return;
                    }
                    pos.Project(
                            device.Viewport,
                            Projection,
                            View,
                            Matrix.Translation(currentView.cameraLocation));

                    if (float.IsNaN(pos.X) || float.IsNaN(pos.Y)) // happens during with alt-f4 during birdview
                    {
                        SetToBirdView();
                        return;
                    }

                    pos.Y += delta.X;
                    pos.X += delta.Y;

                    pos.Unproject(
                            device.Viewport,
                            Projection,
                            View,
                            Matrix.Translation(currentView.cameraLocation));

                    if (isBirdView) // determine before any changes with cam
                    {
                        // direction match new pos (parallel move)
                        currentView.cameraDirection.X = pos.X;
                        currentView.cameraDirection.Y = pos.Y;
                        currentView.cameraDirection.Z = 0;
                        // The look-at point follows the camera so the view stays vertical, and the
                        // height is restored because unprojection can shift Z.
                        pos.Z = currentView.cameraLocation.Z;
                    }

                    // Outside bird view the look-at point is not moved, so the camera translates
                    // while still aiming at the same target.
                    currentView.cameraLocation = pos;
                }
                else
                {
                    diff = currentView.cameraDirection;
                    diff.Project(
                            device.Viewport,
                            Projection,
                            View,
                            Matrix.Translation(currentView.cameraLocation));

                    if (float.IsNaN(diff.X) || float.IsNaN(diff.Y)) // happens during with alt-f4 during birdview
                    {
                        SetToBirdView();
                        return;
                    }

                    // The delta is subtracted here, whereas panning adds it.
                    diff.Y -= delta.X;
                    diff.X -= delta.Y;

                    diff.Unproject(
                            device.Viewport,
                            Projection,
                            View,
                            Matrix.Translation(currentView.cameraLocation));
                    // The location is unchanged, so this turns the view rather than moving it.
                    currentView.cameraDirection = diff;
                }
                SetUpCameraPosition();
            }
            catch
            {
            }
        }

        public void Zoom(float zoomDiff)
        {
            Zoom(zoomDiff, true);
        }

        /// <summary>
        /// Moves the camera along its unit viewing direction. For nonzero zoomDiff, heightFactor
        /// reduces to cameraZ·dirZ/20, so the height changes by 5% of the current height per call,
        /// whatever the size of zoomDiff; X and Y move by zoomDiff. Bird view example: z = 100 and
        /// direction (0,0,-1) give -5; zoomDiff 2 negates it to 5, so the Z step is -5 and the
        /// camera descends; zoomDiff -2 gives a Z step of +5.
        /// </summary>
        public virtual void Zoom(float zoomDiff, bool reDraw)
        {
            Vector3 cam2dir = Vector3.Subtract(currentView.cameraDirection, currentView.cameraLocation);
            Vector3 cam2dirXYOnly = cam2dir;
            cam2dirXYOnly.Z = 0; // XY only

            bool isBirdView = IsBirdView; // determine before any change with cam
            if (isBirdView)
            {
                // In bird view the direction is forced straight down, even when the look-at point
                // is up to 1 unit off in XY.
                cam2dir = new Vector3(0, 0, -currentView.cameraLocation.Z);
            }

            cam2dir.Normalize();


            float heightFactor = currentView.cameraLocation.Z / zoomDiff * cam2dir.Z * zoomDiff / 20.0f;
            // reduced heights; viewing direction, normalized

            if (zoomDiff > 0)
            {
                heightFactor *= -1.0f;
            }

            cam2dir.X *= zoomDiff;
            cam2dir.Y *= zoomDiff;
            cam2dir.Z *= heightFactor;
            //scale and revert  per height, look at center

            currentView.cameraLocation = Vector3.Add(currentView.cameraLocation, cam2dir);


            // locations differ over cam, only direction equals
            if (isBirdView)// determine before any change with cam
            {
                // In bird view the look-at point moves with the camera so the view stays vertical;
                // in 3D only the camera moves, towards its target.
                currentView.cameraDirection = Vector3.Add(currentView.cameraDirection, cam2dir);
            }

            SetUpCameraPosition();
            if (reDraw)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// In bird view this zooms around the cursor: the world point under the cursor is taken
        /// before and after the zoom, and camera and look-at are shifted by the difference so the
        /// same point stays under the cursor. Other views fall back to a plain Zoom.
        /// </summary>
        internal void cameraZoom(float zoomDiff, Point at)
        {

            if (!IsBirdView)
            {
                Zoom(zoomDiff);
                return;
            }

            // determine before any change with cam

            Vector3 preCalcAt = ScreenToWorld((float)at.X, (float)at.Y);
            Zoom(zoomDiff, false);
            preCalcAt -= ScreenToWorld((float)at.X, (float)at.Y);

            currentView.cameraDirection.X += preCalcAt.X;
            currentView.cameraDirection.Y += preCalcAt.Y;
            currentView.cameraLocation.X += preCalcAt.X;
            currentView.cameraLocation.Y += preCalcAt.Y;

            SetUpCameraPosition();
            Invalidate();
        }


        /// <summary>
        /// Uses a step of 25 screen units.
        /// </summary>
        public void MoveCameraDirection(CameraDirectionChange changeDirection)
        {
            MoveCameraDirection(changeDirection, ref currentView.cameraDirection, currentView.cameraLocation, 25.0f);
            SetUpCameraPosition();
            Invalidate();
        }

        public void MoveCameraDirection(Vector3 diff)
        {
            MoveCameraDirection(ref currentView.cameraDirection, currentView.cameraLocation, diff);
            SetUpCameraPosition();
            Invalidate();
        }

        /// <summary>
        /// Maps the enum to a screen-space offset of the look-at point: Up is -Y, Down is +Y, Left
        /// is -X, Right is +X, and the diagonals combine two of them. Values not listed leave
        /// camDirection unchanged.
        /// </summary>
        public void MoveCameraDirection(CameraDirectionChange changeDirection, ref Vector3 camDirection, Vector3 camLocation,
             float directionDiff)
        {
            switch (changeDirection)
            {
                case CameraDirectionChange.Down:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(0, directionDiff, 0));
                    break;
                case CameraDirectionChange.Up:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(0, -directionDiff, 0));
                    break;
                case CameraDirectionChange.Left:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(-directionDiff, 0, 0));
                    break;
                case CameraDirectionChange.Right:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(directionDiff, 0, 0));
                    break;
                case CameraDirectionChange.Diagonalup_Left:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(-directionDiff, -directionDiff, 0));
                    break;
                case CameraDirectionChange.Diagonalup_Right:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(directionDiff, -directionDiff, 0));
                    break;
                case CameraDirectionChange.Diagonaldown_Left:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(-directionDiff, directionDiff, 0));
                    break;
                case CameraDirectionChange.Diagonaldown_Right:
                    MoveCameraDirection(ref camDirection, camLocation, new Vector3(directionDiff, directionDiff, 0));
                    break;
            }
        }
        /// <summary>
        /// The look vector (direction minus location) is projected to the screen with a world
        /// translation by camLocation, offset by diff, and unprojected again; the location is then
        /// added back. The current View and Projection are used, so they should come from the same
        /// camera.
        /// </summary>
        public void MoveCameraDirection(ref Vector3 camDirection, Vector3 camLocation, Vector3 diff)
        {
            Vector3 dir = Vector3.Subtract(camDirection, camLocation);
            dir.Project(
                    device.Viewport,
                    Projection,
                    View,
                    Matrix.Translation(camLocation));

            dir += diff;

            dir.Unproject(
                    device.Viewport,
                    Projection,
                    View,
                    Matrix.Translation(camLocation));

            camDirection = Vector3.Add(camLocation, dir);
        }


        public void ResetMotion()
        {
            settings?.AutomotiveSettings?.Restart();

            // long.MaxValue makes the next updateMotionCamera return early and only record its
            // timestamp, so the following call measures a real time difference.
            lastCameraUpdate = long.MaxValue;
        }

        /// <summary>
        /// Turns the bird view by the current spin speed, only for the two DrivingTube display
        /// types. The finally block records `at` on every exit, including early returns.
        /// </summary>
        internal void updateMotionCamera(long at)
        {
            try
            {


                // Calls with a timestamp not later than the last one are ignored.
                if (lastCameraUpdate >= at)
                {
                    return;
                }

                var displayType = settings?.DisplayType ?? default(DisplayTypes);
                switch (displayType)
                {
                    case DisplayTypes.DrivingTubeBirdview:
                    case DisplayTypes.DrivingTubeRotatingCenter:
                        break;
                    default:
                        return;
                }

                // trace data is current for sure ... ?
                Tuple<float, float> spinSpeed = getSpeedAndSpin(0);

                // Without speed or spin nothing changes, though the timestamp still advances.
                if (Math.Abs(spinSpeed.Item1) + Math.Abs(spinSpeed.Item2) < float.Epsilon)
                {
                    return;
                }

                // Ticks of 100 ns: e.g. 500000 ticks is 0.05 s, and a spin of 20 then turns the
                // view by 1 degree.
                double timeDiff = (at - lastCameraUpdate) / 10000000.0; // time diff sec

                // The current heading is read from the up vector's angle in the XY plane.
                double actualAngle = Math.Atan2(currentView.cameraUpVector.Y, currentView.cameraUpVector.X);

                double virtMotionY = timeDiff * spinSpeed.Item2;
                System.Windows.Point startAdd = new System.Windows.Point(-currentView.cameraDirection.X, -currentView.cameraDirection.Y);

                System.Windows.Point startRot = new System.Windows.Media.RotateTransform(virtMotionY).Transform(startAdd);

                // Taken together, newDir is the old look-at point rotated by virtMotionY degrees
                // about the origin; e.g. (10,0) turned 90 degrees becomes (0,10).
                startAdd = new System.Windows.Point(startAdd.X - startRot.X, startAdd.Y - startRot.Y);

                Vector3 newDir = new Vector3(currentView.cameraDirection.X + Convert.ToSingle(startAdd.X),
                    currentView.cameraDirection.Y + Convert.ToSingle(startAdd.Y), currentView.cameraDirection.Z);

                // The heading is advanced by the same angle in radians, and with offset 0 the
                // camera sits directly above newDir.
                SetToBirdView(actualAngle + BaseAngle.Deg2Rad(virtMotionY), newDir, 0.0f);
            }
            finally
            {
                lastCameraUpdate = at;
            }
        }

        #endregion
    }
}
