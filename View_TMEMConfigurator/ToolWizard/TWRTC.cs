/*
 * Wizard page that lists configured sensors and real TMIBs, shows the RTC time each device
 * reports, and synchronizes the clocks of the selected devices. On entering, it hooks the sensor
 * and TMIB renderers' Execute events to update each list item's RTC text, fills both lists and
 * selects every item. Then, for each TMIB, it reads and saves the current flags before writing one
 * fixed flag value to it. Leaving first writes the saved flags back, then the final leave unhooks
 * the renderers. Every device operation runs through the BBGW worker one device at a time, with
 * the calling thread blocked until the worker is no longer busy.
 */
using System;
using System.Windows;
using System.Windows.Diagnostics;
using System.Windows.Controls;
using SmartFrame.WPF.Controls;
using System.Collections.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using System.ComponentModel;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Basic;


namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
	// TW for TMEM Direct RTC synchronization
	public partial class TWRTC : WizardPage, INotifyPropertyChanged
	{
		private View_TMEMConfigurator Master;
		private MDXTMEMControl TMEMControl;
		/// <summary>
		/// Set by MarkRTCSuccess when a BBGW run completes; Button_Click resets it to false before
		/// each device, so a run that never reports completion counts as a failure.
		/// </summary>
		private bool tmpResult = false;

		public event PropertyChangedEventHandler PropertyChanged;

		// Properties to hide Lists
		public Visibility ShowSensors
		{
			// Computed from the list's item count, so the change notification raised in
			// OnPageEnter after fillSensors is what makes bindings read it again; the setter
			// ignores values.
			get
			{
				// Switch off the sensors list if empty
				if (0 >= SensorList.Items.Count)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
			set { }
		}

		public Visibility ShowTMIBs
		{
			get
			{
				// Switch off the tmibs list if empty
				if (0 >= TMIBList.Items.Count)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
			set { }
		}

		//Dictionary filled with the TMIB flags from the early Keys 
		Dictionary<int, int> orgTMIBFlags = new Dictionary<int, int>();

		/// <summary>
		/// Takes the MDX control from Master.form once and uses it for the renderer hooks and
		/// device data; DataContext is set to the page itself, so bindings resolve against its
		/// properties such as ShowSensors and ShowTMIBs.
		/// </summary>
		public TWRTC(View_TMEMConfigurator Master)
		{
			this.Master = Master;

			this.TMEMControl = Master.form.MDXControl;

			InitializeComponent();

			// Set texts
			this.KeyText = Properties.Resources.str_TWRTCCatalog_KeyText;
			this.Title = Properties.Resources.str_TWRTC_Title;
			this.Subtitle = Properties.Resources.str_TWRTC_Subtitle;

			this.DataContext = this;
		}

		// Show time of TMIBs by default when this tool is activated
		#region OnPageEnter, OnPageLeaving, OnPageLeave
		public override void OnPageEnter()
		{
			// Subscribed on enter and removed in OnPageLeave; entering twice without leaving would
			// deliver each event to the handler twice.
			TMEMControl.sensorRenderer.Execute += Renderer_Execute;
			TMEMControl.tmibRenderer.Execute += Renderer_Execute;

			fillSensors();

			// IsSelected only reads true for active devices, so inactive items stay unselected
			// despite this loop.
			foreach (TWRTCListItem item in SensorList.Items)
			{
				item.IsSelected = true;
			}

			foreach (TWRTCListItem item in TMIBList.Items)
			{
				item.IsSelected = true;
			}

			// Runs after the lists are filled because it iterates TMIBList.Items; with an empty
			// list it only clears the saved flags.
			StartTMIBsOutputTime();

			// Hide the Lists
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("ShowSensors"));
			}
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("ShowTMIBs"));
			}

			InvalidateVisual();

			base.OnPageEnter();
		}

		public override bool OnPageLeaving()
		{
			// Restores the TMIB flags before the base decides whether leaving is allowed, so the
			// restore runs even if the base then refuses.
			StopTMIBsOutputTime();
			return base.OnPageLeaving();
		}

		public override void OnPageLeave()
		{
			TMEMControl.sensorRenderer.Execute -= Renderer_Execute;
			TMEMControl.tmibRenderer.Execute -= Renderer_Execute;
			base.OnPageLeave();
		}
		#endregion

		// Handle the events
		// Trennen der TMEM und TMIP read results
		#region Execution, fillSensors
		private void Renderer_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Events are told apart by their argument type: a sensor DisplayData event is matched
			// to a sensor item by SensorNr, otherwise a TMIB DisplayData event is matched by
			// DeviceID. The first match is updated and the handler returns, and unmatched events
			// change nothing.
			SensorRenderer.HMIExecutorDisplayData displayDataSensor = e as SensorRenderer.HMIExecutorDisplayData;
			if (displayDataSensor != null && displayDataSensor.action == SensorRenderer.HMIExecutorData.Action.DisplayData)
			{
				foreach (TWRTCListItem i in SensorList.Items)
				{
					SensorSettings sensor = i.device as SensorSettings;

					if (sensor != null && displayDataSensor.sensorNr == sensor.SensorNr)
					{
						i.RTC =  displayDataSensor.dataToDisplay.RTC;
						return;
					}
				}
			}
			else
			{
				TMIBRenderer.HMIExecutorDisplayData displayDataTMIB = e as TMIBRenderer.HMIExecutorDisplayData;
				if (displayDataTMIB != null && displayDataTMIB.action == TMIBRenderer.HMIExecutorData.Action.DisplayData)
				{
					foreach (TWRTCListItem i in TMIBList.Items)
					{
						TMIBSettings tmib = i.device as TMIBSettings;

						if (tmib != null && displayDataTMIB.DeviceID == tmib.DeviceID)
						{
							// TMIB clocks are formatted through TMIBPopup.getRTCString, while the
							// sensor RTC value is assigned as delivered.
							i.RTC = TMIBPopup.getRTCString(displayDataTMIB.dataToDisplay.RTC);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds both lists from the current TISF settings; the items are new objects, so
		/// earlier selections, results and RTC texts are dropped.
		/// </summary>
		private void fillSensors()
		{
			// Refresh the sensors list
			SensorList.Items.Clear();

			foreach (SensorSettings sensor in TMEMControl.Settings.TISF.Sensors.Values)
			{
				SensorList.Items.Add(new TWRTCListItem(sensor, TMEMControl));
			}

			TMIBList.Items.Clear();

			// real TMIP only
			foreach (TMIBSettings tmib in TMEMControl.Settings.TISF.RealTMIBs)
			{
				TMIBList.Items.Add(new TWRTCListItem(tmib, TMEMControl));
			}
		 }
		#endregion

		// Marks the success of the TISFbatchhelper Run in field tmpResult
		#region MarkRTCSuccess
		private void MarkRTCSuccess(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
		{
			// Called as OnWorkCompleted; an empty result string is treated as success, and any
			// other text, or null, is a failure.
			tmpResult = string.Empty.Equals(Result);
		}
		#endregion

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (sender is not Button btn)
				return;

			try
			{
				// Disable the button while working
				btn.IsEnabled = false;

				// Check HW Version first
				// start with the sensors to count the progress
				object[] contexts = new object[1];
				// The contexts array passed here is the one whose first slot is overwritten with
				// each device in the loop below, so one BGWArguments instance is reused for every
				// device.
				BGWArguments Args = new BGWArguments(new BGWDelegate[] {
					new BGWDelegate(TISFBatchHelper.EnsureHWVersionBGW),
					new BGWDelegate(TMEMControl.statisticsRenderer.CheckTimeSyncBGW) }, new BGWDelegateArguments(contexts));

				Args.Owner = this.Root as Window;
				// Places the progress dialog near the bottom of the owner window; for example, a
				// 1000 by 800 owner gives a rect starting at (188, 655) that is 798 by 93.
				Args.DlgPosition = new Rect(new System.Windows.Point(188, Args.Owner.ActualHeight - 145), new System.Windows.Size(Args.Owner.ActualWidth - 202, 93));
				Args.FunctionsInfo = new string[] { Properties.Resources.CheckHWVersionBGW, Properties.Resources.TW_SyncRTCsInfo };
				Args.FunctionsStartPercentage = new int[] { 5, 15, 80 };
				Args.OnWorkCompleted = MarkRTCSuccess;
				Args.ErrorMessage = Properties.Resources.str_TWContext_RTCSyncError + "\n" + Properties.Resources.str_TWContext_CheckConnectionOrDeactivate;

				// Make a list of TWRTCListItems
				List<TWRTCListItem> devices = new();
				// Every item's Result is reset to 0, which hides both indicators, before only
				// selected items are queued; inactive items are never queued because IsSelected is
				// false for them.
				foreach (TWRTCListItem i in SensorList.Items)
				{
					// Mark the work in IsSelected
					i.Result = 0;
					if (i.IsSelected)
					{
						devices.Add(i);
					}
				}

				foreach (TWRTCListItem i in TMIBList.Items)
				{
					// Mark the work in IsSelected
					i.Result = 0;
					if (i.IsSelected)
					{
						devices.Add(i);
					}
				}

				foreach (TWRTCListItem sensor in devices)
				{
					// Reset before each run, so a device whose run throws or never reports
					// completion ends with Result -1.
					tmpResult = false;
					try
					{
						contexts[0] = sensor.device;
						// Adjust the FunctionsInfo
						Args.FunctionsInfo = new string[] { Properties.Resources.TW_SyncRTCsInfo + ": " + sensor.HMIName };
						TMEMControl.owningForm.Master.BBGW.Run(Args);

						// Blocks the calling thread with a fixed 500 ms wait, then polls every 100
						// ms until BBGW is no longer busy, so devices are handled strictly one
						// after another.
						System.Threading.Thread.Sleep(500);

						while (TMEMControl.owningForm.Master.BBGW.IsBusy)
							System.Threading.Thread.Sleep(100);
					}
					catch
					{
					}

					// Successful devices are deselected and failed ones stay selected, so pressing
					// the button again retries only the failures.
					sensor.Result = tmpResult ? 1 : -1;

					// Progress to next sensor, switch off the IsSelected of SUCCEEDED sensors only
					if (sensor.Result > 0)
					{
						sensor.IsSelected = false;
					}
				}
			}
			finally
			{
				// Enable the button again
				btn.IsEnabled = true;
			}
		}

		#region StartTMIBsOutputTime, StopTMIBsOutputTime
		/// <summary>
		/// Makes two passes over TMIBList. The first runs the query and get-values delegates for
		/// each TMIB and records the Flags read, keyed by the TMIB's Key; the second writes one
		/// fixed Flags value to every TMIB item, not only to selected ones.
		/// </summary>
		private void StartTMIBsOutputTime()
		{
			orgTMIBFlags.Clear();

			// Read the status of the TMIB flags
			object[] contexts = new object[1];
			TISFBatchHelper.BGWTMIBFlags Context = new(contexts);

			BGWArguments Args = new BGWArguments(new BGWDelegate[] {
				new BGWDelegate(Master.tisfBatchHelper.ReadTMIBFlagsBGWQuery),                                    
				new BGWDelegate(Master.tisfBatchHelper.ReadTMIBFlagsBGWGetValues) }, Context);

			Args.Owner = this.Root as Window;
			Args.DlgPosition = new Rect(new System.Windows.Point(188, Args.Owner.ActualHeight - 145), new System.Windows.Size(Args.Owner.ActualWidth - 202, 93));
			Args.FunctionsInfo = new string[] { Properties.Resources.TW_SyncRTCsInfo };
			Args.FunctionsStartPercentage = new int[] { 5, 80 };
			Args.OnWorkCompleted = null;
			Args.ErrorMessage = Properties.Resources.str_TWContext_RTCSyncError + "\n" + Properties.Resources.str_TWContext_CheckConnectionOrDeactivate;

			foreach (TWRTCListItem tmib in TMIBList.Items)
			{
				if (tmib.device is TMIBSettings)
				{
					try
					{
						contexts[0] = tmib.device;

						// Adjust the FunctionsInfo
						Args.FunctionsInfo = new string[] { Properties.Resources.TW_SyncRTCsInfo + ": " + tmib.HMIName };

						TMEMControl.owningForm.Master.BBGW.Run(Args);

						// Wait while busy
						while (TMEMControl.owningForm.Master.BBGW.IsBusy)
							System.Threading.Thread.Sleep(100);
					}
					catch
					{
					}
					// A Flags value of int.MaxValue after the run is not recorded, so
					// StopTMIBsOutputTime leaves that TMIB unchanged.
					if (Context.Flags != int.MaxValue)
					{
						orgTMIBFlags[((TMIBSettings)tmib.device).Key] = Context.Flags;
					}
				}
			}

			// Set once before the write pass and shared by every TMIB written below.
			Context.Flags = 3583;

			// Switch on the TMIB flags for the selected TMIBs
			Args.Functions = new BGWDelegate[] { new BGWDelegate(Master.tisfBatchHelper.SetTMIBFlagsBGW) };

			foreach (TWRTCListItem tmib in TMIBList.Items)
			{
				if (tmib.device is TMIBSettings)
				{
					try
					{
						contexts[0] = tmib.device;

						// Adjust the FunctionsInfo
						Args.FunctionsInfo = new string[] { Properties.Resources.TW_SyncRTCsInfo + ": " + tmib.HMIName };

						TMEMControl.owningForm.Master.BBGW.Run(Args);

						// Wait while busy
						while (TMEMControl.owningForm.Master.BBGW.IsBusy)
							System.Threading.Thread.Sleep(100);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Writes back only the TMIBs whose Key was recorded in orgTMIBFlags, each with its own
		/// saved value; the dictionary is left as it is until the next StartTMIBsOutputTime clears
		/// it.
		/// </summary>
		private void StopTMIBsOutputTime()
		{
			// Load batch helpers
			object[] contexts = new object[1];
			TISFBatchHelper.BGWTMIBFlags Context = new(contexts); // input

			BGWArguments Args = new BGWArguments(new BGWDelegate[] {
								new BGWDelegate(Master.tisfBatchHelper.SetTMIBFlagsBGW) }, Context);

			Args.Owner = this.Root as Window;
			Args.DlgPosition = new Rect(new System.Windows.Point(188, Args.Owner.ActualHeight - 145), new System.Windows.Size(Args.Owner.ActualWidth - 202, 93));
			Args.FunctionsInfo = new string[] { Properties.Resources.TW_SyncRTCsInfo };
			Args.FunctionsStartPercentage = new int[] { 5, 80 };
			Args.OnWorkCompleted = null;
			Args.ErrorMessage = Properties.Resources.str_TWContext_RTCSyncError + "\n" + Properties.Resources.str_TWContext_CheckConnectionOrDeactivate;

			// Set the Flags again to original
			foreach (TWRTCListItem tmib in TMIBList.Items)
			{
				if (tmib.device is TMIBSettings && orgTMIBFlags.ContainsKey(((TMIBSettings)tmib.device).Key))
				{
					try
					{
						contexts[0] = tmib.device;

						Context.Flags = orgTMIBFlags[((TMIBSettings)tmib.device).Key];

						// Adjust the FunctionsInfo
						Args.FunctionsInfo = new string[] { Properties.Resources.TW_SyncRTCsInfo + ": " + tmib.HMIName };

						TMEMControl.owningForm.Master.BBGW.Run(Args);

						// Wait while busy
						while (TMEMControl.owningForm.Master.BBGW.IsBusy)
							System.Threading.Thread.Sleep(100);
					}
					catch
					{
					}
				}
			}
		}

		#endregion
	}

	public class TWRTC_Maintenance : TWRTC
	{
		/// <summary>
		/// In InstallationMode the paired page is IWSensors_Installation; in other modes there is
		/// none.
		/// </summary>
		public override Type Buddy(IWizardConfigMode configMode)
		{
			if (!(configMode is InstallationMode))
				return null;
			else
				return typeof(IWSensors_Installation);
		}

		// Added Master to generate Header info
		public TWRTC_Maintenance(View_TMEMConfigurator Master)
			: base(Master)
		{
		}

		/// <summary>
		/// Hidden in InstallationMode, otherwise whatever the base page reports.
		/// </summary>
		public override NavigationStatus Status
		{
			get
			{
				Wizard wizard = (Root as Wizard);

				if (wizard.ConfigMode is InstallationMode)
				{
					return NavigationStatus.Hidden;
				}

				return base.Status;
			}
		}
	}

	// IWRTC changed for Installation mode
	public class TWRTC_Installation : TWRTC
	{
		/// <summary>
		/// Paired with TWRTC_Maintenance only in ToolsMode.
		/// </summary>
		public override Type Buddy(IWizardConfigMode configMode)
		{
			if (!(configMode is ToolsMode))
				return null;
			else
				return typeof(TWRTC_Maintenance);
		}

		// Added Master to generate Header info
		public TWRTC_Installation(View_TMEMConfigurator Master)
			: base(Master)
		{
		}

		/// <summary>
		/// Always Available, regardless of mode.
		/// </summary>
		public override NavigationStatus Status
		{
			get
			{
				return NavigationStatus.Available;
			}
		}
	}

}
