/*
 * One fault entry: four 32-bit identifiers and codes, then a 64-bit timestamp labelled in
 * microseconds; sequential layout puts the timestamp at offset 16, for 24 bytes in total.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FAULT_REPORT
    {
        [System.ComponentModel.Description("Module ID")]
        public uint u32_moduleId;
        [System.ComponentModel.Description("Fault Group")]
        public uint u32_faultGroup;
        [System.ComponentModel.Description("Fault Code")]
        public uint u32_faultCode;
        [System.ComponentModel.Description("Errno")]
        public uint u32_errno;
        [System.ComponentModel.Description("Timestamp|MicroSecond")]
        public ulong u64_timestamp;
    }
}
