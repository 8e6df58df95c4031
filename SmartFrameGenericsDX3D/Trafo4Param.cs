/*
 * Represents a 2D similarity transform made of a scale, a rotation in degrees and a translation,
 * with an optional Y mirror selected by the left flag. The transform is built either from explicit
 * parameters or from two corresponding point pairs. OrgToTarget applies scale, then rotation, then
 * translation. TargetToOrg undoes them in reverse order. getTransform puts the same components in
 * the same order into a WPF TransformGroup, which getMatrix and getDX3DMatrix flatten.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SmartFrame.Generic
{
   public class Trafo4Param
   {
      /// <summary>
      /// A null component means identity, so the properties below report 1 or 0 and the mapping
      /// methods skip that step.
      /// </summary>
      private TranslateTransform Translation;
      private RotateTransform Rotation;
      private ScaleTransform Scale;
      public double ScaleX { get { return Scale == null ? 1.0 : Scale.ScaleX; } }
      public double ScaleY { get { return Scale == null ? 1.0 : Scale.ScaleY; } }
      public double X { get { return Translation == null ? 0.0 : Translation.X; } }
      public double Y { get { return Translation == null ? 0.0 : Translation.Y; } }
      public double Angle { get { return Rotation == null ? 0.0 : Rotation.Angle; } }

      public Trafo4Param()
         : this(1.0, 0.0, 0.0, 0.0, false)
      {
      }

      public Trafo4Param(double scaleFactor, double orientation, double shiftX, double shiftY, bool left)
      {
         Set(scaleFactor, orientation, shiftX, shiftY, left);
      }

      public Trafo4Param(Point pOrg1, Point pTarget1, Point pOrg2, Point pTarget2, bool left)
      {
         Set(pOrg1, pTarget1, pOrg2, pTarget2, left);
      }

      public void Set(double scaleFactor, double orientation, double shiftX, double shiftY, bool left)
      {
         // With left, the scale is always kept and Y is negated, mirroring the result. Otherwise a
         // scale whose magnitude is within 0.01 of 1 is not stored.
         if (left)
            Scale = new ScaleTransform(scaleFactor, -scaleFactor);
         else
            Scale = Math.Abs(1.0 - Math.Abs(scaleFactor)) < 0.01 ? null : new ScaleTransform(scaleFactor, scaleFactor);

         Rotation = Math.Abs(orientation) < 0.01 ? null : new RotateTransform(orientation);

         // Translation is always created, even for a zero shift.
         Translation = new TranslateTransform(shiftX, shiftY);
      }

      public void Set(Point pOrg1, Point pTarget1, Point pOrg2, Point pTarget2, bool left)
      {
         Vector v_target_new = pTarget2 - pTarget1;
         Vector v_org = pOrg2 - pOrg1;

         double len_new = v_target_new.Length;
         double len_org = v_org.Length;

         // Near-degenerate point pairs leave the previous components untouched.
         if (len_new < 0.01 || len_org < 0.01)
            return;

         // Translation must be null before the OrgToTarget call below, so that call applies only
         // the new scale and rotation.
         Translation = null;
         Rotation = null;
         double scale_factor = 1.0;
         try { scale_factor = len_new / len_org; }
         catch { }

         if (left)
            Scale = new ScaleTransform(scale_factor, -scale_factor);
         else
            Scale = Math.Abs(1.0 - Math.Abs(scale_factor)) < 0.01 ? null : new ScaleTransform(scale_factor, scale_factor);

         // Vector.AngleBetween returns signed degrees, which matches RotateTransform. In the
         // mirrored case the source Y is flipped first, because the scale has already negated it.
         double rotation = Vector.AngleBetween(new Vector(v_org.X, left ? -v_org.Y : v_org.Y), v_target_new);
         Rotation = Math.Abs(rotation) < 0.01 ? null : new RotateTransform(rotation);

         // v_trans is the translation vector needed for the transformed org center to end up at the target center
         Vector v_trans = (pTarget1 + v_target_new / 2.0) - OrgToTarget(pOrg1 + v_org / 2.0);
         Translation = new TranslateTransform(v_trans.X, v_trans.Y);
      }

      public Point TargetToOrg(Point pos)
      {
         Point newPos = new Point(pos.X, pos.Y);

         // Inverse order of OrgToTarget: translation first, scale last.
         if (Translation != null)
            newPos = Translation.Inverse.Transform(newPos);
         if (Rotation != null)
            newPos = Rotation.Inverse.Transform(newPos);
         if (Scale != null)
            newPos = Scale.Inverse.Transform(newPos);

         return newPos;
      }

      public Point OrgToTarget(Point pos)
      {
         Point newPos = new Point(pos.X, pos.Y);

         if (Scale != null)
            newPos = Scale.Transform(newPos);
         if (Rotation != null)
            newPos = Rotation.Transform(newPos);
         if (Translation != null)
            newPos = Translation.Transform(newPos);

         return newPos;
      }

      public Transform getTransform()
      {
         // TransformGroup applies children in insertion order, so this matches OrgToTarget. The
         // group holds the same component instances as this object.
         TransformGroup g = new TransformGroup();

         if (Scale != null)
            g.Children.Add(Scale);

         if (Rotation != null)
            g.Children.Add(Rotation);

         if (Translation != null)
            g.Children.Add(Translation);

         return g;
      }

      /// <summary>
      /// Order and signs mirror getTransform. Both scale factors are inverted, so a mirrored Y scale
      /// is undone here.
      /// </summary>
      public Transform getInverseTransform()
      {
        TransformGroup g = new TransformGroup();
      
        if (Translation != null)
          g.Children.Add(new TranslateTransform(-Translation.X, -Translation.Y));

        if (Rotation != null)
          g.Children.Add(new RotateTransform(-Rotation.Angle));

        if (Scale != null)
        {
           // ScaleX is taken before the Y inverse, so a mirrored ScaleY stays negative when
           // inverted.
           double invScale = 1 / Scale.ScaleX;
           g.Children.Add(new ScaleTransform(invScale, 1 / Scale.ScaleY)); // Rotation just supported with a scale x == scale y
        }

        return g;
      }

      public Matrix getMatrix()
      {
         return getTransform().Value;
      }

      public Microsoft.DirectX.Matrix getDX3DMatrix()
      {
         return TrafoCalc.getDX3DMatrix(getTransform().Value);
      }
   }
}
