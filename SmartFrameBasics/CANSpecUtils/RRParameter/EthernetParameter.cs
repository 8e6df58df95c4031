/*
 * Section 2021 constants that lay out four 4-part addresses at consecutive indices. IP is at 0–3,
 * subnet at 4–7, broadcast at 8–11 and gateway at 12–15, with further settings from 16.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class EthernetParameter
  {
    public const int Section = 2021;
    public const uint Dim = 0;
    public const int IP_1 = 0;
    public const int IP_2 = 1;
    public const int IP_3 = 2;
    public const int IP_4 = 3;
    public const int Subnet_1 = 4;
    public const int Subnet_2 = 5;
    public const int Subnet_3 = 6;
    public const int Subnet_4 = 7;
    public const int Broadcast_1 = 8;
    public const int Broadcast_2 = 9;
    public const int Broadcast_3 = 10;
    public const int Broadcast_4 = 11;
    public const int Gateway_1 = 12;
    public const int Gateway_2 = 13;
    public const int Gateway_3 = 14;
    public const int Gateway_4 = 15;
    public const int TargetID = 16;
    public const int DHCPEnable = 17;
    public const int DHCPEnableX = 18;
    /// <summary>
    /// DHCPEnable_A4 and TargetID_A4 reuse 16 and 17, in the reverse order of TargetID and
    /// DHCPEnable. ControlPort reuses 18 with DHCPEnableX.
    /// </summary>
    public const int DHCPEnable_A4 = 16;
    public const int TargetID_A4 = 17;
    public const int ControlPort = 18;
    public const int AdvancedDataStreamMapping = 19;
  }
}
