/*
 * Lab record for a Doppler generator: version, status, a host timestamp, a Doppler frequency, 32
 * attenuation floats, a checksum and a validity block. Natural alignment puts the 64-bit timestamp
 * at offset 8 after two shorts and 4 padding bytes.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_LABDATA_DOPPLERGENERATOR_T
    {
        public short i16_blockVersion;
        public short i16_status;
        public long i64_hosttimestamp;
        public double f64_dopplerfrequenz;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public float[] af32_attenuation;
        public ushort u16_checksum;
        public FR_LABDATA_VALID_BIT s_valid;
    }
}
