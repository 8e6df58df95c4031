namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// CAN frame as the LAN CAN protocol carries it.
    /// </summary>
    public struct LANCANMessage
    {
        public uint Ident;
        public uint DataLength;
        public byte[] Data;
        public uint TimeStamp;
        /// <summary>
        /// Index of the LAN client the frame goes to or came from.
        /// </summary>
        public int ClientID;
    }
}
