using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Three sequences of 656 bytes each come to 1,968 bytes when marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET_LIST_DATA_ARRAY
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PC_DET_EXT_TARGET_LIST_DATA_ARRAY_SEQ[] as_ext_target_list_seq;
    }

    /// <summary>
    /// One sequence holds the chirp count, six list settings and the sensor mounting pose: 8 + 6 ×
    /// 104 + 24 = 656 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET_LIST_DATA_ARRAY_SEQ
    {
        /// <summary>
        /// The list settings contain a double, so the array after this ushort starts at offset 8,
        /// after 6 padding bytes.
        /// </summary>
        public ushort u16_nof_chirps;
        /// <summary>
        /// second level, one per seq (same channel setup)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public PC_DET_EXT_TARGET_LIST_DATA[] as_ext_target_list;

        /// <summary>
        /// Sensor antennas  position x in cartesian coordinate system (SYNC/COMMAN/COMM_GLOBAL_CONF)
        /// </summary>
        [Description("SensorPosition X")]
        public float f_sensor_pos_x;

        /// <summary>
        /// Sensor antennas position y in cartesian coordinate system (SYNC/COMMAN/COMM_GLOBAL_CONF)
        /// </summary>
        [Description("SensorPosition Y")]
        public float f_sensor_pos_y;

        /// <summary>
        /// Sensor antennas position z in cartesian coordinate system (SYNC/COMMAN/COMM_GLOBAL_CONF)
        /// </summary>
        [Description("SensorPosition Z")]
        public float f_sensor_pos_z;

        /// <summary>
        /// Sensor antennas orientation in cartesian coordinate system (azimuth) (SYNC/COMMAN/COMM_GLOBAL_CONF)
        /// </summary>
        [Description("SensorPosition OrientationOffsetXY|Deg||Yaw - Azimutwinkel)")]
        public float f_sensor_pos_xy_orientation;

        /// <summary>
        /// Sensor antennas orientation in cartesian coordinate system (elevation) (SYNC/COMMAN/COMM_GLOBAL_CONF)
        /// </summary>
        [Description("SensorPosition OrientationOffsetXZ|Deg||Pitch - Elevationswinkel")]
        public float f_sensor_pos_xz_orientation;

        /// <summary>
        /// Sensor antennas orientation in cartesian coordinate system (roll) (SYNC/COMMAN/COMM_GLOBAL_CONF)
        /// </summary>
        [Description("SensorPosition OrientationOffsetYZ|Deg||Roll - (RAD(0.f)==nicht OUV, RAD(180.f)==OUV)")]
        public float f_sensor_pos_yz_orientation;
    }
}
