/*
 * Shows the channel list of interpreted CAN data as rows in a data grid and passes grid actions on
 * to the single-value helper. The constructor wraps a new DataGridForm and hooks the double-click
 * and context menu events. The Settings setter then prepares the grid for Signal rows and, when no
 * column list exists yet, removes the DataType and DataUnit columns. CreateDataInterfaces
 * registers one input sink for interpreted data. The view hooks pair up: InitView opens a
 * BeginUpdate and refills the bound rows, and RedrawCustom closes it with EndUpdate.
 */
using SmartFrame.Modules.DataPro.Interpretation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SmartFrame.App.Forms.ModuleForms;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic;

namespace SmartFrame.Modules.View.CANChannelList
{
    /// <summary>
    /// Module for displaying CANChannelList
    /// </summary>
    public class View_CANChannelList : InterpretedCANDataViewModule
    {
        /// <summary>
        /// The single input sink, whose owner name, buffer limit and new-data handler are set in
        /// CreateDataInterfaces.
        /// </summary>
        TDataSink<InterpretedCANData> interpretedCANDataInput = new TDataSink<InterpretedCANData>();
        DataGridForm dataGridForm;

        ToolStripMenuItem tsmiAddToOsci;

        private CANChannelListSettings settings;
        public override object Settings
        {
            get { return settings; }
            set
            {
                settings = (CANChannelListSettings)value;

                // This records whether the column list was null before the form sees these
                // settings, and only in that case does ManipulateSettings run after
                // dataGridForm.Settings is assigned.
                bool setInitEntries = false;
                if (settings.DataGridControlSettings.ColumnSettingsList == null)
                {
                    setInitEntries = true;
                }

                dataGridForm.Settings = settings;

                if (setInitEntries)
                {
                    ManipulateSettings(settings);
                }

                // Sorting is switched off and the row type is set to Signal before InitDataGrid,
                // so the grid is built for Signal items.
                dataGridForm.DataGridControl.Settings.TableStyle.AllowSorting = false;
                Signal item = new Signal();
                dataGridForm.DataGridControl.ListItemType = item.GetType();
                dataGridForm.DataGridControl.InitDataGrid();

                dataGridForm.DataGridControl.ShowShowItemInContextMenu = true;
                dataGridForm.DataGridControl.ShowResetValuesItemInContextMenu = true;

                // With SetTableStyleToStandard set, the table style is overwritten with an 11
                // point font, aquamarine text on black and dark grey alternating rows.
                if (settings.DataGridControlSettings.SetTableStyleToStandard)
                {
                    settings.DataGridControlSettings.TableStyle.Font =
                        new System.Drawing.Font("Microsoft Sans Serif", 11F,
                        System.Drawing.GraphicsUnit.Point);
                    settings.DataGridControlSettings.TableStyle.ForeColor = System.Drawing.Color.Aquamarine;
                    settings.DataGridControlSettings.TableStyle.BackColor = System.Drawing.Color.Black;
                    settings.DataGridControlSettings.TableStyle.AlternatingBackColor = System.Drawing.Color.FromArgb(55, 55, 55);

                    // The count check guards the index accesses, so a style with four or more
                    // columns hides its third and fourth columns (indexes 2 and 3), while one with
                    // exactly three keeps all of them visible.
                    if (settings.DataGridControlSettings.TableStyle.Columns.Count > 3)
                    {
                        settings.DataGridControlSettings.TableStyle.Columns[2].Visible = false;
                        settings.DataGridControlSettings.TableStyle.Columns[3].Visible = false;
                        settings.DataGridControlSettings.TableStyle.CheckColumnSettings();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the columns named DataType and DataUnit and removes each one after the loop, so
        /// the list is not changed while it is being enumerated, then hands the changed settings
        /// back to the form. If several columns share a name, only the last one seen is removed.
        /// </summary>
        private void ManipulateSettings(CANChannelListSettings settings)
        {
            DataGridColumn type = null;
            DataGridColumn unit = null;
            if (settings.DataGridControlSettings.ColumnSettingsList == null) return;
            foreach (DataGridColumn dc in settings.DataGridControlSettings.ColumnSettingsList)
            {
                if (dc.Name == "DataType")
                {
                    type = dc;
                }
                if (dc.Name == "DataUnit")
                {
                    unit = dc;
                }
            }
            if (type != null)
            {
                settings.DataGridControlSettings.ColumnSettingsList.Remove(type);
            }
            if (unit != null)
            {
                settings.DataGridControlSettings.ColumnSettingsList.Remove(unit);
            }
            dataGridForm.Settings = settings;
        }

        public View_CANChannelList()
            : base(new DataGridForm())
        {
            // window is the DataGridForm passed to the base constructor, so this cast holds.
            dataGridForm = (DataGridForm)window;
            dataGridForm.DataGridControl.CellDoubleClick += DataGridControl_CellDoubleClick;

            // The Add to Osci item is appended to the grid's context menu, and its visibility is
            // decided again each time the menu opens.
            tsmiAddToOsci = new ToolStripMenuItem();
            tsmiAddToOsci.Text = "Add to Osci";
            tsmiAddToOsci.Click += tsmiAddToOsci_Click;
            dataGridForm.DataGridControl.GridContextMenu.Opening += GridContextMenu_Opening;
            dataGridForm.DataGridControl.GridContextMenu.Items.Add(tsmiAddToOsci);
        }

        #region IModule Member

        public override void CreateDataInterfaces()
        {
            string tClassName = DebugHelper.AddModuleExt(GetType().Name);
            interpretedCANDataInput.module = tClassName;

            // Incoming data is buffered up to 20 entries, and the handler is attached only after
            // the sink has been added to dataInterfaces.
            interpretedCANDataInput.MaxBufferSize = 20;
            dataInterfaces.Add(interpretedCANDataInput);
            interpretedCANDataInput.GotNewDataEvent += new NewDataEventHandler(dataInterface_GotNewDataEvent);
        }
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();

            ToolStripMenuItem tsmi = new ToolStripMenuItem();
            tsmi.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewInterpreted, (int)SmartFrameModule.statusState.WAITING_FOR_INPUT);
            tsmiList.Add(tsmi);
        }

        #endregion

        #region Data Grid Control

        protected override void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber)
        {
            // Rows are refreshed from ChannelList only when checkSensorNumber is false, and a true
            // value leaves the grid unchanged here.
            if (!checkSensorNumber)
            {
                UpdateData(completeSensorList.ChannelList);
            }
        }

        protected override void RedrawCustom()
        {
            // Pairs with the BeginUpdate opened in InitView.
            dataGridForm.DataGridControl.EndUpdate();
        }

        protected override void InitView(InterpretedCANData newInterpretedCANData)
        {
            dataGridForm.DataGridControl.BeginUpdate();

            // Both the binding source and the data table are cleared before refilling, so the grid
            // holds only the current channels and no rows from the previous list.
            dataGridForm.DataGridControl.BindingSource.Clear();
            dataGridForm.DataGridControl.ClearDataTable(false);
            foreach (Signal channel in interpretedCANData.ChannelList)
            {
                dataGridForm.DataGridControl.BindingSource.Add(channel);
            }

            // Clearing doViewReinit marks the rebuild as done.
            doViewReinit = false;
        }
        #endregion

        #region Form Events

        private void DataGridControl_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (singleValueHelper != null)
            {
                int row = -1;
                int col = -1;

                // row and col stay -1, and only the clicked row index goes to the helper.
                int index = e.RowIndex;
                singleValueHelper.RaiseNewSingleValueFormAcquired(row, col, index);
            }
        }

        private void tsmiAddToOsci_Click(object sender, EventArgs e)
        {
            if (singleValueHelper != null)
            {
                int row = -1;
                int col = -1;

                // The index comes from the grid's current cell rather than from where the menu was
                // opened.
                int index = dataGridForm.DataGridControl.CurrentCell.RowNumber;
                singleValueHelper.RaiseAddSingleValueToOsci(row, col, index);
            }
        }

        private void GridContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Without a helper, the item keeps whatever visibility it had before.
            if (singleValueHelper == null) return;

            bool osciAvailable = false;
            // osciAvailable starts false and is filled through the ref argument, so the item stays
            // hidden unless the helper's check sets it to true.
            singleValueHelper.RaiseOsciAvailableCheck(ref osciAvailable);

            tsmiAddToOsci.Visible = osciAvailable;
        }
        #endregion Form Events
    }
}
