using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using stdDrawing = System.Drawing;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Setting class definition for DataSync module
    /// <para>Module-specific settings must be implemented as property with get and set methods as from Property Pattern</para>
    /// <para>If property is not accessible from CheckSettings base method for avoiding null reference exception then SetDLLInfo() override must be implemented to define the default value</para>
    /// </summary>
    [Serializable]
    public class DataSyncSettings : DataProSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Get or set the maximal (wait) time in ms after reception of one sensor data bufer until processing of a cycle is forced - 30 ms is max value
        /// <para>Category and Description are used in GUI setting dialog</para>
        /// <para>Tip for GUI: Step = 5</para>
        /// </summary>
        [Category("Cycles Timing"), DisplayName("Max Gap SensorData"), Description("The maximal time period to wait until forcing new cycle due to lacking (sequence gap) next sensor data"), Browsable(true)]
        public uint TimeOutForSensorCycle
        {
            get
            {
                // Registers the default under this key when needed, so the indexer read below has
                // an entry to find.
                CheckSettings(nameof(TimeOutForSensorCycle), 30u);
                // Convert.ToUInt32 accepts the stored value whether it is boxed as uint or as
                // another numeric type.
                return Convert.ToUInt32(settingsList[nameof(TimeOutForSensorCycle)]);
            }
            set
            {
                // Values above 30 are stored as 30, so 45 becomes 30 while 20 stays 20.
                settingsList[nameof(TimeOutForSensorCycle)] = value < 30 ? value : 30;
            }
        }

        /// <summary>
        /// Get or set the maximal (wait) time in ms after any data buffer or time signal reception until processing of a cycle is forced - 100 is max value if no sensor is included
        /// <para>Category and Description are used in GUI setting dialog</para>
        /// <para>Tip for GUI: Step = 5</para>
        /// </summary>
        [Category("Cycles Timing"), DisplayName("Max Gap AuxData"), Description("The maximal time period to wait until forcing new cycle due to lacking (sequence gap) of any data when using no sensors"), Browsable(true)]
        public uint TimeOutForAuxCycle
        {
            get
            {
                CheckSettings(nameof(TimeOutForAuxCycle), 100u);
                return Convert.ToUInt32(settingsList[nameof(TimeOutForAuxCycle)]);
            }
            set
            {
                // Values above 100 are stored as 100, so 250 becomes 100 while 60 stays 60.
                settingsList[nameof(TimeOutForAuxCycle)] = value < 100 ? value : 100;
            }
        }

        /// <summary>
        /// Override base version for setting all info about the DLL module (can be overriden again to overwrite default settings)
        /// </summary>
        protected override void SetDLLInfo()
        {
            // Base info is set first, so the checks below only fill in Name and color when the
            // base left them unset.
            base.SetDLLInfo();

            // The "as string" cast yields null for a missing or non-string value, which counts as
            // unset here.
            if (string.IsNullOrWhiteSpace(settingsList[nameof(Name)] as string))
            {
                settingsList[nameof(Name)] = "DataPro_DataSync";
            }
            // This unboxing cast throws if the entry is null or holds something other than a
            // Color.
            if ((stdDrawing.Color)settingsList[nameof(ModuleRectColor)] == stdDrawing.Color.Empty)
            {
                settingsList[nameof(ModuleRectColor)] = stdDrawing.Color.LightCyan;
            }
            description = "Synchronize all raw data!";
            moduleType = "DataPro";
        }

        /// <summary>
        /// Constructor for module whose type and Name is known
        /// </summary>
        public DataSyncSettings() :
            base()
        {
            SetDLLInfo();
        }

        /// <summary>
        /// Constructor with generic ModuleSettings reference
        /// <para>It uses the content/object reference of the AppSettings.Instance.DLLModules(name) form</para>
        /// </summary>
        public DataSyncSettings(ModuleSettings moduleSettings) :
            base()
        {
            SetDLLInfo();
            // This runs after base(), so whatever the base constructor placed in settingsList is
            // replaced by the module's own SettingsList.
            settingsList = moduleSettings.SettingsList;
        }

        /// <summary>
        /// Each cast assumes the "InterfaceInfoList" entry already holds a List of
        /// DataInterfaceInfo, and throws InvalidCastException otherwise.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            // ·Cyclic data from UMRR_Data
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(
            new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.UMRR_Data));
            // Aperiodic from internal generic interface
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(
            new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Generic));
            // At least API for cyclic UMRR
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(
            new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.UMRR_Data));
        }
    }
}
