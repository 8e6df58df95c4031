using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Data structure containing GPS data
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DATA_GPS_T
    {
        /// <summary>
        /// Block Version for Versioning
        /// </summary>
        public short i16_blockVersion;

        /// <summary>
        /// GPS measurement status
        /// </summary>
        public ushort u16_status;

        /// <summary>
        /// Number of satellites of GPS measurement
        /// </summary>
        public ushort u16_nof_satellites;

        /// <summary>
        /// checksum of GPS data block
        /// </summary>
        public ushort u16_checksum;

        /// <summary>
        /// gps time of day
        /// </summary>
        public uint u32_time_of_day;

        /// <summary>
        /// gps distance travelled
        /// </summary>
        public uint u32_distance_travelled;

        /// <summary>
        /// gps latitude
        /// </summary>
        public double f64_latitude;

        /// <summary>
        /// gps longitude
        /// </summary>
        public double f64_longitude;

        /// <summary>
        /// gps velocity
        /// </summary>
        public float f32_velocity;

        /// <summary>
        /// gps heading
        /// </summary>
        public float f32_heading;

        /// <summary>
        /// gps altitude
        /// </summary>
        public float f32_altitude;

        /// <summary>
        /// gps vertical velocity
        /// </summary>
        public float f32_vertical_velocity;

        /// <summary>
        /// gps acceleration longitudinal
        /// </summary>
        public float f32_acceleration_longitudinal;

        /// <summary>
        /// gps acceleration lateral
        /// </summary>
        public float f32_acceleration_lateral;

        /// <summary>
        /// gps lean angle
        /// </summary>
        public float f32_lean_angle;

        /// <summary>
        /// gps radius of turn
        /// </summary>
        public double f64_radius_of_turn;

        /// <summary>
        /// host time stamp
        /// </summary>
        public long i64_hosttimestamp;
    }
}
