/*
 * Section 2024 constants with Dim 1, Max0 of 8 and two entry indices, 0 and 1.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class SyncScheduleParameter
  {
    public const int Section = 2024;
    public const uint Dim = 1;
    public const uint Max0 = 8;
    public const int TimeslotConfig = 0;
    public const int WaveformConfig = 1;
  }
}
