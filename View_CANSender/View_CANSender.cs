/*
 * Connects the CAN sender window to the sequence-commander base: it builds the form, hands itself
 * to the WPF control as master, reacts to commander messages and sends named commands. Incoming
 * sequence-operation messages are matched to local items by exact name and passed to the WPF
 * thread to reload, add, update or warn. Sending a named command reports progress to the control,
 * can swap the batch timeout for one call, runs SendQuery and returns its success flag, and
 * restores timeout and send mode afterwards.
 */
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.SequenceCommander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Basic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using static SmartFrame.App.Settings.Module.DataPro.SMSCommandSequence;
using static SmartFrame.Modules.DataPro.Commander.DataPro_Commander;
using Action = System.Action;

namespace SmartFrame.Modules.View.CANSender
{
    public class View_CANSender : View_SequenceCommander<SmartFrame.App.Settings.Module.View.CANSenderSettings, CANSenderForm>
    {
        public View_CANSender()
            : base(new CANSenderForm())
        {
            // The WPF control needs its master before any data or settings are read through it.
            this.form.wpfControl.Init(this);
        }

        public override SmartFrame.App.Settings.Module.DataPro.SMSCommandSequence getNamedSequence(string name)
        {
            throw new NotImplementedException();
        }

        public override IList<string> getSequenceList()
        {
            throw new NotImplementedException();
        }

        public override bool removeNamedSequence(string name)
        {
            throw new NotImplementedException();
        }

        public override bool sendNamedSequence(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, List<object> ParValues, int? newTO = default)
        {
            throw new NotImplementedException();
        }

        public override bool updateNamedSequence(SmartFrame.App.Settings.Module.DataPro.SMSCommandSequence seq, bool isNew)
        {
            throw new NotImplementedException();
        }

