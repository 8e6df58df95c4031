/*
 * Connects the bit-state form to the module's command input. CreateDataInterfaces adds a command
 * sink whose events arrive in commandInput_GotNewDataEvent. That handler answers window-index
 * queries and keeps the value of any BitStateOutput command addressed to this view's WindowIndex
 * in lastbitValue. It then calls UpdateView; UpdateUI, when showing is allowed, hands the last
 * kept value to BitStatesForm.UpdateData and passes any exception to the error manager. The
 * ISFMultipleView members allow several instances, except at the configurator user level.
 */
using System;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.BitStates.Properties;

namespace SmartFrame.Modules.View.BitStates
{
  public class View_BitStates : ViewModule, ISFMultipleView
  {
    private SFCommandSink commandInput;
    private BitStatesForm form;
    private BitStatesSettings settings;

    /// <summary>
    /// Last value addressed to this view; null until the first matching BitStateOutput, and
    /// UpdateData ignores null.
    /// </summary>
    private object lastbitValue;
    private bool isFirstView;

    public override object Settings
    {
      get { return this.settings; }
      set
      {
        this.settings = (BitStatesSettings)value;
        ((BitStatesForm)this.window).Settings = this.settings;
      }
    }
    public View_BitStates()
      : base(new BitStatesForm())
    {
      this.form = (BitStatesForm)this.window;
    }
    public override void CreateDataInterfaces()
    {
      // Inserted at index 0 so the cast on the next lines finds it there.
      dataInterfaces.Insert(0, new SFCommandSink());
      this.isFirstView = true;
      commandInput = (SFCommandSink)dataInterfaces[0];
      commandInput.GotNewDataEvent += new NewDataEventHandler(commandInput_GotNewDataEvent);
    }

    protected override void CreateMenuItemList()
    {
      this.tsmiList = new System.Collections.Generic.List<ToolStripMenuItem>();

      ToolStripMenuItem tsmi1 = new ToolStripMenuItem();
      tsmi1.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewInterpreted, 0);

      this.tsmiList.Add(tsmi1);
    }
    private void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
    {
      SFCommand newData = e.NewData as SFCommand;
      if (newData == null)
        return;
      if ((newData.Command == SFCommandSwitch.D_GetBitStateFromWindowIndex) && (newData.Parameters.Count > 0) && (newData.Parameters[0] is int))
      {
        // Several views can see the same query, so the OR below keeps Results[0] true once any of
        // them has a matching WindowIndex; false from one view and true from another give true.
        bool isSelected = ((int)newData.Parameters[0] == (int)settings.WindowIndex);
        if (newData.Results.Count < 1)
        {
          newData.Results.Add(isSelected);
        }
        else if (newData.Results[0] is bool)
        {
          var results = (bool)newData.Results[0];
          newData.Results[0] = results | isSelected;
        }
      }
      else if ((newData.Command == SFCommandSwitch.BitStateOutput) && (newData.Parameters.Count > 1) && (newData.Parameters[1] is int))
      {
        // Parameters[0] is the value and Parameters[1] the target window; values for other windows
        // are dropped without updating the view.
        if ((int)newData.Parameters[1] != (int)settings.WindowIndex)
          return;

        this.lastbitValue = newData.Parameters[0];
      }

      // Reached for queries and unrelated commands as well, not only for a new matching value.
      this.UpdateView(this, e);
    }

    protected override void UpdateUI(object sender, DataEventArgs e)
    {
      if (!showAllowed)
        return;

      try
      {
        this.form.UpdateData(this.lastbitValue);
      }
      catch (Exception ex)
      {
        ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
      }
    }

    public void UpdateView()
    { }

    bool ISFMultipleView.IsFirstView
    {
      get { return this.isFirstView; }
      set { this.isFirstView = value; }
    }
    int ISFMultipleView.SourceID { get { return sourceID; } set { sourceID = value; } }

    private int sourceID = -1;
    /// <summary>
    /// ..Group for MultipleView 
    /// ..can be the same for different views
    /// </summary>
    public string GroupName
    {
      get
      {
        if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SmartFrame.App.Settings.Module.App.SFUserLevel.M_TMConfigurator)
          return Resources.multipleViewGroupNameTM;

        return Resources.multipleViewGroupName;
      }
    }
    /// ..to decide if the view cann have more instances
    /// ..look also that the ViewerName is different
    public bool EnableMultipleView
    {
      get
      {
        // Only one instance is allowed at the configurator user level; GroupName switches to its
        // own resource name under the same condition.
        return !(SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SmartFrame.App.Settings.Module.App.SFUserLevel.M_TMConfigurator);
      }
    }
    /// ..shows a second a special sub menu
    /// ..not usefull here
    public bool EnableOwnSubMenu
    {
      get { return false; }
    }
  }
}
