using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Translation in meters along x, y and z. It has the same float layout as PC_CS_POS_CART, but
    /// the two are separate types.
    /// </summary>
    public struct PC_CS_TF_TL_CART
    {
        /// <summary>
        /// Translation -vector that describes a translation of an object relative to another object in a cartesian coordinate system
        /// </summary>
        [Description("X|Meter")]
        public float f32_x;

        /// <summary>
        /// Translation - vector that describes a translation of an object relative to another object in a cartesian coordinate system
        /// </summary>
        [Description("Y|Meter")]
        public float f32_y;

        /// <summary>
        /// Translation - vector that describes a translation of an object relative to another object in a cartesian coordinate system
        /// </summary>
        [Description("Z|Meter")]
        public float f32_z;
    }
}
