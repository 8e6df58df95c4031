/*
 * Runs one hardware module over a set of RS485 serial ports. Each port is an RS485SerialPort.
 * Items arriving on the data input go to the port whose channel index equals the item's CAN
 * number, and port output is inserted into the data source. The first OpenHW finds no connection
 * registered under this module's name, so it starts a background scan that probes every present
 * COM port at several baud rates. The scan then sets InitialisationDone and calls ReInitHW, and
 * the nested OpenHW reopens the configured ports in order. The Ports list is shared by the UI, the
 * scan thread and the download-watch thread, and most access to it is guarded by lock(Ports).
 * StatusData mirrors the port statuses for the status panel and for ConnectionManager.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.HW.RS485.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SmartFrame.Modules.HW.RS485
{
    using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;

    /// <summary>
    /// Acts both as a hardware module and as an RS485 connection registered with ConnectionManager
    /// under StatusData.Name.
    /// </summary>
    public class HW_RS485 : SmartFrame.App.Module.HWModule, IRS485Connection, IHWRS485
    {
        /// <summary>
        /// Set only by CheckAllCOMPorts once its scan finishes. In the registered branch, OpenHW
        /// opens ports only when this flag or ModuleInParallelUse is true; otherwise it reports a
        /// warning.
        /// </summary>
        private bool InitialisationDone = false;
        /// <summary>
        /// Background thread that runs CheckAllCOMPorts. Created by OpenHW when the module is not
        /// yet registered, and stopped by Dispose through ctsCheckCOMThread.
        /// </summary>
        private Thread CheckCOMThread;
        private CancellationTokenSource ctsCheckCOMThread;
        private SmartFrame.App.Settings.Module.HW.RS485Settings settings;
        /// <summary>
        /// Runs LookForSensorAfterDownload. Started by ResetPortAfterDownload and stopped through
        /// cts in EndRS485Thread.
        /// </summary>
        private Thread WaitForSensor;
        /// <summary>
        /// Channel index of the port used for a download, matched against port.ChannelIndex.
        /// </summary>
        private int DownloadBusNr;
        /// <summary>
        /// Exit flag of the download-watch loop. Reset by PrepareForDownload and set once a probe
        /// on the download port answers; if it is true when the loop ends, the port is reopened.
        /// </summary>
        private bool DownloadCanceled;

        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // The `as` cast makes settings null when the value is not an RS485Settings.
                settings = value as SmartFrame.App.Settings.Module.HW.RS485Settings;
            }
        }

        private RS485HWStatus RS485HWStatus
        {
            get
            {
                // Null when HWStatus was never created (headless runs) or holds another type, so
                // callers null-check it.
                return HWStatus as RS485HWStatus;
            }
        }

        /// <summary>
        /// Aggregate status: its Name is the connection name, its State is combined from all port
        /// states, its IsSuspended backs IsConnectionSuspended, and its SerialPorts list holds one
        /// status per opened port.
        /// </summary>
        private RS485StatusData StatusData { get; } = new RS485StatusData();

        /// <summary>
        /// Ports in the order they were opened. The position of a port is the channel number used
        /// by CloseHWChannel and OpenHWChannel, and the running count is passed to each new port's
        /// constructor.
        /// </summary>
        private List<RS485SerialPort> Ports { get; } = new List<RS485SerialPort>();

        #region IO
        /// <summary>
        /// Receives the items each port delivers through its InsertData delegate.
        /// </summary>
        private TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();

        /// <summary>
        /// Items routed to the ports by OncanDataInput_GotNewDataEvent.
        /// </summary>
        private TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        /// <summary>
        /// Commands handled by ProcessSFCommand.
        /// </summary>
        private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();
        /// <summary>
        /// Set by OpenHW when configured ports are missing, and reported in a command result when a
        /// reinit fails.
        /// </summary>
        private string lastErrorMessage = string.Empty;
        /// <summary>
        /// Token source for the WaitForSensor thread; ResetPortAfterDownload replaces it on each
        /// call.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        #endregion IO

        public HW_RS485()
        {
            // Status events are hooked first, so every port added later updates the combined state
            // and the bus numbers.
            StatusData.PropertyChanged += StatusData_PropertyChanged;
            StatusData.SerialPorts.CollectionChanged += SerialPorts_CollectionChanged;

            //Init HW if running SmartFrameAppSysDiag: HW-Status disabled
            if (!App.Program.IsHeadless)
            {
                // The status panel is built only when not headless; RS485HWStatus stays null
                // otherwise.
                HWStatus = new RS485HWStatus();
                InitHWStatus();
            }

            // Blacklist changes remove ports whose device serial is listed and resume the others.
            ConnectionManager.Instance.BlackListChanged += BlackListChanged;
        }

        public override void Dispose()
        {
            // Teardown order: stop data delivery, leave ConnectionManager, stop the scan thread,
            // dispose the status panel, then unhook the status events before the base dispose.
            if (dataInput != null)
            {
                dataInput.GotNewDataEvent -= OncanDataInput_GotNewDataEvent;
            }

            ConnectionManager.Instance.deregisterConnection(this);
            SmartFrame.App.Forms.Connection.ConnectionManager.Instance.BlackListChanged -= BlackListChanged;

            if (CheckCOMThread != null)
            {
                if (CheckCOMThread.IsAlive)
                {
                    // Cancels the scan and polls every 10 ms until the thread ends. The scan
                    // checks the token only between steps, so this can wait through a port probe
                    // or the 3-second start delay.
                    ctsCheckCOMThread.Cancel();
                    while (CheckCOMThread.IsAlive)
                    {
                        Thread.Sleep(10);
                    }
                    ctsCheckCOMThread.Dispose();
                    ctsCheckCOMThread = null;
                    CheckCOMThread = null;
                }
            }

            if (HWStatus != null)
            {
                HWStatus.Dispose();
                HWStatus = null;
            }

            if (StatusData != null)
            {
                StatusData.PropertyChanged -= StatusData_PropertyChanged;
                StatusData.SerialPorts.CollectionChanged -= SerialPorts_CollectionChanged;
            }

            base.Dispose();
        }

        public override bool InitModulePrerequisite()
        {
            // When a new command connection from the interpreter was made, the module manager is
            // told to apply connections before the base prerequisite check runs.
            if (checkAddInterpreterConnections())
            {
                App.Manager.ModuleManager.Instance.SetConnections(false);
            }

            return base.InitModulePrerequisite();
        }

        private bool checkAddInterpreterConnections()
        {
            // Finds the loaded module implementing IDataProInterpretation and walks its interface
            // infos in order. It stops at the first output whose data interface at the same index
            // is an SFCommandSource.
            App.Manager.ModuleManager manager = App.Manager.ModuleManager.Instance;

            IOModule interpreter = manager.FindLoadedModule(typeof(IDataProInterpretation)) as IOModule;
            if (interpreter == null)
            {
                return false;
            }

            var interpreterSettings = interpreter.Settings as IOModuleSettings;

            for (int i = 0; i < interpreterSettings.InterfaceInfoList.Count; i++)
            {
                DataInterfaceInfo info = interpreterSettings.InterfaceInfoList[i];

                if (info.Type == DataInterfaceInfo.InterfaceType.Output && interpreter.DataInterfaces[i] is SFCommandSource)
                {
                    // Index 2 is the position at which CreateDataInterfaces adds commandInput. The
                    // method returns true only when no such connection existed and Connect
                    // returned one; an existing or failed connection returns false.
                    if (manager.FindConnection(info.ID, this.settings.InterfaceInfoList[2].ID) == null)
                    {
                        if (manager.Connect(info, this.settings.InterfaceInfoList[2], App.Settings.ModuleConnection.ConnectionType.Data) != null)
                        {
                            return true;
                        }
                    }

                    break;
                }
            }

            return false;
        }

        public override void UpdateHWStatus()
        {
            // Refreshes each port's status under the lock, so the scan thread cannot add ports
            // during the walk.
            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    port.UpdateHWStatus();
                }
            }
        }

        public override void InitHWStatus()
        {
            // Deinitialising first keeps the Settings and Reinit handlers from being subscribed
            // twice when this runs again.
            DeinitHWStatus();

            if (RS485HWStatus != null)
            {
                RS485HWStatus.Init(StatusData);
                RS485HWStatus.SettingsClicked += Settings_Clicked;
                RS485HWStatus.ReinitClicked += Reinit_Click;
            }
        }

        public void DeinitHWStatus()
        {
            if (RS485HWStatus == null)
            {
                return;
            }

            RS485HWStatus.Deinit();
            RS485HWStatus.SettingsClicked -= Settings_Clicked;
            RS485HWStatus.ReinitClicked -= Reinit_Click;
        }

        private void Settings_Clicked(object sender, EventArgs e)
        {
            // After the property dialog returns, updateChannels reopens any port whose baud rate
            // no longer matches its setting.
            App.Manager.ModuleManager.Instance.ShowPropertyGridDialog(this,
                App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == App.Settings.Module.App.SFAppType.Host ? null : settings.Name); //null for Host, name of Module for other apps

            updateChannels();
        }

        private void Reinit_Click(object sender, EventArgs e)
        {
            // The finally block restores the default cursor even when ReInitHW throws.
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                ReInitHW();
            }
            finally
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        public void updateChannels()
        {
            // For each port whose live baud rate differs from settings.getBaudfromPort, the
            // channel is closed, the code pauses 100 ms, and the same channel index is reopened;
            // the port reads its new rate from settings.
            foreach (var port in Ports)
            {
                if (port.PortStatus.Baudrate != settings.getBaudfromPort(port.COMPort))
                {
                    int channelNr = CloseHWChannel(port.COMPort);
                    Thread.Sleep(100);
                    if (channelNr != -1)
                    {
                        OpenHWChannel(port.COMPort, channelNr);
                    }
                }
            }
        }

        public override void ReInitHW()
        {
            // Once the module is registered, the OpenHW that follows reopens the configured ports
            // instead of scanning.
            CloseHW();
            Thread.Sleep(100);
            OpenHW();
        }

        /// <summary>
        /// Closes and drops every port; the module stays registered, so the next OpenHW opens the
        /// active ports again instead of scanning.
        /// </summary>
        public override void CloseHW()
        {
            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    // Each port is closed before it is disposed, and the list is emptied so OpenHW
                    // can rebuild it from index 0.
                    port.Close();
                    port.Dispose();
                }

                Ports.Clear();
            }

            // The headless path clears the status list directly. Otherwise the clear is queued on
            // the WPF dispatcher and happens later, on the UI thread.
            if (App.Program.IsHeadless)
            {
                StatusData.SerialPorts.Clear();
            }
            else
            {
                OnStatusDispatcher(() => StatusData.SerialPorts.Clear());
            }
        }

        public override void OpenHW()
        {
            // Read before the re-registration below. On the very first call this is false and
            // leads to the scan branch; the nested OpenHW started by the scan sees the
            // registration made here and takes the open branch.
            bool RS485Initialized = IsRS485Initialized();

            int numberOfSerialPorts;

            // During application exit nothing is registered or opened.
            if (App.Manager.ModuleManager.Instance.State == App.Manager.ModuleManager.AppState.Exiting)
            {
                return;
            }

            // Deregistering first leaves exactly one registration for this module.
            ConnectionManager.Instance.deregisterConnection(this);
            ConnectionManager.Instance.registerConnection(this);

            // The configurator is looked up again on every open: the first loaded module
            // implementing IViewTMEMConfigurator, or null if there is none.
            settings.configurator = null;
            foreach (SmartFrame.App.Module.SmartFrameModule module in App.Manager.ModuleManager.Instance.Modules)
            {
                if (module is IViewTMEMConfigurator)
                {
                    settings.configurator = module as IViewTMEMConfigurator;
                    break;
                }
            }

            string[] portNames = SerialPort.GetPortNames();
            // Only when ContainsAny reports false is the message set. It names each configured
            // port missing from GetPortNames; for example, active COM3 and COM4 with only COM1
            // present gives "COM3, COM4 not available".
            if (!CollectionHelper.ContainsAny(portNames, settings.ActiveCOMPorts.ToArray()))
            {
                lastErrorMessage = string.Join(", ", settings.ActiveCOMPorts.Where(a => !portNames.Contains(a))) + " not available";
            }

            numberOfSerialPorts = 0;

            if (RS485Initialized)
            {
                if (InitialisationDone || settings.ModuleInParallelUse)
                {
                    // Iterates a copy of ActiveCOMPorts in configured order. Each port gets the
                    // running count as its channel number: 0 for the first, 1 for the next, and so
                    // on.
                    foreach (var COMName in settings?.ActiveCOMPorts.ToList() ?? new List<string>())
                    {
                        RS485SerialPort port = new RS485SerialPort(settings, COMName, numberOfSerialPorts);
                        port.InsertData = InsertDataToOutput;
                        port.Open();

                        // Monitoring starts right away when headless or when the controller is
                        // monitoring; otherwise it waits for StartMonitoring.
                        if (App.Program.IsHeadless || App.Forms.Controller.Controller.Instance.Monitoring)
                        {
                            port.StartMonitoring();
                        }

                        lock (Ports)
                        {
                            Ports.Add(port);
                        }

                        if (App.Program.IsHeadless)
                        {
                            StatusData.SerialPorts.Add(port.PortStatus);
                        }
                        else
                        {
                            OnStatusDispatcher(() => StatusData.SerialPorts.Add(port.PortStatus));
                        }

                        numberOfSerialPorts++;
                    }

                    // Runs after all ports are added, so ConnectionManager and the configurator
                    // see the complete set.
                    UpdateBusNr();
                    UpdateRS485Settings();
                }
                else
                {
                    ErrorManager.Instance.HandleError(Resources.str_Warning_InitialisationFail, App.Manager.SwitchLevel.Warning);
                }
            }
            else
            {
                // The configurator's answer decides whether to scan. When it is false, the active
                // list is cleared, so the scan thread skips probing and the following reinit opens
                // no ports.
                bool useRS485Ports = GetRS485SuspensionStatusFromTMEM();

                if (!useRS485Ports && settings != null)
                {
                    settings.ActiveCOMPorts = new List<string>();
                }

                ctsCheckCOMThread = new CancellationTokenSource();
                // The scan runs on its own thread, so OpenHW returns at once.
                CheckCOMThread = new Thread(() => CheckAllCOMPorts(ctsCheckCOMThread.Token, useRS485Ports));
                CheckCOMThread.Start();
            }
        }

        public void CheckAllCOMPorts(CancellationToken token, bool UseRS485)
        {
            //Check alle COM-Ports: Gültige COM-Porte in Liste aufnehmen
            if (UseRS485)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Fixed 3-second pause before probing; cancellation is checked only before and
                // after it.
                Thread.Sleep(3000);

                string[] portNames = SerialPort.GetPortNames();
                int numberOfSerialPorts = 0;
                foreach (var portName in portNames)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // checkCOMPort runs first for every present port, so configured ports are
                    // probed as well, and any baud rate that answers is written into settings.
                    if (!string.IsNullOrWhiteSpace(checkCOMPort(portName)) || settings.ActiveCOMPorts.Contains(portName))
                    {
                        // These ports are used only until the final ReInitHW, which closes them
                        // and reopens the active list.
                        RS485SerialPort port = new RS485SerialPort(settings, portName, numberOfSerialPorts);
                        port.InsertData = InsertDataToOutput;
                        port.Open();

                        if (App.Program.IsHeadless || App.Forms.Controller.Controller.Instance.Monitoring)
                        {
                            port.StartMonitoring();
                        }

                        lock (Ports)
                        {
                            Ports.Add(port);
                        }

                        if (App.Program.IsHeadless)
                        {
                            StatusData.SerialPorts.Add(port.PortStatus);
                        }
                        else
                        {
                            OnStatusDispatcher(() => StatusData.SerialPorts.Add(port.PortStatus));
                        }

                        // Newly answering ports are appended to the active list, so the reopen in
                        // OpenHW includes them.
                        if (!settings.ActiveCOMPorts.Contains(portName))
                        {
                            settings.ActiveCOMPorts.Add(portName);
                        }

                        numberOfSerialPorts++;
                    }
                }

                //wait a few milliseconds until all serial adapters have connected the SW
                Thread.Sleep(250);

                if (token.IsCancellationRequested)
                {
                    return;
                }

                UpdateBusNr();
                UpdateRS485Settings();
            }

            if (token.IsCancellationRequested)
            {
                return;
            }

            // Set before ReInitHW so the nested OpenHW takes the configured-ports path rather than
            // warning.
            InitialisationDone = true;
            ReInitHW();
        }

        /// <summary>
        /// The WPF status panel binds StatusData, so its port list changes on the WPF dispatcher. In
        /// a method of its own, so that headless runs (Mono) never load WPF.
        /// </summary>
        private static void OnStatusDispatcher(Action action)
        {
            // BeginInvoke queues the action and returns without waiting for it to run.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
        }

        private bool IsRS485Initialized()
        {
            // The module counts as initialised when any registered connection carries the same
            // name as StatusData.Name.
            return ConnectionManager.Instance.Connections.Where(c => c.ConnectionName == ConnectionName).Any();
        }

        private string checkCOMPort(string COMPortName)
        {
            // Probes 115200, then 460800, then 921600. The first non-blank answer wins, that rate
            // is stored for the port, and it is returned as text. For example, a device answering
            // only at 460800 fails the first probe and passes the second, so its entry becomes
            // _460800 and "460800" is returned. An empty string means no rate answered.
            if (!string.IsNullOrWhiteSpace(ProtocolUtils.TestCOMPortForInitialisation(COMPortName, 115200)))
            {
                UpdateComPortSetting(COMPortName, RS485ConnectionSettings.RS485Baudrates._115200);
                return "115200";
            }

            if (!string.IsNullOrWhiteSpace(ProtocolUtils.TestCOMPortForInitialisation(COMPortName, 460800)))
            {
                //COM-Port gültig: 460800 baud
                UpdateComPortSetting(COMPortName, RS485ConnectionSettings.RS485Baudrates._460800);
                return "460800";
            }
            else if (!string.IsNullOrWhiteSpace(ProtocolUtils.TestCOMPortForInitialisation(COMPortName, 921600)))
            {
                //COM-Port gültig: 921600 baud
                UpdateComPortSetting(COMPortName, RS485ConnectionSettings.RS485Baudrates._921600);
                return "921600";
            }

            return string.Empty;
        }

        public void UpdateComPortSetting(int busNr, RS485ConnectionSettings.RS485Baudrates baudrate)
        {
            string COMPortName = null;

            // Maps a bus number to a COM port name by ChannelIndex, and the last match wins.
            // Nothing is stored when no port carries that bus number.
            foreach (var port in Ports)
            {
                if (port.ChannelIndex == busNr)
                {
                    COMPortName = port.COMPort;
                }
            }

            if (!string.IsNullOrWhiteSpace(COMPortName))
            {
                UpdateComPortSetting(COMPortName, baudrate);
            }
        }

        public void UpdateComPortSetting(string COMPortName, RS485ConnectionSettings.RS485Baudrates baudrate)
        {
            bool FoundinList = false;
            // Updates every entry with that name and appends a new entry only when none matched.
            // For example, COM7 with no entry gains one at the given rate.
            for (int i = 0; i < settings.RS485COMPortSingleSettings.Count; i++)
            {
                if (settings.RS485COMPortSingleSettings[i].COMPort == COMPortName)
                {
                    FoundinList = true;
                    if (settings.RS485COMPortSingleSettings[i].BaudRate != baudrate)
                    {
                        settings.RS485COMPortSingleSettings[i].BaudRate = baudrate;
                    }
                }
            }

            if (!FoundinList)
            {
                settings.RS485COMPortSingleSettings.Add(new SmartFrame.App.Settings.Module.HW.RS485Settings.RS485ComPortBaud(COMPortName, baudrate));
            }
        }

        public void OpenHWChannel(string comPort, int portNum)
        {
            // portNum must be a valid index into Ports, since the list indexer throws otherwise.
            // The port is reopened only if the port at that index still has the given name.
            if (Ports[portNum] != null)
            {
                if (Ports[portNum].COMPort == comPort)
                {
                    Ports[portNum].Open();
                }
            }
        }

        public override void StartMonitoring()
        {
            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    port.StartMonitoring();
                }
            }
        }

        public override void StopMonitoring()
        {
            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    port.StopMonitoring();
                }
            }
        }

        public int CloseHWChannel(string comPort)
        {
            int i = 0;
            int channelNum = -1;

            lock (Ports)
            {
                // Finds the list position of the named port, with the last match winning, then
                // closes it and refreshes its status panel. Returns -1 when the name is not in the
                // list.
                foreach (var port in Ports)
                {
                    if (Ports[i].COMPort == comPort)
                    {
                        channelNum = i;
                    }

                    i++;
                }

                if (channelNum != -1)
                {
                    Ports[channelNum].Close();
                    Ports[channelNum].UpdateHWStatus();
                }
            }

            return channelNum;
        }

        public int CloseCOMPort(string comPort)
        {
            int i = 0;
            int channelNum = -1;

            lock (Ports)
            {
                // Same lookup as CloseHWChannel, but without the status refresh; used by the
                // download-watch thread.
                foreach (var port in Ports)
                {
                    if (Ports[i].COMPort == comPort)
                    {
                        channelNum = i;
                    }

                    i++;
                }

                if (channelNum != -1)
                {
                    Ports[channelNum].Close();
                }
            }

            return channelNum;
        }

        public int ReOpenCOMPort(string comPort)
        {
            int i = 0;
            int channelNum = -1;

            lock (Ports)
            {
                // Reopens the named port found by the same position lookup, and returns its index
                // or -1.
                foreach (var port in Ports)
                {
                    if (Ports[i].COMPort == comPort)
                    {
                        channelNum = i;
                    }

                    i++;
                }

                if (channelNum != -1)
                {
                    Ports[channelNum].Open();
                }
            }

            return channelNum;
        }

        private void UpdateBusNr()
        {
            // ConnectionManager recomputes the channel numbers of this connection, then the status
            // panel shows the new bus numbers.
            ConnectionManager.Instance.updateConnectionChannels(this);

            RS485HWStatus?.UpdateBusNr();
        }

        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // This module runs its own threads, so the background worker only logs, at
            // SwitchLevel.Off.
            ErrorManager.Instance.HandleError("This Module shall not start BGW. It uses own thread model.", App.Manager.SwitchLevel.Off);
        }

        public override void CreateDataInterfaces()
        {
            // The order of adding fixes the interface indices: 0 data input, 1 data output, 2
            // command input. checkAddInterpreterConnections relies on index 2.
            string moduleName = this.GetType().Name;

            dataInput.module = moduleName;
            dataInput.MaxBufferSize = 0; //unlimited

            dataInput.GotNewDataEvent += OncanDataInput_GotNewDataEvent;
            this.dataInterfaces.Add(dataInput);

            this.dataInterfaces.Add(canDataOutput);

            commandInput.GotNewDataEvent += CommandInput_GotNewDataEvent;
            this.dataInterfaces.Add(commandInput);
        }

        protected override void CreateMenuItemList()
        {
            // Empty list: this module adds no menu entries.
            tsmiList = new List<ToolStripMenuItem>();
        }

        private void OnbtnSettingsClicked(object sender, EventArgs e)
        {
            App.Manager.ModuleManager.Instance.ShowPropertyGridDialog(this);
        }

        private void OnbtnReinitClicked(object sender, EventArgs e)
        {
            ReInitHW();
        }

        private void SerialPorts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or clear in the status list recomputes the combined state.
            UpdateCombinedState();
        }

        private void BlackListChanged(Dictionary<CommunicationType, List<uint>> sender, EventArgs e)
        {
            // Only the RS485 entry of the blacklist matters; it lists device serial numbers.
            if (sender == null || !sender.ContainsKey(CommunicationType.RS485))
            {
                return;
            }

            UpdatePortList(sender[CommunicationType.RS485]);
        }

        private void StatusData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A State change on StatusData itself raises ConnectionStatesChanged. A State change
            // from another sender recomputes the combined state, which then sets StatusData.State
            // and comes back through the first branch.
            if (e.IsProperty("State"))
            {
                if (sender == StatusData)
                {
                    ConnectionStatesChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    UpdateCombinedState();
                }
            }

            if (e.IsProperty("ChannelIndex"))
            {
                UpdateBusNr();
            }
        }

        private void UpdateCombinedState()
        {
            // ConnectionManager combines the states of all port statuses into the module state.
            StatusData.State = ConnectionManager.CombineStates(StatusData.SerialPorts.Select(a => a.State));
        }

        private void UpdatePortList(List<uint> snList)
        {
            // An empty or null list returns early, so in that case ports are neither resumed nor
            // removed.
            if (snList == null || !snList.Any())
            {
                return;
            }

            bool portremoved = false;
            lock (Ports)
            {
                // Walks a copy so ports can be removed inside the loop. A port whose device serial
                // is listed is removed, closed and disposed; every other port is resumed.
                foreach (var port in Ports.ToArray())
                {
                    if (!snList.Contains(port.DeviceSerial))
                    {
                        port.ResumeConnection();
                    }
                    else
                    {
                        portremoved = true;
                        Ports.Remove(port);
                        port.Close();
                        port.Dispose();
                    }
                }
            }

            // The combined state and bus numbers are recomputed only when something was removed.
            if (portremoved)
            {
                UpdateCombinedState();
                UpdateBusNr();
            }
        }

        private void CommandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Only SFCommand payloads are passed on.
            if (e.SyncType == SyncType.SFCommand && e.NewData is SFCommand command)
            {
                ProcessSFCommand(command);
            }
        }

        private void OncanDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // While suspended, incoming data is dropped.
            if (IsConnectionSuspended)
            {
                return;
            }

            if (!(e.NewData is SFDataItem dataItem))
            {
                return;
            }
            else if (e.NewData is CANFDData)
            {
                return;
            }

            RS485SerialPort targetPort;
            lock (Ports)
            {
                // The port is chosen under the lock, but HandleNewData runs outside it, so sending
                // does not block other users of Ports. Items with no matching channel are dropped.
                targetPort = Ports.FirstOrDefault(a => a.PortStatus.ChannelIndex == dataItem.CAN);
            }

            targetPort?.HandleNewData(dataItem);
        }

        private void ProcessSFCommand(SFCommand sfCommand)
        {
            if (sfCommand == null)
            {
                return;
            }

            // A CANSpec mapping command replaces the mapping in settings and adds no results.
            if (sfCommand.IsCommandSwitch(SFCommandSwitch.SetCANSpecIDMapping) && sfCommand.ValidateParameter(1, typeof(ICANSpecMapping)))
            {
                settings.CANSpecIDMapping = sfCommand.Parameters[1] as ICANSpecMapping;
                return;
            }

            if (!sfCommand.IsCommandSwitch(SFCommandSwitch.HWCANRS232))
            {
                return;
            }

            if (!sfCommand.ValidateParameter(typeof(SFCommandSwitchHWCANRS232)))
            {
                return;
            }

            // Result layout: index 0 is the success flag, which starts false, and any further
            // entries are values or error texts. For example, GetCurrentBaudrate yields [true, 1,
            // ChannelNrOffset, Baudrate].
            sfCommand.Results.Clear();
            sfCommand.Results.Add(false);

            if (settings == null)
            {
                sfCommand.Results.Add("Settings is null");
                return;
            }

            bool reinitHW = false;

            var parameter = (SFCommandSwitchHWCANRS232)sfCommand.Parameters[0];
            switch (parameter)
            {
                case SFCommandSwitchHWCANRS232.GetCurrentBaudrate:
                    sfCommand.Results.Add(1);
                    sfCommand.Results.Add(settings.ChannelNrOffset);
                    sfCommand.Results.Add(settings.Baudrate);

                    sfCommand.Results[0] = true;
                    return;

                case SFCommandSwitchHWCANRS232.SetBaudrate_directly:
                    if (sfCommand.ValidateParameter(1, typeof(int), typeof(RS485ConnectionSettings.RS485Baudrates)))
                    {
                        try
                        {
                            var offset = sfCommand.GetParameter<int>(1);

                            // A command addressed to another channel offset leaves the flag false
                            // and adds the mismatch text; the baud rate is left unchanged.
                            if (settings.ChannelNrOffset != offset)
                            {
                                sfCommand.Results.Add($"HW_CANRS232- SetDirectBaudrate(): ChannelOffset of HW is {settings.ChannelNrOffset} received sfcommand for channel {offset}");
                                return;
                            }

                            settings.Baudrate = sfCommand.GetParameter<RS485ConnectionSettings.RS485Baudrates>(2);
                        }
                        catch (Exception exc)
                        {
                            sfCommand.Results.Add("Error settings parameter.");
                            sfCommand.Results.Add(exc.Message);
                            return;
                        }

                        reinitHW = true;
                    }
                    else
                    {
                        return;
                    }

                    break;

                case SFCommandSwitchHWCANRS232.GetConnectionSettings:
                    sfCommand.Results.Add(settings.ConnectionSettings);
                    sfCommand.Results[0] = true;
                    return;

                case SFCommandSwitchHWCANRS232.SetConnectionSettings:
                    if (sfCommand.ValidateParameter(1, typeof(RS485ConnectionSettings)))
                    {
                        try
                        {
                            settings.ConnectionSettings = sfCommand.GetParameter<RS485ConnectionSettings>(1);
                        }
                        catch (Exception exc)
                        {
                            sfCommand.Results.Add("Error setting parameters");
                            sfCommand.Results.Add(exc.Message);
                            return;
                        }

                        reinitHW = true;
                    }
                    else
                    {
                        return;
                    }

                    break;

                default:
                    sfCommand.Results.Add($"SFCommandSwitchHWCANRS232 {parameter} not supported");
                    return;
            }

            if (reinitHW)
            {
                // After the reinit, success is judged only by the first port's state having
                // INITIALIZED. With no ports the state is 0, which counts as failure.
                ReInitHW();

                lock (Ports)
                {
                    if (!(Ports.FirstOrDefault()?.PortStatus.State ?? 0).HasFlag(ConnectionState.INITIALIZED))
                    {
                        sfCommand.Results.Add("Reinit HW failed");
                        // The failure text joins the module's last error with each port's
                        // LastErrorMessage, one per line.
                        sfCommand.Results.Add(lastErrorMessage + Environment.NewLine + string.Join(Environment.NewLine, Ports.Select(a => a.LastErrorMessage)));
                        return;
                    }

                    sfCommand.Results[0] = true;
                }
            }
        }

        public void SuspendConnection()
        {
            // The flag is set before the ports are suspended, so incoming data is dropped right
            // away.
            IsConnectionSuspended = true;

            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    port.SuspendConnection();
                }
            }
        }

        public void ResumeConnection()
        {
            IsConnectionSuspended = false;

            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    port.ResumeConnection();
                }
            }

            // Resuming ends with a full reinit, so the ports are reopened.
            ReInitHW();
        }

        public void RestartConnection(ConnectionSettings settings)
        {
            // The parameter shadows the settings field; only an RS485ConnectionSettings is stored,
            // but the reinit runs in every case.
            if (settings is RS485ConnectionSettings conSettings)
            {
                this.settings.ConnectionSettings = conSettings;
            }

            ReInitHW();
        }

        public void UpdateConnection(ConnectionSettings conSettings)
        {
            if (!(conSettings is RS485ConnectionSettings RS485Settings))
            {
                return;
            }

            // Runs first and changes the per-port rates in settings even when no restart follows.
            bool baudchanged = UpdateComBaudrates(RS485Settings);

            // SequenceEqual is order-sensitive, so [COM3, COM4] against [COM4, COM3] also
            // restarts. A change to the global rate or to any per-port rate restarts as well.
            if (!RS485Settings.COMPorts.SequenceEqual(settings.ActiveCOMPorts) || RS485Settings.RS485Baudrate != settings.Baudrate || baudchanged)
            {
                RestartConnection(conSettings);
            }
            else
            {
                // Without a restart, offset, duplex mode and mapping are applied in place, and
                // each port's DeviceSerial is reset to 0 without reopening.
                settings.ChannelNrOffset = RS485Settings.BusOffset;
                settings.DuplexMode = RS485Settings.DuplexMode;
                settings.DeviceMapping = RS485Settings.Mapping;

                lock (Ports)
                {
                    Ports.ForEach(a => a.PortStatus.DeviceSerial = 0);
                }
            }
        }

        public SmartFrame.App.Forms.Connection.ConnectionSettings GetConnectionSettings()
        {
            return settings.ConnectionSettings;
        }

        public bool UpdateComBaudrates(RS485ConnectionSettings conSettings)
        {
            // A null argument or null rate list changes nothing and returns false.
            if (conSettings?.RS485ComPortRates == null)
            {
                return false;
            }

            var changed = false;
            bool foundinList = false;

            // Brings the per-port list in line with conSettings: matching ports get the new rate,
            // missing ones are added and extras are removed. For example, settings {COM3:115200,
            // COM5:460800} against incoming {COM3:921600, COM4:115200} updates COM3, adds COM4,
            // removes COM5 and returns true.
            foreach (var comRate in conSettings.RS485ComPortRates)
            {
                foundinList = false;

                int i = 0;

                for (i = 0; i < settings.RS485COMPortSingleSettings.Count; i++)
                {
                    if (settings.RS485COMPortSingleSettings[i].COMPort == comRate.COMPort)
                    {
                        foundinList = true;
                        if (settings.RS485COMPortSingleSettings[i].BaudRate != comRate.BaudRate)
                        {
                            settings.RS485COMPortSingleSettings[i].BaudRate = comRate.BaudRate;
                            changed = true;
                        }
                    }
                }

                if (!foundinList)
                {
                    settings.RS485COMPortSingleSettings.Add(new SmartFrame.App.Settings.Module.HW.RS485Settings.RS485ComPortBaud(comRate.COMPort, comRate.BaudRate));
                    changed = true;
                }
            }

            //delete entries from rs485SettingsList, that are no longer in conSetings.RS485ComPortRates
            var ToBeremoved = new List<SmartFrame.App.Settings.Module.HW.RS485Settings.RS485ComPortBaud>();

            foreach (var rs485setting in settings.RS485COMPortSingleSettings)
            {
                if (!conSettings.RS485ComPortRates.Any(a => a.COMPort == rs485setting.COMPort))
                {
                    ToBeremoved.Add(rs485setting);
                    changed = true;
                }
            }

            // Removal happens after the walk because the list cannot change inside a foreach over
            // it.
            foreach (var rs485setting in ToBeremoved)
            {
                settings.RS485COMPortSingleSettings.Remove(rs485setting);
            }

            return changed;
        }

        /// <summary>
        /// sets the RS485 configuration settings from the HW module
        /// </summary>
        private void UpdateRS485Settings()
        {
            // Skipped during exit. The module's ToString is passed as its identifier.
            if (App.Manager.ModuleManager.Instance.State != App.Manager.ModuleManager.AppState.Exiting)
            {
                settings?.configurator?.UpdateFromHWModule(this.ToString());
            }
        }

        private bool GetRS485SuspensionStatusFromTMEM()
        {
            // With no settings or no configurator, or during exit, this returns true, so OpenHW
            // scans the ports.
            if (App.Manager.ModuleManager.Instance.State == App.Manager.ModuleManager.AppState.Exiting || settings == null || settings.configurator == null)
            {
                return true;
            }

            if (App.Manager.ModuleManager.Instance.State == App.Manager.ModuleManager.AppState.Exiting)
            {
                return true; //open COM Ports
            }

            // Otherwise the configurator decides by this module's ToString; OpenHW treats the
            // result as whether to use the ports.
            return settings.configurator.GetHWSuspensionStatus(this.ToString());
        }

        public void PrepareForDownload(int busNr, int baudrate)
        {
            // Stores the download baud rate for the port on busNr, then reinits so that port
            // reopens at that rate.
            DownloadCanceled = false;
            DownloadBusNr = busNr;

            var downloadBaudrate = (RS485ConnectionSettings.RS485Baudrates)baudrate;
            UpdateComPortSetting(DownloadBusNr, downloadBaudrate);

            ReInitHW();
        }

        public void ResetPortAfterDownload(int busNr)
        {
            DownloadBusNr = busNr;

            // Each call gets a fresh token source, and the thread receives the token as its start
            // argument.
            cts = new CancellationTokenSource();
            WaitForSensor = new Thread(new ParameterizedThreadStart(LookForSensorAfterDownload));
            WaitForSensor.Start(cts.Token);
        }

        public void LookForSensorAfterDownload(object obj)
        {
            var token = (CancellationToken)obj;
            string comPort = null;

            // Finds the COM port on the download bus, with the last match winning. With no match
            // the thread ends at once.
            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    if (port.ChannelIndex == DownloadBusNr)
                    {
                        comPort = port.COMPort;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(comPort))
            {
                CloseCOMPort(comPort); //close port, so that other threads (Protocol) don't access the port

                // Probes the closed port about once a second until it answers at a supported rate,
                // which also stores that rate, or the token is cancelled.
                while (!DownloadCanceled && !token.IsCancellationRequested)
                {
                    if (!string.IsNullOrWhiteSpace(checkCOMPort(comPort)))
                    {
                        DownloadCanceled = true;
                    }

                    Thread.Sleep(1000);
                }

                // The port is reopened only after a probe answered. On cancellation it stays
                // closed until EndRS485Thread's reinit.
                if (DownloadCanceled)
                {
                    ReOpenCOMPort(comPort);
                }
            }
        }

        public void EndRS485Thread()
        {
            if (WaitForSensor != null)
            {
                // Only a live watch thread is stopped: cancel, wait a fixed 1.5 s, dispose the
                // token source, reset the bus number and reinit all ports.
                if (WaitForSensor.IsAlive)
                {
                    cts.Cancel();
                    Thread.Sleep(1500);
                    cts.Dispose();
                    DownloadBusNr = 0;
                    ReInitHW();
                }
            }
        }

        ///After TMEM Download, returns the baudrate of a specific Sensor
        public int GetRS485BaudrateFromBus(int busNr)
        {
            // Returns the live baud rate of the first port on that bus as an integer, or -1 when
            // no port has that channel index.
            lock (Ports)
            {
                foreach (var port in Ports)
                {
                    if (port.ChannelIndex == busNr)
                    {
                        return (int)port.PortStatus.Baudrate;
                    }
                }
            }

            return -1;
        }

        #region IConnection

        /// <summary>
        /// Gets the connection states.
        /// </summary>
        /// <value>
        /// The connection states.
        /// </value>
        public List<ConnectionState> ConnectionStates => StatusData.SerialPorts.Select(a => a.State).ToList();

        /// <summary>
        /// Gets the name of the connection.
        /// </summary>
        /// <value>
        /// The name of the connection.
        /// </value>
        public string ConnectionName => StatusData.Name;

        /// <summary>
        /// Gets number of channels/busses in device
        /// </summary>
        /// <value>
        /// Number of device channels
        /// </value>
        public int NumberOfChannels => 1;

        /// <summary>
        /// Get/Set the offset for the channel/bus in connection manager
        /// </summary>
        /// <value>
        /// The offset
        /// </value>
        public int ChannelIndex { get { return 0; } set { } }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connection suspended.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connection suspended; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnectionSuspended { get => StatusData.IsSuspended; set => StatusData.IsSuspended = value; }

        /// <summary>
        /// Occurs when ConnectionStates Value is Changed
        /// </summary>
        public event EventHandler ConnectionStatesChanged;

        #endregion IConnection

        #region Output

        /// <summary>
        /// This Method calls the Datasource to insert Data
        /// </summary>
        /// <param name="data">The data item.</param>
        private void InsertDataToOutput(SFDataItem data)
        {
            // Every port's InsertData delegate points here, so all port output goes through the
            // one data source.
            canDataOutput?.InsertData(data);
        }

        #endregion Output
    }
}
