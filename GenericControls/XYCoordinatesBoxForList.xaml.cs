/*
 * Narrow variant of the XYCoordinates editor for list rows. It has fixed 55-pixel fields with
 * 50-pixel inputs, no prefix or postfix labels, and no margin on the second field.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    public class XYCoordinatesBoxForList : XYCoordinates
    {
        #region Creation and destruction

        public XYCoordinatesBoxForList() : base()
        {
            /// default habit
            this.MinWidth = 0;
            xCoordinate.Width = 55;
            yCoordinate.Width = 55;
            xCoordinate.Prefix.Visibility = Visibility.Collapsed;
            yCoordinate.Prefix.Visibility = Visibility.Collapsed;
            xCoordinate.Postfix.Visibility = Visibility.Collapsed;
            yCoordinate.Postfix.Visibility = Visibility.Collapsed;
            xCoordinate.Input.Width = 50;
            yCoordinate.Input.Width = 50;
            yCoordinate.Margin = new Thickness();
        }
        #endregion
    }
}
