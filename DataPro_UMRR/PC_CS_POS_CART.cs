using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// There is no StructLayout attribute, but C# structs are sequential by default, so the x, y, z
    /// order is still the layout. Values are in meters.
    /// </summary>
    public struct PC_CS_POS_CART
    {
        /// <summary>
        /// Position of the sensor mounting point in terms of x-coordinate in the cartesian coordinate system
        /// </summary>
        [Description("X|Meter")]
        public float f32_x;

        /// <summary>
        /// Position of the sensor mounting point in terms of y-coordinate in the cartesian coordinate system
        /// </summary>
        [Description("Y|Meter")]
        public float f32_y;

        /// <summary>
        /// Position of the sensor mounting point in terms of z-coordinate in the cartesian coordinate system
        /// </summary>
        [Description("Z|Meter")]
        public float f32_z;
    }
}
