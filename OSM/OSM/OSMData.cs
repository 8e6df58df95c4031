/*
 * Deserialized form of the OSM XML. ResolveNodes must run first, then CalcPositions turns node
 * coordinates into world points and builds each way's shape from its linked nodes.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using GMap.NET.WindowsPresentation;
using GMap.NET;

namespace SmartFrame.OSM.OSM
{
    [System.Serializable]
    [XmlRoot("osm")]
    public class OSMData : INotifyPropertyChangedImpl
    {
        [XmlIgnore]
        private List<OSMNode> nodes = new List<OSMNode>();
        [XmlElement("node")]
        public List<OSMNode> Nodes { get => nodes; set { if (nodes != value) { nodes = value; NotifyPropertyChanged("Nodes"); } } }
        [XmlIgnore]
        private List<OSMWay> ways = new List<OSMWay>();
        [XmlElement("way")]
        public List<OSMWay> Ways { get => ways; set { if (ways != value) { ways = value; NotifyPropertyChanged("Ways"); } } }


        /// <summary>
        /// Looks up each reference with a linear search; references without a matching node are
        /// skipped, so a way can end up with fewer nodes than refs. Calling it twice appends the
        /// nodes again.
        /// </summary>
        public void ResolveNodes()
        {
            foreach (var way in Ways)
            {
                foreach (var reference in way.Refs)
                {
                    var node = Nodes.FirstOrDefault((a) => a.ID == reference.Reference);
                    if (node != null)
                    {
                        way.Nodes.Add(node);
                    }
                }
                way.Type = ShapeTypes.OSMSource;
            }
        }

        /// <summary>
        /// Longitude and latitude are passed to the transform as PointLatLng(Latitude, Longitude),
        /// and each way shape is built only after all node positions are set.
        /// </summary>
        public void CalcPositions(GeoToLocalWorldTransform trafo)
        {
            foreach (var node in Nodes)
            {
                node.Position = trafo.GeoToWorld(new PointLatLng(node.Latitude, node.Longitude));
            }
            foreach (var way in Ways)
            {
                way.Shape = new PointList(way.Nodes.Select((a) => a.Position));
            }
        }
    }
}
