/*
 * A refusal names the refused request's service ID and the reason code.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface INegativeResponse : IUDSResponse
  {
    ServiceIDs RequestID { get; set; }
    NegativeResponseCodes ResponseCode { get; set; }
  }
}
