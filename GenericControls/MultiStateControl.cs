/*
 * Holds two internal extension helpers for WPF UI code, plus the constructor of the partial
 * MultiStateControl class, which builds its markup-defined parts through InitializeComponent.
 */
using System;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Drawing;


namespace SmartFrame.WPF.Controls
{
    #region extension methods

    internal static class Util
    {
        internal static ImageSource ToImageSource(this Icon icon)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Prefixes an underscore so WPF uses the first character as the access key, so "Save"
        /// becomes "_Save"; input that already contains any underscore is returned unchanged.
        /// </summary>
        internal static string TryAddKeyboardAccellerator(this string input)
        {
            if (input.Contains("_"))
                return input;
            return "_" + input;
        }
    }

    #endregion

    public partial class MultiStateControl
    {
        #region public

        /// <summary>
        /// Constructor
        /// </summary>
        public MultiStateControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
