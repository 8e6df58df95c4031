/*
 * Builds OSM ways from way XML elements, each gathering its nd children as OSMNode entries and its
 * tag children as OSMTag entries. CreateWays collects the ways under an element keyed by ID, and
 * Name reads the name tag.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace SmartFrame.OSM
{
	[DebuggerDisplay("ID: {ID} {Name}")]
	public class OSMWay
	{
		#region Properties

		public long ID { get; private set; }

		public List<OSMTag> Tags { get; private set; }

		public List<OSMNode> Nodes { get; private set; }

		public string Name
		{
			get
			{
				// The first name tag wins; a way without one reports "N/A".
				var tag = Tags.FirstOrDefault(a => a.Key == "name");
				if (tag == null)
					return "N/A";
				return tag.Value;
			}
		}

		#endregion

		#region Constructor(s)

		public OSMWay(long id)
		{
			ID = id;
			Tags = new List<OSMTag>();
			Nodes = new List<OSMNode>();
		}
		#endregion

		#region Helper function(s)

		public static Dictionary<long, OSMWay> CreateWays(XmlElement element)
		{
			Dictionary<long, OSMWay> ways = new Dictionary<long, OSMWay>();

			foreach (XmlElement subNode in element)
			{
				OSMWay osmWay = OSMWay.CreateWay(subNode);
				// For a repeated ID the first way is kept.
				if (osmWay != null && !ways.ContainsKey(osmWay.ID))
				{
					ways.Add(osmWay.ID, osmWay);
				}
			}

			return ways;
		}

		public static OSMWay CreateWay(XmlElement element)
		{
			if (element.Name != "way")
				return null;

			// A way without an id attribute is still created with ID -1.
			int id = -1;

			var attrValue = element.GetAttribute("id");
			if (!string.IsNullOrEmpty(attrValue))
			{
				try
				{
					// An id outside the int range throws, so that way returns null and is left
					// out.
					id = Convert.ToInt32(attrValue);
				}
				catch
				{
					return null;
				}
			}

			OSMWay way = new OSMWay(id);

			// Children other than nd and tag are ignored.
			foreach (XmlElement subNode in element)
			{
				switch(subNode.Name)
				{
					case "nd":
						{
							var osmNode = OSMNode.CreateNode(subNode);
							// An nd that CreateNode rejects is skipped, so Nodes may hold fewer
							// entries than the way has nd children.
							if (osmNode == null)
								continue;
							way.Nodes.Add(osmNode);
							break;
						}
					case "tag":
						{
							var tag = OSMTag.CreateTag(subNode);
							if (tag != null)
								way.Tags.Add(tag);
							break;
						}
				}
			}

			return way;
		}
		#endregion
	}
}
