using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Container for the data describing a sumo plain xml node-File. 
	/// </summary>
	[Serializable()]
	[XmlRoot("nodes")]
	public class NetPlainNodes : INotifyPropertyChangedImpl
	{
		/// <summary>
		/// The nodes.
		/// </summary>
		[XmlIgnore]
		 List<NetPlainNode> nodes;

		/// <summary>
		/// Gets or sets the nodes.
		/// </summary>
		/// <value>The nodes.</value>
		[XmlElement("node")]
		public List<NetPlainNode> Nodes {
			get
			{
				return nodes;
			}

			set
			{
				// This is null until it is loaded or assigned. A change is raised only when a
				// different list instance is assigned.
				if(nodes!=value)
				{
					nodes = value;
					NotifyPropertyChanged(nameof(Nodes));
				}
			}
		}

	}
}
