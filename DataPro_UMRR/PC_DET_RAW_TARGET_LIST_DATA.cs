/*
 * Mirrors one raw-target list block as a fixed binary layout: a 600-slot array of raw targets,
 * then list counters, scaling factors, noise level, sensor mode and status values, and the
 * sensor's mounting position and orientation. C# structs use sequential layout by default, so
 * declaration order is byte order and natural alignment inserts padding. Moving, adding or
 * retyping any field shifts every later offset. The Description texts are metadata read through
 * reflection and do not change the layout; where a unit is given it follows a '|' separator, as in
 * Noise|dB or CycleDuration|MilliSecond.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_DET_RAW_TARGET_LIST_DATA
    {
        /// <summary>
        /// The unmanaged block reserves exactly 600 inline slots, whatever u16_nof_targets or
        /// u16_nof_det_dsp_targets hold; nothing in this struct ties those counters to the array
        /// length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 600)]
        [System.ComponentModel.Description("Rohziele")]
        public PC_RAW_TARGET[] as_raw_target;
        [System.ComponentModel.Description("Status der Liste")]
        public uint u32_status;
        [System.ComponentModel.Description("Anzahl Ziele")]
        public ushort u16_nof_targets;
        [System.ComponentModel.Description("Anzahl Det-DSP Ziele")]
        public ushort u16_nof_det_dsp_targets;
        [System.ComponentModel.Description("DeltaR Faktor")]
        public short i16_deltaR_factor;
        [System.ComponentModel.Description("DeltaV Faktor")]
        public short i16_deltaV_factor;
        [System.ComponentModel.Description("DeltaV konst")]
        public short i16_deltaV_const;
        [System.ComponentModel.Description("M-Value")]
        public short i16_M_value;
        [System.ComponentModel.Description("Noise|dB")]
        public float f_noiselevel_db;
        [System.ComponentModel.Description("Sensor Index")]
        public ushort u16_sensor_index;
        /// <summary>
        /// As a double, this field aligns to an 8-byte boundary, so padding may come before it,
        /// depending on the fields before it and the size of PC_RAW_TARGET.
        /// </summary>
        [System.ComponentModel.Description("CycleDuration|MilliSecond")]
        public double d_cycle_duration;
        [System.ComponentModel.Description("Mode")]
        public ushort u16_mode;
        [System.ComponentModel.Description("Sub Mode")]
        public ushort u16_sub_mode;
        [System.ComponentModel.Description("Status")]
        public ushort u16_sensor_status;
        [System.ComponentModel.Description("Veigen Status")]
        public short i16_veigen_status;
        [System.ComponentModel.Description("SensorPosition X")]
        public float f_sensor_pos_x;
        [System.ComponentModel.Description("SensorPosition Y")]
        public float f_sensor_pos_y;
        [System.ComponentModel.Description("SensorPosition Z")]
        public float f_sensor_pos_z;
        /// <summary>
        /// In the three orientation labels, Deg follows the first '|' as the unit, and the text
        /// after the doubled separator is a free note.
        /// </summary>
        [System.ComponentModel.Description("SensorPosition OrientationOffsetXY|Deg||Yaw - Azimutwinkel)")]
        public float f_sensor_pos_xy_orientation;
        [System.ComponentModel.Description("SensorPosition OrientationOffsetXZ|Deg||Pitch - Elevationswinkel")]
        public float f_sensor_pos_xz_orientation;
        [System.ComponentModel.Description("SensorPosition OrientationOffsetYZ|Deg||Roll - (RAD(0.f)==nicht OUV, RAD(180.f)==OUV)")]
        public float f_sensor_pos_yz_orientation;
        [System.ComponentModel.Description("TX-Beam")]
        public ushort u16_txBeam;
        [System.ComponentModel.Description("Nof RDM Peak Surr Elems")]
        public ushort u16_nof_rdm_peak_surr_elems;
        [System.ComponentModel.Description("Nof virtual RX-Antennas")]
        public ushort u16_nof_virt_rx_antennas;
    }
}
