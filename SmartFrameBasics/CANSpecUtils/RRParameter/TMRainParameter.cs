/*
 * Section 3052 constants with one entry index, DetectionLevel, at 2.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class TMRainParameter
  {
    public const int Section = 3052;
    public const uint Dim = 0;
    public const int DetectionLevel = 2;
  }
}
