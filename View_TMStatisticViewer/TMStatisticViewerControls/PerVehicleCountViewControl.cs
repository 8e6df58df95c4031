/*
 * Shows per-vehicle detection records in a grid of at most 300 rows, keeps a bounded history for
 * manual CSV export, and streams records to time-stamped CSV files while periodic export is on.
 * HandleNewData is the entry point: it builds one record and hands it to the history list, the
 * grid queue and, when periodic export is active, the export queue. Manual export runs on one
 * background worker that writes the history to one or more files and clears it on success.
 * Periodic export runs on a second worker that drains the export queue one record at a time, while
 * a timer rotates the target file name. Both workers write through the shared exportFiles
 * dictionary, and code that holds both locks takes backBuffer first, then exportFiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Linq;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Util;
using SmartFrame.Modules.View.TMConfigurator;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    public partial class PerVehicleCountViewControl : PerVehicleCountViewControlProxy
    {
        /// <summary>
        /// Delegate types used with Invoke or BeginInvoke to run grid refreshes, checkbox updates
        /// and export shutdown on the UI thread.
        /// </summary>
        delegate void UpdateGridUIDelegate();
        delegate void DeactivateAutoExportDelegate();
        delegate void DisableExportInvokeDelegate();

        #region Constants
        /// <summary>
        /// Serves two purposes: the memory check in UpdateBackBuffer runs when the count is a
        /// multiple of this value, and it is also the number of oldest entries dropped per trim.
        /// </summary>
        private const int checkIntervall = 500;
        /// <summary>
        /// Upper bound on backBuffer entries; crossing it trims the list to maxCount -
        /// checkIntervall entries.
        /// </summary>
        private const int maxCount = 10000;
        /// <summary>
        /// Byte budget for the summed CalculateSize values of backBuffer, 5,242,880.
        /// </summary>
        private const int maxMemory2Use = 5 * 1024 * 1024; // 5MB
        /// <summary>
        /// Number of queued periodic-export records above which the oldest are dropped before a new
        /// one is added.
        /// </summary>
        private const int maxAutoExportQueue = 200;

        #endregion

        #region Member-Variables

        /// <summary>
        /// Created lazily by the first UpdateGrid call and reused for every later record.
        /// </summary>
        private Delayer delayer = null;

        /// <summary>
        /// Record history for manual export, guarded by a lock on itself; it is cleared only after
        /// an export that was neither cancelled nor failed.
        /// </summary>
        private List<PerVehicleCountDataToDisplay> backBuffer = new List<PerVehicleCountDataToDisplay>();
        /// <summary>
        /// Records waiting for the next grid refresh; UpdateGridUI copies and empties it under its
        /// lock.
        /// </summary>
        private List<PerVehicleCountDataToDisplay> gridBuffer = new List<PerVehicleCountDataToDisplay>();
        /// <summary>
        /// Maximum number of grid rows, and also the maximum number of records inserted by one
        /// refresh.
        /// </summary>
        private const int nbOfRows = 300;

        /// <summary>
        /// Runs the manual export with the chosen file path as its argument.
        /// </summary>
        private BackgroundWorker backBufferExportBGW = new BackgroundWorker();
        
        // Autoexport
        private System.Windows.Forms.Timer autoExportTimer = new System.Windows.Forms.Timer();
        
        /// <summary>
        /// Path of the current periodic export file. Empty means no name has been built yet, so the
        /// export worker builds one before writing; the timer handler resets it to empty on
        /// failure.
        /// </summary>
        private string currentAutoExportFilename = String.Empty;

        /// <summary>
        /// Drains dataExportBuffer; UpdateExportBuffer starts it whenever it is idle.
        /// </summary>
        private BackgroundWorker autoExportBGW = new BackgroundWorker();

        // a list of files we are flushing data to
        private Dictionary<string, StreamWriter> exportFiles = new Dictionary<string, StreamWriter>();
        /// <summary>
        /// FIFO queue between HandleNewData and the periodic export worker, guarded by a lock on
        /// itself.
        /// </summary>
        private List<PerVehicleCountDataToDisplay> dataExportBuffer = new List<PerVehicleCountDataToDisplay>();
        
        #endregion

        #region Constructor

        // Konstruktor
        public PerVehicleCountViewControl()
            : base()
        {
            // The group boxes created by InitializeComponent are then re-parented into
            // flpControls, which removes them from this control's own control collection.
            InitializeComponent();
            this.flpControls.Controls.Add(grpManualExport);
            this.flpControls.Controls.Add(grpPeriodicExport);
            // The tick handler closes the current periodic files and starts new ones; it sets its
            // own interval each time.
            autoExportTimer.Tick += new EventHandler(autoExportTimer_Tick);
            autoExportBGW.DoWork += new DoWorkEventHandler(autoExportBGW_DoWork);
            // Cancellation is needed both by the cancel button and by a new manual export aimed at
            // a file that is already open.
            backBufferExportBGW.WorkerSupportsCancellation = true;
            backBufferExportBGW.DoWork += new DoWorkEventHandler(BackBufferExportBGW_DoWork);
            backBufferExportBGW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackBufferExportBWG_Complete);
        }
        #endregion

        /// <summary>
        /// The base settings are applied first, then the per-vehicle grid settings are picked.
        /// Setting the checkbox raises CheckedChanged only if its value actually changes, and that
        /// handler then starts or stops periodic export.
        /// </summary>
        public override void SetSettings(TMStatisticViewerSettings settings)
        {
            base.SetSettings(settings);
            gridSettings = settings.PerVehicleGridSettings;
            chkAutoExportActive.Checked = settings.PerVehicleGridSettings.AutoExportSettings.Active;
        }

        #region Form-Event-Handlers
        /// <summary>
        /// Subscribes to settings changes so that toggling extended data forces a new export
        /// header.
        /// </summary>
        private void PerVehicleCountViewControl_Load(object sender, EventArgs e)
        {
            if (settings != null)
            {
                // use that for settings changes
                this.settings.PropertyChanged += settings_PropertyChanged; 
            }

            // A stored folder that no longer exists is cleared, so turning on periodic export
            // reports a missing folder through the empty-folder check.
            if (settings != null && !Directory.Exists(settings.PerVehicleGridSettings.AutoExportSettings.StoringFolder))
            {
                settings.PerVehicleGridSettings.AutoExportSettings.StoringFolder = "";
            }
        }
        #endregion

        #region Form-Methoden
        /// <summary>
        /// Called once per detected vehicle, and every record goes to the history and the grid
        /// queue.
        /// </summary>
        internal void HandleNewData(int UMRRID, int busNr, int MilliSecs, int Seconds, int ObjectNumber, int ObjectID, int L, int mLine, int Class, float Speed, float Heading, int Lane, float ObjectLength, int SensorKey)
        {
            // adjustLaneMLine changes these copies by ref, so the record carries both the adjusted
            // values and the raw mLine and Lane.
            int newL = L;
            int newMLine = mLine;
            settings.adjustLaneMLine(UMRRID, busNr, ref newL, ref newMLine);

            // Convert.ToUInt32 throws an OverflowException for negative MilliSecs or Seconds, and
            // in that case none of the buffers receive the record.
            PerVehicleCountDataToDisplay tmpPVCData = new PerVehicleCountDataToDisplay(UMRRID, busNr, Convert.ToUInt32(MilliSecs), Convert.ToUInt32(Seconds),
                                                        ObjectNumber, ObjectID, newL, mLine, Class, Speed, Heading, Lane, newMLine, ObjectLength, SensorKey);

            UpdateBackBuffer(tmpPVCData);
            UpdateGrid(tmpPVCData);

            // The export queue is filled only while periodic export is active; UpdateExportBuffer
            // checks the flag again on its own.
            if (settings.PerVehicleGridSettings.AutoExportSettings.Active)
            {
                UpdateExportBuffer(tmpPVCData); 
            }
        }

        /// <summary>
        /// Clears the history, the pending grid records and the visible rows. The periodic export
        /// queue and any open export files are not touched.
        /// </summary>
        public override void ClearData()
        {
            lock (backBuffer)
            {
                backBuffer.Clear();
            }

            lock (gridBuffer)
            {
                gridBuffer.Clear();
            }

            grid.Rows.Clear();
        }

        /// <summary>
        /// Bounds the history twice: by entry count on every add, and by summed size on every count
        /// that is a multiple of checkIntervall.
        /// </summary>
        private void UpdateBackBuffer(PerVehicleCountDataToDisplay dataToDisplay)
        {
            lock (backBuffer)
            {
                backBuffer.Add(dataToDisplay);

                // limit the number of buffered items
                if (backBuffer.Count > maxCount)
                {
                    // Example: at 10,001 entries this removes 10,001 - 10,000 + 500 = 501 of the
                    // oldest, leaving 9,500. Because 9,500 is a multiple of 500, the memory check
                    // runs straight away.
                    backBuffer.RemoveRange(0, backBuffer.Count - maxCount + checkIntervall);
                }

                // limit the memory used by the buffer
                if (backBuffer.Count % checkIntervall == 0)
                {
                    // The sum starts at the oldest entry and the scan stops at the first point
                    // where the running total passes the budget.
                    long size = 0;
                    foreach (PerVehicleCountDataToDisplay PVCData in backBuffer)
                    {
                        size += PVCData.CalculateSize();
                        if (size > maxMemory2Use)
                        {
                            // Each check drops only the 500 oldest entries and then returns, so
                            // the total can stay above the budget until later checks trim more.
                            backBuffer.RemoveRange(0, checkIntervall);
                            return;
                        }
                    }
                }
            }
        }

        #region manual export
        /// <summary>
        /// The button works as a start/cancel toggle, chosen by comparing its text with the two
        /// resource strings.
        /// </summary>
        private void btnManualExport_Click(object sender, EventArgs e)
        {
            if (this.btnManualExport.Text == Properties.Resources.str_CreateCSVManuell)
            {
                SaveFileDialog sfdManualExportFile = new SaveFileDialog();

                sfdManualExportFile.Filter = "CSV file (*.csv) |*.csv;";
                sfdManualExportFile.DefaultExt = "csv";

                if (sfdManualExportFile.ShowDialog(this) == DialogResult.OK)
                {
                    string fileName = FileUtil.GetBaseFileNameForBusNoDevice(sfdManualExportFile.FileName);
                    // A previous manual export is still running. Open files that do not belong to
                    // the current periodic export are noted for deletion; if no periodic name
                    // exists, every open file is noted. The worker is cancelled only if the chosen
                    // path is itself open.
                    if (backBufferExportBGW.IsBusy)
                    {
                        // A file is kept when its name without extension starts with the periodic
                        // file's name without extension.
                        List<string> fileNames = exportFiles.Keys.Where(k => currentAutoExportFilename == String.Empty ||
                            !Path.GetFileNameWithoutExtension(k).StartsWith(Path.GetFileNameWithoutExtension(currentAutoExportFilename))).ToList();
                        // Both locks are taken in the same order used by CloseExportFiles, so the
                        // check sees the dictionary while the worker is not between records.
                        lock (backBuffer)
                        {
                            lock (exportFiles)
                            {
                                if (exportFiles.ContainsKey(sfdManualExportFile.FileName))
                                {
                                    backBufferExportBGW.CancelAsync();
                                }
                            }
                        }
                        // Waits while keeping the UI responsive, using maxCount as the limit
                        // passed to FriendlyWaitFor, before deleting the noted files.
                        HMIUtil.FriendlyWaitFor(() => !backBufferExportBGW.IsBusy, maxCount);
                        foreach (string fileToDelete in fileNames)
                        {
                            if (System.IO.File.Exists(fileToDelete))
                            {
                                System.IO.File.Delete(fileToDelete);
                            }
                        }
                    }
                    // The first delete attempt swallows any error. The unguarded attempt below
                    // then lets an exception leave the click handler if the file still exists and
                    // cannot be deleted.
                    try
                    {
                        if (System.IO.File.Exists(sfdManualExportFile.FileName))
                        {
                            System.IO.File.Delete(sfdManualExportFile.FileName);
                        }
                    }
                    catch
                    {
                    }

                    if (System.IO.File.Exists(sfdManualExportFile.FileName))
                    {
                        System.IO.File.Delete(sfdManualExportFile.FileName);
                    }

                    // If the worker is still busy after the wait, no new export starts, yet the
                    // button text still switches to cancel.
                    if (!backBufferExportBGW.IsBusy)
                    {
                        backBufferExportBGW.RunWorkerAsync(sfdManualExportFile.FileName);
                    }
                    btnManualExport.Text = Properties.Resources.str_CancelCSVManuell;
                }
            }
            else if (btnManualExport.Text == Properties.Resources.str_CancelCSVManuell)
            {
                // The constructor sets cancellation support, so this check passes. Cancellation is
                // cooperative: DoWork checks it before each record.
                if (backBufferExportBGW.WorkerSupportsCancellation)
                {
                    backBufferExportBGW.CancelAsync();
                }
                btnManualExport.Text = Properties.Resources.str_CreateCSVManuell;
            }
        }

        /// <summary>
        /// Resets the button text on the UI thread after success, cancellation or failure alike.
        /// </summary>
        private void BackBufferExportBWG_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                btnManualExport.Text = Properties.Resources.str_CreateCSVManuell;
            }));
        }

        /// <summary>
        /// For each history record, the target file is chosen, its writer is opened on first use
        /// and given a header, and one flushed line is written. On success the history is cleared,
        /// and in every case the files based on the chosen name are closed.
        /// </summary>
        private void BackBufferExportBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            string filename = e.Argument as string;

            // A missing or non-string argument writes nothing, but the completed handler still
            // resets the button.
            if (String.IsNullOrEmpty(filename))
            {
                return;
            }

            bool failed = false;
            try
            {
                // The history lock is held for the whole export, so UpdateBackBuffer calls from
                // HandleNewData wait until the export ends.
                lock (backBuffer)
                {
                    foreach (PerVehicleCountDataToDisplay PVCData in backBuffer)
                    {
                        if (backBufferExportBGW.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }

                        // Both split settings can apply, each adjusting the name produced by the
                        // step before, so one export can spread over several files.
                        string tmpFilename = filename;
                        if (settings.SplitFileForBusNo)
                        {
                            tmpFilename = FileUtil.AdjustFileNameForBusNo(tmpFilename, PVCData.BusNo);
                        }
                        if (settings.SplitFileForDeviceID)
                        {

                            tmpFilename = FileUtil.AdjustFileNameForDeviceId(tmpFilename, PVCData.UMRRID);
                        }
                        lock (exportFiles)
                        {
                            if (!exportFiles.ContainsKey(tmpFilename))
                            {
                                // The writer opens in append mode; the click handler deletes the
                                // chosen file beforehand, so that file starts fresh.
                                StreamWriter sw = new StreamWriter(tmpFilename, true);
                                exportFiles.Add(tmpFilename, sw);
                                // A header goes only into files newly opened in the dictionary; a
                                // writer already opened by periodic export receives lines without
                                // a new header.
                                CreateHeader(sw);
                            }
                            // ExportData is passed in as the column filter, so each data line
                            // matches the columns listed in the header.
                            exportFiles[tmpFilename].Write(
                                PVCData.GetOutputLine(
                                    ExportData,
                                    this.ParentForm as TMStatisticViewerForm));
                            exportFiles[tmpFilename].Flush();
                        }

                        // give other threads/forms change to update UI
                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                failed = true;
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
            finally
            {
                // A failed export also keeps the history, because failed blocks the clear.
                if (!e.Cancel && !failed)  // if cancelled: let user decide wether to clear 
                {
                    lock (backBuffer)
                    {
                        backBuffer.Clear();
                    }
                }

                // Every open writer whose name without extension starts with the chosen name is
                // closed. For example, closing for data.csv also closes data2.csv.
                CloseExportFiles(filename);
            }
        }

        #endregion

        /// <summary>
        /// The cast requires col to be a PerVehicleCountGridColumns value; unit-dependent headers
        /// are built by the helper below.
        /// </summary>
        protected override string GetHeaderText(object col)
        {
            return GetHeaderFromTMConfigurator((PerVehicleCountGridColumns)col);
        }

        /// <summary>
        /// UnitSpeed borrows the Speed caption and adds the current display unit. Speed is labelled
        /// with km/h whatever the display unit is, and ObjectLength adds the current length unit.
        /// </summary>
        private string GetHeaderFromTMConfigurator(PerVehicleCountGridColumns col)
        {
            if (col == PerVehicleCountGridColumns.UnitSpeed)
            {
                return base.GetHeaderText(PerVehicleCountGridColumns.Speed) + " " + HMIUnitConverter.speedHourConverter.UnitTextEmbraced;

            }
            else if (col == PerVehicleCountGridColumns.Speed)
            {
                return base.GetHeaderText(col) + " [" + SpeedTypeConverter.Unit2Text(HMIUnitConverter.SpeedUnits.KiloMeterHour) + "]";
            }
            else if (col == PerVehicleCountGridColumns.ObjectLength)
            {
                return base.GetHeaderText(col) + " " + HMIUnitConverter.lengthHeightConverter.UnitTextEmbraced;
            }
            else
            {
                return base.GetHeaderText(col);
            }
        }

        /// <summary>
        /// Columns are visited in ascending enum value order. Each selected caption is followed by
        /// "; ", so the line ends with a trailing separator.
        /// </summary>
        private void CreateHeader(StreamWriter sw)
        {
            string headerLine = "";

            foreach (var enumVal in Enum.GetValues(typeof(PerVehicleCountGridColumns)))
            {
                if (ExportData((PerVehicleCountGridColumns)enumVal))
                {
                    headerLine += GetHeaderText(enumVal) + "; ";
                }
            }
            sw.WriteLine(headerLine);
        }
        /// <summary>
        /// With ExportVisibleColumns on, a column is exported only when it is visible in the grid
        /// settings, indexed by its enum value. With it off, every column is exported except BusNo,
        /// which then depends on AddExtendedData.
        /// </summary>
        private bool ExportData(PerVehicleCountGridColumns type)
        {
            if (type == PerVehicleCountGridColumns.BusNo)
            {
                return (this.settings.ExportVisibleColumns && this.gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) ||
                        (!this.settings.ExportVisibleColumns && this.settings.AddExtendedData);
            }
            else
            {
                return (this.settings.ExportVisibleColumns && this.gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) ||
                       !this.settings.ExportVisibleColumns;
            }
        }

        /// <summary>
        /// Keys are gathered first and removed afterwards, because a Dictionary cannot be modified
        /// while it is being enumerated. Errors from closing are swallowed, so a writer that throws
        /// stays in the dictionary.
        /// </summary>
        private void CloseExportFiles(string fileName)
        {
            try
            {
                lock (backBuffer)
                {
                    lock (exportFiles)
                    {
                        List<string> filesToRemove = new List<string>();
                        foreach (string exportFilename in exportFiles.Keys)
                        {
                            if (Path.GetFileNameWithoutExtension(exportFilename).StartsWith(Path.GetFileNameWithoutExtension(fileName)))
                            {
                                exportFiles[exportFilename].Close();
                                filesToRemove.Add(exportFilename);
                            }
                        }
                        foreach (string fn in filesToRemove)
                        {
                            if (exportFiles.ContainsKey(fn))
                            {
                                exportFiles.Remove(fn);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #region autoexport stuff
        /// <summary>
        /// An empty storing folder reports an error and turns periodic export off, leaving
        /// currentAutoExportFilename as it was. Otherwise the name follows the pattern
        /// PerVehicle_AutoExport_yyyyMMdd_HHmmss.csv in local time.
        /// </summary>
        private void CreateAutoExportFilename()
        {
            if (settings.PerVehicleGridSettings.AutoExportSettings.StoringFolder == string.Empty)
            {
                ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.stringNoExportFolderSet, SwitchLevel.Error);
                settings.PerVehicleGridSettings.AutoExportSettings.Active = false;
                DeactivateAutoExport();
                return;
            }

            string date = (DateTime.Now.Year.ToString()) + DateTime.Now.Month.ToString("D2") + DateTime.Now.Day.ToString("D2");
            string time = (DateTime.Now.Hour.ToString("D2")) + DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2");
            string filename = "PerVehicle_AutoExport_" + date + "_" + time;

            // The folder is joined with a backslash, so the stored folder is expected without a
            // trailing separator.
            string filenName = settings.PerVehicleGridSettings.AutoExportSettings.StoringFolder + @"\" + filename + ".csv";
            currentAutoExportFilename = filenName;
        }

        /// <summary>
        /// BeginInvoke queues the uncheck on the UI thread without blocking the export worker.
        /// Unchecking raises CheckedChanged, which stops the rotation timer.
        /// </summary>
        private void DeactivateAutoExport()
        {
            if (this.chkAutoExportActive.InvokeRequired)
            {
                this.chkAutoExportActive.BeginInvoke(new DeactivateAutoExportDelegate(DeactivateAutoExport));
                return;
            }

            chkAutoExportActive.Checked = false;
        }
        #endregion

        /// <summary>
        /// Changing AddExtendedData changes whether BusNo is exported, so the flag makes the
        /// periodic worker write a new header before its next record.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AddExtendedData")
            {
                gridSettings.ChangeColumn = true;
            }
        }
        #endregion

        #region autoexport stuff
        /// <summary>
        /// Oldest entries are dropped so the count is at most 200 before the add, which caps the
        /// queue at 201. Example: at 205 entries, 5 are dropped and the new record makes 201.
        /// </summary>
        private void UpdateExportBuffer(PerVehicleCountDataToDisplay dataToDisplay)
        {
            if (!settings.PerVehicleGridSettings.AutoExportSettings.Active) return;

            lock (dataExportBuffer)
            {
                int overflow = dataExportBuffer.Count - maxAutoExportQueue;
                if (0 < overflow)
                {
                    LogFileManager.Instance.WriteToLogFile("StatisticViewer.PerVehicleCountViewControl: queue of pending data too long. Need to drop " + overflow.ToString() + " items");
                    dataExportBuffer.RemoveRange(0, overflow);
                }
                dataExportBuffer.Add(dataToDisplay);
            }

            // The worker is started only when idle; while it runs it keeps taking from the same
            // queue.
            if (!autoExportBGW.IsBusy)
            {
                autoExportBGW.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The loop ends only when periodic export is inactive and the queue is empty, so records
        /// queued before deactivation are still written. Each pass writes at most one record.
        /// </summary>
        private void autoExportBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (!autoExportBGW.CancellationPending)
                {
                    PerVehicleCountDataToDisplay dataToDisplay = null;
                    lock (dataExportBuffer)
                    {
                        if (!settings.PerVehicleGridSettings.AutoExportSettings.Active && dataExportBuffer.Count == 0)
                        {
                            break;
                        }

                        // Null entries are removed and skipped until a real record is found or the
                        // queue is empty.
                        while (dataToDisplay == null && 0 < dataExportBuffer.Count)
                        {
                            dataToDisplay = dataExportBuffer[0];
                            dataExportBuffer.RemoveAt(0);
                        }
                    }

                    if (dataToDisplay != null)
                    {
                        lock (exportFiles)
                        {
                            try
                            {
                                // The name is built lazily on the first record after a reset;
                                // errors from building it are ignored here.
                                if (currentAutoExportFilename == String.Empty)
                                    CreateAutoExportFilename();
                            }
                            catch
                            {
                            }

                            string tmpFilename = currentAutoExportFilename;
                            if (settings.SplitFileForBusNo)
                            {
                                tmpFilename = FileUtil.AdjustFileNameForBusNo(tmpFilename, dataToDisplay.BusNo);
                            }
                            if (settings.SplitFileForDeviceID)
                            {
                                tmpFilename = FileUtil.AdjustFileNameForDeviceId(tmpFilename, dataToDisplay.UMRRID);
                            }
                            if (!exportFiles.ContainsKey(tmpFilename))
                            {
                                StreamWriter sw = new StreamWriter(tmpFilename, true);
                                exportFiles.Add(tmpFilename, sw);
                                CreateHeader(exportFiles[tmpFilename]);
                            }

                            // The new header goes only into the file used for this record, and the
                            // flag is then cleared, so other split files get no new header.
                            if (gridSettings.ChangeColumn)
                            {
                                CreateHeader(exportFiles[tmpFilename]);
                                this.gridSettings.ChangeColumn = false;
                            }
                            exportFiles[tmpFilename].Write(
                                dataToDisplay.GetOutputLine(
                                    ExportData,
                                    this.ParentForm as TMStatisticViewerForm));
                            exportFiles[tmpFilename].Flush();
                        }
                    }

                    // wait a bit if the buffer is empty
                    Thread.Sleep(dataExportBuffer.Count == 0 ? 50 : 0);
                }
            }
            catch (Exception ex)
            {
                // Invoke blocks the worker until the UI thread has switched periodic export off.
                this.Invoke(new DisableExportInvokeDelegate(DisableExport));
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
            finally
            {
                // close them
                lock (exportFiles)
                {
                    // Every writer in the shared dictionary is closed, including any a running
                    // manual export has open, and the dictionary is emptied.
                    foreach (StreamWriter s in this.exportFiles.Values)
                    {
                        try
                        {
                            s.Close();
                        }
                        catch
                        {
                        }
                    }
                    exportFiles.Clear();
                }
            }
        } 
        #endregion 

        /// <summary>
        /// Unchecking the box raises CheckedChanged, which also clears Active and stops the timer;
        /// Active is then cleared again here.
        /// </summary>
        private void DisableExport()
        {
            this.chkAutoExportActive.Checked = false;
            this.settings.PerVehicleGridSettings.AutoExportSettings.Active = false;
        }

        #region Timer-Event-Handler
        /// <summary>
        /// Also called directly when periodic export is turned on. The timer is stopped first, and
        /// it is restarted only while export is active.
        /// </summary>
        private void autoExportTimer_Tick(object sender, EventArgs e)
        {
            lock (currentAutoExportFilename)
            {
                try
                {
                    autoExportTimer.Stop();
                    if (settings.PerVehicleGridSettings.AutoExportSettings.Active)
                    {
                        // Closes writers for the previous name, so the worker reopens writers,
                        // with headers, under the new name.
                        CloseExportFiles(this.currentAutoExportFilename);
                        CreateAutoExportFilename();
                        // The setting is in minutes; for example, 15 gives 15 * 60 * 1000 =
                        // 900,000 ms. A result of zero or less makes the Interval setter throw,
                        // which the catch turns into an empty name with the timer stopped.
                        autoExportTimer.Interval = settings.PerVehicleGridSettings.AutoExportSettings.NewFileCreationInterval * 60 * 1000;
                        autoExportTimer.Start();
                    }
                }
                catch
                {
                    // An empty name makes the export worker build a fresh one before its next
                    // write.
                    currentAutoExportFilename = String.Empty;
                }
            }
        } 
        #endregion

        /// <summary>
        /// Logs, at verbose level, the summed CalculateSize of the history and its entry count,
        /// under the history lock.
        /// </summary>
        private void CalculateAndPrintBackBufferSize()
        {
            lock (backBuffer)
            {
                long sum = 0;
                for (int i = 0; i < backBuffer.Count; ++i)
                {
                    sum += backBuffer[i].CalculateSize();
                }
                LogFileManager.Instance.WriteToLogFile("DebugPrint, PerVehicleCountViewer, BackBufferSize: " + sum + " (" + backBuffer.Count + ")", SwitchLevel.Verbose);
            }
        }

        #region Form-Methoden
        #region Grid UPdate
        /// <summary>
        /// Queues the record and starts the shared Delayer, built with 100, nbOfRows and a callback
        /// to UpdateGridUI; UpdateGridUI re-posts itself when called off the UI thread.
        /// </summary>
        private void UpdateGrid(PerVehicleCountDataToDisplay dataToDisplay)
        {
            lock (gridBuffer)
            {
                gridBuffer.Add(dataToDisplay);
            }

            if (this.delayer == null)
            {
                this.delayer = new Delayer(100, nbOfRows, null, (o) =>
                {
                    this.UpdateGridUI();
                });
            }
            this.delayer.Start();
        }

        /// <summary>
        /// Runs on the UI thread and refreshes the two unit-dependent headers, because the units
        /// can change at run time. Any exception is swallowed, and layout is resumed in every case.
        /// </summary>
        private void UpdateGridUI()
        {
            if (this.grid.InvokeRequired)
            {
                this.grid.BeginInvoke(new UpdateGridUIDelegate(UpdateGridUI));
                return;
            }

            try
            {
                this.grid.SuspendLayout();

                grid.Columns[Convert.ToInt32(PerVehicleCountGridColumns.UnitSpeed)].HeaderText = GetHeaderText(PerVehicleCountGridColumns.UnitSpeed); // override the settings as they might have changed
                grid.Columns[Convert.ToInt32(PerVehicleCountGridColumns.ObjectLength)].HeaderText = GetHeaderText(PerVehicleCountGridColumns.ObjectLength); // override the settings as they might have changed
                List<PerVehicleCountDataToDisplay> dataBuffer = null;
                lock (gridBuffer)
                {
                    // extract data to minimize lockTime
                    dataBuffer = gridBuffer.ToList();
                    gridBuffer.Clear();
                }
                if (dataBuffer.Any())
                {
                    UpdateGridUI(dataBuffer);
                }
            }
            catch
            {
            }
            finally
            {
                this.grid.ResumeLayout();
            }
        }

        /// <summary>
        /// Fügt angegebene Daten in das Grid ein.
        /// </summary>
        private void UpdateGridUI(List<PerVehicleCountDataToDisplay> data)
        {
            // With no columns yet, the batch already taken from gridBuffer is dropped.
            if (grid.ColumnCount == 0)
            {
                return;
            }

            if (data == null || !data.Any())
            {
                return;
            }

            // At most nbOfRows records of a batch are shown. For example, with 350 pending records
            // only the first 300 are inserted and the rest are dropped. Each record goes to row 0,
            // so the newest appears at the top.
            for (int i = 0; i < nbOfRows && i < (data?.Count ?? 0); i++)
            {
                PerVehicleCountDataToDisplay dataToDisplay = data[i];
                if (dataToDisplay != null)
                {
                    try
                    {
                        var mapping = (this.ParentForm as TMStatisticViewerForm)?.getMappingOfSensor(dataToDisplay.SensorKey);

                        // Below 300 rows a new row is added at the top; after that the bottom row
                        // is moved to the top and overwritten, keeping the grid at 300 rows.
                        if (grid.Rows.Count < nbOfRows)
                        {
                            grid.Rows.Insert(0, new DataGridViewRow());
                        }
                        else
                        {
                            DataGridViewRow row = grid.Rows[nbOfRows - 1];
                            grid.Rows.Remove(row);
                            grid.Rows.Insert(0, row);
                        }

                        int tL = dataToDisplay.Lane;
                        int tMLine = dataToDisplay.mLine;
                        // The adjustment is applied again to the record's Lane and mLine using
                        // SensorKey; the adjusted mLine supplies the measuring zone suffix.
                        settings.adjustLaneMLine(dataToDisplay.SensorKey, dataToDisplay.BusNo, ref tL, ref tMLine);

                        grid[Convert.ToInt32(PerVehicleCountGridColumns.UMRRID), 0].Value = dataToDisplay.SensorKey;
                        // A bus number of zero or less shows "?", and an L below 1 shows "-".
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.BusNo), 0].Value = 0 < dataToDisplay.BusNo ? dataToDisplay.BusNo.ToString() : "?";
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.MilliSecs), 0].Value = dataToDisplay.MilliSecs;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.Seconds), 0].Value = dataToDisplay.Seconds;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.Time), 0].Value = dataToDisplay.DateTimeString;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.ObjectNumber), 0].Value = dataToDisplay.ObjectNumber;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.ObjectID), 0].Value = dataToDisplay.ObjectID;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.ML), 0].Value = dataToDisplay.mLine;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.L), 0].Value = dataToDisplay.L >= 1 ? dataToDisplay.L.ToString() : "-";
                        // With no parent TMStatisticViewerForm the mapping is null and this
                        // throws; the catch leaves the new top row filled only with the cells set
                        // above.
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.Class), 0].Value = mapping.VirtualClass(dataToDisplay.Class);
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.Speed), 0].Value = dataToDisplay.Speed;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.UnitSpeed), 0].Value = HMIUnitConverter.speedHourConverter.ConvertToString(dataToDisplay.Speed);
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.Heading), 0].Value = dataToDisplay.Heading;
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.MeasZone), 0].Value = TMConfiguratorSettings.SuffixFromKey(tMLine);
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.ObjectLength), 0].Value = HMIUnitConverter.lengthHeightConverter.ConvertToString(dataToDisplay.ObjectLength);
                        grid[Convert.ToInt32(PerVehicleCountGridColumns.SensorClass), 0].Value = dataToDisplay.Class;
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion
        #region Periodic 
        /// <summary>
        /// The setup button is disabled while periodic export is active, so settings are edited
        /// only when it is off.
        /// </summary>
        private void btnSetupExport_Click(object sender, EventArgs e)
        {
            PropertyEditor eSettings = new PropertyEditor();
            if (eSettings.SetPropertyObject(settings.PerVehicleGridSettings.AutoExportSettings))
            {
                eSettings.ShowDialog();
            }
        }

        /// <summary>
        /// Enabling with an empty folder is refused. Unchecking the box re-enters this handler with
        /// Checked false, which stores Active as false and stops the timer.
        /// </summary>
        private void chkAutoExportActive_CheckedChanged(object sender, EventArgs e)
        {
            if (settings.PerVehicleGridSettings.AutoExportSettings.StoringFolder == string.Empty && this.chkAutoExportActive.Checked)
            {
                this.chkAutoExportActive.Checked = false;
                ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.stringNoExportFolderSet, SwitchLevel.Error);
                return;
            }
            settings.PerVehicleGridSettings.AutoExportSettings.Active = chkAutoExportActive.Checked;
            btnSetupExport.Enabled = !chkAutoExportActive.Checked;

            if (settings.PerVehicleGridSettings.AutoExportSettings.Active)
            {
                // Calling the tick handler closes any files for the current name, builds a new
                // name and starts the rotation timer.
                this.autoExportTimer_Tick(this, EventArgs.Empty);
            }
            else
            {
                // Stopping the timer does not end the worker: it writes the remaining queued
                // records and then exits, closing all writers.
                autoExportTimer.Stop();
            }
        }
        #endregion
        #endregion
    }
}
