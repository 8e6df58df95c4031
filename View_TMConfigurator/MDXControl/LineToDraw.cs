/*
 * Converts a 2D line into a two-vertex DirectX segment with its colour, and flags sensor,
 * object-list and long-sight lines so the bird-view calculation skips them.
 */
using Microsoft.DirectX;
using SmartFrame.Modules.View.TMConfigurator;

namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
	internal class LineToDraw
	{
		/// <summary>
		/// The public field and the Points property read and write the same array reference.
		/// </summary>
		public Vector3[] points;
		
		/// <summary>
		/// Stays -1 until SensorID is assigned.
		/// </summary>
		int sensorID = -1;

		public LineToDraw(Line2D line)
		{
			points = new Vector3[2];
			// Both vertices share z = -0.05, so the segment lies flat on a plane just off z = 0.
			points[0] = new Vector3(line.StartPoint.X, line.StartPoint.Y, -0.05f);
			points[1] = new Vector3(line.EndPoint.X, line.EndPoint.Y, -0.05f);
			ColorWrapper = line.ColorWrapper;
			IgnoreForBirdViewCalculation = line.LineType == LineTypes.Sensor || line.LineType == LineTypes.ObjectList || line.LineType == LineTypes.LongSightLine;
		}

		public LineToDraw()
		{
			// Points stays null and ColorWrapper unset until a caller assigns them.
			IgnoreForBirdViewCalculation = false;
		}

		public Vector3[] Points
		{
			get { return points; }
			set { points = value; }
		}

		public ColorWrapper ColorWrapper
		{
			get;
			set;
		}

		public bool IgnoreForBirdViewCalculation { get; set; }

		public int SensorID
		{
			get { return sensorID; }
			set { sensorID = value; }
		}
	}
}
