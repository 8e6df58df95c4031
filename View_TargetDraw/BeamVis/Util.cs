/*
 * Loads antenna patterns and turns them into linear gain tables, plus the pixel, contour and color
 * helpers used for beam drawing. getBeamData adjusts the beam type for the waveform and serves
 * repeated calls from a concurrent per-type cache. Otherwise it reads a new AntennaDataPool,
 * normalizes each pattern to a 0 dB peak, resamples it to 181 one-degree steps from -90 to 90,
 * converts it to linear and scales both tables so that az·el/r^4 yields SNR. Callers read the
 * tables with InterpLookup at angle + 90. resetbeamData drops cached entries so the next
 * getBeamData call reloads them.
 */
using Microsoft.DirectX;
using SmartFrame.App.Manager;
using SmartFrame.Modules.View.TargetDraw.ISOSNR;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TargetDraw.BeamVis
{
    public static class Util
    {
        public static void resetbeamData(SensorBeamTypes beamType)
        {
            // Calc_All empties the whole cache; any other type removes only the entry under
            // exactly that key.
            if (beamType == SensorBeamTypes.Calc_All)
            {
                BeamDataCache.Clear();
                return;
            }

            Tuple<AntennaConfiguration.AntennaParameters, float[], float[]> curr;
            BeamDataCache.TryRemove(beamType, out curr);
        }

        /// <summary>
        /// Returns null, with both tables set to null, when the pool has no data for the adjusted
        /// type. The cached parameter object is shared, so range limits for the current waveForm
        /// are set on it on every call, whether the cache is hit or missed.
        /// </summary>
        public static AntennaConfiguration.AntennaParameters getBeamData(SensorBeamTypes beamType, int waveForm, out float[] levelsAz, out float[] levelsEl)
        {
            // The cache key is the beam type after this adjustment.
            AntennaConfiguration.AdjustBeamType(ref beamType, waveForm);

            if (BeamDataCache.ContainsKey(beamType))
            {
                Tuple<AntennaConfiguration.AntennaParameters, float[], float[]> curr = BeamDataCache[beamType];
                levelsAz = curr.Item2;
                levelsEl = curr.Item3;
                curr.Item1.SetRangeLimits(AntennaConfiguration.GetAntennaRangeLimits(beamType, waveForm));
                return curr.Item1;
            }

            var antennaDataPool = new AntennaDataPool();
            antennaDataPool.GetAntennaData(beamType);

            // is the beamtype supported?
            if (!antennaDataPool.DataPool.ContainsKey(beamType))
            {
                levelsAz = null;
                levelsEl = null;
                return null;
            }

            // antenna parameters
            var antennaPars = AntennaConfiguration.GetAntennaParameters(beamType, -1);

            // normalized at max value, also define max beam range of levels
            var data = antennaDataPool.DataPool[beamType];

            // sqrt(10^(SNRAtRange/10)·RangeAtSNR^4) goes into each table, so on boresight
            // az·el/R^4 equals 10^(SNRAtRange/10). E.g. 20 dB at 100 m gives a product of 10^10,
            // and 10^10/10^8 = 100, which is 20 dB.
            var _levelW0dB = Math.Pow(Math.Pow(Math.Pow(10.0, antennaPars.SNRAtRange * 0.1) * Math.Pow(antennaPars.RangeAtSNR, 4.0), 0.25), 2.0);

            getBeamData(data.AnglesAzimuth, data.LevelsAzimuth, _levelW0dB, out levelsAz);
            getBeamData(data.AnglesElevation, data.LevelsElevation, _levelW0dB, out levelsEl);

            BeamDataCache[beamType] = new Tuple<AntennaConfiguration.AntennaParameters, float[], float[]>(antennaPars, levelsAz, levelsEl);

            antennaPars.SetRangeLimits(AntennaConfiguration.GetAntennaRangeLimits(beamType, waveForm));

            return antennaPars;
        }

        /// <summary>
        /// The order matters: normalization and resampling work in dB, then the values are
        /// converted to linear and finally scaled. levelsRaw is normalized in place.
        /// </summary>
        public static void getBeamData(float[] anglesRaw, float[] levelsRaw, double maxRange2, out float[] levels)
        {
            // normalize to max. 0 dB
            NormalizeLevels(levelsRaw);

            // on equal grid from [-90;90]
            levels = UniformizeLevels(anglesRaw, levelsRaw);

            //invert (dB) data, raising W
            InvertLogLevels(levels);

            // raw level: range^4 at 10dB --> S = 10*log10(S/range^4) <=> 10 ^ (S/10) * range^4 = S when assuming
            // perfect singular to iso-uniform antenna diagram;
            // assume r^4--total metric, c_az * S_az = c_el * S_el = sqrt(c_total)
            MultElementwise(levels, Convert.ToSingle(maxRange2));
        }

        /// <summary>
        /// Normalizing level data to maximum value of the levels = 0dB.
        /// </summary>
        /// <param name="levels"></param>
        public static void NormalizeLevels(float[] levels)
        {
            // Shifts the values so the peak is 0 dB, e.g. [-3, 5, 2] becomes [-8, 0, -3]; Max
            // throws on an empty array.
            var max = levels.Max();
            for (var i = 0; i < levels.Length; i++)
            {
                levels[i] -= max;
            }
        }

        /// <summary>
        /// Invert log-levels
        /// </summary>
        /// <param name="levels"></param>
        public static void InvertLogLevels(float[] levels)
        {
            for (var i = 0; i < levels.Length; i++)
            {
                // 0 dB becomes 1, -3 dB about 0.5 and -10 dB 0.1.
                levels[i] = Convert.ToSingle(Math.Pow(10.0, levels[i] * 0.1));
            }
        }
        /// <summary>
        /// Elementwise multiply array values with given value.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="mult"></param>

        public static void MultElementwise(float[] values, float mult)
        {
            for (var i = 0; i < values.Length; i++)
            {
                values[i] *= mult;
            }
        }

        /// <summary>
        /// Linear interpolation lookup for float, does not extrapolate and is limited at the boundaries.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static float InterpLookup(float[] values, float i)
        {
            // The index is a fractional position, e.g. 45.3 gives 0.7·v[45] + 0.3·v[46]; positions
            // at or past the last index return the last value.
            var l = (float)Math.Floor((double)i);
            var d = i - l;
            // valid index in array?
            int x = Math.Max(Math.Min((int)l, values.Length - 1), 0);
            int xi = x + 1;
            if (xi > values.Length - 1)
            {
                return values[x];
            }
            return (1f - d) * values[x] + d * values[xi];
        }

        public static Image ImageFromByteArray(this byte[] arr, int width, int height)
        {
            // arr must hold width·height·4 bytes in BGRA order; rows of 32-bit pixels have no
            // padding, so one straight copy of the buffer fills the locked bitmap.
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var r = new Rectangle(0, 0, width, height);
            BitmapData data = bmp.LockBits(r, ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr dataPtr = data.Scan0;

            Marshal.Copy(arr, 0, dataPtr, arr.Length);
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>
        /// Creates a level vector on an uniform grid between -90° to 90°, as no level data can be delivered for beyond these angles.
        /// Uses nearest-neighbor interpolation.
        /// </summary>
        /// <param name="angles"></param>
        /// <param name="levels"></param>
        /// <returns></returns>
        public static float[] UniformizeLevels(float[] angles, float[] levels)
        {
            var i = 90.0f;
            // 181 grid values, where index ik stands for the angle ik − 90.
            var levelsOut = new float[Convert.ToInt32(2.0 * i) + 1];
            for (var ik = 0; ik < levelsOut.Length; ik++)
            {
                var sw = ik - i;
                var mindelta = 1000f;
                var i0 = 0;
                for (var j = 0; j < angles.Length; j++)
                {
                    var delta = Math.Abs(sw - angles[j]);
                    if (delta < mindelta)
                    {
                        mindelta = delta;
                        i0 = j;
                    }
                }

                // Only samples within 0.5° of the grid angle are used; other grid cells are set to
                // 0. The nearest sample is blended with its neighbour on the far side of the grid
                // angle, treating i0 − 1 as lower and i0 + 1 as higher, so angles are expected in
                // ascending order. E.g. samples at -1.2 and 0.3 for grid angle 0 give v = 0.3/1.5
                // = 0.2, so the result is 0.8·L(0.3) + 0.2·L(-1.2).
                if (mindelta < 0.5)
                {
                    // interpolate back/forth
                    if (angles[i0] > sw)
                    {
                        if (i0 - 1 > 0)
                        {
                            var v = (angles[i0] - sw) / (angles[i0] - angles[i0 - 1]);
                            levelsOut[ik] = (1.0f - v) * levels[i0] + v * levels[i0 - 1];
                        }
                        else
                        {
                            levelsOut[ik] = levels[i0];
                        }
                    }
                    else
                    {
                        if (i0 + 1 < angles.Length)
                        {
                            var v = (angles[i0] - sw) / (angles[i0] - angles[i0 + 1]);
                            levelsOut[ik] = (1.0f - v) * levels[i0] + v * levels[i0 + 1];
                        }
                        else
                        {
                            levelsOut[ik] = levels[i0];
                        }
                    }
                }
                else
                {
                    levelsOut[ik] = 0f;
                }
            }
            return levelsOut;
        }

        /// <summary>
        /// Channel masks for SetPixel in BGRA order; the fourth flag is alpha.
        /// </summary>
        public static bool[] MASK_BGR_NO_ALPHA = new bool[4] { true, true, true, false };
        public static bool[] MASK_ALL = new bool[4] { true, true, true, true };
        /// <summary>
        /// Writes only the masked channels; coordinates outside the image are ignored.
        /// </summary>
        public static void SetPixel(byte[] data, int width, int height, int x, int y, byte[] pixelValues, bool[] mask)
        {
            if (x < width && x >= 0 && y < height && y >= 0)
            {
                for (var i = 0; i < 4; i++)
                {
                    if (mask[i])
                    {
                        data[(y * width + x) * 4 + i] = pixelValues[i];
                    }
                }
            }
        }

        /// <summary>
        /// Alpha add that saturates at 255, e.g. 200 + 80 becomes 255; coordinates outside the
        /// image are ignored.
        /// </summary>
        public static void AddAlpha(byte[] data, int width, int height, int x, int y, byte alphaValue)
        {
            if (x < width && x >= 0 && y < height && y >= 0)
            {
                data[(y * width + x) * 4 + 3] = Convert.ToByte(Math.Min(data[(y * width + x) * 4 + 3] + alphaValue, 255));
            }
        }


        /// <summary>
        /// True when the pixel is at or above the threshold and either lies on the image edge or
        /// has a 4-neighbour below the threshold; out-of-range coordinates give false. E.g. a value
        /// of 12 with a left neighbour of 9 is a contour pixel at threshold 10.
        /// </summary>
        public static bool IsContourPixel(float[] data, int width, int height, int x, int y, float threshold)
        {
            if (x >= width || x < 0 || y >= height || y < 0
                || data[y * width + x] < threshold)
            {
                return false;
            }

            return x <= 0 || y <= 0 || x >= width - 1 || y >= height - 1
                || data[y * width + x + 1] < threshold
                || data[y * width + x - 1] < threshold
                || data[(y + 1) * width + x] < threshold
                || data[(y - 1) * width + x] < threshold;
        }

        /// <summary>
        /// Picks the highest index whose threshold is below snr, falling back to 0, and reads that
        /// BGR triple with modulo wrap; e.g. the default thresholds with 22 dB give index 2.
        /// </summary>
        public static void ColorMappingSNR (float snr, List<float> thresholds, List<byte[]> colors, out byte red, out byte green, out byte blue)
        {
            var result = 0;
            for (var i = thresholds.Count - 1; i >= 0; i--)
            {
                if (thresholds[i] < snr)
                {
                    result = i;
                    break;
                }
            }

            red = colors[result % colors.Count][2];
            green = colors[result % colors.Count][1];
            blue = colors[result % colors.Count][0];
        }

        /// <summary>
        /// Picks the highest index whose ThresholdLevel is at most snr, or index 0 if none is, and
        /// returns that level; the list must not be empty.
        /// </summary>
        public static double ColorMappingSNR(double snr, IList<ThresholdDrawingSettings> thresholds, out byte red, out byte green, out byte blue)
        {
            var result = thresholds.Count - 1;
            for (; result > 0; result--)
            {
                if (thresholds[result].ThresholdLevel <= snr)
                    break;
            }

            red = thresholds[result].ThresholdColor.R;
            green = thresholds[result].ThresholdColor.G;
            blue = thresholds[result].ThresholdColor.B;
            return thresholds[result].ThresholdLevel;
        }

        /// <summary>
        /// calculation of RGB color of current SNR on JET scaling.
        /// On input val has to be scaled so that it is in a range [-1...0...1]
        /// </summary>
        /// <param name="value"></param>
        public static void ColorMappingJET(double value, out byte red, out byte green, out byte blue)
        {
            // Three copies of one trapezoid shifted by 0.5: an input of -1 gives dark blue
            // (0,0,127), 0 gives (127,255,127) and 1 gives dark red (127,0,0).
            red = (byte)(baseColorJET(value - 0.5) * 255);
            green = (byte)(baseColorJET(value) * 255);
            blue = (byte)(baseColorJET(value + 0.5) * 255);
        }

        public static double interpolateJET(double val, double y0, double x0, double y1, double x1)
        {
            // Line through (x0, y0) and (x1, y1) evaluated at val; the arguments come in y-then-x
            // order.
            return (val - x0) * (y1 - y0) / (x1 - x0) + y0;
        }

        public static double baseColorJET(double val)
        {
            // 0 up to -0.75, rising to 1 at -0.25, flat until 0.25, falling back to 0 at 0.75 and
            // 0 beyond.
            if (val <= -0.75)
                return 0;
            else if (val <= -0.25)
                return interpolateJET(val, 0.0, -0.75, 1.0, -0.25);
            else if (val <= 0.25)
                return 1.0;
            else if (val <= 0.75)
                return interpolateJET(val, 1.0, 0.25, 0.0, 0.75);
            else return 0.0;
        }

        /// <summary>
        /// Cache used for getting beam data. 
        /// </summary>
        private static ConcurrentDictionary<SensorBeamTypes, Tuple<AntennaConfiguration.AntennaParameters, float[], float[]>> BeamDataCache = new ConcurrentDictionary<SensorBeamTypes, Tuple<AntennaConfiguration.AntennaParameters, float[], float[]>>();
    }
}
