/*
 * Turns selected road types and a bounding box into an Overpass query, downloads the XML answer
 * and parses its ways into Ways. Ways stays null until the first successful ExecuteSearch.
 */
using SmartFrame.Basic;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace SmartFrame.OSM
{
	public class OSMSearch
	{
		#region Properties

		public OSMRoads Roads { get; set; }

		public OSMLinkRoads LinkRoads { get; set; }

		public OSMBoundingBox BoundingBox { get; set; }

		public Dictionary<long, OSMWay> Ways { get; private set; }

		#endregion

		#region Constructor(s)

		public OSMSearch(OSMRoads roads, OSMLinkRoads linkroads, double lat, double lon, double size)
		{
			this.Roads = roads;
			this.LinkRoads = linkroads;
			this.BoundingBox = new OSMBoundingBox(lat, lon, size);
		}
		#endregion

		#region Helper function(s)

		/// <summary>
		/// Executes search builded by OSMSearchString() function
		/// </summary>
		/// <returns>result (if false, then the search is invalid or a connection issue is present)</returns>
		public bool ExecuteSearch()
		{
			// Validator
			if ((Roads == OSMRoads.NONE && LinkRoads == OSMLinkRoads.NONE) || BoundingBox == null)
				return false;

			// Build search query
			string roadText = Roads == OSMRoads.NONE ? string.Empty : Roads.ToOSMSearchString();  // Split with '|' in extension method
			// The separator is added only when road names already exist; names "a|b" and "c" join
			// to "a|b|c".
			if (LinkRoads != OSMLinkRoads.NONE)
				roadText += (roadText.Length > 0 ? "|" : string.Empty) + LinkRoads.ToOSMSearchString();

			// The template uses only {0}, so the bounding box argument has no effect here; "a|b"
			// yields way[highway~"(a|b)"];.
			string searchQuery = string.Format(OSMHelper.FORMAT_SEARCH_WAY, roadText, this.BoundingBox);

			// The bounding box text fills both the global [bbox:...] setting and the geom(...)
			// clause of the output statement.
			string test = string.Format(OSMHelper.FORMAT_SEARCH, this.BoundingBox, searchQuery);

			try
			{
				// Read from results
				Stream datastream = WebRequest.Create(OSMHelper.API_URL_PREFIX + test).GetResponse().GetResponseStream();
				string streamResponse = string.Empty;
				using (StreamReader reader = new StreamReader(datastream, Encoding.UTF8))
				{
					streamResponse = reader.ReadToEnd();
				}

				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, references to external resources in the response are not
				// fetched.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(streamResponse);

				XmlElement rootElement = xmlDoc.DocumentElement;

				// Ways is assigned only after download and parsing succeed, so a failure keeps the
				// previous result.
				this.Ways = OSMWay.CreateWays(rootElement);
			}
			catch
			{
				// Network, HTTP and XML errors all end here and return false.
				return false;
			}

			return true;
		} 
		#endregion
	}
}
