/*
 * Hosts the command editor, sequence editor, sequence list and command list, and keeps three views
 * of the same data aligned: the Commands and Sequences edit-item lists, the name-keyed
 * dictionaries in the module settings, and the named commands and sequences held by Master. The
 * constructor wires the child controls to this instance; Init must then supply Master, because
 * Settings, CommandMaster and SequenceMaster are all derived from it. InitializeData rebuilds both
 * lists, with Ensure as the single place that creates or reuses an item and links it to its
 * settings entry. Property-change notifications pass first through OnPropertyChanged_Handled,
 * which consumes favorite reordering and error/warning messages itself and forwards the rest as
 * PropertyChanged events. The toolbar handlers drive register, import, export, load, save and stop
 * through Master and report their outcome on the info line.
 */
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SequenceCommander.Controls;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.Modules.View.SequenceCommander
{
    /// <summary>
    /// Interaction logic for SequenceCommanderWPF.xaml
    /// </summary>
    public partial class SequenceCommanderWPF : UserControl,
        IBaseViewCommanderWPF,
        INotifyPropertyChanged
    {
        #region Public Members

        /// <summary>
        /// Set by Init and cleared by Deinit; the toolbar handlers return early while it is null,
        /// and every settings lookup goes through it.
        /// </summary>
        public View_SequenceCommander Master;

        public bool IsTMC { get; internal set; } = true;

        /// <summary>
        /// A direct cast of Master, so it yields null while Master is null and throws if Master
        /// does not implement the connector interface.
        /// </summary>
        public ICommanderCommandConnector CommandMaster
        { get => (ICommanderCommandConnector)Master; }

        public ICommanderSequenciesConnector SequenceMaster
        { get => (ICommanderSequenciesConnector)Master; }

        /// <summary>
        /// Command items, appended by Ensure; names are unique across this list and Sequences
        /// because Ensure refuses a name already used by the other kind.
        /// </summary>
        [NonSerialized]
        public ObservableList<SequenceCommanderEditItem> Commands = new ObservableList<SequenceCommanderEditItem>();
        /// <summary>
        /// Sequence items; the order of this list is what UpdateSequenceSortingInSettings writes
        /// back into the settings.
        /// </summary>
        [NonSerialized]
        public ObservableList<SequenceCommanderEditItem> Sequences = new ObservableList<SequenceCommanderEditItem>();

        #endregion

        #region PublicProperties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null when Master is null, is not a SmartFrameModule, or carries settings of another
        /// type; UpdateView falls back to a default layout in that case.
        /// </summary>
        internal SequenceCommanderSettings Settings
        { get => (Master as SmartFrameModule)?.Settings as SequenceCommanderSettings; }

        /// <summary>
        /// When Settings is null a new empty list is returned on each access, so any reordering
        /// applied to it is discarded.
        /// </summary>
        internal ObservableList<string> Favorites
        { get => Settings?.CurrentFavorites ?? new ObservableList<string>(); }

        bool inSendCommand = false;
        /// <summary>
        /// Writing false marks a send as running: both visibility properties are re-announced and
        /// all four child controls are disabled until true is written again.
        /// </summary>
        public bool IsNotInSendCommand
        {
            get => !inSendCommand;
            set
            {
                inSendCommand = !value;
                NotifyPropertyChanged("BreakVisibility");
                NotifyPropertyChanged("CommandVisibility");
                cmdEditor.IsEnabled = !inSendCommand;
                cmdEditor.InvalidateVisual();
                seqEditor.IsEnabled = !inSendCommand;
                seqEditor.InvalidateVisual();
                seqList.IsEnabled = !inSendCommand;
                seqList.InvalidateVisual();
                cmdList.IsEnabled = !inSendCommand;
                cmdList.InvalidateVisual();
            }
        }

        /// <summary>
        /// The empty setter ignores any assigned value; the visibility follows inSendCommand alone,
        /// showing the break control only while a send runs.
        /// </summary>
        public Visibility BreakVisibility
        {
            get => inSendCommand ? Visibility.Visible : Visibility.Collapsed;
            set { }
        }
        /// <summary>
        /// Mirror of BreakVisibility: the command controls are visible only while no send is
        /// running.
        /// </summary>
        public Visibility CommandVisibility
        {
            get => inSendCommand ? Visibility.Collapsed : Visibility.Visible;
            set { }
        }
        #endregion

        /// <summary>
        /// DataContext is set to this control so the XAML bindings resolve against its properties;
        /// the children receive this instance before Master exists, which arrives later through
        /// Init.
        /// </summary>
        public SequenceCommanderWPF()
        {
            InitializeComponent();
            DataContext = this;

            cmdEditor.Init(this);
            seqEditor.Init(this);
            seqList.Init(this);
            cmdList.Init(this);
        }

        /// <summary>
        /// Master must be assigned before UpdateView, because UpdateView reads the layout choice
        /// from Settings, which is reached through Master.
        /// </summary>
        public void Init(View_SequenceCommander Master)
        {
            this.Master = Master;
            UpdateView();
            ResetInfo();
        }

        /// <summary>
        /// The children are released before Master is cleared, so any use they make of this control
        /// during their own Deinit still finds Master.
        /// </summary>
        public void Deinit()
        {
            cmdEditor.Deinit();
            seqEditor.Deinit();
            seqList.Deinit();
            cmdList.Deinit();

            Master = null;
        }

        #region Call Methods

        /// <summary>
        /// Refreshes one command item from Master; when the name belongs to a sequence item Ensure
        /// returns null and only the list-changed notice is raised.
        /// </summary>
        internal void UpdateCommand(string name)
        {
            SMSCommand.SMSCommand cmd = Master.getNamedCommand(name);
            if (null != cmd)
            {
                SequenceCommanderEditItem iStore = Ensure(cmd);
                if (null != iStore) iStore.Command = cmd;
                NotifyPropertyChanged(this, "CommandListChanged");
            }
        }

        /// <summary>
        /// IsDirty is cleared again after the new sequence is assigned, so a refreshed sequence
        /// counts as saved.
        /// </summary>
        internal void UpdateSequence(string name)
        {
            SMSCommandSequence seq = Master.getNamedSequence(name);
            if (null != seq)
            {
                SequenceCommanderEditItem iStore = Ensure(seq);
                if (null != iStore) { iStore.Sequence = seq; iStore.IsDirty = false; }
                NotifyPropertyChanged(this, "SequenceListChanged");
            }
        }

        /// <summary>
        /// Rebuilds both lists in two phases each: first every name in the settings dictionary, in
        /// its order, then names Master knows but the settings lack. For settings {A,B} and Master
        /// {B,C}: A gets a new placeholder, B is fetched from Master, C is recovered and Ensure
        /// adds it to the settings, giving A, B, C. The first item created is passed as the sender
        /// of the list-changed notice.
        /// </summary>
        internal void InitializeData()
        {
            // The current cursor is kept so the finally block restores it even when loading
            // throws.
            var cursor = Master.Window.Cursor;
            try
            {
                Master.Window.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                // Init commands
                var existingCommands = new List<string>();
                var orgList = Master.getCommandList();
                if (null != orgList) existingCommands.AddRange(orgList);
                SequenceCommanderEditItem iFirst = null;
                // If Settings is null this throws, and the catch below swallows it, leaving the
                // lists as they were.
                foreach (string key in Settings.CurrentCommands.Keys)
                {
                    // Master is asked only for names it listed, so a settings-only name yields
                    // null here and becomes a placeholder.
                    SMSCommand.SMSCommand cmd = existingCommands.Contains(key) ? Master.getNamedCommand(key) : null;
                    // Removing the handled name leaves existingCommands holding only Master's
                    // names that the settings lack, which the recovery loop below adds.
                    existingCommands.Remove(key);
                    if (null == cmd) cmd = getNewCommand(key, null);

                    SequenceCommanderEditItem iStore = Ensure(cmd);
                    if (null != iStore) iStore.Command = cmd;
                    if (null == iFirst) iFirst = iStore;
                }
                // Recover deleted concepts
                foreach (string key in existingCommands)
                {
                    SMSCommand.SMSCommand cmd = Master.getNamedCommand(key);
                    SequenceCommanderEditItem iStore = Ensure(cmd);
                    if (null != iStore) iStore.Command = cmd;
                    if (null == iFirst) iFirst = iStore;
                }
                // iFirst is still null when neither source supplied a usable command.
                NotifyPropertyChanged(iFirst, "CommandListChanged");

                // Init sequences
                iFirst = null;
                // Same two-phase reconciliation as for commands, using the sequence dictionary and
                // Master's sequence list.
                List<string> existingSequences = new List<string>();
                orgList = Master.getSequenceList();
                if (null != orgList) existingSequences.AddRange(orgList);

                foreach (string key in Settings.CurrentSequences.Keys)
                {
                    SMSCommandSequence seq = existingSequences.Contains(key) ? Master.getNamedSequence(key) : null;
                    existingSequences.Remove(key);
                    if (null == seq) seq = getNewSequence(key);

                    SequenceCommanderEditItem iStore = Ensure(seq);
                    if (null != iStore) iStore.Sequence = seq;
                    if (null == iFirst) iFirst = iStore;
                }
                // Recover deleted concepts
                foreach (string key in existingSequences)
                {
                    SMSCommandSequence seq = Master.getNamedSequence(key);
                    SequenceCommanderEditItem iStore = Ensure(seq);
                    if (null != iStore) iStore.Sequence = seq;
                    if (null == iFirst) iFirst = iStore;
                }
                NotifyPropertyChanged(iFirst, "SequenceListChanged");
            }
            // important keep it, transition from hosted plugin or load from file causes
            catch (Exception) { }
            finally
            {
                Master.Window.Cursor = cursor;
            }
        }

        /// <summary>
        /// Not intercepted by OnPropertyChanged_Handled, so it always reaches the PropertyChanged
        /// listeners with this control as sender.
        /// </summary>
        internal void ResetStatus()
        {
            NotifyPropertyChanged("ResetResult");
        }

        #endregion

        #region commander-implementation

        /// <summary>
        /// With a template, returns a copy of it renamed to name; without one, returns a blank
        /// command with CmdType -1 and the literal "$CAN" and "$SENSORID" strings as its CAN and
        /// device fields.
        /// </summary>
        public SMSCommand.SMSCommand getNewCommand(string name, SMSCommand.SMSCommand cmd=null)
        {
            SMSCommand.SMSCommand result = null;
            if (null != cmd)
            {
                result = new SMSCommand.SMSCommand(cmd);
            }
            if (null != result)
            {
                result.CommandName = name;
                return result;
            }
            return new SMSCommand.SMSCommand
            {
                CommandName = name,
                CmdType = -1,
                CANNumber = "$CAN",
                DeviceNumber = "$SENSORID"
            };
        }

        /// <summary>
        /// New sequences start read-only, with the same "$CAN"/"$SENSORID" literals as their
        /// target.
        /// </summary>
        internal SMSCommandSequence getNewSequence(string name)
        {

            return new SMSCommandSequence
            {
                SequenceName = name,
                Target = new SMSCommandTarget("$CAN", "$SENSORID"),
                RWMode = new SMSRWModeForCommander(false, ReadWriteModes.ReadOnly)
            };
        }

        /// <summary>
        /// Searches Commands before Sequences. An exact match is case-sensitive; with exact false,
        /// a case-insensitive prefix match also counts, and within one list the first item matching
        /// either way wins. Searching "AB" with exact false in a list holding "ABC" and then "AB"
        /// returns "ABC".
        /// </summary>
        public SequenceCommanderEditItem findItem(string name, bool exact)
        {
            // Null, empty or whitespace names never match, so callers receive null for them.
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (var item in Commands)
            {
                if (item.ValidCommand)
                {
                    if (name.Equals(item.Command.CommandName))
                        return item;
                    if (!exact && !string.IsNullOrEmpty(item.Command.CommandName) && item.Command.CommandName.StartsWith(name, true, CultureInfo.InvariantCulture))
                        return item;
                }
            }
            foreach (var item in Sequences)
            {
                if (item.ValidSequence)
                {
                    if (name.Equals(item.Sequence.SequenceName))
                        return item;
                    if (!exact && !string.IsNullOrEmpty(item.Sequence.SequenceName) && item.Sequence.SequenceName.StartsWith(name, true, CultureInfo.InvariantCulture))
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches command names by case-insensitive substring and returns the match at position
        /// skipCount. With skipCount 2, index rises from 0 to 1 and then to 2 on the first two
        /// matches, and the third match is returned.
        /// </summary>
        public SequenceCommanderEditItem findCommand(string name, int skipCount = 0)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            var index = 0;
            foreach (var item in Commands)
            {
                if (item.ValidCommand)    //ignore sequences
                {
                    if (name.Equals(item.Command.CommandName) ||
                        !string.IsNullOrEmpty(item.Command.CommandName) && 0 <= item.Command.CommandName.IndexOf(name, 0, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (skipCount <= index) return item; else index++;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only Sequences and returns the first exact or case-insensitive prefix match,
        /// without a way to skip ahead as findCommand has.
        /// </summary>
        public SequenceCommanderEditItem findSequence(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (var item in Sequences)
            {
                if (item.ValidSequence)    //ignore commands
                {
                    if (name.Equals(item.Sequence.SequenceName))
                        return item;
                    if (!string.IsNullOrEmpty(item.Sequence.SequenceName) && item.Sequence.SequenceName.StartsWith(name, true, CultureInfo.InvariantCulture))
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the edit item for cmd, creating and appending one if its name is new, or null
        /// when the name already belongs to a sequence item. An existing item keeps its previous
        /// Command; callers assign the new one afterwards. The item's Item is then tied to the
        /// settings entry of the same name, and IsDirty is cleared.
        /// </summary>
        public SequenceCommanderEditItem Ensure(SMSCommand.SMSCommand cmd)
        {
            if (cmd == null)
                return null;

            var result = findItem(cmd.CommandName, true);
            if (result == null)
            {
                result = new SequenceCommanderEditItem();
                result.Command = cmd;
                Commands.Add(result);
            }
            else
            {
                // A name used by a sequence is rejected, which keeps names unique across both
                // lists.
                if (result.ValidSequence)
                    return null;
            }
            // same referenc in set in update view and show command list directly
            if (Settings.CurrentCommands.ContainsKey(cmd.CommandName))
            {
                // The item and the settings dictionary share the same object, so edits through the
                // item reach the settings directly.
                result.Item = Settings.CurrentCommands[cmd.CommandName];
            }
            else
            {
                // init sequence Item etc, used if is imported from file 
                // or otherwise does not belong to currently known sequences/commands
                if (null == result.Item)
                    result.Item = new SMSSequenceItem(cmd);

                // Registers the item's object in the settings, so every item passing through
                // Ensure has a non-null Item, which SaveAll relies on.
                Settings.CurrentCommands[cmd.CommandName] = result.Item;
            }

            result.IsDirty = false;

            return result;
        }

        /// <summary>
        /// Sequence counterpart of Ensure(cmd): returns null when the name belongs to a command
        /// item, and otherwise links the item to CurrentSequences in the same way.
        /// </summary>
        public SequenceCommanderEditItem Ensure(SMSCommandSequence seq)
        {
            if (seq == null)
                return null;

            var result = findItem(seq.SequenceName, true);
            if (result == null)
            {
                result = new SequenceCommanderEditItem();
                result.Sequence = seq;
                Sequences.Add(result);
            }
            else
            {
                if (result.ValidCommand)
                    return null;
            }

            // same referenc in set in update view and show command list directly
            if (Settings.CurrentSequences.ContainsKey(seq.SequenceName))
            {
                result.Item = Settings.CurrentSequences[seq.SequenceName];
            }
            else
            {
                // init sequence Item etc, used if is imported from file 
                // or otherwise does not belong to currently known sequences/commands
                if (null == result.Item)
                    result.Item = new SMSSequenceItem(seq);

                Settings.CurrentSequences[seq.SequenceName] = result.Item;
            }
            result.IsDirty = false;

            return result;
        }

        /// <summary>
        /// Rejects a name already used by either kind with a warning, builds the command from the
        /// template or as a blank one, and registers it with Master with the flag true; returns
        /// null on either failure.
        /// </summary>
        public SequenceCommanderEditItem CreateNewCommand(string newName, SMSCommand.SMSCommand cmd)
        {
            var existingItem = findItem(newName, true);
            if (null != existingItem)
            {
                Warning(string.Format(
                    Properties.Resources.errNameAlreadyDefined,
                    newName,
                    String.Format("{0}/{1}", Properties.Resources.strCommand, Properties.Resources.strSequence)));
                return null;
            }
            // Ensure can still return null here, for example when the settings are unavailable.
            var item = Ensure(getNewCommand(newName, cmd));
            if (null == item)
            {
                ErrorInfo(string.Format(
                    Properties.Resources.errCannotCreate,
                    newName,
                    Properties.Resources.strCommand));
                return null;
            }
            CommandMaster.updateNamedCommand(item.Command, true);
            return item;
        }

        /// <summary>
        /// Same checks as CreateNewCommand; the sequence reaches Master only when Ensure succeeded,
        /// and the returned item is null otherwise.
        /// </summary>
        public SequenceCommanderEditItem CreateNewSequence(string newName)
        {
            var existingItem = findItem(newName, true);
            if (null != existingItem)
            {
                Warning(string.Format(
                    Properties.Resources.errNameAlreadyDefined,
                    newName,
                    String.Format("{0}/{1}", Properties.Resources.strCommand, Properties.Resources.strSequence)));
                return null;
            }
            var item = Ensure(getNewSequence(newName));
            if (null == item)
                ErrorInfo(string.Format(
                    Properties.Resources.errCannotCreate,
                    newName,
                    Properties.Resources.strSequence));
            else Master.updateNamedSequence(item.Sequence, true);
            return item;
        }

        public int commandsCount()
        {
            return Commands.Count;
        }

        /// <summary>
        /// Drops the name from both settings dictionaries and both lists without touching Master,
        /// and reports true in every case.
        /// </summary>
        public bool Purge(string name)
        {
            if (Settings.CurrentCommands.ContainsKey(name))
                Settings.CurrentCommands.Remove(name);
            if (Settings.CurrentSequences.ContainsKey(name))
                Settings.CurrentSequences.Remove(name);

            var item = findItem(name, true);
            Commands.Remove(item);
            Sequences.Remove(item);
            return true;
        }

        /// <summary>
        /// Rebuilds CurrentSequences from scratch in the order of the Sequences list, keyed by each
        /// item's CommandName; items without an Item are left out.
        /// </summary>
        public void UpdateSequenceSortingInSettings()
        {
            Settings.CurrentSequences.Clear();
            foreach (var iStore in Sequences)
            {
                if (null != iStore.Item)
                {
                    Settings.CurrentSequences.Add(iStore.Item.CommandName, iStore.Item);
                }
            }
        }
        #endregion

        #region ToolBar events

        /// <summary>
        /// Lets the user pick a folder and registers its interfaces; on success, lists each
        /// *.interface file directly in that folder whose format major version lies within the
        /// supported range, one per line as "file - name Tid Vmajor.minor.patch".
        /// </summary>
        private void Register_Click(object sender, RoutedEventArgs e)
        {
            if (null == Master) return;
            ResetInfo();

            Ookii.Dialogs.Wpf.VistaFolderBrowserDialog dialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            dialog.Description = Properties.Resources.RegisterDirectoryCaption;
            dialog.UseDescriptionForTitle = true;
            bool? result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                var path = dialog.SelectedPath;
                if (InterfaceCommander.Instance.RegisterInterfaces(path))
                {
                    var formattedList = String.Empty;
                    foreach (var file in System.IO.Directory.GetFiles(path, "*.interface", System.IO.SearchOption.TopDirectoryOnly))
                    {
                        var res = SMSInterfaceUtils.InterfaceParse((Dictionary<string, object>)SMSInterfaceUtils.GetDefinitions(file));
                        // Only the major part of the format version is compared, so any minor
                        // version within a supported major is listed.
                        if (null != res &&
                            res.FormatVersion.Major >= VersionUtil.MajorVersion(SMSInterfaceUtils.InterfaceDefinition.MinSupportedFormatVersion) &&
                            res.FormatVersion.Major <= VersionUtil.MajorVersion(SMSInterfaceUtils.InterfaceDefinition.MaxSupportedFormatVersion))
                        {
                            formattedList += System.Environment.NewLine +
                                String.Format(
                                    "{0} - {1} T{2} V{3}.{4}.{5}",
                                    System.IO.Path.GetFileName(file),
                                    res.Name, ((int)res.ID).ToString(), res.Version.Major, res.Version.Minor, res.Version.Patch);
                        }
                    }
                    Warning(string.Format("{0} - {1}{2}",
                        Properties.Resources.infSendingSucceeded, Properties.Resources.btnRegister, formattedList));
                }
                else ErrorInfo(string.Format("{1}({2}) {0}", Basic.Properties.Resources.str_failed,
                    Properties.Resources.btnRegister, path));
            }
            else Warning(string.Format("{1} {0}", Basic.Properties.Resources.str_cancelled,
                Properties.Resources.btnRegister));
        }

        /// <summary>
        /// A successful import is followed by a full reload through Load_Click; the editors are
        /// told to re-pick their item whether or not anything was imported.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (null == Master) return;
            ResetInfo();

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Filter = DataPro_Commander.paramAndSCFFilter;
            var result = ofd.ShowDialog();
            if (result.HasValue && result.Value)
            {
                if (Master.importFromFile(FileUtil.GetExistingFileName(ofd.FileName, App.Manager.SettingsManager.Instance.LoadDesktopFilePath)))
                {
                    Load_Click(sender, e);
                }
            }
            //refresh Item view
            NotifyPropertyChanged(cmdEditor.Instance, "PickCommand");
            NotifyPropertyChanged(seqEditor.Instance, "PickSequence");
        }

        /// <summary>
        /// Saves first, then collects the names of all commands followed by all sequences; with
        /// nothing to export no dialog is shown. SaveAll returns nothing, so the export continues
        /// even when saving stopped at a validation error.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // we can not get more specific than this, since editor errors 
            // could be discarded when switching between editor tabs
            Save_Click(sender, e);

            var save = new List<string>();
            foreach (var iStore in Commands)
            {
                if (null != iStore.Command)
                    save.Add(iStore.Command.CommandName);
            }
            foreach (var iStore in Sequences)
            {
                if (null != iStore.Sequence)
                    save.Add(iStore.Sequence.SequenceName);
            }
            if (save.Count == 0) return;

            var Dialog = new Microsoft.Win32.SaveFileDialog();
            Dialog.Filter = DataPro_Commander.scfFilter;
            Dialog.DefaultExt = ".scf";

            var result = Dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                Master.exportCommandsToFile(Dialog.FileName, save);
            }
        }

        /// <summary>
        /// Reloading replaces nothing in Master; it only rebuilds the lists from the settings and
        /// Master.
        /// </summary>
        private void Load_Click(object sender, RoutedEventArgs e)
        {
            if (null == Master) return;
            ResetInfo();

            InitializeData();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveAll();
        }

        /// <summary>
        /// Works in two passes so nothing is written unless every editable command validates: the
        /// first pass checks each non-read-only command's value against its format and stops at the
        /// first error; the second pass writes every command, read-only ones included, and every
        /// sequence to Master, clearing IsDirty on each.
        /// </summary>
        private void SaveAll()
        {
            if (null == Master) return;

            int readOnlyValues = 0;
            foreach (var iStore in Commands)
            {
                if (null != iStore.Command)
                {
                    // edit names checks for duplicates of new command in both commands AND sequences 
                    // therefore duplicates names can also be xported in a file from cfg loaded
                    if (iStore.Command.ParReadWrite == ReadWriteModes.ReadOnly)
                    {
                        ++readOnlyValues;
                        // just skip so that other commands can be stored ...
                        // ... not skipping would cause fail to store all commands
                        continue;
                    }

                    // Format is cast to the interface data-type enum, so the stored number must
                    // correspond to one of its values for the check to apply.
                    var error = StringValidationUtils.GetError(iStore.Command.ParValue, (SMSInterfaceUtils.UATDataTypes)iStore.Command.Format);
                    if (!String.IsNullOrWhiteSpace(error))
                    {
                        Warning(string.Format(Properties.Resources.err_CannotSaveAll,
                            iStore.Command.CommandName, error));
                        return;
                    }
                }
            }
            if (0 < readOnlyValues)
                Warning(string.Format(Properties.Resources.err_CannotSaveAll,
                    "", string.Format("{0} ReadOnly values skipped", readOnlyValues)));

            ResetInfo();
            foreach (var iStore in Commands)
            {
                if (null != iStore.Command)
                {
                    Master.updateNamedCommand(iStore.Command, false);
                    // Item is non-null for items created by Ensure, which keeps the settings copy
                    // of the value equal to what was written.
                    iStore.Item.Value.ParValue = iStore.Command.ParValue;   //Fix that the ParValue in the Item are the same as real value
                    iStore.IsDirty = false;
                }
            }
            foreach (var iStore in Sequences)
            {
                if (null != iStore.Sequence)
                {
                    Master.updateNamedSequence(iStore.Sequence, false);
                    iStore.IsDirty = false;
                }
            }

            NotifyPropertyChanged(cmdEditor.Instance, "CommandListChanged");
            NotifyPropertyChanged(seqEditor.Instance, "SequenceListChanged");
        }

        /// <summary>
        /// The warning is shown only when Master reports that a running batch was broken off.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            if (null == Master) return;
            ResetInfo();

            if (Master.breakBatch())
                Warning(Properties.Resources.wrnExecutionCancelled);
        }



        #endregion ToolBar events

        #region Sequence Editor events

        /// <summary>
        /// Drops onto the sequence list are handled by the sequence editor, so this only forwards
        /// them.
        /// </summary>
        internal void ProcessDrop(object sender,
            ProcessDropEventArgs<SMSCommandListItem,
            ListViewItem, IndexableItemListView, int> e)
        {
            seqEditor.ProcessDrop(sender, e);
        }

        #endregion Sequence Editor events


        #region INotifyPropertyChanged Members

        /// <summary>
        /// NotifyPropertyChanged subscribes to all stuff starting with OnPropertyChanged()...
        /// ... by checking any existing handlers
        /// </summary>
        /// <param name="info"></param>
        public void NotifyPropertyChanged(object sender, string info)
        {
            if (!OnPropertyChanged_Handled(sender, info))
                PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(info));
        }
        /// <summary>
        /// Raises with this control as sender after the same interception as the two-argument form.
        /// </summary>
        internal void NotifyPropertyChanged(string info)
        {
            if (!OnPropertyChanged_Handled(null, info))
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Always returns false, so this overload never consumes a notification.
        /// </summary>
        private bool OnPropertyChanged_Handled(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            return false;
        }
        /// <summary>
        /// The sender carries the payload and true means the notification was consumed and is not
        /// raised. Error and warning texts are taken from a string, the first element of a
        /// List&lt;object&gt;, or Item2 of the two tuple shapes, and shown through the Dispatcher
        /// so the info line is touched on the UI thread. Settings and ViewConfiguration re-layout
        /// the view and are still raised; CommanderResult is raised only for its expected tuple;
        /// all favorite operations are consumed.
        /// </summary>
        private bool OnPropertyChanged_Handled(object sender, string info)
        {
            string InfoText;
            if (string.IsNullOrEmpty(info))
                return false;
            var cmd = sender as SMSCommand.SMSCommand;
            switch (info)
            {
                case "SendQueryError":
                case "SendQueryWarning":
                    InfoText = sender as string;
                    if ((null == InfoText) && (sender is List<object>))
                    {
                        var list = sender as List<object>;
                        if (0 < list.Count) InfoText = list[0] as string;
                    }
                    if (null == InfoText && sender is Tuple<bool, object>)
                        InfoText = (sender as Tuple<bool, object>).Item2 as string;
                    if (null == InfoText && sender is Tuple<bool, string, object>)
                        InfoText = (sender as Tuple<bool, string, object>).Item2;
                    switch (info)
                    {
                        case "SendQueryError":
                            this.Dispatcher.Invoke(() => ErrorInfo(InfoText));
                            return true;
                        case "SendQueryWarning":
                            this.Dispatcher.Invoke(() => Warning(InfoText));
                            return true;
                        default:
                            break;
                    }
                    break;
                case "Settings":
                    UpdateView();
                    break;
                case "ViewConfiguration":
                    UpdateView();
                    break;
                case "CommanderResult":
                    if (sender is Tuple<SMSCommandSequenceOp, object, Tuple<bool, object>>)
                        break;
                    return true;
                case "FavoriteAdd":
                    // Adds a favorite only if absent, so duplicate adds leave the list unchanged
                    // and raise nothing.
                    if ((null != cmd) && (false == Settings.CurrentFavorites.Contains(cmd.CommandName)))
                    {
                        Settings.CurrentFavorites.Add(cmd.CommandName);
                        NotifyPropertyChanged("FavoritesChanged");
                    }
                    return true;
                case "FavoriteRemove":
                    if ((null != cmd) && Settings.CurrentFavorites.Remove(cmd.CommandName))
                    {
                        NotifyPropertyChanged("FavoritesChanged");
                    }
                    return true;
                // Takes the selected indices in ascending order and moves each one up by one slot;
                // a selection starting at 0 drops that first index, since it cannot rise. For
                // [0,2,3] the moves are 2 to 1 then 3 to 2, and because they run in ascending
                // order each move leaves the later indices valid.
                case "FavoriteUp":
                    {
                        if (!(sender is List<int>)) return true;
                        var list = sender as List<int>;
                        if (!list.Any() ||
                            (1 == list.Count && 0 == list[0])) return true;
                        var i = 0 != list[0] ? 0 : 1;
                        var count = list.Count - i;
                        var from = new int[count];
                        var to = new int[count];
                        for (int j = i, k = 0; k < count; j++, k++)
                        {
                            from[k] = list[j];
                            to[k] = from[k] - 1;
                        }
                        MoveFavoriteItem(from, to);
                    }
                    return true;
                // Moves the selection down by one, starting from its last index so earlier moves
                // do not shift later ones; a last index beyond the list is dropped. With five
                // favorites and [1,2], count is 1, so from is [2,1] and to is [3,2].
                case "FavoriteDown":
                    {
                        if (!(sender is List<int>)) return true;
                        var list = sender as List<int>;
                        if (!list.Any() ||
                            (1 == list.Count && (Favorites.Count <= list[0]))) return true;
                        // double selected or empty, last item
                        var count = Favorites.Count <= list.Last() ? list.Count - 2 : list.Count - 1;
                        var from = new int[1 + count];
                        var to = new int[1 + count];
                        for (int j = count, k = 0; k <= count; j--, k++)
                        {
                            from[k] = list[j];
                            to[k] = from[k] + 1;
                        }
                        MoveFavoriteItem(from, to);
                    }
                    return true;
                // Moves the selected items to the top while keeping their order. For a b c d e and
                // [2,4], moving 2 to 0 gives c a b d e, then 4 to 1 gives c e a b d.
                case "FavoriteTop":
                    {
                        if (!(sender is List<int>)) return true;
                        var list = sender as List<int>;
                        if (!list.Any() ||
                            (1 == list.Count && 0 == list[0])) return true;
                        var i = 0 != list[0] ? 0 : 1;
                        var count = list.Count - i;
                        var from = new int[count];
                        var to = new int[count];
                        for (int j = i, k = 0; k < count; j++, k++)
                        {
                            from[k] = list[j];
                            to[k] = k;
                        }
                        MoveFavoriteItem(from, to);
                    }
                    return true;
                // Moves the selected items to the bottom, filling from the last slot backwards.
                // With a b c d e and [1,3], from is [3,1] and to is [4,3]: a b c e d, then a c e b
                // d, so b and d end last in their original order.
                case "FavoriteBottom":
                    {
                        if (!(sender is List<int>)) return true;
                        var list = sender as List<int>;
                        if (!list.Any() ||
                            (1 == list.Count && (Favorites.Count <= list[0]))) return true;
                        // double selected or empty, last item
                        var count = Favorites.Count <= list[list.Count - 1] ? list.Count - 2 : list.Count - 1;
                        var from = new int[1 + count];
                        var to = new int[1 + count];
                        for (int j = count, k = 0; k <= count; j--, k++)
                        {
                            from[k] = list[j];
                            to[k] = Favorites.Count - 1 - k;
                        }
                        MoveFavoriteItem(from, to);
                    }
                    return true;
                // Moves the selection so that its first index lands on Item2; d is the old first
                // index minus the target. For a negative d the items are moved from the last one
                // backwards, each by minus d but clamped so it fits below the items already
                // placed: with a b c d e, [1,2] and target 3, d is -2, giving 2 to 4 then 1 to 3,
                // which yields a d e b c. For a positive d each index moves up by d in ascending
                // order.
                case "FavoriteMove":
                    {
                        if (!(sender is Tuple<List<int>, int>)) return true;
                        var list = (sender as Tuple<List<int>, int>).Item1;
                        if (!list.Any()) return true;
                        var first = (sender as Tuple<List<int>, int>).Item2;
                        var d = list[0] - first;
                        if (0 == d) return true;
                        var count = list.Count;
                        var from = new int[count];
                        var to = new int[count];

                        if (0 > d) // down, from first onwards, include the last one (reverse!!)
                        {
                            for (int j = count - 1, k = 0; k < count; j--, k++)
                            {
                                from[k] = list[j];
                                to[k] = from[k] - d <= Favorites.Count - 1 - k ? from[k] - d : Favorites.Count - 1 - k;
                            }
                            MoveFavoriteItem(from, to);
                        }
                        else // up, from first onwards, include the last one (not reverse)
                        {
                            // only fool proofing, but temporal or sloppy indexes would cause strange move
                            for (int j = 0; j < count; j++) to[j] = list[j] - d;
                            MoveFavoriteItem(list.ToArray(), to);
                        }
                    }
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Without settings the full layout is used. Only ShowSequencesEdit sets rowSpan to 3, so
        /// the command list then spans three rows and the vertical splitter 4 - 3 = 1 column; in
        /// the other layouts they span 1 row and 3 columns.
        /// </summary>
        private void UpdateView()
        {
            var viewConfig = Settings != null ? Settings.ViewConfiguration : SequenceCommanderSettings.ViewType.ShowAllEditDialogs;
            int rowSpan = 1;

            switch (viewConfig)
            {
                default:
                case SequenceCommanderSettings.ViewType.ShowAllEditDialogs:
                    VerticalSplitter.Visibility = Visibility.Visible;
                    HorizontalSplitter.Visibility = Visibility.Visible;
                    seqList.Visibility = Visibility.Visible;
                    cmdEditor.Visibility = Visibility.Visible;
                    seqEditor.Visibility = Visibility.Visible;
                    cmdList.Visibility = Visibility.Visible;
                    break;
                case SequenceCommanderSettings.ViewType.ShowSequencesAndCommands:
                    VerticalSplitter.Visibility = Visibility.Collapsed;
                    HorizontalSplitter.Visibility = Visibility.Visible;
                    seqList.Visibility = Visibility.Visible;
                    cmdEditor.Visibility = Visibility.Collapsed;
                    seqEditor.Visibility = Visibility.Collapsed;
                    cmdList.Visibility = Visibility.Visible;
                    break;
                case SequenceCommanderSettings.ViewType.ShowSequencesOnly:
                    VerticalSplitter.Visibility = Visibility.Collapsed;
                    HorizontalSplitter.Visibility = Visibility.Collapsed;
                    seqList.Visibility = Visibility.Visible;
                    cmdEditor.Visibility = Visibility.Collapsed;
                    seqEditor.Visibility = Visibility.Collapsed;
                    cmdList.Visibility = Visibility.Collapsed;
                    break;
                case SequenceCommanderSettings.ViewType.ShowSequencesEdit:
                    VerticalSplitter.Visibility = Visibility.Visible;
                    HorizontalSplitter.Visibility = Visibility.Visible;
                    seqList.Visibility = Visibility.Visible;
                    cmdEditor.Visibility = Visibility.Collapsed;
                    seqEditor.Visibility = Visibility.Visible;
                    cmdList.Visibility = Visibility.Visible;
                    rowSpan = 3;
                    break;
                case SequenceCommanderSettings.ViewType.ShowCommandEdit:
                    VerticalSplitter.Visibility = Visibility.Visible;
                    HorizontalSplitter.Visibility = Visibility.Collapsed;
                    seqList.Visibility = Visibility.Collapsed;
                    cmdEditor.Visibility = Visibility.Visible;
                    seqEditor.Visibility = Visibility.Collapsed;
                    cmdList.Visibility = Visibility.Visible;
                    break;
                case SequenceCommanderSettings.ViewType.ShowCommandOnly:
                    VerticalSplitter.Visibility = Visibility.Collapsed;
                    HorizontalSplitter.Visibility = Visibility.Collapsed;
                    seqList.Visibility = Visibility.Collapsed;
                    cmdEditor.Visibility = Visibility.Collapsed;
                    seqEditor.Visibility = Visibility.Collapsed;
                    cmdList.Visibility = Visibility.Visible;
                    break;
            }

            Grid.SetRowSpan(cmdList, rowSpan);
            Grid.SetColumnSpan(VerticalSplitter, 4 - rowSpan);
            // The add buttons follow their editors, so new items can be created only where the
            // matching editor is visible; changeToolTips relies on this.
            cmdList.AddBtn.Visibility = cmdEditor.Visibility;
            seqList.AddBtn.Visibility = seqEditor.Visibility;
            changeToolTips();
            adjustViewSize();
            InvalidateVisual();
        }

        private void changeToolTips()
        {
            if (cmdList.AddBtn.Visibility != Visibility.Visible)
                cmdList.NewCmdName.ToolTip = Properties.Resources.txtCommandNameSearchOnlyTTip;
            else
                cmdList.NewCmdName.ToolTip = Properties.Resources.txtCommandNameTTip;
            if (seqList.AddBtn.Visibility != Visibility.Visible)
                seqList.NewCmdName.ToolTip = Properties.Resources.txtSequenceNameSearchOnlyTTip;
            else
                seqList.NewCmdName.ToolTip = Properties.Resources.txtSequenceNameTTip;
        }


        /// <summary>
        /// When neither the sequence editor nor the sequence list is visible, the right column
        /// takes the remaining width and the left sizes to its content; otherwise the left column
        /// stretches.
        /// </summary>
        private void adjustViewSize()
        {
            if (seqEditor.Visibility == Visibility.Collapsed
                && seqList.Visibility == Visibility.Collapsed)
            {
                colRight.Width = new GridLength(1, GridUnitType.Star);
                colLeft.Width = GridLength.Auto;
            }
            else
            {
                colRight.Width = GridLength.Auto;
                colLeft.Width = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Replace only updates list view, add/remove updates list view and list manager
        /// </summary>
        /// <param name="fromIdx"></param>
        /// <param name="toIdx"></param>
        private void MoveFavoriteItem(int[] fromIdx, int[] toIdx)
        {
            for (int i = 0; i < fromIdx.Length; i++)
                Favorites.Move(fromIdx[i], toIdx[i]);
            NotifyPropertyChanged("FavoritesChanged");
        }

        #endregion INotifyPropertyChanged Members

        #region ViewController

        /// <summary>
        /// The notice is raised only when the sender really is a ToggleButton; a null param is
        /// still handed to the utility call first.
        /// </summary>
        public void ToggleButton_Click(object sender)
        {
            var param = sender as System.Windows.Controls.Primitives.ToggleButton;
            SequenceCommanderUtils.ToggleButtonClick(param);
            if (null != param) NotifyPropertyChanged(param, "ToggleStateChanged");
        }

        /// <summary>
        /// The width left over beside the command editor.
        /// </summary>
        internal double RestWidth
        {
            get => ActualWidth - cmdEditor.ActualWidth;
        }

        #endregion ViewController

        #region InfoLine

        /// <summary>
        /// Clears and hides the info line.
        /// </summary>
        public void ResetInfo()
        { Warning(null); }
        /// <summary>
        /// Blank text hides the line with Hidden, which keeps its layout space, and any text is
        /// shown in the system text color.
        /// </summary>
        public void Warning(string info)
        {
            var empty = string.IsNullOrWhiteSpace(info);
            if (empty) info = string.Empty;
            InfoLine.Visibility = empty ? Visibility.Hidden : Visibility.Visible;
            InfoLine.Foreground = SystemColors.ControlTextBrush;
            InfoLine.Text = info;
        }
        /// <summary>
        /// A blank error falls back to Warning(null), hiding the line instead of showing an empty
        /// red one.
        /// </summary>
        public void ErrorInfo(string info)
        {
            if (string.IsNullOrWhiteSpace(info))
            {
                Warning(null);
                return;
            }
            InfoLine.Visibility = Visibility.Visible;
            InfoLine.Foreground = new SolidColorBrush(Colors.Red);
            InfoLine.Text = info;
        }

        #endregion InfoLine

        #region SequenceResult

        /// <summary>
        /// Builds a "Delivered" result from this send, using errSendingError when a failure has no
        /// text, and merges it with finalResult, which must not be null. A failed finalResult
        /// forces Failed. Success goes to the normal info line, with the details appended only when
        /// ShowSucceededInfo is set; a warning and every other status are shown in red.
        /// </summary>
        internal void UpdateStatusResult(
            bool succeeded, object resultPar,
            DataPro_Commander.NamedResult finalResult, bool ShowSucceededInfo)
        {
            var result = new DataPro_Commander.NamedResult
            {
                Name = "Delivered",
                Result = new DataPro_Commander.ExecResult()
            };
            result.Result.Status = succeeded ? DataPro_Commander.ResultStatus.Succeeded : DataPro_Commander.ResultStatus.Failed;
            var info = resultPar as string ?? string.Empty;
            result.Result.Info = succeeded ? info : (string.IsNullOrWhiteSpace(info) ? Properties.Resources.errSendingError : info);
            View_SequenceCommander.adjustNamedResult(result, finalResult);

            if (finalResult.Result.Status == DataPro_Commander.ResultStatus.Failed)
                result.Result.Status = DataPro_Commander.ResultStatus.Failed;
            switch (result.Result.Status)
            {
                case DataPro_Commander.ResultStatus.Succeeded:
                    info = Properties.Resources.infSendingSucceeded + (ShowSucceededInfo ? System.Environment.NewLine + result.Result.Info : string.Empty);
                    Warning(info);
                    break;
                case DataPro_Commander.ResultStatus.Warning:
                    info = Properties.Resources.wrnSendingWarning + System.Environment.NewLine + result.Result.Info;
                    ErrorInfo(info);
                    break;
                default:
                    ErrorInfo(result.Result.Info);
                    break;
            }
        }

        #endregion SequenceResult

        #region Validate

        /// <summary>
        /// Returns true when the caller must not continue. With any dirty item a three-button
        /// dialog is shown: result 2 saves everything and continues, 3 continues without saving,
        /// and any other result cancels with a warning.
        /// </summary>
        internal bool NotAcceptedDirtyItems()
        {
            var DirtyItems = false;
            foreach (var item in Commands)
            {
                if (item.IsDirty) { DirtyItems = true; break; }
            }
            // The sequences are checked only when no command is dirty, since one dirty item is
            // enough to ask.
            if (!DirtyItems) foreach (var item in Sequences)
                {
                    if (item.IsDirty) { DirtyItems = true; break; }
                }
            if (DirtyItems)
            {
                var buttons = new List<string>();
                buttons.Add(SmartFrame.App.Properties.Resources.Cancel);
                buttons.Add(SmartFrame.App.Properties.Resources.btnSave);
                buttons.Add(SmartFrame.App.Properties.Resources.btnIgnore);
                string msg = string.Format(Properties.Resources.msgSendDirtySeq,
                    SmartFrame.App.Properties.Resources.btnIgnore,
                    SmartFrame.App.Properties.Resources.btnSave,
                    SmartFrame.App.Properties.Resources.Cancel);
                var result = WPF.Controls.MessageBox.Show(Master, msg,
                    Properties.Resources.capSendDirtySeq, buttons, MessageBoxImage.Question, 1);
                switch (result)
                {
                    case 2:
                        SaveAll();
                        break;
                    case 3:
                        break;
                    default:
                        Warning(Properties.Resources.wrnExecutionCancelled);
                        return true;
                }
            }
            return false;
        }

        #endregion Validate

    }
}
