using System;

//-----------------------------------------------------------------------------
// CAN Interface Specification of the sensor
// dat_1_1099_enum_00.docx
//-----------------------------------------------------------------------------

namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Information of the sensor target position with its object number.
    /// </summary>
    public struct TargetPosition
    {
        /// <summary>
        /// X position in meters.
        /// </summary>
        public uint PosX;
        /// <summary>
        /// Y position in meters.
        /// </summary>
        public uint PosY;
        /// <summary>
        /// Z position in meters.
        /// </summary>
        public uint PosZ;
        /// <summary>
        /// Target range in meters.
        /// </summary>
        public uint Range;
        /// <summary>
        /// Target azimuth in degrees.
        /// </summary>
        public uint Azimuth;
    }

    /// <summary>
    /// Information of the sensor position.
    /// </summary>
    public struct SensorPosition
    {
        /// <summary>
        /// Sensor position offset in X axis
        /// </summary>
        public float XPosOffset;
        /// <summary>
        /// Sensor position offset in Y axis
        /// </summary>
        public float YPosOffset;
        /// <summary>
        /// Sensor position offset in Z axis
        /// </summary>
        public float ZPosOffset;
        /// <summary>
        /// Sensor orientation in X axis
        /// </summary>
        public float XOrientOffset;
        /// <summary>
        /// Sensor orientation in XZ plane
        /// </summary>
        public float XZOrientOffset;
        /// <summary>
        /// Sensor mounting angle in YZ plane
        /// </summary>
        public float YZOrientOffset;
    }
}
