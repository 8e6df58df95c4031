using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Uses the same position type as PC_CS_CART_RAD. Only the orientation unit differs, and here
    /// it is degrees.
    /// </summary>
    public struct PC_CS_CART_DEG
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
        public PC_CS_ORIENT_CART_DEG s_orient;
    }
}
