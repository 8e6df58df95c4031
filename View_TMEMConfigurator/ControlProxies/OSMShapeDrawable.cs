/*
 * Draws one display shape as a polyline graph whose colour and pen width depend on the shape type.
 * The constructor adds one control point per shape point. Update later places those points on
 * screen through geo coordinates, sets their state from IsVisible and IsSelected, and marks the
 * graph dirty. Segments join consecutive points, and a hidden shape never reports a hit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.OSM;
using Point = System.Windows.Point;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies {
   public class OSMShapeDrawable : Graph {
      static readonly Random r = new Random();
      int _noOfPoints = 0;

      public IDisplayShape Shape { get; private set; }
      /// <summary>
      /// Used only for Rnd shapes; each instance picks its colour once from the shared Random.
      /// </summary>
      Color RndCol { get; set; } = Color.FromArgb(r.Next(256), r.Next(256), r.Next(256));

      public OSMShapeDrawable(IDisplayShape shape) {
         Shape = shape;
         // Only the count and state are set here; Update assigns positions using the same index
         // order.
         foreach (Point pt in Shape.Shape.Points) {
            Add(new ControlPoint {
               state = ControlPoint.States.Normal
            });
         }
      }

      public bool IsSelected { get; set; }
      public bool IsVisible { get; set; }
      protected override Color LineColor {
         get {
            switch (Shape.Type) {
            case ShapeTypes.None: return Color.Salmon;
            case ShapeTypes.Entry: return Color.Red;
            case ShapeTypes.Exit: return Color.Orange;
            case ShapeTypes.Genesis: return Color.Green;
            case ShapeTypes.Lane: return Color.Yellow;
            case ShapeTypes.Merged: return Color.Turquoise;
            case ShapeTypes.Path: return Color.White;
            case ShapeTypes.Sink: return Color.Blue;
            case ShapeTypes.Rnd: return RndCol;
            default: return Color.Salmon;
            }
         }
      }
      protected override float PenThickness {
         get {
            switch (Shape.Type) {
            case ShapeTypes.None: return 1f;
            case ShapeTypes.Entry: return 2f;
            case ShapeTypes.Exit: return 7f;
            case ShapeTypes.Genesis: return 2f;
            case ShapeTypes.Lane: return 7f;
            case ShapeTypes.Merged: return 2f;
            case ShapeTypes.Path: return 7f;
            case ShapeTypes.Sink: return 5f;
            case ShapeTypes.Rnd: return 7f;
            default: return 2f;
            }
         }
      }

      public void Update(MDXTMEMControl control, DataBundle data) {
         // Visibility comes from the bundle's per-type switch, so turning a type off hides every
         // shape of that type on the next update.
         IsVisible = data.EnabledShapes[Shape.Type];

         int i = 0;
         foreach (Point p in Shape.Shape.Points) {
            ControlPoint cp = points.getCP(i);
            // Shape coordinates go to latitude and longitude through ShapeTrafo, back to world
            // coordinates through GeoTrafo, and then to screen coordinates through the control.
            GMap.NET.PointLatLng Geo = data.ShapeTrafo.WorldToGeo(p);
            Point World = data.GeoTrafo.GeoToWorld(Geo);
            cp.point = control.WorldToScreen(World);
            if (IsVisible) {
               cp.state = IsSelected ? ControlPoint.States.Highlighted : ControlPoint.States.Normal;
            } else {
               cp.state = ControlPoint.States.Hidden;
            }
            i++;
         }
         isDirty = true;
      }

      /// <summary>
      /// Segment No joins control points No and No + 1: with 4 points there are 3 segments, and
      /// segment 2 joins points 2 and 3. Indices outside that range go to the base class.
      /// </summary>
      public override KeyValuePair<ControlPoint, ControlPoint> getSegment(int No) {
         if (No < 0 || No >= NoOfSegments)
            return base.getSegment(No);

         return new KeyValuePair<ControlPoint, ControlPoint>(points.getCP(No), points.getCP(No + 1));
      }
      public override KeyValuePair<int, int> getSegmentNodes(int No) {
         if (No < 0 || No >= NoOfSegments)
            return base.getSegmentNodes(No);

         return new KeyValuePair<int, int>(No, No + 1);
      }
      /// <summary>
      /// One less than the point count, so a single point gives 0 segments and an empty shape gives
      /// -1.
      /// </summary>
      public override int NoOfSegments {
         get { return _noOfPoints - 1; }
      }

      /// <summary>
      /// Caps the graph at 9999 points; once _noOfPoints reaches 9999, the point is rejected and
      /// false is returned.
      /// </summary>
      public virtual bool Add(ControlPoint cp) {
         if (_noOfPoints > 9998)
            return false;
         points.addCP(_noOfPoints, cp);
         _noOfPoints++;
         return true;
      }

      public override int getHit(Point At, IDpiScaling dpiScaling) {
         if (!IsVisible) {
            return ControlPoint.NoHit;
         }
         return base.getHit(At, dpiScaling);
      }
   }
}
