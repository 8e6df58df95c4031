using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Provides the settings for a CAN FreeMessage module.
    /// </summary>
    [System.Serializable]
    public class CANFreeMessageSettings : ViewSettings
    {
        //  Constants and Fields

        #region SendSequence Category

        private const string SendSequenceCategory = "SendSequence";

        #endregion

        //  Properties

        #region PreDefinedFreeMessages

        /// <summary>
        /// Gets or sets a list of predefined free messages.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, SmartFrame.Modules.View.CANFreeMessage.CANFreeMessage> PreDefinedFreeMessages
        {
            get
            {
                // The cast fails if the stored object is of another type, and the indexer throws
                // if the key was never added.
                return (Dictionary<string, SmartFrame.Modules.View.CANFreeMessage.CANFreeMessage>)settingsList["PreDefinedFreeMessages"];
            }
            set
            {
                settingsList["PreDefinedFreeMessages"] = value;
            }
        }

        #endregion

        #region FreeMessageControls

        /// <summary>
        /// Gets user 'created' free messages ListBoxItems to add to the free message control.
        /// </summary>
        [Browsable(false)]
        public List<SmartFrame.Modules.View.CANFreeMessage.CANFreeMessageControl> FreeMessageControls
        {
            get
            {
                return (List<SmartFrame.Modules.View.CANFreeMessage.CANFreeMessageControl>)settingsList["FreeMessageControls"];
            }
            set
            {
                settingsList["FreeMessageControls"] = value;
            }
        }

        #endregion

        #region SequenceDelay Property

        /// <summary>
        /// Gets or sets the Time delay in miliseconds to execute the next function in the sequence. Only used if the main function is a sequence
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANFreeMessageSettings), SendSequenceCategory, "SequenceDelay", "SequenceDelay")]
        public ushort SequenceDelay
        {
            get
            {
                // When no value is stored yet, SequenceDelay reads as 10 ms; the default is not
                // written back into the settings list until a value is set.
                return this.GetValue<ushort>(10, "SequenceDelay");
            }
            set
            {
                this.SetValue(value, "SequenceDelay");
            }
        }

        #endregion

        //  Constructors

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CANFreeMessageSettings" /> class.
        /// </summary>
        public CANFreeMessageSettings()
        {
            // SetDLLInfo runs first so the base defaults exist before Location and Size are
            // overwritten below.
            SetDLLInfo();
            settingsList["Location"] = new Point(5, 50);
            settingsList["Size"] = new Size(250, 100);

            // Add throws if the key already exists, so these two entries must not already be
            // present after SetDLLInfo has run.
            this.settingsList.Add("PreDefinedFreeMessages", new Dictionary<string, SmartFrame.Modules.View.CANFreeMessage.CANFreeMessage>());
            this.settingsList.Add("FreeMessageControls", new List<SmartFrame.Modules.View.CANFreeMessage.CANFreeMessageControl>());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CANFreeMessageSettings"/> class.
        /// </summary>
        /// <param name="moduleSettings">The module settings.</param>
        public CANFreeMessageSettings(ModuleSettings moduleSettings)
        {
            this.SetDLLInfo();
            // This replaces the whole settings list with the one from moduleSettings, so the
            // defaults from SetDLLInfo above are discarded and the lists under
            // "PreDefinedFreeMessages" and "FreeMessageControls" must already exist in that list
            // or their getters fail.
            this.SettingsList = moduleSettings.SettingsList;
        }
        #endregion

        //  Methods

        #region SetInterfaceInfoList Method
        /// <summary>
        /// Sets the interface information list.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)this.settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)this.settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)this.settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }
        #endregion

        #region SetDLLInfo Method

        /// <summary>
        /// Sets the DLL information.
        /// </summary>
        protected override void SetDLLInfo()
        {
            // The base call must come first; the checks below only fill in Name and
            // ModuleRectColor where the base left them blank, so values already set are kept.
            base.SetDLLInfo(); // By calling Base Class function, it can be assured that all variables are set to default values
            if (string.IsNullOrWhiteSpace(this.settingsList["Name"] as string))
            {
                this.settingsList["Name"] = "${ModuleName}";
            }
            // The unboxing cast requires "ModuleRectColor" to hold a Color; any other stored type
            // throws.
            if ((Color)this.settingsList["ModuleRectColor"] == Color.Empty)
            {
                this.settingsList["ModuleRectColor"] = Color.LightSteelBlue;
            }

            this.description = "Send CAN FreeMessages";
        }

        #endregion

        #region SetDataBindings Method

        /// <summary>
        /// Sets the data bindings for the owner form.
        /// </summary>
        /// <param name="owner">The parent control.</param>
        /// <param name="grid">The data grid view.</param>
        public void SetDataBindings(Form owner, DataGridView grid)
        {
            // The grid argument is not used; only the owner form is passed on to the base
            // bindings.
            base.SetDataBindings(owner);
        }

        #endregion
    }
}
