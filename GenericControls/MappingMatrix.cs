/*
 * Keeps a grid of MappingWrapper cells, stored as a list of rows, and exposes it as a bool grid
 * indexed [row, column]. Setting Rows or Columns resizes the grid in place, adding or dropping
 * cells at the ends, and pushes the matrix-wide size, style and editability down to every cell.
 * The matrix subscribes to each cell's PropertyChanged, so any change of a cell's Mapped flag,
 * whether from the indexer or from a bound view, raises MappingChanged. When multiple selection is
 * off, that change also clears all other cells. Pattern fills, shifts and setMatrix write through
 * the indexer and so raise the same events, while the packing methods turn rows into 16- or 32-bit
 * words and Convert rebuilds a matrix from 32-bit words.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Serializable together with its cells, which are Serializable too; only the MappingChanged
    /// delegate is kept out.
    /// </summary>
    [DebuggerDisplay("Rows = {Rows} Columns = {Columns} Offset = {ColumnOffset}")]
    [Serializable]
    public class MappingMatrix : INotifyPropertyChangedImpl, IDisposable, ICompareSettings<MappingMatrix, bool>
    {
        /// <summary>
        /// Declared size; after resizeMatrix, Matrix holds this many cells in each row.
        /// </summary>
        private int columns;
        /// <summary>
        /// Declared row count; after resizeMatrix, Matrix holds this many rows.
        /// </summary>
        private int rows;
        private int cellWidth;
        private int cellHeigth;
        private int columnOffset;
        /// <summary>
        /// Width in columns of each alternating band; zero or less turns banding off.
        /// </summary>
        private int alternatingCount;
        /// <summary>
        /// When false, mapping any cell clears all others, see UpdateSiblingsOfExclusiveSelector.
        /// </summary>
        private bool isMultipleSelectionAllowed = true;
        private DefaultRelayMatrixMapping defaultValue;
        private bool isEditable = true;
        private CellStyles cellStyle;
        private Color brushA = Color.Empty;
        private Color brushB = Color.Empty;
        private Color brushC = Color.Empty;
        private Color brushD = Color.Empty;
        private Color brushE = Color.Empty;
        private Color brushHover = Color.Empty;
        /// <summary>
        /// The masks are read only by SetDefaultMapping, and only for row and column indices below
        /// 64; all bits are set by default.
        /// </summary>
        private ulong columnFillMask = ulong.MaxValue;
        private ulong rowFillMask = ulong.MaxValue;

        /// <summary>
        /// Keeps the subscribers' delegates out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event MappingChangedEventHandler MappingChanged;

        /// <summary>
        /// The outer list holds rows and the inner list holds columns, so Matrix[r][c] is the cell
        /// at row r, column c.
        /// </summary>
        public List<List<MappingWrapper>> Matrix { get; private set; }
        public int Columns
        {
            get { return columns; }
            // Zero or negative values are ignored. A new width grows or trims every row at its
            // end, so existing cells keep their position and state.
            set { if (value <= 0) return; columns = value; resizeMatrix(); UpdateCells(); NotifyPropertyChanged("Columns"); }
        }
        public int Rows
        {
            get { return rows; }
            // Zero or negative values are ignored. Rows are added or removed at the bottom; new
            // cells start unmapped and are subscribed like the rest.
            set { if (value <= 0) return; rows = value; resizeMatrix(); UpdateCells(); NotifyPropertyChanged("Rows"); }
        }
        public int CellWidth
        {
            get { return cellWidth; }
            // Pushed to every cell immediately, together with the current height.
            set { cellWidth = value; updateCellSize(CellWidth, CellHeigth); NotifyPropertyChanged("CellWidth"); }
        }
        public int CellHeigth
        {
            get { return cellHeigth; }
            set { cellHeigth = value; updateCellSize(CellWidth, CellHeigth); NotifyPropertyChanged("CellHeigth"); }
        }
        public int ColumnOffset
        {
            get { return columnOffset; }
            // Values of zero or below are ignored, so the offset keeps its last accepted value. A
            // change is used only by the next DIAGONAL or FIRST_ROW fill and does not redraw the
            // current mapping.
            set { if (value <= 0) return; columnOffset = value; NotifyPropertyChanged("ColumnOffset"); }
        }
        public int AlternatingCount
        {
            get { return alternatingCount; }
            // Recomputes banding for all cells at once; for example, 4 leaves columns 0-3 plain,
            // marks 4-7 alternating and leaves 8-11 plain.
            set { alternatingCount = value; recalcAlternating(); NotifyPropertyChanged("AlternatingCount"); }
        }
        public bool IsMultipleSelectionAllowed
        {
            get { return isMultipleSelectionAllowed; }
            set { isMultipleSelectionAllowed = value; NotifyPropertyChanged("IsMultipleSelectionAllowed"); }
        }
        public DefaultRelayMatrixMapping DefaultValue
        {
            get { return defaultValue; }
            // Overwrites every cell with the pattern at once. Unlike the parameterless
            // SetDefaultMapping, it does not swap DIAGONAL for FIRST_ROW on a single-row matrix.
            set { defaultValue = value; SetDefaultMapping(value); NotifyPropertyChanged("DefaultValue"); }
        }
        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                // Only a real change is pushed to the cells and notified.
                if (isEditable != value)
                {
                    isEditable = value;
                    UpdateCells();
                    NotifyPropertyChanged("IsEditable");
                }
            }
        }
        public CellStyles CellStyle
        {
            get { return cellStyle; }
            set
            {
                if (cellStyle != value)
                {
                    cellStyle = value;
                    UpdateCells();
                    NotifyPropertyChanged("CellStyle");
                }
            }
        }
        public Color BrushA
        {
            get { return brushA; }
            // Each brush is copied to every cell by property name through setMatrixCellBrush.
            set { brushA = value; setMatrixCellBrush("BrushA"); NotifyPropertyChanged("BrushA"); }
        }
        public Color BrushB
        {
            get { return brushB; }
            set { brushB = value; setMatrixCellBrush("BrushB"); NotifyPropertyChanged("BrushB"); }
        }
        public Color BrushC
        {
            get { return brushC; }
            set { brushC = value; setMatrixCellBrush("BrushC"); NotifyPropertyChanged("BrushC"); }
        }
        public Color BrushD
        {
            get { return brushD; }
            set { brushD = value; setMatrixCellBrush("BrushD"); NotifyPropertyChanged("BrushD"); }
        }
        public Color BrushE
        {
            get { return brushE; }
            set { brushE = value; setMatrixCellBrush("BrushE"); NotifyPropertyChanged("BrushE"); }
        }
        public Color BrushHover
        {
            get { return brushHover; }
            set { brushHover = value; setMatrixCellBrush("BrushHover"); NotifyPropertyChanged("BrushHover"); }
        }
        public ulong ColumnFillMask
        {
            get { return columnFillMask; }
            set
            {
                // Changing a mask does not touch the current cells; it only affects later fills.
                if (columnFillMask != value)
                {
                    columnFillMask = value;
                    NotifyPropertyChanged("ColumnFillMask");
                }
            }
        }
        public ulong RowFillMask
        {
            get { return rowFillMask; }
            set
            {
                if (rowFillMask != value)
                {
                    rowFillMask = value;
                    NotifyPropertyChanged("RowFillMask");
                }
            }
        }

        /// <summary>
        /// The first index is the row and the second the column, matching Matrix[row][column].
        /// Writing a new value sets the cell's Mapped, which fires the cell's own PropertyChanged
        /// first (and so MappingChanged), then raises Item[] so indexer bindings refresh. There is
        /// no bounds check, so an out-of-range index throws from List.
        /// </summary>
        public bool this[int x, int y]
        {
            get { return Matrix[x][y].Mapped; }
            set
            {
                if (value != Matrix[x][y].Mapped)
                {
                    Matrix[x][y].Mapped = value;
                    NotifyPropertyChanged("Item[]");
                }
            }
        }

        /// <summary>
        /// Returns the index of the leftmost mapped cell in the row, or -1 when the row is out of
        /// range or has no mapped cell. For example, row [0,0,1,1] gives 2.
        /// </summary>
        public int getFirstColumnSet(int row)
        {
            if (row < 0 || row >= Rows)
            {
                return -1;
            }

            for (int col = 0; col < Columns; col++)
            {
                if (this[row, col])
                {
                    return col;
                }
            }

            return -1;
        }

        /// <summary>
        /// The sizes go straight to the fields. Initialize then builds the whole grid in one
        /// resize, and the DefaultValue setter applies the starting pattern. AlternatingCount is
        /// assigned while Matrix is still empty, so its recalculation finds no cells to update at
        /// that point.
        /// </summary>
        public MappingMatrix(int columns, int rows, DefaultRelayMatrixMapping defaultValue)
        {
            Matrix = new List<List<MappingWrapper>>();
            this.columns = columns;
            this.rows = rows;
            AlternatingCount = 4;
            Initialize();
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Detaches the matrix from every cell's PropertyChanged; the cells themselves stay in
        /// Matrix.
        /// </summary>
        public void Dispose()
        {
            if (Matrix != null)
            {
                UpdateEventHandler(false);
            }
        }

        /// <summary>
        /// Brings Matrix to the current Rows and Columns and resubscribes every cell.
        /// </summary>
        public void Initialize()
        {
            if (Matrix != null)
            {
                resizeMatrix();
            }
        }

        /// <summary>
        /// Enforces single selection. It finds the changed cell by searching each row, then sets
        /// every other cell to false. Handlers are detached during the sweep, so the cleared cells
        /// neither re-enter this method nor raise MappingChanged; only the triggering cell's change
        /// gets reported. The sweep also runs when the triggering cell was just unmapped.
        /// </summary>
        private void UpdateSiblingsOfExclusiveSelector(MappingWrapper wrapper)
        {
            if (IsMultipleSelectionAllowed)
            {
                return;
            }

            UpdateEventHandler(false);
            List<MappingWrapper> lst = null;
            int rowIndex = -1;
            int colIndex = -1;
            foreach (var item in Matrix)
            {
                if (item.Contains(wrapper))
                {
                    rowIndex = Matrix.IndexOf(item);
                    colIndex = item.IndexOf(wrapper);
                    lst = item;
                    break;
                }
            }
            if (lst == null)
            {
                return;
            }
            // The indexer takes [row, column], so y is the row here.
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    if (y != rowIndex || x != colIndex)
                        this[y, x] = false;
                }
            }
            UpdateEventHandler(true);
        }

        /// <summary>
        /// Reacts only to Mapped changes of cells and ignores size, brush and other cell
        /// properties. Exclusive clearing runs before MappingChanged, so handlers of that event
        /// already see the other cells cleared.
        /// </summary>
        private void OnMappingWrapperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is MappingWrapper && e.IsProperty("Mapped"))
            {
                UpdateSiblingsOfExclusiveSelector((MappingWrapper)sender);
                RaiseMappingChangedEvent((MappingWrapper) sender);
            }
        }

        /// <summary>
        /// The event args carry the cell itself, whose RowIndex and ColumnIndex locate it.
        /// </summary>
        private void RaiseMappingChangedEvent(MappingWrapper wrapper)
        {
            if (MappingChanged != null)
            {
                MappingEventArgs arg = new MappingEventArgs(wrapper);
                MappingChanged(this, arg);
            }
        }

        /// <summary>
        /// Every cell is unsubscribed first. After rows and columns are trimmed or added, the final
        /// resubscribe then leaves each cell with exactly one handler and removed cells with none.
        /// Rows are fixed before columns: new rows are built Columns wide, and the column
        /// adjustment compares against row 0. For example, going from 2x3 to 2x5 appends two cells
        /// to each row, with ColumnIndex 3 and 4.
        /// </summary>
        private void resizeMatrix()
        {
            UpdateEventHandler(false);
            if (Columns <= 0 || Rows <= 0 || Matrix == null)
            {
                return;
            }
            while (Matrix.Count > Rows)
            {
                removeRow();
            }

            while (Matrix.Count < Rows)
            {
                addRow();
            }

            if (Matrix.Count == 0)
            {
                return;
            }

            while (Matrix[0].Count > Columns)
            {
                removeColumn();
            }

            while (Matrix[0].Count < Columns)
            {
                addColumn();
            }
            UpdateEventHandler(true);
        }

        /// <summary>
        /// true subscribes and false unsubscribes the matrix's handler on every cell currently in
        /// Matrix.
        /// </summary>
        private void UpdateEventHandler(bool add)
        {
            foreach (List<MappingWrapper> row in Matrix)
            {
                foreach (MappingWrapper item in row)
                {
                    if (add)
                        item.PropertyChanged += OnMappingWrapperPropertyChanged;
                    else
                        item.PropertyChanged -= OnMappingWrapperPropertyChanged;
                }
            }
        }

        /// <summary>
        /// New cells are unmapped; RowIndex is the index the row will have once appended.
        /// </summary>
        private void addRow()
        {
            List<MappingWrapper> lstNewRow = new List<MappingWrapper>();
            for (int i = 0; i < Columns; i++)
            {
                MappingWrapper wrapper = new MappingWrapper(false);
                wrapper.RowIndex = Matrix.Count;
                wrapper.ColumnIndex = i;
                lstNewRow.Add(wrapper);
            }
            Matrix.Add(lstNewRow);
        }

        /// <summary>
        /// Drops the bottom row; its cells leave Matrix, so later UpdateEventHandler calls no
        /// longer reach them.
        /// </summary>
        private void removeRow()
        {
            Matrix.RemoveAt(Matrix.Count - 1);
        }

        /// <summary>
        /// Appends one cell to the end of every row; its ColumnIndex is the row's length before the
        /// add.
        /// </summary>
        private void addColumn()
        {
            for (int i = 0; i < Matrix.Count; i++)
            {
                MappingWrapper wrapper = new MappingWrapper(false);
                wrapper.RowIndex = i;
                wrapper.ColumnIndex = Matrix[i].Count;
                Matrix[i].Add(wrapper);
            }
        }

        /// <summary>
        /// Drops the last cell of every row.
        /// </summary>
        private void removeColumn()
        {
            for (int i = 0; i < Matrix.Count; i++)
            {
                Matrix[i].RemoveAt(Matrix[i].Count - 1);
            }
        }

        /// <summary>
        /// Covers the case in the comment below: DIAGONAL on a single-row matrix falls back to
        /// FIRST_ROW, and any other value is applied as is.
        /// </summary>
        public void SetDefaultMapping()
        {
            //in case of diagonal mapping the first row cannot be mappend if it is a relay from zone input to many zones.
            SetDefaultMapping(DefaultValue == DefaultRelayMatrixMapping.DIAGONAL && Rows == 1 ? DefaultRelayMatrixMapping.FIRST_ROW : DefaultValue);
        }

        public void SetDefaultMapping(DefaultRelayMatrixMapping value)
        {
            SetDefaultMapping(value, 0, Rows, 0, Columns);
        }

        /// <summary>
        /// Writes the pattern cell by cell through the indexer over the given block. The block is
        /// not bounds-checked, so it must lie inside the matrix. FIRST_ROW handles only the block's
        /// first row and leaves the other rows untouched. With multiple selection off, every cell
        /// set to true clears the others through the change handler, so a fill ends with at most
        /// one mapped cell.
        /// </summary>
        public void SetDefaultMapping(DefaultRelayMatrixMapping value, int startRow, int rowCount, int startColumn, int columnCount)
        {
            MappingWrapper wrapper = new MappingWrapper(false);
            for (int row = startRow; row < startRow + rowCount; row++)
            {
                for (int col = startColumn; col < startColumn + columnCount; col++)
                {
                    //for x or y bigger 64 this is not valid.
                    bool rowColMask = true;
                    // Masks cover indices 0-63 only; beyond that the cell counts as allowed.
                    if (row < 64 && col < 64)
                    {
                        rowColMask = RowFillMask.IsBitSet(row) && ColumnFillMask.IsBitSet(col);
                    }

                    switch (value)
                    {
                        case DefaultRelayMatrixMapping.ALL_FALSE:
                            // Clearing ignores the masks.
                            this[row, col] = false;
                            break;
                        case DefaultRelayMatrixMapping.ALL_TRUE:
                            // Masked-out cells are set to false, not left as they were.
                            this[row, col] = rowColMask;
                            break;
                        case DefaultRelayMatrixMapping.DIAGONAL:
                            // For example, with ColumnOffset 2, row 0 maps to column 2 and row 1
                            // to column 3; every other cell in the block becomes false.
                            this[row, col] = (row + ColumnOffset == col) && rowColMask;
                            break;
                        case DefaultRelayMatrixMapping.FIRST_ROW:
                            // Sets a 16-wide band starting at ColumnOffset; for example, offset 4
                            // maps columns 4-19 of the first row.
                            this[row, col] = (col >= ColumnOffset && col < 16 + ColumnOffset) && rowColMask;
                            break;
                    }
                }
                // Stops after the block's first row for FIRST_ROW.
                if (value == DefaultRelayMatrixMapping.FIRST_ROW)
                {
                    break;
                }
            }
        }

        public void ClearMatrix()
        {
            ClearMatrix(0, Rows, 0, Columns);
        }

        public void ClearMatrix(int startRow, int rowCount, int startColumn, int columnCount)
        {
            SetDefaultMapping(DefaultRelayMatrixMapping.ALL_FALSE, startRow, rowCount, startColumn, columnCount);
        }

        public void FillMatrix()
        {
            FillMatrix(0, Rows, 0, Columns);
        }

        /// <summary>
        /// Fill respects RowFillMask and ColumnFillMask, clearing masked cells inside the block.
        /// </summary>
        public void FillMatrix(int startRow, int rowCount, int startColumn, int columnCount)
        {
            SetDefaultMapping(DefaultRelayMatrixMapping.ALL_TRUE, startRow, rowCount, startColumn, columnCount);
        }

        /// <summary>
        /// Moves every row one column left. Each cell takes its right neighbour's value and the
        /// last column becomes false. Going left to right reads each neighbour before it is
        /// overwritten. For example, [1,0,1] becomes [0,1,0].
        /// </summary>
        public void shiftLeft()
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 1; col <= Columns; col++)
                {
                    this[row, col - 1] = (col < Columns) ? this[row, col] : false;
                }
            }
        }

        /// <summary>
        /// Moves every row one column right. Walking from the last column down reads each left
        /// neighbour before that neighbour changes, and column 0 becomes false. For example,
        /// [1,1,0] becomes [0,1,1].
        /// </summary>
        public void shiftRigth()
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = Columns - 1; col >= 0; col--)
                {
                    this[row, col] = (col - 1 >= 0) ? this[row, col - 1] : false;
                }
            }
        }

        /// <summary>
        /// Skipped while Matrix has fewer rows than Rows. The alternatingCount &gt; 0 test runs
        /// first and guards the division. Otherwise cells alternate in bands of AlternatingCount
        /// columns; for example, a count of 3 marks columns 3-5 and 9-11.
        /// </summary>
        private void recalcAlternating()
        {
            if (Matrix.Count < Rows)
            {
                return;
            }
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    Matrix[row][col].Alternating = alternatingCount > 0 && ((col / AlternatingCount) % 2 == 1);
                }
            }
        }

        private void updateCellSize(int width, int heigth)
        {
            foreach (List<MappingWrapper> row in Matrix)
            {
                foreach (MappingWrapper item in row)
                {
                    item.CellWidth = width;
                    item.CellHeigth = heigth;
                }
            }
        }

        /// <summary>
        /// Copies a bool grid of exactly Rows by Columns, indexed [row][column]; any other shape is
        /// ignored without error. Writes go through the indexer, so only changed cells raise
        /// events.
        /// </summary>
        public void setMatrix(List<ObservableList<bool>> newMatrix)
        {
            if (!validateMatrix(newMatrix))
            {
                return;
            }

            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    this[row, col] = newMatrix[row][col];
                }
            }
        }

        /// <summary>
        /// Returns a detached [row][column] snapshot of the Mapped flags; changing it does not
        /// affect the matrix.
        /// </summary>
        public List<List<bool>> getMatrix()
        {
            List<List<bool>> retVal = new List<List<bool>>();

            foreach (List<MappingWrapper> item in Matrix)
            {
                List<bool> boolItem = new List<bool>();
                foreach (MappingWrapper wrapper in item)
                {
                    boolItem.Add(wrapper.Mapped);
                }
                retVal.Add(boolItem);
            }
            return retVal;
        }

        /// <summary>
        /// Copies the matrix-level brush of the given property name to every cell; an unknown name
        /// changes nothing.
        /// </summary>
        public void setMatrixCellBrush(string brushname)
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    switch (brushname)
                    {
                        case "BrushA":
                            Matrix[row][col].BrushA = BrushA;
                            break;
                        case "BrushB":
                            Matrix[row][col].BrushB = BrushB;
                            break;
                        case "BrushC":
                            Matrix[row][col].BrushC = BrushC;
                            break;
                        case "BrushD":
                            Matrix[row][col].BrushD = BrushD;
                            break;
                        case "BrushE":
                            Matrix[row][col].BrushE = BrushE;
                            break;
                        case "BrushHover":
                            Matrix[row][col].BrushHover = BrushHover;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the row count first, then each row's length.
        /// </summary>
        private bool validateMatrix(List<ObservableList<bool>> matrix)
        {
            if (matrix.Count != Rows) return false;
            foreach (ObservableList<bool> lst in matrix)
            {
                if (lst.Count != Columns) return false;
            }
            return true;
        }

        /// <summary>
        /// Packs up to 32 cells of the row, from startIndex on, into one word with cell startIndex
        /// in bit 0. For example, row [1,0,1,1] gives 13 with startIndex 0 and 6 with startIndex 1.
        /// Cells past the row's end add nothing. An invalid row or a negative start gives 0, the
        /// same as an all-unmapped word.
        /// </summary>
        public uint getRowAsUInt(int row, int startIndex)
        {
            if (row >= Rows || row < 0 || startIndex < 0)
            {
                return 0;
            }
            uint result = 0;
            List<MappingWrapper> wrapperList = Matrix[row];
            int end = Math.Min(wrapperList.Count, startIndex + 32);
            for (int i = startIndex, shiftcounter = 0; i < end; i++, shiftcounter++)
            {
                // For bit 31, 1 << 31 is negative as an int; in the default unchecked context the
                // uint cast keeps it as bit 31.
                result |= (uint)(wrapperList[i].Mapped ? 1 << shiftcounter : 0);
            }
            return result;
        }

        /// <summary>
        /// Splits the whole row into ceil(Columns / 32) words, lowest columns first. For example,
        /// 40 columns give two words, the second holding columns 32-39 in bits 0-7. Returns null
        /// for a row at or past Rows.
        /// </summary>
        public List<uint> getRowAsUInt(int row)
        {
            if (row >= Rows)
            {
                return null;
            }
            List<uint> result = new List<uint>();
            int length = (int)Math.Ceiling(Columns / (float)32);
            for (int i = 0; i < length; i++)
            {
                result.Add(getRowAsUInt(row, 32 * i));
            }
            return result;
        }

        /// <summary>
        /// Same packing as the 32-bit overload, but up to 16 cells into one ushort.
        /// </summary>
        public ushort getRowAsUInt16(int row, int startIndex)
        {
            if (row >= Rows || row < 0 || startIndex < 0)
            {
                return 0;
            }
            ushort result = 0;
            List<MappingWrapper> wrapperList = Matrix[row];
            int end = Math.Min(wrapperList.Count, startIndex + 16);
            for (int i = startIndex, shiftcounter = 0; i < end; i++, shiftcounter++)
            {
                result |= (ushort)(wrapperList[i].Mapped ? 1 << shiftcounter : 0);
            }
            return result;
        }

        /// <summary>
        /// Returns the words transposed as result[block][row], where block b covers columns 32*b to
        /// 32*b+31. For example, 3 rows of 40 columns give 2 lists of 3 words, and result[1][2]
        /// holds row 2, columns 32-39. Convert reads this layout back.
        /// </summary>
        public List<List<uint>> getAs2DimensionalList()
        {
            List<List<uint>> result = new List<List<uint>>();
            int length = (int)Math.Ceiling(Columns / (float)32);
            for (int i = 0; i < length; i++)
            {
                result.Add(new List<uint>());
                for (int j = 0; j < Rows; j++)
                {
                    result[i].Add(0);
                }
            }

            for (int i = 0; i < Rows; i++)
            {
                List<uint> rowResult = getRowAsUInt(i);
                for (int j = 0; j < rowResult.Count; j++)
                {
                    result[j][i] = rowResult[j];
                }
            }
            return result;
        }

        /// <summary>
        /// Returns result[row][word] with 16 columns per word. The word count is Columns / 16
        /// rounded down, so only whole 16-column blocks are packed; for example, 40 columns give 2
        /// words covering columns 0-31.
        /// </summary>
        public List<List<ushort>> getAsWordMatrix()
        {
            List<List<ushort>> result = new List<List<ushort>>();
            int length = Columns / 16;
            for (int i = 0; i < Rows; i++)
            {
                List<ushort> rowResult = new List<ushort>();
                for (int j = 0; j < length; j++)
                {
                    rowResult.Add(getRowAsUInt16(i, j * 16));
                }
                result.Add(rowResult);
            }
            return result;
        }

        /// <summary>
        /// The inverse of getAs2DimensionalList: source[i][j] holds row j, starting at column 32*i.
        /// It builds a fresh all-false matrix and sets cell [j, 32*i + x] from bit x of each word.
        /// Returns null when source is null.
        /// </summary>
        public static MappingMatrix Convert(List<List<uint>> source, int nrRows, int nrColumns)
        {
            int nrColumnInt = 32;
            if (source == null)
            {
                return null;
            }
            MappingMatrix result = new MappingMatrix(nrColumns, nrRows, DefaultRelayMatrixMapping.ALL_FALSE);
            for (int i = 0; i < source.Count; i++)
            {
                List<uint> column = source[i];
                for (int j = 0; j < column.Count; j++)
                {
                    uint getter = column[j];
                    // Reads only the bits that fall inside nrColumns: with 40 columns, block 0
                    // uses 32 bits and block 1 uses 8. Blocks lying wholly past nrColumns get a
                    // non-positive bound and are skipped. In a block that is read, a word for a
                    // row at or past nrRows throws from the indexer.
                    for (int x = 0; x < Math.Min(nrColumnInt, nrColumns - nrColumnInt * i); x++)
                    {
                        bool b = ((getter >> x) & 1) == 1;
                        result[j, x + nrColumnInt * i] = b;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Pushes the matrix's size, style and editability to every cell and recomputes the
        /// alternating flags.
        /// </summary>
        private void UpdateCells()
        {
            foreach (MappingWrapper wrapper in Matrix.SelectMany(a => a))
            {
                wrapper.CellHeigth = CellHeigth;
                wrapper.CellWidth = CellWidth;
                wrapper.CellStyle = CellStyle;
                wrapper.IsEditable = IsEditable;
                recalcAlternating();
            }
        }

        /// <summary>
        /// Reapplies cell sizes and banding; any exception is swallowed.
        /// </summary>
        public void updateVisual()
        {
            try
            {
                updateCellSize(CellWidth, CellHeigth);
                recalcAlternating();
            }
            catch { }
        }

        /// <summary>
        /// True when both are the same object, or when sizes, ColumnOffset, row shapes and every
        /// cell's CompareSettings agree. Brushes, masks, cell sizes, style, editability and
        /// selection mode are not compared.
        /// </summary>
        public bool CompareSettings(MappingMatrix other)
        {
            if (this == other) return true;
            if (other == null) return false;
            if (Columns != other.Columns || Rows != other.Rows || ColumnOffset != other.ColumnOffset || Matrix.Count != other.Matrix.Count)
            {
                return false;
            }
            for (int i = 0; i < Matrix.Count; i++)
            {
                if (Matrix[i].Count != other.Matrix[i].Count)
                {
                    return false;
                }
                for (int j = 0; j < Matrix[i].Count; j++)
                {
                    if (!Matrix[i][j].CompareSettings(other.Matrix[i][j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// determines if any of the cells in the matrix has been set.
        /// </summary>
        /// <returns>
        /// True if any cell in the matrix has been toggled, false otherwise.
        /// </returns>
        public bool IsAnyCellSet()
        {
            return IsAnyCellSet(0, Rows, 0, Columns);
        }

        /// <summary>
        /// determines if any of the cells in the subset of the matrix has been set.
        /// </summary>
        /// <param name="startRow">The row to begin looking at.</param>
        /// <param name="rowCount">The amount of rows to look at.</param>
        /// <param name="startColumn">The column to begin looking at.</param>
        /// <param name="columnCount">The amount of columns to look at.</param>
        /// <returns>
        /// True if ony cell in the subset is set, false otherwise.
        /// </returns>
        public bool IsAnyCellSet(int startRow, int rowCount, int startColumn, int columnCount)
        {
            // Stops at the first mapped cell. The block is not bounds-checked, and an empty block
            // gives false.
            for (int row = startRow; row < startRow + rowCount; row++)
            {
                for (int col = startColumn; col < startColumn + columnCount; col++)
                {
                    if (this[row, col])
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
