/*
 * Section 5002 constants with Dim 1 and three consecutive entry indices, 0 to 2.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class BaseLineUpdateStatus
  {
    public const int Section = 5002;
    public const uint Dim = 1;
    public const int SH_hash = 0;
    public const int BootPartition = 1;
    public const int Lock = 2;
  }
}
