/*
 * WinForms panel, built on TableRectControl, that shows a read-only grid of target number, X, Y
 * and speed under a header label. The constructor builds the grid, sizes the panel from the header
 * text width and the grid height, and subscribes to global unit settings so column titles follow
 * the current distance and speed units. Callers size the grid with UpdateRows before writing cells
 * with UpdateCellValue, which ignores indices past the current rows or columns. UpdateStyle
 * re-applies colours, borders and fonts from an SFDataGridTableStyle.
 */
using SmartFrame.App.Controls;
using SmartFrame.App.Controls.Grid;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    [Serializable]
    public partial class GridRectControl : TableRectControl
    {
        // Properties
        public string Header
        {
            get { return lblHeader.Text; }
            set { lblHeader.Text = value; }
        }

        // Constructor
        public GridRectControl()
        {
            InitializeComponent();

            // Header visual styles are turned off here so UpdateStyle can force header colors and
            // fonts through ColumnHeadersDefaultCellStyle.
            gridField.EnableHeadersVisualStyles = false;

            // set default Size
            SetDefaultSize();

            // Any property change on the global unit settings re-labels the columns through
            // UpdateHeader.
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += Settings_PropertyChanged;

        }

        // Methods
        public override void SetDefaultSize()
        {
            // Width is the header text width plus two close-button widths plus a 20 px margin. For
            // example, 100 px of text with 16 px buttons gives 152. Height is the grid height plus
            // its top offset plus 8.
            Size size = TextRenderer.MeasureText(Header, this.lblHeader.Font);
            base.SetSize(new Size(size.Width + 2 * this.btnClose.Size.Width + 20
                    , gridField.Height + gridField.Location.Y + 8));
            base.SetDefaultSize();
        }

        public void UpdateStyle(SFDataGridTableStyle Style)
        {
            // Layout is suspended for the whole restyle, and the finally block resumes it even if
            // applying a style member throws.
            try
            {
                SuspendLayout();
                // update controls style
                UpdateControl(lblHeader, Style.BackColor, Style.ForeColor, Style.Font);
                gridField.BackgroundColor = Style.BackColor;
                gridField.GridColor = Style.ForeColor;
                // no grid -> no borders
                if (Style.GridLineStyle == DataGridLineStyle.Solid)
                {
                    gridField.CellBorderStyle = DataGridViewCellBorderStyle.Single;
                    gridField.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
                }
                else
                {
                    gridField.CellBorderStyle = DataGridViewCellBorderStyle.None;
                    gridField.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None; ;
                }
                // ColumnHeaderstyle
                gridField.ColumnHeadersDefaultCellStyle.BackColor = Style.HeaderBackColor;
                gridField.ColumnHeadersDefaultCellStyle.ForeColor = Style.HeaderForeColor;
                // per settings we have to force style to the cells and rows
                if (Style.Font != null)
                {
                    // Style.Font sets the bold header font first. Style.HeaderFont, when present,
                    // overrides it.
                    gridField.DefaultCellStyle.Font = new Font(Style.Font, FontStyle.Regular);
                    gridField.AlternatingRowsDefaultCellStyle.Font = new Font(Style.Font, FontStyle.Regular);
                        // Grid header style font
                    gridField.ColumnHeadersDefaultCellStyle.Font = new Font(Style.Font, FontStyle.Bold);
                }
                    // Grid header font
                if (Style.HeaderFont != null)
                {
                    gridField.ColumnHeadersDefaultCellStyle.Font = new Font(Style.HeaderFont, FontStyle.Bold);
                }
                gridField.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;

                gridField.RowsDefaultCellStyle.BackColor = Style.BackColor;
                gridField.RowsDefaultCellStyle.ForeColor = Style.ForeColor;
                gridField.RowTemplate.DefaultCellStyle.BackColor = Style.BackColor;
                gridField.RowTemplate.DefaultCellStyle.ForeColor = Style.ForeColor;
                // Calculate row height
                gridField.RowTemplate.Height = TextRenderer.MeasureText
                    ("jt", gridField.RowTemplate.DefaultCellStyle.Font).Height + 4;

                // With solid grid lines, alternate rows use the same back colour as the others, so
                // striping appears only when lines are off.
                gridField.AlternatingRowsDefaultCellStyle.BackColor = (Style.GridLineStyle == DataGridLineStyle.Solid)
                    ? Style.BackColor : Style.AlternatingBackColor;
                gridField.AlternatingRowsDefaultCellStyle.ForeColor = Style.ForeColor;

                // set default settings in TableRectControl
                base.UpdateStyle(Style.BackColor, Style.ForeColor, Style.Font, false);
            }
            finally
            {
                ResumeLayout(true);
            }
        }

        public void UpdateCellValue(int columnIndex, int rowIndex, object value)
        {
            // Only boxed floats are rounded, to two decimals via double, so 3.14159f is stored as
            // 3.14f. Other types pass through unchanged.
            if (value is float)
            {
                value = (Convert.ToSingle(Math.Round(Convert.ToDouble(value), 2)));
            }
            // Indices at or beyond the current row or column count are silently ignored, so writes
            // that arrive before UpdateRows has grown the grid are dropped.
            if ((gridField.RowCount <= rowIndex) || (gridField.ColumnCount <= columnIndex)) return;
            // Writing only on a change avoids needless cell updates. Equals also compares the
            // boxed type, so an int 3 replacing a float 3 still counts as a change.
            if ((gridField.Rows[rowIndex].Cells[columnIndex].Value == null) ||
                (!gridField.Rows[rowIndex].Cells[columnIndex].Value.Equals(value)))
            {
                gridField.Rows[rowIndex].Cells[columnIndex].Value = value;
            }
        }

        public void UpdateRows(int activeRows)
        {
            // Rows cannot be added to a DataGridView that has no columns, so the method exits
            // early in that case.
            if (gridField.ColumnCount == 0) return;
            try
            {
                while (gridField.Rows.Count > activeRows) gridField.Rows.RemoveAt(gridField.Rows.Count - 1);
            }
            catch
            {
            }
            // Growing from 3 rows to 5 adds rows 3 and 4. Each row gets its own index in column 0,
            // which is the hidden first column, and in its Tag. An activeRows of zero or less
            // removes every row and adds none.
            for (int i = gridField.Rows.Count; i < activeRows; i++)
            {
                gridField.Rows.Add(1);
                gridField[0, i].Value = i;
                gridField.Rows[i].Tag = i;
            }
        }

        /// <summary>
        /// Column titles are rebuilt from a localized resource and the current unit texts, so they
        /// follow unit changes made at run time.
        /// </summary>
        void UpdateHeader()
        {
            colTargetNo.HeaderText = WPF.Controls.Properties.Resources.str_NumberShort;
            colX.HeaderText = "X [" + HMIUnitConverter.distanceConverter.UnitText + "]";
            colY.HeaderText = "Y [" + HMIUnitConverter.distanceConverter.UnitText + "]";
            colSpeed.HeaderText = "[" + HMIUnitConverter.speedHourConverter.UnitText + "]";
        }

        private void GridRectControl_Load(object sender, EventArgs e)
        {
            UpdateHeader();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateHeader();
        }
    }
}
