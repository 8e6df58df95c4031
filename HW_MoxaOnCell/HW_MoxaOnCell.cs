/*
 * Moves CAN data between networked devices and the frame's data pipeline over TCP. Devices arrive
 * by two paths: a listening socket accepts devices that dial in (MoxaIsTCPClient), and entries in
 * the configured connection list become clients that dial out to devices acting as servers
 * (MoxaIsTCPServer). A connection worker runs a 200 ms loop that prunes dead clients, accepts
 * pending sockets and reconnects server-type devices. The base data worker drains each client's
 * received CAN items into dataOutput, while dataInput events route outgoing items to the client
 * whose bus number matches. The shared clientList is guarded by clientListLock, and most readers
 * copy it under the lock and work on the copy; OpenHW starts everything, CloseHW stops it, and
 * ReInitHW runs both with a pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.ComponentModel;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.App.Manager;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Util;
using System.Threading;
using SmartFrame.Modules.HW.MoxaOnCell.Properties;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
  using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;
  /// <summary>
  /// Acts as one hardware module and, through IMoxaOnCellConnection, as one connection in
  /// ConnectionManager; each MoxaClient it creates is registered there as a separate connection as
  /// well.
  /// </summary>
  public class HW_MoxaOnCell : HWModule
                             , IMoxaOnCellConnection
  {

    #region ATTRIBUTES

    public static readonly int TMIB_ID_OFFSET = 48;
    /// <summary>
    /// Caps how many CAN items the data worker takes from one client per pass, so a busy device
    /// cannot starve the others. Example: a client with 1200 queued items is drained over three
    /// passes of 500, 500 and 200.
    /// </summary>
    private static readonly int NrCANDataPerDevice = 500;

    /// <summary>
    /// Replaced only through the Settings property, which moves the PropertyChanged subscription
    /// and disposes the previous instance.
    /// </summary>
    private MoxaOnCellSettings settings;
    /// <summary>
    /// Runs the connection maintenance loop; it supports cancellation, which CloseHW and Dispose
    /// rely on to stop it.
    /// </summary>
    private BackgroundWorker bgwEstablishConnections = new BackgroundWorker();
    /// <summary>
    /// Backing field of HWStatusData; ValidateMoxaDevices writes its Message directly, so it must
    /// be set before settings are assigned, which the constructor does.
    /// </summary>
    private MoxaHWStatusData hwStatusData;

    /// <summary>
    /// Guards clientList; Monitor locks are reentrant, so methods that already hold it
    /// (RemoveSiblings, ClearClientList) can call code that locks it again.
    /// </summary>
    private object clientListLock = new object();
    private List<MoxaClient> clientList = new List<MoxaClient> ();
    /// <summary>
    /// Serializes UpdateCANBusNumbers so two rebuilds of the dashboard bus list cannot interleave
    /// when several threads refresh bus numbers at once.
    /// </summary>
    private object updateBusNumberLock = new object ();
    /// <summary>
    /// Listening sockets created by SetupServerSocket; not locked, read by the connection loop and
    /// UpdateConnection, closed and emptied by CloseHW.
    /// </summary>
    private List<Socket> serverSocketList = new List<Socket>();

    // EndPoins which cannot be hooked.
    private List<IPEndPoint> uncreatableServerSocketEndPointList
      = new List<IPEndPoint>();

    /// <summary>
    /// Stays -1 until a SetToDownload CAN message arrives; its first data byte then becomes the id
    /// that TMIB clients are filtered against in HandleClientCANData when settings.CheckID is set.
    /// </summary>
    private int downloadID = -1;
    // Maximum number of allowed clients at one IP-Address.
    // The number resembles the limitation of the device for the CAN-IDs to 13 different.
    private const int MaxNbDevicesOnOneIP = 13;
    /// <summary>
    /// Set to Environment.TickCount whenever any client reports SMARTCORE_DATA_RECEIVED; the flag
    /// on this module is cleared once CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT has passed since
    /// this tick.
    /// </summary>
    private int LastSmartcoreMessageTick { get; set; } = int.MinValue;

    #endregion ATTRIBUTES

    #region CONSTRUCTORS

    /// <summary>
    /// Sets up status data, the connection worker and a single-entry state list, and subscribes to
    /// two ConnectionManager events that Dispose unsubscribes again.
    /// </summary>
    public HW_MoxaOnCell()
      : base ()
    {
      HWStatusData = new MoxaHWStatusData();
      HWStatusData.Name = Resources.str_MoxaTCP;
      // Lists the localized name of every Modes value except UDPMode, joined by " / " inside
      // parentheses, for example "( A / B )" with two remaining modes.
      HWStatusData.Possibilities = string.Format("( {0} )",
                                                 string.Join(" / ",
                                                             Enum.GetValues(typeof(Modes))
                                                                 .Cast<Modes>()
                                                                 .Where(m => m != Modes.UDPMode)
                                                                 .Select(a => LocalizationUtil.GetLocalizedString(a))));

      this.bgwEstablishConnections.WorkerSupportsCancellation = true;
      this.bgwEstablishConnections.DoWork += new DoWorkEventHandler (this.bgwEstablishConnections_DoWork);

      // Holds exactly one entry; index 0 is read and changed as a set of flags everywhere in the
      // class, so the list must never be emptied.
      ConnectionStates = new List<ConnectionState>();
      ConnectionStates.Add(ConnectionState.NONE);

      // Receives state changes of every registered connection, including the clients this module
      // registers, which drives the SMARTCORE and MoxaCommunication flags.
      ConnectionManager.Instance.ConnectionStatesChanged += OnClientConnectionStateChanged;
      ConnectionManager.Instance.BlackListChanged        += BlackListChanged;
    }

    #endregion CONSTRUCTORS

    #region EVENT HANDLERS

    /// <summary>
    /// Registers the four data interfaces; only the two sinks get handlers, so incoming data and
    /// commands enter through dataInput_GotNewDataEvent and commandInput_GotNewDataEvent.
    /// </summary>
    public override void CreateDataInterfaces()
    {
      var dataID = this.GetType().Name;

      dataOutput.module = dataID;
      dataInterfaces.Add(dataOutput);
      // Outgoing CAN data is buffered up to 10000 items; the input sink accepts at most 6 sources.
      dataOutput.MaxBufferSize = 10000;
      dataInput.module = dataID;
      dataInterfaces.Add(dataInput);
      dataInput.GotNewDataEvent += dataInput_GotNewDataEvent;
      dataInput.MaxNrDataSources = 6;
      dataInterfaces.Add(commandOutput);
      commandInput.GotNewDataEvent += commandInput_GotNewDataEvent;
      dataInterfaces.Add(commandInput);
    }

    /// <summary>
    /// An empty list means the module contributes no menu entries.
    /// </summary>
    protected override void CreateMenuItemList()
    {
      tsmiList = new List<ToolStripMenuItem>();
    }

    private TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
    private TDataSource<SFDataItem> dataOutput = new TDataSource<SFDataItem>();
    private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
    private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();

    #endregion EVENT HANDLERS

    #region PROPERTIES

    /// <summary>
    /// Settings of the Moxa on cell
    /// </summary>
    public override object Settings
    {
      // Unhooks and disposes the old settings before taking the new ones; a value that is neither
      // null nor MoxaOnCellSettings makes the cast throw InvalidCastException. A non-null value is
      // validated at once.
      set
      {
        if (settings != null)
        {
          settings.PropertyChanged -= settings_PropertyChanged;
          settings.Dispose();
        }

        this.settings = (MoxaOnCellSettings)value;

        if (settings != null)
        {
          settings.PropertyChanged += settings_PropertyChanged;
          ValidateMoxaDevices();
        }
      }
      get => this.settings;
    }

    /// <summary>
    /// Only the first matching branch runs. A Mode change reinitializes the hardware unless
    /// UpdateConnection is running, because UpdateConnection sets Mode itself and handles its
    /// clients without a full restart.
    /// </summary>
    private void settings_PropertyChanged(object sender,
                                          PropertyChangedEventArgs e)
    {
      if (e.IsProperty(nameof(settings.ChannelNrOffset)))
        UpdateCANBusNumbers();
      else if (e.IsProperty(nameof(settings.Mode)) && ! isInUpdateConnection)
          ReInitHW();
      else if (e.IsProperty(nameof(settings.Name)))
      {
        if (HWStatusData != null)
          HWStatusData.Name = settings.Name;
      }
      else if (e.IsProperty(nameof(settings.CANSpecSubTypeSensors)))
      {
        // The copy is taken under the lock and the subtype is applied outside it, so client
        // setters never run while clientListLock is held.
        var clients = default (List<MoxaClient>);
        lock (clientListLock)
        {
          clients = clientList?.ToList();
        }
        clients?.ForEach(c => c.CANSpecSubType = settings.CANSpecSubTypeSensors);
      }
      else if (e.IsProperty(nameof(MoxaAsServerSettings.NetworkAddress))
                || e.IsProperty(nameof(settings.MoxaConnectionSettingsList)))
      {
        // Address changes revalidate the list so the dashboard message about addresses of this
        // host stays current.
        ValidateMoxaDevices();
      }
      else if (settings.Mode == Modes.TMIBv2Mode &&
                (e.IsProperty(nameof(DeviceMapping.Bus)) ||
                 e.IsProperty(nameof(DeviceMapping.SerialNumber))))
      {
        // In TMIBv2Mode a changed bus or serial mapping forces every client to detect its serial
        // again.
        lock (clientListLock)
        {
          clientList.ForEach(c => c.ResetDetectedSerial());
        }
      }
    }

    /// <summary>
    /// Marks configured addresses that point back to this host: an IP equal to one of the host's
    /// own addresses, or a name that equals the host name or fails NetworkAddress.IsValid. Any hit
    /// is shown in the dashboard message; otherwise the message is cleared. Each call performs DNS
    /// lookups.
    /// </summary>
    private void ValidateMoxaDevices()
    {
      var myName = Dns.GetHostName();
      var myAddresses = Dns.GetHostAddresses(myName);

      var conflictingIPs = new List<string>();
      foreach (var server in settings.MoxaConnectionSettingsList)
      {
        System.Net.IPAddress settingsIP;
        if (IPAddress.TryParse(server.NetworkAddress, 
                               out settingsIP))
        {
          if (myAddresses.Contains(settingsIP))
            conflictingIPs.Add(server.NetworkAddress);
        }
        else
        {
          if (! NetworkAddress.IsValid(server.NetworkAddress) ||
              myName == server.NetworkAddress)
            conflictingIPs.Add(server.NetworkAddress);
        }
      }

      if (0 < conflictingIPs.Count)
      {
        var lines = string.Join (", ", conflictingIPs);
        // Example: two conflicting entries give the resource text, a blank line, then both
        // addresses joined by ", ".
        hwStatusData.Message = Resources.str_IPAddressConflict
                                + Environment.NewLine
                                + Environment.NewLine
                                + lines;
      }
      else
        hwStatusData.Message = string.Empty;
    }


    /// <summary>Be notified that we have to do things</summary>
    /// <param name="sender">A reference to the DataSource creating this
    /// event</param>
    /// <param name="myData">eventArgs</param>
    private void commandInput_GotNewDataEvent (
      System.Object sender, DataEventArgs e)
    {
      // Only SFCommand payloads with the SFCommand sync type are handled; anything else returns
      // with the command untouched.
      if (e.SyncType != SyncType.SFCommand
          || !(e.NewData is SFCommand))
        return;

      SFCommand cmd = e.NewData as SFCommand;
      // && binds tighter than ||, so the handler returns when the command is neither switch, or
      // when it carries no parameters at all.
      if (cmd.Command != SFCommandSwitch.HWMoxaOnCell
          && cmd.Command != (SFCommandSwitch)SFCommandSwitchExt.HWRIOSwitchExt
          || cmd.Parameters.Count == 0)
        return;
      // An HWRIOSwitchExt command with a mapping in its second parameter only stores that mapping
      // and leaves Results unchanged.
      if (cmd.Command == (SFCommandSwitch)SFCommandSwitchExt.HWRIOSwitchExt
           && cmd.Parameters.Count > 1
           && cmd.Parameters[1] is ICANSpecMapping)
      {
        this.settings.CANSpecIDMapping = cmd.Parameters[1] as ICANSpecMapping;
        return;
      }

      // The first parameter must be an SFCommandSwitchHWMoxaOnCell value; any other type makes the
      // cast throw.
      SFCommandSwitchHWMoxaOnCell mySwitch = (SFCommandSwitchHWMoxaOnCell)cmd.Parameters[0];

      // Results start as [false] so every path below reports failure unless it explicitly replaces
      // the list.
      cmd.Results.Clear();
      cmd.Results.Add(false);

      switch (mySwitch)
      {
        case SFCommandSwitchHWMoxaOnCell.ReInit:
          ReInitHW();
          cmd.Results.Clear();
          cmd.Results.Add(true);
          break;
        // Reinitializes only when the OPEN flag is missing, so repeated polling of a working
        // connection does not restart it. A failure ends with Results [false, "ConnectionState:
        // ..."].
        case SFCommandSwitchHWMoxaOnCell.IsConnected:
          // If we have already something connected,
          // then don't try to reinit to many times!
          if ((ConnectionStates[0] 
                & ConnectionState.OPEN)
                                        != ConnectionState.OPEN)
            ReInitHW();

          if ((ConnectionStates[0] & ConnectionState.OPEN) == ConnectionState.OPEN)
          {
            cmd.Results.Clear();
            cmd.Results.Add(true);
          }
          else cmd.Results.Add("ConnectionState: " + ConnectionStates[0].ToString());
          break;
        default:
          // Unknown switches leave Results as [false, "Command unknown!"].
          cmd.Results.Add("Command unknown!");
          break;
      }
    }

    /// <summary>
    /// Hardware status
    /// </summary>
    private MoxaHWStatusData HWStatusData
    {
      get => hwStatusData;
      set
      {
        // The dashboard is initialized only when HWStatus is a MoxaHWStatus; before InitHWStatus
        // has run the value is just stored.
        hwStatusData = value;
        (HWStatus as MoxaHWStatus)?
               .Init(value);
      }
    }

    #endregion PROPERTIES

    #region HARDWARE GUI INIT and DEINIT

    /// <summary>
    /// Hardware status, note that the network status may not depend on
    /// specific hardware properties, so it should be updated on device by
    /// itself (as the MoxaOnCell does)
    /// </summary>
    public override void InitHWStatus()
    {
      // Headless runs have no dashboard, so nothing is created; otherwise the previous dashboard's
      // handlers are detached first so a repeated call does not leave double subscriptions.
      if (Program.IsHeadless)
        return;

      DeinitHWStatus();

      var myStatus = new MoxaHWStatus();
      myStatus.SettingsClicked += propsButton_Click;
      myStatus.ReinitClicked += reInitButton_Click;
      hwStatus = myStatus;
    }

    /// <summary>
    /// Destroys the dashboard and removes all event handlers from it; It should
    /// be called every time InitHWStatus() is called to restart the dashboard
    /// </summary>
    public void DeinitHWStatus()
    {
      // Only detaches this module's two handlers; the dashboard object itself stays referenced
      // until InitHWStatus replaces it.
      if (Program.IsHeadless)
        return;

      if (hwStatus == null)
        return;
      if (!(hwStatus is MoxaHWStatus myStatus))
        return;

      myStatus.SettingsClicked -= propsButton_Click;
      myStatus.ReinitClicked -= reInitButton_Click;
    }

    /// <summary>
    /// Action for the "settings" button of the Moxa's Dashboard: open the
    /// tsmiProperties of this module!
    /// </summary>
    private void propsButton_Click(object sender, EventArgs e)
    {
      ModuleManager.Instance
        .ShowPropertyGridDialog(this, Resources.str_MoxaTCP);
    }

    /// <summary>
    /// Action for the "reinit" button of the Moxa's Dashboard: start
    /// re-initializing the Moxa's ports by stopping and restarting the
    /// Smartcore
    /// </summary>
    private void reInitButton_Click(object sender, EventArgs e)
    {
      ReInitHW();
    }

    /// <summary>
    /// Updates the dashboard state of all clients
    /// </summary>
    public override void UpdateHWStatus()
    {
      // AreAnySensorsConnected becomes true when at least one client is not in TMIBMode; every
      // exception is swallowed so a failing client cannot break the periodic status refresh.
      try
      {
        var myClients = default(List<MoxaClient>);
        lock (clientListLock)
        {
          myClients = clientList?.ToList();
        }

        if (myClients != null)
        {
          HWStatusData.AreAnySensorsConnected
            = myClients.Count(a => a.Mode != Modes.TMIBMode) > 0;
          foreach (var client in myClients)
          {
            client.UpdateHWStatus();
          }
        }
      }
      catch
      {
      }
    }

    #endregion HARDWARE GUI INIT and DEINIT

    #region IEstablishConnections MEMBERS

    /// <summary>
    /// Rebuilds the dashboard's bus list from connected clients and sets each client's ChannelIndex
    /// to offset plus Channel. Example with offset 10: a client on Channel 3 is shown as bus 13
    /// with its remote port and gets ChannelIndex 13; a client on Channel -1 is shown as bus 11
    /// without a port and gets ChannelIndex 9.
    /// </summary>
    private void UpdateCANBusNumbers()
    {
      var clientListClone = default(List<MoxaClient> );
      lock (clientListLock)
      {
        clientListClone = clientList?.ToList ();
      }

      lock (updateBusNumberLock)
      {
        if (!Program.IsHeadless)
        {
          hwStatus.ClearCANBusList();
        }

        // Headless runs skip the dashboard but still update ChannelIndex for every client.
        foreach (MoxaClient client in clientListClone ?? Enumerable.Empty<MoxaClient>())
        {
          if (!Program.IsHeadless && client.ConnectionState == MoxaClientConnectionStates.Connected && client.Connected)
          {
            if (client.Channel == -1)
            {
              hwStatus.AddCANBus((uint)(settings.ChannelNrOffset + 1),
                                  Resources.str_MoxaTCP + " "
                                  + client.NetworkAddress.ToString());
            }
            else
            {
              hwStatus.AddCANBus((uint)(settings.ChannelNrOffset + client.Channel),
                                  Resources.str_MoxaTCP + " "
                                  + client.NetworkAddress.ToString()
                                  + ":"
                                  + client.RemoteEndPoint.Port.ToString());
            }
          }

          int myChannel = settings.ChannelNrOffset + client.Channel;

          if (client.ChannelIndex != myChannel)
          {
            client.ChannelIndex = settings.ChannelNrOffset + client.Channel;
          }
        }
        if (!Program.IsHeadless)
        {
          hwStatus.CANBusNumbersChanged = true;
        }
      }
    }

    /// <summary>
    /// Blocks the calling thread for at least one second plus however long CloseHW waits for the
    /// connection loop.
    /// </summary>
    public override void ReInitHW()
    {
      CloseHW();

      Thread.Sleep(1000);
      OpenHW();
    }

    /// <summary>
    /// Does nothing while the application state is Off. Registers this module, picks the first
    /// module implementing IViewTMEMConfigurator, opens the listener and builds the outgoing
    /// clients, then derives state: OPEN when a listener exists, else SUSPENDED or NONE. Every
    /// exception is swallowed, so a failure can leave a partly opened state.
    /// </summary>
    public override void OpenHW()
    {
      try
      {
        if (ModuleManager.Instance.State == ModuleManager.AppState.Off)
          return;
        ConnectionManager.Instance.registerConnection (this);
        // The configurator is reset before the search so a removed configurator module is not
        // kept; CreateUpdateTCPClient uses it to choose TMIBv2 bus numbers.
        this.settings.configurator = null;

        {
          foreach (SmartFrameModule myModule in ModuleManager.Instance.Modules)
          {
            if (myModule is IViewTMEMConfigurator)
            {
              this.settings.configurator = myModule as IViewTMEMConfigurator;
              break;
            }
          }
        }

        bool serverWorked = true;

        serverWorked &= SetupServerSocket(settings.Port, settings.IPAddress);
        SetupClientSockets();

        ConnectionStates[0] = serverWorked ? ConnectionState.OPEN
                                           : IsConnectionSuspended
                                               ? ConnectionState.SUSPENDED
                                               : ConnectionState.NONE;
        notifyConnectionStateChanged();

        // The connection loop is started only once; the data worker starts only in headless mode
        // or while monitoring is active.
        if (!bgwEstablishConnections.IsBusy)
          bgwEstablishConnections.RunWorkerAsync();
        if (Program.IsHeadless || SmartFrame.App.Forms.Controller.Controller.Instance.Monitoring)
          base.RunBGW();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Disposes and removes every existing client before creating the configured ones, so outgoing
    /// clients always mirror the current settings list.
    /// </summary>
    private void SetupClientSockets()
    {
      try
      {
        lock (clientListLock)
        {
          ClearClientList();
        }
        SetupRemoteServerSockets(settings.MoxaConnectionSettingsList);
      }
      catch (Exception ex)
      {
        ErrorManager.Instance
          .HandleException(ex, SwitchLevel.Error, false);
      }
    }


    /// <summary>
    /// Builds one client for each entry whose IsClient is false, choosing TMIBClient for TMIBMode,
    /// UMRRClient for TMIBv2Mode and UMRRMode, and TCPIPClient otherwise. Each takes the module's
    /// suspend state and is registered. An entry that throws is skipped silently, and all new
    /// clients are appended under the lock in one step.
    /// </summary>
    private void SetupRemoteServerSockets(IEnumerable<MoxaAsServerSettings> templates)
    {
      try
      {
        var newClientList = new List<MoxaClient>();
        foreach (MoxaAsServerSettings dat in templates)
        {
          if (!dat.IsClient)
          {
            try
            {
              MoxaClient newDevice;
              switch (dat.Mode)
              {
                case Modes.TMIBMode:
                  newDevice = new TMIBClient(settings, false);
                  break;
                case Modes.TMIBv2Mode:
                case Modes.UMRRMode:
                  newDevice = new UMRRClient(settings, false);
                  break;
                case Modes.UDPMode:
                  // continue inside the switch moves on to the next settings entry of the foreach,
                  // so UDPMode entries never produce a client.
                  continue;
                default:
                  newDevice = new TCPIPClient(settings, false);
                  break;
              }
              newDevice.Configure(dat);
              HWStatusData.AddDeviceThreadSave(newDevice.DeviceState);
              if (IsConnectionSuspended)
                newDevice.SuspendConnection();
              else
                newDevice.ResumeConnection();
              ConnectionManager.Instance.registerConnection(newDevice);
              newClientList.Add(newDevice);
            }
            catch
            {
            }
          }
        }
        lock (clientListLock)
        {
          clientList?.AddRange(newClientList);
        }
      }
      catch (Exception ex)
      {
        ErrorManager.Instance
          .HandleException(ex, SwitchLevel.Error, false);
      }
    }

    /// <summary>
    /// Returns true when a listener on the same address and port already exists, false when that
    /// endpoint failed before or NetworkUtil.CheckAddress rejects it. Otherwise it binds a
    /// non-blocking IPv4 TCP listener with a backlog of 5.
    /// </summary>
    private bool SetupServerSocket(int port, string ipAddress)
    {
      Socket serverSocket = null;
      IPAddress serverIPAddress = null;

      try
      {
        serverIPAddress = HMIConverter.getIPAddress(ipAddress);
        if (serverSocketList.Any(a => ((IPEndPoint)a.LocalEndPoint).Port == port
                                       && ((IPEndPoint)a.LocalEndPoint).Address.Equals(serverIPAddress)))
          return true;

        if (uncreatableServerSocketEndPointList
          .Any(a => a.Port == port
                  && a.Address.Equals(serverIPAddress)))
        {
          return false;
        }

        if (!NetworkUtil.CheckAddress(serverIPAddress))
          return false;

        serverSocket = new Socket (AddressFamily.InterNetwork,
                                                  SocketType.Stream,
                                                  ProtocolType.Tcp);
        // The socket is non-blocking, so Accept is only called after Poll reports a pending
        // connection.
        serverSocket.ReceiveTimeout = 100;
        serverSocket.SendTimeout = 100;
        serverSocket.Blocking = false;
        serverSocket.Bind(new IPEndPoint (serverIPAddress, port));
        serverSocket.Listen(5);
        serverSocketList.Add(serverSocket);
      }
      catch (Exception ex)
      {
        ErrorManager.Instance.HandleError(
          string.Format(
            Resources.error_BindingServerSocket,
            ipAddress, port, ex.Message),
          SwitchLevel.Warning);

        // The endpoint is remembered only if the socket object was created, so later OpenHW calls
        // skip it until CloseHW clears the list; failures before socket creation are retried next
        // time.
        if (serverSocket != null && serverIPAddress != null)
          uncreatableServerSocketEndPointList
            .Add(new IPEndPoint (serverIPAddress, port));
        
        return false;
      }
      
      return true;
    }


    /// <summary>
    /// Walks a copy from the end and handles only clients reporting IsDead; the loss is logged
    /// unless the remote address is IPAddress.Any. Exceptions per client are swallowed so one
    /// failure does not stop the others.
    /// </summary>
    private void UpdateDeadClients()
    {
      var myClients = default(List<MoxaClient>);
      lock (clientListLock)
      {
        myClients = clientList?.ToList();
      }

      if (myClients == null) return;
      for (int i = myClients.Count - 1; 0 <= i; i--)
      {
        MoxaClient client = myClients[i];
        try
        {
          if (client == null || !client.IsDead)
            continue;

          if (! IPAddress.Any.Equals(client.RemoteEndPoint.Address))
            LogFileManager.Instance.WriteToLogFile(
              string.Format(
                            Resources.MoxaClient_Lost_Connection,
                            client.RemoteEndPoint.Address.ToString(),
                            client.RemoteEndPoint.Port),
                            SwitchLevel.Verbose);

          // MoxaIsTCPClient clients are disposed and removed here; the Close, Resurrection and state
          // calls after it act on the others, which stay in the list for reconnecting.
          RemoveClientDevice(client);
          client.Close();
          client.Resurrection();
          client.ConnectionState = MoxaClientConnectionStates.ConnectionLost;
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// For each listener, Poll waits up to 200 microseconds, so at most one pending connection per
    /// listener is accepted per pass of the loop. Accepted sockets with an IP endpoint go to
    /// CreateUpdateTCPClient with channel -1.
    /// </summary>
    private void UpdatePendingTCPConnectionRequests()
    {
      if (serverSocketList == null)
        return;

      foreach (var s in serverSocketList)
      {
        try
        {
          if (s?.Poll(200, SelectMode.SelectRead) == true)
          {
            Socket clientSocket = null;
            try
            {
              clientSocket = s.Accept ();
              if (clientSocket?.RemoteEndPoint is IPEndPoint)
                CreateUpdateTCPClient(clientSocket, s, -1);
            }
            catch (Exception ex)
            {
              ErrorManager.Exception (ex, SwitchLevel.Warning);
              // A socket whose client setup throws is closed here so it does not stay open without
              // an owner.
              clientSocket?.Close();
            }
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Retry connect deadly registered remote server connections every 200ms
    /// </summary>
    private void ReconnectTCPServerClients()
    {
      // Only MoxaIsTCPServer clients are handled. The local bind endpoint uses settings.IPAddress
      // with port 0, which lets the system choose the port, or is null when the setting is not an
      // IP. Cancellation is checked before each client so CloseHW does not wait for the whole
      // list.
      var myClients = default(List<MoxaClient>);
      lock (clientListLock)
      {
        myClients = clientList?.ToList();
      }

      if (myClients == null) return;

      IPAddress ipAddress;

      var clientEndPoint = IPAddress.TryParse(settings.IPAddress, out ipAddress)
                                   ? new IPEndPoint(ipAddress, 0)
                                   : null;

      for (int i = 0; i < myClients.Count; i++)
      {
        if (bgwEstablishConnections.CancellationPending)
          break;

        MoxaClient client = myClients[i];
        if (client != null
             && client.ConnectionMode == ConnectionModes.MoxaIsTCPServer)
        {
          // Disconnected or timed-out clients are closed and reconnected; a throw pauses 100 ms so
          // a failing device does not spin the loop.
          if (!client.Connected ||
               client.TimeoutToRemoveClientsExpired)
          {
            try
            {
              client.Close(); // the close ensures that the connection is freshly created and not in a half-off state
              if (client.Reconnect(clientEndPoint))
              {
                HandleConnectedServer(client);
              }
            }
            catch
            {
              Thread.Sleep(100);
            }
          }
          else if (IsBGWBusy && client.Connected && !client.IsIOWorkerBusy)
          {
              HandleConnectedServer(client);
          }
        }
      }
    }

    /// <summary>
    /// Marks the client connected and resets its last-received time to now, so timeout checks count
    /// from this moment rather than from before the reconnect.
    /// </summary>
    private void HandleConnectedServer(MoxaClient client)
    {
      if (client == null)
        return;

      client.ConnectionState = MoxaClientConnectionStates.Connected;
      client.LastReceivedDataTimeStamp = Environment.TickCount;
      // Monitoring starts only while the data worker runs; StartMonitoring starts it for every
      // client later otherwise.
      if (IsBGWBusy)
        client.StartMonitoring ();
      UpdateCANBusNumbers();
      LogFileManager.Instance.WriteToLogFile(
        string.Format (Resources.MoxaClient_Successfully_Connected,
                       client.NetworkAddress.ToString(),
                       client.Port.ToString()),
        SwitchLevel.Verbose);
    }

    /// <summary>Infinite update loop of the connections</summary>
    /// <param name="sender">The background worker object</param>
    /// <param name="e">Nothing important here</param>
    private void bgwEstablishConnections_DoWork (object sender, DoWorkEventArgs e)
    {
      // Sync this thread to GUI culture
      Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(SettingsManager.Instance.AppSettings.Language);
      // Applies the same culture to the application resources so messages formatted on this thread
      // use the UI language.
      SmartFrame.App.Properties.Resources.Culture = Thread.CurrentThread.CurrentUICulture;

      // Runs until CancelAsync; each pass prunes dead clients, accepts pending sockets and
      // reconnects server-type devices, in that order.
      while (! bgwEstablishConnections.CancellationPending)
      {
        UpdateDeadClients();
        UpdatePendingTCPConnectionRequests();
        ReconnectTCPServerClients();

        // update the connection state
        lock (clientListLock)
        {
          // ClientConnected reflects only that the list is non-empty, not whether any client is
          // actually connected.
          if ((clientList?.Count ?? 0) > 0)
          {
            ConnectionStates[0] |= ConnectionState.ClientConnected;
          }
          else
          {
            ConnectionStates[0] &= ~ConnectionState.ClientConnected;
          }
        }

        // Always notify about current state
        notifyConnectionStateChanged ();

        // Paces the loop at roughly 200 ms per pass plus the time the three steps take.
        Thread.Sleep (200);
      }
    }

    /// <summary>
    /// Handles one accepted socket. An existing connected MoxaIsTCPClient with the same address and
    /// port is reused through TCPIPClient.CreateUpdate; connections from the same address on other
    /// ports are collected as siblings. New clients take the suspend state, get the port appended
    /// to their name and are added under the lock.
    /// </summary>
    private void CreateUpdateTCPClient(Socket clientSocket, Socket serverSocket, int channel)
    {
      // Clean up client list (remove duplicates)
      var clientEndPoint = clientSocket.RemoteEndPoint as IPEndPoint;
      var clientsSiblings = default (List<MoxaClient>);

      var constructed = findClientDevice(clientEndPoint, ref clientsSiblings);
      bool isNewClient = (constructed == null);

      try
      {
        constructed = TCPIPClient
                                    .CreateUpdate(constructed,
                                                  clientSocket, serverSocket,
                                                  settings, channel);

        // Example: a 14th connection from one address finds 13 siblings, 13 <= 13 holds, and all
        // 13 are removed while the new one is kept.
        if (clientsSiblings != null
            // MaxNbDevicesOnOneIP and above are created anyway and all siblings are OK.
            && MaxNbDevicesOnOneIP <= clientsSiblings.Count)
          RemoveSiblings(clientsSiblings);

        // In TMIBv2Mode a bus already in use is replaced, by the port number when a configurator
        // exists, else by the next free number from CalcUtil.GetNextFree.
        if (this.settings.Mode == Modes.TMIBv2Mode)
        {
          var currentChannels = default(List<int>);
          lock (clientListLock)
          {
            currentChannels = clientList.Select(a => a.Channel).ToList();
          }

          if (currentChannels.Contains(constructed.Channel))
          {
            constructed.Channel = this.settings.configurator != null
                                    // For new Aggregate version we have always a configurator
                                    // now, even for predefined stuff. Re-use the same port as bus
                                    // number.
                                    ? Convert.ToInt32 (constructed.Port)
                                    : CalcUtil.GetNextFree (constructed.Channel, currentChannels);
          }
        }

        if (isNewClient)
        {
          if (IsConnectionSuspended)
            constructed.SuspendConnection();
          else
            constructed.ResumeConnection();
          constructed.ConnectionName
            += " " + clientEndPoint.Port.ToString();

          lock (clientListLock)
          {
            clientList.Add(constructed);
          }
          HWStatusData.AddDeviceThreadSave(constructed.DeviceState);
        }

        Thread.Sleep(50);
        UpdateCANBusNumbers();
        ConnectionManager
                  .Instance
                  .registerConnection(constructed);

        // Monitoring starts only while the data worker runs, matching HandleConnectedServer.
        if (IsBGWBusy && constructed != null)
          constructed.StartMonitoring();
      }
      // Some constructed maybe null and it is correct.
      catch {}
      finally
      {
        // With no client object the accepted socket is shut down and closed here, which also
        // covers a CreateUpdate that threw before assigning.
        if (constructed == null)
        {
          if (clientSocket?.Connected == true)
            clientSocket
              .Shutdown (SocketShutdown.Both);

          clientSocket?.Close ();
        }
        else
        {
          LogFileManager.Instance.WriteToLogFile (
            string.Format (Resources.MoxaClient_Successfully_Connected,
                           constructed.RemoteEndPoint.Address.ToString(),
                           constructed.RemoteEndPoint.Port),
            SwitchLevel.Verbose);
        }
      }
    }

    /// <summary>
    /// Holds the lock across the whole removal; RemoveDevice takes it again, which the reentrant
    /// Monitor allows.
    /// </summary>
    private void RemoveSiblings(List<MoxaClient> clientsSiblings)
    {
      lock (clientListLock)
      {
        foreach (var client in clientsSiblings ?? Enumerable.Empty<MoxaClient>())
        {
          RemoveClientDevice(client);
        }
      }
    }

    /// <summary>
    /// Returns the first exact address-and-port match and stops there, so siblings listed after it
    /// are not collected; clientsSiblings is created lazily and stays null when no sibling exists.
    /// </summary>
    private MoxaClient findClientDevice(IPEndPoint clientEndPoint,
                                        ref List<MoxaClient> clientsSiblings)
    {
      var myClientList = default(List<MoxaClient>);
      lock (clientListLock)
      {
        myClientList = clientList?.ToList ();
      }

      if (myClientList == null)
        return null;

      // Only MoxaIsTCPClient clients that are connected count; an exact address and port match is reused,
      // same address with another port is collected as a sibling.
      foreach (var client in myClientList)
      {
        // The `ConnectionState.ClientConnected` should no be involved here.
        // Otherwise disconnected clients become siblings and will be disposed!
        if (client.ConnectionMode == ConnectionModes.MoxaIsTCPClient
            && client.Connected
            && clientEndPoint.Address.Equals(client.RemoteEndPoint.Address))
        {
          if (clientEndPoint.Port == client.RemoteEndPoint.Port)
            return client;

          if (clientsSiblings == null)
            clientsSiblings = new List<MoxaClient> ();
          clientsSiblings.Add(client);
        }
      }
      return null;
    }

    private void RemoveClientDevice(MoxaClient mc)
    {
      // Only MoxaIsTCPClient TCP clients are removed; other clients are kept and handled by reconnect
      // logic instead.
      if (!(mc is TCPIPClient) || mc.ConnectionMode != ConnectionModes.MoxaIsTCPClient)
        return;
      RemoveDevice(mc);
    }

    /// <summary>
    /// Closes, disposes, deregisters and removes the status entry before dropping the client from
    /// the list, then refreshes bus numbers so the dashboard no longer shows it.
    /// </summary>
    private void RemoveDevice(MoxaClient mc)
    {
      mc.Close();
      mc.Dispose();
      ConnectionManager.Instance.deregisterConnection(mc);
      HWStatusData.RemoveDeviceStateThreadSave(mc.DeviceState);
      lock (clientListLock)
      {
        clientList.Remove(mc);
      }
      UpdateCANBusNumbers();
    }

    /// <summary>
    /// Will be called, when one of the other connection mechanisms (RIO or Aggregated)
    /// signals a new connection state.
    /// </summary>
    private void OnClientConnectionStateChanged(object sender, EventArgs e)
    {
      // Runs for every connection ConnectionManager reports, so sender may be any connection; only
      // a MoxaClient whose removal timeout expired is removed here.
      var conClient = sender as MoxaClient;
      
      if (conClient != null
        && conClient.TimeoutToRemoveClientsExpired)
      {
        RemoveClientDevice(conClient);
      }
      
      // Also test if UMRR clients exists and
      // if they communicate with Smartcore at the moment.
      var myClients = clientList?.ToList();
      bool anyCommunication = default;
      bool allCommunication = default;
      if (myClients != null)
      {
        anyCommunication
          = myClients
              .Any(a => a != null
                          && a.ConnectionStates != null
                          && 0 < a.ConnectionStates.Count
                          && a.ConnectionStates[0]
                              .HasFlag(ConnectionState.SMARTCORE_DATA_RECEIVED));

        // All returns true on an empty list, so with no clients MoxaCommunication is set; with
        // clients it requires ClientConnected on every one.
        allCommunication
          = myClients
            .All(a => a != null && (a.ConnectionStates[0]
                                    // Only connection state has to match not the Communication
                                    // state of every individual client. The state might change later.
                                    & ConnectionState.ClientConnected)
                                    == ConnectionState.ClientConnected);
      }

      // Any client with SMARTCORE_DATA_RECEIVED refreshes the tick and sets the flag; once no
      // client reports it, the flag persists until the timeout since the last tick passes.
      if (anyCommunication)
      {
        LastSmartcoreMessageTick = Environment.TickCount;
        ConnectionStates[0] |= ConnectionState.SMARTCORE_DATA_RECEIVED;
      }

      // remove the communication state after a timeout
      if (ThreadUtils.TimeoutOccured(LastSmartcoreMessageTick, CommunicationUtils.SMARTCORE_MESSAGE_TIMEOUT))
      {
        ConnectionStates[0] &= ~ConnectionState.SMARTCORE_DATA_RECEIVED;
      }

      if (allCommunication)
      {
        ConnectionStates[0] |= ConnectionState.MoxaCommunication;
      }
      else
      {
        ConnectionStates[0] &= ~ConnectionState.MoxaCommunication;
      }
    }

    /// <summary>
    /// Only the ETHERNET entry matters; clients whose detected serial is in that list are removed.
    /// </summary>
    private void BlackListChanged (Dictionary<CommunicationType, List<uint>> sender, EventArgs e)
    {
      if (sender == null || !sender.ContainsKey(CommunicationType.ETHERNET))
        return;

      ClearClientList(sender[CommunicationType.ETHERNET]);
    }

    /// <summary>
    /// Raises an empty item with SyncType.None on the output before starting each client and the
    /// data worker. If the worker is still busy yet already cancelled after RunBGW, a fresh worker
    /// is created and started.
    /// </summary>
    public override void StartMonitoring()
    {
      dataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.None));

      var clientListClone = default(List<MoxaClient> );
      lock (clientListLock)
      {
        clientListClone = clientList?.ToList();
      }

      foreach (var client in clientListClone ?? Enumerable.Empty<MoxaClient>())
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
    /// Stops every client, then only requests cancellation of the data worker without waiting for
    /// it.
    /// </summary>
    public override void StopMonitoring()
    {
      var clientListClone = default(List<MoxaClient>);
      lock (clientListLock)
      {
        clientListClone = clientList?.ToList();
      }

      foreach (var client in clientListClone ?? Enumerable.Empty<MoxaClient>())
      {
        client?.StopMonitoring();
      }
      if (IsBGWBusy)
      {
        BGWCancelAsync();
      }
    }

    /// <summary>
    /// Stops data flow and the connection loop first so neither touches sockets or clients during
    /// teardown. Then closes listeners, closes and deregisters clients, disposes them, deregisters
    /// this module, and forgets listeners and failed endpoints so the next OpenHW retries all of
    /// them.
    /// </summary>
    public override void CloseHW ()
    {
      StopMonitoring();
      bgwEstablishConnections.CancelAsync();

      // Prevent invalid wait state when modules are closing and connection state did
      // not try to close
      if (ModuleManager.Instance.State != ModuleManager.AppState.Off)
      {
        // Waits for the connection loop to exit, pumping UI messages (also with -headless: the
        // main window runs) so handlers it triggers on the UI thread can complete; skipped when
        // the app is already off.
        while (bgwEstablishConnections.IsBusy)
        {
          // Cancellation is requested again on every iteration while waiting, sleeping 10 ms
          // between checks.
          bgwEstablishConnections.CancelAsync();
          System.Threading.Thread.Sleep(10);
          if (SmartFrame.App.Settings.Module.HW.Clock.OnWindowThread)
          {
            System.Windows.Forms.Application.DoEvents();
          }
        }
      }

      foreach (var s in serverSocketList)
      {
        s.Close();
      }
      // Clone it to avoid deadlock!
      // The Dispose triggers the event OnClientConnectionState
      // and there is a latent dead lock.
      var myClientList = default(List<MoxaClient>);
      lock(clientListLock)
      {
        myClientList = clientList?.ToList();
      }

      try
      {
        foreach (var c in myClientList ??
                          Enumerable.Empty<MoxaClient>())
        {
          if (c != null)
            c.Close();

          // To enable dynamic deletion of
          // devices from the station configuration without going through
          // the settings dialog, we have to return the
          // connections into the connection manager.
          ConnectionManager.Instance.deregisterConnection(c);
        }
      }
      catch
      {
      }

      ClearClientList();

      ConnectionManager.Instance.deregisterConnection(this);

      serverSocketList.Clear();
      uncreatableServerSocketEndPointList.Clear();

    }

    /// <summary>
    /// Main background loop
    /// </summary>
    /// <param name="sender">The background worker object</param>
    /// <param name="e">Result of the background loop</param>
    protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
    {
      // Each pass copies the list, suspends blacklisted clients, and takes up to
      // NrCANDataPerDevice items from each client. The bus offset is added to each item's CAN
      // number, so with offset 10 an item on CAN 2 is forwarded as 12. Items from suspended
      // clients are read but dropped.
      SFDataItem buffer = null;
      var sendBuffer = new List<SFDataItem>();

      while (!this.IsBGWCancelled)
      {
        var clientListClone = default(List<MoxaClient>);
        lock(clientListLock)
        {
          clientListClone = clientList?.ToList();
        }

        if (clientListClone != null && 0 < clientListClone.Count)
        {
          try
          {
            sendBuffer.Clear ();
            for (int nr = 0; nr < clientListClone.Count; nr++)
            {
              // If the device serial is black listed we have to set
              // SuspendConnection here.
              if (ConnectionManager
                    .IsBlack(clientListClone[nr].DetectedSerialID,
                              CommunicationType.ETHERNET))
                clientListClone[nr].SuspendConnection();

              int countNrCANData = NrCANDataPerDevice;
              // The post-decrement allows exactly 500 reads per client: the check sees 500 down to
              // 1 before the count reaches 0.
              while (0 < countNrCANData-- && ! this.IsBGWCancelled
                                                           && clientListClone[nr].GetCANData (ref buffer))
              {
                buffer.CAN += settings.ChannelNrOffset;
                if (! clientListClone[nr].IsConnectionSuspended)
                  sendBuffer.Add (buffer);
              }
            }
          }
          catch (Exception ex)
          {
            ErrorManager.Exception (ex, SwitchLevel.Warning);
          }

          // Sleeps 2 ms when nothing arrived, and 50 ms when there are no clients, to avoid a busy
          // loop.
          if (sendBuffer.Count == 0)
          {
            System.Threading.Thread.Sleep(2);
          }
          else
          {
            foreach (var data in sendBuffer)
            {
              dataOutput.InsertData (data);
            }
          }
        }
        else
        {
          System.Threading.Thread.Sleep (50);
        }
      }
    }

    /// <summary>
    /// Got new data from external module; this function collects all of the
    /// incoming AccessPoints and send them back via Ethernet, so there's no
    /// need to send them back directly through the module interface. We may
    /// convert wanted data packages, modify the data suitable if possible.
    /// </summary>
    private void dataInput_GotNewDataEvent(object sender, DataEventArgs e)
    {
      // SyncAsync and ClearTXQueue events reset or deduplicate every client's output buffer before the
      // item itself is handled; the item may be null, in which case only this step runs.
      lock (clientListLock)
      {
        if (e.SyncType == SyncType.SyncAsync)
        {
          foreach (var client in clientList ?? Enumerable.Empty<MoxaClient>())
            client.RemoveSendBufferDuplicates();
        }
        else if (e.SyncType == SyncType.ClearTXQueue)
        {
          foreach (var client in clientList ?? Enumerable.Empty<MoxaClient>())
            client.ClearOutputBuffer ();
        }
      }

      // Only data item is handled here
      var dataItem = e.NewData as SFDataItem;
      if (dataItem == null)
        return;

      var canData = e.NewData as CANData;
      if (canData != null
           && canData.CanMessageType == CANMessageType.SetToDownload)
      {
        // The download id is taken before routing, so the filter in HandleClientCANData already
        // applies it to this same message.
        downloadID = canData.Data[0];
      }

      var myClientList = default(List<MoxaClient>);
      lock(clientListLock)
      {
        myClientList = clientList?.ToList();
      }
      // Clients are served one after another on the event thread, and each call can block for up
      // to 25 seconds while a send buffer drains.
      foreach (var client in myClientList ?? Enumerable.Empty<MoxaClient>())
      {
        HandleClientCANData(client, e.NewData as SFDataItem);
      }
    }

    /// <summary>
    /// Accepts data only for the client's bus: a client on Channel -1 takes bus offset+1, others
    /// take offset+Channel. Example with offset 10: Channel -1 takes CAN 11, Channel 3 takes CAN
    /// 13, and every other bus is ignored for that client.
    /// </summary>
    private void HandleClientCANData (MoxaClient client, SFDataItem data)
    {
      var canData = data as CANData;

      if ((client.Channel == -1 && data.CAN == (settings.ChannelNrOffset+1))
           || (client.Channel != -1 && data.CAN == (settings.ChannelNrOffset+client.Channel)))
      {
        // Typed CAN messages are filtered by id only for TMIB clients with CheckID; the client's
        // id is UMRRID, or NewUMRRID while UMRRID is negative.
        if (canData != null && canData.CanMessageType > CANMessageType.Undefined)
        {
          // Filter out messages that aren't for the connected Moxa device
          int id = (client.UMRRID < 0) ? client.NewUMRRID : client.UMRRID;
          
          // Actually, this is only relevant for TMIBs, UMRR sensors
          // do not behave that way. No filter here.
          if ( client.Mode == Modes.TMIBMode 
                 && settings.CheckID && id != downloadID) 
            return;

          if (canData.CanMessageType == CANMessageType.SetToDownload)
          {
            // clear output buffer before adding messages
            client.ClearOutputBuffer();
          }
        }
        else if ((client.Mode == Modes.TMIBMode && settings.CheckID) || client.Mode == Modes.UMRRMode)
        {
          if ( data.Ident == 1010
               && data.Data[0] != 255
               && client.UMRRID >= 0
               && data.Data[0] != client.UMRRID)
          {
            // This message shall be ignored!
            return;
          }
        }

        // Always deliver data
        if (!client.IsConnectionSuspended && !ConnectionManager.IsBlack(client.DetectedSerialID, CommunicationType.ETHERNET))
          client.AddCANMessageToSendBuffer(data.Clone () as SFDataItem);

        // Some message require that the send buffer to be empty before continuing
        if (canData == null)
          return;

        // Typed and error CAN messages wait until the client's buffer empties, the client
        // disconnects, or the deadline passes.
        if (canData.CanMessageType > CANMessageType.Undefined
             || canData.CanMessageType == CANMessageType.Error)
        {
          // Wait for the device to handle Moxa errors and TMIB responses
            int timeout = System.Environment.TickCount + 25000;
            while (client.BufferIsFilled && client.Connected && !ThreadUtils.TimeoutReached(timeout))
            {
              Thread.Sleep(1);
            }
        }

      }
    }

    /// <summary>
    /// Detaches every handler, waits up to about one second for the connection loop, disposes the
    /// worker, clears and disposes clients and sets clientList to null so later readers using ?.
    /// see no clients.
    /// </summary>
    public override void Dispose()
    {
      DeinitHWStatus();

      if (settings != null)
      {
        settings.PropertyChanged -= settings_PropertyChanged;
        settings.Dispose();
      }

      // Dispose this.
      if (commandInput != null)
      {
        commandInput.GotNewDataEvent -= commandInput_GotNewDataEvent;
      }

      if (dataInput != null)
      {
        dataInput.GotNewDataEvent -= dataInput_GotNewDataEvent;
      }

      if (bgwEstablishConnections != null)
      {
        if (bgwEstablishConnections.IsBusy)
        {
          bgwEstablishConnections.CancelAsync ();
          // Steps from 1000 down by 50, so at most 20 waits of 50 ms, about one second, pumping UI
          // messages outside headless mode.
          for (int nrDo = 1000; bgwEstablishConnections.IsBusy && 0<nrDo; nrDo -= 50)
          {
            if (!Program.IsHeadless)
            {
              Application.DoEvents();
            }
            Thread.Sleep(50);
          }
        }
        bgwEstablishConnections.DoWork -= bgwEstablishConnections_DoWork;

        bgwEstablishConnections.Dispose();
      }

      ConnectionManager.Instance
                       .ConnectionStatesChanged
        -= OnClientConnectionStateChanged;
      ConnectionManager.Instance
                       .BlackListChanged -= BlackListChanged;

      ClearClientList();
      lock(clientListLock)
        clientList = null;

      base.Dispose();
    }

    /// <summary>
    /// Disposes every client and empties the list, then refreshes the bus list, which is now empty,
    /// and clears all device states; clients are not deregistered from ConnectionManager here.
    /// </summary>
    private void ClearClientList()
    {
      lock (clientListLock)
      {
        foreach (var m in clientList ?? Enumerable
                                          .Empty<MoxaClient>())
        {
          m.Dispose();
        }
        clientList?.Clear();
      }
      UpdateCANBusNumbers();
      HWStatusData.ClearDeviceStateThreadSave();
    }

    /// <summary>
    /// A null or empty serial list changes nothing. Iterating a copy lets clients be removed from
    /// clientList inside the loop; bus numbers are refreshed only when at least one client was
    /// removed.
    /// </summary>
    private void ClearClientList(List<uint> snList)
    {
      if (snList is null || !snList.Any())
        return;
      bool hasAlteredList = false;
      lock (clientListLock)
      {
        foreach (var c in clientList == null ? new List<MoxaClient>() : clientList.ToList())
        {
          if (snList.Contains (c.DetectedSerialID))
          {
            hasAlteredList = true;
            clientList.Remove (c);
            ConnectionManager.DeregisterConnection (c);
            c?.Dispose();
          }
        }
      }
      if (hasAlteredList)
        UpdateCANBusNumbers();
    }

    #endregion IEstablishConnections MEMBERS

    #region IMoxaConnection MEMBERS

    public List<ConnectionState> ConnectionStates
      {
        get;
        private set;
      }

    public string ConnectionName
      {
        get { return "HW_MoxaOnCell"; }
      }

    public int NumberOfChannels
      {
        get { return 1; }
      }

    /// <summary>
    /// Always 0 and the setter ignores values, since this module exposes a single channel.
    /// </summary>
    public int ChannelIndex
      {
        get { return 0; }
        set { }
      }

    public event EventHandler ConnectionStatesChanged;

    private ConnectionState lastConnectionState;
    /// <summary>
    /// Set while UpdateConnection runs; it blocks nested UpdateConnection calls and keeps
    /// settings_PropertyChanged from reinitializing on a Mode change.
    /// </summary>
    bool isInUpdateConnection;

    /// <summary>
    /// Always mirrors state 0 into the dashboard, but raises ConnectionStatesChanged only when it
    /// differs from the last notified value; the connection loop calls it every pass, so flag
    /// changes made elsewhere are reported within about 200 ms.
    /// </summary>
    private void notifyConnectionStateChanged ()
    {
      HWStatusData.State = ConnectionStates[0];
      if (ConnectionStates[0] == lastConnectionState)
        return;

      if (ConnectionStatesChanged != null)
      {
        ConnectionStatesChanged (this, new EventArgs ());
      }

      lastConnectionState = ConnectionStates[0];
    }

    public bool IsConnectionSuspended { get; private set; }

    /// <summary>
    /// Disposes every client; clients created afterwards start suspended because
    /// SetupRemoteServerSockets and CreateUpdateTCPClient read IsConnectionSuspended.
    /// </summary>
    public void SuspendConnection ()
    {
      IsConnectionSuspended = true;
      ConnectionStates[0] |= ConnectionState.SUSPENDED;
      ClearClientList ();
    }

    /// <summary>
    /// Clears the flag and resumes only the clients currently in the list; after SuspendConnection
    /// that list is empty until clients are created again.
    /// </summary>
    public void ResumeConnection ()
    {
      IsConnectionSuspended = false;
      ConnectionStates[0] &= ~ConnectionState.SUSPENDED;
      lock (clientListLock)
      {
        foreach (var client in clientList)
        {
          client.ResumeConnection ();
        }
      }
    }

    /// <summary>
    /// Copies the given settings into this module's settings before a full close and reopen.
    /// </summary>
    public void RestartConnection (ConnectionSettings settings)
    {
      setMoxaSettings (settings);
      ReInitHW ();
    }

    /// <summary>
    /// RESTConnectionSettings and nested calls are ignored. A changed server address or port, or no
    /// listener at all, leads to a full restart. Otherwise the mode is updated and, for
    /// ConnectionSettingsClientList, each client is matched to a settings entry by serial, then by
    /// address with port for servers or channel for the others.
    /// </summary>
    public void UpdateConnection (ConnectionSettings conSettings)
    {
      if (isInUpdateConnection || conSettings is RESTConnectionSettings)
        return;
      isInUpdateConnection = true;
      try
      {
        // make sure we got the right kind of settings
        MoxaOnCellConnectionSettings settings = conSettings as MoxaOnCellConnectionSettings;
        if (settings == null)
          return;

        // if the server address or port have changed, we have to reinitialize completely
        if (settings.NetworkAddress.Addr != this.settings.IPAddress
             || settings.Port != this.settings.Port
             || !serverSocketList.Any ())
        {
          LogFileManager.LogDebug("Full reinit", SwitchLevel.Verbose);
          RestartConnection (conSettings);
          return;
        }

        this.settings.Mode = ConnectionSettingsClientList.translateMode (settings.Mode);

        var clientConnectionsSettings = conSettings as ConnectionSettingsClientList;
        if (clientConnectionsSettings == null)
          return; // nothing to be updated.

        List<MoxaClient> clientsToRemove = new List<MoxaClient> ();
        var clientListClone = default(List<MoxaClient>);
        lock (clientListLock)
        {
          clientListClone = new List<MoxaClient> (clientList);
          // remove and add clients according to the client list
          foreach (MoxaClient client in clientListClone)
          {
            // try to find a matching settings element for this client
            var newSettingsElem = clientConnectionsSettings.Clients.FirstOrDefault (a => a.DeviceSerial == client.DetectedSerialID);

            // No serial number consider old style connection matching.
            if (newSettingsElem == null)
            {
              if (client.IsServer)
                 newSettingsElem = clientConnectionsSettings.Clients.FirstOrDefault (a => !a.IsClient
                                                                                && a.NetworkAddress == client.NetworkAddress.Addr
                                                                                && a.Port == client.Port);
              else
                newSettingsElem = clientConnectionsSettings.Clients.FirstOrDefault (a => a.IsClient
                                                                                 && a.NetworkAddress == client.NetworkAddress.Addr
                                                                                 && a.Channel == client.Channel);
            }
            if (newSettingsElem != null)
            {
              // if the role (client or server) didn't change and the IP matches, check if we only have to update the bus offset
              if (newSettingsElem.IsClient
                  && newSettingsElem.IsClient != client.IsServer
                  && client.NetworkAddress.Addr == newSettingsElem.NetworkAddress
                  && (newSettingsElem.IsClient || client.Port == newSettingsElem.Port)
                  && client.ModeMatches(newSettingsElem.Mode))
              {
                // just update the bus offset, the connection doesn't have to be closed
                client.Channel = newSettingsElem.Channel;
              }
              else
              {
                clientsToRemove.Add (client);
              }
            }
            else
              if (isInUpdateConnection && !client.IsServer && client.ModeMatches(this.settings.Mode))
              {
                // In TMIBv2Mode an unmatched kept client gets the next free bus number, searched
                // from its remote port among the current buses.
                if (this.settings.Mode == Modes.TMIBv2Mode)
                {
                  client.Channel = CalcUtil.GetNextFree(client.RemoteEndPoint.Port,
                                                        clientListClone.Select(a => a.Channel));
                }
                clientsToRemove.Remove (client);
              }
              else
              {
                clientsToRemove.Add (client);
              }
          } // foreach client

          // update bus offset HERE!
          this.settings.ChannelNrOffset = (byte)settings.BusOffset;

          // close unneeded connections
          foreach (MoxaClient client in clientsToRemove)
          {
            // Removed clients are logged with their address and port before RemoveDevice closes
            // and disposes them.
            LogFileManager.LogDebug (string.Format ("Remove {0}:{1}", client.NetworkAddress, client.Port), SwitchLevel.Verbose);
            RemoveDevice (client);
          }

          // update connection settings
          updateConnectionList (clientConnectionsSettings.Clients);
          // create new connections
          SetupClientSockets ();
        }
      }
      finally
      {
        isInUpdateConnection = false;
      }
    }

    /// <summary>
    /// Applies the passed connection settings to the MoxaOnCellSettings of this object.
    /// </summary>
    /// <param name="settings">the connection settings you want to apply</param>
    private void setMoxaSettings (ConnectionSettings settings)
    {
      // Only MoxaOnCellConnectionSettings is applied; address, port, offset and mode change only
      // when a network address is present, and the port and offset are narrowed to ushort and
      // byte.
      var moxaSettings = settings as MoxaOnCellConnectionSettings;
      if (moxaSettings != null)
      {
        if (null != moxaSettings.NetworkAddress)
        {
          this.settings.IPAddress = moxaSettings.NetworkAddress.Addr;
          this.settings.Port = (ushort)moxaSettings.Port;
          this.settings.ChannelNrOffset = (byte)moxaSettings.BusOffset;
          this.settings.Mode = ConnectionSettingsClientList.translateMode (moxaSettings.Mode);
        }
        if (settings is ConnectionSettingsClientList)
        {
          updateConnectionList ((settings as ConnectionSettingsClientList).Clients);
        }
      }
    }

    /// <summary>
    /// Stores a new list without UDPMode entries, so no settings entry can ever produce a UDP
    /// client.
    /// </summary>
    private void updateConnectionList (List<MoxaAsServerSettings> predefinedConnections)
    {
      settings.MoxaConnectionSettingsList
       =  new List<MoxaAsServerSettings> (
               predefinedConnections.Where (mss => mss.Mode != Modes.UDPMode));
    }

    /// <summary>
    /// Builds a snapshot of the current server address, port, offset, mode and a copy of the client
    /// list; any exception yields null instead of a partial result.
    /// </summary>
    public ConnectionSettings GetConnectionSettings ()
    {
      try
      {
      return new ConnectionSettingsClientList (settings.ChannelNrOffset,
        HMIConverter.getNetworkAddress (settings.IPAddress, NetworkAddress.DNSDefault), settings.Port,
        ConnectionSettingsClientList.translateMode (settings.Mode))
        {
          Clients = new List<MoxaAsServerSettings> (settings.MoxaConnectionSettingsList)
        };
      }
      catch {}
      return null;
    }
    #endregion IMoxaConnection MEMBERS
  }
}
