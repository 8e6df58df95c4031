/*
 * Request and positive reply for resetting the unit; in UDS, PowerDownTime applies only to
 * EnableRapidPowerShutDown.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IECUReset : IUDSRequest
  {
    ResetTypes ResetType { get; set; }
  }

  public interface IECUResetPositiveResponse : IUDSResponse
  {
    ResetTypes ResetType { get; set; }
    byte PowerDownTime { get; set; }
  }
}
