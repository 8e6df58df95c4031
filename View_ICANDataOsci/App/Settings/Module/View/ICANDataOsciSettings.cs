/*
 * Holds the settings for the ICAN data oscilloscope view on top of StructExplorerSettings, keeping
 * every value in the inherited settingsList dictionary. Both constructors run SetDLLInfo, which
 * applies the base info, corrects the module name, gives the module a default colour, and sets the
 * description and the StructType custom attribute. The parameterless constructor also sets a
 * default window location and size. The other constructor takes over the list of an existing
 * ModuleSettings and then checks the name again, because the adopted list may still carry the
 * struct explorer's name.
 */
using SmartFrame.App.Settings.Module.View;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SmartFrame.App.Settings;
using System.Reflection;

namespace SmartFrame.App.Settings.Module.View
{
    [System.Serializable]
    public class ICANDataOsciSettings : StructExplorerSettings
    {
        /// <summary>
        /// Values count up from zero, so TS0Parameter is 0 and TS3Parameter is 3.
        /// </summary>
        public enum ICANDataOsciTypes
        {
            TS0Parameter = 0,
            TS1Parameter,
            TS2Parameter,
            TS3Parameter,
        }

        /// <summary>
        /// Hidden from property grids; each accessor first calls CheckSettings with a default of 0
        /// for this key, and only then reads or writes it.
        /// </summary>
        [Browsable(false)]
        public int SelectedID { get { CheckSettings("SelectedID", 0); return (int)settingsList["SelectedID"]; } set { CheckSettings("SelectedID", 0); settingsList["SelectedID"] = value; } }
     
        #region Construction
        public ICANDataOsciSettings()
            : base()
        {
            SetDLLInfo();

            // Only this constructor sets location and size; the other one keeps whatever the
            // adopted list holds.
            settingsList["Location"] = new Point(250, 250);
            settingsList["Size"] = new Size(1313, 297);            

            OverwriteDefaultScale = true;
        }

        public ICANDataOsciSettings(ModuleSettings moduleSettings) 
            : base()
        {
            SetDLLInfo();

            // Replaces the list that SetDLLInfo has just worked on, so the name check below is
            // repeated against the adopted values.
            settingsList = moduleSettings.SettingsList;
            OverwriteDefaultScale = true;

            CheckName(); //get right name
        }

        private void CheckName()
        {
            // An empty name or the struct explorer's module name is replaced, so a list copied
            // from that module shows up under this view's name.
            if (((string)settingsList["Name"]) == string.Empty || ((string)settingsList["Name"] == "View_StructExplorer"))
            {
                settingsList["Name"] = "View_ICANDataOsci";
            }
        }

        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            CheckName(); //get right name

            //module style
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty) settingsList["ModuleRectColor"] = Color.LightYellow;

            description = "Display ADC data of different antennas and chirps";

            this.SetAttributeCustom("StructType");
        }
        #endregion        

        public void SetDataBindings(Form owner)
        {
            base.SetDataBindings(owner);            
        }
    }
}
