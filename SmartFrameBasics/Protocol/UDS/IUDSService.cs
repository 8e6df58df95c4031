/*
 * Base of every UDS service: raw byte data, 16-bit addressing, and its service ID.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IUDSService : IGetData<byte[]>, ISetData<byte[]>, IUDSAddressing<ushort>
  {
    ServiceIDs ServiceID { get; }
  }
}
