/*
 * Shows one entry for each sequence of the master dialog, keeps the selection in step with the
 * dialog's notifications and starts sending the selected sequence. Init must run first: it stores
 * the dialog, subscribes to the PropertyChanged events of the dialog and the send line, and builds
 * the list. Deinit removes those subscriptions and disposes the entries. Adding, searching and
 * selecting become calls or notifications on the dialog. The shared OnPropertyChanged handler
 * answers them by rebuilding the list, selecting an entry or sending.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.SequenceCommander.Controls
{
    /// <summary>
    /// List of the named sequences: picks the one the sequence editor shows, adds and searches
    /// sequences by name and sends the selected one through the send line above it.
    /// </summary>
    public partial class SequenceList : UserControl
    {
        /// <summary>
        /// Null before Init and after Deinit, which is why the handlers that use it check it first.
        /// </summary>
        private SequenceCommanderWPF MasterDialog;

        public SequenceList()
        {
            InitializeComponent();
        }

        public void Init(SequenceCommanderWPF MasterDialog)
        {
            this.MasterDialog = MasterDialog;
            // Both subscriptions go to the same handler, which tells the events apart by property
            // name and sender.
            MasterDialog.PropertyChanged += OnPropertyChanged;
            SendItem.Init(SendItem.Instance, MasterDialog);
            SendItem.PropertyChanged += OnPropertyChanged;
            ReinitList();
        }

        public void Deinit()
        {
            if (MasterDialog != null)
                MasterDialog.PropertyChanged -= OnPropertyChanged;
            SendItem.PropertyChanged -= OnPropertyChanged;
            clearList();
            MasterDialog = null;
        }

        /// <summary>
        /// Each entry is disposed before the items are cleared, and the null-conditional call skips
        /// any item that is not a SequenceListItem.
        /// </summary>
        private void clearList()
        {
            foreach (var item in ListOfSequencesView.Items)
                (item as SequenceListItem)?.Dispose();
            ListOfSequencesView.Items.Clear();
        }

        /// <summary>
        /// Rebuilds from scratch, so the previous selection is lost; callers that want an entry
        /// selected afterwards call PickSequence.
        /// </summary>
        private void ReinitList()
        {
            clearList();
            foreach (var instance in MasterDialog.Sequences)
            {
                var item = new SequenceListItem();
                item.Init(instance, MasterDialog);
                ListOfSequencesView.Items.Add(item);
            }
        }

        /// <summary>
        /// Selects and scrolls to the first entry whose Instance equals the given item; a null or
        /// unmatched item leaves the selection as it is.
        /// </summary>
        private void PickSequence(SequenceCommanderEditItem instance)
        {
            if (instance == null)
                return;
            foreach (SequenceListItem item in ListOfSequencesView.Items)
            {
                if (object.Equals(item.Instance, instance))
                {
                    ListOfSequencesView.SelectedItem = item;
                    ListOfSequencesView.ScrollIntoView(item);
                    return;
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case SequenceCommanderUtils.SequenceListChanged:
                    ReinitList();
                    // When the sender is an edit item, such as a newly added sequence, it is
                    // selected in the rebuilt list; a sender of any other type gives null and
                    // nothing is picked.
                    PickSequence(sender as SequenceCommanderEditItem);
                    break;
                case SequenceCommanderUtils.PickSequence:
                    // The sender may be the edit item itself or an IInstanceHolder that holds one,
                    // so both are tried.
                    PickSequence(sender as SequenceCommanderEditItem ?? (sender as IInstanceHolder)?.Instance);
                    break;
                case SequenceCommanderUtils.SendItemInBatch:
                    // Only this control's own send line starts sending; SendItemInBatch from any
                    // other sender is ignored here.
                    if (object.Equals(sender, SendItem))
                        SendSelectedSequence();
                    break;
            }
        }

        private void SendSelectedSequence()
        {
            var item = ListOfSequencesView.SelectedItem as SequenceListItem;
            // Nothing is sent without a master, without a selected entry that holds a sequence, or
            // when the dialog's check for unsaved items returns true.
            if (MasterDialog?.Master == null || item == null || !item.ValidSequence || MasterDialog.NotAcceptedDirtyItems())
                return;
            MasterDialog.ResetStatus();
            MasterDialog.NotifyPropertyChanged(item, SequenceCommanderUtils.SendNamedSequence);
            // Name, target and mode are read on the UI thread, so the thread gets the values as
            // they were at the request; MasterDialog is read again inside the thread with null
            // checks because Deinit may have cleared it by then.
            string name = item.Instance.Sequence.SequenceName;
            var target = SendItem.Instance.Item.Target;
            var rwMode = SendItem.Instance.Item.RWMode;
            // sending can take some time, so it runs on another thread
            new Thread(() => MasterDialog?.Master?.sendNamedSequence(name, target, rwMode, null)).Start();
        }

        private void ListOfSequences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the selected entry, or null when the selection is cleared, as the sender of
            // SelectSequence.
            MasterDialog?.NotifyPropertyChanged(ListOfSequencesView.SelectedItem, SequenceCommanderUtils.SelectSequence);
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MasterDialog?.Master == null)
                return;
            MasterDialog.ResetInfo();
            string name = NewCmdName.Text;
            // Blank names are rejected; the name is trimmed before it is created, so "  A "
            // becomes "A".
            if (string.IsNullOrWhiteSpace(name))
            {
                MasterDialog.ErrorInfo(string.Format(Properties.Resources.errInvalidName, Properties.Resources.strSequence));
                return;
            }
            var instance = MasterDialog.CreateNewSequence(name.Trim());
            // A null result leaves the list as it is; otherwise the notification carries the new
            // item as sender, and when it reaches this control's handler the list is rebuilt and
            // that item selected.
            if (instance != null)
                MasterDialog.NotifyPropertyChanged(instance, SequenceCommanderUtils.SequenceListChanged);
        }

        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MasterDialog == null)
                return;
            MasterDialog.ResetInfo();
            string name = NewCmdName.Text;
            // The text goes to findSequence as typed, without trimming; a miss shows an error and
            // keeps the current selection.
            var instance = MasterDialog.findSequence(name);
            if (instance == null)
            {
                MasterDialog.ErrorInfo(string.Format(Properties.Resources.errCannotFind, name, Properties.Resources.strSequence));
                return;
            }
            PickSequence(instance);
        }
    }
}
