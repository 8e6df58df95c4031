/*
 * Section 3000 constants whose four entry indices are sparse rather than consecutive: 2, 600, 601
 * and 1000.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class ModCtrl
  {
    public const int Section = 3000;
    public const uint Dim = 0;
    public const int mute = 2;
    public const int interference_blanking_enable = 600;
    public const int interference_threshold_factor = 601;
    public const int adc_debug_stream_enable = 1000;
  }
}
