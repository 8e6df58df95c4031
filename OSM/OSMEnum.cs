using System;

namespace SmartFrame.OSM
{
	[Flags]
	public enum OSMRoads
	{
		NONE = 0,
		motorway = 0x1,
		trunk = 0x2,
		primary = 0x4,
		secondary = 0x8,
		tertiary = 0x10,
		unclassified = 0x20,
		residential = 0x40,
		service = 0x80,
		ALL = (0x1 | 0x2 | 0x4 | 0x8 | 0x10 | 0x20 | 0x40 | 0x80)
	}
	[Flags]
	public enum OSMLinkRoads
	{
		NONE = 0,
		motorway_link = 0x1,
		trunk_link = 0x2,
		primary_link = 0x4,
		secondary_link = 0x8,
		tertiary_link = 0x10,
		/// <summary>
		/// ALL leaves out trunk_link (0x2), so it is not the union of every link flag.
		/// </summary>
		ALL = (0x1 | 0x4 | 0x8 | 0x10)
	}
}
