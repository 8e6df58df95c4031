/*
 * Each query goes to the commander through SendQuery as an operation plus a parameter list, and
 * its answer is a (success, payload) tuple. On failure, or on a payload of the wrong type, the
 * form is told through "SendQueryError" and a default value is returned. Sends and repository
 * changes reach SequenceCommanderWPF synchronously through its Dispatcher, so they can start on
 * other threads. The static helpers fold the commander's (name, mode, response) lists into one
 * NamedResult per name.
 */
using System;
using System.Collections.Generic;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.SequenceCommander.Properties;
using static SmartFrame.Modules.DataPro.Commander.DataPro_Commander;

namespace SmartFrame.Modules.View.SequenceCommander
{
    /// <summary>
    /// The sequence commander view: the commander's named commands, favourites and sequences,
    /// edited and sent through SequenceCommanderWPF. Queries go to the commander through the
    /// command output; the commander's repository changes come back through the command input.
    /// </summary>
    public class View_SequenceCommander : View_SequenceCommander<SequenceCommanderSettings, SequenceCommanderForm>
    {
        /// <summary>
        /// The form is built before the base constructor runs, and the control gets this view only
        /// afterwards, once the inherited form member can be read.
        /// </summary>
        public View_SequenceCommander()
            : base(new SequenceCommanderForm())
        {
            form.wpfControl.Init(this);
        }

        #region Sequences

        public override IList<string> getSequenceList()
        {
            // Item1 is the success flag and Item2 is the payload on success or the error on
            // failure.
            Tuple<bool, object> tuple = SendQuery(SMSCommandSequenceOp.ListNamedSequence, null);
            if (tuple.Item1 && tuple.Item2 is IList<string> names)
                return names;
            // On success with a payload of another type, the generic invalid-result text is
            // reported in place of the payload; on failure the error itself is passed as the
            // sender.
            form.NotifyPropertyChanged(tuple.Item1 ? Resources.errInvalidResult : tuple.Item2, "SendQueryError");
            return default;
        }

        public override SMSCommandSequence getNamedSequence(string name)
        {
            Tuple<bool, object> tuple = SendQuery(SMSCommandSequenceOp.GetNamedSequence, new List<object> { name });
            if (tuple.Item1 && tuple.Item2 is SMSCommandSequence seq)
                return seq;
            form.NotifyPropertyChanged(tuple.Item1 ? Resources.errInvalidResult : tuple.Item2, "SendQueryError");
            return default;
        }

        public override bool updateNamedSequence(SMSCommandSequence seq, bool isNew)
        {
            // isNew picks the operation, so one method serves both creating and saving a sequence.
            var tuple = SendQuery(isNew ? SMSCommandSequenceOp.AddNamedSequence : SMSCommandSequenceOp.UpdateNamedSequence, new List<object> { seq });
            if (tuple.Item1)
                return true;
            form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
            return false;
        }

        /// <summary>
        /// Only the flag counts here; a successful remove has no payload to check.
        /// </summary>
        public override bool removeNamedSequence(string name)
        {
            var tuple = SendQuery(SMSCommandSequenceOp.RemoveNamedSequence, new List<object> { name });
            if (tuple.Item1)
                return true;
            form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
            return false;
        }

        #endregion

        #region Sending

        public override bool sendNamedCommand(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, object ParValue, int? newTO = default)
        {
            // The name is only for the status text; if o is neither a string nor a command, it is
            // null and formats as empty.
            string name = o as string ?? (o as SMSCommand.SMSCommand)?.CommandName;
            return Send(SMSCommandSequenceOp.SendNamedCommand, o, new List<object> { o, target, rwMode, ParValue }, string.Format(Resources.infSendingNamedCommand, name), newTO);
        }

        public override bool sendNamedSequence(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, List<object> ParValues = null, int? newTO = default)
        {
            // Unlike a command, an unnamed sequence falls back to the generic "sequence" word.
            string name = o as string ?? (o as SMSCommandSequence)?.SequenceName ?? Resources.strSequence;
            return Send(SMSCommandSequenceOp.SendNamedSequence, o, new List<object> { o, target, rwMode, ParValues }, string.Format(Resources.infSendingNamedSequence, name), newTO);
        }

