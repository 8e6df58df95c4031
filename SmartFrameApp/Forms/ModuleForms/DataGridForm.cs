using System.Windows.Forms;
using SmartFrame.App.Controls.Grid;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.View;

namespace SmartFrame.App.Forms.ModuleForms
{
    /// <summary>
    /// Window of a view that shows its data in a data grid.
    /// </summary>
    public class DataGridForm : SmartFrameForm
    {
        private DataGridViewSettings settings;

        public DataGridControl2 DataGridControl { get; private set; }

        public DataGridForm() : this(new DataGridControl2())
        {
        }

        protected DataGridForm(DataGridControl2 grid)
        {
            DataGridControl = grid;
            grid.Dock = DockStyle.Fill;
            Controls.Add(grid);
            // The grid fills the window: its menu is the window's own, and takes the Settings item.
            ContextMenuStrip = grid.GridContextMenu;
        }

        /// <summary>
        /// The grid gets the grid settings of the view.
        /// </summary>
        public DataGridViewSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                DataGridControl.Settings = value.DataGridControlSettings;
            }
        }

        /// <summary>
        /// Shows the rows the grid holds now. From another thread (the replay) the grid is
        /// written on the window's thread, without waiting: the caller holds the view's data
        /// lock, which the redraw takes too.
        /// </summary>
        public void UpdateData()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DataGridControl.EndUpdate));
                return;
            }
            DataGridControl.EndUpdate();
        }
    }
}
