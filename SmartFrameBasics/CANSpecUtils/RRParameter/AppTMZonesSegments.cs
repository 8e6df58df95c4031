/*
 * Section 3019 constants with an alternate SectionTMIfc of 2001 and Dim 1. Bounds come in plain, X
 * and A4 variants, and X and Y are indices 0 and 1.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class AppTMZonesSegments
  {
    public const int Section = 3019;
    public const int SectionTMIfc = 2001;
    public const uint Dim = 1;
    public const uint Max0 = 128;
    public const uint Max0X = 128;
    public const uint Max1X = 8;
    public const uint Max0A4 = 32;
    public const uint Max1A4 = 8;
    public const int X = 0;
    public const int Y = 1;
  }
}
