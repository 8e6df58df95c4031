/*
 * Keeps a statistic viewer module's persisted settings in the base class's settingsList
 * dictionary, creating each entry with a default the first time it is read or written. The export
 * and clear-data options are booleans, and each tab's settings object is created on first access.
 * When the per-vehicle tab has no stored settings, they are seeded from the statistic message
 * grid's auto-export values. A separate runtime table, keyed by sensor key, translates raw lane
 * and mline indexes into the lane and zone numbers set on each sensor's display rectangles.
 * initSensorMapping must run before adjustLaneMLine or bus2SensorKey can change anything, and
 * every access to that table locks tmc_em_mappingGate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.Settings;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Translation table for one sensor: lanes[i] is the lane reported for raw lane i, and
    /// mlines[i][j] is the zone reported for raw lane i and mline j.
    /// </summary>
    class TMCEMConvertParameter
    {
        public int SensorKey, BusNr;
        public int[] lanes;
        public int[][] mlines;

        /// <summary>
        /// Builds an identity table, so any entry that is never overwritten passes its index
        /// through unchanged. For example, Create(2, 3) gives lanes {0,1} and mlines
        /// {{0,1,2},{0,1,2}}.
        /// </summary>
        public static TMCEMConvertParameter Create(int nbLanes, int nbMLines)
        {
            TMCEMConvertParameter aobj = new TMCEMConvertParameter();

            aobj.lanes = new int[nbLanes];
            aobj.mlines = new int[nbLanes][];
            for (int i = 0; i < nbLanes; i++)
            {
                aobj.lanes[i] = i;
                aobj.mlines[i] = new int[nbMLines];
                for (int j = 0; j < nbMLines; j++)
                    aobj.mlines[i][j] = j;
            }

            return aobj;
        }

        /// <summary>
        /// The constructor is private, so instances come only from Create and always have their
        /// arrays allocated.
        /// </summary>
        private TMCEMConvertParameter()
        {
        }
    }

    // ------------------------------------  TMStatisticViewerSettings  -----------
    [Serializable]
    public class TMStatisticViewerSettings : ViewSettings
    {
        #region properties

        private const string  ExportCategory                =  "Export";    
        private const string  ClearDataCategory             =  "ClearData";    
        

        /// <summary>
        /// Neither this field nor the gate is serialized. The mapping stays null until
        /// initSensorMapping builds it, and until then the lookup methods return without changing
        /// anything.
        /// </summary>
        [NonSerialized]
        internal Dictionary<int, TMCEMConvertParameter> tmc_em_mapping;
        [NonSerialized]
        internal object tmc_em_mappingGate;

        #region Statistics Export Settings
        [Category("Statistic Data Export"),
        DisplayName("Export Visible Columns"),
        Description("Export only the values of visible columns."),
        TypeConverter(typeof(LocalizedBooleanYesNoConverter)),
        RefreshProperties(RefreshProperties.All),
        Browsable(true)]
        public bool ExportVisibleColumns
        {
            get
            {
                // CheckSettings with a default adds the key with that value when it is missing, so
                // the cast below has an entry to read.
                CheckSettings("ExportVisibleColumns", true);
                return (bool)settingsList["ExportVisibleColumns"];
            }
            set
            {
                CheckSettings("ExportVisibleColumns", true);
                // Exporting only visible columns hides AddExtendedData in the property grid, and
                // turning it off shows it again. RefreshProperties.All makes the grid rebuild so
                // the change appears.
                PropertyUtil.SetBrowsableAttrribute(GetType(), "AddExtendedData", !value);
                settingsList["ExportVisibleColumns"] = value;
            }
        }

        [Category("Statistic Data Export"),
        DisplayName("Extended Data"),
        Description("Writes extra column for bus number and statistic frame ID (only for Statistic meassage viewer) into .csv file "),
        TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool AddExtendedData
        { 
            get
            {
                // The value is stored under "AddBusNrToData", not under the property name, so that
                // key is what persisted settings contain.
                CheckSettings("AddBusNrToData", true);
                return (bool)settingsList["AddBusNrToData"];
            }
            set
            {
                CheckSettings("AddBusNrToData", true);
                settingsList["AddBusNrToData"] = value;
                // The change is raised under the public property name so bindings on
                // AddExtendedData update.
                NotifyPropertyChanged("AddExtendedData");
            }
        }
        #endregion

        [Browsable(false)]
        public int SelectedMainTab
        {
            get
            {
                CheckSettings("SelectedMainTab", 0);
                // Convert.ToInt32 is used instead of a cast, so a stored value that is not a boxed
                // int can still be read.
                return Convert.ToInt32(settingsList["SelectedMainTab"]);
            }
            set
            {
                CheckSettings("SelectedMainTab", 0);
                settingsList["SelectedMainTab"] = value;
            }
        }

       
        [HMIProperty(BrowsableMode.Always, typeof(TMStatisticViewerSettings), ExportCategory, 
            "SplitFileForBusNo", "SplitFileForBusNo",
            TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool SplitFileForBusNo
        {
            // GetValue takes the default (true) first and then the key. It returns that default
            // when the key has not been set.
            get { return GetValue<bool>(true, "SplitFileForBusNo"); }
            set { SetValue(value, "SplitFileForBusNo"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(TMStatisticViewerSettings), ExportCategory,
            "SplitFileForDeviceID", "SplitFileForDeviceID",
            TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool SplitFileForDeviceID
        {
            get { return GetValue<bool>(true, "SplitFileForDeviceID"); }
            set { SetValue(value, "SplitFileForDeviceID"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(TMStatisticViewerSettings), ClearDataCategory,
            "ClearDataEveryReplay", "ClearDataEveryReplay",
            TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool ClearDataEveryReplay
        {
            get { return GetValue<bool>(true, "ClearDataEveryReplay"); }
            set { SetValue(value, "ClearDataEveryReplay"); }
        }
        #endregion

        #region tab related properties 
        [Browsable(false)]
        public CountResultsViewerSettings CountResultsViewerSettings
        {
            get
            {
                // CheckSettings with only a key reports whether the entry exists. A fresh default
                // is added only when it does not.
                if (!CheckSettings("CountResultsViewerSettings"))
                    settingsList.Add("CountResultsViewerSettings", new CountResultsViewerSettings());

                return (CountResultsViewerSettings)settingsList["CountResultsViewerSettings"];
            }

            set
            {
                // The default added here is replaced straight away by value. It only ensures the
                // key exists before assignment.
                if (!CheckSettings("CountResultsViewerSettings"))
                    settingsList.Add("CountResultsViewerSettings", new CountResultsViewerSettings());

                settingsList["CountResultsViewerSettings"] = value;
            }
        }


        [Browsable(false)]
        public PVRViewerSettings PerVehicleGridSettings
        {
            get
            {
                // Migration path: with no stored per-vehicle settings, the statistic message
                // grid's settings are read (which creates them if absent) and their auto-export
                // options are copied over.
                if (!CheckSettings("PerVehicleGridSettings"))
                {
                    if (this.StatisticMessageGridSettings != null)
                    {
                        PVRViewerSettings _pvrsetting = new PVRViewerSettings();

                        // The per-vehicle Active flag comes from ActivePerVehicle, not from the
                        // grid's own Active flag. Folder and file interval are copied as they are.
                        _pvrsetting.AutoExportSettings.Active = StatisticMessageGridSettings.AutoExportSettings.ActivePerVehicle;
                        _pvrsetting.AutoExportSettings.StoringFolder = StatisticMessageGridSettings.AutoExportSettings.StoringFolder;
                        _pvrsetting.AutoExportSettings.NewFileCreationInterval = StatisticMessageGridSettings.AutoExportSettings.NewFileCreationInterval;

                        settingsList.Add("PerVehicleGridSettings", _pvrsetting);

                    }
                    else
                        settingsList.Add("PerVehicleGridSettings", new PVRViewerSettings());
                }

                return (PVRViewerSettings)settingsList["PerVehicleGridSettings"];
            }

            set
            {
                if (!CheckSettings("PerVehicleGridSettings"))
                    settingsList.Add("PerVehicleGridSettings", new PVRViewerSettings());

                settingsList["PerVehicleGridSettings"] = value;
            }
        }


        [Browsable(false)]
        public StatMessageViewerSettings StatisticMessageGridSettings
        {
            get
            {
                if (!CheckSettings("StatisticMessageGridSettings"))
                    settingsList.Add("StatisticMessageGridSettings", new StatMessageViewerSettings());

                return (StatMessageViewerSettings)settingsList["StatisticMessageGridSettings"];
            }

            set
            {
                if (!CheckSettings("StatisticMessageGridSettings"))
                    settingsList.Add("StatisticMessageGridSettings", new StatMessageViewerSettings());

                settingsList["StatisticMessageGridSettings"] = value;
            }
        }

        [Browsable(false)]
        public StatBoxesViewerSettings StatBoxesViewerSettings
        {
            get
            {
                if (!CheckSettings("StatBoxesViewerSettings"))
                    settingsList.Add("StatBoxesViewerSettings", new StatBoxesViewerSettings());

                return (StatBoxesViewerSettings)settingsList["StatBoxesViewerSettings"];
            }

            set
            {
                if (!CheckSettings("StatBoxesViewerSettings"))
                    settingsList.Add("StatBoxesViewerSettings", new StatBoxesViewerSettings());

                settingsList["StatBoxesViewerSettings"] = value;
            }
        }

        [Browsable(false)]
        public SQLExportTabSettings SQLExportTabSettings
        {
            get
            {
                if (!CheckSettings("SQLExportTabSettings"))
                    settingsList.Add("SQLExportTabSettings", new SQLExportTabSettings());

                return (SQLExportTabSettings)settingsList["SQLExportTabSettings"];
            }

            set
            {
                if (!CheckSettings("SQLExportTabSettings"))
                    settingsList.Add("SQLExportTabSettings", new SQLExportTabSettings());

                settingsList["SQLExportTabSettings"] = value;
            }
        }
        #endregion 

        #region Constructors
        public TMStatisticViewerSettings()
        {
            // The gate is created in both constructors before the object is usable, because every
            // sensor-mapping method locks on it.
            tmc_em_mappingGate = new object();

            SetDLLInfo();

            // The default location and size are overwritten after SetDLLInfo, so a new module
            // opens at (5,50) with a 400 by 400 size.
            settingsList["Location"] = new Point(5, 50); // default is pretty unusable for our purposes
            settingsList["Size"] = new Size(400, 400);
        }

        public TMStatisticViewerSettings(ModuleSettings moduleSettings)
        {
            tmc_em_mappingGate = new object();

            SetDLLInfo();
            // Takes over the given module's settings list. SetDLLInfo ran before this line against
            // the list that was in place then.
            this.SettingsList = moduleSettings.SettingsList;
        }
        #endregion

        #region Methods
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            // The name and the rectangle color are filled in only when missing or empty, so values
            // already in the list are kept.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";

            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
                settingsList["ModuleRectColor"] = Color.LightSteelBlue;

            description = "TMStatisticViewer for SmartFrameViews";
        }

        public void SetDataBindings(Form owner, DataGridView grid)
        {
            base.SetDataBindings(owner);
        }

        #region Sensor Mapping
        /// <summary>
        /// Replaces the whole mapping. Only sensors whose rectangle list has at least one row with
        /// at least one entry get a table. The outer index j of rectangList is the mline and the
        /// inner index i is the lane. For example, 2 rows of 3 rectangles give 3 lanes and 2
        /// mlines, and the rectangle at [1][2] sets lanes[2] to its Lane and mlines[2][1] to its
        /// Zone.
        /// </summary>
        internal void initSensorMapping(Dictionary<int, SpecificSensorSettings> Template)
        {
            lock (tmc_em_mappingGate)
            {
                tmc_em_mapping = new Dictionary<int, TMCEMConvertParameter>();

                foreach (SpecificSensorSettings ssset in Template.Values)
                {
                    List<List<StatisticsDisplayRectControl>> rectangList = ssset.StatisticsDisplaySettings.TMStatViewerStatRectlist;

                    if (rectangList != null && rectangList.Count > 0 && rectangList[0].Count > 0)
                    {
                        // When a key repeats, the first table is kept, and later sensors with that
                        // key overwrite its values, SensorKey and BusNr.
                        if (!tmc_em_mapping.ContainsKey(ssset.Key))
                        {
                            tmc_em_mapping.Add(ssset.Key, TMCEMConvertParameter.Create(rectangList[0].Count, rectangList.Count));
                        }

                        TMCEMConvertParameter cparam = tmc_em_mapping[ssset.Key];

                        // recreate new adjustment for sensor
                        cparam.SensorKey = ssset.Key;
                        cparam.BusNr = ssset.BusNr;
                        for (int j = 0; j < rectangList.Count; j++)
                        {
                            for (int i = 0; i < rectangList[j].Count; i++)
                            {
                                StatisticsDisplayRectControl rect = rectangList[j][i];
                                cparam.lanes[i] = rect.Lane;
                                cparam.mlines[i][j] = rect.Zone;
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Rewrites lane and mLine in place using the first table whose SensorKey and BusNr both
        /// match. With no mapping, no match, or lane at or beyond the table's lane count, both
        /// values are left unchanged. For example, lanes {3,5} and mlines[0] {7,8} turn lane 0 with
        /// mLine 1 into lane 3 with mLine 8.
        /// </summary>
        internal void adjustLaneMLine(int sensorKey, int bus, ref int lane, ref int mLine)
        {
            lock (tmc_em_mappingGate)
            {
                if (tmc_em_mapping == null)
                {
                    return;
                }

                TMCEMConvertParameter cparam = null;

                // try to get by sensor key, queried by EventMessage
                foreach (int key in tmc_em_mapping.Keys)
                {
                    TMCEMConvertParameter thecParam = tmc_em_mapping[key];

                    if (thecParam != null && thecParam.SensorKey == sensorKey && thecParam.BusNr == bus)
                    {
                        cparam = thecParam;
                        break;
                    }
                }

                // should never happen
                if (cparam == null || lane >= cparam.lanes.Length)
                {
                    return;
                }

                // avoid overflow caused by invalid lane numbers
                int iLane = lane >= 0 ? lane : 0;

                lane = cparam.lanes[iLane];

                // avoid overflow, e.g. output mLine 0xFF from device 
                if (mLine < cparam.mlines[iLane].Length)
                {
                    mLine = cparam.mlines[iLane][mLine];
                }
            }
        }

        /// <summary>
        /// Sets sensorKey from the first table whose BusNr matches, in dictionary enumeration
        /// order. With no mapping or no match, sensorKey is left unchanged, so callers should pass
        /// a usable default.
        /// </summary>
        internal void bus2SensorKey(int bus, ref int sensorKey)
        {
            lock (tmc_em_mappingGate)
            {
                if (tmc_em_mapping == null)
                {
                    return;
                }

                // try to get by busnr
                foreach (int key in tmc_em_mapping.Keys)
                {
                    TMCEMConvertParameter thecParam = tmc_em_mapping[key];

                    if (thecParam != null && thecParam.BusNr == bus)
                    {
                        sensorKey = thecParam.SensorKey;
                        break;
                    }
                }
            }
        }
    }
}
