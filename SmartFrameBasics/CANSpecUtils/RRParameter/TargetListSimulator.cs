/*
 * Section 3048 constants in three groups: lane setup at 0–3, lane position, size and speed at
 * 10–14, and FalseAlarmPropability through Flags at 20–28.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class TargetListSimulator
  {
    public const int Section = 3048;
    public const uint Dim = 0;
    public const int NumberOfLanes = 0;
    public const int TargetsPerLane = 1;
    public const int LaneIndexPosSpeed = 2;
    public const int TargetListPortIndex = 3;
    public const int FirstLanePos = 10;
    public const int LaneWidth = 11;
    public const int LaneLength = 12;
    /// <summary>
    /// Indices 4–9 and 15–19 are unnamed, so each group starts at a multiple of ten.
    /// </summary>
    public const int SpeedOuterLane = 13;
    public const int SpeedDeltaLane = 14;
    public const int FalseAlarmPropability = 20;
    public const int NoisedB = 21;
    public const int PowerdB = 22;
    public const int RCS = 23;
    public const int VarianceAzimuthAngle = 24;
    public const int VarianceElevationAngle = 25;
    public const int VarianceRange = 26;
    public const int VarianceSpeed = 27;
    public const int Flags = 28;
  }
}
