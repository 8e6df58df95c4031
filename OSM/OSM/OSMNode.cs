/*
 * Holds one OSM node for XML serialization: its id, latitude and longitude map to the attributes
 * id, lat and lon, while Position keeps a local point outside the XML. Each setter stores the
 * value and raises a change notification only when it differs from the stored one.
 */
using SmartFrame.Basic;
using System;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;

namespace SmartFrame.OSM.OSM
{
	/// <summary>
	/// Node.
	/// </summary>
	[Serializable(), DebuggerDisplay("{ID}: {Latitude} {Longitude}")]
	public class OSMNode : INotifyPropertyChangedImpl
	{
		[XmlIgnore]
		long id;
		[XmlIgnore]
		double latitude;
		[XmlIgnore]
		double longitude;
		[XmlIgnore]
		Point position;

		[XmlAttribute("id")]
		public long ID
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

		[XmlAttribute("lat")]
		public double Latitude
		{
			get
			{
				return latitude;
			}

			set
			{
				if(latitude!=value)
				{
					latitude = value;
					NotifyPropertyChanged(nameof(Latitude));
				}
			}
		}

		[XmlAttribute("lon")]
		public double Longitude
		{
			get
			{
				return longitude;
			}

			set
			{
				if(longitude!=value)
				{
					longitude = value;
					NotifyPropertyChanged(nameof(Longitude));
				}
			}
		}

		/// <summary>
		/// Gets or sets the position in the local world frame; set by OSMData.CalcPositions.
		/// </summary>
		[XmlIgnore]
		public Point Position
		{
			get
			{
				return position;
			}

			set
			{
				// Point equality compares X and Y, so assigning equal coordinates again raises no
				// notification.
				if(position!=value)
				{
					position = value;
					NotifyPropertyChanged(nameof(Position));
				}
			}
		}
	}
}
