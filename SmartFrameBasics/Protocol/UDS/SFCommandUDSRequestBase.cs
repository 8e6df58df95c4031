/*
 * Holds the bus, message type and address fields that every command request shares. Its ToString
 * falls back to object's type name, so subclasses override it.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public abstract class SFCommandUDSRequestBase : ISFCommandUDSRequest
    {
        public int Bus { get; set; }

        public MessageTypes MessageType { get; set; }

        public ushort RemoteAddress { get; set; }

        public ushort SourceAddress { get; set; }

        public ushort TargetAddress { get; set; }

        public TargetAddressTypes TargetAddressType { get; set; }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
