namespace SmartFrame.Basic.Protocol.UDS
{
  /// <summary>
  /// The three bytes give a 24-bit DTC group, high byte first.
  /// </summary>
  public interface IClearDiagnosticInformation : IUDSRequest
  {
    byte GroupOfDTCHighByte { get; set; }
    byte GroupOfDTCMiddleByte { get; set; }
    byte GroupOfDTCLowByte { get; set; }
  }

  /// <summary>
  /// The positive reply carries only its service ID.
  /// </summary>
  public interface IClearDiagnosticInformationPositiveResponse : IUDSResponse
  {
  }
}
