/*
 * Section 2026 constants with Dim 1 and Max0 of 3. ClientID, ClientIPAddress and ClientIPPort are
 * at 0–2.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class StaticIPMapping
  {
    public const int Section = 2026;
    public const uint Dim = 1;
    public const uint Max0 = 3;
    public const int ClientID = 0;
    public const int ClientIPAddress = 1;
    public const int ClientIPPort = 2;
  }
}
