/*
 * Lets the user pick sensors and channels from an interpreted CAN specification and writes their
 * values as delimited text rows. In file mode the rows come from a replayed recording; in live
 * mode they come from current data, with optional timed file splitting, and each row can also be
 * sent over UDP. NewCSDFile fills the two grids and copies their order and check state into
 * settings. Turning export on, or a posted replay file, leads to CreateHeaderFile, which writes a
 * companion .txt column description and gives exportHelper placeholder blocks for each sensor. The
 * DoExport overloads then turn each sensor or channel update into rows through WriteExportLine.
 * The shared StringBuilders, firstFrame and LastWritten hold state between calls, so the header
 * must exist before rows are written, and LastWritten is cleared whenever a new output file
 * starts.
 */
using System;
using System.Windows.Forms;
using SmartFrame.App.View;
using System.IO;
using SmartFrame.Basic.CANSpec;
using System.Collections.Generic;
using SmartFrame.App.Manager;
using System.Drawing;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Module.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using SmartFrame.App.Util;
using System.Linq;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Module;
using reflect = System.Reflection;

namespace SmartFrame.Modules.View.CSVExport
{
    public class CSVExportForm : SmartFrameForm
    {
        /// <summary>
        /// Backing store for the Settings property; most handlers read it without a null check, so
        /// it must be assigned before the form loads or export starts.
        /// </summary>
        private CSVExportSettings settings;
        /// <summary>
        /// Live export file name; radOnTheFly_CheckedChanged resets it to null when switching to
        /// file mode outside of playback.
        /// </summary>
        public string liveExportFileName;
        /// <summary>
        /// Set when a file export starts; DoExport uses it to skip the first control line that
        /// reports a nonzero object count, and clears it once a target or control line is due.
        /// </summary>
        private bool firstFrame;
        /// <summary>
        /// Last specification posted through NewCSDFile; CreateHeaderFile matches the selected
        /// sensor and channel names against its lists.
        /// </summary>
        private InterpretedCANData canSpecData;
        /// <summary>
        /// Holds the replay repeat setting while a file export runs, because activation turns
        /// repeat off and deactivation writes this value back.
        /// </summary>
        private bool tempRepeat;
        /// <summary>
        /// Last command passed to SetFileName; radOnTheFly_CheckedChanged checks it against Play.
        /// </summary>
        private SFCommandSwitch lastSFCommand;

        /// <summary>
        /// Separator used between every value of a row; falls back to a single space when no
        /// settings object is set.
        /// </summary>
        public string DefaultCSVSeperator
        {
            get
            {
                return settings?.DefaultCSVSeparator ?? " ";
            }
        }

        /// <summary>
        /// Text written for a missing or unset value; falls back to "-1" without settings.
        /// </summary>
        private string DefaultEmptyValue
        {
            get
            {
                return settings?.DefaultEmptyValue ?? "-1";
            }
        }

        /// <summary>
        /// The getter returns the field itself. The setter moves the PropertyChanged subscription
        /// from the old settings object to the new one, then binds the form controls to it.
        /// </summary>
        public object Settings
        {
            get
            {
                return settings as CSVExportSettings;
            }
            set
            {
                if (settings != null)
                {
                    settings.PropertyChanged -= settings_PropertyChanged;
                }

                settings = (CSVExportSettings)value;

                // Fill form controls with settings
                if (settings != null)
                {
                    settings.SetDataBindings(this);

                    // Register events
                    settings.PropertyChanged += settings_PropertyChanged;
                }

                // Make sure connections are reconnected after successfull initialisation
                // Note: This can fail intializing the ioInDr3's because their initialisation is only done in the PagedPlot window load event
                ModuleManager.Instance.PropertyChanged += Instance_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only to the "State" property, and only when it reaches ModulesInitialized, so
        /// connections are rebuilt after all module sinks and sources exist.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                // We can only reconnect ourselves after this state, because it is the first time after successfull module initialisation
                if (ModuleManager.Instance.State == ModuleManager.AppState.ModulesInitialized)
                {
                    ReconnectConnection();
                }
            }
        }

        #region Events
        /// <summary>
        /// Pushes streaming changes to exportHelper while export may be running, so port, address
        /// and enable flag take effect without restarting export. Other property names are ignored,
        /// and nothing happens without an exportHelper.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataStreamingEnabled"
                && exportHelper != null)
            {
                exportHelper.StreamingEnabled = settings.DataStreamingEnabled;
                return;
            }
            if (e.PropertyName == "DataStreamingPort"
                && exportHelper != null)
            {
                exportHelper.StreamingPort = settings.DataStreamingPort;
                return;
            }
            if (e.PropertyName == "DataStreamingAddress"
                && exportHelper != null)
            {
                // The address string from settings is converted to the IP address form that
                // exportHelper expects before it is stored.
                exportHelper.StreamingAddress = SmartFrame.Util.HMIConverter.getIPAddress(settings.DataStreamingAddress);
                return;
            }
        }

