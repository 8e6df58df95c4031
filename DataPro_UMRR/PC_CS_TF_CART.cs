/*
 * Combines a nine-element rotation matrix and a translation vector into one cartesian transform.
 */
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_CS_TF_CART
    {
        [Description("Rot")]
        public PC_CS_TF_ROT_CART s_rotationMatrix;

        [Description("Transl")]
        public PC_CS_TF_TL_CART s_translationVector;
    }
}
