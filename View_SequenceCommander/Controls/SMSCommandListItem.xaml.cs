/*
 * A WPF row control that shows one SequenceCommanderEditItem, either a command or a sequence, with
 * its value, a value-type label, a read/write toggle, fixed flags and a coloured execution-status
 * marker. The control is its own DataContext, so the XAML binds straight to the properties here.
 * The Instance setter moves the PropertyChanged subscription to the new item, and
 * EditItem_PropertyChanged turns changes on that item, its Command or its Sequence into
 * re-notifications, UpdateRW and UpdateCommandDescription. Init must run after construction to
 * supply the dialog, since ValidInstance treats a missing dialog as invalid. Three subclasses
 * override the virtual visibilities, and Dispose detaches handlers and the error adorner.
 */
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.WPF.Controls.Behaviours;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static SmartFrame.Modules.DataPro.Commander.DataPro_Commander;


namespace SmartFrame.Modules.View.SequenceCommander.Controls
{
    [Serializable, DebuggerDisplay("{Instance.Item.CommandName}")]
    public partial class SMSCommandListItem : UserControl, INotifyPropertyChanged, IInstanceHolder, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Copied from MasterDialog.Master in Init. It is null before Init and after Dispose, and
        /// it is part of the ValidInstance check.
        /// </summary>
        protected View_SequenceCommander Master;

        /// <summary>
        /// Supplies Settings, IsTMC and ToggleButton_Click. It is null before Init and after
        /// Dispose, so anything that dereferences it must first pass ValidInstance or a
        /// short-circuit test.
        /// </summary>
        protected SequenceCommanderWPF MasterDialog;

        protected SequenceCommanderEditItem instance;

        /// <summary>
        /// The setter does nothing for an equal value and turns an item with Valid false into null.
        /// It unhooks the old item before hooking the new one, so only the current item reaches
        /// EditItem_PropertyChanged. Then it raises a synthetic "Instance" change with this as
        /// sender, which runs the last branch of EditItem_PropertyChanged, and refreshes the RW
        /// controls.
        /// </summary>
        public SequenceCommanderEditItem Instance
        {
            get { return instance; }
            set
            {
                if (Object.Equals(instance, value))
                {
                    return;
                }
                else if (value != null && !value.Valid)
                {
                    value = null;                               // Exiting is permitted and leads to an unaltered item
                }

                if(instance != null)
                {
                    // A new delegate for the same target and method compares equal, so this
                    // removes the handler added earlier.
                    instance.PropertyChanged -= new PropertyChangedEventHandler(EditItem_PropertyChanged);
                }

                instance = value;

                if (instance != null)
                {
                    instance.PropertyChanged += new PropertyChangedEventHandler(EditItem_PropertyChanged);
                }

                EditItem_PropertyChanged(this, new PropertyChangedEventArgs("Instance"));
                UpdateRW();
            }
        }

        /// <summary>
        /// This is also false until Init has set both dialog references. That is why Init assigns
        /// them before Instance.
        /// </summary>
        public bool ValidInstance
        {
            get { return (Instance != null) && (MasterDialog != null) && (Master != null) && Instance.Valid; }
        }

        public bool ValidCommand
        {
            get { return (Instance != null) && Instance.ValidCommand; }
        }

        public bool ValidSequence
        {
            get { return (Instance != null) && Instance.ValidSequence; }
        }

        protected virtual bool ShowTargetLine
        {
            get { return false; }
        }

        protected virtual bool ShowItemTargetLine
        {
            get { return ValidInstance && MasterDialog.Settings.ShowItemTargetLine; }
        }

        public virtual double NameMaxWidth
        {
            get { return 200; }
        }

