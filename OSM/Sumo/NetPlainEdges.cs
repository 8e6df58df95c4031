using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Data describing the edges in a sumo plain xml file 
	/// </summary>
	[Serializable()]
	[XmlRoot("edges")]
	public class NetPlainEdges : INotifyPropertyChangedImpl
	{
		/// <summary>
		/// The edges.
		/// </summary>
		[XmlIgnore]
		List<NetEdge> edges;
		/// <summary>
		/// Gets or sets the edges defined in the plain xml file.
		/// </summary>
		/// <value>The edges.</value>
		[XmlElement("edge")]
		public List<NetEdge> Edges {
			get
			{
				return edges;
			}

			set
			{
				// The list starts null, and an edges file with no edge elements may leave it null,
				// so callers have to check before using it.
				if(edges!=value)
				{
					edges = value;
					NotifyPropertyChanged(nameof(Edges));
				}
			}
		}
	}
}
