/*
 * Request and positive reply for switching the diagnostic session.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IDiagnosticSessionControl : IUDSRequest
  {
    DiagnosticSessionTypes DiagnosticSessionType { get; set; }
  }

  public interface IDiagnosticsSessionControlPositiveResponse : IUDSResponse
  {
    DiagnosticSessionTypes DiagnosticSessionType { get; set; }
    byte[] SessionParameterRecord { get; }
    /// <summary>
    /// In UDS, P2 bounds the first reply, and P2* applies after a 0x78 pending reply.
    /// </summary>
    ushort P2_Server_Max { get; set; }
    ushort P2_Enhanced_Server_Max { get; set; }
  }
}
