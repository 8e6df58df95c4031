using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Table style of a DataGrid that keeps its fonts and its column styles (header, width,
    /// format, visibility) in the settings. The first column style is the grid's hidden
    /// placeholder: it gets width 0 and no entry in Columns.
    /// </summary>
    [Serializable]
    public class SFDataGridTableStyle : DataGridTableStyle, ISerializable
    {
        public Font Font { get; set; }

        public List<SFDataGridColumnStyle> Columns { get; private set; } = new List<SFDataGridColumnStyle>();

        public SFDataGridTableStyle()
        {
            Font = new Font("Courier New", 9, FontStyle.Regular, GraphicsUnit.Point);
        }

        protected SFDataGridTableStyle(SerializationInfo info, StreamingContext context)
        {
            Font = (Font)info.GetValue("Font", typeof(Font));
            HeaderFont = (Font)info.GetValue("HeaderFont", typeof(Font));
            Columns = (List<SFDataGridColumnStyle>)info.GetValue("Columns", typeof(List<SFDataGridColumnStyle>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Font", Font);
            info.AddValue("HeaderFont", HeaderFont);
            info.AddValue("Columns", Columns);
        }

        /// <summary>
        /// Adds the column style of the mapping name, the stored one when there is one.
        /// </summary>
        public void EnsureColumnStyle(string mappingName, string headerText)
        {
            if (GridColumnStyles.Count == 0)
            {
                GridColumnStyles.Add(new DataGridTextBoxColumn() { MappingName = mappingName, HeaderText = headerText, Width = 0 });
                return;
            }
            SFDataGridColumnStyle style = Columns.Find(column => column.MappingName == mappingName);
            if (style == null)
            {
                style = new SFDataGridColumnStyle() { MappingName = mappingName, HeaderText = headerText, Width = PreferredColumnWidth };
                Columns.Add(style);
            }
            GridColumnStyles.Add(style);
        }

        /// <summary>
        /// Puts the stored column styles in place of those the grid made itself for the bound
        /// table, then applies their visibility.
        /// </summary>
        public void SetupColumnSettings()
        {
            List<DataGridColumnStyle> shown = new List<DataGridColumnStyle>();
            foreach (DataGridColumnStyle style in GridColumnStyles)
            {
                shown.Add(style);
            }
            GridColumnStyles.Clear();
            foreach (DataGridColumnStyle style in shown)
            {
                EnsureColumnStyle(style.MappingName, style.HeaderText);
            }
            CheckColumnSettings();
            // Bound anew, the grid ties the new column styles to the table's columns.
            if (DataGrid != null && DataGrid.DataSource != null)
            {
                object source = DataGrid.DataSource;
                DataGrid.DataSource = null;
                DataGrid.DataSource = source;
            }
        }

        /// <summary>
        /// Hidden columns get width 0; a shown column of width 0 gets the preferred width.
        /// </summary>
        public void CheckColumnSettings()
        {
            foreach (SFDataGridColumnStyle column in Columns)
            {
                if (!column.Visible)
                {
                    column.Width = 0;
                }
                else if (column.Width == 0)
                {
                    column.Width = PreferredColumnWidth;
                }
            }
        }
    }

    /// <summary>
    /// Column style of an SFDataGridTableStyle; header, width, format and visibility go into the
    /// settings. BackColor, unless empty, paints the column's cells.
    /// </summary>
    [Serializable]
    public class SFDataGridColumnStyle : DataGridTextBoxColumn, ISerializable
    {
        public bool Visible { get; set; } = true;

        public Color BackColor { get; set; } = Color.Empty;

        public SFDataGridColumnStyle()
        {
        }

        protected SFDataGridColumnStyle(SerializationInfo info, StreamingContext context)
        {
            MappingName = info.GetString("MappingName");
            HeaderText = info.GetString("HeaderText");
            Width = info.GetInt32("Width");
            Format = info.GetString("Format");
            Visible = info.GetBoolean("Visible");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MappingName", MappingName);
            info.AddValue("HeaderText", HeaderText);
            info.AddValue("Width", Width);
            info.AddValue("Format", Format);
            info.AddValue("Visible", Visible);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            if (BackColor.IsEmpty)
            {
                base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
                return;
            }
            using (SolidBrush brush = new SolidBrush(BackColor))
            {
                base.Paint(g, bounds, source, rowNum, brush, foreBrush, alignToRight);
            }
        }
    }
}
