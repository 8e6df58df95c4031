using SmartFrame.WPF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using SmartFrame.WPF.Controls;
using SmartFrame.Basic;
using System.Diagnostics;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.DataPro.Commander;
using static SmartFrame.Modules.DataPro.Commander.DataPro_Commander;
using System.Collections.Specialized;
using SmartFrame.Util;
using SmartFrame.App.Settings.Module.View;
using System.Runtime.CompilerServices;
using System.Resources;

using HMIConverter = SmartFrame.Util.HMIConverter;
using Form = System.Windows.Forms.Form;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using System.Xml.Linq;

namespace SmartFrame.Modules.View.SequenceCommander.Controls {
    /// <summary>
    /// Control for the list of commands on the left side of the SequenceCommander
    /// and the actions and command-related fields at its top
    /// </summary>
    public partial class CommandList : UserControl {
        #region === properties ===

        readonly string UserSection = Properties.Resources.txtUserSectionName;

        /// <summary>
        /// List of all commands as presented in part view
        /// </summary>
        private SmartFrame.Basic.ObservableDictionary<string, object> TreeOfCommands = new Basic.ObservableDictionary<string, object>();
        private SmartFrame.Basic.ObservableList<FavoritesListItem> ListOfFavorites = new SmartFrame.Basic.ObservableList<FavoritesListItem>();

        /// <summary>
        /// Master dialog (SequenceCommander)
        /// </summary>
        private SequenceCommanderWPF MasterDialog;
        /// <summary>
        /// Helper object for Drag-and-Drop in TreeOfCommandsView
        /// </summary>
        private ContainerTypeDragDropManager<SMSCommandListItem, TreeViewItem, MultiselectTreeView, IList<Int32>> dragMgr;
        /// <summary>
        /// Helper object for Drag-and-Drop in FavoritesItemsView
        /// </summary>
        private ContainerTypeDragDropManager<SMSCommandListItem, ListViewItem, IndexableItemListView, Int32> dragFavoritesMgr;
        /// <summary>
        /// Flag to indicate that the code is trying to change selection of
        /// one of the lists. Selection change in one (always) triggers
        /// necessary adjustments of other.
        /// </summary>
        private Boolean inSelectionChanged = false;
        /// <summary>
        /// Flag to indicate adjustment of selections in FavoritesItemsView
        /// </summary>
        private Boolean inFavoritesSelectionChanged = false;
        /// <summary>
        /// Upper bound number of array items in dimension 0
        /// </summary>
        private const Int32 MaxNumOfElementsDim0 = 32;
        /// <summary>
        /// Upper bound number of array items in dimension 1
        /// </summary>
        private const Int32 MaxNumOfElementsDim1 = 10;
        /// <summary>
        /// Last text filled in TextBox for new command
        /// </summary>
        private String lastNewCmdNameText;
        /// <summary>
        /// Scrolling offset for the find-command/search procedure
        /// </summary>
        private Int32 searchOffset;

        /// <summary>
        /// The window containing this control. Needed e.g. for changing its cursor.
        /// </summary>
        private Form Window => MasterDialog?.Master?.Window;
        #endregion

        #region === construction ===

        public CommandList() {
            InitializeComponent();
        }

        /// <summary>
        /// Last part of contruction - object has been completely created before called
        /// </summary>
        /// <param name="MasterDialog">SequenceCommander dialog for all purposes</param>
        public void Init(SequenceCommanderWPF MasterDialog) {

            // preconditions
            this.MasterDialog = MasterDialog;

            // to be informed on new commands for this list (and interested in commands originating from this list)
            if (MasterDialog != null) {
                // Deinit unsubscribes this handler; Init and Deinit must be paired to avoid
                // duplicate handling.
                this.MasterDialog.PropertyChanged += OnPropertyChanged;
            }

            // Do this early so that Loaded and item addition operations are handled correctly
            SendItem.Init(SendItem.Instance, MasterDialog);
            this.SendItem.PropertyChanged += this.OnPropertyChanged;

            // postconditions
            this.DataContext = null;    // prevent that anything is set up in XAML

            this.Loaded += OnLoaded;

            ReinitList();
            // Window is null until MasterDialog.Master is set, in which case the tree has no owner
            // form.
            TreeOfCommandsView.OwnerForm = Window;
            TreeOfCommandsView.LastSelectedChanged += new RoutedPropertyChangedEventHandler<object>(TreeView_SelectedItemChanged);
        }

        /// <summary>
        /// Clear all original references - hopefully allowing the garbage collector to free
        /// our memory. The plan is that this object can be recreated later on.
        /// </summary>
        public void Deinit() {
            if (MasterDialog != null) {
                MasterDialog.PropertyChanged -= OnPropertyChanged;
                if (MasterDialog.Favorites != null) {
                    // Favorites_CollectionChanged is subscribed only on the "Settings"
                    // notification, so it is removed here.
                    MasterDialog.Favorites.CollectionChanged -= Favorites_CollectionChanged;
                }
            }
            this.SendItem.PropertyChanged -= this.OnPropertyChanged;
            clearListOfCommands();
            MasterDialog = null;
            // Collection runs after MasterDialog is cleared so the released command tree can be
            // reclaimed.
            GCClear();
        }

        /// <summary>
        /// Dispose all objects on this collection - if it is a collection of objects.
        /// Is executed recursively for all items in the collection.
        /// </summary>
        /// <param name="collection">The collection of commands to dispose.</param>
        private void disposeCommandsCollection(object collection) {
            try {
                // Items are copied and the list cleared before disposal so no view bound to the
                // list observes already disposed items.
                if (collection is ObservableList<SMSCommandListItem>) {
                    SMSCommandListItem[] items = (collection as ObservableList<SMSCommandListItem>).ToArray();
                    (collection as ObservableList<SMSCommandListItem>).Clear();
                    foreach (object o in items) {
                        if (o is IDisposable) {
                            (o as IDisposable).Dispose();
                        }
                    }
                } else if (collection is ObservableDictionary<String, object>) {
                    // Dictionaries nest lists and further dictionaries; recursion disposes each
                    // level down to the command items.
                    Object[] items = (collection as ObservableDictionary<String, object>).Values.ToArray();
                    (collection as ObservableDictionary<String, object>).Clear();
                    foreach (object o in items) {
                        disposeCommandsCollection(o);
                    }
                }
            } finally {
                // The container itself is disposed even if disposing its contents throws.
                if (collection is IDisposable) {
                    (collection as IDisposable).Dispose();
                }
            }
        }

