/*
 * Builds one selectable OSMShapeDrawable, wrapped in a DrawableProxy, for each display shape in a
 * DataBundle, keeps them keyed by shape ID, and maps mouse hover and clicks to those shapes.
 * SetData always calls Reset first, so the proxies of the previous bundle are de-initialized
 * before new ones are added. UpdateControls recomputes the screen points of every shape, and
 * HandleMouseDown keeps Data.SelectedShapes in step with each shape's IsSelected flag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.OSM;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies {
   public class OSMLanesProxy : BaseProxy {
      DataBundle Data { get; set; }
      Dictionary<string, OSMShapeDrawable> Lanes { get; set; } = new Dictionary<string, OSMShapeDrawable>();
      Dictionary<string, DrawableProxy> LanesProxies { get; set; } = new Dictionary<string, DrawableProxy>();

      public OSMLanesProxy(MDXTMEMControl master) : base(master) { }

      /// <summary>
      /// Gathers OSM ways, net edge lanes and net edges with a shape, and, when present, merged
      /// edge lanes, merged lanes and plain edges with a shape. Adding by ID throws
      /// ArgumentException when two shapes share an ID.
      /// </summary>
      public void SetData(DataBundle data) {
         Reset();
         Data = data;
         if (Data.NetData == null)
            return;

         IEnumerable<IDisplayShape> drawData = Enumerable.Empty<IDisplayShape>();
         drawData = drawData.Concat(Data.OSMData.Ways.Select(a => (IDisplayShape) a));
         drawData = drawData.Concat(Data.NetData.Edges.SelectMany(a => a.Lanes));
         drawData = drawData.Concat(Data.NetData.Edges.Where(a => a.Shape != null));

         if (data.NetData.MergedEdges != null) {
            drawData = drawData.Concat(data.NetData.MergedEdges.SelectMany(a => a.Lanes).AsEnumerable());
         }
         if (data.NetData.MergedLanes != null) {
            drawData = drawData.Concat(data.NetData.MergedLanes.AsEnumerable());
         }

         if (Data.PlainEdges != null) {
            drawData = drawData.Concat(Data.PlainEdges.Edges.Where(a => a.Shape != null)).Select(a => a);
         }

         foreach (IDisplayShape lane in drawData) {
            OSMShapeDrawable box = new OSMShapeDrawable(lane);
            DrawableProxy boxProxy = new DrawableProxy(box);
            Lanes.Add(lane.ID, box);
            LanesProxies.Add(lane.ID, boxProxy);
            // New proxies get DX3D resources at once only if DX3D is already initialized.
            if (DX3DInitialized) {
               boxProxy.initDX3D(TMEMControl);
            }
            drawables.Add(boxProxy);
         }

      }

      public void Reset() {
         Data = null;

         // Every proxy releases its DX3D resources before the collections are emptied.
         foreach (DrawableProxy proxy in LanesProxies.Values.ToList()) {
            proxy.deInitDX3D(TMEMControl);
         }
         Lanes.Clear();
         LanesProxies.Clear();
         drawables.Clear();
      }

      protected override void UpdateControls() {
         base.UpdateControls();

         foreach (OSMShapeDrawable lane in Lanes.Values) {
            lane.Update(TMEMControl, Data);
         }

      }

      /// <summary>
      /// Returns the IDs of all shapes under the point, each as both key and value; the base proxy
      /// answers only when no shape is hit.
      /// </summary>
      public override IDictionary<string, string> HelpMouseHover(Point at) {
         Dictionary<string, string> hit = new Dictionary<string, string>();

         foreach (OSMShapeDrawable box in Lanes.Values) {
            if (box.getHit(at.getPoint(), TMEMControl) != ControlPoint.NoHit) {
               hit.Add(box.Shape.ID, box.Shape.ID);
            }
         }

         if (hit.Count > 0)
            return hit;

         return base.HelpMouseHover(at);
      }



      /// <summary>
      /// Only the first hit shape is handled. Its flag is toggled, and without Ctrl the old
      /// selection is cleared first, so a plain click on the only selected shape leaves nothing
      /// selected, while with Ctrl only that shape's membership flips. The highlight appears once
      /// Update next sets the point states.
      /// </summary>
      public override bool HandleMouseDown(MouseEventArgs e) {
         foreach (OSMShapeDrawable box in Lanes.Values) {
            int No = box.getHit(e.Location.getPoint(), TMEMControl);
            if (No != ControlPoint.NoHit) {
               box.IsSelected = !box.IsSelected;
               if (!Keyboard.IsKeyDown(Keys.ControlKey)) {
                  foreach (IDisplayShape sel in Data.SelectedShapes) {
                     Lanes[sel.ID].IsSelected = false;
                  }
                  Data.SelectedShapes.Clear();
               }
               if (box.IsSelected) {
                  Data.SelectedShapes.Add(box.Shape);
               } else {
                  Data.SelectedShapes.Remove(box.Shape);
               }
               return true;
            }
         }
         return base.HandleMouseDown(e);
      }

   }
}
