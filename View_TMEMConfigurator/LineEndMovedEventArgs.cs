/*
 * Carries the details of a dragged 2D line point: the line type, line number and point number, its
 * new position as a PointF, whether it is selected, and the mouse position as an integer Point.
 */
using System;
using System.Drawing;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    using TMConfigurator.MDXControl;

    /// <summary>
    /// Event, that is called when a line 2d is dragged and dropped.
    /// </summary>
    public class LineEndMovedEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves every property at its default, for callers that set them afterwards.
        /// </summary>
        public LineEndMovedEventArgs()
        {
        }

        public LineEndMovedEventArgs(LineTypes lineType, int lineNr, int pointNr, PointF newPosition, bool isSelected, Point mousePosition)
        {
            LineType = lineType;
            LineNr = lineNr;
            PointNr = pointNr;
            NewPosition = newPosition;
            IsSelected = isSelected;
            MousePosition = mousePosition;
        }

        public LineTypes LineType { get; set; }

        public int LineNr { get; set; }

        public int PointNr { get; set; }

        public PointF NewPosition { get; set; }

        public bool IsSelected { get; set; }

        public Point MousePosition { get; set; }
    }
}
