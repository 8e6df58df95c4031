/*
 * Section 218 constants with Flags at 0, then a gap, then entries 6 to 26 without gaps.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class TrackingObjectList
  {
    public const int Section = 218;
    public const uint Dim = 0;
    public const int Flags = 0;
    public const int ConvertClass2Length = 6;
    public const int ConvertHoldTime2Length = 7;
    public const int Mode = 8;
    public const int NofLanes = 9;
    public const int ObjectsPerLane = 10;
    /// <summary>
    /// For lanes 0–7, SpeedLaneN is 11 + N and ClassLaneN is 19 + N, so lane 5 maps to 16 and 24.
    /// TMTrackingParam uses 65–80 for its similarly named Sim entries.
    /// </summary>
    public const int SpeedLane0 = 11;
    public const int SpeedLane1 = 12;
    public const int SpeedLane2 = 13;
    public const int SpeedLane3 = 14;
    public const int SpeedLane4 = 15;
    public const int SpeedLane5 = 16;
    public const int SpeedLane6 = 17;
    public const int SpeedLane7 = 18;
    public const int ClassLane0 = 19;
    public const int ClassLane1 = 20;
    public const int ClassLane2 = 21;
    public const int ClassLane3 = 22;
    public const int ClassLane4 = 23;
    public const int ClassLane5 = 24;
    public const int ClassLane6 = 25;
    public const int ClassLane7 = 26;
  }
}
