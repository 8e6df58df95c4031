/*
 * Keeps the StructExplorer view's persistent options as entries in the inherited settingsList
 * dictionary, with one string key per public property. Each getter and setter first calls
 * CheckSettings with that key's default, so the entry is initialized before the cast that follows.
 * Some setters also call NotifyPropertyChanged so listeners refresh, while the rest store without
 * notice. One constructor starts from fresh defaults with a fixed window placement, and the other
 * adopts the SettingsList of an existing ModuleSettings. Both constructors call SetDLLInfo, which
 * supplies the name, colour and description and marks four inherited plot settings. HoldPlot alone
 * is a plain field and not a dictionary entry.
 */
using System;
using System.Collections.Generic;
using SmartFrame.App.Settings.Module;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using SmartFrame.App.Manager;
using SmartFrame.Modules.View.StructExplorer;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings to save all fields of the StructExplorer tool
    /// Every variable field is recognized and saved automatically if these attributes are set:
    /// - [Category]: Filter for the display in the property display, use attributes of type PropertyGroupName as name
    /// - [Browsable(true)]: To be displayed in property display
    /// - [LocalizableDescriptionAttribute("type", "id")]: To be displayed in the tool tip of the property display
    /// - [LocalizableDisplayName]: To be used in the settings and as the field headline in the property display
    /// - [DefaultValue]: Set after loading corrupted settings files in the formular.
    /// - [Description]: General description of the settings variables
    /// The settings variables are defined with internal get and set methods that check if the settings variables are intialized.
    /// This avoids null reference exeptions.
    /// The description of the abstract class will be displayed in the settings file.
    /// </summary>
    [Serializable]
    public class StructExplorerSettings : Plot2DSettings 
    {
        /// <summary>
        /// Values selectable through StructType, whose default is DetectionOutput.
        /// </summary>
        public enum UMRRDebugDataTypes
        {
            DetectionOutput,
            PLLOutput,
            TrackingOutput,
            UseInputType,
            DetectionOutputFor2DFFT,
        }

        /// <summary>
        /// Type of the parameter objects to display.
        /// </summary>
        [Category("StructType")]
        [Browsable(true)]
        public UMRRDebugDataTypes StructType
        {
            get
            {
                // The default passed here is the one CheckSettings uses for an uninitialized
                // entry, and the cast then assumes the stored object is of this enum type.
                CheckSettings("StructType", UMRRDebugDataTypes.DetectionOutput);
                return (UMRRDebugDataTypes)settingsList["StructType"];
            }

            set
            {
                CheckSettings("StructType", UMRRDebugDataTypes.DetectionOutput);
                settingsList["StructType"] = value;
                // Listeners are notified only after the new value is stored, so a handler reading
                // StructType sees the new value.
                NotifyPropertyChanged("StructType");
            }
        }

        /// <summary>
        /// Browsable(false) hides this list from the property display, but it is still an entry in
        /// settingsList under the key ChoosenFieldList.
        /// </summary>
        [Browsable(false)]
        public List<string> ChoosenFieldList
        {
            get
            {
                CheckSettings("ChoosenFieldList", new List<string>());
                // The getter hands out the stored list object itself, so a caller that adds or
                // removes names changes the settings directly, without a setter call and without a
                // change notification.
                return (List<string>)settingsList["ChoosenFieldList"];
            }

            set
            {
                CheckSettings("ChoosenFieldList", new List<string>());
                // Assigning replaces the whole list reference in settingsList; only this path
                // raises the ChoosenFieldList notification.
                settingsList["ChoosenFieldList"] = value;
                NotifyPropertyChanged("ChoosenFieldList");
            }
        }

        [Browsable(false)]
        public Dictionary<string, int> ArrayIndexList
        {
            get
            {
                CheckSettings("ArrayIndexList", new Dictionary<string, int>());
                return (Dictionary<string, int>)settingsList["ArrayIndexList"];
            }

            set
            {
                CheckSettings("ArrayIndexList", new Dictionary<string, int>());
                // Unlike ChoosenFieldList, this setter stores without calling
                // NotifyPropertyChanged, so bound listeners are not told about a replaced
                // dictionary.
                settingsList["ArrayIndexList"] = value;
            }
        }

        [Browsable(false)]
        public Dictionary<string, StructFieldRow> RowList
        {
            get
            {
                // The entry key RowStructDictionary differs from the property name RowList, so any
                // code that reads settingsList by key must use RowStructDictionary.
                CheckSettings("RowStructDictionary", new Dictionary<string, StructFieldRow>());
                return (Dictionary<string, StructFieldRow>)settingsList["RowStructDictionary"];
            }

            set
            {
                CheckSettings("RowStructDictionary", new Dictionary<string, StructFieldRow>());
                settingsList["RowStructDictionary"] = value;
            }
        }

        /// <summary>
        /// Shown in the property display under the Plotline Settings category with a default of
        /// true.
        /// </summary>
        [Category("Plotline Settings")]
        [Browsable(true)]
        public bool PlotAsLine
        {
            get
            {
                CheckSettings("PlotAsLine", true);
                return (bool)settingsList["PlotAsLine"];
            }

            set
            {
                CheckSettings("PlotAsLine", true);
                settingsList["PlotAsLine"] = value;
            }
        }

        /// <summary>
        /// Held outside settingsList, so it is not part of the dictionary that the second
        /// constructor adopts; every new instance starts with false.
        /// </summary>
        bool holdPlot = false;

        [Browsable(false)]
        public bool HoldPlot
        {
            get { return holdPlot; }
            set
            {
                holdPlot = value;
            }
        }

        [Browsable(false)]
        public string X_axis
        {
            get
            {
                // Defaults to an empty string until a value is set; changes to it are announced
                // under the name X_axis.
                CheckSettings("X_axis", "");
                return (string) settingsList["X_axis"];
            }

            set
            {
                CheckSettings("X_axis", "");
                settingsList["X_axis"] = value;
                NotifyPropertyChanged("X_axis");
            }
        }

        [Browsable(true)]
        [Category("Plotline Settings")]
        public int PointsPerGraph
        {
            get
            {
                // Entries without a value read 2048; the setter accepts any int, as no range check
                // is made here.
                CheckSettings("PointsPerGraph", 2048);
                return (int)settingsList["PointsPerGraph"];
            }

            set
            {
                CheckSettings("PointsPerGraph", 2048);
                settingsList["PointsPerGraph"] = value;
            }
        }

        [Category("Plotline Settings")]
        [Browsable(true)]
        public bool ActivatePlot
        {
            get
            {
                CheckSettings("ActivatePlot", true);
                return (bool)settingsList["ActivatePlot"];
            }

            set
            {
                CheckSettings("ActivatePlot", true);
                settingsList["ActivatePlot"] = value;
                // Notifies under ActivatePlot so that listeners can react to the plot being
                // switched on or off.
                NotifyPropertyChanged("ActivatePlot");
            }
        }

        [Browsable(false)]
        public StructExplorerForm.XAxisPlot X_axis_Plot
        {
            get
            {
                // Default is the Time member of the form's XAxisPlot enum, and the cast requires
                // the stored value to be of that enum.
                CheckSettings("X_axis_Plot", StructExplorerForm.XAxisPlot.Time);
                return (StructExplorerForm.XAxisPlot)settingsList["X_axis_Plot"];
            }

            set
            {
                CheckSettings("X_axis_Plot", StructExplorerForm.XAxisPlot.Time);
                settingsList["X_axis_Plot"] = value;
            }
        }

        [Browsable(false)]
        public double TimeArea
        {
            get
            {
                // Default span is 10.0 and the setter stores any double unchanged.
                CheckSettings("TimeArea", 10.0);
                return (double)settingsList["TimeArea"];
            }

            set
            {
                CheckSettings("TimeArea", 10.0);
                settingsList["TimeArea"] = value;
            }
        }

        [Browsable(false)]
        public Size SizePanel1
        {
            get
            {
                // Default panel size is 400 by 200; Size is a struct, so the getter returns a copy
                // and changing its Width does not alter the stored entry.
                CheckSettings("SizePanel1", new Size(400, 200));
                return (Size)settingsList["SizePanel1"];
            }

            set
            {
                CheckSettings("SizePanel1", new Size(400, 200));
                settingsList["SizePanel1"] = value;
            }
        }

        [Browsable(false)]
        public bool AutoScaleOn
        {
            get
            {
                CheckSettings("AutoScaleOn", false);
                return (bool)settingsList["AutoScaleOn"];
            }

            set
            {
                CheckSettings("AutoScaleOn", false);
                settingsList["AutoScaleOn"] = value;
            }
        }

        [Browsable(false)]
        public bool InverseXAxis
        {
            get
            {
                CheckSettings("InverseXAxis", false);
                return (bool)settingsList["InverseXAxis"];
            }

            set
            {
                CheckSettings("InverseXAxis", false);
                settingsList["InverseXAxis"] = value;
            }
        }

        [Browsable(false)]
        public bool ShowLegend
        {
            get
            {
                CheckSettings("ShowLegend", true);
                return (bool)settingsList["ShowLegend"];
            }

            set
            {
                CheckSettings("ShowLegend", true);
                settingsList["ShowLegend"] = value;
            }
        }

        [Browsable(false)]
        public List<int> ColumnSize
        {
            get
            {
                // Like ChoosenFieldList, the returned list is the stored object, so edits to it
                // change the saved column sizes in place.
                CheckSettings("ColumnSize", new List<int>());
                return (List<int>)settingsList["ColumnSize"];
            }

            set
            {
                CheckSettings("ColumnSize", new List<int>());
                settingsList["ColumnSize"] = value;
            }
        }
        
        [Browsable(false)]
        public int NumberOfColouringClasses
        {
            get
            {
                // Default of 16 colouring classes.
                CheckSettings("NumberOfColouringClasses", 16);
                return (int)settingsList["NumberOfColouringClasses"];
            }

            set
            {
                CheckSettings("NumberOfColouringClasses", 16);
                settingsList["NumberOfColouringClasses"] = value;
            }
        }

        [Browsable(false)]
        public double ZColorMinValue
        {
            get
            {
                // The defaults of this entry and ZColorMaxValue give a range of 0.0 to 15.0, and
                // each end is stored independently by its own setter.
                CheckSettings("ZColorMinValue", 0.0);
                return (double)settingsList["ZColorMinValue"];
            }

            set
            {
                CheckSettings("ZColorMinValue", 0.0);
                settingsList["ZColorMinValue"] = value;
            }
        }

        [Browsable(false)]
        public double ZColorMaxValue
        {
            get
            {
                CheckSettings("ZColorMaxValue", 15.0);
                return (double)settingsList["ZColorMaxValue"];
            }

            set
            {
                CheckSettings("ZColorMaxValue", 15.0);
                settingsList["ZColorMaxValue"] = value;
            }
        }

        [Browsable(false)]
        public bool ZColorHidePointsExceedingRange
        {
            get
            {
                // Defaults to false; the flag is stored alone, and no other setting changes with
                // it.
                CheckSettings("ZColorHidePointsExceedingRange", false);
                return (bool)settingsList["ZColorHidePointsExceedingRange"];
            }

            set
            {
                CheckSettings("ZColorHidePointsExceedingRange", false);
                settingsList["ZColorHidePointsExceedingRange"] = value;
            }
        }

        [Browsable(false)]
        public SmartFrame.App.Manager.HelperMethods.ColorMaps ZColorMap
        {
            get
            {
                // The default colour map is Jet from HelperMethods.ColorMaps.
                CheckSettings("ZColorMap", HelperMethods.ColorMaps.Jet);
                return (SmartFrame.App.Manager.HelperMethods.ColorMaps)settingsList["ZColorMap"];
            }

            set
            {
                CheckSettings("ZColorMap", HelperMethods.ColorMaps.Jet);
                settingsList["ZColorMap"] = value;
            }
        }

        [Browsable(false)]
        public string LastXFieldName
        {
            get
            {
                // This and the other Last* entries default to an empty name or a count of 0 when
                // none has been stored yet.
                CheckSettings("LastXFieldName", string.Empty);
                return (string)settingsList["LastXFieldName"];
            }

            set
            {
                CheckSettings("LastXFieldName", string.Empty);
                settingsList["LastXFieldName"] = value;
            }
        }

        [Browsable(false)]
        public string LastYFieldName
        {
            get
            {
                CheckSettings("LastYFieldName", string.Empty);
                return (string)settingsList["LastYFieldName"];
            }

            set
            {
                CheckSettings("LastYFieldName", string.Empty);
                settingsList["LastYFieldName"] = value;
            }
        }

        [Browsable(false)]
        public int LastYFieldCount
        {
            get
            {
                CheckSettings("LastYFieldCount", 0);
                return (int)settingsList["LastYFieldCount"];
            }

            set
            {
                CheckSettings("LastYFieldCount", 0);
                settingsList["LastYFieldCount"] = value;
            }
        }

        [Browsable(false)]
        public string LastZFieldName
        {
            get
            {
                CheckSettings("LastZFieldName", string.Empty);
                return (string)settingsList["LastZFieldName"];
            }

            set
            {
                CheckSettings("LastZFieldName", string.Empty);
                settingsList["LastZFieldName"] = value;
            }
        }

        /// <summary>
        /// Builds a new settings object with defaults. SetDLLInfo runs first, and then Location and
        /// Size are always overwritten with (5, 50) and 1313 by 297, whatever the base constructor
        /// put there.
        /// </summary>
        public StructExplorerSettings()
            : base()
        {
            SetDLLInfo();
            settingsList["Location"] = new Point(5, 50);
            settingsList["Size"] = new Size(1313, 297);
            // Set in both constructors, so every instance starts with OverwriteDefaultScale true.
            OverwriteDefaultScale = true;
        }

        /// <summary>
        /// Wraps existing module settings. SetDLLInfo runs before settingsList is replaced, so the
        /// Name and ModuleRectColor fallbacks it writes go into the dictionary built by base(), not
        /// into the adopted one.
        /// </summary>
        public StructExplorerSettings(ModuleSettings moduleSettings)
            : base()
        {
            this.SetDLLInfo();
            this.settingsList = moduleSettings.SettingsList;
            OverwriteDefaultScale = true;
        }

        #region Overwritten Methods

        /// <summary>
        /// Registers one interface of type Input; assumes InterfaceInfoList already
        /// holds a List&lt;DataInterfaceInfo&gt;, otherwise the cast throws.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            // add available data interfaces
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(
                new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        /// <summary>
        /// Set all names in the AssemblyHelper variables
        /// </summary>
        protected override void SetDLLInfo()
        {
            // The base call comes first, and the casts below assume that Name and ModuleRectColor
            // are then present as a string and a Color.
            base.SetDLLInfo();
            // Only an empty name is replaced. For example, Name "" becomes View_StructExplorer,
            // while any other stored name is kept.
            if ((string)settingsList["Name"] == string.Empty)
                settingsList["Name"] = "View_StructExplorer";
            // Only an unset colour gets the default, so a colour chosen earlier survives this
            // call.
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
                settingsList["ModuleRectColor"] = Color.LightSteelBlue;

            // Assigned to the description field rather than to settingsList, so it is rewritten on
            // every call.
            description = "Choose any field of a struct and watch its value";
            // These four inherited settings are named as strings, so the strings must keep
            // matching the property names they refer to.
            SetAttributeCustom("ShowMinorGrid");
            SetAttributeCustom("ShowMajorGrid");
            SetAttributeCustom("XMinDefaultScale");
            SetAttributeCustom("XMaxDefaultScale");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Binds through the one-argument SetDataBindings overload, passing the owner form.
        /// </summary>
        public void SetDataBindings(Form owner, DataGridView grid)
        {
            SetDataBindings(owner);
        }

        #endregion
    }
}
