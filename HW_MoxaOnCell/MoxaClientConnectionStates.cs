namespace SmartFrame.Modules.HW.MoxaOnCell
{
    /// <summary>
    /// Connection state of MOXAClient
    /// </summary>
    public enum MoxaClientConnectionStates
    {
        /// <summary>
        /// No connection
        /// </summary>
        NotConnected,
        /// <summary>
        /// Connected and transfers data
        /// </summary>
        Connected,
        /// <summary>
        /// Try to connect
        /// </summary>
        TryingToConnect,
        /// <summary>
        /// A match is in progress, but data is no more sent
        /// </summary>
        ConnectionLost,
        /// <summary>
        /// Connected but no data received
        /// </summary>
        NoData,
        // States of the SMS Ethernet (UDP) clients.
        Not_Assigned,
        Assigned,
        Established,
        Online,
        Offline,
        SocketErrorState
    }
}
