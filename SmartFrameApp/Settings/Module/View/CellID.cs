using System;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// A grid cell by column name and row index.
    /// </summary>
    [Serializable]
    public struct CellID
    {
        public string ColumnName { get; set; }

        public int RowIndex { get; set; }
    }
}
