using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Range in meters, both angles in degrees. PC_CS_POS_SPH_RAD has the same layout in radians.
    /// </summary>
    public struct PC_CS_POS_SPH_DEG
    {
        /// <summary>
        /// Position of the sensor mounting point in terms of distance in the global spherical coordinate system
        /// </summary>
        [Description("R|Meter")]
        public float f32_r;

        /// <summary>
        /// azimuth angle defined between x and y-axis of the cartesian coordinate system
        /// </summary>
        [Description("Phi|Deg")]
        public float f32_phi;

        /// <summary>
        /// elevation angle defined between x and z-axis of the cartesian coordinate system
        /// </summary>
        [Description("Theta|Deg")]
        public float f32_theta;
    }
}
