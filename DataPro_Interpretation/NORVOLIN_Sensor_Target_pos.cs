namespace SmartFrame.Modules.DataPro.Interpretation
{
    [System.Obsolete("Use SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType instead")]
    public enum InterfaceSubType : short
    {
        /// <summary>
        /// any sensor generation
        /// </summary>
        ANY = 0,
        /// <summary>
        /// CIP / 5 - UPA_FD / FD+
        /// </summary>
        SENSOR_0A_F,
        /// <summary>
        /// MRR / 5 - ARS4
        /// </summary>
        SENSOR_0C
    }

    /// <summary>
    /// Sensor position descriptor
    /// </summary>
    public struct SensorPosition
    {
        /// <summary>
        /// X-Position offset from global coordinate system origin.
        /// </summary>
        public float XPosOffset;

        /// <summary>
        /// Y-Position offset from global coordinate system origin.
        /// </summary>
        public float YPosOffset;

        /// <summary>
        /// Z-Position offset from global coordinate system origin.
        /// </summary>
        public float ZPosOffset;

        /// <summary>
        /// X-Orientation offset from global coordinate system origin.
        /// X-Y-Plane: rotation along z axis
        /// </summary>
        public float XOrientOffset;

        /// <summary>
        /// XZ-Orientation offset from global coordinate system origin.
        /// XZ-Plane: rotation along y axis
        /// </summary>
        public float XZOrientOffset;

        /// <summary>
        /// YZ-Orientation offset from global coordinate system origin.
        /// YZ-Plane: rotation along x axis
        /// </summary>
        public float YZOrientOffset;
    }

    /// <summary>
    /// Raw unsigned position values of a target; this struct applies no scaling or units.
    /// </summary>
    public struct TargetPosition
    {
        public uint PosX;
        public uint PosY;
        public uint PosZ;
        public uint Range;
        public uint Azimuth;
    }
}
