/*
 * A coordinate editor labelled with latitude and longitude resource prefixes, with seven-decimal
 * formatting and wider, margined input fields.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    public class GeoCoordinates : Coordinates
    {
        #region Creation and destruction

        public GeoCoordinates() : base(SmartFrame.WPF.Controls.Properties.Resources.prefixLatitude, SmartFrame.WPF.Controls.Properties.Resources.prefixLongitude)
        {
            // Seven decimals switch the format to "{0:0.0000000}" and clear any FormatProvider
            // through the NumberDecimals callback.
            NumberDecimals = 7;
            xCoordinate.Input.MinWidth = 60;
            yCoordinate.Input.MinWidth = 60;
            xCoordinate.Input.MaxWidth = 75;
            yCoordinate.Input.MaxWidth = 75;
            xCoordinate.Input.MaxWidth = 80;
            yCoordinate.Input.MaxWidth = 80;
            xCoordinate.Input.Margin = new Thickness(4, 0, 0, 0);
            yCoordinate.Input.Margin = new Thickness(4, 0, 0, 0);
        }
        #endregion
    }
}
