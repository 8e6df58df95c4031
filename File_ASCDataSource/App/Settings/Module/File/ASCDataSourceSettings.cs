using System;
using System.Collections.Generic;
using System.Drawing;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Settings.Module.File
{
    [Serializable]
    public class ASCDataSourceSettings : FileSourceSettings
    {
        /// <summary>
        /// Defaults are applied only when the name is empty or the colour is unset, so user values
        /// that were loaded are kept.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            description = "Read CanData from File (.ASC)";

            if (this.Name == String.Empty)
            {
                this.Name = /* SWITCH_LEVEL: 3*/ "ASCII To CAN Player";
            }

            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.LightSalmon;
            }
        }

        public ASCDataSourceSettings()
        {
            SetDLLInfo();
        }

        /// <summary>
        /// Uses the stored settings list in place of the defaults built by SetDLLInfo, so values
        /// that were saved take effect.
        /// </summary>
        public ASCDataSourceSettings(ModuleSettings moduleSettings) : base()
        {
            SetDLLInfo();
            settingsList = moduleSettings.SettingsList;
        }

        /// <summary>
        /// Declares a single classic-bus interface, to match the one data source that
        /// CreateDataInterfaces adds.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            /**
             * the datainterface information list is from the list type of list<DataInterfaceInfo>
             * use the add method to add new datainterface, the parameter is the DataInterfaceInfo.InterfaceType enumBase type
             */
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.CAN));
        }
    }
}
