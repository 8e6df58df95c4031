/*
 * Section 303 constants, Dim 0, with three consecutive entry indices from 0 to 2.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class PolygonGeneral
  {
    public const int Section = 303;
    public const uint Dim = 0;
    public const int Active = 0;
    public const int DefaultTrack = 1;
    public const int DefaultTarget = 2;
  }
}