#endregion

        /// <summary>
        /// Owns the output file name, the optional StreamWriter, the UDP streamer and the column
        /// layout copied from settings at header time.
        /// </summary>
        ExportHelper exportHelper = new ExportHelper();
        /// <summary>
        /// UI timer that starts a new live export file every FileSplitInterval minutes when
        /// splitting is on.
        /// </summary>
        System.Windows.Forms.Timer autoExportTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Last replay file name posted through NewCANFile; used when export is turned on while a
        /// replay is already running.
        /// </summary>
        string replayFileName = "";
        /// <summary>
        /// Host time of the last row written for each sensor number, used to drop samples that
        /// arrive too close together; cleared whenever a new output file is created.
        /// </summary>
        private Dictionary<uint, long> LastWritten = new Dictionary<uint, long>();
        /// <summary>
        /// Channel block reused for every row: UpdateChannelsBuilder refills it and WriteExportLine
        /// appends it at the end of the line.
        /// </summary>
        private System.Text.StringBuilder sbChannels = new System.Text.StringBuilder();
        /// <summary>
        /// Row buffer reused by WriteExportLine; its length is reset to zero at the start of each
        /// row instead of allocating a new builder.
        /// </summary>
        private System.Text.StringBuilder sbExportLine = new System.Text.StringBuilder();

        /// <summary>
        /// Hooks the split timer and the global replay-stopped event, so a file export ends when
        /// playback stops.
        /// </summary>
        public CSVExportForm()
            : base()
        {
            InitializeComponent();
            autoExportTimer.Tick += autoExportTimer_Tick;
            SmartFrame.App.Forms.Controller.Controller.Instance.ReplayStopped += Instance_ReplayStopped;
            
        }


        /// <summary>
        /// The replay-stopped event may arrive on a non-UI thread, so the checkbox is changed
        /// through Invoke when required. Unchecking it runs chkExportActiv_CheckedChanged, which
        /// closes the writer and restores repeat.
        /// </summary>
        void Instance_ReplayStopped(object sender, EventArgs e)
        {
            if (chkExportActiv.InvokeRequired)
            {
                chkExportActiv.Invoke(new ChkExportActivInvoke(DeactivatechkExport) );
            }
            else
            {
                DeactivatechkExport();
            }
        }

        private void DeactivatechkExport()
        {
            this.chkExportActiv.Checked=false;
        }
        
        #region SmartFrameForm overwritings
        /// <summary>
        /// When docked or floating, the form scrolls and has no minimum size. In left auto-hide it
        /// gets a fixed 425 x 250 minimum without scrolling. Right auto-hide leaves both values as
        /// they were.
        /// </summary>
        protected override void DockStateChangeCustom()
        {
            if (DockState != SmartFrame.Forms.Docking.DockState.DockLeftAutoHide && DockState != SmartFrame.Forms.Docking.DockState.DockRightAutoHide)
            {
                this.AutoScroll = true;
                this.MinimumSize = new System.Drawing.Size(0, 0);
                this.Update();
            }
                // Desirable new min size of 425,250 - TFS:48276
            else if (DockState == SmartFrame.Forms.Docking.DockState.DockLeftAutoHide)
            {
                this.AutoScroll = false;
                this.MinimumSize = new System.Drawing.Size(425, 250);
                this.Update();
            }
        
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies settings into the option controls before their CheckedChanged handlers are
        /// attached, so this first assignment does not write the same values straight back.
        /// radOnTheFly keeps its designer-wired handler, which sets FileExport to the value it
        /// already has.
        /// </summary>
        private void CSVExport_Load(object sender, EventArgs e)
        {
            LocalizeControls();

            chkIncludeHeader.Checked = settings.IncludeHeader;
            chkIncludeSensorNo.Checked = settings.IncludeSensorNo;
            chkIncludeVideoTime.Checked = settings.IncludeVideoTime;
            chkMarkEmptyTargetList.Checked = settings.MarkEmptyTarget;
            chkResetCANTime.Checked = settings.ResetCANTime;
            radFile.Checked = settings.FileExport;
            radOnTheFly.Checked = !settings.FileExport;

            // Event handler have to been registered after settings initialisation for processing at YY template to 
            // ensure to set this values by hand to false. 
            // Attention: We do not register event handler,if the file export will be set too, becasue we do not want react on this event.
            chkIncludeHeader.CheckedChanged += CheckedChanged;
            chkIncludeSensorNo.CheckedChanged += CheckedChanged;
            chkIncludeVideoTime.CheckedChanged += CheckedChanged;
            chkMarkEmptyTargetList.CheckedChanged += CheckedChanged;
            chkResetCANTime.CheckedChanged += CheckedChanged;
        }

        /// <summary>
        /// Rebuilds the link from the interpretation module to this export module after startup. It
        /// takes interface 0 of every module loaded from this assembly as a sink, and interface 3
        /// of every interpretation module as a source. Only the first source found is ever
        /// connected.
        /// </summary>
        private void ReconnectConnection()
        {
            int count = SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList.Count;
            List<int> ownIDs = new List<int>();
            List<int> dataSourceIDs = new List<int>();
            for (int i = 0; i < count; i++)
            {
                if (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList[i].AssemblyName == @"\View_CSVExport.dll")
                {
                    ownIDs.Add(((IOModuleSettings)SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList[i]).InterfaceInfoList[0].ID);
                }
                if (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList[i].AssemblyName == @"\DataPro_Interpretation.dll")
                {
                    
                    dataSourceIDs.Add(((IOModuleSettings)SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleSettingsList[i]).InterfaceInfoList[3].ID);
                }

            }
            // Nothing is connected unless at least one sink and at least one source were found.
            if (ownIDs.Count > 0 && dataSourceIDs.Count > 0)
            {
                foreach (int id in ownIDs)
                {
                    // Add dataSourceIDs as DataSources, if there is not yet any connection leading to this ID
                    bool skipAdding = false;
                    foreach (ModuleConnection moduleConnection in SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleConnectionList)
                    {
                        // When a matching connection already exists, or the data types differ,
                        // nothing is added.
                        if (moduleConnection.DataSinkID == id && moduleConnection.DataSourceID == dataSourceIDs[0])
                        {
                            skipAdding = true;
                            break;
                        }
                    }

                    // A connection is also skipped when the sink's data type differs from the
                    // first source's data type, so only compatible modules are joined.
                    if (ModuleManager.Instance.DataSinks[id].DataType != ModuleManager.Instance.DataSources[dataSourceIDs[0]].DataType)
                    {
                        skipAdding = true;
                    }

                    if (!skipAdding)
                    {
                        // With several interpretation modules present, an error is reported but
                        // the first one is still connected.
                        if (dataSourceIDs.Count > 1)
                        {
                            ErrorManager.Error(Properties.Resources.error_ReconnectCSVExport);
                        }
                        SettingsManager.Instance.AppSettings.ModuleManagerSettings.ModuleConnectionList.Add(new ModuleConnection(dataSourceIDs[0], id));
                        // Connections are applied after each addition, and the module manager is
                        // refreshed once after all sinks have been handled.
                        ModuleManager.Instance.SetConnections();
                    }
                }
                ModuleManager.Instance.Update();   
            }
        }

        /// <summary>
        /// Replaces the designer texts with localized resource strings; called first in
        /// CSVExport_Load.
        /// </summary>
        private void LocalizeControls()
        {
            this.chkExportActiv.Text = Properties.Resources.chkExportActiv;
            this.radFile.Text = Properties.Resources.radFile;
            this.radOnTheFly.Text = Properties.Resources.radOnTheFly;
            this.colSensorName.HeaderText = Properties.Resources.colSensorName;
            this.colChannelName.HeaderText = Properties.Resources.colChannelName;
            this.chkIncludeHeader.Text = Properties.Resources.chkIncludeHeader;
            this.chkIncludeSensorNo.Text = Properties.Resources.chkIncludeSensorNo;
            this.chkResetCANTime.Text = Properties.Resources.chkResetCANTime;
            this.chkIncludeVideoTime.Text = Properties.Resources.chkIncludeVideoTime;
        }

        internal void HandleNewData(InterpretedCANData inputData)
        {
            
        }




        /// <summary>
        /// Handling Posted Messages
        /// </summary>
        /// <param name="p">Filename or new Device</param>
        internal void NewCANFile(object p)
        {
            try
            {
                if (exportHelper == null)
                {
                    return;
                }
                if (p is string)
                {
                    replayFileName = p as string;
                    if (exportHelper.ExportActive)
                    {
                        startExportDataFromFile((p as string));
                    }
                }


            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }

        }

        /// <summary>
        /// In file mode this starts a new CSV for the given source file. The name is built from
        /// settings and the source name and then passed through IncrementFilenameSuffix.
        /// LastWritten is cleared so throttling starts fresh, and the file is created before its
        /// header so that firstFrame marks the start of new data.
        /// </summary>
        private void startExportDataFromFile(string sourceFileName)
        {
            string exportFileName = "";
            // Check settings properties, if parameters are given
            if (radOnTheFly.Checked)
            {
                // In live mode with no folder configured, the user's Personal folder is stored in
                // settings and a warning is shown.
                if (settings.AutomaticFilenameFolder == "")
                {
                    ErrorManager.Error("No folder for export was chose. Data will export to Folder " + Environment.GetFolderPath(Environment.SpecialFolder.Personal), SwitchLevel.Warning);
                    settings.AutomaticFilenameFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    exportFileName = settings.AutomaticFilenameFolder + "\\" + liveExportFileName;
                }
            }
            if (settings.FileExport)
            {
                exportFileName = exportHelper.CreateNewFileName(settings.FileName, settings.AutomaticFilenameFolder, sourceFileName);
                

                exportFileName = exportHelper.IncrementFilenameSuffix(exportFileName, ".csv");
                LastWritten.Clear();
                exportHelper.CreateFile(this, exportFileName, ".csv");
                CreateHeaderFile(exportFileName);
                firstFrame = true;
            }
        }
        /// <summary>
        /// Writes the column description to the given name plus ".txt" and sets exportHelper's
        /// layout. Columns are numbered from 1, for example "1. Time [ms], 2. HostTimestamp, 3.
        /// Sensorno., " when both options are on. Each checked sensor then adds its control and
        /// target signal names, and each checked channel adds its name.
        /// </summary>
        private void CreateHeaderFile(string replayFileName)
        {
            string headerFile = replayFileName + ".txt";
            int column = 1;
            string headerInfo;
            string sHeader;
            int index;
            int ch;
            headerInfo = column++ + ". Time [ms], ";
            if (settings.IncludeVideoTime)
            {
                headerInfo += column++ + ". HostTimestamp, ";
            }
            if (settings.IncludeSensorNo)
            {
                headerInfo += column++ + ". Sensorno., ";
            }
            // Parameter which are needed for data export because the settings can not longer be accessed
            exportHelper.IncludeHeader = settings.IncludeHeader;
            exportHelper.IncludeSensorNo = settings.IncludeSensorNo;
            exportHelper.IncludeVideoTime = settings.IncludeVideoTime;
            exportHelper.MarkEmptyTarget = settings.MarkEmptyTarget;
            exportHelper.ResetCANTime = settings.ResetCANTime;
            exportHelper.EmptyEntry = DefaultEmptyValue;
        

            // Write header
            exportHelper.ExportSensors = new Dictionary<string, List<string>>();
            exportHelper.ExportSensorNumbers = new Dictionary<string, int>();
            // ch counts every grid entry, checked or not, so a sensor's exported number is its
            // position in the sensor list. For example, entries A unchecked and B checked give B
            // the number 1.
            ch = -1;
            foreach (string entry in settings.SensorGridEntries.Keys)
            {
                ch++;
                if (settings.SensorGridEntries[entry])
                {
                    foreach (Sensor sensor in canSpecData.SensorList)
                    {
                        if (sensor.SensorName == entry)
                        {
                            // Adding a name that is already present throws, which would end header
                            // creation.
                            exportHelper.ExportSensors.Add(sensor.SensorName, new List<string>(2));
                            exportHelper.ExportSensorNumbers.Add(sensor.SensorName, ch);
                            exportHelper.ExportSensors[sensor.SensorName].Add("");
                            exportHelper.ExportSensors[sensor.SensorName].Add("");
                            if (settings.IncludeHeader)
                            {
                                foreach (Signal controlSignal in sensor.ControlSignals)
                                {
                                    sHeader = controlSignal.Name;
                                    // Unless units are wanted, everything from the character
                                    // before the first '[' is cut, so "Range [m]" becomes "Range".
                                    // A '[' at position 0 is left as it is.
                                    if (!settings.WriteUnitsToHeader)
                                    {
                                        index = sHeader.IndexOf('[');
                                        if (index > 0)
                                        {
                                            sHeader = sHeader.Substring(0, index - 1);
                                        }
                                    }

                                    headerInfo += column++ + ". " + sHeader + ", ";
                                    // Continues the placeholder for this sensor: with defaults,
                                    // three control signals build "-1 -1 -1 ".
                                    exportHelper.ExportSensors[sensor.SensorName][0] += DefaultEmptyValue + DefaultCSVSeperator;
                                }
                            }
                            foreach (Signal targetSignal in sensor.TargetSignalDummy)
                            {
                                // Signals that match the sensor-ID lookups get neither a header
                                // column nor a placeholder; WriteExportLine skips them in the same
                                // way so that the columns stay aligned.
                                if (!targetSignal.Is(CANSpecHelper.SensorIDAliasLookup, CANSpecHelper.SensorIDLookup))
                                {
                                    sHeader = targetSignal.Name;
                                    if (!settings.WriteUnitsToHeader)
                                    {
                                        index = sHeader.IndexOf('[');
                                        if (index > 0)
                                        {
                                            sHeader = sHeader.Substring(0, index - 1);
                                        }
                                    }
                                    headerInfo += column++ + ". " + sHeader + ", ";
                                    exportHelper.ExportSensors[sensor.SensorName][1] += DefaultEmptyValue + DefaultCSVSeperator;
                                }
                            }
                        }
                    }
                }
            }
            // Channel columns follow the order of the checked grid entries; UpdateChannelsBuilder
            // writes the values in this same list order.
            exportHelper.ExportChannels = new List<string>();
            foreach (string entry in settings.ChannelGridEntries.Keys)
            {
                if (settings.ChannelGridEntries[entry])
                {
                    foreach (Signal channelSignal in canSpecData.ChannelList)
                    {
                        if (channelSignal.Name == entry)
                        {
                            exportHelper.ExportChannels.Add(channelSignal.Name);
                            sHeader = channelSignal.Name;
                            // Units are cut from channel names whether or not WriteUnitsToHeader
                            // is set.
                            index = sHeader.IndexOf('[');
                            if (index > 0)
                            {
                                sHeader = sHeader.Substring(0, index - 1);
                            }
                            headerInfo += column++ + ". " + sHeader + ", "; 
                        }
                    }
                }
            }

            // After the column line, the file lists the name of every checked sensor, one per
            // line, under a "Sensors:" line that starts with the configured separator.
            headerInfo = headerInfo + "\n" + settings.DefaultCSVSeparator + " Sensors:";

            // Write enabled Sensors into header - important for identification of colums in post processing
            foreach (string entry in settings.SensorGridEntries.Keys)
            {
                if (settings.SensorGridEntries[entry])
                {
                    headerInfo = headerInfo + "\n" + entry;
                }
            }

            // Write text file
            try
            {
                File.WriteAllText(headerFile, headerInfo);
            }
            catch (IOException ex)
            {
                // A write failure in live mode with no folder configured turns export off and
                // tells the user to pick a folder. Any other case is reported as an exception at
                // error level.
                if (!settings.FileExport && settings.AutomaticFilenameFolder == "")
                {

                    ErrorManager.Error(ex.Message + "\nPlease choose another folder for storing live export files (Settings -> AutomaticFilenameFolder) and reactivate export.\nPress F1 for Help.");
                    exportHelper.ExportActive = false;
                    chkExportActiv.Checked = false;
                }
                else
                {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                }
            }
        }

        /// <summary>
        /// Handling Posted Messages
        /// </summary>
        /// <param name="p">Filename or new Device</param>
        internal void NewCSDFile(object p)
        {
            // A posted object that is not InterpretedCANData becomes null, and FillGrids then
            // leaves the grids as they were. The settings lists are still rebuilt from the grids.
            canSpecData = p as InterpretedCANData;

            FillGrids(canSpecData);
            UpdateGridSettingsLists();

        }

        /// <summary>
        /// Rebuilds both settings dictionaries from the grid rows in display order, using cell 1 as
        /// the name and cell 0 as the checked state. A duplicate name keeps its first row, and
        /// sensors no longer shown in the grid drop out of settings.
        /// </summary>
        private void UpdateGridSettingsLists()
        {
            // Lists aktualisieren
            settings.SensorGridEntries.Clear();
            foreach (DataGridViewRow dgr in gridSensors.Rows)
            {
                if (!settings.SensorGridEntries.ContainsKey((string)dgr.Cells[1].Value))
                {
                   settings.SensorGridEntries.Add((string)dgr.Cells[1].Value, (bool)dgr.Cells[0].Value);
                }
            }

            settings.ChannelGridEntries.Clear();
            foreach (DataGridViewRow dgr in gridChannels.Rows)
            {
                if (!settings.ChannelGridEntries.ContainsKey((string)dgr.Cells[1].Value))
                {
                    settings.ChannelGridEntries.Add((string)dgr.Cells[1].Value, (bool)dgr.Cells[0].Value);
                }
            }
        }

        /// <summary>
        /// Refills both grids from a specification and keeps earlier check marks by name, so new
        /// entries start unchecked. Any exception while filling is swallowed, leaving the grids as
        /// far as they got.
        /// </summary>
        private void FillGrids(InterpretedCANData newCANSpecData)
        {
            if (newCANSpecData == null)
            {
                return;
            }
            try
            {
                bool isYYApp = SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SFAppType.YY;

                gridSensors.Rows.Clear();
                foreach (Sensor sensor in newCANSpecData.SensorList)
                {
                    // Sensors whose name contains "Channel" are never listed. In the YY app level,
                    // obstacle-track and stationary-target sensors are hidden as well.
                    if (!sensor.SensorName.Contains("Channel"))
                    {
                        if (!isYYApp || (sensor.InterpretationTypeAsEnum != InterpretationTypes.ObstacleTracks &&
                                         sensor.InterpretationTypeAsEnum != InterpretationTypes.StationaryTargets))
                        {
                            if (settings.SensorGridEntries.ContainsKey(sensor.SensorName))
                            {
                                gridSensors.Rows.Add(new object[] { settings.SensorGridEntries[sensor.SensorName], sensor.SensorName });
                            }
                            else
                            {
                                gridSensors.Rows.Add(new object[] { false, sensor.SensorName });
                            }
                        }
                    }
                }

                gridChannels.Rows.Clear();
                foreach (Signal channel in newCANSpecData.ChannelList)
                {
                    if (settings.ChannelGridEntries.ContainsKey(channel.Name))
                    {
                        gridChannels.Rows.Add(new object[] { settings.ChannelGridEntries[channel.Name], channel.Name });
                    }
                    else
                    {
                        gridChannels.Rows.Add(new object[] { false, channel.Name });
                    }
                }
            }
            catch
            {
                ;
            }

        }

        /// <summary>
        /// Only a change in the checkbox column of a real row that already has a name updates
        /// settings.
        /// </summary>
        private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Mono sets the values of an added row one by one after adding it, so the first one
            // raises this event while the name is still empty.
            if (e.ColumnIndex == 0 && e.RowIndex >= 0 && ((DataGridView)sender).Rows[e.RowIndex].Cells[1].Value != null)
            {
                UpdateGridSettingsLists();
            }
        }

        /// <summary>
        /// Key values are Windows key codes: Down (40) and Up (38) move the selected row in either
        /// grid. Enter (13) inserts an empty unchecked row above the selection, and Delete (46)
        /// removes the selected row only when its name is empty; both work only in the sensor grid.
        /// Each case reads the first selected row.
        /// </summary>
        private void grid_KeyDown(object sender, KeyEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if(grid == null)
            {
                return;
            }
            if (e.KeyValue == 40)
            {
                MoveRowDown(grid);
                return;
            }
            if (e.KeyValue == 38)
            {
                MoveRowUp(grid);
                return;
            }
            if (e.KeyValue == 13 && grid == gridSensors)
            {
                int index = gridSensors.SelectedRows[0].Index;
                gridSensors.Rows.Insert(index, new object[] { false, "" });
                return;
            }
            if (e.KeyValue == 46 && grid == gridSensors)
            {
                int index = gridSensors.SelectedRows[0].Index;
                if (gridSensors.SelectedRows[0].Cells[1].Value.ToString() == "")
                {
                    gridSensors.Rows.RemoveAt(index);
                }
                return;
            }
        }

        /// <summary>
        /// Requires exactly one selected row that is not the last. In a grid of 5 rows, index 4
        /// does nothing and index 2 swaps with 3. Settings are then rebuilt so that the new order
        /// reaches the export layout.
        /// </summary>
        private void MoveRowDown(DataGridView grid)
        {
            int selectedRow = -1;
            if (grid.SelectedRows.Count == 1)
            {
                selectedRow = grid.SelectedRows[0].Index;
            }
            if (selectedRow < 0 || selectedRow >= (grid.Rows.Count -1 ))
            {
                return;
            }
            MoveRow(grid, selectedRow, selectedRow + 1);
            UpdateGridSettingsLists();
        }
        /// <summary>
        /// Mirror of MoveRowDown: index 0 or no single selection does nothing; otherwise the row
        /// swaps with the one above it.
        /// </summary>
        private void MoveRowUp(DataGridView grid)
        {
            int selectedRow = -1;
            if (grid.SelectedRows.Count == 1)
            {
                selectedRow = grid.SelectedRows[0].Index;
            }
            if (selectedRow < 1 || selectedRow >= grid.Rows.Count)
            {
                return;
            }
            MoveRow(grid, selectedRow, selectedRow - 1);
            UpdateGridSettingsLists();
        }

        /// <summary>
        /// Swaps the check and name cell values of two rows in either direction; the row objects
        /// and the selected index stay where they are.
        /// </summary>
        private void MoveRow(DataGridView grid, int selectedRow, int rowToMove)
        {
            // Move the value of a row down, when there is a row below
            object oChecked = grid.Rows[rowToMove].Cells[0].Value;
            object oName = grid.Rows[rowToMove].Cells[1].Value;
            grid.Rows[rowToMove].Cells[0].Value = grid.Rows[selectedRow].Cells[0].Value;
            grid.Rows[rowToMove].Cells[1].Value = grid.Rows[selectedRow].Cells[1].Value;
            grid.Rows[selectedRow].Cells[0].Value = oChecked;
            grid.Rows[selectedRow].Cells[1].Value = oName;

        }
        /// <summary>
        /// Starts or stops export. While export is active, every control except this checkbox is
        /// disabled so that the layout cannot change. The split timer is stopped first and
        /// restarted only for live export with splitting on. Finally the streaming settings are
        /// copied into exportHelper in both directions.
        /// </summary>
        private void chkExportActiv_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (exportHelper == null)
                {
                    return;
                }
                autoExportTimer.Stop();

                foreach (Control ctrl in this.Controls)
                {
                    ctrl.Enabled = !this.chkExportActiv.Checked;
                }
                this.chkExportActiv.Enabled = true;

                exportHelper.ExportActive = chkExportActiv.Checked;

                if (exportHelper.ExportActive)
                {
                    // File mode turns replay repeat off so that a single pass is exported. If a
                    // replay is already running it starts at once; otherwise NewCANFile starts it
                    // when the next file is posted.
                    if (settings.FileExport)
                    {
                        tempRepeat = Controller.Instance.Settings.RepeatReplay;
                        Controller.Instance.Settings.RepeatReplay = false;
                        if (ControllerCore.Instance.Replaying)
                        {
                            startExportDataFromFile(replayFileName);
                        }
                    }
                    else
                    {
                        if (settings.AutomaticFilenameFolder == "")
                        {
                            ErrorManager.Error("No folder for export was chose. Data will export to Folder " + Environment.GetFolderPath(Environment.SpecialFolder.Personal), SwitchLevel.Warning);
                            settings.AutomaticFilenameFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        }
                        CreateLiveExportFiles();

                        if (settings.FileSplitEnabled)
                        {
                            // The interval is in milliseconds: a FileSplitInterval of 5 minutes
                            // gives 5 * 60 * 1000 = 300000.
                            autoExportTimer.Interval = settings.FileSplitInterval * 60 * 1000;
                            autoExportTimer.Start();
                        }
                    }
                }
                else 
                {
                    // Use tempRepeat during export, because we will disbale repeat whilst our data export. Afterwards we will reset it.
                    Controller.Instance.Settings.RepeatReplay = tempRepeat;

                    // The writer is flushed, closed and set to null, so any later row falls back
                    // to AppendAllText.
                    if (exportHelper.StreamWriter != null)
                    {
                        exportHelper.StreamWriter.Flush();
                        exportHelper.StreamWriter.Close();
                        exportHelper.StreamWriter.Dispose();
                        exportHelper.StreamWriter = null;
                    }
                }
                exportHelper.ExportActive = chkExportActiv.Checked;
                exportHelper.StreamingPort = settings.DataStreamingPort;
                exportHelper.StreamingAddress = SmartFrame.Util.HMIConverter.getIPAddress(settings.DataStreamingAddress);
                exportHelper.StreamingEnabled = settings.DataStreamingEnabled;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }
        }

        /// <summary>
        /// Starts a live file: gets a name from exportHelper, clears the throttling history, writes
        /// the header, then creates the CSV.
        /// </summary>
        private void CreateLiveExportFiles()
        {
            string file = exportHelper.GetFileNameForLiveRecord(settings.FileName, settings.AutomaticFilenameFolder, ".csv");
            LastWritten.Clear();
            CreateHeaderFile(file);
            exportHelper.CreateFile(this, file, ".csv");
        }

        /// <summary>
        /// Writes one option checkbox back to settings, chosen by comparing the sender; attached
        /// only after CSVExport_Load has set the initial values.
        /// </summary>
        private void CheckedChanged(object sender, EventArgs e)
        {
            if (sender == chkIncludeHeader)
            {
                settings.IncludeHeader = chkIncludeHeader.Checked;
                return;
            }
            if (sender == chkIncludeSensorNo)
            {
                settings.IncludeSensorNo = chkIncludeSensorNo.Checked;
                return;
            }
            if (sender == chkIncludeVideoTime)
            {
                settings.IncludeVideoTime = chkIncludeVideoTime.Checked;
                return;
            }
            if (sender == chkMarkEmptyTargetList)
            {
                settings.MarkEmptyTarget = chkMarkEmptyTargetList.Checked;
                return;
            }
            if (sender == chkResetCANTime)
            {
                settings.ResetCANTime = chkResetCANTime.Checked;
            }
        }

        /// <summary>
        /// Accepts "1" or "0"; any other text throws an exception naming the checkbox text and the
        /// value.
        /// </summary>
        private void SetCheckBox(CheckBox chkBox, string value)
        {
            if (value == "1")
            {
                chkBox.Checked = true;
                return;
            }
            if (value == "0")
            {
                chkBox.Checked = false;
                return;
            }
            throw new Exception("Invalid entry for " + chkBox.Text + " : " + value);

        }

        private void gridSensors_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Leaving live mode clears liveExportFileName unless the last command was Play. FileExport
        /// is always set to the opposite of this radio button.
        /// </summary>
        private void radOnTheFly_CheckedChanged(object sender, EventArgs e)
        {
            if ((!radOnTheFly.Checked) && (lastSFCommand != SFCommandSwitch.Play))
            {
                liveExportFileName = null;
            }
            settings.FileExport = !radOnTheFly.Checked;
        }
        #endregion

        public void UpdateUI()
        {

        }

        /// <summary>
        /// Records only the command for radOnTheFly_CheckedChanged; the file name is not stored.
        /// </summary>
        public void SetFileName(string fileName, SFCommandSwitch lastSFCommand)
        {
            this.lastSFCommand = lastSFCommand;
        }

        /// <summary>
        /// Stops the timer, then starts a new live file pair while holding the export-file lock
        /// that WriteExportLine also takes, so no row is written during the switch. The interval is
        /// read again from settings before the timer restarts, and failures are logged as warnings.
        /// </summary>
        private void autoExportTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                autoExportTimer.Stop();
                if (settings.FileSplitEnabled)
                {
                    lock (exportHelper.ExportFile)
                    {
                        CreateLiveExportFiles();
                    }

                    autoExportTimer.Interval = settings.FileSplitInterval * 60 * 1000;
                    autoExportTimer.Start();
                }
            }
            catch (Exception exception)
            {
                ErrorManager.Exception(exception, SwitchLevel.Warning);
            }
        }

        #region Methods of IExportView
        /// <summary>
        /// Handles one sensor update. Nothing is written while export is off, paused, before a
        /// header exists, or for a sensor without export columns. The channel block is refreshed
        /// first so that every row ends with the current channel values.
        /// </summary>
        internal void DoExport(Sensor channel, List<Signal> channelList)
        {
            if (!exportHelper.ExportActive ||
                exportHelper.ExportSensors == null ||
                Controller.Instance.Pausing ||
                channel == null)
            {
                return;
            }

            bool needsToWriteExportLine = false;

            UpdateChannelsBuilder(channelList);

            try
            {
                if (!exportHelper.ExportSensors.ContainsKey(channel.SensorName))
                {
                    return;
                }
                // Updates without a host time or frequency are dropped, because GetHostCANTime
                // needs both.
                if (channel.HostTimeFreq == 0 || channel.HostTime == 0)
                {
                    return;
                }
                // Per sensor number, a sample whose HostTime is less than 200 above the last
                // written one is logged and dropped. With a last time of 1000, 1150 is dropped and
                // 1200 is written and becomes the new reference.
                if (LastWritten.ContainsKey(channel.SensorNr) && channel.HostTime < LastWritten[channel.SensorNr] + 200)
                {
                    LogFileManager.Log(string.Format("DoExport - drop sample SensorNr: {0} LastHostTime: {1}, HostTime: {2}", channel.SensorNr, LastWritten[channel.SensorNr], channel.HostTime));
                    return;
                }
                LastWritten[channel.SensorNr] = channel.HostTime;

                #region control

                if (channel.ControlSignals.Count > 0)
                {
                    // A control line is due when the object-count signal, found through the
                    // NrOfObjects lookups, is not zero.
                    needsToWriteExportLine =
                        (Convert.ToInt32(InterpretedCANData.GetSignalValue(
                            channel.ControlSignals,
                            CANSpecHelper.NrOfObjectsAliasLookup,
                            CANSpecHelper.NrOfObjectsLookup)) != 0);

                    // Don't write the first data set if there are already corresponding object lists
                    if (needsToWriteExportLine && !(firstFrame))
                    {
                        WriteExportLine(channel.HostTime, channel.HostTimeFreq, channel, channel.ControlSignals, ObjectType.CONTROL, sbChannels);
                    }

                }

                #endregion

                #region target

                if (channel.TargetSignals.Count > 0)
                {
                    int count = channel.TargetSignals.Count;

                    if (channel.TargetSignals.Count == count && channel.TargetSignals.Count >= 0)
                    {
                        // The target lists are complete when the last list holds as many signals
                        // as TargetSignalDummy; then one TARGET row is written per list, even if
                        // the control count was zero.
                        if (channel.TargetSignals[count - 1].Count == channel.TargetSignalDummy.Count)
                        {
                            needsToWriteExportLine = true;
                        }
                        if (needsToWriteExportLine)
                        {
                            int jj = 0;
                            foreach (var item in channel.TargetSignals)
                            {
                                Tuple<long, long> targetObjectTime = null;
                                // Each target row uses the host time and frequency at the same
                                // index. If there are fewer timestamps it reuses the last one, and
                                // with none it passes (0, 0).
                                if (channel.TargetSignalHostTime.Count > jj)
                                {
                                    targetObjectTime = channel.TargetSignalHostTime[jj];
                                }
                                else if (channel.TargetSignalHostTime.Count > 0)
                                {
                                    targetObjectTime = channel.TargetSignalHostTime.Last();
                                }
                                else
                                {
                                    targetObjectTime = new Tuple<long, long>(0, 0);
                                }
                                WriteExportLine(targetObjectTime.Item1, targetObjectTime.Item2, channel, item, ObjectType.TARGET, sbChannels);
                                jj++;
                            }
                        }
                        // Written target lines clear firstFrame before the flag is reset.
                        if (needsToWriteExportLine)
                        {
                            firstFrame = false;
                        }
                        // Resetting the flag here means the finally block clears firstFrame only
                        // when a control line was due and no target lists were present.
                        needsToWriteExportLine = false;
                    }
                }

                #endregion

            }
            finally
            {
                if (needsToWriteExportLine)
                {
                    firstFrame = false;
                }
            }

        }




        /// <summary>
        /// Handles one channel update. When at least one sensor is exported, updates from other
        /// sensors are skipped. A CHANNEL row is written only if at least one exported channel was
        /// found in the data.
        /// </summary>
        internal void DoExport(InterpretedCANData data, Sensor channel)
        {
            
            if (!exportHelper.ExportActive || Controller.Instance.Pausing || channel == null)
            {
                return;
            }

            if (exportHelper.ExportSensors?.Count > 0 && !exportHelper.ExportSensors.ContainsKey(channel.SensorName))
            {
                return;
            }

            if (UpdateChannelsBuilder(data.ChannelList))
            {
                WriteExportLine(data.ChannelHostTime, data.ChannelHostTimeFreq, channel, data.ChannelList, ObjectType.CHANNEL, sbChannels);
            }
        }

        /// <summary>
        /// Refills sbChannels with one value and separator for each exported channel, in export
        /// order. A missing channel writes EmptyEntry. For example, exported [Speed, Yaw] with only
        /// Speed = 12.5 gives "12.5 -1 " and returns true; the method returns false when nothing
        /// matched.
        /// </summary>
        private bool UpdateChannelsBuilder(List<Signal> channelList)
        {
            //EXPC-360: Source code of ExportHelper.GetChannels was migrated to this function so that StringBuilder can be used to increase peformance. Reference to ExportHelper still exists because Modules that implement the IExportView Interface may still be using this function

            bool writeLine = false;
            sbChannels.Length = 0;

            foreach (string entry in exportHelper.ExportChannels)
            {
                bool found = false;
                foreach (Signal channelSignal in channelList)
                {
                    if (channelSignal.Name == entry)
                    {
                        if (channelSignal.Value is float)
                        {
                            // Numbers use the invariant culture, so the decimal mark is always '.'
                            // and never the same character as a comma separator.
                            sbChannels.Append(((float)channelSignal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            if (channelSignal.Value is double)
                            {
                                // Double values are written at full precision only for the IEEE754
                                // double data type; other types are narrowed to single precision
                                // first.
                                if (DataType.SP_IEEE754DOUBLE == channelSignal.DataType)
                                {
                                    sbChannels.Append(System.Convert.ToDouble(channelSignal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    sbChannels.Append(System.Convert.ToSingle(channelSignal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else
                            {
                                sbChannels.Append(channelSignal.Value);
                            }
                        }
                        found = true;
                        writeLine = true;
                        break;
                    }
                }
                if (!found)
                {
                    sbChannels.Append(exportHelper.EmptyEntry);
                }
                sbChannels.Append(DefaultCSVSeperator);
            }

            return writeLine;
        }


        
        /// <summary>
        /// Builds one row as time, separator, then an optional host timestamp, then an optional
        /// sensor number. It then adds one block per exported sensor and ends with the channel
        /// block. The parameter sbChannels hides the field of the same name, and a null argument is
        /// replaced by an empty builder.
        /// </summary>
        private void WriteExportLine(long HostTime, long HostTimeFreq, Sensor sensor, List<Signal> signalList, ObjectType messageType, System.Text.StringBuilder sbChannels)
        {

            if (!exportHelper.ExportActive)
                return;


            sbExportLine.Length = 0;

            if (sbChannels == null)
            {
                sbChannels = new System.Text.StringBuilder();
            }
            //EXPC-360: Source code of ExportHelper.GetHostCANTime was migrated to this function so that StringBuilder can be used to increase peformance. Reference to ExportHelper still exists because Modules that implement the IExportView Interface may still be using this function
            sbExportLine.Append(exportHelper.GetHostCANTime(HostTime, HostTimeFreq));
            sbExportLine.Append(DefaultCSVSeperator);

            if (exportHelper.IncludeVideoTime)
            {
                sbExportLine.Append(HostTime.ToString() + DefaultCSVSeperator);
            }

            if (exportHelper.IncludeSensorNo)
            {
                // Sensor and target rows use the grid position stored at header time; channel rows
                // use the sensor's own SensorNr.
                if (messageType != ObjectType.CHANNEL)
                {
                    sbExportLine.Append(exportHelper.ExportSensorNumbers[sensor.SensorName]);
                }
                else
                {
                    sbExportLine.Append(sensor.SensorNr);
                }
                sbExportLine.Append(DefaultCSVSeperator);
            }

            foreach (string sensorName in exportHelper.ExportSensors.Keys)
            {
                // Control columns exist only when IncludeHeader was on at header time. The row's
                // own sensor writes its current control values, and every other sensor writes its
                // placeholder.
                if (exportHelper.IncludeHeader)
                {
                    if (sensor.SensorName == sensorName)
                    {
                        foreach (Signal signal in sensor.ControlSignals)
                        {
                            if (signal.Value is float)
                            {
                                sbExportLine.Append(((float)signal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                if (signal.Value is double)
                                {
                                    if (DataType.SP_IEEE754DOUBLE == signal.DataType)
                                    {
                                        sbExportLine.Append(System.Convert.ToDouble(signal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                    else //Convert.ToSingle
                                    {
                                        sbExportLine.Append(System.Convert.ToSingle(signal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                }
                                else
                                {
                                    sbExportLine.Append(signal.Value);
                                }
                            }
                            sbExportLine.Append(DefaultCSVSeperator);
                        }
                    }
                    else
                    {
                        sbExportLine.Append(exportHelper.ExportSensors[sensorName][0]);
                    }
                }
                // Target values are written only for TARGET rows of the row's own sensor; every
                // other block gets the empty-value placeholder, so the column count matches the
                // header.
                if (messageType != ObjectType.TARGET || (messageType == ObjectType.TARGET && sensor.SensorName != sensorName))
                {
                    sbExportLine.Append(exportHelper.ExportSensors[sensorName][1]);
                }
                else
                {
                    foreach (Signal signal in signalList)
                    {
                        if (!signal.Is(CANSpecHelper.SensorIDAliasLookup, CANSpecHelper.SensorIDLookup))
                        {
                            // A target signal that was never set in this list writes the empty
                            // value, keeping its column.
                            if (!signal.WasSet)
                            {
                                sbExportLine.Append(DefaultEmptyValue + DefaultCSVSeperator);
                            }
                            else
                            {
                                if (signal.Value is float)
                                {
                                    sbExportLine.Append(((float)signal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    if (signal.Value is double)
                                    {
                                        if (DataType.SP_IEEE754DOUBLE == signal.DataType)
                                        {
                                            sbExportLine.Append(System.Convert.ToDouble(signal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else //Convert.ToSingle
                                        {
                                            sbExportLine.Append(System.Convert.ToSingle(signal.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                    }
                                    else
                                    {
                                        sbExportLine.Append(signal.Value);
                                    }
                                }
                                sbExportLine.Append(DefaultCSVSeperator);
                            }
                        }
                    }
                }
            }

            // AppendLine ends the row with the platform newline after the channel block.
            sbExportLine.AppendLine(sbChannels.ToString());

            try
            {
                //write data into file
                string data = sbExportLine.ToString();
                // Writes under the same lock as autoExportTimer_Tick, through the open
                // StreamWriter if there is one, otherwise by appending to the file path.
                lock (exportHelper.ExportFile)
                {
                    try
                    {
                        if (exportHelper.StreamWriter != null)
                        {
                            exportHelper.StreamWriter.Write(data);
                        }
                        else
                        {
                            System.IO.File.AppendAllText(exportHelper.ExportFile, data);
                        }
                    }
                    catch (IOException ex)
                    {
                        ErrorManager.Error(ex.Message + Environment.NewLine + SmartFrame.App.Properties.Resources.error_NoFileAccess) ;
                        // A file access error turns export off through the checkbox, which also
                        // closes the writer; the row is then not streamed.
                        chkExportActiv.Checked = false;
                        return;
                    }

                }
                // UDP streaming sends exactly the text written to the file, newline included. Any
                // exception from streaming or building the data is swallowed.
                if (exportHelper.StreamingEnabled)
                {
                    exportHelper.UDPStreamer.SendMessage(data, exportHelper.StreamingPort, exportHelper.StreamingAddress);
                }
            }
            catch
            {
                ;
            }
        }


        #endregion

        #region Initialisation

        /// <summary>
        /// Detaches every handler this form attached, including the one on the ModuleManager
        /// singleton, then stops and disposes the split timer before the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (settings != null)
                {
                    settings.PropertyChanged -= settings_PropertyChanged;
                }
                ModuleManager.Instance.PropertyChanged -= Instance_PropertyChanged;
                gridSensors.CellValueChanged -= grid_CellValueChanged;
                gridSensors.KeyDown -= grid_KeyDown;
                gridSensors.Click -= gridSensors_Click;
                gridChannels.CellValueChanged -= grid_CellValueChanged;
                gridChannels.KeyDown -= grid_KeyDown;
                gridChannels.Click -= gridSensors_Click;
                chkExportActiv.CheckedChanged -= chkExportActiv_CheckedChanged;
                radOnTheFly.CheckedChanged -= radOnTheFly_CheckedChanged;
                chkIncludeHeader.CheckedChanged -= CheckedChanged;
                chkIncludeSensorNo.CheckedChanged -= CheckedChanged;
                chkIncludeVideoTime.CheckedChanged -= CheckedChanged;
                chkMarkEmptyTargetList.CheckedChanged -= CheckedChanged;
                chkResetCANTime.CheckedChanged -= CheckedChanged;
                Load -= CSVExport_Load;

                if (autoExportTimer != null)
                {
                    autoExportTimer.Stop();
                    autoExportTimer.Tick -= autoExportTimer_Tick;
                    autoExportTimer.Dispose();
                    autoExportTimer = null;
                }


                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Designer layout: two grids, each with a checkbox column and a read-only name column,
        /// plus the option controls. The mark-empty-target checkbox is hidden. Handlers wired here
        /// are active from creation, unlike the option checkbox handlers that CSVExport_Load
        /// attaches later.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gridSensors = new System.Windows.Forms.DataGridView();
            this.colSensor = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colSensorName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gridChannels = new System.Windows.Forms.DataGridView();
            this.colSelectChannel = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colChannelName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chkIncludeHeader = new System.Windows.Forms.CheckBox();
            this.chkIncludeSensorNo = new System.Windows.Forms.CheckBox();
            this.chkResetCANTime = new System.Windows.Forms.CheckBox();
            this.chkMarkEmptyTargetList = new System.Windows.Forms.CheckBox();
            this.chkExportActiv = new System.Windows.Forms.CheckBox();
            this.radFile = new System.Windows.Forms.RadioButton();
            this.radOnTheFly = new System.Windows.Forms.RadioButton();
            this.chkIncludeVideoTime = new System.Windows.Forms.CheckBox();

            ((System.ComponentModel.ISupportInitialize)(this.gridSensors)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridChannels)).BeginInit();
            this.SuspendLayout();
            // 
            // gridSensors
            // 
            this.gridSensors.AllowUserToAddRows = false;
            this.gridSensors.AllowUserToDeleteRows = false;
            this.gridSensors.AllowUserToResizeColumns = false;
            this.gridSensors.AllowUserToResizeRows = false;
            this.gridSensors.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.gridSensors.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridSensors.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSensor,
            this.colSensorName});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridSensors.DefaultCellStyle = dataGridViewCellStyle1;
            this.gridSensors.Location = new System.Drawing.Point(12, 67);
            this.gridSensors.MultiSelect = false;
            this.gridSensors.Name = "gridSensors";
            this.gridSensors.RowHeadersVisible = false;
            this.gridSensors.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridSensors.Size = new System.Drawing.Size(207, 365);
            this.gridSensors.TabIndex = 2;
            this.gridSensors.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellValueChanged);
            this.gridSensors.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grid_KeyDown);
            this.gridSensors.Click += new System.EventHandler(this.gridSensors_Click);
            // 
            // colSensor
            // 
            this.colSensor.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colSensor.HeaderText = "";
            this.colSensor.Name = "colSensor";
            this.colSensor.Width = 5;
            // 
            // colSensorName
            // 
            this.colSensorName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colSensorName.HeaderText = "Sensor";
            this.colSensorName.Name = "colSensorName";
            this.colSensorName.ReadOnly = true;
            // 
            // gridChannels
            // 
            this.gridChannels.AllowUserToAddRows = false;
            this.gridChannels.AllowUserToDeleteRows = false;
            this.gridChannels.AllowUserToResizeColumns = false;
            this.gridChannels.AllowUserToResizeRows = false;
            this.gridChannels.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.gridChannels.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridChannels.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSelectChannel,
            this.colChannelName});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridChannels.DefaultCellStyle = dataGridViewCellStyle2;
            this.gridChannels.Location = new System.Drawing.Point(225, 67);
            this.gridChannels.MultiSelect = false;
            this.gridChannels.Name = "gridChannels";
            this.gridChannels.RowHeadersVisible = false;
            this.gridChannels.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridChannels.Size = new System.Drawing.Size(217, 457);
            this.gridChannels.TabIndex = 3;
            this.gridChannels.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellValueChanged);
            this.gridChannels.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grid_KeyDown);
            this.gridChannels.Click += new System.EventHandler(this.gridSensors_Click);
            // 
            // colSelectChannel
            // 
            this.colSelectChannel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colSelectChannel.HeaderText = "";
            this.colSelectChannel.Name = "colSelectChannel";
            this.colSelectChannel.Width = 5;
            // 
            // colChannelName
            // 
            this.colChannelName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colChannelName.HeaderText = "Channel";
            this.colChannelName.Name = "colChannelName";
            this.colChannelName.ReadOnly = true;
            // 
            // chkIncludeHeader
            // 
            this.chkIncludeHeader.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkIncludeHeader.AutoSize = true;
            this.chkIncludeHeader.Location = new System.Drawing.Point(12, 438);
            this.chkIncludeHeader.Name = "chkIncludeHeader";
            this.chkIncludeHeader.Size = new System.Drawing.Size(135, 17);
            this.chkIncludeHeader.TabIndex = 4;
            this.chkIncludeHeader.Text = "Include Sensor Header";
            this.chkIncludeHeader.UseVisualStyleBackColor = true;
            // 
            // chkIncludeSensorNo
            // 
            this.chkIncludeSensorNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkIncludeSensorNo.AutoSize = true;
            this.chkIncludeSensorNo.Location = new System.Drawing.Point(12, 461);
            this.chkIncludeSensorNo.Name = "chkIncludeSensorNo";
            this.chkIncludeSensorNo.Size = new System.Drawing.Size(137, 17);
            this.chkIncludeSensorNo.TabIndex = 5;
            this.chkIncludeSensorNo.Text = "Include Sensor Number";
            this.chkIncludeSensorNo.UseVisualStyleBackColor = true;
            // 
            // chkResetCANTime
            // 
            this.chkResetCANTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkResetCANTime.AutoSize = true;
            this.chkResetCANTime.Location = new System.Drawing.Point(12, 484);
            this.chkResetCANTime.Name = "chkResetCANTime";
            this.chkResetCANTime.Size = new System.Drawing.Size(128, 17);
            this.chkResetCANTime.TabIndex = 6;
            this.chkResetCANTime.Text = "Zero based CANTime";
            this.chkResetCANTime.UseVisualStyleBackColor = true;
            // 
            // chkMarkEmptyTargetList
            // 
            this.chkMarkEmptyTargetList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkMarkEmptyTargetList.AutoSize = true;
            this.chkMarkEmptyTargetList.Location = new System.Drawing.Point(13, 388);
            this.chkMarkEmptyTargetList.Name = "chkMarkEmptyTargetList";
            this.chkMarkEmptyTargetList.Size = new System.Drawing.Size(135, 17);
            this.chkMarkEmptyTargetList.TabIndex = 7;
            this.chkMarkEmptyTargetList.Text = "Mark Empty Target List";
            this.chkMarkEmptyTargetList.UseVisualStyleBackColor = true;
            this.chkMarkEmptyTargetList.Visible = false;
            // 
            // chkExportActiv
            // 
            this.chkExportActiv.Location = new System.Drawing.Point(13, 13);
            this.chkExportActiv.Name = "chkExportActiv";
            this.chkExportActiv.Size = new System.Drawing.Size(136, 16);
            this.chkExportActiv.TabIndex = 8;
            this.chkExportActiv.Text = "Export active";
            this.chkExportActiv.UseVisualStyleBackColor = true;
            this.chkExportActiv.CheckedChanged += new System.EventHandler(this.chkExportActiv_CheckedChanged);
            // 
            // radFile
            // 
            this.radFile.AutoSize = true;
            this.radFile.Location = new System.Drawing.Point(153, 12);
            this.radFile.Name = "radFile";
            this.radFile.Size = new System.Drawing.Size(136, 17);
            this.radFile.TabIndex = 9;
            this.radFile.TabStop = true;
            this.radFile.Text = "Export data from dr2 file";
            this.radFile.UseVisualStyleBackColor = true;
            // 
            // radOnTheFly
            // 
            this.radOnTheFly.AutoSize = true;
            this.radOnTheFly.Location = new System.Drawing.Point(153, 35);
            this.radOnTheFly.Name = "radOnTheFly";
            this.radOnTheFly.Size = new System.Drawing.Size(171, 17);
            this.radOnTheFly.TabIndex = 10;
            this.radOnTheFly.TabStop = true;
            this.radOnTheFly.Text = "Export currently monitored data";
            this.radOnTheFly.UseVisualStyleBackColor = true;
            this.radOnTheFly.CheckedChanged += new System.EventHandler(this.radOnTheFly_CheckedChanged);
            // 
            // chkIncludeVideoTime
            // 
            this.chkIncludeVideoTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkIncludeVideoTime.AutoSize = true;
            this.chkIncludeVideoTime.Location = new System.Drawing.Point(12, 507);
            this.chkIncludeVideoTime.Name = "chkIncludeVideoTime";
            this.chkIncludeVideoTime.Size = new System.Drawing.Size(163, 17);
            this.chkIncludeVideoTime.TabIndex = 11;
            this.chkIncludeVideoTime.Text = "Include 64bit HostTimestamp";
            this.chkIncludeVideoTime.UseVisualStyleBackColor = true;
            // 
            // CSVExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(454, 529);
            this.Controls.Add(this.chkIncludeVideoTime);
            this.Controls.Add(this.chkExportActiv);
            this.Controls.Add(this.chkMarkEmptyTargetList);
            this.Controls.Add(this.chkResetCANTime);
            this.Controls.Add(this.radOnTheFly);
            this.Controls.Add(this.chkIncludeSensorNo);
            this.Controls.Add(this.chkIncludeHeader);
            this.Controls.Add(this.radFile);
            this.Controls.Add(this.gridSensors);
            this.Controls.Add(this.gridChannels);
            this.MaximumSize = new System.Drawing.Size(470, 1000);
            this.MinimumSize = new System.Drawing.Size(470, 300);
            this.Name = "CSVExportForm";
            this.Text = "CSV Export";
            this.Load += new System.EventHandler(this.CSVExport_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridSensors)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridChannels)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView gridSensors;
        private System.Windows.Forms.DataGridView gridChannels;
        private System.Windows.Forms.CheckBox chkIncludeHeader;
        private System.Windows.Forms.CheckBox chkIncludeSensorNo;
        private System.Windows.Forms.CheckBox chkResetCANTime;
        private System.Windows.Forms.CheckBox chkMarkEmptyTargetList;
        private System.Windows.Forms.CheckBox chkExportActiv;
        private System.Windows.Forms.RadioButton radFile;
        private System.Windows.Forms.RadioButton radOnTheFly;
        private System.Windows.Forms.CheckBox chkIncludeVideoTime;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colSelectChannel;
        private System.Windows.Forms.DataGridViewTextBoxColumn colChannelName;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colSensor;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSensorName;
       
        /// <summary>
        /// Signature used by Instance_ReplayStopped to marshal DeactivatechkExport onto the UI
        /// thread.
        /// </summary>
        private delegate void ChkExportActivInvoke();
       
       #endregion

    }
}
