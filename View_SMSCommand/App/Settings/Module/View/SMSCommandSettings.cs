/*
 * Holds the settings of the command-sending view module and the editor for its list of predefined
 * commands. Settings live in the inherited settingsList dictionary. The command-logging switches
 * and the default UATv4 batch size are also kept in static fields of CommandUtil, so all instances
 * read and write one shared value. UpdateBatchHelperParameter copies those statics into
 * settingsList before persistence, and TakeoverBatchHelperParameter copies the stored values back
 * into the statics. The collection editor tracks whether the list was edited and raises static
 * events when its dialog is accepted.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using System.ComponentModel.Design;

using SmartFrame.Modules.View.SMSCommand;

using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using SmartFrame.App.Settings.Module.View;


namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// The properties store their values in settingsList, some under fixed keys and some through
    /// GetValue and SetValue.
    /// </summary>
    [Serializable]
    [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Basic, SFUserLevel.Standard, SFUserLevel.Advanced })]
    public class SMSCommandSettings : ViewSettings
    {
        // These category names also serve as settingsList keys; PreDefinedCommandsCategory is the
        // key for the command list.
        private const string SendCommandCategory = "SendCommand";
        private const string PreDefinedCommandsCategory = "PreDefinedCommands";
        private const string SendSequenceCategory = "SendSequence";

        #region Properties

        [HMIProperty(default(BrowsableMode), typeof(SMSCommandSettings), SendCommandCategory, "WriteCommandToLogFile", "WriteCommandToLogFile", NotAllowedAppTypes = new SFAppType[] { SFAppType.dSpace, SFAppType.JobProcessing, SFAppType.RecorderProcessing, SFAppType.Client, SFAppType.GIPOSim })]
        public bool WriteCommandToLogFile
        {
            // Defaults to false when no value is stored.
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }//public WriteCommandToLogFile

        /// <summary>Contain objects of SMSCommand</summary>
        [HMIProperty(default(BrowsableMode), typeof(SMSCommandSettings), PreDefinedCommandsCategory, "PreDefinedCommands", "PreDefinedCommands", Editor = typeof(SMSCommandCollectionEditor))]
        public List<SMSCommand> PreDefinedCommands
        {
            // Converts older stored data on read. If the entry is a generic type with two type
            // arguments, it is treated as a Dictionary<string, SMSCommand>: each command gets its
            // key as CommandName, and the entry is replaced by a list, so later reads take the
            // list branch. Any other generic type is cast to List<SMSCommand>, and a non-generic
            // entry yields a new empty list that is not stored.
            get
            {
                List<SMSCommand> lst = new List<SMSCommand>();
                if (settingsList[PreDefinedCommandsCategory].GetType().IsGenericType)
                {
                    if (settingsList[PreDefinedCommandsCategory].GetType().GetGenericArguments().Length == 2)
                    {
                        Dictionary<string, SMSCommand> tmpDict = (Dictionary<string, SMSCommand>)settingsList[PreDefinedCommandsCategory];
                        foreach (string key in tmpDict.Keys)
                        {
                            SMSCommand cmd = new SMSCommand();
                            cmd = tmpDict[key];
                            cmd.CommandName = key;
                            lst.Add(cmd);
                        }
                        // The entry is removed and added again as a list; an empty dictionary
                        // becomes an empty list.
                        settingsList.Remove(PreDefinedCommandsCategory);

                        if (lst.Count > 0)
                        {
                            settingsList.Add(PreDefinedCommandsCategory, lst);
                        }
                        else
                        {
                            settingsList.Add(PreDefinedCommandsCategory, new List<SMSCommand>());
                        }
                    }
                    else
                    {
                        lst = (List<SMSCommand>)settingsList[PreDefinedCommandsCategory];
                    }
                }
                return lst;
            }
            // The given list is stored as it is.
            set { settingsList[PreDefinedCommandsCategory] = value; }
        }


        [Browsable(false)]
        public List<SMSCommandControl> CommandControls
        {
            get
            {
                // Cast without a check; the default constructor puts an empty list under this key.
                return (List<SMSCommandControl>)settingsList["CommandControls"];
            }
            set { settingsList["CommandControls"] = value; }
        }//public CommandControls


        [HMIProperty(default(BrowsableMode), typeof(SMSCommandSettings), SendSequenceCategory, "SequenceDelay", "SequenceDelay")]
        public ushort SequenceDelay
        {
            // Defaults to 10 when no value is stored.
            get { return GetValue<ushort>(10); }
            set { SetValue(value); }
        }//public SequenceDelay

        public override bool Invisible
        {
            // Always true, whatever is stored.
            get { return true; }
        }//public Invisible
        #endregion

        #region Contructors

        // Seeds a new module with a default location and size, and with empty lists for the
        // predefined commands and the command controls, so the getters above find their keys.
        public SMSCommandSettings()
            : base()
        {
            SetDLLInfo();

            settingsList["Location"] = new Point(5, 50);
            settingsList["Size"] = new Size(250, 100);

            settingsList.Add(PreDefinedCommandsCategory, (List<SMSCommand>)new List<SMSCommand>());

            settingsList.Add("CommandControls", (List<SMSCommandControl>)new List<SMSCommandControl>());

            MaskAttribute("Invisible");
        }//public SMSCommandSettings

        // Unlike the default constructor, this writes no defaults for location, size or the two
        // lists; only SetDLLInfo runs.
        public SMSCommandSettings(ModuleSettings moduleSettings)
            : base(moduleSettings)
        {
            SetDLLInfo();
        }//public SMSCommandSettings

        #endregion

        #region Methods


        // Copies the shared CommandUtil values into settingsList first, so the persisted settings
        // carry the current statics.
        public override void SettingsPersistance()
        {
            UpdateBatchHelperParameter();
            base.SettingsPersistance();
        }


        protected override void SetInterfaceInfoList()
        {
            // In the order of the module's pins: the CAN output, then the command input.
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }//protected void SetInterfaceInfoList

        // Fills in only what is missing: a blank or non-string Name gets the "${ModuleName}"
        // placeholder and an empty ModuleRectColor gets LightSteelBlue, so values already set are
        // kept.
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${ModuleName}";
            }

            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.LightSteelBlue;

            }
            description = "Send CAN Commands";

            //Default Max Number of Commands
            SetAttributeCustom("DefaultMaxNumberOfUATv4Commands");
        }//protected void SetDLLInfo

        // Only owner is passed on to the base binding.
        public void SetDataBindings(System.Windows.Forms.Form owner, System.Windows.Forms.DataGridView grid)
        {
            base.SetDataBindings(owner);
        }//public void SetDataBindings

        //----------------------------------------------------------------------------- Command Logging
        #region Command Logging
        [Category("Command Logging")]
        [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Basic, SFUserLevel.Standard, SFUserLevel.Advanced, SFUserLevel.BusServer, SFUserLevel.InternalClient, SFUserLevel.AddressingServer, SFUserLevel.Tracer })]
        [Browsable(true)]
        public bool LogCmdSend
        {
            // The getter reads the static CommandUtil value, not settingsList, so it shows the
            // current shared state; the setter updates both.
            get { return SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdSend; }
            set
            {
                settingsList["LogCmdSend"] = value;
                SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdSend = value;
            }
        }

        [Category("Command Logging")]
        [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Basic, SFUserLevel.Standard, SFUserLevel.Advanced, SFUserLevel.BusServer, SFUserLevel.InternalClient, SFUserLevel.AddressingServer, SFUserLevel.Tracer })]
        [Browsable(true)]
        public bool LogCmdRead
        {
            // Same pattern as LogCmdSend, for read logging.
            get { return SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdRead; }
            set
            {
                settingsList["LogCmdRead"] = value;
                SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdRead = value;
            }
        }

        [Category("Command Logging")]
        [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Basic, SFUserLevel.Standard, SFUserLevel.Advanced, SFUserLevel.BusServer, SFUserLevel.InternalClient, SFUserLevel.AddressingServer, SFUserLevel.Tracer })]
        [Browsable(true)]
        public bool LogCmdAdd
        {
            // Same pattern as LogCmdSend, for add logging.
            get { return SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdAdd; }
            set
            {
                settingsList["LogCmdAdd"] = value;
                SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdAdd = value;
            }
        }
        #endregion
        //------------------------------------------------------------------------------

        //----------------------------------------------------------------------------- Command Config
        #region Command Config
        [LocalizableCategory(SendCommandCategory, typeof(SMSCommandSettings))]
        [DisplayName("UATv4 - Max Number of Commands")]
        [Description("Defines maximal number of Commands, which shall be sent together in one UATv4 block")]
        [Browsable(true)]
        public int DefaultMaxNumberOfUATv4Commands
        {
            get { return SmartFrame.Modules.View.SMSCommand.CommandUtil.DefaultMaxNumberOfUATv4Commands; }
            // The chained assignment sets the static first, then stores the same value in
            // settingsList; no range check is applied.
            set { settingsList["DefaultMaxNumberOfUATv4Commands"] = SmartFrame.Modules.View.SMSCommand.CommandUtil.DefaultMaxNumberOfUATv4Commands = value; }
        }
        #endregion
        //------------------------------------------------------------------------------

        #region Old Helper
        public void UpdateBatchHelperParameter()
        {
            /* LogCmdSend */
            LogCmdSend = CommandUtil.LogCmdSend;

            /* LogCmdRead */
            LogCmdRead = CommandUtil.LogCmdRead;

            /* LogCmdAdd */
            LogCmdAdd = CommandUtil.LogCmdAdd;

            /*DefaultMaxNumberOfUATv4Commands*/
            DefaultMaxNumberOfUATv4Commands = CommandUtil.DefaultMaxNumberOfUATv4Commands;
        }

        /// <summary>
        /// Checks for each attribute, if it is already listed in settingsList
        /// If the attribute is in the list, the value is overwritten with the settingsList value 
        /// If the attribute is not in the list, the actual value is added to the settingsList
        /// </summary>
        public void TakeoverBatchHelperParameter()
        {
            //SMSCommand Settings
            CheckSettings("LogCmdSend", false);
            // Defaults for missing keys are false for the three log switches and 10 for the UATv4
            // maximum, which differs from the 32 that UATBatchCommand uses by default.
            CheckSettings("LogCmdRead", false);
            CheckSettings("LogCmdAdd", false);
            CheckSettings("DefaultMaxNumberOfUATv4Commands", 10);

            // The casts need the stored values to be bool and int; once assigned, they become the
            // shared state for all instances.
            SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdSend = (bool)settingsList["LogCmdSend"];
            SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdRead = (bool)settingsList["LogCmdRead"];
            SmartFrame.Modules.View.SMSCommand.CommandUtil.LogCmdAdd = (bool)settingsList["LogCmdAdd"];
            SmartFrame.Modules.View.SMSCommand.CommandUtil.DefaultMaxNumberOfUATv4Commands = (int)settingsList["DefaultMaxNumberOfUATv4Commands"];
        }
        #endregion

        #endregion

    }//public class SMSCommandSettings

    #region SMSCommandCollectionEditor

    #region SMSCommandCollectionEditor
    /// <summary>
    /// Collection editor for the predefined command list. It counts created and destroyed items,
    /// tracks whether the list changed, and reports acceptance through two static events.
    /// </summary>
    public class SMSCommandCollectionEditor : CollectionEditor
    {
        #region
        public delegate void CollectionValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);
        /// <summary>
        /// Static events are shared by every editor instance, so a handler hears acceptances from
        /// any of them; both are raised with empty event arguments.
        /// </summary>
        public static event CollectionValueChangedEventHandler CollectionValueChanged;

        public delegate void CollectionNameChangedEventHandler(object sender, PropertyValueChangedEventArgs e);
        public static event CollectionNameChangedEventHandler CollectionNameChanged;
        #endregion

        /// <summary>
        /// Set by the hooked buttons and by SetItems; read and cleared when the dialog is accepted.
        /// </summary>
        private bool changes = false;
        private object newValues;
        /// <summary>
        /// -1 means not yet set; GetItems sets it once to the starting item count, and after that
        /// CreateInstance and DestroyInstance adjust it.
        /// </summary>
        private int numberOfCommands = -1;

        #region Constructor
        public SMSCommandCollectionEditor(Type type)
            : base(type)
        {
        }
        #endregion

        #region detect changes

        protected override object CreateInstance(Type itemType)
        {
            object retVal = base.CreateInstance(itemType);
            numberOfCommands++;
            return retVal;
        }

        protected override void DestroyInstance(object instance)
        {
            numberOfCommands--;
            base.DestroyInstance(instance);
        }

        protected override CollectionForm CreateCollectionForm()
        {

            // Buttons are found by position inside the form's first control. Controls 7 and 0, if
            // they are buttons, get the change handler, and the accept button gets accept_Click.
            // If the first control is not a TableLayoutPanel, no handler is attached.
            CollectionForm frm = base.CreateCollectionForm();
            Form form = frm;
            TableLayoutPanel tlp = form.Controls[0] as TableLayoutPanel;
            if (tlp != null)
            {
                if (tlp.Controls[7] is Button)
                {
                    (tlp.Controls[7] as Button).Click += new EventHandler(SMSCommandEditor_Click);
                }

                if (tlp.Controls[0] is Button)
                {
                    (tlp.Controls[0] as Button).Click += new EventHandler(SMSCommandEditor_Click);
                }
                (form.AcceptButton as Button).Click += new EventHandler(accept_Click);
            }
            // The dialog title comes from the module resources.
            frm.Text = SmartFrame.Modules.View.SMSCommand.Properties.Resources.cat_CommandValues;
            return frm;
        }

        void SMSCommandEditor_Click(object sender, EventArgs e)
        {
            changes = true;
        }

        private void accept_Click(object sender, EventArgs e)
        {
            // CollectionNameChanged fires only when something marked a change since the last
            // accept; CollectionValueChanged fires on every accept. The flag is cleared in between
            // so the next session starts unmarked.
            if (changes)
            {
                if (CollectionNameChanged != null)
                    CollectionNameChanged(this, new PropertyValueChangedEventArgs(null, null));
            }
            changes = false;
            if (CollectionValueChanged != null)
                CollectionValueChanged(this, new PropertyValueChangedEventArgs(null, null));
        }

        protected override string GetDisplayText(object value)
        {
            // Items are listed by their CommandName.
            return (value as SMSCommand).CommandName;
        }

        protected override object SetItems(object editValue, object[] value)
        {
            // Every commit through SetItems counts as a change, and the edited collection is
            // returned.
            base.SetItems(editValue, value);
            newValues = editValue;
            changes = true;
            return newValues;
        }

        protected override object[] GetItems(object editValue)
        {
            object[] o = base.GetItems(editValue);
            // The count is recorded only the first time items are loaded for this editor.
            if (numberOfCommands == -1)
            {
                numberOfCommands = o.Length;
            }
            return o;
        }
        #endregion
    }
    #endregion

    #endregion
}
