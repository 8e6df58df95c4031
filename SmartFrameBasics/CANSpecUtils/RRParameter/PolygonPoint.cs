/*
 * Section 305 constants with alternate 2007, Dim 2, Max0 of 16 and Max1 of 8. X and Y are at 0 and
 * 1.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class PolygonPoint
  {
    public const int Section = 305;
    public const int SectionTMIfc = 2007;
    public const uint Dim = 2;
    public const uint Max0 = 16;
    public const uint Max1 = 8;
    public const int X = 0;
    public const int Y = 1;
  }
}
