using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Three floats, 12 bytes. The unit part of each label is degrees, in contrast to
    /// PC_CS_ORIENT_CART_RAD.
    /// </summary>
    public struct PC_CS_ORIENT_CART_DEG
    {
        /// <summary>
        /// Subset of position information of the sensor mounting point in terms of the azimuth angle
        /// </summary>
        [Description("XY|Deg")]
        public float f32_xyOrientation;

        /// <summary>
        /// Subset of position information of the sensor mounting point in terms of the elevation angle
        /// </summary>
        [Description("XZ|Deg")]
        public float f32_xzOrientation;

        /// <summary>
        /// PC_DET_EXT_TARGET_LIST_DATA_ARRAY_SEQ labels the YZ orientation as roll.
        /// </summary>
        [Description("YZ|Deg")]
        public float f32_yzOrientation;
    }
}
