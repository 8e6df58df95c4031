/*
 * Holds everything GetDataAsync produces for one area: the bounding polygon, OSM data, SUMO
 * network, plain edges and nodes, three transforms, per-type visibility switches and the selected
 * shapes. Each property raises a change notification only when a different reference is assigned.
 * The centre and area helpers project the polygon with GeoTrafo, which the constructor leaves null
 * and which must be assigned before they are called.
 */
using GMap.NET.WindowsPresentation;
using SmartFrame.Basic;
using System;
using System.Windows;
using System.Xml.Serialization;
using SmartFrame.OSM.OSM;
using SmartFrame.OSM.Sumo;

namespace SmartFrame.OSM
{
    public class DataBundle : INotifyPropertyChangedImpl
    {
        private SmartFrame.OSM.OSM.OSMBoundingBox boundingBox = new SmartFrame.OSM.OSM.OSMBoundingBox();
        public SmartFrame.OSM.OSM.OSMBoundingBox BoundingBox { get => boundingBox; set { if (boundingBox!=value) { boundingBox = value; NotifyPropertyChanged("BoundingBox"); } } }

        private SmartFrame.OSM.OSM.OSMData osmData;
        public SmartFrame.OSM.OSM.OSMData OSMData { get => osmData; set { if (osmData != value) { osmData = value; NotifyPropertyChanged("OSMData"); } } }
        private SmartFrame.OSM.Sumo.NetData netData;
        public SmartFrame.OSM.Sumo.NetData NetData { get => netData; set { if (netData != value) { netData = value; NotifyPropertyChanged("NetData"); } } }


        private GeoToLocalWorldTransform geoTrafo;
        public GeoToLocalWorldTransform GeoTrafo { get => geoTrafo; set { if (geoTrafo != value) { geoTrafo = value; NotifyPropertyChanged("GeoTrafo"); } } }
        private GeoToLocalWorldTransform shapeTrafo;
        public GeoToLocalWorldTransform ShapeTrafo { get => shapeTrafo; set { if (shapeTrafo != value) { shapeTrafo = value; NotifyPropertyChanged("ShapeTrafo"); } } }
        private GeoToLocalWorldTransform osmTrafo;
        public GeoToLocalWorldTransform OSMTrafo { get => osmTrafo; set { if (osmTrafo != value) { osmTrafo = value; NotifyPropertyChanged("OSMTrafo"); } } }

        private ObservableDictionary<ShapeTypes, MutableData<bool>> enabledShapes = new ObservableDictionary<ShapeTypes, MutableData<bool>>();
        public ObservableDictionary<ShapeTypes, MutableData<bool>> EnabledShapes { get => enabledShapes; set { if (enabledShapes != value) { enabledShapes = value; NotifyPropertyChanged("EnabledShapes"); } } }
        private SmartFrame.OSM.Sumo.NetPlainEdges plainEdges;
        public SmartFrame.OSM.Sumo.NetPlainEdges PlainEdges { get => plainEdges; set { if (plainEdges != value) { plainEdges = value; NotifyPropertyChanged("PlainEdges"); } } }
        private SmartFrame.OSM.Sumo.NetPlainNodes plainNodes;
        public SmartFrame.OSM.Sumo.NetPlainNodes PlainNodes { get => plainNodes; set { if (plainNodes != value) { plainNodes = value; NotifyPropertyChanged("PlainNodes"); } } }

        private ObservableList<IDisplayShape> selectedShapes = new ObservableList<IDisplayShape>();
        public ObservableList<IDisplayShape> SelectedShapes { get => selectedShapes; set { if (selectedShapes != value) { selectedShapes = value; NotifyPropertyChanged("SelectedShapes"); } } }
        public DataBundle()
        {
            // Every ShapeTypes value starts hidden, and only Merged is switched on afterwards.
            foreach (var type in Enum.GetValues(typeof(ShapeTypes)))
            {
                EnabledShapes.Add((ShapeTypes)type, false);
            }
            EnabledShapes[ShapeTypes.Merged] = true;
        }

        /// <summary>
        /// Uses the polygon centroid formula: each edge's cross product x1*y2 - x2*y1 weights its
        /// summed coordinates, and the result is divided by six times the signed area. For the
        /// square (0,0),(2,0),(2,2),(0,2) the cross terms are 0, 4, 4, 0, the area is 4, and both
        /// sums are 24, giving (1,1).
        /// </summary>
        public Point CenterOfBoundingBox()
        {
            double cx = 0;
            double cy = 0;
            // The area is computed before taking the lock; a polygon with zero area makes the
            // division yield an infinite or NaN coordinate.
            double area = AreaOfBoundingBox();
            lock (BoundingBox.DataLock)
            {
                for (int i = 0; i < BoundingBox.Polygon.Count; i++)
                {
                    var p1 = GeoTrafo.GeoToWorld(BoundingBox.Polygon[i]);
                    // The last vertex pairs with the first, so the polygon is closed without
                    // repeating a point.
                    var p2 = GeoTrafo.GeoToWorld((i == (BoundingBox.Polygon.Count - 1)) ? BoundingBox.Polygon[0] : BoundingBox.Polygon[i + 1]);
                    cx += (p1.X + p2.X) * (p1.X * p2.Y - p2.X * p1.Y);
                    cy += (p1.Y + p2.Y) * (p1.X * p2.Y - p2.X * p1.Y);
                }
            }
            cx /= (6 * area);
            cy /= (6 * area);
            return new Point(cx, cy);
        }
        /// <summary>
        /// Shoelace formula on world coordinates: the result is positive for counter-clockwise
        /// vertex order and negative for clockwise, and the square above gives 4.
        /// </summary>
        public double AreaOfBoundingBox()
        {
            double sum = 0;
            lock (BoundingBox.DataLock)
            {
                for (int i = 0; i < BoundingBox.Polygon.Count; i++)
                {
                    var p1 = GeoTrafo.GeoToWorld(BoundingBox.Polygon[i]);
                    var p2 = GeoTrafo.GeoToWorld((i == (BoundingBox.Polygon.Count - 1)) ? BoundingBox.Polygon[0] : BoundingBox.Polygon[i + 1]);
                    sum += p1.X * p2.Y - p2.X * p1.Y;
                }
            }
            return sum / 2;
        }
    }
}
