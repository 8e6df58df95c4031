/*
 * Request and reply that close a download; both carry an optional parameter record of raw bytes.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IRequestTransferExit : IUDSRequest
  {
    byte[] TransferRequestParameterRecord { get; set; }
  }

  public interface IRequestTransferExitPositiveResponse : IUDSResponse
  {
    byte[] TransferResponseParameterRecord { get; set; }
  }
}
