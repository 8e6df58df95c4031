/*
 * Request and reply for reading trouble codes; DTCData is raw bytes whose layout depends on
 * ReportType.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IReadDTCInformation : IUDSRequest
  {
    ReportType ReportType { get; set; }
    byte[] DTCData { get; set; }
  }

  public interface IReadDTCInformationPositiveReponse : IUDSResponse
  {
    ReportType ReportType { get; set; }
    byte[] DTCData { get; set; }
  }
}
