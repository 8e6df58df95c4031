using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.Modules.View.TMStatisticViewer.Settings;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    /// <summary>
    /// Tab control with a grid whose columns are the values of the enum T, in value order. Width
    /// and visibility of each column are kept in the grid settings; the grid's context menu shows
    /// or hides columns.
    /// </summary>
    public class TMStatViewGridControl<T> : TMStatViewControl where T : struct
    {
        protected DataGridView grid;
        private ContextMenuStrip columnsMenu = new ContextMenuStrip();
        private TMStatViewGridSettings tmStatViewGridSettings;

        public TMStatViewGridControl()
        {
            grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            // Rows are sized to the font of the row template (StatMessageViewerControl).
            grid.RowTemplate.DefaultCellStyle.Font = grid.Font;
            grid.ContextMenuStrip = columnsMenu;
            grid.Name = "grid";
            grid.ColumnWidthChanged += new DataGridViewColumnEventHandler(grid_ColumnWidthChanged);
            Controls.Add(grid);
            grid.BringToFront();
        }

        /// <summary>
        /// Setting the grid settings (re)builds the columns from them.
        /// </summary>
        protected TMStatViewGridSettings gridSettings
        {
            get { return tmStatViewGridSettings; }
            set
            {
                tmStatViewGridSettings = value;
                InitColumns();
            }
        }

        private void InitColumns()
        {
            if (gridSettings.ColumnSettingsList == null)
                gridSettings.ColumnSettingsList = new List<ColumnSettings>();

            grid.Columns.Clear();
            columnsMenu.Items.Clear();
            foreach (object col in Enum.GetValues(typeof(T)))
            {
                int colID = Convert.ToInt32(col);
                if (gridSettings.ColumnSettingsList.Count <= colID)
                    gridSettings.ColumnSettingsList.Add(InitColumnSettings(col));

                // Header texts are not stored with the settings.
                ColumnSettings colSettings = gridSettings.ColumnSettingsList[colID];
                if (colSettings.HeaderText == null)
                    colSettings.HeaderText = GetHeaderText(col);

                DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
                column.Name = col.ToString();
                column.HeaderText = colSettings.HeaderText;
                column.Width = colSettings.Width;
                column.Visible = colSettings.Visible;
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns.Add(column);

                AddColVisible(colID, col);
            }
        }

        protected virtual ColumnSettings InitColumnSettings(object col)
        {
            return new ColumnSettings(col.ToString());
        }

        protected virtual string GetHeaderText(object col)
        {
            return col.ToString();
        }

        /// <summary>
        /// Adds the menu entry that shows or hides column colID.
        /// </summary>
        protected virtual void AddColVisible(int colID, object item)
        {
            ToolStripMenuItem tsmi = new ToolStripMenuItem(gridSettings.ColumnSettingsList[colID].HeaderText);
            tsmi.CheckOnClick = true;
            tsmi.Checked = gridSettings.ColumnSettingsList[colID].Visible;
            tsmi.CheckedChanged += (s, e) =>
            {
                gridSettings.ColumnSettingsList[colID].Visible = tsmi.Checked;
                grid.Columns[colID].Visible = tsmi.Checked;
                gridSettings.ChangeColumn = true;
            };
            columnsMenu.Items.Add(tsmi);
        }

        private void grid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (gridSettings != null && e.Column.Index < gridSettings.ColumnSettingsList.Count)
                gridSettings.ColumnSettingsList[e.Column.Index].Width = e.Column.Width;
        }
    }
}
