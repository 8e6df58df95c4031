using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Data describing the content of a sumo network (.net.xml-File). 
	/// </summary>
	[Serializable()]
	[XmlRoot("net")]
	public class NetData : INotifyPropertyChangedImpl
	{

		#region fields
		/// <summary>
		/// The version.
		/// </summary>
		[XmlIgnore]
		string version=string.Empty;
		/// <summary>
		/// The junction corner detail.
		/// </summary>
		[XmlIgnore]
		string junctionCornerDetail=string.Empty;
		/// <summary>
		/// The location.
		/// </summary>
		[XmlIgnore]
		NetLocation location;
		/// <summary>
		/// The edges.
		/// </summary>
		[XmlIgnore]
		List<NetEdge> edges;
		/// <summary>
		/// The junctions.
		/// </summary>
		[XmlIgnore]
		List<NetJunction> junctions=new List<NetJunction>();
		/// <summary>
		/// The merged edges.
		/// </summary>
		[XmlIgnore]
		List<NetEdge> mergedEdges;
		/// <summary>
		/// The connections.
		/// </summary>
		[XmlIgnore]
		List<NetConnection> connections;
		/// <summary>
		/// The merged lanes.
		/// </summary>
		[XmlIgnore]
		List<NetLane> mergedLanes;
		#endregion

		#region properties
		/// <summary>
		/// Gets or sets the version info of the Sumo network file
		/// </summary>
		/// <value>The version.</value>
		[XmlAttribute("version")]
		public string Version {
			get
			{
				return version;
			}

			set
			{
				if(version!=value)
				{
					version = value;
					NotifyPropertyChanged(nameof(Version));
				}
			}
		}
		/// <summary>
		/// Gets or sets the junction corner detail.
		/// </summary>
		/// <value>The junction corner detail.</value>
		[XmlAttribute("junctionCornerDetail")]
		public string JunctionCornerDetail {
			get
			{
				return junctionCornerDetail;
			}

			set
			{
				if(junctionCornerDetail!=value)
				{
					junctionCornerDetail = value;
					NotifyPropertyChanged(nameof(JunctionCornerDetail));
				}
			}
		}
		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		[XmlElement("location")]
		public NetLocation Location {
			get
			{
				return location;
			}

			set
			{
				if(location!=value)
				{
					location = value;
					NotifyPropertyChanged(nameof(Location));
				}
			}
		}
		/// <summary>
		/// Gets or sets the edges.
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
				if(edges!=value)
				{
					edges = value;
					NotifyPropertyChanged(nameof(Edges));
				}
			}
		}
		/// <summary>
		/// Gets or sets the junctions.
		/// </summary>
		/// <value>The junctions.</value>
		[XmlElement("junction")]
		public List<NetJunction> Junctions {
			get
			{
				return junctions;
			}

			set
			{
				if(junctions!=value)
				{
					junctions = value;
					NotifyPropertyChanged(nameof(Junctions));
				}
			}
		}

		/// <summary>
		/// Gets or sets the connections.
		/// </summary>
		/// <value>The connections.</value>
		[XmlElement("connection")]
		public List<NetConnection> Connections
		{
			get
			{
				return connections;
			}

			set
			{
				if(connections!=value)
				{
					connections = value;
					NotifyPropertyChanged(nameof(Connections));
				}
			}
		}

		/// <summary>
		/// Gets the merged edges.
		/// </summary>
		/// <value>The merged edges.</value>
		[XmlIgnore]
		public List<NetEdge> MergedEdges { get => mergedEdges; set{
				if(mergedEdges!=value)
				{
					mergedEdges = value;
					NotifyPropertyChanged(nameof(MergedEdges));
				}
			} 
		}

		/// <summary>
		/// Gets or sets the merged lanes.
		/// </summary>
		/// <value>The merged lanes.</value>
		[XmlIgnore]
		public List<NetLane> MergedLanes { get => mergedLanes; set{
				if(mergedLanes!=value)
				{
					mergedLanes = value;
					NotifyPropertyChanged(nameof(MergedLanes));
				}
			} 
		}

		#endregion
	}
}
