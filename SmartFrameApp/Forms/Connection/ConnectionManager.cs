/*
 * Keeps one shared registry of connections, the bus channels each one covers, a
 * per-communication-type blacklist of serial numbers and a channel-to-sensor map. Static members
 * forward to the lazily created Instance, whose lower-case methods do the work under three locks:
 * lockConnections for Connections, lockChannels for channelMapping and blackListsGate for
 * blackLists, with lockConnections taken first when both are held. ProxyConnection objects are
 * matched by ID, so a copy with the same ID stands for the registered object. Events about changes
 * are raised only after the lock that guarded the change is released.
 */
namespace SmartFrame.App.Forms.Connection
{
    #region usings

    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;

    using SmartFrame.App.Manager;


    using Unit = SmartFrame.Unit;

    #endregion  

    public class ConnectionManager
    {
        #region Constants and Fields

        internal static string ModuleName = nameof(ConnectionManager);
        private static ConnectionManager instance;
        /// <summary>
        /// Guards blackLists; every blacklist read or write takes this lock.
        /// </summary>
        private object blackListsGate = new object();

        /// <summary>
        /// Types with no entry, or whose list emptied, have no key at all, because paintItWhite and
        /// resetBlackList remove the key.
        /// </summary>
        private Dictionary<CommunicationType, List<uint>> blackLists = new Dictionary<CommunicationType, List<uint>>();

        /// <summary>
        /// Guards channelMapping; taken inside lockConnections by the register, deregister and
        /// update paths.
        /// </summary>
        private object lockChannels = new object();
        private object lockConnections = new object();

        #endregion

        private ConnectionManager()
        {
            this.channelMapping = new Dictionary<int, List<IConnection>>();
            this.sensorMapping = new Dictionary<int, List<int>>();
            lock (this.lockConnections)
            {
                this.Connections = new List<IConnection>();
            }
        }

        #region Public Properties

        /// <summary>
        /// Created on first access; the constructor is private, so this is the only way to get an
        /// instance.
        /// </summary>
        public static ConnectionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConnectionManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Channels that have at least one connection mapped; keys left with an empty list are
        /// skipped.
        /// </summary>
        public static IEnumerable<int> RegisteredChannels => from a in Instance.channelMapping where a.Value.Count > 0 select a.Key;

        public List<IConnection> Connections { get; private set; }

        /// <summary>
        /// Maps each channel number to the connections covering it; more than one entry in a list
        /// means overlapping connections.
        /// </summary>
        public Dictionary<int, List<IConnection>> channelMapping { get; private set; }

        public Dictionary<int, List<int>> sensorMapping { get; set; }

        /// <summary>
        /// When set, GetAvailableComPorts asks this callback for port names instead of the local
        /// machine.
        /// </summary>
        public static Func<List<string>> GetComPortsCallback { get; set; }

        #endregion

        #region Public Methods and Operators

        public static void AddSensorToMapping(int channel, int sensorID)
        {
            Instance.addSensorToMapping(channel, sensorID);
        }

        /// <summary>
        /// Combines several states into one: OPEN, INITIALIZED and NOMESSAGES survive only if every
        /// state has them, while SMARTCORE_DATA_RECEIVED and ERROR are set if any state has them.
        /// Example: [OPEN|INITIALIZED, OPEN|ERROR] gives OPEN|ERROR. A null or empty input gives
        /// ERROR alone.
        /// </summary>
        public static ConnectionState CombineStates(IEnumerable<ConnectionState> states)
        {
            var ret = ConnectionState.NONE;
            // there's at least one state
            if (states != null && states.Any())
            {
                if (states.All(a => a.HasFlag(ConnectionState.OPEN)))
                {
                    ret |= ConnectionState.OPEN;
                }

                if (states.All(a => a.HasFlag(ConnectionState.INITIALIZED)))
                {
                    ret |= ConnectionState.INITIALIZED;
                }

                if (states.All(a => a.HasFlag(ConnectionState.NOMESSAGES)))
                {
                    ret |= ConnectionState.NOMESSAGES;
                }

                if (states.Any(a => a.HasFlag(ConnectionState.SMARTCORE_DATA_RECEIVED)))
                {
                    ret |= ConnectionState.SMARTCORE_DATA_RECEIVED;
                }

                if (states.Any(a => a.HasFlag(ConnectionState.ERROR)))
                {
                    ret |= ConnectionState.ERROR;
                }
            }
            else
            {
                ret = ConnectionState.ERROR;
            }
            return ret;
        }

