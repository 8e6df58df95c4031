/*
 * Shows a list of objects in a WinForms DataGrid. It builds one DataTable column for each
 * browsable, non-array public property of the item type, or each such public field when the type
 * has no properties, behind a leading hidden dummy column, and copies member values into the rows
 * by reflection. The expected order is: set ListItemType, which creates an instance and arms a
 * rebuild; set Settings; call InitDataGrid to build columns, styles and rows; then fill
 * BindingSource and call EndUpdate whenever values change. EndUpdate writes only the rows
 * currently on screen. For cells marked Min or Max in the settings' ShowTypesList it shows the
 * held extreme from minMaxStorage instead of the raw value. A context menu, whose items the owner
 * shows or hides through the Show* properties, changes a cell's show mode, resets or clears data,
 * and resizes columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;

namespace SmartFrame.App.Controls.Grid
{
    public class DataGridControl2 : DataGrid
    {
        #region Constants

        /// <summary>
        /// Name of the first DataTable column, which SetColumns creates once and keeps. EndUpdate's
        /// column loops start at index 1 to skip it, and the width commands leave any column style
        /// whose header text equals this name untouched.
        /// </summary>
        public const string HiddenDummyColumnId = "HiddenDummy";

        #endregion

        #region Events

        /// <summary>
        /// Raised from CurrentCellChanged with the new current cell's column and row, so it fires
        /// on keyboard and programmatic moves as well as clicks.
        /// </summary>
        public event DataGridViewCellEventHandler CellClick;
        public event DataGridViewCellEventHandler CellDoubleClick;
        /// <summary>
        /// Raised by the reset menu item only when there is no BindingSource list, so the owner can
        /// reset values itself; the arguments are always column 0, row 0.
        /// </summary>
        public event DataGridViewCellValueEventHandler TSMIResetValueClick;

        #endregion

        #region Data

        /// <summary>
        /// Instance of ListItemType built with Activator.CreateInstance, used only to read its
        /// type's public properties and fields.
        /// </summary>
        private object tmpData;
        private Type listItemType;
        /// <summary>
        /// Public properties of the item type. When empty, fieldInfos is used instead, and
        /// SetColumns and EndUpdate both switch on propInfos.Length.
        /// </summary>
        private PropertyInfo[] propInfos;
        private FieldInfo[] fieldInfos;
        private DataGridControlSettings settings;
        protected DataTable dataTable = new DataTable();
        /// <summary>
        /// List behind BindingSource. The ListItemType setter replaces it with a new empty list
        /// whenever it rebuilds, and Dispose clears it.
        /// </summary>
        protected List<object> eg;
        /// <summary>
        /// Shared scratch key reused by EndUpdate and ShowTypes_Click; its fields are overwritten
        /// before each use.
        /// </summary>
        CellID cellID;
        /// <summary>
        /// Buffer for one row's values: filled from a row's ItemArray, changed, then written back
        /// as a whole.
        /// </summary>
        protected object[] currentRowData;
        /// <summary>
        /// Positions in propInfos or fieldInfos of members that got no column (not browsable, or
        /// array typed); EndUpdate checks it to keep members aligned with columns.
        /// </summary>
        private List<int> notUsedPropInfo = new List<int>();
        /// <summary>
        /// Held minimum or maximum per cell key for cells whose show type is Min or Max. It is
        /// seeded on first sight or from the menu, and cleared by the reset menu item.
        /// </summary>
        private Dictionary<CellID, object> minMaxStorage = new Dictionary<CellID, object>();

        /// <summary>
        /// Set when the item type changes; InitDataGrid does nothing unless it is set, and clears
        /// it afterwards.
        /// </summary>
        private bool doReinit;

        #endregion

        #region Ctor

        /// <summary>
        /// InitializeComponent must run first because it creates the menu items set up below. The
        /// Clear, Show and Reset items start hidden, while the two column sizing items keep their
        /// default visibility. The Show submenu is filled once here from the ShowTypes values.
        /// </summary>
        public DataGridControl2()
        {
            InitializeComponent();

            CaptionVisible = false;

            showTSMI.Text = Resources.showTSMI;
            showTSMI.DropDownOpening += new EventHandler(showTSMI_DropDownOpening);
            showTSMI.Visible = false;

            resetValuesTSMI.Text = Resources.resetValuesTSMI;
            resetValuesTSMI.Click += new EventHandler(resetValuesToolStripMenuItem_Click);
            resetValuesTSMI.Visible = false;

            clearDataTSMI.Text = Resources.clearDataTSMI;
            clearDataTSMI.Click += new EventHandler(clearDataTSMI_Click);
            clearDataTSMI.Visible = false;

            autoAlignColumnsTSMI.Text = Resources.stringAutoAlign;
            autoAlignColumnsTSMI.Click += new EventHandler(autoAlignColumnsTSMI_Click);

            autoResetColumnsTSMI.Text = Resources.stringResetColumnSize;
            autoResetColumnsTSMI.Click += new EventHandler(autoResetColumnsTSMI_Click);

            CurrentCellChanged += new EventHandler(DataGridControl2_CurrentCellChanged);
            MouseDown += new MouseEventHandler(DataGridControl2_MouseDown);
            DoubleClick += new EventHandler(DataGridControl2_DoubleClick);

            CreateShowContextMenu();

            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        #endregion


        private void DataGridControl2_DoubleClick(object sender, EventArgs e)
        {
            if (CellDoubleClick != null)
                CellDoubleClick(sender, new DataGridViewCellEventArgs(CurrentCell.ColumnNumber, CurrentCell.RowNumber));
        }

        /// <summary>
        /// Gives each non-dummy column style an equal share of the client width; for example, a 600
        /// pixel client with three such columns sets each to 200. The count falls back to 1 so an
        /// empty style list cannot divide by zero.
        /// </summary>
        void autoResetColumnsTSMI_Click(object sender, EventArgs e)
        {
            int cnt = 0;
            foreach (DataGridColumnStyle col in settings.TableStyle.GridColumnStyles)
                if (col.HeaderText != HiddenDummyColumnId) cnt++;

            if (cnt == 0) cnt = 1;

            int width = this.ClientRectangle.Width / cnt;

            foreach (DataGridColumnStyle col in settings.TableStyle.GridColumnStyles)
                if (col.HeaderText != HiddenDummyColumnId && col.Width != width) col.Width = width;
        }

        #region Columns Alignment

        void autoAlignColumnsTSMI_Click(object sender, EventArgs e)
        {
            AlignColumns();
        }

        /// <summary>
        /// Scales each non-dummy column by the ratio of client width to their summed width, so
        /// proportions are kept: widths 100 and 300 in an 800 pixel client give factor 2 and widths
        /// 200 and 600. Totals under 100 return unchanged, which also avoids dividing by zero.
        /// Convert.ToInt32 rounds each result, so the new sum can differ slightly from the client
        /// width.
        /// </summary>
        public void AlignColumns()
        {
            double width = 0;
            foreach (DataGridColumnStyle col in settings.TableStyle.GridColumnStyles)
                if (col.HeaderText != HiddenDummyColumnId) width += col.Width;
            if (width < 100) return;
            width = (double) this.ClientRectangle.Width / width;

            foreach (DataGridColumnStyle col in settings.TableStyle.GridColumnStyles)
                if (col.HeaderText != HiddenDummyColumnId) col.Width = Convert.ToInt32(col.Width * width);
        }
        #endregion


        /// <summary>
        /// Null is ignored. A rebuild happens when the type differs from the current one or no list
        /// exists yet; on the first assignment the value is copied before the comparison, so only a
        /// null list can trigger the rebuild then. The type needs a public parameterless
        /// constructor for Activator.CreateInstance.
        /// </summary>
        public Type ListItemType
        {
            get { return listItemType; }
            set
            {
                if (value == null)
                    return;
                if (listItemType == null)
                    listItemType = value;

                if (!listItemType.Equals(value) || eg == null)
                {
                    listItemType = value;
                    tmpData = Activator.CreateInstance(listItemType);
                    propInfos = tmpData.GetType().GetProperties();

                    // Public fields are read only when the type exposes no public properties.
                    if (propInfos.Length == 0)
                    {
                        fieldInfos = tmpData.GetType().GetFields();

                        // When the base type is not object, each base type field removes the entry
                        // with the same name nearest the end of the field list, and all base type
                        // fields are then put at the front, so the base's fields come first in
                        // column order.
                        if (tmpData.GetType().BaseType != null && tmpData.GetType().BaseType != typeof (object))
                        {
                            List<FieldInfo> alist = new List<FieldInfo>(fieldInfos);
                            FieldInfo[] baseFields = tmpData.GetType().BaseType.GetFields();
                            List<FieldInfo> blist = new List<FieldInfo>(baseFields);

                            foreach (FieldInfo bfinfo in blist)
                            {
                                for (int i = alist.Count - 1; i >= 0; i--)
                                {
                                    if (alist[i].Name == bfinfo.Name)
                                    {
                                        alist.RemoveAt(i);
                                        break;
                                    }
                                }
                            }
                            alist.InsertRange(0, blist);
                            fieldInfos = alist.ToArray();
                        }
                    }

                    // Replaces any list assigned through BindingSource, so that list must be set
                    // after the type.
                    eg = new List<object>();

                    doReinit = true;
                }
            }
        }
        /// <summary>
        /// Lets the owner force or cancel the rebuild done by the next InitDataGrid call.
        /// </summary>
        public bool DoReinit
        {
            set { doReinit = value; }
        }

        /// <summary>
        /// List read by EndUpdate. Its items are read through the member info gathered for
        /// ListItemType, so they should be instances of that type.
        /// </summary>
        public List<object> BindingSource
        {
            get { return eg; }
            set { eg = value; }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old settings object to the new one, so
        /// only one handler stays attached. Fonts not in points are replaced by fonts of the same
        /// family and numeric size in points; for example, a 12 pixel font becomes 12 points. A
        /// missing header font defaults to Courier New 9 point, and TableStyle must be non-null.
        /// </summary>
        public DataGridControlSettings Settings
        {
            get { return settings; }
            set
            {
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyValueChanged;
                settings = value;
                if (settings != null)
                {
                    SFDataGridTableStyle tableStyle = settings.TableStyle;

                    if (tableStyle.Font != null && tableStyle.Font.Unit != GraphicsUnit.Point)
                        tableStyle.Font = new Font(settings.TableStyle.Font.FontFamily, settings.TableStyle.Font.Size, GraphicsUnit.Point);

                    if (tableStyle.HeaderFont == null)
                        tableStyle.HeaderFont = new Font("Courier New", 9,
                                                         FontStyle.Regular, GraphicsUnit.Point);
                    if (tableStyle.HeaderFont.Unit != GraphicsUnit.Point)
                        tableStyle.HeaderFont = new Font(tableStyle.HeaderFont.FontFamily, tableStyle.HeaderFont.Size,
                                                         GraphicsUnit.Point);


                    
                    settings.PropertyChanged += settings_PropertyValueChanged;
                }
            }
        }

        /// <summary>
        /// Reacts only to RowCount. A negative RowCount means rows follow the BindingSource count;
        /// otherwise the fixed count is used. For example, RowCount -1 with 5 items gives 5 blank
        /// rows. Counts of zero or less leave the table as it is, and InitRows discards existing
        /// row values.
        /// </summary>
        void settings_PropertyValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RowCount")
            {
                int rowCount = -1;
                if ((settings == null) || (settings.RowCount < 0))
                    rowCount = eg != null ? eg.Count : -1;
                else

                    rowCount = settings != null ? settings.RowCount : -1;
                if (rowCount > 0)
                    InitRows(rowCount);
            }
        }


        #region DataGrid
        /// <summary>
        /// Returns the mapping name of the column style at that position in the first table style,
        /// or null when there is no style or the index is out of range.
        /// </summary>
        public string GetColumnName(int index)
        {
            if ((TableStyles.Count == 0) || (index < 0) || (index >= TableStyles[0].GridColumnStyles.Count))
                return null;

            return TableStyles[0].GridColumnStyles[index].MappingName;
        }
        #endregion

        #region context menu staff

        private void clearDataTSMI_Click(object sender, EventArgs e)
        {
            ClearDataTable(false);
        }

        /// <summary>
        /// With clearOnlyTable false, the BindingSource list is emptied too. The table is then
        /// refilled with RowCount blank rows when the count is fixed, so a fixed-size grid keeps
        /// its size. Exceptions, such as a null settings object after the table was cleared, are
        /// swallowed and leave the table as far as it got.
        /// </summary>
        public void ClearDataTable(bool clearOnlyTable)
        {
            // full cleaning
            if (!clearOnlyTable)
                if (BindingSource != null)
                    BindingSource.Clear();

            // clearing only table
            try
            {
                dataTable.Clear();

                if (settings.RowCount != -1)
                    for (int i = 0; i < settings.RowCount; i++)
                    {
                        DataRow row = dataTable.NewRow();
                        dataTable.Rows.Add(row);
                    }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing; all the work happens in EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
            EndUpdate(eg);
        }

        /// <summary>
        /// source is either a flat list of ListItemType objects, read through reflection, or a list
        /// of rows of values indexed like the table's columns. Without settings or a table style
        /// the method only repaints. Any exception ends the update silently.
        /// </summary>
        protected void EndUpdate(object source)
        {
            try
            {
                List<List<object>> nsource = null;
                List<object> grsource = null;
                string smTypeText = "";

                if (settings == null || settings.TableStyle == null)
                {
                    Update();
                    return;
                }

                //start grid updating
                int numElems = 0;
                if (source is List<List<object>>)
                {
                    nsource = source as List<List<object>>;
                    // Row count for nested lists. With a negative RowCount the table is rebuilt to
                    // match the source; with a fixed RowCount a mismatch clears the table back to
                    // RowCount blank rows and empties BindingSource.
                    if (nsource.Count != dataTable.Rows.Count)
                    {
                        if (settings.RowCount < 0)
                        {
                            //if row count is "dymanic"
                            numElems = nsource.Count;
                            if (numElems != dataTable.Rows.Count)
                                InitRows(numElems);
                        }
                        else
                        {
                            numElems = Settings.RowCount;
                            // table contains "dynamic" count of rows
                            if ((dataTable.Rows.Count != settings.RowCount) && (nsource.Count != dataTable.Rows.Count))
                                ClearDataTable(false);
                        }
                    }
                }
                else
                {
                    grsource = source as List<object>;
                    // Flat lists resize the table only when RowCount is negative, so a fixed row
                    // count is never changed here. A source that is not a List<object> leaves
                    // grsource null, and the resulting exception ends the update.
                    if ((0 > settings.RowCount) && (grsource.Count != dataTable.Rows.Count))
                    {
                        numElems = Settings.RowCount < 0 ? grsource.Count : Settings.RowCount;

                        if (numElems != dataTable.Rows.Count)
                            InitRows(numElems);
                    }
                }

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Only rows from start_row up to, but not including, end_row are written.
                    // start_row is the row hit at the point (PreferredRowHeight + 10,
                    // RowHeaderWidth + 10) minus one; for example, a hit on row 10 with 20 visible
                    // rows updates rows 9 to 28. Off-screen rows keep their old values until an
                    // update runs while they are visible.
                    int start_row = this.HitTest(PreferredRowHeight + 10, this.RowHeaderWidth + 10).Row - 1;
                    int end_row = start_row + this.VisibleRowCount;

                    if (i < start_row)
                        continue;
                    if (i >= end_row)
                        break;


                    bool toChange = false;
                    int nIndex = -1;
                    try
                    {
                        currentRowData = dataTable.Rows[i].ItemArray;
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                        continue;
                    }

                    // Rows past the end of a flat source are left as they are, while rows past the
                    // end of a nested source are deleted.
                    if (grsource != null && grsource.Count <= i)
                        continue;

                    if (nsource != null && nsource.Count <= i)
                    {
                        dataTable.Rows[i].Delete();
                        continue;
                    }

                    // Starts at 1 to skip the hidden dummy column.
                    for (int j = 1; j < dataTable.Columns.Count; j++)
                    {
                        if (source is List<List<object>>)
                        {
                            if (nsource == null)
                                nsource = source as List<List<object>>;
                            // Nested values are matched by column index, so element 0 of each
                            // inner list is never shown. An inner list shorter than the table ends
                            // the whole update, and later rows are not written.
                            if (nsource[i].Count <= j)
                                return;
                            if (!currentRowData[j].Equals(nsource[i][j]))
                            {
                                currentRowData[j] = nsource[i][j];
                                toChange = true;
                            }
                        }
                        else
                        {
                            if (grsource == null)
                                grsource = source as List<object>;

                            // nIndex walks the member list in step with the column index j. A
                            // member that got no column (listed in notUsedPropInfo, or array
                            // typed) is skipped by undoing the j increment, so the same column is
                            // tried with the next member. With members A, B[] and C, the columns
                            // are dummy, A and C, and column 2 ends up paired with C at nIndex 2.
                            nIndex++;

                            bool nSrcPropIsArray;
                            if (propInfos.Length != 0)
                                nSrcPropIsArray = propInfos[nIndex].PropertyType.IsArray;
                            else
                                nSrcPropIsArray = fieldInfos[nIndex].FieldType.IsArray;


                            if (notUsedPropInfo.Contains(nIndex) || nSrcPropIsArray)
                            {
                                j--;
                                continue;
                            }
                            // If reading the member throws, this column is not checked for a
                            // change and the loop moves on to the next column and member.
                            try
                            {
                                object tempObject = grsource[i];
                                if (propInfos.Length != 0)
                                    currentRowData[j] = propInfos[nIndex].GetValue(tempObject, null);
                                else
                                    currentRowData[j] = fieldInfos[nIndex].GetValue(tempObject);
                            }
                            catch
                            {
                                continue;
                            }

                            // The cell key takes its column name from entry j - 1 of the table
                            // style's column list, one behind the DataTable index; a shorter list
                            // ends the whole update.
                            if (settings.TableStyle.Columns.Count <= j - 1)
                                return;
                            cellID.ColumnName = settings.TableStyle.Columns[j - 1].MappingName;
                            cellID.RowIndex = i;

                            // A null member value is never compared with the row or shown as Min
                            // or Max.
                            if (currentRowData[j] == null)
                                continue;

                            if ((dataTable.Rows[i].ItemArray[j] == null && currentRowData[j] != null) ||
                                (!currentRowData[j].Equals(dataTable.Rows[i].ItemArray[j])))
                            {

                                // Entered when no earlier column of this row has changed yet, or
                                // when the cell has a show mode. Once toChange is true, plain
                                // cells need nothing more, because the whole buffer is written
                                // back anyway.
                                if (!toChange || settings.ShowTypesList.ContainsKey(cellID))
                                {
                                    toChange = true;
                                    try
                                    {
                                        // Treats a stored number and an enum as equal when the
                                        // number, used as a position in Enum.GetValues, picks that
                                        // enum value. For an enum with values Off and On, a stored
                                        // 1 and a new On give no change. Conversion failures, such
                                        // as an empty cell, are ignored and keep toChange true.
                                        if (currentRowData[j].GetType().IsEnum)
                                        {
                                            Array values = Enum.GetValues(currentRowData[j].GetType());
                                            if (values.GetValue(Convert.ToInt32(dataTable.Rows[i].ItemArray[j]))
                                                .Equals(currentRowData[j]))
                                                toChange = false;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // Min and Max tracking applies only to non-string IComparable
                                    // values in cells listed in ShowTypesList. The first value
                                    // seen seeds the storage. A value whose runtime type differs
                                    // from the stored one replaces it and compares as equal, so it
                                    // is shown as is.
                                    if (toChange && settings.ShowTypesList.Count > 0 && !(currentRowData[j] is String) &&
                                        currentRowData[j] is IComparable && settings.ShowTypesList.ContainsKey(cellID))
                                    {

                                        if (!minMaxStorage.ContainsKey(cellID))
                                            minMaxStorage.Add(cellID, currentRowData[j]);

                                        IComparable cmpSource = currentRowData[j] as IComparable;
                                        IComparable cmpSTorage = (IComparable) minMaxStorage[cellID];

                                        int cmpResult = 0;
                                        bool testResult = false;

                                        if (cmpSource.GetType() == cmpSTorage.GetType())
                                            cmpResult = cmpSource.CompareTo(cmpSTorage);
                                        else
                                        {
                                            minMaxStorage[cellID] = currentRowData[j];
                                            cmpResult = 0;
                                        }

                                        // Only Min and Max set the prefix and can replace the
                                        // stored value; for any other listed show type the stored
                                        // value is shown unchanged.
                                        switch (settings.ShowTypesList[cellID])
                                        {
                                            case ShowTypes.Min:
                                                smTypeText = "Min: ";
                                                if (cmpResult < 0)
                                                    testResult = true;
                                                break;
                                            case ShowTypes.Max:
                                                smTypeText = "Max: ";
                                                if (cmpResult > 0)
                                                    testResult = true;
                                                break;
                                        }

                                        // For Max with 5 stored: a reading of 7 stores 7 and shows
                                        // 7, while a reading of 3 still shows 5. The "Max: " prefix
                                        // is added only where the column can hold text.
                                        if (testResult)
                                            minMaxStorage[cellID] = currentRowData[j];
                                        else
                                            currentRowData[j] = minMaxStorage[cellID];

                                        if (CanHoldText(j))
                                            currentRowData[j] = smTypeText + currentRowData[j].ToString();
                                    }
                                }
                            }
                        }
                    }

                    // Writes the buffer back only when something changed, and invalidates the grid
                    // to repaint. A failed write, such as a value the column's type cannot take,
                    // clears both the table and the BindingSource.
                    if (dataTable.Rows[i] == null || toChange)
                    {
                        try
                        {
                            dataTable.Rows[i].ItemArray = currentRowData;
                            Invalidate();
                        }
                        catch
                        {
                            ClearDataTable(false);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion
        #region Init DataGridControl

        /// <summary>
        /// Rebuilds only after a type change or DoReinit true. Columns come first; then, when
        /// settings exist, styles are set and rows are created: RowCount of them when it is zero or
        /// more, otherwise one per BindingSource item. The flag is cleared even without settings,
        /// and in that case no styles or rows are set up.
        /// </summary>
        public void InitDataGrid()
        {
            if (!doReinit)
                return;

            SetColumns();
            
            if (settings != null)
            {
                SetColumnStyle();

                int numRows = -1;
                numRows = (Settings != null && Settings.RowCount >= 0) ? (( settings != null ) ? settings.RowCount : -1) : eg.Count;

                InitRows(numRows);
            }
            doReinit = false;
        }
        /// <summary>
        /// Detaches the grid from the table and enters init mode while columns change. The dummy
        /// column is created once and every other column removed. Then one column is added per
        /// browsable, non-array property, with its display name as caption and its type as
        /// DataType, or per such field when there are no properties. index counts every member, so
        /// notUsedPropInfo holds positions valid for propInfos or fieldInfos.
        /// </summary>
        private void SetColumns()
        {
            if (dataTable.Columns.Count > 0 && dataTable.Rows.Count > 0)
                CurrentCell = new DataGridCell(0, 0);

            notUsedPropInfo.Clear();

            int index = 0;
            BeginInit();
            DataSource = null;
            if (dataTable.Columns.Count == 0)
            {
                DataColumn dCol = new DataColumn();
                dCol.ColumnName = HiddenDummyColumnId;
                dataTable.Columns.Add(dCol);
            }
            else
            {
                while (dataTable.Columns.Count > 1)
                    dataTable.Columns.RemoveAt(dataTable.Columns.Count - 1);
            }

            // Exceptions are swallowed and the columns added so far are kept; with no item type
            // set the loop throws at once and only the dummy column remains.
            try
            {
                foreach (PropertyInfo pinfo in propInfos)
                {
                    string displayName = PropertyUtil.GetDisplayName(pinfo);
                    bool isBrowsable = PropertyUtil.GetBrowsableState(pinfo);

                    if (isBrowsable && !pinfo.PropertyType.IsArray)
                    {
                        DataColumn col = new DataColumn();

                        col.Caption = displayName;
                        col.ColumnName = pinfo.Name;

                        col.ReadOnly = false;
                        col.Unique = false;

                        col.DataType = pinfo.PropertyType;

                        dataTable.Columns.Add(col);
                    }
                    else
                        notUsedPropInfo.Add(index);
                    index++;
                }
                if (propInfos.Length == 0)
                {
                    foreach (FieldInfo finfo in fieldInfos)
                    {
                        bool isBrawsable = PropertyUtil.GetBrowsableState(finfo);

                        if (isBrawsable && !finfo.FieldType.IsArray)
                        {
                            DataColumn col = new DataColumn();

                            col.Caption = finfo.Name;
                            col.ColumnName = finfo.Name;

                            col.ReadOnly = false;
                            col.Unique = false;

                            col.DataType = finfo.FieldType;

                            dataTable.Columns.Add(col);
                        }
                        else
                            notUsedPropInfo.Add(index);
                        index++;
                    }
                }
            }
            catch
            {
            }

            DataSource = dataTable;

            EndInit();

            if (dataTable.Columns.Count > 0 && dataTable.Rows.Count > 0)
                CurrentCell = new DataGridCell(0, 0);
        }
        /// <summary>
        /// Installs settings.TableStyle as the grid's only table style and rebuilds its column
        /// styles, ensuring a style mapped to each DataTable column, dummy included. The style's
        /// font wins over the grid's; without one, the grid's font is stored into the style.
        /// </summary>
        protected void SetColumnStyle()
        {
            TableStyles.Clear();
            settings.TableStyle.GridColumnStyles.Clear();
            TableStyles.Add(settings.TableStyle);

            foreach (DataColumn col in dataTable.Columns)
            {
                bool found = false;
                foreach (DataGridColumnStyle column in settings.TableStyle.GridColumnStyles)
                {
                    if (col.ColumnName == column.MappingName)
                    {
                        column.HeaderText = col.Caption;
                        found = true;
                        break;
                    }
                }

                if (!found)
                    settings.TableStyle.EnsureColumnStyle(col.ColumnName, col.ColumnName);
            }

            settings.TableStyle.SetupColumnSettings();

            if (settings.TableStyle.Font != null)
                Font = settings.TableStyle.Font;
            else
                settings.TableStyle.Font = Font;
        }

        /// <summary>
        /// Replaces every row with counts blank rows, discarding their values, and sizes the row
        /// buffer to the current column count. Zero or a negative count leaves the table empty.
        /// Exceptions are swallowed.
        /// </summary>
        protected void InitRows(int counts)
        {
            try
            {
                currentRowData = new object[dataTable.Columns.Count];
                
                dataTable.Rows.Clear();
                for (int i = 0; i < counts; i++)
                {
                    DataRow row = dataTable.NewRow();
                    if (row != null)
                        dataTable.Rows.Add(row);
                }
            }
            catch
            {
            }
        }

        #endregion Init

        #region context menu

        /// <summary>
        /// Container that owns GridContextMenu and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        public ContextMenuStrip GridContextMenu;
        protected ToolStripMenuItem clearDataTSMI;
        protected ToolStripMenuItem showTSMI;
        protected ToolStripMenuItem resetValuesTSMI;

        /// <summary>
        /// Unhooks ShowTypes_Click from each Show submenu item before removing it, so rebuilding
        /// the submenu or disposing leaves no handler attached.
        /// </summary>
        private void DisposeContextMenu()
        {
            foreach (ToolStripDropDownItem tsi in showTSMI.DropDownItems)
            {
                var tsmi = tsi as ToolStripMenuItem;
                if (tsmi != null)
                    tsmi.Click -= ShowTypes_Click;
            }
            showTSMI.DropDownItems.Clear();

        }

        /// <summary>
        /// Adds one item per ShowTypes value, with its localized name and the value in Tag;
        /// ShowTypes_Click and showTSMI_DropDownOpening read the mode back from Tag.
        /// </summary>
        private void CreateShowContextMenu()
        {
            DisposeContextMenu();

            foreach (ShowTypes enSwType in Enum.GetValues(typeof(ShowTypes)))
            {
                string enName = LocalizationUtil.GetLocalizedString(enSwType);

                ToolStripMenuItem newTSMI = new ToolStripMenuItem(enName);
                newTSMI.Tag = enSwType;
                newTSMI.Click += ShowTypes_Click;
                showTSMI.DropDownItems.Add(newTSMI);
            }
        }

        /// <summary>
        /// Sets the show mode of the current cell. For Min or Max, the cell's present value seeds
        /// the stored extreme and, in a text column, gets the prefix written straight into the row,
        /// which AcceptChanges then commits. Current removes the cell's entry; other modes are
        /// stored unless the column is named Name. EndUpdate then refreshes the visible rows.
        /// </summary>
        void ShowTypes_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem))
                return;

            ToolStripMenuItem tsmi = (ToolStripMenuItem) sender;
            if (!(tsmi.Tag is ShowTypes))
                return;

            ShowTypes enSwType = (ShowTypes) tsmi.Tag;
            bool _updMinMax = false;
            string smTypeText = "";

            switch (enSwType)
            {
                case ShowTypes.Min:
                    smTypeText = "Min: ";
                    _updMinMax = true;
                    break;
                case ShowTypes.Max:
                    smTypeText = "Max: ";
                    _updMinMax = true;
                    break;
            }

            if (_updMinMax)
            {
                currentRowData = dataTable.Rows[CurrentCell.RowNumber].ItemArray;
                cellID.ColumnName = dataTable.Columns[CurrentCell.ColumnNumber].ColumnName;
                cellID.RowIndex = CurrentCell.RowNumber;
                minMaxStorage[cellID] = currentRowData[CurrentCell.ColumnNumber];

                if (CanHoldText(CurrentCell.ColumnNumber))
                    currentRowData[CurrentCell.ColumnNumber] = smTypeText + currentRowData[CurrentCell.ColumnNumber];
                dataTable.Rows[CurrentCell.RowNumber].ItemArray = currentRowData;
                dataTable.AcceptChanges();
            }

            cellID.ColumnName = dataTable.Columns[CurrentCell.ColumnNumber].ColumnName;
            cellID.RowIndex = CurrentCell.RowNumber;

            if (enSwType == ShowTypes.Current)
            {
                if (settings.ShowTypesList.ContainsKey(cellID))
                    settings.ShowTypesList.Remove(cellID);
            }
            else
            {

                if (cellID.ColumnName != "Name")
                {
                    if (settings.ShowTypesList.ContainsKey(cellID))
                        settings.ShowTypesList[cellID] = enSwType;
                    else
                        settings.ShowTypesList.Add(cellID, enSwType);

                    // Stores the buffer's value, which for Min or Max already carries the prefix
                    // in text columns; EndUpdate reseeds the storage when the next value has a
                    // different type.
                    minMaxStorage[cellID] = currentRowData[CurrentCell.ColumnNumber];
                }
            }

            EndUpdate();
        }

        /// <summary>
        /// Only string or object columns can take the "Min: " or "Max: " prefix; a prefixed string
        /// would not convert into a typed column when the row is written.
        /// </summary>
        private bool CanHoldText(int column)
        {
            Type t = dataTable.Columns[column].DataType;
            return t == typeof(string) || t == typeof(object);
        }

        /// <summary>
        /// These properties only toggle whether a menu item is visible; its Click handler stays
        /// attached.
        /// </summary>
        public bool ShowAutoAlignColumnsInContextMenu
        {
            get { return autoAlignColumnsTSMI.Visible; }
            set { autoAlignColumnsTSMI.Visible = value; }
        }
        protected ToolStripMenuItem autoAlignColumnsTSMI;

        public bool ShowAutoResetColumnsInContextMenu
        {
            get { return autoResetColumnsTSMI.Visible; }
            set { autoResetColumnsTSMI.Visible = value; }
        }
        protected ToolStripMenuItem autoResetColumnsTSMI;

        public bool ShowClearDataInContextMenu
        {
            get { return clearDataTSMI.Visible; }
            set { clearDataTSMI.Visible = value; }
        }

        public bool ShowShowItemInContextMenu
        {
            get { return showTSMI.Visible; }
            set { showTSMI.Visible = value; }
        }

        public bool ShowResetValuesItemInContextMenu
        {
            get { return resetValuesTSMI.Visible; }
            set { resetValuesTSMI.Visible = value; }
        }


        /// <summary>
        /// Checks the submenu item that matches the current cell's mode, or Current when the cell
        /// has none. It uses its own key so the shared cellID is left alone.
        /// </summary>
        void showTSMI_DropDownOpening(object sender, EventArgs e)
        {
            CellID _cellID = default(CellID);
            _cellID.ColumnName = dataTable.Columns[CurrentCell.ColumnNumber].ColumnName;
            _cellID.RowIndex = CurrentCell.RowNumber;

            ShowTypes enSwType = ShowTypes.Current;
            if (settings.ShowTypesList.ContainsKey(_cellID))
                enSwType = settings.ShowTypesList[_cellID];

            foreach (ToolStripMenuItem tsmi in showTSMI.DropDownItems)
            {
                tsmi.Checked = (tsmi.Tag is ShowTypes) && ((ShowTypes)tsmi.Tag == enSwType);
            }
        }

        /// <summary>
        /// Without a BindingSource list, the owner is asked to reset through TSMIResetValueClick.
        /// Otherwise each item's property named Value is set to a boxed int 0. A value that cannot
        /// be assigned throws, which ends the loop and skips clearing the stored extremes. The grid
        /// itself is not refreshed here.
        /// </summary>
        private void resetValuesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (eg == null)
                {
                    if (TSMIResetValueClick != null)
                        TSMIResetValueClick(sender, new DataGridViewCellValueEventArgs(0, 0));
                    return;
                }

                for (int i = 0; i < eg.Count; i++)
                {
                    object item = eg[i];
                    foreach (PropertyInfo property in item.GetType().GetProperties())
                    {
                        if ("Value" == property.Name)
                        {
                            property.SetValue(item, 0, null);
                            break;
                        }
                    }
                }
                minMaxStorage.Clear();
            }
            catch
            {
            }
        }


        /// <summary>
        /// A right click moves the current cell to the clicked cell so the context menu acts on it;
        /// DataGridCell takes the row first, then the column.
        /// </summary>
        void DataGridControl2_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                HitTestInfo hti = HitTest(e.X, e.Y);
                if (hti.Type == HitTestType.Cell)
                    CurrentCell = new DataGridCell(hti.Row, hti.Column);
            }
        }
        /// <summary>
        /// Casts the current column's style to DataGridTextBoxColumn to enable or disable its edit
        /// box from the table style's ReadOnly flag, then raises CellClick.
        /// </summary>
        void DataGridControl2_CurrentCellChanged(object sender, EventArgs e)
        {
            if (settings == null)
                return;

            ((DataGridTextBoxColumn)TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber]).TextBox.Enabled =
                !settings.TableStyle.ReadOnly;

            if (CellClick != null)
                CellClick(sender, new DataGridViewCellEventArgs(CurrentCell.ColumnNumber, CurrentCell.RowNumber));
        }


        #endregion

        #region IDisposable
        /// <summary>
        /// Detaches every handler hooked in the constructor and the Settings setter. It also
        /// empties the BindingSource list, which the owner may share, and disposes the container
        /// holding the context menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyValueChanged;

                DisposeContextMenu();

                if (showTSMI != null) showTSMI.DropDownOpening -= showTSMI_DropDownOpening;
                if (resetValuesTSMI != null) resetValuesTSMI.Click -= resetValuesToolStripMenuItem_Click;
                if (clearDataTSMI != null) clearDataTSMI.Click -= clearDataTSMI_Click;
                if (autoAlignColumnsTSMI != null) autoAlignColumnsTSMI.Click -= autoAlignColumnsTSMI_Click;
                if (autoResetColumnsTSMI != null) autoResetColumnsTSMI.Click -= autoResetColumnsTSMI_Click;

                CurrentCellChanged -= DataGridControl2_CurrentCellChanged;
                MouseDown -= DataGridControl2_MouseDown;
                DoubleClick -= DataGridControl2_DoubleClick;

                if (eg != null)
                    eg.Clear();

                if (components != null)
                    components.Dispose();

            }
            base.Dispose(disposing);
        }



        #endregion

        #region Component Designer generated code
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        private void InitializeComponent()
        {
            components = new Container();
            GridContextMenu = new ContextMenuStrip(components);
            clearDataTSMI = new ToolStripMenuItem();
            showTSMI = new ToolStripMenuItem();
            resetValuesTSMI = new ToolStripMenuItem();
            autoAlignColumnsTSMI = new ToolStripMenuItem();
            autoResetColumnsTSMI = new ToolStripMenuItem();
            GridContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            SuspendLayout();
            // 
            // gridContextMenu
            // 
            GridContextMenu.Items.AddRange(new ToolStripItem[] { clearDataTSMI, showTSMI, resetValuesTSMI, autoAlignColumnsTSMI, autoResetColumnsTSMI });
            GridContextMenu.Name = "gridContextMenu";
            GridContextMenu.ShowImageMargin = false;
            GridContextMenu.Size = new Size(154, 92);
            // 
            // clearDataTSMI
            // 
            clearDataTSMI.Name = "clearDataTSMI";
            clearDataTSMI.Size = new Size(153, 22);
            clearDataTSMI.Text = "Clear Grid";
            // 
            // showTSMI
            // 
            showTSMI.Name = "showTSMI";
            showTSMI.Size = new Size(153, 22);
            showTSMI.Text = "Show";
            // 
            // resetValuesTSMI
            // 
            resetValuesTSMI.Name = "resetValuesTSMI";
            resetValuesTSMI.Size = new Size(153, 22);
            resetValuesTSMI.Text = "Reset Values";
            //
            // auto align columns
            //
            autoAlignColumnsTSMI.Name = "autoAlignColumnsTSMI";
            autoAlignColumnsTSMI.Size = new Size(153, 22);
            autoAlignColumnsTSMI.Text = "Auto align columns";

            autoResetColumnsTSMI.Name = "autoResetColumnsTSMI";
            autoResetColumnsTSMI.Size = new Size(153, 22);
            autoResetColumnsTSMI.Text = "Auto reset columns size";
            //
            AllowSorting = false;
            ContextMenuStrip = GridContextMenu;
            Name = "DataGridControl";
            GridContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }
}
