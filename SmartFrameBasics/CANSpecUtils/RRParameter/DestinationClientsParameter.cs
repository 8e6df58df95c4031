/*
 * Section 2025 constants with Max0 of 3. They map client and list names to indices 0 through 15,
 * with LogMessageClientID separate at 20.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class DestinationClientsParameter
  {
    public const int Section = 2025;
    public const uint Dim = 1;
    public const uint Max0 = 3;
    public const int TargetClientIDs = 0;
    public const int ObjectClientIDs = 1;
    public const int TriggerClientIDs = 2;
    public const int StatisticsClientIDs = 3;
    public const int PVRClientIDs = 4;
    public const int QueueClientIDs = 5;
    public const int DiagnosticsClientIDs = 6;
    public const int WGS84ObjectList = 7;
    public const int ObjectUncertaintyList = 8;
    public const int AlignmentClientIDs = 9;
    /// <summary>
    /// Shares index 9 with AlignmentClientIDs, so the two names cannot both be case labels in one
    /// switch.
    /// </summary>
    public const int TrackingControl = 9;
    public const int PeakFeatureList = 10;
    /// <summary>
    /// Shares index 10 with PeakFeatureList.
    /// </summary>
    public const int SatellitePorts = 10;
    public const int BlnTargetsOutClientID = 11;
    public const int MountingClientID = 12;
    public const int TriggersCANClientID = 13;
    public const int StatisticsCANClientID = 14;
    public const int TMBasicObjectListClientID = 15;
    public const int LogMessageClientID = 20;
  }
}