        /// <summary>
        /// Null entries of the parameter list are left out. The view shows the send mode until
        /// the commander answers; the answer goes to the view as "CommanderResult" (operation,
        /// sent object, result).
        /// </summary>
        private bool Send(SMSCommandSequenceOp op, object o, List<object> parameters, string info, int? newTO)
        {
            // With ParValue null, { o, target, rwMode, null } becomes three items, so the
            // commander receives no value rather than a null one.
            parameters.RemoveAll(p => p == null);
            // Stays null unless a timeout override is given, so the finally block restores the old
            // timeout only when it was changed.
            int? backupTimeout = null;
            var wpf = form.wpfControl;
            try
            {
                // Invoke blocks until the control has handled the notice, so the warning is shown
                // before the query starts.
                wpf.Dispatcher.Invoke(new Action(() => wpf.NotifyPropertyChanged(info, "SendQueryWarning")));
                if (newTO.HasValue)
                {
                    backupTimeout = getBatchTimeOut();
                    SetParameter("SendQueryTimeOut", newTO.Value);
                }
                // Cleared for the whole query and set again in finally, so the control leaves send
                // mode even when SendQuery throws.
                wpf.Dispatcher.Invoke(new Action(() => wpf.IsNotInSendCommand = false));

                Tuple<bool, object> result = SendQuery(op, parameters);

                // The control gets the operation and the sent object along with the result, so it
                // can tell which send this answer belongs to.
                wpf.Dispatcher.Invoke(new Action(() => wpf.NotifyPropertyChanged(new Tuple<SMSCommandSequenceOp, object, Tuple<bool, object>>(op, o, result), "CommanderResult")));
                return result.Item1;
            }
            finally
            {
                if (backupTimeout != null)
                    SetParameter("SendQueryTimeOut", backupTimeout);
                wpf.Dispatcher.Invoke(new Action(() => wpf.IsNotInSendCommand = true));
            }
        }

        #endregion

        #region Repository changes

        /// <summary>
        /// The commander announces added, updated and removed names (operation, name, module that
        /// asked); changes this view asked for itself are skipped.
        /// </summary>
        protected override void HandleSFCommand_Manager(SFCommand sfCommand)
        {
            // The first parameter must be an operation and the last is the module that asked; a
            // message of another shape, or one this view caused, changes nothing.
            if (!(sfCommand.Parameters[0] is SMSCommandSequenceOp op) || Equals(this, sfCommand.Parameters[sfCommand.Parameters.Count - 1]))
                return;
            // A message with only the operation, or with an empty or non-text name, is ignored.
            string name = sfCommand.Parameters.Count > 1 ? sfCommand.Parameters[1] as string : null;
            if (string.IsNullOrWhiteSpace(name))
                return;

            var wpf = form.wpfControl;
            switch (op)
            {
                case SMSCommandSequenceOp.AddNamedCommand:
                case SMSCommandSequenceOp.UpdateNamedCommand:
                    wpf.Dispatcher.Invoke(new Action(() => wpf.UpdateCommand(name)));
                    break;
                case SMSCommandSequenceOp.AddNamedSequence:
                case SMSCommandSequenceOp.UpdateNamedSequence:
                    wpf.Dispatcher.Invoke(new Action(() => wpf.UpdateSequence(name)));
                    break;
                // Removals are not applied to the control's lists; the user is only warned that
                // the named item is gone.
                case SMSCommandSequenceOp.RemoveNamedCommand:
                case SMSCommandSequenceOp.RemoveNamedSequence:
                    bool isCommand = op == SMSCommandSequenceOp.RemoveNamedCommand;
                    wpf.Dispatcher.Invoke(new Action(() => wpf.NotifyPropertyChanged(string.Format(Resources.wrnRemovedItem, isCommand ? Resources.strCommand : Resources.strSequence, name), "SendQueryWarning")));
                    break;
            }
        }

