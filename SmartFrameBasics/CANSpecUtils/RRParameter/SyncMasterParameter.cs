/*
 * Section 2021 constants, Dim 0, with three entry indices starting at 1: UpdateInterval,
 * CommunicationBase and CommunicationChannel.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class SyncMasterParameter
  {
    public const int Section = 2021;
    public const uint Dim = 0;
    public const int UpdateInterval = 1;
    public const int CommunicationBase = 2;
    public const int CommunicationChannel = 3;
  }
}