        public static bool DeregisterConnection(IConnection connection)
        {
            return Instance.deregisterConnection(connection);
        }

        public static bool DeregisterConnection(Guid id)
        {
            return Instance.deregisterConnection(id);
        }

        public static List<uint> GetBlackList(CommunicationType forType)
        {
            return Instance.getBlackList(forType);
        }

        public static IEnumerable<TConn> GetAllConnections<TConn>()
        {
            // Filters the live Connections list lazily and without a lock, so the result reflects
            // the list at the moment it is enumerated.
            return Instance.Connections.Where(a => a is TConn).Cast<TConn>();
        }

        /// <summary>
        /// Callback results are returned as given. Local port names are sorted. If the callback
        /// throws, the error is logged as a warning and an empty list is returned instead of
        /// falling back to local ports.
        /// </summary>
        public static List<string> GetAvailableComPorts()
        {
            if (GetComPortsCallback != null)
            {
                try
                {
                    return GetComPortsCallback();

                }
                catch (Exception e)
                {
                    ErrorManager.Exception(e, "Could not get available serial ports from service.", SwitchLevel.Warning);
                    return new List<string>();
                }
            }
            return SerialPort.GetPortNames().OrderBy(a => a).ToList();
        }

        /// <summary>
        /// Returns a new list of the connections on one bus that are TConn, or an empty list if the
        /// bus is unmapped.
        /// </summary>
        public static List<TConn> GetAllConnections<TConn>(int bus) where TConn : IConnection
        {
            var ret = new List<TConn>();
            if (Instance.channelMapping.ContainsKey(bus))
            {
                foreach (var conn in Instance.channelMapping[bus].OfType<TConn>())
                {
                    ret.Add(conn);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first TConn on the bus, or the default (null) when the bus is unmapped or
        /// holds no such connection.
        /// </summary>
        public static TConn GetConnection<TConn>(int bus) where TConn : IConnection
        {
            if (!Instance.channelMapping.ContainsKey(bus))
            {
                return default(TConn);
            }
            return (TConn)Instance.channelMapping[bus].FirstOrDefault(a => a is TConn);
        }

        public static bool IsBlack(uint SN, CommunicationType forType)
        {
            return Instance.isBlack(SN, forType);
        }

        public static void PaintItBlack(uint Sn, CommunicationType forType)
        {
            Instance.paintItBlack(Sn, forType);
        }

        public static void PaintItWhite(uint Sn, CommunicationType forType)
        {
            Instance.paintItWhite(Sn, forType);
        }

        public static bool RegisterConnection(IConnection connection)
        {
            return Instance.registerConnection(connection);
        }

        public static void RemoveSensorFromMapping(int channel, int sensorID)
        {
            Instance.removeSensorFromMapping(channel, sensorID);
        }

        public static void ResetBlackList(CommunicationType forType = CommunicationType.UNDEFINED)
        {
            Instance.resetBlackList(forType);
        }

        public static bool UpdateConnection(IConnection connection)
        {
            return Instance.updateConnectionChannels(connection);
        }

        public static bool UpdateConnectionState(ProxyConnection connection)
        {
            return Instance.updateConnectionState(connection);
        }

        public event EventHandler<ConnectionChangedOperation> ConnectionChanged;

        public event EventHandler ConnectionStatesChanged;
        
        public event AliveConnectionStatusEventHandler AliveConnectionStatus;
        public event BlackListChangedHandler BlackListChanged;


        #endregion

        #region Public EventHandler Delegates

        /// <summary>
        /// Lets connections report liveness through the shared instance; the sender is passed on
        /// unchanged.
        /// </summary>
        public void NotifyAliveConnectionStatus(IConnection sender, AliveConnectionStatusEventArgs e)
        {
            this.AliveConnectionStatus?.Invoke(sender, e);
        }

        public delegate void AliveConnectionStatusEventHandler(object sender, AliveConnectionStatusEventArgs e);

        public delegate void BlackListChangedHandler(Dictionary<CommunicationType, List<uint>> sender, EventArgs e);


        /// <summary>
        /// Carries one liveness report. Bus defaults to the client ID itself when no non-negative
        /// bus is given: bus -1 with clientID 7 gives Bus 7.
        /// </summary>
        public class AliveConnectionStatusEventArgs : EventArgs
        {
            public AliveConnectionStatusEventArgs(uint clientID, ConnectionState status, int bus = -1)
            {
                this.ClientID = clientID;
                this.SerialNumber = Unit.ID2SN(clientID);
                this.Bus = 0 > bus ? (int)clientID : bus;
                this.Status = status;
            }

            public uint ClientID { get; set; }
            public uint SerialNumber { get; set; }
            public int Bus { get; set; }
            public ConnectionState Status { get; set; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Rejects null and duplicates: proxies by ID, other connections through List.Contains. A
        /// connection with ChannelIndex -1 gets the first free block large enough for its
        /// NumberOfChannels. The state handler is hooked before the connection is added and mapped.
        /// Both notifications fire after the lock, first StateChanged and then Register.
        /// </summary>
        public bool registerConnection(IConnection connection)
        {
            if (connection == null)
            {
                return false;
            }

            lock (this.lockConnections)
            {
                if (connection is ProxyConnection)
                {
                    var proxy = connection as ProxyConnection;
                    if ((from a in this.Connections where a is ProxyConnection
                         where ((ProxyConnection)a).ID == proxy.ID
                         select a).Any())
                    {
                        return false;
                    }
                }

                if (this.Connections.Contains(connection))
                {
                    return false;
                }

                if (connection.ChannelIndex == -1)
                {
                    connection.ChannelIndex = this.getFreeChannelIndex(connection.NumberOfChannels);
                }

                connection.ConnectionStatesChanged += OnConnectionStatesChanged;
                this.Connections.Add(connection);
                this.addConnectionToChannelMapping(connection);
            }

            this.notifyConnectionStateChanged(connection, null);
            this.NotifyConnectionChanged(connection, ConnectionChangedOperation.Register);
            return true;
        }

        /// <summary>
        /// Adds the connection to every channel from ChannelIndex to ChannelIndex +
        /// NumberOfChannels - 1, creating lists as needed and skipping channels it is already on.
        /// Example: index 4 with 2 channels maps channels 4 and 5.
        /// </summary>
        private void addConnectionToChannelMapping(IConnection connection)
        {
            lock (this.lockChannels)
            {
                if (connection.ChannelIndex == -1)
                {
                    connection.ChannelIndex = this.getFreeChannelIndex(connection.NumberOfChannels);
                }

                for (var i = connection.ChannelIndex; i < (connection.ChannelIndex + connection.NumberOfChannels); i++)
                {
                    if (!this.channelMapping.ContainsKey(i))
                    {
                        this.channelMapping.Add(i, new List<IConnection>());
                    }

                    if (!this.channelMapping[i].Contains(connection))
                    {
                        this.channelMapping[i].Add(connection);
                    }
                }
            }
        }

        /// <summary>
        /// Checks, recursively, that the nrChannels channels starting at index are unmapped or have
        /// empty lists. Any index above the highest key counts as free, which also ends the
        /// recursion. The caller must ensure channelMapping is not empty, since Max throws on an
        /// empty collection.
        /// </summary>
        private bool ChannelsAreFree(int index, int nrChannels)
        {
            if (index > this.channelMapping.Keys.Max())
            {
                return true;
            }
            var ret = true;
            if (this.channelMapping.ContainsKey(index))
            {
                ret = (this.channelMapping[index].Count == 0);
            }

            if (nrChannels == 1)
            {
                return ret;
            }

            return ret && this.ChannelsAreFree(++index, --nrChannels);
        }

        private bool channelMappingIsOverlapping()
        {
            lock (this.lockChannels)
            {
                return this.channelMapping.Values.Any(a => a.Count > 1);
            }
        }

        /// <summary>
        /// A proxy argument is replaced by the registered proxy with the same ID, so unsubscribing
        /// and removal act on the stored object. Other connections are not checked for membership,
        /// so they return true and raise Deregister whether or not they were registered.
        /// </summary>
        public bool deregisterConnection(IConnection connection)
        {
            if (connection == null)
            {
                return false;
            }

            lock (this.lockConnections)
            {
                if (connection is ProxyConnection)
                {
                    var proxy = connection as ProxyConnection;
                    connection = (from a in this.Connections where a is ProxyConnection
                                  where ((ProxyConnection)a).ID == proxy.ID
                                  select a).FirstOrDefault();
                    if (connection == null)
                    {
                        return false;
                    }
                }

                connection.ConnectionStatesChanged -= OnConnectionStatesChanged;
                this.removeConnectionFromChannelMapping(connection);
                this.Connections.Remove(connection);
            }

            this.NotifyConnectionChanged(connection, ConnectionChangedOperation.Deregister);
            return true;
        }

        /// <summary>
        /// Looks up the proxy under the lock, then releases the lock before delegating, because the
        /// overload takes the lock again; an unknown ID yields null and returns false.
        /// </summary>
        public bool deregisterConnection(Guid id)
        {
            IConnection conn = null;
            lock (this.lockConnections)
            {
                conn = this.Connections.FirstOrDefault(a => (a is ProxyConnection) && (a as ProxyConnection).ID == id);
            }
            return this.deregisterConnection(conn);

        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored list. UNDEFINED and VIRTUAL never
        /// have a blacklist.
        /// </summary>
        private List<uint> getBlackList(CommunicationType forType)
        {
            lock (this.blackListsGate)
            {
                if (forType == CommunicationType.UNDEFINED || CommunicationType.VIRTUAL == forType || !this.blackLists.ContainsKey(forType) || this.blackLists[forType] == null)
                {
                    return new List<uint>();
                }

                return this.blackLists[forType].ToList();

            }
        }

        /// <summary>
        /// With an empty mapping the answer is 0. Otherwise it scans indexes below the highest key
        /// for a free block and falls back to one past that key. Example: keys {0,1,4,5} and 2
        /// channels: 0 and 1 are taken, 2 and 3 are free, so the result is 2.
        /// </summary>
        private int getFreeChannelIndex(int nrChannels)
        {
            if (this.channelMapping.Count == 0)
            {
                return 0;
            }

            for (var i = 0; i < this.channelMapping.Keys.Max(); i++)
            {
                if (this.ChannelsAreFree(i, nrChannels))
                {
                    return i;
                }
            }
            return this.channelMapping.Keys.Max() + 1;
        }

        /// <summary>
        /// Gives false for UNDEFINED, for VIRTUAL and for types without a list.
        /// </summary>
        private bool isBlack(uint SN, CommunicationType forType)
        {
            lock (this.blackListsGate)
            {
                return forType != CommunicationType.UNDEFINED && CommunicationType.VIRTUAL != forType && this.blackLists.ContainsKey(forType) && null != this.blackLists[forType] && this.blackLists[forType].Contains(SN);

            }
        }

        /// <summary>
        /// Passes the live dictionary as the sender, so handlers see it without blackListsGate
        /// held.
        /// </summary>
        private void NotifyBlackListChanged(EventArgs e)
        {
            this.BlackListChanged?.Invoke(this.blackLists, e);
        }

        /// <summary>
        /// Raises ConnectionStatesChanged and then ConnectionChanged with StateChanged. A sender
        /// that is not an IConnection reaches the second event as null.
        /// </summary>
        private void notifyConnectionStateChanged(object sender, EventArgs e)
        {
            this.ConnectionStatesChanged?.Invoke(sender, e);
            this.NotifyConnectionChanged(sender as IConnection, ConnectionChangedOperation.StateChanged);
        }

        /// <summary>
        /// Ignores UNDEFINED and VIRTUAL. Creates the list on first use. A serial number already
        /// listed returns early, so the change event fires only when something was added.
        /// </summary>
        private void paintItBlack(uint SN, CommunicationType forType)
        {
            lock (this.blackListsGate)
            {
                if (forType == CommunicationType.UNDEFINED || CommunicationType.VIRTUAL == forType)
                {
                    return;
                }

                if (!this.blackLists.ContainsKey(forType) || this.blackLists[forType] == null)
                {
                    this.blackLists[forType] = new List<uint>() { SN };
                }
                else if (this.blackLists[forType].Contains(SN)){
                    return;
                }
                else
                {
                    this.blackLists[forType].Add(SN);
                }
            }
            this.NotifyBlackListChanged(new EventArgs());
        }

        private void NotifyConnectionChanged(IConnection source, ConnectionChangedOperation operation)
        {
            this.ConnectionChanged?.Invoke(source, operation);
        }

        /// <summary>
        /// Removes the key once its list empties, which keeps the rule that a present key has a
        /// non-empty list. Nothing listed means no event.
        /// </summary>
        private void paintItWhite(uint SN, CommunicationType forType)
        {
            lock (this.blackListsGate)
            {
                if (!this.blackLists.ContainsKey(forType) || this.blackLists[forType] == null  || !this.blackLists[forType].Contains(SN))
                {
                    return;
                }
                this.blackLists[forType].Remove(SN);
                if (!this.blackLists[forType].Any())
                {
                    this.blackLists.Remove(forType);
                }
            }
            this.NotifyBlackListChanged(new EventArgs());
        }

        /// <summary>
        /// Subscribed to every registered connection; forwards its state changes to the manager's
        /// listeners.
        /// </summary>
        private void OnConnectionStatesChanged(object sender, EventArgs e)
        {
            this.notifyConnectionStateChanged(sender, e);
        }

        /// <summary>
        /// Takes the connection out of every channel list, then drops keys left empty so those
        /// channels count as free again. The keys are copied first because a dictionary cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private void removeConnectionFromChannelMapping(IConnection connection)
        {
            lock (this.lockChannels)
            {
                foreach (var list in this.channelMapping.Values)
                {
                    if (list.Contains(connection))
                    {
                        list.Remove(connection);
                    }
                }

                var forRemoval =
                    (from a in this.channelMapping where a.Value.Count == 0 select a.Key).ToList();
                foreach (var index in forRemoval)
                {
                    this.channelMapping.Remove(index);
                }

            }

        }

        /// <summary>
        /// UNDEFINED clears every type; any other value clears only that type. The keys are copied
        /// before removal, and the event fires even when nothing was removed.
        /// </summary>
        private void resetBlackList(CommunicationType forType)
        {
            lock (this.blackListsGate)
            {
                foreach (var key in this.blackLists.Keys.ToArray())
                {
                    if (forType == CommunicationType.UNDEFINED || key == forType)
                    {
                        this.blackLists.Remove(key);
                    }
                }
            }
            this.NotifyBlackListChanged(new EventArgs());
        }

        /// <summary>
        /// For a proxy, the registered instance takes the incoming ChannelIndex before remapping.
        /// The connection is unmapped and then mapped again so that channels it no longer covers
        /// are released. If ChannelIndex is -1, addConnectionToChannelMapping picks a free block.
        /// </summary>
        public bool updateConnectionChannels(IConnection connection)
        {
            if (connection == null)
            {
                return false;
            }

            lock (this.lockConnections)
            {
                if (connection is ProxyConnection)
                {
                    var proxy = connection as ProxyConnection;
                    connection = (from a in this.Connections where a is ProxyConnection
                                  where ((ProxyConnection)a).ID == proxy.ID
                                  select a).FirstOrDefault();

                    if (connection == null)
                    {
                        return false;
                    }
                    connection.ChannelIndex = proxy.ChannelIndex;

                }
                if (!this.Connections.Contains(connection))
                {
                    return false;
                }
                this.removeConnectionFromChannelMapping(connection);
                this.addConnectionToChannelMapping(connection);
            }
            this.NotifyConnectionChanged(connection, ConnectionChangedOperation.Update);
            return true;
        }

        /// <summary>
        /// Returns false without an event when the ID is unknown, the incoming states are empty or
        /// they equal the stored ones. An empty stored list takes all incoming states; otherwise
        /// only overlapping positions are overwritten. Example: stored [OPEN, OPEN, ERROR] with
        /// incoming [ERROR] becomes [ERROR, OPEN, ERROR]. The event's sender is the incoming proxy,
        /// not the stored one.
        /// </summary>
        public bool updateConnectionState(ProxyConnection connection)
        {
            if (connection == null)
            {
                return false;
            }
            lock (this.lockConnections)
            {
                var conn = (from a in this.Connections where a is ProxyConnection
                            where ((ProxyConnection)a).ID == connection.ID
                            select a).FirstOrDefault() as ProxyConnection;
                if (conn == null)
                {
                    return false;
                }

                if (conn.ConnectionStates.SequenceEqual(connection.ConnectionStates) || connection.ConnectionStates.Count == 0)
                {
                    return false;
                }

                if (conn.ConnectionStates.Count == 0)
                {
                    conn.ConnectionStates.AddRange(connection.ConnectionStates);
                }
                else
                {
                    for (var i = 0; i < conn.ConnectionStates.Count && i < connection.ConnectionStates.Count; i++)
                    {
                        conn.ConnectionStates[i] = connection.ConnectionStates[i];
                    }
                }

            }


            this.notifyConnectionStateChanged(connection, EventArgs.Empty);
            return true;
        }

        #endregion

        #region State

        /// <summary>
        /// Uses the first connection whose ChannelIndex equals the channel exactly and reports its
        /// first state; with no match or no states it reports ERROR. Reads Connections without a
        /// lock.
        /// </summary>
        public ConnectionState GetChannelState(int iChnIndex)
        {
            var conn = this.Connections.FirstOrDefault(a => a.ChannelIndex == iChnIndex);
            return conn != null && conn.ConnectionStates.Count > 0 ? conn.ConnectionStates[0] : ConnectionState.ERROR;
        }

        public Type GetChannelType(int iChnIndex)
        {
            var conn = this.Connections.FirstOrDefault(a => a.ChannelIndex == iChnIndex);
            return conn?.GetType();
        }

        /// <summary>
        /// Finds the channel's offset inside each connection's range. Example: ChannelIndex 4 with
        /// channel 5 gives offset 1, which reads ConnectionStates[1]. The first RS485 connection
        /// covering the channel decides the result at once through CheckRS485PortForChannel. Other
        /// connections count as active when OPEN without NOMESSAGES or ERROR; otherwise the search
        /// continues.
        /// </summary>
        public bool IsChannelActiv(int iChnIndex)
        {
            foreach (var conn in this.Connections)
            {
                var index = iChnIndex - conn.ChannelIndex;
                if (0 <= index && index <= conn.NumberOfChannels)
                {
                    if (index >= conn.ConnectionStates.Count)
                    {
                        continue;
                    }

                    var state = conn.ConnectionStates[index];
                    if (conn is IRS485Connection)
                    {
                        return CheckRS485PortForChannel(iChnIndex);
                    }
                    else if (state.HasFlag(ConnectionState.OPEN) && !state.HasFlag(ConnectionState.NOMESSAGES) && !state.HasFlag(ConnectionState.ERROR))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Active only if a serial-port RS485 connection starts exactly at this channel and its
        /// first state is OPEN without NOMESSAGES or ERROR.
        /// </summary>
        private bool CheckRS485PortForChannel(int iChnIndex)
        {
            foreach (var conn in this.Connections)
            {
                if (conn is IRS485SerialPortConenction)
                {
                    if (iChnIndex == conn.ChannelIndex && conn.ConnectionStates.Count > 0)
                    {
                        var state = conn.ConnectionStates[0];
                        if (state.HasFlag(ConnectionState.OPEN) && !state.HasFlag(ConnectionState.NOMESSAGES) && !state.HasFlag(ConnectionState.ERROR))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Sensor Mapping

        /// <summary>
        /// Takes no lock and allows duplicates, so adding the same sensor twice lists it twice.
        /// </summary>
        public void addSensorToMapping(int channel, int sensorID)
        {
            if (!this.sensorMapping.ContainsKey(channel))
            {
                this.sensorMapping.Add(channel, new List<int>());
            }
            this.sensorMapping[channel].Add(sensorID);
        }

        /// <summary>
        /// Removes one occurrence; an emptied list stays under its channel key.
        /// </summary>
        public void removeSensorFromMapping(int channel, int sensorID)
        {
            if (this.sensorMapping.ContainsKey(channel))
            {
                this.sensorMapping[channel].Remove(sensorID);
            }
        }

        #endregion
    }
}
