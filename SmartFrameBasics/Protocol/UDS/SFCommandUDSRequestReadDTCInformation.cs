/*
 * A command reading diagnostic trouble code information for a ReportType, with DTCData as an
 * accompanying byte array.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestReadDTCInformation : SFCommandUDSRequestBase
    {
        public ReportType ReportType { get; set; }

        public byte[] DTCData { get; set; }

        public override string ToString()
        {
            return "Read DTC Information";
        }
    }
}