        #endregion

        #region Results

        /// <summary>
        /// Folds another result into this one: its text is added, and a success becomes a warning
        /// when the other result did not succeed.
        /// </summary>
        public static void adjustNamedResult(NamedResult result, NamedResult other)
        {
            // With either side or its Result missing, nothing is merged.
            if (result?.Result == null || other?.Result == null)
                return;
            // Texts "A" and "B" become "A", newline, "B"; an empty current text simply takes the
            // other one.
            if (!string.IsNullOrWhiteSpace(other.Result.Info))
                result.Result.Info = string.IsNullOrWhiteSpace(result.Result.Info) ? other.Result.Info : result.Result.Info + Environment.NewLine + other.Result.Info;
            // The status only drops from Succeeded to Warning, so a result that is already Failed
            // or Warning stays as it is.
            if (result.Result.Status == ResultStatus.Succeeded && other.Result.Status != ResultStatus.Succeeded)
                result.Result.Status = ResultStatus.Warning;
        }

        /// <summary>
        /// Enters the result of each sent name (the commander's (name, mode, response) list,
        /// nested for sequences) into results and returns their sum. A response that is a text is
        /// an error; a read without a value got no answer.
        /// </summary>
        public static NamedResult UpdateNamedResult(Dictionary<string, NamedResult> results, List<Tuple<string, ReadWriteModes, object>> responses, string name = null)
        {
            // The sum starts as Succeeded and can only fall to Warning, so a failed entry shows as
            // a warning in the sum while its own entry keeps Failed.
            var sum = new NamedResult { Name = name ?? string.Empty, Result = new ExecResult { Status = ResultStatus.Succeeded } };
            if (responses == null)
                return sum;
            foreach (var response in responses)
            {
                if (response == null)
                    continue;
                NamedResult current;
                // A nested list is a sequence: each inner name is entered by the recursive call,
                // and the sequence's own entry is the inner sum under its name.
                if (response.Item3 is List<Tuple<string, ReadWriteModes, object>> inner)
                {
                    current = UpdateNamedResult(results, inner, response.Item1);
                }
                else
                {
                    current = new NamedResult { Name = response.Item1, Result = new ExecResult() };
                    // The value is the second item of either tuple shape; any other response
                    // leaves it null.
                    object value = response.Item3 is Tuple<long, object> par ? par.Item2 : (response.Item3 as Tuple<ParameterBatchHelperUtils.UATResponse, object>)?.Item2;
                    if (response.Item3 is string error)
                    {
                        current.Result.Status = ResultStatus.Failed;
                        current.Result.Info = error;
                    }
                    else if (value == null && response.Item2 != ReadWriteModes.Write)
                    {
                        current.Result.Status = ResultStatus.Failed;
                        current.Result.Info = string.Format("{0}: {1}", response.Item1, Resources.errNoResponse);
                    }
                    else
                    {
                        current.Result.Status = ResultStatus.Succeeded;
                        // A read of "Speed" answered with 5 gives "Speed = 5".
                        current.Result.Info = value == null ? string.Empty : string.Format("{0} = {1}", response.Item1, value);
                    }
                }
                // Entries without a name count toward the sum but are not stored; a name sent
                // twice keeps its last result.
                if (!string.IsNullOrEmpty(current.Name))
                    results[current.Name] = current;
                adjustNamedResult(sum, current);
            }
            return sum;
        }

        /// <summary>
        /// The result entered for the name; a name without one was not handled.
        /// </summary>
        public static NamedResult GetResult(string name, Dictionary<string, NamedResult> results)
        {
            if (name != null && results != null && results.TryGetValue(name, out NamedResult result))
                return result;
            // The NotHandled result is built fresh and is not added to results.
            return new NamedResult { Name = name, Result = new ExecResult { Status = ResultStatus.NotHandled } };
        }

        #endregion
    }
}
