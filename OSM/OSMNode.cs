/*
 * Turns OSM node and nd XML elements into immutable id/latitude/longitude records. CreateNodes
 * collects the valid children of an element keyed by ID, CreateNode does the per-element parsing
 * and returns null for anything unusable, and GetNodeReference reads only a ref attribute. OSMWay
 * uses CreateNode for the nd children of each way.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace SmartFrame.OSM
{
	[DebuggerDisplay("ID: {ID} Lat:{Latitude} Lon:{Longitude}")]
	public class OSMNode
	{
		#region Properties

		public long ID { get; private set; }

		public double Latitude { get; private set; }

		public double Longitude { get; private set; }

		#endregion

		#region Constructor(s)

		public OSMNode(long id, double lat, double lon)
		{
			ID = id;
			Latitude = lat;
			Longitude = lon;
		}
		#endregion

		#region Helper function(s)

		public static Dictionary<long, OSMNode> CreateNodes(XmlElement element)
		{
			Dictionary<long, OSMNode> nodes = new Dictionary<long, OSMNode>();

			foreach (XmlElement subNode in element)
			{
				OSMNode osmNode = OSMNode.CreateNode(subNode);
				// Unparsable elements are skipped, and for a repeated ID the first node is kept.
				if (osmNode != null && !nodes.ContainsKey(osmNode.ID))
				{
					nodes.Add(osmNode.ID, osmNode);
				}
			}

			return nodes;
		}

		public static OSMNode CreateNode(XmlElement element)
		{
			// Only node and nd elements are accepted.
			if (element.Name != "node" && element.Name != "nd")
				return null;

			long id = -1;
			double lat = 0, lon = 0;

			// The id attribute takes priority; ref is read only when id is absent or empty.
			var attrValue = element.GetAttribute("id");
			if (!string.IsNullOrEmpty(attrValue))
			{
				try
				{
					id = Int64.Parse(attrValue);
				}
				catch
				{
					return null;
				}
			}
			else
			{
				attrValue = element.GetAttribute("ref");
				if (!string.IsNullOrEmpty(attrValue))
				{
					try
					{
						id = Int64.Parse(attrValue);
					}
					catch
					{
						return null;
					}
				}
			}

			// Latitude and longitude are both required, so an nd reference without coordinates
			// gives null rather than a node at 0,0.
			attrValue = element.GetAttribute("lat");
			if (!string.IsNullOrEmpty(attrValue))
			{
				try
				{
					lat = Convert.ToDouble(attrValue, RegistryUtils.CULTURE_EN_US);
				}
				catch
				{
					return null;
				}
			}
			else
			{
				return null;
			}

			attrValue = element.GetAttribute("lon");
			if (!string.IsNullOrEmpty(attrValue))
			{
				try
				{
					lon = Convert.ToDouble(attrValue, RegistryUtils.CULTURE_EN_US);
				}
				catch
				{
					return null;
				}
			}
			else
			{
				return null;
			}

			// When neither id nor ref was present the ID stays -1 and the element is rejected; a
			// literal id of -1 is rejected too.
			if (id == -1)
				return null;
			return new OSMNode(id, lat, lon);
		}

		/// <summary>
		/// Gets the node reference from a reference in a 'Way'
		/// </summary>
		/// <param name="element"></param>
		/// <returns>Returns '-1' if could not find a reference to node</returns>
		public static long GetNodeReference(XmlElement element)
		{
			// A missing ref and a malformed one both return -1.
			long id = -1;
			var attrValue = element.GetAttribute("ref");
			if (!string.IsNullOrEmpty(attrValue))
			{
				try
				{
					id = Int64.Parse(attrValue);
				}
				catch
				{
					return -1;
				}
			}
			return id;
		}
		#endregion
	}
}
