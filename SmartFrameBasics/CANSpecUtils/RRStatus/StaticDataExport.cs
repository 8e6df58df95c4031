/*
 * Binds parameter 0 of status section 2200 to the uint NofNVMTables; StaticDataExportStatus
 * repeats the same section and parameter numbers.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class StaticDataExport : DeviceStatusBase
    {
        public StaticDataExport()
            : base()
        {
        }

        [BatchParameterNumber(StatusNofNVMTables, "", "NofNVMTables")]
        public uint NofNVMTables { get; private set; }

        public const int Section = 2200;
        public const int StatusNofNVMTables = 0;
    }
}
