/*
 * Routes keyboard and mouse input for the map control and draws line and text overlays on top of
 * the Direct3D scene. Each input handler offers its event to HMIControls first and stops there if
 * it is consumed. Otherwise key handling can go to an open wizard or pan the map, and mouse
 * handling can drag a line end. A drag starts when a mouse-down hits a mesh with a positive class
 * number, moves that mesh's translation in screen space through HandlePositionMouseMove, and ends
 * on mouse-up, raising LineEndClicked at each step. Owners register strings and lines per object
 * in stringsRaw and linesRaw; a line update sets resetLineDrawing, and the next frame rebuilds
 * linesToDraw grouped by width, adding arcs, arrowheads and stop bars, before Render draws them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.Modules.View.TargetDraw;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using SmartFrame.Util;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Generic.ControlProxies;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Inherited MDXControl for TMEMConfigurator, adding LineStrings
    /// </summary>
    public partial class MDXTMEMControl : DriveViewMDXControl, IDX3DRenderer, SmartFrame.Generic.Interfaces.DX3D.IControlDX3D, SmartFrame.WPF.Controls.IControlUpdateZOrder, IMDXRenderer, SmartFrame.WPF.Controls.IWizardPageMouseInfo
    {
        /// <summary>
        /// HMIControls gets the key first; when it reports the key as handled, the base handler
        /// never sees it.
        /// </summary>
        protected override void DriveViewMDXControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (HMIControls.HandleKeyPress(e))
                return;
            base.DriveViewMDXControl_KeyPress(sender, e);
        }

        protected override void DriveViewMDXControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (HMIControls.HandleKeyUp(e))
                return;
            base.DriveViewMDXControl_KeyUp(sender, e);
        }

        /// <summary>
        /// Keys pass through in a fixed order: HMIControls, then an open wizard's owner, then
        /// host-mode panning. The base handler still runs after panning, because only the first two
        /// stages return early.
        /// </summary>
        protected override void DriveViewMDXControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (HMIControls.HandleKeyDown(e))
                return;

            // Navigate in Menu 
            if (owningForm.Master.isAnyWizardOpen)
            {
                // The WinForms virtual key is converted to a WPF Key for the wizard. Any exception
                // is swallowed, so the key still goes on to panning and the base handler.
                try
                {
                    if (owningForm?.Master?.contextIW?.Owner?.HandleKeyDown(this, (System.Windows.Input.Key)System.Windows.Input.KeyInterop.KeyFromVirtualKey((int)e.KeyCode)) == true)
                        return;
                }
                catch
                {
                }
            }

            if (App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SmartFrame.App.Settings.Module.App.SFAppType.Host)
            {
                // At host app level, arrows and numpad 2/4/6/8 pan by 20 units. The first argument
                // carries the vertical shift and the second the horizontal one, the same swapped
                // order that MoveMap and HandleVirtualMouseMove use.
                switch ((int)e.KeyCode)
                {
                    case (int)Keys.Left:
                    case (int)Keys.NumPad4:
                        MoveControl(0, 20);
                        break;
                    case (int)Keys.Right:
                    case (int)Keys.NumPad6:
                        MoveControl(0, -20);
                        break;
                    case (int)Keys.Up:
                    case (int)Keys.NumPad8:
                        MoveControl(20, 0);
                        break;
                    case (int)Keys.Down:
                    case (int)Keys.NumPad2:
                        MoveControl(-20, 0);
                        break;
                    default:
                        break;
                }
            }

            base.DriveViewMDXControl_KeyDown(sender, e);
        }
        protected override void DriveViewMDXControl_MouseEnter(object sender, EventArgs e)
        {
            // Focus is taken before HMIControls can consume the event, so later key events reach
            // this control either way.
            this.Focus();

            if (HMIControls.HandleMouseEnter(e))
                return;

            base.DriveViewMDXControl_MouseEnter(sender, e);
        }

        internal void SetLocationMouseDown(Point location)
        {
            // Sets the reference point that the next MoveMap call measures its delta from.
            locationMouseDown = location;
        }


        /// <summary>
        /// Each call measures the delta from the last stored point and then stores the new point,
        /// so repeated calls give step-by-step deltas. For example, with a stored point of
        /// (100,100) and a mouse at (110,95), dx=10 and dy=-5, and the call passes (-5,10), or
        /// (5,-10) when inverted. The cursor is then shifted by (-10,+5), the opposite of the
        /// mouse's movement.
        /// </summary>
        internal void MoveMap(System.Drawing.Point mouseLocation, bool inverted)
        {
            float dx = mouseLocation.X - locationMouseDown.X;
            float dy = mouseLocation.Y - locationMouseDown.Y;
            locationMouseDown.X = (int)mouseLocation.X;
            locationMouseDown.Y = (int)mouseLocation.Y;

            HandlePositionMouseMove((inverted ? (-dy) : (dy)), (inverted ? (-dx) : (dx)));

            // move also the mouse
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(System.Windows.Forms.Cursor.Position.X - (int)dx,
                System.Windows.Forms.Cursor.Position.Y - (int)dy);

        }

        protected override void DriveViewMDXControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (HMIControls.HandleMouseMove(e))
                return;

            // The flag is false only while the base handler runs and is set back to true
            // afterwards, so anything that reads it during base processing sees false.
            doMouseHitMeshTest = false;
            base.DriveViewMDXControl_MouseMove(sender, e);
            doMouseHitMeshTest = true;
            // While a line end is being dragged, the cursor is left as it is. Otherwise it
            // switches to the resource cursor over any hit mesh and back to the default cursor
            // elsewhere.
            if (!lineEndCurrentlySelected)
            {
                if (DoMouseHitMeshTest(e) != null)
                {
                    CursorConverter cc = new CursorConverter();
                    Cursor = (Cursor)cc.ConvertFrom(App.Properties.Resources.hns);
                }
                else
                    Cursor = Cursors.Default;
            }
        }

        protected override void DriveViewMDXControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (HMIControls.HandleMouseDown(e))
                return;

            // A hit with a positive class number starts a line-end drag and raises the event with
            // isSelected true. A hit with class number zero or less is consumed without action;
            // only a miss reaches the base handler.
            TargetToDraw ttd = DoMouseHitMeshTest(e);
            if (ttd != null)
            {
                if (ttd.ObjectClassNumber > 0)
                {
                    locationMouseDown = e.Location;
                    mouseIsDown = true;
                    ttdLineEnd = ttd;
                    lineEndCurrentlySelected = true;
                    RaiseLineEndClickEvent(lineEndCurrentlySelected);
                }
            }
            else
                base.DriveViewMDXControl_MouseDown(sender, e);
        }

        protected override void DriveViewMDXControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (HMIControls.HandleMouseUp(e))
                return;
            // A right click opens the context menu and skips the base handler. Any other button
            // ends a drag, if one is active, and notifies listeners before the base handler runs.
            // ttdLineEnd keeps pointing at the last dragged mesh.
            if (e.Button == MouseButtons.Right)
            {
                this.MainContextMenu.IsOpen = true;
            }
            else
            {
                if (lineEndCurrentlySelected)
                {
                    lineEndCurrentlySelected = false;
                    RaiseLineEndClickEvent(lineEndCurrentlySelected);
                }
                base.DriveViewMDXControl_MouseUp(sender, e);
            }
        }
        protected override void DriveViewMDXControl_MouseHover(object sender, EventArgs e)
        {
            if (HMIControls.HandleMouseHover(e))
                return;

            base.DriveViewMDXControl_MouseHover(sender, e);
        }

        protected override void DriveViewMDXControl_MouseClick(object sender, MouseEventArgs e)
        {
            if (HMIControls.HandleMouseClick(e))
                return;

            base.DriveViewMDXControl_MouseClick(sender, e);
        }


        #region Virtual Mouse Handler
        /// <summary>
        /// Lets outside callers feed keys through the same overridden handlers, so HMIControls,
        /// wizard navigation and host panning apply to them as well.
        /// </summary>
        internal void MDXControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            DriveViewMDXControl_KeyPress(sender, e);
        }

        internal void MDXControl_KeyUp(object sender, KeyEventArgs e)
        {
            DriveViewMDXControl_KeyUp(sender, e);
        }

        internal void MDXControl_KeyDown(object sender, KeyEventArgs e)
        {
            DriveViewMDXControl_KeyDown(sender, e);
        }

        /// <summary>
        /// Only resets the reference point; unlike a real mouse-down it performs no hit test and
        /// selects nothing.
        /// </summary>
        internal void HandleVirtualMouseDown(Point Location)
        {
            locationMouseDown.X = Location.X;
            locationMouseDown.Y = Location.Y;
        }

        /// <summary>
        /// Works like MoveMap without inversion and without moving the cursor. Because it calls the
        /// override, it drags a selected line end instead of panning.
        /// </summary>
        internal void HandleVirtualMouseMove(Point Location)
        {
            float dx = Location.X - locationMouseDown.X;
            float dy = Location.Y - locationMouseDown.Y;
            locationMouseDown.X = (int)Location.X;
            locationMouseDown.Y = (int)Location.Y;

            HandlePositionMouseMove(dy, dx);
        }

        /// <summary>
        /// Calls the base implementation directly, so the map pans even while a line end is
        /// selected.
        /// </summary>
        internal void MoveControl(float deltaX, float deltaY)
        {
            base.HandlePositionMouseMove(deltaX, deltaY);
        }

        protected override void HandlePositionMouseMove(float deltaX, float deltaY)
        {
            // While dragging, the line end's translation is projected to the screen, shifted, and
            // unprojected. Both steps use the same viewport, projection, view and world matrices,
            // so with zero deltas the point comes back where it started. For example, deltaX=10
            // with ScalingX=2 moves it 5 pixels along the screen Y axis. Z is forced to 0 to keep
            // the end on the map plane.
            if (lineEndCurrentlySelected && ttdLineEnd != null)
            {
                Vector3 vector = this.ttdLineEnd.Translation;
                vector.Project(base.device.Viewport, base.Projection, base.View, Matrix.Translation(this.ttdLineEnd.Translation));
                vector.Y += deltaX / this.settings.ScalingX;
                vector.X += deltaY / this.settings.ScalingY;
                vector.Unproject(base.device.Viewport, base.Projection, base.View, Matrix.Translation(this.ttdLineEnd.Translation));
                this.ttdLineEnd.Translation = new Vector3(vector.X, vector.Y, 0);
                // Listeners are notified after each step, so they always see the updated position.
                RaiseLineEndClickEvent(lineEndCurrentlySelected);
            }
            else
                base.HandlePositionMouseMove(deltaX, deltaY);

        }
        #endregion

        public event EventHandler<LineEndMovedEventArgs> LineEndClicked;
        /// <summary>
        /// Sends the mesh's class number cast to LineTypes, its object and help numbers, its XY
        /// position, the selection state and the last stored mouse location. Each caller has
        /// ttdLineEnd set before calling.
        /// </summary>
        private void RaiseLineEndClickEvent(bool isSelected)
        {
            if (LineEndClicked != null)
                LineEndClicked(this, new LineEndMovedEventArgs((LineTypes)ttdLineEnd.ObjectClassNumber, ttdLineEnd.ObjectNumber, ttdLineEnd.HelpNumber,
                    new PointF(ttdLineEnd.Translation.X, ttdLineEnd.Translation.Y), isSelected, locationMouseDown));
        }

        /// <summary>
        /// Draws a tooltip on the map with position information
        /// </summary>
        /// <param name="X">Mouse X-Position on map</param>
        /// <param name="Y">Mouse Y-Position on map</param>
        protected override string getPositionToolTipText(float X, float Y)
        {
            // Each value is padded to 9 characters in metric mode and 6 otherwise, so the columns
            // stay aligned. For example, a 5-character value gets four leading spaces in metric
            // mode. The unit comes from distanceConverter, while the numbers are formatted by
            // distanceFineConverter.
            int minimumLength = (HMIUnitConverter.isMetricSystem) ? 9 : 6;
            return String.Format("{0} | {1} [{2}]",
                (HMIUnitConverter.distanceFineConverter.ConvertToString(X)).PadLeft(minimumLength),
              (HMIUnitConverter.distanceFineConverter.ConvertToString(Y)).PadLeft(minimumLength),
              HMIUnitConverter.distanceConverter.UnitText);
        }

        #region Rendering
        private void RendererDispose()
        {
            // The repaint timer is stopped first so that no repaint runs during teardown.
            // Afterwards stringsRaw, linesRaw and linesToDraw are null.
            deInitRepaintTimer();

            // Free Rendering Objects
            if (renderControls != null)
            {
                foreach (RenderControl renderControl in renderControls)
                    renderControl.Dispose();
                renderControls.Clear();
                renderControls = null;
            }
            lanesRenderer = null;
            polygonRenderer = null;
            tmibRenderer = null;
            triggerRenderer = null;
            sensorRenderer = null;
            statisticsRenderer = null;
            cameraRenderer = null;

            if (stringsRaw != null) stringsRaw.Clear();
            stringsRaw = null;
            if (linesRaw != null) linesRaw.Clear();
            linesRaw = null;

            if (DX3D_Drawables != null) DX3D_Drawables.Clear();
            DX3D_Drawables = null;
            if (DX3D_DisplayList != null) DX3D_DisplayList.Clear();
            DX3D_DisplayList = null;

            if (linesToDraw != null) linesToDraw.Clear();
            linesToDraw = null;

            disposeDX3dRenderer();
            BGRDispose();
            HMIDispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The paint time is recorded and the repaint timer restarted. A non-empty clip
            // rectangle is widened to the whole client area, so the base class repaints everything
            // rather than just the invalid region.
            LastPaintAt = Environment.TickCount;
            initRepaintTimer();
            if (!e.ClipRectangle.IsEmpty)
                base.OnPaint(new PaintEventArgs(e.Graphics,new Rectangle(0,0,this.Width,this.Height)));
            else
            base.OnPaint(e);
        }

        protected override void Render(VideoOverlayHelper videoOverlayHelper)
        {
            updateAuxRendering();

            // For normal frames, the antialiased line and the global font are created lazily on
            // the main device.
            if (videoOverlayHelper == null)
            {
                if (Line3D == null)
                {
                    Line3D = new Line(device);
                    Line3D.Antialias = true;
                }

                if (globalFont == null)
                    reinitGlobalFont();
            }

            Line oldLine = Line3D;

            // Overlay frames draw on videoOverlayDevice, so their own Line is swapped into Line3D,
            // which RenderLines uses.
            if (videoOverlayHelper != null)
            {
                if (videoOverlayLine == null)
                {
                    videoOverlayLine = new Line(videoOverlayDevice);
                    videoOverlayLine.Antialias = true;
                }
                Line3D = videoOverlayLine;
            }

            try
            {
                // On overlays, lines and strings are drawn before the base render and only when
                // the helper asks for them. On normal frames they are drawn after the base render,
                // so they sit on top of the map.
                if (videoOverlayHelper != null)
                {
                    if (videoOverlayHelper.RenderLanes)
                        RenderLines();

                    if (videoOverlayHelper.RenderStrings)
                        RenderStrings();
                }

                base.Render(videoOverlayHelper);

                if (videoOverlayHelper == null)
                {
                    RenderLines();
                    RenderStrings();
                }
            }
            catch
            {
            }
            finally
            {
                // Restored even after a swallowed exception, so the next normal frame draws with
                // the main-device line.
                Line3D = oldLine;
            }
        }

        protected override void RenderSecond()
        {
            // Objects are lit with a mid-grey diffuse and ambient material and no emission before
            // RenderDX3D draws them.
            SetUpLight();
            SetUpObjectRendering();

            material.Diffuse = Color.FromArgb(128, 128, 128);
            material.Ambient = material.Diffuse;
            material.Emissive = Color.Black;
            device.Material = material;

            RenderDX3D();
        }

        protected override void device_DeviceReset(object sender, EventArgs e)
        {
            // The base reset runs first. Then, under renderLock, the DX3D state is rebuilt and the
            // map images are set up again, unless the device is now null.
            base.device_DeviceReset(sender, e);
            lock (renderLock)
            {
                DX3D_OnDeviceReset();

                if (this.device == null)
                    return;

                // reInit MapImages
                SetUpMapImageRendering();
            }
        }

        /// <summary>
        /// Left empty so that this control shows no beam diagram from the base class.
        /// </summary>
        protected override void ShowBeam3DDiagramm(SensorDrawingSettings sensorSettings, int iSensor)
        {
        }

        #region Strings
        /// <summary>
        /// Strings are stored per owner object, and a new list replaces that owner's previous one.
        /// A null list removes the owner. The lock is shared with RenderStrings.
        /// </summary>
        public void UpdateStrings(object o, List<String2D> stringList)
        {
            lock (stringsRaw)
            {
                if (stringList == null)
                {
                    stringsRaw.Remove(o);
                    return;
                }
                stringsRaw[o] = stringList;
            }
        }
        private void RenderStrings()
        {
            lock (stringsRaw)
            {
                // The values are copied with ToList so the outer loop does not enumerate the
                // dictionary itself.
                foreach (List<String2D> stringList in stringsRaw.Values.ToList())
                    foreach (String2D stringToRender in stringList)
                    {
                        if (this.CheckIfStringShouldBeDrawn(stringToRender) == false)
                            continue;

                        Microsoft.DirectX.Direct3D.Font fnt = getFont(stringToRender.Font);
                        if (fnt == null)
                            continue;

                        Vector3 vecDist = new Vector3(stringToRender.StartPoint.X, stringToRender.StartPoint.Y, 0);
                        Matrix trans = Matrix.Identity;
                        trans *= Matrix.Translation(vecDist);
                        device.Transform.World = trans;

                        //Text drawout - project the actual position into the screen
                        Vector3 vecTarget = new Vector3(0, 0, 0);
                        // The origin is projected through a world translation to the scaled start
                        // point to get the screen pixel where the text is drawn.
                        vecTarget.Project(device.Viewport, Projection, View, Matrix.Translation(ScaleTranslation(vecDist)));

                        //Dont render future and hidden strings
                        if (vecTarget.Z >= 1)
                            continue;

                        // Passing null as the sprite draws the text directly, with the font's own
                        // state.
                        fnt.DrawText(null, stringToRender.Text, new Point((int)(vecTarget.X), (int)(vecTarget.Y)), stringToRender.Color);
                    }
            }
        }

        private bool CheckIfStringShouldBeDrawn(String2D stringToDraw)
        {
            // Text that is exactly empty is skipped; any other string then goes through the same
            // visibility switch that lines use.
            if (stringToDraw.Text == string.Empty) return false; // If there is no Text, we don't draw any string
            return CheckLineType(stringToDraw.LineType);
        }

        private bool CheckLineType(LineTypes lineType)
        {
            // Without settings, every string and line is hidden.
            if (settings == null)
                return false;

            switch (lineType)
            {
                case LineTypes.MeasLine:
                    return settings.ShowMeasLines;
                case LineTypes.RangeLine:
                    return settings.ShowRangeLines;
                case LineTypes.Loop:
                    return settings.ShowLoops;
                case LineTypes.Lane:
                    return settings.ShowLanes;
                case LineTypes.Sensor:
                    return settings.ShowSensors;
                case LineTypes.Polygon:
                    return settings.ShowPolygons;
                case LineTypes.StatisticsDisplay:
                    // Statistic rectangle lines need both the line flag and the rectangle flag to
                    // be set.
                    return settings.ShowStatisticRectLines && settings.ShowStatisticRects;
                case LineTypes.TriggerPoint:
                    return settings.ShowRelays;
                case LineTypes.Camera:
                    return settings.ShowCameras;
                case LineTypes.TriggerPointRanges:
                    return settings.ShowTriggerPointRanges;
                case LineTypes.ScaleDrawing:
                    return settings.ShowScaleDrawing;
                case LineTypes.TMIB:
                    return settings.ShowTMIBDrawing;
                default:
                    // Any type without a case is always shown.
                    return true;
            }
        }

        #endregion
        #region Lines
        public void UpdateLines(object o, List<Line2D> lineList)
        {
            // Same per-owner storage as UpdateStrings, but under the lock on linesRaw.
            lock (linesRaw)
            {
                if (lineList == null)
                {
                    linesRaw.Remove(o);
                    return;
                }
                linesRaw[o] = lineList; 
            }
            // Set outside the lock; the next RenderLines call rebuilds linesToDraw from linesRaw.
            resetLineDrawing = true;
        }
        private void RenderLines()
        {
            // The rebuild happens lazily in the render path, so several updates between frames
            // cause only one rebuild.
            if (resetLineDrawing == true)
                SetupLineDrawing();

            if (linesToDraw.Count == 0)
                return;

            RenderLines(linesToDraw);
        }

        /// <summary>
        /// Draws lines with the same widht in one pass
        /// </summary>
        /// <param name="linesToDraw"></param>
        private void RenderLines(Dictionary<float, List<LineToDraw>> linesToDraw)
        {
            // apply settings on map
            Matrix worldMatrix = GetScaledWorld(false);

            // World, view and projection are combined once per frame into a single matrix that
            // CheckAndDrawLines uses for every line.
            Matrix viewProjection = worldMatrix * View * Projection;

            // Line.Width applies to a whole Begin/End batch, which is why lines are grouped by
            // width. If a batch throws, End still runs, but the remaining widths are skipped for
            // this frame.
            foreach (var width in linesToDraw.Keys)
                try
                {
                    Line3D.Width = width;
                    Line3D.Begin();
                    foreach (LineToDraw lineData in linesToDraw[width])
                    {
                        CheckAndDrawLines(lineData.Points, viewProjection, lineData.ColorWrapper.Color);
                    }
                }
                catch { return; }
                finally
                {
                    Line3D.End();
                }
        }

        private void SetupLineDrawing()
        {
            // Cleared outside the lock; only reading linesRaw is protected.
            linesToDraw.Clear();

            lock (linesRaw)
            {
                foreach (List<Line2D> lineList in linesRaw.Values)
                {
                    // Each owner's list is copied before it is iterated.
                    var lineListTemp = new List<Line2D>(lineList);
                    foreach (Line2D line2D in lineListTemp)
                    {
                        //check, if line should be drawn. is the line even activated?
                        if (CheckLineType(line2D.LineType) == false)
                            continue;

                        List<LineToDraw> linesToDrawByWidth;
                        //get correct Lines List by line width
                        if (linesToDraw.ContainsKey(line2D.Width))
                            linesToDrawByWidth = linesToDraw[line2D.Width];
                        else
                        {
                            linesToDrawByWidth = new List<LineToDraw>();
                            linesToDraw.Add(line2D.Width, linesToDrawByWidth);
                        }

                        // add the line as-it-is
                        LineToDraw tempLine;
                        // An arc is built only when both ArcAngle and Radius are non-zero. For
                        // example, ArcAngle 90 with Radius 5 becomes a polyline, while ArcAngle 0
                        // keeps the line's own points.
                        if (line2D.ArcAngle != 0.0f && line2D.Radius != 0.0f)
                            tempLine = CreateArc(line2D);
                        else
                            tempLine = new LineToDraw(line2D);

                        tempLine.SensorID = line2D.SensorID;
                        linesToDrawByWidth.Add(tempLine);

                        LineToDraw lineLast = null;
                        // on lines which end lane recordin a lane ending symbol has to be drawn - maby line stops
                        switch (line2D.ArrowLineType)
                        {
                            case ArrowLineTypes.NoArrows:
                                break;
                            case ArrowLineTypes.EndOnlyArrow:
                                lineLast = CreateArrow(tempLine, true);
                                linesToDrawByWidth.Add(lineLast);
                                break;
                            case ArrowLineTypes.StartOnlyArrow:
                                lineLast = CreateArrow(tempLine, false);
                                linesToDrawByWidth.Add(lineLast);
                                break;
                            case ArrowLineTypes.BothEndArrows:
                                var arrowEnd = CreateArrow(tempLine, true);
                                linesToDrawByWidth.Add(arrowEnd);
                                var arrowStart = CreateArrow(tempLine, false);
                                linesToDrawByWidth.Add(arrowStart);
                                break;
                            case ArrowLineTypes.EndOnlyStop:
                                lineLast = CreateLineStop(tempLine, true);
                                linesToDrawByWidth.Add(lineLast);
                                break;
                            case ArrowLineTypes.BothEndStops:
                                lineLast = CreateLineStop(tempLine, true);
                                linesToDrawByWidth.Add(lineLast);
                                linesToDrawByWidth.Add(CreateLineStop(tempLine, false));
                                break;
                        }

                    }
                }
            }
            resetLineDrawing = false;
        }

        /// <summary>
        /// Builds a two-point bar through the chosen end, perpendicular to its last segment,
        /// extending 0.3 on each side. With fewer than two points, the bar stays two zero vectors.
        /// </summary>
        private LineToDraw CreateLineStop(LineToDraw lineToAddArrow, bool isAtEnd)
        {
            LineToDraw lineToDraw = new LineToDraw();

            lineToDraw.ColorWrapper = lineToAddArrow.ColorWrapper; //adopt color
            lineToDraw.Points = new Vector3[2];

            var lastEntry = lineToAddArrow.Points.Length - 1;
            var width = 0.3f;

            if (lineToAddArrow.Points.Length > 1)
            {
                float angle;
                float angleNormal;
                float cross;
                Vector3 point;
                Vector3 point2;

                if (isAtEnd)
                {
                    point = lineToAddArrow.Points[lastEntry];
                    point2 = lineToAddArrow.Points[lastEntry - 1];
                }
                else
                {
                    point = lineToAddArrow.Points[0];
                    point2 = lineToAddArrow.Points[1];
                }
                //Milestone 3 Path projection correction
                point.X += 0.000001f;
                point.Y += 0.000001f;
                // For a segment from (0,0) to (10,0), the slope is about 1e-7 and is raised to
                // 1e-6, which gives a normal slope of -1e6. Stepping one unit in X along the
                // normal gives the vector (1,-1e6); scaled to length 0.3 it is about (0,-0.3). The
                // bar then runs from about (10,-0.3) to (10,0.3).
                angle = ((point.Y) - (point2.Y)) / ((point.X) - (point2.X));
                if (Math.Abs(angle) < 0.000001f)
                    angle = 0.000001f;
                angleNormal = -1 / angle;
                cross = ((point.Y) - (angleNormal * (point.X)));
                Vector3 line1 = new Vector3(((point.X + 1)), angleNormal * ((point.X + 1)) + cross, 0);
                Vector3 line1Calc = Vector3.Subtract(line1, point);
                //Length of the vector must be exactly the width
                float factor = width / line1Calc.Length();
                line1Calc.Scale(factor);

                lineToDraw.Points[0] = new Vector3(point.X + line1Calc.X, point.Y + line1Calc.Y, 0);
                lineToDraw.Points[1] = new Vector3(point.X - line1Calc.X, point.Y - line1Calc.Y, 0);
            }

            lineToDraw.IgnoreForBirdViewCalculation = lineToAddArrow.IgnoreForBirdViewCalculation; //adopt calculation state
            return lineToDraw; 
        }
        /// <summary>
        /// Builds a V-shaped head with points corner, tip, corner. The sides are 1.25 long at 30
        /// degrees to the line, so the base centre lies cos30·1.25 ≈ 1.083 back from the tip, and
        /// each corner lies sin30·1.25 = 0.625 off the line.
        /// </summary>
        private LineToDraw CreateArrow(LineToDraw lineToAddArrow, bool isAtEnd)
        {
            LineToDraw lineToDraw = new LineToDraw();

            lineToDraw.ColorWrapper = lineToAddArrow.ColorWrapper; //adopt color
            lineToDraw.Points = new Vector3[3];

            var lastEntry = lineToAddArrow.Points.Length - 1;
            //Input Values for the Arrow
            var width = 1.25f;
            var aH = 30.0f;
            var bH = (float)Math.Sin((aH * Math.PI) / 180.0) * width;
            if (lineToAddArrow.Points.Length > 1)
            {
                float angle;
                float angleNormal;
                float cross;
                float normFactor;
                Vector3 dirVector;
                Vector3 line1Calc;
                Vector3 orthoVector;
                Vector3 point;
                Vector3 point2;
                float intersect;
                if (isAtEnd)
                {
                    point = lineToAddArrow.Points[lastEntry];
                    point2 = lineToAddArrow.Points[lastEntry - 1];
                }
                else
                {
                    point = lineToAddArrow.Points[0];
                    point2 = lineToAddArrow.Points[1];
                }
                //Milestone 3 Path projection correction
                point.X += 0.000001f;
                point.Y += 0.000001f;
                // dirVector points from the inner point toward the tip, so subtracting its scaled
                // copy moves back along the line to the base centre pointS.
                dirVector = new Vector3(((point.X) - (point2.X)),
                    ((point.Y) - (point2.Y)), 0);
                angle = ((point.Y) - (point2.Y)) / ((point.X) - (point2.X));
                if (Math.Abs(angle) < 0.000001f)
                    angle = 0.000001f;
                angleNormal = -1 / angle;
                //Vector (P-S)
                normFactor = (float)(width * Math.Cos((aH * Math.PI) / 180.0)) / dirVector.Length();
                // For an end arrow on (0,0)→(10,0), normFactor is 1.083/10, pointS is about
                // (8.917,0), and the corners come out at about (8.917,-0.625) and (8.917,0.625).
                orthoVector = Vector3.Scale(dirVector, normFactor);
                //P
                Vector3 pointS = new Vector3(((point.X) - (orthoVector.X)), ((point.Y) - (orthoVector.Y)), 0);
                cross = ((pointS.Y) - (angleNormal * (pointS.X)));
                Vector3 line1 = new Vector3(((pointS.X + 1)), angleNormal * ((pointS.X + 1)) + cross, 0);
                line1Calc = Vector3.Subtract(line1, pointS);
                //Length of the vector must be exactly the width
                intersect = bH / line1Calc.Length();
                line1Calc.Scale(intersect);

                lineToDraw.Points[0] = new Vector3(pointS.X + line1Calc.X, pointS.Y + line1Calc.Y, 0);
                lineToDraw.Points[1] = new Vector3(point.X, point.Y, 0);
                lineToDraw.Points[2] = new Vector3(pointS.X - line1Calc.X, pointS.Y - line1Calc.Y, 0);
            }

            lineToDraw.IgnoreForBirdViewCalculation = lineToAddArrow.IgnoreForBirdViewCalculation; //adopt calculation state
            return lineToDraw; 
        }
        /// <summary>
        /// StartPoint is the arc's centre. There is one point per whole degree from
        /// StartAngleOfArc, stepping down when ArcAngle is negative. For example, ArcAngle -45.5
        /// truncates to 45, which gives 47 points at StartAngleOfArc through StartAngleOfArc-46
        /// degrees.
        /// </summary>
        private LineToDraw CreateArc(Line2D line)
        {
            LineToDraw lineToDraw = new LineToDraw();

            //Calculate lenght of arc
            var angle = (int)Math.Abs(line.ArcAngle) + 2;

            lineToDraw.ColorWrapper = line.ColorWrapper; //adopt color
            lineToDraw.Points = new Vector3[angle];

            // The points come straight from the cosine and sine of each degree scaled by Radius.
            for (var i = 0; i < angle; i++)
            {
                if (line.ArcAngle < 0)
                {
                    lineToDraw.Points[i].X = (float)(line.StartPoint.X + line.Radius * Math.Cos((-i + line.StartAngleOfArc) * (Math.PI / 180)));
                    lineToDraw.Points[i].Y = (float)(line.StartPoint.Y + line.Radius * Math.Sin((-i + line.StartAngleOfArc) * (Math.PI / 180)));
                }
                else
                {
                    lineToDraw.Points[i].X = (float)(line.StartPoint.X + line.Radius * Math.Cos((i + line.StartAngleOfArc) * (Math.PI / 180)));
                    lineToDraw.Points[i].Y = (float)(line.StartPoint.Y + line.Radius * Math.Sin((i + line.StartAngleOfArc) * (Math.PI / 180)));
                }
            }

            return lineToDraw; 
        }
        #endregion
        #endregion
    }


}
