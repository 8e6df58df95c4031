/*
 * Holds the settings of a module that shows CAN data in a data grid. Each property keeps its value
 * in the inherited settingsList under its own name, and every accessor except the PopUpColumns
 * setter first calls CheckSettings with a default value. The FilterIDs text is turned into a
 * numeric ID list by ParseFilterIDs, both when the text is assigned and when the object is built
 * from existing ModuleSettings, so the text and the list stay in step. The access-control
 * attribute keeps remote users, observers and engineer observers from changing these settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Basic;
using System.Windows.Forms;
using System.Drawing;


namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// CANDATAGRIDSETTINGS
    /// </summary>
    [SFPropertyAccessControlAttribute(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.RemoteUser, SFUserLevel.Observer, SFUserLevel.EngineerObserver }) ]
    public class CANDataGridSettings : DataGridViewSettings
    {
        /// <summary>
        /// Trigger to execute the module logic
        /// </summary>
        [Browsable(false)]
        public SmartFrame.App.Module.UpdateViewBy DataProcessingTrigger { get { return SmartFrame.App.Module.UpdateViewBy.Custom; } set { ; } }

        /// <summary>
        /// Filter mode
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory("Filter", typeof(CANDataGridSettings))]
        [LocalizableDescription("FilterMode", typeof(CANDataGridSettings))]
        [LocalizableDisplayName("FilterMode", typeof(CANDataGridSettings))]
        public CANDataGridSettings.FilterModes FilterMode
        {
            get
            {
                // The getter and setter pass the same key and the same ShowOnly default, so both
                // read and write the same settingsList entry.
                CheckSettings("FilterMode", FilterModes.ShowOnly);
                return (CANDataGridSettings.FilterModes)settingsList["FilterMode"];
            }
            set
            {
                CheckSettings("FilterMode", FilterModes.ShowOnly);
                settingsList["FilterMode"] = value;
            }
        }

        /// <summary>
        /// Filtered IDs
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory("Filter", typeof(CANDataGridSettings))]
        [LocalizableDescription("FilterIDs", typeof(CANDataGridSettings))]
        [LocalizableDisplayName("FilterIDs", typeof(CANDataGridSettings))]
        public string FilterIDs
        {
            get
            {
                CheckSettings("FilterIDs", "");
                return (string)settingsList["FilterIDs"];
            }
            set
            {
                // Parsing runs before anything is stored and rebuilds filterIDList as it goes.
                // Rejected text leaves both the stored string and the list as they were, and the
                // user is shown a message.
                if (ParseFilterIDs(value))
                {
                    CheckSettings("FilterIDs", "");
                    settingsList["FilterIDs"] = value;
                }
                else
                    MessageBox.Show("Could not parse Filter IDs, check input!");
            }
        }

        // Splits the text on ';' and drops empty pieces, so an empty string clears the list and
        // returns true. Each piece is either a single ID or an inclusive range written
        // "[from-to]", and duplicates are added only once. If ParseToInt reads "3;[5-7];6" as
        // plain numbers, the list becomes 3, 5, 6, 7.
        private bool ParseFilterIDs(string stringIDs)
        {
            // A copy of the current IDs, used to restore the list if any piece is rejected.
            List<uint> previousIDs = new List<uint>(filterIDList);
            try
            {
                char[] splitter = { ';' };
                string[] IDs = stringIDs.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                // The list is cleared before parsing; a rejected string restores the previous IDs
                // so the list keeps matching the previous FilterIDs text.
                filterIDList.Clear();
                
                foreach (string ID in IDs)
                {
                    // A range piece needs an opening bracket, a closing bracket and a dash. A
                    // piece with only some of these, such as "[5" or "5-7", fails both tests and
                    // rejects the whole text.
                    if (ID.StartsWith("[") && ID.EndsWith("]") && ID.Contains("-"))
                    {
                        // For "[5-7]" the dash is at index 2, so the start is Substring(1, 1) =
                        // "5" and the end is Substring(3, 5 - 2 - 2) = "7".
                        string stringIDFrom = ID.Substring(1, ID.IndexOf('-') - 1);
                        string stringIDTo = ID.Substring(ID.IndexOf('-') + 1, ID.Length - ID.IndexOf('-') - 2);

                        int intCANIDFrom = HelperMethods.Instance.ParseToInt(stringIDFrom);
                        uint intCANIDTo = (uint)HelperMethods.Instance.ParseToInt(stringIDTo);


                        // The range is inclusive at both ends. If the start is greater than the
                        // end, the loop body never runs and nothing is added for that piece.
                        for (uint i = (uint)intCANIDFrom; i <= intCANIDTo; i++)
                        {
                            if (!filterIDList.Contains(i))
                                filterIDList.Add(i);
                        }
                    }
                    else if (!ID.StartsWith("[") && !ID.EndsWith("]") && !ID.Contains("-"))
                    {
                        uint intCANID = (uint)HelperMethods.Instance.ParseToInt(ID);

                        if (!filterIDList.Contains(intCANID))
                            filterIDList.Add(intCANID);
                    }
                    else
                    {
                        // The list is put back to its state before the call, so partial results
                        // from earlier pieces are discarded.
                        filterIDList.Clear();
                        filterIDList.AddRange(previousIDs);
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception raised while parsing, for example by ParseToInt, also restores the
                // previous list and reports failure.
                filterIDList.Clear();
                filterIDList.AddRange(previousIDs);
                return false;
            }

            return true;
        }

        // Returns the live list itself, so callers see every later change that ParseFilterIDs
        // makes.
        internal List<uint> FilterIDList
        {
            get { return filterIDList; }
        }


        [Browsable(true)]
        [LocalizableCategory("Filter", typeof(CANDataGridSettings))]
        [LocalizableDescription("FilterCANChannel", typeof(CANDataGridSettings))]
        [LocalizableDisplayName("FilterCANChannel", typeof(CANDataGridSettings))]
        public int FilterCANChannel
        {
            get
            {
                CheckSettings("FilterCANChannel", -1);
                return (int)settingsList["FilterCANChannel"];
            }
            set
            {
                CheckSettings("FilterCANChannel", -1);
                settingsList["FilterCANChannel"] = value;
            }
        }

        [Browsable(true)]
        [LocalizableCategory("Filter", typeof(CANDataGridSettings))]
        [LocalizableDescription("ApplyFilter", typeof(CANDataGridSettings))]
        [LocalizableDisplayName("ApplyFilter", typeof(CANDataGridSettings))]
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool ApplyFilter
        {
            get
            {
                CheckSettings("ApplyFilter", false);
                return (bool)settingsList["ApplyFilter"];
            }
            set
            {
                CheckSettings("ApplyFilter", false);
                settingsList["ApplyFilter"] = value;
                // Only ApplyFilter and DisplayMode raise a property-changed notification. Changing
                // FilterMode, FilterIDs or FilterCANChannel does not.
                NotifyPropertyChanged("ApplyFilter");
            }
        }



        /// <summary>
        /// Display Grid Mode
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory("DisplayMode", typeof(CANDataGridSettings))]
        [LocalizableDescription("DisplayMode", typeof(CANDataGridSettings))]
        [LocalizableDisplayName("DisplayMode", typeof(CANDataGridSettings))]
        public CANDataGridSettings.CANDataGridMode DisplayMode
        {
            get
            {
                CheckSettings("DisplayMode", CANDataGridMode.IdentifierMode);
                return (CANDataGridSettings.CANDataGridMode)settingsList["DisplayMode"];
            }
            set
            {
                CheckSettings("DisplayMode", CANDataGridMode.IdentifierMode);
                settingsList["DisplayMode"] = value;
                NotifyPropertyChanged("DisplayMode");
            }
        }

        [Browsable(true)]
        [LocalizableCategory("DisplayMode", typeof(CANDataGridSettings))]
        [LocalizableDescription("Number of data/byte columns for popup ", typeof(CANDataGridSettings))]
        [LocalizableDisplayName("Columns", typeof(CANDataGridSettings))]
        public int PopUpColumns
        {
            get 
            {
                // Any exception from CheckSettings or from the cast is swallowed, and the default
                // of 8 columns is returned instead.
                try
                {
                    CheckSettings("PopUpColumns", 8);
                    return (int)settingsList["PopUpColumns"];
                }
                catch
                {
                    return 8;
                }
            }
            set 
            {
                // Unlike the other setters, this one writes the entry directly without calling
                // CheckSettings first.
                settingsList["PopUpColumns"] = value;
            }
        }


        /// <summary>
        /// CTOR
        /// </summary>
        public CANDataGridSettings()
            : base()
        {
            // The ID list must exist before any FilterIDs assignment can parse into it. Location
            // and Size are set after SetDLLInfo, so a new grid starts at 50,50 with a size of
            // 650x350.
            filterIDList = new List<uint>();
            SetDLLInfo();
            settingsList["Location"] = new Point(50, 50);
            settingsList["Size"] = new Size(650, 350);
        }

        private List<uint> filterIDList;

        public CANDataGridSettings(ModuleSettings moduleSettings)
            : base()
        {
            filterIDList = new List<uint>();
            SetDLLInfo();
            // The shared settings from the existing module are adopted, and then the stored
            // FilterIDs text is parsed again to rebuild the list. The return value is ignored, and
            // since the previous list is empty, text that fails to parse leaves filterIDList
            // empty.
            this.SettingsList = moduleSettings.SettingsList;
            ParseFilterIDs(this.FilterIDs);
        }

        // Registers a single CAN entry in the list of data interfaces kept in settingsList.
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.CAN));
        }

        /// <summary>
        /// Info about the module ID, SubPackageID, author, description, name ...
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            // The placeholder name is used only when the stored Name is missing, blank or not a
            // string.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
                settingsList["Name"] = "${ModuleName}";

            // Module Rect
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
                settingsList["ModuleRectColor"] = Color.LightYellow;

            // The ModuleRectColor entry is replaced with light yellow only while it still holds
            // Color.Empty, so a color the user chose is kept.
            description = "Display CANData in data grid";
        }

        /// <summary>
        /// Sets the binding settings / User interface controls/ Grids
        /// </summary>
        public void SetDataBindings(Form owner, DataGridView grid)
        {
            base.SetDataBindings(owner);
        }

        /// <summary>
        /// Different grid modes
        /// </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum CANDataGridMode
        {
            /// <summary>
            /// The chosen value is stored under "DisplayMode", and IdentifierMode is the default
            /// passed to CheckSettings.
            /// </summary>
            BufferMode,
            IdentifierMode,
            ErrorBufferMode,
            ErrorIdentMode,
            GenericBufferMode,
            GenericIdentifierMode,
        }

        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum FilterModes
        {
            /// <summary>
            /// ShowOnly is the default that the FilterMode accessors pass to CheckSettings.
            /// </summary>
            ShowOnly,
            DoNotShow,
        }
    }
}
