/*
 * Draws the per-sensor overlays, the background grid, crash-barrier and radar-barrier lines,
 * background-image marker aids and the legends for a Direct3D scene, as one part of the drive-view
 * control. RenderSensorBeams walks the sensor settings by index, and for each valid sensor draws
 * beam visuals and a text label. Beam-on-plane textures live in a dictionary keyed by sensor index
 * that is shared with worker tasks, so both the render path and UpdateBeamOnPlane lock on it.
 * UpdateGridRendering must run before RenderGrid, because it sizes and fills the vertex buffers
 * and computes the tile counts and offsets that RenderGrid reads. Legend textures and sprites are
 * rebuilt by the Setup/Update methods and only drawn by the Render methods.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TargetDraw.MDXControl.DXUtil;
using SmartFrame.Modules.View.TargetDraw.BackGroundImage;
using SmartFrame.Modules.View.TargetDraw.BeamVis;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl : DirectXBase, IWorldScreen, IViewProjection
    {
        /// <summary>
        /// Draws the beam image of one sensor as a textured quad on the ground plane, if the beam
        /// type has a loaded image and the sensor's beam is visible. A missing texture is requested
        /// in the background, and drawing is skipped until one is stored.
        /// </summary>
        private void ShowBeamOnPlane(SensorDrawingSettings sensorSettings, int iSensor)
        {
            if (settings.ShowBeamOnPlane && isSensorBeamVisible(iSensor) && sensorSettings.UsageType < SensorUsageTypes.Invalid && sensorSettings.SensorBeamType != SensorBeamTypes.NONE && loadedSensorBeamImages.ContainsKey(sensorSettings.SensorBeamType))
            {
                // TryEnter keeps the render thread from waiting on a worker that is building a
                // texture; while the lock is held elsewhere, this sensor's beam is left out for
                // this frame.
                if (Monitor.TryEnter(BeamOnPlaneTextures))
                {

                    try
                    {
                        // At most every 10 seconds, null placeholders are purged so that a texture
                        // whose creation never produced a result gets requested again on a later
                        // frame.
                        if (ThreadUtils.TimeoutOccured(lastTextureNullCheck, 10000))
                        {
                            if (BeamOnPlaneTextures.Values.Any(a => a == null))
                            {
                                // remove null-Entries from dictionary.
                                foreach (int key in BeamOnPlaneTextures.Where(a => a.Value == null).Select(b => b.Key).ToList())
                                {
                                    BeamOnPlaneTextures.Remove(key);
                                }
                                lastTextureNullCheck = Environment.TickCount;
                            }
                        }

                        // A null entry is stored before the task starts, so ContainsKey stays true
                        // and later frames do not queue the same sensor again. Resetting
                        // lastTextureNullCheck delays the purge above, which would otherwise
                        // remove this fresh placeholder.
                        if (!BeamOnPlaneTextures.ContainsKey(iSensor))
                        {
                            BeamOnPlaneTextures[iSensor] = null;
                            lastTextureNullCheck = Environment.TickCount;
                            Task.Run(() =>
                            {
                                UpdateBeamOnPlane(iSensor, 0.2f, true);
                            });
                        }

                        // Covers both a pending placeholder and an entry removed by a failed
                        // texture creation.
                        if (!BeamOnPlaneTextures.ContainsKey(iSensor) || null == BeamOnPlaneTextures[iSensor])
                        {
                            return;
                        }

                        // Texture stage 0 is cleared before the vertex format and transforms
                        // change, so no stale texture is bound while the state is rebuilt.
                        device.SetTexture(0, null);
                        device.VertexFormat = CustomVertex.PositionTextured.Format;
                        Matrix m1 = Matrix.Identity;
                        // The rotation is the sensor's aligned X-offset angle in radians plus the
                        // image's correction angle, converted from degrees; a CorrectionAngle of
                        // 90 adds π/2.
                        Matrix m2 = Matrix.RotationZ((float)(sensorPositions[iSensor].XOffsetAngleRadWithAlignment + loadedSensorBeamImages[sensorSettings.SensorBeamType].CorrectionAngle * Math.PI / 180));
                        // The quad is moved to the sensor's X/Y and lifted to z = 0.01 so it sits
                        // just off the z = 0 plane.
                        Matrix m3 = Matrix.Translation(new Vector3(sensorPositions[iSensor].Position.X, sensorPositions[iSensor].Position.Y, 0.01f));
                        // With Direct3D's row-vector order this rotates first, then translates to
                        // the sensor, then applies the view's X/Y scaling to the result.
                        device.Transform.World = m1 * m2 * m3 * Matrix.Scaling(new Vector3(settings.ScalingX, settings.ScalingY, 1f));

                        device.SetSamplerState(0, SamplerStageStates.MinFilter, (int)TextureFilter.Linear);
                        device.SetSamplerState(0, SamplerStageStates.MagFilter, (int)TextureFilter.Linear);
                        // Clamp addressing stops the beam image from repeating or bleeding in at
                        // the quad edges.
                        device.SetSamplerState(0, SamplerStageStates.AddressU, (int)TextureAddress.Clamp);
                        device.SetSamplerState(0, SamplerStageStates.AddressV, (int)TextureAddress.Clamp);
                        device.SetTexture(0, BeamOnPlaneTextures[iSensor]);
                        // Standard alpha blending lets the transparent parts of the beam image
                        // show the scene below.
                        device.RenderState.AlphaBlendEnable = true;
                        device.RenderState.SourceBlend = Blend.SourceAlpha;
                        device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                        device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
                        device.RenderState.Lighting = false;
                        // The first seven sensors may each have their own vertex buffer in the
                        // image's table; any other index, or a null table slot, falls back to the
                        // shared alignment buffer.
                        if (iSensor < 7 && null != loadedSensorBeamImages[sensorSettings.SensorBeamType].BOPVertexBufferTable[iSensor])
                        {
                            device.SetStreamSource(0, loadedSensorBeamImages[sensorSettings.SensorBeamType].BOPVertexBufferTable[iSensor], 0);
                        }
                        else
                        {
                            device.SetStreamSource(0, loadedSensorBeamImages[sensorSettings.SensorBeamType].ImageAlignmentVertexBufferBOP, 0);
                        }
                        // Two triangles in a strip form the four-vertex quad.
                        device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                        // The sampler states and texture are reset after the draw so that later
                        // draws don't inherit linear filtering, clamping or this texture.
                        device.SetSamplerState(0, SamplerStageStates.MinFilter, 0);
                        device.SetSamplerState(0, SamplerStageStates.MagFilter, 0);
                        device.SetSamplerState(0, SamplerStageStates.AddressU, 0);
                        device.SetSamplerState(0, SamplerStageStates.AddressV, 0);
                        device.SetTexture(0, null);
                    }
                    finally
                    {
                        Monitor.Exit(BeamOnPlaneTextures);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the sensor number and/or name as screen text next to the sensor, offset by
        /// ShowSensorNumberOffset in world units.
        /// </summary>
        protected virtual void ShowBeamData(SensorDrawingSettings sensorSettings, int iSensor)
        {
            // simple text output
            if (!sensorSettings.ShowSensorNumber && !sensorSettings.ShowSensorName)
            {
                return;
            }

            Microsoft.DirectX.Direct3D.Font f = getFont(sensorSettings.SensorNumberSettings.NumberFont);
            if (null == f)
            {
                // Without a font there is nothing to draw with, so the label is skipped.
                return;
            }
            Matrix m1 = Matrix.Identity;
            Vector3 pos = new Vector3(sensorPositions[iSensor].Position.X + sensorSettings.ShowSensorNumberOffset.X, sensorPositions[iSensor].Position.Y + sensorSettings.ShowSensorNumberOffset.Y, sensorPositions[iSensor].Position.Z);

            m1 *= Matrix.Translation(pos);
            device.Transform.World = m1;

            Vector3 v1 = new Vector3(0.0f, 0.0f, 0.0f);
            // The label's world position, with the view scaling applied, is projected to screen
            // pixels; X/Y give the text origin and Z the depth in the viewport range.
            v1.Project(device.Viewport, Projection, View, Matrix.Translation(ScaleTranslation(pos)));

            // no text output from behind
            if (v1.Z > 1.0f)
            {
                return;
            }
            // Prefix "S", sensor 3 and name "Front" give "S3 Front"; with only the number shown
            // the text is "S3 " with a trailing space.
            string LbId = (sensorSettings.ShowSensorNumber ? sensorSettings.SensorNumberSettings.NumberPrefix + iSensor.ToString() : "") + " " + (sensorSettings.ShowSensorName ? sensorPositions[iSensor].SensorName : "");
            f.DrawText(null, LbId, new Point((int)v1.X, (int)v1.Y), sensorSettings.SensorNumberSettings.NumberColor);
        }

        /// <summary>
        /// Per frame, rebuilds the beam setup if flagged, then draws the beam visuals and labels of
        /// every sensor that has a valid position.
        /// </summary>
        private void RenderSensorBeams()
        {
            if (resetSensorBeamRendering)
            {
                SetUpSensorBeamRendering();
            }
            // iSensor counts every settings entry, invalid ones too, so the index keeps matching
            // the entry's position in SensorDrawing and sensorPositions.
            int iSensor = 0;

            foreach (SensorDrawingSettings data in settings.SensorDrawing)
            {
                if (isValidSensorPosition(iSensor))
                {
                    // Beam visuals depend on the global switch, but labels are drawn for each
                    // valid sensor either way.
                    if (settings.ShowSensorBeams)
                    {
                        ShowSymbolicBeam(iSensor);
                        ShowBeam3DDiagramm(data, iSensor);
                        ShowBeamOnPlane(data, iSensor);
                    }
                    ShowBeamData(data, iSensor);
                }
                iSensor++;
            }
        }

        /// <summary>
        /// Replaces a sensor's beam-on-plane texture with one built from the given image, under the
        /// same lock the render path uses.
        /// </summary>
        private void UpdateBeamOnPlane(int sensorId, System.Drawing.Image img)
        {
            if (null == device)
            {
                return;
            }

            Bitmap bmpCopy = null;
            lock (BeamOnPlaneTextures)
		    {
                try
                {
                    if (BeamOnPlaneTextures.ContainsKey(sensorId))
                    {
                        // An existing texture is disposed only if it is non-null and not already
                        // disposed; a null placeholder is skipped.
                        if (!(BeamOnPlaneTextures[sensorId]?.Disposed ?? true))
                        {
                            BeamOnPlaneTextures[sensorId]?.Dispose();
                        }
                    }
                
                    // A null image leaves a null entry, which the render path treats as "nothing
                    // to draw" and the periodic purge later removes.
                    if (null == img)
                    {
                        BeamOnPlaneTextures[sensorId] = null;
                        return;
                    }
                    // The texture is made from a copy of the image, and the copy is always
                    // disposed in finally; the caller keeps ownership of img.
                    bmpCopy = new Bitmap(img);
                    Texture texture = bmpCopy != null ? new Texture(device, bmpCopy, Usage.None, Pool.Managed) : null;
                    BeamOnPlaneTextures[sensorId] = texture;
                }
                catch
                {
                    // On any failure the entry is removed, not left null, so the next frame queues
                    // a new texture request for this sensor.
                    BeamOnPlaneTextures.Remove(sensorId);
                }
                finally 
                {
                    bmpCopy?.Dispose();
                }
            }
            return;
        }

        /// <summary>
        /// Draws red marker aids while the background-image resolution dialog is open, chosen by
        /// the dialog's marker mode.
        /// </summary>
        private void RenderBGIHelpLines()
        {
            if (null == bgiDlg)
            {
                return;
            }

            Color helpLinesColor = Color.Red;
            Vector3 worldPosA;
            Vector3 worldPosB;
            // The dialog returns both marker positions in world units for the current X/Y scaling,
            // plus the current mode; modes other than the two below draw nothing.
            switch (bgiDlg.GetMarkerPos(out worldPosA, out worldPosB, settings.ScalingX, settings.ScalingY))
            {
                // While marker B is being chosen, only marker A is shown, as a cross.
                case ResolutionByMarkersDlg.MarkerModes.ChooseMarkerB:
                    DrawCross(new PointF(worldPosA.X, worldPosA.Y), 5.0f, 1, helpLinesColor);
                    break;
                // While the distance is set, both markers get a cross and a line joins them.
                case ResolutionByMarkersDlg.MarkerModes.SetDistance:
                    DrawCross(new PointF(worldPosB.X, worldPosB.Y), 5.0f, 1, helpLinesColor);
                    Matrix WorldViewProjection = Matrix.Identity * View * Projection;
                    Vector3[] LinePoints = { worldPosA, worldPosB };
                    Line3D.Width = 1f;
                    // Drawing errors are swallowed so the aid cannot stop the frame, and End
                    // always runs to close the line batch.
                    try
                    {
                        Line3D.Begin();
                        CheckAndDrawLines(LinePoints, WorldViewProjection, helpLinesColor);
                    }
                    catch { }
                    finally
                    {
                        Line3D.End();
                    }
                    DrawCross(new PointF(worldPosA.X, worldPosA.Y), 5.0f, 1, helpLinesColor);
                    break;
            }
        }

        /// <summary>
        /// Draws an X of two diagonals centered on a point on the z = 0 plane, using an identity
        /// world. For (10,20) with size 5 the diagonals run from (7.5,17.5) to (12.5,22.5) and from
        /// (7.5,22.5) to (12.5,17.5).
        /// </summary>
        protected void DrawCross(PointF pointF, float crossSize, int crossLineThickness, Color crossColor)
        {
            Matrix WorldViewProjection = Matrix.Identity * View * Projection;
            Vector3[] crossA = new Vector3[2];
            Vector3[] crossB = new Vector3[2];
            crossA[0] = new Vector3(pointF.X - crossSize / 2.0f, pointF.Y - crossSize / 2.0f, 0f);
            crossA[1] = new Vector3(pointF.X + crossSize / 2.0f, pointF.Y + crossSize / 2.0f, 0f);
            crossB[0] = new Vector3(pointF.X - crossSize / 2.0f, pointF.Y + crossSize / 2.0f, 0f);
            crossB[1] = new Vector3(pointF.X + crossSize / 2.0f, pointF.Y - crossSize / 2.0f, 0f);
            Line3D.Width = crossLineThickness;
            try
            {
                Line3D.Begin();
                CheckAndDrawLines(crossA, WorldViewProjection, crossColor);
                CheckAndDrawLines(crossB, WorldViewProjection, crossColor);
            }
            catch { }
            finally
            {
                Line3D.End();
            }
        }

        /// <summary>
        /// Prepares the grid vertex data for the current view. It maps the four screen corners to
        /// world space, sizes the buffers for the grid type, refills vertices when
        /// resetGridRendering is set, and for the Cartesian grid computes how many tiles cover the
        /// view and where they start.
        /// </summary>
        private void UpdateGridRendering()
        {
            if (!settings.ShowGrid || null == device)
            {
                return;
            }

            Vector3 posLU = ScreenToWorld(0, 0);
            Vector3 posLD = ScreenToWorld(0, Height);
            Vector3 posRD = ScreenToWorld(Width, Height);
            Vector3 posRU = ScreenToWorld(Width, 0);

            if (settings.GridType == TargetDrawSettings.GridTypes.RadialDots
                || settings.GridType == TargetDrawSettings.GridTypes.RadialLines)
            {
                // The radius to cover is the largest absolute corner coordinate, so rings reach
                // past the visible edges from the world origin.
                float maxValue = new List<float>() { Math.Abs(posLU.X), Math.Abs(posLU.Y), Math.Abs(posRD.X), Math.Abs(posRD.Y) }.Max();
                if (settings.GridCellWidth > 0)
                {
                    if (settings.GridType == TargetDrawSettings.GridTypes.RadialDots)
                    {
                        // One dot per ring step: with maxValue 55 and cell width 10, the count is
                        // (int)5.5 * 2 = 10; a result of 0 becomes 1 so the buffer is never empty.
                        int numOfRings = (int)(maxValue / settings.GridCellWidth) * 2;
                        numOfRings = numOfRings == 0 ? 1 : numOfRings;
                        // The dot buffer is only reallocated when more dots are needed; a smaller
                        // count keeps the larger buffer.
                        if (null == radialGridVertexBuffer || null == radialGridVertices || numOfRings > radialGridVertices.Length)
                        {
                            radialGridVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), numOfRings, device, Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Managed);
                            radialGridVertices = new CustomVertex.PositionNormalColored[numOfRings];
                            resetGridRendering = true;
                        }
                    }
                    else
                    {
                        float circleDrawingStep = 1;
                        // A step of 1 vertex per degree gives 361 points from 0° to 360°
                        // inclusive, so the last point closes the circle.
                        int numOfPoints = (int)(360 * circleDrawingStep) + 1;
                        // Ring count uses the same formula as the dot count; each ring reuses the
                        // one unit circle, scaled in RenderGrid.
                        nrGridRings = (int)(maxValue / settings.GridCellWidth) * 2;
                        numOfPoints = numOfPoints == 0 ? 1 : numOfPoints;

                        if (null == radialGridVertexBuffer || null == radialGridVertices || numOfPoints != radialGridVertices.Length)
                        {
                            radialGridVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), numOfPoints, device, Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Managed);
                            radialGridVertices = new CustomVertex.PositionNormalColored[numOfPoints];
                            resetGridRendering = true;
                        }
                        // The unit circle is rewritten on every call, while color and normal are
                        // only set when resetGridRendering is true.
                        for (int i = 0; i < numOfPoints; i++)
                        {
                            double angle = (i / circleDrawingStep) * Math.PI / 180.0;
                            radialGridVertices[i].X = (float)Math.Cos(angle);
                            radialGridVertices[i].Y = (float)Math.Sin(angle);
                        }
                    }
                }
            }
            else if (null == gridVertexBuffer || null == gridVertices)
            {
                int count = baseGridCellCount * baseGridCellCount;
                count = count == 0 ? 1 : count;
                gridVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), count, device, Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Managed);
                gridVertices = new CustomVertex.PositionNormalColored[count];
                resetGridRendering = true;
            }

            if (resetGridRendering)
            {
                resetGridRendering = false;
                if (settings.GridType == TargetDrawSettings.GridTypes.Cartesian)
                {
                    for (int i = 0; i < gridVertices.Length; i++)
                    {
                        gridVertices[i].Color = settings.GridColor.ToArgb();
                        gridVertices[i].Normal = new Vector3(1.0f, 0.0f, 1.0f);
                    }
                    for (int j = 0; j < baseGridCellCount; j++)
                    {
                        for (int k = 0; k < baseGridCellCount; k++)
                        {
                            // Point (j,k) sits at j and k cell widths along X and Y, with the view
                            // scaling built into the vertex data.
                            gridVertices[j * baseGridCellCount + k].Position = new Vector3(j * settings.GridCellWidth * settings.ScalingX, k * settings.GridCellWidth * settings.ScalingY, 0.0f);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < radialGridVertices.Length; i++)
                    {
                        radialGridVertices[i].Color = settings.GridColor.ToArgb();
                        radialGridVertices[i].Normal = new Vector3(1.0f, 0.0f, 1.0f);
                    }
                    // draw dots
                    if (settings.GridType == TargetDrawSettings.GridTypes.RadialDots)
                    {
                        for (int i = 0; i < radialGridVertices.Length; i++)
                        {
                            // Dots are laid out along the positive X axis at multiples of the cell
                            // width; RenderGrid rotates this row around the origin to form the
                            // rings.
                            radialGridVertices[i].Position = new Vector3(i * settings.GridCellWidth, 0.0f, 0f);
                        }
                    }
                }
            }

            if (settings.GridType == TargetDrawSettings.GridTypes.RadialDots
                || settings.GridType == TargetDrawSettings.GridTypes.RadialLines)
            {
                // The vertex array is uploaded on every call, so the buffer also holds any
                // rewritten circle points.
                radialGridVertexBuffer.SetData(radialGridVertices, 0, 0);
            }
            else
            {
                gridVertexBuffer.SetData(gridVertices, 0, 0);

                // World extents between the top-left and bottom-right/top-right screen corners,
                // used to count how many tiles of GridCellWidth × baseGridCellCount fit.
                float diffUpDown = posLU.X - posRD.X;
                float diffLeftRight = posLU.Y - posRU.Y;
                // Two extra tiles cover partial tiles at both edges; with an extent of 95, cell
                // width 1 and 10 cells per tile, this gives 9 + 2 = 11.
                numberOfBaseGridsXDir = (int)(diffUpDown / (settings.GridCellWidth * baseGridCellCount)) + 2;
                numberOfBaseGridsYDir = (int)(diffLeftRight / (settings.GridCellWidth * baseGridCellCount)) + 2;
                // The cast truncates toward zero, so for a corner at -25 with tile size 10 the
                // offset is -2; the decrement below moves it to -3 so the first tile starts before
                // the visible edge.
                gridStartOffsetX = (int)(posRD.X / (settings.GridCellWidth * baseGridCellCount));
                if (posRD.X <= 0)
                {
                    gridStartOffsetX--; // handle not crosspoint rendering
                }
                // Same start-tile calculation along Y, here with the decrement tested on the
                // computed offset.
                gridStartOffsetY = (int)(posRD.Y / (settings.GridCellWidth * baseGridCellCount));
                if (gridStartOffsetY <= 0)
                {
                    gridStartOffsetY--; // handle not crosspoint rendering
                }
            }
        }

        /// <summary>
        /// Draws the grid prepared by UpdateGridRendering; it returns without drawing if the
        /// buffers for the current type are not there yet.
        /// </summary>
        private void RenderGrid()
        {
            if (!settings.ShowGrid || null == device)
            {
                return;
            }

            device.VertexFormat = CustomVertex.PositionNormalColored.Format;

            Matrix worldmat = Matrix.Identity;

            if (settings.GridType == TargetDrawSettings.GridTypes.RadialDots)
            {
                if (null == radialGridVertices || null == radialGridVertexBuffer)
                {
                    return;
                }

                // The row of dots is drawn 128 times, each copy rotated by a further 2π/128 (about
                // 2.8°) around the origin, which gives rings of dots.
                int steps = 128;
                for (int i = 0; i < steps; i++)
                {
                    worldmat = Matrix.Identity;
                    worldmat *= Matrix.RotationZ((float)(i * 2 * Math.PI / steps));

                    device.Transform.World = worldmat * GetScaledWorld();
                    device.SetStreamSource(0, radialGridVertexBuffer, 0);
                    device.DrawPrimitives(PrimitiveType.PointList, 0, radialGridVertices.Length);
                }
                return;
            }

            if (settings.GridType == TargetDrawSettings.GridTypes.RadialLines)
            {
                if (null == radialGridVertices || null == radialGridVertexBuffer)
                {
                    return;
                }

                // Ring i is the unit circle scaled to radius (i + 1) cell widths; a line strip
                // over 361 points draws 360 segments.
                for (int i = 0; i < nrGridRings; i++)
                {
                    worldmat = Matrix.Identity;
                    worldmat *= Matrix.Scaling((i + 1) * settings.GridCellWidth, (i + 1) * settings.GridCellWidth, 1.0f);
                    device.Transform.World = worldmat * GetScaledWorld();
                    device.SetStreamSource(0, radialGridVertexBuffer, 0);
                    device.DrawPrimitives(PrimitiveType.LineStrip, 0, radialGridVertices.Length - 1);
                }
                return;
            }

            if (null == gridVertices || null == gridVertexBuffer )
            {
                return;
            }
            // The start translation puts the first tile at the start offsets, in tile units, from
            // UpdateGridRendering.
            worldmat *= Matrix.Translation(ScaleTranslation(gridStartOffsetX * settings.GridCellWidth * baseGridCellCount,
                                                            gridStartOffsetY * settings.GridCellWidth * baseGridCellCount, 0f));

            for (int X = 0; X < numberOfBaseGridsXDir; X++)
            {
                for (int Y = 0; Y < numberOfBaseGridsYDir; Y++)
                {
                    device.Transform.World = worldmat;
                    device.SetStreamSource(0, gridVertexBuffer, 0);
                    device.DrawPrimitives(PrimitiveType.PointList, 0, gridVertices.Length);
                    // Translations accumulate: each inner step moves one tile along Y.
                    worldmat *= Matrix.Translation(ScaleTranslation(0, settings.GridCellWidth * baseGridCellCount, 0f));
                }
                // After a column, the matrix moves one tile along X and back along Y by the
                // column's full height, so the next column starts at the same Y.
                worldmat *= Matrix.Translation(ScaleTranslation(settings.GridCellWidth * baseGridCellCount, -numberOfBaseGridsYDir * settings.GridCellWidth * baseGridCellCount, 0f));
            }
        }

        /// <summary>
        /// Starts a new set of crash barriers for a sensor, by clearing its existing lines or
        /// adding an empty entry. The overload below adds barriers only to an existing entry, so
        /// this must be called first for each sensor.
        /// </summary>
        internal void SetUpCBRendering(int sensorNr)
        {
            if (cbLineDrawingList.ContainsKey(sensorNr))
            {
                cbLineDrawingList[sensorNr].CrashBarrierLines.Clear();
            }
            else
            {
                cbLineDrawingList.Add(sensorNr, new CrashBarrierDrawing());
            }
        }

        /// <summary>
        /// Adds one barrier to the sensor's drawing, or does nothing if no entry was set up for
        /// that sensor.
        /// </summary>
        internal void SetUpCBRendering(int sensorNr, int objectNr, float length, float xPos, float yPos, float curve, float tangentAngle, Color color, float width)
        {
            if (cbLineDrawingList.ContainsKey(sensorNr))
            {
                cbLineDrawingList[sensorNr].AddCB(objectNr, length, xPos, yPos, curve, tangentAngle, color, width);
            }
        }

        /// <summary>
        /// Draws every stored crash-barrier line of every sensor, with each barrier's own color and
        /// width.
        /// </summary>
        private void RenderCrashBarriers()
        {
            if (!settings.ShowCrashBarriers)
            {
                return;
            }

            if (null == cbLineDrawingList || cbLineDrawingList.Count == 0)
            {
                return;
            }

            foreach (CrashBarrierDrawing linePoints in cbLineDrawingList.Values)
            {
                for (int i = 0; i < linePoints.CrashBarrierLines.Count; i++)
                {
                    CrashBarrierDrawing.CrashBarrier oneCB = linePoints.CrashBarrierLines[i];
                    if (oneCB == null)
                    {
                        continue;
                    }
                    Matrix worldmat = GetScaledWorld();
                    // The barrier's rotation is in degrees and is converted to radians.
                    Matrix M1 = Matrix.RotationZ((float)(oneCB.RotationAngle * Math.PI / 180f));
                    Matrix M2 = Matrix.Translation(ScaleTranslation(oneCB.Translation));
                    // The view-projection is built from the scaled world before worldmat is
                    // reused, so the scaling applies on the device side while the barrier's
                    // rotation and translation are applied to the points themselves below.
                    Matrix WorldViewProjection = worldmat * View * Projection;
                    worldmat = M1 * M2;
                    Line3D.Width = oneCB.LineWidth;
                    try
                    {
                        Line3D.Begin();
                        // Points are transformed on the CPU into world positions; a drawing error
                        // for one barrier is swallowed and the loop goes on.
                        CheckAndDrawLines(Vector3.TransformCoordinate(oneCB.Points, worldmat), WorldViewProjection, oneCB.Color);
                    }
                    catch { }
                    finally
                    {
                        Line3D.End();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the object-class legend sprites and texts. BeginSetup is called whenever a
        /// legend renderer exists, but the legend is filled only when a device and settings exist
        /// and objects, class drawing and the legend are all enabled.
        /// </summary>
        public virtual void SetupLegendRendering()
        {
            if (null == legendRendering)
            {
                return;
            }
            legendRendering.BeginSetup();
            if(null != device)
            {
                if(null != settings)
                {
                    if(settings.ShowObjects)
                    {
                        if(settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled)
                        {
                            if(settings.ObjectClassDrawingSettings.ShowLegend)
                            {
                                legendRendering.SetupObjectClassLegend(
                                    settings,
                                    objectClassLegendSprites,
                                    objectClassLegendTexts,
                                    settings.BackgroundColor);
                            }
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Draws the legends enabled in settings; the beam legend is independent of the
        /// object-class switches.
        /// </summary>
        protected virtual void RenderLegends()
        {

            if (null == settings)
            {
                return;
            }
            if (settings.ShowObjects)
            {
                if (settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled)
                {
                    if (settings.ObjectClassDrawingSettings.ShowLegend)
                    {
                        RenderObjectClassLegend();
                    }
                }
            }
            if(settings.ShowSensorBeamsLegend)
            {
                RenderBeamOnPlaneLegend();
            }
        }
        
        /// <summary>
        /// Rebuilds the beam-on-plane legend texture from a freshly drawn bitmap and makes a new
        /// sprite for it. If drawing the bitmap yields null, the old texture and sprite stay in
        /// use.
        /// </summary>
        public void UpdateBeamOnPlaneLegend(BeamOnPlane.BeamOnPlaneDrawingSettings BoPSettings)
        {
            if (null == device)
            {
                return;
            }

            Bitmap legend = BeamOnPlane.DrawLegend(this, BoPSettings, DpiScalingToPixel);

            // update texture-image if everything worked fine.
            if (null != legend)
            {
                if (BeamOnPlaneLegendTexture != null && !BeamOnPlaneLegendTexture.Disposed)
                {
                    BeamOnPlaneLegendTexture.Dispose();
                    BeamOnPlaneLegendTexture = null;
                }
                BeamOnPlaneLegendTexture = new Texture(device, legend, Usage.None, Pool.Managed);
                if (BeamOnPlaneLegendSprite != null && !BeamOnPlaneLegendSprite.Disposed)
                {
                    BeamOnPlaneLegendSprite.OnLostDevice();
                    BeamOnPlaneLegendSprite.Dispose();
                }
                BeamOnPlaneLegendSprite = new Sprite(device);
            }
        }
        
        /// <summary>
        /// Draws the beam legend at its configured screen location, only while beams and
        /// beam-on-plane are both shown and the texture and sprite are usable.
        /// </summary>
        private void RenderBeamOnPlaneLegend()
        {
            if (!settings.ShowSensorBeams || !settings.ShowBeamOnPlane
                || null == BeamOnPlaneLegendTexture || null == BeamOnPlaneLegendSprite
                || BeamOnPlaneLegendTexture.Disposed || BeamOnPlaneLegendSprite.Disposed)
            {
                return;
            }

            Point pos = settings.BeamsLegendLocation;
            // The stored location is scaled from device-independent units to pixels; (100,50) at a
            // scale of 1.5 becomes (150,75) before the conversion to a drawing point.
            pos = PointCalc.getDrawingPoint(new System.Windows.Point(pos.X * DpiScalingToPixel, pos.Y * DpiScalingToPixel));

            BeamOnPlaneLegendSprite.Begin(SpriteFlags.None);

            // A white tint draws the legend texture with its own colors unchanged.
            BeamOnPlaneLegendSprite.Draw2D(BeamOnPlaneLegendTexture, new Point(0, 0), 0, pos, Color.White);
            
            BeamOnPlaneLegendSprite.End();
        }

        /// <summary>
        /// Draws the object-class legend, building it lazily when either the sprite or the text
        /// list is empty.
        /// </summary>
        private void RenderObjectClassLegend()
        {
            if (settings.ShowObjects && settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled && settings.ObjectClassDrawingSettings.ShowLegend)
            {
                if (objectClassLegendSprites.Count == 0 ||
                    objectClassLegendTexts.Count == 0)
                {
                    SetupLegendRendering();
                }
                if (null == legendRendering)
                {
                    return;
                }
                legendRendering.RenderLegend(objectClassLegendSprites, objectClassLegendTexts);
            }
        }

        /// <summary>
        /// Draws a line between each pair of sensors stored in lastRBLineSettings, where a key's X
        /// and Y are the two sensor indices and the value holds thickness and color.
        /// </summary>
        private void RenderRadarBarriers()
        {
            if (!settings.ShowRadarBarriers)
            {
                return;
            }

            if (lastRBLineSettings == null)
            {
                return;
            }
            if (sensorPositions == null || sensorPositions.Count == 0)
            {
                return;
            }

            Matrix worldmat = Matrix.Identity;
            // Sensor positions are used as world points with an identity world, so no view scaling
            // is applied here.
            Matrix WorldViewProjection = worldmat * View * Projection;

            foreach (Point p in lastRBLineSettings.Keys)
            {
                // Pairs that name a sensor index past the current position list are skipped.
                if (p.X < sensorPositions.Count && p.Y < sensorPositions.Count)
                {
                    Line3D.Width = lastRBLineSettings[p].Thickness;
                    Vector3[] LinePoints = { sensorPositions[p.X].Position, sensorPositions[p.Y].Position };
                    try
                    {
                        Line3D.Begin();
                        CheckAndDrawLines(LinePoints, WorldViewProjection, lastRBLineSettings[p].Color);
                    }
                    catch
                    {
                        // A drawing error ends the whole method, so the remaining pairs are not
                        // drawn this frame; finally still closes the line batch.
                        return;
                    }
                    finally
                    {
                        Line3D.End();
                    }
                }
            }
        }
    }
}
