/*
 * Section 301 constants with alternate 2005 and Dim 2. Max0 is 22, as in Spline, and Max1 is 6,
 * with X and Y at 0 and 1.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class SplinePoints
  {
    public const int Section = 301;
    public const int SectionTMIfc = 2005;
    public const uint Dim = 2;
    public const uint Max0 = 22;
    public const uint Max1 = 6;
    public const int X = 0;
    public const int Y = 1;
  }
}
