namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Base of all UDS requests: keeps the addressing and the suppress-positive-response flag,
    /// while each service writes and reads its own bytes.
    /// </summary>
    public abstract class UDSServiceBaseRequest : IUDSRequest
    {
        public abstract ServiceIDs ServiceID { get; }

        public MessageTypes MessageType { get; set; }

        public ushort SourceAddress { get; set; }

        public ushort TargetAddress { get; set; }

        public TargetAddressTypes TargetAddressType { get; set; }

        public ushort RemoteAddress { get; set; }

        public int Bus { get; set; }

        public bool SuppressPositiveResponse { get; set; }

        public abstract byte[] GetData();

        public abstract void SetData(byte[] source);

        /// <summary>
        /// Takes over the addressing of the SmartFrame command; services override this to copy
        /// their own fields as well.
        /// </summary>
        public virtual void SetData(ISFCommandUDSRequest sfRequest)
        {
            Helper.CopyAddressing(sfRequest, this);
        }

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} SPRMIB:{1}", this.ServiceID, this.SuppressPositiveResponse);
        }
    }
}
