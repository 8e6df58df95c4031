/*
 * Lab record with version, type, data-set type and status shorts, a timestamp of the last command,
 * three data floats and three offset floats, a checksum and a validity block. The four shorts fill
 * exactly 8 bytes, so the 64-bit timestamp starts at offset 8 with no padding.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_LABDATA_PTU
    {
        public short i16_blockVersion;
        public short i16_ptuType;
        public short i16_dataSetType;
        public short i16_status;
        public long i64_timestampLastCommand;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] af32_data;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] af32_offset;
        public ushort u16_checksum;
        public FR_LABDATA_VALID_BIT s_valid;
    }
}
