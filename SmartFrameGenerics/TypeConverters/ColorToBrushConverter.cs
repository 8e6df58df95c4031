/*
 * Converts colors to solid brushes and back, across both WPF media types and System.Drawing types.
 * The binding methods and the four typed static helpers all funnel into ConvertColorToBrush or
 * ConvertBrushToColor. Those switch first on the runtime type of the value, then on the exact
 * requested type. Crossing between the two libraries goes through ConverterHelper.ToARGB, which
 * yields a byte array for a drawing color and an integer for a media color. Any pair that is not
 * matched, and any null value or type, yields null.
 */
using System;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows;

namespace SmartFrame.Generic.TypeConverters
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertColorToBrush(value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBrushToColor(value, targetType);
        }

        public static System.Windows.Media.Brush ColorToMediaBrush(System.Windows.Media.Color color)
        {
            return ConvertColorToBrush(color, typeof(System.Windows.Media.Brush)) as System.Windows.Media.Brush;
        }

        public static System.Windows.Media.Brush ColorToMediaBrush(System.Drawing.Color color)
        {
            return ConvertColorToBrush(color, typeof(System.Windows.Media.Brush)) as System.Windows.Media.Brush;
        }

        public static System.Drawing.Brush ColorToDrawingBrush(System.Windows.Media.Color color)
        {
            return ConvertColorToBrush(color, typeof(System.Drawing.Brush)) as System.Drawing.Brush;
        }

        public static System.Drawing.Brush ColorToDrawingBrush(System.Drawing.Color color)
        {
            return ConvertColorToBrush(color, typeof(System.Drawing.Brush)) as System.Drawing.Brush;
        }

        /// <summary>
        /// The target must equal Brush exactly: asking for SolidColorBrush or SolidBrush falls
        /// through to null, even though those are what gets built.
        /// </summary>
        public static object ConvertColorToBrush(object value, Type targetType)
        {
            if (value == null || targetType == null)
            {
                return null;
            }

            if (value is System.Windows.Media.Color)
            {
                System.Windows.Media.Color color = (System.Windows.Media.Color)value;
                if (targetType == typeof(System.Windows.Media.Brush))
                {
                    return new System.Windows.Media.SolidColorBrush(color);
                }
                else if (targetType == typeof(System.Drawing.Brush))
                {
                    // FromArgb(int) reads its argument as alpha in the top byte, then red, green
                    // and blue, so the integer from ToARGB must be packed that way.
                    return new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(ConverterHelper.ToARGB(color)));
                }
            }
            else if (value is System.Drawing.Color)
            {
                System.Drawing.Color color = (System.Drawing.Color)value;
                // The array is indexed as alpha, red, green, blue, matching the argument order of
                // Media.Color.FromArgb.
                byte[] argb = ConverterHelper.ToARGB(color);
                if (targetType == typeof(System.Windows.Media.Brush))
                {

                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(argb[0], argb[1], argb[2], argb[3]));
                }
                else if (targetType == typeof(System.Drawing.Brush))
                {
                    return new System.Drawing.SolidBrush(color);
                }
            }

            return null;
        }

        public static object ConvertBrushToColor(object value, Type targetType)
        {
            if (value == null || targetType == null)
            {
                return null;
            }

            // Only the two solid brush types are handled; gradient, image or any other brush
            // returns null.
            if (value is System.Drawing.SolidBrush)
            {
                System.Drawing.SolidBrush brush = (value as System.Drawing.SolidBrush);
                byte[] argb = ConverterHelper.ToARGB(brush.Color);
                if (targetType == typeof(System.Drawing.Color))
                {
                    // A request in the same library returns the brush's own color without going
                    // through ARGB.
                    return brush.Color;
                }
                else if (targetType == typeof(System.Windows.Media.Color))
                {
                    return System.Windows.Media.Color.FromArgb(argb[0], argb[1], argb[2], argb[3]);
                }
            }
            else if (value is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.SolidColorBrush brush = (value as System.Windows.Media.SolidColorBrush);
                int argb = ConverterHelper.ToARGB(brush.Color);

                if (targetType == typeof(System.Drawing.Color))
                {
                    return System.Drawing.Color.FromArgb(argb);
                }
                else if (targetType == typeof(System.Windows.Media.Color))
                {
                    return brush.Color;
                }
            }

            return null;
        }
    }
}
