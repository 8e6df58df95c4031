using SmartFrame.Basic;
using SmartFrame.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Net connection.
	/// </summary>
	[Serializable(), DebuggerDisplay("{From}_{FromLane} -> {Via} -> {To}_{ToLane} - {Direction}, {State}")]
	public class NetConnection : INotifyPropertyChangedImpl
	{
		#region Fields

		/// <summary>
		/// The from.
		/// </summary>
		[XmlIgnore]
		string from=string.Empty;
		/// <summary>
		/// The to.
		/// </summary>
		[XmlIgnore]
		string to=string.Empty;
		/// <summary>
		/// The via.
		/// </summary>
		[XmlIgnore]
		string via=string.Empty;
		/// <summary>
		/// The direction.
		/// </summary>
		[XmlIgnore]
		NetConnectionDirection direction = NetConnectionDirection.NoDirection;
		/// <summary>
		/// The state.
		/// </summary>
		[XmlIgnore]
		NetConnectionState state;
		#endregion

		#region Properties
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
				// Like every setter here, this raises a change only on an actual difference. Equal
				// strings do not notify.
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
				if (to != value)
				{
					to = value;
					NotifyPropertyChanged(nameof(To));
				}
			}
		}
		/// <summary>
		/// The from lane.
		/// </summary>
		[XmlIgnore]
		int fromLane;
		/// <summary>
		/// Gets or sets from lane.
		/// </summary>
		/// <value>From lane.</value>
		[XmlAttribute("fromLane")]
		public int FromLane
		{
			get
			{
				return fromLane;
			}

			set
			{
				if(fromLane!=value)
				{
					fromLane = value;
					NotifyPropertyChanged(nameof(FromLane));
				}
			}
		}
		/// <summary>
		/// The to lane.
		/// </summary>
		[XmlIgnore]
		int toLane;
		/// <summary>
		/// Gets or sets to lane.
		/// </summary>
		/// <value>To lane.</value>
		[XmlAttribute("toLane")]
		public int ToLane
		{
			get
			{
				return toLane;
			}

			set
			{
				if (toLane != value)
				{
					toLane = value;
					NotifyPropertyChanged(nameof(ToLane));
				}
			}
		}
		/// <summary>
		/// Gets or sets via.
		/// </summary>
		/// <value>Via.</value>
		[XmlAttribute("via")]
		public string Via
		{
			get
			{
				return via;
			}

			set
			{
				if (via != value)
				{
					via = value;
					NotifyPropertyChanged(nameof(Via));
				}
			}
		}
		/// <summary>
		/// Gets or sets the direction.
		/// </summary>
		/// <value>The direction.</value>
		[XmlAttribute("dir")]
		public NetConnectionDirection Direction
		{
			get
			{
				return direction;
			}

			set
			{
				if(direction!=value)
				{
					direction = value;
					NotifyPropertyChanged(nameof(Direction));
				}
			}
		}

		/// <summary>
		/// Gets or sets the state.
		/// </summary>
		/// <value>The state.</value>
		[XmlAttribute("state")]
		public NetConnectionState State
		{
			get
			{
				return state;
			}

			set
			{
				if (state != value)
				{
					state = value;
					NotifyPropertyChanged(nameof(State));
				}
			}
		}
		#endregion
	}
}
