using SmartFrame.Basic;
using SmartFrame.Generic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;


namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Data describing the lanes of edges within the sumo network.
	/// </summary>
	[Serializable(), DebuggerDisplay("{ID}: {Index}")]
	public class NetLane : INotifyPropertyChangedImpl, IDisplayShape
	{

		/// <summary>
		/// As the lane width should not be exactly 0 for shaping reasons, a threashold is used.
		/// </summary>
		private static readonly double MergeThreashold = 0.5;
		#region fields
		/// <summary>
		/// The identifier.
		/// </summary>
		[XmlIgnore]
		string id=string.Empty;
		/// <summary>
		/// The index.
		/// </summary>
		[XmlIgnore]
		int index;
		/// <summary>
		/// The allow.
		/// </summary>
		[XmlIgnore]
		string allow=string.Empty;
		/// <summary>
		/// The speed.
		/// </summary>
		[XmlIgnore]
		double speed;
		/// <summary>
		/// The length.
		/// </summary>
		[XmlIgnore]
		double length;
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
		/// The merged lane i ds.
		/// </summary>
		[XmlIgnore]
		List<string> mergedLaneIDs=new List<string>();
		/// <summary>
		/// The merged into.
		/// </summary>
		[XmlIgnore]
		NetLane mergedInto;
		/// <summary>
		/// The first merged.
		/// </summary>
		private string firstMerged=string.Empty;
		/// <summary>
		/// The last merged.
		/// </summary>
		[XmlIgnore]
		string lastMerged=string.Empty;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the shape xml.
		/// </summary>
		/// <value>The shape xml.</value>
		[XmlAttribute("shape")]
		public string ShapeXml
		{
			get
			{
				return this.Shape?.ToString() ?? null;
			}
			set
			{
				this.Shape = new PointList(value);
			}
		}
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
		/// Gets or sets the index.
		/// </summary>
		/// <value>The index.</value>
		[XmlAttribute("index")]
		public int Index
		{
			get
			{
				return index;
			}

			set
			{
				if(index!=value)
				{
					index = value;
					NotifyPropertyChanged(nameof(Index));
				}
			}
		}
		/// <summary>
		/// Gets or sets the allow.
		/// </summary>
		/// <value>The allow.</value>
		[XmlAttribute("allow")]
		public string Allow
		{
			get
			{
				return allow;
			}

			set
			{
				if(allow!=value)
				{
					allow = value;
					NotifyPropertyChanged(nameof(Allow));
				}
			}
		}
		/// <summary>
		/// Gets or sets the speed.
		/// </summary>
		/// <value>The speed.</value>
		[XmlAttribute("speed")]
		public double Speed
		{
			get
			{
				return speed;
			}

			set
			{
				if(speed!=value)
				{
					speed = value;
					NotifyPropertyChanged(nameof(Speed));
				}
			}
		}
		/// <summary>
		/// Gets or sets the length.
		/// </summary>
		/// <value>The length.</value>
		[XmlAttribute("length")]
		public double Length
		{
			get
			{
				return length;
			}

			set
			{
				if(length!=value)
				{
					length = value;
					NotifyPropertyChanged(nameof(Length));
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
		/// Gets or sets the merged lanes I ds.
		/// </summary>
		/// <value>The merged lanes I ds.</value>
		[XmlIgnore]
		public List<string> MergedLanesIDs
		{
			get
			{
				return mergedLaneIDs;
			}

			set
			{
				if(mergedLaneIDs!=value)
				{
					mergedLaneIDs = value;
					NotifyPropertyChanged(nameof(MergedLanesIDs));
				}
			}
		}
		/// <summary>
		/// Gets or sets the merged into.
		/// </summary>
		/// <value>The merged into.</value>
		[XmlIgnore]
		public NetLane MergedInto
		{
			get
			{
				return mergedInto;
			}

			set
			{
				if(mergedInto!=value)
				{
					mergedInto = value;
					NotifyPropertyChanged(nameof(MergedInto));
				}
			}
		}

		/// <summary>
		/// Gets or sets the merge end.
		/// </summary>
		/// <value>The merge end.</value>
		public String MergeEnd
		{
			get
			{
				return firstMerged;
			}

			set
			{
				if(firstMerged!=value)
				{
					firstMerged = value;
					NotifyPropertyChanged(nameof(MergeEnd));
				}
			}
		}
		/// <summary>
		/// Gets or sets the merge start.
		/// </summary>
		/// <value>The merge start.</value>
		[XmlIgnore]
		public string MergeStart
		{
			get
			{
				return lastMerged;
			}

			set
			{
				if(lastMerged!=value)
				{
					lastMerged = value;
					NotifyPropertyChanged(nameof(MergeStart));
				}
			}
		}

		/// <summary>
		/// Merges the lanes.
		/// </summary>
		/// <returns><c>true</c>, if lanes was merged, <c>false</c> otherwise.</returns>
		/// <param name="lane">Lane.</param>
		/// <param name="mergeBehind">If set to <c>true</c> merge behind.</param>
		public bool MergeLanes(NetLane lane, bool mergeBehind)
		{
			// A lane that is already part of a merge is refused here with false instead of an
			// exception.
			if (lane == null || lane.MergedInto != null)
				return false;
			// Calculate distance at merge point.
			double distance;
			// When this lane has no shape, the distance counts as 0, so the merge always goes
			// ahead. A lane that starts empty therefore takes on the first lane given to it.
			if(Shape?.Points != null)
			{
				if(mergeBehind)
				{
					// Merging behind joins this lane's last point to the other lane's first point.
					// Merging in front joins the other lane's last point to this lane's first
					// point.
					distance = Shape.Points.Last().DistanceTo(lane.Shape.Points.First());
				}
				else
				{
					distance = lane.Shape.Points.Last().DistanceTo(Shape.Points.First());
				}
			}
			else
			{
				distance = 0;
			}
			// Merge only if the shapes are close enough.
			if (distance < MergeThreashold)
			{
				Merge(lane, mergeBehind);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Merge the specified lane and behind.
		/// </summary>
		/// <param name="lane">Lane.</param>
		/// <param name="behind">If set to <c>true</c> behind.</param>
		void Merge(NetLane lane, bool behind)
		{
			if (lane.MergedInto != null)
				throw new InvalidOperationException(string.Format("Lane {0} is already merged into {1}", lane.ID, lane.MergedInto));
			// The first merge into a shapeless lane starts a new shape and takes its identity from
			// that lane. For example, lane "e1_0" produces "e1_0_merged".
			if(Shape==null)
			{
				Shape = new PointList();
				MergeEnd = MergeStart = lane.ID;
				ID = lane.ID + "_merged";
			}
			// The shape is extended before the lane is marked as merged. An exception here leaves
			// the lane unmarked, so it can be merged again.
			Shape.Merge(lane.Shape.Points, behind);
			lane.MergedInto = this;
			MergedLanesIDs.Add(lane.ID);
			// A merge in front renames this lane after the new front lane, so the ID always
			// follows the lane at the MergeEnd side.
			if (behind)
				MergeStart = lane.ID;
			else
			{
				MergeEnd = lane.ID;
				this.ID = lane.ID + "_merged";
			}
		}
		#endregion
	}
}
