using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Table style of a DataGrid that keeps its fonts and the header and width of each column in
    /// the settings. The first column style is the grid's hidden placeholder: it gets width 0 and
    /// no entry in Columns.
    /// </summary>
    [Serializable]
    public class SFDataGridTableStyle : DataGridTableStyle, ISerializable
    {
        [Serializable]
        public class ColumnSettings
        {
            public string MappingName { get; set; }

            public string HeaderText { get; set; }

            public int Width { get; set; }
        }

        public Font Font { get; set; }

        public List<ColumnSettings> Columns { get; private set; } = new List<ColumnSettings>();

        public SFDataGridTableStyle()
        {
            Font = new Font("Courier New", 9, FontStyle.Regular, GraphicsUnit.Point);
        }

        protected SFDataGridTableStyle(SerializationInfo info, StreamingContext context)
        {
            Font = (Font)info.GetValue("Font", typeof(Font));
            HeaderFont = (Font)info.GetValue("HeaderFont", typeof(Font));
            Columns = (List<ColumnSettings>)info.GetValue("Columns", typeof(List<ColumnSettings>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Font", Font);
            info.AddValue("HeaderFont", HeaderFont);
            info.AddValue("Columns", Columns);
        }

        public void EnsureColumnStyle(string mappingName, string headerText)
        {
            DataGridTextBoxColumn style = new DataGridTextBoxColumn() { MappingName = mappingName, HeaderText = headerText };
            if (GridColumnStyles.Count == 0)
            {
                style.Width = 0;
            }
            else if (!Columns.Exists(column => column.MappingName == mappingName))
            {
                Columns.Add(new ColumnSettings() { MappingName = mappingName, HeaderText = headerText, Width = PreferredColumnWidth });
            }
            GridColumnStyles.Add(style);
        }

        /// <summary>
        /// Gives the column styles their stored headers and widths; later width changes are kept.
        /// </summary>
        public void SetupColumnSettings()
        {
            foreach (ColumnSettings column in Columns)
            {
                DataGridColumnStyle style = GridColumnStyles[column.MappingName];
                if (style == null)
                {
                    continue;
                }
                style.HeaderText = column.HeaderText;
                style.Width = column.Width;
                style.WidthChanged += (sender, e) => { column.Width = style.Width; };
            }
        }
    }
}
