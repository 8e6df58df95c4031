using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Structure for the sequential reads
    /// </summary>
    public struct UMRR_CAN_DATA
    {
        public UInt32 u32_datal;
        public UInt32 u32_datah;
        public UInt16 u16_identifier;
        public UInt16 u16_status;
        public UInt16 u16_len;
        public UInt16 u16_can;
        public UInt64 u64_can_time;
        public Int64 i64_host_time;
    }

    /// <summary>
    /// Structure for SF Queues
    /// </summary>
    public struct UMRR_SF_DATA
    {
        /// <summary>
        /// The base bus frame is embedded first, so it begins at offset 0 of each queue entry.
        /// </summary>
        public UMRR_CAN_DATA s_can_base_data;
        /// <summary>
        /// Holds a UMRRSFDataTypes value stored as 16 bits.
        /// </summary>
        public UInt16 u16_type;         // can, can_fd, sms
        public UInt16 u16_subtype;
        public UInt16 ai16_payload;
    }

    /// <summary>
    /// Struct to store the queue
    /// </summary>
    public struct UMRR_CAN_DATA_QUEUE
    {
        /// <summary>
        /// Up to 1000 entries; u16_nof_msg marks how many are filled and u16_read_nof_msg how many
        /// were read.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public UMRR_SF_DATA[] as_umrr_can_data;
        public UInt16 u16_nof_msg;
        public UInt16 u16_read_nof_msg;
    }

    /// <summary>
    /// Order gives 0, 1, 2 and must match the values stored in u16_type.
    /// </summary>
    public enum UMRRSFDataTypes
    {
        SFData_CanData,
        SFData_CanFDData,
        SFData_SMSData
    };
}
