/*
 * Defines the CAN transport types: addressing modes, flow-control statuses, frame types, and a
 * frame contract that adds type and length to byte data, payload and byte-sized addressing.
 */
namespace SmartFrame.Basic.Protocol.DoCAN
{
  public enum DoCANAddressingTypes
  {
    Normal = 0,
    NormalFixed = 1,
    Extended = 2,
    Mixed = 3
  }

  public enum FlowStatus : byte
  {
    ContinueToSend = 0,
    Wait = 1,
    Overflow = 2
  }
  
  public enum FrameTypes : byte
  {
    SingleFrame = 0,
    FirstFrame = 1,
    ConsecutiveFrame = 2,
    FlowControl = 3,
    MultiFrame = 255
  }
  
  public interface ICANFrame : IGetData<byte[]>, ISetData<byte[]>, IGetPayload<byte[]>, IUDSAddressing<byte>
  {
    FrameTypes Type { get; }
    int Length { get; }
  }

}
