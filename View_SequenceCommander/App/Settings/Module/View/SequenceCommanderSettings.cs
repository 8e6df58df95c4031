/*
 * Stores the sequence commander view's settings: the saved commands, sequences and favourite
 * command names, plus a few display options. Each value is read and written through the inherited
 * GetValue and SetValue store, with a default given per property. Both constructors run the base
 * constructor first and then SetDLLInfo, which fills in a default name and colour only where none
 * is set.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;

using SmartFrame.Basic;
using System.Reflection;

using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Modules.View.SequenceCommander.Properties;


namespace SmartFrame.App.Settings.Module.View
{
    
    [Serializable]
    public class SequenceCommanderSettings : ViewSettings
    {
        #region Categories
        /// <summary>
        /// Shared category name that groups the browsable options together in a property grid.
        /// </summary>
        public const string catConfiguration = "Configuration";
        #endregion

     
        /// <summary>
        /// Browsable(false) keeps this collection out of property grids. The getter passes GetValue
        /// a factory that builds an empty dictionary as the default value.
        /// </summary>
        [DisplayName("Commands")]
        [Description("Individual Commands managed in Commander Module")]
        [Browsable(false)]
        public ObservableDictionary<string, SMSSequenceItem> CurrentCommands
        {
            get { return GetValue<ObservableDictionary<string, SMSSequenceItem>>(new Func<ObservableDictionary<string, SMSSequenceItem>>(() => { return new ObservableDictionary<string, SMSSequenceItem>(); })); }
            set { SetValue(value); }
        }

        

        [DisplayName("Sequences")]
        [Description("Command Sequencess managed in Commander Module")]
        [Browsable(false)]
        public ObservableDictionary<string, SMSSequenceItem> CurrentSequences        
        {
            // The generic argument is inferred from the factory here, while CurrentCommands names
            // it explicitly; both give the same dictionary type.
            get { return GetValue(new Func<ObservableDictionary<string, SMSSequenceItem>>(() => { return new ObservableDictionary<string, SMSSequenceItem>(); })); }
            set { SetValue(value); }
        }

        [DisplayName("Favorites")]
        [Description("Individual Commands placed in list of favorites, due to frequency of usage")]
        [Browsable(false)]
        public ObservableList<string> CurrentFavorites { get => GetValue(new Func<ObservableList<string>>(() => { return new ObservableList<string>(); })); set => SetValue(value); }

        [Category(catConfiguration)]
        [DisplayName("Sequence Items")]
        [Description("In the list of sequence items will be possible to set individual target device and bus. This might be useful for redirecting certain items to specific devices")]
        [Browsable(true)]
        public bool ShowItemTargetLine
        {
            // Defaults to false, so the per-item target device and bus fields stay hidden until
            // this is enabled.
            get { return (GetValue(false)); }
            set { SetValue(value); }
        }

        public enum ViewType
        {
            ShowAllEditDialogs,
            ShowSequencesAndCommands,
            ShowSequencesOnly,
            ShowSequencesEdit,
            ShowCommandEdit,
            ShowCommandOnly,
        }

      

        [Category(catConfiguration)]
        [DisplayName("View configuration")]
        [Description("Select type and number of avaiable dialogs")]
        [Browsable(true)]
        public ViewType ViewConfiguration
        {
            // ShowAllEditDialogs is returned when no configuration has been stored.
            get { return (GetValue(ViewType.ShowAllEditDialogs)); }
            set { SetValue(value); }
        }

        [Category(catConfiguration)]
        [LocalizableDisplayName("ShowFullListOfCommands", typeof(SequenceCommanderSettings))]
        [LocalizableDescription("ShowFullListOfCommands", typeof(SequenceCommanderSettings))]
        [Browsable(true)]
        public bool ShowFullListOfCommands
        {
            get { return (GetValue(true)); }
            set { SetValue(value); }
        }

        public SequenceCommanderSettings() : base()
        {
            SetDLLInfo();
        }

        /// <summary>
        /// SetDLLInfo runs after the base constructor, so its checks see what the base has already
        /// put into settingsList and only fill in blanks.
        /// </summary>
        public SequenceCommanderSettings(ModuleSettings settings) : base(settings)
        {
            SetDLLInfo();
        }

        protected override void SetInterfaceInfoList()
        {
            // The base list is built first. The casts expect the "InterfaceInfoList" entry to
            // already hold a List<DataInterfaceInfo>, and this adds one input and one output
            // interface to it.
            base.SetInterfaceInfoList();
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            // The as-cast turns a non-string entry into null, so a null, non-string, empty or
            // whitespace-only name all get the default.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${SequenceCommander}";
            }
            // Color.Empty counts as unset; any colour already chosen is kept.
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.BlueViolet;
            }
            // Unlike the name and colour, the description is overwritten on every call.
            description = Resources.desc_SequenceCommander;

            SetAttributeCustom(nameof(ViewConfiguration));
            SetAttributeCustom(nameof(ShowItemTargetLine));
        }
    }
}
