/*
 * Section 2022 constants, Dim 0, naming ten entry indices that start at 1 and run without gaps to
 * 10.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class SyncSlaveParameter
  {
    public const int Section = 2022;
    public const uint Dim = 0;
    public const int SlaveID = 1;
    public const int SyncGroupID = 2;
    public const int RadarStartDelay = 3;
    public const int SyncOperationMode = 4;
    public const int Hybrid = 5;
    public const int TimeSyncActive = 6;
    /// <summary>
    /// This and Serialization use the same indices, 7 and 8, as the matching names in
    /// RadarSyncParameter.
    /// </summary>
    public const int PTPAsyncResponse = 7;
    public const int Serialization = 8;
    public const int CommunicationChannel = 9;
    public const int NofSyncIterations = 10;
  }
}