        /// <summary>
        /// Call garbage collector and wait until it has finished. The number of calls it
        /// an empirical value.
        /// </summary>
        private void GCClear() {
            // Several forced full collections with finalizer waits let objects freed by finalizers
            // be collected in a later pass.
            for (int i = 0; i < 4; i++) {
                GC.Collect(2, GCCollectionMode.Forced, true);
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Clear all references other objects have to the command list, janitor the list itself.
        /// </summary>
        private void clearListOfCommands() {
            // The view is detached before disposal so it does not react to the collection being
            // cleared.
            TreeOfCommandsView.ItemsSource = null;
            TreeOfCommandsView.RemoveAll();
            TreeOfCommandsView.Items.Refresh();
            disposeCommandsCollection(TreeOfCommands);
            // A fresh dictionary is required because the old one may have been disposed.
            this.TreeOfCommands = new ObservableDictionary<string, object>();
            GCClear();
        }

        private void clearListOfFavorites() {
            FavoritesItemsView.ItemsSource = null;
            FavoritesItemsView.Items.Refresh();
            disposeCommandsCollection(ListOfFavorites);
            this.ListOfFavorites = new ObservableList<FavoritesListItem>();
            GCClear();
        }

        private void ReinitFavorites() {
            clearListOfFavorites();

            if (MasterDialog?.Favorites != null) {
                // Iterates a copy because failed names are removed from Favorites inside the loop.
                foreach (String name in MasterDialog.Favorites.ToArray()) {
                    if (!addToFavorite(name)) {
                        // Names that no longer resolve to a usable command are dropped from the
                        // stored favourites.
                        MasterDialog.Favorites.Remove(name);
                    }
                }
            }
            // Items must be empty before ItemsSource is set; WPF rejects ItemsSource while Items
            // holds entries.
            FavoritesItemsView.Items.Clear();
            FavoritesItemsView.ItemsSource = ListOfFavorites;
            FavoritesItemsView.Items.Refresh();
        }

        /// <summary>
        /// Description of a command with type autosection.
        /// Describing parameter need adjustment
        /// </summary>
        /// <param name="cmd">Command to check if its type is autosection</param>
        /// <returns>True, if it is an autosection command</returns>
        private bool IsAutoSection(SmartFrame.Modules.View.SMSCommand.SMSCommand cmd) {
            if (String.IsNullOrWhiteSpace(cmd.Section)) {
                return false;
            }
            int pos = cmd.CommandName.IndexOf('|');
            // An auto-section name contains '|' with text on both sides, e.g. "a|b" is true, while
            // "|b" and "a|" are false.
            return 0 < pos && pos < (cmd.CommandName.Length - 1);
        }

        private void ReinitCommandList() {
            try {
                MasterDialog.IsEnabled = false;
                // Memory pressure is added only for the duration of clearing and removed again in
                // finally so the two always balance.
                GC.AddMemoryPressure(700000L);
                clearListOfCommands();
            } finally {
                GC.RemoveMemoryPressure(700000L);
                // The dialog is re-enabled here even when the full list is loaded afterwards;
                // FillCommandList disables it again on the UI thread.
                MasterDialog.IsEnabled = true;
            }

            if (MasterDialog?.Settings?.ShowFullListOfCommands == true) {
                // Filling runs on a worker thread so the UI stays responsive; every touch of the
                // tree or dialog is marshalled back via Dispatcher.Invoke.
                new Thread(() =>
                {
                    FillCommandList();
                }).Start();
            } else {
                // Without the full command list only favourites are shown, so the tree, its
                // splitter and the search line are hidden.
                TreeOfCommandsView.Visibility = VerticalSplitter.Visibility = SearchLine.Visibility = Visibility.Collapsed;
                TreeOfCommandsView.ItemsSource = TreeOfCommands;
                TreeOfCommandsView.Items.Refresh();
            }
        }


        private void fillCommandList(List<SequenceCommanderEditItem> list) {
            foreach (SequenceCommanderEditItem item in list) {
                // initially
                MasterDialog.IsEnabled = false;
                // The name reads inverted: true here means the command is NOT an auto-section
                // command, so it goes under the user section and is shown regardless of array
                // size.
                bool autoSection = !IsAutoSection(item.Command);

                // A command is filtered only when it is an auto-section command whose dim0Size
                // exceeds 1; scalar section commands are always shown.
                bool showCmd = autoSection || !(1 < item.Command.dim0Size);

                if (!showCmd) {
                    // Array elements beyond MaxNumOfElementsDim0 are hidden, e.g. dim0Size 50
                    // shows indices 0..31 only; a smaller dim0Size such as 5 shows indices 0..4.
                    showCmd = item.Command.UATv2Index1 < Math.Min(MaxNumOfElementsDim0, Convert.ToInt32(item.Command.dim0Size));
                    if (showCmd) {
                        // The second index is checked only for two-dimensional arrays; it is
                        // capped at MaxNumOfElementsDim1 in the same way as the first.
                        showCmd = (1 >= item.Command.dim1Size) || (item.Command.UATv2Index2 < Math.Min(MaxNumOfElementsDim1, Convert.ToInt32(item.Command.dim1Size)));
                    }
                }

                if (showCmd) {
                    string head = autoSection ? UserSection : item.Command.Section;
                    // Top-level keys combine section and description as "Section|Description";
                    // findParamList rebuilds the same key, so both formats must stay identical.
                    string dumpHead = autoSection ? UserSection : $"{item.Command.Section}|{item.Command.SectionDescription}";

                    // fill the list
                    if (autoSection || (1 >= item.Command.dim0Size)) {
                        // Non-array and user-section commands go into a flat list directly under
                        // the top-level key.
                        if (!TreeOfCommands.ContainsKey(dumpHead)) {
                            TreeOfCommands[dumpHead] = new SmartFrame.Basic.ObservableList<SMSCommandListItem>();
                        }
                    } else {
                        if (!TreeOfCommands.ContainsKey(dumpHead)) {
                            TreeOfCommands[dumpHead] = new Basic.ObservableDictionary<string, object>();
                        }

                        Basic.ObservableDictionary<string, object> subItem = (TreeOfCommands[dumpHead] as Basic.ObservableDictionary<string, object>);
                        // A key created earlier as a flat list for the same section cannot hold
                        // array sub-nodes, so the command is skipped rather than mixing node
                        // types.
                        if (subItem == null) { continue; }
                        // For a 2D array the middle node is named with ", x" in place of the
                        // second index, e.g. "Sec[3, x]|Desc", grouping all second indices of
                        // element 3.
                        dumpHead = $"{head}[{item.Command.UATv2Index1}{(1 >= item.Command.dim1Size ? string.Empty : ", x")}]|{item.Command.SectionDescription}";

                        if (1 >= item.Command.dim1Size) {
                            if (!subItem.ContainsKey(dumpHead)) {
                                subItem[dumpHead] = new SmartFrame.Basic.ObservableList<SMSCommandListItem>();
                            }
                        } else {
                            if (!subItem.ContainsKey(dumpHead)) {
                                subItem[dumpHead] = new Basic.ObservableDictionary<string, object>();
                            }

                            Basic.ObservableDictionary<string, object> subsubItem = subItem[dumpHead] as Basic.ObservableDictionary<string, object>;
                            // Leaf key for a 2D element, e.g. "Sec[3, 4]|Desc"; findParamList must
                            // build exactly this string to locate the list.
                            dumpHead = $"{head}[{item.Command.UATv2Index1}, {item.Command.UATv2Index2}]|{item.Command.SectionDescription}";

                            if (!subsubItem.ContainsKey(dumpHead)) {
                                subsubItem[dumpHead] = new SmartFrame.Basic.ObservableList<SMSCommandListItem>();
                            }
                        }
                    }

                    // add to page
                    SmartFrame.Basic.ObservableList<SMSCommandListItem> pl =
                        autoSection ? TreeOfCommands[UserSection] as SmartFrame.Basic.ObservableList<SMSCommandListItem>
                            : findParamList(item.Command);

                    if (pl != null) {
                        SMSCommandListItem list_item = new SMSCommandListItem();
                        list_item.Init(item, MasterDialog);

                        // needs to be added in numercial order
                        for (int i = 0; list_item != null && i < pl.Count; i++) {
                            if (HMIConverter.getInt(pl[i].Instance.Command.ParNumber) > HMIConverter.getInt(list_item.Instance.Command.ParNumber)) {
                                pl.Insert(i, list_item);
                                list_item = null;
                            }
                        }
                        if (list_item != null) {
                            // A command with the largest (or an equal-largest) ParNumber goes to
                            // the end, so equal numbers keep arrival order.
                            pl.Add(list_item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fill the TreeOfCommandsView
        /// </summary>
        private void FillCommandList() {
            Cursor prevCursor = null;
            try {
                // Invoke is synchronous, so the wait cursor and disabled dialog are in place
                // before batches start; prevCursor is captured on the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (Window != null) {
                        prevCursor = Window?.Cursor;
                        Window.Cursor = Cursors.WaitCursor;
                    }
                    MasterDialog.IsEnabled = false;
                }));

                Boolean mustWarnDim0 = false;
                Boolean mustWarnDim1 = false;
                List<SequenceCommanderEditItem> tmpList = new List<SequenceCommanderEditItem>();

                // MasterDialog.Commands is enumerated on the worker thread; the collection must
                // not be changed on the UI thread while this runs.
                foreach (SequenceCommanderEditItem item in MasterDialog.Commands) {

                    if (item.ValidCommand) {

                        if (item.Command.dim0Size > MaxNumOfElementsDim0) {
                            mustWarnDim0 = true;
                        }
                        if (item.Command.dim1Size > MaxNumOfElementsDim1) {
                            mustWarnDim1 = true;
                        }

                        tmpList.Add(item);
                        // Items are handed to the UI thread in batches of 21; the short sleep lets
                        // the dispatcher process input between batches.
                        if (tmpList.Count > 20) {
                            Thread.Sleep(10);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // Invoke blocks until the batch is added, so clearing tmpList
                                // afterwards cannot remove items not yet processed.
                                fillCommandList(tmpList);
                            }));
                            tmpList.Clear();
                        }
                    }
                }

                // present warning if needed
                if (mustWarnDim0 || mustWarnDim1) {
                    string content = Properties.Resources.err_CommandListDimError;
                    if (mustWarnDim0) {
                        content += String.Format(Properties.Resources.err_CommandList_Dim0, MaxNumOfElementsDim0);
                    }
                    if (mustWarnDim1) {
                        content += String.Format(Properties.Resources.err_CommandList_Dim1, MaxNumOfElementsDim1);
                    }

                    SmartFrame.App.Manager.LogFileManager.Log(content, SmartFrame.App.Manager.SwitchLevel.Warning);
                }


                // Sends the final partial batch of fewer than 21 items, if any.
                if (tmpList.Count > 0) {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        fillCommandList(tmpList);
                    }));
                }

                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    TreeOfCommandsView.Visibility = VerticalSplitter.Visibility = SearchLine.Visibility = Visibility.Visible;
                    // The source is attached only after all batches are added, so the view is
                    // built once from the complete tree.
                    TreeOfCommandsView.ItemsSource = TreeOfCommands;
                    TreeOfCommandsView.Items.Refresh();
                }));
            } finally {
                // Always runs, even on an exception, so the dialog is never left disabled with a
                // wait cursor.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MasterDialog.IsEnabled = true;
                    if (Window != null) {
                        Window.Cursor = prevCursor;
                    }
                }));
            }
        }

        private void ReinitList() {
            // Refreshes the device selector visibility in SendItem before the lists are rebuilt.
            this.SendItem.NotifyPropertyChanged(this.SendItem, nameof(this.SendItem.DevVisibility));
            Cursor prevCursor = Window?.Cursor;
            try {
                if (Window != null) {
                    Window.Cursor = Cursors.WaitCursor;
                }
                ReinitCommandList();
                ReinitFavorites();
            } catch {
                // ignore
            } finally {
                if (Window != null) {
                    Window.Cursor = prevCursor;
                }
            }
        }


        /// <summary>
        /// Search the part view for a command to be pasted. If no appropriate
        /// place is found, create a place. There ARE situations and checks that
        /// cannot be prevented in the view.
        /// </summary>
        /// <param name="cmd">The command to find the appropriate place for</param>
        /// <returns>The place or null</returns>
        private SmartFrame.Basic.ObservableList<SMSCommandListItem> findParamList(SmartFrame.Modules.View.SMSCommand.SMSCommand cmd) {
            if (cmd == null) {
                return null;
            }
            if (String.IsNullOrWhiteSpace(cmd.Section)) {
                if (!TreeOfCommands.ContainsKey(UserSection)) {
                    new SmartFrame.Basic.ObservableList<SMSCommandListItem>();
                }
                // Returns null when the user section has not been created yet, because the list
                // created above is not stored.
                return TreeOfCommands[UserSection] as SmartFrame.Basic.ObservableList<SMSCommandListItem>;
            } else {
                String key = $"{cmd.Section}|{cmd.SectionDescription}";
                if (!TreeOfCommands.ContainsKey(key)) {
                    return null;
                }

                // no dim0 array
                if (TreeOfCommands[key] is SmartFrame.Basic.ObservableList<SMSCommandListItem>) {
                    return TreeOfCommands[key] as SmartFrame.Basic.ObservableList<SMSCommandListItem>;
                }

                SmartFrame.Basic.ObservableDictionary<string, object> dict_d0 = TreeOfCommands[key] as SmartFrame.Basic.ObservableDictionary<string, object>;
                if (dict_d0 == null) {
                    return null; // odd
                }

                // First tries the 1D element key "Sec[i]|Desc".
                key = $"{cmd.Section}[{cmd.UATv2Index1}]|{cmd.SectionDescription}";
                if (dict_d0.ContainsKey(key)) {
                    // 1D array
                    return dict_d0[key] as SmartFrame.Basic.ObservableList<SMSCommandListItem>;
                }

                // For a 1D array this key equals the one already tried, so only a 2D array can
                // match here, as "Sec[i, x]|Desc".
                key = $"{cmd.Section}[{cmd.UATv2Index1}{(1 >= cmd.dim1Size ? string.Empty : ", x")}]|{cmd.SectionDescription}";
                if (!dict_d0.ContainsKey(key)) {
                    return null;
                }

                // 2D array, but index2 does not matter
                if (dict_d0[key] is SmartFrame.Basic.ObservableList<SMSCommandListItem>) {
                    return dict_d0[key] as SmartFrame.Basic.ObservableList<SMSCommandListItem>;
                }

                SmartFrame.Basic.ObservableDictionary<string, object> dict_d1 = dict_d0[key] as SmartFrame.Basic.ObservableDictionary<string, object>;
                if (dict_d1 == null) {
                    return null; // odd
                }

                key = $"{cmd.Section}[{cmd.UATv2Index1}, {cmd.UATv2Index2}]|{cmd.SectionDescription}";
                if (!dict_d1.ContainsKey(key)) {
                    return null;
                }

                // full dim. array
                return dict_d1[key] as SmartFrame.Basic.ObservableList<SMSCommandListItem>;
            }
        }

        /// <summary>
        /// Apply an action to all command list items in the tree
        /// </summary>
        internal void TraverseCommandTree(Action<SMSCommandListItem, Object> func, object par = null) {
            traverseCommandTree(TreeOfCommandsView.Items, func, par);
        }
        #endregion

        #region === listeners ===

        /// <summary>
        /// Prepare to be used as Drag-And-Drop target
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            this.dragMgr = new ContainerTypeDragDropManager<SMSCommandListItem, System.Windows.Controls.TreeViewItem, MultiselectTreeView, IList<int>>(this.TreeOfCommandsView);
            this.dragMgr.ShowDragAdorner = true;
            this.dragMgr.ProcessDrop += ProcessDrop;

            this.dragMgr.DragOver += OnListViewDragOver;
            this.dragMgr.DragEnter += OnListViewDragOver;

            this.dragFavoritesMgr = new ContainerTypeDragDropManager<SMSCommandListItem, System.Windows.Controls.ListViewItem, IndexableItemListView, int>(this.FavoritesItemsView);
            this.dragFavoritesMgr.ShowDragAdorner = true;
            this.dragFavoritesMgr.Drop += OnListViewDrop;
            this.dragFavoritesMgr.ProcessDrop += ProcessDropFavorites;
            this.dragFavoritesMgr.DragOver += OnListViewDragOver;
            this.dragFavoritesMgr.DragEnter += OnListViewDragOver;
        }

        /// <summary>
        /// Does nothing as a list is not to accept items with Drag-And-Drop for the moment.
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void ProcessDrop(object sender, ProcessDropEventArgs<SMSCommandListItem, TreeViewItem, MultiselectTreeView, IList<int>> e) {
        }

        private void ProcessDropFavorites(object sender, ProcessDropEventArgs<SMSCommandListItem, ListViewItem, IndexableItemListView, int> e) {
            if (object.Equals(sender, this.dragFavoritesMgr)) {
                List<int> fromIdx = new List<int>();

                // A non-negative OldIndex means the drag started in the favourites list itself, so
                // the selected favourites are the items that move.
                if (-1 < e.OldIndex) {
                    if ((FavoritesItemsView?.SelectedItems?.Count ?? 0) == 0) {
                        return;
                    }

                    for (int fromIdxDataItems = 0; fromIdxDataItems < FavoritesItemsView.Items.Count; fromIdxDataItems++) {
                        // Index in ListOfFavorites is assumed to match the index in the view,
                        // because the view is bound to that list.
                        if (FavoritesItemsView.SelectedItems.Contains(ListOfFavorites[fromIdxDataItems])) {
                            fromIdx.Add(fromIdxDataItems);
                        }
                    }
                } else if (e.DataItems != null) {
                    foreach (SMSCommandListItem item in e.DataItems) {
                        if (item.ValidCommand) {
                            int idx = -1;

                            for (int fromIdxDataItems = 0; fromIdxDataItems < FavoritesItemsView.Items.Count; fromIdxDataItems++) {
                                if (item.Instance.Command.CommandName.Equals(ListOfFavorites[fromIdxDataItems].Instance.Command.CommandName)) {
                                    idx = fromIdxDataItems;
                                    break;
                                }
                            }

                            // A command not yet a favourite is first requested as a new favourite;
                            // its index is the current count, meaning the end of the list.
                            if (0 > idx) {
                                fromIdx.Add(ListOfFavorites.Count);
                                MasterDialog.NotifyPropertyChanged(item.Instance.Command, "FavoriteAdd");
                            } else {
                                fromIdx.Add(idx);
                            }
                        }
                    }
                }

                if (fromIdx.Any()) {
                    // The move is only requested from the master dialog; the list changes when
                    // Favorites raises CollectionChanged.
                    MasterDialog.NotifyPropertyChanged(new Tuple<List<int>, int>(fromIdx, e.NewIndex), "FavoriteMove");
                }
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Set acceptable drag and drop types
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void OnListViewDragOver(object sender, DragEventArgs e) {
            // The command tree never accepts drops.
            if (sender is MultiselectTreeView) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            String[] formats = e.Data.GetFormats();
            if (formats.Length == 0) {
                return;
            }

            SMSCommandListItem[] items = e.Data.GetData(formats[0]) as SMSCommandListItem[];
            if (items == null || !items.Any()) return;

            // Sequence items cannot be dropped into favourites.
            if (items[0] is SequenceListItem) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            e.Effects = DragDropEffects.Copy;
        }

        /// <summary>
        /// Mark the drop event as handled if it has no effect
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void OnListViewDrop(object sender, DragEventArgs e) {
            if (e.Effects == DragDropEffects.None) {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// React to notifications of the master dialog and the send item.
        /// </summary>
        /// <param name="sender">The initiator of the event, usually a sequence item or switch</param>
        /// <param name="e">The real payload</param>
        private void OnPropertyChanged(Object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "CommandListChanged":
                    ReinitList();
                    // For "CommandListChanged" the sender is the command to select once the list
                    // is rebuilt, such as a newly created one.
                    PickCommand(sender as SequenceCommanderEditItem);
                    break;
                case "PickCommand":
                    PickCommand((sender as IInstanceHolder)?.Instance);
                    break;
                case "SendItem":
                    MasterDialog?.ResetStatus();
                    // Only acts on the send request from this control's own SendItem.
                    if (object.Equals(sender, this.SendItem) && MasterDialog != null && MasterDialog.Master != null) {
                        ExecResult result = new ExecResult();
                        result.Status = ResultStatus.Sending;

                        IList<SMSCommandListItem> items = this.TreeOfCommandsView.GetSelectedItems<SMSCommandListItem>();
                        // Selected favourites are merged with the tree selection; commands already
                        // selected in the tree are not added twice.
                        foreach (SMSCommandListItem sel in this.FavoritesItemsView.SelectedItems) {
                            if (!items.Contains(sel)) {
                                Boolean found = false;

                                foreach (SMSCommandListItem lI in items) {
                                    if (sel.Instance.Command.Equals(lI.Instance.Command)) {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found) {
                                    items.Add(sel);
                                }
                            }
                        }
                        if (items.Any()) {
                            foreach (SMSCommandListItem item in items) {
                                string ps = item["ParValue"];
                                // A command whose ParValue is set is refused and nothing is sent,
                                // even when other selected commands are valid.
                                if (!String.IsNullOrWhiteSpace(ps)) {
                                    MasterDialog.Warning(String.Format(Properties.Resources.err_CannotExecute, item.CmdName.Text, ps));
                                    return;
                                }
                            }
                            // A single command goes through the single-command path so its own
                            // value is sent; several are sent as one sequence.
                            if (items.Count == 1) {
                                SendSelectedCommand(items[0]);
                            } else {
                                SendSelectedCommandList(items);
                            }
                        }
                    }
                    break;
                case "CommanderResult":
                    HandleCommanderResult(sender as Tuple<SMSCommandSequenceOp, object, Tuple<bool, object>>);
                    break;
                case "ResetResult":
                    this.TraverseCommandTree(resetStatus);
                    foreach (FavoritesListItem lI in this.ListOfFavorites) {
                        lI?.SetStatus(null);
                    }
                    break;
                case "Settings":
                    // Subscribed here, when Settings are delivered, because Favorites may not
                    // exist at Init time.
                    MasterDialog.Favorites.CollectionChanged += Favorites_CollectionChanged;
                    break;
                case nameof(SequenceCommanderSettings.ShowFullListOfCommands):
                    ReinitList();
                    break;
            }
        }

        private void Favorites_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if ((e?.NewItems?.Count ?? 0) == 0) { return; }
                    // Only the first added name is handled; a multi-item Add would insert just one
                    // favourite.
                    addToFavorite(e.NewItems[0].ToString(), e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Move:
                    // ListOfFavorites mirrors Favorites index for index, so the same move applies.
                    ListOfFavorites.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if ((e?.OldItems?.Count ?? 0) == 0) { return; }
                    string[] names = new string[e.OldItems.Count];

                    for (int i = 0; i < e.OldItems.Count; i++) {
                        names[i] = e.OldItems[i].ToString();
                    }
                    removeFromFavorite(names);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
            FavoritesItemsView.Items.Refresh();
        }
        #endregion

        #region === item selection ===

        /// <summary>
        /// Find a command in the part view and select it.
        /// If nothing is found, do nothing. If the command found is
        /// already selected, nothing will be changed in the part view.
        /// </summary>
        /// <param name="instance">Command to find and select (same name is enough).</param>
        private void PickCommand(SequenceCommanderEditItem instance) {
            if (instance == null) { return; }
            IList<SMSCommandListItem> items = this.TreeOfCommandsView.GetItems<SMSCommandListItem>();

            foreach (SMSCommandListItem item in items) {
                if (item?.Instance?.Command != null
                    && Object.Equals(instance.Command.CommandName, item.Instance.Command.CommandName)) {

                    // An already selected item raises no selection change, so the notification is
                    // sent directly.
                    if (item.Equals(TreeOfCommandsView.SelectedItem)) {
                        MasterDialog.NotifyPropertyChanged(item, "SelectCommand");
                    } else {
                        TreeViewItem tvItem = TreeOfCommandsView.GetViewItem(item);
                        if (tvItem != null) {
                            this.TreeOfCommandsView.Select(tvItem, true);
                            tvItem.BringIntoView();
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Tell the external world the command selection has changed.
        /// </summary>
        /// <param name="sender">The sender, should be the treeview</param>
        /// <param name="e">The actual event data</param>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (MasterDialog == null) { return; }
            // Prevents re-entry when AdjustCmdListSelection changes the tree selection in response
            // to the favourites list.
            if (inSelectionChanged) { return; }

            try {
                inSelectionChanged = true;
                SMSCommandListItem item = (e.NewValue as TreeViewItem)?.DataContext as SMSCommandListItem;
                MasterDialog.NotifyPropertyChanged(item, "SelectCommand");
                AdjustFavoriteSelection(this.TreeOfCommandsView.GetSelectedItems<SMSCommandListItem>());
            } finally {
                inSelectionChanged = false;
            }
        }
        #endregion

        #region === button handlers ===

        /// <summary>
        /// Trigger export of the commands selected in the part view
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void Export_Click(object sender, RoutedEventArgs e) {
            if (MasterDialog?.Master == null) { return; }
            Cursor prevCursor = Window?.Cursor;
            try {
                if (Window != null) {
                    Window.Cursor = Cursors.WaitCursor;
                }
                MasterDialog.ResetInfo();

                List<String> files = new List<string>();
                foreach (SMSCommandListItem item in this.TreeOfCommandsView.GetSelectedItems<SMSCommandListItem>()) {
                    if (item.ValidCommand) {
                        files.Add(item.Instance.Command.CommandName);
                    }
                }
                if (files.Count == 0) {
                    MasterDialog.ErrorInfo(string.Format(Properties.Resources.wrnNoItemSelected, Properties.Resources.strOpExport));
                    return;
                }

                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = SmartFrame.Modules.DataPro.Commander.DataPro_Commander.scfFilter;
                saveFileDialog.DefaultExt = ".scf";

                Boolean? result = saveFileDialog.ShowDialog();
                if (result.HasValue && result.Value == true) {
                    MasterDialog.Master.exportCommandsToFile(saveFileDialog.FileName, files);
                }
            } catch {
                // do nothing
            } finally {
                if (Window != null) {
                    Window.Cursor = prevCursor;
                }
            }
        }

        /// <summary>
        /// Try to find a command in the selection or in QUBUS and create
        /// a new command duplicating found single command item or
        /// an appropriate section template for the command.
        /// If nothing is found, inform the user.
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void AddBtn_Click(object sender, RoutedEventArgs e) {
            if (MasterDialog == null) { return; }

            Cursor prevCursor = Window?.Cursor;
            try {
                if (Window != null) {
                    Window.Cursor = Cursors.WaitCursor;
                }
                string name = NewCmdName.Text;
                MasterDialog.ResetInfo();

                if (String.IsNullOrWhiteSpace(name)) {
                    MasterDialog.ErrorInfo(string.Format(Properties.Resources.errInvalidName, Properties.Resources.strCommand));
                    return;
                }

                // The text box is cleared only after a valid name is taken.
                NewCmdName.Text = string.Empty;

                SMSCommandListItem selItem = (TreeOfCommandsView.LastSelected?.DataContext as SMSCommandListItem);
                // The last selected tree command, if any, serves as the template for the new
                // command.
                SequenceCommanderEditItem newCmd = MasterDialog.CreateNewCommand(name, selItem?.Instance?.Command);
                if (newCmd != null) {
                    MasterDialog.NotifyPropertyChanged(newCmd, "CommandListChanged");
                }
            } catch {
                // do nothing
            } finally {
                if (Window != null) {
                    Window.Cursor = prevCursor;
                }
            }
        }

        /// <summary>
        /// Try to find a command by its full name and scroll the parts view
        /// to it and select it. This is repeated over subsequent press of
        /// the button as often as necessary. The search is failed if it hits
        /// its own starting point in the tree (crossing end of the list
        /// before if found nothing).
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void SearchBtn_Click(object sender, RoutedEventArgs e) {
            if (MasterDialog == null) { return; }

            String name = this.NewCmdName.Text;

            // Pressing Search again with unchanged text advances to the next match; new text
            // restarts at the first.
            if (name != this.lastNewCmdNameText) {
                this.searchOffset = 0;
                this.lastNewCmdNameText = name;
            } else {
                this.searchOffset++;
            }

            MasterDialog.ResetInfo();
            if (String.IsNullOrWhiteSpace(name)) {
                MasterDialog.ErrorInfo(string.Format(Properties.Resources.errInvalidName, Properties.Resources.strCommand));
                return;
            }
            SequenceCommanderEditItem instance = MasterDialog.findCommand(name, this.searchOffset);
            if (instance == null) {
                // After no further match the offset restarts, so the next press searches from the
                // beginning.
                this.searchOffset = 0;
                MasterDialog.ErrorInfo(string.Format(Properties.Resources.errCannotFind, name, Properties.Resources.strCommand));
                return;
            }
            MasterDialog.NotifyPropertyChanged(instance, "PickCommand");
        }

        /// <summary>
        /// Remove all commands currently selected in the parts view from QUBUS. If this
        /// concerns commands in sections, the sections will disappear if completely empty
        /// after command removal.
        /// </summary>
        /// <param name="sender">Needed to comply with event signature. Not used.</param>
        /// <param name="e">Needed to comply with event signature. Not used.</param>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e) {
            if (MasterDialog?.Master == null) { return; }
            // Only an explicit Yes proceeds; No and Cancel both abort.
            if (System.Windows.MessageBox.Show(Properties.Resources.wrn_DeleteCommands, Properties.Resources.wrn_DeleteCommandsHeader,
                MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes) { return; }

            Cursor prevCursor = Window?.Cursor;
            try {
                if (Window != null) {
                    Window.Cursor = Cursors.WaitCursor;
                }

                MasterDialog.ResetInfo();
                List<String> files = new List<string>();
                foreach (SMSCommandListItem item in this.TreeOfCommandsView.GetSelectedItems<SMSCommandListItem>()) {
                    if (item.ValidCommand) {
                        files.Add(item.Instance.Command.CommandName);
                    }
                }
                if (files.Count == 0) {
                    MasterDialog.ErrorInfo(string.Format(Properties.Resources.wrnNoItemSelected, Properties.Resources.strOpRemove));
                    return;
                }

                List<String> errors = new List<string>();
                foreach (string f in files) {
                    // Each command is purged in the dialog before removal; failed removals are
                    // collected and reported together.
                    MasterDialog.Purge(f);
                    if (!MasterDialog.Master.removeNamedCommand(f)) {
                        errors.Add(f);
                    }
                }

                // Rebuilds the list once after all removals rather than per command.
                MasterDialog.NotifyPropertyChanged(this, "CommandListChanged");
                // When the tree is empty the selection is cleared explicitly.
                if (!this.TreeOfCommandsView.GetItems<SMSCommandListItem>().Any()) {
                    MasterDialog.NotifyPropertyChanged(null, "SelectCommand");
                }
                if (errors.Any()) {
                    MasterDialog.Warning(string.Format(Properties.Resources.errCannotRemove, string.Join(", ", errors), Properties.Resources.strCommand));
                }
            } catch {
                // do nothing
            } finally {
                if (Window != null) {
                    Window.Cursor = prevCursor;
                }
            }
        }

        private void MoveToBegin_Click(object sender, RoutedEventArgs e) {
            this.MoveSelectedFavorites("FavoriteTop");
        }
        private void MoveUp_Click(object sender, RoutedEventArgs e) {
            this.MoveSelectedFavorites("FavoriteUp");
        }
        private void MoveDown_Click(object sender, RoutedEventArgs e) {
            this.MoveSelectedFavorites("FavoriteDown");
        }
        private void MoveToEnd_Click(object sender, RoutedEventArgs e) {
            this.MoveSelectedFavorites("FavoriteBottom");
        }
        private void Favorites_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (MasterDialog == null) { return; }
            // Prevents re-entry when AdjustFavoriteSelection changes this list in response to the
            // tree.
            if (inFavoritesSelectionChanged) { return; }

            try {
                this.inFavoritesSelectionChanged = true;
                if ((e.AddedItems?.Count ?? 0) > 0) {
                    // Only the first newly added item is announced as the current command.
                    SMSCommandListItem item = e.AddedItems[0] as SMSCommandListItem;
                    if (!string.IsNullOrWhiteSpace(item?.Instance?.Command?.CommandName ?? String.Empty)) {
                        MasterDialog.NotifyPropertyChanged(item, "SelectCommand");
                    }
                }
                AdjustCmdListSelection(this.FavoritesItemsView.SelectedItems);
            } finally {
                this.inFavoritesSelectionChanged = false;
            }
        }

        /// <summary>
        /// Make all the command list items realize this is the current status.
        /// This will notaffect Success or Indetermined result status items.
        /// </summary>
        /// <param name="status">Status to set</param>
        /// <param name="currStatus">Set only if actual current status is "currStatus" previous to this operation</param>
        private void setAllToStatus(ResultStatus status, ResultStatus? currStatus = null) {
            foreach (SMSCommandListItem item in TreeOfCommandsView.GetItems<SMSCommandListItem>()) {
                item?.ExchangeResultStatus(status, currStatus);
            }

            foreach (FavoritesListItem item in ListOfFavorites) {
                item?.ExchangeResultStatus(status, currStatus);
            }
        }

        /// <summary>
        /// Trigger execution of the selected commands (in one or more sections). The result (status) will be
        /// handled by <see cref="OnPropertyChanged(Object, PropertyChangedEventArgs)"/> for "CommanderResult"
        /// when the feedback event is triggered in SMSCommandsSequenceExecutor.
        /// </summary>
        /// <param name="commandsToSend">List of commands to be sent/executed, most probably commands in sections</param>
        private void SendSelectedCommandList(IList<SMSCommandListItem> commandsToSend) {
            ExecResult result = new ExecResult();
            result.Status = ResultStatus.Sending;

            List<object> selectedCommands = new List<object>();
            foreach (SMSCommandListItem lI in commandsToSend) {
                // yet another precaution
                if (lI != null && lI.ValidCommand) {
                    // A copy of the command is sent, paired with its item, so the worker thread
                    // does not use the shown command object.
                    selectedCommands.Add(new List<object> { new SmartFrame.Modules.View.SMSCommand.SMSCommand(lI.Instance.Command), lI.Instance.Item });
                    // Each sent command and its favourite counterpart show the indeterminate
                    // status until the result arrives.
                    lI.SetStatus(result);

                    foreach (FavoritesListItem fav in ListOfFavorites) {
                        if (lI.Instance.Command.CommandName.Equals(fav?.Instance?.Command?.CommandName)) {
                            fav.SetStatus(result);
                            break;
                        }
                    }
                }
            }

            if (0 < selectedCommands.Count) {
                new Thread(() =>
                {
                    // SendItem.Instance is read on the worker thread when it runs, so a target
                    // change before that affects this send.
                    MasterDialog.Master.sendNamedSequence(selectedCommands, SendItem.Instance.Item.Target, SendItem.Instance.Item.RWMode);
                }).Start(); // because sending can take some time, this step is externalized to another thread
            }
        }

        /// <summary>
        /// Send a command selected in the part view, expecting it not to be in a section. If the
        /// implicit method is used to set ParValue ("/ValueList/"), then this call will suffice,
        /// because it uses the given command list - which represents all of the command.
        /// </summary>
        /// <param name="item">Expected to contain a user command, thus not part of a selection.</param>
        private void SendSelectedCommand(SMSCommandListItem item) {
            if (item != null && item.ValidCommand) {
                ExecResult result = new ExecResult();
                result.Status = ResultStatus.Sending;
                item.SetStatus(result);

                foreach (FavoritesListItem fav in ListOfFavorites) {
                    if (item.Instance.Command.CommandName.Equals(fav?.Instance?.Command?.CommandName)) {
                        fav.SetStatus(result);
                        break;
                    }
                }

                new Thread(() =>
                {
                    // The item value is read on the worker thread at send time.
                    MasterDialog.Master.sendNamedCommand(new SmartFrame.Modules.View.SMSCommand.SMSCommand(item.Instance.Command), SendItem.Instance.Item.Target, SendItem.Instance.Item.RWMode, item.Instance.Item.Value);
                }).Start(); // because sending can take some time, this step is externalized to another thread
            }
        }

        /// <summary>
        /// Call back for command or command within section turned out not to be chargeable
        /// or having been charged and in case of section also list of commands in the section.
        /// </summary>
        /// <param name="tpl">First is the command (sequence) that has been done, second is additional info (list of commands in the section) if first is a section, third is always conatining the result status.</param>
        private void HandleCommanderResult(Tuple<SMSCommandSequenceOp, Object, Tuple<bool, Object>> tpl) {
            if (tpl == null) {
                return;
            }
            Boolean section = false;

            switch (tpl.Item1) {
                case SMSCommandSequenceOp.SendNamedSequence:
                    section = true;
                    break;

                case SMSCommandSequenceOp.SendNamedCommand:
                    // A single command result must carry a list payload; anything else is ignored.
                    if (!(tpl.Item2 is List<object>)) {
                        return;
                    }
                    break;

                default:
                    return;
            }

            Tuple<bool, object> result = tpl.Item3;
            List<object> nResults = result.Item2 as List<object>;

            // Without per-command results every still-indeterminate item is marked error or fail;
            // Item1 true means error with a warning.
            if (nResults == null || !nResults.Any()) {
                // this should NOT happen !
                setAllToStatus(result.Item1 ? ResultStatus.Warning : ResultStatus.Failed, ResultStatus.Sending);
                string msg = result.Item2 as String;
                if (result.Item1) {
                    MasterDialog?.Warning(msg);
                } else {
                    MasterDialog?.ErrorInfo(msg);
                }
            } else {
                Dictionary<string, DataPro_Commander.NamedResult> results = new Dictionary<string, DataPro_Commander.NamedResult>();
                // nResults is expected to hold at least three entries: index 0 goes to the status
                // update, index 2 holds the per-command results.
                DataPro_Commander.NamedResult sectionResult = View_SequenceCommander.UpdateNamedResult(results, nResults[2] as List<Tuple<string, ReadWriteModes, object>>);

                // Only items marked as sent are updated, so earlier results on other items stay.
                TraverseCommandTree(updateResultOfSentItem, results);
                foreach (FavoritesListItem item in ListOfFavorites) {
                    updateResultOfSentItem(item, results);
                }

                MasterDialog?.UpdateStatusResult(result.Item1, nResults[0], sectionResult, section);
            }
        }

        private void traverseCommandTree(object o, Action<SMSCommandListItem, Object> func, object par = null) {
            if (o is ObservableDictionary<string, object>) {
                foreach (object value in (o as ObservableDictionary<string, object>).Values) {
                    traverseCommandTree(value, func, par);
                }
            } else if (o is ItemCollection) {
                foreach (object value in (o as ItemCollection)) {
                    traverseCommandTree(value, func, par);
                }
            } else if (o is ObservableList<SMSCommandListItem>) {
                foreach (object value in o as ObservableList<SMSCommandListItem>) {
                    traverseCommandTree(value, func, par);
                }
            } else if (o is SMSCommandListItem) {
                func.Invoke(o as SMSCommandListItem, par);
            } else if (o is KeyValuePair<string, Object>) {
                // Tree items may arrive as dictionary entries; the entry value is traversed.
                traverseCommandTree((o as KeyValuePair<string, Object>?).Value.Value, func, par);
            }
        }

        private void updateResultOfSentItem(SMSCommandListItem lI, Object nResults) {
            if (lI == null || !lI.ValidCommand || !lI.HasBeenSent) {
                return;
            }

            var result = View_SequenceCommander.GetResult(lI.Instance.Command.CommandName, nResults as Dictionary<string, DataPro_Commander.NamedResult>);
            lI.SetStatus(result.Result);
        }

        private void resetStatus(SMSCommandListItem lI, object dummy = null) {
            lI?.SetStatus(null);
        }

        private void AdjustFavoriteSelection(IList<SMSCommandListItem> selectedCmds) {
            if (this.inFavoritesSelectionChanged) { return; }

            HashSet<String> selNames = new HashSet<string>();
            foreach (SMSCommandListItem cmd in selectedCmds) {
                String name = cmd?.Instance?.Command?.CommandName ?? string.Empty;

                // Only names that are favourites can be selected in the favourites list.
                if (!String.IsNullOrWhiteSpace(name) && this.MasterDialog.Favorites.Contains(name)) {
                    selNames.Add(name);
                }
            }

            for (int fromIdx = 0; fromIdx < this.FavoritesItemsView.Items.Count; fromIdx++) {
                SMSCommandListItem item = this.FavoritesItemsView.Items[fromIdx] as SMSCommandListItem;
                String name = item?.Instance?.Command?.CommandName ?? string.Empty;

                if (!String.IsNullOrWhiteSpace(name)) {
                    if (!selNames.Contains(name)) {
                        this.FavoritesItemsView.SelectedItems.Remove(item);
                    } else if (!this.FavoritesItemsView.SelectedItems.Contains(item)) {
                        this.FavoritesItemsView.SelectedItems.Add(item);
                    }
                }
            }
        }
        private void AdjustCmdListSelection(IList selectedFavorites) {
            if (this.inSelectionChanged) { return; }

            HashSet<String> selNames = new HashSet<string>();
            foreach (object cmd in selectedFavorites) {
                String name = (cmd as SMSCommandListItem)?.Instance?.Command?.CommandName ?? string.Empty;
                if (!String.IsNullOrWhiteSpace(name)) {
                    selNames.Add(name);
                }
            }

            foreach (SMSCommandListItem item in this.TreeOfCommandsView.GetItems<SMSCommandListItem>()) {
                String name = item?.Instance?.Command?.CommandName ?? string.Empty;
                if (!String.IsNullOrWhiteSpace(name)) {
                    if (!selNames.Contains(name)) {
                        this.TreeOfCommandsView.Deselect(item);
                    } else {
                        // Adds to the tree selection without clearing it, so matching commands
                        // across sections stay selected together.
                        this.TreeOfCommandsView.Select(item, false);
                    }
                }
            }
        }

        /// <summary>
        /// Add the command or template associated with the command to the end
        /// of the list of favorites.
        /// </summary>
        /// <param name="name">The full qualified name of the command to find.</param>
        /// <returns>Success - False means added item cannot be used.</returns>
        private bool addToFavorite(string name, int atPosition = -1) {
            SequenceCommanderEditItem instance = MasterDialog.findItem(name, true);
            // Sequences cannot be favourites; false lets ReinitFavorites drop the name.
            if (instance == null || instance.ValidSequence) {
                return false;
            }
            FavoritesListItem item = new FavoritesListItem();
            item.Init(instance, MasterDialog);
            item.SetFavoriteZuweisung(MasterDialog.Settings.ShowFullListOfCommands);

            // Out-of-range positions, including the default -1, append at the end.
            if (0 > atPosition || ListOfFavorites.Count <= atPosition) {
                ListOfFavorites.Add(item);
            } else {
                ListOfFavorites.Insert(atPosition, item);
            }
            return true;
        }

        /// <summary>
        /// Remove the commands or templates associated with the commands from the list
        /// of favorites.
        /// </summary>
        /// <param name="names">The full qualified names of the commands to remove from the list of favorites.</param>
        private void removeFromFavorite(params string[] names) {
            if (names == null || !names.Any()) { return; }

            // Iterates a copy because matches are removed from the list during the loop.
            foreach (FavoritesListItem item in ListOfFavorites.ToArray()) {
                if (!String.IsNullOrEmpty(item?.Instance?.Command?.CommandName)) {
                    if (names.Contains(item?.Instance?.Command?.CommandName)) {
                        ListOfFavorites.Remove(item);
                        // Removed from the list before disposal so the view never shows a disposed
                        // item.
                        item.Dispose();
                    }
                }
            }
        }

        private void MoveSelectedFavorites(string action) {
            if ((this.FavoritesItemsView?.SelectedItems?.Count ?? 0) == 0) {
                return;
            }

            List<int> fromIdx = new List<int>();
            for (int fromIdxDataItems = 0; fromIdxDataItems < this.FavoritesItemsView.Items.Count; fromIdxDataItems++) {
                if (this.FavoritesItemsView.SelectedItems.Contains(this.ListOfFavorites[fromIdxDataItems])) {
                    fromIdx.Add(fromIdxDataItems);
                }
            }

            // Sends selected indices in ascending order; the actual reordering happens via the
            // Favorites collection.
            this.MasterDialog.NotifyPropertyChanged(fromIdx, action);
        }

        #endregion
    }
}
