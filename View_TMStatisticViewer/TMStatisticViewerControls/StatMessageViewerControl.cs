/*
 * Shows incoming statistics packages in a grid with the newest lines on top, and writes them to
 * semicolon-separated CSV files. Each package goes through HandleNewData into a bounded in-memory
 * back buffer and then to UpdateGrid. UpdateGrid runs on the UI thread, fills the grid and, while
 * auto export is active, queues the package for a background worker that appends it to a
 * time-stamped file. A timer closes the current auto export file after a set number of minutes and
 * clears its name, so the next package opens a new file. A manual export writes the whole back
 * buffer on a second worker. Both exports share one lock-guarded dictionary of open writers keyed
 * by path, and both build lines through GetOutputLine, whose field order has to match
 * CreateHeader.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    public partial class StatMessageViewerControl : StatMessageViewerControlProxy
    {
        // maximum interval to check for old backbuffer data (in case of continious receiving, meas is running for a looot of time -> memory overflow)
        private const int checkIntervall = 50;

        /// <summary>
        /// Upper bound of packages in the back buffer. Once it is passed, HandleNewData trims down
        /// to maxCount minus checkIntervall, so the trim runs once per 50 packages rather than on
        /// every new one.
        /// </summary>
        private const int maxCount = 1000;

        /// <summary>
        /// Byte budget for the back buffer, 50 * 1024 * 1024 = 52,428,800, compared against the sum
        /// of each package's CalculateSize; passing it drops the oldest checkIntervall packages.
        /// </summary>
        private const int maxMemory2Use = 50 * 1024 * 1024;

        /// <summary>
        /// Field separator for CSV lines and header. It is also appended after the last field, so
        /// each line ends with "; " before the line break.
        /// </summary>
        private const string splitString = "; ";

        // safety measure to stop growth of queue to be created
        private const int maxAutoExportQueue = 200;

        /// <summary>
        /// Row count above which UpdateGrid stops growing the grid and reuses its bottom rows for
        /// the new lines at the top.
        /// </summary>
        private const int nbOfRows = 300;


        /// <summary>
        /// Packages kept for the manual export, oldest first. The list is also its own lock object,
        /// and it is taken before exportFiles wherever both locks are needed.
        /// </summary>
        private List<DataToDisplay> backBuffer = new List<DataToDisplay>();
        /// <summary>
        /// Worker for the manual export; of the two workers, only this one is set up for
        /// cancellation.
        /// </summary>
        BackgroundWorker backBufferExportBGW = new BackgroundWorker();
        /// <summary>
        /// Base name of the last manual export, used to find and delete its files when a running
        /// export is replaced by a new one.
        /// </summary>
        private string manualExportFileName = String.Empty;


        /// <summary>
        /// Windows Forms timer, so its Tick runs on the UI thread; it decides when a new auto
        /// export file begins.
        /// </summary>
        Timer autoExportTimer = new Timer();
        /// <summary>
        /// Path of the current auto export file; empty means the worker has to build a new name
        /// from the next package's timestamp.
        /// </summary>
        private string currentAutoExportFilename = String.Empty;
        /// <summary>
        /// Consumer of dataExportBuffer. It writes queued packages to the auto export file and
        /// leaves its loop when auto export is off and the queue is empty.
        /// </summary>
        BackgroundWorker autoExportBGW = new BackgroundWorker();
        /// <summary>
        /// Open writers of both exports, keyed by full path after any bus or device adjustment.
        /// Writers are opened in append mode, so a reused path continues the existing file.
        /// </summary>
        private Dictionary<string, StreamWriter> exportFiles = new Dictionary<string, StreamWriter>();
        /// <summary>
        /// Queue from UpdateGrid to the auto export worker, guarded by locking the list itself and
        /// capped at maxAutoExportQueue before each add.
        /// </summary>
        List<DataToDisplay> dataExportBuffer = new List<DataToDisplay>();


        // contains all the column positions by key
        private Dictionary<StatisticItems, StatMsgGridColumns> statItemColMap = new Dictionary<StatisticItems, StatMsgGridColumns>();


        /// <summary>
        /// Sets up the export controls, the item-to-column map and the timer and worker handlers.
        /// InitializeComponent has to run first because the group boxes it creates are then moved
        /// into flpControls.
        /// </summary>
        public StatMessageViewerControl()
        {
            InitializeComponent();

            // Adding the export groups to flpControls moves them out of this control's own
            // Controls collection, where the designer placed them.
            this.flpControls.Controls.Add(grpManualExport);
            this.flpControls.Controls.Add(grpAutoExport);

            // Ten pairs that map statistics items to grid columns. GetItemByCol searches this map
            // by value to label a column with its item's text; columns with no entry get the base
            // header.
            this.statItemColMap.Add(StatisticItems.AvgSpeed, StatMsgGridColumns.AvgSpeed);
            this.statItemColMap.Add(StatisticItems.Speed85PercentileMS, StatMsgGridColumns.Speed85PercentileMS);
            this.statItemColMap.Add(StatisticItems.Speed85PercentileUnitSpeed, StatMsgGridColumns.Speed85PercentileUnitSpeed);
            this.statItemColMap.Add(StatisticItems.Gap, StatMsgGridColumns.Gap);
            this.statItemColMap.Add(StatisticItems.Headway, StatMsgGridColumns.Headway);
            this.statItemColMap.Add(StatisticItems.Occupancy, StatMsgGridColumns.Occupancy);
            this.statItemColMap.Add(StatisticItems.Speed85Percentile, StatMsgGridColumns.Speed85Percentile);
            this.statItemColMap.Add(StatisticItems.AvgSpeedMS, StatMsgGridColumns.AvgSpeedMS);
            this.statItemColMap.Add(StatisticItems.AvgSpeedUnitSpeed, StatMsgGridColumns.AvgSpeedUnitSpeed);
            this.statItemColMap.Add(StatisticItems.Volume, StatMsgGridColumns.Volume);

            // The timer is started only through autoExportTimer_Tick, and only while auto export
            // is active.
            autoExportTimer.Tick += new EventHandler(autoExportTimer_Tick);

            autoExportBGW.DoWork += new DoWorkEventHandler(autoExportBGW_DoWork);

            // Cancellation has to be enabled here, because btnManualExport_Click checks this flag
            // before calling CancelAsync.
            this.backBufferExportBGW.WorkerSupportsCancellation = true;
            this.backBufferExportBGW.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackBufferExportBGW_DoWork);
            // The completed handler resets the export button text, whether the export finished,
            // failed or was cancelled.
            this.backBufferExportBGW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackBufferExportBWG_Complete);
        }

        /// <summary>
        /// e.g. new layout support
        /// </summary>
        /// <param name="settings"></param>
        public override void SetSettings(App.Settings.Module.View.TMStatisticViewerSettings settings)
        {
            // The base stores the settings; gridSettings is then pointed at the statistic message
            // grid settings, which ExportData and the header logic read.
            base.SetSettings(settings);
            this.gridSettings = settings.StatisticMessageGridSettings;

            // When the loaded settings already have auto export on, one direct tick closes any old
            // file, clears the file name and starts the timer with the configured interval.
            if (settings.StatisticMessageGridSettings.AutoExportSettings.Active)
                autoExportTimer_Tick(this, EventArgs.Empty);
        }

        private void StatMessageViewerControl_Load(object sender, EventArgs e)
        {
            if (settings != null)
            {
                // The handler is detached while the box is set from the settings, so loading
                // neither starts the timer nor shows the missing-folder warning from
                // chkAutoExport_CheckedChanged.
                chkAutoExportActive.CheckedChanged -= new EventHandler(chkAutoExport_CheckedChanged);
                this.chkAutoExportActive.Checked = settings.StatisticMessageGridSettings.AutoExportSettings.Active;
                // The setup button is enabled only while auto export is off, which matches what
                // chkAutoExport_CheckedChanged does on later changes.
                this.btnSetupAutoExport.Enabled = !this.chkAutoExportActive.Checked;
                this.chkAutoExportActive.CheckedChanged += new EventHandler(chkAutoExport_CheckedChanged);
                // Lets a change of AddExtendedData trigger a new header in the auto export file.
                settings.PropertyChanged += settings_PropertyChanged;

            }

            // if loading an older setting file with no autO-Export path, create it
            if (settings != null && !Directory.Exists(settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder))
                settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder = "";
        }

        /// <summary>
        /// Entry point for each received package. It stores the package in the back buffer under
        /// its lock, then hands it to UpdateGrid, which also feeds the auto export queue; if called
        /// off the UI thread, UpdateGrid re-posts itself there.
        /// </summary>
        internal void HandleNewData(DataToDisplay dataToDisplay)
        {
            // A package with zero measurement lines, classes or lanes would produce no grid or CSV
            // rows, so it is neither buffered nor shown.
            if (0 == dataToDisplay.NrMeasLines || 0 == dataToDisplay.NrClasses || 0 == dataToDisplay.NrLanes)
                return;

            // A running manual export holds this lock for its whole loop, so this call waits until
            // that export ends.
            lock (backBuffer)
            {
                this.backBuffer.Add(dataToDisplay);

                // Trims once the cap is passed. With 1001 entries, 1001 - 1000 + 50 = 51 of the
                // oldest are removed, leaving 950, and the next trim happens only after 50 more
                // packages.
                if (maxCount < backBuffer.Count)
                    this.backBuffer.RemoveRange(0, this.backBuffer.Count - maxCount + checkIntervall);

                // remove data when backbuffer becomes too large
                if (0 == backBuffer.Count % checkIntervall)
                {
                    // The memory check runs only when the count is a multiple of 50, for example
                    // right after a trim to 950. Sizes are summed from the oldest package on; as
                    // soon as the sum passes 52,428,800 bytes, the oldest 50 are dropped and the
                    // scan stops, so one pass removes at most 50.
                    long lSize = 0;

                    foreach (var item in backBuffer)
                    {
                        lSize += item.CalculateSize();
                        if (maxMemory2Use < lSize)
                        {
                            LogFileManager.Instance.WriteToLogFile("StatisticViewer.StatMessageViewControl: Backbuffer reduced due to excesive memory usage of 50 MB");
                            backBuffer.RemoveRange(0, checkIntervall);
                            break;
                        }
                    }
                }
            }

            // prepare the grid
            UpdateGrid(dataToDisplay);

            // start the export processes
            // method in charge of checking what to do is "UpdateGrid()"
        }

        /// <summary>
        /// Empties the back buffer and, through UpdateGrid(null), the grid. With auto export
        /// active, UpdateGrid also queues the null, which the worker discards.
        /// </summary>
        public override void ClearData()
        {
            lock(backBuffer)
            {
                this.backBuffer.Clear();
            }
            this.UpdateGrid(null);
        }

        // called when ending the backbuffer export
        void BackBufferExportBWG_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            // invoke thread because we access UI object
            this.Invoke((Action)(() =>
            {
                // Restores the "create" text. btnManualExport_Click uses this text as its state,
                // so the next click starts a new export instead of cancelling one.
                this.btnManualExport.Text = SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CreateCSVManuell;
            }));

            // call of close is realized in called function itself, because this is the right choice for both scenarios
        }

        // writes the backbuffer content to a file
        void BackBufferExportBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            // The base file name is passed in by btnManualExport_Click. Without one there is
            // nothing to write, and because this return comes before the try, the finally block
            // does not run.
            string fileName = e.Argument as string;
            if (String.IsNullOrEmpty( fileName ))
                return;

            try
            {
                // The back buffer stays locked for the whole export, so the list cannot change
                // during the loop; new packages wait in HandleNewData.
                lock (backBuffer)
                {
                    foreach (SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.DataToDisplay dataToDisplay in this.backBuffer)
                    {
                        // cancel export if user requests it
                        if (backBufferExportBGW.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }

                        // get the current filenmae and adjust it to BusNo and/or DeviceId
                        string currentOutputFilename = fileName;
                        // With splitting enabled, each package goes to a file named for its bus
                        // and/or device, so one export can produce several files that share the
                        // base name.
                        if (settings.SplitFileForBusNo)
                            currentOutputFilename = FileUtil.AdjustFileNameForBusNo(currentOutputFilename, dataToDisplay.BusID);
                        if (settings.SplitFileForDeviceID)
                            currentOutputFilename = FileUtil.AdjustFileNameForDeviceId(currentOutputFilename, dataToDisplay.SensorID);

                        // open streams if not already open
                        lock (exportFiles)
                        {
                            // A writer is opened once per path and kept in exportFiles; the header
                            // is written only when the writer is first created.
                            if (!this.exportFiles.ContainsKey(currentOutputFilename))
                            {
                                StreamWriter sw = new StreamWriter(currentOutputFilename, true);
                                this.exportFiles.Add(currentOutputFilename, sw);
                                CreateHeader(sw);
                            }

                            this.exportFiles[currentOutputFilename].Write(GetOutputLine(dataToDisplay));
                            // Flushing after each package puts the data on disk as it goes, so a
                            // cancelled export keeps what was already written.
                            this.exportFiles[currentOutputFilename].Flush();
                        }

                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported as warnings; the finally block still closes this export's
                // writers.
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                this.settings.PerVehicleGridSettings.AutoExportSettings.Active = false;
            }
            finally
            {
                // Closes and removes every writer whose name without extension begins with the
                // base name's, which covers each bus or device file opened above.
                CloseExportFiles(fileName);
            }
        }


        /// <summary>
        /// Builds one header line from the enum's columns in declaration order, keeping only those
        /// that ExportData selects. The text already ends in a line break and WriteLine adds
        /// another, so each header is followed by an empty line.
        /// </summary>
        private void CreateHeader(StreamWriter sw)
        {
            string text = "";
            foreach (StatMsgGridColumns col in Enum.GetValues(typeof(StatMsgGridColumns)))
            {
                if (ExportData(col))
                    text += GetHeaderText(col) + splitString;
            }
            text += Environment.NewLine;

            sw.WriteLine(text);
        }


        /// <summary>
        /// Turns one package into CSV text, one line per valid combination of measurement line,
        /// lane and class, looping in that order. Each line holds the fields that ExportData
        /// selects, each followed by splitString; CreateHeader has to list the same columns in the
        /// same order.
        /// </summary>
        private string GetOutputLine(DataToDisplay dataToDisplay)
        {
            // Counts lines within this package only, starting at 0, and fills the Message field.
            int cntLines = 0;
            StringBuilder outputLine = new StringBuilder();
            // Native speed unit of the package: a negative UseKPH means m/s, exactly 1 means km/h,
            // and any other value means mph. The converted speed columns convert from this unit.
            HMIUnitConverter.SpeedUnits unit = (0 > dataToDisplay.UseKPH) ?
                HMIUnitConverter.SpeedUnits.MeterSecond : 
                (1 == dataToDisplay.UseKPH) ? 
                    HMIUnitConverter.SpeedUnits.KiloMeterHour :
                    HMIUnitConverter.SpeedUnits.MilesPerHour ;

            // Class mapping of the sending sensor, looked up through the parent form and used for
            // the SensorClass field.
            SensorObjectClassMapping mapping = (this.ParentForm as TMStatisticViewerForm)?.getMappingOfSensor(dataToDisplay.SensorKey);

            {   // for all meas lines
                for (int nMLineIdx = 0; nMLineIdx < dataToDisplay.NrMeasLines; nMLineIdx++)
                {   // for all lanes
                    for (int nLaneIdx = 0; nLaneIdx < dataToDisplay.NrLanes; nLaneIdx++)
                    {   // for all classes
                        for (int nClassIdx = 0; nClassIdx < dataToDisplay.NrClasses; nClassIdx++)
                        {
                            // if there is no data, we can skip this lane
                            if (!dataToDisplay.HasValidData(nClassIdx, nMLineIdx, nLaneIdx))
                                continue;


                            // calculate lane for the export
                            int lane = nLaneIdx;
                            // lane and mLine start as the raw indices and may be changed by
                            // adjustLaneMLine for this sensor and bus. L and MeasZone use the
                            // adjusted values, while ML and the data lookups use the raw indices.
                            int mLine = nMLineIdx;
                            settings.adjustLaneMLine(dataToDisplay.SensorKey, dataToDisplay.BusID, ref lane, ref mLine);


                            if (this.ExportData(StatMsgGridColumns.UMRRID))
                                outputLine.Append(dataToDisplay.SensorKey.ToString() + splitString);

                            // ATTENTION: Do not change the order manually!!
                            // The insert takes place in this order in the method "CreateHeader()"
                            // we insert the item only if there is valid data
                            if (this.ExportData(StatMsgGridColumns.BusNo))
                                outputLine.Append(dataToDisplay.BusID.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.FrameID))
                                outputLine.Append(dataToDisplay.FrameID.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.MicroSeconds))
                                outputLine.Append(dataToDisplay.MicroSeconds.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.Seconds))
                                outputLine.Append(dataToDisplay.Seconds.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.Time))
                                outputLine.Append(dataToDisplay.DateTimeString + splitString);
                            if (this.ExportData(StatMsgGridColumns.Message))
                                outputLine.Append(cntLines.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.ML))
                                outputLine.Append(nMLineIdx.ToString() + splitString);
                            // A negative adjusted lane is replaced by the zone's lane from
                            // LanesOfZones, or left empty when the zone is not in that map; the
                            // grid shows "-" in that case.
                            if (this.ExportData(StatMsgGridColumns.L))
                                outputLine.Append(((0 <= lane) ? lane.ToString() : dataToDisplay.LanesOfZones.ContainsKey(mLine) ? dataToDisplay.LanesOfZones[mLine].ToString() : "") + splitString);
                            
                            if (this.ExportData(StatMsgGridColumns.Class))
                                outputLine.Append(nClassIdx.ToString() + splitString);
                            
                            // Raw statistics values are written with ?.ToString(), so a null cell
                            // becomes an empty field.
                            if (this.ExportData(StatMsgGridColumns.Headway))
                                outputLine.Append(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.Headway)]?.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.Speed85Percentile))
                                outputLine.Append(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.Speed85Percentile)]?.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.Speed85PercentileMS))
                            {
                                double speed = Convert.ToDouble(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.Speed85Percentile)]);
                                outputLine.Append(HMIUnitConverter.convertSpeedValue(speed, unit, HMIUnitConverter.SpeedUnits.MeterSecond).ToString("F1") + splitString);
                            }
                            if (this.ExportData(StatMsgGridColumns.Speed85PercentileUnitSpeed))
                            {
                                double speed = Convert.ToDouble(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.Speed85Percentile)]);
                                // The same value, converted to the unit of
                                // HMIUnitConverter.speedHourConverter, which also labels this
                                // column's header.
                                outputLine.Append(HMIUnitConverter.convertSpeedValue(speed, unit, HMIUnitConverter.speedHourConverter.Unit).ToString("F1") + splitString);
                            }
                            if (this.ExportData(StatMsgGridColumns.AvgSpeed))
                                outputLine.Append(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.AvgSpeed)]?.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.AvgSpeedMS))
                            {
                                double speed = Convert.ToDouble(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.AvgSpeed)]);
                                outputLine.Append(HMIUnitConverter.convertSpeedValue(speed, unit, HMIUnitConverter.SpeedUnits.MeterSecond).ToString("F1") + splitString);
                            }
                            if (this.ExportData(StatMsgGridColumns.AvgSpeedUnitSpeed))
                            {
                                double speed = Convert.ToDouble(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.AvgSpeed)]);
                                outputLine.Append(HMIUnitConverter.convertSpeedValue(speed, unit, HMIUnitConverter.speedHourConverter.Unit).ToString("F1") + splitString);
                            }
                            if (this.ExportData(StatMsgGridColumns.Gap))
                                outputLine.Append(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.Gap)]?.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.Volume))
                                outputLine.Append(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.Volume)]?.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.Occupancy))
                                outputLine.Append(dataToDisplay.StatisticsData[nClassIdx, nLaneIdx, nMLineIdx, Convert.ToInt32(StatisticItems.Occupancy)]?.ToString() + splitString);
                            if (this.ExportData(StatMsgGridColumns.MeasZone))
                                outputLine.Append(TMConfiguratorSettings.SuffixFromKey(mLine) + splitString);
                            if (this.ExportData(StatMsgGridColumns.SensorClass))
                                outputLine.Append((mapping.EmbeddedClass(nClassIdx)).ToString() + splitString);

                            outputLine.AppendLine();

                            cntLines++;
                        }   // for all columns
                    }   // for all lanes
                }   // for all measurement lines
            }   // used only of better handling by code folding

            // return new data
            return outputLine.ToString();
        }


        // returns if an output column shall be exported to csv
        // this method returns if a column should be exported due to its visibility or missing visibility
        bool ExportData(StatMsgGridColumns type)
        {
            // if "include all" or a specific column that has no visible headline, is older
            if ((type == StatMsgGridColumns.BusNo))
                return ((settings.ExportVisibleColumns && gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) || (!settings.ExportVisibleColumns && settings.AddExtendedData));
            else if (type == StatMsgGridColumns.FrameID)
                return ((settings.ExportVisibleColumns && gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) || (!settings.ExportVisibleColumns && settings.AddExtendedData));
            else
                return ((settings.ExportVisibleColumns && gridSettings.ColumnSettingsList[Convert.ToInt32(type)].Visible) || !settings.ExportVisibleColumns);
        }


        /// <summary>
        /// Closes and forgets the writers of one export. They are matched by name prefix rather
        /// than by exact path, because bus and device splitting can open several files for one base
        /// name.
        /// </summary>
        void CloseExportFiles(string fileName)
        {
            // The locks are taken in the order backBuffer, then exportFiles, the same order used
            // by the manual export. Keeping this order avoids a
            // deadlock.
            lock (this.backBuffer)
            {
                lock (exportFiles)
                {
                    // Keys are gathered first and removed in a second loop, because removing from
                    // a Dictionary while enumerating its Keys throws.
                    List<string> keysToRemove = new List<string>();

                    foreach (string key in this.exportFiles.Keys)
                    {
                        // Compares names without extension and folder, so for a base of "run.csv"
                        // a key such as "run_2.csv" matches too, as does any other open file whose
                        // name begins with "run".
                        if (Path.GetFileNameWithoutExtension(key).StartsWith(Path.GetFileNameWithoutExtension(fileName)))
                        {
                            this.exportFiles[key].Close();
                            keysToRemove.Add(key);
                        }
                    }
                    foreach (string key in keysToRemove)
                    {
                        if (this.exportFiles.ContainsKey(key))
                            this.exportFiles.Remove(key);
                    }
                }
            }
        }


        /// <summary>
        /// Sets currentAutoExportFilename from the storing folder and a timestamp. With no folder
        /// set, it turns auto export off and leaves the name unchanged.
        /// </summary>
        private void CreateAutoExportFilename(string dateTimeString, uint seconds, uint microseconds)
        {
            // Without a folder, auto export is switched off both in the settings and, through
            // DeactivateAutoExport, on the check box.
            if (this.settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder == string.Empty)
            {
                ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.stringNoExportFolderSet, SwitchLevel.Warning);
                settings.StatisticMessageGridSettings.AutoExportSettings.Active = false;
                this.DeactivateAutoExport();
                return;
            }

            string csvFileName = "";

            // if no timestamp is avaialble, create one via the "now" timestamp

            if (dateTimeString == String.Empty)
            {
                // Without a package timestamp, the current local time is used, formatted as
                // yyyyMMdd and HHmmss.
                string date = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString( "D2" ) + DateTime.Now.Day.ToString("D2");
                string time = DateTime.Now.Hour.ToString( "D2" ) + DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2");
                csvFileName = settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder + "\\TMStatMessages_AutoExport_" + date + "_" + time + ".csv";
            }
            // create a filename, if possible with the date and time of the statistics package (please consider the ticks of 100 ns each!)
            else
            {
                // DateTime ticks are 100 ns, so seconds * 10,000,000 plus microseconds * 10 gives
                // ticks since the Unix epoch. For seconds = 1 and microseconds = 500,000 that is
                // 10,000,000 + 5,000,000 ticks, or 1.5 s after the epoch. The uint is multiplied
                // by a long literal, so the product is computed as long.
                long lSeconds = seconds * 10000000L;
                long lMicroSeconds = microseconds * 10L;
                DateTime monUTC = new DateTime(lSeconds + lMicroSeconds + new DateTime(1970, 1, 1).Ticks);
                // The constructed DateTime has unspecified kind, which ToLocalTime treats as UTC,
                // so the file name uses the machine's local time in yyyyMMdd_HHmmss form.
                DateTime monCentralEurope = monUTC.ToLocalTime();
                string sMonCentralEurope = monCentralEurope.Year.ToString() + monCentralEurope.Month.ToString("D2") + monCentralEurope.Day.ToString("D2") + "_" +
                                            monCentralEurope.Hour.ToString("D2") + monCentralEurope.Minute.ToString("D2") + monCentralEurope.Second.ToString("D2");
                csvFileName = settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder + "\\TMStatMessages_AutoExport_" + sMonCentralEurope + ".csv";
            }

            this.currentAutoExportFilename = csvFileName;
        }

        // thread sae call
        private delegate void DeactivateAutoExportDelegate();
        /// <summary>
        /// Unchecks the auto export box on the UI thread, re-posting itself with BeginInvoke when
        /// called from another thread. The uncheck runs chkAutoExport_CheckedChanged, which clears
        /// Active and stops the timer.
        /// </summary>
        private void DeactivateAutoExport()
        {
            if (this.chkAutoExportActive.InvokeRequired)
                this.chkAutoExportActive.BeginInvoke(new DeactivateAutoExportDelegate(this.DeactivateAutoExport));
            else
                this.chkAutoExportActive.Checked = false;
        }


        // as in TMConfigurator: entscheidet Kolonnentausch
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only AddExtendedData is watched, because it changes whether BusNo and FrameID are
            // exported. ChangeColumn makes the auto export worker write a fresh header before its
            // next line.
            if("AddExtendedData" == e.PropertyName)
                this.gridSettings.ChangeColumn = true;
        }


        // background woerker to write latest infos produced while writing a file, to auto export file, so that we can continue there without lags and data loss
        private void autoExportBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            DataToDisplay dataToDisplay = null;

            try
            {
                // auto export remains active for the whole live time of the programm.
                // it gets started after the first statstic package has been received, because we do not want to write empty data files
                while (!this.autoExportBGW.CancellationPending)
                {
                    // Reset on each pass, so a pass that finds nothing queued writes nothing.
                    dataToDisplay = null;

                    // The queue lock is held only while one item is taken, so UpdateGrid can keep
                    // adding while a line is being written.
                    lock (this.dataExportBuffer)
                    {
                        // ensure that the queue is ALWAYS processed, even if export is turned off
                        if (!this.settings.StatisticMessageGridSettings.AutoExportSettings.Active && this.dataExportBuffer.Count == 0)
                            break;

                        // Takes the oldest entry and skips any nulls queued by ClearData, until a
                        // non-null package is found or the queue is empty.
                        while(0 < this.dataExportBuffer.Count)
                        {
                            dataToDisplay = this.dataExportBuffer[0];
                            this.dataExportBuffer.RemoveAt(0);

                            if (dataToDisplay != null)
                                break;
                        }
                    }


                    if (dataToDisplay != null)
                    {
                        // lock export streams to avoid mishaps
                        lock (this.exportFiles)
                        {
                            // if auto export is started, dateTimeString is empty.
                            // we can care about the new date and time after the first StatPkg has been received

                            try
                            {
                                // The name is built only when it is empty, that is, at the first
                                // package after a start or after autoExportTimer_Tick has cleared
                                // it. Each file is therefore named after the timestamp of its
                                // first package; any exception from naming is swallowed.
                                if (this.currentAutoExportFilename == String.Empty)
                                    this.CreateAutoExportFilename(dataToDisplay.DateTimeString, dataToDisplay.Seconds, dataToDisplay.MicroSeconds);
                            }
                            catch { }

                            // Bus and device splitting is applied after naming, so one rotation
                            // can produce several files.
                            string currentOutputFilename = this.currentAutoExportFilename;
                            if (this.settings.SplitFileForBusNo)
                                currentOutputFilename = FileUtil.AdjustFileNameForBusNo(currentOutputFilename, dataToDisplay.BusID);

                            if (this.settings.SplitFileForDeviceID)
                                currentOutputFilename = FileUtil.AdjustFileNameForDeviceId(currentOutputFilename, dataToDisplay.SensorID);

                            // open streams again if we need them
                            if (!this.exportFiles.ContainsKey(currentOutputFilename))
                            {
                                // Append mode: if a file with this name already exists, the new
                                // lines go after a new header in that file.
                                StreamWriter sw = new StreamWriter(currentOutputFilename, true);
                                this.exportFiles.Add(currentOutputFilename, sw);
                                CreateHeader(this.exportFiles[currentOutputFilename]);
                            }

                            // create a new header if required
                            if (this.gridSettings.ChangeColumn)
                            {
                                // Writes the new header only into the file the current package
                                // goes to, then clears the flag, so other open split files do not
                                // get it.
                                CreateHeader(this.exportFiles[currentOutputFilename]);
                                this.gridSettings.ChangeColumn = false;
                            }

                            // insert data
                            this.exportFiles[currentOutputFilename].Write(GetOutputLine(dataToDisplay));
                            // Flushes after each package, so the file on disk stays current while
                            // the worker keeps running.
                            this.exportFiles[currentOutputFilename].Flush();
                        }
                    }

                    // Sleeps checkIntervall, 50 ms, only when the queue is empty; with items
                    // pending it sleeps 0 and goes straight on to the next one.
                    System.Threading.Thread.Sleep((0 == this.dataExportBuffer.Count) ? checkIntervall : 0);
                }
            }
            catch (Exception ex)
            {
                // On an error, the check box and the Active flag are cleared on the UI thread via
                // Invoke, since the worker thread cannot touch the control directly.
                this.Invoke(new DisableExportInvokeDelegate(DisableExport));
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
            }
            finally
            {
                // When the worker ends, every writer in exportFiles is closed and the dictionary
                // emptied, including the writers of a manual export if one is open.
                lock (this.exportFiles)
                {
                    foreach (StreamWriter streamWriter in this.exportFiles.Values)
                    {
                        try
                        { streamWriter.Close(); }
                        catch { }
                    }
                    this.exportFiles.Clear();
                }
            }
        }

        private delegate void DisableExportInvokeDelegate();

        /// <summary>
        /// Runs on the UI thread. Unchecking the box also runs chkAutoExport_CheckedChanged, which
        /// stops the timer.
        /// </summary>
        private void DisableExport()
        {
            this.chkAutoExportActive.Checked = false;
            this.settings.StatisticMessageGridSettings.AutoExportSettings.Active = false;
        }

        /// <summary>
        /// Rotates the auto export file: it closes the current writers, clears the name so the
        /// worker builds a new one from the next package, and rearms the timer. It is also called
        /// directly to start auto export.
        /// </summary>
        void autoExportTimer_Tick(object sender, EventArgs e)
        {
            lock (this.currentAutoExportFilename)
            {
                try
                {
                    // The timer is stopped first and restarted only while auto export is active,
                    // so turning export off ends the rotation at this tick.
                    this.autoExportTimer.Stop();
                    if (this.settings.StatisticMessageGridSettings.AutoExportSettings.Active)
                    {
                        CloseExportFiles(this.currentAutoExportFilename);
                        this.currentAutoExportFilename = String.Empty;
                        // the time set by user is in minutes, so we need *60 and create milli seconds so *1000 = 60 * 1000 = 60000
                        this.autoExportTimer.Interval = this.settings.StatisticMessageGridSettings.AutoExportSettings.NewFileCreationInterval * 60 * 1000;
                        // The interval is minutes times 60,000 ms, so a setting of 15 gives
                        // 900,000 ms. A Windows Forms timer interval must be at least 1, so a
                        // setting of 0 throws on the line above; the catch then only clears the
                        // name and the timer stays stopped.
                        this.autoExportTimer.Start();
                    }
                }
                catch
                {
                    // Any failure leaves the name empty, so the worker starts a fresh file at the
                    // next package.
                    this.currentAutoExportFilename = String.Empty;
                }
            }
        }

        /// <summary>
        /// Logs the back buffer's total CalculateSize and its entry count, at error level, while
        /// holding the buffer lock.
        /// </summary>
        private void CalculateAndPrintBackBufferSize()
        {
            #region calculate and print size of backbuffer
            lock (this.backBuffer)
            {
                long lSize = 0;

                for (int i = 0; i < backBuffer.Count; i++)
                    lSize += backBuffer[i].CalculateSize();

                LogFileManager.Instance.WriteToLogFile("DebugPrint, StatMessageViewer, BackBufferSize: " + lSize.ToString() + " (" + backBuffer.Count.ToString() + ")", SwitchLevel.Error);
            }
            #endregion
        }



        private delegate void UpdateGridDelegate (DataToDisplay dataToDisplay);
        /// <summary>
        /// On the UI thread, queues the package for auto export, then writes its valid rows at the
        /// top of the grid, so the newest package comes first. A null package clears the grid.
        /// </summary>
        private void UpdateGrid(DataToDisplay dataToDisplay)
        {
            if (this.grid.InvokeRequired)
            {   // thread safe call
                // BeginInvoke returns at once, so the calling thread does not wait for the grid
                // work.
                this.grid.BeginInvoke(new UpdateGridDelegate(UpdateGrid), new object[] { dataToDisplay });
            }
            else
            {
                try
                {   // internal code folding
                    // if "autoexport" function is activated, we write the data into that file
                    // however - we buffer the data and pass it to another thread, because otherwise, the timing of the statistic function is disturbed
                    // since this driver is designed for LIVE data, loosing some packages is worse than loosing the latest package
                    if (this.settings.StatisticMessageGridSettings.AutoExportSettings.Active)
                    {
                        // synchronize access to the BGW_autoExport_buffer
                        lock (this.dataExportBuffer)
                        {
                            // safety measure: avoid growth of queue if auto export is and has a problem with some handles
                            int iOverhang = this.dataExportBuffer.Count - maxAutoExportQueue;
                            // Drops the oldest entries beyond 200 before adding: with 205 queued,
                            // 5 are removed, and the new package makes 201.
                            if (0 < iOverhang)
                            {
                                LogFileManager.Instance.WriteToLogFile("StatisticViewer.StatMessageViewControl: queue of pending data too long. Need to drop " + iOverhang.ToString() + " items");
                                this.dataExportBuffer.RemoveRange(0, iOverhang);
                            }

                            // Null packages from ClearData are queued too; the worker skips them.
                            this.dataExportBuffer.Add(dataToDisplay);
                        }

                        // The worker is started on demand and leaves its loop when export is off
                        // and the queue is empty. autoExportBGW_DoWork does not read the argument
                        // passed here; it takes its data from the queue.
                        if (!this.autoExportBGW.IsBusy)
                            this.autoExportBGW.RunWorkerAsync(dataToDisplay);
                    }

                    // Layout is suspended before any row change and resumed in the finally block,
                    // which also runs on the early returns below.
                    this.grid.SuspendLayout();
                    // if no dataToDisplay is available, clear the grid
                    if (dataToDisplay == null)
                    {
                        this.grid.Rows.Clear();
                        return;
                    }

                    // adjust grid size

                    int lineCounter = 0;
                    // This first pass counts the valid class, lane and line combinations, so the
                    // grid can be given exactly that many free rows at the top.
                    int newLinesAvailable = 0;

                    // check how many lines are there (not nice, but possible) 

                    for (int mlLoop = 0; mlLoop < dataToDisplay.NrMeasLines; mlLoop++)
                    {   // for all lanes

                        for (int lLoop = 0; lLoop < dataToDisplay.NrLanes; lLoop++)
                        {   // for all classes (sort out invalid entries)

                            for (int vehClsLoop = 0; vehClsLoop < dataToDisplay.NrClasses; vehClsLoop++)
                            {
                                // if there is no data, we can skip this lane
                                if (!dataToDisplay.HasValidData(vehClsLoop, mlLoop, lLoop))
                                    continue;

                                newLinesAvailable++;

                            }
                        }
                    }

                    // no data to display
                    if (0 == newLinesAvailable)
                        return;


                    // Option 1: No add new rows on top, so that we have allways 300 lines available
                    // we need not clear the grid like in TMConfigurator, but just set the data
                    if (this.grid.Rows.Count > nbOfRows)
                    {   // The magic spell to add new rows

                        // Above 300 rows, each new line reuses the bottom row by moving it to
                        // index 0. With 310 rows and 6 new lines, the 6 bottom rows move to the
                        // top, the count stays 310, and the oldest lines are dropped.
                        for (int i = 0; i < newLinesAvailable; i++)
                        {
                            DataGridViewRow oldestRow = this.grid.Rows[this.grid.Rows.Count - 1];
                            this.grid.Rows.Remove(oldestRow);
                            this.grid.Rows.Insert(0, oldestRow);
                        }
                    }
                    // Option 2: As soon as there are not enough lines available, we add new ones at top
                    else
                    {
                        // InsertCopies needs a row to copy, so an empty grid first gets one plain
                        // row, which also takes the first line: 4 new lines become 1 added row
                        // plus 3 copies of row 0.
                        if (0 == this.grid.Rows.Count)
                        {
                            this.grid.Rows.Add(new DataGridViewRow());
                            newLinesAvailable--;
                        }
                        // lineCounter is still 0 here, so the copies of row 0 go in at the top and
                        // the existing rows shift down.
                        if (0 < newLinesAvailable)
                            this.grid.Rows.InsertCopies(lineCounter, lineCounter, newLinesAvailable);
                    }

                    // Same unit rule as in GetOutputLine: a negative UseKPH means m/s, 1 means
                    // km/h, and anything else means mph.
                    HMIUnitConverter.SpeedUnits unit = (0 > dataToDisplay.UseKPH) ?
                        HMIUnitConverter.SpeedUnits.MeterSecond :
                        (1 == dataToDisplay.UseKPH) ?
                            HMIUnitConverter.SpeedUnits.KiloMeterHour :
                            HMIUnitConverter.SpeedUnits.MilesPerHour;

                    SensorObjectClassMapping mapping = (this.ParentForm as TMStatisticViewerForm)?.getMappingOfSensor(dataToDisplay.SensorKey);


                    // set speed headlines
                    this.grid.Columns[Convert.ToInt32(StatMsgGridColumns.AvgSpeedUnitSpeed)].HeaderText = GetHeaderText(StatMsgGridColumns.AvgSpeedUnitSpeed);
                    // The speed unit headers are refreshed on every package, so a change of the
                    // converter's unit shows up in the headers.
                    this.grid.Columns[Convert.ToInt32(StatMsgGridColumns.Speed85PercentileUnitSpeed)].HeaderText = GetHeaderText(StatMsgGridColumns.Speed85PercentileUnitSpeed);

                    {   // for all meas lines
                        for (int mlLoop = 0; mlLoop < dataToDisplay.NrMeasLines; mlLoop++)
                        {   // for all lanes
                            for (int lLoop = 0; lLoop < dataToDisplay.NrLanes; lLoop++)
                            {   // for all classes (sort out invalid entries)
                                for (int vehClsLoop = 0; vehClsLoop < dataToDisplay.NrClasses; vehClsLoop++)
                                {
                                    // if there is no data, we can skip this lane
                                    if (!dataToDisplay.HasValidData(vehClsLoop, mlLoop, lLoop))
                                        continue;

                                    // calculate lane for the grid
                                    int lane = lLoop;
                                    int mLine = mlLoop;
                                    // The adjusted lane and zone are used for the L and MeasZone
                                    // cells; ML and the data lookups keep the raw indices, as in
                                    // GetOutputLine.
                                    settings.adjustLaneMLine(dataToDisplay.SensorKey, dataToDisplay.BusID, ref lane, ref mLine);

                                    {   // write the fetched statictics data into a line in the DataGrid
                                        // Rows 0 to n-1 are overwritten in loop order, so the
                                        // newest package always fills the top rows. Raw values are
                                        // stored as they are, while the converted speeds are
                                        // stored as strings with one decimal.
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.UMRRID), lineCounter].Value = dataToDisplay.SensorKey;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.BusNo), lineCounter].Value = dataToDisplay.BusID;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.FrameID), lineCounter].Value = dataToDisplay.FrameID;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Seconds), lineCounter].Value = dataToDisplay.Seconds; ;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.MicroSeconds), lineCounter].Value = dataToDisplay.MicroSeconds;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Time), lineCounter].Value = dataToDisplay.DateTimeString;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Message), lineCounter].Value = lineCounter;
                                        // A negative adjusted lane shows the zone's lane from
                                        // LanesOfZones, or "-" when the zone has no entry there.
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.L), lineCounter].Value = (0 > lane) ? (dataToDisplay.LanesOfZones.ContainsKey(mLine)) ? dataToDisplay.LanesOfZones[mLine].ToString() : "-" : lane.ToString();
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.ML), lineCounter].Value = mlLoop;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Class), lineCounter].Value = vehClsLoop;
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Headway), lineCounter].Value = dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.Headway)];
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Speed85Percentile), lineCounter].Value = dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.Speed85Percentile)];
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Speed85PercentileMS), lineCounter].Value = string.Format( "{0:F1}", HMIUnitConverter.convertSpeedValue(Convert.ToDouble(dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.Speed85Percentile)]), unit, HMIUnitConverter.SpeedUnits.MeterSecond) );
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Speed85PercentileUnitSpeed), lineCounter].Value = string.Format("{0:F1}", HMIUnitConverter.convertSpeedValue(Convert.ToDouble(dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.Speed85Percentile)]), unit, HMIUnitConverter.speedHourConverter.Unit));
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.AvgSpeed), lineCounter].Value = dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.AvgSpeed)];
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.AvgSpeedMS), lineCounter].Value = string.Format("{0:F1}", HMIUnitConverter.convertSpeedValue(Convert.ToDouble(dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.AvgSpeed)]), unit, HMIUnitConverter.SpeedUnits.MeterSecond));
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.AvgSpeedUnitSpeed), lineCounter].Value = string.Format("{0:F1}", HMIUnitConverter.convertSpeedValue(Convert.ToDouble(dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.AvgSpeed)]), unit, HMIUnitConverter.speedHourConverter.Unit));
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Gap), lineCounter].Value = dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.Gap)];
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Volume), lineCounter].Value = dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.Volume)];
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.Occupancy), lineCounter].Value = dataToDisplay.StatisticsData[vehClsLoop, lLoop, mlLoop, Convert.ToInt32(StatisticItems.Occupancy)];
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.MeasZone), lineCounter].Value = TMConfiguratorSettings.SuffixFromKey(mLine);
                                        this.grid[Convert.ToInt32(StatMsgGridColumns.SensorClass), lineCounter].Value = mapping.EmbeddedClass( vehClsLoop);
                                    }   // write the fetched statictics data into a line in the DataGrid

                                    //set background colour for rows
                                    if (0 == lineCounter)
                                        this.grid.Rows[lineCounter].DefaultCellStyle.BackColor = System.Drawing.Color.Orange;
                                    else
                                    {
                                        // The first row of each package is orange; below it, even
                                        // rows are lemon chiffon and odd rows white.
                                        if (0 == (lineCounter % 2))
                                            this.grid.Rows[lineCounter].DefaultCellStyle.BackColor = System.Drawing.Color.LemonChiffon;
                                        else
                                            this.grid.Rows[lineCounter].DefaultCellStyle.BackColor = System.Drawing.Color.White;
                                    }


                                    // adjust row height for font height
                                    this.grid.Rows[lineCounter].Height = TextRenderer.MeasureText("jt", this.grid.RowTemplate.DefaultCellStyle.Font).Height + 4;



                                    lineCounter++;

                                }   // for all valid classes

                            }   // for all lanes

                        }   // for all measurement lines


                    }   // used only of better handling by code folding
                }
                catch { }
                finally
                {
                    // Resume layout
                    this.grid.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Takes the base column settings and adapts them for this grid: Seconds and MicroSeconds
        /// start hidden, Time starts at width 100, and every header comes from GetHeaderText. A col
        /// outside StatMsgGridColumns gets only the header.
        /// </summary>
        protected override SmartFrame.Modules.View.TMStatisticViewer.Settings.ColumnSettings InitColumnSettings(object col)
        {
            SmartFrame.Modules.View.TMStatisticViewer.Settings.ColumnSettings colSettings = base.InitColumnSettings(col);

            if (Enum.IsDefined(typeof(StatMsgGridColumns), col))
            {
                var statCol = (StatMsgGridColumns)col;

                // take care about the width of some columns
                switch (statCol)
                {
                    // to make this viewers content comparable with UMRR1's visualization
                    case StatMsgGridColumns.MicroSeconds:
                    case StatMsgGridColumns.Seconds:
                        colSettings.Visible = false;
                        break;

                    case StatMsgGridColumns.Time:
                        colSettings.Width = 100;
                        break;
                }
            }

            colSettings.HeaderText = GetHeaderText(col);

            return colSettings;
        }

        /// <summary>
        /// Casts col to StatMsgGridColumns, so callers have to pass a value of that enum.
        /// </summary>
        protected override string GetHeaderText(object col)
        {
            return this.GetHeaderFromTMConfigurator((StatMsgGridColumns)col);
        }

        /// <summary>
        /// Builds a header from the statistic item mapped to the column, plus a unit label: "
        /// [nativ]" for the raw speed columns, the m/s text for the MS columns, and the converter's
        /// bracketed unit for the UnitSpeed columns. Columns with no mapped item, or whose item has
        /// no text, use the base header.
        /// </summary>
        private string GetHeaderFromTMConfigurator(StatMsgGridColumns col)
        {
            StatisticItems item;

            // if there is no mapping from column to enum, we call baseclass and return its string
            if (!GetItemByCol(col, out item))
                return base.GetHeaderText(col);

            // if there is no mapping from StatisticItemEnum to its String, we call baseclass and return its string
            if (!DataToDisplay.StatisticItemsStrings.ContainsKey(item))
                return base.GetHeaderText(col);

            // we got the mapping, so try to fetch the string from ENUM-string mapping
            string header = DataToDisplay.StatisticItemsStrings[item];

            // because of multiple tags transported by this enum, we got to add some explanation to aquire the correct speed unit from the array
            if (col == StatMsgGridColumns.AvgSpeed || col == StatMsgGridColumns.Speed85Percentile)
                header += " [nativ]";
            else if (col == StatMsgGridColumns.AvgSpeedMS || col == StatMsgGridColumns.Speed85PercentileMS)
                header += " [" + SpeedTypeConverter.Unit2Text(HMIUnitConverter.SpeedUnits.MeterSecond) + "]";
            else if (col == StatMsgGridColumns.AvgSpeedUnitSpeed || col == StatMsgGridColumns.Speed85PercentileUnitSpeed)
                header += " " + HMIUnitConverter.speedHourConverter.UnitTextEmbraced;

            return header;
        }

        /// <summary>
        /// search for the "inverse map" StatisticItems
        /// </summary>
        /// <returns></returns>
        private bool GetItemByCol(StatMsgGridColumns col, out StatisticItems item)
        {
            // Linear search of the ten map entries by value, returning the first key found; Any
            // and First run the same query twice.
            if (this.statItemColMap.Where(entry => entry.Value == col).Select(entry => entry.Key).Any())
            {
                item = this.statItemColMap.Where(entry => entry.Value == col).Select(entry => entry.Key).First();
                return true;
            }

            // Reports Unknown with false when no item maps to the column.
            item = StatisticItems.Unknown;
            return false;
        }


        /// <summary>
        /// The button text serves as its state: the "create" text starts an export once a file is
        /// chosen, and the "cancel" text asks the running export to stop.
        /// </summary>
        private void btnManualExport_Click(object sender, EventArgs e)
        {
            if (this.btnManualExport.Text == SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CreateCSVManuell)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "CSV file (*.csv) |*.csv;";
                saveFileDialog.DefaultExt = "csv";

                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The worker gets the name returned by FileUtil.GetBaseFileNameForBusNoDevice,
                    // not the name from the dialog.
                    string fileName = FileUtil.GetBaseFileNameForBusNoDevice(saveFileDialog.FileName);

                    // terminate older BGW that is still running, should not happen in a sane mannage because we disable button export - but safety measure!
                    if (this.backBufferExportBGW.IsBusy)
                    {
                        // The files of the previous export are listed before cancelling, while
                        // their writers are still in exportFiles, because the worker's finally
                        // block removes them.
                        List<string> files;
                        lock (exportFiles)
                        {
                            files = this.exportFiles.Keys.Where(key => Path.GetFileNameWithoutExtension(key).StartsWith(Path.GetFileNameWithoutExtension(this.manualExportFileName))).ToList();
                        }


                        // cancel operation and wait for it
                        if (this.backBufferExportBGW.WorkerSupportsCancellation)
                            this.backBufferExportBGW.CancelAsync();

                        // Waits, bounded by the 10000 passed, for the worker to stop before
                        // deleting, since a running worker would still be writing to those files.
                        HMIUtil.FriendlyWaitFor(() => !this.backBufferExportBGW.IsBusy, 10000);
                        // after cancel, we delete the files
                        foreach (string file in files)
                        {
                            try
                            {
                                if (File.Exists(file))
                                    File.Delete(file);
                            }
                            catch (IOException) { }
                        }
                    }

                    // deleting of old files should happen after cancel and wait - otherwise the BGW recreates the old files
                    // when available, remove the export file (delete old with same name)
                    try
                    { 
                        // Writers open files in append mode, so an existing file with the chosen
                        // name is removed first so the export starts empty.
                        if (File.Exists(saveFileDialog.FileName))
                            File.Delete(saveFileDialog.FileName);
                    }
                    catch { }

                    // If the old worker is still busy after the wait, no new export starts, but
                    // the button still switches to the "cancel" text.
                    if (!backBufferExportBGW.IsBusy)
                    {
                        this.manualExportFileName = fileName;
                        backBufferExportBGW.RunWorkerAsync(fileName);
                    }


                    this.btnManualExport.Text = SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CancelCSVManuell;
                }
            }
            else if (this.btnManualExport.Text == SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CancelCSVManuell)
            {
                // This is only a request: the worker stops at its next package check, and its
                // finally block closes the files, which keep what was written.
                if (this.backBufferExportBGW.WorkerSupportsCancellation)
                    this.backBufferExportBGW.CancelAsync();

                // The text is reset here at once; the completed handler sets it again when the
                // worker ends.
                this.btnManualExport.Text = SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CreateCSVManuell;
            }
        }

        /// <summary>
        /// Opens the property editor on the auto export settings; it is shown only when
        /// SetPropertyObject accepts the object.
        /// </summary>
        private void btnSetupAutoExport_Click(object sender, EventArgs e)
        {
            PropertyEditor pp = new PropertyEditor();
            if (pp.SetPropertyObject(settings.StatisticMessageGridSettings.AutoExportSettings))
                pp.ShowDialog();
        }

        /// <summary>
        /// Keeps the Active flag in the settings in step with the check box, and starts or stops
        /// the file rotation timer.
        /// </summary>
        private void chkAutoExport_CheckedChanged(object sender, EventArgs e)
        {
            // Turning export on with no folder is refused. Setting Checked to false runs this
            // handler again, which stores Active = false and stops the timer, and then the warning
            // is shown.
            if (this.settings.StatisticMessageGridSettings.AutoExportSettings.StoringFolder == string.Empty && this.chkAutoExportActive.Checked)
            {
                this.chkAutoExportActive.Checked = false;
                ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.stringNoExportFolderSet, SwitchLevel.Warning);
                return;
            }

            this.settings.StatisticMessageGridSettings.AutoExportSettings.Active = this.chkAutoExportActive.Checked;
            this.btnSetupAutoExport.Enabled = !this.chkAutoExportActive.Checked;
            // start Timer if auto export is activated
            if (this.settings.StatisticMessageGridSettings.AutoExportSettings.Active)
                this.autoExportTimer_Tick(this, EventArgs.Empty);
            else
                autoExportTimer.Stop();
        }
    }
}
