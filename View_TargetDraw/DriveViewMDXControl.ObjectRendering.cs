/*
 * Prepares and draws the 3D content for detected targets. SetUpObjectRendering loads file meshes
 * from an X folder beside the entry assembly and gives each active target a mesh. RenderObjects
 * then draws targets, the host vehicle, persistence tails, text labels and speed vectors, in that
 * order. Meshes are kept across frames in simpleMeshes, keyed by shape, and textures in
 * textureCache, keyed by full path. The render methods walk sensorPositions and look up the
 * matching SensorDrawing settings by the same sensor id.
 */
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic.Util;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Modules.View.TargetDraw.MDXControl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Font = Microsoft.DirectX.Direct3D.Font;
using Matrix = Microsoft.DirectX.Matrix;


namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl
    {
        /// <summary>
        /// Loads meshes and textures if necessary and if settings contain elements which need them.
        /// </summary>
        protected void SetUpObjectRendering()
        {
            // Mesh files are looked up in an X subfolder of the entry assembly's directory, not
            // the current working directory.
            string sXPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\X\\";

            // meshFilesDoNotExist latches: once any file is missing, the remaining file meshes are
            // not tried, here or on later calls while the flag stays set. Because the car is
            // checked first, a missing car.x means no file mesh loads at all.
            if (!meshFilesDoNotExist)
            {
                // A mesh is only reloaded when it was never loaded or has been disposed, so
                // repeated setup calls reuse loaded meshes.
                if (meshCar == null || meshCar.Disposed)
                {
                    if (File.Exists(sXPath + "car.x"))
                    {
                        LoadMesh(sXPath + "car.x", out meshCar, out mtrlCar, out meshCarBounds);

                        // adapt x-axis of mesh so that it corresponds to the length direction of the vehicle
                        Vector3 vTemp = meshCarBounds;
                        // The extents are rotated across axes (new X = old Z, new Y = old X, new Z
                        // = old Y). For example, bounds (1.8, 1.4, 4.5) become (4.5, 1.8, 1.4), so
                        // X holds the vehicle length.
                        meshCarBounds.X = vTemp.Z;
                        meshCarBounds.Z = vTemp.Y;
                        meshCarBounds.Y = vTemp.X;
                    }
                    else
                    {
                        meshFilesDoNotExist = true;
                    }
                }
            }

            if (!meshFilesDoNotExist)
            {
                if (meshBus == null || meshBus.Disposed)
                {
                    if (File.Exists(sXPath + "3dm-bus.x"))
                    {
                        LoadMesh(sXPath + "3dm-bus.x", out meshBus, out mtrlBus, out meshBusBounds);
                    }
                    else
                    {
                        meshFilesDoNotExist = true;
                    }
                }
            }

            if (!meshFilesDoNotExist)
            {
                if (meshPedestrian == null || meshPedestrian.Disposed)
                {
                    if (File.Exists(sXPath + "3dm-anita.x"))
                    {
                        LoadMesh(sXPath + "3dm-anita.x", out meshPedestrian, out mtrlPedestrian, out meshPedestrianBounds);
                    }
                    else
                    {
                        meshFilesDoNotExist = true;
                    }
                }
            }

            if (!meshFilesDoNotExist)
            {
                if (meshBike == null || meshBike.Disposed)
                {
                    if (File.Exists(sXPath + "3dm-bike.x"))
                    {
                        LoadMesh(sXPath + "3dm-bike.x", out meshBike, out mtrlBike, out meshBikeBounds);
                    }
                    else
                    {
                        meshFilesDoNotExist = true;
                    }
                }
            }

            if (!meshFilesDoNotExist)
            {
                if (meshPickup == null || meshPickup.Disposed)
                {
                    if (File.Exists(sXPath + "3dm-4by4.x"))
                    {
                        LoadMesh(sXPath + "3dm-4by4.x", out meshPickup, out mtrlPickup, out meshPickupBounds);
                    }
                    else
                    {
                        meshFilesDoNotExist = true;
                    }
                }
            }

            // Lists which shapes have a loaded file mesh. GetMesh uses this list to tell file-mesh
            // shapes apart from shapes that must fall back to a box.
            var meshesAvailable = new List<TargetToDraw.MeshShapes>();
            if (meshCar != null)
            {
                meshesAvailable.Add(TargetToDraw.MeshShapes.Car);
            }
            if (meshBus != null)
            {
                meshesAvailable.Add(TargetToDraw.MeshShapes.Bus);
            }
            if (meshPedestrian != null)
            {
                meshesAvailable.Add(TargetToDraw.MeshShapes.Pedestrian);
            }
            if (meshBike != null)
            {
                // One bike mesh serves both bikes and motorcycles.
                meshesAvailable.Add(TargetToDraw.MeshShapes.Bike);
                meshesAvailable.Add(TargetToDraw.MeshShapes.Motorcycle);
            }
            if (meshPickup != null)
            {
                // One four-by-four mesh serves pickups, vans, car trailers and SUVs.
                meshesAvailable.Add(TargetToDraw.MeshShapes.Pickup);
                meshesAvailable.Add(TargetToDraw.MeshShapes.Van);
                meshesAvailable.Add(TargetToDraw.MeshShapes.CarTrailer);
                meshesAvailable.Add(TargetToDraw.MeshShapes.SUV);
            }

            // load the correct mesh for each target according to its MeshShape
            foreach (int sensorId in sensorPositions.Keys)
            {
                SensorPosition sp = sensorPositions[sensorId];
                if (isActiveSensor(sensorId))
                {
                    // Either pending clear also resets the target map and the ellipse list for
                    // that sensor before any list is cleared.
                    if (sp.ClearTargetListWithNextRendering || sp.ClearPersistanceListsWithNextRendering)
                    {
                        ResetTargetMap(sensorId);
                        ResetEllipsesList(sensorId, false);
                    }
                    // A full target-list clear takes precedence, so the persistence-only clear is
                    // skipped in the same pass. Each flag is reset after it is applied, so a
                    // requested clear runs exactly once.
                    if (sp.ClearTargetListWithNextRendering)
                    {
                        sp.ClearTargetList();
                        sp.ClearTargetListWithNextRendering = false;
                    }
                    else if (sp.ClearPersistanceListsWithNextRendering)
                    {
                        sp.ClearPersistanceLists();
                        sp.ClearPersistanceListsWithNextRendering = false;
                    }
                }
                // Every target of every sensor gets its mesh here, whether or not the sensor is
                // active, but only targets with IsActive set.
                for (int i = 0; i < sp.TargetsToDraw.Count; i++)
                {
                    if (sp.TargetsToDraw[i].IsActive == true)
                    {
                        GetMesh(sp.TargetsToDraw[i], meshesAvailable);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached mesh for a shape and builds it when the cache has no entry, a null
        /// entry or a disposed one. Primitive sizes are chosen so that scaling by the target's
        /// dimensions gives the right size.
        /// </summary>
        private Mesh GetMesh(TargetToDraw.MeshShapes meshShape, List<TargetToDraw.MeshShapes> meshesAvailable)
        {
            if (!simpleMeshes.ContainsKey(meshShape) || simpleMeshes[meshShape] == null || simpleMeshes[meshShape].Disposed)
            {
                switch (meshShape)
                {
                    case TargetToDraw.MeshShapes.Box:
                        // Unit cube centred on the origin, so a scale of (length, width, height)
                        // gives the object's box.
                        simpleMeshes[meshShape] = Mesh.Box(device, 1, 1, 1);
                        break;
                    case TargetToDraw.MeshShapes.Sphere:
                        simpleMeshes[meshShape] = Mesh.Sphere(device, 0.5f, 32, 16);   // with radius 0.5 => diameter 1, so scale factor 1 when diameter wanted
                        break;
                    case TargetToDraw.MeshShapes.Ring:
                        // Torus with outer radius 0.5, so its outer diameter is 1, like the box
                        // and the sphere.
                        simpleMeshes[meshShape] = Mesh.Torus(device, 0.125f, 0.5f, 10, 10);
                        break;
                    case TargetToDraw.MeshShapes.Triangle:
                        // A torus with only 3 sides and 3 rings renders as a coarse triangular
                        // shape.
                        simpleMeshes[meshShape] = Mesh.Torus(device, 0.25f, 0.5f, 3, 3);
                        break;
                    case TargetToDraw.MeshShapes.Diamond:
                        // 4 sides and 4 rings give a square, diamond-like outline.
                        simpleMeshes[meshShape] = Mesh.Torus(device, 0.25f, 0.5f, 4, 4);
                        break;
                    default:
                        // A file-mesh shape with no loaded file mesh is stored as the shared Box
                        // mesh under its own key. The same Mesh instance then sits under two keys.
                        if ((meshesAvailable == null) || !meshesAvailable.Contains(meshShape))
                        {
                            simpleMeshes[meshShape] = GetMesh(TargetToDraw.MeshShapes.Box, meshesAvailable);
                        }
                        else
                        {
                            // For shapes that do have a loaded file mesh, null is returned and
                            // nothing is cached, so this branch is reached again on every call for
                            // that shape.
                            return null;
                        }
                        break;


                }
            }
            return simpleMeshes[meshShape];
        }

        /// <summary>
        /// If Parameter ttd is of the type of one of the subclasses of Target, the mesh of this target instance will be set according to its MeshShape.
        /// </summary>
        /// <param name="ttd"></param>
        /// <param name="meshesAvailable"></param>
        private void GetMesh(TargetToDraw ttd, List<TargetToDraw.MeshShapes> meshesAvailable)
        {
            // Sets the target's Mesh from its own MeshShape. File-mesh shapes end up with a null
            // Mesh, as described for the shape overload.
            ttd.Mesh = GetMesh(ttd.MeshShape, meshesAvailable);
        }

        private void LoadMesh(string file, out Mesh mesh, out ExtendedMaterial[] mtrl, out Vector3 meshBoundingBox)
        {
            // The managed pool keeps a system-memory copy of the mesh. The materials array comes
            // back through mtrl.
            mesh = Mesh.FromFile(file, MeshFlags.Managed, device, out mtrl);

            // Only the textures named by the materials are loaded. The materials themselves are
            // returned unchanged to the caller.
            for (int i = 0; i < mtrl.Length; i++)
            {
                if (!string.IsNullOrEmpty(mtrl[i].TextureFilename))
                {
                    // Texture names are resolved under X\textures beside the entry assembly.
                    string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\X\\textures\\" + mtrl[i].TextureFilename;

                    // The cache is keyed by full path, so meshes that share a texture file load it
                    // only once.
                    if (!textureCache.TryGetValue(path, out Texture tex))
                    {
                        // texture is not yet in the cache
                        if (File.Exists(path))
                        {
                            tex = TextureLoader.FromFile(device, path);
                            // Missing texture files are never cached, so the file check is
                            // repeated on each later mesh load that names them.
                            textureCache.Add(path, tex);
                        }
                        // else texture does not exist => do not add to cache
                    }
                }
            }

            // The returned vector is the mesh size along each axis, not its position.
            CalculateMeshBounds(mesh, out meshBoundingBox);
        }

        /// <summary>
        /// Returns the width, depth and height of the axis-aligned box around all vertices. The
        /// minimum and maximum start at opposite float extremes so that the first vertex sets both.
        /// </summary>
        public void CalculateMeshBounds(Mesh mesh, out Vector3 meshBoundingBox)
        {
            Vector3 tmpMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 tmpMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

            int numVertices = mesh.NumberVertices;
            // Only the position of each vertex is read, stepping by the full vertex size. This
            // depends on each vertex starting with its position.
            int stride = mesh.NumberBytesPerVertex;
            // The buffer is locked read-only and must be unlocked after the loop. An exception
            // while reading would leave it locked.
            GraphicsStream vertices = mesh.LockVertexBuffer(LockFlags.ReadOnly);

            for (int i = 0; i < numVertices; i++)
            {
                // The offset is computed in long so that i times stride cannot overflow int on
                // large meshes.
                vertices.Position = (long)i * stride;
                Vector3 pos = (Vector3)vertices.Read(typeof(Vector3));
                float x = pos.X;
                float y = pos.Y;
                float z = pos.Z;

                if (x < tmpMin.X) tmpMin.X = x;
                if (x > tmpMax.X) tmpMax.X = x;
                if (y < tmpMin.Y) tmpMin.Y = y;
                if (y > tmpMax.Y) tmpMax.Y = y;
                if (z < tmpMin.Z) tmpMin.Z = z;
                if (z > tmpMax.Z) tmpMax.Z = z;
            }
            mesh.UnlockVertexBuffer();
            // Example: x values ranging from -1 to 3 give an X extent of 4. With zero vertices,
            // the subtraction of the untouched extremes overflows to negative infinity on each
            // axis.
            meshBoundingBox = new Vector3(tmpMax.X - tmpMin.X, tmpMax.Y - tmpMin.Y, tmpMax.Z - tmpMin.Z);
        }

        /// <summary>
        /// The line drawer used for speed vectors and by the video overlay speed display.
        /// </summary>
        public Line Line3D { get; protected set; }

        /// <summary>
        /// Renders target representations including host vehicle (unless if VideoOverlayHelper is set) and optionally persistence list if available.
        /// </summary>
        /// <param name="videoOverlayHelper">the video overlay helper, or null when not drawing a video overlay</param>
        protected void RenderObjects(VideoOverlayHelper videoOverlayHelper)
        {
            // With objects hidden, nothing is drawn, including labels and speed vectors.
            if (!settings.ShowObjects) { return; }
            try
            {
                // Alpha blending is enabled and the texture stage cleared before the solid passes,
                // so colour alpha and untextured materials drive the look of targets, the host and
                // tails.
                device.VertexFormat = VertexFormats.Position | VertexFormats.Normal | VertexFormats.PointSize;

                device.RenderState.AlphaBlendEnable = true;
                device.SetTexture(0, null);

                // targets and their persistence list (tail)
                int PLECount = 0;
                // PLECount is filled here and then given to the tail pass, so targets must render
                // before tails.
                renderTargets(videoOverlayHelper, out PLECount);

                // host vehicle
                if (videoOverlayHelper == null)
                {
                    // The host vehicle is skipped in video overlay mode.
                    renderHostVehicle(settings.AutomotiveSettings.HostVehicleSettings);
                }

                // persistence list
                if (settings.ShowTail)
                {
                    renderPLE(videoOverlayHelper, PLECount);
                }

                // Blending is turned off before the text and line passes.
                device.RenderState.AlphaBlendEnable = false;

                // decorations
                renderDecorations(videoOverlayHelper);

                // speed vector
                if (videoOverlayHelper == null)
                {
                    renderSpeedVector();
                }

                // Resets the remembered colour and the emissive material to black so the next
                // frame does not inherit the last target's colour.
                lastDrawnObjectColor = System.Drawing.Color.Black;

                targetMaterial.Emissive = System.Drawing.Color.Black;

                device.Material = targetMaterial;

                if (videoOverlayHelper?.SpeedDisplaySettings?.Enabled == true)
                {
                    // The overlay speed display is drawn after renderDecorations has queued its
                    // items.
                    videoOverlaySpeedDisplay.Render(device, Line3D, videoOverlayHelper);
                }

            }
            catch { }
            finally
            {
                // Any exception in the passes is swallowed, and the finally block still turns
                // blending off so the device is not left blending.
                device.RenderState.AlphaBlendEnable = false;
            }
        }

        /// <summary>
        /// Draws the solid representation of each active target. PLECount is also set to the total
        /// number of tail elements over all drawn sensors.
        /// </summary>
        private void renderTargets(VideoOverlayHelper videoOverlayHelper, out int PLECount)
        {
            bool useObjectSpeedAngle = Settings.RotateObjectByVelocityVector;

            PLECount = 0;

            foreach (int sensorId in sensorPositions.Keys)
            {
                // The loop stops entirely, not just for this sensor, at the first id without
                // drawing settings. Any later keys in enumeration order are skipped as well.
                if (settings.SensorDrawing.Count <= sensorId) { break; }

                SensorDrawingSettings sd = settings.SensorDrawing[sensorId];

                // Targets are drawn here only when objects are not projected or an overlay is
                // active, and never for sensors using optimized drawing.
                if ((!settings.ProjectObjects) || (videoOverlayHelper != null))
                {
                    if (!sd.OptimizedDrawing)
                    {
                        SensorPosition sp = sensorPositions[sensorId];
                        // The sensor's mounting offset is converted from degrees to radians. It is
                        // used as the heading of motionless targets.
                        float xOffset = (float)(sp.XOffsetAngle * Math.PI / 180);

                        // An unknown filter id means no height filter, and the target's own colour
                        // is used.
                        HeightDrawingFilter drawingFilter = (settings.HeightColorFilter.ContainsKey(sd.HeightFilterID)) ? settings.HeightColorFilter[sd.HeightFilterID] : null;
                        for (int i = 0; i < sp.TargetsToDraw.Count; i++)
                        {
                            TargetToDraw sta = sp.TargetsToDraw[i];

                            // Tail elements are counted before the IsActive check, so inactive
                            // targets still add to PLECount.
                            PLECount += sta.PersistanceList.Count;

                            if (sta.IsActive == false) { continue; }

                            float zoomScalingFactor = (videoOverlayHelper != null) ? videoOverlayHelper.ObjectScalingFactor : CalculateZoomScalingFactor(sta.Translation);

                            // If speed-based heading is off, every target is drawn unrotated.
                            // Otherwise motionless targets take the sensor offset and moving ones
                            // take their own angle.
                            float angle = settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle ? (sta.isMotionless ? xOffset : sta.Angle(useObjectSpeedAngle)) : 0;

                            Vector3 objectSize = sta.Dimensions;
                            Vector3 translation = sta.Translation;
                            if (videoOverlayHelper != null)
                            {
                                objectSize.Scale(zoomScalingFactor);
                                // In overlay mode, size always follows the overlay scaling factor,
                                // and the object is lifted by the overlay's Z offset.
                                translation = new Vector3(sta.Translation.X, sta.Translation.Y, sta.Translation.Z + videoOverlayHelper.ObjectZPosOffset);
                            }
                            else
                            {
                                // Only shrinking is applied: a zoom factor of 1 or more leaves the
                                // size unchanged. Example: factor 0.5 turns a 4 x 2 x 1.5 object
                                // into 2 x 1 x 0.75 and places it at height 0.
                                if ((sd.ScaleObjectsWithZoomFactor) && (zoomScalingFactor < 1))
                                {
                                    objectSize.Scale(zoomScalingFactor);
                                    // ObjectSizeFactor is written only in this branch, so it keeps
                                    // its last value when no shrinking happens.
                                    sta.ObjectSizeFactor = zoomScalingFactor;
                                    translation = new Vector3(sta.Translation.X, sta.Translation.Y, 0);
                                }
                            }
                            // Colour comes from the height filter when there is one, otherwise
                            // from the target, with alpha taken from the sensor's AlphaValue.
                            RenderObject(ColorUtil.AdjustAlpha((int)sd.AlphaValue, drawingFilter?.GetColor(sta.Color, sta.Translation.Z, true) ?? sta.Color), translation, angle,
                                sta.MeshShape,
                                objectSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the host vehicle from its settings as a car mesh or a box. It is skipped when
        /// hidden or when any dimension is zero.
        /// </summary>
        private void renderHostVehicle(HostVehicleSettings hostVehicle)
        {
            if (!hostVehicle.ShowHostVehicle)
            {
                return;
            }

            if ((0 == hostVehicle.HostVehicleLength) || (0 == hostVehicle.HostVehicleWidth) || (0 == hostVehicle.HostVehicleHeight))
            {
                return;
            }


            // The host is shifted back by half its length so its front sits at the origin, and
            // lifted by half its height so it rests on the ground. Example: length 4.5 and height
            // 1.5 give centre (-2.25, 0, 0.75).
            Vector3 translation = new Vector3(-hostVehicle.HostVehicleLength / 2, 0, hostVehicle.HostVehicleHeight / 2);
            Vector3 objSize = new Vector3(hostVehicle.HostVehicleLength, hostVehicle.HostVehicleWidth, hostVehicle.HostVehicleHeight);

            // The car mesh is used only when the display style is FileMeshes and car materials
            // were loaded; otherwise a box is used.
            TargetToDraw.MeshShapes hostVehicleShape = (settings.TargetDisplayStyle == TargetDrawSettings.TargetDisplayStyles.FileMeshes && mtrlCar != null) ? TargetToDraw.MeshShapes.Car : TargetToDraw.MeshShapes.Box;
            if (!simpleMeshes.ContainsKey(hostVehicleShape))
            {
                // Fills the mesh cache when the chosen shape has no entry yet. For the car shape,
                // Car is passed as an available file mesh.
                GetMesh(new TargetToDraw(false), hostVehicleShape == TargetToDraw.MeshShapes.Car ? new List<TargetToDraw.MeshShapes>() { TargetToDraw.MeshShapes.Car } : null);
            }

            // The rotation of pi turns the host 180 degrees.
            RenderObject(settings.AutomotiveSettings.HostVehicleSettings.HostVehicleColor, translation, (float)Math.PI, hostVehicleShape,
                objSize);
        }


        /// <summary>
        /// Draws each target's persistence list (tail) with the same sensor gating as
        /// renderTargets. PLECount is the total element count gathered there.
        /// </summary>
        private void renderPLE(VideoOverlayHelper videoOverlayHelper, int PLECount)
        {
            bool useObjectSpeedAngle = Settings.RotateObjectByVelocityVector;


            foreach (int sensorId in sensorPositions.Keys)
            {
                // As in renderTargets, the first sensor id without drawing settings ends the whole
                // loop.
                if (settings.SensorDrawing.Count <= sensorId) { break; }

                SensorDrawingSettings sd = settings.SensorDrawing[sensorId];

                if ((!settings.ProjectObjects) || (videoOverlayHelper != null))
                {
                    if (!sd.OptimizedDrawing)
                    {
                        SensorPosition sp = sensorPositions[sensorId];
                        float xOffset = Convert.ToSingle(BaseAngle.Deg2Rad(sp.XOffsetAngle));

                        for (int i = 0; i < sp.TargetsToDraw.Count; i++)
                        {
                            TargetToDraw sta = sp.TargetsToDraw[i];

                            float zoomScalingFactor = (videoOverlayHelper != null) ? videoOverlayHelper.ObjectScalingFactor : CalculateZoomScalingFactor(sta.Translation);

                            // NaN marks "not computed yet". The heading is worked out at most once
                            // per target, and only if one of its elements still needs it.
                            float angle = float.NaN;

                            // The persistence list is limited and walked under
                            // persistenceListLock, so no other holder of that lock can change it
                            // during the pass.
                            lock (persistenceListLock)
                            {
                                CheckSetMaxPersistanceList(sta, PLECount);

                                for (int j = 0; j < sta.PersistanceList.Count; j++)
                                {
                                    TargetToDraw.PersistanceListElement ple = sta.PersistanceList[j];

                                    if (!ple.IsActive) { continue; }


                                    // An element without a stored angle takes the target's current
                                    // heading and keeps it. Tail elements therefore keep the
                                    // heading they had when first drawn.
                                    if (float.IsNaN(ple.Angle))
                                    {
                                        if (float.IsNaN(angle))
                                        {
                                            angle = settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle ? (sta.isMotionless ? xOffset : sta.Angle(useObjectSpeedAngle)) : 0;
                                        }
                                        ple.Angle = angle;
                                    }

                                    Vector3 tailObjSize = ple.Dimensions;
                                    Vector3 tailTranslation = ple.Translation;
                                    // Tail elements are first scaled by the sensor's TailZoom,
                                    // then shrunk by the zoom factor when it is below 1, which
                                    // also flattens them to height 0.
                                    tailObjSize.Scale(sd.TailSettings.TailZoom);
                                    if ((sd.ScaleObjectsWithZoomFactor) && (zoomScalingFactor < 1))
                                    {
                                        tailObjSize.Scale(zoomScalingFactor);
                                        tailTranslation = new Vector3(ple.Translation.X, ple.Translation.Y, 0);
                                    }
                                    // Opacity fades with the element's age. The NaN check keeps
                                    // the rotation defined even when the angle could not be set.
                                    RenderObject(ColorUtil.AdjustAlpha((int)ple.AgeOpacity, ple.Color), tailTranslation, float.IsNaN(ple.Angle)?0: ple.Angle,
                                        ple.MeshShape,
                                        tailObjSize);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws text labels (object number, ID, class, custom value and sensor number) next to
        /// each active target. It also queues overlay speed items. Unlike the solid passes, it does
        /// not check ProjectObjects or OptimizedDrawing.
        /// </summary>
        private void renderDecorations(VideoOverlayHelper videoOverlayHelper)
        {
            foreach (int sensorId in sensorPositions.Keys)
            {
                // As in the other passes, the first sensor id without drawing settings ends the
                // whole loop.
                if (settings.SensorDrawing.Count <= sensorId) { break; }

                SensorDrawingSettings sd = settings.SensorDrawing[sensorId];
                SensorPosition sp = sensorPositions[sensorId];

                for (int i = 0; i < sp.TargetsToDraw.Count; i++)
                {
                    TargetToDraw sta = sp.TargetsToDraw[i];

                    if (sta.IsActive == false) { continue; }


                    Matrix worldAndTranslation = Matrix.Identity;

                    float zoomScalingFactor = (videoOverlayHelper != null) ? videoOverlayHelper.ObjectScalingFactor : CalculateZoomScalingFactor(sta.Translation);

                    // Vertical label offset as a fraction of the target's Y dimension. It shrinks
                    // along with the object when zoom scaling applies.
                    float overlayZPosOffset = -0.75f;
                    if ((sd.ScaleObjectsWithZoomFactor) && (zoomScalingFactor < 1))
                    {
                        overlayZPosOffset *= zoomScalingFactor;
                    }

                    if ((videoOverlayHelper != null) && videoOverlayHelper.SpeedDisplaySettings.Enabled)
                    {
                        // Items are only queued here. RenderObjects draws them after this pass.
                        videoOverlaySpeedDisplay.AddItem(sta, device, videoOverlayHelper);
                    }


                    // draw object numbers (sensor specifically)
                    if ((sta.ObjectNumberDrawingSettings != null) && sta.ObjectNumberDrawingSettings.ShowNumber)
                    {
                        Font numberFont = getFont(sta.ObjectNumberDrawingSettings.NumberFont);

                        if (null != numberFont)
                        {
                            worldAndTranslation = Matrix.Identity;
                            worldAndTranslation *= Matrix.Translation(sta.Translation);
                            device.Transform.World = worldAndTranslation;

                            // Label anchor relative to the target, scaled by zoom. Project turns
                            // it into screen pixels using the viewport, the view and projection,
                            // and a translation to the scaled target position.
                            Vector3 numberVectorPos = new Vector3(2 * zoomScalingFactor, overlayZPosOffset * sta.Dimensions.Y, 1.7f * zoomScalingFactor);

                            numberVectorPos.Project(device.Viewport,
                                Projection,
                                View,
                                Matrix.Translation(ScaleTranslation(sta.Translation)));

                            // Labels are drawn only when the projected depth is below 1. Points at
                            // or beyond the far depth of the projection are skipped.
                            if (numberVectorPos.Z < 1)
                            {
                                numberFont.DrawText(null, sta.ObjectNumberDrawingSettings.NumberPrefix + sta.ObjectNumber, new System.Drawing.Point((int)numberVectorPos.X, (int)numberVectorPos.Y), sta.ObjectNumberDrawingSettings.NumberColor);
                            }
                        }
                    }

                    // draw ObjectID overlay
                    if ((sta.ObjectIDDrawingSettings != null) && sta.ObjectIDDrawingSettings.ShowNumber)
                    {
                        Font objIDOverlayFont = getFont(sta.ObjectIDDrawingSettings.NumberFont);

                        if (null != objIDOverlayFont)
                        {
                            worldAndTranslation = Matrix.Identity;
                            worldAndTranslation *= Matrix.Translation(sta.Translation);
                            device.Transform.World = worldAndTranslation;


                            // When the object number is also shown, the ID label is moved twice as
                            // far down so the two labels do not overlap.
                            float vectorPosOffsetFactor = ((sta.ObjectNumberDrawingSettings != null) && sta.ObjectNumberDrawingSettings.ShowNumber) ? 2 : 1;
                            Vector3 idVectorPos = new Vector3(2 * zoomScalingFactor, vectorPosOffsetFactor * overlayZPosOffset * sta.Dimensions.Y, 1.7f * zoomScalingFactor);

                            idVectorPos.Project(device.Viewport,
                                Projection,
                                View,
                                Matrix.Translation(ScaleTranslation(sta.Translation)));

                            if (idVectorPos.Z < 1)
                            {
                                objIDOverlayFont.DrawText(null, sta.ObjectIDDrawingSettings.NumberPrefix + sta.ObjectID, new System.Drawing.Point((int)idVectorPos.X, (int)idVectorPos.Y), sta.ObjectIDDrawingSettings.NumberColor);
                            }
                        }
                    }

                    // draw ObjectClass overlay
                    if ((sta.ObjectClassNumberDrawingSettings != null) && sta.ObjectClassNumberDrawingSettings.ShowNumber)
                    {
                        Font objClassOverlayFont = getFont(sta.ObjectClassNumberDrawingSettings.NumberFont);

                        if (null != objClassOverlayFont)
                        {
                            worldAndTranslation = Matrix.Identity;
                            worldAndTranslation *= Matrix.Translation(sta.Translation);
                            device.Transform.World = worldAndTranslation;

                            // The class label uses a smaller anchor offset than the number and ID
                            // labels, so it sits closer to the object.
                            Vector3 classVectorPos = new Vector3(0.5f * zoomScalingFactor, overlayZPosOffset * sta.Dimensions.Y, 0.7f * zoomScalingFactor);

                            classVectorPos.Project(device.Viewport,
                                Projection,
                                View,
                                Matrix.Translation(ScaleTranslation(sta.Translation)));

                            if (classVectorPos.Z < 1)
                            {
                                objClassOverlayFont.DrawText(null, sta.ObjectClassNumberDrawingSettings.NumberPrefix + sta.ObjectClassNumber, new System.Drawing.Point((int)classVectorPos.X, (int)classVectorPos.Y), sta.ObjectClassNumberDrawingSettings.NumberColor);
                            }
                        }
                    }



                    // Custom value labels are drawn only without a video overlay.
                    if ((videoOverlayHelper == null))
                    {
                        // draw custom object number overlay
                        if ((sta.CustomNumberDrawingSettings != null) && sta.CustomNumberDrawingSettings.ShowNumber)
                        {
                            Font customObjOverlayFont = getFont(sta.CustomNumberDrawingSettings.NumberFont);

                            if (null != customObjOverlayFont)
                            {
                                worldAndTranslation = Matrix.Identity;
                                worldAndTranslation *= Matrix.Translation(sta.Translation);
                                device.Transform.World = worldAndTranslation;


                                // Doubles the offset when the class label is shown, for the same
                                // overlap reason as the ID label.
                                float vectorPosOffsetFactor = ((sta.ObjectClassNumberDrawingSettings != null) && sta.ObjectClassNumberDrawingSettings.ShowNumber) ? 2 : 1;
                                Vector3 idVectorPos = new Vector3(0.7f * zoomScalingFactor, vectorPosOffsetFactor * overlayZPosOffset * sta.Dimensions.Y, 1f * zoomScalingFactor);

                                idVectorPos.Project(device.Viewport,
                                    Projection,
                                    View,
                                    Matrix.Translation(ScaleTranslation(sta.Translation)));

                                if (idVectorPos.Z < 1)
                                {
                                    customObjOverlayFont.DrawText(null, sta.CustomNumberDrawingSettings.NumberPrefix + sta.CustomNumberValueString, new System.Drawing.Point((int)idVectorPos.X, (int)idVectorPos.Y), sta.CustomNumberDrawingSettings.NumberColor);
                                }
                            }
                        }
                    }

                    // draw sensor number
                    if ((sta.SensorNumberDrawingSettings != null) && sta.SensorNumberDrawingSettings.ShowNumber)
                    {
                        Font sensorNumberOverlayFont = getFont(sta.SensorNumberDrawingSettings.NumberFont);

                        if (null != sensorNumberOverlayFont)
                        {
                            worldAndTranslation = Matrix.Identity;
                            worldAndTranslation *= Matrix.Translation(sta.Translation);
                            device.Transform.World = worldAndTranslation;

                            // Negative X and Z offsets place the sensor number on the opposite
                            // side of the target from the other labels.
                            Vector3 numberVectorPos = new Vector3(-1 * zoomScalingFactor, overlayZPosOffset * sta.Dimensions.Y, -0.7f * zoomScalingFactor);

                            numberVectorPos.Project(device.Viewport,
                                Projection,
                                View,
                                Matrix.Translation(ScaleTranslation(sta.Translation)));

                            if (numberVectorPos.Z < 1)
                            {
                                sensorNumberOverlayFont.DrawText(null, sta.SensorNumberDrawingSettings.NumberPrefix + sta.SensorNumber, new System.Drawing.Point((int)numberVectorPos.X, (int)numberVectorPos.Y), sta.SensorNumberDrawingSettings.NumberColor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line for each active target that has ShowSpeedVector set, from its position to
        /// its position plus its speed vector. Begin and End bracket all lines, and End is called
        /// in finally so the line drawer is always closed.
        /// </summary>
        private void renderSpeedVector()
        {
            Line3D.Width = 1f;
            try
            {
                Line3D.Begin();
                
                foreach (int sensorId in sensorPositions.Keys)
                {
                    if (settings.SensorDrawing.Count <= sensorId) { break; }

                    SensorDrawingSettings sd = settings.SensorDrawing[sensorId];
                    // Optimized drawing and global projection both flatten the vector's start
                    // point onto the floorplan.
                    bool projectToFloorplan = settings.ProjectObjects || sd.OptimizedDrawing;

                    SensorPosition sp = sensorPositions[sensorId];
                    // Failures are swallowed per sensor and per target, so one bad target does not
                    // stop the other vectors.
                    try
                    {


                        //color filter
                        HeightDrawingFilter drawingFilter = (settings.HeightColorFilter.ContainsKey(sd.HeightFilterID)) ? settings.HeightColorFilter[sd.HeightFilterID] : null;
                        for (int i = 0; i < sp.TargetsToDraw.Count; i++)
                        {
                            TargetToDraw sta = sp.TargetsToDraw[i];

                            if (!sta.IsActive || !sta.ShowSpeedVector) { continue; }
                            try
                            {
                                Vector3 translation = sta.Translation;
                                if (projectToFloorplan)
                                {
                                    translation = new Vector3(translation.X, translation.Y, 0);    // project object to floorplan
                                }

                                Matrix worldAndTranslation = Matrix.Identity;


                                // With an identity world matrix, this is simply View times
                                // Projection. It is taken before the translation is applied.
                                Matrix viewProj = worldAndTranslation * View * Projection;

                                // no zoom-dependent size since the vector length is the actual speed
                                worldAndTranslation *= Matrix.Translation(ScaleTranslation(translation));

                                // TransformCoordinate with a pure translation adds the offset, so
                                // the line runs from the scaled position to the scaled position
                                // plus the scaled speed vector.
                                Vector3[] vertexArray = new Vector3[] {Vector3.TransformCoordinate(new Vector3(0,0,0),worldAndTranslation),
                                                                Vector3.TransformCoordinate(ScaleTranslation(sta.SpeedVector),worldAndTranslation)};



                                // The colour follows the same height filter and alpha rule as the
                                // target body, so the vector matches its object.
                                CheckAndDrawLines(vertexArray, viewProj, ColorUtil.AdjustAlpha((int)sd.AlphaValue, drawingFilter?.GetColor(sta.Color, sta.Translation.Z, true) ?? sta.Color));

                            }
                            catch
                            { }
                        }

                    }
                    catch { }
                }
            }
            catch
            { }
            finally
            {
                // End always pairs with the Begin above, even when drawing fails part-way.
                Line3D.End();
            }
        }
    }
}
