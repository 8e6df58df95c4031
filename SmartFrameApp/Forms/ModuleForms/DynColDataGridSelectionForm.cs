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

        /// <summary>
        /// As DataGridForm.UpdateData: from another thread the grid is written on the window's thread.
        /// </summary>
        public new void UpdateData()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(DataGridControl.EndUpdate));
                return;
            }
            DataGridControl.EndUpdate();
        }
    }
}
