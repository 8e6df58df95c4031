/*
 * Section 3038 constants for three 4-part addresses at consecutive indices 0 to 11.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class IPManager
  {
    public const int Section = 3038;
    public const uint Dim = 0;
    public const int IPAddress_1 = 0;
    public const int IPAddress_2 = 1;
    public const int IPAddress_3 = 2;
    public const int IPAddress_4 = 3;
    public const int SubNetMask_1 = 4;
    public const int SubNetMask_2 = 5;
    public const int SubNetMask_3 = 6;
    public const int SubNetMask_4 = 7;
    /// <summary>
    /// There is no broadcast block here, so the gateway parts sit at 8–11 rather than the 12–15
    /// used by EthernetParameter.
    /// </summary>
    public const int Gateway_1 = 8;
    public const int Gateway_2 = 9;
    public const int Gateway_3 = 10; // 0x0000000A
    public const int Gateway_4 = 11; // 0x0000000B
  }
}
