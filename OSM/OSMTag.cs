/*
 * Holds one OpenStreetMap key/value pair and builds it from an XML element's k and v attributes,
 * giving null rather than a tag when the element doesn't qualify.
 */
using SmartFrame.Basic;
using System.Diagnostics;
using System.Xml;

namespace SmartFrame.OSM
{
	[DebuggerDisplay("{Key} = {Value}")]
	public class OSMTag
	{
		#region Properties

		public string Key { get; private set; }

		public string Value { get; private set; }

		#endregion

		#region Constructor(s)

		public OSMTag(string key, string value)
		{
			this.Key = key;
			this.Value = value;
		}
		#endregion

		#region Helper function(s)

		/// <summary>
		/// Returns null for non-'tag' elements and for tags whose key or value is empty.
		/// </summary>
		public static OSMTag CreateTag(XmlElement element)
		{
			if (element.Name != "tag")
				return null;

			string key = element.GetAttribute("k");
			string value = element.GetAttribute("v");

			// GetAttribute returns an empty string for a missing attribute, so this also rejects
			// elements that lack k or v.
			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
				return null;

			return new OSMTag(key, value);
		}
		#endregion
	}
}
