using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Same three-float layout as PC_CS_ORIENT_CART_DEG. Values here are labelled in radians.
    /// </summary>
    public struct PC_CS_ORIENT_CART_RAD
    {
        /// <summary>
        /// Subset of position information of the sensor mounting point in terms of the azimuth angle
        /// </summary>
        [Description("XY|Rad")]
        public float f32_xyOrientation;

        /// <summary>
        /// Subset of position information of the sensor mounting point in terms of the elevation angle
        /// </summary>
        [Description("XZ|Rad")]
        public float f32_xzOrientation;

        /// <summary>
        /// PC_DET_EXT_TARGET_LIST_DATA_ARRAY_SEQ labels the YZ orientation as roll.
        /// </summary>
        [Description("YZ|Rad")]
        public float f32_yzOrientation;
    }
}
