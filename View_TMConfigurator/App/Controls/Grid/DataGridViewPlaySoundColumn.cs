/*
 * Column for a data grid whose cells are play-sound cells; it disposes its cell template before
 * the base disposal runs.
 */
namespace SmartFrame.App.Controls.Grid
{
    public class DataGridViewPlaySoundColumn : DataGridViewTextAndImageColumn
    {
        public DataGridViewPlaySoundColumn()
        {
            this.CellTemplate = new DataGridViewPlaySoundCell();
        }

        protected override void Dispose(bool disposing)
        {
            // The template is cleared after disposal so the column keeps no reference to a
            // disposed cell.
            CellTemplate?.Dispose();
            CellTemplate = null;

            base.Dispose(disposing);
        }
    }
}
