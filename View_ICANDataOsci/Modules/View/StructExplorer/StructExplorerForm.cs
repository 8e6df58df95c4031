/*
 * Shows chosen fields of incoming data in a grid and plots their values against time or against
 * another field on a ZedGraph-based plot control. Data arrives two ways: UpdateData reads every
 * chosen field of a struct and appends one scaled sample per field, while UpdatePlotArrayData
 * takes whole packets of y values (optionally coloured by z classes or named per row) and creates
 * rows on the fly. Both write into StructFieldRow objects in structRowList, keyed by field name.
 * Redraw later trims those lists, under redrawLock, and pushes them into curves and grid cells.
 * Settings must be assigned before the form loads, because Load and most handlers read it;
 * SaveFieldControlSettings writes the grid state back on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using SmartFrame.App.Controls.Plot;
using SmartFrame.App.Forms.Helper;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Modules.DataPro.UMRR.Helper;


using ZedGraph;
using SmartFrame.App.Settings;
using SmartFrame.App.Module.IO;
using SmartFrame.App.View;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module;


namespace SmartFrame.Modules.View.StructExplorer
{
    public partial class StructExplorerForm : SmartFrameForm
    {
        /// <summary>
        /// Chooses what the plot's x coordinate is. The switches in UpdateData handle Time and
        /// Value; with any other member a y value is appended without an x, and Redraw then clears
        /// both lists of that row because their counts differ.
        /// </summary>
        public enum XAxisPlot
        {
            Time,
            UpdateCounter,
            Value,
            X_Array
        }

        /// <summary>
        /// The grid columns in the order the constructor adds them.
        /// </summary>
        private enum ColumnTypes
        {
            /// <summary>
            /// Each member's value is used directly as a column index, so this order must match the
            /// Columns.Add and AddRange calls in the constructor; adding a column there without
            /// updating this enum shifts every cell access in the form.
            /// </summary>
            Nr,
            FieldName,
            ArrayIndex,
            Value,
            Plot,
            Color,
            Division,
            Offset,
            Points
        }

        /// <summary>
        /// Used by SetXAxis to post itself back to the UI thread through BeginInvoke.
        /// </summary>
        private delegate void SetXAxisDelegate(string xFieldName);
        /// <summary>
        /// Used by ShowZColorDialog to run itself on the UI thread when called from elsewhere.
        /// </summary>
        private delegate void ShowZColorDialogInvoked();

        /// <summary>
        /// Type of the last struct given to UpdateData; when a sample of another type arrives,
        /// UpdateData stores the new type and skips that sample.
        /// </summary>
        private System.Type dataType;

        // settings to store properties
        private StructExplorerSettings settings;
        /// <summary>
        /// Takes a StructExplorerSettings object; a value of any other type makes the cast throw
        /// InvalidCastException. Load and most handlers read settings, so a non-null value must be
        /// set before the form is shown.
        /// </summary>
        public Object Settings
        {
            set
            {
                // The old settings object is unsubscribed first, so after a swap only the new
                // object's property changes reach settings_PropertyChanged.
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyChanged;

                settings = (StructExplorerSettings)value;
                if (settings != null)
                {
                    settings.SetDataBindings(this);
                    settings.PropertyChanged += settings_PropertyChanged;

                    // StructRowList takes whatever dictionary settings.RowList returns;
                    // SaveFieldControlSettings assigns StructRowList back to RowList.
                    StructRowList = settings.RowList;
                    scalingPlot.PlotControl.Settings = settings; // the plot settings
                    List<Int32> cols;
                    cols = settings.ColumnSize;
                    Int32 i;
                    i = 0;
                    // Widths are applied by position, ColumnSize[i] to Columns[i]. The saved list
                    // may hold at most as many entries as the nine columns added by the
                    // constructor, otherwise Columns[i] throws.
                    foreach (Int32 sz in cols)
                    {
                        gridView.Columns[i].Width = sz;
                        i++;
                    }
                    // UpdateCounter is not plotted by UpdateData, so a stored UpdateCounter mode
                    // is turned into Time.
                    if (settings.X_axis_Plot == XAxisPlot.UpdateCounter)
                    {
                        settings.X_axis_Plot = XAxisPlot.Time;
                    }
                    // txtTimeArea_KeyUp stores -1 for its automatic mode; on the next assignment
                    // of settings any negative value is replaced by 10 seconds.
                    if (settings.TimeArea < 0.0)
                    {
                        settings.TimeArea = 10.0; // sets default time area
                    }
                }
            }
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Reacts to two property names only. A StructType change drops every chosen field and row
        /// before UpdateData runs again with the last sample; with the field list empty that call
        /// appends nothing and only counts the update.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StructType")
            {
                settings.ChoosenFieldList.Clear();
                settings.RowList.Clear();
                // Update Data Type
                UpdateData(lastData);

                // Disable Plot for Detection output struct
                if (settings.StructType == StructExplorerSettings.UMRRDebugDataTypes.DetectionOutputFor2DFFT)
                {
                    // The struct type DetectionOutputFor2DFFT switches plotting off.
                    settings.ActivatePlot = false;
                }
            }
            else if (e.PropertyName == "ActivatePlot")
            {
                // Applies the new ActivatePlot value to all plot controls and plot columns.
                ActivatePlot(this.settings.ActivatePlot);
            }

        }
        /// <summary>
        /// Shows or hides every plot-related control and the five plot-related grid columns
        /// together. The grid columns are indexed by ColumnTypes, so this needs the columns the
        /// constructor adds; Invalidate repaints the grid so hidden columns disappear at once.
        /// </summary>
        private void ActivatePlot(bool activate)
        {
            this.scalingPlot.Visible = activate;
            this.lblDivision.Visible = activate;
            this.txtDivision.Visible = activate;
            this.lblOffset.Visible = activate;
            this.nudOffset.Visible = activate;
            this.lblTimespan.Visible = activate;
            this.btnClear.Visible = activate;
            this.btnXAxisPlot.Visible = activate;
            this.txtTimeArea.Visible = activate;
            this.lblXAxis.Visible = activate;
            this.btnXValue.Visible = activate;
            this.chkHoldPlot.Visible = activate;
            this.gridView.Columns[(int)ColumnTypes.Plot].Visible = activate;
            this.gridView.Columns[(int)ColumnTypes.Color].Visible = activate;
            this.gridView.Columns[(int)ColumnTypes.Division].Visible = activate;
            this.gridView.Columns[(int)ColumnTypes.Offset].Visible = activate;

            this.gridView.Columns[(int)ColumnTypes.Points].Visible = activate;

            this.gridView.Invalidate();
        }

        /// <summary>
        /// One row object per field name. Besides the fields picked in the dialog it also holds
        /// rows created from array packets, marked IsTargetListArray or IsPhaseDataArray.
        /// UpdateFieldControlList builds the grid rows in the order this dictionary enumerates its
        /// keys.
        /// </summary>
        private Dictionary<string, StructFieldRow> structRowList;
        public Dictionary<string, StructFieldRow> StructRowList
        {
            get { return this.structRowList; }
            set
            {
                // Compares references only; assigning the same dictionary again changes nothing.
                if (value != this.structRowList)
                {
                    this.structRowList = value;
                }
            }
        }

        /// <summary>
        /// Times are taken as UTC now minus this value and then reduced by startTime, so only
        /// differences from it matter and results are in seconds.
        /// </summary>
        DateTime timeBase = new DateTime(1970, 1, 1);

        /// <summary>
        /// Last x read from the X_axis field or given through XValue; Redraw converts it to double
        /// to stretch XMax in Value mode.
        /// </summary>
        private object xValue = 0;
        /// <summary>
        /// In Time mode, seconds since startTime at the latest sample. In Value mode Redraw lowers
        /// it to the smallest first x of all curves and uses it as XMin. ClearPlot resets it to
        /// double.MaxValue.
        /// </summary>
        private double diffTime = double.MaxValue; // current time of update
        public Type DataType
        {
            get { return this.dataType; }
            set
            {
                if (value != this.dataType)
                {
                    this.dataType = value;
                }
            }
        }

        /// <summary>
        /// X of the most recent sample added by any path; Redraw measures the Time-mode window
        /// backwards from it.
        /// </summary>
        private double lastAddedXValue = double.MinValue;

        /// <summary>
        /// Per-colour-class buffers for one z-coloured packet, keyed 0 to n-1 by
        /// SetupZValuePlotting. Each packet empties them, fills them, then copies every class list
        /// into the row whose ClassIndex matches.
        /// </summary>
        private Dictionary<Int32, List<double>> yzValues = new Dictionary<int, List<double>>();
        /// <summary>
        /// X values matching yzValues, class by class; only copied to rows when the packet's x list
        /// is as long as its y list.
        /// </summary>
        private Dictionary<Int32, List<double>> xzValues = new Dictionary<int, List<double>>();

        /// <summary>
        /// Next curve number to hand out. Redraw gives it to a plotted row whose GraphNumber is -1;
        /// ClearPlot resets this to 0 and every GraphNumber to -1.
        /// </summary>
        private int nofGraphs = 0;
        /// <summary>
        /// Senders of UpdatePlotArrayData in the order they first arrived; only the last one keeps
        /// feeding data.
        /// </summary>
        private List<object> lastSender = new List<object>();
        /// <summary>
        /// Row names for phase data, filled when parameter 1 of a packet holds strings.
        /// </summary>
        private List<string> yValuesString = new List<string>();
        /// <summary>
        /// Colours parallel to yValuesString: entry i belongs to the row named yValuesString[i].
        /// </summary>
        private List<Color> zValuesColor = new List<Color>();
        /// <summary>
        /// True until the first UpdatePlotArrayData call gets past the field checks; it forces the
        /// axis title and the z-class setup on that first call.
        /// </summary>
        private bool firstRun = true;
        private List<Color> preDefinedColors = new List<Color>();

        /// <summary>
        /// One sample with its field name and x/y pair; DataList stores these and ClearPlot empties
        /// it.
        /// </summary>
        private struct DataPoint
        {
            public double X;
            public double Y;
            public string fieldName;

            public DataPoint(string name, double x, double y)
            {
                X = x;
                Y = y;
                fieldName = name;
            }
        }

        /// <summary>
        /// Lowest x kept once a curve has reached PointsPerGraph; double.MinValue means no trimming
        /// by x. Redraw raises it to the first x of a full curve and resets it while no curve of
        /// the current pass is full.
        /// </summary>
        private double minXValue = double.MinValue;

        /// <summary>
        /// Guards structRowList, ChoosenFieldList and the plot lists between the data paths and
        /// Redraw. The data paths marshal control access through InvokeRequired, so they can run on
        /// another thread than Redraw.
        /// </summary>
        private object redrawLock = new object();
        private List<DataPoint> DataList = new List<DataPoint>();

        /// <summary>
        /// Axis title used for Time mode by SetTimeAsXBase and UpdatePlotArrayData.
        /// </summary>
        private string xAxisTimeString = "Time in s"; // X axis name in Time view mode
        /// <summary>
        /// One label object per field name, placed on the plot at the field's offset. MarkUpOffset
        /// removes the old object from the pane before adding a new one, so each field has at most
        /// one label.
        /// </summary>
        private Dictionary<string, TextObj> OffsetMarkupList = new Dictionary<string, TextObj>();

        /// <summary>
        /// Set at the end of the Load handler; ShowZColorDialog runs OnLoad itself when the dialog
        /// is needed before the form has loaded.
        /// </summary>
        private bool wasLoaded = false;

        /// <summary>
        /// Created in InitContextMenu, which runs from Load, and appended by
        /// PlotControl_ContextMenuBuilder each time the plot menu is built.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem tsmiInverseXAxis;
        private System.Windows.Forms.ToolStripMenuItem tsmiShowLegend;

        /// <summary>
        /// In Value mode UpdatePlotArrayData returns before plotting until an x has arrived through
        /// XValue or UpdateData.
        /// </summary>
        private bool lastXValueWasSet = false;
        /// <summary>
        /// X stamped onto every point of the next array packet; all points of one packet share it.
        /// </summary>
        private double lastXValue = 0;

        /// <summary>
        /// True when the last packet named an x field in parameter 6. Curves then take their x from
        /// PlotXValueList, and Redraw switches to its own x scaling.
        /// </summary>
        private bool isCloudGraph = false; // default
        /// <summary>
        /// True while packets carry named rows with one colour each. The Start branch of
        /// UpdatePlotArrayData sets it; numeric y or z lists and the Stop packet clear it.
        /// </summary>
        private bool bPhaseDataFromUMRRSignalPlot = false;

        #region Constructor
        /// <summary>
        /// Builds the nine grid columns in ColumnTypes order. colTxtArrayIndex and colChkPlot come
        /// from the designer fields to get their editable text and checkbox types; the others are
        /// added by name and looked up by name for their width.
        /// </summary>
        public StructExplorerForm()
        {
            InitializeComponent();

            #region Initialize Control Grid
            gridView.Columns.Add("index", "Nr");
            gridView.Columns["index"].Width = 37;
            gridView.Columns.Add("fieldName", "Field Name");
            gridView.Columns["fieldName"].Width = 114;
            // ReadOnly is set on the column just added, here the field name.
            gridView.Columns[gridView.Columns.Count - 1].ReadOnly = true;
            // The array index column stays editable; UpdateFieldControlList makes its cell
            // read-only per row for fields that are not arrays.
            gridView.Columns.AddRange(new DataGridViewColumn[] { colTxtArrayIndex });
            gridView.Columns["colTxtArrayIndex"].Width = 40;						
            gridView.Columns.Add("fieldValue", "Field Value");
            gridView.Columns["fieldValue"].Width = 100;
            gridView.Columns[gridView.Columns.Count - 1].ReadOnly = true;
            // The Plot checkbox column is left editable so a click can toggle it; the toggle is
            // handled through CellClick.
            gridView.Columns.AddRange(new DataGridViewColumn[] { colChkPlot });
            
            // drawing color
            gridView.Columns.Add("color", "Color");
            // The Color column is read-only; a click opens a colour dialog in gridView_CellClick
            // instead of editing text.
            gridView.Columns["color"].Width = 42;
            gridView.Columns[gridView.Columns.Count - 1].ReadOnly = true;

            gridView.Columns.Add("division", "Division");
            gridView.Columns["division"].Width = 33;
            gridView.Columns[gridView.Columns.Count - 1].ReadOnly = true;
            gridView.Columns.Add("offset", "Offset");
            gridView.Columns["offset"].Width = 31;
            gridView.Columns[gridView.Columns.Count - 1].ReadOnly = true;

            gridView.Columns.Add("points", "Points");
            gridView.Columns["points"].Width = 31;
            gridView.Columns[gridView.Columns.Count - 1].ReadOnly = true;

            // control coloring
            gridView.BackgroundColor = Color.White;
            // Alternate rows get a light background so long field lists stay readable.
            gridView.AlternatingRowsDefaultCellStyle.BackColor = Color.LemonChiffon;
            gridView.Font = new Font("Tahoma", 8F, FontStyle.Regular,GraphicsUnit.Point);
            gridView.GridColor = Color.White;

            // Attached here rather than in the designer because CellValueChanged detaches and
            // reattaches this same handler.
            gridView.CellClick += gridView_CellClick;
            #endregion

            // Add own items to the context menu of the ZedGraph plot control
            scalingPlot.PlotControl.ContextMenuBuilder += PlotControl_ContextMenuBuilder;
        }

        /// <summary>
        /// Appends a separator and the two custom items to the plot's context menu each time it is
        /// built. The items are created in InitContextMenu during Load, so this relies on Load
        /// having run before the first right-click.
        /// </summary>
        void PlotControl_ContextMenuBuilder(ZedGraph.ZedGraphControl sender, System.Windows.Forms.ContextMenuStrip menuStrip, System.Drawing.Point mousePt, ZedGraph.ZedGraphControl.ContextMenuObjectState objState)
        {
            // Add a separator
            menuStrip.Items.Add(new ToolStripSeparator());
          
            menuStrip.Items.Add(this.tsmiInverseXAxis);
            menuStrip.Items.Add(this.tsmiShowLegend);
        }

        /// <summary>
        /// Creates both custom items with the check state stored in settings. With CheckOnClick the
        /// item flips its own Checked state before Click is raised, so CustomContextMenuItem_Click
        /// reads the new state.
        /// </summary>
        private void InitContextMenu()
        {
            #region Inverse X-Axis - Menu Item
            this.tsmiInverseXAxis
                = new System.Windows.Forms.ToolStripMenuItem("Inverse X-Axis", null, this.CustomContextMenuItem_Click);
            this.tsmiInverseXAxis.CheckOnClick = true;
            this.tsmiInverseXAxis.Checked = this.settings.InverseXAxis;
            #endregion

            #region Show Legend -Menu Item
            this.tsmiShowLegend
               = new System.Windows.Forms.ToolStripMenuItem("Show Legend", null, this.CustomContextMenuItem_Click);
            this.tsmiShowLegend.CheckOnClick = true;
            this.tsmiShowLegend.Checked = this.settings.ShowLegend;
            #endregion
        }

        // Implement a custom menu item handler...
        private void CustomContextMenuItem_Click(object sender, EventArgs e)
        {
            #region Inverse X-Axis
            // Both items share this handler and are told apart by sender. Each stores the new
            // state in settings, applies it to the pane and refreshes the plot.
            if(sender == this.tsmiInverseXAxis)
            {
                this.settings.InverseXAxis = this.tsmiInverseXAxis.Checked;
                this.scalingPlot.PlotControl.Pane.XAxis.Scale.IsReverse = this.settings.InverseXAxis;
                this.scalingPlot.Refresh();
            }            
            #endregion

            #region Show Legend
            if (sender == this.tsmiShowLegend)
            {
                this.settings.ShowLegend = this.tsmiShowLegend.Checked;
                this.scalingPlot.PlotControl.Pane.Legend.IsVisible = this.settings.ShowLegend;
                this.scalingPlot.Refresh();
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Initializes the needed controls and datastructures the first time.
        /// </summary>
        private void StructExplorerForm_Load(object sender, EventArgs e)
        {
            
            // Dark grey solid chart background, so white and light curve colours stay visible.
            scalingPlot.PlotControl.Pane.Chart.Fill.Color = System.Drawing.Color.DarkGray;
            scalingPlot.PlotControl.Pane.Chart.Fill.Type = FillType.Solid;

            // AxisChange recalculates the axis ranges before the first paint.
            scalingPlot.PlotControl.Pane.AxisChange();
            scalingPlot.Invalidate();
            scalingPlot.Update();

            // Restores the splitter from the width SaveFieldControlSettings stored from
            // pnlChooseData.
            splitContainer1.SplitterDistance = settings.SizePanel1.Width;

            // Pressing the plot's auto-scale button triggers an immediate Redraw.
            scalingPlot.AutoScalePressed += new EventHandler(scalingPlot_AutoScalePressed);
            scalingPlot.AutoScaleOn = settings.AutoScaleOn;
            // Any stored mode other than Value starts in Time mode.
            if (settings.X_axis_Plot == XAxisPlot.Value)
            {
                SetValueAsXBase();
            }
            else
            {
                SetTimeAsXBase();
            }
            scalingPlot.AutoScaleMode = AutoScaleMode.None;


            // y-axis numbers (not for polar plot)
            scalingPlot.PlotControl.Pane.YAxis.Type = ZedGraph.AxisType.Linear;

            scalingPlot.PlotControl.ShowMajorGrid = true; // showing the grid
            scalingPlot.PlotControl.ShowMinorGrid = false;

            // The same two calls follow ClearPlot in btn_X_axis_Plot_Click, so the plot starts
            // with the same seed points in either x mode.
            scalingPlot.PlotControl.SetPoint(0, 1, 0, "", Color.White, SymbolType.None, false, false);
            scalingPlot.PlotControl.SetPoint(0, 0, 0, "", Color.White, SymbolType.None, false, false); // has to be this way otherwise there are problems with SkipInvisibleData

            scalingPlot.PlotControl.RestoreScale();
            scalingPlot.EndUpdate(true);

            // Builds the grid from the saved field list; in Value mode this may fall back to Time
            // when the X_axis field is no longer among the rows.
            UpdateFieldControlList(this.settings.ChoosenFieldList);

            // Time-mode x values count in seconds from this point; ClearPlot restarts it.
            startTime = DateTime.Now.ToUniversalTime() - timeBase;

            scalingPlot.PlotControl.Pane.XAxis.Scale.IsReverse = this.settings.InverseXAxis;
            scalingPlot.PlotControl.Pane.Legend.IsVisible = this.settings.ShowLegend;

            // The custom menu items exist only after this call.
            this.InitContextMenu();
            

            scalingPlot.PlotControl.Pane.Title.IsVisible = false;

            // Plot visibility is applied last, after every control has been set up from settings.
            this.wasLoaded = true;
            ActivatePlot(this.settings.ActivatePlot);
        }

        /// <summary>
        /// Redraws at once so the new scaling shows without waiting for the next data.
        /// </summary>
        void scalingPlot_AutoScalePressed(object sender, EventArgs e)
        {
            Redraw();
        }

        // someone changed somewhere a value in the table.
        private void gridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // ArrayIndex{
            if(e.ColumnIndex == (int)ColumnTypes.ArrayIndex)
            {
                // ArrayIndex{
                object cellValue = gridView.Rows[e.RowIndex].Cells[(int)ColumnTypes.ArrayIndex].Value;
                // Only edits in the ArrayIndex column matter here. Text that is not an integer is
                // ignored, so the row keeps its previous index.
                int arrayIndex;
                if (cellValue != null && int.TryParse(cellValue.ToString(), out arrayIndex))
                {
                    // The row is found by the name in the FieldName cell. Redraw and
                    // UpdateFieldControlList also write this cell, which raises this event and
                    // writes the same index back.
                    StructRowList[(string)gridView.Rows[e.RowIndex].Cells[(int)ColumnTypes.FieldName].Value].ArrayIndex = arrayIndex;
                }
            }            
        }

        /// <summary>
        /// Called from gridView_CellClick for the Plot column and from UpdateFieldControlList for
        /// rows with Plot on. It sets the row's Plot flag and, when plotting is switched on, asks
        /// for a colour if the row has none and places the offset label.
        /// </summary>
        private void CellValueChanged(int rowIndex, int columnIndex)
        {
            // Plot
            if (columnIndex == (int)ColumnTypes.Plot && rowIndex >= 0)
            {
                // FieldName
                if (gridView.Rows[rowIndex].Cells[(int)ColumnTypes.FieldName].Value == null)
                {
                    // For rows built by UpdateFieldControlList this call comes before the
                    // FieldName cell is written, so it returns here.
                    return;
                }
                // The row object is fetched by the FieldName cell text; the same key is used at
                // the end to write it back.
                StructFieldRow structRow = StructRowList[(string)gridView.Rows[rowIndex].Cells[(int)ColumnTypes.FieldName].Value];
                // Row in StructRowList
                if (StructRowList.ContainsKey((string)gridView.Rows[rowIndex].Cells[(int)ColumnTypes.FieldName].Value) == false)
                {
                    return;
                }

                gridView.UpdateCellValue(columnIndex, rowIndex);
                // Plot is set to the negation of the cell's edited value as read here, after the
                // pending value has been pushed to the cell. Ticked reads as true whether the value
                // is a bool or, under Mono, an int or a CheckState.
                structRow.Plot = !Convert.ToBoolean(gridView.Rows[rowIndex].Cells[columnIndex].EditedFormattedValue);

                // Only switching plotting on refreshes the value, prompts for a colour and draws
                // the offset label; switching it off just stores the flag.
                if (structRow.Plot)
                {
                    // The click handler is detached while the cell is written, so writing the cell
                    // does not call back into this method. The Plot cell keeps the tick the grid
                    // itself takes: written during the click, Mono ticks it off again.
                    gridView.CellClick -= gridView_CellClick;
                    gridView.UpdateCellValue((int)ColumnTypes.Value, rowIndex);

                    gridView.CellClick += gridView_CellClick;
                    // no color found
                    if (structRow.Color == Color.White || structRow.Color == Color.Empty)
                    {
                        // White and Color.Empty both count as no colour. The dialog starts at
                        // white, and Cancel leaves the row's colour unchanged.
                        ColorDialog dlg = new ColorDialog();
                        dlg.Color = Color.White;
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            structRow.Color = dlg.Color;
                            gridView.Rows[rowIndex].Cells[columnIndex].Style.BackColor = dlg.Color;
                            StructRowList[(string)gridView.Rows[rowIndex].Cells[(int)ColumnTypes.FieldName].Value].Color = dlg.Color;
                            gridView.Rows[rowIndex].Cells[columnIndex].Value = dlg.Color;
                            dlg.Dispose();
                        }
                    }
                    // Places the row-number label at the field's offset, or removes it when the
                    // offset is zero.
                    MarkUpOffset((string)gridView.Rows[rowIndex].Cells[(int)ColumnTypes.FieldName].Value, rowIndex);
                }
                // Writes the row back under the same key.
                StructRowList[(string)gridView.Rows[rowIndex].Cells[(int)ColumnTypes.FieldName].Value] = structRow;
            }            
        }

        /// <summary>
        /// Handles clicks on the datagrid view's cells meant for control of the category plot.
        /// </summary>
        private void gridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Cells Changed{
            if (e.ColumnIndex == (int)ColumnTypes.Color && e.RowIndex >= 0)
            {
                // The dialog starts at the cell's current background. On OK the colour goes into
                // the cell style, the row object and the cell value; Cancel changes nothing.
                ColorDialog dlg = new ColorDialog();
                dlg.Color = gridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    gridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = dlg.Color;
                    StructRowList[(string)gridView.Rows[e.RowIndex].Cells[(int)ColumnTypes.FieldName].Value].Color = dlg.Color;
                    gridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = dlg.Color;
                    dlg.Dispose();
                }
            }
            // Plot 
            if (e.ColumnIndex == (int)ColumnTypes.Plot)
            {
                // Plot clicks are handed to CellValueChanged, which also handles the colour prompt
                // and the offset label.
                this.CellValueChanged(e.RowIndex, e.ColumnIndex);
            }
            // }Cells Changed
        }


        /// <summary>
        /// Write-only. Stores the x that Redraw uses for XMax in Value mode and stamps it as
        /// lastXValue for the next array packet, which also unblocks Value mode in
        /// UpdatePlotArrayData.
        /// </summary>
        public double XValue
        {
            set
            {
                this.xValue = value;
                SetLastXValueForArrayOfCurves(value);
            }
        }

        // diffTime: current "view time" - timestamp since the current view was opened.
        // diffTime -> time relevant for the plot
        public double DiffTime
        {
            get { return diffTime; }
            set
            {
                // In Time mode the next UpdateData or array packet overwrites a value written
                // here.
                diffTime = value;
            }
        }

        /// <summary>
        /// Also counts calls that only record a new struct type; ClearPlot resets it to 0.
        /// </summary>
        private ulong updateCount = 0; // count of UpdateData().
        /// <summary>
        /// Reference point for Time-mode x values; set in Load and by ClearPlot, or from outside
        /// through StartTime.
        /// </summary>
        private TimeSpan startTime;

        /// <summary>
        /// Exposes updateCount; a value written here is what the next UpdateData increments.
        /// </summary>
        public ulong UpdateCounter
        {
            get { return updateCount; }
            set
            {
                updateCount = value;
            }
        }



        /// <summary>
        /// Updates the FieldNameChart with the properties of the struct given.
        /// </summary>
        /// <param name="structData">Instance of the struct to display.</param>
        public void UpdateData(object structData)
        {
            // x stays 0 unless Value mode finds the X_axis field among the rows.
            double y = 0;
            double x = 0;

            // DescriptionHelper.Instance.FillFieldList is called only while no sample is stored
            // yet, with the sample just passed in.
            if (lastData == null)
            {
                DescriptionHelper.Instance.FillFieldList(structData);
            }

            lastData = structData;

            // A null sample is stored as lastData, so the next non-null sample calls FillFieldList
            // again.
            if (lastData == null)
                return;

            // A sample of a new type only records that type and is not plotted. dataType starts
            // null, so the first non-null sample always takes this path.
            if (dataType != structData.GetType())
            {
                dataType = structData.GetType();
                updateCount++;
                return;
            }

            // X{
            if (this.settings.X_axis_Plot == XAxisPlot.Value)
            {
                // The X_axis field must be one of the rows; otherwise x stays 0.
                if (this.StructRowList.ContainsKey(settings.X_axis) == true)
                {
                    if (StructRowList[settings.X_axis].PlotTimeList == null)
                    {
                        StructRowList[settings.X_axis].PlotTimeList = new List<double>();
                    }
                    if (settings.StructType == StructExplorerSettings.UMRRDebugDataTypes.UseInputType)
                    {
                        xValue = DescriptionHelper.Instance.GetFieldValue(new DescriptionHelper.ObjectType(structData.GetType(), DescriptionHelper.FieldTypeSelector.Classname), settings.X_axis, structData); // x-index
                    }
                    else
                    {
                        xValue = this.GetFieldValue(settings.X_axis, structData); // x-index
                    }
                    // For an array the element at the X row's ArrayIndex becomes x; an index past
                    // the end leaves x at 0 and xValue holding the whole array.
                    if (xValue is Array == true)
                    {
                        Array arrayField = (Array)xValue;
                        if (arrayField.Length > StructRowList[settings.X_axis].ArrayIndex)
                        {
                            xValue = Convert.ToDouble(arrayField.GetValue(StructRowList[settings.X_axis].ArrayIndex));
                            x = Convert.ToDouble(xValue);
                        }
                    }
                    else
                    {
                        x = Convert.ToDouble(xValue);
                    }
                }
            }
            // }X
            foreach (string chosenField in settings.ChoosenFieldList)
            {
                // A chosen field without a row is skipped.
                if (structRowList.ContainsKey(chosenField) == false)
                {
                    continue;
                }

				// Phase rows are filled by UpdatePlotArrayData; here only their value text is
				// refreshed from the last plotted value.
				if (StructRowList[chosenField].IsPhaseDataArray == true)
				{
					if(StructRowList[chosenField].PlotValueList.Count > 0)
					{
						StructRowList[chosenField].ValueText = StructRowList[chosenField].PlotValueList[StructRowList[chosenField].PlotValueList.Count-1].ToString();
					}
				}
                else if (structRowList[chosenField].IsTargetListArray == false)
                {

                    // The lists are created on first use, so rows restored from settings may
                    // arrive without them.
                    if (structRowList[chosenField].PlotValueList == null)
                    {
                        StructRowList[chosenField].PlotValueList = new List<double>();
                    }

                    if (StructRowList[chosenField].PlotTimeList == null)
                    {
                        StructRowList[chosenField].PlotTimeList = new List<double>();
                    }

                    object fieldValue = null;
                    // Same choice of reader as for the x field above.
                    if (settings.StructType == StructExplorerSettings.UMRRDebugDataTypes.UseInputType)
                    {
                        fieldValue = DescriptionHelper.Instance.GetFieldValue(new DescriptionHelper.ObjectType(structData.GetType(), DescriptionHelper.FieldTypeSelector.Classname), chosenField, structData);
                    }
                    else
                    {
                        fieldValue = GetFieldValue(chosenField, structData);
                    }


                    // FieldIsArray is set so the next grid rebuild makes the ArrayIndex cell
                    // editable. Example: ArrayIndex 2 of {5, 7, 9} gives value text "9" and y 9.
                    if ((fieldValue is Array) == true)
                    {
                        if (StructRowList[chosenField].FieldIsArray == false)
                        {
                            StructRowList[chosenField].FieldIsArray = true;
                        }
                        Array arrayField = (Array)fieldValue;
                        if (arrayField.Length > structRowList[chosenField].ArrayIndex)
                        {
                            StructRowList[chosenField].ValueText = arrayField.GetValue(structRowList[chosenField].ArrayIndex).ToString();
                            // An element that does not convert to double plots as 0.
                            try
                            {
                                y = Convert.ToDouble(arrayField.GetValue(structRowList[chosenField].ArrayIndex));
                            }
                            catch
                            {
                                y = 0;
                            }
                        }
                        else
                        {
                            // An index past the end shows this text and leaves y unchanged.
                            StructRowList[chosenField].ValueText = "index to high";
                        }
                    }
                    else if (fieldValue == null)
                    {
                        // A null value shows the text "null" and leaves y unchanged.
                        StructRowList[chosenField].ValueText = "null";
                    }
                    else
                    {
                        // Primitive values always show their text, but y is only read when Plot is
                        // on.
                        if (fieldValue.GetType().IsPrimitive == true)
                        {
                            StructRowList[chosenField].ValueText = fieldValue.ToString();
                            try
                            {
                                if (StructRowList[chosenField].Plot)
                                {
                                    y = Convert.ToDouble(fieldValue);
                                }
                            }
                            catch
                            {
                                y = 0;
                            }
                        }
                        else
                        {
                            // get second level
                            string innerField = chosenField;
                            // The part after the first dot names the inner member to read; for
                            // "a.b.c" it is "b.c". A name without a dot is used whole.
                            if (chosenField.Contains(".") == true)
                            {
                                innerField = chosenField.Substring(chosenField.IndexOf(".") + 1);
                            }

                            // The inner member is read by the class name of the outer value; the
                            // grid then shows the converted number, 0 when conversion fails.
                            object innerValue = DescriptionHelper.Instance.GetFieldValue(new DescriptionHelper.ObjectType(fieldValue.GetType(), DescriptionHelper.FieldTypeSelector.Classname), innerField, fieldValue);

                            try
                            {
                                y = Convert.ToDouble(innerValue);
                            }
                            catch
                            {
                                y = 0;
                            }
                            StructRowList[chosenField].ValueText = y.ToString();
                        }
                    }

                    // Stored value is y times Division plus Offset: y 3, Division 0.5, Offset 10
                    // gives 11.5. This runs for every non-array row even with Plot off, while the
                    // grid text shows the unscaled value.
                    StructRowList[chosenField].PlotValueList.Add((y * structRowList[chosenField].Division) + structRowList[chosenField].Offset);
                    // Time mode uses seconds since startTime; Value mode uses x read above. Either
                    // way the x becomes lastAddedXValue for Redraw's window.
                    switch (this.settings.X_axis_Plot)
                    {
                        case XAxisPlot.Time:
                            {
                                // UTC time minus timeBase, then minus startTime, gives seconds
                                // since the plot was started or last cleared.
                                TimeSpan tact = DateTime.Now.ToUniversalTime() - timeBase;
                                diffTime = tact.TotalSeconds - startTime.TotalSeconds;
                                StructRowList[chosenField].PlotTimeList.Add(diffTime);
                                lastAddedXValue = diffTime;
                            }
                            break;
                        case XAxisPlot.Value:
                            {                                
                                StructRowList[chosenField].PlotTimeList.Add(x);
                                lastAddedXValue = x;
                            }
                            break;                        
                    }
                }
            }

            // After all fields, the same x is stamped as lastXValue, so array packets arriving
            // next line up with this sample.
            switch (this.settings.X_axis_Plot)
            {
                case XAxisPlot.Time:
                    {
                        this.SetLastXValueForArrayOfCurves(this.diffTime);
                    }
                    break;
                case XAxisPlot.Value:
                    {
                        this.SetLastXValueForArrayOfCurves(x);
                    }
                    break;
            }

            // Counted only for samples that got past the null and type checks.
            updateCount++;
        }

        /// <summary>
        /// Stores the x for the next array packet and marks it as set, which UpdatePlotArrayData
        /// requires in Value mode.
        /// </summary>
        public void SetLastXValueForArrayOfCurves(double xVal)
        {
            lastXValue = xVal;
            lastXValueWasSet = true;
        }

        /// <summary>
        /// Expects seven parameters: 0 the sender, 1 the y list (doubles or row names), 2 the z
        /// list (colours, doubles or ints), 3 the x list, 4 the run state, which also names the row
        /// for numeric data, 5 the z field name and 6 the x field name. Lists 1 to 3 must be
        /// List&lt;object&gt;. The method answers through Results with true, or false when a sender
        /// is stopped or displaced; several early returns add nothing.
        /// </summary>
        public void UpdatePlotArrayData(SFCommand sFCommand)
        {
            bool clearRequired = false;

            
            List<double> yValues = new List<double>();
            List<double> zValues = new List<double>();

            // A packet with no parameters is answered true and nothing else is done.
            if (sFCommand.Parameters.Count == 0)
            {
                sFCommand.Results.Add(true);
                return;
            }
            // Fewer than seven parameters: ignored with no result added.
            if (sFCommand.Parameters.Count < 7)
            {
                return;
            }

            object sender = sFCommand.Parameters[0];

            List<object> xCombinedDataList = sFCommand.Parameters[3] as List<object>;
            List<object> yValuesAsObj = sFCommand.Parameters[1] as List<object>;
            List<object> zValuesAsObj = sFCommand.Parameters[2] as List<object>;

            // Each x element must be a boxed double; a boxed int would make the cast throw.
            List<double> xCombinedData = xCombinedDataList.ConvertAll(g => (double)g);

            // String y values are row names for phase data; the numeric y list stays empty for
            // this packet.
            if (yValuesAsObj.Count != 0 && yValuesAsObj[0] is string)
            {
                this.yValuesString = yValuesAsObj.ConvertAll<string>(d => (string)d);
                yValues.Clear();
            }
            else if (yValuesAsObj.Count != 0 && yValuesAsObj[0] is double)
            {
                // Numeric y values switch phase mode off and drop any stored row names.
                yValues = yValuesAsObj.ConvertAll<double>(d => (double)d);
                this.yValuesString.Clear();
                bPhaseDataFromUMRRSignalPlot = false;
            }

            // A colour list replaces the stored per-row colours; the numeric z list stays empty.
            if (zValuesAsObj.Count != 0 && zValuesAsObj[0] is Color)
            {
                this.zValuesColor = zValuesAsObj.ConvertAll<Color>(d => (Color)d);
            }
            else if (zValuesAsObj.Count != 0 && zValuesAsObj[0] is double)
            {
                // Double z values select colour classes and switch phase mode off.
                zValues.Clear();
                zValues = zValuesAsObj.ConvertAll<double>(d => (double)d);
                bPhaseDataFromUMRRSignalPlot = false;
            }
            else if (zValuesAsObj.Count != 0 && zValuesAsObj[0] is int)
            {
                zValues.Clear();
                // Int z values are converted through Int32 to double and then treated like double
                // z values.
                zValues = zValuesAsObj.ConvertAll<int>(d => Convert.ToInt32(d)).ConvertAll<double>(d => (double)d);
                bPhaseDataFromUMRRSignalPlot = false;
            }

            string runState = sFCommand.Parameters[4] as string;
            string field_Z_Algo = sFCommand.Parameters[5] as string;
            string x_field = sFCommand.Parameters[6] as string;

            // Stop packet: all three lists empty and run state "Stop". It answers false, drops the
            // array rows, clears the plot, forgets the sender and blanks parameter 4;
            // clearRequired makes the method return after the field bookkeeping below.
            if ((xCombinedDataList.Count == 0 && yValuesAsObj.Count == 0 && zValuesAsObj.Count == 0 
                && runState == "Stop")) //ending 
            {
                sFCommand.Results.Add(false);
                yValuesString.Clear();
                runState = "";
                sFCommand.Parameters[4] = "";
                RemoveArrayPlotStructRows();
                ClearPlot();

                lastSender.Remove(sender);
                clearRequired = true;
                bPhaseDataFromUMRRSignalPlot = false;

            }
            else if ((xCombinedDataList.Count == 0 && yValuesAsObj.Count == 0 && zValuesAsObj.Count == 0 
                && runState == "Start") 
                || (xCombinedData.Count > 0 && yValuesString.Count > 0 && zValuesColor.Count > 0 && bPhaseDataFromUMRRSignalPlot == false))
            {
                // Could be Start or Restart
                yValuesString.Clear();
                // Reached on an empty Start packet, or on the first packet that carries x values,
                // row names and colours while phase mode is off. The names just read are cleared,
                // so that phase packet itself is not plotted; the following one is.
                sFCommand.Parameters[4] = "";
                bPhaseDataFromUMRRSignalPlot = true;

                // if restarted RedrawPlot()
                if (runState != "")
                {
                    // A non-empty run state means a start over a running plot, so the plot is
                    // cleared. runState is then read back from the just blanked parameter 4, so it
                    // is empty for the rest of this packet.
                    this.ClearPlot();
                }
                
                // new start
                runState = (string)sFCommand.Parameters[4];
            }

            // Packets are dropped without a result while the z colour dialog is open.
            if(this.waitforZDialog == true)
            {
                return;
            }


            // Check if the Fields changed
            if (firstRun == true || x_field != this.settings.LastXFieldName)
            {
                // On the first run or when the x field name changes, the axis title is set and the
                // plot cleared without a refresh. isCloudGraph still holds the previous packet's
                // value here; it is updated further down.
                this.settings.LastXFieldName = x_field;
                if (isCloudGraph)
                {
                    SetXAxis(x_field);
                }
                else if (this.settings.X_axis_Plot == XAxisPlot.Time)
                {
                    SetXAxis(this.xAxisTimeString);
                }
                else if (this.settings.X_axis_Plot == XAxisPlot.Value)
                {
                    SetXAxis(this.settings.X_axis);
                }

                ClearPlot(false);
            }
            // New senders join at the end of the list.
            if (!lastSender.Contains(sender))
            {
                lastSender.Add(sender);
            }

            // A sender that is not last has been joined by a later one. It is removed and answered
            // false: with A then B in the list, the next packet from A leaves only B.
            // clearRequired makes the method return after the field checks.
            if (lastSender.Contains(sender) && lastSender.IndexOf(sender) < lastSender.Count - 1)
            {
                lastSender.Remove(sender);
                sFCommand.Results.Add(false);
                field_Z_Algo = "";
                clearRequired = true;
                // The grid is rebuilt by the next Redraw instead of here.
                doUpdateFieldControlListWithNextRedraw = true;
            }
            // Nothing to plot: numeric packets need both y values and a non-empty run state, and
            // phase packets need row names.
            if((yValues == null || yValues.Count == 0 || string.IsNullOrWhiteSpace(runState)) 
                && (this.yValuesString == null || this.yValuesString.Count == 0))
            {
                // do nothing
                return;
            }

            // Without a z field name the packet is one plain curve named after the run state.
            bool isNormalGraph = field_Z_Algo == String.Empty;

            // A non-empty x field name makes this a cloud graph, plotted against the packet's own
            // x values.
            isCloudGraph = x_field != String.Empty;

            // A changed y name, z name or the first run drops all array rows, and sets up colour
            // classes when a z field is given outside phase mode.
            if (firstRun == true || runState != this.settings.LastYFieldName || field_Z_Algo != this.settings.LastZFieldName)
            {
                this.settings.LastYFieldName = runState;
                this.settings.LastZFieldName = field_Z_Algo;

                // RemoveArrayPlotStructRows changes the row dictionary and the chosen list, which
                // Redraw reads under the same lock.
                lock (redrawLock)
                {
                   
                    RemoveArrayPlotStructRows();
                }

                if (isNormalGraph == false && String.IsNullOrWhiteSpace(field_Z_Algo) == false && !this.bPhaseDataFromUMRRSignalPlot)
                {
                    this.SetupZValuePlotting(runState, field_Z_Algo, firstRun);
                }
            }
            // Cleared here even if the method returns below, so the first-run handling happens
            // once.
            firstRun = false;

            // Stop and displaced-sender packets end here; their result is already false.
            if (clearRequired == true)
            {
                return;
            }

            // In Time mode packets are stamped with the current time unless MakeICANDataOsci was
            // called; then the x from the last UpdateData or XValue is used.
            if (this.settings.X_axis_Plot == XAxisPlot.Time && boICanData == false)
            {
                TimeSpan tact = DateTime.Now.ToUniversalTime() - timeBase;
                diffTime = tact.TotalSeconds - startTime.TotalSeconds;
                this.SetLastXValueForArrayOfCurves(this.diffTime);
            }

            // In Value mode packets wait until an x value has been set.
            if (this.settings.X_axis_Plot == XAxisPlot.Value && this.lastXValueWasSet == false)
            {
                return;
            }

            if (yValues.Count > 0)
            {
                // The row named by the run state is created if needed and gets every y of the
                // packet at lastXValue.
                if (isNormalGraph)
                {
                    lock (redrawLock)
                    {
                        CheckAndAddRow(runState);
                        // Monitor locks are re-entrant, so the nested lock taken inside
                        // CheckAndAddRow on this thread does not block.
                        FillRow(runState, yValues, lastXValue, xCombinedData);
                    }
                }
                else
                {
                    // Each y needs a z value; a packet with different counts is dropped without a
                    // result.
                    if (yValues.Count != zValues.Count)
                    {
                        return;
                    }

                    // The class lists are emptied but kept, so class keys stay 0 to n-1.
                    foreach (KeyValuePair<Int32, List<double>> pair in yzValues)
                    {
                        yzValues[pair.Key].Clear();
                    }

                    foreach (KeyValuePair<Int32, List<double>> pair in xzValues)
                    {
                        xzValues[pair.Key].Clear();
                    }

                    for (int i = 0; i < zValues.Count; i++)
                    {
                        int fieldNo = 0;
                        // Maps the z value to a class index; -1 means the point lies outside the
                        // range and is hidden.
                        fieldNo = GetColouringZValue(zValues[i]);

                        if (fieldNo == -1)
                        {
                            continue;
                        }

                        // yzValues is only non-empty after SetupZValuePlotting; before that,
                        // points are discarded.
                        if (yzValues.Count > 0)
                        {
                            yzValues[fieldNo].Add(yValues[i]);
                        }

                        // X values are buffered only for classes that exist and positions the x
                        // list reaches.
                        if (xzValues.Count > 0 && xzValues.ContainsKey(fieldNo) && xCombinedData.Count > i)
                        {
                            xzValues[fieldNo].Add(xCombinedData[i]);
                        }
                    }

                    lock (redrawLock)
                    {
                        // Each class list goes to the first target-list row with that ClassIndex;
                        // every point of it is stamped with lastXValue.
                        for (int i = 0; i < yzValues.Count; i++)
                        {
                            foreach (StructFieldRow str in this.structRowList.Values)
                            {
                                if (str.IsTargetListArray == true && str.ClassIndex == i)
                                {
                                    str.PlotValueList.AddRange(yzValues[i]);
                                    for (int j = 0; j < yzValues[i].Count; j++)
                                    {
                                        str.PlotTimeList.Add(lastXValue);
                                    }
                                    lastAddedXValue = lastXValue;
                                    // Class x values are copied only when the packet's x list is
                                    // exactly as long as its y list.
                                    if (xCombinedData.Count > 0 && xCombinedData.Count == yValues.Count)
                                    {
                                        str.PlotXValueList.AddRange(xzValues[i]);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (this.yValuesString.Count > 0 && this.bPhaseDataFromUMRRSignalPlot == true)
            {
                // Change Structrows if too many
                bool forceRemove = false;
                // Any name without a row forces the rows to be rebuilt.
                for (int i = 0; i < xCombinedData.Count; i++)
                {
                    if (this.structRowList.ContainsKey(this.yValuesString[i]) == false)
                    {
                        forceRemove = true;
                        break;
                    }
                }

                // A changed number of names also forces a rebuild; the new count is kept in
                // settings for the next packet.
                if (this.yValuesString.Count != this.settings.LastYFieldCount)
                {
                    forceRemove = true;
                    this.settings.LastYFieldCount = this.yValuesString.Count;
                }

                if (forceRemove == true)
                {                    
                    lock (redrawLock)
                    {
                        // Removes all array rows and clears the plot; the grid follows on the next
                        // Redraw.
                        RemoveArrayPlotStructRows();
                        doUpdateFieldControlListWithNextRedraw = true;
                    }
                }

                lock (redrawLock)
                {
                    // One point per name: x list entry i, scaled by that row's Division and
                    // Offset, is plotted as y at lastXValue with colour i. Example: entry 2,
                    // Division 3, Offset 1 gives y 7. With unequal counts nothing is added, but
                    // the packet is still answered true.
                    if (xCombinedData.Count == this.yValuesString.Count)
                    {
                        for (int i = 0; i < xCombinedData.Count; i++)
                        {
                            this.CheckAndAddRow(this.yValuesString[i]);
                            this.FillRow(this.yValuesString[i], xCombinedData[i] * this.structRowList[this.yValuesString[i]].Division + this.structRowList[this.yValuesString[i]].Offset, lastXValue, this.zValuesColor[i]);
                        }
                    }
                }
            }
            // Reached by every packet that was processed without an earlier return.
            sFCommand.Results.Add(true);       
        }

        /// <summary>
        /// Off the UI thread it posts itself with BeginInvoke and returns at once, so the title
        /// changes later and the caller does not wait.
        /// </summary>
        private void SetXAxis(string xFieldName)
        {
            if (scalingPlot.InvokeRequired)
            {
                // Async
                scalingPlot.BeginInvoke(new SetXAxisDelegate(SetXAxis), new object[] { xFieldName });

                return;
            }

            scalingPlot.PlotControl.Pane.XAxis.Title.Text = xFieldName;
        }

        /// <summary>
        /// True while the z colour dialog is open; UpdatePlotArrayData drops packets meanwhile.
        /// </summary>
        private bool waitforZDialog = false;
        /// <summary>
        /// "submode" gets three fixed classes for values 0 to 2. Other z fields open the colour
        /// dialog except on the first run, which uses the stored settings. NumberOfColouringClasses
        /// must be at least 2, since the step divides by classes minus one.
        /// </summary>
        private void SetupZValuePlotting(string yFieldName, string zFieldName, bool firstRun)
        {
            if (zFieldName == "submode")
            {
                this.settings.NumberOfColouringClasses = 3;
                this.settings.ZColorMinValue = 0.0;
                this.settings.ZColorMaxValue = 2.0;
            }
            else if (!firstRun)
            {
                this.ShowZColorDialog();
            }

            // Rows and class buffers are rebuilt under the lock Redraw uses.
            lock (redrawLock)
            {
            yzValues.Clear();
            xzValues.Clear();

            nrClassesZColouringClasses = this.settings.NumberOfColouringClasses;

            // Step between class values: min 0, max 10 and 5 classes give 2.5.
            zValuePerClass = (settings.ZColorMaxValue - settings.ZColorMinValue) / (nrClassesZColouringClasses - 1);

            for (int i = 0; i < nrClassesZColouringClasses; i++)
            {
                // Class i starts at min plus i steps; in the example the values are 0, 2.5, 5, 7.5
                // and 10.
                double value = (i * zValuePerClass) + settings.ZColorMinValue;

                // Rows are named after the z field and the class value, e.g. "z 2.5".
                string structRowFieldName = zFieldName + " " + value.ToString();

                // CheckAndAddRow creates the row as a plotted target-list row.
                CheckAndAddRow(structRowFieldName);

                structRowList[structRowFieldName].ClassIndex = i;
                // The class colour comes from settings.ZColorMap at the class value within the min
                // to max range.
                structRowList[structRowFieldName].Color = HelperMethods.Instance.GetColorOfMap(settings.ZColorMap, (float)value, (float)settings.ZColorMinValue, (float)settings.ZColorMaxValue, Color.Black);

                // One empty list per class under keys 0 to n-1, which GetColouringZValue relies
                // on.
                yzValues.Add(i, new List<double>());
                xzValues.Add(i, new List<double>());
            }
            }
        }

        /// <summary>
        /// Off the UI thread it posts itself and EndInvoke blocks until the modal dialog has
        /// closed, so the caller waits for the new settings.
        /// </summary>
        private void ShowZColorDialog()
        {
            if (this.InvokeRequired)
            {
                ShowZColorDialogInvoked invoked = new ShowZColorDialogInvoked(this.ShowZColorDialog);
                IAsyncResult asyncResult = this.BeginInvoke(invoked);
                EndInvoke(asyncResult);
            }
            else
            {
                // ShowDialog keeps handling messages, so calls on the UI thread can reach
                // UpdatePlotArrayData while the dialog is open; this flag turns them away.
                this.waitforZDialog = true;
                ZColorDlg dialog = new ZColorDlg();
                dialog.Settings = this.settings;
                if (this.wasLoaded == false)
                {
                    // Runs the Load setup first when the dialog is needed before the form has been
                    // shown.
                    this.OnLoad(EventArgs.Empty);
                }
                dialog.ShowDialog(this);
                this.waitforZDialog = false;
            }            
        }


        /// <summary>
        /// Number of classes set by SetupZValuePlotting.
        /// </summary>
        int nrClassesZColouringClasses = 0;
        /// <summary>
        /// Distance between class values; GetColouringZValue divides by it.
        /// </summary>
        double zValuePerClass = 0;

        /// <summary>
        /// With min 0 and step 2.5, z 6 gives 6 / 2.5 = 2.4, truncated to class 2. Values outside
        /// min to max return -1 when ZColorHidePointsExceedingRange is set; otherwise they go to
        /// the first or last class.
        /// </summary>
        private int GetColouringZValue(double zValue)
        {
            if (this.settings.ZColorHidePointsExceedingRange)
            {
                if (this.settings.ZColorMinValue > zValue || zValue > this.settings.ZColorMaxValue)
                {
                    return -1;
                }
            }

            if (this.settings.ZColorMinValue > zValue)
            {
                return 0;
            }

            if (zValue > this.settings.ZColorMaxValue)
            {
                // With no classes set up, Count - 1 is -1 and the point is skipped.
                return this.yzValues.Count - 1;
            }

            int fieldNo = (int)((zValue - this.settings.ZColorMinValue) / zValuePerClass);

            // An index without a class list falls back to class 0.
            if (!yzValues.ContainsKey(fieldNo))
            {
                return 0;
            }

            return fieldNo;
        }

        /// <summary>
        /// Removes every target-list and phase row from both the chosen list and the dictionary,
        /// then clears the plot without a refresh and flags a grid rebuild for the next Redraw.
        /// </summary>
        private void RemoveArrayPlotStructRows()
        {
            // Walks backwards, so RemoveAt does not shift entries still to be checked.
            for (int i = settings.ChoosenFieldList.Count - 1; i >= 0; i--)
            {
                string structRowFieldName = settings.ChoosenFieldList[i];
                if (this.structRowList.ContainsKey(structRowFieldName) == true)
                {
                    if (structRowList[structRowFieldName].IsTargetListArray == true ||
                        structRowList[structRowFieldName].IsPhaseDataArray == true)
                    {
                        this.settings.ChoosenFieldList.RemoveAt(i);
                        this.structRowList.Remove(structRowFieldName);
                    }
                }
            }

            this.ClearPlot(false);
            doUpdateFieldControlListWithNextRedraw = true;
        }

        #region easy structRow access functions - saves lots of conditions
        /// <summary>
        /// Returns true when the row already existed and false when it was created. A new row is a
        /// phase row coloured from the packet when phase mode is on and the name is in
        /// yValuesString; otherwise it is a target-list row coloured by field count. Either way it
        /// is plotted and gets a curve on the next Redraw.
        /// </summary>
        private bool CheckAndAddRow(string fieldName)
        {
            #region Add to choosenFieldList, if not already there
            if (settings.ChoosenFieldList.Contains(fieldName) == false)
            {
                // Monitor locks are re-entrant, so callers that already hold redrawLock can call
                // this method.
                lock (redrawLock)
                {
                    settings.ChoosenFieldList.Add(fieldName);
                    doUpdateFieldControlListWithNextRedraw = true;
                }
            }
            #endregion
            #region Add to structRowList, if not already there
            if (structRowList.ContainsKey(fieldName) == false)
            {
                lock (redrawLock)
                {
                    structRowList.Add(fieldName, new StructFieldRow());
                    if (structRowList[fieldName].Fill == null)
                    {                        
                        if (bPhaseDataFromUMRRSignalPlot == true && this.yValuesString.Contains(fieldName))
                        {
                            structRowList[fieldName].Color = zValuesColor[yValuesString.IndexOf(fieldName)];
                            structRowList[fieldName].IsPhaseDataArray = true;
                        }
                        else
                        {
                            structRowList[fieldName].IsTargetListArray = true;
                            structRowList[fieldName].Color = GetColor(settings.ChoosenFieldList.Count);
                        }
                        structRowList[fieldName].Fill = InitFill();
                        structRowList[fieldName].GraphNumber = -1;
                        structRowList[fieldName].Plot = true;
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
            #endregion
        }

        /// <summary>
        /// All y values share one x: three values at x 4.2 add 4.2 three times to PlotTimeList.
        /// Null y does nothing.
        /// </summary>
        private void FillRow(string fieldName, List<double> yValues, double xVal, List<double> xValues)
        {
            if (yValues == null)
            {
                return;
            }

            structRowList[fieldName].PlotValueList.AddRange(yValues);

            for (int i = 0; i < yValues.Count; i++)
            {
                structRowList[fieldName].PlotTimeList.Add(xVal);
            }
            lastAddedXValue = xVal;
            // The packet's x values are stored only when there is exactly one per y value.
            if (xValues.Count > 0 && xValues.Count == yValues.Count)
            {
                structRowList[fieldName].PlotXValueList.AddRange(xValues);
            }
        }

        /// <summary>
        /// The xValue parameter is the y value to plot and time is its x. The colour is written
        /// only when it is default(Color) or already equal, so a row keeps the colour it was
        /// created with when the packet sends another.
        /// </summary>
        private void FillRow(string fieldName, double xValue, double time, Color color)
        {
            structRowList[fieldName].PlotValueList.Add(xValue);
            structRowList[fieldName].PlotTimeList.Add(time);
            lastAddedXValue = time;
            
            if(color == (default(Color)) || color == structRowList[fieldName].Color)
            {
                structRowList[fieldName].Color = color;                
            }
            // Marks the row as phase data, which Redraw draws with diamond symbols.
            StructRowList[fieldName].IsPhaseDataArray = true;
        }

        /// <summary>
        /// Visible solid fill for symbol markers; Redraw sets its colour to the row colour.
        /// </summary>
        private Fill InitFill()
        {
            return new Fill()
            {
                IsVisible = true,
                Type = FillType.Solid,
            };
        }

        /// <summary>
        /// Up to 20 chosen fields, the colour is read from the GnuPlot map at position
        /// ChoosenFieldList.Count within 0 to 20; from 21 fields on a random colour is used.
        /// </summary>
        private Color GetColor(int p)
        {
            if (p < 21)
            {
                return HelperMethods.Instance.GetColorOfMap(HelperMethods.ColorMaps.GnuPlot, this.settings.ChoosenFieldList.Count, 0, 20, System.Drawing.Color.Orange);
            }
            return this.GetRandomColor();
        }

        /// <summary>
        /// The seed is the product of two low-byte readings of the clock, between 0 and 65025.
        /// </summary>
        public Color GetRandomColor()
        {
            Random rnd = new Random((byte)DateTime.Now.Ticks * (byte)DateTime.Now.Ticks);
            Color randColor = Color.FromArgb((rnd.Next(256)), (rnd.Next(256)), (rnd.Next(256)));
            return randColor;
        }
        #endregion

        /// <summary>
        /// Redraws the FieldNameChart.
        /// </summary>
        public void Redraw()
        {
            // Set once any curve in this pass has reached PointsPerGraph points.
            bool ptsExceed;
            // Shortest time span among full curves in Time mode; -1 while none has been found.
            double minTimeDif;
            // The whole pass runs under the lock the data paths use, so rows and lists do not
            // change midway.
            lock (redrawLock)
            {
                // Any exception in the pass is caught and discarded; EndUpdate at the end is then
                // not reached.
                try
                {
                    // The grid is rebuilt when a data path flagged it, or when there is no array
                    // run name, no sample and no MakeICANDataOsci mode.
                    if (((settings.LastYFieldName == string.Empty) && (this.lastData == null) && (this.boICanData == false)) || doUpdateFieldControlListWithNextRedraw)
                    {
                        UpdateFieldControlList(settings.ChoosenFieldList);
                        doUpdateFieldControlListWithNextRedraw = false;
                    }

                    if (structRowList.Count == 0)
                    {
                        return;
                    }
                    // Reset every pass, so full-curve detection reflects the current data only.
                    minTimeDif = -1;
                    ptsExceed = false;

                    foreach (string fieldName in settings.ChoosenFieldList)
                    {
                        if (structRowList[fieldName].PlotValueList != null)
                        {
                            #region Fill Grid
                            if (structRowList.ContainsKey(fieldName))
                            {
                                int activePointsRowIndex = 0;
                                // The grid row for this field is found by name; a field without a
                                // grid row is left out of the grid update and the plot.
                                for (activePointsRowIndex = 0; activePointsRowIndex < gridView.Rows.Count; activePointsRowIndex++)
                                {
                                    if ((string)gridView.Rows[activePointsRowIndex].Cells[(int)ColumnTypes.FieldName].Value == fieldName)
                                    {
                                        break;
                                    }
                                }
                                if (activePointsRowIndex < gridView.Rows.Count)
                                {
                                    // Writing ArrayIndex raises CellValueChanged, which stores the
                                    // same index back into the row.
                                    gridView.Rows[activePointsRowIndex].Cells[(int)ColumnTypes.ArrayIndex].Value = structRowList[fieldName].ArrayIndex;
                                    gridView.Rows[activePointsRowIndex].Cells[(int)ColumnTypes.Value].Value = structRowList[fieldName].ValueText;
                                    gridView.Rows[activePointsRowIndex].Cells[(int)ColumnTypes.Points].Value = structRowList[fieldName].Points;
                            #endregion

                                    #region Plot

                                    if (settings.ActivatePlot)
                                    {
                                        #region Add Graph in Plot if it not exists

                                        // Each plotted field opens an update; a single EndUpdate
                                        // after all fields redraws the plot.
                                        scalingPlot.BeginUpdate();

                                        int graphNr = structRowList[fieldName].GraphNumber;

                                        // A plotted row without a curve gets the next curve number
                                        // and its offset label.
                                        if (graphNr == -1 && structRowList[fieldName].Plot) //must be a new FieldName
                                        {
                                            graphNr = nofGraphs;
                                            structRowList[fieldName].GraphNumber = graphNr;

                                            nofGraphs++;
                                            MarkUpOffset(fieldName, activePointsRowIndex);
                                        }
                                        #endregion
                                        #region Plot Graph

                                        if(structRowList[fieldName].Plot)
                                        {
                                            // Target-list rows set the y-axis title to the last
                                            // run name.
                                            if (structRowList[fieldName].IsTargetListArray && fieldName != this.scalingPlot.PlotControl.Pane.YAxis.Title.Text)
                                            {
                                                this.scalingPlot.PlotControl.Pane.YAxis.Title.Text = settings.LastYFieldName;
                                            }

                                            //limit refresh area
                                            if (structRowList[fieldName].PlotValueList.Count > settings.PointsPerGraph)
                                            {
                                                // remove items at begin
                                                structRowList[fieldName].PlotValueList.RemoveRange(0, structRowList[fieldName].PlotValueList.Count - settings.PointsPerGraph);
                                                // The value list has just been cut to its newest
                                                // PointsPerGraph entries: 520 values with
                                                // PointsPerGraph 500 lose the first 20.
                                                if (ptsExceed == false)
                                                {
                                                    ptsExceed = true;
                                                }

                                                // Read before the time list is trimmed below, so
                                                // minXValue becomes the oldest x of the untrimmed
                                                // list.
                                                if (structRowList[fieldName].PlotTimeList[0] > minXValue)
                                                {
                                                    minXValue = structRowList[fieldName].PlotTimeList[0];
                                                }

                                            }
                                            else if (structRowList[fieldName].PlotValueList.Count == settings.PointsPerGraph)
                                            {
                                                // A curve holding exactly PointsPerGraph values also
                                                // counts as full.
                                                if (ptsExceed == false)
                                                {
                                                    ptsExceed = true;
                                                }

                                                if (structRowList[fieldName].PlotTimeList[0] > minXValue)
                                                {
                                                    minXValue = structRowList[fieldName].PlotTimeList[0];
                                                }
                                            }

                                            // The time and x lists are cut the same way, keeping
                                            // the newest entries.
                                            if (structRowList[fieldName].PlotTimeList.Count > settings.PointsPerGraph)
                                            {
                                                // remove items at begin
                                                structRowList[fieldName].PlotTimeList.RemoveRange(0, structRowList[fieldName].PlotTimeList.Count - settings.PointsPerGraph);
                                            }
                                            // Remove Items x
                                            if (structRowList[fieldName].PlotXValueList.Count > settings.PointsPerGraph)
                                            {
                                                // remove items at begin
                                                structRowList[fieldName].PlotXValueList.RemoveRange(0, structRowList[fieldName].PlotXValueList.Count - settings.PointsPerGraph);
                                            }

                                            // If value and time counts still differ, all three
                                            // lists are cleared and the curve starts over empty.
                                            if (structRowList[fieldName].PlotTimeList.Count != structRowList[fieldName].PlotValueList.Count)
                                            {
                                                structRowList[fieldName].PlotValueList.Clear();
                                                structRowList[fieldName].PlotTimeList.Clear();
                                                structRowList[fieldName].PlotXValueList.Clear();
                                            }
                                            // X - Frame{
                                            if (settings.X_axis_Plot == XAxisPlot.Value)
                                            {

                                                // Value mode drops points left of minXValue from all
                                                // lists together.
                                                while (structRowList[fieldName].PlotTimeList.Count > 0 && structRowList[fieldName].PlotTimeList[0] < minXValue)
                                                {
                                                    structRowList[fieldName].PlotValueList.RemoveAt(0);
                                                    structRowList[fieldName].PlotTimeList.RemoveAt(0);
                                                    if (structRowList[fieldName].PlotXValueList.Count > 0)
                                                    {
                                                        structRowList[fieldName].PlotXValueList.RemoveAt(0);
                                                    }
                                                }

                                                // Cloud graphs take their x from PlotXValueList;
                                                // others from PlotTimeList.
                                                if (isCloudGraph)
                                                    scalingPlot.PlotControl.SetData(graphNr, structRowList[fieldName].PlotValueList.ToArray(), structRowList[fieldName].PlotXValueList.ToArray(),
                                                        fieldName, structRowList[fieldName].Color, SymbolType.None, settings.PlotAsLine);
                                                else
                                                    scalingPlot.PlotControl.SetData(graphNr, structRowList[fieldName].PlotValueList.ToArray(), structRowList[fieldName].PlotTimeList.ToArray(),
                                                        fieldName, structRowList[fieldName].Color, SymbolType.None, settings.PlotAsLine);


                                                // diffTime is lowered to the smallest first x among
                                                // the curves and becomes XMin below.
                                                if (structRowList[fieldName].PlotTimeList.Count > 0 && diffTime > structRowList[fieldName].PlotTimeList[0])
                                                {
                                                    diffTime = structRowList[fieldName].PlotTimeList[0];
                                                }
                                            }
                                            else
                                            {
                                                #region Minimum minTimeDif Calculator
                                                if (structRowList[fieldName].PlotTimeList.Count > 0)
                                                {
                                                    // Time mode keeps only points within TimeArea of the
                                                    // newest x: last x 30 and TimeArea 10 remove
                                                    // everything before 20.
                                                    double actTime = lastAddedXValue;

                                                    while (structRowList[fieldName].PlotTimeList.Count > 0 && (structRowList[fieldName].PlotTimeList[0] < (actTime - settings.TimeArea)))
                                                    {
                                                        structRowList[fieldName].PlotValueList.RemoveAt(0);
                                                        structRowList[fieldName].PlotTimeList.RemoveAt(0);
                                                        if (structRowList[fieldName].PlotXValueList.Count > 0)
                                                        {
                                                            structRowList[fieldName].PlotXValueList.RemoveAt(0);
                                                        }
                                                    }

                                                    while (structRowList[fieldName].PlotTimeList.Count > 0 && structRowList[fieldName].PlotTimeList[0] < minXValue)
                                                    {
                                                        structRowList[fieldName].PlotValueList.RemoveAt(0);
                                                        structRowList[fieldName].PlotTimeList.RemoveAt(0);
                                                        if (structRowList[fieldName].PlotXValueList.Count > 0)
                                                        {
                                                            structRowList[fieldName].PlotXValueList.RemoveAt(0);
                                                        }
                                                    }

                                                    // Full curves report their time span and the
                                                    // smallest is kept: spans 8 and 5 give 5.
                                                    if (structRowList[fieldName].PlotValueList.Count == settings.PointsPerGraph && structRowList[fieldName].PlotTimeList.Count > 0)
                                                    {
                                                        if (minTimeDif == -1 ||
                                                            (structRowList[fieldName].PlotTimeList[structRowList[fieldName].PlotTimeList.Count - 1] - structRowList[fieldName].PlotTimeList[0] < minTimeDif))
                                                        {
                                                            minTimeDif = structRowList[fieldName].PlotTimeList[structRowList[fieldName].PlotTimeList.Count - 1] - structRowList[fieldName].PlotTimeList[0];
                                                        }
                                                    }




                                                }
                                                #endregion
                                                if (isCloudGraph)
                                                    scalingPlot.PlotControl.SetData(graphNr, structRowList[fieldName].PlotValueList.ToArray(), structRowList[fieldName].PlotXValueList.ToArray(),
                                                        fieldName, structRowList[fieldName].Color, SymbolType.None, settings.PlotAsLine);
                                                else
                                                    scalingPlot.PlotControl.SetData(graphNr, structRowList[fieldName].PlotValueList.ToArray(), structRowList[fieldName].PlotTimeList.ToArray(),
                                                        fieldName, structRowList[fieldName].Color, SymbolType.None, settings.PlotAsLine);
                                            }
                                            // }X - Frame

                                            // adding number of plotted points to grid{
                                            if (graphNr >= 0 && graphNr < scalingPlot.PlotControl.Pane.CurveList.Count)
                                            {
                                                // The grid's Points column shows how many points the
                                                // curve really holds.
                                                structRowList[fieldName].Points = scalingPlot.PlotControl.Pane.CurveList[graphNr].Points.Count;
                                            }
                                            // }adding number of plotted points to grid
                                            // color change{
                                            if (!settings.PlotAsLine && !structRowList[fieldName].IsTargetListArray && !structRowList[fieldName].IsPhaseDataArray)
                                            {
                                                // Plain field rows are drawn as plus symbols when
                                                // PlotAsLine is off.
                                                scalingPlot.PlotControl.ChangeCurveSettings(graphNr, fieldName, structRowList[fieldName].Color, SymbolType.Plus, false, System.Drawing.Drawing2D.DashStyle.Solid);
                                            }
                                            else 
                                            {
                                                // Target-list rows are drawn as filled circles of
                                                // size 3.5 in the row colour.
                                                if (structRowList[fieldName].IsTargetListArray)
                                                {
                                                    if (structRowList[fieldName].Fill == null)
                                                    {
                                                        structRowList[fieldName].Fill = InitFill();
                                                    }
                                                    // The fill follows the row colour, which the z setup
                                                    // or the colour dialog may have changed.
                                                    if (structRowList[fieldName].Fill.Color != structRowList[fieldName].Color)
                                                    {
                                                        structRowList[fieldName].Fill.Color = structRowList[fieldName].Color;
                                                    }
                                                    scalingPlot.PlotControl.ChangeCurveSettings(graphNr, fieldName, structRowList[fieldName].Color, SymbolType.Circle, false, System.Drawing.Drawing2D.DashStyle.Solid, 3.5f, structRowList[fieldName].Fill, false);
                                                }
                                                else if (StructRowList[fieldName].IsPhaseDataArray == true)
                                                {
                                                    if (structRowList[fieldName].Fill == null)
                                                    {
                                                        structRowList[fieldName].Fill = InitFill();
                                                    }
                                                    if (structRowList[fieldName].Fill.Color != structRowList[fieldName].Color)
                                                    {
                                                        structRowList[fieldName].Fill.Color = structRowList[fieldName].Color;
                                                    }
                                                    // Phase rows are drawn as filled diamonds of size
                                                    // 3.5.
                                                    scalingPlot.PlotControl.ChangeCurveSettings(graphNr, fieldName, structRowList[fieldName].Color, SymbolType.Diamond, false, System.Drawing.Drawing2D.DashStyle.Solid, 3.5f, structRowList[fieldName].Fill, false);

                                                }
                                            }
                                        }
                                        #region Plot Graph - Offset Markup
                                        if (OffsetMarkupList.ContainsKey(fieldName))
                                        {
                                            // The label sits at the x-axis minimum, so it is
                                            // redrawn when that moved; with plotting off
                                            // MarkUpOffset removes it.
                                            if (((OffsetMarkupList[fieldName].Location.X != scalingPlot.XMin)
                                              || (structRowList[fieldName].Plot == false)))
                                            {
                                                MarkUpOffset(fieldName, activePointsRowIndex);
                                            }
                                        }
                                        #endregion

                                        // While no curve of this pass is full, minXValue is reset
                                        // so no points are cut by x.
                                        if (ptsExceed == false)
                                        {
                                            minXValue = double.MinValue;
                                        }
                                        else if (this.settings.X_axis_Plot == XAxisPlot.Value)
                                        {
                                            // In Value mode the left edge follows the trimming
                                            // point.
                                            diffTime = minXValue;
                                        }
                                        // }Plot Graph
                                        #endregion
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    #region Plot - Auto Scale (XMax)
                    // With plotting off the pass ends here, after the grid cells were filled.
                    if (settings.ActivatePlot == false)
                    {
                        return;
                    }


                    // Cloud graphs turn the form's auto-scaling off and let ZedGraph scale y,
                    // while the x range is set below.
                    if (isCloudGraph)
                    {
                        if (scalingPlot.AutoScaleOn)
                        {
                            scalingPlot.AutoScaleOn = false;
                        }
                        if (scalingPlot.PlotControl.Pane.YAxis.Scale.MaxAuto == false)
                        {
                            scalingPlot.PlotControl.Pane.YAxis.Scale.MaxAuto = true;
                        }
                        if (scalingPlot.PlotControl.Pane.YAxis.Scale.MinAuto == false)
                        {
                            scalingPlot.PlotControl.Pane.YAxis.Scale.MinAuto = true;
                        }
                        // Both x grace values use the library's default MinGrace.
                        double temp = ZedGraph.Scale.Default.MinGrace;
                        if (scalingPlot.PlotControl.Pane.XAxis.Scale.MaxGrace != temp)
                        {
                            scalingPlot.PlotControl.Pane.XAxis.Scale.MaxGrace = temp;
                        }
                        if (scalingPlot.PlotControl.Pane.XAxis.Scale.MinGrace != temp)
                        {
                            scalingPlot.PlotControl.Pane.XAxis.Scale.MinGrace = temp;
                        }
                        // Margin is the data width times that grace: data from 0 to 50 with grace
                        // g gives a margin of 50 g.
                        double range = (scalingPlot.PlotControl.CurrentXMax - scalingPlot.PlotControl.CurrentXMin) * ZedGraph.Scale.Default.MinGrace;

                        // When the data starts at exactly 0, the axis minimum moves one margin
                        // below it so points at 0 are not drawn on the edge; otherwise the axis
                        // minimum returns to automatic.
                        if (scalingPlot.PlotControl.CurrentXMin == 0 && scalingPlot.PlotControl.Pane.XAxis.Scale.Min >= scalingPlot.PlotControl.CurrentXMin)
                        {
                            scalingPlot.PlotControl.Pane.XAxis.Scale.Min = scalingPlot.PlotControl.CurrentXMin - range;
                            scalingPlot.PlotControl.Pane.XAxis.Scale.MinAuto = false;
                        }
                        else if (scalingPlot.PlotControl.Pane.XAxis.Scale.Min != scalingPlot.PlotControl.CurrentXMin - range && scalingPlot.PlotControl.Pane.XAxis.Scale.MinAuto == false)
                        {
                            scalingPlot.PlotControl.Pane.XAxis.Scale.MinAuto = true;
                        }
                        // Same for the maximum: data ending at 0 gets one margin above it.
                        if (scalingPlot.PlotControl.CurrentXMax == 0 && scalingPlot.PlotControl.Pane.XAxis.Scale.Max <= scalingPlot.PlotControl.CurrentXMax)
                        {
                            scalingPlot.PlotControl.Pane.XAxis.Scale.Max = scalingPlot.PlotControl.CurrentXMax + range;
                            scalingPlot.PlotControl.Pane.XAxis.Scale.MaxAuto = false;
                        }
                        else if (scalingPlot.PlotControl.Pane.XAxis.Scale.Max != scalingPlot.PlotControl.CurrentXMax + range && scalingPlot.PlotControl.Pane.XAxis.Scale.MaxAuto == false)
                        {
                            scalingPlot.PlotControl.Pane.XAxis.Scale.MaxAuto = true;
                        }


                    }
                    else
                    {
                        // Time mode shows a window ending at the newest time: diffTime 42 and
                        // TimeArea 10 give 32 to 42, unless a full curve moves the left edge to
                        // minXValue.
                        if (settings.X_axis_Plot == XAxisPlot.Time)
                        {
                            scalingPlot.XMax = diffTime;

                            if (ptsExceed == false)
                            {
                                scalingPlot.PlotControl.Pane.XAxis.Scale.Min = diffTime - settings.TimeArea;
                            }
                            else
                            {
                                scalingPlot.PlotControl.Pane.XAxis.Scale.Min = minXValue;
                            }
                            scalingPlot.PlotControl.Pane.XAxis.Scale.Max = diffTime;
                        }
                        else
                        {
                            // Value mode only ever widens XMax and uses diffTime as XMin; an x
                            // that does not convert falls back to 0 to 1.
                            try
                            {
                                double xValueTemp = Convert.ToDouble(xValue);
                                if (xValueTemp > scalingPlot.XMax)
                                {
                                    scalingPlot.XMax = xValueTemp;
                                }
                                scalingPlot.XMin = diffTime;

                            }
                            catch
                            {
                                scalingPlot.XMax = 1;
                                scalingPlot.XMin = 0;
                            }
                        }

                        // With full curves the window is the smaller of TimeArea and the shortest
                        // full span: TimeArea 10 and span 6 at diffTime 42 give 36 to 42.
                        if (ptsExceed == true && settings.X_axis_Plot == XAxisPlot.Time && minTimeDif != -1)
                        {
                            scalingPlot.XMax = diffTime;

                            if ((settings.TimeArea != -1) &&
                                (settings.TimeArea < minTimeDif)) // timearea is smaller than pts displayed
                            {
                                scalingPlot.PlotControl.Pane.XAxis.Scale.Min = diffTime - settings.TimeArea;
                            }
                            else //(the highest possible area)
                            {
                                scalingPlot.PlotControl.Pane.XAxis.Scale.Min = diffTime - minTimeDif;
                            }
                            scalingPlot.PlotControl.Pane.XAxis.Scale.Max = diffTime;
                        }

                    }

                    // Redraws the plot once for all fields updated above.
                    scalingPlot.EndUpdate(true);
                    #endregion
                }
                catch
                {
                }
            }
        }
        #region Holds current plot settings for its original (type specific) form
        /// <summary>
        /// Returns null for every input; UpdateData and UpdateFieldControlList use it for every
        /// struct type other than UseInputType.
        /// </summary>
        private object GetFieldValue(string fieldName, object dataBlock)
        {
            return null;
        }
        #endregion


        /// <summary>
        /// Last sample given to UpdateData; the StructType change, the choose dialog and new rows'
        /// array detection read it.
        /// </summary>
        private object lastData = null;

        #region Struct by struct

        /// <summary>
        /// Any struct type not listed, including UseInputType, maps to DetectionData.
        /// </summary>
        private UMRROutputDataTypes GetOutputDataType(StructExplorerSettings.UMRRDebugDataTypes structType)
        {
            switch (structType)
            {
                case StructExplorerSettings.UMRRDebugDataTypes.PLLOutput: return UMRROutputDataTypes.PLLData;
                case StructExplorerSettings.UMRRDebugDataTypes.TrackingOutput: return UMRROutputDataTypes.TrackingData;
                case StructExplorerSettings.UMRRDebugDataTypes.DetectionOutputFor2DFFT: return UMRROutputDataTypes.DetectionData2DFFT;
                default: return UMRROutputDataTypes.DetectionData;                                    
            }
        }

        /// <summary>
        /// Any struct type not listed gets the DETECTION_OUTPUT dummy target.
        /// </summary>
        private List<DescriptionHelper.ObjectType> GetDummyStructs(StructExplorerSettings.UMRRDebugDataTypes structType)
        {
            List<DescriptionHelper.ObjectType> collectionTargets = null;
            switch (structType)
            {
                case StructExplorerSettings.UMRRDebugDataTypes.PLLOutput:
                    {
                        collectionTargets = TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.PLLOUTPUT);
                    }
                    break;
                case StructExplorerSettings.UMRRDebugDataTypes.TrackingOutput:
                    {
                        collectionTargets = TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.TrackingOUTPUT);
                    }
                    break;
                case StructExplorerSettings.UMRRDebugDataTypes.DetectionOutputFor2DFFT:
                    {
                        collectionTargets = TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.DetectionOutputFor2DFFT);
                    }
                    break;
                default:
                    {
                        collectionTargets = TargetHelper.Instance.GetDummyTarget(TargetHelper.TargetDummyInstanceEnum.DETECTION_OUTPUT);
                    }
                    break;
            }
            return collectionTargets;
        }
        #endregion

        /// <summary>
        /// Builds sample objects for the field chooser from the last sample and applies the chosen
        /// names on OK. Exceptions while building are ignored, and an empty result shows a warning
        /// instead of the dialog.
        /// </summary>
        private void btnSelectData_Click(object sender, EventArgs e)
        {
            // Rebuilds ChoosenFieldList from the current rows first, so the dialog starts from
            // what the grid shows.
            SaveFieldControlSettings();
            ChooseFieldsDialog dlg = new ChooseFieldsDialog();
            List<DescriptionHelper.ObjectType> dummyData = new List<DescriptionHelper.ObjectType>();

            try
            {
                if (lastData is DataBlockAPI)
                {
                    dummyData = GetDummyStructs(StructExplorerSettings.UMRRDebugDataTypes.DetectionOutput);
                }
                else
                {
                    dummyData.Add(new DescriptionHelper.ObjectType(lastData, 1, 25));
                }
            }
            catch
            {
            }

            if (dummyData.Count == 0)
            {
                ErrorManager.Warning("Input Data Not Defined - Start Play First");
                return;
            }
            dlg.ObjectToDisplay = dummyData;
            // The dialog gets a copy, so settings change only through UpdateFieldControlList after
            // OK.
            dlg.ChoosenFieldNames = new List<string>(this.settings.ChoosenFieldList); // first added list has strings first
            // At most 120 fields can be selected.
            dlg.MaxNumberSelected = 120;

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                List<string> chosenFields = dlg.ChoosenFieldNames;
                UpdateFieldControlList(chosenFields);
            }
        }

        /// <summary>
        /// Merges the given names into settings.ChoosenFieldList, drops rows no longer chosen,
        /// creates rows for new names and rebuilds every grid row from structRowList. Target-list
        /// and phase rows are never dropped here. Passing settings.ChoosenFieldList itself skips
        /// the merge, since the lists are compared by reference.
        /// </summary>
        public void UpdateFieldControlList(List<string> chosenFields)
        {
            // check settings
            if (chosenFields != settings.ChoosenFieldList)
            {
                // qualification
                foreach (string fieldName in chosenFields)
                {
                    // New names are appended, so earlier fields keep their positions.
                    if (!settings.ChoosenFieldList.Contains(fieldName))
                    {
                        settings.ChoosenFieldList.Add(fieldName);
                    }
                }

                // Walks backwards so Remove does not skip entries; names without a row and array
                // rows stay in the list.
                for (int i = settings.ChoosenFieldList.Count - 1; i >= 0; i--)
                {
                    string chosenField = settings.ChoosenFieldList[i];
                    if (!chosenFields.Contains(chosenField) && structRowList.ContainsKey(chosenField) && !structRowList[chosenField].IsTargetListArray && !structRowList[chosenField].IsPhaseDataArray)
                    {
                        settings.ChoosenFieldList.Remove(chosenField);
                    }
                }
            }

            #region Fill structure for datagridview
            // add field in structure if not in it
            Random rand = new Random();

            // Keys are copied so rows can be removed during the loop.
            List<string> delStrings = new List<string>(structRowList.Keys);

            for (int i = delStrings.Count - 1; i >= 0; i--)
            {
                string chosenStruct = delStrings[i];
                if (!settings.ChoosenFieldList.Contains(chosenStruct) && !structRowList[chosenStruct].IsTargetListArray && !structRowList[chosenStruct].IsPhaseDataArray)
                {
                    structRowList.Remove(chosenStruct);
                }
            }

            // If the counts still differ, the plot is cleared and a second pass drops rows not in
            // the list.
            if(settings.ChoosenFieldList.Count != structRowList.Count)
            {
                this.ClearPlot();
                List<string> removeStruct = new List<string>();
                foreach (string structKey in structRowList.Keys)
                {                    
                    if (!settings.ChoosenFieldList.Contains(structKey) && !structRowList[structKey].IsTargetListArray && !structRowList[structKey].IsPhaseDataArray)
                    {
                        removeStruct.Add(structKey);
                    }                    
                }
                foreach (string delStruct in removeStruct)
                {
                    structRowList.Remove(delStruct);
                }
            }

            if (gridView.Columns == null)
                return;
            if (settings == null)
                return;

            foreach (string fieldName in settings.ChoosenFieldList)
            {
                // Each chosen name without a row gets one; FieldIsArray comes from the current
                // value or from a saved array index.
                if (!StructRowList.ContainsKey(fieldName))
                {
                    StructFieldRow actStructRow = new StructFieldRow();

                    if (lastData != null)
                    {
                        // get Value
                        object fieldValue = null;
                        if (settings.StructType == StructExplorerSettings.UMRRDebugDataTypes.UseInputType)
                        {
                            fieldValue = DescriptionHelper.Instance.GetFieldValue(new DescriptionHelper.ObjectType(lastData.GetType(), DescriptionHelper.FieldTypeSelector.Classname), fieldName, lastData);
                        }
                        else
                        {
                            fieldValue = GetFieldValue(fieldName, lastData);
                        }
                        if (fieldValue != null && fieldValue.GetType().IsArray == true)
                        {
                            actStructRow.FieldIsArray = true;
                        }
                    }
                    if (settings.ArrayIndexList.ContainsKey(fieldName))
                    {
                        actStructRow.FieldIsArray = true;
                        // A saved index is restored for the new row.
                        actStructRow.ArrayIndex = settings.ArrayIndexList[fieldName];
                    }
                    if (bPhaseDataFromUMRRSignalPlot == true && this.yValuesString.Contains(fieldName))
                    {
                        actStructRow.Color = this.zValuesColor[yValuesString.IndexOf(fieldName)];
                        actStructRow.IsPhaseDataArray = true;
                    }
                    else
                    {
                        // Random components from 0 to 254.
                        actStructRow.Color = Color.FromArgb(rand.Next(0, 255), rand.Next(0, 255), rand.Next(0, 255));
                    }
                    actStructRow.GraphNumber = -1;
                    actStructRow.Plot = true;
                    structRowList.Add(fieldName, actStructRow);
                }
            }
            #endregion

            #region Add Struct To Datagridview
            int rowIndex = 0;
            // All rows are rebuilt in dictionary order, with the Nr column showing the position.
            gridView.Rows.Clear();		
            foreach (string keyFieldName in structRowList.Keys)
            {
                gridView.Rows.Add();
                gridView.Rows[rowIndex].Cells[(int)ColumnTypes.Plot].Value = structRowList[keyFieldName].Plot;
                if (structRowList[keyFieldName].Plot == true)
                {
                    this.CellValueChanged(rowIndex, (int)ColumnTypes.Plot);
                }
                gridView.Rows[rowIndex].Cells[(int)ColumnTypes.Color].Value = structRowList[keyFieldName].Color;
                gridView.Rows[rowIndex].Cells[(int)ColumnTypes.FieldName].Value = keyFieldName;
                gridView.Rows[rowIndex].Cells[(int)ColumnTypes.Color].Style.BackColor = structRowList[keyFieldName].Color;
                gridView.Rows[rowIndex].Cells[(int)ColumnTypes.Nr].Value = rowIndex;
                // The ArrayIndex cell is editable only for array fields.
                gridView.Rows[rowIndex].Cells[(int)ColumnTypes.ArrayIndex].ReadOnly = !structRowList[keyFieldName].FieldIsArray;

                // Fill in ArrayIndex from Settings
                if (settings.ArrayIndexList.ContainsKey(keyFieldName))
                {
                    // The saved index fills the cell, which raises CellValueChanged and stores it
                    // in the row.
                    gridView.Rows[rowIndex].Cells[(int)ColumnTypes.ArrayIndex].Value = settings.ArrayIndexList[keyFieldName];
                }

                rowIndex++;
            }
            #endregion

            #region Make settings correct
            // If the x field is no longer a row, the form falls back to Time mode.
            if (this.settings.X_axis_Plot == XAxisPlot.Value && structRowList.ContainsKey(settings.X_axis) == false)
            {
                // Set Time as default
                SetTimeAsXBase();
            }

            if (gridView.Rows.Count > 0 && structRowList.Count > 0)
            {
                #region Division
                // Without a selected cell the method ends here, before the Division, Offset and
                // Points columns are filled.
                if (gridView.SelectedCells.Count == 0)
                {
                    return;
                }
                int indexActRow = gridView.SelectedCells[0].RowIndex;
                string fieldName = (string)gridView.Rows[indexActRow].Cells[(int)ColumnTypes.FieldName].Value;

                if (fieldName != null && !string.IsNullOrWhiteSpace(txtDivision.Text) && structRowList.ContainsKey(fieldName))
                {
                    // A non-empty Division box is applied to the selected row.
                    structRowList[fieldName].Division = Convert.ToDouble(txtDivision.Text);
                }

                if (string.IsNullOrWhiteSpace(txtDivision.Text) && !txtDivision.Focused)
                {
                    txtDivision.Text = structRowList[fieldName].Division.ToString();
                }

                #endregion
                #region Offset
                // Setting the control raises nUD_Offset_ValueChanged, which finds the same value
                // and changes nothing.
                if (nudOffset.Value != (decimal)structRowList[fieldName].Offset)
                {
                    nudOffset.Value = structRowList[fieldName].Offset;
                }
                #endregion
            }
            // Writes each row's Plot, Division, Offset and Points values into its grid cells.
            for (int index = 0; index < gridView.Rows.Count; index++)
            {
                StructFieldRow actRow = structRowList[(string)gridView.Rows[index].Cells[(int)ColumnTypes.FieldName].Value];
                gridView.Rows[index].Cells[(int)ColumnTypes.Plot].Value = actRow.Plot;                
                gridView.Rows[index].Cells[(int)ColumnTypes.Division].Value = actRow.Division;
                gridView.Rows[index].Cells[(int)ColumnTypes.Offset].Value = actRow.Offset;                
                gridView.Rows[index].Cells[(int)ColumnTypes.Points].Value = actRow.Points;
            }
            #endregion

            gridView.Update();
        }

        private void SetUpFlowLayoutPanel()
        {

        }

        /// <summary>
        /// Stores grid state in settings before the form closes.
        /// </summary>
        private void StructExplorerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveFieldControlSettings();
        }

        /// <summary>
        /// Rebuilds ChoosenFieldList from the row keys, array rows included, and ArrayIndexList
        /// from array fields only. Column widths are stored in grid order for the Settings setter,
        /// and the chooser panel size becomes the splitter distance in Load.
        /// </summary>
        private void SaveFieldControlSettings()
        {
            settings.AutoScaleOn = scalingPlot.AutoScaleOn;
            settings.ArrayIndexList.Clear();
            settings.ChoosenFieldList.Clear();
            settings.SizePanel1 = this.pnlChooseData.Size;
            settings.ColumnSize.Clear();
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                settings.ColumnSize.Add(gridView.Columns[i].Width);
            }
            foreach (string rowKeyString in structRowList.Keys)
            {
                settings.ChoosenFieldList.Add(rowKeyString);
                if (structRowList[rowKeyString].FieldIsArray == true)
                {
                    settings.ArrayIndexList.Add(rowKeyString, structRowList[rowKeyString].ArrayIndex);
                }
            }
            settings.RowList = StructRowList;
        }

        /// <summary>
        /// Removes all curves and plotted points but keeps the rows.
        /// </summary>
        private void btClear_Click(object sender, EventArgs e)
        {
            ClearPlot();
        }

        /// <summary>
        /// Removes every curve and empties every row's lists while keeping the rows; GraphNumber -1
        /// makes Redraw hand out curve numbers from 0 again. startTime restarts, so Time-mode x
        /// begins near 0. Callers pass false when a redraw follows anyway.
        /// </summary>
        private void ClearPlot(bool refresh)
        {
            scalingPlot.PlotControl.ClearCurveList();
            nofGraphs = 0;
            updateCount = 0;

            foreach (string keyRowStructString in structRowList.Keys)
            {
                StructRowList[keyRowStructString].GraphNumber = -1;
                if(StructRowList[keyRowStructString].PlotValueList != null)
                    StructRowList[keyRowStructString].PlotValueList.Clear();
                if (StructRowList[keyRowStructString].PlotTimeList != null)
                    StructRowList[keyRowStructString].PlotTimeList.Clear();
                if (StructRowList[keyRowStructString].PlotXValueList != null)
                    StructRowList[keyRowStructString].PlotXValueList.Clear();                
            }

            startTime = DateTime.Now.ToUniversalTime() - timeBase;
            DataList.Clear();
            diffTime = double.MaxValue;
            if (refresh)
                scalingPlot.Refresh();
        }

        private void ClearPlot()
        {
            ClearPlot(true);
        }

        /// <summary>
        /// Lets an outside caller set the Time-mode reference; ClearPlot overwrites it.
        /// </summary>
        public TimeSpan StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
            }
        }

        /// <summary>
        /// Needs exactly one selected cell; that row's field becomes the x axis and the form
        /// switches to Value mode. The time box turns read-only because the time window is not used
        /// in Value mode.
        /// </summary>
        private void btn_X_Click(object sender, EventArgs e)
        {
            if (gridView.SelectedCells.Count == 1)
            {
                int indexActRow = gridView.SelectedCells[0].RowIndex;
                settings.X_axis = (string)gridView.Rows[indexActRow].Cells[(int)ColumnTypes.FieldName].Value;

                lblXAxis.Text = "X_axis: " + settings.X_axis;

                if (this.settings.X_axis_Plot != XAxisPlot.Value)
                {
                    this.settings.X_axis_Plot = XAxisPlot.Value;
                    this.btnXAxisPlot.Text = XAxisPlot.Value.ToString();
                    this.txtTimeArea.ReadOnly = true;
                }
                scalingPlot.PlotControl.Pane.XAxis.Title.Text = settings.X_axis;
                ClearPlot();
            }
        }

        /// <summary>
        /// Toggles between Time and Value; any mode other than Time becomes Time.
        /// </summary>
        private void btn_X_axis_Plot_Click(object sender, EventArgs e)
        {
            if (this.settings.X_axis_Plot == XAxisPlot.Time)
            {
                SetValueAsXBase();
            }
            else
            {
                SetTimeAsXBase();
            }
            ClearPlot();
            // Same seed points as in Load, added after the clear.
            scalingPlot.PlotControl.SetPoint(0, 1, 0, "", Color.White, SymbolType.None, false, false);
            scalingPlot.PlotControl.SetPoint(0, 0, 0, "", Color.White, SymbolType.None, false, false);
            scalingPlot.Refresh();
        }

        /// <summary>
        /// Value mode takes x from the X_axis field; the TimeArea box is locked.
        /// </summary>
        private void SetValueAsXBase()
        {
            this.settings.X_axis_Plot = XAxisPlot.Value;
            this.btnXAxisPlot.Text = XAxisPlot.Value.ToString();
            this.txtTimeArea.ReadOnly = true;
            scalingPlot.PlotControl.TitleXAxis1 = settings.X_axis;
            lblXAxis.Text = settings.X_axis;
        }

        /// <summary>
        /// Time mode shows and unlocks the TimeArea box and clears the x label.
        /// </summary>
        private void SetTimeAsXBase()
        {
            this.settings.X_axis_Plot = XAxisPlot.Time;
            this.btnXAxisPlot.Text = XAxisPlot.Time.ToString();
            this.txtTimeArea.Text = settings.TimeArea.ToString();
            this.txtTimeArea.ReadOnly = false;
            scalingPlot.PlotControl.TitleXAxis1 = xAxisTimeString;
            lblXAxis.Text = string.Empty;
        }

        private void gridView_SelectionChanged(object sender, EventArgs e)
        {
            if (gridView.Rows.Count < 1)
            {
                return;
            }
            if (structRowList.Count < 1)
            {
                return;
            }
            if (gridView.SelectedCells.Count < 1)
            {
                return;
            }
            int indexActRow = gridView.SelectedCells[0].RowIndex;
            
            // Column 1 is ColumnTypes.FieldName.
            string fieldName = (string)gridView.Rows[indexActRow].Cells[1].Value;

            if (fieldName != null && structRowList.ContainsKey(fieldName))
            {
                // Loads the selected row's Division and Offset into the editors; the Offset change
                // finds an equal value and changes nothing.
                txtDivision.Text = structRowList[fieldName].Division.ToString();
                nudOffset.Value = structRowList[fieldName].Offset;
            }
        }

        /// <summary>
        /// Applies the Division box to the selected row on Enter; a cell must be selected. Text
        /// that does not parse and a value of 0 both become 1: "abc" gives 1.
        /// </summary>
        private void txtDivision_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && gridView.Rows.Count > 0 && structRowList.Count > 0)
            {
                int indexActRow = gridView.SelectedCells[0].RowIndex;

                string fieldName = (string)gridView.Rows[indexActRow].Cells[(int)ColumnTypes.FieldName].Value;

                if (fieldName != null && txtDivision.Text != "" && structRowList.ContainsKey(fieldName))
                {
                    try
                    {
                        structRowList[fieldName].Division = Convert.ToDouble(txtDivision.Text);
                    }
                    catch
                    {
                        structRowList[fieldName].Division = 1;
                    }
                    if (structRowList[fieldName].Division == 0)
                    {
                        structRowList[fieldName].Division = 1;
                    }
                    gridView.Rows[indexActRow].Cells[(int)ColumnTypes.Division].Value = structRowList[fieldName].Division;
                }
                else if(string.IsNullOrWhiteSpace(txtDivision.Text))               
                {
                    // An empty box resets the row's Division to 1.
                    structRowList[fieldName].Division = 1;
                    gridView.Rows[indexActRow].Cells[(int)ColumnTypes.Division].Value = structRowList[fieldName].Division;
                    gridView.Update();
                }

                if (string.IsNullOrWhiteSpace(txtDivision.Text) && !txtDivision.Focused)
                {
                    txtDivision.Text = structRowList[fieldName].Division.ToString();
                }
            }
        }

        /// <summary>
        /// Applies the TimeArea box on Enter. Blank, negative or unparsable text stores -1 and sets
        /// XMin to 0 without clearing. Otherwise the window moves and the plot is cleared: XMax 42
        /// and "5" give XMin 37.
        /// </summary>
        private void txtTimeArea_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Enter)
            {
                scalingPlot.BeginUpdate();
                string strTimeArea = txtTimeArea.Text;
                strTimeArea = strTimeArea.Trim();
                if (!string.IsNullOrWhiteSpace(strTimeArea))
                {
                    try
                    {
                        settings.TimeArea = Convert.ToDouble(strTimeArea);
                    }
                    catch
                    {
                        settings.TimeArea = -1;
                        txtTimeArea.Text = "";
                    }
                }
                // Auto Mode
                if (string.IsNullOrWhiteSpace(strTimeArea) || settings.TimeArea < 0)
                {
                    settings.TimeArea = -1;
                    scalingPlot.AutoScaleMode = AutoScaleMode.None;
                    scalingPlot.XMin = 0;
                    scalingPlot.EndUpdate(true);
                    return;
                }
                scalingPlot.XMin = scalingPlot.XMax - settings.TimeArea;
                scalingPlot.AutoScaleMode = AutoScaleMode.None;
                scalingPlot.EndUpdate(true);
                ClearPlot();
            }
        }

        /// <summary>
        /// Applies the offset to the selected row only when it differs; a cell must be selected.
        /// The value is cast to int, so 2.7 becomes 2.
        /// </summary>
        private void nUD_Offset_ValueChanged(object sender, EventArgs e)
        {
            if (gridView.Rows.Count > 0 && structRowList.Count > 0)
            {
                int indexActRow = gridView.SelectedCells[0].RowIndex;

                string fieldName = (string)gridView.Rows[indexActRow].Cells[(int)ColumnTypes.FieldName].Value;

                if (structRowList[fieldName].Offset != nudOffset.Value)
                {
                    if (fieldName != null && structRowList.ContainsKey(fieldName))
                    {
                        structRowList[fieldName].Offset = (int)nudOffset.Value;
                        gridView.Rows[indexActRow].Cells[(int)ColumnTypes.Offset].Value = structRowList[fieldName].Offset;
                        gridView.Update();
                    }
                    // The row-number label moves to the new offset, or disappears at offset 0.
                    this.MarkUpOffset(fieldName, indexActRow);
                }
            }
        }

        /// <summary>
        /// Removes the field's old label and, for a plotted row with a non-zero offset, adds a new
        /// one. Row 3 with offset 5 gets " 3 " at y 5 on the left edge of the x axis, behind all
        /// curves, on the row colour.
        /// </summary>
        private void MarkUpOffset(string fieldName, int rowIndex)
        {
            if(OffsetMarkupList.ContainsKey(fieldName))
            {
                this.scalingPlot.PlotControl.Pane.GraphObjList.Remove(OffsetMarkupList[fieldName]);
                OffsetMarkupList.Remove(fieldName);
            }

            if(structRowList[fieldName].Plot == true && structRowList[fieldName].Offset != 0)
            {
                TextObj textObj = new TextObj();
                Fill fill = new Fill(structRowList[fieldName].Color);
                textObj = new TextObj(" " + rowIndex.ToString() + " ", scalingPlot.PlotControl.Pane.XAxis.Scale.Min, (double)structRowList[fieldName].Offset);
                textObj.ZOrder = ZOrder.H_BehindAll;
                textObj.FontSpec.Fill = fill;

                this.scalingPlot.PlotControl.Pane.GraphObjList.Add(textObj);

                OffsetMarkupList.Add(fieldName, textObj);
            }
        }

        private void chb_HoldPlot_CheckedChanged(object sender, EventArgs e)
        {
            // Stores the checkbox state in settings.
            settings.HoldPlot = chkHoldPlot.Checked;
        }

        /// <summary>
        /// Set by the data paths, mostly under redrawLock; Redraw rebuilds the grid and clears it.
        /// </summary>
        private bool doUpdateFieldControlListWithNextRedraw = false;

        /// <summary>
        /// Set by MakeICANDataOsci. Time-mode packets then use lastXValue instead of the clock, and
        /// Redraw's grid rebuild condition changes.
        /// </summary>
        private bool boICanData = false;
        /// <summary>
        /// Hides the field chooser and the array index column, moves the X controls left and adds a
        /// Remove button for deleting selected fields.
        /// </summary>
        public void MakeICANDataOsci()
        {
            this.btnChooseData.Visible = false;
            this.gridView.Columns["colTxtArrayIndex"].Visible = false;
            this.btnXValue.Location = new System.Drawing.Point(66, 3);
            this.lblXAxis.Location = new System.Drawing.Point(100, 8);

            Button btnRemove = new Button();
            btnRemove.Location = new System.Drawing.Point(5, 3);
            btnRemove.Size = new System.Drawing.Size(60, 23);
            btnRemove.Text = "Remove";
            btnRemove.Name = "btnRemove";
            btnRemove.UseVisualStyleBackColor = true;
            btnRemove.Visible = true;
            btnRemove.Click += btnRemove_Click;

            this.pnlChooseData.Controls.Add(btnRemove);

            this.boICanData = true;

            Refresh();
        }

        private void tsmiRemove_Click(object sender, EventArgs e)
        {
            // Column 1 is the field name of the current row.
            this.settings.ChoosenFieldList.Remove(colChkPlot.DataGridView.Rows[colChkPlot.DataGridView.CurrentCell.RowIndex].Cells[1].Value.ToString());
            this.UpdateFieldControlList(this.settings.ChoosenFieldList);
        }

        /// <summary>
        /// Removes the field name of every selected cell's row; several cells in one row remove the
        /// name once. Rebuilding with the settings list itself skips the merge, so only rows whose
        /// names were removed are dropped, and array rows stay.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewCell cell in colChkPlot.DataGridView.SelectedCells)
            {
                this.settings.ChoosenFieldList.Remove(colChkPlot.DataGridView[1,cell.RowIndex].Value.ToString());
            }
            this.UpdateFieldControlList(this.settings.ChoosenFieldList);
        }

        protected void DoUpdateUI(object sender, DataEventArgs e)
        {

        }

        /// <summary>
        /// Unsubscribes from settings, so later changes on that object no longer reach this
        /// disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyChanged;


                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


    }



}
