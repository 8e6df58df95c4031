/*
 * Maintains fading "tails" of past target positions for each sensor and renders the Direct3D
 * background image, guide lines and sensor beam graphics. On each update, UpdatePersistenceList
 * appends the live target to its tail, ages and fades older entries, shifts them to compensate for
 * sensor motion and, when tails or projected objects are shown, hands them to the target map. All
 * tail lists are changed under persistenceListLock. The background image is drawn in two stages:
 * SetUpBGImageRendering loads a texture from a file or an online bitmap, and SetupImageStretching
 * then builds the four-vertex quad that RenderBackgroundImage draws each frame under
 * bgiImageTextureLock. Guide lines and beams likewise fill vertex buffers that their render
 * methods then draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows; //Rect, Point, Vector
using System.Windows.Forms;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Filter = Microsoft.DirectX.Direct3D.Filter;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using Single = System.Single;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Modules.View.TargetDraw.BackGroundImage;
using SmartFrame.Generic.Util;
using SmartFrame.App.View;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using GMap.NET;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.App.Manager;
using Trafo3D = Microsoft.DirectX.Matrix;
using System.Windows.Media.Imaging;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl : DirectXBase, IWorldScreen, IViewProjection
    {
        /// <summary>
        /// Removes null entries and entries whose IsActive is not true from the target's tail; the
        /// update pass marks elements inactive and this method does the actual removal.
        /// </summary>
        private void CleanPersistanceList(TargetToDraw targetToDraw)
        {
            // Walks backwards so that RemoveAt does not shift any entry that has not yet been
            // checked.
            for (int index = targetToDraw.PersistanceList.Count - 1; index >= 0; index--)
            {
                if (targetToDraw.PersistanceList[index]?.IsActive != true)
                {
                    //this PLE is no longer in the List. TargetMap removal is done at TargetMap Reset
                    targetToDraw.PersistanceList.RemoveAt(index);
                }
            }
        }

        /// <returns>tuple of Speed and Spin, those returned are "guaranteed" to contain a value</returns>
        private Tuple<float, float> getSpeedAndSpin(int ID)
        {
            // SensorMotion maps a sensor ID to its speed and yaw rate; if it is missing or empty,
            // both values default to 0.
            var entireSpeedAndSpinHashtable = settings?.AutomotiveSettings?.SensorMotion;
            if (entireSpeedAndSpinHashtable == null || !entireSpeedAndSpinHashtable.Any())
            {
                return new Tuple<float, float>(0, 0);
            }

            // A sensor that is not in the map is treated like one whose values are both NaN, so it
            // falls back to the mean of the other sensors.
            var thisSpeedAndSpin = entireSpeedAndSpinHashtable.ContainsKey(ID) ? entireSpeedAndSpinHashtable[ID] : null;
            float speed = thisSpeedAndSpin?.Speed ?? Single.NaN;
            float yawRate = thisSpeedAndSpin?.YawRate ?? Single.NaN;

            // Worked example: sensor 1 has speed 10 and yaw NaN, sensor 2 has speed 20 and yaw
            // 0.2, sensor 3 has speed NaN and yaw 0.4. For ID 1 the speed stays 10 and the yaw
            // becomes (0.2 + 0.4) / 2 = 0.3.
            if (Single.IsNaN(speed) || Single.IsNaN(yawRate))
            {
                //|| is "lazy", stops as soon as one is found
                //save some computation: if only one is NaN, no need to count the other too

                float speedsSum = 0, yawratesSum = 0;
                int speedsCount = 0, yawratesCount = 0;
                //compute here fallback value: mean of speed and yawrate of other sensors
                foreach (var otherSensorID in entireSpeedAndSpinHashtable.Keys.ToArray())
                {
                    // The requested sensor's own values are left out of the fallback mean.
                    if (otherSensorID == ID) continue;
                    thisSpeedAndSpin = entireSpeedAndSpinHashtable[otherSensorID];
                    if (!Single.IsNaN(thisSpeedAndSpin.Speed))
                    {
                        speedsSum += thisSpeedAndSpin.Speed;
                        speedsCount += 1;
                    }
                    if (!Single.IsNaN(thisSpeedAndSpin.YawRate))
                    {
                        yawratesSum += thisSpeedAndSpin.YawRate;
                        yawratesCount += 1;
                    }
                }
                if (Single.IsNaN(speed))
                {
                    // If no other sensor has a valid speed, it stays NaN here and becomes 0 in the
                    // return below.
                    speed = speedsCount > 0 ? speedsSum / speedsCount : Single.NaN;
                }
                if (Single.IsNaN(yawRate))
                {
                    yawRate = yawratesCount > 0 ? yawratesSum / yawratesCount : Single.NaN;
                }
            }

            // NaN is replaced by 0, so callers never get NaN back and can test the magnitude
            // directly.
            return new Tuple<float, float>(
                Single.IsNaN(speed) ? 0 : speed,
                Single.IsNaN(yawRate) ? 0 : yawRate
            );
        }

        /// <summary>
        /// Add new Target to PersistanceList
        /// Update age based Color and Size
        /// </summary>
        public bool UpdatePersistenceList(long currentTimeInTicks, int sensorNumber)
        {
            // This is the same lock that AddToPersistenceList takes; C# locks are re-entrant, so
            // the nested call from this thread does not block.
            lock (persistenceListLock)
            {
                //Clean or reset in common with DriveViewControl
                ResetTargetMap(sensorNumber);

                // Returns false for an invalid sensor index or for a sensor that has no drawing
                // settings; ResetTargetMap has already run at this point.
                if (!isValidSensorPosition(sensorNumber) || settings.SensorDrawing.Count <= sensorNumber) return false;

                var sensorPosition = sensorPositions[sensorNumber];
                int umrrSensorID = sensorPosition.UMMRID;

                // Ticks are divided by 1E7, which gives seconds; for example, a difference of
                // 500,000 ticks gives 0.05 s.
                double timePassed = (currentTimeInTicks - sensorPosition.LastCurrentTimeInTicks) / 1E7;

                // The Driving Tube birdview uses zero motion, so its tails are not shifted.
                var speedAndSpin = settings.DisplayType != DisplayTypes.DrivingTubeBirdview ?
                    getSpeedAndSpin(umrrSensorID) : new Tuple<float, float>(0, 0);
                // A transform is built only when speed or yaw rate is nonzero, using elapsed time
                // × yaw rate and −elapsed time × speed. For example, speed 10, yaw 0.5 and 0.1 s
                // give 0.05 and −1.0. Otherwise it is null and the motion shift below is skipped.
                Trafo4Param sensorMotionTransform = Math.Abs(speedAndSpin.Item1) + Math.Abs(speedAndSpin.Item2) > float.Epsilon ?
                    new Trafo4Param(1, timePassed * speedAndSpin.Item2, -timePassed * speedAndSpin.Item1, 0, false) : null;

                //Clear PersistanceList if the time has gone backwards
                if (timePassed < 0 && currentTimeInTicks != 0)
                {
                    // A negative elapsed time means the clock jumped backwards, so old tail
                    // timestamps can no longer be compared. A current time of 0 does not trigger
                    // this.
                    ClearPerstistenceList();
                }

                // Stored before the early return below, so the next call measures elapsed time
                // from this frame even when this frame's work is skipped.
                sensorPosition.LastCurrentTimeInTicks = currentTimeInTicks;

                // While a clear is pending for the next rendering, tails are neither grown nor
                // drawn, but the call still reports success.
                if (sensorPosition.ClearPersistanceListsWithNextRendering || sensorPosition.ClearTargetListWithNextRendering)
                {
                    return true;
                }

                var sensorDrawSettings = settings.SensorDrawing[sensorNumber];

                // A height color filter is used only when the sensor's HeightFilterID is present
                // in the settings; otherwise colors are kept as they are.
                var colorFilter = settings.HeightColorFilter.ContainsKey(sensorDrawSettings.HeightFilterID) ?
                    settings.HeightColorFilter[sensorDrawSettings.HeightFilterID] : null;

                // The rotation part of the motion transform, or 0 when there is none, passed
                // through Angle180180 and read in radians; it is subtracted from every tail
                // element's angle below.
                float timeTranslationSensorMotionAngle = Convert.ToSingle(((BaseAngle)new Angle180180(sensorMotionTransform?.Angle ?? 0)).Rad);
                byte alpha = sensorDrawSettings.AlphaValue;
                bool rotateObjectByVelocityVector = Settings.RotateObjectByVelocityVector;
                // Converts the sensor's X offset from degrees to radians, for example 90 → about
                // 1.5708. It is used as the drawing angle of motionless targets.
                float xOffset = (float)(sensorPosition.XOffsetAngle * Math.PI / 180);

                //Update the PersistanceList
                foreach (TargetToDraw targetToDraw in sensorPosition.TargetsToDraw)
                {
                    if (targetToDraw == null)
                    {
                        continue;
                    }

                    if (targetToDraw.IsActive)
                    {
                        // Positive means the target is still alive and gets a new tail element. If
                        // the target has been dead for more than 1000 ticks it is deactivated.
                        // Between −1000 and 0 nothing happens.
                        long reverseTimeToDie = targetToDraw.TimeToDieTicks - currentTimeInTicks;

                        if (reverseTimeToDie > 0)
                        {
                            //Add new Element
                            AddToPersistenceList(sensorDrawSettings.TailSettings, targetToDraw, alpha, colorFilter);
                        }
                        else if (reverseTimeToDie < -1000)
                        {
                            targetToDraw.IsActive = false;
                        }
                    }
                   
                    // First pass over the tail: expires old elements and computes the fade of the
                    // rest.
                    for (int i = 0; i < targetToDraw.PersistanceList.Count; i++)
                    {
                        var element = targetToDraw.PersistanceList[i];
                        if (element == null)
                        {
                            continue;
                        }

                        // Expired elements are only flagged here; CleanPersistanceList removes
                        // them after the loop.
                        if (element.TimeToDieTicks < currentTimeInTicks)
                        {
                            element.IsActive = false;
                            continue;
                        }

                        //Calculate opacity based on age and effects AlphaValue and persistancy
                        long birthTimeInTicks = element.TimeToDieTicks - (long)(element.PersistanceDuration * 1E7f);
                        // Birth is PersistanceDuration seconds before death, so age runs from 0 at
                        // birth to 1 at expiry.
                        double age = (currentTimeInTicks - birthTimeInTicks) / (element.PersistanceDuration * 1E7f);

                        double opacity = sensorDrawSettings.TailSettings.Opacity;
                        // Opacity falls off as Opacity × Persistency^age. For example, Opacity
                        // 0.8, Persistency 0.1 and age 0.5 give 0.8 × 0.316 ≈ 0.253.
                        if (age > 1E-4)
                        {
                            opacity *= Math.Pow(sensorDrawSettings.TailSettings.Persistency, age);
                        }

                        // Elements at 4% opacity or less are dropped instead of being drawn almost
                        // invisibly.
                        if (opacity <= 0.04)
                        {
                            element.IsActive = false;
                            continue;
                        }

                        // Values of 0.99 or more map to fully opaque. Otherwise the value is
                        // floored, so 0.253 becomes byte 64.
                        element.AgeOpacity = opacity >= 0.99 ? (byte)255 : (byte)Math.Floor(opacity * 255);
                    }

                    //cleanup non-active tails
                    CleanPersistanceList(targetToDraw);

                    // Second pass, after the cleanup, so only live elements are moved: each one is
                    // rotated and translated by the sensor's own motion since the last frame, so
                    // older positions stay in place relative to the surroundings.
                    if (sensorMotionTransform != null)
                    {
                        for (int i = 0; i < targetToDraw.PersistanceList.Count; i++)
                        {
                            var element = targetToDraw.PersistanceList[i];
                            if (element == null)
                            {
                                continue;
                            }

                            element.Angle -= timeTranslationSensorMotionAngle;

                            // Only X and Y go through the 2D transform; Z is carried over
                            // unchanged.
                            var translation = sensorMotionTransform.OrgToTarget(
                                new Point(element.Translation.X, element.Translation.Y));

                            element.Translation = new Vector3(Convert.ToSingle(translation.X), Convert.ToSingle(translation.Y),
                                element.Translation.Z);
                        }
                    }

                    // Tails are handed to the target map only when tails are shown and the sensor
                    // uses optimized drawing or objects are projected.
                    if (settings.ShowTail && (sensorDrawSettings.OptimizedDrawing || settings.ProjectObjects))
                    {
                        float angle = float.NaN;
                        // Walks from the end of the list to index 0. New elements are inserted at
                        // index 0, so they are added to the map last.
                        for (int i = targetToDraw.PersistanceList.Count - 1; i >= 0; i--)
                        {
                            var element = targetToDraw.PersistanceList[i];
                            var dimensions = element.Dimensions;
                            // Dimensions is a Vector3 struct, so TailZoom scales only this local
                            // copy and leaves the stored element unchanged; the copy feeds
                            // AddTargetToMap.
                            dimensions.Scale(sensorDrawSettings.TailSettings.TailZoom);
                            if (float.IsNaN(element.Angle))
                            {
                                // The fallback angle is computed at most once per target and then
                                // written into every element that has no angle yet, so later
                                // frames reuse it.
                                if (float.IsNaN(angle))
                                {
                                    angle = settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle ?
                                        targetToDraw.isMotionless ? xOffset : targetToDraw.Angle(rotateObjectByVelocityVector) : 0;
                                }

                                element.Angle = angle;
                            }

                            // Sphere elements become ellipses with radius half the X dimension;
                            // all other shapes go to the target map with their color faded by
                            // AgeOpacity.
                            if (element.MeshShape == TargetToDraw.MeshShapes.Sphere)
                            {
                                CreateAndAddTargetEllipse(sensorNumber,
                                    element.Translation.X, element.Translation.Y,
                                    element.Dimensions.X / 2, ColorUtil.AdjustAlpha(element.AgeOpacity, element.Color));
                            }
                            else
                            {
                                AddTargetToMap(sensorNumber, element.Translation, dimensions,
                                    ColorUtil.AdjustAlpha(element.AgeOpacity, element.Color),
                                    float.IsNaN(element.Angle) ? 0 : element.Angle);
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Adds new target to the tail list
        /// </summary>
        public void AddToPersistenceList(TailDrawingSettings tds, TargetToDraw targetToDraw, byte alpha, HeightDrawingFilter hdf)
        {
            // Copies position, color, shape, size and lifetime from the live target, so the tail
            // entry keeps this frame's state when the target changes later.
            var plelement = new TargetToDraw.PersistanceListElement();
            plelement.TimeToDieTicks = targetToDraw.TimeToDieTicks;
            plelement.IsActive = true;
            plelement.Translation = targetToDraw.Translation;
            // Applies the height color filter to the target's height (Z), if there is one, then
            // sets the sensor's alpha value.
            plelement.Color = ColorUtil.AdjustAlpha(alpha, hdf?.GetColor(targetToDraw.Color, targetToDraw.Translation.Z, true) ?? targetToDraw.Color);
            // ForcePointObjects makes every tail entry a unit sphere, whatever the target's shape
            // and size.
            plelement.MeshShape = tds.ForcePointObjects ? TargetToDraw.MeshShapes.Sphere : targetToDraw.MeshShape;
            plelement.Dimensions = tds.ForcePointObjects ? new Vector3(1, 1, 1) :
                new Vector3(targetToDraw.Dimensions.X, targetToDraw.Dimensions.Y, targetToDraw.Dimensions.Z);
            plelement.PersistanceDuration = targetToDraw.PersistanceDuration;

            // The update pass and this method both change the list, so inserts happen under the
            // same lock.
            lock (persistenceListLock)
            {
                // Index 0 always holds the newest entry.
                if (targetToDraw.PersistanceList.Any())
                {
                    targetToDraw.PersistanceList.Insert(0, plelement);
                }
                else
                {
                    targetToDraw.PersistanceList.Add(plelement);
                }
            }
        }

        /// <summary>
        /// Thins a tail for drawing once the number of elements reaches MaxVisiblePLE. Nothing is
        /// thinned while the count passed in is below that limit or the tail is empty after
        /// cleanup.
        /// </summary>
        private void CheckSetMaxPersistanceList(TargetToDraw targetToDraw, int nrPersistanceElements)
        {
            CleanPersistanceList(targetToDraw);
            // The count passed in is compared with the limit; the list's own length is used only
            // for spacing.
            if (nrPersistanceElements < MaxVisiblePLE || !targetToDraw.PersistanceList.Any())
            {
                return;
            }

            //Calculate Decimation for Drawing only
            float decimation = (float)targetToDraw.PersistanceList.Count * MaxVisiblePLE / nrPersistanceElements /
                               targetToDraw.PersistanceList.Count;
            // The list length cancels out, so decimation is MaxVisiblePLE / nrPersistanceElements.
            // For example, 100 / 200 gives 0.5.
            if (targetToDraw.PersistanceList.Count < decimation)
            {
                return;
            }

            //Loop on decimated PersistanceList
            long youngTime = targetToDraw.PersistanceList[targetToDraw.PersistanceList.Count - 1].TimeToDieTicks;
            // Index 0 is the most recently inserted entry and the last index the earliest, so
            // oldTime is normally the larger value.
            long oldTime = targetToDraw.PersistanceList[0].TimeToDieTicks;
            // Spaces the kept entries evenly over the time span. For example, a span of 1,000,000
            // ticks with Count 10 and decimation 0.5 gives a step of 200,000 ticks.
            long subTimeInTicks = (long)((oldTime - youngTime) / (targetToDraw.PersistanceList.Count * decimation));
            long currentIterationTime = youngTime + subTimeInTicks;
            // Starts next to the last entry, which is always kept, and moves toward index 0. An
            // entry whose death time falls below the running threshold is removed; otherwise it is
            // kept and the threshold moves up one step.
            for (int i = targetToDraw.PersistanceList.Count - 2; i >= 0; i--)
            {
                // if something strange has happened with the data, e.g. the tailfigures time is now < last time of a target, kill the tail of the target
                if (subTimeInTicks < 0)
                {
                    // A negative step means the death times are out of order, so the whole tail is
                    // discarded.
                    targetToDraw.PersistanceList.Clear();
                    return;
                }

                if (targetToDraw.PersistanceList[i].TimeToDieTicks < currentIterationTime)
                {
                    targetToDraw.PersistanceList.RemoveAt(i);
                }
                else
                {
                    currentIterationTime = currentIterationTime + subTimeInTicks;
                }

                // Once the threshold passes the newest death time, no further entries can be
                // removed.
                if (currentIterationTime > oldTime)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// True only when the background image dialog exists and is in online mode; every other
        /// case counts as file-based.
        /// </summary>
        private bool loadedFromWWW
        {
            get
            {
                if (bgiDlg == null) return false;
                return bgiDlg.OnlineMode;
            }
        }

        /// <summary>
        /// Draws the background quad using the texture and vertex buffer that SetUpBGImageRendering
        /// and SetupImageStretching prepared, under the same lock that guards their replacement.
        /// </summary>
        protected virtual void RenderBackgroundImage()
        {
            lock (bgiImageTextureLock)
            {

                if (device == null || bgImageVertexBuffer == null || bgImageTexture == null)
                {
                    return;
                }
                // In online mode nothing is drawn until an origin point and a loaded bitmap are
                // both present.
                if (loadedFromWWW)
                {
                    if (originPoint.IsEmpty || bgiDlg.LoadedBitmap == null)
                    {
                        return;
                    }
                }

                // Texture stage 0 is cleared even when ShowImage is off, so no stale texture stays
                // bound for later draws.
                device.SetTexture(0, null);

                if (!settings.BackGroundImageSettings.ShowImage)
                {
                    return;
                }

                device.VertexFormat = CustomVertex.PositionTextured.Format;

                var world = Trafo3D.Identity;

                var translation = loadedFromWWW ?
                                         GetOnlineBGImageTranslation() :
                                         GetBGImageTranslation();

                // Online images are never rotated; file images use RotationAngle, converted from
                // degrees to radians.
                var rotation = Trafo3D.RotationZ(Convert.ToSingle(loadedFromWWW
                                            ? 0
                                            : settings.BackGroundImageSettings.RotationAngle * Math.PI / 180));


                // Direct3D matrices apply left to right, so the quad is rotated first, then
                // translated, then scaled by the view's X/Y scaling.
                device.Transform.World = world * rotation * translation * Trafo3D.Scaling(settings.ScalingX, settings.ScalingY, 1);

                // Below 0.96 the image is treated as translucent; at 0.96 or higher it is drawn
                // opaque, with lighting off.
                bool opacityChanged = settings.BackGroundImageSettings.Opacity < 0.96;

                var oldMaterial = device.Material;
                var oldMaterialSource = device.RenderState.DiffuseMaterialSource;

                if (opacityChanged)
                {
                    var material = new Material();
                    // Alpha is 255 × Opacity, truncated, so 0.5 gives 127. Using the same white
                    // value for diffuse, ambient and emissive lets the texture colors through
                    // unchanged while only alpha changes.
                    material.Diffuse = Color.FromArgb((int)(0xFF * settings.BackGroundImageSettings.Opacity), 255, 255, 255);
                    material.Ambient = material.Diffuse;
                    material.Emissive = material.Diffuse;
                    device.Material = material;

                    device.RenderState.AlphaBlendEnable = true;
                    device.RenderState.SourceBlend = Blend.SourceAlpha;
                    device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                    device.RenderState.DiffuseMaterialSource = ColorSource.Material;

                    device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
                    device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
                }

                // Lighting is switched on only in translucent mode, because the material's diffuse
                // alpha reaches the pixels only through lighting.
                device.RenderState.Lighting = opacityChanged;
                device.SetTexture(0, bgImageTexture);
                device.SetStreamSource(0, bgImageVertexBuffer, 0);
                // Four vertices in a triangle strip form the two triangles of the quad.
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                device.SetTexture(0, null);

                // The previous material and its source are put back so later draws are not tinted
                // by the background's material.
                if (opacityChanged)
                {
                    device.Material = oldMaterial;
                    device.RenderState.DiffuseMaterialSource = oldMaterialSource;
                }
            }
        }

        /// <summary>
        /// Online images sit at the origin; derived views can override this to place them
        /// elsewhere.
        /// </summary>
        protected virtual Trafo3D GetOnlineBGImageTranslation()
        {
            return Trafo3D.Translation(new Vector3(0, 0, 0));
        }

        /// <summary>
        /// File images are placed at PositionX/PositionY from the settings.
        /// </summary>
        protected virtual Trafo3D GetBGImageTranslation()
        {
            return Trafo3D.Translation(new Vector3(
                settings.BackGroundImageSettings.PositionX, settings.BackGroundImageSettings.PositionY, 0));
        }

        /// <summary>
        /// Rebuilds the background texture from scratch. It does nothing while the control or its
        /// SmartFrameForm parent is hidden.
        /// </summary>
        internal void SetUpBGImageRendering()
        {
            try
            {
                if (!Visible || Parent is SmartFrameForm && ((SmartFrameForm)Parent).IsHidden)
                {
                    return;
                }

                // The old texture is disposed and the size reset under the render lock, so
                // RenderBackgroundImage never draws a disposed texture.
                lock (bgiImageTextureLock)
                {
                    bgImageWidth = bgImageHeight = 0;
                    if (bgImageTexture != null)
                    {
                        bgImageTexture.Dispose();
                        bgImageTexture = null;
                    }
                }

                // The old texture is released before this check, so turning ShowImage off frees
                // the texture memory.
                if (null == device || settings == null || !settings.BackGroundImageSettings.ShowImage)
                {
                    return;
                }

                // An online bitmap is used when one is loaded; otherwise the image is read from
                // ImagePath.
                if (loadedFromWWW && bgiDlg != null && bgiDlg.LoadedBitmap != null)
                {
                    loadTextureFromWWWBitmap();
                }
                else
                {
                    loadTextureFromFile(settings.BackGroundImageSettings.ImagePath);
                }
            }
            catch (Exception e)
            {
                // Any failure switches the image off, so the failure is not repeated on every
                // call, and is reported as a warning.
                settings.BackGroundImageSettings.ShowImage = false;
                ErrorManager.Instance.HandleException(e, SwitchLevel.Warning);
            }
        }

        /// <summary>
        /// Builds the texture from the dialog's bitmap, halving its size after each failed attempt.
        /// </summary>
        private void loadTextureFromWWWBitmap()
        {
            Texture texture = null;

            try
            {
                // Works on a clone, disposed at the end of the using block, instead of the
                // dialog's own bitmap.
                using (var originalBitmap = (Bitmap)bgiDlg.LoadedBitmap.Clone())
                {
                    // The original size is kept even if a smaller bitmap is loaded, so
                    // SetupImageStretching sizes the quad in meters from the real pixel count.
                    bgImageHeight = originalBitmap.Height;
                    bgImageWidth = originalBitmap.Width;

                    int sizefactor = 1;
                    // Tries factors 1, 2, 4, … up to MAX_DIV_FACTOR until the device accepts a
                    // texture.
                    while ((null == texture) && (sizefactor <= MAX_DIV_FACTOR))
                    {
                        try
                        {
                            if (1.Equals(sizefactor))
                            {
                                texture = Texture.FromBitmap(device, originalBitmap, 0, Pool.Managed);
                            }
                            else
                            {
                                Bitmap resizedBitmap = null;
                                try
                                {
                                    // The Bitmap constructor that takes a Size rescales the image
                                    // to the reduced dimensions.
                                    resizedBitmap = new Bitmap(originalBitmap,
                                        new Size((int)(bgImageWidth / sizefactor),
                                            (int)(bgImageHeight /
                                                  sizefactor)));
                                    texture = Texture.FromBitmap(device, resizedBitmap, 0, Pool.Managed);
                                }
                                finally
                                {
                                    if (resizedBitmap != null)
                                    {
                                        resizedBitmap.Dispose();
                                        resizedBitmap = null;
                                    }
                                }

                            }
                        }
                        catch
                        {
                            // Failures are silent except on the last allowed factor, which reports
                            // an invalid format.
                            if (sizefactor >= MAX_DIV_FACTOR)
                            {
                                ErrorManager.Instance.HandleError(Modules.View.TargetDraw.Properties.Resources.BGI_InvalidFormat,
                                    SwitchLevel.Error);
                            }
                        }
                        finally
                        {
                            // Runs in the finally block, so the factor doubles after a failure as
                            // well and the loop is bounded.
                            sizefactor *= 2;
                        }
                    }

                    if (texture == null)
                    {
                        return; //faulty Image Data
                    }

                    // The device may store the texture smaller than the source; if it does, a
                    // poor-quality warning reports both sizes.
                    var surfaceDescription = texture.GetLevelDescription(0);
                    if (bgImageHeight > surfaceDescription.Height || bgImageWidth > surfaceDescription.Width)
                    {
                        ErrorManager.Instance.HandleError(string.Format(Modules.View.TargetDraw.Properties.Resources.msg_WarningImagePoorQuality,
                            settings.BackGroundImageSettings.ImagePath, bgImageWidth, bgImageHeight, surfaceDescription.Width,
                            surfaceDescription.Height), SwitchLevel.Warning);
                    }

                    SetupImageStretching();
                }
            }
            catch
            {
                texture?.Dispose();
                texture = null;

                ErrorManager.Instance.HandleError(Modules.View.TargetDraw.Properties.Resources.BGI_InvalidFormat, SwitchLevel.Error);
            }
            finally
            {
                // The texture is published only here, after loading finished. If no texture could
                // be made, ShowImage is turned off, and a repaint is requested either way.
                if (null != texture)
                {
                    bgImageTexture = texture;
                }
                else
                {
                    settings.BackGroundImageSettings.ShowImage = false;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Loads a background texture from disk, shrinking it until the loader succeeds or the
        /// image would become too small.
        /// </summary>
        private void loadTextureFromFile(string fileName)
        {
            // A missing file returns before the try block, so ShowImage stays as it is and no
            // repaint is requested.
            if (!File.Exists(fileName))
            {
                return;
            }

            Texture texture = null;

            try
            {
                using (FileStream originalBitmapStream = File.OpenRead(fileName))
                {
                    //we use BitmapFrame here to avoid the error caused by wrong colorprofiles and its parsing
                    BitmapDecoder decoder = BitmapDecoder.Create(originalBitmapStream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
                    // Only the first frame's pixel size is read here; the texture itself is loaded
                    // from the file again below.
                    bgImageHeight = decoder.Frames[0].PixelHeight;
                    bgImageWidth = decoder.Frames[0].PixelWidth;
                }

                try
                {
                    var height = (int)bgImageHeight;
                    var width = (int)bgImageWidth;
                    int elements = height * width;
                    // Above MAX_DIM pixels the factor is floor(pixels / MAX_DIM) + 1. For example,
                    // 2.5 × MAX_DIM pixels gives factor 3, so each side is divided by 3.
                    int sizefactor = (elements > MAX_DIM) ? ((elements + MAX_DIM) / MAX_DIM) : 1;
                    

                    // Unlike the online loader, the factor grows by one per attempt.
                    while ((null == texture))
                    {
                        try
                        {
                            // Loads one mip level in 32-bit ARGB into the managed pool with linear
                            // filtering. A color key of 0 turns color keying off.
                            texture = TextureLoader.FromFile(device, fileName, width / sizefactor, height / sizefactor, 1,
                                0, Format.A8R8G8B8, Pool.Managed, Filter.Linear, Filter.None, 0);
                        }
                        catch
                        {
                            //TextureLoader couldn't load it 
                        }
                        // Stops when the next factor would make the shorter side smaller than 50
                        // pixels. For example, a 3000-pixel side stops at factor 61, giving 49.
                        sizefactor++;

                        //cant load it
                        if (50 > Math.Min(width / sizefactor, height / sizefactor)) break;
                    }

                    // Only a successful load builds the quad; failures fall through to the finally
                    // block, which turns the image off.
                    if (null != texture)
                    {
                        SetupImageStretching();
                    }
                }
                catch
                {
                    texture?.Dispose();
                    texture = null;

                    ErrorManager.Error(Modules.View.TargetDraw.Properties.Resources.BGI_InvalidFormat);
                }
            }
            catch
            {
                texture?.Dispose();
                texture = null;

                ErrorManager.Error(Modules.View.TargetDraw.Properties.Resources.BGI_InvalidFormat);
            }
            finally
            {
                // As in the online loader, the texture is published, or ShowImage cleared, only at
                // the end, followed by a repaint.
                if (null != texture)
                {
                    bgImageTexture = texture;
                }
                else
                {
                    settings.BackGroundImageSettings.ShowImage = false;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Builds the quad that carries the background image, sized in meters from the pixel size
        /// and the pixels-per-meter value.
        /// </summary>
        private void SetupImageStretching()
        {
            try
            {
                if (device != null && settings != null && settings.BackGroundImageSettings.ShowImage &&
                    bgImageHeight > 0 && bgImageWidth > 0)
                {
                    // Online images take their scale from the dialog, file images from the
                    // settings.
                    float ppm = loadedFromWWW ? bgiDlg.PixelPerMeter : settings.BackGroundImageSettings.PixelPerMeter;

                    // For example, 1000 × 500 pixels at 10 ppm give a height of 100 and a width of
                    // 50. The height goes on X and the width on Y.
                    float height = bgImageHeight / ppm;
                    float width = bgImageWidth / ppm;

                    // Any previous quad buffer is disposed before a new one replaces it.
                    if (bgImageVertexBuffer != null) bgImageVertexBuffer.Dispose();
                    bgImageVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, device, Usage.WriteOnly,
                        CustomVertex.PositionTextured.Format, Pool.Managed);

                    var vertexData = (CustomVertex.PositionTextured[])bgImageVertexBuffer.Lock(0, 0);

                    // All four vertices share this fixed depth.
                    float zValue = -0.35f;

                    // BottomRight places the quad with one corner at the local origin, spanning
                    // 0..height on X and 0..width on Y. Mid, which online mode always uses,
                    // centers it on the origin. For other position types no vertex positions are
                    // written.
                    if (!loadedFromWWW && settings.BackGroundImageSettings.PositionType == BackGroundImageSettings.BGIPositionsTypes.BottomRight)
                    {
                        // The texture coordinates of each corner are set together with its
                        // position, and the index order 0–3 forms the triangle strip drawn by
                        // RenderBackgroundImage.
                        vertexData[3].Position = new Vector3(height, width, zValue);
                        vertexData[3].Tu = 0;
                        vertexData[3].Tv = 0;

                        vertexData[2].Position = new Vector3(height, 0, zValue);
                        vertexData[2].Tu = 1;
                        vertexData[2].Tv = 0;

                        vertexData[1].Position = new Vector3(0, width, zValue);
                        vertexData[1].Tu = 0;
                        vertexData[1].Tv = 1;

                        vertexData[0].Position = new Vector3(0, 0, zValue);
                        vertexData[0].Tu = 1;
                        vertexData[0].Tv = 1;
                    }
                    else if (loadedFromWWW || BackGroundImageSettings.BGIPositionsTypes.Mid == settings.BackGroundImageSettings.PositionType)
                    {
                        vertexData[3].Position = new Vector3(height / 2, width / 2, zValue);
                        vertexData[3].Tu = 0;
                        vertexData[3].Tv = 0;

                        vertexData[2].Position = new Vector3(height / 2, -width / 2, zValue);
                        vertexData[2].Tu = 1;
                        vertexData[2].Tv = 0;

                        vertexData[1].Position = new Vector3(-height / 2, width / 2, zValue);
                        vertexData[1].Tu = 0;
                        vertexData[1].Tv = 1;

                        vertexData[0].Position = new Vector3(-height / 2, -width / 2, zValue);
                        vertexData[0].Tu = 1;
                        vertexData[0].Tv = 1;
                    }

                    //create a CLONE!
                    vertexData = (CustomVertex.PositionTextured[])vertexData.Clone();

                    // Unlock uploads the written vertices to the buffer.
                    bgImageVertexBuffer.Unlock();
                }
            }
            catch (Exception e)
            {
                ErrorManager.Exception(e, SwitchLevel.Warning);
            }
        }

        /// <summary>
        /// Creates one line-list vertex buffer for all guide lines, two vertices per line. Nothing
        /// is created without a device or guide lines.
        /// </summary>
        private void SetUpGuideLineRendering()
        {
            if (device == null) return;
            if (settings == null || settings.GuideLines.Count <= 0) return;

            guideLineVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalColored),
                settings.GuideLines.Count * 2, device, Usage.WriteOnly, CustomVertex.PositionNormalColored.Format,
                Pool.Managed);

            guideLineVertices = new CustomVertex.PositionNormalColored[settings.GuideLines.Count * 2];

            int i = 0;
            foreach (var gline in settings.GuideLines)
            {
                guideLineVertices[i].X = gline.XStart;
                guideLineVertices[i].Y = gline.YStart;
                guideLineVertices[i].Color = gline.Color.ToArgb();
                // A fixed +Z normal gives the vertex format a normal; Z itself stays at its
                // default.
                guideLineVertices[i].Normal = new Vector3(0, 0, 1);
                i++;

                guideLineVertices[i].X = gline.XEnd;
                guideLineVertices[i].Y = gline.YEnd;
                guideLineVertices[i].Color = gline.Color.ToArgb();
                guideLineVertices[i].Normal = new Vector3(0, 0, 1);
                i++;
            }

            guideLineVertexBuffer.SetData(guideLineVertices, 0, LockFlags.None);
        }

        private void RenderGuidelines()
        {
            if (!settings.ShowGuideLines || guideLineVertexBuffer == null) return;

            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.Transform.World = GetScaledWorld(false);
            device.SetStreamSource(0, guideLineVertexBuffer, 0);
            // In a line list each primitive takes two vertices, so the primitive count equals the
            // number of guide lines.
            device.DrawPrimitives(PrimitiveType.LineList, 0, settings.GuideLines.Count);
        }

        /// <summary>
        /// Draws the outline of one sensor's beam as line strips from that sensor's vertex buffer.
        /// It returns early when beam display is off or the sensor has no buffer or vertices.
        /// </summary>
        protected virtual void ShowSymbolicBeam(int iSensor)
        {
            if (!settings.ShowSensorBeamsSymbolic && !settings.ShowBeamOnPlane)
            {
                return;
            }

            if (sensorBeamVertexBuffer == null || sensorBeamVertexBuffer.GetLength(0) <= iSensor ||
                sensorBeamVertexBuffer[iSensor] == null || sensorBeamVertices[iSensor] == null)
            {
                return;
            }

            // When a state color exists for the sensor, every vertex is recolored and the buffer
            // is uploaded again before drawing.
            if (lastStateColorList != null && lastStateColorList.Count > iSensor)
            {
                for (int i = 0; i < sensorBeamVertices[iSensor].Length; i++)
                {
                    sensorBeamVertices[iSensor][i].Color = lastStateColorList[iSensor].ToArgb();
                }
                sensorBeamVertexBuffer[iSensor].SetData(sensorBeamVertices[iSensor], 0, LockFlags.None);
            }

            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.Transform.World = GetScaledWorld(false);
            device.SetStreamSource(0, sensorBeamVertexBuffer[iSensor], 0);

            // Beams with more than five vertices draw the first five as one strip of four
            // segments, then separate two-vertex segments starting at vertex 5 and at vertex 7
            // when there are enough vertices.
            if (sensorBeamVertices[iSensor].Length > 5)
            {
                device.DrawPrimitives(PrimitiveType.LineStrip, 0, 4);
                if (sensorBeamVertices[iSensor].Length >= 7)
                {
                    device.DrawPrimitives(PrimitiveType.LineStrip, 5, 1);
                }
                if (sensorBeamVertices[iSensor].Length >= 9)
                {
                    device.DrawPrimitives(PrimitiveType.LineStrip, 7, 1);
                }
            }
            else
            {
                // Shorter beams are drawn as one strip through all their vertices.
                device.DrawPrimitives(PrimitiveType.LineStrip, 0, sensorBeamVertices[iSensor].Length - 1);
            }
        }

        /// <summary>
        /// Draws a beam diagram image as a textured, alpha-blended quad at the sensor. UCD beams,
        /// hidden diagrams and beam types without a loaded texture are skipped.
        /// </summary>
        protected virtual void ShowBeam3DDiagramm(SensorDrawingSettings sensorSettings, int iSensor)
        {
            if (sensorSettings.SensorBeamType == SensorBeamTypes.UCD)
            {
                return;
            }

            if (!settings.ShowSensorBeamsDiagram ||
                !loadedSensorBeamImages.ContainsKey(sensorSettings.SensorBeamType) ||
                null == loadedSensorBeamImages[sensorSettings.SensorBeamType].ImageTexture)
            {
                return;
            }

            device.SetTexture(0, null);
            device.VertexFormat = CustomVertex.PositionTextured.Format;

            var world = Trafo3D.Identity;
            // Rotates by the sensor's offset angle, already in radians, plus the image's
            // CorrectionAngle converted from degrees, then moves the quad to the sensor's X/Y
            // position.
            var rotation = Trafo3D.RotationZ(Convert.ToSingle(sensorPositions[iSensor].XOffsetAngleRadWithAlignment +
                                    loadedSensorBeamImages[sensorSettings.SensorBeamType].CorrectionAngle * Math.PI / 180));
            var translation = Trafo3D.Translation(sensorPositions[iSensor].Position.X, sensorPositions[iSensor].Position.Y, 0);
            device.Transform.World = world * rotation * translation * Trafo3D.Scaling(settings.ScalingX, settings.ScalingY, 1);

            device.SetTexture(0, loadedSensorBeamImages[sensorSettings.SensorBeamType].ImageTexture);
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            // Alpha is taken from the texture, so transparent parts of the diagram image let the
            // scene show through.
            device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            device.RenderState.Lighting = false;

            device.SetStreamSource(0, loadedSensorBeamImages[sensorSettings.SensorBeamType].ImageAlignmentVertexBuffer, 0);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            device.SetTexture(0, null);
        }

        /// <summary>
        /// Base views treat every sensor beam as visible; derived views can override this.
        /// </summary>
        protected virtual bool isSensorBeamVisible(int iSensor)
        {
            return true;
        }
    }
}
