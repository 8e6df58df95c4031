/*
 * Gives a displayable shape a string ID, a PointList outline and a kind from ShapeTypes, whose
 * members tag each shape's category.
 */
using SmartFrame.Generic;
using System;
using System.Windows;
using System.Windows.Forms;

namespace SmartFrame.OSM
{
    public interface IDisplayShape
    {
        string ID { get; set; }
        PointList Shape { get; set; }
        ShapeTypes Type { get; set; }
    }

    public enum ShapeTypes
    {
        /// <summary>
        /// None is the zero value, so an unset ShapeTypes field holds it.
        /// </summary>
        None,
        OSMSource,
        Internal,
        Plain,
        JunctionOutline,
        Junction,
        Pedestrian, //Walk Paths, Zebra Crossings
        Lane,
        Merged,
        // Shape kinds the TMEM configurator colours.
        Entry,
        Exit,
        Genesis,
        Path,
        Sink,
        Rnd,
    }
}
