/*
 * Edits one sequence-commander item held in Instance, binds it as DataContext and translates
 * between the widgets (type list, format list, read/write toggle tag, free-data rows) and the
 * command's fields. Init attaches to a master dialog, and its PropertyChanged notifications,
 * together with those of the current item, arrive in OnPropertyChanged. That handler selects a new
 * item, refreshes the favourite checkbox, or runs a plausibility check whose messages go back to
 * the master. Each accepted change of Instance or of the command type ends in Update, which
 * re-derives format, type-dependent visibility, free-data rows and the read/write tag. The buttons
 * load, save, save-as and remove commands through the master's CommandMaster, so Init must precede
 * their use and Deinit detaches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Documents;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App;
using static SmartFrame.Generic.Filter;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.View.SequenceCommander.Controls
{
    /// <summary>
    /// Logic to edit a sequence commander entity.
    /// </summary>
    public partial class SMSCommandEditor : UserControl, IDataErrorInfo
    {
        #region Members

        /// <summary>
        /// Maps the localized display names to data formats. ParFormat binds Key as its text and
        /// Value as its selected value. The display name keyed i32 maps to Int.
        /// </summary>
        public static Dictionary<string, DataTypes> TypeSelection = new Dictionary<string, DataTypes>() {
            { SMSCommand.Properties.Resources.enum_DataTypes_i32, DataTypes.Int },
            { SMSCommand.Properties.Resources.enum_DataTypes_f32, DataTypes.IEEE754Float },
            { SMSCommand.Properties.Resources.enum_DataTypes_u32, DataTypes.uint32 },
            { SMSCommand.Properties.Resources.enum_DataTypes_i8, DataTypes.int8 },
            { SMSCommand.Properties.Resources.enum_DataTypes_u8, DataTypes.uint8 },
            { SMSCommand.Properties.Resources.enum_DataTypes_i16, DataTypes.int16 },
            { SMSCommand.Properties.Resources.enum_DataTypes_u16, DataTypes.uint16 }
        };

        /// <summary>
        /// Owning dialog set by Init and cleared by Deinit; most handlers return early or use ?.
        /// while it is null.
        /// </summary>
        private IBaseViewCommanderWPF MasterDialog;

        /// <summary>
        /// Index of the last visible free-data row: -1 hides all rows and 0..7 shows rows Free0 up
        /// to FreeN; each row covers 8 bytes of FDData.
        /// </summary>
        private int fdGrid = 0;

        /// <summary>
        /// Holds the message of the most recent indexer query, since getErrorForProperty resets and
        /// rewrites it on every call.
        /// </summary>
        public string Error { get; set; } = string.Empty;

        #endregion

        /// <summary>
        /// Starts in the no-instance state that the Instance setter also produces: placeholder
        /// DataContext, disabled edit box and buttons dimmed to 0.6.
        /// </summary>
        public SMSCommandEditor()
        {
            DataContext = SequenceCommanderEditItem.EmptyEditItem;
            InitializeComponent();
            CmdEditBox.IsEnabled = false;
            Load.Opacity = RemoveBtn.Opacity = Save.Opacity = SaveAs.Opacity = 0.6;
            // The list position encodes the command type as index minus 3: FreeFD is -3, Free -2,
            // Par -1 and UATv1..UATv4 are 0..3, so the order must match CmdType.
            foreach (var type in new []{"FreeFD","Free","Par","UATv1","UATv2","UATv3","UATv4"}) {
                ParType.Items.Add(type);
            }
            // Index 2 is Par, type -1.
            ParType.SelectedIndex = 2;
            MsgType.ItemsSource = Enum.GetValues(typeof(MessageType));
            MsgType.SelectedIndex = 0;

            UpdateParType();

            ParFormat.ItemsSource = TypeSelection;
            ParFormat.DisplayMemberPath = nameof(KeyValuePair<string, DataTypes>.Key);
            ParFormat.SelectedValuePath = nameof(KeyValuePair<string, DataTypes>.Value);
            ParFormat.SelectedIndex = 0;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// A null dialog leaves the current attachment unchanged; otherwise it subscribes to the
        /// dialog's notifications and clears any selected item.
        /// </summary>
        public void Init(IBaseViewCommanderWPF MasterDialog)
        {
            if (MasterDialog == null)
                return;
            this.MasterDialog = MasterDialog;
            this.MasterDialog.PropertyChanged += OnPropertyChanged;
            Instance = null;
            // Save-as and the favourite checkbox only make sense for a SequenceCommanderWPF, which
            // provides CreateNewCommand and Favorites.
            setFavorite.Visibility = SaveAs.Visibility = MasterDialog is SequenceCommanderWPF ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Detaches from the dialog and drops the item, which also removes the item's subscription
        /// through the Instance setter.
        /// </summary>
        public void Deinit()
        {
            if (MasterDialog != null)
                MasterDialog.PropertyChanged -= OnPropertyChanged;
            Instance = null;
            MasterDialog = null;
        }

        /// <summary>
        /// Receives notifications from the master dialog, from the current item and from the
        /// Instance setter itself; names not listed fall to the plausibility check.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectCommand":
                    if (object.Equals(sender, Instance))
                    {   // Show one item details
                        // Setting null first forces the bindings to re-read the same object;
                        // assigning the same reference again would not refresh them.
                        DataContext = null;
                        DataContext = Instance;
                    }
                    else
                    {
                        // A sender that is not an IInstanceHolder yields true here and clears
                        // Instance; a holder with an invalid command leaves the current selection
                        // untouched.
                        var holder = sender as IInstanceHolder;
                        if (holder?.ValidCommand ?? true)
                            Instance = holder?.Instance;
                    }
                    break;
                case "ShowFullListOfCommands":
                case "FavoritesChanged":
                    updateSetFavorites();
                    break;
                case "IsDirty":  // Do not check for this event
                    break;
                default:
                    // The Instance setter calls this with itself as sender, which is not an
                    // SMSCommand, so the check returns at once for that case.
                    CheckCommandPlausibility(sender as SMSCommand.SMSCommand);
                    break;
            }
        }

        /// <summary>
        /// Recomputes every derived view state; the order matters because UpdateParType may change
        /// ParType before UpdateFDData reads it.
        /// </summary>
        private void Update()
        {
            UpdateFormat();
            UpdateParType();
            UpdateFDData();
            UpdateRW();
            updateSetFavorites();
            // Hidden rather than Collapsed keeps the layout space of the device-id fields.
            if (MasterDialog != null && !MasterDialog.IsTMC)
                defDevId.Visibility = lblDevId.Visibility = Visibility.Hidden;
        }

        private void updateSetFavorites()
        {
            var seqComm = MasterDialog as SequenceCommanderWPF;
            // Unchecked when the dialog is not a SequenceCommanderWPF or the item has no command
            // name.
            setFavorite.IsChecked = seqComm?.Favorites.Contains(Instance?.Command?.CommandName ?? string.Empty) == true;
            setFavorite.Visibility = seqComm?.Settings.ShowFullListOfCommands == true
                && 0 < (seqComm?.commandsCount() ?? 0)
                && !string.IsNullOrWhiteSpace(Instance?.Command?.CommandName ?? string.Empty)
                    ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Selects the ParFormat entry whose value equals the command's Format, or the first entry
        /// (the Int one) when no valid command is loaded or no entry matches.
        /// </summary>
        protected void UpdateFormat()
        {   // only updates on changes
            if (Instance?.ValidCommand ?? false)
            {   // only once
                DataTypes format = Instance.Command.Format;
                for (int i = 0; i < ParFormat.Items.Count; i++)
                {
                    try
                    {
                        // Items come from TypeSelection, so each is a KeyValuePair and the
                        // nullable cast succeeds; the catch only guards unexpected item types.
                        if (((ParFormat.Items[i]) as KeyValuePair<string, DataTypes>?)?.Value == format)
                        {
                            ParFormat.SelectedIndex = i;
                            return;
                        }
                    }
                    catch { }
                }
            }
            ParFormat.SelectedIndex = 0;
        }

        /// <summary>
        /// Sets the type list from the command, then shows or hides fields for the resulting type,
        /// with -1 used when nothing is selected.
        /// </summary>
        protected void UpdateParType()
        {
            // CmdType -1 (Par) maps back to index 2, the inverse of the index minus 3 rule.
            if (Instance?.ValidCommand ?? false)
                ParType.SelectedIndex = Instance.Command.CmdType + 3;
            var parType = 0 <= ParType.SelectedIndex ? ParType.SelectedIndex - 3 : -1;

            // The two free types (-3 and -2) have no action, parameter number, format or
            // fixed-value fields, and their value label reads as an identifier.
            var visParam = parType == -2 || parType == -3 ? Visibility.Collapsed : Visibility.Visible;

            lValue.Content = parType == -2 || parType == -3 ? Properties.Resources.lblIdent : Properties.Resources.lblValue;
            Action.Visibility = visParam;
            lAction.Visibility = visParam;
            ParNr.Visibility = visParam;
            lParNr.Visibility = visParam;
            ParFormat.Visibility = visParam;
            ValueFixed.Visibility = visParam;
            // Length is shown for both free types but editable only for Free (-2); FreeFD derives
            // it from the number of rows.
            lLength.Visibility = Length.Visibility = parType <= -2 ? Visibility.Visible : Visibility.Collapsed;
            Length.IsEnabled = parType == -2;

            // The read/write toggle is hidden only for UATv4 (3) and greyed out for both free
            // types, whose mode AdjustCmdType forces to Write.
            RWFixed.Visibility = RWType.Visibility = parType < 3 ? Visibility.Visible : Visibility.Collapsed;
            RWFixed.IsEnabled = RWType.IsEnabled = parType > -2;

            FreeFD.Visibility = parType == -3 ? Visibility.Visible : Visibility.Collapsed;
            UpdateFDData();
            UAT3Data.Visibility = parType == 2 ? Visibility.Visible : Visibility.Collapsed;
            // UATv2 and higher show the UAT2 index block, UATv3 (2) additionally the UAT3 block;
            // the byte separators i3 and i4 are hidden only for UATv4.
            UAT2Data.Visibility = parType >= 1 ? Visibility.Visible : Visibility.Collapsed;

            var visiSep = parType != 3 ? Visibility.Visible : Visibility.Collapsed;  // Byte separator in UAT2
            labeli3.Visibility = i3.Visibility = labeli4.Visibility = i4.Visibility = visiSep;
            li1.Visibility = UAT2Data.Visibility;
            li5.Visibility = UAT3Data.Visibility;
        }

        /// <summary>
        /// Mirrors the command's read/write mode into the toggle's Tag; any other mode leaves the
        /// Tag as it was.
        /// </summary>
        private void UpdateRW()
        {
            if (Instance == null)
                return;
            switch (Instance.Command.ParReadWrite)
            {
                case ReadWriteModes.ReadOnly:
                    // The toggle tag names are shifted against the modes: ReadOnly shows "Off", Write
                    // shows "On" and WriteRead shows "Auto". RWModeOfTag reverses this mapping, so the
                    // two must change together.
                    RWType.Tag = "Off";  // Inverted type as true otherwise ...
                    break;
                case ReadWriteModes.Write:
                    RWType.Tag = "On";  // Automatic is on for read
                    break;
                case ReadWriteModes.WriteRead:
                    RWType.Tag = "Auto";
                    break;
            }
        }

        private static ReadWriteModes RWModeOfTag(string tag) {
            switch (tag) {
                case "Off":
                    return ReadWriteModes.ReadOnly;
                case "On":
                    return ReadWriteModes.Write;
                // Any unknown or null tag, including "Auto", maps to WriteRead.
                default:
                    return ReadWriteModes.WriteRead;
            }
        }

        /// <summary>
        /// Reads the Tag after the toggle changed it and writes the mode back into the command,
        /// then re-syncs the Tag from the stored mode.
        /// </summary>
        private void AdjustCmdRW()
        {
            try {
                if (Instance != null)
                    Instance.Command.ParReadWrite = RWModeOfTag(RWType.Tag as string);
            }
            catch { /* Occurs during initialization */ }

            UpdateRW();
        }

        /// <summary>
        /// Writes the chosen type into the command and normalises Length and the free-data buffer
        /// for it.
        /// </summary>
        private void AdjustCmdType()
        {   //  Will call Update() after adjust
            if (Instance?.ValidCommand ?? false)
            {
                Instance.Command.CmdType = 0 <= ParType.SelectedIndex ? ParType.SelectedIndex - 3 : -1;
                // Both free types always send a fixed value in write mode.
                if (Instance.Command.CmdType < -1)
                {
                    Instance.Command.ValueFixed = true;
                    Instance.Command.ParReadWrite = ReadWriteModes.Write;
                }
                switch(Instance.Command.CmdType) {
                    // Length 0 becomes 8, then AdjustFDData rounds Length up to whole rows; e.g.
                    // Length 10 gives fdGrid (10-1)/8 = 1, so Length becomes 16 and rows 2..7 are
                    // zeroed silently.
                    case -3: // Free data pattern
                        if(Instance.Command.Length == 0)
                            Instance.Command.Length = 8;
                        fdGrid = (Instance.Command.Length - 1) / 8;
                        AdjustFDData(false);
                        break;
                    // Free is capped to one 8-byte row: any Length from 0 to 8 gives fdGrid 0, and
                    // rows 1..7 are zeroed without notification.
                    case -2: // Free fixed with length
                        if(Instance.Command.Length > 8)
                            Instance.Command.Length = 8;
                        fdGrid = (Instance.Command.Length - 1) / 8;
                        for(var i = fdGrid + 1; i < 8; ++i)
                            FdReset(i, false);
                        break;
                    // Par and UAT types carry no free-data length.
                    default: // Tag/FieldDesignator/Parameter
                        Instance.Command.Length = 0;
                        break;
                }
            }
            Update();
        }

        /// <summary>
        /// Makes Length equal to the visible rows times 8 and zeroes every row past fdGrid; e.g.
        /// fdGrid 2 gives Length 24 and clears rows 3..7.
        /// </summary>
        private void AdjustFDData(bool notifyChanged = true)
        {
            Instance.Command.Length = (fdGrid + 1) * 8;
            for (var i = fdGrid + 1; i < 8; ++i)
                FdReset(i, notifyChanged);
        }

        /// <summary>
        /// Derives fdGrid from Length; C# integer division truncates toward zero, so Length 0 and
        /// Length 8 both give row 0, Length 9 gives 1 and Length 64 gives 7.
        /// </summary>
        private void UpdateFDData()
        {
            // Index 2 and above are Par and UAT types, which have no free-data rows.
            if (2 <= ParType.SelectedIndex || !(Instance?.ValidCommand ?? false))
                fdGrid = -1;
            else fdGrid = (Instance.Command.Length - 1) / 8;

            updateFDVisibility();
        }

        /// <summary>
        /// Shows rows Free0 through the row at fdGrid; with fdGrid -1 every row is collapsed.
        /// </summary>
        private void updateFDVisibility()
        {
            Free0.Visibility = 0 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
            Free1.Visibility = 1 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
            Free2.Visibility = 2 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
            Free3.Visibility = 3 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
            Free4.Visibility = 4 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
            Free5.Visibility = 5 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
            Free6.Visibility = 6 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
            Free7.Visibility = 7 <= fdGrid ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A new byte[8] starts as zeros and serves as the source for clearing one row.
        /// </summary>
        internal static byte[] emptyRow = new byte[8];
        /// <summary>
        /// Rows outside 0..7 are ignored; otherwise FDData must hold at least (row+1)*8 bytes or
        /// Buffer.BlockCopy throws.
        /// </summary>
        private void FdReset(int FDRow, bool notifyChange = true)
        {
            if (FDRow < 0 || 7 < FDRow)
                return;
            // Converts the row number into its byte offset, e.g. row 3 starts at byte 24.
            FDRow *= 8;
            Buffer.BlockCopy(emptyRow, 0, Instance.Command.FDData, FDRow, 8);
            if(notifyChange)
                Instance.Command.NotifyFDDataChanged(FDRow, 8);
        }

        /// <summary>
        /// Collects every problem of the command as one text line each; an empty result clears the
        /// master's info, otherwise the text is sent as a SendQueryError notification.
        /// </summary>
        private void CheckCommandPlausibility(SMSCommand.SMSCommand cmd)
        {
            if (cmd == null)
                return;
            StringBuilder bldr = new StringBuilder();
            // When the command's CAN list is not the use-any case, it is merged with a white list
            // of the currently known bus numbers below 1000; a merge without any match produces a
            // warning.
            var cans = Generic.Filter.GetCANList(cmd.CANNumber);
            if (!Generic.Filter.IsUseAny(cans)) {
                var currentCANList = new List<int>();
                foreach (uint val in SmartFrame.App.Manager.ModuleManager.Instance.HWMonitor.CANBusNumbers) {
                    if (val < 1000)
                        currentCANList.Add(Convert.ToInt32(val));
                }
                currentCANList.Add(555);
                cans = SmartFrame.Generic.Filter.MergeLists(cans, new Tuple<ListType, List<int>>(ListType.WhiteList, currentCANList));
                if (Generic.Filter.IsNoMatch(cans)) {
                    bldr.AppendLine(string.Format(Properties.Resources.wrnCHNotAccessible, cmd.CANNumber));
                }
            }
            // These two device placeholders skip parsing; any other value must pass
            // ParseDeviceNumber.
            if (!"$SENSORID".Equals(cmd.DeviceNumber) && !"$TMIB_Obsolete".Equals(cmd.DeviceNumber)) {
                try {
                    SMSCommand.CommandUtil.ParseDeviceNumber(cmd.DeviceNumber);
                } catch (Exception e) {
                    bldr.AppendLine($"DeviceNumber: {e.Message}");
                }
            }
            // For every type except the two free ones, uint32 and Int values must fit 32
            // bits.
            if(-2 < cmd.CmdType) {
                // Only uint32 and Int are checked here; the other formats are not range-checked in
                // this method.
                if(cmd.Format == DataTypes.uint32 || cmd.Format == DataTypes.Int) {
                    try {
                        SMSCommand.CommandUtil.ParseToXBitValue(cmd.ParValue, out int val, 32, "ParValue");
                    } catch(Exception e) {
                        bldr.AppendLine(e.Message);
                    }
                }
            }
            switch(cmd.CmdType) {
                //  Type tag and field
                case -1:
                    // Par type: action and parameter number must each parse as a byte.
                    try {
                        SMSCommand.CommandUtil.ParseToByte(cmd.ParAction, out byte valueA);
                    } catch (Exception e) {
                        bldr.AppendLine($"ParAction: {e.Message}");
                    }
                    try {
                        SMSCommand.CommandUtil.ParseToByte(cmd.ParNumber, out byte valueN);
                    } catch (Exception e) {
                        bldr.AppendLine($"ParNumber: {e.Message}");
                    }
                    break;
                //  Type parameter message
                case 0:
                case 1:
                case 2:
                    // UATv1 to UATv3: ParNumber is parsed once against 10 bits and once against 16
                    // bits, each failure adding its own line.
                    try {
                        SMSCommand.CommandUtil.ParseToXBitValue(cmd.ParNumber, out int valueN, 10, "ParNumber");
                    } catch (Exception e) {
                        bldr.AppendLine(e.Message);
                    }
                    try {
                        SMSCommand.CommandUtil.ParseToXBitValue(cmd.ParNumber, out int valueN, 16, "ParNumber");
                    } catch (Exception e) {
                        bldr.AppendLine(e.Message);
                    }
                    break;
                //  Type UAT
                case 3:
                    // UATv4: action and parameter number must each fit 16 bits.
                    try {
                        SMSCommand.CommandUtil.ParseToXBitValue(cmd.ParAction, out int val, 16, "ParAction");
                    } catch (Exception e) {
                        bldr.AppendLine(e.Message);
                    }
                    try {
                        SMSCommand.CommandUtil.ParseToXBitValue(cmd.ParNumber, out int val, 16, "ParNumber");
                    } catch (Exception e) {
                        bldr.AppendLine(e.Message);
                    }
                    break;
            }
            // Each UAT index must fit 10 bits, so anything above 1023 is reported; the goto chain
            // makes UATv3 check indexes 8 down to 1, UATv2 indexes 4 down to 1 and UATv4 indexes 2
            // and 1, while UATv1 has no index check.
            switch(cmd.CmdType) {
                // Type UAT v4
                case 3:
                    if(1023 < cmd.UATv2Index2)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 2"));
                    if(1023 < cmd.UATv2Index1)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 1"));
                    break;
                // Type UAT v2
                case 1:
                    if(1023 < cmd.UATv2Index4)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 4"));
                    if(1023 < cmd.UATv2Index3)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 3"));
                    goto case 3;
                // Type UAT v3
                case 2:
                    if(1023 < cmd.UATv3Index8)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 8"));
                    if(1023 < cmd.UATv3Index7)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 7"));
                    if(1023 < cmd.UATv3Index6)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 6"));
                    if(1023 < cmd.UATv3Index5)
                        bldr.AppendLine(string.Format(SMSCommand.Properties.Resources.error_ValueToHighBitX, 10, "UAT Index 5"));
                    goto case 1;
            }
            // MasterDialog is dereferenced here without a null check, so this check runs only
            // while the editor is attached.
            if (bldr.Length == 0) {
                MasterDialog.ResetInfo();
            } else {
                MasterDialog.NotifyPropertyChanged(bldr.ToString(), "SendQueryError");
            }
        }


        #region Events 

        /// <summary>
        /// Stores the new format in the command, then re-runs the value adorner because the
        /// ParValue error depends on the format.
        /// </summary>
        private void ParFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MasterDialog?.ResetInfo();
            if (object.Equals(sender, ParFormat))
                if (Instance?.ValidCommand ?? false) {
                    Instance.Command.Format = ((KeyValuePair<string, DataTypes>)ParFormat.SelectedItem).Value;
                    Value_TextChanged(this, null);
                }
        }

        /// <summary>
        /// Changes the parameter type from Free with several rules.
        /// Does not check the existing command so it is mostly overwritten.
        /// </summary>
        private void ParType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MasterDialog?.ResetInfo();
            if(object.Equals(sender, ParType))
                AdjustCmdType();
        }

        /// <summary>
        /// The master's toggle handler runs first, so AdjustCmdRW reads the Tag as the master left
        /// it.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            MasterDialog?.ToggleButton_Click(sender);
            MasterDialog?.ResetInfo();

            if (object.Equals(sender, RWType))
                AdjustCmdRW();
        }

        /// <summary>
        /// The adorner layer exists only once the control is in the visual tree, which is why the
        /// error adorner for ParValue is attached here; this control supplies the errors through
        /// its indexer.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(Value);
            if (layer != null)
            {
                var adorner = new SmartFrame.WPF.Controls.Behaviours.SimpleErrorAdorner(Value, "ParValue", this);
                layer.Add(adorner);
            }
            Value.TextChanged += Value_TextChanged;
            Value_TextChanged(this, null);
        }

        /// <summary>
        /// Rejects a keystroke when the resulting text would not be a hex value from 0 to 0xFF.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !HMIUtil.IsValidHex(HMIUtil.CombinedEditText(sender as TextBox, e.Text), 0, 0xFF);
        }

        /// <summary>
        /// The Length box accepts only values 1 to 8; any other sender gets all typed text
        /// rejected.
        /// </summary>
        private void OnPreviewTextInputLength(object sender, TextCompositionEventArgs e)
        {
            if (Length.Equals(sender))
                e.Handled = !HMIUtil.IsValid(HMIUtil.CombinedEditText(sender as TextBox, e.Text), 1, 8);
            else e.Handled = true;
        }

        /// <summary>
        /// Redraws the adorner so the shown ParValue error follows each edit.
        /// </summary>
        private void Value_TextChanged(object sender, TextChangedEventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(Value);
            layer?.Update(Value);
        }

        /// <summary>
        /// Discards local edits by reloading the stored command of the same name and clearing the
        /// dirty flag.
        /// </summary>
        private void Load_Click(object sender, RoutedEventArgs e)
        {
            if (MasterDialog == null || Instance?.Item == null)
                return;
            MasterDialog.ResetInfo();
            var item = MasterDialog.CommandMaster.getNamedCommand(Instance?.Item?.CommandName ?? string.Empty);
            if (item != null)
            {
                Instance.Command = item;
                Instance.IsDirty = false;
                Update();
            }
        }

        /// <summary>
        /// Refuses to store a command whose ParValue fails validation and shows the error together
        /// with the command name instead.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (MasterDialog == null || Instance?.Command == null)
                return;

            string error = this["ParValue"];    
            if (!string.IsNullOrWhiteSpace(error))
            {
                MasterDialog.Warning(string.Format(Properties.Resources.err_CannotSave, CmdName.Text, error));
                return;
            }

            MasterDialog.ResetInfo();
            MasterDialog.CommandMaster.updateNamedCommand(Instance.Command, false);
            Instance.IsDirty = false;
            // The item's value is refreshed from the saved command so its list entry matches what
            // was stored.
            Instance.Item.Value.ParValue = Instance.Command.ParValue; // Update from string if it fits
            // SelectCommand is the name OnPropertyChanged handles to rebind the details view.
            Instance.Notify("SelectCommand");
            MasterDialog.NotifyPropertyChanged(sender, "ItemListChanged");
        }

        /// <summary>
        /// Asks for a new name and stores a copy of the edited command under it; a blank or
        /// cancelled name stores nothing.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (!(MasterDialog is SequenceCommanderWPF) || Instance?.Command == null)
                return;

            string error = this["ParValue"];
            if (!string.IsNullOrWhiteSpace(error))
            {
                MasterDialog.Warning(string.Format(Properties.Resources.err_CannotSaveAs, CmdName.Text, error));
                return;
            }

            MasterDialog.ResetInfo();

            string commandName = WPF.Controls.InputBox.ShowDialog(Properties.Resources.caption_NewCommandName, string.Empty, SaveAs);
            if (!string.IsNullOrWhiteSpace(commandName))
            {
                var item = (MasterDialog as SequenceCommanderWPF).CreateNewCommand(commandName, Instance?.Command);
                if (item != null)
                {
                    MasterDialog.NotifyPropertyChanged(item, "CommandListChanged");
                    item.IsDirty = false;
                }
                // Runs whenever a non-blank name was given, even if CreateNewCommand returned
                // null.
                MasterDialog.CommandMaster.updateNamedCommand(Instance.Command, false);
            }
        }

        /// <summary>
        /// Purges the command from the dialog first, then removes it from CommandMaster; a failed
        /// removal only warns, and the selection is cleared either way.
        /// </summary>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MasterDialog == null || Instance?.Item == null)
                return;

            MasterDialog.ResetInfo();

            string itemCmdName = Instance?.Item?.CommandName ?? string.Empty;
            if (string.IsNullOrWhiteSpace(itemCmdName))
                return;

            MasterDialog.Purge(itemCmdName);

            if (!MasterDialog.CommandMaster.removeNamedCommand(itemCmdName))
            {
                MasterDialog.Warning(string.Format(Properties.Resources.errCannotRemove, itemCmdName, Properties.Resources.strCommand));
            }

            Instance = null;

            MasterDialog.NotifyPropertyChanged(this, "CommandListChanged");
            // Clearing Instance already ran Update; the extra call after the list change refreshes
            // the favourite visibility, which depends on the command count.
            if (MasterDialog.commandsCount() == 0)
                Update();
        }


        /// <summary>
        /// Add free array data to command
        /// Update Data Command
        /// </summary>
        private void AddFDBtn_Click(object sender, RoutedEventArgs e)
        {
            // At most eight rows (fdGrid 7), i.e. 64 bytes of free data.
            if (7 <= fdGrid)
                return;

            // The new row is zeroed with a change notification before AdjustFDData grows Length to
            // cover it.
            ++fdGrid;
            FdReset(fdGrid);
            AdjustFDData();
            Update();
        }

        /// <summary>
        /// At least one row always remains; AdjustFDData zeroes the dropped row with notification
        /// and shrinks Length by 8.
        /// </summary>
        private void DelFDBtn_Click(object sender, RoutedEventArgs e)
        {
            if (fdGrid <= 0)
                return;

            --fdGrid;
            AdjustFDData();
            Update();
        }

        /// <summary>
        /// IDataErrorInfo indexer read by the value adorner and by the save handlers.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                return getErrorForProperty(propertyName);
            }
        }

        /// <summary>
        /// Only ParValue is validated, against the command's current format cast by its numeric
        /// value; every other name, a missing item or a blank value yields an empty string.
        /// </summary>
        private string getErrorForProperty(string propertyName)
        {
            Error = string.Empty;

            if (Instance == null)
                return Error;

            switch (propertyName)
            {
                case "ParValue":
                    if (!string.IsNullOrWhiteSpace(Instance.Command.ParValue))
                        Error = StringValidationUtils.GetError(Instance.Command.ParValue, (SMSInterfaceUtils.UATDataTypes)Instance.Command.Format);
                    break;
            }
            return Error;
        }

        /// <summary>
        /// Sends the command with FavoriteAdd or FavoriteRemove, chosen by the check state after
        /// the click.
        /// </summary>
        private void setFavorite_Click(object sender, RoutedEventArgs e)
        {
            MasterDialog.NotifyPropertyChanged(Instance.Command, setFavorite.IsChecked.Value ? "FavoriteAdd" : "FavoriteRemove");
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Setting the same item does nothing, and a non-null item with an invalid command is
        /// ignored, so the previous selection stays.
        /// </summary>
        public SequenceCommanderEditItem Instance {
            get { return instance; }
            set {
                if (Equals(instance, value))
                    return;
                if (value != null && !value.ValidCommand)
                    return;
                // Moves the PropertyChanged subscription from the old item to the new one, so
                // edits to the current item reach OnPropertyChanged.
                if (instance != null)
                    instance.PropertyChanged -= OnPropertyChanged;
                instance = value;
                if (instance != null)
                    instance.PropertyChanged += OnPropertyChanged;
                OnPropertyChanged(this, new PropertyChangedEventArgs(nameof(Instance)));
                // Null falls back to the placeholder item, and only a real item enables editing
                // and shows the buttons at full opacity.
                DataContext = instance ?? SequenceCommanderEditItem.EmptyEditItem;
                CmdEditBox.IsEnabled = !object.Equals(DataContext, SequenceCommanderEditItem.EmptyEditItem);
                Load.Opacity = RemoveBtn.Opacity = Save.Opacity = SaveAs.Opacity = CmdEditBox.IsEnabled ? 1.0 : 0.6;
                Update();
            }
        }
        private SequenceCommanderEditItem instance;

        #endregion Properties

    }
}
