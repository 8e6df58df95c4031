using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;


namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Data describing the edges (streets) in the sumo network.
	/// </summary>
	[Serializable(), DebuggerDisplay("{ID}")]
	public class NetEdge : INotifyPropertyChangedImpl, IDisplayShape
	{
		/// <summary>
		/// Gets or sets the shape xml.
		/// </summary>
		/// <value>The shape xml.</value>
		[XmlAttribute("shape")]
		public string ShapeXml
		{
			get
			{
				// A missing shape serialises as no attribute, because the getter returns null.
				return this.Shape?.ToString() ?? null;
			}
			set
			{
				// Every assignment, including one from the XML loader, builds a new PointList, so
				// Shape always raises a change.
				this.Shape = new PointList(value);
			}
		}
		/// <summary>
		/// The identifier.
		/// </summary>
		[XmlIgnore]
		string id=string.Empty;
		/// <summary>
		/// The function.
		/// </summary>
		[XmlIgnore]
		string function=string.Empty;
		/// <summary>
		/// The lanes.
		/// </summary>
		[XmlIgnore]
		List<NetLane> lanes;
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
		/// The from.
		/// </summary>
		[XmlIgnore]
		string from=string.Empty;
		/// <summary>
		/// The to.
		/// </summary>
		[XmlIgnore]
		string to = string.Empty;

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[XmlAttribute("id")]
		public string ID
		{
			get
			{
				return id;
			}

			set
			{
				if(id!=value)
				{
					id = value;
					NotifyPropertyChanged(nameof(ID));
				}
			}
		}
		/// <summary>
		/// Gets or sets the function.
		/// </summary>
		/// <value>The function.</value>
		[XmlAttribute("function")]
		public string Function
		{
			get
			{
				return function;
			}

			set
			{
				if(function!=value)
				{
					function = value;
					NotifyPropertyChanged(nameof(Function));
				};
			}
		}
		/// <summary>
		/// Gets or sets the lanes.
		/// </summary>
		/// <value>The lanes.</value>
		[XmlElement("lane")]
		public List<NetLane> Lanes
		{
			get
			{
				return lanes;
			}

			set
			{
				if(lanes!=value)
				{
					lanes = value;
					NotifyPropertyChanged(nameof(Lanes));
				}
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
				if(shape!=value)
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
		public ShapeTypes Type
		{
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

		/// <summary>
		/// Gets or sets from.
		/// </summary>
		/// <value>From.</value>
		[XmlAttribute("from")]
		public string From
		{
			get
			{
				return from;
			}

			set
			{
				if(from!=value)
				{
					from = value;
					NotifyPropertyChanged(nameof(From));
				}
			}
		}

		/// <summary>
		/// Gets or sets to.
		/// </summary>
		/// <value>To.</value>
		[XmlAttribute("to")]
		public string To
		{
			get
			{
				return to;
			}

			set
			{
				if(to!=value)
				{
					to = value;
					NotifyPropertyChanged(nameof(To));
				}
			}
		}
	}
}
