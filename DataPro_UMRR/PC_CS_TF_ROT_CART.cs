using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Nine floats form a 3 × 3 matrix stored flat. The array is null until assigned.
    /// </summary>
    public struct PC_CS_TF_ROT_CART
    {
        /// <summary>
        /// Rotation matrix that describes a rotation of an object relative to another object in a cartesian coordinate system
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public float[] af32_rot;
    }
}
