/*
 * Builds the data for a bounding polygon. GetDataAsync posts an Overpass query for the polygon,
 * saves the OSM XML and deserializes it. It then runs SUMO netconvert twice, once to save a
 * configuration and once to convert with it, and reads the resulting network. The network's
 * connections are chained into merged lanes, and two coordinate transforms are built from the
 * network's original boundary. Plain edges and nodes are read and given shapes when plain output
 * is on. All files share one directory, and the steps must run in this order because each reads
 * what the one before wrote.
 */
using GMap.NET.WindowsPresentation;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.OSM.OSM;
using SmartFrame.OSM.Sumo;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace SmartFrame.OSM
{
    public class DataBuilder
    {
        private static readonly string URL = "http://overpass-api.de/api/interpreter";
        /// <summary>
        /// The {0} placeholder receives OSMBoundingBox.PolygonQuery; the union adds the relations
        /// and ways reached from the nodes inside the polygon before everything is printed in body
        /// mode.
        /// </summary>
        private static readonly string QueryFormatXML = "<osm-script timeout=\"240\" element-limit=\"1073741824\"><union><polygon-query bounds=\"{0}\"/><recurse type=\"node-relation\" into=\"rels\"/><recurse type=\"node-way\"/><recurse type=\"way-relation\"/></union><print mode=\"body\"/></osm-script>";
        private static readonly string NetConvertPath = "C:\\Program Files (x86)\\Eclipse\\Sumo\\bin\\netconvert.exe";

        /// <summary>
        /// The data's BoundingBox must already hold the polygon; every intermediate file is written
        /// into directory, and orientation has 90 added before it becomes the rotation of OSMTrafo.
        /// </summary>
        public static async Task GetDataAsync(DataBundle data, string directory,double orientation)
        {
            var osmFile = Path.Combine(directory, "osm_bbox.osm.xml");
            LogManager.Log("Get OSM data");
            await GetOSMDataAsync(data.BoundingBox, osmFile);
            data.OSMData = ReadOSMData(osmFile);

            LogManager.Log("Convert data");
            bool createPlain = true;
            // createPlain is fixed to true, so netconvert also writes the plain edge and node
            // files read further down.
            ConvertNet(osmFile, createPlain);

            var netFile = Path.Combine(directory, "osm.net.xml");
            LogManager.Log("Reading converted data");
            data.NetData = ReadNet(netFile);
            // Merging relies on the lane types ReadNet assigned, so it must follow ReadNet.
            MergeConnections(data.NetData);


            LogManager.Log("Calc Positions");
            // OSMTrafo and ShapeTrafo share this origin, built with OriginalBoundary.Point2 as
            // latitude and Point1 as longitude.
            var centerPos = new GMap.NET.PointLatLng(data.NetData.Location.OriginalBoundary.Point2, data.NetData.Location.OriginalBoundary.Point1);
            data.OSMTrafo = new GeoToLocalWorldTransform(centerPos, new Angle180180(orientation + 90).Deg);
            data.OSMData.CalcPositions(data.OSMTrafo);

            if (createPlain)
            {
                data.PlainEdges = ReadPlainEdges(Path.Combine(directory, "plain.edg.xml"));
                data.PlainNodes = ReadPlainNodes(Path.Combine(directory, "plain.nod.xml"));

                // Plain edges without their own shape get a straight two-point shape from the X/Y
                // of their From and To nodes; if either node ID is not found the shape stays null.
                foreach (var edge in data.PlainEdges.Edges.Where((a) => a.Shape == null))
                {
                    var from = data.PlainNodes.Nodes.FirstOrDefault((a) => a.ID == edge.From);
                    var to = data.PlainNodes.Nodes.FirstOrDefault((a) => a.ID == edge.To);
                    if ((from != null) && (to != null))
                    {
                        edge.Shape = new PointList(new System.Collections.Generic.List<System.Windows.Point>() { new System.Windows.Point(from.X, from.Y), new System.Windows.Point(to.X, to.Y) });
                    }
                }
                // Every plain edge is retagged, so an edge with ID 12 becomes Plain_12 with type
                // Plain.
                foreach (var edge in data.PlainEdges.Edges)
                {
                    edge.ID = "Plain_" + edge.ID;
                    edge.Type = ShapeTypes.Plain;
                }

            }

            // Unlike OSMTrafo, this transform ignores orientation and always uses a rotation of
            // 90.
            data.ShapeTrafo = new GeoToLocalWorldTransform( new GMap.NET.PointLatLng(data.NetData.Location.OriginalBoundary.Point2, data.NetData.Location.OriginalBoundary.Point1), 90);
        }

        private static async Task GetOSMDataAsync(SmartFrame.OSM.OSM.OSMBoundingBox info, string targetFilename)
        {
            using (var client = new HttpClient())
            {
                // The response text is written to targetFilename as it arrives, and ReadOSMData
                // later deserializes that file.
                var content = new StringContent(string.Format(QueryFormatXML, info.PolygonQuery), Encoding.UTF8, "text/xml");
                var response = await client.PostAsync(URL, content).ConfigureAwait(false); ;
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                File.WriteAllText(targetFilename, responseString);
            }
        }

        /// <summary>
        /// CreateNet loads the osm.netccfg that CreateConfig saves, so the two calls cannot be
        /// swapped.
        /// </summary>
        private static void ConvertNet(string sourceFile, bool createPlain)
        {
            CreateConfig(sourceFile, createPlain);
            CreateNet(sourceFile);
        }
        private static void CreateConfig(string sourceFile, bool createPlain)
        {
            var path = Path.GetDirectoryName(sourceFile);
            var processInfo = new ProcessStartInfo(NetConvertPath);

            var arguments = new StringBuilder();
            // The two type maps are the netconvert road type tables; the options after them are
            // stored in osm.netccfg through --save-configuration rather than used directly by
            // CreateNet.
            arguments.Append("--type-files \"C:\\Program Files (x86)\\Eclipse\\Sumo\\data\\typemap\\osmNetconvert.typ.xml\",\"C:\\Program Files (x86)\\Eclipse\\Sumo\\data\\typemap\\osmNetconvertUrbanDe.typ.xml\"");
            arguments.Append(" --osm-files \"" + sourceFile + "\"");
            arguments.Append(" --output-file \"" + path + "\\osm.net.xml\"");
            arguments.Append(" --save-configuration \"" + path + "\\osm.netccfg\"");
            arguments.Append(" --junctions.join true");
            arguments.Append(" --geometry.remove true");
            arguments.Append(" --no-turnarounds true");
            arguments.Append(" --proj.dhdn true");
            if (createPlain)
            {
                // This prefix produces the plain.edg.xml and plain.nod.xml names that GetDataAsync
                // reads.
                arguments.Append(" --plain-output-prefix plain");
            }

            Console.WriteLine(arguments.ToString());
            
            processInfo.Arguments = arguments.ToString();
            processInfo.UseShellExecute = false;
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;
            processInfo.CreateNoWindow = true;
            var process = Process.Start(processInfo);

            // stderr is drained in the background while stdout is read, so neither buffer can
            // fill up and block the process.
            var errorTask = process.StandardError.ReadToEndAsync();
            Console.WriteLine(process.StandardOutput.ReadToEnd());
            Console.WriteLine(errorTask.Result);
        }
        private static void CreateNet(string sourceFile)
        {
            var path = Path.GetDirectoryName(sourceFile);
            var processInfo = new ProcessStartInfo(NetConvertPath);

            var arguments = new StringBuilder();
            // The conversion runs from the saved configuration, so every option set in
            // CreateConfig applies here.
            arguments.Append("-c \"" + path + "\\osm.netccfg\"");


            Console.WriteLine(arguments.ToString());

            processInfo.Arguments = arguments.ToString();
            processInfo.UseShellExecute = false;
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;
            processInfo.CreateNoWindow = true;
            // The output is drained and the process is waited for, so osm.net.xml is complete
            // when ReadNet opens it.
            var process = Process.Start(processInfo);
            var errorTask = process.StandardError.ReadToEndAsync();
            Console.WriteLine(process.StandardOutput.ReadToEnd());
            Console.WriteLine(errorTask.Result);
            process.WaitForExit();
        }

        /// <summary>
        /// Deserializes the network and tags each part for display: edges with a shape become
        /// Internal, every junction becomes JunctionOutline.
        /// </summary>
        private static SmartFrame.OSM.Sumo.NetData ReadNet(string sourceFile)
        {
            var serializer = new XmlSerializer(typeof(NetData));
            SmartFrame.OSM.Sumo.NetData result = null;
            using (var fstream = new FileStream(sourceFile, FileMode.Open))
            {
                result = serializer.Deserialize(fstream) as SmartFrame.OSM.Sumo.NetData;
            }

            foreach (var edge in result.Edges)
            {
                if (edge.Shape != null)
                {
                    edge.Type = ShapeTypes.Internal;
                }
                // Each lane first gets None, then Junction when its edge's function is internal,
                // otherwise Pedestrian when Allow contains pedestrian or bicycle, otherwise Lane.
                var isJunction = "internal".Equals(edge.Function);
                foreach (var lane in edge.Lanes)
                {
                    lane.Type = ShapeTypes.None;
                    if (isJunction)
                    {
                        lane.Type = ShapeTypes.Junction;
                    }
                    else if (lane.Allow.ContainsAny("pedestrian", "bicycle"))
                    {
                        lane.Type = ShapeTypes.Pedestrian;
                    }
                    else
                    {
                        lane.Type = ShapeTypes.Lane;
                    }
                }
            }
            foreach (var junc in result.Junctions)
            {
                junc.Type = ShapeTypes.JunctionOutline;
            }

            return result;
        }
        private static SmartFrame.OSM.Sumo.NetPlainEdges ReadPlainEdges(string sourceFile)
        {
            var serializer = new XmlSerializer(typeof(NetPlainEdges));
            SmartFrame.OSM.Sumo.NetPlainEdges result = null;
            using (var fstream = new FileStream(sourceFile, FileMode.Open))
            {
                result = serializer.Deserialize(fstream) as SmartFrame.OSM.Sumo.NetPlainEdges;
            }
            return result;
        }
        private static SmartFrame.OSM.Sumo.NetPlainNodes ReadPlainNodes(string sourceFile)
        {
            var serializer = new XmlSerializer(typeof(NetPlainNodes));
            SmartFrame.OSM.Sumo.NetPlainNodes result = null;
            using (var fstream = new FileStream(sourceFile, FileMode.Open))
            {
                result = serializer.Deserialize(fstream) as SmartFrame.OSM.Sumo.NetPlainNodes;
            }
            return result;
        }


        private static SmartFrame.OSM.OSM.OSMData ReadOSMData(string sourceFile)
        {
            var serializer = new XmlSerializer(typeof(SmartFrame.OSM.OSM.OSMData));
            using (var fstream = new FileStream(sourceFile, FileMode.Open))
            {
                var result = serializer.Deserialize(fstream) as SmartFrame.OSM.OSM.OSMData;
                // Ways arrive holding only node ID references, so they are linked to node objects
                // before the data is returned.
                result.ResolveNodes();
                return result;
            }
        }

        /// <summary>
        /// Chains each connection's from lane, via lane and to lane into NetLane objects of type
        /// Merged, then joins those chains with each other, drops short ones and stores the rest in
        /// data.MergedLanes.
        /// </summary>
        private static void MergeConnections(SmartFrame.OSM.Sumo.NetData data)
        {
            var mergedLanes = new System.Collections.Generic.List<NetLane>();
            // Connections with a Via sort first, because false orders before true, then by
            // Direction and State.
            foreach (var connection in data.Connections.OrderBy((a) => string.IsNullOrEmpty(a.Via)).ThenBy((b) => b.Direction).ThenBy((c) => c.State))
            {
                // The lane is picked by its index within the edge whose ID equals the connection's
                // From or To; an unknown edge ID gives null.
                var fromLane = data.Edges.FirstOrDefault((a) => a.ID == connection.From)?.Lanes[connection.FromLane];
                var toLane = data.Edges.FirstOrDefault((a) => a.ID == connection.To)?.Lanes[connection.ToLane];
                var viaIDs = SplitEdgeID(connection.Via);
                // For a Via such as :J5_0_0, SplitEdgeID yields (:J5, 0, 0), so the first edge
                // whose ID starts with :J5_0 is taken. Without a Via the prefix is just an
                // underscore.
                var viaEdge = data.Edges.FirstOrDefault((a) => a.ID.StartsWith(viaIDs?.Item1 + "_" + viaIDs?.Item2)); ;
                // Cluster IDs keep the whole node name in Item1, for example :cluster_A_B from
                // :cluster_A_B_3, so the edge must match it exactly.
                if (viaIDs?.Item1.StartsWith(":cluster") ?? false)
                {
                    viaEdge = data.Edges.FirstOrDefault((a) => a.ID == viaIDs.Item1);
                }
                var viaLane = viaEdge?.Lanes.FirstOrDefault((a) => a.ID == connection.Via);
                NetLane mergeLane = null;
                var mergeFromNext = true;
                // When fromLane already begins an existing chain, the connection extends that
                // chain forward, and toLane is replaced by the outermost lane it was merged into.
                if ((fromLane?.MergedInto != null) && (fromLane.MergedInto.MergeStart == fromLane.ID))
                {
                    mergeLane = fromLane.MergedInto;
                    mergeFromNext = true;
                    while (toLane?.MergedInto != null)
                    {
                        toLane = toLane.MergedInto;
                    }
                }
                else if ((toLane?.MergedInto != null) && (toLane.MergedInto.MergeEnd == toLane.ID))
                {
                    // When toLane already ends an existing chain, the connection is added at the
                    // chain's front instead.
                    mergeLane = toLane.MergedInto;
                    mergeFromNext = false;
                }
                // Connections that touch a pedestrian or bicycle lane on either side are never
                // merged.
                if ((fromLane?.Type ?? ShapeTypes.None) == ShapeTypes.Pedestrian)
                {
                    continue;
                }
                if ((toLane?.Type ?? ShapeTypes.None) == ShapeTypes.Pedestrian)
                {
                    continue;
                }
                // The type check only applies when both ends were found; with a missing end the
                // connection still proceeds.
                if ((fromLane != null) && (toLane != null) && !CanConnectTypes(fromLane.Type, toLane.Type))
                {
                    continue;
                }

                // Only chains created here enter mergedLanes; extending an existing chain reuses
                // the lane found above.
                if (mergeLane == null)
                {
                    mergeLane = new NetLane();
                    mergeLane.Type = ShapeTypes.Merged;
                    mergedLanes.Add(mergeLane);
                }

                // The lanes are handed over in travel order when extending forward, and in reverse
                // order when extending at the front, so the chain keeps its from, via, to
                // sequence.
                if (mergeFromNext)
                {
                    mergeLane.MergeLanes(fromLane, mergeFromNext);
                    mergeLane.MergeLanes(viaLane, mergeFromNext);
                    mergeLane.MergeLanes(toLane, mergeFromNext);
                }
                else
                {
                    mergeLane.MergeLanes(toLane, mergeFromNext);
                    mergeLane.MergeLanes(viaLane, mergeFromNext);
                    mergeLane.MergeLanes(fromLane, mergeFromNext);
                }
            }

            // Chains without a shape, or built from at most one lane ID, are discarded before
            // joining.
            mergedLanes.RemoveAll((a) => (a.Shape == null) || (a.MergedLanesIDs.Count <= 1));
            // Every pair is tried once. lane1 is first walked up to the lane that finally absorbed
            // it, and MergeLanes with false is tried only if the call with true returns false.
            for (int i = 0; i < mergedLanes.Count; i++)
            {
                for (int j = i + 1; j < mergedLanes.Count; j++)
                {
                    var lane1 = mergedLanes[i];
                    var lane2 = mergedLanes[j];
                    while (lane1.MergedInto != null)
                    {
                        lane1 = lane1.MergedInto;
                    }
                    if (!lane1.MergeLanes(lane2, true))
                    {
                        lane1.MergeLanes(lane2, false);
                    }
                }
            }
            // Chains that were absorbed into another, or whose Shape.Length is below 20, are
            // dropped, and the survivors are simplified.
            mergedLanes.RemoveAll((a) => (a.MergedInto != null) || (a.Shape.Length < 20));
            foreach (var lane in mergedLanes)
            {
                lane.Shape.Simplify();
            }
            data.MergedLanes = mergedLanes;
        }

        /// <summary>
        /// Returns true for equal types and for Junction to Lane, Junction to Pedestrian and Lane
        /// to Junction; every other pair returns false.
        /// </summary>
        private static bool CanConnectTypes(ShapeTypes type1, ShapeTypes type2)
        {
            if (type1 == type2) { return true; }

            if ((type1 == ShapeTypes.Junction) && (type2 == ShapeTypes.Lane)) { return true; }
            if ((type1 == ShapeTypes.Junction) && (type2 == ShapeTypes.Pedestrian)) { return true; }
            if ((type2 == ShapeTypes.Junction) && (type1 == ShapeTypes.Lane)) { return true; }
            if ((type2 == ShapeTypes.Junction) && (type2 == ShapeTypes.Pedestrian)) { return true; }

            return false;
        }
        /// <summary>
        /// Splits a lane or edge ID into up to three parts; null or empty input returns null.
        /// </summary>
        private static Tuple<string, string, string> SplitEdgeID(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            if (id.StartsWith(":cluster"))
            {
                // Only the last underscore splits, so :cluster_A_B_3 gives node :cluster_A_B and
                // link 3.
                int index = id.LastIndexOf("_");
                var node = id.Substring(0, index);
                var link_node = id.Substring(index + 1);
                return new Tuple<string, string, string>(node, link_node, null);
            }
            if (id.Contains("#"))
            {
                // For E12#3_0, the part after # goes to SplitLaneID, giving (E12, 3, 0).
                var parts1 = id.Split('#');
                var lanes = SplitLaneID(parts1[1]);
                return new Tuple<string, string, string>(parts1[0], lanes.Item1, lanes.Item2);
            }
            // Split always yields at least one part, so -5_1 gives (-5, 1, null) and an ID without
            // underscores gives (ID, null, null).
            var parts2 = id.Split('_');
            return new Tuple<string, string, string>(parts2.Length >= 1 ? parts2[0] : id, parts2.Length >= 2 ? parts2[1] : null, parts2.Length >= 3 ? parts2[2] : null);

        }

        /// <summary>
        /// Only the first two underscore-separated parts are kept: 3_0 gives (3, 0), and 3 gives
        /// (3, null).
        /// </summary>
        private static Tuple<string, string> SplitLaneID(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            if (id.Contains('_'))
            {
                var parts = id.Split('_');
                return new Tuple<string, string>(parts[0], parts[1]);
            }
            else
            {
                return new Tuple<string, string>(id, null);
            }
        }
    }
}
