using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Same three-float layout as PC_CS_POS_SPH_DEG. Only the field names and labels differ: range,
    /// azimuth and elevation instead of r, phi and theta.
    /// </summary>
    public struct PC_CS_POS_SPH_AZEL_DEG
    {
        /// <summary>
        /// Position of the sensor mounting point in terms of distance in the global spherical coordinate system
        /// </summary>
        [Description("R|Meter")]
        public float f32_range;

        /// <summary>
        /// azimuth angle defined between x and y-axis of the cartesian coordinate system
        /// </summary>
        [Description("Az|Deg")]
        public float f32_azimuth;

        /// <summary>
        /// elevation angle defined between x and z - axis of the cartesian coordinate system
        /// </summary>
        [Description("El|Deg")]
        public float f32_elevation;
    }
}
