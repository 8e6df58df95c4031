/*
 * Holds the settings for the sensor status grid view. The parameterless constructor adds position,
 * size and grid cell style to the base defaults. The other constructor runs SetDLLInfo and then
 * takes over the settings list of existing module settings. SetDLLInfo fills in name and frame
 * colour only where they are unset, and SetInterfaceInfoList registers a single input interface
 * for incoming data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings;

namespace SmartFrame.App.Settings.Module.View
{
  [Serializable]
  [SFPropertyAccessControl(NotAllowedUserLevels = new[] { SFUserLevel.OEM, SFUserLevel.MAINTAINER, SFUserLevel.ADMIN })]
  public class SensorStatusSettings : DataGridSelectionViewSettings
  {
    public SensorStatusSettings()
      : base()
    {
      // Position and size are stored as Point and Size in the shared settings dictionary, which
      // the view form reads.
      settingsList["Location"] = new System.Drawing.Point(5, 50);
      settingsList["Size"] = new System.Drawing.Size(180, 300);

      ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.BackColor = System.Drawing.Color.Black;
      ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.ForeColor = System.Drawing.Color.Aquamarine;
      ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.Font = new Font("Cosmic Sans", 8.5f, GraphicsUnit.Point);
      ((DataGridControlSettings)settingsList["DataGridControlSettings"]).RowCount = -1;
    }

    // No base constructor is named, so the parameterless base constructor runs first and this
    // class's defaults are not applied.
    public SensorStatusSettings(ModuleSettings moduleSettings)
    {
      SetDLLInfo();

      // The passed list replaces the one built by SetDLLInfo, so stored values take precedence
      // over the defaults set there.
      SettingsList = moduleSettings.SettingsList;
    }

    protected override void SetInterfaceInfoList()
    {
      ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
    }


    protected override void SetDLLInfo()
    {
      base.SetDLLInfo();

      // A name only counts as missing when it is null, empty or whitespace, so a name the user
      // entered is kept.
      if (String.IsNullOrWhiteSpace(settingsList["Name"] as string))
      {
        settingsList["Name"] = "${ModuleName}";
      }

      // Color.Empty marks a colour that was never set; any stored colour is left as it is.
      if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
      {
        settingsList["ModuleRectColor"] = Color.DarkOrchid;
      }

      description = "SensorStatus for SmartFrameViews";
    }

    public void SetDataBindings(System.Windows.Forms.Form owner, System.Windows.Forms.DataGridView grid) { base.SetDataBindings(owner); }

  }
}
