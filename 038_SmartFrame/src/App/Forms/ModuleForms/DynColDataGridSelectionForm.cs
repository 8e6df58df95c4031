using SmartFrame.App.Controls.Grid;

namespace SmartFrame.App.Forms.ModuleForms
{
    /// <summary>
    /// Data grid selection window whose grid gets its columns by name and type.
    /// </summary>
    public class DynColDataGridSelectionForm : DataGridSelectionForm
    {
        public DynColDataGridSelectionForm() : base(new DynamicColumnDataGridControl())
        {
        }

        public new DynamicColumnDataGridControl DataGridControl
        {
            get { return (DynamicColumnDataGridControl)base.DataGridControl; }
        }

        public new void UpdateData()
        {
            DataGridControl.EndUpdate();
        }
    }
}
