/*
 * Section 2023 constants whose indices jump from 1 to 7, leaving 2 to 6 unnamed. The 7 and 8 match
 * PTPAsyncResponse and Serialization in SyncSlaveParameter.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class RadarSyncParameter
  {
    public const int Section = 2023;
    public const uint Dim = 0;
    public const int SyncSlaveID = 0;
    public const int SyncEnable = 1;
    public const int PTPAsyncResponse = 7;
    public const int Serialization = 8;
    public const int SyncInterface = 9;
    public const int NOFTimeSyncIterations = 10;
    public const int MaxTimeSinceLastSync = 11;
    public const int MaxTimeSyncOffset = 12;
  }
}
