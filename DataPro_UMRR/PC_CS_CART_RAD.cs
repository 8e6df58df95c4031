using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Same layout as PC_CS_CART_DEG, but the orientation is labelled in radians, so values of the
    /// two must not be mixed.
    /// </summary>
    public struct PC_CS_CART_RAD
    {
        /// <summary>
        /// Position of the sensor mounting point in terms of cartesian coordinates
        /// </summary>
        [Description("Pos")]
        public PC_CS_POS_CART s_pos;

        /// <summary>
        /// Subset of position information of the sensor mounting point in terms of the available cartesian angles
        /// </summary>
        [Description("Angle")]
        public PC_CS_ORIENT_CART_RAD s_orient;
    }
}
