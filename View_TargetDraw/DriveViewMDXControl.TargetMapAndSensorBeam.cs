/*
 * Draws sensor targets and sensor beams into a Direct3D scene. RenderObject picks a loaded mesh by
 * target shape, or a generic primitive when no mesh fits, then builds a world matrix and draws
 * each mesh subset with an adjusted material. For the optimized path, AddTargetToMap collects
 * targets per sensor into a TargetMap: six vertices per target, forming two triangles, in a vertex
 * array that doubles when full. RenderOptimizedObjects and RenderTargetMap upload changed arrays
 * and draw them, and RecalculateTargets resets a sensor's map and re-adds its active targets after
 * the sensor pose moves. SetUpSensorBeamRendering rebuilds a five-vertex buffer for each active
 * sensor, and ForceRecalculateSensorBeam drops cached beam-on-plane textures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Basic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using tt = SmartFrame.Modules.View.TargetDraw.TargetToDraw;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl : DirectXBase, IWorldScreen, IViewProjection
    {
        #region Render objects

        /// <summary>
        /// Renders a free drawing object
        /// </summary>
        /// <param name="color"></param>
        /// <param name="translation"></param>
        /// <param name="angle"></param>
        /// <param name="meshShape"></param>
        private void RenderObject(Color color, Vector3 translation, float angle, TargetToDraw.MeshShapes meshShape,
            Vector3 dimensions)
        {
            // Each branch starts from identity and multiplies scaling, then rotations, then
            // translation; with Direct3D's row-vector matrices the mesh is scaled first and moved
            // last.
            Matrix world = Matrix.Identity;
            // Pickup, Van, SUV and CarTrailer share one mesh, used only when its materials are
            // loaded; otherwise these shapes fall through the later checks to the generic mesh
            // branch.
            if ((meshShape == tt.MeshShapes.Pickup || meshShape == tt.MeshShapes.Van || meshShape == tt.MeshShapes.SUV ||
                 meshShape == tt.MeshShapes.CarTrailer) && mtrlPickup != null)
            {
                // Uniform 0.03 scale; the caller's dimensions are not used in this branch.
                world *= Matrix.Scaling(0.03f, 0.03f, 0.03f);
                // The mesh is turned a quarter turn about X, then by the heading angle plus a
                // quarter turn about Z; angle is in radians.
                world *= Matrix.RotationX(Convert.ToSingle(Math.PI / 2.0));
                world *= Matrix.RotationZ(angle + Convert.ToSingle(Math.PI / 2.0));
                Vector3 calcTranslation = translation;
                // Height is forced to zero regardless of translation.Z, and ScaleTranslation is
                // not applied here, unlike in the Car and generic branches.
                calcTranslation.Z = 0;
                world *= Matrix.Translation(calcTranslation);
                // Set once before the loop because every subset of the mesh shares this transform.
                device.Transform.World = world;
                for (int i = 0; i < mtrlPickup.Length; i++)
                {
                    var mtrl = mtrlPickup[i].Material3D;
                    // Each diffuse channel is scaled down to 7 percent, e.g. R = 200 becomes
                    // (int)(200 * 0.07) = 14, while alpha is kept.
                    float MultiplicationFactor = 0.07f;
                    if (mtrl.Diffuse.R * MultiplicationFactor <= 255 &&
                        mtrl.Diffuse.G * MultiplicationFactor <= 255 &&
                        mtrl.Diffuse.B * MultiplicationFactor <= 255)
                    {
                        mtrl.Diffuse = System.Drawing.Color.FromArgb((int)mtrl.Diffuse.A,
                            (int)(mtrl.Diffuse.R * MultiplicationFactor),
                            (int)(mtrl.Diffuse.G * MultiplicationFactor),
                            (int)(mtrl.Diffuse.B * MultiplicationFactor));

                    }
                    // lastDrawnObjectColor tracks the diffuse color last given to the device; the
                    // generic branch compares against it before resetting its material.
                    lastDrawnObjectColor = mtrl.Diffuse;
                    device.Material = mtrl;
                    // Material i and subset i are indexed in parallel, so the material array
                    // length sets how many subsets are drawn.
                    meshPickup.DrawSubset(i);
                }
            }
            else if ((meshShape == tt.MeshShapes.Bike || meshShape == tt.MeshShapes.Motorcycle) && mtrlBike != null)
            {
                // Bike and Motorcycle share one mesh at scale 0.04, and its Z rotation adds a half
                // turn instead of a quarter turn.
                world *= Matrix.Scaling(0.04f, 0.04f, 0.04f);
                world *= Matrix.RotationX(Convert.ToSingle(Math.PI / 2.0));
                world *= Matrix.RotationZ(angle + Convert.ToSingle(Math.PI));
                Vector3 calcTranslation = translation;
                calcTranslation.Z = 0;
                world *= Matrix.Translation(calcTranslation);
                device.Transform.World = world;
                for (int i = 0; i < mtrlBike.Length; i++)
                {
                    var mtrl = mtrlBike[i].Material3D;
                    // Darkens to 10 percent, e.g. G = 150 becomes 15.
                    float MultiplicationFactor = 0.1f;
                    if (mtrl.Diffuse.R * MultiplicationFactor <= 255 &&
                        mtrl.Diffuse.G * MultiplicationFactor <= 255 &&
                        mtrl.Diffuse.B * MultiplicationFactor <= 255)
                    {
                        mtrl.Diffuse = System.Drawing.Color.FromArgb((int)mtrl.Diffuse.A,
                            (int)(mtrl.Diffuse.R * MultiplicationFactor),
                            (int)(mtrl.Diffuse.G * MultiplicationFactor),
                            (int)(mtrl.Diffuse.B * MultiplicationFactor));

                    }
                    lastDrawnObjectColor = mtrl.Diffuse;
                    device.Material = mtrl;
                    meshBike.DrawSubset(i);
                }
            }
            else if (meshShape == tt.MeshShapes.Pedestrian && mtrlPedestrian != null)
            {
                // Same scale and rotations as the pickup branch.
                world *= Matrix.Scaling(0.03f, 0.03f, 0.03f);
                world *= Matrix.RotationX(Convert.ToSingle(Math.PI / 2.0));
                world *= Matrix.RotationZ(angle + Convert.ToSingle(Math.PI / 2.0));
                Vector3 calcTranslation = translation;
                calcTranslation.Z = 0;
                world *= Matrix.Translation(calcTranslation);
                device.Transform.World = world;
                for (int i = 0; i < mtrlPedestrian.Length; i++)
                {
                    // Subset 29 is skipped entirely: it gets no material and is not drawn.
                    if (i != 29)
                    {
                        var mtrl = mtrlPedestrian[i].Material3D;
                        float MultiplicationFactor = 0.1f;
                        if (mtrl.Diffuse.R * MultiplicationFactor <= 255 &&
                            mtrl.Diffuse.G * MultiplicationFactor <= 255 &&
                            mtrl.Diffuse.B * MultiplicationFactor <= 255)
                        {
                            mtrl.Diffuse = System.Drawing.Color.FromArgb((int)mtrl.Diffuse.A,
                                (int)(mtrl.Diffuse.R * MultiplicationFactor),
                                (int)(mtrl.Diffuse.G * MultiplicationFactor),
                                (int)(mtrl.Diffuse.B * MultiplicationFactor));
                        }
                        lastDrawnObjectColor = mtrl.Diffuse;
                        device.Material = mtrl;
                        meshPedestrian.DrawSubset(i);
                    }
                }
            }
            else if ((meshShape == tt.MeshShapes.Bus && mtrlBus != null) ||
                     (meshShape == tt.MeshShapes.Car && mtrlCar != null && mtrlBus != null && dimensions.X > 8.5f))
            {
                // A Car whose dimensions.X is above 8.5 uses the bus mesh when both car and bus
                // materials are loaded, e.g. X = 12 takes this branch while X = 4.5 goes to the
                // car branch. Scaling is non-uniform: 0.03 on X, 0.04 on Y and Z.
                world *= Matrix.Scaling(0.03f, 0.04f, 0.04f);
                world *= Matrix.RotationX(Convert.ToSingle(Math.PI / 2.0));
                world *= Matrix.RotationZ(angle + Convert.ToSingle(Math.PI / 2.0));
                Vector3 calcTranslation = translation;
                calcTranslation.Z = 0;
                world *= Matrix.Translation(calcTranslation);
                device.Transform.World = world;
                // Texture lookups use the entry assembly's folder plus X\textures\ and the
                // material's file name, so a hit needs textureCache to hold that exact full path;
                // on a miss, texture stage 0 keeps whatever was set before.
                var textureDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) +
                                       "\\X\\textures\\";
                for (int i = 0; i < mtrlBus.Length; i++)
                {
                    var mtrl = mtrlBus[i].Material3D;
                    // Bus materials are used unchanged, without the channel scaling applied in the
                    // other mesh branches.
                    lastDrawnObjectColor = mtrl.Diffuse;
                    device.Material = mtrl;
                    if (!string.IsNullOrEmpty(mtrlBus[i].TextureFilename))
                    {
                        if (textureCache.TryGetValue(textureDirectory + mtrlBus[i].TextureFilename, out var textureLocal))
                        {
                            device.SetTexture(0, textureLocal);
                        }
                    }
                    // Blending is turned off for each subset draw and set back to enabled
                    // afterwards, so it is on after this branch whatever its earlier state.
                    device.RenderState.AlphaBlendEnable = false;
                    meshBus.DrawSubset(i);
                    device.RenderState.AlphaBlendEnable = true;
                }
            }
            else if (meshShape == tt.MeshShapes.Car && mtrlCar != null)
            {
                // Both sub-branches scale the car mesh so its bounds match the configured host
                // length, width and height, e.g. length 4.8 over meshCarBounds.X 240 gives an X
                // factor of 0.02. When X equals Y, this branch keeps translation.Z and may change
                // the color.
                if (dimensions.X == dimensions.Y)
                {
                    world *= Matrix.Scaling(
                        settings.AutomotiveSettings.HostVehicleSettings.HostVehicleLength / meshCarBounds.X,
                        settings.AutomotiveSettings.HostVehicleSettings.HostVehicleWidth / meshCarBounds.Y,
                        settings.AutomotiveSettings.HostVehicleSettings.HostVehicleHeight / meshCarBounds.Z);
                    world *= Matrix.RotationX(Convert.ToSingle(Math.PI / 2.0));
                    world *= Matrix.RotationZ(angle + Convert.ToSingle(Math.PI / 2.0));
                    // translation.Z is used as given here, and ScaleTranslation converts the
                    // position before the move.
                    world *= Matrix.Translation(ScaleTranslation(translation));
                    // Exactly 2 in dimensions.Z, together with equal X and Y, replaces the
                    // caller's color with dark blue for the subset that takes it.
                    if (dimensions.Z == 2)
                    {
                        color = System.Drawing.Color.DarkBlue;
                    }
                }
                else
                {
                    world *= Matrix.Scaling(
                        settings.AutomotiveSettings.HostVehicleSettings.HostVehicleLength / meshCarBounds.X,
                        settings.AutomotiveSettings.HostVehicleSettings.HostVehicleWidth / meshCarBounds.Y,
                        settings.AutomotiveSettings.HostVehicleSettings.HostVehicleHeight / meshCarBounds.Z);
                    world *= Matrix.RotationX(Convert.ToSingle(Math.PI / 2.0));
                    world *= Matrix.RotationZ(angle + Convert.ToSingle(Math.PI / 2.0));
                    // Here the height is set to half the host height before the position is
                    // converted and applied.
                    translation.Z = settings.AutomotiveSettings.HostVehicleSettings.HostVehicleHeight / 2.0f;
                    world *= Matrix.Translation(ScaleTranslation(translation));
                }
                device.Transform.World = world;
                for (int i = 0; i < mtrlCar.Length; i++)
                {
                    var mtrl = mtrlCar[i].Material3D;
                    // Subset 4 takes the caller's color as both diffuse and ambient, subset 2 is
                    // fixed to (15, 15, 15), and every other subset goes through the 1.2 factor
                    // below.
                    if (i == 4)
                    {
                        mtrl.Diffuse = color;
                        mtrl.Ambient = color;
                    }
                    else if (i == 2)
                    {
                        mtrl.Diffuse = System.Drawing.Color.FromArgb(15, 15, 15);
                        mtrl.Ambient = mtrl.Diffuse;
                    }
                    else
                    {
                        //Fade lightnes for car materials
                        float MultiplicationFactor = 1.2f;
                        // The brightening is skipped when any channel times 1.2 would pass 255,
                        // e.g. R = 220 gives 264, so that material keeps its loaded color instead
                        // of clamping.
                        if (mtrl.Diffuse.R * MultiplicationFactor <= 255 &&
                            mtrl.Diffuse.G * MultiplicationFactor <= 255 &&
                            mtrl.Diffuse.B * MultiplicationFactor <= 255)
                        {
                            mtrl.Diffuse = System.Drawing.Color.FromArgb((int)mtrl.Diffuse.A,
                                (int)(mtrl.Diffuse.R * MultiplicationFactor),
                                (int)(mtrl.Diffuse.G * MultiplicationFactor),
                                (int)(mtrl.Diffuse.B * MultiplicationFactor));
                        }
                    }
                    // Same per-subset blending toggle as the bus branch.
                    device.RenderState.AlphaBlendEnable = false;
                    device.Material = mtrl;
                    lastDrawnObjectColor = mtrl.Diffuse;
                    meshCar.DrawSubset(i);
                    device.RenderState.AlphaBlendEnable = true;
                }
            }
            else
            {
                // Reached for Box, Sphere, any other shape, or a mesh shape whose materials are
                // missing.
                if (meshShape == tt.MeshShapes.Box || meshShape == tt.MeshShapes.Sphere)
                {
                    // For a Box or Sphere with X or Y not equal to 1, the world starts from
                    // GetScaledWorld(false), which is applied before the object's own scale,
                    // rotation and translation.
                    if (dimensions.Y != 1 || dimensions.X != 1)
                        world = GetScaledWorld(false);
                }
                // Dimensions act directly as scale factors of the generic mesh, and rotation is
                // only about Z.
                world *= Matrix.Scaling(dimensions.X, dimensions.Y, dimensions.Z);
                world *= Matrix.RotationZ(angle);
                world *= Matrix.Translation(ScaleTranslation(translation));
                device.Transform.World = world;
                // The shared targetMaterial is reassigned only when the color differs from
                // lastDrawnObjectColor, which every branch updates.
                if (lastDrawnObjectColor != color)
                {
                    targetMaterial.Diffuse = color;
                    targetMaterial.Ambient = color;
                    device.Material = targetMaterial;
                    lastDrawnObjectColor = color;
                }
                // GetMesh gets an empty list, the null-conditional skips the draw when no mesh
                // comes back, and only subset 0 is drawn.
                GetMesh(meshShape, new List<TargetToDraw.MeshShapes>())?.DrawSubset(0);
            }
        }

        /// <summary>
        /// Renders the target map as heat map or as target map
        /// </summary>
        protected void RenderOptimizedObjects()
        {
            // With lighting off, the per-vertex colors written by AddTargetToMap are used
            // directly; blending stays on for the whole pass and is switched off at the end.
            device.RenderState.Lighting = false;
            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.RenderState.AlphaBlendEnable = true;
            foreach (var key in sensorPositions.Keys)
            {
                // A sensor's map is drawn when objects are shown or the sensor is inactive, and
                // also ProjectObjects is set or that sensor's drawing is optimized; keys beyond
                // SensorDrawing's length pass only through ProjectObjects.
                if (settings.ShowObjects || !isActiveSensor(key))
                {
                    if (settings.ProjectObjects || (settings.SensorDrawing.Count > key && settings.SensorDrawing[key].OptimizedDrawing))
                    {
                        RenderTargetMap(key);
                    }
                }
            }
            device.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// Non-expanding rebuild: existing targets are discarded.
        /// </summary>
        private bool InitTargetMap(int sensorNumber, int maxNrOfTargets)
        {
            return InitTargetMap(sensorNumber, maxNrOfTargets, false);
        }
        /// <summary>
        /// Initializes the data for the target map
        /// </summary>
        /// <param name="maxNrOfTargets"></param>
        private bool InitTargetMap(int sensorNumber, int maxNrOfTargets, bool expand)
        {
            // Once DisposeTargetMaps has set this flag, no map is created or rebuilt until
            // RenderTargetMap clears it.
            if (targetMapsDisposed) return false; //don't open null the new disposed target maps

            if (!targetMaps.ContainsKey(sensorNumber))
                targetMaps.Add(sensorNumber, new TargetMap());

            TargetMap targetMap = targetMaps[sensorNumber];
            // Six vertices per target, two triangles with no index buffer; e.g. 100 targets need
            // 600 vertices.
            int nrOfVertices = maxNrOfTargets * 6;
            // When expanding, the old vertices are copied into the larger array so targets already
            // added keep their slots; the old GPU buffer is released and recreated below at the
            // new size.
            if (expand && targetMap.Vertices.Length < nrOfVertices)
            {
                var newItems = new CustomVertex.PositionNormalColored[nrOfVertices];
                Array.Copy(targetMap.Vertices, 0, newItems, 0, targetMap.Vertices.Length);
                targetMap.Dispose();
                targetMap.Vertices = newItems;
            }
            else
            {
                // Otherwise the buffer is released and the array is reallocated only when its
                // length differs, so an equal-length array is reused with its old contents.
                targetMap.Dispose();
                if (targetMap.Vertices == null || targetMap.Vertices.Length != nrOfVertices)
                {
                    targetMap.Vertices = new CustomVertex.PositionNormalColored[nrOfVertices];
                }
            }

            // With no device, the array stays allocated but no buffer is made, and false makes
            // AddTargetToMap drop the target.
            if (device == null) return false;

            // A new write-only buffer sized for all nrOfVertices is created on every successful
            // call.
            targetMap.VertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalColored),
                nrOfVertices, device, Usage.WriteOnly, CustomVertex.PositionNormalColored.Format,
                Pool.Managed);
            // A full initialization forgets all targets, while the expand path keeps HelpNumber
            // and TargetTranslations so adding continues at the next slot.
            if (!expand)
            {
                targetMap.TargetTranslations.Clear();
                targetMap.HelpNumber = 0;
            }
            // Uploads the whole array now; later additions are uploaded by RenderTargetMap when
            // Active is set.
            targetMap.SetData(LockFlags.None);
            return true;
        }

        /// <summary>
        /// Clears the count and the stored centers but keeps the vertex array and buffer. Old
        /// vertices past HelpNumber are not drawn, because both draw paths stop at HelpNumber.
        /// </summary>
        public void ResetTargetMap(int sensorNumber)
        {
            if (!targetMaps.ContainsKey(sensorNumber)) return;
            TargetMap targetMap = targetMaps[sensorNumber];
            targetMap.TargetTranslations.Clear();
            targetMap.HelpNumber = 0;
        }
        /// <summary>
        /// Uploads pending vertices for one sensor, then draws its targets either scaled one by one
        /// or in a single call.
        /// </summary>
        private void RenderTargetMap(int sensorNumber)
        {
            // Rendering clears the disposed flag, so later AddTargetToMap calls can create maps
            // again.
            targetMapsDisposed = false;
            if (!targetMaps.ContainsKey(sensorNumber)) return;
            TargetMap tm = targetMaps[sensorNumber];
            // A map whose buffer fails CheckBuffer is not drawn.
            if (!tm.CheckBuffer()) return;
            lock (persistenceListLock)
            {
                // Active is set by AddTargetToMap; the Discard upload runs once per batch of
                // changes and then clears the flag.
                if (tm.Active)
                {
                    // fill the buffer with data
                    tm.SetData(LockFlags.Discard);
                    tm.Active = false;
                }

                // Ratio of the camera height to birdviewHeight; below 1 each target is drawn
                // shrunk around its own center, e.g. camera Z 50 over 100 gives 0.5, half size.
                var calcVisWidth = currentView.cameraLocation.Z / birdviewHeight;
                device.SetStreamSource(0, tm.VertexBuffer, 0);

                // Indexes SensorDrawing by sensor key; a key beyond the list length is drawn
                // unscaled.
                if (settings.SensorDrawing.Count > sensorNumber &&
                    settings.SensorDrawing[sensorNumber].ScaleObjectsWithZoomFactor && calcVisWidth < 1)
                {
                    // For each target, its center is moved to the origin, scaled by calcVisWidth
                    // in X and Y, moved back, and the global scaling is applied; each draw covers
                    // that target's six vertices starting at i * 6.
                    for (int i = 0; i < tm.HelpNumber; i++)
                    {
                        Matrix world = Matrix.Identity;
                        world *= Matrix.Translation(new Vector3(-tm.TargetTranslations[i].X,
                            -tm.TargetTranslations[i].Y, 0));
                        world *= Matrix.Scaling(new Vector3(calcVisWidth, calcVisWidth, 1f));
                        world *= Matrix.Translation(new Vector3(tm.TargetTranslations[i].X,
                            tm.TargetTranslations[i].Y, 0));
                        world *= Matrix.Scaling(new Vector3(settings.ScalingX, settings.ScalingY, settings.ScalingZ));

                        device.Transform.World = world;
                        device.DrawPrimitives(PrimitiveType.TriangleList,
                            i * 6,
                            2);
                    }
                }
                else
                {
                    // Otherwise all targets are drawn in one call with the shared scaled world.
                    device.Transform.World = GetScaledWorld(false);
                    device.DrawPrimitives(PrimitiveType.TriangleList, 0,
                        tm.HelpNumber * 2); // each target consists of two triangles
                }
            }
        }

        /// <summary>
        /// Adds the target to the list to be painted. The position is assumed to be in the same height as "zero"
        /// </summary>
        /// <param name="sensorNumber">current sensor number</param>
        /// <param name="translation">center of target</param>
        /// <param name="dimension">width (X) and depth (Y) of target</param>
        /// <param name="color">  Die Farbe des Objektes
        ///  the target color. Normally this is targetMaterial.Diffuse which is Color.Lighgray</param>
        public void AddTargetToMap(int sensorNumber, Vector3 translation, Vector3 dimension, Color color)
        {
            // An angle of zero selects the axis-aligned quad path in the private overload.
            AddTargetToMap(sensorNumber, translation, dimension, color, 0);
        }

        /// <summary>
        /// Adds the target to the list to be painted. The position is assumed to be in the same height as "zero". Sets the object rotation glyph angle by its speed vector.
        /// </summary>
        /// <param name="sensorNumber">current sensor number</param>
        /// <param name="translation">center of target</param>
        /// <param name="dimension">width (X) and depth (Y) of target</param>
        /// <param name="color">  Die Farbe des Objektes theObjekt
        ///  the target color. Normally this is targetMaterial.Diffuse which is Color.Lightgray</param>
        public void AddTargetToMap(int sensorNumber, Vector3 translation, Vector3 dimension, Color color,
            Vector3 speedVector)
        {
            // When both speed components are below 1e-9 in size, the sensor's X offset angle is
            // used; otherwise the heading is atan2 of the negated speed, pointing against it, e.g.
            // speed (0, 2) gives atan2(-2, -0) = -π/2.
            var driveViewAngle = (Math.Abs(speedVector.X) < 1E-9f && Math.Abs(speedVector.Y) < 1E-9f
                ? BaseAngle.Deg2Rad(sensorPositions[sensorNumber].XOffsetAngle)
                : Math.Atan2(-speedVector.Y, -speedVector.X));
            AddTargetToMap(sensorNumber, translation, dimension, color, (float)driveViewAngle);
        }

        /// <summary>
        /// Adds the target to the list to be painted. The position is assumed to be in the same height as "zero"
        /// </summary>
        /// <param name="sensorNumber">current sensor this is for</param>
        /// <param name="translation">center of object</param>
        /// <param name="dimension">width (X) and depth (Y) of the object</param>
        /// <param name="color">the object color. Normally this is targetMaterial.Diffuse which is Color.Lightgray</param>
        /// <param name="rotAngle">Rotation of the object (to be used by heat echoes)</param>
        private void AddTargetToMap(int sensorNumber, Vector3 translation, Vector3 dimension, Color color, float rotAngle)
        {
            // Locking targetMaps keeps adding, growing and DisposeTargetMaps from interleaving.
            lock (targetMaps)
            {
                // A sensor without a map gets one sized for maxTargetsInMap targets; if that fails
                // (disposed or no device), the target is dropped.
                if (!targetMaps.ContainsKey(sensorNumber))
                    if (!InitTargetMap(sensorNumber, maxTargetsInMap)) return;

                TargetMap targetMap = targetMaps[sensorNumber];
                // When this target's six slots would pass the array end, maxTargetsInMap doubles
                // and the map expands, e.g. from 50 to 100 targets, or 300 to 600 vertices. The
                // value is shared, so maps created later for other sensors start at the larger
                // size.
                if (targetMap.HelpNumber * 6 >=
                    targetMap.Vertices.Length)
                {
                    maxTargetsInMap *= 2;
                    if (!InitTargetMap(sensorNumber, maxTargetsInMap, true)) return;
                }


                // First vertex slot of this target; CalcAndSetHeatMapVertex moves i forward one
                // slot per write.
                int i = targetMap.HelpNumber * 6;
                // Half extents give the axis-aligned corners around the center.
                var dimX2 = dimension.X / 2f;
                var dimY2 = dimension.Y / 2f;
                int col = color.ToArgb();
                var left = translation.X - dimX2;
                var right = translation.X + dimX2;
                var low = translation.Y - dimY2;
                var high = translation.Y + dimY2;

                // Einheitsvierecke für Target Map
                if (rotAngle != 0)
                {
                    // rotiert
                    var x1r = (float)(Math.Cos(rotAngle) * (left - translation.X) -
                                      Math.Sin(rotAngle) * (low - translation.Y) + translation.X);
                    // Each corner is rotated about the center with x' = cos·dx − sin·dy + cx and
                    // y' = sin·dx + cos·dy + cy; e.g. angle π/2, center (0, 0) and corner (-1, -2)
                    // give (2, -1).
                    var y1r = (float)(Math.Sin(rotAngle) * (left - translation.X) +
                                      Math.Cos(rotAngle) * (low - translation.Y) + translation.Y);
                    var x3r = (float)(Math.Cos(rotAngle) * (right - translation.X) -
                                      Math.Sin(rotAngle) * (high - translation.Y) + translation.X);
                    var y3r = (float)(Math.Sin(rotAngle) * (right - translation.X) +
                                      Math.Cos(rotAngle) * (high - translation.Y) + translation.Y);

                    // Corners 7 (left, high) and 9 (right, low) complete the set, with corners 1
                    // and 3 on opposite ends of a diagonal.
                    var x7r = (float)(Math.Cos(rotAngle) * (left - translation.X) -
                                      Math.Sin(rotAngle) * (high - translation.Y) + translation.X);
                    var y7r = (float)(Math.Sin(rotAngle) * (left - translation.X) +
                                      Math.Cos(rotAngle) * (high - translation.Y) + translation.Y);
                    var x9r = (float)(Math.Cos(rotAngle) * (right - translation.X) -
                                      Math.Sin(rotAngle) * (low - translation.Y) + translation.X);
                    var y9r = (float)(Math.Sin(rotAngle) * (right - translation.X) +
                                      Math.Cos(rotAngle) * (low - translation.Y) + translation.Y);
                    // Box untersicht
                    CalcAndSetHeatMapVertex(targetMap, ref i, x1r, y1r, col);
                    // The six writes form triangles (1, 3, 7) and (9, 3, 1), which share the 1–3
                    // diagonal.
                    CalcAndSetHeatMapVertex(targetMap, ref i, x3r, y3r, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, x7r, y7r, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, x9r, y9r, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, x3r, y3r, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, x1r, y1r, col);
                }
                else
                {
                    // nicht rotiert
                    // Box untersicht
                    CalcAndSetHeatMapVertex(targetMap, ref i, left, low, col);
                    // Unrotated triangles are (left-low, right-low, right-high) and (left-low,
                    // right-high, left-high), sharing the same diagonal.
                    CalcAndSetHeatMapVertex(targetMap, ref i, right, low, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, right, high, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, left, low, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, right, high, col);
                    CalcAndSetHeatMapVertex(targetMap, ref i, left, high, col);
                }

                // The center is stored at index HelpNumber, so RenderTargetMap can scale target i
                // around TargetTranslations[i]; Active requests an upload on the next render.
                targetMap.TargetTranslations.Add(translation);
                targetMap.HelpNumber++;
                targetMap.Active = true;
            }
        }
        /// <summary>
        /// Set the values of the vertex array for the target map
        /// </summary>
        /// <param name="targetMap"></param>
        /// <param name="iVertex"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="argbColor"></param>
        private void CalcAndSetHeatMapVertex(SegmentDrawing targetMap, ref int iVertex, float x, float y,
            int argbColor)
        {
            // An out-of-range index is skipped without moving iVertex, so the target's remaining
            // writes are skipped too.
            if (iVertex < 0 || targetMap.Vertices.Length <= iVertex)
                return;
            // Only X, Y, color and normal are written; Z is never set here and stays at zero in
            // newly allocated arrays.
            targetMap.Vertices[iVertex].X = x;
            targetMap.Vertices[iVertex].Y = y;
            targetMap.Vertices[iVertex].Color = argbColor;
            // The post-increment on the last field moves the caller's counter by exactly one per
            // vertex; the normal points up along +Z.
            targetMap.Vertices[iVertex++].Normal = new Vector3(0, 0, 1);
        }
        /// <summary>
        /// Dispose the TargetMaps and remove them from map
        /// </summary>
        private void DisposeTargetMaps()
        {
            // Takes the same lock as AddTargetToMap; the flag then blocks InitTargetMap until the
            // next RenderTargetMap.
            lock (targetMaps)
            {
                foreach (TargetMap t in targetMaps.Values)
                    t.Dispose();
                targetMaps.Clear();
                targetMapsDisposed = true;
            }
        }

        protected void RecalculateTargets(int sensorNr, double oldAngle, double newAngle, Vector3 oldPos,
            Vector3 newPos)
        {
            // Only the yaw differs between the old and new orientation; elevation and roll come
            // from the sensor's current position for both.
            RecalculateTargets(sensorNr, YawPitchRoll.CreateRad(oldAngle,
                    sensorPositions[sensorNr].ElevationAngleRad, sensorPositions[sensorNr].RollAngleRad),
                YawPitchRoll.CreateRad(newAngle, sensorPositions[sensorNr].ElevationAngleRad,
                    sensorPositions[sensorNr].RollAngleRad), oldPos, newPos);
        }

        /// <summary>
        /// Recalculates the positions for persisted targets
        /// </summary>
        protected void RecalculateTargets(int sensorNr, YawPitchRoll oldAngle, YawPitchRoll newAngle, Vector3 oldPos, Vector3 newPos)
        {
            // The count is reset first, so the active targets below are written again from slot 0.
            ResetTargetMap(sensorNr);

            foreach (var objectId in sensorPositions[sensorNr].TargetsToDraw)
            {
                // Inactive targets are neither recalculated nor re-added.
                if (objectId.IsActive)
                {
                    lock (persistenceListLock)
                    {
                        // persistenceListLock is held only around Recalc; AddTargetToMap below
                        // takes the targetMaps lock instead.
                        objectId.Recalc(oldPos, newPos, oldAngle, newAngle);
                    }

                    // SensorDrawing is indexed by sensorNr with no length check here, so sensorNr
                    // must be within that list.
                    if (settings.SensorDrawing[sensorNr].OptimizedDrawing || settings.ProjectObjects)
                    {
                        // Either a speed-based heading or the zero-angle, axis-aligned quad.
                        if (settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle)
                        {
                            AddTargetToMap(sensorNr, objectId.Translation, objectId.Dimensions, objectId.Color,objectId.SpeedVector);
                        }
                        else
                        {
                            AddTargetToMap(sensorNr, objectId.Translation, objectId.Dimensions, objectId.Color);
                        }
                    }
                }
            }
        }

        #endregion

        #region Tooltip text

        /// <summary>
        /// External handler to retrieve the descriptive tooltip text for each target
        /// </summary>
        public event TooltipTargetTextEventHandler TooltipTargetTextEvent;
        public event TooltipTextEventHandler TooltipTextEvent;
        public string ToolTipTextYValue { get; set; }
        public string ToolTipTextXValue { get; set; }

        /// <summary>
        /// Retrieves the tooltip text for the given target from the external handler.
        /// </summary>
        private string GetTooltipTargetText(tt ttd)
        {
            // Empty when no handler is attached or the handler returns null.
            return TooltipTargetTextEvent?.Invoke(this, ttd) ?? string.Empty;
        }
        #endregion

        #region Sensor Beam
        /// <summary>
        /// Route/Object handlers to be invoked prior to rebuilding the sensor beam.
        /// </summary>
        public event EventHandler OnSetupSensorBeamRendering;
        /// <summary>
        /// Fills the sensor beam vertices. Needs to be called, if the settings have been modified (i.e. for changing the sensor beam).
        /// </summary>
        public void SetUpSensorBeamRendering()
        {
            // The reset request is cleared first, so an early return still leaves it cleared.
            resetSensorBeamRendering = false;
            // Nothing is built without sensors or a device.
            if (sensorPositions.Count <= 0 || device == null) return;
            // Handlers run before any buffer is rebuilt.
            OnSetupSensorBeamRendering?.Invoke(this, EventArgs.Empty);
            // One vertex-array slot per sensor position, reallocated only when the sensor count
            // changes; otherwise earlier arrays are reused.
            if (sensorBeamVertices == null || sensorBeamVertices.Length != sensorPositions.Count)
            {
                sensorBeamVertices = new CustomVertex.PositionNormalColored[sensorPositions.Count][];
            }

            // Dispose of sensor beam buffers.
            if (sensorBeamVertexBuffer != null)
            {
                // Every old buffer is released and nulled, so sensors skipped below end up with no
                // buffer.
                for (int m = 0; m < sensorBeamVertexBuffer.Length; m++)
                {
                    sensorBeamVertexBuffer[m]?.Dispose();
                    sensorBeamVertexBuffer[m] = null;
                }
                
                if (sensorBeamVertexBuffer.Length != sensorPositions.Count)
                {
                    sensorBeamVertexBuffer = new VertexBuffer[sensorPositions.Count];
                }
            }

            // iSensorPosition counts the active sensors in key order and indexes SensorDrawing and
            // both beam arrays; it is not the dictionary key.
            int iSensorPosition = 0;
            foreach (var iKey in sensorPositions.Keys)
            {
                // sensorPositions may have more SMART-X sensors than there are instantiated in settings.
                if (isActiveSensor(iKey) == false) continue;
                // Running out of settings ends the whole setup, not just this sensor.
                if (settings.SensorDrawing.Count <= iSensorPosition) return;
                SensorPosition SP = sensorPositions[iKey];
                SensorDrawingSettings sds = settings.SensorDrawing[iSensorPosition];
                // UsageType of 10 or more, or an unknown beam type, skips this sensor but still
                // uses up its settings slot.
                if (sds.UsageType >= 10 ||
                    sds.SensorBeamType == SensorBeamTypes.Unknown)
                {
                    ++iSensorPosition;
                    continue;
                }

                // sensor type figure should be buffered prior to rebuilding the sensor beam for plot rendering so that it does not disappear when viewing plot files, otherwise, build abstract vertices
                if (sds.SensorBeamType != SensorBeamTypes.Unknown)
                {
                    // A beam type with no image settings gets a default entry, and the list is
                    // queried again so that entry is used.
                    var list = settings.SensorBeamImageSettings.Where(x => x.SensorBeamType == sds.SensorBeamType)
                        .ToList();
                    if (list.Count == 0)
                    {
                        settings.SensorBeamImageSettings.Add(
                            new SensorBeamImageSettings(sds.SensorBeamType));
                    }

                    list = settings.SensorBeamImageSettings.Where(x => x.SensorBeamType == sds.SensorBeamType).ToList();
                    if (list.Count > 0)
                    {
                        // Angle and length come from the first matching image settings, truncated
                        // to int and overwriting the sensor's own values; each type's beam image
                        // is created once and kept.
                        sds.BeamAngle = (int)list[0].BeamAngle;
                        sds.BeamLength = (int)list[0].BeamLength;
                        if (!loadedSensorBeamImages.ContainsKey(sds.SensorBeamType))
                        {
                            loadedSensorBeamImages[sds.SensorBeamType] = new SensorBeamImage(device, list[0], this);
                        }
                    }
                    else
                    {
                        // Reached only when adding the default entry still gives no match.
                        ErrorManager.Instance.HandleError("SensorBeamType " + sds.SensorBeamType + " is missing in settings list");
                    }
                }

                // A zero or negative angle or length leaves this sensor without a buffer.
                if (sds.BeamAngle <= 0 || sds.BeamLength <= 0)
                {
                    ++iSensorPosition;
                    continue;
                }

                // Five vertices: v[0] at the ground position, v[1] and v[2] as the two edge
                // points, v[3] a copy of v[0], and v[4] the computed center point.
                int NrOfSensorBeamPoints = 5;

                // Covers the first call, when no buffer array existed yet.
                if (sensorBeamVertexBuffer == null)
                {
                    sensorBeamVertexBuffer = new VertexBuffer[sensorPositions.Count];
                }

                sensorBeamVertexBuffer[iSensorPosition]?.Dispose();

                // The buffer holds exactly the five beam vertices in the managed pool.
                sensorBeamVertexBuffer[iSensorPosition] = new VertexBuffer(typeof(CustomVertex.PositionNormalColored),
                    NrOfSensorBeamPoints, device,
                    Usage.WriteOnly | Usage.Points, CustomVertex.PositionNormalColored.Format, Pool.Managed);

                if (sensorBeamVertices[iSensorPosition] == null || sensorBeamVertices[iSensorPosition].Length != NrOfSensorBeamPoints)
                {
                    sensorBeamVertices[iSensorPosition] = new CustomVertex.PositionNormalColored[NrOfSensorBeamPoints];
                }

                // A state color for this slot, when present, overrides the configured beam color.
                int col = lastStateColorList != null && lastStateColorList.Count > iSensorPosition
                    ? lastStateColorList[iSensorPosition].ToArgb()
                    : sds.BeamColor.ToArgb();
                // deg is half the beam angle by default, e.g. 60 gives 30; when the antenna
                // parameters have a positive beam width, AzimuthClipping replaces it.
                var antennaParameters = BeamVis.AntennaConfiguration.GetAntennaParameters(sds.SensorBeamType, -1);
                int deg = sds.BeamAngle / 2;
                if (antennaParameters.BeamWidth > 0)
                {
                    deg = Convert.ToInt32(antennaParameters.AzimuthClipping);
                }
                // Position
                var v = sensorBeamVertices[iSensorPosition];
                v[0] = new CustomVertex.PositionNormalColored(SP.GroundPosition, verticalNormalVector,
                    col);

                // Polygon in the center of the triangle
                double beamLength = CalcUtil.isEqual(0d, antennaParameters.BeamLength, 1e-06)
                    ? sds.BeamLength
                    : antennaParameters.RangeAtSNR * sds.BeamLength / antennaParameters.BeamLength;
                // beamLength is the configured length when the antenna beam length is zero within
                // 1e-6; otherwise it is RangeAtSNR times configured length over antenna length,
                // e.g. 80 × 100 / 200 = 40. The point is computed in sensor coordinates, rotated
                // about Z by the aligned X offset, and shifted to the sensor position.
                var centerPoint = SP.getBeamInSensorCartesian(0, 0.07854, 0.5, 4.5, beamLength).Item1;
                var rotMatrix = Matrix.RotationZ(Convert.ToSingle(SP.XOffsetAngleRadWithAlignment));
                centerPoint.TransformCoordinate(rotMatrix);
                centerPoint += SP.Position;


                // ClickingPoint
                v[3] = v[0];

                // Polygon in the center of the rect
                v[4].X = centerPoint.X;
                // Only X, Y, color and normal are set on v[4], as on v[1] and v[2].
                v[4].Y = centerPoint.Y;
                v[4].Color = col;
                v[4].Normal = new Vector3(0, 0, 1);
                // Side of the rect
                var phi = BaseAngle.Deg2Rad(SP.XOffsetAngle +
                                            SP.XAlignmentAngle -
                                            deg);
                // Edge points sit 10 units from Position (not GroundPosition) at offset plus
                // alignment minus, then plus, deg; e.g. 0, 0 and 30 put v[1] at (8.66, -5) from
                // the sensor.
                v[1].X = SP.Position.X + (float)Math.Cos(phi) * 10;
                v[1].Y = SP.Position.Y + (float)Math.Sin(phi) * 10;
                v[1].Color = col;
                v[1].Normal = new Vector3(0, 0, 1);
                // Other side of the rect
                phi = BaseAngle.Deg2Rad(SP.XOffsetAngle +
                                        SP.XAlignmentAngle +
                                        deg);
                v[2].X = SP.Position.X + (float)Math.Cos(phi) * 10;
                v[2].Y = SP.Position.Y + (float)Math.Sin(phi) * 10;
                v[2].Color = col;
                v[2].Normal = new Vector3(0, 0, 1);

                //fill the buffer
                sensorBeamVertexBuffer[iSensorPosition].SetData(sensorBeamVertices[iSensorPosition], 0,
                    LockFlags.None);
                // Advanced after a build or a skip; the return on missing settings ends the loop
                // instead.
                ++iSensorPosition;
            }
        }
        #endregion
        #region SensorBeam calculation
        /// <summary>
        /// When a setting was changed, the sensor polylines have to be recalculate
        /// </summary>
        public void ForceRecalculateSensorBeam(int sensorKey, bool RedoIfInCalc = true)
        {
            // Textures are changed under the BeamOnPlaneTextures lock, and the warning is logged
            // after the lock is released.
            string message = null;
            lock (BeamOnPlaneTextures)
            {

                // Key -1 disposes every cached texture and empties the dictionary.
                if (-1 == sensorKey)
                {
                    message = $"All sensor textures removed ({BeamOnPlaneTextures.Count})";
                    foreach (var texture in BeamOnPlaneTextures.Values)
                    {
                        texture?.Dispose();
                    }

                    BeamOnPlaneTextures.Clear();
                }
                else if (BeamOnPlaneTextures.ContainsKey(sensorKey) && null != BeamOnPlaneTextures[sensorKey])
                {
                    // An already-disposed texture is not disposed again. With RedoIfInCalc the key
                    // is removed; otherwise the key stays with a null value. A missing key or a
                    // null entry produces no message.
                    if (!BeamOnPlaneTextures[sensorKey].Disposed) BeamOnPlaneTextures[sensorKey].Dispose();
                    if (RedoIfInCalc)
                    {
                        BeamOnPlaneTextures.Remove(sensorKey);
                    }
                    else
                    {
                        BeamOnPlaneTextures[sensorKey] = null;
                    }

                    message = $"Sensor {sensorKey} texture removed";
                }

            }
            if (!string.IsNullOrEmpty(message))
            {
                ErrorManager.Warning(message);
            }
        }
        #endregion
    }
}
