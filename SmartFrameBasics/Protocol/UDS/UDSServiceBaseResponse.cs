namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Base of all UDS responses: keeps the addressing, while each service writes and reads its
    /// own bytes.
    /// </summary>
    public abstract class UDSServiceBaseResponse : IUDSResponse
    {
        public abstract ServiceIDs ServiceID { get; }

        public MessageTypes MessageType { get; set; }

        public ushort SourceAddress { get; set; }

        public ushort TargetAddress { get; set; }

        public TargetAddressTypes TargetAddressType { get; set; }

        public ushort RemoteAddress { get; set; }

        public int Bus { get; set; }

        public abstract byte[] GetData();

        public abstract void SetData(byte[] source);

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X}", this.ServiceID);
        }
    }
}
