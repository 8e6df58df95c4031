namespace SmartFrame.Generic.TypeConverters
{
    /// <summary>
    /// Colour conversions shared by the type converters.
    /// </summary>
    public static class ConverterHelper
    {
        /// <summary>
        /// Packs a WPF colour into one int as System.Drawing.Color.FromArgb reads it.
        /// </summary>
        public static int ToARGB(System.Windows.Media.Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        /// <summary>
        /// Gives the four channels in the order alpha, red, green, blue.
        /// </summary>
        public static byte[] ToARGB(System.Drawing.Color color)
        {
            return new byte[] { color.A, color.R, color.G, color.B };
        }
    }
}
