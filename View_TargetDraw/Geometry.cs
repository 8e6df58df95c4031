using Microsoft.DirectX;
using SmartFrame.Modules.DataPro.UMRR;

namespace SmartFrame.Modules.View.TargetDraw
{
    /// <summary>
    /// Diese Klasse hilft uns, um die Creation und Modifikation von Objekten in einem
    /// kartesischen Koordinatensystem zu erleichtern.
    /// </summary>
    public class Geometry
    {
        /// <summary>
        /// Hilft unß ein Vector3 aus den Detektierten Koordinaten des UMRR zu machen
        /// </summary>
        public static Vector3 Vector3FromDetectionData(PC_CS_POS_CART posSrc)
        {
            return new Vector3(posSrc.f32_x, posSrc.f32_y, posSrc.f32_z);
        }

        /// <summary>
        /// Hilft unß ein Vector4 aus den Detektierten Koordinaten des UMRR zu machen
        /// </summary>
        public static Vector4 Vector4FromDetectionData(PC_CS_POS_CART posSrc)
        {
            // W is 1 so a Matrix built by MatrixFromDetectionData also applies its translation to
            // this point.
            return new Vector4(posSrc.f32_x, posSrc.f32_y, posSrc.f32_z, 1);
        }

        /// <summary>
        /// Hilft unß eine Matrix aus den Daten an die Antenne zu machen
        /// </summary>
        public static Matrix MatrixFromDetectionData(PC_CS_TF_CART mSrc)
        {
            // Direct3D uses row vectors, so the source rotation, read as rows of three, is stored
            // transposed: af32_rot[1] goes to M21, not M12.
            Matrix ret = new Matrix();

            ret.M11 = mSrc.s_rotationMatrix.af32_rot[0];
            ret.M12 = mSrc.s_rotationMatrix.af32_rot[3];
            ret.M13 = mSrc.s_rotationMatrix.af32_rot[6];
            ret.M14 = 0;
            ret.M21 = mSrc.s_rotationMatrix.af32_rot[1];
            ret.M22 = mSrc.s_rotationMatrix.af32_rot[4];
            ret.M23 = mSrc.s_rotationMatrix.af32_rot[7];
            ret.M24 = 0;
            ret.M31 = mSrc.s_rotationMatrix.af32_rot[2];
            ret.M32 = mSrc.s_rotationMatrix.af32_rot[5];
            ret.M33 = mSrc.s_rotationMatrix.af32_rot[8];
            ret.M34 = 0;
            // The translation goes in the fourth row, as Direct3D expects for row-vector
            // transforms; M14 to M34 stay 0 and M44 is 1 so the matrix is affine.
            ret.M41 = mSrc.s_translationVector.f32_x;
            ret.M42 = mSrc.s_translationVector.f32_y;
            ret.M43 = mSrc.s_translationVector.f32_z;
            ret.M44 = 1;

            return ret;
        }
    }
}
