/*
 * Runs a hardware module that keeps a list of REST clients, creates or updates them from
 * configured server settings and from alive signals, and moves data between them and the DataPro
 * framework. Settings changes, connection-manager events and user commands drive client creation,
 * removal and reinitialisation. A connection-monitor worker wakes every 500 ms to drop expired
 * unconfigured clients, build conflict warnings and derive the module's own state flags. A
 * separate background worker drains data from the clients into the output source, and incoming
 * framework items go to the client whose channel matches. The client list is shared across these
 * threads under clientListLock, and most readers iterate a snapshot copy of it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.REST;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Util;
using SmartFrame.Modules.HW.REST.Properties;

namespace SmartFrame.Modules.HW.REST
{
    /// <summary>
    /// Also serves as the alive-signal target for its alive server and as a connection entry in the
    /// connection manager, which reports one channel.
    /// </summary>
    public class HW_REST : HWModule, IRESTConnection, INotifyAlive
    {
        /// <summary>
        /// Format for one device entry in the duplicate-ID warning; only the first argument, the
        /// eight-digit hex client ID, appears, so ID 26 renders as [0x0000001A].
        /// </summary>
        private const string DeviceDescriptorFormat = "[0x{0}]";

        #region private fields

        /// <summary>
        /// Connection server used to look up registered clients by key. It is created with
        /// aliveManager in InitAliveManagement and disposed in CloseAliveManagement, so it is null
        /// while alive management is down. Its IsActive value decides whether a host address change
        /// reopens the hardware.
        /// </summary>
        private ConnectionServer dataManager;
        /// <summary>
        /// Alive server that reports alive signals back to this object through
        /// Notify(AliveDataItem); it is started and stopped together with dataManager.
        /// </summary>
        private AliveServer aliveManager;
        private RESTSettings settings;

        /// <summary>
        /// Text of the last address-conflict check, empty when no configured server points at this
        /// host; the monitor worker merges it with the duplicate-device warning into the status
        /// message.
        /// </summary>
        private string ipConflictMessage = string.Empty;
        private RESTHWStatus.Data hwStatusData = null;
        /// <summary>
        /// Assigning the data also re-initialises the status panel with it when HWStatus is a
        /// RESTHWStatus, so panel and data stay paired.
        /// </summary>
        private RESTHWStatus.Data HWStatusData
        {
            get => hwStatusData;
            set
            {
                hwStatusData = value;
                (HWStatus as RESTHWStatus)?.Init(value);
            }
        }

        /// <summary>
        /// The module-wide state lives in the single entry of ConnectionStates; every assignment,
        /// including compound ones such as |= OPEN, pushes it to the status data and raises
        /// ConnectionStatesChanged when it differs from the last raised value.
        /// </summary>
        private ConnectionState RESTConnectionState { get => ConnectionStates[0]; set { ConnectionStates[0] = value; notifyConnectionStateChanged(); } }
        #endregion

        /// <summary>
        /// module settings
        /// </summary>
        public override object Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                // The outgoing settings own the alive and data servers and the change
                // subscription, so all of these are torn down and the old object disposed before
                // the new one is stored.
                if (this.settings != null)
                {
                    CloseAliveManagement();

                    this.settings.PropertyChanged -= settings_PropertyChanged;
                    this.settings.Dispose();
                }

                this.settings = (RESTSettings)value;

                if (this.settings != null)
                {
                    if (this.HWStatusData != null)
                    {
                        this.HWStatusData.Name = this.settings.Name;
                    }

                    // Servers are rebuilt for the new settings before subscribing, and
                    // ValidateAliveDevices then creates or updates a client for each configured
                    // server.
                    InitAliveManagement();
                    this.settings.PropertyChanged += settings_PropertyChanged;
                    ValidateAliveDevices();
                }
            }
        }

        /// <summary>
        /// Routes a settings change: the channel offset relabels buses, a name change reaches the
        /// status display, a server list or address change re-runs client validation, and a host IP
        /// change restarts the servers.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsProperty(nameof(this.settings.ChannelNrOffset)))
            {
                UpdateCANBusNumbers();
            }
            else if (e.IsProperty(nameof(this.settings.Name)))
            {
                if (this.HWStatusData != null)
                {
                    this.HWStatusData.Name = this.settings.Name;
                }
            }
            else if (e.IsProperty("NetworkAddress", nameof(this.settings.ClientConnectionSettingsList)))
            {
                ValidateAliveDevices();
            }
            else if (e.IsProperty(nameof(this.settings.IPAddress)) || e.IsProperty("IPAddress_Host"))
            {
                // Whether the data server was running is captured before CloseHW disposes it, so
                // the hardware reopens only if it was active and the servers could be recreated;
                // otherwise the module stays closed.
                var active = this.dataManager?.IsActive ?? false;
                CloseHW();
                if (InitAliveManagement() && active)
                {
                    OpenHW();
                }
            }
        }

        #region Update Device List

        /// <summary>
        /// corrects the list of predefined devices
        /// (check if for all predefined devices a ClientConnection exists.
        /// ClientConnections without predifeinition can stay using
        /// id as CAN.
        /// </summary>
        private void ValidateAliveDevices()
        {
            // REST
            List<RESTClient> clClients = null;
            // Copied under the lock so the channel assignment below runs without holding it.
            lock (this.clientListLock)
            {
                clClients = this.clientList?.ToList();
            }
            foreach (var client in clClients ?? Enumerable.Empty<RESTClient>())
            {
                if (GetClientConfigSettings(client.ClientID) == null)
                {
                    // A client without a configured entry takes its numeric ClientID as channel,
                    // so ID 5 becomes channel 5; configured clients keep the channel they got from
                    // their settings.
                    client.Channel = Convert.ToInt32(client.ClientID);
                }
            }

            // With no configured servers there is nothing to notify or check, so any earlier
            // conflict text is cleared.
            if ((this.settings?.ClientConnectionSettingsList?.Count ?? 0) == 0) { this.ipConflictMessage = string.Empty; return; }

            foreach (var rssClient in this.settings?.ClientConnectionSettingsList)
            {
                // Notify creates a client for each entry that has none at its address, or hands
                // the settings to the existing one.
                Notify(rssClient);
            }

            // A non-empty result gets the conflict heading and a blank line in front and is shown
            // at once, without waiting for the monitor worker's next pass.
            var ipChecked = ConflictAddresses(this.settings.ClientConnectionSettingsList);
            this.ipConflictMessage = string.IsNullOrWhiteSpace(ipChecked) ? string.Empty : Resources.str_IPAddressConflict + Environment.NewLine + Environment.NewLine + ipChecked;
            this.HWStatusData.Message = this.ipConflictMessage;
        }

        private string ConflictAddresses(List<HMIRESTServerSettings> mssList)
        {
            if (mssList == null)
                return string.Empty;

            string ownName = Dns.GetHostName();
            IPAddress[] ownIPs = Dns.GetHostAddresses(ownName);
            List<string> ipDuplicates = new List<string>();

            foreach (HMIRESTServerSettings mss in mssList)
            {
                if (IPAddress.TryParse(mss.NetworkAddress, out IPAddress ipAddress))
                {
                    if (ownIPs.Contains(ipAddress))
                    {
                        ipDuplicates.Add(mss.NetworkAddress);
                    }
                }
                else
                {
                    if (NetworkAddress.IsValid(mss.NetworkAddress) && ownName != mss.NetworkAddress)
                        continue;   // DNS-Name, cannot be checked otherwise

                    ipDuplicates.Add(mss.NetworkAddress);
                }
            }
            return ipDuplicates.Any() ? string.Join(", ", ipDuplicates) : string.Empty;
        }

        /// <summary>
        /// returns the configuration settings for the device with the
        /// correspopnding id from device settings.
        /// if no setting found for device null is returned.
        /// </summary>
        /// <param name="id">id of device</param>
        /// <returns>configuration settings</returns>
        private HMIRESTServerSettings GetClientConfigSettings(uint id)
        {
            // Linear search returning the first entry with a matching ClientID, so with duplicate
            // IDs the earlier entry wins; settings must already be set, as its list is read
            // without a null check.
            foreach (HMIRESTServerSettings rss in this.settings.ClientConnectionSettingsList)
            {
                if (rss.ClientID == id)
                {
                    return rss;
                }
            }

            return null;
        }

        /// <summary>
        /// checks if a given device is in the list of predefined devices
        /// </summary>
        /// <param name="id">device id</param>
        /// <returns>true, device is in the list of predefined devices, false if not</returns>
        private bool IsConfigured(uint id)
        {
            // Configured clients are exempt from timeout removal in UpdateDeadClients.
            return GetClientConfigSettings(id) != null;
        }
        #endregion
        #region HW methods

        /// <summary>
        /// Data path endpoints: dataInput receives framework items meant for the clients,
        /// dataOutput publishes items gathered from clients, and the command pair carries
        /// interpreter commands.
        /// </summary>
        TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        TDataSource<SFDataItem> dataOutput = new TDataSource<SFDataItem>();
        TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
        TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();

        /// <summary>
        /// Runs ConnectionMonitor_DoWork; cancellation is polled once per 500 ms pass, so a stop
        /// can take up to that long to be seen.
        /// </summary>
        BackgroundWorker ConnectionMonitorThread = new BackgroundWorker();
        /// <summary>
        /// Guards clientList; readers mostly copy the list under it and iterate the copy so client
        /// calls do not hold the lock. Dispose sets the list to null, which is why readers use
        /// null-conditional access.
        /// </summary>
        object clientListLock = new object();
        List<RESTClient> clientList = new List<RESTClient>();
        /// <summary>
        /// Serialises rebuilding the bus list so two callers cannot interleave clearing and adding
        /// entries.
        /// </summary>
        object updateBusNumberLock = new object();

        /// <summary>
        /// Prepares status data, the cancellable monitor worker and the single module state entry,
        /// and subscribes to the global connection-state event, which Dispose removes again.
        /// </summary>
        public HW_REST()
        {
            this.HWStatusData = new RESTHWStatus.Data();
            if (this.settings?.Name != null)
            {
                this.HWStatusData.Name = this.settings.Name;
            }

            this.ConnectionMonitorThread.WorkerSupportsCancellation = true;
            this.ConnectionMonitorThread.DoWork += this.ConnectionMonitor_DoWork;

            // Exactly one entry, read and written as index 0 by RESTConnectionState.
            ConnectionStates = new List<ConnectionState>() { ConnectionState.NONE };
            ConnectionManager.Instance.ConnectionStatesChanged += OnClientConnectionStateChanged;
        }

        /// <summary>
        /// Create DataPro data interfaces for HW module.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            // Interfaces are added as data output, data input, command output, command input;
            // checkAddInterpreterConnections relies on the command input sitting at index 3 of the
            // settings' interface list.
            string moduleName = this.GetType().Name;

            dataOutput.module = moduleName;
            this.dataInterfaces.Add(dataOutput);
            dataOutput.MaxBufferSize = 10000;

            dataInput.module = moduleName;
            this.dataInterfaces.Add(dataInput);
            dataInput.GotNewDataEvent += new NewDataEventHandler(dataInput_GotNewDataEvent);
            dataInput.MaxNrDataSources = 6;

            this.dataInterfaces.Add(commandOutput);
            commandInput.GotNewDataEvent += new NewDataEventHandler(commandInput_GotNewDataEvent);
            this.dataInterfaces.Add(commandInput);
        }

        /// <summary>
        /// Creates list of ToolstipMenuItem. This Items will be added to the
        /// "Sensor" menu entry in the menu bar.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
        }

        /// <summary>
        /// Dispose HW module (incl. ConnectionMonitorThread).
        /// </summary>
        public override void Dispose()
        {
            // Tear-down order: status handlers, servers, settings subscription, data event
            // handlers, the monitor worker, the global event, then all clients; the list is
            // finally set to null so late callers see no clients.
            DeinitHWStatus();
            CloseAliveManagement();
            if (this.settings != null)
            {
                this.settings.PropertyChanged -= settings_PropertyChanged;
                this.settings.Dispose();
            }
            if (this.commandInput != null)
            {
                this.commandInput.GotNewDataEvent -= commandInput_GotNewDataEvent;
            }
            if (this.dataInput != null)
            {
                this.dataInput.GotNewDataEvent -= dataInput_GotNewDataEvent;
            }
            if (this.ConnectionMonitorThread != null)
            {
                if (this.ConnectionMonitorThread.IsBusy)
                {
                    this.ConnectionMonitorThread.CancelAsync();
                    // Waits at most about one second, 20 steps of 50 ms, pumping UI messages so
                    // the worker can finish; after that the worker is unhooked and disposed
                    // regardless.
                    for (int timeout = 1000; this.ConnectionMonitorThread.IsBusy && timeout > 0; timeout -= 50)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                }
                this.ConnectionMonitorThread.DoWork -= this.ConnectionMonitor_DoWork;
                this.ConnectionMonitorThread.Dispose();
            }

            ConnectionManager.Instance.ConnectionStatesChanged -= OnClientConnectionStateChanged;
            ClearClientList();
            lock (this.clientListLock)
            {
                this.clientList = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Deregisters and disposes every client and empties the list under the lock, then
        /// refreshes bus numbers and clears the device states shown in the status display.
        /// </summary>
        private void ClearClientList()
        {
            lock (this.clientListLock)
            {
                var currentList = this.clientList;
                foreach (var client in currentList ?? Enumerable.Empty<RESTClient>())
                {
                    ConnectionManager.DeregisterConnection(client);
                    client?.Dispose();
                }
                this.clientList?.Clear();
            }
            UpdateCANBusNumbers();

            this.HWStatusData.ClearDeviceStateThreadSave();
        }
        #endregion

        #region services / connection handling / test commands
        /// <summary>
        /// check/ add the connection to the path from interpreter to cmd-input.
        /// This enables sending instructions (eg. from REST-Adapter) before the
        /// REST Device is finally connected. Such instructions are then directly delivered.
        /// </summary>
        /// <returns>false, if connections are not registered yet (requiring to register and step up the module connections again)</returns>
        public override bool InitModulePrerequisite()
        {
            // When a new interpreter-to-command-input connection has just been made, module
            // connections are set up again so it takes effect.
            if (checkAddInterpreterConnections())
                ModuleManager.Instance.SetConnections(false);
            return base.InitModulePrerequisite();
        }

        /// <summary>
        /// Finds the loaded interpreter module and its first output interface backed by an
        /// SFCommandSource, and connects it to this module's command input at index 3. Returns true
        /// only when a new connection was created; an existing connection or a failed connect ends
        /// the search with false, as does a missing interpreter.
        /// </summary>
        private bool checkAddInterpreterConnections()
        {
            // get interpreter
            ModuleManager mm = ModuleManager.Instance;
            IOModule Input_m = mm.FindLoadedModule(typeof(IDataProInterpretation)) as IOModule;
            if (Input_m == null) return false;
            IOModuleSettings ioSettings = Input_m.Settings as IOModuleSettings;

            for (int i = 0; i < ioSettings.InterfaceInfoList.Count; i++)
            {
                DataInterfaceInfo dataInterface = ioSettings.InterfaceInfoList[i];
                if (dataInterface.Type == DataInterfaceInfo.InterfaceType.Output
                    && Input_m.DataInterfaces[i] is SFCommandSource)
                {
                    if (mm.FindConnection(dataInterface.ID, settings.InterfaceInfoList[3].ID) != null
                        || mm.Connect(dataInterface, settings.InterfaceInfoList[3], ModuleConnection.ConnectionType.Data) == null)
                        break;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// This method is the entry point for all commands (switches) send from the
        /// Interpreter module.
        /// </summary>
        /// <param name="sender">Object that sent the event (i.e.: interpreter module)</param>
        /// <param name="e">Command arguments (names of command)</param>
        private void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.SyncType == SyncType.SFCommand
                        && e.NewData is SFCommand)
            {
                SFCommand cmd = (SFCommand)e.NewData;

                // Only opRestart and SetCANSpecIDMapping with at least one parameter go on: since
                // && binds tighter than ||, the test reads (neither command) || (no parameters).
                if (cmd.Command != SFCommandSwitch.opRestart
                    && cmd.Command != SFCommandSwitch.SetCANSpecIDMapping
                    || cmd.Parameters.Count == 0)
                    return;

                // A mapping passed as the second parameter replaces the CAN spec mapping in
                // settings and ends handling; a SetCANSpecIDMapping without one continues into the
                // switch below with its first parameter.
                if (cmd.Command == SFCommandSwitch.SetCANSpecIDMapping
                    && cmd.Parameters.Count > 1 && cmd.Parameters[1] is ICANSpecMapping)
                {
                    settings.CANSpecIDMapping = cmd.Parameters[1] as ICANSpecMapping;
                    return;
                }

                // The first parameter is cast to the named switch; Results is preset to false so
                // every path that does not reach success reports failure.
                var namedParameter = (SFCommandSwitchHWMoxaOnCell)cmd.Parameters[0];
                cmd.Results.Clear();
                cmd.Results.Add(false);
                switch (namedParameter)
                {
                    case SFCommandSwitchHWMoxaOnCell.ReInit:
                        ReInitHW();
                        cmd.Results.Clear();
                        cmd.Results.Add(true);
                        break;
                    case SFCommandSwitchHWMoxaOnCell.IsConnected:
                        // One reinitialisation is tried when not yet initialized. On success
                        // Results holds just true; otherwise it holds false followed by the text
                        // ConnectionState: and the current flags.
                        if (!RESTConnectionState.HasFlag(ConnectionState.INITIALIZED))
                        {
                            ReInitHW();
                        }
                        if (RESTConnectionState.HasFlag(ConnectionState.INITIALIZED))
                        {
                            cmd.Results.Clear();
                            cmd.Results.Add(true);
                        }
                        else
                        {
                            cmd.Results.Add("ConnectionState: " + RESTConnectionState.ToString());
                        }
                        break;
                    default:
                        // Unknown switches leave false followed by this message in Results.
                        cmd.Results.Add("Command unknown!");
                        break;
                }
            }
        }

        #endregion

        #region alive management

        /// <summary>
        /// Recreates both servers: old ones are closed first, the alive server is created, then the
        /// data server, and this object becomes the alive server's notification target. If a
        /// creation returns null or throws, the finally block closes whatever was built, so both
        /// fields end up set or both null.
        /// </summary>
        private bool InitAliveManagement()
        {
            if (this.aliveManager != null)
            {
                CloseAliveManagement();
            }

            this.aliveManager = AliveServer.Create();
            bool initialized = this.aliveManager != null;
            try
            {
                if (initialized)
                {
                    this.dataManager = ConnectionServer.Create();
                    initialized = this.dataManager != null;
                    this.aliveManager.NotifyAliveSignal = this;
                }
            }
            catch
            {
                initialized = false;
            }
            finally
            {
                if (!initialized)
                {
                    CloseAliveManagement();
                }
            }
            return initialized;
        }

        /// <summary>
        /// Stops the servers before disposing them and nulls both fields; the result is always
        /// true.
        /// </summary>
        private bool CloseAliveManagement()
        {
            StopAliveManagement();
            this.aliveManager?.Dispose();
            this.aliveManager = null;
            this.dataManager?.Dispose();
            this.dataManager = null;
            return true;
        }

        /// <summary>
        /// Starts the data server, then the alive server, recreating both first if either is
        /// missing. If a start fails, both are stopped and false is returned. The finally block
        /// applies the module's suspension state to the alive server on every path, including an
        /// early failure where that server may be null.
        /// </summary>
        private bool StartAliveManagement()
        {
            try
            {
                if (this.aliveManager == null || this.dataManager == null)
                {
                    CloseAliveManagement();
                    if (!InitAliveManagement())
                        return false;
                }

                if (this.dataManager.Start() && this.aliveManager.Start())
                    return true;

                StopAliveManagement();
                return false;
            }
            finally
            {
                if (IsConnectionSuspended)
                    this.aliveManager?.Suspend();
                else
                    this.aliveManager?.Resume();
            }
        }

        private bool StopAliveManagement()
        {
            this.aliveManager?.Stop();
            this.dataManager?.Stop();
            return true;
        }

        #endregion

        #region connection management TCP

        /// <summary>
        /// Handles an alive signal from the alive server. Every signal is first recorded in
        /// otherInstances, and one whose ID maps to the SF client type is consumed there as
        /// handled. Otherwise the registered client for that ID gets its configured settings if not
        /// yet open, then the alive item; a failed client notification returns false.
        /// </summary>
        public bool Notify(AliveDataItem aliveDevice)
        {
            if (aliveDevice == null)
                return false;

            /// check if alive data from same device from other PC / instance
            if (this.updateAccessibleDevices(aliveDevice))
                return true;

            var client = this.dataManager?.GetRegistered(aliveDevice.ClientID) as RESTClient;
            if (client == null)
                return false;

            if (!client.RESTConnectionState.HasFlag(ConnectionState.OPEN))
            {
                client.Notify(GetClientConfigSettings(aliveDevice.ClientID));
            }

            if (!client.Notify(aliveDevice))
                return false;

            if (!Program.IsHeadless)
            {
                // Outside headless mode a bus missing from the list triggers a full rebuild,
                // otherwise only the changed flag is set. Channel -1 maps to offset + 1, so offset
                // 2 gives bus 3.
                if (!base.HWStatus.CANBusNumberList.Contains(client.Channel == -1 ? (uint)(this.settings.ChannelNrOffset + 1) : Convert.ToUInt32(client.Channel)))
                    UpdateCANBusNumbers();
                else
                    this.HWStatus.CANBusNumbersChanged = true;
            }

            return true;
        }

        /// <summary>
        /// Creates a client, adds it to the list and to the status device states, waits 50 ms,
        /// relabels buses, registers it with the connection manager and starts its monitoring if
        /// the data worker runs. When Create gives null, null is returned with a log entry; on an
        /// exception it logs, disposes the client and returns null.
        /// </summary>
        private RESTClient CreateNewClient(uint id, HMIRESTServerSettings rss)
        {
            RESTClient newClient = null;
            try
            {
                newClient = RESTClient.Create(id, this.settings, this.dataManager, dataManager, aliveManager, rss);

                if (newClient == null)
                    return newClient;

                lock (this.clientListLock)
                {
                    this.clientList.Add(newClient);
                }
                this.HWStatusData.AddDeviceThreadSave(newClient.DeviceState);

                Thread.Sleep(50); //avoid that the gui Thread directly accesses the new client

                UpdateCANBusNumbers();
                ConnectionManager.Instance.registerConnection(newClient);

                //start monitoring
                if (IsBGWBusy)
                    newClient.StartMonitoring();

                return newClient;
            }
            catch (Exception ex)
            {
                ErrorManager.Exception(ex, SwitchLevel.Verbose);
            }
            finally
            {
                if (newClient == null)
                    LogFileManager.Instance.WriteToLogFile(string.Format(Resources.RESTClient_Creation_Failed, id), SwitchLevel.Verbose);
            }

            // error situation
            newClient?.Dispose();
            newClient = null;
            return null;
        }

        /// <summary>
        /// Under the list lock, an existing client at the same address gets the settings and its
        /// result is returned; otherwise a new client is created and given the module's suspension
        /// state. The inner CreateNewClient takes the same lock again, which C# Monitor locks allow
        /// on the same thread. Outside the first case the result is true even when creation gave
        /// null, and bus numbers are refreshed in every case.
        /// </summary>
        private bool CreateNewClient(HMIRESTServerSettings rss)
        {
            RESTClient newClient = null;
            try
            {
                lock (this.clientListLock)
                {
                    var client = this.getOldClient(rss);
                    if (client != null) return client.Notify(rss);

                    newClient = CreateNewClient(rss.ClientID, rss);
                    if (IsConnectionSuspended)
                        newClient?.SuspendConnection();
                    else
                        newClient?.ResumeConnection();
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Exception(ex, SwitchLevel.Verbose);
            }
            finally
            {
                UpdateCANBusNumbers();
                if (newClient != null)
                    LogFileManager.Instance.WriteToLogFile(string.Format(Resources.RESTClient_Successfully_Created, newClient.ClientID), SwitchLevel.Verbose);
            }

            return true;
        }

        /// <summary>
        /// Entry for configured server settings: null gives false, an address with no registered
        /// client creates one, otherwise that client is updated. The bus list is rebuilt when the
        /// client is initialized and its bus, by the same channel -1 rule as the alive path, is not
        /// listed.
        /// </summary>
        public bool Notify(HMIRESTServerSettings rss)
        {
            if (rss == null)
                return false;

            var client = getOldClient(rss);
            if (client == null)
                return this.CreateNewClient(rss);

            if (!client.Notify(rss))
                return false;

            if ((!Program.IsHeadless) && client.RESTConnectionState.HasFlag(ConnectionState.INITIALIZED)
                && (!base.HWStatus.CANBusNumberList.Contains(client.Channel == -1 ? (uint)(this.settings.ChannelNrOffset + 1) : Convert.ToUInt32(client.Channel))))
                UpdateCANBusNumbers();

            return true;
        }


        /// <summary>
        /// Finds a client by address: a null data server or an address converting to IPAddress.None
        /// gives null, otherwise the entry registered under RESTClient.GetKey of the IP, if it is a
        /// RESTClient.
        /// </summary>
        private RESTClient getOldClient(HMIRESTServerSettings rss)
        {
            if (this.dataManager == null)
                return null;

            IPAddress deviceIP = new NetworkAddress(rss.NetworkAddress).AsIPAddress;
            if (IPAddress.None == deviceIP)
                return null;

            return this.dataManager.GetRegistered(RESTClient.GetKey(deviceIP)) as RESTClient;
        }

        #endregion
        #region HW status display

        /// <summary>
        /// Init Hardware status.
        /// </summary>
        public override void InitHWStatus()
        {
            // Replaces the status panel after unhooking the old one and wires its settings and
            // reinit buttons; nothing is built in headless mode.
            if (Program.IsHeadless) return;

            DeinitHWStatus();
            RESTHWStatus hws = new RESTHWStatus();
            hws.SettingsClicked += propsButton_Click;
            hws.ReinitClicked += reInitButton_Click;
            this.hwStatus = hws;
        }
        public void DeinitHWStatus()
        {
            if (Program.IsHeadless) return;

            var hws = this.hwStatus as RESTHWStatus;
            if (hws == null)
                return;

            hws.SettingsClicked -= propsButton_Click;
            hws.ReinitClicked -= reInitButton_Click;
        }

        private void propsButton_Click(object sender, EventArgs e)
        {
            ModuleManager.Instance.ShowPropertyGridDialog(this, this.settings.Name);
        }
        private void reInitButton_Click(object sender, EventArgs e)
        {
            ReInitHW();
        }

        /// <summary>
        /// Sets whether any client exists and lets each client refresh its own status, working on a
        /// snapshot; exceptions are swallowed so a failure never leaves this method.
        /// </summary>
        public override void UpdateHWStatus()
        {
            try
            {
                List<RESTClient> currentList = null;
                lock (this.clientListLock)
                {
                    currentList = this.clientList?.ToList();
                }
                if (currentList != null)
                {
                    this.HWStatusData.AreAnySensorsConnected = currentList.Any();
                    foreach (var client in currentList ?? Enumerable.Empty<RESTClient>())
                    {
                        client?.UpdateHWStatus();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the bus list from a snapshot, returning early with the list untouched when
        /// there are no clients. Outside headless mode each connected client that is a server or
        /// initialized adds a bus: channel -1 uses offset + 1 labelled with name and address, other
        /// channels use their own number with the port appended. For every client, a changed
        /// Channel is copied to ChannelIndex and reported to the connection manager, headless or
        /// not.
        /// </summary>
        private void UpdateCANBusNumbers()
        {
            List<RESTClient> copyClientList = null;
            lock (this.clientListLock)
            {
                copyClientList = this.clientList?.ToList();
            }

            if (copyClientList == null || !copyClientList.Any())
                return;

            lock (this.updateBusNumberLock)
            {
                if (!Program.IsHeadless)
                {
                    this.hwStatus.ClearCANBusList();
                }

                foreach (var client in copyClientList)
                {
                    if (client == null) continue;

                    if (!Program.IsHeadless)
                    {
                        if ((client.IsServer) || (client.RESTConnectionState.HasFlag(ConnectionState.INITIALIZED)))
                        {
                            if (client.Connected)
                            {
                                if (client.Channel == -1)
                                {
                                    this.hwStatus.AddCANBus((uint)(this.settings.ChannelNrOffset + 1), this.settings.Name + " " + client.NetworkAddress.ToString());
                                }
                                else
                                {
                                    this.hwStatus.AddCANBus((uint)client.Channel, this.settings.Name + " " + client.NetworkAddress.ToString() + ":"
                                        + PortText(client.RemoteEndPoint.Port));
                                }
                            }
                        }
                    }

                    var newChannel = client.Channel;
                    if (client.ChannelIndex != newChannel)
                    {
                        client.ChannelIndex = client.Channel;

                        ConnectionManager.Instance.updateConnectionChannels(client);
                    }
                }

                if (!Program.IsHeadless)
                {
                    this.hwStatus.CANBusNumbersChanged = true;
                }
            }
        }
        /// <summary>
        /// IPPortConverter is a WPF value converter too; in a method of its own it is loaded only
        /// when a bus or an ID conflict is shown, so the module runs where there is no WPF (Mono).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string PortText(int port) => IPPortConverter.Instance.ConvertToString(port);
        #endregion

        #region open/close connections
        /// <summary>
        /// Closes, then waits for the data worker: 100 rounds that sleep 100 ms while it is busy,
        /// at most about 10 s, then a fixed 500 ms before reopening.
        /// </summary>
        public override void ReInitHW()
        {
            CloseHW();

            for (int i = 0; i < 100; i++)
            {
                if (IsBGWBusy)
                {
                    Thread.Sleep(100);
                }
                Thread.Yield();
            }
            Thread.Sleep(500);

            OpenHW();
        }
        /// <summary>
        /// Open the HW Module.
        /// </summary>
        public override void OpenHW()
        {
            try
            {
                // Nothing opens while the application is stopped.
                if (ModuleManager.Instance.State == ModuleManager.AppState.Stopped)
                    return;

                ConnectionManager.Instance.registerConnection(this);

                // State is reset before the servers start; OPEN and INITIALIZED are set later by
                // the monitor worker.
                RESTConnectionState = this.IsConnectionSuspended ? ConnectionState.SUSPENDED : ConnectionState.NONE;

                StartAliveManagement();

                if (!this.ConnectionMonitorThread.IsBusy)
                {
                    this.ConnectionMonitorThread.RunWorkerAsync();
                }

                // The data worker starts at once in headless mode or when monitoring is already
                // on; otherwise StartMonitoring starts it.
                if (Program.IsHeadless || App.Forms.Controller.Controller.Instance.Monitoring)
                {
                    RunBGW();
                }

                // Validation runs last, once the data server exists, so configured clients can be
                // found or created.
                ValidateAliveDevices();
            }
            catch { }
        }
        #endregion
        #region open/close TCP

        /// <summary>
        /// checks if there are any pre-configured clients that are not existing in client list
        /// for predefined devices where no device found the clients list is extended
        /// (with a client that is not connected finally)
        /// </summary>
        private void UpdateDeadClients()
        {
            // Logs each client's state and removes a client only when its removal timeout has
            // expired and it has no configured entry, so configured clients stay even when silent.
            // A failure on one client is swallowed and the loop goes on.
            List<RESTClient> copyClientList = null;
            lock (this.clientListLock)
            {
                copyClientList = this.clientList?.ToList();
            }

            if (copyClientList == null)
                return;

            foreach (var client in copyClientList)
            {
                try
                {
                    // log
                    client.LogState();

                    uint clientID = client.ClientID;

                    if ((client.TimeoutToRemoveClientsExpired) && (!IsConfigured(clientID)))
                    {
                        RemoveClientDevice(client);
                        client.Close();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Age after which a recorded alive sender is dropped, checked against
        /// Environment.TickCount stamps, which count milliseconds.
        /// </summary>
        private const int AliveDeviceTimeOut = 5000;

        long lastOwnAliveTick = 0;

        /// <summary>
        /// Drops recorded senders not heard from within AliveDeviceTimeOut; iterates a copy so
        /// entries can be removed from the original.
        /// </summary>
        private void removeDeadInstances()
        {
            // check detected instances
            lock (this.otherInstances)
            {
                foreach (var inst in otherInstances.ToList())
                {
                    if (inst.lastTS.TimeoutOccured(AliveDeviceTimeOut))
                        otherInstances.Remove(inst);
                }
            }
        }

        /// <summary>
        /// Keep list uf alive devices from other instances with timestamps
        /// (TCP servers are shared between instances, so the other instances can also receive AliveDataItems)
        /// </summary>
        private class aliveInstance
        {
            /// <summary>
            /// Client ID, the server endpoint named by its alive signal, and the tick of its last
            /// signal.
            /// </summary>
            public uint ID;
            public IPEndPoint Device;
            public long lastTS;

            /// <summary>
            /// Matches on ID and address, ignoring the port.
            /// </summary>
            public bool SameAs(aliveInstance other)
            {
                return (other != null)
                    && (this.ID == other.ID)
                    && (this.Device.Address.Equals(other.Device.Address));
            }
            /// <summary>
            /// Matches an incoming alive item by ID and its ServerIP address.
            /// </summary>
            public bool IsItemOf(AliveDataItem aliveDevice)
            {
                return this.ID == aliveDevice.ClientID
                    && this.Device.Address.Equals(aliveDevice.ServerIP);
            }
        }

        /// <summary>
        /// Guarded by locking the list itself, since both the alive path and the monitor worker use
        /// it.
        /// </summary>
        private List<aliveInstance> otherInstances = new List<aliveInstance>();

        // check if alive data from same device from other PC / instance
        private bool updateAccessibleDevices(AliveDataItem aliveDevice)
        {
            // Refreshes the timestamp of the matching entry or adds a new one with the item's
            // server endpoint, then reports whether the ID is of the SF client type, which makes
            // Notify stop there.
            lock (this.otherInstances)
            {
                bool found = false;
                foreach (var inst in this.otherInstances)
                {
                    if (inst.IsItemOf(aliveDevice))
                    {
                        inst.lastTS = Environment.TickCount;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    otherInstances.Add(
                        new aliveInstance
                        {
                            ID = aliveDevice.ClientID,
                            Device = aliveDevice.ServerEndPoint,
                            lastTS = Environment.TickCount
                        });
                }
            }
            return (Unit.ClientIDTypes.SF == Unit.ID2ClientType(aliveDevice.ClientID));
        }

        /// <summary>
        /// Every entry in a warning list starts with a comma and a line break, so CheckForOtherSF
        /// drops the first character of each list.
        /// </summary>
        private static string WarningListSeparator = "," + Environment.NewLine;
        private static string WarningListInlineSeparator = ", ";

        /// <summary>
        /// Builds a warning about recorded senders sharing a client ID or sharing address and port.
        /// Each entry is compared only with those after it, because handledInstances already holds
        /// it and all earlier ones. Example: entries A, B and C with the same ID give an ID line
        /// for A listing B and C, and one for B listing C.
        /// </summary>
        private string CheckForOtherSF()
        {
            removeDeadInstances();

            var sbIDs = new System.Text.StringBuilder();
            var sbIPs = new System.Text.StringBuilder();
            lock (this.otherInstances)
            {
                var handledInstances = new List<aliveInstance>();
                var sameIDs = new List<aliveInstance>();
                var sameIPs = new List<aliveInstance>();

                foreach (var inst in this.otherInstances)
                {
                    handledInstances.Add(inst);
                    sameIDs.Clear();
                    sameIPs.Clear();

                    foreach (var another in this.otherInstances)
                    {
                        if (handledInstances.Contains(another))
                            continue;

                        if (another.ID == inst.ID)
                            sameIDs.Add(another);

                        if (another.Device.Address.Equals(inst.Device.Address) && (another.Device.Port == inst.Device.Port))
                            sameIPs.Add(another);
                    }

                    if (sameIDs.Any())
                    {
                        sbIDs.Append(WarningListSeparator + string.Format(DeviceDescriptorFormat, inst.ID.ToString("X8"), inst.Device.Address.ToString(), PortText(inst.Device.Port)));
                        foreach (var another in sameIDs)
                            sbIDs.Append(WarningListInlineSeparator + string.Format("{0}:{1}", another.Device.Address, another.Device.Port));
                    }
                    if (sameIPs.Any())
                    {
                        sbIPs.Append(WarningListSeparator + string.Format("{0}:{1} 0x{2}",  inst.Device.Address, inst.Device.Port, inst.ID.ToString("X8")));
                        foreach (var another in sameIPs)
                            sbIPs.Append(WarningListInlineSeparator + string.Format("0x{0}", another.ID.ToString("X8")));
                    }
                }
            }

            // With ID duplicates the result wraps them in wrnSameID, with the endpoint list in
            // wrnSameEP on the next line if present; with only endpoint duplicates just wrnSameEP
            // is used; with none it is empty. Substring(1) removes the leading comma and keeps the
            // line break.
            if (sbIDs.Length == 0)
            {
                if (sbIPs.Length == 0)
                    return string.Empty;

                return string.Format(Resources.wrnSameEP, sbIPs.ToString().Substring(1));
            }
            if (sbIPs.Length > 0)
            {
                sbIDs.AppendLine();
                sbIDs.Append(string.Format(Resources.wrnSameEP, sbIPs.ToString().Substring(1)));
            }

            return string.Format(Resources.wrnSameID, sbIDs.ToString().Substring(1));
        }

        /// <summary>
        /// take care of closure of that client from list that is not alive
        /// (ClientCleanAllowance expired)
        /// </summary>
        private void ConnectionMonitor_DoWork(object sender, DoWorkEventArgs e)
        {
            // Until cancelled, each pass removes expired unconfigured clients, sets the status
            // message and derives module flags: OPEN follows whether any client exists,
            // INITIALIZED whether a client is alive or lastOwnAliveTick has not timed out. The
            // state is pushed every pass so the status data stays current.
            while (!this.ConnectionMonitorThread.CancellationPending)
            {
                #region check connection states in clients
                UpdateDeadClients();
                var otherSF = CheckForOtherSF();
                var ipConflict = this.ipConflictMessage;
                // Both texts are joined by a line break when both exist, otherwise whichever is
                // non-empty is used.
                this.HWStatusData.Message = string.IsNullOrEmpty(ipConflict) ? otherSF
                    : string.IsNullOrEmpty(otherSF) ? ipConflict : ipConflict + Environment.NewLine + otherSF;
                #endregion

                bool anyAlive = false;
                bool clientExists = false;
                lock (this.clientListLock)
                {
                    clientExists = (this.clientList?.Count ?? 0) > 0;

                    if (clientExists)
                    {
                        foreach (var client in this.clientList)
                        {
                            if (!client.IsNotAlive)
                            {
                                anyAlive = true;
                                break;
                            }
                        }
                    }
                }

                if (clientExists)
                {
                    RESTConnectionState |= ConnectionState.OPEN;
                }
                else
                {
                    RESTConnectionState &= ~ConnectionState.OPEN;
                }

                if (anyAlive || (!this.lastOwnAliveTick.TimeoutOccured(AliveDeviceTimeOut)))
                {
                    RESTConnectionState |= ConnectionState.INITIALIZED;
                }
                else
                {
                    RESTConnectionState &= ~ConnectionState.INITIALIZED;
                }
                notifyConnectionStateChanged();

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Closes and disposes the client, deregisters it, removes its device state and list entry,
        /// then relabels buses.
        /// </summary>
        private void RemoveClientDevice(RESTClient mc)
        {
            if (mc == null)
                return;

            mc.Close();
            mc.Dispose();
            ConnectionManager.Instance.deregisterConnection(mc);

            this.HWStatusData.RemoveDeviceStateThreadSave(mc.DeviceState);

            lock (this.clientListLock)
            {
                this.clientList.Remove(mc);
            }
            UpdateCANBusNumbers();
        }

        /// <summary>
        /// Ticks when each flag was last seen on a client.
        /// </summary>
        private long LastErrorMessageTick = long.MaxValue;
        private long LastSmartcoreMessageTick = long.MaxValue;

        /// <summary>
        /// Reacts only when the sender is a RESTClient. ERROR and SMARTCORE_DATA_RECEIVED are ORed
        /// over all clients; a flag seen on any client is set at once with a fresh tick, while a
        /// flag no longer seen is cleared only after SMARTCORE_MESSAGE_TIMEOUT has passed since it
        /// was last seen, holding it through short gaps.
        /// </summary>
        private void OnClientConnectionStateChanged(object sender, EventArgs e)
        {
            var client = sender as RESTClient;
            if (client == null) return;

            var errors = false;
            var messages = false;
            List<RESTClient> copyClientList = null;
            lock (this.clientListLock)
            {
                copyClientList = this.clientList?.ToList();
            }
            if (copyClientList != null)
            {
                foreach (var clt in copyClientList)
                {
                    if (clt != null)
                    {
                        errors |= clt.RESTConnectionState.HasFlag(ConnectionState.ERROR);
                        messages |= clt.RESTConnectionState.HasFlag(ConnectionState.SMARTCORE_DATA_RECEIVED);
                    }
                }
            }

            if (messages)
            {
                LastSmartcoreMessageTick = Environment.TickCount;
                RESTConnectionState |= ConnectionState.SMARTCORE_DATA_RECEIVED;
            }
            else if (this.LastSmartcoreMessageTick.TimeoutOccured(CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
            {
                RESTConnectionState &= ~ConnectionState.SMARTCORE_DATA_RECEIVED;
            }

            if (errors)
            {
                LastErrorMessageTick = Environment.TickCount;
                RESTConnectionState |= ConnectionState.ERROR;
            }
            else if (LastErrorMessageTick.TimeoutOccured(CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
            {
                RESTConnectionState &= ~ConnectionState.ERROR;
            }
        }
        #endregion

        #region BackgroundWorker

        /// <summary>
        /// Start the monitoring thread.
        /// </summary>
        public override void StartMonitoring()
        {
            //reset scenario
            dataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.StartMonitoring));

            // After a StartMonitoring sync item resets downstream modules, every client starts
            // monitoring and then the data worker runs; if that worker is still busy but flagged
            // cancelled from a previous stop, it is reinitialised and started again.
            List<RESTClient> copyClientList = null;
            lock (this.clientListLock)
            {
                copyClientList = this.clientList?.ToList();
            }
            foreach (var client in copyClientList ?? Enumerable.Empty<RESTClient>())
            {
                client?.StartMonitoring();
            }

            RunBGW();

            if (IsBGWBusy && IsBGWCancelled)
            {
                InitializeBackgoundWorker();
                RunBGW();
            }
        }

        /// <summary>
        /// Stop the monitoring thread.
        /// </summary>
        public override void StopMonitoring()
        {
            // Stops each client's monitoring, then asks the data worker to cancel without waiting
            // for it.
            List<RESTClient> copyClientList = null;
            lock (this.clientListLock)
            {
                copyClientList = this.clientList?.ToList();
            }
            foreach (var client in copyClientList ?? Enumerable.Empty<RESTClient>())
            {
                client?.StopMonitoring();
            }

            if (IsBGWBusy)
            {
                BGWCancelAsync();
            }
        }

        /// <summary>
        /// Close the HW Module.
        /// </summary>
        public override void CloseHW()
        {
            // Monitoring and the servers stop first so no new data or alive signals arrive, then
            // the monitor worker is awaited, repeating the cancel every 10 ms and pumping UI
            // messages, with no time limit. Clients are then closed, deregistered and removed, and
            // the module itself deregistered.
            StopMonitoring();
            StopAliveManagement();

            this.ConnectionMonitorThread.CancelAsync();
            while (this.ConnectionMonitorThread.IsBusy)
            {
                this.ConnectionMonitorThread.CancelAsync();
                Thread.Sleep(10);
                Application.DoEvents();
            }

            List<RESTClient> copyClientList = null;
            lock (this.clientListLock)
            {
                copyClientList = this.clientList?.ToList();
            }
            try
            {
                foreach (var client in copyClientList ?? Enumerable.Empty<RESTClient>())
                {
                    if (client != null)
                        client.Close();
                    if (client != null)
                        ConnectionManager.Instance.deregisterConnection(client);
                }
            }
            catch
            {
            }
            ClearClientList();
            ConnectionManager.Instance.deregisterConnection(this);
        }

        /// <summary>
        /// Background thread: process all received messages and data from all REST clients
        /// collec all data and throw a event with all data together
        /// (do not send all data at once, spool the events to avoid overloads)
        /// </summary>
        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            SFDataItem tmpSFData = null;
            List<SFDataItem> tmpOutputList = new List<SFDataItem>();

            // Each round re-snapshots the client list so clients added or removed since the last
            // round are picked up; the inner loop drains data until one full round over all
            // clients yields nothing.
            while (!this.IsBGWCancelled)
            {
                List<RESTClient> copyClientList = null;
                lock (this.clientListLock)
                {
                    copyClientList = this.clientList?.ToList();
                }
                if ((copyClientList != null) && (0 < copyClientList.Count))
                {
                    while (!this.IsBGWCancelled)
                    {
                        try
                        {
                            // Items from all clients are collected first and inserted afterwards,
                            // so output is interleaved round by round.
                            tmpOutputList.Clear();
                            lock (this.clientListLock)
                            {
                                copyClientList = this.clientList?.ToList();
                            }
                            if ((copyClientList == null) || (copyClientList.Count == 0))
                                break;

                            // divide a total output rate of 250 among connected devices
                            int piece = 250 / copyClientList.Count;
                            for (int iClient = 0; iClient < copyClientList.Count; iClient++)
                            {
                                var client = copyClientList[iClient];
                                if (client == null)
                                    continue;

                                // Example: 3 clients get 83 items each per round. With more than
                                // 250 clients piece is 0 and the pre-decrement makes max negative
                                // after the first item, so each client still yields one item per
                                // round.
                                int max = piece;
                                while (client.GetSFData(ref tmpSFData) && (!this.IsBGWCancelled))
                                {
                                    // Data from a suspended client is still pulled, so its queue
                                    // drains, but it is dropped and does not count toward the
                                    // limit.
                                    if (client.IsConnectionSuspended)
                                        continue;

                                    tmpOutputList.Add(tmpSFData);
                                    if (0 >= --max)
                                        break;  // break anyhow after the piece limit
                                }
                            }

                            // An empty round ends the inner loop; the outer loop then sleeps 2 ms
                            // and takes a new snapshot.
                            if (tmpOutputList.Count == 0)// no new Data
                                break;

                            foreach (var sfData in tmpOutputList)
                            {
                                this.dataOutput.InsertData(sfData);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and the round retried, so the worker keeps
                            // running.
                            ErrorManager.Exception(ex, SwitchLevel.Verbose);
                        }
                    }

                    Thread.Sleep(2);
                }
                else
                {
                    // No clients: poll again after 50 ms.
                    Thread.Sleep(50);
                }
            }
        }
        /// <summary>
        /// Incomming data from DataPro framework. Forward to REST Clients
        /// </summary>
        /// <param name="sender">Object that thrown event.</param>
        /// <param name="e">New data for HW.</param>
        private void dataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // A ClearTXQueue sync clears every client's output buffer even when the event carries
            // no data item. Only SFDataItem payloads go on, each passed to all clients of a
            // snapshot, which filter by channel.
            List<RESTClient> copyClientList;
            lock (this.clientListLock)
            {
                if (e.SyncType == SyncType.ClearTXQueue)
                {
                    foreach (var restClient in this.clientList ?? Enumerable.Empty<RESTClient>())
                    {
                        restClient?.ClearOutputBuffer();
                    }
                }
                if (!(e.NewData is SFDataItem))
                    return;

                copyClientList = this.clientList?.ToList();
            }

            foreach (var client in copyClientList ?? Enumerable.Empty<RESTClient>())
            {
                HandleClientSFData(client, e.NewData as SFDataItem);
            }
        }

        /// <summary>
        /// Delivers an item only to the client whose channel equals its CAN number, with channel -1
        /// treated as 1, so CAN 2 reaches only a client on channel 2. Port items and REST items
        /// take their own send paths; other types are ignored.
        /// </summary>
        private void HandleClientSFData(RESTClient client, SFDataItem data)
        {
            if (client == null)
                return;

            var clientChannel = client.Channel == -1 ? 1 : client.Channel;
            if (data.CAN != clientChannel) return;

            if (data is PortDataItem)
            {
                HandleClientPortData(client, data as PortDataItem);
            }
            else if (data is RESTDataItem)
            {
                HandleClientRESTMsg(client, data as RESTDataItem);
            }
            return;
        }

        /// <summary>
        /// Suspended clients get nothing; others receive the result of Clone rather than the item
        /// shared with the other clients.
        /// </summary>
        private void HandleClientPortData(RESTClient client, PortDataItem portData)
        {
            if ((client == null) || (portData == null))
                return;

            if (!client.IsConnectionSuspended)
                client.SendFrameworkData(portData.Clone() as SFDataItem);
        }

        private void HandleClientRESTMsg(RESTClient client, RESTDataItem RESTData)
        {
            if ((client == null) || (RESTData == null))
                return;

            if (!client.IsConnectionSuspended)
                client.SendRESTData(RESTData.Clone() as RESTDataItem);
        }
        #endregion

        #region IConnection implementation
        /// <summary>
        /// One entry, the module's own state; see RESTConnectionState.
        /// </summary>
        public List<ConnectionState> ConnectionStates { get; private set; }
        public string ConnectionName { get { return "HW_REST"; } }
        public int NumberOfChannels { get { return 1; } }

        /// <summary>
        /// Always 0 and assignments are ignored, matching the single channel the module reports.
        /// </summary>
        public int ChannelIndex { get { return 0; } set { } }

        public event EventHandler ConnectionStatesChanged;

        ConnectionState lastConnectionState = ConnectionState.NONE;

        /// <summary>
        /// Copies the state to the status data on every call but raises ConnectionStatesChanged
        /// only when it differs from the last raised state.
        /// </summary>
        private void notifyConnectionStateChanged()
        {
            this.HWStatusData.State = this.RESTConnectionState;
            if (this.RESTConnectionState == this.lastConnectionState) return;
            this.ConnectionStatesChanged?.Invoke(this, new EventArgs());
            this.lastConnectionState = this.RESTConnectionState;
        }

        public bool IsConnectionSuspended { get; private set; }

        /// <summary>
        /// Sets the flag and the SUSPENDED bit directly on ConnectionStates, bypassing the setter,
        /// so no change event is raised here; then suspends every client under the lock. Clients
        /// created later read IsConnectionSuspended instead.
        /// </summary>
        public void SuspendConnection()
        {
            this.IsConnectionSuspended = true;
            ConnectionStates[0] |= ConnectionState.SUSPENDED;
            lock (this.clientListLock)
            {
                foreach (var client in this.clientList)
                {
                    client.SuspendConnection();
                }
            }
        }

        public void ResumeConnection()
        {
            this.IsConnectionSuspended = false;
            ConnectionStates[0] &= ~ConnectionState.SUSPENDED;
            lock (this.clientListLock)
            {
                foreach (var client in this.clientList)
                {
                    client.ResumeConnection();
                }
            }

        }
        /// <summary>
        /// Applies the new settings and restarts; UpdateConnection does exactly the same.
        /// </summary>
        public void RestartConnection(ConnectionSettings settings)
        {
            setConnectionSettings(settings);
            ReInitHW();
        }
        public void UpdateConnection(ConnectionSettings settings)
        {
            RestartConnection(settings);
        }
        /// <summary>
        /// Ignored unless the settings are a RESTConnectionSettingsClientList; then the client list
        /// is replaced by a copy and the bus offset and host address are written to settings. The
        /// offset is cast to byte, so 300 would become 44.
        /// </summary>
        private void setConnectionSettings(ConnectionSettings connectionSettings)
        {
            var restConnectionSettingsClientList = connectionSettings as RESTConnectionSettingsClientList;
            if (restConnectionSettingsClientList == null)
                return;

            updateConnectionList(restConnectionSettingsClientList.Clients);

            settings.ChannelNrOffset = (byte)restConnectionSettingsClientList.BusOffset;
            settings.IPAddress = restConnectionSettingsClientList.NetworkAddress.Addr;
        }

        private void updateConnectionList(List<HMIRESTServerSettings> predefinedConnections)
        {
            this.settings.ClientConnectionSettingsList = new List<HMIRESTServerSettings>(predefinedConnections);
        }
        /// <summary>
        /// Builds a settings snapshot from offset, host address and a new list holding the
        /// configured entries; any exception yields null.
        /// </summary>
        public ConnectionSettings GetConnectionSettings()
        {
            try
            {
                return new RESTConnectionSettingsClientList(this.settings.ChannelNrOffset,
                    HMIConverter.getNetworkAddress(this.settings.IPAddress, NetworkAddress.DNSDefault))
                {
                    Clients = new List<HMIRESTServerSettings>(this.settings.ClientConnectionSettingsList),
                };
            }
            catch
            {
            }
            return null;
        }
        #endregion

    }
}
