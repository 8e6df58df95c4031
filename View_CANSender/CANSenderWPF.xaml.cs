/*
 * A WPF control that lists and edits CAN commands held by a View_CANSender master and keeps them
 * in step with the module settings. Init attaches the master, then refreshes the editor layout and
 * clears the message line. Deinit releases the editor, the list and the master. Commands holds one
 * edit item per command, and Ensure and Purge keep it matched to Settings.CurrentCommands. The
 * click handlers move commands between this list, the master and files. Some property-change
 * notifications are intercepted to show errors and warnings in InfoLine, and UpdateStatusResult
 * turns a send outcome into such a message.
 */
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.SequenceCommander;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Modules.View.SequenceCommander.Controls;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.CANSender
{
    public partial class CANSenderWPF : System.Windows.Controls.UserControl, IBaseViewCommanderWPF, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Init and cleared by Deinit. Import, Load and Save return early while it is null.
        /// </summary>
        internal View_CANSender Master;

        public ICommanderCommandConnector CommandMaster => Master;
        public ICommanderSequenciesConnector SequenceMaster => Master;
        public bool IsTMC { get { return false; } }

        /// <summary>
        /// Reads the settings through the master. It yields null when the module's settings are not
        /// CANSenderSettings, which UpdateView treats as "hide the editor".
        /// </summary>
        internal SmartFrame.App.Settings.Module.View.CANSenderSettings Settings => (Master as SmartFrame.App.Module.SmartFrameModule).Settings as SmartFrame.App.Settings.Module.View.CANSenderSettings;

        [NonSerialized]
        public SmartFrame.Basic.ObservableList<SmartFrame.Modules.View.SequenceCommander.SequenceCommanderEditItem> Commands = new SmartFrame.Basic.ObservableList<SmartFrame.Modules.View.SequenceCommander.SequenceCommanderEditItem>();

        /// <summary>
        /// DataContext points at the control itself so XAML bindings resolve to properties such as
        /// BreakVisibility. The editor and the list receive this control before any master is
        /// attached.
        /// </summary>
        public CANSenderWPF()
        {
            this.DataContext = this;
            this.InitializeComponent();
            cmdEditor.Init(this);
            this.cmdList.Init(this);
        }

        /// <summary>
        /// Master must be assigned before UpdateView, because UpdateView reaches the settings
        /// through Master.
        /// </summary>
        public void Init(View_CANSender Master)
        {
            this.Master = Master;
            UpdateView();
            ResetInfo();
        }

        public void Deinit()
        {
            cmdEditor.Deinit();
            this.cmdList.Deinit();
            this.Master = null;
        }

        /// <summary>
        /// Re-reads the named command from the master. A command of type -2 or lower gets or
        /// refreshes its item; any other type, for example -1, is purged from the list and the
        /// settings. A name the master does not know changes nothing and raises no notification.
        /// </summary>
        internal void UpdateCommand(string name)
        {
            var cmd = Master.getNamedCommand(name);
            if (cmd != null)
            {
                if (cmd.CmdType <= -2)
                {
                    SequenceCommanderEditItem item = Ensure(cmd);
                    // Ensure returns null for an existing item that already has a valid sequence,
                    // so that item keeps its previous command.
                    if (item != null) { item.Command = cmd; }
                }
                else
                {
                    Purge(name);
                }

                NotifyPropertyChanged(this, "CommandListChanged");
            }
        }

        /// <summary>
        /// Handles names saved in the settings first and removes each from the master's list, so
        /// the second loop only sees master commands the settings do not yet know. A saved name the
        /// master does not list gives a null command, and Ensure then ignores it.
        /// </summary>
        internal void InitializeData()
        {
            List<string> list = new List<string>();

            IList<string> cmd_list = Master.getCommandList();
            if (cmd_list != null) { list.AddRange(cmd_list); }

            // collect available commands
            foreach (var cmd in Settings.CurrentCommands.Keys)
            {
                // Only names the master reports are fetched; any other saved name maps to null.
                var cmdOnCommander = list.Contains(cmd) ? Master.getNamedCommand(cmd) : null;
                list.Remove(cmd);
                SequenceCommanderEditItem item = Ensure(cmdOnCommander);
                if (item != null) { item.Command = cmdOnCommander; }
            }
            foreach (var cmd in list)
            {
                var cmdOnCommander = Master.getNamedCommand(cmd);
                SequenceCommanderEditItem item = Ensure(cmdOnCommander);
                if (item != null) { item.Command = cmdOnCommander; }
            }
            NotifyPropertyChanged(this, "CommandListChanged");
        }

        /// <summary>
        /// With a template, it returns a renamed copy made through the copy constructor. Otherwise
        /// it returns a fresh command of type -2, the highest type Ensure accepts, with placeholder
        /// CAN and device fields.
        /// </summary>
        public SmartFrame.Modules.View.SMSCommand.SMSCommand getNewCommand(string name, SmartFrame.Modules.View.SMSCommand.SMSCommand cmd = null)
        {
            SmartFrame.Modules.View.SMSCommand.SMSCommand can_cmd = null;
            if (cmd != null)
            {
                can_cmd = new Modules.View.SMSCommand.SMSCommand(cmd);
            }
            if (can_cmd != null)
            {
                can_cmd.CommandName = name;
                return can_cmd;
            }

            return new Modules.View.SMSCommand.SMSCommand() { CommandName = name, CmdType = -2, CANNumber = "$CAN", DeviceNumber = "$SENSORID" };
        }

        /// <summary>
        /// Scans in list order and skips items without a valid command. An exact match uses
        /// string.Equals, which is case-sensitive. When exact is false, the first case-insensitive
        /// prefix match also wins, even if an exact match comes later: with items "Motor1" then
        /// "mot", searching "mot" returns "Motor1".
        /// </summary>
        public SequenceCommanderEditItem findItem(string name, bool exact)
        {
            if (string.IsNullOrWhiteSpace(name)) { return null; }

            foreach (var item in Commands)
            {
                if (item.ValidCommand)
                {
                    if (name.Equals(item.Command.CommandName))
                    {
                        return item;
                    }
                    else if (!exact && !string.IsNullOrEmpty(item.Command.CommandName) && item.Command.CommandName.StartsWith(name, true, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for null commands or types above -2. An unknown name gets a new item
        /// appended, while an existing item with a valid sequence also yields null. The item then
        /// takes its sequence from the settings, or it gets a new SMSSequenceItem built from the
        /// command, which is stored back so the list and the settings hold the same object.
        /// </summary>
        public SequenceCommanderEditItem Ensure(SmartFrame.Modules.View.SMSCommand.SMSCommand cmd)
        {
            if (cmd == null || cmd.CmdType > -2) { return null; }

            SequenceCommanderEditItem item = findItem(cmd.CommandName, true);
            if (item == null)
            {
                item = new SequenceCommanderEditItem();
                item.Command = cmd;
                Commands.Add(item);
            }
            else
            {
                // only create it, if entry is not valid
                if (item.ValidSequence) { return null; }
            }

            if (Settings.CurrentCommands.ContainsKey(cmd.CommandName))
            {
                item.Item = Settings.CurrentCommands[cmd.CommandName];
            }
            else
            {
                if (item.Item == null) { item.Item = new SMSSequenceItem(cmd); }
                Settings.CurrentCommands[cmd.CommandName] = item.Item;
            }

            // A freshly linked item counts as matching its stored state.
            item.IsDirty = false;
            return item;
        }

        public SequenceCommanderEditItem Ensure(SmartFrame.App.Settings.Module.DataPro.SMSCommandSequence seq)
        {
            return null;
        }

        public int commandsCount()
        {
            return Commands.Count;
        }

        /// <summary>
        /// Drops the settings entry when present and the item with exactly this name.
        /// </summary>
        public bool Purge(string name)
        {
            // maybe not existing
            if (Settings.CurrentCommands.ContainsKey(name)) { Settings.CurrentCommands.Remove(name); }
            Commands.Remove(findItem(name, true));
            return true;
        }

        /// <summary>
        /// Clears the message line and asks for one file. The chosen name is resolved against the
        /// desktop path setting, and after a successful import it reloads through Load_Click so the
        /// list shows the imported commands.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (Master == null) { return; }

            ResetInfo();

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = false; dlg.Filter = SmartFrame.Modules.DataPro.Commander.DataPro_Commander.paramAndSCFFilter;

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                if (Master.importFromFile(FileUtil.GetExistingFileName(dlg.FileName, SmartFrame.App.Manager.SettingsManager.Instance.LoadDesktopFilePath)))
                {
                    Load_Click(sender, e);
                }
            }
        }
        /// <summary>
        /// Saves first so the exported file reflects the current edits. Only items that carry a
        /// command are exported, and no dialog opens when there are none.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Save_Click(sender, e);

            List<string> names = new List<string>();
            foreach (var item in Commands)
            {
                if (item.Command == null) { continue; }
                names.Add(item.Command.CommandName);
            }

            if (names.Count == 0) { return; }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = SmartFrame.Modules.DataPro.Commander.DataPro_Commander.scfFilter;
            dlg.DefaultExt = ".scf";

            bool? result = dlg.ShowDialog();
            if (result == true) { Master.exportCommandsToFile(dlg.FileName, names); }
        }

        /// <summary>
        /// Rebuilds items from the master and the settings. Ensure only appends names not yet
        /// listed, so existing items stay in place.
        /// </summary>
        private void Load_Click(object sender, RoutedEventArgs e)
        {
            if (Master == null) { return; }

            ResetInfo();

            InitializeData();
        }
        /// <summary>
        /// Hands every item's command back to the master. Items without a command are skipped.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (Master == null) { return; }

            ResetInfo();

            foreach (var item in Commands)
            {
                if (item.Command == null) { continue; }
                Master.updateNamedCommand(item.Command, false);
            }
        }

        #region NotifyProperties

        /// <summary>
        /// An inverted view of inSendCommand. The setter raises changes for the two visibilities
        /// derived from it: setting false makes BreakVisibility Visible and CommandVisibility
        /// Collapsed.
        /// </summary>
        public bool IsNotInSendCommand
        {
            get
            {
                return !inSendCommand;
            }
            set
            {
                inSendCommand = !value;
                NotifyPropertyChanged("BreakVisibility");
                NotifyPropertyChanged("CommandVisibility");
            }
        }
        /// <summary>
        /// The setter ignores values; visibility follows inSendCommand alone.
        /// </summary>
        public Visibility BreakVisibility
        {
            get
            {
                return inSendCommand ? Visibility.Visible : Visibility.Collapsed;
            }
            set
            {
            }
        }
        public Visibility CommandVisibility
        {
            get
            {
                return inSendCommand ? Visibility.Collapsed : Visibility.Visible;
            }
            set
            {
            }
        }
        private bool inSendCommand = false;

        /// <summary>
        /// Raises PropertyChanged with the caller's object as the event source, unless
        /// OnPropertyChanged_Handled consumes the name. That object can be a button, a string or a
        /// tuple.
        /// </summary>
        public void NotifyPropertyChanged(object sender, string info)
        {
            if (OnPropertyChanged_Handled(sender, info)) { return; }

            if (PropertyChanged != null) { PropertyChanged(sender, new PropertyChangedEventArgs(info)); }
        }
        /// <summary>
        /// Passes null as the sender, so an intercepted error or warning carries no text and ends
        /// up clearing the message line.
        /// </summary>
        internal void NotifyPropertyChanged(string info)
        {
            if (OnPropertyChanged_Handled(null, info)) { return; }

            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); }
        }

        /// <summary>
        /// Consumes only SendQueryError and SendQueryWarning, whose text goes to InfoLine instead
        /// of being raised. ShowEditDialog refreshes the layout and still returns false, so it is
        /// raised as well. The text comes from a string sender, the first element of a
        /// List&lt;object&gt;, or Item2 of the two tuple shapes.
        /// </summary>
        private bool OnPropertyChanged_Handled(object sender, string info)
        {
            if (string.IsNullOrEmpty(info))
            {
                return false;
            }
            switch (info)
            {
                case "SendQueryError":
                case "SendQueryWarning":
                case "ShowEditDialog":
                    {
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            string InfoText = sender as string;
            if (InfoText == null && sender is List<object>)
            {
                List<object> list = sender as List<object>;
                if (list.Count > 0)
                    InfoText = list[0] as string;
            }

            if (InfoText == null && sender is Tuple<bool, object>) { InfoText = (sender as Tuple<bool, object>).Item2 as string; }
            if (InfoText == null && sender is Tuple<bool, string, object>) { InfoText = (sender as Tuple<bool, string, object>).Item2; }

            switch (info)
            {
                case "SendQueryError":
                    {
                        // Invoke runs the update on the control's dispatcher thread and blocks
                        // until it finishes, because InfoLine belongs to that thread.
                        Dispatcher.Invoke((Action)(() => { ErrorInfo(InfoText); }));
                        return true;
                    }
                case "SendQueryWarning":
                    {
                        Dispatcher.Invoke((Action)(() => { Warning(InfoText); }));
                        return true;
                    }
                case "ShowEditDialog":
                    {
                        UpdateView();
                        break;
                    }
            }
            return false;
        }

        private void UpdateView()
        {
            // The editor and its splitter are shown only when settings exist and ShowEditDialog is
            // true.
            cmdEditor.Visibility = VerticalSplitter.Visibility = (Settings == null ? false : Settings.ShowEditDialog) ? Visibility.Visible : Visibility.Collapsed;
            this.InvalidateVisual();
        }

        public void ToggleButton_Click(object sender)
        {
            var button = sender as ToggleButton;

            SmartFrame.Modules.View.SequenceCommander.SequenceCommanderUtils.ToggleButtonClick(button);

            if (button != null) { NotifyPropertyChanged(button, "ToggleStateChanged"); }
        }

        internal double RestWidth
        {
            get
            {
                // The width left beside the editor: 800 - 250 = 550. A collapsed editor measures
                // 0, so the full width is returned.
                return this.ActualWidth - cmdEditor.ActualWidth;
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region messages
        public void ResetInfo()
        {
            Warning(null);
        }
        /// <summary>
        /// Blank text hides the line with Hidden, which keeps its layout space, and empties it.
        /// Other text is shown in the normal control text color.
        /// </summary>
        public void Warning(string info)
        {
            bool noInfo = string.IsNullOrWhiteSpace(info);
            if (noInfo) { info = string.Empty; }
            this.InfoLine.Visibility = noInfo ? Visibility.Hidden : Visibility.Visible;
            this.InfoLine.Foreground = System.Windows.SystemColors.ControlTextBrush;
            this.InfoLine.Text = info;
        }
        /// <summary>
        /// Shows the text in red; blank text falls back to clearing the line.
        /// </summary>
        public void ErrorInfo(string info)
        {
            if (string.IsNullOrWhiteSpace(info))
            {
                Warning(null);
            }
            else
            {
                this.InfoLine.Visibility = Visibility.Visible;
                this.InfoLine.Foreground = new SolidColorBrush(Colors.Red);
                this.InfoLine.Text = (info);
            }
        }
        /// <summary>
        /// Builds a "Delivered" result from the send outcome and passes it with finalResult to
        /// adjustNamedResult. A failed final result forces Failed. Succeeded shows the success
        /// text, plus the info when ShowSucceededInfo is set; Warning shows the warning prefix and
        /// info in red; any other status shows only the info in red.
        /// </summary>
        internal void UpdateStatusResult(bool succeeded, object resultPar, Modules.DataPro.Commander.DataPro_Commander.NamedResult finalResult, bool ShowSucceededInfo)
        {
            Modules.DataPro.Commander.DataPro_Commander.NamedResult current = new Modules.DataPro.Commander.DataPro_Commander.NamedResult() { Name = "Delivered", Result = new DataPro_Commander.ExecResult() };

            current.Result.Status = succeeded ? DataPro_Commander.ResultStatus.Succeeded : DataPro_Commander.ResultStatus.Failed;
            // A resultPar that is not a string counts as empty, so a failed send without text
            // reports the errSendingError resource.
            string InfoPar = resultPar as string ?? string.Empty;
            current.Result.Info = succeeded ? InfoPar : (string.IsNullOrWhiteSpace(InfoPar) ? Modules.View.SequenceCommander.Properties.Resources.errSendingError : InfoPar);
            View_SequenceCommander.adjustNamedResult(current, finalResult);
            if (finalResult.Result.Status == DataPro_Commander.ResultStatus.Failed)
            {
                current.Result.Status = DataPro_Commander.ResultStatus.Failed;
            }

            switch (current.Result.Status)
            {
                case DataPro_Commander.ResultStatus.Succeeded:
                    {
                        InfoPar = Modules.View.SequenceCommander.Properties.Resources.infSendingSucceeded + (ShowSucceededInfo ? System.Environment.NewLine + current.Result.Info : string.Empty);
                        this.Warning(InfoPar);
                        break;
                    }
                case DataPro_Commander.ResultStatus.Warning:
                    {
                        InfoPar = Modules.View.SequenceCommander.Properties.Resources.wrnSendingWarning + System.Environment.NewLine + current.Result.Info;
                        this.ErrorInfo(InfoPar);
                        break;
                    }
                default:
                    {
                        this.ErrorInfo(current.Result.Info);
                        break;
                    }
            }
        }
        #endregion
    }
}
