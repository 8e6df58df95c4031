/*
 * Request and reply that write one identifier's data; the reply echoes only the identifier,
 * standard or custom.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IWriteDataByIdentifer : IUDSRequest
  {
    DataIdentifier DataIdentifier { get; set; }
    ushort CustomDataIdentifier { get; set; }
    byte[] DataRecord { get; set; }
  }

  public interface IWriteDataByIdentifierPositiveResponse : IUDSResponse
  {
    DataIdentifier DataIdentifier { get; set; }
    ushort CustomDataIdentifier { get; set; }
  }
}
