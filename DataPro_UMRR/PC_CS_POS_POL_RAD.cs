using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Range in meters and angle in radians. PC_CS_POS_POL_DEG has the same layout with the angle
    /// in degrees.
    /// </summary>
    public struct PC_CS_POS_POL_RAD
    {
        /// <summary>
        /// Position of the sensor mounting point in terms of distance in the polar coordinate system
        /// </summary>
        [Description("R|Meter")]
        public float f32_r;

        /// <summary>
        /// Position of the sensor mounting point in terms of phi angle in the cartesian coordinate system
        /// </summary>
        [Description("Phi|Rad")]
        public float f32_phi;
    }
}
