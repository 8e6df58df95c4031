using SmartFrame.Basic;
using System;
using System.Globalization;

namespace SmartFrame.OSM.Sumo
{
	/// <summary>
	/// Net boundary.
	/// </summary>
	public class NetBoundary : INotifyPropertyChangedImpl
	{
		/// <summary>
		/// The point1.
		/// </summary>
		private double point1;
		/// <summary>
		/// The point2.
		/// </summary>
		private double point2;
		/// <summary>
		/// The point3.
		/// </summary>
		private double point3;
		/// <summary>
		/// The point4.
		/// </summary>
		private double point4;

		/// <summary>
		/// Gets or sets the point1.
		/// </summary>
		/// <value>The point1.</value>
		public double Point1
		{
			get
			{
				return point1;
			}

			set
			{
				if(point1!=value)
				{
					point1 = value;
					NotifyPropertyChanged(nameof(Point1));
				}
			}
		}

		/// <summary>
		/// Gets or sets the point2.
		/// </summary>
		/// <value>The point2.</value>
		public double Point2
		{
			get
			{
				return point2;
			}

			set
			{
				if (point2 != value)
				{
					point2 = value;
					NotifyPropertyChanged(nameof(Point2));
				}
			}
		}

		/// <summary>
		/// Gets or sets the point3.
		/// </summary>
		/// <value>The point3.</value>
		public double Point3
		{
			get
			{
				return point3;
			}

			set
			{
				if (point3 != value)
				{
					point3 = value;
					NotifyPropertyChanged(nameof(Point3));
				}
			}
		}

		/// <summary>
		/// Gets or sets the point4.
		/// </summary>
		/// <value>The point4.</value>
		public double Point4
		{
			get
			{
				return point4;
			}
			set
			{
				if (point4 != value)
				{
					point4 = value;
					NotifyPropertyChanged(nameof(Point4));
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SmartFrame.OSM.Sumo.NetBoundary"/> class.
		/// </summary>
		/// <param name="source">Source.</param>
		public NetBoundary(string source)
		{
			// The source must hold exactly four comma-separated numbers, for example
			// "0.00,0.00,512.5,300.25". Any other count is rejected before parsing starts.
			var split = source.Split(',');
			if(split.Length!=4)
			{
				throw new InvalidOperationException("source has wrong format");
			}
			// Every parse failure, including null parts or overflow, is rethrown as
			// InvalidOperationException, and the original exception is not kept.
			try
			{
				Point1 = double.Parse(split[0], CultureInfo.InvariantCulture);
				Point2 = double.Parse(split[1], CultureInfo.InvariantCulture);
				Point3 = double.Parse(split[2], CultureInfo.InvariantCulture);
				Point4 = double.Parse(split[3], CultureInfo.InvariantCulture);
			}
			catch
			{
				throw new InvalidOperationException("Error parsing source.");
			}
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="SmartFrame.OSM.Sumo.NetBoundary"/>.
		/// </summary>
		/// <returns>A <see cref="string"/> that represents the current <see cref="SmartFrame.OSM.Sumo.NetBoundary"/>.</returns>
		public override string ToString()
		{
			// Invariant formatting makes the output parse back through the constructor regardless
			// of the current culture.
			return FormattableString.Invariant($"{Point1},{Point2},{Point3},{Point4}");
		}
	}
}
