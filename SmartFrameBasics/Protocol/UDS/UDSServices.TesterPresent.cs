/*
 * Keep-alive request and reply; in UDS the sub-function is zero, or 0x80 when the reply is
 * suppressed.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface ITesterPresent : IUDSRequest
  {
    byte ZeroSubfunction { get; set; }
  }

  public interface ITesterPresentPositiveResponse : IUDSResponse
  {
    byte ZeroSubfunction { get; set; }
  }
}
