/*
 * Supplies the default and restored settings for the CAN channel list view module, all kept in the
 * inherited settingsList dictionary under string keys. The parameterless constructor fills the
 * name, color and description through SetDLLInfo, then sets the window placement and grid cell
 * styling. The other constructor runs SetDLLInfo and then takes over an existing module's
 * dictionary. SetInterfaceInfoList registers one input data interface.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SmartFrame.App.Settings.Module;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings for CANChannelList
    /// </summary>
    [Serializable]
    public class CANChannelListSettings : DataGridViewSettings
    {
        public CANChannelListSettings()
        {
            SetDLLInfo();

            settingsList["Location"] = new Point(155, 50);
            settingsList["Size"] = new Size(250, 300);

            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.BackColor =
                Color.Black;
            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.ForeColor =
            Color.Aquamarine;
            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.Font =
                new Font("Cosmic Sans", 8.5f, GraphicsUnit.Point);
            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).RowCount = -1;
        }

        #region Constructor
        public CANChannelListSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();

            // This replaces the dictionary that SetDLLInfo just filled with the one from
            // moduleSettings, so those defaults survive only if moduleSettings already carries
            // them.
            settingsList = moduleSettings.SettingsList;
        }
        #endregion Constructor

        protected override void SetInterfaceInfoList()
        {
            // Datainterface in
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(
                new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            // Name and ModuleRectColor are filled only while they are still empty, so values
            // already present are kept, but description is overwritten on every call.
            if ((string)settingsList["Name"] == String.Empty)
            {
                settingsList["Name"] = "View_CANChannelList";
            }
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.LightSteelBlue;
            }
            description = "CANChannelList for SmartFrameViews";
        }

        public void SetDataBindings(Form owner, DataGridView grid)
        {
            base.SetDataBindings(owner);
        }
    }
}
