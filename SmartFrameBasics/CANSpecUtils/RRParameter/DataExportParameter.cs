/*
 * Section 2022 constants with Max0 of 8. StaticDataPortID and RecordDataPortID are at 0 and 1, and
 * ParaExportPort stands apart at 85.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class DataExportParameter
  {
    public const int Section = 2022;
    public const uint Dim = 1;
    public const uint Max0 = 8;
    public const int StaticDataPortID = 0;
    public const int RecordDataPortID = 1;
    public const int ParaExportPort = 85;
  }
}
