/*
 * Binds one node of a sumo plain node file, its id and its x and y coordinates, to XML attributes;
 * each setter raises a change notification only when the value differs from the stored one.
 */
using SmartFrame.Basic;
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// A node of a sumo plain xml node-File.
	/// </summary>
	[Serializable(), DebuggerDisplay("{ID}: {X} {Y}")]
	public class NetPlainNode : INotifyPropertyChangedImpl
	{
		[XmlIgnore]
		string id=string.Empty;
		[XmlIgnore]
		double x;
		[XmlIgnore]
		double y;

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

		[XmlAttribute("x")]
		public double X
		{
			get
			{
				return x;
			}

			set
			{
				// NaN never equals itself, so assigning NaN notifies every time.
				if(x!=value)
				{
					x = value;
					NotifyPropertyChanged(nameof(X));
				}
			}
		}

		[XmlAttribute("y")]
		public double Y
		{
			get
			{
				return y;
			}

			set
			{
				if(y!=value)
				{
					y = value;
					NotifyPropertyChanged(nameof(Y));
				}
			}
		}
	}
}
