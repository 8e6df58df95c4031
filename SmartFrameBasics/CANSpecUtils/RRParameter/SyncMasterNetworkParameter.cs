/*
 * Section 2020 constants with Dim 1, Max0 of 8 and one entry index, SlaveSyncActive, at 1.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class SyncMasterNetworkParameter
  {
    public const int Section = 2020;
    public const uint Dim = 1;
    public const uint Max0 = 8;
    public const int SlaveSyncActive = 1;
  }
}
