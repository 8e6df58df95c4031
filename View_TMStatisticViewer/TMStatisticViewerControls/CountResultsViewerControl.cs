/*
 * Builds per-sensor traffic count tables from incoming statistics messages and exports them to
 * CSV, by hand or automatically. HandleNewData copies the lane-of-zone map and fills two nested
 * buffers keyed by sensor key, measurement line, lane and class: one adds each message's volume to
 * a running total, the other holds only the latest message's values. UpdateGrid runs on the UI
 * thread. It rewrites the running totals above a separator row, inserts the latest-interval rows
 * below it, and queues those interval rows for export. One background worker writes the
 * manual-export queue to a file the user picks. The other drains the auto-export queue into
 * timestamped files, and a timer ends each file so the next row starts a new one. Both workers
 * share the exportFiles dictionary of open writers and lock it before each use.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

using SmartFrame.App.Forms;
using SmartFrame.App.Manager;

using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;

using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMStatisticViewer.Properties;
using SmartFrame.Modules.View.TMStatisticViewer.Settings;


namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    public partial class CountResultsViewerControl : CountResultsViewerControlProxy
    {
        /// <summary>
        /// Timestamp of the newest message, set by UpdateBackBuffer and written into every row that
        /// UpdateGrid builds; the auto-export worker also uses it to name a new file.
        /// </summary>
        private struct TimeStampData
        {
            /// <summary>
            /// CreateAutoExportFilename treats this as whole seconds counted from the 1970 base
            /// date in its code.
            /// </summary>
            public uint Seconds;
            /// <summary>
            /// CreateAutoExportFilename multiplies this by 10 to get ticks, since one tick is 100
            /// ns.
            /// </summary>
            public uint MicroSeconds;
            /// <summary>
            /// When empty, CreateAutoExportFilename names the auto-export file from the local clock
            /// instead of from Seconds and MicroSeconds.
            /// </summary>
            public string DateTimeStamp;
        }

        #region member variables

        // better not to check each line --> takes to much time
        bool drawnSeperatorLine = false;
        /// <summary>
        /// Index of the first row below the separator, where interval rows are inserted; it equals
        /// the number of total rows plus one. ClearData resets it to 1.
        /// </summary>
        int SeperatorIndex;
        /// <summary>
        /// Written by UpdateBackBuffer on the caller's thread and read later by UpdateGrid and by
        /// the auto-export worker, so a reader sees whichever message came last.
        /// </summary>
        TimeStampData TimeStampValues;

        // LaneOfZones are similar for the value -1.
        Dictionary<int, int> LanesOfZones = new Dictionary<int, int>();

        // key 1 --> sensor key (sensorID, busID)
        // key 2 --> lineNumber
        // key 3 --> lane
        // key 4 --> class
        // value --> value
        Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, int>>>> backBuffer =
            new Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, int>>>>();
        /// <summary>
        /// Same key layout as backBuffer, but each cell is overwritten with the latest message's
        /// volume instead of summed, and UpdateGrid clears the whole dictionary after every pass.
        /// </summary>
        Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, int>>>> backBuffer_perTimeSpan =
            new Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, int>>>>();

        /// <summary>
        /// Every interval row as an object array indexed by CountResultsGridColumns; the manual
        /// export reads it. UpdateGrid drops the oldest removeRange rows once it holds more than
        /// maxLineNumberExportBuffer.
        /// </summary>
        List<Array> ExportBuffer = new List<Array>();

        /// <summary>
        /// Runs the manual CSV export; the constructor enables cancellation so the Cancel state of
        /// the button can stop it.
        /// </summary>
        BackgroundWorker backBufferExportBGW = new BackgroundWorker();

        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread; each tick ends the current
        /// auto-export file.
        /// </summary>
        private System.Windows.Forms.Timer autoExportTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Milliseconds the auto-export worker sleeps when its queue is empty.
        /// </summary>
        private const int checkIntervall = 50;
        /// <summary>
        /// Empty means the auto-export worker must build a new timestamped name before it writes
        /// the next row.
        /// </summary>
        private string currentAutoExportFilename = string.Empty;
        /// <summary>
        /// Drains dataExportBuffer to files; UpdateGrid starts it whenever auto export is active
        /// and it is not already running.
        /// </summary>
        private BackgroundWorker autoExportBGW = new BackgroundWorker();
        /// <summary>
        /// Open writers keyed by full file name, after any bus or device adjustment. The manual
        /// worker, the auto worker and CloseExportFiles all lock this dictionary before they touch
        /// it.
        /// </summary>
        private Dictionary<string, StreamWriter> exportFiles = new Dictionary<string, StreamWriter>();

        /// <summary>
        /// FIFO queue for auto export, filled by UpdateGrid and emptied from the front by
        /// autoExportBGW; UpdateGrid trims it to maxAutoExportQueue by dropping the oldest rows.
        /// </summary>
        private List<Array> dataExportBuffer = new List<Array>();

        #endregion

        #region construction

        /// <summary>
        /// Adds the export group boxes to flpControls so they sit with the other controls there;
        /// the interval checkbox stays where InitializeComponent placed it. The worker and timer
        /// handlers are attached here once, for the whole life of the control.
        /// </summary>
        public CountResultsViewerControl()
        {
            InitializeComponent();

            flpControls.Controls.Add(grpManualExport);
            flpControls.Controls.Add(grpAutoExport);

            autoExportTimer.Tick += new EventHandler(autoExportTimer_Tick);
            autoExportBGW.DoWork += new DoWorkEventHandler(autoExportBGW_DoWork);

            backBufferExportBGW.WorkerSupportsCancellation = true;
            backBufferExportBGW.DoWork += new DoWorkEventHandler(BackBufferExportBGW_DoWork);
            backBufferExportBGW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackBufferExportBWG_Complete);
        }

        /// <summary>
        /// Calls the base first, then keeps CountResultsViewerSettings as the grid settings; if
        /// auto export is already active, it calls the tick handler directly to start the file
        /// cycle and the timer.
        /// </summary>
        public override void SetSettings(TMStatisticViewerSettings settings)
        {
            base.SetSettings(settings);
            gridSettings = settings.CountResultsViewerSettings;

            if (settings.CountResultsViewerSettings.AutoExportSettings.Active)
            {
                autoExportTimer_Tick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// SeperatorIndex goes back to 1 while drawnSeperatorLine stays true, so the next
        /// UpdateGrid redraws the separator unless it finds no total rows (1 == 0 + 1).
        /// </summary>
        public override void ClearData()
        {
            backBuffer.Clear();
            backBuffer_perTimeSpan.Clear();
            grid.Rows.Clear();
            ExportBuffer.Clear();
            dataExportBuffer.Clear();
            SeperatorIndex = 1;
        }

        /// <summary>
        /// Restores the control state from the settings once the control loads.
        /// </summary>
        void CountResultsViewerControl_Load(object sender, EventArgs e)
        {
            if (settings != null)
            {
                // The handler is detached while Checked is restored, so loading the saved state
                // does not run chkAutoExport_CheckedChanged, which would start the timer or warn
                // about a missing folder.
                chkAutoExportActive.CheckedChanged -= new EventHandler(chkAutoExport_CheckedChanged);
                chkAutoExportActive.Checked = settings.CountResultsViewerSettings.AutoExportSettings.Active;
                btnSetupAutoExport.Enabled = !chkAutoExportActive.Checked;
                chkAutoExportActive.CheckedChanged += new EventHandler(chkAutoExport_CheckedChanged);

                // property changed handler
                settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);
                // Setting Checked here fires ShowIntervallResults_CheckedChanged, which writes the
                // same value back to the settings.
                btn_ActivateMessages_perTimeSpan.Checked = settings.CountResultsViewerSettings.activateIntervallMessages;
            }

            if (!Directory.Exists(settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder))
            {
                // base folder does not exist - DEACTIVATE exporting
                settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder = "";
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Class columns get their labels from the parent form's class descriptors; all other
        /// columns use the base header.
        /// </summary>
        protected override string GetHeaderText(object col)
        {
            return GetHeaderFromTMConfigurator((CountResultsGridColumns)col);
        }
        #endregion

        #region private methods
        /// <summary>
        /// The class columns sit in a row from Class0 to Class8, so the descriptor index is the
        /// offset: Class3 asks for descriptor 3. Only class columns touch ParentForm, and they need
        /// it to be a TMStatisticViewerForm.
        /// </summary>
        private string GetHeaderFromTMConfigurator(CountResultsGridColumns col)
        {
            TMStatisticViewerForm parentForm = this.ParentForm as TMStatisticViewerForm;

            // data per class are ordered by index (see CountResultsControlColumns.Class...)
            if ((int)col >= (int)CountResultsGridColumns.Class0 && (int)col<=(int)CountResultsGridColumns.Class8)
                return parentForm.getClassDescriptor((int)col - (int)CountResultsGridColumns.Class0).ShortName;
            else
                return base.GetHeaderText(col);
        }
        #endregion

        #region public interface
        /// <summary>
        /// UpdateGrid may run on the UI thread later through BeginInvoke, and it reads LanesOfZones
        /// and the timestamp as they are when it runs.
        /// </summary>
        internal void HandleNewData(DataToDisplay dataToDisplay)
        {
            LanesOfZones.Clear();
            // deep copy of data to keep dataToDisplay unmodified
            foreach (int key in dataToDisplay.LanesOfZones.Keys)
                LanesOfZones[key] = dataToDisplay.LanesOfZones[key];

            UpdateBackBuffer(dataToDisplay);     
            UpdateGrid();
        }

        /// <summary>
        /// colField counts the enum values in declaration order and is used as the grid column
        /// index, so the enum order must match the column order. A class column stays visible only
        /// if its settings are visible, it is not Class5, and its bit is set in usedClasses; for
        /// example, bit 2 set shows Class2.
        /// </summary>
        internal void HandleNewClassDescription()
        {
            TMStatisticViewerForm parentForm = this.ParentForm as TMStatisticViewerForm;
            int colField = -1;
            foreach (CountResultsGridColumns col in Enum.GetValues(typeof(CountResultsGridColumns)))
            {
                ++colField;
                if ((int)col >= (int)CountResultsGridColumns.Class0 && (int)col <= (int)CountResultsGridColumns.Class8 
                    && gridSettings.ColumnSettingsList != null 
                    && colField < gridSettings.ColumnSettingsList.Count)
                {
                    // The header is refreshed in the stored settings as well, so later exports
                    // (CreateHeader) use the new class names.
                    gridSettings.ColumnSettingsList[colField].HeaderText = GetHeaderText(col);
                    grid.Columns[colField].HeaderText = gridSettings.ColumnSettingsList[colField].HeaderText;
                    grid.Columns[colField].Visible = gridSettings.ColumnSettingsList[colField].Visible
                                                && col != CountResultsGridColumns.Class5
                                                && CalcUtil.IsBitSet(parentForm.usedClasses, colField - Convert.ToInt32(CountResultsGridColumns.Class0));
                }
            }
        }

        /// <summary>
        /// Uses the same visibility rule as HandleNewClassDescription but leaves headers alone.
        /// UpdateGrid later sets class-column visibility again from the classes present in the
        /// data, so whichever runs last decides.
        /// </summary>
        internal void HandleNewClassMapping()
        {
            TMStatisticViewerForm parentForm = this.ParentForm as TMStatisticViewerForm;
            int colField = -1;
            foreach (CountResultsGridColumns col in Enum.GetValues(typeof(CountResultsGridColumns)))
            {
                ++colField;
                // data per class are ordered by index (see CountResultsControlColumns.Class...)
                if ((int)col >= (int)CountResultsGridColumns.Class0 && (int)col <= (int)CountResultsGridColumns.Class8
                    && gridSettings.ColumnSettingsList != null
                    && colField < gridSettings.ColumnSettingsList.Count)
                {
                    grid.Columns[colField].Visible = gridSettings.ColumnSettingsList[colField].Visible
                        && col != CountResultsGridColumns.Class5   // overnightstay has not been reported yet.
                        && CalcUtil.IsBitSet(parentForm.usedClasses, colField - Convert.ToInt32(CountResultsGridColumns.Class0));
                }
            }

            // Repaints the control so the visibility changes appear.
            this.Invalidate();
        }
        #endregion


        #region private world
        /// <summary>
        /// Packs sensor and bus into one dictionary key: sensor 12, bus 3 gives 12003. A key is
        /// unique only while busID stays between 0 and 999.
        /// </summary>
        private int SKey(int sensorID, int busID)
        {
            return sensorID * 1000 + busID;
        }
        /// <summary>
        /// Reverses SKey: 12003 gives sensorID 12 and busID 3 (12003 − 12000).
        /// </summary>
        private void SKey2SensorData(int key, out int sensorID, out int busID)
        {
            sensorID = key / 1000;
            busID = key - sensorID * 1000;
        }

        /// <summary>
        /// Runs the same three nested loops twice. The first pass adds the message's Volume to the
        /// running totals, so a cell holding 5 and a message volume of 3 becomes 8. The second pass
        /// sets the interval cell to 3. StatisticsData is indexed as [class, lane, measurement
        /// line, item].
        /// </summary>
        private void UpdateBackBuffer(DataToDisplay dataToDisplay)
        {
            // per line numbers
            lock (backBuffer)
            {
                int key = SKey(dataToDisplay.SensorID, dataToDisplay.BusID);

                if (!backBuffer.ContainsKey(key))
                    backBuffer[key] = new Dictionary<int, Dictionary<int, Dictionary<int, int>>>();

                Dictionary<int, Dictionary<int, Dictionary<int, int>>> backBufferSensor = backBuffer[key];

                // Nodes are created only for combinations that HasValidData accepts, so the grid
                // lists only lines and lanes that have reported at least once.
                for (int mlIndex = 0; mlIndex < dataToDisplay.NrMeasLines; ++mlIndex)
                {
                    for (int laneIndex = 0; laneIndex < dataToDisplay.NrLanes; ++laneIndex)
                    {
                        for (int classIndex = 0; classIndex < dataToDisplay.NrClasses; ++classIndex)
                        {
                            if (dataToDisplay.HasValidData(classIndex, mlIndex, laneIndex))
                            {
                                if (!backBufferSensor.ContainsKey(mlIndex))
                                    backBufferSensor[mlIndex] = new Dictionary<int, Dictionary<int, int>>();

                                if (!backBufferSensor[mlIndex].ContainsKey(laneIndex))
                                    backBufferSensor[mlIndex][laneIndex] = new Dictionary<int, int>();

                                if (!backBufferSensor[mlIndex][laneIndex].ContainsKey(classIndex))
                                    backBufferSensor[mlIndex][laneIndex][classIndex] = 0;

                                // A null Volume leaves the cell at its existing value; a
                                // fresh cell stays at 0.
                                if (((object[,,,])dataToDisplay.StatisticsData)[classIndex, laneIndex,
                                    mlIndex, Convert.ToInt32(StatisticItems.Volume)] != null )
                                    backBufferSensor[mlIndex][laneIndex][classIndex] += Convert.ToInt32(((object[,,,])dataToDisplay.StatisticsData)[classIndex, laneIndex,
                                        mlIndex, Convert.ToInt32(StatisticItems.Volume)]);
                            }
                        }
                    }
                }
            }

            // per time span
            lock (backBuffer_perTimeSpan)
            {
                int key = SKey(dataToDisplay.SensorID, dataToDisplay.BusID);

                if (!backBuffer_perTimeSpan.ContainsKey(key))
                    backBuffer_perTimeSpan[key] = new Dictionary<int, Dictionary<int, Dictionary<int, int>>>();

                Dictionary<int, Dictionary<int, Dictionary<int, int>>> backBufferSensor = backBuffer_perTimeSpan[key];

                for (int mlIndex = 0; mlIndex < dataToDisplay.NrMeasLines; ++mlIndex)
                {
                    for (int laneIndex = 0; laneIndex < dataToDisplay.NrLanes; ++laneIndex)
                    {
                        for (int classIndex = 0; classIndex < dataToDisplay.NrClasses; ++classIndex)
                        {
                            if (dataToDisplay.HasValidData(classIndex, mlIndex, laneIndex))
                            {
                                if (!backBufferSensor.ContainsKey(mlIndex))
                                    backBufferSensor[mlIndex] = new Dictionary<int, Dictionary<int, int>>();

                                if (!backBufferSensor[mlIndex].ContainsKey(laneIndex))
                                    backBufferSensor[mlIndex][laneIndex] = new Dictionary<int, int>();

                                if (!backBufferSensor[mlIndex][laneIndex].ContainsKey(classIndex))
                                    backBufferSensor[mlIndex][laneIndex][classIndex] = 0;

                                // Assignment, not addition: the interval buffer keeps only this
                                // message's value.
                                if (((object[,,,])dataToDisplay.StatisticsData)[classIndex, laneIndex,
                                    mlIndex, Convert.ToInt32(StatisticItems.Volume)] != null)
                                    backBufferSensor[mlIndex][laneIndex][classIndex] = Convert.ToInt32(((object[,,,])dataToDisplay.StatisticsData)[classIndex, laneIndex,
                                        mlIndex, Convert.ToInt32(StatisticItems.Volume)]);
                            }
                        }
                    }
                }
            }
            // Set after both locks are released; UpdateGrid stamps every row with these values.
            TimeStampValues.MicroSeconds = dataToDisplay.MicroSeconds;
            TimeStampValues.Seconds = dataToDisplay.Seconds;
            TimeStampValues.DateTimeStamp = dataToDisplay.DateTimeString;
        }

        const int maxCount = 1000;
        const int maxMemory2Use = 50 * 1024 * 1024; // ~ 52.4 MB

        /// <summary>
        /// Written after every exported value, including the last one in a line.
        /// </summary>
        const string splitString = "; ";
        /// <summary>
        /// Once the auto-export queue is longer than this, UpdateGrid drops the oldest entries and
        /// logs how many.
        /// </summary>
        const int maxAutoExportQueue = 200;
        /// <summary>
        /// Trim limit for ExportBuffer: at 50001 rows, removing removeRange leaves 45001.
        /// </summary>
        const int maxLineNumberExportBuffer = 50000;
        const int removeRange = 5000;
        /// <summary>
        /// The interval area may hold this many times as many rows as the totals area; see the
        /// limit computed in UpdateGrid.
        /// </summary>
        const int maxGridFactor = 30;

        /// <summary>
        /// Marshals itself onto the grid's thread with BeginInvoke, which returns at once. It then
        /// rewrites the total rows from the top, keeps one separator row after them, inserts the
        /// interval rows below it, and queues those rows for export. Exceptions are swallowed so
        /// that a bad message cannot break the UI loop.
        /// </summary>
        private void UpdateGrid()
        {
            if (grid.InvokeRequired)
                grid.BeginInvoke(new UpdateGridDelegate( UpdateGrid));
            else
            {
                try
                {
                    // Layout is suspended for the whole update and resumed in finally, even when
                    // the catch swallows an error.
                    grid.SuspendLayout();

                    int newRowIdx;
                    lock (backBuffer)
                    {
                        // Collects every class index that appears in the totals, so that only
                        // those class columns stay visible.
                        List<int> indicesPresent = new List<int>();
                        newRowIdx = 0;
                        // Total rows are written in place, in dictionary enumeration order,
                        // starting at row 0; this phase never removes rows.
                        foreach (int key in backBuffer.Keys)
                        {
                            int sensorID;
                            int busID;

                            int tmrrid;
                            SKey2SensorData(key, out sensorID, out busID);
                            tmrrid = sensorID;
                            // bus2SensorKey may replace the sensor ID shown in the UMRRID column
                            // with one derived from the packed key.
                            settings.bus2SensorKey(key, ref tmrrid);

                            Dictionary<int, Dictionary<int, Dictionary<int, int>>> sensorNodes = backBuffer[key];

                            foreach (int mlIndex in sensorNodes.Keys)
                            {
                                foreach (int laneIndex in sensorNodes[mlIndex].Keys)
                                {
                                    // Adds rows only while the grid is too short. Once it is
                                    // longer, the row at newRowIdx may be the old separator, and
                                    // it is overwritten with data.
                                    while (grid.Rows.Count <= newRowIdx)
                                        grid.Rows.Add(new DataGridViewRow());

                                    int actualLane = laneIndex;
                                    int actualLine = mlIndex;

                                    // The adjusted lane and line feed the MeasLine and L columns,
                                    // while ML still shows the raw measurement-line index.
                                    settings.adjustLaneMLine(tmrrid, busID, ref actualLane, ref actualLine);

                                    grid[(int)CountResultsGridColumns.UMRRID, newRowIdx].Value = tmrrid;
                                    grid[(int)CountResultsGridColumns.Bus, newRowIdx].Value = busID;
                                    grid[(int)CountResultsGridColumns.MeasLine, newRowIdx].Value = TMConfiguratorSettings.SuffixFromKey(actualLine);
                                    grid[(int)CountResultsGridColumns.ML, newRowIdx].Value = mlIndex;
                                    // A negative lane marks a zone: its lane count comes from
                                    // LanesOfZones, keyed by the adjusted line, or "-" when the
                                    // map has no entry.
                                    grid[(int)CountResultsGridColumns.L, newRowIdx].Value = actualLane<0 ? (LanesOfZones.ContainsKey(actualLine) ? LanesOfZones[actualLine].ToString() : "-") : actualLane.ToString();
                                    grid[(int)CountResultsGridColumns.MicroSeconds, newRowIdx].Value = TimeStampValues.MicroSeconds;
                                    grid[(int)CountResultsGridColumns.Seconds, newRowIdx].Value = TimeStampValues.Seconds;
                                    grid[(int)CountResultsGridColumns.Time, newRowIdx].Value = TimeStampValues.DateTimeStamp;

                                    int overallCount = 0;
                                    foreach (int classIdx in sensorNodes[mlIndex][laneIndex].Keys)
                                    {
                                        if (!indicesPresent.Contains(classIdx)) indicesPresent.Add(classIdx);
                                        int count = sensorNodes[mlIndex][laneIndex][classIdx];
                                        overallCount += count;

                                        // The class cell is the offset from Class0, so a class
                                        // index must stay within the class columns.
                                        grid[(int)CountResultsGridColumns.Class0 + classIdx, newRowIdx].Value = count;
                                    }
                                    grid[(int)CountResultsGridColumns.Overall, newRowIdx].Value = overallCount;

                                    ++newRowIdx;
                                }
                            }
                        }

                        // hide unused columns
                        for (int c = (int)CountResultsGridColumns.Class0; c < (int)CountResultsGridColumns.Overall; ++c)
                            grid.Columns[c].Visible = indicesPresent.Contains(c - (int)CountResultsGridColumns.Class0);


                        // The non-short-circuit | evaluates both sides. The separator is redrawn
                        // on the first pass, or when the number of total rows changed so that
                        // SeperatorIndex no longer equals newRowIdx + 1.
                        if (!drawnSeperatorLine | SeperatorIndex != newRowIdx + 1)
                        {

                            // draw line between
                            if ((0 < SeperatorIndex) && (SeperatorIndex < grid.Rows.Count))
                            {
                                // Example: with 3 total rows the separator sat at row 3 and
                                // SeperatorIndex was 4. When a fourth total row overwrites row 3,
                                // this resets row 3's grid-coloured background to the default
                                // before a new separator goes in at row 4.
                                grid.Rows[SeperatorIndex - 1].DefaultCellStyle.BackColor = grid.DefaultCellStyle.BackColor;
                            }
                            SeperatorIndex = newRowIdx;
                            // Inserts one blank row, which becomes the separator.
                            grid.Rows.Insert(SeperatorIndex, 1);
                            // A background in the grid-line colour makes the blank row look like a
                            // line.
                            grid.Rows[SeperatorIndex].DefaultCellStyle.BackColor = grid.GridColor;
                            // From here on, SeperatorIndex points to the first interval row.
                            SeperatorIndex++;
                            drawnSeperatorLine = true;
                        }
                    }
                    # region per time span
                    lock (backBuffer_perTimeSpan)
                    {
                        List<int> indicesPresent = new List<int>();
                        int rowIndex = 0;

                        // Each row is an object array with one slot per enum value, so the slot
                        // index equals the column index. Classes not present stay null and export
                        // as empty values.
                        List<System.Array> dataExportlist = new List<System.Array>();
                        foreach (int key in backBuffer_perTimeSpan.Keys)
                        {
                            int sensorID;
                            int busID;

                            int tmrrid;
                            SKey2SensorData(key, out sensorID, out busID);
                            tmrrid = sensorID;
                            settings.bus2SensorKey(key, ref tmrrid);

                            Dictionary<int, Dictionary<int, Dictionary<int, int>>> sensorNodes = backBuffer_perTimeSpan[key];

                            foreach (int mlIndex in sensorNodes.Keys)
                            {
                                foreach (int laneIndex in sensorNodes[mlIndex].Keys)
                                {
                                    int actualLane = laneIndex;
                                    int actualLine = mlIndex;
                                    settings.adjustLaneMLine(tmrrid, busID, ref actualLane, ref actualLine);
                                    object[] rowData = new object[Enum.GetNames(typeof(CountResultsGridColumns)).Length];
                                    rowData[(int)CountResultsGridColumns.UMRRID] = tmrrid;
                                    rowData[(int)CountResultsGridColumns.Bus] = busID;
                                    rowData[(int)CountResultsGridColumns.MeasLine] = TMConfiguratorSettings.SuffixFromKey(actualLine);
                                    rowData[(int)CountResultsGridColumns.ML] = mlIndex;
                                    rowData[(int)CountResultsGridColumns.L] = actualLane < 0 ? (LanesOfZones.ContainsKey(actualLine) ? LanesOfZones[actualLine].ToString() : "-") : actualLane.ToString();
                                    rowData[(int)CountResultsGridColumns.MicroSeconds] = TimeStampValues.MicroSeconds;
                                    rowData[(int)CountResultsGridColumns.Seconds] = TimeStampValues.Seconds;
                                    rowData[(int)CountResultsGridColumns.Time] = TimeStampValues.DateTimeStamp;

                                    int overallCount = 0;
                                    foreach (int classIdx in sensorNodes[mlIndex][laneIndex].Keys)
                                    {
                                        if (!indicesPresent.Contains(classIdx)) indicesPresent.Add(classIdx);
                                        int count = sensorNodes[mlIndex][laneIndex][classIdx];
                                        overallCount += count;

                                        rowData[(int)CountResultsGridColumns.Class0 + classIdx] = count;
                                    }
                                    rowData[(int)CountResultsGridColumns.Overall] = overallCount;

                                    dataExportlist.Add(rowData);
                                    rowData = null;
                                    ++rowIndex;
                                }
                            }
                        }

                        // Export ALL Data to the CSV-File
                        try
                        {
                            // The size check runs before this pass's rows are added, so the buffer
                            // can briefly go above the limit.
                            if (ExportBuffer.Count > maxLineNumberExportBuffer)
                            {
                                lock (ExportBuffer)
                                {
                                    ExportBuffer.RemoveRange(0, removeRange);
                                }
                            }

                            foreach (Array date2Export in dataExportlist)
                            {
                                // ToArray is called once for each queue, so ExportBuffer and
                                // dataExportBuffer hold separate arrays.
                                ArrayList rawDataAsList = new ArrayList();
                                foreach (object item in date2Export)
                                {
                                    rawDataAsList.Add(item);
                                }
                                lock (ExportBuffer)
                                {
                                    ExportBuffer.Add(rawDataAsList.ToArray());
                                }

                                // Interval rows go into the auto-export queue only while auto
                                // export is active, where the cap below applies.
                                if (settings.CountResultsViewerSettings.AutoExportSettings.Active)
                                {
                                    lock (dataExportBuffer)
                                    {
                                        dataExportBuffer.Add(rawDataAsList.ToArray());
                                    }
                                }
                            }
                        }
                        catch { }

                        try
                        {
                            if (settings.CountResultsViewerSettings.AutoExportSettings.Active)
                            {
                                lock (dataExportBuffer)
                                {
                                    // Example: 230 queued rows give an excess of 30, so the 30
                                    // oldest rows are dropped and a log line records the count.
                                    int excess = dataExportBuffer.Count - maxAutoExportQueue;
                                    if (0 < excess)
                                    {
                                        SmartFrame.App.Manager.LogFileManager.Instance.WriteToLogFile("StatisticViewer.ResultsViewControl: queue of pending data too long. Need to drop " + excess.ToString() + " items");
                                        dataExportBuffer.RemoveRange(0, excess);
                                    }
                                }

                                // The worker keeps looping while rows arrive; it stops by itself
                                // only when auto export is inactive and the queue is empty.
                                if (!autoExportBGW.IsBusy)
                                {
                                    autoExportBGW.RunWorkerAsync();
                                }
                            }
                        }
                        catch { }

                        if (btn_ActivateMessages_perTimeSpan.Checked)
                        {

                            // Example: 3 total rows make SeperatorIndex 4, so the grid is capped
                            // at 4 + 30 × 3 = 94 rows.
                            int maxCount = SeperatorIndex + maxGridFactor * (SeperatorIndex-1);

                            // Every row is inserted at SeperatorIndex and pushes the earlier ones
                            // down, so inserting the reversed list C, B, A leaves A, B, C in their
                            // original order. The newest block ends up just under the separator.
                            dataExportlist.Reverse();
                            int queueIndex = 0;
                            foreach (Array data in dataExportlist)
                            {
                                // At the cap, the bottom row, the oldest interval row, is removed
                                // and reused as the inserted row, so the grid stops growing; below
                                // the cap a new row is inserted.
                                DataGridViewRow firstRow = grid.Rows[grid.Rows.Count-1];
                                
                                if (grid.Rows.Count > maxCount)
                                {
                                    grid.Rows.Remove(firstRow);
                                }
                                else
                                {
                                    firstRow = new DataGridViewRow();
                                }

                                grid.Rows.Insert(SeperatorIndex, firstRow);

                                // The inserted row takes the background of the row at queueIndex
                                // (0, 1, 2… from the top), so a reused row does not keep the
                                // colour it had before.
                                grid.Rows[SeperatorIndex].DefaultCellStyle.BackColor = grid.Rows[queueIndex].DefaultCellStyle.BackColor;

                                ++queueIndex;

                                for (int i = 0; i < data.Length; i++)
                                {
                                    grid[i, SeperatorIndex].Value = data.GetValue(i);
                                }
                            }

                            // Colours the first row of the new block orange, so block starts stay
                            // visible as older blocks move down. This is skipped when there is
                            // only one total row (SeperatorIndex 2) or the block has a single row.
                            if (SeperatorIndex != 2 && dataExportlist.Count != 1 && SeperatorIndex < grid.Rows.Count)
                            {
                                grid.Rows[SeperatorIndex].DefaultCellStyle.BackColor = Color.Orange;
                            }

                            dataExportlist.Clear();
                        }
                        // Interval values are cleared after each message, whether or not they
                        // have been shown, so each is exported only once.
                        backBuffer_perTimeSpan.Clear();
                    }
                    #endregion
                }
                catch {}
                finally
                {
                    // Runs even when the catch above swallowed an exception, so the grid never
                    // stays with its layout suspended.
                    grid.ResumeLayout();
                }
            }
        }

        private delegate void UpdateGridDelegate();

        /// <summary>
        /// Hides the two raw timestamp columns by default and widens Time; the switch applies only
        /// to values that CountResultsGridColumns defines.
        /// </summary>
        protected override SmartFrame.Modules.View.TMStatisticViewer.Settings.ColumnSettings InitColumnSettings(object col)
        {
            SmartFrame.Modules.View.TMStatisticViewer.Settings.ColumnSettings columnSetting = base.InitColumnSettings(col);

            if (Enum.IsDefined(typeof(CountResultsGridColumns), col))
            {
                switch ((CountResultsGridColumns)col)
                {
                    case CountResultsGridColumns.MicroSeconds:
                        columnSetting.Visible = false;
                        break;
                    case CountResultsGridColumns.Seconds:
                        columnSetting.Visible = false;
                        break;
                    case CountResultsGridColumns.Time:
                        columnSetting.Width = 100;
                        break;
                }
            }
            columnSetting.HeaderText = GetHeaderText(col);

            return columnSetting;
        }

        /// <summary>
        /// Class5 is never passed to the base, in line with the other places that keep Class5
        /// hidden.
        /// </summary>
        protected override void AddColVisible(int colID, object item)
        {
            if (colID != (int)CountResultsGridColumns.Class5)
                base.AddColVisible(colID, item);
        }

        /// <summary>
        /// Puts the button text back to its create state, which is what btnManualExport_Click
        /// checks to decide between starting and cancelling.
        /// </summary>
        private void BackBufferExportBWG_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Invoke(new Action(() => { btnManualExport.Text = SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CreateCSVManuell; }));
        }

        /// <summary>
        /// Writes every row of ExportBuffer to CSV, splitting file names by bus or device ID when
        /// the settings ask for it. It holds the ExportBuffer lock for the whole pass, so
        /// UpdateGrid cannot add or trim rows while the list is enumerated. A new file is opened
        /// for appending and gets a header; every line is flushed. On an exception it reports a
        /// warning and clears PerVehicleGridSettings.AutoExportSettings.Active.
        /// </summary>
        private void BackBufferExportBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            string fileName = e.Argument as string;

            if (string.IsNullOrEmpty(fileName))
                return;

            try
            {
                lock (ExportBuffer)
                {
                    foreach (Array dataToExport in ExportBuffer)
                    {
                        // Stops on CancelAsync and marks the result as cancelled; finally still
                        // closes the files.
                        if (backBufferExportBGW.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }

                        string tmpFileName = fileName;

                        if (settings.SplitFileForBusNo)
                        {
                            tmpFileName = SmartFrame.Basic.FileUtil.AdjustFileNameForBusNo(tmpFileName, Convert.ToInt16(dataToExport.GetValue(Convert.ToInt32(CountResultsGridColumns.Bus))));
                        }

                        if (settings.SplitFileForDeviceID)
                        {
                            tmpFileName = SmartFrame.Basic.FileUtil.AdjustFileNameForDeviceId(tmpFileName, Convert.ToInt16(dataToExport.GetValue(Convert.ToInt32(CountResultsGridColumns.UMRRID))));
                        }

                        // The writer dictionary is shared with the auto-export worker, so each
                        // open-and-write step holds its lock.
                        lock (exportFiles)
                        {
                            if (!exportFiles.ContainsKey(tmpFileName))
                            {
                                StreamWriter sw = new StreamWriter(tmpFileName, true);
                                exportFiles.Add(tmpFileName, sw);
                                CreateHeader(sw);
                            }

                            exportFiles[tmpFileName].Write(GetOutputLine(dataToExport));
                            exportFiles[tmpFileName].Flush();
                        }

                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                settings.PerVehicleGridSettings.AutoExportSettings.Active = false;
            }
            finally
            {
                // Closes and removes each open writer whose name without extension starts with
                // that of fileName, which includes its bus or device variants.
                CloseExportFiles(fileName);
            }
        }

        /// <summary>
        /// The button's text holds the export state: the create text starts an export and the
        /// cancel text stops it, and BackBufferExportBWG_Complete restores the create text.
        /// </summary>
        private void btnManualExport_Click(object sender, EventArgs e)
        {
            if (btnManualExport.Text == SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CreateCSVManuell)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "CSV file (*.csv) |*.csv;";
                saveFileDialog.DefaultExt = "csv";
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The worker gets this base name, and the cleanup below uses it to match files
                    // by prefix.
                    string baseFileName = FileUtil.GetBaseFileNameForBusNoDevice(saveFileDialog.FileName);

                    // If an export is still running and writing the chosen file, it is cancelled.
                    // The code then waits for the worker (limit 10000), and the partial files
                    // sharing the base name are deleted.
                    if (backBufferExportBGW.IsBusy)
                    {
                        List<string> oldFileNames = new List<string>();

                        lock (backBuffer)
                        {
                            lock (exportFiles)
                            {
                                if (exportFiles.ContainsKey(saveFileDialog.FileName))
                                {
                                    backBufferExportBGW.CancelAsync();
                                    oldFileNames = exportFiles.Keys.Where(name => Path.GetFileNameWithoutExtension(name).StartsWith(Path.GetFileNameWithoutExtension(baseFileName))).ToList();
                                }
                            }
                        }

                        HMIUtil.FriendlyWaitFor(() => { return !backBufferExportBGW.IsBusy; }, 10000);

                        foreach (string filename in oldFileNames)
                        {
                            if (File.Exists(filename))
                            {
                                File.Delete(filename);
                            }
                        }
                    }

                    try
                    {
                        // The worker opens files for appending, so an old file of the same name is
                        // deleted first; failures are ignored.
                        if (File.Exists(saveFileDialog.FileName))
                        {
                            File.Delete(saveFileDialog.FileName);
                        }
                    }
                    catch { }


                    // Starts only when no export is running, but the text below switches to the
                    // cancel state either way.
                    if (!backBufferExportBGW.IsBusy)
                    {
                        backBufferExportBGW.RunWorkerAsync(baseFileName);
                    }

                    btnManualExport.Text = SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CancelCSVManuell;
                }
            }
            else if (btnManualExport.Text == SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CancelCSVManuell)
            {
                // The constructor enables cancellation, so this always requests it; the text goes
                // back at once without waiting for the worker.
                if (backBufferExportBGW.WorkerSupportsCancellation)
                {
                    backBufferExportBGW.CancelAsync();
                }
                btnManualExport.Text = SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CreateCSVManuell;
            }
        }

        /// <summary>
        /// Uses the same ExportData filter as GetOutputLine, so the header columns line up with the
        /// data columns. The string already ends in NewLine and WriteLine adds another, so a blank
        /// line follows the header.
        /// </summary>
        private void CreateHeader(StreamWriter sw)
        {
            string headerString = "";

            foreach (object item in Enum.GetValues(typeof(CountResultsGridColumns)))
            {
                if (ExportData((CountResultsGridColumns)item))
                {
                    headerString += GetHeaderText(item) + splitString;
                }
            }

            headerString += Environment.NewLine;
            sw.WriteLine(headerString);
        }
        
        /// <summary>
        /// Position i of the row maps to the enum value at position i, and ExportData decides
        /// whether that value is written. A null becomes an empty field, so a row of 12, 3, null
        /// gives "12; 3; ; ".
        /// </summary>
        private string GetOutputLine(Array dataToExport)
        {
            int dataCount = 0;
            StringBuilder stringBuilder = new StringBuilder();
            Array dataValues = Enum.GetValues(typeof(CountResultsGridColumns));

            for (int i = 0; i < dataToExport.Length; i++)
            {
                if (ExportData((CountResultsGridColumns)dataValues.GetValue(i)))
                {
                    stringBuilder.Append(dataToExport.GetValue(i) + splitString);
                }
            }

            stringBuilder.AppendLine();

            dataCount += 1;

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Bus and UMRRID: with ExportVisibleColumns they are exported when visible, and without it
        /// only when AddExtendedData is set. Other columns: with ExportVisibleColumns they must be
        /// visible and pass isValidTypeClass; without it they are always exported.
        /// </summary>
        private bool ExportData(CountResultsGridColumns type)
        {
            if (type == CountResultsGridColumns.Bus)
            {
                return ((settings.ExportVisibleColumns && gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) || (!(settings.ExportVisibleColumns) && settings.AddExtendedData));
            }
            else if ( type == CountResultsGridColumns.UMRRID )
            {
                return ((settings.ExportVisibleColumns && gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) || (!(settings.ExportVisibleColumns) && settings.AddExtendedData));
            }
            else
            {
                return ((settings.ExportVisibleColumns && gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) && isValidTypeClass(type)) || (!(settings.ExportVisibleColumns));
            }
        }

        /// <summary>
        /// Non-class columns always pass. A class column needs its visible setting, must not be
        /// Class5, and needs its bit set in usedClasses; Class5 fails even when its bit is set.
        /// </summary>
        private bool isValidTypeClass(CountResultsGridColumns type)
        {
            TMStatisticViewerForm parentForm = this.ParentForm as TMStatisticViewerForm;
            return Convert.ToInt32(type) < Convert.ToInt32(CountResultsGridColumns.Class0) 
                    || Convert.ToInt32(type) > Convert.ToInt32(CountResultsGridColumns.Class8)
                    || (gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible 
                        && type != CountResultsGridColumns.Class5 
                        && CalcUtil.IsBitSet(parentForm.usedClasses, Convert.ToInt32(type) - Convert.ToInt32(CountResultsGridColumns.Class0)));
        }

        /// <summary>
        /// Writers are collected first and removed afterwards, because removing keys while
        /// enumerating the dictionary would throw. Any open writer whose name without extension
        /// starts with fileName's is closed, whichever worker opened it.
        /// </summary>
        private void CloseExportFiles(string fileName)
        {
            // Make a lock so it's not possible to have a running export while closing
            lock (exportFiles)
            {
                List<string> filenames = new List<string>();

                foreach (string name in exportFiles.Keys)
                {
                    if (Path.GetFileNameWithoutExtension(name).StartsWith(Path.GetFileNameWithoutExtension(fileName)))
                    {
                        exportFiles[name].Close();
                        filenames.Add(name);
                    }
                }

                foreach (string name in filenames)
                {
                    if (exportFiles.ContainsKey(name))
                    {
                        exportFiles.Remove(name);
                    }
                }
            }
        }

        /// <summary>
        /// Without a storing folder it warns, turns auto export off in the settings and in the
        /// checkbox, and leaves currentAutoExportFilename as it was. Otherwise the name is
        /// TMResultMessages_AutoExport_ followed by a date and a time (year, month, day, then hour,
        /// minute, second) in the storing folder.
        /// </summary>
        private void CreateAutoExportFilename(string dateTimeString, uint seconds, uint microSeconds)
        {
            if (settings.CountResultsViewerSettings.AutoExportSettings.StoringFolder == string.Empty)
            {
                ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.stringNoExportFolderSet, SwitchLevel.Warning);
                
                settings.CountResultsViewerSettings.AutoExportSettings.Active = false;

                DeactivateAutoExport();

                return;
            }

            string filename = "";

            if (dateTimeString == string.Empty)
            {
                string actualDate = DateTime.Now.Year.ToString() 
                                    + DateTime.Now.Month.ToString("D2") 
                                    + DateTime.Now.Day.ToString("D2");

                string actualTime = DateTime.Now.Hour.ToString("D2") 
                                    + DateTime.Now.Minute.ToString("D2")
                                    + DateTime.Now.Second.ToString("D2");

                filename = settings.CountResultsViewerSettings.AutoExportSettings.StoringFolder
                            + "\\TMResultMessages_AutoExport_"
                            + actualDate + "_" + actualTime + ".csv";
            }
            else
            {
                // Example: seconds 2 and microSeconds 500 give 2 × 10,000,000 + 500 × 10 =
                // 20,005,000 ticks past the 1970 base. The uint is widened to long before the
                // multiply.
                long timeStampInTicks = seconds * TimeSpan.TicksPerSecond;
                long microSecondsInTicks = microSeconds * 10L;
                DateTime convertedTimestamp = new DateTime(timeStampInTicks 
                                                            + microSecondsInTicks
                                                            + new DateTime(1970, 1, 1).Ticks);
                // The built DateTime has an unspecified kind, which ToLocalTime treats as UTC, so
                // the file name shows local time.
                DateTime convertedSystemTime = convertedTimestamp.ToLocalTime();
                string time = convertedSystemTime.Year.ToString()
                                    + convertedSystemTime.Month.ToString("D2")
                                    + convertedSystemTime.Day.ToString("D2")
                                    + "_"
                                    + convertedSystemTime.Hour.ToString("D2")
                                    + convertedSystemTime.Minute.ToString("D2")
                                    + convertedSystemTime.Second.ToString("D2");

                filename = settings.CountResultsViewerSettings.AutoExportSettings.StoringFolder
                            + "\\TMResultMessages_AutoExport_"
                            + time + ".csv";
            }

            currentAutoExportFilename = filename;
        }

        private delegate void DeactivateAutoExportDelegate();

        /// <summary>
        /// CreateAutoExportFilename calls this from the worker thread, so the change is sent to the
        /// UI thread. Unchecking runs chkAutoExport_CheckedChanged, which stops the timer and
        /// re-enables the Setup button.
        /// </summary>
        private void DeactivateAutoExport()
        {
            if (chkAutoExportActive.InvokeRequired)
                chkAutoExportActive.BeginInvoke(new DeactivateAutoExportDelegate(DeactivateAutoExport));
            else
                chkAutoExportActive.Checked = false;
        }

        /// <summary>
        /// When the extended-data option changes, the flag makes the auto-export worker write a
        /// fresh header line before its next row, because the exported columns may have changed.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("AddExtendedData" == e.PropertyName)
            {
                gridSettings.ChangeColumn = true;
            }
        }

        /// <summary>
        /// Takes one row per loop from the front of the queue under its lock, then writes it under
        /// the exportFiles lock. A file name is built when none is current, and a header is written
        /// for a new file or after a column change. The loop ends when auto export is off and the
        /// queue is empty. On an exception it switches auto export off on the UI thread and reports
        /// a warning.
        /// </summary>
        private void autoExportBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (!autoExportBGW.CancellationPending)
                {
                    Array dataToExport = null;

                    lock (dataExportBuffer)
                    {
                        if (!settings.CountResultsViewerSettings.AutoExportSettings.Active
                            && dataExportBuffer.Count == 0)
                        {
                            break;
                        }

                        while ((dataToExport == null) && (0 < dataExportBuffer.Count))
                        {
                            dataToExport = dataExportBuffer[0];
                            dataExportBuffer.RemoveAt(0);
                        }
                    }

                    if (dataToExport != null)
                    {
                        Dictionary<string, StreamWriter> tmp = exportFiles;
                        lock (tmp)
                        {
                            try
                            {
                                // The timer clears the name at each interval, so the first row
                                // after a tick creates a new timestamped file.
                                if (currentAutoExportFilename == string.Empty)
                                {
                                    CreateAutoExportFilename(TimeStampValues.DateTimeStamp, TimeStampValues.Seconds, TimeStampValues.MicroSeconds);
                                }
                            }
                            catch { }

                            string tmpFileName = currentAutoExportFilename;

                            if (settings.SplitFileForBusNo)
                            {
                                tmpFileName = SmartFrame.Basic.FileUtil.AdjustFileNameForBusNo(tmpFileName, Convert.ToInt16(dataToExport.GetValue(Convert.ToInt32(CountResultsGridColumns.Bus))));
                            }

                            if (settings.SplitFileForDeviceID)
                            {
                                tmpFileName = SmartFrame.Basic.FileUtil.AdjustFileNameForDeviceId(tmpFileName, Convert.ToInt16(dataToExport.GetValue(Convert.ToInt32(CountResultsGridColumns.UMRRID))));
                            }

                            if (!exportFiles.ContainsKey(tmpFileName))
                            {
                                StreamWriter sw = new StreamWriter(tmpFileName, true);
                                exportFiles.Add(tmpFileName, sw);
                                CreateHeader(exportFiles[tmpFileName]);
                            }

                            // A header is written into the current file as well, so rows after a
                            // column change follow a matching header.
                            if (gridSettings.ChangeColumn)
                            {
                                CreateHeader(exportFiles[tmpFileName]);
                                gridSettings.ChangeColumn = false;
                            }

                            exportFiles[tmpFileName].Write(GetOutputLine(dataToExport));
                            exportFiles[tmpFileName].Flush();
                        }
                    }

                    // Sleeps only when the queue is empty; with rows pending, Sleep(0) gives up
                    // the time slice and the loop continues.
                    Thread.Sleep((dataExportBuffer.Count == 0) ? checkIntervall : 0);
                }
            }
            catch (Exception exc)
            {
                this.Invoke(new DisableExportInvokeDelegate(DisableExport));
                ErrorManager.Instance.HandleException(exc, SwitchLevel.Warning);
            }
            finally
            {
                // Make a lock so it's not possible to have a running export while closing
                Dictionary<string, StreamWriter> tmp = exportFiles;
                lock (tmp)
                {
                    // Closes every writer in the dictionary, including any opened by the manual
                    // export, and empties it.
                    foreach (StreamWriter sw in exportFiles.Values)
                    {
                        try
                        {
                            sw.Close();
                        }
                        catch { }
                    }
                    exportFiles.Clear();
                }
            }
        }

        private delegate void DisableExportInvokeDelegate();

        /// <summary>
        /// Unchecking runs chkAutoExport_CheckedChanged, which stops the timer; the setting is then
        /// set to false directly.
        /// </summary>
        private void DisableExport()
        {
            chkAutoExportActive.Checked = false;
            settings.CountResultsViewerSettings.AutoExportSettings.Active = false;
        }

        /// <summary>
        /// Also called directly by SetSettings and the checkbox handler to start the cycle. While
        /// auto export is active, it closes the current file's writers and clears the name, so the
        /// worker starts a new file. It then restarts the timer: an interval of 15 minutes gives
        /// 900000 ms. An interval of 0 is rejected by Timer; the catch then clears the name and the
        /// timer stays stopped.
        /// </summary>
        private void autoExportTimer_Tick(object sender, EventArgs e)
        {
            lock (currentAutoExportFilename)
            {
                try
                {
                    autoExportTimer.Stop();

                    if (settings.CountResultsViewerSettings.AutoExportSettings.Active)
                    {
                        CloseExportFiles(currentAutoExportFilename);
                        currentAutoExportFilename = string.Empty;
                        autoExportTimer.Interval = (settings.CountResultsViewerSettings.AutoExportSettings.NewFileCreationInterval * 60 * 1000);
                        autoExportTimer.Start();
                    }
                }
                catch
                {
                    currentAutoExportFilename = string.Empty;
                }
            }
        }

        /// <summary>
        /// Edits the auto-export settings in a property dialog; the button is disabled while auto
        /// export is active, so the settings cannot change during a run.
        /// </summary>
        private void btnSetupAutoExport_Click(object sender, EventArgs e)
        {
            PropertyEditor propEdit = new PropertyEditor();
            if (propEdit.SetPropertyObject(settings.CountResultsViewerSettings.AutoExportSettings))
            {
                propEdit.ShowDialog();
            }
        }

        /// <summary>
        /// Turning auto export on without a storing folder is refused by unchecking the box again.
        /// That re-enters this handler with Checked false, so the else branch stores Active = false
        /// and stops the timer.
        /// </summary>
        private void chkAutoExport_CheckedChanged(object sender, EventArgs e)
        {
            if (settings.CountResultsViewerSettings.AutoExportSettings.StoringFolder == string.Empty 
                && chkAutoExportActive.Checked)
            {
                chkAutoExportActive.Checked = false;
                ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.stringNoExportFolderSet, SwitchLevel.Warning);
            }
            else
            {
                settings.CountResultsViewerSettings.AutoExportSettings.Active = chkAutoExportActive.Checked;

                btnSetupAutoExport.Enabled = !chkAutoExportActive.Checked;

                if (settings.CountResultsViewerSettings.AutoExportSettings.Active)
                {
                    autoExportTimer_Tick(this, EventArgs.Empty);
                }
                else
                {
                    autoExportTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Stores the checkbox state, which the Load handler restores and UpdateGrid checks before
        /// it shows interval rows.
        /// </summary>
        private void ShowIntervallResults_CheckedChanged(object sender, EventArgs e)
        {
            settings.CountResultsViewerSettings.activateIntervallMessages = btn_ActivateMessages_perTimeSpan.Checked;
        }
        #endregion

    }
}
