using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Colour maps of the value legends, the size and access helpers of the views.
    /// </summary>
    public partial class HelperMethods
    {
        /// <summary>
        /// Colour ramps for values between a low and a high limit. Map4 is the three-colour scale
        /// made of the legend's low, mid and high colours; the others are fixed ramps.
        /// </summary>
        public enum ColorMaps
        {
            Jet,
            Red,
            Heat,
            IRSB,
            cmap_Hot,
            Map4,
            // The ramp the StructExplorer colours its curves with: black, purple, red, yellow.
            GnuPlot,
        }

        /// <summary>
        /// Corner colours of each fixed ramp, spaced evenly from the low to the high end.
        /// </summary>
        private static readonly Dictionary<ColorMaps, Color[]> colorMapCorners = new Dictionary<ColorMaps, Color[]>
        {
            { ColorMaps.Jet, new[] { Color.FromArgb(0, 0, 131), Color.FromArgb(0, 0, 255), Color.FromArgb(0, 255, 255), Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(128, 0, 0) } },
            { ColorMaps.Red, new[] { Color.FromArgb(0, 0, 131), Color.FromArgb(0, 0, 255), Color.FromArgb(0, 255, 255), Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0) } },
            { ColorMaps.Heat, new[] { Color.FromArgb(0, 0, 255), Color.FromArgb(0, 255, 170), Color.FromArgb(255, 255, 85), Color.FromArgb(255, 0, 0) } },
            { ColorMaps.IRSB, new[] { Color.FromArgb(0, 0, 0), Color.FromArgb(85, 0, 85), Color.FromArgb(170, 85, 170), Color.FromArgb(255, 255, 255) } },
            { ColorMaps.cmap_Hot, new[] { Color.FromArgb(0, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 255, 0), Color.FromArgb(255, 255, 255) } },
            { ColorMaps.GnuPlot, new[] { Color.FromArgb(0, 0, 0), Color.FromArgb(128, 4, 255), Color.FromArgb(180, 32, 0), Color.FromArgb(221, 108, 0), Color.FromArgb(255, 255, 0) } },
        };

        private readonly Dictionary<ColorMaps, Color[]> colorMapTables = new Dictionary<ColorMaps, Color[]>();

        /// <summary>
        /// Builds the 256-entry table of a fixed ramp once; false for a map without a table.
        /// </summary>
        public bool CheckAndInitializeColorMap(ColorMaps colorMap)
        {
            lock (colorMapTables)
            {
                if (colorMapTables.ContainsKey(colorMap))
                {
                    return true;
                }
                Color[] corners;
                if (!colorMapCorners.TryGetValue(colorMap, out corners))
                {
                    return false;
                }
                Color[] table = new Color[256];
                for (int i = 0; i < table.Length; i++)
                {
                    table[i] = Blend(corners, i / 255f);
                }
                colorMapTables[colorMap] = table;
                return true;
            }
        }

        /// <summary>
        /// Colour of a value on a fixed ramp; values beyond the limits take the end colours.
        /// </summary>
        public Color GetColorOfMap(ColorMaps colorMap, float value, float lowLimit, float highLimit, byte alpha)
        {
            if (!CheckAndInitializeColorMap(colorMap))
            {
                return Color.Empty;
            }
            float position = highLimit > lowLimit ? (value - lowLimit) / (highLimit - lowLimit) : 0f;
            int index = (int)Math.Round(Math.Max(0f, Math.Min(1f, position)) * 255);
            return Color.FromArgb(alpha, colorMapTables[colorMap][index]);
        }

        /// <summary>
        /// Colour of a value between lowLimit and highLimit: from the three-colour scale (a
        /// transparent mid colour makes it a two-colour scale) or from a fixed ramp. Values outside
        /// the limits and NaN get defaultColor.
        /// </summary>
        public static Color CalculateColorByValue(float lowLimit, float highLimit, Color colorLowLimit, Color colorMidValue, Color colorHighLimit,
            float value, Color defaultColor, byte alpha, ColorMaps colorMap)
        {
            if (float.IsNaN(value) || value < lowLimit || value > highLimit)
            {
                return defaultColor;
            }
            if (colorMap != ColorMaps.Map4)
            {
                return Instance.GetColorOfMap(colorMap, value, lowLimit, highLimit, alpha);
            }
            Color[] corners = colorMidValue.A == 0
                ? new[] { colorLowLimit, colorHighLimit }
                : new[] { colorLowLimit, colorMidValue, colorHighLimit };
            float position = highLimit > lowLimit ? (value - lowLimit) / (highLimit - lowLimit) : 0f;
            return Color.FromArgb(alpha, Blend(corners, position));
        }

        /// <summary>
        /// Linear blend along evenly spaced corner colours; position 0 is the first, 1 the last.
        /// </summary>
        private static Color Blend(Color[] corners, float position)
        {
            float scaled = position * (corners.Length - 1);
            int lower = Math.Min((int)scaled, corners.Length - 2);
            float t = scaled - lower;
            Color a = corners[lower];
            Color b = corners[lower + 1];
            return Color.FromArgb(
                (int)Math.Round(a.R + (b.R - a.R) * t),
                (int)Math.Round(a.G + (b.G - a.G) * t),
                (int)Math.Round(a.B + (b.B - a.B) * t));
        }

        /// <summary>
        /// A size designed for 96 dpi, scaled to the screen resolution.
        /// </summary>
        public Size GetDPIScaledSize(Size size)
        {
            SizeF scale = GetDPIScaleSizeF();
            return new Size((int)Math.Round(size.Width * scale.Width), (int)Math.Round(size.Height * scale.Height));
        }

        /// <summary>
        /// False when the object's class carries an SFPropertyAccessControlAttribute that hides it
        /// from the run-time user level or app type.
        /// </summary>
        public bool IsAccessAllowed(object settings)
        {
            SFPropertyAccessControlAttribute access = settings == null ? null
                : settings.GetType().GetCustomAttributes(typeof(SFPropertyAccessControlAttribute), true)
                    .OfType<SFPropertyAccessControlAttribute>().FirstOrDefault();
            return access == null || access.Browsable;
        }
    }
}
