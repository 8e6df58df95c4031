/*
 * Generic view module base that links a sequence commander form to a commander module through
 * SFCommand data interfaces. SendQuery, SetParameter and GetParameter build outgoing requests and
 * raise them on commandOutput. getResult then turns the Results list, as filled during the raise,
 * into a (success, payload) tuple. The commander wrappers report failures to the form under the
 * info name SendQueryError. Incoming commands on commandInput are checked and routed by command
 * switch to the manager and parameter handlers. Settings assigned to the module are pushed to form
 * without a null check, so the window must be a FormClass by then.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.App.Module;
using SmartFrame.App.Module.View;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.SequenceCommander.Properties;
using SmartFrame.App.Settings.Module.DataPro;

namespace SmartFrame.Modules.View.SequenceCommander
{
	public abstract class View_SequenceCommander<SettingsClass, FormClass>
		: ViewModule, ICommanderCommandConnector, ISettingsHolder, ICommanderSequenciesConnector
		where SettingsClass : ViewSettings
		where FormClass : SequenceCommanderBaseForm
	{
		#region Settings

		private SettingsClass settings = null;

		public override object Settings
		{
			get
			{
				return settings;
			}
			set
			{
				// Values of another type, including null, are ignored, so the current settings
				// can't be cleared through this setter.
				if (!(value is SettingsClass s))
					return;

				settings = s;
				form.Settings = s;
			}
		}

		#endregion

		#region Attributes

		protected TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
		protected TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();

		#endregion
		
		#region Properties

		// Warning: only use in Form event handling and NOT in module event handling
		//			(independance from module processing)
		protected FormClass form
		{
			get
			{
				// Null when window is not a FormClass.
				return window as FormClass;
			}
		}

		#endregion

		#region Constructor & Destructor

		protected View_SequenceCommander(FormClass formToUse) : base(formToUse)
		{
        }

        #endregion

        #region MenuItems

        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();

            // visible:sequence; open-in-window:sequence
			ToolStripMenuItem tsmi = new ToolStripMenuItem()  // Open in window
			{
				Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewCAN, MenuSwitchOpen.Dummy)
			};
			// A single open-in-window menu entry, whose behaviour comes from its MenuItemHandling
			// tag.
			tsmiList.Add(tsmi);
		}

		#endregion

		#region IDisposable

		public override void Dispose()
		{
            // Detaching the input handler first stops incoming commands from reaching a form that
            // is being disposed.
            commandInput.GotNewDataEvent -= CommandInput_GotNewDataEvent;
            if (form != null && !form.IsDisposed)
                form.Dispose();
			base.Dispose();     // must be last statement due to this.Close() inside
		}

		#endregion

		#region DataProviding

		public override void CreateDataInterfaces()
		{
			dataInterfaces.Add(commandInput);
			commandInput.MaxBufferSize = 20;
			commandInput.GotNewDataEvent += new NewDataEventHandler(CommandInput_GotNewDataEvent);

			dataInterfaces.Add(commandOutput);
		}

        private void CommandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Data that is not an SFCommand, or a command whose sender is this module, is ignored.
            if (!(e.NewData is SFCommand sfCommand) || this.Equals(sender))
                return;

            // A command with no parameters is answered in place: Results becomes [false, message
            // with count 0] and no handler runs.
            if (sfCommand.Parameters.Count == 0)
            {
                sfCommand.Results.Clear();
                sfCommand.Results.Add(false);
                sfCommand.Results.Add(string.Format(SFCommand.SFResult_InvalidParameterCount, 0));
                return;
            }

            switch (sfCommand.Command)
            {
                case SFCommandSwitch.StartManagerSwitch:
                    HandleSFCommand_Manager(sfCommand);
                    break;

                case SFCommandSwitch.SetParameter:
                    HandleSFCommand_Parameter(sfCommand);
                    break;

                // Other command switches are left unanswered, so their Results stay as the sender
                // left them.
                default:
                    break;
            }
        }

        /// <summary>
        /// Empty by default, so manager commands get no results unless a derived module overrides
        /// it.
        /// </summary>
        protected virtual void HandleSFCommand_Manager(SFCommand sfCommand)
        {
        }

        #endregion

        #region UI

        protected override void UpdateUI(object sender, DataEventArgs e)
		{
		}

		/// <summary>
		/// Converts a raw Results list into (success, payload). Null or empty gives (false,
		/// errNotSupported). A single element that is already a tuple is returned as is; otherwise
		/// it is read as the flag with an empty payload. Two elements give (flag, second). More
		/// give (flag, list of the rest), e.g. [true, "a", 5] yields (true, ["a", 5]). The first
		/// element must be a bool, or the cast throws InvalidCastException.
		/// </summary>
		public static Tuple<bool, object> getResult(IList<object> result)
		{
			if (result == null)
				return new Tuple<bool, object>(false, Resources.errNotSupported);

			switch (result.Count)
			{
				case 0:
					break;

				case 1:
					if (result[0] is Tuple<bool, object> tuple)
						return tuple;
					return new Tuple<bool, object>((bool)result[0], string.Empty);

				case 2:
					return new Tuple<bool, object>((bool)result[0], result[1]);

				default:
					List<object> resultList = new List<object>();
					for (int i = 1; i < result.Count; i++)
						resultList.Add(result[i]);
					return new Tuple<bool, object>((bool)result[0], resultList);
			}
			return new Tuple<bool, object>(false, Resources.errNotSupported);
		}

        public Tuple<bool, object> SendQuery(SMSCommandSequenceOp operation, IList<object> parameters)
        {
            if (commandOutput == null)
            {
                return new Tuple<bool, object>(false, Resources.errNotConnected);
            }
            try
            {
                // Parameters are ordered operation, caller parameters, then this module, e.g.
                // getNamedCommand("A") sends [GetNamedCommand, "A", module].
                SFCommand command = new SFCommand(SFCommandSwitch.StartManagerSwitch);
                command.Parameters.Clear();
                command.Parameters.Add(operation);
				if (parameters != null)
				{
					foreach (object parameter in parameters)
						command.Parameters.Add(parameter);
				}
                command.Parameters.Add(this);
                command.Results.Clear();
                commandOutput.RaiseNewDataEvent(new DataEventArgs(command));
			    // Results are read right after the raise, so only answers written during the event
			    // count. getResult runs inside the try, so a non-bool first result also falls to
			    // the catch.
			    return getResult(command.Results);
			}
            catch
            {
            }
			// Any exception, including an invalid result shape, ends as (false, errNotSupported).
			return getResult(null);
		}

        public Tuple<bool, object> SetParameter(string Name, object parValue)
        {
            if (commandOutput == null)
            {
                return new Tuple<bool, object>(false, Resources.errNotConnected);
            }
            try
            {
                SFCommand command = new SFCommand(SFCommandSwitch.SetParameter);
                command.Parameters.Clear();
                command.Parameters.Add(SMSModuleParameterDef.Op.Set);
                command.Parameters.Add(Name);
				command.Parameters.Add(parValue);
                command.Results.Clear();
                commandOutput.RaiseNewDataEvent(new DataEventArgs(command));
                return getResult(command.Results);
			}
            catch
            {
            }
            return getResult(null);
		}

        public Tuple<bool, object> GetParameter(string Name)
        {
            if (commandOutput == null)
            {
                return new Tuple<bool, object>(false, Resources.errNotConnected);
            }
            try
            {
                // Gets use the SetParameter switch too and are told apart by Op.Get as first
                // parameter, e.g. [Op.Get, "SendQueryTimeOut"].
                SFCommand command = new SFCommand(SFCommandSwitch.SetParameter);
                command.Parameters.Clear();
                command.Parameters.Add(SMSModuleParameterDef.Op.Get);
                command.Parameters.Add(Name);
                command.Results.Clear();
                commandOutput.RaiseNewDataEvent(new DataEventArgs(command));
                return getResult(command.Results);
            }
            catch
            {
            }
            return getResult(null);
        }
        #endregion

		#region Commander connectivity

		public IList<string> getCommandList()
		{
			// Success with a payload that is not IList<string> still counts as failure. The error
			// object is passed as the sender argument and null is returned.
			Tuple<bool, object> tuple = SendQuery(SMSCommandSequenceOp.ListNamedCommand, null);
			if (tuple.Item1)
			{
				if (tuple.Item2 is IList<string> idName)
					return idName;
				else
					form.NotifyPropertyChanged(Resources.errInvalidResult, "SendQueryError");
			}
			else
				form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
			return default;
		}
        public abstract bool sendNamedCommand(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, object ParValue, int? newTO = default);

		public SMSCommand.SMSCommand getNamedCommand(string name)
		{
			Tuple<bool, object> tuple = SendQuery(SMSCommandSequenceOp.GetNamedCommand, new List<object> { name });
			if (tuple.Item1)
			{
				if (tuple.Item2 is SMSCommand.SMSCommand cmd)
					return cmd;
				else
					form.NotifyPropertyChanged(Resources.errInvalidResult, "SendQueryError");
			}
			else
				form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
		    return default;
		}

		public bool updateNamedCommand(SMSCommand.SMSCommand cmd, bool isNew)
		{
			// isNew picks AddNamedCommand or UpdateNamedCommand; both send the command object as
			// the only caller parameter.
			var tuple = SendQuery(isNew ? SMSCommandSequenceOp.AddNamedCommand : SMSCommandSequenceOp.UpdateNamedCommand, new List<object> { cmd });
			if (tuple.Item1)
				return true;

			form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
			return false;
		}

		public bool removeNamedCommand(string name)
		{
			var tuple = SendQuery(SMSCommandSequenceOp.RemoveNamedCommand, new List<object> { name });
			if (tuple.Item1)
				return true;

			form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
			return false;
		}


		public abstract IList<String> getSequenceList();

        public abstract SMSCommandSequence getNamedSequence(String name);

		public abstract bool updateNamedSequence(SMSCommandSequence seq, bool isNew);

		public abstract bool removeNamedSequence(String name);

		public bool importFromFile(String name)
		{
			var tuple = SendQuery(SMSCommandSequenceOp.ImportSequencesFromFile, new List<object> { name });
			if (tuple.Item1)
				return true;
			
			form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
			return false;
		}

		public bool exportCommandsToFile(String name, IList<string> commandsToExport)
		{
            // A null or empty selection is reported as a warning without sending any query.
            if (commandsToExport == null || commandsToExport.Count == 0)
            {
                form.NotifyPropertyChanged(string.Format(Resources.wrnNoItemSelected, Resources.strOpExport), "SendQueryError");
                return false;
            }

            var tuple = SendQuery(SMSCommandSequenceOp.ExportSequencesToFile, new List<object>{name, commandsToExport, null});
			if (tuple.Item1)
				return true;

            form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
            return false;
		}


		public abstract bool sendNamedSequence(object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, List<object> ParValues, int? newTO = default);

		public bool breakBatch()
		{
			var tuple = SendQuery(SMSCommandSequenceOp.BreakRunningBatch, null);
			if (tuple.Item1)
				return true;

            form.NotifyPropertyChanged(tuple.Item2, "SendQueryError");
            return false;
		}

		public int? getBatchTimeOut()
		{
			// Returns a value only when the query succeeds and the payload is an int. Any other
			// result, or a failure, gives null, and unlike the other wrappers nothing is reported
			// to the form.
			var tuple = GetParameter("SendQueryTimeOut");
			if (tuple.Item1 && tuple.Item2 is int i)
				return Convert.ToInt32(i);
			return default;
		}
		#endregion
	}
}
