/*
 * Integer feature levels grouped by prefix, with no Section or Dim. Within a prefix, a base on a
 * multiple of 100 is followed by values just above it, such as RR_TMIfc8Base at 800 and
 * RR_TMIfc8NoAliveAllowed at 801. Values repeat across prefixes: A1_TMIfcBase and A7_TMIfcBase are
 * both 100, and RR_TMIfc6Base equals TRUGRD_TMIfc6_Base at 600. A number alone therefore does not
 * identify one name.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class VersionedFeatures
  {
    public const int A1_TMIfcBase = 100;
    public const int A7_TMIfcBase = 100;
    public const int A4_TMIfcBase = 200;
    public const int A4_TMIfc2_1 = 201;
    public const int A4_TMIfc3Base = 300;
    public const int A4_TMIfc3_1 = 301;
    public const int A4_TMIfc4Base = 400;
    public const int A4_TMIfc4_1 = 401;
    public const int A4_TMIfc5Base = 500;
    public const int A4_TMIfc5_1 = 501;
    public const int A4_TMIfc5_2 = 502;
    public const int A4_TMIfc6Base = 600;
    /// <summary>
    /// The MinVersion values 300, 301 and 400 match A4_TMIfc3Base, A4_TMIfc3_1 and A4_TMIfc4Base.
    /// </summary>
    public const int MinVersionOutputControl = 300;
    public const int MinVersionSMSTarget = 301;
    public const int MinVersionSMSEthernetControl = 400;
    public const int RR_TMIfc5Base = 500;
    public const int RR_TMIfc6Base = 600;
    public const int RR_TMIfc6StartStop = 604;
    public const int RR_TMIfc7Base = 700;
    public const int RR_TMIfc7Cleanup = 701;
    public const int RR_TMIfc8Base = 800;
    public const int RR_TMIfc8NoAliveAllowed = 801;
    public const int RR_TMIfc9Base = 900;
    public const int RR_TMIfc9_1Blind = 901;
    public const int TRUGRD_TMIfcIntermediate = 500;
    public const int TRUGRD_TMIfc6_Base = 600;
    public const int TRUGRD_TMIfc6_Ethernet = 601;
    public const int TRUGRD_TMIfc6_Release = 602;
    public const int TRUGRD_TMIfc7_Base = 700;
    public const int TRUGRD_TMIfc7_WF6 = 701;
    public const int TRUGRD_TMIfc7_MultiClient = 704;
    public const int TRUGRD_TMIfc7_5_Buggy = 705;
    public const int TRUGRD_TMIfc8_Base = 800;
    public const int TRUGRD_TMIfc8_1_StaticIP = 801;
    public const int TRUGRD_TMIfc8_2 = 802;
    public const int TRUGRD_TMIfc8_3 = 803;
    public const int TRUGRD_TMIfc8_4 = 804;
    public const int TRUGRD_TMIfc8_5 = 805;
    public const int TRUGRD_TMIfc8_6 = 806;
    public const int TRUGRD_TMIfc8_7 = 807;
    public const int TRUGRD_TMIfc9_Base = 900;
    public const int TRUGRD_TMIfcX_Base = 1000;
  }
}
