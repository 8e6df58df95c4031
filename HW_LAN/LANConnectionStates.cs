namespace SmartFrame.Modules.HW.LAN
{
    /// <summary>
    /// Connection States
    /// </summary>
    internal enum LANConnectionStates
    {
        /// <summary>
        /// Not connected to Target
        /// </summary>
        NotConnected = 0,

        /// <summary>
        /// Connected to Target
        /// </summary>
        Connected = 1,

        /// <summary>
        /// Connection lost - no connection to Target
        /// </summary>
        ConnectionLost = 2,

        /// <summary>
        /// Not data was received from Target
        /// </summary>
        NoData = 3
    }
}
