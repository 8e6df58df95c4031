using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Small helpers shared by the windows and settings.
    /// </summary>
    public class HelperMethods
    {
        private static HelperMethods instance;

        public static HelperMethods Instance => instance ?? (instance = new HelperMethods());

        /// <summary>
        /// Factor of the screen resolution to the 96 dpi the windows were designed for.
        /// </summary>
        public static SizeF GetDPIScaleSizeF()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new SizeF(graphics.DpiX / 96f, graphics.DpiY / 96f);
            }
        }

        /// <summary>
        /// Sets the value of a NumericUpDown, kept within its range, without raising the given
        /// ValueChanged handler.
        /// </summary>
        public static void UpdateNUDValue(NumericUpDown nud, float value, EventHandler valueChanged)
        {
            nud.ValueChanged -= valueChanged;
            decimal newValue = (decimal)value;
            nud.Value = Math.Max(nud.Minimum, Math.Min(nud.Maximum, newValue));
            nud.ValueChanged += valueChanged;
        }

        /// <summary>
        /// The number a text holds, ignoring surrounding blanks; 0 when it holds none.
        /// </summary>
        public int ParseToInt(string text)
        {
            int value;
            return int.TryParse(text?.Trim(), out value) ? value : 0;
        }
    }
}
