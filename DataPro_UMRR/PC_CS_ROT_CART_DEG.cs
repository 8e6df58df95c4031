using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Rotations do not commute, so each angle must stay in its own field. Swapping two of them
    /// gives a different orientation.
    /// </summary>
    public struct PC_CS_ROT_CART_DEG
    {
        /// <summary>
        /// First applied rotation angle about the x-axis of the target cartesian coordinate system
        /// </summary>
        [Description("X|Deg")]
        public float f32_xRotation;

        /// <summary>
        /// Second applied rotation angle about the y-axis of the target cartesian coordinate system
        /// </summary>
        [Description("Y|Deg")]
        public float f32_yRotation;

        /// <summary>
        /// Third applied rotation angle about the z-axis of the target cartesian coordinate system
        /// </summary>
        [Description("Z|Deg")]
        public float f32_zRotation;
    }
}
