/*
 * Converts between WPF 2D matrices and DirectX 4x4 matrices, rotates translation vectors when
 * orientation angles change, and converts between polar and Cartesian 3D vectors. All angles
 * passed to DirectX rotation matrices are used as radians.
 */
using SmartFrame.Basic;
using System;
using System.Windows.Media;

namespace SmartFrame.Generic
{
   public static class TrafoCalc
   {
      public static Microsoft.DirectX.Matrix getDX3DMatrix(Matrix m)
      {
         // Both libraries use row vectors, so the 2x2 linear part goes top-left and the offsets go
         // to row 4. Z passes through unchanged, and every other entry stays at the struct default
         // of zero.
         return new Microsoft.DirectX.Matrix()
         {
            M11 = System.Convert.ToSingle(m.M11), M12 = System.Convert.ToSingle(m.M12),
            M21 = System.Convert.ToSingle(m.M21), M22 = System.Convert.ToSingle(m.M22), 
            M33 = 1f,
            M41 = System.Convert.ToSingle(m.OffsetX), M42 = System.Convert.ToSingle(m.OffsetY), 
            M44 = 1f
         };
      }

      public static Microsoft.DirectX.Vector3 RecalcTranslationForNewXYAngle(double oldAngle, double newAngle, Microsoft.DirectX.Vector3 v)
      {
         if (CalcUtil.isEqual(oldAngle, newAngle)) return v;

         // Rotates v about Z by the angle difference, for example a difference of π/2 maps (1,0,0)
         // to about (0,1,0).
         return Microsoft.DirectX.Vector3.TransformCoordinate(v, Microsoft.DirectX.Matrix.RotationZ(System.Convert.ToSingle(newAngle - oldAngle)));
      }

      public static Microsoft.DirectX.Vector3 RecalcTranslationForNewAngles(YawPitchRoll oldAngle, YawPitchRoll newAngle, 
                                                                            Microsoft.DirectX.Vector3 v, bool all)
      {
         // Roll is the innermost rotation, so a roll change forces pitch and yaw to be unwound
         // too. A pitch change likewise forces yaw. Without all, only yaw is handled.
         bool doRoll = all && !CalcUtil.isEqual(oldAngle.Roll.Rad, newAngle.Roll.Rad);
         bool doPitch = all && (doRoll || !CalcUtil.isEqual(oldAngle.Pitch.Rad, newAngle.Pitch.Rad));
         bool doYaw = doPitch || !CalcUtil.isEqual(oldAngle.Yaw.Rad, newAngle.Yaw.Rad);

         Microsoft.DirectX.Vector3 new_v = v;
         if (doYaw)
         {
            // Unwinds old yaw, then old pitch, applies the roll difference, then reapplies new
            // pitch and yaw.
            new_v.TransformCoordinate(Microsoft.DirectX.Matrix.RotationZ(System.Convert.ToSingle(-oldAngle.Yaw.Rad)));
         }

         if (doPitch)
         {
            new_v.TransformCoordinate(Microsoft.DirectX.Matrix.RotationY(System.Convert.ToSingle(-oldAngle.Pitch.Rad)));
         }

         if (doRoll)
         {
            new_v.TransformCoordinate(Microsoft.DirectX.Matrix.RotationX(System.Convert.ToSingle(newAngle.Roll.Rad - oldAngle.Roll.Rad)));
         }

         if (doPitch)
         {
            new_v.TransformCoordinate(Microsoft.DirectX.Matrix.RotationY(System.Convert.ToSingle(newAngle.Pitch.Rad)));
         }

         if (doYaw)
         {
            new_v.TransformCoordinate(Microsoft.DirectX.Matrix.RotationZ(System.Convert.ToSingle(newAngle.Yaw.Rad)));
         }

         return new_v;
      }
      

      public static Microsoft.DirectX.Vector3 Polar2Cartesian(PolarCoordinates polarCoord)
      { 
         // A vector of length Range along X is tilted about Y, then turned about Z.
         Microsoft.DirectX.Vector3 v = new Microsoft.DirectX.Vector3(System.Convert.ToSingle(polarCoord.Range), 0, 0);
         v.TransformCoordinate(Microsoft.DirectX.Matrix.RotationY(System.Convert.ToSingle(polarCoord.Tilt.Rad)));
         v.TransformCoordinate(Microsoft.DirectX.Matrix.RotationZ(System.Convert.ToSingle(polarCoord.XYRotation.Rad)));

         return v;
      }


      public static PolarCoordinates Cartesian2Polar(Microsoft.DirectX.Vector3 v)
      {
         // Example: (3,4,0) gives length 5, tilt 0 and an XY rotation of atan2(4,3), about 0.927
         // rad.
         double length = v.Length();
         double length_xy = new Microsoft.DirectX.Vector2(v.X,v.Y).Length();
         double tilt = Math.Atan2(v.Z, length_xy);
         double xy_rotation = Math.Atan2(v.Y, v.X);

         return PolarCoordinates.CreateRad(length, xy_rotation, tilt);
      }

   }
}
