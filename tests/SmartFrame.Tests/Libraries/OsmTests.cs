/*
 * Checks three parts of the OSM library. It reads a SUMO network and merges lanes chained by
 * connections. It converts between geographic coordinates and local metres on turned axes, and it
 * builds a search string from the link-road flags. The SUMO test writes Net to a temporary file,
 * then calls DataBuilder's private ReadNet and MergeConnections in that order through reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SmartFrame.OSM;
using SmartFrame.OSM.Sumo;
using Xunit;

namespace SmartFrame.Tests.Libraries
{
    public class OsmTests
    {
        // Two car lanes joined through an internal junction lane, next to a pedestrian lane.
        const string Net = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<net version=""1.9"">
  <location netOffset=""0,0"" convBoundary=""0,0,200,10"" origBoundary=""11.000000,48.000000,11.003000,48.000100""/>
  <edge id="":n2_0"" function=""internal""><lane id="":n2_0_0"" index=""0"" length=""4.00"" shape=""98.00,-1.60 102.00,-1.60""/></edge>
  <edge id=""e1"" from=""n1"" to=""n2""><lane id=""e1_0"" index=""0"" allow=""pedestrian"" length=""98.00"" shape=""0.00,-4.80 98.00,-4.80""/><lane id=""e1_1"" index=""1"" length=""98.00"" shape=""0.00,-1.60 98.00,-1.60""/></edge>
  <edge id=""e2"" from=""n2"" to=""n3""><lane id=""e2_1"" index=""0"" length=""98.00"" shape=""102.00,-1.60 200.00,-1.60""/></edge>
  <junction id=""n2"" type=""priority"" x=""100.00"" y=""0.00"" shape=""98.00,0.00 102.00,0.00 102.00,-6.40 98.00,-6.40""/>
  <connection from=""e1"" to=""e2"" fromLane=""1"" toLane=""0"" via="":n2_0_0""/>
  <connection from="":n2_0"" to=""e2"" fromLane=""0"" toLane=""0""/>
</net>";

        static object Call(string method, params object[] args)
        {
            // If the named method is missing, GetMethod gives null and this line throws a
            // NullReferenceException; exceptions raised inside the invoked method arrive wrapped
            // in a TargetInvocationException.
            return typeof(DataBuilder).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void SumoNetIsReadAndItsLanesMergedAlongTheConnections()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Net);
            var net = (NetData)Call("ReadNet", file);
            Call("MergeConnections", net);
            File.Delete(file);

            // Only the car chain merges: the pedestrian lane e1_0 has no connection, so exactly
            // one merged lane exists.
            var merged = Assert.Single(net.MergedLanes);
            // Both sides are sorted, so the order in which the lanes were merged does not matter.
            Assert.Equal(new[] { "e1_1", ":n2_0_0", "e2_1" }.OrderBy(a => a), merged.MergedLanesIDs.OrderBy(a => a));
            // The lengths add up: 98 + 4 + 98 = 200, compared to one decimal place.
            Assert.Equal(200, merged.Shape.Length, 1);
        }

        [Fact]
        public void GeoToLocalGivesMetresAlongTheTurnedAxesAndBack()
        {
            var trafo = new GeoToLocalWorldTransform(new PointLatLng(48.0, 11.0), 90);

            // A point 0.001° north of the origin must land on Y at about 111.19 m, with X at 0.
            var north = trafo.GeoToWorld(new PointLatLng(48.001, 11.0));
            Assert.Equal(0, north.X, 3);
            Assert.Equal(111.19, north.Y, 1);
            var back = trafo.WorldToGeo(new System.Windows.Point(100, 50));
            // Round trip: world (100, 50) to geo and back must match to six decimal places.
            var again = trafo.GeoToWorld(back);
            Assert.Equal(100, again.X, 6);
            Assert.Equal(50, again.Y, 6);
        }

        [Fact]
        public void AllLinkRoadsSearchEveryKindOfLinkRoad()
        {
            Assert.Equal("motorway_link|trunk_link|primary_link|secondary_link|tertiary_link", OSMLinkRoads.ALL.ToOSMSearchString());
        }
    }
}
