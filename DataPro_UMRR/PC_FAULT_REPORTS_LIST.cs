/*
 * A fault list with a report count, a lost-report count and 25 inline report slots. With 24-byte
 * entries starting at offset 8, the block is 8 + 25 × 24 = 608 bytes, and the slot count stays 25
 * whatever u32_nofFaultReports holds.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FAULT_REPORTS_LIST
    {
        [System.ComponentModel.Description("Nof Fault Reports")]
        public uint u32_nofFaultReports;
        [System.ComponentModel.Description("Nof Lost Fault Reports")]
        public uint u32_nofLostFaultReports;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        [System.ComponentModel.Description("Fault Reports")]
        public PC_FAULT_REPORT[] as_faultReports;
    }
}
