/*
 * Represents a latitude/longitude rectangle by its four edges and renders it as the
 * comma-separated text placed into Overpass queries by OSMSearch.
 */
using SmartFrame.Basic;

namespace SmartFrame.OSM
{
	public class OSMBoundingBox
	{
		const string bboxFormat = "{0},{1},{2},{3}";

		#region Properties

		public double North { get; set; }

		public double East { get; set; }

		public double South { get; set; }

		public double West { get; set; }
		#endregion

		#region Constructor(s)
		public OSMBoundingBox() : this(0, 0, 0, 0) { }

		public OSMBoundingBox(double north, double east, double south, double west)
		{
			this.North = north;
			this.East = east;
			this.South = south;
			this.West = west;
		}

		/// <summary>
		/// Builds a square of half-width size around a centre; lat 10, lon 20, size 0.5 gives North
		/// 10.5, South 9.5, East 20.5, West 19.5.
		/// </summary>
		public OSMBoundingBox(double lat, double lon, double size)
		{
			this.North = lat + size;
			this.South = lat - size;
			this.East = lon + size;
			this.West = lon - size;
		}
		#endregion

		/// <summary>
		/// Min/Max put the output in south,west,north,east order even if edges were given swapped;
		/// the example box yields "9.5,19.5,10.5,20.5".
		/// </summary>
		public override string ToString()
		{
			return string.Format(RegistryUtils.CULTURE_EN_US, bboxFormat,
							System.Math.Min(North, South),
							System.Math.Min(East, West),
							System.Math.Max(North, South),
							System.Math.Max(East, West));
		}
	}
}
