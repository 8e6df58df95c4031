/*
 * Maps an item's valid and selected flags to fixed WPF brushes for its background and text, with
 * each selector choosing among four static properties.
 */
using System.Windows;
using System.Windows.Media;

namespace SmartFrame
{
  public class WPFPalette
  {
    /// <summary>
    /// Each getter returns a predefined brush from Brushes, which is frozen and so cannot be
    /// modified by callers.
    /// </summary>
    public static Brush cmbValidItemBackground          { get { return Brushes.White; }    }
    public static Brush cmbValidItemText                { get { return Brushes.Black; }    }
    public static Brush cmbInvalidItemBackground        { get { return Brushes.Gray; }     }
    public static Brush cmbInvalidItemText              { get { return Brushes.Black; }    }
    public static Brush cmbSelectedValidItemBackground  { get { return Brushes.DodgerBlue; } }
    public static Brush cmbSelectedValidItemText        { get { return Brushes.White; }    }
    public static Brush cmbSelectedInvalidItemBackground{ get { return Brushes.Navy; }       }
    public static Brush cmbSelectedInvalidItemText      { get { return Brushes.White; }    }


    /// <summary>
    /// Validity is checked first, then selection: invalid and selected gives Navy, and invalid and
    /// unselected gives Gray.
    /// </summary>
    public static Brush cmbItemBackgroundBrush(bool isValid, bool isSelected)
    {
      if (isValid)
      {
        if (isSelected) return cmbSelectedValidItemBackground;
                        return cmbValidItemBackground;
      }
      if (isSelected) return cmbSelectedInvalidItemBackground;
      return cmbInvalidItemBackground;
    }
    
    /// <summary>
    /// Text is White whenever the item is selected and Black otherwise, regardless of validity.
    /// </summary>
    public static Brush cmbItemTextBrush(bool isValid, bool isSelected)
    {
      if (isValid)
      {
        if (isSelected) return cmbSelectedValidItemText;
                        return cmbValidItemText;
      }
      if (isSelected) return cmbSelectedInvalidItemText;
      return cmbInvalidItemText;
    }
  }
}
