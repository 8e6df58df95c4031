/*
 * Section 214 constants with two sparse entry indices, 14 and 54.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class TrackingOnSplines
  {
    public const int Section = 214;
    public const uint Dim = 0;
    public const int OutputPosition = 14;
    public const int PartNo = 54;
  }
}
