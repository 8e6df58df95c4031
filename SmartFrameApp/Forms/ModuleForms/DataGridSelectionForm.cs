using System.Windows.Forms;
using SmartFrame.App.Controls.Grid;

namespace SmartFrame.App.Forms.ModuleForms
{
    /// <summary>
    /// Data grid window with a list above the grid to choose the data source (the sensor) from.
    /// </summary>
    public class DataGridSelectionForm : DataGridForm
    {
        public ComboBox ChooseDataSourceList { get; private set; }

        public DataGridSelectionForm() : this(new DataGridControl2())
        {
        }

        protected DataGridSelectionForm(DataGridControl2 grid) : base(grid)
        {
            ChooseDataSourceList = new ComboBox() { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            Controls.Add(ChooseDataSourceList);
        }
    }
}
