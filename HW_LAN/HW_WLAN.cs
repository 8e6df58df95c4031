/*
 * Runs a TCP server that accepts CAN clients over (W)LAN and bridges their CAN frames to and from
 * the module pipeline. OpenHW binds the server socket and starts acceptClientWorker, which creates
 * or reuses one SingleLANInterface per client IP and keeps lanInterfaceList ordered by the last
 * address byte. backgroundWorker1_DoWork drains each client's received frames, stamps a bus number
 * chosen by CANChannelNumbering and inserts them into canDataOutput. canDataInput_GotNewDataEvent
 * routes frames from the previous module back to the matching client. Two locks guard the shared
 * interface list, and CloseHW must finish before OpenHW runs again, which ReInitHW does in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using SmartFrame.Basic;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Manager;
using System.Threading;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Settings.Module.HW;

namespace SmartFrame.Modules.HW.LAN
{
    /// <summary>
    /// The LAN interface is simply a reverse client. Data Ying and Yang is sent over and evaluated by a central control software.
    /// </summary>
    public class HW_LAN : HWModule, IConnection
    {
        #region uninteresting attributes and constructors

        /// <summary>
        /// Compared only against ConnectionStates[0] in notifyConnectionStateChange, so
        /// ConnectionStatesChanged fires only when that first entry differs from the value seen on
        /// the previous call.
        /// </summary>
        private ConnectionState lastConnectionState;    // remember last connection state and only update connection manager
                                                        // icon if this has changed...

        /// <summary>
        /// Associated LAN settings
        /// </summary>
        private LANSettings settings;

        /// <summary>
        /// The constructor seeds this list with one NONE entry, acceptClientWorker appends one
        /// entry per newly seen client IP, the poll loop overwrites entry c with client c's
        /// IConnectionState, and CloseHW empties it.
        /// </summary>
        public List<ConnectionState> ConnectionStates { get; private set; }         // list that contains the connection states of this device
                                                                                    // this string contains the name for the connection that should
                                                                                    // be visible e.g. in the connection dialog etc.
        public string ConnectionName { get; private set; }

        /// <summary>
        /// This variable contains the number of channels on that connection. This might for
        /// example depend on a channel selection that the user has made using the properties dialog
        /// of this device.
        /// If this variable is greater than 0, the channel selelct box will show up and allow to switchg
        /// between the channels. Otherwise the channel combo box will be disabled.
        /// </summary>
        public int NumberOfChannels { get; private set; }

        /// <summary>
        /// current channel index - which channel is currently selected by the connction manager.
        /// If this value is negative, no channel is currently selected e.g. because NumberOfChannels is 0.
        /// </summary>
        public int ChannelIndex { get; set; }

        /// <summary>
        /// Header-line controls built by InitHWStatus in hwStatus.HWStatusLines[0]; UpdateHWStatus
        /// recolours this icon and sets its tooltip when the init status changes.
        /// </summary>
        private HWStatusLabel deviceStatusIcon;
        private HWStatusLabel deviceName;
        /// <summary>
        /// These are assigned HWStatusButton instances in InitHWStatus and are wired to
        /// reInitButton_Click and propsButton_Click.
        /// </summary>
        private Button reInitButton;
        private Button propsButton;

        /// <summary>
        /// OpenHW sets 1 when the server socket was bound and -2 when it was not; UpdateHWStatus
        /// compares it with lastInitStatus so the header icon changes only on a transition, and the
        /// starting value 0 shows nothing.
        /// </summary>
        private int currentInitStatus = 0;
        private int lastInitStatus = 0;


        /// <summary>
        /// this event is triggered when a new session connects or an existing one disconnects or changes its state.
        /// in both cases, the style of the connection button in the main form needs to be refreshed.
        /// </summary>
        public event EventHandler ConnectionStatesChanged;

        /// <summary>
        /// Determine if the connection state has changed and update the connection manager, if
        /// required.
        /// </summary>
        protected void notifyConnectionStateChange(EventArgs e)
        {
            // No entries means there is nothing to compare, so no event is raised.
            if (ConnectionStates == null) return;
            if (ConnectionStates.Count == 0) return;

            // Only the first connection state is watched; changes in later entries do not raise
            // the event here.
            if (lastConnectionState.Equals(ConnectionStates[0]))
            {
                return;
            }
            lastConnectionState = ConnectionStates[0];

            if (ConnectionStatesChanged != null)
            {
                // Handlers such as the connection manager refresh the connection button style on
                // this event.
                ConnectionStatesChanged(this, e);
            }
        }

        /// <summary>
        /// Dispose class
        /// </summary>
        public override void Dispose()
        {
            // Handlers are detached first so the settings object and the data sink no longer call
            // into this module while it is being torn down.
            if (settings != null)
            {
                settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
            }

            if (dataInput != null)
            {
                dataInput.GotNewDataEvent -= new NewDataEventHandler(canDataInput_GotNewDataEvent);
            }

            if (acceptClientWorker != null)
            {
                if (acceptClientWorker.IsBusy)
                {
                    acceptClientWorker.CancelAsync();
                    // Bounded wait: waitCtr starts at 1000 and drops by 50 per pass, so at most 20
                    // passes of about 50 ms (roughly one second) are spent before the worker is
                    // disposed even if it is still busy.
                    for (int waitCtr = 1000; waitCtr > 0 && acceptClientWorker.IsBusy == true; waitCtr -= 50)
                    {
                        // Pumping messages keeps the UI thread responsive while it waits for the
                        // worker to notice cancellation.
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                }

                acceptClientWorker.DoWork -= new System.ComponentModel.DoWorkEventHandler(acceptClientWorker_DoWork);
                acceptClientWorker.Dispose();
            }

            // Each client interface is disposed, then the list is set to null, so after Dispose
            // this module cannot be reopened or have its status updated.
            if (lanInterfaceList != null)
            {
                foreach (SingleLANInterface lanInterface in lanInterfaceList)
                {
                    lanInterface.Dispose();
                }
                lanInterfaceList.Clear();
                lanInterfaceList = null;
            }



            // The base class is disposed last, after this module's own workers and sockets are
            // stopped.
            base.Dispose();
        }

        #endregion uninteresting attributes and constructors

        /// <summary>
        /// Sink for frames from the previous module; each arrival is routed to the clients by
        /// canDataInput_GotNewDataEvent.
        /// </summary>
        TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();               //CAN messages will be passed to us from the previous module
        /// <summary>
        /// Source that receives the frames read from the clients in backgroundWorker1_DoWork and
        /// passes them to the next module.
        /// </summary>
        TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();       //We will pass CAN messager to the next module

        /// <summary>
        /// Create the CAN data input and the CAN data output.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            // Interfaces are added as output then input, the same order
            // LANSettings.SetInterfaceInfoList declares them; both buffers are capped at 10000
            // items.
            dataInterfaces.Add(canDataOutput);
            canDataOutput.MaxBufferSize = 10000;

            dataInterfaces.Add(dataInput);
            dataInput.MaxBufferSize = 10000;
            // Without this subscription frames from the previous module would never reach the LAN
            // clients.
            dataInput.GotNewDataEvent += new NewDataEventHandler(canDataInput_GotNewDataEvent);
        }

        /// <summary>
        /// Listening sockets; only SetupServerSocket adds one, the accept worker polls each, and
        /// CloseHW closes and clears them all.
        /// </summary>
        List<Socket> serverSocketList = new List<Socket>();

        /// <summary>
        /// No menu items
        /// </summary>
        protected override void CreateMenuItemList()
        {
            // An empty list gives this module no context menu entries.
            tsmiList = new List<ToolStripMenuItem>();
        }

        /// <summary>
        /// The send path (canDataInput_GotNewDataEvent) takes only the send lock and the poll loop
        /// takes only the receive lock; the accept worker and CloseHW take both, receive first then
        /// send, so changes to lanInterfaceList exclude both paths and the fixed order keeps them
        /// from deadlocking.
        /// </summary>
        private object interfaceListSendLock = new object();
        private object interfaceListRecvLock = new object();
        /// <summary>
        /// Kept in ascending order of the last IPv4 address byte; a client's position here is its
        /// channel position under Numbering and its index for ConnectionStates.
        /// </summary>
        private List<SingleLANInterface> lanInterfaceList = new List<SingleLANInterface>();    //list of available LAN interfaces
        private BackgroundWorker acceptClientWorker = new BackgroundWorker();           //!< worker thread for accepting connections.

        /// <summary>
        /// Constructor. Creates and initializes the worker thread.
        /// </summary>
        public HW_LAN()
        {
            // Cancellation support is needed because Dispose and CloseHW stop the accept loop
            // through CancelAsync, which the loop checks on each pass.
            acceptClientWorker.WorkerSupportsCancellation = true;
            acceptClientWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(acceptClientWorker_DoWork);

            // Until a client connects there is one NONE state and zero channels, so the channel
            // selection stays disabled.
            ConnectionName = "LAN";
            ConnectionStates = new List<ConnectionState>();
            ConnectionStates.Add(ConnectionState.NONE);
            NumberOfChannels = 0;
        }

        #region property setters/getters

        /// <summary>
        /// Settings property
        /// </summary>
        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // The handler is moved from the old settings object to the new one, so only the
                // current settings can trigger settings_PropertyChanged; a non-null value that is
                // not a LANSettings throws InvalidCastException at the cast.
                if (settings != null)
                {
                    settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
                }

                settings = (LANSettings)value;

                if (settings != null)
                {
                    settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Called when a setting is changed. Applies the setting.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Either numbering setting changes both the bus list and the per-line channel labels,
            // so both are rebuilt.
            if (e.PropertyName == "ChannelNrOffset" || e.PropertyName == "CANChannelNumbering")
            {
                UpdateCANBusNumbers();
            }
            else if (e.PropertyName == "DownloadTiming")
            {
                for (int c = 0; c < lanInterfaceList.Count; c++)
                {
                    SingleLANInterface tmpLanInterface = lanInterfaceList[c];
                    tmpLanInterface.WaitEveryXMessages = settings.WaitEveryXMessages;
                    tmpLanInterface.WaitingPeriod = settings.WaitingPeriod;
                }
            }
        }


        /// <summary>
        /// Update CAN bus numbers as advertised by the HWStatus and tell the
        /// connection manager about the changed channels.
        /// </summary>
        private void UpdateCANBusNumbers()
        {
            // The bus list is rebuilt from scratch on each call, so it always reflects the current
            // interface order and numbering mode.
            hwStatus.ClearCANBusList();

            for (int c = 0; c < lanInterfaceList.Count; c++)
            {
                if (settings.CANChannelNumbering == LANSettings.CANChannelNumberings.Numbering)
                {
                    // Numbering example: with ChannelNrOffset 2 and three clients, list positions
                    // 0, 1 and 2 show CH3, CH4 and CH5 and register buses 3, 4 and 5.
                    lanInterfaceList[c].HWStatusLANModuleLine.lanModuleCANNr.TextThreadSafe = " CH" + ((c + 1) + settings.ChannelNrOffset).ToString();
                    hwStatus.AddCANBus((uint)(c + 1 + settings.ChannelNrOffset), "(W)LAN " + lanInterfaceList[c].IPAddressString);
                }
                else if (settings.CANChannelNumbering == LANSettings.CANChannelNumberings.UseIP)
                {
                    string lastIPPart = lanInterfaceList[c].IPAddressString.Substring(lanInterfaceList[c].IPAddressString.LastIndexOf('.') + 1);
                    lanInterfaceList[c].HWStatusLANModuleLine.lanModuleCANNr.TextThreadSafe = " CH" + lastIPPart;
                    hwStatus.AddCANBus(uint.Parse(lastIPPart), "(W)LAN " + lanInterfaceList[c].IPAddressString);
                }
                else if (settings.CANChannelNumbering == LANSettings.CANChannelNumberings.AllOnOne)
                {
                    // AllOnOne: every client shows the same channel, offset + 1; with offset 0 all
                    // lines show CH1.
                    lanInterfaceList[c].HWStatusLANModuleLine.lanModuleCANNr.TextThreadSafe = " CH" + (1 + settings.ChannelNrOffset).ToString();

                    // Only the first client registers the shared bus; each later client's IP is
                    // appended to the first extended string, giving text like "(W)LAN a + b".
                    if (!hwStatus.CANBusNumberList.Contains(1u + settings.ChannelNrOffset))
                    {
                        hwStatus.AddCANBus(1u + settings.ChannelNrOffset, "(W)LAN " + lanInterfaceList[c].IPAddressString);
                    }
                    else
                    {
                        // Index 0 is that shared bus, because the list was cleared at the start of
                        // this method and AllOnOne registers at most one bus.
                        if (hwStatus.CANBusExtendedStringList.Count > 0)
                        {
                            hwStatus.CANBusExtendedStringList[0] += " + " + lanInterfaceList[c].IPAddressString;
                        }
                    }
                }
            }

            // default: channel index follows the channel nr offset
            ChannelIndex = settings.ChannelNrOffset + 1;

            // The connection manager re-reads NumberOfChannels and ChannelIndex from this module
            // after the numbering changes.
            ConnectionManager.Instance.updateConnectionChannels(this);

            // The flag lets the status display pick up the rebuilt bus list.
            hwStatus.CANBusNumbersChanged = true;
        }

        /// <summary>
        /// Init the HW status monitors.
        /// </summary>
        public override void InitHWStatus()
        {
            // Only the header line (index 0) is built here; UpdateHWStatus appends one line per
            // client at indexes 1 and up, so this must run before UpdateHWStatus.
            hwStatus.HWStatusLines.Clear();
            hwStatus.HWStatusLines.Add(new List<Control>());
            deviceStatusIcon = new HWStatusLabel(Color.Orange);
            hwStatus.HWStatusLines[0].Add(deviceStatusIcon);

            deviceName = new HWStatusLabel(92, " " + SmartFrame.Modules.HW.LAN.Properties.Resources.string_HWLAN);
            deviceName.Bold = true;
            hwStatus.HWStatusLines[0].Add(deviceName);

            // The settings button opens the property grid for this module; the reinit button runs
            // CloseHW and then OpenHW.
            propsButton = new HWStatusButton(42, SmartFrame.App.Properties.Resources.disp_Settings, new System.EventHandler(propsButton_Click));
            hwStatus.HWStatusLines[0].Add(propsButton);

            reInitButton = new HWStatusButton(35, SmartFrame.App.Properties.Resources.disp_Reinit, new System.EventHandler(reInitButton_Click));
            hwStatus.HWStatusLines[0].Add(reInitButton);
        }

        /// <summary>
        /// Clicked props button - show props dialog.
        /// </summary>
        private void propsButton_Click(object sender, EventArgs e)
        {
            ModuleManager.Instance.ShowPropertyGridDialog(this, SmartFrame.Modules.HW.LAN.Properties.Resources.string_HWLAN);
        }

        /// <summary>
        /// Clicked reinit - reinit.
        /// </summary>
        private void reInitButton_Click(object sender, EventArgs e)
        {
            ReInitHW();
        }


        /// <summary>
        /// Update the HW status.
        /// </summary>
        public override void UpdateHWStatus()
        {
            int sourceIndex;

            // Status lines are resynced when the number of client lines (all lines minus the
            // header) differs from the number of interfaces; for example, 2 clients but 1 client
            // line removes every line after the header, re-adds both, renumbers and requests a
            // monitor refresh. RemoveRange needs at least the header line to exist.
            if (lanInterfaceList.Count != hwStatus.HWStatusLines.Count - 1)
            {
                hwStatus.HWStatusLines.RemoveRange(1, hwStatus.HWStatusLines.Count - 1);

                for (int c = 0; c < lanInterfaceList.Count; c++)
                {
                    hwStatus.HWStatusLines.Add(lanInterfaceList[c].HWStatusLANModuleLine.Controls);
                }

                UpdateCANBusNumbers();

                hwStatus.RefreshHWMonitor = true;
            }

            // sourceIndex advances together with c, so both name the same interface in this loop.
            sourceIndex = 0;
            for (int c = 0; c < lanInterfaceList.Count; c++, sourceIndex++)
            {
                SingleLANInterface lanInterface = lanInterfaceList[c];

                // Channel labels are written again on every update using the same rules as
                // UpdateCANBusNumbers, without rebuilding the bus list.
                switch (settings.CANChannelNumbering)
                {
                    case LANSettings.CANChannelNumberings.Numbering:
                        lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleCANNr.TextThreadSafe = " CH" + ((sourceIndex + 1) + settings.ChannelNrOffset).ToString();
                        break;
                    case LANSettings.CANChannelNumberings.UseIP:
                        string lastIPPart = lanInterfaceList[c].IPAddressString.Substring(lanInterfaceList[c].IPAddressString.LastIndexOf('.') + 1);
                        lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleCANNr.TextThreadSafe = " CH" + lastIPPart;
                        break;
                    case LANSettings.CANChannelNumberings.AllOnOne:
                        lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleCANNr.TextThreadSafe = " CH" + (1 + settings.ChannelNrOffset).ToString();
                        break;

                }
                lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleStatusText.TextThreadSafe = lanInterface.IPAddressString;

                // Lost and not-connected clients both show red, connected clients yellow-green,
                // and NoData orange; any other state leaves the icon colour as it was.
                switch (lanInterface.ConnectionState)
                {
                    case LANConnectionStates.NotConnected:
                        lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleStatusIcon.BackColorThreadSafe = Color.Red;
                        break;
                    case LANConnectionStates.ConnectionLost:
                        lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleStatusIcon.BackColorThreadSafe = Color.Red;
                        break;
                    case LANConnectionStates.Connected:
                        lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleStatusIcon.BackColorThreadSafe = Color.YellowGreen;
                        break;
                    case LANConnectionStates.NoData:
                        lanInterfaceList[sourceIndex].HWStatusLANModuleLine.lanModuleStatusIcon.BackColorThreadSafe = Color.Orange;
                        break;
                }
            }


            // The header changes only on a transition; 1 shows waiting-for-clients, -2 shows
            // reinit-failed, and any other value leaves the icon untouched.
            if (this.currentInitStatus != this.lastInitStatus)
            {
                if ((this.currentInitStatus == 1))
                {
                    this.deviceStatusIcon.BackColorThreadSafe = Color.YellowGreen;
                    this.deviceStatusIcon.ToolTipTextThreadSafe = SmartFrame.Modules.HW.LAN.Properties.Resources.string_WaitingForClients;
                    this.deviceName.ToolTipTextThreadSafe = SmartFrame.Modules.HW.LAN.Properties.Resources.string_WaitingForClients;
                }
                else if ((this.currentInitStatus == -2))
                {
                    this.deviceStatusIcon.BackColorThreadSafe = Color.Red;
                    this.deviceStatusIcon.ToolTipTextThreadSafe = SmartFrame.Modules.HW.LAN.Properties.Resources.string_ReinitFailed;
                    this.deviceName.ToolTipTextThreadSafe = SmartFrame.Modules.HW.LAN.Properties.Resources.string_ReinitFailed;
                }
            }
            // Recording the value here means the next call repaints only if OpenHW has changed the
            // status since.
            this.lastInitStatus = this.currentInitStatus;
        }

        #endregion property setters/getters

        #region message handling

        /// <summary>
        /// Reinit can cancel all threads, re-initialize the hardware and restart the threads.
        /// </summary>
        public override void ReInitHW()
        {
            // CloseHW waits until the accept worker has stopped, which OpenHW needs because
            // starting a BackgroundWorker that is still busy throws InvalidOperationException.
            CloseHW();
            OpenHW();
        }

        /// <summary>
        /// Only ClientID is used, as a scratch target index inside canDataInput_GotNewDataEvent,
        /// and it is only touched under interfaceListSendLock.
        /// </summary>
        SmartFrame.App.Module.IO.LANCANMessage sendMessage = new SmartFrame.App.Module.IO.LANCANMessage();

        /// <summary>
        /// Called when we receive CAN data. Send it to the client.
        /// </summary>
        private void canDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Non-CAN items are ignored, and everything is dropped while the connection is
            // suspended.
            if (e.NewData is CANData && IsConnectionSuspended == false)
            {
                CANData newCANData = e.NewData as CANData;

                // Holding the send lock keeps the accept worker and CloseHW from changing the list
                // while an index is chosen and used.
                lock (interfaceListSendLock)
                {
                    if (this.settings.CANChannelNumbering == LANSettings.CANChannelNumberings.Numbering)
                    {
                        // Numbering reverses the receive mapping: CAN 3 with ChannelNrOffset 1
                        // gives ClientID 1, the second interface in the list; buses below offset +
                        // 1 give a negative ID and are dropped by the bounds check.
                        sendMessage.ClientID = newCANData.CAN - 1 - this.settings.ChannelNrOffset;

                        if (sendMessage.ClientID >= 0 && lanInterfaceList.Count > sendMessage.ClientID)
                        {
                            lanInterfaceList[sendMessage.ClientID].SendCANData(newCANData);
                        }
                    }
                    else if (this.settings.CANChannelNumbering == LANSettings.CANChannelNumberings.UseIP)
                    {
                        // UseIP searches for a client whose last address byte equals the bus
                        // number; if several match, the last one wins, and if none match the ID
                        // stays -1 and the frame is dropped.
                        sendMessage.ClientID = -1;
                        for (int c = 0; c < lanInterfaceList.Count; c++)
                        {
                            if (newCANData.CAN == int.Parse(lanInterfaceList[c].IPAddressString.Substring(lanInterfaceList[c].IPAddressString.LastIndexOf('.') + 1)))
                            {
                                sendMessage.ClientID = c;
                            }
                        }

                        if (sendMessage.ClientID >= 0 && lanInterfaceList.Count > sendMessage.ClientID)
                        {
                            lanInterfaceList[sendMessage.ClientID].SendCANData(newCANData);
                        }
                    }
                    else if (this.settings.CANChannelNumbering == LANSettings.CANChannelNumberings.AllOnOne)
                    {
                        // AllOnOne only forwards frames on bus offset + 1 and sends each one to
                        // every connected client; frames on other buses are dropped.
                        if (newCANData.CAN - 1 == this.settings.ChannelNrOffset)
                        {
                            for (int c = 0; c < lanInterfaceList.Count; c++)
                            {
                                lanInterfaceList[c].SendCANData(newCANData);
                            }
                        }
                    }
                }
            }
        }
        #endregion message handling

        #region open/close/start/stop/send
        /// <summary>
        /// Open the HW, setup and open the server socket. Start the accept client worker thread.
        /// </summary>
        public override void OpenHW()
        {
            // Status 1 or -2 drives the header icon in UpdateHWStatus.
            if (this.SetupServerSocket(settings.Port) == true)
            {
                currentInitStatus = 1;
            }
            else
            {
                currentInitStatus = -2;
            }
            // The accept worker starts even if binding failed; with no server socket it just
            // sleeps one second per pass.
            acceptClientWorker.RunWorkerAsync();

            // If monitoring is already running, the poll loop is started now so frames from
            // clients flow immediately.
            if (Controller.Instance.Monitoring == true)
            {
                RunBGW();
            }

            // default: channel index follows the channel nr offset
            ChannelIndex = settings.ChannelNrOffset + 1;

            // successfully opened so register at connection manager
            ConnectionManager.Instance.registerConnection (this);
        }

        /// <summary>
        /// Creates a non-blocking IPv4 TCP listener on all local addresses with a backlog of 5; any
        /// exception, such as the port already being in use, is reported and yields false without
        /// adding a socket.
        /// </summary>
        private bool SetupServerSocket(int port)
        {
            try
            {
                Socket newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                newSocket.ReceiveTimeout = 100;
                newSocket.SendTimeout = 100;
                newSocket.Blocking = false;
                newSocket.Bind(new IPEndPoint(IPAddress.Any, port));
                newSocket.Listen(5);

                serverSocketList.Add(newSocket);
            }
            catch (Exception exp)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(exp, SwitchLevel.Error, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This thread accepts clients. It uses the server socket and while waiting, it stops at 200 ms periodically to
        /// allow for the worker thread to be shut down gracefully. Upon connecting clients, it creates a new single LAN interface.
        /// </summary>
        private void acceptClientWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cancellation is checked once per pass; each pass waits up to 200 ms per listening
            // socket, or one second when there is none, which bounds how long CancelAsync takes to
            // be noticed.
            while (!acceptClientWorker.CancellationPending)
            {
                Socket newClient = null;
                try
                {
                    if (serverSocketList.Count == 0)
                    {
                        Thread.Sleep(1000);
                    }

                    foreach (Socket serverSocket in serverSocketList)
                    {
                        // Poll takes microseconds: 200000 is 200 ms. A readable listening socket
                        // has a pending connection, so Accept does not block.
                        if (serverSocket.Poll(200000, SelectMode.SelectRead) == true)
                        {
                            newClient = serverSocket.Accept();
                            if (newClient != null)
                            {
                                if (newClient.RemoteEndPoint is IPEndPoint)
                                {
                                    IPAddress ipAddress = (newClient.RemoteEndPoint as IPEndPoint).Address;
                                    int newClientIndex = 0;

                                    // Both locks are taken in the same receive-then-send order as
                                    // CloseHW, so neither the poll loop nor the send path sees the
                                    // list mid-change.
                                    lock (interfaceListRecvLock)
                                    {
                                        lock (interfaceListSendLock)
                                        {
                                            SingleLANInterface addedLanInterface = null;
                                            bool alreadyKnown = false;

                                            // One pass both looks up the IP and finds the
                                            // insertion point: newClientIndex ends one past the
                                            // last interface with a smaller last byte. With
                                            // existing bytes 5 and 20, a new .12 gets index 1
                                            // (between them) and a new .30 gets index 2, which
                                            // equals Count and is appended.
                                            for (int c = 0; c < lanInterfaceList.Count; c++)
                                            {
                                                SingleLANInterface tmpLanInterface = lanInterfaceList[c];

                                                // A client reconnecting from a known IP reuses its
                                                // interface, so it keeps its list position and
                                                // channel; only its socket and state are replaced
                                                // below.
                                                if (ipAddress.ToString() == tmpLanInterface.IPAddressString)
                                                {
                                                    addedLanInterface = tmpLanInterface;
                                                    alreadyKnown = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    // Only the fourth address byte is compared, which
                                                    // holds for the IPv4 addresses this InterNetwork
                                                    // listener accepts.
                                                    if (ipAddress.GetAddressBytes()[3] > tmpLanInterface.IPAddress.GetAddressBytes()[3])
                                                    {
                                                        newClientIndex = c + 1;
                                                    }
                                                }
                                            }

                                            if (alreadyKnown == false)
                                            {
                                                addedLanInterface = new SingleLANInterface();
                                                // New interfaces take the current download timing;
                                                // later changes reach them through
                                                // settings_PropertyChanged.
                                                addedLanInterface.WaitEveryXMessages = this.settings.WaitEveryXMessages;
                                                addedLanInterface.WaitingPeriod = this.settings.WaitingPeriod;
                                                addedLanInterface.IPAddress = ipAddress;
                                                addedLanInterface.IPAddressString = ipAddress.ToString();
                                                if ((lanInterfaceList.Count == 0) || (newClientIndex >= lanInterfaceList.Count))
                                                {
                                                    lanInterfaceList.Add(addedLanInterface);
                                                }
                                                else
                                                {
                                                    lanInterfaceList.Insert(newClientIndex, addedLanInterface);   // add new client according to IP address rank.
                                                }

                                                // One connection state is appended per new client;
                                                // the poll loop keeps entry c at client c's state.
                                                ConnectionStates.Add(addedLanInterface.IConnectionState);
                                                // The channel count follows the number of distinct
                                                // client IPs, and the connection manager is told so
                                                // it can offer the new channel.
                                                NumberOfChannels = lanInterfaceList.Count;
                                                ConnectionManager.Instance.updateConnectionChannels(this);
                                            }

                                            if (addedLanInterface != null)
                                            {
                                                // The accepted socket replaces any earlier one and
                                                // the state is set to Connected, which
                                                // UpdateHWStatus shows as yellow-green.
                                                addedLanInterface.ClientSocket = newClient;
                                                addedLanInterface.ConnectionState = LANConnectionStates.Connected;

                                                LogFileManager.Instance.WriteToLogFile(string.Format(SmartFrame.Modules.HW.LAN.Properties.Resources.string_Connected, addedLanInterface.IPAddressString), SwitchLevel.Info);
                                                Thread.Sleep(50);
                                                // A client that connects while monitoring is running
                                                // starts its own monitoring here; otherwise
                                                // StartMonitoring starts it later.
                                                if (IsBGWBusy)
                                                {
                                                    addedLanInterface.StartMonitoring();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Any failure in a pass is reported as a warning, the socket just accepted (if
                    // any) is closed, and the loop carries on with the next pass.
                    SmartFrame.App.Manager.ErrorManager.Instance.HandleException(exp, SwitchLevel.Warning, false);
                    if (newClient != null)
                    {
                        newClient.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Start monitoring.
        /// </summary>
        public override void StartMonitoring()
        {
            // The pipeline gets the StartMonitoring sync event before any client data can be
            // inserted by the poll loop started at the end.
            this.canDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.StartMonitoring));

            foreach (SingleLANInterface lanInterface in lanInterfaceList)
            {
                lanInterface.StartMonitoring();
            }
            RunBGW();
        }

        /// <summary>
        /// Stop monitoring.
        /// </summary>
        public override void StopMonitoring()
        {
            // The poll worker is only asked to cancel; this method does not wait for it to stop.
            foreach (SingleLANInterface lanInterface in lanInterfaceList)
            {
                lanInterface.StopMonitoring();
            }
            if (IsBGWBusy)
            {
                BGWCancelAsync();
            }
        }

        /// <summary>
        /// Returns a new default ConnectionSettings; nothing from this module's settings is put
        /// into it.
        /// </summary>
        public ConnectionSettings GetConnectionSettings()
        {
            return new ConnectionSettings();
        }

        /// <summary>
        /// Close connections, stop threads
        /// </summary>
        public override void CloseHW()
        {
            // Teardown order: stop monitoring, then wait for the accept worker with no time limit
            // (unlike Dispose), then close clients and listeners under both locks so no other path
            // uses them while they close.
            this.StopMonitoring();

            acceptClientWorker.CancelAsync();
            while (acceptClientWorker.IsBusy)
            {
                Thread.Sleep(10);
                Application.DoEvents();
            }

            lock (interfaceListRecvLock)
            {
                lock (interfaceListSendLock)
                {
                    foreach (SingleLANInterface lanInterface in lanInterfaceList)
                    {
                        lanInterface.Close(true);
                    }

                    foreach (Socket serverSocket in serverSocketList)
                    {
                        serverSocket.Close();
                    }
                    lanInterfaceList.Clear();
                    serverSocketList.Clear();
                }
            }
            
            // remove all connections from the connection list
            ConnectionStates.Clear();
            NumberOfChannels = 0;

            ConnectionManager.Instance.deregisterConnection(this);

            ChannelIndex = -1;

            // Client status lines are emptied but kept; the next UpdateHWStatus sees more lines
            // than interfaces and removes them.
            for (int c = 1; c < hwStatus.HWStatusLines.Count; c++)
            {
                hwStatus.HWStatusLines[c].Clear();
            }
        }

        /// <summary>
        /// Cyclically call GetCANData for each client. Surpress all events and delegate to SingleLanInterface and the registered client.
        /// </summary>
        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // One CANData instance is reused for every read in this worker, filled through the ref
            // parameter of GetCANData.
            CANData tmpCANData = new CANData();

            while (!IsBGWCancelled)
            {
                // The receive lock is held for a whole pass over all clients, so the accept worker
                // cannot insert an interface and shift indexes mid-pass.
                lock (interfaceListRecvLock)
                {
                    try
                    {
                        int index = 0;
                        for (int c = 0; c < lanInterfaceList.Count; c++)
                        {
                            SingleLANInterface lanInterface = lanInterfaceList[c];

                            // Each client's queued frames are drained completely before the next
                            // client is read.
                            while (lanInterface.GetCANData(ref tmpCANData))
                            {
                                if (this.settings.CANChannelNumbering == LANSettings.CANChannelNumberings.Numbering)
                                {
                                    // Numbering: the client at list position 2 with offset 0 gets
                                    // CAN 3, the inverse of the mapping in
                                    // canDataInput_GotNewDataEvent.
                                    tmpCANData.CAN = index + 1 + settings.ChannelNrOffset;
                                }
                                else if (this.settings.CANChannelNumbering == LANSettings.CANChannelNumberings.UseIP)
                                {
                                    // index advances together with c, so it always names the
                                    // interface being drained.
                                    if (index < lanInterfaceList.Count)
                                    {
                                        tmpCANData.CAN = int.Parse(lanInterfaceList[index].IPAddressString.Substring(lanInterfaceList[index].IPAddressString.LastIndexOf('.') + 1));
                                    }
                                    else
                                    {
                                        tmpCANData.CAN = 0;
                                    }
                                }
                                else if (this.settings.CANChannelNumbering == LANSettings.CANChannelNumberings.AllOnOne)
                                {
                                    // AllOnOne stamps every client's frames with the single shared
                                    // bus offset + 1.
                                    tmpCANData.CAN = 1 + settings.ChannelNrOffset;
                                }

                                // While the connection is suspended frames are still read but
                                // discarded, so client queues do not fill up.
                                if (IsConnectionSuspended == false)
                                {
                                    canDataOutput.InsertData(tmpCANData);
                                }
                            }
                            // Entry c of ConnectionStates takes this client's current state after
                            // each drain.
                            ConnectionStates[c] = lanInterface.IConnectionState;
                            index++;
                        }

                    }
                    catch (Exception exp)
                    {
                        // Errors are reported as warnings, and the loop continues after the short
                        // sleep.
                        SmartFrame.App.Manager.ErrorManager.Instance.HandleException(exp, SwitchLevel.Warning);
                    }
                }

                // sleep a little. Don't be too fast.
                System.Threading.Thread.Sleep(2);
            }
        }
        #endregion open/close/start/stop/send

        /// <summary>
        /// HWStatus information per LAN interface: a LED for the connection state icon, a label for showing the channel,
        /// a label for showing the LAN interface description.
        /// </summary>
        public class HWStatusLANModuleLine
        {
            /// <summary>
            /// Controls are listed as icon, channel label, status text; UpdateHWStatus adds this
            /// list as one status line per client and then writes the channel label, the IP and the
            /// icon colour.
            /// </summary>
            private List<Control> controls = new List<Control>();

            /// <summary>
            /// LED icon that indicates the status of this particular LAN module.
            /// </summary>
            public HWStatusLabel lanModuleStatusIcon = new HWStatusLabel(Color.Orange);
            
            /// <summary>
            /// Label that indicates the channel that is represented by this LAN module.
            /// </summary>
            public HWStatusLabel lanModuleCANNr = new HWStatusLabel(55);

            /// <summary>
            /// Label that indicates the status of this LAN module.
            /// </summary>
            public HWStatusLabel lanModuleStatusText = new HWStatusLabel(120);

            /// <summary>
            /// Constructor. Add controls to controls array.
            /// </summary>
            public HWStatusLANModuleLine()
            {
                controls.Add(lanModuleStatusIcon);
                controls.Add(lanModuleCANNr);
                controls.Add(lanModuleStatusText);
            }

            /// <summary>
            /// Return all controls.
            /// </summary>
            public List<Control> Controls
            {
                get { return controls; }
            }
        }

        #region IConnection implementation
        /// <summary>
        /// The send and poll paths check this flag: while it is set, outgoing frames are dropped
        /// and received frames are discarded, but the sockets stay open.
        /// </summary>
        public bool IsConnectionSuspended { get; private set; }

        public void SuspendConnection()
        {
            IsConnectionSuspended = true;
        }

        public void ResumeConnection()
        {
            IsConnectionSuspended = false;
        }

        /// <summary>
        /// Restart and update requests from the connection manager have no effect on this module.
        /// </summary>
        public void RestartConnection(ConnectionSettings settings)
        {
            // don't care.......
        }

        public void UpdateConnection(ConnectionSettings settinmgs)
        {
            // don't care.......
        }
        #endregion IConnection implementation

    }

    /// <summary>
    /// UDP State class.
    /// </summary>
    public class UdpState
    {
        /// <summary>
        /// Endpoint.
        /// </summary>
        public System.Net.IPEndPoint e;

        /// <summary>
        /// UdpClient.
        /// </summary>
        public UdpClient u;
    }
}
