/*
 * Addressing that is generic over the address width: byte on CAN frames, ushort on UDS services
 * and commands, plus message kind, physical or functional targeting, remote address and bus.
 */
namespace SmartFrame.Basic.Protocol
{
  public interface IUDSAddressing<TAddress>
  {
    MessageTypes MessageType { get; set; }
    TAddress SourceAddress { get; set; }
    TAddress TargetAddress { get; set; }
    TargetAddressTypes TargetAddressType { get; set; }
    TAddress RemoteAddress { get; set; }
    int Bus { get; set; }
  }

  public enum MessageTypes : byte
  {
    Diagnostics = 0,
    RemoteDiagnostics = 1
  }
  
  public enum TargetAddressTypes : byte
  {
    Physical = 0,
    Functional = 1
  }
}
