/*
 * Manages the drive view's Direct3D resources, draws each frame and turns mouse and keyboard input
 * into camera moves, zooms, tooltips and target clicks. On device loss it releases the meshes,
 * lines, fonts, textures and vertex buffers it holds while holding renderLock, and sets each one
 * to null. Render uses the null state to rebuild the main Line3D on demand. Render draws either
 * into the main view or into a video overlay. In overlay mode it swaps the shared Line3D and
 * simpleMeshes fields for overlay versions, restores them in a finally block, and leaves out the
 * background, grid and sensor-beam passes. Target picking casts the mouse ray into each target's
 * scaled and translated space and tests it against the target's mesh, using the same
 * settings.Scaling factors that ScaleTranslation and GetScaledWorld apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;

using SmartFrame.App.Settings;
using SmartFrame.App.Forms;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.Modules.View.TargetDraw.MDXControl;
using SmartFrame.Modules.View.TargetDraw.BackGroundImage;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Serialization;
using System.Linq;

namespace SmartFrame.Modules.View.TargetDraw
{
    /// <summary>
    /// Description: This control is responsible to display the actual or 
    /// replayed UMRR - Data with MDX - Interface.
    /// </summary>
    public partial class DriveViewMDXControl : DirectXBase, IWorldScreen, IViewProjection
    {
        #region override Methods

        /// <summary>
        /// Handle what happens when the device is lost.
        /// 
        /// The device is lost in the following circumstances:
        ///     - The window is minimized then resized
        ///     - Any resource allocated in default memory, such as textures, will be lost
        /// </summary>
        protected override void device_DeviceLost(object sender, EventArgs e)
        {
            // The whole teardown runs under renderLock, so code that also takes this lock, such as
            // the DPI handler, never sees a partly released set of resources.
            lock (renderLock)
            {
                base.device_DeviceLost(sender, e);
                // Each resource is disposed and then set to null. A second call, for example from
                // OnClosing after a real device loss, then finds null and skips it.
                if (meshCar != null)
                {
                    meshCar.Dispose();
                    meshCar = null;
                }

                if (meshBus != null)
                {
                    meshBus.Dispose();
                    meshBus = null;
                }

                if (meshPedestrian != null)
                {
                    meshPedestrian.Dispose();
                    meshPedestrian = null;
                }

                if (meshBike != null)
                {
                    meshBike.Dispose();
                    meshBike = null;
                }

                if (meshPickup != null)
                {
                    meshPickup.Dispose();
                    meshPickup = null;
                }

                if (meshHostVehicleBox != null)
                {
                    meshHostVehicleBox.Dispose();
                    meshHostVehicleBox = null;
                }

                // The loop walks the MeshShapes enum values rather than the dictionary, so entries
                // can be set to null without changing a collection that is being enumerated.
                // Shapes that have no entry are skipped by ContainsKey. Keys stay in the
                // dictionary with a null value.
                foreach (TargetToDraw.MeshShapes key in Enum.GetValues(typeof(TargetToDraw.MeshShapes)))
                {
                    if (simpleMeshes.ContainsKey(key) && simpleMeshes[key] != null)
                    {
                        simpleMeshes[key].Dispose();
                        simpleMeshes[key] = null;
                    }
                }

                // Target lists are cleared now and also flagged to be cleared with the next
                // rendering, so no target built before the loss is drawn afterwards.
                foreach (int id in sensorPositions.Keys)
                {
                    SensorPosition sp = sensorPositions[id];
                    sp.ClearTargetListWithNextRendering = true;
                    sp.ClearTargetList();
                }

                // OnLostDevice runs before Dispose. Once the field is null, Render creates a new
                // Line for the main device on its next frame.
                if (Line3D != null)
                {
                    if (!Line3D.Disposed)
                    {
                        Line3D.OnLostDevice();
                        Line3D.Dispose();
                        Line3D = null;
                    }
                }
                // The font is rebuilt later by reinitGlobalFont through getDX3DFont.
                if (this.globalFont != null)
                {
                    if (!this.globalFont.Disposed)
                    {
                        this.globalFont.OnLostDevice();
                        this.globalFont.Dispose();
                        this.globalFont = null;
                    }
                }

                // Only the textures are disposed, one per legend sprite. Clearing the list
                // afterwards drops the sprite entries themselves.
                for (int i = 0; i < objectClassLegendSprites.Count; i++)
                {
                    if (objectClassLegendSprites[i].Texture != null)
                    {
                        if (!objectClassLegendSprites[i].Texture.Disposed)
                        {
                            objectClassLegendSprites[i].Texture.Dispose();
                        }
                    }
                }
                objectClassLegendSprites.Clear();


                // Each slot of the beam buffer array is released and set to null, but the array
                // itself is kept.
                if (sensorBeamVertexBuffer != null && sensorBeamVertexBuffer.Length > 0)
                {
                    for (int i = 0; i < sensorBeamVertexBuffer.Length; i++)
                    {
                        if (sensorBeamVertexBuffer[i] != null)
                        {
                            if (!sensorBeamVertexBuffer[i].Disposed)
                            {
                                sensorBeamVertexBuffer[i].Dispose();
                                sensorBeamVertexBuffer[i] = null;
                            }
                        }
                    }
                }
                // Requests a sensor-beam recalculation with the same arguments InitializeView
                // uses, because the beam buffers were just released.
                ForceRecalculateSensorBeam(-1, true);


                // Each image is disposed inside the loop and the dictionary is cleared only
                // afterwards. Clearing it inside the foreach would break the enumeration.
                foreach (SensorBeamImage sbi in loadedSensorBeamImages.Values)
                {
                    sbi.Dispose();
                }

                loadedSensorBeamImages.Clear();


                // The legend renderer is told about the loss and then dropped. Later calls to
                // SetupLegendRendering, on DPI change and on resize, then run with it null.
                if (this.legendRendering != null)
                {
                    this.legendRendering.OnDeviceLost();
                    this.legendRendering = null;
                }

                if (gridVertexBuffer != null)
                {
                    if (!gridVertexBuffer.Disposed)
                    {
                        gridVertexBuffer.Dispose();
                        gridVertexBuffer = null;
                    }
                }

                if (radialGridVertexBuffer != null)
                {
                    if (!radialGridVertexBuffer.Disposed)
                    {
                        radialGridVertexBuffer.Dispose();
                        radialGridVertexBuffer = null;
                    }
                }


                if (guideLineVertexBuffer != null)
                {
                    if (!guideLineVertexBuffer.Disposed)
                    {
                        guideLineVertexBuffer.Dispose();
                        guideLineVertexBuffer = null;
                    }
                }

                if (alertLaneVertexBuffer != null)
                {
                    if (!alertLaneVertexBuffer.Disposed)
                    {
                        alertLaneVertexBuffer.Dispose();
                        alertLaneVertexBuffer = null;
                    }
                }

                if (unitCircleFillingVertexBuffer != null)
                {
                    if (!unitCircleFillingVertexBuffer.Disposed)
                    {
                        unitCircleFillingVertexBuffer.Dispose();
                        unitCircleFillingVertexBuffer = null;
                    }
                }

                // The background texture is also guarded by its own lock, so code that touches it
                // under bgiImageTextureLock alone is excluded too. Here the locks are taken in the
                // order renderLock, then bgiImageTextureLock.
                lock (bgiImageTextureLock)
                {
                    {
                        if (bgImageTexture != null)
                        {
                            bgImageTexture.Dispose();
                            bgImageTexture = null;
                        }
                    }
                }

                // Like Line3D and the font, the sprite gets OnLostDevice before Dispose.
                if (BeamOnPlaneLegendSprite != null)
                {
                    if (!BeamOnPlaneLegendSprite.Disposed)
                    {
                        BeamOnPlaneLegendSprite.OnLostDevice();
                        BeamOnPlaneLegendSprite.Dispose();
                        BeamOnPlaneLegendSprite = null;
                    }
                }

                if (BeamOnPlaneLegendTexture != null)
                {
                    if (!BeamOnPlaneLegendTexture.Disposed)
                    {
                        BeamOnPlaneLegendTexture.Dispose();
                        BeamOnPlaneLegendTexture = null;
                    }
                }

                // Target maps are released last, after every other device resource.
                this.DisposeTargetMaps();
            }
        }

        #endregion

        #region MDX - Rendering

        /// <summary>
        /// Only flags each sensor's target list. The lists are emptied with the next rendering
        /// instead of here, so a file switch does not clear them in the middle of a frame.
        /// </summary>
        public void HandleNewFileEvent()
        {
            foreach (SensorPosition sp in this.sensorPositions.Values)
            {
                sp.ClearTargetListWithNextRendering = true;
            }
        }

        /// <summary>
        /// Sets resetSensorBeamRendering and forces a beam recalculation, so the first frames after
        /// initialization rebuild the sensor beams.
        /// </summary>
        public override void InitializeView()
        {
            base.InitializeView();
            this.resetSensorBeamRendering = true;
            ForceRecalculateSensorBeam(-1, true);
        }

        /// <summary>
        /// CheckSize runs before the base paint. Any exception from either is swallowed, so that
        /// frame is simply not drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                CheckSize();
                base.OnPaint(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes the current font if there is one and builds a new one with getDX3DFont(null).
        /// The DPI handler calls it first, so the legends rebuilt after it can use the new font.
        /// </summary>
        public void reinitGlobalFont()
        {
            if (this.globalFont != null)
            {
                this.globalFont.Dispose();
            }

            this.globalFont = this.getDX3DFont(null);
        }

        #region events

        /// <summary>
        /// Raised after the DPI-dependent resources have been rebuilt.
        /// </summary>
        public event EventHandler DPIChanged;

        protected override void device_DPiChanged(object sender, EventArgs e)
        {
            base.device_DPiChanged(sender, e);
            lock (renderLock)
            {
                DX3D_OnDpiChanged();
                
            }
            // Subscribers are notified outside renderLock, so their handlers do not run while the
            // render lock is held.
            if (DPIChanged != null)
            {
                DPIChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The order matters: the font is rebuilt first, then the legend renderer is notified and
        /// set up again, and the beam legend comes last.
        /// </summary>
        protected virtual void DX3D_OnDpiChanged()
        {

            reinitGlobalFont();
            if (this.legendRendering != null)
            {
                this.legendRendering.OnDPIChanged();
            }
            this.SetupLegendRendering();

            this.reinitBeamLegend();
        }

        #endregion

        /// <summary>
        /// Draw one frame
        /// </summary>
        protected override void Render()
        {
            // Normal frame: draws into the main view with no video overlay.
            Render(null);
        }

        /// <summary>
        /// With a helper, this draws the overlay variant of the frame. The helper's
        /// RenderGuideLines and RenderLanes flags decide which optional layers appear, and
        /// background-type layers are left out.
        /// </summary>
        protected virtual void Render(VideoOverlayHelper videoOverlayHelper)
        {

            #region Setup rendering and environment

            if (device == null)
            {
                return;
            }

            // Only the main view creates Line3D on demand. Overlay mode uses its own line instead.
            if (videoOverlayHelper == null)
            {
                if (Line3D == null)
                {
                    Line3D = new Microsoft.DirectX.Direct3D.Line(device);
                    Line3D.Antialias = true;
                }
            }


            // Overlay mode replaces the shared Line3D and simpleMeshes fields. Keeping the
            // originals here lets the finally block put them back even when a render step throws.
            Microsoft.DirectX.Direct3D.Line backupLine = Line3D;
            Dictionary<TargetToDraw.MeshShapes, Mesh> backupSimpleMeshes = simpleMeshes;

            if (videoOverlayHelper != null)
            {

                // The overlay line is created once on videoOverlayDevice and reused on later
                // overlay frames.
                if (videoOverlayLine == null)
                {
                    videoOverlayLine = new Microsoft.DirectX.Direct3D.Line(videoOverlayDevice);
                    videoOverlayLine.Antialias = true;
                }

                Line3D = videoOverlayLine;
                simpleMeshes = simpleMeshesVideoOverlay;
            }
            try
            {

                // Lights and object render state are configured before the common material is
                // applied.
                SetUpLight();
                SetUpObjectRendering();

                // Set a common material
                material.Diffuse = Color.FromArgb(128, 128, 128);
                material.Ambient = material.Diffuse;
                material.Emissive = Color.Black;
                device.Material = material;

                #endregion
                #region Background map
                // Background map, alarm zones, camera ranges, radar barriers, last alarm and
                // polygons are drawn only in the main view.
                if (videoOverlayHelper == null)
                {
                    // Do not render 2nd time in video overlay mode.
                    RenderBackgroundImage();
                    RenderAlarmZones();
                    RenderCameraRanges();
                    RenderRadarBarriers();

                    RenderLastAlarm();

                    RenderPolygons();
                }
                #endregion
                #region lines 
                // The main view always draws guidelines. An overlay draws them only when the
                // helper asks for them.
                if (videoOverlayHelper == null || videoOverlayHelper.RenderGuideLines)
                {

                    RenderGuidelines();
                }

                if (videoOverlayHelper == null || videoOverlayHelper.RenderLanes)
                {
                    this.RenderLanes();
                    this.RenderCrashBarriers();
                }
                #endregion

                #region Transparent background objects (e.g. ego speed indication, ...)

                // The grid and optimized objects exist only in the main view.
                if (videoOverlayHelper == null)
                {
                    RenderGrid();
                    RenderOptimizedObjects();
                }

                #endregion


                // Lighting is switched on only around RenderObjects. The passes after it expect
                // lighting to be off.
                device.RenderState.Lighting = true;

                RenderObjects(videoOverlayHelper);

                // Set render state back for other render routines
                device.RenderState.Lighting = false;

                if (videoOverlayHelper == null ||
                    videoOverlayHelper.RenderGuideLines)
                {
                    RenderLegends();
                    RenderEllipses();
                }

                // Sensor beams belong to the main view only, while the BGI help lines are drawn in
                // both modes.
                if (videoOverlayHelper == null)
                {
                    RenderSensorBeams();
                }
                RenderBGIHelpLines();


            }
            catch
            {
            }
            finally
            {
                // Restoring here keeps the overlay line and meshes from leaking into the next
                // main-view frame.
                Line3D = backupLine;
                this.simpleMeshes = backupSimpleMeshes;
            }
        }

        /// <summary>
        /// Light 0 is directional and shines along the camera's viewing direction. Lights 1 to 4
        /// are also directional and point down at 45° from the four sides.
        /// </summary>
        protected void SetUpLight()
        {
            device.RenderState.ShadeMode = ShadeMode.Phong;
            device.RenderState.FillMode = FillMode.Solid;
            device.RenderState.CullMode = Cull.None;
            device.RenderState.Ambient = Color.FromArgb(50, 50, 50);


            device.Lights[0].Type = LightType.Directional;
            device.Lights[0].Position = new Vector3(currentView.cameraLocation.X, currentView.cameraLocation.Y, currentView.cameraLocation.Z);

            // cameraDirection is used as a look-at point, so the light direction is that point
            // minus the camera location. Example: camera (0,0,50) looking at (0,0,0) gives
            // (0,0,-50), which normalizes to (0,0,-1).
            Vector3 dir = new Vector3(
                currentView.cameraDirection.X - currentView.cameraLocation.X,
                currentView.cameraDirection.Y - currentView.cameraLocation.Y,
                currentView.cameraDirection.Z - currentView.cameraLocation.Z);
            dir.Normalize();
            device.Lights[0].Direction = dir;
            device.Lights[0].Diffuse = Color.FromArgb(255, 35, 35, 35);
            device.Lights[0].Ambient = device.Lights[0].Diffuse;
            device.Lights[0].Enabled = true;

            // val sets both the render-state ambient, replacing the grey of 50 set above, and the
            // diffuse colour of lights 1 to 4.
            int val = 100;
            device.RenderState.Ambient = Color.FromArgb(val, val, val);

            float diag = 1.0f;

            // max is the largest camera coordinate. For example, camera (10,-40,30) gives 30. It
            // only places the side lights' Position values.
            float max = currentView.cameraLocation.X;
            if (max < currentView.cameraLocation.Y)
                max = currentView.cameraLocation.Y;
            if (max < currentView.cameraLocation.Z)
                max = currentView.cameraLocation.Z;



            // With diag 1, light 1 points along (0,1,-1), towards +Y and downward. Lights 2 to 4
            // mirror this from the +Y, +X and -X sides.
            device.Lights[1].Type = LightType.Directional;
            device.Lights[1].Diffuse = Color.FromArgb(255, val, val, val); //color minimum
            device.Lights[1].Position = new Vector3(0, -max, max);
            device.Lights[1].Direction = new Vector3(0, diag, -diag);
            device.Lights[1].Enabled = true;

            device.Lights[2].Type = LightType.Directional;
            device.Lights[2].Diffuse = Color.FromArgb(255, val, val, val); //color minimum
            device.Lights[2].Position = new Vector3(0,max, max);
            device.Lights[2].Direction = new Vector3(0, -diag, -diag);
            device.Lights[2].Enabled = true;

            device.Lights[3].Type = LightType.Directional;
            device.Lights[3].Diffuse = Color.FromArgb(255, val, val, val); //color minimum
            device.Lights[3].Position = new Vector3(max,0, max);
            device.Lights[3].Direction = new Vector3(-diag, 0, -diag);
            device.Lights[3].Enabled = true;

            device.Lights[4].Type = LightType.Directional;
            device.Lights[4].Diffuse = Color.FromArgb(255, val, val, val); //color minimum
            device.Lights[4].Position = new Vector3(-max, 0, max);
            device.Lights[4].Direction = new Vector3(diag, 0, -diag);
            device.Lights[4].Enabled = true;
            // These are the usual source-alpha blend factors. They apply only to passes that turn
            // on alpha blending.
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
        }

        #endregion
        #region MDX - Events

        /// <summary>
        /// Attaches every mouse and keyboard handler and builds the context menu. Each handler is
        /// added once per call, so repeated calls would add duplicate subscriptions.
        /// </summary>
        protected virtual void DriveViewMDXControl_Load(object sender, EventArgs e)
        {
            // Set up input events
            this.MouseEnter += new System.EventHandler(DriveViewMDXControl_MouseEnter);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(DriveViewMDXControl_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(DriveViewMDXControl_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(DriveViewMDXControl_MouseMove);
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(DriveViewMDXControl_MouseWheel);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(DriveViewMDXControl_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(DriveViewMDXControl_KeyUp);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(DriveViewMDXControl_KeyPress);
            this.MouseCaptureChanged += new EventHandler(DriveViewMDXControl_MouseCaptureChanged);
            this.MouseClick += new MouseEventHandler(DriveViewMDXControl_MouseClick);
            this.MouseDoubleClick += new MouseEventHandler(DriveViewMDXControl_MouseDoubleClick);
            this.MouseHover += new EventHandler(DriveViewMDXControl_MouseHover);
            this.MouseLeave += new EventHandler(DriveViewMDXControl_MouseLeave);
            this.InitializeContextMenuItems();
        }

        /// <summary>
        /// Marks the arrow keys as input keys, so KeyDown receives them instead of focus navigation
        /// taking them.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:

                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Modifier flags are refreshed from every key event. Releasing Shift hides the position
        /// tooltip and resets the last position to -1, so the next Shift press shows it again even
        /// if the cursor has not moved.
        /// </summary>
        protected virtual void DriveViewMDXControl_KeyUp(object sender, KeyEventArgs e)
        {
            this.shiftIsPressed = e.Shift;
            this.AltIsPressed = e.Alt;
            this.CtrlIsPressed = e.Control;
            if (e.KeyData == Keys.ShiftKey)
            {
                toolTip.Hide(this);
                lastToolTipX = -1;
                lastToolTipY = -1;
            }
        }

        /// <summary>
        /// Ctrl with plus or minus zooms by ±10. Shift without Ctrl shows the world-position
        /// tooltip at the current cursor position.
        /// </summary>
        protected virtual void DriveViewMDXControl_KeyDown(object sender, KeyEventArgs e)
        {
            this.shiftIsPressed = e.Shift;
            this.AltIsPressed = e.Alt;
            this.CtrlIsPressed = e.Control;

            if (CtrlIsPressed)
            {
                //Provide zooming with Ctrl + (+/-), so that we can zoom even without mouse wheel.

                if (e.KeyValue == 107 || e.KeyValue == 187) //Numpad + or other +
                {
                    this.Zoom(10);
                }
                else if (e.KeyValue == 109 || e.KeyValue == 189) //Numpad - or other -
                {
                    this.Zoom(-10);
                }
            }

            if (shiftIsPressed && !CtrlIsPressed)
            {
                Draw2DPositionToolTip(this.PointToClient(Cursor.Position).X, this.PointToClient(Cursor.Position).Y);
            }
        }

        /// <summary>
        /// While dragging with the left button, horizontal mouse motion becomes y and vertical
        /// motion becomes x. Example: moving 5 px right and 2 px down gives x=2, y=5. The drag
        /// origin moves with every event, so each delta covers one step only.
        /// </summary>
        protected virtual void DriveViewMDXControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && this.mouseIsDown)
            {
                float y = e.Location.X - this.locationMouseDown.X;
                float x = e.Location.Y - this.locationMouseDown.Y;
                this.locationMouseDown.X = e.Location.X;
                this.locationMouseDown.Y = e.Location.Y;
                this.HandlePositionMouseMove(x, y);
                Invalidate();
            }
            else
            {
                // Without a drag, the hit test switches to the Help cursor while the pointer is
                // over a clickable target.
                if (doMouseHitMeshTest)
                {
                    TargetToDraw tt = this.DoMouseHitMeshTest(e);
                    if (tt != null)
                    {
                        this.Cursor = Cursors.Help;
                    }
                    else
                    {
                        SetDefaultCursor();
                    }
                }
            }

            // The position tooltip follows the pointer for as long as Shift is held.
            if (shiftIsPressed)
            {
                Draw2DPositionToolTip(e.X, e.Y);
            }

        }

        /// <summary>
        /// Subclasses can override this to choose their own cursor for when no target is under the
        /// pointer.
        /// </summary>
        protected virtual void SetDefaultCursor()
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Does nothing if the pixel has not changed since the last call. Otherwise it converts the
        /// point to world coordinates and shows the tooltip 1 px right of and 17 px above the
        /// pointer.
        /// </summary>
        private void Draw2DPositionToolTip(int x, int y)
        {
            if (lastToolTipX != x || lastToolTipY != y)
            {
                Vector3 worldpoint = ScreenToWorld(x, y);
                this.toolTip.Show(
                    getPositionToolTipText(worldpoint.X, worldpoint.Y),
                                                       this, x + 1, y - 17);
                lastToolTipX = x;
                lastToolTipY = y;
            }
        }

        /// <summary>
        /// Gives two decimals per axis, using the current culture. Example: world point (1.5, -3)
        /// gives "1.50 | -3.00".
        /// </summary>
        protected virtual string getPositionToolTipText(float X, float Y)
        {
            return String.Format("{0:F2} | {1:F2}", X, Y);
        }

        /// <summary>
        /// Ignored while there is no device. Otherwise the deltas go straight to cameraMove.
        /// </summary>
        protected virtual void HandlePositionMouseMove(float deltaX, float deltaY)
        {
            if (device == null)
            {
                return;
            }
            this.cameraMove(new PointF(deltaX, deltaY));
        }

        /// <summary>
        /// Sensors are skipped if their ID has no SensorDrawing entry or if they use optimized
        /// drawing. The first active target whose mesh is hit is returned. SensorNumber counts only
        /// the checked sensors, not the sensor ID. Example: keys 0, 1 and 2 with sensor 1 optimized
        /// means a hit on sensor 2 gets SensorNumber 1. Any exception ends the search with null.
        /// </summary>
        protected TargetToDraw DoMouseHitMeshTest(MouseEventArgs e)
        {
            //Detect if the mouse actually hit a mesh
            try
            {
                int currentSensorNumber = 0;                

                foreach (int sensorID in sensorPositions.Keys)
                {
                    if (settings.SensorDrawing.Count > sensorID &&
                        !settings.SensorDrawing[sensorID].OptimizedDrawing)
                    {
                        foreach (TargetToDraw tt in sensorPositions[sensorID].TargetsToDraw)
                        {
                            if (tt.IsActive && tt.DoMeshHitTest)
                            {
                                if (tt.Mesh != null)
                                {
                                    if (this.DoesMouseHitMesh(tt, e.X, e.Y))
                                    {
                                        tt.SensorNumber = currentSensorNumber;
                                        return tt;
                                    }
                                }
                            }
                        }
                        currentSensorNumber++;
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Builds the target's world matrix from scale, then translation, and unprojects the mouse
        /// point at depth 0 and depth 1 with it. The result is a ray in the mesh's own coordinates,
        /// which Mesh.Intersect can test directly. The matrix holds only scale and translation.
        /// </summary>
        private bool DoesMouseHitMesh(TargetToDraw ttd, float x, float y)
        {
            if (device == null)
            {
                return false;
            }

            Viewport vp = this.device.Viewport;
            Matrix world = Matrix.Identity;


            Vector3 dimensions = ttd.Dimensions;
            // A positive ObjectSizeFactor enlarges the picking box the same way it enlarges the
            // target. Example: dimensions (4,2,1.5) with factor 2 give (8,4,3).
            if (ttd.ObjectSizeFactor > 0.0f)
            {
                // Dimensions can be very small for drive target depending on the acuallity, so virtual scaling is even important here
                dimensions.Scale(ttd.ObjectSizeFactor);
            }

            world *= Matrix.Scaling(dimensions.X, dimensions.Y, dimensions.Z);

            

            Vector3 translation = ttd.Translation;

            // With ProjectObjects the target is picked as if it lay on the Z=0 plane.
            if (this.settings.ProjectObjects)
            {
                translation = new Vector3(translation.X, translation.Y, 0);
            }
            world *= Matrix.Translation(ScaleTranslation(translation));

            // Move the mouse from the matriy prjection space to world space:

            Matrix proj = this.Projection;
            Matrix view = this.View;

            Vector3 tmpIn = new Vector3(x, y, 0);
            Vector3 tmpOut = Vector3.Unproject(tmpIn, vp, proj, view, world);

            // The far-plane point minus the near-plane point gives the ray direction.
            tmpIn.Z = 1.0f;
            Vector3 tmpDir = Vector3.Subtract(Vector3.Unproject(tmpIn,  vp, proj, view, world), tmpOut);

            IntersectInformation ii = new IntersectInformation();

            bool hit = ttd.Mesh.Intersect(tmpOut, tmpDir, out ii);
            return hit;
        }

        /// <summary>
        /// Ending any click restores the hns cursor from resources and stops drag panning.
        /// </summary>
        protected virtual void DriveViewMDXControl_MouseUp(object sender, MouseEventArgs e)
        {
            CursorConverter cc = new CursorConverter();
            this.Cursor = (Cursor)cc.ConvertFrom(global::SmartFrame.App.Properties.Resources.hns);
            this.mouseIsDown = false;
        }

        /// <summary>
        /// Raised on a left press only when the background-image dialog does not take the click as
        /// a marker position.
        /// </summary>
        public event MouseEventHandler LeftMouseDown;
        

        /// <summary>
        /// A left press records where the drag starts, switches to the move cursor, and runs the
        /// target hit test before the event goes anywhere else.
        /// </summary>
        protected virtual void DriveViewMDXControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                CursorConverter cc = new CursorConverter();
                this.Cursor = (Cursor)cc.ConvertFrom(global::SmartFrame.App.Properties.Resources.hmove);

                this.locationMouseDown = e.Location;

                

                if (doMouseHitMeshTest)
                {
                    TargetToDraw tt = this.DoMouseHitMeshTest(e);
                    if (tt != null)
                    {
                        this.HandleMouseDownOnObject(tt);
                    }
                }
                // The drag state is set before the marker check, so panning works even when the
                // dialog takes the click.
                this.mouseIsDown = true;

                // When the background-image dialog accepts the position as a marker, the view
                // repaints and LeftMouseDown is not raised.
                if(bgiDlg!=null && bgiDlg.SetMarkerPos(ScreenToWorld(e.X, e.Y), new Point(e.X, e.Y)))
                {
                    Invalidate();
                    return;
                }


                if (LeftMouseDown != null)
                    LeftMouseDown(sender, e);

                Invalidate();
                
            }
        }

        /// <summary>
        /// Is fired if a target is clicked. Is called bevore event TargetClicked is fired.
        /// </summary>
        public event EventHandler TargetClickedEvent;
        /// <summary>
        /// Is fired if a target is clicked twice.
        /// </summary>
        public event EventHandler TargetDoubleClickedEvent;

        /// <summary>
        /// The target from the most recent click or double-click that had a subscriber.
        /// </summary>
        public TargetToDraw LastClickedTarget
        {
            get { return lastClickedTarget; }
        }

        /// <summary>
        /// Reacts only while neither monitoring nor replaying. An empty tooltip text leaves the
        /// current tooltip unchanged. lastClickedTarget is updated only when TargetClickedEvent has
        /// subscribers.
        /// </summary>
        protected virtual void HandleMouseDownOnObject(TargetToDraw ttd)
        {
            if (!Controller.Instance.Monitoring && !Controller.Instance.Replaying)
            {
                string tooltip = GetTooltipTargetText(ttd);

                if (!String.IsNullOrEmpty(tooltip))
                {
                    toolTip1.SetToolTip(this, tooltip);
                    this.actTTText = tooltip;
                }

                if (this.TargetClickedEvent != null)
                {
                    this.lastClickedTarget = ttd;
                    this.TargetClickedEvent(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Unlike a single click, a double click is not blocked during monitoring or replay.
        /// </summary>
        protected virtual void HandleMouseDoubleClickOnObject(TargetToDraw ttd)
        {
            if (this.TargetDoubleClickedEvent != null)
            {
                this.lastClickedTarget = ttd;
                this.TargetDoubleClickedEvent(this, EventArgs.Empty);
            }
        }

        
        /// <summary>
        /// Loads hns.cur from the Windows Cursors folder under SystemRoot when that file exists.
        /// Otherwise the cursor is left as it is.
        /// </summary>
        protected virtual void DriveViewMDXControl_MouseEnter(object sender, EventArgs e)
        {
            String csrPath;
            csrPath = Environment.GetEnvironmentVariable("SystemRoot") + "\\Cursors\\hns.cur";
            if (System.IO.File.Exists(csrPath))
            {
                this.Cursor = new Cursor(csrPath);
            }
        }

        /// <summary>
        /// A zero delta is ignored. Otherwise the wheel delta times wheelZoom zooms around the
        /// pointer. Example: one standard notch is 120, which gives 120 × wheelZoom.
        /// </summary>
        protected void DriveViewMDXControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta != 0)
            {
                cameraZoom(Convert.ToSingle(e.Delta) * this.wheelZoom, e.Location);
            }
        }

        /// <summary>
        /// Setting an empty string removes the target tooltip when the pointer leaves the control.
        /// </summary>
        protected virtual void DriveViewMDXControl_MouseLeave(object sender, EventArgs e)
        {
            string tooltip = "";
            toolTip1.SetToolTip(this, tooltip);
        }

        /// <summary>
        /// Left empty so subclasses can override it.
        /// </summary>
        protected virtual void DriveViewMDXControl_MouseHover(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Repeats the hit test on a left double-click and hands any hit to
        /// HandleMouseDoubleClickOnObject.
        /// </summary>
        protected virtual void DriveViewMDXControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                CursorConverter cc = new CursorConverter();
                this.Cursor = (Cursor)cc.ConvertFrom(global::SmartFrame.App.Properties.Resources.hmove);
                if (doMouseHitMeshTest)
                {
                    TargetToDraw tt = this.DoMouseHitMeshTest(e);
                    if (tt != null)
                    {
                        this.HandleMouseDoubleClickOnObject(tt);
                    }
                }
                Invalidate();
            }
        }

        protected virtual void DriveViewMDXControl_MouseClick(object sender, MouseEventArgs e)
        {
        }

        protected virtual void DriveViewMDXControl_MouseCaptureChanged(object sender, EventArgs e)
        {

        }

        protected virtual void DriveViewMDXControl_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Marks the last overlay helper as out of date so it is refreshed for the new size. The
        /// base resize and the legend setup run only when a device exists. Exceptions are
        /// swallowed.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            try
            {



                if (this.lastVideoOverlayHelper != null)
                {
                    this.lastVideoOverlayHelper.Updated = false;
                }

                if (device != null)
                {
                    base.OnSizeChanged(e);
                    SetupLegendRendering();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Cancels the background-image dialog's background work, then runs the full device-loss
        /// cleanup to release the Direct3D resources.
        /// </summary>
        public void OnClosing()
        {
            base.OnClosing();
            if (this.bgiDlg != null)
                this.bgiDlg.CancelBGW();
            this.device_DeviceLost(this, EventArgs.Empty);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Scales the given translation to the scaling related to the setting values.
        /// </summary>
        /// <param name="vector3"></param>
        /// <returns></returns>
        public Vector3 ScaleTranslation(Vector3 vector3)
        {
            // Applies the per-axis scaling from settings. Example: scaling (1,1,0.5) turns
            // (10,4,2) into (10,4,1).
            return new Vector3(
                vector3.X * settings.ScalingX,
                vector3.Y * settings.ScalingY,
                vector3.Z * settings.ScalingZ);
        }

        /// <summary>
        /// Scales the given translation to the scaling related to the setting values.
        /// </summary>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        /// <param name="scaleZ"></param>
        /// <returns></returns>
        protected internal Vector3 ScaleTranslation(float scaleX, float scaleY, float scaleZ)
        {
            // Same scaling as the vector overload, taking the three components separately.
            return new Vector3(
                scaleX * settings.ScalingX,
                scaleY * settings.ScalingY,
                scaleZ * settings.ScalingZ);
        }

        /// <summary>
        /// Returns the matrix related to 
        /// </summary>
        /// <param name="scaleZ"></param>
        /// <returns></returns>
        public Matrix GetScaledWorld(bool scaleZ = true)
        {
            // With scaleZ false the Z axis keeps scale 1, so heights are not stretched by
            // ScalingZ.
            return Matrix.Scaling(new Vector3
                (settings.ScalingX,
                settings.ScalingY,
                (scaleZ) ? settings.ScalingZ : 1.0f));
        }

        /// <summary>
        /// Takes a snapshot of the current 3D window
        /// </summary>
        /// Usage: ScreenShot(@"C:\Temp\screenshot6.bmp");
        /// Supported formats: .bmp, .jpg, .png, .tga
        public void ScreenShot(string fileName)
        {
            // Saves to the file and returns nothing. An empty name copies the frame to the
            // clipboard instead.
            ScreenShot(false, fileName);
        }
        public Bitmap ScreenShot()
        {
            // Returns the frame as a bitmap without touching the clipboard.
            return ScreenShot(true, "");
        }

        public Bitmap ScreenShot(bool boForPrint, string fileName)
        {
            // Copies the current render target into a system-memory surface the size of the client
            // area, in the display's format, so it can be saved or read back.
            DisplayMode displayMode = device.DisplayMode;
            Bitmap b = null;
            try
            {
                // Retreive the render target and store the image data locally
                Surface surface = device.GetRenderTarget(0);

                Surface surface2 = device.CreateOffscreenPlainSurface(
                    ClientRectangle.Width, ClientRectangle.Height,
                    displayMode.Format, Pool.SystemMemory);

                device.GetRenderTargetData(surface, surface2);


                // With a file name, the format comes from the extension. The match is
                // case-sensitive, and any other extension saves nothing.
                if (!(fileName == string.Empty))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                    switch (fileInfo.Extension)
                    {
                        case ".bmp": SurfaceLoader.Save(fileName, ImageFileFormat.Bmp, surface2); break;
                        case ".jpg": SurfaceLoader.Save(fileName, ImageFileFormat.Jpg, surface2); break;
                        case ".png": SurfaceLoader.Save(fileName, ImageFileFormat.Png, surface2); break;
                        case ".tga": SurfaceLoader.Save(fileName, ImageFileFormat.Tga, surface2); break;
                    }
                }
                else
                {
                    // Save data to memory stream
                    b = new System.Drawing.Bitmap(SurfaceLoader.SaveToStream(ImageFileFormat.Bmp, surface2));
                    // Without a file name the frame is read back as a BMP stream. It goes to the
                    // clipboard unless it is meant for printing.
                    if (!boForPrint)
                    {
                        System.Windows.Forms.Clipboard.SetImage(b);
                    }
                }
                surface2.Dispose();

                // The camera position is set up again after the capture.
                SetUpCameraPosition();
                // A bitmap is returned only for printing. All other paths return null.
                return boForPrint ? b : null;
            }
            catch
            {
                // Failures are reported at verbose level and the method returns null.
                ErrorManager.Instance.HandleError(global::SmartFrame.App.Properties.Resources.StringScreenShotError, SwitchLevel.Verbose);
            }

            return null;
        }

        #endregion
    }
}
