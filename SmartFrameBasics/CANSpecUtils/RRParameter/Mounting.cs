/*
 * Section 3010 constants with Dim 1. X, Y and Z are at 0–2, and the xy, xz and yz orientations are
 * at 3–5.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class Mounting
  {
    public const int Section = 3010;
    public const uint Dim = 1;
    public const int X = 0;
    public const int Y = 1;
    public const int Z = 2;
    public const int xyOrientation = 3;
    public const int xzOrientation = 4;
    public const int yzOrientation = 5;
  }
}
