/*
 * Request and reply that open a download to the unit.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IRequestDownload : IUDSRequest
  {
    byte DataFormatIdentifier { get; set; }
    /// <summary>
    /// In UDS, the high nibble gives the byte count of MemorySize and the low nibble that of
    /// MemoryAddress, so 0x44 means four bytes each.
    /// </summary>
    byte AddressAndLengthFormatIdentifier { get; set; }
    byte[] MemoryAddress { get; }
    byte[] MemorySize { get; }
  }

  public interface IRequestDownloadPositiveResponse : IUDSResponse
  {
    byte LengthFormatIdentifier { get; set; }
    byte[] MaxNumberOfBlockLength { get; }
  }
}
