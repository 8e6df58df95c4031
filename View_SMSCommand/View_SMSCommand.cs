/*
 * Connects the SMS command form to the module data flow. Commands arriving on an input sink become
 * form.SendCommand calls, and each CAN frame the form wants to send is cloned, stamped with host
 * time and put on an output source. SetParameter commands carry a ready SMSCommand. SendSequence
 * commands carry seven raw values, from which a command is built and sent once per requested write
 * and read step, on CAN1 and then CAN2 when the channel is "Both". The outcome of each send is
 * appended to the command's Results in send order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using System.ComponentModel;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Basic;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.SMSCommand
{
	[SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Developer, SFUserLevel.Manufacturer })]
	public class View_SMSCommand : ViewModule, IViewSMSCommand, IModuleIdentifier
	{
		private SMSCommandForm form = null;

		SMSCommandSettings settings;
		public override object Settings
		{
			get { return settings; }
			// Null lets the old settings update their batch helper parameters before they are
			// dropped. A non-null value goes to the form, loses log-file capture while the run
			// time is locked, and takes over the batch helper parameters. form must not be null
			// here, because form.Settings is assigned in both cases.
			set
			{
				if (value == null)
				{
					settings?.UpdateBatchHelperParameter();
				}
				settings = (SMSCommandSettings)value; form.Settings = settings;
				if (settings != null)
				{
					// Deactivate command/CMD capture on locked Target System
					SMSCommandSettings smsCmdSet = (SMSCommandSettings)form.Settings;
					// Capture stays on only if it was on and the run time is unlocked, so true
					// with a locked run time becomes false.
					smsCmdSet.WriteCommandToLogFile = smsCmdSet.WriteCommandToLogFile && !SettingsManager.Instance.AppSettings.ModuleManagerSettings.LockedRunTime;

					settings.TakeoverBatchHelperParameter();
				}
			}
		}

		public View_SMSCommand()
			:base(new SMSCommandForm())
		{
			// The base class keeps the form as window; this typed reference reaches SendCommand,
			// Settings and CANDataToSend.
			form = (SMSCommandForm)window;
			form.NewCANDataToSend += form_NewCANDataToSend;
		}

		#region IDisposable methods
		public override void Dispose()
		{
			commandInput.GotNewDataEvent -= commandInput_GotNewDataEvent;
			// Assigning null runs the setter, which still uses form, so this must come before the
			// form is disposed and cleared below.
			Settings = null;

			if (form != null)
			{
				form.NewCANDataToSend -= form_NewCANDataToSend;
				form.Dispose();
				form = null;
			}

			if (timingHelper != null)
			{
				timingHelper.Dispose();
				timingHelper = null;
			}
			base.Dispose();
		}
		#endregion

		private TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();
		private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
		private SmartFrame.App.IO.RealTimeIO timingHelper = new SmartFrame.App.IO.RealTimeIO();
		#region IViewModule methods

		private void form_NewCANDataToSend(object sender, DataEventArgs e)
		{
			e.SyncAwnser = SyncAwnserType.NoAwnser;

			// Cloning means the queued item keeps its values even if the form later changes its
			// CANDataToSend object.
			CANData itemToSend = (CANData)form.CANDataToSend.Clone();
			long HostTime = 0;
			timingHelper.GetCurrentHostTimeStamp(ref HostTime);
			itemToSend.HostTime = HostTime;
			this.canDataOutput.InsertData(itemToSend);

			//check if send command in res is a 255 Type and true force LateAnwser = true
			if (itemToSend.ReadReturnValue == 255)
			{
				e.SyncAwnser = SyncAwnserType.LateAnswer;
			}
		}

		public override void CreateDataInterfaces()
		{
			string Fullsource = this.GetType().Name;
			//Output
			this.canDataOutput.module = Fullsource;
			this.dataInterfaces.Add(this.canDataOutput);
			// The output buffer holds up to 1000 items and the input up to 100, and at most 5
			// sources may feed the input.
			this.canDataOutput.MaxBufferSize = 1000;

			//Input
			this.commandInput.module = Fullsource;
			this.dataInterfaces.Add(this.commandInput);
			this.commandInput.MaxBufferSize = 100;
			this.commandInput.GotNewDataEvent += commandInput_GotNewDataEvent;
			this.commandInput.MaxNrDataSources = 5;
		}

		private void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
		{
			// Request-return events are not commands for this module; they are re-raised unchanged
			// as a new-data event of the output source.
			if (e.SyncType == SyncType.RequestReturn || e.SyncType == SyncType.RequestReturnAssign )
			{
				this.canDataOutput.RaiseNewDataEvent(e);
				return;
			}

			SFCommand command = e.NewData as SFCommand;
			// Only SetParameter with an SMSCommand first, or SendSequence with at least one
			// parameter, go further; anything else returns with Results untouched.
			if ((command == null)
				|| (command.Parameters.Count == 0)// command needs communication partner and command
				|| ((command.Command != SFCommandSwitch.SetParameter
					|| !(command.Parameters[0] is SMSCommand)
					)
					&& (command.Command != SFCommandSwitch.SendSequence)
				)
			)
			{
				return;
			}

			#region execute actions
			if (command.Command != SFCommandSwitch.SendSequence
				&& command.Parameters[0] is SMSCommand)//[SetParameter, Command]
			{
				// SetParameter(Command)
				SMSCommand smsCommand = (SMSCommand)command.Parameters[0];

				// Clearing first means Results holds only this call's outcomes.
				command.Results.Clear();

				// WriteRead is split into a separate write and read only when CheckCAN reports isSecBumper
				// == 1; if CheckCAN fails, a single false result is added and nothing is sent.
				if (smsCommand.ParReadWrite == ReadWriteModes.WriteRead)
				{
					int canNr = 0; int isSecBumper = 0;
					if (ModuleManager.Instance.HWMonitor.CheckCAN(smsCommand.CANNumber.ToString(), ref canNr, ref isSecBumper) == false)
					{
						command.Results.Add(false);
					}
					else
					{
						if (isSecBumper == 1)
						{
							command.Results.Add(form.SendCommand(smsCommand, ReadWriteModes.Write, false));
							command.Results.Add(form.SendCommand(smsCommand, ReadWriteModes.ReadOnly, false));
						}
						else
						{
							command.Results.Add(form.SendCommand(smsCommand, false));
						}
					}
				}
				else
				{
					command.Results.Add(form.SendCommand(smsCommand, false));
				}
			}
			else
			{
				// SendSequence: Parameters must hold seven entries in the order given below, from
				// command text through read/write mode, and the first entry is replaced by the
				// built command.
				command.Results.Clear();

				//create command
				SMSCommand smsCommand =
					SMSCommand.Create(command.Parameters[0],//CmdName/CmdValue String
						Convert.ToInt32(command.Parameters[1]),//DevId
						Convert.ToInt32(command.Parameters[2]),//ParId
						Convert.ToInt32(command.Parameters[3]),//ParAction
						command.Parameters[4],//CAN channel
						(DataTypes)command.Parameters[5],//Format
						(ReadWriteModes)command.Parameters[6],//FForSequenceAndReadWrite = SFCommandSwitch.SendSequence
						2, 0);
				//Read after Write(2), No Medium Timeout(0)

				if (smsCommand == null) //could not create because of convert.to errors whatever
				{
					// When creation fails, Results stays empty and nothing is sent.
					return;
				}

				//send
				if (command.Parameters[4].ToString() == "Both")
				{
					// Example: "Both" with WriteRead yields four results: CAN1 write, CAN1 read,
					// then CAN2 write and CAN2 read from the shared sends below, which run for
					// every channel value.
					smsCommand.CANNumber = "CAN1";
					command.Parameters[0] = smsCommand;
					if ((smsCommand.ParReadWrite == ReadWriteModes.Write) || (smsCommand.ParReadWrite == ReadWriteModes.WriteRead))
					{
						command.Results.Add(form.SendCommand(smsCommand, ReadWriteModes.Write, false));
					}
					if (smsCommand.ParReadWrite == ReadWriteModes.ReadOnly || (smsCommand.ParReadWrite == ReadWriteModes.WriteRead))
					{
						command.Results.Add(form.SendCommand(smsCommand, ReadWriteModes.ReadOnly, false));
					}
					smsCommand.CANNumber = "CAN2";
				}
				
					command.Parameters[0] = smsCommand;
					// Only Write, WriteRead and ReadOnly send anything, and any other mode adds no
					// result. WriteRead is always split into a write and then a read-only send
					// here, unlike the SetParameter branch.
					if ((smsCommand.ParReadWrite == ReadWriteModes.Write) || (smsCommand.ParReadWrite == ReadWriteModes.WriteRead))
					{
						command.Results.Add(form.SendCommand(smsCommand, ReadWriteModes.Write, false));
					}
					if (smsCommand.ParReadWrite == ReadWriteModes.ReadOnly || (smsCommand.ParReadWrite == ReadWriteModes.WriteRead))
					{
						command.Results.Add(form.SendCommand(smsCommand, ReadWriteModes.ReadOnly, false));
					}
				
			}
			#endregion
		}
		#endregion

		#region ContextMenuStrip methods
		protected override void CreateMenuItemList()
		{
			tsmiList = new List<ToolStripMenuItem>();

			ToolStripMenuItem tsmi = new ToolStripMenuItem();

			// The single context-menu item carries View as both switches and zero as its third
			// value.
			tsmi.Tag = new MenuItemHandling(MenuSwitch.View,
				MenuSwitch.View, 0);

			tsmiList.Add(tsmi);
		}
		#endregion

		protected override void UpdateUI(object sender, DataEventArgs e)
		{
		}
	}
}
