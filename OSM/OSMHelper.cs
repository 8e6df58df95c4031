/*
 * Holds Overpass query templates and an extension that turns a combined OSMRoads or OSMLinkRoads
 * flag value into the pipe-separated member names used in the way filter's regex.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;

namespace SmartFrame.OSM
{
	public static class OSMHelper
	{
		#region Constants
		/// <summary>
		/// Stub for searching protocol
		/// </summary>
		public const string API_URL_PREFIX = @"http://overpass-api.de/api/interpreter?data=";

		/// <summary>
		/// [node][highway]({0:boundary box});
		/// </summary>
		public const string FORMAT_SEARCH_NODE = @"node[highway]{0};";

		/// <summary>
		/// {0:Links}
		/// </summary>
		public const string FORMAT_SEARCH_WAY = @"way[highway~""({0})""];";

		/// <summary>
		/// [relation][highway]({0:bounding-box}):
		/// </summary>
		public const string FORMAT_SEARCH_RELATION = @"relation[highway]{0};";

		/// <summary>
		/// {0:bounding-box}, {1:search-roads = FORMAT_SEARCH_WAY}
		/// </summary>
		public const string FORMAT_SEARCH = @"[bbox:{0}];{1}out body geom({0});";
		#endregion

		/// <summary>
		/// Any other enum type skips every member, so the result is an empty string.
		/// </summary>
		public static string ToOSMSearchString(this Enum value)
		{
			var result = string.Empty;
			// Each declared member of the value's enum type is tested against the value, in the
			// order Enum.GetValues returns them.
			foreach (Enum item in Enum.GetValues(value.GetType()))
			{
				int valSearch = 0;
				int valEnu = 0;
				if (value is OSMRoads)
				{
					// ALL is skipped so its name never appears; only individual member names are
					// emitted.
					if ((OSMRoads)(object)item == OSMRoads.ALL)
						continue;
					valSearch = (int)(OSMRoads)(object)value;
					valEnu = (int)(OSMRoads)(object)item;
				}
				else if (value is OSMLinkRoads)
				{
					if ((OSMLinkRoads)(object)item == OSMLinkRoads.ALL)
						continue;
					valSearch = (int)(OSMLinkRoads)(object)value;
					valEnu = (int)(OSMLinkRoads)(object)item;
				}
				else
					continue;

				// A member is included when it shares any bit with the value; a zero-valued member
				// can never match.
				if ((valSearch & valEnu) != 0)
				{
					// Every match is prefixed with '|', so a value combining members A and B
					// builds "|A|B".
					result += "|" + item.ToString();
				}
			}

			// Drops the leading separator, turning "|A|B" into "A|B"; no match leaves the empty
			// string.
			if (!string.IsNullOrEmpty(result))
				result = result.Remove(0, 1);
			return result;
		}
	}
}
