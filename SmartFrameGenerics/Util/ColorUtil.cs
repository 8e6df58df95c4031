/*
 * Blends and fades GDI+ colors, interpolating each channel separately through selector delegates.
 */
using System.Windows.Media;

namespace SmartFrame.Generic.Util
{
    public static class ColorUtil
    {
        /// <summary>
        /// A lambda at or below 0, or at or above 1, returns that endpoint unchanged, alpha
        /// included. In between, alpha is 255 unless withAlpha is set.
        /// </summary>
        public static System.Drawing.Color LERP(System.Drawing.Color c1, System.Drawing.Color c2, double lambda, bool withAlpha = false)
        {
            if (lambda <= 0.0) return c1;
            if (lambda >= 1.0) return c2;

            int A = withAlpha ? LERP(c1, c2, lambda, alphaSelector) : 255;
            int R = LERP(c1, c2, lambda, redSelector);
            int G = LERP(c1, c2, lambda, greenSelector);
            int B = LERP(c1, c2, lambda, blueSelector);

            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

        private delegate byte ComponentSelector(System.Drawing.Color color);
        private static ComponentSelector redSelector = (color) => color.R;
        private static ComponentSelector greenSelector = (color) => color.G;
        private static ComponentSelector blueSelector = (color) => color.B;
        private static ComponentSelector alphaSelector = (color) => color.A;

        private static byte LERP(System.Drawing.Color c1, System.Drawing.Color c2, double lambda, ComponentSelector selector)
        {
            // The cast truncates: R going from 0 to 255 at lambda 0.5 gives 127.5, stored as 127.
            return (byte)(selector(c1) + ((selector(c2) - selector(c1)) * lambda));
        }

        /// <summary>
        /// Scales the color's own alpha by a/255: a of 128 on alpha 128 gives 64. FromArgb throws
        /// when the result falls outside 0..255.
        /// </summary>
        public static System.Drawing.Color AdjustAlpha(int a, System.Drawing.Color c)
        {
            return System.Drawing.Color.FromArgb(a * (int)c.A / 255, c);
        }

    }
}
