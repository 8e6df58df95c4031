/*
 * Carries the details of a moved line end to event handlers: which line and point moved, where it
 * now lies, whether it is selected and where the mouse was. The parameterless constructor leaves
 * every property at its default.
 */
using System;

namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
	public class LineEndMovedEventArgs : EventArgs
	{
		public LineEndMovedEventArgs()
		{

		}

		public LineEndMovedEventArgs(LineTypes lineType, int lineNr, int pointNr, System.Drawing.PointF newPosition, bool isSelected, System.Drawing.Point mousePosition)
		{
			LineType = lineType;
			LineNr = lineNr;
			PointNr = pointNr;
			NewPosition = newPosition;
			IsSelected = isSelected;
			// The mouse position is kept in whole pixels as a Point, unlike the fractional PointF
			// used for the new line position.
			MousePosition = mousePosition;
		}

		public LineTypes LineType { get; set; }
		public int LineNr { get; set; }
		public int PointNr { get; set; }
		public System.Drawing.PointF NewPosition { get; set; }
		public bool IsSelected { get; set; }
		public System.Drawing.Point MousePosition { get; set; }
	}
}
