/*
 * Request and reply that move one download block.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface ITransferData : IUDSRequest
  {
    /// <summary>
    /// In UDS the counter starts at 1 and wraps from 0xFF to 0x00; a mismatch draws
    /// WrongBlockSequenceCounter (0x73).
    /// </summary>
    byte BlockSequenceCounter { get; set; }
    byte[] TransferRequestParameterRecord { get; set; }
  }

  public interface ITransferDataPositiveResponse : IUDSResponse
  {
    byte BlockSequenceCounter { get; set; }
    byte[] TransferResponseParameterRecord { get; set; }
  }
}
