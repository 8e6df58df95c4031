using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SmartFrame.OSM.OSM
{
	/// <summary>
	/// Way.
	/// </summary>
	[Serializable(), DebuggerDisplay("{ID}")]
	public class OSMWay : INotifyPropertyChangedImpl, IDisplayShape
	{
		/// <summary>
		/// The identifier.
		/// </summary>
		[XmlIgnore]
		long id;

		/// <summary>
		/// The shape.
		/// </summary>
		[XmlIgnore]
		PointList shape;

		/// <summary>
		/// The type.
		/// </summary>
		[XmlIgnore]
		ShapeTypes type;

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[XmlAttribute("id")]
		public long ID
		{
			get
			{
				return id;
			}

			set
			{
				if (id != value)
				{
					id = value;
					NotifyPropertyChanged(nameof(ID));
				}
			}
		}

		/// <summary>
		/// The refs.
		/// </summary>
		[XmlIgnore]
		List<OSMNodeRef> refs = new List<OSMNodeRef>();
		/// <summary>
		/// Gets or sets the refs.
		/// </summary>
		/// <value>The refs.</value>
		[XmlElement("nd")]
		public List<OSMNodeRef> Refs
		{
			get
			{
				return refs;
			}

			set
			{
				// Refs is filled by the XML loader from "nd" elements. Nodes is not loaded and has
				// to be filled separately.
				if (refs != value)
				{
					refs = value;
					NotifyPropertyChanged(nameof(Refs));
				}
			}
		}

		/// <summary>
		/// The nodes.
		/// </summary>
		[XmlIgnore]
		List<OSMNode> nodes = new List<OSMNode>();
		/// <summary>
		/// Gets or sets the nodes.
		/// </summary>
		/// <value>The nodes.</value>
		[XmlIgnore]
		public List<OSMNode> Nodes
		{
			get
			{
				return nodes;
			}

			set
			{
				if (nodes != value)
				{
					nodes = value;
					NotifyPropertyChanged(nameof(Nodes));
				}
			}
		}

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		[XmlIgnore]
		string IDisplayShape.ID
		{
			get
			{
				// The display ID always carries the "OSM_" prefix; the setter accepts the value
				// with or without it.
				return "OSM_" + ID.ToString();
			}
			set
			{
				// long.Parse throws on null, on non-numeric text and on values out of the long
				// range.
				ID = long.Parse(value != null && value.StartsWith("OSM_", StringComparison.Ordinal) ? value.Substring(4) : value);
			}
		}

		/// <summary>
		/// Gets or sets the shape.
		/// </summary>
		/// <value>The shape.</value>
		[XmlIgnore]
		public PointList Shape
		{
			get
			{
				return shape;
			}

			set
			{
				if (shape != value)
				{
					shape = value;
					NotifyPropertyChanged(nameof(Shape));
				}
			}
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		[XmlIgnore]
		public ShapeTypes Type {
			get
			{
				return type;
			}

			set
			{
				if(type!=value)
				{
					type = value;
					NotifyPropertyChanged(nameof(Type));
				}
			}
		}
	}
}
