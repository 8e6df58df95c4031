/*
 * One row of the command list, bound to itself and wrapping a SequenceCommanderEditItem. Changes
 * on the item or on its Command are turned into notifications for the row's bindings, and the
 * value's FD data is updated to match. The send button raises SendItem once and, with a delay set,
 * repeats it through a DispatcherTimer. Init sets the master dialog before the item, and Dispose
 * stops the timer and unhooks the item.
 */
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SequenceCommander;
using SmartFrame.Modules.View.SequenceCommander.Controls;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SmartFrame.Modules.View.CANSender.Controls
{
    /// <summary>
    /// Interaction logic for CommandListItem.xaml
    /// </summary>
    [DebuggerDisplay("{Instance.Item.CommandName}")]
    public partial class CommandListItem : UserControl, INotifyPropertyChanged, IInstanceHolder, IDisposable {
        protected CANSenderWPF MasterDialog = null;
        protected SequenceCommanderEditItem instance = null;
        public SequenceCommanderEditItem Instance { 
            get { return instance; }
            // Setting an equal value does nothing, and an invalid item is stored as null. The
            // handler moves from the old item to the new one through the
            // INotifyPropertyChangedImpl cast. A self-sent Instance notification then lets
            // EditItem_PropertyChanged refresh the FD data.
            set {
                if (Object.Equals(instance, value))
                    return;
                if (value is SequenceCommanderEditItem && !value.Valid) {
                    value = null;
                }
                if (null != instance) {
                    ((INotifyPropertyChangedImpl)instance).PropertyChanged -= EditItem_PropertyChanged;
                }
                instance = value;
                if (null != instance) {
                    ((INotifyPropertyChangedImpl)instance).PropertyChanged += EditItem_PropertyChanged;
                }
                EditItem_PropertyChanged(this, new PropertyChangedEventArgs(nameof(Instance)));
            } 
        }

        /// <summary>
        /// This also needs MasterDialog, which is why Init sets it before Instance; without it, the
        /// setter's Instance notification would skip UpdateFD.
        /// </summary>
        public bool ValidInstance => null != Instance && null != MasterDialog && Instance.Valid;
        public bool ValidCommand => null != Instance && Instance.ValidCommand;
        public bool ValidSequence => false; //no sequence allowed within CAN messages

        /// <summary>
        /// Both flags only mirror the timer. Their setters discard values, so play state changes
        /// only through SendBatchBtn_Click.
        /// </summary>
        public bool IsPlaying { get { return Timer.IsEnabled; }  set { } }
        public bool IsPausing { get { return !IsPlaying; } set { } }
        private DispatcherTimer Timer = new DispatcherTimer();

        public System.Windows.Visibility DataVisibility {
            get {
                // Data is shown only for a valid command whose CmdType is -2.
                return ValidCommand && -2 == Instance.Command.CmdType ?
                    System.Windows.Visibility.Visible :
                    System.Windows.Visibility.Collapsed; 
            }
            set {}
        }

        /// <summary>
        /// Repeat period in milliseconds, used only when the Delay box is not blank.
        /// </summary>
        public int LoopInterval { get; set; }
        public CommandListItem() {
            InitializeComponent();
            this.DataContext = this;

            Timer.Tick += Timer_Tick;
        }

        public void Init(SequenceCommanderEditItem item, CANSenderWPF MasterDialog) {
            this.MasterDialog = MasterDialog;
            Instance = item;

            UpdateCommandDescription();
        }

        /// <summary>
        /// MasterDialog is cleared before Instance, so the setter's notification stops at the
        /// ValidInstance guard. Setting Instance to null also unhooks the edit item.
        /// </summary>
        public void Dispose() {
            Timer?.Stop();

            MasterDialog = null;
            DataContext = null;
            Instance = null;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        internal void NotifyPropertyChanged(Object sender, string info) {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(info));
        }

        protected void NotifyPropertyChanged(string info) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Setting Handled rejects the keystroke. The text as it would read after the input
            // must pass IsValidHex for 0x00 to 0xFF, and nothing is accepted without a valid
            // command.
            e.Handled = !ValidCommand || !HMIUtil.IsValidHex(HMIUtil.CombinedEditText(sender as TextBox, e.Text), 0x00, 0xFF);
        }

        private void OnPreviewInputLength(object sender, TextCompositionEventArgs e) {
            // The Length box uses the same scheme with a range of 1 to 8, and the Delay box below
            // uses 0 to 100000; input from any other box is rejected.
            e.Handled = !Length.Equals(sender) || !ValidCommand || !HMIUtil.IsValid(HMIUtil.CombinedEditText(sender as TextBox, e.Text), 0x01, 0x08);
        }

        private void OnPreviewInputLoop(object sender, TextCompositionEventArgs e) {
            e.Handled = !Delay.Equals(sender) || !ValidCommand || !HMIUtil.IsValid(HMIUtil.CombinedEditText(sender as TextBox, e.Text), 0, 100000);
        }

        private void EditItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Events are ignored unless the item and master dialog are set and valid and a
            // property name is given.
            if (!ValidInstance || null == sender || null == e || string.IsNullOrWhiteSpace(e.PropertyName))
                return;
            if (object.Equals(sender, Instance)) {
                if ("SelectCommand".Equals(e.PropertyName)) {
                    Instance.Item.Value.UpdateFD(Instance.Command);
                    NotifyPropertyChanged("Free");
                    NotifyPropertyChanged("FreeFD");
                    NotifyPropertyChanged("ValueEnabled");
                    NotifyPropertyChanged("ValueType");
                    NotifyPropertyChanged(nameof(DataVisibility));
                    UpdateCommandDescription();
                }
                return;
            } else if (object.Equals(sender, Instance.Command)) {
                switch (e.PropertyName) {
                    case "Length":
                        Instance.Item.Value.Length = Instance.Command.Length;
                        break;
                    // Matches names of exactly four characters made of FD and a number. FD03
                    // updates the value at index 3, while a name like FDxy fails TryParse and is
                    // ignored.
                    case string FDField when (e.PropertyName.Length == 4 && e.PropertyName.StartsWith("FD") && int.TryParse(e.PropertyName.Substring(2), out int index)):
                                Instance.Item.Value.UpdateFDValue(Instance.Command, index);
                        break;
                    case "CommandDescription":
                        UpdateCommandDescription();
                        break;
                    case "Format":
                        NotifyPropertyChanged("ValueType");
                        break;
                    case "ValueFixed":
                        NotifyPropertyChanged("Free");
                        NotifyPropertyChanged("FreeFD");
                        NotifyPropertyChanged("ValueEnabled");
                        break;
                    case "SendAsFree":
                    case "SendAsUAT":
                    case "UATFormatVersion":
                    case "CmdType":
                        NotifyPropertyChanged("Free");
                        NotifyPropertyChanged("FD");
                        NotifyPropertyChanged("ValueEnabled");
                        NotifyPropertyChanged("ValueType");
                        NotifyPropertyChanged(nameof(DataVisibility));
                        break;
                }
                return;
            } else if (object.Equals(sender, this)) {
                switch (e.PropertyName) {
                    case nameof(Instance):
                        Instance.Item.Value.UpdateFD(Instance.Command);
                        break;
                }

                return;
            }
        }

        /// <summary>
        /// Each tick raises SendItem, the same notification the send button raises once.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) {
            (sender as DispatcherTimer)?.Dispatcher.Invoke(new Action(() => {
                NotifyPropertyChanged("SendItem");
            }));
        }
        public void SendBatchBtn_Click(object sender, RoutedEventArgs e) {
            // The button toggles. A running loop is stopped; otherwise the item is sent at once
            // and, with a positive delay, repeated.
            if (Timer.IsEnabled) {
                Timer.Stop();
            }
            else {
                int loopDelay = 0;
                try {
                    loopDelay = string.IsNullOrWhiteSpace(Delay.Text) ? 0 : LoopInterval;
                }
                catch {
                }
                NotifyPropertyChanged("SendItem");
                if (0 < loopDelay) {
                    // Intervals are clamped to at least 100 ms. LoopInterval 50 gives 100 ms, 250
                    // stays 250 ms, and a blank Delay box gives 0, which means a single send.
                    loopDelay = Math.Max(loopDelay, 100);
                    Timer.Interval = TimeSpan.FromMilliseconds(loopDelay);
                    Timer.Start();
                }
            }
            // Raised in both branches so the play and pause bindings follow Timer.IsEnabled.
            NotifyPropertyChanged("IsPlaying");
            NotifyPropertyChanged("IsPausing");
        }

        private void UpdateCommandDescription() {
            if (null!=Instance) {
                // A blank description becomes null, which clears the tooltip on both the name
                // element and the whole row. With no Instance, the tooltips are left as they were.
                var desc = Instance.ValidCommand ? Instance.Command.CommandDescription : null;
                if (string.IsNullOrWhiteSpace(desc))
                    desc = null;
                CmdName.ToolTip = desc;
                this.ToolTip = desc;
            }
        }
    }
}
