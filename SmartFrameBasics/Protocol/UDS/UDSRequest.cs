using System;

namespace SmartFrame.Basic.Protocol.UDS
{
  /// <summary>
  /// Control messages that carry timeouts, progress, cancellation and settings alongside requests.
  /// </summary>
  public interface ISFCommandUDSControl
  {
    SFCommandUDSControlSwitch Type { get; }
  }

  public enum SFCommandUDSControlSwitch
  {
    None = 0,
    Timeout = 1,
    Progress = 2,
    Message = 3,
    Cancel = 4,
    SetSettings = 5,
    GetSettings = 6,
    StopTesterPresentTimer = 7,
    /// <summary>
    /// Tells the receiver that a 0x78 pending reply arrived and it should keep waiting.
    /// </summary>
    ResponsePending = 8
  }

  /// <summary>
  /// A SmartFrame command for the UDS client; its addressing is copied into the protocol requests
  /// built from it.
  /// </summary>
  public interface ISFCommandUDSRequest : IUDSAddressing<ushort>
  {
  }

  public interface ISFCommandUDSResponse
  {
    /// <summary>
    /// The request that produced this response; NegativeResponse is set when the unit refused it.
    /// </summary>
    ISFCommandUDSRequest Request { get; }
    INegativeResponse NegativeResponse { get; }
  }
}
