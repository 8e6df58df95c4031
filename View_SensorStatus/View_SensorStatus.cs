/*
 * Shows the control signals of one sensor, picked in a combo box, as rows of a data grid.
 * CreateDataInterfaces registers a sink for interpreted CAN data. InitView fills the combo box and
 * InitGrid binds the chosen sensor's signals. UpdateDataCustom then merges later data into the
 * bound rows by signal name, and rows that received no new value show a dash. The field
 * selectedSensorID holds the sensor index used by the grid code, the oscilloscope menu item and
 * the double-click handler, and it is set from the combo box index through Index2Sensor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;

using SmartFrame.App.Forms.ModuleForms;

namespace SmartFrame.Modules.View.SensorStatus
{
  [SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute(NotAllowedUserLevels = new[] { SmartFrame.App.Settings.Module.App.SFUserLevel.OEM, SmartFrame.App.Settings.Module.App.SFUserLevel.MAINTAINER })]
  public class View_SensorStatus : DataPro.Interpretation.InterpretedCANDataPerSensorViewModule, App.Module.View.ISFMultipleView
  {
    public string GroupName
    {
      get { return Properties.Resources.multipleViewGroupName; }
    }

    public bool EnableMultipleView
    {
      get
      {
        // Multiple views are turned off for the admin, maintainer, OEM and rented-maintainer
        // runtime levels and allowed for every other level.
        if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.ADMIN
        || SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.MAINTAINER
        || SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.OEM
        || SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.RENTEDEX_MAINTAINER)
        {
          return false;
        }
        else
        {
          return true;
        }
      }
    }

    public bool EnableOwnSubMenu { get { return false; } }

    // These are explicit interface members, so they can only be reached through an ISFMultipleView
    // reference.
    bool App.Module.View.ISFMultipleView.IsFirstView { get; set; }
    int App.Module.View.ISFMultipleView.SourceID { get; set; }

    // This text replaces the value of a row whose signal was missing from the latest update.
    private static string valueNotSet = "-";

    private App.Module.IO.TDataSink<InterpretedCANData> dataInterface;
    private DataGridSelectionForm dataGridForm;
    private ToolStripMenuItem tsmiAddToOsci;
    // This is an index into SensorList. A negative value means no sensor is selected, and the grid
    // handlers and click handlers then do nothing.
    private int selectedSensorID;

    private SensorStatusSettings settings;


    public View_SensorStatus() : base(new DataGridSelectionForm())
    {
      // The base class keeps the form it received as window, so it is cast back here for typed
      // access.
      dataGridForm = (DataGridSelectionForm)window;
      // The rows are the control signals of the selected sensor.
      dataGridForm.DataGridControl.ListItemType = typeof(Signal);
      // SelectionChangeCommitted fires only on a user's choice, so InitGrid can set SelectedIndex
      // from code without re-entering this handler.
      dataGridForm.ChooseDataSourceList.SelectionChangeCommitted += ChooseDataSourceList_SelectedIndexChanged;
      dataGridForm.DataGridControl.CellDoubleClick += DataGridControl_CellDoubleClick;

      tsmiAddToOsci = new ToolStripMenuItem();
      tsmiAddToOsci.Text = "Add to Osci";
      tsmiAddToOsci.Click += tsmiAddToOsci_Click;
      dataGridForm.DataGridControl.GridContextMenu.Opening += GridContextMenu_Opening;
      dataGridForm.DataGridControl.GridContextMenu.Items.Add(tsmiAddToOsci);
    }

    public override void CreateDataInterfaces()
    {
      dataInterface = new App.Module.IO.TDataSink<InterpretedCANData>();
      dataInterface.module = GetType().Name;
      dataInterfaces.Add(dataInterface);
      // Incoming interpreted data reaches the view through this handler.
      dataInterface.GotNewDataEvent += dataInterface_GotNewDataEvent;
    }

    [Obsolete()]
    private int GetSelectedSensorNr(ComboBox comboBox) { return Index2Sensor(comboBox?.SelectedIndex ?? -1); }

    public override object Settings
    {
      get
      {
        return this.settings;
      }
      set
      {
        // Any object that is not a SensorStatusSettings makes this cast throw an
        // InvalidCastException.
        this.settings = (SensorStatusSettings)value;

        if (this.settings.DataGridControlSettings.DoManipulateToStandard)
        {
          ManipulateSettings(settings);
        }

        foreach (SFDataGridColumnStyle element in this.settings.DataGridControlSettings.TableStyle.Columns)
        {
          // The AliasName column is hidden no matter which standard flags are set.
          if (element.MappingName == "AliasName")
          {
            element.Visible = false;
          }
        }

        // The form must hold the settings before InitDataGrid runs, because the grid is built from
        // them.
        dataGridForm.Settings = this.settings;
        dataGridForm.DataGridControl.InitDataGrid();

        if (this.settings.DataGridControlSettings.SetTableStyleToStandard)
        {
          this.settings.DataGridControlSettings.TableStyle.Font = new Font("Microsoft SansSerif", 11f, GraphicsUnit.Point);
          this.settings.DataGridControlSettings.TableStyle.ForeColor = Color.Aquamarine;
          this.settings.DataGridControlSettings.TableStyle.BackColor = Color.Black;
          this.settings.DataGridControlSettings.TableStyle.AlternatingBackColor = Color.FromArgb(55, 55, 55);

          // Only the first two columns stay visible. For example, with five columns, the columns
          // at indexes 2, 3 and 4 are hidden.
          for (int i = 2; i < this.settings.DataGridControlSettings.TableStyle.Columns.Count; ++i) { this.settings.DataGridControlSettings.TableStyle.Columns[i].Visible = false; }

          this.settings.DataGridControlSettings.TableStyle.CheckColumnSettings();
        }

        // Sorting stays off so that the displayed rows keep the binding source order. The row
        // indexes passed on as signal numbers and the positions merged in UpdateDataCustom depend
        // on that order.
        this.dataGridForm.DataGridControl.Settings.TableStyle.AllowSorting = false;
      }
    }


    // Runs only when DoManipulateToStandard is set. It removes the grid lines and hides the
    // DataType and DataUnit columns.
    private void ManipulateSettings(SensorStatusSettings settings)
    {
      settings.DataGridControlSettings.TableStyle.GridLineStyle = DataGridLineStyle.None;

      foreach (SFDataGridColumnStyle element in settings.DataGridControlSettings.TableStyle.Columns)
      {
        if (element.MappingName == "DataType" || element.MappingName == "DataUnit")
        {
          element.Visible = false;
        }
      }
    }


    private void tsmiAddToOsci_Click(object sender, EventArgs e)
    {
      // The signal number sent is the row position of the current cell, and -1 is sent as the CAN
      // message number.
      if (this.singleValueHelper != null && 0 <= selectedSensorID)
      {
        int selectedCANMesNumber = -1;
        int selectedSignalNumber = dataGridForm.DataGridControl.CurrentCell.RowNumber;

        singleValueHelper.RaiseAddSingleValueToOsci(this.selectedSensorID, selectedCANMesNumber, selectedSignalNumber);
      }
    }

    void GridContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (this.singleValueHelper == null) { return; }

      // The flag starts as false, so the menu item stays hidden unless a handler of the check sets
      // it to true.
      bool OsciAvailable = false;
      singleValueHelper.RaiseOsciAvailableCheck(ref OsciAvailable);

      tsmiAddToOsci.Visible = OsciAvailable;
    }


    protected override void CreateMenuItemList()
    {
      tsmiList = new List<ToolStripMenuItem>();

      ToolStripMenuItem tsmi = new ToolStripMenuItem();
      // The single entry has no text; only its tag carries the view and interpreted-view switches.
      tsmi.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewInterpreted);

      tsmiList.Add(tsmi);
    }


    private void ChooseDataSourceList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The combo index is stored in the settings so that InitView can restore the same selection
      // later.
      settings.SelectedID = dataGridForm.ChooseDataSourceList.SelectedIndex;

      selectedSensorID = Index2Sensor(settings.SelectedID);

      InitGrid();

      if (interpretedCANData != null)
      {
        // The last received data is replayed at once with checkSensorNumber false, so the new
        // sensor's values appear without waiting for data triggered by that sensor.
        this.UpdateData(interpretedCANData, false);
      }
    }


    private void InitGrid()
    {
      if (interpretedCANData?.SensorList == null || !interpretedCANDataForInit.SensorList.Any())
      {
        return;
      }

      // An index outside the sensor list falls back to the first combo entry. With an empty combo
      // box, both the box and the settings are reset to -1 and the grid is left as it is.
      if (0 > selectedSensorID || interpretedCANDataForInit.SensorList.Count <= selectedSensorID)
      {
        if (dataGridForm.ChooseDataSourceList.Items.Count == 0)
        {
          dataGridForm.ChooseDataSourceList.SelectedIndex = this.settings.SelectedID = -1;
          return;
        }
        else
        {
          dataGridForm.ChooseDataSourceList.SelectedIndex = this.settings.SelectedID = 0;
          selectedSensorID = Index2Sensor(0);

          // Index2Sensor can still yield a negative ID for entry 0, and the grid is then left
          // unchanged.
          if (0 > selectedSensorID) { return; }
        }
      }

      Sensor s = interpretedCANData.SensorList[selectedSensorID];

      try
      {
        // The grid is released in the finally block, so an early return or an exception never
        // leaves it in update mode.
        dataGridForm.DataGridControl.BeginUpdate();

        dataGridForm.DataGridControl.BindingSource.Clear();
        dataGridForm.DataGridControl.ClearDataTable(false);

        // The grid was already cleared, so a sensor that useSensor rejects results in an empty
        // grid.
        if (!useSensor(s)) { return; }

        foreach (Signal sig in s.ControlSignals)
        {
          dataGridForm.DataGridControl.BindingSource.Add(sig);
        }
      }
      catch
      {
      }
      finally
      {
        dataGridForm.DataGridControl.EndUpdate();
      }

      return;
    }


    protected override void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber)
    {
      // Nothing is merged until a valid sensor is selected within the current data.
      if ((selectedSensorID < 0) || (interpretedCANData.SensorList.Count <= selectedSensorID))
      {
        return;
      }

      if (completeSensorList?.SensorList == null)
      {
        return;
      }

      for (int i = 0; i < completeSensorList.SensorList.Count; ++i)
      {
        // Each sensor's number is set to its list position; for example, the third sensor gets 2.
        completeSensorList.SensorList[i].SensorNr = (uint)i;
      }

      Sensor s_int = interpretedCANData.SensorList[selectedSensorID];

      if (!useSensor(s_int))
      {
        return;
      }

      // With checkSensorNumber set, only data triggered by the selected sensor is applied.
      if ((checkSensorNumber && completeSensorList.TriggeredSensorID != selectedSensorID) || completeSensorList.SensorList.Count <= selectedSensorID)
      {
        return;
      }

      Sensor sToUpdate = completeSensorList.SensorList[selectedSensorID];

      lock (viewDataLock)
      {
        // This list collects the row positions that received a value in this update. Every row not
        // in it is marked as unset afterwards.
        List<int> newIndexList = new List<int>();

        foreach (Signal sig in sToUpdate.ControlSignals)
        {
          if (sig.WasSet)
          {
            bool signalFound = false;

            for (int i = 0; i < dataGridForm.DataGridControl.BindingSource.Count; ++i)
            {
              if (sig.Name == ((Signal)dataGridForm.DataGridControl.BindingSource[i]).Name)
              {
                if (sig.Value != ((Signal)dataGridForm.DataGridControl.BindingSource[i]).Value)
                {
                  // A row is replaced only when its value differs, which avoids needless row
                  // changes.
                  dataGridForm.DataGridControl.BindingSource[i] = sig;
                }

                signalFound = true;

                newIndexList.Add(i);
                break;
              }
            }

            if (!signalFound)
            {
              // A new signal's row index equals the count before it is added, because it goes at
              // the end.
              newIndexList.Add(dataGridForm.DataGridControl.BindingSource.Count);
              dataGridForm.DataGridControl.BindingSource.Add(sig);
            }
          }
        }

        // Rows missing from this update get a clone with a string type and the placeholder value,
        // so the signal object that was bound before is not changed. For example, with rows A, B
        // and C and an update that sets only A and C, row B shows "-".
        for (int i = dataGridForm.DataGridControl.BindingSource.Count - 1; 0 <= i; --i)
        {
          if (!newIndexList.Contains(i))
          {
            Signal sig = (dataGridForm.DataGridControl.BindingSource[i] as ICloneable).Clone() as Signal;

            if (sig != null)
            {
              sig.DataType = DataType.SP_STRING;
              sig.Value = valueNotSet;

              dataGridForm.DataGridControl.BindingSource[i] = sig;
            }
          }
        }

        // The form is refreshed only when the sensor has at least one control signal.
        if (0 < sToUpdate.ControlSignals.Count)
        {
          dataGridForm.UpdateData();
        }
      }
    }


    protected override void UpdateUI(System.Object sender, DataEventArgs e)
    {
      // While the view may not be shown, even the base processing of new data is skipped.
      if (!this.showAllowed)
      {
        return;
      }

      base.UpdateUI(sender, e);

      try
      {
        // With the UpdateTimer trigger the redraw is left to the timer; new interpreted data
        // triggers a redraw only in the other modes.
        if (e.NewData is InterpretedCANData && settings.DataProcessingTrigger != UpdateViewBy.UpdateTimer)
        {
          base.Redraw();
        }
      }
      catch (Exception ex)
      {
        ErrorManager.Exception(ex);
      }
    }


    protected override void RedrawCustom()
    {
      // Redrawing here only ends the grid's update mode, because the row contents are already set
      // in UpdateDataCustom.
      dataGridForm.DataGridControl.EndUpdate();
    }


    protected override bool useSensor(Sensor s)
    {
      if (base.useSensor(s))
      {
        // A sensor must also have a control signal list, because InitGrid and UpdateDataCustom
        // iterate over it.
        return s?.ControlSignals != null;
      }

      return false;
    }


    protected override void InitView(InterpretedCANData newInterpretedCANData)
    {
      if (null == newInterpretedCANData)
      {
        return;
      }
        
      // The combo box is filled before the stored SelectedID is mapped to a sensor, so the
      // selection and the grid match the new data.
      base.InitComboBox(dataGridForm.ChooseDataSourceList, settings);

      selectedSensorID = Index2Sensor(this.settings.SelectedID);

      InitGrid();

      // The reinit flag is cleared only after the grid has been rebuilt from the new data.
      doViewReinit = false;
    }


    private void DataGridControl_CellDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
    {
      if (this.singleValueHelper != null && 0 <= selectedSensorID)
      {
        int selectedCANMessNumber = -1;
        // The grid row index is passed as the signal number, in the same way as the oscilloscope
        // menu item.
        int selectedSignalNumber = e.RowIndex;

        singleValueHelper.RaiseNewSingleValueFormAcquired(this.selectedSensorID, selectedCANMessNumber, selectedSignalNumber);
      }
    }
  }
}
