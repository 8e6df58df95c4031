/*
 * Constants for section 2200, whose Section and NOFNvmTables values match StaticDataExport's
 * Section and StatusNofNVMTables.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    public static class StaticDataExportStatus
    {
        public static readonly uint[] PortIDstoIgnore = { 46 };
        public const int ParaExportPort = 85;

        public const int Section = 2200;
        public const int NOFNvmTables = 0;
    }
}
