/*
 * Azimuth and elevation in degrees, Doppler frequency and range as floats, plus a one-byte
 * validity value. The 17 bytes of fields round up to 20 under 4-byte alignment, so an array of
 * these steps 20 bytes per entry.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_MEASUREMENT_SETTINGS
    {
        [System.ComponentModel.Description("Azimuth Angle|DEG")]
        public float f32_azimuth;
        [System.ComponentModel.Description("Elevation Angle|DEG")]
        public float f32_elevation;
        [System.ComponentModel.Description("Doppler Frequency|Hz")]
        public float f32_doppler_freq;
        [System.ComponentModel.Description("Range|meter")]
        public float f32_range;
        [System.ComponentModel.Description("Valid Data")]
        public byte u8_isValidData;
    }
}
