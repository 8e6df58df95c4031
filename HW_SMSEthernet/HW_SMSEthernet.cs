/*
 * Runs one network module that exchanges CAN and port data with other instances over UDP.
 * Assigning Settings builds a pair of servers: one sends and receives alive announcements over
 * multicast, the other carries data. Announcements reach Notify, which either marks the own
 * instance as alive, records another instance, or finds or creates a per-device UDPClient. These
 * clients live in clientList, which is guarded by clientListLock. A data worker drains each
 * client's received items into the output and adds the channel offset. Items arriving at the sink
 * go to clients whose bus number matches, and a monitor worker removes expired clients, builds
 * warnings and derives the module's state flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.Attributes;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.HW.MoxaOnCell;
using SmartFrame.Modules.HW.SMSEthernet.Properties;
using SmartFrame.Util;
using MoxaConnectionStates = SmartFrame.Modules.HW.MoxaOnCell.MoxaClientConnectionStates;
using MoxaConnectionSettings = SmartFrame.Modules.HW.MoxaOnCell.ConnectionSettingsClientList;

namespace SmartFrame.Modules.HW.SMSEthernet
{
	using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;

	[NameTranslation("HW_SMSEthernet", typeof(Resources), comment = "en|{0} control client (c) Example Corp|de|{0} Steuerungsclient (c) Example Corp", lang = "de-DE")]
	[Author("John Doe", "john.doe@example.com", "+00 00 000 00 00")]
	[ModuleIcon("ModuleIcon.png")]
	[Description("Allow data exchange between Smartframe instances")]
	[ModuleSingleInstance]
	[DataInterfaceDataSource(typeof(SFDataItem))]
	[DataInterfaceCommandSource(typeof(SFCommand))]
	[DataInterfaceDataSink(typeof(SFDataItem), SyncType.None, 6)]
	[DataInterfaceCommandSink(typeof(SFCommand), SyncType.None, 1)]
	[UMRName("SMS_Ethernet")]
	public class HW_SMSEthernet : HWModule, INotifyAlive, ISMSEthernetConnection
	{
		private const string DeviceDescriptorFormat = "[0x{0}] {1}:{2}";

		/// <summary>
		/// Both values are compared with Unit.ID2ClientType of an announced ID. Announcements of
		/// the own type never become clients, and announcements of the alive-server type count as
		/// handled in updateAccessibleDevices.
		/// </summary>
		private const int OwnClientType = (int)Unit.ClientIDTypes.SF;
		private const int AliveServerClientType = (int)Unit.ClientIDTypes.Master;

		/// <summary>
		/// Created together with UDPDataManager in InitAliveManagement and disposed together in
		/// CloseAliveManagement; this module is set as its alive sink, so announcements arrive in
		/// Notify(AliveDataItem).
		/// </summary>
		private SmartFrame.Basic.AliveServer UDPConnectionManager;
		/// <summary>
		/// Clients are looked up in its registry, either by client ID or by endpoint key. Its port
		/// is passed to the alive server on start, so the data port is the one that gets announced.
		/// </summary>
		private SmartFrame.Basic.UDPConnectionServer UDPDataManager;
		private RALBETOEthernetSettings settings;

		/// <summary>
		/// Setting this also pushes the data object into the status display when that display is an
		/// EthUDPHWStatus; otherwise only the field changes.
		/// </summary>
		EthUDPHWStatus.Data HWStatusData
		{
			get => hwStatusData;
			set
			{
				hwStatusData = value;
				(HWStatus as EthUDPHWStatus)?.Init(value);
			}
		}
		private EthUDPHWStatus.Data hwStatusData;

		/// <summary>
		/// Milliseconds an announcement stays fresh. It applies both to the own alive tick that
		/// keeps OPEN set and to pruning the other instances.
		/// </summary>
		private const int AliveDeviceTimeOut = 5000;
		/// <summary>
		/// Tick of the last announcement that matched this instance's own ID, address and port; the
		/// monitor loop compares it with AliveDeviceTimeOut.
		/// </summary>
		private long lastOwnAliveTick;

		/// <summary>
		/// Slot 0 of ConnectionStates. Each set, including compound forms such as |=, goes through
		/// notifyConnectionStateChanged, so the status display always shows the latest flags.
		/// </summary>
		private ConnectionState SMSConnectionState
		{
			get => ConnectionStates[0];
			set
			{
				ConnectionStates[0] = value;
				notifyConnectionStateChanged();
			}
		}

		public override object Settings
		{
			get => settings;
			// Order matters: the old servers are torn down and the old settings are unhooked
			// before they are disposed. For new settings the servers are only created here; the
			// result of InitAliveManagement is ignored, and they are started later by OpenHW
			// through StartAliveManagement.
			set
			{
				if (settings != null)
				{
					CloseAliveManagement();
					settings.PropertyChanged -= settings_PropertyChanged;
					settings.Dispose();
				}
				settings = (RALBETOEthernetSettings)value;
				if (settings != null)
				{
					if (HWStatusData != null)
					{
						HWStatusData.Name = settings.Name;
						UpdateServerDescription();
					}
					InitAliveManagement(settings.AliveClientID, settings.AlivePort, settings.AliveMulticastAddress,
						settings.IPAddress, settings.UDPUATInPort);
					settings.PropertyChanged += settings_PropertyChanged;
					ValidateAliveDevices();
				}
			}
		}

		/// <summary>
		/// Returns the alive client ID from the settings, or a fixed fallback ID while no settings
		/// are attached.
		/// </summary>
		public uint ClientID
		{
			get
			{
				if (settings == null)
				{
					return 0x01000001u;
				}
				return settings.AliveClientID;
			}
		}

		/// <summary>
		/// Dispatches on the name of the changed property. Bus offset, mode and name changes are
		/// handled and stop there. Network-related properties rebuild both servers and reopen only
		/// if the data server was active, so changing AlivePort while running closes, rebuilds and
		/// reopens.
		/// </summary>
		private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (EventHelper.IsProperty(e, new[] { "ChannelNrOffset" }))
			{
				UpdateCANBusNumbers();
				return;
			}
			if (EventHelper.IsProperty(e, new[] { "Mode" }))
			{
				ReInitHW();
				return;
			}
			if (EventHelper.IsProperty(e, new[] { "Name" }))
			{
				if (HWStatusData != null)
				{
					HWStatusData.Name = settings.Name;
				}
			}
			else if (EventHelper.IsProperty(e, new[] { "CANSpecSubTypeSensors" }))
			{
				// The list is copied under the lock and the clients are updated outside it, so the
				// lock is not held during client calls.
				List<UDPClient> clients = null;
				lock (clientListLock)
				{
					clients = clientList?.ToList();
				}
				if (clients != null)
				{
					foreach (UDPClient client in clients)
					{
						client.CANSpecSubType = settings.CANSpecSubTypeSensors;
					}
				}
			}
			else if (EventHelper.IsProperty(e, new[] { "NetworkAddress", "MoxaConnectionSettingsList" }))
			{
				ValidateAliveDevices();
			}
			else if (EventHelper.IsProperty(e, new[] { "UDPUATInPort" })
				|| EventHelper.IsProperty(e, new[] { "IPAddress" })
				|| EventHelper.IsProperty(e, new[] { "IPAddress_Host" })
				|| EventHelper.IsProperty(e, new[] { "AlivePort" })
				|| EventHelper.IsProperty(e, new[] { "AliveMulticastAddress" })
				|| EventHelper.IsProperty(e, new[] { "AliveClientID" }))
			{
				// Read before CloseHW, which stops the data server and would otherwise make it
				// look inactive.
				bool wasActive = UDPDataManager?.IsActive ?? false;
				CloseHW();
				if (InitAliveManagement(settings.AliveClientID, settings.AlivePort, settings.AliveMulticastAddress,
					settings.IPAddress, settings.UDPUATInPort) && wasActive)
				{
					OpenHW();
				}
				UpdateServerDescription();
			}
			else if (settings.Mode == Modes.TMIBv2Mode && EventHelper.IsProperty(e, new[] { "Bus", "SerialNumber" }))
			{
				lock (clientListLock)
				{
					foreach (UDPClient client in clientList)
					{
						client.ResetDetectedSerial();
					}
				}
			}
		}

		/// <summary>
		/// The multicast descriptor is always written. The server descriptor stays empty while
		/// there is no alive server or its ID is 0; otherwise it is built from the ID, the
		/// announced server address and the data port.
		/// </summary>
		private void UpdateServerDescription()
		{
			if (HWStatusData == null || Settings == null)
			{
				return;
			}
			HWStatusData.AliveMulticastDescriptor = $"{settings.AliveMulticastAddress}:{settings.AlivePort}";
			uint id = UDPConnectionManager?.ClientID ?? 0U;
			HWStatusData.AliveServerDescriptor = id != 0U
				? string.Format(DeviceDescriptorFormat, id.ToString("X8"),
					UDPConnectionManager?.SFServer.ToString() ?? IPAddress.None.ToString(),
					UDPDataManager?.Port ?? 0)
				: string.Empty;
		}

		private string ConflictAddresses(List<MoxaAsServerSettings> mssList)
		{
			if (mssList == null)
			{
				return string.Empty;
			}
			string hostName = Dns.GetHostName();
			IPAddress[] hostAddresses = Dns.GetHostAddresses(hostName);
			List<string> conflicts = new List<string>();
			foreach (MoxaAsServerSettings mss in mssList)
			{
				if (IPAddress.TryParse(mss.NetworkAddress, out IPAddress address))
				{
					if (hostAddresses.Contains(address))
					{
						conflicts.Add(mss.NetworkAddress);
					}
				}
				else if (!NetworkAddress.IsValid(mss.NetworkAddress) || hostName == mss.NetworkAddress)
				{
					conflicts.Add(mss.NetworkAddress);
				}
			}
			if (!conflicts.Any())
			{
				return string.Empty;
			}
			return string.Join(", ", conflicts);
		}

		/// <summary>
		/// Clients with no configured entry use their client ID as channel number, so ID 3 becomes
		/// channel 3 and bus ChannelNrOffset+3. Each configured entry is then passed to Notify,
		/// which updates or creates its client. Finally the address-conflict text is stored for the
		/// monitor loop and shown right away.
		/// </summary>
		private void ValidateAliveDevices()
		{
			List<UDPClient> clients = null;
			lock (clientListLock)
			{
				clients = clientList?.ToList();
			}
			foreach (UDPClient client in clients ?? Enumerable.Empty<UDPClient>())
			{
				if (GetClientConfigSettings(client.ClientID) == null)
				{
					client.Channel = Convert.ToInt32(client.ClientID);
				}
			}

			// With no configured entries the conflict text is only reset; the monitor loop writes
			// the status message on its next pass.
			if ((settings?.MoxaConnectionSettingsList?.Count ?? 0) == 0)
			{
				addressConflictMessage = string.Empty;
				return;
			}
			foreach (MoxaAsServerSettings mss in settings.MoxaConnectionSettingsList)
			{
				Notify(mss);
			}
			string conflicts = ConflictAddresses(settings.MoxaConnectionSettingsList);
			addressConflictMessage = string.IsNullOrWhiteSpace(conflicts)
				? string.Empty
				: Resources.str_IPAddressConflict + Environment.NewLine + Environment.NewLine + conflicts;
			HWStatusData.Message = addressConflictMessage;
		}

		/// <summary>
		/// Written by ValidateAliveDevices and read on each monitor cycle, where it is put in front
		/// of the other-instance warnings.
		/// </summary>
		private string addressConflictMessage = string.Empty;

		/// <summary>
		/// Linear search of the configured list; the first entry with a matching ClientID wins, and
		/// null means the ID is not configured.
		/// </summary>
		private MoxaAsServerSettings GetClientConfigSettings(uint id)
		{
			foreach (MoxaAsServerSettings mss in settings.MoxaConnectionSettingsList)
			{
				if (mss.ClientID == id)
				{
					return mss;
				}
			}
			return null;
		}

		private bool IsConfigured(uint id)
		{
			return GetClientConfigSettings(id) != null;
		}

		/// <summary>
		/// The status data is created first because the property setters and handlers write into
		/// it. ConnectionStates gets exactly one element so index 0 is valid, and the
		/// ConnectionManager events hooked here are removed again in Dispose.
		/// </summary>
		public HW_SMSEthernet()
		{
			HWStatusData = new EthUDPHWStatus.Data();
			if (settings?.Name != null)
			{
				HWStatusData.Name = settings.Name;
			}

			ConnectionMonitorThread.WorkerSupportsCancellation = true;
			ConnectionMonitorThread.DoWork += ConnectionMonitor_DoWork;
			ConnectionStates = new List<ConnectionState> {ConnectionState.NONE};
			ConnectionManager.Instance.ConnectionStatesChanged += OnClientConnectionStateChanged;
			ConnectionManager.Instance.BlackListChanged += BlackListChanged;
		}

		/// <summary>
		/// Registers the four interfaces. The output buffers up to 10000 items and the data sink
		/// accepts up to 6 sources, matching the class attribute; both sinks get handlers that
		/// Dispose detaches.
		/// </summary>
		public override void CreateDataInterfaces()
		{
			string moduleName = GetType().Name;

			//Data Source
			dataOutput.module = moduleName;
			dataInterfaces.Add(dataOutput);
			dataOutput.MaxBufferSize = 10000;
			//Data Sink
			dataInput.module = moduleName;
			dataInterfaces.Add(dataInput);
			dataInput.GotNewDataEvent += dataInput_GotNewDataEvent;
			dataInput.MaxNrDataSources = 6;

			//Command Output-Interface
			dataInterfaces.Add(commandOutput);

			//Command Sink
			commandInput.GotNewDataEvent += commandInput_GotNewDataEvent;
			dataInterfaces.Add(commandInput);
		}

		protected override void CreateMenuItemList()
		{
			tsmiList = new List<ToolStripMenuItem>();
		}

		/// <summary>
		/// Tears down in order: status handlers, servers, settings, sink handlers, then the monitor
		/// worker, the ConnectionManager events and the clients. clientList is set to null last,
		/// and the locked readers that use ?. then skip their work.
		/// </summary>
		public override void Dispose()
		{
			DeinitHWStatus();

			CloseAliveManagement();

			if (Settings != null)
			{
				settings.PropertyChanged -= settings_PropertyChanged;
				settings.Dispose();
			}

			if (commandInput != null)
			{
				commandInput.GotNewDataEvent -= commandInput_GotNewDataEvent;
			}
			if (dataInput != null)
			{
				dataInput.GotNewDataEvent -= dataInput_GotNewDataEvent;
			}

			if (ConnectionMonitorThread is not null)
			{
				if (ConnectionMonitorThread.IsBusy)
				{
					ConnectionMonitorThread.CancelAsync();

					// Counts down from 1000 in steps of 50, so it waits at most 20 times 50 ms
					// (about one second); DoEvents keeps the message loop running meanwhile.
					for (int i = 1000; ConnectionMonitorThread.IsBusy && 0 < i; i -= 50)
					{
						Application.DoEvents();
						Thread.Sleep(50);
					}
				}
				ConnectionMonitorThread.DoWork -= ConnectionMonitor_DoWork;
				ConnectionMonitorThread.Dispose();
			}

			ConnectionManager.Instance.ConnectionStatesChanged -= OnClientConnectionStateChanged;
			ConnectionManager.Instance.BlackListChanged -= BlackListChanged;

			ClearClientList();
			lock (clientListLock)
			{
				clientList = null;
			}

			base.Dispose();
		}

		#region Alive
		/// <summary>
		/// Replaces any existing pair. It creates the alive server on the multicast endpoint, bound
		/// to the server IP, and then the data server on that IP and Port. If either is null or
		/// creation throws, the finally block closes both, so they exist as a pair or not at all.
		/// Nothing is started here.
		/// </summary>
		private bool InitAliveManagement(uint ID, ushort mcPort, string mcIPAddress, string serverIPAddress, ushort Port)
		{
			if (UDPConnectionManager != null)
			{
				CloseAliveManagement();
			}

			IPAddress mcIP = HMIConverter.getIPAddress(mcIPAddress);
			IPAddress serverIP = HMIConverter.getIPAddress(serverIPAddress);
			UDPConnectionManager = SmartFrame.Basic.AliveServer.Create(ID, new IPEndPoint(mcIP, mcPort), serverIP);
			bool result = UDPConnectionManager != null;
			try
			{
				if (result)
				{
					UDPDataManager = SmartFrame.Basic.UDPConnectionServer.Create(serverIP, Port);
					result = UDPDataManager != null;
					UDPConnectionManager.NotifyAliveSignal = this;
					UDPConnectionManager.NotifySFAlive = true;
					UDPConnectionManager.NotifyOwnAlive = true;
				}
				return result;
			}
			catch
			{
				result = false;
			}
			finally
			{
				if (!result)
				{
					CloseAliveManagement();
				}
			}
			return result;
		}

		/// <summary>
		/// Stops both servers, then disposes them and clears the fields; null fields are tolerated
		/// and the result is always true.
		/// </summary>
		private bool CloseAliveManagement()
		{
			StopAliveManagement();

			UDPConnectionManager?.Dispose();
			UDPConnectionManager = null;

			UDPDataManager?.Dispose();
			UDPDataManager = null;

			return true;
		}

		/// <summary>
		/// Recreates the pair from the settings if either server is missing, and refuses a data
		/// port of 0. The data server starts first, and the alive server only starts after it
		/// succeeds, with that port to announce. A partial start stops both. In every outcome the
		/// finally block applies the suspend state and refreshes the descriptor.
		/// </summary>
		private bool StartAliveManagement()
		{
			try
			{
				if (UDPConnectionManager == null
					|| UDPDataManager == null)
				{
					CloseAliveManagement();
					if (!InitAliveManagement(settings.AliveClientID, settings.AlivePort, settings.AliveMulticastAddress,
						settings.IPAddress, settings.UDPUATInPort))
					{
						return false;
					}
				}

				ushort Port = UDPDataManager.Port;
				if (Port == 0)
				{
					return false;
				}
				if (UDPDataManager.Start() && UDPConnectionManager.Start(Port))
				{
					return true;
				}

				StopAliveManagement();
				return false;
			}
			finally
			{
				if (IsConnectionSuspended)
				{
					UDPConnectionManager?.Suspend();
				}
				else
				{
					UDPConnectionManager?.Resume();
				}
				UpdateServerDescription();
			}
		}

		/// <summary>
		/// Stops both servers but keeps them, so StartAliveManagement can restart them without
		/// rebuilding; the descriptor is refreshed even if a Stop throws.
		/// </summary>
		private bool StopAliveManagement()
		{
			try
			{
				UDPConnectionManager?.Stop();
				UDPDataManager?.Stop();
				return true;
			}
			finally
			{
				UpdateServerDescription();
			}
		}
		#endregion

		#region DataIO
		/// <summary>
		/// dataInput receives items to send to the clients and dataOutput publishes what the
		/// clients received; the command pair does the same for SFCommand.
		/// </summary>
		private TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
		private TDataSource<SFDataItem> dataOutput = new TDataSource<SFDataItem>();

		private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
		private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
		#endregion

		#region ConnectionManagement

		/// <summary>
		/// Runs ConnectionMonitor_DoWork, which loops every 500 ms until it is cancelled.
		/// </summary>
		private BackgroundWorker ConnectionMonitorThread = new BackgroundWorker();

		/// <summary>
		/// Guards clientList. Most readers copy the list under the lock and work on the copy, so
		/// slow client calls run without holding it. The lock is reentrant, which lets the
		/// CreateNewClient overloads call UpdateCANBusNumbers while they hold it.
		/// </summary>
		private object clientListLock = new object();
		private List<UDPClient> clientList = new List<UDPClient>();
		#endregion

		#region Command Interface
		/// <summary>
		/// Only SFCommand items whose command is Close or opRestart and that have at least one
		/// parameter are handled. An opRestart with a mapping in parameter 1 only replaces the CAN
		/// mapping. Otherwise parameter 0 selects the action, and Results start as false and are
		/// overwritten by each case.
		/// </summary>
		private void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
		{
			if (e.SyncType != SyncType.SFCommand || !(e.NewData is SFCommand))
			{
				return;
			}
			SFCommand command = (SFCommand)e.NewData;
			if (command.Command != SFCommandSwitch.Close && command.Command != SFCommandSwitch.opRestart || command.Parameters.Count == 0)
			{
				return;
			}
			if (command.Command == SFCommandSwitch.opRestart && command.Parameters.Count > 1 && command.Parameters[1] is ICANSpecMapping)
			{
				settings.CANSpecIDMapping = command.Parameters[1] as ICANSpecMapping;
			}
			else
			{
				SFCommandSwitchHWMoxaOnCell switchNr = (SFCommandSwitchHWMoxaOnCell)command.Parameters[0];
				command.Results.Clear();
				command.Results.Add(false);
				switch (switchNr)
				{
					case SFCommandSwitchHWMoxaOnCell.ReInit:
						ReInitHW();
						command.Results.Clear();
						command.Results.Add(true);
						break;
					// OpenHW resets the state to SUSPENDED or none, so after the ReInitHW here
					// OPEN comes back only once the monitor loop sets it again; the reply reports
					// the state at this moment.
					case SFCommandSwitchHWMoxaOnCell.IsConnected:
						if (!SMSConnectionState.HasFlag(ConnectionState.OPEN))
						{
							ReInitHW();
						}

						if (SMSConnectionState.HasFlag(ConnectionState.OPEN))
						{
							command.Results.Clear();
							command.Results.Add(true);
						}
						else
						{
							command.Results.Add("ConnectionState: " + SMSConnectionState.ToString());
						}
						break;
					// Expected layout: [0] action, [1] assumed UMRR ID, [2] channel, [3] client
					// ID, [4] device serial, [5] network address, [6] port. A wrong count or type
					// throws into the catch, which reports failure. The hardware is reopened
					// before Notify creates the client, and the entry is not added to the settings
					// list.
					case SFCommandSwitchHWMoxaOnCell.CreateClient:
						try
						{
							if (command.Parameters.Count < 7)
							{
								throw new Exception();
							}
							if (!(command.Parameters[0] is int)
								|| !(command.Parameters[1] is int)
								|| !(command.Parameters[2] is int)
								|| !(command.Parameters[3] is uint)
								|| !(command.Parameters[4] is uint)
								|| !(command.Parameters[5] is string)
								|| !(command.Parameters[6] is int))
							{
								throw new Exception();
							}

							MoxaAsServerSettings serverSettings = new MoxaAsServerSettings
							{
								AssumedUMRRID = (int)command.Parameters[1],
								CANSpecSubType = CANSpecInterfaceSubType.OSW,
								Channel = (int)command.Parameters[2],
								ClientID = (uint)command.Parameters[3],
								DeviceSerial = (uint)command.Parameters[4],
								DuplexMode = RS485ConnectionSettings.RS485DuplexModes.HALF_DUPLEX,
								IsClient = true,
								NetworkAddress = (string)command.Parameters[5],
								Port = (int)command.Parameters[6],
								Mode = Modes.UDPMode
							};
							ReInitHW();
							Notify(serverSettings);

							command.Results.Clear();
							command.Results.Add(true);
						}
						catch
						{
							command.Results.Clear();
							command.Results.Add(false);
							command.Results.Add("Can't create Client");
						}
						break;
					default:
						command.Results.Add("Command unknown!");
						break;
				}
			}
		}

		/// <summary>
		/// Announcements of this instance or of the alive-server type, and those carrying the own
		/// client type, end here as handled. Otherwise the client is looked up by client ID, then
		/// by the key of its server address and port, and created if both lookups miss. A client
		/// that is not yet listening gets its configured entry before the announcement.
		/// </summary>
		public bool Notify(AliveDataItem aliveDevice)
		{
			if (aliveDevice == null)
			{
				return false;
			}
			if (updateAccessibleDevices(aliveDevice))
			{
				return true;
			}
			if (OwnClientType == (int)Unit.ID2ClientType(aliveDevice.ClientID))
			{
				return true;
			}
			UDPClient mc = UDPDataManager?.GetRegistered(aliveDevice.ClientID) as UDPClient;
			if (mc == null)
			{
				mc = UDPDataManager?.GetRegistered(NetworkUtil.Address2ID(aliveDevice.ServerIP, aliveDevice.ServerPort)) as UDPClient;
			}
			if (mc == null)
			{
				return CreateNewClient(aliveDevice);
			}
			if (!mc.RALBETOConnectionState.HasFlag(ConnectionState.IsListening))
			{
				mc.Notify(GetClientConfigSettings(aliveDevice.ClientID));
			}

			if (!mc.Notify(aliveDevice))
			{
				return false;
			}

			// The bus number is ChannelNrOffset plus Channel; with offset 10 and channel 2 it is
			// 12. The bus list is rebuilt only when that number is missing.
			if (!Program.IsHeadless && !HWStatus.CANBusNumberList.Contains(Convert.ToUInt32((settings.ChannelNrOffset + mc.Channel))))
			{
				UpdateCANBusNumbers();
			}

			return true;
		}

		/// <summary>
		/// Creates the client with the data server passed twice. It adds the client to the list and
		/// the status display, then rebuilds bus numbers after a 50 ms pause and registers it with
		/// ConnectionManager. It starts monitoring only if the data worker is running. When Create
		/// returns null or anything throws, the failure is logged and null is returned.
		/// </summary>
		private UDPClient CreateNewClient(uint id, MoxaAsServerSettings mss)
		{
			UDPClient mc = null;
			try
			{
				mc = UDPClient.Create(id, settings, UDPDataManager, UDPDataManager, mss);
				if (mc == null)
				{
					return mc;
				}
				lock (clientListLock)
				{
					clientList.Add(mc);
				}

				HWStatusData.AddDeviceThreadSave(mc.DeviceState as EthUDPHWStatus.DeviceState);

				Thread.Sleep(50);
				UpdateCANBusNumbers();
				ConnectionManager.Instance.registerConnection(mc);
				if (IsBGWBusy)
				{
					mc.StartMonitoring();
				}
				return mc;
			}
			catch (Exception ex)
			{
				ErrorManager.Exception(ex, SwitchLevel.Error);
			}
			finally
			{
				if (mc == null)
				{
					LogFileManager.Instance.WriteToLogFile(string.Format(Resources.UDPClient_Creation_Failed, id), SwitchLevel.Error);
				}
			}
			mc?.Dispose();
			return null;
		}

		/// <summary>
		/// Runs under clientListLock, so two announcements for one ID cannot both create a client.
		/// An already registered receiver gets the announcement instead. A blacklisted serial
		/// returns false, and a new client is set to the module's suspend state. The result is true
		/// even when creation failed.
		/// </summary>
		private bool CreateNewClient(AliveDataItem aliveDevice)
		{
			if (OwnClientType == (int)Unit.ID2ClientType(aliveDevice.ClientID))
			{
				return true;
			}
			UDPClient mc = null;
			try
			{
				lock (clientListLock)
				{
					IUDTReceiver r = UDPDataManager.GetRegistered(aliveDevice.ClientID);
					if (r != null)
					{
						return (r as INotifyAlive).Notify(aliveDevice);
					}

					if (ConnectionManager.IsBlack(Unit.ID2SN(aliveDevice.ClientID), CommunicationType.SMS_ETHERNET))
					{
						return false;
					}
					mc = CreateNewClient(aliveDevice.ClientID, GetClientConfigSettings(aliveDevice.ClientID));
					mc?.Notify(aliveDevice);
					if (IsConnectionSuspended)
					{
						mc?.SuspendConnection();
					}
					else
					{
						mc?.ResumeConnection();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorManager.Exception(ex, SwitchLevel.Error);
			}
			finally
			{
				UpdateCANBusNumbers();
				if (mc != null)
				{
					LogFileManager.Instance.WriteToLogFile(string.Format(Resources.UDPClient_Successfully_Connected, mc.ConnectionString, mc.ClientID), SwitchLevel.Info);
				}
			}
			return true;
		}

		/// <summary>
		/// Same pattern for a configured entry: an existing client found by getOldClient is
		/// updated, a blacklisted serial returns false, and otherwise a client is created under the
		/// lock.
		/// </summary>
		private bool CreateNewClient(MoxaAsServerSettings mss)
		{
			UDPClient mc = null;
			try
			{
				lock (clientListLock)
				{
					UDPClient oldClient = getOldClient(mss);
					if (oldClient != null)
					{
						return oldClient.Notify(mss);
					}

					if (ConnectionManager.IsBlack(Unit.ID2SN(mss.ClientID), CommunicationType.SMS_ETHERNET))
					{
						return false;
					}
					mc = CreateNewClient(mss.ClientID, mss);
					if (IsConnectionSuspended)
					{
						mc?.SuspendConnection();
					}
					else
					{
						mc?.ResumeConnection();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorManager.Exception(ex, SwitchLevel.Error);
			}
			finally
			{
				UpdateCANBusNumbers();
				if (mc != null)
				{
					LogFileManager.Instance.WriteToLogFile(string.Format(Resources.UDPClient_Successfully_Created, mc.ClientID), SwitchLevel.Info);
				}
			}
			return true;
		}

		/// <summary>
		/// Updates the matching client or creates one. The bus list is rebuilt only when that
		/// client is OPEN and its bus number is not yet listed.
		/// </summary>
		public bool Notify(MoxaAsServerSettings mss)
		{
			if (mss == null)
			{
				return false;
			}
			UDPClient mc = getOldClient(mss);
			if (mc == null)
			{
				return CreateNewClient(mss);
			}

			if (!mc.Notify(mss))
			{
				return false;
			}

			if (!Program.IsHeadless && mc.RALBETOConnectionState.HasFlag(ConnectionState.OPEN) && !HWStatus.CANBusNumberList.Contains(Convert.ToUInt32((settings.ChannelNrOffset + mc.Channel))))
			{
				UpdateCANBusNumbers();
			}
			return true;
		}

		/// <summary>
		/// Get the related UDPClient. null if not found. comm-types don't have to be identical.
		/// </summary>
		/// <param name="mss"></param>
		/// <returns>UDPClient instance or null</returns>
		private UDPClient getOldClient(MoxaAsServerSettings mss)
		{
			if (UDPDataManager == null)
			{
				return null;
			}

			if (mss.IsClient)
			{
				return UDPDataManager.GetRegistered(mss.ClientID) as UDPClient;
			}
			IPAddress addr = new NetworkAddress(mss.NetworkAddress).AsIPAddress;
			if (IPAddress.None == addr)
			{
				return null;
			}
			return UDPDataManager.GetRegistered(UDPClient.GetKey(new IPEndPoint(addr, mss.Port))) as UDPClient;
		}
		#endregion

		#region Device Handling
		/// <summary>
		/// Called to set-up the HW-Status Anzeige.
		/// </summary>
		public override void InitHWStatus()
		{
			if (Program.IsHeadless)
			{
				return;
			}
			DeinitHWStatus();

			EthUDPHWStatus status = new EthUDPHWStatus();
			status.SettingsClicked += propsButton_Click;
			status.ReinitClicked += reInitButton_Click;
			hwStatus = status;
		}

		/// <summary>
		/// Called to Deinit the HW-Status Anzeige.
		/// </summary>
		public void DeinitHWStatus()
		{
			if (Program.IsHeadless)
			{
				return;
			}

			EthUDPHWStatus status = hwStatus as EthUDPHWStatus;
			if (status is null)
			{
				return;
			}
			status.SettingsClicked -= propsButton_Click;
			status.ReinitClicked -= reInitButton_Click;
		}

		private void propsButton_Click(object sender, EventArgs e)
		{
			ModuleManager.Instance.ShowPropertyGridDialog(this, settings.Name);
		}

		private void reInitButton_Click(object sender, EventArgs e)
		{
			ReInitHW();
		}

		/// <summary>
		/// AreAnySensorsConnected is true when at least one client is in UDP mode. Each client then
		/// updates its own status, and any exception here is swallowed.
		/// </summary>
		public override void UpdateHWStatus()
		{
			try
			{
				List<UDPClient> clients;
				lock (clientListLock)
				{
					clients = clientList?.ToList();
				}

				if (clients != null)
				{
					HWStatusData.AreAnySensorsConnected = clients.Count(a => a != null && a.Mode == Modes.UDPMode) > 0;
					foreach (UDPClient mc in clients)
					{
						mc?.UpdateHWStatus();
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// recalculate the bus-numbers.
		/// </summary>
		private void UpdateCANBusNumbers()
		{
			List<UDPClient> clientstocompile = null;
			lock (clientListLock)
			{
				clientstocompile = clientList?.ToList();
			}
			if (clientstocompile is null || !clientstocompile.Any())
			{
				return;
			}

			lock (updateBusNumberLock)
			{
				if (!Program.IsHeadless)
				{
					hwStatus.ClearCANBusList();
				}
				foreach (UDPClient mc in clientstocompile)
				{
					if (mc != null)
					{
						if (!Program.IsHeadless)
						{
							if (mc.IsServer || mc.RALBETOConnectionState.HasFlag(ConnectionState.OPEN))
							{
								if (mc.Connected)
								{
									if (mc.Channel == -1)
									{
										hwStatus.AddCANBus((uint)(settings.ChannelNrOffset + 1), settings.Name + " " + mc.NetworkAddress);
									}
									else
									{
										hwStatus.AddCANBus((uint)(settings.ChannelNrOffset + mc.Channel), settings.Name + " "
											+ mc.NetworkAddress + ":" + UDPClient.PortText(mc.RemoteEndPoint.Port));
									}
								}
							}
						}

						// ChannelIndex is recomputed in headless mode as well, and
						// ConnectionManager is told only when it changed. For channel -1 with
						// offset 4 the listed bus is 5 but ChannelIndex becomes 3.
						var chIndex = settings.ChannelNrOffset + mc.Channel;
						if (mc.ChannelIndex != chIndex)
						{
							mc.ChannelIndex = settings.ChannelNrOffset + mc.Channel;
							ConnectionManager.Instance.updateConnectionChannels(mc);
						}
					}
				}
				if (!Program.IsHeadless)
				{
					hwStatus.CANBusNumbersChanged = true;
				}
			}
		}

		private object updateBusNumberLock = new object();
		#endregion

		#region Module Interface functions
		/// <summary>
		/// Closes first, then waits up to 100 rounds; each round sleeps 100 ms while the data
		/// worker is still busy, about 10 s at most. A further 500 ms pause follows before
		/// reopening.
		/// </summary>
		public override void ReInitHW()
		{
			CloseHW();

			for (int i = 0; i < 100; i++)
			{
				if (IsBGWBusy)
				{
					System.Threading.Thread.Sleep(100);
				}
				Thread.Yield();
			} //wait a bit

			Thread.Sleep(500);

			OpenHW();
		}

		/// <summary>
		/// Does nothing while ModuleManager is in its default state. It resets the own state to
		/// SUSPENDED or none and starts the servers and the monitor worker. The data worker starts
		/// when headless or when monitoring is on. ValidateAliveDevices runs last so configured
		/// clients get created on the running servers. Exceptions are swallowed.
		/// </summary>
		public override void OpenHW()
		{
			try
			{
				if (SmartFrame.App.Manager.ModuleManager.Instance.State == default(SmartFrame.App.Manager.ModuleManager.AppState))
				{
					return;
				}

				ConnectionManager.Instance.registerConnection(this);
				SMSConnectionState = IsConnectionSuspended ? ConnectionState.SUSPENDED : default(ConnectionState);
				StartAliveManagement();
				if (!ConnectionMonitorThread.IsBusy)
				{
					ConnectionMonitorThread.RunWorkerAsync();
				}
				if (Program.IsHeadless || SmartFrame.App.Forms.Controller.Controller.Instance.Monitoring)
				{
					RunBGW();
				}

				ValidateAliveDevices();
			}
			catch { }
		}

		/// <summary>
		/// For each dead client, a lost connection is logged on every monitor pass while it is in
		/// the socket error state and its removal timeout has not expired. Once that timeout
		/// expires, only clients without a configured entry are removed, so configured clients stay
		/// listed.
		/// </summary>
		private void UpdateDeadClients()
		{
			List<UDPClient> clients;
			lock (clientListLock)
			{
				clients = clientList?.ToList();
			}
			if (clients == null)
			{
				return;
			}

			foreach (UDPClient client in clients)
			{
				try
				{
					if (client is null || !client.IsDead)
					{
						continue;
					}
					uint id = client.ClientID;
					if (client.ConnectionState == MoxaConnectionStates.SocketErrorState
						&& !client.TimeoutToRemoveClientsExpired)
					{
						LogFileManager.Instance.WriteToLogFile(string.Format(Resources.UDPClient_Lost_Connection, client.ConnectionString, id), SwitchLevel.Info);
					}

					if (client.TimeoutToRemoveClientsExpired && !IsConfigured(id))
					{
						RemoveClientDevice(client);
						client.Close();
					}
				}
				catch { }
			}
		}
		#endregion

		/// <summary>
		/// Another instance seen through announcements: its client ID, announced endpoint and the
		/// tick of its last announcement.
		/// </summary>
		private class aliveInstance
		{
			public uint ID;
			public IPEndPoint Device;
			public long lastTS;
			public bool SameAs(aliveInstance other)
			{
				return other != null
					&& ID == other.ID
					&& Device.Port == other.Device.Port
					&& Device.Address.Equals(other.Device.Address);
			}

			/// <summary>
			/// Matches an announcement only when the ID, port and address all agree.
			/// </summary>
			public bool IsItemOf(AliveDataItem aliveDevice)
			{
				return ID == aliveDevice.ClientID
					&& Device.Port == aliveDevice.ServerPort
					&& Device.Address.Equals(aliveDevice.ServerIP);
			}
		}

		/// <summary>
		/// An announcement counts as this instance's own only when its port, client ID and server
		/// address all match the running servers; it then refreshes lastOwnAliveTick.
		/// </summary>
		private bool updateOwnInstance(AliveDataItem aliveDevice)
		{
			if (UDPConnectionManager == null
				|| UDPDataManager == null
				|| UDPDataManager.Port != aliveDevice.ServerPort
				|| UDPConnectionManager.ClientID != aliveDevice.ClientID
				|| !aliveDevice.ServerIP.Equals(UDPConnectionManager.SFServer))
			{
				return false;
			}
			lastOwnAliveTick = Environment.TickCount;
			return true;
		}

		/// <summary>
		/// Iterates a copy so entries can be removed. The timestamp is passed as a local copy, so
		/// the stored value is left as it is whatever the helper does with its ref argument.
		/// </summary>
		private void removeDeadInstances()
		{
			lock (otherInstances)
			{
				foreach (aliveInstance item in otherInstances.ToList())
				{
					long ticked = item.lastTS;
					if (ThreadUtils.TimeoutOccured(ref ticked, AliveDeviceTimeOut))
					{
						otherInstances.Remove(item);
					}
				}
			}
		}

		private List<aliveInstance> otherInstances = new List<aliveInstance>();
		/// <summary>
		/// Every foreign announcement, clients included, is recorded or refreshed here. The return
		/// value is true only for the alive-server client type, which makes Notify stop there.
		/// </summary>
		private bool updateAccessibleDevices(AliveDataItem aliveDevice)
		{
			if (updateOwnInstance(aliveDevice))
			{
				return true;
			}
			lock (otherInstances)
			{
				bool isAlreadyKnown = false;
				foreach (aliveInstance instance in otherInstances)
				{
					if (instance.IsItemOf(aliveDevice))
					{
						instance.lastTS = Environment.TickCount;
						isAlreadyKnown = true;
						break;
					}
				}
				if (!isAlreadyKnown)
				{
					otherInstances.Add(new aliveInstance { ID = aliveDevice.ClientID, Device = aliveDevice.ServerEndPoint, lastTS = Environment.TickCount });
				}
			}
			return AliveServerClientType == (int)Unit.ID2ClientType(aliveDevice.ClientID);
		}

		/// <summary>
		/// Each warning line starts with a comma and a newline; CheckForOtherSF later removes the
		/// leading comma with Substring(1).
		/// </summary>
		private static string WarningListSeparator = $",{Environment.NewLine}";
		private static string WarningListInlineSeparator = ", ";

		/// <summary>
		/// Prunes stale instances first. Each recorded instance A is compared with the own instance
		/// and with the instances after it; doneIDs holds A and all earlier ones. Matching IDs and
		/// matching endpoints are listed separately. With own ID 5 and two others both using ID 5,
		/// the first yields a line naming the own instance and the second, and the second yields a
		/// line naming the own instance.
		/// </summary>
		private string CheckForOtherSF()
		{
			removeDeadInstances();
			StringBuilder idWarnings = new StringBuilder();
			StringBuilder EPwarnings = new StringBuilder();
			lock (otherInstances)
			{
				List<aliveInstance> doneIDs = new List<aliveInstance>();
				List<aliveInstance> sameIDs = new List<aliveInstance>();
				List<aliveInstance> foundEP = new List<aliveInstance>();

				aliveInstance own = new aliveInstance { ID = UDPConnectionManager?.ClientID ?? 0U, Device = new IPEndPoint(UDPConnectionManager?.SFServer ?? IPAddress.None, UDPDataManager?.Port ?? 0) };
				foreach (aliveInstance instA in otherInstances)
				{
					doneIDs.Add(instA);
					sameIDs.Clear();
					foundEP.Clear();
					if (own.ID == instA.ID)
					{
						sameIDs.Add(own);
					}
					if (own.Device.Address.Equals(instA.Device.Address) && own.Device.Port == instA.Device.Port)
					{
						foundEP.Add(own);
					}
					foreach (aliveInstance instB in otherInstances)
					{
						if (!doneIDs.Contains(instB)) //not checked yet
						{
							if (instB.ID == instA.ID)
							{
								sameIDs.Add(instB);
							}
							if (instB.Device.Address.Equals(instA.Device.Address) && instB.Device.Port == instA.Device.Port)
							{
								foundEP.Add(instB);
							}
						}
					}
					if (sameIDs.Any())
					{
						idWarnings.Append(WarningListSeparator + string.Format(DeviceDescriptorFormat, instA.ID.ToString("X8"), instA.Device.Address.ToString(), UDPClient.PortText(instA.Device.Port)));
						foreach (aliveInstance instB in sameIDs)
						{
							idWarnings.Append(WarningListInlineSeparator + $"{instB.Device.Address}:{instB.Device.Port}");
						}
					}
					if (foundEP.Any())
					{
						EPwarnings.Append(WarningListSeparator + $"{instA.Device.Address}:{instA.Device.Port} 0x{instA.ID.ToString("X8")}");
						foreach (aliveInstance instB in foundEP)
						{
							EPwarnings.Append(WarningListInlineSeparator + $"0x{instB.ID.ToString("X8")}");
						}
					}
				}
			}
			// Only endpoint warnings give a text in the wrnSameEP format. When ID warnings exist,
			// the endpoint block is appended after them, and the whole text is wrapped in the
			// wrnSameID format.
			if (idWarnings.Length == 0)
			{
				return EPwarnings.Length == 0 ? string.Empty : string.Format(Resources.wrnSameEP, EPwarnings.ToString().Substring(1));
			}
			else
			{
				if (EPwarnings.Length != 0)
				{
					idWarnings.AppendLine();
					idWarnings.Append(string.Format(Resources.wrnSameEP, EPwarnings.ToString().Substring(1)));
				}
				return string.Format(Resources.wrnSameID, idWarnings.ToString().Substring(1));
			}
		}

		/// <summary>
		/// Every 500 ms it removes dead clients and shows the conflict text followed by the
		/// other-instance warnings. IsListening is set while any client exists. OPEN is set while
		/// any client is alive or the own announcement is fresher than 5000 ms.
		/// </summary>
		private void ConnectionMonitor_DoWork(object sender, DoWorkEventArgs e)
		{
			while (!ConnectionMonitorThread.CancellationPending)
			{
				UpdateDeadClients();
				string otherSFMessage = CheckForOtherSF();
				string conflictMessage = addressConflictMessage;
				HWStatusData.Message = string.IsNullOrEmpty(conflictMessage)
					? otherSFMessage
					: string.IsNullOrEmpty(otherSFMessage)
						? conflictMessage
						: conflictMessage + Environment.NewLine + Environment.NewLine + otherSFMessage;

				bool anySocketConnected = false;
				bool anyClients = false;
				lock (clientListLock)
				{
					anyClients = (clientList?.Count ?? 0) > 0;
					if (anyClients)
					{
						foreach (UDPClient client in clientList)
						{
							if (!client.IsNotAlive)
							{
								anySocketConnected = true;
								break;
							}
						}
					}
				}

				if (anyClients)
				{
					SMSConnectionState |= ConnectionState.IsListening;
				}
				else
				{
					SMSConnectionState &= ~ConnectionState.IsListening;
				}

				if (anySocketConnected || !ThreadUtils.TimeoutOccured(ref lastOwnAliveTick, AliveDeviceTimeOut))
				{
					SMSConnectionState |= ConnectionState.OPEN;
				}
				else
				{
					SMSConnectionState &= ~ConnectionState.OPEN;
				}
				notifyConnectionStateChanged();
				Thread.Sleep(500);
			}
		}

		#region UTD Interface
		/// <summary>
		/// Closes and disposes the client, deregisters it and removes its status entry, then
		/// removes it from the list and rebuilds the bus numbers.
		/// </summary>
		private void RemoveClientDevice(UDPClient mc)
		{
			if (mc == null)
			{
				return;
			}

			mc.Close();
			mc.Dispose();

			ConnectionManager.Instance.deregisterConnection(mc);
			HWStatusData.RemoveDeviceStateThreadSave(mc.DeviceState as EthUDPHWStatus.DeviceState);
			lock (clientListLock)
			{
				clientList.Remove(mc);
			}
			UpdateCANBusNumbers();
		}
		#endregion

		#region OnClientConnectionStateChanged

		/// <summary>
		/// Ignores senders that are not UDPClients, but then scans all clients. ERROR and
		/// SMARTCORE_DATA_RECEIVED are set as soon as any client has them, and each is cleared only
		/// after its own tick runs into the timeout, so a short gap does not clear them.
		/// </summary>
		private void OnClientConnectionStateChanged(object sender, EventArgs e)
		{
			UDPClient mc = sender as UDPClient;
			if (mc == null)
			{
				return;
			}

			bool anyClientInErrorState = false;
			bool anyClientReceivedSmartCoreIdent = false;
			List<UDPClient> clients = null;
			lock (clientListLock)
			{
				clients = clientList?.ToList();
			}
			if (clients != null)
			{
				foreach (UDPClient client in clients)
				{
					if (!(client is null))
					{
						anyClientInErrorState |= client.RALBETOConnectionState.HasFlag(ConnectionState.ERROR);
						anyClientReceivedSmartCoreIdent |= client.RALBETOConnectionState.HasFlag(ConnectionState.SMARTCORE_DATA_RECEIVED);
					}
				}
			}

			if (anyClientReceivedSmartCoreIdent)
			{
				LastSmartcoreMessageTick = Environment.TickCount;
				SMSConnectionState |= ConnectionState.SMARTCORE_DATA_RECEIVED;
			}
			else
			{
				if (ThreadUtils.TimeoutOccured(ref LastSmartcoreMessageTick, CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
				{
					SMSConnectionState &= ~ConnectionState.SMARTCORE_DATA_RECEIVED;
				}
			}

			if (anyClientInErrorState)
			{
				LastErrorMessageTick = Environment.TickCount;
				SMSConnectionState |= ConnectionState.ERROR;
			}
			else
			{
				if (ThreadUtils.TimeoutOccured(ref LastErrorMessageTick, CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
				{
					SMSConnectionState &= ~ConnectionState.ERROR;
				}
			}
		}
		private long LastErrorMessageTick = long.MaxValue;
		private long LastSmartcoreMessageTick = long.MaxValue;

		/// <summary>
		/// Reacts only to the list for this communication type and drops the clients whose serial
		/// is on it.
		/// </summary>
		private void BlackListChanged(Dictionary<CommunicationType, List<uint>> sender, System.EventArgs e)
		{
			if (sender == null || !sender.ContainsKey(CommunicationType.SMS_ETHERNET))
			{
				return;
			}
			ClearClientList(sender[CommunicationType.SMS_ETHERNET]);
		}
		#endregion

		#region Helper functions
		/// <summary>
		/// tell all clients to start monitoring.
		/// </summary>
		public override void StartMonitoring()
		{
			dataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.None));
			List<UDPClient> clients = null;
			lock (clientListLock)
			{
				clients = clientList?.ToList();
			}
			foreach (UDPClient mc in clients ?? Enumerable.Empty<UDPClient>())
			{
				mc?.StartMonitoring();
			}

			RunBGW();
			if (IsBGWBusy && IsBGWCancelled)
			{
				// problem: sometimes the companion thread won't kick in after stop and start!
				InitializeBackgoundWorker();
				RunBGW();
			}
		}

		/// <summary>
		/// tell all clients to stop monitoring.
		/// </summary>
		public override void StopMonitoring()
		{
			List<UDPClient> clients = null;
			lock (clientListLock)
			{
				clients = clientList?.ToList();
			}
			foreach (UDPClient mc in clients ?? Enumerable.Empty<UDPClient>())
			{
				mc?.StopMonitoring();
			}
			if (IsBGWBusy)
			{
				BGWCancelAsync();
			}
		}

		/// <summary>
		/// Close all connections (UAT and UDT device)
		/// </summary>
		public override void CloseHW()
		{
			StopMonitoring();
			StopAliveManagement();
			ConnectionMonitorThread.CancelAsync();
			while (ConnectionMonitorThread.IsBusy)
			{
				ConnectionMonitorThread.CancelAsync();
				System.Threading.Thread.Sleep(10);
				Application.DoEvents();
			}

			List<UDPClient> clients = null;
			lock (clientListLock)
			{
				clients = clientList?.ToList();
			}
			try
			{
				foreach (UDPClient mc in clients ?? Enumerable.Empty<UDPClient>())
				{
					mc?.Close();
					if (mc != null)
					{
						ConnectionManager.Instance.deregisterConnection(mc);
					}
				}
			}
			catch { }
			ClearClientList();
			ConnectionManager.Instance.deregisterConnection(this);
		}
		#endregion

		#region Background Worker
		/// <summary>
		/// Reads next SFDataItem (non-blocking!). puts it to the output.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			SFDataItem sfdi = null;
			List<SFDataItem> outputItems = new List<SFDataItem>();
			while (!IsBGWCancelled)
			{
				List<UDPClient> clients = null;
				lock (clientListLock)
				{
					clients = clientList?.ToList();
				}
				if (clients != null && 0 < clients.Count)
				{
					while (!IsBGWCancelled)
					{
						try
						{
							outputItems.Clear();
							lock (clientListLock)
							{
								clients = clientList?.ToList();
							}
							if (clients == null || clients.Count == 0)
							{
								break;
							}
							int limitPerClient = 250 / clients.Count;
							for (int i = 0; i < clients.Count; ++i)
							{
								UDPClient mc = clients[i];
								if (mc != null)
								{
									int limitCounter = limitPerClient;
									while (mc.GetCANData(ref sfdi) && !IsBGWCancelled)
									{
										sfdi.CAN += settings.ChannelNrOffset;
										if (!mc.IsConnectionSuspended)
										{
											outputItems.Add(sfdi);
											if (0 >= --limitCounter)
											{
												break;
											}
										}
									}
								}
							}
							if (outputItems.Count == 0)
							{
								break;
							}
							foreach (SFDataItem item in outputItems)
							{
								dataOutput.InsertData(item);
							}
						}
						catch (Exception ex)
						{
							ErrorManager.Exception(ex, SwitchLevel.Error);
						}
					}
					System.Threading.Thread.Sleep(8);
				}
				else
				{
					System.Threading.Thread.Sleep(50);
				}
			}
		}
		#endregion

		/// <summary>
		/// Deregisters and disposes every client under the lock, then empties the list, rebuilds
		/// the bus numbers and clears all device entries from the status display.
		/// </summary>
		private void ClearClientList()
		{
			lock (clientListLock)
			{
				foreach (UDPClient mc in clientList ?? Enumerable.Empty<UDPClient>())
				{
					ConnectionManager.DeregisterConnection(mc);
					mc?.Dispose();
				}
				clientList?.Clear();
			}
			UpdateCANBusNumbers();
			HWStatusData.ClearDeviceStateThreadSave();
		}

		/// <summary>
		/// compare all active clients to the listed SNs.
		/// remove client-object (no longer required)
		/// </summary>
		private void ClearClientList(List<uint> snList)
		{
			if (snList is null || !snList.Any())
			{
				return;
			}
			bool removed = false;
			lock (clientListLock)
			{
				foreach (UDPClient client in clientList is null ? new List<UDPClient>() : clientList.ToList())
				{
					if (snList.Contains(Unit.ID2SN(client.ClientID)))
					{
						removed = true;
						clientList.Remove(client);
						ConnectionManager.DeregisterConnection(client);
						client?.Dispose();
					}
				}
			}

			if (removed)
			{
				UpdateCANBusNumbers();
				HWStatusData.ClearDeviceStateThreadSave();
			}
		}

		#region Receive Data Event Handling
		/// <summary>
		/// Gets called when there's data to transmit.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dataInput_GotNewDataEvent(object sender, DataEventArgs e)
		{
			lock (clientListLock)
			{
				if (e.SyncType == SyncType.SyncAsync)
				{
					foreach (UDPClient mc in clientList ?? Enumerable.Empty<UDPClient>())
					{
						mc?.RemoveSendBufferDuplicates();
					}
					return;
				}
				if (e.SyncType == SyncType.ClearTXQueue)
				{
					foreach (UDPClient mc in clientList ?? Enumerable.Empty<UDPClient>())
					{
						mc?.ClearOutputBuffer();
					}
					return;
				}
			}

			//handle data
			if (!(e.NewData is SFDataItem))
			{
				return;
			}

			CANData tryCanData = e.NewData as CANData;
			if (tryCanData != null && tryCanData.CanMessageType == CANMessageType.SetToDownload)
			{
				downloadID = tryCanData.Data[0];
			}

			//eliminate invalid IDs and write data
			List<UDPClient> clients = null;
			lock (clientListLock)
			{
				clients = clientList?.ToList();
			}
			foreach (UDPClient mc in clients ?? Enumerable.Empty<UDPClient>())
			{
				HandleClientSFData(mc, e.NewData as SFDataItem);
			}
		}

		/// <summary>
		/// Stays -1 until a SetToDownload message arrives; in TMIB mode with ID checking,
		/// command-like messages reach only the client whose UMRRID equals it.
		/// </summary>
		private int downloadID = -1;
		/// <summary>
		/// A client on channel -1 is treated as channel 1. An item goes only to clients whose
		/// offset plus channel equals its CAN number, so with offset 10 a channel -1 client takes
		/// CAN 11.
		/// </summary>
		private void HandleClientSFData(UDPClient client, SFDataItem data)
		{
			if (client is null)
			{
				return;
			}

			int clientChannel = client.Channel == -1 ? 1 : client.Channel;
			if (data.CAN != (settings.ChannelNrOffset + clientChannel))
			{
				return;
			}

			if (data is CANData)
			{
				HandleClientCANData(client, data as CANData);
			}
			else if (data is PortDataItem)
			{
				HandleClientPortData(client, data as PortDataItem);
			}
		}

		/// <summary>
		/// Each client gets its own clone; suspended clients get nothing.
		/// </summary>
		private void HandleClientPortData(UDPClient client, PortDataItem portData)
		{
			if (client is null || portData is null)
			{
				return;
			}

			if (!client.IsConnectionSuspended)
			{
				client.AddCANMessageToSendBuffer(portData.Clone() as SFDataItem);
			}
		}

		private void HandleClientCANData(UDPClient client, CANData canData)
		{
			if (client is null || canData is null)
			{
				return;
			}

			// Message types above Undefined are command-like; in server mode with ID checking
			// they only go to the client whose UMRR ID matches the ID captured from the last
			// Download message.
			if (canData.CanMessageType > CANMessageType.Undefined)
			{
				if ((client.Mode == Modes.TMIBMode && settings.CheckID) && client.UMRRID != downloadID)
				{
					return;
				}
				if (canData.CanMessageType == CANMessageType.SetToDownload)
				{
					//invalidate obsolete download commands of this channel
					client.ClearOutputBuffer();
				}
			}
			else if ((client.Mode == Modes.TMIBMode && settings.CheckID) || client?.Mode == Modes.UMRRMode)
			{
				// Messages with identifier 1010 are dropped for this client when their first byte
				// is neither 255 nor the client's UMRRID. A negative UMRRID disables this check.
				if (canData.Ident == 1010 && canData.Data[0] != 255 && client.UMRRID >= 0)
				{
					if (canData.Data[0] != client.UMRRID)
					{
						return;
					}
				}
			}

			if (!client.IsConnectionSuspended)
			{
				client.AddCANMessageToSendBuffer(canData.Clone() as SFDataItem);

			}

			// After command-like or upload messages the caller blocks, polling each millisecond,
			// while the client's buffer is filled and it is connected, for at most 25000 ms; this
			// holds back the sink thread until the message is sent.
			if (canData.CanMessageType > CANMessageType.Undefined || canData.CanMessageType == CANMessageType.Upload)
			{
				int endtime = Environment.TickCount + 25000;
				while (client.BufferIsFilled && client.Connected &&!ThreadUtils.TimeoutReached(endtime))
				{
					Thread.Sleep(1);
				}
			}
		}
		#endregion

		#region ISMSEthernetConnection Members
		/// <summary>
		/// The module reports a single channel; ChannelIndex is always 0 and its setter ignores the
		/// value.
		/// </summary>
		public List<ConnectionState> ConnectionStates { get; private set; }
		public string ConnectionName { get => "HW_SMSEthernet"; }
		public int NumberOfChannels { get => 1; }
		public int ChannelIndex { get => 0; set { } }
		public event EventHandler ConnectionStatesChanged;

		ConnectionState lastConnectionState;

		/// <summary>
		/// The status display always gets the current flags, but the event fires only when they
		/// differ from the last value raised.
		/// </summary>
		private void notifyConnectionStateChanged()
		{
			HWStatusData.State = SMSConnectionState;
			if (SMSConnectionState == lastConnectionState)
			{
				return;
			}

			ConnectionStatesChanged?.Invoke(this, new EventArgs());
			lastConnectionState = SMSConnectionState;
		}

		public bool IsConnectionSuspended { get; private set; }

		/// <summary>
		/// Writes the flag straight into ConnectionStates[0], so no event is raised here. All
		/// clients are dropped; clients created later while suspended are suspended by
		/// CreateNewClient.
		/// </summary>
		public void SuspendConnection()
		{
			IsConnectionSuspended = true;
			ConnectionStates[0] |= ConnectionState.SUSPENDED;
			UDPConnectionManager?.Suspend();
			ClearClientList();
		}



		/// <summary>
		/// Clears the flag and resumes the alive server and each client still in the list, again
		/// without raising the event.
		/// </summary>
		public void ResumeConnection()
		{
			IsConnectionSuspended = false;
			ConnectionStates[0] &= ~ConnectionState.SUSPENDED;
			UDPConnectionManager?.Resume();
			lock (clientListLock)
			{
				foreach (UDPClient mc in clientList)
				{
					mc.ResumeConnection();
				}
			}
		}

		/// <summary>
		/// Copies the connection settings into the module settings and then reopens the hardware.
		/// </summary>
		public void RestartConnection(ConnectionSettings settings)
		{
			setMoxaSettings(settings);
			ReInitHW();
		}
		public void UpdateConnection(ConnectionSettings settings)
		{
			RestartConnection(settings);
		}

		/// <summary>
		/// Only the SMS Ethernet client-list type is applied, and the client list is replaced
		/// first. The bus offset is cast to byte and the ports to ushort, so a port of 70000
		/// becomes 4464.
		/// </summary>
		private void setMoxaSettings(ConnectionSettings connectionSettings)
		{
			if (!(connectionSettings is SMSEthernetConnectionSettingsClientList settings))
			{
				return;
			}
			updateConnectionList(settings.Clients);
			this.settings.ChannelNrOffset = (byte)settings.BusOffset;
			this.settings.Mode = MoxaConnectionSettings.translateMode(settings.Mode);
			this.settings.IPAddress = settings.NetworkAddress.Addr;
			this.settings.UDPUATInPort = (ushort)settings.Port;
			this.settings.AliveClientID = settings.ClientID;
			this.settings.AliveMulticastAddress = settings.MultiCastAddress.Addr;
			this.settings.AlivePort = (ushort)settings.MulticastPort;
		}

		/// <summary>
		/// Keeps only UDP-mode entries, in a new list.
		/// </summary>
		private void updateConnectionList(List<MoxaAsServerSettings> predefinedConnections)
		{
			settings.MoxaConnectionSettingsList = new List<MoxaAsServerSettings>(predefinedConnections.Where(mss => mss.Mode == Modes.UDPMode));
		}

		/// <summary>
		/// Builds the connection settings from the current module settings with a copy of the
		/// client list. Any exception, for example with no settings attached, returns null.
		/// </summary>
		public ConnectionSettings GetConnectionSettings()
		{
			try
			{
				return new SMSEthernetConnectionSettingsClientList((int)settings.ChannelNrOffset,
					HMIConverter.getNetworkAddress(settings.AliveMulticastAddress, NetworkAddress.DNSDefault),
					settings.AlivePort,
					settings.AliveClientID,
					HMIConverter.getNetworkAddress(settings.IPAddress, NetworkAddress.DNSDefault),
					settings.UDPUATInPort)
				{ Clients = new List<MoxaAsServerSettings>(settings.MoxaConnectionSettingsList) };
			}
			catch { }
			return null;
		}
		#endregion
	}
}
