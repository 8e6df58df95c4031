/*
 * Shows one CommandListItem row for each SequenceCommanderEditItem in the master dialog's
 * Commands. Init must run first: it hooks OnPropertyChanged to the dialog and to the row list,
 * then builds the rows, and Deinit undoes the hooks and disposes the rows. OnPropertyChanged
 * dispatches by property name. SendItem sends the row's command on a background thread,
 * CommanderResult is passed to HandleCommanderResult, and CommandListChanged rebuilds the rows and
 * reselects the edited command. Selection changes go back to the dialog as SelectCommand.
 */
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SequenceCommander;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using static SmartFrame.Modules.DataPro.Commander.DataPro_Commander;
using static SmartFrame.Modules.View.SequenceCommander.View_SequenceCommander;

namespace SmartFrame.Modules.View.CANSender.Controls {
    /// <summary>
    /// Interaction logic for CommandList.xaml
    /// </summary>
    public partial class CommandList : UserControl {
        /// <summary>
        /// Source of the commands, target of selection and result notifications, and route for
        /// sending. It is null until Init and after Deinit.
        /// </summary>
        private CANSenderWPF MasterDialog;
        private Basic.ObservableList<CommandListItem> ListOfCommands = new Basic.ObservableList<CommandListItem>();

        public CommandList() {
            InitializeComponent();
        }

        public void Init(CANSenderWPF MasterDialog) {
            this.MasterDialog = MasterDialog;
            if (this.MasterDialog != null) {
                this.MasterDialog.PropertyChanged += OnPropertyChanged;
            }
            ListOfCommands.PropertyChanged += OnPropertyChanged;
            DataContext = null;

            ListOfCommandsView.ItemsSource = ListOfCommands;
            ReinitList();
        }

        public void Deinit() {
            if (MasterDialog != null) {
                MasterDialog.PropertyChanged -= OnPropertyChanged;
            }

            ListOfCommands.PropertyChanged -= OnPropertyChanged;
            clearListOfCommands();
            MasterDialog = null;
        }

        /// <summary>
        /// Remove all items from list of commands
        /// </summary>
        private void clearListOfCommands() {
            // The view is detached while the rows are disposed and removed, then reattached to the
            // same collection, now empty.
            ListOfCommandsView.ItemsSource = null;
            foreach (var cmd in ListOfCommands) {
                if (cmd is IDisposable) {
                    (cmd as  IDisposable).Dispose();
                }
            }
            ListOfCommands.Clear();
            ListOfCommandsView.ItemsSource = ListOfCommands;
        }

        /// <summary>
        /// Update list of all active commands from Commander Module
        /// </summary>
        private void ReinitList() {
            clearListOfCommands();
            // Without a master dialog the list stays empty.
            if (null == MasterDialog) { return; }
            // The typed foreach casts each entry of Commands, so an entry of another type throws
            // InvalidCastException.
            foreach (SequenceCommanderEditItem cmd in MasterDialog.Commands) {
                var commandListItem = new CommandListItem();
                commandListItem.Init(cmd, MasterDialog);
                ListOfCommands.Add(commandListItem);
            }
            ListOfCommandsView.Items.Refresh();
            // Selects the first row only when rows exist and nothing is selected (SelectedIndex
            // -1).
            if (0 < ListOfCommandsView.Items.Count && 0 > ListOfCommandsView.SelectedIndex) {
                ListOfCommandsView.SelectedIndex = 0;
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "SendItem": // Send individual message
                    CommandListItem listItem = sender as CommandListItem;
                    if (listItem != null && listItem.ValidCommand) {
                        // Sending runs on a new thread so the UI thread does not wait for
                        // sendNamedCommand. The lambda reads MasterDialog when the thread runs.
                        new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                            MasterDialog.Master.sendNamedCommand(listItem.Instance.Command, listItem.Instance.Item.Target,
                            listItem.Instance.Item.RWMode, listItem.Instance.Item.Value);
                        })).Start();
                    }
                break;
                case "CommanderResult":
                    // Handle Transmitter Result
                    HandleCommanderResult(sender as Tuple<SMSCommandSequenceOp, object, Tuple<bool, object>>);
                break;
                case "CommandListChanged": // Commands from Commander module was edited
                    var editMessage = sender as SequenceCommanderEditItem;

                    // The rebuild replaces every row, so the edited command is found again by
                    // comparing it with each row's Instance, and that row is selected. If none
                    // matches, the selection set by ReinitList stays.
                    ReinitList();
                    if (editMessage != null) {
                        for (int i = 0; i < ListOfCommandsView.Items.Count; ++i) {
                            var lci = ListOfCommandsView.Items[i] as CommandListItem;
                            if (lci != null && object.Equals(editMessage, lci.Instance)) {
                                ListOfCommandsView.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                break;
            }
        }

        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (null == MasterDialog) { return; }
            // The selected CommandListItem, or null, is passed as the sender of SelectCommand.
            MasterDialog.NotifyPropertyChanged(ListOfCommandsView.SelectedItem, "SelectCommand");
        }

        /// <summary>
        /// Handeling a command result - log it meanwhile - can be extended
        /// </summary>
        /// <param name="tpl"></param>
        private void HandleCommanderResult(Tuple<SMSCommandSequenceOp, object, Tuple<bool, object>> tpl) {
            bool sendInfo = false;
            if (null == tpl) { return; }
            // Only SendNamedCommand results are handled, so sendInfo is always true past this
            // point.
            if (SMSCommandSequenceOp.SendNamedCommand == tpl.Item1) {
                sendInfo = true;
            } else
                return;
            var val = tpl.Item3;
            var valData = val.Item2 as List<object>;
            // A payload that is not a non-empty List<object> is taken as a message. Item1 true
            // sends it to Warning and false to ErrorInfo; the text is null when the payload is not
            // a string.
            if (null == valData || !valData.Any()) {
                var text = val.Item2 as string;
                if (val.Item1) {
                    MasterDialog?.Warning(text);
                } else {
                    MasterDialog?.ErrorInfo(text);
                }
                return;
            }
            // valData[0] => SMS Command Name?
            // valData[1] => SMS Command Sequence
            // valData[2] => SMS Command results
            // Update memory with results
            NamedResult memoryResult = UpdateNamedResult(new Dictionary<String, NamedResult>(), valData[2] as List<Tuple<string, ReadWriteModes, object>>,
                    null);

            // valData needs at least three entries. Its third is merged into a fresh dictionary by
            // UpdateNamedResult, and its first goes to the dialog together with the success flag.
            MasterDialog?.UpdateStatusResult(val.Item1, valData[0], memoryResult, sendInfo);
        }

    }
}
