/*
 * Wizard page for viewing and changing the RS485 baud rates of active sensors and of the host COM
 * ports. On entering, it builds one helper row per active sensor and one row per known RS485 port.
 * While the page is shown, a one-second timer refreshes channel states, selectability, button
 * states and the port list. Load and Apply collect the selected sensors whose bus is online and
 * hand them to the master's batch background worker as a chain: a hardware-version check, a Fill
 * step that queues requests, a final Get step that reads results back into the rows, and a
 * completion handler that writes the message box. A confirmed new rate is copied into the sensor
 * settings and into the communication helper's port table, and then the RS485 device is
 * reinitialised.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using static SmartFrame.App.Forms.Connection.RS485ConnectionSettings;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
	/// <summary>
	/// Interaction logic for TWRS485Settings.xaml
	/// </summary>
	public partial class TWRS485Settings : SmartFrame.WPF.Controls.WizardPage
	{
		/// <summary>
		/// Owning configurator view; it supplies the settings, communication helper, batch helper
		/// and background worker used throughout the page.
		/// </summary>
		private View_TMEMConfigurator Master;

		/// <summary>
		/// Read once in the constructor from Master.communicationHelper; holds the COM port list
		/// and the per-port RS485 baud table that this page shows and edits.
		/// </summary>
		private CommunicationHelper comHelper;
		#region prop

		/// <summary>
		/// Returns null whenever Master, its settings or their TISF is null, so the property itself
		/// never throws; callers below use the result without a null check.
		/// </summary>
		private TISFSettings tisf
		{
			get
			{
				if (Master?.settings?.TISF != null)
					return Master.settings.TISF;
				else
					return null;
			}
		}
		/// <summary>
		/// Topology of the current TISF, or null when there is none; it supplies the
		/// sensor-to-device mapping and the per-port rates already loaded.
		/// </summary>
		private TopologySettings Topology
		{
			get
			{
				if (tisf != null)
					return tisf.Topology;
				else
					return null;
			}
		}

		#endregion prop

		/// <summary>
		/// used for color change of channel status
		/// </summary>
		DispatcherTimer dispatcherTimer = new DispatcherTimer();

		/// <summary>
		/// One row per active sensor, rebuilt by createSensorList; the background steps address
		/// rows by index through getSensorHelper.
		/// </summary>
		ObservableList<SelectedSensorHelper> selectableSensors;
		/// <summary>
		/// Each createCOMPortList call replaces this with a new instance, so the bound ItemsSource
		/// has to be reassigned after every rebuild.
		/// </summary>
		ObservableList<ActiveCOMPortHelper> activePorts;


		// Default RS485 baud rate 
		RS485Baudrates mainRS485Baudrate = RS485Baudrates._115200;

		/// <summary>
		/// comHelper must be taken from Master before anything uses it. If the baud-rate combo's
		/// SelectionChanged fires inside InitializeComponent, selectableSensors is still null at
		/// that point, and the null check in the handler covers that case.
		/// </summary>
		public TWRS485Settings(View_TMEMConfigurator Master)
		{
			this.Master = Master;
			this.comHelper = Master.communicationHelper;

			InitializeComponent();

			KeyText = Properties.Resources.str_TWRS485Settings_Key;
			Title = Properties.Resources.str_TWRS485Settings_Title;
			Subtitle = Properties.Resources.str_TWRS485Settings_Subtitle;

			// The timer ticks once per second; it is started in OnPageEnter and stopped in
			// OnPageLeave, so refreshes only run while the page is visible.
			dispatcherTimer.Interval = TimeSpan.FromMilliseconds(1000);
			dispatcherTimer.Tick += OnDispatcherTimerTick;

			selectableSensors = new ObservableList<SelectedSensorHelper>();
			activePorts = new ObservableList<ActiveCOMPortHelper>();
		}

		public override bool OnPageEntering()
		{
			// Collects the keys of all active sensors and hands them to Master.InitHWProxies
			// before the base class decides whether entering is allowed.
			int[] list = tisf.Sensors.Keys.Where((int key) => { return tisf.Sensors[key].IsActive; }).ToArray();
			Master.InitHWProxies(list);
			return base.OnPageEntering();
		}

		public override void OnPageEnter()
		{
			// init runs before the timer starts, so the first tick already works on freshly built
			// lists.
			init();
			dispatcherTimer.Start();
			base.OnPageEnter();
		}

		public override void OnPageLeave()
		{
			dispatcherTimer.Stop();
			base.OnPageLeave();
		}

		/// <summary>
		/// Rebuilds both lists and rebinds them, because each create call makes a new collection;
		/// it also clears the message text.
		/// </summary>
		public void init()
		{
			createSensorList();
			createCOMPortList();
			icSettingsSensors.ItemsSource = selectableSensors;
			icSettingsCOMPorts.ItemsSource = activePorts;
			tbMessages.Text = "";
		}

		/// <summary>
		/// Timer tick to update
		/// - channel status and color
		/// - all settings
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDispatcherTimerTick(object sender, EventArgs e)
		{
			// Order matters here: selectability is updated first, so rows that became unselectable
			// are already deselected when updateConnectionStates counts the selections. Any
			// exception is only logged at verbose level, and the timer keeps ticking.
			try
			{
				updateSelectableStates();
				updateConnectionStates();
				createCOMPortList();
				icSettingsSensors.ItemsSource = selectableSensors;
				icSettingsCOMPorts.ItemsSource = activePorts;
			}
			catch (System.Exception ex)
			{
				LogFileManager.Instance.WriteToLogFile(ex.Message, SwitchLevel.Verbose);
			}
		}

		/// <summary>
		/// For each row, sets the channel label and colour from the bus state and counts active
		/// buses and selected rows. Rows without their own rate are pointed back at
		/// mainRS485Baudrate on every tick.
		/// </summary>
		private void updateConnectionStates()
		{
			int nbActiveBus = 0;
			int nbSelectedSensors = 0;


			foreach (SelectedSensorHelper sensor in selectableSensors)
			{

				if (ConnectionManager.Instance.IsChannelActiv(tisf.Bus(sensor.Settings)))
				{
					sensor.ChannelState = Properties.Resources.str_Active;
					sensor.ChannelStateColor = Brushes.YellowGreen;
					// if not yet updated
					if (Topology.SensorToDeviceMapping[sensor.Settings.Key].ToString() == "RS485" && sensor.COMPort != comHelper.GetRS485ConnectionAsString(sensor.Settings.SerialNumberAsUInt32))
					{
						// Reached only for active RS485-mapped sensors whose shown port differs
						// from the helper's current mapping; the displayed rate is refreshed only
						// when the topology holds a loaded rate for that port.
						sensor.COMPort = getComPortFromSerial(sensor.Settings);
						if (Topology.RS485Baudrates.ContainsKey(comHelper.GetRS485ConnectionAsString(sensor.Settings.SerialNumberAsUInt32)))
						{
							sensor.RS485BaudRate = (int)Topology.RS485Baudrates[comHelper.GetRS485ConnectionAsString(sensor.Settings.SerialNumberAsUInt32)].BaudRate;
						}
					}
					nbActiveBus++;
				}
				else
				{
					sensor.ChannelState = Properties.Resources.str_Inactive;
					sensor.ChannelStateColor = Brushes.Orange;
				}

				if (sensor.SensorSelected)
				{
					nbSelectedSensors++;
				}

				if (!sensor.DifferentBaudRate)
				{
					sensor.RS485ComPortItem = mainRS485Baudrate;
				}

			}
			// Apply and Load are enabled only when at least one bus is active and at least one row
			// is selected. For example, three rows with one active bus and two selected give
			// enabled buttons labelled as Selected; with all three selected they get the
			// all-sensors label.
			if (nbActiveBus > 0)
			{
				btnApply.IsEnabled = true;
				btnLoad.IsEnabled = true;

				if (nbSelectedSensors < selectableSensors.Count)
				{
					btnApply.BottomRowText = Modules.View.TMEMConfigurator.Properties.Resources.str_Selected;
					btnLoad.BottomRowText = Modules.View.TMEMConfigurator.Properties.Resources.str_Selected;
				}
				else
				{
					btnApply.BottomRowText = Modules.View.TMEMConfigurator.Properties.Resources.str_AllSensors;
					btnLoad.BottomRowText = Modules.View.TMEMConfigurator.Properties.Resources.str_AllSensors;
				}
			}
			else
			{
				btnApply.IsEnabled = false;
				btnLoad.IsEnabled = false;
			}
			if (nbSelectedSensors == 0)
			{
				btnApply.IsEnabled = false;
				btnLoad.IsEnabled = false;
			}
		}

		private void updateSelectableStates()
		{
			// A row is selectable only when its bus is active and the batch helper accepts the
			// sensor key's interface. In every other case the selection is also cleared, so Load
			// and Apply skip the row.
			foreach (SelectedSensorHelper sensor in selectableSensors)
			{
				if (ConnectionManager.Instance.IsChannelActiv(tisf.Bus(sensor.Settings)))
				{
					if (Master.tisfBatchHelper.getUserIfcfromSensor(sensor.Settings.Key))
					{
						sensor.SensorSelectable = true;
					}
					else
					{
						// do not allow; could be a CAN FF or ....
						sensor.SensorSelectable = false;
						sensor.SensorSelected = false;
					}
				}
				else
				{
					sensor.SensorSelectable = false;
					sensor.SensorSelected = false;
				}
			}
		}

		private void btnLoad_Click(object sender, RoutedEventArgs e)
		{
			tbMessages.DataContext = string.Empty;
			List<SensorSettings> items = new List<SensorSettings>();
			// Only selected rows are considered. A selected row whose bus is offline is reported,
			// gets its fallback rate back and is deselected. Load starts only when at least one
			// sensor remains.
			for (int i = 0; i < selectableSensors.Count; i++)
			{
				// only for selected sensors
				if (selectableSensors[i].SensorSelected)
				{
					if (ConnectionManager.Instance.IsChannelActiv(tisf.Bus(selectableSensors[i].Settings)))
					{
						items.Add(selectableSensors[i].Settings);
					}
					else
					{
						// set sensor state as offline
						ErrorManager.Instance.HandleError(selectableSensors[i].ChannelStr + ": " + selectableSensors[i].Settings.HMIName + " - Offline", SwitchLevel.Error);
						selectableSensors[i].RS485BaudRate = selectableSensors[i].PreviousRS485BaudRate;
						selectableSensors[i].SensorSelected = false;
					}
				}
			}
			if (items.Count > 0)
			{
				Load(items.ToArray());
			}
		}

		/// <summary>
		/// SelectionChanged event handler for main comport baud rate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbRS485BaudRates_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// When the list is empty, mainRS485Baudrate is left unchanged as well, because the
			// assignment sits inside the same check.
			if (selectableSensors != null)
			{
				if (selectableSensors.Count > 0 && sender is ComboBox)
				{
					foreach (SelectedSensorHelper sensor in selectableSensors)
					{
						// if baud rate not different for sensor, update
						if (!sensor.DifferentBaudRate)
						{
							// Only rows without DifferentBaudRate follow the main choice; rows
							// with their own rate keep their RS485ComPortItem.
							sensor.RS485ComPortItem = (RS485Baudrates)(sender as ComboBox).SelectedItem;
						}
					}

					mainRS485Baudrate = (RS485Baudrates)(sender as ComboBox).SelectedItem;
				}
			}
		}

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			tbMessages.DataContext = string.Empty;
			// Runs first so that each selected row's RS485BaudRate holds the target rate that
			// SetRS485SensorBaudrateFillBGW sends, with the old value kept in
			// PreviousRS485BaudRate. The offline check that follows mirrors btnLoad_Click.
			UpdateRS485BaudRatesForUpload();
			List<SensorSettings> items = new List<SensorSettings>();
			for (int i = 0; i < selectableSensors.Count; i++)
			{
				if (selectableSensors[i].SensorSelected)
				{
					if (ConnectionManager.Instance.IsChannelActiv(tisf.Bus(selectableSensors[i].Settings)))
					{
						items.Add(selectableSensors[i].Settings);
					}
					else
					{
						// set sensor state as offline
						ErrorManager.Instance.HandleError(selectableSensors[i].ChannelStr + ": " + selectableSensors[i].Settings.HMIName + " - Offline", SwitchLevel.Error);
						selectableSensors[i].RS485BaudRate = selectableSensors[i].PreviousRS485BaudRate;
						selectableSensors[i].SensorSelected = false;
					}
				}
			}

			// start bgw to apply to hw
			if (items.Count > 0)
			{
				Apply(items.ToArray());
			}
		}


		private void createSensorList()
		{
			// Builds a fresh row list from the active sensors in dictionary order. The channel
			// text comes from the bus, the device mapping from the topology and the COM port from
			// the serial number. IsMoxa is read from the sensor's TMIB entry only when TMIBs exist
			// and the index is non-negative.
			selectableSensors = new ObservableList<SelectedSensorHelper>();

			foreach (SensorSettings sensor in tisf.Sensors.Values.Where((SensorSettings a) => { return a.IsActive; }).ToArray())
			{
				SelectedSensorHelper shelper = new SelectedSensorHelper(sensor);
				shelper.ChannelStr = tisf.Bus(sensor).ToString();
				shelper.DeviceMapping = Topology.SensorToDeviceMapping[shelper.Settings.Key].ToString();
				shelper.COMPort = getComPortFromSerial(sensor);
				if (tisf.TMIBs.Count > 0 && sensor.TMIB >= 0)
				{
					shelper.IsMoxa = tisf.TMIBs[sensor.TMIB].IsMoxa;
				}
				else
				{
					shelper.IsMoxa = false;
				}
				// For active RS485 sensors with a known port, a rate already loaded into the
				// topology for that port is shown straight away.
				if (ConnectionManager.Instance.IsChannelActiv(tisf.Bus(shelper.Settings)))
				{
					// check for loaded baudrates and directly display
					if (getComPortFromSerial(sensor) != "" && getComPortFromSerial(sensor) != null)
						if (Topology.SensorToDeviceMapping[shelper.Settings.Key].ToString() == "RS485")
						{
							if (Topology.RS485Baudrates.ContainsKey(getComPortFromSerial(sensor)))
							{
								shelper.RS485BaudRate = (int)Topology.RS485Baudrates[getComPortFromSerial(sensor)].BaudRate;
							}
						}
				}


				if (ConnectionManager.Instance.IsChannelActiv(tisf.Bus(shelper.Settings)))
				{
					shelper.ChannelState = Properties.Resources.str_Active;
					shelper.ChannelStateColor = Brushes.YellowGreen;
				}
				else
				{
					shelper.ChannelState = Properties.Resources.str_Inactive;
					shelper.ChannelStateColor = Brushes.Orange;
				}
				// set first sensor with header
				if (selectableSensors.Count == 0)
				{
					// Only the first row added gets IsHeader.
					shelper.IsHeader = true;
				}
				selectableSensors.Add(shelper);
			}
		}

		private void Load(object[] sensors)
		{
			// Nothing runs for a null or empty array. Otherwise the master's batch worker gets the
			// hardware-version check and the RS485 info Fill step, with
			// LoadRS485SensorInfoNumGetBGW as the final batch and OWCLoadBGW as the completion
			// handler.
			if (sensors != null && sensors.Length != 0)
			{

				BGWDelegate[] BGWFunctions =
				{
					TISFBatchHelper.EnsureHWVersionBGW,
					LoadRS485SensorInfoNumFillBGW
				};
				BGWArguments BGWargs = new BGWArguments(BGWFunctions, new BGWDelegateArguments(sensors));
				BGWargs.OnWorkCompleted = OWCLoadBGW;
				BGWargs.OnFinalBatch = LoadRS485SensorInfoNumGetBGW;
				BGWargs.Owner = Root as Window;
				BGWargs.FunctionsInfo = new string[] { Properties.Resources.CheckHWVersionBGW, Properties.Resources.IWRelays_bgwLoad_0 };
				BGWargs.FunctionsStartPercentage = new int[] { 2,30, 80 ,95};

				Master.BBGW.Run(BGWargs);
			}
		}

		private void Apply(object[] sensors)
		{
			// Same chain as Load, but with the baud-rate change steps:
			// SetRS485SensorBaudrateFillBGW, then SetRS485SensorBaudrateGetBGW as the final batch,
			// and OWCApplyBGW to commit and report.
			if (sensors != null && sensors.Length != 0)
			{
				BGWDelegate[] BGWFunctions =
				{
					TISFBatchHelper.EnsureHWVersionBGW,
					SetRS485SensorBaudrateFillBGW
				};

				BGWArguments BGWargs = new BGWArguments(BGWFunctions, new BGWDelegateArguments(sensors));
				BGWargs.OnWorkCompleted = OWCApplyBGW;
				BGWargs.OnFinalBatch = SetRS485SensorBaudrateGetBGW;
				BGWargs.Owner = Root as Window;
				BGWargs.FunctionsInfo = new string[] { Properties.Resources.CheckHWVersionBGW, Properties.Resources.IWRelays_bgwLoad_0 };
				BGWargs.FunctionsStartPercentage = new int[] { 2, 30, 80, 95 };
				Master.BBGW.Run(BGWargs);
			}
		}

		private uint getSensorSerial(int sensor_key)
		{
			foreach (SensorSettings s in tisf.Sensors.Values.Where((SensorSettings a) => { return a.IsActive; }).ToArray())
			{
				if (s.Key == sensor_key)
					return s.SerialNumberAsUInt32;
			}
			return 0;
		}

		/// <summary>
		/// Get Selected sensor for bgw functions
		/// </summary>
		/// <param name="skey"></param>
		/// <returns></returns>
		private int getSensorHelper(int skey)
		{
			// Returns the index of the first row with the given sensor key, or -1 when the list is
			// null or empty or has no such row.
			if (selectableSensors != null && selectableSensors.Count > 0)
			{
				foreach (SelectedSensorHelper s in selectableSensors)
				{
					if (s.Settings.Key == skey)
						return selectableSensors.IndexOf(s);
				}
			}
			return -1;
		}

		/// <summary>
		/// Helper: get comport from sensor serial number
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string getComPortFromSerial(SensorSettings s)
		{
			// A serial of 0 yields an empty string without asking the helper. Any exception from
			// the lookup also becomes an empty string, so callers test for empty instead of
			// catching.
			if (s.SerialNumberAsUInt32 == 0)
				return string.Empty;

			try
			{
				return comHelper.GetRS485ConnectionAsString(s.SerialNumberAsUInt32);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Stores the row's current rate for its COM port in comHelper.rs485ComPortBaudrates,
		/// replacing an existing entry or adding a new one. A parse or lookup failure is swallowed,
		/// and the RS485 reinit below still runs, even when the port is blank.
		/// </summary>
		private void updateHW_ComportBaudrates(SelectedSensorHelper sensor)
		{
			// Update HW
			try
			{
				string comport = getComPortFromSerial(sensor.Settings);
				// Enum.Parse takes the integer rate as text and yields the enum value whose
				// underlying number equals it.
				RS485ConnectionSettings.RS485Baudrates bdr = (RS485Baudrates)Enum.Parse(typeof(RS485Baudrates), sensor.RS485BaudRate.ToString());
				if (!string.IsNullOrWhiteSpace(comport))
				{
					if (comHelper.rs485ComPortBaudrates.ContainsKey(comport))
					{
						comHelper.rs485ComPortBaudrates[comport] = new RS485ConnectionSettings.RS485ComPortHelper(comport, bdr, true);
					}
					else
					{
						comHelper.rs485ComPortBaudrates.Add(comport, new RS485ConnectionSettings.RS485ComPortHelper(comport, bdr, true));
					}
				}
			}
			catch
			{
			}

			// Update HW

			comHelper.reinitDevice(CommunicationHelper.DeviceType.RS485);


		}



		private void UpdateRS485BaudRatesForUpload()
		{
			// For each selected row, saves the current rate as the fallback and sets the rate to
			// send. That is the row's own RS485ComPortItem when DifferentBaudRate is set,
			// otherwise mainRS485Baudrate, in both cases as the enum's integer value.
			foreach (SelectedSensorHelper sensor in selectableSensors)
			{
				if (sensor.SensorSelected)
				{
					// save previous baud rate for recovery
					sensor.PreviousRS485BaudRate = sensor.RS485BaudRate;
					if (sensor.DifferentBaudRate)
					{
						sensor.RS485BaudRate = (int)sensor.RS485ComPortItem;
					}
					else
					{
						sensor.RS485BaudRate = (int)mainRS485Baudrate;
					}
				}
			}
		}


		/// <summary>
		/// Load completed; update message string
		/// </summary>
		/// <param name="Master"></param>
		/// <param name="Context"></param>
		/// <param name="Result"></param>
		private void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
		{
			// The shared completion helper writes the result into tbMessages, using the Load
			// button's text.
			BatchBackgroundWorker.OnWorkCompleted(this.tbMessages, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
		}

		/// <summary>
		/// Apply completed; update message string
		/// </summary>
		/// <param name="Master"></param>
		/// <param name="Context"></param>
		/// <param name="Result"></param>
		private void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
		{
			// commit change
			if (string.IsNullOrWhiteSpace(Result) && Context != null)
			{
				// Each context sensor is committed only when the result is empty or whitespace and
				// a context exists; every commit passes the "#noUndoRedoEvent" tag.
				foreach (SensorSettings s in Context.Sensors)
				{
					Master.contextIW.CommitChange(s, null, "#noUndoRedoEvent");
				}
				;
			}
			BatchBackgroundWorker.OnWorkCompleted(this.tbMessages, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
		}



		/// <summary>
		/// Start BGW to load RS485 info and fill into sensor list for further uploads
		/// </summary>
		/// <param name="Master"></param>
		/// <param name="Context"></param>
		/// <returns></returns>
		private string LoadRS485SensorInfoNumFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
		{
			// Fill step of Load: queues an info request for each sensor that still has a row and a
			// supported interface. The first exception ends the loop, and its message becomes the
			// step's result.
			if (Context == null) return string.Empty;
			try
			{
				foreach (SensorSettings sensor in Context.Sensors)
				{
					if (getSensorHelper(sensor.Key) >= 0)
					{
						if (Master.tisfBatchHelper.getUserIfcfromSensor(sensor.Key))
						{
							Master.tisfBatchHelper.loadSensorRS485InfoNum_Fill(sensor.Key);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				return ex.Message;
			}

			return string.Empty;
		}

		/// <summary>
		/// Load RS485 client num according to filled sensor list
		/// </summary>
		/// <param name="Master"></param>
		/// <param name="Context"></param>
		/// <returns></returns>
		private string LoadRS485SensorInfoNumGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
		{
			// Final step of Load: reads each supported sensor's rate into its row and makes it the
			// new fallback. Unsupported sensors are warned about, deselected, made unselectable
			// and given back their fallback rate.
			if (Context == null) return string.Empty;

			foreach (SensorSettings sensor in Context.Sensors)
			{
				int ihelper = getSensorHelper(sensor.Key);
				// only if sensor is selected
				if (ihelper >= 0)
				{
					if (Master.tisfBatchHelper.getUserIfcfromSensor(sensor.Key))
					{
						// read RS485 baud rate directly into selected sensor helper
						selectableSensors[ihelper].RS485BaudRate = Master.tisfBatchHelper.loadSensorRS485Baud_GetValues(selectableSensors[ihelper].Settings.Key);
						selectableSensors[ihelper].PreviousRS485BaudRate = selectableSensors[ihelper].RS485BaudRate;
					}
					// otherwise, it was reported as not RS485 supported in Fill step !
					else
					{
						ErrorManager.Instance.HandleError(selectableSensors[ihelper].ChannelStr + ": " + selectableSensors[ihelper].Settings.HMIName + " - Interface does not support RS485 settings !", SwitchLevel.Warning);
						selectableSensors[ihelper].SensorSelected = false;
						selectableSensors[ihelper].SensorSelectable = false;
						selectableSensors[ihelper].RS485BaudRate = selectableSensors[ihelper].PreviousRS485BaudRate;
					}

					// check if baud rate detected
					if (selectableSensors[ihelper].RS485BaudRate != 0)
					{
						try
						{
							RS485Baudrates bdr = (RS485ConnectionSettings.RS485Baudrates)Enum.Parse(typeof(RS485ConnectionSettings.RS485Baudrates), selectableSensors[ihelper].RS485BaudRate.ToString());
							ErrorManager.Instance.HandleError(selectableSensors[ihelper].ChannelStr + ": " + selectableSensors[ihelper].Settings.HMIName + " - RS485 baud rate : " + selectableSensors[ihelper].RS485BaudRate.ToString(), SwitchLevel.Error);
							UpdateRS485BaudRateInSensorSettings(selectableSensors[ihelper].Settings.Key, selectableSensors[ihelper].Settings.SerialNumberAsUInt32, (int)bdr);
						}
						catch
						{
							ErrorManager.Instance.HandleError(selectableSensors[ihelper].ChannelStr + ": " + selectableSensors[ihelper].Settings.HMIName + " - Unable to read RS485 baud rate ! ", SwitchLevel.Warning);
						}
					}
				}

			}
			return string.Empty;
		}

		/// <summary>
		/// Upload RS485 baud rates to devices
		/// </summary>
		/// <param name="Master"></param>
		/// <param name="Context"></param>
		/// <returns></returns>
		private string SetRS485SensorBaudrateFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
		{
			// Fill step of Apply: sends each supported sensor the rate prepared on its row by
			// UpdateRS485BaudRatesForUpload. An exception stops the loop, and its message becomes
			// the result.
			if (Context == null) return string.Empty;

			try
			{
				foreach (SensorSettings sensor in Context.Sensors)
				{
					if (getSensorHelper(sensor.Key) >= 0)
					{
						if (Master.tisfBatchHelper.getUserIfcfromSensor(sensor.Key))
						{
							// The rate sent is the one chosen on the helper for this sensor.
							Master.tisfBatchHelper.changeSensorRS485Interface_Fill(sensor.Key, selectableSensors[getSensorHelper(sensor.Key)].RS485BaudRate);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				return ex.Message;
			}
			return string.Empty;
		}


		/// <summary>
		/// Init RS485 after upload
		/// </summary>
		/// <param name="Master"></param>
		/// <param name="Context"></param>
		/// <returns></returns>
		private string SetRS485SensorBaudrateGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
		{
			// Final step of Apply: reads back the rate each supported sensor now reports and
			// compares it with the one requested on its row.
			if (Context == null) return string.Empty;

			foreach (SensorSettings sensor in Context.Sensors)
			{
				int ihelper = getSensorHelper(sensor.Key);
				if (ihelper >= 0)
				{
					// only if interface supports RS485
					if (Master.tisfBatchHelper.getUserIfcfromSensor(sensor.Key))
					{
						int newRS485 = Master.tisfBatchHelper.changeSensorRS485Interface_GetValues(sensor.Key);
						// Success needs a nonzero readback equal to the requested rate; for
						// example, requested 19200 and read 19200 is accepted. A readback of 0 or
						// of another value restores the fallback and deselects the row. The next
						// timer tick recomputes SensorSelectable from the bus and interface state.
						if (newRS485 != 0 && newRS485 == selectableSensors[ihelper].RS485BaudRate)
						{
							// new RS485 is set in sensor
							// save previous baudrate for possible recovery
							selectableSensors[ihelper].PreviousRS485BaudRate = newRS485;
							ErrorManager.Instance.HandleError(selectableSensors[ihelper].ChannelStr + ": " + selectableSensors[ihelper].Settings.HMIName +
								Properties.Resources.str_TWRS485Settings_BaudRateSet + newRS485.ToString(), SwitchLevel.Error);
							//  HW Update: write RS485 to Hardware comport configurator to Hardware settinge
							Dispatcher.Invoke(new Action(() => { updateHW_ComportBaudrates(selectableSensors[ihelper]); }));
							// configurator json: write RS485 to json
							UpdateRS485BaudRateInSensorSettings(selectableSensors[ihelper].Settings.Key, selectableSensors[ihelper].Settings.SerialNumberAsUInt32, newRS485);
						}
						else
						{
							// restore baudrateHelper with previous
							ErrorManager.Instance.HandleError(selectableSensors[ihelper].ChannelStr + ": " + selectableSensors[ihelper].Settings.HMIName +
							Properties.Resources.str_TWRS485Settings_ErrorMessage, SwitchLevel.Error);
							selectableSensors[ihelper].RS485BaudRate = selectableSensors[ihelper].PreviousRS485BaudRate;
							// refresh list/ combobox item sources 
							selectableSensors[ihelper].SensorSelected = false;
							// next load needed
							selectableSensors[ihelper].SensorSelectable = false;
						}
					}
					else
					{
						ErrorManager.Instance.HandleError(selectableSensors[ihelper].ChannelStr + ": " + selectableSensors[ihelper].Settings.HMIName +
							Properties.Resources.str_TWRS485Settings_ErrorMessageInterface, SwitchLevel.Error);
						selectableSensors[ihelper].RS485BaudRate = selectableSensors[ihelper].PreviousRS485BaudRate;
						selectableSensors[ihelper].SensorSelected = false;
						selectableSensors[ihelper].SensorSelectable = false;
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Writes the rate into every active sensor whose key and serial both match; with no match,
		/// the settings stay unchanged.
		/// </summary>
		private void UpdateRS485BaudRateInSensorSettings(int sensor_key, uint sensor_serial, int rs485baudrate)
		{
			foreach (SensorSettings s in tisf.Sensors.Values.Where((SensorSettings a) => { return a.IsActive; }).ToArray())
			{
				if (s.Key == sensor_key && s.SerialNumberAsUInt32 == sensor_serial)
				{
					s.RS485Baudrate = rs485baudrate;
				}
			}
		}

		public void createCOMPortList()
		{
			// Rebuilds the port rows in comHelper.COMPorts order, keeping only ports that have an
			// entry in rs485ComPortBaudrates; the first port kept is flagged as header.
			activePorts = new ObservableList<ActiveCOMPortHelper>();

			// foreach com Port in comHelper
			foreach (string port in comHelper.COMPorts)
			{
				if (comHelper.rs485ComPortBaudrates.ContainsKey(port))
				{
					ActiveCOMPortHelper chelper = new ActiveCOMPortHelper(comHelper.rs485ComPortBaudrates[port]);

					// set first port with header
					if (activePorts.Count == 0)
						chelper.IsHeader = true;

					activePorts.Add(chelper);
				}
			}
		}

		private void btnReset_Click(object sender, RoutedEventArgs e)
		{
			// The clicked element's DataContext is the port row it belongs to; any other context
			// is ignored.
			object dc = (sender as FrameworkElement).DataContext;
			if (dc is ActiveCOMPortHelper)
			{
				string comport = ((dc as ActiveCOMPortHelper).COMPortSetting).COMPort;
				resetRS485BaudRate(comport);
			}
		}

		private void resetRS485BaudRate(string comport)
		{
			// A blank port does nothing. A port missing from the baud table returns without a
			// reinit. A known port is reset to _115200, and then the RS485 device is
			// reinitialised.
			if (!string.IsNullOrWhiteSpace(comport))
			{
				if (comHelper.rs485ComPortBaudrates.ContainsKey(comport))
				{
					RS485Baudrates bdr = RS485Baudrates._115200; //just use max baud - will be changed by load setting
					comHelper.rs485ComPortBaudrates[comport] = new RS485ConnectionSettings.RS485ComPortHelper(comport, bdr, true);
				}
				else
				{
					return;
				}

				// Update HW
				comHelper.reinitDevice(CommunicationHelper.DeviceType.RS485);
			}

		}
	}
}