        /// <summary>
        /// The getter returns empty without a valid command. When the value is not editable it
        /// returns the command's value instead of the item's, so a fixed value always shows the
        /// command's setting. The setter silently drops writes unless ValueEnabled is true.
        /// </summary>
        public string ParValue
        {
            set
            {
                if (ValueEnabled)
                {
                    Instance.Item.Value.ParValue = value;
                }
            }
            get
            {
                if (!ValidCommand)
                {
                    return string.Empty;
                }
                else if (!ValueEnabled)
                {
                    return Instance.Command.ParValue;
                }

                return Instance.Item.Value.ParValue;
            }
        }

        public string ValueType                             // Read-only type label; assigning it has no effect
        {
            // Maps the command's Format to a short label. f32 and VirtualFloat share "f32", and
            // any unlisted format gives an empty label.
            get
            {
                if(!(Instance?.ValidCommand ?? false))
                {
                    return string.Empty;
                }
                switch (Instance.Command.Format)
                {
                    case DataTypes.int8: return "i8";
                    case DataTypes.int16: return "i16";
                    case DataTypes.int32: return "i32";
                    case DataTypes.uint8: return "u8";
                    case DataTypes.uint16: return "u16";
                    case DataTypes.uint32: return "u32";
                    case DataTypes.int64: return "i64";
                    case DataTypes.uint64: return "u64";
                    case DataTypes.f32:
                    case DataTypes.VirtualFloat: return "f32";
                    case DataTypes.f64: return "f64";
                    default: return string.Empty;
                }
            }
            set { }
        }

        /// <summary>
        /// True only for a valid command whose ValueFixed is false. The empty setter discards
        /// assignments.
        /// </summary>
        public virtual bool ValueEnabled { get { return ValidCommand && !Instance.Command.ValueFixed; } set { } }

