/*
 * Hosts the editor for one named command sequence: its items are shown as a list that can be added
 * to, removed from and reordered by buttons or drag and drop, and the sequence can be loaded,
 * saved or deleted. Setting Instance rebinds the DataContext, enables the edit box and rebuilds
 * the list from Instance.Sequence.Commands. Every edit changes that command collection first; the
 * list is then rebuilt by ReinitList or mirrored with a matching Move. Init must run first: it
 * hooks the owner dialog's PropertyChanged and defers drag manager creation to Loaded, and Deinit
 * undoes both. A single OnPropertyChanged handler serves the owner dialog, the edited item and
 * every list row, and branches on the property name.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.WPF.Controls;

#endregion

namespace SmartFrame.Modules.View.SequenceCommander.Controls
{
    /// <summary>
    ///   Interaction logic for SequenceEditor.xaml
    /// </summary>
    public partial class SequenceEditor : UserControl
    {
        /// <summary>
        /// Owning dialog, set by Init and cleared by Deinit. It supplies name lookups (findItem,
        /// findCommand, findSequence), the message area, the list of all sequences and Master for
        /// persistence.
        /// </summary>
        private SequenceCommanderWPF MasterDialog;
        /// <summary>
        /// Created in OnLoaded rather than in the constructor, and attached to ListOfItemsView.
        /// </summary>
        private ContainerTypeDragDropManager<SMSCommandListItem, ListViewItem, IndexableItemListView, int> dragMgr;

        /// <summary>
        ///   Initializes a new instance of the SequenceEditor class.
        /// </summary>
        public SequenceEditor()
        {
            // The placeholder is set before InitializeComponent so the XAML bindings resolve
            // against a non-null context until a real sequence is assigned.
            DataContext = SequenceCommanderEditItem.EmptyEditItem;
            InitializeComponent();
            #region Put components in their disabled starting state

            // Editing stays disabled until the Instance setter receives a valid sequence; the
            // setter recomputes both of these values.
            SeqEditBox.IsEnabled = false;
            SeqButtons.Opacity = 0.6;


            #endregion
        }

        /// <summary>
        /// ValidInstance adds to ValidMaster the need for an edited item that holds a valid
        /// sequence; most edit paths return early without it.
        /// </summary>
        private bool ValidMaster => MasterDialog?.Master != null;
        private bool ValidInstance => ValidMaster && Instance != null && Instance.ValidSequence;

        /// <summary>
        /// A null dialog is ignored and the control stays inert. When Instance is already null, the
        /// setter returns at once, so on a fresh control the Instance assignment keeps the disabled
        /// state set by the constructor.
        /// </summary>
        public void Init(SequenceCommanderWPF MasterDialog)
        {
            if (MasterDialog == null)
                return;
            this.MasterDialog = MasterDialog;
            this.MasterDialog.PropertyChanged += OnPropertyChanged;
            Instance = null;
            ListOfItemsView.ItemsSource = ListOfItems;
            // The drag manager is built only when the control is loaded, so OnLoaded can rely on
            // MasterDialog already being set here.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Reverses the subscriptions made in Init and OnLoaded. The dragMgr unsubscriptions need
        /// OnLoaded to have run, because dragMgr is only assigned there.
        /// </summary>
        public void Deinit()
        {
            if (MasterDialog != null)
            {
                MasterDialog.PropertyChanged -= OnPropertyChanged;
                dragMgr.ProcessDrop -= MasterDialog.ProcessDrop;
                dragMgr.DragEnter -= OnListViewDragEnter;
                dragMgr.Drop -= OnListViewDrop;
                dragMgr.DragOver -= OnListViewDragOver;
            }
            // Disposes the row objects. Instance is then reset to null, which unhooks its
            // PropertyChanged and switches the control back to the disabled placeholder.
            clearListOfItems();
            Instance = null;
            MasterDialog = null;
        }

        /// <summary>
        /// The view is detached while rows are disposed and removed, then bound again to the same
        /// list, which is now empty.
        /// </summary>
        private void clearListOfItems()
        {
            ListOfItemsView.ItemsSource = null;
            foreach (var item in ListOfItems)
                if (item is IDisposable)
                    (item as IDisposable).Dispose();
            ListOfItems.Clear();
            ListOfItemsView.ItemsSource = ListOfItems;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            dragMgr = new ContainerTypeDragDropManager<SMSCommandListItem, ListViewItem, IndexableItemListView, int>(ListOfItemsView) { ShowDragAdorner = true };
            dragMgr.DragEnter += OnListViewDragEnter;
            dragMgr.Drop += OnListViewDrop;
            // Drops are routed to the owner dialog's ProcessDrop; the drop logic for this list
            // runs in this control's ProcessDrop below.
            dragMgr.ProcessDrop += MasterDialog.ProcessDrop;
            dragMgr.DragOver += OnListViewDragOver;
        }


        /// <summary>
        /// Acts only when this control's own drag manager is the sender, so drops routed here for
        /// other lists are ignored. It rejects the drop if any dragged item carries the edited
        /// sequence's own name. A non-negative OldIndex means a reorder inside this list. Otherwise
        /// each valid dragged item goes through AddItem, with all of its checks, and is then moved
        /// from the end to the target index.
        /// </summary>
        internal void ProcessDrop(object sender, ProcessDropEventArgs<SMSCommandListItem, ListViewItem, IndexableItemListView, int> e)
        {
            if (Equals(sender, dragMgr))
            {
                foreach (var item in e.DataItems)
                {
                    // The whole drop is refused after the first self-reference; Effects is left
                    // unchanged in that case.
                    if (item.Instance.Item != null && item.Instance.Item.CommandName == Instance.Sequence.SequenceName)
                    {
                        MasterDialog.ResetInfo();
                        MasterDialog.ErrorInfo(String.Format(Properties.Resources.err_OneSequenceInItself, string.Empty));
                        return;
                    }
                }
                if (e.OldIndex > -1)
                {
                    MoveItem(e.OldIndex, e.NewIndex);
                }
                else if (e.DataItems != null)
                {
                    var idx = e.NewIndex;
                    var once = false;
                    if (e.DataItems.Count() > 0)
                    {
                        // For items dragged from another list, IndexOf gives -1, so once is true
                        // only for a target index below -1. Example: when two foreign items are
                        // dropped at index 2, once is false, idx stays 2 and each item is moved
                        // there in turn, so the later item ends up ahead of the earlier one.
                        once = idx < ListOfItems.IndexOf(e.DataItems[0]);
                    }
                    foreach (var item in e.DataItems)
                    {
                        if (item.ValidInstance)
                        {
                            // AddItem may refuse the name and leave the count unchanged; the move
                            // is applied only when a row was actually appended.
                            var count = ListOfItems.Count;
                            AddItem(item.Instance.Item.CommandName);
                            if (ListOfItems.Count > count)
                                MoveItem(ListOfItems.Count - 1, idx);
                            if (once && idx != -1) idx++;
                        }
                    }
                }
                // Set after a reorder and after an insertion alike.
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// The payload is read from the first data format offered, as an array of list items. If
        /// any dragged sequence has the same command name as the edited sequence, the effect is
        /// None, which blocks nesting a sequence in itself; otherwise it is Copy. An empty or
        /// unreadable payload leaves Effects untouched.
        /// </summary>
        private void OnListViewDragEnter(object sender, DragEventArgs e)
        {
            var formats = e.Data.GetFormats();
            if (formats.Length == 0)
                return;
            var data = e.Data.GetData(formats[0]) as SMSCommandListItem[];
            if (data == null || !data.Any())
                return;
            foreach (var item in data)
            {
                if (item is SequenceListItem && Instance.Sequence.SequenceName == ((SMSSequenceItem)(item as SequenceListItem).Instance.Sequence).CommandName)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
            }
            e.Effects = DragDropEffects.Copy;
        }
        
        /// <summary>
        /// Repeats the DragEnter check on every move over the list. Only a rejected payload marks
        /// the event handled.
        /// </summary>
        private void OnListViewDragOver(object sender, DragEventArgs e)
        {
            var formats = e.Data.GetFormats();
            if (formats.Length == 0)
                return;
            var data = e.Data.GetData(formats[0]) as SMSCommandListItem[];
            if (data == null || !data.Any())
                return;
            foreach (var item in data)
            {
                if (item is SequenceListItem && Instance.Sequence.SequenceName == ((SMSSequenceItem)(item as SequenceListItem).Instance.Sequence).CommandName)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
            }
            e.Effects = DragDropEffects.Copy;
        }

        /// <summary>
        /// Marks a drop whose effect was set to None as handled; any other drop passes through
        /// unchanged.
        /// </summary>
        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            if (e.Effects == DragDropEffects.None)
            {              
                e.Handled = true;
                return;
            }
        }


        /// <summary>
        /// One handler serves the owner dialog, the edited item and every row subscribed in
        /// ReinitList. vm is non-null only when a row raised the event.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as SMSCommandListItem;
            // A null sender is accepted only for ItemListChanged and SelectSequence, the two cases
            // that can work without one.
            if (sender == null && e.PropertyName != "ItemListChanged" && e.PropertyName != "SelectSequence")
                return;
            switch (e.PropertyName)
            {
                case "ItemListChanged":
                    {
                        ReinitList();
                        return;
                    }
                case "SelectSequence":
                    {
                        // A repeated selection of the current sequence clears DataContext and sets
                        // it again, so bindings re-read a context equal to the old one, and then
                        // rebuilds the rows.
                        if (Equals(sender, Instance))
                        {
                            this.DataContext = null;
                            this.DataContext = Instance;
                            ReinitList();
                        }
                        else if (vm?.ValidSequence ?? true)
                        {
                            Instance = vm?.Instance;
                        }
                        return;
                    }
                case "RemoveItem":
                    {
                        // The row's entry is removed from the sequence by identity, since
                        // ReinitList stored the sequence entry itself as each row's Item. The
                        // sequence is marked dirty and the list is rebuilt only when Remove
                        // returns true.
                        if (vm != null && vm.ValidInstance && ValidInstance && Instance.Sequence.Commands.Remove(vm.Instance.Item))
                        {
                            Instance.IsDirty = true;
                            ReinitList();
                        }
                        return;
                    }
                case "SendingSequence":
                    {
                        // Before sending, every displayed row is given the Sending status;
                        // HandleCommanderResult later replaces it.
                        var statusReset = new DataPro_Commander.ExecResult() { Status = DataPro_Commander.ResultStatus.Sending };
                        foreach (var item in ListOfItemsView.Items)
                        {
                            var vItem = item as SMSCommandListItem;
                            if (vItem != null)
                                vItem.SetStatus(statusReset);
                        }
                        return;
                    }
                case "SelectCommand":
                    {
                        if (vm != null && vm.ValidCommand)
                        {
                            ItemName.Text = vm.Instance.Command.CommandName;
                        }
                        return;
                    }
                case "ShowItemTargetLine":
                    {
                        if (!ValidInstance)
                            return;
                        foreach (var item in ListOfItems)
                        {
                            if (item != null)
                            {
                                // Raising these names again makes each row's visibility bindings
                                // re-read their values.
                                item.NotifyPropertyChanged(item, "CANVisibility");
                                item.NotifyPropertyChanged(item, "DevVisibility");
                                item.NotifyPropertyChanged(item, "RunRWVisibility");
                            }
                        }
                        return;
                    }
                case "ResetResult":
                    {
                        SequenceCommanderUtils.ResetStatus(ListOfItemsView);
                        return;
                    }
                case "CommanderResult":
                    {
                        // The sender carries the result tuple. Any other sender casts to null, and
                        // HandleCommanderResult ignores a null tuple.
                        HandleCommanderResult(sender as Tuple<
                            SMSCommandSequenceOp,
                            object,
                            Tuple<bool, object>>);
                        return;
                    }
            }
        }

        /// <summary>
        /// Collapses the device-id label and field when the dialog is not in TMC mode, then syncs
        /// the read/write toggle.
        /// </summary>
        private void Update()
        {
            if (MasterDialog != null && !MasterDialog.IsTMC)
            {
                var vis = Visibility.Collapsed;
                defDevId.Visibility = vis;
                lblDevId.Visibility = vis;
            }
            UpdateRW();
        }

        /// <summary>
        /// Maps the sequence's ParReadWrite to the toggle's Tag: ReadOnly gives "Off", WriteRead
        /// gives "On", and undefined or null gives "Auto". Any other enum value leaves the Tag as
        /// it was.
        /// </summary>
        private void UpdateRW()
        {
            if (Instance == null)
                return;
            switch(((SMSSequenceItem)Instance.Sequence).RWMode.ParReadWrite ?? ReadWriteModes.undefined)
            {
                case ReadWriteModes.ReadOnly:
                    RWType.Tag = "Off";
                    break;
                case ReadWriteModes.WriteRead:
                    RWType.Tag = "On";
                    break;
                case ReadWriteModes.undefined:
                    RWType.Tag = "Auto";
                    break;
            }
        }

        /// <summary>
        /// Inverse of UpdateRW: "Off" and "On" map to ReadOnly and WriteRead, and any other Tag,
        /// null included, maps to undefined. UpdateRW then writes the Tag back from the model, so
        /// the toggle shows what was actually stored.
        /// </summary>
        private void AdjustCmdRW()
        {
            if (Instance != null)
            {

                try
                {
                    switch (RWType.Tag as string)
                    {
                        case "Off":
                            ((SMSSequenceItem)Instance.Sequence).RWMode.ParReadWrite = ReadWriteModes.ReadOnly;
                            break;
                        case "On":
                            ((SMSSequenceItem)Instance.Sequence).RWMode.ParReadWrite = ReadWriteModes.WriteRead;
                            break;
                        case "Auto":
                        default:
                            ((SMSSequenceItem)Instance.Sequence).RWMode.ParReadWrite = ReadWriteModes.undefined;
                            break;
                    }
                }
                catch
                {
                    //not critical, can be adjusted anytime later
                }
            }
            UpdateRW();
        }

        /// <summary>
        /// Returns the first row, in list order, whose entry equals item. When same is false, a row
        /// also matches on an equal name and, when exact is also false, on a case-insensitive name
        /// prefix. All tests run for each row in turn, so an earlier prefix match wins over a later
        /// exact one. Example: rows "AB" and "A", search "A" with same and exact both false, gives
        /// index 0. Returns -1 for a null or blank name, or when nothing matches.
        /// </summary>
        private int findPosInSequence(SMSSequenceItem item, bool same, bool exact)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.CommandName))
                return -1;
            for (var i = 0; i < ListOfItems.Count; i++)
            {
                var listItem = ListOfItems[i];
                if (listItem != null && listItem.ValidInstance)
                    if (Equals(listItem.Instance.Item, item))
                    {
                        return i;
                    }
                    else if (!same)
                    {
                        if (Equals(listItem.Instance.Item.CommandName, item.CommandName))
                        {
                            return i;
                        }
                        else if (!exact &&
                            listItem.Instance.Item.CommandName.
                            StartsWith(item.CommandName, true,
                                       CultureInfo.InvariantCulture))
                        {
                            return i;
                        }
                     }
            }
            return -1;
        }

        /// <summary>
        /// Name-only form of the search above: an equal name or, when exact is false, a
        /// case-insensitive prefix. The first matching row wins and -1 means not found.
        /// </summary>
        private int findPosInSequence(string name, bool exact)
        {
            if (String.IsNullOrWhiteSpace(name))
                return -1;
            for (var i = 0; i < ListOfItems.Count; i++)
            {
                var listItem = ListOfItems[i];
                if (listItem != null && listItem.ValidInstance)
                    if (Equals(listItem.Instance.Item.CommandName, name))
                    {
                        return i;
                    }
                    else if (!exact &&
                        listItem.Instance.Item.CommandName.
                        StartsWith(name, true,
                                   CultureInfo.InvariantCulture))
                    {
                        return i;
                    }
            }
            return -1;
        }

        /// <summary>
        /// Wraps the looked-up command or sequence as a new sequence entry; a command is preferred
        /// when both are valid. Returns null for a null item or when neither is valid.
        /// </summary>
        private SMSSequenceItem getNewSequenceItem(SequenceCommanderEditItem item)
        {
            if (item != null)
            {
                if (item.ValidCommand)
                    return new SMSSequenceItem(item.Command);
                else if (item.ValidSequence)
                    return new SMSSequenceItem(item.Sequence);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds every row from Instance.Sequence.Commands. Each entry is resolved by name
        /// through the dialog, and entries that do not resolve to a valid command or sequence are
        /// skipped, so row indices line up with Commands indices only when every entry resolves.
        /// </summary>
        private void ReinitList()
        {
            clearListOfItems();
            if (!ValidInstance)
                return;
            foreach (var item in Instance.Sequence.Commands)
            {
                var rv = MasterDialog.findItem(item.CommandName, true);
                if (rv != null && rv.Valid)
                {
                    // Item is the sequence entry itself, which is what RemoveItem and MoveItem
                    // later act on; the dirty flag is taken from the looked-up item.
                    var rvEdited = new SequenceCommanderEditItem { Item = item, Command = rv.Command, Sequence = rv.Sequence, IsDirty = rv.IsDirty };

                    SMSCommandListItem itemEdit = null;
                    if (rvEdited.ValidCommand)
                    {
                        itemEdit = new SequenceEditorCommandItem();
                    }
                    else if (rvEdited.ValidSequence)
                        itemEdit = new SequenceEditorSequenceItem();

                    if (itemEdit != null)
                    {
                        itemEdit.Init(rvEdited, MasterDialog);
                        ListOfItems.Add(itemEdit);
                        // Subscribing lets the row's events, such as RemoveItem or SelectSequence,
                        // reach OnPropertyChanged.
                        itemEdit.PropertyChanged += OnPropertyChanged;
                    }
                }

            }
            ListOfItemsView.Items.Refresh();
        }

        /// <summary>
        /// Checks run in this order: blank name, unknown name, the sequence itself, already used in
        /// this sequence, sharing any item with this sequence, and already used in any sequence
        /// that contains this one. The first failing check reports through the dialog and adds
        /// nothing. On success the entry is appended, the sequence is marked dirty and the rows are
        /// rebuilt.
        /// </summary>
        private void AddItem(string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                MasterDialog.ErrorInfo(string.Format(Properties.Resources.errInvalidName, string.Empty));
                return;
            }
            var item = MasterDialog.findItem(name, true);
            var seqItem = getNewSequenceItem(item);
            if (seqItem == null)
            {
                MasterDialog.ErrorInfo(String.Format(Properties.Resources.errNoItemwithName, name));
                return;
            }
            if (seqItem.CommandName == Instance.Sequence.SequenceName)
            {
                MasterDialog.ErrorInfo(String.Format(Properties.Resources.err_OneSequenceInItself, string.Empty));
                return;
            }
            // Also true when the item appears nested in a subsequence, or when an existing command
            // runs the same query under another name.
            if (Contains(Instance.Sequence, item))
            {
                MasterDialog.ErrorInfo(String.Format(Properties.Resources.err_CommandAlreadyAttached, seqItem.CommandName));
                return;
            }
            if (item.ValidSequence && Contains(Instance.Sequence, item.Sequence))
            {
                MasterDialog.ErrorInfo(String.Format(Properties.Resources.err_OneItemAlreadyAttached, seqItem.CommandName));
                return;
            }
            // These are the sequences that include the edited one at any depth; adding the item
            // here would duplicate it in them.
            var seqs = getSequencesComprising(Instance);
            if (seqs.Any())
            {
                foreach (var seq in seqs)
                {
                    if (Contains(seq, item))
                    {
                        MasterDialog.ErrorInfo(String.Format(Properties.Resources.err_CommandAlreadyUsedInParent, seqItem.CommandName, seq.SequenceName));
                        return;
                    }
                    if (item.ValidSequence && Contains(seq, item.Sequence))
                    {
                        MasterDialog.ErrorInfo(String.Format(Properties.Resources.err_OneItemAlreadyUsedInParent, seqItem.CommandName, seq.SequenceName));
                        return;
                    }
                }
            }
            Instance.Sequence.Commands.Add(seqItem);
            Instance.IsDirty = true;
            ReinitList();
        }


        /// <summary>
        /// Two commands count as the same query when action, number and type agree and the type is
        /// at least 1. The index fields are then compared by format: eight for UATv3, four for
        /// UATv4 and two for UATv2. Any other type, or a null command, gives false.
        /// </summary>
        private bool sameQuery(SMSCommand.SMSCommand refCmd, SMSCommand.SMSCommand cmd)
        {
            if (refCmd == null || cmd == null)
                return false;

            if ((refCmd.ParAction != cmd.ParAction) || (refCmd.ParNumber != cmd.ParNumber) || (refCmd.CmdType != cmd.CmdType) || (refCmd.CmdType < 1))
                return false;
            switch ((UATFormatVersions)refCmd.CmdType)
            {
                case UATFormatVersions.UATv3:
                    return ((refCmd.UATv3Index5 == cmd.UATv3Index5) && (refCmd.UATv3Index6 == cmd.UATv3Index6) && (refCmd.UATv3Index7 == cmd.UATv3Index7) && (refCmd.UATv3Index8 == cmd.UATv3Index8) &&
                            (refCmd.UATv2Index3 == cmd.UATv2Index3) && (refCmd.UATv2Index4 == cmd.UATv2Index4) &&
                            (refCmd.UATv2Index1 == cmd.UATv2Index1) && (refCmd.UATv2Index2 == cmd.UATv2Index2));
                case UATFormatVersions.UATv4:
                    return ((refCmd.UATv2Index3 == cmd.UATv2Index3) && (refCmd.UATv2Index4 == cmd.UATv2Index4) &&
                            (refCmd.UATv2Index1 == cmd.UATv2Index1) && (refCmd.UATv2Index2 == cmd.UATv2Index2));
                case UATFormatVersions.UATv2:
                    return ((refCmd.UATv2Index1 == cmd.UATv2Index1) && (refCmd.UATv2Index2 == cmd.UATv2Index2));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if a command sequence uses a command / command sequence
        /// </summary>
        /// <param name="seq">
        /// the command sequence to check
        /// </param>
        /// <param name="item">
        /// the command or command sequence to find 
        /// </param>
        /// <returns>true when found, false otherwise</returns>
        private bool Contains(SMSCommandSequence seq, SequenceCommanderEditItem item)
        {
            // A command name is preferred over a sequence name; an item with neither can never be
            // found.
            var item2check = item.ValidCommand ? item.Command.CommandName : (item.ValidSequence ? item.Sequence.SequenceName : string.Empty);
            if (string.IsNullOrWhiteSpace(item2check))
                return false;
            foreach (var rv in seq.Commands)
            {
                if (Equals(rv.CommandName, item2check))
                    return true;
                // Entries without a direct name match are resolved, so that equal queries under
                // another name and matches nested in subsequences are found too.
                var seqEdit = MasterDialog.findItem(rv.CommandName, true);
                if (seqEdit == null)
                    continue;
                if (seqEdit.ValidCommand && item.ValidCommand && sameQuery(seqEdit.Command, item.Command))
                    return true;
                if (seqEdit.ValidSequence && Contains(seqEdit.Sequence, item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check if a command sequence uses any item of another command sequence
        /// </summary>
        /// <param name="seq">
        /// the command sequence to check
        /// </param>
        /// <param name="seqToCheck">
        /// the command sequence whose items to find 
        /// </param>
        /// <returns>true when found, false otherwise</returns>
        private bool Contains(SMSCommandSequence seq, SMSCommandSequence seqToCheck)
        {
            // Resolves each entry of seqToCheck and tests it against seq, descending into nested
            // subsequences. Returns true at the first overlap, and false for a null or blank-named
            // seqToCheck.
            if (string.IsNullOrWhiteSpace(seqToCheck?.SequenceName))
                return false;
            foreach (var item in seqToCheck.Commands)
            {
                var seqEdit = MasterDialog.findItem(item.CommandName, true);
                if (seqEdit == null)
                    continue;
                if (Contains(seq, seqEdit))
                    return true;
                if (seqEdit.ValidSequence && Contains(seq, seqEdit.Sequence))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Collects every valid sequence known to the dialog that contains item at any depth. A
        /// null item gives an empty list.
        /// </summary>
        private ICollection<SMSCommandSequence> getSequencesComprising(SequenceCommanderEditItem item)
        {
            var seqs = new List<SMSCommandSequence>();
            if (item != null)
            {
                foreach (var seq in MasterDialog.Sequences)
                {
                    if (seq.ValidSequence && Contains(seq.Sequence, item))
                    {
                        seqs.Add(seq.Sequence);
                    }
                }
            }
            return seqs;
        }

        /// <summary>
        /// Item3 holds a success flag and a payload. A missing or empty payload list means one
        /// outcome for the whole send: rows in Sending move to Succeeded or Failed, and the
        /// payload, if it is a string, is shown as a warning or an error. Otherwise element 2 of
        /// the list gives per-name results, and each row that has been sent takes the result for
        /// its command or sequence name.
        /// </summary>
        private void HandleCommanderResult(
            Tuple<
            SMSCommandSequenceOp,
            object,
            Tuple<bool, object>> tpl)
        {
            // Only SendNamedSequence results are handled, and only when Item2 is not a list.
            if (tpl == null || 
                tpl.Item1 != SMSCommandSequenceOp.SendNamedSequence || 
                tpl.Item2 is List<object>)
                return;
            var res = tpl.Item3;
            var lst = res.Item2 as List<object>;
            if (lst == null || !lst.Any())
            {
                // Sending is passed as the current status to exchange, together with the final
                // one.
                setAllToStatus(res.Item1 ? DataPro_Commander.ResultStatus.Succeeded : DataPro_Commander.ResultStatus.Failed,
                               DataPro_Commander.ResultStatus.Sending);
                var txt = res.Item2 as String;
                if (res.Item1)
                {
                    MasterDialog?.Warning(txt);
                }
                else
                {
                    MasterDialog?.ErrorInfo(txt);
                }

            }
            else
            {
                var results = new Dictionary<string, DataPro_Commander.NamedResult>();
                // Builds a name-to-result map from the list of name, mode and value tuples at
                // position 2.
                View_SequenceCommander.UpdateNamedResult(results, lst[2] as List<Tuple<String, ReadWriteModes, object>>);

                foreach (var item in ListOfItemsView.Items)
                {
                    var vItem = item as SMSCommandListItem;
                    if (vItem != null && vItem.HasBeenSent)
                    {
                        var res1 = View_SequenceCommander.GetResult((vItem.ValidCommand ? vItem.Instance.Command.CommandName :
                            (vItem.ValidSequence ? vItem.Instance.Sequence.SequenceName :
                             global::SmartFrame.WPF.Controls.Properties.Resources.str_none)), results);
                        vItem.SetStatus(res1.Result);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the new status, and the optional current status to replace, to every displayed
        /// row.
        /// </summary>
        private void setAllToStatus(DataPro_Commander.ResultStatus status, DataPro_Commander.ResultStatus? currStatus = null)
        {
            foreach (var item in ListOfItemsView.Items)
            {
                var vItem = item as SMSCommandListItem;
                if (vItem != null)
                    vItem.ExchangeResultStatus(status, currStatus);
            }
        }

        /// <summary>
        /// The dialog processes the toggle first, and only when it is valid. For the read/write
        /// toggle, AdjustCmdRW then reads the Tag and writes it into the sequence.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (ValidMaster)
            {
                MasterDialog.ToggleButton_Click(sender);
                MasterDialog.ResetInfo();
            }
            if (Equals(sender, RWType))
            {
                AdjustCmdRW();
            }
        }

        /// <summary>
        /// Replaces the edited sequence with the stored one of the same name and clears the dirty
        /// flag. If nothing is stored under that name, nothing changes.
        /// </summary>
        private void Load_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidMaster || Instance == null)
                return;
            MasterDialog.ResetInfo();
            var loadedSeq = MasterDialog.Master.getNamedSequence(Instance.Item.CommandName);
            if (loadedSeq != null)
            {
                Instance.Sequence = loadedSeq;
                Instance.IsDirty = false;
            }
        }

        /// <summary>
        /// Stores the edited sequence through Master and clears the dirty flag.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidInstance)
                return;
            MasterDialog.ResetInfo();
            MasterDialog.Master.updateNamedSequence(Instance.Sequence, false);
            Instance.IsDirty = false;
        }

        /// <summary>
        /// The sequence is purged from the dialog before it is removed from storage. A failed
        /// removal only produces a warning: the editor is still cleared and SequenceListChanged is
        /// still raised.
        /// </summary>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidMaster || Instance == null)
                return;
            MasterDialog.ResetInfo();
            MasterDialog.Purge(Instance.Item.CommandName);
            if (!MasterDialog.Master.removeNamedSequence(Instance.Item.CommandName))
            {
                MasterDialog.Warning(
                    String.Format(Properties.Resources.errCannotRemove,
                                  Instance.Item.CommandName,
                                  Properties.Resources.strSequence));
            }
            Instance = null;
            MasterDialog.NotifyPropertyChanged(this, "SequenceListChanged");
        }

        /// <summary>
        /// Copies the selected row's name into the name box; a command row is also announced to the
        /// dialog as PickCommand.
        /// </summary>
        private void ListOfItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ValidInstance)
                return;
            var listItem = ListOfItemsView.SelectedItem as SMSCommandListItem;
            if (listItem == null || !listItem.ValidInstance)
                return;
            ItemName.Text = listItem.Instance.Item.CommandName;

            if (listItem.ValidCommand)
            {
                MasterDialog.NotifyPropertyChanged(listItem, "PickCommand");
            }
        }

        #region *** Editing ***

        private void AddItemBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidInstance)
                return;
            MasterDialog.ResetInfo();
            AddItem(ItemName.Text);
        }

        /// <summary>
        /// Looks the name up as a command first, then as a sequence. An unknown name is reported
        /// but still selects the first row whose name matches it or starts with it. A known name is
        /// written back in its stored form, and its row is selected: the exact entry with a warning
        /// if the sequence already uses it, otherwise the first prefix match. Commands also raise
        /// PickCommand.
        /// </summary>
        private void SearchItem_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidMaster)
                return;
            var name = ItemName.Text;
            MasterDialog.ResetInfo();
            if (String.IsNullOrWhiteSpace(name))
            {
                MasterDialog.ErrorInfo(string.Format(Properties.Resources.errInvalidName, string.Empty));
                return;
            }

            SequenceCommanderEditItem item = MasterDialog.findCommand(name);
            if (item == null)
                item = MasterDialog.findSequence(name);
            if (item == null)
            {
                MasterDialog.ErrorInfo(String.Format(Properties.Resources.errNoItemwithName, name));
                var listIdx = findPosInSequence(name, false);
                if (0 <= listIdx && listIdx < ListOfItemsView.Items.Count)
                {
                    ListOfItemsView.SelectedIndex = listIdx;
                }
                return;
            }
            if (item.Item != null)
            {
                ItemName.Text = item.Item.CommandName;
            }
            if (ValidInstance)
            {
                SMSSequenceItem subItem = Instance.Sequence.getItem(item.Item.CommandName);
                if (subItem != null)
                {
                    MasterDialog.Warning(
                        String.Format(Properties.Resources.errItemAlreadyUsed,
                                      item.Item.CommandName,
                                      Instance.Sequence.SequenceName));
                    var listIdx = findPosInSequence(subItem, true, true);
                    // The index is clamped into the row range; example: -1 with five rows selects
                    // row 0, and with no rows the result is -1, which clears the selection.
                    ListOfItemsView.SelectedIndex = Math.Min(ListOfItemsView.Items.Count - 1, Math.Max(listIdx, 0));
                }
                else
                {
                    var listIdx = findPosInSequence(item.Item.CommandName, false);
                    if (0 <= listIdx && listIdx < ListOfItemsView.Items.Count)
                    {
                        ListOfItemsView.SelectedIndex = listIdx;
                    }
                }
            }
            if (item.ValidCommand)
            {
                MasterDialog.NotifyPropertyChanged(item, "PickCommand");
            }
        }

        /// <summary>
        /// Moves an entry in Commands and the matching row in ListOfItems. A negative from index,
        /// an index past the rows, a target at or past the row count, or equal indices do nothing.
        /// The entry is removed first, so inserting at toIdx leaves it exactly at toIdx. Example:
        /// [A,B,C,D] moved from 0 to 2 gives [B,C,A,D], the same as the row Move.
        /// </summary>
        private void MoveItem(int fromIdx, int toIdx)
        {
            if (!ValidInstance ||
                fromIdx < 0 || ListOfItems.Count <= fromIdx ||
                ListOfItems.Count <= toIdx ||
                fromIdx == toIdx)
                return;
            var item = ListOfItems[fromIdx].Instance.Item;
            Instance.Sequence.Commands.Remove(item);
            // A negative target appends the entry, so moving row 0 up passes -1 and sends it to
            // the end. The last index also appends, because Commands is one shorter after the
            // removal.
            if (Instance.Sequence.Commands.Count <= toIdx || toIdx < 0)
            {
                Instance.Sequence.Commands.Add(item);
                ListOfItems.Move(fromIdx, ListOfItems.Count - 1);

            }
            else
            {
                Instance.Sequence.Commands.Insert(toIdx, item);
                ListOfItems.Move(fromIdx, toIdx);
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the index is -1, and MoveItem rejects it.
            MoveItem(ListOfItemsView.SelectedIndex, ListOfItemsView.SelectedIndex - 1);
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(ListOfItemsView.SelectedIndex, ListOfItemsView.SelectedIndex + 1);
        }

        private void MoveToBegin_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(ListOfItemsView.SelectedIndex, 0);
        }

        private void MoveToEnd_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(ListOfItemsView.SelectedIndex, ListOfItems.Count - 1);
        }

        #endregion //*** Editing ***

        #region *** Properties ***

        /// <summary>
        /// Row objects bound to ListOfItemsView; ReinitList rebuilds them and clearListOfItems
        /// disposes them.
        /// </summary>
        private ObservableList<SMSCommandListItem> ListOfItems = new ObservableList<SMSCommandListItem>();

        SequenceCommanderEditItem instance;
        /// <summary>
        /// Setting the current value again, or a non-null item without a valid sequence, is
        /// ignored. Otherwise the PropertyChanged subscription moves to the new item, the
        /// DataContext falls back to the empty placeholder for null, editing is enabled only for a
        /// real item, and the rows and the read/write toggle are refreshed.
        /// </summary>
        public SequenceCommanderEditItem Instance
        {
            get
            {
                return instance;
            }
            set
            {
                if (Equals(instance, value) || (value != null && !value.ValidSequence))
                    return;
                if (instance != null)
                    instance.PropertyChanged -= OnPropertyChanged;
                instance = value;
                if (instance != null)
                    instance.PropertyChanged += OnPropertyChanged;
                OnPropertyChanged(this, new PropertyChangedEventArgs("Instance"));
                DataContext = instance ?? SequenceCommanderEditItem.EmptyEditItem;
                SeqEditBox.IsEnabled = !object.Equals(DataContext, SequenceCommanderEditItem.EmptyEditItem);
                SeqButtons.Opacity = (SeqEditBox.IsEnabled ? 1 : 0.6);
                ReinitList();
                Update();
            }
        }


        #endregion

    }
}
