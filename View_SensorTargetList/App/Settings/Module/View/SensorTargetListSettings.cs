/*
 * Holds the default layout, grid style and I/O description for the sensor target list module,
 * keeping every value in the settingsList dictionary under string keys such as "Location", "Size"
 * and "DataGridControlSettings". The parameterless constructor places the window and recolours the
 * grid cells on top of the base defaults, while the other constructor takes over the settings list
 * of an existing module. The two overrides add the interface entries and fill in identity
 * defaults.
 */
namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings for Module_SensorTargetList
    /// </summary>
    [System.Serializable]
    [App.SFPropertyAccessControl(NotAllowedUserLevels = new App.SFUserLevel[] { App.SFUserLevel.UserLevel4, App.SFUserLevel.UserLevel3, App.SFUserLevel.UserLevel2 })]
    public class SensorTargetListSettings : DataGridSelectionViewSettings
    {
        // The casts require an entry of type DataGridControlSettings to already exist under
        // "DataGridControlSettings"; a missing key or a different type makes this constructor
        // throw.
        public SensorTargetListSettings()
        {
            settingsList["Location"] = new System.Drawing.Point(5, 50);
            settingsList["Size"] = new System.Drawing.Size(450, 120);

            //overwrite default configuration
            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.BackColor = System.Drawing.Color.Black;
            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.ForeColor = System.Drawing.Color.Aquamarine;
            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).CellStyle.Font = new System.Drawing.Font("Cosmic Sans", 8.5f, System.Drawing.GraphicsUnit.Point);
            ((DataGridControlSettings)settingsList["DataGridControlSettings"]).RowCount = -1;

        }

        public SensorTargetListSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();

            this.SettingsList = moduleSettings.SettingsList;
        }
                     
        /// <summary>
        /// sets the default I/Os of the module
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            ((System.Collections.Generic.List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((System.Collections.Generic.List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }

        /// <summary>
        /// sets default dll information to settings
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            // A null, empty or whitespace name, or a value that is not a string at all, is
            // replaced by the placeholder.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";

            // Only an unset colour is replaced, so a colour that was already chosen survives;
            // unboxing throws if the entry is null or not a Color.
            if ((System.Drawing.Color)settingsList["ModuleRectColor"] == System.Drawing.Color.Empty)
                settingsList["ModuleRectColor"] = System.Drawing.Color.Beige;

            description = "SensorTargetList for SmartFrameViews";
        }
    }
}
