/*
 * Defaults for a debug-recorder view module kept in the inherited settingsList: both constructors
 * call SetDLLInfo, and SetInterfaceInfoList adds one input interface to the base list.
 */
using System;
using SmartFrame.App.Settings.Module;
using System.Collections.Generic;
using System.Drawing;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    public class DebugRecorderSettings : ViewSettings
    {
        public DebugRecorderSettings() : base()
        {

            SetDLLInfo();
        }
        public DebugRecorderSettings(ModuleSettings settings) : base(settings)
        {
            SetDLLInfo();
        }

        protected override void SetInterfaceInfoList()
        {
            // The base call must come first so the list under "InterfaceInfoList" exists before
            // the cast.
            base.SetInterfaceInfoList();
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            // A name that is already set, such as one carried in from passed settings, is kept.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${DebugRecorder}";
            }
            // Color.Empty counts as unset, so Pink is only a fallback.
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.Pink;
            }
        }
    }
}
