/*
 * Seed/key unlock: an odd SecurityAccessType asks for a seed, which returns in SecuritySeed; the
 * next even type sends the key in SecurityAccessDataRecord.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface ISecurityAccess : IUDSRequest
  {
    SecurityAccessTypes SecurityAccessType { get; set; }
    byte[] SecurityAccessDataRecord { get; set; }
  }

  public interface ISecurityAccessPositiveResponse : IUDSResponse
  {
    SecurityAccessTypes SecurityAccessType { get; set; }
    byte[] SecuritySeed { get; set; }
  }
}
