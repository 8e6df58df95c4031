/*
 * Binds a junction element of a sumo network file: the id attribute and a shape attribute whose
 * text is parsed into a PointList on reading and written back from it. Setters notify only on a
 * real change, and Type stays out of the XML.
 */
using SmartFrame.Basic;
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Data describing a junction of the sumo network; its shape is the junction outline.
	/// </summary>
	[Serializable(), DebuggerDisplay("{ID}")]
	public class NetJunction : INotifyPropertyChangedImpl, IDisplayShape
	{
		[XmlIgnore]
		string id=string.Empty;
		[XmlIgnore]
		PointList shape;
		[XmlIgnore]
		ShapeTypes type;

		[XmlAttribute("shape")]
		public string ShapeXml
		{
			get
			{
				// Without a shape this yields null, and XmlSerializer then writes no shape
				// attribute.
				return this.Shape?.ToString() ?? null;
			}
			set
			{
				this.Shape = new PointList(value);
			}
		}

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
	}
}
