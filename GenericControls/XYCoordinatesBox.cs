/*
 * Reuses the list-sized coordinate editor but sets its coordinate panel to stack the two fields
 * vertically.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    public class XYCoordinatesBox : XYCoordinatesBoxForList
    {
      #region Creation and destruction
    
      public XYCoordinatesBox()
      {
        coordPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
      }

      #endregion Creation and destruction
    }
}
