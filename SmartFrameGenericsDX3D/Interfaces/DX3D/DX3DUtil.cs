/*
 * Defines small data holders for legend text and 3D line segments, plus helpers that multiply X
 * and Y by one DPI factor to turn them into pixel values. The results are DirectX vectors, WPF
 * points or integer drawing points, and only the drawing-point helper rounds.
 */
using Microsoft.DirectX;
using SmartFrame.Basic;
using System;
using System.Windows;
using System.Windows.Media;

namespace SmartFrame.Generic.Interfaces.DX3D
{
   public class LegendText
   {
      public string Text;
      public System.Drawing.Point Position;
      /// <summary>
      /// Defaults to 750.
      /// </summary>
      public int RGBSum = 750;
   }

   public class LineItem
   {
      public Vector3 StartPoint;
      public Vector3 EndPoint;
      public float Width;
      public System.Drawing.Color Color;

      /// <summary>
      /// StartPoint and EndPoint keep their default values until the caller assigns them.
      /// </summary>
      public LineItem(float width, System.Drawing.Color color)
      {
         Width = width;
         Color = color;
      }
   }

   public static class Util
   {
      /// <summary>
      /// Scales only X and Y to pixels; Z is passed through unscaled.
      /// </summary>
      public static Vector3 getVector(this Point p, double Z = 0.0, double dpiScalingToPixel = 1.0)
      {
         return new Vector3((float)(p.X * dpiScalingToPixel), (float)(p.Y * dpiScalingToPixel), (float)Z);
      }

      public static Vector3 getVector(this Point p, double Z, SmartFrame.Generic.Interfaces.IDpiScaling dpiScaling)
      {
         // A null dpiScaling falls back to factor 1.0. For example, point (10, 20) with factor 1.5
         // gives (15, 30, Z).
         return getVector(p, Z, dpiScaling?.DpiScalingToPixel ?? 1.0);
      }

      public static Point getPoint(double X, double Y, double dpiScalingToPixel)
      {
         // Keeps fractions, so (2.5, 1) at factor 2 gives (5, 2).
         return new Point(X * dpiScalingToPixel, Y * dpiScalingToPixel);
      }
      
      public static System.Drawing.Point getDrawingPoint(double X, double Y, double dpiScalingToPixel)
      {
         // Convert.ToInt32 rounds to the nearest integer, with halves going to even, rather than
         // truncating.
         return new System.Drawing.Point(System.Convert.ToInt32(X * dpiScalingToPixel), System.Convert.ToInt32(Y * dpiScalingToPixel));
      }
   }
}
