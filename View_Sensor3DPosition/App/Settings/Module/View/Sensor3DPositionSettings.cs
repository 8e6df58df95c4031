/*
 * Settings for the 3D sensor position view module. Both constructors apply default values after
 * base construction. SetInterfaceInfoList adds one input and one output interface after the base
 * entries. SetDLLInfo fills in the name and the rectangle color only where they are still blank,
 * so values already set are kept.
 */
using System.Collections.Generic;

namespace SmartFrame.App.Settings.Module.View
{
    [System.Serializable]
    public class Sensor3DPositionSettings : ViewSettings
    {

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Sensor3DPositionSettings"/> class.
        /// </summary>
        public Sensor3DPositionSettings() : base()
        {
            SetDLLInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sensor3DPositionSettings"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public Sensor3DPositionSettings(ModuleSettings settings) : base(settings)
        {
            SetDLLInfo();
        }
        #endregion constructor

        protected override void SetInterfaceInfoList()
        {
            // The casts below need settingsList["InterfaceInfoList"] to already hold a
            // List<DataInterfaceInfo>, so the base call has to come first.
            base.SetInterfaceInfoList();

            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            //Name
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";

            //ForeGround Color
            if (((System.Drawing.Color)settingsList["ModuleRectColor"]) == System.Drawing.Color.Empty)
                settingsList["ModuleRectColor"] = System.Drawing.Color.Pink;
        }
    }
}
