/*
 * Provides a DataGridView text box column whose cells come from the DataGridViewTextAndImageCell
 * template and which carries one image. Setting the image widens the left padding of the default
 * cell style to the image's width, so the text begins after it.
 */
using System.Windows.Forms;
using System.Drawing;

namespace SmartFrame.App.Controls.Grid
{
    public class DataGridViewTextAndImageColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewTextAndImageColumn()
            : base()
        {
            this.CellTemplate = new DataGridViewTextAndImageCell();
        }

        /// <summary>
        /// The base clone does not carry the image fields, so the image and its size are copied
        /// explicitly.
        /// </summary>
        public override object Clone()
        {
            DataGridViewTextAndImageColumn c = base.Clone() as DataGridViewTextAndImageColumn;
            c.imageValue = this.imageValue;
            c.imageSize = this.imageSize;
            return c;
        }

        public Image Image
        {
            get
            {
                return this.imageValue;
            }
            set
            {
                // A null image keeps the previous size, so the padding stays as wide as the last
                // image.
                imageValue = value;
                if (value != null)
                    imageSize = value.Size;
                Padding newPadding = this.DefaultCellStyle.Padding;
                newPadding.Left = this.ImageSize.Width;
                this.DefaultCellStyle.Padding = newPadding;
            }
        }

        private DataGridViewTextAndImageCell TextAndImageCellTemplate
        {
            get
            {
                return this.CellTemplate as DataGridViewTextAndImageCell;
            }
        }

        internal Size ImageSize
        {
            get
            {
                return imageSize;
            }

        }

        private Image imageValue;
        private Size imageSize;

    }
}