        /// <summary>
        /// The base ShowTargetLine returns false, so here this evaluates to Collapsed without
        /// touching MasterDialog. Visible needs ShowTargetLine to be true and a TMC dialog.
        /// </summary>
        public virtual Visibility CANVisibility
        {
            get
            {
                if (!ShowTargetLine || !MasterDialog.IsTMC)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set { }
        }

        public virtual Visibility DevVisibility
        {
            get
            {
                if (!ShowTargetLine || !MasterDialog.IsTMC)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set { }
        }

        /// <summary>
        /// These four default to Collapsed, and subclasses switch them on as their layout needs.
        /// </summary>
        public virtual Visibility FixedVisibility { get { return Visibility.Collapsed; } set { } }
        public virtual Visibility ModeVisibility { get { return Visibility.Collapsed; } set { } }
        public virtual Visibility RemoveVisibility { get { return Visibility.Collapsed; } set { } }
        public virtual Visibility RunVisibility { get { return Visibility.Collapsed; } set { } }

        /// <summary>
        /// Follows ShowTargetLine alone, so it is Collapsed with the base implementation.
        /// </summary>
        public virtual Visibility RunRWVisibility
        {
            get
            {
                if (ShowTargetLine)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set { }
        }

        public virtual Visibility ValueVisibility { get { return Visibility.Visible; } set { } }

        /// <summary>
        /// Visible only when both the fixed area and the value area are visible.
        /// SequenceEditorCommandItem has both visible but overrides this to Collapsed.
        /// </summary>
        public virtual Visibility FixedValueVisibility
        {
            get
            {
                if (FixedVisibility == Visibility.Visible && ValueVisibility == Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set { }
        }

        /// <summary>
        /// Hidden when there is no valid command or the command is UATFixed.
        /// </summary>
        public virtual Visibility Free
        {
            get
            {
                if (!ValidCommand || Instance.Command.UATFixed)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
            set { }
        }

        public virtual Visibility StatusVisibility { get { return Visibility.Visible; } set { } }

        /// <summary>
        /// Overwritten on every indexer lookup, so it holds only the result of the most recent
        /// validation.
        /// </summary>
        public string Error { get; set; } = string.Empty;

        /// <summary>
        /// The adorner work is deferred to the Loaded event. Before the Value box is in a visual
        /// tree, GetAdornerLayer can return null.
        /// </summary>
        public SMSCommandListItem()
        {
            InitializeComponent();
            DataContext = this;
            Loaded += new RoutedEventHandler(SMSCommandListItem_Loaded);
        }

        /// <summary>
        /// Order matters here. Both dialog references are set before Instance, because otherwise
        /// ValidInstance would be false and the setter's FD initialization and UpdateRW would both
        /// return early. ExecutionStatus starts Idle, so SetStatus() only clears the tooltip and
        /// leaves the marker unpainted. A non-TMC dialog widens the value box to at least 80.
        /// </summary>
        public virtual void Init(SequenceCommanderEditItem item, SequenceCommanderWPF MasterDialog)
        {
            this.MasterDialog = MasterDialog;
            this.Master = MasterDialog.Master;
            Instance = item;

            UpdateCommandDescription();
            SetStatus();

            if (!MasterDialog.IsTMC)
            {
                Value.MinWidth = 80;
            }
        }

        /// <summary>
        /// MasterDialog is cleared before Instance is set to null. The setter therefore still
        /// unhooks the old item, while its notification and UpdateRW return early on ValidInstance.
        /// Only the first adorner on Value is removed, which is the one added in the Loaded
        /// handler.
        /// </summary>
        public void Dispose()
        {
            if (MasterDialog != null)
            {
                this.MasterDialog.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.MasterDialog_PropertyChanged);
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.Value);
            Adorner[] Adorners = layer?.GetAdorners(this.Value);
            if (Adorners != null && Adorners.Any())
            {
                layer.Remove(Adorners[0]);
            }

            MasterDialog = null;
            DataContext = null;
            Instance = null;
            Master = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets the caller choose the sender of the event. The protected overload below always uses
        /// this.
        /// </summary>
        internal void NotifyPropertyChanged(Object sender, string info)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(info));
        }

        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Attaches an error adorner that reads this control's IDataErrorInfo for "ParValue". It
        /// then hooks TextChanged and calls the handler once so the adorner reflects the starting
        /// text.
        /// </summary>
        private void SMSCommandListItem_Loaded(object sender, RoutedEventArgs e)
        {
            AdornerLayer.GetAdornerLayer(this.Value)?.Add(new SimpleErrorAdorner(this.Value, "ParValue", this));
            Value.TextChanged += new TextChangedEventHandler(Value_TextChanged);
            Value_TextChanged(this, null);
        }

        /// <summary>
        /// Returns true when there is no valid command, or when the text that would result from the
        /// input is not hex in 0..255 according to HMIUtil. The result is the inverse of that
        /// check.
        /// </summary>
        public bool ValidateFreeFields(object sender, TextCompositionEventArgs e)
        {
            if (!ValidCommand)
            {
                return true;
            }

            return !HMIUtil.IsValidHex(HMIUtil.CombinedEditText(sender as TextBox, e.Text), 0, 255);
        }

        /// <summary>
        /// Same pattern as above, except the resulting text must pass HMIUtil.IsValid within 1..8.
        /// </summary>
        public bool ValidateLengthForFreeFields(object sender, TextCompositionEventArgs e)
        {
            if (!ValidCommand)
            {
                return true;
            }

            return !HMIUtil.IsValid(HMIUtil.CombinedEditText(sender as TextBox, e.Text), 1, 8);
        }

        /// <summary>
        /// Re-renders the adorners on Value so the error marker follows the text. It is also called
        /// with null arguments after Loaded and after a Format change.
        /// </summary>
        private void Value_TextChanged(object sender, TextChangedEventArgs e)
        {
            AdornerLayer.GetAdornerLayer(this.Value)?.Update(Value);
        }

        /// <summary>
        /// Only SequenceEditorCommandItem subscribes to this, in its Init. On "ToggleStateChanged"
        /// it copies the dialog-wide sendRWType state into the item's RW mode, using the path
        /// without the ValidInstance guard and without UpdateRW.
        /// </summary>
        protected void MasterDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (e.PropertyName == "ToggleStateChanged")
            {
                AdjustCmdRW(sendRWType, isItem: false);
            }
        }

        private void EditItem_PropertyChanged(object sender, PropertyChangedEventArgs e) // MVVMBUG - INotifyPropertyChanged bei Objekt-Property-Data nicht immer zuverlässig..
        {
            // Everything below dereferences Instance, Command or MasterDialog, so nothing runs
            // without a fully initialised row and a named property.
            if (!ValidInstance || sender == null || e == null || String.IsNullOrWhiteSpace(e.PropertyName))
            {
                return;
            }

            // The sender shows which object changed: the item itself, its Command, its Sequence,
            // or this control from the Instance setter.
            if (Object.Equals(sender, Instance))
            {
                // A new selection can change every command-dependent binding, so all of them are
                // re-raised and the RW and description views rebuilt.
                if ("SelectCommand".Equals(e.PropertyName) || "SelectSequence".Equals(e.PropertyName))    // Neuer SelectCommand oder neue SelectSequence
                {
                    if (ValidCommand) // Nach Löschaktion ist kein Command verfügbar
                    {
                        Instance.Item.Value.UpdateFD(Instance.Command);
                    }

                    NotifyPropertyChanged("Free");
                    NotifyPropertyChanged("FreeFD");
                    NotifyPropertyChanged("ValueEnabled");
                    NotifyPropertyChanged("ValueType");
                    NotifyPropertyChanged("ParValue");           // Value-Binding neu evaluieren
                    UpdateRW();
                    UpdateCommandDescription();
                }
            }
            else if (Object.Equals(sender, Instance.Command))
            {
                switch (e.PropertyName)
                {
                    // Keeps the item value's length in step with the command's length.
                    case "Length":
                        Instance.Item.Value.Length = Instance.Command.Length;
                        break;
                    default:
                        // C# switch labels are matched by value, not by order, so this default
                        // runs only for names not listed below.
                        int index;
                        // Accepts only "FD" followed by two parseable characters. For example
                        // "FD07" gives index 7 and updates that field, while "FD7" (length 3) and
                        // "FDx1" (parse fails) are ignored.
                        if (e.PropertyName.Length == 4 && e.PropertyName.StartsWith("FD") && Int32.TryParse(e.PropertyName.Substring(2), out index))
                        {
                            Instance.Item.Value.UpdateFDValue(Instance.Command, index);
                        }
                        break;
                    case "SequenceDescription":
                        UpdateCommandDescription();
                        break;
                    case "CommandDescription":
                        UpdateCommandDescription();
                        break;
                    case "ParValue":
                        NotifyPropertyChanged("ParValue");           // Value-Binding neu evaluieren
                        break;
                    // Validation depends on the format, so besides the label and value the error
                    // adorner is redrawn.
                    case "Format":
                        NotifyPropertyChanged("ValueType");
                        NotifyPropertyChanged("ParValue");
                        Value_TextChanged(this, null);
                        break;
                    // ValueFixed decides both ValueEnabled and whether ParValue reads from the
                    // command or from the item.
                    case "ValueFixed":
                        NotifyPropertyChanged("Free");
                        NotifyPropertyChanged("FreeFD");
                        NotifyPropertyChanged("ValueEnabled");
                        NotifyPropertyChanged("ParValue");
                        break;
                    // These change how the command is sent, which affects the free fields, the
                    // editability of the value and the RW display.
                    case "SendAsFree":
                    case "SendAsUAT":
                    case "UATFormatVersion":
                        NotifyPropertyChanged("Free");
                        NotifyPropertyChanged("FreeFD");
                        NotifyPropertyChanged("ValueEnabled");
                        NotifyPropertyChanged("ValueType");
                        NotifyPropertyChanged("ParValue");
                        UpdateRW();
                        break;
                    case "CmdType":
                        NotifyPropertyChanged("Free");
                        NotifyPropertyChanged("FreeFD");
                        NotifyPropertyChanged("ValueEnabled");
                        NotifyPropertyChanged("ValueType");
                        NotifyPropertyChanged("ParValue");                                  // Value-Binding neu evaluieren
                        UpdateRW();
                        break;
                    case "RWFixed":
                    case "ParReadWrite":
                        UpdateRW();                                   // RW-Visualisierung neu evaluieren
                        break;
                }
            }
            else if (Object.Equals(sender, Instance.Sequence))                          // Konsistenzsichernde Maßnahmen der Controls müssen von äußeren Anmeldungen unabhängig sein
            {
                // Sequences raise only description and RW changes that matter to this row.
                switch (e.PropertyName)
                {
                    case "SequenceDescription":
                        UpdateCommandDescription();
                        break;
                    case "RWFixed":
                    case "ParReadWrite":
                        UpdateRW();
                        break;
                }
            }
            else if (Object.Equals(sender, this) && "Instance".Equals(e.PropertyName))          // Durch Editor-Vorauswahl indiziertes Command initialisieren
            {
                // Reached through the setter's synthetic "Instance" notification. It fills the
                // item's FD values from the newly assigned command.
                if(ValidCommand)
                {
                    Instance.Item.Value.UpdateFD(Instance.Command);
                }
            }
        }
        
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog-wide send RW toggle is handled entirely by the dialog.
            if (Object.Equals(sender, sendRWType))
            {
                MasterDialog.ToggleButton_Click(sender);
                return;
            }
            else if (Object.Equals(sender, RWType))
            {
                if (!ValidInstance)
                {
                    return;
                }

                // A command- or sequence-level RWFixed locks the per-item toggle, matching the
                // disabled state set in UpdateRW.
                if(ValidCommand && Instance.Command.RWFixed)
                {
                    return;
                }
                else if(ValidSequence && ((SMSSequenceItem)Instance.Sequence).RWMode.RWFixed)
                {
                    return;
                }

                // The dialog handles the click first. AdjustCmdRW then maps the button's Tag into
                // the item's RW mode and refreshes the view.
                MasterDialog.ToggleButton_Click(sender);
                AdjustCmdRW(RWType, isItem: true);
            }
        }

        /// <summary>
        /// Raised as a property name so that PropertyChanged listeners can act on it. The same
        /// applies to "SendItem" below.
        /// </summary>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("RemoveItem");
        }

        private void SendBatchBtn_Click(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("SendItem");
        }

        private void RemoveFavorite_Click(object sender, RoutedEventArgs e)
        {
            // Forwards a removal request to the dialog, with the command as sender.
            MasterDialog.NotifyPropertyChanged(Instance.Command, "FavoriteRemove");
        }

        private void RWFixed_Changed(object sender, RoutedEventArgs e)
        {
            if (!ValidInstance)
            {
                return;
            }
            
            // The checkbox is enabled only when UpdateRW found no command- or sequence-level RW
            // lock.
            if(RWFixed.IsEnabled)
            {
                Instance.Item.RWMode.RWFixed = RWFixed.IsChecked.Value;                 // aktualisiert auch das Command
            }
        }

        private void ValueFixed_Changed(object sender, RoutedEventArgs e)
        {
            if (!ValidInstance)
            {
                return;
            }
            
            // A value that is no longer editable cannot have its fixed flag changed from here.
            if (ValueEnabled)
            { 
                Instance.Item.Value.ValueFixed = ValueFixed.IsChecked.Value;            // aktualisiert auch das Command
            }
        }

        /// <summary>
        /// Starts Idle. It is changed only through SetStatus and ExchangeResultStatus, which also
        /// repaint the marker.
        /// </summary>
        ResultStatus ExecutionStatus { get; set; } = ResultStatus.Idle;
        /// <summary>
        /// Succeeded maps to true, Failed and TimeOut map to false, and Idle, Sending and
        /// MethodExit map to null.
        /// </summary>
        public bool? ExecutionSuccessful
        {
            get
            {
                switch (ExecutionStatus)
                {
                    case ResultStatus.Succeeded: return true;
                    case ResultStatus.Failed:
                    case ResultStatus.TimeOut: return false;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// True only while the status is Sending.
        /// </summary>
        public bool HasBeenSent
        {
            get { return ExecutionStatus == ResultStatus.Sending; }
        }

        /// <summary>
        /// A null result means Idle with no info. The info tooltip is always applied, but the
        /// marker is repainted only when the status actually changes.
        /// </summary>
        public void SetStatus(ExecResult result = null)
        {
            var status = result?.Status ?? ResultStatus.Idle;
            setStatusInfo(result?.Info ?? string.Empty);

            if(status != ExecutionStatus)
            {
                ExecutionStatus = status;
                updateStatusMarker();
            }
        }

        /// <summary>
        /// Compare-and-set on the status. For example, (Succeeded, Sending) applies only if the
        /// status is currently Sending. It returns false when the reference status does not match
        /// or the new status equals the current one.
        /// </summary>
        public bool ExchangeResultStatus(ResultStatus newStatus, ResultStatus? refStatus = null)
        {
            if(refStatus != null && refStatus != ExecutionStatus)
            {
                return false;
            }
            if(newStatus ==  ExecutionStatus)
            {
                return false;
            }
            
            ExecutionStatus = newStatus;
            updateStatusMarker();
            return true;
        }

        /// <summary>
        /// Any status not listed leaves the background as it was.
        /// </summary>
        private void updateStatusMarker()
        {
            switch (ExecutionStatus)
            {
                case ResultStatus.Idle: Status.Background = Brushes.Transparent; break;
                case ResultStatus.Sending: Status.Background = Brushes.DodgerBlue; break;
                case ResultStatus.Succeeded: Status.Background = Brushes.LimeGreen; break;
                case ResultStatus.Failed: Status.Background = Brushes.Orange; break;
                case ResultStatus.TimeOut: Status.Background = Brushes.Red; break;
                case ResultStatus.MethodExit: Status.Background = Brushes.Pink; break;
            }
        }

        private void setStatusInfo(string info)
        {
            // Blank info gives a null tooltip, so no empty tooltip appears.
            Status.ToolTip = string.IsNullOrWhiteSpace(info) ? null : info;
        }
        /// <summary>
        /// Command branch: ParNumber must parse as an int and be a key of dic, otherwise int.Parse
        /// or the indexer throws. It writes one "Name : result" line per bool, joined with "\r"
        /// when there are several and a single unterminated line when there is exactly one.
        /// Sequence branch: for every bool in every list of every dictionary, it adds one line per
        /// sequence command, so 2 results and 3 commands give 6 lines.
        /// </summary>
        public string ToolTipDetails(Dictionary<int, List<bool>> dic, List<Dictionary<int, List<bool>>> dicSeq)
        {
            var reply = string.Empty;
            // This branch tests Command for null, not ValidCommand.
            if (Instance.Command != null)
            {
                int number = int.Parse(Instance.Command.ParNumber);
                foreach (var item in dic[number])
                {
                    string failedString = " " + (item == true ? SmartFrame.WPF.Controls.Properties.Resources.str_success : SmartFrame.WPF.Controls.Properties.Resources.str_failed);
                    if (dic[number].Count > 1)
                        reply = reply + (Instance.Command.CommandName + " :" + failedString) + "\r";
                    else
                        reply = Instance.Command.CommandName + " :" + failedString;
                }
            }
            else
            {
                List<bool> res = new List<bool>();
                for (int i = 0; i < dicSeq.Count; i++)
                {
                    for (int j = 0; j < dicSeq[i].Keys.Count; j++)
                    {
                        res = dicSeq[i].Values.ElementAt(j);
                        for (int k = 0; k < res.Count; k++)
                        {
                            string failedString = " " + (res[k] == true ? SmartFrame.WPF.Controls.Properties.Resources.str_success : SmartFrame.WPF.Controls.Properties.Resources.str_failed);
                            for (int l = 0; l < Instance.Sequence.Commands.Count; l++)
                            {
                                reply = reply + Instance.Sequence.Commands[l].CommandName + " : " + failedString + "\r";
                            }
                        }
                    }
                }
            }
            return reply;
        }

        private void UpdateCommandDescription()
        {
            // A command description is preferred, then a sequence description. Blank text becomes
            // null so no empty tooltip shows, and the result goes on both the name and the whole
            // row.
            if (Instance != null)
            {
                string tooltip = null;
                if (Instance.ValidCommand)
                {
                    tooltip = Instance.Command.CommandDescription;
                }
                else if (Instance.ValidSequence)
                {
                    tooltip = Instance.Sequence.SequenceDescription;
                }
                if (string.IsNullOrWhiteSpace(tooltip))
                {
                    tooltip = null;
                }

                this.CmdName.ToolTip = tooltip;
                this.ToolTip = tooltip;
            }
        }

        private void UpdateRW()
        {
            if (!ValidInstance)
            {
                return;
            }

            // The starting mode comes from the command, or from the sequence's RW mode, where null
            // falls back to undefined. ?: binds looser than ??, so the fallback applies only to
            // the sequence side.
            var ct = ValidCommand ? Instance.Command.ParReadWrite : ((SMSSequenceItem)Instance.Sequence).RWMode.ParReadWrite ?? ReadWriteModes.undefined;


            // When locked at command or sequence level, the checkbox is forced checked and both
            // controls are disabled, so the source's mode is shown. Otherwise the item's own fixed
            // flag applies, and its mode overrides when it has one.
            if (ValidCommand ? Instance.Command.RWFixed : ((SMSSequenceItem)Instance.Sequence).RWMode.RWFixed)
            {
                RWFixed.IsEnabled = false;
                RWFixed.IsChecked = true;
                RWType.IsEnabled = false;
            }
            else
            {
                RWFixed.IsChecked = Instance.Item.RWMode.RWFixed;
                RWFixed.IsEnabled = true;
                RWType.IsEnabled = true;

                if (Instance.Item.RWMode.ParReadWrite.HasValue)
                {
                    ct = Instance.Item.RWMode.ParReadWrite.Value;
                }
            }

            // Read-only maps to "Off", Write to "On" and undefined to "Auto"; any other mode
            // leaves the Tag as it was. AdjustCmdRW reads these same Tag strings.
            switch (ct)
            {
                case ReadWriteModes.ReadOnly: RWType.Tag = "Off"; break;
                case ReadWriteModes.Write: RWType.Tag = "On"; break;
                case ReadWriteModes.undefined: RWType.Tag = "Auto"; break;
            }

            NotifyPropertyChanged("ValueFixed");                                                    // Fallbacks für die Read-Enforcement durch UpdateRW

        }

        /// <summary>
        /// Inverse of the Tag mapping in UpdateRW: any Tag other than "Off" or "On", including
        /// "Auto" or null, becomes undefined. Only per-item clicks are guarded by ValidInstance and
        /// the enabled state, and only they refresh the view afterwards.
        /// </summary>
        private void AdjustCmdRW(ToggleButton btn, bool isItem)
        {
            if(isItem)
            { 
                if(!ValidInstance || !btn.IsEnabled)
                {
                    return;
                }
            }

            try
            {
                switch (btn.Tag as string)
                {
                    case "Off": Instance.Item.RWMode.ParReadWrite = ReadWriteModes.ReadOnly; break;
                    case "On": Instance.Item.RWMode.ParReadWrite = ReadWriteModes.Write; break;
                    default: Instance.Item.RWMode.ParReadWrite = ReadWriteModes.undefined; break;
                }
            }
            catch { }

            if(isItem)
            {
                UpdateRW();
            }
        }

        /// <summary>
        /// The IDataErrorInfo indexer that WPF queries with a property name. An empty string means
        /// no error.
        /// </summary>
        public string this[string propertyName]
        {
            get { return getErrorForProperty(propertyName); }
        }

        private string getErrorForProperty(string propertyName)
        {
            // Error is reset before any checks, so a stale message never survives a lookup.
            Error = string.Empty;

            if (!ValidCommand)
            {
                return Error;
            }

            // Only a non-blank ParValue is validated, and only when there is a valid command.
            if(propertyName == "ParValue" && !string.IsNullOrWhiteSpace(ParValue))
            {
                // The command Format is cast through byte to UATDataTypes, so this depends on the
                // two enums sharing the same underlying values.
                Error = StringValidationUtils.GetError(ParValue, (SMSInterfaceUtils.UATDataTypes)(byte)Instance.Command.Format);
            }

            return Error;
        }
    }

    /// <summary>
    /// Favourites row. The remove-favourite button is visible from construction, and the target
    /// columns, free fields and run RW toggle are hidden. These overrides replace only the getters,
    /// so the base's empty setters remain.
    /// </summary>
    public class FavoritesListItem: SMSCommandListItem
    {
        public FavoritesListItem()
        {
            RemoveFavorite.Visibility = Visibility.Visible;
        }

        public override Visibility CANVisibility { get { return Visibility.Collapsed; } }

        public override Visibility DevVisibility { get { return Visibility.Collapsed; } }

        public override Visibility Free { get { return Visibility.Collapsed; } }

        public override Visibility RunRWVisibility { get { return Visibility.Collapsed; } }

        public void SetFavoriteZuweisung(bool visible)
        {
            // Shows or collapses the remove-favourite button.
            RemoveFavorite.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Sequence row. Hidden keeps the top separator's layout space, unlike Collapsed. The name gets
    /// up to 400 width, and the value, target and free columns are hidden.
    /// </summary>
    public class SequenceListItem: SMSCommandListItem
    {
        public SequenceListItem()
        {
            TopSeparator.Visibility = Visibility.Hidden;
        }

        public override double NameMaxWidth
        {
            get { return 400; }
        }

        public override Visibility CANVisibility { get { return Visibility.Collapsed; } }

        public override Visibility DevVisibility { get { return Visibility.Collapsed; } }

        public override Visibility Free { get { return Visibility.Collapsed; } }

        public override Visibility ValueVisibility { get { return Visibility.Collapsed; } }

        public override Visibility RunRWVisibility { get { return Visibility.Collapsed; } }
    }

    /// <summary>
    /// Row used in the sequence editor. It shows remove, fixed, mode and value, but collapses the
    /// combined fixed-value area even though both of its parts are visible.
    /// </summary>
    public class SequenceEditorCommandItem: SMSCommandListItem
    {
        public SequenceEditorCommandItem()
        {
        }

        public override void Init(SequenceCommanderEditItem item, SequenceCommanderWPF MasterDialog)
        {
            base.Init(item, MasterDialog);
            // Subscribes after base.Init, when MasterDialog is set. Dispose in the base class
            // removes this handler.
            MasterDialog.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.MasterDialog_PropertyChanged);
        }

        /// <summary>
        /// These repeat the base class logic for CAN and Dev visibility.
        /// </summary>
        public override Visibility CANVisibility
        {
            get
            {
                if (!ShowTargetLine || !MasterDialog.IsTMC)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set { }
        }

        public override Visibility DevVisibility
        {
            get
            {
                if (!ShowTargetLine || !MasterDialog.IsTMC)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set { }
        }

        public override Visibility RemoveVisibility { get { return Visibility.Visible; } }

        public override Visibility FixedVisibility { get { return Visibility.Visible; } }

        public override Visibility ModeVisibility { get { return Visibility.Visible; } }

        public override Visibility RunRWVisibility { get { return Visibility.Collapsed; } }

        public override Visibility ValueVisibility { get { return Visibility.Visible; } }

        public override Visibility FixedValueVisibility { get { return Visibility.Collapsed; } }
    }

}
