/*
 * Defines the settings for a module that reads raw data from .umrr files, keeping its values in
 * the inherited settingsList keyed by name. Both constructors call SetDLLInfo to fill in a default
 * name, colour and description, and the interface setup declares two output interfaces.
 */
using SmartFrame.App.Settings.Module;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace SmartFrame.App.Settings.Module.File
{
    /// <summary>
    /// Settings to read raw data from File
    /// </summary>
    [System.Serializable]
    public class RawDataSourceSettings : FileSourceSettings
    {
        [Category("Trigger sensor")]
        [Browsable(true)]
        public int Sensor
        {
            get
            {
                // CheckSettings runs with default 0 before the entry is read or written.
                CheckSettings("Sensor", 0);
                return (int)settingsList["Sensor"];
            }
            set
            {
                CheckSettings("Sensor", 0);
                settingsList["Sensor"] = value;
            }
        }
        //Update DLL information
        protected override void SetDLLInfo()
        {
            // The base defaults are applied first, and then the name and colour below are changed
            // only if they are still blank or empty, so values the user has set are kept.
            base.SetDLLInfo();

            //Change module name
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "File_RawDataSource";
            }

            //Change module rectangle color
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.LightSalmon;
            }

            //Change description
            description = "Read RawData from File (.umrr)";
        }

        public RawDataSourceSettings()
        {
            SetDLLInfo();
        }

        public RawDataSourceSettings(SmartFrame.App.Settings.Module.ModuleSettings moduleSettings)
        {
            SetDLLInfo();
            // The list is replaced after SetDLLInfo, so the stored values come from
            // moduleSettings, while the description field set above remains.
            settingsList = moduleSettings.SettingsList;
        }

        /// <summary>
        /// Appends two Output entries without clearing the list, so the module shows two output
        /// interfaces.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }
    }
}
