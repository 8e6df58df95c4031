/*
 * Section 304 constants with 2009 as the alternate SectionTMIfc, Dim 1, Max0 of 16 and entry
 * indices 0 to 9.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class PolygonParameter
  {
    public const int Section = 304;
    public const int SectionTMIfc = 2009;
    public const uint Dim = 1;
    public const uint Max0 = 16;
    public const int NofLines = 0;
    /// <summary>
    /// Same index 0 as NofLines.
    /// </summary>
    public const int NrLines = 0;
    public const int Priority = 1;
    public const int VelocityXMin = 2;
    public const int VelocityXMax = 3;
    public const int VelocityYMin = 4;
    public const int VelocityYMax = 5;
    public const int Control = 6;
    public const int TrackInsideSpeedLimit = 7;
    public const int TrackOutsideSpeedLimit = 8;
    public const int Target = 9;
    /// <summary>
    /// Same index 8 as TrackOutsideSpeedLimit, not the 9 used by Target.
    /// </summary>
    public const int TargetX = 8;
  }
}
