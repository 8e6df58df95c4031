/*
 * Draws overlays into the DirectX scene: alarm zone and camera range outlines with their labels, a
 * marker and text for the most recent alarm, the lane layout with stripes, alert lanes and range
 * lines, and named polygons. The Update* methods store data handed in from outside in fields, and
 * the Render* methods read those fields on each frame; a render step draws nothing until its field
 * has been set. Every outline is drawn through CheckAndDrawLines, which must run between
 * Line3D.Begin and End. Before drawing, CheckAndDrawLines removes or replaces points that are NaN
 * or lie beyond the far plane. RenderLanes keeps computed lane, stripe and range line coordinates
 * in fields and recomputes them only when LaneCalcValues.ValuesChanged is set, which it sets
 * itself when a tracked setting differs from its remembered last* value. Text labels are placed by
 * projecting a world point to screen pixels and are drawn only when the projected Z is below 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using Color = System.Drawing.Color;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl : DirectXBase, IWorldScreen, IViewProjection
    {
        /// <summary>
        /// Draws each zone stored by UpdateAlarmZoneAreas as a closed outline, and optionally its
        /// name. It returns at once when the setting is off or no zone list has been supplied yet.
        /// </summary>
        private void RenderAlarmZones()
        {
            if (!settings.ShowAlarmZones || lastAlarmZoneAreas == null)
            {
                return;
            }

            
            Matrix identity = Matrix.Identity;
            // The identity world matrix passes zone coordinates unchanged into view and
            // projection, so zones are not scaled the way RenderLanes scales its lines with
            // GetScaledWorld.
            var lineMatrix = identity * View * Projection;

            // render obstacle zone border
            foreach (AlarmZoneSettings alarmZoneSetting in lastAlarmZoneAreas)
            {
                
                // Line3D.Width is shared by all outlines, so each zone sets it before Begin.
                // PreAlarm zones use their own Thickness, BlockedArea zones use 2, and every other
                // state uses 3.
                switch (alarmZoneSetting.State)
                {
                    case AlarmZoneSettings.AlarmZoneStates.PreAlarm:
                        Line3D.Width = alarmZoneSetting.Thickness;
                        break;
                    case AlarmZoneSettings.AlarmZoneStates.BlockedArea:
                        Line3D.Width = 2;
                        break;
                    default:
                        Line3D.Width = 3;
                        break;
                }

                // The array has one extra slot so the first corner can be repeated and the outline
                // closes. For 4 corners the length is 5 and nameIndex is (4+1)/2 = 2, so the
                // default label sits on the third corner.
                var vector3 = new Vector3[alarmZoneSetting.Coordinates.Count + 1];
                var nameIndex = (alarmZoneSetting.Coordinates.Count + 1) / 2;
                for (var i = 0; i < alarmZoneSetting.Coordinates.Count; i++)
                {
                    vector3[i].X = alarmZoneSetting.Coordinates[i].X;
                    vector3[i].Y = alarmZoneSetting.Coordinates[i].Y;
                    vector3[i].Z = 0;
                }

                // With no coordinates the array has length 1 and nothing is copied, so the Length
                // check below skips drawing. A single coordinate still gives two entries: the
                // point and its copy.
                if (alarmZoneSetting.Coordinates.Count > 0)
                {
                    vector3[alarmZoneSetting.Coordinates.Count].X = alarmZoneSetting.Coordinates[0].X;
                    vector3[alarmZoneSetting.Coordinates.Count].Y = alarmZoneSetting.Coordinates[0].Y;
                    vector3[alarmZoneSetting.Coordinates.Count].Z = 0;
                }

                if (vector3.Length > 1)
                {
                    // Any exception while drawing one zone is swallowed and the loop continues
                    // with the next zone. Calling End in finally keeps Begin and End paired even
                    // when drawing throws.
                    try
                    {
                        Line3D.Begin();
                        CheckAndDrawLines(vector3, lineMatrix, alarmZoneSetting.AlarmZoneColor);
                    }
                    catch
                    {
                        // ignored
                    }
                    finally
                    {
                        Line3D.End();
                    }
                }

                // render obstacle zone name
                if (!alarmZoneSetting.ShowAlarmZoneNames && !(alarmZoneSetting.DependsOnTime && alarmZoneSetting.ShowActiveTime))
                {
                    // A label is needed when names are enabled, or when the zone depends on time
                    // and its active time is to be shown.
                    continue;
                }

                var font = getFont(alarmZoneSetting.AlarmZoneNameFont);
                if (null == font)
                {
                    continue;
                }
                
                Vector3 translation;
                // A drawing position of (-1,-1) selects the automatic placement at vertex
                // nameIndex. The Count check keeps an empty zone from using that vertex, so an
                // empty zone with (-1,-1) falls through to the else branch and places its text at
                // (-1,-1).
                if (alarmZoneSetting.AlarmZoneNameDrawingPosition.X == -1 &&
                    alarmZoneSetting.AlarmZoneNameDrawingPosition.Y == -1 &&
                    alarmZoneSetting.Coordinates.Count > 0)
                {
                    translation = new Vector3(vector3[nameIndex].X, vector3[nameIndex].Y, 0);
                }
                else
                {
                    translation = new Vector3(alarmZoneSetting.AlarmZoneNameDrawingPosition.X,
                        alarmZoneSetting.AlarmZoneNameDrawingPosition.Y, 0);
                }

                identity = Matrix.Identity;
                identity *= Matrix.Translation(translation);
                device.Transform.World = identity;

                var textVec = new Vector3(0, 0, 0);
                // The projection receives the translation as its own world matrix, so textVec
                // becomes the screen pixel of the label anchor, whatever the device world
                // transform is.
                textVec.Project(device.Viewport, Projection, View, Matrix.Translation(translation));
                // A projected Z of 1 or more lies at or beyond the far plane, and such labels are
                // skipped.
                if (textVec.Z < 1)
                {
                    font.DrawText(null, alarmZoneSetting.DisplayText,
                        new Point((int)textVec.X, (int)textVec.Y),
                        alarmZoneSetting.AlarmZoneColor);
                }
            }
        }

        /// <summary>
        /// Works like RenderAlarmZones, but every outline has width 1 and the label is "Cam"
        /// followed by the range's position in the list.
        /// </summary>
        private void RenderCameraRanges()
        {
            if (!settings.ShowCameraRanges || lastCameraRanges == null)
            {
                return;
            }


            Matrix identity = Matrix.Identity;
            var lineMatrix = identity * View * Projection;

            // render camera ranges border
            int cameraIndex = 0;
            // cameraIndex counts every range in list order, including ranges without a label, so
            // the third range is always labelled "Cam2".
            foreach (CameraRangeSettings cameraRange in lastCameraRanges)
            {
                
                Line3D.Width = 1;

                var vector3 = new Vector3[cameraRange.Coordinates.Count + 1];
                var nameIndex = (cameraRange.Coordinates.Count + 1) / 2;
                for (var i = 0; i < cameraRange.Coordinates.Count; i++)
                {
                    vector3[i].X = cameraRange.Coordinates[i].X;
                    vector3[i].Y = cameraRange.Coordinates[i].Y;
                    vector3[i].Z = 0;
                }

                if (cameraRange.Coordinates.Count > 0)
                {
                    vector3[cameraRange.Coordinates.Count].X = cameraRange.Coordinates[0].X;
                    vector3[cameraRange.Coordinates.Count].Y = cameraRange.Coordinates[0].Y;
                    vector3[cameraRange.Coordinates.Count].Z = 0;
                }

                if (vector3.Length > 1)
                {
                    try
                    {
                        Line3D.Begin();
                        CheckAndDrawLines(vector3, lineMatrix, cameraRange.CameraZoneColor);
                    }
                    catch
                    {
                        // ignored
                    }
                    finally
                    {
                        Line3D.End();
                    }
                }

                // render camera range name
                if (cameraRange.ShowCameraZoneNames)
                {
                    var font = getFont(cameraRange.CameraZoneNameFont);
                    if (null != font)
                    {
                        Vector3 translation;
                        // There is no coordinate-count check here. With an empty list nameIndex is
                        // (0+1)/2 = 0, and vector3[0] is a default zero vector, so the label lands
                        // at the origin.
                        if (cameraRange.CameraZoneNameDrawingPosition.X == -1 &&
                            cameraRange.CameraZoneNameDrawingPosition.Y == -1)
                        {
                            translation = new Vector3(vector3[nameIndex].X, vector3[nameIndex].Y, 0);

                        }
                        else
                        {
                            translation = new Vector3(cameraRange.CameraZoneNameDrawingPosition.X,
                                cameraRange.CameraZoneNameDrawingPosition.Y, 0);
                        }

                        identity = Matrix.Identity;
                        identity *= Matrix.Translation(translation);
                        device.Transform.World = identity;

                        var textVec = new Vector3(0, 0, 0);
                        textVec.Project(device.Viewport, Projection, View,
                            Matrix.Translation(translation));
                        if (textVec.Z < 1)
                        {
                            font.DrawText(null, "Cam" + cameraIndex.ToString(),
                                new Point((int)textVec.X, (int)textVec.Y),
                                cameraRange.CameraZoneColor);
                        }
                    }
                }

                cameraIndex += 1;
            }
        }

        /// <summary>
        /// Draws nothing until UpdateAlarm has received a non-empty list. After that it draws a
        /// black cross at the alarm position, then the alarm's text beside it.
        /// </summary>
        private void RenderLastAlarm()
        {
            if (null == lastAlarm)
            {
                return;
            }

            var crossSize = 1.0f; // value as unit in meters

            // The cross line thickness is in pixels.
            var crossLineThickness = 2;

            DrawCross(lastAlarm.Position, crossSize, crossLineThickness, Color.Black);

            DrawAlarmText(lastAlarm);
        }

        private void DrawAlarmText(Alarm lastAlarm)
        {
            var font = getFont(alarmFont);
            if (null == font)
            {
                return;
            }

            Matrix identity = Matrix.Identity;
            identity *= Matrix.Translation(new Vector3(lastAlarm.Position.X, lastAlarm.Position.Y, 0));
            device.Transform.World = identity;

            var textVec = new Vector3(0, 0, 0);
            textVec.Project(device.Viewport, Projection, View,
                Matrix.Translation(new Vector3(lastAlarm.Position.X, lastAlarm.Position.Y, 0)));

            if (textVec.Z < 1)
            {
                font.DrawText(null, lastAlarm.Date, new Point((int)textVec.X + 10, (int)textVec.Y + 10),
                    Color.Black);
                font.DrawText(null, lastAlarm.Time, new Point((int)textVec.X + 10, (int)textVec.Y + 25),
                    Color.Black);
                font.DrawText(null, lastAlarm.ZoneName, new Point((int)textVec.X + 10, (int)textVec.Y + 40),
                    Color.Black);
            }
        }

        /// <summary>
        /// Works in stages. It first detects setting changes, then recomputes the cached curve,
        /// stripe and range line coordinates if needed, and finally draws the lane boundaries, the
        /// alert lane quads and the range lines with their distance labels.
        /// </summary>
        protected virtual void RenderLanes()
        {
            var laneSettings = settings.AutomotiveSettings.LaneSettings;
            // A change in the lane count only marks the cached values for recomputation. The
            // boundary offsets themselves are derived from NumberOfLanes on each frame further
            // down.
            if (lastNumberOfLanes != laneSettings.NumberOfLanes)
            {
                laneSettings.LaneCalcValues.ValuesChanged = true;
                lastNumberOfLanes = laneSettings.NumberOfLanes;
            }

            // The curve lists must hold NumberOfSegments+1 points. When the segment count changes,
            // laneLinePoints is cleared as well. Its arrays get their size only when they are
            // created, so keeping an older, shorter array would make the copy loop in the draw
            // stage run past its end.
            if (laneCurveYValues.Count != laneSettings.NumberOfSegments + 1 ||
                laneCurveXValues.Count != laneSettings.NumberOfSegments + 1)
            {
                laneCurveYValues.Clear();
                laneCurveXValues.Clear();
                laneLinePoints.Clear();
                laneSettings.LaneCalcValues.ValuesChanged = true;
            }

            // A zero LaneCalcValues.LaneWidth forces a recompute.
            if (laneSettings.LaneCalcValues.LaneWidth == 0)
            {
                laneSettings.LaneWidth = settings.AutomotiveSettings.LaneSettings.LaneWidth;
                laneSettings.LaneCalcValues.ValuesChanged = true;
            }


            // The last* fields remember the values of the previous recompute. Updating them here
            // means a later frame recomputes again only if one of these settings changes again.
            if (lastLaneStart != laneSettings.LaneStart ||
                lastLaneEnd != laneSettings.LaneEnd ||
                lastLaneWidth != laneSettings.LaneWidth)
            {
                lastLaneStart = laneSettings.LaneStart;
                lastLaneEnd = laneSettings.LaneEnd;
                lastLaneWidth = laneSettings.LaneWidth;
                laneSettings.LaneCalcValues.ValuesChanged = true;
            }

            if (lastPosFirstRangeLine != laneSettings.RangeLinesSettings.PosFirstRangeLine ||
                lastPosLastRangeLine != laneSettings.RangeLinesSettings.PosLastRangeLine ||
                lastNumberRangeLines != laneSettings.RangeLinesSettings.NumberRangeLines)
            {
                lastPosFirstRangeLine = laneSettings.RangeLinesSettings.PosFirstRangeLine;
                lastPosLastRangeLine = laneSettings.RangeLinesSettings.PosLastRangeLine;
                lastNumberRangeLines = laneSettings.RangeLinesSettings.NumberRangeLines;
                laneSettings.LaneCalcValues.ValuesChanged = true;
            }

            // Calculate lane coordinates
            var nrSegments = laneSettings.NumberOfSegments;

            // Everything inside this block writes to fields that persist across frames. Frames
            // without changes reuse the stored coordinates.
            if (laneSettings.LaneCalcValues.ValuesChanged)
            {
                // For example, LaneStart 0 and LaneEnd 100 give laneLength 100.
                var laneLength = laneSettings.LaneEnd - laneSettings.LaneStart;
                var laneStart = laneSettings.LaneStart;
                var laneEnd = laneSettings.LaneEnd;
                var fixedCurveLaneLength = false;

                float xValue;
                var yValue = 0.0f;
                float stripeStart = laneSettings.LaneStart;
                // A nonzero CurveRadiusLength switches to the curved layout. In that layout x is
                // measured from 0 along the lane and y comes from CalcYFromRadius.
                if (laneSettings.LaneCalcValues.CurveRadiusLength != 0)
                {
                    fixedCurveLaneLength = true;
                    laneStart = 0;
                    stripeStart = 0;

                    // For example, LaneStart 10 and LaneEnd 110 give a laneEnd of 100, measured
                    // from the new start at 0.
                    if (laneSettings.FixedLaneLength)
                    {
                        // the lane will not go around the curve
                        laneEnd = laneLength;
                    }
                    else
                    {
                        laneLength = laneSettings.LaneCalcValues.CurveRadiusLength;
                        if (settings.AutomotiveSettings.AutomotiveApplication ==
                            AutomotiveSettings.AutomotiveApplications.ACC)
                        {
                            // always starts on the right side, so just use the length
                            laneEnd = laneSettings.LaneCalcValues.CurveRadiusLength;
                        }
                        else
                        {
                            // go from right to left (radius is negative in this case)
                            laneStart = -laneSettings.LaneCalcValues.CurveRadiusLength;
                        }
                    }
                }

                // The lists grow by one entry whenever they are exactly one short, so after the
                // loop both hold nrSegments+1 values. On a straight lane with LaneStart 0, LaneEnd
                // 100 and 4 segments, x becomes 0, 25, 50, 75, 100 and every y is 0.
                for (var i = 0; i < nrSegments + 1; i++)
                {
                    if (laneCurveYValues.Count == i)
                    {
                        laneCurveYValues.Add(0);
                    }

                    if (laneCurveXValues.Count == i)
                    {
                        laneCurveXValues.Add(0);
                    }

                    if (!fixedCurveLaneLength)
                    {
                        yValue = 0;
                        xValue = laneSettings.LaneStart +
                                 (laneSettings.LaneEnd - laneSettings.LaneStart) / nrSegments * i;
                        laneCurveYValues[i] = 0;
                        laneCurveXValues[i] = xValue;
                    }
                    else
                    {
                        // On a curved lane, x is spread evenly from 0 to laneLength and y follows
                        // the curve for each x.
                        yValue = laneSettings.LaneCalcValues.CalcYFromRadius(laneLength / nrSegments * i);
                        xValue = laneLength / nrSegments * i;
                        laneCurveYValues[i] = yValue;
                        laneCurveXValues[i] = xValue;
                    }
                }

                // calculate the stripes
                laneStripeYValues.Clear();
                laneStripeXValues.Clear();
                // Counts how many stripe-plus-gap periods fit into the absolute lane length, and
                // the uint cast truncates. For example, laneLength 100 with stripes of 3 and gaps
                // of 7 gives 10.
                var nrStripes = (uint)(Math.Abs(laneLength) /
                                       (laneSettings.StripeGapLength + laneSettings.StripeLength));
                // The count is capped at nrStipesMax. The error is reported once and the flag is
                // then set, so later recomputes that reach the cap stay silent while it remains
                // set.
                if (nrStripes > nrStipesMax)
                {
                    if (!stipesExcessNotified)
                    {
                        var errMsg = "Too many lane stripes: " + nrStripes + ". Limited to " + nrStipesMax + ".";
                        ErrorManager.Error(errMsg);
                        stipesExcessNotified = true;
                    }

                    nrStripes = nrStipesMax;
                }

                // start a little bit before 0, so that the user can see how the lane starts
                float stripeY;
                // adjust the starting position, so that the stripes look like they are a little bit earlier moving towards the host
                var stripeOffset = laneSettings.LaneCalcValues.CalcXOffsetFromSpeed(laneSettings.StripeLength,
                    laneSettings.StripeGapLength);

                stripeStart -= stripeOffset;
                // Even indexes hold stripe starts and odd indexes hold stripe ends, so the list
                // always contains start/end pairs. It has an even length of nrStripes*2+4, which
                // covers two stripes more than the count. With stripe 3, gap 7 and stripeStart 0,
                // the values are 0, 3, 10, 13, 20, 23 and so on.
                for (var i = 0; i < nrStripes * 2 + 4; i++)
                {
                    if (i % 2 == 0)
                    {
                        xValue = i / 2 * (laneSettings.StripeLength + laneSettings.StripeGapLength) + stripeStart;
                    }
                    else
                    {
                        xValue = (i / 2 + 1) * laneSettings.StripeLength +
                                 i / 2 * laneSettings.StripeGapLength + stripeStart;
                    }

                    // cut off at start/end of lane
                    if (xValue < laneStart) xValue = laneStart;
                    // Clamping makes stripes that fall outside the lane collapse to zero length at
                    // laneStart or laneEnd. The draw loop skips pairs whose two points are equal.
                    if (xValue > laneEnd) xValue = laneEnd;
                    stripeY = laneSettings.LaneCalcValues.CurveRadiusLength != 0
                        ? laneSettings.LaneCalcValues.CalcYFromRadius(xValue)
                        : 0;
                    laneStripeYValues.Add(stripeY);
                    laneStripeXValues.Add(xValue);
                }

                // calculate range lines
                if (laneSettings.RangeLinesSettings.PosLastRangeLine !=
                    laneSettings.RangeLinesSettings.PosFirstRangeLine && laneSettings.RangeLinesSettings.NumberRangeLines > 0)
                {
                    // The range line lists are cleared only when this condition holds, so
                    // otherwise they keep their earlier contents.
                    rangeLinesYValues.Clear();
                    rangeLinesXValues.Clear();
                    // The "> 0" test above keeps the unsigned NumberRangeLines - 1 from wrapping,
                    // and Math.Max keeps the divisor at least 1 for a single line. With first 10,
                    // last 50 and 5 lines the spacing is 40/4 = 10, giving 10, 20, 30, 40, 50.
                    var distanceRangeLines = (laneSettings.RangeLinesSettings.PosLastRangeLine -
                                              laneSettings.RangeLinesSettings.PosFirstRangeLine) /
                                             (float)Math.Max(1u, laneSettings.RangeLinesSettings.NumberRangeLines - 1);
                    for (var i = 0; i < laneSettings.RangeLinesSettings.NumberRangeLines; i++)
                    {
                        xValue = distanceRangeLines * i + laneSettings.RangeLinesSettings.PosFirstRangeLine;
                        // Range lines beyond the end of the lane are dropped, so the list can hold
                        // fewer entries than NumberRangeLines.
                        if (xValue <= laneEnd)
                        {
                            yValue = laneSettings.LaneCalcValues.CurveRadiusLength != 0
                                ? laneSettings.LaneCalcValues.CalcYFromRadius(xValue)
                                : 0;
                            rangeLinesYValues.Add(yValue);
                            rangeLinesXValues.Add(xValue);
                        }
                    }
                }

                // Clearing the flag makes the following frames reuse the cached coordinates until
                // one of the checks above sets it again.
                settings.AutomotiveSettings.LaneSettings.LaneCalcValues.ValuesChanged = false;
            }

            // nrLanes is the number of boundary lines, one more than the number of lanes. For
            // example, 3 lanes give 4 lines.
            var nrLanes = (int)laneSettings.NumberOfLanes + 1;
            // Boundary i is drawn at laneWidth*(i - 0.5 - shift). With width 3.5 and shift 0 the
            // lines sit at -1.75, 1.75, 5.25 and 8.75, so lane 0 is centred on y = 0. With shift 1
            // they sit at -5.25, -1.75, 1.75 and 5.25, so lane 1 is centred on y = 0.
            var laneShiftIndex = (int)settings.AutomotiveSettings.HostVehicleSettings.HostVehicleOnLane;
            float nextLane;

            // Render lane
            var laneWidth = laneSettings.LaneWidth;
            // Lane lines use the scaled world from GetScaledWorld, while zones, camera ranges and
            // polygons use the identity world.
            var scaledWorld = GetScaledWorld(false);
            var lineMatrix = scaledWorld * View * Projection;
            if (nrLanes > 1 && settings.ShowLanes)
            {
                Line3D.Width = laneSettings.StripeWidth;

                try
                {
                    Line3D.Begin();
                    for (var i = 0; i < nrLanes; i++)
                    {
                        nextLane = laneWidth * (laneShiftIndex * -1 - 0.5f + i);

                        // The two outer boundaries are drawn as continuous curves through the
                        // cached curve points. The inner boundaries are drawn as dashes from the
                        // stripe pairs.
                        if (i == 0 || i == (nrLanes - 1))
                        {
                            // first and last lane is the lane curve
                            var arrayIndex = i;
                            if (i == nrLanes - 1 && nrLanes > 1)
                            {
                                // there are the same, so we must check if we try to get index of same curve two times
                                arrayIndex = 1;
                            }

                            // laneLinePoints holds at most two arrays: index 0 for the first
                            // boundary and index 1 for the last. They are created on first use and
                            // then reused, with their points overwritten on each frame.
                            if (laneLinePoints.Count <= arrayIndex)
                            {
                                laneLinePoints.Add(new Vector3[(int)laneSettings.NumberOfSegments + 1]);
                            }

                            for (var idx = 0; idx < laneSettings.NumberOfSegments + 1; idx++)
                            {
                                laneLinePoints[arrayIndex][idx].X = laneCurveXValues[idx];
                                laneLinePoints[arrayIndex][idx].Y = laneCurveYValues[idx] + nextLane;
                            }

                            CheckAndDrawLines(laneLinePoints[arrayIndex], lineMatrix, laneSettings.LaneColor);
                        }
                        else
                        {
                            // Render stripes between inner lanes
                            for (var idx = 0; idx < laneStripeYValues.Count; idx += 2)
                            {
                                // The loop reads stripes as start/end pairs, and the even list
                                // length keeps idx+1 in range. The two-element stripe field is
                                // reused as a scratch array for every dash.
                                stripe[0].X = laneStripeXValues[idx];
                                stripe[0].Y = laneStripeYValues[idx] + nextLane;

                                stripe[1].X = laneStripeXValues[idx + 1];
                                stripe[1].Y = laneStripeYValues[idx + 1] + nextLane;

                                // Check to prevent Line3D.DrawTransform to throw an ugly DirectXErrors on invalid lines
                                if (stripe[0].X != stripe[1].X || stripe[0].Y != stripe[1].Y)
                                {
                                    CheckAndDrawLines(stripe, lineMatrix, laneSettings.LaneColor);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // don't do anything
                }
                finally
                {
                    // Calling End in finally keeps Begin and End paired even when the exception
                    // from a failed draw was swallowed.
                    Line3D.End();
                }
            }

            // Render alert lane
            if (laneSettings.AlertLaneSettings.AlertLaneActive)
            {
                // only render, if any of the alert lanes are activated
                if (settings.AlertRigthLane || settings.AlertLeftLane || settings.AlertMiddleLane)
                {
                    // Combines the configured alpha with the alert colour so the quads can be
                    // drawn translucent.
                    var color = Color.FromArgb(
                        (int)laneSettings.AlertLaneSettings.AlertLaneAlphaValue,
                        laneSettings.AlertLaneSettings.AlertLaneColor);
                    var bufferSize = 4;
                    // The four-vertex buffer is created once on first use and kept in a field. Its
                    // contents are rewritten on every frame below.
                    if (alertLaneVertexBuffer == null)
                    {
                        alertLaneVertexBuffer = new VertexBuffer(
                            typeof(CustomVertex.PositionNormalColored), bufferSize, device, Usage.WriteOnly,
                            CustomVertex.PositionNormalColored.Format,
                            Pool.Managed);
                    }

                    // the first array size value must as in the buffer Size
                    if (alertLaneVertices == null || alertLaneVertices.Length != bufferSize)
                    {
                        alertLaneVertices = new CustomVertex.PositionNormalColored[bufferSize];
                    }

                    for (var idx = 0; idx < bufferSize; idx++)
                    {
                        // Even vertices get y = 0.15 and odd vertices get y = LaneWidth - 0.15,
                        // which insets the quad by 0.15 on each side. For width 3.5 that is 0.15
                        // and 3.35. Vertices 0 and 1 sit at LaneEnd and vertices 2 and 3 at
                        // LaneStart, the order a triangle strip needs to form one quad.
                        alertLaneVertices[idx].Y = (idx % 2) * (settings.AutomotiveSettings.LaneSettings.LaneWidth - 0.3f) +
                                                   0.15f;
                        if (idx < 2)
                        {
                            // always first two vertices on the end
                            alertLaneVertices[idx].X = laneSettings.LaneEnd;
                        }
                        else
                        {
                            // always last two vertices on the start
                            alertLaneVertices[idx].X = laneSettings.LaneStart;
                        }

                        alertLaneVertices[idx].Color = color.ToArgb();
                        alertLaneVertices[idx].Normal = new Vector3(0.0f, 0.0f, 1.0f);
                    }

                    alertLaneVertexBuffer.SetData(alertLaneVertices, 0, 0);
                    scaledWorld = GetScaledWorld(false);
                    device.VertexFormat = CustomVertex.PositionNormalColored.Format;
                    device.SetStreamSource(0, alertLaneVertexBuffer, 0);
                    device.RenderState.AlphaBlendEnable = true;
                    // A triangle strip with n vertices has n-2 triangles, so 4 vertices give 2.
                    var primitiveCount = bufferSize - 4 + 2;
                    // The quad spans y from 0 to LaneWidth locally. Shifting it by +W/2 covers W/2
                    // to 3W/2 (left), by -W/2 covers -W/2 to W/2 (middle), and by -3W/2 covers
                    // -3W/2 to -W/2 (right). These offsets do not use HostVehicleOnLane.
                    if (settings.AlertLeftLane)
                    {
                        var translation = new Vector3(0, laneSettings.LaneWidth / 2, 0);
                        device.Transform.World = scaledWorld * Matrix.Translation(ScaleTranslation(translation));
                        device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, primitiveCount);
                    }

                    if (settings.AlertRigthLane)
                    {
                        var translation = new Vector3(0, -laneSettings.LaneWidth * 3.0f / 2, 0);
                        device.Transform.World = scaledWorld * Matrix.Translation(ScaleTranslation(translation));
                        device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, primitiveCount);
                    }

                    if (settings.AlertMiddleLane)
                    {
                        var translation = new Vector3(0, -laneSettings.LaneWidth * 1.0f / 2, 0);
                        device.Transform.World = scaledWorld * Matrix.Translation(ScaleTranslation(translation));
                        device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, primitiveCount);
                    }

                    // Alpha blending is switched off again so that later draws are opaque.
                    device.RenderState.AlphaBlendEnable = false;
                }
            }

            if (settings.ShowRangeLines)
            {
                var rangeLineSetting = laneSettings.RangeLinesSettings;
                Line3D.Width = rangeLineSetting.RangeLineWidth;
                try
                {
                    Line3D.Begin();
                    for (var i = 0; i < rangeLinesYValues.Count; i++)
                    {
                        // Each range line runs across the whole layout at its x, from the first
                        // boundary (i = 0) to the last boundary (i = nrLanes-1) of the offset
                        // formula above.
                        stripe[0].X = rangeLinesXValues[i];
                        stripe[0].Y = rangeLinesYValues[i] + (laneWidth * (laneShiftIndex * -1 - 0.5f));

                        stripe[1].X = rangeLinesXValues[i];
                        stripe[1].Y = rangeLinesYValues[i] + (laneWidth * (laneShiftIndex * -1 - 0.5f + nrLanes - 1));

                        CheckAndDrawLines(stripe, lineMatrix, rangeLineSetting.RangeLineColor);
                    }
                }
                catch
                {
                    // don't do anything
                }
                finally
                {
                    Line3D.End();
                }
                
                var font = getFont(alarmFont);
                if (null != font)
                {
                    // place the text of the range linea
                    for (var idxLine = 0; idxLine < rangeLinesYValues.Count; idxLine++)
                    {
                        // stripe[1] is reused as scratch space for the label anchor on the first
                        // boundary. The label is projected at x + RangeLineTextOffset and y -
                        // 0.75, multiplied by ScalingX and ScalingY, and its text is the x value
                        // with "m", for example "20m".
                        stripe[1].X = rangeLinesXValues[idxLine];
                        stripe[1].Y = rangeLinesYValues[idxLine] + (laneWidth * (laneShiftIndex * -1 - 0.5f));

                        scaledWorld = GetScaledWorld(false);
                        scaledWorld *= Matrix.Translation(new Vector3(stripe[1].X, stripe[1].Y, 0));
                        device.Transform.World = scaledWorld;

                        var textVec = new Vector3(0, 0, 0);
                        textVec.Project(device.Viewport, Projection, View,
                            Matrix.Translation(new Vector3(
                                (stripe[1].X + rangeLineSetting.RangeLineTextOffset) * settings.ScalingX,
                                (stripe[1].Y - 0.75f) * settings.ScalingY, 0)));

                        if (textVec.Z < 1)
                        {
                            font.DrawText(null, stripe[1].X.ToString() + "m",
                                new Point((int)textVec.X, (int)textVec.Y),
                                laneSettings.RangeLinesSettings.RangeLineColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The colour list is stored only once the device exists. Calls made before that are
        /// ignored and do not keep the list.
        /// </summary>
        internal void UpdateSensorBeamColors(List<Color> stateColorList)
        {
            if (device == null)
            {
                return;
            }

            lastStateColorList = stateColorList;
        }

        /// <summary>
        /// Only the reference is stored, so later changes the caller makes to the dictionary are
        /// seen by whatever reads lastRBLineSettings.
        /// </summary>
        internal void UpdateRadarBarriers(Dictionary<Point, LineSetting> rbLineSettings)
        {
            lastRBLineSettings = rbLineSettings;
        }

        /// <summary>
        /// Only the list reference is stored, and RenderAlarmZones reads it on each frame. Passing
        /// null turns the zone drawing off.
        /// </summary>
        internal void UpdateAlarmZoneAreas(List<AlarmZoneSettings> alarmZones)
        {
            lastAlarmZoneAreas = alarmZones;
        }

        /// <summary>
        /// Writes x, y, the colour and an upward normal into vertices[iVertex], then advances
        /// iVertex through the ref parameter so that successive calls fill consecutive slots. Z is
        /// left unchanged.
        /// </summary>
        private void CalcAndSetLinePointVertex(ref int iVertex, CustomVertex.PositionNormalColored[] vertices, float x,
            float y, Color color)
        {
            vertices[iVertex].X = x;
            vertices[iVertex].Y = y;
            vertices[iVertex].Color = color.ToArgb();
            vertices[iVertex++].Normal = new Vector3(0, 0, 1);
        }

        /// <summary>
        /// Only the list reference is stored, and RenderCameraRanges reads it on each frame.
        /// Passing null turns the camera range drawing off.
        /// </summary>
        internal void UpdateCameraRanges(List<CameraRangeSettings> cameraRanges)
        {
            lastCameraRanges = cameraRanges;
        }

        /// <summary>
        /// Keeps a clone of the last alarm in the list. An empty list leaves the previously stored
        /// alarm in place.
        /// </summary>
        internal void UpdateAlarm(List<Alarm> alarmList)
        {
            if (alarmList.Count > 0)
            {
                lastAlarm = alarmList[alarmList.Count - 1].Clone() as Alarm;
            }
        }

        /// <summary>
        /// Rebuilds polygonList from scratch. Each polygon with at least three points becomes a
        /// closed array that repeats its first point, so a triangle gives 4 entries, while smaller
        /// polygons are dropped. On any exception it reports a warning and returns false, and
        /// polygonList keeps whatever was built up to that point. The colour list and caption flag
        /// are stored before the rebuild begins.
        /// </summary>
        internal bool UpdatePolygons(Dictionary<string, List<List<PointF>>> polygonRawList, bool showCaption,
            Dictionary<string, Color> colorList)
        {
            try
            {
                polygonColorList = colorList;
                showPolygonCaption = showCaption;

                polygonList.Clear();
                foreach (var polygonLegend in polygonRawList.Keys)
                {
                    var polygons = polygonRawList[polygonLegend];
                    polygonList.Add(polygonLegend, new List<Vector3[]>());

                    foreach (List<PointF> polygon in polygons)
                    {
                        if (polygon.Count > 2)
                        {
                            polygonList[polygonLegend].Add(new Vector3[polygon.Count + 1]);
                            for (var i = 0; i < polygon.Count; i++)
                            {
                                polygonList[polygonLegend][polygonList[polygonLegend].Count - 1][i] =
                                    new Vector3(polygon[i].X, polygon[i].Y, 0);
                            }

                            polygonList[polygonLegend][polygonList[polygonLegend].Count - 1][polygon.Count] =
                                new Vector3(polygon[0].X, polygon[0].Y, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Divides the distance from the camera to the given point by birdviewHeight. For example,
        /// a camera at (0,0,50), the point at the origin and a birdviewHeight of 50 give 1.
        /// </summary>
        private float CalculateZoomScalingFactor(Vector3 translation)
        {
            var deltaX = currentView.cameraLocation.X - translation.X;
            var deltaY = currentView.cameraLocation.Y - translation.Y;
            var deltaZ = currentView.cameraLocation.Z - translation.Z;
            var dist = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);
            return dist / birdviewHeight;
        }

        /// <summary>
        /// Draws all polygon outlines within one Begin/End pair, and then optional captions.
        /// </summary>
        private void RenderPolygons()
        {
            if (!settings.ShowPolygons || polygonList == null || !polygonList.Any()) return;

            // render polygon borders
            Matrix identity = Matrix.Identity;
            var lineMatrix = identity * View * Projection;

            var polygonColor = Color.Red;
            Line3D.Width = 1.5f;
            try
            {
                Line3D.Begin();
                // polygonColor is not reset for each legend. A legend without an entry in
                // polygonColorList therefore uses the colour of the previous matching legend, and
                // Red only until the first match.
                foreach (var polygonName in polygonList.Keys)
                {
                    if (polygonColorList != null && polygonColorList.ContainsKey(polygonName))
                    {
                        polygonColor = polygonColorList[polygonName];
                    }

                    foreach (Vector3[] vectorArray in polygonList[polygonName])
                    {
                        CheckAndDrawLines(vectorArray, lineMatrix, polygonColor);
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                Line3D.End();
            }

            if (showPolygonCaption)
            {
                var font = getFont(polygonNameFont);
                if (null == font)
                {
                    return;
                }

                foreach (var polygonName in polygonList.Keys)
                {
                    if (polygonColorList != null && polygonColorList.ContainsKey(polygonName))
                    {
                        polygonColor = polygonColorList[polygonName];
                    }

                    List<Vector3[]> polygonPoints = polygonList[polygonName];
                    var number = 0;
                    foreach (Vector3[] polygonPoint in polygonPoints)
                    {
                        // Each caption sits at the first vertex of its polygon, after
                        // ScaleTranslation, and polygons are numbered P0, P1 and so on within
                        // their legend.
                        var translation = ScaleTranslation(polygonPoint[0]);
                        identity = Matrix.Identity;
                        device.Transform.World = identity;


                        var textVec = new Vector3(0, 0, 0);
                        textVec.Project(device.Viewport, Projection, View, Matrix.Translation(translation));
                        if (textVec.Z < 1)
                        {
                            font.DrawText(null, polygonName + " P" + number.ToString(),
                                new Point((int)textVec.X, (int)textVec.Y), polygonColor);
                        }

                        number += 1;
                    }
                }
            }
        }

        /// <summary>
        /// A point counts as hidden when its X or Y is NaN, or when it projects beyond the far
        /// plane (Z &gt; 1). Hidden leading points are dropped one at a time by recursion on a
        /// shorter copy of the array. Hidden points after the first visible one are replaced by
        /// their predecessor. For example, [A,B,C] with A hidden recurses on [B,C], and [A,B,C]
        /// with only B hidden is drawn as [A,A,C].
        /// </summary>
        protected internal void CheckAndDrawLines(Vector3[] vector3, Matrix lineMatrix, Color color)
        {
            var nrPoints = vector3.Length;
            if (nrPoints < 2)
            {
                return; // we need two point to make a line - otherwise the project call will raise error
            }

            try
            {
                // Remove points outside renderview to prevent following error when calling Line3D.DrawTransform(vector3, lineMatrix, color):
                // DirectXErrors: "Cursor must be within bounding box" at Contains in BoundingBox.cs
                // BoundingBox does not accept NaN values
                var vector = vector3[0];
                var isNaN = float.IsNaN(vector.X) || float.IsNaN(vector.Y);
                if (!isNaN)
                {
                    // The visibility test projects with an identity world. Points are therefore
                    // checked as given, even when the caller's lineMatrix contains a scaled world,
                    // as it does for the lanes.
                    vector.Project(device.Viewport, Projection, View, Matrix.Identity);
                    isNaN = vector.Z > 1;
                }

                if (isNaN)
                {
                    // When only two points remain and the first one is hidden, no line can be
                    // formed, so nothing is drawn.
                    if (nrPoints == 2)
                    {
                        return; // we need two point to make a line - otherwise the project call will raise error
                    }

                    var vector3Reduced = new Vector3[nrPoints - 1];
                    Array.ConstrainedCopy(vector3, 1, vector3Reduced, 0, vector3Reduced.Length);
                    CheckAndDrawLines(vector3Reduced, lineMatrix, color);
                }
                else
                {
                    vector3 = (Vector3[])vector3.Clone();
                    for (var i = 1; i < nrPoints; i++)
                    {
                        vector = vector3[i];
                        isNaN = float.IsNaN(vector.X) || float.IsNaN(vector.Y);
                        if (!isNaN)
                        {
                            vector.Project(device.Viewport, Projection, View, Matrix.Identity);
                            isNaN = vector.Z > 1;
                        }

                        if (isNaN)
                        {
                            // Writes into a copy of the caller's array, so a hidden point becomes
                            // a repeat of its predecessor for this draw only; the caller's arrays
                            // keep their values.
                            vector3[i] = vector3[i - 1]; // remove/overwrite NaN-points with a lower none NaN-point
                        }
                    }

                    Line3D.DrawTransform(vector3, lineMatrix, color);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed on to the caller. Every caller in this file wraps the call
                // in a try block that swallows them.
                throw ex;
            }
        }

        /// <summary>
        /// Returns true for every key. As a virtual member it can be overridden by a subclass.
        /// </summary>
        public virtual bool isActiveSensor(int key)
        {
            return true;
        }
    }
}
