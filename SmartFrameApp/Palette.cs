/*
 * Supplies fixed System.Drawing brushes for owner-drawn combo box items and one fixed color.
 * Validity and selection state are mapped to a background brush and a text brush by two selector
 * methods.
 */
using System.Drawing;
using System.Windows;

namespace SmartFrame
{
    public class Palette
    {
        //--------------------------------------------------------//
        // Palette for Combo Box

        static public System.Drawing.Brush cmbValidItemBackground { get { return Brushes.White; } }
        static public System.Drawing.Brush cmbValidItemText { get { return Brushes.Black; } }

        static public System.Drawing.Brush cmbInvalidItemBackground { get { return Brushes.Gray; } }
        static public System.Drawing.Brush cmbInvalidItemText { get { return Brushes.Black; } }


        static public System.Drawing.Brush cmbSelectedValidItemBackground { get { return Brushes.DodgerBlue; } }
        static public System.Drawing.Brush cmbSelectedValidItemText { get { return Brushes.White; } }

        static public System.Drawing.Brush cmbSelectedInvalidItemBackground { get { return Brushes.Navy; } }
        static public System.Drawing.Brush cmbSelectedInvalidItemText { get { return Brushes.White; } }


        /// <summary>
        /// Picks one of four background brushes from the two flags. For example, isValid=false and
        /// isSelected=true gives Navy, while isValid=false and isSelected=false gives Gray.
        /// </summary>
        static public System.Drawing.Brush cmbItemBackgroundBrush(bool isValid, bool isSelected)
        {
            if (isValid)
            {
                if (isSelected)
                    return cmbSelectedValidItemBackground;
                else
                    return cmbValidItemBackground;
            }
            else
            {
                if (isSelected)
                    return cmbSelectedInvalidItemBackground;
                else
                    return cmbInvalidItemBackground;
            }
        }

        //--------------------------------------------------------//
        static public System.Drawing.Color RALBETOLogoBackground { get { return Color.FromArgb(8, 71, 118); } }

        /// <summary>
        /// Only isSelected affects the result, because both text brushes are the same for valid and
        /// invalid items. Selected items get White text and unselected items get Black text.
        /// </summary>
        static public System.Drawing.Brush cmbItemTextBrush(bool isValid, bool isSelected)
        {
            if (isValid)
            {
                if (isSelected)
                    return cmbSelectedValidItemText;
                else
                    return cmbValidItemText;
            }
            else
            {
                if (isSelected)
                    return cmbSelectedInvalidItemText;
                else
                    return cmbInvalidItemText;
            }
        }

    }
}
