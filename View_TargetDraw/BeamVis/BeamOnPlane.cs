/*
 * Turns antenna pattern data into SNR values on a ground-parallel plane in front of a sensor,
 * either as one number per point for lane scoring or as a colored BGRA image with optional
 * threshold contours and a matching legend bitmap. Both the point list and the image get the
 * pattern through Util.getBeamData, directly or via SNRAntennaData. Both rotate plane vectors into
 * sensor axes with the same elevation-then-roll matrix and compute 10·log10(elevation gain ×
 * azimuth gain / range^4). CalcImage fills a byte buffer and a float heat map row by row, then
 * UpdateContours reads the heat map to recolor pixels and add alpha, and only then is the buffer
 * turned into an Image. BeamOnPlaneDrawingSettings holds lists matched by threshold index that the
 * drawing and legend code read together.
 */
using Microsoft.DirectX;
using SmartFrame.Basic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Modules.View.TargetDraw.ISOSNR;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TargetDraw.BeamVis
{
    public static class BeamOnPlane
    {
        /// <summary>
        /// Minimum SNR drawn by CalcImage.
        /// </summary>
        public const float snrClipping = 10f;
        /// <summary>
        /// Upper SNR in dB for alpha and JET color scaling; its eighth (10) and quarter (20) are
        /// the lane-point class limits used by getLaneImportance and getClassOfLanePoint.
        /// </summary>
        private const float maxSnr = 80f;
        /// <summary>
        /// Function to calculate the power at given points in the plane in front of the sensor.
        /// </summary>
        /// <param name="sensorHeight"></param>
        /// <param name="sensorElevation"></param>
        /// <param name="sensorRoll"></param>
        /// <param name="beamType"></param>
        /// <param name="waveForm"></param>
        /// <param name="points"></param>
        /// <param name="maxHeight"></param>
        /// <returns></returns>
        public static List<double> getPowerAtPlane(float sensorHeight, float sensorElevation, float sensorRoll, SensorBeamTypes beamType, int waveForm, List<System.Windows.Point> points, float maxHeight = 1)
        {
            var levelsAtPlane = new List<double>();
            float[] levelsAz, levelsEl;
            var antennaPars = Util.getBeamData(beamType, waveForm, out levelsAz, out levelsEl);
            // The result has one entry per input point in input order; it stays empty when the
            // beam type has no antenna data.
            if (antennaPars == null)
            {
                return levelsAtPlane;
            }
            // Rotates plane vectors into sensor axes: elevation about Y, then negative roll about
            // X; the angles are in radians here, and getLaneImportance converts from degrees
            // before calling.
            var toSensor = Matrix.RotationY(sensorElevation) * Matrix.RotationX(-sensorRoll);
            foreach (System.Windows.Point point in points)
            {
                Vector3 v = new Vector3(System.Convert.ToSingle(point.X), System.Convert.ToSingle(point.Y), 0f);
                // Best level over the sampled heights; a point with x at or below 0, or whose
                // every height is rejected or below 0 dB, keeps 0.
                var max = 0.0;
                if (point.X > 0)
                {
                    // Samples heights 0.5, 1.5, … below maxHeight: the default of 1 gives only 0.5
                    // m, while getLaneImportance's 4 gives four heights from 0.5 to 3.5 m.
                    for (float z = 0.5f; z < maxHeight; z++)
                    {
                        // Height is taken relative to the sensor, so a sensor at 3 m sees z = 0.5
                        // as -2.5.
                        v.Z = z - sensorHeight;
                        var vt = Vector3.TransformCoordinate(v, toSensor);
                        var yaw = new Angle180180 { Rad = Math.Atan2(vt.Y, vt.X) };
                        // too far away in any direction
                        if (vt.Length() > antennaPars.GetMaxRange(yaw))
                        {
                            continue;
                        }
                        var azimuth = yaw.Deg;
                        if (Math.Abs(azimuth) > antennaPars.AzimuthClipping)
                        {
                            continue;
                        }
                        var elevation = BaseAngle.Rad2Deg(Math.Atan2(vt.Z, vt.X));
                        if (Math.Abs(elevation) > antennaPars.ElevationClipping)
                        {
                            continue;
                        }
                        // The pattern tables cover -90..90° on a 1° grid starting at index 0, so
                        // each angle is shifted by 90 before the interpolated lookup.
                        var lEl = Util.InterpLookup(levelsEl, Convert.ToSingle(elevation + 90.0));
                        var lAz = Util.InterpLookup(levelsAz, Convert.ToSingle(azimuth + 90.0));
                        // Gains are pre-scaled so that gain product / r^4 is linear SNR; on
                        // boresight at the configured range this gives SNRAtRange in dB.
                        max = Math.Max(max, 10.0 * Math.Log10(lEl * lAz / Math.Pow(vt.Length(), 4.0)));
                    }
                }
                levelsAtPlane.Add(max);
            }
            return levelsAtPlane;
        }

        /// <summary>
        /// Scores a lane by classifying each lane point from its peak level over heights 0.5–3.5 m
        /// and its folded angle difference, then summing the class counts weighted 1, 2, 3 and 6.
        /// Elevation and roll arrive in degrees. Points past the end of diffAngles or the level
        /// list, or below 10 dB, add nothing. Example: a point at 25 dB with an angle of 170° folds
        /// to 10°, is class 3 and adds 6.
        /// </summary>
        public static double getLaneImportance(float sensorZPosition, float sensorElevation, float sensorRoll, SensorBeamTypes sensorType, int waveForm, List<System.Windows.Point> pointsOfLane, List<double> diffAngles)
        {
            var scalingFactors = new double[] { 1.0, 2.0, 3.0, 6.0 };
            var classesCount = new int[4];
            var levelsAtPlane = getPowerAtPlane(sensorZPosition, Convert.ToSingle(BaseAngle.Deg2Rad(sensorElevation)), Convert.ToSingle(BaseAngle.Deg2Rad(sensorRoll)), sensorType, waveForm, pointsOfLane, 4f);
            for (int i = 0; i < pointsOfLane.Count; i++)
            {
                if (i < diffAngles.Count && i < levelsAtPlane.Count && levelsAtPlane[i] >= maxSnr / 8)
                {
                    var angle = Math.Abs(diffAngles[i]);
                    // Folds 0..180° onto 0..90°, so 150° counts as 30°.
                    angle = angle > 90 ? 180 - angle : angle;
                    var classLoP = getClassOfLanePoint(angle, levelsAtPlane[i]);
                    if (classLoP >= 0 && classLoP < 4)
                    {
                        classesCount[classLoP]++;
                    }
                }
            }
            double result = 0.0;
            for (int j = 0; j < 4; j++)
            {
                result += scalingFactors[j] * classesCount[j];
            }
            return result;
        }

        /// <summary>
        /// Returns -1 below 10 dB, otherwise a class from 0 to 3: +2 when power is at least 20 dB
        /// and +1 when the angle is under 15°. For example, 15 dB at 40° gives 0, and 30 dB at 5°
        /// gives 3.
        /// </summary>
        public static int getClassOfLanePoint(double angle, double power)
        {
            if(power < maxSnr / 8)
            {
                return -1;
            }
            var strong = power >= maxSnr / 4 ? 2 : 0;
            var close = angle < 15.0 ? 1 : 0;
            return close + strong;
        }

        /// <summary>
        /// Factor by which range grows when SNR drops from SNRAtRange to just under 10 dB, using
        /// SNR ∝ 1/r^4: the dB margin is made linear and then fourth-rooted. E.g. SNRAtRange 50
        /// gives hp 40.1 and 10^(4.01/4) ≈ 10.06.
        /// </summary>
        public static double getBeamSizeScale(AntennaConfiguration.AntennaParameters antennaPars)
        {
            // get beamsize: scaling to different amount of SNR
            double hp = antennaPars.SNRAtRange - 10.0 + 0.1; // dB from clipping
            return Math.Pow(Math.Pow(10.0, hp * 0.1), 0.25);
        }

        /// <summary>
        /// Renders beam SNR on the plane 0.5 below sensorHeight's zero level plus 0.5, i.e. at
        /// height 0.5 in the same frame as sensorHeight, with rows running forward and columns
        /// across. Returns null when the beam type has no antenna data; null settings fall back to
        /// the defaults.
        /// </summary>
        public static Image CalcImage(float sensorHeight, float sensorElevation, float sensorRoll, SensorBeamTypes beamType, int waveForm, float metersPerPixel, BeamOnPlaneDrawingSettings settings)
        {
            if (settings == null)
            {
                settings = new BeamOnPlaneDrawingSettings();
            }

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();


            // set up base class with required info
            var snrCalc = new SNRAntennaData();
            snrCalc.Update(beamType, waveForm);
            if (snrCalc.AntennaPars == null)
            {
                return null;
            }

            var sizeScale = getBeamSizeScale(snrCalc.AntennaPars);

            // get beamsize: scaling to different amount of SNR
            int len = (int)(snrCalc.AntennaPars.BeamLength * sizeScale);
            // wid is half the scaled beam width, so the picture spans ±wid across and len forward.
            int wid = (int)(snrCalc.AntennaPars.BeamWidth * 0.5 * sizeScale);

            // A negative metersPerPixel picks a resolution giving about 200000 pixels, since
            // width·height = 2·len·wid/mpp². E.g. len 100 and wid 20 give mpp ≈ 0.141 and a
            // 282×707 image.
            float mpp = metersPerPixel < 0 ? Convert.ToSingle(Math.Sqrt(len * wid / 100000.0)) : metersPerPixel;

            // size of picture = beam size / resolution
            int width = (int)((wid * 2) / mpp);
            int height = (int)((len) / mpp);

            int dataCountUsed = width * height * 4; // times 4 for each color: blue, green, red, alpha
            var data = new byte[dataCountUsed];
            // One SNR value per pixel, which UpdateContours reads later to find threshold
            // crossings.
            var heatData = new float[dataCountUsed / 4];

            // center of beam
            Vector3 org = new Vector3(0f, 0f, sensorHeight - 0.5f);

            var toSensor = Matrix.RotationY(sensorElevation) * Matrix.RotationX(-sensorRoll);

            // calculate each horizontal line of the beam in a background thread to save some time
            Parallel.For(0, height, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
            {
                // 0/0: lower left from the sensor (zero in planar coords?)
                // toward right and up will be x and y
                // convert planar picture coords to sensor coordinates (height moved: 0.5m down, given by caller)
                Vector3 v = new Vector3(i * mpp, -(width * mpp) / 2f, 0f) - org;

                // Walks across one row: v.Y starts at -width·mpp/2 and grows by mpp per column,
                // even after a caught exception, so the columns stay aligned. Each row writes only
                // its own slice of data and heatData.
                for (int x = 0; x < width; x++)
                {
                    try
                    {
                        // we need to transform the vector to sensor coordinate system
                        int mode = -1;
                        // mode comes back as -1 inside the lobe, 0 within mpp of the maximum
                        // range, and +1 beyond it or outside the azimuth or elevation clipping,
                        // where SNR is 0.
                        var snr = snrCalc.GetLevel(v, toSensor, ref mode, mpp);
                        // Rows are stored flipped, so the nearest row (i = 0) ends up at the
                        // bottom of the buffer before the final rotation.
                        int index = Convert.ToInt32((height - i - 1) * width + x);
                        heatData[index] = Convert.ToSingle(snr);
                        byte r = 0, g = 0, b = 0, alpha = 0;

                        // draw mode switch
                        switch (settings.DrawMode)
                        {
                            case BeamOnPlaneDrawModes.Plain:
                                {
                                    r = settings.Colors[0][2];
                                    g = settings.Colors[0][1];
                                    b = settings.Colors[0][0];
                                    // Plain uses the first color, with alpha ramping with SNR
                                    // between snrClipping and maxSnr.
                                    alpha = getAlphaOfSNR(settings.Alpha, snr, snrClipping, maxSnr);
                                    break;
                                }
                            case BeamOnPlaneDrawModes.Thresholds:
                                {
                                    Util.ColorMappingSNR(Convert.ToSingle(snr), settings.Thresholds, settings.Colors, out r, out g, out b);
                                    // Thresholds mode uses the band color; alpha is constant
                                    // within a band, taken at the band's upper threshold, and is
                                    // zero beyond the lobe.
                                    alpha = mode == +1 ? Convert.ToByte(0) : getAlphaOfSNR(settings.Alpha, getLimitSNR(snr, settings.Thresholds, snrClipping, maxSnr), snrClipping, maxSnr);
                                    break;
                                }
                            case BeamOnPlaneDrawModes.JET:
                                {
                                    //convert to lin s.t. 10 -> max ->1 and cut at -1
                                    var levelLin = snr > snrClipping ? (2.0 * (snr - snrClipping)) / (maxSnr - snrClipping) : 0.0;
                                    // levelLin maps 10 dB to 0 and maxSnr to 2, so after the -1
                                    // shift the JET input runs from -1 to 1; e.g. 45 dB gives 1.0,
                                    // then 0, which is the green peak (127,255,127).
                                    Util.ColorMappingJET(levelLin - 1.0, out r, out g, out b);
                                    alpha = getAlphaOfSNR(settings.Alpha, snr, snrClipping, maxSnr);
                                    break;
                                }
                            case BeamOnPlaneDrawModes.Hollow:
                                {
                                    // Hollow leaves the fill fully transparent; only the border
                                    // case below and the contours add color.
                                    break;
                                }
                        }

                        switch (mode)
                        {
                            // on the border of the lobe
                            case 0:
                                {
                                    // Border pixels use the first color with an alpha ramp that
                                    // starts at 0 dB instead of 10; e.g. 45 dB with Alpha 80 gives
                                    // 46 instead of 42.
                                    r = settings.Colors[0][2];
                                    g = settings.Colors[0][1];
                                    b = settings.Colors[0][0];
                                    alpha = Convert.ToByte(snr > snrClipping ? getAlphaOfSNR(settings.Alpha, snr, 0.0, maxSnr) : 0);
                                    break;
                                }
                            // beyond the range of the lobe -> half the alpha, put to no signal
                            case 1:
                                {
                                    // Beyond the maximum range, alpha is halved and the heat value
                                    // is cleared, so contours are not traced past the lobe.
                                    alpha /= 2;
                                    heatData[index] = 0.0f;
                                    break;
                                }
                        }

                        // BGRA
                        index *= 4;
                        // Format32bppArgb keeps each pixel as B, G, R, A in memory, which is the
                        // layout ImageFromByteArray copies.
                        data[index] = b;
                        data[index + 1] = g;
                        data[index + 2] = r;
                        data[index + 3] = alpha;
                    }
                    catch (Exception ex)
                    {
                    }

                    v.Y += mpp;
                }

            });

            if (settings.DrawContours)
            {
                // Contours run after all rows are done because they read neighbouring heat values
                // and overwrite neighbouring pixels; mpp above 0.5 selects the coarse style.
                UpdateContours(data, heatData, width, height, settings, mpp > 0.5);
            }
            

            var image = Util.ImageFromByteArray(data, width, height);

            //rotate image for beam on surface
            image.RotateFlip(RotateFlipType.Rotate90FlipNone);

            var dt = stopWatch.Elapsed.Milliseconds;
            stopWatch.Stop();
            SmartFrame.App.Manager.LogFileManager.Instance.WriteToLogFile("Beam on Plane calculation took " + dt + " ms", App.Manager.SwitchLevel.Info);
            return image;
        }

        /// <summary>
        /// Draws one outline per threshold: each pixel at or above the threshold that has a
        /// 4-neighbour below it gets that threshold's color plus added alpha. Thresholds are drawn
        /// in list order, so later ones overwrite earlier colors where outlines meet. Coarse images
        /// mark fewer pixels more opaquely, while fine ones spread each line over a wider halo.
        /// </summary>
        private static void UpdateContours(byte[] data, float[] heatData, int width, int height, BeamOnPlaneDrawingSettings settings, bool isCoarse)
        {
            //calc Alpha for Contours
            byte maxAlpha = Convert.ToByte(Math.Min(settings.Alpha * 3, 255));

            //prepare contour colors
            var contourColors = new List<byte[]>();
            for (var i = 0; i < settings.Thresholds.Count; i++)
            {
                // Takes a percentage of maxAlpha in integer math; with the default Alpha of 80,
                // maxAlpha is 240, so 100% gives 240 and 25% gives 60. Lists shorter than
                // Thresholds wrap by modulo.
                var alpha = Convert.ToByte(maxAlpha * settings.AlphaPercent[i % settings.AlphaPercent.Count] / 100);
                contourColors.Add(settings.Colors[i % settings.Colors.Count].Concat(new byte[] { alpha }).ToArray());
            }

            //run drawing of contours for each threshold value
            for (var i = 0; i < settings.Thresholds.Count; i++)
            {
                //define alpha level on border and one pixel outside border
                var contourAlphaLvl1 = Convert.ToByte(contourColors[i][3] / 10);
                // Lvl2 goes to the direct neighbours and Lvl1 to the pixels two steps away. E.g.
                // with alpha 240: Lvl1 is 24, coarse Lvl2 is 80, thick coarse gives 120 and thick
                // fine gives 48.
                var contourAlphaLvl2 = Convert.ToByte(isCoarse ? contourColors[i][3] / 3 : contourAlphaLvl1);
                var isThick = settings.ThickLine[i % settings.ThickLine.Count];
                if (isThick)
                {
                    contourAlphaLvl2 = Convert.ToByte(isCoarse ? contourColors[i][3] / 2 : contourAlphaLvl2 + contourAlphaLvl1);
                }

                //run drawing
                Parallel.For(2, height - 2, new ParallelOptions { MaxDegreeOfParallelism = 4 }, j =>
                {
                    // The 2-pixel margin keeps the ±2-pixel writes of SetPixelRGB and AddAlpha
                    // inside the buffer, since neither checks bounds.
                    for (int x = 2; x < width - 2; x++)
                    {
                        //check on contour
                        if (Util.IsContourPixel(heatData, width, height, x, j, settings.Thresholds[i]))
                        {
                            //edge pixels in RGB
                            SetPixelRGB(data, width, height, x, j, contourColors[i], !isCoarse);

                            //additional pixels in alpha channel
                            AddAlpha(data, width, height, x, j, contourColors[i][3], contourAlphaLvl2, contourAlphaLvl1, !isCoarse, isThick);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Writes the BGR bytes to the pixel and its four neighbours, leaving alpha as it is;
        /// extended also covers the diagonals and the pixels two steps away, forming a 13-pixel
        /// diamond.
        /// </summary>
        private static void SetPixelRGB(byte[] data, int width, int height, int x, int y, byte[] pixelValues, bool extended)
        {
            var idx = (y * width + x) * 4;
            // One row of 4-byte pixels, so ±stride moves one row up or down.
            var stride = width * 4;

            for (int i = 0; i < 3; i++)
            {
                var pixelValue = pixelValues[i];
                data[idx - 4 + i] = pixelValue;
                data[idx + i] = pixelValue;
                data[idx + 4 + i] = pixelValue;
                data[idx - stride + i] = pixelValue;
                data[idx + stride + i] = pixelValue;

                //extension of pixels
                if (extended)
                {
                    data[idx - 8 + i] = pixelValue;
                    data[idx - 4 - stride + i] = pixelValue;
                    data[idx - 4 + stride + i] = pixelValue;
                    data[idx + 4 - stride + i] = pixelValue;
                    data[idx + 4 + stride + i] = pixelValue;
                    data[idx + 8 + i] = pixelValue;
                    data[idx - stride - stride + i] = pixelValue;
                    data[idx + stride + stride + i] = pixelValue;
                }
            }
        }

        /// <summary>
        /// Adds alpha with saturation at 255. Alpha0 goes to the pixel itself. Coarse thin lines
        /// add Alpha1 to the centre again. Otherwise Alpha1 goes to the four neighbours, and when
        /// extended also to the diagonals, with Alpha2 at distance two. E.g. 200 + 80 becomes 255.
        /// </summary>
        private static void AddAlpha(byte[] data, int width, int height, int x, int y, byte Alpha0, byte Alpha1, byte Alpha2, bool extended, bool thick)
        {
            // The +3 selects the alpha byte of the BGRA pixel.
            var idx = (y * width + x) * 4 + 3;
            var stride = width * 4;

            //this pixel 
            data[idx] = Convert.ToByte(Math.Min(data[idx] + Alpha0, 255));

            //if fine draw just next pixel with alpha 2
            if (!extended && !thick)
            {
                data[idx] = Convert.ToByte(Math.Min(data[idx] + Alpha1, 255));
                return;
            }

            //changing next pixel with alpha 2
            if (extended | thick)
            {
                data[idx - 4] = Convert.ToByte(Math.Min(data[idx - 4] + Alpha1, 255));
                data[idx + 4] = Convert.ToByte(Math.Min(data[idx + 4] + Alpha1, 255));
                data[idx - stride] = Convert.ToByte(Math.Min(data[idx - stride] + Alpha1, 255));
                data[idx + stride] = Convert.ToByte(Math.Min(data[idx + stride] + Alpha1, 255));
            }

            //if extended, adding pixels to each site
            if (extended)
            {
                //adding diagonal pixels
                data[idx - 4 - stride] = Convert.ToByte(Math.Min(data[idx - 4 - stride] + Alpha1, 255));
                data[idx - 4 + stride] = Convert.ToByte(Math.Min(data[idx - 4 + stride] + Alpha1, 255));
                data[idx + 4 - stride] = Convert.ToByte(Math.Min(data[idx + 4 - stride] + Alpha1, 255));
                data[idx + 4 + stride] = Convert.ToByte(Math.Min(data[idx + 4 + stride] + Alpha1, 255));

                //adding 2nd pixel 
                data[idx - 8] = Convert.ToByte(Math.Min(data[idx - 8] + Alpha2, 255));
                data[idx + 8] = Convert.ToByte(Math.Min(data[idx + 8] + Alpha2, 255));
                data[idx - stride - stride] = Convert.ToByte(Math.Min(data[idx - stride - stride] + Alpha2, 255));
                data[idx + stride + stride] = Convert.ToByte(Math.Min(data[idx + stride + stride] + Alpha2, 255));
            }
        }

        private static int getScaledValue(int v, double scale)
        {
            // Scales a size by the DPI factor; Math.Round rounds halves to even by default.
            return Convert.ToInt32(Math.Round(v * scale));
        }

        private static float getScaledValue(float v, double scale)
        {
            return Convert.ToSingle(Math.Round(v * scale));
        }

        /// <summary>
        /// Builds a dark legend box with the title followed by one color square and name per
        /// ThresholdNames entry. Sizes are scaled by toPixel, and the borders and title gap reuse
        /// the value 10 of snrClipping. Drawing happens on a scaled 300×300 scratch bitmap, and
        /// only its top-left xMaxS×yMaxS part is copied into the result.
        /// </summary>
        public static Bitmap DrawLegend(DirectXBase dpiBase, BeamOnPlaneDrawingSettings settings, double toPixel)
        {
            var legendFont = dpiBase.getDPIFont(SystemFonts.DefaultFont);
            var xBorderVal = getScaledValue(snrClipping, toPixel);
            var yBorderVal = getScaledValue(snrClipping, toPixel);

            var colBack = Color.FromArgb(255, 32, 32, 32);
            var colWhite = Color.White;
            var sbBack = new SolidBrush(colBack);
            var sbWhite = new SolidBrush(colWhite);

            var textHeight = TextRenderer.MeasureText(settings.LegendTitle, legendFont).Height;

            var yDeltaTitle = textHeight + getScaledValue(snrClipping, toPixel);

            var yDeltaValue = textHeight + getScaledValue(5f, toPixel);

            int bitmapAxisSize = getScaledValue(300, toPixel);
            var legendBitmap = new Bitmap(bitmapAxisSize, bitmapAxisSize);
            var tmpg = Graphics.FromImage(legendBitmap);

            var colors = new List<Color>();
            for (var i = 0; i < settings.Colors.Count; i++)
            {
                colors.Add(Color.FromArgb(255, settings.Colors[i][2], settings.Colors[i][1], settings.Colors[i][0]));
            }

            var minWidth = getScaledValue(50, toPixel);
            var maxWidth = Math.Max(minWidth, TextRenderer.MeasureText(settings.LegendTitle, legendFont).Width);

            foreach (string ds in settings.ThresholdNames)
            {
                maxWidth = Math.Max(maxWidth, TextRenderer.MeasureText(ds, legendFont).Width);
            }

            // Names start at border + textHeight + border, so this width ends the longest name
            // exactly at the right edge.
            var xMaxS = (int)(maxWidth + (xBorderVal * 2) + textHeight);
            var yMaxS = (int)(yBorderVal + yDeltaTitle + (settings.ThresholdNames.Count * yDeltaValue) + yBorderVal);

            tmpg.FillRectangle(sbBack, 0, 0, xMaxS - 1, yMaxS - 1);
            tmpg.DrawRectangle(Pens.White, 0, 0, xMaxS - 1, yMaxS - 1);
            tmpg.DrawString(settings.LegendTitle, legendFont, sbWhite,
                            new PointF(xBorderVal, yBorderVal));

            for (int i = 0; i < settings.ThresholdNames.Count; i++)
            {
                // Names beyond the color list get a black square.
                var sbCurr = new SolidBrush(i > colors.Count - 1 ? Color.Black : colors[i]);
                float yPos = Convert.ToSingle(yBorderVal + yDeltaTitle + (i * yDeltaValue));
                tmpg.FillRectangle(sbCurr, xBorderVal, yPos, textHeight, textHeight);
                tmpg.DrawString(settings.ThresholdNames[i], legendFont, sbWhite,
                                new PointF(xBorderVal + yDeltaTitle, yPos));

            }

            // resize temp image to real one:
            var result = new Bitmap(xMaxS, yMaxS);
            var g = Graphics.FromImage(result);
            g.DrawImage(legendBitmap, 0, 0);
            return result;
        }

        /// <summary>
        /// calculation of alpha value of current SNR
        /// </summary>
        private static byte getAlphaOfSNR(byte MaxAlpha, double SNR, double minSNR, double maxSNR)
        {
            // Linear ramp from 5% of MaxAlpha just above minSNR to full at maxSNR, and 0 at or
            // below minSNR. E.g. MaxAlpha 80 over 10..80 dB at SNR 45 gives 80·(1 − 0.95·0.5) =
            // 42.
            if (SNR <= minSNR)
            {
                return 0;
            }
            if (SNR >= maxSNR)
            {
                return MaxAlpha;
            }

            return (byte)(MaxAlpha * (1.0 - 0.95 * ((maxSNR - SNR) / (maxSNR - minSNR))));
        }

        /// <summary>
        /// With ascending thresholds, returns the lowest threshold that SNR does not exceed. It
        /// returns maxSNR when SNR is above every threshold or thresholds is null, and minSNR at or
        /// below minSNR. The maxSNR parameter serves as the running candidate. E.g. the defaults
        /// {10,15,20,27,33,38} with SNR 22 give 27, and SNR 40 gives 80.
        /// </summary>
        private static double getLimitSNR(double SNR, List<float> thresholds, double minSNR, double maxSNR)
        {
            if (SNR <= minSNR)
            {
                return minSNR;
            }

            if (thresholds == null)
            {
                return maxSNR;
            }

            for (var i = thresholds.Count - 1; i >= 0; i--)
            {
                if (SNR > thresholds[i])
                {
                    return maxSNR;
                }
                maxSNR = thresholds[i];
            }

            return maxSNR;
        }

        public enum BeamOnPlaneDrawModes
        {
            Plain = 0,
            Thresholds = 1,
            JET = 2,
            Hollow = 3
        }

        /// <summary>
        /// Colors (BGR triples), ThresholdNames, ThickLine, AlphaPercent and Thresholds are matched
        /// by index; UpdateContours wraps Colors, ThickLine and AlphaPercent by modulo, while the
        /// legend does not.
        /// </summary>
        public class BeamOnPlaneDrawingSettings
        {
            public byte Alpha;
            public bool DrawContours;
            public BeamOnPlaneDrawModes DrawMode;
            public List<byte[]> Colors;

            public List<string> ThresholdNames;

            public List<bool> ThickLine;

            public List<int> AlphaPercent;

            public List<float> Thresholds;

            public string LegendTitle;
            public bool FlipAzimuth;
            public bool FlipElevation;

            public BeamOnPlaneDrawingSettings()
            {
                Alpha = 80;
                DrawContours = true;
                DrawMode = BeamOnPlaneDrawModes.JET;

                Colors = new List<byte[]>();
                // Triples are in B, G, R order, matching the image buffer.
                Colors.Add(new byte[] { 255, 0, 0 }); //Blue
                Colors.Add(new byte[] { 0, 255, 0 }); //Green
                Colors.Add(new byte[] { 0, 255, 255 }); //Yellow
                Colors.Add(new byte[] { 255, 255, 0 }); //Cyan
                Colors.Add(new byte[] { 255, 0, 255 }); //Magenta
                Colors.Add(new byte[] { 0, 0, 255 }); //Red

                // The lowest threshold equals the clipping level, so the outermost contour follows
                // the edge of the drawn area.
                Thresholds = new List<float> { snrClipping, 15, 20, 27, 33, 38 };

                ThresholdNames = new List<string>();
                ThickLine = new List<bool>();
                AlphaPercent = new List<int>();
                // Six default entries, one per threshold, numbered 1 to 6.
                for (int i = 1; i < 7; i++)
                {
                    ThresholdNames.Add(SmartFrame.Modules.View.TargetDraw.Properties.Resources.stringBeamOnPlaneThreshold + " " + i);
                    ThickLine.Add(false);
                    AlphaPercent.Add(100);
                }
                LegendTitle = SmartFrame.Modules.View.TargetDraw.Properties.Resources.stringBeamOnPlaneLegendTitle;
                FlipAzimuth = true;
                FlipElevation = false;
            }
            /// <summary>
            /// Adding threshold to the set of thresholds.
            /// </summary>
            /// <param name="ths"></param>
            /// <param name="settings"></param>
            public void AddThreshold(ThresholdDrawingSettings ths, TargetDrawSettings settings)
            {
                // Appends to all five lists together so their indexes stay aligned.
                ThresholdNames.Add(ths.getText(settings));
                Colors.Add(new byte[] { ths.ThresholdColor.B, ths.ThresholdColor.G, ths.ThresholdColor.R });
                ThickLine.Add(ths.ThresholdIsThick);
                // Levels under 20 dB get 25% of the contour alpha, and the rest get 60%.
                AlphaPercent.Add(ths.ThresholdLevel < 20f ? 25 : 60);
                // Levels at or below 10.1 are raised to 10.001, just above clipping; e.g. 8
                // becomes 10.001.
                Thresholds.Add(ths.ThresholdLevel > snrClipping + 0.1f ? ths.ThresholdLevel : snrClipping + 0.001f);
            }
        }
    }
}
