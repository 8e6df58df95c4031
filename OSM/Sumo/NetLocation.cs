using SmartFrame.Basic;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Xml.Serialization;


namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Describes the location of the Sumo Network within the OpenStreetMap.
	/// </summary>
	[Serializable()]
	public class NetLocation : INotifyPropertyChangedImpl
	{
		/// <summary>
		/// The offset.
		/// </summary>
		[XmlIgnore]
		Point offset;
		/// <summary>
		/// The converted boundary.
		/// </summary>
		[XmlIgnore]
		NetBoundary convertedBoundary;
		/// <summary>
		/// The original boundary.
		/// </summary>
		[XmlIgnore]
		NetBoundary originalBoundary;

		/// <summary>
		/// Gets or sets the offset xml.
		/// </summary>
		/// <value>The offset xml.</value>
		[DebuggerHidden()]
		[XmlAttribute("netOffset")]
		public string OffsetXml
		{
			get
			{
				return Offset.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				try
				{
					// Point.Parse uses invariant culture and accepts "x,y" or "x y". Bad or
					// missing text silently becomes (0,0) instead of failing the load.
					Offset = Point.Parse(value);
				}
				catch
				{
					Offset = new Point();
				}
			}
		}

		/// <summary>
		/// Gets or sets the converted boundaryxml.
		/// </summary>
		/// <value>The converted boundaryxml.</value>
		[DebuggerHidden()]
		[XmlAttribute("convBoundary")]
		public string ConvertedBoundaryXml
		{
			get
			{
				// Reading this attribute throws NullReferenceException when no boundary has been
				// set. Writing it throws InvalidOperationException on a malformed value.
				return ConvertedBoundary.ToString();
			}
			set
			{
				ConvertedBoundary = new NetBoundary(value);
			}
		}

		/// <summary>
		/// Gets or sets the original boundary xml.
		/// </summary>
		/// <value>The original boundary xml.</value>
		[DebuggerHidden()]
		[XmlAttribute("origBoundary")]
		public string OriginalBoundaryXml
		{
			get
			{
				return OriginalBoundary.ToString();
			}
			set
			{
				OriginalBoundary = new NetBoundary(value);
			}
		}

		/// <summary>
		/// Gets or sets the offset.
		/// </summary>
		/// <value>The offset.</value>
		[XmlIgnore]
		public Point Offset
		{
			get
			{
				return offset;
			}
			set
			{
				// Point compares by value, so setting an equal offset raises no change.
				if (offset != value)
				{
					offset = value;
					NotifyPropertyChanged(nameof(Offset));
				}
			}
		}
		/// <summary>
		/// Gets or sets the converted boundary.
		/// </summary>
		/// <value>The converted boundary.</value>
		[XmlIgnore()]
		public NetBoundary ConvertedBoundary
		{
			get
			{
				return convertedBoundary;
			}

			set
			{
				if (convertedBoundary != value)
				{
					convertedBoundary = value;
					NotifyPropertyChanged(nameof(ConvertedBoundary));
				}
			}
		}
		/// <summary>
		/// Gets or sets the original boundary.
		/// </summary>
		/// <value>The original boundary.</value>
		[XmlIgnore()]
		public NetBoundary OriginalBoundary
		{
			get
			{
				return originalBoundary;
			}

			set
			{
				if (originalBoundary != value)
				{
					originalBoundary = value;
					NotifyPropertyChanged(nameof(OriginalBoundary));
				}
			}
		}

	}
}
