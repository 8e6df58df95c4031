/*
 * View-module settings whose two constructors both run the base setup and then supply a default
 * name and a pink module rectangle colour when those entries are blank.
 */
using System.Drawing;

using SmartFrame.App.Settings;

namespace SmartFrame.App.Settings.Module.View
{
  [System.Serializable]
  public class FileSplitterSettings : ViewSettings
  {
    public FileSplitterSettings() : base()
    {
      SetDLLInfo();
    }

    public FileSplitterSettings(ModuleSettings settings) : base(settings)
    {
      SetDLLInfo();
    }

    protected override void SetInterfaceInfoList()
    {
      base.SetInterfaceInfoList();
    }

    protected override void SetDLLInfo()
    {
      // The base call runs first, so the checks below only replace values it left unset.
      base.SetDLLInfo();

      // A null, empty or whitespace name gets the placeholder; any other name is kept.
      if (string.IsNullOrWhiteSpace(settingsList["Name"] as string)) settingsList["Name"] = "${ModuleName}";

      if ((Color)settingsList["ModuleRectColor"] == Color.Empty) settingsList["ModuleRectColor"] = Color.Pink;
    }
  }

}
