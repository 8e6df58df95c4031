namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// Port IDs of the port data messages (PortDataProtocolHeader.PortID).
    /// </summary>
    public static class MsgIDCodes
    {
        /// <summary>
        /// Port 46: sensor instructions (PortDataProtocolMessage_046).
        /// </summary>
        public const uint MsgID046 = 46;
    }
}
