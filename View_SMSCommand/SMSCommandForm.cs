/*
 * Manages a list of command editor controls and turns their commands into CAN frames, which it
 * hands to listeners through the NewCANDataToSend event. Assigning Settings is the entry point: it
 * fills a name-keyed dictionary from the settings' predefined commands, takes the control list
 * from the settings and builds the panel. The button handlers then keep that dictionary, the
 * settings list and the controls in step. Sending goes from SendHMICommand through the SendCommand
 * overloads to either a plain parse or a multi-frame UAT path. Sequence sending groups UATv4
 * commands into batches per CAN and device, and sensor setup sends three packed 8-byte frames. All
 * sends share one canDataToSend frame and one reused event-args object, whose SyncAwnser is
 * checked after each raise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.Basic;
using SmartFrame.App.Forms;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Manager;

using SmartFrame.Modules.View.SMSCommand.Properties;

using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;

using static SmartFrame.Modules.View.SMSCommand.CommandUtil;

namespace SmartFrame.Modules.View.SMSCommand
{
    public class SMSCommandForm : App.View.SmartFrameForm
    {
        /// <summary>
        /// One dialog instance is reused for every "save to" prompt and is disposed in Dispose.
        /// </summary>
        private readonly SaveToDialog enterNameDlg = new SaveToDialog();
        /// <summary>
        /// Taken from settings.CommandControls in the Settings setter and stays null until then;
        /// its order is the order of controls in the panel.
        /// </summary>
        private List<SMSCommandControl> commandControlList;
        /// <summary>
        /// Keyed by CommandName; rebuilding it with Add throws on duplicate names, so the
        /// name-change handler renames duplicates before they reach here.
        /// </summary>
        private Dictionary<string, SMSCommand> commandList = new Dictionary<string, SMSCommand>();
        private List<string> commandNameList;
        /// <summary>
        /// Each read clears and refills the same list instance from settings, so a reference kept
        /// from an earlier read changes too; it returns null until the Settings setter has created
        /// the list.
        /// </summary>
        public List<string> CommandNameList
        {
            get
            {
                commandNameList?.Clear();
                foreach (SMSCommand cmd in settings.PreDefinedCommands)
                {
                    commandNameList?.Add(cmd.CommandName);
                }
                return commandNameList;
            }
        }

        /// <summary>
        /// Raised once per outgoing frame with the shared args; handlers read the frame from
        /// CANDataToSend and can set SyncAwnser to Canceled to stop a send.
        /// </summary>
        public event EventHandler<App.Module.IO.DataEventArgs> NewCANDataToSend;

        /// <summary>
        /// Refers to the object in the field at read time; SendCommandAsUAT replaces that object
        /// for each UAT frame.
        /// </summary>
        public CANData CANDataToSend 
            => canDataToSend;
        
        private CANData canDataToSend;

        /// <summary>
        /// Order matters: the old bindings and controls are released while the old settings and
        /// list are still held, then the new settings are bound and the panel rebuilt. Assigning
        /// null leaves an empty dictionary and panel list, and any other type fails the cast.
        /// </summary>
        public object Settings
        {
            get { return settings; }
            set
            {
                settings?.ResetDataBindings(this);
                commandList.Clear();
                ResetCommandControlList();
                settings = (SMSCommandSettings)value;
                if (settings != null)
                {
                    settings.SetDataBindings(this);
                    foreach (SMSCommand command in settings.PreDefinedCommands)
                    {
                        // Throws if two predefined commands share a name.
                        commandList.Add(command.CommandName, command);
                    }
                    commandControlList = settings.CommandControls;
                    commandNameList = new List<string>(commandList.Keys);
                    UpdateCommandControlList();
                }
            }
        }
        private SMSCommandSettings settings;

        /// <summary>
        /// A single args object reused for every send; its Data stays null and only its SyncAwnser
        /// is read after raising.
        /// </summary>
        private DataEventArgs canDataToSendEventArgs = new DataEventArgs(null); 

        public SMSCommandForm()
        {
            InitializeComponent();
            // settings is still null during construction, so this shows the module name resource;
            // OnShown sets the title again once Settings has been assigned.
            Text = App.Properties.Brand.Translate(settings != null ? settings.Name : Resources.ModuleName);
            lblCommand.Text = Resources.lblCommand;
            btnSendSequ.Text = Resources.btnSendSequ;
            // The reset button is shown only when the runtime user level is Hardware.
            btnResetPar.Visible = SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Hardware;
            this.canDataToSend = new CANData();
        }

        /// <summary>
        /// Docked panes keep a fixed size and scroll, while floating windows size to their content;
        /// the Document state matches neither branch and leaves the layout as it is.
        /// </summary>
        protected override void DockStateChangeCustom()
        {
            if (DockState != SmartFrame.Forms.Docking.DockState.Document
                && DockState != SmartFrame.Forms.Docking.DockState.Float)
            {
                AutoSize = false;
                AutoScroll = true;
                Update();
            }
            else
                if (DockState == SmartFrame.Forms.Docking.DockState.Float)
            {
                AutoSize = true;
                AutoScroll = false;
                Update();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Text = App.Properties.Brand.Translate(settings != null ? settings.Name : Resources.ModuleName);
        }

        /// <summary>
        /// Rebuilds the dictionary and name list from settings and makes names unique by renaming
        /// the stored commands themselves. Example: A, A, A becomes A, A_0, A_1, because the third
        /// A finds A_0 taken and moves on to A_1. The control panel is rebuilt only when no
        /// commands remain.
        /// </summary>
        private void StringCollectionEditor_CollectionNameChanged(
            object sender, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            Dictionary<string, SMSCommand> tmpCommandList = new Dictionary<string, SMSCommand>();
            tmpCommandList.Clear();
            commandNameList.Clear();
            foreach (SMSCommand command in settings.PreDefinedCommands)
            {
                if (!tmpCommandList.ContainsKey(command.CommandName))
                {
                    tmpCommandList.Add(command.CommandName, command);
                    commandNameList.Add(command.CommandName);
                }
                else
                {
                    int i = 0;
                    while (true)
                    {
                        // Suffixes are tried from 0 upward until a name not yet collected is
                        // found; names collected later in the loop are not checked here.
                        if (!tmpCommandList.ContainsKey(command.CommandName + "_" + i.ToString()))
                        {
                            command.CommandName = command.CommandName + "_" + i.ToString();
                            tmpCommandList.Add(command.CommandName, command);
                            commandNameList.Add(command.CommandName);
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            commandList = tmpCommandList;
            if (commandList.Count == 0)
            {
                UpdateCommandControlList();
            }
        }

        /// <summary>
        /// Reloads the predefined values of every control whose chosen name matches a settings
        /// command, using the dictionary entry under that name.
        /// </summary>
        private void SMSCommandCollectionEditor_CollectionValueChanged(object sender,
            System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            foreach (SMSCommand smsCommand in settings.PreDefinedCommands)
            {
                foreach (SMSCommandControl commandControl in commandControlList)
                {
                    if (commandControl.ChoosenCommandName == smsCommand.CommandName)
                    {
                        commandControl.PreDefinedCommand = commandList[commandControl.ChoosenCommandName];
                        commandControl.SetPreDefinedValues();
                    }
                }
            }
        }

        /// <summary>
        /// Copies each control's current command into the dictionary under its chosen name. This
        /// happens only for names already present, so new names are never added here. The editor
        /// events are subscribed here and removed in Dispose.
        /// </summary>
        private void SMSCommandForm_Load(object sender, EventArgs e)
        {
            foreach (SMSCommandControl commandControl in commandControlList)
            {
                commandControl?.UpdateLanguage();
                if (commandControl == null)
                {
                    // Ends the whole handler, so controls after a null entry are skipped and the
                    // editor events are not subscribed.
                    return;
                }

                if (commandList.ContainsKey(commandControl.ChoosenCommandName))
                {
                    commandList[commandControl.ChoosenCommandName] = commandControl.CurrentCommand;
                }
            }
            SMSCommandCollectionEditor.CollectionNameChanged +=
                StringCollectionEditor_CollectionNameChanged;
            SMSCommandCollectionEditor.CollectionValueChanged += 
                SMSCommandCollectionEditor_CollectionValueChanged;
        }

        /// <summary>
        /// Saves the control's command under a name entered by the user, defaulting to its current
        /// choice. An existing name replaces both the dictionary entry and the matching settings
        /// entry, and a new name appends to both. The control is then reselected under that name
        /// and reloaded.
        /// </summary>
        private void btnSaveCommandTo_Click(object sender, EventArgs e)
        {
            SMSCommandControl commandControl = GetCommandControlFromPressedButton(sender);
            if (commandControl == null)
            {
                return;
            }

            enterNameDlg.EnteredName = commandControl.ChoosenCommandName;
            if (enterNameDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                // The name is written onto the command object before it is stored, so the
                // dictionary key and CommandName agree.
                commandControl.CurrentCommand.CommandName = enterNameDlg.EnteredName;
                if (commandList.ContainsKey(enterNameDlg.EnteredName))
                {
                    commandList[enterNameDlg.EnteredName] = commandControl.CurrentCommand;
                    // Starts at -1 and is incremented before the compare, so it holds the position
                    // of the matching entry when the loop breaks.
                    int savedIndex = -1;
                    foreach (SMSCommand cmd in settings.PreDefinedCommands)
                    {
                        savedIndex++;
                        if (cmd.CommandName == enterNameDlg.EnteredName)
                        {
                            settings.PreDefinedCommands[savedIndex] = commandControl.CurrentCommand;
                            break;
                        }
                    }
                }
                else
                {
                    commandList.Add(enterNameDlg.EnteredName, commandControl.CurrentCommand);
                    settings.PreDefinedCommands.Add(commandControl.CurrentCommand);
                }
                commandNameList = new List<string>(commandList.Keys);
                commandControl.ChoosenCommandName = enterNameDlg.EnteredName;
                // Passing the control as sender takes the SMSCommandControl branch, which rebuilds
                // the dictionary from settings and loads the saved command.
                btnChoosenCommand_Changed(commandControl, e);
            }
        }

        /// <summary>
        /// Overwrites the stored command for the control's chosen name, then updates every control
        /// showing that name. The settings entry is found by the command's own CommandName, and if
        /// none matches the settings list is left unchanged.
        /// </summary>
        private void btnSaveCommand_Click(object sender, EventArgs e)
        {
            SMSCommandControl commandControl = GetCommandControlFromPressedButton(sender);
            if (commandControl == null)
            {
                return;
            }

            if (commandList.ContainsKey(commandControl.ChoosenCommandName))
            {
                commandList[commandControl.ChoosenCommandName] = commandControl.CurrentCommand;
                int index = -1;
                bool found = false;
                foreach (SMSCommand cmd in settings.PreDefinedCommands)
                {
                    index++;
                    if (commandControl.CurrentCommand.CommandName == cmd.CommandName)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    settings.PreDefinedCommands[index] = commandControl.CurrentCommand;
                }
            }

            foreach (SMSCommandControl _commandControl in commandControlList)
            {
                if (_commandControl.ChoosenCommandName == commandControl.ChoosenCommandName)
                {
                    // Also reached for the pressed control itself, because it is part of the list.
                    _commandControl.PreDefinedCommand = commandList[commandControl.ChoosenCommandName];
                }
            }
        }

        /// <summary>
        /// Accepts either the combo box inside a control, taking the name from its selected item,
        /// or the control itself, taking its chosen name. Any other sender does nothing.
        /// </summary>
        private void btnChoosenCommand_Changed(object sender, EventArgs e)
        {
            SMSCommandControl commandControl = null;
            string commandName = string.Empty;
            if (sender is ComboBox comBox)
            {
                commandControl = comBox.Parent as SMSCommandControl;
                commandName = Convert.ToString(comBox?.SelectedItem);
            }
            else
            if (sender is SMSCommandControl)
            {
                commandControl = sender as SMSCommandControl;
                commandName = commandControl?.ChoosenCommandName;
            }

            if (commandControl == null)
            {
                return;
            }

            // The dictionary is rebuilt from settings on each selection, so edits made through the
            // collection editor are picked up.
            commandList.Clear();
            foreach (SMSCommand command in settings.PreDefinedCommands)
            {
                commandList.Add(command.CommandName, command);
            }
            
            // The blank command is used only when settings holds no commands; in that case the
            // panel is also rebuilt.
            SMSCommand preDefinedCommand = new SMSCommand();
            if (commandList.Count > 0)
            {
                preDefinedCommand = commandList[commandName];
            }
            else
            {
                UpdateCommandControlList();
            }
            commandControl.PreDefinedCommand = preDefinedCommand;
            commandControl.SetPreDefinedValues();
        }

        /// <summary>
        /// The send button is a direct child of the control, unlike the buttons located through
        /// GetCommandControlFromPressedButton.
        /// </summary>
        private void btnSendCommand_Click(object sender, EventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }
            Button button = (Button)sender;

            if (!(button.Parent is SMSCommandControl))
            {
                return;
            }

            var commandControl = (SMSCommandControl)button.Parent;
            this.SendHMICommand(commandControl.CurrentCommand);
        }

        /// <summary>
        /// Expects the layout Button, then Panel, then SMSCommandControl; any other layout returns
        /// null, and callers treat null as "do nothing".
        /// </summary>
        private SMSCommandControl GetCommandControlFromPressedButton(object sender)
        {
            if (!(sender is Button))
            {
                return null;
            }
            Button button = (Button)sender;

            if (!(button.Parent is Panel))
            {
                return null;
            }
            Panel panel = (Panel)button.Parent;

            if (!(panel.Parent is SMSCommandControl))
            {
                return null;
            }

            return (SMSCommandControl)panel.Parent;
        }

        private void btnAddFirstCommandControl_Click(object sender, EventArgs e)
        {
            AddCommandControl(0);
        }

        /// <summary>
        /// Inserts directly after the pressed control. IndexOf gives -1 for a control not in the
        /// list, which inserts at the top.
        /// </summary>
        private void btnAddNextCommandControl_Click(object sender, EventArgs e)
        {
            SMSCommandControl commandControl = GetCommandControlFromPressedButton(sender);
            if (commandControl == null)
            {
                return;
            }
            int index = commandControlList.IndexOf(commandControl);
            AddCommandControl(index + 1);
        }

        /// <summary>
        /// Only removes the control from the list; the rebuild then leaves it out of the panel.
        /// </summary>
        private void btnRemoveThisCommandControl_Click(object sender, EventArgs e)
        {
            SMSCommandControl commandControl = GetCommandControlFromPressedButton(sender);
            if (commandControl == null)
            {
                return;
            }
            commandControlList.Remove(commandControl);
            UpdateCommandControlList();
        }

        /// <summary>
        /// A new control starts from a blank SMSCommand, so it has no predefined name.
        /// </summary>
        private void AddCommandControl(int index)
        {
            SMSCommandControl commandControl = new SMSCommandControl();
            commandControl.PreDefinedCommand = new SMSCommand();
            commandControl.SetPreDefinedValues();
            commandControlList.Insert(index, commandControl);
            UpdateCommandControlList();
        }

        /// <summary>
        /// Re-adds every control to the panel in list order while layout is suspended. The six
        /// handlers are attached only once per control, guarded by AreClickHandlerSet, and the
        /// dictionary lookup runs only on that first pass.
        /// </summary>
        private void UpdateCommandControlList()
        {
            base.SuspendLayout();
            flpCommandControls.Controls.Clear();
            foreach (SMSCommandControl command in commandControlList)
            {
                if (!command.AreClickHandlerSet)
                {
                    command.SetClickHandler(btnSaveCommand_Click, btnSaveCommandTo_Click, btnAddNextCommandControl_Click,
                        btnRemoveThisCommandControl_Click, btnChoosenCommand_Changed, btnSendCommand_Click);
                    if (commandList.ContainsKey(command.ChoosenCommandName))
                    {
                        command.PreDefinedCommand = commandList[command.ChoosenCommandName];
                    }
                }
                flpCommandControls.Controls.Add(command);
            }
            base.ResumeLayout();
        }

        /// <summary>
        /// Detaches the same six handlers attached in UpdateCommandControlList, disposes each
        /// control and empties the list; this does nothing before the first Settings assignment.
        /// </summary>
        private void ResetCommandControlList()
        {
            if (commandControlList == null)
            {
                return;
            }
            foreach (SMSCommandControl command in commandControlList)
            {
                command.ResetClickHandler(btnSaveCommand_Click, btnSaveCommandTo_Click, btnAddNextCommandControl_Click, 
                    btnRemoveThisCommandControl_Click, btnChoosenCommand_Changed, btnSendCommand_Click);
                command.Dispose();
            }
            commandControlList.Clear();
        }

        /// <summary>
        /// Sends the sequence in two passes. The first pass sends UATv4 commands flagged for both
        /// sequence and UAT as batches. The second pass sends every other sequence command one by
        /// one. UATv4 commands without SendAsUAT are sent by neither pass. The delay runs after
        /// every control in the second pass, including controls that are not sent.
        /// </summary>
        private void btnSendSequ_Click(object sender, EventArgs e)
        {
            // This query is deferred and is only enumerated inside GetUATv4Batches.
            var uat4Commands =
                commandControlList
                .Select(a => a.CurrentCommand)
                .Where(b => b.ForSequence && b.SendAsUAT && b.UATFormatVersion == UATFormatVersions.UATv4);
            this.SendUATv4Sequence(uat4Commands);

            foreach (SMSCommandControl smsCommandControl in commandControlList)
            {
                if (smsCommandControl.CurrentCommand.ForSequence
                    && smsCommandControl.CurrentCommand.UATFormatVersion != UATFormatVersions.UATv4)
                {
                    SendHMICommand(smsCommandControl.CurrentCommand);
                }
                Thread.Sleep((int)settings.SequenceDelay);
            }
        }

        /// <summary>
        /// Each batch is accepted where an SMSCommand is expected and goes through the normal send
        /// path with forced logging, followed by the sequence delay.
        /// </summary>
        private void SendUATv4Sequence(IEnumerable<SMSCommand> commands)
        {
            foreach (var batch in GetUATv4Batches(commands, true, DefaultMaxNumberOfUATv4Commands))
            {
                this.SendHMICommand(batch);
                Thread.Sleep((int)settings.SequenceDelay);
            }
            ErrorManager.NotImplemented("SendUATv4Sequence");
        }

        /// <summary>
        /// Groups eligible commands by the tuple (CANNumber, DeviceNumber), which compares by
        /// value. A group opens a new batch when it has none yet or its last batch reports
        /// IsBatchFull; otherwise the command is appended to that last batch. The result lists the
        /// batches group by group.
        /// </summary>
        private static IEnumerable<UATv4BatchCommand> GetUATv4Batches(
            IEnumerable<SMSCommand> commands, bool checkForSequenceFlag, int maxCommandsPerBatch)
        {
            var batches = new Dictionary<Tuple<string, string>, List<UATv4BatchCommand>>();
            
            foreach (var cmd in commands)
            {
                if (cmd.UATFormatVersion != UATFormatVersions.UATv4 || !cmd.SendAsUAT)
                {
                    continue;
                }

                if (checkForSequenceFlag && !cmd.ForSequence)
                {
                    continue;
                }
                
                var batchKey = new Tuple<string, string>(cmd.CANNumber, cmd.DeviceNumber);
                if (!batches.ContainsKey(batchKey))
                {
                    batches[batchKey] = new List<UATv4BatchCommand>();
                }

                // For an empty list LastOrDefault gives null, and the ?? true then starts the
                // first batch.
                var shouldStartNewBatch = batches[batchKey].LastOrDefault()?.IsBatchFull ?? true;
                if (shouldStartNewBatch)
                {
                    batches[batchKey].Add(new UATv4BatchCommand(cmd, maxCommandsPerBatch));
                }
                else
                {
                    batches[batchKey].Last().AddCommand(cmd);
                }
            }

            return batches.Values.SelectMany(a => a);
        }

        /// <summary>
        /// HMI sends always log, whatever WriteCommandToLogFile says.
        /// </summary>
        internal bool SendHMICommand(SMSCommand cmd) 
            => SendCommand(cmd, true);

        internal bool SendCommand(SMSCommand smsCommand, bool forceLogging = false)
        {
            return SendCommand(smsCommand, -1, forceLogging);
        }

        /// <summary>
        /// Overrides ParReadWrite for this one send and restores it afterwards; the offset passed
        /// on is -1, so the mode travels only through the property.
        /// </summary>
        internal bool SendCommand(SMSCommand smsCommand, ReadWriteModes readWriteMode, bool forceLogging = false)
        {
            var originalReadWriteMode = smsCommand.ParReadWrite;
            smsCommand.ParReadWrite = readWriteMode;
            var result = SendCommand(smsCommand, -1, forceLogging);
            smsCommand.ParReadWrite = originalReadWriteMode;
            return result;
        }

        /// <summary>
        /// Applies the read/write offset, then either sends through the UAT path or parses into the
        /// shared canDataToSend frame. The result is true unless a listener set SyncAwnser to
        /// Canceled. Exceptions are passed to ErrorManager and give false.
        /// </summary>
        internal bool SendCommand(SMSCommand smsCommand, int readWriteOffset, bool forceLogging)
        {
            try
            {
                smsCommand.SetCommandParameterType(readWriteOffset);
                if (smsCommand.SendAsUAT)
                {
                    return SendCommandAsUAT(smsCommand, forceLogging);
                }

                if (!ParseCommand(smsCommand, canDataToSend, true, false))
                {
                    return false;
                }

                // Both operands are bool, so the non-short-circuit | gives the same result as ||.
                if (settings.WriteCommandToLogFile | forceLogging)
                {
                    smsCommand.WriteToLog(Text, Resources.btnSend, canDataToSend.CAN);
                }
                NewCANDataToSend(this, canDataToSendEventArgs);
                return (canDataToSendEventArgs.SyncAwnser != App.Module.SyncAwnserType.Canceled) ? true : false;
            }
            catch (Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Sends three frames, sub IDs 0 to 2, on the bus resolved from the command's CAN number.
        /// The return value is a boxed bool: false if the bus check fails for a real channel, if a
        /// listener cancels any frame, or if an exception occurs. Logging here follows only the
        /// setting.
        /// </summary>
        internal object SendSensorSetupCommand(SMSCommand smsCommand, Dictionary<SensorPositionSetupValues, float> setupPositionList)
        {
            try
            {
                bool forBumper = false, forEthernut = false;
                byte prodIDNo = ParseDeviceNumber(smsCommand.DeviceNumber, ref forBumper, ref forEthernut);

                canDataToSend.Ident = (uint)(928 + prodIDNo); // Command ID for sensor setup
                canDataToSend.DataLength = 8;
                int can = 0, isSecBumper = 0;
                if (!ModuleManager.Instance.HWMonitor.CheckCAN(smsCommand.CANNumber.ToString(), ref can, ref isSecBumper))
                {
                    // A failed check is tolerated only for channel numbers at or above the virtual
                    // channel.
                    if (can < CommunicationUtils.VirtualChannel)
                    {
                        return false;
                    }
                }

                canDataToSend.CAN = can; // bus of command

                for (int subID = 0; subID < 3; subID++)
                {
                    CreateSetupCommandCANData(canDataToSend, setupPositionList, subID);
                    NewCANDataToSend(this, canDataToSendEventArgs);
                    if (canDataToSendEventArgs.SyncAwnser != App.Module.SyncAwnserType.Canceled)
                    {
                        continue;
                    }
                    return false;
                }

                if (settings.WriteCommandToLogFile)
                {
                    smsCommand.WriteToLog(Text, Resources.btnSend, can);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Packs one 64-bit payload per sub ID, with the sub ID in bits 60 and up. Each value is
        /// scaled by 100 and rounded to an integer. A missing value fills its field with all ones:
        /// for example, 67108608 equals 262143 shifted left by 8.
        /// </summary>
        private void CreateSetupCommandCANData(CANData canDataToSend, Dictionary<SensorPositionSetupValues, float> setupPositionList, int subID)
        {
            ulong startKey = 0;
            startKey += (ulong)subID << 60;
            int xPos = 0, yPos = 0, zPos = 0, xyOri = 0, xzOri = 0, yzOri = 0, zPosGround = 0, countryCoding = 0;
            switch (subID)
            {
                case 0:
                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.XPos))
                    {
                        xPos = Convert.ToInt32(setupPositionList[SensorPositionSetupValues.XPos] * 100f);
                        // Example: XPos -1.5 gives -150, so 150 shifted left by 8 (38400) fills
                        // the magnitude field, and the separate sign flag 2147483648 is added.
                        startKey += (ulong)(262143 & Math.Abs(xPos)) << 8;
                        if (xPos < 0)
                        {
                            startKey += 2147483648;
                        }
                    }
                    else
                    {
                        startKey += 67108608;
                    }

                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.YPos))
                    {
                        yPos = Convert.ToInt32(setupPositionList[SensorPositionSetupValues.YPos] * 100f);
                        // Y uses the same scheme with its magnitude at bit 32; the missing-value
                        // constant equals 262143 shifted left by 32.
                        startKey += (ulong)(262143 & Math.Abs(yPos)) << 32;
                        if (yPos < 0)
                        {
                            startKey += 36028797018963968;
                        }
                    }
                    else
                    {
                        startKey += 1125895611875328;
                    }
                    
                    break;

                case 1:
                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.ZPos))
                    {
                        zPos = Convert.ToInt32(setupPositionList[SensorPositionSetupValues.ZPos] * 100f);
                        // Z has a 17-bit magnitude at bit 0 with its own sign flag.
                        startKey += (ulong)(131071 & Math.Abs(zPos));
                        if (zPos < 0)
                        {
                            startKey += 8388608;
                        }
                    }
                    else
                    {
                        startKey += 131071;
                    }

                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.XYOri))
                    {
                        float XYOri = setupPositionList[SensorPositionSetupValues.XYOri];
                        if (XYOri < 0)
                        {
                            // Negative angles wrap into 0..360 before scaling. Example: -90
                            // becomes 270, giving 27000, which is shifted left by 24.
                            XYOri += 360f;
                        }
                        xyOri = Convert.ToInt32(XYOri * 100f);
                        startKey += (ulong)(65535 & xyOri) << 24;
                    }
                    else
                    {
                        startKey += 1099494850560;
                    }

                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.XZOri))
                    {
                        float XZOri = setupPositionList[SensorPositionSetupValues.XZOri];
                        if (XZOri < 0)
                        {
                            XZOri += 360;
                        }
                        xzOri = Convert.ToInt32(XZOri * 100f);
                        startKey += (ulong)(65535 & xzOri) << 40;
                    }
                    else
                    {
                        // Equals 65535 shifted left by 40, the all-ones XZ field.
                        startKey += 72056494526300160;
                    }

                    break;

                case 2:
                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.YZOri))
                    {
                        float YZOri = setupPositionList[SensorPositionSetupValues.YZOri];
                        if (YZOri < 0)
                        {
                            YZOri += 360;
                        }
                        yzOri = Convert.ToInt32(YZOri * 100f);
                        // YZ has no shift; it sits in the lowest 16 bits.
                        startKey += (ulong)(65535 & yzOri);
                    }
                    else
                    {
                        startKey += 65535;
                    }

                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.ZPosGround))
                    {
                        zPosGround = Convert.ToInt32(setupPositionList[SensorPositionSetupValues.ZPosGround] * 100f);
                        // ZPosGround has a 17-bit magnitude at bit 16; the missing constant
                        // 8589869056 equals 131071 shifted left by 16.
                        startKey += (ulong)(131071 & Math.Abs(zPosGround)) << 16;
                        if (zPosGround < 0)
                        {
                            startKey += 549755813888;
                        }
                    }
                    else
                    {
                        startKey += 8589869056;
                    }

                    if (setupPositionList.ContainsKey(SensorPositionSetupValues.CountryCoding))
                    {
                        // Convert.ToByte throws for values outside 0..255; the exception is caught
                        // by SendSensorSetupCommand.
                        countryCoding = Convert.ToByte(setupPositionList[SensorPositionSetupValues.CountryCoding]);
                        startKey += (ulong)(255 & countryCoding) << 40;
                    }
                    else
                    {
                        startKey += 280375465082880;
                    }

                    break;
            }

            // BitConverter writes the bytes in the machine's byte order, which is little-endian on
            // x86 and x64.
            canDataToSend.Data = BitConverter.GetBytes(startKey);
        }

        /// <summary>
        /// Parses the command into several frames. Each frame becomes the canDataToSend field
        /// before raising, so listeners read it through CANDataToSend. The first cancel stops the
        /// send with false. Afterwards the field keeps the last frame, and later plain sends parse
        /// into that object.
        /// </summary>
        private bool SendCommandAsUAT(SMSCommand smsCommand, bool forceLogging)
        {
            if (!ParseUATCommand(smsCommand, out var canDatasToSend))
            {
                return false;
            }
            foreach (var canData in canDatasToSend)
            {
                this.canDataToSend = canData;
                this.NewCANDataToSend(this, canDataToSendEventArgs);
                if (canDataToSendEventArgs.SyncAwnser != App.Module.SyncAwnserType.Canceled)
                {
                    continue;
                }
                return false; // Abbruch
            }
            // A null settings counts as false here, so only forceLogging can trigger the log; the
            // log records the bus of the first frame.
            if ((settings?.WriteCommandToLogFile).GetValueOrDefault() | forceLogging)
            {
                if (canDatasToSend.Length > 0)
                {
                    smsCommand.WriteToLog(Text, Resources.btnSend, canDatasToSend[0].CAN);
                }
            }
            return true;
        }

        private void SMSCommandForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Sets byte 2 of whatever frame was sent last to 0xFF and raises with fresh args, so no
        /// answer is checked. Failures, such as a frame without data, go to ErrorManager.
        /// </summary>
        private void btnResetPar_Click(object sender, EventArgs e)
        {
            try
            {
                canDataToSend.Data[2] = 0xFF;
                NewCANDataToSend(this, new App.Module.IO.DataEventArgs(null));
            }
            catch (Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex);
            }
        }

        /// <summary>
        /// Undoes the event subscriptions made in Load and in the designer, releases the bindings,
        /// disposes the command controls through ResetCommandControlList, and then disposes the
        /// dialog, the panel and the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SMSCommandCollectionEditor.CollectionNameChanged -= StringCollectionEditor_CollectionNameChanged;
                SMSCommandCollectionEditor.CollectionValueChanged -= SMSCommandCollectionEditor_CollectionValueChanged;

                btnAddFirstCommand.Click -= btnAddFirstCommandControl_Click;
                btnSendSequ.Click -= btnSendSequ_Click;
                btnResetPar.Click -= btnResetPar_Click;
                Load -= SMSCommandForm_Load;
                FormClosing -= SMSCommandForm_FormClosing;

                settings?.ResetDataBindings(this);
                commandList.Clear();
                ResetCommandControlList();
                enterNameDlg.Dispose();
                if (flpCommandControls != null)
                {
                    flpCommandControls.Dispose();
                    flpCommandControls = null;
                }
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private Label lblCommand;
        private Button btnAddFirstCommand;
        private Button btnSendSequ;
        /// <summary>
        /// Its children are cleared and refilled from commandControlList by
        /// UpdateCommandControlList.
        /// </summary>
        private FlowLayoutPanel flpCommandControls;
        private Button btnResetPar;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.lblCommand = new System.Windows.Forms.Label();
            this.btnAddFirstCommand = new System.Windows.Forms.Button();
            this.btnSendSequ = new System.Windows.Forms.Button();
            this.flpCommandControls = new System.Windows.Forms.FlowLayoutPanel();
            this.btnResetPar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblCommand
            // 
            this.lblCommand.AutoSize = true;
            this.lblCommand.Location = new System.Drawing.Point(12, 11);
            this.lblCommand.Name = "lblCommand";
            this.lblCommand.Size = new System.Drawing.Size(54, 13);
            this.lblCommand.TabIndex = 0;
            this.lblCommand.Text = "Command";
            // 
            // btnAddFirstCommand
            // 
            this.btnAddFirstCommand.Location = new System.Drawing.Point(231, 6);
            this.btnAddFirstCommand.Name = "btnAddFirstCommand";
            this.btnAddFirstCommand.Size = new System.Drawing.Size(20, 22);
            this.btnAddFirstCommand.TabIndex = 2;
            this.btnAddFirstCommand.Text = "+";
            this.btnAddFirstCommand.UseVisualStyleBackColor = true;
            this.btnAddFirstCommand.Click += new System.EventHandler(this.btnAddFirstCommandControl_Click);
            // 
            // btnSendSequ
            // 
            this.btnSendSequ.Location = new System.Drawing.Point(134, 6);
            this.btnSendSequ.Name = "btnSendSequ";
            this.btnSendSequ.Size = new System.Drawing.Size(91, 22);
            this.btnSendSequ.TabIndex = 3;
            this.btnSendSequ.Text = "Send Sequ";
            this.btnSendSequ.UseVisualStyleBackColor = true;
            this.btnSendSequ.Click += new System.EventHandler(this.btnSendSequ_Click);
            // 
            // flpCommandControls
            // 
            this.flpCommandControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpCommandControls.AutoSize = true;
            this.flpCommandControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpCommandControls.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpCommandControls.Location = new System.Drawing.Point(1, 28);
            this.flpCommandControls.Name = "flpCommandControls";
            this.flpCommandControls.Size = new System.Drawing.Size(0, 0);
            this.flpCommandControls.TabIndex = 4;
            // 
            // btnResetPar
            // 
            this.btnResetPar.Location = new System.Drawing.Point(72, 5);
            this.btnResetPar.Name = "btnResetPar";
            this.btnResetPar.Size = new System.Drawing.Size(56, 23);
            this.btnResetPar.TabIndex = 5;
            this.btnResetPar.Text = "Reset ";
            this.btnResetPar.UseVisualStyleBackColor = true;
            this.btnResetPar.Visible = false;
            this.btnResetPar.Click += new System.EventHandler(this.btnResetPar_Click);
            // 
            // SMSCommandForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(254, 99);
            this.Controls.Add(this.btnResetPar);
            this.Controls.Add(this.flpCommandControls);
            this.Controls.Add(this.btnSendSequ);
            this.Controls.Add(this.btnAddFirstCommand);
            this.Controls.Add(this.lblCommand);
            this.MaximumSize = new System.Drawing.Size(270, 1200);
            this.Name = "SMSCommandForm";
            this.Load += new System.EventHandler(this.SMSCommandForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SMSCommandForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
