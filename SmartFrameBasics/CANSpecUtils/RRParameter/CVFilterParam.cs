/*
 * Section 224 constants, Dim 0, with five consecutive entry indices from 0 to 4.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class CVFilterParam
  {
    public const int Section = 224;
    public const uint Dim = 0;
    public const int AccTransversal = 0;
    public const int AccLongitudinal = 1;
    public const int HeisenbergFactor = 2;
    public const int Settings = 3;
    public const int SpeedInfluence_MinRange = 4;
  }
}
