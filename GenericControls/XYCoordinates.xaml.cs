/*
 * Provides a Coordinates control with the prefixes "X" and "Y" and fixed width limits and margins
 * on both inputs.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    public class XYCoordinates : Coordinates
    {
        #region Creation and destruction

        /// <summary>
        /// Because the prefixes are not empty, the base constructor skips its tight-packing layout,
        /// so only the sizes set here apply.
        /// </summary>
        public XYCoordinates() : base("X", "Y")
        {
            // The width range keeps the X/Y fields from stretching with long values.
            xCoordinate.Input.MinWidth = 45;
            yCoordinate.Input.MinWidth = 45;
            xCoordinate.Input.MaxWidth = 60;
            yCoordinate.Input.MaxWidth = 60;
            xCoordinate.Input.Margin = new Thickness(4, 0, 0, 0);
            yCoordinate.Input.Margin = new Thickness(4, 0, 0, 0);
        }
        #endregion
    }
}