        protected override void HandleSFCommand_Manager(SmartFrame.App.Module.IO.SFCommand sfCommand)
        {
            if (sfCommand == null) { return; }

            // The empty catch swallows any exception, for example an index error from an empty
            // parameter list, so a malformed message is dropped without effect.
            try
            {
                // Only commands whose first parameter is a sequence operation are handled here.
                if (sfCommand.Parameters[0] is SMSCommandSequenceOp seqCode)
                {
                    // Messages whose last parameter is this view came from this view and are
                    // ignored to avoid echo loops.
                    if (Object.Equals(this, sfCommand.Parameters[sfCommand.Parameters.Count - 1])) { return; }

                    // The second parameter, when present, carries the command name.
                    string name = 1 < sfCommand.Parameters.Count ? sfCommand.Parameters[1] as string : null;
                    // The lookup is exact; a null or blank name makes findItem return null, so the
                    // branches below treat it as having no item.
                    SequenceCommanderEditItem item = this.form.wpfControl.findItem(name, true);
                    switch (seqCode)
                    {
                        // A list request reloads every command from the commander and from the
                        // stored settings.
                        case SMSCommandSequenceOp.ListNamedCommand:
                            {
                                // Invoked on the WPF thread because this handler may run on
                                // another thread.
                                this.form.wpfControl.Dispatcher.Invoke(new Action(() => { this.form.wpfControl.InitializeData(); }));
                                break;
                            }
                        case SMSCommandSequenceOp.AddNamedCommand:
                        case SMSCommandSequenceOp.UpdateNamedCommand:
                            {
                                // Only an add request can create an entry; an update for a name
                                // with no local item falls through without effect.
                                if (seqCode == SMSCommandSequenceOp.AddNamedCommand && !string.IsNullOrWhiteSpace(name) && item == null)
                                {
                                    // A create request for an unknown name adds a new free command
                                    // locally.
                                    item = this.form.wpfControl.Ensure(this.form.wpfControl.getNewCommand(name));
                                }

                                // UpdateCommand fetches the command again from the commander; if
                                // its type is now above -2, the local entry and its stored
                                // settings are purged instead of updated.
                                if (!(string.IsNullOrWhiteSpace(name) || item == null))
                                {
                                    // The item's own command name is used, which can differ from
                                    // the incoming name.
                                    this.form.wpfControl.Dispatcher.Invoke(new Action(() => { this.form.wpfControl.UpdateCommand(item.Item.CommandName); }));
                                }
                                break;
                            }
                        case SMSCommandSequenceOp.RemoveNamedCommand:
                            {
                                // A removal only shows a warning; the entry itself stays in the
                                // list.
                                if (!(string.IsNullOrWhiteSpace(name) || item == null) && item.ValidCommand)
                                {
                                    // The warning text is passed as the sender together with
                                    // SendQueryWarning, which the control handles itself by
                                    // showing the text on the info line rather than raising
                                    // PropertyChanged.
                                    this.form.wpfControl.Dispatcher.Invoke(new Action(
                                        () => { this.form.wpfControl.NotifyPropertyChanged(string.Format(Modules.View.SequenceCommander.Properties.Resources.wrnRemovedItem, Modules.View.SequenceCommander.Properties.Resources.strCommand, name), "SendQueryWarning"); }
                                        ));
                                }

                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parameters are collected in a fixed order, the command first and then target, read-write
        /// mode and value, each added only when non-null, so later items move forward: with a null
        /// target and a set mode the list is [o, rwMode].
        /// </summary>
        public override bool sendNamedCommand(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, object ParValue, int? newTO = default)
        {
            List<object> parList = new List<object>() { o };
            if (target != null) { parList.Add(target); }
            if (rwMode != null)
            {
                parList.Add(rwMode);
            }
            if (ParValue != null) { parList.Add(ParValue); }

            // Stays null when no timeout override is given, so finally leaves the timeout
            // untouched.
            int? backupTimeout = null;

            try
            {
                string cmdName = o as string;
                // The name shown in the progress text comes from a string or an SMSCommand; for
                // any other object it is null, which string.Format renders as empty.
                if (cmdName == null && o is SmartFrame.Modules.View.SMSCommand.SMSCommand) { cmdName = (o as SmartFrame.Modules.View.SMSCommand.SMSCommand).CommandName; }

                this.form.wpfControl.Dispatcher.Invoke(new Action(() => { this.form.wpfControl.NotifyPropertyChanged(string.Format(Modules.View.SequenceCommander.Properties.Resources.infSendingNamedCommand, cmdName), "SendQueryWarning"); }));

                // The old batch timeout is kept so it can be restored in finally.
                if (newTO.HasValue) { backupTimeout = getBatchTimeOut(); this.SetParameter("SendQueryTimeOut", newTO.Value); }

                // Switching to send mode changes button visibility until the send ends.
                this.form.wpfControl.Dispatcher.Invoke(new Action(() => { this.form.wpfControl.IsNotInSendCommand = false; }));

                Tuple<bool, object> result = this.SendQuery(SMSCommandSequenceOp.SendNamedCommand, parList);

                // The whole result, with the operation and the original object, is sent as
                // CommanderResult; the control does not handle that name itself, so it reaches
                // PropertyChanged listeners.
                this.form.wpfControl.Dispatcher.Invoke(new Action(() => { this.form.wpfControl.NotifyPropertyChanged(new Tuple<SMSCommandSequenceOp, object, Tuple<bool, object>>(SMSCommandSequenceOp.SendNamedCommand, o, result), "CommanderResult"); }));

                // The caller gets only the success flag from Item1.
                return result.Item1;
            }
            finally
            {
                // Timeout and send mode are restored even if the query throws.
                if (backupTimeout != null) { this.SetParameter("SendQueryTimeOut", backupTimeout); }

                this.form.wpfControl.Dispatcher.Invoke(new Action(() => { this.form.wpfControl.InvalidateVisual(); }));
                // Setting IsNotInSendCommand back to true also announces BreakVisibility and
                // CommandVisibility, so the send-mode buttons switch back.
                this.form.wpfControl.Dispatcher.Invoke(new Action(() => { this.form.wpfControl.IsNotInSendCommand = true; this.form.wpfControl.InvalidateVisual(); }));
            }
        }
    }
}
