/*
 * Section 3016 constants with Dim 1 and ten entry indices that start at 1, not 0, and run without
 * gaps to 10.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class RadarControl
  {
    public const int Section = 3016;
    public const uint Dim = 1;
    public const int WaveformSelect = 1;
    public const int NeutralCorrFactors = 2;
    public const int PRFSetSelect = 3;
    /// <summary>
    /// Differs from PRFSetSelect only in letter case and is a separate index, 4 against 3.
    /// </summary>
    public const int prfSetSelector = 4;
    public const int prfStartDelaySampOffs = 5;
    public const int prfEndDelaySampOffs = 6;
    public const int txPowerSelector = 7;
    public const int txPowerManual = 8;
    public const int txPowerMethod = 9;
    public const int freqBandShift = 10;
  }
}
