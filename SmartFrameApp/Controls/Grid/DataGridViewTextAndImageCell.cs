/*
 * Paints a text cell normally and then draws an image over it, taking the cell's own Image first
 * and the owning column's image second.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Controls.Grid
{
    /// <summary>
    /// Text cell that draws an image in its left padding: its own Image, else the image of its
    /// DataGridViewTextAndImageColumn.
    /// </summary>
    public class DataGridViewTextAndImageCell : DataGridViewTextBoxCell
    {
        public Image Image { get; set; }

        public override object Clone()
        {
            // base.Clone makes a cell of the same runtime type, so the cast holds; both cells then
            // share one Image object.
            DataGridViewTextAndImageCell cell = (DataGridViewTextAndImageCell)base.Clone();
            cell.Image = Image;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            // With no own image, a column of any other type yields null and nothing extra is
            // drawn.
            Image image = Image ?? (OwningColumn as DataGridViewTextAndImageColumn)?.Image;
            if (image != null)
            {
                // Drawn at its own size from the cell's top-left corner, on top of the text
                // already painted.
                graphics.DrawImageUnscaled(image, cellBounds.Location);
            }
        }
    }
}
