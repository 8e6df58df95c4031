/*
 * Displays the targets reported by one chosen sensor from interpreted CAN data in a grid, with one
 * row per target and one column per target signal. Data arrive through the TDataSink created in
 * CreateDataInterfaces and reach the overrides InitView and UpdateDataCustom. The combo box
 * handler and InitGrid rebuild the columns whenever the chosen sensor changes. selectedSensorID,
 * mapped from the combo index through Index2Sensor, is the shared state the handlers check before
 * indexing SensorList. ColumnPlotHelper collects column values into array plots for the command
 * output, and the context menu and double click pass cell positions to singleValueHelper.
 */
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;

using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.App.Module.View;

using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Settings.Module.View;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Modules.View.SensorTargetList
{
    /// <summary>
    /// Datagrid for target list reading from CAN
    /// shows one row for each target of the selected sensor
    /// displays one column for each signal of a target
    /// </summary>
    [App.Settings.Module.App.SFPropertyAccessControl(NotAllowedUserLevels = new App.Settings.Module.App.SFUserLevel[] { App.Settings.Module.App.SFUserLevel.UserLevel4, App.Settings.Module.App.SFUserLevel.UserLevel3 })]
    public class View_SensorTargetList : InterpretedCANDataPerSensorViewModule, ISFMultipleView
    {
        /// <summary>
        /// Is called when the Settings instance has been assigned to the module
        /// Override for initialization functionality
        /// </summary>
        public override object Settings
        {
            get { return settings; }
            // Any value that is not a SensorTargetListSettings makes the cast throw. The standard
            // style block writes into the settings object itself, so the chosen font and colours
            // travel with it. Sorting is disabled afterwards, and Refresh redraws the grid with
            // the result.
            set
            {
                settings = (SensorTargetListSettings)value;
                dataGridForm.Settings = settings;
                dataGridForm.DataGridControl.Settings.RowCount = -1;

                columnPlotHelper.Settings = settings;
                if (settings.DataGridControlSettings.SetTableStyleToStandard)
                {
                    settings.DataGridControlSettings.TableStyle.Font =
                        new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.GraphicsUnit.Point);
                    settings.DataGridControlSettings.TableStyle.ForeColor = System.Drawing.Color.Aquamarine;
                    settings.DataGridControlSettings.TableStyle.BackColor = System.Drawing.Color.Black;
                    settings.DataGridControlSettings.TableStyle.AlternatingBackColor = System.Drawing.Color.FromArgb(55, 55, 55);
                }
                dataGridForm.DataGridControl.Settings.TableStyle.AllowSorting = false;
                dataGridForm.DataGridControl.Refresh();
            }
        }

        #region private
        
        private TDataSink<InterpretedCANData> dataInterface;

        private TDataSource<SFCommand> commandOutput;

        private App.Forms.ModuleForms.DynColDataGridSelectionForm dataGridForm;

        private System.Windows.Forms.ToolStripMenuItem tsmiAddToOsci = new System.Windows.Forms.ToolStripMenuItem();

        private App.Controls.Grid.ColumnPlotHelper columnPlotHelper;
        // SensorList index for the current combo selection; a negative value means no valid
        // sensor, and the methods that index with it check this first.
        private int selectedSensorID = 0;

        private SensorTargetListSettings settings;

        // Signal names from the current sensor's target template, rebuilt by InitGrid and handed
        // to SetColumns as column headers.
        private List<string> columnHeaderNames = new List<string>();

        private InterpretedCANData lastCompleteSensorList = null;

        [Obsolete]
        private int GetSelectedSensorNr(System.Windows.Forms.ComboBox comboBox)
        {
            // A null combo box and an empty selection both give index -1 before the mapping.
            int index = comboBox?.SelectedIndex ?? -1;
            return Index2Sensor(index);
        }

        #endregion


        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public View_SensorTargetList() : base(new App.Forms.ModuleForms.DynColDataGridSelectionForm())
        {
            // The form handed to the base constructor is read back through window and cast, so the
            // handlers below work on this form's grid and combo box.
            dataGridForm = (App.Forms.ModuleForms.DynColDataGridSelectionForm)window;

            // SelectionChangeCommitted fires only for choices the user makes, so the SelectedIndex
            // assignments in InitGrid do not re-enter this handler.
            dataGridForm.ChooseDataSourceList.SelectionChangeCommitted += new System.EventHandler(this.ChooseDataSourceList_SelectedIndexChanged);
            dataGridForm.DataGridControl.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridControl_CellDoubleClick);
            dataGridForm.DataGridControl.TSMIResetValueClick += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.DataGridControl_ResetValues);


            // tsmiAddToOsci which shown
            tsmiAddToOsci.Text = "Add cell value to osci";
            tsmiAddToOsci.Click += tsmiAddToOsci_Click;
            // The Opening handler decides the visibility of the osci item each time the menu
            // opens.
            dataGridForm.DataGridControl.GridContextMenu.Opening += GridContextMenu_Opening;
            dataGridForm.DataGridControl.GridContextMenu.Items.Add(tsmiAddToOsci);

            
            // some settings to datagrid menu
            dataGridForm.DataGridControl.ShowResetValuesItemInContextMenu = true;
            dataGridForm.DataGridControl.ShowAutoAlignColumnsInContextMenu = true;
            dataGridForm.DataGridControl.ShowAutoResetColumnsInContextMenu = true;
            dataGridForm.DataGridControl.ShowClearDataInContextMenu = false;

            // init of plot menu
            columnPlotHelper = new SmartFrame.App.Controls.Grid.ColumnPlotHelper(dataGridForm.DataGridControl, commandOutput, "submode");
        }

        #endregion

        #region event handling

        /// <summary>
        /// Interpreted data in; the array plots of chosen columns out to the osci.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            // Both interfaces are tagged with the concrete type name and registered in
            // dataInterfaces, with the input first and the command output second.
            dataInterface = new TDataSink<InterpretedCANData>();
            dataInterface.module = GetType().Name;
            dataInterfaces.Add(dataInterface);
            dataInterface.GotNewDataEvent += dataInterface_GotNewDataEvent;

            commandOutput = new TDataSource<SFCommand>();
            commandOutput.module = GetType().Name;
            dataInterfaces.Add(commandOutput);
        }


        /// <summary>
        /// Reset saved values
        /// </summary>
        private void DataGridControl_ResetValues(object sender, System.Windows.Forms.DataGridViewCellValueEventArgs e)
        {
            // Returns when no data have arrived yet or no sensor is selected. Otherwise it empties
            // the stored target rows of that sensor and clears the grid's dynamic table.
            if (interpretedCANData == null || selectedSensorID < 0) return;

            interpretedCANData.SensorList[selectedSensorID].TargetSignals.Clear();
            dataGridForm.DataGridControl.ClearDynDataTable();
        }


        /// <summary>
        /// Is called to create a menu items which are inserted to SensorTargetList henu
        /// <para>Implement a list with created menu items </para> 
        /// </summary>
        protected override void CreateMenuItemList() 
        {
            //Create list
            tsmiList = new List<System.Windows.Forms.ToolStripMenuItem>();

            //Create new menu item
            System.Windows.Forms.ToolStripMenuItem tsmi = new System.Windows.Forms.ToolStripMenuItem();
            
            // assign a save mode and a mode require to show is (eg item shows mode is visible ore mode is not visible)
            // last parm says that the menu item will placed on module menu strip
            tsmi.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewInterpreted, 0);
            
            //Add to list
            tsmiList.Add(tsmi);
        }

        
        /// <summary>
        /// Is called when user changes the sensor in combo box
        /// Implemnt new sensor index
        /// </summary>
        private void ChooseDataSourceList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Settings keep the raw combo index so the choice persists, while selectedSensorID
            // keeps the mapped SensorList index that the other methods use.
            settings.SelectedID = dataGridForm.ChooseDataSourceList.SelectedIndex;
            selectedSensorID = Index2Sensor(settings.SelectedID);

            // Columns are rebuilt before the redraw so that values land under the new sensor's
            // signals. The redraw uses the data already held instead of waiting for the next
            // input.
            InitGrid();
            if (interpretedCANData != null) UpdateData(interpretedCANData, false);
        }

        protected override void InitView(InterpretedCANData newInterpretedCANData)
        {
            // Returning early on null leaves doViewReinit as it was, so the view still counts as
            // not initialized.
            if (newInterpretedCANData == null) 
                return;
            
            InitComboBox(dataGridForm.ChooseDataSourceList, settings);

            selectedSensorID = Index2Sensor(settings.SelectedID);
            // Calling the selection handler directly runs the same save, column rebuild and redraw
            // path as a user choice, using the index restored from settings.
            ChooseDataSourceList_SelectedIndexChanged(this, new System.EventArgs());

            // view was able to initialize successfully
            doViewReinit = false;
        }

        // check if sensor is assigned for this view
        // by default only target sensors are used
        protected override bool useSensor(Sensor s) 
        { 
            // A sensor qualifies only if the base accepts it, its target template holds at least
            // one signal and its UsageType is below 20. InitGrid and UpdateDataCustom skip every
            // other sensor.
            return base.useSensor(s) && s.TargetSignalDummy.Any() && s.UsageType < 20;
        }

        #endregion

        #region view/data init


        /// <summary>
        /// change chiose combo box and table heads after input
        /// </summary>
        private void InitGrid()
        {
            // Nothing is rebuilt while no sensor list is available.
            if (interpretedCANData?.SensorList == null || !interpretedCANDataForInit.SensorList.Any())
                return;

            // An out-of-range ID falls back to the first combo entry, or to -1 with no selection
            // when the combo is empty. For example, with three sensors and ID 5, index 0 is
            // selected and mapped again through Index2Sensor. The chained assignment writes the
            // same value to the combo box and to settings.
            if (selectedSensorID < 0
                || interpretedCANDataForInit.SensorList.Count <= selectedSensorID)
            {
                //sensor mismatch has to choose first sensor
                if (dataGridForm.ChooseDataSourceList.Items.Count == 0)
                {
                    dataGridForm.ChooseDataSourceList.SelectedIndex =
                        settings.SelectedID =
                        -1;
                    return;
                }
                else
                {
                    dataGridForm.ChooseDataSourceList.SelectedIndex = 
                        settings.SelectedID = 
                        0;

                    selectedSensorID = Index2Sensor(0);
                    // If even the first entry maps to no sensor, the grid is left untouched, and
                    // BeginUpdate has not been called yet.
                    if (selectedSensorID < 0) return;
                }
            }

            Sensor newSensor = interpretedCANData.SensorList[selectedSensorID];
            try
            {
                // BeginUpdate is paired with EndUpdate in the finally block, which also runs on
                // the early return below and when an exception is swallowed.
                dataGridForm.DataGridControl.BeginUpdate();
                dataGridForm.DataGridControl.ClearDataTable(false);
                columnHeaderNames.Clear();
                // An unusable sensor leaves the grid with a cleared data table and no header
                // names.
                if (!useSensor(newSensor)) return;

                List<Type> dataTypes = new List<Type>();

                // Each template signal gives one column, named after the signal and typed by the
                // runtime type of its Value. This order is the column order that UpdateDataCustom
                // fills by position.
                foreach (var sig in newSensor.TargetSignalDummy)
                {
                    columnHeaderNames.Add(sig.Name);
                    dataTypes.Add(sig.Value.GetType());
                }

                dataGridForm.DataGridControl.SetColumns(columnHeaderNames, dataTypes);

                // set plot background color for columns
                columnPlotHelper.SetBackgroundColorOfPlotArrayColumns();
            }
            catch
            {
            }
            finally
            {
                // set number format for some cell
                List<SFDataGridColumnStyle> columns = dataGridForm.DataGridControl.Settings.TableStyle?.Columns;
                // Each column takes its format from the first template signal whose name is a
                // prefix of its MappingName. An empty format leaves the column's existing format
                // in place.
                if (columns != null && 0 < columns.Count)
                {
                    foreach (SFDataGridColumnStyle column in columns)
                    {
                        foreach (var sig in newSensor.TargetSignalDummy)
                        {
                            if (!column.MappingName.StartsWith(sig.Name))
                                continue;

                            String format = string.Empty;
                            // Float and fixed-point types get a fixed-point format unless one
                            // starting with F is already set. A SFixed22 column formatted as N2
                            // becomes F7, while a column already at F2 stays F2.
                            switch (sig.DataType)
                            {
                                case DataType.SP_IEEE754FLOAT:
                                    {
                                        if (!column.Format.StartsWith("F"))
                                        {
                                            format = "F4";
                                        }
                                    }
                                    break;
                                case DataType.UFixed16:
                                {
                                    if (!column.Format.StartsWith("F"))
                                    {
                                        format = "F4";
                                    }
                                }
                                    break;
                                case DataType.SFixed22:
                                    {
                                        if (!column.Format.StartsWith("F"))
                                        {
                                            format = "F7";
                                        }
                                    }
                                    break;
                            }
                            // Integer signals with the status flag unit are shown in hex, for
                            // example X2 for SP_UINT16. Integer signals with any other unit get
                            // the general format G.
                            if (DataUnit.StatusFlags == sig.DataUnit)
                            {
                                switch (sig.DataType)
                                {
                                    case DataType.SP_UINT8:
                                        format = "X1";
                                        break;
                                    case DataType.SP_UINT16:
                                        format = "X2";
                                        break;
                                    case DataType.SP_UINTEGER:
                                        format = "X4";
                                        break;
                                    case DataType.SP_UINT64:
                                        format = "X8";
                                        break;
                                    case DataType.SP_INT8:
                                        format = "X1";
                                        break;
                                    case DataType.SP_INT16:
                                        format = "X2";
                                        break;
                                    case DataType.SP_INTEGER:
                                        format = "X4";
                                        break;
                                    case DataType.SP_INT64:
                                        format = "X8";
                                        break;

                                }
                            }
                            else
                            {
                                switch (sig.DataType)
                                {
                                    case DataType.SP_UINT8:
                                    case DataType.SP_UINT16:
                                    case DataType.SP_UINTEGER:
                                    case DataType.SP_UINT64:
                                    case DataType.SP_INT8:
                                    case DataType.SP_INT16:
                                    case DataType.SP_INTEGER:
                                    case DataType.SP_INT64:
                                        format = "G";
                                        break;
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(format))
                            {
                                column.Format = format;
                            }
                            // Only the first matching signal counts. For a column named DistX, a
                            // signal Dist listed before DistX decides the format.
                            break;
                        }

                    }
                }

                dataGridForm.DataGridControl.EndUpdate();
            }
        }
        #endregion


        #region update
        // Written into the cell of any signal whose WasSet flag is false, in place of its value.
        private static int valueNotSet = 1111111;
        /// <summary>
        /// Is called to update data in datagrid
        /// </summary>
        /// <param name="completeSensorList">Complete sensorlist including all sensors</param>
        /// <param name="checkSensorNumber">Flag that the sensor number which is shown in view has changed and view must be updated</param>
        protected override void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber)
        {
            try
            {
                // Leaves the grid unchanged when there is no list or the selected ID lies outside
                // it.
                if (completeSensorList?.SensorList == null
                    || completeSensorList.SensorList.Count <= selectedSensorID
                    || selectedSensorID < 0
                    )
                    return;

                // Whether the sensor is usable is judged on the stored interpretedCANData, but the
                // rows are filled from the sensor at the same index in completeSensorList.
                Sensor selectedSensor = interpretedCANData.SensorList[selectedSensorID];
                if (!useSensor(selectedSensor))
                    return;
                // When checkSensorNumber is set, only data triggered by the shown sensor redraw
                // it. An update triggered by sensor 2 is ignored while sensor 1 is shown.
                if (checkSensorNumber && completeSensorList.TriggeredSensorID != selectedSensorID)
                    return;

                selectedSensor = completeSensorList.SensorList[selectedSensorID];


                if (settings.ChoosenArrayPlotFields.Contains(columnPlotHelper.ChirpString))
                {
                    // The sub-mode is looked up under either signal name. When the lookup returns
                    // null, the previous LastChirp is kept.
                    columnPlotHelper.LastChirp = Convert.ToInt32(InterpretedCANData.GetSignalValue(selectedSensor.ControlSignals, new string[] { "Sensor_SubMode", "SUB_MODE" }) ?? columnPlotHelper.LastChirp);
                }

                // flag if at least one entry is available. Otherwise plot will not be updated
                bool allValuesAdded = selectedSensor.TargetSignals.Count > 0;

                // Holding viewDataLock keeps the row trim, the clearing of the plot lists and all
                // cell writes together against other code that locks the same object.
                lock (viewDataLock)
                {
                    dataGridForm.DataGridControl.RemoveRows(selectedSensor.TargetSignals.Count);

                    int currentRow = 0;
                    int currentColumn = 0;

                    // The plot value lists are emptied so that each update sends only the values
                    // of this update's targets.
                    columnPlotHelper.ClearValueLists();

                    for (int i = 0; i < selectedSensor.TargetSignals.Count; i++)
                    {
                        List<Signal> targetSignals = selectedSensor.TargetSignals[i];

                        currentColumn = 0;
                        for (int j = 0; j < targetSignals.Count; j++)
                        {
                            Signal sig = targetSignals[j];

                            // Row i is target i and column j is that target's j-th signal. This
                            // relies on each target listing its signals in the same order as the
                            // template InitGrid used for the columns.
                            dataGridForm.DataGridControl.SetCellValue(currentRow, currentColumn, sig.WasSet ? sig.Value : valueNotSet);
                            // allValuesAdded stays true only while there is at
                            // least one target and every add succeeds. Only then are the plots
                            // sent and the form updated.
                            allValuesAdded &= columnPlotHelper.AddToArrayPlotList(sig.Name, sig.Value);                            

                            currentColumn++;
                        }
                        currentRow++;
                    }
                }

                // Plot data
                if (allValuesAdded)
                {
                    columnPlotHelper.SendOutArrayPlotLists(true);
                    dataGridForm.UpdateData();
                }


            }
            catch (Exception)
            {
            }
        }

        protected override void RedrawCustom()
        {
            // Only ends the grid's update batch; no data are rewritten here.
            dataGridForm.DataGridControl.EndUpdate();
        }
        #endregion

        #region ISFMultipleView

        private bool isFirstView;
        // As explicit interface members, these properties are reachable only through an
        // ISFMultipleView reference.
        bool ISFMultipleView.IsFirstView
        {
            get { return isFirstView; }
            set { isFirstView = value; }
        }

        private int sourceID = 0;
        int ISFMultipleView.SourceID
        {
            get { return sourceID; }
            set { sourceID = value; }
        }

        public string GroupName
        {
            get
            {
                return Properties.Resources.multipleViewGroupName;
            }
        }
        public bool EnableMultipleView
        {
            get
            {
                // Multiple views are offered to every runtime user level except UserLevel2,
                // UserLevel3, UserLevel4 and UserLevelRecordData.
                var userLevel = App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime;
                if (userLevel == App.Settings.Module.App.SFUserLevel.UserLevel2
                    || userLevel == App.Settings.Module.App.SFUserLevel.UserLevel3
                    || userLevel == App.Settings.Module.App.SFUserLevel.UserLevel4
                    || userLevel == App.Settings.Module.App.SFUserLevel.UserLevelRecordData
                    )
                    return false;

                return true;
            }
        }

        public bool EnableOwnSubMenu { get { return false; } }

        #endregion ISFMultipleView

        #region DataGrid event
        private void DataGridControl_CellDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (singleValueHelper != null && 0 <= selectedSensorID)
            {                
                int currentRow = e.RowIndex;
                // The helper receives the grid column index minus one, so a double click in grid
                // column 3 is reported as column 2. The row index is passed unchanged.
                int currentColumn = e.ColumnIndex - 1;

                singleValueHelper.RaiseNewSingleValueFormAcquired(selectedSensorID, currentRow, currentColumn);
            }
        }

        private void tsmiAddToOsci_Click(object sender, System.EventArgs e)
        {
            if (singleValueHelper != null && 0 <= selectedSensorID)
            {
                // Uses the grid's current cell rather than the click position, with the same
                // minus-one column shift as a double click.
                int currentRow = dataGridForm.DataGridControl.CurrentCell.RowNumber;
                int currentColumn = dataGridForm.DataGridControl.CurrentCell.ColumnNumber - 1;

                singleValueHelper.RaiseAddSingleValueToOsci(selectedSensorID, currentRow, currentColumn);
            }
        }

        private void GridContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without a single value helper, the method also returns before the plot choice menu
            // is prepared.
            if (singleValueHelper == null)
                return;

            bool oscIsAvailable = false;
            // The helper fills the flag by reference, and the osci item is hidden unless the flag
            // comes back true.
            singleValueHelper.RaiseOsciAvailableCheck(ref oscIsAvailable);

            tsmiAddToOsci.Visible = oscIsAvailable;

            columnPlotHelper.cmsPlotArrayChoice_Opening(sender, e);
        }

        #endregion // DataGrid event
    }
}
