/*
 * Section 3050 constants with a single entry index, ApplicationJumpTime, at 10.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class BootloaderParameter
  {
    public const int Section = 3050;
    public const uint Dim = 0;
    public const int ApplicationJumpTime = 10;
  }
}
