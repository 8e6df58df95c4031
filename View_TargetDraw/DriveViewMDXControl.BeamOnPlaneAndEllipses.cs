/*
 * Prepares and draws two kinds of overlays for the DirectX drive view: beam-on-plane images with
 * their legend, and ellipses kept per sensor key. AdjustBOPSettings turns the configured
 * thresholds into drawing settings, and UpdateBeamOnPlane uses them to compute the image and
 * legend for one sensor. The ellipse methods build each ellipse from shared unit-circle data: a
 * 361-point border and a 1080-vertex triangle fan held in a single vertex buffer. RenderEllipses
 * then draws them per key under debugEllipsesLock, choosing keys by the debug-line and
 * project-objects settings. Arcs are stored as a start vertex and a vertex count in these shared
 * arrays, so the indexing rules in creation and drawing must stay matched.
 */
using GMap.NET.MapProviders;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.View.TargetDraw.BeamVis;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BeamOnPlaneDrawingSettings = SmartFrame.Modules.View.TargetDraw.BeamVis.BeamOnPlane.BeamOnPlaneDrawingSettings;
using SensorPosition = SmartFrame.Modules.View.TargetDraw.SensorPosition;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl : DirectXBase, IWorldScreen, IViewProjection
    {
        private static Vector3 verticalNormalVector = new Vector3(0, 0, 1); // parallel to z-Axis. 

        /// <summary>
        /// The threshold, name, color, thick-line and alpha lists are filled in step, so one index
        /// across them describes one level. If no thresholds come from the settings, four default
        /// levels are filled in.
        /// </summary>
        public virtual void AdjustBOPSettings(BeamOnPlaneDrawingSettings bopSettings, int sensorKey)
        {
            bopSettings.LegendTitle = string.IsNullOrWhiteSpace(Settings.SensorBeamDrawingSettings.LegendTitle) ? Properties.Resources.stringBeamOnPlaneLegendTitle : Settings.SensorBeamDrawingSettings.LegendTitle;
            bopSettings.ThresholdNames.Clear();
            bopSettings.Colors.Clear();
            bopSettings.ThickLine.Clear();
            bopSettings.AlphaPercent.Clear();
            bopSettings.Thresholds.Clear();

            if (Settings.SensorBeamDrawingSettings.Thresholds.Any())
            {
                List<App.Settings.Module.View.ThresholdDrawingSettings> thresholdSettings = Settings.SensorBeamDrawingSettings.Thresholds.OrderBy(o => o.ThresholdLevel).ToList();
                App.Settings.Module.View.ThresholdDrawingSettings highestLowLevel = null;
                foreach (var item in thresholdSettings)
                {
                    // Levels up to 10 are collapsed into one entry: only the highest of them is
                    // kept as highestLowLevel. For levels 2, 5, 10 and 20 only 10 and 20 reach the
                    // output.
                    if (item.ThresholdLevel <= 10)
                    {
                        // Because the levels are sorted, this test fails for an equal level or one
                        // at or below zero. Levels 5 and 5 make the first one kept and the second
                        // one added directly after it, and a level of -3 is added as its own
                        // entry.
                        if ((highestLowLevel?.ThresholdLevel ?? 0) < item.ThresholdLevel)
                        {
                            highestLowLevel = item;
                            continue;
                        }                            
                    }
                    // The kept low level is inserted once, just before the next level that is
                    // added to the output, so the output stays in ascending order.
                    if (highestLowLevel != null)
                    {
                        bopSettings.AddThreshold(highestLowLevel, Settings);
                        highestLowLevel = null;
                    }
                    bopSettings.AddThreshold(item, Settings);
                }
                // If no further level followed the kept level inside the loop, the kept level is
                // added here on its own.
                if (highestLowLevel != null)
                {
                    bopSettings.AddThreshold(highestLowLevel, Settings);
                }
            }

            if (!bopSettings.Thresholds.Any())
            { // no threshold, create default colors
                // Four default levels are used, each with a name, a byte color triple, a thin line
                // and an alpha percentage at the same index.
                bopSettings.Thresholds.Add(10);
                bopSettings.Thresholds.Add(20);
                bopSettings.Thresholds.Add(27);
                bopSettings.Thresholds.Add(33);

                
                bopSettings.ThresholdNames.Add("10 dBm");
                bopSettings.ThresholdNames.Add("20 dBm");
                bopSettings.ThresholdNames.Add("27 dBm");
                bopSettings.ThresholdNames.Add("33 dBm");

                bopSettings.Colors.Add(new byte[] { 255, 0, 0});
                bopSettings.Colors.Add(new byte[] { 0, 0, 255 });
                bopSettings.Colors.Add(new byte[] { 255, 255, 0 });
                bopSettings.Colors.Add(new byte[] { 0, 255, 0 });

                bopSettings.ThickLine.Add(false);
                bopSettings.ThickLine.Add(false);
                bopSettings.ThickLine.Add(false);
                bopSettings.ThickLine.Add(false);

                bopSettings.AlphaPercent.Add(25);
                bopSettings.AlphaPercent.Add(60);
                bopSettings.AlphaPercent.Add(60);
                bopSettings.AlphaPercent.Add(60);
            }

            bopSettings.Alpha = Settings.SensorBeamDrawingSettings.BeamAlpha;
            bopSettings.DrawContours = Settings.SensorBeamDrawingSettings.DrawContours;
            bopSettings.DrawMode = Settings.SensorBeamDrawingSettings.BeamOnPlaneDrawMode;
        }

        /// <summary>
        /// Rebuilds the legend from settings made with -1 as the sensor key, without computing any
        /// beam image.
        /// </summary>
        private void reinitBeamLegend()
        {
            BeamOnPlaneDrawingSettings settings = new BeamOnPlaneDrawingSettings();
            AdjustBOPSettings(settings, -1);
            UpdateBeamOnPlaneLegend(settings);
        }

        public void UpdateBeamOnPlane(int sensorNr, float metersPerPixel, bool forceUpdate)
        {
            // Nothing is done until the control has a window handle, and nothing is done when
            // beam-on-plane display is off unless the caller forces the update.
            if (!this.IsHandleCreated || (!Settings.ShowBeamOnPlane && !forceUpdate))
                return;
            if (!sensorPositions.ContainsKey(sensorNr))
                return;

            try
            {
                // The tick count is taken here, before any work, whether the update goes on to
                // succeed or not.
                lastTextureNullCheck = Environment.TickCount;
                if (forceUpdate)
                {
                    ForceRecalculateSensorBeam(sensorNr, true);
                }

                BeamOnPlaneDrawingSettings BOPDrawingSettings = new BeamOnPlaneDrawingSettings();


                AdjustBOPSettings(BOPDrawingSettings, sensorNr);
                // The legend is refreshed on every update, even when the image for this sensor
                // cannot be computed afterwards.
                UpdateBeamOnPlaneLegend(BOPDrawingSettings);


                SensorPosition sp = sensorPositions.ContainsKey(sensorNr) ? sensorPositions[sensorNr] : null;
                if (sp == null || !this.IsHandleCreated)
                    return;

                // The image depends on the sensor height, its elevation and roll angles, the
                // configured beam type and waveform, and the scale in meters per pixel.
                var beamOnPlaneImg = BeamOnPlane.CalcImage(sp.Position.Z, sp.ElevationAngleRad, sp.RollAngleRad, Settings.SensorDrawing[sensorNr].SensorBeamType, Settings.SensorDrawing[sensorNr].WaveFormIndex, metersPerPixel, BOPDrawingSettings);

                if (this.IsHandleCreated)
                {
                    UpdateBeamOnPlane(sensorNr, beamOnPlaneImg);
                    // The image is disposed right after it is handed over, so it is only valid for
                    // the duration of that call.
                    if (beamOnPlaneImg != null)
                        beamOnPlaneImg.Dispose();
                }

                if (this.IsHandleCreated)
                {
                    // The repaint is sent through Invoke, so Invalidate runs on the thread that
                    // owns the control.
                    this.Invoke((Action)delegate
                    {
                        this.Invalidate();
                    });
                }
            } catch
            {
                
            }
        }


        /// <summary>
        /// An ellipse is a unit circle stretched by Scaling, which holds the two radii with z = 1,
        /// then rotated by Rotation and moved to Translation. It can have an outline, a filling, or
        /// both.
        /// </summary>
        class Ellipse
        {
            public Vector3 Scaling;

            public Vector3 Translation;

            public float Rotation;

            /// <summary>
            /// These hold the track state and source passed in at creation; the drawing code shown
            /// here does not read them.
            /// </summary>
            public ushort e_track_state;
            public int e_source;
            public bool IsTarget;
            public int NrOfVertices = 1080; //360 * 3; // this refers to the filling only. for drawing the borders use a inc integer (360 for each degree) as unit circle. 
            public Color BorderColor;
            /// <summary>
            /// Border points lie on the unit circle, or on the arc with the center added at both
            /// ends; they are transformed to the world only when drawn.
            /// </summary>
            public Vector3[] LinePoints;
            public float BorderWidth;

            public int StartVertex; // this is mandantory for a status update, the filling and the border can be drawn independant. 

            public Color FillingColor;
            /// <summary>
            /// All filled ellipses share the same unit-circle array; its colors are overwritten
            /// each time one of them is drawn.
            /// </summary>
            public CustomVertex.PositionNormalColored[] FillingVertices;
        }
        /// <summary>
        /// Clears the ellipses of one sensor under the lock. For an unknown sensor it creates an
        /// empty list only when prepareForFilling is set, and otherwise does nothing.
        /// </summary>
        public void ResetEllipsesList(int sensorID, bool prepareForFilling)
        {
            lock (debugEllipsesLock)
            {
                if (!ellipsesToDraw.ContainsKey(sensorID))
                {
                    if (!prepareForFilling)
                        return;
                    ellipsesToDraw.Add(sensorID, new List<Ellipse>());
                }
                ellipsesToDraw[sensorID].Clear();
            }
        }
        public void CreateAndAddTargetEllipse(int sensorID, float f_x, float f_y, float f_Rx, System.Drawing.Color color)
        {
            try
            {
                if (!ellipsesToDraw.ContainsKey(sensorID))
                {
                    ellipsesToDraw.Add(sensorID, new List<Ellipse>());
                }

                // Gives a circle of radius f_Rx on both axes, with equal start and stop angles, so
                // it is drawn in full. Border width 0 means no outline, and the color becomes the
                // filling, with source -1 and track state 3.
                CreateAndAddEllipse(ellipsesToDraw[sensorID], f_x, f_y, f_Rx, f_Rx,
                                    0.0f, 0.0f, 0.0f, 0, 0, (uint)color.ToArgb(),-1,3);
                if (ellipsesToDraw[sensorID].Count > 0)
                    ellipsesToDraw[sensorID][ellipsesToDraw[sensorID].Count - 1].IsTarget = true;
            } catch
            {
                
            }
        }

        private void CreateAndAddEllipse(List<Ellipse> ellipsesList,
                                        float f_x, float f_y, float f_Rx, float f_Ry,
                                        float f_phi_rotate, float f_phi_start, float f_phi_stop,
                                        ushort u16_border_width, uint u32_border_ARGBcolor,
                                        uint u32_content_ARGBcolor,int e_source,ushort u16_track_state)
        {
            bool border_with_exclusionLines = true;
            // A border width above 990 marks an arc drawn without the lines to its center: 995
            // gives width 5 and an open arc.
            if (u16_border_width > 990)
            {
                border_with_exclusionLines = false;
                u16_border_width -= 990;
            }

            Ellipse newEllipse = new Ellipse();

            float angleDistance = Math.Abs(f_phi_stop - f_phi_start);

            // A span of nearly zero or nearly a full turn is drawn as the whole ellipse.
            bool fullLength = angleDistance < 0.001f || Math.Abs(angleDistance - Math_2_PI) < 0.001f;
            newEllipse.BorderColor = System.Drawing.Color.FromArgb((int)u32_border_ARGBcolor);
            newEllipse.FillingColor = System.Drawing.Color.FromArgb((int)u32_content_ARGBcolor);
            if (f_Rx < 0 ||f_Ry<0 || float.IsInfinity(f_Rx) || float.IsInfinity(f_Ry) || float.IsNaN(f_Rx) || float.IsNaN(f_Ry))
                return;
            newEllipse.Scaling = new Vector3(f_Rx, f_Ry, 1);
            newEllipse.Translation = new Vector3(f_x, f_y, 0);
            newEllipse.Rotation = f_phi_rotate;
            newEllipse.e_track_state = u16_track_state;
            newEllipse.e_source = e_source;
            if (!fullLength)
            {
                //one degree is now the resolution.
                //to be fitting we have to ensure some 360 degrees circle, maybe 0-720 is given. 
                //start at 0 
                while (f_phi_start < 0)
                    f_phi_start += Math_2_PI;
                // The stop angle is raised until it is at least the start angle, so the span is
                // never negative: a start of 350° and a stop of 10° become 350° and 370°.
                while (f_phi_stop < 0 || f_phi_stop < f_phi_start)
                    f_phi_stop += Math_2_PI;
                // Degrees are rounded to whole vertex indices. The border holds 361 points, so
                // points past 360 degrees wrap round to the start of the array.
                newEllipse.StartVertex = Convert.ToInt32(BaseAngle.Rad2Deg(f_phi_start)) % 360;
                // From 350° to 370°: StartVertex 350 and NrOfVertices 21, which are both ends plus
                // the 19 whole degrees between them. Convert.ToInt32 rounds to the nearest whole
                // number, and halves go to the even one.
                newEllipse.NrOfVertices = Convert.ToInt32(BaseAngle.Rad2Deg(f_phi_stop - f_phi_start)) + 1;
                if (newEllipse.NrOfVertices <= 0)
                    return;
                // A span that rounds to zero degrees is raised to two points, so the border still
                // has one segment and the filling gets one triangle.
                if (newEllipse.NrOfVertices == 1)
                    newEllipse.NrOfVertices++;
            }

            if (newEllipse.BorderColor.A > 0 && u16_border_width > 0)
            {
                if (unitCirlceBorder == null)
                    unitCirlceBorder = CreateUnitCircleBorder();

                if (!fullLength)
                {
                    if (border_with_exclusionLines)
                    {
                        // With the center at both ends the outline closes as a pie slice: 21 arc
                        // points give 23 points in all.
                        newEllipse.LinePoints = new Vector3[newEllipse.NrOfVertices + 2];
                        CopyBorderPoints(unitCirlceBorder, newEllipse.StartVertex, newEllipse.LinePoints, 1, newEllipse.NrOfVertices);
                        newEllipse.LinePoints[0] = new Vector3(0, 0, 0);
                        newEllipse.LinePoints[newEllipse.NrOfVertices + 1] = newEllipse.LinePoints[0];
                    }
                    else
                    {
                        newEllipse.LinePoints = new Vector3[newEllipse.NrOfVertices];
                        CopyBorderPoints(unitCirlceBorder, newEllipse.StartVertex, newEllipse.LinePoints, 0, newEllipse.NrOfVertices);
                    }

                }
                else
                {
                    // A full ellipse reuses the shared border array itself, which is never written
                    // here.
                    newEllipse.LinePoints = unitCirlceBorder;
                }
                newEllipse.BorderWidth = u16_border_width;
            }

            if (newEllipse.FillingColor.A > 0)
            {
                if (unitCircleFillingVertices == null)
                    unitCircleFillingVertices = CreateFilledUnitCircle();
                // The shared vertex buffer is created once, the first time a filled ellipse is
                // added while a device exists.
                if (device != null && unitCircleFillingVertices != null && unitCircleFillingVertexBuffer == null)
                {
                    // create ellipse array(s)
                    unitCircleFillingVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), unitCircleFillingVertices.Length, device, Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Managed);
                    unitCircleFillingVertexBuffer.SetData(unitCircleFillingVertices, 0, LockFlags.None);
                }

                newEllipse.FillingVertices = unitCircleFillingVertices;
                if (!fullLength)
                {
                    // Filling indices count three vertices per degree: StartVertex 350 and 21
                    // points become 1050 and 60, which is 20 triangles.
                    newEllipse.StartVertex *= 3;
                    newEllipse.NrOfVertices = (newEllipse.NrOfVertices - 1) * 3;
                }
            }

            lock (debugEllipsesLock)
            {
                ellipsesList.Add(newEllipse);
            }
        }

        /// <summary>
        /// Builds 360 triangles, one per degree, each from the point at i°, the center and the
        /// point at (i+1)°, all facing +z. The colors are left unset here because DrawEllipses sets
        /// them.
        /// </summary>
        private CustomVertex.PositionNormalColored[] CreateFilledUnitCircle()
        {
            float tstart = 0.0f;
            float tstop = 360.0f;
            float unitsPerDegree = 1;
            int nSegments = (int)((tstop - tstart) * unitsPerDegree);
            CustomVertex.PositionNormalColored[] cDrawingEllipsesVertices = new CustomVertex.PositionNormalColored[nSegments * 3];

            CustomVertex.PositionNormalColored middlePos = new CustomVertex.PositionNormalColored(0.0f, 0.0f, 0.0f, 0, 0, 1, 0);
            int idx = 0;
            for (int i = 0; i < nSegments; i++)
            {
                double theta = (tstart + i / unitsPerDegree) * Math.PI / 180;
                cDrawingEllipsesVertices[idx].X = (float)Math.Cos(theta);
                cDrawingEllipsesVertices[idx].Y = (float)Math.Sin(theta);
                cDrawingEllipsesVertices[idx++].Normal = new Vector3(0, 0, 1);
                cDrawingEllipsesVertices[idx++] = middlePos;
                theta = (tstart + (i + 1) / unitsPerDegree) * Math.PI / 180;
                cDrawingEllipsesVertices[idx].X = (float)Math.Cos(theta);
                cDrawingEllipsesVertices[idx].Y = (float)Math.Sin(theta);
                cDrawingEllipsesVertices[idx++].Normal = new Vector3(0, 0, 1);
            }
            return cDrawingEllipsesVertices;
        }

        /// <summary>
        /// Holds 361 points for 0° to 360°, so the last point repeats the first and a line drawn
        /// through all of them closes the circle.
        /// </summary>
        private Vector3[] CreateUnitCircleBorder()
        {
            float unitsPerDegree = 1.0f;
            int nSegments = (int)(360 * unitsPerDegree);
            Vector3[] cUnitCircleVertices = new Vector3[nSegments + 1];

            for (int i = 0; i < nSegments + 1; i++)
            {
                double theta = i / unitsPerDegree * Math.PI / 180;
                cUnitCircleVertices[i].X = (float)Math.Cos(theta);
                cUnitCircleVertices[i].Y = (float)Math.Sin(theta);
            }
            return cUnitCircleVertices;
        }

        private static void CopyBorderPoints(Vector3[] border, int startVertex, Vector3[] target, int targetIndex, int count)
        {
            // The period is 360 rather than 361, so wrapping skips the repeated closing point:
            // start 350 and count 21 read indices 350 to 359 and then 0 to 10.
            int period = border.Length - 1;
            for (int i = 0; i < count; i++)
                target[targetIndex + i] = border[(startVertex + i) % period];
        }


        #region Child Control to Display Image;

        private void RenderEllipses()
        {
            // Keys of 1000 and above are drawn only with ShowDebugLines, and keys below 1000 only
            // with ProjectObjects.
            if (!settings.ShowDebugLines && !settings.ProjectObjects)
                return;

            lock (debugEllipsesLock)
            {
                int nrDrawed = 0;
                foreach (int key in ellipsesToDraw.Keys)
                {
                    if (settings.ShowDebugLines && key >= 1000 ||
                        settings.ProjectObjects && key < 1000)
                    {
                        nrDrawed += DrawEllipses(ellipsesToDraw[key], key);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the number of ellipses drawn. While the shared filling buffer does not exist
        /// yet, nothing is drawn, outlines included.
        /// </summary>
        private int DrawEllipses(List<Ellipse> ellipsesToDraw, int key)
        {
            int drawAnything = 0;
            device.VertexFormat = CustomVertex.PositionNormalColored.Format;

            if (device == null)
                return 0;
            if (unitCircleFillingVertexBuffer == null)
                return 0;
            Matrix worldMat;
            foreach (Ellipse drawingEllipse in ellipsesToDraw)
            {
                try
                {
                    if (drawingEllipse.LinePoints == null && drawingEllipse.FillingVertices == null)
                        continue;

                    var scaler = 1.0f;

                    // Only target ellipses of sensors set to scale with zoom are scaled, and the
                    // zoom factor can only shrink them, never enlarge them.
                    if (drawingEllipse.IsTarget && settings.SensorDrawing.Count > key && settings.SensorDrawing[key].ScaleObjectsWithZoomFactor)
                    {
                        var zoomscaler = CalculateZoomScalingFactor(drawingEllipse.Translation);
                        if (zoomscaler < 1f)
                            scaler = zoomscaler;
                    }

                    //Applies the AxisScalings too!                        
                    worldMat = Matrix.Identity;
                    // Row vectors apply these in order: radii, rotation, position, then the global
                    // axis scaling, which also scales the position.
                    worldMat *= Matrix.Scaling(drawingEllipse.Scaling * scaler);
                    worldMat *= Matrix.RotationZ(drawingEllipse.Rotation);
                    worldMat *= Matrix.Translation(drawingEllipse.Translation);
                    worldMat *= Matrix.Scaling(new Vector3(settings.ScalingX, settings.ScalingY, settings.ScalingZ));
                    device.Transform.World = worldMat;


                    if (drawingEllipse.LinePoints != null)
                    {
                        Matrix viewProj = this.View * this.Projection;

                        try
                        {
                            Line3D.Width = drawingEllipse.BorderWidth;
                            Line3D.Begin();
                            // The border is transformed to world coordinates here and then drawn
                            // with the view and projection matrices. End runs in finally, so every
                            // Begin is paired with an End even when drawing throws.
                            CheckAndDrawLines(Vector3.TransformCoordinate(drawingEllipse.LinePoints, worldMat), viewProj, drawingEllipse.BorderColor);
                        }
                        catch
                        {
                            //damned you managed direct x
                        }
                        finally
                        {
                            Line3D.End();
                        }
                    }
                    if (drawingEllipse.FillingVertices != null)
                    {
                        // Because the array and buffer are shared, each ellipse rewrites every
                        // vertex color and uploads the whole array again before it is drawn.
                        for (int i = 0; i < unitCircleFillingVertices.Length; i++)
                        {
                            unitCircleFillingVertices[i].Color = drawingEllipse.FillingColor.ToArgb();
                        }
                        unitCircleFillingVertexBuffer.SetData(unitCircleFillingVertices, 0, LockFlags.None);

                        material.Diffuse = drawingEllipse.FillingColor;
                        material.Ambient = material.Diffuse;
                        device.Material = material;

                        device.SetStreamSource(0, unitCircleFillingVertexBuffer, 0);
                        device.RenderState.AlphaBlendEnable = true;
                        // An arc that passes 360° is drawn in two parts: StartVertex 1050 and
                        // NrOfVertices 60 give 30 vertices from 1050, then 30 from index 0.
                        int firstCount = Math.Min(drawingEllipse.NrOfVertices, unitCircleFillingVertices.Length - drawingEllipse.StartVertex);
                        device.DrawPrimitives(PrimitiveType.TriangleList, drawingEllipse.StartVertex, firstCount / 3);
                        if (drawingEllipse.NrOfVertices > firstCount)
                            device.DrawPrimitives(PrimitiveType.TriangleList, 0, (drawingEllipse.NrOfVertices - firstCount) / 3);
                        // Alpha blending is switched on only around the filling draw calls.
                        device.RenderState.AlphaBlendEnable = false;
                    }
                    drawAnything++;
                }
                catch
                {
                    //damn you!
                }
            }
            return drawAnything;
        }



        #endregion;

        private void bs()
        {
            SetUpBGImageRendering();
        }

        /// <summary>
        /// Camera move and turn requests; the diagonal values combine two straight moves.
        /// </summary>
        public enum CameraDirectionChange
        {
            Left,
            Right,
            Up,
            Down,
            LookDown,
            LookUp,
            TurnRight,
            TurnLeft,
            // Numpad moves of the traffic configurator.
            Diagonalup_Left,
            Diagonalup_Right,
            Diagonaldown_Left,
            Diagonaldown_Right
        }

        /// <summary>
        /// Handlers return the tooltip text for a target, or for a screen position and a value
        /// string.
        /// </summary>
        public delegate string TooltipTargetTextEventHandler(object sender, TargetToDraw targets);

        public delegate string TooltipTextEventHandler(object sender, int x, int y, string strValue);
    }
}
