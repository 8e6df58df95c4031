/*
 * Serves as the base panel for the configurator's settings controls: subclasses override the empty
 * Custom hooks, and this class supplies the shared plumbing. Loading the control calls
 * UpdateAllControls, which runs UpdateAllControlsCustom on the UI thread. Values are stored in
 * meters and km/h and converted to and from the selected UnitOfLength for display, with digitsShow
 * fixing the rounding. Helper methods write control values with their change handlers detached,
 * and show a blank or indeterminate third state when several selected settings disagree. They also
 * keep each lane's traffic direction within the set that its trigger apps allow.
 * GetAndResetTMHelpSensor must run before RecalculateLineEndPosition, because it sets the shared
 * mdxSensor that the latter reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Controls.Relay;
using static SmartFrame.App.Settings.Module.View.TMConfiguratorSettings;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using static SmartFrame.Modules.View.TMConfigurator.Settings.Lane;
using System.Globalization;

namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
  public class CustomConfigurationControlBase<T> : UserControl
  {
    #region Child Implementations

    public bool IsActivated { get; set; }

    public bool UserChangedSettingsSinceActivation { get; set; }

    public event EventHandler UserChangedSettings;

    /// <summary>
    /// Sets the flag before raising the event, so handlers already see the new state. The handler
    /// is copied to a local first, so the null check and the call use the same delegate.
    /// </summary>
    protected virtual void OnUserChangedSettings(bool setSettingsChangedState)
    {
      UserChangedSettingsSinceActivation = setSettingsChangedState;
      EventHandler handler = UserChangedSettings;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Entry point for subclasses when the user edits a value; it always marks the settings as
    /// changed.
    /// </summary>
    public virtual void OnUserChangedSettings()
    {
      OnUserChangedSettings(true);
    }

    public event EventHandler UpdateDrawingNeeded;

    public virtual void OnUpdateDrawingNeeded()
    {
      EventHandler handler = UpdateDrawingNeeded;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    #endregion Child Implementations



    public TMCModes TMCMode { get; set; }

    public MDXTMConfiguratorControl MDXConfigControl
    {
      get
      {
        return mdxConfigControl;
      }
      set
      {
        mdxConfigControl = value;
      }
    }

    /// <summary>
    /// The setter refreshes unit labels on every assignment, even when the unit does not change;
    /// subclasses can extend this through UnitOfLengthChanged.
    /// </summary>
    public UnitsOfLength UnitOfLength
    {
      get
      {
        return unitOfLength;
      }
      set
      {
        unitOfLength = value;
        UnitOfLengthChanged();
      }
    }

    public int SelectedKey { get; set; }

    /// <summary>
    /// Number of decimal places used when rounding converted meter values and recalculated line-end
    /// coordinates.
    /// </summary>
    protected int digitsShow = 1;

    protected MDXTMConfiguratorControl mdxConfigControl;

    /// <summary>
    /// Held while DoRedrawCustom runs, so subclasses can guard display data shared with other
    /// threads with the same lock.
    /// </summary>
    protected object displayDataLock = new object();

    protected UnitsOfLength unitOfLength;

    /// <summary>
    /// Set by GetAndResetTMHelpSensor and read by RecalculateLineEndPosition.
    /// </summary>
    protected SensorPosition mdxSensor;

    /// <summary>
    /// Starts true, so the first DoRedraw draws; it is cleared after each redraw and must be set
    /// again to draw once more.
    /// </summary>
    protected bool doRedraw = true;

    private IContainer components;

    public CustomConfigurationControlBase()
    {
      InitializeComponent();
      HeigthHorizontallyAligned = -1;
      HeigthVerticallyAligned = -1;
    }

    public CustomConfigurationControlBase(MDXTMConfiguratorControl mdxConfigControl)
    {
      InitializeComponent();
      this.mdxConfigControl = mdxConfigControl;
      HeigthHorizontallyAligned = -1;
      HeigthVerticallyAligned = -1;
    }

    private void ConfigureControl_Load(object sender, EventArgs e)
    {
      UpdateAllControls();
    }

    public virtual void UpdateHelpLinesAndStringsCustom(ref List<Line2D> lineList, ref List<String2D> stringList)
    {
    }

    public virtual void UpdateLinesAndStringCustom(ref List<Line2D> lineList, ref List<String2D> stringList, int sensorID)
    {
    }

    protected virtual void UnitOfLengthChanged()
    {
      UpdateUnitLabels(Controls);
    }

    /// <summary>
    /// These lists are returned to callers by reference, so they must not be modified.
    /// </summary>
    static List<LaneTrafficDirectionType> AllowedTrafficDirectionsForWrongDirection = new List<LaneTrafficDirectionType>() {
      LaneTrafficDirectionType.ToStartPoint, LaneTrafficDirectionType.ToStartPointBD 
   };
    static List<LaneTrafficDirectionType> AllowedTrafficDirectionsForSpeed = new List<LaneTrafficDirectionType>() {
      LaneTrafficDirectionType.ToEndPoint, LaneTrafficDirectionType.BothDirections, LaneTrafficDirectionType.ToEndPointBD
   };
    static List<LaneTrafficDirectionType> AllowedTrafficDirectionsForNoRestriction = new List<LaneTrafficDirectionType>() {
      LaneTrafficDirectionType.ToEndPoint, LaneTrafficDirectionType.ToStartPoint, LaneTrafficDirectionType.BothDirections, LaneTrafficDirectionType.ToEndPointBD, LaneTrafficDirectionType.ToStartPointBD
   };


    /// <summary>
    /// Gives the direction pairs Same/Opposite and ToEndPointBD/ToStartPointBD. Any other type maps
    /// to Random.
    /// </summary>
    public static LaneTrafficDirectionType getMatching(LaneTrafficDirectionType dirType) {
      // Other values, BothDirections included, map to BothDirections, which makes BothDirections
      // its own match.
      switch(dirType) {
        case LaneTrafficDirectionType.ToEndPoint: return LaneTrafficDirectionType.ToStartPoint;
        case LaneTrafficDirectionType.ToEndPointBD: return LaneTrafficDirectionType.ToStartPointBD;
          case LaneTrafficDirectionType.ToStartPoint: return LaneTrafficDirectionType.ToEndPoint;
          case LaneTrafficDirectionType.ToStartPointBD: return LaneTrafficDirectionType.ToEndPointBD;
          default: return LaneTrafficDirectionType.BothDirections;
        }
    }

    public static LaneTrafficDirectionType getAllowed(LaneTrafficDirectionType dirType,
                    List<LaneTrafficDirectionType> allowed) {

      // The input is kept if it is allowed, then its opposite, then the first allowed entry.
      // Example: ToEndPointBD against the wrong-direction list gives ToStartPointBD, while
      // BothDirections gives ToStartPoint.
      if (allowed == null || allowed.Count == 0) return LaneTrafficDirectionType.ToEndPoint;
      if (allowed.Contains(dirType)) return dirType;
      LaneTrafficDirectionType m = getMatching(dirType);
      if (allowed.Contains(m)) return m;
      return allowed[0];
    }

    public static LaneTrafficDirectionType getNext(LaneTrafficDirectionType dirType,
                    List<LaneTrafficDirectionType> allowed) {

      if (allowed == null || allowed.Count == 0) return LaneTrafficDirectionType.ToEndPoint;
      // The current value is first mapped into the list, and the loop then returns the entry after
      // it, wrapping to the first. Example: in the unrestricted list, ToStartPoint gives
      // BothDirections and ToStartPointBD gives ToEndPoint. Against the wrong-direction list,
      // ToEndPoint maps to ToStartPoint and returns ToStartPointBD.
      dirType = getAllowed(dirType, allowed);
      for (int i = 0; i < allowed.Count - 1; i++) {
        if (dirType == allowed[i]) return allowed[i+1];
      }
      return allowed[0];
    }

    /// <summary>
    /// Cycles a lane's direction through the values it is allowed; an invalid lane yields
    /// ToEndPoint.
    /// </summary>
    public LaneTrafficDirectionType getNextTrafficDirectionType(SpecificSensorSettings sss, int iLane) {
      if (sss == null|| iLane < 0 || iLane >= sss.LaneSettings.LaneList.Count) 
         return LaneTrafficDirectionType.ToEndPoint;
      return getNext(sss.LaneSettings.LaneList[iLane].TrafficDirectionType, getAllowedTrafficDirectionTypes(sss, iLane));
    }

    public List<LaneTrafficDirectionType> getAllowedTrafficDirectionTypes(SpecificSensorSettings sss, int iLane)
    {
      // Null settings or a lane index outside the list get the unrestricted list.
      if (sss == null || iLane < 0 || iLane >= sss.LaneSettings.LaneList.Count)
        return AllowedTrafficDirectionsForNoRestriction;

      bool hasAppBWD = false;
      // A lane is limited to the wrong-direction types as soon as any measuring line has the
      // WrongDirection trigger app on that lane. Trigger lists shorter than the line or
      // lane index are skipped.
      for (int i = 0; i < sss.MeasLineSettings.MeasLineList.Count; i++)
      {
        if (sss.TriggerSettings.TriggerPointSettings.Count>i && sss.TriggerSettings.TriggerPointSettings[i].Count > iLane)
        {
          if (PredefinedTriggerApps.WrongDirection == sss.TriggerSettings.TriggerPointSettings[i][iLane].PredefinedTriggerApp)
            return AllowedTrafficDirectionsForWrongDirection;
        }
      }

      if (!hasAppBWD)
        return AllowedTrafficDirectionsForNoRestriction;

      return AllowedTrafficDirectionsForSpeed;
    }

    public bool checkUpdateTrafficDirectionTypes(SpecificSensorSettings sss)
    {
      bool hadToChange = false;
      if (sss != null)
      {
        // The compound OR does not short-circuit, so every lane is checked even after one has
        // changed; the result is true if any lane was rewritten.
        for (int i = 0; i < sss.LaneSettings.LaneList.Count; i++)
        {
          hadToChange |= checkUpdateTrafficDirectionTypes(sss, i);
        }
      }
      return hadToChange;
    }
    public bool checkUpdateTrafficDirectionTypes(SpecificSensorSettings sss, int iLane,
                List<LaneTrafficDirectionType> allowed = null)
    {
      if (sss == null || iLane < 0 || iLane >= sss.LaneSettings.LaneList.Count)
        return false;
      // A caller can pass its own list; otherwise the list comes from the lane's trigger apps.
      // True is returned only when the lane's type was replaced.
      if (allowed == null) allowed = getAllowedTrafficDirectionTypes(sss, iLane);
      if (allowed.Contains(sss.LaneSettings.LaneList[iLane].TrafficDirectionType))
        return false;
      sss.LaneSettings.LaneList[iLane].TrafficDirectionType = getAllowed(
        sss.LaneSettings.LaneList[iLane].TrafficDirectionType, allowed);
      return true;
    }

    protected void UpdateUnitLabels(Control.ControlCollection controls)
    {
      // Recursion enters only GroupBox and Panel controls; labels are changed only if their Name
      // starts with lblUnitLen.
      foreach (var subControl in controls)
      {
        if (subControl is GroupBox || subControl is Panel)
        {
          UpdateUnitLabels(((Control)subControl).Controls);
        } else if (subControl is Label && ((Control)subControl).Name.StartsWith("lblUnitLen"))
        {
          ((Control)subControl).Text = this.GetUnitString();
        }
      }
    }

    protected string GetUnitString()
    {
      switch (this.unitOfLength)
      {
        case UnitsOfLength.Meter:
          return DalraVio.Properties.Resources.lblUnitLen_Meter;
        case UnitsOfLength.Foot:
          return DalraVio.Properties.Resources.lblUnitLen_Foot;
        case UnitsOfLength.Yard:
          return DalraVio.Properties.Resources.lblUnitLen_Yard;
        default:
          // An unrecognised unit gives an empty label.
          return string.Empty;
      }
    }

    protected void UpdateTXTText(TextBox txtControl, string newText, EventHandler textChangedEventHandler)
    {
      // The handler is detached around the assignment, so code-driven updates are not reported as
      // user edits. Removing a handler that was never attached does nothing.
      txtControl.TextChanged -= textChangedEventHandler;
      txtControl.Text = newText;
      txtControl.TextChanged += textChangedEventHandler;
    }

    protected void UpdateCheckBox(CheckBox chkControl, bool check, EventHandler checkChangedEventHandler)
    {
      chkControl.CheckedChanged -= checkChangedEventHandler;
      chkControl.Checked = check;
      chkControl.CheckedChanged += checkChangedEventHandler;
    }

    protected void UpdateRadioButton(RadioButton radControl, bool check, EventHandler checkChangedEventHandler)
    {
      radControl.CheckedChanged -= checkChangedEventHandler;
      radControl.Checked = check;
      radControl.CheckedChanged += checkChangedEventHandler;
    }

    protected void UpdateNUDValue(NumericUpDown nudControl, float valueInMeter,
                                  EventHandler valueChangedEventHandler, bool doConversion)
    {
      nudControl.ValueChanged -= valueChangedEventHandler;
      UpdateNUDValue(nudControl, valueInMeter, doConversion);
      nudControl.ValueChanged += valueChangedEventHandler;
    }

    protected void UpdateNUDValue(NumericUpDown nudControl, float valueInMeter,
                                  EventHandler valueChangedEventHandler)
    {
      UpdateNUDValue(nudControl, valueInMeter, valueChangedEventHandler, true);
    }

    /// <summary>
    /// Example: 10 m with Foot selected shows as 32.8084 before clamping.
    /// </summary>
    protected void UpdateNUDValue(NumericUpDown nudControl, float valueInMeter, bool doConversion)
    {
      // The range check uses the value after any unit conversion. Out-of-range
      // values are clamped to Minimum or Maximum instead of letting NumericUpDown throw.
      decimal shownValue = doConversion
        ? Convert.ToDecimal(ConvertToChosenLengthUnit(valueInMeter))
        : Convert.ToDecimal(valueInMeter);
      if (nudControl.Minimum > shownValue)
      {
        nudControl.Value = nudControl.Minimum;
      }
      else if (nudControl.Maximum < shownValue)
      {
        nudControl.Value = nudControl.Maximum;
      }
      else
      {
        nudControl.Value = shownValue;
      }
      // A blank Text, such as the one SetToThirdState leaves, is refilled from Value so the box
      // shows a number again.
      if (nudControl.Text == "")
      {
        nudControl.Text = nudControl.Value.ToString();
      }
    }

    protected void UpdateNUDValue(NumericUpDown nudControl, float valueInMeter)
    {
      UpdateNUDValue(nudControl, valueInMeter, true);
    }

    protected void UdpateNUDControl<T2>(List<T2> selectedTPSettings,
                                        NumericUpDownEx<T2> nudControl,
                                        EventHandler valueChangedEventHandler, bool doConversion)
    {
      if (nudControl == null || nudControl.PropertyDistinctFunc == null)
      {
        return;
      }
      // Selected entries that share one value show that value; differing values blank the box. An
      // empty list leaves the control unchanged.
      var nudValues = selectedTPSettings.Select(nudControl.PropertyDistinctFunc).Distinct();
      if (nudValues.Count() > 1)
      {
        SetToThirdState(nudControl);
      }
      else if (nudValues.Any())
      {
        UpdateNUDValue(nudControl, nudValues.Min(), valueChangedEventHandler, doConversion);
      }
    }

    /// <summary>
    /// Here PropertyDistinctFunc is a predicate: no matches gives Unchecked, all matches gives
    /// Checked, and some gives Indeterminate. An empty list counts as zero matches, so it shows
    /// Unchecked.
    /// </summary>
    protected void UdpateCheckBoxExControl<T2>(List<T2> settingsList, CheckBoxEx<T2> checkBox,
                                             EventHandler valueChangedEventHandler)
    {
      if (checkBox == null || checkBox.PropertyDistinctFunc == null)
        return;
      checkBox.CheckStateChanged -= valueChangedEventHandler;
      int checkCount = settingsList.Where(checkBox.PropertyDistinctFunc).Count();
      if (checkCount == 0)
        checkBox.CheckState = CheckState.Unchecked;
      else if (checkCount == settingsList.Count)
        checkBox.CheckState = CheckState.Checked;
      else
        SetToThirdState(checkBox);
      checkBox.CheckStateChanged += valueChangedEventHandler;
    }

    protected void UpdateCheckBoxExSetting<T2>(CheckBoxEx<T2> checkBoxEx, List<T2> settingsList)
    {
      if (checkBoxEx == null || checkBoxEx.PropertySetAction == null)
      {
        return;
      }
      // Once written back, the box leaves three-state mode. Checked is then copied to every entry,
      // and in WinForms Checked is true for any state other than Unchecked.
      checkBoxEx.ThreeState = false;
      foreach (var settingsEntry in settingsList)
      {
        checkBoxEx.PropertySetAction(checkBoxEx.Checked, settingsEntry);
      }
    }

    protected void UpdateNUDExSetting<T2>(NumericUpDownEx<T2> nudControl, List<T2> settingsList)
    {
      if (nudControl == null || nudControl.PropertySetAction == null)
      {
        return;
      }
      foreach (var settingsEntry in settingsList)
      {
        // The value is rounded to the box's DecimalPlaces, and when converted, rounded again to
        // digitsShow in ConvertToMeter. Example: 32.8 ft becomes 9.9974 m, which is stored as
        // 10.0.
        float value = (float)Math.Round(nudControl.Value, nudControl.DecimalPlaces);
        if (nudControl.DoConversion)
        {
          nudControl.PropertySetAction(ConvertToMeter(value), settingsEntry);
        }
        else
        {
          nudControl.PropertySetAction(Convert.ToSingle(value), settingsEntry);
        }
      }
    }

    /// <summary>
    /// Check boxes turn indeterminate, combo boxes lose their selection, and any other control has
    /// its text cleared, which represents mixed values.
    /// </summary>
    protected void SetToThirdState(Control control)
    {
      if (control is CheckBox)
      {
        ((CheckBox)control).ThreeState = true;
        ((CheckBox)control).CheckState = CheckState.Indeterminate;
      }
      else if (control is ComboBox)
      {
        ((ComboBox)control).SelectedItem = "";
      }
      else
      {
        control.Text = "";
      }
    }

    /// <summary>
    /// Meter and any other unit pass through unchanged; the factors are meters to feet and meters
    /// to yards.
    /// </summary>
    protected float ConvertToChosenLengthUnit(float valueInMeter)
    {
      float value = valueInMeter;
      switch (unitOfLength)
      {
        case UnitsOfLength.Foot:
          value *= 3.28084f;
          break;
        case UnitsOfLength.Yard:
          value *= 1.0936133f;
          break;

      }
      return value;
    }

    /// <summary>
    /// Either imperial unit switches speed to miles per hour; for example, 100 km/h becomes about
    /// 62.14.
    /// </summary>
    protected float ConvertToChosenSpeedUnit(float valueInKmh)
    {
      float value = valueInKmh;
      switch (unitOfLength)
      {
        case UnitsOfLength.Foot:
        case UnitsOfLength.Yard:
          value *= 0.6213712f;
          break;
      }
      return value;
    }

    protected float ConvertToMeter(decimal value)
    {
      return ConvertToMeter(Convert.ToSingle(value));
    }

    protected float ConvertToMeter(decimal value, int digits)
    {
      return ConvertToMeter(Convert.ToSingle(value), digits);
    }

    protected float ConvertToMeter(float value)
    {
      return ConvertToMeter(value, digitsShow);
    }

    /// <summary>
    /// Reverses ConvertToChosenLengthUnit and always rounds, even for Meter. Example: 3.28084 ft
    /// becomes 1.0 m when digits is 1.
    /// </summary>
    protected float ConvertToMeter(float value, int digits)
    {
      float valueInMeter = value;
      switch (unitOfLength)
      {
        case UnitsOfLength.Foot:
          valueInMeter /= 3.28084f;
          break;
        case UnitsOfLength.Yard:
          valueInMeter /= 1.0936133f;
          break;
      }

      valueInMeter = (float)Math.Round(valueInMeter, digits);

      return valueInMeter;
    }

    internal static bool validRow(DataGridView grid, int row)
    {
      return grid != null && row >= 0 && row < grid.Rows.Count;
    }

    public static bool validColumn(DataGridView grid, int col)
    {
      return grid != null && col >= 0 && col < grid.Columns.Count;
    }

    /// <summary>
    /// Passing true makes the column read-only with a grey background; passing false makes it
    /// editable with the window colour.
    /// </summary>
    protected void UpdateColumn(DataGridView grid, int col, bool generalActive)
    {
      if (validColumn(grid, col))
      {
        grid.Columns[col].ReadOnly = generalActive;
        grid.Columns[col].DefaultCellStyle.BackColor = generalActive ?
          Color.LightGray : Color.FromKnownColor(KnownColor.Window);
      }
    }

    protected void UpdateCellValue(DataGridView grid, int rowIndex, int columnIndex, object value)
    {
      // Values are compared and stored as strings, so the cell always holds text, and unchanged
      // cells are not rewritten.
      if (validColumn(grid, columnIndex) &&
          validRow(grid, rowIndex))
        if (grid.Rows[rowIndex].Cells[columnIndex].Value == null ||
            grid.Rows[rowIndex].Cells[columnIndex].Value.ToString() != value.ToString())
        {
          grid.Rows[rowIndex].Cells[columnIndex].Value = value.ToString();
        }
    }

    protected void UpdateCellValue(DataGridView grid, int rowIndex, int columnIndex, object value,
                                   string toolTipText)
    {
      UpdateCellValue(grid, rowIndex, columnIndex, value);
      UpdateCellTooltip(grid, rowIndex, columnIndex, toolTipText);
    }

    protected void UpdateCellTooltip(DataGridView grid, int rowIndex, int columnIndex, string toolTipText)
    {
      if (validColumn(grid, columnIndex) &&
          validRow(grid, rowIndex))
        if (grid.Rows[rowIndex].Cells[columnIndex].ToolTipText == null ||
           grid.Rows[rowIndex].Cells[columnIndex].ToolTipText != toolTipText)
        {
          grid.Rows[rowIndex].Cells[columnIndex].ToolTipText = toolTipText;
        }
    }

/// <summary>
/// The invariant culture keeps a dot as the decimal separator. Example: x=1 and y=2 with Foot
/// selected give "3.28 | 6.56".
/// </summary>
protected string GetLineEndCoorinateString(float xVal, float yVal)
    {
      xVal = this.ConvertToChosenLengthUnit(xVal);
      yVal = this.ConvertToChosenLengthUnit(yVal);
      return xVal.ToString("F2", CultureInfo.InvariantCulture) + " | " + yVal.ToString("F2", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Draws only when doRedraw is set and then clears it, so repeated calls without a new request
    /// do nothing. The flag is reset outside the lock.
    /// </summary>
    public virtual void DoRedraw()
    {
      if (!doRedraw)
      {
        return;
      }
      lock (displayDataLock)
      {
        DoRedrawCustom();
      }
      doRedraw = false;
    }

    protected virtual void DoRedrawCustom()
    {
    }

    private delegate void UpdateAllControlsInvoked();

    /// <summary>
    /// Invoke is synchronous, so a call from a worker thread waits until the UI thread has finished
    /// the update.
    /// </summary>
    public void UpdateAllControls()
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new UpdateAllControlsInvoked(UpdateAllControlsCustom));
        return;
      }
      UpdateAllControlsCustom();
    }

    protected virtual void UpdateAllControlsCustom()
    {
    }

    public virtual void ShowOrHideCoProcessorSettings(bool show)
    {
    }

    public virtual void SetCoProcessorSettings(SpecificSensorSettings sss)
    {
    }

    /// <summary>
    /// The helper sensor's targets are always reset first; resetOnly stops there, so the custom
    /// drawing hook is only ever called with false.
    /// </summary>
    protected void DrawLineEndObjects(bool resetOnly)
    {
      int sensorNumber;
      if (!GetAndResetTMHelpSensor(out sensorNumber))
      {
        return;
      }
      if (resetOnly)
      {
        return;
      }
      DrawLineEndObjectsCustom(resetOnly);
    }

    protected virtual void DrawLineEndObjectsCustom(bool resetOnly)
    {
    }

    /// <summary>
    /// Walks the sensor keys in enumeration order, skips negative keys, and stops at the first
    /// inactive sensor; otherwise the last key enumerated wins. The target map is reset even when
    /// no sensor was found and the number is -1. All of the chosen sensor's targets are then marked
    /// inactive.
    /// </summary>
    protected bool GetAndResetTMHelpSensor(out int sensorNumber)
    {
      mdxSensor = null;
      int sID = -1;
      sensorNumber = -1;
      foreach (int sensorKey in mdxConfigControl.SensorPositions.Keys)
      {
        if (sID < sensorKey)
        {
          mdxSensor = mdxConfigControl.SensorPositions[sensorKey];
          sensorNumber = sensorKey;
          if (!mdxConfigControl.isActiveSensor(sensorKey))
          {
            break;
          }
        }
      }
      mdxConfigControl.ResetTargetMap(sensorNumber);
      if (mdxSensor == null)
      {
        return false;
      }
      for (int i = mdxSensor.TargetsToDraw.Count - 1; i >= 0; i--)
      {
        mdxSensor.TargetsToDraw[i].IsActive = false;
      }
      return (mdxSensor != null) && (sensorNumber != -1);
    }

    /// <summary>
    /// Turns a point in drawing coordinates into the sensor's own axes: it subtracts the sensor
    /// position, then undoes the rotation by XOffsetAngleRad. Example at angle 0: point (5,3) with
    /// the sensor at (2,1) gives (3,2).
    /// </summary>
    protected void RecalculateLineEndPosition(PointF newPosition, out float newX, out float newY)
    {
      newX = newPosition.X - mdxSensor.Position.X;
      newY = newPosition.Y - mdxSensor.Position.Y;
      float xRel = newX;
      float yRel = newY;
      double cos = Math.Cos(mdxSensor.XOffsetAngleRad);
      double sin = Math.Sin(mdxSensor.XOffsetAngleRad);
      // Solves xRel = x·cos − y·sin and yRel = x·sin + y·cos for x and y; this simplifies to y =
      // yRel·cos − xRel·sin.
      newY = (float)((yRel - sin / cos * xRel) / (cos + sin * sin / cos));
      newX = (float)((xRel + sin * newY) / cos);

      newY = (float)Math.Round(newY, digitsShow);
      newX = (float)Math.Round(newX, digitsShow);
    }

    public int HeigthHorizontallyAligned { get; set; }

    public int HeigthVerticallyAligned { get; set; }

    public virtual void AlignControls(bool horizontally)
    {
    }

    public virtual void HandleSensorRemoved(int sensorKey)
    {
    }

    public virtual void HandlePreSensorRemoved(int sensorKey)
    {

    }

    public virtual void HandlePreTMIBRemoved(int tmibKey)
    {

    }

    public virtual void HandleTMIBRemoved(int tmibKey)
    {

    }

    /// <summary>
    /// Unhooks the Load handler attached in InitializeComponent and drops the sensor reference
    /// before the base class disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.Load -= new EventHandler(this.ConfigureControl_Load);
        if (components != null) components.Dispose();
        mdxSensor = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Wires Load to ConfigureControl_Load, so every control fills its fields once when it is first
    /// shown.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Load += new EventHandler(this.ConfigureControl_Load);
    }
  }
}
