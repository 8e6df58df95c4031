using SmartFrame.App.Module;
using SmartFrame.App.Settings.Editor;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.View
{
  /// <summary> 
  /// Property page to configure the CSV export module.
  /// </summary> 
  [System.Serializable]
  public class CSVExportSettings : ViewSettings
  {
    #region const

    /// <summary>
    /// Constant for the export filename category.
    /// </summary>
    private const string ExportFilenameCategory = "ExportFilename";

    /// <summary>
    /// Constant for the livedata files split category.
    /// </summary>
    private const string LiveExportFileSplittingCategory = "LiveExportFileSplitting";

    /// <summary>
    /// Constant for the data streaming category.
    /// </summary>
    private const string DataStreamingCategory = "DataStreaming";

    #endregion const

    /// <summary>
    /// Include Headers or not
    /// </summary>
    [Browsable(false)]
    public bool IncludeHeader
    {
      get
      {
        // CheckSettings runs before each read so the key exists with its default; without it the
        // indexer and the bool cast would fail on settings that never stored this key.
        CheckSettings("IncludeHeader", false);
        return (bool)settingsList["IncludeHeader"];
      }
      set
      {
        // Called in the setter too, so the key is registered with its default before the value is
        // overwritten.
        CheckSettings("IncludeHeader", false);
        settingsList["IncludeHeader"] = value;
      }
    }

    /// <summary>
    /// Include SensorNumber or not
    /// </summary>
    [Browsable(false)]
    public bool IncludeSensorNo
    {
      get
      {
        CheckSettings("IncludeSensorNo", false);
        return (bool)settingsList["IncludeSensorNo"];
      }
      set
      {
        CheckSettings("IncludeSensorNo", false);
        settingsList["IncludeSensorNo"] = value;
      }
    }

    /// <summary>
    /// Include VideoTime or not
    /// </summary>
    [Browsable(false)]
    public bool IncludeVideoTime
    {
      get
      {
        CheckSettings("IncludeVideoTime", false);
        return (bool)settingsList["IncludeVideoTime"];
      }
      set
      {
        CheckSettings("IncludeVideoTime", false);
        settingsList["IncludeVideoTime"] = value;
      }
    }

    /// <summary>
    /// Mark Empty Target values or not
    /// </summary>
    [Browsable(false)]
    public bool MarkEmptyTarget
    {
      get
      {
        CheckSettings("MarkEmptyTarget", false);
        return (bool)settingsList["MarkEmptyTarget"];
      }
      set
      {
        CheckSettings("MarkEmptyTarget", false);
        settingsList["MarkEmptyTarget"] = value;
      }
    }

    /// <summary>
    /// Reset the CAN Time at each file export. Last record of last file is reference time.
    /// </summary>
    [Browsable(false)]
    public bool ResetCANTime
    {
      get
      {
        CheckSettings("ResetCANTime", false);
        return (bool)settingsList["ResetCANTime"];
      }
      set
      {
        CheckSettings("ResetCANTime", false);
        settingsList["ResetCANTime"] = value;
      }
    }

    /// <summary>
    /// PCAP or File Export
    /// </summary>
    [Browsable(false)]
    public bool FileExport
    {
      get
      {
        // The stored key is "RadFile", not "FileExport"; renaming it would orphan saved settings.
        // Defaults to true, unlike the other flags.
        CheckSettings("RadFile", true);
        return (bool)settingsList["RadFile"];
      }
      set
      {
        CheckSettings("RadFile", true);
        settingsList["RadFile"] = value;
      }
    }

    /// <summary>
    /// Folder for automatic filename
    /// </summary>
    [HMIProperty(BrowsableMode.Always, typeof(CSVExportSettings), 
        ExportFilenameCategory, "AutomaticFilenameFolder", "AutomaticFilenameFolder", Editor = typeof(ChooseFolderEditor))]
    public string AutomaticFilenameFolder
    {
      get
      {
        // Empty string when nothing is stored, so callers must handle an unset folder.
        return GetValue<string>(string.Empty, "AutomaticFilenameFolder");
      }
      set
      {
        SetValue(value, "AutomaticFilenameFolder");
      }
    }

    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    /// <value>
    /// The name of the file.
    /// </value>
    [HMIProperty(BrowsableMode.Always, typeof(CSVExportSettings), 
        ExportFilenameCategory, "FileName", "FileName")]
    public string FileName
    {
      get
      {
        // The stored key is "Filename", while the property and its display name use "FileName";
        // saved settings depend on the lowercase n.
        return GetValue<string>("", "Filename");
      }
      set
      {
        SetValue(value, "Filename");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [file split enabled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [file split enabled]; otherwise, <c>false</c>.
    /// </value>
    [HMIProperty(BrowsableMode.Always, typeof(CSVExportSettings), 
        LiveExportFileSplittingCategory, "FileSplitEnabled", "FileSplitEnabled", 
        TypeConverter = typeof(Basic.LocalizedBooleanYesNoConverter))]
    public bool FileSplitEnabled
    {
      get
      {
        return GetValue<bool>(false, "FileSplitEnabled");
      }

      set
      {
        SetValue(value, "FileSplitEnabled");
      }
    }

    /// <summary>
    /// Gets or sets the file split interval.
    /// </summary>
    [HMIProperty(BrowsableMode.Always, typeof(CSVExportSettings), 
        LiveExportFileSplittingCategory, "FileSplitInterval", "FileSplitInterval")]
    public ushort FileSplitInterval
    {
      get
      {
        // Defaults to 60. Being a ushort, the value can range from 0 to 65535, and zero is not
        // rejected here.
        return GetValue<ushort>(60, "FileSplitInterval");
      }

      set
      {
        SetValue(value, "FileSplitInterval");
      }
    }

    /// <summary>
    /// Cluster Entries for CSV Export
    /// </summary>
    [Browsable(false)]
    public Dictionary<string, bool> SensorGridEntries
    {
      get
      {
        // The default dictionary is created on each call, but CheckSettings only stores it when
        // the key is missing. After that, callers get the stored instance, so changing it changes
        // the settings directly.
        CheckSettings("SensorGridEntries", new Dictionary<string, bool>());
        return (Dictionary<string, bool>)settingsList["SensorGridEntries"];
      }
      set
      {
        CheckSettings("SensorGridEntries", new Dictionary<string, bool>());
        // The caller's dictionary is stored as given, so later edits to it by the caller show up
        // in the settings.
        settingsList["SensorGridEntries"] = value;
      }
    }

    /// <summary>
    /// Neural CAN Channel Entries for CSV Export
    /// </summary>
    [Browsable(false)]
    public Dictionary<string, bool> ChannelGridEntries
    {
      get
      {
        // Same rule as SensorGridEntries: the stored dictionary is returned as is, not a copy.
        CheckSettings("ChannelGridEntries", new Dictionary<string, bool>());
        return (Dictionary<string, bool>)settingsList["ChannelGridEntries"];
      }
      set
      {
        CheckSettings("ChannelGridEntries", new Dictionary<string, bool>());
        settingsList["ChannelGridEntries"] = value;
      }
    }

    /// <summary>
    /// Optimized file writing or classic buffer writing
    /// </summary>
    [Browsable(true)]
    public bool OptimizedFileWriting
    {
      get
      {
        CheckSettings("OptimizedFileWriting", true);
        return (bool)settingsList["OptimizedFileWriting"];
      }
      set
      {
        CheckSettings("OptimizedFileWriting", true);
        settingsList["OptimizedFileWriting"] = value;
      }
    }

    /// <summary>
    /// Indicates if Units should be printed in the header line
    /// </summary>
    [Browsable(true)]
    public bool WriteUnitsToHeader
    {
      get
      {
        CheckSettings("WriteUnitsToHeader", true);
        return (bool)settingsList["WriteUnitsToHeader"];
      }
      set
      {
        CheckSettings("WriteUnitsToHeader", true);
        settingsList["WriteUnitsToHeader"] = value;
      }
    }

    /// <summary>
    /// The default value for missing values in the export files.
    /// </summary>
    [Browsable(true)]
    public string DefaultEmptyValue
    {
      get
      {
        // Defaults to "-1", which is written for missing values; pick a value that cannot also
        // appear as real data.
        return GetValue<string>("-1", "DefaultEmptyValue");
      }
      set
      {
        SetValue(value, "DefaultEmptyValue");
      }
    }

    /// <summary>
    /// The default csv-separator in the export files.
    /// </summary>
    [Browsable(true)]
    public string DefaultCSVSeparator
    {
      get
      {
        // Defaults to a single space rather than a comma or semicolon.
        return GetValue<string>(" ", "DefaultCSVSeparator");
      }
      set
      {
        SetValue(value, "DefaultCSVSeparator");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the datastreaming is available.
    /// </summary>
    [HMIProperty(BrowsableMode.Always, typeof(CSVExportSettings), DataStreamingCategory,
        "DataStreamingEnabled", "DataStreamingEnabled", TypeConverter = typeof(Basic.LocalizedBooleanYesNoConverter))]
    public bool DataStreamingEnabled
    {
      get
      {
        return GetValue<bool>(false, "DataStreamingEnabled");
      }

      set
      {
        SetValue(value, "DataStreamingEnabled");
      }
    }

    /// <summary>
    /// Gets or sets the DataStreaming port.
    /// </summary>
    [HMIProperty(BrowsableMode.Always, typeof(CSVExportSettings), DataStreamingCategory,
        "DataStreamingPort", "DataStreamingPort")]
    public int DataStreamingPort
    {
      get
      {
        // Defaults to 9050. Values outside the valid port range 0 to 65535 are not rejected here.
        return GetValue<int>(9050, "DataStreamingPort");
      }

      set
      {
        SetValue(value, "DataStreamingPort");
      }
    }

    /// <summary>
    /// Gets or sets the DataStreaming IPAddress.
    /// </summary>
    [HMIProperty(BrowsableMode.Always, typeof(CSVExportSettings), DataStreamingCategory,
        "DataStreamingAddress", "DataStreamingAddress")]
    public string DataStreamingAddress
    {
      get
      {
        // Fixed default address used when none is stored; it only applies while streaming is
        // enabled by the user.
        return GetValue<string>("192.168.0.27", "DataStreamingAddress");
      }

      set
      {
        SetValue(value, "DataStreamingAddress");
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CSVExportSettings"/> class.
    /// </summary>
    public CSVExportSettings()
    {
      // SetDLLInfo runs first so the name, color and custom attributes exist before any defaults
      // are added for a new module.
      SetDLLInfo();

      // Workspace placement and size used only for a new module; the loading constructor takes
      // both from the stored settings.
      settingsList["Location"] = new Point(5, 50);
      this.Size = new Size(450, 520);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CSVExportSettings"/> class.
    /// </summary>
    public CSVExportSettings(ModuleSettings moduleSettings)
    {
      // SetDLLInfo runs against the fresh list before it is replaced, so its name and color
      // fallbacks do not apply to the loaded list.
      SetDLLInfo();
      // The dictionary is shared with moduleSettings instead of being copied, so changes here also
      // reach the source module's settings.
      this.SettingsList = moduleSettings.SettingsList;
    }

    /// <summary>
    /// Sets the list of currently supported interfaces for the csv export module.
    /// </summary>
    protected override void SetInterfaceInfoList()
    {
      ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(
        new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
    }

    /// <summary>
    /// Sets DLL configuration info like Product or DLL specific name tags.
    /// </summary>
    protected override void SetDLLInfo()
    {
      // Default base settings
      base.SetDLLInfo();

      // Global name tag for the module
      if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
      {
        // Placeholder that is expanded elsewhere; set only when no usable name exists, so a saved
        // name is kept.
        settingsList["Name"] = "${ModuleName}";
      }

      // Color of the module workspace rectangle
      if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
      {
        // A fallback that applies only while the color is still Color.Empty, so a color the user
        // chose is not overwritten.
        settingsList["ModuleRectColor"] = Color.LightSteelBlue;
      }

      // Description of the export module
      description = "CSVExport for SmartFrameViews";

      // Marks these settings as custom attributes; this must happen before DataProcessingTrigger
      // is assigned below.
      SetAttributeCustom("DataProcessingTrigger");
      SetAttributeCustom("OptimizedFileWriting");
      SetAttributeCustom("WriteUnitsToHeader");

      // Module triggered from catalog
      DataProcessingTrigger = UpdateViewBy.Catalog;
    }
  }
}
