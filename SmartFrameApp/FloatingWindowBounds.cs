/*
 * Integer constants for a floating window's X, Y, height and width, and for a primary window's
 * size.
 */
namespace SmartFrame
{
  public class FloatingWindowBounds
  {
    public const int XDirection = 100;
    public const int YDirection = 100;
    public const int    Height = 200;
    public const int     Width = 200;

    public const int PrimaryWindowHeight = 500;
    public const int PrimaryWindowWidth  = 500;
  }
}
