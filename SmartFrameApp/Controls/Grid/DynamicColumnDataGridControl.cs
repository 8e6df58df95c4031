using System;
using System.Collections.Generic;

namespace SmartFrame.App.Controls.Grid
{
    /// <summary>
    /// DataGridControl2 whose columns are given by name and type instead of by a list item type.
    /// The rows are lists of cell values; index 0 of each is the hidden placeholder column.
    /// </summary>
    public class DynamicColumnDataGridControl : DataGridControl2
    {
        private readonly List<List<object>> rows = new List<List<object>>();

        public DynamicColumnDataGridControl()
        {
            // Bound from the start: the grid needs a list to leave its cells.
            DataSource = dataTable;
        }

        public void SetColumns(List<string> names, List<Type> types)
        {
            rows.Clear();
            BeginInit();
            DataSource = null;
            dataTable.Clear();
            dataTable.Columns.Clear();
            dataTable.Columns.Add(HiddenDummyColumnId);
            for (int i = 0; i < names.Count; i++)
            {
                dataTable.Columns.Add(names[i], types[i]);
            }
            DataSource = dataTable;
            EndInit();
            SetColumnStyle();
            InitRows(0);
        }

        /// <summary>
        /// Sets a cell by row and column (the placeholder not counted); missing rows are added.
        /// </summary>
        public void SetCellValue(int row, int column, object value)
        {
            while (rows.Count <= row)
            {
                List<object> newRow = new List<object>();
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    newRow.Add(DBNull.Value);
                }
                rows.Add(newRow);
            }
            rows[row][column + 1] = value;
        }

        /// <summary>
        /// Removes the rows from the given count on.
        /// </summary>
        public void RemoveRows(int count)
        {
            if (rows.Count > count)
            {
                rows.RemoveRange(count, rows.Count - count);
            }
        }

        private readonly List<string> columnNames = new List<string>();

        /// <summary>
        /// Names a column (the placeholder not counted), adding the columns before it; a grid
        /// without settings gets the standard ones. The grid sizes its columns from the table
        /// style, so the size mode is not applied.
        /// </summary>
        public void SetColumn(int column, string name, System.Windows.Forms.DataGridViewAutoSizeColumnMode mode)
        {
            if (Settings == null)
            {
                Settings = new SmartFrame.App.Settings.Module.View.DataGridControlSettings();
            }
            while (columnNames.Count <= column)
            {
                columnNames.Add(string.Empty);
            }
            columnNames[column] = name;
            SetColumns(columnNames, columnNames.ConvertAll(n => typeof(object)));
        }

        /// <summary>
        /// Drops the rows; EndUpdate shows the empty grid.
        /// </summary>
        public void ClearCells()
        {
            rows.Clear();
        }

        public void ClearDynDataTable()
        {
            rows.Clear();
            ClearDataTable(false);
        }

        public new void EndUpdate()
        {
            EndUpdate(rows);
        }
    }
}
