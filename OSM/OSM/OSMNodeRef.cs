using SmartFrame.Basic;
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SmartFrame.OSM.OSM
{
	/// <summary>
	/// Node reference.
	/// </summary>
	[Serializable(), DebuggerDisplay("{Reference}")]
	public class OSMNodeRef : INotifyPropertyChangedImpl
	{
		public OSMNodeRef()
		{

		}

		/// <summary>
		/// The reference.
		/// </summary>
		[XmlIgnore]
		long reference;

		/// <summary>
		/// Gets or sets the reference.
		/// </summary>
		/// <value>The reference.</value>
		[XmlAttribute("ref")]
		public long Reference
		{
			get
			{
				return reference;
			}

			set
			{
				// A change is raised only when the value differs, so the XML loader setting the
				// same value again stays silent.
				if(reference!=value)
				{
					reference = value;
					NotifyPropertyChanged(nameof(Reference));
				}
			}
		}
	}

}
